/*
 * Supplies a property-grid category read from the shared TPrintObject.Categories list by index,
 * and records each index used in TPrintObject.lstTypes, creating it on first use.
 */
using System;
using System.ComponentModel;
using PCSWMM.Print;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
internal sealed class PrintCategoryAttribute : CategoryAttribute
{
    private int categoryIndex;

    public PrintCategoryAttribute(int categoryIndex)
    {
        this.categoryIndex = categoryIndex;
        if (TPrintObject.lstTypes == null)
        {
            TPrintObject.lstTypes = new System.Collections.Generic.Dictionary<int, int>();
        }

        if (!TPrintObject.lstTypes.ContainsKey(this.categoryIndex))
        {
            TPrintObject.lstTypes.Add(this.categoryIndex, 0);
        }
    }

    /// <summary>
    /// The passed value is ignored; the category text comes from Categories, and a bad index or
    /// missing list gives an empty string.
    /// </summary>
    protected override string GetLocalizedString(string value)
    {
        try
        {
            return TPrintObject.Categories[categoryIndex];
        }
        catch
        {
            return string.Empty;
        }
    }
}
