/*
 * Hosts the GIS map view and connects several shared services to the main form. A side list
 * control moves between a left panel inside this control (DockList) and an outside host control
 * (HostList), and a flag records which of the two holds it. Map favorites live in the main form's
 * saved-map dictionary. Adding, importing, renaming and deleting all edit that dictionary, refresh
 * the favorite selector where needed, and persist through SaveAll. As a message filter, the
 * control routes key and mouse-wheel messages to the main form before normal dispatch, and it
 * copies legend settings into the on-map legend and reads them back.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Animate;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;
using Control = System.Windows.Forms.Control;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
	/// <summary>
	/// Standard Win32 message ids for key down, key up, system key down and mouse wheel;
	/// PreFilterMessage compares each incoming message against them.
	/// </summary>
	private const int WM_KEYDOWN = 0x0100;

	private const int WM_KEYUP = 0x0101;

	private const int WM_SYSKEYDOWN = 0x0104;

	private const int WM_MOUSEWHEEL = 0x020A;

	private const int DefaultSpacing = 75;

	private DraggableTab tab;

	/// <summary>
	/// The list control that DockList places in pnlLeft and HostList places in hostControl; both
	/// methods do nothing while it is null.
	/// </summary>
	private Control sideControl;

	private Control hostControl;

	/// <summary>
	/// True after DockList puts the list in pnlLeft and false after HostList returns it to the
	/// host; IsListDocked reads it.
	/// </summary>
	private bool hasPendingChange;

	internal const string MassPrefix = "Mass ";

	private static string cachedLabel;

	private static string defaultLabel;

	private const int DefaultIndex = 0;

	private const int ModeTarget = 1;

	private const int BorderGap = 2;

	private Dictionary<EditModes, string> editModeNames;

	private const string OverviewLayerName = "Overview";

	internal const string AnimationCategory = "Animation";

	private const string HideNonSwmmLayersText = "Hide non_SWMM5 layers";

	private const string SubcatFunctionKey = "Subcat Fn";

	private const string SubcatSchemeKey = "Subcat Scheme";

	private const string SubcatThresholdKey = "Subcat Thresh";

	private const string NodesFunctionKey = "Nodes Fn";

	private const string NodesSchemeKey = "Nodes Scheme";

	private const string NodesThresholdKey = "Nodes Thresh";

	private const string NodesSizeCaption = "Nodes Size";

	private const string LinksFunctionKey = "Links Fn";

	private const string LinksSchemeKey = "Links Scheme";

	private const string LinksThresholdKey = "Links Thresh";

	private const string LinksAbsValuesKey = "Links Abs Values";

	private const string LinksSizeKey = "Links Size";

	private const string AnimateDepthKey = "Animate Depth";

	private const string Scheme2DKey = "2D Scheme";

	private const string Threshold2DKey = "2D Thresh";

	private const string AnimateVectorKey = "Animate Vector";

	private const string VectorSchemeKey = "Vector Scheme";

	private const string VectorThresholdKey = "Vector Thresh";

	private const string VectorSizeKey = "Vector Size";

	internal const string MapOptionsSection = "Map Options";

	private const string ArrowStyleName = "Arrow Style";

	private const string Include2DLinksKey = "Include 2D links";

	private const string ArrowSizeName = "Arrow Size";

	private const string DrawTransectKey = "Draw Transect";

	private const string TransectColorKey = "Transect Color";

	private const string ShowPoiKey = "Show POI";

	internal const string FloodingAnalysisSection = "Flooding Analysis";

	private const string ShowEditBrowserKey = "Show Edit Browser";

	private const string CheckCsLabel = "Check CS";

	private const string SetDefaultCsLabel = "Set DefaultCS";

	private static string[] cachedNames;

	private const int DefaultStep = 1;

	private static string labelText1;

	private static string labelText2;

	private static string labelText3;

	private static string labelText4;

	private static string labelText5;

	private static string labelText6;

	internal const string TimeSeriesPrefix = "TS_";

	private static FieldCatalog.FieldDefinition[] fieldList1;

	public const int FirstGroupCount = 3;

	public const int FirstGroupStart = 1;

	private static FieldCatalog.FieldDefinition[] fieldList2;

	private static string cachedText;

	private static FieldCatalog.FieldDefinition field1;

	private static FieldCatalog.FieldDefinition field2;

	private static FieldCatalog.FieldDefinition field3;

	private static FieldCatalog.FieldDefinition[] fieldList3;

	public const int SecondGroupCount = 3;

	public const int SecondGroupSize = 4;

	public const int SecondGroupStart = 1;

	private static string lastLayerKey;

	private static string cachedValue;

	private static FieldCatalog.FieldDefinition[] fieldList4;

	public const int IndexTwo = 2;

	private const int IndexThree = 3;

	public const int IndexFour = 4;

	public const int IndexFive = 5;

	public const int IndexSix = 6;

	private static string cachedCaption;

	/// <summary>
	/// Owner of the saved maps, settings and key handlers; every favorite operation and all key
	/// routing go through it.
	/// </summary>
	private FormMain mainForm;

	public FieldCatalog.FieldDefinition[] FieldSet1;

	public FieldCatalog.FieldDefinition[] FieldSet2;

	public FieldCatalog.FieldDefinition[] FieldSet3;

	public FieldCatalog.FieldDefinition[] FieldSet4;

	internal const int DepthFunctionIndex = 0;

	internal const int OutflowFunctionIndex = 1;

	internal const int ActiveFunctionIndex = 2;

	internal FunctionType depthFunction;

	internal FunctionType outflowFunction;

	internal FunctionType activeFunction;

	internal int functionCount;

	private TGIS_LayerVector workLayer;

	private List<CellSource> animatedShapes;

	private CellSource selectedJunction;

	public LayerSettings[] LayerSettingsItems;

	private LayerSettings primarySettings;

	private LayerSettings secondarySettings;

	private Dictionary<string, bool> layerVisibility;

	public bool AllowEdit;

	internal DateTime[] TimeSteps;

	private System.Windows.Forms.Timer playTimer;

	private Dictionary<long, TimeSeriesType>[] seriesByLayer;

	private bool hasPendingChanges;

	private Dictionary<long, TimeSeriesType> elevationSeries;

	public List<LayerStyle> tracedPointSequences;

	public Dictionary<string, string> highlightedTransects;

	private NLineControl separator0;

	private NLineControl separator1;

	private NLineControl separator2;

	private NLineControl separator3;

	private Panel spacer0;

	private Panel spacer1;

	private Panel spacer2;

	private Panel spacer3;

	private StyledToolbar toolbar0;

	private StyledToolbar toolbar1;

	private StyledToolbar toolbar2;

	private StyledToolbar toolbar3;

	private StyledToolbar toolbar4;

	private StyledToolbar toolbar5;

	private StyledToolbar ImportExport;

	private StyledToolbar toolbar6;

	private StyledToolbar toolbar7;

	internal StyledToolbar Commands;

	private NCommand saveCommand;

	private NCommand command1;

	private NCommand command2;

	private NCommand command3;

	private NCommand command4;

	private NCommand command5;

	private NCommand command6;

	private NCommand command7;

	private NCommand command8;

	private NCommand command9;

	private NCommand command10;

	private NCommand command11;

	private NCommand command12;

	private NCommand command13;

	private NCommand command14;

	internal NCommand command15;

	internal NCommand editCommand;

	internal NCommand drawCommand;

	internal NCommand command18;

	private NCommand command19;

	internal NCommand command20;

	internal NCommand command21;

	internal NCommand command22;

	internal NCommand command23;

	internal NCommand command24;

	internal NCommand command25;

	private NCommand command26;

	private NCommand command27;

	private NCommand command28;

	private NCommand command29;

	private NCommand command30;

	private NCommand command31;

	private NCommand clipboardCommand;

	private NCommand command33;

	private NCommand discardCommand;

	internal NCommand command35;

	private NCommand command36;

	internal NCommand animateCommand;

	private NCommand command38;

	private NCommand command39;

	private NCommand exitEditCommand;

	private NCommand command41;

	private NCommand command42;

	private NCommand command43;

	private NCommand command44;

	internal NCommand command45;

	internal NCommand command46;

	private TimedContextMenu contextMenu;

	private NCommand command47;

	private NCommand command48;

	private NCommand command49;

	private NCommand command50;

	private NCommand command51;

	private NCommand command52;

	private NCommand legendCommand;

	private PCSWMM.Animate.MapLegend legend;

	private NCommand command54;

	private NCommand command55;

	private NCommand command56;

	private NCommand command57;

	private NCommand command58;

	private NCommand command59;

	private NCommand command60;

	private NCommand command61;

	private NCommand command62;

	private NCommand command63;

	private NCommand command64;

	private NCommand command65;

	private NCommand command66;

	private NCommand command67;

	private NCommand command68;

	private NCommand command69;

	private NCommand command70;

	private NCommand command71;

	private NCommand command72;

	private NCommand command73;

	private MapClipboard clipboard;

	private Nevron.GraphicsCore.NSize popupSize;

	private TGIS_Shape currentShape;

	private TGIS_Extent savedExtent;

	private NUIPanel commandPanel;

	private StyledToolbar commandToolbar;

	private NCommand navigateCommand;

	private NCommand digitizeCommand;

	private NCommand finishShapeCommand;

	private NCommand cancelShapeCommand;

	private NCommand undoCommand;

	internal NCommand popupButtonCommand;

	private NCommand showPointNumbersCommand;

	private NCommand dissolveCommand;

	private SnapControl snapControl;

	private System.Windows.Forms.Label statusLabel;

	private string lastText;

	private NCheckBox overlayCheckBox;

	private NUIPanel splitPanel;

	private FormShapeSplit shapeSplitForm;

	private StyledToolbar splitToolbar;

	private NCommand navigateToolCommand;

	private NCommand digitizeToolCommand;

	private NCommand confirmSplitCommand;

	private NCommand cancelSplitCommand;

	private NCheckBox splitLayerCheckBox;

	private List<EditTarget> dragHandles;

	private EditState editState;

	private bool forceRedraw;

	private NCommand pickOriginCommand;

	private NCommand lineSnapCommand;

	private NCommand pickRotateCommand;

	private TGIS_Point firstPoint;

	private TGIS_Point secondPoint;

	private NUIPanel infoPanel;

	private System.Windows.Forms.Label infoLabel;

	private NCommand command89;

	private string pendingName;

	private string statusMessage;

	/// <summary>
	/// Set by RefreshFavorites for the whole reload and selection and cleared in its finally block.
	/// </summary>
	private bool isProcessingMouse;

	private bool isInitialized;

	private NCommand rewindCommand;

	private NCommand loopCommand;

	private Video recorder;

	private CellOverlayPanel animateOverlay;

	private Control11 polygonOverlay;

	private bool isEnabled;

	private StyledToolbar editToolbar;

	private NCommand applyEditCommand;

	private EditModes editMode;

	private NCommand command93;

	private NCommand command94;

	private NCommand command95;

	private NCommand command96;

	private NCommand command97;

	private NCommand command98;

	private NCommand command99;

	private NCommand command100;

	private NCommand command101;

	private NCommand command102;

	private NCommand command103;

	private NCommand closeSplitCommand;

	private NCommand command105;

	private ProfileSelector favoriteSelector;

	private System.Windows.Forms.Label hintLabel;

	internal TGIS_ViewerWnd GisViewer;

	internal TGIS_ViewerWnd GisMiniViewer;

	private PanelPOI poiPanel;

	private System.Windows.Forms.Timer hoverTimer;

	private Stack<EditOperation> undoStack;

	private int lastLeft;

	private int lastTop;

	private int lastWidth;

	private int lastHeight;

	private Dictionary<string, bool> layerStates;

	private TGIS_Extent previousExtent;

	internal bool saveLayersFirst;

	internal bool exportAfterRun;

	internal bool hasPendingRedraw;

	internal bool includeReport;

	internal bool openResultsAfter;

	internal string modelFilePath;

	private StringBuilder reportBuilder;

	private Point lastScreenPoint;

	private TGIS_Point lastMapPoint;

	private ViewStateSnapshot busyIndicator;

	private DateTime lastClickTime;

	private IContainer components;

	private NCommand stepBackCommand;

	private NCommand moveCommand;

	private NCommand stepForwardCommand;

	internal StyledToolbar barAnimate;

	internal Configure AnimateControl;

	internal System.Windows.Forms.Label lblTime;

	internal System.Windows.Forms.Label lblLocation;

	private ToolbarDecorator toolbarDecorator;

	private NDecorator pnlOverview;

	private NUIPanel pnlMain;

	private NUIPanel pnlMove;

	private System.Windows.Forms.Label lblMode;

	private System.Windows.Forms.Label lblLayer;

	private ComboBoxWithDefaultText cmbSnapLayers;

	private System.Windows.Forms.Label lblSnapLayer;

	private CaptionTextBox txtSnapDist;

	private System.Windows.Forms.Label lblSnapDist;

	private Panel pnlRotate;

	private System.Windows.Forms.Label label5;

	private CaptionTextBox txtDeg;

	private System.Windows.Forms.Label label4;

	private CaptionTextBox txtY;

	private CaptionTextBox txtX;

	private System.Windows.Forms.Label label2;

	private NButton btnRotate;

	private Panel pnlTranslate;

	private StyledToolbar barTarget;

	private StyledToolbar barBase;

	private System.Windows.Forms.Label lblDeltaY;

	private CaptionTextBox txtDifferenceY;

	private CaptionTextBox txtDifferenceX;

	private System.Windows.Forms.Label lblDeltaX;

	private System.Windows.Forms.Label label12;

	private CaptionTextBox txtTargetY;

	private CaptionTextBox txtTargetX;

	private NButton btnTranslate;

	private System.Windows.Forms.Label label8;

	private System.Windows.Forms.Label label9;

	private CaptionTextBox txtBaseY;

	private CaptionTextBox txtBaseX;

	private System.Windows.Forms.Label label11;

	private StyledToolbar barCenter;

	private NCheckBox chkReverse;

	private NUIPanel pnlLeft;

	private ClickJumpTrackBar barStraighten;

	private NButton btnStraighten;

	private Panel pnlSimplify;

	private NButton btnSimplify;

	private System.Windows.Forms.Label lblMaxDistance;

	private CaptionTextBox txtMaxDistance;

	private System.Windows.Forms.Label lblLayerToSimplify;

	private System.Windows.Forms.Label lblUnits;

	private NButton btnUndoSimplify;

	private Panel pnlDensify;

	private NButton btnUndoDensify;

	private System.Windows.Forms.Label lblLayerToDensify;

	private System.Windows.Forms.Label lblDencifyUnits;

	private NButton btnDensify;

	private System.Windows.Forms.Label lblMaxDensifyDistance;

	private CaptionTextBox txtMaxDensifyDistance;

	private NUIPanel pnlAnimate;

	public DraggableTab Tab {
		get {
			return tab;
		}
		set {
			tab = value;
		}
	}

	/// <summary>
	/// Exposes the side list that DockList and HostList move between the two parents.
	/// </summary>
	public System.Windows.Forms.Control List {
		get {
			return sideControl;
		}
		set {
			sideControl = value;
		}
	}

	public System.Windows.Forms.Control Host {
		get {
			return hostControl;
		}
		set {
			hostControl = value;
		}
	}

	/// <summary>
	/// Reports the flag kept by DockList and HostList, so it stays false until the first DockList
	/// call.
	/// </summary>
	internal bool IsListDocked()
	{
		return hasPendingChange;
	}

	/// <summary>
	/// Moves the side list into pnlLeft at the given width. hidePanel runs only when this control's
	/// top-level form is the main form, so nothing outside is hidden while the control sits in
	/// another window. The list is reparented only if it is not already in pnlLeft, and it is first
	/// removed from any old parent; repeated calls just resize it.
	/// </summary>
	public void DockList(Action hidePanel, int width)
	{
		if (TopLevelControl == mainForm && hidePanel != null) {
			hidePanel();
		}
		if (sideControl != null) {
			hasPendingChange = true;
			if (sideControl.Parent != pnlLeft) {
				if (sideControl.Parent != null) {
					sideControl.Parent.Controls.Remove(sideControl);
				}
				sideControl.Dock = DockStyle.None;
				pnlLeft.Controls.Add(sideControl);
			}
			pnlLeft.Width = width;
			pnlLeft.Visible = true;
			// The list starts one pixel left of and above the panel and is one pixel wider: with
			// width 200 the panel is 200 wide and the list spans x = -1 to 200, so its left and
			// top edges fall outside the visible panel.
			sideControl.Location = new Point(-1, -1);
			sideControl.Width = width + 1;
			LayoutMainPanels();
		}
	}

	/// <summary>
	/// Returns the side list to hostControl and hides pnlLeft. showPanel runs whenever it is given,
	/// even when the list or host is null and nothing else happens.
	/// </summary>
	public void HostList(Action showPanel)
	{
		if (showPanel != null) {
			showPanel();
		}
		if (sideControl != null && hostControl != null) {
			hasPendingChange = false;
			pnlLeft.Visible = false;
			// Reparenting, fill docking and the project list refresh happen only when the list is
			// not already in the host; BringToFront runs either way so the list lies above the
			// host's other children.
			if (sideControl.Parent != hostControl) {
				if (sideControl.Parent != null) {
					sideControl.Parent.Controls.Remove(sideControl);
				}
				hostControl.Controls.Add(sideControl);
				sideControl.Dock = DockStyle.Fill;
				mainForm.ProjectCtrl.RefreshList();
			}
			sideControl.BringToFront();
			if (GisViewer.Dock != DockStyle.Fill) {
				GisViewer.Dock = DockStyle.Fill;
			}
			LayoutMainPanels();
		}
	}

	public bool AddFavorite(BaseFavorite favorite)
	{
		if (favorite == null) {
			return false;
		}
		// Returns false for null, for anything other than a MapFavorite, and for a name already
		// saved. An existing map is never replaced here. A new map is a change to save, as a
		// deleted or imported one is.
		if (favorite is MapFavorite mapFavorite && !mainForm.GetSavedMaps().ContainsKey(favorite.Name)) {
			mainForm.GetSavedMaps().Add(favorite.Name, mapFavorite);
			mainForm.SaveAll();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unchecks the legend command together with hiding the legend, so the toggle state matches
	/// what is shown.
	/// </summary>
	internal void HideMapLegend()
	{
		legendCommand.Checked = false;
		legend.Visible = false;
	}

	/// <summary>
	/// Lets the user pick a project, reads its saved maps and merges the chosen ones into the main
	/// form's saved maps. Any error shows the error dialog, and the file dialog is disposed in
	/// every case.
	/// </summary>
	public void ImportFavorites()
	{
		OpenFileDialog openFileDialog = new OpenFileDialog();
		try {
			openFileDialog.Filter = Localizer2.GetLocalizedString("2094");
			openFileDialog.Title = Localizer2.GetLocalizedString("9089");
			openFileDialog.InitialDirectory = mainForm.GetSettings().GetFolder(40);
			if (openFileDialog.ShowDialog() == DialogResult.OK) {
				string fileName = openFileDialog.FileName;
				string text = null;
				// Imported names are keyed case-insensitively, so two entries that differ only in
				// case count as one name.
				Dictionary<string, MapFavorite> imported = new Dictionary<string, MapFavorite>(StringComparer.InvariantCultureIgnoreCase);
				ProjectFile project = new ProjectFile(fileName, false);
				// A project database is read when present; the ini file is used only when there is
				// no database, and with neither the dictionary stays empty.
				if (File.Exists(project.DatabasePath)) {
					project.LoadRecordSets(imported);
				} else if (File.Exists(project.IniFilePath)) {
					MapFavorite.LoadFromSettings(new IniFile(project.IniFilePath), imported);
				}
				// The project's folder is stored in the same settings slot used for
				// InitialDirectory, even when nothing is found there.
				mainForm.GetSettings().SetFolder(40, project.BaseDirectory);
				// An empty result shows a message naming the project and ends the import without
				// the selection dialog.
				if (imported.Count == 0) {
					text = string.Format(Localizer2.GetLocalizedString("9090"), project.ProjectName);
					FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
				} else {
					Dictionary<string, MapFavorite> savedMaps = mainForm.GetSavedMaps();
					// names fixes an order for the imported keys, so the indices the selection
					// dialog returns map back to names.
					List<string> names = new List<string>();
					foreach (string item in imported.Keys) {
						names.Add(item);
					}
					text = Localizer2.GetLocalizedString("9091");
					FormImportSaved formImportSaved = new FormImportSaved(names, project.ProjectName, text, mainForm);
					if (formImportSaved.ShowDialog() == DialogResult.OK) {
						string value = "";
						bool overwriteAll = false;
						bool skipAll = false;
						int replacedCount = 0;
						int addedCount = 0;
						for (int i = 0; i < formImportSaved.SelectedIndices.Count; i++) {
							int index = formImportSaved.SelectedIndices[i];
							// Indices outside names are skipped instead of throwing.
							if (index < 0 || index >= names.Count) {
								continue;
							}
							value = names[index];
							// On a name that is already saved: overwriteAll replaces without
							// asking, skipAll skips without asking, and otherwise the user is
							// asked. Yes replaces this one, Yes to all replaces it and every later
							// collision, No skips it, and No to all skips it and every later
							// collision. A replacement is Remove then Add, because Add throws on
							// an existing key.
							if (savedMaps.ContainsKey(value)) {
								if (overwriteAll) {
									imported.TryGetValue(value, out MapFavorite favorite);
									if (favorite != null) {
										savedMaps.Remove(value);
										savedMaps.Add(value, favorite);
										replacedCount++;
									}
								} else {
									if (skipAll) {
										continue;
									}
									text = Localizer2.GetLocalizedString("9092");
									DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(text, value), formImportSaved.Text, MessageButtons.YesNoToAll, MessageBoxIcon.Question);
									if (dlgResult == DlgResult.Yes2All) {
										overwriteAll = true;
									} else {
										if (dlgResult == DlgResult.No2All) {
											skipAll = true;
											continue;
										}
										if (dlgResult == DlgResult.No) {
											continue;
										}
									}
									imported.TryGetValue(value, out MapFavorite favorite);
									if (favorite != null) {
										savedMaps.Remove(value);
										savedMaps.Add(value, favorite);
										replacedCount++;
									}
								}
								// A colliding name never falls through to the plain add below,
								// whichever way it was settled.
								continue;
							}
							// Names not yet saved are added directly and counted separately from
							// replacements.
							imported.TryGetValue(value, out MapFavorite newFavorite);
							if (newFavorite != null) {
								savedMaps.Add(value, newFavorite);
								addedCount++;
							}
						}
						// The selector refresh, the summary and the save happen only when at least
						// one map was added or replaced; if every pick was skipped, nothing
						// changes.
						if (addedCount > 0 || replacedCount > 0) {
							// The current selector text is kept so the same entry is selected
							// again after the reload.
							value = favoriteSelector.Text;
							RefreshFavorites(value);
							text = "";
							if (addedCount > 0) {
								text = Localizer2.GetLocalizedString("9093");
								text = string.Format(text, addedCount);
							}
							if (replacedCount > 0) {
								string arg = Localizer2.GetLocalizedString("9094");
								// With both counts set the summary has two lines; for example, 2
								// added and 1 replaced give the added line, a line break, then the
								// replaced line.
								text = ((text.Length != 0) ? (text + "\r\n" + string.Format(arg, replacedCount)) : string.Format(arg, replacedCount));
							}
							FormMessage.ShowTextWithCaptionAndIcon(text, formImportSaved.Text, MessageBoxIcon.Asterisk);
							mainForm.SaveAll();
						}
					}
					formImportSaved.Dispose();
				}
			}
		} catch (Exception e) {
			AppHelpers.ShowErrorDialog(e, null);
		} finally {
			openFileDialog.Dispose();
		}
	}

	/// <summary>
	/// Reloads the favorite list and selects name. isProcessingMouse stays true for the whole
	/// reload, and the finally block clears it even when an error is shown.
	/// </summary>
	public void RefreshFavorites(string name)
	{
		try {
			isProcessingMouse = true;
			ReloadFavorites();
			favoriteSelector.SelectItem(name);
		} catch (Exception e) {
			AppHelpers.ShowErrorDialog(e, null);
		} finally {
			isProcessingMouse = false;
		}
	}

	public void Delete(string name)
	{
	}

	public string GetOverwriteCaption()
	{
		return Localizer2.GetLocalizedString("9095");
	}

	public string GetSkipCaption()
	{
		return Localizer2.GetLocalizedString("9096");
	}

	/// <summary>
	/// Checks a save under newName against the saved maps and makes room for it. It only removes
	/// entries: it returns true when the save may go on and false when the user declines to
	/// overwrite. Example: renaming A to B while B exists asks once; Yes removes both A and B, No
	/// keeps both and returns false. Saving A again under A asks nothing and changes nothing, and
	/// renaming A to a free name removes A without asking.
	/// </summary>
	public bool ConfirmFavoriteRename(string oldName, string newName, bool isNew)
	{
		if (mainForm.GetSavedMaps().ContainsKey(newName)) {
			if (isNew || oldName != newName) {
				string text = string.Format(Localizer2.GetLocalizedString("1302"), newName);
				// The dialog caption is the overwrite caption for a new favorite and the skip
				// caption for a rename.
				string text2 = ((!isNew) ? GetSkipCaption() : GetOverwriteCaption());
				if (FormMessage.ShowTextWithKindCaption(text, text2, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes) {
					return false;
				}
				if (isNew) {
					mainForm.GetSavedMaps().Remove(newName);
				} else {
					mainForm.GetSavedMaps().Remove(oldName);
					mainForm.GetSavedMaps().Remove(newName);
				}
			}
		} else if (!isNew && oldName != newName) {
			mainForm.GetSavedMaps().Remove(oldName);
		}
		return true;
	}

	/// <summary>
	/// Asks once for the whole list, then removes each named favorite that is still saved and skips
	/// names already gone. The caption is the favorite manager's title when the selector shows one,
	/// otherwise null.
	/// </summary>
	public bool DeleteFavorites(List<BaseFavorite> favorites)
	{
		string text;
		string caption = null;
		if (favoriteSelector.GetContent() != null && favoriteSelector.GetContent() is FavoriteManager favoriteManager) {
			caption = favoriteManager.Title;
		}
		// Exactly one item is named in the message; any other count, zero included, uses the count
		// message, so favorites[0] is read only when it exists.
		text = ((favorites.Count != 1) ? string.Format(Localizer2.GetLocalizedString("9098"), favorites.Count) : string.Format(Localizer2.GetLocalizedString("9097"), favorites[0].Name));
		if (FormMessage.ShowTopMostWithCaption(text, caption, MessageButtons.YesNo, MessageBoxIcon.Question, true) != DlgResult.Yes) {
			return false;
		}
		for (int i = 0; i < favorites.Count; i++) {
			if (mainForm.GetSavedMaps().ContainsKey(favorites[i].Name)) {
				mainForm.GetSavedMaps().Remove(favorites[i].Name);
			}
		}
		// After removal the selector reloads with its current text selected and the change is
		// saved; a declined confirmation changes nothing and returns false.
		RefreshFavorites(favoriteSelector.Text);
		mainForm.SaveAll();
		return true;
	}

	/// <summary>
	/// The rename and delete checks both answer false unconditionally; the IFavoriteStore IsEmpty
	/// and IsValid members return these values.
	/// </summary>
	public bool CanRenameFavorite()
	{
		return false;
	}

	public bool CanDeleteFavorite()
	{
		return false;
	}

	/// <summary>
	/// Builds a favorite from the current map state through MapFavorite.CaptureCurrent;
	/// IFavoriteStore.GetSelected returns it.
	/// </summary>
	public BaseFavorite CreateFavorite()
	{
		return MapFavorite.CaptureCurrent();
	}

	/// <summary>
	/// Each explicit IFavoriteStore member below forwards to one public method above, under a
	/// different name: GetName returns the overwrite caption, GetPath the skip caption, Save runs
	/// ConfirmFavoriteRename, LoadList runs DeleteFavorites, Rename refreshes the selector and
	/// Reset starts an import.
	/// </summary>
	bool IFavoriteStore.TryAdd(BaseFavorite favorite)
	{
		return AddFavorite(favorite);
	}

	void IFavoriteStore.Rename(string name)
	{
		RefreshFavorites(name);
	}

	string IFavoriteStore.GetName()
	{
		return GetOverwriteCaption();
	}

	string IFavoriteStore.GetPath()
	{
		return GetSkipCaption();
	}

	bool IFavoriteStore.Save(string oldName, string newName, bool isNew)
	{
		return ConfirmFavoriteRename(oldName, newName, isNew);
	}

	bool IFavoriteStore.LoadList(List<BaseFavorite> favorites)
	{
		return DeleteFavorites(favorites);
	}

	bool IFavoriteStore.IsEmpty()
	{
		return CanRenameFavorite();
	}

	bool IFavoriteStore.IsValid()
	{
		return CanDeleteFavorite();
	}

	BaseFavorite IFavoriteStore.GetSelected()
	{
		return CreateFavorite();
	}

	void IFavoriteStore.Reset()
	{
		ImportFavorites();
	}

	/// <summary>
	/// Sees each message of the application's message loop before dispatch; returning true would
	/// stop it there. Key messages are always passed on after the main form has seen them.
	/// </summary>
	public bool PreFilterMessage(ref Message message) {
		// For the mouse wheel, the result of FocusControlUnderCursor decides whether dispatch goes
		// on.
		if (message.Msg == WM_MOUSEWHEEL) {
			return FocusControlUnderCursor(message);
		}
		if (message.Msg == WM_KEYDOWN || message.Msg == WM_SYSKEYDOWN) {
			var e = BuildKeyEventArgs(message);
			// Key presses go to the map handler only while the main form can take focus and is the
			// active form; otherwise, for example while another window is active, they go to the
			// background handler.
			if (mainForm.CanFocus && Form.ActiveForm == mainForm) {
				mainForm.ProcessMapKeyDown(e);
			} else {
				mainForm.ProcessBackgroundKeyDown(e);
			}
			return false;
		}
		if (message.Msg == WM_KEYUP) {
			var e = BuildKeyEventArgs(message);
			// On key release outside the active main form, Page Up maximizes the run window and
			// Page Down restores it, and other keys are ignored. Inside the active main form the
			// release goes to HandleKeyDown.
			if (!mainForm.CanFocus || Form.ActiveForm != mainForm) {
				if (e.KeyCode == Keys.Prior) {
					mainForm.SetRunWindowMaximized(true);
				} else if (e.KeyCode == Keys.Next) {
					mainForm.SetRunWindowMaximized(false);
				}
			} else {
				mainForm.HandleKeyDown(e);
			}
		}
		return false;
	}

	/// <summary>
	/// Copies the given settings into the on-map legend, persists them with SaveProps, then writes
	/// the legend's properties back into legendSettings, so the caller's object ends up matching
	/// what the legend holds after saving.
	/// </summary>
	internal void ApplyLegendToLayer(MapLegend legendSettings)
	{
		legendSettings.CopyTo(legend);
		legend.SaveProps();
		legend.ApplyPropsTo(legendSettings);
	}
}
