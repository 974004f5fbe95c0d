using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using Nevron.GraphicsCore;
using Nevron.System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Properties;
using PCSWMM.Timeseries;
using PCSWMM.Utility;
using TatukGIS.NDK;
using Enums = PCSWMM.Enums;
using Path = System.IO.Path;
using Utility = PCSWMM.Utility;

/// <summary>
/// Other names under which the chart's parts are reached.
/// </summary>
public partial class GigaChart
{
	internal bool bool_14 { get { return SuppressRefresh; } set { SuppressRefresh = value; } }
	internal Control4 control4_0 { get { return functionTabs; } set { functionTabs = value; } }
	internal StyledToolbar gclass113_1 { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar gclass113_2 { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal ComboBoxWithDefaultText gclass199_0 { get { return unitsCombo; } set { unitsCombo = value; } }
	internal DraggableTab gclass280_0 { get { return tab; } set { tab = value; } }
	internal CollapsiblePanel gclass49_0 { get { return listPanel; } set { listPanel = value; } }
	internal TimeRange gclass65_0 { get { return timeRange; } set { timeRange = value; } }
	internal GraphStyleSet gclass69_0 { get { return graphStyles; } set { graphStyles = value; } }
	internal TimedContextMenu gclass84_0 { get { return contextMenu; } set { contextMenu = value; } }
	internal ProfileSelector gcontrol7_0 { get { return favoriteSelector; } set { favoriteSelector = value; } }
	internal System.Collections.Generic.List<TimeSeriesType> list_0 { get { return timeSeriesTypes; } set { timeSeriesTypes = value; } }
	internal System.Collections.Generic.List<FunctionType> list_2 { get { return functionTypes; } set { functionTypes = value; } }

	internal Control4 tabControl { get { return functionTabs; } set { functionTabs = value; } }
	internal Control4 fnTabs { get { return functionTabs; } set { functionTabs = value; } }
	internal TimedContextMenu treeContextMenu { get { return contextMenu; } set { contextMenu = value; } }
	internal TimedContextMenu copyMenu { get { return contextMenu; } set { contextMenu = value; } }
	internal ProjectTreeView class194_0 { get { return fileTree; } set { fileTree = value; } }
	internal ProjectTreeView SeriesTree { get { return fileTree; } set { fileTree = value; } }
	internal ProjectTreeView FileTree { get { return fileTree; } set { fileTree = value; } }
	internal ComboBoxWithDefaultText eventGroupComboBox { get { return unitsCombo; } set { unitsCombo = value; } }
	internal StyledToolbar mainCommandBar { get { return toolbarMain; } set { toolbarMain = value; } }
	internal StyledToolbar optionsToolbar { get { return toolbarMain; } set { toolbarMain = value; } }
	internal StyledToolbar toolsCommandBar { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar largeToolbar { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar zoomCommandBar { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal StyledToolbar smallToolbar { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal StyledToolbar toolbarLeft { get { return toolbarFunctions; } set { toolbarFunctions = value; } }
	internal StyledToolbar toolbarRight { get { return toolbarHeader; } set { toolbarHeader = value; } }
	internal GraphStyleSet graphStyleSet { get { return graphStyles; } set { graphStyles = value; } }
	internal GraphStyleSet graphSettings { get { return graphStyles; } set { graphStyles = value; } }
	internal System.Collections.Generic.List<FunctionType> Functions { get { return functionTypes; } set { functionTypes = value; } }
	internal TimeRange selectedRange { get { return timeRange; } set { timeRange = value; } }
	internal TimeRange SelectedRange { get { return timeRange; } set { timeRange = value; } }
	internal ProfileSelector searchControl { get { return favoriteSelector; } set { favoriteSelector = value; } }
	internal ProfileSelector profileSelector { get { return favoriteSelector; } set { favoriteSelector = value; } }
	private ChartStatus chartStatus { get { return status; } set { status = value; } }
	private ChartStatus enum3_0 { get { return status; } set { status = value; } }

	private void class194_0_MouseUp(object sender, MouseEventArgs e) { fileTree_MouseUp(sender, e); }
	private void class194_0_KeyUp(object sender, KeyEventArgs e) { fileTree_KeyUp(sender, e); }
	private void class194_0_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) { fileTree_NodeMouseClick(sender, e); }
	private void timer_0_Tick(object sender, EventArgs e) { refreshTimer_Tick(sender, e); }
	private void timer_1_Tick(object sender, EventArgs e) { delayTimer_Tick(sender, e); }
	private void pesgo_0_MouseDown(object sender, MouseEventArgs e) { SecondaryChart_MouseDown(sender, e); }
	private void pesgo_0_MouseUp(object sender, MouseEventArgs e) { SecondaryChart_MouseUp(sender, e); }
	private void gclass199_0_SelectedIndexChanged(object sender, EventArgs e) { eventGroupComboBox_SelectedIndexChanged(sender, e); }
	private void ncommand_6_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { CommandPrint_Popup(sender, e); }
	private void ncommand_41_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { CommandCalibrate_Click(sender, e); }
	private void ncommand_42_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { CommandAnalyze_Click(sender, e); }
	private void ncommand_43_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { CommandCompare_Click(sender, e); }
	private void ncommand_72_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { CommandFavoriteHelp_Click(sender, e); }

	private void CommandAddFunction_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_18_Click(sender, e); }
	private void CommandClose_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_3_Click(sender, e); }
	private void CommandFilter_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_30_Click(sender, e); }
	private void CommandGroup_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_32_Click(sender, e); }
	private void CommandHelp_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_16_Click(sender, e); }
	private void CommandLock_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_34_Click(sender, e); }
	private void CommandMoveDown_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_21_Click(sender, e); }
	private void CommandOpen_Popup(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_0_Popup(sender, e); }
	private void CommandOptions_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_15_Click(sender, e); }
	private void CommandPlay_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_36_Click(sender, e); }
	private void CommandRemoveFunction_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_19_Click(sender, e); }
	private void CommandShowAll_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_22_Click(sender, e); }
	private void CommandSort_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_31_Click(sender, e); }
	private void CommandUngroup_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_33_Click(sender, e); }
	private void PropertiesCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e) { ncommand_14_Click(sender, e); }
}
