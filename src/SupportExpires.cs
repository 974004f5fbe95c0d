/*
 * Shows a dialog that reports how many days of support remain, or how many have passed since
 * support ended. The count comes from the static DaysUntilExpiry, which must be set before the
 * form loads. The Load handler localizes every text, picks a singular or plural message, and
 * widens the form when the message is too long. It attaches the opt-out check box handler only
 * after giving the box its starting state. The opt-out choice is kept in the registry under
 * General, Show Expiry.
 */
using PCSWMM.Properties;
using System;
using System.Drawing;
using System.Text;
using Nevron.UI.WinForm.Controls;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

/// <summary>
/// Support expiry warning form.
/// </summary>
public class SupportExpires : System.Windows.Forms.Form
{
	internal static bool ExpiryWarningShown = false;

	/// <summary>
	/// Negative means days since support ended, positive means days remaining, and zero gets its
	/// own message; it is read only in the Load handler.
	/// </summary>
	internal static int DaysUntilExpiry = 0;

	private IContainer components;

	private Label lblSupportExpWarning;

	private Label lblSupportEnd;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private NCheckBox chkNoWarn;

	private PictureBox picLogo;

	private LinkLabel lblLnkActivation;

	private Label label1;

	/// <summary>
	/// Support expiration form constructor.
	/// </summary>
	public SupportExpires()
	{
		//
		// Required for Windows Form Designer support
		//

		InitializeComponent();

		this.btnOK.Renderer = new ButtonThemeRenderer(this.btnOK);

		//
		// Set owner and hide icon
		//
		this.Owner = AppContext.MainForm;

		this.ShowIcon = false;

	}


    private void SupportExpires_Load(object sender, EventArgs e)
    {

        btnOK.Text = Localizer2.GetLocalizedString("199");
        chkNoWarn.Text = Localizer2.GetLocalizedString("5551");
        lblLnkActivation.Text = Localizer2.GetLocalizedString("5552");
        label1.Text = Localizer2.GetLocalizedString("5553");
        Text = Localizer2.GetLocalizedString("5554");

        BackColor = NUIManager.Palette.Control;

        // For Chinese the form font is replaced, and the check box gets the same renderer as the
        // button.
        if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        {
            Font = Localizer2.GetUiFont();
            chkNoWarn.Renderer = new ButtonThemeRenderer(chkNoWarn);
        }


        StringBuilder exp = new StringBuilder();


        // if prompt answer is to not show this again, then don't show
        if (!AppHelpers.ReadRegistryBool(null, "General", "Show Expiry", true))
        {
            chkNoWarn.Checked = true;

            //we don't allow un-doing the check
            chkNoWarn.Enabled = false;

        }

        if (DaysUntilExpiry < 0) // support has expired
        {
            // Turns the negative count into a positive one, for example -3 into 3.
            int x = -(DaysUntilExpiry);

            // Counts above one use the plural text key, and exactly one uses the singular key,
            // both formatted with the day count.
            if (x > 1)
            {

                exp.Append(String.Format(Localizer2.GetLocalizedString("5555"), x));
            }
            else
            {
                exp.Append(String.Format(Localizer2.GetLocalizedString("5556"), x));
            }
        }
        else if (DaysUntilExpiry > 0) // Support is still valid... need to buy more... 
        {
            if (DaysUntilExpiry > 1)
            {
                exp.Append(String.Format(Localizer2.GetLocalizedString("5557"), DaysUntilExpiry));
            }
            else
            {
                exp.Append(String.Format(Localizer2.GetLocalizedString("5558"), DaysUntilExpiry));
            }
        }
        else // it is zero
        {
            exp.Append(Localizer2.GetLocalizedString("5559"));
        }

        lblSupportExpWarning.Text = exp.ToString();
        lblSupportEnd.Text = Localizer2.GetLocalizedString("5560");

        // The needed width is the label's right edge plus a 12-pixel margin; the label is
        // AutoSize, so its Width already matches the new text.
        int width = lblSupportExpWarning.Location.X + lblSupportExpWarning.Width + 12;

        // Example: a label at X 82 that is 500 wide needs 594, so with a client width of 538 the
        // form grows by 56 and the button moves right by 56; the form only ever grows.
        width = width - this.ClientSize.Width;
        if (width > 0)
        {
            this.Width += width;

            btnOK.Location =
                new Point(btnOK.Location.X + width, btnOK.Location.Y);
        }

        AppHelpers.ResizeCheckAndRadioButtons(this);


        // Attached last so that setting Checked above does not trigger a registry write.
        this.chkNoWarn.CheckedChanged += new System.EventHandler(this.chkNoWarn_CheckedChanged);

    }

    /// <summary>
    /// Stores the opposite of the box: checked writes false, meaning do not show again.
    /// </summary>
    private void chkNoWarn_CheckedChanged(object sender, EventArgs e)
    {
        //store the setting so the warning is shown or not next time
        AppHelpers.WriteRegistryObject(null, "General", "Show Expiry", !chkNoWarn.Checked);
    }




    /// <summary>
    /// The button is also the form's accept and cancel button, so Enter and Esc close the form the
    /// same way.
    /// </summary>
    private void btnOK_Click(object sender, System.EventArgs e)
    {
        Close();
    }



    private void lblLnkActivation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        // Opens the subscription page with the system's default handler.
        Process.Start("https://www.vendor.example/PCSWMMredirect.aspx?item=Subscription");
    }



	/// <summary>
	/// Cleanup
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Designer components are released only on explicit disposal, not on the finalizer path.
		if( disposing )
		{
			if(components != null)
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SupportExpires));
        this.lblSupportExpWarning = new System.Windows.Forms.Label();
        this.lblSupportEnd = new System.Windows.Forms.Label();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.chkNoWarn = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.picLogo = new System.Windows.Forms.PictureBox();
        this.lblLnkActivation = new System.Windows.Forms.LinkLabel();
        this.label1 = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
        this.SuspendLayout();
        // 
        // lblSupportExpWarning
        // 
        this.lblSupportExpWarning.AutoSize = true;
        this.lblSupportExpWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblSupportExpWarning.Location = new System.Drawing.Point(82, 26);
        this.lblSupportExpWarning.Name = "lblSupportExpWarning";
        this.lblSupportExpWarning.Size = new System.Drawing.Size(171, 20);
        this.lblSupportExpWarning.TabIndex = 0;
        this.lblSupportExpWarning.Text = "Your support expires in";
        // 
        // lblSupportEnd
        // 
        this.lblSupportEnd.AutoSize = true;
        this.lblSupportEnd.Location = new System.Drawing.Point(83, 81);
        this.lblSupportEnd.Name = "lblSupportEnd";
        this.lblSupportEnd.Size = new System.Drawing.Size(13, 52);
        this.lblSupportEnd.TabIndex = 1;
        this.lblSupportEnd.Text = "a\r\nb\r\nc\r\nd";
        // 
        // btnOK
        // 
        this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.btnOK.Location = new System.Drawing.Point(451, 230);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 2;
        this.btnOK.Text = "Close";
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        // 
        // chkNoWarn
        // 
        this.chkNoWarn.ButtonProperties.BorderOffset = 2;
        this.chkNoWarn.Location = new System.Drawing.Point(86, 205);
        this.chkNoWarn.Name = "chkNoWarn";
        this.chkNoWarn.Size = new System.Drawing.Size(244, 17);
        this.chkNoWarn.TabIndex = 3;
        this.chkNoWarn.Text = "Please don\'t remind me again";
        // 
        // picLogo
        // 
        this.picLogo.BackColor = System.Drawing.Color.Transparent;
        this.picLogo.BackgroundImage = global::PCSWMM.Properties.Resources.logo_icon_48;
        this.picLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.picLogo.Location = new System.Drawing.Point(12, 11);
        this.picLogo.Name = "picLogo";
        this.picLogo.Size = new System.Drawing.Size(64, 54);
        this.picLogo.TabIndex = 22;
        this.picLogo.TabStop = false;
        // 
        // lblLnkActivation
        // 
        this.lblLnkActivation.AutoSize = true;
        this.lblLnkActivation.Location = new System.Drawing.Point(83, 143);
        this.lblLnkActivation.Name = "lblLnkActivation";
        this.lblLnkActivation.Size = new System.Drawing.Size(97, 13);
        this.lblLnkActivation.TabIndex = 23;
        this.lblLnkActivation.TabStop = true;
        this.lblLnkActivation.Text = "www.vendor.example";
        this.lblLnkActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblLnkActivation_LinkClicked);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(83, 166);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(271, 13);
        this.label1.TabIndex = 24;
        this.label1.Text = "If you have any questions, please call 1 (555) 010-0199.";
        // 
        // SupportExpires
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnOK;
        this.ClientSize = new System.Drawing.Size(538, 265);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.lblLnkActivation);
        this.Controls.Add(this.picLogo);
        this.Controls.Add(this.chkNoWarn);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.lblSupportEnd);
        this.Controls.Add(this.lblSupportExpWarning);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "SupportExpires";
        this.ShowIcon = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.Text = "Support Expiry Warning";
        this.Load += new System.EventHandler(this.SupportExpires_Load);
        ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

	}
	#endregion


}
