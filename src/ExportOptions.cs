using PCSWMM;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

/// <summary>
/// Options of a map image export (size, resolution, JPEG quality, world file, transparency), with
/// the ExportSettings they are kept in.
/// </summary>
internal class ExportOptions : UserControl
{
	/// <summary>Settings of one map image export, and the export itself.</summary>
	internal class ExportSettings
	{
		/// <summary>Image width and height in pixels.</summary>
		internal int int_0;
		internal int int_1;
		/// <summary>Resolution (DPI).</summary>
		internal int int_2;
		/// <summary>JPEG quality, percent.</summary>
		internal int int_3;
		/// <summary>Hours of radar frames to export.</summary>
		internal int int_4;
		internal bool bool_0;
		/// <summary>Keep the map's proportions: the height follows the width.</summary>
		internal bool bool_1;
		/// <summary>Use the map's current scale.</summary>
		internal bool bool_2;
		/// <summary>Write a world file beside the image.</summary>
		internal bool bool_3;
		/// <summary>Transparent background.</summary>
		internal bool bool_4;
		internal bool bool_5;
		/// <summary>Export the radar frames, and only the new ones.</summary>
		internal bool bool_6;
		internal bool bool_7;
		internal bool ExportPoints;
		private bool jpeg;

		internal ExportSettings(int width, int height)
		{
			int_0 = width;
			int_1 = height;
			int_2 = 96;
			int_3 = 90;
			int_4 = 2;
			bool_1 = true;
			bool_2 = true;
			bool_7 = true;
		}

		internal int Width { get => int_0; set => int_0 = value; }
		internal int Height { get => int_1; set => int_1 = value; }
		internal int Dpi { get => int_2; set => int_2 = value; }
		internal bool SaveWorldFile { get => bool_3; set => bool_3 = value; }
		internal bool EnableWorldFile => bool_3;
		internal bool Transparent { get => bool_4; set => bool_4 = value; }
		internal int MapWidth { get => int_0; set => int_0 = value; }
		internal int MapHeight { get => int_1; set => int_1 = value; }
		internal bool UserSpecifiedDpi { get => bool_0; set => bool_0 = value; }
		internal bool AutoFeatureScale { get => bool_2; set => bool_2 = value; }
		internal bool GeoReference { get => bool_3; set => bool_3 = value; }
		internal bool RecordSetting { get => bool_5; set => bool_5 = value; }
		internal bool ExportRadar { get => bool_6; set => bool_6 = value; }
		internal bool NewRadarOnly { get => bool_7; set => bool_7 = value; }
		internal int RadarHours { get => int_4; set => int_4 = value; }

		internal void SetJpeg(bool value)
		{
			jpeg = value;
		}

		internal void method_1(bool value) => SetJpeg(value);

		internal bool IsJpeg() => jpeg;

		internal void method_2(TGIS_ViewerWnd viewer, string path, bool overwrite) => Export(viewer, path, overwrite);

		internal ExportSettings Clone()
		{
			return (ExportSettings)MemberwiseClone();
		}

		/// <summary>
		/// Renders the visible map into the image file at the set size and resolution, and writes
		/// the world file (extension + "w", e.g. .pgw) when asked. An existing file is deleted first
		/// when overwrite is set.
		/// </summary>
		internal void Export(TGIS_ViewerWnd viewer, string path, bool overwrite)
		{
			if (overwrite && File.Exists(path))
			{
				File.Delete(path);
			}
			TGIS_Extent extent = viewer.VisibleExtent;
			int width = Math.Max(1, int_0);
			int height = bool_1 ? 0 : Math.Max(1, int_1);
			if (height == 0)
			{
				height = (int)Math.Round(Math.Abs(extent.YMax - extent.YMin) * width / Math.Abs(extent.XMax - extent.XMin));
			}
			else
			{
				extent.XMax = extent.XMin + Math.Abs(extent.YMax - extent.YMin) * width / height;
			}
			new ImageExporter(viewer).ExportLayerToImage(path, extent, width, height, Math.Max(1, int_2), jpeg ? int_3 : 0);
			if (bool_3)
			{
				WriteWorldFile(path, extent, width, height);
			}
		}

		private static void WriteWorldFile(string path, TGIS_Extent extent, int width, int height)
		{
			string extension = Path.GetExtension(path);
			string worldExtension = (extension.Length >= 3) ? ("." + extension[1] + extension[extension.Length - 1] + "w") : ".wld";
			double sizeX = (extent.XMax - extent.XMin) / width;
			double sizeY = (extent.YMax - extent.YMin) / height;
			using (StreamWriter writer = new StreamWriter(Path.ChangeExtension(path, worldExtension)))
			{
				writer.WriteLine(sizeX.ToString(CultureInfo.InvariantCulture));
				writer.WriteLine("0");
				writer.WriteLine("0");
				writer.WriteLine((-sizeY).ToString(CultureInfo.InvariantCulture));
				writer.WriteLine((extent.XMin + sizeX / 2.0).ToString(CultureInfo.InvariantCulture));
				writer.WriteLine((extent.YMax - sizeY / 2.0).ToString(CultureInfo.InvariantCulture));
			}
		}
	}

	private NumericUpDown numWidth;
	private NumericUpDown numHeight;
	private NumericUpDown numDpi;
	private NumericUpDown numQuality;
	private CheckBox chkProportions;
	private CheckBox chkWorldFile;
	private CheckBox chkTransparent;
	private FormMain formMain;
	private double aspect = 1.0;

	internal ExportSettings Settings;

	/// <summary>Set for a raster layer export: the image keeps the map's proportions.</summary>
	internal bool bool_1;

	internal ExportSettings gclass111_0 { get => Settings; set => Settings = value; }

	public ExportOptions()
	{
		numWidth = CreateNumber(8, 1, 20000);
		numHeight = CreateNumber(36, 1, 20000);
		numDpi = CreateNumber(64, 10, 2400);
		numQuality = CreateNumber(92, 1, 100);
		chkProportions = CreateCheck(120);
		chkWorldFile = CreateCheck(146);
		chkTransparent = CreateCheck(172);
		numWidth.ValueChanged += delegate
		{
			if (chkProportions.Checked)
			{
				numHeight.Value = Math.Max(numHeight.Minimum, Math.Min(numHeight.Maximum, (decimal)Math.Round((double)numWidth.Value * aspect)));
			}
		};
		chkProportions.CheckedChanged += delegate { numHeight.Enabled = !chkProportions.Checked; };
		Size = new Size(273, 391);
	}

	private NumericUpDown CreateNumber(int top, int minimum, int maximum)
	{
		NumericUpDown number = new NumericUpDown();
		number.Location = new Point(8, top);
		number.Size = new Size(100, 20);
		number.Minimum = minimum;
		number.Maximum = maximum;
		Controls.Add(number);
		return number;
	}

	private CheckBox CreateCheck(int top)
	{
		CheckBox check = new CheckBox();
		check.Location = new Point(8, top);
		check.Size = new Size(250, 20);
		Controls.Add(check);
		return check;
	}

	private static decimal Clamp(NumericUpDown number, int value)
	{
		return Math.Max(number.Minimum, Math.Min(number.Maximum, value));
	}

	internal void LoadOptions(FormMain owner)
	{
		formMain = owner;
		if (Settings == null)
		{
			Settings = new ExportSettings(owner.GisViewer.Width, owner.GisViewer.Height);
		}
		if (owner.GisViewer.Width > 0)
		{
			aspect = (double)owner.GisViewer.Height / owner.GisViewer.Width;
		}
		numWidth.Value = Clamp(numWidth, Settings.int_0);
		numHeight.Value = Clamp(numHeight, Settings.int_1);
		numDpi.Value = Clamp(numDpi, Settings.int_2);
		numQuality.Value = Clamp(numQuality, Settings.int_3);
		numQuality.Enabled = Settings.IsJpeg();
		chkProportions.Checked = Settings.bool_1 || bool_1;
		chkProportions.Enabled = !bool_1;
		numHeight.Enabled = !chkProportions.Checked;
		chkWorldFile.Checked = Settings.bool_3;
		chkTransparent.Checked = Settings.bool_4;
	}

	internal bool ValidateOptions()
	{
		return numWidth.Value > 0 && (chkProportions.Checked || numHeight.Value > 0) && numDpi.Value > 0;
	}

	internal void ApplyOptions()
	{
		Settings.int_0 = (int)numWidth.Value;
		Settings.int_1 = (int)numHeight.Value;
		Settings.int_2 = (int)numDpi.Value;
		Settings.int_3 = (int)numQuality.Value;
		Settings.bool_1 = chkProportions.Checked;
		Settings.bool_3 = chkWorldFile.Checked;
		Settings.bool_4 = chkTransparent.Checked;
	}
}
