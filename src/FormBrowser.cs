/*
 * Hosts a workbook page in a window driven by a separate host process. On first show it reads the
 * host window handle, size, close-notify flag and start URL from StartupArguments, sends its own
 * handle back, and then tries to lay a WebView2 control over a legacy WebBrowser. When WebView2
 * cannot start, it falls back to the legacy browser. All traffic with the host goes through
 * FormRunSWMM5 packets: incoming ones navigate, resize, page or close the window, and outgoing
 * ones report the handle, a close, a request or a clicked URL. Every browser action checks webView
 * first and uses legacyBrowser when it is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

public class FormBrowser : Form
{
	private nint hostWindowHandle;
	private WebBrowser legacyBrowser;
	private WebView2 webView;
	/// <summary>
	/// Records each WebView2 whose CoreWebView2 already has OnNewWindowRequested attached, so
	/// repeated initialization does not subscribe twice; only the presence of a key is checked.
	/// </summary>
	private static Dictionary<object, int> subscribedWebViews = new Dictionary<object, int>();
	/// <summary>
	/// Index 1 is the host window handle, 2 and 3 the width and height, 4 the close-notify flag and
	/// 5 the start URL; index 0 is not read here.
	/// </summary>
	internal string[] StartupArguments;
	/// <summary>
	/// When true, closing the form sends a Kind 1 packet to the host; page command 9 switches it
	/// on.
	/// </summary>
	private bool notifyHostOnClose;
	private IContainer components;
	/// <summary>
	/// Packet kinds received from the host in WndProc; outgoing packets use their own kinds (6, 1
	/// and 4).
	/// </summary>
	private const int NavigateFirstKind = 2;
	private const int NavigateSecondKind = 3;
	private const int ResizeKind = 4;
	private const int CloseKind = 5;
	protected override void WndProc(ref Message m)
	{
		// Messages with code 74 carry host packets, and all others go to the default handler. A
		// non-empty URL in the payload takes priority over the packet kind.
		if (m.Msg == 74)
		{
			FormRunSWMM5.ProgressPacket packet = FormRunSWMM5.ReadMessagePayload(m, out var url);
			if (!string.IsNullOrEmpty(url))
			{
				if (webView != null)
				{
					webView.Source = new Uri(url);
				}
				else
				{
					legacyBrowser.Navigate(url);
				}
			}
			else if (packet.Kind == CloseKind)
			{
				Close();
				Dispose();
			}
			else if (packet.Kind == ResizeKind)
			{
				// For a resize packet the ExitCode and Percent fields are read as width and
				// height.
				PlaceWindow((int)packet.ExitCode, (int)packet.Percent);
			}
			else if (packet.Kind == NavigateFirstKind)
			{
				NavigateWorkbook(first: true);
			}
			else if (packet.Kind == NavigateSecondKind)
			{
				NavigateWorkbook(first: false);
			}
		}
		else
		{
			base.WndProc(ref m);
		}
	}
	public FormBrowser()
	{
		InitializeComponent();
		legacyBrowser = CreateLegacyBrowser();
		Controls.Add(legacyBrowser);
		legacyBrowser.Dock = DockStyle.Fill;
		legacyBrowser.ScrollBarsEnabled = false;
		legacyBrowser.Navigating += LegacyBrowser_Navigating;
		base.MinimizeBox = false;
		base.ShowIcon = true;
		base.ShowInTaskbar = true;
		base.FormBorderStyle = FormBorderStyle.Sizable;
		base.WindowState = FormWindowState.Normal;
		base.MinimumSize = new Size(240, 600);
		base.StartPosition = FormStartPosition.Manual;
		base.FormClosing += FormBrowser_FormClosing;
		base.Shown += FormBrowser_Shown;
		legacyBrowser.PreviewKeyDown += LegacyBrowser_PreviewKeyDown;
	}

	/// <summary>
	/// Gives the legacy control Ctrl+C copy and F5 refresh through document commands; failures are
	/// swallowed so a key press never throws.
	/// </summary>
	private void LegacyBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
	{
		if (legacyBrowser == null || legacyBrowser.Document == null)
		{
			return;
		}
		try
		{
			if (e.Control && e.KeyCode == Keys.C)
			{
				legacyBrowser.Document.ExecCommand("Copy", false, null);
			}
			else if (e.KeyCode == Keys.F5)
			{
				legacyBrowser.Document.ExecCommand("Refresh", false, null);
			}
		}
		catch
		{
		}
	}

	internal static bool IsWindows10OrLater()
	{
		try
		{
			return Environment.OSVersion.Version.Major >= 10;
		}
		catch
		{
		}
		return false;
	}

	private void FormBrowser_Shown(object sender, EventArgs e)
	{
		Text = "Workbook";
		// StartupArguments must be set before the form is shown. Fewer than six entries or
		// non-numeric values throw here.
		hostWindowHandle = (nint)Convert.ToInt64(StartupArguments[1]);
		int width = Convert.ToInt32(StartupArguments[2]);
		int height = Convert.ToInt32(StartupArguments[3]);
		notifyHostOnClose = Convert.ToBoolean(StartupArguments[4]);
		SendHandleToHost(base.Handle);
		PlaceWindow(width, height);
		webView = EmbedWebView2(legacyBrowser);
		if (webView != null)
		{
			webView.NavigationCompleted += WebView_NavigationCompleted;
			webView.NavigationStarting += WebView_NavigationStarting;
			// Initialization continues asynchronously; if it fails, DiscardWebView clears webView
			// so later navigation and script calls fall back to legacyBrowser.
			InitializeWebView2Async(webView, legacyBrowser, StartupArguments[5], DiscardWebView);
		}
		else
		{
			legacyBrowser.Navigate(StartupArguments[5]);
		}
	}

	/// <summary>
	/// Puts a new WebView2 in the browser's parent with the same docking and bounds, stacked above
	/// it. When the runtime is missing, CreateWebView2Control returns null and the following
	/// property access throws, so any failure ends with the legacy browser in front and null
	/// returned.
	/// </summary>
	internal static WebView2 EmbedWebView2(WebBrowser browser)
	{
		try
		{
			WebView2 newWebView = CreateWebView2Control();
			browser.Parent.Controls.Add(newWebView);
			newWebView.Dock = browser.Dock;
			newWebView.Bounds = browser.Bounds;
			newWebView.BringToFront();
			return newWebView;
		}
		catch
		{
			browser.BringToFront();
			return null;
		}
	}

	internal static WebView2 CreateWebView2Control()
	{
		if (!WebView2RuntimeCheck.IsRuntimeInstalled())
		{
			return null;
		}
		// Keeps WebView2 user data in a WebView2 folder under the application data directory.
		string path = Path.Combine(AppHelpers.GetAppDataDirectory(), "WebView2");
		WebView2 control = new WebView2();
		control.CreationProperties = new CoreWebView2CreationProperties();
		control.CreationProperties.UserDataFolder = path;
		control.AllowExternalDrop = false;
		return control;
	}

	/// <summary>
	/// Callers cannot await this async void method, so errors are handled inside it. On success the
	/// WebView2 navigates to url and the legacy browser is hidden. On any failure onFailure runs
	/// first, then the WebView2 is hidden and the legacy browser is shown and navigated to the same
	/// url.
	/// </summary>
	internal static async void InitializeWebView2Async(WebView2 webView2, WebBrowser browser, string url, Action onFailure)
	{
		try
		{
			await webView2.EnsureCoreWebView2Async(null);
			webView2.CoreWebView2.Navigate(url);
			webView2.BringToFront();
			webView2.Visible = true;
			if (!subscribedWebViews.ContainsKey(webView2))
			{
				subscribedWebViews.Add(webView2, 1);
				webView2.CoreWebView2.NewWindowRequested += OnNewWindowRequested;
			}
			if (browser != null)
			{
				browser.Visible = false;
			}
		}
		catch
		{
			onFailure?.Invoke();
			if (webView2 != null)
			{
				webView2.Visible = false;
			}
			if (browser != null)
			{
				browser.Visible = true;
				browser.Navigate(url);
			}
		}
	}

	/// <summary>
	/// Handles popup requests from page links. Empty URIs and those with a fixed prefix are dropped
	/// and keep default handling. An http or https URI is opened through
	/// AppHelpers.OpenFileInBackground and marked Handled, so WebView2 opens no window; for other
	/// URIs a page script result is tried instead.
	/// </summary>
	private static void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
	{
		try
		{
			string uri = e.Uri;
			if (string.IsNullOrEmpty(uri) || uri.StartsWith("https://secure.workbook-host.example/workbook/showImage.aspx?name=", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			string text = null;
			if (IsWebUrl(uri))
			{
				text = uri;
			}
			else if (sender is CoreWebView2 coreWebView)
			{
				object scriptResult = coreWebView.ExecuteScriptAsync("getUrl");
				if (scriptResult is string text2 && IsWebUrl(text2))
				{
					text = text2;
				}
			}
			if (!string.IsNullOrEmpty(text))
			{
				AppHelpers.OpenFileInBackground(text);
				e.Handled = true;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, "Invalid HTML link.");
		}
	}

	private static bool IsWebUrl(string value)
	{
		// True only for absolute http or https URIs; relative paths and file or javascript links
		// give false.
		return Uri.TryCreate(value, UriKind.Absolute, out Uri parsed)
			&& (parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps);
	}

	/// <summary>
	/// On Windows 10 or later the form is moved 7 pixels left and enlarged: 800 by 600 gives
	/// location (-7, 0) and size 814 by 607. Earlier versions get (0, 0) and the exact size.
	/// WindowState is set to Normal first so the bounds apply to a restored window.
	/// </summary>
	private void PlaceWindow(int width, int height)
	{
		bool flag = IsWindows10OrLater();
		int num = 7;
		base.WindowState = FormWindowState.Normal;
		if (flag)
		{
			base.Location = new Point(-num, 0);
		}
		else
		{
			base.Location = new Point(0, 0);
		}
		if (flag)
		{
			height += num;
			width += num * 2;
		}
		base.Size = new Size(width, height);
	}

	private void SendHandleToHost(nint windowHandle)
	{
		FormRunSWMM5.SendPayload(new FormRunSWMM5.ProgressPacket
		{
			Kind = 6,
			Handle = windowHandle
		}, hostWindowHandle);
	}

	private void NotifyHostClosed()
	{
		FormRunSWMM5.SendPayload(new FormRunSWMM5.ProgressPacket
		{
			Kind = 1
		}, hostWindowHandle);
	}

	/// <summary>
	/// After each WebView2 navigation the control takes focus, and the window title follows the
	/// page title, which is null if the core is not ready.
	/// </summary>
	private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
	{
		if (webView != null)
		{
			webView.Focus();
			Text = webView.CoreWebView2?.DocumentTitle;
		}
	}

	private void LegacyBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
	{
		legacyBrowser.Focus();
		if (legacyBrowser.Document != null)
		{
			legacyBrowser.Document.Focus();
		}
	}

	/// <summary>
	/// Before closing, asks the page to run rememberLastSection; if that call throws, the page is
	/// blanked instead. Both browsers and the form are then disposed and, when requested, the host
	/// is told of the close. Errors go to the console so closing still proceeds.
	/// </summary>
	private void FormBrowser_FormClosing(object sender, FormClosingEventArgs e)
	{
		try
		{
			if (webView != null)
			{
				try
				{
					webView.ExecuteScriptAsync("rememberLastSection()");
				}
				catch
				{
					webView.Source = new Uri("about:blank");
				}
			}
			else
			{
				try
				{
					legacyBrowser.Document.InvokeScript("rememberLastSection");
				}
				catch
				{
					legacyBrowser.Navigate("about:blank");
				}
			}
			webView?.Dispose();
			legacyBrowser.Dispose();
			Dispose();
			if (notifyHostOnClose)
			{
				NotifyHostClosed();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex);
		}
	}

	private void LegacyBrowser_DocumentTitleChanged(object sender, EventArgs e)
	{
		Text = legacyBrowser.DocumentTitle;
	}

	private void LegacyBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
	{
	}

	/// <summary>
	/// Intercepts navigations that carry a command number in the query. Command 5 cancels, closes
	/// and sends the URL to the host; 7 cancels and sends a Kind 4 request; 9 cancels and closes
	/// with host notification forced on. Other numbers, including -1 for none, let navigation
	/// proceed.
	/// </summary>
	private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
	{
		try
		{
			int num = ParseCommandFromUri(new Uri(e.Uri));
			switch (num)
			{
			case 5:
			{
				string uri = e.Uri;
				e.Cancel = true;
				Close();
				SendUrlToHost(uri);
				break;
			}
			case 7:
				e.Cancel = true;
				SendRequestToHost();
				break;
			case 9:
				e.Cancel = true;
				notifyHostOnClose = true;
				Close();
				break;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	private void SendUrlToHost(string url)
	{
		// The URL is sent as ASCII bytes in unmanaged memory wrapped by FormRunSWMM5.WrapInHeader;
		// the byte buffer is freed after the send returns.
		byte[] bytes = System.Text.Encoding.ASCII.GetBytes(url);
		nint intPtr = Marshal.AllocHGlobal(bytes.Length);
		Marshal.Copy(bytes, 0, intPtr, bytes.Length);
		nint intPtr2 = FormRunSWMM5.WrapInHeader(intPtr, bytes.Length);
		FormRunSWMM5.SendRawMessage(hostWindowHandle, intPtr2);
		Marshal.FreeHGlobal(intPtr);
	}

	private void SendRequestToHost()
	{
		FormRunSWMM5.SendPayload(new FormRunSWMM5.ProgressPacket
		{
			Kind = 4
		}, hostWindowHandle);
	}

	/// <summary>
	/// Builds the fallback browser with no context menu, no drop and no script error dialogs, wired
	/// to the title and focus handlers.
	/// </summary>
	internal WebBrowser CreateLegacyBrowser()
	{
		WebBrowser webBrowser = new WebBrowser();
		webBrowser.IsWebBrowserContextMenuEnabled = false;
		webBrowser.AllowWebBrowserDrop = false;
		webBrowser.DocumentTitleChanged += LegacyBrowser_DocumentTitleChanged;
		webBrowser.Navigated += LegacyBrowser_Navigated;
		webBrowser.ScriptErrorsSuppressed = true;
		return webBrowser;
	}

	/// <summary>
	/// Returns the integer value of the pcswmmcode query parameter, so ?a=1&amp;pcswmmcode=9 gives
	/// 9. When the key is absent, or the value is non-numeric and the exception is logged, it
	/// returns -1.
	/// </summary>
	internal static int ParseCommandFromUri(Uri uri)
	{
		int result = -1;
		try
		{
			string text = uri.GetComponents(UriComponents.Query, UriFormat.SafeUnescaped);
			string name = "pcswmmcode";
			NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(text);
			if (nameValueCollection[name] != null)
			{
				result = Convert.ToInt32(nameValueCollection[name]);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return result;
	}

	/// <summary>
	/// Calls the page's Nav function with 0 for the first kind and 1 for the second, as script text
	/// in WebView2 or through InvokeScript in the legacy browser; errors go to the console.
	/// </summary>
	private void NavigateWorkbook(bool first)
	{
		try
		{
			if (first)
			{
				if (webView != null)
				{
					webView.ExecuteScriptAsync("Nav(0)");
				}
				else
				{
					legacyBrowser.Document.InvokeScript("Nav", new object[1] { 0 });
				}
			}
			else if (webView != null)
			{
				webView.ExecuteScriptAsync("Nav(1)");
			}
			else
			{
				legacyBrowser.Document.InvokeScript("Nav", new object[1] { 1 });
			}
		}
		catch (Exception e)
		{
			Console.Write(e.ToString());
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

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBrowser));
		this.SuspendLayout();
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(484, 489);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.Name = "FormBrowser";
		this.Text = "FormBrowser";
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Failure callback for InitializeWebView2Async, which makes the rest of the form use
	/// legacyBrowser.
	/// </summary>
	private void DiscardWebView()
	{
		webView = null;
	}
}
