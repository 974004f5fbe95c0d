/*
 * SequenceMarker is a circular text box that shows a sequence number, sizes itself to fit that
 * number, and takes its colours from a selected icon palette. Setting Sequence rewrites the
 * displayed text and resizes the box. RenumberSequence picks the lowest positive number that no
 * other marker on the same page uses, and CloneFor relies on it to give copies a fresh number.
 * Most setters redraw the canvas only when one is attached and no template is loading. WriteXml
 * and ReadXml store the number, description settings and icon key inside a Sequence element that
 * wraps the base text box's own XML.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Collections.Generic;
using PCSWMM.Enums;
using PCSWMM.Print;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PCSWMM.GUI.Components;

public class SequenceMarker : TextBoxObject
{
	/// <summary>
	/// These overrides only attach PropertyFilter attributes; get and set pass straight through to
	/// the base class.
	/// </summary>
	[PropertyFilter(false)]
	public override FloatSize RealSize
	{
		get
		{
			return base.RealSize;
		}
		set
		{
			base.RealSize = value;
		}
	}

	[PropertyFilter(false)]
	public override PageMargins Padding
	{
		get
		{
			return base.Padding;
		}
		set
		{
			base.Padding = value;
		}
	}

	[PrintCategory((short)9), Browsable(false ), EditorBrowsable(EditorBrowsableState.Always), PropertyFilter(true), Editor(typeof(IconSelectorEditor), typeof(UITypeEditor)), PrintDisplayName((short)9, 0), PrintPropertyDescription((short)9, 0)]
	public IconEntry SelectedStyle
	{
		get
		{
			return this.selectedStyle;
		}
		// A style with a palette redraws through ApplyStyle. A style without one, or a null style,
		// redraws here instead, unless there is no canvas or a template is loading.
		set
		{
			this.selectedStyle = value;
			if (this.selectedStyle != null && this.selectedStyle.Palette != null)
			{
				this.ApplyStyle(this.selectedStyle.Palette);
			}
			else
			{
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.InvalidatePageImage();
				}
			}
		}
	}

	public bool ShouldSerializeSelectedIcon()
	{
		return false;
	}

	[PropertyFilter(false)]
	public override TShape ShapeType
	{
		get
		{
			return base.ShapeType;
		}
	}

	[PropertyFilter(false)]
	public override HorizontalAlignment HorizontalAlign
	{
		get
		{
			return base.HorizontalAlign;
		}
		set
		{
			base.HorizontalAlign = value;
		}
	}

	[PropertyFilter(false)]
	public override VAlign VerticalAlign
	{
		get
		{
			return base.VerticalAlign;
		}
		set
		{
			base.VerticalAlign = value;
		}
	}

	[PrintCategory((short)9), PropertyFilter(true)]
	public override PrintFontSetting FontStyle
	{
		get
		{
			return base.FontStyle;
		}
		// The box is resized after the font is applied so that it is measured with the new font
		// before the canvas is redrawn.
		set
		{
			this.ApplyFontStyle(value);
			this.ResizeToText(new DpiScale(this.DPI, this.DPI));
			if (this.Canvas != null && !this.IsLoadingTemplate)
			{
				this.Canvas.ToggleLocked();
				this.Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintCategory((short)9), PrintDisplayName((short)9, 2), PrintPropertyDescription((short)9, 2)]
	public override Color FontColor
	{
		get
		{
			return base.FontColor;
		}
		set
		{
			base.FontColor = value;
			if (this.Canvas != null && !this.IsLoadingTemplate)
			{
				this.Canvas.ToggleLocked();
				this.Canvas.InvalidatePageImage();
			}
		}
	}

	[PropertyFilter(false)]
	public override string Text2
	{
		get
		{
			return base.Text2;
		}
		set
		{
			base.Text2 = value;
		}
	}

	[Browsable(false), PropertyFilter(false)]
	public int Sequence
	{
		get
		{
			return this.sequence;
		}
		// Text2 becomes the number's decimal text, so setting 7 shows "7", and the box is then
		// resized to fit it.
		set
		{
			this.sequence = value;
		    this.Text2 = this.sequence.ToString();
		    DpiScale scale = new DpiScale(this.DPI, this.DPI);
			this.ResizeToText(scale);
		}
	}

	[PrintDisplayName((short)9, 3), PrintCategory((short)9), EditorBrowsable(EditorBrowsableState.Always), Browsable(false), PropertyFilter(true), PrintPropertyDescription((short)9, 3)]
	public string Description
	{
		get
		{
			return this.description;
		}
		set
		{
			this.description = value;
			if (this.Canvas != null && !this.IsLoadingTemplate)
			{
				this.Canvas.ToggleLocked();
				this.Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintPropertyDescription((short)9, 4), PrintCategory((short)9), PrintDisplayName((short)9, 4), Browsable(false), PropertyFilter(true)]
	public Color DescColor
	{
		get
		{
			return this.descColor;
		}
		set
		{
			this.descColor = value;
			if (this.Canvas != null && !this.IsLoadingTemplate)
			{
				this.Canvas.ToggleLocked();
				this.Canvas.InvalidatePageImage();
			}
		}
	}

	[PrintDisplayName((short)9, 5), PrintCategory((short)9), Browsable(false), PrintPropertyDescription((short)9, 5), PropertyFilter(true)]
	public TDescStyle DescStyle
	{
		get
		{
			return this.descStyle;
		}
		// Any style other than Transparent needs a visible frame. A missing border becomes solid
		// at width 10, and icons whose key starts with "seq" get a white background.
		set
		{
			this.descStyle = value;
			switch (this.descStyle)
			{
				case TDescStyle.Transparent:
					{
						break;
					}
				default:
					{
						if (this.Border.Style == TBorderStyle.None)
						{
							this.Border.Style = TBorderStyle.Solid;
							this.Border.Width = 10;
						}
						if (this.selectedStyle != null && this.selectedStyle.IconKey != null && this.selectedStyle.IconKey.StartsWith("seq"))
						{
							this.BGColor = Color.White;
						}
						break;
					}
			}
			if (this.Canvas != null && !this.IsLoadingTemplate)
			{
				this.Canvas.InvalidatePageImage();
			}
		}
	}

	[PropertyFilter(false)]
	public override ItemPosition SequenceLink
	{
		get
		{
			return base.SequenceLink;
		}
		set
		{
			base.SequenceLink = value;
		}
	}

	[PropertyFilter(false)]
	public override bool IsTransparent
	{
		get
		{
			return base.IsTransparent;
		}
		set
		{
			base.IsTransparent = value;
		}
	}

	[PropertyFilter(false)]
	public override StyleInfo Style
	{
		get
		{
			return base.Style;
		}
		set
		{
			base.Style = value;
		}
	}

	/// <summary>
	/// True only when the selected icon has a picture but no palette, so there are no colours to
	/// copy from it.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasImageOnlyStyle()
	{
		return this.SelectedStyle != null && this.SelectedStyle.Picture != null && this.SelectedStyle.Palette == null;
	}

	/// <summary>
	/// Returning false keeps component-model serialization from persisting these values; WriteXml
	/// writes description, colour, style and icon key itself.
	/// </summary>
	public bool ShouldSerializeSelectedStyle()
	{
		return false;
	}

	public bool ShouldSerializeDescription()
	{
		return false;
	}

	public bool ShouldSerializeDescColor()
	{
		return false;
	}

	public bool ShouldSerializeDescStyle()
	{
		return false;
	}

    public SequenceMarker()
	{
		this.InitializeDefaults();
	}

	/// <summary>
	/// Defaults are set before the page is assigned, so ResizeToText, which needs TopPage, does
	/// nothing during InitializeDefaults.
	/// </summary>
	public SequenceMarker(PrintPage page)
	{
		this.InitializeDefaults();
		this.TopPage = page;
	}

	/// <summary>
	/// If this marker is among its page's controls, its current number counts as taken, so it may
	/// receive a different number.
	/// </summary>
	public void RenumberSequence()
	{
	    this.Sequence = this.GetNextFreeSequence();
	}

	/// <summary>
	/// descColor and descStyle are written to their fields directly, which skips the DescStyle
	/// setter's border and background logic.
	/// </summary>
	protected override void InitializeDefaults()
	{
		base.InitializeDefaults();
		this.Name = Localizer2.GetLocalizedName("5140");
		this.DropShadow = true;
		this.Border.Style = TBorderStyle.Solid;
		this.Border.Width = 10;
		this.Border.Color = Color.Black;
		this.BGColor = Color.White;
		this.FontColor = Color.Black;
		this.descColor = Color.Black;
		this.HorizontalAlign = HorizontalAlignment.Center;
		this.VerticalAlign = VAlign.Middle;
		this.ShapeType = TShape.Circle;
		this.descStyle = TDescStyle.Transparent;
	}

	public override string GetObjectName()
	{
		return string.Format("{0}: {1}", TPrintObject.Categories[9], this.Name);
	}

	/// <summary>
	/// Canvas is set to null while the colours change, so setters that check it, such as FontColor,
	/// skip their own redraw. The finally block restores it and redraws once. A null palette
	/// changes nothing.
	/// </summary>
	public void ApplyStyle(IconPalette palette)
	{
		if (palette != null)
		{
			PageCanvas canvas = this.Canvas;
			try
			{
				this.Canvas = null;
				this.BGColor = palette.BackColor;
				this.Border.Color = palette.BorderColor;
				this.FontColor = palette.TextColor;
			}
			finally
			{
				this.Canvas = canvas;
				if (this.Canvas != null && !this.IsLoadingTemplate)
				{
					this.Canvas.InvalidatePageImage();
				}
			}
			return;
		}
	}

	/// <summary>
	/// Collects the numbers of every SequenceMarker on TopPage and returns the smallest positive
	/// number not among them. For example, markers numbered 1, 2 and 4 give 3. With no page, or no
	/// markers on it, the result is 1.
	/// </summary>
	private int GetNextFreeSequence()
	{
		int candidate = 1;
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		if (this.TopPage != null)
		{
		    for (int index = 0; index < this.TopPage.Controls.Count; ++index)
		    {
		        SequenceMarker marker = this.TopPage.Controls[index] as SequenceMarker;
		        if (marker != null && !dictionary.ContainsKey(marker.Sequence))
		            dictionary.Add(marker.Sequence, index);
		    }
		}
		while (dictionary.ContainsKey(candidate))
			candidate++;
		return candidate;
	}

	/// <summary>
	/// The clone is built on the target page, so its number is chosen among the markers already
	/// there rather than copied from the source.
	/// </summary>
	public override TPrintObject CloneFor(PrintPage page, bool copyProperties)
	{
		SequenceMarker clone = new SequenceMarker(page);
		clone.SelectedStyle = this.SelectedStyle;
		if (clone.SelectedStyle != null && clone.SelectedStyle.Palette != null)
		{
			clone.ApplyStyle(clone.SelectedStyle.Palette);
		}
		clone.RenumberSequence();
		if (copyProperties)
		{
			clone.CopyFrom(this);
			// Text2 is rebuilt after CopyFrom so the displayed text matches the clone's renumbered
			// Sequence.
			clone.Text2 = clone.Sequence.ToString();
			clone.descColor = this.descColor;
			clone.description = this.description;
			clone.descStyle = this.descStyle;
		}
		return clone;
	}

	/// <summary>
	/// Does nothing unless there is text and a page. Any exception thrown during measuring or
	/// sizing is swallowed, which leaves the current size unchanged.
	/// </summary>
	public void ResizeToText(DpiScale scale)
	{
		try
		{
			if (!string.IsNullOrEmpty(this.Text2))
			{
				if (this.TopPage != null)
				{
					Graphics graphics = Graphics.FromHwnd(this.Handle);
					Font font = scale.ScaleFont(this.Font);
					string text;
					// Numbers up to 99 are all measured as "99", so one- and two-digit markers
					// come out the same size; only larger numbers use their own text.
					text = this.Sequence > 99 ? this.Text2 : "99";
					SizeF sizeF = graphics.MeasureString(text, font);
					float num = sizeF.Width;
					// The larger of width and height is kept so the result is a square that fits
					// the text either way.
					if (num < sizeF.Height)
					{
						num = sizeF.Height;
					}
					// Adds 4 pixels and converts pixels to inches. A 30 by 20 pixel measurement at
					// 100 DPI gives (30+4)/100 = 0.34 for each side.
					float num2 = (num + 4f) / (float)this.DPI;
					if (this.TopPage != null && this.TopPage.GetUnitSystem() == FieldCatalog.TUnitSystem.SI)
					{
						// For SI pages the size is multiplied by InchPerMM before it is stored.
						num2 *= InchPerMM;
					}
					this.SetRealSize = new FloatSize(num2, num2);
					this.UpdateHandleBounds();
					if (this.Canvas != null && this.Canvas.Host != null)
					{
						this.Canvas.Host.propGrid.Refresh();
					}
				}
			}
		}
		catch
		{
		}
	}

    private const string SeriesTag = "Series";
    private const string IconNameTag = "Iconname";
	internal const string DescriptionTag = "Description";
	internal const string DescColorTag = "DescColor";
	internal const string DescStyleTag = "DescStyle";
    private int sequence;
    private string description;
    private Color descColor;
    private IconEntry selectedStyle;
    private TDescStyle descStyle;


    /// <summary>
    /// The link number is cleared before anything is written. The output is a Sequence element
    /// holding the base XML, then Series, Description, DescColor (ARGB integer), DescStyle (enum
    /// name) and, when there is an icon key, Iconname.
    /// </summary>
    public override void WriteXml(XmlWriter writer)
	{
		if (this.SequenceLink != null)
		{
			this.SequenceLink.Number = 0;
		}
		writer.WriteStartElement("Sequence");
		base.WriteXml(writer);
		writer.WriteStartElement("Series");
		writer.WriteString(this.Sequence.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("Description");
		TextBoxObject.WriteTextElement(writer, this.Description);
		writer.WriteEndElement();
		writer.WriteStartElement("DescColor");
		writer.WriteString(this.descColor.ToArgb().ToString());
		writer.WriteEndElement();
		writer.WriteStartElement("DescStyle");
		writer.WriteString(this.descStyle.ToString());
		writer.WriteEndElement();
		if (this.SelectedStyle != null && !string.IsNullOrEmpty(this.SelectedStyle.IconKey))
		{
			writer.WriteStartElement("Iconname");
			writer.WriteString(this.SelectedStyle.IconKey);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Acts only when the reader is on a Sequence element. The base content is read first, then
	/// each child element is handled by name until the reader reaches a node that is not an
	/// element.
	/// </summary>
	public override void ReadXml(XmlReader reader, StringBuilder errors)
	{
		if (reader.NodeType == XmlNodeType.Element)
		{
			if (reader.Name == "Sequence")
			{
				reader.Read();
				base.ReadXml(reader, errors);
				reader.Read();
				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						string name = reader.Name;
						string text;
					    if (!(name == "Series"))
					    {
					        if (!(name == "Description"))
					        {
					            if (!(name == "DescColor"))
					            {
					                if (!(name == "DescStyle"))
					                {
					                    if (!(name == "Iconname"))
					                    {
					                        // Unknown child elements are recorded in errors and
					                        // their content is read past, so parsing continues.
					                        errors.AppendFormat(TPrintObject.err_badAttr, "Sequence", this.Name, reader.Name);
					                        reader.ReadElementContentAsString();
					                    }
					                    else
					                    {
					                        // Assigning through the property also applies the
					                        // found icon's palette.
					                        this.SelectedStyle = FormIconSelector.FindIcon(reader.ReadElementContentAsString(), true);
					                    }
					                }
					                else
					                {
					                    text = reader.ReadElementContentAsString();
					                    try
					                    {
					                        // A DescStyle value that does not parse leaves the
					                        // current style unchanged.
					                        this.descStyle = (TDescStyle)Enum.Parse(typeof(TDescStyle), text);
					                    }
					                    catch
					                    {
					                    }
					                }
					            }
					            else
					            {
					                text = reader.ReadElementContentAsString();
					                this.descColor = Color.FromArgb(Convert.ToInt32(text));
					            }
					        }
					        else
					        {
					            this.Description = TextBoxObject.ReadTextElement(reader);
					        }
					    }
					    else
					    {
					        // Going through the Sequence setter also refreshes Text2 and the box
					        // size.
					        this.Sequence = Convert.ToInt32(reader.ReadElementContentAsString());
					    }
					}
					if (reader.NodeType != XmlNodeType.Element)
					{
						break;
					}
				}
			}
			return;
		}
	}
}
