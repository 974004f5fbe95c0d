/*
 * Builds a help page with two faces: a native panel of link galleries, license and about text, and
 * a browser overlay for online help pages. The overlay uses WebView2 when it can be embedded,
 * otherwise the WinForms browser. LoadLicense and ValidateLicenseAsync fill static state
 * (supportToken, hashToken, UpdateCheckPending, pendingNavigation). That state decides whether
 * NavigateToHelp and Flush show the overlay or the native panel. RefreshTexts refills labels and
 * galleries, and ArrangeLayout restacks the galleries by item count. Each gallery item's label tag
 * holds a URL or a ToggleKind, which gallery_ItemClick dispatches.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using PCSWMM;

public class Help : UserControl, IFlushable
{
	/// <summary>
	/// Same text as the registry value name that ShowWebPagesEnabled reads as a literal.
	/// </summary>
	internal const string ShowWebPages = "Show Web Pages";
	internal const string ShowExpiry = "Show Expiry";
	private const int SupportRows = 8;
	private const int TrainingRows = 4;
	private const int ToolsRows = 4;
	/// <summary>
	/// Set after a license is loaded or revalidated; RefreshIfPending consumes it once and then
	/// reloads the help page.
	/// </summary>
	internal static bool UpdateCheckPending;
	private NGalleryPanel supportGallery;
	private NGalleryPanel trainingGallery;
	private NGalleryPanel toolsGallery;
	/// <summary>
	/// Text colour as hex when the gallery labels were last built, so ApplyTheme can find and
	/// replace that exact colour string.
	/// </summary>
	private string textColorHex;
	private WebView2 webView;
	private BrowserControl browser;
	/// <summary>
	/// Built by ValidateLicenseAsync only when web pages are enabled and a connection is found;
	/// null means the native panel is shown instead of online help. Its length also gates
	/// HasLicenseKey (over 18) and Flush (over 8).
	/// </summary>
	private static string supportToken;
	/// <summary>
	/// Encrypted user name and license number; GetHashParameter appends it to several redirect
	/// links.
	/// </summary>
	private static string hashToken;
	internal static string licenseOwner;
	internal static string licenseContact;
	/// <summary>
	/// Recorded when a WebView2 navigation starts and reused by the completed handler, which passes
	/// it on to the guard.
	/// </summary>
	private Uri lastNavigationUri;
	/// <summary>
	/// Run once, then cleared, as soon as ValidateLicenseAsync has built a support token.
	/// </summary>
	internal static Action pendingNavigation;
	private System.ComponentModel.IContainer components;

	private Header headerSupport;

	private Header headerTools;

	private SeparatorLine line1;

	private PictureBox picLogo;

	private Header headerLicense;

	private Header headerAbout;

	private NRichTextLabel lblAbout;

	private NRichTextLabel lblLicense;

	private Header headerTraining;

	private Label lblIXRARIX;

	private PictureBox picIXRARIX;

    private Panel contentPanel;

    public Help()
	{
        // Captured before any theme change so ApplyTheme can later tell whether the palette colour
        // moved.
        this.textColorHex = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		this.InitializeComponent();
		this.lblLicense.FillInfo.Draw = false;
		this.lblLicense.StrokeInfo.Draw = false;
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			this.Font = AppContext.MainForm.Font;
		}
		// One row height used by all three galleries; the heights below are rows times this value
		// plus 3.
		int x = AppHelpers.ScaleVertical(58);
		int x2 = this.headerSupport.Location.X;
		int num = this.headerSupport.Location.Y + this.headerSupport.Height;
		// The support gallery sits just below its header and is 6 pixels narrower than the
		// header's right edge.
		this.supportGallery = Help.CreateGalleryPanel(x2, num, this.headerSupport.Bounds.Right - x2 - 6, x);
		this.supportGallery.ItemClick += this.gallery_ItemClick;
		// Eight rows as a first guess. ArrangeLayout later resizes it to the real item count: with
		// 5 items and a 58 row, 58*8+3 = 467 becomes 5*58+3 = 293, and that mismatch triggers the
		// relayout.
		this.supportGallery.Height = x * 8 + 3;
		this.contentPanel.Controls.Add(this.supportGallery);
		// 18 pixels of space between the support gallery and the training header.
		num = num + this.supportGallery.Height + 18;
		this.headerTraining.Location = new System.Drawing.Point(this.headerTraining.Location.X, num);
		num += this.headerTraining.Height;
		this.trainingGallery = Help.CreateGalleryPanel(x2, num, this.headerSupport.Bounds.Right - x2 - 6, x);
		this.trainingGallery.ItemClick += this.gallery_ItemClick;
		this.trainingGallery.Height = x * 4 + 3;
		this.contentPanel.Controls.Add(this.trainingGallery);
		this.lblAbout.StrokeInfo.Draw = false;
		this.lblAbout.FillInfo.Draw = false;
		this.lblAbout.Item.ContentAlign = ContentAlignment.TopLeft;
		this.lblAbout.Item.HyperLinkClick += FormMain.OpenHyperLink;
		// The tools header starts level with the training header, but in the right-hand column at
		// headerAbout's X.
		num = this.headerTraining.Location.Y;
		this.headerTools.Location = new System.Drawing.Point(this.headerTools.Location.X, num);
		num += this.headerTools.Height;
		x2 = this.headerAbout.Location.X;
		this.toolsGallery = Help.CreateGalleryPanel(x2, num, this.headerTools.Width, x);
		this.toolsGallery.ItemClick += this.gallery_ItemClick;
		this.toolsGallery.Height = x * 4 + 3;
		this.contentPanel.Controls.Add(this.toolsGallery);
		base.Resize += this.Help_Resize;
		this.lblIXRARIX.Text = Localizer2.GetLocalizedString("5110");
		this.picIXRARIX.BackgroundImage = PCSWMM.Properties.Resources.ixrarix;
		this.picIXRARIX.BackgroundImageLayout = ImageLayout.Center;
		// The IXRARIX label and picture appear only in compact mode; ArrangeLayout also uses the
		// picture's bottom edge in that mode.
		this.lblIXRARIX.Visible = (this.picIXRARIX.Visible = FormMain.IsCompactMode);
		this.picIXRARIX.Size = this.picIXRARIX.BackgroundImage.Size;
		// Places the picture 18 pixels to the right of the label's right edge.
		this.picIXRARIX.Location = new System.Drawing.Point(this.lblIXRARIX.Bounds.Right + 18, this.picIXRARIX.Location.Y);
		// Must run after the three galleries exist, because it clears and fills them.
		this.RefreshTexts();
		this.browser = new BrowserControl();
		this.browser.IsWebBrowserContextMenuEnabled = false;
		this.browser.AllowWebBrowserDrop = false;
		this.browser.Dock = DockStyle.Fill;
		// The browser fills the whole control and is brought in front of the content panel. Both
		// stay hidden until Flush or NavigateToHelp decides which one to show.
		base.Controls.Add(this.browser);
		this.browser.BringToFront();
		this.browser.Visible = false;
		this.browser.Navigating += this.browser_Navigating;
		this.browser.Navigated += this.browser_Navigated;
		// A browser reset drops the support token, so the next Flush falls back to the native
		// panel.
		this.browser.AddResetHandler(this.OnBrowserReset);
		this.browser.PreviewKeyDown += this.browser_PreviewKeyDown;
		this.contentPanel.Visible = false;
		base.Load += this.Help_Load;
	}

    private void Help_Load(object sender, EventArgs e)
	{
		// If embedding fails, webView stays null and every navigation uses the WinForms browser
		// instead.
		this.EmbedWebView();
	}

	private void EmbedWebView()
	{
		try
		{
			this.webView = FormBrowser.EmbedWebView2(this.browser);
			if (this.webView != null)
			{
				// The WebView2 control covers the browser but is hidden until a navigation makes
				// it visible.
				this.webView.BringToFront();
				this.webView.Visible = false;
				this.webView.NavigationStarting += this.WebView_NavigationStarting;
				this.webView.NavigationCompleted += this.WebView_NavigationCompleted;
			}
		}
		catch
		{
			this.webView = null;
		}
	}

	private void OnBrowserReset(object sender, BrowserResetEventArgs e)
	{
		// Without a token, NavigateToHelp and Flush show the native content panel rather than a
		// web page.
		Help.supportToken = null;
		this.browser.Visible = false;
	}

	private void browser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
	{
		if (this.browser != null && this.browser.Document != null)
		{
			try
			{
				// Sends Ctrl+C and F5 to the document as Copy and Refresh commands. Any failure
				// from ExecCommand is swallowed, so keys never raise errors.
				if (e.Control && e.KeyCode == Keys.C)
				{
					this.browser.Document.ExecCommand("Copy", false, null);
				}
				else if (e.KeyCode == Keys.F5)
				{
					this.browser.Document.ExecCommand("Refresh", false, null);
				}
			}
			catch
			{
			}
		}
	}

	private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
	{
		UrlNavigationGuard.HandleNavigation(sender, this.lastNavigationUri);
	}

	private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
	{
		// Throws if the event's URI string is not a valid absolute URI.
		this.lastNavigationUri = new Uri(e.Uri);
		// The navigation is cancelled whenever the guard treats the URI as an in-app command.
		e.Cancel = UrlNavigationGuard.TryHandleCommand(sender, this.lastNavigationUri);
	}

	internal void RefreshTexts()
	{
		this.headerSupport.Text = Localizer2.GetLocalizedString("2416");
		this.headerTraining.Text = Localizer2.GetLocalizedString("2433");
		this.headerLicense.Text = Localizer2.GetLocalizedString("2442");
		this.headerTools.Text = Localizer2.GetLocalizedString("2444");
		// FormMain.EmptyString() is appended after the fixed product title.
		this.headerAbout.Text = Localizer2.GetLocalizedString("2443") + AppConstants.WordSpacing() + "PCSWMM 2024 Professional 2D" + FormMain.EmptyString();
		// The license block is built from registry values. Empty email or license number lines are
		// left out, while a missing name leaves blank text after the localized heading.
		string text = AppHelpers.ReadRegistryString(null, "General", "First Name", "");
		string text2 = AppHelpers.ReadRegistryString(null, "General", "Last Name", "");
		string text3 = AppHelpers.ReadRegistryString(null, "General", "License Number", "");
		string text4 = AppHelpers.ReadRegistryString(null, "General", "Email", "");
		this.lblLicense.Text = Localizer2.GetLocalizedString("1698") + "<br/><br/>" + text + " " + text2;
		if (!string.IsNullOrEmpty(text4))
		{
			NRichTextLabel nRichTextLabel = this.lblLicense;
			nRichTextLabel.Text = nRichTextLabel.Text + "<br/>" + text4;
		}
		if (!string.IsNullOrEmpty(text3))
		{
			NRichTextLabel nRichTextLabel2 = this.lblLicense;
			nRichTextLabel2.Text = nRichTextLabel2.Text + "<br/>" + Localizer2.GetLocalizedString("1699") + AppConstants.WordSpacing() + text3;
		}
		// The version text gets one of two localized suffixes, chosen by
		// FormMain.FilledOptionEnabled.
		string text5 = FormWelcome.GetFileVersion();
		if (FormMain.FilledOptionEnabled)
		{
			text5 = text5 + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("9012");
		}
		else
		{
			text5 = text5 + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("9013");
		}
		this.lblAbout.Text = string.Concat(new string[]
		{
			Localizer2.GetLocalizedString("1693"),
			AppConstants.ColonSeparator(),
			text5,
			"<br/>",
			FormMain.AppTitle(),
			FormWelcome.GetSwmmVersionText(),
			"<br/>",
			this.GetEpanetVersionLine(),
			"<br/>",
			string.Format(Localizer2.GetLocalizedString("1700"), DateTime.Now.Year),
			"<br/>",
			Localizer2.GetLocalizedString("1701"),
			"<br/><br/>",
			string.Format("<a href='{0}'>www.vendor.example</a>", "https://www.vendor.example")
		});
		// Chinese text is wrapped by TaskDialog.WrapWithFont, matching the main form's font
		// applied in the constructor.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			this.lblLicense.Text = TaskDialog.WrapWithFont(this.lblLicense.Text);
			this.lblAbout.Text = TaskDialog.WrapWithFont(this.lblAbout.Text);
		}
		// N0 formatting adds the culture's group separator; in en-US, 22000 becomes "22,000".
		string value = 22000.ToString("N0");
		string value2 = 600.ToString("N0");
		// Each gallery is cleared before it is refilled, so calling RefreshTexts again after a
		// language or license change does not duplicate items.
		this.supportGallery.Items.Clear();
		string text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("8819"), Localizer2.GetLocalizedString("8820"));
		// Items with a URL tag are opened by gallery_ItemClick. The hash parameter is empty until
		// ValidateLicenseAsync has set hashToken.
		Backstage.AddGalleryItem(this.supportGallery, PCSWMM.Properties.Resources.start48, text6, "https://www.vendor.example/redirect.aspx?item=Training" + Help.GetHashParameter());
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2417"), Localizer2.GetLocalizedString("2418"));
		Backstage.AddGalleryItem(this.supportGallery, PCSWMM.Properties.Resources.help48, text6, "https://www.vendor.example/redirect.aspx?item=Help" + Help.GetHashParameter());
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2427"), string.Format(Localizer2.GetLocalizedString("2428"), value));
		Backstage.AddGalleryItem(this.supportGallery, PCSWMM.Properties.Resources.kb48, text6, "https://www.vendor.example/redirect.aspx?item=BBS");
		string text7 = Localizer2.GetLocalizedString("8896");
		text6 = Localizer2.GetLocalizedString("8821");
		// Swaps the literal "500" in the localized description for the formatted value2.
		text6 = text6.Replace("500", value2);
		text6 = TaskDialog.BuildHeadedText(text7, text6);
		Backstage.AddGalleryItem(this.supportGallery, PCSWMM.Properties.Resources.Journal48, text6, "https://www.vendor.example/redirect.aspx?item=Journal");
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2431"), Localizer2.GetLocalizedString("8822"));
		Backstage.AddGalleryItem(this.supportGallery, PCSWMM.Properties.Resources.contact48, text6, "https://www.vendor.example/redirect.aspx?item=Contact" + Help.GetHashParameter());
		this.trainingGallery.Items.Clear();
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2434"), Localizer2.GetLocalizedString("2435"));
		Backstage.AddGalleryItem(this.trainingGallery, null, text6, "https://www.vendor.example/redirect.aspx?item=Workshop");
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("8825"), Localizer2.GetLocalizedString("8826"));
		Backstage.AddGalleryItem(this.trainingGallery, null, text6, "https://www.vendor.example/redirect.aspx?item=Conference");
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2438"), Localizer2.GetLocalizedString("2439"));
		Backstage.AddGalleryItem(this.trainingGallery, null, text6, "https://www.vendor.example/redirect.aspx?item=ModelReview");
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2440"), Localizer2.GetLocalizedString("8827"));
		Backstage.AddGalleryItem(this.trainingGallery, null, text6, "https://www.vendor.example/redirect.aspx?item=CustomSoftware");
		this.toolsGallery.Items.Clear();
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("492"), Localizer2.GetLocalizedString("2445"));
		Backstage.AddGalleryItem(this.toolsGallery, PCSWMM.Properties.Resources.download48, text6, Help.GetDownloadUrl());
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("2446"), Localizer2.GetLocalizedString("8828"));
		// A ToggleKind tag rather than a URL makes gallery_ItemClick act inside the app instead of
		// opening a link.
		Backstage.AddGalleryItem(this.toolsGallery, PCSWMM.Properties.Resources.unlock48, text6, ToggleKind.Option0);
		text6 = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("8823"), Localizer2.GetLocalizedString("8824"));
		Backstage.AddGalleryItem(this.toolsGallery, PCSWMM.Properties.Resources.activate48, text6, "https://www.vendor.example/redirect.aspx?item=Subscription");
		// Not awaited: the Python item is appended later, so it always ends up last. ArrangeLayout
		// below runs before it arrives.
		this.AddPythonItemAsync();
		this.ArrangeLayout();
	}

	private async void AddPythonItemAsync()
	{
		// Picks the ready or not-ready item text and icon from the interpreter state. Both items
		// use the same Option1 tag, so a click always calls EnsurePythonReadyAsync.
		if (await DefaultPythonInterpreter.GetInstance().IsReadyAsync())
		{
			string text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("10967"), Localizer2.GetLocalizedString("10968"));
			Backstage.AddGalleryItem(this.toolsGallery, PCSWMM.Properties.Resources.pythonOK48, text, ToggleKind.Option1);
		}
		else
		{
			string text = TaskDialog.BuildHeadedText(Localizer2.GetLocalizedString("10969"), Localizer2.GetLocalizedString("10970"));
			Backstage.AddGalleryItem(this.toolsGallery, PCSWMM.Properties.Resources.noPython48, text, ToggleKind.Option1);
		}
		// Resizes the tools gallery itself, because the ArrangeLayout call in RefreshTexts ran
		// before this item was added.
		this.toolsGallery.Height = this.toolsGallery.ItemSize.Height * this.toolsGallery.Items.Count + 3;
		this.toolsGallery.Refresh();
	}

	private string GetEpanetVersionLine()
	{
        // The null-conditional only guards ToLower; a null localized string just adds nothing to
        // the concatenation.
        return "EPANET" + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("1693")?.ToLower() + AppConstants.ColonSeparator() + FormWelcome.GetEpanetVersionText();
	}

	internal static string GetDownloadUrl()
	{
		string result = "https://www.product.example/Download";
		// Once a hash token exists, the download link becomes the tracked GetUpdate redirect.
		if (!string.IsNullOrEmpty(Help.GetHashParameter()))
		{
			result = Help.GetUpdateUrl();
		}
		return result;
	}

	internal static string GetNewsUrl()
	{
		// Without a token longer than 18 characters, news comes from the public page and carries
		// the registry license number, file version and colour scheme.
		if (!Help.HasLicenseKey())
		{
			string @string = AppHelpers.ReadRegistryString(null, "General", "License Number", "");
			string str = AppHelpers.colorScheme.ToString();
			str = string.Format("https://www.vendor.example/Software/News/index.asp?license={0}&version={1}&theme={2}", @string, FormWelcome.GetFileVersion(), str);
			return str;
		}
		return "https://secure.vendor.example/help/news.aspx?v=" + Help.supportToken;
	}

	private static string GetUpdateUrl()
	{
		return "https://www.vendor.example/redirect.aspx?item=GetUpdate" + Help.GetHashParameter();
	}

	private void browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
	{
		UrlNavigationGuard.HandleNavigation(sender, e.Url);
	}

	private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
	{
		UrlNavigationGuard.TryHandleCommand(sender, e.Url);
	}

	internal void NavigateToHelp()
	{
		// Online help is shown only with a support token. A suspended-update state sends the user
		// to the welcome page once, then clears the suspension.
		if (Help.supportToken != null)
		{
			string text;
			if (AppContext.MainForm.IsUpdateSuspended())
			{
				text = Help.GetWelcomeUrl();
				AppContext.MainForm.SetUpdateSuspended(false);
			}
			else
			{
				text = "https://secure.vendor.example/help/Help.aspx?v=" + Help.supportToken;
			}
			if (this.webView != null)
			{
				// WebView2 is preferred. If its setup fails, OnWebViewFailed nulls it and shows
				// the native panel.
				FormBrowser.InitializeWebView2Async(this.webView, this.browser, text, new Action(this.OnWebViewFailed));
				return;
			}
			this.browser.Navigate(text);
			return;
		}
		else
		{
			this.browser.Visible = false;
			if (this.webView != null) this.webView.Visible = false;
			this.contentPanel.Visible = true;
		}
	}

	internal static void NavigateControl(Control control, string url)
	{
		// Works for either browser type; any other control is ignored. For WebView2, CoreWebView2
		// must already be initialized.
		WebBrowser webBrowser = control as WebBrowser;
		if (webBrowser != null)
		{
			webBrowser.Navigate(url);
			return;
		}
		WebView2 webView = control as WebView2;
		if (webView != null)
		{
			webView.CoreWebView2.Navigate(url);
		}
	}

	internal void RefreshIfPending()
	{
		// Reloads only once per pending flag, and only while a token exists.
		if (Help.supportToken != null && Help.UpdateCheckPending)
		{
			Help.UpdateCheckPending = false;
			this.NavigateToHelp();
		}
	}

	void IFlushable.Flush()
	{
		// A token of 8 characters or fewer counts as absent. In that case the native panel is
		// shown and refreshed with the current theme and layout.
		if (Help.supportToken != null && Help.supportToken.Length > 8)
		{
			this.NavigateToHelp();
			return;
		}
		this.browser.Visible = false;
		if (this.webView != null) this.webView.Visible = false;
		this.contentPanel.Visible = true;
		this.ApplyTheme();
		this.ArrangeLayout();
	}

	private void ArrangeLayout()
	{
		// Restacks only when the support gallery's height no longer matches its item count. Each
		// gallery is 3 pixels taller than its rows.
		int num = this.supportGallery.ItemSize.Height * this.supportGallery.Items.Count + 3;
		if (this.supportGallery.Height != num)
		{
			this.supportGallery.Height = num;
			this.trainingGallery.Height = this.trainingGallery.ItemSize.Height * this.trainingGallery.Items.Count + 3;
			num = this.headerSupport.Location.Y + this.headerSupport.Height;
			this.supportGallery.Location = new System.Drawing.Point(this.supportGallery.Location.X, num);
			num = num + this.supportGallery.Height + 18;
			this.headerTraining.Location = new System.Drawing.Point(this.headerTraining.Location.X, num);
			num += this.headerTraining.Height;
			this.trainingGallery.Location = new System.Drawing.Point(this.trainingGallery.Location.X, num);
			this.toolsGallery.Height = this.toolsGallery.ItemSize.Height * this.toolsGallery.Items.Count + 3;
			// The tools gallery is aligned bottom to bottom with the training gallery, and its
			// header sits directly above it.
			num = this.trainingGallery.Bounds.Bottom - this.toolsGallery.Height;
			this.toolsGallery.Location = new System.Drawing.Point(this.toolsGallery.Location.X, num);
			num -= this.headerTools.Height;
			this.headerTools.Location = new System.Drawing.Point(this.headerTools.Location.X, num);
		}
		// In either mode the tools header is kept below the last item of the right column: the
		// IXRARIX picture plus 18, or the about label plus 6.
		if (FormMain.IsCompactMode)
		{
			num = this.picIXRARIX.Bounds.Bottom + 18;
		}
		else
		{
			num = this.lblAbout.Bounds.Bottom + 6;
		}
		// Only pushes the tools block down, never up.
		if (this.headerTools.Location.Y < num)
		{
			this.headerTools.Location = new System.Drawing.Point(this.headerTools.Location.X, num);
			num += this.headerTools.Height;
			this.toolsGallery.Location = new System.Drawing.Point(this.toolsGallery.Location.X, num);
		}
	}

	internal static async Task<bool> IsOnlineAsync()
	{
		bool connected = false;
		try
		{
			// Pings four hosts in turn with a 32-byte payload and a 1000 ms timeout. The first
			// success returns true, and a failure on one host just moves to the next.
			using (Ping ping = new Ping())
			{
				string[] hosts = new string[]
				{
					"www.microsoft.com",
					"www.vendor.example",
					"www.google.com",
					"www.baidu.com"
				};
				byte[] buffer = new byte[32];
				int timeout = 1000;
				PingOptions options = new PingOptions();
				for (int i = 0; i < hosts.Length; i++)
				{
					try
					{
						PingReply reply = await ping.SendPingAsync(hosts[i], timeout, buffer, options);
						if (reply.Status == IPStatus.Success)
						{
							return true;
						}
					}
					catch
					{
					}
				}
			}
		}
		catch
		{
		}
		try
		{
			// Reached only when no ping succeeded. NativeMethods.InternetGetConnectedState then
			// gives the result, and an exception there leaves it false.
			if (!connected)
			{
				int flags;
				connected = NativeMethods.InternetGetConnectedState(out flags, 0);
			}
		}
		catch
		{
		}
		return connected;
	}

	internal static bool HasLicenseKey()
	{
		// Token length must be over 18; a null or short token returns false.
		return !string.IsNullOrEmpty(Help.supportToken) && Help.supportToken.Length > 18;
	}

	internal static void LoadLicense()
	{
		LicenseInfo license = LicenseManager.GetInstance().LoadLicense();
		// A valid license starts revalidation without awaiting it and flags a pending reload; an
		// invalid one clears the token right away.
		if (new LicenseValidator().ValidateLicense(license))
		{
			Help.ValidateLicenseAsync(license);
			Help.UpdateCheckPending = true;
			return;
		}
		Help.supportToken = null;
	}

	internal static async void ValidateLicenseAsync(LicenseInfo license)
	{
		try
		{
			if (license == null)
			{
				return;
			}
			// No work is done when the current token already matches the one this license would
			// build.
			if (Help.supportToken != null && Help.supportToken == license.BuildSupportInfo(DefaultPythonInterpreter.GetInstance().IsReady))
			{
				return;
			}
			// Both tokens are cleared before rebuilding, so while this method awaits, pages fall
			// back to the native panel. The hash is rebuilt even when offline.
			Help.hashToken = null;
			Help.supportToken = null;
			Help.hashToken = Help.EncryptUrlParam(license.GetUserName() + "|" + license.GetLicenseNumber());
			Help.UpdateCheckPending = true;
			// The token is rebuilt only when the "Show Web Pages" registry flag is on (it defaults
			// to true) and a connection is found.
			if (Help.ShowWebPagesEnabled() && await Help.IsOnlineAsync())
			{
				bool pythonReady = await DefaultPythonInterpreter.GetInstance().IsReadyAsync();
				Help.supportToken = license.BuildSupportInfo(pythonReady);
				Help.licenseOwner = license.GetUserName();
				Help.licenseContact = license.GetLicenseNumber();
				if (Help.pendingNavigation != null)
				{
					Help.pendingNavigation();
					Help.pendingNavigation = null;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			Help.supportToken = null;
		}
	}

	private static bool ShowWebPagesEnabled()
	{
		return AppHelpers.ReadRegistryBool(null, "General", "Show Web Pages", true);
	}

	internal static string GetHashParameter()
	{
		// Returns an empty string, not just "&hash=", when no hash token exists, so URLs built
		// with it stay unchanged.
		if (string.IsNullOrEmpty(Help.hashToken))
		{
			return string.Empty;
		}
		return "&hash=" + Help.hashToken;
	}

	internal static string DecryptUrlParam(string value)
	{
		byte[] salt = new byte[]
		{
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11,
			12,
			13
		};
		// The salt and passphrase must match EncryptUrlParam for the round trip to work.
		return Help.Decrypt(value, Localizer2.GetPassphrase(), salt);
	}

	private static string Decrypt(string value, string passphrase, byte[] salt)
	{
		// Undoes EncryptUrlParam step by step: URL decode, Base64 decode, then AES-CBC
		// (RijndaelManaged defaults) with the key and IV derived the same way.
		value = HttpUtility.UrlDecode(value);
		byte[] buffer = Convert.FromBase64String(value);
		PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(Encoding.ASCII.GetBytes(passphrase), salt);
		string result;
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			// The derived key (32 bytes) must be read before the IV (16 bytes); that is the order
			// EncryptUrlParam uses.
			using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateDecryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16)))
			{
				using (MemoryStream memoryStream = new MemoryStream(buffer))
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
					{
						// The buffer is as long as the ciphertext, which is at least as long as
						// the plaintext. The unused tail stays zero and becomes NUL characters,
						// which TrimTrailingNulls removes.
						byte[] buffer2 = new byte[buffer.Length];
						cryptoStream.Read(buffer2, 0, buffer2.Length);
						result = Help.TrimTrailingNulls(Encoding.UTF8.GetString(buffer2));
					}
				}
			}
		}
		return result;
	}

	private static string TrimTrailingNulls(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		int i;
		// Scans back to the last non-NUL character but never tests index 0. For "ab\0\0", i stops
		// at 1, becomes 2, and gives "ab"; a single "\0" is returned unchanged.
		for (i = value.Length - 1; i > 0; i--)
		{
			if (value[i] != '\0')
			{
				break;
			}
		}
		i++;
		if (i < value.Length)
		{
			value = value.Substring(0, i);
		}
		return value;
	}

	public static string EncryptUrlParam(string value)
	{
		byte[] salt = new byte[]
		{
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11,
			12,
			13
		};
		// Encrypts UTF-8 bytes with a 32-byte key and 16-byte IV derived from the passphrase and
		// salt. The Base64 output is URL-encoded so its '+', '/' and '=' survive as a query value.
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		string result;
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(Encoding.ASCII.GetBytes(Localizer2.GetPassphrase()), salt);
			using (ICryptoTransform cryptoTransform = rijndaelManaged.CreateEncryptor(passwordDeriveBytes.GetBytes(32), passwordDeriveBytes.GetBytes(16)))
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
					{
						cryptoStream.Write(bytes, 0, bytes.Length);
						// Adds the final padded block before the stream's bytes are read.
						cryptoStream.FlushFinalBlock();
						result = HttpUtility.UrlEncode(Convert.ToBase64String(memoryStream.ToArray()));
					}
				}
			}
		}
		return result;
	}

	protected void ApplyTheme()
	{
		NUIManager.ApplyPalette(this);
		string text = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
		// Replaces the old hex colour text inside every gallery label only when the palette colour
		// changed, then stores the new value for the next comparison.
		if (text != this.textColorHex)
		{
			ProjectFile.ReplaceGalleryLabelText(this.supportGallery, this.textColorHex, text);
			ProjectFile.ReplaceGalleryLabelText(this.trainingGallery, this.textColorHex, text);
			ProjectFile.ReplaceGalleryLabelText(this.toolsGallery, this.textColorHex, text);
			this.textColorHex = text;
		}
	}

	/// <summary>
	/// Builds a transparent, single-column gallery with no borders, selection or scroll bar. Items
	/// are 6 pixels narrower than the panel, so changing Width later does not resize items.
	/// </summary>
	public static NGalleryPanel CreateGalleryPanel(int x, int y, int width, int itemHeight)
	{
		NGalleryPanel result = new NGalleryPanel();
		result.BackColor = Color.Transparent;
		result.ShadowInfo.Draw = false;
		result.StrokeInfo.Draw = false;
		result.FillInfo.Draw = false;
		result.Location = new System.Drawing.Point(x, y);
		result.Width = width;
		result.VScrollVisibility = ScrollVisibility.Hidden;
		result.SelectionMode = GalleryPanelSelectionMode.None;
		result.ShowFocusRect = false;
		result.ItemSize = new NSize((double)(result.Width - 6), (double)itemHeight);
		result.ItemLayout = GalleryPanelLayout.OneColumn;
		return result;
	}

	private void Help_Resize(object sender, EventArgs e)
	{
		int y = this.line1.Location.Y;
		// Keeps the separator's top and bottom margins equal. With Y 4 and a client height of 565,
		// the line is 557 pixels tall.
		this.line1.Height = this.ClientSize.Height - y * 2;
		this.line1.Refresh();
		// The right-column width is capped at the logo width. For a client width of 1156: 1156 -
		// 418 - 12 = 726, which is capped to 518.
		int num = this.ClientSize.Width - this.headerAbout.Location.X - 12;
		if (num > this.picLogo.Width)
		{
			num = this.picLogo.Width;
		}
		this.headerAbout.Width = num;
		this.lblAbout.Width = num;
		this.headerLicense.Width = num;
		this.lblLicense.Width = num;
		this.headerTools.Width = num;
		this.toolsGallery.Width = num;
	}

	private void gallery_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		FormMain formMain = AppContext.MainForm;
		NGalleryItem item = e.Item;
		if (item != null && item.Label != null)
		{
			// A string tag is opened in the background. A ToggleKind tag first shows the right
			// dock, then Option0 opens activation and Option1 starts Python setup without awaiting
			// it; other kinds only show the dock.
			string text = item.Label.Tag as string;
			if (text != null)
			{
				AppHelpers.OpenFileInBackground(text);
				return;
			}
			if (item.Label.Tag is ToggleKind)
			{
				formMain.ShowRightDock();
				ToggleKind kind = (ToggleKind)item.Label.Tag;
				if (kind != ToggleKind.Option1)
				{
					if (kind == ToggleKind.Option0)
					{
						formMain.ShowActivationDialog();
					}
				}
				else
				{
					DefaultPythonInterpreter.GetInstance().EnsurePythonReadyAsync();
                }
			}
		}
	}

	internal void NavigateTo(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		// Empty URLs are ignored. If WebView2 setup fails, the callback only drops webView and
		// leaves the visible panels as they are.
		FormBrowser.InitializeWebView2Async(this.webView, this.browser, url, new Action(this.OnWebViewUnavailable));
	}

	internal static string GetSubscriptionUrl()
	{
		return "https://secure.vendor.example/help/Subscription.aspx?v=" + Help.supportToken;
	}

	internal static string GetWelcomeUrl()
	{
		// The update check flag is read from the "Check new update" registry section under the
		// name that Activation.smethod_2 returns, defaulting to true. bool.ToString adds "True" or
		// "False" to the URL.
		string str = Activation.smethod_2();
		bool flag = AppHelpers.ReadRegistryBool(null, "Check new update", str, true);
		return "https://secure.vendor.example/help/Welcome.aspx?v=" + Help.supportToken + "&checkUpdate=" + flag.ToString();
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
	/// Every static control goes into contentPanel, so the whole native page can be hidden or shown
	/// at once, while the browser is added beside it by the constructor.
	/// </summary>
	private void InitializeComponent()
	{
        this.picLogo = new PictureBox();
        this.lblAbout = new NRichTextLabel();
        this.lblLicense = new NRichTextLabel();
        this.lblIXRARIX = new Label();
        this.picIXRARIX = new PictureBox();
        this.headerTraining = new Header();
        this.headerAbout = new Header();
        this.headerLicense = new Header();
        this.line1 = new SeparatorLine();
        this.headerTools = new Header();
        this.headerSupport = new Header();
        contentPanel = new Panel();
        ((System.ComponentModel.ISupportInitialize)this.picLogo).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.lblAbout).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.lblLicense).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.picIXRARIX).BeginInit();
        base.SuspendLayout();
        this.picLogo.Image = PCSWMM.Properties.Resources.pcswmmLogo;
        this.picLogo.Location = new System.Drawing.Point(413, 15);
        this.picLogo.Name = "picLogo";
        this.picLogo.Size = new System.Drawing.Size(518, 109);
        this.picLogo.TabIndex = 3;
        this.picLogo.TabStop = false;
        this.lblAbout.Location = new System.Drawing.Point(422, 287);
        this.lblAbout.Name = "lblAbout";
        this.lblAbout.ShadowInfo.Draw = false;
        this.lblAbout.Size = new System.Drawing.Size(501, 99);
        this.lblAbout.TabIndex = 6;
        this.lblLicense.Location = new System.Drawing.Point(422, 163);
        this.lblLicense.Name = "lblLicense";
        this.lblLicense.ShadowInfo.Draw = false;
        this.lblLicense.Size = new System.Drawing.Size(501, 78);
        this.lblLicense.TabIndex = 7;
        this.lblIXRARIX.AutoSize = true;
        this.lblIXRARIX.Location = new System.Drawing.Point(419, 389);
        this.lblIXRARIX.Name = "lblIXRARIX";
        this.lblIXRARIX.Size = new System.Drawing.Size(35, 13);
        this.lblIXRARIX.TabIndex = 9;
        this.lblIXRARIX.Text = "label1";
        this.picIXRARIX.Location = new System.Drawing.Point(576, 393);
        this.picIXRARIX.Name = "picIXRARIX";
        this.picIXRARIX.Size = new System.Drawing.Size(347, 98);
        this.picIXRARIX.TabIndex = 10;
        this.picIXRARIX.TabStop = false;
        this.headerTraining.BackColor = Color.Transparent;
        this.headerTraining.Font = new System.Drawing.Font("Arial", 12f, FontStyle.Bold);
        this.headerTraining.ForeColor = Color.FromArgb(98, 98, 98);
        this.headerTraining.Location = new System.Drawing.Point(18, 247);
        this.headerTraining.Margin = new Padding(5, 4, 5, 4);
        this.headerTraining.Name = "headerTraining";
        this.headerTraining.Size = new System.Drawing.Size(368, 31);
        this.headerTraining.TabIndex = 8;
        this.headerAbout.BackColor = Color.Transparent;
        this.headerAbout.Font = new System.Drawing.Font("Arial", 12f, FontStyle.Bold);
        this.headerAbout.ForeColor = Color.FromArgb(98, 98, 98);
        this.headerAbout.Location = new System.Drawing.Point(418, 247);
        this.headerAbout.Margin = new Padding(4, 3, 4, 3);
        this.headerAbout.Name = "headerAbout";
        this.headerAbout.Size = new System.Drawing.Size(505, 31);
        this.headerAbout.TabIndex = 5;
        this.headerLicense.BackColor = Color.Transparent;
        this.headerLicense.Font = new System.Drawing.Font("Arial", 12f, FontStyle.Bold);
        this.headerLicense.ForeColor = Color.FromArgb(98, 98, 98);
        this.headerLicense.Location = new System.Drawing.Point(418, 130);
        this.headerLicense.Margin = new Padding(4, 3, 4, 3);
        this.headerLicense.Name = "headerLicense";
        this.headerLicense.Size = new System.Drawing.Size(514, 31);
        this.headerLicense.TabIndex = 4;
        this.line1.BackColor = Color.Transparent;
        this.line1.Expandable = false;
        this.line1.ScrollPosition = 0;
        this.line1.LineColor = Color.Gray;
        this.line1.LineStyle = System.Drawing.Drawing2D.DashStyle.Custom;
        this.line1.Thickness = 1;
        this.line1.GalleryPanel = null;
        this.line1.Location = new System.Drawing.Point(399, 4);
        this.line1.Name = "line1";
        this.line1.Direction = ToggleState.Value1;
        this.line1.Size = new System.Drawing.Size(3, 543);
        this.line1.TabIndex = 2;
        this.line1.TabStop = false;
        this.headerTools.BackColor = Color.Transparent;
        this.headerTools.Font = new System.Drawing.Font("Arial", 12f, FontStyle.Bold);
        this.headerTools.ForeColor = Color.FromArgb(98, 98, 98);
        this.headerTools.Location = new System.Drawing.Point(418, 455);
        this.headerTools.Margin = new Padding(5, 4, 5, 4);
        this.headerTools.Name = "headerTools";
        this.headerTools.Size = new System.Drawing.Size(501, 31);
        this.headerTools.TabIndex = 1;
        this.headerSupport.BackColor = Color.Transparent;
        this.headerSupport.Font = new System.Drawing.Font("Arial", 12f, FontStyle.Bold);
        this.headerSupport.ForeColor = Color.FromArgb(98, 98, 98);
        this.headerSupport.Location = new System.Drawing.Point(18, 18);
        this.headerSupport.Margin = new Padding(5, 4, 5, 4);
        this.headerSupport.Name = "headerSupport";
        this.headerSupport.Size = new System.Drawing.Size(368, 31);
        this.headerSupport.TabIndex = 0;

        this.contentPanel.Location = new Point(1008, 159);
        this.contentPanel.Name = "pnl";
        this.contentPanel.Size = new Size(120, 172);
        this.contentPanel.Dock = DockStyle.Fill;
        this.contentPanel.TabIndex = 11;

        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(contentPanel);

        contentPanel.Controls.Add(lblIXRARIX);
        contentPanel.Controls.Add(headerTraining);
        contentPanel.Controls.Add(lblLicense);
        contentPanel.Controls.Add(lblAbout);
        contentPanel.Controls.Add(headerAbout);
        contentPanel.Controls.Add(headerLicense);
        contentPanel.Controls.Add(picLogo);
        contentPanel.Controls.Add(line1);
        contentPanel.Controls.Add(headerTools);
        contentPanel.Controls.Add(headerSupport);
        contentPanel.Controls.Add(picIXRARIX);
        
        this.Name = "Help";
        this.Size = new System.Drawing.Size(1156, 565);
        ((System.ComponentModel.ISupportInitialize)this.picLogo).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.lblAbout).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.lblLicense).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.picIXRARIX).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
	}

	/// <summary>
	/// Later navigations then use the WinForms browser, and the native panel is shown in place of
	/// the failed page.
	/// </summary>
	private void OnWebViewFailed()
	{
		this.webView = null;
        contentPanel.Visible = true;
    }

	/// <summary>
	/// Unlike OnWebViewFailed, this leaves panel visibility unchanged.
	/// </summary>
	private void OnWebViewUnavailable()
	{
		this.webView = null;
	}
}
