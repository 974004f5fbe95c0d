/*
 * Backstage is a UserControl whose left panel stacks four gallery panels (galFile, galRecent,
 * galProfessional, galExit). The main panel beside it shows one page at a time: the Projects page
 * is created in the constructor, and the other pages are created on first request and then reused.
 * Every gallery item carries a CategoryKind or StepKind tag on its label, and galExit_ItemClick
 * uses that tag to run a FormMain command or switch pages. The class also keeps the "Recent
 * Projects" registry list and builds markup label text for project entries, wrapped with
 * FitTextLine. It moves, renames and deletes project files in the same sequence each time: gather
 * source and target paths, open every source exclusively with LockFiles, refuse if any target
 * exists, then close each stream just before acting on its file. The projectsStale flag is set by
 * AddRecentFile and consumed when the Projects page is next shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using PCSWMM.Utility;

public partial class Backstage : UserControl
{
    /// <summary>
    /// Upper bound on the number of entries AddRecentFile writes back to the "Recent Projects"
    /// registry key; older entries beyond it are dropped.
    /// </summary>
    internal const int MaxRecentProjects = 128;
    /// <summary>
    /// Positions of tabs in galRecent, matching the order BuildMenuItems adds them: 0 is the
    /// StepKind.Option0 tab, 1 is StepKind.Option1 and 6 is StepKind.Option6.
    /// </summary>
    private const int ProjectsItemIndex = 0;
    private const int NewItemIndex = 1;
    private const int HelpItemIndex = 6;
    /// <summary>
    /// Cached clones of resource images, shared by all instances and rebuilt by DeleteIcon and
    /// PackageIcon whenever FormOpenLayer.IsImageValid rejects the cached one.
    /// </summary>
    private static Image deleteIcon;
    private static Image packageIcon;
    private FormMain formMain;
    private New newPage;
    private Projects projectsPage;
    private ImportB importPage;
    private Print printPage;
    private SaveSend saveSendPage;
    private Layout layoutPage;
    private Help helpPage;
    /// <summary>
    /// Hex form of the palette text colour that is currently embedded in every gallery label;
    /// RefreshCore compares it with the live palette to decide whether labels need recolouring.
    /// </summary>
    private string textColor;
    /// <summary>
    /// Set by MarkProjectsStale after AddRecentFile rewrites the registry list; cleared, with a
    /// SaveIfDirty call on the Projects page, the next time that page is shown or refreshed.
    /// </summary>
    private bool projectsStale;
    private IContainer components;
    private NUIPanel pnlLeft;
    private NUIPanel pnlMain;
    private NGalleryPanel galExit;
    private NGalleryPanel galProfessional;
    private NGalleryPanel galRecent;
    private NGalleryPanel galFile;
    private SeparatorLine line2;
    private NLineControl line1;
    private SeparatorLine line4;
    /// <summary>
    /// Thumbnail edge length: 512 pixels passed through AppHelpers.ScaleHorizontal for the current
    /// display.
    /// </summary>
    internal int thumbnailSize = AppHelpers.ScaleHorizontal(512);

    /// <summary>
    /// Returns the cached clone of Resources.Delete, recreating it when the cache fails
    /// FormOpenLayer.IsImageValid; AddWatermark draws this image over thumbnails.
    /// </summary>
    private static Image DeleteIcon()
    {
        if (!FormOpenLayer.IsImageValid(deleteIcon))
        {
            deleteIcon = (Image) Resources.Delete.Clone();
        }
        return deleteIcon;
    }

    /// <summary>
    /// Same lazy caching as DeleteIcon, for the image LoadProjectThumbnail returns for .pcz files.
    /// </summary>
    internal static Image PackageIcon()
    {
        if (!FormOpenLayer.IsImageValid(packageIcon))
        {
            packageIcon = (Image) Resources.package72.Clone();
        }
        return packageIcon;
    }

    /// <summary>
    /// The owner's font is applied before InitializeComponent so font-based auto scaling starts
    /// from it. BuildMenuItems must run before the layout code below, because gallery heights are
    /// computed from Items.Count. Three galleries send clicks straight to galExit_ItemClick;
    /// galRecent reaches the same method through its selection-changed handler instead, and its
    /// click handler only re-navigates help.
    /// </summary>
    public Backstage(FormMain owner)
    {
        this.formMain = owner;
        base.Font = this.formMain.Font;
        this.InitializeComponent();
        this.BackColor = NUIManager.Palette.Control;
        base.Resize += new EventHandler(this.Backstage_Resize);
        this.BuildMenuItems();
        this.projectsPage = new Projects(this);
        this.galRecent.BringToFront();
        this.galFile.ItemClick += new NGalleryItemEventHandler(this.galExit_ItemClick);
        this.galRecent.ItemClick += new NGalleryItemEventHandler(this.galRecent_ItemClick);
        this.galRecent.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(this.galRecent_ItemSelectionChanged);
        this.galProfessional.ItemClick += new NGalleryItemEventHandler(this.galExit_ItemClick);
        this.galExit.ItemClick += new NGalleryItemEventHandler(this.galExit_ItemClick);
        // Tab rows are 7 pixels wider than the left panel and galRecent is placed at x = -3, so
        // the tab highlight runs past both edges of the panel.
        int recentWidth = this.pnlLeft.Width + 7;
        Size clientSize = this.pnlLeft.ClientSize;
        int itemWidth = clientSize.Width - 8;
        // Command rows are 27 and tab rows 38 design pixels tall, scaled vertically for the
        // display.
        int commandHeight = AppHelpers.ScaleVertical(27);
        int tabHeight = AppHelpers.ScaleVertical(38);
        this.galFile.Location = new Point(3, this.galFile.Location.Y);
        this.galFile.Width = itemWidth;
        this.galFile.VScrollVisibility = default(ScrollVisibility);
        this.galFile.SelectionMode = default(GalleryPanelSelectionMode);
        this.galFile.ShowFocusRect = false;
        this.galFile.ItemSize = new NSize(itemWidth - 5, commandHeight);
        this.galFile.ItemLayout = default(GalleryPanelLayout);
        // galFile is sized for exactly four command rows. With the designer Y of 6 and no scaling,
        // top = 6 + 4 × 27 + 3 = 117, and each later block is stacked below the previous one using
        // this running value.
        int top = this.galFile.Location.Y + (commandHeight * 4) + 3;
        this.galFile.Height = top;
        this.line1.Location = new Point(this.line1.Location.X, top);
        // Chained assignment: line1 and line2 both take line4's width.
        this.line1.Width = this.line2.Width = this.line4.Width;
        // Continuing the unscaled example, top = 117 + 2 + 12 = 131, which is where galRecent
        // starts.
        top = top + this.line1.Height + 12;
        this.galRecent.Location = new Point(-3, top);
        this.galRecent.VScrollVisibility = default(ScrollVisibility);
        this.galRecent.SelectionMode = GalleryPanelSelectionMode.Single;
        this.galRecent.ShowFocusRect = false;
        this.galRecent.ItemSize = new NSize(recentWidth, tabHeight);
        this.galRecent.ItemLayout = default(GalleryPanelLayout);
        // One 38-pixel row per tab plus 3; with the seven tabs BuildMenuItems adds, 7 × 38 + 3 =
        // 269, so line2 lands at 131 + 269 + 12 = 412.
        this.galRecent.Height = tabHeight * this.galRecent.Items.Count + 3;
        top = top + this.galRecent.Height + 12;
        this.line2.Location = new Point(this.line2.Location.X, top);
        top = top + this.line2.Height + 8;
        this.galProfessional.Location = new Point(3, top);
        this.galProfessional.Width = itemWidth;
        this.galProfessional.VScrollVisibility = default(ScrollVisibility);
        this.galProfessional.SelectionMode = default(GalleryPanelSelectionMode);
        this.galProfessional.ShowFocusRect = false;
        this.galProfessional.ItemSize = new NSize(itemWidth - 6, commandHeight);
        this.galProfessional.ItemLayout = default(GalleryPanelLayout);
        // galProfessional's item count comes from FormMain.PopulateBackstageGallery, so its height
        // follows whatever that method adds.
        this.galProfessional.Height = commandHeight * this.galProfessional.Items.Count + 3;
        top = top + this.galProfessional.Height + 5;
        this.line4.Location = new Point(this.line4.Location.X, top);
        top = top + this.line4.Height + 8;
        this.galExit.Location = new Point(3, top);
        this.galExit.Width = itemWidth;
        this.galExit.VScrollVisibility = default(ScrollVisibility);
        this.galExit.SelectionMode = default(GalleryPanelSelectionMode);
        this.galExit.ShowFocusRect = false;
        this.galExit.ItemSize = new NSize(itemWidth, commandHeight);
        this.galExit.ItemLayout = default(GalleryPanelLayout);
        this.galExit.Height = commandHeight * this.galExit.Items.Count + 3;
        // line1 is hidden but was still positioned, so its height and the 12-pixel gap after it
        // still separate galFile from galRecent.
        this.line1.Visible = false;
        this.line4.LineStyle = DashStyle.Dash;
        this.line2.LineStyle = DashStyle.Dash;
    }

    /// <summary>
    /// Keeps the left panel full height and stretches the main panel from its fixed left edge to
    /// the right and bottom of the control; any exception is only written to the console.
    /// </summary>
    private void Backstage_Resize(object sender, EventArgs e)
    {
        try
        {
            this.pnlLeft.Height = base.ClientSize.Height;
            this.pnlMain.Width = base.ClientSize.Width - this.pnlMain.Location.X;
            this.pnlMain.Height = base.ClientSize.Height;
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Routes an item by the type of its label Tag. CategoryKind values run FormMain commands and
    /// StepKind values switch the main page. Commands that test Label.Enabled do nothing for
    /// disabled items. EnsureProjectOpen(false) demands an open SWMM project and shows a message
    /// otherwise. CategoryKind values without a case here fall out of the switch and do nothing.
    /// </summary>
    private void galExit_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        NGalleryItem item = e.Item;
        if ((item != null) && (item.Label != null))
        {
            object tag = item.Label.Tag;
            if (tag is CategoryKind)
            {
                switch ((CategoryKind) tag)
                {
                    // Shows the right dock and invalidates the main form before calling
                    // SaveProject.
                    case CategoryKind.Option0:
                        this.formMain.ShowRightDock();
                        this.formMain.Invalidate();
                        this.formMain.SaveProject();
                        return;

                    case CategoryKind.Option1:
                        this.formMain.ShowRightDock();
                        this.formMain.SaveProject2();
                        return;

                    case CategoryKind.Option2:
                        this.formMain.OpenProjectDialog();
                        return;

                    case CategoryKind.Option3:
                        this.formMain.CloseProjectInternal(true, false, true, true, true, null);
                        return;

                    case CategoryKind.Option4:
                        if (item.Label.Enabled && this.EnsureProjectOpen(false))
                        {
                            this.formMain.RunFloodAnalysis(false);
                        }
                        return;

                    case CategoryKind.Option5:
                        if (item.Label.Enabled && this.EnsureProjectOpen(false))
                        {
                            this.formMain.RunErosion();
                        }
                        return;

                    case CategoryKind.Option6:
                        if (item.Label.Enabled && this.EnsureProjectOpen(false))
                        {
                            this.formMain.Show2DSetupDialog();
                        }
                        return;

                    case CategoryKind.Option7:
                        // Option7 is the only command that passes true, so an open EPANET project
                        // also satisfies the check.
                        if (item.Label.Enabled && this.EnsureProjectOpen(true))
                        {
                            this.formMain.ResetIfBusy();
                        }
                        return;

                    case CategoryKind.Option8:
                        // Option8 checks only that the item is enabled; no open project is
                        // required.
                        if (item.Label.Enabled)
                        {
                            this.formMain.RunReporting();
                        }
                        return;

                    case CategoryKind.Option9:
                        // On the EPANET engine the defaults dialog comes from the EPANET project,
                        // and nothing opens if GetEpanetProject returns null; otherwise an open
                        // SWMM project is required first.
                        if (this.formMain.IsEpanetEngine())
                        {
                            this.formMain.ShowRightDock();
                            this.formMain.GetEpanetProject()?.ShowDefaultsDialog();
                            return;
                        }
                        if (this.EnsureProjectOpen(false))
                        {
                            this.formMain.ShowRightDock();
                            this.formMain.ShowDefaultsDialog();
                        }
                        return;

                    case CategoryKind.Option10:
                        this.formMain.ShowPreferences(false, false, false);
                        return;

                    case CategoryKind.Option11:
                        this.formMain.ShowRightDock();
                        this.formMain.Close();
                        return;

                    case CategoryKind.Option13:
                        if (item.Label.Enabled && this.EnsureProjectOpen(false))
                        {
                            this.formMain.RunRunoff();
                        }
                        return;

                    case CategoryKind.Option14:
                        if (item.Label.Enabled && this.EnsureProjectOpen(false))
                        {
                            this.formMain.ShowEventsAnalysisDialog();
                        }
                        return;
                }
            }
            else
            {
                tag = item.Label.Tag;
                if (tag is StepKind)
                {
                    switch ((StepKind) tag)
                    {
                        // The page is shown first; if the recent list changed since the last
                        // display, the flag is cleared and the page's SaveIfDirty runs.
                        case StepKind.Option0:
                            this.ShowPage(this.projectsPage);
                            if (this.projectsStale)
                            {
                                this.projectsStale = false;
                                this.projectsPage.SaveIfDirty();
                            }
                            return;

                        case StepKind.Option1:
                            // Each page below is built on first request and reused afterwards;
                            // ShowPage only detaches pages, so their state survives switching, and
                            // ResetPanels refreshes the ones that exist.
                            if (this.newPage == null)
                            {
                                this.newPage = new New(this);
                            }
                            this.ShowPage(this.newPage);
                            return;

                        case StepKind.Option2:
                            if (this.importPage == null)
                            {
                                this.importPage = new ImportB(this);
                            }
                            this.ShowPage(this.importPage);
                            return;

                        case StepKind.Option3:
                            if (this.printPage == null)
                            {
                                this.printPage = new Print(this);
                            }
                            this.ShowPage(this.printPage);
                            return;

                        case StepKind.Option4:
                            if (this.saveSendPage == null)
                            {
                                this.saveSendPage = new SaveSend(this);
                            }
                            this.ShowPage(this.saveSendPage);
                            return;

                        case StepKind.Option5:
                            if (this.layoutPage == null)
                            {
                                // Unlike the other pages, Layout is constructed without a
                                // reference to this control.
                                this.layoutPage = new Layout();
                            }
                            this.ShowPage(this.layoutPage);
                            return;

                        case StepKind.Option6:
                            this.ShowHelpPage();
                            return;
                    }
                    // A StepKind value with no case empties the main panel.
                    this.ShowPage(null);
                }
            }
        }
    }

    /// <summary>
    /// Acts only on the tab at index 6, which BuildMenuItems creates for StepKind.Option6. Clicks
    /// arrive even on an already selected tab, which raises no selection change, so this
    /// re-navigates an existing help page.
    /// </summary>
    private void galRecent_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        if ((e.Item != null) && (e.Item.Index == 6))
        {
            if (this.helpPage != null)
            {
                this.helpPage.NavigateToHelp();
            }
        }
    }

    /// <summary>
    /// Page switching for galRecent is driven from here; an event that leaves no item, or more than
    /// one item, selected is ignored.
    /// </summary>
    private void galRecent_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
    {
        if ((this.galRecent.SelectedItems != null) && (this.galRecent.SelectedItems.Length == 1))
        {
            NGalleryItemEventArgs args = new NGalleryItemEventArgs(this.galRecent.SelectedItems[0]);
            this.galExit_ItemClick(sender, args);
        }
    }

    internal void LoadProject(ProjectScenario scenario)
    {
        this.projectsPage.UpdateEntry(scenario);
    }

    /// <summary>
    /// Rebuilds every gallery, which re-reads the localised strings and palette colour, reloads the
    /// Projects page news, then asks each page already created to refresh its items or text. Pages
    /// not yet created are skipped.
    /// </summary>
    internal void ResetPanels()
    {
        this.BuildMenuItems();
        this.projectsPage.ReloadNews(true);
        if (this.newPage != null)
        {
            this.newPage.LoadItems();
        }
        if (this.importPage != null)
        {
            this.importPage.FillItems();
        }
        if (this.printPage != null)
        {
            this.printPage.LoadItems();
        }
        if (this.saveSendPage != null)
        {
            this.saveSendPage.RefreshItems();
        }
        if (this.layoutPage != null)
        {
            this.layoutPage.ApplyLocalizedText();
        }
        if (this.helpPage != null)
        {
            this.helpPage.RefreshTexts();
        }
    }

    internal void HideBackstage()
    {
        this.Visible = false;
    }

    internal void RaiseBackstage()
    {
        this.BringToFront();
    }

    /// <summary>
    /// RefreshRequest packs the argument into an object so the blocking Invoke can use a
    /// parameterless MethodInvoker; on the UI thread RefreshCore runs directly.
    /// </summary>
    internal void RefreshOnUiThread(bool showHelpWhenEmpty = false)
    {
        RefreshRequest request = new RefreshRequest {
            owner = this,
            showHelpWhenEmpty = showHelpWhenEmpty
        };
        if (base.InvokeRequired)
        {
            base.Invoke(new MethodInvoker(request.Execute));
        }
        else
        {
            this.RefreshCore(request.showHelpWhenEmpty);
        }
    }

    /// <summary>
    /// If the palette text colour has changed, the old hex is replaced in all four galleries. An
    /// empty main panel then gets help or the default tab. If the panel holds exactly one page,
    /// stale Projects or pending help work is handled. Exceptions go to the error dialog.
    /// </summary>
    private void RefreshCore(bool showHelpWhenEmpty)
    {
        try
        {
            this.pnlMain.BackColor = this.formMain.color_3;
            string color = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
            // textColor is stored only after the replacements, so the next comparison uses the
            // colour the labels now contain.
            if (color != this.textColor)
            {
                ProjectFile.ReplaceGalleryLabelText(this.galFile, this.textColor, color);
                ProjectFile.ReplaceGalleryLabelText(this.galRecent, this.textColor, color);
                ProjectFile.ReplaceGalleryLabelText(this.galProfessional, this.textColor, color);
                ProjectFile.ReplaceGalleryLabelText(this.galExit, this.textColor, color);
                this.textColor = color;
            }
            // An empty panel, such as on first display, receives a page here. The count check
            // after this block then sees that page and applies the same stale and pending handling
            // to it.
            if (this.pnlMain.Controls.Count == 0)
            {
                if (showHelpWhenEmpty)
                {
                    this.ShowHelpPage();
                }
                else
                {
                    this.SelectDefaultTab();
                }
            }
            if (this.pnlMain.Controls.Count == 1)
            {
                Control control = this.pnlMain.Controls[0];
                if (control == this.projectsPage)
                {
                    if (this.projectsStale)
                    {
                        // ShowPage detaches and re-adds the page, which also triggers its Flush if
                        // it implements IFlushable, before the pending save runs.
                        this.ShowPage(this.projectsPage);
                        this.projectsStale = false;
                        this.projectsPage.SaveIfDirty();
                    }
                }
                else if (control == this.helpPage)
                {
                    this.helpPage.RefreshIfPending();
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    internal bool IsHelpShowing()
    {
        // True only when the help page is the single control in the main panel.
        return ((this.pnlMain.Controls.Count == 1) && (this.pnlMain.Controls[0] == this.helpPage));
    }

    /// <summary>
    /// Builds markup for a project gallery item: the HTML-encoded file name and, for .inp files,
    /// the project title in grey below it, wrapped to the item width. PackageGalleryItem entries
    /// receive only a tooltip. The label Tag is set to the path, which GetSelection reads back for
    /// plain items. Any exception leaves the method silently.
    /// </summary>
    internal void SetProjectItemLabel(NGalleryItem galleryItem, string path, int width)
    {
        NLabelElement element = null;
        try
        {
            if (galleryItem != null)
            {
                element = galleryItem.Label;
            }
            if ((element != null) && !string.IsNullOrEmpty(path))
            {
                if (galleryItem is PackageGalleryItem)
                {
                    element.TooltipText = path;
                }
                else
                {
                    string text = Path.GetExtension(path);
                    string title = null;
                    // The extension check ignores case and surrounding spaces; only .inp files are
                    // read for a title, taking one title line with note tokens stripped.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".inp"))
                    {
                        title = CaptionTextBox.StripNoteTokens(ProjectInputReader.ReadTitleLines(path, 1));
                    }
                    string grayColor = AppHelpers.ColorToHex(Color.Gray);
                    // The name is HTML-encoded because the label text is parsed as markup;
                    // wrapping is measured on this encoded form.
                    string name = HttpUtility.HtmlEncode(Path.GetFileNameWithoutExtension(path));
                    int lineCount = 1;
                    Font font = null;
                    // The measuring font matches the font the markup will name: Chinese uses the
                    // localised UI font 2 points larger and bold, other languages use Arial 10
                    // bold.
                    if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                    {
                        font = new Font(Localizer2.GetFontName(), Localizer2.GetUiFont().Size + 2f, FontStyle.Bold);
                    }
                    else
                    {
                        font = new Font("Arial", 10f, FontStyle.Bold);
                    }
                    Graphics graphics = Graphics.FromHwnd(base.Handle);
                    char[] chars = name.ToCharArray();
                    int start = 0;
                    int end = 0;
                    // The usable text width is the item width minus 92 pixels.
                    int maxWidth = width - 92;
                    // lineCount starts at 1 and grows by one for each further line FitTextLine
                    // reports; each pass continues from the previous line's end.
                    while (FitTextLine(name, chars, maxWidth, ref start, ref end, graphics, font, out bool brokeWord))
                    {
                        lineCount++;
                        start = end;
                    }
                    if (string.IsNullOrEmpty(title))
                    {
                        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                        {
                            text = string.Format("<font face='{0}' size='{1}'>{2}</font>", Localizer2.GetFontName(), Localizer2.GetUiFont().Size + 2f, name);
                        }
                        else
                        {
                            text = "<font size='10'>" + name + "</font>";
                        }
                    }
                    else
                    {
                        // Line breaks become spaces so the title wraps as one run of text; the
                        // tests use > 0, so a break at index 0 is not replaced.
                        if (title.IndexOf('\r') > 0)
                        {
                            title = title.Replace('\r', ' ');
                        }
                        if (title.IndexOf('\n') > 0)
                        {
                            title = title.Replace('\n', ' ');
                        }
                        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                        {
                            font = this.formMain.Font;
                        }
                        else
                        {
                            font = new Font("Arial", 8f, FontStyle.Regular);
                        }
                        // Counts the title's first line. start restarts at 0 on the title text,
                        // and FitTextLine overwrites end on each call.
                        lineCount++;
                        start = 0;
                        chars = title.ToCharArray();
                        while (FitTextLine(title, chars, maxWidth, ref start, ref end, graphics, font, out bool titleBrokeWord))
                        {
                            lineCount++;
                            start = end;
                            // Caps the label. With a one-line name the counter reaches 6 after the
                            // fourth extra title line is found, so the title is cut after its
                            // fourth line; a two-line name leaves three title lines.
                            if (lineCount == 6)
                            {
                                if (titleBrokeWord)
                                {
                                    // When the cut line was split inside a word, the cut point
                                    // moves back two characters before " ..." is appended.
                                    end -= 2;
                                }
                                title = title.Substring(0, end) + " ...";
                                break;
                            }
                        }
                        // Encoding happens after truncation so the Substring indices above refer
                        // to the raw title.
                        title = HttpUtility.HtmlEncode(title);
                        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
                        {
                            // The name is followed by a line break and a transparent shape 3
                            // pixels high that acts as a spacer, then the title in grey; {3} is
                            // the font face, {4} the enlarged size for the name and {5} the plain
                            // UI size for the title.
                            text = string.Format("<font face='{3}' size='{4}'>{2}</font><br/><shape shape='0' size='2000,3' color='transparent'></shape><font face='{3}' size='{5}' color='{0}'>{1}</font>", new object[] { grayColor, title, name, Localizer2.GetFontName(), Localizer2.GetUiFont().Size + 2f, Localizer2.GetUiFont().Size });
                        }
                        else
                        {
                            text = "<font size='10'>" + name + string.Format("</font><br/><shape shape='0' size='2000,3' color='transparent'></shape><font color='{0}'>{1}</font>", grayColor, title);
                        }
                    }
                    // Suspend and Resume group the property changes; the Tag written here is what
                    // GetSelection later treats as the item's path.
                    element.Suspend();
                    element.Text = text;
                    element.TooltipText = path;
                    element.Style.TextRenderMode = TextRenderMode.HintNatural;
                    element.Tag = path;
                    element.Resume();
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Smaller variant of SetProjectItemLabel for a bare label element: Arial 8 throughout, a bold
    /// name, up to two title lines read from .inp files, and a right-aligned paragraph holding the
    /// file's last write time. It has no Chinese font branch and likewise swallows any exception.
    /// </summary>
    internal void SetProjectLabel(NLabelElement labelElement, string path, int width)
    {
        try
        {
            if ((labelElement != null) && !string.IsNullOrEmpty(path))
            {
                string text = Path.GetExtension(path);
                string title = null;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(text, ".inp"))
                {
                    title = ProjectInputReader.ReadTitleLines(path, 2);
                }
                string name = HttpUtility.HtmlEncode(Path.GetFileNameWithoutExtension(path));
                int lineCount = 1;
                Font font = new Font("Arial", 8f, FontStyle.Bold);
                Graphics graphics = Graphics.FromHwnd(base.Handle);
                char[] chars = name.ToCharArray();
                int start = 0;
                int end = 0;
                int maxWidth = width - 92;
                while (FitTextLine(name, chars, maxWidth, ref start, ref end, graphics, font, out bool brokeWord))
                {
                    lineCount++;
                    start = end;
                }
                if (string.IsNullOrEmpty(title))
                {
                    text = "<font size='8' face='Arial'><b>" + name + "</b></font>";
                }
                else
                {
                    // "\r\n" is collapsed first so a CR-LF pair becomes one space, not two.
                    if (title.IndexOf("\r\n") > 0)
                    {
                        title = title.Replace("\r\n", " ");
                    }
                    if (title.IndexOf('\r') > 0)
                    {
                        title = title.Replace('\r', ' ');
                    }
                    if (title.IndexOf('\n') > 0)
                    {
                        title = title.Replace('\n', ' ');
                    }
                    font = new Font("Arial", 8f, FontStyle.Regular);
                    lineCount++;
                    start = 0;
                    chars = title.ToCharArray();
                    while (FitTextLine(title, chars, maxWidth, ref start, ref end, graphics, font, out bool titleBrokeWord))
                    {
                        lineCount++;
                        start = end;
                        // Limit is one line lower than in SetProjectItemLabel: with a one-line
                        // name the title keeps three lines before " ...".
                        if (lineCount == 5)
                        {
                            if (titleBrokeWord)
                            {
                                end -= 2;
                            }
                            title = title.Substring(0, end) + " ...";
                            break;
                        }
                    }
                    title = HttpUtility.HtmlEncode(title);
                    text = "<font size='8' face='Arial'><b>" + name + string.Format("</b><br/><shape shape='0' size='2000,3' color='transparent'></shape>{0}</font>", title);
                }
                FileInfo info = new FileInfo(path);
                // LastWriteTime is formatted with DateTime's default ToString for the current
                // culture.
                text = text + "<p align='right'><font size='8' face='Arial'>" + info.LastWriteTime.ToString() + "</font></p>";
                labelElement.Suspend();
                labelElement.Text = text;
                labelElement.TooltipText = path;
                labelElement.Style.TextRenderMode = TextRenderMode.HintNatural;
                labelElement.Tag = path;
                labelElement.Resume();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Fits text on a single line. The width of " ..." is reserved first; if FitTextLine reports
    /// more text beyond the first line, the text is cut there (two characters earlier when a word
    /// was split) and " ..." is appended. When end is 0 the text is returned unchanged.
    /// </summary>
    internal static string TruncateText(string text, int maxWidth, Graphics graphics, Font font)
    {
        int ellipsisWidth = AppHelpers.MeasureTextWidth(" ...", font);
        maxWidth -= ellipsisWidth;
        int start = 0;
        int end = 0;
        bool brokeWord;
        if (FitTextLine(text, text.ToCharArray(), maxWidth, ref start, ref end, graphics, font, out brokeWord))
        {
            if (brokeWord)
            {
                end -= 2;
            }
            if (end > 0)
            {
                text = text.Substring(0, end) + " ...";
            }
        }
        return text;
    }

    /// <summary>
    /// Finds where the line starting at start should end. Breakpoints are spaces and punctuation
    /// other than ')' and ']'. It grows the segment breakpoint by breakpoint until it is wider than
    /// maxWidth or reaches the end of the text. It then backs up to the last breakpoint. Example:
    /// with "aa bb cc", where "aa bb" fits but the whole string does not, end becomes 5, the space,
    /// and true is returned, so the next line starts at that space.
    /// </summary>
    internal static bool FitTextLine(string text, char[] chars, int maxWidth, ref int start, ref int end, Graphics graphics, Font font, out bool brokeWord)
    {
        int position = start;
        brokeWord = false;
        try
        {
            int index;
            string segment;
            while (true)
            {
                // Jumps to the next breakpoint after position, or to chars.Length when none
                // remains.
                for (index = position + 1; index < chars.Length; index++)
                {
                    if ((chars[index] == ' ') || (char.IsPunctuation(chars[index]) && (chars[index] != ')') && (chars[index] != ']')))
                    {
                        break;
                    }
                }
                segment = text.Substring(start, index - start);
                // Measures from start, not from position, so the test covers the whole line built
                // so far.
                if ((graphics.MeasureString(segment, font).Width > maxWidth) || (index == chars.Length))
                {
                    break;
                }
                position = index;
            }
            int last = index - 1;
            // Scans back from the character before the overflow point for the last breakpoint at
            // or after start.
            for (index = last; index >= start; index--)
            {
                if ((chars[index] == ' ') || (char.IsPunctuation(chars[index]) && (chars[index] != ')') && (chars[index] != ']')))
                {
                    break;
                }
            }
            // No usable breakpoint means one word is too wide, so it is split by characters.
            // Example: for "abcdef" where only "abc" fits, "abcd" is the first prefix too wide, so
            // end = 4, brokeWord is set and true is returned. For a single word that fits, such as
            // "aa", the loop does not run and end = 1 with false returned.
            if (index <= start)
            {
                for (index = start + 1; index < last; index++)
                {
                    segment = text.Substring(start, index - start);
                    if (!(graphics.MeasureString(segment, font).Width <= maxWidth))
                    {
                        brokeWord = true;
                        break;
                    }
                }
            }
            end = index;
            // True while end lies before the last character, meaning callers should start another
            // line at end.
            return end < chars.Length - 1;
        }
        catch
        {
            // Any exception ends wrapping: end is set to the last index and false is returned.
            end = chars.Length - 1;
            return false;
        }
    }

    /// <summary>
    /// After files are moved or renamed, finds the first scenario whose InputPath matches the
    /// project's current input file, points it at newPath with a fresh ProjectFile, and updates the
    /// gallery entry if it is a PackageGalleryItem. ScenarioManager then applies the rename and
    /// saves, told whether a rename took place.
    /// </summary>
    internal void UpdateRenamedScenario(ProjectFile project, string oldPath, string newPath, NGalleryItem galleryItem)
    {
        int index = -1;
        for (int i = 0; i < project.Scenarios.Count; i++)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(project.InputFilePath, project.Scenarios[i].InputPath))
            {
                index = i;
                break;
            }
        }
        if (index >= 0)
        {
            project.Scenarios[index].FilePath = newPath;
            project.Scenarios[index].gclass1_0 = new ProjectFile(newPath, false);
            PackageGalleryItem packageItem = galleryItem as PackageGalleryItem;
            if (packageItem != null)
            {
                packageItem.ChangeEntry(project.Scenarios[index]);
            }
        }
        ScenarioManager.ApplyRename(project, oldPath, newPath, out bool renamed);
        ScenarioManager.SaveAndRefresh(project, renamed);
    }

    /// <summary>
    /// Repopulates all four galleries from localised strings in the current palette text colour,
    /// and records that colour in textColor for RefreshCore. The tags attached here are the keys
    /// galExit_ItemClick dispatches on.
    /// </summary>
    private void BuildMenuItems()
    {
        this.textColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
        // galRecent tabs all use this empty 16×16 bitmap so their text is indented like the
        // command rows, which have icons.
        Bitmap image = new Bitmap(16, 16);
        this.galFile.Items.Clear();
        AddGalleryItem(this.galFile, Resources._16_save, FormatGalleryLabel(Localizer2.GetLocalizedString("1163"), this.textColor), CategoryKind.Option0);
        AddGalleryItem(this.galFile, Resources.SaveAs, FormatGalleryLabel(Localizer2.GetLocalizedString("2389"), this.textColor), CategoryKind.Option1);
        AddGalleryItem(this.galFile, Resources._16_openProject, FormatGalleryLabel(Localizer2.GetLocalizedString("218"), this.textColor), CategoryKind.Option2);
        AddGalleryItem(this.galFile, Resources.FileClose, FormatGalleryLabel(Localizer2.GetLocalizedString("199"), this.textColor), CategoryKind.Option3);
        this.galRecent.Items.Clear();
        // Tab order is relied on elsewhere: SelectDefaultTab uses indices 0 and 1, and
        // galRecent_ItemClick, ShowHelpTopic and GetRecentItemPosition use index 6.
        AddGalleryItem(this.galRecent, image, this.FormatTabLabel(Localizer2.GetLocalizedString("2390"), this.textColor), StepKind.Option0);
        AddGalleryItem(this.galRecent, image, this.FormatTabLabel(Localizer2.GetLocalizedString("220"), this.textColor), StepKind.Option1);
        AddGalleryItem(this.galRecent, image, this.FormatTabLabel(Localizer2.GetLocalizedString("442"), this.textColor), StepKind.Option2);
        AddGalleryItem(this.galRecent, image, this.FormatTabLabel(Localizer2.GetLocalizedString("2242"), this.textColor), StepKind.Option3);
        string prefix = Localizer2.GetLocalizedString("2391");
        // This string alone is escaped, because a bare '&' would otherwise be read as the start of
        // a markup entity.
        prefix = prefix.Replace("&", "&amp;");
        AddGalleryItem(this.galRecent, image, this.FormatTabLabel(prefix, this.textColor), StepKind.Option4);
        AddGalleryItem(this.galRecent, image, this.FormatTabLabel(Localizer2.GetLocalizedString("2392"), this.textColor), StepKind.Option5);
        AddGalleryItem(this.galRecent, image, this.FormatTabLabel(Localizer2.GetLocalizedString("2393"), this.textColor), StepKind.Option6);
        FormMain.PopulateBackstageGallery(this.galProfessional, this.textColor);
        this.galExit.Items.Clear();
        AddGalleryItem(this.galExit, Resources.defaults, FormatGalleryLabel(Localizer2.GetLocalizedString("2394"), this.textColor), CategoryKind.Option9);
        AddGalleryItem(this.galExit, Resources._16_options, FormatGalleryLabel(Localizer2.GetLocalizedString("1045"), this.textColor), CategoryKind.Option10);
        AddGalleryItem(this.galExit, Resources.exit16, FormatGalleryLabel(Localizer2.GetLocalizedString("844"), this.textColor), CategoryKind.Option11);
    }

    /// <summary>
    /// Chooses tab 0 when the "Recent Projects" key lists any value and tab 1 when it is missing or
    /// empty. It selects that tab alone and runs the same dispatch as a click on it.
    /// </summary>
    private void SelectDefaultTab()
    {
        if (this.galRecent.Items.Count > 0)
        {
            string[] names = AppHelpers.ListRegistryValueNames(null, "Recent Projects");
            int index = 0;
            if ((names == null) || (names.Length == 0))
            {
                index = 1;
            }
            this.galRecent.DeselectAllButOne(null);
            this.galRecent.Items[index].Selected = true;
            NGalleryItemEventArgs args = new NGalleryItemEventArgs(this.galRecent.Items[index]);
            this.galExit_ItemClick(this.galRecent, args);
        }
    }

    internal int GetContentWidth()
    {
        // Width available to page content: the main panel width less 36 pixels.
        return (this.pnlMain.Width - 36);
    }

    /// <summary>
    /// Keeps the recent list most-recent-first. The new path goes first; old entries follow in
    /// registry order, skipping duplicates (case-insensitive), the scenarios' input paths and paths
    /// that fail IsValidLayerPath. The key is rewritten as values "1".."N", capped at
    /// MaxRecentProjects. Example: stored 1=A, 2=B, 3=C, adding B with one scenario whose InputPath
    /// is C gives 1=B, 2=A.
    /// </summary>
    internal void AddRecentFile(string path, List<ProjectScenario> scenarios)
    {
        try
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                int num;
                string[] names = AppHelpers.ListRegistryValueNames(null, "Recent Projects");
                // With no key yet, only value "1" is written, and the Projects page is not marked
                // stale on this path.
                if (names == null)
                {
                    AppHelpers.WriteRegistryString(null, "Recent Projects", "1", path);
                }
                else
                {
                    List<string> list = new List<string> {
                        path
                    };
                    // Used as a case-insensitive set of paths to exclude; only its keys are
                    // tested.
                    Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase) {
                        { 
                            path,
                            0
                        }
                    };
                    if (scenarios != null)
                    {
                        for (num = 0; num < scenarios.Count; num++)
                        {
                            if (!seen.ContainsKey(scenarios[num].InputPath))
                            {
                                seen.Add(scenarios[num].InputPath, num);
                            }
                        }
                    }
                    for (int i = 0; i < names.Length; i++)
                    {
                        path = AppHelpers.ReadRegistryString(null, "Recent Projects", names[i], "");
                        if ((!string.IsNullOrEmpty(path) && !seen.ContainsKey(path)) && ProjectFile.IsValidLayerPath(path))
                        {
                            seen.Add(path, i);
                            list.Add(path);
                        }
                    }
                    // The whole key is deleted and rewritten so the numbering stays dense from 1
                    // with no gaps left by dropped entries.
                    AppHelpers.DeleteRegistryKey(null, "Recent Projects");
                    int count = (list.Count < MaxRecentProjects) ? list.Count : MaxRecentProjects;
                    for (num = 0; num < count; num++)
                    {
                        AppHelpers.WriteRegistryString(null, "Recent Projects", (num + 1).ToString(), list[num]);
                    }
                    this.MarkProjectsStale();
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    internal void MarkProjectsStale()
    {
        this.projectsStale = true;
    }

    /// <summary>
    /// Reports whether the mouse is over a disabled item: a disabled galProfessional item (whose
    /// tooltip is closed here) or a disabled item on a visible New page. The screen position is
    /// converted to the gallery's client coordinates before hit-testing; false when the control is
    /// hidden.
    /// </summary>
    internal bool ShouldKeepOpen()
    {
        Point position = Control.MousePosition;
        if (this.Visible)
        {
            position = this.galProfessional.PointToClient(position);
            NPoint point = new NPoint(position.X, position.Y);
            NGalleryItem item = this.galProfessional.ItemFromPoint(point, true);
            if ((item != null) && !item.Label.Enabled)
            {
                NTooltipController.Instance.Close();
                return true;
            }
            if ((this.newPage != null) && this.newPage.Visible)
            {
                return this.newPage.IsMouseOverDisabledItem();
            }
        }
        return false;
    }

    /// <summary>
    /// Creates the help page if needed and selects tab 6, which can itself show help through the
    /// selection handler. The page is shown here only if it is not already the sole page, then
    /// navigated to the topic. Failures go to the console only.
    /// </summary>
    internal void ShowHelpTopic(string topic)
    {
        try
        {
            if (this.helpPage == null)
            {
                this.helpPage = new Help();
            }
            if (!this.galRecent.Items[6].Selected)
            {
                this.galRecent.Items[6].Selected = true;
            }
            if ((this.pnlMain.Controls.Count != 1) || (this.pnlMain.Controls[0] != this.helpPage))
            {
                this.ShowPage(this.helpPage);
            }
            this.helpPage.NavigateTo(topic);
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Follows ActiveControl through nested UserControls. If the innermost active control is a
    /// TextBox, focus moves to the next control (forward, any tab stop, not nested, wrapping) and
    /// true is returned. Otherwise, if a Projects page lies on the chain with pending changes, its
    /// panel selection is cleared and true is returned.
    /// </summary>
    internal bool HandleKeyAction()
    {
        Projects projects = null;
        UserControl current = this;
        while (current != null)
        {
            if (!(current.ActiveControl is UserControl))
            {
                if (current.ActiveControl is TextBox)
                {
                    current.SelectNextControl(current.ActiveControl, true, false, false, true);
                    return true;
                }
                break;
            }
            current = (UserControl) current.ActiveControl;
            if (current is Projects)
            {
                projects = (Projects) current;
            }
        }
        if ((projects != null) && projects.HasPendingChanges())
        {
            projects.ClearPanelSelection();
            return true;
        }
        return false;
    }

    private void ShowHelpPage()
    {
        if (this.helpPage == null)
        {
            this.helpPage = new Help();
        }
        this.ShowPage(this.helpPage);
    }

    /// <summary>
    /// Removes every page from the main panel, iterating from the end so RemoveAt does not shift
    /// the remaining indices. It then docks the new page to fill, applies the main form's colour
    /// and flushes it if it implements IFlushable. Pages are only detached, not disposed, so cached
    /// pages can be shown again; null leaves the panel empty.
    /// </summary>
    internal void ShowPage(Control page)
    {
        this.pnlMain.SuspendLayout();
        for (int i = this.pnlMain.Controls.Count - 1; i >= 0; i--)
        {
            this.pnlMain.Controls.RemoveAt(i);
        }
        if (page != null)
        {
            this.pnlMain.Controls.Add(page);
            page.Dock = DockStyle.Fill;
            page.Visible = true;
            page.BackColor = this.formMain.color_3;
            IFlushable flushable = page as IFlushable;
            if (flushable != null)
            {
                flushable.Flush();
            }
        }
        this.pnlMain.ResumeLayout();
    }

    /// <summary>
    /// Returns a point in the left panel for a box of the given height, vertically centred on the
    /// tab at index 6 plus 2 pixels. Example: galRecent at y 131 with 38-pixel rows and height 48
    /// gives y = 131 + 228 + 2 − 5 = 356, x = 3.
    /// </summary>
    internal Point GetRecentItemPosition(int height)
    {
        int x = 3;
        int y = this.galRecent.Location.Y;
        y += (6 * this.galRecent.ItemSize.Height) + 2;
        y -= (height - this.galRecent.ItemSize.Height) / 2;
        return new Point(x, y);
    }

    /// <summary>
    /// Succeeds for an open EPANET project when allowEpanet is set, or for the SWMM engine when
    /// both gclass1_0 and GetProject() are non-null; otherwise it shows a message and returns
    /// false.
    /// </summary>
    internal bool EnsureProjectOpen(bool allowEpanet = true)
    {
        if (allowEpanet && (this.formMain.IsEpanetEngine() && (this.formMain.GetEpanetProject() != null)))
        {
            return true;
        }
        if (this.formMain.IsSwmmEngine() && ((this.formMain.gclass1_0 != null) && (this.formMain.GetProject() != null)))
        {
            return true;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
        return false;
    }

    /// <summary>
    /// Tab labels are one size larger than command labels (9 against 8); in Chinese they use the UI
    /// font at its size plus 2.
    /// </summary>
    private string FormatTabLabel(string text, string color)
    {
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            return string.Format("<font face='{2}' size='{3}' color='{0}'>{1}</font>", new object[] { color, text, Localizer2.GetFontName(), Localizer2.GetUiFont().Size + 2f });
        }
        return string.Format("<font size='9' color='{0}'>{1}</font>", color, text);
    }

    /// <summary>
    /// Command label markup: size 8 in the given colour, or the Chinese UI font at its own size.
    /// Shared with other classes through its static access.
    /// </summary>
    internal static string FormatGalleryLabel(string text, string color)
    {
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            return string.Format("<font face='{2}' size='{3}' color='{0}'>{1}</font>", new object[] { color, text, Localizer2.GetFontName(), Localizer2.GetUiFont().Size });
        }
        return string.Format("<font size='8' color='{0}'>{1}</font>", color, text);
    }

    /// <summary>
    /// Creates a gallery item with the image scaled for display DPI, left-aligned image and text 9
    /// pixels apart, and tag as the dispatch key stored on the label.
    /// </summary>
    public static void AddGalleryItem(NGalleryPanel galleryPanel, Image image, string text, object tag)
    {
        NGalleryItem item = new NGalleryItem();
        NLabelElement label = item.Label;
        label.Suspend();
        if (image != null)
        {
            label.ImageSize = new NSize(AppHelpers.ScaleHorizontal(image.Width), AppHelpers.ScaleVertical(image.Height));
        }
        label.Image = image;
        label.ContentAlign = ContentAlignment.MiddleCenter;
        label.TreatAsOneEntity = false;
        label.ImageAlign = ContentAlignment.MiddleLeft;
        label.TextAlign = ContentAlignment.MiddleLeft;
        label.Text = text;
        label.ImageTextRelation = ImageTextRelation.TextAfterImage;
        label.ImageTextSpacing = 9;
        label.Animatable = false;
        label.Tag = tag;
        label.Resume(false);
        galleryPanel.Items.Add(item);
    }

    /// <summary>
    /// For .pcz files returns the package icon and leaves isDefault true. Otherwise it loads a
    /// sibling .thm file with the same base name, shrinks it to fit maxSize while keeping its
    /// aspect ratio, and sets isDefault to false. When there is no .thm file the fallback is
    /// returned. If an exception leaves no image at all, the logo icon is used.
    /// </summary>
    public static Image LoadProjectThumbnail(string path, Size maxSize, Image fallback, out bool isDefault)
    {
        Image thumbnail = fallback;
        isDefault = true;
        try
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(path), ".pcz"))
            {
                return PackageIcon();
            }
            string directoryName = Path.GetDirectoryName(path);
            if (!directoryName.EndsWith(@"\"))
            {
                directoryName = directoryName + @"\";
            }
            path = (directoryName + Path.GetFileNameWithoutExtension(path)) + ".thm";
            if (File.Exists(path))
            {
                thumbnail = LayerThumbnails.LoadImageFile(path);
                if ((maxSize.Width > 0) && (maxSize.Height > 0))
                {
                    int width = thumbnail.Width;
                    int height = thumbnail.Height;
                    int targetWidth = maxSize.Width;
                    int targetHeight = maxSize.Height;
                    // Images are only shrunk, never enlarged. Example: 800×600 into 512×512 gives
                    // a height of 600 × 512 / 800 = 384, under 512, so 512×384; 600×800 gives 682,
                    // so the width becomes 600 × 512 / 800 = 384 and the result is 384×512.
                    if ((width > targetWidth) || (height > targetHeight))
                    {
                        int scaledHeight = (height * targetWidth) / width;
                        if (scaledHeight < targetHeight)
                        {
                            targetHeight = scaledHeight;
                        }
                        else
                        {
                            targetWidth = (width * targetHeight) / height;
                        }
                        if ((targetWidth != width) || (targetHeight != height))
                        {
                            thumbnail = thumbnail.GetThumbnailImage(targetWidth, targetHeight, null, IntPtr.Zero);
                        }
                    }
                }
                isDefault = false;
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
            if (thumbnail == null)
            {
                thumbnail = Resources.logo_icon_72;
            }
        }
        return thumbnail;
    }

    /// <summary>
    /// Draws the image onto a new bitmap of the same size with the DeleteIcon image centred over
    /// it, clamped to the top-left corner when the icon is larger. A null image is returned as is.
    /// </summary>
    public static Image AddWatermark(Image image)
    {
        Image result = image;
        try
        {
            if (image != null)
            {
                result = new Bitmap(image.Width, image.Height);
                Graphics graphics = Graphics.FromImage(result);
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                Image overlay = DeleteIcon();
                int x = (result.Width - overlay.Width) / 2;
                int y = (result.Height - overlay.Height) / 2;
                if (x < 0)
                {
                    x = 0;
                }
                if (y < 0)
                {
                    y = 0;
                }
                graphics.DrawImage(overlay, x, y, overlay.Width, overlay.Height);
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
        return result;
    }

    /// <summary>
    /// Rewrites the recent list without every entry equal to path (case-insensitive, trimmed),
    /// renumbering from 1; does nothing when the key does not exist.
    /// </summary>
    internal static void RemoveRecentProject(string path)
    {
        string[] names = AppHelpers.ListRegistryValueNames(null, "Recent Projects");
        if (names != null)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < names.Length; i++)
            {
                string entry = AppHelpers.ReadRegistryString(null, "Recent Projects", names[i], "");
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(entry, path))
                {
                    list.Add(entry);
                }
            }
            AppHelpers.DeleteRegistryKey(null, "Recent Projects");
            for (int j = 0; j < list.Count; j++)
            {
                AppHelpers.WriteRegistryString(null, "Recent Projects", (j + 1).ToString(), list[j]);
            }
        }
    }

    /// <summary>
    /// Returns true when the operation must stop. A project open in the main form is either
    /// reported or, when offerClose is set, offered for closing: a successful close refreshes the
    /// view and returns false at once. Otherwise a project whose temporary .inp file exists is
    /// reported as busy.
    /// </summary>
    private static bool IsProjectInUse(ProjectFile project, string caption, bool offerClose)
    {
        FormMain mainForm = AppContext.MainForm;
        if ((mainForm != null) && (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()))
        {
            if ((mainForm.gclass1_0 != null) && AppHelpers.EqualsIgnoreCaseTrimmed(project.InputFilePath, mainForm.gclass1_0.InputFilePath))
            {
                if (offerClose)
                {
                    TaskDialog dialog = new TaskDialog(mainForm);
                    dialog.AddButtonWithDetail(1, Resources.CancelOpen, Localizer2.GetLocalizedString("2395"), Localizer2.GetLocalizedString("2396"));
                    dialog.AddButtonWithDetail(2, Resources.cancel48, Localizer2.GetLocalizedString("2397"), Localizer2.GetLocalizedString("2398"));
                    dialog.ConfigureDialogWithDetails(caption, Localizer2.GetLocalizedString("2399"), project.InputFilePath, default(TaskDialogButtons), 2);
                    // Any result other than button 1 cancels; button 1 proceeds only if the main
                    // form actually closes the project.
                    if (dialog.ShowDialog() != 1)
                    {
                        return true;
                    }
                    if (!mainForm.CloseProjectInternal(true, false, true, true, true, null))
                    {
                        return true;
                    }
                    mainForm.RefreshCurrentView();
                    return false;
                }
                FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("8143") + "\r\n\r\n" + project.InputFilePath, caption, MessageBoxIcon.Hand);
                return true;
            }
        }
        if ((project != null) && File.Exists(project.GetTempInpPath()))
        {
            FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("2400") + Localizer2.GetLocalizedString("2401"), project.ProjectName), caption, MessageBoxIcon.Hand);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A sibling file with extension ".~rap" counts as the .rap file being in use; the user is told
    /// and true is returned.
    /// </summary>
    private static bool IsRapLocked(string path, string caption)
    {
        if ((path != null) && File.Exists(Path.ChangeExtension(path, ".~rap")))
        {
            FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("2402") + Localizer2.GetLocalizedString("2403"), Path.GetFileNameWithoutExtension(path)), caption, MessageBoxIcon.Hand);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same check as IsRapLocked, for a ".~tsp" sibling.
    /// </summary>
    private static bool IsTspLocked(string path, string caption)
    {
        string lockPath = path;
        if (lockPath != null)
        {
            lockPath = Path.ChangeExtension(path, ".~tsp");
        }
        if (File.Exists(lockPath))
        {
            FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("2402") + Localizer2.GetLocalizedString("2403"), Path.GetFileNameWithoutExtension(path)), caption, MessageBoxIcon.Hand);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves the selected entry into a folder the user picks with ScenarioManager.TryBrowseFolder,
    /// using SaveProjectFiles. On success it updates the scenario or package entry, the group
    /// caption and the item itself. All logged problems are written to the main form's log under
    /// the caption.
    /// </summary>
    internal bool OpenProjectFromGallery(NGalleryPanel galleryPanel, bool refreshItem)
    {
        string caption = Localizer2.GetLocalizedString("2404");
        StringBuilder log = new StringBuilder();
        try
        {
            string path;
            NGalleryItem item;
            ReportSection kind;
            if (!this.GetSelection(galleryPanel, QualityKind.Option1, out path, out item, out kind))
            {
                return false;
            }
            // The second argument is true only for .tsp entries, and only full projects load their
            // scenarios.
            ProjectFile project = new ProjectFile(path, kind == ReportSection.Value3);
            if (kind == ReportSection.Value0)
            {
                project.LoadScenarios(false);
            }
            string targetFolder;
            if (!ScenarioManager.TryBrowseFolder(project, out targetFolder))
            {
                return false;
            }
            // The index is saved because updating the entry can leave item with a negative Index;
            // in that case the item now at the saved index is used.
            int index = item.Index;
            string newPath;
            if (SaveProjectFiles(caption, project, path, targetFolder, kind, log, out newPath))
            {
                if (kind == ReportSection.Value0)
                {
                    this.UpdateRenamedScenario(project, path, newPath, item);
                }
                else
                {
                    PackageGalleryItem packageItem = item as PackageGalleryItem;
                    if (packageItem != null)
                    {
                        packageItem.ChangeEntry(new ProjectItem(newPath));
                    }
                }
                GalleryGroupControl header = galleryPanel.Parent as GalleryGroupControl;
                if ((header != null) && (header.GetCaption() == path))
                {
                    header.SetCaption(newPath);
                }
                if (((item.Index < 0) && (index >= 0)) && (index < galleryPanel.Items.Count))
                {
                    item = galleryPanel.Items[index];
                }
                // With refreshItem the item is relabelled in place; otherwise it is removed, and
                // an emptied gallery asks the Projects page to refresh.
                if (refreshItem)
                {
                    this.SetProjectItemLabel(item, newPath, galleryPanel.ItemSize.Width);
                }
                else
                {
                    galleryPanel.Items.RemoveAt(item.Index);
                    if (galleryPanel.Items.Count == 0)
                    {
                        this.projectsPage.RefreshPanel();
                    }
                }
                galleryPanel.Refresh();
                return true;
            }
        }
        catch (Exception exception)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        finally
        {
            if (log.Length > 0)
            {
                this.formMain.WriteLogMessage(log.ToString(), caption);
            }
        }
        return false;
    }

    /// <summary>
    /// Moves a project, package, .rap or .tsp file set into targetFolder. It returns true only
    /// after every File.Move has completed, with newPath set to the new input file or to the first
    /// target. Refusals (in use, locked, same folder, existing target, lock failure) return false,
    /// usually with a log line. Exceptions are logged, and streams and the cursor are restored in
    /// finally.
    /// </summary>
    public static bool SaveProjectFiles(string caption, ProjectFile project, string path, string targetFolder, ReportSection kind, StringBuilder log, out string newPath)
    {
        List<string> sources = new List<string>();
        List<string> targets = new List<string>();
        ProjectFile target = null;
        bool isProject = kind == ReportSection.Value0;
        bool hasOutputs = false;
        FileStream[] fileStreams = null;
        newPath = null;
        bool saved = false;
        try
        {
            AppHelpers.ShowWaitCursor();
            if (isProject && IsProjectInUse(project, caption, false))
            {
                return false;
            }
            if ((kind == ReportSection.Value2) && IsRapLocked(path, caption))
            {
                return false;
            }
            if ((kind == ReportSection.Value3) && IsTspLocked(path, caption))
            {
                return false;
            }
            // Moving into the folder the project is already in is refused without a log message.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(targetFolder, project.BaseDirectory))
            {
                return false;
            }
            if (((kind != ReportSection.Value4) && (kind != ReportSection.Value2)) && (kind != ReportSection.Value3))
            {
                // targetFolder is concatenated directly with the file name, so it needs a trailing
                // separator.
                target = new ProjectFile(targetFolder + project.ProjectName + ".inp", false);
                if (File.Exists(target.InputFilePath))
                {
                    log.AppendLine(string.Format(FormMain.VersionLabel(), target.InputFilePath));
                    return false;
                }
                // Without the .ini file the entry is handled as plain files after the user
                // confirms, and isProject turns false so the layer and analysis steps below are
                // skipped.
                if (!File.Exists(project.IniFilePath))
                {
                    isProject = false;
                    if (FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("2406"), caption, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                    {
                        return false;
                    }
                }
                // Fills sources and targets as parallel lists: targets[i] is the destination of
                // sources[i].
                project.CollectProjectFiles(sources, true, true, target, targets);
                if (isProject)
                {
                    FormSensitivity.DeleteTestOutputs(project, true);
                }
                if (isProject && Directory.Exists(project.LayerDirectory))
                {
                    project.DeleteRtreeFiles();
                }
                if (isProject && Directory.Exists(project.AnalysisFolder))
                {
                    // Only sensitivity outputs whose parsed name has three parts ending in Max or
                    // Min go along, renamed for the target. Example: parts a, b, Max become
                    // target.AnalysisFolder + target.ProjectName + "[a,b,Max].out".
                    string[] files = Directory.GetFiles(project.AnalysisFolder, "*.out", SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string fileName = Path.GetFileNameWithoutExtension(files[i]);
                        string[] parts = FormSensitivity.ParseListValue(project.ProjectName, fileName);
                        if (parts.Length == 3)
                        {
                            string kindName = parts[2];
                            if ((kindName == "Max") || (kindName == "Min"))
                            {
                                sources.Add(files[i]);
                                fileName = target.AnalysisFolder + target.ProjectName + "[" + parts[0] + "," + parts[1] + "," + parts[2] + "].out";
                                targets.Add(fileName);
                                hasOutputs = true;
                            }
                        }
                    }
                    if (hasOutputs)
                    {
                        // The SRTCLOG.txt file travels only when such outputs were found.
                        string logPath = project.AnalysisFolder + "SRTCLOG.txt";
                        if (File.Exists(logPath))
                        {
                            sources.Add(logPath);
                            logPath = target.AnalysisFolder + "SRTCLOG.txt";
                            targets.Add(logPath);
                        }
                    }
                }
            }
            else
            {
                AddFileWithThumbnail(path, targetFolder + Path.GetFileName(path), sources, targets);
            }
            // One stream slot per source. LockFiles opens each file exclusively, so nothing else
            // can open it between these checks and the move.
            fileStreams = new FileStream[sources.Count];
            bool failed = LockFiles(log, sources, fileStreams);
            if (failed)
            {
                return false;
            }
            // Every existing target is logged before giving up, so the user sees all conflicts at
            // once.
            for (int j = 0; j < targets.Count; j++)
            {
                if (File.Exists(targets[j]))
                {
                    log.AppendLine(string.Format(FormMain.VersionLabel(), targets[j]));
                    failed = true;
                }
            }
            if (failed)
            {
                return false;
            }
            if (isProject && hasOutputs)
            {
                if (!ProjectFile.EnsureDirectory(target.AnalysisFolder, true))
                {
                    return false;
                }
            }
            // Each exclusive stream is closed just before its own file is moved, because the open
            // handle would block File.Move; any left open are closed in finally.
            for (int k = 0; k < sources.Count; k++)
            {
                if (fileStreams[k] != null)
                {
                    fileStreams[k].Close();
                    fileStreams[k] = null;
                }
                File.Move(sources[k], targets[k]);
            }
            saved = true;
            if (isProject)
            {
                newPath = target.InputFilePath;
            }
            else
            {
                // For non-project kinds the first target is the main file, because
                // AddFileWithThumbnail adds it before its .thm companion.
                newPath = targets[0];
            }
            if (isProject)
            {
                // The old layer and analysis folders are removed only if the move left them
                // completely empty.
                DeleteFolderIfEmpty(project.LayerDirectory, null);
                if (hasOutputs)
                {
                    DeleteFolderIfEmpty(project.AnalysisFolder, null);
                }
            }
        }
        catch (Exception exception)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        finally
        {
            CloseStreams(fileStreams);
            AppHelpers.ResetCursor();
        }
        return saved;
    }

    /// <summary>
    /// For a locked packager, every action except QualityKind.Option3 needs the FormCheckLock
    /// dialog to return OK; the file's read-only attribute is then cleared. Returns false only when
    /// that dialog is declined.
    /// </summary>
    internal static bool CheckFileLock(ProjectPackager packager, QualityKind action)
    {
        if (packager.isLocked && (action != QualityKind.Option3))
        {
            FormCheckLock lockForm = new FormCheckLock(packager, action);
            if (lockForm.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            FileAttributes attributes = File.GetAttributes(packager.filePath);
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                attributes &= ~FileAttributes.ReadOnly;
                File.SetAttributes(packager.filePath, attributes);
            }
        }
        return true;
    }

    /// <summary>
    /// Resolves the single selected item into a path and kind. A ProjectPackager tag gives Value4
    /// after the lock check. Otherwise the path comes from the PackageGalleryItem entry or the
    /// label Tag string, and .pcz, .rap and .tsp map to Value4, Value2 and Value3 without an
    /// existence check. Any other path must exist and becomes Value0. No selection, or more than
    /// one, returns false with kind Value5.
    /// </summary>
    private bool GetSelection(NGalleryPanel galleryPanel, QualityKind action, out string path, out NGalleryItem galleryItem, out ReportSection kind)
    {
        path = null;
        galleryItem = null;
        kind = ReportSection.Value5;
        if ((galleryPanel.SelectedItems != null) && (galleryPanel.SelectedItems.Length == 1))
        {
            galleryItem = galleryPanel.SelectedItems[0];
            NLabelElement label = galleryItem.Label;
            ProjectPackager packager = label.Tag as ProjectPackager;
            if (packager != null)
            {
                if (!CheckFileLock(packager, action))
                {
                    return false;
                }
                path = packager.filePath;
                kind = ReportSection.Value4;
                return true;
            }
            PackageGalleryItem packageItem = galleryItem as PackageGalleryItem;
            if (packageItem != null)
            {
                path = packageItem.GetEntry().FilePath;
            }
            else
            {
                path = label.Tag as string;
            }
            string extension = Path.GetExtension(path);
            if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".pcz"))
            {
                kind = ReportSection.Value4;
                return true;
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".rap"))
            {
                kind = ReportSection.Value2;
                return true;
            }
            if (AppHelpers.EqualsIgnoreCaseTrimmed(extension, ".tsp"))
            {
                kind = ReportSection.Value3;
                return true;
            }
            // The caption matches the one the calling operation uses for its own messages, picked
            // by the action value.
            if (!File.Exists(path))
            {
                string caption = null;
                switch (action)
                {
                    case QualityKind.Option0:
                        caption = Localizer2.GetLocalizedString("2407");
                        break;

                    case QualityKind.Option1:
                        caption = Localizer2.GetLocalizedString("2404");
                        break;

                    case QualityKind.Option2:
                        caption = Localizer2.GetLocalizedString("2410");
                        break;

                    case QualityKind.Option3:
                        caption = Localizer2.GetLocalizedString("542");
                        break;
                }
                FormMessage.ShowTextWithCaptionAndIcon(string.Format(FormMain.UnitsLabel(), path), caption, MessageBoxIcon.Hand);
                return false;
            }
            kind = ReportSection.Value0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rename counterpart of OpenProjectFromGallery: GetSelection with Option0, RenameProjectFiles,
    /// then the same entry, caption and item updates. Errors go to the error dialog rather than the
    /// log.
    /// </summary>
    internal bool RenameSelectedProject(NGalleryPanel galleryPanel, bool refreshItem)
    {
        string caption = Localizer2.GetLocalizedString("2407");
        try
        {
            string path;
            NGalleryItem item;
            ReportSection kind;
            if (!this.GetSelection(galleryPanel, QualityKind.Option0, out path, out item, out kind))
            {
                return false;
            }
            ProjectFile project = new ProjectFile(path, kind == ReportSection.Value3);
            if (kind == ReportSection.Value0)
            {
                project.LoadScenarios(false);
            }
            int index = item.Index;
            string newPath;
            if (RenameProjectFiles(caption, project, path, kind, out newPath))
            {
                if (kind == ReportSection.Value0)
                {
                    this.UpdateRenamedScenario(project, path, newPath, item);
                }
                else
                {
                    PackageGalleryItem packageItem = item as PackageGalleryItem;
                    if (packageItem != null)
                    {
                        packageItem.ChangeEntry(new ProjectItem(newPath));
                    }
                }
                GalleryGroupControl header = galleryPanel.Parent as GalleryGroupControl;
                if ((header != null) && (header.GetCaption() == path))
                {
                    header.SetCaption(newPath);
                }
                if (((item.Index < 0) && (index >= 0)) && (index < galleryPanel.Items.Count))
                {
                    item = galleryPanel.Items[index];
                }
                if (refreshItem)
                {
                    this.SetProjectItemLabel(item, newPath, galleryPanel.ItemSize.Width);
                }
                else
                {
                    // The packager is read before SetProjectItemLabel, which replaces the Tag of
                    // non-package items with the path string; for Value4 the packager is given the
                    // new path and put back as the Tag.
                    ProjectPackager packager = item.Label.Tag as ProjectPackager;
                    this.SetProjectItemLabel(item, newPath, galleryPanel.ItemSize.Width);
                    if ((kind == ReportSection.Value4) && (packager != null))
                    {
                        packager.filePath = newPath;
                        item.Label.Tag = packager;
                    }
                }
                galleryPanel.Refresh();
                return true;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        return false;
    }

    /// <summary>
    /// Asks for the new name: FormRename for projects, which also edits the scenario's display
    /// name, and FormInput otherwise. An unchanged name applies only the description change and
    /// returns false. A project set is renamed by moving its layer folder, then its files, then its
    /// analysis folder, and finally rewriting layer paths in the new .ini. Each step runs only
    /// after the LockFiles and target checks pass.
    /// </summary>
    public static bool RenameProjectFiles(string caption, ProjectFile project, string path, ReportSection kind, out string newPath)
    {
        int index;
        StringBuilder log = new StringBuilder();
        List<string> sources = new List<string>();
        List<string> targets = new List<string>();
        ProjectFile target = null;
        bool hasOutputs = false;
        FileStream[] fileStreams = null;
        FormMain mainForm = AppContext.MainForm;
        newPath = null;
        try
        {
            string newName;
            string newDescription;
            DialogResult result;
            ProjectScenario scenario = null;
            if ((kind == ReportSection.Value0) && IsProjectInUse(project, caption, false))
            {
                return false;
            }
            if ((kind == ReportSection.Value2) && IsRapLocked(path, caption))
            {
                return false;
            }
            if ((kind == ReportSection.Value3) && IsTspLocked(path, caption))
            {
                return false;
            }
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(project.InputFilePath);
            if (kind == ReportSection.Value0)
            {
                FormRename rename = new FormRename(mainForm, caption) {
                    EnteredName = fileNameWithoutExtension
                };
                if (project.TryGetScenarioByPath(project.InputFilePath, out scenario))
                {
                    rename.EnteredAbbreviation = scenario.DisplayName;
                }
                rename.Owner = mainForm;
                result = rename.ShowDialog();
                newName = rename.EnteredName;
                newDescription = rename.EnteredAbbreviation;
                rename.Dispose();
                rename = null;
            }
            else
            {
                FormInput input = new FormInput(mainForm, caption, Localizer2.GetLocalizedString("2072")) {
                    showCancel = true,
                    ResultText = fileNameWithoutExtension
                };
                result = input.ShowDialog();
                newName = input.ResultText;
                newDescription = null;
                input.Dispose();
            }
            if (result == DialogResult.OK)
            {
                // The comparison ignores case, so a case-only change counts as unchanged.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, fileNameWithoutExtension))
                {
                    if (UpdateScenarioDescription(kind, scenario, newDescription, path))
                    {
                        project.RefreshLinkedScenarios();
                    }
                    return false;
                }
                if (!FormNewProject.IsValidFileName(newName))
                {
                    return false;
                }
                // The new description is applied before any file is touched.
                UpdateScenarioDescription(kind, scenario, newDescription, path);
                if (((kind != ReportSection.Value4) && (kind != ReportSection.Value2)) && (kind != ReportSection.Value3))
                {
                    if (!File.Exists(project.IniFilePath))
                    {
                        // Downgrading to Value5 makes the later Value0-only steps (trial moves,
                        // layer folder move, .ini update) skip this entry.
                        kind = ReportSection.Value5;
                        if (FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("2408"), caption, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                        {
                            return false;
                        }
                    }
                    target = new ProjectFile(project.BaseDirectory + newName + ".inp", false);
                    // An existing layer folder for the new name blocks the rename.
                    if (Directory.Exists(target.LayerDirectory))
                    {
                        log.AppendLine(string.Format(FormMain.VersionLabel(), target.LayerDirectory));
                        return false;
                    }
                    project.CollectProjectFiles(sources, true, true, target, targets);
                    if (kind == ReportSection.Value0)
                    {
                        FormSensitivity.DeleteTestOutputs(project, true);
                    }
                    if ((kind == ReportSection.Value0) && Directory.Exists(project.AnalysisFolder))
                    {
                        hasOutputs = CollectSensitivityOutputs(project, target, sources, targets);
                    }
                }
                else
                {
                    AddFileWithThumbnail(path, BuildRenamedPath(path, kind, newName), sources, targets);
                }
                fileStreams = new FileStream[sources.Count];
                bool failed = LockFiles(log, sources, fileStreams);
                if (failed)
                {
                    return false;
                }
                for (int i = 0; i < targets.Count; i++)
                {
                    if (File.Exists(targets[i]))
                    {
                        log.AppendLine(string.Format(FormMain.VersionLabel(), targets[i]));
                        failed = true;
                    }
                }
                // Before anything is moved, the folders are test-moved and moved back so a folder
                // that cannot be moved fails the rename early.
                if ((kind == ReportSection.Value0) && !failed)
                {
                    CheckFoldersMovable(project, target, log, hasOutputs, ref failed);
                }
                if (failed)
                {
                    return false;
                }
                if ((kind == ReportSection.Value0) && Directory.Exists(project.LayerDirectory))
                {
                    Directory.Move(project.LayerDirectory, target.LayerDirectory);
                }
                for (index = 0; index < sources.Count; index++)
                {
                    if (fileStreams[index] != null)
                    {
                        fileStreams[index].Close();
                        fileStreams[index] = null;
                    }
                    File.Move(sources[index], targets[index]);
                }
                // The sensitivity outputs were renamed inside the old analysis folder, see
                // CollectSensitivityOutputs, so the folder itself is renamed afterwards.
                if (hasOutputs)
                {
                    Directory.Move(project.AnalysisFolder, target.AnalysisFolder);
                }
                if (kind == ReportSection.Value0)
                {
                    newPath = target.InputFilePath;
                }
                else
                {
                    newPath = targets[0];
                }
                if (kind == ReportSection.Value0)
                {
                    // .ini layer paths that pointed inside the old layer folder are rewritten to
                    // the new one.
                    UpdateLayerPaths(target.IniFilePath, project.LayerDirectory, target.LayerDirectory);
                    target.SetPackagePath(project);
                }
                return true;
            }
        }
        catch (Exception exception)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        finally
        {
            CloseStreams(fileStreams);
            string message = log.ToString();
            if (!string.IsNullOrEmpty(message))
            {
                mainForm.WriteLogMessage(message, caption);
            }
        }
        return false;
    }

    /// <summary>
    /// Deletes the project's rtree files, then moves the layer folder, and the analysis folder when
    /// outputs exist, to the target name and straight back. Each failure is logged and sets failed;
    /// on success the folders end where they started.
    /// </summary>
    private static void CheckFoldersMovable(ProjectFile project, ProjectFile target, StringBuilder log, bool hasOutputs, ref bool failed)
    {
        project.DeleteRtreeFiles();
        try
        {
            if (Directory.Exists(project.LayerDirectory))
            {
                Directory.Move(project.LayerDirectory, target.LayerDirectory);
                Directory.Move(target.LayerDirectory, project.LayerDirectory);
            }
        }
        catch (Exception exception)
        {
            log.AppendLine(string.Format(Localizer2.GetLocalizedString("2409") + "\r\n\t" + exception.Message, project.LayerDirectory));
            failed = true;
        }
        if (hasOutputs)
        {
            try
            {
                Directory.Move(project.AnalysisFolder, target.AnalysisFolder);
                Directory.Move(target.AnalysisFolder, project.AnalysisFolder);
            }
            catch (Exception exception2)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2409") + "\r\n\t" + exception2.Message, project.AnalysisFolder));
                failed = true;
            }
        }
    }

    /// <summary>
    /// Only for projects with a scenario whose display name differs from the new one: updates the
    /// main form's entry, the scenario and a visible graph, and returns true.
    /// </summary>
    private static bool UpdateScenarioDescription(ReportSection kind, ProjectScenario scenario, string description, string path)
    {
        if (((kind == ReportSection.Value0) && (scenario != null)) && (scenario.DisplayName != description))
        {
            FormMain mainForm = AppContext.MainForm;
            mainForm.RenameScenarioItem(path, scenario.DisplayName, description);
            scenario.DisplayName = description;
            if (mainForm.Graph.Visible)
            {
                mainForm.Graph.RefreshView(true);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps the folder and swaps the base name, with the extension chosen by kind (.pcz, .rap or
    /// .tsp); other kinds return the path unchanged.
    /// </summary>
    private static string BuildRenamedPath(string path, ReportSection kind, string newName)
    {
        string text = path;
        string directoryName = Path.GetDirectoryName(path);
        if (!directoryName.EndsWith(@"\"))
        {
            directoryName = directoryName + @"\";
        }
        if (kind == ReportSection.Value4)
        {
            return (directoryName + newName + ".pcz");
        }
        if (kind == ReportSection.Value2)
        {
            text = directoryName + newName + ".rap";
        }
        else if (kind == ReportSection.Value3)
        {
            text = directoryName + newName + ".tsp";
        }
        return text;
    }

    /// <summary>
    /// Adds the file and, when present, its .thm thumbnail, so the thumbnail keeps the file's new
    /// base name.
    /// </summary>
    private static void AddFileWithThumbnail(string source, string target, List<string> sources, List<string> targets)
    {
        sources.Add(source);
        targets.Add(target);
        source = Path.ChangeExtension(source, ".thm");
        if (File.Exists(source))
        {
            sources.Add(source);
            target = Path.ChangeExtension(target, ".thm");
            targets.Add(target);
        }
    }

    /// <summary>
    /// Targets are built in the project's current analysis folder with the new project name,
    /// because RenameProjectFiles renames the folder itself afterwards; returns whether any Max or
    /// Min output was found.
    /// </summary>
    private static bool CollectSensitivityOutputs(ProjectFile project, ProjectFile target, List<string> sources, List<string> targets)
    {
        bool found = false;
        string[] files = Directory.GetFiles(project.AnalysisFolder, "*.out", SearchOption.TopDirectoryOnly);
        for (int i = 0; i < files.Length; i++)
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(files[i]);
            string[] parts = FormSensitivity.ParseListValue(project.ProjectName, fileNameWithoutExtension);
            if (parts.Length == 3)
            {
                string kindName = parts[2];
                if ((kindName == "Max") || (kindName == "Min"))
                {
                    sources.Add(files[i]);
                    fileNameWithoutExtension = project.AnalysisFolder + target.ProjectName + "[" + parts[0] + "," + parts[1] + "," + parts[2] + "].out";
                    targets.Add(fileNameWithoutExtension);
                    found = true;
                }
            }
        }
        return found;
    }

    /// <summary>
    /// Rewrites "key=value" lines in the "Layers" section whose value starts with oldFolder,
    /// ignoring case, replacing that prefix with newFolder. Both folders get a trailing backslash
    /// first so only whole folder prefixes match. Lines that do not split into exactly two parts on
    /// '=' are left alone. Errors go to the console.
    /// </summary>
    private static void UpdateLayerPaths(string iniPath, string oldFolder, string newFolder)
    {
        char[] separator = new char[] { '=' };
        try
        {
            if (File.Exists(iniPath))
            {
                if (!string.IsNullOrEmpty(oldFolder))
                {
                    if (!string.IsNullOrEmpty(newFolder))
                    {
                        if (!oldFolder.EndsWith(@"\"))
                        {
                            oldFolder = oldFolder + @"\";
                        }
                        if (!newFolder.EndsWith(@"\"))
                        {
                            newFolder = newFolder + @"\";
                        }
                        IniFile iniFile = new IniFile(iniPath);
                        List<string> items = iniFile.ReadSectionLines("Layers", 327670L);
                        if ((items != null) && (items.Count != 0))
                        {
                            for (int i = 0; i < items.Count; i++)
                            {
                                string value = items[i];
                                string[] parts = value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                if (parts.Length == 2)
                                {
                                    value = parts[1];
                                    if (value.StartsWith(oldFolder, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        value = newFolder + value.Substring(oldFolder.Length);
                                        iniFile.WriteSetting("Layers", parts[0], value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception.ToString());
        }
    }

    /// <summary>
    /// Deletes the selected entry after a yes/no confirmation. The confirmation is skipped for a
    /// locked packager, whose lock dialog already ran in GetSelection. On success it removes the
    /// matching scenario, then removes the item and selects its neighbour: deleting index 2 of 3
    /// items selects the new last item, index 1.
    /// </summary>
    internal bool DeleteSelectedProject(NGalleryPanel galleryPanel)
    {
        string caption = Localizer2.GetLocalizedString("2410");
        StringBuilder log = new StringBuilder();
        bool confirm = true;
        try
        {
            string path;
            NGalleryItem item;
            ReportSection kind;
            if (!this.GetSelection(galleryPanel, QualityKind.Option2, out path, out item, out kind))
            {
                return false;
            }
            ProjectFile project = new ProjectFile(path, kind == ReportSection.Value3);
            if ((kind == ReportSection.Value4) && (item.Label.Tag is ProjectPackager))
            {
                ProjectPackager packager = (ProjectPackager) item.Label.Tag;
                path = packager.filePath;
                if (packager.isLocked)
                {
                    confirm = false;
                }
            }
            if (confirm && (FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("1303"), project.ProjectName), caption, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes))
            {
                return false;
            }
            if (kind == ReportSection.Value0)
            {
                project.LoadScenarios(false);
            }
            if (DeleteProjectFiles(caption, project, path, kind, log))
            {
                int index;
                if (kind == ReportSection.Value0)
                {
                    bool removed = false;
                    for (index = 0; index < project.Scenarios.Count; index++)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(project.InputFilePath, project.Scenarios[index].InputPath))
                        {
                            project.Scenarios.RemoveAt(index);
                            removed = true;
                            break;
                        }
                    }
                    if (removed)
                    {
                        project.RefreshLinkedScenarios();
                    }
                }
                index = item.Index;
                galleryPanel.Items.RemoveAt(index);
                if (index >= galleryPanel.Items.Count)
                {
                    index = galleryPanel.Items.Count - 1;
                }
                if ((index >= 0) && (index < galleryPanel.Items.Count))
                {
                    item = galleryPanel.Items[index];
                    galleryPanel.DeselectAllButOne(item);
                    item.Selected = true;
                }
                galleryPanel.Refresh();
                return true;
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
            if (log.Length > 0)
            {
                AppContext.MainForm.WriteLogMessage(log.ToString(), caption);
            }
        }
        return false;
    }

    /// <summary>
    /// Sends files to the Recycle Bin. It refuses like SaveProjectFiles, but a project open in the
    /// main form may be closed on request. A failure on one file is logged and the rest are still
    /// deleted; deleted becomes true once the loop ends. For projects, the layer folder, and the
    /// analysis folder when it holds sensitivity outputs, are recycled too.
    /// </summary>
    public static bool DeleteProjectFiles(string caption, ProjectFile project, string path, ReportSection kind, StringBuilder log)
    {
        List<string> files = new List<string>();
        bool isProject = kind == ReportSection.Value0;
        bool hasOutputs = false;
        FileStream[] fileStreams = null;
        bool deleted = false;
        try
        {
            string thumbnailPath;
            if (isProject && IsProjectInUse(project, caption, true))
            {
                return false;
            }
            if ((kind == ReportSection.Value2) && IsRapLocked(path, caption))
            {
                return false;
            }
            if ((kind == ReportSection.Value3) && IsTspLocked(path, caption))
            {
                return false;
            }
            if (((kind != ReportSection.Value4) && (kind != ReportSection.Value2)) && (kind != ReportSection.Value3))
            {
                if (!File.Exists(project.IniFilePath))
                {
                    isProject = false;
                    if (FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("2411"), caption, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
                    {
                        return false;
                    }
                }
                project.CollectOutputFiles(files);
                if (isProject)
                {
                    FormSensitivity.DeleteTestOutputs(project, true);
                }
                if (isProject && Directory.Exists(project.AnalysisFolder))
                {
                    hasOutputs = project.HasSensitivityOutputs();
                }
            }
            else
            {
                files.Add(path);
                thumbnailPath = Path.ChangeExtension(path, ".thm");
                if (File.Exists(thumbnailPath))
                {
                    files.Add(thumbnailPath);
                }
            }
            fileStreams = new FileStream[files.Count];
            bool failed = LockFiles(log, files, fileStreams);
            if (failed)
            {
                return false;
            }
            for (int i = 0; i < files.Count; i++)
            {
                try
                {
                    if (fileStreams[i] != null)
                    {
                        fileStreams[i].Close();
                        fileStreams[i] = null;
                    }
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(files[i], Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                }
                catch
                {
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("2412"), files[i]));
                }
            }
            deleted = true;
            if (isProject && Directory.Exists(project.LayerDirectory))
            {
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(project.LayerDirectory, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                if (hasOutputs)
                {
                    // The trailing separator is removed from AnalysisFolder, changing the
                    // project's value, before the folder is recycled.
                    if (project.AnalysisFolder.EndsWith(@"\"))
                    {
                        project.AnalysisFolder = project.AnalysisFolder.Substring(0, project.AnalysisFolder.Length - 1);
                    }
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(project.AnalysisFolder, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                }
            }
        }
        catch (Exception exception)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception));
        }
        finally
        {
            CloseStreams(fileStreams);
        }
        return deleted;
    }

    /// <summary>
    /// Deletes the folder, not recursively, only when it holds no files at any depth and no
    /// subfolders. With a null log, as both callers pass, a non-empty folder or a failure is
    /// silent.
    /// </summary>
    private static void DeleteFolderIfEmpty(string folder, StringBuilder log)
    {
        try
        {
            string searchPattern = "*.*";
            string[] entries = Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories);
            bool isEmpty = true;
            if ((entries != null) && (entries.Length != 0))
            {
                isEmpty = false;
            }
            if (isEmpty)
            {
                entries = Directory.GetDirectories(folder, searchPattern, SearchOption.TopDirectoryOnly);
                if ((entries != null) && (entries.Length != 0))
                {
                    isEmpty = false;
                }
            }
            if (isEmpty)
            {
                Directory.Delete(folder);
            }
            else if (log != null)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2413"), folder));
            }
        }
        catch
        {
            if (log != null)
            {
                log.AppendLine(string.Format(Localizer2.GetLocalizedString("2414"), folder));
            }
        }
    }

    /// <summary>
    /// Closes and clears every open slot; a null or empty array is ignored.
    /// </summary>
    public static void CloseStreams(FileStream[] fileStreams)
    {
        if ((fileStreams != null) && (fileStreams.Length != 0))
        {
            for (int i = 0; i < fileStreams.Length; i++)
            {
                if (fileStreams[i] != null)
                {
                    fileStreams[i].Close();
                    fileStreams[i] = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when any file failed, the reverse of a success flag. It opens each file for
    /// exclusive read-write and keeps going after a failure, so the log lists every missing, denied
    /// or busy file. Streams opened before a failure stay in the array for the caller's
    /// CloseStreams.
    /// </summary>
    public static bool LockFiles(StringBuilder log, List<string> files, FileStream[] fileStreams)
    {
        bool failed = false;
        try
        {
            for (int i = 0; i < files.Count; i++)
            {
                string path = files[i];
                if (!File.Exists(path))
                {
                    log.AppendLine(string.Format(FormMain.UnitsLabel(), path));
                    failed = true;
                }
                else
                {
                    try
                    {
                        FileStream stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        fileStreams[i] = stream;
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        log.AppendLine(exception.Message);
                        failed = true;
                    }
                    catch
                    {
                        log.AppendLine(string.Format(Localizer2.GetLocalizedString("2415"), path));
                        failed = true;
                    }
                }
            }
        }
        catch (Exception exception2)
        {
            log.AppendLine(AppHelpers.GetExceptionDetails(exception2));
            failed = true;
        }
        return failed;
    }

    /// <summary>
    /// Uses QualityKind.Option3, the one action that skips the packager lock dialog. A full project
    /// must pass ConfirmProjectOpen; the current project is then closed, with the path passed
    /// along, and the selected one is opened only if that close succeeds.
    /// </summary>
    internal bool LoadSelectedProject(NGalleryPanel galleryPanel)
    {
        try
        {
            string path;
            NGalleryItem item;
            ReportSection kind;
            if (this.GetSelection(galleryPanel, QualityKind.Option3, out path, out item, out kind))
            {
                if ((kind == ReportSection.Value0) && !new ProjectFile(path, false).ConfirmProjectOpen())
                {
                    return false;
                }
                this.formMain.ShowRightDock();
                if (this.formMain.CloseProjectInternal(true, false, true, true, false, path))
                {
                    this.formMain.OpenProject(path);
                    return true;
                }
            }
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; the constructor replaces most gallery and line positions and sizes computed
    /// here.
    /// </summary>
    private void InitializeComponent()
    {
        this.pnlLeft = new NUIPanel();
        this.line4 = new SeparatorLine();
        this.galRecent = new NGalleryPanel();
        this.galExit = new NGalleryPanel();
        this.galProfessional = new NGalleryPanel();
        this.line2 = new SeparatorLine();
        this.line1 = new NLineControl();
        this.galFile = new NGalleryPanel();
        this.pnlMain = new NUIPanel();
        this.pnlLeft.SuspendLayout();
        ((ISupportInitialize) this.galRecent).BeginInit();
        ((ISupportInitialize) this.galExit).BeginInit();
        ((ISupportInitialize) this.galProfessional).BeginInit();
        ((ISupportInitialize) this.galFile).BeginInit();
        base.SuspendLayout();
        this.pnlLeft.Controls.Add(this.line4);
        this.pnlLeft.Controls.Add(this.galRecent);
        this.pnlLeft.Controls.Add(this.galExit);
        this.pnlLeft.Controls.Add(this.galProfessional);
        this.pnlLeft.Controls.Add(this.line2);
        this.pnlLeft.Controls.Add(this.line1);
        this.pnlLeft.Controls.Add(this.galFile);
        this.pnlLeft.Location = new Point(0, 0);
        this.pnlLeft.Name = "pnlLeft";
        this.pnlLeft.Size = new Size(143, 666);
        this.pnlLeft.TabIndex = 43;
        this.pnlLeft.Text = "nuiPanel1";
        this.line4.BackColor = Color.Transparent;
        this.line4.LineStyle = DashStyle.Custom;
        this.line4.Thickness = 1;
        this.line4.Location = new Point(4, 524);
        this.line4.Name = "line4";
        this.line4.Direction = ToggleState.Value0;
        this.line4.Size = new Size(131, 3);
        this.line4.TabIndex = 0;
        this.galRecent.BackColor = Color.Transparent;
        this.galRecent.FillInfo.Draw = false;
        this.galRecent.Location = new Point(-1, 184);
        this.galRecent.Name = "galRecent";
        this.galRecent.ShadowInfo.Draw = false;
        this.galRecent.Size = new Size(192, 157);
        this.galRecent.StrokeInfo.Draw = false;
        this.galRecent.TabIndex = 2;
        this.galRecent.Text = "nGalleryPanel1";
        this.galExit.BackColor = Color.Transparent;
        this.galExit.FillInfo.Draw = false;
        this.galExit.Location = new Point(-1, 552);
        this.galExit.Name = "galExit";
        this.galExit.ShadowInfo.Draw = false;
        this.galExit.Size = new Size(192, 157);
        this.galExit.StrokeInfo.Draw = false;
        this.galExit.TabIndex = 7;
        this.galExit.Text = "nGalleryPanel1";
        this.galProfessional.BackColor = Color.Transparent;
        this.galProfessional.FillInfo.Draw = false;
        this.galProfessional.Location = new Point(-1, 415);
        this.galProfessional.Name = "galProfessional";
        this.galProfessional.ShadowInfo.Draw = false;
        this.galProfessional.Size = new Size(192, 110);
        this.galProfessional.StrokeInfo.Draw = false;
        this.galProfessional.TabIndex = 5;
        this.galProfessional.Text = "nGalleryPanel1";
        this.line2.BackColor = Color.Transparent;
        this.line2.LineStyle = DashStyle.Custom;
        this.line2.Thickness = 1;
        this.line2.Location = new Point(4, 360);
        this.line2.Name = "line2";
        this.line2.Direction = ToggleState.Value0;
        this.line2.Size = new Size(178, 3);
        this.line2.TabIndex = 9;
        this.line1.Location = new Point(4, 176);
        this.line1.Name = "line1";
        this.line1.Size = new Size(178, 2);
        this.line1.Text = "nLineControl1";
        this.galFile.BackColor = Color.Transparent;
        this.galFile.FillInfo.Draw = false;
        this.galFile.Location = new Point(-3, 6);
        this.galFile.Name = "galFile";
        this.galFile.ShadowInfo.Draw = false;
        this.galFile.Size = new Size(192, 157);
        this.galFile.StrokeInfo.Draw = false;
        this.galFile.TabIndex = 0;
        this.galFile.Text = "nGalleryPanel1";
        this.pnlMain.FillInfo.Draw = false;
        this.pnlMain.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Gradient;
        this.pnlMain.Location = new Point(142, 0);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new Size(743, 654);
        this.pnlMain.TabIndex = 39;
        this.pnlMain.Text = "nuiPanel1";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.pnlMain);
        base.Controls.Add(this.pnlLeft);
        base.Name = "Backstage";
        base.Size = new Size(1111, 666);
        this.pnlLeft.ResumeLayout(false);
        ((ISupportInitialize) this.galRecent).EndInit();
        ((ISupportInitialize) this.galExit).EndInit();
        ((ISupportInitialize) this.galProfessional).EndInit();
        ((ISupportInitialize) this.galFile).EndInit();
        base.ResumeLayout(false);
    }

    /// <summary>
    /// Carries the owner and flag across Control.Invoke, which needs a parameterless delegate.
    /// </summary>
    private sealed class RefreshRequest
    {
        public Backstage owner;
        public bool showHelpWhenEmpty;

        internal void Execute()
        {
            this.owner.RefreshCore(this.showHelpWhenEmpty);
        }
    }
}
