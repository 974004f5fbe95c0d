/*
 * Lets the user pick, import, add, edit and delete profile label styles, or choose a string field
 * of a layer as the label source instead. The code treats the first eight gallery items as
 * built-in styles, and index 8 is the boundary that keeps them from being edited or deleted. Each
 * change to custom styles rebuilds the list from fresh defaults plus the gallery's custom items
 * and loads it into the hydraulic panel, so gallery order becomes stored order. The nested handler
 * class runs OK, Close and selection changes, and on OK either writes the field into
 * ProfileProperties or accepts the selected style.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Print;
using PCSWMM.Profile;
using PCSWMM.Utility;
using TatukGIS.NDK;

public class StyleSelectorForm : FormStyleSelector
{
    /// <summary>
    /// Style keys are this prefix plus a 1-based number, such as Style3.
    /// </summary>
    internal const string StylePrefix = "Style";

    /// <summary>
    /// Rows and columns of the gallery grid, passed to the base constructor.
    /// </summary>
    private const int RowCount = 2;

    private const int ColumnCount = 4;

    /// <summary>
    /// Count of built-in styles; it equals the eight styles CreateDefaultStyles builds and the
    /// literal 8 used below as the built-in boundary.
    /// </summary>
    internal const int LabelStyleCount = 8;

    /// <summary>
    /// Key of the style to show as selected, compared by IsSelected.
    /// </summary>
    private string selectedStyleName;

    private StyledToolbar toolbar;

    private NCommand importCommand;

    private NCommand addCommand;

    private NCommand editCommand;

    private NCommand deleteCommand;

    private NRadioButton styleRadioButton;

    private NRadioButton fieldRadioButton;

    private NComboBox fieldComboBox;

    /// <summary>
    /// Chooses between the node and link label field, and between their layers.
    /// </summary>
    private bool isNodeLabel;

    /// <summary>
    /// When null, the field controls are not added, and LoadLabelFields and SaveLabelField do
    /// nothing.
    /// </summary>
    private ProfileProperties profileProperties;

    /// <summary>
    /// The label style picker of the profile: the style gallery (built-in styles first), the
    /// commands to import, add, edit and delete custom styles and, when the profile's properties
    /// are given, the choice of a layer field as label instead of a style. A click only selects a
    /// style; OK accepts it.
    /// </summary>
    public StyleSelectorForm(System.Windows.Forms.Design.IWindowsFormsEditorService editorService, NPopup popup, StyleInfo style, int styleIndex, bool isNode, ProfileProperties properties)
        : base(editorService, popup, style, ColumnCount, RowCount)
    {
        isNodeLabel = isNode;
        profileProperties = properties;
        acceptOnClick = false;
        StyleInfo[] styles = GetStyles();
        // An explicit style wins over the index, and an index outside the style list leaves the
        // name null, so IsSelected matches nothing.
        if (style != null)
        {
            selectedStyleName = style.key;
        }
        else if (styles != null && styleIndex >= 0 && styleIndex < styles.Length)
        {
            selectedStyleName = styles[styleIndex].key;
        }
        // The handlers object holds both the form and the popup, so button and gallery events can
        // close both and reach the private commands.
        StyleSelectorHandlers handlers = new StyleSelectorHandlers { form = this, popup = popup };
        importCommand = new NCommand();
        importCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.openProject24;
        importCommand.Properties.TooltipText = Localizer2.GetLocalizedString("7367");
        importCommand.Click += new CommandEventHandler(importCommand_Click);
        addCommand = new NCommand();
        addCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.add24;
        addCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1162");
        addCommand.Click += new CommandEventHandler(addCommand_Click);
        editCommand = new NCommand();
        editCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.edit16;
        editCommand.Properties.TooltipText = Localizer2.GetLocalizedString("599");
        editCommand.Click += new CommandEventHandler(editCommand_Click);
        deleteCommand = new NCommand();
        deleteCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.remove16;
        deleteCommand.Properties.TooltipText = Localizer2.GetLocalizedString("35");
        deleteCommand.Click += new CommandEventHandler(deleteCommand_Click);
        toolbar = new StyledToolbar();
        toolbar.HasGripper = false;
        toolbar.ImageSize = new Size(16, 16);
        toolbar.Commands.AddRange(new NCommand[] { importCommand, addCommand, editCommand, deleteCommand });
        // The toolbar sits right under the gallery, and every later control is stacked down from
        // its bottom with a 4 pixel gap.
        toolbar.Location = new Point(0, lstIcons.Bottom);
        Controls.Add(toolbar);
        int top = toolbar.Bottom + 4;
        styleRadioButton = new NRadioButton();
        fieldRadioButton = new NRadioButton();
        fieldComboBox = new NComboBox();
        // Without properties, top stays at the toolbar bottom plus 4 and the OK and Close buttons
        // sit directly there.
        if (properties != null)
        {
            styleRadioButton.Location = new Point(4, top);
            styleRadioButton.Checked = true;
            styleRadioButton.CheckedChanged += new EventHandler(styleRadioButton_CheckedChanged);
            fieldRadioButton.Location = new Point(4, styleRadioButton.Bottom + 2);
            fieldRadioButton.CheckedChanged += new EventHandler(fieldRadioButton_CheckedChanged);
            fieldComboBox.Location = new Point(fieldRadioButton.Right + 4, fieldRadioButton.Top);
            // The combo stretches to 4 pixels short of the gallery's right edge, but is never
            // narrower than 60.
            fieldComboBox.Width = Math.Max(60, lstIcons.Width - fieldComboBox.Left - 4);
            // It stays disabled until the field radio button is checked; both CheckedChanged
            // handlers keep it in step.
            fieldComboBox.Enabled = false;
            Controls.Add(styleRadioButton);
            Controls.Add(fieldRadioButton);
            Controls.Add(fieldComboBox);
            top = fieldComboBox.Bottom + 4;
        }
        NButton okButton = new NButton();
        okButton.Text = Localizer2.GetLocalizedString("4");
        okButton.Click += new EventHandler(handlers.OnOkClick);
        NButton closeButton = new NButton();
        closeButton.Text = Localizer2.GetLocalizedString("168");
        closeButton.Click += new EventHandler(handlers.OnCloseClick);
        // Close is right-aligned to the gallery width, and OK sits 4 pixels to its left on the
        // same row.
        closeButton.Location = new Point(lstIcons.Width - closeButton.Width - 4, top);
        okButton.Location = new Point(closeButton.Left - okButton.Width - 4, top);
        Controls.Add(okButton);
        Controls.Add(closeButton);
        lstIcons.ItemSelectionChanged += new NGalleryItemSelectionChangedEventHandler(handlers.OnSelectionChanged);
        // The gallery is filled before the buttons are updated so that the selection from
        // IsSelected exists; with no selection, index 0 is passed, which disables edit and delete.
        FillGallery();
        handlers.UpdateButtons(lstIcons.SelectedItems.Length == 0 ? 0 : lstIcons.SelectedItems[0].Index);
        // Runs after the radio buttons and combo exist, because it checks them and fills the
        // combo.
        LoadLabelFields();
        // The client area is as wide as the gallery and ends 4 pixels below the Close button.
        ClientSize = new Size(lstIcons.Width, closeButton.Bottom + 4);
    }

    /// <summary>The help page of the label styles.</summary>
    internal int GetHelpPage()
    {
        return 0;
    }

    private void importCommand_Click(object sender, CommandEventArgs e)
    {
        FormMain form = AppContext.MainForm;
        try
        {
            // The command's tooltip text doubles as the open dialog's title.
            if (FileDialogs.ShowOpenFileDialog(importCommand.Properties.TooltipText, null, ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("2094"), false), null, form, out string fileName, false))
            {
                ProjectFile projectFile = new ProjectFile(fileName, false);
                if (System.IO.File.Exists(projectFile.DatabasePath))
                {
                    // Styles are read from the chosen project's database, and the import dialog
                    // only opens when at least one style comes back.
                    List<StyleInfo> styles = projectFile.LoadReports();
                    if (styles != null && styles.Count != 0)
                    {
                        FormImportCustomStyle importForm = new FormImportCustomStyle(styles);
                        importForm.Owner = form;
                        if (importForm.ShowDialog() == DialogResult.OK && importForm.SelectedItems.Length != 0)
                        {
                            ProfileView profileView = form.HydraulicPanel;
                            // The loaded list is reused: it is cleared and refilled with the
                            // panel's current styles followed by the chosen imports, so imported
                            // styles are appended after all existing ones.
                            styles.Clear();
                            styles.AddRange(profileView.GetStyles());
                            styles.AddRange(importForm.SelectedItems);
                            profileView.LoadStyles(styles);
                            // The gallery is refilled so it shows the styles just loaded into the
                            // panel.
                            FillGallery();
                            form.gclass1_0.RequestRefresh();
                        }
                    }
                    else
                    {
                        // An empty style list and a missing database show the same message.
                        FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("10761"), projectFile.ProjectName), MessageBoxIcon.Hand);
                        return;
                    }
                }
                else
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("10761"), projectFile.ProjectName), MessageBoxIcon.Hand);
                }
            }
        }
        catch (Exception exception)
        {
            // Any exception from reading the project or loading styles is shown in an error dialog
            // instead of propagating.
            AppHelpers.ShowErrorDialog(exception, null);
        }
    }

    private void addCommand_Click(object sender, CommandEventArgs e)
    {
        EditStyle editStyle = new EditStyle(null);
        if (AppContext.MainForm.HydraulicPanel.TopLevelControl is Form owner)
        {
            editStyle.Owner = owner;
        }
        editStyle.ShowDialog();
        if (editStyle.DialogResult == DialogResult.OK)
        {
            StyleInfo style = editStyle.GetLabelStyle();
            // The key numbers the new style after the current item count: with 8 built-in and 2
            // custom items, it becomes Style11.
            style.key = "Style" + (lstIcons.Items.Count + 1);
            NGalleryItem nGalleryItem = CreateGalleryItem(style, null);
            AddAndSelectItem(nGalleryItem);
            // Saving follows the gallery update, because the saved list is read back from the
            // gallery items.
            SaveCustomStyles();
        }
    }

    private void SaveCustomStyles()
    {
        FormMain fm = AppContext.MainForm;
        // Requests a refresh through gclass1_0 before the profile styles are reloaded.
        fm.gclass1_0.RequestRefresh();
        List<StyleInfo> customStyles = GetCustomStyles();
        // Defaults are rebuilt on each save, and the custom items are appended in gallery order.
        List<StyleInfo> styles = CreateDefaultStyles();
        styles.AddRange(customStyles);
        fm.HydraulicPanel.LoadStyles(styles);
        fm.HydraulicPanel.RefreshProfilePanel();
    }

    private List<StyleInfo> GetCustomStyles()
    {
        List<StyleInfo> customStyles = new List<StyleInfo>();
        // Starts at 8 to skip the built-in items; only items whose label tag holds a StyleInfo are
        // collected.
        for (int i = 8; i < lstIcons.Items.Count; i++)
        {
            NGalleryItem nGalleryItem = lstIcons.Items[i];
            if (nGalleryItem != null && nGalleryItem.Label.Tag is StyleInfo item)
            {
                customStyles.Add(item);
            }
        }
        return customStyles;
    }

    private void editCommand_Click(object sender, CommandEventArgs e)
    {
        NGalleryItem[] selectedItems = lstIcons.SelectedItems;
        if (selectedItems.Length == 1)
        {
            NGalleryItem nGalleryItem = selectedItems[0];
            // Built-in items cannot be edited; only a single selected custom item opens the
            // dialog.
            if (nGalleryItem.Index < 8) return;
            StyleInfo style = nGalleryItem.Label.Tag as StyleInfo;
            if (style != null)
            {
                EditStyle editStyle = new EditStyle(style);
                if (AppContext.MainForm.HydraulicPanel.TopLevelControl is Form owner)
                {
                    editStyle.Owner = owner;
                }
                editStyle.ShowDialog();
                if (editStyle.DialogResult == DialogResult.OK)
                {
                    // After OK, the item is redrawn from the style and the whole custom list is
                    // saved again.
                    ShowStyleOnItem(nGalleryItem, style, null);
                    SaveCustomStyles();
                }
            }
        }
    }

    private void deleteCommand_Click(object sender, CommandEventArgs e)
    {
        NGalleryItem[] selectedItems = lstIcons.SelectedItems;
        if (selectedItems.Length == 1)
        {
            NGalleryItem nGalleryItem = selectedItems[0];
            // Only custom items past the built-in boundary can be deleted, and only after the user
            // confirms with Yes on a message that shows the style key.
            if (nGalleryItem.Index >= 8)
            {
                StyleInfo style = nGalleryItem.Label.Tag as StyleInfo;
                if (style != null && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1303"), style.key), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
                {
                    lstIcons.Items.Remove(nGalleryItem);
                    // The item is removed before saving, so the saved list no longer holds it.
                    SaveCustomStyles();
                }
            }
        }
    }

    private void LoadLabelFields()
    {
        ProfileProperties properties = profileProperties;
        if (properties == null)
        {
            return;
        }
        string currentField;
        Dictionary<string, string> fields;
        if (isNodeLabel)
        {
            currentField = properties.NodeLabelStyleField;
            // The layer searched depends on the engine: nodes use ObjectGroupNames[0] under EPANET
            // and ObjectTypeNames[1] otherwise.
            fields = ((!AppContext.MainForm.IsEpanetEngine()) ? GetStringFields(AppConstants.ObjectTypeNames[1]) : GetStringFields(ModelConstants.ObjectGroupNames[0]));
        }
        else
        {
            currentField = properties.LinkLabelStyleField;
            // Links use ObjectTypeNames[5] under SWMM and ObjectGroupNames[3] otherwise.
            fields = ((!AppContext.MainForm.IsSwmmEngine()) ? GetStringFields(ModelConstants.ObjectGroupNames[3]) : GetStringFields(AppConstants.ObjectTypeNames[5]));
        }
        foreach (string key in fields.Keys)
        {
            fieldComboBox.Items.Add(key);
        }
        // A stored field checks the field radio even if no combo item matches it; in that case the
        // selection stays at -1 and OK asks for a field.
        if (!string.IsNullOrEmpty(currentField))
        {
            fieldRadioButton.Checked = true;
            int i = 0;
            while (i < fieldComboBox.Items.Count)
            {
                // Matching ignores case and surrounding spaces, so " Name" matches "NAME".
                if (AppHelpers.EqualsIgnoreCaseTrimmed(fieldComboBox.Items[i].Text, currentField))
                {
                    fieldComboBox.SelectedIndex = i;
                    break;
                }
                i++;
            }
        }
        else
        {
            styleRadioButton.Checked = true;
        }
        // The gallery is resized after the field controls are filled.
        SizeGallery();
    }

    private Dictionary<string, string> GetStringFields(string layerName)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        // A name with no matching layer gives an empty field list.
        TGIS_LayerVector layer = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(layerName);
        if (layer == null)
        {
            return fields;
        }
        Dictionary<string, string> catalogFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        // The catalog map is inverted so its values become keys, and any layer field named like a
        // catalog value is left out.
        Dictionary<string, string> excluded = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        FieldCatalog.GetLayerFieldNames(layer, ref catalogFields, true);
        foreach (KeyValuePair<string, string> item in catalogFields)
        {
            excluded.Add(item.Value, item.Key);
        }
        for (int i = 0; i < layer.Fields.Count; i++)
        {
            TGIS_FieldInfo fieldInfo = layer.FieldInfo(i);
            // Deleted and non-string fields are skipped, and the case-insensitive dictionary keeps
            // one entry for names that differ only in case.
            if (!fieldInfo.Deleted && fieldInfo.FieldType == TGIS_FieldType.String && !excluded.ContainsKey(fieldInfo.Name) && !fields.ContainsKey(fieldInfo.Name))
            {
                fields.Add(fieldInfo.Name, fieldInfo.Name);
            }
        }
        return fields;
    }

    private void SaveLabelField()
    {
        // Without a combo selection, nothing is written and the stored field stays as it was.
        if (fieldComboBox.SelectedIndex == -1)
        {
            return;
        }
        string fieldName = fieldComboBox.SelectedItem.ToString();
        ProfileProperties properties = profileProperties;
        if (properties != null)
        {
            if (isNodeLabel)
            {
                // Node mode writes NodeLabelStyleField and link mode writes LinkLabelStyleField.
                properties.NodeLabelStyleField = fieldName;
            }
            else
            {
                properties.LinkLabelStyleField = fieldName;
            }
        }
    }

    private void fieldRadioButton_CheckedChanged(object sender, EventArgs e)
    {
        fieldComboBox.Enabled = fieldRadioButton.Checked;
    }

    private void styleRadioButton_CheckedChanged(object sender, EventArgs e)
    {
        // Both handlers use the field radio's state, so the combo follows it no matter which
        // button raised the event.
        fieldComboBox.Enabled = fieldRadioButton.Checked;
    }

    protected override bool IsSelected(StyleInfo style)
    {
        if (style == null)
        {
            return false;
        }
        // Styles are matched by key alone, so two styles with the same key would both show as
        // selected.
        return style.key == selectedStyleName;
    }

    public override StyleInfo[] GetStyles()
    {
        // The gallery lists the panel's current styles, which after any save are the defaults
        // followed by the custom styles.
        return AppContext.MainForm.HydraulicPanel.GetStyles();
    }

    public static List<StyleInfo> CreateDefaultStyles()
    {
        int index = 0;
        List<StyleInfo> list = new List<StyleInfo>();
        TShape[] shapes = new TShape[9]
        {
            TShape.None,
            TShape.ProfileLabel,
            TShape.CalloutA,
            TShape.CalloutA,
            TShape.CalloutA,
            TShape.CalloutA,
            TShape.Callout,
            TShape.CalloutRounded,
            TShape.CalloutRounded
        };
        bool[] array2 = new bool[9]
        {
            false,
            false,
            true,
            true,
            false,
            false,
            false,
            false,
            false
        };
        ArrowType[] arrows = new ArrowType[9]
        {
            ArrowType.None,
            ArrowType.Equilateral,
            ArrowType.None,
            ArrowType.Equilateral,
            ArrowType.None,
            ArrowType.Equilateral,
            ArrowType.Equilateral,
            ArrowType.Equilateral,
            ArrowType.Equilateral
        };
        string[] names = new string[9]
        {
            Localizer2.GetLocalizedString("202"),
            Localizer2.GetLocalizedString("462"),
            Localizer2.GetLocalizedString("10953"),
            Localizer2.GetLocalizedString("10954"),
            Localizer2.GetLocalizedString("10955"),
            Localizer2.GetLocalizedString("10956"),
            Localizer2.GetLocalizedString("10945"),
            Localizer2.GetLocalizedString("10931"),
            Localizer2.GetLocalizedString("10931")
        };
        TBorderStyle[] borders = new TBorderStyle[9]
        {
            TBorderStyle.None,
            TBorderStyle.None,
            TBorderStyle.Solid,
            TBorderStyle.Solid,
            TBorderStyle.Solid,
            TBorderStyle.Solid,
            TBorderStyle.Solid,
            TBorderStyle.Solid,
            TBorderStyle.Solid
        };
        Color windowColor = NUIManager.Palette.Window;
        Color[] backColors = new Color[8]
        {
            Color.Transparent,
            Color.Transparent,
            windowColor,
            windowColor,
            windowColor,
            windowColor,
            windowColor,
            windowColor
        };
        Color[] array7 = new Color[9]
        {
            Color.Black,
            Color.Black,
            Color.Black,
            Color.Black,
            Color.Black,
            Color.Black,
            Color.Black,
            Color.Black,
            Color.White
        };
        // The loop runs over backColors, so it builds eight styles, Style1 to Style8; all of them
        // share a black border, centered text, a 7 point font and no drop shadow.
        for (index = 0; index < backColors.Length; index++)
        {
            StyleInfo style = new StyleInfo();
            style.key = "Style" + (index + 1);
            style.SetName(names[index]);
            style.textColor = array7[index];
            style.borderColor = Color.Black;
            style.backColor = backColors[index];
            style.dropShadow = false;
            style.SetShape(shapes[index]);
            style.borderStyle = borders[index];
            style.horizontalAlignment = HorizontalAlignment.Center;
            style.verticalAlignment = VAlign.Middle;
            style.font = new Font("Microsoft Sans Serif", 7f);
            style.transparent = false;
            style.bool_2 = true;
            style.verticalLeader = array2[index];
            style.arrowType = arrows[index];
            list.Add(style);
        }
        return list;
    }

    private sealed class StyleSelectorHandlers
    {
        public StyleSelectorForm form;

        public NPopup popup;

        /// <summary>
        /// Items below index 8 are built-in, so edit and delete are disabled for them and enabled
        /// for every custom item.
        /// </summary>
        internal void UpdateButtons(int index)
        {
            if (index < 8)
            {
                form.editCommand.Enabled = false;
                form.deleteCommand.Enabled = false;
                return;
            }
            form.editCommand.Enabled = true;
            form.deleteCommand.Enabled = true;
        }

        internal void OnSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
        {
            UpdateButtons(e.Item.Index);
        }

        /// <summary>
        /// Closes the form and also any popup hosting it.
        /// </summary>
        internal void OnCloseClick(object sender, EventArgs e)
        {
            form.Close();
            popup?.Close();
        }

        internal void OnOkClick(object sender, EventArgs e)
        {
            // In field mode, OK needs a chosen field; otherwise a message built from the radio's
            // text is shown and the form stays open.
            if (form.fieldRadioButton.Checked)
            {
                if (form.fieldComboBox.SelectedIndex == -1)
                {
                    FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(form.fieldRadioButton.Text), MessageBoxIcon.Hand);
                    return;
                }
                form.SaveLabelField();
                form.Close();
                popup?.Close();
                return;
            }
            // In style mode, a gallery selection is required; AcceptStyle then takes it and the
            // popup closes.
            StyleInfo style = form.GetSelectedGalleryStyle();
            if (style == null)
            {
                FormMessage.ShowTextWithIcon(AppHelpers.FormatTitle(form.styleRadioButton.Text), MessageBoxIcon.Hand);
                return;
            }
            form.AcceptStyle(style);
            popup?.Close();
        }
    }
}
