/*
 * Supplies a property-grid description from the Hint text of one of the shared TPrintObject label
 * tables, chosen by group and entry index at each read.
 */
using System;
using System.ComponentModel;
using PCSWMM.Print;

[AttributeUsage(AttributeTargets.All)]
internal class PrintPropertyDescriptionAttribute: DescriptionAttribute
{
    private int group;
    private int index;

    public PrintPropertyDescriptionAttribute(int group, int index)
    {
        this.group = group;
        this.index = index;
    }

    public override string Description
    {
        get
        {
            try
            {
                // Uses the same group numbering as PrintDisplayNameAttribute, so one group and
                // index pair gives the label there and the hint here.
                switch (group)
                {
                    case 0:
                        return TPrintObject.PageProps[index].Hint;

                    case 1:
                        return TPrintObject.BaseProps[index].Hint;

                    case 2:
                        return TPrintObject.MapProps[index].Hint;

                    case 3:
                        return TPrintObject.ProfileProps[index].Hint;

                    case 4:
                        return TPrintObject.GraphProps[index].Hint;

                    case 5:
                        return TPrintObject.CompassProps[index].Hint;

                    case 6:
                        return TPrintObject.ScaleProps[index].Hint;

                    case 7:
                        return TPrintObject.LegendProps[index].Hint;

                    case 8:
                        return TPrintObject.ShapeProps[index].Hint;

                    case 9:
                        return TPrintObject.SeriesProps[index].Hint;

                    case 10:
                        return TPrintObject.ImageProps[index].Hint;

                    case 11:
                        return TPrintObject.IconProps[index].Hint;

                    case 12:
                        return TPrintObject.ArrowProps[index].Hint;

                    case 13:
                        return TPrintObject.CalloutProps[index].Hint;

                    case 22:
                        return TPrintObject.BorderProps[index].Hint;

                    case 23:
                        return TPrintObject.PaddingProps[index].Hint;

                    case 24:
                        return TPrintObject.SeriesLinkProps[index].Hint;

                    case 25:
                        return TPrintObject.LegendTitleProps[index].Hint;
                }
            }
            catch
            {
                return string.Empty;
            }
            // Groups 14 to 21 and any unlisted group also give an empty description.
            return string.Empty;

        }
    }
}
