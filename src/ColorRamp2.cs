using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// A colour ramp: a named list of colour stops at positions from 0 to 100 percent, read from and
/// written to the SVG linear gradients of the colour ramp gallery. Colours between stops are
/// interpolated linearly.
/// </summary>
public class ColorRamp2
{
	/// <summary>The id of the ramp's linear gradient.</summary>
	public string gradientId;

	public List<ColorStop> stops = new List<ColorStop>();

	public List<ColorStop> Stops
	{
		get
		{
			return this.stops;
		}
	}

	/// <summary>The elevation ramp used for new rasters: green lowlands through yellow and brown to white peaks.</summary>
	public static ColorRamp2 CreateDefault()
	{
		ColorRamp2 ramp = new ColorRamp2();
		ramp.gradientId = "Elevation";
		ramp.stops.Add(new ColorStop(Color.FromArgb(0, 128, 64), 0f));
		ramp.stops.Add(new ColorStop(Color.FromArgb(128, 192, 64), 25f));
		ramp.stops.Add(new ColorStop(Color.FromArgb(255, 255, 128), 50f));
		ramp.stops.Add(new ColorStop(Color.FromArgb(160, 96, 32), 75f));
		ramp.stops.Add(new ColorStop(Color.FromArgb(255, 255, 255), 100f));
		return ramp;
	}

	/// <summary>The default elevation ramp (see CreateDefault).</summary>
	public static ColorRamp2 GetDefault()
	{
		return CreateDefault();
	}

	/// <summary>The default elevation ramp (see CreateDefault).</summary>
	public static ColorRamp2 CreateElevationRamp()
	{
		return CreateDefault();
	}

	/// <summary>The ramp of rasters written by the scripts: the default elevation ramp.</summary>
	public static ColorRamp2 GetOutputUnits()
	{
		return CreateDefault();
	}

	/// <summary>Replaces the stops by the colours, spread evenly from 0 to 100 percent.</summary>
	public void SetColors(Color[] colors)
	{
		this.stops.Clear();
		for (int i = 0; i < colors.Length; i++)
		{
			float position = colors.Length == 1 ? 0f : 100f * i / (colors.Length - 1);
			this.stops.Add(new ColorStop(colors[i], position));
		}
	}

	/// <summary>Count colours sampled evenly along the ramp, first and last at its ends.</summary>
	public Color[] GetColors(int count)
	{
		Color[] colors = new Color[Math.Max(count, 0)];
		for (int i = 0; i < colors.Length; i++)
		{
			float position = colors.Length == 1 ? 0f : 100f * i / (colors.Length - 1);
			colors[i] = this.GetColorAt(position);
		}
		return colors;
	}

	/// <summary>Count colours sampled evenly along the ramp (see GetColors).</summary>
	public Color[] SampleColors(int count)
	{
		return this.GetColors(count);
	}

	private Color GetColorAt(float position)
	{
		if (this.stops.Count == 0)
		{
			return Color.Black;
		}
		List<ColorStop> stops = new List<ColorStop>(this.stops);
		stops.Sort((a, b) => a.position.CompareTo(b.position));
		if (position <= stops[0].position)
		{
			return stops[0].color;
		}
		for (int i = 1; i < stops.Count; i++)
		{
			if (position <= stops[i].position)
			{
				ColorStop low = stops[i - 1];
				ColorStop high = stops[i];
				float span = high.position - low.position;
				float t = span <= 0f ? 1f : (position - low.position) / span;
				return Color.FromArgb(
					Blend(low.color.A, high.color.A, t),
					Blend(low.color.R, high.color.R, t),
					Blend(low.color.G, high.color.G, t),
					Blend(low.color.B, high.color.B, t));
			}
		}
		return stops[stops.Count - 1].color;
	}

	private static int Blend(int from, int to, float t)
	{
		return (int)Math.Round(from + (to - from) * t);
	}
}
