/*
 * Holds the runoff layer settings and manages the polygon layer found under SubcatchmentLayerName.
 * Two numbers, abattement and xlag, sit behind the ILayerPainter opacity and scale accessors. They
 * are saved with the enabled flag and per-raingage start and duration records, and read back by
 * LoadSettings. Layer access goes through TryGetLayer, which also adds missing fields and resets
 * the caption. The shapeNames index is kept in step as shapes are added, renamed, deleted or moved
 * to and from another layer. Attribute edits are validated against option lists and numeric rules,
 * and ComputeHydrograph builds a design storm time series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

public partial class RunoffSettings : ArmLayerController, ILayerPainter
{
	internal const string DesbordesKey = "Desbordes";

	/// <summary>
	/// Settings key for abattement; WriteSettings writes it and LoadSettings reads it back,
	/// defaulting to "0.8".
	/// </summary>
	private const string AbattementKey = "Abattement";

	private const string XlagKey = "Xlag";

	internal const string AlternativeRunoffKey = "Alternative Runoff";

	internal const string DesbordesRaingagesName = "Desbordes Raingages";

	/// <summary>
	/// Read and written through GetOpacity/SetOpacity. The constructor starts it at 1.0, and
	/// LoadSettings keeps it within (0, 1].
	/// </summary>
	private double abattement;

	/// <summary>
	/// Read and written through GetScale/SetScale. The constructor starts it at 0.8, and
	/// LoadSettings clamps it like abattement.
	/// </summary>
	private double xlag;

	/// <summary>
	/// Set by ComputeHydrograph: null on success, otherwise the reason it returned false.
	/// </summary>
	public string ErrorMessage;

	/// <summary>
	/// Name index for this layer's shapes, used for uniqueness checks, lookups by name and renames.
	/// </summary>
	private ShapeNameIndex shapeNames;

	private ArmInterfaceExporter exporter;

	public double GetOpacity()
	{
		return this.abattement;
	}

	public void SetOpacity(double value)
	{
		this.abattement = value;
	}

	public double GetScale()
	{
		return this.xlag;
	}

	public void SetScale(double value)
	{
		this.xlag = value;
	}

	internal ArmInterfaceExporter GetValidator()
	{
		// Re-points the exporter at the current project and project file, so callers never
		// validate against a project that has since been replaced.
		this.exporter.SetProjects(this.mainForm.GetProject(), this.mainForm.ProjectFile);
		return this.exporter;
	}

	public RunoffSettings(FormMain formMain) : base(formMain)
	{
		this.SetOpacity(1.0);
		this.SetScale(0.8);
		this.shapeNames = default(ShapeNameIndex);
		// The exporter is created once with this controller as its first argument; GetValidator
		// and IsValid refresh its project before each use.
		this.exporter = new ArmInterfaceExporter(this, null, null);
	}

	public void ApplySettings(Func<string, string, string> readSetting, Func<string, string, string> readRaingage)
	{
		RunoffSettings.LoadSettings(this, this.mainForm?.GetProject(), readSetting, readRaingage);
	}

	/// <summary>
	/// Static so it can apply stored settings to any ILayerPainter. A null readSetting leaves the
	/// painter untouched. readRaingage is used only when a project is present.
	/// </summary>
	internal static void LoadSettings(ILayerPainter painter, TProject project, Func<string, string, string> readSetting, Func<string, string, string> readRaingage)
	{
		if (readSetting == null)
		{
			return;
		}
		char[] separators = new char[]
		{
			','
		};
		// An unparsable or non-positive value falls back to 0.8, and anything above 1 is capped.
		// For example, "0" or "abc" becomes 0.8, "1.5" becomes 1.0 and "0.3" is kept.
		double value = AppHelpers.ParseDoubleOrZero(readSetting(AbattementKey, "0.8"));
		if (value <= 0.0)
		{
			value = 0.8;
		}
		if (value > 1.0)
		{
			value = 1.0;
		}
		painter.SetOpacity(value);
		value = AppHelpers.ParseDoubleOrZero(readSetting(XlagKey, "0.8"));
		if (value <= 0.0)
		{
			value = 0.8;
		}
		if (value > 1.0)
		{
			value = 1.0;
		}
		painter.SetScale(value);
		// Without a stored key the enabled flag defaults to false.
		painter.SetEnabled(AppHelpers.ToBoolOrFalse(readSetting(AlternativeRunoffKey, "false")));
		if (project == null)
		{
			return;
		}
		// Each raingage's stored value is "startOA,duration" with decimal points, matching what
		// WriteSettings writes. Entries without exactly two parts are ignored.
		foreach (TRaingage raingage in project.Lists[2].Values)
		{
			string text = readRaingage(raingage.ID, string.Empty);
			if (!string.IsNullOrEmpty(text))
			{
				string[] parts = text.Split(separators);
				if (parts.Length == 2)
				{
					// If TryParse fails, value becomes 0, so the start time becomes OA date zero
					// and the duration becomes 0.
					double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
					raingage.StartTime = DateTime.FromOADate(value);
					double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
					raingage.Duration = value;
				}
			}
		}
	}

	internal void EnsureVectorSelected()
	{
		// Turns the controller on only when the named layer exists and is a SubcatchmentLayer; it
		// never turns it off.
		if (this.mainForm.ViewerWnd.Get(SubcatchmentLayerName) is SubcatchmentLayer)
		{
			this.SetEnabled(true);
		}
	}

	public bool TryGetLayer(out TGIS_LayerVector layer)
	{
		return RunoffSettings.TryGetLayer(this, this.mainForm.ViewerWnd, out layer);
	}

	internal bool HasSelectedVectorLayer()
	{
		TGIS_LayerVector layer;
		// Requires the SWMM engine, the enabled flag, a usable polygon layer and at least one
		// shape. The TryGetLayer call can add fields to the layer as a side effect.
		return this.mainForm.IsSwmmEngine() && this.IsEnabled() && this.TryGetLayer(out layer) && AppHelpers.GetAllShapeIds(layer).Count > 0;
	}

	/// <summary>
	/// Fails when the painter is disabled, the layer is missing or the layer is not a polygon
	/// layer. A layer under that name that is not a TGIS_LayerVector makes the cast throw, which
	/// shows an error dialog and returns false.
	/// </summary>
	public static bool TryGetLayer(ILayerPainter painter, IGIS_Viewer viewer, out TGIS_LayerVector layer)
	{
		layer = null;
		if (!painter.IsEnabled())
		{
			return false;
		}
		try
		{
			TGIS_LayerVector found = null;
			found = (TGIS_LayerVector)viewer.Get(SubcatchmentLayerName);
			// Besides checking, this adds any missing runoff fields and restores the layer
			// caption.
			if (!RunoffSettings.EnsureLayerFields(painter, found))
			{
				return false;
			}
			layer = found;
			return layer != null;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Three cases apply when enabled under the SWMM engine. An existing SubcatchmentLayer only
	/// gets its fields ensured. A different layer holding the name is deleted and rebuilt. A
	/// missing layer is rebuilt.
	/// </summary>
	internal void RefreshLayer()
	{
		try
		{
			if (this.IsEnabled() && this.mainForm.IsSwmmEngine())
			{
				TGIS_Layer found = VectorLayerExtensions.FindLayerByName(this.mainForm.ViewerWnd, SubcatchmentLayerName);
				SubcatchmentLayer subcatchmentLayer = found as SubcatchmentLayer;
				if (subcatchmentLayer != null)
				{
					TGIS_LayerVector layer = subcatchmentLayer;
					RunoffSettings.EnsureLayerFields(this, layer);
					return;
				}
				if (found != null)
				{
					this.mainForm.DeleteLayerByName(SubcatchmentLayerName);
				}
				this.RefreshSubcatchments();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			// This finally block also runs after the early return above, so the paint event is
			// rebound whenever the controller is enabled, even when an exception was only written
			// to the console.
			if (this.IsEnabled())
			{
				this.mainForm.RebindLayerPaintEvent();
			}
		}
	}

	/// <summary>
	/// Returns false for a missing or non-polygon layer. Otherwise the three definition sets share
	/// one fieldIndex, so a name added by an earlier pass is not added again by a later one.
	/// </summary>
	private static bool EnsureLayerFields(ILayerPainter painter, TGIS_LayerVector layer)
	{
		if (layer == null || layer.DefaultShapeType != TGIS_ShapeType.Polygon)
		{
			return false;
		}
		bool changed = false;
		List<FieldCatalog.FieldDefinition> selected = RunoffOptions.GetSelectedFields();
		Dictionary<string, int> fieldIndex = LayerUtils.GetFieldIndexMap(layer);
		RunoffSettings.AddMissingFields(layer, selected.ToArray(), fieldIndex, ref changed);
		RunoffSettings.AddMissingFields(layer, RunoffOptions.FieldDefinitions(), fieldIndex, ref changed);
		RunoffSettings.AddMissingFields(layer, RunoffOptions.TotalDefinitions(), fieldIndex, ref changed);
		// When the caption differs, it is reset to the saved layer name and the static settings
		// field is set to this painter cast as RunoffSettings. That is null for any other
		// ILayerPainter, in which case the gallery refresh is skipped.
		if (layer.Caption != ArmLayerController.savedLayerName)
		{
			layer.Caption = ArmLayerController.savedLayerName;
			RunoffSettings.settings = painter as RunoffSettings;
			if (settings != null)
			{
				settings.mainForm.layerCtrl.LayerTree.RefreshGallery();
			}
		}
		return true;
	}

	/// <summary>
	/// Adds each definition whose name is not yet in fieldIndex and records its new position at
	/// once. A name repeated in the same or a later array is therefore added only once.
	/// </summary>
	private static void AddMissingFields(TGIS_LayerVector layer, FieldCatalog.FieldDefinition[] definitions, Dictionary<string, int> fieldIndex, ref bool changed)
	{
		int i = 0;
		while (i < definitions.Length)
		{
			string name = definitions[i].Name;
			if (!fieldIndex.ContainsKey(name))
			{
				layer.AddField(name, definitions[i].FieldType, definitions[i].Width, definitions[i].Decimals);
				fieldIndex[name] = layer.FindField(name);
				changed = true;
			}
			i++;
		}
	}

	/// <summary>
	/// Writes one record per key into the given section. The numbers use ToString(), so they follow
	/// the current culture.
	/// </summary>
	public void WriteSettings(ProjectFile projectFile, int section)
	{
		projectFile.AddRecord(section, AbattementKey, this.GetOpacity().ToString());
		projectFile.AddRecord(section, XlagKey, this.GetScale().ToString());
		projectFile.AddRecord(section, AlternativeRunoffKey, this.IsEnabled().ToString());
		// Raingage records are written only when registration is checked and a project exists, and
		// only for gages with a positive duration.
		if (FormMain.IsRegistrationChecked && this.mainForm.GetProject() != null)
		{
			foreach (TRaingage raingage in this.mainForm.GetProject().Lists[2].Values)
			{
				if (raingage.Duration > 0.0)
				{
					// Invariant culture keeps the decimal point distinct from the comma separator
					// that LoadSettings splits on. For example, OA start 0.25 and duration 2 are
					// written as "0.25,2".
					projectFile.AddRecord(section, raingage.ID, string.Format(CultureInfo.InvariantCulture, "{0},{1}", raingage.StartTime.ToOADate(), raingage.Duration));
				}
			}
		}
	}

	/// <summary>
	/// Resets the total fields on every shape, provided TryGetLayer succeeds.
	/// </summary>
	internal void ProcessLayer()
	{
		TGIS_LayerVector layer;
		if (!this.TryGetLayer(out layer))
		{
			return;
		}
		RunoffSettings.SetDefaultFieldValues(layer);
	}

	internal static string[] GetFieldNames()
	{
		// Returns the names of RunoffOptions.TotalDefinitions() in their catalog order.
		string[] names = new string[RunoffOptions.TotalDefinitions().Length];
		for (int i = 0; i < RunoffOptions.TotalDefinitions().Length; i++)
		{
			names[i] = RunoffOptions.TotalDefinitions()[i].Name;
		}
		return names;
	}

	/// <summary>
	/// Every total field of every shape is set to "0", then expression fields are re-evaluated so
	/// that values derived from those totals match the zeros.
	/// </summary>
	internal static void SetDefaultFieldValues(TGIS_LayerVector layer)
	{
		string[] fieldnames = RunoffSettings.GetFieldNames();
		List<TField> fields = LayerFieldConfig.GetFieldsByNames(layer, fieldnames);
		List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeIds[i]);
			// MakeEditable's result is reassigned, and the fields are written through that
			// returned shape.
			shape = shape.MakeEditable();
			for (int j = 0; j < fieldnames.Length; j++)
			{
				shape.SetField(fieldnames[j], "0");
			}
			if (fields != null && fields.Count > 0)
			{
				ShapeExtensions.ApplyExpressionFields(shape, fields);
			}
		}
	}

	/// <summary>
	/// Builds a piecewise-linear rainfall intensity curve on a minute axis. Breakpoint row 0 holds
	/// times and row 1 holds intensities in depth per minute. The curve rises from 0 at minute 0 to
	/// twice the base rate at peakOffset, peaks halfway through the intense period, falls back at
	/// its end, and reaches 0 at durationHours*60.
	/// </summary>
	public bool ComputeHydrograph(double intenseDuration, double totalDepth, double intenseDepth, double peakOffset, double durationHours, double timeStep, ref TTimeseries series, int format, bool toInches)
	{
		this.ErrorMessage = null;
		double[,] breakpoints = new double[2, 5];
		bool result;
		try
		{
			double intenseRate = intenseDepth / intenseDuration;
			// The intense depth and duration are taken out of the storm. For example, total 50,
			// intense 30 over 60 minutes and 4 hours give intenseRate 0.5 and baseRate 20/180 ≈
			// 0.111 per minute.
			double baseRate = (totalDepth - intenseDepth) / (durationHours * 60.0 - intenseDuration);
			breakpoints[0, 0] = 0.0;
			breakpoints[1, 0] = 0.0;
			breakpoints[0, 1] = peakOffset;
			breakpoints[1, 1] = 2.0 * baseRate;
			breakpoints[0, 2] = breakpoints[0, 1] + intenseDuration / 2.0;
			// The peak sits at the midpoint of the intense period. In the example above it is
			// 2*(0.5-0.111) ≈ 0.778 per minute.
			breakpoints[1, 2] = 2.0 * (intenseRate - baseRate);
			breakpoints[0, 3] = breakpoints[0, 1] + intenseDuration;
			breakpoints[1, 3] = 2.0 * baseRate;
			breakpoints[0, 4] = durationHours * 60.0;
			breakpoints[1, 4] = 0.0;
			// The row count includes minute 0. For example, 4 hours with a 5-minute step gives
			// 240/5+1 = 49 rows at minutes 0 to 240.
			int count = (int)(durationHours * 60.0 / timeStep + 1.0);
			// Table columns: 0 is time in minutes, 1 is intensity, 2 is depth in the step
			// (intensity × timeStep), and 3 is cumulative depth.
			double[,] table = new double[count, 4];
			table[0, 0] = 0.0;
			table[0, 1] = 0.0;
			table[0, 2] = 0.0;
			table[0, 3] = 0.0;
			for (int i = 1; i < count; i++)
			{
				table[i, 0] = timeStep * (double)i;
			}
			// The four loops below share j, so each segment picks up at the first row its
			// predecessor did not fill. Each loop stops at the first time past its segment's end.
			int j = 1;
			for (; j < count; j++)
			{
				// With peakOffset 0 this breaks on the first row, because that row's time is
				// already positive, so the division below never runs with a zero divisor.
				if (table[j, 0] > breakpoints[0, 1])
				{
					break;
				}
				table[j, 1] = breakpoints[1, 1] / breakpoints[0, 1] * table[j, 0];
				table[j, 2] = table[j, 1] * timeStep;
				table[j, 3] = table[j - 1, 3] + table[j, 2];
			}
			for (; j < count; j++)
			{
				if (table[j, 0] > breakpoints[0, 2])
				{
					break;
				}
				table[j, 1] = breakpoints[1, 1] + (breakpoints[1, 2] - breakpoints[1, 1]) / (breakpoints[0, 2] - breakpoints[0, 1]) * (table[j, 0] - breakpoints[0, 1]);
				table[j, 2] = table[j, 1] * timeStep;
				table[j, 3] = table[j - 1, 3] + table[j, 2];
			}
			for (; j < count; j++)
			{
				if (table[j, 0] > breakpoints[0, 3])
				{
					break;
				}
				table[j, 1] = breakpoints[1, 2] - (breakpoints[1, 2] - breakpoints[1, 3]) / (breakpoints[0, 3] - breakpoints[0, 2]) * (table[j, 0] - breakpoints[0, 2]);
				table[j, 2] = table[j, 1] * timeStep;
				table[j, 3] = table[j - 1, 3] + table[j, 2];
			}
			for (; j < count; j++)
			{
				if (table[j, 0] > breakpoints[0, 4])
				{
					break;
				}
				table[j, 1] = breakpoints[1, 3] - breakpoints[1, 3] / (breakpoints[0, 4] - breakpoints[0, 3]) * (table[j, 0] - breakpoints[0, 3]);
				table[j, 2] = table[j, 1] * timeStep;
				table[j, 3] = table[j - 1, 3] + table[j, 2];
			}
			if (toInches)
			{
				// Divides every intensity and depth column by 25.4 to convert millimetres to
				// inches.
				for (j = 0; j < count; j++)
				{
					table[j, 1] /= 25.4f;
					table[j, 2] /= 25.4f;
					table[j, 3] /= 25.4f;
				}
			}
			for (j = 0; j < count; j++)
			{
				series.Dates.Add("");
				// Dates stay empty, and times are whole minutes because the table time is
				// truncated to int.
				series.Times.Add(FormRaingage.FormatMinutes((int)table[j, 0]));
			}
			if (format == 0)
			{
				for (j = 0; j < count; j++)
				{
					// Format 0 reports intensity per hour, that is per-minute intensity × 60,
					// rounded to 2 decimals.
					double value = Math.Round(table[j, 1] * 60.0, 2);
					series.Values.Add(value.ToString());
				}
			}
			else if (format == 1)
			{
				for (j = 0; j < count; j++)
				{
					double value = Math.Round(table[j, 2], 2);
					series.Values.Add(value.ToString());
				}
			}
			else
			{
				// For an unknown format the times have already been appended to the series before
				// returning false, while no values have been added.
				if (format != 2)
				{
					this.ErrorMessage = "Unknow rain format.";
					return false;
				}
				for (j = 0; j < count; j++)
				{
					double value = Math.Round(table[j, 3], 2);
					series.Values.Add(value.ToString());
				}
			}
			result = true;
		}
		catch (Exception ex)
		{
			// Any exception ends as a false return with its message kept in ErrorMessage.
			this.ErrorMessage = ex.Message;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Rebuilds the name index from the layer when one is available, and otherwise empties it.
	/// </summary>
	internal void LoadShapes()
	{
		TGIS_LayerVector layer;
		if (this.TryGetLayer(out layer))
		{
			this.shapeNames.Load(layer);
			return;
		}
		this.shapeNames.Reset(false);
	}

	internal TGIS_Shape GetShape(string name)
	{
		return this.shapeNames.GetEditableShape(name);
	}

	internal TGIS_Shape GetShape(ListViewItem item)
	{
		// The shape name is the item's first sub-item; a null item gives a null name.
		string name = item?.SubItems[0].Text;
		return this.GetShape(name);
	}

	/// <summary>
	/// Returns true for shapes outside the subcatchment layer. Failures fill error with a localized
	/// message built from the caption, the value, the layer name and the shape name.
	/// </summary>
	internal bool ValidateFieldValue(TGIS_Shape shape, string fieldName, ref string value, out string error)
	{
		error = null;
		if (shape != null && this.IsSubcatchmentLayer(shape.Layer))
		{
			FieldCatalog.FieldDefinition definition = RunoffOptions.FieldDefinitions()[12];
			// Name, RainGage and Outlet go through the text check. A Name equal to the current
			// one, ignoring case and outer spaces, passes at once. Another name already in the
			// index is rejected. Name-type fields that pass then continue to the option and
			// numeric checks below.
			if (this.IsNameField(fieldName))
			{
				string current = AppHelpers.GetShapeFieldString(shape, "Name");
				if (!ShapeAttributeValidator.ValidateTextAttribute(current, fieldName, value, ref error))
				{
					return false;
				}
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(current, value))
					{
						return true;
					}
					if (this.shapeNames.Contains(value))
					{
						error = ShapeAttributeValidator.GetSecondText();
						return false;
					}
				}
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, definition.Name))
			{
				try
				{
					// Only an integer above 1 is accepted. "3" passes, while "1", "2.5" and "abc"
					// fail: the last two throw in Convert.ToInt32, which is caught.
					if (Convert.ToInt32(value) > 1.0)
					{
						return true;
					}
				}
				catch
				{
				}
				error = string.Format(Localizer2.GetLocalizedString("3682"), new object[]
				{
					definition.Caption,
					value,
					shape.Layer.Name,
					AppHelpers.GetShapeFieldString(shape, "Name")
				});
				return false;
			}
			string caption;
			string[] options = this.GetAllowedValues(fieldName, shape, out caption);
			if (options != null)
			{
				// MatchOption takes value by ref, so an accepted entry may come back rewritten.
				if (ShapeAttributeValidator.MatchOption(options, ref value))
				{
					return true;
				}
				error = string.Format(Localizer2.GetLocalizedString("3682"), new object[]
				{
					caption,
					value,
					shape.Layer.Name,
					AppHelpers.GetShapeFieldString(shape, "Name")
				});
				// When options exist, they are listed in the message as "should be 'a', 'b'".
				if (options.Length != 0)
				{
					string text = error;
					error = string.Concat(new string[]
					{
						text,
						"\r\n    should be '",
						string.Join("', '", options),
						"'."
					});
				}
				return false;
			}
			// The first catalog field checked here must be non-negative and the other two must be
			// percentages. Any other field passes.
			int[] checkedIndices = new int[]
			{
				9,
				10,
				15
			};
			for (int i = 0; i < checkedIndices.Length; i++)
			{
				definition = FieldCatalog.SubcatchmentFields()[checkedIndices[i]];
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, definition.GetFieldName()))
				{
					bool valid;
					if (i == 0)
					{
						valid = ShapeAttributeValidator.IsNonNegative(value);
					}
					else
					{
						valid = ShapeAttributeValidator.IsPercentage(value);
					}
					if (!valid)
					{
						error = string.Format(Localizer2.GetLocalizedString("3682"), new object[]
						{
							definition.Caption,
							value,
							shape.Layer.Name,
							AppHelpers.GetShapeFieldString(shape, "Name")
						});
						return false;
					}
					break;
				}
			}
			return true;
		}
		return true;
	}

	/// <summary>
	/// When field 0's value is not among the unit choices for the shape's runoff method, it is
	/// replaced with the first choice and the expressions that depend on it are re-run. Any
	/// exception, for example from an empty choice list, is swallowed.
	/// </summary>
	internal void NormalizeRunoffType(TGIS_Shape shape)
	{
		try
		{
			string runoffType = AppHelpers.GetShapeFieldString(shape, "RunoffType");
			int method;
			ArmLayerController.TryFindRunoffMethod(ref runoffType, false, out method);
			string[] choices = RunoffPropertyBuilder.GetUnitChoices(method);
			string fieldName = RunoffOptions.FieldDefinitions()[0].GetFieldName();
			string current = AppHelpers.GetShapeFieldString(shape, fieldName);
			if (RainfallRunoffModel.IndexOfOption(choices, current) < 0)
			{
				current = choices[0];
				shape.SetField(fieldName, current);
				ShapeExtensions.ApplyAutoExpressionsForField(shape, fieldName);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// X and Y move the shape along axis 1 or 2. Name updates the index and applies the rename
	/// across the active project. Other fields are ignored here.
	/// </summary>
	internal void SetFieldValue(TGIS_Shape shape, string fieldName, string value)
	{
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "X"))
		{
			ShapeAttributeValidator.MoveShapeAlongAxis(shape, 1, value);
			return;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Y"))
		{
			ShapeAttributeValidator.MoveShapeAlongAxis(shape, 2, value);
			return;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
		{
			// The old name is read from the shape, so this must run before the shape's Name field
			// is overwritten; otherwise old and new names would be the same.
			string oldName = AppHelpers.GetShapeFieldString(shape, "Name");
			this.shapeNames.Rename(oldName, value);
			TranslationTables renames = new TranslationTables();
			renames.AddTooltip(oldName, value);
			this.mainForm.GetActiveProject().ApplyRenames(renames, null);
		}
	}

	/// <summary>
	/// Returns null when the field has no fixed option list. caption is set only when a list is
	/// returned.
	/// </summary>
	private string[] GetAllowedValues(string fieldName, TGIS_Shape shape, out string caption)
	{
		caption = null;
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, RunoffOptions.FieldDefinitions()[18].Name))
		{
			caption = RunoffOptions.FieldDefinitions()[18].Caption;
			return RunoffOptions.UnitHydrographMethods;
		}
		if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, RunoffOptions.FieldDefinitions()[0].Name))
		{
			string runoffType = AppHelpers.GetShapeFieldString(shape, "RunoffType");
			int method;
			ArmLayerController.TryFindRunoffMethod(ref runoffType, false, out method);
			caption = RunoffOptions.FieldDefinitions()[0].Caption;
			// Method 8 uses the ModratMethodNames list; every other method, including an
			// unrecognized RunoffType, uses MethodNames.
			if (method == 8)
			{
				return RunoffTypeValues.ModratMethodNames;
			}
			return RunoffTypeValues.MethodNames;
		}
		else
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, RunoffOptions.FieldDefinitions()[3].Name))
			{
				caption = RunoffOptions.FieldDefinitions()[3].Caption;
				return InfiltrationValues.ChoiceLabels;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, RunoffOptions.FieldDefinitions()[2].Name))
			{
				caption = RunoffOptions.FieldDefinitions()[2].Caption;
				return InfiltrationModel.MethodNames;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, RunoffOptions.FieldDefinitions()[6].Name))
			{
				caption = RunoffOptions.FieldDefinitions()[6].Caption;
				return DimensionlessUnitHydrograph.PrfLabels;
			}
			return null;
		}
	}

	internal bool IsNameField(string fieldName)
	{
		return AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "RainGage") || AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Outlet");
	}

	/// <summary>
	/// Drops the layer's tables, deletes the layer, removes the ARM file and report when they
	/// exist, and removes the ARM file's context entry.
	/// </summary>
	internal void DeleteLayer()
	{
		TGIS_LayerVector layer = (TGIS_LayerVector)this.mainForm.ViewerWnd.Get(SubcatchmentLayerName);
		this.mainForm.ProjectFile.DropLayerTables(SubcatchmentLayerName);
		FormDeleteLayer.DeleteLayer(layer, null);
		if (File.Exists(this.mainForm.ProjectFile.ArmFilePath))
		{
			File.Delete(this.mainForm.ProjectFile.ArmFilePath);
		}
		if (File.Exists(this.mainForm.ProjectFile.ArmReportPath))
		{
			File.Delete(this.mainForm.ProjectFile.ArmReportPath);
		}
		this.mainForm.GetContext().RemoveByPath(this.mainForm.ProjectFile.ArmFilePath);
	}

	internal void ConvertAllShapes()
	{
		StringBuilder sb = new StringBuilder();
		TGIS_LayerVector sourceLayer = (TGIS_LayerVector)this.mainForm.ViewerWnd.Get(SubcatchmentLayerName);
		TGIS_LayerVector targetLayer = (TGIS_LayerVector)this.mainForm.ViewerWnd.Get(AppConstants.ObjectTypeNames[0]);
		if (sourceLayer == null || targetLayer == null)
		{
			return;
		}
		// Shape ids are collected before the loop because ConvertShape deletes each source shape
		// from this layer.
		List<long> shapeIds = AppHelpers.GetAllShapeIds(sourceLayer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = sourceLayer.GetShape(shapeIds[i]);
			if (shape != null)
			{
				shape = shape.MakeEditable();
				this.ConvertShape(shape, targetLayer, sb);
			}
		}
		// Skip messages from all shapes are written as one log entry, and only when there are any.
		if (sb.Length > 0)
		{
			this.mainForm.WriteLogMessage(sb.ToString(), AppConstants.ApplicationTitle);
		}
		this.mainForm.SetCurrentLayer(targetLayer);
	}

	/// <summary>
	/// Moves one shape into the target layer, unless its name is already used in the project; in
	/// that case it is skipped with a log line.
	/// </summary>
	internal void ConvertShape(TGIS_Shape source, TGIS_LayerVector targetLayer, StringBuilder log)
	{
		string name = (source != null) ? ShapeExtensions.GetName(source) : null;
		if (this.mainForm.GetProject().IsIdUsed(name))
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("2663"), name));
			return;
		}
		List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(source);
		TGIS_Shape target = targetLayer.CreateShape(TGIS_ShapeType.Polygon);
		target = target.MakeEditable();
		AppHelpers.SetShapeParts(target, parts);
		this.shapeNames.Unregister(name);
		this.mainForm.CopyShapeAttributes(source, target, targetLayer);
		this.mainForm.SubcatchmentController.AddShape(target, true, log, null);
		string sourceField = RunoffOptions.FieldDefinitions()[19].GetFieldName();
		string targetField = FieldCatalog.SubcatchmentFields()[12].GetFieldName();
		// Copies the value of runoff field 19 into subcatchment field 12 of the new shape.
		target.SetField(targetField, source.GetField(sourceField));
		// This second copy runs after AddShape and the field 19 copy, so source values written
		// here take precedence over any value those steps set for the same fields.
		this.mainForm.CopyShapeAttributes(source, target, targetLayer);
		this.CopyLengthAndWidth(source, target);
		// The source is deleted only after all values are copied from it.
		source.Layer.Delete(source.Uid);
		ShapeExtensions.Select(target);
	}

	/// <summary>
	/// Width is area × unit factor / length. The factor is 10000 m² per hectare for SI and 43560
	/// ft² per acre otherwise. For example, 2 ha and 100 m give 200, and 1 acre and 300 ft give
	/// 145.2.
	/// </summary>
	private void CopyLengthAndWidth(TGIS_Shape source, TGIS_Shape target)
	{
		double area = AppHelpers.ToDoubleOrZero(source.GetField("Area"));
		string lengthText = AppHelpers.GetShapeFieldString(source, "Length");
		double length = AppHelpers.ParseDoubleOrZero(lengthText);
		double areaFactor = (this.mainForm.GetProject() == null || this.mainForm.GetProject().UnitSystem != FieldCatalog.TUnitSystem.SI) ? 43560.0 : 10000.0;
		double width = area * areaFactor / length;
		target.SetField("Length", lengthText);
		List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(target.Layer, "Width");
		this.mainForm.SetShapeAttribute(target, "Width", width, false, fields, false);
	}

	/// <summary>
	/// The reverse of ConvertShape: copies a shape from another layer into this one when it has a
	/// non-empty name not already in this index. Its name is removed from project list 3 and from
	/// the main form's first name index. Otherwise a log line is written when log is given.
	/// </summary>
	internal void ReplaceShape(TGIS_Shape source, TGIS_LayerVector targetLayer, StringBuilder log)
	{
		string name = (source != null) ? ShapeExtensions.GetName(source) : null;
		if (!string.IsNullOrEmpty(name) && !this.shapeNames.Contains(name))
		{
			List<TGIS_Point>[] parts = AppHelpers.GetShapeParts(source);
			TGIS_Shape target = targetLayer.CreateShape(TGIS_ShapeType.Polygon);
			target = target.MakeEditable();
			AppHelpers.SetShapeParts(target, parts);
			this.mainForm.GetProject().Lists[3].Remove(name);
			this.mainForm.ShapeNameIndexes[0].Unregister(name);
			this.mainForm.CopyShapeAttributes(source, target, targetLayer);
			this.AddShape(target, true, null);
			// Attributes are copied again after AddShape so that the source's values override the
			// defaults AddShape just wrote.
			this.mainForm.CopyShapeAttributes(source, target, targetLayer);
			source.Layer.Delete(source.Uid);
			ShapeExtensions.Select(target);
			return;
		}
		if (log != null)
		{
			log.AppendLine(ArmLayerController.savedLayerName + AppConstants.ColonSeparator() + string.Format(Localizer2.GetLocalizedString("2663"), name));
		}
	}

	/// <summary>
	/// Fixes the shape's name first. A new shape gets all defaults. An existing shape gets its
	/// centroid as X/Y, defaults only when RunoffType is empty, and re-evaluated expressions. The
	/// name is registered last.
	/// </summary>
	internal void AddShape(TGIS_Shape shape, bool isNew, List<TField> fields = null)
	{
		string name = this.EnsureShapeName(shape);
		if (fields == null)
		{
			fields = LayerFieldConfig.GetCachedFields((shape != null) ? shape.Layer : null);
		}
		if (isNew)
		{
			this.InitializeNewShape(shape, fields);
		}
		else if (shape != null)
		{
			shape.Lock(TGIS_Lock.Projection);
			TGIS_Point centroid = shape.Centroid();
			shape.Unlock();
			this.mainForm.SetShapeAttribute(shape, "X", centroid.X, false, null, false);
			this.mainForm.SetShapeAttribute(shape, "Y", centroid.Y, false, null, false);
			if (string.IsNullOrEmpty(AppHelpers.GetShapeFieldString(shape, "RunoffType")))
			{
				this.SetDefaultFields(shape);
			}
			ShapeExtensions.ApplyExpressionFields(shape, fields);
		}
		if (this.mainForm.GetSettingsFlag())
		{
			ShapeMeasures.UpdateShapeArea(shape, null);
		}
		this.shapeNames.Register(shape, name);
	}

	/// <summary>
	/// Separator characters are replaced with underscores before the empty check. A name that is
	/// still empty gets a generated id, which is written back to the shape.
	/// </summary>
	private string EnsureShapeName(TGIS_Shape shape)
	{
		string name = AppHelpers.GetShapeFieldString(shape, "Name");
		if (AppHelpers.ContainsSeparatorChars(name))
		{
			name = AppHelpers.ReplaceSeparatorsWithUnderscore(name);
			shape.SetField("Name", name);
		}
		if (string.IsNullOrEmpty(name))
		{
			name = this.mainForm.GetRunoffSettings().GenerateId();
			shape.SetField("Name", name);
		}
		return name;
	}

	private void InitializeNewShape(TGIS_Shape shape, List<TField> fields)
	{
		this.SetSubcatchmentDefaults(shape);
		this.SetDefaultFields(shape);
		ShapeExtensions.ApplyExpressionFields(shape, fields);
	}

	/// <summary>
	/// DefaultParameterValues is read by the same index as FieldDefinitions, so it must be at least
	/// as long.
	/// </summary>
	internal void SetDefaultFields(TGIS_Shape shape)
	{
		for (int i = 0; i < RunoffOptions.FieldDefinitions().Length; i++)
		{
			string fieldName = RunoffOptions.FieldDefinitions()[i].GetFieldName();
			shape.SetField(fieldName, RunoffOptions.DefaultParameterValues[i]);
		}
		// Catalog field 51 is set to 100 for SI projects and 300 otherwise, including when there
		// is no project.
		string lengthField = FieldCatalog.SubcatchmentFields()[51].GetFieldName();
		if (this.mainForm.GetProject() != null && this.mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			shape.SetField(lengthField, 100);
			return;
		}
		shape.SetField(lengthField, 300);
	}

	private void SetSubcatchmentDefaults(TGIS_Shape shape)
	{
		// A fresh TSubcatch provides the default values, with Data[10] forced to "0" before
		// copying.
		TSubcatch subcatch = new TSubcatch(this.mainForm.GetProject());
		TGIS_Point centroid = shape.Centroid();
		List<FieldCatalog.FieldDefinition> fields = RunoffOptions.GetSelectedFields();
		this.mainForm.SetShapeAttribute(shape, "X", centroid.X, false, null, false);
		this.mainForm.SetShapeAttribute(shape, "Y", centroid.Y, false, null, false);
		subcatch.Data[10] = "0";
		for (int i = 0; i < fields.Count; i++)
		{
			// Only selected fields whose DataIndex lies from 7 up to the end of Data are filled.
			if (fields[i].DataIndex >= 7 && fields[i].DataIndex < subcatch.Data.Length)
			{
				string fieldName = fields[i].GetFieldName();
				shape.SetField(fieldName, subcatch.Data[fields[i].DataIndex]);
			}
		}
		this.SetUnitDefaults(shape);
	}

	/// <summary>
	/// Catalog fields 30 to 32 are filled from the SI or US default table; DefaultValueIndices
	/// picks the entry used for each field.
	/// </summary>
	private void SetUnitDefaults(TGIS_Shape shape)
	{
		string[] defaults;
		if (this.mainForm.GetProject() != null && this.mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			defaults = FieldCatalog.DefaultValuesSI;
		}
		else
		{
			defaults = FieldCatalog.DefaultValuesUs;
		}
		int[] indices = FieldCatalog.DefaultValueIndices;
		this.mainForm.SetShapeAttribute(shape, FieldCatalog.SubcatchmentFields()[30].GetFieldName(), defaults[indices[0]], false, null, false);
		this.mainForm.SetShapeAttribute(shape, FieldCatalog.SubcatchmentFields()[31].GetFieldName(), defaults[indices[1]], false, null, false);
		this.mainForm.SetShapeAttribute(shape, FieldCatalog.SubcatchmentFields()[32].GetFieldName(), defaults[indices[2]], false, null, false);
	}

	internal void DeleteShape(TGIS_Shape shape)
	{
		if (shape != null)
		{
			string name = AppHelpers.GetShapeFieldString(shape, "Name");
			// The name leaves the index before the shape is deleted; a shape without a layer is
			// only unregistered.
			this.shapeNames.Unregister(name);
			TGIS_Layer layer = shape.Layer;
			if (layer != null)
			{
				layer.Delete(shape.Uid);
			}
		}
	}

	internal void RemoveId(string name)
	{
		this.shapeNames.DeleteByName(name);
	}

	internal bool IdExists(string name)
	{
		return this.shapeNames.Contains(name);
	}

	/// <summary>
	/// Draws ids from the project's runoff prefix counter until one is not in this controller's
	/// name index. Each draw advances the counter by IDincrement.
	/// </summary>
	internal string GenerateId()
	{
		string id = this.mainForm.GetProject().IDPrefixRunoff.NextId(this.mainForm.GetProject().IDincrement);
		while (this.IdExists(id))
		{
			id = this.mainForm.GetProject().IDPrefixRunoff.NextId(this.mainForm.GetProject().IDincrement);
		}
		return id;
	}

	internal LayerSettings CreateLayerWrapper()
	{
		TGIS_LayerVector layer;
		// Returns null when the controller is disabled or the layer is unavailable.
		if (this.IsEnabled() && this.TryGetLayer(out layer))
		{
			return new LayerSettings(layer, null);
		}
		return null;
	}

	internal void ApplyLayerWrapper(LayerSettings settings)
	{
		TGIS_LayerVector layer;
		if (this.IsEnabled() && settings != null && this.TryGetLayer(out layer))
		{
			settings.ApplyToLayer(layer);
		}
	}

	internal void ApplyToLayerTarget(LayerStyle style)
	{
		if (this.IsEnabled() && style != null)
		{
			style.ApplyToLayerNamed(SubcatchmentLayerName);
		}
	}

	internal void ClearShapes()
	{
		this.shapeNames.Reset(false);
	}

	internal Dictionary<string, string> GetFieldNameSet()
	{
		// Keys ignore case. Add throws if two of the three catalog fields resolve to the same
		// name.
		Dictionary<string, string> names = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		int[] indices = new int[]
		{
			0,
			5,
			6
		};
		for (int i = 0; i < indices.Length; i++)
		{
			string fieldName = FieldCatalog.SubcatchmentFields()[indices[i]].GetFieldName();
			names.Add(fieldName, fieldName);
		}
		return names;
	}

	internal Dictionary<string, long> GetShapeIds()
	{
		TGIS_LayerVector layer;
		Dictionary<string, long> result;
		// Without a usable layer the result is an empty case-insensitive dictionary.
		if (this.TryGetLayer(out layer))
		{
			result = VectorLayerExtensions.BuildShapeNameIndex(layer);
		}
		else
		{
			result = new Dictionary<string, long>(StringComparer.InvariantCultureIgnoreCase);
		}
		return result;
	}

	internal void RenameShape(TGIS_LayerVector layer, ObjectEntry entry, List<TField> fields)
	{
		// Skipped when the new text is empty or identical, compared case-sensitively, so a change
		// of case alone still renames.
		if (!string.IsNullOrEmpty(entry.Text) && !(entry.Key == entry.Text))
		{
			TGIS_Shape shape = layer.GetShape(entry.Handle);
			shape = shape.MakeEditable();
			this.mainForm.SetShapeAttribute(shape, "Name", entry.Text, false, fields, false);
			// A known old key is renamed in place; otherwise the shape is registered under its new
			// name.
			if (this.shapeNames.Contains(entry.Key))
			{
				this.shapeNames.Rename(entry.Key, entry.Text);
				return;
			}
			this.shapeNames.Register(shape, entry.Text);
		}
	}

	public void Refresh()
	{
		this.mainForm.ResetAfterRun(false);
	}

	internal bool IsValid()
	{
		// Points the exporter at the current project before asking for the inflow reference check.
		this.exporter.SetProjects(this.mainForm.GetProject(), this.mainForm.ProjectFile);
		return this.exporter.EnsureInflowReference();
	}
}
