/*
 * Popup that previews clipboard features on a small embedded map and offers Paste or Close. A
 * caller adds the ClipBoard layer with AddClipboardLayer, fills it through GetClipboardLayer,
 * frames it with ZoomToExtent, and after the popup closes reads PasteRequested, which only the
 * Paste button sets. RefreshTheme and ApplyLocalizedText restyle the map, layer colours and
 * captions to the current palette and language.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public class MapClipboard : MyPopup
{
	/// <summary>
	/// False until Paste is clicked; Close leaves it false, so callers can tell the two apart after
	/// the popup closes.
	/// </summary>
	internal bool PasteRequested;

	private IContainer components;

	private NButton btnPaste;

	private TGIS_ViewerWnd GISc;

	private NButton btnClose;

	public MapClipboard()
	{
		this.PasteRequested = false;
		// Must run first: it creates the buttons and viewer that the renderer assignments below
		// use.
		this.InitializeComponent_1();
		this.btnClose.Renderer = new ButtonThemeRenderer(this.btnClose);
		this.btnPaste.Renderer = new ButtonThemeRenderer(this.btnPaste);
		this.GISc.Renderer = new TGIS_RendererWinForms();
	}

	internal TGIS_LayerVector GetClipboardLayer()
	{
		TGIS_LayerVector result = null;
		// Found by the same name AddClipboardLayer gives the layer; null is returned if it is
		// missing or not a vector layer.
		TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.GISc, "ClipBoard");
		if (layer != null && layer is TGIS_LayerVector)
		{
			result = (TGIS_LayerVector)layer;
		}
		return result;
	}

	public void AddClipboardLayer()
	{
		TGIS_LayerVector layer = new TGIS_LayerVector();
		layer.Name = "ClipBoard";
		layer.Caption = "ClipBoard";
		layer.Transparency = 60;
		this.GISc.Add(layer);
		ViewerExtensions.InvalidateMapSafe(this.GISc);
	}

	private void MapClipboard_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		this.BackColor = NUIManager.Palette.Control;
		this.GISc.BorderStyle = BorderStyle.None;
	}

	private void btnPaste_Click(object sender, EventArgs e)
	{
		this.PasteRequested = true;
		this.ClosePopup();
	}

	/// <summary>
	/// Fits the view to the extent, then scales Zoom to 0.9 of that value so a margin shows around
	/// the features.
	/// </summary>
	internal void ZoomToExtent(TGIS_Extent extent)
	{
		this.GISc.VisibleExtent = extent;
		this.GISc.Zoom *= 0.9;
		ViewerExtensions.InvalidateMapSafe(this.GISc);
	}

	/// <summary>
	/// Reapplies palette colours to the map background and, if the layer exists, to the clipboard
	/// layer's area outline and fill, then redraws.
	/// </summary>
	internal void RefreshTheme()
	{
		this.GISc.BackColor = NUIManager.Palette.Control;
		TGIS_LayerVector layer = this.GetClipboardLayer();
		if (layer != null)
		{
			((TGIS_ParamsFeature)layer.Params.Area).OutlineColor = ConversionExtensions.ToTatukColor(NUIManager.Palette.Caption);
			((TGIS_ParamsFeature)layer.Params.Area).Color = ConversionExtensions.ToTatukColor(NUIManager.Palette.CheckedLight);
		}
		ViewerExtensions.InvalidateMapSafe(this.GISc);
		this.ApplyPalette();
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		this.ClosePopup();
	}

	/// <summary>
	/// Replaces the designer captions with localized strings looked up by id.
	/// </summary>
	internal void ApplyLocalizedText()
	{
		this.Title = Localizer2.GetLocalizedString("1957");
		this.btnPaste.Text = Localizer2.GetLocalizedString("993");
		this.btnClose.Text = Localizer2.GetLocalizedString("168");
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}
	
	private void InitializeComponent_1()
	{
		this.btnPaste = new NButton();
		this.GISc = new TGIS_ViewerWnd();
		this.btnClose = new NButton();
		this.SuspendLayout();

		// btnPaste
		this.btnPaste.Location = new System.Drawing.Point(179, 304);
		this.btnPaste.Name = "btnPaste";
		this.btnPaste.Size = new System.Drawing.Size(75, 23);
		this.btnPaste.TabIndex = 2;
		this.btnPaste.Text = "Paste";
		this.btnPaste.UseVisualStyleBackColor = false;
		this.btnPaste.Click += new System.EventHandler(this.btnPaste_Click);

		// GISc
		this.GISc.Cursor = System.Windows.Forms.Cursors.Default;
		this.GISc.Location = new System.Drawing.Point(6, 30);
		this.GISc.Name = "GISc";
		this.GISc.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
		this.GISc.SelectionWidth = 50;
		this.GISc.Size = new System.Drawing.Size(329, 268);
		this.GISc.TabIndex = 1;

		// btnClose
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(260, 304);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 8;
		this.btnClose.Text = "&Close";
		this.btnClose.UseVisualStyleBackColor = false;
		this.btnClose.Click += new System.EventHandler(this.btnClose_Click);

		// MapClipboard
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.btnClose);
		this.Controls.Add(this.GISc);
		this.Controls.Add(this.btnPaste);
		this.Name = "MapClipboard";
		this.Size = new System.Drawing.Size(344, 336);
		this.Load += new System.EventHandler(this.MapClipboard_Load);
		// Each control is moved to the front in turn, so the Close button ends up topmost in
		// z-order.
		this.Controls.SetChildIndex(this.btnPaste, 0);
		this.Controls.SetChildIndex(this.GISc, 0);
		this.Controls.SetChildIndex(this.btnClose, 0);
		this.ResumeLayout(false);
	}
}
