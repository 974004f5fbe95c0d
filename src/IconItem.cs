/*
 * A print-page object that draws a palette picture turned by Rotation, with an optional
 * description that the base text box draws. Every property setter repaints the page image unless a
 * template is loading, so edits show at once. GetRotatedPicture makes a new bitmap for angles that
 * are not multiples of 360, and DrawWithBorder disposes it after use. WriteXml and ReadXml wrap
 * the base object's XML in an icon element and add the rotation, the description settings and the
 * icon key.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Xml;
using PCSWMM.Enums;
using PCSWMM.Print;

/// <summary>
/// Icon of a print page: a picture of the icon palette (SelectedIcon), turned by Rotation, with
/// an optional description drawn beside it like a sequence marker's; the map legend lists the
/// icons that have a description. Saved as an "Icon" element around the base object's XML.
/// </summary>
public class IconItem : TextBoxObject
{
	private const string RotationTag = "Rotation";

	private const string IconNameTag = "Iconname";

	private float rotation;

	private IconEntry selectedIcon;

	private string description;

	private Color descColor;

	private TDescStyle descStyle;

	public IconItem(PrintPage page)
	{
		InitializeDefaults();
		TopPage = page;
	}

	public float Rotation
	{
		get
		{
			return rotation;
		}
		set
		{
			rotation = value;
			RefreshPage();
		}
	}

	public IconEntry SelectedIcon
	{
		get
		{
			return selectedIcon;
		}
		set
		{
			selectedIcon = value;
			RefreshPage();
		}
	}

	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			description = value;
			RefreshPage();
		}
	}

	public Color DescColor
	{
		get
		{
			return descColor;
		}
		set
		{
			descColor = value;
			RefreshPage();
		}
	}

	public TDescStyle DescStyle
	{
		get
		{
			return descStyle;
		}
		set
		{
			descStyle = value;
			RefreshPage();
		}
	}

	protected override void InitializeDefaults()
	{
		base.InitializeDefaults();
		Name = Localizer2.GetLocalizedName("5655");
		Border.Style = TBorderStyle.None;
		descColor = Color.Black;
		descStyle = TDescStyle.Transparent;
	}

	private void RefreshPage()
	{
		// No repaint happens while a template loads, so reading a page does not redraw once per
		// property.
		if (Canvas != null && !IsLoadingTemplate)
		{
			Canvas.InvalidatePageImage();
		}
	}

	public override string GetObjectName()
	{
		return string.Format("{0}: {1}", TPrintObject.Categories[11], Name);
	}

	/// <summary>The icon's picture turned by Rotation (degrees, clockwise); null without an icon.</summary>
	internal Image GetRotatedPicture()
	{
		Image picture = selectedIcon?.Picture;
		// For a multiple of 360 the palette's own picture is returned, not a copy, so callers must
		// not dispose it.
		if (picture == null || rotation % 360f == 0f)
		{
			return picture;
		}
		double radians = rotation * Math.PI / 180.0;
		double cos = Math.Abs(Math.Cos(radians));
		double sin = Math.Abs(Math.Sin(radians));
		// The bitmap is the bounding box of the turned picture. A 32 by 16 picture needs 16 by 32
		// at 90 degrees, and 34 by 34 at 45 degrees (32 × 0.707 + 16 × 0.707 ≈ 33.9, rounded up).
		int width = (int)Math.Ceiling(picture.Width * cos + picture.Height * sin);
		int height = (int)Math.Ceiling(picture.Width * sin + picture.Height * cos);
		Bitmap bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			// Turning about the bitmap centre and drawing the picture centred on that origin keeps
			// it inside the enlarged bitmap.
			graphics.TranslateTransform(width / 2f, height / 2f);
			graphics.RotateTransform(rotation);
			graphics.DrawImage(picture, -picture.Width / 2f, -picture.Height / 2f, picture.Width, picture.Height);
		}
		return bitmap;
	}

	/// <summary>Draws the picture into the object's bounds; the base then draws the description.</summary>
	protected override void DrawWithBorder(Graphics graphics, RectangleF bounds, DpiScale scale, float factor, ref float width, out float height)
	{
		Image image = GetRotatedPicture();
		if (image != null)
		{
			graphics.DrawImage(image, bounds);
			// Only the bitmap made for a rotation is disposed; the palette picture is shared.
			if (image != selectedIcon.Picture)
			{
				image.Dispose();
			}
		}
		base.DrawWithBorder(graphics, bounds, scale, factor, ref width, out height);
	}

	public override TPrintObject CloneFor(PrintPage page, bool copyProperties)
	{
		IconItem clone = new IconItem(page);
		// Icon and rotation are always copied; the description settings only when copyProperties
		// is set.
		clone.selectedIcon = selectedIcon;
		clone.rotation = rotation;
		if (copyProperties)
		{
			clone.CopyFrom(this);
			clone.description = description;
			clone.descColor = descColor;
			clone.descStyle = descStyle;
		}
		return clone;
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement(PrintPage.IconElementName);
		base.WriteXml(writer);
		writer.WriteElementString(RotationTag, rotation.ToString(System.Globalization.CultureInfo.InvariantCulture));
		writer.WriteStartElement(SequenceMarker.DescriptionTag);
		TextBoxObject.WriteTextElement(writer, description);
		writer.WriteEndElement();
		writer.WriteElementString(SequenceMarker.DescColorTag, descColor.ToArgb().ToString());
		writer.WriteElementString(SequenceMarker.DescStyleTag, descStyle.ToString());
		// No Iconname element is written without an icon key, so reading leaves selectedIcon as it
		// was.
		if (selectedIcon != null && !string.IsNullOrEmpty(selectedIcon.IconKey))
		{
			writer.WriteElementString(IconNameTag, selectedIcon.IconKey);
		}
		writer.WriteEndElement();
	}

	/// <summary>Reads what WriteXml wrote; unknown children are reported in errors and skipped.</summary>
	public override void ReadXml(XmlReader reader, StringBuilder errors)
	{
		if (reader.NodeType != XmlNodeType.Element || reader.Name != PrintPage.IconElementName)
		{
			return;
		}
		// The first Read enters the icon element so the base reads its own XML; the second moves
		// on to this class's child elements.
		reader.Read();
		base.ReadXml(reader, errors);
		reader.Read();
		// Reading stops at the first node that is not an element, such as the closing icon tag.
		while (reader.NodeType == XmlNodeType.Element)
		{
			string name = reader.Name;
			if (name == RotationTag)
			{
				// Rotation text that does not parse sets rotation to 0, because TryParse writes
				// the out value.
				float.TryParse(reader.ReadElementContentAsString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rotation);
			}
			else if (name == SequenceMarker.DescriptionTag)
			{
				description = TextBoxObject.ReadTextElement(reader);
			}
			else if (name == SequenceMarker.DescColorTag)
			{
				descColor = Color.FromArgb(Convert.ToInt32(reader.ReadElementContentAsString()));
			}
			else if (name == SequenceMarker.DescStyleTag)
			{
				Enum.TryParse(reader.ReadElementContentAsString(), out descStyle);
			}
			else if (name == IconNameTag)
			{
				selectedIcon = FormIconSelector.FindIcon(reader.ReadElementContentAsString(), false);
			}
			else
			{
				errors.AppendFormat(TPrintObject.err_badAttr, PrintPage.IconElementName, Name, reader.Name);
				// Unknown elements are read past so the loop continues with the next sibling.
				reader.ReadElementContentAsString();
			}
		}
	}
}
