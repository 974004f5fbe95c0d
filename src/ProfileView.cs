/*
 * A WinForms user control that shows a profile drawing panel with an animation toolbar, and also
 * serves as the store behind a list of saved profile favorites. The static constructor loads
 * localized captions into static fields. The instance constructor then builds the drawing panel,
 * the animation control and the separator, wires the mouse and command handlers, and ends by
 * calling RefreshCaptions, which fills the remaining text and sets mainForm from
 * AppContext.MainForm when it is null. The favorite methods read and change the active project's
 * Profiles dictionary through mainForm. The speed button builds a popup panel the first time it is
 * used; the panel's slider and check box mirror PlaybackSpeed and LoopEnabled.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Animate;
using PCSWMM.User_Controls;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK.WinForms;


public partial class ProfileView : UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{


  #region Static Variables

  /// <summary>
  /// Cache of the four tooltip hint strings for the animation commands. It stays null until
  /// GetTooltipHints builds it, and LoadStrings sets it back to null.
  /// </summary>
  private static string[] ColumnNames;
  /// <summary>
  /// Cache of the reserved profile name returned by GetReservedName. Null means it has not been
  /// read yet; LoadStrings sets it back to null.
  /// </summary>
  private static string CachedStatusText;
  private const int DefaultPageSize = 1;

  /// <summary>
  /// Localized captions set by LoadStrings. The static constructor runs LoadStrings once, so these
  /// are filled before any instance constructor copies them onto commands.
  /// </summary>
  private static string CaptionTitle;
  private static string CaptionOptions;
  private static string CaptionAnimate;
  private static string CaptionPlay;
  private static string CaptionStop;
  private static string CaptionLoop;
  private static string CaptionHelp;
  private const string ShowOverviewKey = "ShowOverview";
  private const string OverviewPositionKey = "Overview Position";
  internal const float ExaggerationFactor = 1.20000f;
  internal const float BaseZoom = 2.00000f;

  #endregion

  public DraggableTab Tab { get; set; }
  private StyleInfo[] styles;



  #region Variables

  public Control List { get; set; }

  public Control Host { get; set; }

  internal const int MaxVisibleRows = 8;
  public const float Gravity = 9.807f;
  public const float GravityImperial = 32.177f;
  public const int PrecisionDigits = 3;
  private static bool isInitialized = true;
  public const int DefaultPlaybackSteps = 3;
  internal const int DefaultPanelCount = 1;

  internal SeriesData2 seriesData;

  internal bool Rendering;

  internal bool IncludeFileName;


  internal bool IncludeFileDate;

  internal FormMain mainForm;

  private ProfileRenderer currentProfile;

  internal ProfileRenderer[] profileRenderers;
  public DateTime[] FrameTimes;
  public long ElapsedTicks;

  public bool IsDirty;
  public bool IsPlaybackEnabled;
  internal bool IsPlaying;
  private bool leftButtonDown;
  private bool isDragging;
  public bool CanDragInElevation;
  public bool CanDragOutElevation;
  private bool IsDraggingInStart;
  private bool IsDraggingOutStart;
  private bool IsDraggingOutOffset;
  private bool IsDraggingInOffset;
  private bool IsDraggingInElevation;
  private bool IsDraggingOutElevation;
  internal bool isFocused;
  private bool isDirty;

  private bool RequiresDelay;
  private float MouseDownX, MouseDownY, LastMouseX, LastMouseY;
  private Point MouseDownPoint;

  internal string FileNameText, FolderText, DescriptionText, NameText, TitleText, MessageText, SourceText;

  private Thread workerThread;

  private float InOffsetBase, OutOffsetBase, ElevationAtDragStart, InvertElevIn, InvertElevOut, DragStartValue;

  /// <summary>
  /// Created empty in the constructor, with SnapshotCount set to 0 at the same point.
  /// </summary>
  private List<DragSnapshot> DragSnapshots;
  private int SnapshotCount;
  public bool IsOverviewVisible;
  internal string LastElementId;
  internal string LastNodeId;
  internal string ProfileTagText;
  internal string HoverItemName;
  internal bool HoverState;
  internal bool isOverviewEnabled;
  #endregion

  #region Animation Variables

  private ItemState3 itemState;
  private NCommand CommandInfo;
  private NCommand CommandHelp;
  private NCommand CommandRefresh;
  private NCommand CommandDescribe;
  private Cursor DragCursor;
  private Cursor cursorZoom;
  private Cursor HoverCursor;
  private NCommand CommandSettings;
  private NCommand CommandReset;
  private NCommand CommandCopy;
  private NCommand CommandPaste;
  private NCommand CommandRename;
  private NCommand CommandClose;
  private NCommand CommandOpen;
  private NCommand CommandSave;
  private NCommand CommandExport;
  private NCommand CommandImport;
  private NCommand ChangeStepToggle;
  private TimedContextMenu contextMenu;
  private NCommand CommandEdit;
  private NCommand CommandFilter;
  private NCommand CommandZoomIn;
  private NCommand CommandZoomOut;
  private NCommand CommandFit;
  private NCommand CommandSpeed;
  internal NCommand CommandNext;
  private NCommand CommandPrevious;
  private NCommand CommandStart;
  internal NCommand CommandEnd;
  internal NCommand CommandPause;
  internal NCommand CommandStep;
  internal NCommand CommandLayers;
  private Label BusyLabel;
  internal float PanelMargin;
  internal float cellHeight;
  internal float gridLeft;
  internal float gridTop;
  internal float gridRight;
  internal float gridBottom;
  internal float markerSize;
  internal float markerOffset;
  internal Color gridColor;
  internal Font TitleFont;
  internal Font LabelFont;
  internal Font NoteFont;
  internal Font FooterFont;
  internal float PixelsPerMeter;
  internal float axisMax;
  internal float axisStep;
  internal float axisScale;
  internal float axisOffset;
  private NCommand CommandShare;
  private PCSWMM.Animate.Video Recorder;
  internal Configure AnimateControl;
  private SeparatorLine separatorLine;
  private ProfileSelector profileSelector;
  internal DrawingPanel pnlProfile;
  private UserControl speedPopupContent;
  private TrackBar sldSpeed;
  private NCheckBox chkLoop;

  public int PlaybackSpeed; //played speed  of animation
  public bool LoopEnabled; //repeat mode in animation
  private bool isSpeedPopupOpen;
  private SortOrder2 sortOrder;
  private DateTime lastPlayTime;
  private DateTime lastStopTime;
  private DateTime lastSeekTime;
  private int frameCounter;
  private int totalFrames;

  #endregion

  internal const string DxfTypeKey = "DXF_TYPE";
  internal const string DxfLabelKey = "DXF_LABEL";
  internal const string DxfLabelAngleKey = "DXF_LABEL_ANGLE";
  internal const string DxfColorKey = "DXF_COLOR";
  internal const string DxfLabelHeightKey = "DXF_LABEL_Height";
  internal bool isExporting;
  private float speedFactor;
  private int frameIndex;
  private bool isAnimating;
  private bool isLoadingProfile;
  private bool IsSavingProfile;
  internal bool IsDraggingOverview;
  internal bool IsPanning;
  private Dictionary<string, PCSWMM.TLink> profileLinks;
  private ProfileObject profileObject;
  private ProfileRenderer[] savedProfileRenderers;
  internal bool IsExporting;
  private ProfileObject savedProfileObject;
  /// <summary>
  /// Starts at -1, which is below any valid list index.
  /// </summary>
  private int LastSelectedIndex = -1;

  #region Hosting

  public void DockList(Action hidePanel, int width)
  {
  }

  /// <summary>
  /// Runs the callback first, even when Host is null. Only after that does it check Host, clear
  /// every control Host holds and hide the main form's toolbar overlay.
  /// </summary>
  public void HostList(Action showPanel)
  {
    if (showPanel != null)
    {
      showPanel();
    }

    if (Host == null)
    {
      return;
    }

    Host.Controls.Clear();
    mainForm.HideToolbarOverlay();
  }

  #endregion

  #region Animation Functions

  /// <summary>
  /// Counts backward from the end of the animation range. For example, RangeEnd 10 with a current
  /// value of 7 gives 3, and a current value equal to RangeEnd gives 0.
  /// </summary>
  public int GetLayerIndex()
  {
    return AnimateControl.RangeEnd - AnimateControl.GetCurrentValue();
  }

  /// <summary>
  /// Accepts only TProfileFavorite instances and stores them by name through the indexer, so a
  /// profile with the same name is replaced rather than added twice. Null or any other favorite
  /// type returns false and changes nothing.
  /// </summary>
  public bool TryAdd(BaseFavorite favorite)
  {
    if (favorite == null)
    {
      return false;
    }

    TProfileFavorite profileFavorite = favorite as TProfileFavorite;
    if (profileFavorite != null)
    {
      mainForm.GetActiveProject().Profiles[favorite.Name] = profileFavorite;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Checks a save or rename against the active project's Profiles and clears the dictionary
  /// entries that would clash; it never adds the profile itself. Examples: renaming "A" to "B" when
  /// "B" exists and the user answers Yes removes both keys. Renaming "A" to "B" when "B" is absent
  /// removes only "A". Re-saving "A" as "A" removes nothing and returns true. The reserved-name
  /// check ignores case and surrounding spaces, but oldName != newName is an exact ordinal
  /// comparison.
  /// </summary>
  public bool Save(string oldName, string newName, bool isNewProfile)
  {
    // Check to see if the profile exists
    bool exists = false;

    // If the new name is the reserved name, notify the user and quit
    if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, GetReservedName()))
    {
      // The reserved name is refused with an error icon before Profiles is looked at, so it can
      // never be stored under any path.
      FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("7801"), newName), MessageBoxIcon.Hand);
      return false;
    }

    if (mainForm.GetActiveProject().Profiles.ContainsKey(newName))
    {
      exists = true;
    }

    if (exists)
    {
      // The overwrite prompt appears only when the clash is with a different entry, that is, a new
      // profile or a real rename. Re-saving an existing profile under its own name goes straight
      // through.
      if (isNewProfile || oldName != newName)
      {
        if (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5874"), newName), AppConstants.WaitCaption, MessageButtons.YesNo,
                     MessageBoxIcon.Question) != DlgResult.Yes)
        {
          // Any answer other than Yes stops the save with nothing removed.
          return false;
        }

        if (isNewProfile)
        {
          mainForm.GetActiveProject().Profiles.Remove(newName);
        }
        else
        {
          // For a rename, both keys go: the old one so no stale copy is left under oldName, and
          // the new one so the caller's entry takes its place.
          mainForm.GetActiveProject().Profiles.Remove(oldName);
          mainForm.GetActiveProject().Profiles.Remove(newName);
        }
      }
    }
    else
    {
      // There is no clash, so a rename only needs to drop the old key. A new profile needs no
      // removal.
      if (!isNewProfile && oldName != newName)
      {
        mainForm.GetActiveProject().Profiles.Remove(oldName);
      }
    }

    return true;
  }

  /// <summary>
  /// Asks the user for confirmation, then removes each listed favorite from the active project's
  /// Profiles. The dialog caption is the title of the hosted FavoriteManager, or null when the
  /// selector hosts no control or a control of another type.
  /// </summary>
  public bool LoadList(List<BaseFavorite> favorites)
  {
    string strMessage;
    string strMsgDescr = null;

    // Get a message string to give the user
    if (profileSelector.HostedControl() != null)
    {
      FavoriteManager fm = profileSelector.HostedControl() as FavoriteManager;
      if (fm != null)
        strMsgDescr = fm.Title;
    }

    // A single favorite is named in the prompt. Any other count, including zero, uses the count
    // message, so an empty list still asks and then removes nothing.
    if (favorites.Count == 1)
    {
      strMessage = string.Format(Localizer2.GetLocalizedString("5896"), favorites[0].Name);
    }
    else
    {
      strMessage = string.Format(Localizer2.GetLocalizedString("7820"), favorites.Count);
    }

    // Declining returns false before anything is removed or refreshed.
    if (FormMessage.ShowTopMostWithCaption(strMessage, strMsgDescr, MessageButtons.YesNo,
      MessageBoxIcon.Question, true) != DlgResult.Yes)
    {
      return false;
    }

    // Remove from the globales

    for (int i = 0; i < favorites.Count; i++)
    {
      // Names not present in Profiles are skipped, so duplicates in the list or entries already
      // gone do no harm.
      if (mainForm.GetActiveProject().Profiles.ContainsKey(favorites[i].Name))
      {
        mainForm.GetActiveProject().Profiles.Remove(favorites[i].Name);
      }
    }

    // Update the favorite tree
    mainForm.HydraulicPanel.SetProfileName(profileSelector.Text);


    // Make sure user interface is consistent.
    mainForm.RefreshStatusSafe(false);

    mainForm.DetailsPanel.SetPendingRefresh(true);

    return true;
  }

  public bool IsEmpty()
  {
    return true;
  }

  public bool IsValid()
  {


    return true;
  }

  /// <summary>
  /// Delegates to GetSelectedFavorite2.
  /// </summary>
  public BaseFavorite GetSelected()
  {
    return GetSelectedFavorite2();
  }

  /// <summary>
  /// Calls SetHasChanged(false) on the project and flags the details panel before applying the new
  /// name through SetProfileName.
  /// </summary>
  public void Rename(string name)
  {

    mainForm.GetActiveProject().SetHasChanged(false);

    mainForm.DetailsPanel.SetPendingRefresh(true);

    SetProfileName(name);
  }


  /// <summary>
  /// Registers the specified favorite folder path if it is not registered yet.
  /// </summary>
  /// <param name="folderPath">Folder path to place Profile in.</param>
  public void Delete(string folderPath)
  {
    // Make sure that URI is not null
    if (string.IsNullOrEmpty(folderPath))
    {
      // A null or empty path is replaced with the value of FormMain.HelpCaption(), so some key is
      // always registered.
      folderPath = FormMain.HelpCaption();
    }

    // Create parent folders if required
    if (!mainForm.gclass1_0.dictionary_1.ContainsKey(folderPath))
    {
      mainForm.gclass1_0.dictionary_1.Add(folderPath, true);
    }
  }

  /// <summary>
  /// Returns the type name of link Profile.
  /// </summary>
  public string GetName()
  {
    return Localizer2.GetLocalizedString("7794");
  }

  /// <summary>
  /// Returns the plural type name of link Profile.
  /// </summary>
  public string GetPath()
  {
    return Localizer2.GetLocalizedString("7797");
  }


  #endregion

  #region Strings

  /// <summary>
  /// The runtime runs this once, before the type is first used, so CaptionPlay and the other
  /// captions are ready when the instance constructor reads them.
  /// </summary>
  static ProfileView()
  {
    LoadStrings();
  }

  /// <summary>
  /// Re-reads the seven captions and nulls both caches, so the next GetTooltipHints or
  /// GetReservedName call fetches strings in the current language. Text already copied onto
  /// existing commands is not updated here.
  /// </summary>
  public static void LoadStrings()
  {
    CaptionTitle = Localizer2.GetLocalizedString("5841");
    CaptionOptions = Localizer2.GetLocalizedString("2172");
    CaptionAnimate = Localizer2.GetLocalizedString("2173");
    CaptionPlay = Localizer2.GetLocalizedString("2174");
    CaptionStop = Localizer2.GetLocalizedString("2175");
    CaptionLoop = Localizer2.GetLocalizedString("1201");
    CaptionHelp = Localizer2.GetLocalizedString("5886");
    CachedStatusText = null;
    ColumnNames = null;
  }

  /// <summary>
  /// Builds the four-element array on first use. Indices 0 to 3 feed the tooltips of the rewind,
  /// play, step and stop commands in the constructor. The shared cached array itself is returned,
  /// not a copy.
  /// </summary>
  private static string[] GetTooltipHints()
  {
    if (ColumnNames == null)
    {
      ColumnNames = new string[]
      {
        Localizer2.GetLocalizedString("2167"),
        Localizer2.GetLocalizedString("5838"),
        Localizer2.GetLocalizedString("2169"),
        Localizer2.GetLocalizedString("5839")
      };
    }
    return ColumnNames;
  }

  /// <summary>
  /// Loaded on first use. Save compares new profile names against this value.
  /// </summary>
  internal static string GetReservedName()
  {
    if (CachedStatusText == null)
    {
      CachedStatusText = Localizer2.GetLocalizedString("5840");
    }
    return CachedStatusText;
  }

  #endregion

  internal ProfileRenderer GetCurrentProfile()
  {
    return currentProfile;
  }

  /// <summary>
  /// Stores the renderer and then selects its output path in the selector. A null profile passes a
  /// null path to SelectProfile.
  /// </summary>
  internal void SetCurrentProfile(ProfileRenderer profile)
  {
    currentProfile = profile;
    SelectProfile(currentProfile?.GetOutputPath());
  }

  /// <summary>
  /// The whole setup runs inside one try block. An exception is shown in the error dialog and the
  /// constructor returns normally, so a failed step leaves every later step undone.
  /// </summary>
  public ProfileView()
  {
    try
    {
      AnimateControl = new Configure();
      InitializeComponent();
      pnlProfile = new DrawingPanel(this);
      pnlProfile.BackColor = Color.White;
      pnlProfile.Dock = DockStyle.Fill;
      pnlProfile.Name = "pnlProfile";
      pnlProfile.TabIndex = 15;
      pnlProfile.TabStop = false;
      pnlProfile.MouseDoubleClick += new MouseEventHandler(pnlProfile_MouseDoubleClick);
      pnlProfile.MouseDown += new MouseEventHandler(pnlProfile_MouseDown);
      pnlProfile.MouseMove += new MouseEventHandler(pnlProfile_MouseMove);
      pnlProfile.MouseUp += new MouseEventHandler(pnlProfile_MouseUp);
      pnlProfile.MouseLeave += new EventHandler(pnlProfile_MouseLeave);
      // The drawing panel is added to the first split panel and brought to the front, while the
      // GIS viewer is hidden and sent to the back, so the panel fills the area on top.
      spltMain.Panel1.Controls.Add(pnlProfile);
      pnlProfile.BringToFront();
      gridColor = Color.Gray;
      itemState = new ItemState3();
      GIS.Visible = false;
      GIS.SendToBack();

      AnimateControl.BackColor = Color.FromArgb(230, 230, 230);
      AnimateControl.ForeColor = Color.FromArgb(0, 0, 0);
      AnimateControl.Location = new Point(150, 20);
      // The animation control starts with a maximum of 0.
      AnimateControl.SetMaximum(0);
      AnimateControl.Name = "AnimateControl";
      AnimateControl.Padding = new Padding(0, 0, 0, 2);
      AnimateControl.Size = new Size(335, 30);
      AnimateControl.TabIndex = 21;
      spltMain.Panel2.Controls.Add(AnimateControl);

      separatorLine = new SeparatorLine();
      separatorLine.Direction = ToggleState.Value0;
      separatorLine.LineStyle = DashStyle.Solid;
      spltMain.Panel2.Controls.Add(separatorLine);
      separatorLine.Dock = DockStyle.Top;
      separatorLine.BringToFront();

      AnimateRewindCommand.Properties.Text = CaptionPlay;
      AnimateRewindCommand.Properties.TooltipHeading = false;
      // Each animation tooltip is the caption in bold, a blank line, then the matching hint from
      // GetTooltipHints.
      AnimateRewindCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AnimateRewindCommand.Properties.Text) + GetTooltipHints()[0];
      AnimateRewindCommand.Click += new CommandEventHandler(AnimateRewindCommand_Click);

      AnimatePlayCommand.Properties.Text = CaptionOptions;
      AnimatePlayCommand.Properties.TooltipHeading = false;
      AnimatePlayCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AnimatePlayCommand.Properties.Text) + GetTooltipHints()[1];
      AnimatePlayCommand.Click += new CommandEventHandler(ncommand_29_Click);

      AnimateStepCommand.Properties.Text = CaptionStop;
      AnimateStepCommand.Properties.TooltipHeading = false;
      AnimateStepCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AnimateStepCommand.Properties.Text) + GetTooltipHints()[2];
      AnimateStepCommand.Click += new CommandEventHandler(AnimateStepCommand_Click);

      AnimateStopCommand.Properties.Text = CaptionLoop;
      AnimateStopCommand.Properties.TooltipHeading = false;
      AnimateStopCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", AnimateStopCommand.Properties.Text) + GetTooltipHints()[3];
      AnimateStopCommand.Click += new CommandEventHandler(AnimateStopCommand_Click);

      // The speed command is created here rather than with the other animation commands. It is
      // image-only and appended to barAnimate, and its click opens the speed popup.
      CommandSpeed = new NCommand();
      CommandSpeed.Properties.Text = Localizer2.GetLocalizedString("6329");
      CommandSpeed.Properties.TooltipHeading = false;
      CommandSpeed.Click += new CommandEventHandler(CommandSpeed_Click);
      CommandSpeed.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._32_options;
      CommandSpeed.Properties.Style = CommandStyle.Image;
      barAnimate.Commands.Add(CommandSpeed);

      lblTime.Text = string.Empty;
      lblLocation.Text = string.Empty;
      seriesData = new SeriesData2();
      AnimateControl.AttachChartHost(this);
      IsDirty = true;
      DragSnapshots = new List<DragSnapshot>();
      SnapshotCount = 0;
      BuildToolbar();
      // BuildToolbar and LoadPlaybackSettings run after the drag list and counters are set, and
      // before the toolbar properties and the selector handler below.
      LoadPlaybackSettings();
      pnlMain.Resize += new EventHandler(pnlMain_Resize);
      spltMain.Dock = DockStyle.Fill;
      AnimateControl.TabStop = false;
      barAnimate.TabStop = false;
      // The toolbar icon size is scaled from a 24 by 24 base.
      barAnimate.ImageSize = AppHelpers.ScaleDimensions(24, 24);
      barOptions.MouseDown += new MouseEventHandler(barOptions_MouseDown);
      // Selection changes in the profile selector are routed to ApplyProfileSelection.
      profileSelector.SelectedIndexChanged(new EventHandler(ApplyProfileSelection));
      // Passing false fills the localized text only. It skips the profile, unit and layout refresh
      // that RefreshCaptions performs when given true.
      RefreshCaptions(false);
      BusyLabel.ForeColor = FormMain.darkGrayColor;
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  private void CommandSpeed_Click(object sender, CommandEventArgs e)
  {
    // The popup panel is built once and reused. Building it also assigns sldSpeed and chkLoop,
    // which the lines below read.
    if (speedPopupContent == null)
    {
      speedPopupContent = BuildSpeedPanel();
    }

    try
    {
      // The slider accepts values from 1 to 1000, and TrackBar.Value throws if set outside its
      // range. A PlaybackSpeed of 0 or 1500 is therefore reset to 1 in both the slider and the
      // field.
      if (PlaybackSpeed >= sldSpeed.Minimum && PlaybackSpeed <= sldSpeed.Maximum)
      {
        sldSpeed.Value = PlaybackSpeed;
      }
      else
      {
        sldSpeed.Value = 1;
        PlaybackSpeed = 1;
      }

      chkLoop.Checked = LoopEnabled;

      // The slider and check box are synced even when this check fails. The popup itself needs
      // both gclass1_0 and a current profile.
      if (mainForm.gclass1_0 != null && GetCurrentProfile() != null)
      {
        // When MyPopup.CanActivate returns false, the handler returns without opening a popup.
        if (!MyPopup.CanActivate())
        {
          return;
        }

        NPopup popup = mainForm.CreatePopup(this);
        popup.PlacementTarget = barAnimate;
        // The popup is anchored to barAnimate, aligned horizontally with the left edge of the
        // speed button and raised 2 pixels.
        popup.PlacementInfo.Offset = new NPoint(CommandSpeed.VisualState.Bounds.Left, -2);
        popup.HostedControl = speedPopupContent;
        // Each dimension is 2 pixels larger than the hosted panel.
        popup.Size = new NSize(speedPopupContent.Width + 2, speedPopupContent.Height + 2);
        popup.Display();
        // The display time is recorded in MyPopup.lastClickTime before the popup is disposed.
        MyPopup.lastClickTime = DateTime.Now;
        popup.Dispose();
      }
    }
    catch (Exception ex)
    {
      AppHelpers.ShowErrorDialog(ex, null);
    }
  }

  /// <summary>
  /// Builds the speed popup content and assigns the shared sldSpeed and chkLoop fields. The slider
  /// runs from 1 to 1000 in steps of 5, starting at 1. The label named lblFast sits at the left
  /// end, near Minimum, and lblSlow at the right end.
  /// </summary>
  private UserControl BuildSpeedPanel()
  {
    UserControl panel = new UserControl();

    Label lblPlaySpeed = new Label();
    lblPlaySpeed.Text = Localizer2.GetLocalizedString("5924");
    lblPlaySpeed.AutoSize = true;
    lblPlaySpeed.Location = new Point(12, 21);
    lblPlaySpeed.Margin = new Padding(4, 0, 4, 0);
    lblPlaySpeed.Name = "lblPlaySpeed";
    lblPlaySpeed.Size = new Size(109, 16);
    lblPlaySpeed.TabIndex = 1;

    Label lblSlow = new Label();
    lblSlow.Text = Localizer2.GetLocalizedString("1016");
    lblSlow.AutoSize = true;
    lblSlow.Location = new Point(187, 66);
    lblSlow.Margin = new Padding(4, 0, 4, 0);
    lblSlow.Name = "lblSlow";
    lblSlow.Size = new Size(36, 16);
    lblSlow.TabIndex = 3;

    Label lblFast = new Label();
    lblFast.Text = Localizer2.GetLocalizedString("1017");
    lblFast.AutoSize = true;
    lblFast.Location = new Point(4, 66);
    lblFast.Margin = new Padding(4, 0, 4, 0);
    lblFast.Name = "lblFast";
    lblFast.Size = new Size(33, 16);
    lblFast.TabIndex = 2;

    sldSpeed = new TrackBar();
    sldSpeed.TabStop = false;
    ((System.ComponentModel.ISupportInitialize)sldSpeed).BeginInit();
    sldSpeed.BackColor = Color.White;
    sldSpeed.Location = new Point(1, 40);
    sldSpeed.Margin = new Padding(4, 4, 4, 4);
    sldSpeed.Maximum = 1000;
    sldSpeed.Minimum = 1;
    sldSpeed.Name = "sldSpeed";
    sldSpeed.Size = new Size(232, 45);
    sldSpeed.SmallChange = 5;
    sldSpeed.TabIndex = 9;
    sldSpeed.TickStyle = TickStyle.None;
    sldSpeed.Value = 1;
    sldSpeed.Scroll += new EventHandler(sldSpeed_Scroll);

    chkLoop = new NCheckBox();
    chkLoop.Text = Localizer2.GetLocalizedString("5925");
    chkLoop.ButtonProperties.BorderOffset = 2;
    chkLoop.Location = new Point(8, 98);
    chkLoop.Margin = new Padding(4, 4, 4, 4);
    chkLoop.Name = "chkLoop";
    chkLoop.Size = new Size(223, 21);
    chkLoop.TabIndex = 10;
    chkLoop.CheckedChanged += new EventHandler(chkLoop_CheckedChanged);

    panel.AutoScaleDimensions = new SizeF(8f, 16f);
    panel.AutoScaleMode = AutoScaleMode.Font;
    panel.Controls.Add(lblPlaySpeed);
    panel.Controls.Add(lblFast);
    panel.Controls.Add(lblSlow);
    panel.Controls.Add(chkLoop);
    panel.Controls.Add(sldSpeed);
    panel.BorderStyle = BorderStyle.None;
    ((System.ComponentModel.ISupportInitialize)sldSpeed).EndInit();

    // The palette is applied before the slider's background is copied from the panel, so both end
    // up with the palette's Control color.
    NUIManager.ApplyPalette(panel);
    panel.BackColor = NUIManager.Palette.Control;
    sldSpeed.BackColor = panel.BackColor;
    AppHelpers.ResizeCheckAndRadioButtons(panel);
    // The size is computed after the palette and resizing calls. With the layout values above, the
    // width is 232 + 12 = 244 and the height is 98 + 21 + 12 = 131, unless those calls changed the
    // bounds.
    panel.Width = sldSpeed.Width + 12;
    panel.Height = chkLoop.Bottom + 12;
    return panel;
  }

  #region Menu Construction


  private NCommand AnimatePlayCommand;
  private NCommand AnimateStopCommand;
  private NCommand CommandOverview;
  private NCommand AnimateRewindCommand;
  private NCommand AnimateStepCommand;
  internal Label lblLocation;
  private System.ComponentModel.IContainer components;
  internal System.Windows.Forms.Timer PlaybackTimer;
  private StyledToolbar barOptions;
  private StyledToolbar barAnimate;
  private SplitContainer spltMain;
  private ToolbarDecorator toolbarDecorator;
  private NCommand CommandSaveAs;
  private NCommand CommandOpenFile;
  private NCommand CommandPrint;
  private NCommand CommandPreview;
  private NUIPanel pnlMain;
  private NCommand CommandAbout;
  private TGIS_ViewerWnd GIS;
  private Label lblTime;

  /// <summary>
  /// Reassigns every caption and tooltip from the localizer, then applies language-specific
  /// adjustments. Because each menu text is rebuilt from its string before the English '&amp;'
  /// prefix is added, calling this repeatedly does not stack prefixes. With true it also reloads
  /// the selector, units and layout.
  /// </summary>
  internal void RefreshCaptions(bool refreshProfiles)
  {


    this.Name = Localizer2.GetLocalizedString("475");
    lblLocation.Text = null;

    lblTime.Text = Localizer2.GetLocalizedString("910") + AppConstants.ColonSeparator();


    // Update the strings in the decorator based on the language pack
    barOptions.Text = Localizer2.GetLocalizedString("5842");

    CommandOverview.Properties.TooltipText = Localizer2.GetLocalizedString("5843");

    CommandInfo.Properties.Text = Localizer2.GetLocalizedString("1619");
    CommandInfo.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", CommandInfo.Properties.Text) + Localizer2.GetLocalizedString("5844");

    CommandPrint.Properties.Text = Localizer2.GetLocalizedString("2242");
    CommandPrint.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", CommandPrint.Properties.Text) + Localizer2.GetLocalizedString("5845");


    CommandDescribe.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2244")) + Localizer2.GetLocalizedString("5846");
    CommandDescribe.Properties.Text = Localizer2.GetLocalizedString("1285");
    // For French, the Describe caption is cut to its first six characters followed by a period.
    if (Localizer2.GetLanguage() == Localizer2.Languages.French)
      CommandDescribe.Properties.Text = CommandDescribe.Properties.Text.Substring(0, 6) + ".";

    CommandPreview.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2246")) + Localizer2.GetLocalizedString("5847");
    CommandPreview.Properties.Text = Localizer2.GetLocalizedString("599");

    CommandRefresh.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2251")) + Localizer2.GetLocalizedString("5848");
    CommandRefresh.Properties.Text = Localizer2.GetLocalizedString("2250");

    CommandAbout.Properties.Text = Localizer2.GetLocalizedString("5849");

    // The About tooltip shows its normal hint only when FormMain.IsNetworkLoaded is true.
    // Otherwise it shows the HTML notice from FormMain.BuildErrorNoticeHtml.
    if (FormMain.IsNetworkLoaded)
      CommandAbout.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", CommandAbout.Properties.Text) + Localizer2.GetLocalizedString("5850");
    else
      CommandAbout.Properties.TooltipText = FormMain.BuildErrorNoticeHtml();

    CommandFilter.Properties.Text = Localizer2.GetLocalizedString("5851");
    CommandZoomIn.Properties.Text = Localizer2.GetLocalizedString("5852");
    CommandZoomOut.Properties.Text = Localizer2.GetLocalizedString("5852");
    CommandFit.Properties.Text = Localizer2.GetLocalizedString("5853");

    CommandSettings.Properties.Text = Localizer2.GetLocalizedString("5854");
    CommandSettings.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", CommandSettings.Properties.Text) +
              Localizer2.GetLocalizedString("5855");


    CommandReset.Properties.Text = Localizer2.GetLocalizedString("5856");

    CommandOpenFile.Properties.Text = Localizer2.GetLocalizedString("451");
    CommandOpenFile.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", CommandOpenFile.Properties.Text) + Localizer2.GetLocalizedString("5857");

    CommandHelp.Properties.Text = Localizer2.GetLocalizedString("84");
    CommandHelp.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("5150")) + Localizer2.GetLocalizedString("5858");


    CommandSaveAs.Properties.Text = Localizer2.GetLocalizedString("2716");
    CommandSaveAs.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", CommandSaveAs.Properties.Text) + Localizer2.GetLocalizedString("5859");

    CommandOverview.Properties.Text = Localizer2.GetLocalizedString("5860");
    // The Overview tooltip is built from two GigaChart labels rather than localizer keys.
    CommandOverview.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", GigaChart.SectionLabelA()) + GigaChart.SectionLabelB();

    CommandCopy.Properties.Text = Localizer2.GetLocalizedString("651");
    CommandPaste.Properties.Text = Localizer2.GetLocalizedString("5861");
    CommandRename.Properties.Text = Localizer2.GetLocalizedString("5862");
    CommandSave.Properties.Text = Localizer2.GetLocalizedString("5863");
    CommandExport.Properties.Text = Localizer2.GetLocalizedString("5864");
    CommandImport.Properties.Text = Localizer2.GetLocalizedString("5638");
    ChangeStepToggle.Properties.Text = Localizer2.GetLocalizedString("5865");
    CommandEdit.Properties.Text = Localizer2.GetLocalizedString("2716") + "...";
    CommandOpen.Properties.Text = Localizer2.GetLocalizedString("165") + "...";
    CommandClose.Properties.Text = Localizer2.GetLocalizedString("5866");

    CommandNext.Properties.Text = Localizer2.GetLocalizedString("5867");
    CommandPrevious.Properties.Text = Localizer2.GetLocalizedString("649");
    CommandStart.Properties.Text = Localizer2.GetLocalizedString("243");
    CommandEnd.Properties.Text = Localizer2.GetLocalizedString("5868");
    CommandPause.Properties.Text = Localizer2.GetLocalizedString("1148");
    CommandStep.Properties.Text = Localizer2.GetLocalizedString("1146");
    CommandLayers.Properties.Text = Localizer2.GetLocalizedString("5869");
    BusyLabel.Text = Localizer2.GetLocalizedString("5166");

    // For Chinese, every tooltip on both toolbars is passed through TaskDialog.WrapWithFont after
    // the texts above are set.
    if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
    {
      for (int i = 0; i < barOptions.Commands.Count; i++)
      {
        barOptions.Commands[i].Properties.TooltipText = TaskDialog.WrapWithFont(barOptions.Commands[i].Properties.TooltipText);
      }
      for (int i = 0; i < barAnimate.Commands.Count; i++)
      {
        barAnimate.Commands[i].Properties.TooltipText = TaskDialog.WrapWithFont(barAnimate.Commands[i].Properties.TooltipText);
      }
    }
    else if (Localizer2.GetLanguage() == Localizer2.Languages.English)

    {
      // For English, four menu texts get a leading '&', and the checks above ensure no other
      // language gets it.
      CommandRename.Properties.Text = '&' + CommandRename.Properties.Text;
      CommandOpen.Properties.Text = '&' + CommandOpen.Properties.Text;
      ChangeStepToggle.Properties.Text = '&' + ChangeStepToggle.Properties.Text;
      CommandEdit.Properties.Text = '&' + CommandEdit.Properties.Text;
    }


    // The constructor reaches this line before mainForm is set, so the field is filled from
    // AppContext.MainForm here. The menu fonts below are set only if a main form is found.
    if (mainForm == null)
    {
      mainForm = AppContext.MainForm;
    }

    if (mainForm != null)
    {
      // Set up the NEVRON commmand menu fonts
      CommandInfo.Properties.MenuOptions.Font = mainForm.Font;
      CommandAbout.Properties.MenuOptions.Font = mainForm.Font;

      contextMenu.MenuOptions.Font = mainForm.Font;
    }



    // The constructor passes false, so these run only on later calls. They go in this order:
    // selector text, file units, control layout, layout reset and finally a redraw of the profile
    // panel.
    if (refreshProfiles)
    {

      profileSelector.UpdateFavorite(Localizer2.GetLocalizedString("5897"), Localizer2.GetLocalizedString("475"));

      LoadFileUnits();

      LayoutControls();

      ResetLayout();

      RefreshProfilePanel();

    }



  }

  #endregion




}
