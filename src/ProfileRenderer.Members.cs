/*
 * Gives other names to members of the profile renderer. Every property here reads and writes
 * straight through to another member, and each method only forwards a call, so no state lives
 * here. Several names share one target, so setting any of them changes what the others return.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Profile;
using PCSWMM.Properties;
using PCSWMM.User_Controls;
using TatukGIS.NDK;
using TatukGIS.RTL;

/// <summary>
/// Other names under which the profile renderer's parts are reached.
/// </summary>
public partial class ProfileRenderer
{
	internal ProfileSection[] gclass91_0 { get { return Sections; } set { Sections = value; } }
	/// <summary>
	/// gclass96_0, Overview, Overlay and LinkedProfile all read and set PreviewRenderer, so
	/// assigning one replaces the value behind the others.
	/// </summary>
	internal ProfileRenderer gclass96_0 { get { return PreviewRenderer; } set { PreviewRenderer = value; } }
	/// <summary>
	/// gclass96_1 and ZoomSource both reach ParentRenderer.
	/// </summary>
	internal ProfileRenderer gclass96_1 { get { return ParentRenderer; } set { ParentRenderer = value; } }
	internal List<ConduitLink> list_0 { get { return Conduits; } set { Conduits = value; } }
	internal List<NodeElevationData> list_1 { get { return Nodes; } set { Nodes = value; } }
	internal ProfileProperties profileProperties_2 { get { return ActiveProfile; } set { ActiveProfile = value; } }

	/// <summary>
	/// Points and gclass91_0 both reach Sections.
	/// </summary>
	internal ProfileSection[] Points { get { return Sections; } set { Sections = value; } }
	internal ProfileRenderer Overview { get { return PreviewRenderer; } set { PreviewRenderer = value; } }
	internal ProfileRenderer Overlay { get { return PreviewRenderer; } set { PreviewRenderer = value; } }
	internal ProfileRenderer LinkedProfile { get { return PreviewRenderer; } set { PreviewRenderer = value; } }
	internal ProfileRenderer ZoomSource { get { return ParentRenderer; } set { ParentRenderer = value; } }
	internal LayerKind genum18_0 { get { return legendCorner; } set { legendCorner = value; } }
	internal ProfileProperties method_8() { return GetProfile(); }
	internal void method_10() { RefreshChart(); }
	// The name the profile was loaded under, which a saved profile favourite carries too.
	internal string method_11() { return ExportName; }
	/// <summary>
	/// Forwards to GetProfile, exactly as method_8 does.
	/// </summary>
	internal ProfileProperties GetLabelStyles() { return GetProfile(); }
}
