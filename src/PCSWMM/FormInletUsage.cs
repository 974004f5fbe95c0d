/*
 * Provides a dialog for editing the inlet settings of one link, or of several selected links at
 * once, through a property grid that shows eight inlet fields, plus the static field catalog that
 * other code queries for those fields. Load picks a working copy of an inlet, and Shown fills the
 * grid from that copy. CustomProperty_GetValue and CustomProperty_SetValue move values between the
 * grid and the copy's Data array by field index. btnOK_Click writes a separate clone to each
 * target link, or clears their inlets when the copy is invalid. The static catalog is built lazily
 * and shared by all instances until ResetCache clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PCSWMM.Properties;

using PCSWMM;
    public class FormInletUsage : HelpAwareForm
    {
        /// <summary>
        /// Positions in the inlet catalog, and in the matching TInletUsage.Data slots, that the
        /// grid reads and writes by index.
        /// </summary>
        public const int
            InletNameIndex = 0,
            CapturNodeIndex = 1,
            NumInletsIndex = 2,
            PcntClogedIndex = 3,
            FlowRestIndex = 4,
            DepHeightIndex = 5,
            DepWidthIndex = 6,
            InletPlaceIndex = 7,
            ReservedIndex = 8,
            DepthIndex = 5;
        /// <summary>
        /// Lazily built, shared catalog; null means it must be rebuilt on the next
        /// GetInletProperties call.
        /// </summary>
        static FieldCatalog.FieldDefinition[] inletProperties;

        /// <summary>
        /// Initial text for each of the eight fields, in catalog order; the last entry is the first
        /// mode name.
        /// </summary>
        public static readonly string[] DefaultValues = new string[] { "", "", "1", "0", "0", "0", "0", "AUTOMATIC" };
        public static readonly string[] ChoiceNumbers = new string[] { "1", "2", "3", "4", "5" };
        public const int ModeAutomatic = 0, ModeOnGrade = 1, ModeOnSag = 2;
        public static readonly string[] ModeNames = new string[] { "AUTOMATIC", "ON_GRADE", "ON_SAG" };

        static FormInletUsage()
        {
            ResetCache();
        }

        public static void ResetCache()
        {
            inletProperties = null;
        }

        public static FieldCatalog.FieldDefinition[] GetInletProperties()
        {
            // Builds the catalog only once; after ResetCache the next call rebuilds and
            // re-registers it with the current localized captions.
            if (inletProperties == null)
            {
                inletProperties = new FieldCatalog.FieldDefinition[] {
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10691"), "InletName", FieldCatalog.TEditStyle.esComboEdit, TatukGIS.NDK.TGIS_FieldType.String, false).WithDescription(Localizer2.GetLocalizedString("10692")),
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10693"), "CapturNode", FieldCatalog.TEditStyle.esComboEdit, TatukGIS.NDK.TGIS_FieldType.String, false).WithDescription(Localizer2.GetLocalizedString("10694")),
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10695"), "NumInlets", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Number, true).WithDescription(Localizer2.GetLocalizedString("10696")),
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10697"), "PcntCloged", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true).WithDescription(Localizer2.GetLocalizedString("10698")),
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10699"), "FlowRest", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true).WithDescription(Localizer2.GetLocalizedString("10700")),
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10701"), "DepHeight", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true).WithDescription(Localizer2.GetLocalizedString("10702")).WithDependency(AppConstants.QuestionCaption, AppConstants.WarningCaption),
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10703"), "DepWidth", FieldCatalog.TEditStyle.esEdit, TatukGIS.NDK.TGIS_FieldType.Float, true).WithDescription(Localizer2.GetLocalizedString("10704")).WithDependency(AppConstants.QuestionCaption, AppConstants.WarningCaption),
                    new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10705"), "InletPlace", FieldCatalog.TEditStyle.esComboList, TatukGIS.NDK.TGIS_FieldType.String, false).WithDescription(Localizer2.GetLocalizedString("10706"))
                };
                // Registers the fields before the two tweaks below, so those tweaks are made on
                // the registered definition objects themselves.
                FieldCatalog.RegisterFields(inletProperties);
                // The inlet count field (index 2) gets a lower bound of 0, and the placement field
                // (index 7) defaults to the first mode, "AUTOMATIC".
                inletProperties[2].MinimumValue = 0;
                (inletProperties[7]).DefaultValue = ModeNames[0];
            }
            return inletProperties;
        }

        /// <summary>
        /// Appends the unit label for field index to label under the current project's unit system;
        /// an empty or null suffix leaves label unchanged.
        /// </summary>
        internal static void AppendUnitSuffix(FieldCatalog.FieldDefinition[] fields, int index, ref string label)
        {
            string text;
            TProject tProject = AppContext.MainForm.GetProject();
            int num = (int)tProject.UnitSystem;
            // For the flow restriction field of this catalog (index 4), the label comes from the
            // project's unit system name rather than the per-system suffix table. Other catalogs
            // passed in use their own table for every index.
            if (index == 4 && fields == FormInletUsage.GetInletProperties())
            {
                text = tProject?.GetUnitSystemName();
            }
            else
            {
                text = fields[index].UnitSuffixes[num];
            }
            if (!string.IsNullOrEmpty(text))
            {
                label = label + text;
            }
        }
        static InputLine defaultsLine;
        /// <summary>
        /// Caches one InputLine built from a freshly constructed TInletUsage formatted with a space
        /// separator, so every caller gets the same default record.
        /// </summary>
        internal static InputLine GetDefaults()
        {
            if (defaultsLine == null)
            {
                TInletUsage tInletUsage = new TInletUsage();
                defaultsLine = new InputLine(tInletUsage.FormatRecord(' '), DragState.Value0);
            }
            return defaultsLine;
        }
        /// <summary>
        /// Set by the OK handler to "YES" when a valid inlet was applied and "NO" when inlets were
        /// cleared.
        /// </summary>
        internal string hasInlet;
        /// <summary>
        /// True only once OK has finished without an exception; the closing handler turns it into
        /// the dialog result.
        /// </summary>
        private bool accepted;
        private bool modified;
        /// <summary>
        /// Either pass link for a single edit, or pass null with links for a multi-link edit.
        /// </summary>
        public FormInletUsage(TLink link, List<TLink> links)
        {
            HelpTopic = 259;
            this.link = link;
            this.links = links;
            this.accepted = false;
            this.Owner = (this.formMain = AppContext.MainForm);
            // InitializeComponent must run before setText, because setText writes to the button
            // controls it creates.
            InitializeComponent();
            setText();
            AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, new Action<Form>(FormMain.ApplyFormTheme));
            customProperty = new CustomProperty();
            // The grid asks customProperty for values and reports edits back to it; these two
            // handlers connect it to the inlet's Data array.
            customProperty.GetValue += new LegendItemChangedHandler(this.CustomProperty_GetValue);
            customProperty.SetValue += new LegendItemChangedHandler(this.CustomProperty_SetValue);
            btnOK.Click += new System.EventHandler(this.btnOK_Click);
            btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            Load += new EventHandler(this.FormInletUsage_Load);
            Shown += new EventHandler(this.FormInletUsage_Shown);
            FormClosing += new FormClosingEventHandler(this.FormInletUsage_FormClosing);
        }
        private void FormInletUsage_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close route other than a completed OK, including the title-bar close button,
            // ends with Cancel.
            if (this.accepted)
            {
                base.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else
            {
                base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
        }
        private void FormInletUsage_Shown(object sender, System.EventArgs e)
        {
            TLink tLink = this.link;
            // In multi-link mode the first selected link supplies the cross-section code used to
            // list the available inlet ids.
            if (tLink == null)
            {
                tLink = this.links[0];
            }
            List<string> ids = this.formMain.GetProject().GetInletIds(tLink.GetCrossSectionCode());
            // A leading empty entry lets the user pick no inlet id.
            ids.Insert(0, string.Empty);
            this.inletIds = ids.ToArray();
            base.Refresh();
            if (AppHelpers.IsDefaultColorScheme())
            {
                this.propGrid.LineColor = System.Drawing.Color.LightGray;
            }
            // Shown fires after Load, so inletUsage already holds the working copy when the grid
            // is filled.
            this.LoadProperties();
            this.propGrid.SelectedObject = this.customProperty;
            // Clears any change flag raised while the grid was being populated, so only later user
            // edits count.
            this.modified = false;
        }
        private void LoadProperties()
        {
            string name = Localizer2.GetLocalizedString("477");
            this.customProperty.Properties.Clear();
            int num = (int)this.formMain.GetProject().UnitSystem;
            string flowUnits = this.formMain.GetProject().GetUnitSystemName();
            int i = 0;
            while (i < FormInletUsage.GetInletProperties().Length)
            {
                FieldCatalog.FieldDefinition field = FormInletUsage.GetInletProperties()[i];
                // Writes the flow unit name into the shared cached definition, so later readers of
                // that catalog also see it.
                if (i == 4)
                {
                    field.UnitSuffixes[num] = flowUnits;
                }
                // Each item takes its value from inletUsage.Data at the same index as its field,
                // which keeps the catalog order and the Data order in step.
                CustomPropertyItem value = new CustomPropertyItem(field.Caption + field.UnitSuffixes[num], field.GetKey(), name, field.Description, this.inletUsage.Data[i], false, field.GetIsNumeric(), null, (int)field.EditStyle, field.DecimalPlaces);
                this.customProperty.Properties.Add(value);
                i++;
            }
            this.customProperty.RefreshProperties();
        }
        private void FormInletUsage_Load(object sender, System.EventArgs e)
        {
            // Edits always happen on a clone, so Cancel leaves every link's inlet untouched.
            this.inletUsage = this.link?.Inlet;
            if (this.inletUsage == null && this.links != null)
            {
                // Without a single link, the first selected link that has a valid inlet seeds the
                // form; if none has one, a new default inlet is used.
                foreach (TLink current in this.links)
                {
                    if (current.Inlet != null && current.Inlet.IsValid())
                    {
                        this.inletUsage = (TInletUsage)current.Inlet.Clone();
                        break;
                    }
                }
            }
            if (this.inletUsage == null)
            {
                this.inletUsage = new TInletUsage();
            }
            else
            {
                this.inletUsage = (TInletUsage)this.inletUsage.Clone();
            }
            this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
            this.propGrid.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
            Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
            this.propGrid.CategoryForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.WindowText;
            AppHelpers.SetDocCommentLines(this.propGrid, 4);
            AppHelpers.MovePropertyGridSplitter(this.propGrid, AppHelpers.ScaleHorizontal(142));
        }
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.accepted = false;
            base.Close();
        }
        private void CustomProperty_GetValue(object sender, PropertyEventArgs e)
        {
            // Only properties with edit style code 3 or 4 get a drop-down list, chosen by field
            // index.
            if (e.GetProperty().GetEditStyle() == 3 || e.GetProperty().GetEditStyle() == 4)
            {
                if (e.GetProperty().GetIndex() == 7)
                {
                    // Hands the grid a copy of ModeNames rather than the static array itself.
                    AppContext.DropDownItems = new string[ModeNames.Length];
                    AppHelpers.CopyStringArray(ModeNames, AppContext.DropDownItems);
                }
                else if (e.GetProperty().GetIndex() == 0)
                {
                    AppContext.DropDownItems = this.inletIds;
                }
                else if (e.GetProperty().GetIndex() == 1)
                {
                    // Offers every node id from the project's node index as a capture node.
                    AppContext.DropDownItems = this.formMain.GetProject().GetNodeIndex(true).Keys.ToArray<string>();
                }
                else
                {
                    AppContext.DropDownItems = null;
                }
            }
            // Runs for every property, so non-list fields still get their current value.
            e.SetValue(this.inletUsage.Data[e.GetProperty().GetIndex()]);
        }
        private void CustomProperty_SetValue(object sender, PropertyEventArgs e)
        {
            this.modified = true;
            e.GetProperty().SetValue(e.GetNewValue());
            // Stores the edit as text; a null new value leaves a null entry in Data.
            this.inletUsage.Data[e.GetProperty().GetIndex()] = e.GetNewValue()?.ToString();
        }
        protected override void setText()
        {
            this.Text = (Localizer2.GetLocalizedString("10707"));
            if (this.link != null)
            {
                // Titles a single-link edit with the link id; otherwise appends a localized label
                // to the caption.
                this.Text = this.Text + ": " + this.link.ID;
            }
            else
            {
                this.Text = this.Text + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("7800");
            }
            btnOK.Text = Localizer2.GetLocalizedString("4");
            btnCancel.Text = Localizer2.GetLocalizedString("3");
        }
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
                // An invalid working copy is dropped, so the OK path removes the inlet from the
                // target links instead of saving bad data.
                if (!this.inletUsage.IsValid())
                {
                    this.inletUsage = null;
                }
                if (this.inletUsage != null)
                {
                    this.hasInlet = "YES";
                }
                else
                {
                    this.hasInlet = "NO";
                }
                if (this.link != null)
                {
                    // Each link gets its own clone, so links edited together never share one inlet
                    // object.
                    this.link.Inlet = this.inletUsage?.Clone() as TInletUsage;
                    this.link.WriteInletFields(null);
                }
                else
                {
                    for (int i = 0; i < this.links.Count; i++)
                    {
                        TLink tLink = this.links[i];
                        if (tLink != null)
                        {
                            tLink.Inlet = this.inletUsage?.Clone() as TInletUsage;
                            tLink.WriteInletFields(null);
                        }
                    }
                }
                this.formMain.GetProject().SetModified(true);
                this.formMain.RefreshStatusSafe(true);
                // The viewer is redrawn only after a grid edit or a multi-link apply; an untouched
                // single-link OK skips it.
                if (this.modified || this.link == null)
                {
                    this.formMain.RefreshViewer();
                }
                if (this.formMain.GIStable.IsExtraTabSelected())
                {
                    this.formMain.ApplyStableStateAt(36);
                }
                // Reached only if every step above succeeded; an exception shows the error and
                // leaves the dialog open with accepted still false.
                this.accepted = true;
                base.Close();
            }
            catch (System.Exception e2)
            {
                AppHelpers.ShowErrorDialog(e2, null);
            }
        }
        /// <summary>
        /// Compares field names case-insensitively against the catalog; a null name matches nothing
        /// and returns false.
        /// </summary>
        internal static bool IsInletProperty(string name)
        {
            name = name?.ToLower();
            for (int i = 0; i < FormInletUsage.GetInletProperties().Length; i++)
            {
                if (FormInletUsage.GetInletProperties()[i].FieldName.ToLower() == name)
                {
                    return true;
                }
            }
            return false;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Lays out the picture box at the top, the property grid below it and the OK and Cancel
        /// buttons along the bottom edge.
        /// </summary>
        private void InitializeComponent()
        {
            this.propGrid = new ExtendedPropertyGrid();
            this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
            this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)this.pictureBox).BeginInit();
            base.SuspendLayout();
            this.propGrid.CategoryForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.propGrid.LineColor = System.Drawing.Color.FromArgb(230, 230, 230);
            this.propGrid.Location = new System.Drawing.Point(12, 219);
            this.propGrid.Name = "propGrid";
            this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propGrid.Size = new System.Drawing.Size(302, 315);
            this.propGrid.TabIndex = 31;
            this.propGrid.ToolbarVisible = false;
            this.propGrid.ViewBackColor = System.Drawing.Color.FromArgb(230, 230, 230);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(239, 540);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 33;
            this.btnCancel.Text = "&Cancel";
            this.btnOK.Location = new System.Drawing.Point(158, 540);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 32;
            this.btnOK.Text = "&OK";
            this.pictureBox.BackgroundImage = global::PCSWMM.Properties.Resources.InletStructure3;
            this.pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox.Location = new System.Drawing.Point(7, 21);
            this.pictureBox.Name = "pic";
            this.pictureBox.Size = new System.Drawing.Size(313, 178);
            this.pictureBox.TabIndex = 34;
            this.pictureBox.TabStop = false;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(326, 575);
            base.Controls.Add(this.pictureBox);
            base.Controls.Add(this.propGrid);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.Name = "FormInletUsage";
            this.Text = "FormInletUsage";
            ((System.ComponentModel.ISupportInitialize)this.pictureBox).EndInit();
            this.ResumeLayout(false);
        }
        private System.ComponentModel.IContainer components;
        private ExtendedPropertyGrid propGrid;
        private Nevron.UI.WinForm.Controls.NButton btnCancel;
        private Nevron.UI.WinForm.Controls.NButton btnOK;
        /// <summary>
        /// The working copy the grid edits; it is null after OK when the copy was invalid.
        /// </summary>
        private PCSWMM.TInletUsage inletUsage;
        private PCSWMM.CustomProperty customProperty;
        private PCSWMM.TLink link;
        /// <summary>
        /// Targets for a multi-link edit; used only when link is null.
        /// </summary>
        private List<TLink> links;
        /// <summary>
        /// Inlet ids for the name drop-down, starting with an empty entry and filled when the form
        /// is shown.
        /// </summary>
        private string[] inletIds;
        private FormMain formMain;
        private PictureBox pictureBox;
    }
