/*
 * Shows a popup of scatter graph settings with two parts. The first is a property grid whose get
 * and set events send edits either to per-location styles or to graph-wide rows. The second is a
 * scrollable list of group rows, each with a color button, a point type button and a checkbox. The
 * three control arrays and seriesStyles share one index, which is kept in each control's Tag so
 * every handler can map its sender back to a style. BuildGroupControls must supply the main form
 * before the group handlers can run. isUpdating stops the checkbox handlers from pushing graph
 * updates while code is changing the boxes.
 */
using Gigasoft.ProEssentials.Enums;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

public class ScatterProperties : MyPopup
{
	/// <summary>
	/// Rebuilt by BuildGroupControls with one entry per series style. Entry i of each control array
	/// belongs to seriesStyles[i].
	/// </summary>
	private NColorButton[] colorButtons;

	private NButton[] pointTypeButtons;

	private NCheckBox[] groupCheckBoxes;

	private FormMain formMain;

	/// <summary>
	/// True while code sets checkboxes itself. OnGroupCheckedChanged and
	/// chkUseGroups_CheckedChanged then skip their graph updates, so a batch change ends in one
	/// refresh.
	/// </summary>
	private bool isUpdating;

	/// <summary>
	/// The point type gallery opened by OnPointTypeButtonClick. OnPointTypeItemClick closes and
	/// clears it once a type is picked.
	/// </summary>
	private NPopup galleryPopup;

	private List<SeriesStyle> seriesStyles;

	private CustomProperty customProperty;

	/// <summary>
	/// Set by ShowGroups. The row index stored in each grid item selects the entry here that
	/// OnSetPropertyValue edits.
	/// </summary>
	private List<LocationStyle> locationStyles;

	/// <summary>
	/// Filled on Load. OnGetPropertyValue hands these lists out through AppContext.string_0 when
	/// the grid reads the function type or category row.
	/// </summary>
	private string[] typeNames;

	private string[] categoryNames;

	private IContainer componentContainer;

	private NUIPanel pnlOut;

	private NVScrollBar barV;

	private NUIPanel pnlGroup;

	private NButton btnClose;

	private NCheckBox chkAll;

	internal ExtendedPropertyGrid propGrid;

	private NCheckBox chkUseGroups;

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsRenderOnGroups()
	{
		return chkUseGroups.Checked;
	}

	/// <summary>
	/// InitializeComponent_1 must run first, because every later line touches the controls it
	/// creates. The grid's get and set handlers are attached before SelectedObject is assigned, so
	/// the grid's first reads already go through OnGetPropertyValue.
	/// </summary>
	public ScatterProperties(NPopup parentPopup)
	{
		HelpIndex = 187;
		popup = parentPopup;
		InitializeComponent_1();
		Title = Localizer2.GetLocalizedString("5005");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		chkAll.Text = Localizer2.GetLocalizedString("2048");
		chkUseGroups.Text = Localizer2.GetLocalizedString("5324");
		BackColor = NUIManager.Palette.Control;
		pnlOut.BackColor = NUIManager.Palette.Control;
		pnlGroup.BackColor = NUIManager.Palette.Control;
		pnlOut.Border.Style = BorderStyle3D.Flat1;
		barV.ValueChanged += barV_ValueChanged;
		btnClose.Click += btnClose_Click;
		base.SizeChanged += ScatterProperties_SizeChanged;
		chkAll.CheckedChanged += chkAll_CheckedChanged;
		chkUseGroups.CheckedChanged += chkUseGroups_CheckedChanged;
		FormMain.ApplyButtonTheme(this);
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		propGrid.CategoryForeColor = NUIManager.Palette.WindowText;
		customProperty = new CustomProperty();
		customProperty.GetValue += OnGetPropertyValue;
		customProperty.SetValue += OnSetPropertyValue;
		propGrid.SelectedObject = customProperty;
		base.Load += ScatterProperties_Load;
		pnlOut.TabStop = false;
		pnlGroup.TabStop = false;
	}

	/// <summary>
	/// Reads the type and category names from formMain. It relies on formMain having been set by
	/// BuildGroupControls or AddGroupProperties before the popup loads.
	/// </summary>
	private void ScatterProperties_Load(object sender, EventArgs e)
	{
		AppHelpers.SetDocCommentLines(propGrid, 5);
		if (AppHelpers.IsDefaultColorScheme())
		{
			propGrid.LineColor = Color.LightGray;
		}
		typeNames = formMain.GetTypeNames(ProcessStage.Value1);
		categoryNames = formMain.GetCategoryNames(ProcessStage.Value1);
	}

	/// <summary>
	/// Keeps the group panel and the All box enabled only while rendering on groups. Comparison
	/// mode is toggled only for a user change, and only once formMain is known.
	/// </summary>
	private void chkUseGroups_CheckedChanged(object sender, EventArgs e)
	{
		pnlOut.Enabled = chkUseGroups.Checked;
		chkAll.Enabled = chkUseGroups.Checked;
		if (formMain != null && !isUpdating)
		{
			formMain.Graph.ToggleComparisonMode();
		}
	}

	/// <summary>
	/// Copies the All state into every row. isUpdating makes each row's OnGroupCheckedChanged
	/// return early, so the graph is marked and refreshed once after the loop instead of once per
	/// row.
	/// </summary>
	private void chkAll_CheckedChanged(object sender, EventArgs e)
	{
		if (groupCheckBoxes != null)
		{
			isUpdating = true;
			for (int i = 0; i < groupCheckBoxes.Length; i++)
			{
				groupCheckBoxes[i].Checked = chkAll.Checked;
				seriesStyles[i].IsHidden = chkAll.Checked;
				colorButtons[i].Enabled = chkAll.Checked;
				pointTypeButtons[i].Enabled = chkAll.Checked;
			}
			isUpdating = false;
			formMain.Graph.EventsManager.MarkChanged();
			formMain.Graph.ClearCheckedCommand();
			formMain.Graph.RefreshView(true);
		}
	}

	/// <summary>
	/// Returns without changes when either argument on the main form is null. If the graph check
	/// fails, an empty style list is used, which hides the group toggles below.
	/// </summary>
	public void BuildGroupControls(FormMain mainForm, bool renderOnGroups)
	{
		if (mainForm == null || mainForm.gclass1_0 == null)
		{
			return;
		}
		formMain = mainForm;
		if (formMain.Graph.method_266())
		{
			seriesStyles = formMain.Graph.EventsManager.GetGroupList();
		}
		else
		{
			seriesStyles = new List<SeriesStyle>();
		}
		int count = seriesStyles.Count;
		colorButtons = new NColorButton[count];
		groupCheckBoxes = new NCheckBox[count];
		pointTypeButtons = new NButton[count];
		// y is the top of the next row. For each row the color button sits at y, the checkbox at y
		// + 1, and y then grows by 1 + 23 + 6 = 30. Rows start at 5, 35 and 65, and three rows
		// leave y at 95, which later serves as the content height.
		int y = 5;
		// Tab order continues after chkUseGroups: pnlOut, pnlGroup, then three stops per row, and
		// chkAll and btnClose last.
		int tabIndex = chkUseGroups.TabIndex + 1;
		pnlOut.TabIndex = tabIndex++;
		pnlGroup.TabIndex = tabIndex++;
		// Kept true until the end, so the explicit call to chkUseGroups_CheckedChanged below does
		// not toggle comparison mode.
		isUpdating = true;
		pnlGroup.SuspendLayout();
		pnlGroup.Controls.Clear();
		for (int i = 0; i < count; i++)
		{
			SeriesStyle seriesStyle = seriesStyles[i];
			NColorButton nColorButton = new NColorButton();
			// The row index kept in Tag is how the color, point type and check handlers find their
			// style and sibling controls.
			nColorButton.Tag = i;
			pnlGroup.Controls.Add(nColorButton);
			nColorButton.Color = seriesStyle.Color;
			nColorButton.Size = new Size(41, 23);
			int x = 6;
			nColorButton.Location = new Point(6, y);
			nColorButton.ShowArrow = false;
			nColorButton.TabIndex = tabIndex++;
			colorButtons[i] = nColorButton;
			x = 6 + nColorButton.Width + 6;
			NButton nButton = new NButton();
			nButton.Tag = i;
			pnlGroup.Controls.Add(nButton);
			nButton.Size = new Size(23, 23);
			nButton.Location = new Point(x, y);
			nButton.Enabled = true;
			nButton.ButtonProperties.ImageSize = new Size(20, 20);
			nButton.ButtonProperties.BorderOffset = 1;
			nButton.ImageAlign = ContentAlignment.MiddleCenter;
			nButton.Image = ScenarioProperties.CreatePointTypeIcon(seriesStyle.PointType, seriesStyle.Color, 20);
			nButton.TabIndex = tabIndex++;
			pointTypeButtons[i] = nButton;
			x = x + nButton.Width + 6;
			y++;
			NCheckBox nCheckBox = new NCheckBox();
			nCheckBox.Tag = i;
			nCheckBox.Text = seriesStyle.Name;
			pnlGroup.Controls.Add(nCheckBox);
			nCheckBox.AutoSize = false;
			nCheckBox.Size = new Size(pnlGroup.Width, 20);
			nCheckBox.Location = new Point(x, y);
			// Checked is set before the handler is attached, so filling in the initial state
			// raises no graph update.
			nCheckBox.Checked = seriesStyle.IsHidden;
			nCheckBox.CheckedChanged += OnGroupCheckedChanged;
			nCheckBox.TabIndex = tabIndex++;
			groupCheckBoxes[i] = nCheckBox;
			// A row's color and point type buttons are enabled only while its checkbox is checked.
			nColorButton.Enabled = nCheckBox.Enabled && nCheckBox.Checked;
			nButton.Enabled = nCheckBox.Enabled && nCheckBox.Checked;
			nColorButton.ColorChanged += OnGroupColorChanged;
			nButton.Click += OnPointTypeButtonClick;
			y += nColorButton.Height + 6;
		}
		if (seriesStyles.Count == 0)
		{
			chkUseGroups.Visible = false;
			chkAll.Visible = false;
		}
		// The wanted height is pnlOut's top plus the content height plus the title bar, close
		// button and a scaled margin of 22, capped at a scaled 768. A change of Height raises
		// SizeChanged, which resizes pnlOut before its height is read on the next lines.
		int maxHeight = AppHelpers.ScaleVertical(768);
		int desiredHeight = pnlOut.Location.Y + y + TitleBarBottom + btnClose.Height + AppHelpers.ScaleVertical(22);
		if (desiredHeight < maxHeight)
		{
			base.Height = desiredHeight;
		}
		else
		{
			base.Height = maxHeight;
		}
		pnlGroup.Height = pnlOut.Height;
		// When rows overflow the viewport, the scrollbar is shown and pnlGroup grows to hold every
		// row. With y = 395 and a 160-pixel viewport, Maximum is 395 + 30 - 160 = 265.
		if (y > pnlOut.Height)
		{
			barV.Visible = true;
			barV.Maximum = y + 30 - pnlOut.Height;
			barV.LargeChange = 29;
			pnlGroup.Height = y;
		}
		chkUseGroups.Checked = renderOnGroups;
		// Called directly because CheckedChanged does not fire when the value is already
		// renderOnGroups. This keeps the enabled state in step either way.
		chkUseGroups_CheckedChanged(null, null);
		chkAll.TabIndex = tabIndex++;
		btnClose.TabIndex = tabIndex;
		AppHelpers.ResizeCheckAndRadioButtons(pnlGroup);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		pnlGroup.ResumeLayout();
		isUpdating = false;
	}

	/// <summary>
	/// Moves the group panel up by the scroll value inside pnlOut, which clips it to the visible
	/// window.
	/// </summary>
	private void barV_ValueChanged(object sender, ScrollBarEventArgs e)
	{
		pnlGroup.Location = new Point(0, -barV.Value);
	}

	/// <summary>
	/// Pins the close button 9 pixels above the bottom and centers chkAll on it. The group area
	/// fills from pnlOut's top to 6 pixels above the button.
	/// </summary>
	private void ScatterProperties_SizeChanged(object sender, EventArgs e)
	{
		btnClose.Location = new Point(btnClose.Location.X, base.Height - 9 - btnClose.Height);
		chkAll.Location = new Point(chkAll.Location.X, btnClose.Location.Y + (btnClose.Height - chkAll.Height) / 2);
		pnlOut.Width = btnClose.Bounds.Right - pnlOut.Location.X;
		int groupAreaHeight = btnClose.Bounds.Top - pnlOut.Location.Y - 6;
		// The group area never drops below two button heights plus gaps, which is (23 + 6) * 2 =
		// 58 for a 23-pixel button. To keep that space, pnlOut moves up, chkUseGroups moves above
		// it (or is placed against the close button when there are no groups), and the grid
		// shrinks to end 6 pixels above the checkbox.
		if (groupAreaHeight < (btnClose.Height + 6) * 2)
		{
			groupAreaHeight = (btnClose.Height + 6) * 2;
			pnlOut.Location = new Point(pnlOut.Location.X, btnClose.Location.Y - 6 - groupAreaHeight);
			if (seriesStyles != null && seriesStyles.Count > 0)
			{
				chkUseGroups.Location = new Point(chkUseGroups.Location.X, pnlOut.Location.Y - 6 - chkUseGroups.Height);
			}
			else
			{
				chkUseGroups.Location = new Point(chkUseGroups.Location.X, btnClose.Location.Y - 6);
			}
			propGrid.Height = chkUseGroups.Location.Y - 6 - propGrid.Location.Y;
		}
		pnlOut.Height = groupAreaHeight;
		// The scrollbar takes the right edge of pnlOut, so the group panel's width leaves room for
		// it.
		pnlGroup.Width = pnlOut.Width - barV.Width;
		barV.Location = new Point(pnlOut.Width - barV.Width - 1, 0);
		barV.Height = pnlOut.ClientRectangle.Height - 1;
	}

	/// <summary>
	/// Ignored when MyPopup.CanActivate refuses. The gallery holds one item per PointType value,
	/// drawn at 48 pixels in the row's current color. The row index travels in the gallery panel's
	/// Tag and each item's point type in its label Tag. Errors are shown in a dialog.
	/// </summary>
	private void OnPointTypeButtonClick(object sender, EventArgs e)
	{
		try
		{
			if (!MyPopup.CanActivate())
			{
				return;
			}
			NButton nButton = (NButton)sender;
			NPopup nPopup = new NPopup();
			galleryPopup = nPopup;
			NGalleryPanel nGalleryPanel = new NGalleryPanel();
			int num = 270;
			nGalleryPanel.Size = new Size(270, 270);
			nGalleryPanel.ShadowInfo.Draw = false;
			nGalleryPanel.ItemLayout = GalleryPanelLayout.Normal;
			nGalleryPanel.ItemSize = new NSize(52, 52);
			nGalleryPanel.ItemClick += OnPointTypeItemClick;
			num = (int)nButton.Tag;
			nGalleryPanel.Tag = nButton.Tag;
			Array values = Enum.GetValues(typeof(PointType));
			int num2 = 48;
			foreach (int item in values)
			{
				PointType pointType = (PointType)item;
				NGalleryItem galleryItem = new NGalleryItem();
				NLabelElement label = galleryItem.Label;
				label.Suspend();
				label.ImageSize = new NSize(num2, num2);
				label.Image = ScenarioProperties.CreatePointTypeIcon(pointType, colorButtons[num].Color, num2);
				label.ContentAlign = ContentAlignment.MiddleCenter;
				label.TreatAsOneEntity = false;
				label.ImageAlign = ContentAlignment.TopCenter;
				label.TextAlign = ContentAlignment.BottomCenter;
				label.ImageTextRelation = ImageTextRelation.TextVertical;
				label.Tag = pointType;
				label.Resume(false);
				label.Animatable = false;
				nGalleryPanel.Items.Add(galleryItem);
			}
			nPopup.PlacementTarget = nButton;
			nPopup.HostedControl = nGalleryPanel;
			nPopup.Size = new NSize(nGalleryPanel.Size);
			nPopup.Display();
			MyPopup.lastClickTime = DateTime.Now;
			nGalleryPanel.Dispose();
			nGalleryPanel = null;
			nPopup.Dispose();
			nPopup = null;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Reads the row from the gallery panel's Tag and the chosen type from the item's label Tag. It
	/// redraws the row button's 20-pixel icon, stores the type on the style, closes the popup, then
	/// marks the graph changed and redraws it.
	/// </summary>
	private void OnPointTypeItemClick(object sender, NGalleryItemEventArgs e)
	{
		try
		{
			NGalleryPanel nGalleryPanel = (NGalleryPanel)sender;
			NGalleryItem item = e.Item;
			int row = (int)nGalleryPanel.Tag;
			PointType aPointType_ = (PointType)item.Label.Tag;
			pointTypeButtons[row].Image = ScenarioProperties.CreatePointTypeIcon(aPointType_, colorButtons[row].Color, 20);
			seriesStyles[row].PointType = aPointType_;
			if (galleryPopup != null)
			{
				galleryPopup.Close();
				galleryPopup.Dispose();
				galleryPopup = null;
			}
			formMain.Graph.EventsManager.MarkChanged();
			formMain.Graph.RefreshView(true);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Redraws the row icon with the new color but keeps the style's point type, then stores the
	/// color. Errors here go to the console rather than to a dialog.
	/// </summary>
	private void OnGroupColorChanged(object sender, EventArgs e)
	{
		try
		{
			NColorButton nColorButton = (NColorButton)sender;
			int row = (int)nColorButton.Tag;
			pointTypeButtons[row].Image = ScenarioProperties.CreatePointTypeIcon(seriesStyles[row].PointType, nColorButton.Color, 20);
			seriesStyles[row].Color = nColorButton.Color;
			formMain.Graph.EventsManager.MarkChanged();
			formMain.Graph.RefreshView(true);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Returns at once during a batch update from chkAll or BuildGroupControls. Otherwise it copies
	/// the checkbox into IsHidden, enables the row's buttons to match, and clears the graph's
	/// checked command before redrawing.
	/// </summary>
	private void OnGroupCheckedChanged(object sender, EventArgs e)
	{
		if (isUpdating)
		{
			return;
		}
		try
		{
			NCheckBox nCheckBox = (NCheckBox)sender;
			int row = (int)nCheckBox.Tag;
			seriesStyles[row].IsHidden = nCheckBox.Checked;
			colorButtons[row].Enabled = nCheckBox.Checked;
			pointTypeButtons[row].Enabled = nCheckBox.Checked;
			formMain.Graph.EventsManager.MarkChanged();
			formMain.Graph.ClearCheckedCommand();
			formMain.Graph.RefreshView(true);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		ClosePopup();
	}

	/// <summary>
	/// Fills the grid with the graph rows and the per-location rows, then hides the group toggles.
	/// The grid grows 60 pixels per location beyond the first, capped so its height stays at most
	/// 688. From 345 with four locations it grows by 180, and the checkbox and group panel move
	/// down by the same amount.
	/// </summary>
	internal void ShowGroups(List<LocationStyle> styles)
	{
		locationStyles = styles;
		AddGroupProperties(customProperty);
		int maxGrowth = 688 - propGrid.Height;
		int num2 = (locationStyles.Count - 1) * 60;
		if (num2 > maxGrowth)
		{
			num2 = maxGrowth;
		}
		if (num2 > 0)
		{
			propGrid.Height += num2;
			chkUseGroups.Location = new Point(chkUseGroups.Location.X, chkUseGroups.Location.Y + num2);
			pnlOut.Location = new Point(pnlOut.Location.X, pnlOut.Location.Y + num2);
		}
		chkUseGroups.Visible = false;
		chkAll.Visible = false;
		int maxHeight = AppHelpers.ScaleVertical(768);
		// The same height formula as BuildGroupControls, with a fixed 5 in place of the row
		// content height because no group rows are shown here.
		num2 = pnlOut.Location.Y + 5 + TitleBarBottom + btnClose.Height + AppHelpers.ScaleVertical(22);
		if (num2 < maxHeight)
		{
			base.Height = num2;
		}
		else
		{
			base.Height = maxHeight;
		}
	}

	/// <summary>
	/// Falls back to AppContext.MainForm when BuildGroupControls has not set formMain. It adds the
	/// graph-wide rows first, then four rows per location: name, color (edited with ColorEditor2),
	/// line style and point style.
	/// </summary>
	private void AddGroupProperties(CustomProperty properties)
	{
		Type typeFromHandle = typeof(ColorEditor2);
		if (formMain == null)
		{
			formMain = AppContext.MainForm;
		}
		FormGraphProperties.AddScatterGraphRows(properties, formMain.Graph.gclass69_0);
		for (int i = 0; i < locationStyles.Count; i++)
		{
			string category = FormGraphProperties.GetLocationCategory();
			// With one location every row shares the plain category. With more, each location gets
			// its own category named after its key, so its rows are grouped apart.
			if (locationStyles.Count > 1)
			{
				category = category + AppConstants.ColonSeparator() + locationStyles[i].Key;
			}
			// The last argument is the location index, which OnSetPropertyValue reads back through
			// method_13 to find the style to update. Every entry built below carries it.
			CustomPropertyItem item = new CustomPropertyItem(FormGraphProperties.GetLocationRowName(), typeof(string), category, Localizer2.GetLocalizedString("5034"), (object)locationStyles[i].Key, true, null, null, 0, i);
			properties.Properties.Add(item);
			item = new CustomPropertyItem(FormGraphProperties.GetColorRowName(), typeof(Color), category, Localizer2.GetLocalizedString("5325") + FormGraphProperties.GetDescriptionSuffix(), (object)locationStyles[i].Color, false, null, typeFromHandle, 0, i);
			properties.Properties.Add(item);
			item = new CustomPropertyItem(FormGraphProperties.GetLineStyleRowName(), typeof(LineType), category, Localizer2.GetLocalizedString("5036"), (object)locationStyles[i].LineType, false, null, null, 0, i);
			properties.Properties.Add(item);
			item = new CustomPropertyItem(FormGraphProperties.GetPointStyleRowName(), typeof(PointType), category, Localizer2.GetLocalizedString("5037") + FormGraphProperties.GetDescriptionSuffix(), (object)locationStyles[i].PointType, false, null, null, 0, i);
			properties.Properties.Add(item);
		}
	}

	/// <summary>
	/// Chooses the list the grid's editor reads from AppContext.string_0 by row caption, clearing
	/// it for any other row. The stored value is then returned unchanged.
	/// </summary>
	private void OnGetPropertyValue(object sender, PropertyEventArgs e)
	{
		if (e.GetPropertyItem().GetCaption() == FormGraphProperties.GetFunctionTypeRowName())
		{
			AppContext.string_0 = typeNames;
		}
		else if (e.GetPropertyItem().GetCaption() == FormGraphProperties.GetFunctionCategoryRowName())
		{
			AppContext.string_0 = categoryNames;
		}
		else
		{
			AppContext.string_0 = null;
		}
		e.SetChangedValue(e.GetPropertyItem().GetCurrentValue());
	}

	/// <summary>
	/// Color, point style and line style captions update the location style at the item's row
	/// index. Any other caption goes to ApplyGraphRow, and SaveStyle is skipped only when that call
	/// reports it handled the row. The new value is written back to the item after it is applied,
	/// so the refreshed grid shows it.
	/// </summary>
	private void OnSetPropertyValue(object sender, PropertyEventArgs e)
	{
		bool saveStyle = true;
		int styleIndex = e.GetPropertyItem().GetRowIndex();
		string propertyName = e.GetPropertyItem().GetCaption();
		string value = e.GetChangedValue().ToString();
		if (propertyName == FormGraphProperties.GetColorRowName())
		{
			locationStyles[styleIndex].Color = (Color)e.GetChangedValue();
		}
		else if (propertyName == FormGraphProperties.GetPointStyleRowName())
		{
			// The point and line values arrive as their enum names in text and are parsed back
			// into the enum types.
			locationStyles[styleIndex].PointType = (PointType)Enum.Parse(typeof(PointType), value);
		}
		else if (propertyName == FormGraphProperties.GetLineStyleRowName())
		{
			locationStyles[styleIndex].LineType = (LineType)Enum.Parse(typeof(LineType), value);
		}
		else if (FormGraphProperties.ApplyGraphRow(formMain.Graph.gclass69_0, propertyName, value, ProcessStage.Value1))
		{
			saveStyle = false;
		}
		if (saveStyle)
		{
			locationStyles[styleIndex].SaveStyle();
		}
		formMain.Graph.RefreshView(true);
		e.GetPropertyItem().SetCurrentValue(e.GetChangedValue());
		propGrid.Refresh();
	}

	/// <summary>
	/// Disposes componentContainer only on an explicit dispose and only if it exists, then defers
	/// to the base popup.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && componentContainer != null)
		{
			componentContainer.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates the fixed controls with their starting bounds, which SizeChanged, BuildGroupControls
	/// and ShowGroups later move. barV starts hidden until BuildGroupControls finds that the rows
	/// overflow.
	/// </summary>
	private void InitializeComponent_1()
	{
		pnlOut = new Nevron.UI.WinForm.Controls.NUIPanel();
		barV = new Nevron.UI.WinForm.Controls.NVScrollBar();
		pnlGroup = new Nevron.UI.WinForm.Controls.NUIPanel();
		btnClose = new Nevron.UI.WinForm.Controls.NButton();
		chkAll = new Nevron.UI.WinForm.Controls.NCheckBox();
		chkUseGroups = new Nevron.UI.WinForm.Controls.NCheckBox();
		propGrid = new ExtendedPropertyGrid();
		pnlOut.SuspendLayout();
		SuspendLayout();
		pnlOut.Controls.Add(barV);
		pnlOut.Controls.Add(pnlGroup);
		pnlOut.FillInfo.Draw = false;
		pnlOut.Location = new System.Drawing.Point(32, 404);
		pnlOut.Name = "pnlOut";
		pnlOut.Size = new System.Drawing.Size(308, 160);
		pnlOut.TabIndex = 38;
		pnlOut.Text = "nuiPanel1";
		pnlOut.UseCustomScrollBars = true;
		barV.Location = new System.Drawing.Point(322, 2);
		barV.MinimumSize = new System.Drawing.Size(17, 34);
		barV.Name = "barV";
		barV.Size = new System.Drawing.Size(17, 278);
		barV.TabIndex = 28;
		barV.Text = "nvScrollBar1";
		barV.Visible = false;
		pnlGroup.Border.BaseColor = System.Drawing.Color.Transparent;
		pnlGroup.Border.Style = Nevron.UI.BorderStyle3D.Flat1;
		pnlGroup.FillInfo.Draw = false;
		pnlGroup.Location = new System.Drawing.Point(0, 3);
		pnlGroup.Name = "pnlGroup";
		pnlGroup.Size = new System.Drawing.Size(273, 572);
		pnlGroup.TabIndex = 3;
		pnlGroup.Text = "nuiPanel1";
		pnlGroup.UseCustomScrollBars = true;
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(253, 570);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 5;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		chkAll.ButtonProperties.BorderOffset = 2;
		chkAll.Location = new System.Drawing.Point(38, 572);
		chkAll.Name = "chkAll";
		chkAll.Size = new System.Drawing.Size(104, 17);
		chkAll.TabIndex = 4;
		chkAll.Text = "All";
		chkUseGroups.ButtonProperties.BorderOffset = 2;
		chkUseGroups.Location = new System.Drawing.Point(6, 381);
		chkUseGroups.Name = "chkUseGroups";
		chkUseGroups.Size = new System.Drawing.Size(104, 17);
		chkUseGroups.TabIndex = 2;
		chkUseGroups.Text = "Render on groups";
		propGrid.CategoryForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		propGrid.HelpBackColor = System.Drawing.Color.FromArgb(230, 230, 230);
		propGrid.HelpForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		propGrid.LineColor = System.Drawing.Color.FromArgb(230, 230, 230);
		propGrid.Location = new System.Drawing.Point(6, 30);
		propGrid.Name = "propGrid";
		propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
		propGrid.Size = new System.Drawing.Size(324, 345);
		propGrid.TabIndex = 1;
		propGrid.ToolbarVisible = false;
		propGrid.ViewBackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		propGrid.ViewForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(chkUseGroups);
		base.Controls.Add(propGrid);
		base.Controls.Add(chkAll);
		base.Controls.Add(pnlOut);
		base.Controls.Add(btnClose);
		base.Name = "ScatterProperties";
		base.Size = new System.Drawing.Size(340, 595);
		// Each SetChildIndex(…, 0) brings that control to the front. After the sequence the
		// z-order from front to back is chkUseGroups, propGrid, chkAll, pnlOut, btnClose.
		base.Controls.SetChildIndex(btnClose, 0);
		base.Controls.SetChildIndex(pnlOut, 0);
		base.Controls.SetChildIndex(chkAll, 0);
		base.Controls.SetChildIndex(propGrid, 0);
		base.Controls.SetChildIndex(chkUseGroups, 0);
		pnlOut.ResumeLayout(false);
		ResumeLayout(false);
	}
}
