/*
 * Routes mouse-wheel messages to the control under the cursor, keeps lazily built caches of
 * localized labels and series field definitions, builds the map viewer with its overview,
 * animation and legend parts, and runs the straighten workflow. The wheel routing acts on a
 * Windows message passed in by the caller, and RegisterMessageFilter adds this control to the
 * application's message filters. The label and field-definition accessors fill static fields on
 * first use, and ResetStaticState clears those fields so later calls rebuild them from Localizer2.
 * In the straighten workflow, slider changes are debounced and then re-smooth a working copy of
 * the geometry taken from the baseline vertices. The button writes the smoothed shapes back and
 * makes them the new baseline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Animate;
using PCSWMM.Properties;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
	/// <summary>
	/// Looks up the window under the screen cursor rather than the focused one. For the map, the
	/// profile panel and the charts, it gives that window focus, forwards a zoom event and returns
	/// true, meaning the message was handled. Over the property grid it moves the row selection and
	/// returns true. For the other listed control types it only sets focus and returns false. It
	/// also returns false when no window is found.
	/// </summary>
	private bool FocusControlUnderCursor(Message message)
	{
		Point mousePosition = Control.MousePosition;
		// WindowFromPoint gives the handle of the window at that exact point, so each comparison
		// below matches one specific child control and not its container.
		IntPtr intPtr = NativeMethods.WindowFromPoint(mousePosition);
		if (intPtr != IntPtr.Zero)
		{
			if (GisViewer.Handle == intPtr)
			{
				if (!GisViewer.Focused)
				{
					GisViewer.Focus();
				}
				// BuildMouseEventArgs converts the screen position into GisViewer's client
				// coordinates, so zooming centres on the point under the cursor.
				MouseEventArgs e = BuildMouseEventArgs(message, GisViewer, mousePosition);
				mainForm.ZoomOnMouseWheel(e);
				return true;
			}
			if (mainForm.HydraulicPanel.pnlProfile.Handle == intPtr)
			{
				if (!mainForm.HydraulicPanel.pnlProfile.Focused)
				{
					mainForm.HydraulicPanel.pnlProfile.Focus();
				}
				MouseEventArgs e2 = BuildMouseEventArgs(message, mainForm.HydraulicPanel, mousePosition);
				mainForm.HydraulicPanel.OnMouseWheelZoom(e2);
				return true;
			}
			if (mainForm.Graph.Graph.Handle == intPtr)
			{
				if (!mainForm.Graph.Graph.Focused)
				{
					mainForm.Graph.Graph.Focus();
				}
				MouseEventArgs e3 = BuildMouseEventArgs(message, mainForm.Graph.Graph, mousePosition);
				mainForm.Graph.OnChartMouseWheel(mainForm.Graph.Graph, e3);
				return true;
			}
			// The main and scatter charts are matched through helper checks on Graph, not by
			// comparing a single Handle property.
			if (mainForm.Graph.IsPesgoHandle(intPtr))
			{
				if (!mainForm.Graph.GetMainGraph().Focused)
				{
					mainForm.Graph.GetMainGraph().Focus();
				}
				MouseEventArgs e4 = BuildMouseEventArgs(message, mainForm.Graph.GetMainGraph(), mousePosition);
				mainForm.Graph.OnChartMouseWheel(mainForm.Graph.GetMainGraph(), e4);
				return true;
			}
			else if (mainForm.Graph.IsScatterHandle(intPtr))
			{
				if (!mainForm.Graph.GetScatterGraph().Focused)
				{
					mainForm.Graph.GetScatterGraph().Focus();
				}
				MouseEventArgs e5 = BuildMouseEventArgs(message, mainForm.Graph.GetScatterGraph(), mousePosition);
				mainForm.Graph.OnChartMouseWheel(mainForm.Graph.GetScatterGraph(), e5);
				return true;
			}
			else
			{
				if (mainForm.attrCtrl.IsOverPropertyGrid(intPtr))
				{
					// The arguments are built relative to mainForm, not to the grid window that
					// was hit.
					MouseEventArgs e6 = BuildMouseEventArgs(message, mainForm, mousePosition);
					mainForm.attrCtrl.SelectRowByWheel(e6);
					return true;
				}
				// FromHandle returns null for a window that no WinForms Control wraps; the type
				// checks below are all false for null, so such windows fall through to return
				// false.
				Control control = Control.FromHandle(intPtr);
				if (control is RichTextBox)
				{
					if (!control.Focused)
					{
						control.Focus();
					}
				}
				else if (control is NGalleryPanel)
				{
					// Gallery panels get focus, except the draggable kind.
					if (!(control is DraggableGalleryPanel) && !control.Focused)
					{
						control.Focus();
					}
				}
				else if (control is DataGridView)
				{
					if (!control.Focused)
					{
						control.Focus();
					}
				}
				else if (control is TreeView)
				{
					if (!control.Focused)
					{
						control.Focus();
					}
				}
				else if (control != null && control.Parent is GalleryGroupHost)
				{
					control = control.Parent;
					if (control != null && !control.Focused)
					{
						control.Focus();
					}
				}
			}
		}
		// The focus-only branches also reach this point, so the message is not consumed and the
		// newly focused control handles the wheel itself.
		return false;
	}

	private KeyEventArgs BuildKeyEventArgs(Message message)
	{
		// The key message's WParam holds the virtual-key code, and OR-ing in the current modifier
		// bits builds one Keys value. For example, A held with Ctrl gives Keys.A | Keys.Control.
		return new KeyEventArgs((Keys)((int)(IntPtr)message.WParam | (int)Control.ModifierKeys));
	}

	private MouseEventArgs BuildMouseEventArgs(Message message, Control control, Point point)
	{
		// The high word of a wheel message's WParam is the signed wheel delta. The short cast
		// keeps its sign, so a high word of 0xFF88 becomes -120.
		int num = (short)((long)message.WParam >> 16 & 0xFFFFL);
		point = control.PointToClient(point);
		// The click count is fixed at 1 and the buttons are read from the live mouse state, not
		// from the message.
		return new MouseEventArgs(Control.MouseButtons, 1, point.X, point.Y, num);
	}

	public void RegisterMessageFilter()
	{
		// Removing the filter first means repeated calls leave only one registration of this
		// control.
		UnregisterMessageFilter();
		Application.AddMessageFilter(this);
	}

	public void UnregisterMessageFilter()
	{
		Application.RemoveMessageFilter(this);
	}

	/// <summary>
	/// Three definitions are built once with identical arguments, and then the resettable caches
	/// are cleared.
	/// </summary>
	static MapControl()
	{
		gclass38_2 = new FieldCatalog.FieldDefinition("Derive", "TSDerive");
		gclass38_3 = new FieldCatalog.FieldDefinition("Derive", "TSDerive");
		gclass38_4 = new FieldCatalog.FieldDefinition("Derive", "TSDerive");
		ResetStaticState();
	}

	/// <summary>
	/// Setting a cache field to null makes its accessor rebuild it from Localizer2 on the next
	/// call. gclass38_2 to gclass38_4 and gclass38_7 to gclass38_9 are not touched here.
	/// cachedLabel and defaultLabel are reloaded at once rather than lazily.
	/// </summary>
	public static void ResetStaticState()
	{
		string_36 = null;
		string_37 = null;
		string_38 = null;
		string_39 = null;
		string_40 = null;
		string_41 = null;
		string_42 = null;
		string_44 = null;
		lastLayerKey = null;
		string_47 = null;
		string_46 = null;
		gclass38_0 = null;
		gclass38_1 = null;
		gclass38_5 = null;
		gclass38_6 = null;
		cachedLabel = Localizer2.GetLocalizedString("7958");
		defaultLabel = Localizer2.GetLocalizedString("7959");
	}

	/// <summary>
	/// Same lazy pattern as the label accessors below: null means not built yet, the first call
	/// fills the field and every later call returns the same array until ResetStaticState runs.
	/// </summary>
	private static string[] ColumnLabels()
	{
		if (string_36 == null)
		{
			string_36 = new string[]
			{
				Localizer2.GetLocalizedString("2167"),
				Localizer2.GetLocalizedString("2168"),
				Localizer2.GetLocalizedString("2169"),
				Localizer2.GetLocalizedString("2170")
			};
		}
		return string_36;
	}

	private static string ElevationLabel()
	{
		if (string_37 == null)
		{
			string_37 = Localizer2.GetLocalizedString("2171");
		}
		return string_37;
	}

	private static string FlowLabel()
	{
		if (string_38 == null)
		{
			string_38 = Localizer2.GetLocalizedString("2172");
		}
		return string_38;
	}

	private static string RainfallLabel()
	{
		if (string_39 == null)
		{
			string_39 = Localizer2.GetLocalizedString("2173");
		}
		return string_39;
	}

	private static string RunoffLabel()
	{
		if (string_40 == null)
		{
			string_40 = Localizer2.GetLocalizedString("2174");
		}
		return string_40;
	}

	private static string LossesLabel()
	{
		if (string_41 == null)
		{
			string_41 = Localizer2.GetLocalizedString("2175");
		}
		return string_41;
	}

	private static string SnowLabel()
	{
		if (string_42 == null)
		{
			string_42 = Localizer2.GetLocalizedString("1201");
		}
		return string_42;
	}

	/// <summary>
	/// Uses ??= in place of an explicit null test. It builds six definitions, each pairing a
	/// localized name with a fixed TS-prefixed identifier, and some carry a pair of unit suffixes.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] GroundwaterSeriesDefs()
	{
		return gclass38_0 ?? (gclass38_0 = new FieldCatalog.FieldDefinition[] {
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2176"), "TSGWElev").WithDescriptionText(Localizer2.GetLocalizedString("2176")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2177"), "TSGWFlow").WithDescriptionText(Localizer2.GetLocalizedString("2181")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2179"), "TSRainfall").WithDescriptionText(Localizer2.GetLocalizedString("2183")).WithUnitSuffixes(Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186")),
			new FieldCatalog.FieldDefinition(GigaChart.RateLabel(), "TSRunoff").WithDescriptionText(Localizer2.GetLocalizedString("2184")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2178"), "TSLosses").WithDescriptionText(Localizer2.GetLocalizedString("2182")).WithUnitSuffixes(Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2180"), "TSSnow").WithDescriptionText(Localizer2.GetLocalizedString("2180")).WithUnitSuffixes(Localizer2.GetLocalizedString("2187"), Localizer2.GetLocalizedString("2188"))
		});
	}

	/// <summary>
	/// Matches the style by reference against the three styles held by ModelBridge. Any other
	/// style, including null when none of them is null, returns null, so callers must handle a null
	/// result.
	/// </summary>
	internal FieldCatalog.FieldDefinition[] GetSeriesForScenario(LayerStyle layerStyle)
	{
		if (layerStyle == mainForm.ModelBridge.FirstStyle)
		{
			return gclass38_7;
		}
		if (layerStyle == mainForm.ModelBridge.SecondStyle)
		{
			return gclass38_8;
		}
		if (layerStyle == mainForm.ModelBridge.ThirdStyle)
		{
			return gclass38_9;
		}
		return null;
	}

	/// <summary>
	/// Eight definitions. The first four match GroundwaterSeriesDefs, and the rest add evaporation,
	/// infiltration and moisture entries.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] EvapSeriesDefs()
	{
		if (gclass38_1 == null)
		{
			// The format puts a unit in brackets after a leading space, so "mm" becomes " (mm)".
			string format = " ({0})";
			gclass38_1 = new FieldCatalog.FieldDefinition[]
			{
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2176"), "TSGWElev").WithDescriptionText(Localizer2.GetLocalizedString("2176")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2177"), "TSGWFlow").WithDescriptionText(Localizer2.GetLocalizedString("2181")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2179"), "TSRainfall").WithDescriptionText(Localizer2.GetLocalizedString("2183")).WithUnitSuffixes(Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186")),
				new FieldCatalog.FieldDefinition(GigaChart.RateLabel(), "TSRunoff").WithDescriptionText(Localizer2.GetLocalizedString("2184")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3440"), "TSEvapLoss").WithDescriptionText(Localizer2.GetLocalizedString("1528")).WithUnitSuffixes(string.Format(format, Localizer2.GetLocalizedString("3234")), string.Format(format, Localizer2.GetLocalizedString("3235"))),
				new FieldCatalog.FieldDefinition(AppConstants.ViewLabel, "TSInfil").WithDescriptionText(Localizer2.GetLocalizedString("1529")).WithUnitSuffixes(Localizer2.GetLocalizedString("2185"), Localizer2.GetLocalizedString("2186")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("632"), "TSMoisture").WithDescriptionText(Localizer2.GetLocalizedString("985")).WithUnitSuffixes(Localizer2.GetLocalizedString("2207"), Localizer2.GetLocalizedString("2207")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2180"), "TSSnow").WithDescriptionText(Localizer2.GetLocalizedString("2180")).WithUnitSuffixes(Localizer2.GetLocalizedString("2187"), Localizer2.GetLocalizedString("2188"))
			};
		}
		return gclass38_1;
	}

	public static string DepthUnitsLabel()
	{
		if (string_44 == null)
		{
			string_44 = Localizer2.GetLocalizedString("2189");
		}
		return string_44;
	}

	/// <summary>
	/// Six definitions, cached in gclass38_5 until ResetStaticState clears it.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] DepthSeriesDefs()
	{
		if (gclass38_5 == null)
		{
			gclass38_5 = new FieldCatalog.FieldDefinition[]
			{
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("458"), "TSDepth").WithDescriptionText(Localizer2.GetLocalizedString("2195")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("468"), "TSFlooding").WithDescriptionText(Localizer2.GetLocalizedString("2196")),
				new FieldCatalog.FieldDefinition(AppConstants.MessageTitleText, "TSHead").WithDescriptionText(Localizer2.GetLocalizedString("2197")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2193"), "TSLInflow").WithDescriptionText(Localizer2.GetLocalizedString("2198")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2194"), "TSTInflow").WithDescriptionText(Localizer2.GetLocalizedString("2199")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("1828"), "TSVolume").WithDescriptionText(Localizer2.GetLocalizedString("2200")).WithUnitSuffixes(Localizer2.GetLocalizedString("1847"), Localizer2.GetLocalizedString("1848"))
			};
		}
		return gclass38_5;
	}

	/// <summary>
	/// Caches in lastLayerKey, which ResetStaticState also clears.
	/// </summary>
	public static string HeadLabel()
	{
		if (lastLayerKey == null)
		{
			lastLayerKey = Localizer2.GetLocalizedString("2201");

		}
		return lastLayerKey;
	}
	public static string VolumeLabel()
	{
		if (string_46 == null)
		{
			string_46 = Localizer2.GetLocalizedString("8761");
		}
		return string_46;
	}

	/// <summary>
	/// Seven definitions. This accessor is internal so code outside this class can read the same
	/// cached array.
	/// </summary>
	internal static FieldCatalog.FieldDefinition[] VelocitySeriesDefs()
	{
		if (gclass38_6 == null)
		{
			gclass38_6 = new FieldCatalog.FieldDefinition[]
			{
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("2202"), "TSCapacity").WithDescriptionText(Localizer2.GetLocalizedString("2202")).WithUnitSuffixes(Localizer2.GetLocalizedString("2207"), Localizer2.GetLocalizedString("2207")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("458"), "TSDepth").WithDescriptionText(Localizer2.GetLocalizedString("2203")).WithUnitSuffixes(AppConstants.QuestionCaption, AppConstants.WarningCaption),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("905"), "TSFlow").WithDescriptionText(Localizer2.GetLocalizedString("2204")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("1452"), "TSFroudeNo").WithDescriptionText(Localizer2.GetLocalizedString("1452")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("906"), "TSVelocity").WithDescriptionText(Localizer2.GetLocalizedString("2206")).WithUnitSuffixes(Localizer2.GetLocalizedString("2208"), Localizer2.GetLocalizedString("2209")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("10914"), "TSAbsFlow").WithDescriptionText(Localizer2.GetLocalizedString("10915")),
				new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("10916"), "TSAbsV").WithDescriptionText(Localizer2.GetLocalizedString("10917")).WithUnitSuffixes(Localizer2.GetLocalizedString("2208"), Localizer2.GetLocalizedString("2209"))
			};
		}
		return gclass38_6;
	}

	public static string CapacityLabel()
	{
		if (string_47 == null)
		{
			string_47 = Localizer2.GetLocalizedString("2210");
		}
		return string_47;
	}

	public ProfileView GetProfileHost()
	{
		return mainForm.HydraulicPanel;
	}

	internal bool IsLegendVisible()
	{
		return legend.Visible;
	}

	internal Rectangle GetLegendBounds()
	{
		return legend.Bounds;
	}

	public MapControl.ArrowSettings GetEditStateInfo()
	{
		return mainForm.ModelBridge.MapOptions;
	}

	internal bool IsOptionChecked()
	{
		return splitLayerCheckBox.Checked;
	}

	/// <summary>
	/// The null check lets this be called before nuipanel_2 is created.
	/// </summary>
	internal bool IsNuiPanelVisible()
	{
		return nuipanel_2 != null && nuipanel_2.Visible;
	}

	public bool IsEditModeActive()
	{
		return editCommand.Checked && editMode == MapControl.EditModes.Edit;
	}

	/// <summary>
	/// True only when a network is loaded, the edit command is checked, forceRedraw is set and the
	/// mode is Snap, Relocate or Insert.
	/// </summary>
	public bool IsSnapModeActive()
	{
		return FormMain.IsNetworkLoaded && (editCommand.Checked && forceRedraw && (editMode == MapControl.EditModes.Snap || editMode == MapControl.EditModes.Relocate || editMode == MapControl.EditModes.Insert));
	}

	public bool IsStraightenModeActive()
	{
		return FormMain.IsNetworkLoaded && (editCommand.Checked && editMode == MapControl.EditModes.Straighten);
	}

	public bool IsSlideModeActive()
	{
		// Unlike the other mode tests, this one also requires isInitialized.
		return FormMain.IsNetworkLoaded && (editCommand.Checked && isInitialized && editMode == MapControl.EditModes.Slide);
	}

	public bool IsRotateModeActive()
	{
		return FormMain.IsNetworkLoaded && (editCommand.Checked && editMode == MapControl.EditModes.Rotate);
	}

	public bool IsAdjustModeActive()
	{
		return FormMain.IsNetworkLoaded && (editCommand.Checked && editMode == MapControl.EditModes.Adjust);
	}

	/// <summary>
	/// Like IsEditModeActive, this does not require a loaded network.
	/// </summary>
	public bool IsTranslateModeActive()
	{
		return editCommand.Checked && editMode == MapControl.EditModes.Translate;
	}

	internal bool IsVideoRecording()
	{
		return recorder != null && recorder.IsRecording;
	}

	public bool IsAnimatePanelOpen()
	{
		return animateCommand.Checked && animateOverlay.Visible;
	}

	internal MapControl.EditModes GetEditMode()
	{
		return editMode;
	}

	/// <summary>
	/// Frames left to play, for example RangeEnd 100 with current value 40 gives 60. A current
	/// value past the end makes the result negative.
	/// </summary>
	public int GetRemainingFrames()
	{
		return AnimateControl.RangeEnd - AnimateControl.GetCurrentValue();
	}

	public int FrameCount = 5;

	public int DefaultStepDelay = 20;

	public MapControl()
	{
		// Order matters: InitPoiPanel must run before InitGisViewer, which adds poiPanel to the
		// viewer, and the viewer must exist before later steps use GisViewer.Parent.
		InitializeComponent();
		InitPoiPanel();
		InitGisViewer();
		InitOverviewViewer();
		InitializeToolbar();
		dragHandles = new List<MapControl.EditTarget>();
		editState = new MapControl.EditState();
		// Link keys compare case-insensitively, so names that differ only in case map to the same
		// entry.
		editState.LinkMap = new Dictionary<string, MapControl.LinkInfo>(StringComparer.InvariantCultureIgnoreCase);
		InitOverviewViewer();
		// One LayerSettings slot for each entry in AppConstants.ObjectTypeNames.
		gclass259_0 = new LayerSettings[AppConstants.ObjectTypeNames.Length];
		layerVisibility = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);
		highlightedTransects = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		// The colour presets are there before a project setup is read (an input file opened alone).
		ResetStyleDefaults();
		lblLocation.Text = "";
		lblDeltaX.Text = Localizer2.GetLocalizedString("2878");
		lblDeltaY.Text = Localizer2.GetLocalizedString("2879");
		((Control)txtMaxDistance).Text = "1";
		((Control)txtMaxDensifyDistance).Text = "1";
		AnimateControl.AttachMapControl(this);
		// At 50 ms, the play timer ticks about twenty times a second.
		playTimer = new Timer
		{
			Interval = 50
		};
		playTimer.Tick += new EventHandler(playTimer_Tick);
		((Control)pnlAnimate).Visible = false;
		GisViewer.BorderStyle = BorderStyle.None;
		stepBackCommand.Properties.TooltipHeading = false;
		stepBackCommand.Click += new CommandEventHandler(stepBackCommand_Click);
		moveCommand.Properties.TooltipHeading = false;
		moveCommand.Click += new CommandEventHandler(moveCommand_Click);
		stepForwardCommand.Properties.TooltipHeading = false;
		stepForwardCommand.Click += new CommandEventHandler(stepForwardCommand_Click);
		rewindCommand = new NCommand();
		rewindCommand.Properties.ImageInfo.Image = Resources.Stop24;
		rewindCommand.Properties.TooltipHeading = false;
		rewindCommand.Click += new CommandEventHandler(rewindCommand_Click);
		barAnimate.Commands.Add(rewindCommand);
		loopCommand = new NCommand();
		loopCommand.Properties.ImageInfo.Image = Resources.record24;
		loopCommand.Properties.TooltipHeading = false;
		// The record command is wired and added only if a network is already loaded when the
		// control is built, so loading one later does not add it.
		if (FormMain.IsNetworkLoaded)
		{
			loopCommand.Click += new CommandEventHandler(loopCommand_Click);
			barAnimate.Commands.Add(loopCommand);
		}
		GisMiniViewer.MouseMove += new MouseEventHandler(GISm_MouseMove);
		GisMiniViewer.MouseUp += new MouseEventHandler(pnlOverview_MouseUp);
		GisMiniViewer.BorderStyle = BorderStyle.None;
		pnlOverview.BringToFront();
		pnlOverview.Visible = false;
		// Dragging shows the same cursor as selecting.
		GisViewer.CursorForDrag = GisViewer.CursorForSelect;
		GisViewer.Editor.ShowPoints3D = false;
		Resize += new EventHandler(MapControl_Resize);
		InitializeCommandPanel();
		InitializeSplitPanel();
		InitializeMovePanel();
		InitializeEditModeMenu();
		BuildOutletPanel();
		snapControl = new SnapControl(GisViewer);
		// The recorder is shared with the overlay, and IsVideoRecording reads its state.
		recorder = new PCSWMM.Animate.Video();
		animateOverlay = new CellOverlayPanel(recorder);
		// The overlay sits beside the viewer in the same parent and fills it, starting hidden.
		GisViewer.Parent.Controls.Add(animateOverlay);
		animateOverlay.Dock = DockStyle.Fill;
		animateOverlay.Visible = false;
		pnlRotate.BackColor = Color.Transparent;
		pnlTranslate.BackColor = Color.Transparent;
		pnlSimplify.BackColor = (pnlDensify.BackColor = Color.Transparent);
		clipboard = new MapClipboard();
		popupSize = new NSize((float)clipboard.Width, (float)clipboard.Height);
		InitMapLegend();
		// Each BringToFront lifts a control above its siblings, so among controls sharing a
		// parent, the later calls end up on top.
		animateOverlay.BringToFront();
		legend.BringToFront();
		poiPanel.BringToFront();
		pnlAnimate.BringToFront();
		RefreshLocalizedUi(false);
		// The filter is registered here, so wheel handling starts as soon as the control exists.
		RegisterMessageFilter();
		Disposed += new EventHandler(MapControl_Disposed);
		// The slider is aligned with lblSnapLayer, and the apply button is placed 6 pixels to its
		// right.
		barStraighten.Location = new Point(lblSnapLayer.Location.X, barStraighten.Location.Y);
		btnStraighten.Location = new Point(barStraighten.Bounds.Right + 6, btnStraighten.Location.Y);
		((Nevron.UI.NRangeElement)barStraighten.TrackBarElement).ValueChanged += new EventHandler(OnStraightenValueChanged);
		btnStraighten.Click += new EventHandler(btnStraighten_Click);
		((Nevron.UI.NRangeElement)barStraighten.TrackBarElement).Maximum = 100;
		barStraighten.TrackBarElement.TickInfo = new NTickInfo(3, 10, TickStyle.BottomRight);
	}

	private void InitPoiPanel()
	{
		poiPanel = new PanelPOI();
		poiPanel.AllowDrop = true;
		poiPanel.BackColor = Color.Transparent;
		poiPanel.ForeColor = Color.FromArgb(0, 0, 0);
		poiPanel.Location = new Point(28, 28);
		poiPanel.Name = "pnlPOI";
		// The size goes through AppHelpers.ScaleDimensions, so the panel scales with display
		// settings.
		poiPanel.Size = AppHelpers.ScaleDimensions(398, 259);
		poiPanel.TabIndex = 0;
	}

	/// <summary>
	/// Property setup runs between SuspendLayout and ResumeLayout(false), so layout is not
	/// recalculated after each setting. Because Dock is Fill, the fixed Size is replaced once the
	/// parent lays out.
	/// </summary>
	private void InitGisViewer()
	{
		GisViewer = new PanningViewer();
		ViewerExtensions.ApplyMapRenderer(GisViewer);
		GisViewer.SuspendLayout();
		pnlMain.Controls.Add(GisViewer);
		((Panel)GisViewer).AutoSizeMode = AutoSizeMode.GrowAndShrink;
		GisViewer.BackColor = SystemColors.Window;
		GisViewer.BorderStyle = BorderStyle.Fixed3D;
		GisViewer.CausesValidation = false;
		GisViewer.Controls.Add(poiPanel);
		GisViewer.CS = CreateUnknownCoordinateSystem();
		GisViewer.CursorForZoomEx = Cursors.Default;
		GisViewer.CursorForZoom = Cursors.Default;
		GisViewer.CursorForUserDefined = Cursors.Default;
		GisViewer.CursorForSelect = Cursors.Default;
		GisViewer.CursorForEdit = Cursors.Default;
		GisViewer.CursorForDrag = Cursors.Default;
		GisViewer.Cursor = Cursors.Default;
		GisViewer.Dock = DockStyle.Fill;
		GisViewer.Location = new Point(0, 0);
		GisViewer.Mode = TGIS_ViewerMode.ZoomEx;
		GisViewer.MultiUserMode = TGIS_MultiUser.Default;
		GisViewer.Name = "GIS";
		GisViewer.RestrictedDrag = false;
		GisViewer.RotationAngle = 0d;
		GisViewer.ScaleAsFloat = 1d;
		GisViewer.SelectionColor = Color.Blue;
		GisViewer.SelectionTransparency = 50;
		GisViewer.Size = new Size(536, 363);
		GisViewer.TabIndex = 0;
		GisViewer.TemporaryScaleInternal = 0d;
		GisViewer.View3D = false;
		GisViewer.DelayedUpdate = 0;
		GisViewer.ResumeLayout(false);
	}

	/// <summary>
	/// Each call returns a new instance, so the main and overview viewers do not share one
	/// coordinate-system object.
	/// </summary>
	private TGIS_CSCoordinateSystem CreateUnknownCoordinateSystem()
	{
		return new TGIS_CSUnknownCoordinateSystem
		{
			DescriptionEx = null,
			ReversedCoordinates = false
		};
	}

	/// <summary>
	/// The overview viewer is not docked; its position and size are scaled by AppHelpers so it fits
	/// inside pnlOverview.
	/// </summary>
	private void InitOverviewViewer()
	{
		GisMiniViewer = new TGIS_ViewerWnd();
		pnlOverview.Controls.Add(GisMiniViewer);
		GisMiniViewer.BackColor = SystemColors.Window;
		GisMiniViewer.BorderStyle = BorderStyle.Fixed3D;
		GisMiniViewer.CS = CreateUnknownCoordinateSystem();
		GisMiniViewer.CursorForZoomEx = Cursors.Default;
		GisMiniViewer.CursorForZoom = Cursors.Default;
		GisMiniViewer.CursorForUserDefined = Cursors.Default;
		GisMiniViewer.CursorForSelect = Cursors.Default;
		GisMiniViewer.CursorForEdit = Cursors.Default;
		GisMiniViewer.CursorForDrag = Cursors.Default;
		GisMiniViewer.Cursor = Cursors.Default;
		GisMiniViewer.Location = AppHelpers.ScalePoint(8, 5);
		GisMiniViewer.MultiUserMode = TGIS_MultiUser.Default;
		GisMiniViewer.Name = "GISm";
		GisMiniViewer.RotationAngle = 0d;
		GisMiniViewer.ScaleAsFloat = 1d;
		GisMiniViewer.ScaleAsText = "1:1";
		GisMiniViewer.SelectionColor = Color.White;
		GisMiniViewer.Size = AppHelpers.ScaleDimensions(178, 129);
		GisMiniViewer.TabIndex = 5;
		GisMiniViewer.TemporaryScaleInternal = 0d;
		GisMiniViewer.View3D = false;
	}

	/// <summary>
	/// The legend goes into the viewer's parent so it can float above the map, and it starts
	/// hidden.
	/// </summary>
	private void InitMapLegend()
	{
		legend = new PCSWMM.Animate.MapLegend();
		GisViewer.Parent.Controls.Add(legend);
		legend.Visible = false;
	}

	/// <summary>
	/// Commits the current preview. It returns without doing anything when there are no working
	/// items or the slider is at 0. Otherwise it writes each smoother back, copies the smoothed
	/// vertices into UndoItems as the new baseline, and rebuilds the preview from that baseline.
	/// </summary>
	private void btnStraighten_Click(object sender, EventArgs e) {
		try {
			if (editState.RedoItems == null || editState.RedoItems.Count == 0 || ((Nevron.UI.NRangeElement)barStraighten.TrackBarElement).Value <= 0)
				return;
			// Computed once, so every item in the loop below uses the same decision.
			bool isSwmmLayer = mainForm.IsSwmmEngine() && mainForm.IsValidLayerType(editState.TargetLayerIndex);
			for (int i = 0; i < editState.RedoItems.Count; i++) {
				ShapeSmoother smoother = editState.RedoItems[i];
				smoother.WriteBack();
				// Attributes are refreshed only for a valid SWMM layer when the settings flag is
				// on, and this is called once per item.
				if (isSwmmLayer && mainForm.GetSettingsFlag()) {
					mainForm.RefreshAttributesAsync();
				}
				mainForm.RefreshStatusSafe(isSwmmLayer);
			}
			// Indexing UndoItems by the same j, k and l assumes each baseline item has the same
			// part and vertex counts as its working item.
			for (int j = 0; j < editState.RedoItems.Count; j++) {
				ShapeSmoother smoother = editState.RedoItems[j];
				for (int k = 0; k < smoother.Parts.Length; k++) {
					for (int l = 0; l < smoother.Parts[k].Count; l++) {
						editState.UndoItems[j].Parts[k][l] = smoother.Parts[k][l];
					}
				}
			}
			ApplyStraightenValues();
			mainForm.RefreshViewer();
		}
		catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Debounces the slider: each change restarts a 200 ms countdown, so the smoothing runs only
	/// after 200 ms with no further change. For example, five changes within 100 ms lead to a
	/// single run.
	/// </summary>
	private void OnStraightenValueChanged(object sender, EventArgs e) {
		// The timer is created on the first change and then reused.
		if (timer_1 == null) {
			timer_1 = new Timer();
			timer_1.Interval = 200;
			timer_1.Tick += new EventHandler(hoverTimer_Tick);
		}
		if (timer_1.Enabled)
			timer_1.Stop();
		timer_1.Start();
	}

	private void hoverTimer_Tick(object sender, EventArgs e) {
		// Stopping first makes each burst of slider changes produce only one run.
		timer_1.Stop();
		ApplyStraightenValues();
	}

	/// <summary>
	/// Rebuilds the preview from scratch. It returns silently unless both lists exist and have
	/// equal counts. It first restores every working vertex from the baseline at the same index,
	/// then applies one smoothing pass per slider step, so a value of 3 gives three passes and 0
	/// leaves the restored baseline. It does not write back; the stored geometry changes only
	/// through the apply button.
	/// </summary>
	private void ApplyStraightenValues() {
		try {
			if (editState.RedoItems == null || editState.UndoItems == null || editState.UndoItems.Count != editState.RedoItems.Count)
				return;
			for (int i = 0; i < editState.RedoItems.Count; i++) {
				ShapeSmoother smoother = editState.RedoItems[i];

				for (int j = 0; j < smoother.Parts.Length; j++) {
					for (int k = 0; k < smoother.Parts[j].Count; k++) {
						smoother.Parts[j][k] = editState.UndoItems[i].Parts[j][k];
					}
				}
			}
			int num = ((Nevron.UI.NRangeElement)barStraighten.TrackBarElement).Value;
			if (num > 0) {
				for (int l = 0; l < num; l++) {
					// Parallel.ForEach returns only after every item has finished, so the passes
					// run one after another while the items within a pass are smoothed
					// concurrently, each delegate working on its own item.
					System.Threading.Tasks.Parallel.ForEach(editState.RedoItems, delegate (ShapeSmoother item) {
						item.SmoothVertices();
					});
				}
			}
			// Redraws the map so the preview appears at once.
			GisViewer.Refresh();
		}
		catch (Exception exception) {
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}
}
