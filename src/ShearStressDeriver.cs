/*
 * Derives bed and bank shear stress series for selected links, and optionally a work series from
 * each, using the input file's function found under ConnectionLabel, link slopes read from a map
 * layer, and one coefficient per series. Settings round-trip through WriteDefinition and
 * ParseSetting as prefixed key=value lines. AppendResults validates flags and coefficients, finds
 * the required functions and loads slopes once. It then calls CreateShearSeries for each requested
 * stress function and, when asked, CreateWorkSeries on that result, so a work series always reads
 * the stress values just computed. Errors from each stage go to the shared output under their own
 * heading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;

internal class ShearStressDeriver : DeriveBase, IDisposable
{
	private const string CreateBedKey = "CreateBed=";

	private const string BedCoefKey = "BedCoef=";

	private const string CreateBankKey = "CreateBank=";

	private const string BankCoefKey = "BankCoef=";

	private const string CreateWork1Key = "CreateWork1=";

	private const string CriticalS1Key = "CriticalS1=";

	private const string CreateWork2Key = "CreateWork2=";

	private const string CriticalS2Key = "CriticalS2=";

	internal bool CreateBed;

	internal float BedCoef;

	internal bool CreateBank;

	internal float BankCoef;

	internal bool CreateWork1;

	internal float CriticalS1;

	internal bool CreateWork2;

	internal float CriticalS2;

	internal string BedSeriesName;

	internal string BankSeriesName;

	internal string Work1SeriesName;

	internal string Work2SeriesName;

	private NCommand loadFromLayerCommand;

	private NCommand addMissingCommand;

	/// <summary>
	/// Bed defaults to 0.97 and bank to 0.75, both inside the (0, 1] range AppendResults accepts.
	/// Critical stresses start at zero, which fails validation if a work series is requested before
	/// they are set.
	/// </summary>
	internal ShearStressDeriver(DeriveSettings owner)
		: base(owner)
	{
		CriticalS1 = 0f;
		CriticalS2 = 0f;
		DeriveKind = DeriveType.ShearStress;
		BedCoef = 0.97f;
		BankCoef = 0.75f;
		loadFromLayerCommand = new NCommand();
		loadFromLayerCommand.Properties.BeginGroup = true;
		loadFromLayerCommand.Click += loadFromLayerCommand_Click;
		addMissingCommand = new NCommand();
		addMissingCommand.Click += addMissingCommand_Click;
	}

	/// <summary>
	/// Each prefix is distinct, so at most one field changes per line; a line matching no key is
	/// ignored.
	/// </summary>
	internal override void ParseSetting(string setting)
	{
		if (setting.StartsWith(CreateBedKey))
		{
			CreateBed = AppHelpers.ToBoolOrFalse(setting.Substring(CreateBedKey.Length));
			return;
		}
		if (setting.StartsWith(CreateBankKey))
		{
			CreateBank = AppHelpers.ToBoolOrFalse(setting.Substring(CreateBankKey.Length));
			return;
		}
		if (setting.StartsWith(CreateWork1Key))
		{
			CreateWork1 = AppHelpers.ToBoolOrFalse(setting.Substring(CreateWork1Key.Length));
			return;
		}
		if (setting.StartsWith(CreateWork2Key))
		{
			CreateWork2 = AppHelpers.ToBoolOrFalse(setting.Substring(CreateWork2Key.Length));
			return;
		}
		if (setting.StartsWith(BedCoefKey))
		{
			BedCoef = AppHelpers.ParseFloatOrZero(setting.Substring(BedCoefKey.Length));
			return;
		}
		if (setting.StartsWith(BankCoefKey))
		{
			BankCoef = AppHelpers.ParseFloatOrZero(setting.Substring(BankCoefKey.Length));
			return;
		}
		if (setting.StartsWith(CriticalS1Key))
		{
			CriticalS1 = AppHelpers.ParseFloatOrZero(setting.Substring(CriticalS1Key.Length));
			return;
		}
		if (setting.StartsWith(CriticalS2Key))
		{
			CriticalS2 = AppHelpers.ParseFloatOrZero(setting.Substring(CriticalS2Key.Length));
		}
	}

	/// <summary>
	/// Writes the keys with the same prefixes ParseSetting reads, so a written section parses back;
	/// booleans appear as True or False, and nothing is written without selected items.
	/// </summary>
	internal override void WriteDefinition(StringBuilder output)
	{
		if (GetItemCount() > 0)
		{
			string format = "[{0}]\r\n";
			string format2 = "[{0} {1}]\r\n";
			string format3 = "{0}{1}\r\n";
			string text = DeriveKind.ToString();
			output.AppendFormat(format, text);
			output.AppendFormat(format3, "CreateAfterRun=", CreateAfterRun);
			output.AppendFormat(format3, CreateBedKey, CreateBed);
			output.AppendFormat(format3, CreateBankKey, CreateBank);
			output.AppendFormat(format3, CreateWork1Key, CreateWork1);
			output.AppendFormat(format3, CreateWork2Key, CreateWork2);
			output.AppendFormat(format3, BedCoefKey, BedCoef);
			output.AppendFormat(format3, BankCoefKey, BankCoef);
			output.AppendFormat(format3, CriticalS1Key, CriticalS1);
			output.AppendFormat(format3, CriticalS2Key, CriticalS2);
			if (LinkItems.Count > 0)
			{
				output.AppendFormat(format2, text, "Links");
				AppendItems(output, LinkItems);
				output.AppendLine();
			}
		}
	}

	protected virtual void Dispose3(bool disposing)
	{
		if (disposing)
		{
			loadFromLayerCommand.Dispose();
			addMissingCommand.Dispose();
		}
	}

	public void Dispose()
	{
		Dispose3(true);
		GC.SuppressFinalize(this);
	}

	internal override void RefreshCaptions()
	{
		loadFromLayerCommand.Properties.Text = Localizer2.GetLocalizedString("8445");
		addMissingCommand.Properties.Text = Localizer2.GetLocalizedString("8446");
	}

	private void addMissingCommand_Click(object sender, CommandEventArgs e)
	{
		AddMissingObjects(LinkItems, 8, true);
	}

	private void loadFromLayerCommand_Click(object sender, CommandEventArgs e)
	{
		LoadFromLayer(8, out var loaded);
		if (loaded && Owner.parentDerive != null)
		{
			Owner.parentDerive.ShowSelectedLocations();
			Owner.parentDerive.SetDirty(true);
			return;
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4784"), AppConstants.ToolbarLabels()[5].ToLower()), MessageBoxIcon.Hand);
	}

	internal override void AddCommands(NCommand parentCommand)
	{
		parentCommand.Commands.AddRange(new NCommand[2] { loadFromLayerCommand, addMissingCommand });
	}

	/// <summary>
	/// Fills slopes with each shape's name and Slope field from the layer named ObjectTypeNames[5].
	/// Nothing is added when there is no main form or that layer is not a vector layer. The
	/// caller's dictionary ignores case, so later lookups by link ID match regardless of case.
	/// </summary>
	private void LoadSlopes(Dictionary<string, float> slopes)
	{
		if (AppContext.MainForm != null && AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]) is TGIS_LayerVector layer)
		{
			List<long> list = AppHelpers.GetAllShapeIds(layer);
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
				string name = (shape == null) ? null : ShapeExtensions.GetName(shape);
				float slope = Convert.ToSingle(shape.GetField("Slope"));
				slopes.Add(name, slope);
			}
		}
	}

	/// <summary>
	/// Nothing runs unless items are selected and at least one of bed or bank is requested.
	/// </summary>
	internal override void AppendResults(StringBuilder output)
	{
		bool needsVelocity = false;
		StringBuilder errors = new StringBuilder();
		if (GetItemCount() == 0)
		{
			return;
		}
		if (!CreateBank && !CreateBed)
		{
			return;
		}
		try
		{
			// A coefficient outside (0, 1], such as 1.2 or 0, stops the run. A requested work
			// series needs a positive critical stress and sets needsVelocity, so the velocity
			// function is looked up only when some work series will use it.
			if (CreateBed)
			{
				if (BedCoef > 0f && BedCoef <= 1f)
				{
					if (CreateWork1)
					{
						if (CriticalS1 <= 0f)
						{
							errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("8456"), Localizer2.GetLocalizedString("8462").ToLower(), CriticalS1));
							return;
						}
						needsVelocity = true;
					}
				}
				else
				{
					errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("8465"), Localizer2.GetLocalizedString("8459") + " " + Localizer2.GetLocalizedString("3028").ToLower()));
					return;
				}
			}
			if (CreateBank)
			{
				if (BankCoef > 0f && BankCoef <= 1f)
				{
					if (CreateWork2)
					{
						if (CriticalS2 <= 0f)
						{
							errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("8456"), Localizer2.GetLocalizedString("8462").ToLower(), CriticalS2));
							return;
						}
						needsVelocity = true;
					}
				}
				else
				{
					errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("8465"), Localizer2.GetLocalizedString("8460") + " " + Localizer2.GetLocalizedString("3028").ToLower()));
					return;
				}
			}
			FileType inputFile = Owner.InputFile();
			if (inputFile == null)
			{
				errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("1905"), Owner.Title()));
				return;
			}
			// The ConnectionLabel function feeds every stress series, so its absence ends the run
			// with an error.
			if (!inputFile.TryFindFunction(AppConstants.PrintMenuTitle, AppConstants.ConnectionLabel, out var radiusFunction))
			{
				errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("6209"), AppConstants.ConnectionLabel));
				return;
			}
			PrepareFunction(radiusFunction, LinkItems);
			FunctionType velocityFunction = null;
			if (needsVelocity)
			{
				if (!inputFile.TryFindFunction(AppConstants.PrintMenuTitle, AppConstants.RemoveLabel, out velocityFunction))
				{
					errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("6209"), AppConstants.RemoveLabel));
					return;
				}
				PrepareFunction(velocityFunction, LinkItems);
			}
			FileType outputFile = Owner.OutputFile();
			// A null output file ends the run without any message.
			if (outputFile != null)
			{
				ResetDerivedFunctions();
				outputFile.TimeArray = inputFile.TimeArray;
				Dictionary<string, float> slopes = new Dictionary<string, float>(StringComparer.InvariantCultureIgnoreCase);
				LoadSlopes(slopes);
				if (CreateBed)
				{
					// Each stress function shares the category of radiusFunction, carries units
					// Pa, and is added to DerivedFunctions before its work series is built from
					// its values.
					FunctionType bedFunction = outputFile.GetOrAddFunctionByCategory(radiusFunction.Category, BedSeriesName);
					bedFunction.DataUnits = "Pa";
					BuildSelectionMap(bedFunction);
					CreateShearSeries(bedFunction, radiusFunction, inputFile, slopes, BedCoef, output);
					ApplySelection(bedFunction);
					DerivedFunctions.Add(bedFunction);
					if (CreateWork1 && velocityFunction != null)
					{
						CreateWorkSeries(outputFile, bedFunction, inputFile, velocityFunction, Work1SeriesName, CriticalS1, output);
					}
				}
				if (CreateBank)
				{
					FunctionType bankFunction = outputFile.GetOrAddFunctionByCategory(radiusFunction.Category, BankSeriesName);
					bankFunction.DataUnits = "Pa";
					BuildSelectionMap(bankFunction);
					CreateShearSeries(bankFunction, radiusFunction, inputFile, slopes, BankCoef, output);
					ApplySelection(bankFunction);
					DerivedFunctions.Add(bankFunction);
					if (CreateWork2 && velocityFunction != null)
					{
						CreateWorkSeries(outputFile, bankFunction, inputFile, velocityFunction, Work2SeriesName, CriticalS2, output);
					}
				}
			}
		}
		catch (Exception ex)
		{
			errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (errors.Length > 0)
			{
				output.AppendLine(string.Format(Localizer2.GetLocalizedString("882"), OriginalLabel));
				output.AppendLine(errors.ToString());
			}
		}
	}

	/// <summary>
	/// The scale factor is 0.3048 when the velocity function's units match
	/// GetVelocityUnitLabel(false), else 1. Locations come from the stress function, so only links
	/// that received a stress series get a work series; a link absent from the velocity function is
	/// reported, and one with an empty or wrong-length velocity series is skipped.
	/// </summary>
	private void CreateWorkSeries(FileType outputFile, FunctionType stressFunction, FileType inputFile, FunctionType velocityFunction, string seriesName, float criticalStress, StringBuilder output)
	{
		string missingFormat = Localizer2.GetLocalizedString("5255");
		StringBuilder errors = new StringBuilder();
		try
		{
			float num;
			if (velocityFunction.UnitsAre(FieldCatalog.GetVelocityUnitLabel(false)))
			{
				num = 0.3048f;
			}
			else
			{
				num = 1f;
			}
			FunctionType workFunction = outputFile.GetOrAddFunctionByCategory(stressFunction.Category, seriesName);
			workFunction.DataUnits = "Pa·m/s";
			BuildSelectionMap(workFunction);
			for (int i = 0; i < stressFunction.Locations.Count; i++)
			{
				TimeSeriesType stressSeries = stressFunction.Locations[i];
				string iD = stressFunction.Locations[i].ID;
				if (!velocityFunction.TryGetLocation(iD, out var velocitySeries))
				{
					errors.AppendLine("\t" + string.Format(missingFormat, iD, inputFile.Name, velocityFunction.Type));
				}
				else if (velocitySeries.Time != null && velocitySeries.Value != null && velocitySeries.Time.Length == inputFile.NumPoints)
				{
					TimeSeriesType workSeries = workFunction.GetOrAddLocation(iD);
					if (workSeries.Value == null || workSeries.Value.Length != inputFile.NumPoints)
					{
						workSeries.Value = new float[inputFile.NumPoints];
					}
					// The work series reuses the velocity series' time array rather than the input
					// file's.
					workSeries.Time = velocitySeries.Time;
					for (int j = 0; j < workSeries.Value.Length; j++)
					{
						// Example: stress 47.53, criticalStress 10, velocity -2 and factor 1 give
						// 37.53 × 2 = 75.06; stress below the critical value clamps to 0.
						double num2 = (stressSeries.Value[j] - criticalStress) * Math.Abs(velocitySeries.Value[j]) * num;
						if (num2 < 0.0)
						{
							num2 = 0.0;
						}
						workSeries.Value[j] = (float)num2;
					}
					workSeries.IsLoaded = true;
				}
			}
			ApplySelection(workFunction);
			DerivedFunctions.Add(workFunction);
		}
		catch (Exception ex)
		{
			errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (errors.Length > 0)
			{
				output.AppendLine(string.Format(Localizer2.GetLocalizedString("882"), seriesName));
				output.AppendLine(errors.ToString());
			}
		}
	}

	/// <summary>
	/// Stress at each point is coefficient × 9800 × radius value × unit factor × slope, the factor
	/// being 0.3048 when the units match GetDepthUnitLabel(false), else 1. Locations outside
	/// LinkItems are pruned afterward, and errors are printed under the stress function's type.
	/// </summary>
	private void CreateShearSeries(FunctionType stressFunction, FunctionType radiusFunction, FileType inputFile, Dictionary<string, float> slopes, float coefficient, StringBuilder output)
	{
		string missingFormat = Localizer2.GetLocalizedString("5255");
		StringBuilder errors = new StringBuilder();
		try
		{
			float num;
			if (radiusFunction.UnitsAre(FieldCatalog.GetDepthUnitLabel(false)))
			{
				num = 0.3048f;
			}
			else
			{
				num = 1f;
			}
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < LinkItems.Count; i++)
			{
				string text = LinkItems[i].Id;
				if (!dictionary.ContainsKey(text))
				{
					dictionary.Add(LinkItems[i].Id, i);
				}
				if (!radiusFunction.TryGetLocation(LinkItems[i].Id, out var radiusSeries))
				{
					errors.AppendLine("\t" + string.Format(missingFormat, LinkItems[i].Id, inputFile.Name, radiusFunction.Type));
					continue;
				}
				if (radiusSeries.Time == null || radiusSeries.Value == null || radiusSeries.Time.Length != inputFile.NumPoints)
				{
					continue;
				}
				float f;
				// A zero slope is reported yet still used, giving an all-zero series; a negative
				// slope is used by its magnitude; a link with no slope entry is reported and
				// computed with slope 0.
				if (slopes.ContainsKey(text))
				{
					slopes.TryGetValue(text, out f);
					if (f == 0f)
					{
						errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("7071"), f, text));
					}
					else if (f < 0f)
					{
						f = 0f - f;
					}
				}
				else
				{
					errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("6417"), text));
					f = 0f;
				}
				TimeSeriesType stressSeries = stressFunction.GetOrAddLocation(text);
				if (stressSeries.Value == null || stressSeries.Value.Length != inputFile.NumPoints)
				{
					stressSeries.Value = new float[inputFile.NumPoints];
				}
				stressSeries.Time = radiusSeries.Time;
				for (int j = 0; j < stressSeries.Value.Length; j++)
				{
					// Example: coefficient 0.97, radius 0.5, factor 1 and slope 0.01 give 0.97 ×
					// 9800 × 0.5 × 0.01 = 47.53.
					stressSeries.Value[j] = coefficient * 9800f * radiusSeries.Value[j] * num * f;
				}
				stressSeries.IsLoaded = true;
				stressFunction.TSFile.HasChanged = true;
			}
			// Removes locations not in LinkItems; k is stepped back because RemoveAt shifts the
			// next element into slot k.
			for (int k = 0; k < stressFunction.Locations.Count; k++)
			{
				if (!dictionary.ContainsKey(stressFunction.Locations[k].ID))
				{
					stressFunction.Locations.RemoveAt(k);
					k--;
				}
			}
		}
		catch (Exception ex)
		{
			errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (errors.Length > 0)
			{
				output.AppendLine(string.Format(Localizer2.GetLocalizedString("882"), stressFunction.Type));
				output.AppendLine(errors.ToString());
			}
		}
	}
}
