/*
 * Shows a popup panel that edits the display settings held in a ProfileProperties object: general
 * chart options, the y-axis range, the rows of node and link data, the label fields and styles,
 * and the main and sub titles. The constructor builds the controls, then InitializeLayout sets
 * localized text, adds the two style buttons and lays out the panel for the active engine. The
 * Load handler fills the controls from the properties while isLoading is true, so change handlers
 * that check the flag do not write half-loaded values back. After loading, most control changes go
 * through ApplyChanges, which copies every control back into the properties. Each save ends by
 * calling properties.Profile?.method_10 and the onChanged callback; several handlers also copy
 * single values onto properties.Profile.profileProperties_2 when it exists.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Print;
using PCSWMM.Profile;
using PCSWMM.User_Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class DHGLProperties : MyPopup
{
    /// <summary>
    /// The settings object being edited. Every handler reads and writes it directly, and it is the
    /// argument passed to onChanged.
    /// </summary>
    private ProfileProperties properties;

    /// <summary>
    /// True only while DHGLProperties_Load fills the controls. ApplyChanges, ApplyTitles and the
    /// two label-combo handlers return at once while it is set, because assigning Checked, Text or
    /// a selected index during loading raises their events.
    /// </summary>
    private bool isLoading;

    /// <summary>
    /// Created in InitializeLayout, not in InitializeComponent_1, and placed inside grpNode under
    /// the node label combo. Its text is either the node label style field name or stylePrefix
    /// followed by the one-based style number.
    /// </summary>
    private StatusButton nodeStyleButton;

    /// <summary>
    /// Created by CreateStyleButton inside grpNode and then moved into the parent of cmbPosition,
    /// one row below it.
    /// </summary>
    private StatusButton linkStyleButton;

    /// <summary>
    /// Built in InitializeLayout as a copy of lblNodeLabelStyle's text, so the link group gets a
    /// matching "style" caption beside linkStyleButton.
    /// </summary>
    private Label lblLinkLabelStyle;

    /// <summary>
    /// Localized caption used to build style button text. The stored index is zero-based, so an
    /// index of 0 shows as stylePrefix + "1".
    /// </summary>
    private string stylePrefix;

    /// <summary>
    /// Callback invoked with the properties after each applied change; every call site checks it
    /// for null first.
    /// </summary>
    private Action<ProfileProperties> onChanged;

    /// <summary>
    /// When true, the title combos are disabled, the defaults button is hidden, ApplyTitles stops
    /// writing titles, and the y-axis reset button applies its values at once through ApplyChanges.
    /// </summary>
    private bool titlesLocked;

    /// <summary>
    /// Disposed in Dispose when it is not null.
    /// </summary>
    private IContainer components;

    private NCheckBox chkGroundFill;

    private NCheckBox chkMaxOn;

    private NCheckBox chkKeyMap;

    private NCheckBox chkRulerOn;

    /// <summary>
    /// chkNodeStat1 through chkNodeStat5 map to NodeRowsVisible[0] through [4]. chkVolume,
    /// chkDemand and chkPressure fill indices 5, 6 and 7 in LoadNodeSettings and SaveNodeSettings.
    /// </summary>
    private NCheckBox chkNodeStat5;

    private NCheckBox chkNodeStat3;

    private NCheckBox chkNodeStat1;

    private NCheckBox chkNodeStat4;

    private NCheckBox chkNodeStat2;

    /// <summary>
    /// chkConduitStat1 through chkConduitStat5 map to ConduitRowsVisible[0] through [4]. chkSlope,
    /// chkUpstreamInvert and chkDownstreamInvert fill indices 5, 6 and 7.
    /// </summary>
    private NCheckBox chkConduitStat3;

    private NCheckBox chkConduitStat1;

    private NCheckBox chkConduitStat4;

    private NCheckBox chkConduitStat2;

    private NButton btnOK;

    private NCheckBox chkFillGradient;

    private NCheckBox chkShowWideNodes;

    private NCheckBox chkLabelCrossLinks;

    private NCheckBox chkShowCrossLinks;

    private NCheckBox chkConduitStat5;

    private NCheckBox chkVolume;

    private NCheckBox chkEGL;

    private NCheckBox chkObsHead;

    private NCheckBox chkSlope;

    private NCheckBox chkDownstreamInvert;

    private NCheckBox chkUpstreamInvert;

    private NCheckBox chkOverbank;

    private NCheckBox chkThickHGL;

    private NGroupBox grpGeneral;

    private NGroupBox grpNode;

    private NGroupBox grpLink;

    /// <summary>
    /// Filled by LoadNodeLabelFields with "NONE", "TAG" and then layer field names. Index 0 or no
    /// selection means node labels are off.
    /// </summary>
    private ComboBoxWithDefaultText cmbNodeLabel;

    private Label lblNodeLabel;

    /// <summary>
    /// Filled by LoadLinkLabelFields in the same order as cmbNodeLabel. Index 0 or lower turns link
    /// labels off.
    /// </summary>
    private ItemGridControl cmbLinkLabel;

    private Label lblLinkLabel;

    private Label lblEGLNotes;

    private NCheckBox chkLabelLines;

    /// <summary>
    /// Holds two entries added in LoadLinkSettings. Index 1 means LinkLabelGround is true and index
    /// 0 means false.
    /// </summary>
    private ItemGridControl cmbPosition;

    private Label lblLinkLabelPosition;

    private ComboBoxWithDefaultText cmbSubTitle;

    private Label label8;

    /// <summary>
    /// Editable combos whose drop-downs list the titles of every profile in the active project when
    /// titles are not locked.
    /// </summary>
    private ComboBoxWithDefaultText cmbMainTitle;

    private Label label9;

    /// <summary>
    /// chkPressure and chkDemand are shown and wired to ApplyChanges only under the EPANET engine.
    /// Otherwise AdjustForEngine hides them.
    /// </summary>
    private NCheckBox chkPressure;

    private NCheckBox chkDemand;

    /// <summary>
    /// Item 0 is a caption placeholder, not a layer. SaveDemLayer stores a DEM layer name only for
    /// an index above 0.
    /// </summary>
    private ItemGridControl cmbDEM;

    private Label lblDEM;

    private Label lblNodeLabelStyle;

    /// <summary>
    /// The y-axis limits as text. Key presses are filtered by AppHelpers.HandleNumericKeyPress, and
    /// every text change runs ApplyChanges, which parses both boxes with
    /// AppHelpers.ParseFloatOrZero.
    /// </summary>
    private NTextBox txtYMax;

    private Label lblYMax;

    private NTextBox txtYMin;

    private Label lblYMin;

    private NButton btnResetYaxis;

    private NCheckBox chkFitToXAxis;

    /// <summary>
    /// Hidden when titles are locked. When shown, its click calls ResetToDefaults on the
    /// properties.
    /// </summary>
    private NButton btnDefault;

    /// <summary>
    /// A sub-option of chkShowCrossLinks that is cleared and disabled whenever cross connections
    /// are unchecked. Its change handler is attached only when the engine is not EPANET.
    /// </summary>
    private NCheckBox chkInclude2D;

    /// <summary>
    /// The arguments are stored before the two initialization calls because InitializeLayout reads
    /// properties to build the style buttons. Controls must exist before InitializeLayout positions
    /// them.
    /// </summary>
    public DHGLProperties(ProfileProperties profile, Action<ProfileProperties> changedCallback, bool locked)
    {
        properties = profile;
        onChanged = changedCallback;
        titlesLocked = locked;
        InitializeComponent_1();
        InitializeLayout();
    }

    /// <summary>
    /// Order matters here: localized text first, then the style buttons and title alignment, then
    /// the height fix for chkObsHead, then the engine-specific layout, and finally the clamps on
    /// the style buttons. Each later step measures or moves controls placed by the earlier ones.
    /// </summary>
    private void InitializeLayout()
    {
        HelpIndex = 101;
        // Called here so the text-dependent steps below see localized strings: the copy of
        // lblNodeLabelStyle's text and the check for a line break in chkObsHead's text.
        OnPopupShown();
        if (properties != null)
        {
            nodeStyleButton = CreateStyleButton();
            nodeStyleButton.Click += nodeStyleButton_Click;
            // cmbPosition sits in grpLink, but its bounds are relative to its group box, so
            // reusing them places the node button at the same spot inside grpNode. The clamp at
            // the end of this method then moves it below the node label combo.
            nodeStyleButton.Bounds = cmbPosition.Bounds;
            // A non-empty style field name takes priority. Otherwise the stored zero-based index
            // is shown one-based, so NodeLabelStyle 2 displays as stylePrefix + "3".
            if (!string.IsNullOrEmpty(properties.NodeLabelStyleField))
            {
                nodeStyleButton.Text = properties.NodeLabelStyleField;
            }
            else
            {
                nodeStyleButton.Text = stylePrefix + (properties.NodeLabelStyle + 1);
            }
            nodeStyleButton.TabIndex = cmbNodeLabel.TabIndex + 1;
            linkStyleButton = CreateStyleButton();
            linkStyleButton.TabIndex = cmbPosition.TabIndex + 1;
            // CreateStyleButton has already placed the button in grpNode. Adding it to another
            // control collection moves it to the new parent.
            cmbPosition.Parent.Controls.Add(linkStyleButton);
            linkStyleButton.Click += linkStyleButton_Click;
            linkStyleButton.Bounds = cmbPosition.Bounds;
            // Places the button one row below cmbPosition, using the distance between cmbLinkLabel
            // and cmbPosition as the row pitch. At the design positions this gives 249 + (249 -
            // 223) = 275.
            linkStyleButton.Top = cmbPosition.Top + (cmbPosition.Top - cmbLinkLabel.Top);
            if (!string.IsNullOrEmpty(properties.LinkLabelStyleField))
            {
                linkStyleButton.Text = properties.LinkLabelStyleField;
            }
            else
            {
                linkStyleButton.Text = stylePrefix + (properties.LinkLabelStyle + 1);
            }
            Label lbl = new Label();
            cmbPosition.Parent.Controls.Add(lbl);
            lbl.Text = lblNodeLabelStyle.Text;
            lbl.AutoSize = true;
            // Same row pitch for the new style caption: lblLinkLabelPosition.Top 252 plus (252 -
            // 226) gives a top of 278.
            lbl.Location = new Point(lblLinkLabelPosition.Left, lblLinkLabelPosition.Top + (lblLinkLabelPosition.Top - lblLinkLabel.Top));
            lblLinkLabelStyle = lbl;
            txtYMax.KeyPress += AppHelpers.HandleNumericKeyPress;
            txtYMin.KeyPress += AppHelpers.HandleNumericKeyPress;
            // Both text boxes share the generic handler, so typing into either applies every
            // setting through ApplyChanges once loading is over.
            txtYMax.TextChanged += chkSlope_CheckedChanged;
            txtYMin.TextChanged += chkSlope_CheckedChanged;
        }
        FormMain.ApplyButtonTheme(this);
        // If a localized title caption reaches past the left edge of cmbMainTitle, both title
        // combos are moved right to start at that caption's right edge.
        int rightEdge = AppHelpers.GetMaxRightEdge(new Control[] { label8, label9 });
        if (rightEdge > cmbMainTitle.Location.X)
        {
            AppHelpers.AlignControlsLeft(new Control[] { cmbMainTitle, cmbSubTitle }, rightEdge, true);
        }
        // A localized label with a line break after its first character gets twice its height. The
        // node label combo is moved 6 pixels under it, and its caption is vertically centred on
        // the combo: (20 - 13) / 2 = 3 pixels down at the design sizes.
        if (chkObsHead.Text.IndexOf("\r\n") > 0)
        {
            chkObsHead.Height *= 2;
            cmbNodeLabel.Location = new Point(cmbNodeLabel.Location.X, chkObsHead.Bounds.Bottom + 6);
            lblNodeLabel.Location = new Point(lblNodeLabel.Location.X, cmbNodeLabel.Location.Y + (cmbNodeLabel.Height - lblNodeLabel.Height) / 2);
        }
        // Must run after the style buttons and lblLinkLabelStyle exist, because the EPANET layout
        // shifts them together with the label rows.
        AdjustForEngine();
        AppHelpers.ResizeCheckAndRadioButtons(grpGeneral);
        AppHelpers.ResizeCheckAndRadioButtons(grpNode);
        AppHelpers.ResizeCheckAndRadioButtons(grpLink);
        CenterTitleLabel();
        // With the starting bounds copied from cmbPosition, the node button begins at 249, above
        // cmbNodeLabel's bottom edge (246 + 20 at design positions). This clamp is what puts it
        // ControlGap below the combo. The link button is held below cmbPosition the same way.
        int minTop = cmbNodeLabel.Bottom + LayoutHelpers.ControlGap;
        if (nodeStyleButton.Top < minTop)
        {
            nodeStyleButton.Top = minTop;
        }
        minTop = cmbPosition.Bottom + LayoutHelpers.ControlGap;
        if (linkStyleButton.Top < minTop)
        {
            linkStyleButton.Top = minTop;
        }
    }

    /// <summary>
    /// On acceptance, the key's text after "Style" is read as a number and reduced by one, so a key
    /// of "Style4" stores LinkLabelStyle 3. The key itself becomes the button text. Without
    /// acceptance, a set style field is shown again, copied to profileProperties_2 when present,
    /// and reported through method_10 and onChanged without running ApplyChanges.
    /// </summary>
    private void linkStyleButton_Click(object sender, EventArgs e)
    {
        if (SelectStyle(linkStyleButton, properties.LinkLabelStyle, false, out StyleInfo style))
        {
            properties.LinkLabelStyle = AppHelpers.ToIntOrZero(style.key.Substring("Style".Length)) - 1;
            linkStyleButton.Text = style.key;
            linkStyleButton.Refresh();
            ApplyChanges();
        }
        else if (!string.IsNullOrEmpty(properties.LinkLabelStyleField))
        {
            linkStyleButton.Text = properties.LinkLabelStyleField;
            linkStyleButton.Refresh();
            if (properties.Profile?.profileProperties_2 != null)
            {
                properties.Profile.profileProperties_2.LinkLabelStyleField = properties.LinkLabelStyleField;
            }
            properties.Profile?.method_10();
            if (onChanged != null)
            {
                onChanged(properties);
            }
        }
    }

    /// <summary>
    /// Mirror of linkStyleButton_Click for node labels: "Style2" stores NodeLabelStyle 1. A
    /// cancelled selection with a node style field set re-shows that field and pushes it onto
    /// profileProperties_2.
    /// </summary>
    private void nodeStyleButton_Click(object sender, EventArgs e)
    {
        if (SelectStyle(nodeStyleButton, properties.NodeLabelStyle, true, out StyleInfo style))
        {
            properties.NodeLabelStyle = AppHelpers.ToIntOrZero(style.key.Substring("Style".Length)) - 1;
            nodeStyleButton.Text = style.key;
            nodeStyleButton.Refresh();
            ApplyChanges();
        }
        else if (!string.IsNullOrEmpty(properties.NodeLabelStyleField))
        {
            nodeStyleButton.Text = properties.NodeLabelStyleField;
            nodeStyleButton.Refresh();
            if (properties.Profile?.profileProperties_2 != null)
            {
                properties.Profile.profileProperties_2.NodeLabelStyleField = properties.NodeLabelStyleField;
            }
            properties.Profile?.method_10();
            if (onChanged != null)
            {
                onChanged(properties);
            }
        }
    }

    /// <summary>
    /// Returns true with the chosen style only when the selector reports Accepted. Cancellation and
    /// exceptions return false, and exceptions are shown in an error dialog. Accepted is read right
    /// after nPopup.Display, so the result depends on Display returning after the selector closes.
    /// </summary>
    private bool SelectStyle(Control anchor, int styleIndex, bool isNode, out StyleInfo style)
    {
        style = null;
        try
        {
            NPopup nPopup = AppContext.MainForm.CreatePopup(anchor);
            // The starting style comes from the anchor only when its Tag is a Cursor whose own Tag
            // is a TextBoxObject or a TArrow. In every other case the selector is given null.
            if (anchor.Tag != null)
            {
                if (anchor.Tag is Cursor cursor)
                {
                    if (cursor.Tag is TextBoxObject textBox)
                    {
                        style = textBox.Style;
                    }
                    else if (cursor.Tag is TArrow arrow)
                    {
                        style = arrow.Style;
                    }
                }
            }
            // The selector form is not shown itself. It is made a child control so its controls
            // can be moved into a MyPopup that provides the title bar and help link.
            StyleSelectorForm selector = new StyleSelectorForm(null, nPopup, style, styleIndex, isNode, properties);
            selector.TopLevel = false;
            MyPopup myPopup = new MyPopup();
            myPopup.popup = nPopup;
            myPopup.ClientSize = selector.Size;
            // The controls are collected into a list before AddRange, because adding a control to
            // myPopup removes it from selector.Controls, and changing that collection while
            // enumerating it would fail. Each control is pushed down by TitleBarBottom so it sits
            // below the title bar.
            List<Control> list = new List<Control>();
            foreach (Control control in selector.Controls)
            {
                control.Top += myPopup.TitleBarBottom;
                list.Add(control);
            }
            myPopup.Controls.AddRange(list.ToArray());
            myPopup.Title = Localizer2.GetLocalizedString("10942");
            // The client size was taken from the selector, so the height grows by the title bar
            // height to keep the lowest moved control visible.
            myPopup.Height += myPopup.TitleBarBottom;
            myPopup.HelpIndex = selector.GetHelpPage();
            nPopup.PlacementTarget = anchor;
            nPopup.HostedControl = myPopup;
            nPopup.Size = new Nevron.GraphicsCore.NSize(myPopup.Size);
            nPopup.Display();
            if (selector.Accepted)
            {
                style = selector.SelectedStyle;
                return true;
            }
            myPopup.Dispose();
            myPopup = null;
            nPopup.Dispose();
            nPopup = null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        return false;
    }

    /// <summary>
    /// Always parents the new button to grpNode. The link button is moved to the link group
    /// afterwards by its caller.
    /// </summary>
    private StatusButton CreateStyleButton()
    {
        StatusButton statusButton = FormMain.CreateStatusButton();
        grpNode.Controls.Add(statusButton);
        return statusButton;
    }

    /// <summary>
    /// Besides setting localized text, this wires three handlers that InitializeComponent_1 does
    /// not: the y-axis reset, the fit-to-x-axis check box and the defaults button.
    /// </summary>
    protected override void OnPopupShown()
    {
        stylePrefix = Localizer2.GetLocalizedString("1832");
        chkThickHGL.Text = Localizer2.GetLocalizedString("5920");
        chkRulerOn.Text = Localizer2.GetLocalizedString("5921");
        chkFitToXAxis.Text = Localizer2.GetLocalizedString("10943");
        chkEGL.Text = Localizer2.GetLocalizedString("5922");
        chkGroundFill.Text = Localizer2.GetLocalizedString("5923");
        chkFillGradient.Text = Localizer2.GetLocalizedString("5926");
        chkMaxOn.Text = Localizer2.GetLocalizedString("5927");
        chkKeyMap.Text = Localizer2.GetLocalizedString("10944");
        chkObsHead.Text = Localizer2.GetLocalizedString("5928");
        chkNodeStat1.Text = Localizer2.GetLocalizedString("5929");
        chkNodeStat3.Text = Localizer2.GetLocalizedString("5930");
        chkVolume.Text = Localizer2.GetLocalizedString("1828");
        chkNodeStat5.Text = Localizer2.GetLocalizedString("5931");
        chkNodeStat4.Text = Localizer2.GetLocalizedString("5932");
        chkLabelCrossLinks.Text = Localizer2.GetLocalizedString("5933");
        chkInclude2D.Text = Localizer2.GetLocalizedString("9080");
        chkShowWideNodes.Text = Localizer2.GetLocalizedString("5934");
        chkNodeStat2.Text = Localizer2.GetLocalizedString("5935");
        chkShowCrossLinks.Text = Localizer2.GetLocalizedString("5936");
        chkOverbank.Text = Localizer2.GetLocalizedString("5937");
        chkConduitStat1.Text = Localizer2.GetLocalizedString("5938");
        chkConduitStat3.Text = AppConstants.DescriptionLabel;
        chkDownstreamInvert.Text = Localizer2.GetLocalizedString("5939");
        chkConduitStat4.Text = Localizer2.GetLocalizedString("458");
        chkConduitStat5.Text = Localizer2.GetLocalizedString("906");
        chkUpstreamInvert.Text = Localizer2.GetLocalizedString("5940");
        chkConduitStat2.Text = Localizer2.GetLocalizedString("905");
        chkSlope.Text = Localizer2.GetLocalizedString("1453");
        btnOK.Text = Localizer2.GetLocalizedString("199");
        grpGeneral.Text = Localizer2.GetLocalizedString("998");
        chkLabelLines.Text = Localizer2.GetLocalizedString("5941");
        grpNode.Text = Localizer2.GetLocalizedString("5942");
        lblNodeLabel.Text = Localizer2.GetLocalizedString("5943");
        grpLink.Text = Localizer2.GetLocalizedString("5944");
        lblLinkLabelPosition.Text = Localizer2.GetLocalizedString("5945");
        lblLinkLabel.Text = Localizer2.GetLocalizedString("5943");
        lblEGLNotes.Text = Localizer2.GetLocalizedString("5946");
        Title = Localizer2.GetLocalizedString("5754");
        label8.Text = Localizer2.GetLocalizedString("5904");
        label9.Text = Localizer2.GetLocalizedString("5903");
        chkDemand.Text = ModelConstants.LegacyProjectKey();
        chkPressure.Text = Localizer2.GetLocalizedString("9229");
        // These captions append AppConstants.ColonSeparator to the localized text to form field
        // labels.
        lblNodeLabelStyle.Text = Localizer2.GetLocalizedString("1832") + AppConstants.ColonSeparator();
        lblYMax.Text = Localizer2.GetLocalizedString("9284") + AppConstants.ColonSeparator();
        lblYMin.Text = Localizer2.GetLocalizedString("10908") + AppConstants.ColonSeparator();
        lblDEM.Text = Localizer2.GetLocalizedString("10260") + AppConstants.ColonSeparator();
        btnResetYaxis.Text = Localizer2.GetLocalizedString("1731");
        btnResetYaxis.Click += btnResetYaxis_Click;
        chkFitToXAxis.CheckedChanged += chkSlope_CheckedChanged;
        btnDefault.Text = Localizer2.GetLocalizedString("884");
        btnDefault.Click += btnDefault_Click;
    }

    /// <summary>
    /// Writing the default limits into the text boxes raises their TextChanged handlers, which run
    /// ApplyChanges. When titles are locked, ApplyChanges is also called directly.
    /// </summary>
    private void btnResetYaxis_Click(object sender, EventArgs e)
    {
        txtYMax.Text = properties.YMaxDef.ToString();
        txtYMin.Text = properties.YMinDef.ToString();
        if (titlesLocked)
        {
            ApplyChanges();
        }
    }

    /// <summary>
    /// Only the properties object is touched, and nothing happens when it is null.
    /// </summary>
    private void btnDefault_Click(object sender, EventArgs e)
    {
        properties?.ResetToDefaults();
    }

    /// <summary>
    /// Each control is filled before the event that would save it is subscribed, and isLoading is
    /// cleared only after every Load* call. For example, cmbPosition_SelectedIndexChanged has no
    /// isLoading check, so it is attached only after LoadLinkSettings has chosen its index.
    /// </summary>
    private void DHGLProperties_Load(object sender, EventArgs e)
    {
        try
        {
            isLoading = true;
            FormMain formMain = AppContext.MainForm;
            // Locked titles leave the combos disabled with no list items and no TextChanged
            // handlers, so ApplyTitles is never reached from them.
            if (titlesLocked)
            {
                ComboBoxWithDefaultText titleCombo = cmbMainTitle;
                cmbSubTitle.Enabled = false;
                titleCombo.Enabled = false;
                btnDefault.Visible = false;
            }
            else
            {
                // Only non-empty titles are added, and each favorite adds its own, so repeated
                // titles across profiles appear more than once.
                foreach (TProfileFavorite favorite in formMain.GetActiveProject().Profiles.Values)
                {
                    if (!string.IsNullOrEmpty(favorite.Properties.MainTitle))
                    {
                        cmbMainTitle.Items.Add(favorite.Properties.MainTitle);
                    }
                    if (!string.IsNullOrEmpty(favorite.Properties.SubTitle))
                    {
                        cmbSubTitle.Items.Add(favorite.Properties.SubTitle);
                    }
                }
                cmbMainTitle.Text = properties.MainTitle;
                cmbSubTitle.Text = properties.SubTitle;
                // Subscribed after the current titles are assigned, so loading the text does not
                // trigger ApplyTitles.
                cmbMainTitle.EditControl.TextChanged += Title_TextChanged;
                cmbSubTitle.EditControl.TextChanged += Title_TextChanged;
            }
            LoadLinkSettings();
            cmbPosition.SelectedIndexChanged(cmbPosition_SelectedIndexChanged);
            LoadNodeSettings();
            LoadGeneralSettings();
            isLoading = false;
            NUIManager.ApplyPalette(this);
            BackColor = NUIManager.Palette.Control;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// chkLabelLines gets its change handler only after its starting value is assigned. The
    /// gradient option is enabled only when ground fill is on, matching
    /// chkGroundFill_CheckedChanged.
    /// </summary>
    private void LoadGeneralSettings()
    {
        chkRulerOn.Checked = properties.RulerOn;
        chkEGL.Checked = properties.EGLOn;
        chkThickHGL.Checked = properties.UseHGLThickLine;
        chkFitToXAxis.Checked = properties.FitToXAxis;
        chkLabelLines.Checked = properties.LabelLines;
        chkLabelLines.CheckedChanged += chkSlope_CheckedChanged;
        chkGroundFill.Checked = properties.GroundFillOn;
        chkFillGradient.Checked = properties.GradientFillOn;
        chkFillGradient.Enabled = chkGroundFill.Checked;
        LoadDemLayers();
        chkMaxOn.Checked = properties.MaxOn;
        chkKeyMap.Checked = properties.ShowKeymap;
        txtYMax.Text = properties.YMax.ToString();
        txtYMin.Text = properties.YMin.ToString();
    }

    /// <summary>
    /// The placeholder is added first so it is always item 0. DisplayText tries to select the
    /// stored layer name; if no item is selected afterwards, the placeholder is chosen. The change
    /// handler is attached last so this selection does not trigger a save.
    /// </summary>
    private void LoadDemLayers()
    {
        FormMain formMain = AppContext.MainForm;
        cmbDEM.items.AddText(FormMain.InfoCaption());
        ViewerExtensions.RegisterFileLayerNames(cmbDEM, formMain.tgis_ViewerWnd_0);
        cmbDEM.DisplayText(properties.DEMLayer);
        if (cmbDEM.SelectedIndex() < 0)
        {
            cmbDEM.SelectedIndex(0);
        }
        cmbDEM.SelectedIndexChanged(cmbDEM_SelectedIndexChanged);
    }

    /// <summary>
    /// The DEM name is stored before OnDemLayerChanged so the properties already hold the new
    /// layer. The generic handler then runs ApplyChanges, which calls SaveDemLayer again inside
    /// SaveGeneralSettings.
    /// </summary>
    private void cmbDEM_SelectedIndexChanged(object sender, EventArgs e)
    {
        SaveDemLayer();
        properties.OnDemLayerChanged();
        chkSlope_CheckedChanged(sender, e);
    }

    /// <summary>
    /// The cross-link sub-options are enabled or disabled here directly, so their state matches
    /// ShowCrossLinks whether or not assigning Checked raised chkShowCrossLinks_CheckedChanged.
    /// LoadNodeLabelFields runs last while isLoading is still true, so choosing the stored field
    /// does not write it back.
    /// </summary>
    private void LoadNodeSettings()
    {
        chkNodeStat1.Checked = properties.NodeRowsVisible[0];
        chkNodeStat2.Checked = properties.NodeRowsVisible[1];
        chkNodeStat3.Checked = properties.NodeRowsVisible[2];
        chkNodeStat4.Checked = properties.NodeRowsVisible[3];
        chkNodeStat5.Checked = properties.NodeRowsVisible[4];
        chkVolume.Checked = properties.NodeRowsVisible[5];
        chkDemand.Checked = properties.NodeRowsVisible[6];
        chkPressure.Checked = properties.NodeRowsVisible[7];
        chkShowWideNodes.Checked = properties.ShowWideNodes;
        chkLabelCrossLinks.Checked = properties.LabelCrossLinks;
        chkInclude2D.Checked = properties.Show2DCrossLinks;
        chkShowCrossLinks.Checked = properties.ShowCrossLinks;
        if (chkShowCrossLinks.Checked)
        {
            chkLabelCrossLinks.Enabled = true;
            chkInclude2D.Enabled = true;
        }
        else
        {
            chkLabelCrossLinks.Enabled = false;
            chkInclude2D.Enabled = false;
        }
        chkObsHead.Checked = properties.ShowObsHead;
        LoadNodeLabelFields();
    }

    /// <summary>
    /// Two position entries are appended on each load. LinkLabelGround true selects index 1;
    /// otherwise index 0 is selected.
    /// </summary>
    private void LoadLinkSettings()
    {
        chkConduitStat1.Checked = properties.ConduitRowsVisible[0];
        chkConduitStat2.Checked = properties.ConduitRowsVisible[1];
        chkConduitStat3.Checked = properties.ConduitRowsVisible[2];
        chkConduitStat4.Checked = properties.ConduitRowsVisible[3];
        chkConduitStat5.Checked = properties.ConduitRowsVisible[4];
        chkSlope.Checked = properties.ConduitRowsVisible[5];
        chkUpstreamInvert.Checked = properties.ConduitRowsVisible[6];
        chkDownstreamInvert.Checked = properties.ConduitRowsVisible[7];
        chkOverbank.Checked = properties.ShowOverbanks;
        LoadLinkLabelFields();
        cmbPosition.items.AddText(Localizer2.GetLocalizedString("5947"));
        cmbPosition.items.AddText(Localizer2.GetLocalizedString("1023"));
        if (properties.LinkLabelGround)
        {
            cmbPosition.SelectedIndex(1);
            return;
        }
        cmbPosition.SelectedIndex(0);
    }

    /// <summary>
    /// Under EPANET the three groups are re-laid out and the demand and pressure boxes are wired.
    /// For any other engine those two boxes are hidden, and chkInclude2D gets its change handler
    /// instead.
    /// </summary>
    private void AdjustForEngine()
    {
        if (AppContext.MainForm.IsEpanetEngine())
        {
            AdjustGeneralForEpanet();
            AdjustNodeForEpanet();
            AdjustLinkForEpanet();
            return;
        }
        chkDemand.Visible = false;
        chkPressure.Visible = false;
        chkInclude2D.CheckedChanged += chkSlope_CheckedChanged;
    }

    /// <summary>
    /// Hides the four link rows that are not used here. The offset makes cmbLinkLabel end on the
    /// same Y as cmbNodeLabel, because Y - (Y - nodeY) = nodeY. At design positions, after
    /// AdjustNodeForEpanet has moved cmbNodeLabel to 268, the offset is 223 - 268 = -45, so the
    /// link label block moves 45 pixels down.
    /// </summary>
    private void AdjustLinkForEpanet()
    {
        chkSlope.Visible = false;
        chkUpstreamInvert.Visible = false;
        chkDownstreamInvert.Visible = false;
        chkOverbank.Visible = false;
        int offset = cmbLinkLabel.Location.Y - cmbNodeLabel.Location.Y;
        ShiftUp(offset, lblLinkLabel, cmbLinkLabel, lblLinkLabelPosition, cmbPosition, lblLinkLabelStyle, linkStyleButton);
    }

    /// <summary>
    /// chkDemand takes the hidden chkVolume slot (6,131) and chkPressure takes chkShowCrossLinks'
    /// slot (6,153). The offset 153 - 175 = -22 then moves the cross-link rows and the label
    /// controls one row down, so chkShowCrossLinks lands where chkLabelCrossLinks was. The offset
    /// is read before any control moves.
    /// </summary>
    private void AdjustNodeForEpanet()
    {
        chkVolume.Visible = false;
        chkInclude2D.Visible = false;
        chkDemand.Location = chkVolume.Location;
        chkPressure.Location = chkShowCrossLinks.Location;
        int offset = chkShowCrossLinks.Location.Y - chkLabelCrossLinks.Location.Y;
        ShiftUp(offset, chkLabelCrossLinks, chkShowCrossLinks, chkObsHead, lblNodeLabel, cmbNodeLabel, lblNodeLabelStyle, nodeStyleButton);
        chkDemand.CheckedChanged += chkSlope_CheckedChanged;
        chkPressure.CheckedChanged += chkSlope_CheckedChanged;
    }

    /// <summary>
    /// Hides the EGL note, ground fill, gradient and DEM controls and restacks the rest at the
    /// pitch between the first two rows: 43 - 21 = 22. That puts chkThickHGL at 65, chkLabelLines
    /// at 87, chkShowWideNodes at 109, chkMaxOn at 131, chkKeyMap at 153, txtYMax at 175 and
    /// txtYMin at 197. The captions are centred with (18 - 13) / 2 = 2, giving 177 and 199.
    /// </summary>
    private void AdjustGeneralForEpanet()
    {
        chkEGL.Visible = false;
        lblEGLNotes.Visible = false;
        chkGroundFill.Visible = false;
        chkFillGradient.Visible = false;
        ItemGridControl demCombo = cmbDEM;
        lblDEM.Visible = false;
        demCombo.Visible = false;
        int rowPitch = chkFitToXAxis.Top - chkRulerOn.Top;
        chkThickHGL.Top = chkFitToXAxis.Top + rowPitch;
        chkLabelLines.Top = chkThickHGL.Top + rowPitch;
        chkShowWideNodes.Top = chkLabelLines.Top + rowPitch;
        chkMaxOn.Top = chkShowWideNodes.Top + rowPitch;
        chkKeyMap.Top = chkMaxOn.Top + rowPitch;
        txtYMax.Top = chkKeyMap.Top + rowPitch;
        lblYMax.Top = txtYMax.Top + (txtYMax.Height - lblYMax.Height) / 2;
        txtYMin.Top = txtYMax.Top + rowPitch;
        lblYMin.Top = txtYMin.Top + (txtYMin.Height - lblYMin.Height) / 2;
    }

    /// <summary>
    /// Subtracts offset from each control's Y and leaves X as it is. A negative offset moves
    /// controls down.
    /// </summary>
    private void ShiftUp(int offset, params Control[] controls)
    {
        for (int i = 0; i < controls.Length; i++)
        {
            controls[i].Location = new Point(controls[i].Location.X, controls[i].Location.Y - offset);
        }
    }

    private void Title_TextChanged(object sender, EventArgs e)
    {
        ApplyTitles();
    }

    /// <summary>
    /// Title edits are written only when titles are not locked, and are mirrored onto
    /// profileProperties_2 when it exists. The refresh, OnTitlesChanged and the callback run in
    /// both cases once loading has finished.
    /// </summary>
    private void ApplyTitles()
    {
        if (isLoading)
        {
            return;
        }
        if (!titlesLocked)
        {
            properties.MainTitle = cmbMainTitle.Text;
            properties.SubTitle = cmbSubTitle.Text;
            if (properties.Profile?.profileProperties_2 != null)
            {
                properties.Profile.profileProperties_2.MainTitle = properties.MainTitle;
                properties.Profile.profileProperties_2.SubTitle = properties.SubTitle;
            }
        }
        properties.Profile?.method_10();
        properties.OnTitlesChanged();
        if (onChanged != null)
        {
            onChanged(properties);
        }
    }

    /// <summary>
    /// Index 1 means labels at ground. The value is mirrored onto profileProperties_2 before
    /// OnLinkLabelFieldChanged and method_10 run, so both see the new placement.
    /// </summary>
    private void cmbPosition_SelectedIndexChanged(object sender, EventArgs e)
    {
        properties.LinkLabelGround = cmbPosition.SelectedIndex() == 1;
        if (properties.Profile?.profileProperties_2 != null)
        {
            properties.Profile.profileProperties_2.LinkLabelGround = properties.LinkLabelGround;
        }
        properties.OnLinkLabelFieldChanged();
        properties.Profile?.method_10();
        if (onChanged != null)
        {
            onChanged(properties);
        }
    }

    /// <summary>
    /// The button's DialogResult is Cancel. This handler only closes the popup, since every change
    /// has already been applied as it was made.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        ClosePopup();
    }

    /// <summary>
    /// Copies every control back into the properties in one pass (general, link, then node), then
    /// raises OnTitlesChanged, method_10 and the callback. Nothing is written while isLoading is
    /// true.
    /// </summary>
    private void ApplyChanges()
    {
        if (isLoading)
        {
            return;
        }
        SaveGeneralSettings();
        SaveLinkSettings();
        SaveNodeSettings();
        properties.OnTitlesChanged();
        properties.Profile?.method_10();
        if (onChanged != null)
        {
            onChanged(properties);
        }
    }

    /// <summary>
    /// GradientFillOn is written only while ground fill is checked, so turning ground fill off
    /// leaves the stored gradient flag at its last value. The y limits are parsed from whatever the
    /// text boxes hold.
    /// </summary>
    private void SaveGeneralSettings()
    {
        properties.RulerOn = chkRulerOn.Checked;
        properties.FitToXAxis = chkFitToXAxis.Checked;
        properties.EGLOn = chkEGL.Checked;
        properties.UseHGLThickLine = chkThickHGL.Checked;
        properties.LabelLines = chkLabelLines.Checked;
        properties.ShowWideNodes = chkShowWideNodes.Checked;
        properties.GroundFillOn = chkGroundFill.Checked;
        if (chkGroundFill.Checked)
        {
            properties.GradientFillOn = chkFillGradient.Checked;
        }
        properties.MaxOn = chkMaxOn.Checked;
        properties.ShowKeymap = chkKeyMap.Checked;
        SaveDemLayer();
        properties.YMax = AppHelpers.ParseFloatOrZero(txtYMax.Text);
        properties.YMin = AppHelpers.ParseFloatOrZero(txtYMin.Text);
    }

    /// <summary>
    /// A DEM name is stored only when ground fill is on and a real layer (index above 0) is chosen.
    /// With ground fill off and any layer selected, DEMLayer becomes null.
    /// </summary>
    private void SaveDemLayer()
    {
        if (chkGroundFill.Checked && cmbDEM.SelectedIndex() > 0)
        {
            properties.DEMLayer = cmbDEM.Text;
            return;
        }
        properties.DEMLayer = null;
    }

    /// <summary>
    /// The old ShowObsHead value is compared before it is overwritten, so OnObservedHeadsChanged
    /// runs only on a change from false to true, not when the option is switched off or left on.
    /// </summary>
    private void SaveNodeSettings()
    {
        bool obsHeadTurnedOn = false;
        properties.NodeRowsVisible[0] = chkNodeStat1.Checked;
        properties.NodeRowsVisible[1] = chkNodeStat2.Checked;
        properties.NodeRowsVisible[2] = chkNodeStat3.Checked;
        properties.NodeRowsVisible[3] = chkNodeStat4.Checked;
        properties.NodeRowsVisible[4] = chkNodeStat5.Checked;
        properties.NodeRowsVisible[5] = chkVolume.Checked;
        properties.NodeRowsVisible[6] = chkDemand.Checked;
        properties.NodeRowsVisible[7] = chkPressure.Checked;
        properties.ShowCrossLinks = chkShowCrossLinks.Checked;
        properties.LabelCrossLinks = chkLabelCrossLinks.Checked;
        properties.Show2DCrossLinks = chkInclude2D.Checked;
        if (properties.ShowObsHead != chkObsHead.Checked && chkObsHead.Checked)
        {
            obsHeadTurnedOn = true;
        }
        properties.ShowObsHead = chkObsHead.Checked;
        if (obsHeadTurnedOn)
        {
            properties.OnObservedHeadsChanged();
        }
    }

    /// <summary>
    /// LinkLabelGround is also saved here from the position combo: index 1 gives true and any other
    /// index gives false.
    /// </summary>
    private void SaveLinkSettings()
    {
        properties.ConduitRowsVisible[0] = chkConduitStat1.Checked;
        properties.ConduitRowsVisible[1] = chkConduitStat2.Checked;
        properties.ConduitRowsVisible[2] = chkConduitStat3.Checked;
        properties.ConduitRowsVisible[3] = chkConduitStat4.Checked;
        properties.ConduitRowsVisible[4] = chkConduitStat5.Checked;
        properties.ConduitRowsVisible[5] = chkSlope.Checked;
        properties.ConduitRowsVisible[6] = chkUpstreamInvert.Checked;
        properties.ConduitRowsVisible[7] = chkDownstreamInvert.Checked;
        properties.ShowOverbanks = chkOverbank.Checked;
        properties.LinkLabelGround = cmbPosition.SelectedIndex() == 1;
    }

    /// <summary>
    /// Turning ground fill off also clears and disables the gradient option, and the DEM combo and
    /// its caption are enabled only while ground fill is on. Clearing the gradient box can raise
    /// its own handler, which runs ApplyChanges before the one at the end of this method.
    /// </summary>
    private void chkGroundFill_CheckedChanged(object sender, EventArgs e)
    {
        if (!chkGroundFill.Checked)
        {
            chkFillGradient.Checked = false;
            chkFillGradient.Enabled = false;
        }
        else
        {
            chkFillGradient.Enabled = true;
        }
        lblDEM.Enabled = (cmbDEM.Enabled = chkGroundFill.Checked);
        ApplyChanges();
    }

    /// <summary>
    /// Shared handler for most check boxes, both y-axis text boxes and the DEM combo. Each raise
    /// saves the full state through ApplyChanges.
    /// </summary>
    private void chkSlope_CheckedChanged(object sender, EventArgs e)
    {
        ApplyChanges();
    }

    /// <summary>
    /// Unchecking cross connections forces both sub-options off and disables them, so their values
    /// are saved as false as well.
    /// </summary>
    private void chkShowCrossLinks_CheckedChanged(object sender, EventArgs e)
    {
        if (!chkShowCrossLinks.Checked)
        {
            chkLabelCrossLinks.Checked = false;
            chkLabelCrossLinks.Enabled = false;
            chkInclude2D.Checked = false;
            chkInclude2D.Enabled = false;
        }
        else
        {
            chkLabelCrossLinks.Enabled = true;
            chkInclude2D.Enabled = true;
        }
        ApplyChanges();
    }

    /// <summary>
    /// Builds the list as NONE, TAG, then string fields from the node layers that FieldCatalog does
    /// not report. Names are compared case-insensitively, so a field in several layers appears once
    /// with the first spelling found. Any exception is written to the console, so a layer that
    /// cannot be cast to TGIS_LayerVector ends the load with only NONE and TAG listed.
    /// </summary>
    private void LoadNodeLabelFields()
    {
        FormMain formMain = AppContext.MainForm;
        cmbNodeLabel.Items.Clear();
        cmbNodeLabel.Items.Add("NONE");
        cmbNodeLabel.Items.Add("TAG");
        try
        {
            Dictionary<string, string> catalogFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, string> catalogFieldNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, string> labelFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string layerName in formMain.MapPanel.method_137())
            {
                TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
                if (layer != null)
                {
                    catalogFields.Clear();
                    FieldCatalog.GetLayerFieldNames(layer, ref catalogFields, true);
                    catalogFieldNames.Clear();
                    // Inverts the catalog map so field names can be looked up by value. Two
                    // catalog entries with the same value make Add throw, which ends in the catch
                    // below.
                    foreach (KeyValuePair<string, string> keyValuePair in catalogFields)
                    {
                        catalogFieldNames.Add(keyValuePair.Value, keyValuePair.Key);
                    }
                    // Keeps only fields that are not deleted, are of string type, are not catalog
                    // fields and have not been seen yet.
                    for (int i = 0; i < layer.Fields.Count; i++)
                    {
                        TGIS_FieldInfo field = layer.FieldInfo(i);
                        if (!field.Deleted && field.FieldType == TGIS_FieldType.String && !catalogFieldNames.ContainsKey(field.Name) && !labelFields.ContainsKey(field.Name))
                        {
                            labelFields.Add(field.Name, field.Name);
                        }
                    }
                }
            }
            foreach (string item in labelFields.Keys)
            {
                cmbNodeLabel.Items.Add(item);
            }
            // Selects the first item whose trimmed text matches NodeLabelField ignoring case. If
            // the loop finds none, index equals Items.Count and NONE at index 0 is selected.
            int index;
            for (index = 0; index < cmbNodeLabel.Items.Count; index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbNodeLabel.Items[index].Text, properties.NodeLabelField))
                {
                    cmbNodeLabel.SelectedIndex = index;
                    break;
                }
            }
            if (index >= cmbNodeLabel.Items.Count)
            {
                cmbNodeLabel.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
        }
    }

    /// <summary>
    /// Same procedure as LoadNodeLabelFields, but it reads layers from method_140 and fills an
    /// ItemGridControl. Exceptions are swallowed with no output, leaving whatever items were added
    /// before the failure.
    /// </summary>
    private void LoadLinkLabelFields()
    {
        cmbLinkLabel.items.Clear();
        cmbLinkLabel.items.AddText("NONE");
        cmbLinkLabel.items.AddText("TAG");
        try
        {
            FormMain formMain = AppContext.MainForm;
            Dictionary<string, string> catalogFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, string> catalogFieldNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            Dictionary<string, string> labelFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string layerName in formMain.MapPanel.method_140())
            {
                TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName);
                if (layer != null)
                {
                    catalogFields.Clear();
                    FieldCatalog.GetLayerFieldNames(layer, ref catalogFields, true);
                    catalogFieldNames.Clear();
                    foreach (KeyValuePair<string, string> keyValuePair in catalogFields)
                    {
                        catalogFieldNames.Add(keyValuePair.Value, keyValuePair.Key);
                    }
                    for (int i = 0; i < layer.Fields.Count; i++)
                    {
                        TGIS_FieldInfo field = layer.FieldInfo(i);
                        if (!field.Deleted && field.FieldType == TGIS_FieldType.String && !catalogFieldNames.ContainsKey(field.Name) && !labelFields.ContainsKey(field.Name))
                        {
                            labelFields.Add(field.Name, field.Name);
                        }
                    }
                }
            }
            foreach (string item in labelFields.Keys)
            {
                cmbLinkLabel.items.AddText(item);
            }
            int index;
            for (index = 0; index < cmbLinkLabel.items.method_2(); index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbLinkLabel.items.method_10(index).GetText(), properties.LinkLabelField))
                {
                    cmbLinkLabel.SelectedIndex(index);
                    break;
                }
            }
            if (index >= cmbLinkLabel.items.method_2())
            {
                cmbLinkLabel.SelectedIndex(0);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// An index of 0 or below stores "NONE" and switches labels off. Any other index, including TAG
    /// at 1, stores the combo text and reports a field change. The chosen field is then mirrored
    /// onto profileProperties_2 when it exists.
    /// </summary>
    private void cmbNodeLabel_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (isLoading)
        {
            return;
        }
        if (cmbNodeLabel.SelectedIndex <= 0)
        {
            properties.NodeLabelField = "NONE";
            properties.OnNodeLabelsOff();
        }
        else
        {
            properties.NodeLabelField = cmbNodeLabel.Text;
            properties.OnNodeLabelFieldChanged();
        }
        if (properties.Profile?.profileProperties_2 != null)
        {
            properties.Profile.profileProperties_2.NodeLabelField = properties.NodeLabelField;
        }
        properties.Profile?.method_10();
        if (onChanged != null)
        {
            onChanged(properties);
        }
    }

    /// <summary>
    /// Link counterpart of cmbNodeLabel_SelectedIndexChanged. It ends with the same refresh and
    /// callback, and it also ignores changes made while loading.
    /// </summary>
    private void cmbLinkLabel_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (isLoading)
        {
            return;
        }
        if (cmbLinkLabel.SelectedIndex() <= 0)
        {
            properties.LinkLabelField = "NONE";
            properties.OnLinkLabelsOff();
        }
        else
        {
            properties.LinkLabelField = cmbLinkLabel.Text;
            properties.OnLinkLabelFieldChanged();
        }
        if (properties.Profile?.profileProperties_2 != null)
        {
            properties.Profile.profileProperties_2.LinkLabelField = properties.LinkLabelField;
        }
        properties.Profile?.method_10();
        if (onChanged != null)
        {
            onChanged(properties);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates every control with fixed positions and sizes. The General, Node and Link groups sit
    /// at x 5, 228 and 442 below the two title rows. The texts set here are replaced by
    /// OnPopupShown.
    /// </summary>
    private void InitializeComponent_1()
    {
        chkThickHGL = new NCheckBox();
        chkRulerOn = new NCheckBox();
        chkEGL = new NCheckBox();
        chkGroundFill = new NCheckBox();
        chkFillGradient = new NCheckBox();
        chkMaxOn = new NCheckBox();
        chkKeyMap = new NCheckBox();
        chkObsHead = new NCheckBox();
        chkNodeStat1 = new NCheckBox();
        chkNodeStat3 = new NCheckBox();
        chkVolume = new NCheckBox();
        chkNodeStat5 = new NCheckBox();
        chkNodeStat4 = new NCheckBox();
        chkLabelCrossLinks = new NCheckBox();
        chkShowWideNodes = new NCheckBox();
        chkNodeStat2 = new NCheckBox();
        chkShowCrossLinks = new NCheckBox();
        chkOverbank = new NCheckBox();
        chkConduitStat1 = new NCheckBox();
        chkConduitStat3 = new NCheckBox();
        chkDownstreamInvert = new NCheckBox();
        chkConduitStat4 = new NCheckBox();
        chkConduitStat5 = new NCheckBox();
        chkUpstreamInvert = new NCheckBox();
        chkConduitStat2 = new NCheckBox();
        chkSlope = new NCheckBox();
        btnOK = new NButton();
        grpGeneral = new NGroupBox();
        chkFitToXAxis = new NCheckBox();
        btnResetYaxis = new NButton();
        txtYMin = new NTextBox();
        lblYMin = new Label();
        txtYMax = new NTextBox();
        lblYMax = new Label();
        cmbDEM = new ItemGridControl();
        lblDEM = new Label();
        chkLabelLines = new NCheckBox();
        grpNode = new NGroupBox();
        lblNodeLabelStyle = new Label();
        chkPressure = new NCheckBox();
        chkDemand = new NCheckBox();
        cmbNodeLabel = new ComboBoxWithDefaultText();
        lblNodeLabel = new Label();
        grpLink = new NGroupBox();
        cmbPosition = new ItemGridControl();
        lblLinkLabelPosition = new Label();
        cmbLinkLabel = new ItemGridControl();
        lblLinkLabel = new Label();
        lblEGLNotes = new Label();
        cmbSubTitle = new ComboBoxWithDefaultText();
        label8 = new Label();
        cmbMainTitle = new ComboBoxWithDefaultText();
        label9 = new Label();
        btnDefault = new NButton();
        chkInclude2D = new NCheckBox();
        // Layout is suspended on the three groups and the panel while children are added, then
        // resumed at the end with PerformLayout.
        grpGeneral.SuspendLayout();
        grpNode.SuspendLayout();
        grpLink.SuspendLayout();
        SuspendLayout();
        chkThickHGL.ButtonProperties.BorderOffset = 2;
        chkThickHGL.Location = new Point(6, 87);
        chkThickHGL.Name = "chkThickHGL";
        chkThickHGL.Size = new Size(165, 17);
        chkThickHGL.TabIndex = 4;
        chkThickHGL.Text = "Thick line for HGLs";
        // Most check boxes share chkSlope_CheckedChanged. chkGroundFill and chkShowCrossLinks get
        // their own handlers. chkFitToXAxis, chkLabelLines, chkInclude2D, chkDemand and
        // chkPressure are wired elsewhere, depending on load order and engine.
        chkThickHGL.CheckedChanged += chkSlope_CheckedChanged;
        chkRulerOn.ButtonProperties.BorderOffset = 2;
        chkRulerOn.Location = new Point(6, 21);
        chkRulerOn.Name = "chkRulerOn";
        chkRulerOn.Size = new Size(169, 17);
        chkRulerOn.TabIndex = 1;
        chkRulerOn.Text = "Rulers";
        chkRulerOn.CheckedChanged += chkSlope_CheckedChanged;
        chkEGL.ButtonProperties.BorderOffset = 2;
        chkEGL.Location = new Point(6, 65);
        chkEGL.Name = "chkEGL";
        chkEGL.Size = new Size(165, 17);
        chkEGL.TabIndex = 3;
        chkEGL.Text = "Energy grade line (EGL*)";
        chkEGL.CheckedChanged += chkSlope_CheckedChanged;
        chkGroundFill.ButtonProperties.BorderOffset = 2;
        chkGroundFill.Location = new Point(6, 153);
        chkGroundFill.Name = "chkGroundFill";
        chkGroundFill.Size = new Size(165, 17);
        chkGroundFill.TabIndex = 7;
        chkGroundFill.Text = "Fill ground profile";
        chkGroundFill.CheckedChanged += chkGroundFill_CheckedChanged;
        chkFillGradient.ButtonProperties.BorderOffset = 2;
        chkFillGradient.Location = new Point(28, 175);
        chkFillGradient.Name = "chkFillGradient";
        chkFillGradient.Size = new Size(145, 17);
        chkFillGradient.TabIndex = 8;
        chkFillGradient.Text = "Gradient fill";
        chkFillGradient.CheckedChanged += chkSlope_CheckedChanged;
        chkMaxOn.ButtonProperties.BorderOffset = 2;
        chkMaxOn.Location = new Point(6, 219);
        chkMaxOn.Name = "chkMaxOn";
        chkMaxOn.Size = new Size(167, 17);
        chkMaxOn.TabIndex = 10;
        chkMaxOn.Text = "Maximum elevation markers";
        chkMaxOn.CheckedChanged += chkSlope_CheckedChanged;
        chkKeyMap.ButtonProperties.BorderOffset = 2;
        chkKeyMap.Location = new Point(6, 241);
        chkKeyMap.Name = "chkKeyMap";
        chkKeyMap.Size = new Size(167, 17);
        chkKeyMap.TabIndex = 11;
        chkKeyMap.Text = "Key map";
        chkKeyMap.CheckedChanged += chkSlope_CheckedChanged;
        chkObsHead.ButtonProperties.BorderOffset = 2;
        // InitializeLayout doubles this check box's height when its localized text contains a line
        // break, and moves the node label row beneath it.
        chkObsHead.Location = new Point(6, 220);
        chkObsHead.Name = "chkObsHead";
        chkObsHead.Size = new Size(165, 17);
        chkObsHead.TabIndex = 30;
        chkObsHead.Text = "Observed head time series";
        chkObsHead.CheckedChanged += chkSlope_CheckedChanged;
        chkNodeStat1.ButtonProperties.BorderOffset = 2;
        chkNodeStat1.Location = new Point(6, 21);
        chkNodeStat1.Name = "chkNodeStat1";
        chkNodeStat1.Size = new Size(165, 17);
        chkNodeStat1.TabIndex = 21;
        chkNodeStat1.Text = "Node ID";
        chkNodeStat1.CheckedChanged += chkSlope_CheckedChanged;
        chkNodeStat3.ButtonProperties.BorderOffset = 2;
        chkNodeStat3.Location = new Point(6, 65);
        chkNodeStat3.Name = "chkNodeStat3";
        chkNodeStat3.Size = new Size(165, 17);
        chkNodeStat3.TabIndex = 23;
        chkNodeStat3.Text = "Max. hydraulic elevation";
        chkNodeStat3.CheckedChanged += chkSlope_CheckedChanged;
        chkVolume.ButtonProperties.BorderOffset = 2;
        chkVolume.Location = new Point(6, 131);
        chkVolume.Name = "chkVolume";
        chkVolume.Size = new Size(131, 17);
        chkVolume.TabIndex = 26;
        chkVolume.Text = "Volume";
        chkVolume.CheckedChanged += chkSlope_CheckedChanged;
        chkNodeStat5.ButtonProperties.BorderOffset = 2;
        chkNodeStat5.Location = new Point(6, 109);
        chkNodeStat5.Name = "chkNodeStat5";
        chkNodeStat5.Size = new Size(165, 17);
        chkNodeStat5.TabIndex = 25;
        chkNodeStat5.Text = "Invert elevation";
        chkNodeStat5.CheckedChanged += chkSlope_CheckedChanged;
        chkNodeStat4.ButtonProperties.BorderOffset = 2;
        chkNodeStat4.Location = new Point(6, 87);
        chkNodeStat4.Name = "chkNodeStat4";
        chkNodeStat4.Size = new Size(165, 17);
        chkNodeStat4.TabIndex = 24;
        chkNodeStat4.Text = "Rim elevation";
        chkNodeStat4.CheckedChanged += chkSlope_CheckedChanged;
        chkLabelCrossLinks.ButtonProperties.BorderOffset = 2;
        chkLabelCrossLinks.Location = new Point(28, 175);
        chkLabelCrossLinks.Name = "chkLabelCrossLinks";
        chkLabelCrossLinks.Size = new Size(143, 17);
        chkLabelCrossLinks.TabIndex = 28;
        chkLabelCrossLinks.Text = "Cross connection ID";
        chkLabelCrossLinks.CheckedChanged += chkSlope_CheckedChanged;
        chkShowWideNodes.ButtonProperties.BorderOffset = 2;
        chkShowWideNodes.Location = new Point(6, 131);
        chkShowWideNodes.Name = "chkShowWideNodes";
        chkShowWideNodes.Size = new Size(165, 17);
        chkShowWideNodes.TabIndex = 6;
        chkShowWideNodes.Text = "Wide nodes";
        chkShowWideNodes.CheckedChanged += chkSlope_CheckedChanged;
        chkNodeStat2.ButtonProperties.BorderOffset = 2;
        chkNodeStat2.Location = new Point(6, 43);
        chkNodeStat2.Name = "chkNodeStat2";
        chkNodeStat2.Size = new Size(165, 17);
        chkNodeStat2.TabIndex = 22;
        chkNodeStat2.Text = "Hydraulic elevation";
        chkNodeStat2.CheckedChanged += chkSlope_CheckedChanged;
        chkShowCrossLinks.ButtonProperties.BorderOffset = 2;
        chkShowCrossLinks.Location = new Point(6, 153);
        chkShowCrossLinks.Name = "chkShowCrossLinks";
        chkShowCrossLinks.Size = new Size(165, 17);
        chkShowCrossLinks.TabIndex = 27;
        chkShowCrossLinks.Text = "Cross connections";
        chkShowCrossLinks.CheckedChanged += chkShowCrossLinks_CheckedChanged;
        chkOverbank.ButtonProperties.BorderOffset = 2;
        chkOverbank.Location = new Point(6, 197);
        chkOverbank.Name = "chkOverbank";
        chkOverbank.Size = new Size(165, 17);
        chkOverbank.TabIndex = 59;
        chkOverbank.Text = "Overbanks (transects)";
        chkOverbank.CheckedChanged += chkSlope_CheckedChanged;
        chkConduitStat1.ButtonProperties.BorderOffset = 2;
        chkConduitStat1.Location = new Point(6, 21);
        chkConduitStat1.Name = "chkConduitStat1";
        chkConduitStat1.Size = new Size(119, 17);
        chkConduitStat1.TabIndex = 51;
        chkConduitStat1.Text = "Link ID";
        chkConduitStat1.CheckedChanged += chkSlope_CheckedChanged;
        chkConduitStat3.ButtonProperties.BorderOffset = 2;
        chkConduitStat3.Location = new Point(6, 65);
        chkConduitStat3.Name = "chkConduitStat3";
        chkConduitStat3.Size = new Size(119, 17);
        chkConduitStat3.TabIndex = 53;
        chkConduitStat3.Text = "Length";
        chkConduitStat3.CheckedChanged += chkSlope_CheckedChanged;
        chkDownstreamInvert.ButtonProperties.BorderOffset = 2;
        chkDownstreamInvert.Location = new Point(6, 175);
        chkDownstreamInvert.Name = "chkDownstreamInvert";
        chkDownstreamInvert.Size = new Size(165, 17);
        chkDownstreamInvert.TabIndex = 58;
        chkDownstreamInvert.Text = "Downstream invert elevation";
        chkDownstreamInvert.CheckedChanged += chkSlope_CheckedChanged;
        chkConduitStat4.ButtonProperties.BorderOffset = 2;
        chkConduitStat4.Location = new Point(6, 87);
        chkConduitStat4.Name = "chkConduitStat4";
        chkConduitStat4.Size = new Size(119, 17);
        chkConduitStat4.TabIndex = 54;
        chkConduitStat4.Text = "Depth";
        chkConduitStat4.CheckedChanged += chkSlope_CheckedChanged;
        chkConduitStat5.ButtonProperties.BorderOffset = 2;
        chkConduitStat5.Location = new Point(6, 109);
        chkConduitStat5.Name = "chkConduitStat5";
        chkConduitStat5.Size = new Size(119, 17);
        chkConduitStat5.TabIndex = 55;
        chkConduitStat5.Text = "Velocity";
        chkConduitStat5.CheckedChanged += chkSlope_CheckedChanged;
        chkUpstreamInvert.ButtonProperties.BorderOffset = 2;
        chkUpstreamInvert.Location = new Point(6, 153);
        chkUpstreamInvert.Name = "chkUpstreamInvert";
        chkUpstreamInvert.Size = new Size(165, 17);
        chkUpstreamInvert.TabIndex = 57;
        chkUpstreamInvert.Text = "Upstream invert elevation";
        chkUpstreamInvert.CheckedChanged += chkSlope_CheckedChanged;
        chkConduitStat2.ButtonProperties.BorderOffset = 2;
        chkConduitStat2.Location = new Point(6, 43);
        chkConduitStat2.Name = "chkConduitStat2";
        chkConduitStat2.Size = new Size(119, 17);
        chkConduitStat2.TabIndex = 52;
        chkConduitStat2.Text = "Flow";
        chkConduitStat2.CheckedChanged += chkSlope_CheckedChanged;
        chkSlope.ButtonProperties.BorderOffset = 2;
        chkSlope.Location = new Point(6, 131);
        chkSlope.Name = "chkSlope";
        chkSlope.Size = new Size(119, 17);
        chkSlope.TabIndex = 56;
        chkSlope.Text = "Slope";
        chkSlope.CheckedChanged += chkSlope_CheckedChanged;
        btnOK.DialogResult = DialogResult.Cancel;
        btnOK.Location = new Point(575, 438);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 88;
        btnOK.Text = "Close";
        btnOK.Click += btnOK_Click;
        grpGeneral.Controls.Add(chkFitToXAxis);
        grpGeneral.Controls.Add(btnResetYaxis);
        grpGeneral.Controls.Add(txtYMin);
        grpGeneral.Controls.Add(lblYMin);
        grpGeneral.Controls.Add(txtYMax);
        grpGeneral.Controls.Add(lblYMax);
        grpGeneral.Controls.Add(cmbDEM);
        grpGeneral.Controls.Add(lblDEM);
        grpGeneral.Controls.Add(chkLabelLines);
        grpGeneral.Controls.Add(chkRulerOn);
        grpGeneral.Controls.Add(chkThickHGL);
        grpGeneral.Controls.Add(chkMaxOn);
        grpGeneral.Controls.Add(chkKeyMap);
        grpGeneral.Controls.Add(chkFillGradient);
        grpGeneral.Controls.Add(chkEGL);
        grpGeneral.Controls.Add(chkGroundFill);
        grpGeneral.Controls.Add(chkShowWideNodes);
        grpGeneral.Location = new Point(5, 82);
        grpGeneral.Name = "grpGeneral";
        grpGeneral.Size = new Size(216, 349);
        grpGeneral.Style = default(GroupBoxStyle);
        grpGeneral.TabIndex = 3;
        grpGeneral.TabStop = false;
        grpGeneral.Text = "General";
        // No change handler is attached here; OnPopupShown wires it to the shared handler.
        chkFitToXAxis.ButtonProperties.BorderOffset = 2;
        chkFitToXAxis.Location = new Point(6, 43);
        chkFitToXAxis.Name = "chkFitToXAxis";
        chkFitToXAxis.Size = new Size(169, 17);
        chkFitToXAxis.TabIndex = 2;
        chkFitToXAxis.Text = "Fit to x-Axis";
        btnResetYaxis.DialogResult = DialogResult.Cancel;
        btnResetYaxis.Location = new Point(108, 311);
        btnResetYaxis.Name = "btnResetYaxis";
        btnResetYaxis.Size = new Size(98, 23);
        btnResetYaxis.TabIndex = 15;
        btnResetYaxis.Text = "Default";
        txtYMin.Location = new Point(108, 287);
        txtYMin.Name = "txtYMin";
        txtYMin.Size = new Size(98, 18);
        txtYMin.TabIndex = 13;
        lblYMin.AutoSize = true;
        lblYMin.Location = new Point(3, 288);
        lblYMin.Name = "lblYMin";
        lblYMin.Size = new Size(58, 13);
        lblYMin.TabIndex = 44;
        lblYMin.Text = "Min Y axis:";
        txtYMax.Location = new Point(108, 264);
        txtYMax.Name = "txtYMax";
        txtYMax.Size = new Size(98, 18);
        txtYMax.TabIndex = 12;
        lblYMax.AutoSize = true;
        lblYMax.Location = new Point(3, 266);
        lblYMax.Name = "lblYMax";
        lblYMax.Size = new Size(61, 13);
        lblYMax.TabIndex = 44;
        lblYMax.Text = "Max Y axis:";
        cmbDEM.IsHighlighted(false);
        cmbDEM.HighlightColor(Color.White);
        cmbDEM.Caption(null);
        cmbDEM.PopupWidth(118);
        cmbDEM.IsActive(true);
        cmbDEM.Location = new Point(64, 195);
        cmbDEM.Name = "cmbDEM";
        cmbDEM.Size = new Size(118, 20);
        cmbDEM.TabIndex = 9;
        lblDEM.AutoSize = true;
        lblDEM.Location = new Point(24, 198);
        lblDEM.Name = "lblDEM";
        lblDEM.Size = new Size(34, 13);
        lblDEM.TabIndex = 43;
        lblDEM.Text = "DEM:";
        chkLabelLines.ButtonProperties.BorderOffset = 2;
        chkLabelLines.Location = new Point(6, 109);
        chkLabelLines.Name = "chkLabelLines";
        chkLabelLines.Size = new Size(165, 17);
        chkLabelLines.TabIndex = 5;
        chkLabelLines.Text = "Label lines";
        // The node style button is not added here; CreateStyleButton adds it to this group at
        // runtime.
        grpNode.Controls.Add(chkInclude2D);
        grpNode.Controls.Add(lblNodeLabelStyle);
        grpNode.Controls.Add(chkPressure);
        grpNode.Controls.Add(chkDemand);
        grpNode.Controls.Add(chkObsHead);
        grpNode.Controls.Add(cmbNodeLabel);
        grpNode.Controls.Add(chkNodeStat1);
        grpNode.Controls.Add(chkNodeStat3);
        grpNode.Controls.Add(lblNodeLabel);
        grpNode.Controls.Add(chkVolume);
        grpNode.Controls.Add(chkShowCrossLinks);
        grpNode.Controls.Add(chkNodeStat5);
        grpNode.Controls.Add(chkNodeStat2);
        grpNode.Controls.Add(chkNodeStat4);
        grpNode.Controls.Add(chkLabelCrossLinks);
        grpNode.Location = new Point(228, 82);
        grpNode.Name = "grpNode";
        grpNode.Size = new Size(208, 349);
        grpNode.Style = default(GroupBoxStyle);
        grpNode.TabIndex = 20;
        grpNode.TabStop = false;
        grpNode.Text = "Node";
        lblNodeLabelStyle.AutoSize = true;
        lblNodeLabelStyle.Location = new Point(3, 275);
        lblNodeLabelStyle.Name = "lblNodeLabelStyle";
        lblNodeLabelStyle.Size = new Size(33, 13);
        lblNodeLabelStyle.TabIndex = 21;
        lblNodeLabelStyle.Text = "Style:";
        chkPressure.ButtonProperties.BorderOffset = 2;
        // Pressure and demand share the same location. Non-EPANET layouts hide both, and
        // AdjustNodeForEpanet moves them to separate rows.
        chkPressure.Location = new Point(6, 311);
        chkPressure.Name = "chkPressure";
        chkPressure.Size = new Size(131, 17);
        chkPressure.TabIndex = 32;
        chkPressure.Text = "Pressure";
        chkDemand.ButtonProperties.BorderOffset = 2;
        chkDemand.Location = new Point(6, 311);
        chkDemand.Name = "chkDemand";
        chkDemand.Size = new Size(131, 17);
        chkDemand.TabIndex = 15;
        chkDemand.Text = "Demand";
        cmbNodeLabel.DefaultText = null;
        cmbNodeLabel.ListProperties.CheckBoxDataMember = "";
        cmbNodeLabel.ListProperties.DataSource = null;
        cmbNodeLabel.ListProperties.DisplayMember = "";
        cmbNodeLabel.Location = new Point(56, 246);
        cmbNodeLabel.Name = "cmbNodeLabel";
        cmbNodeLabel.SetDropDownOffset(0);
        cmbNodeLabel.Size = new Size(116, 20);
        cmbNodeLabel.TabIndex = 31;
        // Wired now, so it also fires while LoadNodeLabelFields picks the stored field. The
        // isLoading check in the handler keeps that from saving.
        cmbNodeLabel.SelectedIndexChanged += cmbNodeLabel_SelectedIndexChanged;
        lblNodeLabel.AutoSize = true;
        lblNodeLabel.Location = new Point(3, 249);
        lblNodeLabel.Name = "lblNodeLabel";
        lblNodeLabel.Size = new Size(36, 13);
        lblNodeLabel.TabIndex = 2;
        lblNodeLabel.Text = "Label:";
        grpLink.Controls.Add(cmbPosition);
        grpLink.Controls.Add(lblLinkLabelPosition);
        grpLink.Controls.Add(chkOverbank);
        grpLink.Controls.Add(cmbLinkLabel);
        grpLink.Controls.Add(chkConduitStat1);
        grpLink.Controls.Add(chkConduitStat3);
        grpLink.Controls.Add(lblLinkLabel);
        grpLink.Controls.Add(chkDownstreamInvert);
        grpLink.Controls.Add(chkSlope);
        grpLink.Controls.Add(chkConduitStat4);
        grpLink.Controls.Add(chkConduitStat2);
        grpLink.Controls.Add(chkConduitStat5);
        grpLink.Controls.Add(chkUpstreamInvert);
        grpLink.Location = new Point(442, 82);
        grpLink.Name = "grpLink";
        grpLink.Size = new Size(208, 349);
        grpLink.Style = default(GroupBoxStyle);
        grpLink.TabIndex = 50;
        grpLink.TabStop = false;
        grpLink.Text = "Link";
        cmbPosition.IsHighlighted(false);
        cmbPosition.HighlightColor(Color.White);
        cmbPosition.Caption(null);
        cmbPosition.PopupWidth(105);
        cmbPosition.IsActive(true);
        // Its change handler is attached in DHGLProperties_Load after LoadLinkSettings selects the
        // stored position.
        cmbPosition.Location = new Point(56, 249);
        cmbPosition.Name = "cmbPosition";
        cmbPosition.Size = new Size(105, 20);
        cmbPosition.TabIndex = 61;
        lblLinkLabelPosition.AutoSize = true;
        lblLinkLabelPosition.Location = new Point(3, 252);
        lblLinkLabelPosition.Name = "lblLinkLabelPosition";
        lblLinkLabelPosition.Size = new Size(47, 13);
        lblLinkLabelPosition.TabIndex = 41;
        lblLinkLabelPosition.Text = "Position:";
        cmbLinkLabel.IsHighlighted(false);
        cmbLinkLabel.HighlightColor(Color.White);
        cmbLinkLabel.Caption(null);
        cmbLinkLabel.PopupWidth(116);
        cmbLinkLabel.IsActive(true);
        cmbLinkLabel.Location = new Point(56, 223);
        cmbLinkLabel.Name = "cmbLinkLabel";
        cmbLinkLabel.Size = new Size(116, 20);
        cmbLinkLabel.TabIndex = 60;
        // Like cmbNodeLabel, this is wired before loading and relies on the isLoading check in its
        // handler.
        cmbLinkLabel.SelectedIndexChanged(cmbLinkLabel_SelectedIndexChanged);
        lblLinkLabel.AutoSize = true;
        lblLinkLabel.Location = new Point(3, 226);
        lblLinkLabel.Name = "lblLinkLabel";
        lblLinkLabel.Size = new Size(36, 13);
        lblLinkLabel.TabIndex = 2;
        lblLinkLabel.Text = "Label:";
        lblEGLNotes.AutoSize = true;
        lblEGLNotes.Location = new Point(8, 436);
        lblEGLNotes.Name = "lblEGLNotes";
        lblEGLNotes.Size = new Size(65, 13);
        lblEGLNotes.TabIndex = 51;
        lblEGLNotes.Text = "* Quasi-EGL";
        cmbSubTitle.DefaultText = null;
        cmbSubTitle.Editable = true;
        cmbSubTitle.ListProperties.CheckBoxDataMember = "";
        cmbSubTitle.ListProperties.DataSource = null;
        cmbSubTitle.ListProperties.DisplayMember = "";
        cmbSubTitle.Location = new Point(66, 58);
        cmbSubTitle.Name = "cmbSubTitle";
        cmbSubTitle.SetDropDownOffset(0);
        cmbSubTitle.Size = new Size(584, 20);
        cmbSubTitle.TabIndex = 2;
        label8.AutoSize = true;
        label8.Location = new Point(7, 61);
        label8.Name = "label8";
        label8.Size = new Size(48, 13);
        label8.TabIndex = 45;
        label8.Text = "Sub title:";
        cmbMainTitle.DefaultText = null;
        cmbMainTitle.Editable = true;
        cmbMainTitle.ListProperties.CheckBoxDataMember = "";
        cmbMainTitle.ListProperties.DataSource = null;
        cmbMainTitle.ListProperties.DisplayMember = "";
        cmbMainTitle.Location = new Point(66, 32);
        cmbMainTitle.Name = "cmbMainTitle";
        cmbMainTitle.SetDropDownOffset(0);
        cmbMainTitle.Size = new Size(584, 20);
        cmbMainTitle.TabIndex = 1;
        label9.AutoSize = true;
        label9.Location = new Point(7, 35);
        label9.Name = "label9";
        label9.Size = new Size(52, 13);
        label9.TabIndex = 43;
        label9.Text = "Main title:";
        btnDefault.DialogResult = DialogResult.Cancel;
        btnDefault.Location = new Point(426, 438);
        btnDefault.Name = "btnDefault";
        btnDefault.Size = new Size(141, 23);
        btnDefault.TabIndex = 89;
        btnDefault.Text = "Default";
        chkInclude2D.ButtonProperties.BorderOffset = 2;
        chkInclude2D.Location = new Point(28, 197);
        chkInclude2D.Name = "chkInclude2D";
        chkInclude2D.Size = new Size(143, 17);
        chkInclude2D.TabIndex = 29;
        chkInclude2D.Text = "Cross connection ID";
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(btnDefault);
        Controls.Add(cmbSubTitle);
        Controls.Add(label8);
        Controls.Add(lblEGLNotes);
        Controls.Add(cmbMainTitle);
        Controls.Add(label9);
        Controls.Add(grpLink);
        Controls.Add(grpNode);
        Controls.Add(grpGeneral);
        Controls.Add(btnOK);
        Margin = new Padding(4);
        Name = "DHGLProperties";
        Size = new Size(658, 470);
        // Loading the settings waits for the Load event, so all layout work in the constructor
        // finishes first.
        Load += DHGLProperties_Load;
        // Each call moves a control to index 0, the front of the z-order, so after the sequence
        // btnDefault is frontmost and btnOK, moved first, is behind the other controls listed
        // here.
        Controls.SetChildIndex(btnOK, 0);
        Controls.SetChildIndex(grpGeneral, 0);
        Controls.SetChildIndex(grpNode, 0);
        Controls.SetChildIndex(grpLink, 0);
        Controls.SetChildIndex(label9, 0);
        Controls.SetChildIndex(cmbMainTitle, 0);
        Controls.SetChildIndex(lblEGLNotes, 0);
        Controls.SetChildIndex(label8, 0);
        Controls.SetChildIndex(cmbSubTitle, 0);
        Controls.SetChildIndex(btnDefault, 0);
        grpGeneral.ResumeLayout(false);
        grpGeneral.PerformLayout();
        grpNode.ResumeLayout(false);
        grpNode.PerformLayout();
        grpLink.ResumeLayout(false);
        grpLink.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
