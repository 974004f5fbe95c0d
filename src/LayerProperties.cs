using System;
using System.Drawing;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// Popup that shows the layer appearance panel (BaseLayerProperties) for the current map layer,
/// with Apply and Close buttons as in AdvanceAnimateProperties.
/// </summary>
public class LayerProperties : MyPopup
{
	private BaseLayerProperties propertiesPanel;

	private LayerSettings layerSettings;

	private TGIS_Layer layer;

	private FormMain mainForm;

	private NButton btnClose;

	private NButton btnApply;

	public LayerProperties()
	{
		mainForm = AppContext.MainForm;
		InitializeComponent();
		layer = mainForm.GetCurrentLayer();
		layerSettings = new LayerSettings(layer, this);
		CreatePropertiesPanel();
		btnApply.Text = Localizer2.GetLocalizedString("7516");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		Title = layerSettings.Caption;
		btnApply.Enabled = false;
		btnClose.Click += new EventHandler(btnClose_Click);
		btnApply.Click += new EventHandler(btnApply_Click);
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		if (layer != null)
		{
			propertiesPanel.LoadLayerSettings(layerSettings);
			propertiesPanel.RefreshAllViews();
		}
		SetPanelWidth(Width);
	}

	/// <summary>
	/// Resets a section to the layer's plain style: no colour rendering and no zones, drawn in the
	/// layer's display colour.
	/// </summary>
	internal static void CopyBaseStyle(StyleSection section, LayerSettings settings)
	{
		section.IsRendered = false;
		section.HasZones = false;
		TGIS_Color color = ConversionExtensions.ToTatukColor(settings.DisplayColor);
		if (VectorLayerExtensions.HasShapeTypeFlags(settings.ShapeType, TGIS_ShapeType.Polygon))
		{
			section.Area.Color = color;
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(settings.ShapeType, TGIS_ShapeType.Point))
		{
			section.Marker.Color = color;
		}
		if (VectorLayerExtensions.HasShapeTypeFlags(settings.ShapeType, TGIS_ShapeType.Arc))
		{
			section.Line.Color = color;
		}
	}

	/// <summary>Resets a section to the layer's plain style (see CopyBaseStyle).</summary>
	internal static void ResetSectionStyle(StyleSection section, LayerSettings settings)
	{
		CopyBaseStyle(section, settings);
	}

	/// <summary>Left offset of the appearance panel in the popup.</summary>
	internal int GetPanelLeftOffset()
	{
		return 6;
	}

	/// <summary>The panel reset the current section of these settings.</summary>
	internal void OnSectionReset(LayerSettings settings)
	{
		layerSettings = settings;
		EnableApply();
	}

	/// <summary>Alt+P: the Apply button.</summary>
	internal void PressApply()
	{
		if (btnApply.Enabled)
		{
			ApplySettings();
		}
	}

	/// <summary>The settings changed, so they can be applied.</summary>
	internal void EnableApply()
	{
		btnApply.Enabled = true;
	}

	/// <summary>
	/// Takes the width the panel needs: the buttons stay at the right edge, as in
	/// AdvanceAnimateProperties.ResizeLayout.
	/// </summary>
	internal void SetPanelWidth(int width)
	{
		if (propertiesPanel == null)
		{
			return;
		}
		Width = width;
		if (Parent != null)
		{
			Parent.Width = width;
		}
		int num = width - 9 - btnClose.Width;
		btnClose.Location = new Point(num, btnClose.Location.Y);
		num = num - 6 - btnApply.Width;
		btnApply.Location = new Point(num, btnApply.Location.Y);
		propertiesPanel.Width = btnClose.Bounds.Right - propertiesPanel.Location.X;
	}

	private void CreatePropertiesPanel()
	{
		propertiesPanel = new BaseLayerProperties(this);
		Controls.Add(propertiesPanel);
		propertiesPanel.Location = new Point(GetPanelLeftOffset(), TitleBarBottom + 6);
		propertiesPanel.Width = btnClose.Bounds.Right - propertiesPanel.Location.X;
		propertiesPanel.Height = btnClose.Location.Y - 6 - propertiesPanel.Location.Y;
	}

	private void ApplySettings()
	{
		if (layer == null)
		{
			return;
		}
		layerSettings.ApplyToLayer(layer);
		if (layer is TGIS_LayerVector vectorLayer)
		{
			ProjectFile.SaveVectorLayer(vectorLayer);
		}
		mainForm.tgis_ViewerWnd_0.InvalidateWholeMap();
		btnApply.Enabled = false;
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		ClosePopup();
	}

	private void btnApply_Click(object sender, EventArgs e)
	{
		try
		{
			ApplySettings();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void InitializeComponent()
	{
		btnClose = new NButton();
		btnApply = new NButton();
		SuspendLayout();
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new Point(640, 560);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(75, 23);
		btnClose.TabIndex = 35;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		btnApply.Location = new Point(559, 560);
		btnApply.Name = "btnApply";
		btnApply.Size = new Size(75, 23);
		btnApply.TabIndex = 34;
		btnApply.Text = "A&pply";
		btnApply.UseVisualStyleBackColor = false;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(btnClose);
		Controls.Add(btnApply);
		Name = "LayerProperties";
		Size = new Size(724, 592);
		Controls.SetChildIndex(btnApply, 0);
		Controls.SetChildIndex(btnClose, 0);
		ResumeLayout(false);
	}
}
