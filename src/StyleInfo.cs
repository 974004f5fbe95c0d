using System.Drawing;
using System.Windows.Forms;
using PCSWMM.Enums;
using PCSWMM.Print;

/// <summary>
/// A label style of the profile view and the print layout: the look of a text box or callout
/// (background, border, shape, pointer, alignment, font), with its key (key, e.g.
/// "Style1"), its display name, and optionally a thumbnail and the print object that shows it.
/// </summary>
public class StyleInfo
{
	/// <summary>The key of the style, "Style1" to "Style8" for the built-in ones.</summary>
	public string key;

	/// <summary>Background colour.</summary>
	public Color backColor;

	/// <summary>Border colour.</summary>
	public Color borderColor;

	/// <summary>Text colour.</summary>
	public Color textColor;

	/// <summary>Border width.</summary>
	public int borderWidth;

	public TBorderStyle borderStyle;

	/// <summary>Drop shadow.</summary>
	public bool dropShadow;

	/// <summary>Transparent background.</summary>
	public bool transparent;

	/// <summary>Set on every style the style editor opens, and copied by TextBoxObject.ApplyStyle.</summary>
	public bool bool_2;

	/// <summary>A vertical leader from the box to the anchor (callouts with the arrow pointer).</summary>
	public bool verticalLeader;

	public HorizontalAlignment horizontalAlignment;

	public VAlign verticalAlignment;

	public Font font;

	public ArrowType arrowType;

	/// <summary>The thumbnail shown for the style.</summary>
	public Image thumbnail;

	/// <summary>The print object that shows the style, made by EnsurePrintObject when needed.</summary>
	public TPrintObject printObject;

	private string name;

	private TShape shape;

	public Image Thumbnail
	{
		get
		{
			return this.thumbnail;
		}
	}

	public TPrintObject PrintObject
	{
		get
		{
			return this.printObject;
		}
	}

	public int BorderWidth
	{
		get
		{
			return this.borderWidth;
		}
	}

	/// <summary>The display name.</summary>
	public string GetDisplayName()
	{
		return this.name;
	}

	public string GetName()
	{
		return this.GetDisplayName();
	}

	public void SetName(string value)
	{
		this.name = value;
	}

	/// <summary>The shape of the box.</summary>
	public TShape GetShape()
	{
		return this.shape;
	}

	public void SetShape(TShape value)
	{
		this.shape = value;
	}

	public TShape GetShapeType()
	{
		return this.shape;
	}

	/// <summary>Whether the other style looks the same (the key, name, thumbnail and print object are not compared).</summary>
	public bool LooksLike(StyleInfo other)
	{
		if (other == null)
		{
			return false;
		}
		return this.backColor.ToArgb() == other.backColor.ToArgb()
			&& this.borderColor.ToArgb() == other.borderColor.ToArgb()
			&& this.textColor.ToArgb() == other.textColor.ToArgb()
			&& this.borderWidth == other.borderWidth
			&& this.borderStyle == other.borderStyle
			&& this.dropShadow == other.dropShadow
			&& this.transparent == other.transparent
			&& this.shape == other.shape
			&& this.horizontalAlignment == other.horizontalAlignment
			&& this.verticalAlignment == other.verticalAlignment
			&& Equals(this.font, other.font);
	}

	/// <summary>
	/// Makes the print object of the style if it has none or one of the wrong kind: a callout with
	/// the arrow pointer for CalloutA, a plain callout otherwise.
	/// </summary>
	public void EnsurePrintObject()
	{
		if (this.shape == TShape.CalloutA)
		{
			if (!(this.printObject is CalloutArrowShape))
			{
				this.printObject = new CalloutArrowShape();
			}
		}
		else if (!(this.printObject is CalloutShape) || this.printObject is CalloutArrowShape)
		{
			this.printObject = new CalloutShape();
		}
	}

	/// <summary>
	/// Takes the kind of the other style: its name, shape, pointer and leader. With copyAll the
	/// colours, border, shadow, transparency, alignment and font are taken as well.
	/// </summary>
	public void CopyStyleFrom(StyleInfo source, bool copyAll)
	{
		if (source == null)
		{
			return;
		}
		this.name = source.name;
		this.shape = source.shape;
		this.arrowType = source.arrowType;
		this.verticalLeader = source.verticalLeader;
		if (copyAll)
		{
			this.backColor = source.backColor;
			this.borderColor = source.borderColor;
			this.textColor = source.textColor;
			this.borderWidth = source.borderWidth;
			this.borderStyle = source.borderStyle;
			this.dropShadow = source.dropShadow;
			this.transparent = source.transparent;
			this.bool_2 = source.bool_2;
			this.horizontalAlignment = source.horizontalAlignment;
			this.verticalAlignment = source.verticalAlignment;
			this.font = source.font;
		}
	}
}
