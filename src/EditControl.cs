/*
 * A WinForms user control that lets the user pick one edit operation from a gallery list and shows
 * that operation's option panel beside it. The constructor builds the layout: it adds two item
 * grids in code, stacks eleven option panels at one shared spot next to the list, and fills the
 * list with localized operation names. Each gallery item's Tag holds the EditType matching its
 * position. Handlers are wired last, after the first item is selected. Localized captions are
 * cached lazily in static fields, and ResetCaches clears them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

public partial class EditControl : UserControl
{
    /// <summary>
    /// Caches localized caption text; stays null until GetCaptionText first runs and after
    /// ResetCaches.
    /// </summary>
    private static string CaptionText;
    /// <summary>
    /// Caches localized operation names; their order sets both the EditType values and the
    /// editPanels slots.
    /// </summary>
    private static string[] EditTypeNames;
    /// <summary>
    /// Indexed by the same position as EditTypeNames, so item i in lstItems belongs to
    /// editPanels[i].
    /// </summary>
    private NUIPanel[] editPanels;
    /// <summary>
    /// Holds every Label found by a tab-order walk at the end of the constructor, so labels added
    /// later are not included.
    /// </summary>
    private List<Label> labels;
    private FormMain mainForm;
    private bool isUpdating;
    private static string ShiftCaption;
    private static string TimestepCaption;
    private static string SumCaption;
    private static string UnitsCaption;
    /// <summary>
    /// Unlike most controls, this one and cmbBaseLocation are created in the constructor rather
    /// than by InitializeComponent.
    /// </summary>
    private ItemGridControl cmbItem;
    private ItemGridControl cmbBaseLocation;
    private bool conversionPending;
    private IContainer components;
    private Label lblTitle;
    private Label lblDuration;
    private NUIPanel pnlTimestep;
    private NUIPanel pnlAdd;
    private Label label4;
    private Label label3;
    private Label label2;
    private CaptionTextBox txtShift;
    private CaptionTextBox txtTimestep;
    private NRadioButton optTimestep4;
    private NRadioButton optTimestep3;
    private NRadioButton optTimestep2;
    private NRadioButton optTimestep1;
    private NRadioButton optTimestep0;
    private NUIPanel pnlMultiply;
    private NUIPanel pnlDivide;
    private NUIPanel pnlSubtract;
    private NUIPanel pnlMaxMin;
    private NUIPanel pnlConvert;
    private NUIPanel pnlCrop;
    private NUIPanel pnlSplit;
    private CaptionTextBox txtAdd;
    private NRadioButton optAdd0;
    private NCheckBox chkExtend;
    private NRadioButton optAdd1;
    private Label lblAdd;
    private CaptionTextBox txtSubtract;
    private NRadioButton optSubtract0;
    private NCheckBox chkNegativeValues;
    private NRadioButton optSubtract1;
    private Label label16;
    private CaptionTextBox txtMultiply;
    private Label lblMultiply;
    private CaptionTextBox txtDivide;
    private Label lblDivide;
    private CaptionTextBox txtMin;
    private CaptionTextBox txtMax;
    private NRadioButton optMin;
    private NRadioButton optMax;
    private CaptionTextBox txtNewSplitID;
    private CaptionTextBox txtSplit;
    private Label label21;
    private Label lblSplit;
    private NRadioButton optCropInterpolate;
    private NRadioButton optCropExisting;
    private Label label18;
    private NRadioButton optRainfallDepth;
    private NRadioButton optRainfallPreceeding;
    private NRadioButton optUSUnits;
    private NRadioButton optMetric;
    private NRadioButton optRainfallIntensities;
    private NRadioButton optRainfallFollowing;
    private NDecorator header;
    private NButton btnEdit;
    private NUIPanel pnlMain;
    private MaskedTextBox txtShiftDate;
    private PictureBox picTitle;
    private ItemGridControl cmbAdd;
    private Label lblSum;
    private ItemGridControl cmbSubtract;
    internal NGalleryPanel lstItems;
    private NUIPanel pnlDuplicate;
    private Label lblDuplicate;
    private Label lblUnits;
    private NRadioButton optMakeStep;
    private Label label6;
    private SkinnedUpDown numConsolidate;
    private NRadioButton optConsolidate;
    private NCheckBox chkSetZero;
    private ItemGridControl cmbSum;
    private Label label5;
    private CaptionTextBox txtSumID;
    private Label label7;
    private NCheckBox chkExtendSum;
    private NRadioButton optAddSum;
    private ItemGridControl cmbMultiply;
    private NRadioButton optMultiply1;
    private NCheckBox chkExtendMultiply;
    private NRadioButton optMultiply0;
    private ItemGridControl cmbDivide;
    private NRadioButton optDivide1;
    private NCheckBox chkExtendDivide;
    private NRadioButton optDivide0;
    private NUIPanel pnlStitch;
    private NRadioButton optUseAverage;
    private Label lblOverlap;
    private Panel pnlGaps;
    private Label lblGaps;
    private NCheckBox chkGaps2Zeros;
    private NRadioButton optUseFollowing;
    private NRadioButton optUsePreceding;
    private Label lblStitch;
    private CaptionTextBox txtStitchName;
    private Label lblStitchName;
    private Panel pnlSplitByValue;
    private NRadioButton optSplitByEvents;
    private NRadioButton optSplitByValue;
    private Panel pnlSplitByEvents;
    private NRadioButton optInterpolate;
    private NRadioButton optCrop;
    private NCheckBox chkSelectedEventsOnly;


    public EditControl()
    {
        // Must run first, because the designer-created fields used below (header, pnlTimestep,
        // lstItems, the panels) only exist after this call.
        this.InitializeComponent();
        this.cmbItem = new ItemGridControl();
        // The location is given in fixed pixels, while the size goes through
        // AppHelpers.ScaleDimensions.
        this.cmbItem.Location = new Point(0xa2, 12);
        this.cmbItem.Size = AppHelpers.ScaleDimensions(0x120, 0x15);
        this.header.Controls.Add(this.cmbItem);
        this.cmbBaseLocation = new ItemGridControl();
        this.cmbBaseLocation.Location = new Point(0xd4, 0x18);
        this.cmbBaseLocation.Name = "cmbBaseLocation";
        this.cmbBaseLocation.Size = AppHelpers.ScaleDimensions(220, 0x15);
        this.cmbBaseLocation.TabIndex = 0x2a;
        this.pnlTimestep.Controls.Add(this.cmbBaseLocation);
        this.Resize += new EventHandler(this.EditControl_Resize);
        NUIManager.ApplyPalette(this);
        base.BackColor = NUIManager.Palette.Control;
        // The main form may be null here; the item height setup further down is skipped in that
        // case.
        this.mainForm = AppContext.MainForm;
        int num = 0;
        // Places pnlMain 6 pixels to the right of the list's right edge, aligned with its top.
        Point point = new Point((this.lstItems.Location.X + this.lstItems.Width) + 6, this.lstItems.Location.Y);
        this.pnlMain.Location = point;
        this.pnlMain.BackColor = Color.White;
        this.pnlMain.FillInfo.Draw = false;
        // Sent to the back so the option panels positioned over it are drawn in front.
        this.pnlMain.SendToBack();
        // The array length comes from the names array, and the lines below fill slots 0 to 10. The
        // names list and these assignments must keep the same count and order, or the loop below
        // meets an empty slot.
        this.editPanels = new NUIPanel[GetEditTypeNames().Length];
        this.editPanels[0] = this.pnlDuplicate;
        this.editPanels[1] = this.pnlTimestep;
        this.editPanels[2] = this.pnlAdd;
        this.editPanels[3] = this.pnlSubtract;
        this.editPanels[4] = this.pnlMultiply;
        this.editPanels[5] = this.pnlDivide;
        this.editPanels[6] = this.pnlMaxMin;
        this.editPanels[7] = this.pnlSplit;
        this.editPanels[8] = this.pnlStitch;
        this.editPanels[9] = this.pnlCrop;
        this.editPanels[10] = this.pnlConvert;
        // All option panels share one origin, 7 pixels right of pnlMain's left edge and 8 below
        // lblDuration. For example, a list at X=10 with width 150 puts pnlMain at X=166 and the
        // panels at X=173.
        point = new Point((point.X + 3) + 4, this.lblDuration.Bounds.Bottom + 8);
        num = 0;
        while (num < this.editPanels.Length)
        {
            this.editPanels[num].Location = point;
            this.editPanels[num].BackColor = Color.White;
            this.editPanels[num].FillInfo.Draw = false;
            this.editPanels[num].Border.Style = BorderStyle3D.Etched;
            // Check and radio buttons are resized before their backgrounds are made transparent
            // below.
            AppHelpers.ResizeCheckAndRadioButtons(this.editPanels[num]);
            foreach (Control control in this.editPanels[num].Controls)
            {
                // Only radio buttons, labels and check boxes become transparent, so their text
                // sits on the white panel; text boxes and other inputs keep their own backgrounds.
                if (((control is NRadioButton) || (control is Label)) || (control is NCheckBox))
                {
                    control.BackColor = Color.Transparent;
                }
            }
            num++;
        }
        this.header.FillInfo.Draw = true;
        this.header.FillInfo.Gradient2 = Color.White;
        this.header.FillInfo.GradientAngle = 90f;
        this.header.FillInfo.GradientStyle = GradientStyle.Horizontal;
        this.header.StrokeInfo.Draw = true;
        this.header.StrokeInfo.Color = Color.White;
        this.lblTitle.Text = string.Empty;
        this.lblTitle.BackColor = Color.Transparent;
        this.lblDuration.Text = string.Empty;
        this.lblDuration.BackColor = Color.Transparent;
        this.picTitle.BackColor = Color.Transparent;
        this.picTitle.BackgroundImageLayout = ImageLayout.Center;
        if (this.mainForm != null)
        {
            // Item width follows the list width, and item height comes from the main form.
            this.lstItems.ItemSize = new NSize((double) this.lstItems.Width, (double) this.mainForm.int_16);
        }
        num = 0;
        // Each item's Tag is the EditType cast from its index, which ties the list position to the
        // matching editPanels slot.
        while (num < GetEditTypeNames().Length)
        {
            NGalleryItem item = new NGalleryItem();
            item.Label.Text = GetEditTypeNames()[num];
            item.Label.Tag = (EditType) num;
            this.lstItems.Items.Add(item);
            num++;
        }
        this.lstItems.VScrollVisibility = ScrollVisibility.Never;
        this.lstItems.ShadowInfo.Draw = false;
        this.lstItems.FillInfo.FillStyle = FillStyle.Color1;
        this.lstItems.FillInfo.Draw = true;
        // The first item is selected before the single-selection mode is set and before the
        // handler is subscribed. Because no event fires for this selection, the handler is called
        // directly below with a null sender to show the first panel.
        this.lstItems.Items[0].Selected = true;
        this.lstItems.SelectionMode = GalleryPanelSelectionMode.ExactlyOneItemSelected;
        this.lstItems.ItemLayout = GalleryPanelLayout.List;
        this.lstItems.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(this.lstItems_ItemSelectionChanged);
        NGalleryItemSelectionChangedEventArgs e = new NGalleryItemSelectionChangedEventArgs(this.lstItems.Items[0], GalleryItemSelectionChange.SelectionChanged);
        this.lstItems_ItemSelectionChanged(null, e);
        this.labels = new List<Label>();
        // GetNextControl with forward=true walks every descendant in tab order, so nested labels
        // inside panels are collected too.
        for (Control control2 = this.GetNextControl(this, true); control2 != null; control2 = this.GetNextControl(control2, true))
        {
            if (control2 is Label)
            {
                this.labels.Add((Label) control2);
            }
        }
        this.btnEdit.Click += new EventHandler(this.btnEdit_Click);
        this.txtTimestep.Enter += new EventHandler(this.txtTimestep_Enter);
        this.txtShift.Enter += new EventHandler(this.txtShift_Enter);
        this.txtShiftDate.Enter += new EventHandler(this.txtShiftDate_Enter);
        this.optTimestep0.Click += new EventHandler(this.optTimestep0_Click);
        this.optTimestep2.Click += new EventHandler(this.optTimestep2_Click);
        this.optTimestep3.Click += new EventHandler(this.optTimestep3_Click);
        this.optAdd0.Click += new EventHandler(this.optAdd0_Click);
        this.txtAdd.Enter += new EventHandler(this.txtAdd_Enter);
        this.optAdd1.Click += new EventHandler(this.optAdd1_Click);
        this.optAddSum.Click += new EventHandler(this.optAddSum_Click);
        this.txtSubtract.Enter += new EventHandler(this.txtSubtract_Enter);
        this.optSubtract0.Click += new EventHandler(this.optSubtract0_Click);
        this.optMax.Click += new EventHandler(this.optMax_Click);
        this.optMin.Click += new EventHandler(this.optMin_Click);
        this.txtMax.Enter += new EventHandler(this.txtMax_Enter);
        this.txtMin.Enter += new EventHandler(this.txtMin_Enter);
        // Only these eight text boxes get the numeric key filter. The shift date, sum ID, split
        // and stitch name boxes accept any key.
        this.txtTimestep.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtShift.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtAdd.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtSubtract.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtMin.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtMax.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtDivide.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        this.txtMultiply.KeyPress += new KeyPressEventHandler(AppHelpers.HandleNumericKeyPress);
        // ItemGridControl takes its change handlers through a method call rather than an event.
        // Changing the item refreshes the other combos through PopulateCombos.
        this.cmbItem.SelectedIndexChanged(new EventHandler(this.PopulateCombos));
        this.cmbBaseLocation.SelectedIndexChanged(new EventHandler(this.SelectTimestepOption));
        this.cmbAdd.SelectedIndexChanged(new EventHandler(this.OnAddComboChanged));
        this.cmbSubtract.SelectedIndexChanged(new EventHandler(this.OnSubtractComboChanged));
        this.optConsolidate.CheckedChanged += new EventHandler(this.optConsolidate_CheckedChanged);
        this.cmbSum.SelectedIndexChanged(new EventHandler(this.OnSumComboChanged));
        this.txtSumID.Enter += new EventHandler(this.txtSumID_Enter);
        this.lblUnits.Text = null;
        this.numConsolidate.Enter += new EventHandler(this.numConsolidate_Enter);
        // Caps the consolidate count at 1000.
        this.numConsolidate.Maximum = 1000M;
        // Both split options share one handler, which reads the Checked state of both radio
        // buttons and ignores its arguments.
        this.optSplitByValue.CheckedChanged += new EventHandler(this.optSplitByEvents_CheckedChanged);
        this.optSplitByEvents.CheckedChanged += new EventHandler(this.optSplitByEvents_CheckedChanged);
        // Called once with null arguments to set the starting enabled state of the two split
        // sub-panels.
        this.optSplitByEvents_CheckedChanged(null, null);
        // Localized text is applied after all controls exist and the list is filled.
        this.ApplyLocalizedText();
        HelpButton.AttachTo(this.header, 0x13);
    }

    /// <summary>
    /// Enables each split sub-panel only while its radio button is checked, then refreshes the
    /// option panel through UpdateEditPanel.
    /// </summary>
    private void optSplitByEvents_CheckedChanged(object sender, EventArgs e)
    {
        this.pnlSplitByEvents.Enabled = this.optSplitByEvents.Checked;
        this.pnlSplitByValue.Enabled = this.optSplitByValue.Checked;
        this.UpdateEditPanel();
    }

    /// <summary>
    /// Starts every caption cache empty, the same state ResetCaches produces.
    /// </summary>
    static EditControl()
    {
        ResetCaches();
    }

    /// <summary>
    /// After this runs, each getter reads its string from Localizer2 again on its next call. Text
    /// already copied into controls, such as the gallery item labels built in the constructor,
    /// keeps its old value.
    /// </summary>
    public static void ResetCaches()
    {
        CaptionText = null;
        EditTypeNames = null;
        ShiftCaption = null;
        TimestepCaption = null;
        SumCaption = null;
        UnitsCaption = null;
    }

    /// <summary>
    /// Looks up the string only on the first call, or the first call after ResetCaches; later calls
    /// return the cached value.
    /// </summary>
    private static string GetCaptionText()
    {
        if (CaptionText == null)
        {
            CaptionText = Localizer2.GetLocalizedString("4607");
        }
        return CaptionText;
    }

    private static string[] GetEditTypeNames()
    {
        if (EditTypeNames == null)
        {
            // The eleven entries are built in one step, so their order defines the EditType index
            // for each operation. Reordering them would also require reordering the editPanels
            // assignments in the constructor.
            EditTypeNames = new string[] { Localizer2.GetLocalizedString("4608"), Localizer2.GetLocalizedString("4609"), Localizer2.GetLocalizedString("37"), Localizer2.GetLocalizedString("1063"), Localizer2.GetLocalizedString("1064"), Localizer2.GetLocalizedString("1065"), Localizer2.GetLocalizedString("4610"), Localizer2.GetLocalizedString("2877"), Localizer2.GetLocalizedString("10729"), Localizer2.GetLocalizedString("4611"), Localizer2.GetLocalizedString("498") };
        }
        return EditTypeNames;
    }

    /// <summary>
    /// Uses the same lazy pattern as GetCaptionText: a null field triggers one Localizer2 lookup,
    /// and the result is kept until ResetCaches.
    /// </summary>
    private static string GetShiftCaption()
    {
        if (ShiftCaption == null)
        {
            ShiftCaption = Localizer2.GetLocalizedString("4645");
        }
        return ShiftCaption;
    }

    /// <summary>
    /// Cached the same way; the string stays fixed until ResetCaches clears TimestepCaption.
    /// </summary>
    private static string GetTimestepCaption()
    {
        if (TimestepCaption == null)
        {
            TimestepCaption = Localizer2.GetLocalizedString("4646");
        }
        return TimestepCaption;
    }

    /// <summary>
    /// Cached the same way; the string stays fixed until ResetCaches clears SumCaption.
    /// </summary>
    private static string GetSumCaption()
    {
        if (SumCaption == null)
        {
            SumCaption = Localizer2.GetLocalizedString("4647");
        }
        return SumCaption;
    }

    /// <summary>
    /// Cached the same way; the string stays fixed until ResetCaches clears UnitsCaption.
    /// </summary>
    private static string GetUnitsCaption()
    {
        if (UnitsCaption == null)
        {
            UnitsCaption = Localizer2.GetLocalizedString("4648");
        }
        return UnitsCaption;
    }
}
