/*
 * Holds a named group of fields, and ToString shows the name with the group's field count in
 * brackets.
 */
using System;
using System.Collections.Generic;
using PCSWMM.LyrProp;

internal class FieldCategory
{
    internal string Name;

    internal List<TField> Fields;

    internal FieldCategory(string name)
    {
        Name = name;
        this.Fields = new List<TField>();
    }

    public override string ToString()
    {
        return string.Format("{0} [{1}]", Name, Fields.Count);
    }
}
