using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Nevron.UI.WinForm.Controls;

using PCSWMM;

//Form used to add summary items to the summary report

public class FormAddCustom : HelpAwareForm
{
    private FormMain formMain;

    private bool _bOK;
    /// <summary>
    /// Null until OK succeeds. It then holds one Entry per checked attribute and checked entity,
    /// grouped by attribute. For example, 2 attributes and 3 entities give 6 entries.
    /// </summary>
    public List<Entry> Selections;

    Dictionary<string, string> _aAttribs;

    private NTextBox tbxFilter;

    private IContainer components;
    private System.Windows.Forms.Label lblLayer;
    private ItemGridControl cmbLayer;
    private ComboBoxWithDefaultText cmbFilter;
    private System.Windows.Forms.Label label1;
    private NButton btnCancel;
    private NButton btnOK;
    private NGroupBox grpEntities;
    private NCheckBox chkAllEntities;
    private ThemedListBox lstEntities;
    private NGroupBox grpAttributes;
    private NCheckBox chkAllAttributes;
    private ThemedListBox lstAttributes;

    /// <summary>
    /// This is the only item in the filter combo. Choosing it lists the layer's selected shapes
    /// instead of filtering names.
    /// </summary>
    private readonly string _sAll = Localizer2.GetLocalizedString("8");

    public FormAddCustom(FormMain fMain, int iLayer)
    {
        //Set the help topic for the F1 key
        HelpTopic = 161;

        //Create a dictionary that is not case sensitive to store the attribute names
        _aAttribs = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        //Flag that the form didn't complete successfully
        _bOK = false;

        //Set the owner of the form and keep a link to the main form
        Owner = fMain;
        formMain = fMain;

        //This component isn't loaded into the form automatically, and is added dynamically
        tbxFilter = new Nevron.UI.WinForm.Controls.NTextBox();

        //Creates the visual components on the form
        InitializeComponent();
        //Load the string data for the form from the resource string lookup

        lblLayer.Text = Localizer2.GetLocalizedString("9");
        label1.Text = Localizer2.GetLocalizedString("3787") + AppConstants.ColonSeparator();
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        btnOK.Text = Localizer2.GetLocalizedString("4");
        grpEntities.Text = Localizer2.GetLocalizedString("11");
        grpAttributes.Text = Localizer2.GetLocalizedString("477") + AppConstants.ColonSeparator();
        chkAllEntities.Text = Localizer2.GetLocalizedString("13");
        chkAllAttributes.Text = Localizer2.GetLocalizedString("13");
    
        //Set the title of the form
        Text = Localizer2.GetLocalizedString("14");
        //Set the icon of the form
        FormMain.ApplyButtonTheme(this);

        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

        //Link the event handlers
        FormClosing += new FormClosingEventHandler(FormAddCustom_FormClosing);
        cmbLayer.SelectedIndexChanged(new EventHandler(cmbLayer_OnEditIndexChange));
        btnOK.Click += new EventHandler(btnOK_Click);

        //Load the layer names into the combo box
        cmbLayer.items.AddTexts(AppConstants.ToolbarLabels());
        //Set the starting layer in the combo box
        cmbLayer.SelectedIndex(iLayer);

        //Set the number of visible rows in the layer list
        cmbLayer.SetMaxVisibleRows(cmbLayer.items.method_2());

        AppHelpers.ResizeCheckAndRadioButtons(grpEntities);

        AppHelpers.ResizeCheckAndRadioButtons(grpAttributes);

        //Attach the event handlers for when the checkboxes have been updated
        chkAllEntities.CheckedChanged += new EventHandler(chkEntities_CheckedChanged);
        chkAllAttributes.CheckedChanged += new EventHandler(chkAttributes_CheckedChanged);
        cmbFilter.EditControl.TextChanged += new EventHandler(tbxFilter_TextChanged);

        //Match the size of the filter boxes for the entities and attributes
        if (label1.Bounds.Right + 6 > cmbFilter.Location.X)
        {
            // The combo moves to 6 px past the label while its right edge stays put. For example,
            // a label ending at 50 moves X from 45 to 56, and the width drops from 144 to 133.
            cmbFilter.Width = cmbFilter.Bounds.Right - (label1.Bounds.Right + 6);
            cmbFilter.Location = new System.Drawing.Point(label1.Bounds.Right + 6, cmbFilter.Location.Y);
        }

        //Match the size of the filter boxes for the entities and attributes
        if (lblLayer.Bounds.Right + 6 > cmbLayer.Location.X)
        {
            // The same rule is used for the layer selector and its label.
            cmbLayer.Width = cmbLayer.Bounds.Right - (lblLayer.Bounds.Right + 6);
            cmbLayer.Location = new System.Drawing.Point(lblLayer.Bounds.Right + 6, cmbLayer.Location.Y);
        }

        //Copy the sizing details from the combo box

        tbxFilter.Location = cmbFilter.Location;
        // The text box sits exactly over the filter combo. Only one of the two is visible at a
        // time, and the layer change handler toggles them.
        tbxFilter.Size = cmbFilter.Size;
        tbxFilter.TabIndex = cmbFilter.TabIndex;
        // Both filters share one handler, which casts the sender to NTextBox. The combo's edit
        // control must therefore be of that type.
        tbxFilter.TextChanged += new EventHandler(tbxFilter_TextChanged);
        // The text box is added to the combo's parent so that the copied Location uses the same
        // coordinates.
        cmbFilter.Parent.Controls.Add(tbxFilter);

        //Set up the filter text box
        cmbFilter.Items.Clear();
        cmbFilter.Items.Add(_sAll);
    }

    //Fires when the form is closing
    private void FormAddCustom_FormClosing(object sender, FormClosingEventArgs e)
    {
        //Set the return value for the form
        if (_bOK)
        {
            DialogResult = DialogResult.OK;
        }
        else
        {
            DialogResult = DialogResult.Cancel;
        }
    }
    
    //Event called when the 'OK' button has been pressed
    private void btnOK_Click(object sender, EventArgs e)
    {
        // The layer index must fall inside ObjectTypeNames, because Entry and the lookups use it
        // as an index.
        if ((cmbLayer.SelectedIndex() >= 0) && (cmbLayer.SelectedIndex() < AppConstants.ObjectTypeNames.Length))
        {
            //Confirm that some entities have been selected
            int iTest;
            // When nothing is checked, the loop ends with iTest equal to Count. An empty list
            // therefore counts as having nothing checked.
            for (iTest = 0; iTest < lstEntities.Items.Count; iTest++)
            {
                if (lstEntities.Items[iTest].Checked)
                {
                    break;
                }
            }

            if (iTest >= lstEntities.Items.Count)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("16"), MessageBoxIcon.Hand);
                lstEntities.Focus();
                return;
            }

            //Confirm that at least on attribute has been selected
            for (iTest = 0; iTest < lstAttributes.Items.Count; iTest++)
            {
                if (lstAttributes.Items[iTest].Checked)
                {
                    break;
                }
            }

            if (iTest >= lstAttributes.Items.Count)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("17"), MessageBoxIcon.Hand);
                lstAttributes.Focus();
                return;
            }

            //Create the summary items
            Selections = new List<Entry>();
            // Attributes form the outer loop, so entries for the same attribute stay together in
            // Selections.
            for (iTest = 0; iTest < lstAttributes.Items.Count; iTest++)
            {
                if (lstAttributes.Items[iTest].Checked)
                {
                    string sAttribName = lstAttributes.Items[iTest].Text;

                    string sEntity;  

                    Entry ceItem;  //User defined summary entity

                    for (int i = 0; i < lstEntities.Items.Count; i++)
                    {
                        if (lstEntities.Items[i].Checked)
                        {
                            sEntity = lstEntities.Items[i].Text;

                            ceItem = new Entry(cmbLayer.SelectedIndex(), sEntity, sAttribName);
                            Selections.Add(ceItem);                                                    
                        }
                    }
                }
            }

            //Flag that the form completed sucessfully
            _bOK = true;
            //Close the form
            Close();
        }
        else
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("15"), MessageBoxIcon.Hand);
            cmbLayer.Focus();
        }
    }

    //Event to fire when the layers combo box value has been changed
    private void cmbLayer_OnEditIndexChange(object sender, EventArgs e)
    {

        // A negative index leaves both lists as they were.
        if (cmbLayer.SelectedIndex() < 0)
        {
            return;
        }

        // This is a direct cast, so a layer of another type under this name throws
        // InvalidCastException.
        TatukGIS.NDK.TGIS_LayerVector lvInputLayer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[cmbLayer.SelectedIndex()]);
        // The dictionary is reused across layer changes, so it is cleared before the refill.
        _aAttribs.Clear();
        FieldCatalog.GetLayerFieldNames(lvInputLayer, ref _aAttribs, true);
         
        //Check that the user is selecting attributes for the subcatchment layer
        bool bIsSubcatchment = cmbLayer.SelectedIndex() == 0;

        //Check whether the layer type is enabled
        bool bNPPLUExist = formMain.IsLayerTypeEnabled(cmbLayer.SelectedIndex());

        //Remove the ID from the dictionary
        _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[0].CaptionText);

        TProject project = formMain.GetProject();
        string sParam;

        //Subcatchment attributes are removed for certain areas/layers
        if (bIsSubcatchment)
        {
            // Dictionary.Remove on a key that is not present does nothing. These removals
            // therefore need no prior check.
            _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[1].CaptionText);
            _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[2].CaptionText);
            _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[50].CaptionText);
            _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[51].CaptionText);

            // The fields removed depend on this option value. Values outside 0 to 4 remove nothing
            // further.
            int iDecimation = project.Options.GetInfiltrationModelIndex();

            //Remove the attributes that don't apply to the project option
            switch (iDecimation)
            {
                case 2:
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[25].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[26].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[27].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[29].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[30].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[32].CaptionText);
                    break;

                case 0:
                case 3:
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[30].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[31].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[32].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[33].CaptionText);
                    break;

                case 1:
                case 4:
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[25].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[26].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[27].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[28].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[29].CaptionText);
                    _aAttribs.Remove(FieldCatalog.GetSubcatchmentFields()[33].CaptionText);
                    break;
            }

            // Fields from this list are also hidden for subcatchments.
            List<FieldCatalog.FieldDefinition> utilities = formMain.GetErosionLabels().GetFields();

            for (int i = 0; i < utilities.Count; i++)
            {
                if (_aAttribs.ContainsKey(utilities[i].CaptionText))
                {
                    _aAttribs.Remove(utilities[i].CaptionText);
                }
            }
        }
        else if (cmbLayer.SelectedIndex() == 5)
        {
            // Layer 5 drops two further fields, if present.
            sParam = FieldCatalog.ConduitFields()[28].CaptionText;

            if (_aAttribs.ContainsKey(sParam))
            {
                _aAttribs.Remove(sParam);
            }

            sParam = FieldCatalog.ConduitFields()[27].CaptionText;

            if (_aAttribs.ContainsKey(sParam))
            {
                _aAttribs.Remove(sParam);
            }
        }

        //Remove the layer specific fields from the attributes
        LayerAreaCalculator.RemoveFieldKeys(cmbLayer.SelectedIndex(), _aAttribs);

        //Update the list of available attributes
        lstAttributes.Items.Clear();
        // This runs after the list is cleared, so any CheckedChanged it raises has no items to
        // change.
        chkAllAttributes.Checked = false;

        foreach (string sAttrib in _aAttribs.Keys)
        {
            if ((bNPPLUExist) && (sAttrib == FieldCatalog.GetRimElevationDefinition().CaptionText))
            {
                // Insert at position 8 needs at least eight items already in the list when this
                // key comes up during enumeration.
                lstAttributes.Items.Insert(8, sAttrib);
            }
            else
            {
                lstAttributes.Items.Add(sAttrib);
            }
        }

        //Update the list of entities, reset the 'All' checkbox
        chkAllEntities.Checked = false;

        //Check if the list of entities should be a combobox or textbox
        if (AppHelpers.GetSelectedShapeIds(lvInputLayer).Count > 1)
        {
            // With more than one selected shape, the combo is shown so the select-all entry is
            // offered. Otherwise the free-text box is used.
            tbxFilter.Visible = false;
            cmbFilter.Visible = true;
        }
        else
        {
         tbxFilter.Visible = true;
         cmbFilter.Visible = false;
        }

        //Reset the filters
        cmbFilter.Text = null;
        // Both resets can fire the filter handler. InitEntityLists runs last, so the list always
        // ends up holding every name for the layer.
        tbxFilter.Text = null;

        //Write the entity names into the list box 
        InitEntityLists();
    }

    //Write the entity names into the list box 
    private void InitEntityLists()
    {
        lstEntities.Items.Clear();

        // An empty name dictionary leaves the entity list empty.
        Dictionary<string, NamedShapeRef> aNames = formMain.shapeNameIndexes[cmbLayer.SelectedIndex()].EnsureEntries();

        if (aNames.Count > 0)
        {
            // Items are collected first and added in a single AddItems call.
            NListBoxItem[] sKey = new NListBoxItem[aNames.Count];
            int iCount = 0;

            foreach (string sName in aNames.Keys)
            {
                sKey[iCount] = new NListBoxItem(sName);
                iCount++;
            }

            lstEntities.AddItems(sKey);
        }
    }
    
    //Event to fire when the attributes list 'select all' checkbox has been clicked
    private void chkAttributes_CheckedChanged(object sender, EventArgs e)
    {
        // Only items currently listed are affected, so a filtered-out entity is never ticked.
        for (int iList = 0; iList < lstAttributes.Items.Count; iList++)
        {
            lstAttributes.Items[iList].Checked = chkAllAttributes.Checked;
        }
    }

    //Event to fire when the entities list 'select all' checkbox has been clicked
    private void chkEntities_CheckedChanged(object sender, EventArgs e)
    {
        for (int iList = 0; iList < lstEntities.Items.Count; iList++)
        {
            lstEntities.Items[iList].Checked = chkAllEntities.Checked;
        }
    }

    //Event to fire when the entity txt filter is used
    private void tbxFilter_TextChanged(object sender, EventArgs e)
    {
        // Both the combo's edit control and the overlaid text box report here. Events from
        // whichever one is hidden are ignored below.
        NTextBox tbxSource = (NTextBox)sender;

        //Check that the textbox has been activated
        if (!tbxSource.Visible)
        {
            return;
        }

        //Empty the entity list
        lstEntities.Items.Clear();
        // Filtering discards earlier ticks, because every item is re-added unchecked.
        chkAllEntities.Checked = false;

        if (cmbLayer.SelectedIndex() < 0)
        {
            return;
        }

        TatukGIS.NDK.TGIS_LayerVector lvInputLayer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[cmbLayer.SelectedIndex()]);

        //Check if the filter is set to all objects
        if (tbxSource.Text == _sAll)
        {
            //Include all entities
            List<long> aArray = AppHelpers.GetSelectedShapeIds(lvInputLayer);

            // Names come from the selected shape ids on the layer, not from the name dictionary.
            for (int iList = 0; iList < aArray.Count; iList++)
            {
                //Get the entity name and add it the checked list view               
                System.String sName = ShapeExtensions.GetName(lvInputLayer.GetShape(aArray[iList]).MakeEditable());
                lstEntities.Items.Add(sName);
            }
        }
        else
        {
            //Filter the entity list
            string sFilter = tbxSource.Text.Trim();

            //Insert the names into the check boxes if the filter matches
            foreach (string sName in formMain.shapeNameIndexes[cmbLayer.SelectedIndex()].EnsureEntries().Keys)
            {
                // An empty or whitespace filter lists every name. Otherwise String.Contains
                // matches case-sensitively.
                if (string.IsNullOrEmpty(sFilter))
                {
                    lstEntities.Items.Add(sName);
                }
                else if (sName.Contains(sFilter))
                {
                    lstEntities.Items.Add(sName);
                }
            }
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
        lblLayer = new System.Windows.Forms.Label();
        cmbLayer = new ItemGridControl();
        cmbFilter = new ComboBoxWithDefaultText();
        label1 = new System.Windows.Forms.Label();
        btnCancel = new NButton();
        btnOK = new NButton();
        grpEntities = new NGroupBox();
        chkAllEntities = new NCheckBox();
        lstEntities = new ThemedListBox();
        grpAttributes = new NGroupBox();
        chkAllAttributes = new NCheckBox();
        lstAttributes = new ThemedListBox();
        grpEntities.SuspendLayout();
        grpAttributes.SuspendLayout();
        SuspendLayout();
        //
        // lblLayer
        //
        lblLayer.AutoSize = true;
        lblLayer.Location = new System.Drawing.Point(25, 29);
        lblLayer.Name = "lblLayer";
        lblLayer.Size = new System.Drawing.Size(71, 13);
        lblLayer.TabIndex = 37;
        lblLayer.Text = "SWMM layer:";
        //
        // cmbLayer
        //
        cmbLayer.SetImageList(null);
        cmbLayer.SetDropDownWidth(330);
        cmbLayer.SetSorted(true);
        cmbLayer.Location = new System.Drawing.Point(102, 26);
        cmbLayer.Name = "cmbLayer";
        cmbLayer.Size = new System.Drawing.Size(330, 19);
        cmbLayer.TabIndex = 1;
        //
        // cmbFilter
        //
        cmbFilter.Editable = true;
        cmbFilter.ListProperties.CheckBoxDataMember = "";
        cmbFilter.ListProperties.DataSource = null;
        cmbFilter.ListProperties.DisplayMember = "";
        cmbFilter.Location = new System.Drawing.Point(45, 16);
        cmbFilter.Name = "cmbFilter";
        cmbFilter.Size = new System.Drawing.Size(144, 19);
        cmbFilter.TabIndex = 2;
        //
        // label1
        //
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(7, 19);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(32, 13);
        label1.TabIndex = 39;
        label1.Text = "Filter:";
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new System.Drawing.Point(233, 400);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(75, 23);
        btnCancel.TabIndex = 9;
        btnCancel.Text = "&Cancel";
        //
        // btnOK
        //
        btnOK.Location = new System.Drawing.Point(152, 400);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(75, 23);
        btnOK.TabIndex = 8;
        btnOK.Text = "&OK";
        //
        // grpEntities
        //
        grpEntities.Controls.Add(chkAllEntities);
        grpEntities.Controls.Add(lstEntities);
        grpEntities.Controls.Add(label1);
        grpEntities.Controls.Add(cmbFilter);
        grpEntities.Location = new System.Drawing.Point(28, 54);
        grpEntities.Name = "grpEntities";
        grpEntities.Size = new System.Drawing.Size(199, 341);
        grpEntities.Style = default(GroupBoxStyle);
        grpEntities.TabIndex = 2;
        grpEntities.TabStop = false;
        grpEntities.Text = "Entities:";
        //
        // chkAllEntities
        //
        chkAllEntities.ButtonProperties.BorderOffset = 2;
        chkAllEntities.Location = new System.Drawing.Point(10, 318);
        chkAllEntities.Name = "chkAllEntities";
        chkAllEntities.Size = new System.Drawing.Size(104, 17);
        chkAllEntities.TabIndex = 4;
        chkAllEntities.Text = "Select all";
        //
        // lstEntities
        //
        lstEntities.CheckBoxDataMember = "";
        lstEntities.CheckBoxes = true;
        lstEntities.IntegralHeight = false;
        lstEntities.Location = new System.Drawing.Point(10, 41);
        lstEntities.Name = "lstEntities";
        lstEntities.Size = new System.Drawing.Size(179, 271);
        lstEntities.TabIndex = 3;
        //
        // grpAttributes
        //
        grpAttributes.Controls.Add(chkAllAttributes);
        grpAttributes.Controls.Add(lstAttributes);
        grpAttributes.Location = new System.Drawing.Point(233, 54);
        grpAttributes.Name = "grpAttributes";
        grpAttributes.Size = new System.Drawing.Size(199, 340);
        grpAttributes.Style = default(GroupBoxStyle);
        grpAttributes.TabIndex = 5;
        grpAttributes.TabStop = false;
        grpAttributes.Text = "Attributes:";
        //
        // chkAllAttributes
        //
        chkAllAttributes.ButtonProperties.BorderOffset = 2;
        chkAllAttributes.Location = new System.Drawing.Point(10, 318);
        chkAllAttributes.Name = "chkAllAttributes";
        chkAllAttributes.Size = new System.Drawing.Size(104, 17);
        chkAllAttributes.TabIndex = 6;
        chkAllAttributes.Text = "Select all";
        //
        // lstAttributes
        //
        lstAttributes.CheckBoxDataMember = "";
        lstAttributes.CheckBoxes = true;
        lstAttributes.IntegralHeight = false;
        lstAttributes.Location = new System.Drawing.Point(10, 16);
        lstAttributes.Name = "lstAttributes";
        lstAttributes.Size = new System.Drawing.Size(179, 296);
        lstAttributes.TabIndex = 5;
        //
        // FormAddCustom
        //
        AcceptButton = btnOK;
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(458, 435);
        Controls.Add(grpAttributes);
        Controls.Add(grpEntities);
        Controls.Add(btnCancel);
        Controls.Add(btnOK);
        Controls.Add(cmbLayer);
        Controls.Add(lblLayer);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        Name = "FormAddCustom";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Add Summary Item";
        grpEntities.ResumeLayout(false);
        grpEntities.PerformLayout();
        grpAttributes.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
