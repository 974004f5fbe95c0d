/*
 * Carries one subcatchment's total and impervious area along with its source object, and seeds a
 * downstream walk from it.
 */
using System.Collections.Generic;
using PCSWMM;

internal class SubcatchmentArea
{
    internal SubcatchmentArea(TObject subcatchment)
    {
        this.subcatchment = subcatchment;
    }

    /// <summary>
    /// Returns an empty stack when no source object is set.
    /// </summary>
    internal Stack<TObject> GetObjectStack()
    {
        Stack<TObject> Stack = new Stack<TObject>();
        Stack<TObject> result;
        if (this.subcatchment != null)
        {
            this.subcatchment.PushDownstream(Stack, false);
            result = Stack;
        }
        else
        {
            result = Stack;
        }
        return result;
    }

    private TObject subcatchment;
    internal string id;
    internal double area;
    internal double imperviousArea;
}
