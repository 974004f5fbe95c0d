/*
 * A popup that shows layer gradient styles as thumbnails in three gallery panels: plain, zoned,
 * and two-range (threshold). It passes a click either to the owner form or stores the chosen style
 * and closes. Each gallery item's Tag holds the style's index in the shared gradients list, which
 * FillGallery writes and SelectGradientByName and the click handler read. SetGradients must run
 * after construction and before any selection call, because it fills the galleries and wires the
 * expanders. Clicking the advance button swaps this control for an advanced properties panel
 * inside the same parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

	public class GradientPicker : MyPopup
	{
		internal const int ListHeight = 140;
		internal const int ThumbnailMargin = 16;
		/// <summary>
		/// Source list for all three galleries; set only by SetGradients, and gallery Tags index
		/// into it.
		/// </summary>
		private List<LayerStyle> gradients;
		/// <summary>
		/// When not null, a click hands the picked index to this form and leaves the popup open.
		/// </summary>
		private FormAnimateProperties ownerForm;

	public bool GetIsUpdating()
	{
		return isUpdating;
	}
	internal void SetIsUpdating(bool value)
	{
		isUpdating = value;
	}

    /// <summary>
    /// Holds currentStyle from SetGradients or the style picked without an owner;
    /// ShowAdvancedProperties reads it.
    /// </summary>
    internal LayerStyle selectedStyle;

    /// <summary>
    /// Set true only on the no-owner click path, just before the popup closes.
    /// </summary>
    internal bool selectionMade;

    internal NCommand applyCommand;

    private NButton btnAdvance;

    private bool isUpdating;

    private IContainer components;

    private NGalleryPanel lstOneRender;

    private NGalleryPanel lstTwoRender;

    private NGalleryPanel lstThresholdRender;

    private NExpander expThreshold;

    private NExpander expThreeColors;

    private NExpander expTwoColors;

	public GradientPicker(FormAnimateProperties owner)
	{
		HelpIndex = 182;
		selectionMade = false;
		SetIsUpdating(false);
		ownerForm = owner;
		InitializeComponent();
		// Localized titles overwrite the default texts set by InitializeComponent, so this must
		// follow that call.
		expThreshold.Text = Localizer2.GetLocalizedString("2115");
        ((Control)this.expThreeColors).Text = Localizer2.GetLocalizedString("2116");
        ((Control)this.expTwoColors).Text = Localizer2.GetLocalizedString("2117");
		Title = Localizer2.GetLocalizedString("2118");
		base.SizeChanged += GradientPicker_SizeChanged;
	}

	private void GradientPicker_SizeChanged(object sender, EventArgs e)
	{
		// Makes all expanders as wide as the client area minus their left offset and a 4 px right
		// gap, e.g. 467 - 4 - 4 = 459.
		int num = base.ClientSize.Width - 4 - expThreeColors.Location.X;
        ((Control)expThreeColors).Width = num;
        ((Control)expThreshold).Width = num;
        ((Control)expTwoColors).Width = num;
	}

	public void SetGradients(List<LayerStyle> styles, bool showThreshold, LayerStyle currentStyle = null)
	{
		gradients = styles;
		FillGallery(lstOneRender);
		FillGallery(lstTwoRender);
		FillGallery(lstThresholdRender);
		base.BackColor = NUIManager.Palette.Control;
		expThreeColors.FocusRect = false;
		expThreshold.FocusRect = false;
		expTwoColors.FocusRect = false;
		// One renderer instance is shared by all three expanders.
		expThreeColors.Renderer = (expThreshold.Renderer = (expTwoColors.Renderer = new ArrowlessExpanderRenderer()));
		expThreeColors.StateChanged += expThreshold_StateChanged;
		expTwoColors.StateChanged += expThreshold_StateChanged;
		expThreshold.StateChanged += expThreshold_StateChanged;
		// Without a threshold, the popup shrinks to end 6 px below the three-color expander and
		// returns, so currentStyle is not stored and no advance button is added.
		if (!showThreshold)
		{
            this.expThreshold.Visible = false;
            ((Control)this).Height = this.expThreeColors.Bounds.Bottom + 6;
			return;
		}
		if (currentStyle != null)
		{
			selectedStyle = currentStyle;
			AddAdvanceButton();
		}
	}

	private void AddAdvanceButton()
	{
		btnAdvance = new NButton();
        this.btnAdvance.Location = new System.Drawing.Point(this.expThreshold.Location.X, this.expThreshold.Bounds.Bottom + 6);
        this.btnAdvance.Name = "btnAdvance";
        this.btnAdvance.Size = AppHelpers.ScaleDimensions(75, 23);
        this.btnAdvance.TabIndex = 30;
        this.btnAdvance.UseVisualStyleBackColor = false;
        this.btnAdvance.Click += new System.EventHandler(this.btnAdvance_Click);
        this.btnAdvance.Text = Localizer2.GetLocalizedString("7517");
        base.Controls.Add(this.btnAdvance);
        base.Height = this.btnAdvance.Bounds.Bottom + 9;
	}

	private void btnAdvance_Click(object sender, EventArgs e)
	{
		try
		{
			ShowAdvancedProperties();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void ShowAdvancedProperties()
	{
		// The parent takes on the new panel's size, and this control is removed from it rather
		// than closed.
		AdvanceAnimateProperties advanceAnimateProperties = new AdvanceAnimateProperties(this);
		advanceAnimateProperties.Attach(popup, selectedStyle);
		Control parent = base.Parent;
		parent.Controls.Remove(this);
		parent.Controls.Add(advanceAnimateProperties);
		parent.Size = advanceAnimateProperties.Size;
		parent.Refresh();
	}

	private void expThreshold_StateChanged(object sender, EventArgs e)
	{
		((NExpander)sender).State = ExpanderState.Expanded;
	}

	private void FillGallery(NGalleryPanel panel)
	{
		int num = AppHelpers.ScaleVertical(16);
		// Thumbnail width is a third of the panel minus 11, e.g. 455 / 3 = 151 and 151 - 11 = 140;
		// items are 9 px larger each way.
		int num2 = panel.Width / 3 - 11;
		((Control)panel).SuspendLayout();
		panel.Items.Clear();
		for (int i = 0; i < gradients.Count; i++)
		{
			if (panel == lstOneRender)
			{
				if (gradients[i].IsZoned || gradients[i].IsTwoRange)
				{
					continue;
				}
			}
			else if (panel == lstTwoRender)
			{
				if (!gradients[i].IsZoned)
				{
					continue;
				}
			}
			else
			{
				if (panel != lstThresholdRender)
				{
					return;
				}
				if (!gradients[i].IsTwoRange)
				{
					continue;
				}
			}
			NGalleryItem nGalleryItem = new NGalleryItem();
			NLabelElement label = nGalleryItem.Label;
			((NUINode)label).Suspend();
			((NImageAndTextItem)label).Image = gradients[i].CreateLegendBitmap();
			((NImageAndTextItem)label).ImageAlign = ContentAlignment.MiddleCenter;
			((NImageAndTextItem)label).ImageSize = new NSize(num2, num);
			((NUIFrameworkElement)label).Tag = i;
			((NUIElement)label).Padding = new NPadding(5.0);
			((NUINode)label).Resume(atomic: false);
			panel.Items.Add(nGalleryItem);
		}
		panel.ItemSize = new NSize(num2 + 9, num + 9);
		if (panel == lstThresholdRender)
		{
			panel.ItemLayout = GalleryPanelLayout.SingleColumn;
		}
		else
		{
			panel.ItemLayout = GalleryPanelLayout.ScrollableRow;
		}
		((NScrollableUIElementHost)panel).UseCustomScrollbars = true;
		panel.UseBodySkinning = true;
		((NScrollableUIElementHost)panel).HScrollVisibility = ScrollVisibility.Hidden;
		((NScrollableUIElementHost)panel).VScrollVisibility = ScrollVisibility.Hidden;
		((Control)panel).ResumeLayout(performLayout: false);
	}

	public void SelectGradientByName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		NGalleryItem nGalleryItem = null;
		for (int i = 0; i < gradients.Count; i++)
		{
			if (!(gradients[i].LayerName == name))
			{
				continue;
			}
			NGalleryPanel nGalleryPanel;
			if (gradients[i].IsZoned)
			{
				lstOneRender.DeselectAllButOne(nGalleryItem);
				lstThresholdRender.DeselectAllButOne(nGalleryItem);
				nGalleryPanel = lstTwoRender;
			}
			else if (gradients[i].IsTwoRange)
			{
				lstOneRender.DeselectAllButOne(nGalleryItem);
				lstTwoRender.DeselectAllButOne(nGalleryItem);
				nGalleryPanel = lstThresholdRender;
			}
			else
			{
				lstTwoRender.DeselectAllButOne(nGalleryItem);
				lstThresholdRender.DeselectAllButOne(nGalleryItem);
				nGalleryPanel = lstOneRender;
			}
			for (int j = 0; j < nGalleryPanel.Items.Count; j++)
			{
				nGalleryItem = nGalleryPanel.Items[j];
				// Finds the item whose Tag is the gradient's index; if none exists, nothing is
				// selected.
				if ((int)((NUIFrameworkElement)nGalleryItem.Label).Tag != i)
				{
					continue;
				}
				nGalleryPanel.DeselectAllButOne(nGalleryItem);
				nGalleryItem.Selected = true;
				break;
			}
			break;
		}
	}

	private void lstThresholdRender_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		NGalleryPanel nGalleryPanel = (NGalleryPanel)sender;
		// Acts only when exactly one item is selected, then clears the other two panels so only
		// one selection remains.
		if (nGalleryPanel.SelectedItems.Length != 1)
		{
			return;
		}
		if (nGalleryPanel == lstOneRender)
		{
			lstThresholdRender.DeselectAllButOne(null);
			lstTwoRender.DeselectAllButOne(null);
		}
		else if (nGalleryPanel == lstTwoRender)
		{
			lstThresholdRender.DeselectAllButOne(null);
			lstOneRender.DeselectAllButOne(null);
		}
		else if (nGalleryPanel == lstThresholdRender)
		{
			lstOneRender.DeselectAllButOne(null);
			lstTwoRender.DeselectAllButOne(null);
		}
		int num = (int)((NUIFrameworkElement)nGalleryPanel.SelectedItems[0].Label).Tag;
		// Guards the Tag index against the current gradients list before using it.
		if (num < 0 || num >= gradients.Count)
		{
			return;
		}
		if (ownerForm != null)
		{
			ownerForm.ApplyPickedGradient(num, applyCommand, popup);
			return;
		}
		// Without an owner, the style is read from list_1 at the same index as the gallery Tag.
		selectedStyle = AppContext.MainForm.MapPanel.list_1[num];
		selectionMade = true;
		ClosePopup();
	}

		private void GradientPicker_Load(object sender, EventArgs e)
		{
			// Palette is applied at load; the background is set again to the palette's control
			// color.
			NUIManager.ApplyPalette(this);
			base.BackColor = NUIManager.Palette.Control;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lstOneRender = new Nevron.UI.WinForm.Controls.NGalleryPanel();
			this.lstTwoRender = new Nevron.UI.WinForm.Controls.NGalleryPanel();
			this.lstThresholdRender = new Nevron.UI.WinForm.Controls.NGalleryPanel();
			this.expThreshold = new Nevron.UI.WinForm.Controls.NExpander();
			this.expThreeColors = new Nevron.UI.WinForm.Controls.NExpander();
			this.expTwoColors = new Nevron.UI.WinForm.Controls.NExpander();
			((System.ComponentModel.ISupportInitialize)(this.lstOneRender)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lstTwoRender)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lstThresholdRender)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.expThreshold)).BeginInit();
			this.expThreshold.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.expThreeColors)).BeginInit();
			this.expThreeColors.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.expTwoColors)).BeginInit();
			this.expTwoColors.SuspendLayout();
			this.SuspendLayout();
			// 
			// lstOneRender
			// 
			this.lstOneRender.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstOneRender.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.SolidFill;
			this.lstOneRender.HScrollVisibility = Nevron.UI.ScrollVisibility.Hidden;
			this.lstOneRender.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.SingleColumn;
			this.lstOneRender.Location = new System.Drawing.Point(0, 24);
			this.lstOneRender.Name = "lstOneRender";
			this.lstOneRender.ShadowInfo.Draw = false;
			this.lstOneRender.Size = new System.Drawing.Size(455, 55);
			this.lstOneRender.TabIndex = 0;
			this.lstOneRender.VScrollVisibility = Nevron.UI.ScrollVisibility.Hidden;
			this.lstOneRender.ItemClick += new Nevron.UI.WinForm.Controls.NGalleryItemEventHandler(this.lstThresholdRender_ItemClick);
			// 
			// lstTwoRender
			// 
			this.lstTwoRender.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstTwoRender.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.SolidFill;
			this.lstTwoRender.HScrollVisibility = Nevron.UI.ScrollVisibility.Hidden;
			this.lstTwoRender.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.SingleColumn;
			this.lstTwoRender.Location = new System.Drawing.Point(0, 24);
			this.lstTwoRender.Name = "lstTwoRender";
			this.lstTwoRender.ShadowInfo.Draw = false;
			this.lstTwoRender.Size = new System.Drawing.Size(455, 55);
			this.lstTwoRender.TabIndex = 2;
			this.lstTwoRender.VScrollVisibility = Nevron.UI.ScrollVisibility.Hidden;
			this.lstTwoRender.ItemClick += new Nevron.UI.WinForm.Controls.NGalleryItemEventHandler(this.lstThresholdRender_ItemClick);
			// 
			// lstThresholdRender
			// 
			this.lstThresholdRender.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstThresholdRender.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.SolidFill;
			this.lstThresholdRender.HScrollVisibility = Nevron.UI.ScrollVisibility.Hidden;
			this.lstThresholdRender.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.SingleColumn;
			this.lstThresholdRender.Location = new System.Drawing.Point(0, 24);
			this.lstThresholdRender.Name = "lstThresholdRender";
			this.lstThresholdRender.ShadowInfo.Draw = false;
			this.lstThresholdRender.Size = new System.Drawing.Size(455, 55);
			this.lstThresholdRender.TabIndex = 4;
			this.lstThresholdRender.VScrollVisibility = Nevron.UI.ScrollVisibility.Hidden;
			this.lstThresholdRender.ItemClick += new Nevron.UI.WinForm.Controls.NGalleryItemEventHandler(this.lstThresholdRender_ItemClick);
			// 
			// expThreshold
			// 
			this.expThreshold.Animate = false;

            this.expThreshold.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.expThreshold.Controls.Add(this.lstThresholdRender);
			this.expThreshold.Location = new System.Drawing.Point(4, 198);
			this.expThreshold.Name = "expThreshold";
			this.expThreshold.Size = new System.Drawing.Size(455, 79);
			this.expThreshold.TabIndex = 8;
			this.expThreshold.Text = "Threshold";
			// 
			// expThreeColors
			// 
			this.expThreeColors.Animate = false;

            this.expThreeColors.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.expThreeColors.Controls.Add(this.lstTwoRender);
			this.expThreeColors.Location = new System.Drawing.Point(4, 113);
			this.expThreeColors.Margin = new System.Windows.Forms.Padding(0);
			this.expThreeColors.Name = "expThreeColors";
			this.expThreeColors.Size = new System.Drawing.Size(455, 79);
			this.expThreeColors.TabIndex = 6;
			this.expThreeColors.Text = "Three color gradient";
            // 
			// expTwoColors
			// 
			this.expTwoColors.Animate = false;

            this.expTwoColors.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.expTwoColors.Controls.Add(this.lstOneRender);
			this.expTwoColors.Location = new System.Drawing.Point(4, 28);
			this.expTwoColors.Name = "expTwoColors";
			this.expTwoColors.Size = new System.Drawing.Size(455, 79);
			this.expTwoColors.TabIndex = 7;
			this.expTwoColors.Text = "Two color gradient";
			// 
			// GradientPicker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.expThreshold);
			this.Controls.Add(this.expThreeColors);
			this.Controls.Add(this.expTwoColors);
			this.Name = "GradientPicker";
			this.Size = new System.Drawing.Size(467, 285);

            this.Load += new System.EventHandler(this.GradientPicker_Load);
			this.Controls.SetChildIndex(this.expTwoColors, 0);
			this.Controls.SetChildIndex(this.expThreeColors, 0);
			this.Controls.SetChildIndex(this.expThreshold, 0);
			((System.ComponentModel.ISupportInitialize)(this.lstOneRender)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lstTwoRender)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lstThresholdRender)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.expThreshold)).EndInit();
			this.expThreshold.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.expThreeColors)).EndInit();
			this.expThreeColors.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.expTwoColors)).EndInit();
			this.expTwoColors.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
