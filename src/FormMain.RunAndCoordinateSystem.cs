/*
 * Runs a simulation from the main form and then reloads or clears its results, converts selected
 * map shapes between object layers, creates new projects, and manages the map's coordinate system,
 * map units and status text. RunSimulation makes a chain of guard checks, saves the project, backs
 * up earlier outputs and opens the run form either modally or non-modally. A shared
 * ProjectLoadContext carries the saved selection, graph timer and command state, and
 * RestoreAfterRun is called on every early exit. RunSuccessful and ResetAfterRun branch on the
 * engine (SWMM or EPANET) to load or discard results. Coordinate system changes flow from
 * ChangeCoordinateSystem through SetCoordinateSystem and ApplyCoordinateSystem into SetMapUnits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.EPANET;
using TatukGIS.NDK;

public partial class FormMain {
  /// <summary>
  /// Returns true only when context.exitCode is 0 on return. exitCode starts at -1, so every guard
  /// exit and every caught exception yields false. A non-modal run returns as soon as its form is
  /// shown, with whatever exitCode the context holds at that moment.
  /// </summary>
  internal bool RunSimulation(bool silent, bool reload, bool modal = true, Action completed = null) {
    var context = new ProjectLoadContext {mainForm = this, reload = reload, silent = silent, completed = completed, exitCode = -1};

    // A modal run that is not silent is refused when the main form cannot take focus.
    if (modal && !CanFocus && !context.silent) {
      context.RestoreAfterRun();
      return false;
    }

    context.selectedShapeIds          = new List<long>();
    context.selectionSaved          = false;
    context.selectionLayer = null;
    // Because of the nesting, the error shows only when the SWMM check fails and the engine is
    // also not EPANET. A SWMM run needs a project and gclass1_0, while an EPANET engine passes
    // this check on its own.
    if (!IsSwmmEngine() || GetProject() == null || gclass1_0 == null)
      if (!IsEpanetEngine()) {
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
        context.RestoreAfterRun();
        return false;
      }

    // No run may start while any owned FormSensitivity window is open.
    foreach (var form in OwnedForms)
      if (form is FormSensitivity) {
        var warning = ModelConstants.ToShortTitle(Localizer2.GetLocalizedString("741"), false);
        FormMessage.ShowTextWithIcon(warning, MessageBoxIcon.Hand);
        context.RestoreAfterRun();
        return false;
      }

    // An unfinished grid edit must commit, and no other edits may be pending, before the model is
    // saved and run.
    if (!GIStable.TryCommitGridEdit() || HasPendingEdits()) {
      context.RestoreAfterRun();
      return false;
    }

    // Without an active project or gclass1_0, control skips to the final restore and returns
    // false.
    if (GetActiveProject() != null && gclass1_0 != null) {
      var elapsed = DateTime.Now - LastActivity;
      // Repeat requests are debounced. If LastActivity was 0.4 s ago, elapsed.TotalSeconds is 0.4,
      // which is under 1, so the request is dropped.
      if (elapsed.TotalSeconds < 1) {
        context.RestoreAfterRun();
        return false;
      }

      // Captures UI state in the context before anything changes, so the finish step can put it
      // back.
      context.graphTimerPaused = Graph.IsShowScenariosChecked();
      context.saveCommandEnabled = ProjectCtrl.SaveEnabled;
      context.commandsDisabled = false;
      var formShown = false;

      try {
        var handler = new RunCompletionHandler {context = context};
        AppHelpers.ShowWaitCursor();

        // When scenario display is on, the graph refresh timer is stopped for the length of the
        // run.
        if (handler.context.graphTimerPaused) Graph.SetRefreshTimerEnabled(false);

        // Any return inside the try still passes through finally, so the context is restored on
        // these paths too.
        if (modal && !ValidateRunPrerequisites()) return false;

        // Keeps the current vector layer and its selected shape ids so the selection can be
        // reapplied after the run.
        var layer = GetCurrentLayer() as TGIS_LayerVector;
        if (layer != null) {
          handler.context.selectionLayer = layer;
          handler.context.selectedShapeIds             = AppHelpers.GetSelectedShapeIds(
            handler.context.selectionLayer);
          handler.context.selectionSaved = true;
        }

        // Rendering and map tasks are stopped before the project is saved and run.
        HydraulicPanel.CancelRender();
        StopMapAndDhglTasks();
        // The confirmation dialog appears only for interactive runs when the preference is on.
        // Declining, or choice 2, aborts the run.
        if (!handler.context.silent && FormPrefers.confirmRun)
          if (IsSwmmEngine() || IsEpanetEngine()) {
            if (!gclass1_0.ShowRunConfirm(out var choice))
              return false;

            if (choice == 2)
              return false;
          }

        // Overwrites the value captured earlier, so the finish step sees false from here on.
        handler.context.saveCommandEnabled = false;
        // When runoff settings are enabled for SWMM, the validator prepares and exports first. If
        // preparation fails without being cancelled, Finish is called before aborting.
        if (IsSwmmEngine() && GetRunoffSettings().IsEnabled()) {
          var exporter = GetRunoffSettings().GetValidator();

          if (!exporter.TryPrepareRun(out var cancelled)) {
            if (!cancelled) exporter.Finish();
            return false;
          }

          exporter.Export();
        }

        // The project must be saved to disk before the engine runs, because the run form works
        // from the saved files.
        if (!SaveProject()) return false;

        // If earlier outputs cannot be backed up, the run stops. Silent runs write the message to
        // the run log, and interactive runs show it in a dialog.
        if (!FormRunSWMM5.BackupPreviousOutputs(gclass1_0, false)) {
          var message = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("742"), false);
          message = message + "\r\n\r\n" + Localizer2.GetLocalizedString("743");
          if (handler.context.silent)
            GetRealtimeRunManager().AppendToRunLog(message);
          else
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);

          return false;
        }

        // Stores the flag returned by DisableCommandsTemporarily in the context, so the finish
        // step knows what was disabled.
        handler.context.commandsDisabled = ProjectCtrl.DisableCommandsTemporarily();
        GetErosionLabels().LoadSummaryValues();
        handler.handled            = false;
        handler.runForm = new FormRunSWMM5(this, GetActiveProject(), gclass1_0, handler.context.silent);

        // In modal mode ShowDialog blocks until the run form closes, and HandleRunEnd then runs
        // directly. In non-modal mode the FormClosed handler takes over that work.
        if (modal) {
          handler.runForm.ShowDialog();
          handler.HandleRunEnd();
        } else {
          handler.runForm.FormClosed += handler.runForm_FormClosed;
          handler.runForm.Show();
          formShown = true;
          // Moves the shown form above the top of the screen by twice its height. For example, a
          // height of 300 gives Top = -600.
          handler.runForm.Top = 0 - handler.runForm.Height * 2;
        }
      } catch (Exception ex) {
        // Exceptions do not propagate. They go to the console and, for silent runs, to the run log
        // with the stack trace.
        Console.Write(ex.Message);
        if (context.silent)
          GetRealtimeRunManager().AppendToRunLog(Localizer2.GetLocalizedString("742") + "\r\n" + ex.Message + ex.StackTrace);
      } finally {
        // The context's finish step is called here for modal runs and for non-modal runs that end
        // before the run form is shown; otherwise the form-closed handler calls it.
        if (modal || !formShown) context.RestoreAfterRun();
      }

      return context.exitCode == 0;
    }

    context.RestoreAfterRun();
    return false;
  }

  /// <summary>
  /// Loads a finished run's outputs into every view. It opens the output file, rebuilds mesh cells,
  /// adds the report file, refreshes graphs, panels and status, imports engine-specific results,
  /// and finally marks results as saved in the ini file. Errors go to the realtime log when silent,
  /// otherwise to an error dialog.
  /// </summary>
  internal void RunSuccessful(bool silent) {
    try {
      if (silent)
        GetRealtimeRunManager().WriteLog(ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("744"), false));

      ResetMessageBuffer();
      GetContext().method_12(gclass1_0.OutputFilePath, true, false, out _);
      GetMeshBuilder().bool_5 = true;
      if (HasResults && GetMeshBuilder().bool_4)
        GetMeshBuilder().RebuildCells(false);

      var fileType = GetContext().FindByPath(gclass1_0.ReportFilePath);
      GetContext().method_6(fileType, true);

      // The report file node is added only for SWMM, when the report file exists, option 24 reads
      // "YES" and method_12 succeeds. That call also overwrites fileType through its out
      // parameter.
      if (IsSwmmEngine() && File.Exists(gclass1_0.ReportFilePath) &&
          AppHelpers.EqualsIgnoreCaseTrimmed(GetProject().Options.Data[24], "YES") &&
          GetContext().method_12(gclass1_0.ReportFilePath, true, false, out fileType)) {
        // The previous SuppressRefresh value is restored afterwards, so adding the node causes no
        // refresh in the middle of the reload.
        var previousSuppress = Graph.SuppressRefresh;
        Graph.SuppressRefresh = true;
        Graph.AddFileNode(Graph.fileTree, fileType, true);
        Graph.SuppressRefresh = previousSuppress;
      }

      Graph.ReloadFileData();
      Graph.GetDeriveTool().ApplyFileChanges();
      HydraulicPanel.StartRender(false, true, null);
      ConduitProfileBuilder.GetInstance().ClearCache();
      MapPanel.ApplyLayerChanges();
      ResetTimeRange();
      RightStatus.SetPendingRefresh(true);
      // Scenario data for the status panel is loaded only while its tab is visible.
      if (draggableTab8.Visible)
        RightStatus.LoadScenarioAsync(gclass1_0.ReportFilePath);

      if (IsSwmmEngine()) {
        var importer = new SwmmReportImporter(this);
        importer.ImportReport(gclass1_0.ReportFilePath, true, silent);
      }
      else if (IsEpanetEngine()) {
        LayerFieldWriter.WriteTimeStep(0);
        PcswmmResultUpdater.UpdateResults();
        gclass1_0.RebuildDatabase();
      }

      FlushMessages("");
      // The Saved flag is written only after all imports have finished without throwing.
      var ini = new IniFile(gclass1_0.IniFilePath2);
      ini.WriteSetting("Results", "Saved", "1");

      if (IsSwmmEngine()) {
        GetTransectManager().RefreshTransectLayers(false);
        ModelBridge.ExportOptions.Run();
      }

      RefreshStableView();
      GetReportManager().WriteAllLogs(false);
    } catch (Exception ex) {
      if (silent)
        GetRealtimeRunManager().WriteLog("\r\nError in mainForm.RunSuccessful(): " + ex.Message + "\r\n" + ex.StackTrace);
      else
        AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Returns false when there is no main form, no project, no loaded gclass1_0, or a non-SWMM
  /// engine. Otherwise it matches by reference first, then by case-sensitive equality of
  /// InputFilePath.
  /// </summary>
  internal static bool IsCurrentProject(ProjectFile project) {
    var mainForm = AppContext.MainForm;
    if (mainForm == null || project == null || mainForm.gclass1_0 == null || !mainForm.IsSwmmEngine())
      return false;

    if (mainForm.gclass1_0 == project)
      return true;

    return mainForm.gclass1_0.InputFilePath == project.InputFilePath;
  }

  /// <summary>
  /// Discards run results. SWMM removes the temporary mesh layer, reprocesses runoff and reapplies
  /// layers, while EPANET clears results and rebuilds its database. Matching output files are then
  /// dropped from the context and the graph.
  /// </summary>
  internal void ResetAfterRun(bool silent) {
    if (IsSwmmEngine()) {
      var importer = new SwmmReportImporter(this);

      if (HasResults && GetMeshBuilder().bool_4)
        GetMeshBuilder().RemoveTempLayer();

      if (GetRunoffSettings().IsEnabled())
        GetRunoffSettings().ProcessLayer();

      importer.ReapplyAllLayers();
    }
    else if (IsEpanetEngine()) {
      PcswmmResultUpdater.ClearResults();
      gclass1_0.RebuildDatabase();
    }

    RightStatus.SetPendingRefresh(true);
    RightStatus.LoadScenarioAsync(gclass1_0.ReportFilePath);

    // An entry matches when its path equals the output file, or the ARM file when runoff is
    // enabled, after trimming and ignoring case. The i-- after RemoveAt makes the loop recheck the
    // item that shifted into the freed slot; removing at 2 checks index 2 again next.
    for (var i = 0; i < GetContext().list_0.Count; ++i)
      if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass1_0.OutputFilePath, GetContext().list_0[i].FilePath)) {
        Graph.RemoveFileNode(GetContext().list_0[i]);
        GetContext().list_0.RemoveAt(i--);
      }
      else if (GetRunoffSettings().IsEnabled() && AppHelpers.EqualsIgnoreCaseTrimmed(gclass1_0.ArmFilePath,
                                            GetContext().list_0[i].FilePath)) {
        Graph.RemoveFileNode(GetContext().list_0[i]);
        GetContext().list_0.RemoveAt(i--);
      }

    GetContext().int_0 = -1;
    if (silent) {
      GetRealtimeRunManager().WriteLog(ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("745"), false));
      var title = SwmmReportImporter.ReadReportFileTitle(this);
      if (!string.IsNullOrEmpty(title)) GetRealtimeRunManager().WriteLog(title);
    }

    RefreshStableView();

    // Brings the report tab forward when a report file exists and the tab is hidden.
    if (File.Exists(gclass1_0.ReportFilePath) && !draggableTab8.Visible) draggableTab8.Activate();
  }

  /// <summary>
  /// Registers a named shape under its layer's index. Only layer indexes 0 through 9 with a
  /// non-empty name are recorded, and anything else is ignored.
  /// </summary>
  internal void ApplyShapeSettings(TGIS_Shape shape) {
    if (shape == null) return;

    shape = shape.MakeEditable();
    var name = ShapeExtensions.GetName(shape);
    var index = GetLayerNameIndex(shape.Layer.Name);

    if (index >= 0 && index <= 9 && !string.IsNullOrEmpty(name))
      shapeNameIndexes[index].Register(shape, name);
  }

  /// <summary>
  /// Converts every selected shape of the current layer to the layer for targetType. A negative
  /// type, or type 0 under SWMM, goes through TryGetEditLayer; a negative type also needs runoff
  /// enabled, or enabled through ShowHelpDialog. Each shape is then replaced, copied by
  /// MapPanel.method_225, or converted by the runoff settings, depending on the source type.
  /// </summary>
  private void ProcessSelectedShapes(int targetType) {
    TGIS_LayerVector targetLayer;
    if (targetType == 0 && IsSwmmEngine() || targetType < 0) {
      if (targetType < 0 && !GetRunoffSettings().IsEnabled() && !ShowHelpDialog()) return;

      if (!TryGetEditLayer(targetType, out targetLayer)) return;
    }
    else if (!TryGetTargetLayer(targetType, out targetLayer)) {
      return;
    }

    var sourceLayer    = (TGIS_LayerVector)GetCurrentLayer();
    var sourceType     = GetLayerNameIndex(sourceLayer.Name);
    var isExtendedType = IsLayerTypeExtended(sourceType);
    var isEnabledType  = IsLayerTypeEnabled(sourceType);
    // For SWMM source type 0 conversion is always allowed. Any other source layer must be
    // recognised by the runoff settings as a subcatchment layer.
    var canConvert =
      sourceType != 0 || !IsSwmmEngine() ? GetRunoffSettings().IsSubcatchmentLayer(sourceLayer) : true;

    // The viewer stays locked during the loop, and finally releases the lock and refreshes even if
    // a conversion throws.
    var viewerLock = new ViewerLock(tgis_ViewerWnd_0);
    var messages = new System.Text.StringBuilder();
    try {
      var uids = AppHelpers.GetSelectedShapeIds(sourceLayer);
      foreach (var uid in uids) {
        var shape = sourceLayer.GetShape(uid);
        if (shape == null) continue;

        shape = shape.MakeEditable();
        if (isExtendedType)
          ReplaceShape(shape, targetLayer, sourceType, targetType, messages);
        else if (isEnabledType) {
          var shapeName = ShapeExtensions.GetName(shape);
          // A null result is recorded as a localized message naming the shape and the target
          // layer. Successful copies are selected.
          var newShape = MapPanel.method_225(shape, sourceType, targetLayer,
                                                     targetType, false);

          if (newShape == null) {
            var message = string.Format(Localizer2.GetLocalizedString("747"), shapeName,
                                      targetLayer.Name.ToLower());

            messages.AppendLine(message);
          }
          else {
            ShapeExtensions.Select(newShape);
          }
        }
        else if (canConvert) {
          if (sourceType == 0 && IsSwmmEngine())
            GetRunoffSettings().ReplaceShape(shape, targetLayer, messages);
          else
            GetRunoffSettings().ConvertShape(shape, targetLayer, messages);
        }
      }

      // Messages collected for all shapes are written in a single log entry.
      if (messages.Length > 0)
        WriteLogMessage(messages.ToString(), AppConstants.ApplicationTitle);

      SetCurrentLayer(targetLayer);
      RefreshAttributesAsync();
      RefreshStableView();
      // Hydraulic groups are refreshed after replacements and reset after copies.
      if (isExtendedType)
        HydraulicPanel.RefreshAllGroups();
      else if (isEnabledType)
        HydraulicPanel.ResetAllGroups();

      layerCtrl.gclass283_0.RefreshGallery();
      RefreshStatusSafe(true);
    }
    finally {
      viewerLock.ReleaseLock();
      RefreshViewer();
    }
  }

  /// <summary>
  /// Offers to enable runoff settings through a two-button task dialog. Returns true only when
  /// button 1 is chosen, after enabling the settings and refreshing the layer.
  /// </summary>
  private bool ShowHelpDialog() {
    var dialog = new TaskDialog(this);
    var text     = Localizer2.GetLocalizedString("9615");
    // The first button's caption is HTML-encoded before it is handed to the dialog.
    text = HttpUtility.HtmlEncode(text);

    var text2 =
      Localizer2.GetLocalizedString("9616");

    dialog.AddButtonWithDetail(1, null, text, text2);
    text = Localizer2.GetLocalizedString("9617");
    dialog.AddButtonWithDetail(2, null, Localizer2.GetLocalizedString("32"), text);
    text = Localizer2.GetLocalizedString("9618");
    dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("498"), text, null, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 2);

    text = Localizer2.GetLocalizedString("9619");
    dialog.SetFooterLink("https://www.vendor.example/help.aspx?index=" + 218 + Help.GetHashParameter(), text);

    if (dialog.ShowDialog() == 1) {
      GetRunoffSettings().SetEnabled(true);
      GetRunoffSettings().RefreshLayer();
      return true;
    }

    return false;
  }

  /// <summary>
  /// Builds an arc in the target layer from the source shape's points, copies its attributes,
  /// deletes the source and moves the project link record to the new list. Unsupported types return
  /// with nothing changed.
  /// </summary>
  private void ReplaceShape(TGIS_Shape source, TGIS_LayerVector targetLayer, int sourceType,
                          int         targetType, System.Text.StringBuilder messages) {
    var tproject = GetActiveProject();
    int   sourceIndex;
    int   targetIndex;

    // EPANET uses the type as the list index, for types 0 through 5. SWMM adds 3 for types 0
    // through 9, so type 2 maps to list index 5.
    if (IsEpanetEngine()) {
      if (targetType <= 5 && sourceType <= 5) {
        targetIndex = targetType;
        sourceIndex = sourceType;
      }
      else
        return;
    }
    else {
      if (targetType > 9 || sourceType > 9) return;

      targetIndex = targetType + 3;
      sourceIndex = sourceType + 3;
    }

    // The extent is locked while points from part 0 of the source are appended, and unlocked
    // afterwards.
    var shape = targetLayer.CreateShape(TGIS_ShapeType.Arc);
    shape = shape.MakeEditable();
    shape.Lock(TGIS_Lock.Extent);
    shape.Reset();
    shape.AddPart();
    var pointCount = source.GetNumPoints();
    for (var i = 0; i < pointCount; i++)
      shape.AddPoint(source.GetPoint(0, i));

    shape.Unlock();
    var name = source != null ? ShapeExtensions.GetName(source) : null;
    CopyShapeAttributes(source, shape, targetLayer);
    // The user notes are read from the old link before the source is removed, then written to the
    // new link.
    var tlink = tproject.FindLink(sourceIndex, name);
    var notes = tlink == null ? string.Empty : tlink.UserNotes;
    gclass27_0.ProcessNewShape(shape, true, messages, null);

    CopyShapeAttributes(source, shape, targetLayer);

    if (IsEpanetEngine())
      if (sourceType == 3 && targetType == 5)
        shape.SetField("Diameter", source.GetField("Diameter"));
      else if (sourceType == 5 && targetType == 3)
        shape.SetField("Diameter", source.GetField("Diameter"));

    // The source is deleted only after its geometry and attributes have been copied.
    source.Layer.Delete(source.Uid);

    if (GetSettingsFlag() && IsKindFiveName(targetLayer.Name)) ShapeMeasures.UpdateShapeLength(shape, null);

    // Removes the name from the old project list and from the old layer's name index.
    tproject.Lists[sourceIndex].Remove(name);
    shapeNameIndexes[sourceType].Unregister(name);
    tlink = tproject.FindLink(targetIndex, name);

    // In the link lists of both end nodes, the first entry whose ID matches is replaced with the
    // new link object.
    if (tlink != null) {
      tlink.UserNotes = notes;
      var tnode = tproject.FindNodeInAnyList(tlink.Node1);
      if (tnode != null)
        for (var i = 0; i < tnode.Links.Count; i++)
          if (AppHelpers.EqualsIgnoreCaseTrimmed(tnode.Links[i].ID, tlink.ID)) {
            tnode.Links[i] = tlink;
            break;
          }

      tnode = tproject.FindNodeInAnyList(tlink.Node2);
      if (tnode != null)
        for (var i = 0; i < tnode.Links.Count; i++)
          if (AppHelpers.EqualsIgnoreCaseTrimmed(tnode.Links[i].ID, tlink.ID)) {
            tnode.Links[i] = tlink;
            break;
          }
    }

    ShapeExtensions.Select(shape);
  }

  /// <summary>
  /// Fails, showing help, when method_0 or method_1 of the realtime run manager is true. Under
  /// SWMM, type 0 selects the layer named by ObjectTypeNames and any other type selects "ARM
  /// Subcatchments". Under other engines the layer stays null and the result is false.
  /// </summary>
  private bool TryGetEditLayer(int type, out TGIS_LayerVector layer) {
    layer = null;
    if (GetRealtimeRunManager().method_0() || GetRealtimeRunManager().method_1()) {
      GetRealtimeRunManager().ShowHelp();
      return false;
    }

    if (IsSwmmEngine()) {
      if (type == 0)
        layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[type]);
      else
        layer = (TGIS_LayerVector)tgis_ViewerWnd_0.Get("ARM Subcatchments");
    }

    return layer != null;
  }

  /// <summary>
  /// Looks up the layer for a SWMM type from 0 to 9 or an EPANET type from 0 to 5. The target must
  /// differ from the current layer's type. If the current type is extended or enabled, the target
  /// must share that property.
  /// </summary>
  private bool TryGetTargetLayer(int type, out TGIS_LayerVector layer) {
    layer = null;
    if (GetRealtimeRunManager().method_0() || GetRealtimeRunManager().method_1()) {
      GetRealtimeRunManager().ShowHelp();
      return false;
    }

    if (IsSwmmEngine()) {
      if (type <= 9 && type >= 0)
        layer =
          (TGIS_LayerVector)tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[type]);
      else
        return false;
    }
    else if (IsEpanetEngine()) {
      if (type <= 5 && type >= 0)
        layer                  = (TGIS_LayerVector)tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[type]);
      else return false;
    }

    if (layer == null) return false;

    var currentLayer = GetCurrentVectorLayer();

    if (currentLayer == null) return false;

    var currentType = GetLayerNameIndex(currentLayer.Name);

    if (type == currentType) return false;

    var isExtended  = IsLayerTypeExtended(currentType);
    var isEnabled = IsLayerTypeEnabled(currentType);
    var num   = isExtended ? 1 : 0;

    if (num != 0 && !IsLayerTypeExtended(type))
      return false;

    var num2 = isEnabled ? 1 : 0;
    if (num2 != 0 && !IsLayerTypeEnabled(type)) return false;

    return true;
  }

  /// <summary>
  /// Trims spaces around the directory and around the file name, but not the extension, and ensures
  /// a trailing separator. For "C:\data\ model .inp" the rebuilt path is "C:\data\model.inp". The
  /// rebuilt path is returned only when its length differs from the input; otherwise the original
  /// string comes back.
  /// </summary>
  internal string NormalizePath(string path) {
    if (string.IsNullOrEmpty(path)) return path;

    var directoryName = Path.GetDirectoryName(path);
    var extension = Path.GetExtension(path);
    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path).Trim();
    directoryName = directoryName.Trim();
    if (!directoryName.EndsWith(Path.DirectorySeparatorChar.ToString()))
      directoryName += Path.DirectorySeparatorChar;

    fileNameWithoutExtension = directoryName + fileNameWithoutExtension + extension;
    return fileNameWithoutExtension.Length != path.Length ? fileNameWithoutExtension : path;
  }

  /// <summary>
  /// Commits edits, closes the current project and shows the new-project dialog. It then creates
  /// the project for the chosen kind and opens it. Returns true only when a project is opened;
  /// cancellation, an empty name or folder, or an exception gives false. The dialog is always
  /// disposed.
  /// </summary>
  internal bool NewProject(ReportSection kind) {
    FormNewProject dialog = null;
    try {
      if (!GIStable.TryCommitGridEdit())
        return false;
      if (this.HasPendingEdits())
        return false;
      if (!CloseProjectInternal(true, false, true, true, true, null))
        return false;

      ShowRightDock();
      dialog = new FormNewProject(this, kind);

      var dialogResult = dialog.ShowDialog();
      var description  = dialog.ProjectDescription;
      var abbreviation = dialog.ProjectAbbreviation;

      if (dialogResult == DialogResult.Cancel) {
        return false;
      }

      var folder = Path.GetDirectoryName(dialog.ProjectPath);
      if (!(Path.GetFileNameWithoutExtension(dialog.ProjectPath) == "") && !(folder == "")) {
        projectStatusButton.Text = FormMain.ProjectPrefix + FormMain.ImperialAreaLabel;
        SetSettingsFlag(false);
        projectStatusButton.UseHoverColor = false;
        projectStatusButton.Refresh();
        string path = NormalizePath(dialog.ProjectPath);

        // Value0 creates a SWMM project and Value1 an EPANET project. Value3 creates a
        // ProjectFile, and Value2 is handled only when IsNetworkLoaded.
        if (kind == ReportSection.Value0)
          CreateSwmmProject(path, description);

        else if (kind == ReportSection.Value1)
          CreateEpanetProject(path, description);

        else if (kind == ReportSection.Value3) {
          this.gclass1_0 = new ProjectFile(path, true);
          ProjectFile.ReloadLayerState(path);
          this.gclass1_0.SaveProject(true, null, true);
        } else if (FormMain.IsNetworkLoaded && kind == ReportSection.Value2) {
          this.radarDataManager.ResetState();
          this.radarDataManager.OutputPath = path;
          ProjectFile.ReloadLayerState(path);
          locationPaths.LoadPaths(null);
          this.radarDataManager.SaveSettings();
        }

        OpenProjectFile2(path);
        ProjectCtrl.SetProjectLoaded(true);
        // For a new SWMM project, the first scenario takes the abbreviation entered in the dialog
        // as its display name.
        if (kind == ReportSection.Value0 && this.gclass1_0 != null && this.gclass1_0.Scenarios != null &&
            this.gclass1_0.Scenarios.Count > 0) {
          this.gclass1_0.Scenarios[0].DisplayName = abbreviation;
          this.gclass1_0.SaveScenarios();
        }

        GetKmlSettings().Tilt = 45.0;
        GetKmlSettings().LayerOptions.Clear();

        if (kind == ReportSection.Value0 || kind == ReportSection.Value1) {
          ModelBridge.FavoriteStore.ReloadPages();
          GIStable.ReloadFavorites();
        }

        RefreshStatusSafe(true);
        return true;
      }
    }
    catch (Exception ex) {
      AppHelpers.ShowErrorDialog(ex, null);
    }
    finally {
      if (dialog != null) {
        dialog.Dispose();
        dialog = null;
      }
    }
    return false;
  }

  /// <summary>
  /// Replaces the EPANET project, sets its title and engine, and hands the path to InpFileWriter.
  /// If the template file exists, it is copied beside the new file with an .ini extension,
  /// overwriting any existing file. Copy errors are ignored.
  /// </summary>
  internal void CreateEpanetProject(string path, string description) {
    SetProject2(new TProject2());
    if (description != null) {
      GetEpanetProject().SetTitle(description);
    }
    SetEngine(ReportSection.Value1);
    new InpFileWriter(GetEpanetProject()).ShouldSkipLine(path);
    try {
      var source = ModelConstants.GetTsFilePath();
      if (File.Exists(source)) {
        var iniPath = Path.ChangeExtension(path, ".ini");
        File.Copy(source, iniPath, true);
      }
    }
    catch {
    }
  }

  /// <summary>
  /// Does the same for SWMM, after applying default options and using the SWMM5_2_4 writer.
  /// </summary>
  internal void CreateSwmmProject(string path, string description) {
    SetProject(new TProject());
    if (description != null) GetProject().SetTitle(description);

    GetProject().SetDefaultOptions();
    new SwmmInputWriter(GetProject(), SwmmVersions.SwmmVersion.SWMM5_2_4).ShouldSkipLine(path);
    try {
      if (File.Exists(ProjectFile.GetIniFilePath())) {
        var destFileName = Path.ChangeExtension(path, ".ini");
        File.Copy(ProjectFile.GetIniFilePath(), destFileName, true);
      }
    }
    catch {
    }
  }

  /// <summary>
  /// Returns the coordinate system of the first layer in GetLayerNames, using an unknown system if
  /// that layer has none. isCommon turns false at the first later layer with a different system,
  /// and missing layers are skipped. If the first layer is missing, the result is an unknown system
  /// with isCommon still true.
  /// </summary>
  public TGIS_CSCoordinateSystem GetCommonCoordinateSystem(out bool isCommon) {
    var units = GetLayerNames();
    isCommon   = true;
    var layer =
      (TGIS_LayerVector)tgis_ViewerWnd_0.Get(units[0]);

    if (layer == null) return new TGIS_CSUnknownCoordinateSystem();

    var cs = layer.CS;
    if (cs == null)
      cs = new TGIS_CSUnknownCoordinateSystem();

    for (var i = 1; i < units.Length; i++) {
      layer =
        (TGIS_LayerVector)tgis_ViewerWnd_0.Get(units[i]);

      if (layer == null) continue;

      var otherCs = layer.CS;
      if (cs.Equals(otherCs)) continue;

      isCommon = false;
      break;
    }

    return cs;
  }

  public void SetMapUnits(FieldCatalog.MapUnitKind units, bool apply) {
    var tbaseProject = GetActiveProject();
    // When not applying and const_3 is requested, the project's existing units are kept instead.
    if (!apply && units == FieldCatalog.MapUnitKind.const_3 && tbaseProject != null &&
        tbaseProject.MapDimension != null && tbaseProject.MapDimension.Units != units)
      units = tbaseProject.MapDimension.Units;

    this.genum0_0 = units;
    // const_3 leaves ProjectFilePath empty, and any other unit stores its unit name there.
    if (units == FieldCatalog.MapUnitKind.const_3)
      ProjectFilePath = string.Empty;
    else
      ProjectFilePath = GetUnitName(units);

    if (tbaseProject != null && tbaseProject.MapDimension != null &&
        tbaseProject.MapDimension.Units != units) {
      // The project's map dimension changes when apply is true. Without apply it changes only for
      // EPANET, which skips the status and details refresh.
      if (apply) {
        tbaseProject.MapDimension.SetMapUnits(units);
        RefreshStatusSafe(false);
        DetailsPanel.SetPendingRefresh(true);
        ShapeMeasures.ConfigureMapUnits();
      }
      else if (IsEpanetEngine()) {
        tbaseProject.MapDimension.SetMapUnits(units);
        ShapeMeasures.ConfigureMapUnits();
      }
    }
  }

  /// <summary>
  /// Calls from other threads are marshalled synchronously to the UI thread through Invoke.
  /// </summary>
  public void SetCoordinateSystem(TGIS_CSCoordinateSystem cs) {
    if (InvokeRequired) {
      Action<TGIS_CSCoordinateSystem> action = ApplyCoordinateSystem;
      Invoke(action, cs);
      return;
    }
    ApplyCoordinateSystem(cs);
  }

  /// <summary>
  /// The extent check must run before the viewer receives the new system. Map units are then
  /// derived from that system, and the measure layer follows it.
  /// </summary>
  private void ApplyCoordinateSystem(TGIS_CSCoordinateSystem cs) {
    PreserveExtentForCs(cs);
    tgis_ViewerWnd_0.CS = cs;
    SetMapUnits(FormCS.GetMapUnits(cs, genum0_0), false);
    UpdateCsStatus();
    var measureLayer = GetOrCreateMeasureLayer(false);

    if (measureLayer != null) {
      measureLayer.CS = cs;
      if (IsDrawingArea)
        CancelEditing();
    }
  }

  /// <summary>
  /// Clears the viewer's coordinate system when both systems have positive EPSG codes, the visible
  /// extent is not the zero extent, and converting that extent into the new system gives an invalid
  /// extent.
  /// </summary>
  private void PreserveExtentForCs(TGIS_CSCoordinateSystem cs) {
    if (cs == null) return;

    var currentCs     = tgis_ViewerWnd_0.CS;
    var visibleExtent = tgis_ViewerWnd_0.VisibleExtent;

    if (currentCs.EPSG > 0 && cs.EPSG > 0 &&
        !__Global.GisIsSameExtent(visibleExtent, new TGIS_Extent(0, 0, 0, 0)) &&
        !__Global.GisIsValidExtent(cs.ExtentFromCS(currentCs, visibleExtent)))
      tgis_ViewerWnd_0.CS = null;
  }

  /// <summary>
  /// A different system is applied, and the project, layers and POIs are refreshed. An unknown
  /// system also turns off fill and the POI layer. If the system matches but its DescriptionEx
  /// differs, only that text is copied.
  /// </summary>
  internal void ChangeCoordinateSystem(TGIS_CSCoordinateSystem cs) {
    if (!tgis_ViewerWnd_0.CS.IsSame(cs)) {
      SetCoordinateSystem(cs);

      if ((IsSwmmEngine() || IsEpanetEngine()) && gclass1_0 != null) {
        gclass1_0.RequestRefresh();
        RefreshAllLayerStates();
        gclass35_0.PlaceAllPois();

        if (tgis_ViewerWnd_0.CS is TGIS_CSUnknownCoordinateSystem) {
          MapPanel.method_12().Filled2 = false;

          var poiLayer =
            tgis_ViewerWnd_0.Get("__PCSWMM_POI_Layer__") as TGIS_LayerVector;
          if (poiLayer != null)
            poiLayer.Active = false;
        }
      }
      else if (radarDataManager.HasShapeFile()) {
        radarDataManager.RequestProjectRefresh();
      }

      RefreshViewer();
      layerCtrl.Refresh();
    }
    else if (tgis_ViewerWnd_0.CS.DescriptionEx != cs.DescriptionEx) {
      tgis_ViewerWnd_0.CS.DescriptionEx = cs.DescriptionEx;
      UpdateCsStatus();
    }
  }

  internal void UpdateCsStatus() {
    if (csStatusButton != null) {
      this.csStatusButton.Text = FormatCsStatus(this.tgis_ViewerWnd_0.CS);
      this.csStatusButton.Refresh();
    }
  }

  /// <summary>
  /// Applies to SWMM projects that have a map dimension. Units are derived from the layers' common
  /// system and applied only when they differ.
  /// </summary>
  internal void SyncUnitsWithCs() {
    if (!IsSwmmEngine() || GetProject() == null || GetProject().MapDimension == null)
      return;

    var cs = GetCommonCoordinateSystem(out _);
    var units = FormCS.GetMapUnits(cs, genum0_0);

    if (GetProject().MapDimension.Units != units)
      SetMapUnits(units, true);
  }

  /// <summary>
  /// Uses cs.Description when it is present. Otherwise it uses a localized fallback with a unit
  /// suffix in parentheses; const_3 adds no suffix.
  /// </summary>
  public void SetCsDescription(TGIS_CSCoordinateSystem cs, FieldCatalog.MapUnitKind units) {
    if (cs == null) return;

    var text = cs.Description;
    if (string.IsNullOrEmpty(text)) {
      text = Localizer2.GetLocalizedString("500");
      string text2 = null;
      switch (units) {
        case FieldCatalog.MapUnitKind.const_0:
          text2 = Localizer2.GetLocalizedString("754");
          break;
        case FieldCatalog.MapUnitKind.const_1:
          text2 = Localizer2.GetLocalizedString("755");
          break;
        case FieldCatalog.MapUnitKind.const_2:
          text2 = Localizer2.GetLocalizedString("534");
          break;
        case FieldCatalog.MapUnitKind.const_3:
          break;
      }

      if (!string.IsNullOrEmpty(text2)) text = text + " (" + text2.Trim() + ")";
    }

    cs.DescriptionEx = text;
  }

  /// <summary>
  /// The description is computed only once and then cached in DescriptionEx for later calls.
  /// </summary>
  public string GetCsDescription(TGIS_CSCoordinateSystem cs) {
    if (cs == null) return Localizer2.GetLocalizedString("500");

    if (string.IsNullOrEmpty(cs.DescriptionEx)) {
      // When a project with a map dimension is loaded, its map units are used for the description;
      // otherwise the current unit name is used.
      if (GetProject() != null && GetProject().MapDimension != null)
        SetCsDescription(cs, GetProject().MapDimension.Units);
      else {
        var text = cs.Description;
        if (string.IsNullOrEmpty(text)) {
          text = Localizer2.GetLocalizedString("500");
          if (!string.IsNullOrEmpty(ProjectFilePath)) text = text + " (" + ProjectFilePath + ")";
        }

        cs.DescriptionEx = text;
      }
    }

    return cs.DescriptionEx;
  }

  /// <summary>
  /// A known system is shown as its description followed by the EPSG code in parentheses. Null or
  /// unknown systems fall back to GetCsDescription.
  /// </summary>
  internal string FormatCsStatus(TGIS_CSCoordinateSystem cs) {
    if (cs != null && !(cs is TGIS_CSUnknownCoordinateSystem))
      return string.Format("{0} ({1})", cs.Description,
                           cs.EPSG);

    return GetCsDescription(cs);
  }

  public string GetUnitsText() {
    return GetUnitName(genum0_0);
  }

  /// <summary>
  /// A null system returns AppConstants.OkLabel instead of a unit name.
  /// </summary>
  internal string GetUnitsForCs(TGIS_CSCoordinateSystem cs) {
    if (cs != null) {
      var units = FormCS.GetMapUnits(cs, genum0_0);

      return GetUnitName(units);
    }

    return AppConstants.OkLabel;
  }
}
