/*
 * Manages a project's run outputs, its package (.pcz) link and its on-disk file set. Scenario
 * output files are opened into or removed from the main form's file context. Binary outputs are
 * checked through their header and trailer, which decides HasValidOutput and IncludeStatus.
 * Package settings are read from the project INI, a newer package file triggers a prompt, and one
 * choice re-imports it. Copy lists are built pairwise into parallel source and target lists, and
 * GIS layers are reloaded from settings after any legacy shapefile renames.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Properties;
using TatukGIS.NDK;

public partial class ProjectFile
{
	internal void RegisterOutputFiles()
	{
		// The index maps an opened file path to the scenario number that owns it, so a file
		// already registered is never opened twice.
		var fileIndex = mainForm.GetContext().GetFileIndex();
		
		for (var i = 0; i < Scenarios.Count; ++i)
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[i].InputPath, InputFilePath))
			{
				// This is true for every scenario that reaches here, because the enclosing test
				// has already excluded the one whose input is the active input file.
				var isOtherScenario = !AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[i].InputPath, InputFilePath);
				// Output, ARM and extra-layer files are each handled alike: opened only when they
				// exist on disk and are not yet indexed, then indexed under scenario i.
				if (File.Exists(Scenarios[i].gclass1_0.OutputFilePath) && !fileIndex.ContainsKey(Scenarios[i].gclass1_0.OutputFilePath))
				{
					FileType fileType;
					mainForm.GetContext().OpenFile(Scenarios[i].gclass1_0.OutputFilePath, false, isOtherScenario, out fileType);
					fileIndex.Add(Scenarios[i].gclass1_0.OutputFilePath, i);
				}
				if (File.Exists(Scenarios[i].gclass1_0.ArmFilePath) && !fileIndex.ContainsKey(Scenarios[i].gclass1_0.ArmFilePath))
				{
					FileType fileType;
					mainForm.GetContext().OpenFile(Scenarios[i].gclass1_0.ArmFilePath, false, isOtherScenario, out fileType);
					fileIndex.Add(Scenarios[i].gclass1_0.ArmFilePath, i);
				}
				if (File.Exists(Scenarios[i].gclass1_0.ExtraLayerPath) && !fileIndex.ContainsKey(Scenarios[i].gclass1_0.ExtraLayerPath))
				{
					FileType fileType;
					mainForm.GetContext().OpenFile(Scenarios[i].gclass1_0.ExtraLayerPath, false, isOtherScenario, out fileType);
					fileIndex.Add(Scenarios[i].gclass1_0.ExtraLayerPath, i);
				}
			}
		}
	}

	
	private void RemoveOutputFilesFromList()
	{
		int index;
		for (var i = 0; i < Scenarios.Count; ++i)
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(Scenarios[i].InputPath, InputFilePath))
			{
				// Only the output and extra-layer files of non-active scenarios are looked up;
				// TryFindFile supplies the position to remove.
				if (mainForm.GetContext().TryFindFile(Scenarios[i].gclass1_0.OutputFilePath, out index))
				{
					mainForm.GetContext().Files.RemoveAt(index);
				}
				if (mainForm.GetContext().TryFindFile(Scenarios[i].gclass1_0.ExtraLayerPath, out index))
				{
					mainForm.GetContext().Files.RemoveAt(index);
				}
			}
		}
	}

	
	/// <summary>
	/// Returns the project object to an unloaded state: run flags and names, the coordinate system,
	/// panels, open documents, the bridge cache, layer paths and buffered messages are all cleared.
	/// </summary>
	private void ResetState()
	{
		RunStarted = false;
		ActiveRunName = null;
		ActiveProjectName = null;
		coordinateSystem = null;
		NotifyUpdates = false;
		mainForm.GetResultsPanel().IsLoaded = false;
		mainForm.GetOutputPanel().SetActive(false);
		mainForm.GetOpenDocuments().Clear();
		mainForm.ModelBridge.Cache.Clear();
		LayerPaths.Clear();
		FormMain.ResetMessageBuffer();
	}

	
	/// <summary>
	/// Panels are refreshed before ValidateRunOutputs, and buffered messages are flushed last so
	/// that anything logged during validation is included.
	/// </summary>
	private void RefreshAfterRun()
	{
		mainForm.UpdateAutoLengthButton();
		mainForm.MapPanel.RefreshLayers();
		if (FormMain.IsNetworkLoaded && mainForm.IsSwmmEngine())
		{
			mainForm.GetProfilePanel().RefreshProfiles();
		}
		mainForm.GetOutputPanel().Reload();
		mainForm.GetResultsPanel().RefreshResults();
		mainForm.Graph.EventsManager.SetPlottingPositions(mainForm.ModelBridge.PlottingPositions);
		ValidateRunOutputs();
		FormMain.FlushMessages("");
	}

	
	/// <summary>
	/// Derives the default Scale from the INI defaults, with a fallback to 100 when no INI is
	/// found. When both area and width are positive, Scale becomes area times a unit factor over
	/// width. SI example: area 5, width 500 gives 5 * 10000 / 500 = 100.
	/// </summary>
	private void LoadSubcatchArea()
	{
		Scale = 100.0;
		var directoryName = IniFilePath2;
		if (!File.Exists(directoryName))
		{
			directoryName = GetIniFilePath();
		}
		if (File.Exists(directoryName))
		{
			var iniFile = new IniFile(directoryName);
			var area = AppHelpers.ParseDoubleOrZero(iniFile.Read("Defaults", "SUBCATCH_AREA"));
			var width = AppHelpers.ParseDoubleOrZero(iniFile.Read("Defaults", "SUBCATCH_WIDTH"));
			if (area > 0.0 && width > 0.0)
			{
				if (mainForm.GetProject() != null && mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
				{
					Scale = area * 10000.0 / width;
				}
				else
				{
					Scale = area * 43560.0 / width;
				}
			}
			// A stored flow length overrides the computed value, which serves only as the default
			// text passed to the INI read.
			directoryName = iniFile.ReadOrDefault("Defaults", "SUBCATCH_FLOWLENGTH", Scale.ToString());
			Scale = AppHelpers.ParseDoubleOrZero(directoryName);
		}
	}

	
	internal void SaveAndRefresh()
	{
		// Engine settings are reloaded from the project INI on every call, while the file and
		// graph steps run only for the active project.
		var iniFile = new IniFile(IniFilePath);
		mainForm.ModelBridge.LoadSettings(iniFile, null);
		if (IsActiveProject())
		{
			// The non-scenario files are taken before OpenStartupLayers runs and then handed to
			// the model bridge afterwards, so the order of these calls matters.
			var files = TakeNonScenarioFiles();
			OpenStartupLayers();
			mainForm.ModelBridge.ApplyFiles(files);
			ApplyScenarioFunctionType();
			mainForm.Graph.SelectGraph(mainForm.ModelBridge.GraphName);
		}
		LoadChartLayers(iniFile);
	}

	
	private void WrapVectorLayers()
	{
		// The count is read once before the loop; any vector layer that is not already a
		// PcswmmVectorLayer gets a LayerFieldConfig built from it.
		int i = 0;
		int count = mainForm.GisViewer.Items.Count;
		while (i < count)
		{
			if (!(mainForm.GisViewer.Items.get_Items(i) is PcswmmVectorLayer))
			{
				if (mainForm.GisViewer.Items.get_Items(i) is TGIS_LayerVector layerVector)
				{
					// The new object is not kept; only the constructor's work on the layer is
					// wanted.
					new LayerFieldConfig(layerVector);
				}
			}
			i++;
		}
	}

	
	private void LoadPackageInfo(IniFile settings)
	{
		// Concatenated without a separator, so the default assumes BaseDirectory already ends with
		// one.
		var defaultPath = BaseDirectory + ProjectName + ".pcz";
		PackagePath = settings.ReadOrDefault("General", "Package Path", defaultPath);
		// Stays at the current time unless a "Package Date" value is present; that value is read
		// as an OLE Automation date number.
		LastModified = System.DateTime.Now;
		var value = settings.ReadOrDefault("General", "Package Date", string.Empty);
		if (!string.IsNullOrEmpty(value))
		{
			LastModified = DateTime.FromOADate(AppHelpers.ParseDoubleOrZero(value));
		}
		value = settings.ReadOrDefault("General", "Notify Updates", string.Empty);
		if (!string.IsNullOrEmpty(value))
		{
			NotifyUpdates = AppHelpers.ToBoolOrFalse(value);
		}
	}

	
	/// <summary>
	/// Returns false only when a dialog is dismissed without a listed choice or an import fails; it
	/// returns true in every other case, including when notifications are off.
	/// </summary>
	private bool CheckPackageUpdate(IniFile settings)
	{
		if (!NotifyUpdates)
		{
			return true;
		}
		mainForm.SetProgressBar(Localizer2.GetLocalizedString("2556"), 1);
		try
		{
			if (File.Exists(PackagePath))
			{
				var fileInfo = new FileInfo(PackagePath);
				// Differences are rounded to whole seconds, so small timestamp jitter is ignored;
				// a package written 3 s after the stored date gives 3 > 1 and prompts.
				if (Math.Round((fileInfo.LastWriteTime - LastModified).TotalSeconds) > 1.0)
				{
					if (!ShowUpdateDialog(out var choice))
					{
						return false;
					}
					// Choice 0 imports the package, 1 opens the project as it is, and 2 also turns
					// notifications off.
					if (choice == 0)
					{
						return ImportPackage();
					}
					if (choice == 2)
					{
						DisableUpdateNotifications(settings);
					}
				}
			}
			else
			{
				if (!ShowOpenPackageDialog(out var openChoice))
				{
					return false;
				}
				if (openChoice == 2)
				{
					DisableUpdateNotifications(settings);
				}
			}
		}
		finally
		{
			// The progress bar opened above is closed on every path, including the early returns.
			mainForm.CloseBar();
		}
		return true;
	}

	
	private void DisableUpdateNotifications(IniFile settings)
	{
		NotifyUpdates = false;
		// The setting is saved, so later opens skip the check too.
		settings.Write("General", "Notify Updates", "false");
	}

	
	private bool ShowOpenPackageDialog(out int choice)
	{
		var dialog = new TaskDialog(mainForm);
		dialog.AddCommandLink(1, Resources.OpenProject, Localizer2.GetLocalizedString("2565"), Localizer2.GetLocalizedString("2566"));
		dialog.AddCommandLink(2, Resources.cancel48, Localizer2.GetLocalizedString("2567"), Localizer2.GetLocalizedString("2568"));
		dialog.SetContent(FormMain.ErrorCaption(), Localizer2.GetLocalizedString("2569"), string.Format(Localizer2.GetLocalizedString("2570"), PackagePath), default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 2);
		choice = dialog.ShowAndWait();
		// Command 1 opens the project without the package and command 2 also disables
		// notifications; any other result, such as closing the dialog, counts as cancel.
		return choice == 1 || choice == 2;
	}

	
	private bool ImportPackage()
	{
		var packager = new ProjectPackager(mainForm, PackagePath);
		var baseDirectory = BaseDirectory;
		string modelFile;
		// Aborts when the package holds no model file to extract into the project folder.
		if (!packager.TryFindModelFile(baseDirectory, PackagePath, out modelFile))
		{
			return false;
		}
		var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(modelFile);
		// A package built for a differently named model is not imported; the user is told, and
		// true is still returned so opening continues.
		if (!AppHelpers.EqualsIgnoreCaseTrimmed(fileNameWithoutExtension, ProjectName))
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2564"), fileNameWithoutExtension, ProjectName), MessageBoxIcon.Asterisk);
		}
		else
		{
			packager.notifyMe = NotifyUpdates;
			if (!packager.LoadProjectPackage(baseDirectory, PackagePath, modelFile, true))
			{
				return false;
			}
			// After extraction the whole project is reloaded from its INI so the imported files
			// take effect.
			mainForm.LoadProjectFile(IniFilePath);
		}
		return true;
	}

	
	private bool ShowUpdateDialog(out int choice)
	{
		var dialog = new TaskDialog(mainForm);
		var message = Localizer2.GetLocalizedString("2557");
		var colorHex = AppHelpers.ColorToHex(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
		var detail = string.Format(Localizer2.GetLocalizedString("2558"), HttpUtility.HtmlEncode(PackagePath));
		// The heading is drawn in the palette's control text colour, and the package path is
		// HTML-encoded because the dialog text is marked up.
		message = string.Format("<font size='11' color='{0}'><b>{1}</b></font><br/><br/>{2}", colorHex, message, detail);
		dialog.SetText(FormMain.ErrorCaption(), message, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
		dialog.AddCommandLink(0, Resources.Update, Localizer2.GetLocalizedString("2559"), string.Format(Localizer2.GetLocalizedString("2560"), LastModified));
		dialog.AddCommandLink(1, Resources.OpenProject, Localizer2.GetLocalizedString("557"), Localizer2.GetLocalizedString("2561"));
		dialog.AddCommandLink(2, Resources.cancel48, Localizer2.GetLocalizedString("2562"), Localizer2.GetLocalizedString("2563"));
		choice = dialog.ShowAndWait();
		// The three command links use ids 0 to 2; only those count as a real choice.
		return choice == 0 || choice == 1 || choice == 2;
	}

	
	/// <summary>
	/// A null settings argument makes the method read the project INI itself. Missing entries
	/// default to today's date and "0:00".
	/// </summary>
	internal void InitStartingDateTime(IniFile settings)
	{
		var defaultValue = GetTodayString();
		if (settings == null)
		{
			settings = new IniFile(IniFilePath);
		}
		StartingDate = settings.ReadOrDefault("General", "Starting Date", defaultValue);
		defaultValue = "0:00";
		StartingTime = settings.ReadOrDefault("General", "Starting Time", defaultValue);
	}

	
	private string GetTodayString()
	{
		return DateTime.Now.ToString("MM/dd/yyyy");
	}

	
	internal void SaveRunIncompleteFlag()
	{
		var iniFile = new IniFile(IniFilePath);
		// Stored as the bool's text, "True" or "False".
		iniFile.Write("Project Summary", "Run Incomplete", IsSelected.ToString());
	}

	
	private void LoadPackageSettings()
	{
		var iniFile = new IniFile(IniFilePath);
		LoadPackageInfo(iniFile);
	}

	
	/// <summary>
	/// The package path is built from the source project's package folder and this project's name;
	/// for example, a source package C:\Pkg\A.pcz and project B give C:\Pkg\B.pcz, which is then
	/// saved to this project's INI.
	/// </summary>
	internal void SetPackagePath(ProjectFile source)
	{
		if (string.IsNullOrEmpty(source.PackagePath))
		{
			// Loads the source's package settings first when its path is still unset.
			source.LoadPackageSettings();
		}
		var folder = Path.GetDirectoryName(source.PackagePath);
		if (!folder.EndsWith("\\"))
		{
			folder += "\\";
		}
		PackagePath = folder + ProjectName + ".pcz";
		var iniFile = new IniFile(IniFilePath);
		iniFile.Write("General", "Package Path", PackagePath);
	}

	
	public void ResetResults(bool validate)
	{
		var iniFile = new IniFile(IniFilePath2);
		// Marks the results as saved and current in the second INI, so a later ValidateRunOutputs
		// leaves IncludeStatus false.
		iniFile.Write("Results", "Saved", "1");
		iniFile.Write("Results", "Current", "1");
		IsSelected = false;
		SaveRunIncompleteFlag();
		LastErrorMessage = null;
		if (validate)
		{
			ValidateRunOutputs();
			IncludeStatus = false;
		}
	}

	
	private void LoadErrorMessage()
	{
		// If the report's version line does not parse as an engine version, the line itself is
		// kept as the run's error message.
		SwmmVersions.TryParseVersion(SwmmReportImporter.ReadReportVersionLine(ReportFilePath, out var versionLine), out var parsed);
		if (!parsed)
		{
			LastErrorMessage = versionLine;
			return;
		}
		LastErrorMessage = null;
	}

	
	/// <summary>
	/// Output counts as valid only when the report and output paths differ from the input path,
	/// both files exist and the binary check passes. The finally block sets HasValidOutput on every
	/// path, including the early EPANET return and exceptions.
	/// </summary>
	internal void ValidateRunOutputs()
	{
		var isValid = false;
		try
		{
			var reportPath = ReportFilePath;
			var outputPath = OutputFilePath;
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(reportPath, InputFilePath) && !AppHelpers.EqualsIgnoreCaseTrimmed(outputPath, InputFilePath) && File.Exists(reportPath) && File.Exists(outputPath))
			{
				if (mainForm.IsEpanetEngine())
				{
					isValid = IsValidBinaryOutput(outputPath);
					return;
				}
				isValid = IsValidSwmmOutput(outputPath);
				LoadErrorMessage();
			}
		}
		finally
		{
			HasValidOutput = isValid;
			IncludeStatus = true;
			// IncludeStatus stays true unless output is valid and the second INI's
			// "Results/Current" is "0".
			if (HasValidOutput && File.Exists(IniFilePath2))
			{
				var iniFile = new IniFile(IniFilePath2);
				IncludeStatus = iniFile.ReadOrDefault("Results", "Current", "1") == "0";
			}
		}
	}

	
	/// <summary>
	/// Accepts a file that is at least 56 bytes long. The trailer must end with the magic number
	/// after a positive period count, and the header must start with the same magic and carry a
	/// version from minVersion up to the engine's current code.
	/// </summary>
	private bool IsValidBinaryOutput(string path)
	{
		FileStream fileStream = null;
		BinaryReader binaryReader = null;
		var magicNumber = 516114521;
		var minVersion = 20012;
		var maxVersion = (int)EngineWrapper.GetVersionCode(PCSWMM.EPANET.VEPANET.EPANET2_2);

		bool result;

		try
		{
			var version = (int)EngineWrapper.GetVersionCode(PCSWMM.EPANET.VEPANET.EPANET2_2);
			if (version > maxVersion)
			{
				maxVersion = version;
			}
			fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			if (fileStream.Length < 56L)
			{
				fileStream.Close();
				fileStream = null;
				return false;
			}
			binaryReader = new BinaryReader(fileStream);
			// The last 12 bytes hold the period count, an integer that is skipped, and the closing
			// magic number.
			binaryReader.BaseStream.Seek(-12L, SeekOrigin.End);
			var periods = binaryReader.ReadInt32();
			binaryReader.ReadInt32();
			var endMagic = binaryReader.ReadInt32();
			binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
			var startMagic = binaryReader.ReadInt32();
			var fileVersion = binaryReader.ReadInt32();
			if (endMagic != magicNumber)
			{
				return false;
			}
			if (periods <= 0)
			{
				return false;
			}
			if (startMagic == magicNumber && fileVersion >= minVersion && fileVersion <= maxVersion)
			{
				return true;
			}
			return false;
		}
		catch
		{
			result = false;
		}
		finally
		{
			// Closing the reader also closes its stream, so the stream is closed directly only
			// when no reader was made.
			if (binaryReader != null)
			{
				binaryReader.Close();
			}
			else if (fileStream != null)
			{
				fileStream.Close();
			}
		}
		return result;
	}

	
	/// <summary>
	/// Works like IsValidBinaryOutput but reads a 16-byte trailer with an extra error code, and
	/// rejects a file whose error code is nonzero even when magic and version match.
	/// </summary>
	private bool IsValidSwmmOutput(string path)
	{
		FileStream fileStream = null;
		BinaryReader binaryReader = null;
		var magicNumber = 516114522;
		var minVersion = 50001;
		var maxVersion = (int)SwmmVersions.GetVersionCode(SwmmVersions.SwmmVersion.SWMM5_2_4);
		
		bool result;
		
		try
		{
			var version = (int)SwmmVersions.GetVersionCode(SwmmVersions.SwmmVersion.SWMM5_2_4);
			if (version > maxVersion)
			{
				maxVersion = version;
			}
			fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			if (fileStream.Length < 56L)
			{
				fileStream.Close();
				fileStream = null;
				return false;
			}
			binaryReader = new BinaryReader(fileStream);
			// Trailer layout from the end: one skipped integer, the period count, the error code
			// and the closing magic number.
			binaryReader.BaseStream.Seek(-16L, SeekOrigin.End);
			binaryReader.ReadInt32();
			var periods = binaryReader.ReadInt32();
			var errorCode = binaryReader.ReadInt32();
			var endMagic = binaryReader.ReadInt32();
			binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
			var startMagic = binaryReader.ReadInt32();
			var fileVersion = binaryReader.ReadInt32();
			if (endMagic != magicNumber)
			{
				return false;
			}
			if (periods <= 0)
			{
				return false;
			}
			if (startMagic == magicNumber && fileVersion >= minVersion && fileVersion <= maxVersion)
			{
				if (errorCode != 0)
				{
					return false;
				}
				return true;
			}
			return false;
		}
		catch
		{
			result = false;
		}
		finally
		{
			if (binaryReader != null)
			{
				binaryReader.Close();
			}
			else if (fileStream != null)
			{
				fileStream.Close();
			}
		}
		return result;
	}

	
	/// <summary>
	/// Renames shapefiles whose names match ObjectTypeKeys to the name at the same index in
	/// ObjectTypeNames. When files under the new names already exist, the user may choose to delete
	/// the old ones instead. Returns true when there is nothing to do or the work succeeds, and
	/// false on cancel, locked files, name clashes or errors.
	/// </summary>
	private bool MigrateShapefiles()
	{
		var messages = new StringBuilder();
		FileStream[] streams = null;
		var sources = new List<string>();
		var targets = new List<string>();
		var rename = true;
		try
		{
			if (!Directory.Exists(LayerDirectory))
			{
				return true;
			}
			var files = Directory.GetFiles(LayerDirectory, "*.shp");
			// Case-insensitive, so names that differ only by case count as the same layer.
			var existingNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (var i = 0; i < files.Length; i++)
			{
				var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(files[i]);
				if (!existingNames.ContainsKey(fileNameWithoutExtension))
				{
					existingNames.Add(fileNameWithoutExtension, i);
				}
			}
			var keyIndex = 0;
			while (keyIndex < AppConstants.ObjectTypeKeys.Length && !existingNames.ContainsKey(AppConstants.ObjectTypeKeys[keyIndex]))
			{
				keyIndex++;
			}
			if (keyIndex < AppConstants.ObjectTypeKeys.Length)
			{
				var nameIndex = 0;
				while (nameIndex < AppConstants.ObjectTypeNames.Length && !existingNames.ContainsKey(AppConstants.ObjectTypeNames[nameIndex]))
				{
					nameIndex++;
				}
				// Some layers already use the new names, so the choice offered here is to discard
				// the old files rather than rename them.
				if (nameIndex < AppConstants.ObjectTypeNames.Length)
				{
					var dialog = new TaskDialog(mainForm);
					dialog.AddCommandLink(1, Resources.OpenProject, Localizer2.GetLocalizedString("557"), Localizer2.GetLocalizedString("2571"));
					dialog.AddCommandLink(0, Resources.cancel48, Localizer2.GetLocalizedString("2572"), Localizer2.GetLocalizedString("2573"));
					var fileName = HttpUtility.HtmlEncode(Path.GetFileName(InputFilePath));
					var question = Localizer2.GetLocalizedString("2574");
					var content = "{0}<br/><br/>{1}";
					content = string.Format(content, question, fileName);
					dialog.SetContent(FormMain.ErrorCaption(), Localizer2.GetLocalizedString("2575"), content, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
					// Command 1 continues and anything else cancels; choosing 1 switches the pass
					// from renaming to deleting.
					if (dialog.ShowAndWait() != 1)
					{
						return false;
					}
					rename = false;
				}
				if (rename)
				{
					var dialog2 = new TaskDialog(mainForm);
					dialog2.AddCommandLink(1, Resources.OpenProject, Localizer2.GetLocalizedString("557"), Localizer2.GetLocalizedString("2576"));
					dialog2.AddCommandLink(0, Resources.cancel48, Localizer2.GetLocalizedString("2572"), Localizer2.GetLocalizedString("2577"));
					var fileName2 = HttpUtility.HtmlEncode(Path.GetFileName(InputFilePath));
					var question2 = Localizer2.GetLocalizedString("2578");
					var content2 = "{0}<br/><br/>{1}";
					content2 = string.Format(content2, question2, fileName2);
					dialog2.SetContent(FormMain.ErrorCaption(), Localizer2.GetLocalizedString("2579"), content2, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 0);
					if (dialog2.ShowAndWait() != 1)
					{
						return false;
					}
				}
				for (var i = 0; i < AppConstants.ObjectTypeKeys.Length; i++)
				{
					// All files sharing the key as base name, such as .shp, .dbf and .shx, are
					// collected; the first match of the key in the full path is replaced, so K.shp
					// under the layer folder becomes N.shp there.
					files = Directory.GetFiles(LayerDirectory, AppConstants.ObjectTypeKeys[i] + ".*");
					for (var j = 0; j < files.Length; j++)
					{
						var position = files[j].IndexOf(AppConstants.ObjectTypeKeys[i], StringComparison.InvariantCultureIgnoreCase);
						if (position >= 0)
						{
							var target = files[j].Substring(0, position) + AppConstants.ObjectTypeNames[i] + files[j].Substring(position + AppConstants.ObjectTypeKeys[i].Length);
							sources.Add(files[j]);
							targets.Add(target);
						}
					}
				}
				streams = new FileStream[sources.Count];
				// The streams array matches sources by index, and every entry still open is closed
				// before the file is moved and again in the finally block.
				var failed = Backstage.HasLockedFiles(messages, sources, streams);
				if (failed)
				{
					return false;
				}
				if (rename)
				{
					// Renaming stops before any move if a target already exists; each clash is
					// logged.
					for (var i = 0; i < targets.Count; i++)
					{
						if (File.Exists(targets[i]))
						{
							messages.AppendLine(string.Format(FormMain.VersionLabel(), targets[i]));
							failed = true;
						}
					}
					if (failed)
					{
						return false;
					}
				}
				for (var i = 0; i < sources.Count; i++)
				{
					if (streams[i] != null)
					{
						streams[i].Close();
						streams[i] = null;
					}
					if (rename)
					{
						File.Move(sources[i], targets[i]);
					}
					else
					{
						File.Delete(sources[i]);
					}
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			// Errors are only logged, and control falls through to return false.
			messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (streams != null)
			{
				for (var i = 0; i < streams.Length; i++)
				{
					if (streams[i] != null)
					{
						streams[i].Close();
						streams[i] = null;
					}
				}
			}
			var messageText = messages.ToString();
			if (!string.IsNullOrEmpty(messageText))
			{
				mainForm.WriteLogMessage(messageText, AppConstants.ApplicationTitle);
			}
		}
		return false;
	}

	
	/// <summary>
	/// Looks for sensitivity-run outputs: an .out file in the analysis folder whose name, split
	/// against the project name, gives exactly three parts with the third being "Max" or "Min".
	/// </summary>
	internal bool HasSensitivityOutputs()
	{
		var result = false;
		var directory = new System.IO.DirectoryInfo(this.AnalysisFolder);
		var fileInfoArray = directory.GetFiles("*.out");
		foreach (var fileInfo in fileInfoArray)
		{
			var name = Path.GetFileNameWithoutExtension(fileInfo.Name);
			var stringArray = FormSensitivity.ParseListValue(ProjectName, name);
			if (stringArray.Length != 3 )
			{
				continue;
			}

			if (stringArray[2] == "Max" || stringArray[2] == "Min")
			{
				result = true;
				break;
			}
		}

		return result;
	}

	
	internal void CopyProjectFiles(ProjectFile target, bool includeResults)
	{
		try
		{
			var sources = new List<string>();
			var targets = new List<string>();
			CollectProjectFiles(sources, true, includeResults, target, targets);
			for (var i = 0; i < sources.Count; i++)
			{
				File.Copy(sources[i], targets[i], true);
			}
			// Only the project's temporary files are removed after copying. A copy error is
			// written to the console and passed on to the caller; the remaining files are not copied.
			DeleteTempFiles(true);
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			throw;
		}
	}

	
	internal void DeleteTempFiles(bool includeInput)
	{
		// Each delete has its own empty catch, so a file that cannot be deleted does not stop the
		// others; KeepTempFiles skips all of them.
		if (!KeepTempFiles)
		{
			if (includeInput)
			{
				try
				{
					if (File.Exists(GetTempInpPath()))
					{
						File.Delete(GetTempInpPath());
					}
				}
				catch
				{
				}
			}
			try
			{
				if (File.Exists(TempFilePath))
				{
					File.Delete(TempFilePath);
				}
			}
			catch
			{
			}
			try
			{
				if (File.Exists(TempArchivePath))
				{
					File.Delete(TempArchivePath);
				}
			}
			catch
			{
			}
		}
	}

	
	internal void CollectOutputFiles(List<string> files)
	{
		CollectProjectFiles(files, true, true, null, null);
		// Adds the run's temporary siblings when present, for example "a.out" becoming "a.~out"
		// and "a.rpt" becoming "a.~rpt".
		var tempOutput = Path.ChangeExtension(OutputFilePath, ".~out");
		if (File.Exists(tempOutput))
		{
			files.Add(tempOutput);
		}
		tempOutput = Path.ChangeExtension(ReportFilePath, ".~rpt");
		if (File.Exists(tempOutput))
		{
			files.Add(tempOutput);
		}
	}

	
	internal List<string> GetFilesToCopy(bool includeResults)
	{
		var list = new List<string>();
		CollectProjectFiles(list, false, includeResults, null, null);
		return list;
	}

	
	/// <summary>
	/// Fills sources, and targets when a target project is given, with matching paths in step.
	/// Settings files and result files are included only when requested. With a null target, every
	/// target path passed on is null.
	/// </summary>
	internal void CollectProjectFiles(List<string> sources, bool includeSettings, bool includeResults, ProjectFile target, List<string> targets)
	{
		var plan = default(ProjectFile.FileCopyPlan);
		plan.Sources = sources;
		plan.Targets = targets;
		AddFilePair(InputFilePath, target?.InputFilePath, ref plan);
		if (includeSettings)
		{
			AddFilePair(IniFilePath, target?.IniFilePath, ref plan);
			AddFilePair(KmzFilePath, target?.KmzFilePath, ref plan);
		}
		AddFilePair(IniFilePath2, target?.IniFilePath2, ref plan);
		AddFilePair(DatabasePath, target?.DatabasePath, ref plan);
		AddFilePair(ThemeFilePath, target?.ThemeFilePath, ref plan);
		if (includeResults)
		{
			AddFilePair(OutputFilePath, target?.OutputFilePath, ref plan);
			AddFilePair(ReportFilePath, target?.ReportFilePath, ref plan);
			AddFilePair(ExtraLayerPath, target?.ExtraLayerPath, ref plan);
			AddFilePair(ArmFilePath, target?.ArmFilePath, ref plan);
			AddFilePair(ArmReportPath, target?.ArmReportPath, ref plan);
		}
		var sourcePath = ArmInterfaceExporter.GetInterfaceFilePath(this);
		var targetPath = ArmInterfaceExporter.GetInterfaceFilePath(target);
		AddFilePair(sourcePath, targetPath, ref plan);
		sourcePath = Path.ChangeExtension(IniFilePath, ".tra");
		var targetPath2 = target != null ? Path.ChangeExtension(target.IniFilePath, ".tra") : null;
		AddFilePair(sourcePath, targetPath2, ref plan);
		// For each layer, every supported sidecar extension is tried and only files that exist are
		// added, each mapped to the target's matching layer path.
		var layerNames = GetLayerNames(true);
		for (var i = 0; i < layerNames.Count; i++)
		{
			var basePath = Path.Combine(BaseDirectory, Path.GetFileName(GetOutputPath(layerNames[i])));
			for (var j = 0; j < FileType.SupportExt.Length; j++)
			{
				sourcePath = basePath + FileType.SupportExt[j];
				if (File.Exists(sourcePath))
				{
					targetPath = target != null ? Path.Combine(target.BaseDirectory, Path.GetFileName(target.GetOutputPath(layerNames[i])) + FileType.SupportExt[j]) : null;
					AddFilePair(sourcePath, targetPath, ref plan);
				}
			}
		}
	}

	
	internal bool ShowRunConfirm(out int action)
	{
		// Stays -1 if the form throws, so that path also returns false.
		action = -1;
		try
		{
			var formRunConfirm = new FormRunConfirm(mainForm);
			formRunConfirm.ShowDialog();
			action = formRunConfirm.SelectedAction;
			formRunConfirm.Dispose();
			// Only actions 1 and 2 go on with the run.
			if (action != 1 && action != 2)
			{
				return false;
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithIcon(ex.Message + ex.StackTrace, MessageBoxIcon.Hand);
			return false;
		}
		return true;
	}

	
	/// <summary>
	/// Reloads the viewer's layers from settings, with drawing locked meanwhile. Existing layers
	/// are recorded by path, and whatever names remain in that map after ReadLayerEntries are
	/// removed from the viewer. Returns false only when shapefile migration is refused or fails, or
	/// when access to a layer file is denied; other errors are logged and true is returned.
	/// </summary>
	internal static bool LoadProjectLayers(IniFile settings, ProjectFile project)
	{
		string text = null;
		var messages = new StringBuilder();
		var formMain = AppContext.MainForm;
		var viewer = formMain.GisViewer;
		var layerPaths = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		var viewerLock = new ViewerLock(viewer);
		bool result;
		try
		{
			if (viewer.Items.Count > 0 && project != null)
			{
				for (var i = 0; i < viewer.Items.Count; i++)
				{
					var layer = (TGIS_Layer)viewer.Items.get_Items(i);
					if (string.IsNullOrEmpty(layer.Path))
					{
						viewer.Delete(layer.Name);
						// Deleting shifts later layers down, so the index is stepped back to visit
						// the layer that now sits here.
						i--;
					}
					else if (!layerPaths.ContainsKey(layer.Path))
					{
						layerPaths.Add(layer.Path, layer.Name);
					}
				}
			}
			formMain.GisViewer.BackColor = Color.White;
			viewer.IncrementalPaint = true;
			if (project != null)
			{
				project.LoadRecentLayers(settings);
				if (formMain.IsSwmmEngine() && !project.MigrateShapefiles())
				{
					result = false;
					return result;
				}
			}
			viewer.CS = ReadCoordinateSystem(settings);
			try
			{
				ReadLayerEntries(true, settings, project, layerPaths, messages, out var changed);
			}
			catch (Exception ex)
			{
				// Only the first access-denied error is reported, naming the folder and file from
				// the exception source; other errors from reading layers are swallowed here.
				if (ex is UnauthorizedAccessException && string.IsNullOrEmpty(text))
				{
					text = ex.Source;
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("537"), Path.GetDirectoryName(text)), Localizer2.GetLocalizedString("538") + " - " + Path.GetFileName(text), MessageBoxIcon.Hand);
					formMain.CloseBar();
					result = false;
					return result;
				}
			}
			foreach (var value in layerPaths.Values)
			{
				if (!string.IsNullOrEmpty(value))
				{
					viewer.Delete(value);
				}
			}
			RegisterMissingLayers(viewer, formMain);
			// Subcatchments without vertices are redrawn using outlet positions once all layers
			// are loaded.
			if (formMain.IsSwmmEngine() && formMain.GetProject() != null && formMain.GetProject().HasSubcatchWithoutVertices())
			{
				var subcatchLayer = VectorLayerExtensions.FindLayerByName(viewer, AppConstants.ObjectTypeNames[0]) as SubcatchLayer;
				if (subcatchLayer != null)
				{
					FixOutletExtents(subcatchLayer);
				}
			}
			formMain.RefreshLayerTree(true);
			formMain.layerCtrl.LayerTree.Rebuild();
			RestoreVisibleExtent(viewer, settings.GetValue);
			if (viewer == formMain.GisViewer && viewer.Items.Count > 0)
			{
				formMain.SetCurrentLayer((TGIS_Layer)viewer.Items.get_Items(0));
			}
		}
		catch (Exception ex2)
		{
			messages.AppendLine(ex2.Message);
		}
		finally
		{
			// The viewer lock is released on every path, followed by a full refresh for the main
			// viewer or a safe invalidate for any other.
			viewerLock.ReleaseLock();
			if (viewer == formMain.GisViewer)
			{
				formMain.RefreshViewer();
			}
			else
			{
				ViewerExtensions.InvalidateMapSafe(viewer);
			}
		}
		formMain.CloseBar();
		text = messages.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			formMain.WriteLogMessage(text, AppConstants.ApplicationTitle);
		}
		return true;
	}

	
	/// <summary>
	/// Empty subcatchment shapes are redrawn against the extent of the second named object layer,
	/// or the subcatchment layer's own extent when that layer is absent. Any error leaves the
	/// remaining shapes as they are.
	/// </summary>
	private static void FixOutletExtents(SubcatchLayer subcatchLayer)
	{
		try
		{
			var extent = subcatchLayer.Extent;
			var layer = VectorLayerExtensions.FindLayerByName(subcatchLayer.Viewer.Ref, AppConstants.ObjectTypeNames[1]);
			if (layer != null)
			{
				extent = layer.Extent;
			}
			var lastUid = subcatchLayer.GetLastUid();
			// Uids start at 1 and the last uid is included in the loop.
			for (var uid = 1L; uid <= lastUid; uid += 1L)
			{
				var shape = subcatchLayer.GetShape(uid);
				if (shape != null && shape.IsEmpty)
				{
					var outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
					TSubcatch.DrawSymbol(shape, outlet, extent, 1.0);
				}
			}
		}
		catch
		{
		}
	}

	
	/// <summary>
	/// Reads layer entries from the project INI without loading them, since the first argument is
	/// false; the map and message buffer exist only for that call.
	/// </summary>
	internal List<LayerSource> GetLayerList(out bool changed)
	{
		var iniFile = new IniFile(IniFilePath);
		var messages = new StringBuilder();
		var layerPaths = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		return ReadLayerEntries(false, iniFile, this, layerPaths, messages, out changed);
	}
}
