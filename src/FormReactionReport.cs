/*
 * Shows a pie chart of the first three factors from the selected file's prolog in a resizable
 * dialog, and prints the fourth factor in the bottom title. Open checks the engine, the selected
 * file and the factor array before it builds the form. The constructor then sets text, theme and
 * handlers, and Load fills the pie-style combo and draws the chart. UpdateChart runs again
 * whenever the combo selection changes, and a static field keeps the chosen style so the next form
 * starts with it. Print and Copy switch the chart to white backgrounds while they produce output,
 * then restore the palette colour.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormReactionReport : HelpAwareForm
{
    /// <summary>
    /// Shared by all instances: it is saved on closing and restored on load, so the pie style
    /// carries over from one opening to the next.
    /// </summary>
    private static int lastPieStyle = 0;

    private FormMain formMain;

    private FileProlog prolog;

    /// <summary>
    /// Created on the first print and disposed when the form closes, since it is not held in
    /// components.
    /// </summary>
    private Dialog0 printDialog;

    private IContainer components = null;

    private Pepco pieChart;

    private NButton btnPrint;

    private NButton btnCopy;

    private NButton btnClose;

    private ItemGridControl cmbPie;

    /// <summary>
    /// Returns null in four cases: the engine check fails, no file is selected, the prolog lacks at
    /// least four factors, or all factors are zero. The all-zero case shows an informational
    /// message, and the others show an error message. The caller is the one that shows the returned
    /// form.
    /// </summary>
    internal static FormReactionReport Open()
    {
        FormMain formMain = AppContext.MainForm;
        if (!formMain.IsEpanetEngine())
        {
            return null;
        }
        FileType fileType = formMain.GetContext().GetSelectedFile();
        if (fileType == null)
        {
            FormMessage.ShowTextWithIcon(ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("2316"), false), MessageBoxIcon.Hand);
            return null;
        }
        FileProlog prolog = fileType.Prolog;
        // Four factors are required because UpdateChart reads indices 0 to 2 for the slices and
        // index 3 for the bottom title.
        if (prolog != null && prolog.OutputFactors != null && prolog.OutputFactors.Length >= 4)
        {
            if (!prolog.HasNonZeroFactors())
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9490"), MessageBoxIcon.Asterisk);
                return null;
            }
            return new FormReactionReport
            {
                prolog = prolog
            };
        }
        FormMessage.ShowTextWithIcon(ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("2316"), false), MessageBoxIcon.Hand);
        return null;
    }

    public FormReactionReport()
    {
        HelpTopic = 209;
        formMain = AppContext.MainForm;
        base.Owner = formMain;
        InitializeComponent();
        this.MinimumSize = new Size(600, 588);
        setText();
        AppHelpers.ConfigureDialog(this, null, btnClose, FormMain.ApplyButtonTheme);
        attachEventHandlers();
    }

    protected override void setText()
    {
        base.Text = Localizer2.GetLocalizedString("9491");
        ((Control)btnCopy).Text = Localizer2.GetLocalizedString("451");
        ((Control)btnPrint).Text = Localizer2.GetLocalizedString("2242") + "...";
        ((Control)btnClose).Text = Localizer2.GetLocalizedString("168");
    }

    protected override void attachEventHandlers()
    {
        // The border is made sizable here, and every resize then goes through SizeChanged to
        // LayoutControls.
        base.FormBorderStyle = FormBorderStyle.Sizable;
        base.Load += FormReactionReport_Load;
        base.FormClosing += FormReactionReport_FormClosing;
        base.SizeChanged += FormReactionReport_SizeChanged;
        ((Control)btnCopy).Click += btnCopy_Click;
        ((Control)btnPrint).Click += btnPrint_Click;
        cmbPie.SelectedIndexChanged(cmbPie_SelectedIndexChanged);
    }

    private void cmbPie_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateChart();
    }

    private void FormReactionReport_Load(object sender, EventArgs e)
    {
        base.BackColor = NUIManager.Palette.Control;
        ((PEBase)pieChart).BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        FormAttribute.InitPieTypeCombo(cmbPie);
        // The stored style is selected before the first UpdateChart, so the first chart drawn uses
        // it.
        cmbPie.SelectedIndex(lastPieStyle);
        LayoutControls();
        UpdateChart();
    }

    private void FormReactionReport_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Saves the style for the next instance before the print dialog is released.
        lastPieStyle = cmbPie.SelectedIndex();
        if (printDialog != null)
        {
            printDialog.Dispose();
            printDialog = null;
        }
    }

    private void FormReactionReport_SizeChanged(object sender, EventArgs e)
    {
        LayoutControls();
    }

    /// <summary>
    /// Buttons sit 12 px in from the bottom-right corner with 6 px gaps, in the order Print, Copy,
    /// Close from left to right, and the combo keeps its X but shares their row. For example, a
    /// 742x489 client area with a 75x23 Close button puts Close at (655, 454), Copy at x 574 and
    /// Print at x 493.
    /// </summary>
    private void LayoutControls()
    {
        int x = base.ClientSize.Width - 12 - ((Control)btnClose).Width;
        int y = base.ClientSize.Height - 12 - ((Control)btnClose).Height;
        cmbPie.Location = new Point(cmbPie.Location.X, y);
        ((Control)btnClose).Location = new Point(x, y);
        x = x - ((Control)btnCopy).Width - 6;
        ((Control)btnCopy).Location = new Point(x, y);
        x = x - ((Control)btnPrint).Width - 6;
        ((Control)btnPrint).Location = new Point(x, y);
        // The chart stretches down to 12 px above the button row and across to Close's right edge.
        // With the numbers above, it starts at (12, 20) and gets width 718 and height 422.
        y -= 12;
        ((Control)pieChart).Size = new Size(((Control)btnClose).Bounds.Right - ((Control)pieChart).Location.X, y - ((Control)pieChart).Location.Y);
    }

    /// <summary>
    /// Rebuilds a one-subset, three-point pie from factors 0 to 2 and writes a bottom title that
    /// lists only the positive factors, scaled by titleFactor. Any exception is written to the
    /// console and the chart is reset, so nothing is raised to the caller.
    /// </summary>
    private void UpdateChart()
    {
        string[] labels = new string[3]
        {
            Localizer2.GetLocalizedString("9492"),
            Localizer2.GetLocalizedString("9493"),
            Localizer2.GetLocalizedString("9293")
        };
        try
        {
            ((TextItems)pieChart.PeString).MultiBottomTitles.Clear();
            ((DataItems)pieChart.PeData).Subsets = 1;
            ((DataItems)pieChart.PeData).Points = 3;
            string titleText = null;
            float titleFactor = 1f;
            // When the project option at index 12 contains "ug" (case-insensitive), the title
            // values are multiplied by 0.001. The slices themselves keep the raw factors.
            if (formMain.GetEpanetProject() != null && formMain.GetEpanetProject().Options.Data[12].IndexOf("ug", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                titleFactor = 0.001f;
            }
            for (int j = 0; j < labels.Length; j++)
            {
                ((DataItems)pieChart.PeData).X[0, j] = prolog.OutputFactors[j];
                ((TextItems)pieChart.PeString).PointLabels[j] = labels[j];
                ((ColorItems)pieChart.PeColor).SubsetColors[j] = AppHelpers.DefaultColors()[j];
                // Zero, negative and NaN factors still get a slice but are left out of the title;
                // writing the test as !(x > 0) also skips NaN.
                if (!(prolog.OutputFactors[j] > 0f))
                {
                    continue;
                }
                if (titleText == null)
                {
                    // For factors 0, 5 and 2.5, the first is skipped. The text becomes the second
                    // label with 5, then ", " and the third label with 2.5, each value passed
                    // through RoundToDefaultPrecision.
                    titleText = labels[j] + string.Format("={0}", AppHelpers.RoundToDefaultPrecision(prolog.OutputFactors[j] * titleFactor));
                }
                else
                {
                    titleText = titleText + ", " + labels[j] + string.Format("={0}", AppHelpers.RoundToDefaultPrecision(prolog.OutputFactors[j] * titleFactor));
                }
            }
            if (titleText != null)
            {
                titleText = Localizer2.GetLocalizedString("9233") + AppConstants.ColonSeparator() + titleText;
            }
            else
            {
                // When no factor is positive, the prefix is dropped and only the part after "||"
                // carries text.
                titleText = string.Empty;
            }
            ((TextItems)pieChart.PeString).MainTitle = Localizer2.GetLocalizedString("9494");
            ((TextItems)pieChart.PeString).MultiBottomTitles[0] = titleText + "||" + Localizer2.GetLocalizedString("9495") + " = " + Math.Round((double)(prolog.OutputFactors[3] * titleFactor)).ToString();
            // Combo index 0 passes true to the style setup, and every other index passes false.
            FormAttribute.ConfigurePieStyle(pieChart, cmbPie.SelectedIndex() == 0);
            pieChart.PeLegend.ShowPieLegend = true;
            ((LegendItems)pieChart.PeLegend).Location = LegendLocation.Right;
            ((DataItems)pieChart.PeData).Precision = DataPrecision.TwoDecimals;
            ((Control)pieChart).Visible = true;
            ((FunctionItems)pieChart.PeFunction).ReinitializeResetImage();
            ((Control)pieChart).Refresh();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            ((FunctionItems)pieChart.PeFunction).Reset();
        }
    }

    /// <summary>
    /// Print and Copy both stop and call ShowHelp when the run manager's method_0 returns true. The
    /// dialog is modal, so the white backgrounds last only while it is open.
    /// </summary>
    private void btnPrint_Click(object sender, EventArgs e)
    {
        try
        {
            if (formMain.GetRealtimeRunManager().method_0())
            {
                formMain.GetRealtimeRunManager().ShowHelp();
                return;
            }
            if (printDialog == null)
            {
                printDialog = new Dialog0(true);
                printDialog.SetPepcoControl(pieChart);
            }
            ((PEBase)pieChart).BackColor = Color.White;
            ((ColorItems)pieChart.PeColor).GraphBackground = Color.White;
            printDialog.ShowDialog();
            ((PEBase)pieChart).BackColor = NUIManager.Palette.Control;
            ((ColorItems)pieChart.PeColor).GraphBackground = NUIManager.Palette.Control;
            ((Control)pieChart).Refresh();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
        if (formMain.GetRealtimeRunManager().method_0())
        {
            formMain.GetRealtimeRunManager().ShowHelp();
            return;
        }
        try
        {
            // While the bitmap is copied at half the reported size, the global font size is raised
            // to 4. Afterwards the font size is set to 1 and the palette backgrounds are restored.
            FormAttribute.GetCopyImageSize(pieChart.PeFunction, out var width, out var height);
            ((PEBase)pieChart).BackColor = Color.White;
            ((ColorItems)pieChart.PeColor).GraphBackground = Color.White;
            ((FontItems)pieChart.PeFonts).SizeGlobalCntl = 4f;
            ((FunctionItems)pieChart.PeFunction).Image.BitmapToClipboard(width / 2, height / 2);
            ((FontItems)pieChart.PeFonts).SizeGlobalCntl = 1f;
            ((PEBase)pieChart).BackColor = NUIManager.Palette.Control;
            ((ColorItems)pieChart.PeColor).GraphBackground = NUIManager.Palette.Control;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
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
        pieChart = new Pepco();
        btnPrint = new NButton();
        btnCopy = new NButton();
        btnClose = new NButton();
        cmbPie = new ItemGridControl();
        SuspendLayout();
        ((Control)pieChart).Location = new Point(12, 20);
        ((Control)pieChart).Name = "pieChart";
        ((Control)pieChart).Size = new Size(701, 403);
        ((Control)pieChart).TabIndex = 2;
        ((Control)btnPrint).Location = new Point(472, 444);
        ((Control)btnPrint).Name = "btnPrint";
        ((Control)btnPrint).Size = new Size(75, 23);
        ((Control)btnPrint).TabIndex = 12;
        ((Control)btnPrint).Text = "Print...";
        ((Control)btnCopy).Location = new Point(553, 444);
        ((Control)btnCopy).Name = "btnCopy";
        ((Control)btnCopy).Size = new Size(75, 23);
        ((Control)btnCopy).TabIndex = 13;
        ((Control)btnCopy).Text = "Copy";
        ((Button)btnClose).DialogResult = DialogResult.Cancel;
        ((Control)btnClose).Location = new Point(634, 444);
        ((Control)btnClose).Name = "btnClose";
        ((Control)btnClose).Size = new Size(75, 23);
        ((Control)btnClose).TabIndex = 14;
        ((Control)btnClose).Text = "&Close";
        cmbPie.IsHighlighted(false);
        cmbPie.HighlightColor(Color.White);
        cmbPie.Caption(null);
        cmbPie.PopupWidth(88);
        cmbPie.IsActive(true);
        ((Control)cmbPie).Location = new Point(12, 429);
        ((Control)cmbPie).Name = "cmbPie";
        ((Control)cmbPie).Size = new Size(88, 23);
        ((Control)cmbPie).TabIndex = 15;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(742, 489);
        Controls.Add(cmbPie);
        Controls.Add(btnPrint);
        Controls.Add(btnCopy);
        Controls.Add(btnClose);
        Controls.Add(pieChart);
        base.Name = "FormReactionReport";
        base.Text = "FormReactionReport";
        ResumeLayout(false);
    }
}
