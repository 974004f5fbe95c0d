/*
 * Previews an attribute-replace: an expression is parsed, evaluated against each chosen shape of a
 * vector layer, and listed in a four-column grid with current value, new value and any error.
 * RunAnalysis gathers cached shape ids, has CollectFieldFlags classify the target field, picks a
 * parser by field type, then calls BuildResults, which runs ValidateShapeValue for each shape that
 * evaluates cleanly. The 18 flags and 3 indexes from CollectFieldFlags are read by position in
 * BuildResults, ValidateShapeValue and RefreshAfterChange, so their order is shared. Static
 * helpers also switch which of two paired fields is expression-computed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

using Nevron.UI.WinForm.Controls;
using Nevron.UI;

using TatukGIS.NDK;

public partial class FormReplace : HelpAwareForm
{
	#region Methods - Events

	/// <summary>
	/// Makes one of RimElev and Depth manual and the other expression-computed on the layers at
	/// ObjectTypeNames indexes 1, 3 and 4. Option1 keeps RimElev manual and computes Depth from
	/// RimDepthFavorite; any other mode keeps Depth manual and computes RimElev, from
	/// DepthSumFavorite for Option2 and RimDepthFavorite otherwise. Returns false at the first
	/// missing layer or field, after earlier layers were already changed.
	/// </summary>
	internal static bool ApplyRimElevMode(LevelKind mode)
	{
		FormMain main = AppContext.MainForm;
		string manualName;
		string computedName;
		if (mode == LevelKind.Option1)
		{
			manualName = "RimElev";
			computedName = "Depth";
		}
		else
		{
			computedName = "RimElev";
			manualName = "Depth";
		}

		for (int i = 1; i <= 4; i++)
		{
			if (i == 2)
				continue;

			TGIS_LayerVector layer = (TGIS_LayerVector)main.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
			if (layer == null)
				return false;

			LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
			PCSWMM.LyrProp.TField computedField = config.GetFieldFromDictionary(computedName);
			PCSWMM.LyrProp.TField manualField = config.GetFieldFromDictionary(manualName);
			if (manualField == null || computedField == null)
				return false;

			manualField.class261_0 = null;
			manualField.Expression = null;
			manualField.DataEntryType = 0;
			computedField.DataEntryType = 2;
			if (mode == LevelKind.Option2)
				computedField.Expression = LayerFieldConfig.DepthSumFavorite;
			else
				computedField.Expression = LayerFieldConfig.RimDepthFavorite;
			config.ResetCache();
		}

		// ShowNotes is false for Option1 and true for every other mode, and that value is what
		// gets stored under General/Update Rim Elev.
		if (mode == LevelKind.Option1)
			main.ShowNotes = false;
		else
			main.ShowNotes = true;

		AppHelpers.WriteRegistryObject(null, "General", "Update Rim Elev", main.ShowNotes);
		return true;
	}

	/// <summary>
	/// Same swap for one layer's Length and Width: Option3 keeps Length manual and computes Width
	/// from WidthFavorite, any other mode keeps Width manual and computes Length from
	/// LengthFavorite. Returns false for a null layer, a missing field or a declined prompt.
	/// </summary>
	private static bool ApplyWidthLengthMode(TGIS_LayerVector layer, LevelKind mode)
	{
		FormMain main = AppContext.MainForm;
		if (layer == null)
			return false;

		LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
		string manualName;
		string computedName;
		if (mode == LevelKind.Option3)
		{
			manualName = "Length";
			computedName = "Width";
		}
		else
		{
			computedName = "Length";
			manualName = "Width";
		}

		PCSWMM.LyrProp.TField computedField = config.GetFieldFromDictionary(computedName);
		PCSWMM.LyrProp.TField manualField = config.GetFieldFromDictionary(manualName);
		if (manualField != null && computedField != null)
		{
			// The prompt appears only when the field about to become computed already has an
			// expression; only button id 0 continues, any other result returns before either field
			// is touched.
			if (computedField.IsExpression)
			{
				string confirmText = Localizer2.GetLocalizedString("8758");
				string cancelText = Localizer2.GetLocalizedString("8759");
				string questionText = Localizer2.GetLocalizedString("8760");
				TaskDialog dialog = new TaskDialog(main);
				dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), string.Format(confirmText, manualField.LongName, computedField.LongName));
				dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(cancelText, manualField.LongName, computedField.LongName));
				dialog.ConfigureDialogWithDetails(null, string.Format(questionText, computedField.LongName), null, TaskDialogButtons.None, 0);
				if (dialog.ShowDialog() != 0)
					return false;
			}

			manualField.DataEntryType = 0;
			manualField.Expression = null;
			computedField.DataEntryType = 2;
			if (mode == LevelKind.Option3)
			{
				computedField.Expression = LayerFieldConfig.WidthFavorite;
				main.IsMapReady = false;
			}
			else
			{
				computedField.Expression = LayerFieldConfig.LengthFavorite;
				main.IsMapReady = true;
			}
			config.ResetCache();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hands the typed expression back instead of running it: after checking that a layer and an
	/// existing attribute are chosen, refusing Name on known layers under SWMM or EPANET, and
	/// confirming a selected-only run, it leaves the field in Tag and the text in Expression and
	/// closes. Exceptions go to the error dialog.
	/// </summary>
	private void btnAutoExpr_Click(object sender, EventArgs e)
	{
		try
		{
			if (cmbLayers.SelectedIndex() >= 0 && tgis_LayerVector_0 != null)
			{
				if (string.IsNullOrEmpty(cmbAttribute.Text))
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("17"), MessageBoxIcon.Error);
					cmbAttribute.Focus();
					return;
				}

				PCSWMM.LyrProp.TField field;
				string fieldname = FormSelect.GetSelectedAttributeName(cmbAttribute);
				field = PCSWMM.LyrProp.TField.FindField(tgis_LayerVector_0, fieldname);
				if (field == null)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("17"), MessageBoxIcon.Error);
					cmbAttribute.Focus();
					return;
				}

				if (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine())
				{
					if (mainForm.IsKnownLayerName(tgis_LayerVector_0.Name) && AppHelpers.EqualsIgnoreCaseTrimmed(fieldname, "Name"))
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8116"), MessageBoxIcon.Hand);
						cmbAttribute.Focus();
						return;
					}
				}

				// LastResult is read from the static FormMessage after ShowDialog returns and
				// before the prompt is disposed; anything but OK aborts without closing.
				if (chkSelectedOnly.Checked)
				{
					var prompt = new FormMessage(Localizer2.GetLocalizedString("465") + "\r\n\r\n" + Localizer2.GetLocalizedString("659"), null, MessageButtons.const_1, MessageBoxIcon.Question);
					prompt.SetYesText(Localizer2.GetLocalizedString("604"));
					prompt.ShowDialog();
					var result = FormMessage.LastResult;
					prompt.Dispose();
					if (result != PCSWMM.Utility.DlgResult.OK)
					{
						return;
					}
				}

				Tag = field;
				Expression = this.txtExpression.Text;
				this.Close();
			}
			else
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
				cmbLayers.Focus();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Two roles: once LayoutResults has relabelled the button to ErrorDialogTitle, a click applies
	/// the preview, provided both realtime-run-manager checks return false, and disables the
	/// button; before that it analyses without applying and switches to the results layout. The
	/// finally block restores the cursor on every exit.
	/// </summary>
	private void btnAnalyze_Click(object sender, EventArgs e)
	{
		if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
		{
			if (mainForm.GetRealtimeRunManager().method_0() == false && mainForm.GetRealtimeRunManager().method_1() == false)
			{
				ApplyChanges();

				mainForm.RefreshViewer();
				btnAnalyze.Enabled = false;
			}

			else
			{
				mainForm.GetRealtimeRunManager().ShowHelp();
			}
			return;
		}

		try
		{
			AppHelpers.ShowWaitCursor();
			bool isRename;
			int skippedCount;
			if (!RunAnalysis(false, out isRename, out skippedCount))
			{
				return;
			}
			LayoutResults(isRename, skippedCount);
			return;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
			return;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Swaps the input panel for the results panel and lays the buttons in one row 6 pixels below
	/// it, right to left from the panel's right edge: Close, Analyze, Report, Back, then AutoExpr.
	/// The client size adds a 12-pixel margin around Close.
	/// </summary>
	private void LayoutResults(bool isRename, int skippedCount)
	{

		HideSuggestion();

		pnlResults.BringToFront();

		int x;
		// Example: with the panel's right edge at 500 and every button 80 wide, Close lands at
		// 420, Analyze at 334, Report at 248, Back at 162 and AutoExpr at 76.
		int y = pnlResults.Bounds.Right - btnClose.Width;
		int top = pnlResults.Bounds.Bottom + 6;
		btnClose.Location = new Point(y, top);

		x = y - btnClose.Width - 6;
		btnAnalyze.Location = new Point(x, top);

		x = x - btnAnalyze.Width - 6;
		btnReport.Location = new Point(x, top);
			
		x = x - btnReport.Width - 6;
		btnBack.Location = new Point(x, top);


		ClientSize = new Size(btnClose.Bounds.Right + 12, btnClose.Bounds.Bottom + 12);

		x = btnBack.Location.X - btnAutoExpr.Width - 6;
		btnAutoExpr.Location = new Point(x, top);

		pnlResults.Visible = true;
		btnReport.Visible = true;
		btnBack.Visible = true;
		pnlMain.Visible = false;
		chkShowAll.Visible = false;
		btnApply.Visible = false;

		pnlMain.Visible = false;

		Refresh();

		// btnAnalyze_Click tests this exact text to decide that the next click applies.
		btnAnalyze.Text = AppConstants.ErrorDialogTitle;
		btnAnalyze.SetHighlighted(true);


		// The caption is a format string taking the row count and the attribute text; a
		// skipped-count sentence is appended when any shape failed.
		string s = Localizer2.GetLocalizedString("1637");
		if (skippedCount > 0)
		{
			s += AppConstants.WordSpacing() + string.Format(Localizer2.GetLocalizedString("6741"), skippedCount);
		}
		// Example: a rename with 2 failed shapes and 10 rows disables the apply button, while an
		// expression run with the same numbers keeps it and adds the apply hint.
		if ((!isRename || skippedCount == 0) && grid.Items.Count > 0)
		{
			s += "\r\n" + Localizer2.GetLocalizedString("2674");
		}
		else
		{
			this.btnAnalyze.Enabled = false;
		}

		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			captionLabel.Text = String.Format(s, (grid.Items.Count.ToString() + PCSWMM.Properties.Resources.aCN), cmbAttribute.Text);
		}
		else
		{
			captionLabel.Text = String.Format(s, grid.Items.Count, cmbAttribute.Text);
		}
	}

	/// <summary>
	/// Evaluates the parser for each id and returns an array in id order: Label is the ID-field
	/// value or uid, Handle the uid, Key the current value, Text the new value or, on failure, the
	/// current or validator-rewritten value, and Tag the error. Entries stay null for missing
	/// shapes or, when flag 16 is set, shapes for which IsAny2DTag holds; FillGrid skips them. An
	/// empty id list returns null.
	/// </summary>
	internal static ObjectEntry[] BuildResults(List<int> indexes, List<bool> flags, TGIS_LayerVector layer, List<long> shapeIds, string fieldName, ExpressionParser parser, out int errorCount)
	{
		FormMain main = AppContext.MainForm;
		bool skipTagged = flags[16];
		errorCount = 0;
		if (shapeIds.Count == 0)
		{
			return null;
		}

		var field = PCSWMM.LyrProp.TField.FindField(layer, fieldName);

		bool onIds;
		TGIS_Shape shape = null;
		string idfieldname;
		if (RadarDataManager.TryFindIdField(layer, out idfieldname))
			onIds = true;
		else
			onIds = false;

		bool isAttribute;
		// AttributeNode is the numeric parser RunAnalysis creates for Float and Number fields;
		// other parsers yield text through GetLabel.
		if (parser is AttributeNode)
			isAttribute = true;
		else
			isAttribute = false;

		ShapeAttributeValidator validator = new ShapeAttributeValidator(main, layer?.Name);

		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("1117"), shapeIds.Count, false);

		// Static parser state is set before the loop so every EvaluateShape call sees this layer
		// and this shape count.
		ExpressionParser.CurrentLayer = layer;
		ConstantCondition.ConstantValue = shapeIds.Count;
		ObjectEntry[] entries = new ObjectEntry[shapeIds.Count];

		main.gclass34_0.PrepareProject();

		for (int i = 0; i < shapeIds.Count; i++)
		{
			progress.Increment(0);

			shape = layer.GetShape(shapeIds[i]);
			if (shape == null)
				continue;
			shape = shape.MakeEditable();

			if (skipTagged && ShapeExtensions.IsAny2DTag(shape))
				continue;

			entries[i] = new ObjectEntry();
			
			if (onIds == true)
				entries[i].Label = AppHelpers.GetShapeFieldString(shape, idfieldname);
			else
				entries[i].Label = shape.Uid.ToString();

			entries[i].Handle = shape.Uid;
			entries[i].Key = AppHelpers.GetShapeFieldString(shape, fieldName);
			entries[i].Text = entries[i].Key;

			parser.EvaluateShape(shape);

			string error;
			string str;

			// The error is checked after evaluation and again after reading the value, since
			// either step can set it; Text then keeps the current value copied from Key.
			if (parser.HasError())
			{
				errorCount++;
				entries[i].Tag = parser.ErrorMessage();
				continue;
			}

			try
			{
				if (isAttribute == true)
				{
					if (field != null)
					{
						str = field.RoundValue(parser.GetValue(0)).ToString() ?? "";
					}
					else
					{
						str = parser.GetValue(0).ToString() ?? "";
					}
				}
				else
					str = parser.GetLabel();

				if (parser.HasError())
				{
					errorCount++;
					entries[i].Tag = parser.ErrorMessage();
					continue;
				}
			}
			catch (Exception exception)
			{
				errorCount++;
				entries[i].Tag = exception.Message;
				continue;
			}

			// str is passed by ref, so a validator's rewrite is what lands in Text, whether
			// validation passes or fails.
			if (!ValidateShapeValue(shape, indexes, flags, field, entries[i].Label, validator, fieldName,
							ref str, out error))
			{
				errorCount++;
				entries[i].Text = str;
				entries[i].Tag = error;
				continue;
			}

			entries[i].Text = str;
		}

		progress.Finish();

		return entries;
	}

	/// <summary>
	/// Validates the inputs, fills the preview grid and applies at once only when applyNow is true
	/// and no shape failed. Returns false after a message for a missing layer, empty attribute or
	/// no shapes, on an empty field name or parse error, or when ConfirmUnitChanges or the
	/// realtime-run-manager checks block it.
	/// </summary>
	private bool RunAnalysis(bool applyNow, out bool isRename, out int skippedCount)
	{
		skippedCount = 0;
		isRename = false;
		if (this.ConfirmUnitChanges() == false)
		{
			return false;
		}

		// The attribute is remembered per layer name, case-insensitively, before any validation
		// below.
		if (LayerExpressions == null)
		{
			LayerExpressions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		}
		if (cmbLayers.SelectedIndex() >= 0 && cmbAttribute.SelectedIndex() >= 0)
		{
			if (LayerExpressions.ContainsKey(cmbLayers.Text))
			{
				LayerExpressions[cmbLayers.Text] = cmbAttribute.Text;
			}
			else
			{
				LayerExpressions.Add(cmbLayers.Text, cmbAttribute.Text);
			}
		}

		grid.Items.Clear();
	
		if (mainForm.GetRealtimeRunManager().method_0() == false && mainForm.GetRealtimeRunManager().method_1() == false)
		{
			if (cmbLayers.SelectedIndex() < 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("972"), MessageBoxIcon.Hand);
				cmbLayers.Focus();
				return false;
			}
			if (string.IsNullOrEmpty(cmbAttribute.Text))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("17"), MessageBoxIcon.Hand);
				cmbAttribute.Focus();
				return false;
			}


			string fieldname = FormSelect.GetSelectedAttributeName(cmbAttribute);

			int layerIndex = this.cmbLayers.SelectedIndex();

			List<long> shapes;
			// Id lists are cached per layer index, separately for selected and all shapes; the
			// first list built for a layer is reused on later runs.
			if (chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked)
			{
				if (layerSelectedIds[layerIndex] == null)
				{
					layerSelectedIds[layerIndex] = AppHelpers.GetSelectedShapeIds(tgis_LayerVector_0);
				}
				shapes = layerSelectedIds[layerIndex];
				if (shapes.Count == 0)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1110"), tgis_LayerVector_0.Caption), MessageBoxIcon.Hand);
					return false;
				}
			}
			else
			{
				if (allFeatureIds[layerIndex] == null)
				{
					allFeatureIds[layerIndex] = AppHelpers.GetAllShapeIds(tgis_LayerVector_0);
				}
				shapes = allFeatureIds[layerIndex];
				if (shapes.Count == 0)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1883"), tgis_LayerVector_0.Caption), MessageBoxIcon.Hand);
					return false;
				}
			}

			if (string.IsNullOrEmpty(fieldname))
			{
				return false;
			}

			// Both lists are emptied because CollectFieldFlags only appends and readers use fixed
			// positions.
			if (this.selectionFlags == null)
			{
				this.selectionFlags = new List<bool>();
			}
			else
			{
				this.selectionFlags.Clear();
			}
			if (this.attributeIndexes == null)
			{
				this.attributeIndexes = new List<int>();
			}
			else
			{
				this.attributeIndexes.Clear();
			}
			
			FormReplace.CollectFieldFlags(tgis_LayerVector_0, fieldname, this.selectionFlags, this.attributeIndexes);

			// On non-model, non-subcatchment layers a Name edit goes to ApplyToShapes with false
			// only under SWMM when a transect-manager check accepts the layer; on model or
			// subcatchment layers any Name edit goes there with true. Everything else falls
			// through to expression evaluation.
			if (!selectionFlags[0] && !mainForm.GetRunoffSettings().IsSubcatchmentLayer(tgis_LayerVector_0))
			{
				if (mainForm.IsSwmmEngine())
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldname, "Name"))
					{
						if (mainForm.GetTransectManager().method_16(tgis_LayerVector_0) || mainForm.GetTransectManager().method_17(tgis_LayerVector_0))
						{
							isRename = true;
							return ApplyToShapes(shapes, applyNow, false, out skippedCount);
						}
					}
				}
			}
			else
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldname, "Name"))
				{
					isRename = true;
					return ApplyToShapes(shapes, applyNow, true, out skippedCount);
				}
			}

			ExpressionParser.CurrentLayer = this.tgis_LayerVector_0;
			// Selection weighting is on only when the selected-only box is enabled and checked and
			// ignoreSelection is false.
			WeightFunction.UseSelection = (chkSelectedOnly.Enabled && chkSelectedOnly.Checked && !ignoreSelection);
			

			int fieldIndex = tgis_LayerVector_0.FindField(fieldname);
			var fieldInfo = tgis_LayerVector_0.FieldInfo(fieldIndex);

			ExpressionParser parser;
			bool hasSql;
			if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
			{
				parser = new AttributeNode(null);
				hasSql = true;
			}
			else
			{
				parser = new FunctionParser();
				hasSql = false;
			}

			// A parse error is written to the main log rather than a dialog, and focus returns to
			// the expression box.
			parser.ParseText(FormReplace.JoinExpressionLines(this.txtExpression.Lines));
			if (parser.HasError())
			{
				mainForm.WriteLogMessage(parser.ErrorMessage(), AppConstants.ApplicationTitle);
				this.txtExpression.Focus();
				return false;
			}

			SetupColumns(hasSql);

			ObjectEntry[] entries = FormReplace.BuildResults(this.attributeIndexes, this.selectionFlags, this.tgis_LayerVector_0, shapes, fieldname, parser, out skippedCount);

			FillGrid(entries);

			ResizeColumns(3);

			// Any failure cancels immediate apply; the grid's sort state is reset through a
			// private field before sorting by the error column, index 3.
			if (skippedCount > 0)
			{
				applyNow = false;
				if (gridBehavior != null)
					AppHelpers.SetPrivateFieldValue(gridBehavior, "l1I11l11l", gridBehavior.GetType(), System.Windows.Forms.SortOrder.None);

				grid.Sort(3);
			}

			btnApply.Tag = entries;

			if (applyNow)
			{
				ApplyChanges();
			}
			return true;
		}
		mainForm.GetRealtimeRunManager().ShowHelp();
		return false;
	}

	/// <summary>
	/// Non-null entries become rows in entry order, carrying the shape uid in each item's Tag,
	/// added with one AddRange call.
	/// </summary>
	private void FillGrid(ObjectEntry[] entries)
	{
		List<ListViewItem> list = new List<ListViewItem>();
		for (int i = 0; i < entries.Length; i++)
		{
			if (entries[i] != null)
			{
				var listViewItem = new ListViewItem(entries[i].Label);
				listViewItem.Tag = entries[i].Handle;
				listViewItem.SubItems.Add(entries[i].Key);
				listViewItem.SubItems.Add(entries[i].Text);
				listViewItem.SubItems.Add(entries[i].Tag);

				list.Add(listViewItem);
			}
		}
		grid.Items.AddRange(list.ToArray());
	}

	/// <summary>
	/// The first header becomes GIS_UID when the layer has no ID field, matching BuildResults' uid
	/// labels. Columns 0 and 3 use SortMode.String; columns 1 and 2 use SortMode.Text when
	/// numericValues is true.
	/// </summary>
	private void SetupColumns(bool numericValues)
	{

		string idfieldname;
		bool onIds;
		if (RadarDataManager.TryFindIdField(tgis_LayerVector_0, out idfieldname))
			onIds = true;
		else
			onIds = false;

		string[] headers = { Localizer2.GetLocalizedString("119"), Localizer2.GetLocalizedString("7646") + AppConstants.WordSpacing() + cmbAttribute.Text, Localizer2.GetLocalizedString("220") + AppConstants.WordSpacing() + cmbAttribute.Text, Localizer2.GetLocalizedString("182") };
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			// Keeps the first character, inserts a resource string and drops the second character.
			headers[2] = headers[2].Substring(0, 1) + PCSWMM.Properties.Resources.ofCN + headers[2].Substring(2);
		}
		SortMode[] sortModes = new SortMode[4];

		if (!onIds)
			headers[0] = "GIS_UID";

		grid.Columns.Clear();
		grid.ExtendedColumns.Clear();
		sortModes[0] = (sortModes[3] = SortMode.String);
		if (numericValues)
		{
			sortModes[1] = (sortModes[2] = SortMode.Text);
		}
		else
		{
			sortModes[1] = (sortModes[2] = SortMode.String);
		}
		for (int i = 0; i < headers.Length; i++)
		{
			var columnHeader = new ColumnHeader();
			columnHeader.Name = "col" + i.ToString();
			columnHeader.Text = headers[i];
			grid.Columns.Add(columnHeader);

			grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.TextBeforeImage, null, new NPadding(4, 2, 2, 4), true, sortModes[i], true));
		}
	}

	/// <summary>
	/// Each non-empty line is trimmed, lines starting with ';' are dropped and text from the first
	/// ';' is cut; kept lines are joined with CRLF and the result trimmed. Example: "  a+b ; note",
	/// ";skip", "" and "c" give "a+b \r\nc".
	/// </summary>
	internal static string JoinExpressionLines(string[] lines)
	{
		StringBuilder joined = new StringBuilder();
		foreach (string line in lines)
		{
			if (!string.IsNullOrEmpty(line))
			{
				string trimmed = line.Trim();
				int commentStart = trimmed.IndexOf(';');
				if (commentStart != 0)
				{
					if (commentStart > 0)
					{
						trimmed = trimmed.Substring(0, commentStart);
					}
					joined.Append(trimmed).Append("\r\n");
				}
			}
		}
		return joined.ToString().Trim();
	}

	/// <summary>
	/// Outlet edits rebuild outlet subcatchments. Attributes refresh fully when refreshAll is set,
	/// or for a shown selection of this layer on groundwater or erosion fields or a single selected
	/// shape; otherwise only the edited column updates. Model fields also refresh hydraulic groups,
	/// unlock the viewer and redraw it for connectivity and coordinate fields.
	/// </summary>
	private static void RefreshAfterChange(List<int> indexes, List<bool> flags, TGIS_LayerVector layer, string fieldName, bool refreshAll)
	{
		bool isModelLayer = flags[0];
		bool isModelField = flags[1];
		bool isChartField = flags[3];
		bool isGroundwater = flags[5];
		bool isOutlet = flags[11];
		bool isErosion = flags[15];
		int layerIndex = indexes[0];
		var main = AppContext.MainForm;

		main.RefreshStableView();
		if (isOutlet)
		{
			main.gclass34_0.RebuildOutletSubcatchments();
		}
		if (refreshAll)
		{
			main.RefreshAttributesAsync();
		}
		else if (main.attrCtrl.IsShowingSelectionOf(layer))
		{
			List<long> selectedShapes = AppHelpers.GetSelectedShapeIds(layer);
			if (isGroundwater || selectedShapes.Count == 1)
			{
				main.RefreshAttributesAsync();
			}
			else
			{
				if (isErosion)
				{
					main.RefreshAttributesAsync();
				}
				else
				{
					main.attrCtrl.UpdateSelectionField(layer, selectedShapes, fieldName);
					if (isChartField)
					{
						main.attrCtrl.UpdateSelectionField(layer, selectedShapes, "Inflows");
					}
				}
			}
		}
		if (main.radarDataManager.HasShapeFile())
		{
			main.radarDataManager.RequestProjectRefresh();
		}
		else
		{
			main.RefreshStatusSafe(isModelLayer);
		}
		if (isModelField)
		{
			if (main.IsLayerTypeExtended(layerIndex) || main.IsLayerTypeEnabled(layerIndex))
			{
				main.HydraulicPanel.ResetAllGroups();
				main.HydraulicPanel.RefreshAllGroups();
			}
			if (main.tgis_ViewerWnd_0.IsLocked)
			{
				main.tgis_ViewerWnd_0.Unlock();
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X") || (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet") && main.bool_9))
			{
				main.RefreshViewer();
			}
		}
	}

	/// <summary>
	/// Appends 18 flags: model layer, model field, lookup, chart, LID, groundwater, runoff type,
	/// connectivity, area, length, width, outlet, invert elev, depth, rim elev, erosion, link
	/// geometry, pattern; then 3 indexes: layer, adjusted type, field. Appending in finally fills
	/// the lists even after an early return inside the try.
	/// </summary>
	internal static void CollectFieldFlags(TGIS_LayerVector layer, string fieldName, List<bool> flags, List<int> indexes)
	{
		bool isModelField = false;
		bool isLookupField = false;
		bool isChartField = false;
		bool isLidField = false;
		bool isGroundwater = false;
		bool affectsConnectivity = false;
		bool isArea = false;
		bool isLength = false;
		bool isWidth = false;
		bool isOutlet = false;
		bool isInvertElev = false;
		bool isDepth = false;
		bool isRimElev = false;
		bool isErosion = false;

		var main = AppContext.MainForm;

		int layerIndex = main.GetLayerNameIndex(layer.Name);
		int typeIndex = main.AdjustTypeIndex(layerIndex);
		int fieldIndex = -1;
		int patternIndex = 0;
		bool isModelLayer = main.IsValidLayerType(layerIndex);
		bool isGeometryField = main.IsLinkGeometryField(layerIndex, fieldName);
		// A pattern match replaces fieldIndex with the pattern index below, which also skips the
		// LID range test.
		bool isPattern = main.IsSwmmEngine() && layerIndex == 0 && SeasonalPatterns.TryFindPattern(fieldName, out patternIndex);
		bool isRunoffType = (main.GetRunoffSettings().IsSubcatchmentLayer(layer) && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "RunoffType"));
		try
		{
			if (!isModelLayer)
			{
				return;
			}
			isModelField = ProjectLayerSync.TryFindFieldIndex(ProjectLayerSync.GetFieldDefinitions(layerIndex), fieldName, out fieldIndex);
			if (isPattern)
			{
				fieldIndex = patternIndex;
			}
			// EPANET stops after the lookup check, leaving every SWMM-specific flag false.
			if (main.IsEpanetEngine())
			{
				isLookupField = ModelConstants.GetColumnDictionary(layerIndex).ContainsKey(fieldName);
				return;
			}
			int[] fieldIndexes;
			if (layerIndex == 5)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletNode") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InOffset") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "OutOffset") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Length"))
				{
					affectsConnectivity = true;
				}
				fieldIndexes = new int[] { 22, 23, 26 };
				for (int i = 0; i < fieldIndexes.Length; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.ConduitFields()[fieldIndexes[i]].ShortName))
					{
						isLookupField = true;
						break;
					}
				}
				fieldIndexes = new int[] { 1, 0 };
				for (int j = 0; j < fieldIndexes.Length; j++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FormInletUsage.GetInletProperties()[fieldIndexes[j]].ShortName))
					{
						isLookupField = true;
						isModelField = true;
						break;
					}
				}
			}
			else if (layerIndex == 6)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.PumpFields()[5].ShortName))
				{
					isLookupField = true;
				}
			}
			else if (layerIndex == 9)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.OutletFields()[10].ShortName))
				{
					isLookupField = true;
				}
			}
			else if (layerIndex >= 1 && layerIndex <= 4)
			{
				// For layer indexes 1 to 4 InvertElev always affects connectivity, RimElev is
				// always a model field, and the InvertElev, RimElev and Depth flags stay off for
				// index 2.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InvertElev"))
				{
					affectsConnectivity = true;
					if (layerIndex != 2)
					{
						isInvertElev = true;
					}
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "RimElev"))
				{
					if (layerIndex != 2)
					{
						isRimElev = true;
					}
					isModelField = true;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Depth") && layerIndex != 2)
				{
					isDepth = true;
				}
				for (int k = 0; k < FieldCatalog.ReplaceableInflowFields.Length; k++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.GetNodeInflowFields()[FieldCatalog.ReplaceableInflowFields[k]].ShortName))
					{
						isLookupField = true;
						break;
					}
				}
				if (!isLookupField)
				{
					if (layerIndex == 2)
					{
						fieldIndexes = new int[] { 12, 13, 9 };
						for (int l = 0; l < fieldIndexes.Length; l++)
						{
							if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.OutfallFields()[fieldIndexes[l]].ShortName))
							{
								isLookupField = true;
								break;
							}
						}
					}
					else if (layerIndex == 3)
					{
						fieldIndexes = new int[] { 12, 15 };
						for (int m = 0; m < fieldIndexes.Length; m++)
						{
							if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.GetDividerFields()[fieldIndexes[m]].ShortName))
							{
								isLookupField = true;
								break;
							}
						}
					}
					else if (layerIndex == 4 && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.GetStorageUnitFields()[18].ShortName))
					{
						isLookupField = true;
					}
				}
			}
			else if (layerIndex == 0)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Area"))
				{
					isArea = true;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Width"))
				{
					isWidth = true;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Length"))
				{
					isLength = true;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet"))
				{
					isOutlet = true;
				}
				for (int n = 0; n < FieldCatalog.ReplaceableSubcatchFields.Length; n++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, FieldCatalog.GetSubcatchmentFields()[FieldCatalog.ReplaceableSubcatchFields[n]].ShortName))
					{
						isLookupField = true;
						break;
					}
				}
				if (!isPattern)
				{
					// Field indexes 35 to 49 inclusive mark a LID field.
					isLidField = (fieldIndex >= 35 && fieldIndex <= 49);
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "GrndWater"))
				{
					isGroundwater = true;
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Erosion"))
				{
					isErosion = true;
				}
			}
			isChartField = (layerIndex >= 1 && layerIndex <= 4 && ChartFieldWriter.IsInflowField(fieldName));
		}
		finally
		{
			flags.Add(isModelLayer);
			flags.Add(isModelField);
			flags.Add(isLookupField);
			flags.Add(isChartField);
			flags.Add(isLidField);
			flags.Add(isGroundwater);
			flags.Add(isRunoffType);
			flags.Add(affectsConnectivity);
			flags.Add(isArea);
			flags.Add(isLength);
			flags.Add(isWidth);
			flags.Add(isOutlet);
			flags.Add(isInvertElev);
			flags.Add(isDepth);
			flags.Add(isRimElev);
			flags.Add(isErosion);
			flags.Add(isGeometryField);
			flags.Add(isPattern);
			indexes.Add(layerIndex);
			indexes.Add(typeIndex);
			indexes.Add(fieldIndex);
		}
	}

	/// <summary>
	/// For non-model layers: the field's lookup check, a mesh-builder check failing on any
	/// non-empty error, then runoff validation for subcatchment layers. For model layers exactly
	/// one branch runs, in order: SWMM conduit InletName when RequiresSWMM52 is true, chart fields,
	/// erosion, model fields (LID text check or full validation), then the plain lookup.
	/// </summary>
	private static bool ValidateShapeValue(TGIS_Shape shape, List<int> indexes, List<bool> flags, PCSWMM.LyrProp.TField field, string shapeName, 
				ShapeAttributeValidator validator, string fieldName, 
				ref string value, out string error)
	{
		error = null;
		FormMain main = AppContext.MainForm;
		if (flags[0] == false)
		{
			if (field != null)
			{
				if (field.ValidateLookup(ref value, out error) == false)
				{
					return false;
				}
			}
			var shapeLayer = shape?.Layer;
			if (shapeLayer != null)
			{
				main.GetMeshBuilder().method_253(shapeLayer, fieldName, ref value, out error);
				if (!string.IsNullOrEmpty(error))
				{
					return false;
				}
				if (main.GetRunoffSettings().IsSubcatchmentLayer(shapeLayer)
					&& main.GetRunoffSettings().ValidateFieldValue(shape, fieldName, ref value, out error) == false)
				{
					return false;
				}
			}
			return true;
		}
		bool isModelField = flags[1];
		bool isLookupField = flags[2];
		bool isChartField = flags[3];
		bool isLidField = flags[4];
		bool isErosion = flags[15];
		int classNum = indexes[0];
		int fieldIndex = indexes[2];


		if (main.IsSwmmEngine() && classNum == 5 && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "InletName") && main.GetProject().RequiresSWMM52())
		{
			if (validator.ValidateConduitValue(shapeName, value) == false)
			{
				error = validator.lastError;
				return false;
			}
		}
		else if (isChartField)
		{
			if (isLookupField && ShapeAttributeValidator.ValidateTextAttribute(shapeName, fieldName, value, ref validator.lastError) == false)
			{
				error = validator.lastError;
				return false;
			}
		}
		else
		{
			if (isErosion)
			{
				if (AppContext.MainForm.GetErosionLabels().ValidateErosionValue(ref value, shapeName, out error) == false)
				{
					return false;
				}
			}
			else
			{
				if (isModelField)
				{
					if (isLidField)
					{
						if (isLookupField && ShapeAttributeValidator.ValidateTextAttribute(shapeName, fieldName, value, ref validator.lastError) == false)
						{
							error = validator.lastError;
							return false;
						}
					}
					else
					{
						if (validator.ValidateAttribute(classNum, shapeName, fieldName, fieldIndex, ref value, isLookupField) == false)
						{
							error = validator.lastError;
							return false;
						}
					}
				}
				else
				{
					if (field != null)
					{
						if (field.ValidateLookup(ref value, out error) == false)
						{
							return false;
						}
					}
				}
			}
		}
		return true;
	}

	#endregion
}
