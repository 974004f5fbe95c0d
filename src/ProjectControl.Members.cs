using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the project panel's parts are reached.
/// </summary>
public partial class ProjectControl
{
	private StyledToolbar gclass113_0 => this.commandBar;

	private TGIS_LayerVector tgis_LayerVector_0
	{
		get { return this.markerLayer; }
		set { this.markerLayer = value; }
	}

	private ComboBoxWithDefaultText gclass199_0
	{
		get { return this.stationComboBox; }
		set { this.stationComboBox = value; }
	}

	private TimedContextMenu gclass84_0
	{
		get { return this.contextMenu; }
		set { this.contextMenu = value; }
	}

	internal NGalleryPanel ngalleryPanel_0 => this.GalleryPanel;

	internal ToolbarDecorator headerPanel => this.commandHost;

	internal bool bool_1
	{
		get { return this.IsReady; }
		set { this.IsReady = value; }
	}
}
