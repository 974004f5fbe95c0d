// Stand-in for the Microsoft.Web.WebView2.WinForms control: a plain control over the stand-in
// CoreWebView2, which keeps the address and raises the navigation events. Only what the program calls.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
	public class WebView2 : Control
	{
		private Uri source;

		[Browsable(false)]
		public CoreWebView2 CoreWebView2 { get; private set; }

		[Browsable(false)]
		public CoreWebView2CreationProperties CreationProperties { get; set; }

		public bool AllowExternalDrop { get; set; } = true;

		public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

		public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

		/// <summary>Setting the address creates the core when needed and navigates to it.</summary>
		public Uri Source
		{
			get
			{
				if (CoreWebView2 != null && Uri.TryCreate(CoreWebView2.Source, UriKind.Absolute, out Uri current))
				{
					return current;
				}
				return source;
			}
			set
			{
				source = value;
				EnsureCore();
				CoreWebView2.Navigate(value.ToString());
			}
		}

		public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
		{
			EnsureCore();
			return Task.CompletedTask;
		}

		public Task<string> ExecuteScriptAsync(string script)
		{
			if (CoreWebView2 == null)
			{
				throw new InvalidOperationException("The CoreWebView2 is not initialized.");
			}
			return CoreWebView2.ExecuteScriptAsync(script);
		}

		private void EnsureCore()
		{
			if (CoreWebView2 != null)
			{
				return;
			}
			CoreWebView2 = new CoreWebView2();
			CoreWebView2.NavigationStarting += (sender, e) => NavigationStarting?.Invoke(this, e);
			CoreWebView2.NavigationCompleted += (sender, e) => NavigationCompleted?.Invoke(this, e);
		}
	}
}
