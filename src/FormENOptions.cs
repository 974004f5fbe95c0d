/*
 * Dialog that edits a project's options in five groups: a list on the left picks a group, and a
 * property grid on the right edits that group's values. Each time the dialog is shown it builds
 * the OptionGroup objects, loads each one from the active project's options, and reselects the
 * group used last time. The grid reads and writes values through the GetValue and SetValue events
 * of one shared custom property object, and both handlers find the current group in the grid's
 * Tag. Edits stay in the groups until OK copies every group back into the project's options;
 * Cancel closes without saving.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class FormENOptions : HelpAwareForm
{
    /// <summary>
    /// Static, so the chosen group carries over to the next dialog instance; it is written in
    /// FormClosing and applied in PopulateList.
    /// </summary>
    private static int lastSelectedIndex;
    /// <summary>
    /// One property container serves every group; ShowGroup clears and refills it each time the
    /// selection changes.
    /// </summary>
    private PCSWMM.CustomProperty customProperty;
    private FormMain formMain;
    private OptionGroup[] optionGroups;
    /// <summary>
    /// Set only after an edit passes validation; OK writes anything back to the project only when
    /// this is true.
    /// </summary>
    private bool isModified;
    private IContainer components;
    private Label lblProperty;
    private ThemedListBox lstOptions;
    private Label lblList;
    private ExtendedPropertyGrid propGrid;
    private NButton btnCancel;
    private NButton btnOK;

    public FormENOptions()
    {
        this.HelpTopic = 0xd5;
        this.InitializeComponent();
        this.setText();
        // InitializeForm must run before attachEventHandlers, because that method subscribes to
        // events on customProperty, which is created here.
        this.InitializeForm();
        this.attachEventHandlers();
    }

    protected override void setText()
    {
        this.btnOK.Text = Localizer2.GetLocalizedString("4");
        this.btnCancel.Text = Localizer2.GetLocalizedString("3");
        this.lblList.Text = Localizer2.GetLocalizedString("3863") + AppConstants.ColonSeparator();
        this.lblProperty.Text = Localizer2.GetLocalizedString("215") + AppConstants.ColonSeparator();
        base.Text = Localizer2.GetLocalizedString("4180");
        AppHelpers.SetButtonTooltip(this.btnOK, Localizer2.GetLocalizedString("3717"));
        AppHelpers.SetButtonTooltip(this.btnCancel, Localizer2.GetLocalizedString("3718"));
    }

    private void InitializeForm()
    {
        this.isModified = false;
        // The main form becomes the owner while the dialog is open; FormClosing clears it again.
        base.Owner = this.formMain = AppContext.MainForm;
        AppHelpers.ConfigureDialog(this, null, this.btnCancel, new Action<System.Windows.Forms.Form>(FormMain.ApplyButtonTheme));
        this.customProperty = new PCSWMM.CustomProperty();
        // Overrides the designer's MultiExtended setting, so the user can select only one group at
        // a time.
        this.lstOptions.SelectionMode = SelectionMode.One;
        this.lstOptions.ItemHeight = LayoutHelpers.RowHeight;
    }

    protected override void attachEventHandlers()
    {
        this.lstOptions.MouseUp += new MouseEventHandler(this.lstOptions_MouseUp);
        this.lstOptions.KeyUp += new KeyEventHandler(this.lstOptions_KeyUp);
        this.btnOK.Click += new EventHandler(this.btnOK_Click);
        this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
        this.customProperty.GetValue += new LegendItemChangedHandler(this.OnGetValue);
        this.customProperty.SetValue += new LegendItemChangedHandler(this.OnSetValue);
        base.Load += new EventHandler(this.FormENOptions_Load);
        base.Shown += new EventHandler(this.FormENOptions_Shown);
        base.FormClosing += new FormClosingEventHandler(this.FormENOptions_FormClosing);
    }

    private void FormENOptions_Shown(object sender, EventArgs e)
    {
        try
        {
            this.Refresh();
            if (AppHelpers.IsDefaultColorScheme())
            {
                this.propGrid.LineColor = Color.LightGray;
            }
            // Groups are built here rather than in the constructor, so each time the dialog is
            // shown they load the project's current options.
            this.CreateOptionGroups();
            this.PopulateList();
            // Reuses the mouse-up handler to fill the grid for the group that PopulateList
            // selected; the handler never reads its event args, so null is fine.
            this.lstOptions_MouseUp(this.lstOptions, null);
            base.ActiveControl = this.lstOptions;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void PopulateList()
    {
        for (int i = 0; i < this.optionGroups.Length; i++)
        {
            // The kind comes from the array position, so the order in CreateOptionGroups must
            // match kinds 0 to 4. OptionGroup uses the kind to map values onto option slots.
            this.optionGroups[i].SetKind(i);
            this.optionGroups[i].LoadFromOptions(this.formMain.GetActiveProject().Options);
            NListBoxItem item = new NListBoxItem(this.optionGroups[i].GetName())
            {
                Tag = this.optionGroups[i]
            };
            this.lstOptions.Items.Add(item);
        }
        // On first use the static is 0, the first group. After a close with nothing selected it is
        // -1, so no group is selected.
        this.lstOptions.SelectedIndex = lastSelectedIndex;
    }

    private void CreateOptionGroups()
    {
        // Order is general, times, energy, report, patterns, which matches OptionGroup's kind
        // constants 0 to 4.
        this.optionGroups = new OptionGroup[] { new OptionGroup(Localizer2.GetLocalizedString("440"), ModelConstants.OptionColumnList()), new OptionGroup(Localizer2.GetLocalizedString("441"), ModelConstants.TimeColumnList()), new OptionGroup(Localizer2.GetLocalizedString("9390"), ModelConstants.EnergyColumnList()), new OptionGroup(Localizer2.GetLocalizedString("9392"), ModelConstants.ReportColumnList()), new OptionGroup(Localizer2.GetLocalizedString("9387"), ModelConstants.PatternColumnList()) };
    }

    private void FormENOptions_Load(object sender, EventArgs e)
    {
        base.BackColor = NUIManager.Palette.Control;
        this.propGrid.BackColor = NUIManager.Palette.Control;
        NUIManager.ApplyPalette(this);
        base.ActiveControl = this.propGrid;
        // IntegralHeight is turned off so the list can take exactly the grid's height instead of
        // rounding to whole rows.
        this.lstOptions.IntegralHeight = false;
        this.lstOptions.Height = this.propGrid.Height;
        // Trims the client area to leave a 12-pixel margin to the right of and below the Cancel
        // button.
        base.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
        AppHelpers.SetDocCommentLines(this.propGrid, 4);
    }

    private void FormENOptions_FormClosing(object sender, FormClosingEventArgs e)
    {
        base.Owner = null;
        // Saved for the next instance of the dialog; -1 if nothing is selected.
        lastSelectedIndex = this.lstOptions.SelectedIndex;
    }

    private void OnSetValue(object sender, PropertyEventArgs e)
    {
        string str = e.GetChangedValue().ToString();
        if (str != null)
        {
            str = str.Trim();
        }
        OptionGroup tag = (OptionGroup)this.propGrid.Tag;
        // The report group's extra row is not stored in the group. Its text goes through
        // formMain.gclass1_0.method_6, and the value shown is read back from string_139, so the
        // grid displays what that object kept.
        if (tag.IsExtraProperty(e.GetPropertyItem().GetRowIndex()))
        {
            if (!this.formMain.gclass1_0.method_6(str))
            {
                return;
            }
            str = this.formMain.gclass1_0.string_139;
        }
        else
        {
            // A rejected value returns before SetCurrentValue and isModified, so the stored value
            // and the grid stay unchanged.
            if (!tag.ValidateValue(e.GetPropertyItem().GetRowIndex(), str))
            {
                return;
            }
            // GetValues returns the group's own array, so this edit is held in memory until OK
            // saves it.
            tag.GetValues()[e.GetPropertyItem().GetRowIndex()] = str;
        }
        e.GetPropertyItem().SetCurrentValue(str);
        this.isModified = true;
    }

    private void OnGetValue(object sender, PropertyEventArgs e)
    {
        OptionGroup tag = (OptionGroup)this.propGrid.Tag;
        // For edit styles 3 and 4, the row's choice list from GetChoices is put into
        // AppContext.string_0 before the value is handed back; rows without a list put null there.
        if ((e.GetPropertyItem().GetEditStyle() == 3) || (e.GetPropertyItem().GetEditStyle() == 4))
        {
            AppContext.string_0 = tag.GetChoices(e.GetPropertyItem().GetRowIndex());
        }
        if (tag.IsExtraProperty(e.GetPropertyItem().GetRowIndex()))
        {
            e.SetChangedValue(this.formMain.gclass1_0.string_139);
        }
        else
        {
            e.SetChangedValue(tag.GetValues()[e.GetPropertyItem().GetRowIndex()]);
        }
    }

    private void lstOptions_MouseUp(object sender, MouseEventArgs e)
    {
        // The grid is enabled only when exactly one group is selected. Zero or several selected
        // rows disable it.
        if ((this.lstOptions.SelectedItems.Count <= 1) && (this.lstOptions.SelectedItems.Count != 0))
        {
            if (this.lstOptions.SelectedItems.Count == 1)
            {
                this.propGrid.Enabled = true;
                if (this.lstOptions.SelectedIndex >= 0)
                {
                    this.ShowGroup((OptionGroup)this.lstOptions.Items[this.lstOptions.SelectedIndex].Tag);
                }
                else
                {
                    this.propGrid.SelectedObject = null;
                }
                this.Refresh();
            }
        }
        else
        {
            this.propGrid.Enabled = false;
            this.lstOptions.Refresh();
        }
    }

    private void ShowGroup(OptionGroup group)
    {
        double num;
        // The version code comes from the loaded engine object when there is one; otherwise it
        // comes from the EPANET2_2 value.
        if (this.formMain.IsEpanetEngine() && (this.formMain.gclass1_0 != null))
        {
            num = EngineWrapper.GetVersionCode(this.formMain.gclass1_0.vepanet_0);
        }
        else
        {
            num = EngineWrapper.GetVersionCode(PCSWMM.EPANET.VEPANET.EPANET2_2);
        }
        string str = Localizer2.GetLocalizedString("477");
        this.customProperty.Properties.Clear();
        for (int i = 0; i < group.GetDefinitions().Length; i++)
        {
            FieldCatalog.FieldDefinition gclass = group.GetDefinitions()[i];
            CustomPropertyItem gclass2 = new CustomPropertyItem(gclass.CaptionText, gclass.GetDataType(), str, gclass.DescriptionText, group.GetValues()[i], false, gclass.GetEditorType(), gclass.GetTypeConverter(-1), (int)gclass.Style, i);
            // When the version code is below 20201, rows 11 to 16 become read-only and get a note
            // naming EPANET2.2. In the general group, these are the six values LoadGeneral takes
            // from option slots 39 to 44.
            if ((num < 20201.0) && (i >= 11) && (i <= 0x10))
            {
                gclass2.ChangeReadOnly(true);
                gclass2.ChangeDescription("\r\n" + string.Format(Localizer2.GetLocalizedString("9975"), "EPANET2.2"));
            }
            this.customProperty.Properties.Add(gclass2);
            // In the report group the extra row is added straight after row 7, so it appears in
            // that position in the grid.
            if ((group.GetDefinitions() == ModelConstants.ReportColumnList()) && (i == 7))
            {
                this.AddExtraProperty(str);
            }
        }
        // Must be set, because OnGetValue and OnSetValue cast Tag back to OptionGroup to find the
        // values.
        this.propGrid.Tag = group;
        this.propGrid.SelectedObject = this.customProperty;
    }

    private void AddExtraProperty(string category)
    {
        FieldCatalog.FieldDefinition gclass2 = ModelConstants.EnergyUseColumn;
        PCSWMM.CustomProperty customProperty = this.customProperty;
        // Row index 0x378 is the marker that IsExtraProperty tests, so both value handlers use
        // string_139 for this row instead of the values array.
        CustomPropertyItem item = new CustomPropertyItem(gclass2.CaptionText, gclass2.GetDataType(), category, gclass2.DescriptionText, this.formMain.gclass1_0.string_139, false, gclass2.GetEditorType(), gclass2.GetTypeConverter(-1), (int)gclass2.Style, 0x378);
        customProperty.Properties.Add(item);
    }

    private void lstOptions_KeyUp(object sender, KeyEventArgs e)
    {
        this.lstOptions_MouseUp(sender, null);
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
        base.Close();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
        try
        {
            if (this.isModified)
            {
                string str = this.optionGroups[0].GetValues()[0];
                // General value 0 is compared with option slot 0, ignoring case and surrounding
                // spaces. If it changed, ConfirmProjectSwitch must approve; otherwise the dialog
                // stays open and nothing is saved.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(str, this.formMain.GetEpanetProject().Options.Data[0]) && !this.formMain.ConfirmProjectSwitch(str))
                {
                    return;
                }
                for (int i = 0; i < this.optionGroups.Length; i++)
                {
                    // Each group writes back only its own option slots, so the order of the groups
                    // does not matter here.
                    this.optionGroups[i].SaveToOptions(this.formMain.GetEpanetProject().Options);
                }
                this.formMain.GetEpanetProject().SetHasChanged(false);
                this.formMain.RefreshStatusSafe(true);
            }
            base.Close();
        }
        catch (Exception exception)
        {
            // On an error the dialog stays open, and any groups already copied remain in the
            // options.
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.lblProperty = new Label();
        this.lstOptions = new ThemedListBox();
        this.lblList = new Label();
        this.propGrid = new ExtendedPropertyGrid();
        this.btnCancel = new NButton();
        this.btnOK = new NButton();
        base.SuspendLayout();
        this.lblProperty.AutoSize = true;
        this.lblProperty.Location = new Point(0xb3, 10);
        this.lblProperty.Name = "lblProperty";
        this.lblProperty.Size = new Size(0x39, 13);
        this.lblProperty.TabIndex = 12;
        this.lblProperty.Text = "Properties:";
        this.lstOptions.CheckBoxDataMember = "";
        this.lstOptions.IntegralHeight = false;
        this.lstOptions.Location = new Point(13, 0x19);
        this.lstOptions.Name = "lstOptions";
        this.lstOptions.SelectionMode = SelectionMode.MultiExtended;
        this.lstOptions.Size = new Size(0x99, 0x199);
        this.lstOptions.TabIndex = 9;
        this.lblList.AutoSize = true;
        this.lblList.Location = new Point(10, 10);
        this.lblList.Name = "lblList";
        this.lblList.Size = new Size(0x38, 13);
        this.lblList.TabIndex = 8;
        this.lblList.Text = "Pollutants:";
        this.propGrid.CategoryForeColor = Color.FromArgb(0, 0, 0);
        this.propGrid.LineColor = Color.LightGray;
        this.propGrid.Location = new Point(0xb6, 0x19);
        this.propGrid.Name = "propGrid";
        this.propGrid.PropertySort = PropertySort.Categorized;
        this.propGrid.Size = new Size(0x134, 0x199);
        this.propGrid.TabIndex = 13;
        this.propGrid.ToolbarVisible = false;
        this.propGrid.ViewBackColor = Color.FromArgb(230, 230, 230);
        this.btnCancel.DialogResult = DialogResult.Cancel;
        this.btnCancel.Location = new Point(0x19f, 440);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(0x4b, 0x17);
        this.btnCancel.TabIndex = 15;
        this.btnCancel.Text = "&Cancel";
        this.btnOK.Location = new Point(0x14e, 440);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new Size(0x4b, 0x17);
        this.btnOK.TabIndex = 14;
        this.btnOK.Text = "&OK";
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(0x1f6, 0x1db);
        base.Controls.Add(this.lblProperty);
        base.Controls.Add(this.lstOptions);
        base.Controls.Add(this.lblList);
        base.Controls.Add(this.propGrid);
        base.Controls.Add(this.btnCancel);
        base.Controls.Add(this.btnOK);
        base.Name = "FormENOptions";
        this.Text = "FormENOptions";
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}
