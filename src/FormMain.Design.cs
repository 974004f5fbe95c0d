/*
 * Provides a separator control and two backstage pages that list clickable gallery items.
 * SeparatorLine draws either one pen line or, in its Custom style, a bar whose two ends fade in
 * from transparent around a solid middle. A vertical, expandable bar can bend into left-pointing
 * notches, placed at ScrollPosition or at the marked items of an attached gallery panel.
 * BackstageSeparator adds a short segment beside a selected button. New and Print stack a header,
 * a notes label and a gallery in their constructors, fill the gallery in LoadItems, route clicks
 * by the tag on each item's label, and on Flush reapply the palette and resize the gallery.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;

public partial class SeparatorLine : Control
{
	/// <summary>
	/// Has the same value as the literal 10 used for the notch offsets and for the extra width of
	/// an expandable vertical separator.
	/// </summary>
	private const int ArrowSize = 10;

	/// <summary>
	/// State value passed to galleryPanel.GetItems in OnPaint to choose which items get a notch in
	/// the line.
	/// </summary>
	private const ItemState MarkedItemState = (ItemState)96;

	/// <summary>
	/// Kept at 1 or more by the setter; it sets the control's cross size in UpdateSize and the pen
	/// width when painting.
	/// </summary>
	private int thickness;

	/// <summary>
	/// Value0 lays the line horizontally, so Height follows thickness and the line runs along x;
	/// any other value lays it vertically.
	/// </summary>
	private ToggleState direction;

	/// <summary>
	/// Custom selects the gradient bar painting; any other DashStyle draws a single pen line.
	/// </summary>
	private DashStyle lineStyle;

	private Color lineColor;

	private bool expandable;

	/// <summary>
	/// Y coordinate, in this control's pixels, where the notch is centred when no gallery panel is
	/// attached.
	/// </summary>
	private int scrollPosition;

	/// <summary>
	/// When set, notch positions come from this panel's marked items instead of ScrollPosition.
	/// </summary>
	private NGalleryPanel galleryPanel;

	public int Thickness
	{
		get
		{
			return thickness;
		}
		set
		{
			// Setting 0 or -3 stores 1. UpdateSize then resizes the control before the immediate
			// repaint.
			thickness = value;
			if (thickness < 1)
			{
				thickness = 1;
			}
			UpdateSize();
			Refresh();
		}
	}

	public ToggleState Direction
	{
		get
		{
			return direction;
		}
		set
		{
			direction = value;
			// Changing direction swaps which dimension UpdateSize drives, so the size is
			// recomputed before repainting.
			UpdateSize();
			Refresh();
		}
	}

	public DashStyle LineStyle
	{
		get
		{
			return lineStyle;
		}
		set
		{
			lineStyle = value;
			// Repaints without resizing; UpdateSize, which sizes by LineStyle, runs on the next
			// Thickness, Direction, Expandable or size change.
			Refresh();
		}
	}

	public Color LineColor
	{
		get
		{
			return lineColor;
		}
		set
		{
			lineColor = value;
		}
	}

	public bool Expandable
	{
		get
		{
			return expandable;
		}
		set
		{
			expandable = value;
			// Only the vertical Custom width reacts, gaining 10 px so a notch drawn left of the
			// bar fits.
			UpdateSize();
		}
	}

	public int ScrollPosition
	{
		get
		{
			return scrollPosition;
		}
		set
		{
			scrollPosition = value;
			// Invalidate queues a repaint rather than drawing at once, so several position changes
			// before the next paint are drawn once.
			Invalidate();
		}
	}

	public int ThumbLength
	{
		get
		{
			// Length of each faded end. OnPaint lowers it to half the line's length when the
			// control is shorter, and nothing here raises it again.
			return thumbLength;
		}
		set
		{
			thumbLength = value;
		}
	}

	public NGalleryPanel GalleryPanel
	{
		get
		{
			return galleryPanel;
		}
		set
		{
			galleryPanel = value;
		}
	}

	private int thumbLength = 40;

	/// <summary>
	/// User painting, double buffering and transparent background support let the faded ends blend
	/// into the parent; the control is kept out of focus and the tab order. Defaults are
	/// horizontal, 1 px and Custom style.
	/// </summary>
	public SeparatorLine()
	{
		direction = ToggleState.Value0;
		thickness = 1;
		SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		SetStyle(ControlStyles.Selectable, false);
		TabStop = false;
		BackColor = Color.Transparent;
		lineStyle = DashStyle.Custom;
		lineColor = Color.Gray;
	}

	/// <summary>
	/// Sets only the dimension across the line; the length is left to layout. Custom adds a 1 px
	/// margin on each side: Thickness 3 horizontal gives Height 5, and vertical expandable gives
	/// Width 15. Other styles use the thickness alone. Exceptions are written to the console and
	/// swallowed.
	/// </summary>
	private void UpdateSize()
	{
		try
		{
			if (LineStyle == DashStyle.Custom)
			{
				if (Direction == ToggleState.Value0)
				{
					Height = Thickness + 2;
				}
				else if (Expandable)
				{
					Width = Thickness + 2 + 10;
				}
				else
				{
					Width = Thickness + 2;
				}
			}
			else
			{
				int num = Thickness;
				if (num < 1)
				{
					num = 1;
				}
				if (Direction == ToggleState.Value0)
				{
					Height = num;
				}
				else
				{
					Width = num;
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.ToString());
		}
	}

	protected override void OnSizeChanged(EventArgs eventArgs)
	{
		base.OnSizeChanged(eventArgs);
		// Pins the cross dimension back to the thickness-derived value after layout stretches it;
		// the nested size change sets the same value and so raises no further event.
		UpdateSize();
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		Graphics graphics = pevent.Graphics;
		int num;
		// The palette border colour with alpha 0 becomes the transparent start of each fade.
		Color color = NUIManager.Palette.Border;
		Color color2 = Color.FromArgb(0, color.R, color.G, color.B);
		try
		{
			// The solid middle and the fade ends use the border colour at half alpha.
			color = Color.FromArgb(128, color.R, color.G, color.B);
			RectangleF rectangleF;
			LinearGradientBrush linearGradientBrush;
			SolidBrush solidBrush = new SolidBrush(color);
			PointF pointF;
			// Non-Custom styles draw one line along the top edge or left edge and stop there.
			if (lineStyle != DashStyle.Custom)
			{
				Pen pen = new Pen(LineColor);
				pen.DashStyle = lineStyle;
				pen.Width = Thickness;
				if (Direction == ToggleState.Value0)
				{
					graphics.DrawLine(pen, 0, 0, Width, 0);
				}
				else
				{
					graphics.DrawLine(pen, 0, 0, 0, Height);
				}
				return;
			}
			if (Thickness < 1)
			{
				Thickness = 1;
			}
			// num is half the line's length and caps ThumbLength so the two ends never overlap.
			// With Width 60, num is 30 and ThumbLength becomes 30, so the ends meet and no middle
			// is filled.
			if (Direction == ToggleState.Value0)
			{
				num = Width / 2;
			}
			else
			{
				num = Height / 2;
			}
			if (num < ThumbLength)
			{
				ThumbLength = num;
			}
			// A zero-length control paints nothing.
			if (num == 0)
			{
				return;
			}
			if (Direction == ToggleState.Value0)
			{
				// With Width 200 and ThumbLength 40, the left fade covers 0–40 and the right fade
				// covers 160–200. pointF keeps the left fade's right edge, so the middle fill
				// spans 40–160.
				rectangleF = new RectangleF(0f, 1f, ThumbLength, Thickness + 1);
				pointF = new PointF(rectangleF.Right, rectangleF.Y);
				linearGradientBrush = new LinearGradientBrush(rectangleF, color2, color, 0f);
				graphics.FillRectangle(linearGradientBrush, rectangleF);
				rectangleF = new RectangleF(Width - ThumbLength, 1f, ThumbLength, Thickness + 1);
				linearGradientBrush = new LinearGradientBrush(rectangleF, color, color2, 0f);
				graphics.FillRectangle(linearGradientBrush, rectangleF);
				if (num > ThumbLength)
				{
					rectangleF = new RectangleF(pointF.X, pointF.Y, rectangleF.Left - pointF.X, Thickness + 1);
					graphics.FillRectangle(solidBrush, rectangleF);
				}
			}
			else
			{
				// With a gallery, Expandable alone enables notches. Without one, ScrollPosition
				// must leave 10 px for the notch clear of both fades: with Height 300 and
				// ThumbLength 40, it must be 51 through 279.
				bool showMarker;
				if (galleryPanel != null)
				{
					showMarker = Expandable;
				}
				else
				{
					showMarker = Expandable && ScrollPosition > ThumbLength + 10 && ScrollPosition < Height - 10 - 10;
				}
				// The bar sits flush right, leaving room on its left for notches; x is clamped to
				// at least 1.
				float num2 = Width - Thickness;
				if (num2 < 1f)
				{
					num2 = 1f;
				}
				if (ThumbLength > 0)
				{
					rectangleF = new RectangleF(num2, 0f, Thickness, ThumbLength);
					pointF = new PointF(rectangleF.X, rectangleF.Bottom);
					linearGradientBrush = new LinearGradientBrush(rectangleF, color2, color, 90f);
					graphics.FillRectangle(linearGradientBrush, rectangleF);
					rectangleF = new RectangleF(num2, Height - ThumbLength, Thickness, ThumbLength);
					// When notches are shown and the bottom fade would start above
					// ScrollPosition+10, the fade is moved down to start there and reaches the
					// bottom.
					if (showMarker && rectangleF.Y < (float)(ScrollPosition + 10))
					{
						rectangleF.Y = ScrollPosition + 10;
						rectangleF.Height = Height - rectangleF.Y;
					}
					linearGradientBrush = new LinearGradientBrush(rectangleF, color, color2, 90f);
					graphics.FillRectangle(linearGradientBrush, rectangleF);
				}
				else
				{
					// With ThumbLength 0, the zero-height rectangles only fix the top and bottom
					// anchors, so the middle spans the whole height.
					rectangleF = new RectangleF(num2, 0f, Thickness, ThumbLength);
					pointF = new PointF(rectangleF.X, rectangleF.Bottom);
					rectangleF = new RectangleF(num2, Height - ThumbLength, Thickness, ThumbLength);
				}
				if (num > ThumbLength)
				{
					// The middle runs from the bottom of the top fade to the top of the bottom
					// fade, plus 1 px to close the seam.
					rectangleF = new RectangleF(pointF.X, pointF.Y, Thickness, rectangleF.Top - pointF.Y + 1f);
					if (showMarker)
					{
						Pen pen2 = new Pen(LineColor, Thickness);
						graphics.SmoothingMode = SmoothingMode.HighQuality;
						graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
						if (galleryPanel == null)
						{
							// With ScrollPosition 100, the path runs straight down to 90, out to
							// (x-10, 100), back to 110 and then down to the middle's bottom.
							PointF pointF3 = new PointF(pointF.X, ScrollPosition - 10);
							graphics.DrawLine(pen2, pointF, pointF3);
							pointF = new PointF(pointF.X - 10f, ScrollPosition);
							graphics.DrawLine(pen2, pointF3, pointF);
							pointF3.Y = ScrollPosition + 10;
							graphics.DrawLine(pen2, pointF, pointF3);
							pointF = new PointF(pointF3.X, rectangleF.Bottom);
							graphics.DrawLine(pen2, pointF3, pointF);
						}
						else
						{
							// Notch half-height is half the item height, capped at 10.
							num = galleryPanel.ItemSize.Height;
							num /= 2;
							if (num > 10)
							{
								num = 10;
							}
							// Offset that turns an item index into a y in this control: the
							// panel's distance below this control, minus its scroll, plus centring
							// of a 20 px span in the item. A panel 30 px lower, unscrolled, with
							// 60 px items gives 50, so index 2 lands at y 170.
							int num3 = galleryPanel.Location.Y - Location.Y - galleryPanel.ScrollAmount.Height + (galleryPanel.ItemSize.Height - 20) / 2;
							NGalleryItem[] items = galleryPanel.GetItems(MarkedItemState, true);
							if (items != null)
							{
								for (int i = 0; i < items.Length; i++)
								{
									PointF pointF4 = new PointF(pointF.X, items[i].Index * galleryPanel.ItemSize.Height + num3);
									// Notches whose 20 px span falls outside the control are
									// skipped, and the line continues from the last drawn point.
									if (!(pointF4.Y < 0f) && !(pointF4.Y + 20f > Height))
									{
										graphics.DrawLine(pen2, pointF, pointF4);
										// Each notch ends on the bar, and the next segment starts
										// there, so successive notches chain into one polyline.
										pointF = new PointF(pointF.X - num, pointF4.Y + num);
										graphics.DrawLine(pen2, pointF4, pointF);
										pointF4.Y = pointF.Y + num;
										graphics.DrawLine(pen2, pointF, pointF4);
										pointF = pointF4;
									}
								}
							}
							// Closes the path down to the bottom of the middle section.
							PointF pointF2 = new PointF(pointF.X, rectangleF.Bottom);
							graphics.DrawLine(pen2, pointF, pointF2);
						}
					}
					else
					{
						// Without notches, the middle is a plain solid fill.
						graphics.FillRectangle(solidBrush, rectangleF);
					}
				}
			}
		}
		catch (Exception ex2)
		{
			Console.Write(ex2.ToString());
		}
	}
}

/// <summary>
/// Vertical solid separator that may draw an extra segment in the ControlBorder colour along its
/// left column, beside the selected button.
/// </summary>
internal class BackstageSeparator : SeparatorLine
{
	internal HighlightableButton SelectedButton;

	internal BackstageSeparator()
	{
		LineStyle = DashStyle.Solid;
		Direction = ToggleState.Value1;
	}

	protected override void OnPaint(PaintEventArgs pevent)
	{
		FormMain formMain = AppContext.MainForm;
		base.OnPaint(pevent);
		// The segment is drawn only while the documentation dock is visible and its list is not
		// docked.
		if (SelectedButton != null && SelectedButton.Visible && formMain != null && formMain.Documentation != null && formMain.DocumentationDock.Visible && !formMain.Documentation.IsListDocked())
		{
			Point point = PointToScreen(Point.Empty);
			Point point2 = SelectedButton.PointToScreen(Point.Empty);
			point2.X += SelectedButton.Width - 1;
			// The button's right edge minus one must sit at this control's screen x, and its top
			// must lie within this control's height.
			if (point.X == point2.X && point2.Y >= point.Y && point2.Y <= point.Y + Height)
			{
				Graphics graphics = pevent.Graphics;
				Pen pen = new Pen(NUIManager.Palette.ControlBorder);
				// Converts the button's screen top into local y; the segment spans the button's
				// height.
				int num = point2.Y - point.Y;
				graphics.DrawLine(pen, 0, num, 0, num + SelectedButton.Height - 1);
				pen.Dispose();
			}
		}
	}
}

public class New : UserControl, IFlushable
{
	private NGalleryPanel galleryPanel;

	/// <summary>
	/// Hex form of the ControlText palette colour that is baked into the gallery label markup, kept
	/// so ApplyPaletteChanges can find and replace it.
	/// </summary>
	private string textColor;

	private IContainer components;

	private Header headerNew;

	private NRichTextLabel lblNotes;

	public New(Backstage backstage)
	{
		textColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		InitializeComponent();
		int num = AppHelpers.ScaleVertical(78);
		// The header is narrowed to thumbnailSize when the content area is wider than that.
		if (backstage.GetContentWidth() > backstage.thumbnailSize)
		{
			headerNew.Width = backstage.thumbnailSize;
		}
		int x = headerNew.Location.X;
		// The notes label goes right under the header, and the gallery goes under the notes, 6 px
		// narrower than the header's right edge.
		int num2 = headerNew.Location.Y + headerNew.Height;
		lblNotes.Location = new Point(lblNotes.Location.X, num2);
		lblNotes.StrokeInfo.Draw = false;
		lblNotes.FillInfo.Draw = false;
		lblNotes.ShadowInfo.Draw = false;
		lblNotes.Width = headerNew.Width;
		num2 += lblNotes.Height;
		galleryPanel = Help.CreateGalleryPanel(x, num2, headerNew.Bounds.Right - x - 6, num);
		galleryPanel.ItemClick += GalleryPanel_ItemClick;
		Controls.Add(galleryPanel);
		// Four rows plus 3 px fit the four items that LoadItems adds.
		galleryPanel.Height = num * 4 + 3;
		LoadItems();
	}

	/// <summary>
	/// Clears and rebuilds the items, so it can be called again. Each label's tag is the
	/// ReportSection that the click handler passes on.
	/// </summary>
	internal void LoadItems()
	{
		headerNew.Text = Localizer2.GetLocalizedString("889");
		lblNotes.Text = string.Format(Localizer2.GetLocalizedString("2485"), (object)"PCSWMM 2024 Professional 2D");
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblNotes.Text = TaskDialog.WrapWithFont(lblNotes.Text);
		}
		galleryPanel.Items.Clear();
		string text = Localizer2.GetLocalizedString("875");
		string label = TaskDialog.BuildHeadedText(text, Localizer2.GetLocalizedString("2486"));
		Backstage.AddGalleryItem(galleryPanel, Resources.logo_icon_48, label, ReportSection.Value0);
		// The second item's title reuses the first title with one token swapped.
		text = text.Replace("SWMM5", "EPANET2");
		string text2 = Localizer2.GetLocalizedString("9266");
		// Without a loaded network, items two to four are built in grayscale.
		string label2 = ((!FormMain.IsNetworkLoaded) ? TaskDialog.BuildHeadedTextGrayscale(text, text2) : TaskDialog.BuildHeadedText(text, text2));
		Backstage.AddGalleryItem(galleryPanel, Resources.logo_icon_48, label2, ReportSection.Value1);
		text = Localizer2.GetLocalizedString("2487");
		text2 = Localizer2.GetLocalizedString("2488");
		string label3 = ((!FormMain.IsNetworkLoaded) ? TaskDialog.BuildHeadedTextGrayscale(text, text2) : TaskDialog.BuildHeadedText(text, text2));
		Backstage.AddGalleryItem(galleryPanel, Resources.logo_icon_48, label3, ReportSection.Value2);
		text = Localizer2.GetLocalizedString("878");
		text2 = Localizer2.GetLocalizedString("2491");
		string label4 = ((!FormMain.IsNetworkLoaded) ? TaskDialog.BuildHeadedTextGrayscale(text, text2) : TaskDialog.BuildHeadedText(text, text2));
		Backstage.AddGalleryItem(galleryPanel, Resources.logo_icon_48, label4, ReportSection.Value3);
		if (FormMain.IsNetworkLoaded)
		{
			return;
		}
		// Indexes follow the order of the adds above. Only the second and third items are disabled
		// and given the error tooltip; the fourth stays clickable.
		galleryPanel.Items[1].Label.Enabled = false;
		galleryPanel.Items[2].Label.Enabled = false;
		galleryPanel.Items[1].Label.TooltipText = galleryPanel.Items[2].Label.TooltipText = FormMain.BuildErrorNoticeHtml();
	}

	void IFlushable.Flush()
	{
		ApplyPaletteChanges();
		// Flush sizes the panel by the actual item count plus 6 px.
		galleryPanel.Height = galleryPanel.ItemSize.Height * galleryPanel.Items.Count + 6;
	}

	protected void ApplyPaletteChanges()
	{
		NUIManager.ApplyPalette(this);
		string a = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		// Label markup is rewritten only when the palette's text colour has changed.
		if (a != textColor)
		{
			ProjectFile.ReplaceGalleryLabelText(galleryPanel, textColor, a);
			textColor = a;
		}
	}

	private void GalleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		FormMain formMain = AppContext.MainForm;
		NGalleryItem item = e.Item;
		// Clicks on disabled items are ignored.
		if (item != null && item.Label != null && item.Label.Enabled)
		{
			object tag = item.Label.Tag;
			if (tag is ReportSection)
			{
				ReportSection type = (ReportSection)tag;
				formMain.NewProject(type);
			}
		}
	}

	/// <summary>
	/// Maps the cursor into panel coordinates. It returns true and closes any open tooltip when the
	/// cursor is over a disabled item.
	/// </summary>
	internal bool IsMouseOverDisabledItem()
	{
		if (galleryPanel == null)
		{
			return false;
		}
		Point position = Control.MousePosition;
		position = galleryPanel.PointToClient(position);
		NPoint position2 = new NPoint(position.X, position.Y);
		NGalleryItem nGalleryItem = galleryPanel.ItemFromPoint(position2, true);
		if (nGalleryItem != null && !nGalleryItem.Label.Enabled)
		{
			NTooltipController.Instance.Close();
			return true;
		}
		return false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		lblNotes = new NRichTextLabel();
		headerNew = new Header();
		((ISupportInitialize)lblNotes).BeginInit();
		SuspendLayout();
		lblNotes.Location = new Point(18, 55);
		lblNotes.Name = "lblNotes";
		lblNotes.Size = new Size(378, 38);
		lblNotes.TabIndex = 4;
		headerNew.BackColor = Color.Transparent;
		headerNew.Font = new Font("Arial", 12f, FontStyle.Bold);
		headerNew.ForeColor = Color.FromArgb(98, 98, 98);
		headerNew.Location = new Point(18, 18);
		headerNew.Margin = new Padding(5, 4, 5, 4);
		headerNew.Name = "headerNew";
		headerNew.Size = new Size(378, 31);
		headerNew.TabIndex = 3;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(lblNotes);
		Controls.Add(headerNew);
		Name = "New";
		Size = new Size(614, 579);
		((ISupportInitialize)lblNotes).EndInit();
		ResumeLayout(false);
	}
}

public class Print : UserControl, IFlushable
{
	/// <summary>
	/// Matches the five items that LoadItems adds.
	/// </summary>
	private const int ItemCount = 5;

	private NGalleryPanel galleryPanel;

	/// <summary>
	/// Kept for EnsureProjectOpen in the click handler.
	/// </summary>
	private Backstage backstage;

	private string textColor;

	private IContainer components;

	private Header headerPrint;

	private NRichTextLabel lblNotes;

	public Print(Backstage backstage)
	{
		textColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		this.backstage = backstage;
		InitializeComponent();
		int num = AppHelpers.ScaleVertical(58);
		if (backstage.GetContentWidth() > backstage.thumbnailSize)
		{
			headerPrint.Width = backstage.thumbnailSize;
		}
		int x = headerPrint.Location.X;
		int num2 = headerPrint.Location.Y + headerPrint.Height;
		lblNotes.Location = new Point(lblNotes.Location.X, num2);
		lblNotes.StrokeInfo.Draw = false;
		lblNotes.FillInfo.Draw = false;
		lblNotes.ShadowInfo.Draw = false;
		lblNotes.Width = headerPrint.Width;
		num2 += lblNotes.Height;
		galleryPanel = Help.CreateGalleryPanel(x, num2, headerPrint.Bounds.Right - x - 6, num);
		galleryPanel.ItemClick += GalleryPanel_ItemClick;
		galleryPanel.Height = num * 5 + 3;
		Controls.Add(galleryPanel);
		LoadItems();
	}

	/// <summary>
	/// Label tags Option0 through Option4 pick the branch taken in GalleryPanel_ItemClick.
	/// </summary>
	internal void LoadItems()
	{
		headerPrint.Text = Localizer2.GetLocalizedString("2242");
		lblNotes.Text = Localizer2.GetLocalizedString("2494");
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblNotes.Text = TaskDialog.WrapWithFont(lblNotes.Text);
		}
		galleryPanel.Items.Clear();
		string text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("471"), Localizer2.GetLocalizedString("2495"));
		Backstage.AddGalleryItem(galleryPanel, Resources.printmap48, text, DensityKind.Option0);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("473"), Localizer2.GetLocalizedString("2496"));
		Backstage.AddGalleryItem(galleryPanel, Resources.printgraph48, text, DensityKind.Option1);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("475"), Localizer2.GetLocalizedString("2497"));
		Backstage.AddGalleryItem(galleryPanel, Resources.printprofile48, text, DensityKind.Option2);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("474"), Localizer2.GetLocalizedString("2498"));
		Backstage.AddGalleryItem(galleryPanel, Resources.printdetails48, text, DensityKind.Option3);
		text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("239"), Localizer2.GetLocalizedString("2499"));
		Backstage.AddGalleryItem(galleryPanel, Resources.printstatus48, text, DensityKind.Option4);
	}

	void IFlushable.Flush()
	{
		ApplyPaletteChanges();
		// Unlike New, the panel height here uses a fixed five rows plus 3 px.
		galleryPanel.Height = galleryPanel.ItemSize.Height * 5 + 3;
	}

	protected void ApplyPaletteChanges()
	{
		NUIManager.ApplyPalette(this);
		string a = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		if (a != textColor)
		{
			ProjectFile.ReplaceGalleryLabelText(galleryPanel, textColor, a);
			textColor = a;
		}
	}

	private void GalleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		FormMain formMain = AppContext.MainForm;
		NGalleryItem item = e.Item;
		if (item != null && item.Label != null)
		{
			object tag = item.Label.Tag;
			if (tag is DensityKind)
			{
				switch ((DensityKind)tag)
				{
				default:
					return;
				case DensityKind.Option0:
					// The first choice is refused with a message when the current project has
					// KeepTempFiles set.
					if (formMain.CurrentProject != null && formMain.CurrentProject.KeepTempFiles)
					{
						FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
						return;
					}
					formMain.ShowRightDock();
					formMain.MapDock.Activate();
					formMain.ShowTemplateDialog();
					return;
				// The graph choice needs no open project, unlike the three choices after it.
				case DensityKind.Option1:
					formMain.ShowRightDock();
					formMain.GraphDock.Activate();
					formMain.Graph.PrintGraph();
					return;
				case DensityKind.Option2:
					if (!backstage.EnsureProjectOpen(true))
					{
						return;
					}
					formMain.ShowRightDock();
					formMain.ProfileDock.Activate();
					formMain.HydraulicPanel.PrintProfile();
					return;
				case DensityKind.Option3:
					if (!backstage.EnsureProjectOpen(true))
					{
						return;
					}
					formMain.ShowRightDock();
					// When the details panel needs a refresh, printing is deferred by storing
					// PrintReport as the pending action; otherwise it prints right after
					// activation.
					if (formMain.DetailsPanel.NeedsRefresh())
					{
						formMain.DetailsPanel.PendingAction = formMain.DetailsPanel.PrintReport;
						formMain.DetailsDock.Activate();
					}
					else
					{
						formMain.DetailsDock.Activate();
						formMain.DetailsPanel.PrintReport();
					}
					return;
				case DensityKind.Option4:
					// Option4 leaves the switch and falls through to the status report code below.
					break;
				}
				if (!backstage.EnsureProjectOpen(true))
				{
					return;
				}
				formMain.ShowRightDock();
				formMain.StatusDock.Activate();
				formMain.RightStatus.PrintReport();
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		headerPrint = new Header();
		lblNotes = new NRichTextLabel();
		((ISupportInitialize)lblNotes).BeginInit();
		SuspendLayout();
		headerPrint.BackColor = Color.Transparent;
		headerPrint.ForeColor = Color.FromArgb(98, 98, 98);
		headerPrint.Location = new Point(18, 18);
		headerPrint.Margin = new Padding(5, 4, 5, 4);
		headerPrint.Name = "headerPrint";
		headerPrint.Size = new Size(378, 30);
		headerPrint.TabIndex = 5;
		lblNotes.Location = new Point(18, 55);
		lblNotes.Name = "lblNotes";
		lblNotes.Size = new Size(378, 38);
		lblNotes.TabIndex = 6;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(lblNotes);
		Controls.Add(headerPrint);
		Name = "Print";
		Size = new Size(886, 561);
		((ISupportInitialize)lblNotes).EndInit();
		ResumeLayout(false);
	}
}
