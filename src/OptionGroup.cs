/*
 * Holds one group of option values as strings and maps them to and from fixed slots of an options
 * data array, with the slots chosen by the group's kind. The kind is set after construction with
 * SetKind; LoadFromOptions, SaveToOptions, ValidateValue and GetChoices all switch on it, and an
 * unset kind acts as 0. The values array has one entry per field definition and GetValues returns
 * it directly, so callers edit it in place and SaveToOptions copies it back.
 */
using System.Windows.Forms;

internal class OptionGroup
{
    /// <summary>
    /// The switches below use the literal numbers 0 to 4 rather than these constants.
    /// </summary>
    internal const int KindGeneral = 0;
    private string name;
    private int kind;
    private FieldCatalog.FieldDefinition[] definitions;
    private string[] values;
    private const int KindTimes = 1;
    private const int KindEnergy = 2;
    private const int KindReport = 3;
    private const int KindPatterns = 4;

    internal OptionGroup(string groupName, FieldCatalog.FieldDefinition[] groupDefinitions)
    {
        this.SetName(groupName);
        this.SetDefinitions(groupDefinitions);
        // With null definitions no values array is made, and GetValues then returns null.
        if (groupDefinitions != null)
        {
            this.SetValues(new string[groupDefinitions.Length]);
        }
    }

    /// <summary>
    /// Copies data[first..last] inclusive into values starting at index 0; for example, first 11
    /// and last 15 fill values[0..4]. The values array needs last - first + 1 slots.
    /// </summary>
    private void CopyFromData(string[] data, int first, int last)
    {
        for (int i = first; i <= last; i++)
        {
            this.GetValues()[i - first] = data[i];
        }
    }

    /// <summary>
    /// Reverse of LoadGeneral: values 0-10 go to slots 0-10, values 11-16 to slots 39-44, then
    /// values 17, 18 and 19 to slots 36, 37 and 38.
    /// </summary>
    private void SaveGeneral(PCSWMM.TOptions options)
    {
        this.CopyToOptions(options, 0, 10);
        int index = 11;
        for (int i = 0x27; i <= 0x2c; i++)
        {
            options.Data[i] = this.GetValues()[index++];
        }
        options.Data[36] = this.GetValues()[index++];
        options.Data[37] = this.GetValues()[index++];
        options.Data[0x26] = this.GetValues()[index];
    }

    /// <summary>
    /// Inverse of CopyFromData: values[i - first] goes to slot i, for i from first to last.
    /// </summary>
    private void CopyToOptions(PCSWMM.TOptions options, int first, int last)
    {
        for (int i = first; i <= last; i++)
        {
            options.Data[i] = this.GetValues()[i - first];
        }
    }

    /// <summary>
    /// Null or empty text always passes. Only one row per kind is checked for separator characters:
    /// general row 7, times row 3 and patterns row 2. The energy and report kinds never reject a
    /// value.
    /// </summary>
    internal bool ValidateValue(int index, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return true;
        }
        FieldCatalog.FieldDefinition field = null;
        bool flag = false;
        if (this.GetKind() == 0)
        {
            flag = index == 7;
            field = ModelConstants.OptionColumnList()[7];
        }
        else if (this.GetKind() == 4)
        {
            flag = index == 2;
            field = ModelConstants.PatternColumnList()[2];
        }
        else if (this.GetKind() == 1)
        {
            flag = index == 3;
            field = ModelConstants.TimeColumnList()[3];
        }
        if (flag && AppHelpers.ContainsSeparatorChars(value))
        {
            // The message names the group, the field caption and the rejected text; returning
            // false makes the dialog drop the edit.
            FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3678"), this.GetName(), field.CaptionText, value), MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    public int GetKind()
    {
        return this.kind;
    }

    internal void SetKind(int value)
    {
        this.kind = value;
    }

    public FieldCatalog.FieldDefinition[] GetDefinitions()
    {
        return this.definitions;
    }

    private void SetDefinitions(FieldCatalog.FieldDefinition[] value)
    {
        this.definitions = value;
    }

    public string[] GetValues()
    {
        return this.values;
    }

    private void SetValues(string[] value)
    {
        this.values = value;
    }

    /// <summary>
    /// Kind 1 reads slots 11-15, kind 2 slots 17-22, kind 3 slots 23-31 and kind 4 slots 32-35. Any
    /// other kind leaves the values untouched.
    /// </summary>
    internal void LoadFromOptions(PCSWMM.TOptions options)
    {
        switch (this.GetKind())
        {
            case 0:
                this.LoadGeneral(options.Data);
                break;

            case 1:
                this.CopyFromData(options.Data, 11, 15);
                break;

            case 2:
                this.CopyFromData(options.Data, 0x11, 0x16);
                break;

            case 3:
                this.CopyFromData(options.Data, 0x17, 0x1f);
                break;

            case 4:
                this.CopyFromData(options.Data, 0x20, 0x23);
                break;
        }
    }

    /// <summary>
    /// The general group needs 20 values: slots 0-10 fill values 0-10, slots 39-44 fill values
    /// 11-16, and slots 36, 37 and 38 fill values 17, 18 and 19.
    /// </summary>
    private void LoadGeneral(string[] data)
    {
        int index = 0;
        while (index <= 10)
        {
            this.GetValues()[index] = data[index];
            index++;
        }
        for (int i = 0x27; i <= 0x2c; i++)
        {
            this.GetValues()[index++] = data[i];
        }
        this.GetValues()[index++] = data[0x24];
        this.GetValues()[index++] = data[0x25];
        this.GetValues()[index] = data[0x26];
    }

    /// <summary>
    /// Writes back the same slot ranges that LoadFromOptions reads for each kind.
    /// </summary>
    internal void SaveToOptions(PCSWMM.TOptions options)
    {
        switch (this.GetKind())
        {
            case 0:
                this.SaveGeneral(options);
                break;

            case 1:
                this.CopyToOptions(options, 11, 15);
                break;

            case 2:
                this.CopyToOptions(options, 0x11, 0x16);
                break;

            case 3:
                this.CopyToOptions(options, 0x17, 0x1f);
                break;

            case 4:
                this.CopyToOptions(options, 0x20, 0x23);
                break;
        }
    }

    /// <summary>
    /// Returns null for any row without a fixed list, including every row of kind 4.
    /// </summary>
    internal string[] GetChoices(int index)
    {
        string[] choices = null;
        switch (this.GetKind())
        {
            case 0:
                if (index == 0)
                {
                    choices = ModelConstants.FlowUnitNames;
                    break;
                }
                if (index == 1)
                {
                    choices = ModelConstants.HeadlossFormulaNames;
                    break;
                }
                if (index == 6)
                {
                    choices = ModelConstants.UnbalancedNames;
                    break;
                }
                if (index == 10)
                {
                    choices = ModelConstants.StatusReportNames;
                    break;
                }
                if (index == 13)
                {
                    choices = ModelConstants.DemandModelNames;
                    break;
                }
                break;

            case 1:
                if (index == 0)
                {
                    choices = ModelConstants.QualityTypeNames;
                    break;
                }
                if (index == 1)
                {
                    choices = ModelConstants.ConcentrationUnitNames;
                    break;
                }
                break;

            case 2:
                if (index == 1)
                {
                    choices = ModelConstants.ReactionOrderChoices;
                }
                break;

            case 3:
                if (index == 8)
                {
                    choices = ModelConstants.StatisticNames;
                }
                break;
        }
        return choices;
    }

    /// <summary>
    /// Matches only a report group, found by comparing definitions with ReportColumnList() by
    /// reference, together with the marker row index that the dialog's AddExtraProperty assigns.
    /// </summary>
    internal bool IsExtraProperty(int index)
    {
        return ((this.GetDefinitions() == ModelConstants.ReportColumnList()) && (index == 0x378));
    }

    public string GetName()
    {
        return this.name;
    }

    private void SetName(string value)
    {
        this.name = value;
    }
}
