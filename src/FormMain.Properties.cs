using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using PCSWMM;

public partial class FormMain
{
	private bool PromptSaveProjectPath(out string path)
	{
		SaveFileDialog saveFileDialog_ = new SaveFileDialog()
		{
			Filter = Localizer2.GetLocalizedString("607"),
			Title = Localizer2.GetLocalizedString("608")
		};

		if (projectFile != null)
		{
			saveFileDialog_.InitialDirectory = Path.GetDirectoryName(projectFile.InputFilePath);
			saveFileDialog_.FileName = projectFile.ProjectName;
		}
		DialogResult dialogResult_ = saveFileDialog_.ShowDialog();

		path = NormalizePath(saveFileDialog_.FileName);
		saveFileDialog_.Dispose();
		if (dialogResult_ == DialogResult.Cancel)
			return false;
		if (String.IsNullOrEmpty(path))
			return false;
		return true;
	}

	private bool SaveProjectToNewFile()
	{
		if (IsNetworkLoaded)
		{
			SaveFileDialog saveFileDialog_SaveProjectAs = new SaveFileDialog()
			{
				Filter = Localizer2.GetLocalizedString("562"),
				Title = Localizer2.GetLocalizedString("608"),
				InitialDirectory = Path.GetDirectoryName(rapProject.OutputPath),
				FileName = Path.GetFileName(rapProject.OutputPath)
			};
			DialogResult dialogResult_ = saveFileDialog_SaveProjectAs.ShowDialog();

			string filename_ = saveFileDialog_SaveProjectAs.FileName;
			saveFileDialog_SaveProjectAs.Dispose();
			if (dialogResult_ == DialogResult.Cancel)
				return false;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(filename_, rapProject.OutputPath))
			{
				SaveProject();
				return true;
			}
			try
			{
				File.Copy(rapProject.OutputPath, filename_, true);
				if (!String.IsNullOrEmpty(rapProject.CopyPath) && File.Exists(rapProject.CopyPath))
					File.Delete(rapProject.CopyPath);
			}
			catch (Exception exception_)
			{
				Console.Write(exception_.Message);
				return false;
			}
			bool hadChanges = HasUnsavedChanges();
			rapProject.OutputPath = filename_;
			rapProject.CopyPath = Path.ChangeExtension(filename_, ".~rap");
			rapProject.SaveSettings();
			UpdateThumbnail(hadChanges);
			BackstageView.AddRecentFile(filename_, null);
			UpdateTitle(rapProject.OutputPath);
		}
		return true;
	}

	internal void StopMapAndDhglTasks()
	{
		if (MapPanel.IsTaskRunning)
		{
			MapPanel.CancelTask();
		}
		if (HydraulicPanel.IsTaskRunning)
		{
			HydraulicPanel.CancelTask();
		}
	}

	internal bool CloseProjectInternal(bool promptSave, bool keepViewer, bool checkGraph, bool graphFlag, bool resetLayout, string path)
	{
		bool viewerCleared = false;
		bool graphReset = false;
		try
		{
			if (!CanCloseProject())
			{
				return false;
			}
			if (checkGraph && !Graph.ConfirmClose(graphFlag))
			{
				return false;
			}
			SyncLayoutForFile(path);
			if (promptSave)
			{
				if (HasUnsavedChanges() && (IsSwmmEngine() || IsEpanetEngine()) || (rapProject.HasShapeFile() && rapProject.GetProcessing() || projectFile != null && projectFile.RefreshPending && projectFile.KeepTempFiles))
				{
					int answer;
					ProjectFile.ShowSaveProjectDialog(out answer);
					if (answer == 2)
					{
						return false;
					}
					if (answer == 0 && !SaveProject())
					{
						return false;
					}
				}
			}
			CloseOpenChildForms();

			if (IsNetworkLoaded && rapProject.HasShapeFile())
			{
				ProjectCtrl.DetachRapProject();
				rapProject.ResetState();
			}
			SetEngine(ReportSection.Value5);
			HideRadarWait();
			staRadarWait.Text = string.Empty;
			staRadarWait.BackColor = NUIManager.Palette.Control;
			GetProgressBar().SetVisible(false);
			ProjectCtrl.SetProjectLoaded(false);
			if (!keepViewer)
			{
				ProjectCtrl.ClearTree();
			}
			DetailsPanel.ClearAll();
			RightStatus.ClearAll();
			ModelBridge.Reset();
			MapPanel.ClearLayers();
			if (IsDrawingArea)
			{
				CleanupMeasureLayer();
			}
			PoiPanel.Clear();
			attrCtrl.Clear();
			NotesPanel.ClearNotes();
			viewerCleared = true;
			SetCurrentLayer(null);
			layerCtrl.LayerTree.SelectNode(null);
			GetOptions().LoadDefaultSettings();
			if (!keepViewer)
			{
				try
				{
					GisViewer.Close();
				}
				catch (Exception exception_)
				{
					Console.Write(exception_.Message);
				}
				layerCtrl.LayerTree.Items.Clear();
			}
			UpdateCsStatus();
			layerCtrl.LayerTree.RefreshGallery();
			RemoveMeasureLayer();
			if (toolStates != null)
			{
				for (int i = 0; i < toolStates.Length; i++)
				{
					toolStates[i].Reset(true);
				}
			}
			attrCtrl.Clear();
			HydraulicPanel.ResetSession(keepViewer);
			GIStable.Clear(true);
			ExtentSelectorEditor.ClearFullExtentItem();
			SetProject(null);
			SetProject2(null);
			UpdateTitle(AppConstants.ConfirmDialogCaption);
			attrCtrl.SetObject(null);
			GetDefaultSettings().Clear();
			GetSelectedNodes().Clear();
			GetSelectedLinks().Clear();
			GetSelectedSubcatchments().Clear();
			GetSelectedShapes().Clear();
			Documentation.CloseProject();
			ResetViewSelection();
			Graph.ResetGraph(keepViewer);
			graphReset = true;
			GetTransectManager().ResetAll();
			GetRealtimeManager().Reset();
			GetReportManager().ClearReports();

			if (projectFile != null)
			{
				projectFile.CleanupProject();
				projectFile = null;
			}

			ClearStatusBar();
			GetRealtimeManager().Reset();

			if (HasResults)
			{
				GetMeshBuilder().ResetState();
			}

			GetMapSettings().HasChanges = false;
			GetToolbar().SetEnabled(false);
			GC.Collect();

			if (childProcess != null)
			{
				AppHelpers.WriteRegistryString(null, Processes, childProcess.MainWindowHandle.ToString(), "");
			}
			ClearUndoStack();
			GetRecentFiles().Clear();
			GetRecentProjects().Clear();
			if (!keepViewer && resetLayout)
			{
				ApplyPanelLayout(ReportSection.Value5);
				ApplyStatusMode(ReportSection.Value5);
			}
			ForceSave = false;
			SetSettingsFlag(false);
			projectKind = ProjectKind.Off;
			projectCoordinateSystem = null;
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		if (keepViewer)
		{
			if (viewerCleared)
			{
				GisViewer.Close();
			}
			if (graphReset)
			{
				GetContext().Items.Clear();
			}
		}
		return false;
	}

	private bool CanCloseProject()
	{
		if (IsBusy)
		{
			return false;
		}
		IsMeasuring = false;
		IsPointerPressed = false;
		ProjectFilePath = string.Empty;
		mapUnitKind = FieldCatalog.MapUnitKind.Undefined;
		StopMapAndDhglTasks();
		if (GisViewer.Editor != null && GisViewer.Editor.CurrentShape != null && !EndShapeEdit())
		{
			return false;
		}
		if (MapPanel.IsEditing())
		{
			EndEditing();
		}
		if (!GIStable.ConfirmPendingEdits())
		{
			return false;
		}
		if (IsAutoSaveBlocked())
		{
			return false;
		}
		if (AutoSaveTimer != null)
		{
			AutoSaveTimer.Enabled = false;
		}
		return true;
	}

	private void SyncLayoutForFile(string path)
	{
		if (path != null && layoutManager != null)
		{
			ReportSection section;
			string extension = Path.GetExtension(path);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tsp"))
			{
				section = ReportSection.Value3;
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".rap"))
			{
				section = ReportSection.Value2;
			}
			else
			{
				section = ReportSection.Value0;
			}
			if (BuildWindowTitle(section) != layoutManager.FilePath && layoutManager.CurrentSection != ReportSection.Value5)
			{
				SaveLayoutState(layoutManager.FilePath);
			}
		}
	}

	internal void SaveLayoutState(string layoutName)
	{
		if (layoutManager != null)
		{
			layoutManager.SaveLayout(layoutName, dockPanel, GetFloatingForms(), splitOuter.SplitterDistance, splitInner.Panel2.Width);
		}
	}

	private void CloseOpenChildForms()
	{
		List<Form> list = new List<Form>();
		for (int i = 0; i < Application.OpenForms.Count; i++)
		{
			Form form = Application.OpenForms[i];
			if (!AppHelpers.EqualsIgnoreCaseTrimmed("NFloatingDockPanelContainer", form.Name) && !string.IsNullOrEmpty(form.Text) && !(form is FormFloating) && form != this && !form.InvokeRequired && !(form is HelpAwareForm helpForm && helpForm.HelpEnabled))
			{
				list.Add(form);
			}
		}

		foreach (Form form in list)
		{
			try
			{
				if (form.InvokeRequired)
				{
					form.BeginInvoke(new Action(() =>
					{
						form.Close();
						form.Dispose();
					}));
				}
				else
				{
					form.Close();
					form.Dispose();
				}
			}
			catch (Exception ex)
			{
				if (System.Diagnostics.Debugger.IsAttached)
				{
					System.Diagnostics.Debugger.Break();
				}
				Console.Write(ex.ToString());
			}
		}
	}

	private void RemoveMeasureLayer()
	{
		if (GisViewer.Items != null && GisViewer.Get("_Measure_Layer_") != null)
		{
			GisViewer.Delete("_Measure_Layer_");
		}
	}

	private void ClearStatusBar()
	{
		staRunStatus.BackColor = Color.Transparent;
		staRunStatus.Text = "";
		if (staGW == null)
		{
			return;
		}
		staRunoff.BackColor = System.Drawing.Color.Transparent;
		StatusButtonPrimary.Text = string.Empty;
		StatusButtonPrimary.UseHoverColor = false;
		StatusButtonPrimary.Tag = null;
		staRouting.BackColor = System.Drawing.Color.Transparent;
		StatusButtonSecondary.Text = string.Empty;
		StatusButtonSecondary.UseHoverColor = false;
		StatusButtonSecondary.Tag = null;
		StatusButtonTertiary.UseHoverColor = false;
		staGW.BackColor = System.Drawing.Color.Transparent;
		StatusButtonTertiary.Text = string.Empty;
		StatusButtonTertiary.Tag = null;
		staExtra.BackColor = System.Drawing.Color.Transparent;
		StatusButtonQuaternary.Text = string.Empty;
		StatusButtonQuaternary.UseHoverColor = false;
		StatusButtonQuaternary.Tag = null;
		statusBar.Refresh();
	}

	internal void UpdateRealtimeStatus()
	{
		if (GetRealtimeManager().IsActive())
		{
			UpdateRealtimeClock();
			staRealtime.BackColor = statusWarningColor;
		}
		else
		{
			staRealtime.Text = string.Empty;
			staRealtime.BackColor = statusBar.BackColor;
		}
	}

	internal void ClearRealtimeStatus()
	{
		staRealtime.Text = "";
		staRealtime.BackColor = statusBar.BackColor;
	}

	internal void UpdateRunStatus(bool updateContinuity)
	{
		if (updateContinuity)
		{
			UpdateContinuityStatus();
		}
		if (GetActiveProject() != null && projectFile != null)
		{
			if (projectFile.IsSelected && File.Exists(projectFile.ReportFilePath) && File.Exists(projectFile.OutputFilePath))
			{
				staRunStatus.BackColor = statusOkColor;
				staRunStatus.Text = Localizer2.GetLocalizedString("9613");
				AdjustStatusBarWidth();
			}
			else if (File.Exists(projectFile.ReportFilePath) && File.Exists(projectFile.OutputFilePath) && projectFile.HasValidOutput)
			{
				if (!string.IsNullOrEmpty(projectFile.LastErrorMessage))
				{
					staRunStatus.BackColor = statusErrorColor;
					staRunStatus.Text = string.Format(Localizer2.GetLocalizedString("10472"), projectFile.LastErrorMessage);
				}
				else if (!projectFile.IncludeStatus)
				{
					staRunStatus.BackColor = statusWarningColor;
					staRunStatus.Text = Localizer2.GetLocalizedString("611");
				}
				else
				{
					staRunStatus.BackColor = statusOkColor;
					staRunStatus.Text = Localizer2.GetLocalizedString("612");
				}
				AdjustStatusBarWidth();
			}
			else
			{
				staRunStatus.BackColor = statusErrorColor;
				staRunStatus.Text = Localizer2.GetLocalizedString("610");
				AdjustStatusBarWidth();
			}
		}
		else
		{
			ClearStatusBar();
		}
	}

	private void ResetViewSelection()
	{
		hoverLayer = null;
		RemoveMeasureLayer();
		hoverShape = null;
		Tooltip.RemoveTooltip();
	}

	public bool HasUnsavedChanges()
	{
		bool result = false;

		if (projectFile != null && projectFile.RefreshPending)
		{
			result = true;
		}
		else if (ForceSave)
		{
			result = true;
		}
		else if (rapProject != null && rapProject.HasShapeFile() && rapProject.GetProcessing())
		{
			result = true;
		}
		else if (Documentation.hasUnsavedChanges)
		{
			result = true;
		}
		else if (scriptsForm.IsModified)
		{
			result = true;
		}
		else if (IsEpanetEngine())
		{
			if (GetEpanetProject() == null)
			{
				return false;
			}
			if (GetEpanetProject().HasChanged)
			{
				result = true;
			}
		}
		else
		{
			if (GetProject() == null)
			{
				return false;
			}
			if (GetProject().HasChanged)
			{
				result = true;
			}
		}
		return result;
	}

	internal void ExportImage()
	{
		ExportOptions.ExportSettings exportOptions_ = null;
		SaveFileDialog saveFileDialog_ = null;
		FormExportImage formExportImage = null;
		try
		{
			mapPane.Activate();
			exportOptions_ = new ExportOptions.ExportSettings(GisViewer.Width, GisViewer.Height);
			GisViewer.Refresh();
			GisViewer.BigExtentMargin = 0;
			saveFileDialog_ = new SaveFileDialog()
			{
				Filter = Localizer2.GetLocalizedString("613"),
				Title = Localizer2.GetLocalizedString("614"),
				InitialDirectory = GetFolderSettings().Get(11),
				FilterIndex = 3
			};
			if (saveFileDialog_.ShowDialog() == DialogResult.OK)
			{
				string filename_ = saveFileDialog_.FileName;
				GetFolderSettings().Set(11, Path.GetDirectoryName(saveFileDialog_.FileName));
				string extension = Path.GetExtension(filename_);
				string titleSuffix;
				if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpg") || AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".jpeg"))
				{
					exportOptions_.SetJpeg(true);
					titleSuffix = ": JPEG " + Localizer2.GetLocalizedString("215");
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".bmp"))
				{
					exportOptions_.SetJpeg(false);
					titleSuffix = ": BMP " + Localizer2.GetLocalizedString("215");
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".png"))
				{
					exportOptions_.SetJpeg(false);
					titleSuffix = ": PNG " + Localizer2.GetLocalizedString("215");
					exportOptions_.Transparent = true;
				}
				else
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tif") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tiff"))
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("615"), MessageBoxIcon.Hand);
						return;
					}
					exportOptions_.SetJpeg(false);
					titleSuffix = ": TIFF " + Localizer2.GetLocalizedString("215");
				}
				formExportImage = new FormExportImage(this);
				formExportImage.exportOptions.Settings = exportOptions_;
				formExportImage.Text += titleSuffix;
				if (formExportImage.ShowDialog() == DialogResult.OK)
				{
					exportOptions_ = formExportImage.exportOptions.Settings;
					exportOptions_.Export(GisViewer, filename_, true);
				}
			}
		}
		catch (Exception exception_)
		{
			AppHelpers.ShowErrorDialog(exception_, null);
		}
		finally
		{
			if (saveFileDialog_ != null)
			{
				saveFileDialog_.Dispose();
			}
			if (formExportImage != null)
			{
				formExportImage.Dispose();
				formExportImage = null;
			}
		}
	}

	private int CalculateThumbnailDpi(int width, int height)
	{
		int imageSize;
		if (width > height)
		{
			imageSize = height;
		}
		else
		{
			imageSize = width;
		}
		int viewerSize;
		if (GisViewer.Width > GisViewer.Height)
		{
			viewerSize = GisViewer.Height;
		}
		else
		{
			viewerSize = GisViewer.Width;
		}
		return imageSize * 150 / viewerSize;
	}

	internal void ExportExtentImages(ReportItem reportItem, StringBuilder errorLog, string folder, Action<string> onFileCreated, IExporter exporter = null)
	{
		StringBuilder errors = new StringBuilder();
		int width = reportItem.MapExportSettings.Width;
		int height = reportItem.MapExportSettings.Height;
		bool isFirstImage = true;
		if (Directory.Exists(folder) && reportItem.MapItems.Count != 0)
		{
			TGIS_Extent visibleExtent = GisViewer.VisibleExtent;
			try
			{
				PrintableMap.InitializeSharedMap();
				MapFavorite currentFavorite = PrintableMap.GetSharedCachedMap();
				int imageDpi = CalculateThumbnailDpi(width, height);
				int thumbDpi = CalculateThumbnailDpi(reportItem.MapThumbWidth, reportItem.MapThumbHeight);
				ComputeLayersExtent(out TGIS_Extent layersExtent, true);
				reportItem.MapExportSettings.SaveWorldFile = true;
				bool canConvert = CoordinateHelper.IsProjectedOrGeographic(GisViewer.CS);
				for (int i = 0; i < reportItem.MapItems.Count; i++)
				{
					ExtentThumbnail thumbnail = reportItem.MapItems[i];
					if (thumbnail != null)
					{
						TGIS_Extent extent = thumbnail.GetExtentForCs(GisViewer.CS);
						if (TGIS_Utils.GisIsCommonExtent(extent, layersExtent))
						{
							string name = thumbnail.ThumbName;
							if (name.IndexOf('\'') >= 0)
							{
								name = name.Replace('\'', '_');
							}
							string imagePath;
							if (reportItem.MapExportSettings.IsJpeg())
							{
								imagePath = folder + name + ".jpg";
							}
							else
							{
								imagePath = folder + name + ".png";
							}
							string baseName = name;
							if (reportItem.MapExportSettings.ExportPoints & canConvert)
							{
								TGIS_Point point = new TGIS_Point(extent.XMin, extent.YMin);
								if (GisViewer.CS is TGIS_CSProjectedCoordinateSystem)
								{
									point = ((TGIS_CSProjectedCoordinateSystem)GisViewer.CS).ToGeocs(point);
								}
								string pointsPath = Path.ChangeExtension(imagePath, ".txt");
								string content = ";; Saved extent for flood damage center\r\n;; Generated by PCSWMM. Please do not edit.\r\n";
								content = string.Concat(content, point.X.ToString(CultureInfo.InvariantCulture), ", ", point.Y.ToString(CultureInfo.InvariantCulture));
								point = new TGIS_Point(extent.XMax, extent.YMax);
								if (GisViewer.CS is TGIS_CSProjectedCoordinateSystem)
								{
									point = ((TGIS_CSProjectedCoordinateSystem)GisViewer.CS).ToGeocs(point);
								}
								content = string.Concat(new string[]
								{
									content,
									"\r\n",
									point.X.ToString(CultureInfo.InvariantCulture),
									", ",
									point.Y.ToString(CultureInfo.InvariantCulture)
								});
								File.WriteAllText(pointsPath, content);
								if (onFileCreated != null)
								{
									onFileCreated.Invoke(pointsPath);
								}
								if (thumbnail.ThumbName.ToLower() == "default")
								{
									continue;
								}
							}

							MapFavorite favorite = thumbnail.ResolveLayer();
							if (favorite != currentFavorite)
							{
								if (favorite != null)
								{
									favorite.ApplyToViewer(GisViewer);
								}
								currentFavorite = favorite;
							}

							reportItem.MapExportSettings.Width = width;
							reportItem.MapExportSettings.Height = height;
							if (reportItem.MapExportSettings.EnableWorldFile)
							{
								reportItem.MapExportSettings.Dpi = imageDpi;
							}
							GisViewer.VisibleExtent = extent;

							reportItem.MapExportSettings.Export(GisViewer, imagePath, true);

							if (onFileCreated != null)
							{
								onFileCreated.Invoke(imagePath);
							}
							if (isFirstImage)
							{
								isFirstImage = false;
								if (exporter != null)
								{
									exporter.ExportText(Localizer2.GetLocalizedString("9091"), true);
								}
							}

							if (exporter != null)
							{
								exporter.ExportFile(imagePath, thumbnail.ThumbName);
							}
							if (reportItem.MapThumbnail)
							{
								string thumbPath;
								if (reportItem.MapExportSettings.IsJpeg())
								{
									thumbPath = folder + baseName + "_TH.jpg";
								}
								else
								{
									thumbPath = folder + baseName + "_TH.png";
								}
								reportItem.MapExportSettings.Width = reportItem.MapThumbWidth;
								reportItem.MapExportSettings.Height = reportItem.MapThumbHeight;
								if (reportItem.MapExportSettings.EnableWorldFile)
								{
									reportItem.MapExportSettings.Dpi = thumbDpi;
								}
								reportItem.MapExportSettings.Export(GisViewer, thumbPath, true);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				errors.AppendLine(ex.Message);
				errors.AppendLine(ex.StackTrace);
			}
			finally
			{
				GisViewer.VisibleExtent = visibleExtent;
				reportItem.MapExportSettings.Width = width;
				reportItem.MapExportSettings.Height = height;
				PrintableMap.RestoreSharedMap();
			}
			string errorText = errors.ToString();
			if (!string.IsNullOrEmpty(errorText))
			{
				errorLog.AppendLine(Localizer2.GetLocalizedString("616"));
				errorLog.AppendLine();
				errorLog.AppendLine(errorText);
			}
		}
	}

	internal void MakeWhiteBackgroundTransparent(Bitmap bitmap)
	{
		try
		{
			if (bitmap != null)
			{
				int height = bitmap.Height;
				int width = bitmap.Width;
				Color color = Color.Transparent;
				Color c = Color.White;
				for (int i = 0; i < height; i++)
				{
					for (int j = 0; j < width; j++)
					{
						Color pixel = bitmap.GetPixel(j, i);
						if (pixel.R == c.R && pixel.G == c.G && pixel.B == c.B)
						{
							bitmap.SetPixel(j, i, color);
						}
					}
				}
			}
		}
		catch
		{
		}
	}

	internal void RefreshFocusedView()
	{
		if (!GIStable.ConfirmPendingEdits())
		{
			return;
		}
		if (HasPendingEdits())
		{
			return;
		}
		try
		{
			if (MapPanel.ContainsFocus || mapPane.IsSelected)
			{
				ShowTemplateDialog();
			}
			else if (DetailsPanel.ContainsFocus || detailsPane.IsSelected)
			{
				DetailsPanel.RefreshView();
			}
			else if (RightStatus.ContainsFocus || rightStatusPane.IsSelected)
			{
				RightStatus.RefreshView();
			}
			else if (HydraulicPanel.ContainsFocus || hydraulicPane.IsSelected)
			{
				HydraulicPanel.RefreshView();
			}
			else if (Graph.ContainsFocus || graphPane.IsSelected)
			{
				Graph.RefreshView(true);
				GisViewer.Refresh();
			}
		}
		catch (Exception exception_)
		{
			AppHelpers.ShowErrorDialog(exception_, null);
		}
	}

	internal void ShowTemplateDialog()
	{
		try
		{
			using (FormTemplate formTemplate_ = new FormTemplate(FormTemplate.TemplateMode.FirstOption))
				formTemplate_.ShowDialog();
		}
		catch (Exception exception_)
		{
			AppHelpers.ShowErrorDialog(exception_, null);
		}
	}

	internal void ZoomFocusedView()
	{
		if (!MapPanel.ContainsFocus && !mapPane.IsSelected)
		{
			if (Graph.ContainsFocus || graphPane.IsSelected)
			{
				Graph.ZoomExtents();
				return;
			}
			if (HydraulicPanel.ContainsFocus || hydraulicPane.IsSelected)
			{
				HydraulicPanel.ZoomExtents();
				return;
			}
		}
		else
		{
			if (GetProject() == null && (rapProject == null || !rapProject.HasShapeFile()))
			{
				GisViewer.FullExtent();
				return;
			}
			HasVisibleLayers = true;
			if (!TryGetLayersExtent(out TGIS_Extent visibleExtent_, true, true))
			{
				ComputeLayersExtent(out visibleExtent_, true);
			}
			GisViewer.VisibleExtent = visibleExtent_;
			if (!TGIS_Utils.GisIsSameExtent(visibleExtent_, GisViewer.VisibleExtent))
			{
				GisViewer.RecalcExtent();
				GisViewer.VisibleExtent = visibleExtent_;
			}
		}
	}

	internal bool TryGetLayersExtent(out TGIS_Extent resultExtent_, bool fitFrame_, bool doReproject_)
	{
		LayerHolder holder;
		string[] layerNames = GetLayerNames();
		resultExtent_ = GisViewer.VisibleExtent;
		holder.Layer = (TGIS_LayerVector)GisViewer.Get(layerNames[0]);
		if (holder.Layer == null)
		{
			return false;
		}
		if (!IsSwmmEngine() && !IsEpanetEngine())
		{
			return false;
		}
		RecalcEmptyExtent(ref holder);
		bool shouldReproject = doReproject_ && holder.Layer.CS != null && !holder.Layer.CS.IsSame(GisViewer.CS);
		if (shouldReproject)
		{
			resultExtent_ = holder.Layer.ProjectedExtent;
		}
		else
		{
			resultExtent_ = holder.Layer.Extent;
		}
		for (int i = 1; i < layerNames.Length; i++)
		{
			holder.Layer = (TGIS_LayerVector)GisViewer.Get(layerNames[i]);
			if (holder.Layer != null)
			{
				RecalcEmptyExtent(ref holder);
				TGIS_Extent reprojectedExtent_;
				if (shouldReproject)
				{
					reprojectedExtent_ = holder.Layer.ProjectedExtent;
				}
				else
				{
					reprojectedExtent_ = holder.Layer.Extent;
				}
				if (!CoordinateHelper.IsEmptyExtent(reprojectedExtent_))
				{
					if (CoordinateHelper.IsEmptyExtent(resultExtent_))
					{
						resultExtent_ = reprojectedExtent_;
					}
					else
					{
						resultExtent_ = TGIS_Utils.GisMaxExtent(resultExtent_, reprojectedExtent_);
					}
				}
			}
		}
		if (fitFrame_)
		{
			resultExtent_ = AddExtentMargin(resultExtent_);
		}
		if (resultExtent_.XMax >= resultExtent_.XMin && resultExtent_.YMax >= resultExtent_.YMin)
		{
			if (resultExtent_.YMax == resultExtent_.YMin)
			{
				resultExtent_.YMax += 1.0;
				resultExtent_.YMin -= 1.0;
			}
			if (resultExtent_.XMax == resultExtent_.XMin)
			{
				resultExtent_.XMax += 1.0;
				resultExtent_.XMin -= 1.0;
			}
			return true;
		}
		return false;
	}

	internal bool TryGetActiveLayerExtent(out TGIS_Extent extent)
	{
		extent = GisViewer.VisibleExtent;
		if (GetCurrentLayer() == null)
		{
			return false;
		}
		if (!GisViewer.IsEmpty)
		{
			extent = GetCurrentLayer().Extent;
			if (GetCurrentLayer().CS != null && !GetCurrentLayer().CS.IsSame(GisViewer.CS))
			{
				extent = GetCurrentLayer().ProjectedExtent;
			}
			extent = AddExtentMargin(extent);
			return true;
		}
		return false;
	}

	internal TGIS_Extent AddExtentMargin(TGIS_Extent resultExtent_)
	{
		double marginX = (resultExtent_.XMax - resultExtent_.XMin) / 20.0;
		if (marginX == 0.0)
		{
			marginX = (GisViewer.Extent.XMax - GisViewer.Extent.XMin) / 20.0;
		}
		if (marginX == 0.0)
		{
			marginX = resultExtent_.XMin / 100.0;
		}
		resultExtent_.XMin -= marginX;
		resultExtent_.XMax += marginX;
		double marginY = (resultExtent_.YMax - resultExtent_.YMin) / 20.0;
		if (marginY == 0.0)
		{
			marginY = (GisViewer.Extent.YMax - GisViewer.Extent.YMin) / 20.0;
		}
		if (marginY == 0.0)
		{
			marginY = marginX;
		}
		resultExtent_.YMin -= marginY;
		resultExtent_.YMax += marginY;
		return resultExtent_;
	}

	internal static TGIS_Extent ExpandExtent(TGIS_Extent extent, double margin)
	{
		extent.XMin -= margin;
		extent.XMax += margin;
		extent.YMin -= margin;
		extent.YMax += margin;
		return extent;
	}

	internal TGIS_Extent AddQuarterExtentPadding(TGIS_Extent extent)
	{
		double factor = 0.25;
		double paddingX = (extent.XMax - extent.XMin) * factor;
		if (paddingX == 0.0)
		{
			paddingX = (GisViewer.Extent.XMax - GisViewer.Extent.XMin) * factor;
		}
		if (paddingX == 0.0)
		{
			paddingX = extent.XMin / 100.0;
		}
		extent.XMin -= paddingX;
		extent.XMax += paddingX;
		double paddingY = (extent.YMax - extent.YMin) * factor;
		if (paddingY == 0.0)
		{
			paddingY = (GisViewer.Extent.YMax - GisViewer.Extent.YMin) * factor;
		}
		if (paddingY == 0.0)
		{
			paddingY = paddingX;
		}
		extent.YMin -= paddingY;
		extent.YMax += paddingY;
		return extent;
	}
}
