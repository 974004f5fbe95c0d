using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;


public class MyBigButtonDialog : System.Windows.Forms.Form
{
    #region Private Fields and Methods
    private int selectedIndex;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblTitle;
    private System.Windows.Forms.Label lblNote;
    private SeparatedGalleryPanel lst;
    private System.Windows.Forms.Label lblHelp;
    private System.Windows.Forms.PictureBox picHelp;

    [SpecialName]
    public int SelectedIndex()
    {
        return this.selectedIndex;
    }

    [SpecialName]
    private void SetSelectedIndex(int value)
    {
        this.selectedIndex = value;
    }

    #endregion

    #region Constructors and Destructors

    public MyBigButtonDialog(System.Windows.Forms.Form owner)
    {
        this.SetSelectedIndex(-1);
        this.InitializeComponent();
        AppHelpers.ConfigureDialog(this, null, null, null);
        NUIManager.ApplyPalette((Control)this);
        this.BackColor = NUIManager.Palette.Control;
        this.Owner = owner;
        this.lblTitle.Text = this.lblNote.Text = this.lblHelp.Text = this.Text = (string)null;
        this.Shown += new System.EventHandler(this.MyBigButtonDialog_Shown);
        this.lst.ItemClick += new NGalleryItemEventHandler(this.lst_ItemClick);
        this.lst.ItemLayout = GalleryPanelLayout.Column;
        this.lst.ShowFocusRect = false;
        this.lst.TabStop = false;
        this.lst.SelectionMode = GalleryPanelSelectionMode.NoSelection;
        this.lst.EnableElementTooltips = false;
        this.lst.EnableSkinning = false;
        this.lst.HideSelection = true;
        this.lst.HScrollVisibility = ScrollVisibility.Never;
        this.lst.Anchor |= AnchorStyles.Bottom | AnchorStyles.Top;
        this.lblHelp.Cursor = System.Windows.Forms.Cursors.Hand;
        this.lblHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this.picHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
    }

    private void lst_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        int result;
        if (e.Item.Label.Tag is int)
        {
            result = (int)e.Item.Label.Tag;
            SetSelectedIndex(result);
            this.Close();
        }
    }

    private void MyBigButtonDialog_Shown(object sender, System.EventArgs e)
    {
        int listTop;
        if (string.IsNullOrEmpty(this.lblNote.Text))
        {
            listTop = this.lblNote.Top;
        }
        else
        {
            listTop = this.lblNote.Bottom + LayoutHelpers.FormMargin;
        }
        this.lst.Top = listTop;
        if (string.IsNullOrEmpty(this.lblHelp.Text))
        {
            this.picHelp.Visible = this.lblHelp.Visible = false;
            this.lst.Height = ClientSize.Height - LayoutHelpers.FormMargin - listTop;
        }
        else
        {
            this.lst.Height = this.lblHelp.Top - LayoutHelpers.FormMargin - listTop;
        }
        int itemHeight = AppHelpers.ScaleVertical(58);
        this.lst.ItemSize = new NSize(this.lst.Width - 2, (float)itemHeight);
        int contentHeight = itemHeight * this.lst.Items.Count + 2;
        int extraHeight = Math.Min(contentHeight, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 2 / 3);
        if (extraHeight > this.lst.Height)
        {
            extraHeight -= this.lst.Height;
            Height += extraHeight;
            System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.GetWorkingArea((Control)this);
            Top = workingArea.Top + (workingArea.Height - Height) / 2;
        }
    }

    internal void SetTitleAndNote(string title, string note)
    {
        this.lblTitle.Text = title;
        this.lblNote.Text = note;
    }

    internal void AddItem(int id, System.Drawing.Bitmap image, string title, string description)
    {
        NGalleryItem nGalleryItem = new NGalleryItem();
        NLabelElement label = nGalleryItem.Label;
        this.ConfigureLabel(label);
        label.Text = toolsBrowser.FormatToolLabel(title, description);
        label.Tag = id;
        label.Image = image;
        label.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.lst.Items.Add(nGalleryItem);
    }

    private void ConfigureLabel(NLabelElement labelElement)
    {
        labelElement.ContentAlign = System.Drawing.ContentAlignment.MiddleCenter;
        labelElement.TreatAsOneEntity = false;
        labelElement.ImageTextRelation = ImageTextRelation.ImageBeforeText;
        labelElement.ImageSize = new NSize(48f, 48f);
        labelElement.ImageSizeMode = ImageSizeMode.FillAndClipKeepingAspect;
        labelElement.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    }

    internal void SetHelpText(string helpTopic, string helpText)
    {
        HelpLinkHandler @class = new HelpLinkHandler();
        @class.HelpTopic = helpTopic;
        this.lblHelp.Text = helpText;
        this.lblHelp.Click += new System.EventHandler(@class.OnHelpClicked);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.lblTitle = new System.Windows.Forms.Label();
        this.lblNote = new System.Windows.Forms.Label();
        this.lst = new SeparatedGalleryPanel();
        this.lblHelp = new System.Windows.Forms.Label();
        this.picHelp = new System.Windows.Forms.PictureBox();
        this.lst.BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.picHelp).BeginInit();
        base.SuspendLayout();
        this.lblTitle.AutoSize = true;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
        this.lblTitle.Location = new System.Drawing.Point(12, 19);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(85, 13);
        this.lblTitle.TabIndex = 82;
        this.lblTitle.Text = "Create pyi file";
        this.lblNote.AutoSize = true;
        this.lblNote.Location = new System.Drawing.Point(12, 39);
        this.lblNote.Name = "lblNote";
        this.lblNote.Size = new System.Drawing.Size(33, 13);
        this.lblNote.TabIndex = 81;
        this.lblNote.Text = "notes";
        this.lst.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
        this.lst.FillInfo.Draw = false;
        this.lst.Location = new System.Drawing.Point(12, 66);
        this.lst.Name = "lst";
        this.lst.ShadowInfo.Draw = false;
        this.lst.Size = new System.Drawing.Size(354, 99);
        this.lst.StrokeInfo.Draw = false;
        this.lst.TabIndex = 83;
        this.lst.Text = "tGalleryPanel1";
        this.lblHelp.AutoSize = true;
        this.lblHelp.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, 0);
        this.lblHelp.ForeColor = System.Drawing.Color.Blue;
        this.lblHelp.Location = new System.Drawing.Point(34, 173);
        this.lblHelp.Name = "lblHelp";
        this.lblHelp.Size = new System.Drawing.Size(27, 13);
        this.lblHelp.TabIndex = 84;
        this.lblHelp.Text = "help";
        this.picHelp.BackgroundImage = PCSWMM.Properties.Resources._16_help;
        this.picHelp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
        this.picHelp.Location = new System.Drawing.Point(12, 171);
        this.picHelp.Name = "picHelp";
        this.picHelp.Size = new System.Drawing.Size(16, 16);
        this.picHelp.TabIndex = 85;
        this.picHelp.TabStop = false;
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(378, 193);
        base.Controls.Add(this.picHelp);
        base.Controls.Add(this.lblHelp);
        base.Controls.Add(this.lst);
        base.Controls.Add(this.lblTitle);
        base.Controls.Add(this.lblNote);
        base.Margin = new System.Windows.Forms.Padding(2);
        base.Name = "MyBigButtonDialog";
        this.Text = "MyBigButtonDialog";
        this.lst.EndInit();
        ((System.ComponentModel.ISupportInitialize)this.picHelp).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    #endregion

    private sealed class HelpLinkHandler
    {
        public string HelpTopic;

        internal void OnHelpClicked(object sender, System.EventArgs e)
        {
            AppHelpers.OpenFileInBackground(this.HelpTopic);
        }
    }
}
