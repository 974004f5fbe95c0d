namespace PCSWMM.LyrProp
{
    /// <summary>
    /// Other names under which the program's files reach members of a layer field.
    /// </summary>
    partial class TField
    {
        public static TField smethod_0(TatukGIS.NDK.TGIS_LayerVector layer, string field_name) => FindField(layer, field_name);

        internal ExpressionParser class261_0 { get { return expressionCache; } set { expressionCache = value; } }
    }
}
