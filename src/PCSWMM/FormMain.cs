/*
 * Handles the main form's map zooming, startup settings, colour theming, layer-command enabling,
 * project opening and activation, and bulk recalculation of conduit slopes and subcatchment flow
 * lengths. Most settings live in the registry "General" section; LoadSettings reads them once and
 * other methods write individual values back as they change. IsBusy is shared state: opening
 * routines set it while they work, and ZoomOnMouseWheel ignores input while it is set. Opening a
 * project goes from OpenProject or OpenRecentFile, through package extraction (UnpackageIfNeeded)
 * and closing the current project, into loading. UpdateLayerControls then re-evaluates command
 * availability from the resulting layer state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

using PCSWMM;
using LyrProp = PCSWMM.LyrProp;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	/// <summary>
	/// Does nothing while busy, while the middle button is held, when the pointer is outside the
	/// viewer, when the viewer is empty or the POI panel is showing, or when MapPanel.method_23
	/// returns true. Exceptions are only written to the console, so a failed zoom never interrupts
	/// the user.
	/// </summary>
	internal void ZoomOnMouseWheel(MouseEventArgs mouseEventArgs)
	{
		try
		{
			if (IsBusy)
			{
				return;
			}
			if (Control.MouseButtons == MouseButtons.Middle)
			{
				return;
			}
			Point point = mouseEventArgs.Location;
			if (!((Control)GisViewer).ClientRectangle.Contains(point))
			{
				return;
			}
			double zoomFactor;
			if (GisViewer.IsEmpty || PoiPanel.Visible)
			{
				return;
			}
			if (MapPanel.method_23())
			{
				return;
			}
			IsReady = true;
			// The extent before the zoom is kept as the history's first entry when the zoom
			// completes (ZoomChangeEvent).
			savedExtent = GisViewer.VisibleExtent;
			zoomFactor = mouseWheelSpeed;
			if (mouseEventArgs.Delta > 0)
			{
				// Maps the 1–100 wheel speed from LoadSettings linearly onto a factor. Wheel
				// forward gives 1.01 at speed 1 and 2.0 at speed 100, with speed 50 giving
				// 49*0.01+1.01 = 1.5. Wheel back gives 0.99 at speed 1 and 0.5 at speed 100, with
				// speed 50 giving 50*0.49/99+0.5 ≈ 0.7475.
				zoomFactor = (zoomFactor - 1.0) * 0.99 / 99.0 + 1.01;
			}
			else
			{
				zoomFactor = (100.0 - zoomFactor) * 0.49 / 99.0 + 0.5;
			}
			// The zoom is centred on the mouse position, so the point under the cursor stays in
			// place.
			GisViewer.ZoomBy(zoomFactor, point.X, point.Y);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Each value falls back to a hard-coded default when its registry entry is absent. Any
	/// exception in the whole read is shown as an error dialog, and the values read before the
	/// failure are kept.
	/// </summary>
	private void LoadSettings()
	{
		try
		{
			useTabDelimited = AppHelpers.ReadRegistryBool(null, "General", "TabDelimited", false);
			checkDefaultEnabled = AppHelpers.ReadRegistryBool(null, "General", CheckDefault, true);
			AutoSaveMinutes = AppHelpers.ReadRegistryInt(null, "General", "AutoSave", 0);
			string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			string folder;
			// An empty or missing folder falls back to the user's Documents folder and is written
			// back, so later reads find a value.
			if (string.IsNullOrEmpty(folder = AppHelpers.ReadRegistryString(null, "General", "New Project Folder", null)))
			{
				folder = documentsFolder;
				AppHelpers.WriteRegistryString(null, "General", "New Project Folder", folder);
			}
			newProjectFolder = folder;
			if (string.IsNullOrEmpty(folder = AppHelpers.ReadRegistryString(null, "General", "Open Project Folder", null)))
			{
				folder = documentsFolder;
				AppHelpers.WriteRegistryString(null, "General", "Open Project Folder", folder);
			}
			// The open-project folder is kept in StatusText2, which the open routines later update
			// with the folder of each opened project.
			StatusText2 = folder;
			downstreamPathwayOnlyEnabled = AppHelpers.ReadRegistryBool(null, "General", DownstreamPathwayOnly, false);
			avoidOutletsEnabled = AppHelpers.ReadRegistryBool(null, "General", AvoidOutletsOption, false);
			drawOutletLine = AppHelpers.ReadRegistryBool(null, "General", "Draw Outlet Line", true);
			int colorValue = AppHelpers.ReadRegistryInt(null, "General", "Outlet Line Color", Color.Red.ToArgb());
			// If converting the stored integer to a colour throws, the built-in default colour is
			// used. The same pattern is repeated for the inlet and obstruction colours.
			try
			{
				LineColor = Color.FromArgb(colorValue);
			}
			catch
			{
				LineColor = Color.Red;
			}
			drawInletLine = AppHelpers.ReadRegistryBool(null, "General", "Draw Inlet Line", true);
			colorValue = AppHelpers.ReadRegistryInt(null, "General", "Inlet Line Color", Color.Gray.ToArgb());
			try
			{
				inletLineColor = Color.FromArgb(colorValue);
			}
			catch
			{
				inletLineColor = Color.Gray;
			}
			drawObstructions = AppHelpers.ReadRegistryBool(null, "General", "Draw Obstructions", true);
			colorValue = AppHelpers.ReadRegistryInt(null, "General", "Obstructions Line Color", MeshBuilder.DefaultColor.ToArgb());
			try
			{
				obstructionsLineColor = Color.FromArgb(colorValue);
			}
			catch
			{
				obstructionsLineColor = MeshBuilder.DefaultColor;
			}
			IsMapReady = AppHelpers.ReadRegistryBool(null, "General", "Update Flow Length", true);
			ShowNotes = AppHelpers.ReadRegistryBool(null, "General", "Update Rim Elev", true);
			int wheelSpeed = AppHelpers.ReadRegistryInt(null, "General", "MouseWheelSpeed", 50);
			// Clamping to 1–100 keeps ZoomOnMouseWheel's factors within 1.01–2.0 forward and
			// 0.5–0.99 back.
			if (wheelSpeed > 100)
			{
				wheelSpeed = 100;
			}
			if (wheelSpeed < 1)
			{
				wheelSpeed = 1;
			}
			mouseWheelSpeed = wheelSpeed;
			showHints = AppHelpers.ReadRegistryBool(null, "General", CheckNetwork, true);
			// A disabled hint setting is switched back on when the last recorded check is more
			// than 180 days old or cannot be read. The default of 1.0 is an OLE Automation date
			// far in the past, so a missing value also re-enables it.
			if (!showHints)
			{
				try
				{
					double lastCheck = AppHelpers.ReadRegistryDouble(null, "General", LastNetworkCheck, 1.0);
					DateTime now = DateTime.Now;
					DateTime lastCheckDate = DateTime.FromOADate(lastCheck);
					if ((now - lastCheckDate).TotalDays > 180.0)
					{
						showHints = true;
					}
				}
				catch
				{
					showHints = true;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Activation.smethod_3 supplies both out values. Its first output picks the default scheme
	/// name and the fallback enum value, and activationState is passed straight to the caller.
	/// </summary>
	public static ColorScheme LoadColorScheme(out bool activationState)
	{
		Activation.smethod_3(out var useWindowsDefault, out activationState);
		string defaultName = (useWindowsDefault ? "WindowsDefault" : "VistaPlus");
		string savedName = AppHelpers.ReadRegistryString(null, "General", ColorSchemeName, defaultName);
		ColorScheme result;
		// An empty stored name resets the registry to the default name. An unparseable name only
		// falls back in memory and leaves the registry entry as it is.
		if (string.IsNullOrEmpty(savedName))
		{
			result = ((!useWindowsDefault) ? (ColorScheme)29 : ((ColorScheme)0));
			AppHelpers.WriteRegistryString(null, "General", ColorSchemeName, defaultName);
		}
		else
		{
			try
			{
				// Parsing ignores case, so a stored name like "vistaplus" still matches its enum
				// member.
				result = (ColorScheme)Enum.Parse(typeof(ColorScheme), savedName, ignoreCase: true);
			}
			catch
			{
				result = ((!useWindowsDefault) ? (ColorScheme)29 : ((ColorScheme)0));
			}
		}
		return result;
	}

	/// <summary>
	/// The chosen scheme is persisted and applied first. The default scheme and schemes 2 and 28
	/// are then switched to scheme 30, with individual palette colours overridden on top of it.
	/// </summary>
	internal void ApplyColorScheme(ColorScheme scheme)
	{
		AppHelpers.WriteRegistryString(null, "General", ColorSchemeName, scheme.ToString());
		AppHelpers.colorScheme = scheme;
		NUIManager.Palette.Reset();
		NUIManager.Palette.Scheme = scheme;
		if (AppHelpers.IsDefaultColorScheme())
		{
			NUIManager.Palette.Scheme = (ColorScheme)30;
			NUIManager.Palette.Control = Color.FromArgb(255, 255, 255);
			NUIManager.Palette.ControlLight = Color.FromArgb(255, 255, 255);
			NUIManager.Palette.ControlDark = Color.FromArgb(255, 255, 255);
			NUIManager.Palette.CheckedDark = NUIManager.Palette.CheckedLight;
			NUIManager.Palette.HighlightDark = NUIManager.Palette.HighlightLight;
			NUIManager.Palette.PressedDark = NUIManager.Palette.PressedLight;
			NUIManager.Palette.HighlightText = Color.Red;
			NUIManager.Palette.HighlightText = NUIManager.Palette.WindowText;
			NUIManager.Palette.CaptionText = Color.Red;
			NUIManager.Palette.CaptionText = Color.Black;
		}
		else if (NUIManager.Palette.Scheme == (ColorScheme)2)
		{
			NUIManager.Palette.Scheme = (ColorScheme)30;
			NUIManager.Palette.Control = Color.FromArgb(216, 231, 252);
			NUIManager.Palette.ControlLight = Color.FromArgb(203, 225, 252);
			NUIManager.Palette.CheckedDark = Color.FromArgb(238, 149, 21);
			NUIManager.Palette.ControlDark = Color.FromArgb(125, 165, 224);
			NUIManager.Palette.HighlightDark = Color.FromArgb(255, 214, 154);
			NUIManager.Palette.PressedDark = Color.FromArgb(251, 230, 148);
			NUIManager.Palette.CaptionText = Color.Red;
			NUIManager.Palette.CaptionText = Color.White;
		}
		else if (NUIManager.Palette.Scheme == (ColorScheme)28)
		{
			NUIManager.Palette.Scheme = (ColorScheme)30;
			NUIManager.Palette.ControlText = Color.Red;
			NUIManager.Palette.ControlText = NUIManager.Palette.WindowText;
			NUIManager.Palette.HighlightText = Color.Red;
			NUIManager.Palette.HighlightText = NUIManager.Palette.WindowText;
			NUIManager.Palette.MenuText = Color.Red;
			NUIManager.Palette.MenuText = NUIManager.Palette.WindowText;
			NUIManager.Palette.CaptionText = Color.Red;
			NUIManager.Palette.CaptionText = Color.White;
			NUIManager.Palette.Control = Color.FromArgb(213, 218, 232);
			NUIManager.Palette.ControlLight = Color.FromArgb(247, 249, 253);
			NUIManager.Palette.CheckedDark = Color.FromArgb(149, 183, 232);
			NUIManager.Palette.ControlDark = Color.FromArgb(199, 205, 219);
			NUIManager.Palette.HighlightDark = Color.FromArgb(171, 186, 216);
			NUIManager.Palette.PressedDark = Color.FromArgb(201, 217, 239);
		}
		// windowColor is read only after the overrides, so it reflects the final palette.
		windowColor = NUIManager.Palette.Window;
	}

	/// <summary>
	/// Pushes the current NUIManager palette into each panel and status element. With refreshNow,
	/// the right dock is shown first and the form is repainted at the end; otherwise repainting is
	/// left to the caller.
	/// </summary>
	public void RefreshAllViews(bool refreshNow)
	{
		try
		{
			if (refreshNow)
			{
				ShowRightDock();
			}
			NUIManager.ApplyPalette();
			staRunStatus.BackColor = staOffset.BackColor;
			Control7 control = splitterControl;
			Color controlDark = NUIManager.Palette.ControlDark;
			Color color = controlDark;
			// The two splitters and the splitter control's line all share the palette's
			// ControlDark colour.
			splitOuter.BackColor = (splitInner.BackColor = controlDark);
			control.SetLineColor(color);
			ProjectCtrl.ApplyTheme();
			layerCtrl.ApplyTheme();
			Graph.ApplyPaletteColors();
			attrCtrl.ApplyPalette();
			NotesPanel.ApplyColorScheme();
			GIStable.ReloadView(true);
			MapPanel.ApplyTheme();
			HydraulicPanel.ApplyTheme();
			Documentation.ApplyTheme();
			scriptsForm.ApplyColorScheme();
			DetailsPanel?.method_95();
			RightStatus?.method_95();
			pnlMain.ApplyTheme();
			BackstageToggle.ApplyPalette();
			UpdateRunStatus(false);
			statusBar.Palette.BlendStyle = (BlendStyle)1;
			if (staRadarWait != null)
			{
				staRadarWait.BackColor = NUIManager.Palette.Control;
			}
			staProgress.ForeColor = progressColor;
			if (refreshNow)
			{
				Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Maps each layout file's base name to 0, compared case-insensitively. Dictionary.Add throws
	/// on a repeated key, and the empty catch then returns only the entries added before that
	/// point.
	/// </summary>
	internal static Dictionary<string, int> BuildFileIndexMap()
	{
		int value = 0;
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			dictionary.Add(Path.GetFileNameWithoutExtension(ProjectLayout1), value);
			dictionary.Add(Path.GetFileNameWithoutExtension(ProjectLayout2), value);
			dictionary.Add(Path.GetFileNameWithoutExtension(ProjectLayout3), value);
			dictionary.Add(Path.GetFileNameWithoutExtension(RapProjectLayout), value);
			dictionary.Add(Path.GetFileNameWithoutExtension(TspProjectLayout), value);
			dictionary.Add(Path.GetFileNameWithoutExtension(ProjectLayout6), value);
		}
		catch
		{
		}
		return dictionary;
	}

	/// <summary>
	/// Back needs a current index above 0. For example, with 3 saved extents, index 0 allows
	/// forward only, index 1 allows both, and index 2 allows back only.
	/// </summary>
	internal bool CanGoBack()
	{
		if (ExtentHistory.Count > 0)
		{
			return ExtentHistoryIndex > 0;
		}
		return false;
	}

	internal bool CanGoForward()
	{
		if (ExtentHistory.Count > 0)
		{
			return ExtentHistoryIndex < ExtentHistory.Count - 1;
		}
		return false;
	}

	/// <summary>
	/// Only the first output of GetSelectedShapeState is used; the other two are discarded.
	/// </summary>
	internal void RefreshCurrentView()
	{
		GetSelectedShapeState(out var hasSelection, out var secondFlag, out var selectedShape);
		UpdateLayerControls(hasSelection);
	}

	/// <summary>
	/// Returns before touching any panel until both the project loader and the viewer exist.
	/// </summary>
	internal void UpdateLayerControls(bool hasSelection)
	{
		if (projectLoader == null || GisViewer == null)
		{
			return;
		}
		HydraulicPanel.UpdateCommandStates();
		MapPanel.ncommand_45.Enabled = IsSelectionCleared;
		MapPanel.ncommand_46.Enabled = IsGeometryChanged;
		Documentation.UpdateCommandStates();
		TGIS_Layer layer;
		bool hasCurrentLayer;
		// Without a current layer, a new empty pixel layer is used so the later Name reads have an
		// object. hasCurrentLayer stays false, so commands that need a current layer stay
		// disabled.
		if (GetCurrentLayer() == null)
		{
			layer = new TGIS_LayerPixel();
			hasCurrentLayer = false;
		}
		else
		{
			layer = GetCurrentLayer();
			hasCurrentLayer = true;
		}
		MapPanel.UpdateCommandStates(hasSelection);
		MapPanel.CheckSplitLayer(layer.Name);
		try
		{
			GetLayerTypeIndex(layer);
			// A layer with a known name, or one the runoff settings treat as the subcatchment
			// layer, starts as locked. The lock is lifted under EPANET when no EPANET project
			// exists, and otherwise when the viewer holds fewer than 10 items or no project is
			// loaded.
			bool isLocked = IsKnownLayerName(layer.Name) || GetRunoffSettings().IsSubcatchmentLayer(layer);
			if (IsEpanetEngine())
			{
				if (GetEpanetProject() == null)
				{
					isLocked = false;
				}
			}
			else
			{
				if (GisViewer.Items != null && GisViewer.Items.Count < 10)
				{
					isLocked = false;
				}
				if (GetProject() == null)
				{
					isLocked = false;
				}
			}
			bool hasUnsavedChanges = HasUnsavedChanges();
			bool containsLayer = ContainsLayerName(layer.Name);
			ProjectCtrl.SetCommandsEnabled(hasUnsavedChanges);
			// The first and last flags both require a current, unlocked layer; the last one also
			// requires that layer to be modified.
			layerCtrl.UpdateCommandStates(hasCurrentLayer && !isLocked, containsLayer, CanMoveLayerDown(), CanMoveLayerUp(), hasCurrentLayer && IsLayerModified(GetCurrentLayer()) && !isLocked);
			GIStable.UpdateCommandStates();
			// The graph's commands are updated only while its dock is visible.
			if (graphDock.Visible)
			{
				Graph.UpdateCommandStates();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The command's Tag must hold a boxed int tab index, otherwise the cast throws and an error
	/// dialog is shown. The main dock is activated first if neither dock is showing.
	/// </summary>
	private void RunCommandFromTag(object sender, CommandEventArgs e)
	{
		try
		{
			if (!mainDock.Visible && !secondaryDock.Visible)
			{
				mainDock.Activate();
			}
			int tabIndex = (int)((NCommand)sender).Properties.Tag;
			ProcessSelectedShapes(tabIndex);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The command's Tag holds the file path. A missing file or an extension other than .inp, .chi,
	/// .rap or .tsp shows a message and clears IsBusy.
	/// </summary>
	private void OpenRecentFile(object sender, EventArgs e)
	{
		NCommand command = (NCommand)sender;
		try
		{
			string path = command.Properties.Tag.ToString();
			if (!File.Exists(path))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("522"), path), MessageBoxIcon.Hand);
				IsBusy = false;
				return;
			}
			string extension = Path.GetExtension(path);
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".inp") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".chi") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".rap") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tsp"))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("523"), extension), MessageBoxIcon.Hand);
				IsBusy = false;
			}
			else if (CloseProjectInternal(true, true, true, true, true, path))
			{
				OpenProjectFile2(path);
				StatusText2 = Path.GetDirectoryName(path);
				AppHelpers.WriteRegistryString(null, "General", "Open Project Folder", StatusText2);
				RefreshCurrentView();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// With at most 3 items and a measure layer present, moving is refused. Otherwise the loop
	/// looks for the current layer at an index above 0; if it is found only at index 0 or not at
	/// all, i ends at Count and the method returns false.
	/// </summary>
	private bool CanMoveLayerUp()
	{
		if (GisViewer.Items != null && GisViewer.Items.Count >= 2)
		{
			if (GisViewer.Items.Count <= 3 && GetOrCreateMeasureLayer(false) != null)
			{
				return false;
			}
			bool firstIsWebTile = VectorLayerExtensions.IsWebTileLayer(GisViewer.Items[0] as TGIS_Layer);
			int i;
			for (i = 0; i < GisViewer.Items.Count; i++)
			{
				if (GisViewer.Items[i] == GetCurrentLayer() && i > 0)
				{
					break;
				}
			}
			if (i == GisViewer.Items.Count)
			{
				return false;
			}
			// A layer directly above a web tile layer at index 0 cannot move up past it.
			if (i == 1 && firstIsWebTile)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true only when the current layer is found and is not the last item; if it is absent,
	/// i ends at Count. The measure-layer rule matches CanMoveLayerUp.
	/// </summary>
	private bool CanMoveLayerDown()
	{
		if (GisViewer.Items == null)
		{
			return false;
		}
		if (GisViewer.Items.Count <= 3 && GetOrCreateMeasureLayer(false) != null)
		{
			return false;
		}
		int i;
		for (i = 0; i < GisViewer.Items.Count && GisViewer.Items[i] != GetCurrentLayer(); i++)
		{
		}
		if (i + 1 < GisViewer.Items.Count)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the "Recent Layers" key so the new path is value "1" and earlier entries follow as
	/// j+2, in the order the registry lists them.
	/// </summary>
	internal void AddRecentLayer(string layerPath)
	{
		string[] valueNames = AppHelpers.ListRegistryValueNames(null, "Recent Layers");
		if (valueNames == null)
		{
			AppHelpers.WriteRegistryString(null, "Recent Layers", 1.ToString() ?? "", layerPath);
			return;
		}
		string[] recentPaths = new string[valueNames.Length];
		for (int i = 0; i < valueNames.Length; i++)
		{
			recentPaths[i] = AppHelpers.ReadRegistryString(null, "Recent Layers", valueNames[i], "");
		}
		AppHelpers.DeleteRegistryKey(null, "Recent Layers");
		AppHelpers.WriteRegistryString(null, "Recent Layers", 1.ToString() ?? "", layerPath);
		// An entry equal to the new path (trimmed, ignoring case) is skipped but its number is
		// still used. For example, existing ["a","b"] plus new "b" writes 1=b and 2=a, and leaves
		// 3 unused. The list is never shortened.
		for (int j = 0; j < recentPaths.Length; j++)
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(layerPath, recentPaths[j]))
			{
				AppHelpers.WriteRegistryString(null, "Recent Layers", (j + 2).ToString() ?? "", recentPaths[j]);
			}
		}
	}

	internal void ResetStatusDetails()
	{
		DetailsPanel.ClearAll();
		RightStatus.ClearAll();
	}

	/// <summary>
	/// Graph.bool_14 is saved, forced false during loading, and restored in finally. The finally
	/// block also clears IsBusy, resets the cursor and unifies coordinate systems on every exit,
	/// including the early return when another instance takes the file.
	/// </summary>
	internal void OpenProjectFile(string projectPath)
	{
		bool graphFlag = Graph.bool_14;
		try
		{
			ProjectFile projectFile = new ProjectFile(projectPath, false);
			if (Startup2.ActivateExistingInstance(projectFile.InputFilePath))
			{
				return;
			}
			HydraulicPanel.RefreshAllProfileViews();
			// Profile views are refreshed before the close attempt, so a cancelled close returns
			// with them already refreshed.
			if (!CloseProjectInternal(true, true, true, true, true, null))
			{
				return;
			}
			Graph.bool_14 = false;
			if (AutoSaveTimer != null)
			{
				AutoSaveTimer.Enabled = false;
			}
			StatusText2 = Path.GetDirectoryName(projectPath);
			IsBusy = true;
			AppHelpers.ShowWaitCursor();
			ProjectFilePath = "";
			mapUnitKind = FieldCatalog.MapUnitKind.const_3;
			RemoveAllLayers();
			// If copying or opening fails, the partially opened project is closed without prompts,
			// the view is refreshed and the engine is reset to ReportSection.Value5.
			if (!CopyProjectFile(projectFile))
			{
				IsBusy = false;
				CloseProjectInternal(false, false, false, true, true, null);
				RefreshCurrentView();
				SetEngine(ReportSection.Value5);
			}
			else if (!OpenOrImportProject(projectPath, false))
			{
				IsBusy = false;
				CloseProjectInternal(false, false, false, true, true, null);
				RefreshCurrentView();
				SetEngine(ReportSection.Value5);
			}
			else if (LoadProjectLayers())
			{
				InitializeProjectState();
				RefreshViewer();
				HydraulicPanel.CommitAllProfileViews();
				OpenExercisePage();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			Graph.bool_14 = graphFlag;
			IsBusy = false;
			AppHelpers.ResetCursor();
			UnifyCoordinateSystems();
		}
	}

	/// <summary>
	/// Names are collected first and deleted afterwards, because deleting while walking
	/// GisViewer.Items would shift the indices. Only PcswmmVectorLayer items are removed.
	/// </summary>
	private void RemoveAllLayers()
	{
		List<string> layerNames = new List<string>();
		for (int i = 0; i < GisViewer.Items.Count; i++)
		{
			PcswmmVectorLayer layer = GisViewer.Items[i] as PcswmmVectorLayer;
			if (layer != null)
			{
				layerNames.Add(layer.Name);
			}
		}
		foreach (string name in layerNames)
		{
			GisViewer.Delete(name);
		}
	}

	/// <summary>
	/// A null path is ignored. A .pcz package is extracted first and the path is replaced by the
	/// extracted model file.
	/// </summary>
	internal void OpenProject(string projectPath)
	{
		if (projectPath == null)
		{
			return;
		}
		try
		{
			if (!UnpackageIfNeeded(ref projectPath))
			{
				return;
			}
			string extension = Path.GetExtension(projectPath);
			// While a network is loaded, .inp, .rap and .tsp are accepted; otherwise only .inp is.
			if (IsNetworkLoaded)
			{
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".inp") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".rap") && !AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tsp"))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("525"), extension), MessageBoxIcon.Hand);
					IsBusy = false;
					return;
				}
			}
			else if (!AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".inp"))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("525"), extension), MessageBoxIcon.Hand);
				IsBusy = false;
				return;
			}
			Refresh();
			OpenProjectFile2(projectPath);
			ProjectCtrl.SetProjectLoaded(true);
			StatusText2 = Path.GetDirectoryName(projectPath);
			AppHelpers.WriteRegistryString(null, "General", "Open Project Folder", StatusText2);
			// The view is refreshed here only when no project file object was set during opening.
			if (currentProjectFile == null)
			{
				RefreshCurrentView();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Returns true unchanged for any non-.pcz path. For a package, any refusal or failure returns
	/// false, and success replaces projectPath with the extracted model path.
	/// </summary>
	internal bool UnpackageIfNeeded(ref string projectPath)
	{
		if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(projectPath), ".pcz"))
		{
			if (!CanWriteTestZip())
			{
				return false;
			}
			FormUnpackageProject formUnpackageProject = new FormUnpackageProject(this, false);
			string targetFolder;
			targetFolder = Path.GetDirectoryName(projectPath);
			// A package on a drive that is not fixed defaults to extracting into Documents; the
			// user may still change the folder in the dialog.
			if (!AppHelpers.IsOnFixedDrive(targetFolder))
			{
				targetFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
			formUnpackageProject.TargetFolder = targetFolder;
			DialogResult dialogResult = formUnpackageProject.ShowDialog();
			targetFolder = formUnpackageProject.TargetFolder;
			formUnpackageProject.Dispose();
			// The network warning is checked on the chosen folder before the dialog result. A
			// failed warning therefore stops even when the user pressed OK.
			if (!CheckNetworkWarning(targetFolder))
			{
				return false;
			}
			if (dialogResult != DialogResult.OK)
			{
				return false;
			}
			ProjectPackager packager = new ProjectPackager(this, projectPath);
			if (!packager.TryFindModelFile(targetFolder, projectPath, out var modelPath))
			{
				return false;
			}
			packager.notifyMe = formUnpackageProject.NotifyMe;
			if (!packager.LoadProjectPackage(targetFolder, projectPath, modelPath, false))
			{
				return false;
			}
			projectPath = modelPath;
		}
		return true;
	}

	internal void UpdateFlowUnitsButton()
	{
		try
		{
			// The text is the first option value of whichever engine's project is active, or null
			// when none is loaded.
			string flowUnits = ((!IsEpanetEngine()) ? GetProject()?.Options.Data[0] : GetEpanetProject()?.Options.Data[0]);
			flowUnitsButton.Text = flowUnits;
			flowUnitsButton.Refresh();
			ShapeMeasures.ConfigureMapUnits();
		}
		catch (Exception ex)
		{
			// A null button is reported with its own message instead of the generic error dialog.
			if (flowUnitsButton == null)
			{
				FormMessage.ShowTextWithIcon("Flow units button is null.", MessageBoxIcon.Hand);
			}
			else
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	/// <summary>
	/// Applies to SWMM only. Slopes are recalculated for each link of the node whose ObjType is 8,
	/// and any problems are logged under one localized heading.
	/// </summary>
	internal void ComputeLinkSlopes(string nodeId)
	{
		if (IsEpanetEngine())
		{
			return;
		}
		StringBuilder messages = new StringBuilder();
		TBaseNode node = GetProject()?.GetNodeById(nodeId);
		if (node == null)
		{
			return;
		}
		for (int i = 0; i < node.Links.Count; i++)
		{
			TLink link = node.Links[i];
			if (link.ObjType == 8)
			{
				TGIS_Shape linkShape = shapeLookup.FindLinkShape(link.ID);
				AppendShapeSlope(linkShape, messages);
			}
		}
		if (messages.Length > 0)
		{
			string message = Localizer2.GetLocalizedString("527") + messages;
			WriteLogMessage(message, AppConstants.ApplicationTitle);
			messages.Length = 0;
		}
	}

	internal void AppendShapeSlope(TGIS_Shape shape, StringBuilder messages)
	{
		AppendSlopeForShape(shape, messages, HasValidConduits(), null);
	}

	/// <summary>
	/// Bulk callers pass slopeFields and hasValidConduits once; single-shape callers pass null, and
	/// the slope fields are then looked up here.
	/// </summary>
	internal void AppendSlopeForShape(TGIS_Shape shape, StringBuilder messages, bool hasValidConduits, List<LyrProp.TField> slopeFields)
	{
		if (shape == null || IsEpanetEngine())
		{
			return;
		}
		if (slopeFields == null)
		{
			slopeFields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Slope");
		}
		string fieldName = "Slope";
		// The shape is made editable before CalculateCurveRatio and the attribute write use it.
		shape = shape.MakeEditable();
		double slope = CalculateCurveRatio(shape, messages, hasValidConduits);
		object storedValue = SetShapeAttribute(shape, fieldName, slope, false, slopeFields, false);
		TGIS_Layer currentLayer = GetCurrentLayer();
		// The visible table cell is updated only when the bound table shows the current layer and
		// that layer is standard type 5.
		if (!(currentLayer == null) && GIStable.IsGisLayerBound() && GetStandardTypeIndex(currentLayer.Name) == 5 && GIStable.string_29 == currentLayer.Name)
		{
			GIStable.SetCellValueForShape(shape, fieldName, storedValue);
		}
	}

	/// <summary>
	/// Field lookup and the conduit check are done once outside the loop. Messages go into the
	/// shared messageBuffer, which is reset before the loop and flushed after it.
	/// </summary>
	internal void ComputeAllSlopes()
	{
		if (IsEpanetEngine())
		{
			return;
		}
		TGIS_LayerVector conduitLayer = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[5]);
		if (conduitLayer == null)
		{
			return;
		}
		ResetMessageBuffer();
		List<LyrProp.TField> slopeFields = LayerFieldConfig.GetFieldsByAttribute(conduitLayer, "Slope");
		List<long> shapeIds = AppHelpers.GetAllShapeIds(conduitLayer);
		bool hasValidConduits = HasValidConduits();
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("526"), shapeIds.Count, false);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = conduitLayer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			double slope = CalculateCurveRatio(shape, messageBuffer, hasValidConduits);
			SetShapeAttribute(shape, "Slope", slope, false, slopeFields, false);
			progress.Increment(0);
		}
		progress.Finish();
		FlushMessages(Localizer2.GetLocalizedString("527"));
		RefreshStableView();
	}

	/// <summary>
	/// Flow length is area × factor ÷ width, where the factor converts hectares to m² (10000) or
	/// acres to ft² (43560). For example, 2 ha with a width of 100 m gives 2*10000/100 = 200 m.
	/// </summary>
	internal void ComputeAllLengths()
	{
		TGIS_LayerVector subcatchmentLayer = (TGIS_LayerVector)GisViewer.Get(AppConstants.ObjectTypeNames[0]);
		if (subcatchmentLayer == null || GetProject() == null)
		{
			return;
		}
		StringBuilder messages = new StringBuilder();
		double areaFactor;
		if (GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			areaFactor = 10000.0;
		}
		else
		{
			areaFactor = 43560.0;
		}
		List<long> shapeIds = AppHelpers.GetAllShapeIds(subcatchmentLayer);
		List<LyrProp.TField> lengthFields = LayerFieldConfig.GetFieldsByAttribute(subcatchmentLayer, "Length");
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("528"), shapeIds.Count, false);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = subcatchmentLayer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			double area = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Area"));
			// Shapes with a non-positive area or width are logged and skipped without writing a
			// length or advancing the progress counter.
			if (area <= 0.0)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("529"), name, area));
				continue;
			}
			double width = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Width"));
			if (width <= 0.0)
			{
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("530"), name, width));
				continue;
			}
			double flowLength = area * areaFactor / width;
			SetShapeAttribute(shape, "Length", flowLength, false, lengthFields, false);
			progress.Increment(0);
		}
		progress.Finish();
		if (messages.Length > 0)
		{
			string message = Localizer2.GetLocalizedString("531") + messages;
			WriteLogMessage(message, AppConstants.ApplicationTitle);
			messages.Length = 0;
		}
		RefreshStableView();
	}

	/// <summary>
	/// If a ".~rap" backup exists, activation continues only when ConfirmOverwriteProject returns
	/// true with choice 1. The project is then copied over the backup, and copy failures are
	/// ignored.
	/// </summary>
	internal void ActivateProject(string projectPath)
	{
		string backupPath = Path.ChangeExtension(projectPath, ".~rap");
		int choice = -1;
		if (File.Exists(backupPath) && (!ProjectFile.ConfirmOverwriteProject(ref choice, projectPath, backupPath) || choice != 1))
		{
			return;
		}
		// The host process's window handle is registered against the project path under the
		// Processes key.
		if (hostProcess != null)
		{
			AppHelpers.WriteRegistryString(null, Processes, hostProcess.MainWindowHandle.ToString(), projectPath);
		}
		try
		{
			File.Copy(projectPath, backupPath, overwrite: true);
		}
		catch
		{
		}
		IsBusy = true;
		if (IsNetworkLoaded)
		{
			ProjectCtrl.bool_1 = true;
			if (titleManager != null)
			{
				string title = BuildWindowTitle(ReportSection.Value2);
				// A different title with a known layout reopens via the three-argument
				// OpenProjectFile; otherwise the layout is applied in place and the title is
				// recorded.
				if (title != titleManager.FilePath && titleManager.IsKnownLayout())
				{
					OpenProjectFile(title, ReportSection.Value2, false);
				}
				else
				{
					titleManager.ApplyLayout(ReportSection.Value2);
					titleManager.FilePath = title;
				}
			}
			if (!mainDock.Visible)
			{
				mainDock.Activate();
			}
			projectLoader.LoadSettings(projectPath);
			SetEngine(ReportSection.Value2);
			ApplySplitterDistance();
			ApplyPanelLayout(ReportSection.Value2);
			ApplyStatusMode(ReportSection.Value2);
			layerCtrl.gclass283_0.RefreshGallery();
			// Switches to Wgs84Epsg while preserving the visible extent. Layers with no coordinate
			// system, or an unknown one, are given projectCoordinateSystem.
			if (GisViewer.CS == null || GisViewer.CS.EPSG != Wgs84Epsg)
			{
				TGIS_Extent visibleExtent = GisViewer.VisibleExtent;
				SetCoordinateSystem(TGIS_CSFactory.ByEPSG(Wgs84Epsg));
				for (int i = 0; i < GisViewer.Items.Count; i++)
				{
					TGIS_Layer layer = (TGIS_Layer)GisViewer.Items[i];
					if (layer.CS == null || layer.CS is TGIS_CSUnknownCoordinateSystem)
					{
						layer.CS = projectCoordinateSystem;
					}
				}
				GisViewer.VisibleExtent = visibleExtent;
			}
			SetMapUnits(FormCS.GetMapUnits(GisViewer.CS, mapUnitKind), false);
			ProjectCtrl.pnlRadarProject.Visible = true;
			ProjectCtrl.GalleryPanel.Visible = false;
			ProjectCtrl.LoadRadarFile(projectPath);
			BackstageView.AddRecentFile(projectPath, null);
			ProjectCtrl.bool_1 = false;
		}
		PoiLayerManager.LoadPoiFile(GetNotes());
		// POIs are initialised and placed only when the notes file exists.
		if (File.Exists(GetNotes()))
		{
			InitializePoiStore();
			poiManager.SearchFlickrPhotos();
			poiManager.PlaceAllPois();
		}
		Documentation.RefreshAfterOpen();
		IsBusy = false;
		FormTemplate.LoadSessionFile(this, projectPath);
		if (mainDock.gcontrol11_0.genum4_0 == ExportMode.Alternate)
		{
			MapPanel.UpdateToolbarLayout(false);
		}
		ProcessLayers();
		if (graphDock.Visible)
		{
			Graph.RefreshView(true);
		}
		// When the loader reports a grid processor, its state is cleared and the project panel is
		// reloaded before the final view refresh.
		if (projectLoader.TryGetGridProcessor(out var importFormat))
		{
			importFormat.ClearState();
			ProjectCtrl.ReloadProject();
		}
		RefreshCurrentView();
	}
}
