/*
 * Holds an angle as whole degrees, whole minutes, fractional seconds and a hemisphere marker, and
 * converts between that form and signed decimal degrees. FromDecimalDegrees records the sign only
 * in Hemisphere and stores magnitudes, and ToDecimalDegrees restores the sign from it.
 */
using System;
using System.Text;

public struct Angle
{
	public int Degrees;

	public int Minutes;

	public double Seconds;

	public PageOrientation Hemisphere;

	public bool IsSet;

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder(this.Degrees.ToString());
		stringBuilder.Append('°');
		object minutes = this.Minutes;
		double seconds = this.Seconds;
		stringBuilder.AppendFormat(" {0}' {1}\" {2}", minutes, seconds.ToString("#0.0000"), this.Hemisphere);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Value1 and Value3 are the hemispheres that make the result negative.
	/// </summary>
	public double ToDecimalDegrees()
	{
		double num = (double)this.Degrees;
		num = num + (double)this.Minutes / 60;
		num = num + this.Seconds / 60 / 60;
		if (this.Hemisphere == PageOrientation.Value1 || this.Hemisphere == PageOrientation.Value3)
		{
			num = num * -1;
		}
		return num;
	}

	/// <summary>
	/// Example: -12.5 as a latitude gives Value1, 12 degrees, 30 minutes, 0 seconds, and
	/// ToDecimalDegrees turns that back into -12.5.
	/// </summary>
	public static Angle FromDecimalDegrees(double value, bool isLatitude)
	{
		Angle angle = new Angle();
		if (!isLatitude)
		{
			angle.Hemisphere = (value < 0 ? PageOrientation.Value3 : PageOrientation.Value2);
		}
		else
		{
			angle.Hemisphere = (value < 0 ? PageOrientation.Value1 : PageOrientation.Value0);
		}
		value = Math.Abs(value);
		angle.Degrees = (int)value;
		value = value - (double)angle.Degrees;
		value = value * 60;
		angle.Minutes = (int)value;
		value = value - (double)angle.Minutes;
		value = value * 60;
		// Seconds keeps whatever fraction remains, unrounded.
		angle.Seconds = value;
		return angle;
	}
}
