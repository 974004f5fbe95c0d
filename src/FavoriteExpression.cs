/*
 * Popup that names the current expression and keeps it as a favorite: one text file per favorite
 * in the application-data Expressions folder, named after the favorite. The constructor lays out
 * the controls and shows the expression read-only. ShowFavorite must be called next: it fills the
 * name list from existing files, builds the grid of bracketed attributes with their units, and
 * loads an existing favorite's settings. Save writes the file through TExpressionFavorite and
 * raises the saved event. In rename mode Save only records SelectedName. Static helpers load,
 * rename and delete the same files by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.LyrProp;
using PCSWMM.User_Controls;
using PCSWMM.Utility;
using TatukGIS.NDK;

public class FavoriteExpression : MyPopup
{
    private const string FileExtension = ".txt";
    private string attributeName;
    private string expressionText;
    private TGIS_LayerVector layer;
    /// <summary>
    /// Subscribers added through AddSaved; called once after each successful save, with the saved
    /// favorite in a FavoriteSavedEventArgs.
    /// </summary>
    private EventHandler savedHandler;
    /// <summary>
    /// Set only in rename mode, to the name typed when Save is clicked; closing the popup any other
    /// way leaves it unchanged.
    /// </summary>
    internal string SelectedName;
    /// <summary>
    /// When true, Save writes no file and raises no event, and both checkboxes are disabled.
    /// </summary>
    private bool renameOnly;
    private IContainer components;
    private NButton btnSave;
    private NButton btnClose;
    private RichTextBox txtExpression;
    private Label lblExpression;
    private ComboBoxWithDefaultText cmbName;
    private Label lblName;
    private NCheckBox chkSelectOnly;
    private NCheckBox chkUseUnits;
    private ScrollableDataGridView grid;

    [System.Runtime.CompilerServices.SpecialName]
    public void AddSaved(EventHandler handlerToAdd)
    {
        // Lock-free add: combine with the delegate read, and swap it in only if the field still
        // holds that same delegate. Otherwise retry with the newer value, so a subscription made
        // at the same time on another thread is not lost.
        EventHandler left = savedHandler;
        EventHandler handler;
        do
        {
            handler = left;
            EventHandler value = (EventHandler) Delegate.Combine(handler, handlerToAdd);
            left = System.Threading.Interlocked.CompareExchange(ref savedHandler, value, handler);
        }
        while (left != handler);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void RemoveSaved(EventHandler handlerToRemove)
    {
        // Same compare-and-retry loop as AddSaved, with Delegate.Remove; removing a handler that
        // was never added leaves the list as it was.
        EventHandler left = savedHandler;
        EventHandler handler;
        do
        {
            handler = left;
            EventHandler value = (EventHandler) Delegate.Remove(handler, handlerToRemove);
            left = System.Threading.Interlocked.CompareExchange(ref savedHandler, value, handler);
        }
        while (left != handler);
    }

    /// <summary>
    /// isRename only changes the title, disables the two checkboxes and makes Save record a name
    /// instead of writing a file.
    /// </summary>
    public FavoriteExpression(string attribute, string expression, TGIS_LayerVector vectorLayer, bool isRename)
    {
        HelpIndex = 202;
        attributeName = attribute;
        expressionText = expression;
        layer = vectorLayer;
        renameOnly = isRename;
        InitializeComponent_1();
        cmbName.Editable = true;
        FormMain.ApplyButtonTheme(this);
        lblName.Text = Localizer2.GetLocalizedString("22");
        lblExpression.Text = Localizer2.GetLocalizedString("8595");
        btnSave.Text = Localizer2.GetLocalizedString("6314");
        btnClose.Text = Localizer2.GetLocalizedString("3");
        if (isRename)
        {
            Title = Localizer2.GetLocalizedString("5952");
        }
        else
        {
            Title = Localizer2.GetLocalizedString("324");
        }
        chkUseUnits.Text = Localizer2.GetLocalizedString("2138");
        chkSelectOnly.Renderer.StringFormat.Alignment = StringAlignment.Near;
        // The select-only caption shows the field's display string when the field has a long name,
        // and the raw attribute name otherwise, including when no such field exists.
        TField tField = TField.FindField(vectorLayer, attribute);
        string text;
        if (tField != null && !string.IsNullOrEmpty(tField.LongName))
        {
            text = tField.ToString();
        }
        else
        {
            text = attribute;
        }
        chkSelectOnly.Text = string.Format(Localizer2.GetLocalizedString("5959"), text);
        // Checkbox sizes are fixed here, before their Bounds are read below for the layout.
        AppHelpers.ResizeCheckAndRadioButtons(this);
        // Buttons sit 6 pixels below the expression box. Their right edge is the largest of the
        // units checkbox's right edge, the grid's right edge plus 12, and the select-only
        // checkbox's right edge; only the last case widens the grid. Example: a grid at X 313 and
        // checkbox edges 528 and 560 give 560. The grid becomes 560-313-12 = 235 wide, Close sits
        // at 485 and Save at 485-6-75 = 404.
        int yy = txtExpression.Bounds.Bottom + 6;
        int num = chkUseUnits.Bounds.Right;
        if (num < grid.Bounds.Right + 12)
        {
            num = grid.Bounds.Right + 12;
        }
        if (num < chkSelectOnly.Bounds.Right)
        {
            num = chkSelectOnly.Bounds.Right;
            grid.Width = num - grid.Location.X - 12;
        }
        num -= btnClose.Width;
        btnClose.Location = new Point(num, yy);
        num -= 6 + btnSave.Width;
        btnSave.Location = new Point(num, yy);
        // The client area ends 9 pixels past the Close button, so the popup's size follows the
        // computed layout, not the designer size.
        this.ClientSize = new Size(btnClose.Bounds.Right + 9, btnClose.Bounds.Bottom + 9);
        btnSave.Click += this.btnSave_Click;
        btnClose.Click += this.btnClose_Click;
        NUIManager.ApplyPalette(this);
        this.BackColor = NUIManager.Palette.Control;
        FormRestructure.WrapInPanel(txtExpression);
        // After wrapping, the box's parent is the panel. The panel takes the box's color, and the
        // borderless box is inset 8 pixels at the top and 8 at the bottom inside it.
        Control parent = txtExpression.Parent;
        parent.BackColor = txtExpression.BackColor;
        txtExpression.RightMargin = txtExpression.Width - 8;
        txtExpression.BorderStyle = BorderStyle.None;
        txtExpression.Dock = DockStyle.None;
        txtExpression.Location = new Point(0, 8);
        txtExpression.Height = parent.Height - 16;
        txtExpression.Font = new Font("Courier New", 9f);
        txtExpression.ReadOnly = true;
        // The expression is display-only: read-only, disabled, and in a fixed-width font.
        FormReplace.SetRichText(txtExpression, expression);
        txtExpression.Enabled = false;
        // Set again after Enabled = false, so the panel matches the box's color as it is once
        // disabled.
        parent.BackColor = txtExpression.BackColor;
        if (isRename)
        {
            chkSelectOnly.Enabled = false;
            chkUseUnits.Enabled = false;
        }
    }

    /// <summary>
    /// Each .txt file in the Expressions folder becomes one favorite, except files whose load
    /// leaves Expression null. Any exception shows an error dialog and stops the scan. Favorites
    /// added before the failure stay in the list.
    /// </summary>
    internal static void LoadFavorites(List<TExpressionFavorite> favorites)
    {
        try
        {
            string[] files = Directory.GetFiles(FavoriteExpression.GetExpressionsFolder(), "*.txt");
            for (int i = 0; i < files.Length; i++)
            {
                TExpressionFavorite tExpressionFavorite = new TExpressionFavorite();
                tExpressionFavorite.LoadFile(files[i]);
                if (tExpressionFavorite.Expression != null)
                {
                    favorites.Add(tExpressionFavorite);
                }
            }
        }
        catch (Exception ep)
        {
            AppHelpers.ShowErrorDialog(ep, null);
        }
    }

    /// <summary>
    /// Must follow the constructor. It stores the owner popup, lists existing favorite names,
    /// builds the units grid from the expression, and, when favorite is non-null, copies that
    /// favorite's name and both flags into the controls.
    /// </summary>
    internal void ShowFavorite(NPopup ownerPopup, TExpressionFavorite favorite)
    {
        this.popup = ownerPopup;
        try
        {
            // The name box offers every existing favorite, so the user can pick a name to
            // overwrite.
            string[] files = Directory.GetFiles(FavoriteExpression.GetExpressionsFolder(), "*.txt");
            for (int i = 0; i < files.Length; i++)
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(files[i]);
                cmbName.Items.Add(fileNameWithoutExtension);
            }
            this.grid.Columns.Add("col1", Localizer2.GetLocalizedString("108"));
            this.grid.Columns.Add("col2", Localizer2.GetLocalizedString("3191"));
            AppHelpers.StyleGridWithHeader(this.grid, 32);
            this.grid.ScrollBars = ScrollBars.Vertical;
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.AllowUserToOrderColumns = false;
            this.grid.AllowUserToResizeColumns = false;
            this.grid.AllowUserToResizeRows = false;
            this.grid.RowHeadersVisible = false;
            this.grid.ReadOnly = true;
            this.grid.BackgroundColor = this.BackColor;
            this.grid.Columns[0].DefaultCellStyle.BackColor = this.BackColor;
            this.grid.Columns[1].DefaultCellStyle.BackColor = this.BackColor;
            this.grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.grid.MultiSelect = false;
            this.grid.TabStop = false;
            // Maps each attribute name written in square brackets to its first position, ignoring
            // case. For example, "[Slope]*2+[slope]" gives one key, "Slope".
            Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            string expression = expressionText;
            if (expression != null)
            {
                var num = expression.IndexOf('[');
                while (num >= 0)
                {
                    var endIndex = expression.IndexOf(']', num + 1);
                    // IndexOf returns -1 when no ']' follows, the only way endIndex can fall below
                    // num. The method then returns here, before the grid is sized and before the
                    // favorite's values are applied.
                    if (endIndex < num)
                    {
                        return;
                    }
                    string key = expression.Substring(num + 1, endIndex - num - 1);
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, num);
                    }
                    num = expression.IndexOf('[', num + 1);
                }
            }
            if (dictionary.Count > 0)
            {
                int index = 0;
                this.grid.Rows.Add(dictionary.Count);
                foreach (string text3 in dictionary.Keys)
                {
                    // The tag keeps the name exactly as written in the expression, and Save uses
                    // it as the key. Column 0 shows the field's display string when the layer has
                    // the field. Otherwise it shows the raw name, with an empty units cell.
                    this.grid.Rows[index].Tag = text3;
                    TField tfield = TField.FindField(this.layer, text3);
                    if (tfield == null)
                    {
                        this.grid.Rows[index].Cells[0].Value = text3;
                        this.grid.Rows[index].Cells[1].Value = null;
                    }
                    else
                    {
                        this.grid.Rows[index].Cells[0].Value = tfield.ToString();
                        this.grid.Rows[index].Cells[1].Value = tfield.Units;
                    }
                    index++;
                }
            }
            int num3;
            // Total content height is the header plus rows times the first row's height. When that
            // reaches the grid's height, rows overflow, and 18 pixels are taken off the usable
            // width.
            if (this.grid.Rows.Count > 0)
            {
                num3 = this.grid.Rows[0].Height * this.grid.Rows.Count;
            }
            else
            {
                num3 = 0;
            }
            num3 = this.grid.ColumnHeadersHeight + num3;
            if (num3 >= this.grid.Height)
            {
                num3 = this.grid.Width - 0x12;
            }
            else
            {
                num3 = this.grid.Width;
            }
            // The units column is at least 50 wide, and the name column gets the rest less 1. With
            // no overflow, a 197-wide grid and a 50-wide units column give a name column of
            // 197-50-1 = 146.
            this.grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            if (this.grid.Columns[1].Width < 50)
            {
                this.grid.Columns[1].Width = 50;
            }
            this.grid.Columns[0].Width = (num3 - this.grid.Columns[1].Width) - 1;
            this.grid.Enabled = false;
            // Hooked before the favorite's UseUnits is applied, so loading a favorite with units
            // on also enables the grid.
            this.chkUseUnits.CheckedChanged += this.chkUseUnits_CheckedChanged;
            if (favorite != null)
            {
                this.cmbName.Text = favorite.Name;
                this.chkSelectOnly.Checked = favorite.SelectAttributeOnly;
                this.chkUseUnits.Checked = favorite.UseUnits;
            }
        }
        catch (Exception ep)
        {
            AppHelpers.ShowErrorDialog(ep, null);
        }
    }

    private void chkUseUnits_CheckedChanged(object sender, EventArgs e)
    {
        // Tied to the checkbox's Enabled as well, so in rename mode the grid stays disabled even
        // when the favorite has units on.
        this.grid.Enabled = this.chkUseUnits.Checked && this.chkUseUnits.Enabled;
    }

    private static string GetExpressionsFolder()
    {
        // Called by every load, save, rename and delete. It creates the folder on first use, and
        // the name is appended directly to the application-data path.
        string directory = AppHelpers.GetAppDataDirectory() + "Expressions\\";
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        this.ClosePopup();
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            // An empty name shows a message and keeps the popup open with focus on the name box.
            if (string.IsNullOrEmpty(this.cmbName.Text))
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6316"), MessageBoxIcon.Hand);
                this.cmbName.Focus();
            }
            else
            {
                if (this.renameOnly)
                {
                    this.SelectedName = this.cmbName.Text;
                }
                else
                {
                    string fileName = FavoriteExpression.GetExpressionsFolder() + this.cmbName.Text + ".txt";
                    // An existing file with this name needs Yes to overwrite; any other answer
                    // returns with the popup still open.
                    if (File.Exists(fileName) && (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5217"), this.cmbName.Text), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes))
                    {
                        this.cmbName.Focus();
                        return;
                    }
                    else
                    {
                        TExpressionFavorite texpressionFavorite = new TExpressionFavorite
                        {
                            Name = this.cmbName.Text,
                            Expression = this.expressionText,
                            Attribute = this.attributeName,
                            SelectAttributeOnly = this.chkSelectOnly.Checked,
                            UseUnits = this.chkUseUnits.Checked
                        };
                        // With units on, each grid row stores its tagged attribute name and the
                        // unit text shown, with an empty string for a missing unit. Duplicate keys
                        // are skipped.
                        if (texpressionFavorite.UseUnits)
                        {
                            for (int i = 0; i < this.grid.Rows.Count; i++)
                            {
                                string key = this.grid.Rows[i].Tag.ToString();
                                if (!texpressionFavorite.AttrAndUnits.ContainsKey(key))
                                {
                                    string text;
                                    if (this.grid.Rows[i].Cells[1].Value == null)
                                    {
                                        text = string.Empty;
                                    }
                                    else
                                    {
                                        text = this.grid.Rows[i].Cells[1].Value.ToString();
                                    }
                                    texpressionFavorite.AttrAndUnits.Add(key, text);
                                }
                            }
                        }
                        // AttrUnits is set only when the layer has the main attribute as a field.
                        TField tfield = TField.FindField(this.layer, this.attributeName);
                        if (tfield != null)
                        {
                            texpressionFavorite.AttrUnits = tfield.Units;
                        }
                        texpressionFavorite.SaveFile(fileName);
                        // Subscribers are called only after SaveFile returns. If SaveFile throws,
                        // the catch shows the error, no event is raised, and the popup stays open.
                        if (this.savedHandler != null)
                        {
                            this.savedHandler(this, new FavoriteSavedEventArgs(texpressionFavorite));
                        }
                    }
                }
                // Reached both after a rename-mode Save and after a written file, but not after a
                // failed check or an exception.
                this.ClosePopup();
            }
        }
        catch (Exception ep)
        {
            AppHelpers.ShowErrorDialog(ep, null);
        }
    }

    /// <summary>
    /// Both names become full file paths in the Expressions folder. An existing target shows a
    /// message and returns false. Any exception from the move, such as a missing source file, shows
    /// an error dialog and also returns false. True only when the move completes.
    /// </summary>
    internal static bool RenameFavorite(string oldName, string newName)
    {
        try
        {
            string directory = FavoriteExpression.GetExpressionsFolder();
            oldName = directory + oldName + ".txt";
            newName = directory + newName + ".txt";
            if (File.Exists(newName))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("2388"), newName), MessageBoxIcon.Hand);
            }
            else
            {
                File.Move(oldName, newName);
                return true;
            }
        }
        catch (Exception ep)
        {
            AppHelpers.ShowErrorDialog(ep, null);
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the named file existed and was deleted; a missing file shows a
    /// message, and an exception shows an error dialog, both returning false.
    /// </summary>
    internal static bool DeleteFavorite(string name)
    {
        try
        {
            string fileName = FavoriteExpression.GetExpressionsFolder() + name + ".txt";
            if (!File.Exists(fileName))
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("376"), name), MessageBoxIcon.Hand);
            }
            else
            {
                File.Delete(fileName);
                return true;
            }
        }
        catch (Exception ep)
        {
            AppHelpers.ShowErrorDialog(ep, null);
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
    /// The texts set here are placeholders; the constructor replaces them with localized strings
    /// and recomputes button positions, grid width and popup size.
    /// </summary>
    private void InitializeComponent_1()
    {
        this.btnSave = new NButton();
        this.btnClose = new NButton();
        this.txtExpression = new RichTextBox();
        this.lblExpression = new Label();
        this.cmbName = new ComboBoxWithDefaultText();
        this.lblName = new Label();
        this.chkSelectOnly = new NCheckBox();
        this.chkUseUnits = new NCheckBox();
        this.grid = new ScrollableDataGridView();
        ((ISupportInitialize)this.grid).BeginInit();
        base.SuspendLayout();
        this.btnSave.Location = new Point(0xc9, 0x156);
        this.btnSave.Name = "btnSave";
        this.btnSave.Size = new Size(0x4b, 0x17);
        this.btnSave.TabIndex = 8;
        this.btnSave.Text = "View";
        // Cancel result on Close; its Click handler is hooked in the constructor.
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new Point(0x11a, 0x156);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new Size(0x4b, 0x17);
        this.btnClose.TabIndex = 9;
        this.btnClose.Text = "&Close";
        this.btnClose.UseVisualStyleBackColor = false;
        this.txtExpression.Location = new Point(0x12, 0x61);
        this.txtExpression.Name = "txtExpression";
        this.txtExpression.Size = new Size(0x102, 0xef);
        this.txtExpression.TabIndex = 2;
        this.txtExpression.Text = "";
        this.lblExpression.AutoSize = true;
        this.lblExpression.Location = new Point(0xf, 0x51);
        this.lblExpression.Name = "lblExpression";
        this.lblExpression.Size = new Size(0x3d, 13);
        this.lblExpression.TabIndex = 0x2b;
        this.lblExpression.Text = "Expression:";
        this.cmbName.DefaultText = null;
        this.cmbName.ListProperties.CheckBoxDataMember = "";
        this.cmbName.ListProperties.DataSource = null;
        this.cmbName.ListProperties.DisplayMember = "";
        this.cmbName.Location = new Point(0x12, 0x2f);
        this.cmbName.Name = "cmbName";
        this.cmbName.Size = new Size(0x102, 0x15);
        this.cmbName.TabIndex = 1;
        this.lblName.AutoSize = true;
        this.lblName.Location = new Point(0xf, 0x1f);
        this.lblName.Name = "lblName";
        this.lblName.Size = new Size(0x38, 13);
        this.lblName.TabIndex = 0x2a;
        this.lblName.Text = "Operation:";
        this.chkSelectOnly.ButtonProperties.BorderOffset = 2;
        this.chkSelectOnly.Location = new Point(0x11f, 0x30);
        this.chkSelectOnly.Name = "chkSelectOnly";
        this.chkSelectOnly.Size = new Size(0x113, 0x11);
        this.chkSelectOnly.TabIndex = 3;
        this.chkSelectOnly.Text = "This expression applies only to the Slope attribute";
        this.chkUseUnits.ButtonProperties.BorderOffset = 2;
        this.chkUseUnits.Location = new Point(0x11f, 0x61);
        this.chkUseUnits.Name = "chkUseUnits";
        this.chkUseUnits.Size = new Size(0xf1, 0x11);
        this.chkUseUnits.TabIndex = 4;
        this.chkUseUnits.Text = "This expression requires the current units";
        this.grid.Location = new Point(0x139, 0x7e);
        this.grid.Name = "grid";
        this.grid.Size = new Size(0xc5, 210);
        this.grid.TabIndex = 5;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.grid);
        base.Controls.Add(this.chkUseUnits);
        base.Controls.Add(this.txtExpression);
        base.Controls.Add(this.lblExpression);
        base.Controls.Add(this.cmbName);
        base.Controls.Add(this.lblName);
        base.Controls.Add(this.chkSelectOnly);
        base.Controls.Add(this.btnSave);
        base.Controls.Add(this.btnClose);
        base.Name = "FavoriteExpression";
        base.Size = new Size(700, 391);
        // Each control is moved to index 0 in turn, so the grid, moved last, ends up at the front
        // of the z-order.
        base.Controls.SetChildIndex(this.btnClose, 0);
        base.Controls.SetChildIndex(this.btnSave, 0);
        base.Controls.SetChildIndex(this.chkSelectOnly, 0);
        base.Controls.SetChildIndex(this.lblName, 0);
        base.Controls.SetChildIndex(this.cmbName, 0);
        base.Controls.SetChildIndex(this.lblExpression, 0);
        base.Controls.SetChildIndex(this.txtExpression, 0);
        base.Controls.SetChildIndex(this.chkUseUnits, 0);
        base.Controls.SetChildIndex(this.grid, 0);
        ((ISupportInitialize)this.grid).EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

}
