/*
 * Holds and edits the settings of a map image export. LoadOptions must run first: it creates the
 * settings when none are set and loads them into numeric boxes and check boxes. ApplyOptions then
 * writes the edited values back. ExportSettings.Export renders the viewer's visible extent to an
 * image, fitting either the height or the extent to the chosen size, and can write a world file.
 * Values the control does not show, such as the radar and JPEG flags, pass through ApplyOptions
 * untouched.
 */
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
		internal int imageWidth;
		internal int imageHeight;
		/// <summary>Resolution (DPI).</summary>
		internal int dpi;
		/// <summary>JPEG quality, percent.</summary>
		internal int jpegQuality;
		/// <summary>Hours of radar frames to export.</summary>
		internal int radarHours;
		/// <summary>
		/// Kept and cloned with the other settings, but not read by Export.
		/// </summary>
		internal bool userSpecifiedDpi;
		/// <summary>Keep the map's proportions: the height follows the width.</summary>
		internal bool keepProportions;
		/// <summary>Use the map's current scale.</summary>
		internal bool useMapScale;
		/// <summary>Write a world file beside the image.</summary>
		internal bool writeWorldFile;
		/// <summary>Transparent background.</summary>
		internal bool transparent;
		internal bool recordSetting;
		/// <summary>Export the radar frames, and only the new ones.</summary>
		internal bool exportRadar;
		internal bool newRadarOnly;
		internal bool ExportPoints;
		/// <summary>
		/// Changed only through SetJpeg; when it is false, Export passes a quality of 0 instead of
		/// jpegQuality.
		/// </summary>
		private bool jpeg;

		internal ExportSettings(int width, int height)
		{
			imageWidth = width;
			imageHeight = height;
			// Defaults are 96 DPI, 90 percent quality and 2 radar hours, with proportions kept,
			// the map scale used and only new radar frames exported.
			dpi = 96;
			jpegQuality = 90;
			radarHours = 2;
			keepProportions = true;
			useMapScale = true;
			newRadarOnly = true;
		}

		internal int Width { get => imageWidth; set => imageWidth = value; }
		internal int Height { get => imageHeight; set => imageHeight = value; }
		internal int Dpi { get => dpi; set => dpi = value; }
		internal bool SaveWorldFile { get => writeWorldFile; set => writeWorldFile = value; }
		internal bool EnableWorldFile => writeWorldFile;
		internal bool Transparent { get => transparent; set => transparent = value; }
		internal int MapWidth { get => imageWidth; set => imageWidth = value; }
		internal int MapHeight { get => imageHeight; set => imageHeight = value; }
		internal bool UserSpecifiedDpi { get => userSpecifiedDpi; set => userSpecifiedDpi = value; }
		internal bool AutoFeatureScale { get => useMapScale; set => useMapScale = value; }
		internal bool GeoReference { get => writeWorldFile; set => writeWorldFile = value; }
		internal bool RecordSetting { get => recordSetting; set => recordSetting = value; }
		internal bool ExportRadar { get => exportRadar; set => exportRadar = value; }
		internal bool NewRadarOnly { get => newRadarOnly; set => newRadarOnly = value; }
		internal int RadarHours { get => radarHours; set => radarHours = value; }

		internal void SetJpeg(bool value)
		{
			jpeg = value;
		}

		internal void SetJpegFormat(bool value) => SetJpeg(value);

		internal bool IsJpeg() => jpeg;

		internal void ExportImage(TGIS_ViewerWnd viewer, string path, bool overwrite) => Export(viewer, path, overwrite);

		internal ExportSettings Clone()
		{
			// A shallow copy is enough because every field is a value type, so the copy can change
			// without touching the original.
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
			// The width is held to at least one pixel.
			int width = Math.Max(1, imageWidth);
			int height = keepProportions ? 0 : Math.Max(1, imageHeight);
			// With proportions kept, the height follows the extent: an extent 1000 wide and 500
			// tall at width 800 gives a height of 400.
			if (height == 0)
			{
				height = (int)Math.Round(Math.Abs(extent.YMax - extent.YMin) * width / Math.Abs(extent.XMax - extent.XMin));
			}
			else
			{
				// Otherwise the extent's right edge moves so that its shape matches the pixel
				// size. For example, an extent 500 tall exported at 800 by 400 pixels gets XMax =
				// XMin + 1000. The world file uses this adjusted extent.
				extent.XMax = extent.XMin + Math.Abs(extent.YMax - extent.YMin) * width / height;
			}
			// The DPI is held to at least one, and a quality of 0 is passed for output that is not
			// JPEG.
			new ImageExporter(viewer).ExportLayerToImage(path, extent, width, height, Math.Max(1, dpi), jpeg ? jpegQuality : 0);
			if (writeWorldFile)
			{
				WriteWorldFile(path, extent, width, height);
			}
		}

		private static void WriteWorldFile(string path, TGIS_Extent extent, int width, int height)
		{
			string extension = Path.GetExtension(path);
			// The world file extension takes the first and last letters of the image extension
			// plus w, so .png gives .pgw and .tif gives .tfw. An extension shorter than three
			// characters including the dot, or none at all, gives .wld.
			string worldExtension = (extension.Length >= 3) ? ("." + extension[1] + extension[extension.Length - 1] + "w") : ".wld";
			double sizeX = (extent.XMax - extent.XMin) / width;
			double sizeY = (extent.YMax - extent.YMin) / height;
			// Writes six lines in world file order: pixel width, two zero rotation terms, and a
			// negative pixel height because rows run downward. The last two lines give the centre
			// of the top-left pixel.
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
	/// <summary>
	/// The viewer's height over its width, set in LoadOptions; it stays 1.0 until then, or when the
	/// viewer has zero width.
	/// </summary>
	private double aspect = 1.0;

	internal ExportSettings Settings;

	/// <summary>Set for a raster layer export: the image keeps the map's proportions.</summary>
	internal bool isRasterExport;

	internal ExportSettings CurrentSettings { get => Settings; set => Settings = value; }

	public ExportOptions()
	{
		// Ranges are 1 to 20000 pixels for the size, 10 to 2400 for the DPI and 1 to 100 for the
		// quality.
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
				// With proportions on, a new width sets the height by aspect. An 800 by 600 viewer
				// gives 0.75, so a width of 1000 makes the height 750, clamped to the box's range.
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
		// Setting a NumericUpDown value outside its range throws, so stored values are clamped
		// first; a stored width of 30000 shows as 20000.
		return Math.Max(number.Minimum, Math.Min(number.Maximum, value));
	}

	internal void LoadOptions(FormMain owner)
	{
		formMain = owner;
		if (Settings == null)
		{
			// Created on the first load from the viewer's current size.
			Settings = new ExportSettings(owner.GisViewer.Width, owner.GisViewer.Height);
		}
		if (owner.GisViewer.Width > 0)
		{
			aspect = (double)owner.GisViewer.Height / owner.GisViewer.Width;
		}
		numWidth.Value = Clamp(numWidth, Settings.imageWidth);
		numHeight.Value = Clamp(numHeight, Settings.imageHeight);
		numDpi.Value = Clamp(numDpi, Settings.dpi);
		numQuality.Value = Clamp(numQuality, Settings.jpegQuality);
		// The quality only matters for JPEG output, so the box is disabled otherwise.
		numQuality.Enabled = Settings.IsJpeg();
		// A raster export forces proportions on and disables the box so they cannot be turned off.
		chkProportions.Checked = Settings.keepProportions || isRasterExport;
		chkProportions.Enabled = !isRasterExport;
		numHeight.Enabled = !chkProportions.Checked;
		chkWorldFile.Checked = Settings.writeWorldFile;
		chkTransparent.Checked = Settings.transparent;
	}

	internal bool ValidateOptions()
	{
		// The height is checked only when proportions are off, because Export ignores it when they
		// are on.
		return numWidth.Value > 0 && (chkProportions.Checked || numHeight.Value > 0) && numDpi.Value > 0;
	}

	internal void ApplyOptions()
	{
		// The height is stored even with proportions on, where Export ignores it. The JPEG, radar
		// and map scale settings are not changed here.
		Settings.imageWidth = (int)numWidth.Value;
		Settings.imageHeight = (int)numHeight.Value;
		Settings.dpi = (int)numDpi.Value;
		Settings.jpegQuality = (int)numQuality.Value;
		Settings.keepProportions = chkProportions.Checked;
		Settings.writeWorldFile = chkWorldFile.Checked;
		Settings.transparent = chkTransparent.Checked;
	}
}
