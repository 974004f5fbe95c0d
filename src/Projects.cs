/*
 * Hosts a project gallery, a ProjectInfo pane to its right, and a news panel under that pane's
 * header. ApplyTheme, reached through IFlushable.Flush, starts a BackgroundWorker. The worker
 * downloads the news page and caches it in the app data folder unless it carries the error-page
 * marker. The completion handler then shows the cached file in an embedded WebView2 view or, when
 * there is none, in the classic browser control. Projects_Resize keeps the regions tiled and is
 * rerun after every theming pass.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

public class Projects : UserControl, IFlushable
{
    private BackgroundWorker newsWorker;

    private string newsFilePath;

    /// <summary>
    /// Written on the worker thread and read by the completion handler; each run starts it as
    /// whether the cached file exists.
    /// </summary>
    private bool newsAvailable;

    private System.Windows.Forms.Timer playTimer;

    /// <summary>
    /// True until ApplyTheme starts a refresh, and set back to true whenever the cached news file
    /// is missing.
    /// </summary>
    private bool newsPending;

    private BrowserControl webBrowser;
    /// <summary>
    /// Null when embedding failed or after either WebView2 callback runs; news is then shown
    /// through webBrowser.
    /// </summary>
    private WebView2 webView;

    private GalleryGroupHost galleryPanel;

    private IContainer components;

    private ProjectInfo projectInfo;

    private Header hdrNews;

    /// <summary>
    /// InitializeComponent must run first because it creates projectInfo and hdrNews, and the
    /// gallery host must exist before ReloadNews lays out its groups. projectInfo is brought to
    /// front after the gallery so it sits above it.
    /// </summary>
    public Projects(Backstage backstage)
    {
        this.newsFilePath = Projects.GetNewsFilePath();
        this.newsPending = true;
        this.InitializeComponent();
        webBrowser = new BrowserControl();
        webBrowser.Location = new Point(789, 55);
        webBrowser.MinimumSize = new Size(20, 20);
        webBrowser.Name = "webBrowser";
        webBrowser.Size = new Size(225, 486);
        webBrowser.TabIndex = 2;
        webBrowser.IsWebBrowserContextMenuEnabled = false;
        webBrowser.AllowWebBrowserDrop = false;
        Controls.Add(webBrowser);

        // Caps a navigation at 5 seconds: Navigating enables it, Navigated disables it, and a tick
        // stops the browser.
        this.playTimer = new System.Windows.Forms.Timer
        {
            Interval = 5000,
            Enabled = false
        };

        this.webBrowser.Navigating += new WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
        this.webBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
        this.playTimer.Tick += new EventHandler(this.playTimer_Tick);
        this.newsWorker = new BackgroundWorker();
        this.newsWorker.DoWork += new DoWorkEventHandler(this.newsWorker_DoWork);
        this.newsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.newsWorker_RunWorkerCompleted);
        this.Resize += new EventHandler(this.Projects_Resize);
        this.projectInfo.SetBackstageView(backstage);
        this.projectInfo.projectCollection = this;
        this.galleryPanel = new GalleryGroupHost();
        base.Controls.Add(this.galleryPanel);
        this.galleryPanel.BringToFront();
        this.projectInfo.SetController(this.galleryPanel);
        this.galleryPanel.infoPane = this.projectInfo;
        this.projectInfo.Visible = false;
        this.projectInfo.BringToFront();
        Point point = this.projectInfo.GetHeaderScreenLocation();
        // The header spans from its own offset within projectInfo to 8 px short of that pane's
        // right edge.
        this.hdrNews.Width = this.projectInfo.Width - 8 - (point.X - this.projectInfo.Location.X);
        this.ReloadNews(false);

        this.Load += Projects_Load;
    }

    /// <summary>
    /// WebView2 embedding is tried once the control loads. An exception or a null result leaves
    /// webView null so the classic browser is used. A created view starts hidden behind other
    /// controls.
    /// </summary>
    private void Projects_Load(object sender, EventArgs e)
    {
        try
        {
            webView = FormBrowser.EmbedWebView2(webBrowser);
            if (webView != null)
            {
                webView.SendToBack();
                webView.Visible = false;
            }
        }
        catch
        {
            webView = null;
        }
    }

    /// <summary>
    /// A null scenario is ignored; otherwise every group's gallery refreshes that scenario's image.
    /// </summary>
    internal void UpdateEntry(ProjectScenario scenario)
    {
        if (scenario == null)
        {
            return;
        }
        for (int i = 0; i < this.galleryPanel.GetGroups().Count; i++)
        {
            this.galleryPanel.GetGroups()[i].GalleryPanel().RefreshItemImage(scenario);
        }
    }

    internal void RefreshPanel()
    {
        if (this.galleryPanel == null)
        {
            return;
        }
        this.galleryPanel.ReloadGroups();
    }

    internal void ReloadNews(bool reload)
    {
        this.hdrNews.Text = Localizer2.GetLocalizedString("2525");
        this.projectInfo.ApplyTexts(reload);
        this.galleryPanel.LayoutGroups();
    }

    private void Projects_Resize(object sender, EventArgs e)
    {
        // Layout is skipped below 188 px height. The order matters: the gallery takes the width
        // left of projectInfo, the pane moves to the gallery's right edge, and the header is
        // placed from the pane. With a 1024 px client and a 355 px pane, the gallery is 669 px
        // wide.
        if (base.Height < 188)
        {
            return;
        }
        this.projectInfo.Height = base.ClientSize.Height - this.projectInfo.Location.Y;
        this.galleryPanel.Size = new Size(base.ClientSize.Width - this.projectInfo.Width, base.ClientSize.Height);
        this.projectInfo.Location = new Point(this.galleryPanel.Bounds.Right, this.projectInfo.Location.Y);
        this.hdrNews.Location = this.projectInfo.GetHeaderScreenLocation();
        // The browser starts 8 px under the header and ends 9 px above the bottom and 12 px before
        // the right edge; a WebView2 view copies these bounds.
        this.webBrowser.Location = new Point(this.hdrNews.Location.X, this.hdrNews.Bounds.Bottom + 8);
        this.webBrowser.Height = base.ClientSize.Height - this.webBrowser.Location.Y - 9;
        this.webBrowser.Width = base.ClientSize.Width - this.webBrowser.Location.X - 12;
        if (webView != null)
        {
            webView.Bounds = this.webBrowser.Bounds;
        }
    }

    void IFlushable.Flush()
    {
        this.ApplyTheme();
    }

    protected void ApplyTheme()
    {
        try
        {
            NUIManager.ApplyPalette(this);
            FormMain mainForm = AppContext.MainForm;
            if (mainForm != null)
            {
                base.BackColor = mainForm.color_3;
            }
            else
            {
                base.BackColor = NUIManager.Palette.ControlLight;
            }
            this.projectInfo.UpdateNotesBackColor();
            bool flag;
            // flag records whether a cached page exists; a missing file forces a refresh even
            // after one has already run.
            if (!(flag = File.Exists(this.newsFilePath)))
            {
                this.newsPending = true;
            }
            if (this.newsPending)
            {
                this.newsPending = false;
                // The download starts only when the Show News registry setting, read with default
                // true, is on and the worker is idle.
                if (AppHelpers.ReadRegistryBool(null, "General", "Show News", true))
                {
                    if (!this.newsWorker.IsBusy)
                    {
                        this.newsWorker.RunWorkerAsync();
                    }
                }
                // A cached page is shown at once while the download runs; without one, nothing
                // appears until the worker completes.
                if (flag)
                {
                    if (webView != null)
                    {
                        FormBrowser.InitializeWebView2Async(webView, webBrowser, newsFilePath, method_Webview2);

                        webBrowser.Visible = false;
                    }
                    else
                    {
                        webBrowser.Navigate(this.newsFilePath);
                    }
                }
            }
            this.projectInfo.BringToFront();
            this.Projects_Resize(null, null);
            if (mainForm != null)
            {
                mainForm.Focus();
            }
            Focus();
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void newsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            // Shows the cached file whether it was just rewritten or only existed before, since
            // newsAvailable covers both cases.
            if (this.newsAvailable)
            {
                if (webView != null)
                {
                    FormBrowser.InitializeWebView2Async(webView, webBrowser, newsFilePath, method_NewsWebViwe2);
                }
                else
                {
                    webBrowser.Navigate(this.newsFilePath);
                }
            }
        }
        catch (Exception Ex)
        {
            Console.Write(Ex);
        }
    }

    public static string GetNewsFilePath()
    {
        return Path.Combine(AppHelpers.GetAppDataDirectory(), "jalteTra.html");
    }

    private void newsWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "jalteTra";
            }
            // Seeded from the existing cache, so a failed download still shows the older page.
            this.newsAvailable = File.Exists(this.newsFilePath);
            string text = Projects.DownloadPage(Help.GetNewsUrl());
            if (!string.IsNullOrEmpty(text))
            {
                // The show-welcome marker resets the Hide Welcome registry value to false, and any
                // page without the error-page marker replaces the cached file.
                if (text.IndexOf("<!-- Show welcome -->") >= 0)
                {
                    this.ResetHideWelcome();
                }
                if (text.IndexOf("<p>This is the error page.</p>") < 0)
                {
                    File.WriteAllText(this.newsFilePath, text);
                    this.newsAvailable = true;
                }
            }
        }
        catch (Exception exception)
        {
            Console.Write(exception);
        }
    }

    private void ResetHideWelcome()
    {
        AppHelpers.WriteRegistryObject(null, "Hide Welcome", Activation.smethod_2(), false);
    }

    /// <summary>
    /// Reads the response in 1024-byte chunks decoded with AppHelpers.DefaultEncoding; request and
    /// HTTP errors throw to the caller, and newsWorker_DoWork catches them.
    /// </summary>
    internal static string DownloadPage(string url)
    {
        StringBuilder stringBuilder = new StringBuilder();
        System.Net.HttpWebRequest WebReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
        System.Net.HttpWebResponse WebResp = (System.Net.HttpWebResponse)WebReq.GetResponse();
        Stream responseStream = WebResp.GetResponseStream();
        byte[] array = new byte[1024];
        int value;
        Encoding unicodeEncoding = AppHelpers.DefaultEncoding();
        while ((value = responseStream.Read(array, 0, array.Length)) > 0)
        {
            stringBuilder.Append(unicodeEncoding.GetString(array, 0, value));
        }
        responseStream.Close();
        return stringBuilder.ToString();
    }

    private void playTimer_Tick(object sender, EventArgs e)
    {
        this.playTimer.Enabled = false;
        this.webBrowser.Stop();
    }

    private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
    {
        this.playTimer.Enabled = false;
    }

    private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
    {
        this.playTimer.Enabled = true;
    }

    public void UpdateNewsVisibility()
    {
        // Once a refresh has started, hides the news header together with whichever browser is
        // visible.
        if (!this.newsPending && this.webBrowser.Visible)
        {
            this.webBrowser.Visible = false;
            this.hdrNews.Visible = false;
        }
        if (!this.newsPending && webView != null && webView.Visible)
        {
            webView.Visible = false;
            hdrNews.Visible = false;
        }
    }

    internal bool HasPendingChanges()
    {
        return this.galleryPanel.IsOrderChanged();
    }

    internal void ClearPanelSelection()
    {
        this.galleryPanel.ClearOtherSelections(null);
    }

    internal void SaveIfDirty()
    {
        if (this.galleryPanel.AllowsAnyFile())
        {
            this.galleryPanel.OnRecentListChanged();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates projectInfo and hdrNews at fixed positions; Projects_Resize later moves both and
    /// resizes the pane.
    /// </summary>
    private void InitializeComponent()
    {
        this.projectInfo = new ProjectInfo();
        this.hdrNews = new Header();
        base.SuspendLayout();
        this.projectInfo.Location = new Point(418, 0);
        this.projectInfo.Name = "projectInfo";
        this.projectInfo.Size = new Size(355, 538);
        this.projectInfo.TabIndex = 43;

        this.hdrNews.BackColor = Color.Transparent;
        this.hdrNews.Font = new Font("Arial", 12f, FontStyle.Bold);
        this.hdrNews.ForeColor = Color.FromArgb(98, 98, 98);
        this.hdrNews.Location = new Point(795, 18);
        this.hdrNews.Margin = new Padding(5, 4, 5, 4);
        this.hdrNews.Name = "hdrNews";
        this.hdrNews.Size = new Size(230, 31);
        this.hdrNews.TabIndex = 50;

        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.hdrNews);
        base.Controls.Add(this.projectInfo);
        base.Name = "Projects";
        base.Size = new Size(1024, 573);
        base.ResumeLayout(false);
    }

    /// <summary>
    /// Callback passed with the cached page in ApplyTheme; clearing webView makes later displays
    /// and resizes use webBrowser.
    /// </summary>
    void method_Webview2() { 
        webView = null;
    }
    /// <summary>
    /// Same role for the page shown after a download completes.
    /// </summary>
    void method_NewsWebViwe2() { 
        webView = null;
    }
}
