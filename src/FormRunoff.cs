/*
 * Shows a dialog that switches runoff modelling on or off in the main form's runoff settings. When
 * registration is checked, it also edits two factors that must lie in (0, 1]. The constructor
 * builds and localizes the controls, wires handlers and positions the buttons. Load applies the
 * palette, aligns the factor boxes and copies the stored settings into the controls. OK calls
 * ApplySettings, which validates, may ask before disabling, writes changes back and refreshes the
 * main form; the dialog closes only when that returns true. Cancel just closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public class FormRunoff : HelpAwareForm
{
    #region Variables
    private NButton btnCancel;
    private NButton btnOK;
    private CaptionTextBox txtXlagFactor;
    private CaptionTextBox txtAbatt;
    private System.Windows.Forms.Label lblXLag;
    private System.Windows.Forms.Label lblAbattement;
    private NCheckBox chkRunoff;
    private System.Windows.Forms.Label lblAvailableMethods;
    private System.Windows.Forms.Panel pnlDesbordes;
    private System.Windows.Forms.Label lblDesbordes;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblAvailableMethods1;
    private System.Windows.Forms.Label lblAvailableMethods2;
    private NRichTextLabel lblBeta;
    /// <summary>
    /// Main form taken from AppContext in the constructor; every read and write of the runoff
    /// settings goes through it.
    /// </summary>
    private FormMain formMain;
    #endregion

    #region Public
    public FormRunoff()
	{
        HelpTopic = 218;

        formMain = AppContext.MainForm;
        this.Owner = formMain;
        InitializeComponent();
        setText();
        AppHelpers.ResizeCheckAndRadioButtons(this);
        AppHelpers.ConfigureDialog(this, btnOK, btnCancel, FormMain.ApplyButtonTheme);
        attachEventHandlers();

        // Runs after setText and ConfigureDialog, so the buttons are placed against the controls
        // as they stand by then.
        LayoutButtons();
    }

    /// <summary>
    /// Puts both buttons on one row 12 px below the last visible block, then shrinks the client
    /// area to wrap them. That block is the factor panel when registration is checked; otherwise it
    /// is the first method list, and the panel is hidden. With designer sizes, the panel bottom is
    /// 192 + 76 = 268, so the row is at y 280. Cancel spans x 393 to 468, OK ends 6 px left of it,
    /// and the client size becomes 480 by 317.
    /// </summary>
    private void LayoutButtons()
    {
        int num;
        if (FormMain.IsRegistrationChecked)
        {
            num = pnlDesbordes.Bounds.Bottom + 12;
        }
        else
        {
            num = lblAvailableMethods1.Bounds.Bottom + 12;
            pnlDesbordes.Visible = false;
        }

        btnCancel.Location = new Point(btnCancel.Location.X, num);
        btnOK.Location = new Point(btnCancel.Location.X - 6 - btnOK.Width, num);
        ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
    }

    /// <summary>
    /// lblBeta's click handler is attached in setText rather than here.
    /// </summary>
    protected override void attachEventHandlers()
    {
        btnOK.Click += btnOK_Click;
        btnCancel.Click += btnCancel_Click;
        Load += FormRunoff_Load;
        // The shared key filter acts on typed keys only, so ApplySettings still parses and
        // range-checks the text.
        txtAbatt.KeyPress += AppHelpers.HandleDecimalKeyPress;
        txtXlagFactor.KeyPress += AppHelpers.HandleDecimalKeyPress;
        chkRunoff.CheckedChanged += chkRunoff_CheckedChanged;
    }

    /// <summary>
    /// The factor panel and the three method labels follow the checkbox together, so the factors
    /// can be edited only while runoff is on.
    /// </summary>
    private void chkRunoff_CheckedChanged(object sender, EventArgs e)
    {
        pnlDesbordes.Enabled = chkRunoff.Checked;
        lblAvailableMethods.Enabled = lblAvailableMethods1.Enabled = lblAvailableMethods2.Enabled = chkRunoff.Checked;
    }

    private void FormRunoff_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);
        BackColor = NUIManager.Palette.Control;

        // Moves both boxes right together when the XLag label plus a 6 px gap would overlap them,
        // keeping them aligned. With designer values the label ends at 33 + 109 = 142, giving 148,
        // which is under 163, so nothing moves; longer localized text can trigger the shift.
        int num = lblXLag.Bounds.Right + 6;
        if (num > txtXlagFactor.Location.X)
        {
            txtXlagFactor.Location = new Point(num, txtXlagFactor.Location.Y);
            txtAbatt.Location = new Point(num, txtAbatt.Location.Y);
        }
        LoadSettings();
    }

    private void LoadSettings()
    {
        txtAbatt.Text = formMain.GetRunoffSettings().GetOpacity().ToString();
        txtXlagFactor.Text = formMain.GetRunoffSettings().GetScale().ToString();
        chkRunoff.Checked = formMain.GetRunoffSettings().IsEnabled();
        // Assigning Checked raises CheckedChanged only when the value actually changes, so the
        // panel state is set here explicitly to match in every case.
        pnlDesbordes.Enabled = chkRunoff.Checked;
    }

    /// <summary>
    /// Returns false to keep the dialog open. Without registration the factors are skipped, both
    /// stay 0 and count as unchanged. With it, the first factor is checked before the second, and
    /// the first out-of-range one shows a message. Unparsable text becomes 0 and is rejected like
    /// any value outside (0, 1]. For example, "1.5" fails, while "0.5" passes and marks a change if
    /// it differs from the stored value.
    /// </summary>
    private bool ApplySettings()
    {
        double num = 0.0;
        double num2 = 0.0;
        bool result = false;
        bool factorsChanged = false;
        if (FormMain.IsRegistrationChecked)
        {
            num = AppHelpers.ParseDoubleOrZero(txtAbatt.Text);
            if (num > 0.0 && num <= 1.0)
            {
                num2 = AppHelpers.ParseDoubleOrZero(txtXlagFactor.Text);
                if (num2 > 0.0 && num2 <= 1.0)
                {
                    if (num != formMain.GetRunoffSettings().GetOpacity() || num2 != formMain.GetRunoffSettings().GetScale())
                    {
                        result = factorsChanged = true;
                    }
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4188"), MessageBoxIcon.Hand);
                    return false;
                }
            }
            else
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4187"), MessageBoxIcon.Hand);
                return false;
            }
        }
        // Enabling requires the current settings to pass IsValid; failing returns false before
        // anything has been written.
        if (chkRunoff.Checked && !formMain.GetRunoffSettings().IsValid())
        {
            return false;
        }
        if (formMain.GetRunoffSettings().IsEnabled() != chkRunoff.Checked)
        {
            // Disabling needs confirmation; declining returns false while the stored enabled state
            // is still unchanged.
            if (!chkRunoff.Checked && !ConfirmDisableRunoff())
            {
                return false;
            }
            result = true;
            formMain.GetRunoffSettings().SetEnabled(chkRunoff.Checked);
        }
        // The factors are stored only once the toggle can no longer keep the dialog open, so a
        // later Cancel leaves them as they were. The refresh runs once for either kind of change.
        if (result)
        {
            if (factorsChanged)
            {
                formMain.GetRunoffSettings().SetOpacity(num);
                formMain.GetRunoffSettings().SetScale(num2);
            }
            formMain.gclass1_0.method_115();
        }
        // After the optional refresh, a disabled state clears the project's inflow references,
        // while an enabled one runs IsValid again.
        if (formMain.GetRunoffSettings().IsEnabled())
        {
            formMain.GetRunoffSettings().IsValid();
        }
        else
        {
            ArmInterfaceExporter.RemoveInflowReferences(formMain.GetProject(), formMain.gclass1_0);
        }
        // Shapes are reloaded and attributes refreshed on every successful OK, even when nothing
        // changed.
        formMain.GetRunoffSettings().LoadShapes();
        formMain.RefreshAttributesAsync();
        return true;
    }

    /// <summary>
    /// Shows a task dialog with two detailed choices (ids 0 and 1) plus a Cancel button. A result
    /// of 2 returns false with nothing changed. A result of 1 converts all shapes before the layer
    /// is deleted. Any other result, including 0, deletes the layer directly and returns true.
    /// </summary>
    private bool ConfirmDisableRunoff()
    {
        TaskDialog taskDialog = new TaskDialog(this);
        string title = Localizer2.GetLocalizedString("9731");
        string description = Localizer2.GetLocalizedString("9732");
        taskDialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.CancelOpen, title, description);
        title = Localizer2.GetLocalizedString("9733");
        description = Localizer2.GetLocalizedString("9734");
        taskDialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.greenCheckMark48, title, description);
        title = Localizer2.GetLocalizedString("9735");
        taskDialog.ConfigureDialogWithDetails(Text, title, string.Empty, TaskDialogButtons.Cancel, 0);
        int num = taskDialog.ShowDialog();
        if (num == 2)
        {
            return false;
        }
        if (num == 1)
        {
            formMain.GetRunoffSettings().ConvertAllShapes();
        }
        formMain.GetRunoffSettings().DeleteLayer();
        return true;
    }

    /// <summary>
    /// Localizes captions and splits the hydrograph method names into two columns. The first five
    /// go into lblAvailableMethods1, so the array must hold at least five entries. The rest go into
    /// lblAvailableMethods2, where indices 7, 8 and 9 get a " - BETA" suffix. For a ten-entry
    /// array, each column gets five names and the last three are marked.
    /// </summary>
    protected override void setText()
    {
        btnOK.Text = Localizer2.GetLocalizedString("66");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        chkRunoff.Text = Localizer2.GetLocalizedString("9736");
        Text = Localizer2.GetLocalizedString("9726");
        // Rich text in which the "9820" format string receives an opening anchor tag, and the
        // closing tag is appended after it.
        lblBeta.Text = Localizer2.GetLocalizedString("10363") + AppConstants.WordSpacing() + string.Format(Localizer2.GetLocalizedString("9820"), "<a href='" + "https://www.vendor.example" + "'>") + "</a>";
        lblBeta.Click += lblBeta_Click;
        lblAvailableMethods.Text = Localizer2.GetLocalizedString("9737") + AppConstants.ColonSeparator();
        lblXLag.Text = Localizer2.GetLocalizedString("4153");
        lblAbattement.Text = Localizer2.GetLocalizedString("4154");
        lblDesbordes.Text = Localizer2.GetLocalizedString("9739");
        int i;
        StringBuilder stringBuilder = new StringBuilder();
        for (i = 0; i < 5; i++)
        {
            stringBuilder.AppendLine(RunoffOptions.UnitHydrographMethods[i]);
        }
        lblAvailableMethods1.Text = stringBuilder.ToString();
        // Clears the builder so it can be reused for the second column.
        stringBuilder.Length = 0;
        for (i = 5; i < RunoffOptions.UnitHydrographMethods.Length; i++)
        {
            if (i == 8 || i == 7 || i == 9)
            {
                stringBuilder.AppendLine(RunoffOptions.UnitHydrographMethods[i] + " - BETA");
            }
            else
            {
                stringBuilder.AppendLine(RunoffOptions.UnitHydrographMethods[i]);
            }
        }
        lblAvailableMethods2.Text = stringBuilder.ToString();
    }

    private void lblBeta_Click(object sender, EventArgs e)
    {
        OpenBetaFeedback();
    }

    /// <summary>
    /// Opens a feedback address built from fixed parts plus Help.GetHashParameter(), through the
    /// background opener; static so callers do not need a dialog instance.
    /// </summary>
    internal static void OpenBetaFeedback()
    {
        AppHelpers.OpenFileInBackground("https://" + "www.vendor.example" + "/PCSWMMredirect.aspx?item=ARMfeedback" + Help.GetHashParameter());
    }

    #endregion

    #region UI Controls

    private void btnOK_Click(object sender, System.EventArgs e)
    {
        // Any exception while applying is shown in an error dialog, and the form stays open.
        try
        {
            if (!ApplySettings())
            {
                return;
            }
            Close();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void btnCancel_Click(object sender, System.EventArgs e)
    {
        Close();
    }

    #endregion

    #region code
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.chkRunoff = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.pnlDesbordes = new System.Windows.Forms.Panel();
        this.lblDesbordes = new System.Windows.Forms.Label();
        this.lblAbattement = new System.Windows.Forms.Label();
        this.txtXlagFactor = new CaptionTextBox();
        this.txtAbatt = new CaptionTextBox();
        this.lblXLag = new System.Windows.Forms.Label();
        this.lblAvailableMethods = new System.Windows.Forms.Label();
        this.lblAvailableMethods1 = new System.Windows.Forms.Label();
        this.lblAvailableMethods2 = new System.Windows.Forms.Label();
        this.lblBeta = new Nevron.UI.WinForm.Controls.NRichTextLabel();
        this.pnlDesbordes.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.lblBeta)).BeginInit();
        this.SuspendLayout();
        // 
        // btnCancel
        // 
        this.btnCancel.AutoSize = true;
        this.btnCancel.Location = new System.Drawing.Point(393, 276);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 25);
        this.btnCancel.TabIndex = 19;
        this.btnCancel.Text = "Cancel";
        this.btnCancel.UseVisualStyleBackColor = false;
        // 
        // btnOK
        // 
        this.btnOK.AutoSize = true;
        this.btnOK.Location = new System.Drawing.Point(312, 276);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 25);
        this.btnOK.TabIndex = 18;
        this.btnOK.Text = "OK";
        this.btnOK.UseVisualStyleBackColor = false;
        // 
        // chkRunoff
        // 
        this.chkRunoff.ButtonProperties.BorderOffset = 2;
        this.chkRunoff.Location = new System.Drawing.Point(36, 22);
        this.chkRunoff.Name = "chkRunoff";
        this.chkRunoff.Size = new System.Drawing.Size(222, 17);
        this.chkRunoff.TabIndex = 1;
        this.chkRunoff.Text = "Enable 2D modeling";
        // 
        // pnlDesbordes
        // 
        this.pnlDesbordes.Controls.Add(this.lblDesbordes);
        this.pnlDesbordes.Controls.Add(this.lblAbattement);
        this.pnlDesbordes.Controls.Add(this.txtXlagFactor);
        this.pnlDesbordes.Controls.Add(this.txtAbatt);
        this.pnlDesbordes.Controls.Add(this.lblXLag);
        this.pnlDesbordes.Location = new System.Drawing.Point(47, 192);
        this.pnlDesbordes.Name = "pnlDesbordes";
        this.pnlDesbordes.Size = new System.Drawing.Size(421, 76);
        this.pnlDesbordes.TabIndex = 2;
        // 
        // lblDesbordes
        // 
        this.lblDesbordes.AutoSize = true;
        this.lblDesbordes.Location = new System.Drawing.Point(3, 4);
        this.lblDesbordes.Name = "lblDesbordes";
        this.lblDesbordes.Size = new System.Drawing.Size(97, 13);
        this.lblDesbordes.TabIndex = 23;
        this.lblDesbordes.Text = "Abattement spatial:";
        // 
        // lblAbattement
        // 
        this.lblAbattement.AutoSize = true;
        this.lblAbattement.Location = new System.Drawing.Point(33, 27);
        this.lblAbattement.Name = "lblAbattement";
        this.lblAbattement.Size = new System.Drawing.Size(97, 13);
        this.lblAbattement.TabIndex = 13;
        this.lblAbattement.Text = "Abattement spatial:";
        // 
        // txtXlagFactor
        // 
        this.txtXlagFactor.Caption = null;
        this.txtXlagFactor.SetPasteFilterEnabled(false);
        this.txtXlagFactor.Location = new System.Drawing.Point(163, 49);
        this.txtXlagFactor.Name = "txtXlagFactor";
        this.txtXlagFactor.Size = new System.Drawing.Size(59, 18);
        this.txtXlagFactor.TabIndex = 6;
        this.txtXlagFactor.Text = "0";
        this.txtXlagFactor.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // txtAbatt
        // 
        this.txtAbatt.Caption = null;
        this.txtAbatt.SetPasteFilterEnabled(false);
        this.txtAbatt.Location = new System.Drawing.Point(163, 25);
        this.txtAbatt.Name = "txtAbatt";
        this.txtAbatt.Size = new System.Drawing.Size(59, 18);
        this.txtAbatt.TabIndex = 5;
        this.txtAbatt.Text = "0";
        this.txtAbatt.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // lblXLag
        // 
        this.lblXLag.AutoSize = true;
        this.lblXLag.Location = new System.Drawing.Point(33, 51);
        this.lblXLag.Name = "lblXLag";
        this.lblXLag.Size = new System.Drawing.Size(109, 13);
        this.lblXLag.TabIndex = 15;
        this.lblXLag.Text = "xlag correction factor:";
        // 
        // lblAvailableMethods
        // 
        this.lblAvailableMethods.AutoSize = true;
        this.lblAvailableMethods.Location = new System.Drawing.Point(50, 87);
        this.lblAvailableMethods.Name = "lblAvailableMethods";
        this.lblAvailableMethods.Size = new System.Drawing.Size(97, 13);
        this.lblAvailableMethods.TabIndex = 20;
        this.lblAvailableMethods.Text = "Abattement spatial:";
        // 
        // lblAvailableMethods1
        // 
        this.lblAvailableMethods1.Location = new System.Drawing.Point(80, 110);
        this.lblAvailableMethods1.Name = "lblAvailableMethods1";
        this.lblAvailableMethods1.Size = new System.Drawing.Size(194, 79);
        this.lblAvailableMethods1.TabIndex = 21;
        this.lblAvailableMethods1.Text = "SCS\r\nSCS2\r\nDelmarva\r\nSnyder\r\nLA";
        // 
        // lblAvailableMethods2
        // 
        this.lblAvailableMethods2.Location = new System.Drawing.Point(280, 110);
        this.lblAvailableMethods2.Name = "lblAvailableMethods2";
        this.lblAvailableMethods2.Size = new System.Drawing.Size(188, 79);
        this.lblAvailableMethods2.TabIndex = 22;
        this.lblAvailableMethods2.Text = "Abattement spatial:";
        // 
        // lblBeta
        // 
        ((Nevron.UI.WinForm.Controls.NRenderInfo)(((Nevron.UI.WinForm.Controls.NDecorator)(this.lblBeta)).FillInfo)).Draw = false;
        this.lblBeta.Location = new System.Drawing.Point(54, 47);
        this.lblBeta.Name = "lblBeta";
        ((Nevron.UI.WinForm.Controls.NRenderInfo)(((Nevron.UI.WinForm.Controls.NShadowDecorator)(this.lblBeta)).ShadowInfo)).Draw = false;
        this.lblBeta.Size = new System.Drawing.Size(418, 32);
        ((Nevron.UI.WinForm.Controls.NRenderInfo)(((Nevron.UI.WinForm.Controls.NDecorator)(this.lblBeta)).StrokeInfo)).Draw = false;
        this.lblBeta.TabIndex = 23;
        this.lblBeta.Text = "Abattement spatial:";
        // 
        // FormRunoff
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(480, 345);
        this.Controls.Add(this.lblBeta);
        this.Controls.Add(this.pnlDesbordes);
        this.Controls.Add(this.lblAvailableMethods2);
        this.Controls.Add(this.lblAvailableMethods1);
        this.Controls.Add(this.lblAvailableMethods);
        this.Controls.Add(this.chkRunoff);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnOK);
        this.Name = "FormRunoff";
        this.Text = "FormRunoff";
        this.pnlDesbordes.ResumeLayout(false);
        this.pnlDesbordes.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.lblBeta)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
    #endregion
}
