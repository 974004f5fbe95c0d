/*
 * Builds the tools menus, adds layers to map viewers, zooms to shapes, decides when to restart for
 * scheduled runs, fills the backstage gallery, reapplies attribute expressions, and positions this
 * form beside an external run window. SetToolsBrowserVisible stores the browser flag and then
 * calls RefreshToolsCommand. When the browser is hidden, the dropdown is refilled on every opening
 * and filtered by the active engine. A layer goes from AddLayerToViewer through
 * AddLayerWithRefresh and AddLayerMarshalled to AddLayerInternal, which calls ConfigureLayer.
 * LaunchSwmmWorkbook starts the runner with this window's handle, later calls send packets to
 * MessageTargetHandle, and ResetRunWindow clears that handle and restores the saved window state
 * and bounds.
 */
using Nevron.GraphicsCore;
using Nevron.IO;
using Nevron.Presentation;
using Nevron.UI;
using Nevron.UI.WinForm.Application;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using Nevron.UI.WinForm.FloatingBehaviors;
using PCSWMM.Enums;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

using PCSWMM;
using LyrProp = PCSWMM.LyrProp;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	/// <summary>
	/// Probes the framework by calling HtmlEncode. If that throws, it offers a two-button task
	/// dialog (button ids 1 and 2, default 1) and returns false. If the dialog itself fails, it
	/// shows a plain message box instead. It returns true only when the probe succeeds.
	/// </summary>
	public static bool EnsureDotNetFramework()
	{
		try
		{
			HttpUtility.HtmlEncode("Hello world!");
		}
		catch (Exception)
		{
			try
			{
				TaskDialog dialog = new TaskDialog(null);
				dialog.AddButtonWithDetail(1, Resources.download48, Localizer2.GetLocalizedString("842"), Localizer2.GetLocalizedString("843"));
				dialog.AddButtonWithDetail(2, Resources.cancel48, Localizer2.GetLocalizedString("844"), Localizer2.GetLocalizedString("845"));
				dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("846"), Localizer2.GetLocalizedString("847"), null, TaskDialogButtons.None, 1);
				// Only button id 1 starts the background download; any other result just falls
				// through to return false.
				if (dialog.ShowDialog() == 1)
				{
					AppHelpers.OpenFileInBackground("http://www.vendor.example/files/dotNetFx40_Full_setup.exe");
				}
			}
			catch
			{
				FormMessage.ShowTextWithIcon("This version PCSWMM requires Windows .NET Framework 4.", MessageBoxIcon.Hand);
			}
			return false;
		}
		return true;
	}

	internal bool IsNavigatorChecked()
	{
		return MapPanel.ncommand_21.Checked;
	}

	private void OnSettingsClicked(object sender, CommandEventArgs e)
	{
		SetToolsBrowserVisible(on: true, focus: true, inGraph: false);
	}

	internal void SetToolsBrowserVisible(bool on, bool focus, bool inGraph)
	{
		// The flag is set and stored under "General" in the registry before the rebuild, because
		// BuildToolsMenu branches on IsToolsBrowserShown.
		IsToolsBrowserShown = on;
		AppHelpers.WriteRegistryObject(null, "General", "Show Tools Browser", IsToolsBrowserShown);
		RefreshToolsCommand();
		if (!on || !focus)
		{
			return;
		}
		// The popup is shown only when turning the browser on with focus; inGraph picks the graph
		// panel over the map's ncommand_35.
		if (inGraph)
		{
			Graph.ShowToolsPopup();
		}
		else
		{
			MapPanel.ShowTimeSeriesPopup(MapPanel.ncommand_35);
		}
	}

	internal void RefreshToolsCommand()
	{
		BuildToolsMenu(MapPanel.ncommand_35);
		Graph.BuildToolsMenu();
	}

	private void BuildToolsMenu(NCommand command)
	{
		// Leaves the command untouched if either the command or MapPanel.ncommand_16 is null.
		if (command == null || MapPanel.ncommand_16 == null)
		{
			return;
		}
		command.Commands.Clear();
		command.Properties.ShowArrowStyle = ShowArrowStyle.Auto;
		command.Properties.MenuOptions.Font = Font;
		// With the browser shown, the menu stays empty, uses ClickDelay and has no popup handler;
		// the section commands are not rebuilt in that case.
		if (IsToolsBrowserShown)
		{
			command.Properties.DropDownBehavior = DropDownBehavior.ClickDelay;
			command.Popup -= OnToolsMenuPopup;
			return;
		}
		command.Properties.DropDownBehavior = DropDownBehavior.Immediate;
		command.Popup += OnToolsMenuPopup;
		// ToolCommands is reused across rebuilds, so it is cleared instead of being replaced once
		// it exists.
		if (ToolCommands == null)
		{
			ToolCommands = new List<NCommand>();
		}
		else
		{
			ToolCommands.Clear();
		}
		// Each section becomes one command routed to OnToolCommandClicked. None are added to the
		// menu here, because OnToolsMenuPopup adds them on each opening.
		List<ToolSection> sections = toolsBrowser.BuildSections(false);
		for (int i = 0; i < sections.Count; i++)
		{
			NCommand item = sections[i].BuildCommand(OnToolCommandClicked);
			ToolCommands.Add(item);
		}
		NCommand nCommand = new NCommand();
		nCommand.Properties.Text = Localizer2.GetLocalizedString("799");
		nCommand.Properties.BeginGroup = true;
		// Title-casing is applied only when the interface language is English.
		if (Localizer2.GetLanguage() == Localizer2.Languages.English)
		{
			nCommand.Properties.Text = AppHelpers.TitleCaseWords(nCommand.Properties.Text);
		}
		nCommand.Click += OnSettingsClicked;
		ShowBrowserCommand = nCommand;
		ToolsBrowserMenuCommand = new NCommand();
		ToolsBrowserMenuCommand.Properties.ShowArrowStyle = ShowArrowStyle.Always;
		ToolsBrowserMenuCommand.Properties.Text = Localizer2.GetLocalizedString("10248");
		ToolsBrowserCommand = toolsBrowser.scriptSection.BuildCommand(OnToolCommandClicked);
	}

	/// <summary>
	/// Refills the dropdown on every opening. The script commands come first, but only for the
	/// Option1 filter. Next come sections whose kind is Option0 (shown for every engine) or equal
	/// to the filter, then the scripts submenu, and the settings entry last. Example: under SWMM
	/// the filter is Option2, so Option0 and Option2 sections appear, while Option1 sections and
	/// ToolsBrowserCommand are left out.
	/// </summary>
	private void OnToolsMenuPopup(object sender, CommandEventArgs e)
	{
		if (ToolCommands == null || ToolsBrowserMenuCommand == null)
		{
			return;
		}
		if (sender is NCommand nCommand)
		{
			DirectionKind filter = GetToolsFilter();
			nCommand.Commands.Clear();
			if (filter == DirectionKind.Option1 && ToolsBrowserCommand != null)
			{
				nCommand.Commands.Add(ToolsBrowserCommand);
			}
			for (int i = 0; i < ToolCommands.Count; i++)
			{
				if (ToolCommands[i].Properties.Tag is ToolSection section && (section.GetKind() == DirectionKind.Option0 || section.GetKind() == filter))
				{
					nCommand.Commands.Add(ToolCommands[i]);
				}
			}
			nCommand.Commands.Add(ToolsBrowserMenuCommand);
			nCommand.Commands.Add(ShowBrowserCommand);
			// Script entries are loaded asynchronously into the submenu after it has been added to
			// the dropdown.
			toolsBrowser.LoadScriptCommandsAsync(ToolsBrowserMenuCommand);
		}
	}

	/// <summary>
	/// SWMM is tested first, so it wins if both checks were true. With neither engine the filter is
	/// Option0, and only Option0 sections are shown.
	/// </summary>
	private DirectionKind GetToolsFilter()
	{
		if (IsSwmmEngine())
		{
			return DirectionKind.Option2;
		}
		if (IsEpanetEngine())
		{
			return DirectionKind.Option1;
		}
		return DirectionKind.Option0;
	}

	private void OnToolCommandClicked(object sender, CommandEventArgs e)
	{
		// The explicit cast throws if sender is not an NCommand.
		NCommand nCommand = (NCommand)sender;
		if (nCommand != null && nCommand.Properties.Tag != null)
		{
			object tag = nCommand.Properties.Tag;
			// Only tags holding a TToolsType run a tool; commands tagged with a ToolSection also
			// arrive here and are ignored.
			if (tag is PCSWMM.Enums.TToolsType toolsType)
			{
				RunTool(toolsType);
			}
		}
	}

	/// <summary>
	/// Remembers whether the viewer was empty before adding, so only the first layer triggers
	/// ZoomToLayer. The layer list is refreshed once here rather than inside AddLayerInternal.
	/// </summary>
	public void AddLayerToViewer(TGIS_Layer layer)
	{
		bool isEmpty = tgis_ViewerWnd_0.IsEmpty;
		AddLayerWithRefresh(layer, false);
		SaveAll();
		RefreshViewer();
		if (isEmpty)
		{
			ZoomToLayer(layer);
		}
		layerCtrl.gclass283_0.RefreshGallery();
	}

	public void AddLayerWithRefresh(TGIS_Layer layer, bool refreshLayerList)
	{
		AddLayerMarshalled(tgis_ViewerWnd_0, layer, refreshLayerList);
	}

	/// <summary>
	/// Invoke is synchronous, so an off-thread caller resumes only after the layer is in the
	/// viewer. AddLayerToViewer relies on this before it saves and zooms.
	/// </summary>
	public void AddLayerMarshalled(IGIS_Viewer viewer, TGIS_Layer layer, bool refreshLayerList)
	{
		if (InvokeRequired)
		{
			Invoke(new Action<IGIS_Viewer, TGIS_Layer, bool>(AddLayerInternal), viewer, layer, refreshLayerList);
		}
		else
		{
			AddLayerInternal(viewer, layer, refreshLayerList);
		}
	}

	private void AddLayerInternal(IGIS_Viewer viewer, TGIS_Layer layer, bool refreshLayerList)
	{
		try
		{
			if (layer == null || viewer == null)
			{
				return;
			}
			// The coordinate system is captured before Add, so a change caused by adding the layer
			// can be detected further down.
			TGIS_CSCoordinateSystem previousCS = viewer.CS;
			viewer.Add(layer);
			// The layer is looked up again by name in the viewer, and everything after this works
			// on the instance registered there; if the lookup fails, the method stops.
			layer = VectorLayerExtensions.FindLayerByName(viewer, layer.Name);
			if (layer == null)
			{
				return;
			}
			// Layers with no coordinate system, or an unknown one, adopt the viewer's.
			if (layer.CS == null || layer.CS is TGIS_CSUnknownCoordinateSystem)
			{
				layer.CS = viewer.CS;
			}
			ConfigureLayer(layer);
			// A WFS layer with exactly one sublayer takes that sublayer's caption.
			if (layer is TGIS_LayerWFS wfsLayer && wfsLayer.SubLayers.Count == 1 && wfsLayer.SubLayers[0] is TGIS_Layer subLayer)
			{
				wfsLayer.Caption = subLayer.Caption;
			}
			// Gallery refresh, status update and data attachment happen only for the main viewer;
			// other viewers get only the add and the configuration.
			if (viewer == tgis_ViewerWnd_0)
			{
				if (refreshLayerList)
				{
					layerCtrl.gclass283_0.RefreshGallery();
				}
				if (previousCS != null && !previousCS.IsSame(viewer.CS))
				{
					UpdateCsStatus();
				}
				if (layer is TGIS_LayerVector vectorLayer)
				{
					AttachLayerData(vectorLayer);
				}
			}
		}
		catch
		{
			throw;
		}
	}

	/// <summary>
	/// Project layers get the R-tree turned off and a degenerate extent expanded. Other vector
	/// layers get a LayerFieldConfig built when they have a file path, which is not kept.
	/// Multipatch layers then get the R-tree turned off, and all others get the extent expansion.
	/// Non-vector layers are left as they are.
	/// </summary>
	private void ConfigureLayer(TGIS_Layer layer)
	{
		if (layer is PcswmmVectorLayer projectLayer)
		{
			projectLayer.UseRTree = false;
			VectorLayerExtensions.ExpandDegenerateExtent(projectLayer);
		}
		else
		{
			if (!(layer is TGIS_LayerVector vectorLayer))
			{
				return;
			}
			if (!string.IsNullOrEmpty(layer.Path))
			{
				new LayerFieldConfig(vectorLayer);
			}
			if (vectorLayer.DefaultShapeType == TGIS_ShapeType.MultiPatch)
			{
				vectorLayer.UseRTree = false;
			}
			else
			{
				VectorLayerExtensions.ExpandDegenerateExtent(vectorLayer);
			}
		}
	}

	/// <summary>
	/// Checks ncommand_25, then 23, then 24, and returns the text of the first checked one, falling
	/// back to a localized string.
	/// </summary>
	public string GetCheckedCommandText()
	{
		NCommand nCommand = MapPanel.ncommand_25;
		string result;
		if (nCommand.Checked)
		{
			result = nCommand.Properties.Text;
		}
		else if (MapPanel.ncommand_23.Checked)
		{
			result = MapPanel.ncommand_23.Properties.Text;
		}
		else if (MapPanel.ncommand_24.Checked)
		{
			result = MapPanel.ncommand_24.Properties.Text;
		}
		else
		{
			result = Localizer2.GetLocalizedString("841");
		}
		return result;
	}

	/// <summary>
	/// Selects the first graph file whose path matches ArmFilePath, ignoring case and surrounding
	/// whitespace; nothing is selected when no path matches.
	/// </summary>
	internal void SelectProjectFileInGraph()
	{
		if (gclass1_0 == null || GetContext() == null)
		{
			return;
		}
		for (int i = 0; i < GetContext().list_0.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass1_0.ArmFilePath, GetContext().list_0[i].FilePath))
			{
				Graph.SelectFileAt(i);
				return;
			}
		}
	}

	internal void ZoomToShape(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		ShowLayerPanel();
		// The shape's own extent is used when its layer shares the viewer's coordinate system;
		// otherwise its projected extent is used.
		TGIS_Extent extent = shape.Layer.CS.Equals(tgis_ViewerWnd_0.CS) ? shape.Extent : shape.ProjectedExtent;
		// The view moves only when the shape is not already fully visible; the shape flashes in
		// either case.
		if (!TGIS_Utils.GisContainExtent(tgis_ViewerWnd_0.VisibleExtent, extent))
		{
			ExpandExtentToNodes(shape, ref extent);
			RestoreExtent(false, AddQuarterExtentPadding(extent));
		}
		shape.Flash();
		tgis_ViewerWnd_0.Refresh();
	}

	/// <summary>
	/// Acts only on a zero-area extent (XMin equal to XMax and YMin equal to YMax) of a shape whose
	/// layer type is enabled. It finds the node named by the shape and unions in the extent of each
	/// link shape it can locate. Example: a node at (10,20) with a link spanning (0,20) to (10,30)
	/// yields (0,20) to (10,30).
	/// </summary>
	private void ExpandExtentToNodes(TGIS_Shape shape, ref TGIS_Extent extent)
	{
		if (extent.XMin != extent.XMax || extent.YMax != extent.YMin || shape == null || !IsLayerTypeEnabled(GetLayerNameIndex(shape.Layer.Name)))
		{
			return;
		}
		TBaseNode node = GetActiveProject()?.FindNodeInAnyList(ShapeExtensions.GetName(shape));
		if (node == null)
		{
			return;
		}
		for (int i = 0; i < node.Links.Count; i++)
		{
			shape = gclass27_0.FindShapeInLinkLayers(node.Links[i].ID);
			if (shape != null)
			{
				shape = shape.MakeEditable();
				TGIS_Extent linkExtent = shape.Layer.CS.IsSame(tgis_ViewerWnd_0.CS) ? shape.Extent : shape.ProjectedExtent;
				extent = TGIS_Utils.GisMaxExtent(extent, linkExtent);
			}
		}
	}

	/// <summary>
	/// Restarts the program with a resume argument when a scheduled run is due. The project's
	/// schedule takes precedence, and the download settings in radarDataManager are the fallback.
	/// Returns true only when the new process started. In that case this form has already been
	/// saved and closed.
	/// </summary>
	internal bool TryRestartForResume()
	{
		try
		{
			bool shouldRestart = false;
			string dayName = "";
			DateTime scheduledTime = default(DateTime);
			ProcessStartInfo processStartInfo = new ProcessStartInfo(Application.ExecutablePath);
			// Both engine branches need the realtime run manager; the relaunch then reopens the
			// input file with -resume.
			if (gclass1_0 != null && ((IsSwmmEngine() && GetRealtimeRunManager() != null) || (IsEpanetEngine() && GetRealtimeRunManager() != null)))
			{
				shouldRestart = GetRealtimeRunManager().bool_5 && GetRealtimeRunManager().bool_0;
				dayName = GetRealtimeRunManager().string_31;
				scheduledTime = GetRealtimeRunManager().dateTime_2;
				processStartInfo.Arguments = $"\"{gclass1_0.InputFilePath}\" -resume";
			}
			else
			{
				// Without a run manager, only a radar manager that has a shape file can trigger a
				// restart, and it resumes with -resumeDownload.
				if (radarDataManager == null || !radarDataManager.HasShapeFile())
				{
					return false;
				}
				shouldRestart = radarDataManager.Restart;
				dayName = radarDataManager.LastFileName;
				scheduledTime = radarDataManager.LastRadarTime;
				processStartInfo.Arguments = $"\"{radarDataManager.OutputPath}\" -resumeDownload";
			}
			if (shouldRestart)
			{
				shouldRestart = false;
				DateTime now = DateTime.Now;
				// A day name that matches today makes the run due; a name that Enum.Parse rejects
				// makes every day due.
				try
				{
					DayOfWeek dayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayName);
					if (now.DayOfWeek == dayOfWeek)
					{
						shouldRestart = true;
					}
				}
				catch
				{
					shouldRestart = true;
				}
				// At least six hours must pass since LastCheckTime.
				if (shouldRestart && (now - LastCheckTime).TotalHours > 6.0)
				{
					// The restart moment is today's date at the scheduled hour and minute.
					// Example: schedule 14:00, now 14:30, last check yesterday 13:00; 14:00 is
					// past and later than the last check, so the restart happens.
					DateTime restartTime = new DateTime(now.Year, now.Month, now.Day, scheduledTime.Hour, scheduledTime.Minute, 0);
					if (now > restartTime && restartTime > LastCheckTime)
					{
						Process process = new Process();
						// The project is saved and this form closed before the new process starts.
						SaveProject();
						Close();
						processStartInfo.UseShellExecute = false;
						process.StartInfo = processStartInfo;
						return process.Start();
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Any failure is written to the console, and the method returns false.
			Console.Write(ex.ToString());
		}
		return false;
	}

	internal Rectangle GetMapPanelBounds()
	{
		// pnlMain.Location is converted through this form's PointToScreen, so the rectangle is in
		// screen coordinates when pnlMain sits directly on the form.
		Point point = PointToScreen(pnlMain.Location);
		return new Rectangle(point.X, point.Y, pnlMain.Width, pnlMain.Height);
	}

	/// <summary>
	/// Clears the gallery and adds entries in a fixed order. Without a loaded network, the entries
	/// that need one get a gray label, are disabled and show the error notice as a tooltip. The
	/// realtime entry (Option7) is always disabled.
	/// </summary>
	internal static void PopulateBackstageGallery(NGalleryPanel galleryPanel, string colorHex)
	{
		galleryPanel.Items.Clear();
		string grayHex = AppHelpers.ColorToHex(Nevron.UI.NColorHelper.ToGrayScale(NUIManager.Palette.ControlText));
		// The default text applies only without a loaded network; with one, it is replaced by the
		// 10473 string before the realtime tooltip uses it.
		string text = "<br/><br/>" + Localizer2.GetLocalizedString("718");
		if (IsNetworkLoaded)
		{
			Backstage.AddGalleryItem(galleryPanel, Resources.f_rainfall, Backstage.FormatGalleryLabel(Localizer2.GetLocalizedString("9620"), colorHex), CategoryKind.Option13);
			Backstage.AddGalleryItem(galleryPanel, Resources.f_house, Backstage.FormatGalleryLabel(Localizer2.GetLocalizedString("848"), colorHex), CategoryKind.Option4);
			text = Localizer2.GetLocalizedString("10473");
			Backstage.AddGalleryItem(galleryPanel, Resources.calendar16, Backstage.FormatGalleryLabel(text, colorHex), CategoryKind.Option14);
			if (ErosionLabels.loaded)
			{
				Backstage.AddGalleryItem(galleryPanel, Resources.f_erosion, Backstage.FormatGalleryLabel(ErosionLabels.GetFunctionName(), colorHex), CategoryKind.Option5);
			}
		}
		else
		{
			Backstage.AddGalleryItem(galleryPanel, Resources.f_house, Backstage.FormatGalleryLabel(Localizer2.GetLocalizedString("848"), grayHex), CategoryKind.Option4);
			// Index 0 is the house entry, because the items were cleared at the start.
			galleryPanel.Items[0].Label.Enabled = false;
			((NMouseInputElement)galleryPanel.Items[0].Label).TooltipText = BuildErrorNoticeHtml();
			Backstage.AddGalleryItem(galleryPanel, Resources.f_erosion, Backstage.FormatGalleryLabel(ErosionLabels.GetFunctionName(), grayHex), CategoryKind.Option5);
			int lastIndex = galleryPanel.Items.Count - 1;
			galleryPanel.Items[lastIndex].Label.Enabled = false;
			((NMouseInputElement)galleryPanel.Items[lastIndex].Label).TooltipText = BuildErrorNoticeHtml();
		}
		Backstage.AddGalleryItem(galleryPanel, Resources.f_2d, Backstage.FormatGalleryLabel(Localizer2.GetLocalizedString("849"), colorHex), CategoryKind.Option6);
		Backstage.AddGalleryItem(galleryPanel, Resources._16_realtime, Backstage.FormatGalleryLabel(Localizer2.GetLocalizedString("851"), grayHex), CategoryKind.Option7);
		int index = galleryPanel.Items.Count - 1;
		galleryPanel.Items[index].Label.Enabled = false;
		((NMouseInputElement)galleryPanel.Items[index].Label).TooltipText = Localizer2.GetLocalizedString("852") + text;
		if (IsNetworkLoaded)
		{
			Backstage.AddGalleryItem(galleryPanel, Resources.report16, Backstage.FormatGalleryLabel(Localizer2.GetLocalizedString("853"), colorHex), CategoryKind.Option8);
			return;
		}
		Backstage.AddGalleryItem(galleryPanel, Resources.report16, Backstage.FormatGalleryLabel(Localizer2.GetLocalizedString("853"), grayHex), CategoryKind.Option8);
		index = galleryPanel.Items.Count - 1;
		galleryPanel.Items[index].Label.Enabled = false;
		((NMouseInputElement)galleryPanel.Items[index].Label).TooltipText = BuildErrorNoticeHtml();
	}

	/// <summary>
	/// If the run manager's method_0 is true, it shows help instead. Otherwise it reuses an owned
	/// form of type T or creates one, shows it owned by this form or activates it, and restores it
	/// if minimized. Exceptions appear in an error dialog.
	/// </summary>
	internal void ShowFormOfType<T>() where T : Form, new()
	{
		try
		{
			if (GetRealtimeRunManager().method_0())
			{
				GetRealtimeRunManager().ShowHelp();
				return;
			}
			T val = GetOwnedForm<T>();
			if (val == null)
			{
				val = new T();
			}
			T form = val;
			if (!form.Visible)
			{
				form.Show(this);
			}
			else
			{
				form.Activate();
			}
			if (form.WindowState == FormWindowState.Minimized)
			{
				form.WindowState = FormWindowState.Normal;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// result always echoes view unchanged. The tab is activated only when a network is loaded and
	/// ProjectCtrl is not busy with a radar load.
	/// </summary>
	internal void OpenProjectView(string view, out string result)
	{
		result = view;
		try
		{
			if (GetRealtimeRunManager().method_0())
			{
				GetRealtimeRunManager().ShowHelp();
			}
			else if (IsNetworkLoaded)
			{
				if (!ProjectCtrl.IsBusyWithRadarLoad(true))
				{
					draggableTab6.Activate();
				}
			}
			else
			{
				ShowErrorNotice();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal NPopup CreatePopup(Control control)
	{
		NPopup nPopup = new ScreenFitPopup();
		// The popup gets an owner only when the control's top-level control is a Form; a null
		// control leaves it without one.
		control = control?.TopLevelControl;
		if (control is Form owner)
		{
			nPopup.Owner = owner;
		}
		return nPopup;
	}

	internal NPopup CreatePopupForCommand(Control control, MyPopup popup, NCommand command)
	{
		NPopup nPopup = CreatePopup(control);
		popup.SetPopup(nPopup);
		nPopup.PlacementTarget = command.TopLevelParent;
		// Placement is relative to the command's top-level parent, shifted right by the command's
		// X and up by 2 pixels; the size copies the hosted control.
		nPopup.PlacementInfo.Offset = new NPoint(command.VisualState.Bounds.X, -2);
		nPopup.HostedControl = popup;
		nPopup.Size = new NSize(popup.Size.Width, popup.Size.Height);
		return nPopup;
	}

	internal Dictionary<string, bool> GetFilterDictionary(ButtonStyle style)
	{
		Dictionary<string, bool> filter = null;
		if (style == ButtonStyle.const_0)
		{
			filter = gclass1_0.SelectedNames;
		}
		else if (style == ButtonStyle.const_2)
		{
			filter = GetFlagsByName();
		}
		else if (style == ButtonStyle.const_1)
		{
			filter = GetVisibilityByName();
		}
		// An unmatched style or a null source yields a new empty case-insensitive dictionary, so
		// callers never receive null.
		return filter ?? new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
	}

	internal string GetLayerDisplayName(TGIS_Layer layer)
	{
		if (layer == null)
		{
			return null;
		}
		// A compound layer is replaced by its active sublayer before naming.
		if (layer is TGIS_LayerCompoundVector compoundLayer && VectorLayerExtensions.FindActiveSubLayer(compoundLayer, out var subLayer))
		{
			layer = subLayer;
		}
		if (IsEpanetEngine())
		{
			int index = ModelConstants.GetObjectGroupIndex(layer.Name);
			// Under EPANET, an in-range group index maps to a label; otherwise the raw layer name
			// is returned.
			return (index >= 0 && index < ModelConstants.OutletLabelList().Length) ? ModelConstants.OutletLabelList()[index] : layer.Name;
		}
		if (IsSwmmEngine())
		{
			// Under SWMM, the subcatchment layer takes savedLayerName, and standard layers take
			// the toolbar label for their index.
			if (GetRunoffSettings().IsSubcatchmentLayer(layer))
			{
				return ArmLayerController.savedLayerName;
			}
			int index = GetStandardTypeIndex(layer.Name);
			if (index >= 0 && index < AppConstants.ToolbarLabels().Length)
			{
				return AppConstants.ToolbarLabels()[index];
			}
		}
		return layer.Name;
	}

	/// <summary>
	/// No bounds check is done; index must be valid for the current engine's list.
	/// </summary>
	internal string GetShortNameAt(int index)
	{
		if (IsEpanetEngine())
		{
			return ModelConstants.InletLabelList()[index];
		}
		return AppConstants.DisplayLabels()[index];
	}

	internal string GetLongNameAt(int index)
	{
		if (IsEpanetEngine())
		{
			return ModelConstants.OutletLabelList()[index];
		}
		return AppConstants.ToolbarLabels()[index];
	}

	internal void ReplaceFieldValues(TGIS_LayerVector layer, LyrProp.TField field, string expression)
	{
		if (layer == null || field == null)
		{
			return;
		}
		string previousExpression;
		// The previous text is kept so that a dialog closed without a change skips all the work
		// below.
		if (field.Expression != null)
		{
			previousExpression = field.Expression.Expression;
		}
		else
		{
			previousExpression = null;
		}
		List<LyrProp.TField> fields = LayerFieldConfig.GetCachedFields(layer);
		FormReplace formReplace = new FormReplace(AppContext.MainForm, true);
		formReplace.fieldList = fields;
		formReplace.selectedField = field;
		formReplace.initialAttribute = field.Name;
		formReplace.Expression = expression;
		if (layer != GetCurrentLayer())
		{
			formReplace.SelectLayerAttribute(layer.Name);
		}
		formReplace.ShowDialog();
		// The dialog is disposed explicitly, because a form shown with ShowDialog is not disposed
		// when it closes.
		formReplace.Dispose();
		if (field.Expression == null || field.Expression.Expression == previousExpression)
		{
			return;
		}
		ProjectFile.SaveLayerProperties(layer, true);
		ResetMessageBuffer();
		try
		{
			// The expression is parsed once and cached on the field: numeric fields use
			// AttributeNode and other types use FunctionParser. A parse error is reported and ends
			// the method, and the finally block still flushes the messages.
			if (field.class261_0 == null)
			{
				ExpressionParser parser = (field.FieldType != TGIS_FieldType.Float && field.FieldType != TGIS_FieldType.Number) ? new FunctionParser() : new AttributeNode(null);
				parser.ParseText(field.Expression.GetExpressionText());
				if (parser.HasError())
				{
					AppendMessage($"Invalid expression for attribute {field}.");
					AppendMessage(parser.ErrorMessage());
					return;
				}
				field.class261_0 = parser;
				field.class261_0.AssignField(field);
			}
			VectorLayerExtensions.GetOrCreateLayerWrapper(layer)?.ResetCache();
			List<bool> flags = new List<bool>();
			List<int> indices = new List<int>();
			FormReplace.CollectFieldFlags(layer, field.Name, flags, indices);
			List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
			// With UseSelection off, the results are computed for every shape ID in the layer, not
			// just the selection.
			WeightFunction.UseSelection = false;
			FormReplace.ApplyToLayer(FormReplace.BuildResults(indices, flags, layer, shapeIds, field.Name, field.class261_0, out var _), flags, indices, layer, field.Name, null);
			AddFieldExpression(layer, field.Name);
		}
		catch (Exception ex)
		{
			AppendMessage(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			FlushMessages("");
		}
	}

	internal void RefreshButtonPanel()
	{
		ButtonPanel.Start2();
	}

	public void ShowBackstageAt(string page)
	{
		if (InvokeRequired)
		{
			// BeginInvoke is asynchronous, so an off-thread caller does not wait for the backstage
			// to appear.
			BeginInvoke(new ShowBackstageDelegate(ShowBackstage), page);
		}
		else
		{
			ShowBackstage(page);
		}
	}

	private void ShowBackstage(string page)
	{
		// The view is brought to front and made visible before the topic is selected.
		BackstageView.BringToFront();
		BackstageView.Visible = true;
		BackstageView.ShowHelpTopic(page);
	}

	public void DockWindowToSide()
	{
		if (InvokeRequired)
		{
			BeginInvoke(new DockWindowDelegate(DockWindowToSideCore), null);
		}
		else
		{
			DockWindowToSideCore();
		}
	}

	/// <summary>
	/// Runs only while a run window handle exists, and does nothing on screens narrower than 1280.
	/// Widths above 1600 get 360, 1360 to 1600 get 320, and 1280 to 1359 get 240. Example: a
	/// 1920×1040 area gives a 360-wide run window and places this form at x=360 with size
	/// 1560×1040.
	/// </summary>
	private void DockWindowToSideCore()
	{
		if (!(MessageTargetHandle == IntPtr.Zero))
		{
			int sideWidth = 300;
			Rectangle workingArea = Screen.FromControl(this).WorkingArea;
			if (workingArea.Width < 1280)
			{
				return;
			}
			int height = workingArea.Height;
			if (workingArea.Width > 1600)
			{
				sideWidth = 360;
			}
			else if (workingArea.Width >= 1360)
			{
				sideWidth = 320;
			}
			else if (workingArea.Width >= 1280)
			{
				sideWidth = 240;
			}
			SetRunWindowSize(sideWidth, height);
			WindowState = FormWindowState.Normal;
			Location = new Point(sideWidth, 0);
			Size = new Size(workingArea.Width - sideWidth, workingArea.Height);
		}
	}

	internal void LaunchSwmmWorkbook(string arguments)
	{
		// When the runner is already connected, only the arguments are forwarded.
		if (MessageTargetHandle != IntPtr.Zero)
		{
			SendWorkbookArgs(arguments);
			return;
		}
		int sideWidth = 300;
		bool dockSide = true;
		Rectangle workingArea = Screen.FromControl(this).WorkingArea;
		int height = workingArea.Height;
		// Same width table as docking, except that widths below 1280 turn docking off; the 360 set
		// there is then not used for layout.
		if (workingArea.Width <= 1600 && workingArea.Width >= 1280)
		{
			if (workingArea.Width >= 1360)
			{
				sideWidth = 320;
			}
			else if (workingArea.Width >= 1280)
			{
				sideWidth = 240;
			}
		}
		else
		{
			if (workingArea.Width < 1280)
			{
				dockSide = false;
			}
			sideWidth = 360;
		}
		// The current state and bounds are saved so that ResetRunWindow can restore them later.
		SavedWindowState = WindowState;
		LastBounds = base.Bounds;
		FormRunSWMM5.StartRunner($" -workbook  \"{Handle}\" \"{sideWidth}\" \"{height}\" \"{dockSide}\" \"{arguments}\"", WorkbookPath);
		if (dockSide)
		{
			WindowState = FormWindowState.Normal;
			if (IsWindows10OrLater())
			{
				// On Windows 10 or later, the frame is widened by 7 pixels on each side and 7 in
				// height. Example: a 1440-wide area gives sideWidth 320, location (313,0) and
				// width 1134.
				Location = new Point(sideWidth - 7, 0);
				Size = new Size(workingArea.Width - sideWidth + 14, workingArea.Height + 7);
			}
			else
			{
				Location = new Point(sideWidth, 0);
				Size = new Size(workingArea.Width - sideWidth, workingArea.Height);
			}
		}
	}

	private void RestoreRunWindow()
	{
		if (MessageTargetHandle != IntPtr.Zero)
		{
			// Sends command 5 and then clears the handle and restores the window, so later calls
			// treat the runner as gone.
			IntPtr payload = FormRunSWMM5.AllocatePayload(FormRunSWMM5.CreateCommand(5));
			FormRunSWMM5.SendRawMessage(MessageTargetHandle, payload);
			ResetRunWindow();
		}
	}

	private void ResetRunWindow()
	{
		MessageTargetHandle = IntPtr.Zero;
		WindowState = SavedWindowState;
		// An empty LastBounds leaves the current bounds in place.
		if (!LastBounds.IsEmpty)
		{
			base.Bounds = LastBounds;
		}
	}

	private void SendWorkbookArgs(string arguments)
	{
		IntPtr message = ConvertStringToNative(arguments, out var buffer);
		FormRunSWMM5.SendRawMessage(MessageTargetHandle, message);
		// The native copy of the string is freed right after the send.
		Marshal.FreeHGlobal(buffer);
	}

	internal static IntPtr ConvertStringToNative(string text, out IntPtr buffer)
	{
		// ASCII encoding replaces non-ASCII characters with '?'. No terminator is added, so the
		// length travels separately to WrapInHeader. The caller owns the buffer and frees it with
		// FreeHGlobal.
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		buffer = Marshal.AllocHGlobal(bytes.Length);
		Marshal.Copy(bytes, 0, buffer, bytes.Length);
		return FormRunSWMM5.WrapInHeader(buffer, bytes.Length);
	}

	internal void SetRunWindowMaximized(bool maximized)
	{
		if (!(MessageTargetHandle == IntPtr.Zero))
		{
			FormRunSWMM5.ProgressPacket packet;
			// Command 2 requests maximize and command 3 the other state; nothing is sent without a
			// handle.
			if (maximized)
			{
				packet = FormRunSWMM5.CreateCommand(2);
			}
			else
			{
				packet = FormRunSWMM5.CreateCommand(3);
			}
			IntPtr payload = FormRunSWMM5.AllocatePayload(packet);
			FormRunSWMM5.SendRawMessage(MessageTargetHandle, payload);
		}
	}

	/// <summary>
	/// Command 4 carries the width and height in the ExitCode and Percent fields. There is no
	/// handle check here, so callers check first.
	/// </summary>
	private void SetRunWindowSize(int width, int height)
	{
		FormRunSWMM5.ProgressPacket packet = FormRunSWMM5.CreateCommand(4);
		packet.ExitCode = width;
		packet.Percent = height;
		IntPtr payload = FormRunSWMM5.AllocatePayload(packet);
		FormRunSWMM5.SendRawMessage(MessageTargetHandle, payload);
	}

	internal static bool IsWindows10OrLater()
	{
		// Any exception while reading the version counts as older than Windows 10.
		try
		{
			if (Environment.OSVersion.Version.Major >= 10)
			{
				return true;
			}
		}
		catch
		{
		}
		return false;
	}
}
