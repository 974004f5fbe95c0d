/*
 * Applies the rainfall and unit conversions chosen by the edit control's option buttons to a list
 * of time series, and links each option button with its text or combo input. ApplySeriesChanges
 * reads which option is checked and validates the first series' function. It then trims a leading
 * value or point, or hands the work to MoveSeriesToUnitFiles or ScaleSeriesValues. Converted
 * series leave their old function and join a function with the new units in the same file, under
 * the ID MakeUniqueId returns. Each touched file is passed once to the graph's method_96, and skip
 * or rename notes collect in a shared StringBuilder that is logged at the end.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

public partial class EditControl : UserControl
{
	/// <summary>
	/// All series are judged by the first one's function, so the selection should share one
	/// function type and units. changed becomes true once any series is changed. A refused operation
	/// returns at once, and any notes gathered so far are not logged.
	/// </summary>
	private void ApplySeriesChanges(List<TimeSeriesType> seriesList, out bool changed)
	{
		// Both conversion paths append per-series notes here, and they reach the main form's log
		// only if no check refuses the operation first.
		StringBuilder stringBuilder = new StringBuilder();
		changed = false;
		if (seriesList != null && seriesList.Count != 0)
		{
			// Only the first series is checked: its function must be rainfall, and its units alone
			// choose the target units for the whole list.
			TimeSeriesType timeSeriesType = seriesList[0];
			FunctionType functionType = timeSeriesType.Fn;
			if (optRainfallFollowing.Checked)
			{
				if (!functionType.IsRainfall)
				{
					FormMessage.ShowTextWithCaptionAndIcon(GetUnitsCaption(), GetCaptionText(), MessageBoxIcon.Hand);
					return;
				}
				for (int i = 0; i < seriesList.Count; i++)
				{
					timeSeriesType = seriesList[i];
					// A series with zero or one point is noted by ID and left alone, so trimming
					// never empties a series.
					if (timeSeriesType.NumPoints <= 1)
					{
						stringBuilder.AppendLine(timeSeriesType.ID + ": " + Localizer2.GetLocalizedString("4687"));
					}
					else
					{
						// Calling RemoveFirstValue here versus RemoveFirstPoint in the preceding
						// branch is the only difference between the two trimming options.
						timeSeriesType.RemoveFirstValue();
						changed = true;
					}
				}
			}
			else if (optRainfallPreceeding.Checked)
			{
				if (!functionType.IsRainfall)
				{
					FormMessage.ShowTextWithCaptionAndIcon(GetUnitsCaption(), GetCaptionText(), MessageBoxIcon.Hand);
					return;
				}
				for (int j = 0; j < seriesList.Count; j++)
				{
					timeSeriesType = seriesList[j];
					if (timeSeriesType.NumPoints <= 1)
					{
						stringBuilder.AppendLine(timeSeriesType.ID + ": " + Localizer2.GetLocalizedString("4687"));
					}
					else
					{
						timeSeriesType.RemoveFirstPoint();
						changed = true;
					}
				}
			}
			else if (optRainfallIntensities.Checked)
			{
				if (!functionType.IsRainfall)
				{
					FormMessage.ShowTextWithCaptionAndIcon(GetUnitsCaption(), GetCaptionText(), MessageBoxIcon.Hand);
					return;
				}
				if (functionType.DataUnits != null)
				{
					// This lowercases and trims the first function's units in place, so " MM "
					// matches "mm" below. A null unit stays null and falls through to the refusal
					// message.
					functionType.DataUnits = functionType.DataUnits.ToLower().Trim();
				}
				string dataUnits = functionType.DataUnits;
				string newUnits;
				// Depth units map to rates: "mm" gives "mm/hr", and "in", "in." or "inches" give
				// "in/hr". Anything else is refused.
				if (!(dataUnits == "mm"))
				{
					if (dataUnits != "in" && dataUnits != "in." && dataUnits != "inches")
					{
						FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4688"), GetCaptionText(), MessageBoxIcon.Hand);
						return;
					}
					newUnits = "in/hr";
				}
				else
				{
					newUnits = "mm/hr";
				}
				// Passing false makes MoveSeriesToUnitFiles call VolumeToRate on each series.
				this.MoveSeriesToUnitFiles(seriesList, newUnits, false, stringBuilder);
				changed = true;
				this.conversionPending = false;
			}
			else if (optRainfallDepth.Checked)
			{
				if (!functionType.IsRainfall)
				{
					FormMessage.ShowTextWithCaptionAndIcon(GetUnitsCaption(), GetCaptionText(), MessageBoxIcon.Hand);
					return;
				}
				if (functionType.DataUnits != null)
				{
					functionType.DataUnits = functionType.DataUnits.ToLower().Trim();
				}
				string dataUnits = functionType.DataUnits;
				string newUnits;
				// This mirrors the intensity branch: "mm/hr" gives "mm", and "in/hr", "in./hr" or
				// "inches/hr" give "in".
				if (!(dataUnits == "mm/hr"))
				{
					if (dataUnits != "in/hr" && dataUnits != "in./hr" && dataUnits != "inches/hr")
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4689"), MessageBoxIcon.Hand);
						return;
					}
					newUnits = "in";
				}
				else
				{
					newUnits = "mm";
				}
				this.MoveSeriesToUnitFiles(seriesList, newUnits, true, stringBuilder);
				changed = true;
				this.conversionPending = false;
			}
			else if (optMetric.Checked || optUSUnits.Checked)
			{
				string dataUnits = functionType.DataUnits;
				// Conversion is refused when the first series' units already belong to the target
				// system.
				if (optMetric.Checked && AppHelpers.IsMetricUnit(dataUnits))
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("4690"), functionType.Name), GetCaptionText(), MessageBoxIcon.Hand);
					return;
				}
				if (optUSUnits.Checked && AppHelpers.IsImperialUnit(dataUnits))
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("4691"), functionType.Name), GetCaptionText(), MessageBoxIcon.Hand);
					return;
				}
				float unitMultiplier = 0f;
				// dataUnits goes in holding the current units and comes back as the target units,
				// with unitMultiplier as the factor later passed to ScaleSeriesValues.
				AppHelpers.ConvertUnit(functionType.DataUnits, ref dataUnits, ref unitMultiplier);
				// The operation stops when no target unit was found, the source has no units, or
				// the target equals the current units. This way a series is never moved into the
				// function it already belongs to.
				if (string.IsNullOrEmpty(dataUnits) || string.IsNullOrEmpty(functionType.DataUnits) || functionType.UnitsAre(dataUnits))
				{
					FormMessage.ShowTextWithCaptionAndIcon(string.Format(Localizer2.GetLocalizedString("4692"), functionType.Type), Localizer2.GetLocalizedString("4693"), MessageBoxIcon.Hand);
					return;
				}
				List<FileType> list = new List<FileType>();
				for (int k = 0; k < seriesList.Count; k++)
				{
					timeSeriesType = seriesList[k];
					// A series with no value array cannot be scaled, so it is logged and stays in
					// its current function.
					if (timeSeriesType.Value == null)
					{
						stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("4694"), timeSeriesType.ID));
					}
					else
					{
						this.ScaleSeriesValues(timeSeriesType, dataUnits, unitMultiplier);
						// Each series' own function is reread here, so series from different files
						// are each moved within their own file.
						functionType = timeSeriesType.Fn;
						// The series is detached before MakeUniqueId runs, then reattached under
						// the possibly changed ID to the function with the target units.
						functionType.RemoveLocation(timeSeriesType);
						FunctionType functionType2 = timeSeriesType.Fn.TSFile.GetOrAddFunction(functionType.Category, functionType.Type, dataUnits);
						string uniqueId = functionType2.MakeUniqueId(timeSeriesType.ID);
						if (uniqueId != timeSeriesType.ID)
						{
							stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("4695"), timeSeriesType.ID, functionType2.Name, uniqueId));
						}
						timeSeriesType.ID = uniqueId;
						timeSeriesType.IsSelected = true;
						functionType2.AddLocation(timeSeriesType);
						functionType.TSFile.HasChanged = true;
						// This linear search keeps each file in the list once, so the graph call
						// below runs once per file even when many series share it.
						int l;
						for (l = 0; l < list.Count; l++)
						{
							if (list[l] == functionType.TSFile)
							{
								break;
							}
						}
						if (l >= list.Count)
						{
							list.Add(functionType.TSFile);
						}
					}
				}
				for (int k = 0; k < list.Count; k++)
				{
					this.mainForm.Graph.method_96(this.mainForm.Graph.class194_0, list[k], true);
				}
				changed = true;
				this.conversionPending = false;
			}
			// This point is reached only when no check refused; the notes are written under the
			// control's caption.
			string text = stringBuilder.ToString();
			if (!string.IsNullOrEmpty(text))
			{
				this.mainForm.WriteLogMessage(text, GetCaptionText());
			}
		}
	}

	/// <summary>
	/// This converts each series between depth and rate, then moves it into the function in the
	/// same file, category and type that carries units. A series missing its times or values is
	/// skipped and logged by ID.
	/// </summary>
	private void MoveSeriesToUnitFiles(List<TimeSeriesType> seriesList, string units, bool toVolume, StringBuilder log)
	{
		List<FileType> list = new List<FileType>();
		for (int i = 0; i < seriesList.Count; i++)
		{
			TimeSeriesType timeSeriesType = seriesList[i];
			FunctionType functionType = timeSeriesType.Fn;
			FileType tsfile = timeSeriesType.Fn.TSFile;
			// Both the time and value arrays must exist. Otherwise the series is logged and left
			// unconverted in its original function.
			if (timeSeriesType.Time != null && timeSeriesType.Value != null)
			{
				if (toVolume)
				{
					timeSeriesType.RateToVolume();
				}
				else
				{
					timeSeriesType.VolumeToRate();
				}
				// The target function is fetched or created before RemoveLocation, and
				// MakeUniqueId then checks the ID against that function's series.
				FunctionType functionType2 = functionType.TSFile.GetOrAddFunction(functionType.Category, functionType.Type, units);
				timeSeriesType.Fn.RemoveLocation(timeSeriesType);
				string uniqueId = functionType2.MakeUniqueId(timeSeriesType.ID);
				if (uniqueId != timeSeriesType.ID)
				{
					log.AppendLine(string.Format(Localizer2.GetLocalizedString("4695"), timeSeriesType.ID, functionType2.Name, uniqueId));
				}
				timeSeriesType.ID = uniqueId;
				timeSeriesType.IsSelected = true;
				functionType2.AddLocation(timeSeriesType);
				tsfile.HasChanged = true;
				int j;
				for (j = 0; j < list.Count; j++)
				{
					if (list[j] == tsfile)
					{
						break;
					}
				}
				if (j >= list.Count)
				{
					list.Add(tsfile);
				}
			}
			else
			{
				log.AppendLine(Localizer2.GetLocalizedString("4696") + timeSeriesType.ID);
			}
		}
		for (int i = 0; i < list.Count; i++)
		{
			this.mainForm.Graph.method_96(this.mainForm.Graph.class194_0, list[i], true);
		}
	}

	/// <summary>
	/// This multiplies each value by factor and rounds the result. Lengths ("ft" or "m") are
	/// rounded to 3 decimals. For example, 10 × 0.3048 gives 3.048. Other units are rounded to
	/// significant figures.
	/// </summary>
	private void ScaleSeriesValues(TimeSeriesType series, string units, float factor)
	{
		// Temperature labels are matched exactly and case-sensitively. For a target of °C with a
		// factor of 5/9, 212 becomes (212 − 32) × 5/9 = 100.
		if (units == "°C")
		{
			for (int i = 0; i < series.NumPoints; i++)
			{
				float num = series.Value[i];
				num = (num - 32f) * factor;
				num = StitchUtilities.RoundToSignificant(num);
				series.Value[i] = num;
			}
			return;
		}
		// For a target of °F, scaling comes before adding 32, so 100 with a factor of 1.8 becomes
		// 212.
		if (units == "°F")
		{
			for (int j = 0; j < series.NumPoints; j++)
			{
				float num = series.Value[j];
				num = num * factor + 32f;
				num = StitchUtilities.RoundToSignificant(num);
				series.Value[j] = num;
			}
			return;
		}
		// Length labels are compared ignoring case and surrounding spaces, unlike the temperature
		// labels above.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(units, "ft") || AppHelpers.EqualsIgnoreCaseTrimmed(units, "m"))
		{
			for (int k = 0; k < series.NumPoints; k++)
			{
				float num = series.Value[k];
				num *= factor;
				num = (float)Math.Round((double)num, 3);
				series.Value[k] = num;
			}
			return;
		}
		// Every other unit is a plain multiplication; for example, 2 with a factor of 25.4 gives
		// 50.8 before significant-figure rounding.
		for (int l = 0; l < series.NumPoints; l++)
		{
			float num = series.Value[l];
			num *= factor;
			num = StitchUtilities.RoundToSignificant(num);
			series.Value[l] = num;
		}
	}

	/// <summary>
	/// Entering an input checks its option button, and clicking an option button focuses the input
	/// and selects its text. The handlers below follow this pairing.
	/// </summary>
	private void txtTimestep_Enter(object sender, EventArgs e)
	{
		this.optTimestep0.Checked = true;
	}

	private void numConsolidate_Enter(object sender, EventArgs e)
	{
		this.optConsolidate.Checked = true;
	}

	private void txtShift_Enter(object sender, EventArgs e)
	{
		this.optTimestep2.Checked = true;
	}

	private void txtShiftDate_Enter(object sender, EventArgs e)
	{
		this.optTimestep3.Checked = true;
	}

	private void optTimestep0_Click(object sender, EventArgs e)
	{
		this.txtTimestep.Focus();
		this.txtTimestep.SelectAll();
	}

	private void optTimestep3_Click(object sender, EventArgs e)
	{
		this.txtShiftDate.Focus();
		this.txtShiftDate.SelectAll();
	}

	private void optTimestep2_Click(object sender, EventArgs e)
	{
		this.txtShift.Focus();
		this.txtShift.SelectAll();
	}

	/// <summary>
	/// Constant-add mode disables both extend checkboxes; chkExtend is re-enabled only by the
	/// combo-based add option and by the add combo's change handler.
	/// </summary>
	private void optAdd0_Click(object sender, EventArgs e)
	{
		this.txtAdd.Focus();
		this.txtAdd.SelectAll();
		this.chkExtend.Enabled = false;
		this.chkExtendSum.Enabled = false;
	}

	private void txtAdd_Enter(object sender, EventArgs e)
	{
		this.optAdd0.Checked = true;
		this.chkExtend.Enabled = false;
		this.chkExtendSum.Enabled = false;
	}

	private void optAdd1_Click(object sender, EventArgs e)
	{
		this.chkExtend.Enabled = true;
		this.chkExtendSum.Enabled = false;
		if (this.cmbBaseLocation.SelectedIndex() < 0)
		{
			// isUpdating is raised around the programmatic selection, so change handlers that test
			// it, like the two below, ignore this change.
			this.isUpdating = true;
			this.cmbBaseLocation.SelectedIndex(0);
			this.isUpdating = false;
		}
		// When the selected base item wraps a TimeSeriesType, the selection is reset to the first
		// item under the same isUpdating guard.
		if (this.cmbBaseLocation.SelectedIndex() >= 0 && this.cmbBaseLocation.SelectedIndex() < this.cmbBaseLocation.items.method_2() && this.cmbBaseLocation.items.method_10(this.cmbBaseLocation.SelectedIndex()).object_0 is TimeSeriesType)
		{
			this.isUpdating = true;
			this.cmbBaseLocation.SelectedIndex(0);
			this.isUpdating = false;
		}
	}

	private void txtSubtract_Enter(object sender, EventArgs e)
	{
		this.optSubtract0.Checked = true;
	}

	private void optSubtract0_Click(object sender, EventArgs e)
	{
		this.txtSubtract.Focus();
		this.txtSubtract.SelectAll();
	}

	private void optMax_Click(object sender, EventArgs e)
	{
		this.txtMax.Focus();
		this.txtMax.SelectAll();
	}

	private void optMin_Click(object sender, EventArgs e)
	{
		this.txtMin.Focus();
		this.txtMin.SelectAll();
	}

	private void txtMax_Enter(object sender, EventArgs e)
	{
		this.optMax.Checked = true;
	}

	private void txtMin_Enter(object sender, EventArgs e)
	{
		this.optMin.Checked = true;
	}

	private void OnSubtractComboChanged(object sender, EventArgs e)
	{
		// A user pick in the subtract combo checks the combo-based subtract option. Changes made
		// while isUpdating is set, and a cleared selection (index −1), are ignored.
		if (!this.isUpdating && this.cmbSubtract.SelectedIndex() >= 0)
		{
			this.optSubtract1.Checked = true;
		}
	}

	private void OnAddComboChanged(object sender, EventArgs e)
	{
		// A user pick in the add combo switches to combo-based add and sets the extend checkboxes
		// as optAdd1_Click does.
		if (!this.isUpdating && this.cmbAdd.SelectedIndex() >= 0)
		{
			this.optAdd1.Checked = true;
			this.chkExtend.Enabled = true;
			this.chkExtendSum.Enabled = false;
			return;
		}
	}

	protected override void Dispose(bool disposing)
	{
		// The designer component container is disposed only on an explicit dispose, not on the
		// finalizer path, and the base class then releases the control.
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
}
