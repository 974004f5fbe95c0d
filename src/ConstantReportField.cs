/*
 * A report field with a fixed text. Validate always succeeds, and formatting or evaluation always
 * returns that text. The base gets no label and no layer, so the base class never builds a parser
 * and never reads a field format.
 */
using TatukGIS.NDK;

class ConstantReportField : ReportField
{

    // Fields
    private string text;

    internal ConstantReportField(string expression, string fieldName, string text)
        : base(null, expression, fieldName, null)
    {
        this.text = text;
    }

    internal override bool Validate(out string error)
    {
        error = null;
        return true;
    }

    internal override string FormatValue(object[] values)
    {
        return this.text;
    }

    internal override string EvaluateShape(TGIS_Shape shape, out string error)
    {
        error = null;
        return this.text;
    }

} // End Class
