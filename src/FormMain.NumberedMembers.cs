using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// The numbered names under which callers reach members of the main window, each forwarding to
/// the member that FormMain declares under its readable name.
/// </summary>
public partial class FormMain
{
	// Sent to a grid requester in the handshake after its request is accepted.
	internal string string_56 => fileVersion;
}
