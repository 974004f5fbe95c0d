/*
 * Supplies a property-grid display name looked up on every read from one of the shared
 * TPrintObject label tables, where group picks the table and index the entry.
 */
using System;
using System.ComponentModel;
using PCSWMM.Print;

internal sealed class PrintDisplayNameAttribute: DisplayNameAttribute
{
    // 字段
    int group;
    int index;
    
    internal PrintDisplayNameAttribute(string displayName): base(displayName)
    {
    }

    /// <summary>
    /// Group and index are stored as given and resolved only when DisplayName is read, so the label
    /// follows the table's current contents.
    /// </summary>
    internal PrintDisplayNameAttribute(int group, int index)
    {
        this.group = group;
        this.index = index;
    }

    // 属性 DisplayName
    public override string DisplayName
    {
        get
        {
            try
            {
                // Groups 0 to 13 and 22 to 25 map to tables; any other group, such as 14, falls
                // through to an empty string.
                switch (group)
                {
                    case 0:
                        return TPrintObject.PageProps[index].Label;

                    case 1:
                        return TPrintObject.BaseProps[index].Label;

                    case 2:
                        return TPrintObject.MapProps[index].Label;

                    case 3:
                        return TPrintObject.ProfileProps[index].Label;

                    case 4:
                        return TPrintObject.GraphProps[index].Label;

                    case 5:
                        return TPrintObject.CompassProps[index].Label;

                    case 6:
                        return TPrintObject.ScaleProps[index].Label;

                    case 7:
                        return TPrintObject.LegendProps[index].Label;

                    case 8:
                        return TPrintObject.ShapeProps[index].Label;

                    case 9:
                        return TPrintObject.SeriesProps[index].Label;

                    case 10:
                        return TPrintObject.ImageProps[index].Label;

                    case 11:
                        return TPrintObject.IconProps[index].Label;

                    case 12:
                        return TPrintObject.ArrowProps[index].Label;

                    case 13:
                        return TPrintObject.CalloutProps[index].Label;

                    case 22:
                        return TPrintObject.BorderProps[index].Label;

                    case 23:
                        return TPrintObject.PaddingProps[index].Label;

                    case 24:
                        return TPrintObject.SeriesLinkProps[index].Label;

                    case 25:
                        return TPrintObject.LegendTitleProps[index].Label;
                }
            }
            catch(Exception ex)
            {
                // An out-of-range index or an empty table is written to the console and yields an
                // empty string.
                Console.Write(ex.ToString());
                return string.Empty;
            }
            return string.Empty;
        }
    }
}
