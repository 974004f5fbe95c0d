using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TatukGIS.NDK;

/// <summary>
/// Popup that edits the KML export settings: the camera (tilt, heading, range) and which vector
/// layers are exported. The per-layer export options live in KmlOptionSet.
/// </summary>
internal class KMLOptions : MyPopup
{
	/// <summary>
	/// Export options of one layer. The obfuscated fields are what the exporter reads; the named
	/// properties are the same fields under readable names.
	/// </summary>
	internal class KmlOptionSet
	{
		private const string RegistryKey = "Google";

		internal string string_0;
		internal string string_1;
		internal string string_2;
		internal int int_0;
		internal int int_1;
		internal int int_2;
		internal int int_3;
		internal int int_4;
		internal double double_0;
		internal double double_1;
		internal double double_2;
		internal double double_3;
		internal double double_4;
		internal double double_5;
		internal bool bool_0;
		internal bool bool_1;
		internal bool bool_2;
		internal bool bool_3;
		internal bool bool_4;
		internal bool bool_5;
		internal bool bool_6;
		internal bool bool_7;
		internal bool bool_8;
		internal bool bool_9;
		internal bool bool_10;
		internal bool bool_11;
		internal bool bool_12;
		internal bool bool_13;
		internal Color color_0;
		private ShapeInfoBuilder infoBuilder;
		private TGIS_LayerVector layer;

		internal string LayerName { get => string_0; set => string_0 = value; }
		internal string Caption { get => string_1; set => string_1 = value; }
		internal string ValueField { get => string_2; set => string_2 = value; }
		internal int ExtrudeHeight { get => int_1; set => int_1 = value; }
		internal int AltitudeMode { get => int_3; set => int_3 = value; }
		internal int AltitudeValue { get => int_4; set => int_4 = value; }
		internal double MinValue { get => double_1; set => double_1 = value; }
		internal double MaxValue { get => double_2; set => double_2 = value; }
		internal double LogMinValue { get => double_3; set => double_3 = value; }
		internal double LogMaxValue { get => double_4; set => double_4 = value; }
		internal double MinExtrude { get => double_5; set => double_5 = value; }
		internal bool UseColors { get => bool_0; set => bool_0 = value; }
		internal bool UseTransparency { get => bool_1; set => bool_1 = value; }
		internal bool UseOutline { get => bool_2; set => bool_2 = value; }
		internal bool UseFill { get => bool_4; set => bool_4 = value; }
		// The five flags below are stored together, in this order, as "b,b,b,b,b".
		internal bool ExportLayer { get => bool_6; set => bool_6 = value; }
		internal bool ExportLabels { get => bool_7; set => bool_7 = value; }
		internal bool ExtrudeShapes { get => bool_8; set => bool_8 = value; }
		internal bool ExportLegend { get => bool_9; set => bool_9 = value; }
		internal bool ExportAnimation { get => bool_10; set => bool_10 = value; }
		internal bool LogScale { get => bool_11; set => bool_11 = value; }
		internal bool ExtendToGround { get => bool_13; set => bool_13 = value; }
		internal Color LabelColor { get => color_0; set => color_0 = value; }

		internal KmlOptionSet(TGIS_LayerVector layer)
		{
			int_1 = 200;
			int_2 = 10;
			int_3 = 1;
			bool_4 = true;
			color_0 = Color.Yellow;
			if (layer != null)
			{
				method_7(layer);
			}
		}

		/// <summary>Builds the description balloon text of the layer's shapes.</summary>
		internal ShapeInfoBuilder method_0()
		{
			if (infoBuilder == null)
			{
				infoBuilder = new ShapeInfoBuilder(layer);
			}
			return infoBuilder;
		}

		/// <summary>True when the layer is the model's 2D cell layer.</summary>
		internal bool method_2()
		{
			TGIS_LayerVector cellLayer;
			return AppContext.MainForm.method_10().method_43(out cellLayer) && cellLayer != null
				&& AppHelpers.EqualsIgnoreCaseTrimmed(cellLayer.Name, string_0);
		}

		/// <summary>Reads the stored extrusion, label and altitude settings of the layer.</summary>
		internal void method_3(TGIS_LayerVector layer)
		{
			if (layer == null)
			{
				return;
			}
			string name = layer.Name;
			int height = AppHelpers.ReadRegistryInt(RegistryKey, name, "Extrude", 200);
			int_1 = Math.Min(Math.Max(height, 100), 10000);
			double_5 = AppHelpers.ReadRegistryInt(RegistryKey, name, "Min. Extrude", 0);
			bool_11 = AppHelpers.ReadRegistryBool(RegistryKey, name, "Log Scale", false);
			color_0 = Color.FromArgb(AppHelpers.ReadRegistryInt(RegistryKey, name, "Label Color", Color.Yellow.ToArgb()));
			int_3 = AppHelpers.ReadRegistryInt(RegistryKey, name, "Altitude Mode", 1);
			int_4 = AppHelpers.ReadRegistryInt(RegistryKey, name, "Altitude Value", 0);
			bool_13 = AppHelpers.ReadRegistryBool(RegistryKey, name, "Extend to Ground", false);
		}

		/// <summary>Binds the option set to the layer: name, caption, model layer type and stored settings.</summary>
		internal void method_7(TGIS_LayerVector layer)
		{
			if (layer == null)
			{
				return;
			}
			if (this.layer != layer)
			{
				infoBuilder = null;
			}
			this.layer = layer;
			string_0 = layer.Name;
			if (string.IsNullOrEmpty(string_1))
			{
				string_1 = string.IsNullOrEmpty(layer.Caption) ? layer.Name : layer.Caption;
			}
			int_0 = AppContext.MainForm.GetLayerTypeIndex(layer);
			method_3(layer);
		}
	}

	internal NUIPanel pnlMain;
	private CheckedListBox lstLayers;
	private NumericUpDown numTilt;
	private NumericUpDown numHeading;
	private Button btnExport;
	private KmlSettings settings;

	/// <summary>Set when the user closed the popup with the export button.</summary>
	internal bool ExportOnClose;

	/// <summary>Nothing is cached; kept for the language-reset sequence.</summary>
	internal static void smethod_1()
	{
	}

	/// <summary>Union of the extents of the layers marked for export, or the full map extent if none is.</summary>
	internal static TGIS_Extent smethod_4(KmlSettings settings)
	{
		TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
		TGIS_Extent extent = TGIS_Utils.GisNoWorld();
		bool any = false;
		foreach (KeyValuePair<string, KmlOptionSet> pair in settings.LayerOptions)
		{
			if (pair.Value == null || !pair.Value.bool_6)
			{
				continue;
			}
			TGIS_LayerVector layer = viewer.Get(pair.Key) as TGIS_LayerVector;
			if (layer != null)
			{
				extent = any ? TGIS_Utils.GisMaxExtent(extent, layer.Extent) : layer.Extent;
				any = true;
			}
		}
		return any ? extent : viewer.Extent;
	}

	public KMLOptions()
	{
		pnlMain = new NUIPanel();
		lstLayers = new CheckedListBox();
		numTilt = new NumericUpDown();
		numHeading = new NumericUpDown();
		btnExport = new Button();
		pnlMain.SuspendLayout();
		SuspendLayout();
		lstLayers.CheckOnClick = true;
		lstLayers.Location = new Point(8, 8);
		lstLayers.Size = new Size(280, 160);
		numTilt.Location = new Point(8, 176);
		numTilt.Size = new Size(80, 20);
		numTilt.Maximum = 90;
		numHeading.Location = new Point(96, 176);
		numHeading.Size = new Size(80, 20);
		numHeading.Minimum = -360;
		numHeading.Maximum = 360;
		btnExport.Location = new Point(208, 174);
		btnExport.Size = new Size(80, 24);
		btnExport.Text = "KML";
		btnExport.Click += btnExport_Click;
		pnlMain.Dock = DockStyle.Fill;
		pnlMain.Controls.Add(lstLayers);
		pnlMain.Controls.Add(numTilt);
		pnlMain.Controls.Add(numHeading);
		pnlMain.Controls.Add(btnExport);
		Controls.Add(pnlMain);
		Size = new Size(300, 240);
		pnlMain.ResumeLayout(false);
		ResumeLayout(false);
		pnlMain.BringToFront();
	}

	/// <summary>Embedded use (report page): the popup title bar is not shown.</summary>
	internal void vmethod_3()
	{
		HideTitleBar();
		btnExport.Visible = false;
	}

	internal void LoadSettings(KmlSettings kmlSettings)
	{
		settings = kmlSettings;
		if (settings == null)
		{
			return;
		}
		numTilt.Value = (decimal)Math.Min(Math.Max(settings.Tilt, (double)numTilt.Minimum), (double)numTilt.Maximum);
		numHeading.Value = (decimal)Math.Min(Math.Max(settings.Heading, (double)numHeading.Minimum), (double)numHeading.Maximum);
		lstLayers.Items.Clear();
		foreach (TGIS_Layer layer in LayerUtils.GetViewerLayers(AppContext.MainForm.tgis_ViewerWnd_0, true))
		{
			if (layer is TGIS_LayerVector)
			{
				KmlOptionSet options;
				settings.LayerOptions.TryGetValue(layer.Name, out options);
				lstLayers.Items.Add(layer.Name, options != null && options.bool_6);
			}
		}
	}

	internal void method_13(KmlSettings kmlSettings)
	{
		LoadSettings(kmlSettings);
	}

	/// <summary>Writes the edited values back into the settings that were loaded.</summary>
	internal void method_45()
	{
		if (settings == null)
		{
			return;
		}
		settings.Tilt = (double)numTilt.Value;
		settings.Heading = (double)numHeading.Value;
		for (int i = 0; i < lstLayers.Items.Count; i++)
		{
			string name = (string)lstLayers.Items[i];
			bool exported = lstLayers.GetItemChecked(i);
			KmlOptionSet options;
			if (!settings.LayerOptions.TryGetValue(name, out options))
			{
				if (!exported)
				{
					continue;
				}
				options = new KmlOptionSet(AppContext.MainForm.tgis_ViewerWnd_0.Get(name) as TGIS_LayerVector);
				settings.LayerOptions[name] = options;
			}
			options.bool_6 = exported;
		}
	}

	/// <summary>Valid when every layer chosen for export is still a vector layer of the map; with none chosen no KML is written.</summary>
	internal bool method_44()
	{
		return lstLayers.CheckedItems.Cast<string>().All(name => AppContext.MainForm.tgis_ViewerWnd_0.Get(name) is TGIS_LayerVector);
	}

	/// <summary>True when layers are to be exported, which needs the map's coordinate system to be set.</summary>
	internal bool method_46()
	{
		return lstLayers.CheckedItems.Count > 0;
	}

	private void btnExport_Click(object sender, EventArgs e)
	{
		method_45();
		ExportOnClose = true;
		ClosePopup();
	}
}
