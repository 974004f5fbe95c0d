/*
 * One report column, backed by a layer field name and an expression. The constructor reads from
 * the layer whether the field is numeric and how many decimals it uses. Validate builds the parser
 * that fits that kind of field and parses the expression. EvaluateShape then runs that parser
 * against a shape, so Validate must come first. FormatValue instead takes a ready value from a row
 * array at ColumnIndex2.
 */
using System;
using TatukGIS.NDK;

class ReportField
{

    // Fields
    private bool isNumeric;
    private int decimals;
    /// <summary>
    /// -1 means no column is assigned, and FormatValue then returns null.
    /// </summary>
    private int columnIndex = -1;
    private string label;
    private string fieldName;
    private string expression;
    private bool isIncluded;
    private bool isSorted;
    private bool isGrouped;
    private ExpressionParser parser;

    internal string Label
    {
        get { return this.label; }
        private set { this.label = value; }
    }

    internal string FieldName
    {
        get { return this.fieldName; }
        private set { this.fieldName = value; }
    }

    internal string Expression
    {
        get { return this.expression; }
        set { this.expression = value; }
    }

    internal bool IsIncluded2
    {
        get { return this.isIncluded; }
        set { this.isIncluded = value; }
    }

    internal bool IsSorted2
    {
        get { return this.isSorted; }
        set { this.isSorted = value; }
    }

    internal bool IsGrouped2
    {
        get { return this.isGrouped; }
        set { this.isGrouped = value; }
    }

    internal int ColumnIndex2
    {
        get { return this.columnIndex; }
        set { this.columnIndex = value; }
    }

    internal ReportField(string label, string expression, string fieldName, TGIS_LayerVector layer)
    {
        this.Label = label;
        this.Expression = expression;
        this.FieldName = fieldName;
        this.isNumeric = false;
        this.decimals = 3;
        this.ReadFieldFormat(layer);
    }

    public override string ToString()
    {
        return this.Label;
    }

    private void ReadFieldFormat(TGIS_LayerVector layer)
    {
        if (layer != null)
        {
            // A negative index means the layer has no such field, and the field then stays
            // non-numeric with the default 3 decimals.
            int fieldIndex = layer.FindFieldInternal(this.FieldName);
            if (fieldIndex >= 0)
            {
                TGIS_FieldInfo info = layer.FieldInfo(fieldIndex);
                if (info.FieldType == TGIS_FieldType.Float || info.FieldType == TGIS_FieldType.Number)
                {
                    this.isNumeric = true;
                    PCSWMM.LyrProp.TField fieldProps = PCSWMM.LyrProp.TField.FindField(layer, this.FieldName);
                    if (fieldProps != null)
                    {
                        // Decimals come from the layer's field properties only when those exist.
                        // Otherwise the default of 3 is kept.
                        this.decimals = fieldProps.FracDigits;
                    }
                }
            }
        }
    } // End Sub

    internal virtual bool Validate(out string error)
    {
        error = null;
        if (this.isNumeric)
        {
            this.parser = new AttributeNode(null);
        }
        else
        {
            this.parser = new FunctionParser();
        }
        string text = this.Expression;
        // A bare field name becomes a reference: "DEPTH" is parsed as "[DEPTH]", while "[A]*2" is
        // left as it is.
        if (text.IndexOf('[') < 0)
        {
            text = ("[" + text + "]");
        }
        this.parser.ParseText(text);
        if (this.parser.HasError())
        {
            error = "{0} ({1}) = ";
            // The message reads as field name, localized field kind, " = ", the expression, the
            // colon separator and the parser's message.
            error = string.Format(error, this.FieldName, (this.isNumeric ? Localizer2.GetLocalizedString("9568") : Localizer2.GetLocalizedString("9569")));
            error = (error + this.Expression + AppConstants.ColonSeparator() + this.parser.ErrorMessage());
            return false;
        }
        return true;
    } // End Function

    internal virtual string FormatValue(object[] values)
    {
        int index = this.ColumnIndex2;
        // An index outside the array, including the unassigned -1, gives null. A null element in a
        // text field gives null as well.
        if ((index >= 0) && (index < values.Length))
        {
            if (this.isNumeric)
            {
                // Example: 2.34567 with 3 decimals gives "2.346". Math.Round rounds midpoints to
                // even by default.
                return Math.Round(AppHelpers.ToDoubleOrZero(values[index]), this.decimals).ToString();
            }
            return values[index]?.ToString();
        }

        return null;
    } // End Function

    internal virtual string EvaluateShape(TGIS_Shape shape, out string error)
    {
        error = null;
        // This uses the parser that Validate set. Parse errors are returned through error with a
        // null result, and exceptions from reading the value or label are caught and reported the
        // same way.
        this.parser.EvaluateShape(shape);
        if (this.parser.HasError())
        {
            error = this.parser.ErrorMessage();
            return null;
        }
        try
        {
            if (this.isNumeric)
            {
                double value = Math.Round(this.parser.GetValue(0), this.decimals);
                return value.ToString();
            }
            return this.parser.GetLabel();
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
        return null;
    } // End Function

} // End Class
