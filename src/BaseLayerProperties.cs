/*
 * Builds a WinForms user control for editing how a map layer is drawn. It has toggle check boxes
 * for query, point, line, polygon, label and chart settings, matching panels, a draggable item
 * gallery and a command toolbar. The constructor runs a fixed chain of setup steps, and later
 * steps depend on controls and fields that earlier steps create. The SuppressEvents flag is shared
 * state: select-all and the internal suspend and resume pair set it, and IsSelectionSuspended
 * reports it. On Load the control applies the current UI palette and routes Ctrl+A to
 * SelectAllLabels.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public partial class BaseLayerProperties : UserControl
{
	/// <summary>
	/// The owner may be null, as the default argument allows. InitializeComponent must run before
	/// every later step, because they all touch designer-created controls such as txtQuery, pnlMain
	/// and the track bars.
	/// </summary>
	public BaseLayerProperties(LayerProperties layerProperties = null)
	{
		this.isLoading = false;
		this.owner = layerProperties;
		this.InitializeComponent();
		// Fetched before InitializeGallery because ApplyPanelColors reads mainForm.PanelColor.
		this.mainForm = AppContext.MainForm;
		this.pnlMain.Dock = DockStyle.Fill;
		this.queryTextHelper = new RichTextToolbar(this.txtQuery);
		FormRestructure.WrapInPanel(this.txtQuery);
		// Builds the modeCheckBoxes and modePanels arrays. ClearModeChecks and HideAllPanels
		// iterate them, so those methods cannot be called before this step.
		this.InitializeControlGroups();
		this.InitializeGallery();
		this.InitializeBindings();
		this.InitializeLabelControls();
		this.InitializeChartSettings();
		this.InitializeColorRangeGrid();
		this.BindQueryButtons();
		// Localized text is applied before AlignSubControls and StylePanelsAndChecks, so both
		// measure the translated label widths rather than the designer text.
		this.ApplyLocalizedText();
		this.AlignSubControls();
		this.StylePanelsAndChecks();
		// Palette, key routing and the position picker layout wait for Load, when the parent and
		// final control sizes exist.
		this.Load += this.BaseLayerProperties_Load;
		this.chkSelectAll.CheckedChanged += this.chkSelectAll_CheckedChanged;
		this.ConfigurePointSizeTrack();
		this.ConfigureLineWidthTrack();
		this.ConfigureSubOutlineWidthTrack();
	}

	/// <summary>
	/// Does nothing when the gallery is missing or empty, or while IsSyncingSelection is set. The
	/// saved SuppressEvents value is restored in finally rather than forced to false, so an earlier
	/// SuspendSelectionSync stays in force. gallery_ItemSelectionChanged then runs once with null
	/// sender and args to act on the final selection.
	/// </summary>
	private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
	{
		if (this.gallery == null || this.gallery.Items.Count == 0)
		{
			return;
		}
		if (!this.IsSyncingSelection)
		{
			bool wasSuppressed = this.SuppressEvents;
			try
			{
				this.SuppressEvents = true;
				if (this.chkSelectAll.Checked)
				{
					// With 5 items this selects indices 0 through 4. The empty case returned
					// earlier, so the upper bound is never -1.
					this.gallery.SelectRange(0, this.gallery.Items.Count - 1);
				}
				else
				{
					// Unchecking leaves exactly the first item selected rather than none. Setting
					// Selected after DeselectAllButOne makes sure it is selected even if it was
					// not before.
					NGalleryItem item = this.gallery.Items[0];
					this.gallery.DeselectAllButOne(item);
					item.Selected = true;
				}
				// Focus goes back to the gallery, whose KeyDown is wired to the Ctrl+A handler in
				// ConfigureItemGallery.
				if (!this.gallery.Focused)
				{
					this.gallery.Focus();
				}
			}
			catch (Exception obj)
			{
				// Any error is shown in a dialog instead of propagating, and the finally block
				// still restores the flag and raises the selection update.
				AppHelpers.ShowErrorDialog(obj, null);
			}
			finally
			{
				this.SuppressEvents = wasSuppressed;
				this.gallery_ItemSelectionChanged(null, null);
			}
		}
	}

	/// <summary>
	/// The track bar values are raw units. Each range is 0 to 200 with steps of 10 and 20, so an
	/// outline width of 0 is allowed.
	/// </summary>
	private void ConfigureSubOutlineWidthTrack()
	{
		this.barSubOutlineWidth.TrackBarElement.Maximum = 200;
		this.barSubOutlineWidth.TrackBarElement.Minimum = 0;
		this.barSubOutlineWidth.TrackBarElement.LargeChange = 20;
		this.barSubOutlineWidth.TrackBarElement.SmallChange = 10;
	}

	/// <summary>
	/// The minimum is 10, not 0, so the line width bar cannot reach zero.
	/// </summary>
	private void ConfigureLineWidthTrack()
	{
		this.barLineWidth.TrackBarElement.Maximum = 200;
		this.barLineWidth.TrackBarElement.Minimum = 10;
		this.barLineWidth.TrackBarElement.LargeChange = 20;
		this.barLineWidth.TrackBarElement.SmallChange = 10;
	}

	/// <summary>
	/// The point size range runs from 60 to 300, so the smallest point is six small steps above
	/// zero.
	/// </summary>
	private void ConfigurePointSizeTrack()
	{
		this.barPointSize.TrackBarElement.Maximum = 300;
		this.barPointSize.TrackBarElement.Minimum = 60;
		this.barPointSize.TrackBarElement.LargeChange = 20;
		this.barPointSize.TrackBarElement.SmallChange = 10;
	}

	private void InitializeControlGroups()
	{
		// There are six toggles against eight panels. The first six panels follow the toggle
		// order; pnlScale and pnlPixel have no toggle in this array.
		this.modeCheckBoxes = new NCheckBox[]
		{
			this.btnQuery,
			this.btnPoint,
			this.btnLine,
			this.btnPolygon,
			this.btnLabel,
			this.btnChart
		};
		this.modePanels = new Panel[]
		{
			this.pnlQuery,
			this.pnlPoint,
			this.pnlLine,
			this.pnlPolygon,
			this.pnlLabel,
			this.pnlChart,
			this.pnlScale,
			this.pnlPixel
		};
		// PopulatePenStyles is called with a null first argument and fills cmbLineStyle.
		PopulatePenStyles(null, this.cmbLineStyle);
		this.FillPointStyles();
	}

	/// <summary>
	/// Unchecks every toggle and then hides all eight panels, including the scale and pixel panels.
	/// </summary>
	private void ClearModeChecks()
	{
		foreach (NCheckBox nCheckBox in this.modeCheckBoxes)
		{
			nCheckBox.Checked = false;
		}
		this.HideAllPanels();
	}

	private void HideAllPanels()
	{
		foreach (Panel panel in this.modePanels)
		{
			panel.Visible = false;
		}
	}

	/// <summary>
	/// Sets the flag without counting calls, so suspensions do not nest.
	/// </summary>
	internal void SuspendSelectionSync()
	{
		this.SuppressEvents = true;
	}

	/// <summary>
	/// Sets the flag to false rather than restoring an earlier value, so one call ends suppression
	/// however many suspend calls came before.
	/// </summary>
	internal void ResumeSelectionSync()
	{
		this.SuppressEvents = false;
	}

	private void BaseLayerProperties_Load(object sender, EventArgs e)
	{
		this.lblSection.Visible = false;
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.txtQuery.BackColor = NUIManager.Palette.Window;
		this.UpdateToolIndicatorLines();
		// Ctrl+A is routed from this control, from its parent when one exists, and from each
		// direct child. Deeper descendants are not hooked here; the gallery is hooked separately
		// in ConfigureItemGallery.
		this.KeyDown += this.BaseLayerProperties_KeyDown;
		if (base.Parent != null)
		{
			base.Parent.KeyDown += this.BaseLayerProperties_KeyDown;
		}
		foreach (object obj in base.Controls)
		{
			((Control)obj).KeyDown += this.BaseLayerProperties_KeyDown;
		}
		// The picker sits 1 px left of numRotate, level with lblPosition, as a square 4 px wider
		// than numRotate. For example, a numRotate width of 60 gives a 64 by 64 picker.
		this.positionPicker.Location = new Point(this.numRotate.Location.X - 1, this.lblPosition.Location.Y);
		int pickerSize = this.numRotate.Width + 4;
		this.positionPicker.Size = new Size(pickerSize, pickerSize);
	}

	private void BaseLayerProperties_KeyDown(object sender, KeyEventArgs e)
	{
		// Modifiers must equal Control exactly, so Ctrl+Shift+A does not trigger the select-all.
		if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
		{
			this.SelectAllLabels(null, null);
		}
	}

	/// <summary>
	/// Runs after ApplyLocalizedText in the constructor, so check boxes are sized to the translated
	/// text.
	/// </summary>
	private void StylePanelsAndChecks()
	{
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlLabel);
		AppHelpers.ResizeCheckBoxToText(this.chkDEMShadow);
		AppHelpers.ResizeCheckBoxToText(this.chkDEMAntialiasing);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlQuery);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlPoint);
		AppHelpers.ResizeCheckAndRadioButtons(this.pnlLine);
		AppHelpers.ResizeCheckBoxToText(this.chkSelectAll);
	}

	/// <summary>
	/// Each block moves a control right only when the label's right edge plus a 6 px gap would
	/// overlap it. The moved control's right edge stays put because its width shrinks by the same
	/// amount.
	/// </summary>
	private void AlignSubControls()
	{
		int num = this.lblSubColor.Location.X + this.lblSubColor.Width + 6;
		if (num > this.btnSubColor.Location.X)
		{
			this.btnSubColor.Location = new Point(num, this.btnSubColor.Location.Y);
			num = this.btnSubColor.Bounds.Right + 6;
			// The width is computed from the old right edge before the move. For example, a right
			// edge of 250 and a new left of 180 give a width of 70.
			this.btnSubGradient.Width = btnSubGradient.Bounds.Right - num;
			this.btnSubGradient.Location = new Point(num, this.btnSubGradient.Location.Y);
		}
		num = this.lblFontSize.Location.X + this.lblFontSize.Width + 6;
		if (num > this.numFontSize.Location.X)
		{
			// For example, lblFontSize at X 10 and width 70 gives 86. If numFontSize starts at X
			// 80 with width 50, it becomes X 86 with width 44, and its right edge stays at 130.
			this.numFontSize.Width -= num - this.numFontSize.Location.X;
			this.numFontSize.Location = new Point(num, this.numFontSize.Location.Y);
		}
		num = this.lblMaxScale.Bounds.Right + 6;
		if (num > this.txtMaxScale.Location.X)
		{
			// Only lblMaxScale is measured. txtMinScale takes the same width and left edge as
			// txtMaxScale, so the two boxes stay aligned.
			this.txtMinScale.Width = (this.txtMaxScale.Width = this.txtMaxScale.Bounds.Right - num);
			this.txtMaxScale.Location = new Point(num, this.txtMaxScale.Location.Y);
			this.txtMinScale.Location = new Point(num, this.txtMinScale.Location.Y);
		}
		// Sent behind its siblings so the controls moved next draw above the label wherever they
		// overlap.
		this.lblChartSize.SendToBack();
		num = this.lblChartSize.Bounds.Right;
		// The move is made only when the label overlaps numChartSize and the moved box plus 3 px
		// would still end left of lblChartMaxY. Otherwise the designer layout is kept. No 6 px gap
		// is added here.
		if (num > this.numChartSize.Location.X && num + this.numChartSize.Width + 3 < this.lblChartMaxY.Location.X)
		{
			this.numChartSize.Location = new Point(num, this.numChartSize.Location.Y);
			this.cmbChartStyle.Width = this.cmbChartStyle.Bounds.Right - num;
			this.cmbChartStyle.Location = new Point(num, this.cmbChartStyle.Location.Y);
		}
	}

	private void ApplyLocalizedText()
	{
		this.chkSelectAll.Text = Localizer2.GetLocalizedString("13");
		this.chkDEMShadow.Text = Localizer2.GetLocalizedString("8593");
		this.chkDEMAntialiasing.Text = Localizer2.GetLocalizedString("4993");
		this.btnQuery.Text = Localizer2.GetLocalizedString("6107");
		this.btnPoint.Text = Localizer2.GetLocalizedString("869");
		this.btnLine.Text = Localizer2.GetLocalizedString("868");
		this.btnPolygon.Text = Localizer2.GetLocalizedString("867");
		this.btnLabel.Text = Localizer2.GetLocalizedString("990");
		// English only: the label toggle text is converted to title case.
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			this.btnLabel.Text = AppHelpers.TitleCaseWords(this.btnLabel.Text);
		}
		this.lblLegend.Text = Localizer2.GetLocalizedString("10237");
		this.lblQuery.Text = Localizer2.GetLocalizedString("10238");
		this.chkVisible.Text = Localizer2.GetLocalizedString("10239");
		this.lblMinScale.Text = Localizer2.GetLocalizedString("8589");
		this.lblMaxScale.Text = Localizer2.GetLocalizedString("8590");
		this.lblFavorites.Text = Localizer2.GetLocalizedString("5166") + AppConstants.ColonSeparator();
		this.lblExpression.Text = Localizer2.GetLocalizedString("8595");
		this.lblLabelBackColor.Text = Localizer2.GetLocalizedString("7975");
		this.lblFontSize.Text = Localizer2.GetLocalizedString("7976");
		this.lblRotate.Text = Localizer2.GetLocalizedString("1963") + AppConstants.ColonSeparator();
		this.lblPosition.Text = Localizer2.GetLocalizedString("3371") + AppConstants.ColonSeparator();
		this.chkLabelOutline.Text = Localizer2.GetLocalizedString("6761");
		this.chkAvoidOverlap.Text = Localizer2.GetLocalizedString("7985");
		this.chkAvoidDuplicates.Text = Localizer2.GetLocalizedString("8592");
		this.lblAlignment.Text = Localizer2.GetLocalizedString("7139") + AppConstants.ColonSeparator();
		Label pointSizeLabel = this.lblPointSizeValue;
		string text;
		// Chained assignment clears the point size, line width and outline width value labels
		// together.
		this.lblLineWidthValue.Text = (text = (this.lblSubOutlineWidthValue.Text = string.Empty));
		pointSizeLabel.Text = text;
		NButton subGradientButton = this.btnSubGradient;
		// One localized string is shared by all three gradient buttons.
		this.btnPointGradient.Text = (text = (this.btnLineGradient.Text = Localizer2.GetLocalizedString("8588")));
		subGradientButton.Text = text;
		NCheckBox pointOutlineCheck = this.chkPointOutline;
		// Both outline check boxes use the same key as chkLabelOutline.
		this.chkLineOutline.Text = (text = Localizer2.GetLocalizedString("6761"));
		pointOutlineCheck.Text = text;
		// English uses a fixed point style caption; other languages use the localized string plus
		// the colon separator.
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			this.lblPointStyle.Text = "Point style:";
		}
		else
		{
			this.lblPointStyle.Text = Localizer2.GetLocalizedString("5003") + AppConstants.ColonSeparator();
		}
		this.lblPointSize.Text = Localizer2.GetLocalizedString("10381") + AppConstants.ColonSeparator();
		this.lblPointColor.Text = Localizer2.GetLocalizedString("7992");
		this.lblLineStyle.Text = Localizer2.GetLocalizedString("6759");
		this.lblLineWidth.Text = Localizer2.GetLocalizedString("6760");
		this.lblLineColor.Text = Localizer2.GetLocalizedString("6758");
		this.lblSubOutlineStyle.Text = Localizer2.GetLocalizedString("10382") + AppConstants.ColonSeparator();
		this.lblSubOutlineColor.Text = Localizer2.GetLocalizedString("7981");
		this.lblSubOutlineWidth.Text = Localizer2.GetLocalizedString("7977");
		this.lblSubColor.Text = Localizer2.GetLocalizedString("7978");
		this.lblFillStyle.Text = Localizer2.GetLocalizedString("7980");
		this.ApplyChartLabels();
	}

	/// <summary>
	/// The order matters. CreateWizardBar uses the barCommands position set by
	/// CreateToolbarCommands. ConfigureItemGallery needs galleryItemHeight, which ApplyPanelColors
	/// computes.
	/// </summary>
	private void InitializeGallery()
	{
		this.gallery = this.CreateGalleryPanel();
		this.CreateHighlightLine();
		this.CreateToolbarCommands();
		this.CreateWizardBar();
		this.ApplyPanelColors();
		this.ConfigureItemGallery();
	}

	private void CreateWizardBar()
	{
		// The wizard bar is added to pnlMain. Its X is 2 px left of the gallery and its Y is
		// copied from barCommands.
		this.wizardBar = new StyledToolbar();
		this.pnlMain.Controls.Add(this.wizardBar);
		this.headerCommand = new NCommand();
		this.headerCommand.Properties.Style = CommandStyle.ImageAndText;
		this.headerCommand.Properties.ImageInfo.Image = Resources.Wizard16;
		this.headerCommand.Properties.ShowArrowStyle = ShowArrowStyle.Always;
		// The header command always shows a drop-down arrow and uses SelectOwnerThenDropDown
		// behavior.
		this.headerCommand.Properties.DropDownBehavior = DropDownBehavior.SelectOwnerThenDropDown;
		this.headerCommand.Properties.TooltipHeading = false;
		this.headerCommand.Click += this.headerCommand_Click;
		this.wizardBar.Commands.Add(this.headerCommand);
		this.wizardBar.ImageTextRelation = ImageTextRelation.ImageBeforeText;
		this.wizardBar.Location = new Point(this.gallery.Location.X - 2, this.barCommands.Location.Y);
	}

	private void CreateToolbarCommands()
	{
		// Each of the four commands shows only its image. Its tooltip is the command text in bold,
		// two line breaks, then a localized description.
		this.LayerCommand = new NCommand();
		this.LayerCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		this.LayerCommand.Properties.ImageInfo.Image = Resources._16_addShape;
		this.LayerCommand.Properties.Style = CommandStyle.Image;
		this.LayerCommand.Properties.TooltipHeading = false;
		this.LayerCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.LayerCommand.Properties.Text) + Localizer2.GetLocalizedString("8604");
		this.LayerCommand.Click += this.LayerCommand_Click;
		this.barCommands.Commands.Add(this.LayerCommand);
		this.GroupCommand = new NCommand();
		this.GroupCommand.Properties.Text = Localizer2.GetLocalizedString("2286");
		this.GroupCommand.Properties.ImageInfo.Image = Resources._16_union;
		this.GroupCommand.Properties.Style = CommandStyle.Image;
		this.GroupCommand.Properties.TooltipHeading = false;
		this.GroupCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.GroupCommand.Properties.Text) + Localizer2.GetLocalizedString("8606");
		this.GroupCommand.Click += this.GroupCommand_Click;
		this.barCommands.Commands.Add(this.GroupCommand);
		this.copyCommand = new NCommand();
		this.copyCommand.Properties.Text = Localizer2.GetLocalizedString("4608");
		this.copyCommand.Properties.ImageInfo.Image = Resources._16_copy;
		this.copyCommand.Properties.Style = CommandStyle.Image;
		this.copyCommand.Properties.TooltipHeading = false;
		this.copyCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.copyCommand.Properties.Text) + Localizer2.GetLocalizedString("8607");
		this.copyCommand.Click += this.copyCommand_Click;
		this.barCommands.Commands.Add(this.copyCommand);
		this.SelectionCommand = new NCommand();
		this.SelectionCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		this.SelectionCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
		this.SelectionCommand.Properties.Style = CommandStyle.Image;
		this.SelectionCommand.Properties.TooltipHeading = false;
		this.SelectionCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.SelectionCommand.Properties.Text) + Localizer2.GetLocalizedString("8608");
		this.SelectionCommand.Click += this.SelectionCommand_Click;
		this.barCommands.Commands.Add(this.SelectionCommand);
		// The bar's right edge lands 2 px past the gallery's right edge, and it is centered
		// vertically in the space above the gallery. For example, a gallery at Y 40 with a 24 px
		// bar gives Y 8.
		int barLeft = this.gallery.Bounds.Right - this.barCommands.Width + 2;
		this.barCommands.Location = new Point(barLeft, (this.gallery.Location.Y - this.barCommands.Height) / 2);
	}

	private void ConfigureItemGallery()
	{
		// Items span the full gallery width. galleryItemHeight must already be set by
		// ApplyPanelColors.
		this.gallery.ItemSize = new NSize(this.gallery.Width, this.galleryItemHeight);
		this.gallery.ItemSelectionChanged += this.gallery_ItemSelectionChanged;
		// SyncLabelsFromGallery runs when an item is dragged to a new position.
		this.gallery.AddItemMovedHandler(new GalleryDragPanel.ItemMovedHandler(this.SyncLabelsFromGallery));
		this.gallery.KeyDown += this.BaseLayerProperties_KeyDown;
	}

	private void ApplyPanelColors()
	{
		this.pnlMain.BackColor = this.mainForm.PanelColor;
		this.pnlMain.FillInfo.FillStyle = FillStyle.Solid;
		this.pnlMain.FillInfo.Color = this.mainForm.PanelColor;
		// Item height is 35 px scaled for the display. The visible row count uses integer
		// division, so a 200 px gallery with 35 px items gives 5 rows and the remainder is
		// dropped.
		this.galleryItemHeight = AppHelpers.ScaleVertical(35);
		this.galleryVisibleRows = this.gallery.Height / this.galleryItemHeight;
	}

	private void InitializeBindings()
	{
		this.CreateMinScaleCommands();
		this.CreateMaxScaleCommands();
		this.InitializeColorButtons();
		this.SubscribeControlEvents();
	}

	/// <summary>
	/// Some controls are wired with += events and others through AddColorChanged or
	/// SelectedIndexChanged helper calls that take the handler.
	/// </summary>
	private void SubscribeControlEvents()
	{
		this.txtLegend.TextChanged += this.txtLegend_TextChanged;
		this.txtQuery.TextChanged += this.txtQuery_TextChanged;
		this.chkVisible.CheckedChanged += this.chkVisible_CheckedChanged;
		this.chkDEMShadow.CheckedChanged += this.chkDEMShadow_CheckedChanged;
		this.chkDEMAntialiasing.CheckedChanged += this.chkDEMAntialiasing_CheckedChanged;
		this.btnSubOutlineColor.AddColorChanged(new EventHandler(this.HandleSubOutlineRefresh));
		this.barSubOutlineWidth.TrackBarElement.ValueChanged += this.HandleSubOutlineWidthChanged;
		this.btnSubColor.AddColorChanged(new EventHandler(this.HandleSubColorClick));
		this.btnSubGradient.Click += this.btnSubGradient_Click;
		this.cmbSubFillStyle.SelectedIndexChanged(new EventHandler(this.HandleSubGradientChanged));
		this.cmbSubOutlineStyle.SelectedIndexChanged(new EventHandler(this.HandleSubGradientReset));
		this.cmbPointStyle.SelectedIndexChanged(new EventHandler(this.HandlePointOptionChanged));
		this.barPointSize.TrackBarElement.ValueChanged += this.HandlePointSizeChanged;
		this.btnPointColor.AddColorChanged(new EventHandler(this.HandlePointColorClick));
		this.btnPointGradient.Click += this.btnPointGradient_Click;
		this.chkPointOutline.CheckedChanged += this.chkPointOutline_CheckedChanged;
		this.cmbLineStyle.SelectedIndexChanged(new EventHandler(this.HandlePointGradientReset));
		this.barLineWidth.TrackBarElement.ValueChanged += this.HandleLineWidthChanged;
		this.btnLineColor.AddColorChanged(new EventHandler(this.HandleLineColorClick));
		this.btnLineGradient.Click += this.btnLineGradient_Click;
		this.chkLineOutline.CheckedChanged += this.chkLineOutline_CheckedChanged;
	}

	/// <summary>
	/// The localized string is fetched on first use and cached; null means not yet loaded. A
	/// language change after the first call is not reflected. The getters that follow use the same
	/// pattern.
	/// </summary>
	private string CaptionText()
	{
		if (this.captionText == null)
		{
			this.captionText = Localizer2.GetLocalizedString("7979");
		}
		return this.captionText;
	}

	private string LabelText()
	{
		if (this.labelText == null)
		{
			this.labelText = Localizer2.GetLocalizedString("2453");
		}
		return this.labelText;
	}

	private string HeadingText()
	{
		if (this.headingText == null)
		{
			this.headingText = Localizer2.GetLocalizedString("6774");
		}
		return this.headingText;
	}

	private string QueryHeading()
	{
		if (this.pendingAttributeText == null)
		{
			this.pendingAttributeText = Localizer2.GetLocalizedString("8405");
		}
		return this.pendingAttributeText;
	}

	private string ExpressionHeading()
	{
		if (this.expressionHeadingText == null)
		{
			this.expressionHeadingText = Localizer2.GetLocalizedString("8610");
		}
		return this.expressionHeadingText;
	}

	private string QueryTooltipText()
	{
		if (this.queryTooltipText == null)
		{
			// Built from the cached heading, in bold, then two line breaks and a localized
			// description, and cached as a whole.
			this.queryTooltipText = string.Format("<b>{0}</b><br/><br/>", this.QueryHeading()) + Localizer2.GetLocalizedString("8599");
		}
		return this.queryTooltipText;
	}

	private string ExpressionTooltipText()
	{
		if (this.expressionTooltipText == null)
		{
			this.expressionTooltipText = string.Format("<b>{0}</b><br/><br/>", this.ExpressionHeading()) + Localizer2.GetLocalizedString("8611");
		}
		return this.expressionTooltipText;
	}

	internal bool IsSelectionSuspended()
	{
		return this.SuppressEvents;
	}

	internal LayerSettings ChartSettings()
	{
		return this.layerSettings;
	}

	/// <summary>
	/// Only indices 3 and above count as advanced; 0 through 2 and any negative value give false.
	/// </summary>
	private bool IsChartStyleAdvanced()
	{
		return 2 < this.cmbChartStyle.SelectedIndex();
	}

	internal const int DefaultGap = 8;

	private const int DefaultIndex = 0;

	private const int DefaultLayerIndex = 1;

	private const int DashedOption = 2;

	private const int DottedOption = 3;

	private const int DashDotOption = 4;

	internal const int DefaultIndex2 = 0;

	private const int SecondaryIndex = 1;

	private const int TertiaryIndex = 2;

	internal const int ColumnIndexOne = 1;

	internal const int ColumnIndexTwo = 2;

	internal const int ColumnIndexThree = 3;

	/// <summary>
	/// Static, so one value is shared by every instance of the control.
	/// </summary>
	private static int sharedLayoutCounter;

	private const int RowIndexZero = 0;

	private const int RowIndexOne = 1;

	private const int RowIndexTwo = 2;

	private const int RowIndexThree = 3;

	private const int RowIndexFour = 4;

	private const int RowIndexFive = 5;

	private const int CellIndexZero = 0;

	private const int CellIndexOne = 1;

	private const int CellIndexTwo = 2;

	private const int CellIndexThree = 3;

	private const int CellIndexFour = 4;

	private const int CellIndexFive = 5;

	private const int MinimumGroupSize = 3;

	private const int MaximumLabelLength = 15;

	private const double HalfScaleFactor = 0.5;

	private const int DefaultSmallStep = 10;

	private const int ZeroOffset = 0;

	private const int DefaultBarStep = 10;

	internal const int ChartSizeScale = 20;

	/// <summary>
	/// The seven string fields below are caches for the lazy getters and stay null until first
	/// requested.
	/// </summary>
	private string captionText;

	private string labelText;

	private string headingText;

	private string pendingAttributeText;

	private string expressionHeadingText;

	private string queryTooltipText;

	private string expressionTooltipText;

	private Color BaseColor = Color.White;

	private Color pendingBorderColor = Color.White;

	private FormMain mainForm;

	internal AdvanceAnimateProperties animateProperties;

	internal LayerStyle layerStyle;

	private bool isLoading;

	/// <summary>
	/// May be null when the control is built without an owner.
	/// </summary>
	private LayerProperties owner;

	private List<ColumnInfo2> chartFields;

	/// <summary>
	/// Set by select-all and SuspendSelectionSync, restored by select-all's finally block, cleared
	/// by ResumeSelectionSync, and reported by IsSelectionSuspended.
	/// </summary>
	private bool SuppressEvents;

	private SeparatorLine line1;

	private NCommand LayerCommand;

	private NCommand GroupCommand;

	private NCommand copyCommand;

	private NCommand SelectionCommand;

	private StyledToolbar wizardBar;

	private NCommand headerCommand;

	private GalleryDragPanel gallery;

	private LayerSettings layerSettings;

	/// <summary>
	/// Set in ApplyPanelColors and read by ConfigureItemGallery for the item size.
	/// </summary>
	private int galleryItemHeight;

	private int galleryVisibleRows;

	private StyledToolbar scaleBarOne;

	private StyledToolbar scaleBarTwo;

	private NCommand undoCommand;

	private NCommand redoCommand;

	private NCommand zoomInCommand;

	private NCommand zoomOutCommand;

	private StyledToolbar labelCommandBar;

	private NCommand moveUpCommand;

	private NCommand moveDownCommand;

	private LabelFavoritesControl labelFavorites;

	private LabelPositionPicker positionPicker;

	private ChartFavoritesController chartFavorites;

	private ListItem[] listItems;

	private ListItem listItemOne;

	private ListItem listItemTwo;

	private ScrollableDataGridView scenarioGrid;

	private StyledToolbar pixelCommandBar;

	private NCommand importCommand;

	private NCommand exportCommand;

	private NCommand clearCommand;

	/// <summary>
	/// Built in InitializeControlGroups; null before that step runs.
	/// </summary>
	private NCheckBox[] modeCheckBoxes;

	private Panel[] modePanels;

	private RichTextToolbar queryTextHelper;

	/// <summary>
	/// While true, select-all check changes leave the gallery selection untouched.
	/// </summary>
	private bool IsSyncingSelection;

	private DataGridViewComboBoxColumn comboColumn;

	private const int IconSize = 24;

	private Dictionary<string, string> fieldAliases;

	/// <summary>
	/// Static, so the definitions are shared by every instance.
	/// </summary>
	private static FieldCatalog.FieldDefinition[][] fieldDefinitions;

	private IContainer components;

	private Panel pnlLabel;

	private Label lblPosition;

	private Label lblAlignment;

	private Label lblError;

	private Label lblFavorites;

	private Label lblExpression;

	private CaptionTextBox txtExpression;

	private NCheckBox chkAvoidDuplicates;

	private SkinnedUpDown numRotate;

	private Label lblRotate;

	private NCheckBox chkAvoidOverlap;

	private NCheckBox chkLabelOutline;

	private SkinnedUpDown numFontSize;

	private Label lblLabelBackColor;

	private ShapeColorButton btnBackColor;

	private Label lblFontSize;

	private NUIPanel pnlMain;

	private SeparatorLine lineLight;

	private SeparatorLine lineBorder;

	private Label lblSection;

	private NCheckBox chkDEMShadow;

	private Panel pnlScale;

	private CaptionTextBox txtMaxScale;

	private Label lblMaxScale;

	private CaptionTextBox txtMinScale;

	private Label lblMinScale;

	private StyledToolbar barCommands;

	private NCheckBox btnChart;

	private NCheckBox btnLabel;

	private NCheckBox btnQuery;

	private Panel pnlQuery;

	private NButton btnSubGradient;

	private NCheckBox chkVisible;

	private Label lblFillStyle;

	private Label lblSubColor;

	private Label lblSubOutlineColor;

	private ShapeColorButton btnSubColor;

	private Label lblSubOutlineWidthValue;

	private ShapeColorButton btnSubOutlineColor;

	private Label lblSubOutlineWidth;

	private ClickJumpTrackBar barSubOutlineWidth;

	private Panel pnlChart;

	private ScrollableDataGridView gridChart;

	private Label lblChartFavorites;

	private CaptionTextBox txtChartMaxY;

	private Label lblChartMaxY;

	private Label lblChartSize;

	private SkinnedUpDown numChartSize;

	private ItemGridControl cmbChartStyle;

	private Label lblChartType;

	private ItemGridControl cmbChartAttribute;

	private Label lblChartAttribute;

	private Label lblChartScenarios;

	private Panel pnlPoint;

	private Panel pnlLine;

	private Panel pnlPolygon;

	private ItemGridControl cmbPointStyle;

	private Label lblPointStyle;

	private NButton btnPointGradient;

	private Label lblPointColor;

	private ShapeColorButton btnPointColor;

	private NCheckBox chkPointOutline;

	private Label lblPointSizeValue;

	private Label lblPointSize;

	private ClickJumpTrackBar barPointSize;

	private NButton btnLineGradient;

	private Label lblLineColor;

	private ShapeColorButton btnLineColor;

	private NCheckBox chkLineOutline;

	private Label lblLineWidthValue;

	private Label lblLineWidth;

	private ClickJumpTrackBar barLineWidth;

	private Label lblLineStyle;

	private ItemGridControl cmbLineStyle;

	private ItemGridControl cmbSubFillStyle;

	private ItemGridControl cmbAlignment;

	private NCheckBox btnPoint;

	private NCheckBox btnLine;

	private NCheckBox btnPolygon;

	private RichTextBox txtQuery;

	private CaptionTextBox txtLegend;

	private Label lblLegend;

	private Label lblQuery;

	private NCheckBox chkDEMAntialiasing;

	private NCheckBox chkSelectAll;

	private ItemGridControl cmbSubOutlineStyle;

	private Label lblSubOutlineStyle;

	private Panel pnlPixel;

	private ScrollableDataGridView lstColorRanges;

	private Label lblPixelDesc;

	private Label lblRasterTransparency;

	private Label lblColorRanges;
}
