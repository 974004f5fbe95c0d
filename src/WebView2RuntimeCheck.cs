/*
 * Reports whether a WebView2 runtime is available, querying once and caching the version in a
 * lazily created single instance.
 */
using System;

public sealed class WebView2RuntimeCheck
{
	private static WebView2RuntimeCheck instance;

	private readonly string browserVersion;

	private string GetBrowserVersion()
	{
		return browserVersion;
	}

	private WebView2RuntimeCheck()
	{
		string version = ReadBrowserVersion();
		browserVersion = version;
	}

	/// <summary>
	/// Null when the lookup throws, which IsRuntimeInstalled treats like an empty version: not
	/// installed.
	/// </summary>
	private string ReadBrowserVersion()
	{
		try
		{
			return Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static bool IsRuntimeInstalled()
	{
		if (instance == null)
		{
			instance = new WebView2RuntimeCheck();
		}
		return !string.IsNullOrEmpty(instance.GetBrowserVersion());
	}
}
