namespace PCSWMM.LyrProp
{
    /// <summary>
    /// Other names under which the program's files reach members of a layer field.
    /// </summary>
    partial class TField
    {
        internal ExpressionParser class261_0 { get { return expressionCache; } set { expressionCache = value; } }
    }
}
