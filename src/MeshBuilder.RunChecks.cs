/*
 * Manages the fields and derived values of the mesh, cell and node layers. It adds missing layer
 * fields, builds property-grid items for a shape, and computes per-cell velocity vectors and level
 * ranges from time-series functions. It also runs a set of pre-run confirmation dialogs, checks
 * edited attribute values, and writes pollutant results to the node layer. BuildFieldDefinitions
 * rebuilds the per-pollutant arrays gclass38_9 and gclass38_10, which ApplyCustomProperties and
 * BuildPollutantReport then read, so it must run after the pollutant list changes. The Confirm
 * methods return true when an option is acceptable or the user chooses to continue. If the
 * verification box is ticked, the choice is stored and reused without asking again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Utility;
using TatukGIS.NDK;

internal partial class MeshBuilder
{
	/// <summary>
	/// Returns false without changing anything when the layer is null, does not support the shape
	/// type, or fields is null. The first loop only detects whether any field is absent, so the
	/// user is asked once however many are missing. If the user declines, the result is false and
	/// the layer is untouched. Otherwise only the absent fields are added. Returns true when every
	/// field already exists or after the missing ones are added.
	/// </summary>
	internal static bool EnsureLayerFields(TGIS_LayerVector layer, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] fields, string typeName)
	{
		if (layer == null || !VectorLayerExtensions.SupportsShapeType(layer, shapeType) || fields == null)
		{
			return false;
		}
		bool missing = false;
		for (int i = 0; i < fields.Length; i++)
		{
			string fieldName = fields[i].ShortName;
			if (layer.FindFieldInternal(fieldName) < 0)
			{
				missing = true;
				break;
			}
		}
		if (missing)
		{
			if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("10912"), typeName, layer.Name) + Localizer2.GetLocalizedString("540"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
			{
				return false;
			}
			for (int j = 0; j < fields.Length; j++)
			{
				string fieldName2 = fields[j].ShortName;
				if (layer.FindFieldInternal(fieldName2) < 0)
				{
					layer.AddField(fieldName2, fields[j].LayerFieldType, fields[j].FieldWidth, fields[j].FieldDecimals);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Builds one CustomPropertyItem per field definition, adding any field the layer lacks first.
	/// extraFields starts as every layer field, and each matched name is removed from it. What
	/// remains at the end are the layer's other fields, which are appended after the defined ones.
	/// Category carries forward, so a definition with no CategoryName falls into the category of
	/// the previous one.
	/// </summary>
	internal void ApplyCustomProperties(TGIS_Shape shape, CustomProperty customProperty, FieldCatalog.FieldDefinition[] fields)
	{
		string category = AppConstants.DeepIndentText;
		// The unit-system enum value is used directly as the index into each definition's
		// Suffixes, so Suffixes needs an entry at that position.
		int index = (int)mainForm.GetProject().UnitSystem;
		TGIS_LayerVector layerVector = shape.Layer;
		Dictionary<string, int> extraFields = LayerUtils.GetFieldIndexMap(layerVector);
		LayerFieldConfig fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(layerVector);
		fieldConfig.BuildCategoryIndex();
		fieldConfig.ResolveCategory(ref category);
		for (int i = 0; i < fields.Length; i++)
		{
			FieldCatalog.FieldDefinition field = fields[i];
			if (!string.IsNullOrEmpty(field.CategoryName))
			{
				category = field.CategoryName;
				fieldConfig.ResolveCategory(ref category);
			}
			string fieldName = field.ShortName;
			if (!extraFields.ContainsKey(fieldName))
			{
				layerVector.AddField(fieldName, field.LayerFieldType, field.FieldWidth, field.FieldDecimals);
				mainForm.RefreshStatusSafe(false);
			}
			else
			{
				extraFields.Remove(fieldName);
			}
			string fieldValue = AppHelpers.GetShapeFieldString(shape, fieldName);
			Type type = field.GetDataType();
			bool readOnly = field.IsReadOnlyStyle();
			bool isExpression = false;
			int editStyle;
			// Expression fields override the definition: they are shown read-only with edit style
			// 1 and type double, and are flagged as computed below.
			if (fieldConfig.IsExpressionField(fieldName))
			{
				readOnly = true;
				editStyle = 1;
				type = typeof(double);
				isExpression = true;
			}
			else
			{
				editStyle = (int)field.Style;
			}
			Type editorType = null;
			if (field.Style == FieldCatalog.TEditStyle.esComboEdit)
			{
				editorType = typeof(ComboEditEditor);
			}
			string unitsLabel;
			// This compares array references, so the branch is taken only when the caller passed
			// the same array instance FlowSeriesFields() returns. For that array's second field,
			// the project unit-system name replaces the suffix.
			if (fields == FlowSeriesFields() && i == 1)
			{
				unitsLabel = mainForm.GetProject().GetUnitSystemName();
			}
			else
			{
				unitsLabel = field.Suffixes[index];
			}
			CustomPropertyItem property = new CustomPropertyItem(field.CaptionText + unitsLabel, fieldName, type, category, field.DescriptionText + unitsLabel, fieldValue, readOnly, editorType, null, editStyle, i);
			// Only the third field of the FlowSeriesFields array, and only when it has button
			// style, gets ButtonEditor3 in place of the editor chosen above.
			if (field.Style == FieldCatalog.TEditStyle.esButton && i == 2 && fields == FlowSeriesFields())
			{
				property.editor = typeof(ButtonEditor3);
			}
			if (isExpression)
			{
				property.isComputed = isExpression;
			}
			customProperty.Properties.Add(property);
		}
		// For the HeadFields array, the pollutant result fields in gclass38_10 are appended as
		// float properties. Their order numbers restart at 0. They are created with EnsureField
		// rather than AddField and also removed from extraFields, so they are not listed twice.
		if (fields == HeadFields())
		{
			Type type = typeof(float);
			if (mainForm.GetMeshBuilder().gclass38_10 != null)
			{
				for (int j = 0; j < mainForm.GetMeshBuilder().gclass38_10.Length; j++)
				{
					FieldCatalog.FieldDefinition field = mainForm.GetMeshBuilder().gclass38_10[j];
					string resultFieldName = field.ShortName;
					if (!extraFields.ContainsKey(resultFieldName))
					{
						ProjectLayerSync.EnsureField(layerVector, resultFieldName, field.LayerFieldType, field.FieldWidth, field.FieldDecimals);
						mainForm.RefreshStatusSafe(false);
					}
					else
					{
						extraFields.Remove(resultFieldName);
					}
					string fieldValue = AppHelpers.GetShapeFieldString(shape, resultFieldName);
					bool resultReadOnly = field.IsReadOnlyStyle();
					int editStyle = (int)field.Style;
					CustomPropertyItem property = new CustomPropertyItem(field.CaptionText + field.Suffixes[index], resultFieldName, type, category, field.DescriptionText + field.Suffixes[index], fieldValue, resultReadOnly, null, null, editStyle, j);
					customProperty.Properties.Add(property);
				}
			}
		}
		// Only the fields left unclaimed in extraFields are added here as generic properties.
		LayerFieldConfig.AddPropertiesTo(ProjectLayerSync.GetFieldInfos(layerVector, extraFields), shape, customProperty);
		AppContext.customProperty_0 = customProperty;
	}

	/// <summary>
	/// Maps each cell name to a cell. When names repeat, the first cell in Cells order is kept and
	/// later ones are ignored.
	/// </summary>
	internal Dictionary<string, MeshCell> GetSubcatchmentMap()
	{
		Dictionary<string, MeshCell> cellsByName = new Dictionary<string, MeshCell>();
		foreach (MeshCell item in Cells)
		{
			if (!cellsByName.ContainsKey(item.Name))
			{
				cellsByName.Add(item.Name, item);
			}
		}
		return cellsByName;
	}

	/// <summary>
	/// For every cell and time step, this sums a vector from the flows on the cell's edges. It
	/// stores the magnitude in XCoordinates and the angle in YCoordinates. The peak magnitude goes
	/// to Scale, with its angle in Rotation. It writes the rounded peak and its angle in degrees to
	/// the cell layer. It also sets MinLevel, MaxLevel and MidLevel over all cells. Any exception
	/// is shown in an error dialog and the remaining cells are left as they are.
	/// </summary>
	private void ComputeFlowVectors(TGIS_LayerVector cellLayer, StringBuilder log)
	{
		float reductionFactor = 0.67f;
		try
		{
			if (!TryFindFunction(AppConstants.PrintMenuTitle, Localizer2.GetLocalizedName("906"), true, null, out var function))
			{
				return;
			}
			if (function.Locations == null || function.Locations.Count == 0)
			{
				return;
			}
			TimeSeriesType timeSeriesType = function.Locations[0];
			if (timeSeriesType.Time == null || timeSeriesType.Value == null)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1947"), timeSeriesType.ID), MessageBoxIcon.Hand);
				return;
			}
			// The step count comes from the first location's series, and every edge's Value array
			// is indexed up to this count.
			int valueCount = timeSeriesType.Value.Length;
			MaxLevel = 0.0;
			MinLevel = double.MaxValue;
			int progressCounter = 0;
			int progressStep = Cells.Count;
			mainForm.SetProgressBar(Localizer2.GetLocalizedString("1904"), progressStep);
			// The step unit is one percent of the cell count. With 250 cells it is 2, so the bar
			// advances every third cell. Below 100 cells it is 0 and the bar advances on every
			// cell.
			progressStep /= 100;
			for (int i = 0; i < Cells.Count; i++)
			{
				MeshCell cell = Cells[i];
				cell.XCoordinates = new float[valueCount];
				cell.YCoordinates = new float[valueCount];
				cell.Scale = 0.0;
				int peakIndex = -1;
				for (int j = 0; j < cell.XCoordinates.Length; j++)
				{
					double sumX = 0.0;
					double sumY = 0.0;
					for (int k = 0; k < cell.Edges.Count; k++)
					{
						var edge = cell.Edges[k];
						// An edge whose index is outside the function's locations is logged with
						// the cell name and key instead of contributing.
						if (edge.Index >= 0 && edge.Index < function.Locations.Count)
						{
							timeSeriesType = function.Locations[edge.Index];
							if (timeSeriesType.Value == null)
							{
								log.AppendLine(string.Format(Localizer2.GetLocalizedString("1947"), timeSeriesType.ID));
							}
							else if (!(edge.Y <= 0.0) && !(edge.X <= 0.0))
							{
								double flow = timeSeriesType.Value[j];
								// For selected edges the flow sign is reversed and the direction
								// is turned by pi. A negative flow therefore counts as positive
								// flow pointing the opposite way.
								if (edge.IsSelected)
								{
									flow = 0.0 - flow;
								}
								// Only positive flow contributes. For X=2, Y=4 and flow 3,
								// weighted is 2*3/4 = 1.5 along the bearing.
								if (flow > 0.0)
								{
									double weighted = edge.X * flow / edge.Y;
									if (edge.IsSelected)
									{
										sumX += weighted * Math.Cos(edge.Bearing + Math.PI);
										sumY += weighted * Math.Sin(edge.Bearing + Math.PI);
									}
									else
									{
										sumX += weighted * Math.Cos(edge.Bearing);
										sumY += weighted * Math.Sin(edge.Bearing);
									}
								}
							}
						}
						else
						{
							log.AppendLine(string.Format(Localizer2.GetLocalizedString("1949"), function.Category, function.Type, edge.Text, cell.Name, cell.Key));
						}
					}
					double magnitude = Math.Sqrt(sumX * sumX + sumY * sumY);
					// The angle is taken from the unscaled sums before visible cells have their
					// magnitude reduced by reductionFactor, so the reduction changes length only.
					cell.YCoordinates[j] = (float)ComputeAngle(magnitude, sumX, sumY);
					if (cell.IsVisible)
					{
						magnitude *= (double)reductionFactor;
					}
					cell.XCoordinates[j] = (float)magnitude;
					// The comparison is strict and Scale starts at 0. When every magnitude is 0,
					// peakIndex stays -1 and the angle written below is 0.
					if (magnitude > cell.Scale)
					{
						cell.Scale = magnitude;
						cell.Rotation = cell.YCoordinates[j];
						peakIndex = j;
					}
					if (magnitude < MinLevel)
					{
						MinLevel = magnitude;
					}
				}
				if (cell.Scale > MaxLevel)
				{
					MaxLevel = cell.Scale;
				}
				TGIS_Shape cellShape = cellLayer.GetShape(cell.Key).MakeEditable();
				cellShape.SetField(MaxVelocityField, Math.Round(cell.Scale, 2));
				double angle = ((peakIndex >= 0) ? Math.Round(cell.YCoordinates[peakIndex] * 180f / Math.PI, 2) : 0.0);
				cellShape.SetField(MaxAngleField, angle);
				progressCounter++;
				if (progressCounter > progressStep)
				{
					progressCounter = 0;
					mainForm.Step(i);
				}
			}
			mainForm.CloseBar();
			// MinLevel is still double.MaxValue only if no magnitude was recorded, for example
			// with no cells or an empty series. It is reset so MidLevel is not taken from
			// MaxValue.
			if (MinLevel > MaxLevel)
			{
				MinLevel = 0.0;
			}
			MidLevel = (MinLevel + MaxLevel) / 2.0;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Sets the style field to the first name of the fourth mesh type. When the DEM raster can be
	/// found, it also samples the raster at the shape's first point, using 0 where there is no
	/// value.
	/// </summary>
	internal void UpdateShapeAttributes(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		shape.SetField(StyleField, MeshTypes()[3][0]);
		if (mainForm.GetTransectManager().method_46(DemLayerName, out var raster) && raster != null)
		{
			TGIS_Point point = shape.GetPoint(0, 0);
			double value = SampleRasterOrDefault(raster, point, 0.0);
			shape.SetField(ElevationField, value);
		}
	}

	/// <summary>
	/// Passes when the option value at Data[20] is non-zero and at most the limit: 0.1 for SI, 1.0
	/// otherwise. For example, 0.05 passes under SI, while 0 or 0.2 opens the dialog. Button 0
	/// opens options page 3 and returns false. Button 1 returns true. Any other result returns
	/// false. No choice is remembered here.
	/// </summary>
	private bool ConfirmDataRange()
	{
		double limit;
		string text;
		if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			limit = 0.1;
			text = AppConstants.ApplyLabel;
		}
		else
		{
			limit = 1.0;
			text = AppConstants.CancelLabel;
		}
		text = AppConstants.WordSpacing() + text + FieldCatalog.GetSquaredText();
		double current = AppHelpers.ParseDoubleOrZero(mainForm.GetProject().Options.Data[20]);
		if (current != 0.0 && current <= limit)
		{
			return true;
		}
		string details = string.Format(Localizer2.GetLocalizedString("8480"), current, text);
		text = string.Format(Localizer2.GetLocalizedString("8481"), limit, text);
		TaskDialog dialog = new TaskDialog(mainForm);
		dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("8482"), Localizer2.GetLocalizedString("8483"));
		dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("8484"), details);
		dialog.ConfigureDialogWithDetails(string.Empty, text, null, (Nevron.UI.WinForm.Controls.TaskDialogButtons)2, 0);
		switch (dialog.ShowDialog())
		{
		case 0:
			mainForm.gclass27_0.ShowOptionsEditor(3, false);
			break;
		case 1:
			return true;
		}
		return false;
	}

	/// <summary>
	/// While HasInitialized is true, this derives a suggested step from the bounding shapes and
	/// compares it with the option at FieldCode15. Once the user ticks verification, HasInitialized
	/// is cleared and lastSelectedRow holds the choice. Later calls skip both the check and the
	/// dialog and act on that stored choice.
	/// </summary>
	private bool ConfirmTimeStep()
	{
		int choice;
		TaskDialog dialog;
		if (HasInitialized)
		{
			if (!TryGetBoundingLayer(out var boundingLayer))
			{
				// With no bounding layer there is nothing to derive a step from, so the check
				// passes.
				return true;
			}
			double fineDivisor;
			double coarseDivisor;
			if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
			{
				fineDivisor = 2.0;
				coarseDivisor = 10.0;
			}
			else
			{
				fineDivisor = 6.0;
				coarseDivisor = DefaultDepth;
			}
			double step = -1.0;
			List<long> boundingIds = AppHelpers.GetAllShapeIds(boundingLayer);
			for (int i = 0; i < boundingIds.Count; i++)
			{
				TGIS_Shape bounding = boundingLayer.GetShape(boundingIds[i]).MakeEditable();
				double resolution = AppHelpers.ToDoubleOrZero(bounding.GetField(ResolutionField));
				string meshType = AppHelpers.GetShapeFieldString(bounding, SampleFields()[0].ShortName);
				// A shape whose mesh type classifies as 3 divides its resolution by the fine
				// divisor; the others use the coarse one. The smallest result over all shapes is
				// kept.
				double candidate = ((ClassifyName(meshType) != 3) ? (resolution / coarseDivisor) : (resolution / fineDivisor));
				if (step < 0.0 || step > candidate)
				{
					step = candidate;
				}
			}
			// Snaps the step down to a fixed ladder. For example, resolution 1000 divided by 10
			// gives 100, which becomes 60. With no bounding shapes the step stays -1 and becomes
			// 0.5.
			if (step > 60.0)
			{
				step = 60.0;
			}
			else if (step > DefaultDepth)
			{
				step = DefaultDepth;
			}
			else if (step > 20.0)
			{
				step = 20.0;
			}
			else if (step > 10.0)
			{
				step = 10.0;
			}
			else if (step > 5.0)
			{
				step = 5.0;
			}
			else if (step > 2.0)
			{
				step = 2.0;
			}
			else if (step > 1.0)
			{
				step = 1.0;
			}
			else
			{
				step = 0.5;
			}
			string s = mainForm.GetProject().Options.Data[FieldCode15];
			// The option text is read as a plain number first, then as a day fraction when that
			// parse fails.
			if (!AppHelpers.TryParseDouble(s, out var result))
			{
				result = AppHelpers.ParseDayFraction(s);
			}
			// The check passes when the configured step is no larger than the suggested one.
			if (step >= result)
			{
				return true;
			}
			string details = string.Format(Localizer2.GetLocalizedString("8485"), result);
			s = string.Format(Localizer2.GetLocalizedString("8486"), step);
			dialog = new TaskDialog(mainForm);
			dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("8487"), Localizer2.GetLocalizedString("8488"));
			dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("8484"), details);
			dialog.ConfigureDialogWithDetails(string.Empty, s, null, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
			dialog.SetVerificationText(Localizer2.GetLocalizedString("5551"));
			choice = dialog.ShowDialog();
		}
		else
		{
			dialog = null;
			choice = lastSelectedRow;
		}
		// Button 0 opens options page 2 and returns false, and button 1 returns true. Only a shown
		// dialog with verification ticked updates the stored choice.
		switch (choice)
		{
		case 0:
			if (dialog != null && dialog.VerificationChecked)
			{
				HasInitialized = false;
				lastSelectedRow = choice;
			}
			mainForm.gclass27_0.ShowOptionsEditor(2, false);
			break;
		case 1:
			if (dialog != null && dialog.VerificationChecked)
			{
				HasInitialized = false;
				lastSelectedRow = choice;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Passes at once when the option at Data[17] is "FULL" in any case. Otherwise it asks while
	/// isCalculating is true, or reuses lastSelectedColumn after a remembered choice. Button 0
	/// opens options page 3.
	/// </summary>
	private bool ConfirmFullOutput()
	{
		int choice;
		TaskDialog dialog;
		string text = mainForm.GetProject().Options.Data[17];
		if (text.ToUpper() == "FULL")
		{
			return true;
		}
		if (isCalculating)
		{
			dialog = new TaskDialog(mainForm);
			dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("8517"), Localizer2.GetLocalizedString("8518"));
			text = string.Format(Localizer2.GetLocalizedString("8519"), text);
			dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("8484"), text);
			text = Localizer2.GetLocalizedString("8520");
			dialog.ConfigureDialogWithDetails(string.Empty, text, null, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
			dialog.SetVerificationText(Localizer2.GetLocalizedString("5551"));
			choice = dialog.ShowDialog();
		}
		else
		{
			dialog = null;
			choice = lastSelectedColumn;
		}
		switch (choice)
		{
		case 0:
			if (dialog != null && dialog.VerificationChecked)
			{
				isCalculating = false;
				lastSelectedColumn = choice;
			}
			mainForm.gclass27_0.ShowOptionsEditor(3, false);
			break;
		case 1:
			if (dialog != null && dialog.VerificationChecked)
			{
				isCalculating = false;
				lastSelectedColumn = choice;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Passes at once when the option at Data[25] is "NO" in any case. Otherwise it asks while
	/// IsInitialized is true, or reuses pendingIndex after a remembered choice. Button 0 opens
	/// options page 5.
	/// </summary>
	private bool ConfirmNoOutput()
	{
		int choice;
		TaskDialog dialog;
		string text = mainForm.GetProject().Options.Data[25];
		if (text.ToUpper() == "NO")
		{
			return true;
		}
		if (IsInitialized)
		{
			dialog = new TaskDialog(mainForm);
			dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("1433"), Localizer2.GetLocalizedString("6540"));
			text = Localizer2.GetLocalizedString("3713");
			dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("8484"), text);
			text = Localizer2.GetLocalizedString("4729");
			dialog.ConfigureDialogWithDetails(string.Empty, text, null, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
			dialog.SetVerificationText(Localizer2.GetLocalizedString("5551"));
			choice = dialog.ShowDialog();
		}
		else
		{
			dialog = null;
			choice = pendingIndex;
		}
		switch (choice)
		{
		case 0:
			if (dialog != null && dialog.VerificationChecked)
			{
				IsInitialized = false;
				pendingIndex = choice;
			}
			mainForm.gclass27_0.ShowOptionsEditor(5, false);
			break;
		case 1:
			if (dialog != null && dialog.VerificationChecked)
			{
				IsInitialized = false;
				pendingIndex = choice;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Passes only when both report-all-links and report-all-nodes are set. Nothing is remembered,
	/// so the dialog appears on every failing call.
	/// </summary>
	private bool ConfirmReportLinksNodes()
	{
		if (mainForm.GetProject().ReportAllLinks && mainForm.GetProject().ReportAllNodes)
		{
			return true;
		}
		TaskDialog dialog = new TaskDialog(mainForm);
		string text = Localizer2.GetLocalizedString("10815");
		dialog.AddButtonWithDetail(0, null, text, Localizer2.GetLocalizedString("6540"));
		text = Localizer2.GetLocalizedString("10816");
		dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("8484"), text);
		text = Localizer2.GetLocalizedString("10817");
		dialog.ConfigureDialogWithDetails(string.Empty, text, null, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
		switch (dialog.ShowDialog())
		{
		case 0:
			mainForm.gclass27_0.ShowOptionsEditor(5, false);
			break;
		case 1:
			return true;
		}
		return false;
	}

	/// <summary>
	/// Passes when the option at Data[19] parses to 0. Unlike the other confirmations, a ticked
	/// verification stores any dialog result in cachedIndex, not only choices 0 and 1. Button 0
	/// opens options page 3 with true as the second argument.
	/// </summary>
	private bool ConfirmOptionalStep()
	{
		if (AppHelpers.ParseDoubleOrZero(mainForm.GetProject().Options.Data[19]) == 0.0)
		{
			return true;
		}
		int flowUnits;
		if (IsReady)
		{
			TaskDialog dialog = new TaskDialog(mainForm);
			string text = Localizer2.GetLocalizedString("7747");
			dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("696"), text);
			text = Localizer2.GetLocalizedString("4219");
			dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("8484"), text);
			text = Localizer2.GetLocalizedString("4209");
			dialog.ConfigureDialogWithDetails(string.Empty, text, null, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
			dialog.SetVerificationText(Localizer2.GetLocalizedString("5551"));
			flowUnits = dialog.ShowDialog();
			if (dialog.VerificationChecked)
			{
				IsReady = false;
				cachedIndex = flowUnits;
			}
		}
		else
		{
			flowUnits = cachedIndex;
		}
		switch (flowUnits)
		{
		case 0:
			mainForm.gclass27_0.ShowOptionsEditor(3, true);
			break;
		case 1:
			return true;
		}
		return false;
	}

	/// <summary>
	/// Corrects an edited value in place through value and reports an unresolved reference through
	/// error. Nothing is checked unless there are results, the SWMM engine is active, the builder
	/// is enabled and the layer is not null.
	/// </summary>
	internal void ValidateEditValue(TGIS_LayerVector layer, string fieldName, ref string value, out string error)
	{
		error = null;
		if (!FormMain.HasResults || !mainForm.IsSwmmEngine() || !mainForm.GetMeshBuilder().IsEnabled || layer == null)
		{
			return;
		}
		if (layer.Name == mainForm.GetMeshBuilder().LayerName)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, SampleFields()[0].ShortName))
			{
				// A name that ClassifyName maps past the end of MeshTypes is replaced by the first
				// type's name.
				int typeIndex = ClassifyName(value);
				if (typeIndex < MeshTypes().Length)
				{
					return;
				}
				value = MeshTypes()[0][0];
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, SampleFields()[3].ShortName))
			{
				// Non-numeric or values below 1 become "1", and values above FieldCode10 become
				// "10".
				int number = AppHelpers.ToIntOrZero(value);
				if (number >= 1)
				{
					if (number <= FieldCode10)
					{
						return;
					}
					value = "10";
				}
				else
				{
					value = "1";
				}
			}
			else
			{
				// For the field at SampleFields index 8, anything other than "Yes" in any case or
				// spacing is rewritten to "No".
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, SampleFields()[8].ShortName) || AppHelpers.EqualsIgnoreCaseTrimmed(value, "Yes"))
				{
					return;
				}
				value = "No";
			}
		}
		else
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(layer.Name, mainForm.GetMeshBuilder().GetObstructionLayerName()) || !AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, OutletFields()[4].ShortName))
			{
				return;
			}
			// On the obstruction layer, an empty value defaults to the first option name. A
			// matching option is replaced by its listed spelling. Any other value must name an
			// existing node, otherwise error is set and value is left unchanged.
			if (string.IsNullOrEmpty(value))
			{
				value = OptionNames()[0];
				return;
			}
			int optionIndex = AppHelpers.IndexOfTrimmedMatch(value, OptionNames());
			if (optionIndex >= 0 && optionIndex < OptionNames().Length)
			{
				value = OptionNames()[optionIndex];
			}
			else if (mainForm.GetActiveProject().FindNodeInAnyList(value) == null)
			{
				error = string.Format(Localizer2.GetLocalizedString("660"), value);
			}
		}
	}

	/// <summary>
	/// Detaches the layer from its file entry, removes the entry from the context and the graph,
	/// and deletes the settings file from disk. The graph refresh timer is paused only if it was
	/// running. The finally block restarts it even when a step throws.
	/// </summary>
	internal void RemoveTempLayer()
	{
		bool graphWasOn = false;
		try
		{
			if (!TryGetCellLayer(out var layerVector))
			{
				return;
			}
			if (graphWasOn = mainForm.Graph.method_13())
			{
				mainForm.Graph.SetRefreshTimerEnabled(false);
			}
			string settingsPath = GetSettingsFilePath(layerVector);
			FileType fileType = mainForm.GetContext().FindByPath(settingsPath);
			if (fileType != null)
			{
				fileType.tgis_LayerVector_0 = null;
			}
			mainForm.GetContext().RemoveByPath(settingsPath);
			mainForm.Graph.RemoveFileNode(fileType);
			if (File.Exists(settingsPath))
			{
				File.Delete(settingsPath);
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			if (graphWasOn)
			{
				mainForm.Graph.SetRefreshTimerEnabled(true);
			}
		}
	}

	/// <summary>
	/// Regenerates the pollutant field definitions, then interpolates up to three kinds of function
	/// onto the node layer. The first is the main function, the second is the one tied to the cell
	/// layer's settings file, and the third is one per pollutant. The results are then written and
	/// saved. Any early return or exception still reaches the finally block, which flushes the log,
	/// resets the builder's layers and refreshes the views.
	/// </summary>
	internal void BuildPollutantReport()
	{
		NodeDelaunayBuilder builder = new NodeDelaunayBuilder();
		try
		{
			AppHelpers.ShowWaitCursor();
			BuildFieldDefinitions(true);
			if (!mainForm.GetMeshBuilder().TryGetCellLayer(out var layerVector))
			{
				return;
			}
			string settingsPath = GetSettingsFilePath(layerVector);
			if (string.IsNullOrEmpty(NodeLayerName))
			{
				builder.AppendLog(string.Format(Localizer2.GetLocalizedString("1986"), Localizer2.GetLocalizedString("6482")));
				return;
			}
			if (!TryGetNodeLayer(out var nodeLayer, out var message))
			{
				builder.AppendLog(string.Format(Localizer2.GetLocalizedString("5453"), Localizer2.GetLocalizedString("6482")));
				if (!string.IsNullOrEmpty(message))
				{
					builder.AppendLog(message);
				}
			}
			else
			{
				if (!builder.BuildNodes(nodeLayer, layerVector))
				{
					return;
				}
				if (!mainForm.TryGetFileType(nodeLayer, out var fileType))
				{
					// When the node layer has no file entry yet, one is created from the scenario
					// path for the layer.
					fileType = FileType.FromPath(mainForm.gclass1_0.GetScenarioTsbPath(nodeLayer.Path));
					fileType.Format = FileFormat.const_0;
				}
				// Clearing the functions first means only this run's functions are imported below.
				fileType.Fns.Clear();
				FunctionType function;
				if (!mainForm.GetMeshBuilder().TryFindFunction(AppConstants.SaveMenuLabel, AppConstants.MessageTitleText, true, builder.Log, out function))
				{
					return;
				}
				builder.Interpolate(fileType, function, ScopeKind.Option0, 0);
				FunctionType functionType = FindFunctionByFile(settingsPath);
				// If the settings-file function is missing, the cells are rebuilt once and the
				// lookup retried. Interpolation is skipped if it is still absent.
				if (functionType == null)
				{
					NeedsRefresh = true;
					RebuildCells(false);
					functionType = FindFunctionByFile(settingsPath);
				}
				if (functionType != null)
				{
					builder.Interpolate(fileType, functionType, ScopeKind.Option1, 0);
				}
				if (gclass38_10 != null && gclass38_10.Length != 0)
				{
					int pollutantIndex = -1;
					// This enumerates the same pollutant list that BuildFieldDefinitions uses. The
					// offset pollutantIndex*2 therefore matches the Max/Avg pair built for that
					// pollutant: the second pollutant starts at 2. A missing function for any
					// pollutant stops the whole report.
					foreach (TObject value in mainForm.GetProject().Lists[26].Values)
					{
						pollutantIndex++;
						if (!TryFindFunction(AppConstants.SaveMenuLabel, value.ID, true, builder.Log, out function))
						{
							return;
						}
						builder.Interpolate(fileType, function, ScopeKind.Option2, pollutantIndex * 2);
					}
				}
				builder.WriteResults();
				// Data is imported and the context file replaced only when at least one function
				// was added.
				if (fileType.Fns.Count > 0)
				{
					fileType.ImportData();
					mainForm.GetContext().ReplaceFile(fileType);
				}
				fileType.tgis_LayerVector_0 = nodeLayer;
				ProjectFile.SaveLayerSafely(nodeLayer);
			}
		}
		catch (Exception exception)
		{
			builder.AppendLog(AppHelpers.GetExceptionDetails(exception));
		}
		finally
		{
			AppHelpers.ResetCursor();
			builder.FlushLog();
			builder.ResetLayers();
			mainForm.RefreshAttributesAsync();
			mainForm.RefreshViewer();
		}
	}

	/// <summary>
	/// Returns null when no context file matches the path, ignoring case and surrounding spaces.
	/// Otherwise it looks up the function in that file's General category and returns null if it is
	/// absent.
	/// </summary>
	private FunctionType FindFunctionByFile(string filePath)
	{
		FunctionType result = null;
		int index;
		for (index = 0; index < mainForm.GetContext().list_0.Count; index++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(filePath, mainForm.GetContext().list_0[index].FilePath))
			{
				break;
			}
		}
		if (index >= mainForm.GetContext().list_0.Count)
		{
			return result;
		}
		FileType fileType = mainForm.GetContext().list_0[index];
		string functionType = Localizer2.GetLocalizedName("906");
		fileType.TryFindFunction("General", functionType, out result);
		return result;
	}

	/// <summary>
	/// Returns null for a null source. Otherwise it replaces any layer with the same name by a new
	/// Delaunay layer built from the source shapes. The viewer extent is widened to the source
	/// extent while importing, and the finally block restores it. After the layer is added, the
	/// instance is fetched again from the viewer by name before its shape type is set and its
	/// extent recalculated.
	/// </summary>
	internal static TGIS_LayerDelaunay CreateDelaunayLayer(TGIS_LayerVector sourceLayer, string layerName)
	{
		if (sourceLayer == null)
		{
			return null;
		}
		FormMain formMain = AppContext.MainForm;
		TGIS_LayerDelaunay delaunay = new TGIS_LayerDelaunay();
		formMain.RemoveLayerIfPresent(layerName);
		delaunay.Name = layerName;
		delaunay.CS = sourceLayer.CS;
		delaunay.TagInternal = 1;
		delaunay.Open();
		TGIS_Extent visibleExtent = formMain.tgis_ViewerWnd_0.VisibleExtent;
		try
		{
			formMain.tgis_ViewerWnd_0.VisibleExtent = formMain.AddExtentMargin(sourceLayer.Extent);
			delaunay.ImportLayer(sourceLayer, sourceLayer.Extent, (TGIS_ShapeType)1, "", false);
			formMain.AddLayerWithRefresh(delaunay, false);
			GC.Collect();
			delaunay = (TGIS_LayerDelaunay)formMain.tgis_ViewerWnd_0.Get(layerName);
			delaunay.DefaultShapeType = (TGIS_ShapeType)32;
			delaunay.RecalcExtent();
		}
		finally
		{
			formMain.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
		}
		return delaunay;
	}

	internal void BuildFieldDefinitions(bool applySettings = true)
	{
		// With no project the count is 0. Both arrays are still replaced with empty ones, and the
		// method returns before applying layer settings.
		int count = ((mainForm.GetProject() == null) ? 0 : mainForm.GetProject().Lists[26].Count);
		// Each pollutant gets four cell-layer definitions and two result definitions: 3 pollutants
		// give 12 and 6 entries.
		gclass38_9 = new FieldCatalog.FieldDefinition[count * 4];
		gclass38_10 = new FieldCatalog.FieldDefinition[count * 2];
		if (count == 0)
		{
			return;
		}
		string maxPrefix = Localizer2.GetLocalizedString("5305") + AppConstants.WordSpacing();
		string avgPrefix = Localizer2.GetLocalizedString("4734") + AppConstants.WordSpacing();
		string maxMassPrefix = Localizer2.GetLocalizedString("4126") + AppConstants.WordSpacing();
		string avgMassPrefix = Localizer2.GetLocalizedString("4105") + AppConstants.WordSpacing();
		int resultIndex = 0;
		int cellIndex = 0;
		foreach (TPollutant value in mainForm.GetProject().Lists[26].Values)
		{
			// Concentration fields use the pollutant's display units and mass fields use its base
			// unit. Each is wrapped as " (units)" and given twice, once per unit system.
			string units = $" ({value.GetDisplayUnits()})";
			string fieldKey = ProjectLayerSync.BuildShortFieldKey("Max", value.ID);
			gclass38_10[resultIndex++] = new FieldCatalog.FieldDefinition(maxPrefix + value.ID, fieldKey).WithDescriptionText(string.Format(Localizer2.GetLocalizedString("2190"), value.ID)).WithUnitSuffixes(units, units);
			fieldKey = ProjectLayerSync.BuildShortFieldKey("Avg", value.ID);
			gclass38_10[resultIndex++] = new FieldCatalog.FieldDefinition(avgPrefix + value.ID, fieldKey).WithDescriptionText(string.Format(Localizer2.GetLocalizedString("2191"), value.ID)).WithUnitSuffixes(units, units);
			// The cell-layer Max definition reuses the same short key as the result Max definition
			// and also records the pollutant ID as its model object name.
			fieldKey = ProjectLayerSync.BuildShortFieldKey("Max", value.ID);
			FieldCatalog.FieldDefinition maxField = new FieldCatalog.FieldDefinition(maxPrefix + value.ID, fieldKey).WithDescriptionText(string.Format(Localizer2.GetLocalizedString("4172"), value.ID)).WithUnitSuffixes(units, units);
			gclass38_9[cellIndex++] = maxField;
			maxField.ModelObjectName = value.ID;
			fieldKey = ProjectLayerSync.BuildShortFieldKey("Avg", value.ID);
			gclass38_9[cellIndex++] = new FieldCatalog.FieldDefinition(avgPrefix + value.ID, fieldKey).WithDescriptionText(string.Format(Localizer2.GetLocalizedString("4173"), value.ID)).WithUnitSuffixes(units, units);
			units = $" ({value.GetUnitBase()})";
			fieldKey = ProjectLayerSync.BuildShortFieldKey("MM_", value.ID);
			gclass38_9[cellIndex++] = new FieldCatalog.FieldDefinition(maxMassPrefix + value.ID, fieldKey).WithDescriptionText(string.Format(Localizer2.GetLocalizedString("4174"), value.ID)).WithUnitSuffixes(units, units);
			fieldKey = ProjectLayerSync.BuildShortFieldKey("AM_", value.ID);
			gclass38_9[cellIndex++] = new FieldCatalog.FieldDefinition(avgMassPrefix + value.ID, fieldKey).WithDescriptionText(string.Format(Localizer2.GetLocalizedString("4175"), value.ID)).WithUnitSuffixes(units, units);
		}
		if (applySettings)
		{
			ApplyLayerSettings();
		}
	}

	/// <summary>
	/// Removes a pollutant's four result fields from the cell layer and its two from the node
	/// layer. Each deletion that throws is ignored so the rest still run. The node layer is
	/// processed even when there is no cell layer. After saving each layer's properties, the
	/// table's stored view state for that layer is dropped.
	/// </summary>
	internal void ClearPollutantFields(string pollutantId)
	{
		List<string> list = new List<string>();
		if (!FormMain.HasResults || !IsEnabled)
		{
			return;
		}
		if (TryGetCellLayer(out var layer))
		{
			list.Add(ProjectLayerSync.BuildShortFieldKey("Max", pollutantId));
			list.Add(ProjectLayerSync.BuildShortFieldKey("Avg", pollutantId));
			list.Add(ProjectLayerSync.BuildShortFieldKey("MM_", pollutantId));
			list.Add(ProjectLayerSync.BuildShortFieldKey("AM_", pollutantId));
			for (int i = 0; i < list.Count; i++)
			{
				try
				{
					layer.DeleteField(list[i]);
				}
				catch
				{
				}
			}
			ProjectFile.SaveLayerProperties(layer, true);
			mainForm.GIStable.RemoveViewState(layer.Name);
		}
		if (!TryGetNodeLayer(out layer, out var message))
		{
			return;
		}
		list.Clear();
		list.Add(ProjectLayerSync.BuildShortFieldKey("Max", pollutantId));
		list.Add(ProjectLayerSync.BuildShortFieldKey("Avg", pollutantId));
		for (int j = 0; j < list.Count; j++)
		{
			try
			{
				layer.DeleteField(list[j]);
			}
			catch
			{
			}
		}
		ProjectFile.SaveLayerProperties(layer, true);
		mainForm.GIStable.RemoveViewState(layer.Name);
	}
}
