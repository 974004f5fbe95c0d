/*
 * Marks a property for the Properties tab. Attribute equality compares includeMatch, so only true
 * matches that tab's filter.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public class PropertyFilterAttribute : Attribute
{
    private bool includeMatch;

    public PropertyFilterAttribute(bool includeMatch)
    {
        this.includeMatch = includeMatch;
    }

    public bool GetIncludeMatch()
    {
        return this.includeMatch;
    }

    public void SetIncludeMatch(bool includeMatch)
    {
        this.includeMatch = includeMatch;
    }
}
