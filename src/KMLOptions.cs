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

		internal string layerName;
		internal string caption;
		internal string valueField;
		internal int layerTypeIndex;
		internal int extrudeHeight;
		internal int iconSize;
		internal int altitudeMode;
		internal int altitudeValue;
		internal double threshold;
		internal double minValue;
		internal double maxValue;
		internal double logMinValue;
		internal double logMaxValue;
		internal double minExtrude;
		internal bool useColors;
		internal bool useTransparency;
		internal bool useOutline;
		internal bool bool_3;
		internal bool useFill;
		internal bool useThreshold;
		internal bool exportLayer;
		internal bool exportLabels;
		internal bool extrudeShapes;
		internal bool exportLegend;
		internal bool exportAnimation;
		internal bool logScale;
		internal bool showIcons;
		internal bool extendToGround;
		internal Color labelColor;
		private ShapeInfoBuilder infoBuilder;
		private TGIS_LayerVector layer;

		internal string LayerName { get => layerName; set => layerName = value; }
		internal string Caption { get => caption; set => caption = value; }
		internal string ValueField { get => valueField; set => valueField = value; }
		internal int ExtrudeHeight { get => extrudeHeight; set => extrudeHeight = value; }
		internal int AltitudeMode { get => altitudeMode; set => altitudeMode = value; }
		internal int AltitudeValue { get => altitudeValue; set => altitudeValue = value; }
		internal double MinValue { get => minValue; set => minValue = value; }
		internal double MaxValue { get => maxValue; set => maxValue = value; }
		internal double LogMinValue { get => logMinValue; set => logMinValue = value; }
		internal double LogMaxValue { get => logMaxValue; set => logMaxValue = value; }
		internal double MinExtrude { get => minExtrude; set => minExtrude = value; }
		internal bool UseColors { get => useColors; set => useColors = value; }
		internal bool UseTransparency { get => useTransparency; set => useTransparency = value; }
		internal bool UseOutline { get => useOutline; set => useOutline = value; }
		internal bool UseFill { get => useFill; set => useFill = value; }
		// The five flags below are stored together, in this order, as "b,b,b,b,b".
		internal bool ExportLayer { get => exportLayer; set => exportLayer = value; }
		internal bool ExportLabels { get => exportLabels; set => exportLabels = value; }
		internal bool ExtrudeShapes { get => extrudeShapes; set => extrudeShapes = value; }
		internal bool ExportLegend { get => exportLegend; set => exportLegend = value; }
		internal bool ExportAnimation { get => exportAnimation; set => exportAnimation = value; }
		internal bool LogScale { get => logScale; set => logScale = value; }
		internal bool ExtendToGround { get => extendToGround; set => extendToGround = value; }
		internal Color LabelColor { get => labelColor; set => labelColor = value; }

		internal KmlOptionSet(TGIS_LayerVector layer)
		{
			extrudeHeight = 200;
			iconSize = 10;
			altitudeMode = 1;
			useFill = true;
			labelColor = Color.Yellow;
			if (layer != null)
			{
				BindLayer(layer);
			}
		}

		/// <summary>Builds the description balloon text of the layer's shapes.</summary>
		internal ShapeInfoBuilder GetInfoBuilder()
		{
			if (infoBuilder == null)
			{
				infoBuilder = new ShapeInfoBuilder(layer);
			}
			return infoBuilder;
		}

		/// <summary>True when the layer is the model's 2D cell layer.</summary>
		internal bool IsCellLayer()
		{
			TGIS_LayerVector cellLayer;
			return AppContext.MainForm.GetMeshBuilder().method_43(out cellLayer) && cellLayer != null
				&& AppHelpers.EqualsIgnoreCaseTrimmed(cellLayer.Name, layerName);
		}

		/// <summary>Reads the stored extrusion, label and altitude settings of the layer.</summary>
		internal void LoadStoredSettings(TGIS_LayerVector layer)
		{
			if (layer == null)
			{
				return;
			}
			string name = layer.Name;
			int height = AppHelpers.ReadRegistryInt(RegistryKey, name, "Extrude", 200);
			extrudeHeight = Math.Min(Math.Max(height, 100), 10000);
			minExtrude = AppHelpers.ReadRegistryInt(RegistryKey, name, "Min. Extrude", 0);
			logScale = AppHelpers.ReadRegistryBool(RegistryKey, name, "Log Scale", false);
			labelColor = Color.FromArgb(AppHelpers.ReadRegistryInt(RegistryKey, name, "Label Color", Color.Yellow.ToArgb()));
			altitudeMode = AppHelpers.ReadRegistryInt(RegistryKey, name, "Altitude Mode", 1);
			altitudeValue = AppHelpers.ReadRegistryInt(RegistryKey, name, "Altitude Value", 0);
			extendToGround = AppHelpers.ReadRegistryBool(RegistryKey, name, "Extend to Ground", false);
		}

		/// <summary>Binds the option set to the layer: name, caption, model layer type and stored settings.</summary>
		internal void BindLayer(TGIS_LayerVector layer)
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
			layerName = layer.Name;
			if (string.IsNullOrEmpty(caption))
			{
				caption = string.IsNullOrEmpty(layer.Caption) ? layer.Name : layer.Caption;
			}
			layerTypeIndex = AppContext.MainForm.GetLayerTypeIndex(layer);
			LoadStoredSettings(layer);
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
	internal static void ResetTexts()
	{
	}

	/// <summary>Union of the extents of the layers marked for export, or the full map extent if none is.</summary>
	internal static TGIS_Extent GetExportExtent(KmlSettings settings)
	{
		TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer = AppContext.MainForm.tgis_ViewerWnd_0;
		TGIS_Extent extent = TGIS_Utils.GisNoWorld();
		bool any = false;
		foreach (KeyValuePair<string, KmlOptionSet> pair in settings.LayerOptions)
		{
			if (pair.Value == null || !pair.Value.exportLayer)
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
	internal void HideExportControls()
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
				lstLayers.Items.Add(layer.Name, options != null && options.exportLayer);
			}
		}
	}

	internal void LoadKmlSettings(KmlSettings kmlSettings)
	{
		LoadSettings(kmlSettings);
	}

	/// <summary>Writes the edited values back into the settings that were loaded.</summary>
	internal void SaveSettings()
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
			options.exportLayer = exported;
		}
	}

	/// <summary>Valid when every layer chosen for export is still a vector layer of the map; with none chosen no KML is written.</summary>
	internal bool AreChosenLayersValid()
	{
		return lstLayers.CheckedItems.Cast<string>().All(name => AppContext.MainForm.tgis_ViewerWnd_0.Get(name) is TGIS_LayerVector);
	}

	/// <summary>True when layers are to be exported, which needs the map's coordinate system to be set.</summary>
	internal bool HasLayersToExport()
	{
		return lstLayers.CheckedItems.Count > 0;
	}

	private void btnExport_Click(object sender, EventArgs e)
	{
		SaveSettings();
		ExportOnClose = true;
		ClosePopup();
	}
}
