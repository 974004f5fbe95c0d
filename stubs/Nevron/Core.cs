// Stand-in for the Nevron UI library: the root namespace (licence classes, helpers) and the
// namespaces the program only names in a using line. Only what the program calls.
using System;

namespace Nevron
{
	/// <summary>The library's licence: keeps the key the program hands it.</summary>
	public class NLicense
	{
		public NLicense(string key) { Key = key; }

		public string Key { get; }
	}

	/// <summary>The library's licence manager: keeps the licence it is given and checks nothing.</summary>
	public class NLicenseManager
	{
		public static NLicenseManager Instance { get; } = new NLicenseManager();

		public NLicense License { get; private set; }

		public bool LockLicense { get; set; }

		public void SetLicense(NLicense license) { License = license; }
	}

	public static class NMath
	{
		public static int Round(double value) => (int)Math.Round(value);
	}
}

namespace Nevron.Collections
{
	using global::System.Collections.Generic;

	/// <summary>Values kept by integer key.</summary>
	public class NSequentialPropertyStorage
	{
		private readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public object GetValue(int key, out bool found)
		{
			found = values.TryGetValue(key, out object value);
			return value;
		}

		public object GetValue(int key) => GetValue(key, out bool found);

		public void SetValue(int key, object value) => values[key] = value;
	}
}
namespace Nevron.Drawing { public struct NColor { } }
namespace Nevron.Chart { internal class NamespacePlaceholder { } }
namespace Nevron.ChartWinForm { internal class NamespacePlaceholder { } }
namespace Nevron.ChartWinForm.DataBinding { internal class NamespacePlaceholder { } }
namespace Nevron.ChartDataProvider { internal class NamespacePlaceholder { } }
namespace Nevron.Data { internal class NamespacePlaceholder { } }
namespace Nevron.Data.XmlSchema { internal class NamespacePlaceholder { } }
namespace Nevron.Diagram { internal class NamespacePlaceholder { } }
namespace Nevron.Diagram.WinForm { internal class NamespacePlaceholder { } }
namespace Nevron.Graphics { internal class NamespacePlaceholder { } }
namespace Nevron.IO { internal class NamespacePlaceholder { } }
namespace Nevron.PropertyGrid { internal class NamespacePlaceholder { } }
namespace Nevron.Reflection
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class NObfuscatorVisibleAttribute : Attribute
	{
		public NObfuscatorVisibleAttribute(bool visible) { Visible = visible; }

		public bool Visible { get; }
	}

}

namespace NQT11 { internal class NamespacePlaceholder { } }
namespace Nevron.Schematics { internal class NamespacePlaceholder { } }
namespace Nevron.System { internal class NamespacePlaceholder { } }
namespace Nevron.System.Windows.Forms { internal class NamespacePlaceholder { } }
namespace Nevron.Presentation { internal class NamespacePlaceholder { } }
namespace Nevron.Presentation.DocumentModel { internal class NamespacePlaceholder { } }
namespace Nevron.Presentation.MessageBoxes { internal class NamespacePlaceholder { } }
namespace Nevron.UI.Resources { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Application { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Commands { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Dialog { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Dialogs { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Editors { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.FloatingBehaviors { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Skins { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Autocomplete { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Effects { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Sound { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Toast { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.PropertyGrid { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Ribbons { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Menu { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Menu.Theme { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Shortcuts { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.TaskDialog { internal class NamespacePlaceholder { } }
namespace Nevron.UI.WinForm.Controls.Primitives { internal class NamespacePlaceholder { } }
