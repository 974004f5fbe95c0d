// Stand-in for the Microsoft.Web.WebView2.Core library (the browser runtime is Windows-only and not
// served here): keeps the address it is sent to and raises the navigation events, but loads and
// shows nothing. The runtime reports no installed version, so the program takes its own
// no-runtime path. Only what the program calls.
using System;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
	public class CoreWebView2Environment
	{
		private CoreWebView2Environment()
		{
		}

		/// <summary>No browser runtime is installed with the stand-in: returns null.</summary>
		public static string GetAvailableBrowserVersionString()
		{
			return null;
		}
	}

	public class CoreWebView2CreationProperties
	{
		public string UserDataFolder { get; set; }
	}

	public class CoreWebView2
	{
		internal CoreWebView2()
		{
		}

		public string Source { get; private set; } = "about:blank";

		public string DocumentTitle { get; private set; } = string.Empty;

		public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

		public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

		public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

		/// <summary>
		/// Raises NavigationStarting; unless a handler cancels, keeps the address (and its name as
		/// the title) and raises NavigationCompleted.
		/// </summary>
		public void Navigate(string uri)
		{
			CoreWebView2NavigationStartingEventArgs starting = new CoreWebView2NavigationStartingEventArgs(uri);
			NavigationStarting?.Invoke(this, starting);
			if (starting.Cancel)
			{
				return;
			}
			Source = uri;
			DocumentTitle = uri;
			NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true));
		}

		/// <summary>No script engine: the result is the JSON null.</summary>
		public Task<string> ExecuteScriptAsync(string javaScript)
		{
			return Task.FromResult("null");
		}
	}

	public class CoreWebView2NavigationStartingEventArgs : EventArgs
	{
		public CoreWebView2NavigationStartingEventArgs(string uri)
		{
			Uri = uri;
		}

		public string Uri { get; }

		public bool Cancel { get; set; }
	}

	public class CoreWebView2NavigationCompletedEventArgs : EventArgs
	{
		public CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
		{
			IsSuccess = isSuccess;
		}

		public bool IsSuccess { get; }
	}

	public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
	{
		public CoreWebView2NewWindowRequestedEventArgs(string uri)
		{
			Uri = uri;
		}

		public string Uri { get; }

		public bool Handled { get; set; }
	}
}
