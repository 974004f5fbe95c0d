// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Docking and its sub-namespaces. The program
// only names them in using lines (its docking is its own), so they hold internal placeholders.
namespace Nevron.UI.WinForm.Docking { internal class NamespacePlaceholder { } }

namespace Nevron.UI.WinForm.Docking.Themes { internal class NamespacePlaceholder { } }

namespace Nevron.UI.WinForm.Docking.TabStrip { internal class NamespacePlaceholder { } }
