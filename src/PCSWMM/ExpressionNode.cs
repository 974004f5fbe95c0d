/*
 * Binary tree node for parsed formulas: an operator code, a numeric value or variable index for
 * leaves, and two children.
 */
namespace PCSWMM
{
    class ExpressionNode
    {
        public ExpressionNode()
        {

        }


        internal int Operator;

        internal int FunctionIndex;

        internal double Value;

        internal ExpressionNode Left;

        internal ExpressionNode Right;
    }
}
