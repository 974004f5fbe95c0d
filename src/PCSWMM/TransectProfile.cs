/*
 * Holds a cross-section as parallel station and elevation lists and derives sorted
 * offset-to-elevation profiles that can be compared at shared offsets. It loads from a
 * ChannelSection or a TTransect, finds the left and right bank indices by exact match of the given
 * bank stations, and computes the bed width and midpoint between them. BuildScaledProfile maps the
 * stretch between the banks onto 0..targetWidth, while BuildLeftProfile and BuildRightProfile
 * measure each overbank as distance outward from its bank. Each Interpolate method inserts extra
 * offsets into the matching profile, so its Build call must run first; failures show a dialog and
 * return false.
 */
using System;

namespace PCSWMM
{
public class TransectProfile
{
	private const int RoundingDigits = 6;
	internal string TransectName;
	internal System.Collections.Generic.List<double> Stations;
	internal System.Collections.Generic.List<double> Elevations;
	/// <summary>
	/// Index into Stations of the left bank, or 0 when no left bank station is given.
	/// </summary>
	internal int LeftBankIndex;
	/// <summary>
	/// Index of the right bank, or the last station when none is given.
	/// </summary>
	internal int RightBankIndex;
	internal float LeftRoughness;
	internal float RightRoughness;
	/// <summary>
	/// True only when a nonzero left bank station was given and found in Stations.
	/// </summary>
	internal bool HasLeftBank;
	internal bool HasRightBank;
	internal double LeftWidth;
	internal double RightWidth;
	internal double BedWidth;
	internal double BedMidpoint;
	/// <summary>
	/// Maps the rescaled offset from the left bank to elevation. The SortedList keeps keys
	/// ascending, and the interpolation search depends on that order.
	/// </summary>
	internal System.Collections.Generic.SortedList<double, double> ScaledElevations;
	/// <summary>
	/// Maps distance to the left of the left bank to elevation; the bank itself is key 0.
	/// </summary>
	internal System.Collections.Generic.SortedList<double, double> LeftProfile;
	/// <summary>
	/// Maps distance to the right of the right bank to elevation; the bank itself is key 0.
	/// </summary>
	internal System.Collections.Generic.SortedList<double, double> RightProfile;

	/// <summary>
	/// All lists start empty. The Load methods append to them, so loading the same instance twice
	/// would duplicate every point.
	/// </summary>
	public TransectProfile(string name)
	{
		this.TransectName = name;
		this.ScaledElevations = new System.Collections.Generic.SortedList<double, double>();
		this.LeftProfile = new System.Collections.Generic.SortedList<double, double>();
		this.RightProfile = new System.Collections.Generic.SortedList<double, double>();
		this.Stations = new System.Collections.Generic.List<double>();
		this.Elevations = new System.Collections.Generic.List<double>();
	}

	/// <summary>
	/// Copies the elevations and stations, then uses the values read from LeftRoughness and
	/// RightRoughness as bank stations. Zero means no bank, giving index 0 on the left or Count-1
	/// on the right. Any other value must occur exactly in Stations, or a localized message naming
	/// it and the transect is shown and false is returned. With banks at 10 and 30, BedWidth is 20
	/// and BedMidpoint is 20, both rounded to 6 digits.
	/// </summary>
	internal bool LoadFromInput(ChannelSection section)
	{
		double station = 0.0;
		try
		{
			this.Elevations.AddRange((System.Collections.Generic.IEnumerable<double>)section.Elevations);
			this.Stations.AddRange((System.Collections.Generic.IEnumerable<double>)section.Stations);
			station = section.LeftRoughness;
			if (station == 0.0)
			{
				this.LeftBankIndex = 0;
				this.HasLeftBank = false;
			}
			else
			{
				int index;
				// A linear scan using exact equality, so a station that differs only by rounding
				// is not found.
				for (index = 0; index < this.Stations.Count && this.Stations[index] != station; ++index)
				{
				}
				if (index >= this.Stations.Count)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3731"), (object)station, (object)this.TransectName), System.Windows.Forms.MessageBoxIcon.Hand);
					return false;
				}
				this.LeftBankIndex = index;
				this.HasLeftBank = true;
			}
			station = section.RightRoughness;
			if (station == 0.0)
			{
				this.RightBankIndex = this.Stations.Count - 1;
				this.HasRightBank = false;
			}
			else
			{
				int index;
				for (index = 0; index < this.Stations.Count && this.Stations[index] != station; ++index)
				{
				}
				if (index >= this.Stations.Count)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3732"), (object)station, (object)this.TransectName), System.Windows.Forms.MessageBoxIcon.Hand);
					return false;
				}
				this.RightBankIndex = index;
				this.HasRightBank = true;
			}
			// station is reused here to hold the right bank's station.
			station = this.Stations[this.RightBankIndex];
			double leftStation = this.Stations[this.LeftBankIndex];
			this.BedWidth = System.Math.Round(station - leftStation, 6);
			this.BedMidpoint = System.Math.Round(leftStation + this.BedWidth / 2.0, 6);
			return true;
		}
		catch (System.Exception ex)
		{
			// Any exception is shown in a dialog and the method falls through to return false. One
			// example is Stations[-1] when the section has no stations and no right bank.
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Works like LoadFromInput but reads from a TTransect. Empty Xdata is refused with a message
	/// naming transect.ID. Data[5] and Data[6] become the roughness fields, and Data[3] and Data[4]
	/// are the left and right bank stations, with zero meaning none. The bank-not-found messages
	/// name TransectName rather than transect.ID.
	/// </summary>
	public bool LoadFromTransect(PCSWMM.TTransect transect)
	{
		try
		{
			if (transect.Xdata.Count == 0)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3733"), (object)transect.ID), System.Windows.Forms.MessageBoxIcon.Hand);
				return false;
			}
			this.Stations.AddRange((System.Collections.Generic.IEnumerable<double>)transect.Xdata);
			this.Elevations.AddRange((System.Collections.Generic.IEnumerable<double>)transect.Ydata);
			this.LeftRoughness = System.Convert.ToSingle(transect.Data[5]);
			this.RightRoughness = System.Convert.ToSingle(transect.Data[6]);
			double leftStation = System.Convert.ToDouble(transect.Data[3]);
			if (leftStation == 0.0)
			{
				this.LeftBankIndex = 0;
				this.HasLeftBank = false;
			}
			else
			{
				int index;
				for (index = 0; index < this.Stations.Count && this.Stations[index] != leftStation; ++index)
				{
				}
				if (index >= this.Stations.Count)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3731"), (object)leftStation, (object)this.TransectName), System.Windows.Forms.MessageBoxIcon.Hand);
					return false;
				}
				this.LeftBankIndex = index;
				this.HasLeftBank = true;
			}
			double rightStation = System.Convert.ToDouble(transect.Data[4]);
			if (rightStation == 0.0)
			{
				this.RightBankIndex = this.Stations.Count - 1;
				this.HasRightBank = false;
			}
			else
			{
				int index;
				for (index = 0; index < this.Stations.Count && this.Stations[index] != rightStation; ++index)
				{
				}
				if (index >= this.Stations.Count)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3732"), (object)rightStation, (object)this.TransectName), System.Windows.Forms.MessageBoxIcon.Hand);
					return false;
				}
				this.RightBankIndex = index;
				this.HasRightBank = true;
			}
			double rightBank = this.Stations[this.RightBankIndex];
			// With no left bank, the bed starts at the first station; when a bank was given,
			// leftStation already equals Stations[LeftBankIndex].
			if (leftStation == 0.0)
				leftStation = this.Stations[this.LeftBankIndex];
			this.BedWidth = System.Math.Round(rightBank - leftStation, 6);
			this.BedMidpoint = System.Math.Round(leftStation + this.BedWidth / 2.0, 6);
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rescales the stations from LeftBankIndex to RightBankIndex so the left bank maps to 0 and
	/// the right bank to targetWidth. With bank stations 10 and 30 (BedWidth 20) and targetWidth
	/// 100, step is 0.2 and station 15 maps to 25. The right bank gets targetWidth directly instead
	/// of a computed value. When offsets round to a key already present, the first elevation is
	/// kept. BedWidth must already be set by a Load method.
	/// </summary>
	public bool BuildScaledProfile(double targetWidth)
	{
		try
		{
			this.ScaledElevations.Clear();
			double step = this.BedWidth / targetWidth;
			double startStation = this.Stations[this.LeftBankIndex];
			for (int index = this.LeftBankIndex; index <= this.RightBankIndex; ++index)
			{
				double offset;
				if (index == this.RightBankIndex)
				{
					offset = targetWidth;
				}
				else
				{
					double scaled = (this.Stations[index] - startStation) / step;
					offset = System.Math.Round(scaled, 6);
				}
				if (!this.ScaledElevations.ContainsKey(offset))
				{
					double elevation = this.Elevations[index];
					this.ScaledElevations.Add(offset, elevation);
				}
			}
			return true;
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// For each point not already a key, the scan from index 1 finds the first key above it. The
	/// point is then linearly interpolated between that key and the key before it, rounded to 6
	/// digits. With keys 0→5 and 10→7, point 4 gives 5 + 4·2/10 = 5.8. A point below the first key
	/// is extrapolated from the first two keys. A point past the last key takes the last elevation.
	/// An empty profile throws on Values[-1] and returns false.
	/// </summary>
	public bool InterpolateScaledPoints(System.Collections.Generic.List<double> points)
	{
		try
		{
			for (int index = 0; index < points.Count; ++index)
			{
				if (!this.ScaledElevations.ContainsKey(points[index]))
				{
					// Keys is a live view of the list, so points added in earlier passes take part
					// in later searches.
					System.Collections.Generic.IList<double> keys = (System.Collections.Generic.IList<double>)this.ScaledElevations.Keys;
					int upper;
					for (upper = 1; upper < keys.Count && keys[upper] <= points[index]; ++upper)
					{
					}
					if (upper < keys.Count)
					{
						double upperKey = keys[upper];
						double lowerKey = keys[upper - 1];
						this.ScaledElevations.TryGetValue(upperKey, out double upperValue);
						this.ScaledElevations.TryGetValue(lowerKey, out double lowerValue);
						double interpolated = lowerValue + (points[index] - lowerKey) * (upperValue - lowerValue) / (upperKey - lowerKey);
						double val = System.Math.Round(interpolated, 6);
						this.ScaledElevations.Add(points[index], val);
					}
					if (upper >= keys.Count)
					{
						double val = this.ScaledElevations.Values[this.ScaledElevations.Count - 1];
						this.ScaledElevations.Add(points[index], val);
					}
				}
			}
			return true;
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Returns false without building when no right bank was given. Each station from the bank to
	/// the end is keyed by its rounded distance beyond the bank. Stations that land on the same key
	/// have their elevations averaged pairwise: 4 then 6 gives 5, and a third value at 8 gives 6.5,
	/// weighing half. RightWidth is set to the span from the bank to the last station.
	/// </summary>
	public bool BuildRightProfile()
	{
		try
		{
			if (!this.HasRightBank)
				return false;
			this.RightProfile.Clear();
			double bankStation = this.Stations[this.RightBankIndex];
			for (int index = this.RightBankIndex; index < this.Stations.Count; ++index)
			{
				double distance = this.Stations[index] - bankStation;
				double offset = System.Math.Round(distance, 6);
				if (this.RightProfile.ContainsKey(offset))
				{
					this.RightProfile.TryGetValue(offset, out double existing);
					double average = (existing + this.Elevations[index]) / 2.0;
					this.RightProfile.Remove(offset);
					this.RightProfile.Add(offset, average);
				}
				else
				{
					double elevation = this.Elevations[index];
					this.RightProfile.Add(offset, elevation);
				}
			}
			double lastStation = this.Stations[this.Stations.Count - 1];
			this.RightWidth = System.Math.Round(lastStation - bankStation, 6);
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses the same interpolation as InterpolateScaledPoints, but only for points below the right
	/// overbank width. The loop stops at the first point at or beyond that width, so points should
	/// be in ascending order. HasRightBank is not checked; without a right bank the width is 0, so
	/// no non-negative point is added.
	/// </summary>
	public bool InterpolateRightPoints(System.Collections.Generic.List<double> points)
	{
		try
		{
			double lastStation = this.Stations[this.Stations.Count - 1];
			double maxOffset = System.Math.Round(lastStation - this.Stations[this.RightBankIndex], 6);
			for (int index = 0; index < points.Count; ++index)
			{
				if (points[index] < maxOffset)
				{
					if (!this.RightProfile.ContainsKey(points[index]))
					{
						System.Collections.Generic.IList<double> keys = (System.Collections.Generic.IList<double>)this.RightProfile.Keys;
						int upper;
						for (upper = 1; upper < keys.Count && keys[upper] <= points[index]; ++upper)
						{
						}
						if (upper < keys.Count)
						{
							double upperKey = keys[upper];
							double lowerKey = keys[upper - 1];
							this.RightProfile.TryGetValue(upperKey, out double upperValue);
							this.RightProfile.TryGetValue(lowerKey, out double lowerValue);
							double interpolated = lowerValue + (points[index] - lowerKey) * (upperValue - lowerValue) / (upperKey - lowerKey);
							double val = System.Math.Round(interpolated, 6);
							this.RightProfile.Add(points[index], val);
						}
						if (upper >= keys.Count)
						{
							double val = this.RightProfile.Values[this.RightProfile.Count - 1];
							this.RightProfile.Add(points[index], val);
						}
					}
				}
				else
					break;
			}
			return true;
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Mirrors BuildRightProfile, walking from the left bank down to index 0 and measuring distance
	/// to the left of the bank as a positive offset. Returns false without building when no left
	/// bank was given, and sets LeftWidth to the span from the first station to the bank.
	/// </summary>
	public bool BuildLeftProfile()
	{
		try
		{
			if (!this.HasLeftBank)
				return false;
			this.LeftProfile.Clear();
			double bankStation = this.Stations[this.LeftBankIndex];
			for (int index = this.LeftBankIndex; index >= 0; --index)
			{
				double distance = bankStation - this.Stations[index];
				double offset = System.Math.Round(distance, 6);
				if (this.LeftProfile.ContainsKey(offset))
				{
					this.LeftProfile.TryGetValue(offset, out double existing);
					double average = (existing + this.Elevations[index]) / 2.0;
					this.LeftProfile.Remove(offset);
					this.LeftProfile.Add(offset, average);
				}
				else
				{
					double elevation = this.Elevations[index];
					this.LeftProfile.Add(offset, elevation);
				}
			}
			double firstStation = this.Stations[0];
			this.LeftWidth = System.Math.Round(bankStation - firstStation, 6);
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Mirrors InterpolateRightPoints for LeftProfile. Points must be below the left overbank width
	/// and in ascending order, since the loop stops at the first point that is not.
	/// </summary>
	public bool InterpolateLeftPoints(System.Collections.Generic.List<double> points)
	{
		try
		{
			double firstStation = this.Stations[0];
			double maxOffset = System.Math.Round(this.Stations[this.LeftBankIndex] - firstStation, 6);
			for (int index = 0; index < points.Count; ++index)
			{
				if (points[index] < maxOffset)
				{
					if (!this.LeftProfile.ContainsKey(points[index]))
					{
						System.Collections.Generic.IList<double> keys = (System.Collections.Generic.IList<double>)this.LeftProfile.Keys;
						int upper;
						for (upper = 1; upper < keys.Count && keys[upper] <= points[index]; ++upper)
						{
						}
						if (upper < keys.Count)
						{
							double upperKey = keys[upper];
							double lowerKey = keys[upper - 1];
							this.LeftProfile.TryGetValue(upperKey, out double upperValue);
							this.LeftProfile.TryGetValue(lowerKey, out double lowerValue);
							double interpolated = lowerValue + (points[index] - lowerKey) * (upperValue - lowerValue) / (upperKey - lowerKey);
							double val = System.Math.Round(interpolated, 6);
							this.LeftProfile.Add(points[index], val);
						}
						if (upper >= keys.Count)
						{
							double val = this.LeftProfile.Values[this.LeftProfile.Count - 1];
							this.LeftProfile.Add(points[index], val);
						}
					}
				}
				else
					break;
			}
			return true;
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}
}
}
