/*
 * Builds and wires the controls of a layer-properties panel: colour and style pickers, min/max
 * scale toolbars, label and chart editors, a transparent-colour-range grid for raster layers, and
 * the tool buttons that switch between mode panels. The Create/Initialize methods run once to
 * build the controls. LoadLayerSettings and RefreshLayerFromViewer switch the panel to a layer and
 * reload its fields into chartFields, and RefreshAllViews pushes that field list into the chart
 * grid, gallery and favourites controls. Transparent zones move between the layer's pixel
 * parameters and lstColorRanges through LoadTransparentZones and SaveTransparentZones.
 * CreateMinScaleCommands must run before CreateMaxScaleCommands, because the second reads the
 * toolbar and commands the first creates.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

public partial class BaseLayerProperties : UserControl
{
	/// <summary>
	/// Sets the shape type each colour button previews and fills both style combos. The
	/// outline-width bar is stretched so its right edge ends 6 pixels left of its value label.
	/// </summary>
	private void InitializeColorButtons()
	{
		((NButton)btnSubColor).ButtonProperties.ShowFocusRect = false;
		((NButton)btnSubOutlineColor).ButtonProperties.ShowFocusRect = false;
		((Control)barSubOutlineWidth).Width = lblSubOutlineWidthValue.Location.X - 6 - ((Control)barSubOutlineWidth).Location.X;
		btnSubColor.shapeType = TatukGIS.NDK.TGIS_ShapeType.Polygon;
		btnLineColor.shapeType = TatukGIS.NDK.TGIS_ShapeType.Arc;
		btnPointColor.shapeType = TatukGIS.NDK.TGIS_ShapeType.Point;
		FillFillStyleCombo();
		FillOutlineStyleCombo();
	}

	/// <summary>
	/// Fills cmbSubOutlineStyle with the display texts of every TGIS_PenStyle value. It borrows a
	/// temporary ComboBoxWithDefaultText to turn the enum into texts, then disposes of it, so only
	/// the strings are kept.
	/// </summary>
	private void FillOutlineStyleCombo()
	{
		ComboBoxWithDefaultText enumList = new ComboBoxWithDefaultText();
		enumList.FillFromEnum(typeof(TatukGIS.NDK.TGIS_PenStyle));
		int index = 0;
		while (index < enumList.Items.Count)
		{
			string styleName = enumList.Items[index].Text;
			cmbSubOutlineStyle.items.AddText(styleName);
			index++;
		}
		cmbSubOutlineStyle.BringToFront();
		enumList.Dispose();
	}

	/// <summary>
	/// Fills cmbSubFillStyle with the TGIS_BrushStyle names, using the same throw-away combo as
	/// FillOutlineStyleCombo.
	/// </summary>
	private void FillFillStyleCombo()
	{
		ComboBoxWithDefaultText enumList = new ComboBoxWithDefaultText();
		enumList.FillFromEnum(typeof(TatukGIS.NDK.TGIS_BrushStyle));
		int index = 0;
		while (index < enumList.Items.Count)
		{
			string styleName = enumList.Items[index].Text;
			cmbSubFillStyle.items.AddText(styleName);
			index++;
		}
		cmbSubFillStyle.BringToFront();
		enumList.Dispose();
	}

	/// <summary>
	/// Needs undoCommand, redoCommand and minScaleToolbar to exist already. It reuses their text
	/// and height so both scale rows match.
	/// </summary>
	private void CreateMaxScaleCommands()
	{
		maxScaleToolbar = new StyledToolbar();
		pnlScale.Controls.Add(maxScaleToolbar);
		// Centres the toolbar vertically on txtMaxScale using the min toolbar's height. For
		// example, a 24-pixel toolbar and a 20-pixel text box give txtMaxScale.Y minus 2.
		int toolbarY = txtMaxScale.Location.Y - (minScaleToolbar.Height - txtMinScale.Height) / 2;
		maxScaleToolbar.Location = new Point(minScaleToolbar.Location.X, toolbarY);
		zoomInCommand = new NCommand();
		zoomInCommand.Properties.Style = CommandStyle.Text;
		zoomInCommand.Properties.Text = undoCommand.Properties.Text;
		zoomInCommand.Properties.TooltipHeading = false;
		zoomInCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", zoomInCommand.Properties.Text) + Localizer2.GetLocalizedString("8602");
		maxScaleToolbar.Commands.Add(zoomInCommand);
		zoomOutCommand = new NCommand();
		zoomOutCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		zoomOutCommand.Properties.TooltipHeading = false;
		zoomOutCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", redoCommand.Properties.Text) + Localizer2.GetLocalizedString("8603");
		maxScaleToolbar.Commands.Add(zoomOutCommand);
		zoomOutCommand.Click += maxScaleRemoveCommand_Click;
		zoomInCommand.Click += maxScaleApplyCommand_Click;
		txtMaxScale.TextChanged += txtMaxScale_TextChanged;
	}

	/// <summary>
	/// Saves the outgoing layer's transparent-colour rows before currentLayer is replaced, so the
	/// grid is written to the layer it was loaded from. The field list is emptied here and refilled
	/// only by RefreshLayerFromViewer.
	/// </summary>
	internal void LoadLayerSettings(LayerSettings layer)
	{
		SaveTransparentZones();
		currentLayer = layer;
		if (chartFields == null)
		{
			chartFields = new List<ColumnInfo2>();
		}
		else
		{
			chartFields.Clear();
		}
		if (layer.IsVector)
		{
			ShowLayerCommandText();
		}
		else
		{
			ShowDefaultCommandText();
		}
	}

	/// <summary>
	/// Looks the layer up in the viewer by name and rebuilds chartFields from its table fields,
	/// plus any scenario fields. If the lookup returns null, or the layer is not vector,
	/// chartFields keeps whatever it held.
	/// </summary>
	internal void RefreshLayerFromViewer()
	{
		if (currentLayer.IsVector)
		{
			TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(currentLayer.LayerName);
			if (layer != null)
			{
				chartFields = mainForm.GIStable.GetFieldsForLayer(layer, true, false);
				AddMissingFieldsToList(layer);
				queryTextHelper.BindLayer(layer, chartFields);
			}
		}
	}

	/// <summary>
	/// Runs only under the EPANET engine. For each scenario field whose caption is not yet in the
	/// alias map, it adds a Float column to chartFields.
	/// </summary>
	private void AddMissingFieldsToList(TatukGIS.NDK.TGIS_LayerVector layer)
	{
		if (!mainForm.IsEpanetEngine() || layer == null || chartFields == null)
		{
			return;
		}
		Dictionary<string, string> aliases = BuildFieldAliasMap();
		FieldCatalog.FieldDefinition[] definitions = ScenarioChart.ScenarioFields;
		FieldCatalog.FieldDefinition definition;
		for (int i = 0; i < definitions.Length; i++)
		{
			definition = definitions[i];
			if (!string.IsNullOrEmpty(definition.CaptionText) && !aliases.ContainsKey(definition.CaptionText))
			{
				// Also records the caption in the local map, so a second definition with the same
				// caption is skipped instead of added twice.
				aliases.Add(definition.CaptionText, definition.ShortName);
				ColumnInfo2 item = new ColumnInfo2(definition.ShortName, definition.CaptionText, TatukGIS.NDK.TGIS_FieldType.Float, 3);
				chartFields.Add(item);
			}
		}
	}

	/// <summary>
	/// Builds the apply (text) and remove (image) commands beside txtMinScale. The toolbar sits 6
	/// pixels right of the box and is centred vertically on it.
	/// </summary>
	private void CreateMinScaleCommands()
	{
		minScaleToolbar = new StyledToolbar();
		pnlScale.Controls.Add(minScaleToolbar);
		undoCommand = new NCommand();
		undoCommand.Properties.Style = CommandStyle.Text;
		undoCommand.Properties.Text = Localizer2.GetLocalizedString("1203");
		// Title-casing is skipped for CJK languages, where letter case does not apply.
		if (!Localizer2.IsCjkLanguage())
		{
			undoCommand.Properties.Text = AppHelpers.TitleCaseWords(undoCommand.Properties.Text);
		}
		undoCommand.Properties.TooltipHeading = false;
		undoCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", undoCommand.Properties.Text) + Localizer2.GetLocalizedString("8596");
		minScaleToolbar.Commands.Add(undoCommand);
		redoCommand = new NCommand();
		redoCommand.Properties.Style = CommandStyle.Image;
		redoCommand.Properties.Text = Localizer2.GetLocalizedString("243");
		redoCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		redoCommand.Properties.TooltipHeading = false;
		redoCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", redoCommand.Properties.Text) + Localizer2.GetLocalizedString("8597");
		minScaleToolbar.Commands.Add(redoCommand);
		int x = txtMinScale.Bounds.Right + 6;
		int y = txtMinScale.Location.Y - (minScaleToolbar.Height - txtMinScale.Height) / 2;
		minScaleToolbar.Location = new Point(x, y);
		redoCommand.Click += minScaleRemoveCommand_Click;
		undoCommand.Click += minScaleApplyCommand_Click;
		txtMinScale.TextChanged += txtMinScale_TextChanged;
	}

	/// <summary>
	/// Order matters: the grid and gallery are rebuilt first, then every gallery item is selected.
	/// The favourites indexes are then rebuilt from the current chartFields. Finally the active
	/// tool's click handler is replayed, so its panel reflects the new data before control states
	/// are updated.
	/// </summary>
	internal void RefreshAllViews()
	{
		RefreshChartAttributeCells();
		RefreshClassGallery();
		chkSelectAll.Checked = true;
		if (classGallery.Items.Count > 0)
		{
			classGallery.SelectRange(0, classGallery.Items.Count - 1);
		}
		labelFavorites.BuildFavoriteIndex(chartFields);
		labelFavorites.RefreshFavoriteItems();
		chartFavorites.BuildItemIndex(chartFields);
		chartFavorites.RefreshFavorites();
		InvokeActiveToolClick();
		RefreshControlStates();
	}

	/// <summary>
	/// Replays the click of the tool selected by sharedLayoutCounter: 0 query, 1 point, 2 line, 3
	/// polygon, 4 label, 5 chart. Any other value does nothing. The handlers receive null sender
	/// and args.
	/// </summary>
	private void InvokeActiveToolClick()
	{
		switch (sharedLayoutCounter)
		{
		case 0:
			btnQuery_Click(null, null);
			break;
		case 1:
			btnPoint_Click(null, null);
			break;
		case 2:
			btnLine_Click(null, null);
			break;
		case 3:
			btnPolygon_Click(null, null);
			break;
		case 4:
			btnLabel_Click(null, null);
			break;
		case 5:
			btnChart_Click(null, null);
			break;
		}
	}

	/// <summary>
	/// The chart grid's second column template supplies the attribute drop-down. If that template
	/// is not a combo-box cell, only the style combo is reset.
	/// </summary>
	private void RefreshChartAttributeCells()
	{
		DataGridViewComboBoxCell dataGridViewComboBoxCell = gridChart.Columns[1].CellTemplate as DataGridViewComboBoxCell;
		if (dataGridViewComboBoxCell != null)
		{
			PopulateChartAttributeCell(dataGridViewComboBoxCell);
		}
		bool advanced = currentLayer != null && mainForm.IsValidLayerType(currentLayer.LayerIndex);
		InitializeChartStyleCombo(advanced);
	}

	/// <summary>
	/// Only Number and Float fields are offered. The grid cell lists captions after a leading blank
	/// entry, so "none" can be chosen. cmbChartAttribute lists the raw names, so the two lists are
	/// offset by one. fieldAliases maps name to caption ignoring case, and the first caption wins
	/// for a duplicate name.
	/// </summary>
	private void PopulateChartAttributeCell(DataGridViewComboBoxCell cell)
	{
		if (fieldAliases == null)
		{
			fieldAliases = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			fieldAliases.Clear();
		}
		cell.Items.Clear();
		cmbChartAttribute.items.Clear();
		cell.Items.Add(string.Empty);
		int index = 0;
		while (index < chartFields.Count)
		{
			if (chartFields[index].FieldType == TatukGIS.NDK.TGIS_FieldType.Number || chartFields[index].FieldType == TatukGIS.NDK.TGIS_FieldType.Float)
			{
				string fieldCaption = chartFields[index].caption;
				cell.Items.Add(fieldCaption);
				if (!fieldAliases.ContainsKey(chartFields[index].name))
				{
					fieldAliases.Add(chartFields[index].name, fieldCaption);
				}
				cmbChartAttribute.items.AddText(chartFields[index].name);
			}
			index++;
		}
	}

	/// <summary>
	/// The steps assume the designer controls exist. BindLabelEvents runs last so that setting up
	/// the controls does not fire the label handlers.
	/// </summary>
	private void InitializeLabelControls()
	{
		CreateFavoritesControl();
		BuildLabelAlignmentItems();
		CreateLabelCommandBar();
		CreatePositionControl();
		ConfigureRotateAndReparentPanels();
		BindLabelEvents();
	}

	/// <summary>
	/// Builds the four alignments every layer gets. The two Follow items are kept separately
	/// because ShowLayerCommandText adds them only for arc (line) layers.
	/// </summary>
	private void BuildLabelAlignmentItems()
	{
		List<ListItem> items = new List<ListItem>();
		ListItem item = new ListItem(TatukGIS.NDK.TGIS_LabelAlignment.Single);
		item.SetText(Localizer2.GetLocalizedString("8197"));
		items.Add(item);
		item = new ListItem(TatukGIS.NDK.TGIS_LabelAlignment.LeftJustify);
		item.SetText(Localizer2.GetLocalizedString("3214"));
		items.Add(item);
		item = new ListItem(TatukGIS.NDK.TGIS_LabelAlignment.Center);
		item.SetText(Localizer2.GetLocalizedString("8028"));
		items.Add(item);
		item = new ListItem(TatukGIS.NDK.TGIS_LabelAlignment.RightJustify);
		item.SetText(Localizer2.GetLocalizedString("3215"));
		items.Add(item);
		alignmentItems = items.ToArray();
		followItem = new ListItem(TatukGIS.NDK.TGIS_LabelAlignment.Follow);
		followItem.SetText(Localizer2.GetLocalizedString("8618"));
		alternateFollowItem = new ListItem(TatukGIS.NDK.TGIS_LabelAlignment.Follow);
		alternateFollowItem.SetText(Localizer2.GetLocalizedString("905"));
	}

	private void ShowDefaultCommandText()
	{
		headerCommand.Properties.Text = LabelText();
		headerCommand.Properties.TooltipText = QueryTooltipText();
	}

	/// <summary>
	/// Rebuilds the alignment list on each call, so Follow items from a previous line layer do not
	/// stay for a point or polygon layer. Line layers show their line style and point or multipoint
	/// layers their marker style. Polygons change neither combo.
	/// </summary>
	private void ShowLayerCommandText()
	{
		barCommands.Visible = true;
		cmbAlignment.items.Clear();
		cmbAlignment.items.AddItems(alignmentItems);
		if (currentLayer != null)
		{
			if (currentLayer.tgis_ShapeType_0 == TatukGIS.NDK.TGIS_ShapeType.Arc)
			{
				cmbLineStyle.ApplyText(currentLayer.gclass260_0.Line.Style.ToString());
			}
			else if (currentLayer.tgis_ShapeType_0 == TatukGIS.NDK.TGIS_ShapeType.MultiPoint || currentLayer.tgis_ShapeType_0 == TatukGIS.NDK.TGIS_ShapeType.Point)
			{
				cmbPointStyle.ApplyText(currentLayer.gclass260_0.Marker.Style.ToString());
			}
			if (currentLayer.tgis_ShapeType_0 == TatukGIS.NDK.TGIS_ShapeType.Arc)
			{
				cmbAlignment.items.AddItem(followItem);
				cmbAlignment.items.AddItem(alternateFollowItem);
			}
		}
		headerCommand.Properties.Text = HeadingText();
		headerCommand.Properties.TooltipText = ExpressionTooltipText();
	}

	/// <summary>
	/// Wires the label editors to their handlers. The alignment drop-down opens 88 pixels wide, and
	/// changing it calls HandleLineGradientReset.
	/// </summary>
	private void BindLabelEvents()
	{
		btnBackColor.AddColorChanged(ApplyLabelBackColor);
		numFontSize.ValueChanged += numFontSize_ValueChanged;
		chkLabelOutline.CheckedChanged += chkLabelOutline_CheckedChanged;
		chkAvoidOverlap.CheckedChanged += chkAvoidOverlap_CheckedChanged;
		numRotate.ValueChanged += numRotate_ValueChanged;
		chkAvoidDuplicates.CheckedChanged += chkAvoidDuplicates_CheckedChanged;
		txtExpression.TextChanged += txtExpression_TextChanged;
		cmbAlignment.PopupWidth(88);
		cmbAlignment.SelectedIndexChanged(HandleLineGradientReset);
	}

	/// <summary>
	/// Rotation runs from -180 to 360 degrees in steps of 5. Every mode panel except pnlScale is
	/// moved into pnlMain and stacked at pnlQuery's original position. That position is read before
	/// the loop, so moving pnlQuery does not shift the others.
	/// </summary>
	private void ConfigureRotateAndReparentPanels()
	{
		numRotate.Minimum = new decimal(-180);
		numRotate.Maximum = new decimal(360);
		numRotate.Increment = new decimal(5);
		Point location = pnlQuery.Location;
		foreach (Panel panel in modePanels)
		{
			if (panel != pnlScale)
			{
				panel.Parent.Controls.Remove(panel);
				pnlMain.Controls.Add(panel);
				panel.Location = location;
			}
		}
	}

	/// <summary>
	/// Places the position picker in the same container as lblPosition. Changes are reported to
	/// OnLabelPositionChanged.
	/// </summary>
	private void CreatePositionControl()
	{
		positionPicker = new LabelPositionPicker();
		positionPicker.AddPositionChanged(OnLabelPositionChanged);
		lblPosition.Parent.Controls.Add(positionPicker);
	}

	/// <summary>
	/// The toolbar's right edge sits 2 pixels past txtExpression's right edge, and its bottom
	/// overlaps the box's top by 3 pixels. lblError gets the box's background and is centred inside
	/// it as grey hint text.
	/// </summary>
	private void CreateLabelCommandBar()
	{
		labelToolbar = new StyledToolbar();
		pnlLabel.Controls.Add(labelToolbar);
		labelAddCommand = new NCommand();
		labelAddCommand.Properties.Style = CommandStyle.Text;
		labelAddCommand.Properties.Text = Localizer2.GetLocalizedString("1971");
		labelAddCommand.Properties.TooltipHeading = false;
		labelAddCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", labelAddCommand.Properties.Text) + Localizer2.GetLocalizedString("8598");
		labelAddCommand.Click += labelAddCommand_Click;
		labelToolbar.Commands.Add(labelAddCommand);
		moveDownCommand = new NCommand();
		moveDownCommand.Properties.Style = CommandStyle.Text;
		moveDownCommand.Properties.Text = Localizer2.GetLocalizedString("243");
		moveDownCommand.Properties.TooltipHeading = false;
		moveDownCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", moveDownCommand.Properties.Text) + Localizer2.GetLocalizedString("8600");
		moveDownCommand.Click += moveDownCommand_Click;
		labelToolbar.Commands.Add(moveDownCommand);
		int x = txtExpression.Bounds.Right - labelToolbar.Width + 2;
		int y = txtExpression.Bounds.Top - labelToolbar.Height + 3;
		labelToolbar.Location = new Point(x, y);
		labelToolbar.DefaultCommandStyle = CommandStyle.Text;
		lblError.Text = Localizer2.GetLocalizedString("8601");
		lblError.BackColor = txtExpression.BackColor;
		lblError.ForeColor = Color.Gray;
		x = (txtExpression.Width - lblError.Width) / 2 + txtExpression.Location.X;
		y = (txtExpression.Height - lblError.Height) / 2 + txtExpression.Location.Y;
		lblError.Location = new Point(x, y);
	}

	/// <summary>
	/// Sets up the raster transparency editor. There are two colour-button columns (range start and
	/// end), users cannot add, delete or resize rows or columns, and only one full row can be
	/// selected. The pixel toolbar is aligned above the grid's right side.
	/// </summary>
	private void InitializeColorRangeGrid()
	{
		CreatePixelCommandBar();
		lblRasterTransparency.Text = Localizer2.GetLocalizedString("10740") + AppConstants.ColonSeparator();
		lblPixelDesc.Text = Localizer2.GetLocalizedString("10741");
		lblColorRanges.Text = Localizer2.GetLocalizedString("10742") + AppConstants.ColonSeparator();
		lstColorRanges.AllowUserToAddRows = false;
		lstColorRanges.AllowUserToDeleteRows = false;
		lstColorRanges.AllowUserToResizeColumns = false;
		lstColorRanges.AllowUserToResizeRows = false;
		lstColorRanges.BorderStyle = BorderStyle.None;
		AppHelpers.ApplyGridStyle(lstColorRanges, false, 28, true);
		lstColorRanges.BackgroundColor = pnlMain.BackColor;
		lstColorRanges.RowHeadersVisible = false;
		lstColorRanges.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		lstColorRanges.MultiSelect = false;
		ScenarioProperties.AddButtonColumn(lstColorRanges);
		ScenarioProperties.AddButtonColumn(lstColorRanges);
		lstColorRanges.Columns[0].HeaderText = Localizer2.GetLocalizedString("10743");
		lstColorRanges.Columns[1].HeaderText = Localizer2.GetLocalizedString("10744");
		lstColorRanges.FitColumnsToWidth();
		lstColorRanges.CellContentClick += lstColorRanges_CellContentClick;
		pnlPixel.Dock = DockStyle.Fill;
		pnlPixel.BringToFront();
		LayoutHelpers.AlignAboveRight(pixelToolbar, lstColorRanges);
	}

	/// <summary>
	/// The three image commands call the add, remove and delete handlers for colour-range rows.
	/// </summary>
	private void CreatePixelCommandBar()
	{
		pixelToolbar = new StyledToolbar();
		pnlPixel.Controls.Add(pixelToolbar);
		importCommand = new NCommand();
		importCommand.Properties.Style = CommandStyle.Image;
		importCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_addShape;
		importCommand.Properties.TooltipHeading = false;
		importCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("37")) + Localizer2.GetLocalizedString("10745");
		pixelToolbar.Commands.Add(importCommand);
		importCommand.Click += pixelAddCommand_Click;
		exportCommand = new NCommand();
		exportCommand.Properties.Style = CommandStyle.Image;
		exportCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
		exportCommand.Properties.TooltipHeading = false;
		exportCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("244")) + Localizer2.GetLocalizedString("10746");
		pixelToolbar.Commands.Add(exportCommand);
		exportCommand.Click += pixelRemoveCommand_Click;
		clearCommand = new NCommand();
		clearCommand.Properties.Style = CommandStyle.Image;
		clearCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_deleteShape;
		clearCommand.Properties.TooltipHeading = false;
		clearCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("243")) + Localizer2.GetLocalizedString("10747");
		pixelToolbar.Commands.Add(clearCommand);
		clearCommand.Click += pixelDeleteCommand_Click;
	}

	/// <summary>
	/// When the shared colour-cell handler reports a change, the layer is marked for refresh. The
	/// picked colour also updates BaseColor (column 0) or pendingBorderColor (column 1). Exceptions
	/// are written to the console rather than raised.
	/// </summary>
	private void lstColorRanges_CellContentClick(object sender, DataGridViewCellEventArgs e)
	{
		try
		{
			if (FormDesignStormScenario.HandleColorCellClick(lstColorRanges, e))
			{
				if (currentLayer != null)
				{
					currentLayer.MarkForRefresh();
				}
				if (e.ColumnIndex == 0)
				{
					object value = lstColorRanges.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
					if (value is Color)
					{
						Color color = (Color)value;
						BaseColor = color;
					}
				}
				if (e.ColumnIndex == 1)
				{
					object value = lstColorRanges.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
					if (value is Color)
					{
						Color color = (Color)value;
						pendingBorderColor = color;
					}
				}
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
	}

	/// <summary>
	/// Writes only when the layer has pixel parameters and is flagged NeedsRefresh, and is neither
	/// a pixel layer nor vector. The zone list is cleared and rebuilt from the grid, so it always
	/// matches the visible rows.
	/// </summary>
	internal void SaveTransparentZones()
	{
		if (currentLayer == null || currentLayer.tgis_ParamsSectionPixel_1 == null)
		{
			return;
		}
		if (currentLayer.NeedsRefresh && !currentLayer.IsPixelLayer && !currentLayer.IsVector)
		{
			currentLayer.tgis_ParamsSectionPixel_1.Pixel.TransparentZones.Clear();
			for (int i = 0; i < lstColorRanges.Rows.Count; i++)
			{
				object value = lstColorRanges.Rows[i].Cells[0].Value;
				if (value is Color)
				{
					Color color = (Color)value;
					value = lstColorRanges.Rows[i].Cells[1].Value;
					if (value is Color)
					{
						Color color2 = (Color)value;
						// Each zone is stored as "from,to,BGR", with both colours converted by
						// ColorToAbgrString. A row is skipped if either cell does not hold a
						// Color.
						currentLayer.tgis_ParamsSectionPixel_1.Pixel.TransparentZones.Add(AppHelpers.ColorToAbgrString(color) + "," + AppHelpers.ColorToAbgrString(color2) + ",BGR");
					}
				}
			}
		}
	}

	/// <summary>
	/// Always empties the grid first, so a layer without pixel parameters shows no rows. Only zones
	/// that parse into exactly two colours become rows. Others are not shown, so the next
	/// SaveTransparentZones does not write them back.
	/// </summary>
	private void LoadTransparentZones()
	{
		lstColorRanges.Rows.Clear();
		if (currentLayer == null || currentLayer.tgis_ParamsSectionPixel_1 == null)
		{
			return;
		}
		int index = 0;
		while (index < currentLayer.tgis_ParamsSectionPixel_1.Pixel.TransparentZones.Count)
		{
			ColorListParser parser = new ColorListParser(currentLayer.tgis_ParamsSectionPixel_1.Pixel.TransparentZones.get_Strings(index));
			if (parser.ComponentCount() == 2)
			{
				TatukGIS.NDK.TGIS_Color color = parser.GetColor(0);
				TatukGIS.NDK.TGIS_Color color2 = parser.GetColor(1);
				AddColorRangeRow(ConversionExtensions.ToDrawingColor(color), ConversionExtensions.ToDrawingColor(color2));
			}
			index++;
		}
	}

	/// <summary>
	/// Returns false, leaving the colours unset, when Rows.Add yields an index outside the row
	/// range.
	/// </summary>
	private bool AddColorRangeRow(Color colorFrom, Color colorTo)
	{
		int rowIndex = lstColorRanges.Rows.Add();
		if (rowIndex >= 0 && rowIndex < lstColorRanges.Rows.Count)
		{
			lstColorRanges.Rows[rowIndex].Cells[0].Value = colorFrom;
			lstColorRanges.Rows[rowIndex].Cells[1].Value = colorTo;
			return true;
		}
		return false;
	}

	/// <summary>
	/// A thin vertical divider just right of the class gallery. It starts 40 pixels above pnlMain
	/// and is 80 pixels taller than it, so it overruns both edges. UpdateToolIndicatorLines later
	/// moves it.
	/// </summary>
	private void CreateHighlightLine()
	{
		line1 = new SeparatorLine();
		pnlMain.Controls.Add(line1);
		line1.BackColor = Color.Transparent;
		line1.Expandable = true;
		line1.ScrollPosition = 0;
		line1.LineStyle = DashStyle.Custom;
		line1.Thickness = 1;
		line1.Location = new Point(classGallery.Bounds.Right + 2, -40);
		line1.Name = "line1";
		line1.Direction = ToggleState.Value1;
		line1.Size = new Size(3, pnlMain.Height + 80);
		line1.TabIndex = 154;
		line1.GalleryPanel = classGallery;
		line1.ThumbLength = 0;
	}

	/// <summary>
	/// Styles every mode checkbox, starts with the query tool checked, and wires each tool button
	/// to its click handler.
	/// </summary>
	private void BindQueryButtons()
	{
		foreach (NCheckBox checkBox in modeCheckBoxes)
		{
			StyleToolCheckBox(checkBox);
		}
		btnQuery.Checked = true;
		btnQuery.Click += btnQuery_Click;
		btnPoint.Click += btnPoint_Click;
		btnLine.Click += btnLine_Click;
		btnPolygon.Click += btnPolygon_Click;
		btnLabel.Click += btnLabel_Click;
		btnChart.Click += btnChart_Click;
	}

	private void StyleToolCheckBox(NCheckBox checkBox)
	{
		checkBox.Renderer.StringFormat.Alignment = StringAlignment.Center;
		checkBox.ButtonProperties.ShowFocusRect = false;
		// With AutoCheck off, clicking does not toggle the box, so only code sets Checked.
		checkBox.AutoCheck = false;
	}

	/// <summary>
	/// Sets the two indicator lines under the tool buttons and brings them to the front. line1 and
	/// lineBorder both take the palette's control-border colour, and line1 is moved onto
	/// lineBorder's position.
	/// </summary>
	private void UpdateToolIndicatorLines()
	{
		lineLight.Location = new Point(btnChart.Location.X, btnQuery.Bounds.Bottom - 1);
		lineBorder.Location = new Point(btnQuery.Location.X, btnQuery.Bounds.Bottom - 1);
		lineLight.Width = btnQuery.Width - 2;
		lineLight.LineColor = mainForm.color_3;
		SeparatorLine borderLine = lineBorder;
		Color color;
		line1.LineColor = color = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlBorder;
		borderLine.LineColor = color;
		lineBorder.BringToFront();
		lineLight.BringToFront();
		line1.Location = new Point(lineBorder.Location.X, lineBorder.Location.Y);
	}

	/// <summary>
	/// The favourites box sits 6 pixels under its label, spans txtExpression's width, and is 21
	/// pixels tall scaled vertically. Choosing an entry calls LoadLabelSettings.
	/// </summary>
	private void CreateFavoritesControl()
	{
		labelFavorites = new LabelFavoritesControl(this);
		lblFavorites.Parent.Controls.Add(labelFavorites);
		labelFavorites.Location = new Point(txtExpression.Location.X, lblFavorites.Bounds.Bottom + 6);
		labelFavorites.Size = new Size(txtExpression.Width, AppHelpers.ScaleVertical(21));
		labelFavorites.SelectedIndexChanged(LoadLabelSettings);
	}

	/// <summary>
	/// Chart favourites reuse the label favourites' layout under their own label. Choosing an entry
	/// calls ApplyChartFavorite.
	/// </summary>
	private void CreateChartFavoritesControl()
	{
		chartFavorites = new ChartFavoritesController(this);
		lblChartFavorites.Parent.Controls.Add(chartFavorites);
		chartFavorites.Location = new Point(txtExpression.Location.X, lblChartFavorites.Bounds.Bottom + 6);
		chartFavorites.Size = new Size(txtExpression.Width, AppHelpers.ScaleVertical(21));
		chartFavorites.SelectedIndexChanged(ApplyChartFavorite);
	}

	/// <summary>
	/// Skipped while SuppressEvents is set, so filling the control from code does not re-apply a
	/// favourite. The steps run in order: style, size, colours, series and legend columns, then
	/// controls and layers.
	/// </summary>
	private void ApplyChartFavorite(object sender, EventArgs e)
	{
		if (SuppressEvents)
		{
			return;
		}
		if (chartFavorites.SelectedIndex() >= 0)
		{
			ChartFavorite favorite = (ChartFavorite)chartFavorites.items.method_10(chartFavorites.SelectedIndex()).Value;
			SelectChartStyle(favorite.ChartStyle, favorite.ScenarioMode);
			SetChartSizeValue(numChartSize, favorite.Size);
			ApplyChartColors(favorite.Colors);
			FillGridColumn(favorite.ChartSeries, 1);
			FillGridColumn(favorite.LegendLabels, 2);
			UpdateChartControls();
			ApplyChartToLayers();
		}
	}

	/// <summary>
	/// Colours are colon-separated Win32 values applied to chart rows by position. "255::65280" on
	/// three rows sets row 0 to red, leaves row 1, and sets row 2 to green. Values ToIntOrZero
	/// turns into 0 or less are ignored. Extra values beyond the row count are dropped. Any
	/// exception is swallowed, and SaveChartColors then does not run.
	/// </summary>
	private void ApplyChartColors(string colors)
	{
		char[] separator = new char[] { ':' };
		try
		{
			string[] colorValues = colors?.Split(separator);
			if (colorValues != null)
			{
				int i;
				int win32Color;
				for (i = 0; i < gridChart.Rows.Count; i++)
				{
					if (i >= colorValues.Length)
					{
						break;
					}
					if (!string.IsNullOrEmpty(colorValues[i]))
					{
						win32Color = AppHelpers.ToIntOrZero(colorValues[i]);
						if (win32Color > 0)
						{
							gridChart.Rows[i].Cells[0].Value = ColorTranslator.FromWin32(win32Color);
						}
					}
				}
				SaveChartColors();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// The limits are set before Value, so the default of 25 lies within 10..60 when assigned.
	/// Events are wired last.
	/// </summary>
	private void InitializeChartSettings()
	{
		CreateChartFavoritesControl();
		InitChartGrid();
		CreateScenarioGrid();
		InitScenarioGrid(scenarioGrid);
		numChartSize.Minimum = new decimal(10);
		numChartSize.Maximum = new decimal(60);
		numChartSize.Value = new decimal(25);
		WireChartEvents();
	}

	/// <summary>
	/// Resets the style list to three localized entries and selects the first.
	/// </summary>
	private void InitializeChartStyleCombo(bool advanced)
	{
		cmbChartStyle.items.Clear();
		cmbChartStyle.items.AddTexts(new string[3]
		{
			Localizer2.GetLocalizedString("202"),
			Localizer2.GetLocalizedString("9283"),
			Localizer2.GetLocalizedString("6518")
		});
		cmbChartStyle.SelectedIndex(0);
	}
}
