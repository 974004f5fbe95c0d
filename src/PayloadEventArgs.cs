/*
 * Carries one RasterExpression2 value as the payload of an event.
 */
using System;

internal class PayloadEventArgs : EventArgs
{
    internal RasterExpression2 Expression;

    internal PayloadEventArgs(RasterExpression2 expression)
    {
        Expression = expression;
    }
}
