/*
 * Builds a confirmation dialog with a bold heading, a three-row table of the packager's project
 * name, author and file write time, the packager's reason text, and a gallery with two large
 * clickable choices. The QualityKind picks the action word used in the window caption and in both
 * choice descriptions. Clicking the first gallery item sets accepted before closing. FormClosing
 * then turns that flag into DialogResult OK, and every other way of closing yields Cancel.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class FormCheckLock : Form
{
    /// <summary>
    /// Starts false and is set to true only by a click on gallery item 0, so closing with the
    /// title-bar button leaves the result Cancel.
    /// </summary>
    private bool accepted;
    private NGalleryPanel galleryPanel;
    private IContainer components;

    internal FormCheckLock(ProjectPackager packager, QualityKind qualityKind)
    {
        this.accepted = false;
        // Owner is set before InitializeComponent and before layout, so the dialog is owned by the
        // main form from the start.
        this.Owner = AppContext.MainForm;
        this.InitializeComponent();
        // The setup delegate is created on first use and stored in DelegateCache, so later dialogs
        // reuse the same Action instance.
        AppHelpers.ConfigureDialog(this, null, null, DelegateCache.FormSetupAction ?? (DelegateCache.FormSetupAction = new Action<Form>(FormMain.SetupDialog)));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.ShowIcon = false;
        NRichTextLabel titleLabel = new NRichTextLabel();
        this.Controls.Add((Control)titleLabel);
        titleLabel.Location = new System.Drawing.Point(25, 25);
        // Starting at X 25 with width Width minus 40 leaves a 15 px margin on the right.
        titleLabel.Size = new System.Drawing.Size(this.Width - 40, 28);
        ((NRenderInfo)titleLabel.StrokeInfo).Draw = false;
        ((NRenderInfo)titleLabel.FillInfo).Draw = false;
        ((NRenderInfo)titleLabel.ShadowInfo).Draw = false;
        string textColorHex = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
        string titleFormat = "<font size='11' color='{0}'><b>{1}</b></font>";
        titleLabel.Text = string.Format(titleFormat, (object)textColorHex, (object)Localizer2.GetLocalizedString("8521"));
        NTreeList infoList = ProjectInfo.CreateTreeList();
        this.Controls.Add((Control)infoList);
        // The table is 18 px narrower than the heading, and the lines below align to its Location
        // and Bounds.
        infoList.Size = new System.Drawing.Size(titleLabel.Width - 18, 88);
        infoList.Location = new System.Drawing.Point(titleLabel.Location.X, titleLabel.Location.Y + titleLabel.Height + 18);
        ProjectInfo.AddRow(infoList, Localizer2.GetLocalizedString("5630"), packager.ProjectName, 0);
        ProjectInfo.AddRow(infoList, Localizer2.GetLocalizedString("8522"), packager.author, 0);
        ProjectInfo.AddRow(infoList, Localizer2.GetLocalizedString("8523"), packager.FileWriteTime.ToString(), 0);
        // The height fits the rows exactly: with three rows it is three times the scaled 22 px row
        // height, so the table shows no empty space.
        infoList.Height = infoList.Nodes.Count * AppHelpers.ScaleVertical(22);
        // The value column takes whatever width the label column leaves, minus 2 px, so both
        // columns span the list.
        infoList.Columns[1].Width = infoList.Width - infoList.Columns[0].Width - 2;
        System.Windows.Forms.Label hintLabel = new System.Windows.Forms.Label();
        this.Controls.Add((Control)hintLabel);
        hintLabel.Text = Localizer2.GetLocalizedString("8524");
        hintLabel.ForeColor = System.Drawing.Color.Gray;
        hintLabel.Location = new System.Drawing.Point(infoList.Location.X + 3, infoList.Bounds.Bottom);
        NRichTextLabel reasonLabel = new NRichTextLabel();
        this.Controls.Add((Control)reasonLabel);
        // The reason text starts 6 px past the label column, so it lines up with the values above.
        // The hint label sits at the same Y in the label column.
        reasonLabel.Location = new System.Drawing.Point(infoList.Location.X + infoList.Columns[0].Width + 6, infoList.Bounds.Bottom);
        reasonLabel.Size = new System.Drawing.Size(infoList.Bounds.Right - reasonLabel.Location.X, 58);
        ((NRenderInfo)reasonLabel.StrokeInfo).Draw = false;
        ((NRenderInfo)reasonLabel.FillInfo).Draw = false;
        ((NRenderInfo)reasonLabel.ShadowInfo).Draw = false;
        ((NImageAndTextItem)reasonLabel.Item).TextAlign = System.Drawing.ContentAlignment.TopLeft;
        ((NImageAndTextItem)reasonLabel.Item).ContentAlign = System.Drawing.ContentAlignment.TopLeft;
        // Bringing the reason label to the front keeps its text above the hint label wherever the
        // two overlap.
        reasonLabel.BringToFront();
        string reason = packager.reasonText;
        // Only CRLF pairs become <br/> line breaks in the rich-text label. A null reason passes
        // through unchanged.
        if (reason != null)
            reason = reason.Replace("\r\n", "<br/>");
        reasonLabel.Text = reason;
        string actionName = string.Empty;
        // QualityKind values not listed here leave actionName empty, so the caption and
        // descriptions are formatted with an empty word.
        switch (qualityKind)
        {
            case QualityKind.Option0:
                actionName = Localizer2.GetLocalizedString("111");
                break;
            case QualityKind.Option1:
                actionName = Localizer2.GetLocalizedString("649");
                break;
            case QualityKind.Option2:
                actionName = Localizer2.GetLocalizedString("35");
                break;
            case QualityKind.Option4:
                actionName = Localizer2.GetLocalizedString("6335");
                break;
        }
        // titleFormat is reused to hold the finished caption, which also becomes the heading of
        // the first gallery item below.
        this.Text = titleFormat = string.Format(Localizer2.GetLocalizedString("8525"), (object)actionName);
        // Lower-casing happens after the caption is set, so the caption keeps the original casing
        // while both descriptions get the lower-case word.
        actionName = actionName.ToLower();
        string description = string.Format(Localizer2.GetLocalizedString("8526"), (object)actionName);
        this.galleryPanel = new NGalleryPanel();
        this.Controls.Add((Control)this.galleryPanel);
        this.galleryPanel.SelectionMode = GalleryPanelSelectionMode.None;
        ((NRenderInfo)this.galleryPanel.ShadowInfo).Draw = false;
        ((NRenderInfo)this.galleryPanel.FillInfo).Draw = false;
        ((NRenderInfo)this.galleryPanel.StrokeInfo).Draw = false;
        this.galleryPanel.Location = new System.Drawing.Point(infoList.Location.X, reasonLabel.Bounds.Bottom + 2);
        // The gallery fills the space from just below the reason label down to 18 px above the
        // bottom of the client area.
        this.galleryPanel.Size = new System.Drawing.Size(infoList.Width, this.ClientSize.Height - 18 - this.galleryPanel.Location.Y);
        NGalleryItem proceedItem = this.CreateGalleryItem();
        // Markup for the item: the heading in size 10, a transparent 3 px-high shape as a spacer
        // line, then the description in the palette's text colour.
        proceedItem.Label.Text = "<font size='10'>" + titleFormat + string.Format("</font><br/><shape shape='0' size='2000,3' color='transparent'></shape><font color='{0}'>{1}</font>", (object)textColorHex, (object)description);
        this.galleryPanel.Items.Add(proceedItem);
        description = string.Format(Localizer2.GetLocalizedString("8527"), (object)actionName);
        NGalleryItem cancelItem = this.CreateGalleryItem();
        cancelItem.Label.Text = "<font size='10'>" + Localizer2.GetLocalizedString("32") + string.Format("</font><br/><shape shape='0' size='2000,3' color='transparent'></shape><font color='{0}'>{1}</font>", (object)textColorHex, (object)description);
        cancelItem.Selected = true;
        // Besides the Selected property, the item's private m_State field is written as
        // ItemState.Selected through AppHelpers.
        AppHelpers.SetPrivateFieldValue(cancelItem, "m_State", typeof(NGalleryItem), (object)ItemState.Selected);
        this.galleryPanel.Items.Add(cancelItem);
        // Each item is half the gallery height minus 2 px, so the two items stack vertically. For
        // example, a 120 px gallery gives two items 58 px tall.
        this.galleryPanel.ItemSize = new NSize(this.galleryPanel.Width - 2, this.galleryPanel.Height / 2 - 2);
        this.galleryPanel.ItemClick += new NGalleryItemEventHandler(this.galleryPanel_ItemClick);
        // The palette is applied after all child controls are added, so each of them picks it up.
        // The form's BackColor is then set explicitly.
        NUIManager.ApplyPalette((Control)this);
        this.BackColor = NUIManager.Palette.Control;
        this.FormClosing += new FormClosingEventHandler(this.FormCheckLock_FormClosing);
    }

    /// <summary>
    /// DialogResult is decided here rather than in the click handler, so every close path ends with
    /// OK or Cancel based on accepted.
    /// </summary>
    private void FormCheckLock_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (this.accepted)
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        else
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
    }

    private void galleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
    {
        // Index 0 is the proceed item because it was added first. The cancel item, or any other
        // index, gives Cancel.
        if (e.Item.Index == 0)
            this.accepted = true;
        else
            this.accepted = false;
        this.Close();
    }

    private NGalleryItem CreateGalleryItem()
    {
        NGalleryItem item = new NGalleryItem();
        NLabelElement labelElement = item.Label;
        labelElement.ContentAlign = System.Drawing.ContentAlignment.MiddleCenter;
        labelElement.TreatAsOneEntity = false;
        labelElement.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        labelElement.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        labelElement.Animatable = false;
        return item;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
            this.components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(482, 319);
        this.Name = "FormCheckLock";
        this.Text = "FormCheckLock";
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Holds the lazily created setup delegate shared across all instances of the dialog.
    /// </summary>
    private static class DelegateCache
    {
        public static Action<Form> FormSetupAction;
    }
}
