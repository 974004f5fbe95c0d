/*
 * Hosts the editor for derived output series. A gallery on the left lists one item per section of
 * a DeriveSettings object, and selecting an item shows the matching input panel on the right: the
 * panels at positions 0 to 3 are fixed, and every item from index 4 on shares the custom panel.
 * The constructor creates the settings object and stores it on the main form's model bridge, and
 * every handler reads and writes it through GetSettings. Code that fills controls raises
 * suppressEvents, so the change handlers don't echo values back or mark the control dirty. Create
 * and ApplyFileChanges turn the settings into an output file and register that file with the
 * context and the graph tree.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public class Derive : UserControl
{
	/// <summary>
	/// Static, so the remembered category index is shared by all instances of this control. It is
	/// written whenever the category selection changes and is restored in RefreshLabels.
	/// </summary>
	private static int lastCategoryIndex;

	/// <summary>
	/// Equals the literal 4 used below. That value is the first gallery index of user-added
	/// sections and also the index of pnlCustom in panels.
	/// </summary>
	internal const int CustomPageIndex = 4;

	private CaptionTextBox txtCriticalVelocity;

	/// <summary>
	/// Five panels, all placed at the same point. Panel i is shown when gallery item i is selected,
	/// and every item at index 4 or above reuses panels[4].
	/// </summary>
	private Panel[] panels;

	private FormMain formMain;

	/// <summary>
	/// Always appended as the last entry of editShapeCommand's drop-down, whatever section is
	/// selected. Clicking it clears that section's locations.
	/// </summary>
	private NCommand optionsPopupCommand;

	/// <summary>
	/// True while code writes into controls. Handlers check it so that programmatic fills don't
	/// push values back into settings or set dirty.
	/// </summary>
	private bool suppressEvents;

	/// <summary>
	/// Marks unsaved edits. Only SetDirty raises it, and LoadFromModel, ResetInputs and
	/// GetModelSummary clear it directly without notifying the main form.
	/// </summary>
	private bool dirty;

	private string swmmRunText;

	/// <summary>
	/// Built in RefreshLabels by replacing "SWMM" with "EPANET" in the SWMM caption. If the
	/// localized text has no "SWMM", the two captions are identical.
	/// </summary>
	private string epanetRunText;

	/// <summary>
	/// Every Label found by CollectLabels. ApplyTheme recolours them as a group.
	/// </summary>
	private List<Label> labels;

	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private IContainer components;

	/// <summary>
	/// Each gallery item's Label.Tag holds its DeriveBase section. Item order matches
	/// settings.sections order, and other methods index one collection by the other's index.
	/// </summary>
	internal NGalleryPanel lstItems;

	private ThemedListBox lstPollutants;

	private Label lblLocations;

	private StyledToolbar barLocations;

	private NCommand editShapeCommand;

	private NUIPanel pnlMain;

	private Label lblPollutants;

	private Panel pnlPollutant;

	private Panel pnlCriticalVelocity;

	private Label lblCriticalVelocity;

	private NCheckBox chkRun;

	private Label lblVelocityUnits;

	private NButton btnCreate;

	private Label lblTitle;

	private PictureBox picTitle;

	private NButton btnDel;

	private NButton btnAdd;

	private NDecorator header;

	private Panel pnlShearStress;

	private NCheckBox chkWorkBed;

	private Label lblWorkBed;

	private CaptionTextBox txtWorkBed;

	private NCheckBox chkBank;

	private Label lblBank;

	private CaptionTextBox txtBank;

	private NCheckBox chkBed;

	private CaptionTextBox txtLocations;

	private Label lblWorkBedUnits;

	private Label lblWorkBankUnits;

	private Label lblBed;

	private CaptionTextBox txtBed;

	private System.Windows.Forms.Panel pnlCustom;

	private NCheckBox chkWorkBank;

	private Label lblWorkBank;

	private CaptionTextBox txtWorkBank;

	private System.Windows.Forms.Label lblFormula;

	private CaptionTextBox txtFormula;

	private System.Windows.Forms.Label lblUnits;

	private CaptionTextBox txtUnits;

	private CaptionTextBox txtDstFn;

	/// <summary>
	/// Its entries depend on the engine. On EPANET it has 2 entries (0 = nodes, 1 = links);
	/// otherwise it has 3 (0 = subcatchments, 1 = nodes, 2 = links).
	/// </summary>
	private ItemGridControl cmbCategory;

	private System.Windows.Forms.Label lblDstFn;

	private System.Windows.Forms.Label lblCategory;

	private Panel pnlResidenceTime;

	/// <summary>
	/// Two columns holding from/to link name pairs. Each complete row becomes one residence-time
	/// link in the settings.
	/// </summary>
	private ScrollableDataGridView gridResidenceTime;

	private StyledToolbar barResidenceTime;

	private NCommand flagCommand;

	internal bool GetDirty() => dirty;

	/// <summary>
	/// The flag is stored first. Then, when the main form and its gclass1_0 exist, method_115 is
	/// called for both true and false values.
	/// </summary>
	internal void SetDirty(bool value)
	{
		dirty = value;
		if (formMain != null && formMain.gclass1_0 != null)
		{
			formMain.gclass1_0.method_115();
		}
	}

	internal FileType GetFileType() => GetSettings().OutputFile();

	/// <summary>
	/// Looked up on every call rather than cached, so all handlers see whatever object currently
	/// sits on the bridge. The result is null when formMain is null.
	/// </summary>
	private DeriveSettings GetSettings() => formMain?.ModelBridge.class842_0;

	/// <summary>
	/// The order of calls matters. Settings must exist before LoadItems reads sections, the gallery
	/// must have items before InitializeItemList selects item 0, and panels must exist before
	/// RefreshLabels walks them.
	/// </summary>
	public Derive()
	{
		formMain = AppContext.MainForm;
		// Replaces whatever settings object the bridge held with a new one bound to this control.
		formMain.ModelBridge.class842_0 = new DeriveSettings(this);
		InitializeComponent();
		Resize += Derive_Resize;
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		pnlMain.BackColor = Color.White;
		pnlMain.FillInfo.Draw = false;
		pnlMain.SendToBack();
		picTitle.BackgroundImage = PCSWMM.Properties.Resources.derive32;
		picTitle.BackgroundImageLayout = ImageLayout.Center;
		picTitle.BackColor = Color.Transparent;
		lstPollutants.IntegralHeight = true;
		lstPollutants.CheckBoxes = true;
		lstPollutants.SelectionMode = SelectionMode.None;
		lstPollutants.MultiColumn = true;
		barLocations.BackgroundType = BackgroundType.Image;
		barLocations.ShowTooltips = false;
		editShapeCommand.Properties.DropDownBehavior = DropDownBehavior.OpenOnMouseClick;
		editShapeCommand.Properties.MenuOptions.Shadow = false;
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		txtLocations.ReadOnly = true;
		txtLocations.WordWrap = true;
		picTitle.Location = new Point(picTitle.Location.X, 12);
		// Needs the designer positions of txtLocations and pnlMain, so it has to run after
		// InitializeComponent.
		InitializePanels();
		lblTitle.Text = string.Empty;
		LoadItems();
		CollectLabels();
		InitializeResidenceTimeCommands();
		InitializeResidenceTimeGrid();
		HookEvents();
		InitializeAppearance();
		// The two handlers are invoked directly with suppression on, so they only apply the
		// enable/disable chains to the shear-stress controls and write nothing to settings.
		suppressEvents = true;
		chkBank_CheckedChanged(null, null);
		chkBed_CheckedChanged(null, null);
		suppressEvents = false;
		// Localizes all captions, repositions controls to fit them and re-runs the selection
		// handler, so the visible panel matches the first selected item.
		RefreshLabels();
		HelpButton.AttachTo(header, 17);
	}

	/// <summary>
	/// AllowUserToAddRows keeps a trailing new-row placeholder in the grid, and the delete command
	/// and link rebuilding have to account for it.
	/// </summary>
	private void InitializeResidenceTimeGrid()
	{
		string cash = Localizer2.GetLocalizedString("9560");
		gridResidenceTime.Columns.Add("form", cash);
		cash = Localizer2.GetLocalizedString("9561");
		gridResidenceTime.Columns.Add("to", cash);
		AppHelpers.StyleGridWithHeader(gridResidenceTime, 28);
		gridResidenceTime.ScrollBars = ScrollBars.Vertical;
		gridResidenceTime.RowHeadersVisible = false;
		gridResidenceTime.AllowUserToAddRows = true;
		gridResidenceTime.AllowUserToDeleteRows = false;
		FitResidenceTimeColumns();
	}

	/// <summary>
	/// The toolbar is cleared at the end and refilled with only flagCommand and pageCommandOne,
	/// replacing the command the designer placed there.
	/// </summary>
	private void InitializeResidenceTimeCommands()
	{
		flagCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		flagCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		flagCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9562");
		flagCommand.Click += flagCommand_Click;
		pageCommandOne = new NCommand();
		pageCommandOne.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("244");
		pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("9563");
		pageCommandOne.Click += pageCommandOne_Click;
		pageCommandThree = new NCommand();
		pageCommandThree.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_openProject;
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("2059");
		pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("9154");
		pageCommandThree.Click += pageCommandThree_Click;
		barResidenceTime.DefaultCommandStyle = CommandStyle.Image;
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_save;
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("1163");
		pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("9155");
		pageCommandTwo.Click += pageCommandTwo_Click;
		barResidenceTime.Commands.Clear();
		ListBoxExtensions.AddCommands(barResidenceTime.Commands, new NCommand[]{flagCommand, pageCommandOne});
	}

	/// <summary>
	/// Works only when exactly one cell is selected. It writes the name of the single selected
	/// shape into that cell, then rebuilds the whole link list from the grid.
	/// </summary>
	private void flagCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			DataGridViewSelectedCellCollection dataGridViewSelectedCellCollection = gridResidenceTime.SelectedCells;
			if (dataGridViewSelectedCellCollection != null && dataGridViewSelectedCellCollection.Count == 1)
			{
				if (TryGetSelectedNodeName(out var name))
				{
					gridResidenceTime.Rows[dataGridViewSelectedCellCollection[0].RowIndex].Cells[dataGridViewSelectedCellCollection[0].ColumnIndex].Value = name;
					UpdateResidenceTimeLinks();
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Returns true only on the SWMM engine when exactly one shape is selected on the layer named
	/// by ObjectTypeNames[5]. The out name is null whenever the method returns false.
	/// </summary>
	private bool TryGetSelectedNodeName(out string name)
	{
		name = null;
		if (formMain.IsSwmmEngine())
		{
			if (AppHelpers.TryGetSingleSelectedShape((TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]), out var shape))
			{
				name = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				return true;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// The last row is the grid's uncommitted new-row placeholder. DataGridView refuses to remove
	/// it, so only rows above it can be deleted.
	/// </summary>
	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		try
		{
			DataGridViewSelectedCellCollection dataGridViewSelectedCellCollection = gridResidenceTime.SelectedCells;
			if (dataGridViewSelectedCellCollection != null && dataGridViewSelectedCellCollection.Count == 1)
			{
				if (dataGridViewSelectedCellCollection[0].RowIndex < gridResidenceTime.Rows.Count - 1)
				{
					gridResidenceTime.Rows.RemoveAt(dataGridViewSelectedCellCollection[0].RowIndex);
					UpdateResidenceTimeLinks();
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// When method_0 of the realtime run manager returns true, help is shown instead of a dialog.
	/// Otherwise the dialog is shown with a new TopMost form as owner and is disposed in the
	/// finally block.
	/// </summary>
	private void pageCommandThree_Click(object sender, CommandEventArgs e)
	{
		OpenFileDialog openFileDialog = null;
		try
		{
			if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
			}
			else
			{
				openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = Localizer2.GetLocalizedString("3871");
				openFileDialog.ShowDialog(new Form
				{
					TopMost = true
				});
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			if (openFileDialog != null)
			{
				openFileDialog.Dispose();
			}
		}
	}

	/// <summary>
	/// Follows the same pattern as pageCommandThree_Click, using a save dialog with the same
	/// filter.
	/// </summary>
	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		SaveFileDialog saveFileDialog = null;
		try
		{
			if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
			}
			else
			{
				saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = Localizer2.GetLocalizedString("3871");
				saveFileDialog.ShowDialog(new Form
				{
					TopMost = true
				});
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			if (saveFileDialog != null)
			{
				saveFileDialog.Dispose();
			}
		}
	}

	/// <summary>
	/// Panels sit 3 px left of txtLocations and 4 px below its bottom, shifted by pnlMain's top.
	/// With the designer values (53,65) and height 46 inside a panel at y 3, the point is (50,
	/// 118).
	/// </summary>
	private void InitializePanels()
	{
		Point point = new Point(txtLocations.Location.X - 3, txtLocations.Bounds.Bottom + 4 + pnlMain.Location.Y);
		int num = 0;
		panels = new Panel[5];
		AppHelpers.ResizeCheckAndRadioButtons(pnlPollutant);
		panels[0] = pnlPollutant;
		panels[1] = pnlCriticalVelocity;
		panels[2] = pnlShearStress;
		panels[3] = pnlResidenceTime;
		panels[4] = pnlCustom;
		for (num = 0; num < panels.Length; num++)
		{
			panels[num].Location = point;
			panels[num].BackColor = Color.White;
		}
		// Only stacking order is set here. LayoutResidenceTimePanel later moves this panel to
		// lblLocations' position on each resize.
		pnlResidenceTime.BringToFront();
	}

	private void InitializeAppearance()
	{
		InitializeItemList();
		InitializeHeader();
	}

	/// <summary>
	/// Selecting Items[0] assumes LoadItems produced at least one gallery item.
	/// </summary>
	private void InitializeItemList()
	{
		lstItems.VScrollVisibility = Nevron.UI.ScrollVisibility.Always;
		lstItems.ShadowInfo.Draw = false;
		lstItems.FillInfo.FillStyle = FillStyle.SolidFill;
		lstItems.FillInfo.Draw = true;
		lstItems.Items[0].Selected = true;
		lstItems.SelectionMode = GalleryPanelSelectionMode.SingleSelection;
		lstItems.ItemLayout = GalleryPanelLayout.OneColumn;
		lstItems.ShowFocusRect = false;
	}

	/// <summary>
	/// Only the second gradient colour is set here. ApplyTheme supplies Gradient1 from the palette.
	/// </summary>
	private void InitializeHeader()
	{
		header.FillInfo.Draw = true;
		header.FillInfo.Gradient2 = Color.White;
		header.FillInfo.GradientAngle = 90f;
		header.FillInfo.GradientStyle = GradientStyle.Horizontal;
		header.StrokeInfo.Draw = true;
		header.StrokeInfo.Color = Color.White;
	}

	/// <summary>
	/// Numeric boxes get the shared decimal key filter. Every TextChanged or CheckedChanged handler
	/// here writes into settings only when suppressEvents is false.
	/// </summary>
	private void HookEvents()
	{
		lstItems.ItemSelectionChanged += lstItems_ItemSelectionChanged;
		txtCriticalVelocity.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtCriticalVelocity.TextChanged += txtCriticalVelocity_TextChanged;
		btnCreate.Click += btnCreate_Click;
		lstPollutants.CheckedChanged += lstPollutants_CheckedChanged;
		chkRun.CheckedChanged += chkRun_CheckedChanged;
		chkBank.CheckedChanged += chkBank_CheckedChanged;
		chkBed.CheckedChanged += chkBed_CheckedChanged;
		chkWorkBed.CheckedChanged += chkWorkBed_CheckedChanged;
		chkWorkBank.CheckedChanged += chkWorkBank_CheckedChanged;
		txtBank.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtBed.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtWorkBed.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtBed.TextChanged += txtBed_TextChanged;
		txtBank.TextChanged += txtBank_TextChanged;
		txtWorkBed.TextChanged += txtWorkBed_TextChanged;
		txtWorkBank.TextChanged += txtWorkBank_TextChanged;
		txtUnits.TextChanged += txtUnits_TextChanged;
		txtFormula.TextChanged += txtFormula_TextChanged;
		txtDstFn.TextChanged += txtDstFn_TextChanged;
		btnDel.Click += btnDel_Click;
		btnAdd.Click += btnAdd_Click;
		gridResidenceTime.CellEndEdit += gridResidenceTime_CellEndEdit;
	}

	private void gridResidenceTime_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		UpdateResidenceTimeLinks();
	}

	/// <summary>
	/// Rebuilds the links from scratch in grid order. Rows where either cell is blank are skipped,
	/// including the placeholder row. For rows (C1,C2), (C3,empty) and the placeholder, one link
	/// C1→C2 results. Dirty is set even when nothing changed.
	/// </summary>
	private void UpdateResidenceTimeLinks()
	{
		try
		{
			GetSettings().residenceTime.ClearItems();
			for (int i = 0; i < gridResidenceTime.Rows.Count; i++)
			{
				if (TryGetGridRow(i, out var fromLink, out var toLink))
				{
					GetSettings().residenceTime.AddLink(fromLink, toLink);
				}
			}
			SetDirty(true);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Cell values are converted with ToString. The row counts only when both converted strings are
	/// non-empty.
	/// </summary>
	private bool TryGetGridRow(int row, out string fromLink, out string toLink)
	{
		fromLink = toLink = null;
		if (gridResidenceTime.Rows[row].Cells[0].Value != null)
		{
			fromLink = gridResidenceTime.Rows[row].Cells[0].Value.ToString();
		}
		if (gridResidenceTime.Rows[row].Cells[1].Value != null)
		{
			toLink = gridResidenceTime.Rows[row].Cells[1].Value.ToString();
		}
		if (string.IsNullOrEmpty(fromLink))
		{
			return false;
		}
		if (string.IsNullOrEmpty(toLink))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// GetNextControl descends into child containers, so labels inside panels and the header are
	/// collected too. The walk ends when it returns null.
	/// </summary>
	private void CollectLabels()
	{
		labels = new List<Label>();
		Control nextControl;
		for (Control control = GetNextControl(this, forward: true); control != null; control = GetNextControl(control, forward: true))
		{
			nextControl = control;
			if (nextControl is Label item)
			{
				labels.Add(item);
			}
		}
	}

	/// <summary>
	/// Rebuilds the gallery from sections and selects the first item if there is one. Section i
	/// always ends up at gallery index i.
	/// </summary>
	private void LoadItems()
	{
		lstItems.Items.Clear();
		for (int i = 0; i < GetSettings().sections.Count; i++)
		{
			NGalleryItem nGalleryItem = new NGalleryItem();
			nGalleryItem.Label.Text = GetSettings().sections[i].Label;
			nGalleryItem.Label.Tag = GetSettings().sections[i];
			lstItems.Items.Add(nGalleryItem);
		}
		if (lstItems.Items.Count > 0)
		{
			lstItems.Items[0].Selected = true;
		}
	}

	/// <summary>
	/// Label widths change with the language, so each input is re-placed 6 px right of its label.
	/// With the designer label at x 0 and width 52, the velocity box lands at 58 and the units
	/// label at 58+48+6 = 112.
	/// </summary>
	internal void RefreshLabels()
	{
		lblLocations.Text = string.Format(Localizer2.GetLocalizedString("8452"), GetSelectedLocationCount());
		lblPollutants.Text = Localizer2.GetLocalizedString("289") + string.Format(" ({0}):", GetSettings().pollutantLoading.Pollutants.Count);
		editShapeCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		optionsPopupCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("36"));
		optionsPopupCommand.Properties.BeginGroup = true;
		btnCreate.Text = Localizer2.GetLocalizedString("598");
		lblCriticalVelocity.Text = Localizer2.GetLocalizedString("8453");
		swmmRunText = Localizer2.GetLocalizedString("8454");
		epanetRunText = swmmRunText.Replace("SWMM", "EPANET");
		UpdateRunCaption();
		int num = lblCriticalVelocity.Bounds.Right + 6;
		txtCriticalVelocity.Location = new Point(num, txtCriticalVelocity.Location.Y);
		num = num + txtCriticalVelocity.Width + 6;
		lblVelocityUnits.Location = new Point(num, lblVelocityUnits.Location.Y);
		// Cleared here. UpdateVelocityUnits fills it from the selected file.
		lblVelocityUnits.Text = null;
		lblUnits.Text = Localizer2.GetLocalizedString("3191") + AppConstants.ColonSeparator();
		lblFormula.Text = Localizer2.GetLocalizedString("8595");
		if (formMain != null)
		{
			editShapeCommand.Properties.MenuOptions.Font = formMain.Font;
		}
		chkBed.Text = string.Format(Localizer2.GetLocalizedString("8451"), Localizer2.GetLocalizedString("8459"));
		lblBed.Text = Localizer2.GetLocalizedString("3028") + AppConstants.ColonSeparator();
		chkBank.Text = string.Format(Localizer2.GetLocalizedString("8451"), Localizer2.GetLocalizedString("8460"));
		lblBank.Text = Localizer2.GetLocalizedString("3028") + AppConstants.ColonSeparator();
		chkWorkBed.Text = string.Format(Localizer2.GetLocalizedString("8451"), Localizer2.GetLocalizedString("8463"));
		lblWorkBed.Text = Localizer2.GetLocalizedString("8462") + AppConstants.ColonSeparator();
		chkWorkBank.Text = string.Format(Localizer2.GetLocalizedString("8451"), Localizer2.GetLocalizedString("8464"));
		lblWorkBank.Text = Localizer2.GetLocalizedString("8462") + AppConstants.ColonSeparator();
		// Bed and work-bed boxes share one left edge just right of lblWorkBed. With lblWorkBed at
		// 41 and width 52, both boxes sit at 99 and the units label at 99+48+6 = 153.
		num = lblWorkBed.Bounds.Right + 6;
		txtBed.Location = new Point(num, txtBed.Location.Y);
		txtWorkBed.Location = new Point(num, txtWorkBed.Location.Y);
		num = num + txtWorkBed.Width + 6;
		lblWorkBedUnits.Location = new Point(num, lblWorkBed.Location.Y);
		num = lblWorkBank.Bounds.Right + 6;
		txtBank.Location = new Point(num, txtBank.Location.Y);
		txtWorkBank.Location = new Point(num, txtWorkBank.Location.Y);
		num = num + txtWorkBank.Width + 6;
		lblWorkBankUnits.Location = new Point(num, lblWorkBankUnits.Location.Y);
		// Right-aligns lblBed with lblWorkBed. With both 52 px wide and lblWorkBed at 41, lblBed
		// goes to 93-52 = 41.
		num = lblWorkBed.Bounds.Right - lblBed.Width;
		lblBed.Location = new Point(num, lblBed.Location.Y);
		num = lblWorkBank.Bounds.Right - lblBank.Width;
		lblBank.Location = new Point(num, lblBank.Location.Y);
		lblCategory.Text = Localizer2.GetLocalizedString("3863") + AppConstants.ColonSeparator();
		lblUnits.Text = Localizer2.GetLocalizedString("3191") + AppConstants.ColonSeparator();
		lblDstFn.Text = Localizer2.GetLocalizedString("4043") + AppConstants.ColonSeparator();
		// The remembered category index is restored before the change handler is attached on the
		// next line.
		RefreshCategoryItems();
		cmbCategory.SelectedIndex(lastCategoryIndex);
		cmbCategory.SelectedIndexChanged(cmbCategory_SelectedIndexChanged);
		GetSettings().ApplyDefaults();
		btnDel.Text = Localizer2.GetLocalizedString("3712");
		btnAdd.Text = Localizer2.GetLocalizedString("1162");
		// Re-labels the gallery and re-runs the selection handler with suppression, so the visible
		// panel reflects the refreshed captions.
		RefreshItemLabels();
		// Check boxes are resized to their new captions before their bounds are measured below.
		AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
		num = 0;
		for (; num < panels.Length; num++)
		{
			AppHelpers.ResizeCheckAndRadioButtons(panels[num]);
		}
		// The bank column must start at least 28 px right of the wider of chkBed and chkWorkBed.
		// With designer values the right edge is 185, 185+28-243 = -30, and nothing moves. A
		// widened right edge of 260 gives 45, and all seven bank controls shift 45 px right. They
		// are never shifted left.
		num = chkBed.Bounds.Right;
		if (num < chkWorkBed.Bounds.Right)
		{
			num = chkWorkBed.Bounds.Right;
		}
		num = num + 28 - chkBank.Location.X;
		if (num > 0)
		{
			chkBank.Location = new Point(chkBank.Location.X + num, chkBank.Location.Y);
			lblBank.Location = new Point(lblBank.Location.X + num, lblBank.Location.Y);
			txtBank.Location = new Point(txtBank.Location.X + num, txtBank.Location.Y);
			chkWorkBank.Location = new Point(chkWorkBank.Location.X + num, chkWorkBank.Location.Y);
			lblWorkBank.Location = new Point(lblWorkBank.Location.X + num, lblWorkBank.Location.Y);
			txtWorkBank.Location = new Point(txtWorkBank.Location.X + num, txtWorkBank.Location.Y);
			lblWorkBankUnits.Location = new Point(lblWorkBankUnits.Location.X + num, lblWorkBankUnits.Location.Y);
		}
		// The units label and box follow txtDstFn. With txtDstFn at 98 and width 180, lblUnits
		// goes to 284.
		num = txtDstFn.Bounds.Right + 6;
		lblUnits.Location = new Point(num, lblUnits.Location.Y);
		num = lblUnits.Bounds.Right + 6;
		txtUnits.Location = new Point(num, txtUnits.Location.Y);
	}

	/// <summary>
	/// Rebuilds the entries for the current engine and re-applies the previous index. The index
	/// meaning differs between the 2-entry and 3-entry lists.
	/// </summary>
	internal void RefreshCategoryItems()
	{
		int num = cmbCategory.SelectedIndex();
		cmbCategory.items.Clear();
		if (formMain.IsEpanetEngine())
		{
			cmbCategory.items.AddText(AppConstants.SaveMenuLabel);
			cmbCategory.items.AddText(AppConstants.PrintMenuTitle);
		}
		else
		{
			cmbCategory.items.AddText(AppConstants.OpenMenuLabel);
			cmbCategory.items.AddText(AppConstants.SaveMenuLabel);
			cmbCategory.items.AddText(AppConstants.PrintMenuTitle);
		}
		cmbCategory.SelectedIndex(num);
	}

	/// <summary>
	/// Assumes the gallery holds at least as many items as there are sections. The handler is
	/// called directly with synthesized arguments, so panels and fields refresh even when the
	/// selection itself doesn't change. If there is no single selection, the first item is used.
	/// </summary>
	private void RefreshItemLabels()
	{
		for (int i = 0; i < GetSettings().sections.Count; i++)
		{
			NGalleryItem nGalleryItem = lstItems.Items[i];
			nGalleryItem.Label.Text = GetSettings().sections[i].Label;
			GetSettings().sections[i].RefreshCaptions();
		}
		lstItems.Refresh();
		NGalleryItem nGalleryItem2;
		if (lstItems.SelectedItems != null && lstItems.SelectedItems.Length == 1)
		{
			nGalleryItem2 = lstItems.SelectedItems[0];
		}
		else
		{
			nGalleryItem2 = lstItems.Items[0];
		}
		nGalleryItem2.Selected = true;
		NGalleryItemSelectionChangedEventArgs selectionArgs = new NGalleryItemSelectionChangedEventArgs(nGalleryItem2, default(GalleryItemSelectionChange));
		lstItems_ItemSelectionChanged(null, selectionArgs);
	}

	private void UpdateRunCaption()
	{
		if (formMain.IsEpanetEngine())
		{
			chkRun.Text = epanetRunText;
		}
		else
		{
			chkRun.Text = swmmRunText;
		}
		AppHelpers.ResizeCheckAndRadioButtons(chkRun.Parent);
	}

	/// <summary>
	/// Sums subcatchment, node and link items of the section at the selected gallery index; 3
	/// subcatchments and 2 nodes give 5. Any exception yields 0.
	/// </summary>
	private int GetSelectedLocationCount()
	{
		int result = 0;
		try
		{
			if (lstItems.SelectedItems.Length != 0)
			{
				DeriveBase item = GetSettings().sections[lstItems.SelectedItems[0].Index];
				result = item.SubcatchmentItems.Count + item.NodeItems.Count + item.LinkItems.Count;
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// With Height 548 and lstItems at y 3, pnlMain becomes 539 tall and chkRun goes to 539-12-18 =
	/// 509. The buttons go to (3+539)-23 = 519 and the gallery to 513.
	/// </summary>
	private void Derive_Resize(object sender, EventArgs e)
	{
		int num = Height - lstItems.Location.Y - 6;
		pnlMain.Height = num;
		chkRun.Location = new Point(chkRun.Location.X, num - 12 - chkRun.Height);
		num = pnlMain.Bounds.Bottom - btnAdd.Height;
		btnAdd.Location = new Point(btnAdd.Location.X, num);
		btnDel.Location = new Point(btnDel.Location.X, num);
		lstItems.Height = num - 6;
		// The pollutant panel is stretched down to chkRun only while the first gallery item is
		// selected.
		if (lstItems.Items.Count > 0 && lstItems.Items[0].Selected)
		{
			pnlPollutant.Height = chkRun.Location.Y - 6 - pnlPollutant.Location.Y;
			lstPollutants.Height = pnlPollutant.Height - lstPollutants.Location.Y;
		}
		// Width 1459 gives 1459-6-268 = 1185 for pnlMain. That leaves 1185-53-15 = 1117 for the
		// location box, capped at 588, so txtLocations and lstPollutants never exceed 588 px.
		int num2 = Width - 6 - pnlMain.Location.X;
		if (num2 > 100)
		{
			pnlMain.Width = num2;
			num2 = num2 - txtLocations.Location.X - 15;
			if (num2 > 588)
			{
				num2 = 588;
			}
			txtLocations.Width = num2;
			lstPollutants.Width = num2;
			pnlPollutant.Width = lstPollutants.Bounds.Right + 12;
			barLocations.Location = new Point(txtLocations.Bounds.Right - barLocations.Width + 2, barLocations.Location.Y);
			btnCreate.Location = new Point(txtLocations.Bounds.Right - btnCreate.Width, btnCreate.Location.Y);
			pnlShearStress.Width = pnlMain.Width - pnlShearStress.Location.X - 6;
			pnlCustom.Width = Width;
			txtFormula.Width = txtLocations.Bounds.Right - txtFormula.Location.X - pnlCustom.Location.X;
		}
		txtFormula.Height = pnlCustom.Height - 2 - txtFormula.Location.Y;
		LayoutResidenceTimePanel();
	}

	/// <summary>
	/// The residence-time panel covers the area from the locations label to the right edge of
	/// txtLocations and the bottom of pnlCustom. Its toolbar is right-aligned directly above the
	/// grid.
	/// </summary>
	private void LayoutResidenceTimePanel()
	{
		Control control = panels[3];
		control.Location = lblLocations.Location;
		control.Width = txtLocations.Bounds.Right - control.Location.X;
		control.Height = pnlCustom.Bounds.Bottom - control.Location.Y;
		gridResidenceTime.Width = control.Width;
		gridResidenceTime.Height = control.Height - gridResidenceTime.Location.Y;
		FitResidenceTimeColumns();
		barResidenceTime.Location = new Point(control.Width - barResidenceTime.Width + 2, gridResidenceTime.Location.Y - barResidenceTime.Height);
	}

	/// <summary>
	/// When the vertical scroll bar shows, 18 px is reserved for it and the rest is split evenly. A
	/// 461 px grid gives (461-18)/2 = 221 per column with integer division.
	/// </summary>
	private void FitResidenceTimeColumns()
	{
		int num = gridResidenceTime.Width;
		if (gridResidenceTime.IsVerticalScrollBarVisible())
		{
			num -= 18;
		}
		num /= 2;
		for (int i = 0; i < gridResidenceTime.Columns.Count; i++)
		{
			gridResidenceTime.Columns[i].Width = num;
		}
	}

	/// <summary>
	/// Suppression covers the whole handler and is reset to false in finally. Item n shows
	/// panels[n]; for n of 5 or more no panel matches, so panels[4] is shown explicitly. Delete is
	/// enabled only for user-added sections (index 4+). The drop-down is rebuilt from the section's
	/// own commands plus the clear command.
	/// </summary>
	private void lstItems_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		try
		{
			suppressEvents = true;
			if (panels != null && e != null && e.Item != null)
			{
				if (e.Item.Selected)
				{
					// Relies on every gallery item's Tag holding a DeriveBase, which LoadItems and
					// AddDerivedItem guarantee.
					DeriveBase item = (DeriveBase)e.Item.Label.Tag;
					SuspendLayout();
					int index = e.Item.Index;
					btnDel.Enabled = index >= 4;
					for (int i = 0; i < panels.Length; i++)
					{
						if (i == index)
						{
							panels[i].Visible = true;
						}
						else
						{
							panels[i].Visible = false;
						}
					}
					if (index >= 4)
					{
						panels[4].Visible = true;
					}
					if (item.DeriveKind == DeriveType.ShearStress)
					{
						lblTitle.Text = string.Format(Localizer2.GetLocalizedString("8451"), GetSettings().shearStress.OriginalLabel);
					}
					else if (!(item is EntityDeriver))
					{
						lblTitle.Text = string.Format(Localizer2.GetLocalizedString("8451"), e.Item.Label.Text);
					}
					editShapeCommand.Commands.Clear();
					item.AddCommands(editShapeCommand);
					editShapeCommand.Commands.Add(optionsPopupCommand);
					ShowSelectedLocations();
					EntityDeriver entity = item as EntityDeriver;
					if (entity != null)
					{
						// Maps the entity kind to the category index of the current engine's list.
						// On EPANET, nodes map to 0 and links to 1; otherwise subcatchments, nodes
						// and links map to 0, 1 and 2.
						switch (entity.EntityKind)
						{
						case EntityType.Nodes:
							if (formMain.IsEpanetEngine())
							{
								cmbCategory.SelectedIndex(0);
							}
							else
							{
								cmbCategory.SelectedIndex(1);
							}
							break;
						case EntityType.Links:
							if (formMain.IsEpanetEngine())
							{
								cmbCategory.SelectedIndex(1);
							}
							else
							{
								cmbCategory.SelectedIndex(2);
							}
							break;
						case EntityType.Subcatchments:
							cmbCategory.SelectedIndex(0);
							break;
						}
						txtDstFn.Text = entity.OriginalLabel;
						txtUnits.Text = entity.Qualifier;
						txtFormula.Text = entity.Expression;
						UpdateEntityCaption(entity);
					}
					else if (item is ResidenceTimeSection)
					{
						ShowResidenceTime();
					}
					ResumeLayout(true);
				}
				else
				{
					btnDel.Enabled = false;
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			suppressEvents = false;
		}
	}

	/// <summary>
	/// Starts from 4 blank rows before the stored links are written, so a section with no links
	/// still shows empty rows to type into.
	/// </summary>
	private void ShowResidenceTime()
	{
		ResetResidenceTimeGrid();
		GetSettings().residenceTime.FillGrid(gridResidenceTime);
	}

	public void ApplyTheme()
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		pnlMain.BackColor = Color.White;
		// Labels take chkRun's fore colour, read after the palette has been applied, so they match
		// the themed check boxes.
		Color foreColor = chkRun.ForeColor;
		for (int i = 0; i < labels.Count; i++)
		{
			labels[i].ForeColor = foreColor;
		}
		lstItems.FillInfo.Color = formMain.color_3;
		header.FillInfo.Gradient1 = NUIManager.Palette.ControlDark;
		gridResidenceTime.BackgroundColor = pnlMain.BackColor;
		AppHelpers.ApplyPaletteToGrid(gridResidenceTime);
		Refresh();
	}

	/// <summary>
	/// Rebuilds the pollutant list from all checked items in list order. The counter then shows how
	/// many entries the settings hold.
	/// </summary>
	private void lstPollutants_CheckedChanged(object sender, NListBoxItemCheckEventArgs e)
	{
		if (suppressEvents)
		{
			return;
		}
		GetSettings().pollutantLoading.Pollutants.Clear();
		for (int i = 0; i < lstPollutants.Items.Count; i++)
		{
			if (lstPollutants.Items[i].Checked)
			{
				GetSettings().pollutantLoading.Pollutants.Add(lstPollutants.Items[i].Text);
			}
		}
		SetDirty(true);
		lblPollutants.Text = Localizer2.GetLocalizedString("289") + string.Format(" ({0}):", GetSettings().pollutantLoading.Pollutants.Count);
	}

	private void chkRun_CheckedChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && TryGetSelectedItem(out DeriveBase item))
		{
			item.CreateAfterRun = chkRun.Checked;
			SetDirty(true);
		}
	}

	/// <summary>
	/// The numeric handlers all follow this pattern: they skip when suppressed or when there are no
	/// shear-stress settings, store the parsed box text and mark dirty.
	/// </summary>
	private void txtBank_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && GetSettings().shearStress != null)
		{
			GetSettings().shearStress.BankCoef = AppHelpers.ParseFloatOrZero(txtBank.Text);
			SetDirty(true);
		}
	}

	private void txtBed_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && GetSettings().shearStress != null)
		{
			GetSettings().shearStress.BedCoef = AppHelpers.ParseFloatOrZero(txtBed.Text);
			SetDirty(true);
		}
	}

	private void txtWorkBed_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && GetSettings().shearStress != null)
		{
			GetSettings().shearStress.CriticalS1 = AppHelpers.ParseFloatOrZero(txtWorkBed.Text);
			SetDirty(true);
		}
	}

	/// <summary>
	/// Stored as typed, without trimming, and the caption is not updated because the expression is
	/// not part of it.
	/// </summary>
	private void txtFormula_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && TryGetSelectedEntity(out EntityDeriver entity))
		{
			entity.Expression = txtFormula.Text;
			SetDirty(true);
		}
	}

	/// <summary>
	/// Trimmed before comparing, so adding only surrounding spaces ("mg/L " against a stored
	/// "mg/L") changes nothing and leaves dirty unset.
	/// </summary>
	private void txtUnits_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && TryGetSelectedEntity(out EntityDeriver entity))
		{
			string text = txtUnits.Text;
			if (text != null)
			{
				text = text.Trim();
			}
			if (entity.Qualifier != text)
			{
				entity.Qualifier = text;
				UpdateEntityCaption(entity);
				SetDirty(true);
			}
		}
	}

	private void txtDstFn_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && TryGetSelectedEntity(out EntityDeriver entity))
		{
			string text = txtDstFn.Text;
			if (text != null)
			{
				text = text.Trim();
			}
			if (entity.OriginalLabel != text)
			{
				entity.OriginalLabel = text;
				UpdateEntityCaption(entity);
				SetDirty(true);
			}
		}
	}

	/// <summary>
	/// Enabled state is applied even while suppressed. The work-bed inputs are usable only when
	/// chkWorkBed is both enabled (by chkBed) and checked.
	/// </summary>
	private void chkWorkBed_CheckedChanged(object sender, EventArgs e)
	{
		lblWorkBedUnits.Enabled = (lblWorkBed.Enabled = (txtWorkBed.Enabled = chkWorkBed.Enabled && chkWorkBed.Checked));
		if (suppressEvents)
		{
			return;
		}
		if (GetSettings().shearStress != null)
		{
			GetSettings().shearStress.CreateWork1 = chkWorkBed.Checked;
			SetDirty(true);
		}
	}

	private void txtWorkBank_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && GetSettings().shearStress != null)
		{
			GetSettings().shearStress.CriticalS2 = AppHelpers.ParseFloatOrZero(txtWorkBank.Text);
			SetDirty(true);
		}
	}

	private void chkWorkBank_CheckedChanged(object sender, EventArgs e)
	{
		lblWorkBank.Enabled = (lblWorkBankUnits.Enabled = (txtWorkBank.Enabled = chkWorkBank.Enabled && chkWorkBank.Checked));
		if (suppressEvents)
		{
			return;
		}
		if (GetSettings().shearStress != null)
		{
			GetSettings().shearStress.CreateWork2 = chkWorkBank.Checked;
			SetDirty(true);
		}
	}

	/// <summary>
	/// chkBed enables its own inputs and chkWorkBed, then the work-bed inputs are recomputed. If
	/// chkBed is unchecked while chkWorkBed is checked, chkWorkBed is disabled, so txtWorkBed is
	/// disabled too.
	/// </summary>
	private void chkBed_CheckedChanged(object sender, EventArgs e)
	{
		lblBed.Enabled = (txtBed.Enabled = (chkWorkBed.Enabled = chkBed.Checked));
		lblWorkBedUnits.Enabled = (lblWorkBed.Enabled = (txtWorkBed.Enabled = chkWorkBed.Enabled && chkWorkBed.Checked));
		if (suppressEvents)
		{
			return;
		}
		if (GetSettings().shearStress != null)
		{
			GetSettings().shearStress.CreateBed = chkBed.Checked;
			SetDirty(true);
		}
	}

	/// <summary>
	/// Mirrors chkBed_CheckedChanged for the bank column.
	/// </summary>
	private void chkBank_CheckedChanged(object sender, EventArgs e)
	{
		lblBank.Enabled = (txtBank.Enabled = (chkWorkBank.Enabled = chkBank.Checked));
		lblWorkBankUnits.Enabled = (lblWorkBank.Enabled = (txtWorkBank.Enabled = chkWorkBank.Enabled && chkWorkBank.Checked));
		if (suppressEvents)
		{
			return;
		}
		if (GetSettings().shearStress != null)
		{
			GetSettings().shearStress.CreateBank = chkBank.Checked;
			SetDirty(true);
		}
	}

	private void txtCriticalVelocity_TextChanged(object sender, EventArgs e)
	{
		if (!suppressEvents && GetSettings().erosionIndex != null)
		{
			GetSettings().erosionIndex.CriticalVelocity = AppHelpers.ParseDoubleOrZero(txtCriticalVelocity.Text);
			SetDirty(true);
		}
	}

	/// <summary>
	/// The location text is cleared in all cases. The section's items are cleared, and dirty set,
	/// only if it has any.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		txtLocations.Text = string.Empty;
		if (TryGetSelectedItem(out DeriveBase item) && item.GetItemCount() > 0)
		{
			item.ClearItems();
			SetDirty(true);
			ShowSelectedLocations();
		}
	}

	/// <summary>
	/// Looks only at the first selected item. Returns false when nothing is selected or when that
	/// section is not an EntityDeriver.
	/// </summary>
	private bool TryGetSelectedEntity(out EntityDeriver entity)
	{
		entity = null;
		if (lstItems.SelectedItems != null && lstItems.SelectedItems.Length != 0)
		{
			DeriveBase item = (DeriveBase)lstItems.SelectedItems[0].Label.Tag;
			if (item is EntityDeriver)
			{
				entity = (EntityDeriver)item;
			}
			return entity != null;
		}
		return false;
	}

	private bool TryGetSelectedItem(out DeriveBase item)
	{
		item = null;
		if (lstItems.SelectedItems != null && lstItems.SelectedItems.Length != 0)
		{
			item = (DeriveBase)lstItems.SelectedItems[0].Label.Tag;
			return item != null;
		}
		return false;
	}

	/// <summary>
	/// Inside the selection handler, suppression keeps the chkRun change from writing back into the
	/// section. With no selection, the count shown is 0.
	/// </summary>
	internal void ShowSelectedLocations()
	{
		int num = 0;
		if (TryGetSelectedItem(out DeriveBase item))
		{
			txtLocations.Text = item.GetItemNames();
			num = item.GetItemCount();
			chkRun.Checked = item.CreateAfterRun;
		}
		lblLocations.Text = string.Format(Localizer2.GetLocalizedString("8452"), num);
	}

	/// <summary>
	/// On EPANET, index 0 gives nodes and any other index gives links. Otherwise 0 gives
	/// subcatchments, 1 gives nodes and anything else, including -1, gives links.
	/// </summary>
	private void btnAdd_Click(object sender, EventArgs e)
	{
		try
		{
			EntityType entityKind = ((!formMain.IsEpanetEngine()) ? ((cmbCategory.SelectedIndex() == 0) ? EntityType.Subcatchments : ((cmbCategory.SelectedIndex() != 1) ? EntityType.Links : EntityType.Nodes)) : ((cmbCategory.SelectedIndex() != 0) ? EntityType.Links : EntityType.Nodes));
			string text = txtDstFn.Text;
			if (text != null)
			{
				text = text.Trim();
			}
			string text2 = txtUnits.Text;
			if (text2 != null)
			{
				text2 = text2.Trim();
			}
			EntityDeriver entity = new EntityDeriver(GetSettings(), entityKind, text);
			entity.Qualifier = text2;
			AddDerivedItem(entity);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Appends to sections and to the gallery at the same position, keeping indices aligned. The
	/// new item is left as the only selected item.
	/// </summary>
	internal void AddDerivedItem(EntityDeriver entity)
	{
		GetSettings().sections.Add(entity);
		NGalleryItem nGalleryItem = new NGalleryItem();
		nGalleryItem.Label.Text = entity.Label;
		nGalleryItem.Label.Tag = entity;
		lstItems.Items.Add(nGalleryItem);
		lstItems.DeselectAllButOne(nGalleryItem);
		nGalleryItem.Selected = true;
		SetDirty(true);
	}

	/// <summary>
	/// Scans only user-added sections from index 4. The double negation reduces to "is an
	/// EntityDeriver and IsSameAs the entity".
	/// </summary>
	internal bool HasDuplicateItem(EntityDeriver entity)
	{
		int num = 4;
		while (num < GetSettings().sections.Count)
		{
			if (!(!(GetSettings().sections[num] is EntityDeriver) || !((EntityDeriver)GetSettings().sections[num]).IsSameAs(entity)))
			{
				return true;
			}
			num++;
		}
		return false;
	}

	/// <summary>
	/// Only sections at index 4 or above can be deleted, after a yes/no confirmation. They are
	/// removed at the same index from both the gallery and sections. Because index 4 existed, at
	/// least 4 items remain afterwards. Deleting index 5 of 6 clamps the reselection to index 4.
	/// </summary>
	private void btnDel_Click(object sender, EventArgs e)
	{
		try
		{
			if (lstItems.SelectedItems != null && lstItems.SelectedItems.Length != 0)
			{
				int index = lstItems.SelectedItems[0].Index;
				if (index >= 4)
				{
					DeriveBase item = (DeriveBase)lstItems.SelectedItems[0].Label.Tag;
					if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1303"), item.Label), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
					{
						lstItems.Items.RemoveAt(index);
						GetSettings().sections.RemoveAt(index);
						SetDirty(true);
						if (index >= lstItems.Items.Count)
						{
							index = lstItems.Items.Count - 1;
						}
						lstItems.Items[index].Selected = true;
					}
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// The button is disabled and a wait cursor shown, and both are always restored in finally. An
	/// early return for a section with no locations still passes through finally. Exceptions go to
	/// the log text rather than a dialog, and the log is written only if something was appended.
	/// </summary>
	private void btnCreate_Click(object sender, EventArgs e)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		try
		{
			btnCreate.Enabled = false;
			AppHelpers.ShowWaitCursor();
			FileType fileType = GetSettings().OutputFile();
			if (fileType != null)
			{
				if (TryGetSelectedItem(out DeriveBase item))
				{
					if (item.GetItemCount() == 0)
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6168"), MessageBoxIcon.Hand);
						return;
					}
					item.AppendResults(stringBuilder);
				}
				// A changed file is imported, time-stamped and added to the context when it isn't
				// there yet, then placed in the graph tree with the section's selection synced.
				if (fileType.HasChanged)
				{
					fileType.ImportData();
					fileType.LastCheckDate = DateTime.Now;
					if (formMain.GetContext().FindByPath(fileType.FilePath) == null)
					{
						formMain.GetContext().list_0.Add(fileType);
					}
					formMain.Graph.AddFileNode(formMain.Graph.fileTree, fileType, true);
					item.SyncTreeSelection(formMain.Graph, fileType);
					formMain.Graph.RefreshView(false);
				}
			}
		}
		catch (Exception exception)
		{
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(exception));
		}
		finally
		{
			btnCreate.Enabled = true;
			AppHelpers.ResetCursor();
			if (stringBuilder.Length > 0)
			{
				formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
			}
		}
	}

	/// <summary>
	/// RunChecks yields the output file and whether to show the log. An unregistered empty file is
	/// dropped. An unregistered non-empty file is added. A registered file that became empty is
	/// removed from the context and the graph. Every other case adds or refreshes the graph node.
	/// </summary>
	public void ApplyFileChanges()
	{
		bool showLog = false;
		try
		{
			btnCreate.Enabled = false;
			AppHelpers.ShowWaitCursor();
			GetSettings().RunChecks(out var fileType, out showLog);
			// A single function with no locations counts as no functions, so that file is treated
			// as empty below.
			if (fileType.Fns != null && fileType.Fns.Count == 1 && fileType.Fns[0] != null && (fileType.Fns[0].Locations == null || fileType.Fns[0].Locations.Count == 0))
			{
				fileType.Fns.Clear();
			}
			UpdateVelocityUnits();
			if (formMain.GetContext().FindByPath(fileType.FilePath) == null)
			{
				if (fileType.Fns.Count == 0)
				{
					return;
				}
				formMain.GetContext().list_0.Add(fileType);
			}
			else if (fileType.Fns.Count == 0 && formMain.GetContext().method_10(fileType, out var fileIndex))
			{
				formMain.GetContext().list_0.RemoveAt(fileIndex);
				formMain.GetContext().UpdateSelectedIndex();
				formMain.Graph.RemoveFileNode(fileType);
				return;
			}
			formMain.Graph.AddFileNode(formMain.Graph.fileTree, fileType, true);
			formMain.Graph.RefreshView(true);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			btnCreate.Enabled = true;
			AppHelpers.ResetCursor();
			// The log file's text is shown only when RunChecks asked for it and the file at
			// gclass1_0.string_116 exists.
			if (showLog && File.Exists(formMain.gclass1_0.string_116))
			{
				string logString = File.ReadAllText(formMain.gclass1_0.string_116);
				formMain.WriteLogMessage(logString, AppConstants.ApplicationTitle);
			}
		}
	}

	/// <summary>
	/// Copies settings into controls with suppression on. Enable chains still run in the check
	/// handlers while suppressed. Dirty is cleared in finally, so loading never counts as an edit.
	/// </summary>
	public void LoadFromModel()
	{
		try
		{
			LoadItems();
			suppressEvents = true;
			txtCriticalVelocity.Text = GetSettings().erosionIndex.CriticalVelocity.ToString();
			chkBed.Checked = GetSettings().shearStress.CreateBed;
			txtBed.Text = GetSettings().shearStress.BedCoef.ToString();
			chkBank.Checked = GetSettings().shearStress.CreateBank;
			txtBank.Text = GetSettings().shearStress.BankCoef.ToString();
			chkWorkBed.Checked = GetSettings().shearStress.CreateWork1;
			txtWorkBed.Text = GetSettings().shearStress.CriticalS1.ToString();
			chkWorkBank.Checked = GetSettings().shearStress.CreateWork2;
			txtWorkBank.Text = GetSettings().shearStress.CriticalS2.ToString();
			ShowSelectedLocations();
			LoadPollutants();
			UpdateVelocityUnits();
			UpdateRunCaption();
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			suppressEvents = false;
			dirty = false;
		}
	}

	/// <summary>
	/// Reading the summary counts as saving: dirty is cleared before the report is built.
	/// </summary>
	public string GetModelSummary()
	{
		dirty = false;
		return GetSettings().BuildReport();
	}

	/// <summary>
	/// Shows the data units of the matching function in the context's selected file. When there is
	/// no file or no match, the label is cleared.
	/// </summary>
	private void UpdateVelocityUnits()
	{
		string units = null;
		FileType fileType = formMain.GetContext().GetSelectedFile();
		if (fileType != null && fileType.TryFindFunction(AppConstants.PrintMenuTitle, AppConstants.RemoveLabel, out var function))
		{
			units = function.DataUnits;
		}
		lblVelocityUnits.Text = units;
	}

	/// <summary>
	/// Appends the IDs from the project's list 26 to the list box, then cleans the stored pollutant
	/// names. Empty names and case-insensitive duplicates are removed, keeping the first
	/// occurrence; the decrement re-checks the index after a removal. ["TSS", "", "tss", "TP"]
	/// becomes ["TSS", "TP"].
	/// </summary>
	public void LoadPollutants()
	{
		if (formMain.GetProject() != null)
		{
			foreach (PCSWMM.TObject value in formMain.GetProject().Lists[26].Values)
			{
				lstPollutants.Items.Add(value.ID);
			}
		}
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		int num = 0;
		while (num < GetSettings().pollutantLoading.Pollutants.Count)
		{
			if (string.IsNullOrEmpty(GetSettings().pollutantLoading.Pollutants[num]))
			{
				GetSettings().pollutantLoading.Pollutants.RemoveAt(num);
				num--;
			}
			else if (dictionary.ContainsKey(GetSettings().pollutantLoading.Pollutants[num]))
			{
				GetSettings().pollutantLoading.Pollutants.RemoveAt(num);
				num--;
			}
			else
			{
				dictionary.Add(GetSettings().pollutantLoading.Pollutants[num], num);
			}
			num++;
		}
		suppressEvents = true;
		int num2 = 0;
		// Checks items whose text matches a stored name case-insensitively. Suppression stops each
		// check from rebuilding the list, and the counter shows checked items, which can be fewer
		// than the stored names.
		for (num = 0; num < lstPollutants.Items.Count; num++)
		{
			lstPollutants.Items[num].Checked = dictionary.ContainsKey(lstPollutants.Items[num].Text);
			if (lstPollutants.Items[num].Checked)
			{
				num2++;
			}
		}
		suppressEvents = false;
		lblPollutants.Text = Localizer2.GetLocalizedString("289") + string.Format(" ({0}):", num2);
	}

	/// <summary>
	/// The gallery is reloaded only if user-added sections (more than 4) existed before Reset. The
	/// controls then get fixed defaults with suppression on. There is no catch, so exceptions reach
	/// the caller after finally runs.
	/// </summary>
	public void ResetInputs()
	{
		try
		{
			int num = GetSettings().sections.Count;
			GetSettings().Reset();
			if (num > 4)
			{
				LoadItems();
			}
			suppressEvents = true;
			lblLocations.Text = string.Format(Localizer2.GetLocalizedString("8452"), 0);
			txtLocations.Text = string.Empty;
			chkRun.Checked = false;
			lblPollutants.Text = Localizer2.GetLocalizedString("289") + " (0):";
			lstPollutants.Items.Clear();
			txtCriticalVelocity.Text = "0";
			chkBed.Checked = false;
			txtBed.Text = "0.97";
			chkBank.Checked = false;
			txtBank.Text = "0.75";
			chkWorkBed.Checked = false;
			txtWorkBed.Text = "0";
			chkWorkBank.Checked = false;
			chkWorkBed.Checked = false;
			ResetResidenceTimeGrid();
		}
		finally
		{
			suppressEvents = false;
			dirty = false;
		}
	}

	/// <summary>
	/// Leaves 4 blank rows above the new-row placeholder.
	/// </summary>
	private void ResetResidenceTimeGrid()
	{
		gridResidenceTime.Rows.Clear();
		gridResidenceTime.Rows.Add(4);
	}

	/// <summary>
	/// The entry value of suppressEvents is saved and restored rather than forced false, so a
	/// nested call from the selection handler leaves suppression on. The index is always
	/// remembered, but the entity kind changes only on user-driven changes.
	/// </summary>
	private void cmbCategory_SelectedIndexChanged(object sender, EventArgs e)
	{
		bool flag = suppressEvents;
		try
		{
			suppressEvents = true;
			if (cmbCategory.SelectedIndex() >= 0 && formMain != null)
			{
				lastCategoryIndex = cmbCategory.SelectedIndex();
				if (!flag && TryGetSelectedEntity(out EntityDeriver entity))
				{
					if (formMain.IsEpanetEngine())
					{
						if (cmbCategory.SelectedIndex() == 0)
						{
							entity.EntityKind = EntityType.Nodes;
						}
						else if (cmbCategory.SelectedIndex() == 1)
						{
							entity.EntityKind = EntityType.Links;
						}
					}
					else if (cmbCategory.SelectedIndex() == 0)
					{
						entity.EntityKind = EntityType.Subcatchments;
					}
					else if (cmbCategory.SelectedIndex() == 1)
					{
						entity.EntityKind = EntityType.Nodes;
					}
					else if (cmbCategory.SelectedIndex() == 2)
					{
						entity.EntityKind = EntityType.Links;
					}
					UpdateEntityCaption(entity);
					SetDirty(true);
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			suppressEvents = flag;
		}
	}

	/// <summary>
	/// Gallery text is updated only when exactly one item is selected. The title is always updated.
	/// </summary>
	private void UpdateEntityCaption(EntityDeriver entity)
	{
		if (lstItems.SelectedItems.Length == 1)
		{
			lstItems.SelectedItems[0].Label.Text = GigaChart.FormatLabel(entity.OriginalLabel, entity.Qualifier);
		}
		lblTitle.Text = GigaChart.FormatLabel(entity.OriginalLabel, entity.Qualifier);
	}

	/// <summary>
	/// After the base disposal, the DeriveSettings object reachable through the bridge is disposed
	/// too.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
		if (GetSettings() != null)
		{
			GetSettings().Dispose();
		}
	}

	/// <summary>
	/// Designer layout. Many positions and all placeholder texts here are later replaced by
	/// InitializePanels, RefreshLabels and Derive_Resize.
	/// </summary>
	private void InitializeComponent()
	{
		lstItems = new Nevron.UI.WinForm.Controls.NGalleryPanel();
		pnlMain = new Nevron.UI.WinForm.Controls.NUIPanel();
		pnlResidenceTime = new System.Windows.Forms.Panel();
		barResidenceTime = new StyledToolbar();
		flagCommand = new Nevron.UI.WinForm.Controls.NCommand();
		gridResidenceTime = new ScrollableDataGridView();
		pnlShearStress = new System.Windows.Forms.Panel();
		chkWorkBank = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblWorkBank = new System.Windows.Forms.Label();
		txtWorkBank = new CaptionTextBox();
		lblWorkBankUnits = new System.Windows.Forms.Label();
		chkWorkBed = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblWorkBed = new System.Windows.Forms.Label();
		txtWorkBed = new CaptionTextBox();
		chkBank = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblBank = new System.Windows.Forms.Label();
		txtBank = new CaptionTextBox();
		chkBed = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblWorkBedUnits = new System.Windows.Forms.Label();
		lblBed = new System.Windows.Forms.Label();
		txtBed = new CaptionTextBox();
		txtLocations = new CaptionTextBox();
		pnlCustom = new System.Windows.Forms.Panel();
		txtDstFn = new CaptionTextBox();
		cmbCategory = new ItemGridControl();
		lblDstFn = new System.Windows.Forms.Label();
		lblCategory = new System.Windows.Forms.Label();
		lblFormula = new System.Windows.Forms.Label();
		lblUnits = new System.Windows.Forms.Label();
		txtUnits = new CaptionTextBox();
		txtFormula = new CaptionTextBox();
		pnlCriticalVelocity = new System.Windows.Forms.Panel();
		lblVelocityUnits = new System.Windows.Forms.Label();
		lblCriticalVelocity = new System.Windows.Forms.Label();
		txtCriticalVelocity = new CaptionTextBox();
		chkRun = new Nevron.UI.WinForm.Controls.NCheckBox();
		pnlPollutant = new System.Windows.Forms.Panel();
		lstPollutants = new ThemedListBox();
		lblPollutants = new System.Windows.Forms.Label();
		barLocations = new StyledToolbar();
		editShapeCommand = new Nevron.UI.WinForm.Controls.NCommand();
		lblLocations = new System.Windows.Forms.Label();
		header = new Nevron.UI.WinForm.Controls.NDecorator();
		lblTitle = new System.Windows.Forms.Label();
		picTitle = new System.Windows.Forms.PictureBox();
		btnCreate = new Nevron.UI.WinForm.Controls.NButton();
		btnDel = new Nevron.UI.WinForm.Controls.NButton();
		btnAdd = new Nevron.UI.WinForm.Controls.NButton();
		((System.ComponentModel.ISupportInitialize)(lstItems)).BeginInit();
		pnlMain.SuspendLayout();
		pnlResidenceTime.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(gridResidenceTime)).BeginInit();
		pnlShearStress.SuspendLayout();
		pnlCustom.SuspendLayout();
		pnlCriticalVelocity.SuspendLayout();
		pnlPollutant.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(header)).BeginInit();
		header.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(picTitle)).BeginInit();
		SuspendLayout();
		// lstItems
		lstItems.Location = new System.Drawing.Point(3, 3);
		lstItems.Name = "lstItems";
		lstItems.ShadowInfo.Draw = false;
		lstItems.Size = new System.Drawing.Size(259, 355);
		lstItems.TabIndex = 1;
		lstItems.Text = "nGalleryPanel1";
		// pnlMain
		pnlMain.Controls.Add(pnlResidenceTime);
		pnlMain.Controls.Add(pnlShearStress);
		pnlMain.Controls.Add(txtLocations);
		pnlMain.Controls.Add(pnlCustom);
		pnlMain.Controls.Add(pnlCriticalVelocity);
		pnlMain.Controls.Add(chkRun);
		pnlMain.Controls.Add(pnlPollutant);
		pnlMain.Controls.Add(barLocations);
		pnlMain.Controls.Add(lblLocations);
		pnlMain.Controls.Add(header);
		pnlMain.Location = new System.Drawing.Point(268, 3);
		pnlMain.Name = "pnlMain";
		pnlMain.Size = new System.Drawing.Size(1209, 506);
		pnlMain.TabIndex = 49;
		pnlMain.UseCustomScrollBars = true;
		// pnlResidenceTime
		pnlResidenceTime.Controls.Add(barResidenceTime);
		pnlResidenceTime.Controls.Add(gridResidenceTime);
		pnlResidenceTime.Location = new System.Drawing.Point(608, 328);
		pnlResidenceTime.Name = "pnlResidenceTime";
		pnlResidenceTime.Size = new System.Drawing.Size(528, 156);
		pnlResidenceTime.TabIndex = 17;
		// barResidenceTime
		barResidenceTime.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
			flagCommand});
		barResidenceTime.HasGripper = false;
		barResidenceTime.Location = new System.Drawing.Point(482, 7);
		barResidenceTime.Name = "barResidenceTime";
		barResidenceTime.Size = new System.Drawing.Size(26, 26);
		barResidenceTime.Tag = "";
		// flagCommand
		flagCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		// gridResidenceTime
		gridResidenceTime.Location = new System.Drawing.Point(0, 32);
		gridResidenceTime.Name = "gridResidenceTime";
		gridResidenceTime.Size = new System.Drawing.Size(461, 104);
		gridResidenceTime.TabIndex = 4;
		// pnlShearStress
		pnlShearStress.Controls.Add(chkWorkBank);
		pnlShearStress.Controls.Add(lblWorkBank);
		pnlShearStress.Controls.Add(txtWorkBank);
		pnlShearStress.Controls.Add(lblWorkBankUnits);
		pnlShearStress.Controls.Add(chkWorkBed);
		pnlShearStress.Controls.Add(lblWorkBed);
		pnlShearStress.Controls.Add(txtWorkBed);
		pnlShearStress.Controls.Add(chkBank);
		pnlShearStress.Controls.Add(lblBank);
		pnlShearStress.Controls.Add(txtBank);
		pnlShearStress.Controls.Add(chkBed);
		pnlShearStress.Controls.Add(lblWorkBedUnits);
		pnlShearStress.Controls.Add(lblBed);
		pnlShearStress.Controls.Add(txtBed);
		pnlShearStress.Location = new System.Drawing.Point(326, 209);
		pnlShearStress.Name = "pnlShearStress";
		pnlShearStress.Size = new System.Drawing.Size(580, 108);
		pnlShearStress.TabIndex = 3;
		// chkWorkBank
		chkWorkBank.ButtonProperties.BorderOffset = 2;
		chkWorkBank.Location = new System.Drawing.Point(243, 61);
		chkWorkBank.Name = "chkWorkBank";
		chkWorkBank.Size = new System.Drawing.Size(184, 18);
		chkWorkBank.TabIndex = 11;
		chkWorkBank.Text = "nCheckBox1";
		// lblWorkBank
		lblWorkBank.AutoSize = true;
		lblWorkBank.BackColor = System.Drawing.Color.Transparent;
		lblWorkBank.Location = new System.Drawing.Point(283, 82);
		lblWorkBank.Name = "lblWorkBank";
		lblWorkBank.Size = new System.Drawing.Size(52, 13);
		lblWorkBank.TabIndex = 57;
		lblWorkBank.Text = "locations:";
		// txtWorkBank
		txtWorkBank.Caption = null;
		txtWorkBank.SetPasteFilterEnabled(false);
		txtWorkBank.Location = new System.Drawing.Point(374, 80);
		txtWorkBank.Name = "txtWorkBank";
		txtWorkBank.Size = new System.Drawing.Size(48, 18);
		txtWorkBank.TabIndex = 12;
		// lblWorkBankUnits
		lblWorkBankUnits.AutoSize = true;
		lblWorkBankUnits.BackColor = System.Drawing.Color.Transparent;
		lblWorkBankUnits.Location = new System.Drawing.Point(428, 82);
		lblWorkBankUnits.Name = "lblWorkBankUnits";
		lblWorkBankUnits.Size = new System.Drawing.Size(20, 13);
		lblWorkBankUnits.TabIndex = 56;
		lblWorkBankUnits.Text = "Pa";
		// chkWorkBed
		chkWorkBed.ButtonProperties.BorderOffset = 2;
		chkWorkBed.Location = new System.Drawing.Point(1, 61);
		chkWorkBed.Name = "chkWorkBed";
		chkWorkBed.Size = new System.Drawing.Size(184, 18);
		chkWorkBed.TabIndex = 7;
		chkWorkBed.Text = "nCheckBox1";
		// lblWorkBed
		lblWorkBed.AutoSize = true;
		lblWorkBed.BackColor = System.Drawing.Color.Transparent;
		lblWorkBed.Location = new System.Drawing.Point(41, 82);
		lblWorkBed.Name = "lblWorkBed";
		lblWorkBed.Size = new System.Drawing.Size(52, 13);
		lblWorkBed.TabIndex = 53;
		lblWorkBed.Text = "locations:";
		// txtWorkBed
		txtWorkBed.Caption = null;
		txtWorkBed.SetPasteFilterEnabled(false);
		txtWorkBed.Location = new System.Drawing.Point(134, 80);
		txtWorkBed.Name = "txtWorkBed";
		txtWorkBed.Size = new System.Drawing.Size(48, 18);
		txtWorkBed.TabIndex = 8;
		// chkBank
		chkBank.ButtonProperties.BorderOffset = 2;
		chkBank.Location = new System.Drawing.Point(243, 2);
		chkBank.Name = "chkBank";
		chkBank.Size = new System.Drawing.Size(184, 18);
		chkBank.TabIndex = 9;
		chkBank.Text = "nCheckBox1";
		// lblBank
		lblBank.AutoSize = true;
		lblBank.BackColor = System.Drawing.Color.Transparent;
		lblBank.Location = new System.Drawing.Point(283, 23);
		lblBank.Name = "lblBank";
		lblBank.Size = new System.Drawing.Size(52, 13);
		lblBank.TabIndex = 50;
		lblBank.Text = "locations:";
		// txtBank
		txtBank.Caption = null;
		txtBank.SetPasteFilterEnabled(false);
		txtBank.Location = new System.Drawing.Point(374, 21);
		txtBank.Name = "txtBank";
		txtBank.Size = new System.Drawing.Size(48, 18);
		txtBank.TabIndex = 10;
		// chkBed
		chkBed.ButtonProperties.BorderOffset = 2;
		chkBed.Location = new System.Drawing.Point(1, 2);
		chkBed.Name = "chkBed";
		chkBed.Size = new System.Drawing.Size(184, 18);
		chkBed.TabIndex = 5;
		chkBed.Text = "nCheckBox1";
		// lblWorkBedUnits
		lblWorkBedUnits.AutoSize = true;
		lblWorkBedUnits.BackColor = System.Drawing.Color.Transparent;
		lblWorkBedUnits.Location = new System.Drawing.Point(188, 82);
		lblWorkBedUnits.Name = "lblWorkBedUnits";
		lblWorkBedUnits.Size = new System.Drawing.Size(20, 13);
		lblWorkBedUnits.TabIndex = 17;
		lblWorkBedUnits.Text = "Pa";
		// lblBed
		lblBed.AutoSize = true;
		lblBed.BackColor = System.Drawing.Color.Transparent;
		lblBed.Location = new System.Drawing.Point(41, 23);
		lblBed.Name = "lblBed";
		lblBed.Size = new System.Drawing.Size(52, 13);
		lblBed.TabIndex = 16;
		lblBed.Text = "locations:";
		// txtBed
		txtBed.Caption = null;
		txtBed.SetPasteFilterEnabled(false);
		txtBed.Location = new System.Drawing.Point(132, 21);
		txtBed.Name = "txtBed";
		txtBed.Size = new System.Drawing.Size(48, 18);
		txtBed.TabIndex = 6;
		// txtLocations
		txtLocations.Caption = null;
		txtLocations.SetPasteFilterEnabled(false);
		txtLocations.Location = new System.Drawing.Point(53, 65);
		txtLocations.Multiline = true;
		txtLocations.Name = "txtLocations";
		txtLocations.Size = new System.Drawing.Size(388, 46);
		txtLocations.TabIndex = 2;
		// pnlCustom
		pnlCustom.Controls.Add(txtDstFn);
		pnlCustom.Controls.Add(cmbCategory);
		pnlCustom.Controls.Add(lblDstFn);
		pnlCustom.Controls.Add(lblCategory);
		pnlCustom.Controls.Add(lblFormula);
		pnlCustom.Controls.Add(lblUnits);
		pnlCustom.Controls.Add(txtUnits);
		pnlCustom.Controls.Add(txtFormula);
		pnlCustom.Location = new System.Drawing.Point(26, 345);
		pnlCustom.Name = "pnlCustom";
		pnlCustom.Size = new System.Drawing.Size(524, 108);
		pnlCustom.TabIndex = 3;
		// txtDstFn
		txtDstFn.Caption = null;
		txtDstFn.SetPasteFilterEnabled(false);
		txtDstFn.Location = new System.Drawing.Point(98, 29);
		txtDstFn.Name = "txtDstFn";
		txtDstFn.Size = new System.Drawing.Size(180, 18);
		txtDstFn.TabIndex = 8;
		// cmbCategory
		cmbCategory.IsHighlighted(false);
		cmbCategory.HighlightColor(System.Drawing.Color.White);
		cmbCategory.Caption(null);
		cmbCategory.PopupWidth(180);
		cmbCategory.IsActive(true);
		cmbCategory.Location = new System.Drawing.Point(98, 1);
		cmbCategory.Name = "cmbCategory";
		cmbCategory.Size = new System.Drawing.Size(180, 21);
		cmbCategory.TabIndex = 6;
		// lblDstFn
		lblDstFn.BackColor = System.Drawing.Color.Transparent;
		lblDstFn.Location = new System.Drawing.Point(0, 30);
		lblDstFn.Name = "lblDstFn";
		lblDstFn.Size = new System.Drawing.Size(88, 13);
		lblDstFn.TabIndex = 58;
		lblDstFn.Text = "locations:";
		lblDstFn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// lblCategory
		lblCategory.BackColor = System.Drawing.Color.Transparent;
		lblCategory.Location = new System.Drawing.Point(0, 3);
		lblCategory.Name = "lblCategory";
		lblCategory.Size = new System.Drawing.Size(88, 13);
		lblCategory.TabIndex = 54;
		lblCategory.Text = "locations:";
		lblCategory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		// lblFormula
		lblFormula.BackColor = System.Drawing.Color.Transparent;
		lblFormula.Location = new System.Drawing.Point(0, 57);
		lblFormula.Name = "lblFormula";
		lblFormula.Size = new System.Drawing.Size(98, 13);
		lblFormula.TabIndex = 53;
		lblFormula.Text = "Conversion factor:";
		// lblUnits
		lblUnits.AutoSize = true;
		lblUnits.BackColor = System.Drawing.Color.Transparent;
		lblUnits.Location = new System.Drawing.Point(284, 30);
		lblUnits.Name = "lblUnits";
		lblUnits.Size = new System.Drawing.Size(52, 13);
		lblUnits.TabIndex = 16;
		lblUnits.Text = "locations:";
		lblUnits.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
		// txtUnits
		txtUnits.Caption = null;
		txtUnits.SetPasteFilterEnabled(false);
		txtUnits.Location = new System.Drawing.Point(341, 29);
		txtUnits.Name = "txtUnits";
		txtUnits.Size = new System.Drawing.Size(118, 18);
		txtUnits.TabIndex = 9;
		// txtFormula
		txtFormula.Caption = null;
		txtFormula.SetPasteFilterEnabled(false);
		txtFormula.Location = new System.Drawing.Point(98, 55);
		txtFormula.Multiline = true;
		txtFormula.Name = "txtFormula";
		txtFormula.Size = new System.Drawing.Size(388, 50);
		txtFormula.TabIndex = 5;
		// pnlCriticalVelocity
		pnlCriticalVelocity.Controls.Add(lblVelocityUnits);
		pnlCriticalVelocity.Controls.Add(lblCriticalVelocity);
		pnlCriticalVelocity.Controls.Add(txtCriticalVelocity);
		pnlCriticalVelocity.Location = new System.Drawing.Point(470, 65);
		pnlCriticalVelocity.Name = "pnlCriticalVelocity";
		pnlCriticalVelocity.Size = new System.Drawing.Size(462, 29);
		pnlCriticalVelocity.TabIndex = 3;
		// lblVelocityUnits
		lblVelocityUnits.AutoSize = true;
		lblVelocityUnits.BackColor = System.Drawing.Color.Transparent;
		lblVelocityUnits.Location = new System.Drawing.Point(195, 8);
		lblVelocityUnits.Name = "lblVelocityUnits";
		lblVelocityUnits.Size = new System.Drawing.Size(52, 13);
		lblVelocityUnits.TabIndex = 17;
		lblVelocityUnits.Text = "locations:";
		// lblCriticalVelocity
		lblCriticalVelocity.AutoSize = true;
		lblCriticalVelocity.BackColor = System.Drawing.Color.Transparent;
		lblCriticalVelocity.Location = new System.Drawing.Point(0, 8);
		lblCriticalVelocity.Name = "lblCriticalVelocity";
		lblCriticalVelocity.Size = new System.Drawing.Size(52, 13);
		lblCriticalVelocity.TabIndex = 16;
		lblCriticalVelocity.Text = "locations:";
		// txtCriticalVelocity
		txtCriticalVelocity.Caption = null;
		txtCriticalVelocity.SetPasteFilterEnabled(false);
		txtCriticalVelocity.Location = new System.Drawing.Point(138, 6);
		txtCriticalVelocity.Name = "txtCriticalVelocity";
		txtCriticalVelocity.Size = new System.Drawing.Size(48, 18);
		txtCriticalVelocity.TabIndex = 4;
		// chkRun
		chkRun.ButtonProperties.BorderOffset = 2;
		chkRun.Location = new System.Drawing.Point(51, 259);
		chkRun.Name = "chkRun";
		chkRun.Size = new System.Drawing.Size(184, 18);
		chkRun.TabIndex = 15;
		chkRun.Text = "nCheckBox1";
		// pnlPollutant
		pnlPollutant.Controls.Add(lstPollutants);
		pnlPollutant.Controls.Add(lblPollutants);
		pnlPollutant.Location = new System.Drawing.Point(26, 137);
		pnlPollutant.Name = "pnlPollutant";
		pnlPollutant.Size = new System.Drawing.Size(510, 66);
		pnlPollutant.TabIndex = 3;
		// lstPollutants
		lstPollutants.CheckBoxDataMember = "";
		lstPollutants.Location = new System.Drawing.Point(3, 17);
		lstPollutants.Name = "lstPollutants";
		lstPollutants.Size = new System.Drawing.Size(463, 24);
		lstPollutants.TabIndex = 4;
		// lblPollutants
		lblPollutants.AutoSize = true;
		lblPollutants.BackColor = System.Drawing.Color.Transparent;
		lblPollutants.Location = new System.Drawing.Point(0, 1);
		lblPollutants.Name = "lblPollutants";
		lblPollutants.Size = new System.Drawing.Size(52, 13);
		lblPollutants.TabIndex = 16;
		lblPollutants.Text = "locations:";
		// barLocations
		barLocations.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
			editShapeCommand});
		barLocations.HasGripper = false;
		barLocations.Location = new System.Drawing.Point(362, 42);
		barLocations.Name = "barLocations";
		barLocations.Size = new System.Drawing.Size(62, 26);
		barLocations.Text = "nToolbar1";
		// editShapeCommand
		editShapeCommand.Properties.ShowArrowStyle = Nevron.UI.WinForm.Controls.ShowArrowStyle.OneDropDown;
		editShapeCommand.Properties.Style = Nevron.UI.WinForm.Controls.CommandStyle.Text;
		editShapeCommand.Properties.Text = "Select";
		// lblLocations
		lblLocations.AutoSize = true;
		lblLocations.BackColor = System.Drawing.Color.Transparent;
		lblLocations.Location = new System.Drawing.Point(50, 49);
		lblLocations.Name = "lblLocations";
		lblLocations.Size = new System.Drawing.Size(52, 13);
		lblLocations.TabIndex = 15;
		lblLocations.Text = "locations:";
		// header
		header.Controls.Add(lblTitle);
		header.Controls.Add(picTitle);
		header.Controls.Add(btnCreate);
		header.Dock = System.Windows.Forms.DockStyle.Top;
		header.FillInfo.Draw = false;
		header.Location = new System.Drawing.Point(0, 0);
		header.Name = "header";
		header.Size = new System.Drawing.Size(1207, 42);
		header.StrokeInfo.Draw = false;
		header.TabIndex = 49;
		header.Text = "nDecorator16";
		// lblTitle
		lblTitle.AutoSize = true;
		lblTitle.BackColor = System.Drawing.Color.Transparent;
		lblTitle.Location = new System.Drawing.Point(50, 16);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new System.Drawing.Size(65, 13);
		lblTitle.TabIndex = 42;
		lblTitle.Text = "place holder";
		// picTitle
		picTitle.Location = new System.Drawing.Point(12, 9);
		picTitle.Name = "picTitle";
		picTitle.Size = new System.Drawing.Size(32, 32);
		picTitle.TabIndex = 44;
		picTitle.TabStop = false;
		// btnCreate
		btnCreate.Location = new System.Drawing.Point(514, 12);
		btnCreate.Name = "btnCreate";
		btnCreate.Size = new System.Drawing.Size(75, 21);
		btnCreate.TabIndex = 18;
		btnCreate.Text = "Create";
		btnCreate.UseVisualStyleBackColor = false;
		// btnDel
		btnDel.Location = new System.Drawing.Point(135, 364);
		btnDel.Name = "btnDel";
		btnDel.Size = new System.Drawing.Size(127, 23);
		btnDel.TabIndex = 51;
		btnDel.Text = "&Del";
		// btnAdd
		btnAdd.Location = new System.Drawing.Point(3, 364);
		btnAdd.Name = "btnAdd";
		btnAdd.Size = new System.Drawing.Size(126, 23);
		btnAdd.TabIndex = 50;
		btnAdd.Text = "&Add";
		// Derive
		AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(btnDel);
		Controls.Add(btnAdd);
		Controls.Add(pnlMain);
		Controls.Add(lstItems);
		Name = "Derive";
		Size = new System.Drawing.Size(1459, 548);
		((System.ComponentModel.ISupportInitialize)(lstItems)).EndInit();
		pnlMain.ResumeLayout(false);
		pnlMain.PerformLayout();
		pnlResidenceTime.ResumeLayout(false);
		pnlResidenceTime.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(gridResidenceTime)).EndInit();
		pnlShearStress.ResumeLayout(false);
		pnlShearStress.PerformLayout();
		pnlCustom.ResumeLayout(false);
		pnlCustom.PerformLayout();
		pnlCriticalVelocity.ResumeLayout(false);
		pnlCriticalVelocity.PerformLayout();
		pnlPollutant.ResumeLayout(false);
		pnlPollutant.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(header)).EndInit();
		header.ResumeLayout(false);
		header.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(picTitle)).EndInit();
		ResumeLayout(false);
	}
}
