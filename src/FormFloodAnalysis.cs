/*
 * Dialog that configures flood inundation analysis. The user picks a DEM grid, a transect line
 * layer, a flood grid, an inundation polygon layer and an asset layer. Each choice comes from a
 * combo filled with the main viewer's layers, and each has toolbar commands that load a layer from
 * file or create a new one. On load, LoadSettings fills the lists and preselects the names stored
 * in the main form's transect manager, the shared state that every method reaches through
 * formMain. The analysis check box enables or disables the whole dialog, and UpdateButtons decides
 * whether OK is available. OK validates fields and layers, then ApplySettings writes the
 * selections back and picks how much to refresh.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Dialogs;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Derives from HelpAwareForm and overrides its setText and attachEventHandlers hooks, which the
/// constructor calls itself after InitializeComponent.
/// </summary>
public class FormFloodAnalysis : HelpAwareForm
{
	private FormMain formMain;

	/// <summary>
	/// Internal so it can be set before the form loads; it is read once in Load, after
	/// LoadSettings, where true forces the analysis check box on.
	/// </summary>
	internal bool autoEnableAnalysis;

	/// <summary>
	/// Class count passed to ApplyFloodRenderer when a grid is exported from this dialog.
	/// </summary>
	internal const int DefaultClassCount = 20;

	/// <summary>
	/// Created in Load and added as the drop-down item of panUpCommand; its click opens the asset
	/// conduit dialog for the selected asset layer.
	/// </summary>
	private NCommand optionsPopupCommand;

	/// <summary>
	/// The three page commands are remove buttons added in code, not by the designer, to the grid,
	/// asset and inundation toolbars; each one clears its combo's selection.
	/// </summary>
	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private NCommand pageCommandThree;

	private IContainer components;

	private NCheckBox chkFloodAnalysis;

	private ItemGridControl cmbFVA;

	private Label label17;

	private ItemGridControl cmbFlood;

	private Label lblPolygon;

	private ItemGridControl cmbTransect;

	private Label lblTransect;

	private NButton btnCancel;

	private NButton btnOK;

	private StyledToolbar barTransect;

	private NCommand editShapeCommand;

	private NCommand flagCommand;

	private StyledToolbar barInundation;

	private NCommand zoomInCommand;

	private NCommand zoomOutCommand;

	private StyledToolbar barFVA;

	private NCommand fitCommand;

	private NCommand clearSelectionCommand;

	private NCheckBox chkCrossPoint;

	private NCheckBox chkFAVProp;

	private StyledToolbar barGrid;

	private NCommand selectAllCommand;

	private NCommand panLeftCommand;

	private ItemGridControl cmbGrid;

	private Label lblGrid;

	private StyledToolbar barDEM;

	private NCommand panRightCommand;

	private ItemGridControl cmbDEM;

	private Label lblDEM;

	private StyledToolbar barFVAProp;

	private NCommand panUpCommand;

	/// <summary>
	/// The order matters: InitializeComponent must create the toolbars before the remove commands
	/// are added to them, and those commands must exist before setText assigns their text.
	/// attachEventHandlers seeds check box values before subscribing, so construction raises no
	/// CheckedChanged. ArrangeControls in Load moves these aligned toolbars again later.
	/// </summary>
	public FormFloodAnalysis(FormMain owner)
	{
		HelpTopic = 128;
		base.Owner = owner;
		formMain = owner;
		InitializeComponent();
		AddGridRemoveCommand();
		AddFvaRemoveCommand();
		AddFloodRemoveCommand();
		FormMain.ApplyFormStyle(this);
		setText();
		attachEventHandlers();
		LayoutHelpers.AlignRightOf(barDEM, cmbDEM);
		LayoutHelpers.AlignRightOf(barInundation, cmbFlood);
		LayoutHelpers.AlignRightOf(barTransect, cmbTransect);
		LayoutHelpers.AlignRightOf(barFVA, cmbFVA);
		LayoutHelpers.AlignRightOf(barGrid, cmbGrid);
	}

	private void AddFloodRemoveCommand()
	{
		pageCommandThree = new NCommand();
		// Added after the designer's commands, so the remove button is the last one on the
		// toolbar.
		pageCommandThree.Properties.ImageInfo.Image = Resources._16_remove;
		pageCommandThree.Click += pageCommandThree_Click;
		barInundation.Commands.Add(pageCommandThree);
	}

	private void pageCommandThree_Click(object sender, CommandEventArgs e)
	{
		// Index -1 clears the selection; ApplySettings later stores cmbFlood.Text as the flood
		// layer name.
		cmbFlood.SelectedIndex(-1);
	}

	private void AddGridRemoveCommand()
	{
		pageCommandOne = new NCommand();
		pageCommandOne.Properties.ImageInfo.Image = Resources._16_remove;
		pageCommandOne.Click += pageCommandOne_Click;
		barGrid.Commands.Add(pageCommandOne);
	}

	private void AddFvaRemoveCommand()
	{
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.ImageInfo.Image = Resources._16_remove;
		pageCommandTwo.Click += pageCommandTwo_Click;
		barFVA.Commands.Add(pageCommandTwo);
	}

	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		cmbFVA.SelectedIndex(-1);
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		cmbGrid.SelectedIndex(-1);
	}

	/// <summary>
	/// Several commands reuse another command's caption instead of their own lookup: the open
	/// buttons copy panRightCommand, the new-layer buttons copy flagCommand and the remove buttons
	/// copy pageCommandOne. Each source must be set before the lines that copy it.
	/// </summary>
	protected override void setText()
	{
		chkFloodAnalysis.Text = Localizer2.GetLocalizedString("208");
		label17.Text = Localizer2.GetLocalizedString("209");
		lblPolygon.Text = Localizer2.GetLocalizedString("210");
		lblTransect.Text = Localizer2.GetLocalizedString("6648");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		chkCrossPoint.Text = Localizer2.GetLocalizedString("212");
		base.Text = Localizer2.GetLocalizedString("213");
		chkFAVProp.Text = Localizer2.GetLocalizedString("3614");
		lblDEM.Text = Localizer2.GetLocalizedString("6646");
		panRightCommand.Properties.Text = Localizer2.GetLocalizedString("218");
		panRightCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1748");
		editShapeCommand.Properties.Text = panRightCommand.Properties.Text;
		editShapeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("219");
		flagCommand.Properties.Text = Localizer2.GetLocalizedString("220");
		flagCommand.Properties.TooltipText = Localizer2.GetLocalizedString("221");
		zoomInCommand.Properties.Text = panRightCommand.Properties.Text;
		zoomInCommand.Properties.TooltipText = Localizer2.GetLocalizedString("222");
		zoomOutCommand.Properties.Text = flagCommand.Properties.Text;
		zoomOutCommand.Properties.TooltipText = Localizer2.GetLocalizedString("223");
		fitCommand.Properties.Text = panRightCommand.Properties.Text;
		fitCommand.Properties.TooltipText = Localizer2.GetLocalizedString("224");
		clearSelectionCommand.Properties.Text = flagCommand.Properties.Text;
		clearSelectionCommand.Properties.TooltipText = Localizer2.GetLocalizedString("225");
		// GetGridFileFilter builds the grid dialogs' filter description from this label's text.
		lblGrid.Text = Localizer2.GetLocalizedString("9919") + AppConstants.ColonSeparator();
		selectAllCommand.Properties.Text = panRightCommand.Properties.Text;
		selectAllCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9920");
		panLeftCommand.Properties.Text = flagCommand.Properties.Text;
		panLeftCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9921");
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("1731");
		pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("9922");
		pageCommandTwo.Properties.Text = pageCommandOne.Properties.Text;
		pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("9923");
		pageCommandThree.Properties.Text = pageCommandOne.Properties.Text;
		pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("9924");
	}

	/// <summary>
	/// Checked values are assigned before the CheckedChanged subscription, so these initial
	/// assignments call no handler. chkCrossPoint gets no handler and is read only in
	/// ApplySettings.
	/// </summary>
	protected override void attachEventHandlers()
	{
		chkFloodAnalysis.Checked = formMain.GetTransectManager().Enabled;
		chkFloodAnalysis.CheckedChanged += chkFloodAnalysis_CheckedChanged;
		chkCrossPoint.Checked = formMain.GetTransectManager().UseCrossPt;
		editShapeCommand.Click += editShapeCommand_Click;
		flagCommand.Click += flagCommand_Click;
		zoomInCommand.Click += zoomInCommand_Click;
		zoomOutCommand.Click += zoomOutCommand_Click;
		fitCommand.Click += fitCommand_Click;
		clearSelectionCommand.Click += clearSelectionCommand_Click;
		selectAllCommand.Click += selectAllCommand_Click;
		panLeftCommand.Click += panLeftCommand_Click;
		panRightCommand.Click += panRightCommand_Click;
	}

	/// <summary>
	/// Browses for a DEM through FormFloodTransect.BrowseDemLayer; on success the returned name is
	/// appended to the DEM combo and selected.
	/// </summary>
	private void panRightCommand_Click(object sender, CommandEventArgs e)
	{
		if (FormFloodTransect.BrowseDemLayer(out var demLayerName))
		{
			cmbDEM.items.AddItem(demLayerName);
			cmbDEM.SelectedIndex(cmbDEM.items.GetCount() - 1);
		}
	}

	/// <summary>
	/// Produces a file-dialog filter in "description|pattern" form, limited to .flt files. Both the
	/// grid save prompt and the grid open prompt use it.
	/// </summary>
	private string GetGridFileFilter()
	{
		return AppHelpers.StripUnitSuffix(lblGrid.Text) + " (*.flt)|*.flt";
	}

	/// <summary>
	/// LoadSettings fills and preselects the combos before the SelectedIndexChanged handlers are
	/// attached, so UpdateButtons runs once explicitly afterwards rather than once per
	/// preselection. The DEM and grid combos get no handler because UpdateButtons does not read
	/// them.
	/// </summary>
	private void FormFloodAnalysis_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		panUpCommand.Properties.ImageInfo.Image = Resources._16_options;
		panUpCommand.Properties.Text = Localizer2.GetLocalizedString("215");
		panUpCommand.Properties.TooltipText = Localizer2.GetLocalizedString("216");
		panUpCommand.Properties.ShowArrowStyle = ShowArrowStyle.Always;
		panUpCommand.Properties.DropDownBehavior = DropDownBehavior.Open;
		// Toolbars are left out of the tab order, so Tab moves only between the combos, check
		// boxes and buttons.
		barDEM.TabStop = false;
		barTransect.TabStop = false;
		barGrid.TabStop = false;
		barInundation.TabStop = false;
		barFVA.TabStop = false;
		barFVAProp.TabStop = false;
		LoadSettings();
		// LoadSettings has already applied the stored enabled state; setting Checked here raises
		// CheckedChanged again only when the stored state was off.
		if (autoEnableAnalysis)
		{
			chkFloodAnalysis.Checked = true;
		}
		cmbFlood.SelectedIndexChanged(LayerCombo_SelectedIndexChanged);
		cmbFVA.SelectedIndexChanged(LayerCombo_SelectedIndexChanged);
		cmbTransect.SelectedIndexChanged(LayerCombo_SelectedIndexChanged);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		UpdateButtons();
		// The options item gets its text here, not in setText, because it is created only at load
		// time.
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("217");
		panUpCommand.Commands.Add(optionsPopupCommand);
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		// Runs last, after ResizeCheckAndRadioButtons, so the check box bounds it measures are
		// already final.
		ArrangeControls();
	}

	/// <summary>
	/// Shifts the combo and toolbar columns right when the widest label would overlap them, then
	/// sizes the form to the content. Example with designer values: if the widest label's right
	/// edge is 210, offset is 210 - 193 = 17. The combos then move to 210, the check boxes to 208
	/// and the toolbars to 17 + 411 = 428. barFVAProp ends 2 pixels past cmbFVA's right edge.
	/// </summary>
	private void ArrangeControls()
	{
		int offset = AppHelpers.GetMaxRightEdge(new Control[] { lblDEM, lblTransect, lblPolygon, lblGrid }) - cmbDEM.Location.X;
		if (offset > 0)
		{
			int x = offset + cmbFlood.Location.X;
			cmbDEM.Location = new Point(x, cmbDEM.Location.Y);
			cmbFlood.Location = new Point(x, cmbFlood.Location.Y);
			cmbFVA.Location = new Point(x, cmbFVA.Location.Y);
			cmbTransect.Location = new Point(x, cmbTransect.Location.Y);
			cmbGrid.Location = new Point(x, cmbGrid.Location.Y);
			x -= 2;
			chkCrossPoint.Location = new Point(x, chkCrossPoint.Location.Y);
			chkFAVProp.Location = new Point(x, chkFAVProp.Location.Y);
			x = offset + barTransect.Location.X;
			barDEM.Location = new Point(x, barDEM.Location.Y);
			barTransect.Location = new Point(x, barTransect.Location.Y);
			barInundation.Location = new Point(x, barInundation.Location.Y);
			barFVA.Location = new Point(x, barFVA.Location.Y);
			barGrid.Location = new Point(x, barGrid.Location.Y);
			barFVAProp.Location = new Point(cmbFVA.Bounds.Right - barFVAProp.Width + 2, barFVAProp.Location.Y);
		}
		// Keeps barFVAProp at least 12 pixels right of chkFAVProp. With designer sizes, 191 + 222
		// + 12 = 425, which exceeds 389, so the bar moves to 425.
		offset = chkFAVProp.Bounds.Right + 12;
		if (offset > barFVAProp.Location.X)
		{
			barFVAProp.Location = new Point(offset, barFVAProp.Location.Y);
		}
		// The right margin mirrors the left one, chkFloodAnalysis's X of 44. With designer values,
		// barFVA ends at 411 + 48 = 459, so the client width becomes 503. Cancel is then
		// right-aligned inside FormMargin, and OK sits ControlGap to its left. Only the width
		// changes.
		offset = barFVA.Bounds.Right + chkFloodAnalysis.Location.X;
		ClientSize = new Size(offset, ClientSize.Height);
		offset = offset - btnCancel.Width - LayoutHelpers.FormMargin;
		btnCancel.Location = new Point(offset, btnOK.Location.Y);
		offset = offset - btnOK.Width - LayoutHelpers.ControlGap;
		btnOK.Location = new Point(offset, btnOK.Location.Y);
	}

	/// <summary>
	/// Opens the asset conduit dialog for the layer named in cmbFVA. It first requires a non-empty
	/// name that the transect manager resolves to a vector layer, then requires EnsureDemFields to
	/// succeed. The message is formatted up front because both failure branches show it.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		string str = string.Format(TransectManager2.InvalidFvaLayerMessage(), cmbFVA.Text);
		try
		{
			if (string.IsNullOrEmpty(cmbFVA.Text))
			{
				FormMessage.ShowTextWithIcon(str, MessageBoxIcon.Hand);
				cmbFVA.Focus();
				return;
			}
			if (!formMain.GetTransectManager().TryGetVectorLayer(cmbFVA.Text, out var layer))
			{
				FormMessage.ShowTextWithIcon(str, MessageBoxIcon.Hand);
				cmbFVA.Focus();
			}
			else
			{
				if (!formMain.GetTransectManager().EnsureDemFields(cmbFVA.Text, true))
				{
					return;
				}
				// The form is hidden while the modal dialog runs. The finally block shows it again
				// and reactivates the main form on every path, including the early returns and
				// caught exceptions.
				Visible = false;
				formMain.Activate();
				formMain.SetCurrentLayer(layer);
				FormSetFVAConduit formSetFVAConduit = new FormSetFVAConduit(formMain, layer);
				try
				{
					formSetFVAConduit.ShowDialog();
				}
				finally
				{
					formSetFVAConduit.Dispose();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			Visible = true;
			formMain.Activate();
		}
	}

	private void LayerCombo_SelectedIndexChanged(object sender, EventArgs e)
	{
		UpdateButtons();
	}

	/// <summary>
	/// Each combo preselects the first item whose text matches the manager's stored name through
	/// EqualsIgnoreCaseTrimmed. With no match, that combo stays unselected. An exception is shown
	/// in a dialog and leaves whatever selections were already made.
	/// </summary>
	private void LoadSettings()
	{
		try
		{
			FillLayerLists();
			int index;
			for (index = 0; index < cmbDEM.items.GetCount(); index++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbDEM.items.GetItem(index).GetText(), formMain.GetTransectManager().DemLayerName))
				{
					cmbDEM.SelectedIndex(index);
					break;
				}
			}
			for (index = 0; index < cmbTransect.items.GetCount(); index++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbTransect.items.GetItem(index).GetText(), formMain.GetTransectManager().TransectLayerName))
				{
					cmbTransect.SelectedIndex(index);
					break;
				}
			}
			for (index = 0; index < cmbFlood.items.GetCount(); index++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbFlood.items.GetItem(index).GetText(), formMain.GetTransectManager().FloodLayerName))
				{
					cmbFlood.SelectedIndex(index);
					break;
				}
			}
			for (index = 0; index < cmbGrid.items.GetCount(); index++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbGrid.items.GetItem(index).GetText(), formMain.GetTransectManager().GridLayerName))
				{
					cmbGrid.SelectedIndex(index);
					break;
				}
			}
			for (index = 0; index < cmbFVA.items.GetCount(); index++)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbFVA.items.GetItem(index).GetText(), formMain.GetTransectManager().FvaLayerName))
				{
					cmbFVA.SelectedIndex(index);
					break;
				}
			}
			chkFAVProp.Checked = formMain.GetTransectManager().OverrideFva;
			// Called directly because Checked was assigned before the handler was attached, so the
			// enable state for the stored setting has not yet been applied.
			chkFloodAnalysis_CheckedChanged(null, null);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Routes each viewer layer to the combos it can serve. Grid layers go to DEM, and FLT grids
	/// also go to the flood grid list. Vector layers with a known name or an empty path are
	/// skipped. Arcs become transects and points become assets, while polygons serve as both
	/// inundation and asset layers. Other shape types are ignored. Items are appended without
	/// clearing, so this relies on its single call from LoadSettings.
	/// </summary>
	private void FillLayerLists()
	{
		for (int i = 0; i < formMain.GisViewer.Items.Count; i++)
		{
			TGIS_Layer layer = formMain.GisViewer.Items.get_Items(i);
			if (!(layer is TGIS_LayerVector vectorLayer))
			{
				if (TransectManager2.IsGridLayer(layer))
				{
					cmbDEM.items.AddItem(layer.Name);
					if (formMain.GisViewer.Items.get_Items(i) is TGIS_LayerFLT)
					{
						cmbGrid.items.AddItem(layer.Name);
					}
				}
				continue;
			}
			if (formMain.IsKnownLayerName(vectorLayer.Name))
			{
				continue;
			}
			if (string.IsNullOrEmpty(vectorLayer.Path))
			{
				continue;
			}
			if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc)
			{
				cmbTransect.items.AddItem(vectorLayer.Name);
				continue;
			}
			if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Point)
			{
				cmbFVA.items.AddItem(vectorLayer.Name);
				continue;
			}
			if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Polygon)
			{
				cmbFlood.items.AddItem(vectorLayer.Name);
				cmbFVA.items.AddItem(vectorLayer.Name);
			}
		}
	}

	/// <summary>
	/// Sets every top-level control and toolbar command to the check box state. It then re-enables
	/// the check box itself and Cancel, so the user can always switch analysis back on or leave.
	/// Failures are only written to the console.
	/// </summary>
	private void chkFloodAnalysis_CheckedChanged(object sender, EventArgs e)
	{
		try
		{
			foreach (object control in base.Controls)
			{
				((Control)control).Enabled = chkFloodAnalysis.Checked;
			}
			panRightCommand.Enabled = chkFloodAnalysis.Checked;
			editShapeCommand.Enabled = chkFloodAnalysis.Checked;
			flagCommand.Enabled = chkFloodAnalysis.Checked;
			zoomInCommand.Enabled = chkFloodAnalysis.Checked;
			zoomOutCommand.Enabled = (pageCommandThree.Enabled = chkFloodAnalysis.Checked);
			fitCommand.Enabled = chkFloodAnalysis.Checked;
			clearSelectionCommand.Enabled = (pageCommandTwo.Enabled = chkFloodAnalysis.Checked);
			panUpCommand.Enabled = chkFloodAnalysis.Checked;
			selectAllCommand.Enabled = (panLeftCommand.Enabled = (pageCommandOne.Enabled = chkFloodAnalysis.Checked));
			// UpdateButtons, called below, recomputes this and panUpCommand from the asset
			// selection alone, overriding the assignment to panUpCommand above.
			chkFAVProp.Enabled = cmbFVA.SelectedIndex() >= 0;
			chkFloodAnalysis.Enabled = true;
			btnCancel.Enabled = true;
			UpdateButtons();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// The flags compare stored values with the dialog, so they are computed before anything is
	/// written back. analysisChanged means analysis was turned on, or stays on with a new transect
	/// or DEM. layersChanged means the transect or asset name changed. displayChanged means the
	/// enabled state, flood layer, cross-point option or grid changed. Example: with analysis on
	/// and transect T1 switched to T2, both analysisChanged and layersChanged are set,
	/// changedLayers gets T1 and T2, and the full refresh branch runs.
	/// </summary>
	private void ApplySettings()
	{
		bool layersChanged = false;
		bool displayChanged = formMain.GetTransectManager().Enabled != chkFloodAnalysis.Checked;
		bool analysisChanged = false;
		Dictionary<string, int> changedLayers = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		if (!formMain.GetTransectManager().Enabled && chkFloodAnalysis.Checked)
		{
			analysisChanged = true;
		}
		else if (chkFloodAnalysis.Checked && !AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetTransectManager().TransectLayerName, cmbTransect.Text))
		{
			analysisChanged = true;
		}
		else if (chkFloodAnalysis.Checked && !AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetTransectManager().DemLayerName, cmbDEM.Text))
		{
			analysisChanged = true;
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetTransectManager().TransectLayerName, cmbTransect.Text) || !AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetTransectManager().FvaLayerName, cmbFVA.Text))
		{
			layersChanged = true;
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetTransectManager().FloodLayerName, cmbFlood.Text))
		{
			displayChanged = true;
		}
		if (formMain.GetTransectManager().UseCrossPt != chkCrossPoint.Checked)
		{
			displayChanged = true;
		}
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(formMain.GetTransectManager().GridLayerName, cmbGrid.Text))
		{
			displayChanged = true;
		}
		formMain.GetTransectManager().Enabled = chkFloodAnalysis.Checked;
		// Uses plain inequality, unlike the flag checks above, so a case-only difference still
		// rewrites the name. The case-insensitive dictionary then keeps one key for both
		// spellings.
		if (formMain.GetTransectManager().TransectLayerName != cmbTransect.Text)
		{
			if (!string.IsNullOrEmpty(formMain.GetTransectManager().TransectLayerName) && !changedLayers.ContainsKey(formMain.GetTransectManager().TransectLayerName))
			{
				changedLayers.Add(formMain.GetTransectManager().TransectLayerName, 0);
			}
			if (!string.IsNullOrEmpty(cmbTransect.Text) && !changedLayers.ContainsKey(cmbTransect.Text))
			{
				changedLayers.Add(cmbTransect.Text, 0);
			}
			formMain.GetTransectManager().TransectLayerName = cmbTransect.Text;
		}
		// DEM, flood and grid names are written unconditionally; empty text clears them.
		formMain.GetTransectManager().DemLayerName = cmbDEM.Text;
		formMain.GetTransectManager().FloodLayerName = cmbFlood.Text;
		formMain.GetTransectManager().GridLayerName = cmbGrid.Text;
		if (formMain.GetTransectManager().FvaLayerName != cmbFVA.Text)
		{
			if (!string.IsNullOrEmpty(formMain.GetTransectManager().FvaLayerName) && !changedLayers.ContainsKey(formMain.GetTransectManager().FvaLayerName))
			{
				changedLayers.Add(formMain.GetTransectManager().FvaLayerName, 0);
			}
			if (!string.IsNullOrEmpty(cmbFVA.Text) && !changedLayers.ContainsKey(cmbFVA.Text))
			{
				changedLayers.Add(cmbFVA.Text, 0);
			}
			formMain.GetTransectManager().FvaLayerName = cmbFVA.Text;
		}
		formMain.GetTransectManager().UseCrossPt = chkCrossPoint.Checked;
		// The override is stored as true only when an asset layer is selected, which enables the
		// box, and the box is checked.
		formMain.GetTransectManager().OverrideFva = chkFAVProp.Enabled && chkFAVProp.Checked;
		// Transects are exported on every apply while analysis is enabled, before field
		// configuration and refresh.
		if (formMain.GetTransectManager().Enabled)
		{
			formMain.GetTransectManager().ExportTransects();
		}
		// Old and new transect and asset layers, minus empty names, each get LayerFieldConfig
		// attached once.
		foreach (string key in changedLayers.Keys)
		{
			LayerFieldConfig.AttachToLayer(key);
		}
		// Only the most extensive applicable refresh runs, checked in this order: full analysis,
		// then the layer set, then display only.
		if (analysisChanged)
		{
			formMain.GetTransectManager().ApplyTransectResults();
			formMain.GetTransectManager().ShowSelectedTransect();
			formMain.RefreshAllLayerStates();
			formMain.GetTransectManager().RefreshAll();
		}
		else if (layersChanged)
		{
			formMain.GetTransectManager().RefreshAll();
		}
		else if (displayChanged)
		{
			formMain.GetTransectManager().RefreshTransectLayers(false);
		}
		if (layersChanged || displayChanged)
		{
			formMain.projectFile.RequestRefresh();
			formMain.RefreshAttributesAsync();
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// The checks run in order, and the first failure focuses the matching combo and keeps the
	/// dialog open. Field checks are skipped for an empty transect or asset name, but the grid
	/// check always runs.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		if (!string.IsNullOrEmpty(cmbTransect.Text) && !formMain.GetTransectManager().EnsureTransectFields(cmbTransect.Text))
		{
			cmbTransect.Focus();
			return;
		}
		if (!string.IsNullOrEmpty(cmbFVA.Text) && !formMain.GetTransectManager().EnsureDemFields(cmbFVA.Text, true))
		{
			cmbFVA.Focus();
			return;
		}
		if (!ValidateGridLayer())
		{
			cmbGrid.Focus();
			return;
		}
		ApplySettings();
		Close();
	}

	/// <summary>
	/// An exact, non-empty match between grid and DEM names is rejected here. Every other pair,
	/// including two empty names, is decided by FloodLevelCalculator.ValidateLayers.
	/// </summary>
	private bool ValidateGridLayer()
	{
		if (cmbGrid.Text == cmbDEM.Text && !string.IsNullOrEmpty(cmbGrid.Text))
		{
			FormMessage.ShowTextWithIcon("Grid layer cannot be the same as DEM layer.", MessageBoxIcon.Hand);
			return false;
		}
		return new FloodLevelCalculator(formMain.GetTransectManager()).ValidateLayers(cmbGrid.Text, cmbDEM.Text);
	}

	/// <summary>
	/// Loads an existing transect file. The dialog starts in folder slot 2 and stores the chosen
	/// directory back there. The file must load as an arc layer, and its name must not already be
	/// in the viewer.
	/// </summary>
	private void editShapeCommand_Click(object sender, CommandEventArgs e)
	{
		string invalidMessage = Localizer2.GetLocalizedString("226");
		string title = Localizer2.GetLocalizedString("227");
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = formMain.LayerFileFilter;
			openFileDialog.Title = title;
			openFileDialog.InitialDirectory = formMain.GetFolderSettings().GetFolder(2);
			if (openFileDialog.ShowDialog() == DialogResult.Cancel)
			{
				return;
			}
			string fileName = openFileDialog.FileName;
			formMain.GetFolderSettings().SetFolder(2, Path.GetDirectoryName(fileName));
			if (!LayerUtils.TryLoadLayerOfShapeType(fileName, TGIS_ShapeType.Arc, out var layerName))
			{
				FormMessage.ShowTextWithIcon(invalidMessage, MessageBoxIcon.Hand);
			}
			else if (formMain.GisViewer.Get(layerName) != null)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), layerName), MessageBoxIcon.Hand);
			}
			else if ((layerName = formMain.AddLayerFromFile(fileName, false)) != null)
			{
				formMain.GetTransectManager().MoveLayerBeforeFva(layerName);
				cmbTransect.items.AddItem(layerName);
				cmbTransect.SelectedIndex(cmbTransect.items.GetCount() - 1);
				formMain.RefreshViewer();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// Creates a new arc layer and resets it as the transect layer. If the user answers yes,
	/// settings are applied without btnOK's validations, the dialog closes, and the new layer
	/// becomes current with editing started.
	/// </summary>
	private void flagCommand_Click(object sender, CommandEventArgs e)
	{
		string defaultName = "Floodplain transects";
		if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, defaultName, Localizer2.GetLocalizedString("2026"), out var layer, true))
		{
			formMain.GetTransectManager().ResetTransectLayer(layer);
			cmbTransect.AddItem(layer.Name);
			if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("229"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
			{
				ApplySettings();
				Close();
				formMain.SetCurrentLayer(layer);
				formMain.BeginEdit();
			}
		}
	}

	/// <summary>
	/// Same flow as loading a transect file, but it requires a polygon layer and moves the added
	/// layer to the top.
	/// </summary>
	private void zoomInCommand_Click(object sender, CommandEventArgs e)
	{
		string invalidMessage = Localizer2.GetLocalizedString("230");
		string title = Localizer2.GetLocalizedString("231");
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = formMain.LayerFileFilter;
			openFileDialog.Title = title;
			openFileDialog.InitialDirectory = formMain.GetFolderSettings().GetFolder(2);
			if (openFileDialog.ShowDialog() == DialogResult.Cancel)
			{
				return;
			}
			string fileName = openFileDialog.FileName;
			formMain.GetFolderSettings().SetFolder(2, Path.GetDirectoryName(fileName));
			if (!LayerUtils.TryLoadLayerOfShapeType(fileName, TGIS_ShapeType.Polygon, out var layerName))
			{
				FormMessage.ShowTextWithIcon(invalidMessage, MessageBoxIcon.Hand);
			}
			else if (formMain.GisViewer.Get(layerName) != null)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), layerName), MessageBoxIcon.Hand);
			}
			else if ((layerName = formMain.AddLayerFromFile(fileName, false)) != null)
			{
				formMain.GetTransectManager().MoveLayerToTop(layerName);
				cmbFlood.items.AddItem(layerName);
				cmbFlood.SelectedIndex(cmbFlood.items.GetCount() - 1);
				formMain.RefreshViewer();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// Creates a new polygon inundation layer, moves it to the top and gives it the default area
	/// style.
	/// </summary>
	private void zoomOutCommand_Click(object sender, CommandEventArgs e)
	{
		if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Polygon, "Flood inundation", Localizer2.GetLocalizedString("232"), out var layer, true))
		{
			cmbFlood.AddItem(layer.Name);
			formMain.GetTransectManager().MoveLayerToTop(layer.Name);
			formMain.GetTransectManager().SetDefaultAreaStyle(layer);
		}
	}

	/// <summary>
	/// Asset files may hold points or polygons, so a single-shape-type load cannot validate them.
	/// Instead the layer is created directly and its name checked for collisions first. Non-vector
	/// layers are rejected.
	/// </summary>
	private void fitCommand_Click(object sender, CommandEventArgs e)
	{
		string invalidMessage = Localizer2.GetLocalizedString("234");
		string title = Localizer2.GetLocalizedString("235");
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			bool isValid = true;
			openFileDialog.Filter = formMain.LayerFileFilter;
			openFileDialog.Title = title;
			openFileDialog.InitialDirectory = formMain.GetFolderSettings().GetFolder(2);
			if (openFileDialog.ShowDialog() == DialogResult.Cancel)
			{
				return;
			}
			string fileName = openFileDialog.FileName;
			formMain.GetFolderSettings().SetFolder(2, Path.GetDirectoryName(fileName));
			TGIS_Layer layer = TGIS_Utils.GisCreateLayer(Path.GetFileNameWithoutExtension(fileName), fileName);
			string text = layer.Name;
			if (VectorLayerExtensions.FindLayerByName(formMain.GisViewer, text) != null)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), text), MessageBoxIcon.Hand);
				return;
			}
			if (layer is TGIS_LayerVector vectorLayer)
			{
				// The layer is added to a throwaway viewer and read back by name before its shape
				// type is checked. A null read leaves isValid true. The viewer is emptied and
				// disposed, and AddLayerFromFile below opens the file again.
				TGIS_ViewerWnd viewer = new TGIS_ViewerWnd();
				viewer.Add(layer);
				vectorLayer = (TGIS_LayerVector)viewer.Get(text);
				if (vectorLayer != null && vectorLayer.DefaultShapeType != TGIS_ShapeType.Point && vectorLayer.DefaultShapeType != TGIS_ShapeType.Polygon)
				{
					isValid = false;
				}
				viewer.Delete(text);
				viewer.Dispose();
			}
			else
			{
				isValid = false;
			}
			if (!isValid)
			{
				FormMessage.ShowTextWithIcon(invalidMessage, MessageBoxIcon.Hand);
			}
			else if ((text = formMain.AddLayerFromFile(fileName, false)) != null)
			{
				formMain.GetTransectManager().MoveLayerBeforeTarget(text);
				cmbFVA.items.AddItem(text);
				cmbFVA.SelectedIndex(cmbFVA.items.GetCount() - 1);
				formMain.RefreshViewer();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			openFileDialog.Dispose();
			openFileDialog = null;
		}
	}

	/// <summary>
	/// Asks for point or polygon, creates the asset layer, adds every field definition from
	/// TransectManager2.DemFields, then lists it and moves it before the target.
	/// </summary>
	private void clearSelectionCommand_Click(object sender, CommandEventArgs e)
	{
		if (PromptShapeType(out var shapeType) && MeshBuilder.PromptNewLayer(shapeType, "Flood vulnerable assets", Localizer2.GetLocalizedString("236"), out var layer, true))
		{
			for (int i = 0; i < TransectManager2.DemFields().Length; i++)
			{
				VectorLayerExtensions.AddDefinedField(layer, TransectManager2.DemFields()[i]);
			}
			cmbFVA.AddItem(layer.Name);
			formMain.GetTransectManager().MoveLayerBeforeTarget(layer.Name);
		}
	}

	/// <summary>
	/// Returns false with Unknown when the dialog is not confirmed. Otherwise pointSelected chooses
	/// Point, and anything else gives Polygon.
	/// </summary>
	private bool PromptShapeType(out TGIS_ShapeType shapeType)
	{
		FormNewLayer formNewLayer = new FormNewLayer();
		DialogResult dialogResult = formNewLayer.ShowDialog();
		formNewLayer.Dispose();
		shapeType = TGIS_ShapeType.Unknown;
		if (dialogResult != DialogResult.OK)
		{
			return false;
		}
		if (!formNewLayer.pointSelected)
		{
			shapeType = TGIS_ShapeType.Polygon;
		}
		else
		{
			shapeType = TGIS_ShapeType.Point;
		}
		return true;
	}

	/// <summary>
	/// OK is enabled when analysis is off, when an asset layer is selected, or when a transect and
	/// an inundation layer are both selected. Example: with analysis on and only a transect chosen,
	/// OK stays disabled until an inundation layer is also picked. DEM and grid selections are not
	/// considered.
	/// </summary>
	private void UpdateButtons()
	{
		bool canAccept = false;
		if (cmbFVA.SelectedIndex() >= 0)
		{
			canAccept = true;
		}
		if (cmbTransect.SelectedIndex() >= 0 && cmbFlood.SelectedIndex() >= 0)
		{
			canAccept = true;
		}
		chkFAVProp.Enabled = (panUpCommand.Enabled = cmbFVA.SelectedIndex() >= 0);
		if (!chkFloodAnalysis.Checked)
		{
			canAccept = true;
		}
		btnOK.Enabled = canAccept;
	}

	private void panLeftCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (!PromptGridSavePath(out var gridPath))
			{
				return;
			}
			// The DEM name is pushed to the manager so the calculator uses the dialog's DEM. This
			// write happens immediately, even if the dialog is later cancelled.
			formMain.GetTransectManager().DemLayerName = cmbDEM.Text;
			FloodLevelCalculator calculator = new FloodLevelCalculator(formMain.GetTransectManager());
			// The grid is listed, selected and rendered only when both the export and the layer
			// add succeed.
			if (calculator.ExportGrid(gridPath) && FormFloodTransect.AddDemLayer(gridPath, out var gridLayerName))
			{
				cmbGrid.items.AddItem(gridLayerName);
				cmbGrid.SelectedIndex(cmbGrid.items.GetCount() - 1);
				ApplyFloodRenderer(VectorLayerExtensions.FindLayerByName(formMain.GisViewer, gridLayerName), DefaultClassCount);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Applies the two-colour ramp with the given class count, then writes the layer's properties
	/// file so the styling is stored with the layer.
	/// </summary>
	internal static void ApplyFloodRenderer(TGIS_Layer layer, int classCount)
	{
		GridInterpolator.ApplyLayerParams(layer, CreateFloodColorRamp(), classCount, 0d);
		string iniFileName = VectorLayerExtensions.GetIniFileName(layer);
		ProjectFile.WriteLayerPropertiesFile(layer, iniFileName);
	}

	private static ColorRamp2 CreateFloodColorRamp()
	{
		ColorRamp2 colorRamp = new ColorRamp2();
		// The ramp runs from a pale blue to a dark navy.
		colorRamp.SetColors(new Color[] { Color.FromArgb(178, 231, 255), Color.FromArgb(0, 0, 168) });
		return colorRamp;
	}

	/// <summary>
	/// Proposes a default file name; path stays null when the dialog is cancelled, and the dialog
	/// is disposed on every path.
	/// </summary>
	private bool PromptGridSavePath(out string path)
	{
		path = null;
		SaveFileDialog saveFileDialog = new SaveFileDialog();
		try
		{
			saveFileDialog.Filter = GetGridFileFilter();
			saveFileDialog.FileName = "Flood inundation grid";
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				path = saveFileDialog.FileName;
				return true;
			}
			return false;
		}
		finally
		{
			saveFileDialog.Dispose();
		}
	}

	/// <summary>
	/// Adds an existing .flt grid and selects it; unlike an exported grid, it gets no flood
	/// renderer.
	/// </summary>
	private void selectAllCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (PromptGridOpenPath(out var gridPath) && FormFloodTransect.AddDemLayer(gridPath, out var gridLayerName))
			{
				cmbGrid.items.AddItem(gridLayerName);
				cmbGrid.SelectedIndex(cmbGrid.items.GetCount() - 1);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Same contract as the save prompt: true with the chosen path on OK, otherwise false with
	/// null.
	/// </summary>
	private bool PromptGridOpenPath(out string path)
	{
		path = null;
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try
		{
			openFileDialog.Filter = GetGridFileFilter();
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				path = openFileDialog.FileName;
				return true;
			}
			return false;
		}
		finally
		{
			openFileDialog.Dispose();
		}
	}

	/// <summary>
	/// Disposes the designer container only on explicit disposal, then defers to the base form.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. Label and button texts set here are replaced by setText, and the remove
	/// commands are appended to the toolbars afterwards. OK is the AcceptButton and Cancel the
	/// CancelButton, so Enter and Escape map to them.
	/// </summary>
	private void InitializeComponent()
	{
		chkFloodAnalysis = new NCheckBox();
		cmbFVA = new ItemGridControl();
		label17 = new Label();
		cmbFlood = new ItemGridControl();
		lblPolygon = new Label();
		cmbTransect = new ItemGridControl();
		lblTransect = new Label();
		btnCancel = new NButton();
		btnOK = new NButton();
		barTransect = new StyledToolbar();
		editShapeCommand = new NCommand();
		flagCommand = new NCommand();
		barInundation = new StyledToolbar();
		zoomInCommand = new NCommand();
		zoomOutCommand = new NCommand();
		barFVA = new StyledToolbar();
		fitCommand = new NCommand();
		clearSelectionCommand = new NCommand();
		chkCrossPoint = new NCheckBox();
		chkFAVProp = new NCheckBox();
		barGrid = new StyledToolbar();
		selectAllCommand = new NCommand();
		panLeftCommand = new NCommand();
		cmbGrid = new ItemGridControl();
		lblGrid = new Label();
		barDEM = new StyledToolbar();
		panRightCommand = new NCommand();
		cmbDEM = new ItemGridControl();
		lblDEM = new Label();
		barFVAProp = new StyledToolbar();
		panUpCommand = new NCommand();
		SuspendLayout();
		chkFloodAnalysis.ButtonProperties.BorderOffset = 2;
		chkFloodAnalysis.Location = new Point(44, 34);
		chkFloodAnalysis.Name = "chkFloodAnalysis";
		chkFloodAnalysis.Size = new Size(222, 17);
		chkFloodAnalysis.TabIndex = 1;
		chkFloodAnalysis.Text = "Enable flood inundation analysis";
		cmbFVA.IsHighlighted(false);
		cmbFVA.HighlightColor(Color.White);
		cmbFVA.Caption(null);
		cmbFVA.PopupWidth(215);
		cmbFVA.IsActive(true);
		cmbFVA.Location = new Point(193, 213);
		cmbFVA.Name = "cmbFVA";
		cmbFVA.Size = new Size(215, 21);
		cmbFVA.TabIndex = 11;
		label17.AutoSize = true;
		label17.Location = new Point(41, 215);
		label17.Name = "label17";
		label17.Size = new Size(146, 13);
		label17.TabIndex = 64;
		label17.Text = "Flood vulnerable assets layer:";
		cmbFlood.IsHighlighted(false);
		cmbFlood.HighlightColor(Color.White);
		cmbFlood.Caption(null);
		cmbFlood.PopupWidth(215);
		cmbFlood.IsActive(true);
		cmbFlood.Location = new Point(193, 155);
		cmbFlood.Name = "cmbFlood";
		cmbFlood.Size = new Size(215, 21);
		cmbFlood.TabIndex = 8;
		lblPolygon.AutoSize = true;
		lblPolygon.Location = new Point(41, 157);
		lblPolygon.Name = "lblPolygon";
		lblPolygon.Size = new Size(124, 13);
		lblPolygon.TabIndex = 61;
		lblPolygon.Text = "Flood inundation layer: **";
		cmbTransect.IsHighlighted(false);
		cmbTransect.HighlightColor(Color.White);
		cmbTransect.Caption(null);
		cmbTransect.PopupWidth(215);
		cmbTransect.IsActive(true);
		cmbTransect.Location = new Point(193, 97);
		cmbTransect.Name = "cmbTransect";
		cmbTransect.Size = new Size(215, 21);
		cmbTransect.TabIndex = 5;
		lblTransect.AutoSize = true;
		lblTransect.Location = new Point(41, 99);
		lblTransect.Name = "lblTransect";
		lblTransect.Size = new Size(131, 13);
		lblTransect.TabIndex = 58;
		lblTransect.Text = "Floodplain transect layer: *";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(299, 285);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 18;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += btnCancel_Click;
		btnOK.Location = new Point(218, 285);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 17;
		btnOK.Text = "&OK";
		btnOK.Click += btnOK_Click;
		barTransect.Commands.AddRange(new NCommand[2] { editShapeCommand, flagCommand });
		barTransect.HasGripper = false;
		barTransect.Location = new Point(411, 95);
		barTransect.Name = "barTransect";
		barTransect.Size = new Size(48, 26);
		barTransect.Tag = "";
		editShapeCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		flagCommand.Properties.ImageInfo.Image = Resources._16_newProject;
		barInundation.Commands.AddRange(new NCommand[2] { zoomInCommand, zoomOutCommand });
		barInundation.HasGripper = false;
		barInundation.Location = new Point(411, 153);
		barInundation.Name = "barInundation";
		barInundation.Size = new Size(48, 26);
		barInundation.Tag = "";
		zoomInCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		zoomOutCommand.Properties.ImageInfo.Image = Resources._16_newProject;
		barFVA.Commands.AddRange(new NCommand[2] { fitCommand, clearSelectionCommand });
		barFVA.HasGripper = false;
		barFVA.Location = new Point(411, 211);
		barFVA.Name = "barFVA";
		barFVA.Size = new Size(48, 26);
		barFVA.Tag = "";
		fitCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		clearSelectionCommand.Properties.ImageInfo.Image = Resources._16_newProject;
		chkCrossPoint.ButtonProperties.BorderOffset = 2;
		chkCrossPoint.Location = new Point(191, 185);
		chkCrossPoint.Name = "chkCrossPoint";
		chkCrossPoint.Size = new Size(222, 17);
		chkCrossPoint.TabIndex = 9;
		chkCrossPoint.Text = "Use cross point to draw inundation polygon";
		chkFAVProp.ButtonProperties.BorderOffset = 2;
		chkFAVProp.Location = new Point(191, 243);
		chkFAVProp.Name = "chkFAVProp";
		chkFAVProp.Size = new Size(222, 17);
		chkFAVProp.TabIndex = 12;
		chkFAVProp.Text = "Render on default properties";
		barGrid.Commands.AddRange(new NCommand[2] { selectAllCommand, panLeftCommand });
		barGrid.HasGripper = false;
		barGrid.Location = new Point(411, 124);
		barGrid.Name = "barGrid";
		barGrid.Size = new Size(48, 26);
		barGrid.Tag = "";
		selectAllCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		panLeftCommand.Properties.ImageInfo.Image = Resources._16_newProject;
		cmbGrid.IsHighlighted(false);
		cmbGrid.HighlightColor(Color.White);
		cmbGrid.Caption(null);
		cmbGrid.PopupWidth(215);
		cmbGrid.IsActive(true);
		cmbGrid.Location = new Point(193, 126);
		cmbGrid.Name = "cmbGrid";
		cmbGrid.Size = new Size(215, 21);
		cmbGrid.TabIndex = 7;
		lblGrid.AutoSize = true;
		lblGrid.Location = new Point(41, 128);
		lblGrid.Name = "lblGrid";
		lblGrid.Size = new Size(81, 13);
		lblGrid.TabIndex = 73;
		lblGrid.Text = "Flood grid layer:";
		barDEM.Commands.AddRange(new NCommand[1] { panRightCommand });
		barDEM.HasGripper = false;
		barDEM.Location = new Point(411, 66);
		barDEM.Name = "barDEM";
		barDEM.Size = new Size(26, 26);
		barDEM.Tag = "";
		panRightCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		cmbDEM.IsHighlighted(false);
		cmbDEM.HighlightColor(Color.White);
		cmbDEM.Caption(null);
		cmbDEM.PopupWidth(215);
		cmbDEM.IsActive(true);
		cmbDEM.Location = new Point(193, 68);
		cmbDEM.Name = "cmbDEM";
		cmbDEM.Size = new Size(215, 21);
		cmbDEM.TabIndex = 2;
		lblDEM.AutoSize = true;
		lblDEM.Location = new Point(41, 70);
		lblDEM.Name = "lblDEM";
		lblDEM.Size = new Size(56, 13);
		lblDEM.TabIndex = 79;
		lblDEM.Text = "DEM layer";
		barFVAProp.Commands.AddRange(new NCommand[1] { panUpCommand });
		barFVAProp.HasGripper = false;
		barFVAProp.Location = new Point(389, 239);
		barFVAProp.Name = "barFVAProp";
		barFVAProp.Size = new Size(26, 26);
		barFVAProp.Tag = "";
		panUpCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		base.AcceptButton = btnOK;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = btnCancel;
		base.ClientSize = new Size(568, 320);
		base.Controls.Add(barFVAProp);
		base.Controls.Add(barDEM);
		base.Controls.Add(cmbDEM);
		base.Controls.Add(lblDEM);
		base.Controls.Add(barGrid);
		base.Controls.Add(cmbGrid);
		base.Controls.Add(lblGrid);
		base.Controls.Add(chkFAVProp);
		base.Controls.Add(chkCrossPoint);
		base.Controls.Add(barFVA);
		base.Controls.Add(barInundation);
		base.Controls.Add(barTransect);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(cmbFVA);
		base.Controls.Add(label17);
		base.Controls.Add(cmbFlood);
		base.Controls.Add(lblPolygon);
		base.Controls.Add(cmbTransect);
		base.Controls.Add(lblTransect);
		base.Controls.Add(chkFloodAnalysis);
		base.Name = "FormFloodAnalysis";
		base.Text = "Flood Inundation Analysis";
		base.Load += FormFloodAnalysis_Load;
		ResumeLayout(false);
		PerformLayout();
	}
}
