// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Docking (docking manager and panels) and its
// sub-namespaces. Only what the program calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Nevron.UI.WinForm.Docking
{
	public class NDockingManager : Component { }
}
