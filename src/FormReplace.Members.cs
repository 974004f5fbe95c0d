/// <summary>
/// Other names under which the replace form's layer and controls are reached.
/// </summary>
public partial class FormReplace
{
	private TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector_0
	{
		get { return this.layer; }
		set { this.layer = value; }
	}

	private StyledToolbar gclass113_0
	{
		get { return this.mainToolbar; }
		set { this.mainToolbar = value; }
	}

	private StyledToolbar gclass113_1
	{
		get { return this.editorToolbar; }
		set { this.editorToolbar = value; }
	}

	private Control4 control4_0
	{
		get { return this.tabControl; }
		set { this.tabControl = value; }
	}

	private SeparatorLine gcontrol12_0
	{
		get { return this.separatorLine; }
		set { this.separatorLine = value; }
	}
}
