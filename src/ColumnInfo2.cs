/*
 * Describes one table column: its field name, caption, layer field type, and the .NET value type
 * and numeric display format that the constructor derives from that field type. A raw format
 * string can be set separately, and a trimmed format without enclosing parentheses is derived from
 * it. ToString returns the caption, so lists that hold these objects show captions.
 */
using System;
using TatukGIS.NDK;

public class ColumnInfo2
{
    public string name;

    public string caption;

    private string rawFormat;

    private string format;

    public TGIS_FieldType FieldType;

    private Type valueType;

    public bool isRequired;

    internal TimeSeriesTracker tracker;

    private string displayFormat;

    public string GetRawFormat()
    {
        return this.rawFormat;
    }

    /// <summary>
    /// Derives format by trimming the value and removing one pair of enclosing parentheses, so "
    /// (0.00) " becomes "0.00". "()" is kept as it is, because its length is not above 2. A null or
    /// empty value leaves format at its earlier value.
    /// </summary>
    public void SetRawFormat(string value)
    {
        this.rawFormat = value;
        if (!string.IsNullOrEmpty(this.rawFormat))
        {
            this.format = this.rawFormat.Trim();
            if (this.format.Length > 2 && this.format.StartsWith("(") && this.format.EndsWith(")"))
            {
                this.format = this.format.Substring(1, this.format.Length - 2);
            }
        }
    }

    public string GetFormat()
    {
        return this.format;
    }

    public Type GetValueType()
    {
        return this.valueType;
    }

    internal string GetDisplayFormat()
    {
        return this.displayFormat;
    }

    private void SetDisplayFormat(string value)
    {
        this.displayFormat = value;
    }

    /// <summary>
    /// A Number with decimals 0 becomes long with no display format. Any other Number becomes
    /// double, with "0." followed by one '#' per decimal, so the default 3 gives "0.###". Float
    /// always maps to double but gets a display format only when decimals is positive. Field types
    /// not listed fall back to string.
    /// </summary>
    public ColumnInfo2(string name, string caption, TGIS_FieldType fieldType, int decimals = 3)
    {
        this.name = name;
        this.caption = caption;
        this.FieldType = fieldType;
        switch (this.FieldType)
        {
            case TGIS_FieldType.String:
                this.valueType = typeof(string);
                return;
            case TGIS_FieldType.Number:
                if (decimals == 0)
                {
                    this.valueType = typeof(long);
                    return;
                }
                this.valueType = typeof(double);
                this.SetDisplayFormat("0." + new string('#', decimals));
                return;
            case TGIS_FieldType.Float:
                this.valueType = typeof(double);
                if (decimals > 0)
                {
                    this.SetDisplayFormat("0." + new string('#', decimals));
                }
                return;
            case TGIS_FieldType.Boolean:
                this.valueType = typeof(bool);
                return;
            case TGIS_FieldType.Date:
                this.valueType = typeof(DateTime);
                return;
            default:
                this.valueType = typeof(string);
                return;
        }
    }

    public override string ToString()
    {
        return this.caption;
    }

    /// <summary>
    /// Replaces the value type the constructor chose; FieldType and any display format stay as they
    /// were.
    /// </summary>
    internal void SetIntegerType()
    {
        this.valueType = typeof(int);
    }

    internal bool IsNumeric()
    {
        return this.FieldType == TGIS_FieldType.Number || this.FieldType == TGIS_FieldType.Float;
    }
}
