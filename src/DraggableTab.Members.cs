/// <summary>
/// Other names under which callers reach the tab's strips and host.
/// </summary>
public partial class DraggableTab
{
	internal TabStrip gcontrol11_0
	{
		get { return strip; }
		set { strip = value; }
	}

	internal TabStrip tabStrip => strip;

	internal TabStrip TabStrip => strip;

	internal TabStrip Toolbar => strip;

	internal TabStrip gcontrol11_1
	{
		get { return hoverStrip; }
		set { hoverStrip = value; }
	}

	internal TabStrip gcontrol11_2
	{
		get { return originStrip; }
		set { originStrip = value; }
	}

	internal IPanelHost HostPanel => host;
}
