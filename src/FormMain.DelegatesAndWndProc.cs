/*
 * Part of the main window: it reacts to WM_COPYDATA messages sent by other processes, draws
 * separator lines for the splitter layout, reorders dock tabs, and builds name and field lists
 * from graph favorites and vector layers for the UI. It also holds the designer layout, an online
 * license deactivation flow and small helpers for layer extents and coordinate systems. The
 * WndProc override and the layout code share the viewer, split containers and status bar fields
 * that other parts of the class also use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

using Nevron.UI.WinForm.Controls;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
  #region Public Delegates
  public delegate void EventHandlerCallback(object sender, EventArgs e);
  public delegate void IntPairCallback(int first, int second);
  public delegate void NoArgCallback();
  public delegate void ShowBackstageDelegate(string page);
  public delegate void DockWindowDelegate();
  #endregion GDelegates

  #region Public Enumerations
  public enum ExportMode : int
  {
    Standard = 0,
    Alternate = 1
  }
  #endregion GEnums

  #region Private Delegates
  private delegate void IntHandler(int value);

  private delegate void ShowRadarProgressBarHandler(string text, int value);

  private delegate void IntNotifier(int value);

  private delegate void SetRadarProgressTextHandler(string text, int value);

  private delegate void HideRadarProgressHandler();

  private delegate void LayoutStatusBarHandler();

  private delegate void ShowAboutDialogHandler();

  private delegate void ShowTextInEditorHandler(string title, string text);

  private delegate bool EditTextDialogHandler(string title, string text, bool readOnly);

  private delegate void ShowErrorMessageHandler(string message);

  private delegate void SetProgressDelegate(string text, int value);

  private delegate void SetCaptionDelegate(string text);

  private delegate void SetTextAndValueDelegate(string text, int value);

  private delegate void RefreshDelegate();

  private delegate void CloseBarDelegate();

  private delegate void SetProjectTextHandler(string text);

  private delegate void ShowRadarWaitBarHandler(string text);

  private delegate void HideRadarWaitBarHandler();
  #endregion Private_Delegates

  #region Private Enumerations
  private enum ProjectKind
  {
    Off,
    On
  };
  #endregion

  /// <summary>
  /// Pairs a file name with an integer index, both set once in the constructor and exposed as
  /// fields.
  /// </summary>
  internal class FileEntry
  {
    internal string FileName;
    internal int Index;

    internal FileEntry(string fileName, int index)
    {
      this.FileName = fileName;
      this.Index = index;
    }
  }

  /// <summary>
  /// Copy-data messages are fully handled here and never reach base.WndProc; all other messages
  /// pass through unless the form is already disposed. A non-empty text payload either opens a file
  /// or selects a backstage page. An empty text falls back to the packet kind: 6 stores the
  /// sender's handle, 1 resets the run window and 4 docks the window. Any other kind is ignored.
  /// </summary>
  protected override void WndProc(ref System.Windows.Forms.Message message)
  {
    const int WM_COPYDATA = 0x004A;
    const string OpenFilePrefix = "Open file: ";
    if (this.IsDisposed)
    {
      return;
    }
    if (message.Msg == WM_COPYDATA)
    {
      string text;
      FormRunSWMM5.ProgressPacket packet = FormRunSWMM5.ReadMessagePayload(message, out text);
      if (!string.IsNullOrEmpty(text))
      {
        if (text.StartsWith(OpenFilePrefix))
        {
          // For the text "Open file:  model.inp " the prefix is cut off and the rest is trimmed,
          // giving "model.inp".
          string path = text.Substring(OpenFilePrefix.Length).Trim();
          // The file opens only when the viewer has no layers, list_0 is empty and
          // CloseProjectInternal succeeds; the short-circuit keeps CloseProjectInternal from
          // running at all when content is still loaded.
          if (this.tgis_ViewerWnd_0.Items.Count == 0 && this.GetContext().list_0.Count == 0 && this.CloseProjectInternal(true, false, true, true, false, path))
          {
            this.ShowRightDock();
            this.OpenProject(path);
          }
        }
        else
        {
          this.ShowBackstageAt(text);
        }
      }
      else if (packet.Kind == 6)
      {
        this.MessageTargetHandle = (IntPtr)packet.Handle;
      }
      else if (packet.Kind == 1)
      {
        this.ResetRunWindow();
      }
      else if (packet.Kind == 4)
      {
        this.DockWindowToSide();
      }
      return;
    }
    base.WndProc(ref message);
  }

  /// <summary>
  /// Draws short horizontal lines along the top edge of the splitter gaps, but only when painting
  /// for SplitterPanelHost. With the designer sizes (distance 305, width 5, top 26), the outer line
  /// runs from x=305 to 309. The inner line starts at 1385 - 715 = 670 and runs left to 665. The
  /// outer line is skipped while the left panel is collapsed.
  /// </summary>
  internal void PaintSplitterLines(Graphics graphics, ToolbarDecorator decorator)
  {
    if (ReferenceEquals(decorator, this.SplitterPanelHost))
    {
      Pen pen = new Pen(NUIManager.Palette.ControlDark);
      int x;
      int y = this.splitOuter.Top;
      if (!this.splitOuter.Panel1Collapsed)
      {
        x = this.splitOuter.SplitterDistance;
        graphics.DrawLine(pen, x, y, x + this.splitOuter.SplitterWidth - 1, y);
      }
      x = this.ClientSize.Width - this.splitInner.Panel2.Width;
      graphics.DrawLine(pen, x, y, x - this.splitInner.SplitterWidth, y);
      pen.Dispose();
    }
  }

  /// <summary>
  /// Null or empty lists are ignored, so the strip is not refreshed needlessly.
  /// </summary>
  public void AddTabs(List<DraggableTab> tabs)
  {
    if (tabs != null && tabs.Count > 0)
    {
      this.tabStrip2.AddTabs(tabs.ToArray());
      this.tabStrip2.Refresh();
    }
  }

  /// <summary>
  /// Reorders the caller's list in place. The eight standard tabs that are present come first, in
  /// the fixed order of standardTabs, followed by the other tabs in their original order, and any
  /// repeated tab is dropped. For example, [X, draggableTab3, draggableTab1] becomes
  /// [draggableTab1, draggableTab3, X].
  /// </summary>
  public void RemoveTabs(List<DraggableTab> tabs)
  {
    List<DraggableTab> ordered = new List<DraggableTab>();
    DraggableTab[] standardTabs = new DraggableTab[] { this.draggableTab1, this.draggableTab4, this.draggableTab3, this.draggableTab2, this.draggableTab7, this.draggableTab8, this.draggableTab5, this.draggableTab6 };
    for (int i = 0; i < standardTabs.Length; i++)
    {
      for (int j = 0; j < tabs.Count; j++)
      {
        if (ReferenceEquals(standardTabs[i], tabs[j]))
        {
          ordered.Add(standardTabs[i]);
          // Removing the match and breaking at once means each standard tab is taken from the list
          // at most once, and the inner loop never carries on over shifted indices.
          tabs.RemoveAt(j);
          break;
        }
      }
    }
    if (tabs.Count > 0)
    {
      foreach (DraggableTab tab in tabs)
      {
        if (!ordered.Exists(t => ReferenceEquals(t, tab)))
        {
          ordered.Add(tab);
        }
      }
      tabs.Clear();
    }
    tabs.AddRange(ordered);
  }

  /// <summary>
  /// Gathers the distinct non-empty SeriesXName values of favorites at the given stage, using the
  /// dictionary only as a case-sensitive set. If there are no favorites, it returns an empty array.
  /// </summary>
  internal string[] GetTypeNames(ProcessStage stage)
  {
    Dictionary<string, int> seen = new Dictionary<string, int>();
    List<string> names = new List<string>();
    if (this.GetGraphFavorites() != null)
    {
      foreach (GraphFavorite favorite in this.GetGraphFavorites().Values)
      {
        if (favorite.Stage == stage && !string.IsNullOrEmpty(favorite.SeriesXName) && !seen.ContainsKey(favorite.SeriesXName))
        {
          seen.Add(favorite.SeriesXName, 0);
        }
      }
      foreach (string name in seen.Keys)
      {
        names.Add(name);
      }
    }
    return names.ToArray();
  }

  /// <summary>
  /// Works the same way as GetTypeNames but collects SeriesYName values.
  /// </summary>
  internal string[] GetCategoryNames(ProcessStage stage)
  {
    Dictionary<string, int> seen = new Dictionary<string, int>();
    List<string> names = new List<string>();
    if (this.GetGraphFavorites() != null)
    {
      foreach (GraphFavorite favorite in this.GetGraphFavorites().Values)
      {
        if (favorite.Stage == stage && !string.IsNullOrEmpty(favorite.SeriesYName) && !seen.ContainsKey(favorite.SeriesYName))
        {
          seen.Add(favorite.SeriesYName, 0);
        }
      }
      foreach (string name in seen.Keys)
      {
        names.Add(name);
      }
    }
    return names.ToArray();
  }

  /// <summary>
  /// Builds a map from field key to display label. The catalog map is read first only to invert it,
  /// so numeric fields it already covers can be left out. The result is then rebuilt with elevation
  /// entries or with mesh-specific filtering, and every remaining Float or Number field is mapped
  /// to itself.
  /// </summary>
  internal Dictionary<string, string> GetVisibleFieldMap(TGIS_LayerVector layer)
  {
    Dictionary<string, string> reverseMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
    Dictionary<string, string> result = new Dictionary<string, string>();
    if (this.IsKnownLayerName(layer.Name))
    {
      FieldCatalog.GetLayerFieldNames(layer, ref result, true);
      foreach (KeyValuePair<string, string> pair in result)
      {
        // Inverted, case-insensitive lookup from a catalog label back to its key.
        reverseMap.Add(pair.Value, pair.Key);
      }
    }

    List<string> numericFields = new List<string>();
    for (int i = 0; i < layer.Fields.Count; i++)
    {
      TGIS_FieldInfo fieldInfo = layer.FieldInfo(i);
      if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
      {
        string fieldName = fieldInfo.Name;
        if (!reverseMap.ContainsKey(fieldName))
        {
          numericFields.Add(fieldName);
        }
      }
    }

    // Up to here result only fed reverseMap, so it is emptied before the real entries go in.
    result.Clear();
    int layerIndex = this.GetLayerNameIndex(layer.Name);
    if (this.IsLayerTypeEnabled(layerIndex))
    {
      string label = ModelConstants.GetElevationLabel(layerIndex);
      string key = label;
      if (reverseMap.ContainsKey(label))
      {
        // If the elevation label is a catalog label, its catalog key is used; otherwise the label
        // serves as its own key.
        reverseMap.TryGetValue(label, out key);
      }
      result.Add(key, label);
      if (this.IsSwmmEngine())
      {
        key = FieldCatalog.GetRimElevationDefinition().CaptionText;
        label = "RimElev";
        result.Add(key, label);
        // RimElev already has an entry of its own, so a raw numeric field with that name (case and
        // whitespace ignored) is removed to avoid listing it twice.
        int index = numericFields.FindIndex(name => AppHelpers.EqualsIgnoreCaseTrimmed(name, "RimElev"));
        if (index >= 0)
        {
          numericFields.RemoveAt(index);
        }
      }
    }
    else if (this.IsSwmmEngine() && this.GetMeshBuilder().IsEnabled && layer.Name == this.GetMeshBuilder().NodeLayerName)
    {
      // Short names of read-only-style fields from the head and gclass38_10 definitions, matched
      // case-insensitively against the numeric fields to hide them.
      Dictionary<string, int> hiddenFields = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
      for (int i = 0; i < MeshBuilder.HeadFields().Length; i++)
      {
        FieldCatalog.FieldDefinition definition = MeshBuilder.HeadFields()[i];
        if (definition.IsReadOnlyStyle())
        {
          hiddenFields.Add(definition.ShortName, i);
        }
      }
      if (this.GetMeshBuilder().gclass38_10 != null)
      {
        for (int i = 0; i < this.GetMeshBuilder().gclass38_10.Length; i++)
        {
          FieldCatalog.FieldDefinition definition = this.GetMeshBuilder().gclass38_10[i];
          if (definition.IsReadOnlyStyle())
          {
            hiddenFields.Add(definition.ShortName, i);
          }
        }
      }
      if (hiddenFields.Count > 0)
      {
        // Runs backwards so that RemoveAt does not shift entries that are still unvisited.
        for (int i = numericFields.Count - 1; i >= 0; i--)
        {
          if (hiddenFields.ContainsKey(numericFields[i]))
          {
            numericFields.RemoveAt(i);
          }
        }
      }
    }

    foreach (string fieldName in numericFields)
    {
      result.Add(fieldName, fieldName);
    }
    return result;
  }

  /// <summary>
  /// Errors during disposal are shown in an error dialog instead of being raised. If
  /// components.Dispose throws, base.Dispose is skipped.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    try
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Lays out an eleven-panel status bar, a top panel and nested splitters: left pnlLeft (fixed),
  /// centre pnlMain, right pnlRight (fixed). splitOuter is added first so that it docks last and
  /// fills the space left after the top, bottom spacer and status bar.
  /// </summary>
  private void InitializeComponent()
  {
    this.statusBar = new NStatusBar();
    this.staAutoLength = new NStatusBarPanel();
    this.staOffset = new NStatusBarPanel();
    this.staSWMMVersion = new NStatusBarPanel();
    this.staProgress = new NStatusBarPanel();
    this.staRunStatus = new NStatusBarPanel();
    this.staRadarProgress = new NStatusBarPanel();
    this.staRadarWait = new NStatusBarPanel();
    this.staRealtime = new NStatusBarPanel();
    this.staRunoff = new NStatusBarPanel();
    this.staRouting = new NStatusBarPanel();
    this.staGW = new NStatusBarPanel();
    this.pnlBottomSpacer = new Panel();
    this.pnlMain = new ContentHost();
    this.pnlLeft = new ContentHost();
    this.pnlTop = new Panel();
    this.splitOuter = new GripperSplitContainer();
    this.splitInner = new GripperSplitContainer();
    this.pnlRight = new ContentHost();
    ((ISupportInitialize)this.staAutoLength).BeginInit();
    ((ISupportInitialize)this.staOffset).BeginInit();
    ((ISupportInitialize)this.staSWMMVersion).BeginInit();
    ((ISupportInitialize)this.staProgress).BeginInit();
    ((ISupportInitialize)this.staRunStatus).BeginInit();
    ((ISupportInitialize)this.staRadarProgress).BeginInit();
    ((ISupportInitialize)this.staRadarWait).BeginInit();
    ((ISupportInitialize)this.staRealtime).BeginInit();
    ((ISupportInitialize)this.staRunoff).BeginInit();
    ((ISupportInitialize)this.staRouting).BeginInit();
    ((ISupportInitialize)this.staGW).BeginInit();
    ((ISupportInitialize)this.splitOuter).BeginInit();
    this.splitOuter.Panel1.SuspendLayout();
    this.splitOuter.Panel2.SuspendLayout();
    this.splitOuter.SuspendLayout();
    ((ISupportInitialize)this.splitInner).BeginInit();
    this.splitInner.Panel1.SuspendLayout();
    this.splitInner.Panel2.SuspendLayout();
    this.splitInner.SuspendLayout();
    this.SuspendLayout();
    // 
    // statusBar
    // 
    this.statusBar.Location = new Point(0, 571);
    this.statusBar.Name = "statusBar";
    this.statusBar.Panels.AddRange(new NStatusBarPanel[] {
      this.staAutoLength,
      this.staOffset,
      this.staSWMMVersion,
      this.staProgress,
      this.staRunStatus,
      this.staRadarProgress,
      this.staRadarWait,
      this.staRealtime,
      this.staRunoff,
      this.staRouting,
      this.staGW});
    this.statusBar.ShowPanels = true;
    this.statusBar.Size = new Size(1385, 22);
    this.statusBar.TabIndex = 6;
    // 
    // staAutoLength
    // 
    this.staAutoLength.BorderStyle = (Nevron.UI.BorderStyle3D)9;
    this.staAutoLength.Name = "staAutoLength";
    // 
    // staOffset
    // 
    this.staOffset.BorderStyle = (Nevron.UI.BorderStyle3D)9;
    this.staOffset.Name = "staOffset";
    // 
    // staSWMMVersion
    // 
    this.staSWMMVersion.BorderStyle = (Nevron.UI.BorderStyle3D)9;
    this.staSWMMVersion.Name = "staSWMMVersion";
    // 
    // staProgress
    // 
    this.staProgress.Name = "staProgress";
    // 
    // staRunStatus
    // 
    this.staRunStatus.Name = "staRunStatus";
    // 
    // staRadarProgress
    // 
    this.staRadarProgress.Name = "staRadarProgress";
    // 
    // staRadarWait
    // 
    this.staRadarWait.Name = "staRadarWait";
    // 
    // staRealtime
    // 
    this.staRealtime.Name = "staRealtime";
    // 
    // staRunoff
    // 
    this.staRunoff.Name = "staRunoff";
    // 
    // staRouting
    // 
    this.staRouting.Name = "staRouting";
    // 
    // staGW
    // 
    this.staGW.Name = "staGW";
    // 
    // pnlBottomSpacer
    // 
    this.pnlBottomSpacer.Dock = DockStyle.Bottom;
    this.pnlBottomSpacer.Location = new Point(0, 570);
    this.pnlBottomSpacer.Name = "pnlBottomSpacer";
    this.pnlBottomSpacer.Size = new Size(1385, 1);
    this.pnlBottomSpacer.TabIndex = 16;
    // 
    // pnlMain
    // 
    this.pnlMain.Dock = DockStyle.Fill;
    this.pnlMain.Location = new Point(0, 0);
    this.pnlMain.Name = "pnlMain";
    this.pnlMain.Size = new Size(355, 544);
    this.pnlMain.TabIndex = 13;
    this.pnlMain.UseCustomScrollBars = true;
    // 
    // pnlLeft
    // 
    this.pnlLeft.Dock = DockStyle.Fill;
    this.pnlLeft.Location = new Point(0, 0);
    this.pnlLeft.Name = "pnlLeft";
    this.pnlLeft.Size = new Size(305, 544);
    this.pnlLeft.TabIndex = 9;
    this.pnlLeft.UseCustomScrollBars = true;
    // 
    // pnlTop
    // 
    this.pnlTop.Dock = DockStyle.Top;
    this.pnlTop.Location = new Point(0, 0);
    this.pnlTop.Name = "pnlTop";
    this.pnlTop.Size = new Size(1385, 26);
    this.pnlTop.TabIndex = 0;
    // 
    // splitOuter
    // 
    this.splitOuter.Dock = DockStyle.Fill;
    this.splitOuter.FixedPanel = FixedPanel.Panel1;
    this.splitOuter.SetGripperStyle((Nevron.UI.GripperStyle)1);
    this.splitOuter.Location = new Point(0, 26);
    this.splitOuter.Name = "splitOuter";
    this.splitOuter.Panel1.Controls.Add(this.pnlLeft);
    this.splitOuter.Panel2.Controls.Add(this.splitInner);
    this.splitOuter.Size = new Size(1385, 544);
    this.splitOuter.SplitterDistance = 305;
    this.splitOuter.SplitterWidth = 5;
    this.splitOuter.TabIndex = 0;
    // 
    // splitInner
    // 
    this.splitInner.Dock = DockStyle.Fill;
    this.splitInner.FixedPanel = FixedPanel.Panel2;
    this.splitInner.SetGripperStyle((Nevron.UI.GripperStyle)1);
    this.splitInner.Location = new Point(0, 0);
    this.splitInner.Name = "splitInner";
    this.splitInner.Panel1.Controls.Add(this.pnlMain);
    this.splitInner.Panel2.Controls.Add(this.pnlRight);
    this.splitInner.Size = new Size(1075, 544);
    this.splitInner.SplitterDistance = 355;
    this.splitInner.SplitterWidth = 5;
    this.splitInner.TabIndex = 0;
    // 
    // pnlRight
    // 
    this.pnlRight.Dock = DockStyle.Fill;
    this.pnlRight.Location = new Point(0, 0);
    this.pnlRight.Name = "pnlRight";
    this.pnlRight.Size = new Size(715, 544);
    this.pnlRight.TabIndex = 10;
    this.pnlRight.UseCustomScrollBars = true;
    // 
    // FormMain
    // 
    this.AutoScaleMode = AutoScaleMode.None;
    this.ClientSize = new Size(1385, 593);
    this.Controls.Add(this.splitOuter);
    this.Controls.Add(this.pnlTop);
    this.Controls.Add(this.pnlBottomSpacer);
    this.Controls.Add(this.statusBar);
    this.IsMdiContainer = true;
    this.KeyPreview = true;
    this.Name = "FormMain";
    this.StartPosition = FormStartPosition.CenterScreen;
    this.Text = "PCSWMM.NET";
    this.FormClosing += new FormClosingEventHandler(this.FormMain_FormClosing);
    this.Shown += new EventHandler(this.FormMain_Shown);
    this.Resize += new EventHandler(this.FormMain_Resize);
    ((ISupportInitialize)this.staAutoLength).EndInit();
    ((ISupportInitialize)this.staOffset).EndInit();
    ((ISupportInitialize)this.staSWMMVersion).EndInit();
    ((ISupportInitialize)this.staProgress).EndInit();
    ((ISupportInitialize)this.staRunStatus).EndInit();
    ((ISupportInitialize)this.staRadarProgress).EndInit();
    ((ISupportInitialize)this.staRadarWait).EndInit();
    ((ISupportInitialize)this.staRealtime).EndInit();
    ((ISupportInitialize)this.staRunoff).EndInit();
    ((ISupportInitialize)this.staRouting).EndInit();
    ((ISupportInitialize)this.staGW).EndInit();
    this.splitOuter.Panel1.ResumeLayout(false);
    this.splitOuter.Panel2.ResumeLayout(false);
    ((ISupportInitialize)this.splitOuter).EndInit();
    this.splitOuter.ResumeLayout(false);
    this.splitInner.Panel1.ResumeLayout(false);
    this.splitInner.Panel2.ResumeLayout(false);
    ((ISupportInitialize)this.splitInner).EndInit();
    this.splitInner.ResumeLayout(false);
    this.ResumeLayout(false);
  }

  /// <summary>
  /// Does nothing if registration was already checked, and continues only when the dialog returns
  /// button 0. The online call runs on a worker thread, and the await resumes on the UI thread to
  /// show results. On success it shows a notification and, if the URI has the code parameter,
  /// removes it and navigates the control. For error code -999 it opens the activation URL with a
  /// deactivate flag in the browser instead.
  /// </summary>
  private async void DeactivateLicense(Uri uri, Control control)
  {
    if (FormMain.IsRegistrationChecked)
    {
      return;
    }
    TaskDialog dialog = new TaskDialog(this);
    string title = Localizer2.GetLocalizedString("244");
    string text = Localizer2.GetLocalizedString("10581");
    dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.lock48, title, text);
    dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(Localizer2.GetLocalizedString("8749"), title.ToLower()));
    LicenseInfo license = LicenseManager.GetInstance().LoadLicense();
    text = string.Format("{0} ({1})", license.GetUserName(), license.GetLicenseNumber());
    dialog.ConfigureDialogWithDetails(title, Localizer2.GetLocalizedString("10582"), text, (TaskDialogButtons)2, 1);
    if (dialog.ShowDialog() != 0)
    {
      return;
    }

    SoftwareActivator activator = new SoftwareActivator();
    await Task.Run(() => { activator.ActivateOnline(false, true); });

    if (activator.IsDeactivated)
    {
      string message = string.Format("<br>{0}</br><br/><br>{1} ({2})</br>", Localizer2.GetLocalizedString("10583"), license.GetUserName(), license.GetLicenseNumber());
      NotifyPopup popup = new NotifyPopup();
      popup.ShowNotification(title, message, AppContext.MainForm.Font, PCSWMM.Properties.Resources.lock48);
      popup.Content.ImageSize = new Nevron.GraphicsCore.NSize(48, 48);
      popup.PreferredBounds = new Rectangle(new Point(0, 0), AppHelpers.ScaleDimensions(260, 130));
      popup.Show();
      text = uri.AbsoluteUri;
      string codeParameter = "pcswmmcode=11";
      if (text != null && text.Contains(codeParameter))
      {
        text = text.Replace(codeParameter, string.Empty);
        Help.NavigateControl(control, text);
      }
    }
    else if (activator.ErrorCode == -999)
    {
      activator.BuildActivationUrl();
      Process.Start(activator.ActivationUrl + "&deactivate=True");
    }
  }

  /// <summary>
  /// The extent is always recalculated when MustSave reports true. Otherwise it is recalculated
  /// only when both XMin and YMin are zero: a minimum of (0, 0) is recalculated, while (0, 5) is
  /// kept.
  /// </summary>
  private static void RecalcEmptyExtent(ref LayerHolder holder)
  {
    if (holder.Layer.MustSave())
    {
      holder.Layer.RecalcExtent();
      return;
    }
    if (holder.Layer.Extent.XMin == 0d && holder.Layer.Extent.YMin == 0d)
    {
      holder.Layer.RecalcExtent();
    }
  }

  /// <summary>
  /// Calls SelectShapesInExtent with the shared extent for each active vector sublayer; sublayers
  /// that are inactive or not vector layers are skipped.
  /// </summary>
  private void ExtendLayerExtents(TGIS_LayerCompoundVector compoundLayer, ref CompoundExtentArgs args)
  {
    for (int i = 0; i < compoundLayer.SubLayers.Count; i++)
    {
      TGIS_LayerVector subLayer = compoundLayer.SubLayers.get_Items(i) as TGIS_LayerVector;
      if (subLayer != null && subLayer.Active)
      {
        this.SelectShapesInExtent(subLayer, args.tgis_Extent_0);
      }
    }
  }

  /// <summary>
  /// Returns the first layer coordinate system whose EPSG differs from the viewer's and is not
  /// unknown. When the viewer has no system, viewerEpsg stays 0, so any layer with a nonzero EPSG
  /// qualifies.
  /// </summary>
  private bool TryGetCommonCoordinateSystem(out TGIS_CSCoordinateSystem coordinateSystem)
  {
    int viewerEpsg = 0;
    if (this.tgis_ViewerWnd_0.CS != null)
    {
      viewerEpsg = this.tgis_ViewerWnd_0.CS.EPSG;
    }
    for (int i = 0; i < this.tgis_ViewerWnd_0.Items.Count; i++)
    {
      TGIS_Layer layer = this.tgis_ViewerWnd_0.Items.get_Items(i) as TGIS_Layer;
      if (layer != null && layer.CS != null && layer.CS.EPSG != viewerEpsg && !(layer.CS is TGIS_CSUnknownCoordinateSystem))
      {
        coordinateSystem = layer.CS;
        return true;
      }
    }
    coordinateSystem = null;
    return false;
  }

  private void RefreshStatusBar()
  {
    this.statusBar.Refresh();
  }

  /// <summary>
  /// Any exception thrown by Close is swallowed.
  /// </summary>
  private void CloseSafely()
  {
    try
    {
      this.Close();
    }
    catch
    {
    }
  }
}
