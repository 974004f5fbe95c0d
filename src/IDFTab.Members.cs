using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Gigasoft.ProEssentials.EventArg;

namespace PCSWMM
{
  internal partial class IDFTab
  {
    private Panel pnlTop;

    private Label lblCurve;

    private ComboBox cmbCurve;

    private SplitContainer splitGrids;

    /// <summary>The curve's table: a row per return period, checked rows are plotted.</summary>
    private ScrollableDataGridView curveGrid;

    /// <summary>The events of the series rated against the curve, a row per event.</summary>
    private ScrollableDataGridView eventGrid;

    /// <summary>The series whose events are rated.</summary>
    private TimeSeriesType series;

    private bool active;

    /// <summary>Set while the curve list is filled, so the list does not redraw on each change.</summary>
    private bool loading;

    public IDFTab()
    {
      pnlTop = new Panel();
      lblCurve = new Label();
      cmbCurve = new ComboBox();
      splitGrids = new SplitContainer();
      curveGrid = new ScrollableDataGridView();
      eventGrid = new ScrollableDataGridView();
      splitGrids.BeginInit();
      splitGrids.SuspendLayout();
      SuspendLayout();
      lblCurve.AutoSize = true;
      lblCurve.Location = new Point(3, 7);
      cmbCurve.DropDownStyle = ComboBoxStyle.DropDownList;
      cmbCurve.Location = new Point(100, 3);
      cmbCurve.Size = new Size(220, 21);
      cmbCurve.SelectedIndexChanged += new EventHandler(cmbCurve_SelectedIndexChanged);
      pnlTop.Controls.Add(lblCurve);
      pnlTop.Controls.Add(cmbCurve);
      pnlTop.Dock = DockStyle.Top;
      pnlTop.Height = 28;
      curveGrid.Dock = DockStyle.Fill;
      curveGrid.AllowUserToAddRows = false;
      curveGrid.AllowUserToDeleteRows = false;
      curveGrid.RowHeadersVisible = false;
      curveGrid.CurrentCellDirtyStateChanged += new EventHandler(curveGrid_CurrentCellDirtyStateChanged);
      curveGrid.CellValueChanged += new DataGridViewCellEventHandler(curveGrid_CellValueChanged);
      eventGrid.Dock = DockStyle.Fill;
      eventGrid.AllowUserToAddRows = false;
      eventGrid.AllowUserToDeleteRows = false;
      eventGrid.ReadOnly = true;
      eventGrid.RowHeadersVisible = false;
      eventGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      splitGrids.Dock = DockStyle.Fill;
      splitGrids.Orientation = Orientation.Vertical;
      splitGrids.Panel1.Controls.Add(curveGrid);
      splitGrids.Panel2.Controls.Add(eventGrid);
      Controls.Add(splitGrids);
      Controls.Add(pnlTop);
      Name = "IDFTab";
      splitGrids.EndInit();
      splitGrids.ResumeLayout(false);
      ResumeLayout(false);
      AppHelpers.ApplyGridStyle(curveGrid, false, 23, true);
      AppHelpers.ApplyGridStyle(eventGrid, false, 23, true);
    }

    /// <summary>The curve table, whose cells can be edited (the plot check boxes).</summary>
    internal ScrollableDataGridView GetCurveGrid()
    {
      return curveGrid;
    }

    /// <summary>True when a curve and a series are set, so events can be rated.</summary>
    internal bool CanRateEvents()
    {
      return Curve != null && series != null;
    }

    /// <summary>
    /// Refills the list of IDF curves from the curve files. The curve shown stays selected (its
    /// table is kept); otherwise the first curve is shown.
    /// </summary>
    internal void ReloadCurves()
    {
      string name = Curve?.Name;
      int index = -1;
      loading = true;
      try
      {
        cmbCurve.Items.Clear();
        List<IdfCurve> curves = IdfCurve.LoadAll();
        for (int i = 0; i < curves.Count; i++)
        {
          if (index < 0 && name != null && curves[i].Name == name)
          {
            index = i;
            cmbCurve.Items.Add(Curve);
          }
          else
          {
            cmbCurve.Items.Add(curves[i]);
          }
        }
        if (index >= 0)
        {
          cmbCurve.SelectedIndex = index;
          return;
        }
        if (cmbCurve.Items.Count > 0)
        {
          cmbCurve.SelectedIndex = 0;
        }
        ShowCurve(cmbCurve.SelectedItem as IdfCurve);
      }
      finally
      {
        loading = false;
      }
    }

    /// <summary>The series loaded on its own (the only one of its file) becomes the tab's series.</summary>
    internal void OnSingleSeriesLoaded(TimeSeriesType timeSeries)
    {
      SetSeries(timeSeries);
    }

    /// <summary>
    /// Rates the chart's events on the series against the curve and shows them in the event table.
    /// Without a curve, a series or events the table is emptied.
    /// </summary>
    internal void RateEvents()
    {
      GigaChart chart = GetChart();
      List<DisaggregationEngine.StormEvent> events = chart?.EventsManager?.GetAllEvents();
      if (series != null && !series.IsLoaded)
      {
        series.EnsureLoaded();
      }
      if (Curve == null || series == null || !series.IsLoaded || events == null || events.Count == 0)
      {
        eventGrid.Rows.Clear();
        eventGrid.Columns.Clear();
        return;
      }
      new ExceedanceEvaluator(eventGrid, series, this).Run(events);
    }

    /// <summary>Clears the selection in both tables.</summary>
    internal void ClearSelections()
    {
      curveGrid.ClearSelection();
      eventGrid.ClearSelection();
    }

    /// <summary>Drops the series and its rated events; the curve stays.</summary>
    internal void ClearSeries()
    {
      series = null;
      eventGrid.Rows.Clear();
      eventGrid.Columns.Clear();
    }

    internal bool IsActive()
    {
      return active;
    }

    internal void SetActive(bool value)
    {
      active = value;
    }

    /// <summary>Applies the current palette to the tab and its tables.</summary>
    internal void ApplyPalette()
    {
      AppHelpers.ApplyPaletteToGrid(curveGrid);
      AppHelpers.ApplyPaletteToGrid(eventGrid);
      BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
      pnlTop.BackColor = BackColor;
    }

    /// <summary>
    /// Plots the checked return periods of the curve on the chart, with the IDF titles of the chart
    /// properties. Without a curve or checked rows the chart is hidden.
    /// </summary>
    internal void PlotCurve()
    {
      GigaChart chart = GetChart();
      if (chart == null)
      {
        return;
      }
      Gigasoft.ProEssentials.Pesgo graph = chart.Graph;
      FormIDF.PlotIdfCurves(Curve, graph, curveGrid, Curve != null && Curve.IsHourly, Curve?.DisplayIntensityUnits, false, true, false);
      if (graph.Visible)
      {
        graph.PeString.MainTitle = chart.gclass69_0.Properties.MainTitle3 ?? string.Empty;
        graph.PeString.SubTitle = chart.gclass69_0.Properties.SubTitle3 ?? string.Empty;
        graph.Refresh();
      }
    }

    /// <summary>A click on a curve of the chart selects its return period in the curve table.</summary>
    internal void OnCurveClicked(DataHotSpotEventArgs e)
    {
      GigaChart chart = GetChart();
      if (chart == null || e.SubsetIndex < 0)
      {
        return;
      }
      EventsManager.SelectRowByName(curveGrid, IDFTab.GetReturnPeriodText(chart.Graph.PeString.SubsetLabels[e.SubsetIndex]));
    }

    /// <summary>The title of the IDF chart: the IDF main title, else the curve's name.</summary>
    internal string GetChartTitle()
    {
      GigaChart chart = GetChart();
      string title = chart?.gclass69_0.Properties.MainTitle3;
      if (string.IsNullOrEmpty(title))
      {
        title = Curve?.Name ?? string.Empty;
      }
      return title.Trim();
    }

    /// <summary>
    /// Stores the tab in the favorite: the curve, the checked return periods and the series.
    /// False when no curve is shown.
    /// </summary>
    internal bool SaveToFavorite(GraphFavorite favorite)
    {
      if (Curve == null)
      {
        return false;
      }
      IdfPlotSettings settings = new IdfPlotSettings(favorite);
      settings.Label = Curve.Name;
      settings.ReadSelectedFromGrid(curveGrid);
      settings.Source = GetChart()?.CreateSeriesInfo(series);
      favorite.Stage = ProcessStage.Value3;
      favorite.GraphTool = PCSWMM.Enums.GraphToolsTypes.IDF;
      favorite.PlotGroup = settings;
      return true;
    }

    /// <summary>
    /// Shows a favorite stored by SaveToFavorite: its curve, checked return periods and series. False
    /// when the favorite has no IDF settings or its curve no longer exists.
    /// </summary>
    internal bool LoadFavorite(GraphFavorite favorite)
    {
      IdfPlotSettings settings = favorite.PlotGroup;
      if (settings == null)
      {
        return false;
      }
      ReloadCurves();
      int index = -1;
      for (int i = 0; i < cmbCurve.Items.Count; i++)
      {
        if (((IdfCurve)cmbCurve.Items[i]).Name == settings.Label)
        {
          index = i;
          break;
        }
      }
      if (index < 0)
      {
        return false;
      }
      loading = true;
      try
      {
        cmbCurve.SelectedIndex = index;
      }
      finally
      {
        loading = false;
      }
      ShowCurve((IdfCurve)cmbCurve.Items[index]);
      settings.WriteSelectedToGrid(curveGrid);
      TreeNode node = GetChart()?.FindScatterNode(settings.Source);
      if (node != null && node.Tag is TimeSeriesType timeSeries)
      {
        series = timeSeries;
      }
      Redraw();
      return true;
    }

    /// <summary>The tables as tab-separated text: the curve table, then the rated events.</summary>
    internal string GetTablesText()
    {
      StringBuilder builder = new StringBuilder();
      if (Curve != null)
      {
        builder.AppendLine(Curve.Name);
      }
      AppendGridText(builder, curveGrid);
      if (eventGrid.Rows.Count > 0)
      {
        builder.AppendLine();
        AppendGridText(builder, eventGrid);
      }
      return builder.ToString();
    }

    /// <summary>Keeps the series whose events are rated.</summary>
    internal void SetSeries(TimeSeriesType timeSeries)
    {
      series = timeSeries;
    }

    /// <summary>Rates the events again and replots the curve.</summary>
    internal void Redraw()
    {
      RateEvents();
      PlotCurve();
    }

    /// <summary>Selects the event's row in the event table.</summary>
    internal void SelectEvent(string label)
    {
      EventsManager.SelectRowByName(eventGrid, label);
    }

    /// <summary>Copies the tables' text to the clipboard.</summary>
    internal void CopyTable()
    {
      string text = GetTablesText();
      if (!string.IsNullOrEmpty(text))
      {
        Clipboard.SetText(text);
      }
    }

    internal void UpdateResources()
    {
      lblCurve.Text = Localizer2.GetLocalizedString("9630") + AppConstants.ColonSeparator();
      cmbCurve.Left = lblCurve.Left + lblCurve.PreferredWidth + 6;
    }

    private GigaChart GetChart()
    {
      Control control = Parent;
      while (control != null && !(control is GigaChart))
      {
        control = control.Parent;
      }
      return control as GigaChart;
    }

    /// <summary>Shows the curve's table; every return period starts checked.</summary>
    private void ShowCurve(IdfCurve curve)
    {
      Curve = curve;
      if (curve == null)
      {
        curveGrid.Rows.Clear();
        curveGrid.Columns.Clear();
        return;
      }
      curve.RefreshGrid(curveGrid);
    }

    /// <summary>Rates and plots again, drawing on the chart only while the tab is shown.</summary>
    private void RefreshTab()
    {
      GigaChart chart = GetChart();
      if (chart != null && chart.IsIdfTabSelected())
      {
        Redraw();
      }
      else
      {
        RateEvents();
      }
    }

    private void cmbCurve_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (loading)
      {
        return;
      }
      try
      {
        ShowCurve(cmbCurve.SelectedItem as IdfCurve);
        RefreshTab();
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
      }
    }

    private void curveGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
      // A check box change is committed at once so the plot follows the click.
      if (curveGrid.IsCurrentCellDirty && curveGrid.CurrentCell is DataGridViewCheckBoxCell)
      {
        curveGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
      }
    }

    private void curveGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      if (e.ColumnIndex != 2 || e.RowIndex < 0)
      {
        return;
      }
      try
      {
        GigaChart chart = GetChart();
        if (chart != null && chart.IsIdfTabSelected())
        {
          PlotCurve();
        }
      }
      catch (Exception ex)
      {
        AppHelpers.ShowErrorDialog(ex, null);
      }
    }

    /// <summary>A header line and a line per row; the colour and check box columns are left out.</summary>
    private static void AppendGridText(StringBuilder builder, DataGridView grid)
    {
      List<int> columns = new List<int>();
      for (int c = 0; c < grid.Columns.Count; c++)
      {
        if (grid.Columns[c].Visible && !(grid.Columns[c] is DataGridViewButtonColumn) && !(grid.Columns[c] is DataGridViewCheckBoxColumn))
        {
          columns.Add(c);
        }
      }
      if (columns.Count == 0)
      {
        return;
      }
      string[] cells = new string[columns.Count];
      for (int i = 0; i < columns.Count; i++)
      {
        cells[i] = grid.Columns[columns[i]].HeaderText;
      }
      builder.AppendLine(string.Join("\t", cells));
      for (int r = 0; r < grid.Rows.Count; r++)
      {
        for (int i = 0; i < columns.Count; i++)
        {
          cells[i] = grid.Rows[r].Cells[columns[i]].Value?.ToString() ?? string.Empty;
        }
        builder.AppendLine(string.Join("\t", cells));
      }
    }
  }
}
