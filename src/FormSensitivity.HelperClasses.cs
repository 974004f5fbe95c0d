/*
 * Holds two helpers for a sensitivity form. Verification records a named set of track-bar
 * positions, tied to a per-name test output file, and writes them to an INI sheet.
 * SensitivityChartPanel manages one chart cell: two Pesgo charts and a StatusDetail share one host
 * panel, a ScaleUnit view mode picks which one shows, and any click inside calls back to the
 * owning FormSensitivity to select the cell.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.Schematics;

/// <summary>
/// A named set of integer positions, one per track bar, with flags saying which positions count;
/// Save writes it as two rows, and LoadValues reads back the second kind.
/// </summary>
public class Verification
{
    internal const string SheetName = "Verifications";

    /// <summary>
    /// Marker expected as the second tab field of a value row; LoadValues ignores rows without it.
    /// </summary>
    private const string PercentKeyword = "Percent";

    public string Name;

    /// <summary>
    /// One holder per position; its index is the position number, and high is the value that is
    /// compared and saved.
    /// </summary>
    public IndexHolder[] Indices;

    /// <summary>
    /// Parallel to Indices; Save counts and writes only the entries flagged true here.
    /// </summary>
    private bool[] enabled;

    /// <summary>
    /// Set only when Initialize loads the test output file; while it is null, Save writes nothing.
    /// </summary>
    public PCSWMM.FileType LoadedFileType;

    /// <summary>
    /// Snapshots the current track bars: each holder gets that bar's value as both high and low,
    /// and each flag copies the bar's Enabled state. LoadedFileType stays null, so Save skips this
    /// object until Initialize loads a file.
    /// </summary>
    internal Verification(string name, ClickJumpTrackBar[] trackBars)
    {
        this.Name = name;
        this.Indices = new IndexHolder[trackBars.Length];
        this.enabled = new bool[trackBars.Length];
        for (int i = 0; i < trackBars.Length; i++)
        {
            IndexHolder holder = new IndexHolder(i);
            holder.high = trackBars[i].TrackBarElement.Value;
            holder.low = holder.high;
            this.Indices[i] = holder;
            this.enabled[i] = trackBars[i].Enabled;
        }
    }

    /// <summary>
    /// Leaves Indices and the flags null; Initialize must succeed before LoadValues or Save can
    /// run.
    /// </summary>
    public Verification(string name)
    {
        this.Name = name;
    }

    /// <summary>
    /// Returns false without touching the arrays when count is below 1, no project is open, the
    /// name is empty or no output file is loaded. Otherwise it rebuilds count fresh holders, all
    /// enabled, and returns true.
    /// </summary>
    public bool Initialize(int count)
    {
        FormMain formMain = AppContext.MainForm;

        if (count >= 1 && formMain.ProjectFiles != null && !string.IsNullOrEmpty(this.Name))
        {
            // Plain concatenation: directory D, project P and name N give D + "P - Test_N.out", so
            // the directory string must already end with a separator.
            string path = formMain.ProjectFiles.OutputDirectory + formMain.ProjectFiles.ProjectName + " - Test_" + this.Name + ".out";

            if (File.Exists(path))
            {
                PCSWMM.FileType fileType = PCSWMM.FileType.Create(path);
                if (fileType.LoadContents(false))
                {
                    this.LoadedFileType = fileType;
                }
            }

            // LoadedFileType is never cleared here, so a file loaded by an earlier call still
            // counts when the file is now missing.
            if (this.LoadedFileType == null)
            {
                return false;
            }

            // Replaces any previously loaded positions with new holders numbered 0 to count - 1.
            this.Indices = new IndexHolder[count];
            this.enabled = new bool[count];
            for (int i = 0; i < this.Indices.Length; i++)
            {
                this.Indices[i] = new IndexHolder(i);
                this.enabled[i] = true;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when both arrays are non-null, the lengths agree, each holder's index equals its
    /// position and each high equals that bar's current value; low is not compared. Two empty
    /// arrays match.
    /// </summary>
    internal bool MatchesTrackBars(ClickJumpTrackBar[] trackBars)
    {
        if (this.Indices != null && trackBars != null)
        {
            if (this.Indices.Length != trackBars.Length)
            {
                return false;
            }

            for (int i = 0; i < trackBars.Length; i++)
            {
                if (this.Indices[i].index != i)
                {
                    return false;
                }

                if (trackBars[i].TrackBarElement.Value != this.Indices[i].high)
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Accepts only a row of exactly Indices.Length + 2 fields whose second field is the Percent
    /// marker; any other row is ignored, and the first field is not read. With three holders, {N,
    /// Percent, 5, 0, 12} sets high and low to 5, 0 and 12. A row written by Save has this length
    /// only when every entry was enabled.
    /// </summary>
    public void LoadValues(string[] values)
    {
        if (values.Length != this.Indices.Length + 2)
        {
            return;
        }

        if (values[1] == PercentKeyword)
        {
            for (int i = 0; i < this.Indices.Length; i++)
            {
                this.Indices[i].high = (this.Indices[i].low = AppHelpers.ToIntOrZero(values[i + 2]));
            }
        }
    }

    /// <summary>
    /// Writes nothing and leaves key unchanged when no entry is enabled or no file is loaded;
    /// otherwise it writes two tab-separated rows under consecutive keys and advances key by 2.
    /// Example: key 5, highs {10, 20, 30} and flags {true, false, true} give row 5 as N, 2 and row
    /// 6 as N, Percent, 10, 30, and key ends at 7.
    /// </summary>
    public void Save(IniFile iniFile, ref int key)
    {
        int num = 0;

        for (int i = 0; i < this.Indices.Length; i++)
        {
            if (this.enabled[i])
            {
                num++;
            }
        }

        if (num != 0 && this.LoadedFileType != null)
        {
            string value = this.Name + "\t" + num.ToString();
            iniFile.WriteString(Verification.SheetName, key.ToString(), value);
            key++;
            
            StringBuilder stringBuilder = new StringBuilder();
            value = this.Name + "\t" + PercentKeyword;
            stringBuilder.Length = 0;
            stringBuilder.Append(value);

            for (int i = 0; i < this.Indices.Length; i++)
            {
                if (this.enabled[i])
                {
                    // Only high is written, so after a reload LoadValues sets low equal to it.
                    stringBuilder.Append("\t" + this.Indices[i].high.ToString());
                }
            }

            iniFile.WriteString(Verification.SheetName, key.ToString(), stringBuilder.ToString());
            key++;
        }
    }
}
/// <summary>
/// One cell of the sensitivity form. PrimaryChart, SecondaryChart and StatusPanel sit at the same
/// spot in HostPanel, and the view mode decides which is visible; a centered label can replace all
/// three with a message.
/// </summary>
public class SensitivityChartPanel
{
    private int index;
    public Pesgo PrimaryChart;
    public Pesgo SecondaryChart;
    public StatusDetail StatusPanel;
    private ScaleUnit viewMode;
    public NUIPanel HostPanel;
    private Label messageLabel;
    private FormSensitivity owner;
    public FormSensitivity.PlotType SelectedPlotType;
    internal RankedChartBuilder ChartBinder;
    /// <summary>
    /// Set true by Activate and otherwise only through SetActive; nothing in this class sets it
    /// false.
    /// </summary>
    private bool active;

    public int GetIndex()
    {
        return this.index;
    }

    public void SetIndex(int value)
    {
        this.index = value;
    }

    /// <summary>
    /// Value0 and Value1 return PrimaryChart; Value2, Value4 and Value5 return SecondaryChart;
    /// Value3 or any other mode returns null.
    /// </summary>
    public Pesgo GetActiveChart()
    {
        Pesgo result = null;
        switch (this.viewMode)
        {
            case ScaleUnit.Value0:
                result = this.PrimaryChart;
                break;
            case ScaleUnit.Value1:
                result = this.PrimaryChart;
                break;
            case ScaleUnit.Value2:
            case ScaleUnit.Value4:
            case ScaleUnit.Value5:
                result = this.SecondaryChart;
                break;
        }
        return result;
    }

    public ScaleUnit GetViewMode()
    {
        return this.viewMode;
    }

    public void SetViewMode(ScaleUnit mode)
    {
        this.viewMode = mode;
        switch (this.viewMode)
        {
            case ScaleUnit.Value0:
                this.PrimaryChart.Visible = true;
                this.SecondaryChart.Visible = false;
                this.StatusPanel.Visible = false;
                break;
            // Value1 only records the mode and leaves every control's visibility as it was.
            case ScaleUnit.Value1:
                break;
            case ScaleUnit.Value2:
            case ScaleUnit.Value4:
            case ScaleUnit.Value5:
                this.SecondaryChart.Visible = true;
                this.PrimaryChart.Visible = false;
                this.StatusPanel.Visible = false;
                // Copies the owner's current plot type, which BuildLabels reads to label the
                // secondary chart.
                this.SelectedPlotType = this.owner.GetPlotType();
                break;
            case ScaleUnit.Value3:
                this.StatusPanel.Visible = true;
                this.PrimaryChart.Visible = false;
                this.SecondaryChart.Visible = false;
                break;
        }
    }

    public SensitivityChartPanel(NUIPanel panel, FormSensitivity form)
    {
        this.owner = form;
        this.PrimaryChart = new Pesgo();
        this.PrimaryChart.TabStop = false;
        panel.Controls.Add(this.PrimaryChart);
        this.SecondaryChart = new Pesgo();
        this.SecondaryChart.TabStop = false;
        panel.Controls.Add(this.SecondaryChart);
        this.StatusPanel = new StatusDetail(AppContext.MainForm, false, true);
        panel.Controls.Add(this.StatusPanel);
        // Placeholder geometry until HostPanel_Resize sizes all three controls to the host.
        this.PrimaryChart.Location = new Point(3, 3);
        this.PrimaryChart.Size = new Size(88, 88);
        this.SecondaryChart.Location = this.PrimaryChart.Location;
        this.StatusPanel.Location = this.PrimaryChart.Location;
        this.messageLabel = new Label();
        this.messageLabel.AutoSize = true;
        this.messageLabel.BackColor = Color.Transparent;
        panel.Controls.Add(this.messageLabel);
        this.messageLabel.Location = new Point(20, 20);
        this.HostPanel = panel;
        this.HostPanel.Resize += this.HostPanel_Resize;
        // Clicks on the host, on either chart or on any docked control of the status panel all
        // activate this cell.
        this.HostPanel.MouseClick += this.Chart_MouseClick;
        this.PrimaryChart.MouseClick += this.Chart_MouseClick;
        this.SecondaryChart.MouseClick += this.Chart_MouseClick;
        if (this.StatusPanel.dockedControls != null)
        {
            for (int i = 0; i < this.StatusPanel.dockedControls.Length; i++)
            {
                this.StatusPanel.dockedControls[i].MouseClick += this.Chart_MouseClick;
            }
        }
        this.ChartBinder = new RankedChartBuilder(form.ChartOptions, this);
    }

    private void Chart_MouseClick(object sender, MouseEventArgs e)
    {
        this.Activate();
    }

    private void HostPanel_Resize(object sender, EventArgs e)
    {
        // Example: a 400 x 300 host gives 392 x 292, leaving a margin around controls placed at
        // (3, 3).
        Size size = new Size(this.HostPanel.Width - 8, this.HostPanel.Height - 8);
        this.PrimaryChart.Size = size;
        this.SecondaryChart.Size = size;
        this.StatusPanel.Size = size;
    }

    public bool GetActive()
    {
        return this.active;
    }

    public void SetActive(bool value)
    {
        this.active = value;
    }

    /// <summary>
    /// Makes this the owner's selected panel, highlights the host and has the owner show this
    /// panel's mode. The view is refreshed only when the selection actually changed, so repeated
    /// clicks on the same cell don't redraw it.
    /// </summary>
    public void Activate()
    {
        SensitivityChartPanel previous = this.owner.GetSelectedPanel();
        this.owner.SelectPanel(this);
        this.active = true;
        // When the palette's dark and normal control colors are equal, HighlightLight is used so
        // the selected cell still stands out.
        if (NUIManager.Palette.ControlDark == NUIManager.Palette.Control)
        {
            this.HostPanel.BackColor = NUIManager.Palette.HighlightLight;
        }
        else
        {
            this.HostPanel.BackColor = NUIManager.Palette.ControlDark;
        }
        this.owner.ShowPanelMode(this);
        if (previous != this)
        {
            this.owner.RefreshView(this, false);
        }
    }

    /// <summary>
    /// Hides the label but doesn't show a chart again; SetViewMode does that.
    /// </summary>
    public void ClearMessage()
    {
        this.messageLabel.Text = string.Empty;
        this.messageLabel.Visible = false;
        this.HostPanel.Visible = true;
    }

    /// <summary>
    /// Hides all three controls and centers the label on the chart's size. Example: a 400 x 300
    /// chart and a 120 x 20 label give location (140, 140).
    /// </summary>
    public void ShowMessage(string message)
    {
        this.messageLabel.Text = message;
        this.messageLabel.Visible = true;
        this.HostPanel.Visible = true;
        this.PrimaryChart.Visible = false;
        this.SecondaryChart.Visible = false;
        this.StatusPanel.Visible = false;
        int num = this.messageLabel.Height;
        num = (this.PrimaryChart.Height - num) / 2;
        int num2 = this.messageLabel.Width;
        num2 = (this.PrimaryChart.Width - num2) / 2;
        this.messageLabel.Location = new Point(num2, num);
    }

    /// <summary>
    /// Fixed styling goes first. The main form's render quality, grid settings and graph options
    /// are applied after it, so any property they also set ends with their value. Annotations and
    /// legend annotation lists are cleared last, so nothing from an earlier plot remains.
    /// </summary>
    internal void ConfigureChart(Pesgo chart)
    {
        chart.PeConfigure.ImageAdjustTop = 50;
        chart.PeConfigure.ImageAdjustBottom = 50;
        chart.PeConfigure.ImageAdjustLeft = 50;
        chart.PeConfigure.ImageAdjustRight = 50;
        chart.PeAnnotation.Show = true;
        chart.PeColor.BitmapGradientMode = true;
        chart.PeColor.GraphForeground = Color.Gray;
        chart.PeColor.Text = Color.Black;
        chart.PeConfigure.PrepareImages = true;
        chart.PeConfigure.BorderTypes = TABorder.SingleLine;
        chart.PeData.UsingXDataii = true;
        chart.PeData.DateTimeMode = true;
        chart.PeData.AutoScaleData = false;
        // -99999 is treated as a missing Y or X point.
        chart.PeData.NullDataValue = -99999.0;
        chart.PeData.NullDataValueX = -99999.0;
        chart.PeFont.MainTitle.Font = "Arial";
        chart.PeFont.SubTitle.Font = "Arial";
        chart.PeFont.Label.Font = "Arial";
        chart.PeGrid.Option.MultiAxisStyle = MultiAxisStyle.GroupAllAxes;
        chart.PeGrid.Option.MultiAxesSeparators = MultiAxesSeparators.Thin;
        chart.PeGrid.LineControl = GridLineControl.Both;
        chart.PeGrid.Configure.XAxisScaleControl = ScaleControl.Normal;
        chart.PeGrid.Configure.YAxisScaleControl = ScaleControl.Normal;
        chart.PeGrid.Style = GridStyle.Dot;
        chart.PeLegend.SimplePoint = true;
        chart.PeLegend.SimpleLine = true;
        chart.PeLegend.Style = LegendStyle.TwoLine;
        chart.PePlot.DataShadows = DataShadows.None;
        chart.PeString.XAxisLabel = Localizer2.GetLocalizedString("908");
        chart.PeUserInterface.Scrollbar.ScrollingHorzZoom = true;
        chart.PeUserInterface.Allow.Customization = false;
        chart.PeUserInterface.Allow.FocalRect = false;
        chart.PeUserInterface.Menu.AnnotationControl = false;
        chart.PeUserInterface.Allow.ZoomStyle = ZoomStyle.Ro2Not;
        chart.PeUserInterface.Allow.Popup = false;
        chart.PeUserInterface.HotSpot.Data = true;
        chart.PeUserInterface.Cursor.PromptTracking = false;
        chart.PeUserInterface.Cursor.PromptStyle = CursorPromptStyle.XYValues;
        chart.PeUserInterface.Cursor.PromptLocation = CursorPromptLocation.ToolTip;
        chart.PeUserInterface.Allow.Zooming = AllowZooming.Horizontal;
        chart.PeColor.GridBold = true;
        chart.PeColor.GridBands = false;
        chart.PeUserInterface.Scrollbar.MouseDraggingX = false;
        chart.PeUserInterface.Scrollbar.MouseWheelFunction = MouseWheelFunction.HorizontalVerticalZoom;
        chart.PeString.MultiBottomTitles.Clear();
        chart.PeString.MultiSubTitles.Clear();
        chart.PeString.MainTitle = string.Empty;
        FormMain formMain = AppContext.MainForm;
        GigaChart.ApplyRenderQuality(chart, formMain.Graph.Settings.Options.RenderQuality);
        formMain.Graph.ApplyGridSettings(chart);
        formMain.Graph.Settings.Options.Apply(chart);
        GigaChart.ApplyFontDefaults(chart);
        GigaChart.ClearGraphAnnotations(chart);
        GigaChart.ClearLineAnnotations(chart);
        this.ClearLegendAnnotations(chart);
    }

    private void ClearLegendAnnotations(Pesgo chart)
    {
        chart.PeColor.PointColors.Clear();
        chart.PeLegend.AnnotationAxis.Clear();
        chart.PeLegend.AnnotationColor.Clear();
        chart.PeLegend.AnnotationText.Clear();
        chart.PeLegend.AnnotationType.Clear();
    }

    /// <summary>
    /// Starts from a default statistic label and replaces it for Min, Mean and Total. The function
    /// label is Type alone when the chosen text is empty, else Type with the text in parentheses;
    /// for example, Type A with key k gives "A (k)".
    /// </summary>
    internal void BuildLabels(FunctionType function, out string statisticLabel, out string functionLabel)
    {
        FunctionDisplayInfo displayInfo = new FunctionDisplayInfo();
        ConfigEntry entry = displayInfo.LoadFunction(function, false);
        statisticLabel = Localizer2.GetLocalizedString("5305");
        string text = entry.Key;

        if (this.SelectedPlotType == FormSensitivity.PlotType.Min)
        {
            statisticLabel = Localizer2.GetLocalizedString("4337");
        }
        else if (this.SelectedPlotType == FormSensitivity.PlotType.Mean)
        {
            statisticLabel = Localizer2.GetLocalizedString("4734");
        }
        else if (this.SelectedPlotType == FormSensitivity.PlotType.Total)
        {
            statisticLabel = Localizer2.GetLocalizedString("4735");
            // Only Total shows the entry's Value instead of its Key.
            text = entry.Value;
        }

        if (string.IsNullOrEmpty(text))
        {
            functionLabel = function.Type;
            return;
        }
        functionLabel = function.Type + string.Format(" ({0})", text);
    }
}
