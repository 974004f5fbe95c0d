/*
 * Averages two or more channel cross-section transects into one new transect and previews it on a
 * chart beside its sources. The caller passes the sources. Load checks that every source has the
 * same banks as the first and turns each into a TransectProfile. Shown builds the average and
 * inserts it at index 0 of the shared profiles list; toggling the truncate checkbox rebuilds it in
 * that slot. The main channel is averaged on a common scaled bed width, then the right and left
 * overbanks are added. After an OK result the caller reads resultTransect, deleteSourceTransects
 * and updateConduits.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Utility;

public class FormAverageTransects : HelpAwareForm
{
	private FormMain formMain;

	/// <summary>
	/// The latest average, also kept at profiles[0] once built; RefreshGraph does nothing while it
	/// is null.
	/// </summary>
	private TransectProfile averageProfile;

	/// <summary>
	/// Source profiles in list order, with the average inserted at index 0 by the first build, so
	/// sources then sit at indexes 1 and up.
	/// </summary>
	private List<TransectProfile> profiles;

	private List<TTransect> sourceTransects;

	/// <summary>
	/// Set only when a whole build and redraw succeed; Cancel and Escape clear it, and OK accepts
	/// only when it is non-null.
	/// </summary>
	internal TTransect resultTransect;

	internal bool deleteSourceTransects;

	internal bool updateConduits;

	/// <summary>
	/// Set only by OK with a result present; FormClosing turns it into DialogResult.OK, otherwise
	/// Cancel.
	/// </summary>
	private bool accepted;

	/// <summary>
	/// True until the first successful average, which shifts every source profile once and then
	/// clears it.
	/// </summary>
	private bool alignProfiles;

	private IContainer components;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Label lblList;

	private Pesgo Graph;

	private ThemedListBox lstTransect;

	private CaptionTextBox txtName;

	private Label lblName;

	private Nevron.UI.WinForm.Controls.NCheckBox chkUpdateConduits;

	private Nevron.UI.WinForm.Controls.NCheckBox chkDeleteSource;

	private Nevron.UI.WinForm.Controls.NCheckBox chkShortestBank;

	public FormAverageTransects(FormMain mainForm, List<TTransect> transects, string name)
	{
		HelpTopic = 147;
		accepted = false;
		formMain = mainForm;
		sourceTransects = transects;
		// Source stations are shifted to the average's bed midpoint on the first build only.
		alignProfiles = true;
		InitializeComponent();
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		lblList.Text = Localizer2.GetLocalizedString("3722");
		lblName.Text = Localizer2.GetLocalizedString("3723");
		chkUpdateConduits.Text = Localizer2.GetLocalizedString("3724");
		chkDeleteSource.Text = Localizer2.GetLocalizedString("3725");
		chkShortestBank.Text = Localizer2.GetLocalizedString("3726");
		Text = Localizer2.GetLocalizedString("3727");
		txtName.Text = name;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		FormMain.ApplyButtonTheme(this);
	}

	private void FormAverageTransects_Load(object sender, EventArgs e)
	{
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		// A failed check or profile load closes the dialog before the FormClosing handler is
		// attached in Shown, so nothing is built.
		if (!ValidateSourceTransects(sourceTransects))
		{
			Close();
			return;
		}
		profiles = new List<TransectProfile>();
		for (int i = 0; i < sourceTransects.Count; i++)
		{
			TTransect transect = sourceTransects[i];
			TransectProfile profile = new TransectProfile(transect.ID);
			if (!profile.LoadFromTransect(transect))
			{
				Close();
				return;
			}
			profiles.Add(profile);
			lstTransect.Items.Add(transect.ID);
		}
		txtName.Focus();
		// OK and the two result options stay disabled until BuildAverage succeeds.
		btnOK.Enabled = false;
		chkUpdateConduits.Enabled = false;
		chkDeleteSource.Enabled = false;
	}

	private void FormAverageTransects_Shown(object sender, EventArgs e)
	{
		BuildAverage(true);
		// Setting SelectedIndex raises SelectedIndexChanged, which redraws the chart with the
		// first source highlighted.
		lstTransect.SelectionMode = SelectionMode.One;
		lstTransect.SelectedIndex = 0;
		FormClosing += FormAverageTransects_FormClosing;
	}

	private void FormAverageTransects_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (accepted)
		{
			DialogResult = DialogResult.OK;
		}
		else
		{
			DialogResult = DialogResult.Cancel;
		}
	}

	/// <summary>
	/// Returns true only for a list of at least two non-null transects whose left and right bank
	/// presence all match the first one. A bank counts as present only when its Data value is
	/// non-zero and exactly equals one of the Xdata stations. Example: if the first has Data[3] =
	/// 12.5 with 12.5 in Xdata and Data[4] = 0, every other transect needs a matching left bank and
	/// no matching right bank. Any exception, such as an unparsable value, yields false.
	/// </summary>
	public static bool ValidateSourceTransects(List<TTransect> transects)
	{
		try
		{
			bool firstHasLeft = false;
			bool noBank = false;
			bool firstHasRight = false;
			if (transects == null || transects.Count < 2)
			{
				return false;
			}
			TTransect transect = transects[0];
			if (transect == null)
			{
				return false;
			}
			noBank = false;
			firstHasRight = false;
			firstHasLeft = noBank;
			double bankStation = Convert.ToDouble(transect.Data[3]);
			if (bankStation != 0.0)
			{
				for (int i = 0; i < transect.Xdata.Count; i++)
				{
					if (transect.Xdata[i] == bankStation)
					{
						firstHasLeft = true;
						break;
					}
				}
			}
			bankStation = Convert.ToDouble(transect.Data[4]);
			if (bankStation != 0.0)
			{
				for (int i = 0; i < transect.Xdata.Count; i++)
				{
					if (transect.Xdata[i] == bankStation)
					{
						firstHasRight = true;
						break;
					}
				}
			}
			for (int i = 1; i < transects.Count; i++)
			{
				transect = transects[i];
				if (transect == null)
				{
					return false;
				}
				bool hasLeft = false;
				bool hasRight = false;
				bankStation = Convert.ToDouble(transect.Data[3]);
				if (bankStation != 0.0)
				{
					for (int j = 0; j < transect.Xdata.Count; j++)
					{
						if (transect.Xdata[j] == bankStation)
						{
							hasLeft = true;
							break;
						}
					}
				}
				bankStation = Convert.ToDouble(transect.Data[4]);
				if (bankStation != 0.0)
				{
					for (int j = 0; j < transect.Xdata.Count; j++)
					{
						if (transect.Xdata[j] == bankStation)
						{
							hasRight = true;
							break;
						}
					}
				}
				// A mismatch in either bank makes the set unusable, since the bank averaging steps
				// run on every profile or on none.
				if (firstHasLeft != hasLeft)
				{
					return false;
				}
				if (firstHasRight != hasRight)
				{
					return false;
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rejects a blank or whitespace-only name with a message and refocuses the box; on success the
	/// trimmed name becomes the result's ID.
	/// </summary>
	private bool ValidateName()
	{
		string text = txtName.Text;
		if (text != null)
		{
			text = text.Trim();
		}
		if (string.IsNullOrEmpty(text))
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3728"), MessageBoxIcon.Hand);
			txtName.Focus();
			return false;
		}
		if (resultTransect != null)
		{
			resultTransect.ID = text;
		}
		return true;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// Averaging goes ahead only when both method_0 and method_1 of the realtime run manager
		// return false; otherwise help is shown and the dialog closes without accepting.
		if (!formMain.GetRealtimeRunManager().method_0() && !formMain.GetRealtimeRunManager().method_1())
		{
			if (chkUpdateConduits.Checked)
			{
				FormMessage message = new FormMessage(Localizer2.GetLocalizedString("3729"), Text, MessageButtons.YesNo, MessageBoxIcon.Question);
				message.SetYesText(Localizer2.GetLocalizedString("604"));
				message.SetCancelText(Localizer2.GetLocalizedString("32"), true);
				message.ShowDialog();
				DlgResult result = FormMessage.LastResult;
				message.Dispose();
				// Anything but Yes on the conduit prompt leaves the dialog open.
				if (result != DlgResult.Yes)
				{
					return;
				}
			}
			if (!ValidateName())
			{
				return;
			}
			if (resultTransect != null)
			{
				resultTransect.SimplifyWithDefaultTolerance();
				deleteSourceTransects = chkDeleteSource.Checked;
				updateConduits = chkUpdateConduits.Checked;
				accepted = true;
			}
			// Closing raises FormClosing, which sets DialogResult from accepted.
			Close();
		}
		else
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			Close();
		}
	}

	private void lstTransect_SelectedIndexChanged(object sender, EventArgs e)
	{
		RefreshGraph();
	}

	/// <summary>
	/// Builds the average from the sources and redraws. With initial true all profiles are sources;
	/// otherwise index 0 is the previous average and is left out. The right bank is averaged before
	/// the left, and each bank step runs only when the first source has that bank. A failing step
	/// returns early and keeps the previous result and button state.
	/// </summary>
	private void BuildAverage(bool initial)
	{
		try
		{
			TTransect transect = new TTransect();
			List<TransectProfile> source = initial ? profiles : profiles.GetRange(1, profiles.Count - 1);
			if (!BuildAverageTransect(source, transect, txtName.Text.Trim()))
			{
				return;
			}
			TransectProfile first = source[0];
			if (first.HasRightBank && !AverageRightBanks(source, transect, chkShortestBank.Checked))
			{
				return;
			}
			if (first.HasLeftBank && !AverageLeftBanks(source, transect, chkShortestBank.Checked))
			{
				return;
			}
			string comment = Localizer2.GetLocalizedString("3730");
			int start;
			if (initial)
			{
				start = 0;
			}
			else
			{
				start = 1;
			}
			int i;
			for (i = start; i < profiles.Count; i++)
			{
				if (i == start)
				{
					comment += profiles[i].TransectName;
				}
				else
				{
					comment = comment + ", " + profiles[i].TransectName;
				}
			}
			transect.Comment = comment;
			// Data[2], Data[0] and Data[1] are plain means over the source transects, rounded to 3
			// decimals; e.g. "1.5", "2.0" and "2.25" give 5.75 / 3 = 1.917.
			double sum = 0.0;
			double value;
			for (i = 0; i < sourceTransects.Count; i++)
			{
				value = Convert.ToDouble(sourceTransects[i].Data[2]);
				sum += value;
			}
			value = Math.Round(sum / (double)sourceTransects.Count, 3);
			transect.Data[2] = value.ToString();
			sum = 0.0;
			for (i = 0; i < sourceTransects.Count; i++)
			{
				value = Convert.ToDouble(sourceTransects[i].Data[0]);
				sum += value;
			}
			value = Math.Round(sum / (double)sourceTransects.Count, 3);
			transect.Data[0] = value.ToString();
			sum = 0.0;
			for (i = 0; i < sourceTransects.Count; i++)
			{
				value = Convert.ToDouble(sourceTransects[i].Data[1]);
				sum += value;
			}
			value = Math.Round(sum / (double)sourceTransects.Count, 3);
			transect.Data[1] = value.ToString();
			averageProfile = new TransectProfile(transect.ID);
			if (!averageProfile.LoadFromTransect(transect))
			{
				return;
			}
			// Shifts each source so its bed midpoint matches the average's; e.g. average 50.0 and
			// source 47.25 add 2.75 to every source station. On the first build the average is not
			// yet in the list, so only sources move.
			if (alignProfiles)
			{
				for (i = 0; i < profiles.Count; i++)
				{
					double shift = Math.Round(averageProfile.BedMidpoint - profiles[i].BedMidpoint, 3);
					if (shift != 0.0)
					{
						for (int j = 0; j < profiles[i].Stations.Count; j++)
						{
							profiles[i].Stations[j] += shift;
						}
					}
				}
				alignProfiles = false;
			}
			// Index 0 always holds the average: inserted on the first build, replaced on later
			// ones.
			if (initial)
			{
				profiles.Insert(0, averageProfile);
			}
			else
			{
				profiles[0] = averageProfile;
			}
			if (!RefreshGraph())
			{
				return;
			}
			resultTransect = transect;
			btnOK.Enabled = true;
			chkUpdateConduits.Enabled = true;
			chkDeleteSource.Enabled = true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Averages the main channel. Each profile is rescaled to the mean bed width, all interior
	/// scaled stations are merged, and each profile is interpolated at that shared set. Elevations
	/// are then summed by position, which requires every profile to come back with the same point
	/// count. The stations are placed after the mean left bank (or first station when there is no
	/// left bank). Example: bed widths 10 and 12 give 11; left banks 100 and 104 give origin 102,
	/// so scaled station 5.5 lands at 107.5.
	/// </summary>
	public static bool BuildAverageTransect(List<TransectProfile> profiles, TTransect transect, string name)
	{
		double sum = 0.0;
		int i = 0;
		for (; i < profiles.Count; i++)
		{
			sum += profiles[i].BedWidth;
		}
		double bedWidth = Math.Round(sum / (double)profiles.Count, 4);
		for (i = 0; i < profiles.Count; i++)
		{
			if (!profiles[i].BuildScaledProfile(bedWidth))
			{
				return false;
			}
		}
		SortedList<double, double> allStations = new SortedList<double, double>();
		for (i = 0; i < profiles.Count; i++)
		{
			foreach (double key in profiles[i].ScaledElevations.Keys)
			{
				if (!allStations.ContainsKey(key))
				{
					allStations.Add(key, i);
				}
			}
		}
		// The ends 0 and bedWidth are dropped from the merged set; the arrays below keep two extra
		// slots for them.
		allStations.Remove(0.0);
		allStations.Remove(bedWidth);
		List<double> stations = new List<double>();
		foreach (double station in allStations.Keys)
		{
			stations.Add(station);
		}
		for (i = 0; i < profiles.Count; i++)
		{
			if (!profiles[i].InterpolateScaledPoints(stations))
			{
				return false;
			}
		}
		double[] elevations = new double[stations.Count + 2];
		for (i = 0; i < profiles.Count; i++)
		{
			IList<double> values = profiles[i].ScaledElevations.Values;
			for (int j = 0; j < values.Count; j++)
			{
				elevations[j] += values[j];
			}
		}
		for (i = 0; i < elevations.Length; i++)
		{
			elevations[i] = Math.Round(elevations[i] / (double)profiles.Count, 3);
		}
		double[] offsets = new double[stations.Count + 2];
		// Output stations come from the first profile's scaled keys, which after interpolation
		// match those of every profile.
		IList<double> keys = profiles[0].ScaledElevations.Keys;
		for (int j = 0; j < keys.Count; j++)
		{
			offsets[j] = keys[j];
		}
		sum = 0.0;
		for (i = 0; i < profiles.Count; i++)
		{
			if (profiles[i].HasLeftBank)
			{
				sum += profiles[i].Stations[profiles[i].LeftBankIndex];
			}
			else
			{
				sum += profiles[i].Stations[0];
			}
		}
		double origin = sum / (double)profiles.Count;
		for (i = 0; i < offsets.Length; i++)
		{
			offsets[i] = Math.Round(offsets[i] + origin, 3);
		}
		transect.ID = name;
		transect.Xdata.AddRange(offsets);
		transect.Ydata.AddRange(elevations);
		return true;
	}

	/// <summary>
	/// Averages the overbank beyond the right bank. Each RightProfile is keyed by distance from the
	/// bank; the keys are merged, every profile is interpolated there, and the elevations are
	/// averaged by position. Results are placed from the mean right bank station outward and
	/// appended to the transect, and Data[4] gets the mean bank station. With truncate set,
	/// distances past the narrowest RightWidth are cut off; e.g. widths 20 and 15 keep keys up to
	/// 15.
	/// </summary>
	public static bool AverageRightBanks(List<TransectProfile> profiles, TTransect transect, bool truncate)
	{
		for (int i = 0; i < profiles.Count; i++)
		{
			if (!profiles[i].BuildRightProfile())
			{
				return false;
			}
		}
		double shortestWidth = profiles[0].RightWidth;
		int j;
		if (truncate)
		{
			for (j = 1; j < profiles.Count; j++)
			{
				if (profiles[j].RightWidth < shortestWidth)
				{
					shortestWidth = profiles[j].RightWidth;
				}
			}
		}
		SortedList<double, double> allStations = new SortedList<double, double>();
		for (j = 0; j < profiles.Count; j++)
		{
			foreach (double key in profiles[j].RightProfile.Keys)
			{
				if (!allStations.ContainsKey(key))
				{
					allStations.Add(key, j);
				}
			}
		}
		allStations.Remove(0.0);
		List<double> stations = new List<double>();
		foreach (double station in allStations.Keys)
		{
			stations.Add(station);
		}
		for (j = 0; j < profiles.Count; j++)
		{
			if (!profiles[j].InterpolateRightPoints(stations))
			{
				return false;
			}
		}
		// Slot 0 belongs to the bank point itself; each slot averages only the profiles whose
		// RightProfile reaches that index.
		double[] elevations = new double[stations.Count + 1];
		for (j = 0; j < elevations.Length; j++)
		{
			double sum = 0.0;
			int count = 0;
			for (int i = 0; i < profiles.Count; i++)
			{
				if (j < profiles[i].RightProfile.Count)
				{
					IList<double> values = profiles[i].RightProfile.Values;
					sum += values[j];
					count++;
				}
			}
			elevations[j] = Math.Round(sum / (double)count, 3);
		}
		IList<double> keys = allStations.Keys;
		stations = new List<double>();
		double bankSum = 0.0;
		for (j = 0; j < profiles.Count; j++)
		{
			bankSum += profiles[j].Stations[profiles[j].RightBankIndex];
		}
		// Example: right banks at 150 and 154 give 152, so a key of 3.5 becomes station 155.5.
		double bankStation = Math.Round(bankSum / (double)profiles.Count, 3);
		stations.Add(bankStation);
		for (j = 0; j < keys.Count; j++)
		{
			if (truncate && keys[j] > shortestWidth)
			{
				break;
			}
			stations.Add(Math.Round(keys[j] + bankStation, 3));
		}
		// Starts at 1, so the bank point at index 0 is not added again; stations[j] pairs with
		// elevations[j].
		for (j = 1; j < stations.Count; j++)
		{
			transect.Xdata.Add(stations[j]);
			transect.Ydata.Add(elevations[j]);
		}
		transect.Data[4] = bankStation.ToString();
		return true;
	}

	/// <summary>
	/// Mirror of AverageRightBanks for the left overbank: distances are subtracted from the mean
	/// left bank station and Data[3] gets that station. Each point is inserted at the front, so the
	/// farthest point ends up first and Xdata stays ascending ahead of the main channel.
	/// </summary>
	public static bool AverageLeftBanks(List<TransectProfile> profiles, TTransect transect, bool truncate)
	{
		for (int i = 0; i < profiles.Count; i++)
		{
			if (!profiles[i].BuildLeftProfile())
			{
				return false;
			}
		}
		SortedList<double, double> allStations = new SortedList<double, double>();
		int j;
		for (j = 0; j < profiles.Count; j++)
		{
			foreach (double key in profiles[j].LeftProfile.Keys)
			{
				if (!allStations.ContainsKey(key))
				{
					allStations.Add(key, j);
				}
			}
		}
		allStations.Remove(0.0);
		List<double> stations = new List<double>();
		foreach (double station in allStations.Keys)
		{
			stations.Add(station);
		}
		for (j = 0; j < profiles.Count; j++)
		{
			if (!profiles[j].InterpolateLeftPoints(stations))
			{
				return false;
			}
		}
		double[] elevations = new double[stations.Count + 1];
		for (j = 0; j < elevations.Length; j++)
		{
			double sum = 0.0;
			int count = 0;
			for (int i = 0; i < profiles.Count; i++)
			{
				if (j < profiles[i].LeftProfile.Count)
				{
					IList<double> values = profiles[i].LeftProfile.Values;
					sum += values[j];
					count++;
				}
			}
			elevations[j] = Math.Round(sum / (double)count, 3);
		}
		IList<double> keys = allStations.Keys;
		stations = new List<double>();
		double bankSum = 0.0;
		for (j = 0; j < profiles.Count; j++)
		{
			bankSum += profiles[j].Stations[profiles[j].LeftBankIndex];
		}
		double bankStation = Math.Round(bankSum / (double)profiles.Count, 3);
		stations.Add(bankStation);
		double shortestWidth = profiles[0].LeftWidth;
		if (truncate)
		{
			for (j = 1; j < profiles.Count; j++)
			{
				if (profiles[j].LeftWidth < shortestWidth)
				{
					shortestWidth = profiles[j].LeftWidth;
				}
			}
		}
		for (j = 0; j < keys.Count; j++)
		{
			if (truncate && keys[j] > shortestWidth)
			{
				break;
			}
			stations.Add(Math.Round(bankStation - keys[j], 3));
		}
		// Keys rise, so stations fall; inserting each at index 0 leaves the farthest left point
		// first.
		for (j = 1; j < stations.Count; j++)
		{
			transect.Xdata.Insert(0, stations[j]);
			transect.Ydata.Insert(0, elevations[j]);
		}
		transect.Data[3] = bankStation.ToString();
		return true;
	}

	/// <summary>
	/// Redraws every profile on the chart, with the average (index 0) in a thicker black line and
	/// the sources in gray. Bank-to-bank points of each profile are annotated in blue, and the
	/// overbank points of the transect selected in the list in red. Returns false when there is no
	/// average yet or when drawing throws, after showing the error.
	/// </summary>
	private bool RefreshGraph()
	{
		try
		{
			if (averageProfile == null)
			{
				return false;
			}
			Graph.PeFunction.Reinitialize();
			Graph.PeData.X.Clear();
			Graph.PeData.Y.Clear();
			Graph.PeGrid.MultiAxesSubsets.Clear();
			Graph.PeColor.SubsetColors.Clear();
			Graph.PePlot.SubsetLineTypes.Clear();
			Graph.PePlot.SubsetPointTypes.Clear();
			Graph.PeString.SubsetLabels.Clear();
			Graph.PeLegend.SubsetsToLegend.Clear();
			Graph.PeAnnotation.Graph.X[-1] = 0.0;
			Graph.PeAnnotation.Graph.Y[-1] = 0.0;
			Graph.PeAnnotation.Graph.Type[-1] = 0;
			Graph.PeAnnotation.Graph.Text[-1] = "0";
			Graph.PeAnnotation.Graph.Color[-1] = Color.White;
			GigaChart.ClearLineAnnotations(Graph);
			FormTransect.SetupCrossSectionChart(Graph);
			Graph.PeString.XAxisLabel = Localizer2.GetLocalizedString("3217");
			Graph.PeString.YAxisLabel = Localizer2.GetLocalizedString("495");
			Graph.PeString.MainTitle = "";
			Graph.PeString.SubTitle = Localizer2.GetLocalizedString("1476") + " " + averageProfile.TransectName;
			// Each profile is one subset and every subset gets the longest point count; e.g. 5, 8
			// and 6 points give 8 per subset and 24 values in all.
			int subsetCount = profiles.Count;
			int pointCount = averageProfile.Stations.Count;
			for (int i = 0; i < profiles.Count; i++)
			{
				if (profiles[i].Stations.Count > pointCount)
				{
					pointCount = profiles[i].Stations.Count;
				}
			}
			int total = subsetCount * pointCount;
			float[] xValues = new float[total];
			float[] yValues = new float[total];
			Graph.PeData.Subsets = subsetCount;
			Graph.PeData.Points = pointCount;
			int index = -1;
			int subset = 0;
			float minX;
			float maxX;
			// Ranges start from the first point of profiles[0] and widen over every plotted point;
			// padding values are left out.
			maxX = (minX = (float)profiles[0].Stations[0]);
			float minY;
			float maxY;
			maxY = (minY = (float)profiles[0].Elevations[0]);
			for (int i = 0; i < profiles.Count; i++, subset++)
			{
				Graph.PePlot.SubsetLineTypes[subset] = LineType.ThinSolid;
				Graph.PePlot.SubsetPointTypes[subset] = PointType.Dot;
				if (i == 0)
				{
					Graph.PeColor.SubsetColors[subset] = Color.Black;
					Graph.PePlot.SubsetLineTypes[subset] = LineType.MediumSolid;
				}
				else
				{
					Graph.PeColor.SubsetColors[subset] = Color.Gray;
				}
				Graph.PeString.SubsetLabels[subset] = profiles[i].TransectName;
				int j = 0;
				for (; j < profiles[i].Stations.Count; j++)
				{
					if (j >= pointCount)
					{
						break;
					}
					index++;
					xValues[index] = (float)profiles[i].Stations[j];
					yValues[index] = (float)profiles[i].Elevations[j];
					if (minX > xValues[index])
					{
						minX = xValues[index];
					}
					if (maxX < xValues[index])
					{
						maxX = xValues[index];
					}
					if (minY > yValues[index])
					{
						minY = yValues[index];
					}
					if (maxY < yValues[index])
					{
						maxY = yValues[index];
					}
				}
				// Shorter profiles fill their remaining slots with -99999 so that each subset
				// starts at a fixed offset of subset * pointCount.
				while (j < pointCount)
				{
					index++;
					if (index >= total)
					{
						break;
					}
					xValues[index] = -99999f;
					yValues[index] = -99999f;
					j++;
				}
			}
			// Passes the packed X and Y arrays to the chart in one call each, rather than value by
			// value.
			Api.PEvsetW(Graph.PeSpecial.HObject, 2135, xValues, total);
			Api.PEvsetW(Graph.PeSpecial.HObject, 2140, yValues, total);
			Graph.PeGrid.WorkingAxis = 0;
			Graph.PePlot.Method = SGraphPlottingMethod.Line;
			// Adds 10% on each side of the X range (and of Y below); e.g. 0..100 becomes -10..110.
			// A flat range keeps the automatic scale.
			float margin = (maxX - minX) / 10f;
			if (margin > 0f)
			{
				maxX += margin;
				minX -= margin;
				Graph.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
				Graph.PeGrid.Configure.ManualMaxX = maxX;
				Graph.PeGrid.Configure.ManualMinX = minX;
			}
			margin = (maxY - minY) / 10f;
			if (margin > 0f)
			{
				maxY += margin;
				minY -= margin;
				Graph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
				Graph.PeGrid.Configure.ManualMaxY = maxY;
				Graph.PeGrid.Configure.ManualMinY = minY;
			}
			int annotation = 0;
			for (int i = 0; i < profiles.Count; i++)
			{
				for (int k = profiles[i].LeftBankIndex; k <= profiles[i].RightBankIndex; k++)
				{
					Graph.PeAnnotation.Graph.X[annotation] = (float)profiles[i].Stations[k];
					Graph.PeAnnotation.Graph.Y[annotation] = (float)profiles[i].Elevations[k];
					// The left bank point gets a different annotation type for the average than
					// for the sources; every later point up to the right bank shares one type.
					if (k == profiles[i].LeftBankIndex)
					{
						if (i == 0)
						{
							Graph.PeAnnotation.Graph.Type[annotation] = 44;
						}
						else
						{
							Graph.PeAnnotation.Graph.Type[annotation] = 38;
						}
					}
					else
					{
						Graph.PeAnnotation.Graph.Type[annotation] = 45;
					}
					Graph.PeAnnotation.Graph.Color[annotation] = Color.Blue;
					Graph.PeAnnotation.Graph.Text[annotation] = "";
					annotation++;
				}
			}
			if (lstTransect.SelectedIndex >= 0)
			{
				// The list holds source IDs only, so the selected entry is matched to a profile by
				// case-insensitive trimmed name; the average is never highlighted this way.
				string selectedName = lstTransect.Items[lstTransect.SelectedIndex].Text;
				int selected;
				for (selected = 0; selected < profiles.Count; selected++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(selectedName, profiles[selected].TransectName))
					{
						break;
					}
				}
				if (selected < profiles.Count)
				{
					if (profiles[selected].HasLeftBank)
					{
						// Marks the points from the first station through the left bank, with
						// distinct types for the first and last of the run.
						for (int l = 0; l <= profiles[selected].LeftBankIndex; l++)
						{
							Graph.PeAnnotation.Graph.X[annotation] = (float)profiles[selected].Stations[l];
							Graph.PeAnnotation.Graph.Y[annotation] = (float)profiles[selected].Elevations[l];
							if (l == 0)
							{
								Graph.PeAnnotation.Graph.Type[annotation] = 74;
							}
							else if (l == profiles[selected].LeftBankIndex)
							{
								Graph.PeAnnotation.Graph.Type[annotation] = 77;
							}
							else
							{
								Graph.PeAnnotation.Graph.Type[annotation] = 75;
							}
							Graph.PeAnnotation.Graph.Color[annotation] = Color.Red;
							Graph.PeAnnotation.Graph.Text[annotation] = "";
							annotation++;
						}
					}
					if (profiles[selected].HasRightBank)
					{
						// Marks the points from the right bank to the last station, with distinct
						// types for the first and last of the run.
						for (int l = profiles[selected].RightBankIndex; l < profiles[selected].Stations.Count; l++)
						{
							Graph.PeAnnotation.Graph.X[annotation] = (float)profiles[selected].Stations[l];
							Graph.PeAnnotation.Graph.Y[annotation] = (float)profiles[selected].Elevations[l];
							if (l == profiles[selected].RightBankIndex)
							{
								Graph.PeAnnotation.Graph.Type[annotation] = 74;
							}
							else if (l == profiles[selected].Stations.Count - 1)
							{
								Graph.PeAnnotation.Graph.Type[annotation] = 77;
							}
							else
							{
								Graph.PeAnnotation.Graph.Type[annotation] = 75;
							}
							Graph.PeAnnotation.Graph.Color[annotation] = Color.Red;
							Graph.PeAnnotation.Graph.Text[annotation] = "";
							annotation++;
						}
					}
				}
			}
			Graph.PeFunction.ReinitializeResetImage();
			Graph.Refresh();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		return true;
	}

	private void chkShortestBank_CheckedChanged(object sender, EventArgs e)
	{
		// Rebuilds the average in place with the new truncate setting and then redraws.
		BuildAverage(false);
		RefreshGraph();
	}

	/// <summary>
	/// Renames the result and the chart's average subset as the user types; before the first build
	/// resultTransect is null and nothing changes. A blank name triggers ValidateName's message.
	/// </summary>
	private void txtName_TextChanged(object sender, EventArgs e)
	{
		if (ValidateName() && resultTransect != null)
		{
			resultTransect.ID = txtName.Text.Trim();
			// The untrimmed text goes to the chart label, while the ID keeps the trimmed text.
			profiles[0].TransectName = txtName.Text;
			RefreshGraph();
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		// Leaving accepted false makes FormClosing report Cancel.
		resultTransect = null;
		Close();
	}

	private void FormAverageTransects_KeyUp(object sender, KeyEventArgs e)
	{
		// KeyPreview is on, so Escape cancels the same way as the Cancel button.
		if (e.KeyCode == Keys.Escape)
		{
			resultTransect = null;
			Close();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout; the list starts in multi-select mode until Shown switches it to single
	/// selection.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
		this.lblList = new System.Windows.Forms.Label();
		this.Graph = new Gigasoft.ProEssentials.Pesgo();
		this.lstTransect = new ThemedListBox();
		this.txtName = new CaptionTextBox();
		this.lblName = new System.Windows.Forms.Label();
		this.chkUpdateConduits = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkDeleteSource = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.chkShortestBank = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.SuspendLayout();
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(639, 372);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 8;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.UseVisualStyleBackColor = false;
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
		// 
		// btnOK
		// 
		this.btnOK.Location = new System.Drawing.Point(558, 372);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 7;
		this.btnOK.Text = "&OK";
		this.btnOK.UseVisualStyleBackColor = false;
		this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		// 
		// lblList
		// 
		this.lblList.AutoSize = true;
		this.lblList.Location = new System.Drawing.Point(16, 86);
		this.lblList.Name = "lblList";
		this.lblList.Size = new System.Drawing.Size(90, 13);
		this.lblList.TabIndex = 35;
		this.lblList.Text = "Source transects:";
		// 
		// Graph
		// 
		this.Graph.Location = new System.Drawing.Point(230, 12);
		this.Graph.Name = "Graph";
		this.Graph.Size = new System.Drawing.Size(505, 354);
		this.Graph.TabIndex = 6;
		this.Graph.TabStop = false;
		// 
		// lstTransect
		// 
		this.lstTransect.ColumnOnLeft = false;
		this.lstTransect.Location = new System.Drawing.Point(19, 102);
		this.lstTransect.Name = "lstTransect";
		this.lstTransect.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
		this.lstTransect.Size = new System.Drawing.Size(175, 186);
		this.lstTransect.TabIndex = 2;
		this.lstTransect.SelectedIndexChanged += new System.EventHandler(this.lstTransect_SelectedIndexChanged);
		// 
		// txtName
		// 
		this.txtName.Location = new System.Drawing.Point(19, 48);
		this.txtName.Name = "txtName";
		this.txtName.Size = new System.Drawing.Size(175, 18);
		this.txtName.TabIndex = 1;
		this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
		// 
		// lblName
		// 
		this.lblName.AutoSize = true;
		this.lblName.Location = new System.Drawing.Point(16, 32);
		this.lblName.Name = "lblName";
		this.lblName.Size = new System.Drawing.Size(102, 13);
		this.lblName.TabIndex = 40;
		this.lblName.Text = "New transect name:";
		// 
		// chkUpdateConduits
		// 
		this.chkUpdateConduits.ButtonProperties.BorderOffset = 2;
		this.chkUpdateConduits.Location = new System.Drawing.Point(19, 320);
		this.chkUpdateConduits.Name = "chkUpdateConduits";
		this.chkUpdateConduits.Size = new System.Drawing.Size(215, 20);
		this.chkUpdateConduits.TabIndex = 4;
		this.chkUpdateConduits.Text = "Update linked conduits";
		// 
		// chkDeleteSource
		// 
		this.chkDeleteSource.ButtonProperties.BorderOffset = 2;
		this.chkDeleteSource.Location = new System.Drawing.Point(19, 294);
		this.chkDeleteSource.Name = "chkDeleteSource";
		this.chkDeleteSource.Size = new System.Drawing.Size(215, 20);
		this.chkDeleteSource.TabIndex = 3;
		this.chkDeleteSource.Text = "Delete source transects";
		// 
		// chkShortestBank
		// 
		this.chkShortestBank.ButtonProperties.BorderOffset = 2;
		this.chkShortestBank.Checked = true;
		this.chkShortestBank.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chkShortestBank.Location = new System.Drawing.Point(19, 346);
		this.chkShortestBank.Name = "chkShortestBank";
		this.chkShortestBank.Size = new System.Drawing.Size(215, 20);
		this.chkShortestBank.TabIndex = 5;
		this.chkShortestBank.Text = "Truncate to the shortest bank";
		this.chkShortestBank.CheckedChanged += new System.EventHandler(this.chkShortestBank_CheckedChanged);
		// 
		// FormAverageTransects
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(734, 408);
		this.Controls.Add(this.chkShortestBank);
		this.Controls.Add(this.chkDeleteSource);
		this.Controls.Add(this.chkUpdateConduits);
		this.Controls.Add(this.txtName);
		this.Controls.Add(this.lblName);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.lblList);
		this.Controls.Add(this.Graph);
		this.Controls.Add(this.lstTransect);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		this.KeyPreview = true;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "FormAverageTransects";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Average Transects";
		this.Load += new System.EventHandler(this.FormAverageTransects_Load);
		this.Shown += new System.EventHandler(this.FormAverageTransects_Shown);
		this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormAverageTransects_KeyUp);
		this.ResumeLayout(false);
		this.PerformLayout();

	}
}
