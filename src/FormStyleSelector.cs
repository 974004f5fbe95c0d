using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

// Form of the program's own, written from its callers: the gallery of text box and label styles
// that the style pickers derive from, and the predefined styles.
public class FormStyleSelector : Form
{
	private const int ItemSize = 48;

	private static StyleInfo[] predefinedStyles;

	private readonly IWindowsFormsEditorService editorService;

	private readonly NPopup popup;

	private readonly StyleInfo selectedStyle;

	private readonly int columns;

	private readonly int rows;

	protected NGalleryPanel lstIcons;

	/// <summary>Accept a style as soon as it is clicked.</summary>
	internal bool acceptOnClick = true;

	/// <summary>Set when a style was picked.</summary>
	public bool Accepted;

	/// <summary>The style picked.</summary>
	public StyleInfo SelectedStyle;

	protected FormStyleSelector()
		: this(null, null, null, 4, 2)
	{
	}

	public FormStyleSelector(IWindowsFormsEditorService editorService, NPopup popup, StyleInfo selectedStyle, int columns, int rows)
	{
		this.editorService = editorService;
		this.popup = popup;
		this.selectedStyle = selectedStyle;
		this.columns = Math.Max(1, columns);
		this.rows = Math.Max(1, rows);
		this.FormBorderStyle = FormBorderStyle.None;
		this.ShowInTaskbar = false;
		this.lstIcons = new NGalleryPanel();
		this.lstIcons.Location = new Point(0, 0);
		this.lstIcons.ItemSize = new NSize(ItemSize, ItemSize);
		this.lstIcons.ItemLayout = GalleryPanelLayout.WrapHorizontally;
		this.lstIcons.ShowFocusRect = false;
		this.lstIcons.ItemClick += new NGalleryItemEventHandler(this.lstIcons_ItemClick);
		this.Controls.Add(this.lstIcons);
		this.SizeGallery();
		if (this.GetType() == typeof(FormStyleSelector))
		{
			this.FillGallery();
		}
	}

	/// <summary>The styles the gallery shows: the predefined ones, unless a picker says otherwise.</summary>
	public virtual StyleInfo[] GetStyles()
	{
		return FormStyleSelector.GetPredefinedStyles();
	}

	public virtual StyleInfo[] GetAllStyles()
	{
		return this.GetStyles();
	}

	/// <summary>Whether a style is the one selected when the gallery opens.</summary>
	protected virtual bool IsSelected(StyleInfo style)
	{
		return style != null && this.selectedStyle != null && style.LooksLike(this.selectedStyle);
	}

	/// <summary>Fills the gallery with the styles, and selects the current one.</summary>
	protected void FillGallery()
	{
		this.lstIcons.Items.Clear();
		NGalleryItem selected = null;
		StyleInfo[] styles = this.GetAllStyles();
		if (styles != null)
		{
			foreach (StyleInfo style in styles)
			{
				NGalleryItem item = this.CreateGalleryItem(style, null);
				this.lstIcons.Items.Add(item);
				if (selected == null && this.IsSelected(style))
				{
					selected = item;
				}
			}
		}
		this.lstIcons.DeselectAllButOne(selected);
		if (selected != null)
		{
			selected.Selected = true;
		}
	}

	/// <summary>Sizes the gallery to its columns and rows, and the form to the gallery.</summary>
	protected void SizeGallery()
	{
		this.lstIcons.Width = (ItemSize + 2) * this.columns + SystemInformation.VerticalScrollBarWidth;
		this.lstIcons.Height = (ItemSize + 2) * this.rows;
		if (this.ClientSize.Width < this.lstIcons.Right || this.ClientSize.Height < this.lstIcons.Bottom)
		{
			this.ClientSize = new Size(Math.Max(this.ClientSize.Width, this.lstIcons.Right), Math.Max(this.ClientSize.Height, this.lstIcons.Bottom));
		}
	}

	/// <summary>Adds an item to the gallery and selects it.</summary>
	protected void AddAndSelectItem(NGalleryItem item)
	{
		this.lstIcons.Items.Add(item);
		this.lstIcons.DeselectAllButOne(item);
		item.Selected = true;
	}

	/// <summary>Shows a style on an existing gallery item.</summary>
	protected void ShowStyleOnItem(NGalleryItem item, StyleInfo style, Image image)
	{
		NLabelElement label = item.Label;
		if (image == null)
		{
			FormStyleSelector.PrepareStyleThumbnail(style);
		}
		label.Tag = style;
		label.ImageSize = new NSize(ItemSize, ItemSize);
		label.Image = image ?? style.Thumbnail;
		label.ImageAlign = ContentAlignment.MiddleCenter;
		label.ContentAlign = ContentAlignment.MiddleCenter;
		label.Text = null;
		label.TooltipText = style.key;
	}

	/// <summary>A gallery item showing a style (its thumbnail, unless an image is given).</summary>
	protected NGalleryItem CreateGalleryItem(StyleInfo style, Image image)
	{
		NGalleryItem item = new NGalleryItem();
		this.ShowStyleOnItem(item, style, image);
		return item;
	}

	/// <summary>The style of the selected gallery item, or null.</summary>
	internal StyleInfo GetSelectedGalleryStyle()
	{
		NGalleryItem[] items = this.lstIcons.SelectedItems;
		return items.Length == 0 ? null : items[0].Label.Tag as StyleInfo;
	}

	/// <summary>Accepts a style and closes the picker.</summary>
	internal void AcceptStyle(StyleInfo style)
	{
		this.SelectedStyle = style;
		this.Accepted = true;
		this.editorService?.CloseDropDown();
		this.Close();
		this.popup?.Close();
	}

	private void lstIcons_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		if (this.acceptOnClick && e.Item != null && e.Item.Label.Tag is StyleInfo)
		{
			this.AcceptStyle((StyleInfo)e.Item.Label.Tag);
		}
	}

	/// <summary>
	/// Gives a callout drawn in a preview its size in inches, from its size in pixels.
	/// </summary>
	internal static void SetCalloutRealSize(CalloutShape shape, DpiScale scale)
	{
		FloatPoint size = scale.ToInches(shape.Width, shape.Height);
		shape.RealSize = new FloatSize(size.X, size.Y);
	}

	/// <summary>
	/// Gives a style its print object (as LabelManager makes it) and, where it has none, its
	/// thumbnail: the callout drawn at the gallery's item size, as EditStyle draws its preview.
	/// </summary>
	internal static void PrepareStyleThumbnail(StyleInfo style)
	{
		style.EnsurePrintObject();
		if (style.thumbnail != null)
		{
			return;
		}
		DpiScale scale = new DpiScale(98f, 98f);
		CalloutShape shape = (CalloutShape)style.printObject;
		shape.Size = new Size(ItemSize - 8, ItemSize * 2 / 3);
		FormStyleSelector.SetCalloutRealSize(shape, scale);
		shape.SetAnchorPoint(scale.ToInches(shape.Width / 3, shape.Height + 8));
		shape.ApplyStyle(style);
		Bitmap bitmap = new Bitmap(ItemSize, ItemSize);
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			shape.RenderObject(graphics, scale);
		}
		style.thumbnail = bitmap;
	}

	/// <summary>The default text style: the first predefined style.</summary>
	internal static StyleInfo GetDefaultStyle()
	{
		return FormStyleSelector.GetPredefinedStyles()[0];
	}

	/// <summary>The predefined styles; the same instances on every call.</summary>
	internal static StyleInfo[] GetPredefinedStyles()
	{
		if (FormStyleSelector.predefinedStyles == null)
		{
			FormStyleSelector.predefinedStyles = StyleSelectorForm.CreateDefaultStyles().ToArray();
		}
		return FormStyleSelector.predefinedStyles;
	}
}
