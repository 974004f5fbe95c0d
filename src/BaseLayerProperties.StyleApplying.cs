/*
 * Moves style settings between the editor controls and the StyleSection objects selected in the
 * gclass201_0 gallery. The Load methods read one section into the controls, converting stored
 * values and clamping them to each control's range, and sometimes write the clamped value back
 * into the section. The Apply methods and change handlers work the other way. Each returns early
 * while SuppressEvents is set or gclass259_0 is null, takes the selection from
 * GetSelectedSections, writes one property to every selected section and sets NeedsRefresh on
 * gclass259_0. gallery_ItemSelectionChanged raises SuppressEvents while RefreshControlStates runs,
 * so the handlers do not write values back into the sections while the controls are being filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class BaseLayerProperties : UserControl
{
	/// <summary>
	/// Bit OR'd into Labels.Position to tell the second Follow entry of cmbAlignment (index 5) from
	/// the plain Follow entry (index 4). ApplyLabelAlignment sets or clears it, and
	/// LoadLabelSettings tests it.
	/// </summary>
	private const TGIS_LabelPosition CenterPositionFlag = (TGIS_LabelPosition)1024;

	/// <summary>
	/// Shows one section's marker settings in the point controls. The style is matched by the enum
	/// value stored in each combo item, and color and size fall back to the linked map panel entry
	/// when the section holds no usable value of its own.
	/// </summary>
	private void LoadPointSettings(StyleSection section)
	{
		bool hasLinkedLayer;
		int layerIndex;
		this.GetLinkedLayerIndex(out hasLinkedLayer, out layerIndex);
		// Matches on the item's Value rather than its text. If no item matches, the combo keeps
		// its previous selection.
		for (int i = 0; i < this.cmbPointStyle.items.method_2(); i++)
		{
			if ((TGIS_MarkerStyle)this.cmbPointStyle.items.method_10(i).Value == section.Marker.Style)
			{
				this.cmbPointStyle.SelectedIndex(i);
				break;
			}
		}
		this.chkPointOutline.Checked = section.Marker.OutlineWidth > 0;
		int size;
		// GIS_RENDER_SIZE acts as a marker meaning no fixed size. In that case the size shown
		// comes from the linked map panel entry, or the trackbar minimum when there is none.
		if (section.Marker.Size != TGIS_Utils.GIS_RENDER_SIZE())
		{
			size = section.Marker.Size;
			// Negative sizes are scaled by 20 into trackbar units, so -3 becomes 60, which
			// SyncTrackBarToLayer displays as 3.0. Zero becomes 1.
			if (size < 0)
			{
				size = -size * 20;
			}
			else if (size == 0)
			{
				size = 1;
			}
			// Clamping writes the clamped value back into the section, so loading can change a
			// stored size that lies out of range.
			if (size > this.barPointSize.TrackBarElement.Maximum)
			{
				size = this.barPointSize.TrackBarElement.Maximum;
				section.Marker.Size = size;
			}
			if (size < this.barPointSize.TrackBarElement.Minimum)
			{
				size = this.barPointSize.TrackBarElement.Minimum;
				section.Marker.Size = size;
			}
		}
		else
		{
			size = this.barPointSize.TrackBarElement.Minimum;
			if (hasLinkedLayer && this.mainForm.MapPanel.gclass259_0[layerIndex] != null)
			{
				size = this.mainForm.MapPanel.gclass259_0[layerIndex].Size;
				if (size < this.barPointSize.TrackBarElement.Minimum)
				{
					size = this.barPointSize.TrackBarElement.Minimum;
				}
				if (size > this.barPointSize.TrackBarElement.Maximum)
				{
					size = this.barPointSize.TrackBarElement.Maximum;
				}
			}
		}
		// When the trackbar already holds this value, SyncTrackBarToLayer is called directly so
		// that the value label is still updated.
		if (this.barPointSize.TrackBarElement.Value != size)
		{
			this.barPointSize.TrackBarElement.Value = size;
		}
		else
		{
			this.SyncTrackBarToLayer(this.barPointSize, this.lblPointSizeValue);
		}
		this.btnPointColor.SetSelectedColor(ConversionExtensions.ToDrawingColor(section.Marker.Color));
		// A marker color that IsMapBackgroundColor reports is replaced on the button by the linked
		// map entry's DisplayColor. The section itself is left unchanged.
		if (ConversionExtensions.IsMapBackgroundColor(section.Marker.Color) && hasLinkedLayer && this.mainForm.MapPanel.gclass259_0[layerIndex] != null)
		{
			this.btnPointColor.SetSelectedColor(this.mainForm.MapPanel.gclass259_0[layerIndex].DisplayColor);
		}
	}

	/// <summary>
	/// Area counterpart of LoadPointSettings. Fill and outline styles are matched by comparing item
	/// text with the enum's ToString name, and the outline width follows the same negative-times-20
	/// and clamp-with-write-back rules as the point size.
	/// </summary>
	private void LoadAreaSettings(StyleSection section)
	{
		bool hasLinkedLayer;
		int layerIndex;
		this.GetLinkedLayerIndex(out hasLinkedLayer, out layerIndex);
		string text = section.Area.Pattern.ToString();
		for (int i = 0; i < this.cmbSubFillStyle.items.method_2(); i++)
		{
			if (this.cmbSubFillStyle.items.method_10(i).GetText() == text)
			{
				this.cmbSubFillStyle.SelectedIndex(i);
				break;
			}
		}
		text = section.Area.OutlineStyle.ToString();
		for (int i = 0; i < this.cmbSubOutlineStyle.items.method_2(); i++)
		{
			if (this.cmbSubOutlineStyle.items.method_10(i).GetText() == text)
			{
				this.cmbSubOutlineStyle.SelectedIndex(i);
				break;
			}
		}
		int width = section.Area.OutlineWidth;
		if (width < 0)
		{
			width = -width * 20;
		}
		else if (width == 0)
		{
			width = 1;
		}
		if (width > this.barSubOutlineWidth.TrackBarElement.Maximum)
		{
			width = this.barSubOutlineWidth.TrackBarElement.Maximum;
			section.Area.OutlineWidth = width;
		}
		if (width < this.barSubOutlineWidth.TrackBarElement.Minimum)
		{
			width = this.barSubOutlineWidth.TrackBarElement.Minimum;
			section.Area.OutlineWidth = width;
		}
		if (this.barSubOutlineWidth.TrackBarElement.Value != width)
		{
			this.barSubOutlineWidth.TrackBarElement.Value = width;
		}
		else
		{
			this.SyncTrackBarToLayer(this.barSubOutlineWidth, this.lblSubOutlineWidthValue);
		}
		this.btnSubColor.SetSelectedColor(ConversionExtensions.ToDrawingColor(section.Area.Color));
		this.btnSubOutlineColor.SetSelectedColor(ConversionExtensions.ToDrawingColor(section.Area.OutlineColor));
		if (ConversionExtensions.IsMapBackgroundColor(section.Area.Color) && hasLinkedLayer && this.mainForm.MapPanel.gclass259_0[layerIndex] != null)
		{
			this.btnSubColor.SetSelectedColor(this.mainForm.MapPanel.gclass259_0[layerIndex].DisplayColor);
		}
	}

	/// <summary>
	/// Formats a scale as text. Ratios above 1 are rounded, so 2.4 gives "2:1". Other ratios are
	/// inverted and truncated, so 0.25 gives "1:4" and 1.0 gives "1:1".
	/// </summary>
	private string FormatScaleRatio(double ratio)
	{
		if (ratio > 1.0)
		{
			return string.Format("{0}:1", Math.Round(ratio));
		}
		return string.Format("1:{0}", (int)(1.0 / ratio));
	}

	/// <summary>
	/// Updates the value label to the trackbar value divided by 20, rounded to one decimal (for
	/// example 45 gives 2.3). Unless events are suppressed, it also writes the raw trackbar value
	/// into the property that matches the given trackbar on every selected section.
	/// </summary>
	private void SyncTrackBarToLayer(ClickJumpTrackBar trackBar, Label valueLabel)
	{
		double displayValue = Math.Round(trackBar.TrackBarElement.Value * 1.0 / 20.0, 1);
		valueLabel.Text = string.Format(Localizer2.GetLocalizedString("6763"), displayValue);
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections != null && sections.Count != 0)
			{
				int value = trackBar.TrackBarElement.Value;
				for (int i = 0; i < sections.Count; i++)
				{
					// The trackbar is identified by reference. Any trackbar other than these three
					// updates only the label and the NeedsRefresh flag.
					if (trackBar == this.barPointSize)
					{
						sections[i].Marker.Size = value;
					}
					else if (trackBar == this.barLineWidth)
					{
						sections[i].Line.Width = value;
					}
					else if (trackBar == this.barSubOutlineWidth)
					{
						sections[i].Area.OutlineWidth = value;
					}
				}
				this.gclass259_0.NeedsRefresh = true;
				// Point size and line width are also copied to the Size of the linked map panel
				// entry. This happens only when the layer is in view, the entry exists and the
				// value is not the GIS_RENDER_SIZE marker. The outline-width trackbar never
				// touches the map panel.
				if (trackBar == this.barPointSize)
				{
					if (this.gclass259_0.IsInView && this.mainForm.MapPanel.gclass259_0[this.gclass259_0.LayerIndex] != null && value != TGIS_Utils.GIS_RENDER_SIZE())
					{
						this.mainForm.MapPanel.gclass259_0[this.gclass259_0.LayerIndex].Size = value;
						return;
					}
				}
				else if (trackBar == this.barLineWidth && this.gclass259_0.IsInView && this.mainForm.MapPanel.gclass259_0[this.gclass259_0.LayerIndex] != null && value != TGIS_Utils.GIS_RENDER_SIZE())
				{
					this.mainForm.MapPanel.gclass259_0[this.gclass259_0.LayerIndex].Size = value;
				}
				return;
			}
		}
	}

	/// <summary>
	/// Shows one section's label settings in the label controls, then selects the matching favorite
	/// in gcontrol5_0, or clears that selection when TryBuildLabelSettings finds none.
	/// </summary>
	private void LoadLabelSettings(StyleSection section)
	{
		this.txtExpression.Text = VectorLayerExtensions.GetLabelText(section);
		// The outline box counts as checked only when width, pattern and outline style all match
		// what chkLabelOutline_CheckedChanged writes for the checked state.
		if (section.Labels.OutlineWidth > 0 && section.Labels.Pattern == TGIS_BrushStyle.Solid && section.Labels.OutlineStyle == TGIS_PenStyle.Solid)
		{
			this.chkLabelOutline.Checked = true;
		}
		else
		{
			this.chkLabelOutline.Checked = false;
		}
		this.btnBackColor.SetSelectedColor(ConversionExtensions.ToDrawingColor(section.Labels.Color));
		this.positionPicker.SetParamsSection(section);
		// Font size is clamped to the numeric control's range before display. The section is left
		// unchanged.
		int size = section.Labels.Font.Size;
		if ((decimal)size < this.numFontSize.Minimum)
		{
			size = (int)this.numFontSize.Minimum;
		}
		if ((decimal)size > this.numFontSize.Maximum)
		{
			size = (int)this.numFontSize.Maximum;
		}
		this.numFontSize.Value = size;
		this.chkAvoidOverlap.Checked = section.Labels.Allocator;
		this.chkAvoidDuplicates.Checked = !section.Labels.Duplicates;
		// Rotate is stored in radians and shown in whole degrees, so 1.5708 is displayed as 90.
		size = (int)Math.Round(section.Labels.Rotate * 180.0 / 3.141592653589793);
		this.numRotate.Value = size;
		size = -1;
		// Turns the alignment into a combo index. Follow becomes index 5 when CenterPositionFlag
		// is set, otherwise index 4.
		switch (section.Labels.Alignment)
		{
		case TGIS_LabelAlignment.Single:
			size = 0;
			break;
		case TGIS_LabelAlignment.LeftJustify:
			size = 1;
			break;
		case TGIS_LabelAlignment.Center:
			size = 2;
			break;
		case TGIS_LabelAlignment.RightJustify:
			size = 3;
			break;
		case TGIS_LabelAlignment.Follow:
			if ((section.Labels.Position & CenterPositionFlag) == CenterPositionFlag)
			{
				size = 5;
			}
			else
			{
				size = 4;
			}
			break;
		}
		// Alignments with no case, and indices beyond the combo's item count, fall back to index 1
		// (LeftJustify).
		if (size < 0 || size >= this.cmbAlignment.items.method_2())
		{
			size = 1;
		}
		this.cmbAlignment.SelectedIndex(size);
		// The error label is visible exactly when the label expression text is empty.
		this.lblError.Visible = string.IsNullOrEmpty(this.txtExpression.Text);
		FavoriteEntry entry;
		if (this.TryBuildLabelSettings(out entry))
		{
			this.gcontrol5_0.SelectFavorite(entry);
		}
		else
		{
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	/// <summary>
	/// Rebuilds cmbPointStyle from the TGIS_MarkerStyle enum. A temporary ComboBoxWithDefaultText
	/// supplies the text and Tag pairs, and each Tag becomes the item Value that LoadPointSettings
	/// compares.
	/// </summary>
	private void FillPointStyles()
	{
		this.cmbPointStyle.items.Clear();
		ComboBoxWithDefaultText enumCombo = new ComboBoxWithDefaultText();
		enumCombo.FillFromEnum(typeof(TGIS_MarkerStyle));
		for (int i = 0; i < enumCombo.Items.Count; i++)
		{
			ListItem item = new ListItem(enumCombo.Items[i].Text);
			item.Value = enumCombo.Items[i].Tag;
			this.cmbPointStyle.items.AddItem(item);
		}
		((Component)enumCombo).Dispose();
	}

	/// <summary>
	/// Writes the back-color button's color into Labels.Color of every selected section, then
	/// re-checks which favorite matches.
	/// </summary>
	private void ApplyLabelBackColor(object sender, EventArgs e)
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			TGIS_Color color = ConversionExtensions.ToTatukColor(this.btnBackColor.GetSelectedColor());
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Labels.Color = color;
			}
			this.gclass259_0.NeedsRefresh = true;
			FavoriteEntry entry;
			if (this.TryBuildLabelSettings(out entry))
			{
				this.gcontrol5_0.SelectFavorite(entry);
				return;
			}
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	/// <summary>
	/// Each label handler below follows one pattern: write one label property to all selected
	/// sections, flag a refresh, then select the matching favorite in gcontrol5_0 or clear its
	/// selection with -1.
	/// </summary>
	private void numFontSize_ValueChanged(object sender, EventArgs e)
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			int size = (int)this.numFontSize.Value;
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Labels.Font.Size = size;
			}
			this.gclass259_0.NeedsRefresh = true;
			FavoriteEntry entry;
			if (this.TryBuildLabelSettings(out entry))
			{
				this.gcontrol5_0.SelectFavorite(entry);
				return;
			}
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	private void chkLabelOutline_CheckedChanged(object sender, EventArgs e)
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				if (this.chkLabelOutline.Checked)
				{
					// Checked writes width 2 with solid pattern and solid outline style. Unchecked
					// writes width 0 with Clear for both. These are the states LoadLabelSettings
					// tests for.
					sections[i].Labels.OutlineWidth = 2;
					sections[i].Labels.Pattern = TGIS_BrushStyle.Solid;
					sections[i].Labels.OutlineStyle = TGIS_PenStyle.Solid;
				}
				else
				{
					sections[i].Labels.OutlineWidth = 0;
					sections[i].Labels.Pattern = TGIS_BrushStyle.Clear;
					sections[i].Labels.OutlineStyle = TGIS_PenStyle.Clear;
				}
			}
			this.gclass259_0.NeedsRefresh = true;
			FavoriteEntry entry;
			if (this.TryBuildLabelSettings(out entry))
			{
				this.gcontrol5_0.SelectFavorite(entry);
				return;
			}
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	private void chkAvoidOverlap_CheckedChanged(object sender, EventArgs e)
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Labels.Allocator = this.chkAvoidOverlap.Checked;
			}
			this.gclass259_0.NeedsRefresh = true;
			FavoriteEntry entry;
			if (this.TryBuildLabelSettings(out entry))
			{
				this.gcontrol5_0.SelectFavorite(entry);
				return;
			}
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	private void chkAvoidDuplicates_CheckedChanged(object sender, EventArgs e)
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				// Inverted, because the box means avoid duplicates while the property allows them.
				sections[i].Labels.Duplicates = !this.chkAvoidDuplicates.Checked;
			}
			this.gclass259_0.NeedsRefresh = true;
			FavoriteEntry entry;
			if (this.TryBuildLabelSettings(out entry))
			{
				this.gcontrol5_0.SelectFavorite(entry);
				return;
			}
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	private void numRotate_ValueChanged(object sender, EventArgs e)
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			// The control value is cut to an integer before converting degrees to radians, so 90
			// becomes about 1.5708.
			double rotate = (int)this.numRotate.Value * 3.141592653589793 / 180.0;
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Labels.Rotate = rotate;
			}
			this.gclass259_0.NeedsRefresh = true;
			FavoriteEntry entry;
			if (this.TryBuildLabelSettings(out entry))
			{
				this.gcontrol5_0.SelectFavorite(entry);
				return;
			}
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	/// <summary>
	/// Unlike the label handlers, the area and line Apply methods do not update the favorite
	/// selection.
	/// </summary>
	private void ApplySubOutlineColor()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Area.OutlineColor = ConversionExtensions.ToTatukColor(this.btnSubOutlineColor.GetSelectedColor());
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	/// <summary>
	/// Writes the button's color to the line, marker or area color that matches the button, then
	/// marks the selected sections as not rendered and redraws their gallery icons.
	/// </summary>
	private void ApplyColorToSelection(ShapeColorButton colorButton)
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			Color color = colorButton.GetSelectedColor();
			Color backgroundColor = MapControl.smethod_22();
			// A color equal to MapControl.smethod_22's color has each RGB channel lowered by one,
			// so white (255,255,255) is stored as (254,254,254) and never equals that color
			// exactly.
			if (AppHelpers.SameArgbColor(color, backgroundColor))
			{
				color = Color.FromArgb((int)color.A, (int)(color.R - 1), (int)(color.G - 1), (int)(color.B - 1));
			}
			TGIS_Color tatukColor = ConversionExtensions.ToTatukColor(color);
			if (colorButton == this.btnLineColor)
			{
				for (int i = 0; i < sections.Count; i++)
				{
					sections[i].Line.Color = tatukColor;
				}
				this.gclass259_0.NeedsRefresh = true;
			}
			else if (colorButton == this.btnPointColor)
			{
				for (int j = 0; j < sections.Count; j++)
				{
					sections[j].Marker.Color = tatukColor;
				}
				this.gclass259_0.NeedsRefresh = true;
			}
			else if (colorButton == this.btnSubColor)
			{
				for (int k = 0; k < sections.Count; k++)
				{
					sections[k].Area.Color = tatukColor;
				}
				this.gclass259_0.NeedsRefresh = true;
			}
			// This reset runs for any button, even one that matches none of the three branches, so
			// icons are re-rendered after every call.
			for (int l = 0; l < sections.Count; l++)
			{
				sections[l].IsRendered = false;
				sections[l].HasZones = false;
			}
			this.RefreshSelectedIcons();
			// The linked map panel entry receives the adjusted System.Drawing color, not the TGIS
			// color.
			if (this.gclass259_0.IsInView && this.mainForm.MapPanel.gclass259_0[this.gclass259_0.LayerIndex] != null)
			{
				this.mainForm.MapPanel.gclass259_0[this.gclass259_0.LayerIndex].DisplayColor = color;
			}
		}
	}

	/// <summary>
	/// Re-renders a 24 by 24 icon for each selected gallery item from the StyleSection held in the
	/// item label's Tag. Only selected items are redrawn.
	/// </summary>
	private void RefreshSelectedIcons()
	{
		for (int i = 0; i < this.gclass201_0.Items.Count; i++)
		{
			if (this.gclass201_0.Items[i].Selected)
			{
				StyleSection section = (StyleSection)this.gclass201_0.Items[i].Label.Tag;
				this.gclass201_0.Items[i].Label.Image = this.RenderSectionIcon(section, 24, 24, 0, true);
			}
		}
	}

	private void ApplyLineStyle()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			TGIS_PenStyle penStyle;
			try
			{
				// Enum.Parse needs the combo text to be a TGIS_PenStyle name. Any text that fails
				// to parse falls back to Solid. The fill and point-style methods fall back to
				// Solid and Circle in the same way.
				penStyle = (TGIS_PenStyle)Enum.Parse(typeof(TGIS_PenStyle), this.cmbLineStyle.Text);
			}
			catch
			{
				penStyle = TGIS_PenStyle.Solid;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Line.Style = penStyle;
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	private void ApplyPointStyle()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			TGIS_MarkerStyle markerStyle;
			try
			{
				markerStyle = (TGIS_MarkerStyle)Enum.Parse(typeof(TGIS_MarkerStyle), this.cmbPointStyle.Text);
			}
			catch
			{
				markerStyle = TGIS_MarkerStyle.Circle;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Marker.Style = markerStyle;
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	private void ApplyPointOutline()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				// Checking sets width 2 and a black outline. Unchecking only sets the width to 0
				// and keeps the outline color.
				if (this.chkPointOutline.Checked)
				{
					sections[i].Marker.OutlineWidth = 2;
					sections[i].Marker.OutlineColor = TGIS_Color.Black;
				}
				else
				{
					sections[i].Marker.OutlineWidth = 0;
				}
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	private void ApplyLineOutline()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				if (this.chkLineOutline.Checked)
				{
					sections[i].Line.OutlineWidth = 2;
					sections[i].Line.OutlineColor = TGIS_Color.Black;
				}
				else
				{
					sections[i].Line.OutlineWidth = 0;
				}
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	private void ApplyLabelAlignment()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			// With no alignment selected, LeftJustify is applied and CenterPositionFlag is
			// cleared.
			TGIS_LabelAlignment alignment = TGIS_LabelAlignment.LeftJustify;
			bool isCentered = false;
			if (this.cmbAlignment.SelectedIndex() >= 0)
			{
				alignment = (TGIS_LabelAlignment)this.cmbAlignment.items.method_10(this.cmbAlignment.SelectedIndex()).Value;
				// The second Follow entry is recognised by reference to alternateFollowItem, since
				// both Follow entries carry the same alignment value.
				isCentered = (this.cmbAlignment.items.method_10(this.cmbAlignment.SelectedIndex()) == this.alternateFollowItem);
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Labels.Alignment = alignment;
				if (isCentered)
				{
					sections[i].Labels.Position |= CenterPositionFlag;
				}
				else
				{
					sections[i].Labels.Position &= ~CenterPositionFlag;
				}
			}
			this.gclass259_0.NeedsRefresh = true;
			FavoriteEntry entry;
			if (this.TryBuildLabelSettings(out entry))
			{
				this.gcontrol5_0.SelectFavorite(entry);
				return;
			}
			this.gcontrol5_0.SelectedIndex(-1);
		}
	}

	private void ApplySubFillStyle()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			string styleName = this.cmbSubFillStyle.Text;
			TGIS_BrushStyle brushStyle;
			try
			{
				brushStyle = (TGIS_BrushStyle)Enum.Parse(typeof(TGIS_BrushStyle), styleName);
			}
			catch
			{
				brushStyle = TGIS_BrushStyle.Solid;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Area.Pattern = brushStyle;
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	private void ApplySubOutlineStyle()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			string styleName = this.cmbSubOutlineStyle.Text;
			TGIS_PenStyle penStyle;
			try
			{
				penStyle = (TGIS_PenStyle)Enum.Parse(typeof(TGIS_PenStyle), styleName);
			}
			catch
			{
				penStyle = TGIS_PenStyle.Solid;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Area.OutlineStyle = penStyle;
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	/// <summary>
	/// Legend and query text are applied only when exactly one section is selected. The gallery
	/// caption is then rebuilt through BuildSectionText. With several or no sections selected,
	/// nothing is written.
	/// </summary>
	private void ApplyLegend()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null)
			{
				return;
			}
			if (sections.Count == 1)
			{
				sections[0].Legend = this.txtLegend.Text;
				this.gclass201_0.SelectedItems[0].Label.Text = this.BuildSectionText(sections[0]);
				this.gclass201_0.Refresh();
				this.gclass259_0.NeedsRefresh = true;
			}
		}
	}

	private void ApplyQuery()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null)
			{
				return;
			}
			if (sections.Count == 1)
			{
				sections[0].Query = this.txtQuery.Text;
				this.gclass201_0.SelectedItems[0].Label.Text = this.BuildSectionText(sections[0]);
				this.gclass201_0.Refresh();
				this.gclass259_0.NeedsRefresh = true;
			}
		}
	}

	private void ApplyVisible()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null)
		{
			List<StyleSection> sections = this.GetSelectedSections();
			if (sections == null || sections.Count == 0)
			{
				return;
			}
			for (int i = 0; i < sections.Count; i++)
			{
				sections[i].Visible = this.chkVisible.Checked;
			}
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	/// <summary>
	/// The two DEM settings apply to the pixel params section of gclass259_0, not to the gallery
	/// selection. Nothing happens when that pixel section is null.
	/// </summary>
	private void ApplyDemShadow()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null && this.gclass259_0.tgis_ParamsSectionPixel_0 != null)
		{
			this.gclass259_0.tgis_ParamsSectionPixel_0.Pixel.GridShadow = this.chkDEMShadow.Checked;
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	private void ApplyDemAntialiasing()
	{
		if (!this.SuppressEvents && this.gclass259_0 != null && this.gclass259_0.tgis_ParamsSectionPixel_0 != null)
		{
			this.gclass259_0.tgis_ParamsSectionPixel_0.Pixel.Antialias = this.chkDEMAntialiasing.Checked;
			this.gclass259_0.NeedsRefresh = true;
		}
	}

	/// <summary>
	/// Keeps the select-all box, the section caption and the command states in step with the
	/// gallery selection. When events are not already suppressed, it also loads the selected
	/// sections into the editor controls.
	/// </summary>
	private void gallery_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		// IsSyncingSelection is raised only while chkSelectAll is updated to show whether every
		// gallery item is selected.
		this.IsSyncingSelection = true;
		NGalleryItem[] selectedItems = this.gclass201_0.SelectedItems;
		this.chkSelectAll.Checked = (selectedItems != null && selectedItems.Length == this.gclass201_0.Items.Count);
		this.IsSyncingSelection = false;
		if (this.gclass259_0 != null && this.gclass259_0.IsVector)
		{
			if (selectedItems != null && selectedItems.Length != 0)
			{
				if (selectedItems.Length == 1)
				{
					StyleSection section = (StyleSection)selectedItems[0].Label.Tag;
					// The caption is the single section's legend, a localized text when all items
					// are selected, or a count such as 3 when some are selected.
					if (string.IsNullOrEmpty(section.Legend))
					{
						this.lblSection.Text = this.CaptionText();
					}
					else
					{
						this.lblSection.Text = section.Legend;
					}
				}
				else if (selectedItems.Length == this.gclass201_0.Items.Count)
				{
					this.lblSection.Text = Localizer2.GetLocalizedString("8620");
				}
				else
				{
					this.lblSection.Text = string.Format(Localizer2.GetLocalizedString("8621"), selectedItems.Length);
				}
			}
			else
			{
				this.lblSection.Text = string.Empty;
			}
			// Centers the caption between line1 and the right edge of pnlMain. For example, with a
			// width of 400, line1 at X 100 and a label 100 wide, X = (400-100-100)/2+100 = 200.
			this.lblSection.Location = new Point((this.pnlMain.Width - this.line1.Location.X - this.lblSection.Width) / 2 + this.line1.Location.X, this.lblSection.Location.Y);
			this.btnSubGradient.Enabled = (selectedItems != null && selectedItems.Length == 1);
		}
		else
		{
			this.lblSection.Text = string.Empty;
		}
		// While the form is already suppressing events, only the command states are updated and
		// the controls are not reloaded.
		if (this.SuppressEvents)
		{
			this.SelectionCommand.Enabled = (selectedItems != null && selectedItems.Length != 0);
			this.LayerCommand.Enabled = this.gclass259_0.IsVector;
			this.GroupCommand.Enabled = (this.gclass259_0.IsVector && selectedItems != null && selectedItems.Length > 1);
			return;
		}
		List<StyleSection> sections = null;
		bool wasSuppressed = this.SuppressEvents;
		try
		{
			// Suppressing events here makes every Apply handler in this file return while
			// RefreshControlStates fills the controls, so loaded values are not written back into
			// the sections.
			this.SuppressEvents = true;
			sections = this.GetSelectedSections();
			if (sections.Count == 0)
			{
				this.GroupCommand.Enabled = false;
				this.SelectionCommand.Enabled = false;
			}
			else
			{
				this.RefreshControlStates();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// The finally block restores the earlier SuppressEvents value. It then recomputes the
			// command states from the sections actually read, which still works when an exception
			// left sections null.
			this.SuppressEvents = wasSuppressed;
			this.SelectionCommand.Enabled = (sections != null && sections.Count > 0);
			this.LayerCommand.Enabled = this.gclass259_0.IsVector;
			this.GroupCommand.Enabled = (this.gclass259_0.IsVector && sections != null && sections.Count > 1);
		}
	}

	/// <summary>
	/// Collects the StyleSection from the label Tag of each selected gallery item, in gallery
	/// order. Items whose Tag is not a StyleSection are skipped, and the result is an empty list,
	/// never null, when nothing qualifies.
	/// </summary>
	private List<StyleSection> GetSelectedSections()
	{
		List<StyleSection> sections = new List<StyleSection>();
		for (int i = 0; i < this.gclass201_0.Items.Count; i++)
		{
			if (this.gclass201_0.Items[i].Selected)
			{
				StyleSection section = this.gclass201_0.Items[i].Label.Tag as StyleSection;
				if (section != null)
				{
					sections.Add(section);
				}
			}
		}
		return sections;
	}
}
