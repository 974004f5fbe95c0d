/*
 * Rounds doubles with a rule that depends on their size, and converts between System.Drawing types
 * and TatukGIS colors. Both color conversions copy the four channels directly in A, R, G, B order.
 * IsMapBackgroundColor converts a color the same way and compares it with the color returned by
 * MapControl.smethod_22.
 */
using System;
using System.Drawing;
using TatukGIS.NDK;

public static class ConversionExtensions
{
	/// <summary>
	/// Values whose magnitude is below 0.0001 ignore decimals and keep about three
	/// significant digits by scaling to the value's magnitude.
	/// </summary>
	public static double RoundPrecise(this double value, int decimals)
	{
		// Below 0.0001 the decimals argument is ignored. The scale is chosen by the decade the
		// value falls in, three places past its first digit. For example, 3.14159e-6 uses 1e9:
		// 3141.59 rounds to 3142, which gives 3.142e-6. Zero takes the first branch and stays
		// zero.
		bool flag = Math.Abs(value) < 0.0001;
		double result;
		if (flag)
		{
			double num = 1000.0;
			bool flag2 = Math.Abs(value) < 1E-08;
			double num2;
			if (flag2)
			{
				double num3 = 1000000000.0 * num;
				num2 = value * num3;
				num2 = Math.Round(num2);
				num2 /= num3;
			}
			else
			{
				bool flag3 = Math.Abs(value) < 1E-07;
				if (flag3)
				{
					double num3 = 100000000.0 * num;
					num2 = value * num3;
					num2 = Math.Round(num2);
					num2 /= num3;
				}
				else
				{
					bool flag4 = Math.Abs(value) < 1E-06;
					if (flag4)
					{
						double num3 = 10000000.0 * num;
						num2 = value * num3;
						num2 = Math.Round(num2);
						num2 /= num3;
					}
					else
					{
						bool flag5 = Math.Abs(value) < 1E-05;
						if (flag5)
						{
							double num3 = 1000000.0 * num;
							num2 = value * num3;
							num2 = Math.Round(num2);
							num2 /= num3;
						}
						else
						{
							double num3 = 100000.0 * num;
							num2 = value * num3;
							num2 = Math.Round(num2);
							num2 /= num3;
						}
					}
				}
			}
			result = num2;
		}
		else
		{
			// Math.Round sends midpoints to the even digit by default, both here and in the
			// small-value branches above.
			result = Math.Round(value, decimals);
		}
		return result;
	}

	public static Rectangle ToRectangle(this RectangleF rect)
	{
		// Each cast truncates toward zero, so an X of -2.7 becomes -2 and a Width of 10.9 becomes
		// 10. The result can be smaller than the source rectangle.
		return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
	}

	internal static Color ToDrawingColor(this TGIS_Color color)
	{
		return Color.FromArgb((int)color.A, (int)color.R, (int)color.G, (int)color.B);
	}

	internal static bool IsMapBackgroundColor(this TGIS_Color color)
	{
		Color color1 = Color.FromArgb((int)color.A, (int)color.R, (int)color.G, (int)color.B);
		Color color2 = MapControl.smethod_22();
		return AppHelpers.SameArgbColor(color1, color2);
	}

	internal static TGIS_Color ToTatukColor(this Color color)
	{
		return TGIS_Color.FromARGB(color.A, color.R, color.G, color.B);
	}
}
