/*
 * Part of the layer-properties control that edits the selected style sections of the layer in
 * gclass259_0. It covers colour ramps chosen in a gradient popup, minimum and maximum visibility
 * scales, and chart settings. Chart settings move between the grids and each section as
 * colon-separated strings: series fields go in Render.Chart, legend labels in Chart.Legend, and
 * both strings start with two reserved slots. Handlers that change sections check SuppressEvents
 * and gclass259_0 first, and they set NeedsRefresh only after at least one section or pixel
 * parameter has changed. cmbChartStyle indices mean 0 none, 1 bar, 2 pie, 3 bar by scenario and 4
 * pie by scenario.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class BaseLayerProperties : UserControl
{
  /// <summary>
  /// Opens the gradient picker for the single selected section and applies the chosen ramp to it.
  /// The shape type passed to the ramp depends on which button was clicked. Zero or several
  /// selected sections, a raster layer, or a popup that can't activate yet all leave things
  /// unchanged.
  /// </summary>
  private void ShowGradientPopup(NButton button, ShapeColorButton colorButton)
  {
    try
    {
      if (!MyPopup.CanActivate())
      {
        return;
      }
      if (this.gclass259_0 != null && this.gclass259_0.IsVector)
      {
        List<StyleSection> lists = null;
        lists = this.GetSelectedSections();
        if (lists.Count != 1)
        {
          return;
        }
        StyleSection item = lists[0];
        // The offset lines up the popup's right edge with the button's right edge and raises it
        // one pixel. Everything after Display reads the picker's result and then disposes it, so
        // it relies on Display returning only after the popup has closed.
        Nevron.UI.WinForm.Controls.NPopup nPopup = this.mainForm.CreatePopup(this.mainForm.MapPanel);
        Gradient gradient = new Gradient(this.gclass259_0.LayerName, item, nPopup);
        nPopup.PlacementTarget = button;
        nPopup.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(button.Width - gradient.Width, -1);
        nPopup.HostedControl = gradient;
        nPopup.Rounding = Nevron.UI.PopupRounding.None;
        nPopup.HasShadow = false;
        nPopup.BorderStyle = Nevron.UI.WinForm.Controls.PopupBorderStyle.Rectangular;
        nPopup.Size = new Nevron.GraphicsCore.NSize(gradient.Size.Width, gradient.Size.Height);
        nPopup.Closed += new EventHandler(this.OnPopupClosed);
        // isLoading and gclass313_0 are set together in LoadContext, so the picker opens on that
        // style's attribute.
        if (this.isLoading)
        {
          gradient.LoadGradientAttribute(this.gclass313_0);
        }
        nPopup.Display();
        MyPopup.lastClickTime = DateTime.Now;
        nPopup.Dispose();
        nPopup = null;
        bool applied = gradient.Applied;
        LayerStyle style = gradient.SelectedStyle;
        gradient.Dispose();
        gradient = null;
        if (applied)
        {
          // For the point and sub buttons, LayerIndex 4 under the SWMM engine keeps the layer's
          // own shape type instead of Point or Polygon.
          if (object.ReferenceEquals(button, this.btnPointGradient))
          {
            if (this.gclass259_0.LayerIndex == 4 && this.mainForm.IsSwmmEngine())
            {
              item.ApplyColorRamp(style, this.gclass259_0.tgis_ShapeType_0);
            }
            else
            {
              item.ApplyColorRamp(style, TGIS_ShapeType.Point);
            }
          }
          else if (object.ReferenceEquals(button, this.btnLineGradient))
          {
            item.ApplyColorRamp(style, TGIS_ShapeType.Arc);
          }
          else if (object.ReferenceEquals(button, this.btnSubGradient))
          {
            if (this.gclass259_0.LayerIndex == 4 && this.mainForm.IsSwmmEngine())
            {
              item.ApplyColorRamp(style, this.gclass259_0.tgis_ShapeType_0);
            }
            else
            {
              item.ApplyColorRamp(style, TGIS_ShapeType.Polygon);
            }
            if (this.mainForm.GetMeshBuilder().bool_4 && this.gclass259_0.LayerName == "2D cells")
            {
              item.Render.ColorDefault = ConversionExtensions.ToTatukColor(Color.White);
            }
          }
          else
          {
            item.ApplyColorRamp(style, this.gclass259_0.tgis_ShapeType_0);
          }
          // The expression becomes the legend only when the legend has one entry and the section
          // is rendered for every feature (no query), so that one label describes the whole layer.
          if (this.gclass201_0.Items.Count == 1 && item.IsRendered && string.IsNullOrEmpty(item.Query) && !string.IsNullOrEmpty(style.Expression))
          {
            string legend = style.Expression;
            item.Legend = legend;
            this.gclass201_0.Items[0].Label.Text = this.BuildSectionText(item);
            LayerWizard.SetLegendName(this.gclass259_0, legend);
          }
          this.gclass259_0.NeedsRefresh = true;
          this.RefreshSelectedIcons();
          colorButton.Refresh();
        }
        return;
      }
    }
    catch (Exception exception)
    {
      AppHelpers.ShowErrorDialog(exception, null);
    }
  }

  /// <summary>
  /// Gives activation back to the host window once the popup closes.
  /// </summary>
  private void OnPopupClosed(object sender, EventArgs e)
  {
    if (base.Parent != null)
    {
      Nevron.Interop.Win32.NUser32.SetActiveWindow(base.Parent.Handle);
    }
  }

  /// <summary>
  /// Each keystroke is parsed. Valid text turns black and is applied to every selected section, or
  /// to the pixel section of a raster layer. Invalid text turns red and changes nothing. An empty
  /// box is valid and means scale 0.
  /// </summary>
  private void txtMinScale_TextChanged(object sender, EventArgs e)
  {
    if (!this.SuppressEvents && this.gclass259_0 != null)
    {
      double d;
      bool parsed = this.TryParseScale(this.txtMinScale.Text, 0, out d);
      if (parsed)
      {
        this.txtMinScale.ForeColor = Color.Black;
        if (this.gclass259_0.IsVector)
        {
          List<StyleSection> lists = this.GetSelectedSections();
          if (lists != null && lists.Count != 0)
          {
            for (int i = 0; i < lists.Count; i++)
            {
              lists[i].MinScale = d;
            }
          }
          else
          {
            // With no section selected nothing changed, so the method returns before NeedsRefresh
            // is set.
            return;
          }
        }
        else if (this.gclass259_0.IsPixelLayer)
        {
          this.gclass259_0.tgis_ParamsSectionPixel_0.MinScale = d;
        }
        this.gclass259_0.NeedsRefresh = true;
        return;
      }
      this.txtMinScale.ForeColor = Color.Red;
      return;
    }
  }

  /// <summary>
  /// Same flow as the minimum box. Here an empty box gives 1.7e308, close to the largest double, so
  /// it sets no practical upper bound.
  /// </summary>
  private void txtMaxScale_TextChanged(object sender, EventArgs e)
  {
    if (!this.SuppressEvents && this.gclass259_0 != null)
    {
      double d;
      bool parsed = this.TryParseScale(this.txtMaxScale.Text, 1.7e308, out d);
      if (parsed)
      {
        this.txtMaxScale.ForeColor = Color.Black;
        if (this.gclass259_0.IsVector)
        {
          List<StyleSection> lists = this.GetSelectedSections();
          if (lists != null && lists.Count != 0)
          {
            for (int i = 0; i < lists.Count; i++)
            {
              lists[i].MaxScale = d;
            }
          }
          else
          {
            return;
          }
        }
        else if (this.gclass259_0.IsPixelLayer)
        {
          this.gclass259_0.tgis_ParamsSectionPixel_0.MaxScale = d;
        }
        this.gclass259_0.NeedsRefresh = true;
        return;
      }
      this.txtMaxScale.ForeColor = Color.Red;
      return;
    }
  }

  /// <summary>
  /// Accepts only an "a:b" ratio of two integers and returns a divided by b. For example, "1:5000"
  /// gives 1/5000 = 0.0002. Empty or null text succeeds with defaultValue. A missing colon or a
  /// leading colon gives false, and so do non-integer parts such as "1:50.5", which make Convert
  /// throw.
  /// </summary>
  private bool TryParseScale(string text, double defaultValue, out double scale)
  {
    scale = defaultValue;
    if (string.IsNullOrEmpty(text))
    {
      return true;
    }
    try
    {
      int colonIndex = text.IndexOf(':');
      if (colonIndex > 0)
      {
        int numerator = Convert.ToInt32(text.Substring(0, colonIndex));
        text = text.Substring(colonIndex + 1);
        int denominator = Convert.ToInt32(text);
        // The cast makes this a floating-point division, so "1:0" gives infinity instead of
        // throwing.
        scale = (double)numerator * 1 / denominator;
        return true;
      }
    }
    catch
    {
    }
    return false;
  }

  /// <summary>
  /// Copies the viewer's current scale into the box and into the sections. SuppressEvents stops the
  /// TextChanged handler from parsing the text again. The finally block clears the flag on every
  /// exit, and any exception is swallowed.
  /// </summary>
  private void minScaleApplyCommand_Click(object sender, CommandEventArgs e)
  {
    try
    {
      if (this.gclass259_0 == null)
      {
        return;
      }
      this.SuppressEvents = true;
      this.txtMinScale.Text = this.mainForm.tgis_ViewerWnd_0.ScaleAsText;
      if (this.gclass259_0.IsVector)
      {
        List<StyleSection> lists = this.GetSelectedSections();
        if (lists != null && lists.Count != 0)
        {
          for (int i = 0; i < lists.Count; i++)
          {
            // The numeric ScaleAsFloat is stored directly, so the value does not depend on how
            // ScaleAsText parses.
            lists[i].MinScale = this.mainForm.tgis_ViewerWnd_0.ScaleAsFloat;
          }
        }
        else
        {
          return;
        }
      }
      else if (this.gclass259_0.IsPixelLayer)
      {
        this.gclass259_0.tgis_ParamsSectionPixel_0.MinScale = this.mainForm.tgis_ViewerWnd_0.ScaleAsFloat;
      }
      this.gclass259_0.NeedsRefresh = true;
      return;
    }
    catch
    {
      return;
    }
    finally
    {
      this.SuppressEvents = false;
    }
  }

  private void maxScaleApplyCommand_Click(object sender, CommandEventArgs e)
  {
    try
    {
      if (this.gclass259_0 == null)
      {
        return;
      }
      this.SuppressEvents = true;
      this.txtMaxScale.Text = this.mainForm.tgis_ViewerWnd_0.ScaleAsText;
      if (this.gclass259_0.IsVector)
      {
        List<StyleSection> lists = this.GetSelectedSections();
        if (lists != null && lists.Count != 0)
        {
          for (int i = 0; i < lists.Count; i++)
          {
            lists[i].MaxScale = this.mainForm.tgis_ViewerWnd_0.ScaleAsFloat;
          }
        }
        else
        {
          return;
        }
      }
      else if (this.gclass259_0.IsPixelLayer)
      {
        this.gclass259_0.tgis_ParamsSectionPixel_0.MaxScale = this.mainForm.tgis_ViewerWnd_0.ScaleAsFloat;
      }
      this.gclass259_0.NeedsRefresh = true;
      return;
    }
    catch
    {
      return;
    }
    finally
    {
      this.SuppressEvents = false;
    }
  }

  /// <summary>
  /// Clearing the box fires txtMinScale_TextChanged, which treats empty text as scale 0 and writes
  /// it to the sections.
  /// </summary>
  private void minScaleRemoveCommand_Click(object sender, CommandEventArgs e)
  {
    this.txtMinScale.Text = string.Empty;
  }

  /// <summary>
  /// As with the minimum, clearing fires the TextChanged handler, which stores the 1.7e308 default.
  /// </summary>
  private void maxScaleRemoveCommand_Click(object sender, CommandEventArgs e)
  {
    this.txtMaxScale.Text = string.Empty;
  }

  /// <summary>
  /// Builds a label favourite from the label controls. It needs a vector layer and non-empty
  /// expression text. The control-to-property pairing written here is the pairing any code reading
  /// a FavoriteEntry must use.
  /// </summary>
  internal bool TryBuildLabelSettings(out FavoriteEntry entry)
  {
    entry = null;
    if (this.gclass259_0 != null && this.gclass259_0.IsVector)
    {
      if (string.IsNullOrEmpty(this.txtExpression.Text))
      {
        return false;
      }
      entry = new FavoriteEntry(this.gclass259_0.LayerName);
      entry.SetDescription(this.txtExpression.Text);
      entry.Color = this.btnBackColor.GetSelectedColor();
      entry.Padding = (int)this.numFontSize.Value;
      entry.Weight = (int)this.numRotate.Value;
      entry.Rank = this.cmbAlignment.SelectedIndex();
      entry.IsVisible = this.chkLabelOutline.Checked;
      entry.IsEditable = this.chkAvoidOverlap.Checked;
      entry.IsLocked = this.chkAvoidDuplicates.Checked;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Builds a chart favourite from the current chart controls. It fails when TryBuildChartValues
  /// reports no field in the plain modes, or no checked scenario in the scenario modes.
  /// ScenarioMode is true for combo indices 3 and 4.
  /// </summary>
  internal bool TryBuildChartSettings(out ChartFavorite favorite)
  {
    favorite = null;
    if (this.gclass259_0 != null && this.gclass259_0.IsVector)
    {
      string chartSeries;
      string legendLabels;
      if (!this.TryBuildChartValues(out chartSeries, out legendLabels))
      {
        return false;
      }
      favorite = new ChartFavorite(this.gclass259_0.LayerName);
      favorite.ChartStyle = this.GetChartStyle();
      favorite.Size = BaseLayerProperties.GetChartSize(this.numChartSize);
      favorite.MaxY = this.txtChartMaxY.Text;
      favorite.ChartSeries = chartSeries;
      favorite.LegendLabels = legendLabels;
      favorite.Colors = this.BuildScenarioString();
      favorite.ScenarioMode = this.cmbChartStyle.SelectedIndex() > 2;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Writes each Color cell in gridChart column 0 as its Win32 COLORREF value followed by ':'. For
  /// example, pure red gives "255:". Rows whose cell is not a Color are skipped, so later colours
  /// move up one position.
  /// </summary>
  private string BuildScenarioString()
  {
    string colors = string.Empty;
    for (int i = 0; i < this.gridChart.Rows.Count; i++)
    {
      object cellValue = this.gridChart.Rows[i].Cells[0].Value;
      if (cellValue is Color)
      {
        Color value = (Color)cellValue;
        colors = string.Concat(colors, System.Drawing.ColorTranslator.ToWin32(value).ToString(), ":");
      }
    }
    return colors;
  }

  /// <summary>
  /// Fills combo with every TGIS_PenStyle name, using a temporary combo to list the names, and
  /// selects the entry that matches selected (trimmed, case-insensitive). If several match, the
  /// last one is selected. With no match, the first entry is selected.
  /// </summary>
  internal static void PopulatePenStyles(string selected, ItemGridControl combo)
  {
    combo.items.Clear();
    TGIS_PenStyle penStyle;
    ListItem item;
    ComboBoxWithDefaultText styles = new ComboBoxWithDefaultText();
    styles.FillFromEnum(typeof(TGIS_PenStyle));
    for (int i = 0; i < styles.Items.Count; i++)
    {
      penStyle = (TGIS_PenStyle)Enum.Parse(typeof(TGIS_PenStyle), styles.Items[i].Text);
      item = new ListItem(styles.Items[i].Text);
      item.Value = penStyle;
      combo.items.AddItem(item);
      if (AppHelpers.EqualsIgnoreCaseTrimmed(selected, styles.Items[i].Text))
      {
        combo.SelectedIndex(combo.items.method_2() - 1);
      }
    }
    styles.Dispose();
    if (combo.SelectedIndex() < 0)
    {
      combo.SelectedIndex(0);
    }
  }

  /// <summary>
  /// isLoading and gclass313_0 are set before the layer settings load, and selection sync stays
  /// suspended until loading ends. The style's expression is then added to chartFields, so
  /// BuildFieldAliasMap can translate it when a series is built.
  /// </summary>
  internal void LoadContext(LayerStyle style)
  {
    this.isLoading = true;
    this.gclass313_0 = style;
    this.SuspendSelectionSync();
    this.LoadLayerSettings(style.gclass259_0);
    this.RefreshAllViews();
    ColumnInfo2 column = new ColumnInfo2(style.Expression, style.Title, TGIS_FieldType.Float, 3);
    this.chartFields.Add(column);
    this.ResumeSelectionSync();
  }

  /// <summary>
  /// Control enablement updates even while events are suppressed. Only a real user change alters
  /// sections: index 0 clears their charts, and any other index sets the style. If some section has
  /// no series yet, the full series and legend are written through ApplyChartToLayers.
  /// </summary>
  private void OnChartStyleChanged(object sender, EventArgs e)
  {
    this.UpdateChartControls();
    if (!this.SuppressEvents && this.gclass259_0 != null)
    {
      this.gclass259_0.IsChecked = this.IsChartStyleAdvanced();
      TGIS_ChartStyle tgisChartStyle;
      System.Collections.Generic.List<StyleSection> lists = this.GetSelectedSections();
      if (lists != null && lists.Count != 0)
      {
        try
        {
          bool flag = false;
          if (this.cmbChartStyle.SelectedIndex() <= 0)
          {
            for (int i = 0; i < lists.Count; i++)
            {
              lists[i].ClearChart();
            }
          }
          else
          {
            tgisChartStyle = this.GetChartStyle();
            flag = false;
            for (int j = 0; j < lists.Count; j++)
            {
              lists[j].Chart.Style = tgisChartStyle;
              if (string.IsNullOrEmpty(lists[j].Render.Chart))
              {
                flag = true;
              }
            }
            if (flag)
            {
              this.ApplyChartToLayers();
            }
          }
        }
        catch (Exception exception)
        {
          AppHelpers.ShowErrorDialog(exception, null);
        }
        finally
        {
          // NeedsRefresh is set in finally, so it is still set after an error.
          this.gclass259_0.NeedsRefresh = true;
        }
      }
      return;
    }
  }

  /// <summary>
  /// Pie for combo indices 2 and 4. Bar for everything else, including index 0.
  /// </summary>
  private TGIS_ChartStyle GetChartStyle()
  {
    TGIS_ChartStyle tgisChartStyle = TGIS_ChartStyle.Bar;
    if (this.UsesChartValues())
    {
      tgisChartStyle = TGIS_ChartStyle.Pie;
    }
    return tgisChartStyle;
  }

  private bool UsesChartValues()
  {
    if (this.cmbChartStyle.SelectedIndex() == 2)
    {
      return true;
    }
    return this.cmbChartStyle.SelectedIndex() == 4;
  }

  /// <summary>
  /// Size and field grid are enabled for any chart. The max-Y box is enabled only in the pie modes.
  /// The scenario modes (index above 2) swap gridChart for the scenario grid and attribute combo.
  /// </summary>
  private void UpdateChartControls()
  {
    bool hasChart = this.cmbChartStyle.SelectedIndex() > 0;
    this.lblChartSize.Enabled = this.numChartSize.Enabled = hasChart;
    this.lblChartMaxY.Enabled = this.txtChartMaxY.Enabled = this.UsesChartValues();
    this.gridChart.Enabled = hasChart;
    this.gridChart.Invalidate();
    hasChart = this.cmbChartStyle.SelectedIndex() > 2;
    this.lblChartAttribute.Visible = this.cmbChartAttribute.Visible = hasChart;
    this.lblChartScenarios.Visible = this.gclass101_0.Visible = hasChart;
    this.gridChart.Visible = !hasChart;
  }

  private void numChartSize_ValueChanged(object sender, EventArgs e)
  {
    int chartSize = BaseLayerProperties.GetChartSize(this.numChartSize);
    if (!this.SuppressEvents && this.gclass259_0 != null)
    {
      List<StyleSection> lists = this.GetSelectedSections();
      if (lists != null && lists.Count != 0)
      {
        for (int i = 0; i < lists.Count; i++)
        {
          lists[i].Chart.Size = chartSize;
        }
        this.gclass259_0.NeedsRefresh = true;
        return;
      }
      return;
    }
  }

  /// <summary>
  /// Converts the up-down value into the stored chart size by multiplying by ChartSizeScale and
  /// truncating. SetChartSizeValue reverses this.
  /// </summary>
  internal static int GetChartSize(SkinnedUpDown upDown)
  {
    return (int)(upDown.Value * BaseLayerProperties.ChartSizeScale);
  }

  /// <summary>
  /// The max-Y text is stored in slot 1 of the series string, so every edit rebuilds the series.
  /// </summary>
  private void txtChartMaxY_TextChanged(object sender, EventArgs e)
  {
    this.ApplyChartToLayers();
  }

  /// <summary>
  /// Column 0 holds colours, column 1 the series field and column 2 the legend label. Only columns
  /// 1 and 2 are part of the chart strings.
  /// </summary>
  private void gridChart_CellEndEdit(object sender, DataGridViewCellEventArgs e)
  {
    if (e.ColumnIndex == 1 || e.ColumnIndex == 2)
    {
      this.ApplyChartToLayers();
    }
    else if (e.ColumnIndex == 0)
    {
      this.SaveChartColors();
    }
  }

  /// <summary>
  /// Column 2 is the scenario name, column 3 the ProjectScenario object, and column 1 its inclusion
  /// check. A rename the scenario rejects puts the current DisplayName back in the cell.
  /// </summary>
  private void scenarioGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
  {
    if (e.ColumnIndex == 2)
    {
      string str = this.gclass101_0.Rows[e.RowIndex].Cells[2].Value?.ToString();
      if (!string.IsNullOrEmpty(str))
      {
        ProjectScenario item = (ProjectScenario)this.gclass101_0.Rows[e.RowIndex].Cells[3].Value;
        if (item != null && !item.TryRenameScenario(str))
        {
          this.gclass101_0.Rows[e.RowIndex].Cells[2].Value = item.DisplayName;
          return;
        }
      }
    }
    else if (e.ColumnIndex == 1)
    {
      this.ApplyChartToLayers();
    }
  }

  /// <summary>
  /// Writes style, size, series and legend to every selected section. The result of
  /// TryBuildChartValues is ignored, so a series with no fields is still written.
  /// </summary>
  private void ApplyChartToLayers()
  {
    if (!this.SuppressEvents && this.gclass259_0 != null)
    {
      TGIS_ChartStyle tgisChartStyle;
      int chartSize;
      List<StyleSection> sections = this.GetSelectedSections();
      if (sections != null && sections.Count != 0)
      {
        string chartSeries;
        string legendLabels;
        this.TryBuildChartValues(out chartSeries, out legendLabels);
        tgisChartStyle = this.GetChartStyle();
        chartSize = BaseLayerProperties.GetChartSize(this.numChartSize);
        for (int i = 0; i < sections.Count; i++)
        {
          sections[i].Chart.Style = tgisChartStyle;
          sections[i].Chart.Size = chartSize;
          sections[i].Render.Chart = chartSeries;
          sections[i].Chart.Legend = legendLabels;
          if (string.IsNullOrEmpty(sections[i].Render.Chart))
          {
            sections[i].Chart.Values = string.Empty;
          }
        }
        this.gclass259_0.NeedsRefresh = true;
        return;
      }
      return;
    }
  }

  /// <summary>
  /// Builds the legend string: "::" followed by one label and ':' per grid row. For example, rows
  /// "A" and empty give "::A::". The two leading empty slots match the layout of the series string.
  /// </summary>
  private string BuildChartKey()
  {
    if (this.IsChartStyleAdvanced())
    {
      return this.BuildChartKeyFromFields();
    }
    string label;
    string legend = "::";
    for (int i = 0; i < this.gridChart.Rows.Count; i++)
    {
      if (this.gridChart.Rows[i].Cells[2].Value == null)
      {
        label = string.Empty;
      }
      else
      {
        label = this.gridChart.Rows[i].Cells[2].Value.ToString();
      }
      legend = string.Concat(legend, label, ":");
    }
    return legend;
  }

  /// <summary>
  /// Always eight slots. The names of the first eight checked scenarios fill the slots in order,
  /// and the rest stay empty.
  /// </summary>
  private string BuildChartKeyFromFields()
  {
    string name;
    System.Collections.Generic.List<ProjectScenario> scenarios = null;
    string legend = "::";
    scenarios = this.GetScenarioEntries();
    for (int i = 0; i < 8; i++)
    {
      if (i >= scenarios.Count)
      {
        name = string.Empty;
      }
      else
      {
        name = scenarios[i].DisplayName;
      }
      legend = string.Concat(legend, name, ":");
    }
    return legend;
  }

  /// <summary>
  /// The series string has the form ":maxY:" followed by one field per grid row, each ended by ':'.
  /// For example, max Y 100 with fields Q and H gives ":100:Q:H:". Grid text that matches a
  /// chartFields display string is replaced by that field's name. The result is true only if some
  /// row names a field.
  /// </summary>
  private bool TryBuildChartValues(out string values, out string legend)
  {
    legend = this.BuildChartKey();
    if (this.IsChartStyleAdvanced())
    {
      return this.BuildChartValuesFromScenarios(out values);
    }
    bool anyField = false;
    System.Collections.Generic.Dictionary<string, string> aliases = this.BuildFieldAliasMap();
    values = ":{0}:";
    values = string.Format(values, this.txtChartMaxY.Text);
    for (int i = 0; i < this.gridChart.Rows.Count; i++)
    {
      string value;
      if (this.gridChart.Rows[i].Cells[1].Value == null)
      {
        value = string.Empty;
      }
      else
      {
        value = this.gridChart.Rows[i].Cells[1].Value.ToString();
        if (aliases.ContainsKey(value))
        {
          aliases.TryGetValue(value, out value);
        }
        if (!string.IsNullOrEmpty(value))
        {
          anyField = true;
        }
      }
      values = string.Concat(values, value, ":");
    }
    return anyField;
  }

  /// <summary>
  /// Maps each chartFields display string to its field name, ignoring case. When display strings
  /// repeat, the first entry wins.
  /// </summary>
  private System.Collections.Generic.Dictionary<string, string> BuildFieldAliasMap()
  {
    string fieldName;
    System.Collections.Generic.Dictionary<string, string> strs = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);
    for (int i = 0; i < this.chartFields.Count; i++)
    {
      fieldName = this.chartFields[i].ToString();
      if (!strs.ContainsKey(fieldName))
      {
        strs.Add(fieldName, this.chartFields[i].name);
      }
    }
    return strs;
  }

  /// <summary>
  /// Fills eight slots. Slot i takes fieldInfos[i].ShortName while i is below the number of checked
  /// scenarios. The checked scenarios are also stored on the layer, and the result is true when at
  /// least one is checked.
  /// </summary>
  private bool BuildChartValuesFromScenarios(out string values)
  {
    System.Collections.Generic.List<ProjectScenario> scenarios = null;
    FieldCatalog.FieldDefinition[] fieldInfos = this.gclass259_0?.GetChartFieldInfos();
    values = ":{0}:";
    values = string.Format(values, this.txtChartMaxY.Text);
    scenarios = this.GetScenarioEntries();
    for (int i = 0; i < 8; i++)
    {
      string value;
      if (i >= scenarios.Count || fieldInfos == null)
      {
        value = string.Empty;
      }
      else
      {
        // Fields are picked by position among the checked scenarios, not by scenario identity. Two
        // checked scenarios always use the first two field definitions.
        value = fieldInfos[i].ShortName;
      }
      values = string.Concat(values, value, ":");
    }
    if (this.gclass259_0 != null)
    {
      this.gclass259_0.ChartFields = scenarios;
    }
    return scenarios.Count > 0;
  }

  /// <summary>
  /// Returns the column-3 scenario of each row whose column-1 value converts to true, in grid
  /// order.
  /// </summary>
  private System.Collections.Generic.List<ProjectScenario> GetScenarioEntries()
  {
    ProjectScenario scenario;
    System.Collections.Generic.List<ProjectScenario> scenarios = new System.Collections.Generic.List<ProjectScenario>();
    for (int i = 0; i < this.gclass101_0.Rows.Count; i++)
    {
      if (AppHelpers.ToBoolOrFalse(this.gclass101_0.Rows[i].Cells[1].Value))
      {
        scenario = (ProjectScenario)this.gclass101_0.Rows[i].Cells[3].Value;
        scenarios.Add(scenario);
      }
    }
    return scenarios;
  }

  /// <summary>
  /// Restores the controls from one section. An empty chart selects index 0. Any other chart is
  /// restored to a non-scenario index (1 or 2).
  /// </summary>
  private void LoadChartState(StyleSection section)
  {
    if (section.IsChartEmpty())
    {
      this.cmbChartStyle.SelectedIndex(0);
    }
    else
    {
      this.SelectChartStyle(section.Chart.Style, false);
    }
    BaseLayerProperties.SetChartSizeValue(this.numChartSize, section.Chart.Size);
    this.FillGridColumn(section.Render.Chart, 1);
    this.FillGridColumn(section.Chart.Legend, 2);
    this.UpdateChartControls();
    this.LoadChartColors();
  }

  /// <summary>
  /// Divides by ChartSizeScale using integer division, dropping any remainder, and clamps the
  /// result to the control's range before assigning it.
  /// </summary>
  internal static void SetChartSizeValue(SkinnedUpDown upDown, int size)
  {
    size = size / BaseLayerProperties.ChartSizeScale;
    if ((decimal)size > upDown.Maximum)
    {
      size = (int)upDown.Maximum;
    }
    if ((decimal)size < upDown.Minimum)
    {
      size = (int)upDown.Minimum;
    }
    upDown.Value = size;
  }

  /// <summary>
  /// Styles other than Pie and Bar leave the combo unchanged.
  /// </summary>
  private void SelectChartStyle(TGIS_ChartStyle chartStyle, bool scenarioMode)
  {
    if (chartStyle == TGIS_ChartStyle.Pie)
    {
      if (scenarioMode)
      {
        this.cmbChartStyle.SelectedIndex(4);
        return;
      }
      this.cmbChartStyle.SelectedIndex(2);
      return;
    }
    if (chartStyle == TGIS_ChartStyle.Bar)
    {
      if (scenarioMode)
      {
        this.cmbChartStyle.SelectedIndex(3);
        return;
      }
      this.cmbChartStyle.SelectedIndex(1);
    }
  }

  /// <summary>
  /// Splits text on ':' and puts part k+2 into row k of the column. For example, ":100:Q:H:" gives
  /// rows "Q" and "H" and, for column 1, sets max Y to "100". Rows without a part, or every row
  /// when text is null, are set to empty.
  /// </summary>
  private void FillGridColumn(string text, int column)
  {
    int rowIndex;
    string[] parts;
    char[] chrArray = new char[] { ':' };
    parts = text?.Split(chrArray);
    rowIndex = 0;
    if (parts != null)
    {
      while (rowIndex < this.gridChart.Rows.Count)
      {
        if (rowIndex + 2 >= parts.Length)
        {
          break;
        }
        // Series cells show the resolved display text. Legend cells take the raw part.
        string cellValue = (column == 1 ? this.ResolveFieldAlias(parts[rowIndex + 2]) : parts[rowIndex + 2]);
        this.gridChart.Rows[rowIndex].Cells[column].Value = cellValue;
        rowIndex++;
      }
      if (column == 1 && parts.Length > 2)
      {
        this.txtChartMaxY.Text = parts[1];
      }
    }
    while (rowIndex < this.gridChart.Rows.Count)
    {
      this.gridChart.Rows[rowIndex].Cells[column].Value = string.Empty;
      rowIndex++;
    }
  }

  /// <summary>
  /// Returns the alias for a known field. An unknown, non-empty name is added to the combo column's
  /// items so the cell can show it, and the name itself is returned. With no match and no combo
  /// column, the result is empty.
  /// </summary>
  private string ResolveFieldAlias(string fieldName)
  {
    string displayName = string.Empty;
    if (this.fieldAliases != null && this.fieldAliases.ContainsKey(fieldName))
    {
      this.fieldAliases.TryGetValue(fieldName, out displayName);
    }
    else if (this.comboColumn != null && !string.IsNullOrEmpty(fieldName))
    {
      if (!this.comboColumn.Items.Contains(fieldName))
      {
        this.comboColumn.Items.Add(fieldName);
      }
      displayName = fieldName;
    }
    return displayName;
  }

  /// <summary>
  /// Lazily builds a static cache of eight float fields named Scenario1 to Scenario8 for each valid
  /// layer type. The cache is shared by all instances and built once per type. Invalid types return
  /// null.
  /// </summary>
  internal static FieldCatalog.FieldDefinition[] GetScenarioFields(int layerType)
  {
    if (!AppContext.MainForm.IsValidLayerType(layerType))
    {
      return null;
    }
    if (BaseLayerProperties.gclass38_0 == null)
    {
      // The outer array is sized by the number of object type names, so layerType indexes it
      // directly.
      BaseLayerProperties.gclass38_0 = new FieldCatalog.FieldDefinition[AppConstants.ObjectTypeNames.Length][];
    }
    if (BaseLayerProperties.gclass38_0[layerType] == null)
    {
      BaseLayerProperties.gclass38_0[layerType] = new FieldCatalog.FieldDefinition[8];
      for (int i = 0; i < 8; i++)
      {
        BaseLayerProperties.gclass38_0[layerType][i] = new FieldCatalog.FieldDefinition(string.Empty, string.Concat("Scenario", (i + 1).ToString()), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float);
      }
    }
    return BaseLayerProperties.gclass38_0[layerType];
  }

  /// <summary> 
  /// Clean up any resources being used.
  /// </summary>
  /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
  protected override void Dispose(bool disposing)
  {
    // Components are disposed only on an explicit Dispose call, not during finalization.
    if (disposing)
    {
      if (this.components != null)
      {
        this.components.Dispose();
      }
    }

    base.Dispose(disposing);
  }
}
