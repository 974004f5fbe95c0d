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
}
