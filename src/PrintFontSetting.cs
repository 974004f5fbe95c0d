/*
 * Tracks a print object's text font as a named size class (Large, Medium, Small or Custom) and
 * keeps that class and the object's Font consistent in both directions. SetFontSize turns a class
 * into a Microsoft Sans Serif font of 14, 9 or 7 points, and for a map legend it also resizes the
 * title. The TextFont setter works the other way: it derives the class from the font, then asks
 * the object, by its runtime type, to refresh. The font itself lives on the print object, so this
 * object stores only the class.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;
using PCSWMM.Print;
using PCSWMM.Enums;


[Editor(typeof(PrintFontSizeEditor), typeof(UITypeEditor)), TypeConverter(typeof(ExpandableObjectConverter))]
public class PrintFontSetting
{
    private const int LargeSize = 14;
    private const int MediumSize = 9;
    private const int SmallSize = 7;
    internal const string DefaultFontFamily = "Microsoft Sans Serif";
    private PCSWMM.Enums.TFontSize fontSize;
    private PCSWMM.Print.TPrintObject printObject;

    public PCSWMM.Enums.TFontSize GetFontSize()
    {
        return this.fontSize;
    }

    /// <summary>
    /// Does nothing when the size is unchanged or there is no print object. Setting Custom changes
    /// no font apart from a map legend's title.
    /// </summary>
    public void SetFontSize(PCSWMM.Enums.TFontSize newFontSize)
    {
        if(this.fontSize != newFontSize)
        {
            this.fontSize = newFontSize;
            if(this.printObject != null)
            {
                MapLegend mapLegend = this.printObject as MapLegend;
                if(mapLegend != null)
                {
                    // The title font is 12 points times this scale. For Custom the scale follows
                    // the legend's current text font: 10.5 pt gives 1.5 and an 18 pt bold title.
                    float scale;
                    if(this.fontSize == PCSWMM.Enums.TFontSize.Large)
                    {
                        scale = PrintPage.GetUnitScaleTwo();
                    }
                    else if(this.fontSize == PCSWMM.Enums.TFontSize.Medium)
                    {
                        scale = PrintPage.GetInchPerMmFactor();
                    }
                    else if(this.fontSize == PCSWMM.Enums.TFontSize.Small)
                    {
                        scale = PrintPage.GetUnitScaleOne();
                    }
                    else
                    {
                        scale = mapLegend.Font.SizeInPoints / 7f;
                    }
                    if(mapLegend.Title != null)
                    {
                        mapLegend.Title.Font = new Font("Microsoft Sans Serif", 12f * scale, FontStyle.Bold);
                    }
                }
                // Assigning TextFont derives fontSize again from the new font, which maps back to
                // the same class, and triggers the object's refresh.
                if(this.fontSize == PCSWMM.Enums.TFontSize.Large)
                {
                    this.TextFont = new Font("Microsoft Sans Serif", 14f);
                }
                else if(this.fontSize == PCSWMM.Enums.TFontSize.Medium)
                {
                    this.TextFont = new Font("Microsoft Sans Serif", 9f);
                }
                else if(this.fontSize == PCSWMM.Enums.TFontSize.Small)
                {
                    this.TextFont = new Font("Microsoft Sans Serif", 7f);
                }
            }
        }
    }

    [NotifyParentProperty(true), PrintPropertyDescription(EditorType.Font, 2), Browsable(false), RefreshProperties(RefreshProperties.All), PropertyFilter(true), PrintDisplayName(EditorType.FontSize, 4)]
    public Font TextFont
    {
        get
        {
            return this.printObject.Font;
        }
        // Requires a non-null print object. Only Microsoft Sans Serif at exactly 14, 9 or 7 points
        // counts as a named size, so Arial 9 pt and Microsoft Sans Serif 10 pt both become Custom.
        set
        {
            this.printObject.Font = value;
            if(value.FontFamily.Name != "Microsoft Sans Serif")
            {
                this.fontSize = PCSWMM.Enums.TFontSize.Custom;
            }
            else if(value.SizeInPoints == 14f)
            {
                this.fontSize = PCSWMM.Enums.TFontSize.Large;
            }
            else if(value.SizeInPoints == 9f)
            {
                this.fontSize = PCSWMM.Enums.TFontSize.Medium;
            }
            else if(value.SizeInPoints == 7f)
            {
                this.fontSize = PCSWMM.Enums.TFontSize.Small;
            }
            else
            {
                this.fontSize = PCSWMM.Enums.TFontSize.Custom;
            }
            // Only the first matching type is refreshed, checking legend first. Other print
            // objects get only the canvas invalidation below.
            PCSWMM.Print.BaseLegend baseLegend = this.printObject as PCSWMM.Print.BaseLegend;
            if(baseLegend != null)
            {
                baseLegend.RequestRefresh();
            }
            else
            {
                SequenceMarker marker = this.printObject as SequenceMarker;
                if(marker != null)
                {
                    DpiScale dpiScale = new DpiScale(marker.DPI, marker.DPI);
                    marker.ResizeToText(dpiScale);
                }
                else
                {
                    ProfileObject profile = this.printObject as ProfileObject;
                    if(profile != null)
                    {
                        profile.RefreshPreview();
                    }
                    else
                    {
                        GraphObject graph = this.printObject as GraphObject;
                        if(graph != null)
                        {
                            graph.RefreshGraph();
                        }
                        else
                        {
                            PCSWMM.Print.TScale scale = this.printObject as PCSWMM.Print.TScale;
                            if(scale != null)
                            {
                                scale.UpdateScaleBitmap();
                            }
                        }
                    }
                }
            }
            // No invalidation happens while the object reports it is loading a template.
            if(this.printObject.Canvas != null && this.printObject.IsLoadingTemplate != true)
            {
                this.printObject.Canvas.InvalidatePageImage();
            }
        }
    }

    /// <summary>
    /// Keeps designer serialization from writing TextFont.
    /// </summary>
    public bool ShouldSerializeTextFont()
    {
        return false;
    }

    public PrintFontSetting(PCSWMM.Print.TPrintObject printObject)
    {
        this.printObject = printObject;
        this.fontSize = PCSWMM.Enums.TFontSize.Medium;
    }

    private PrintFontSetting(PCSWMM.Print.TPrintObject printObject, PCSWMM.Enums.TFontSize fontSize)
    {
        this.printObject = printObject;
        this.fontSize = fontSize;
    }

    /// <summary>
    /// Changes the class only, leaving the font, the title and the display untouched.
    /// </summary>
    internal void SetFontSizeSilently(PCSWMM.Enums.TFontSize newFontSize)
    {
        this.fontSize = newFontSize;
    }

    /// <summary>
    /// The clone shares the print object. Its TextFont assignment reapplies the current font to
    /// that object, derives fontSize from the font in place of newFontSize, and runs the refresh.
    /// </summary>
    internal PrintFontSetting CloneWithFontSize(PCSWMM.Enums.TFontSize newFontSize)
    {
        return new PrintFontSetting(this.printObject, newFontSize) { TextFont = this.TextFont };
    }

    /// <summary>
    /// Returns a localized label for the size class, or an empty string for any other value.
    /// </summary>
    public override string ToString()
    {
        string str = string.Empty;
        switch(this.GetFontSize())
        {
            case PCSWMM.Enums.TFontSize.Custom:
                str = Localizer2.GetLocalizedString("110");
                break;

            case PCSWMM.Enums.TFontSize.Small:
                str = Localizer2.GetLocalizedString("1012");
                break;

            case PCSWMM.Enums.TFontSize.Medium:
                str = Localizer2.GetLocalizedString("1692");
                break;

            case PCSWMM.Enums.TFontSize.Large:
                str = Localizer2.GetLocalizedString("1011");
                break;
        }
        return str;
    }
}
