/*
 * A side panel lists point-of-interest categories in a gallery and turns a single selection into a
 * filter on a POIControl. The list always starts with five fixed categories, then the file
 * extensions found among the main form's POIs, then their tag names. Choosing a fixed category
 * sets the matching filter, refreshes the linked view and applies the filter, and the Clear button
 * resets the filter to All. SetPoiControl must be called before RefreshTypeList fills anything,
 * because the list is rebuilt only once both the main form and the POIControl are known.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public partial class DocumentList : UserControl
{
	/// <summary>
	/// Gallery positions of the five fixed category items that RefreshTypeList always adds first.
	/// </summary>
	private const int PhotosIndex = 0;

	private const int VideosIndex = 1;

	private const int DocumentsIndex = 2;

	private const int LayersIndex = 3;

	private const int TimeseriesIndex = 4;

	private FormMain formMain;

	private POIControl poiControl;

	/// <summary>
	/// Refreshed after each filter change when not null.
	/// </summary>
	internal Control7 linkedView;

	private SeparatorLine divider;

	/// <summary>
	/// Count of fixed and extension items; any item at this index or later is a tag name.
	/// </summary>
	private int fixedItemCount;

	/// <summary>
	/// True while the Clear button deselects items, so the selection handler ignores the events
	/// this raises.
	/// </summary>
	private bool isClearing;

	private IContainer components;

	private NGalleryPanel lstTypes;

	private CollapsiblePanel pnlType;

	private HighlightableButton btnClear;

	internal PanelHeader GetPanelHeader()
	{
		return this.pnlType.GetHeader();
	}

	internal HighlightableButton GetClearButton()
	{
		return this.btnClear;
	}

	internal bool IsDividerVisible()
	{
		return this.divider.Visible;
	}

	internal void SetDividerVisible(bool visible)
	{
		this.divider.Visible = visible;
		this.divider.BringToFront();
	}

	/// <summary>
	/// LocalizeControls runs before formMain is assigned, so its RefreshTypeList call adds no items
	/// at this point.
	/// </summary>
	public DocumentList()
	{
		this.InitializeComponent();
		this.SizeChanged += new EventHandler(this.DocumentList_SizeChanged);
		this.LocalizeControls();
		this.formMain = AppContext.MainForm;
		this.pnlType.Location = new Point(0, 0);
		this.pnlType.Controls.Add(this.lstTypes);
		this.lstTypes.ShowFocusRect = false;
		this.lstTypes.FillInfo.FillStyle = FillStyle.SolidFill;
		this.pnlType.FillInfo.FillStyle = FillStyle.SolidFill;
		this.Width = 168;
		this.pnlType.Dock = DockStyle.Fill;
		SeparatorLine separatorLine = new SeparatorLine();
		separatorLine.Direction = ToggleState.Value1;
		separatorLine.LineStyle = DashStyle.Solid;
		this.divider = separatorLine;
		this.pnlType.Controls.Add(this.divider);
		this.lstTypes.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(this.lstTypes_ItemSelectionChanged);
		this.btnClear.BringToFront();
		this.btnClear.Click += new EventHandler(this.btnClear_Click);
		this.btnClear.Visible = false;
	}

	/// <summary>
	/// Deselects everything and resets the filter to All. The finally block clears isClearing even
	/// when a step throws.
	/// </summary>
	private void btnClear_Click(object sender, EventArgs e)
	{
		try
		{
			this.isClearing = true;
			this.lstTypes.DeselectAll();
			this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.All);
			this.btnClear.Visible = false;
			if (this.linkedView != null)
			{
				this.linkedView.Refresh();
			}
			this.poiControl.ApplyFilter();
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			this.isClearing = false;
		}
	}

	/// <summary>
	/// Indices 0 to 4 pick a category, and every extension or tag item (index 5 and up) falls back
	/// to All. When zero or several items are selected, the filter becomes All without a refresh,
	/// without applying the filter and without changing the Clear button.
	/// </summary>
	private void lstTypes_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		try
		{
			if (!this.isClearing)
			{
				if (this.lstTypes.SelectedItems != null && this.lstTypes.SelectedItems.Length == 1)
				{
					NGalleryItem selectedItem = this.lstTypes.SelectedItems[0];
					if (selectedItem.Index == 0)
					{
						this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.Photos);
					}
					else if (selectedItem.Index == 1)
					{
						this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.Videos);
					}
					else if (selectedItem.Index == 2)
					{
						this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.Documents);
					}
					else if (selectedItem.Index == 3)
					{
						this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.Layers);
					}
					else if (selectedItem.Index != 4)
					{
						this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.All);
					}
					else
					{
						this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.Timeseries);
					}
					this.btnClear.Visible = true;
					if (this.linkedView != null)
					{
						this.linkedView.Refresh();
					}
					this.poiControl.ApplyFilter();
				}
				else
				{
					this.poiControl.SetSelectionFilter(POIControl.SelectionFilter.All);
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	internal void SetPoiControl(POIControl poiControl)
	{
		this.poiControl = poiControl;
	}

	private void DocumentList_SizeChanged(object sender, EventArgs e)
	{
		this.UpdateLayout();
	}

	/// <summary>
	/// Lays out the gallery below the panel header, overlapping it by one pixel. The horizontal
	/// offset is -2 when the documentation list is docked and -1 otherwise, and the width is
	/// widened to match; for example, a client width of 168 with x = -1 gives 171. The divider runs
	/// down the right edge, and the Clear button is right-aligned and centred vertically in the
	/// header.
	/// </summary>
	private void UpdateLayout()
	{
		int x;
		if (this.formMain.Documentation == null || !this.formMain.Documentation.IsListDocked())
		{
			x = -1;
		}
		else
		{
			x = -2;
		}
		this.lstTypes.Location = new Point(x, this.pnlType.GetHeader().Height - 1);
		this.lstTypes.Size = new Size(base.ClientSize.Width - x + 2, base.ClientSize.Height - this.lstTypes.Location.Y);
		if (this.divider != null)
		{
			this.divider.Location = new Point(base.Width - 1, 0);
			this.divider.Height = base.Height;
		}
		this.lstTypes.ItemSize = new NSize(this.lstTypes.Width, this.formMain.int_16);
		x = base.ClientSize.Width - this.btnClear.Width;
		this.btnClear.Location = new Point(x, (this.pnlType.GetHeader().Height - this.btnClear.Height) / 2);
	}

	/// <summary>
	/// Rebuilding the list here puts the newly localized category names in place.
	/// </summary>
	internal void LocalizeControls()
	{
		this.pnlType.SetHeaderText(Localizer2.GetLocalizedString("8966"));
		this.btnClear.Text = Localizer2.GetLocalizedString("243");
		this.RefreshTypeList();
	}

	public void ApplyTheme()
	{
		NUIManager.ApplyPalette(this);
		this.BackColor = this.formMain.color_3;
		this.pnlType.BackColor = this.formMain.color_3;
		(this.pnlType.FillInfo as NRenderInfo).Color = this.formMain.color_3;
		(this.lstTypes.FillInfo as NRenderInfo).Color = this.formMain.color_3;
		this.divider.LineColor = NUIManager.Palette.ControlBorder;
	}

	/// <summary>
	/// Rebuilds the whole list while keeping the current choice. Extensions are collected
	/// case-insensitively, so "JPG" and "jpg" become one entry spelled as first seen. The selected
	/// item's label text is saved before clearing and matched against the new extension and tag
	/// items. An active category filter overrides that match. If formMain or poiControl is null,
	/// nothing changes.
	/// </summary>
	internal void RefreshTypeList()
	{
		Dictionary<string, int> extensions = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		if (this.formMain != null && this.poiControl != null)
		{
			for (int i = 0; i < this.formMain.GetPOIs().Count; i++)
			{
				string extension = this.formMain.GetPOIs()[i].GetFileExtension();
				if (!string.IsNullOrEmpty(extension) && !extensions.ContainsKey(extension))
				{
					extensions.Add(extension, i);
				}
			}
			string selectedTag = null;
			if (this.lstTypes.SelectedItems != null && this.lstTypes.SelectedItems.Length == 1)
			{
				selectedTag = (string)this.lstTypes.SelectedItems[0].Label.Tag;
			}
			this.lstTypes.Items.Clear();
			NGalleryItem item = null;
			// These five must stay in this order, because the selection handler and the filter
			// checks below map categories by index.
			this.AddGalleryItem(this.lstTypes, Localizer2.GetLocalizedString("2709"));
			this.AddGalleryItem(this.lstTypes, Localizer2.GetLocalizedString("7769"));
			this.AddGalleryItem(this.lstTypes, Localizer2.GetLocalizedString("7770"));
			this.AddGalleryItem(this.lstTypes, Localizer2.GetLocalizedString("7961"));
			this.AddGalleryItem(this.lstTypes, Localizer2.GetLocalizedString("299"));
			SortedList<string, string> sortedNames = new SortedList<string, string>();
			foreach (string key in extensions.Keys)
			{
				sortedNames.Add(key, key);
			}
			foreach (string name in sortedNames.Keys)
			{
				NGalleryItem addedItem = this.AddGalleryItem(this.lstTypes, name);
				if (selectedTag == name)
				{
					item = addedItem;
				}
			}
			// Set after the extensions and before the tags, so the count separates the two groups.
			this.fixedItemCount = this.lstTypes.Items.Count;
			sortedNames = this.CollectTagNames();
			foreach (string tagName in sortedNames.Keys)
			{
				NGalleryItem addedItem = this.AddGalleryItem(this.lstTypes, tagName);
				if (selectedTag == tagName)
				{
					item = addedItem;
				}
			}
			// Reselect the fixed item that matches the current filter, overriding any remembered
			// extension or tag.
			if (this.poiControl.GetSelectionFilter() == POIControl.SelectionFilter.Photos)
			{
				item = this.lstTypes.Items[0];
			}
			else if (this.poiControl.GetSelectionFilter() == POIControl.SelectionFilter.Videos)
			{
				item = this.lstTypes.Items[1];
			}
			else if (this.poiControl.GetSelectionFilter() == POIControl.SelectionFilter.Documents)
			{
				item = this.lstTypes.Items[2];
			}
			else if (this.poiControl.GetSelectionFilter() == POIControl.SelectionFilter.Layers)
			{
				item = this.lstTypes.Items[3];
			}
			else if (this.poiControl.GetSelectionFilter() == POIControl.SelectionFilter.Timeseries)
			{
				item = this.lstTypes.Items[4];
			}
			if (this.formMain != null)
			{
				this.lstTypes.ItemSize = new NSize(this.lstTypes.Width, this.formMain.int_16);
			}
			this.lstTypes.DeselectAllButOne(item);
			if (item != null)
			{
				item.Selected = true;
			}
			// The Clear button is shown only when something ended up selected.
			this.btnClear.Visible = (this.lstTypes.SelectedItems == null ? false : this.lstTypes.SelectedItems.Length != 0);
			this.UpdateLayout();
			return;
		}
	}

	/// <summary>
	/// Gathers the distinct tag keys across all POIs, case-sensitively, and returns them sorted.
	/// The dictionary values (the first POI index) are not used in the result.
	/// </summary>
	private SortedList<string, string> CollectTagNames()
	{
		Dictionary<string, int> tagNames = new Dictionary<string, int>();
		if (this.formMain != null)
		{
			for (int i = 0; i < this.formMain.GetPOIs().Count; i++)
			{
				Dictionary<string, int> tags = this.formMain.GetPOIs()[i].Tags;
				if (tags != null && tags.Count != 0)
				{
					foreach (string key in tags.Keys)
					{
						if (tagNames.ContainsKey(key))
						{
							continue;
						}
						tagNames.Add(key, i);
					}
				}
			}
		}
		SortedList<string, string> sortedNames = new SortedList<string, string>();
		foreach (string tagName in tagNames.Keys)
		{
			sortedNames.Add(tagName, tagName);
		}
		return sortedNames;
	}

	/// <summary>
	/// The raw text goes into Label.Tag, which the rest of the class reads back as the item's
	/// identity.
	/// </summary>
	private NGalleryItem AddGalleryItem(NGalleryPanel panel, string text)
	{
		NGalleryItem galleryItem = new TableGalleryItem(false);
		NLabelElement label = galleryItem.Label;
		label.Style.FontInfo = new NThemeFontInfo(this.Font.Name, this.Font.Size, FontStyleEx.Regular);
		label.Tag = text;
		LayerGalleryPanel.ApplyLayerLabel(null, label, null, text);
		LayerGalleryPanel.ConfigureLabel(label);
		label.Animatable = false;
		label.ItemStyle = ItemStyle.ImageAndText;
		panel.Items.Add(galleryItem);
		return galleryItem;
	}

	/// <summary>
	/// Adds a tag to the POI only when a single tag item (index at or past fixedItemCount) is
	/// selected and the POI lacks it. The item's gallery index is stored as the value.
	/// </summary>
	public void AddSelectedTypeTag(PoiEntry poi)
	{
		if (this.lstTypes.SelectedItems != null && this.lstTypes.SelectedItems.Length == 1 && poi != null)
		{
			NGalleryItem selectedItem = this.lstTypes.SelectedItems[0];
			if (selectedItem.Index >= this.fixedItemCount)
			{
				string tag = (string)selectedItem.Label.Tag;
				if (!string.IsNullOrEmpty(tag) && !poi.Tags.ContainsKey(tag))
				{
					poi.Tags.Add(tag, selectedItem.Index);
				}
			}
		}
	}

	/// <summary>
	/// Fills newNames with the tag items in the list that are not keys of existingNames. Anything
	/// the list already holds is cleared first.
	/// </summary>
	internal void CollectNewTypeNames(List<string> newNames, Dictionary<string, int> existingNames)
	{
		newNames.Clear();
		for (int i = this.fixedItemCount; i < this.lstTypes.Items.Count; i++)
		{
			string tag = (string)this.lstTypes.Items[i].Label.Tag;
			if (!existingNames.ContainsKey(tag))
			{
				newNames.Add(tag);
			}
		}
	}

	/// <summary>
	/// A tag item yields isTag and tagName. Below fixedItemCount, typeName is the item text and
	/// isFileType is true only for extension items (index above 4). Both names are trimmed, and a
	/// tag that is blank after trimming leaves isTag false.
	/// </summary>
	internal void GetSelectedTypeInfo(out bool isFileType, out string typeName, out bool isTag, out string tagName)
	{
		isFileType = false;
		typeName = null;
		isTag = false;
		tagName = null;
		if (this.lstTypes.SelectedItems != null && this.lstTypes.SelectedItems.Length == 1)
		{
			NGalleryItem selectedItem = this.lstTypes.SelectedItems[0];
			if (selectedItem.Index >= this.fixedItemCount)
			{
				isTag = true;
				tagName = (string)selectedItem.Label.Tag;
			}
			else
			{
				isFileType = selectedItem.Index > 4;
				typeName = (string)selectedItem.Label.Tag;
			}
		}
		if (typeName != null)
		{
			typeName = typeName.Trim();
		}
		if (tagName != null)
		{
			tagName = tagName.Trim();
		}
		if (string.IsNullOrEmpty(tagName))
		{
			isTag = false;
		}
	}

	/// <summary>
	/// Keeps only the first item selected and then deselects it, so the list is left with no
	/// selection.
	/// </summary>
	internal void DeselectFirstItem()
	{
		if (this.lstTypes.Items.Count < 1)
		{
			return;
		}
		NGalleryItem item = this.lstTypes.Items[0];
		this.lstTypes.DeselectAllButOne(item);
		item.Selected = false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout; the constructor and UpdateLayout later override these positions and sizes.
	/// </summary>
	private void InitializeComponent()
	{
		this.pnlType = new CollapsiblePanel();
		this.btnClear = new HighlightableButton();
		this.lstTypes = new NGalleryPanel();
		this.pnlType.SuspendLayout();
		this.lstTypes.BeginInit();
		base.SuspendLayout();
		this.pnlType.Border.Style = BorderStyle3D.Flat;
		this.pnlType.Controls.Add(this.btnClear);
		this.pnlType.Controls.Add(this.lstTypes);
		this.pnlType.Location = new Point(3, 3);
		this.pnlType.Name = "pnlType";
		this.pnlType.Size = new Size(268, 523);
		this.pnlType.TabIndex = 33;
		this.pnlType.Text = "tListControl1";
		this.btnClear.Location = new Point(182, 237);
		this.btnClear.Name = "btnClear";
		this.btnClear.Size = new Size(61, 20);
		this.btnClear.TabIndex = 32;
		this.btnClear.Text = "tButton1";
		this.btnClear.UseVisualStyleBackColor = false;
		((NRenderInfo)this.lstTypes.FillInfo).Draw = false;
		this.lstTypes.Location = new Point(15, 43);
		this.lstTypes.Name = "lstTypes";
		((NRenderInfo)this.lstTypes.ShadowInfo).Draw = false;
		this.lstTypes.Size = new Size(167, 124);
		this.lstTypes.TabIndex = 31;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.pnlType);
		base.Name = "DocumentList";
		base.Size = new Size(279, 578);
		this.pnlType.ResumeLayout(false);
		this.lstTypes.EndInit();
		base.ResumeLayout(false);
	}
}
