/*
 * Dialog for the radar rainfall settings, plus the static tables and file helpers that other code
 * reads. The constructor copies the radar manager's current coefficients and gauge interval into
 * the boxes. Picking a preset overwrites the two coefficient boxes. OK validates the values,
 * writes them back to the manager, saves them and closes. SaveDefaults and LoadOptions share the
 * three key constants and the invariant culture, so a file of key=value lines written by one reads
 * back through the other.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

// Form of the program's own, written from its callers: the radar rainfall options (the Z-R
// relation and the gauge interval), the radar station and state tables, and the exporter's
// configuration file.
public class FormOptions : Form
{
	/// <summary>Names of the Z-R relation presets; presetCoefficients holds their a and b, row for row.</summary>
	internal static readonly string[] presetNames = new string[]
	{
		"Marshall-Palmer (Z = 200R^1.6)",
		"WSR-88D Convective (Z = 300R^1.4)",
		"Rosenfeld Tropical (Z = 250R^1.2)",
		"East-Cool Stratiform (Z = 130R^2.0)",
		"West-Cool Stratiform (Z = 75R^2.0)"
	};

	/// <summary>
	/// Must keep the same row count and order as presetNames, because the preset list's
	/// SelectedIndex is used directly as the row here. Column 0 goes into the a box and column 1
	/// into the b box; for example, row 1 gives a = 300 and b = 1.4.
	/// </summary>
	internal static readonly string[,] presetCoefficients = new string[,]
	{
		{ "200", "1.6" },
		{ "300", "1.4" },
		{ "250", "1.2" },
		{ "130", "2.0" },
		{ "75", "2.0" }
	};

	/// <summary>NEXRAD stations of the contiguous states and Alaska (a subset of the network): code, place, state.</summary>
	internal static readonly string[,] RadarStations = new string[,]
	{
		{ "kabr", "Aberdeen", "SD" }, { "kenx", "Albany", "NY" }, { "kabx", "Albuquerque", "NM" }, { "kama", "Amarillo", "TX" },
		{ "pahg", "Anchorage", "AK" }, { "kffc", "Atlanta", "GA" }, { "kewx", "Austin/San Antonio", "TX" }, { "kbbx", "Beale AFB", "CA" },
		{ "kblx", "Billings", "MT" }, { "kbgm", "Binghamton", "NY" }, { "kbmx", "Birmingham", "AL" }, { "kbis", "Bismarck", "ND" },
		{ "kcbx", "Boise", "ID" }, { "kbox", "Boston", "MA" }, { "kbro", "Brownsville", "TX" }, { "kbuf", "Buffalo", "NY" },
		{ "kcxx", "Burlington", "VT" }, { "kclx", "Charleston", "SC" }, { "krlx", "Charleston", "WV" }, { "kcys", "Cheyenne", "WY" },
		{ "klot", "Chicago", "IL" }, { "kiln", "Cincinnati", "OH" }, { "kcle", "Cleveland", "OH" }, { "kcae", "Columbia", "SC" },
		{ "kgwx", "Columbus AFB", "MS" }, { "kcrp", "Corpus Christi", "TX" }, { "kfws", "Dallas/Ft. Worth", "TX" }, { "kdvn", "Davenport", "IA" },
		{ "kftg", "Denver", "CO" }, { "kdmx", "Des Moines", "IA" }, { "kdtx", "Detroit", "MI" }, { "kddc", "Dodge City", "KS" },
		{ "kdox", "Dover AFB", "DE" }, { "kdlh", "Duluth", "MN" }, { "kepz", "El Paso", "TX" }, { "klrx", "Elko", "NV" },
		{ "kbhx", "Eureka", "CA" }, { "kvwx", "Evansville", "IN" }, { "kfsx", "Flagstaff", "AZ" }, { "kapx", "Gaylord", "MI" },
		{ "kggw", "Glasgow", "MT" }, { "kgld", "Goodland", "KS" }, { "kmvx", "Grand Forks", "ND" }, { "kgjx", "Grand Junction", "CO" },
		{ "kgrr", "Grand Rapids", "MI" }, { "ktfx", "Great Falls", "MT" }, { "kgrb", "Green Bay", "WI" }, { "kgsp", "Greer", "SC" },
		{ "kuex", "Hastings", "NE" }, { "khgx", "Houston", "TX" }, { "kind", "Indianapolis", "IN" }, { "kjan", "Jackson", "MS" },
		{ "kjkl", "Jackson", "KY" }, { "kjax", "Jacksonville", "FL" }, { "keax", "Kansas City", "MO" }, { "kbyx", "Key West", "FL" },
		{ "kmrx", "Knoxville", "TN" }, { "karx", "La Crosse", "WI" }, { "klch", "Lake Charles", "LA" }, { "kesx", "Las Vegas", "NV" },
		{ "kilx", "Lincoln", "IL" }, { "klzk", "Little Rock", "AR" }, { "kvtx", "Los Angeles", "CA" }, { "klvx", "Louisville", "KY" },
		{ "klbb", "Lubbock", "TX" }, { "kmqt", "Marquette", "MI" }, { "kmax", "Medford", "OR" }, { "kmlb", "Melbourne", "FL" },
		{ "knqa", "Memphis", "TN" }, { "kamx", "Miami", "FL" }, { "kmaf", "Midland/Odessa", "TX" }, { "kmkx", "Milwaukee", "WI" },
		{ "kmpx", "Minneapolis", "MN" }, { "kmbx", "Minot AFB", "ND" }, { "kmsx", "Missoula", "MT" }, { "kmob", "Mobile", "AL" },
		{ "kmhx", "Morehead City", "NC" }, { "kohx", "Nashville", "TN" }, { "klix", "New Orleans", "LA" }, { "kokx", "New York City", "NY" },
		{ "kakq", "Norfolk", "VA" }, { "klnx", "North Platte", "NE" }, { "kiwx", "North Webster", "IN" }, { "ktlx", "Oklahoma City", "OK" },
		{ "koax", "Omaha", "NE" }, { "kpah", "Paducah", "KY" }, { "kpdt", "Pendleton", "OR" }, { "kdix", "Philadelphia", "PA" },
		{ "kiwa", "Phoenix", "AZ" }, { "kpbz", "Pittsburgh", "PA" }, { "kgyx", "Portland", "ME" }, { "krtx", "Portland", "OR" },
		{ "kpux", "Pueblo", "CO" }, { "krax", "Raleigh/Durham", "NC" }, { "kudx", "Rapid City", "SD" }, { "krgx", "Reno", "NV" },
		{ "kriw", "Riverton", "WY" }, { "kfcx", "Roanoke", "VA" }, { "kdax", "Sacramento", "CA" }, { "kmtx", "Salt Lake City", "UT" },
		{ "ksjt", "San Angelo", "TX" }, { "knkx", "San Diego", "CA" }, { "kmux", "San Francisco", "CA" }, { "khnx", "San Joaquin Valley", "CA" },
		{ "ksox", "Santa Ana Mountains", "CA" }, { "katx", "Seattle", "WA" }, { "kshv", "Shreveport", "LA" }, { "kfsd", "Sioux Falls", "SD" },
		{ "kotx", "Spokane", "WA" }, { "ksgf", "Springfield", "MO" }, { "klsx", "St. Louis", "MO" }, { "kccx", "State College", "PA" },
		{ "klwx", "Sterling", "VA" }, { "ktlh", "Tallahassee", "FL" }, { "ktbw", "Tampa", "FL" }, { "ktwx", "Topeka", "KS" },
		{ "kemx", "Tucson", "AZ" }, { "kinx", "Tulsa", "OK" }, { "kvnx", "Vance AFB", "OK" }, { "kict", "Wichita", "KS" },
		{ "kltx", "Wilmington", "NC" }, { "kyux", "Yuma", "AZ" }
	};

	/// <summary>The station table as the radar file import reads it.</summary>
	internal static readonly string[,] string_9 = FormOptions.RadarStations;

	/// <summary>States by name, with their postal codes.</summary>
	internal static readonly string[,] StateCodes = new string[,]
	{
		{ "Alabama", "AL" }, { "Alaska", "AK" }, { "Arizona", "AZ" }, { "Arkansas", "AR" }, { "California", "CA" },
		{ "Colorado", "CO" }, { "Connecticut", "CT" }, { "Delaware", "DE" }, { "Florida", "FL" }, { "Georgia", "GA" },
		{ "Hawaii", "HI" }, { "Idaho", "ID" }, { "Illinois", "IL" }, { "Indiana", "IN" }, { "Iowa", "IA" },
		{ "Kansas", "KS" }, { "Kentucky", "KY" }, { "Louisiana", "LA" }, { "Maine", "ME" }, { "Maryland", "MD" },
		{ "Massachusetts", "MA" }, { "Michigan", "MI" }, { "Minnesota", "MN" }, { "Mississippi", "MS" }, { "Missouri", "MO" },
		{ "Montana", "MT" }, { "Nebraska", "NE" }, { "Nevada", "NV" }, { "New Hampshire", "NH" }, { "New Jersey", "NJ" },
		{ "New Mexico", "NM" }, { "New York", "NY" }, { "North Carolina", "NC" }, { "North Dakota", "ND" }, { "Ohio", "OH" },
		{ "Oklahoma", "OK" }, { "Oregon", "OR" }, { "Pennsylvania", "PA" }, { "Rhode Island", "RI" }, { "South Carolina", "SC" },
		{ "South Dakota", "SD" }, { "Tennessee", "TN" }, { "Texas", "TX" }, { "Utah", "UT" }, { "Vermont", "VT" },
		{ "Virginia", "VA" }, { "Washington", "WA" }, { "West Virginia", "WV" }, { "Wisconsin", "WI" }, { "Wyoming", "WY" }
	};

	/// <summary>
	/// These keys name the lines of the configuration file. SaveDefaults writes them and
	/// LoadOptions matches them exactly, so renaming one makes files written with the old name load
	/// without that setting.
	/// </summary>
	private const string CoefficientAKey = "zr.a";

	private const string CoefficientBKey = "zr.b";

	private const string GageIntervalKey = "gauge.interval";

	private readonly FormMain formMain;

	private ComboBox cmbPreset;

	private TextBox txtA;

	private TextBox txtB;

	private NumericUpDown numInterval;

	/// <summary>Whether the caller's refresh goes on once the options are closed.</summary>
	internal bool ResumeRefresh;

	public FormOptions(FormMain mainForm)
	{
		this.formMain = mainForm;
		this.Owner = mainForm;
		this.Text = "Radar Options";
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new Size(380, 170);
		// DropDownList stops free text. No item is selected at start, so the boxes keep the
		// manager's current values until a preset is picked.
		this.cmbPreset = new ComboBox { Location = new Point(120, 12), Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
		this.cmbPreset.Items.AddRange(FormOptions.presetNames);
		this.cmbPreset.SelectedIndexChanged += new EventHandler(this.cmbPreset_SelectedIndexChanged);
		this.txtA = new TextBox { Location = new Point(120, 42), Width = 80 };
		this.txtB = new TextBox { Location = new Point(290, 42), Width = 80 };
		this.numInterval = new NumericUpDown { Location = new Point(120, 72), Width = 80, Minimum = 5, Maximum = 60 };
		Button btnOK = new Button { Text = "OK", Location = new Point(214, 132) };
		btnOK.Click += new EventHandler(this.btnOK_Click);
		Button btnCancel = new Button { Text = "Cancel", Location = new Point(296, 132), DialogResult = DialogResult.Cancel };
		// Cancel both returns DialogResult.Cancel and calls Close, so it ends the dialog whether
		// it was shown modally or not; nothing is written to the manager.
		btnCancel.Click += delegate { this.Close(); };
		this.Controls.AddRange(new Control[]
		{
			new Label { Text = "Z-R relation", Location = new Point(8, 15), AutoSize = true },
			new Label { Text = "a", Location = new Point(8, 45), AutoSize = true },
			new Label { Text = "b", Location = new Point(220, 45), AutoSize = true },
			new Label { Text = "Gauge interval (min)", Location = new Point(8, 75), AutoSize = true },
			this.cmbPreset, this.txtA, this.txtB, this.numInterval, btnOK, btnCancel
		});
		// Escape triggers Cancel. No AcceptButton is set, so Enter does not press OK.
		this.CancelButton = btnCancel;
		RadarDataManager radar = mainForm.RadarManager;
		// a and b are shown in the current culture; for example, 1.6 appears as 1,6 on a system
		// that uses a comma as decimal separator.
		this.txtA.Text = radar.ScaleFactor.ToString(CultureInfo.CurrentCulture);
		this.txtB.Text = radar.BaseArea.ToString(CultureInfo.CurrentCulture);
		// NumericUpDown throws if Value lies outside Minimum..Maximum, so the stored interval is
		// clamped first: 90 becomes 60 and 0 becomes 5.
		this.numInterval.Value = Math.Max(5, Math.Min(60, radar.GageInterval));
	}

	private void cmbPreset_SelectedIndexChanged(object sender, EventArgs e)
	{
		int index = this.cmbPreset.SelectedIndex;
		// SelectedIndex is -1 when nothing is selected, which leaves the boxes as they are.
		if (index >= 0)
		{
			this.txtA.Text = FormOptions.presetCoefficients[index, 0];
			this.txtB.Text = FormOptions.presetCoefficients[index, 1];
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		double a = AppHelpers.ParseDoubleOrZero(this.txtA.Text);
		double b = AppHelpers.ParseDoubleOrZero(this.txtB.Text);
		// Text that yields zero or less is rejected, so negative coefficients are refused as well.
		// The dialog then stays open and the manager is unchanged.
		if (a <= 0.0 || b <= 0.0)
		{
			FormMessage.ShowTextWithIcon("The Z-R coefficients must be greater than zero.", MessageBoxIcon.Hand);
			return;
		}
		RadarDataManager radar = this.formMain.RadarManager;
		radar.ScaleFactor = a;
		radar.BaseArea = b;
		// The cast drops any fraction of the decimal Value; the range 5 to 60 always fits an int.
		radar.GageInterval = (int)this.numInterval.Value;
		// The manager's own settings are saved first, then the same values go to the path
		// GetDataFolder returns. If either write throws, Close is not reached.
		radar.SaveSettings();
		FormOptions.SaveDefaults(radar.GetDataFolder(), radar);
		this.Close();
	}

	/// <summary>
	/// Checks that a time step box holds a whole number of minutes greater than zero.
	/// </summary>
	internal static bool IsValidTimeStep(Control box, bool showMessage)
	{
		int value;
		// Surrounding spaces are trimmed, so " 15 " passes; "0", "-5", "2.5" and empty text fail.
		if (int.TryParse(box.Text.Trim(), out value) && value > 0)
		{
			return true;
		}
		// With showMessage false the check is silent, for callers that only test the value. With
		// it true, the message is shown and focus goes back to the box so the user can correct it.
		if (showMessage)
		{
			FormMessage.ShowTextWithIcon("The time step must be a whole number of minutes greater than zero.", MessageBoxIcon.Hand);
			box.Focus();
		}
		return false;
	}

	/// <summary>
	/// Writes the exporter's configuration file (the Z-R coefficients and the gauge interval).
	/// </summary>
	internal static void SaveDefaults(string path, RadarDataManager radar)
	{
		// WriteAllLines creates or overwrites the whole file with one key=value line per setting.
		// The invariant culture keeps a '.' decimal point, as in "zr.b=1.6", so LoadOptions reads
		// it back on any locale.
		File.WriteAllLines(path, new string[]
		{
			CoefficientAKey + "=" + radar.ScaleFactor.ToString(CultureInfo.InvariantCulture),
			CoefficientBKey + "=" + radar.BaseArea.ToString(CultureInfo.InvariantCulture),
			GageIntervalKey + "=" + radar.GageInterval.ToString(CultureInfo.InvariantCulture)
		});
	}

	internal static void CreateDefaultFile(string path, RadarDataManager radar)
	{
		// A new file starts from the manager's current values, with the same three lines that
		// SaveDefaults writes.
		FormOptions.SaveDefaults(path, radar);
	}

	/// <summary>
	/// Reads the exporter's configuration file back into the radar settings.
	/// </summary>
	internal static void LoadOptions(string path, RadarDataManager radar)
	{
		// A missing or unreadable file throws before any setting changes, because all lines are
		// read before the loop assigns anything.
		foreach (string line in File.ReadAllLines(path))
		{
			int equals = line.IndexOf('=');
			// Lines with no '=' (index -1) or with '=' first (index 0, an empty key) are skipped.
			if (equals <= 0)
			{
				continue;
			}
			string key = line.Substring(0, equals).Trim();
			double value;
			// A value that does not parse as an invariant-culture number skips its line and leaves
			// that setting as it was. Unknown keys fall through all three tests and are ignored,
			// and a key repeated later in the file overwrites the earlier value.
			if (!double.TryParse(line.Substring(equals + 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				continue;
			}
			if (key == CoefficientAKey)
			{
				radar.ScaleFactor = value;
			}
			else if (key == CoefficientBKey)
			{
				radar.BaseArea = value;
			}
			else if (key == GageIntervalKey)
			{
				// The cast truncates toward zero, so 15.9 becomes 15. Unlike the dialog, this path
				// applies no 5 to 60 range check.
				radar.GageInterval = (int)value;
			}
		}
	}
}
