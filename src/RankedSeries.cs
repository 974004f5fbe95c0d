/*
 * Wraps a calibration run as a chart series. It copies the run's location style into its own style
 * members and adds visibility, a caption and a per-render rank. SaveStyle writes point type, color
 * and line type back to the source style before the base save.
 */
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using System.Drawing;

internal class RankedSeries : LocationStyle
{
	private string caption;

	private bool visible;

	private CalibrationRun run;

	private float rank;

	private LocationStyle sourceStyle;

	internal string Caption
	{
		get
		{
			return caption;
		}
		private set
		{
			caption = value;
		}
	}

	internal bool Visible
	{
		get
		{
			return visible;
		}
		set
		{
			visible = value;
		}
	}

	internal CalibrationRun Attr
	{
		get
		{
			return run;
		}
		private set
		{
			run = value;
		}
	}

	internal float Rank
	{
		get
		{
			return rank;
		}
		set
		{
			rank = value;
		}
	}

	internal RankedSeries(LocationStyle style, CalibrationRun calibrationRun)
	{
		sourceStyle = style;
		base.Key = style.Key;
		PointType = style.PointType;
		Color = style.Color;
		LineType = style.LineType;
		Attr = calibrationRun;
		Visible = true;
		// Stays null when there is no run; ToString returns it, so the grid shows this caption.
		Caption = calibrationRun?.NodeText;
	}

	public override string ToString()
	{
		return Caption;
	}

	internal override void SaveStyle()
	{
		sourceStyle.PointType = PointType;
		sourceStyle.Color = Color;
		sourceStyle.LineType = LineType;
		base.SaveStyle();
	}
}
