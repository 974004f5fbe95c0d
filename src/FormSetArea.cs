/*
 * Measures the length or area of each shape on the map's current vector layer, shows the results
 * in a grid and writes them to the shapes' Length or Area attribute. The dialog opens with a
 * compact settings page (pnlMain), whose layout the constructor and load handler size and fill
 * from the map units, project unit system and layer kind. Apply measures and writes in one step,
 * then shows a report and closes. Analyze first lists the measurements, switches the form to the
 * results page, and a second click of the same button writes the listed values back by looking
 * shapes up by name. While results are shown, grid selection is mirrored to the map.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

#endregion

public class FormSetArea : HelpAwareForm
{
	private const int NameColumn = 0;

	private const int MeasuredColumn = 2;

	private const int NewValueColumn = 3;

	private const int UnitsMeters = 0;

	private const int UnitsFeet = 1;

	private const int UnitsDegrees = 2;

	private const int UnitsUnknown = 3;

	private FormMain formMain;

	/// <summary>
	/// Header templates for area mode; index 2 is formatted with the map-unit text and indexes 1
	/// and 3 with the project-unit text by AddColumns.
	/// </summary>
	private readonly string[] areaColumnHeaders = new string[] { Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("6902"), Localizer2.GetLocalizedString("6903"), Localizer2.GetLocalizedString("6904") };

	/// <summary>
	/// Header templates for length mode, formatted the same way as areaColumnHeaders.
	/// </summary>
	private readonly string[] lengthColumnHeaders = new string[] { Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("6905"), Localizer2.GetLocalizedString("6906"), Localizer2.GetLocalizedString("6907") };

	/// <summary>
	/// Map-unit code set by UpdateMapUnits: 0 meters, 1 feet, 2 degrees, 3 unknown; 2 also selects
	/// six-decimal rounding of measurements.
	/// </summary>
	private int mapUnits;

	/// <summary>
	/// True when the current layer's name passes formMain.IsKindFiveName; chooses lengths over
	/// areas everywhere in the form.
	/// </summary>
	private bool isLengthMode;

	/// <summary>
	/// When true, shapes are resolved through the runoff settings' GetShape instead of the default
	/// lookups, both for selection and for ApplyResults in area mode.
	/// </summary>
	private bool isOverlayLayer;

	private TatukGIS.NDK.TGIS_LayerVector layer;

	/// <summary>
	/// Unit text for the measured column header; in area mode it is replaced by the squared-unit
	/// strings after mapUnitsText is captured.
	/// </summary>
	private string valueUnits;

	/// <summary>
	/// Plain map-unit name, kept separate from valueUnits so the spec label and report header show
	/// the length-form unit even in area mode.
	/// </summary>
	private string mapUnitsText;

	/// <summary>
	/// Set on every grid selection change and cleared by SelectShapes, so the map is updated once
	/// per mouse or key gesture rather than once per item.
	/// </summary>
	private bool selectionChanged;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Label lblMapUnits;

	private System.Windows.Forms.Label label2;

	private NButton btnAnalyze;

	private NButton btnCancel;

	private NButton btnEdit;

	private NCheckBox chkSelectedOnly;

	private System.Windows.Forms.Label lblTitle;

	private System.Windows.Forms.Label lblSpec;

	private System.Windows.Forms.Panel pnlResults;

	private NCheckBox chkCenterSelection;

	private System.Windows.Forms.Label lblResultsSummary;

	private NButton btnReport;

	private NButton btnCopy;

	private NButton btnApply;

	private NCommand optionsPopupCommand;

	private NListView grid;

	private System.Windows.Forms.Panel pnlMain;

	private TimedContextMenu contextMenu;

	public FormSetArea(FormMain mainForm)
    {
        this.HelpTopic = 76;
        this.InitializeComponent();
		this.setText();
		this.lblTitle.Text = string.Empty;
		this.lblSpec.Text = string.Empty;
		this.lblResultsSummary.Text = string.Empty;
		this.formMain = mainForm;
		base.Owner = mainForm;
		FormMain.ApplyButtonTheme(this);
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			this.lblTitle.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, System.Drawing.FontStyle.Bold);
		}
		// Shrinks the designer size to the settings page; with designer coordinates btnCancel
		// spans 313..388 by 162..185, giving a client size of 400 by 197.
		this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
	}

	/// <summary>
	/// Localizes the fixed captions; the title, spec and results labels are filled later in the
	/// load handler.
	/// </summary>
	protected override void setText()
	{
		this.lblMapUnits.Text = Localizer2.GetLocalizedString("6908");
		this.label2.Text = Localizer2.GetLocalizedString("854");
		this.btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		this.btnEdit.Text = Localizer2.GetLocalizedString("6909");
		this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
		this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		this.btnReport.Text = Localizer2.GetLocalizedString("1360");
		this.btnCopy.Text = Localizer2.GetLocalizedString("451");
		this.btnApply.Text = Localizer2.GetLocalizedString("31");
		this.Text = Localizer2.GetLocalizedString("6910");
		this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
	}

	private void FormSetArea_Load(object sender, System.EventArgs e)
    {
        try
        {
            NUIManager.ApplyPalette(this);
            this.BackColor = NUIManager.Palette.Control;
            // Map units must be configured and read before valueUnits is chosen below; passing
            // false skips the header update because the grid has no columns until AddColumns runs.
            ShapeMeasures.ConfigureMapUnits();
            this.UpdateMapUnits(false);
            // lblMapUnits is AutoSize, so the Edit button is placed 6 pixels past the label's new
            // width.
            int x = this.lblMapUnits.Location.X + this.lblMapUnits.Width + 6;
			this.btnEdit.Location = new System.Drawing.Point(x, this.btnEdit.Location.Y);
			// An explicit cast: a non-vector current layer throws here and lands in the catch,
			// which shows the error dialog and leaves the labels empty.
			this.layer = (TatukGIS.NDK.TGIS_LayerVector)this.formMain.GetCurrentLayer();
			this.isLengthMode = this.formMain.IsKindFiveName(layer.Name);
			this.isOverlayLayer = this.formMain.GetRunoffSettings().IsSubcatchmentLayer(layer);
			if (this.isLengthMode)
			{
				this.Text = Localizer2.GetLocalizedString("6911");
			}
			else
			{
				this.Text = Localizer2.GetLocalizedString("6912");
			}
			// The selected-only option is enabled only when the layer has a selection; the Process
			// methods honour it only while it is both enabled and checked.
			if (AppHelpers.HasSelectedShapes(this.layer))
			{
				this.chkSelectedOnly.Enabled = true;
				this.chkSelectedOnly.Checked = true;
			}
			else
			{
				this.chkSelectedOnly.Enabled = false;
			}
			// Project-unit text for the spec label and the new-value column, chosen by the
			// project's unit system; area mode overrides it below.
			string text;
			if (this.formMain.GetActiveProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
			{
				text = AppConstants.ApplyLabel;
			}
			else
			{
				text = AppConstants.CancelLabel;
			}
			if (this.mapUnits == 1)
			{
				this.valueUnits = AppConstants.CancelLabel;
			}
			else if (this.mapUnits == 0)
			{
				this.valueUnits = AppConstants.ApplyLabel;
			}
			else if (this.mapUnits == 2)
			{
				this.valueUnits = Localizer2.GetLocalizedString("3253");
			}
			else
			{
				this.valueUnits = Localizer2.GetLocalizedString("500");
			}
			this.mapUnitsText = this.valueUnits;
			// Area mode swaps in the squared-unit strings for both the project and map units;
			// degrees and unknown keep the same text as length mode.
			if (!this.isLengthMode)
			{
				if (this.formMain.GetActiveProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
				{
					text = Localizer2.GetLocalizedString("7996");
				}
				else
				{
					text = Localizer2.GetLocalizedString("7995");
				}
				if (this.mapUnits == 1)
				{
					this.valueUnits = Localizer2.GetLocalizedString("8004");
				}
				else if (this.mapUnits == 0)
				{
					this.valueUnits = Localizer2.GetLocalizedString("8005");
				}
				else if (this.mapUnits == 2)
				{
					this.valueUnits = Localizer2.GetLocalizedString("3253");
				}
				else
				{
					this.valueUnits = Localizer2.GetLocalizedString("500");
				}
			}
			text = text.Trim();
			string areaTitle = Localizer2.GetLocalizedString("6898");
			string areaSpec = Localizer2.GetLocalizedString("6899");
			string lengthTitle = Localizer2.GetLocalizedString("6900");
			string lengthSpec = Localizer2.GetLocalizedString("6901");
			if (this.isLengthMode)
			{
				this.lblTitle.Text = lengthTitle;
				this.lblSpec.Text = string.Format(lengthSpec, this.mapUnitsText, text);
			}
			else
			{
				this.lblTitle.Text = areaTitle;
				this.lblSpec.Text = string.Format(areaSpec, this.mapUnitsText, text);
			}
			// Columns are created only here, after all unit texts are known; UpdateMapUnits(true)
			// and the Process methods depend on column 2 existing.
			this.AddColumns(text);
			AppHelpers.StyleListView(this.grid);
			this.pnlResults.Visible = false;
			this.btnCopy.Visible = false;
			this.btnReport.Visible = false;
			AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
			AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
			this.ApplyEngineTerms();
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Under the EPANET engine, replaces one display term with the engine's inlet label: the window
	/// caption in its original case and the title and spec labels in lower case.
	/// </summary>
	private void ApplyEngineTerms()
	{
		if (this.formMain.IsEpanetEngine())
		{
			string oldTerm = AppConstants.DisplayLabels()[5];
			string newTerm = ModelConstants.InletLabelList()[3];
			if (oldTerm != newTerm)
			{
				this.Text = this.Text.Replace(oldTerm, newTerm);
				oldTerm = oldTerm.ToLower();
				newTerm = newTerm.ToLower();
				this.lblTitle.Text = this.lblTitle.Text.Replace(oldTerm, newTerm);
				this.lblSpec.Text = this.lblSpec.Text.Replace(oldTerm, newTerm);
			}
		}
	}

	/// <summary>
	/// Lower-cases both terms, so only lower-case occurrences in text are replaced; returns text
	/// unchanged for other engines or when the terms match.
	/// </summary>
	internal static string ReplaceInletTerm(string text)
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			string oldTerm = AppConstants.DisplayLabels()[5].ToLower();
			string newTerm = ModelConstants.InletLabelList()[3].ToLower();
			if (oldTerm != newTerm)
			{
				text = text.Replace(oldTerm, newTerm);
			}
		}
		return text;
	}

	/// <summary>
	/// Same pattern as ReplaceInletTerm, using the toolbar label and the engine's outlet label.
	/// </summary>
	internal static string ReplaceOutletTerm(string text)
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			string oldTerm = AppConstants.ToolbarLabels()[5].ToLower();
			string newTerm = ModelConstants.OutletLabelList()[3].ToLower();
			if (oldTerm != newTerm)
			{
				text = text.Replace(oldTerm, newTerm);
			}
		}
		return text;
	}

	/// <summary>
	/// Builds the four grid columns; column 0 sorts as text and the rest numerically, which is why
	/// measured values are stored as plain numbers.
	/// </summary>
	private void AddColumns(string units)
	{
		string[] headers;
		if (this.isLengthMode)
		{
			headers = this.lengthColumnHeaders;
		}
		else
		{
			headers = this.areaColumnHeaders;
		}
		for (int i = 0; i < headers.Length; i++)
		{
			string text;
			if (i == 0)
			{
				text = headers[i];
			}
			else if (i == 2)
			{
				text = string.Format(headers[i], this.valueUnits);
			}
			else
			{
				text = string.Format(headers[i], units);
			}
			this.grid.Columns.Add("col" + i, text);
			if (i == 0)
			{
				this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.TextBeforeImage, null, new NPadding(4, 2, 2, 4), true, SortMode.String, true));
			}
			else
			{
				this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.TextBeforeImage, null, new NPadding(4, 2, 2, 4), true, SortMode.Numeric, true));
			}
		}
	}

	/// <summary>
	/// Reads the map's unit kind into mapUnits and lblMapUnits; with updateHeader, rewrites only
	/// the measured column's header, using short unit text ("ft", "m", "deg") rather than the
	/// localized valueUnits used at load.
	/// </summary>
	private void UpdateMapUnits(bool updateHeader)
	{
		switch (this.formMain.genum0_0)
		{
		case FieldCatalog.MapUnitKind.Feet:
			this.mapUnits = 1;
			this.lblMapUnits.Text = Localizer2.GetLocalizedString("1822");
			break;
		case FieldCatalog.MapUnitKind.Meters:
			this.mapUnits = 0;
			this.lblMapUnits.Text = Localizer2.GetLocalizedString("1823");
			break;
		case FieldCatalog.MapUnitKind.Degrees:
			this.mapUnits = 2;
			this.lblMapUnits.Text = Localizer2.GetLocalizedString("1824");
			break;
		case FieldCatalog.MapUnitKind.Unknown:
			this.mapUnits = 3;
			this.lblMapUnits.Text = Localizer2.GetLocalizedString("202");
			break;
		}
		if (updateHeader)
		{
			string arg;
			string[] headers;
			if (this.isLengthMode)
			{
				if (this.mapUnits == 1)
				{
					arg = "ft";
				}
				else if (this.mapUnits == 0)
				{
					arg = "m";
				}
				else if (this.mapUnits == 2)
				{
					arg = "deg";
				}
				else
				{
					arg = "unknown";
				}
				headers = this.lengthColumnHeaders;
			}
			else
			{
				if (this.mapUnits == 1)
				{
					arg = FieldCatalog.AreaUnitFeet();
				}
				else if (this.mapUnits == 0)
				{
					arg = FieldCatalog.AreaUnitMeters();
				}
				else if (this.mapUnits == 2)
				{
					arg = "deg";
				}
				else
				{
					arg = "unknown";
				}
				headers = this.areaColumnHeaders;
			}
			arg = string.Format(headers[2], arg);
			this.grid.Columns[2].Text = arg;
		}
	}

	/// <summary>
	/// Measures and writes in one pass, unless method_0 or method_1 of the realtime run manager
	/// returns true, in which case only its help is shown.
	/// </summary>
	private void btnApply_Click(object sender, System.EventArgs e)
	{
		if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
		{
			try
			{
				AppHelpers.ShowWaitCursor();
				if (this.isLengthMode)
				{
					// A true result from PromptFields aborts; the finally still resets the cursor
					// but the return skips Close, so the form stays open.
					if (this.PromptFields(this.layer, "Length"))
					{
						return;
					}
					this.ProcessLengths(this.layer, true);
				}
				else
				{
					if (this.PromptFields(this.layer, "Area"))
					{
						return;
					}
					this.ProcessAreas(this.layer, true);
				}
				// Refreshes status, map view and attributes after the writes; the hydraulic groups
				// are refreshed only for lengths because slopes were also recalculated.
				this.formMain.RefreshStatusSafe(true);
				this.formMain.RefreshStableView();
				this.formMain.RefreshAttributesAsync();
				if (this.isLengthMode)
				{
					this.formMain.HydraulicPanel.RefreshAllGroups();
				}
				this.ShowReport();
			}
			finally
			{
				AppHelpers.ResetCursor();
			}
			this.Close();
			return;
		}
		this.formMain.GetRealtimeRunManager().ShowHelp();
	}

	/// <summary>
	/// Two-stage button: the first click lists measurements without writing and sets the button
	/// text to AppConstants.ErrorDialogTitle; that text then routes the next click to ApplyResults.
	/// </summary>
	private void btnAnalyze_Click(object sender, System.EventArgs e)
	{
		if (this.btnAnalyze.Text == AppConstants.ErrorDialogTitle)
		{
			if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
			{
				// The button is disabled after applying so the same rows cannot be written twice;
				// the cancel button's text changes to AppConstants.WarningDialogTitle.
				this.ApplyResults();
				this.btnAnalyze.Enabled = false;
				this.btnCancel.Text = AppConstants.WarningDialogTitle;
				return;
			}
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		else
		{
			try
			{
				AppHelpers.ShowWaitCursor();
				if (this.isLengthMode)
				{
					if (this.PromptFields(this.layer, "Length"))
					{
						return;
					}
					this.ProcessLengths(this.layer, false);
				}
				else
				{
					if (this.PromptFields(this.layer, "Area"))
					{
						return;
					}
					this.ProcessAreas(this.layer, false);
				}
				// Switches to the results page: the Analyze and Cancel buttons move to the right
				// of Report, each 6 pixels apart, and the client size is recomputed from Cancel's
				// new bounds.
				this.pnlResults.BringToFront();
				this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
				int x = this.btnReport.Bounds.Right + 6;
				this.btnAnalyze.Location = new System.Drawing.Point(x, this.btnReport.Location.Y);
				x = this.btnAnalyze.Bounds.Right + 6;
				this.btnCancel.Location = new System.Drawing.Point(x, this.btnReport.Location.Y);
				this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
				this.pnlResults.Visible = true;
				this.btnCopy.Visible = true;
				this.btnReport.Visible = true;
				this.pnlMain.Visible = false;
				this.btnApply.Visible = false;
				this.Refresh();
				this.btnAnalyze.Text = AppConstants.ErrorDialogTitle;
				// Centers the larger form on the primary screen's working area, e.g. a
				// 1920-pixel-wide area and a 600-pixel-wide form give x = 660.
				x = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
				int y = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
				this.Location = new System.Drawing.Point(x, y);
				if (this.isLengthMode)
				{
					this.lblResultsSummary.Text = FormSetArea.ReplaceInletTerm(string.Format(Localizer2.GetLocalizedString("6913"), this.grid.Items.Count));
				}
				else
				{
					this.lblResultsSummary.Text = string.Format(Localizer2.GetLocalizedString("6914"), this.grid.Items.Count);
				}
			}
			finally
			{
				AppHelpers.ResetCursor();
			}
			return;
		}
	}

	/// <summary>
	/// Wraps one field name in an array for formMain.PromptExpressionFields; a true return makes
	/// both callers stop before processing.
	/// </summary>
	private bool PromptFields(TatukGIS.NDK.TGIS_LayerVector vectorLayer, string fieldName)
	{
		string[] fieldsToCheck = new string[]
		{
			fieldName
		};
		return this.formMain.PromptExpressionFields(this.Text, vectorLayer, fieldsToCheck, this);
	}

	/// <summary>
	/// Fills one grid row per shape (name, stored Length, rounded measurement, formatted new value)
	/// and, when apply is true, writes the new value and recalculates slope for each shape.
	/// </summary>
	private void ProcessLengths(TatukGIS.NDK.TGIS_LayerVector vectorLayer, bool apply)
	{
		if (vectorLayer == null)
		{
			return;
		}
		int index = 0;
		// Returns without adding rows when the layer has no field named Length, compared
		// case-insensitively after trimming.
		while (index < vectorLayer.Fields.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(vectorLayer.FieldInfo(index).Name, "Length"))
		{
			index++;
		}
		if (index >= vectorLayer.Fields.Count)
		{
			return;
		}
		StringBuilder log = new StringBuilder();
		List<PCSWMM.LyrProp.TField> lengthFields = LayerFieldConfig.GetFieldsByAttribute(vectorLayer, "Length");
		List<PCSWMM.LyrProp.TField> slopeFields = LayerFieldConfig.GetFieldsByAttribute(vectorLayer, "Slope");
		bool isFirst = true;
		List<long> shapeIds;
		if (this.chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked)
		{
			shapeIds = AppHelpers.GetSelectedShapeIds(vectorLayer);
		}
		else
		{
			shapeIds = AppHelpers.GetAllShapeIds(vectorLayer);
		}
		bool hasValidConduits = this.formMain.HasValidConduits();
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6915"), shapeIds.Count, false);
		index = 0;
		while (index < shapeIds.Count)
		{
			TatukGIS.NDK.TGIS_Shape shape = vectorLayer.GetShape(shapeIds[index]);
			shape = shape.MakeEditable();
			// With the mesh builder's bool_4 set under the SWMM engine, shapes tagged "2D" or "2D
			// OUT" are skipped without a row or a progress step.
			if (this.formMain.GetMeshBuilder().bool_4 && this.formMain.IsSwmmEngine())
			{
				string tag = AppHelpers.GetShapeFieldString(shape, "TAG");
				if (tag == "2D" || tag == "2D OUT")
				{
					index++;
					continue;
				}
			}
			bool unitsChanged;
			// Only the first shape's unitsChanged flag is checked; when it is set the measured
			// header is retitled with AppConstants.ApplyLabel.
			double measured = AppHelpers.GetShapeLength(shape, out unitsChanged);
			if (isFirst)
			{
				isFirst = false;
				if (unitsChanged)
				{
					this.grid.Columns[2].Text = string.Format(this.lengthColumnHeaders[2], AppConstants.ApplyLabel);
				}
			}
			// Degrees keep six decimals and other units two, so 12.34567 m shows as 12.35 while
			// 0.0001234567 degrees shows as 0.000123.
			if (this.mapUnits == 2)
			{
				measured = System.Math.Round(measured, 6);
			}
			else
			{
				measured = System.Math.Round(measured, 2);
			}
			string value = (shape != null) ? ShapeExtensions.GetName(shape) : null;
			string storedValue = AppHelpers.GetShapeFieldString(shape, "Length");
			string unitsText = ShapeMeasures.FormatLength(shape);
			ListViewItem listViewItem = new ListViewItem(value);
			listViewItem.SubItems.Add(storedValue);
			listViewItem.SubItems.Add(measured.ToString());
			listViewItem.SubItems.Add(unitsText);
			this.grid.Items.Add(listViewItem);
			// Column 3 and the written attribute both come from ShapeMeasures.FormatLength, so
			// ApplyResults later writes exactly the text shown in the grid.
			if (apply)
			{
				this.formMain.SetShapeAttribute(shape, "Length", unitsText, true, lengthFields, false);
				this.formMain.AppendSlopeForShape(shape, log, hasValidConduits, slopeFields);
			}
			progress.Increment(0);
			index++;
		}
		if (apply)
		{
			this.formMain.AddFieldExpression(vectorLayer, "Length");
		}
		progress.Finish();
		// Splits the grid width, less 18 pixels, evenly with integer division: a 536-pixel grid
		// with four columns gives 518 / 4 = 129 per column.
		int columnWidth = (this.grid.Width - 18) / this.grid.Columns.Count;
		index = 0;
		while (index < this.grid.Columns.Count)
		{
			this.grid.Columns[index].Width = columnWidth;
			index++;
		}
		// Slope messages collected by AppendSlopeForShape are shown only when at least one was
		// written.
		if (log.Length > 0)
		{
			this.formMain.WriteLogMessage(log.ToString(), Localizer2.GetLocalizedString("1223"));
		}
	}

	/// <summary>
	/// Area counterpart of ProcessLengths: requires an Area field, has no 2D skip and no slope
	/// step, and writes ShapeMeasures.FormatArea text.
	/// </summary>
	private void ProcessAreas(TatukGIS.NDK.TGIS_LayerVector vectorLayer, bool apply)
	{
		if (vectorLayer == null)
		{
			return;
		}
		int index = 0;
		while (index < vectorLayer.Fields.Count && !AppHelpers.EqualsIgnoreCaseTrimmed(vectorLayer.FieldInfo(index).Name, "Area"))
		{
			index++;
		}
		if (index >= vectorLayer.Fields.Count)
		{
			return;
		}
		bool isFirst = true;
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6916"), this.formMain.GetProject().Lists[3].Count, false);
		List<PCSWMM.LyrProp.TField> areaFields = LayerFieldConfig.GetFieldsByAttribute(vectorLayer, "Area");
		List<long> shapeIds;
		if (this.chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked)
		{
			shapeIds = AppHelpers.GetSelectedShapeIds(vectorLayer);
		}
		else
		{
			shapeIds = AppHelpers.GetAllShapeIds(vectorLayer);
		}
		index = 0;
		while (index < shapeIds.Count)
		{
			TatukGIS.NDK.TGIS_Shape shape = vectorLayer.GetShape(shapeIds[index]);
			shape = shape.MakeEditable();
			bool unitsChanged;
			double measured = AppHelpers.GetShapeArea(shape, out unitsChanged);
			if (isFirst)
			{
				isFirst = false;
				if (unitsChanged)
				{
					// Only the first shape's flag matters here too; the header is retitled with
					// AppConstants.NoLabel.
					this.grid.Columns[2].Text = string.Format(this.areaColumnHeaders[2], AppConstants.NoLabel);
				}
			}
			if (this.mapUnits == 2)
			{
				measured = System.Math.Round(measured, 6);
			}
			else
			{
				measured = System.Math.Round(measured, 2);
			}
			string value = (shape != null) ? ShapeExtensions.GetName(shape) : null;
			string storedValue = AppHelpers.GetShapeFieldString(shape, "Area");
			string unitsText = ShapeMeasures.FormatArea(shape);
			ListViewItem listViewItem = new ListViewItem(value);
			listViewItem.SubItems.Add(storedValue);
			listViewItem.SubItems.Add(measured.ToString());
			listViewItem.SubItems.Add(unitsText);
			this.grid.Items.Add(listViewItem);
			if (apply)
			{
				this.formMain.SetShapeAttribute(shape, "Area", unitsText, true, areaFields, false);
			}
			progress.Increment(0);
			index++;
		}
		if (apply)
		{
			this.formMain.AddFieldExpression(vectorLayer, "Area");
		}
		progress.Finish();
		int columnWidth = (this.grid.Width - 18) / this.grid.Columns.Count;
		index = 0;
		while (index < this.grid.Columns.Count)
		{
			this.grid.Columns[index].Width = columnWidth;
			index++;
		}
	}

	/// <summary>
	/// After the coordinate-system dialog, re-reads the map units and retitles the measured column;
	/// valueUnits, mapUnitsText and the spec label keep the values set at load.
	/// </summary>
	private void btnEdit_Click(object sender, System.EventArgs e)
	{
		this.formMain.MapPanel.ShowCoordinateSystemDialog();
		this.UpdateMapUnits(true);
		int x = this.lblMapUnits.Location.X + this.lblMapUnits.Width + 6;
		this.btnEdit.Location = new System.Drawing.Point(x, this.btnEdit.Location.Y);
	}

	/// <summary>
	/// Copies the headers and rows as text through the FormCheckOutlet helpers; blocked only by
	/// method_0, not method_1.
	/// </summary>
	private void btnCopy_Click(object sender, System.EventArgs e)
	{
		if (this.formMain.GetRealtimeRunManager().method_0())
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		StringBuilder clipboardText = new StringBuilder();
		FormCheckOutlet.AppendColumnHeaders(this.grid, clipboardText);
		FormCheckOutlet.AppendRowValues(this.grid, clipboardText);
		System.Windows.Forms.Clipboard.SetText(clipboardText.ToString());
		this.grid.Focus();
	}

	private void btnReport_Click(object sender, System.EventArgs e)
	{
		if (this.formMain.GetRealtimeRunManager().method_0())
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		this.ShowReport();
		this.grid.Focus();
	}

	/// <summary>
	/// Errors here are written to the console rather than shown, so a failed map selection does not
	/// interrupt the grid.
	/// </summary>
	private void grid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
	{
        try
        {
            if (this.selectionChanged)
            {
                this.SelectShapes();
            }
            if (e != null)
            {
                if (e.Button == MouseButtons.Right)
                { 
					this.contextMenu.Show(sender, Cursor.Position);
                }
            }
        }
        catch (System.Exception ex)
        {
            Console.Write(ex.ToString());
        }
	}

	private void grid_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		if (this.selectionChanged)
		{
			this.SelectShapes();
		}
	}

	private void grid_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		this.selectionChanged = true;
	}

	/// <summary>
	/// Clears the flag before processing so a new selection change during processing is not lost;
	/// overlay layers pass the stored layer to the runoff lookup.
	/// </summary>
	private void SelectShapes()
	{
		this.selectionChanged = false;
		ShapeSelection selection = new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null);
		if (this.isOverlayLayer)
		{
			Func<ListViewItem, TatukGIS.NDK.TGIS_Shape> selector = this.formMain.GetRunoffSettings().GetShape;
			selection.ProcessSelectedShapes(selector, this.layer, null);
			return;
		}
		selection.ProcessSelectedShapes(selection.GetShapeByItem, null, null);
	}

	/// <summary>
	/// Builds header, column titles, a dashed separator and the rows; an empty grid shows a message
	/// with a Hand icon instead.
	/// </summary>
	private void ShowReport()
	{
		if (this.grid.Items.Count > 0)
		{
			StringBuilder report = new StringBuilder();
			this.AppendReportHeader(report);
			FormCheckOutlet.AppendColumnHeaders(this.grid, report);
			report.AppendLine("----------------------------------------------------------------------");
			FormCheckOutlet.AppendRowValues(this.grid, report);
			this.ShowReportText(report);
			return;
		}
		FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6921"), System.Windows.Forms.MessageBoxIcon.Hand);
	}

	private void ShowReportText(StringBuilder builder)
	{
		FormTextEditor formTextEditor = new FormTextEditor(this.formMain, true, this.Text)
		{
			showActionButton = false
		};
		formTextEditor.SetEditorText(builder.ToString());
		formTextEditor.ShowDialog();
	}

	/// <summary>
	/// The second header line is formatted with the row count as {0} and the map-unit name as {1}.
	/// </summary>
	private void AppendReportHeader(StringBuilder builder)
	{
		string captionText;
		if (this.isLengthMode)
		{
			captionText = Localizer2.GetLocalizedString("6917");
		}
		else
		{
			captionText = Localizer2.GetLocalizedString("6918");
		}
		builder.AppendLine(AppHelpers.BuildCopyrightLine(captionText, this.formMain.gclass1_0.string_124));
		if (this.isLengthMode)
		{
			captionText = FormSetArea.ReplaceInletTerm(Localizer2.GetLocalizedString("6919"));
		}
		else
		{
			captionText = Localizer2.GetLocalizedString("6920");
		}
		builder.AppendLine(string.Format(captionText, this.grid.Items.Count, this.mapUnitsText));
	}

	/// <summary>
	/// Writes the grid's column 3 text back to shapes found by the name in column 0; shapes that
	/// cannot be found are logged and skipped, and the log is shown after all rows.
	/// </summary>
	private void ApplyResults()
    {
        List<PCSWMM.LyrProp.TField> valueFields = null;
        List<PCSWMM.LyrProp.TField> slopeFields = null;
        TatukGIS.NDK.TGIS_LayerVector targetLayer = null;
        StringBuilder log = new StringBuilder();
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("6416"), this.grid.Items.Count, false);
        slopeFields = null;
        if (this.isLengthMode)
        {
            slopeFields = LayerFieldConfig.GetFieldsByAttribute(this.layer, "Slope");
        }
        bool hasValidConduits = this.formMain.HasValidConduits();
        for (int i = 0; i < this.grid.Items.Count; i++)
        {
            string name = this.grid.Items[i].SubItems[0].Text;
            string newValue = this.grid.Items[i].SubItems[3].Text;
            TatukGIS.NDK.TGIS_Shape shape;
            if (this.isLengthMode)
            {
                shape = this.formMain.gclass27_0.method_64(name);
                if (shape == null)
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("6417"), name));
                    continue;
                }
                // The target layer and its field list are taken from the first shape found and
                // reused for every later row.
                if (targetLayer == null)
                {
                    targetLayer = shape.Layer;
                }
                shape = shape.MakeEditable();
                if (valueFields == null)
                {
                    valueFields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Length");
                }
                this.formMain.SetShapeAttribute(shape, "Length", newValue, true, valueFields, false);
                this.formMain.AppendSlopeForShape(shape, log, hasValidConduits, slopeFields);
            }
            else{
                if (this.isOverlayLayer)
                {
                    shape = this.formMain.GetRunoffSettings().GetShape(name);
                }
                else
                {
                    shape = this.formMain.gclass27_0.method_55(name);
                }
                if (shape == null)
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("2658"), name));
                    continue;
                }
                if (targetLayer == null)
                {
                    targetLayer = shape.Layer;
                }
                shape = shape.MakeEditable();
                if (valueFields == null)
                {
                    valueFields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Area");
                }
                this.formMain.SetShapeAttribute(shape, "Area", newValue, true, valueFields, false);
            }
            progress.Increment(0);
        }
        // Registers the field expression on the layer of the first found shape, then refreshes the
        // same views as the Apply button.
        if (this.isLengthMode)
        {
            this.formMain.AddFieldExpression(targetLayer, "Length");
        }
        else{
            this.formMain.AddFieldExpression(targetLayer, "Area");
        }
        progress.Finish();
        this.formMain.RefreshStatusSafe(true);
        this.formMain.RefreshStableView();
        this.formMain.RefreshAttributesAsync();
        if (this.isLengthMode)
        {
            this.formMain.HydraulicPanel.RefreshAllGroups();
        }
        string logText = log.ToString();
        if (!string.IsNullOrEmpty(logText))
        {
            this.formMain.WriteLogMessage(logText, Localizer2.GetLocalizedString("1223"));
        }
    }

	private void chkCenterSelection_CheckedChanged(object sender, System.EventArgs e)
	{
		if (this.chkCenterSelection.Checked)
		{
			this.formMain.ZoomToLayers(true);
		}
		this.grid.Focus();
	}

    /// <summary>
    /// Handles Select All (also Ctrl+A): selecting every row raises selection changes that set
    /// selectionChanged, so the map selection is updated once afterwards.
    /// </summary>
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		for (int i = 0; i < this.grid.Items.Count; i++)
		{
			this.grid.Items[i].Selected = true;
		}
		this.grid.Refresh();
		if (this.selectionChanged)
		{
			this.SelectShapes();
		}
		this.grid.Focus();
	}

	/// <summary>
	/// Clears the command's shortcut and the owner and disposes the context menu before the form
	/// closes.
	/// </summary>
	private void FormSetArea_FormClosing(object sender, FormClosingEventArgs e)
	{
		this.optionsPopupCommand.Properties.Shortcut = null;
		base.Owner = null;
		AppHelpers.DisposeContextMenu(this.contextMenu);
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
	/// Designer layout; the 1142 by 481 client size is replaced in the constructor and again after
	/// analysis, and pnlResults starts off to the right until it is moved into place.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblMapUnits = new System.Windows.Forms.Label();
		this.label2 = new System.Windows.Forms.Label();
		this.btnAnalyze = new NButton();
		this.btnCancel = new NButton();
		this.btnEdit = new NButton();
		this.chkSelectedOnly = new NCheckBox();
		this.lblTitle = new System.Windows.Forms.Label();
		this.lblSpec = new System.Windows.Forms.Label();
		this.pnlResults = new System.Windows.Forms.Panel();
		this.grid = new NListView();
		this.chkCenterSelection = new NCheckBox();
		this.lblResultsSummary = new System.Windows.Forms.Label();
		this.btnReport = new NButton();
		this.btnCopy = new NButton();
		this.btnApply = new NButton();
		this.contextMenu = new TimedContextMenu();
		this.optionsPopupCommand = new NCommand();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.pnlResults.SuspendLayout();
		this.pnlMain.SuspendLayout();
		base.SuspendLayout();
		this.lblMapUnits.AutoSize = true;
		this.lblMapUnits.Location = new System.Drawing.Point(87, 104);
		this.lblMapUnits.Name = "lblMapUnits";
		this.lblMapUnits.Size = new System.Drawing.Size(34, 13);
		this.lblMapUnits.TabIndex = 0;
		this.lblMapUnits.Text = "Meter";
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(25, 104);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(56, 13);
		this.label2.TabIndex = 1;
		this.label2.Text = "Map units:";
		this.btnAnalyze.Location = new System.Drawing.Point(232, 162);
		this.btnAnalyze.Name = "btnAnalyze";
		this.btnAnalyze.Size = new System.Drawing.Size(75, 23);
		this.btnAnalyze.TabIndex = 8;
		this.btnAnalyze.Text = "Analyze...";
		this.btnAnalyze.Click += new System.EventHandler(this.btnAnalyze_Click);
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(313, 162);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.btnCancel.Text = "&Cancel";
		this.btnEdit.Location = new System.Drawing.Point(132, 101);
		this.btnEdit.Name = "btnEdit";
		this.btnEdit.Size = new System.Drawing.Size(75, 23);
		this.btnEdit.TabIndex = 1;
		this.btnEdit.Text = "&Edit";
		this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
		this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		this.chkSelectedOnly.Location = new System.Drawing.Point(28, 136);
		this.chkSelectedOnly.Name = "chkSelectedOnly";
		this.chkSelectedOnly.Size = new System.Drawing.Size(276, 17);
		this.chkSelectedOnly.TabIndex = 2;
		this.chkSelectedOnly.Text = "Selected entities only";
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		this.lblTitle.Location = new System.Drawing.Point(25, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(28, 13);
		this.lblTitle.TabIndex = 15;
		this.lblTitle.Text = "title";
		this.lblSpec.AutoSize = true;
		this.lblSpec.Location = new System.Drawing.Point(25, 39);
		this.lblSpec.Name = "lblSpec";
		this.lblSpec.Size = new System.Drawing.Size(30, 13);
		this.lblSpec.TabIndex = 14;
		this.lblSpec.Text = "spec";
		this.pnlResults.Controls.Add(this.grid);
		this.pnlResults.Controls.Add(this.chkCenterSelection);
		this.pnlResults.Controls.Add(this.lblResultsSummary);
		this.pnlResults.Location = new System.Drawing.Point(465, 15);
		this.pnlResults.Name = "pnlResults";
		this.pnlResults.Size = new System.Drawing.Size(540, 395);
		this.pnlResults.TabIndex = 56;
		this.grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
		this.grid.AlternateRows = true;
		this.grid.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
		this.grid.ForeColor = System.Drawing.Color.Red;
		this.grid.FullRowSelect = true;
		this.grid.GridLines = true;
		this.grid.HeaderHeight = 32;
		this.grid.HideSelection = false;
		this.grid.Location = new System.Drawing.Point(2, 32);
		this.grid.Name = "grid";
		this.grid.Size = new System.Drawing.Size(536, 359);
		this.grid.TabIndex = 4;
		this.grid.UseCompatibleStateImageBehavior = false;
		this.grid.View = System.Windows.Forms.View.Details;
		this.grid.SelectedIndexChanged += new System.EventHandler(this.grid_SelectedIndexChanged);
		this.grid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.grid_KeyUp);
		this.grid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grid_MouseUp);
		this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
		this.chkCenterSelection.Location = new System.Drawing.Point(433, 9);
		this.chkCenterSelection.Name = "chkCenterSelection";
		this.chkCenterSelection.Size = new System.Drawing.Size(107, 17);
		this.chkCenterSelection.TabIndex = 3;
		this.chkCenterSelection.Text = "Center selection";
		this.chkCenterSelection.CheckedChanged += new System.EventHandler(this.chkCenterSelection_CheckedChanged);
		this.lblResultsSummary.AutoSize = true;
		this.lblResultsSummary.Location = new System.Drawing.Point(3, 0);
		this.lblResultsSummary.Name = "lblResultsSummary";
		this.lblResultsSummary.Size = new System.Drawing.Size(29, 13);
		this.lblResultsSummary.TabIndex = 53;
		this.lblResultsSummary.Text = "label";
		this.btnReport.Location = new System.Drawing.Point(313, 416);
		this.btnReport.Name = "btnReport";
		this.btnReport.Size = new System.Drawing.Size(75, 23);
		this.btnReport.TabIndex = 7;
		this.btnReport.Text = "&Report";
		this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
		this.btnCopy.Location = new System.Drawing.Point(232, 416);
		this.btnCopy.Name = "btnCopy";
		this.btnCopy.Size = new System.Drawing.Size(75, 23);
		this.btnCopy.TabIndex = 6;
		this.btnCopy.Text = "Copy";
		this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
		this.btnApply.Location = new System.Drawing.Point(151, 162);
		this.btnApply.Name = "btnApply";
		this.btnApply.Size = new System.Drawing.Size(75, 23);
		this.btnApply.TabIndex = 5;
		this.btnApply.Text = "Apply";
		this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
		this.contextMenu.Commands.AddRange(new NCommand[]
		{
			this.optionsPopupCommand
		});
		this.contextMenu.MenuOptions.ColumnOnLeft = false;
		this.optionsPopupCommand.Properties.Shortcut = new NShortcut(System.Windows.Forms.Keys.A, System.Windows.Forms.Keys.Control);
		this.optionsPopupCommand.Properties.Text = "Select All";
		this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
		this.pnlMain.Controls.Add(this.lblTitle);
		this.pnlMain.Controls.Add(this.lblMapUnits);
		this.pnlMain.Controls.Add(this.label2);
		this.pnlMain.Controls.Add(this.btnEdit);
		this.pnlMain.Controls.Add(this.chkSelectedOnly);
		this.pnlMain.Controls.Add(this.lblSpec);
		this.pnlMain.Location = new System.Drawing.Point(0, 0);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(388, 156);
		this.pnlMain.TabIndex = 61;
		base.AcceptButton = this.btnAnalyze;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(1142, 481);
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.btnApply);
		base.Controls.Add(this.btnReport);
		base.Controls.Add(this.btnCopy);
		base.Controls.Add(this.pnlResults);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnAnalyze);
		base.Name = "FormSetArea";
		this.Text = "Set Area/Length";
		base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSetArea_FormClosing);
		base.Load += new System.EventHandler(this.FormSetArea_Load);
		this.pnlResults.ResumeLayout(false);
		this.pnlResults.PerformLayout();
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		base.ResumeLayout(false);
	}
}
