using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.User_Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using TatukGIS.RTL;

public partial class ProjectFile
{
	public static void SaveVectorLayer(TGIS_LayerVector layer)
	{
		SaveLayerProperties(layer);
		string caption = layer.Caption;
		bool active = layer.Active;
		SaveLayerSafely(layer);
		layer.Caption = caption;
		layer.Active = active;
	}

	public static void SaveLayerSafely(TGIS_Layer layer)
	{
		bool locked = false;
		bool disabled = false;
		Control parentControl = null;
		TGIS_Viewer viewer = layer?.Viewer.Ref as TGIS_Viewer;
		if (viewer == null)
		{
			return;
		}
		try
		{
			int attempts = 0;
			while (viewer.IsBusy || viewer.InPaint)
			{
				Thread.Sleep(200);
				attempts++;
				if (attempts > 10)
				{
					break;
				}
			}
			if (!viewer.IsLocked)
			{
				viewer.Lock();
				locked = true;
			}
			Control control = viewer?.Parent as Control;
			if (control != null && control.Enabled)
			{
				parentControl = control;
				parentControl.Enabled = false;
				disabled = true;
			}
			layer.SaveAll();
			if (layer is TGIS_LayerVector vectorLayer)
			{
				VectorLayerExtensions.ExpandDegenerateExtent(vectorLayer);
			}
		}
		finally
		{
			if (locked)
			{
				viewer.Unlock();
			}
			if (disabled)
			{
				parentControl.Enabled = true;
			}
		}
	}

	internal static void WriteCoordinateSystem(IniFile iniFile, TGIS_CSCoordinateSystem coordinateSystem)
	{
		EnumerateCoordinateSystem(coordinateSystem, delegate(string key, string value)
		{
			iniFile.WriteSetting("General", key, value);
		});
	}

	private static void EnumerateCoordinateSystem(TGIS_CSCoordinateSystem coordinateSystem, Action<string, string> write)
	{
		if (coordinateSystem != null)
		{
			if (FormCS.IsCustomSystem(coordinateSystem))
			{
				write(MapWktKey, coordinateSystem.FullWKT);
			}
			else
			{
				write(MapEpsgKey, coordinateSystem.EPSG.ToString());
			}
			if (!string.IsNullOrEmpty(coordinateSystem.DescriptionEx))
			{
				write(CsNameKey, coordinateSystem.DescriptionEx);
			}
		}
	}

	internal static TGIS_CSCoordinateSystem ReadCoordinateSystem(IniFile iniFile)
	{
		return BuildCoordinateSystem(delegate(string key)
		{
			return iniFile.ReadSetting("General", key, string.Empty);
		});
	}

	private static TGIS_CSCoordinateSystem BuildCoordinateSystem(Func<string, string> read)
	{
		string epsgText = read(MapEpsgKey);
		TGIS_CSCoordinateSystem coordinateSystem;
		if (string.IsNullOrEmpty(epsgText))
		{
			epsgText = read(MapWktKey);
			try
			{
				if (string.IsNullOrEmpty(epsgText))
				{
					coordinateSystem = new TGIS_CSUnknownCoordinateSystem();
				}
				else
				{
					coordinateSystem = TGIS_CSFactory.ByWKT(epsgText);
				}
			}
			catch
			{
				coordinateSystem = new TGIS_CSUnknownCoordinateSystem();
			}
		}
		else
		{
			coordinateSystem = TGIS_CSFactory.ByEPSG(AppHelpers.ToIntOrZero(epsgText));
		}
		if (coordinateSystem != null)
		{
			coordinateSystem.DescriptionEx = read(CsNameKey);
		}
		return coordinateSystem;
	}

	internal static void SaveProfiles(string filePath, List<TProfileFavorite> profiles)
	{
		StringBuilder builder = new StringBuilder();
		int index = 0;
		if (profiles == null || profiles.Count == 0)
		{
			return;
		}
		try
		{
			foreach (TProfileFavorite profile in profiles)
			{
				string record = profile.ToRecord();
				if (record != null)
				{
					builder.AppendLine("Location" + index.ToString() + "=" + profile.Name + "=" + record);
					index++;
				}
				profile.Properties.WriteSavedProfile(delegate(string line)
				{
					builder.AppendLine(line);
				}, profile.ProfileLineName);
			}
			if (AppContext.MainForm.IsEpanetEngine() && profiles.Count > 0)
			{
				WriteProfilesFile(profiles, filePath);
			}
			if (builder.Length > 0)
			{
				StreamWriter writer = new StreamWriter(new FileStream(filePath, FileMode.Append, FileAccess.Write), AppHelpers.DefaultEncoding());
				writer.WriteLine("[Saved Profiles]");
				writer.WriteLine(builder.ToString());
				writer.Close();
			}
		}
		catch (Exception ex)
		{
			Console.Write("Error in app.SaveProfiles()" + ex.Message);
		}
		finally
		{
			builder.Length = 0;
			builder = null;
		}
	}

	private static void WriteProfilesFile(List<TProfileFavorite> profiles, string filePath)
	{
		SwmmInputWriter writer = new SwmmInputWriter(null, SwmmVersions.SwmmVersion.SWMM5_2_4);
		writer.SaveProfilesToFile(profiles, filePath);
	}

	private void ReadProfileProperties(List<TProfileFavorite> profiles, Action<string, string> action)
	{
		SwmmInputWriter writer = new SwmmInputWriter(null, SwmmVersions.SwmmVersion.SWMM5_2_4);
		writer.ExportProfilesWithAction(profiles, action);
	}

	private static void WritePathList(IniFile iniFile, List<string> paths)
	{
		int number = 1;
		for (int i = 0; i < paths.Count; i++)
		{
			string key = $"Path{number}";
			number++;
			iniFile.WriteSetting(GraphSection, key, paths[i]);
		}
	}

	private static List<string> GetPendingFilePaths()
	{
		FormMain form = AppContext.MainForm;
		string kmlFile = null;
		bool isModel = form.IsSwmmEngine() || form.IsEpanetEngine();
		if (form.radarDataManager != null)
		{
			kmlFile = form.radarDataManager.KmlFileName;
		}
		List<string> list = new List<string>();
		for (int i = 0; i < form.GetContext().timeSeriesTypes.Count; i++)
		{
			string filePath = form.GetContext().timeSeriesTypes[i].FilePath;
			if (string.IsNullOrEmpty(filePath) || GigaChart.IsTemporaryFile(form.GetContext().timeSeriesTypes[i]) || form.GetContext().timeSeriesTypes[i].tgis_LayerVector_0 != null || (kmlFile != null && AppHelpers.EqualsIgnoreCaseTrimmed(filePath, kmlFile)))
			{
				continue;
			}
			string extension = Path.GetExtension(filePath);
			if (!(AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".out") && isModel) && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".xls") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".xlsx") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".csv") && !form.GetContext().timeSeriesTypes[i].IsScenario && (!isModel || form.gclass1_0 == null || !AppHelpers.EqualsIgnoreCaseTrimmed(filePath, form.gclass1_0.ReportFilePath)) && (!isModel || form.gclass1_0 == null || !AppHelpers.EqualsIgnoreCaseTrimmed(filePath, form.gclass1_0.ExtraLayerPath)) && (form.radarDataManager == null || !form.radarDataManager.HasShapeFile() || form.radarDataManager.RadarType != RadarDataManager.TRadarType.Grid || form.radarDataManager.PlotTimeSeriesLink == null || !AppHelpers.EqualsIgnoreCaseTrimmed(filePath, form.radarDataManager.PlotTimeSeriesLink.FilePath)) && (!form.IsSwmmEngine() || form.gclass1_0 == null || !AppHelpers.EqualsIgnoreCaseTrimmed(form.GetContext().timeSeriesTypes[i].FilePath, form.gclass1_0.ArmFilePath)))
			{
				list.Add(filePath);
			}
		}
		return list;
	}

	public static void SaveLayerProperties(TGIS_Layer layer, bool attachFieldConfig = false)
	{
		if (layer == null || layer is PcswmmVectorLayer)
		{
			return;
		}
		if ((string.IsNullOrEmpty(layer.Path) || !File.Exists(layer.Path)) && !VectorLayerExtensions.IsGeodatabaseLayer(layer) && !VectorLayerExtensions.IsGpkgTableLayer(layer))
		{
			return;
		}
		string iniPath = VectorLayerExtensions.GetIniFileName(layer);
		WriteLayerPropertiesFile(layer, iniPath);
		if (attachFieldConfig && layer is TGIS_LayerVector vectorLayer)
		{
			layer.UserObject = new LayerFieldConfig(vectorLayer);
		}
	}

	public static void WriteLayerPropertiesFile(TGIS_Layer layer, string filePath)
	{
		LayerFieldConfig fieldConfig = null;
		try
		{
			if (layer != null && layer.ParamsList != null)
			{
				if (layer is TGIS_LayerVector vectorLayer)
				{
					fieldConfig = VectorLayerExtensions.GetOrCreateLayerWrapper(vectorLayer);
				}
				TStringList lines = new TStringList();
				LayerSnapshot.SaveParams(layer.ParamsList, lines);
				if (layer is TGIS_LayerPixel pixelLayer && pixelLayer.IsGridImage)
				{
					for (int i = 0; i < ((TStrings)lines).Count; i++)
					{
						if (((TStrings)lines).get_Strings(i).StartsWith("Pixel.GridNoValue"))
						{
							((TStrings)lines).Delete(i);
							break;
						}
					}
				}
				((TStrings)lines).Insert(0, "#Please do not edit");
				((TStrings)lines).Insert(0, "#PCSWMM layer properties file");
				((TStrings)lines).SaveToFile(filePath, Encoding.UTF8);
				IniFile iniFile = new IniFile(filePath);
				iniFile.WriteSetting("TatukGIS Layer", "Transparency", layer.Transparency.ToString());
				if (!layer.Active)
				{
					iniFile.WriteSetting("TatukGIS Layer", "Active", "NO");
				}
				if (layer.Caption != layer.Name)
				{
					iniFile.WriteSetting("TatukGIS Layer", "Caption", layer.Caption);
				}
				fieldConfig?.SaveToFile(filePath);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex);
		}
	}

	public void SetLastReportDate(DateTime date)
	{
		IniFile iniFile = new IniFile(IniFilePath);
		lastImportDate = date;
		string value = AppHelpers.FormatTwoDigits(date.Month) + "/" + AppHelpers.FormatTwoDigits(date.Day) + "/" + date.Year + " " + date.ToLongTimeString();
		iniFile.WriteSetting("General", "Last Report Date", value);
	}

	public bool TryReadLastReportDate(ref DateTime date)
	{
		try
		{
			IniFile iniFile = new IniFile(IniFilePath);
			string lastReportDate = iniFile.ReadSetting("General", "Last Report Date", "");
			if (string.IsNullOrEmpty(lastReportDate))
			{
				return false;
			}
			date = DateTime.Now;
			if (AppHelpers.TryParseDateTimeWithFormat(lastReportDate, mainForm.dateTimeFormat, ref date))
			{
				lastImportDate = date;
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	public bool TryReadSwmmVersion()
	{
		try
		{
			swmmVersion = SwmmVersions.SwmmVersion.SWMM5_2_4;
			if (string.IsNullOrEmpty(IniFilePath))
			{
				return false;
			}
			if (IsValidLayerPath(IniFilePath))
			{
				IniFile iniFile = new IniFile(IniFilePath);
				string versionText = iniFile.ReadSetting("General", "SWMM5 Version", string.Empty);
				if (string.IsNullOrEmpty(versionText))
				{
					return false;
				}
				swmmVersion = SwmmVersions.FindVersion(versionText, out var isValid);
				return isValid;
			}
		}
		catch
		{
			swmmVersion = SwmmVersions.SwmmVersion.SWMM5_2_4;
		}
		return false;
	}

	public void ReadEpanetVersion()
	{
		try
		{
			epanetVersion = PCSWMM.EPANET.VEPANET.EPANET2_2;
			if (!string.IsNullOrEmpty(IniFilePath) && File.Exists(IniFilePath))
			{
				string value = new IniFile(IniFilePath).ReadSetting("General", "EPANET Version", EngineWrapper.GetVersionName(epanetVersion));
				epanetVersion = EngineWrapper.ParseVersion(value);
			}
		}
		catch
		{
			epanetVersion = PCSWMM.EPANET.VEPANET.EPANET2_2;
		}
	}

	internal bool ConfirmProjectOpen()
	{
		if (FormMain.IsNetworkLoaded && !FormMain.HasResults)
		{
			IniFile iniFile = new IniFile(IniFilePath);
			if (mainForm.GetMeshBuilder().method_18(iniFile))
			{
				TaskDialog dialog = new TaskDialog(mainForm);
				dialog.AddButtonWithDetail(0, Resources.logo_icon_48, Localizer2.GetLocalizedString("859"), Localizer2.GetLocalizedString("2147"));
				dialog.AddButtonWithDetail(1, Resources.CancelOpen, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("2572"));
				dialog.ConfigureDialogWithDetails(FormMessage.DefaultCaption, Localizer2.GetLocalizedString("6409"), string.Empty, default(TaskDialogButtons), 0);
				if (dialog.ShowDialog() == 0)
				{
					AppHelpers.OpenFileInBackground("www.modelsuite.example");
				}
				return false;
			}
		}
		return true;
	}

	internal static void ShowEpanetNotice()
	{
		TaskDialog dialog = new TaskDialog(AppContext.MainForm);
		string title = Localizer2.GetLocalizedString("859");
		string description = Localizer2.GetLocalizedString("2147");
		title = title.Replace("2D", "EPANET");
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			description = description.Replace(Resources.str2D, "EPANET");
		}
		else
		{
			description = description.Replace("2D", "EPANET");
		}
		dialog.AddButtonWithDetail(0, Resources.logo_icon_48, title, description);
		dialog.AddButtonWithDetail(1, Resources.CancelOpen, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("2572"));
		title = Localizer2.GetLocalizedString("6409");
		title = title.Replace("2D", "EPANET");
		dialog.ConfigureDialogWithDetails(FormMessage.DefaultCaption, title, string.Empty, default(TaskDialogButtons), 0);
		if (dialog.ShowDialog() == 0)
		{
			AppHelpers.OpenFileInBackground("www.modelsuite.example");
		}
	}

	[SpecialName]
	internal bool IsActiveProject()
	{
		return this == mainForm.gclass1_0;
	}

	internal bool LoadProject2()
	{
		if (mainForm != null && mainForm.tgis_ViewerWnd_0 != null)
		{
			ResetState();
			IniFile iniFile = new IniFile(IniFilePath);
			LoadPackageInfo(iniFile);
			if (IsActiveProject())
			{
				if (!CheckPackageUpdate(iniFile))
				{
					return false;
				}
				mainForm.MapPanel.RebuildParameterLists();
			}
			if (mainForm.IsEpanetEngine())
			{
				string value = iniFile.ReadSetting("General", "EPANET Version", EngineWrapper.GetVersionName(epanetVersion));
				epanetVersion = EngineWrapper.ParseVersion(value);
				InitStartingDateTime(iniFile);
			}
			else
			{
				string versionText = iniFile.ReadSetting("General", "SWMM5 Version", SwmmVersions.GetName(swmmVersion));
				swmmVersion = SwmmVersions.GetVersionOrNewest(versionText);
				LoadSubcatchArea();
			}
			isDatabaseOpen = false;
			ActiveProjectName = iniFile.ReadSetting("General", "ExerciseID", string.Empty);
			try
			{
				if (File.Exists(DatabasePath))
				{
					if (!CopyModelToTemp())
					{
						return false;
					}
					InitializeProject(iniFile);
					if (!LoadDisplaySettings())
					{
						return false;
					}
					if (!LoadProjectLayers(iniFile, this))
					{
						return false;
					}
					if (FormMain.IsNetworkLoaded && mainForm.IsSwmmEngine())
					{
						mainForm.ModelBridge.FavoriteStore.ResetSelection();
					}
					if (!LoadDatabaseSettings())
					{
						return false;
					}
					// The derive settings that the save stores (SaveGraphSettings); none stored gives the defaults.
					string[] deriveLines = new string[0];
					ReadStoredRecord(stream => deriveLines = new StreamReader(stream).ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None), SettingsFileName());
					mainForm.ModelBridge.ReportSink.LoadFromLines(this, deriveLines);
					// The import page's remembered settings that the save stores (SaveScriptSettings).
					ReadStoredRecord(stream => (currentScenario = new ImportLayerSettings(string.Empty)).ReadFrom(new StreamReader(stream)), lastImportKey);
					mainForm.ModelBridge.ExportOptions.AddColumnsToLayers();
					if (!mainForm.GetMeshBuilder().bool_4 && mainForm.tgis_ViewerWnd_0.Get("2D cells") is PcswmmVectorLayer)
					{
						mainForm.tgis_ViewerWnd_0.Delete("2D cells");
					}
					mainForm.GetRunoffSettings().EnsureVectorSelected();
				}
				else if (!PromptOpenOptions(iniFile))
				{
					return false;
				}
				// The profile label styles: the built-in ones, then the project's own (SaveCustomRecords).
				List<StyleInfo> labelStyles = StyleSelectorForm.CreateDefaultStyles();
				labelStyles.AddRange(LoadReports());
				mainForm.HydraulicPanel.LoadStyles(labelStyles);
				mainForm.GetTransectManager().LoadAndRefresh();
				SharedFavoriteManager.Instance().Reload();
				RefreshPending = false;
				if (IsActiveProject())
				{
					RefreshAfterRun();
				}
				return true;
			}
			finally
			{
				WrapVectorLayers();
			}
		}
		return false;
	}

	internal bool CopyModelToTemp()
	{
		RunStarted = !AppHelpers.IsOnFixedDrive(DatabasePath);
		try
		{
			if (RunStarted)
			{
				ActiveRunName = DatabasePath;
				DatabasePath = GetTempFilePath(DatabasePath);
				File.Copy(ActiveRunName, DatabasePath, overwrite: true);
			}
		}
		catch (Exception ex)
		{
			FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("10480") + "\r\n" + ex.Message + "\r\n\r\n" + Localizer2.GetLocalizedString("536"), Localizer2.GetLocalizedString("542"), MessageButtons.const_0, MessageBoxIcon.Question);
			return false;
		}
		return true;
	}

	internal static string GetTempFilePath(string filePath)
	{
		string fileName = Path.GetFileName(filePath);
		return Path.Combine(Path.GetTempPath(), fileName);
	}

	private bool PromptOpenOptions(IniFile iniFile)
	{
		string caption = Localizer2.GetLocalizedString("10446");
		LoadScenarios(false);
		List<ProjectScenario> unlinked = GetUnlinkedItems();
		TaskDialog dialog = new TaskDialog(mainForm);
		string title = Localizer2.GetLocalizedString("10447");
		string description = Localizer2.GetLocalizedString("10448") + $"<br/><br/>{ProjectName} ({InputFilePath})";
		dialog.ConfigureDialogWithDetails(caption, title, description, default(TaskDialogButtons), 0);
		int maxWidth = AppHelpers.ScaleHorizontal(518);
		if (dialog.PreferredWidth > maxWidth)
		{
			dialog.PreferredWidth = maxWidth;
		}
		title = Localizer2.GetLocalizedString("10449");
		description = Localizer2.GetLocalizedString("10450");
		dialog.AddButtonWithDetail(1, Resources.OpenProject, title, description);
		if (unlinked.Count > 1)
		{
			title = Localizer2.GetLocalizedString("10461");
			description = string.Format(Localizer2.GetLocalizedString("10462"), unlinked.Count);
			dialog.AddButtonWithDetail(8, Resources.OpenProject, title, description);
		}
		title = Localizer2.GetLocalizedString("32");
		description = Localizer2.GetLocalizedString("10463");
		dialog.AddButtonWithDetail(2, Resources.CancelOpen, title, description);
		dialog.SetFooterLink("https://support.modelsuite.example/162061/new-swmm-and-epanet-project-file-formats-in-pcswmm-7-4", Localizer2.GetLocalizedString("10452"));
		int choice = dialog.ShowDialog();
		if (choice == 1)
		{
			if (LoadProjectSetup(iniFile, out var version))
			{
				return LoadByVersion(iniFile, version);
			}
		}
		else if (choice == 8)
		{
			return ValidateDataSources(unlinked, true);
		}
		return false;
	}

	internal bool ValidateDataSources(List<ProjectScenario> scenarios, bool includeSelf)
	{
		AnalysisState bridge = mainForm.ModelBridge;
		TGIS_ViewerWnd viewer = mainForm.tgis_ViewerWnd_0;
		List<LayerLegendItem> legendItems = mainForm.MapPanel.method_204();
		bool result = true;
		try
		{
			AppHelpers.ShowWaitCursor();
			mainForm.Enabled = false;
			mainForm.ModelBridge = new AnalysisState(mainForm);
			mainForm.tgis_ViewerWnd_0 = new TGIS_ViewerWnd();
			mainForm.tgis_ViewerWnd_0.Lock();
			for (int i = 0; i < scenarios.Count; i++)
			{
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(scenarios[i].gclass1_0.InputFilePath, InputFilePath) && !OpenOlderFormatProject(scenarios[i].gclass1_0))
				{
					result = false;
				}
			}
			if (includeSelf)
			{
				mainForm.ModelBridge = bridge;
				((Component)mainForm.tgis_ViewerWnd_0).Dispose();
				mainForm.tgis_ViewerWnd_0 = viewer;
				if (!OpenOlderFormatProject(this))
				{
					result = false;
				}
			}
			return result;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		finally
		{
			AppHelpers.ResetCursor();
			mainForm.Enabled = true;
			mainForm.tgis_ViewerWnd_0 = viewer;
			mainForm.ModelBridge = bridge;
			mainForm.MapPanel.SetLegendItems(legendItems);
			mainForm.layerCtrl.gclass283_0.RefreshGallery();
		}
	}

	internal List<string> GetExistingFilePaths()
	{
		List<string> inputPaths = new List<string>();
		for (int i = 0; i < Scenarios.Count; i++)
		{
			string inputPath = Scenarios[i].InputPath;
			if (File.Exists(inputPath))
			{
				inputPaths.Add(inputPath);
			}
		}
		return inputPaths;
	}

	internal List<ProjectScenario> GetUnlinkedItems()
	{
		List<ProjectScenario> unlinked = new List<ProjectScenario>();
		for (int i = 0; i < Scenarios.Count; i++)
		{
			if (IsValidLayerPath(Scenarios[i].gclass1_0.IniFilePath) && !IsValidLayerPath(Scenarios[i].gclass1_0.DatabasePath))
			{
				unlinked.Add(Scenarios[i]);
			}
		}
		return unlinked;
	}

	private bool LoadProjectSetup(IniFile iniFile, out int version)
	{
		if (FormMain.IsNetworkLoaded && mainForm.IsSwmmEngine())
		{
			if (FormMain.IsCompactMode)
			{
				List<string> locations = RealtimeRunManager.ReadSection(mainForm.gclass1_0.IniFilePath, "Real_time Run Locations");
				mainForm.GetRealtimeRunManager().LoadSettings((string section, string key) => iniFile.ReadSetting(section, key, string.Empty), locations);
			}
			if (FormMain.HasResults)
			{
				mainForm.GetMeshBuilder().LoadLayerNames((string section, string key) => iniFile.ReadSetting(section, key, string.Empty));
			}
			mainForm.GetRunoffSettings().ApplySettings((string section, string key) => iniFile.ReadSetting(section, key, string.Empty), (string section, string key) => iniFile.ReadSetting(section, key, string.Empty));
			mainForm.GetTransectManager().LoadSettings((string section, string key) => iniFile.ReadSetting(section, key, string.Empty));
		}
		mainForm.MapPanel.LoadDisplaySettings((string section, string key) => iniFile.ReadSetting(section, key, string.Empty), (string section, string key) => iniFile.ReadSetting(section, key, string.Empty));
		List<string> legendLines = iniFile.ReadSectionLines("Map Legend", 327670L);
		mainForm.MapPanel.LoadLegendEntries(legendLines);
		mainForm.GetReportManager().Load(IniFilePath);
		string versionText = iniFile.ReadSetting("General", "Version", "2");
		version = Convert.ToInt32(versionText);
		switch (version)
		{
		case 1:
		case 2:
			if (!LoadSettings2())
			{
				return false;
			}
			break;
		}
		InitializeProject(iniFile);
		versionText = iniFile.ReadSetting("General", "Profile Groups", string.Empty);
		RefreshSelectedNames(versionText);
		ReadScenarioSettings((string section, string key) => iniFile.ReadSetting(section, key, string.Empty));
		ReadOutputSettings((string section, string key) => iniFile.ReadSetting(section, key, string.Empty));
		MapFavorite.LoadFromSettings(iniFile, mainForm.GetMapFavorites());
		LoadAuthors();
		LoadStatusTextsFromFile();
		ReadLegendEntriesFromFile(IniFilePath, analysisSteps);
		mainForm.locationPaths.LoadPaths(this);
		if (FormMain.IsNetworkLoaded && mainForm.IsSwmmEngine())
		{
			mainForm.ModelBridge.FavoriteStore.ResetSelection();
			mainForm.class344_0.ReloadLevels();
		}
		if (IsValidLayerPath(mainForm.gclass1_0.ExtraLayerPath + ".ini"))
		{
			string[] lines = File.ReadAllLines(mainForm.gclass1_0.ExtraLayerPath + ".ini");
			mainForm.ModelBridge.ReportSink.LoadFromLines(this, lines);
		}
		if (!mainForm.CheckPollutants())
		{
			return false;
		}
		return true;
	}

	private bool LoadByVersion(IniFile iniFile, int version)
	{
		try
		{
			if (version == 2)
			{
				LayerSynchronizer synchronizer = new LayerSynchronizer(this);
				MapFavorite favorite = synchronizer.Run();
				if (!LoadProjectLayers(iniFile, this))
				{
					return false;
				}
				favorite?.ResolveLayers(mainForm.tgis_ViewerWnd_0);
			}
			else if (!OpenSavedLayers())
			{
				return false;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return true;
	}

	public void StampLastAccess()
	{
		string key = "Last Access";
		FileInfo fileInfo = new FileInfo(InputFilePath);
		DateTime lastWriteTime = fileInfo.LastWriteTime;
		string value = AppHelpers.FormatTwoDigits(lastWriteTime.Month) + "/" + AppHelpers.FormatTwoDigits(lastWriteTime.Day) + "/" + lastWriteTime.Year + " " + lastWriteTime.ToLongTimeString();
		IniFile iniFile = new IniFile(IniFilePath);
		iniFile.WriteSetting("General", key, value);
	}

	internal void StampLastAccessShape()
	{
		if (!File.Exists(IniFilePath))
		{
			return;
		}
		DateTime latest = GetLatestShapeWriteTime();
		if (latest.Year > 888)
		{
			string value = AppHelpers.FormatTwoDigits(latest.Month) + "/" + AppHelpers.FormatTwoDigits(latest.Day) + "/" + latest.Year + " " + latest.ToLongTimeString();
			IniFile iniFile = new IniFile(IniFilePath);
			string key = "Last Access Shape";
			iniFile.WriteSetting("General", key, value);
		}
	}

	private DateTime GetLatestShapeWriteTime()
	{
		DateTime latest = default(DateTime);
		try
		{
			if (Directory.Exists(LayerDirectory))
			{
				foreach (string file in Directory.GetFiles(LayerDirectory, "*.shp"))
				{
					FileInfo fileInfo = new FileInfo(file);
					if (mainForm.IsEpanetEngine())
					{
						if (!ModelConstants.IsNodeLayerName(Path.GetFileNameWithoutExtension(fileInfo.Name)))
						{
							continue;
						}
					}
					else if (!mainForm.IsNameInList(Path.GetFileNameWithoutExtension(fileInfo.Name)))
					{
						continue;
					}
					DateTime lastWriteTime = fileInfo.LastWriteTime;
					if (lastWriteTime > latest)
					{
						latest = lastWriteTime;
					}
				}
			}
		}
		catch (Exception ex)
		{
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(ex.ToString());
		}
		return latest;
	}

	internal void LoadVisibleExtent()
	{
		IniFile iniFile = new IniFile(IniFilePath);
		TGIS_Extent visibleExtent = mainForm.tgis_ViewerWnd_0.VisibleExtent;
		string xMax = iniFile.ReadSetting("GIS", "VisibleExtent.XMax", mainForm.tgis_ViewerWnd_0.VisibleExtent.XMax.ToString() ?? "");
		visibleExtent.XMax = AppHelpers.ParseDoubleOrZero(xMax);
		string xMin = iniFile.ReadSetting("GIS", "VisibleExtent.XMin", mainForm.tgis_ViewerWnd_0.VisibleExtent.XMin.ToString() ?? "");
		visibleExtent.XMin = AppHelpers.ParseDoubleOrZero(xMin);
		string yMax = iniFile.ReadSetting("GIS", "VisibleExtent.YMax", mainForm.tgis_ViewerWnd_0.VisibleExtent.YMax.ToString() ?? "");
		visibleExtent.YMax = AppHelpers.ParseDoubleOrZero(yMax);
		string yMin = iniFile.ReadSetting("GIS", "VisibleExtent.YMin", mainForm.tgis_ViewerWnd_0.VisibleExtent.YMin.ToString() ?? "");
		visibleExtent.YMin = AppHelpers.ParseDoubleOrZero(yMin);
		if (visibleExtent.XMax > visibleExtent.XMin && visibleExtent.YMax > visibleExtent.YMin)
		{
			mainForm.tgis_ViewerWnd_0.VisibleExtent = visibleExtent;
		}
		else
		{
			mainForm.tgis_ViewerWnd_0.FullExtent();
		}
	}

	internal string GetOutputPath(string extension)
	{
		return Path.Combine(BaseDirectory, ProjectName + "." + extension);
	}

	private void InitializeProject(IniFile iniFile)
	{
		SaveAndRefresh();
		LoadScenarios(IsActiveProject());
		if (IsActiveProject())
		{
			RegisterOutputFiles();
		}
		IsSelected = AppHelpers.ToBoolOrFalse(iniFile.ReadSetting("Project Summary", "Run Incomplete", "false"));
		if (mainForm.IsSwmmEngine())
		{
			mainForm.GetErosionLabels().LoadSettings(this);
			ReadNumberedValues(iniFile);
			mainForm.GetMeshBuilder().method_257(true);
		}
		LoadPointsOfInterest(iniFile);
		mainForm.Graph.GetDeriveTool().LoadFromModel();
	}

	internal void LoadPointsOfInterest(IniFile iniFile)
	{
		string poiPath = BaseDirectory + ProjectName + ".poi";
		if (!File.Exists(poiPath))
		{
			poiPath = string.Empty;
		}
		mainForm.ModelBridge.LoadGeneralSettings(iniFile, poiPath);
	}
}
