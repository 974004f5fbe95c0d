using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Enums;
using PCSWMM.Print;

/// <summary>
/// A label style of the profile view and the print layout: the look of a text box or callout
/// (background, border, shape, pointer, alignment, font), with its key (string_1, e.g.
/// "Style1"), its display name, and optionally a thumbnail and the print object that shows it.
/// </summary>
public class StyleInfo
{
	/// <summary>The key of the style, "Style1" to "Style8" for the built-in ones.</summary>
	public string string_1;

	/// <summary>Background colour.</summary>
	public Color color_0;

	/// <summary>Border colour.</summary>
	public Color color_1;

	/// <summary>Text colour.</summary>
	public Color color_2;

	/// <summary>Border width.</summary>
	public int int_0;

	public TBorderStyle tborderStyle_0;

	/// <summary>Drop shadow.</summary>
	public bool bool_0;

	/// <summary>Transparent background.</summary>
	public bool bool_1;

	/// <summary>Set on every style the style editor opens, and copied by TextBoxObject.ApplyStyle.</summary>
	public bool bool_2;

	/// <summary>A vertical leader from the box to the anchor (callouts with the arrow pointer).</summary>
	public bool bool_3;

	public HorizontalAlignment horizontalAlignment_0;

	public VAlign valign_0;

	public Font font_0;

	public ArrowType arrowType_0;

	/// <summary>The thumbnail shown for the style.</summary>
	public Image image_0;

	/// <summary>The print object that shows the style, made by method_5 when needed.</summary>
	public TPrintObject tprintObject_0;

	private string name;

	private TShape shape;

	public Image Thumbnail
	{
		get
		{
			return this.image_0;
		}
	}

	public TPrintObject PrintObject
	{
		get
		{
			return this.tprintObject_0;
		}
	}

	public int BorderWidth
	{
		get
		{
			return this.int_0;
		}
	}

	/// <summary>The display name.</summary>
	public string method_0()
	{
		return this.name;
	}

	public string GetName()
	{
		return this.method_0();
	}

	public void method_1(string value)
	{
		this.name = value;
	}

	/// <summary>The shape of the box.</summary>
	public TShape method_2()
	{
		return this.shape;
	}

	public void method_3(TShape value)
	{
		this.shape = value;
	}

	public TShape GetShapeType()
	{
		return this.shape;
	}

	/// <summary>Whether the other style looks the same (the key, name, thumbnail and print object are not compared).</summary>
	public bool method_4(StyleInfo other)
	{
		if (other == null)
		{
			return false;
		}
		return this.color_0.ToArgb() == other.color_0.ToArgb()
			&& this.color_1.ToArgb() == other.color_1.ToArgb()
			&& this.color_2.ToArgb() == other.color_2.ToArgb()
			&& this.int_0 == other.int_0
			&& this.tborderStyle_0 == other.tborderStyle_0
			&& this.bool_0 == other.bool_0
			&& this.bool_1 == other.bool_1
			&& this.shape == other.shape
			&& this.horizontalAlignment_0 == other.horizontalAlignment_0
			&& this.valign_0 == other.valign_0
			&& Equals(this.font_0, other.font_0);
	}

	/// <summary>
	/// Makes the print object of the style if it has none or one of the wrong kind: a callout with
	/// the arrow pointer for CalloutA, a plain callout otherwise.
	/// </summary>
	public void method_5()
	{
		if (this.shape == TShape.CalloutA)
		{
			if (!(this.tprintObject_0 is CalloutArrowShape))
			{
				this.tprintObject_0 = new CalloutArrowShape();
			}
		}
		else if (!(this.tprintObject_0 is CalloutShape) || this.tprintObject_0 is CalloutArrowShape)
		{
			this.tprintObject_0 = new CalloutShape();
		}
	}

	/// <summary>
	/// Takes the kind of the other style: its name, shape, pointer and leader. With copyAll the
	/// colours, border, shadow, transparency, alignment and font are taken as well.
	/// </summary>
	public void method_8(StyleInfo source, bool copyAll)
	{
		if (source == null)
		{
			return;
		}
		this.name = source.name;
		this.shape = source.shape;
		this.arrowType_0 = source.arrowType_0;
		this.bool_3 = source.bool_3;
		if (copyAll)
		{
			this.color_0 = source.color_0;
			this.color_1 = source.color_1;
			this.color_2 = source.color_2;
			this.int_0 = source.int_0;
			this.tborderStyle_0 = source.tborderStyle_0;
			this.bool_0 = source.bool_0;
			this.bool_1 = source.bool_1;
			this.bool_2 = source.bool_2;
			this.horizontalAlignment_0 = source.horizontalAlignment_0;
			this.valign_0 = source.valign_0;
			this.font_0 = source.font_0;
		}
	}
}
