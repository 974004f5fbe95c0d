/*
 * Shows a given list of styles in a multi-select gallery dialog and returns the ones the user
 * picks. The constructor lays out the gallery first and then places a select-all check box and OK
 * and Cancel buttons below it, because their positions are computed from the gallery's bounds. OK
 * copies the StyleInfo tagged on each selected item into SelectedItems and closes with
 * DialogResult.OK. Cancel closes with DialogResult.Cancel and leaves SelectedItems null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;


public class FormImportCustomStyle : FormStyleSelector
{
    private const int MinimumRows = 2;

    private const int ItemsPerRow = 4;

    private List<StyleInfo> styles;

    private StyleInfo[] selectedItems;

    private System.ComponentModel.IContainer container;

    /// <summary>
    /// Stays null until OK accepts at least one style.
    /// </summary>
    internal StyleInfo[] SelectedItems
    {
        get
        {
            return this.selectedItems;
        }
        private set
        {
            this.selectedItems = value;
        }
    }

    public FormImportCustomStyle(List<StyleInfo> styles)
        : base(null, null, null, 2, 4)
    {
        this.styles = styles;
        this.InitializeComponent();
        this.LayoutGallery();
        this.Text = Localizer2.GetLocalizedString("10939");
        this.CreateButtons();
        this.acceptOnClick = false;
    }

    /// <summary>
    /// Returns the styles passed to the constructor as a new array.
    /// </summary>
    public override StyleInfo[] GetAllStyles()
    {
        return this.styles.ToArray();
    }

    /// <summary>
    /// Controls are chained. The check box sits under the gallery, OK is right-aligned to the
    /// gallery below the check box, and Cancel sits to its right. The client size is then fitted to
    /// Cancel plus the form margin. Toggling the check box selects or clears every gallery item.
    /// </summary>
    private void CreateButtons()
    {
        NCheckBox ncheckBox = new NCheckBox();
        ncheckBox.Text = Localizer2.GetLocalizedString("13");
        ncheckBox.AutoSize = false;
        base.Controls.Add(ncheckBox);
        ncheckBox.Location = new Point(18, this.lstIcons.Bottom + LayoutHelpers.ControlGap);
        ncheckBox.CheckedChanged += delegate (object sender, EventArgs e)
        {
            this.SetAllSelected(ncheckBox.Checked);
        };
        NButton nbutton = new HighlightableButton();
        nbutton.Text = Localizer2.GetLocalizedString("442");
        nbutton.Click += delegate (object sender, EventArgs e)
        {
            this.AcceptSelection();
        };
        base.Controls.Add(nbutton);
        nbutton.Location = new Point(this.lstIcons.Right - nbutton.Width, ncheckBox.Bottom + LayoutHelpers.FormMargin);
        NButton nbutton2 = new HighlightableButton();
        nbutton2.Text = Localizer2.GetLocalizedString("32");
        nbutton2.Click += delegate (object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        };
        base.Controls.Add(nbutton2);
        nbutton2.Location = new Point(nbutton.Right + LayoutHelpers.ControlGap, nbutton.Top);
        this.ClientSize = new Size(nbutton2.Right + LayoutHelpers.FormMargin, nbutton2.Bottom + LayoutHelpers.FormMargin);
        this.BackColor = NUIManager.Palette.Control;
        this.FormBorderStyle = FormBorderStyle.Fixed3D;
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    /// <summary>
    /// Only gallery items that are selected and whose label Tag is a StyleInfo count. If none
    /// qualify, a message is shown and the dialog stays open without a DialogResult.
    /// </summary>
    private void AcceptSelection()
    {
        List<StyleInfo> list = new List<StyleInfo>();
        foreach (object obj in ((IEnumerable)this.lstIcons.Items))
        {
            NGalleryItem ngalleryItem = obj as NGalleryItem;
            if (ngalleryItem != null && ngalleryItem.Selected)
            {
                StyleInfo style = ngalleryItem.Label.Tag as StyleInfo;
                if (style != null)
                {
                    list.Add(style);
                }
            }
        }
        if (list.Count == 0)
        {
            System.Windows.Forms.MessageBox.Show(Localizer2.GetLocalizedString("10762"));
            return;
        }
        this.SelectedItems = list.ToArray();
        this.DialogResult = DialogResult.OK;
        base.Close();
    }

    /// <summary>
    /// Select-all covers the index range from 0 to the last item.
    /// </summary>
    private void SetAllSelected(bool selectAll)
    {
        if (selectAll)
        {
            this.lstIcons.SelectRange(0, this.lstIcons.Items.Count - 1);
            return;
        }
        this.lstIcons.DeselectAll();
    }

    private void LayoutGallery()
    {
        System.Windows.Forms.Label label = new System.Windows.Forms.Label();
        label.Text = Localizer2.GetLocalizedString("8288") + AppConstants.ColonSeparator();
        label.AutoSize = true;
        label.Location = new Point(18, 18);
        base.Controls.Add(label);
        this.lstIcons.Location = new Point(18, label.Bottom + LayoutHelpers.ControlGap);
        this.lstIcons.FillInfo.FillStyle = FillStyle.Gradient;
        this.lstIcons.StrokeInfo.Draw = true;
        // The row count is the style count divided by four plus one, clamped to 2..5, and each row
        // is the item height plus 2 pixels. Example: 10 styles give 10/4+1 = 3 rows, 30 give 8
        // clamped to 5 with the always-visible scroll bar reaching the rest, and 0 give 1 raised
        // to 2.
        int num = this.styles.Count / 4 + 1;
        num = System.Math.Max(2, num);
        num = System.Math.Min(5, num);
        this.lstIcons.Height = (this.lstIcons.ItemSize.Height + 2) * num;
        this.lstIcons.SelectionMode = GalleryPanelSelectionMode.MultiExtended;
        this.lstIcons.Width += 18;
        this.lstIcons.VScrollVisibility = Nevron.UI.ScrollVisibility.Visible;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.container != null)
        {
            this.container.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The Text and ClientSize set here are overwritten later by the constructor and by
    /// CreateButtons.
    /// </summary>
    private void InitializeComponent()
    {
        this.container = new System.ComponentModel.Container();
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(800, 450);
        this.Text = "FormImportCustomStyle";
    }
}
