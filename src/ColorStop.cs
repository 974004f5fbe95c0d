using System.Drawing;

/// <summary>One stop of a colour ramp: a colour at a position from 0 to 100 percent.</summary>
public class ColorStop
{
	public Color color;

	public float position;

	public ColorStop(Color color, float position)
	{
		this.color = color;
		this.position = position;
	}

	public Color StopColor
	{
		get
		{
			return this.color;
		}
	}
}
