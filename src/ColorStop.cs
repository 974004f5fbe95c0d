using System.Drawing;

/// <summary>One stop of a colour ramp: a colour at a position from 0 to 100 percent.</summary>
public class ColorStop
{
	public Color color_0;

	public float float_0;

	public ColorStop(Color color, float position)
	{
		this.color_0 = color;
		this.float_0 = position;
	}

	public Color StopColor
	{
		get
		{
			return this.color_0;
		}
	}
}
