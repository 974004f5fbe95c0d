using System.ComponentModel;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

public class FormCleanPolygon : HelpAwareForm
{
    private static string lastTolerance;

    private static string lastUnits;

    private FormMain formMain;

    private PolygonTriangulator triangulator;

    private IContainer components = null;

    private NButton btnClean;

    private Label lblTitle;

    private Label timeLabel;

    private NButton btnCancel;

    private Label lblUnits;

    private Label label2;

    private CaptionTextBox txtTolerance;

    internal FormCleanPolygon(FormMain mainForm, PolygonTriangulator triangulator)
    {
        this.triangulator = triangulator;
        base.HelpTopic = 60;
        this.InitializeComponent();
        this.btnClean.Text = Localizer2.GetLocalizedString("6581");
        this.lblTitle.Text = Localizer2.GetLocalizedString("6582");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.label2.Text = Localizer2.GetLocalizedString("1018");
        this.Text = Localizer2.GetLocalizedString("6582");
        this.formMain = mainForm;
        base.Owner = mainForm;
        AppHelpers.ConfigureDialog(this, this.btnClean, this.btnCancel, new Action<Form>(FormMain.ApplyButtonTheme));
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        this.txtTolerance.KeyPress += new KeyPressEventHandler(AppHelpers.HandleDecimalKeyPress);
        this.btnClean.Click += new EventHandler(this.btnClean_Click);
        bool isChinese = Localizer2.GetLanguage() == Localizer2.Languages.Chinese;
        if (isChinese)
        {
            this.lblTitle.Font = new System.Drawing.Font(this.Font.Name, this.Font.Size, System.Drawing.FontStyle.Bold);
        }
        else
        {
            bool isEnglish = Localizer2.GetLanguage() == Localizer2.Languages.English;
            if (isEnglish)
            {
                this.Text = AppHelpers.TitleCaseWords(this.Text);
            }
        }
        int left = this.label2.Location.X + this.label2.Width + 6;
        bool overlaps = left > this.txtTolerance.Location.X;
        if (overlaps)
        {
            this.txtTolerance.Location = new System.Drawing.Point(left, this.txtTolerance.Location.Y);
            left += this.txtTolerance.Width + 6;
            this.lblUnits.Location = new System.Drawing.Point(left, this.lblUnits.Location.Y);
        }
    }

    private void FormCleanPolygon_Load(object sender, EventArgs e)
    {
        this.timeLabel.Text = Localizer2.GetLocalizedString("6583");
        string units = string.Empty;
        switch (FormCS.GetMapUnits(this.triangulator.Layer.CS, this.formMain.genum0_0))
        {
            case FieldCatalog.MapUnitKind.const_0:
                units = AppConstants.CancelLabel;
                bool flag = units != FormCleanPolygon.lastUnits;
                if (flag)
                {
                    FormCleanPolygon.lastTolerance = null;
                }
                bool flag2 = FormCleanPolygon.lastTolerance == null;
                if (flag2)
                {
                    FormCleanPolygon.lastTolerance = "15";
                }
                break;
            case FieldCatalog.MapUnitKind.const_1:
                {
                    units = AppConstants.ApplyLabel;
                    bool flag3 = units != FormCleanPolygon.lastUnits;
                    if (flag3)
                    {
                        FormCleanPolygon.lastTolerance = null;
                    }
                    bool flag4 = FormCleanPolygon.lastTolerance == null;
                    if (flag4)
                    {
                        FormCleanPolygon.lastTolerance = "5";
                    }
                    break;
                }
            case FieldCatalog.MapUnitKind.const_2:
                {
                    units = Localizer2.GetLocalizedString("3253");
                    bool flag5 = units != FormCleanPolygon.lastUnits;
                    if (flag5)
                    {
                        FormCleanPolygon.lastTolerance = null;
                    }
                    bool flag6 = FormCleanPolygon.lastTolerance == null;
                    if (flag6)
                    {
                        FormCleanPolygon.lastTolerance = "0.00005";
                    }
                    break;
                }
            case FieldCatalog.MapUnitKind.const_3:
                {
                    bool flag7 = FormCleanPolygon.lastTolerance == null;
                    if (flag7)
                    {
                        FormCleanPolygon.lastTolerance = "5";
                    }
                    break;
                }
        }
        this.lblUnits.Text = units;
        this.txtTolerance.Text = FormCleanPolygon.lastTolerance;
        FormCleanPolygon.lastUnits = units;
    }

    private void btnClean_Click(object sender, EventArgs e)
    {
        double tolerance = AppHelpers.ParseDoubleOrZero(this.txtTolerance.Text);
        try
        {
            bool invalid = tolerance <= 0.0;
            if (invalid)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6584"), this.txtTolerance.Text), MessageBoxIcon.Hand);
                this.txtTolerance.SelectAll();
                this.txtTolerance.Focus();
            }
            else
            {
                this.triangulator.Tolerance = tolerance;
                this.triangulator.IsBusy = true;
                FormCleanPolygon.lastTolerance = this.txtTolerance.Text;
                this.Close();
            }
        }
        catch (System.Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.btnClean = new NButton();
        this.lblTitle = new Label();
        this.timeLabel = new Label();
        this.btnCancel = new NButton();
        this.lblUnits = new Label();
        this.label2 = new Label();
        this.txtTolerance = new CaptionTextBox();
        this.SuspendLayout();
        this.btnClean.Location = new System.Drawing.Point(216, 120);
        this.btnClean.Name = "btnClean";
        this.btnClean.Size = new System.Drawing.Size(75, 23);
        this.btnClean.TabIndex = 2;
        this.btnClean.Text = "Clean";
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)0);
        this.lblTitle.Location = new System.Drawing.Point(25, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(93, 13);
        this.lblTitle.TabIndex = 71;
        this.lblTitle.Text = "Clean polygons";
        this.timeLabel.AutoSize = true;
        this.timeLabel.Location = new System.Drawing.Point(25, 45);
        this.timeLabel.Name = "lbl";
        this.timeLabel.Size = new System.Drawing.Size(65, 13);
        this.timeLabel.TabIndex = 70;
        this.timeLabel.Text = "place holder";
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(297, 120);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = "&Cancel";
        this.lblUnits.AutoSize = true;
        this.lblUnits.Location = new System.Drawing.Point(183, 83);
        this.lblUnits.Name = "lblUnits";
        this.lblUnits.Size = new System.Drawing.Size(65, 13);
        this.lblUnits.TabIndex = 74;
        this.lblUnits.Text = "place holder";
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(25, 83);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(82, 13);
        this.label2.TabIndex = 75;
        this.label2.Text = "Snap tolerance:";
        this.txtTolerance.Location = new System.Drawing.Point(113, 82);
        this.txtTolerance.Name = "txtTolerance";
        this.txtTolerance.Size = new System.Drawing.Size(64, 18);
        this.txtTolerance.TabIndex = 1;
        this.AcceptButton = this.btnClean;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(386, 154);
        this.Controls.Add(this.txtTolerance);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.lblUnits);
        this.Controls.Add(this.btnClean);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.timeLabel);
        this.Controls.Add(this.btnCancel);
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FormCleanPolygon";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "Clean Polygons";
        this.Load += new EventHandler(this.FormCleanPolygon_Load);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
