/*
 * Tree node carrying a parameter's label, start and end index and kind, plus the decimals used to
 * show it. Decimals start at 4 and can be replaced from a layer field config, or from a custom
 * field definition whose label matches the node text.
 */
using PCSWMM.LyrProp;
using System;
using System.Windows.Forms;

internal class ParameterNode : TreeNode
{
    internal int Decimals;

    internal ItemState2 Kind;

    internal int StartIndex;

    internal int EndIndex;

    internal ParameterNode(string text, int startIndex, int endIndex, ItemState2 kind)
    {
        this.Text = text;
        this.StartIndex = startIndex;
        this.EndIndex = endIndex;
        this.Decimals = 4;
        this.Kind = kind;
    }

    /// <summary>
    /// Looks the field up by dictionary or list; when no field is found, Decimals keeps its current
    /// value.
    /// </summary>
    internal void LoadDecimals(LayerFieldConfig config, string fieldName, bool fromDictionary)
    {
        TField tfield;

        if (fromDictionary)
        {
            tfield = config.GetFieldFromDictionary(fieldName);
        }
        else
        {
            tfield = config.FindListField(fieldName);
        }

        if (tfield != null)
        {
            this.Decimals = tfield.FracDigits;
        }
    }

    /// <summary>
    /// Scans only definitions after the standard fields and stops at the first "LU_" field whose
    /// label equals Text; with no match, Decimals is unchanged. ApplyInputDecimals does the same
    /// for "IB_" fields.
    /// </summary>
    internal void ApplyLookupDecimals()
    {
        FieldCatalog.FieldDefinition definition;
        for (int i = FieldCatalog.GetStandardFields().Length; i < AppContext.MainForm.Fields.Definitions.Length; i++)
        {
            definition = AppContext.MainForm.Fields.Definitions[i];
            if (definition.FieldName.StartsWith("LU_") && definition.Label == this.Text)
            {
                this.Decimals = definition.Decimals;
                return;
            }
        }
    }

    internal void ApplyInputDecimals()
    {
        FieldCatalog.FieldDefinition definition;
        for (int i = FieldCatalog.GetStandardFields().Length; i < AppContext.MainForm.Fields.Definitions.Length; i++)
        {
            definition = AppContext.MainForm.Fields.Definitions[i];
            if (definition.FieldName.StartsWith("IB_") && definition.Label == this.Text)
            {
                this.Decimals = definition.Decimals;
                return;
            }
        }
    }
}
