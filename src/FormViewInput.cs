/*
 * Shows the text of a model input file, paints it all red, then repaints green each section that
 * matches the sections chosen for import. A drop-down lists the section headers present in the
 * file and scrolls to the one picked. The Shown handler loads the file, builds the drop-down, then
 * maps each chosen section name to an item code and highlights the headers for that code. EPANET
 * codes go through LocateStructureBySWMMStatus and SWMM codes through the local switch. The
 * hasOrificesOrWeirs and hasPumps fields and the local hasXSections flag keep headers shared by
 * several object types from being painted more than once. The Resize handler lays the toolbar row
 * out from the right edge.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using Nevron.UI.WinForm.Controls;

public class FormViewInput : Form
{
    #region Data members

    // Data for displaying selected input file structs in a RichTextBox
    private const int MIN_WIDTH = 480;
    /// <summary>
    /// Below either minimum, Resize leaves the layout as it is.
    /// </summary>
    private const int MIN_HEIGHT = 430;

    string InputPath;
    /// <summary>
    /// Green, set in the constructor; it matches the green picBox swatch next to the notes label.
    /// </summary>
    Color textColor;
    List<string> sections;

    FormMain formMain;
    /// <summary>
    /// The header last picked in the drop-down, or the overview label; ChargeSearch uses it to
    /// restore the previous choice.
    /// </summary>
    string StructToSearch;
    /// <summary>
    /// Set once [VERTICES] has been painted, so later link types skip it.
    /// </summary>
    bool hasOrificesOrWeirs;
    /// <summary>
    /// Shared by LocateSWMMQuality and LocateStructure, so only the first call of either one paints
    /// its group of headers.
    /// </summary>
    bool hasPumps;
    #endregion

    #region Initial Methods

    public FormViewInput(FormMain MainForm, string InputPath, List<string> sections)
    {
        InitializeComponent();

        // Makes the form owned by the main form.
        base.Owner = MainForm;
        this.formMain = MainForm;
        this.InputPath = InputPath;
        this.sections = sections;
        textColor = Color.Green;

        //translate elements
        btnClose.Text = Localizer2.GetLocalizedString("199");
        optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("1687");
        lblNotes.Text = Localizer2.GetLocalizedString("1688");
        label1.Text = Localizer2.GetLocalizedString("1689");

        this.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("264"), false) + " " + Path.GetFileNameWithoutExtension(InputPath);
        this.btnClose.Renderer = new ButtonThemeRenderer(btnClose);
    }

    private void FormViewInput_Load(object sender, EventArgs e)
    {
        NUIManager.ApplyPalette(this);

        this.BackColor = NUIManager.Palette.Control;
        // Replaces the designer size on load; the Shown handler then centres the form at this
        // size.
        this.Size = new System.Drawing.Size(900, 660);
    }

    // Locates and highlights sections in text of input file for an EPANET object type
    private void LocateStructureBySWMMStatus(int status)
    {
        // Status is the item code of an EPANET section. Codes 0-2 add the node headers once
        // through LocateStructure, and 3-5 add [VERTICES] once. Codes 11 and above 13 paint
        // nothing.
        switch (status)
        {
            case 0: FindKeyword("[JUNCTIONS]"); FindKeyword("[DEMANDS]"); FindKeyword("[EMITTERS]"); LocateStructure(); break;
            case 1:
                {
                    FindKeyword("[RESERVOIRS]");
                    LocateStructure();
                    break;
                }
            case 2:
                {
                    FindKeyword("[TANKS]");
                    FindKeyword("[MIXING]");
                    LocateStructure();
                    break;
                }
            case 3:
                {
                    FindKeyword("[PIPES]");
                    FindKeyword("[REACTIONS]");
                    LocateVertices();
                    break;
                }
            case 4: FindKeyword("[PUMPS]"); FindKeyword("[STATUS]"); LocateVertices(); break;
            case 5:
                {
                    FindKeyword("[VALVES]");
                    FindKeyword("[STATUS]");
                    LocateVertices();
                    break;
                }
            case 6: FindKeyword("[PATTERNS]"); break;
            case 7: FindKeyword("[CURVES]"); break;
            case 8: FindKeyword("[OPTIONS]"); FindKeyword("[TIMES]"); FindKeyword("[ENERGY]"); FindKeyword("[REACTIONS]"); break;
            case 9: FindKeyword("[CONTROLS]"); break;
            case 10: FindKeyword("[RULES]"); break;
            case 12: FindKeyword("[TITLE]"); break;
            case 13: FindKeyword("[DEMANDS]"); break;
        }
    }

    // Highlights selected table in input file text depending on program status
    private void FormViewInput_Shown(object sender, EventArgs e)
    {
        int i;
        bool hasXSections = false;
        bool foundCurves = false;
        // Paints the form before the file is read and the wait cursor shows.
        this.Refresh();
        try
        {
            AppHelpers.ShowWaitCursor();
            try
            {
                // Centres on the primary screen's working area, for example (1920-900)/2 = 510;
                // any error here is ignored.
                int left = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
                int top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
                this.Location = new System.Drawing.Point(left, top);
            }
            catch { }

            string fileText = AppHelpers.ReadTextFile(InputPath);
            txtInput.Text = fileText;
            // Everything starts red, and FindKeyword later paints only the chosen sections green.
            txtInput.Select(0, fileText.Length);
            txtInput.SelectionColor = Color.Red;

            // Must follow loading, since ChargeSearch scans txtInput.Text.
            ChargeSearch(); // for top header search

            for (i = 0; i < sections.Count; i++)
            {
                int objectType = formMain.ProjectCtrl.GetItemCode(sections[i]);

                if (formMain.IsEpanetEngine())
                {
                    // EPANET sections skip the SWMM switch below.
                    LocateStructureBySWMMStatus(objectType);
                    continue;
                }

                switch (objectType)
                {
                    case 0: FindKeyword("[TITLE]"); break;
                    case 1: FindKeyword("[OPTIONS]"); FindKeyword("[FILES]"); break;
                    case 2: FindKeyword("[RAINGAGES]"); break;
                    case 3:
                        {
                            FindKeyword("[SUBCATCHMENTS]");
                            FindKeyword("[SUBAREAS]");
                            FindKeyword("[INFILTRATION]");
                            FindKeyword("[GROUNDWATER]");
                            FindKeyword("[COVERAGES]");
                            FindKeyword("[LOADINGS]");
                            FindKeyword("[Polygons]".ToUpper());
                            FindKeyword("[LID_USAGE]");
                            break;
                        }
                    case 4: FindKeyword("[JUNCTIONS]"); LocateSWMMQuality(); break;
                    case 5: FindKeyword("[OUTFALLS]"); LocateSWMMQuality(); break;
                    case 6: FindKeyword("[DIVIDERS]"); LocateSWMMQuality(); break;
                    case 7: FindKeyword("[STORAGE]"); LocateSWMMQuality(); break;
                    case 8:
                        {
                            FindKeyword("[CONDUITS]"); FindKeyword("[LOSSES]"); LocateVertices();
                            // [XSECTIONS] is shared by conduits, orifices and weirs, and is
                            // painted only for the first of them.
                            if (!hasXSections) { FindKeyword("[XSECTIONS]"); hasXSections = true; }
                            FindKeyword("[INLET_USAGE]");
                            break;
                        }
                    case 9: FindKeyword("[PUMPS]"); LocateVertices(); break;
                    case 10:
                        {
                            FindKeyword("[ORIFICES]"); LocateVertices();
                            if (hasXSections) break;
                            FindKeyword("[XSECTIONS]"); hasXSections = true;
                            break;
                        }
                    case 11:
                        {
                            FindKeyword("[WEIRS]"); LocateVertices();
                            if (hasXSections) break;
                            FindKeyword("[XSECTIONS]"); hasXSections = true;
                            break;
                        }
                    case 12: FindKeyword("[OUTLETS]"); LocateVertices(); break;
                    // All curve codes share one [CURVES] section, painted once.
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                        {
                            if (foundCurves == false){FindKeyword("[CURVES]");foundCurves = true;}
                            break;
                        }
                    case 22: FindKeyword("[TIMESERIES]"); break;
                    case 23: FindKeyword("[PATTERNS]"); break;
                    case 24: FindKeyword("[TRANSECTS]"); break;
                    case 25: FindKeyword("[HYDROGRAPHS]"); break;
                    case 26: FindKeyword("[POLLUTANTS]"); break;
                    case 27: FindKeyword("[LANDUSES]"); FindKeyword("[BUILDUP]"); FindKeyword("[WASHOFF]"); break;
                    case 28: FindKeyword("[AQUIFERS]"); break;
                    case 29: FindKeyword("[CONTROLS]"); break;
                    case 30:
                        {
                            FindKeyword("[EVAPORATION]");
                            FindKeyword("[TEMPERATURE]");
                            break;
                        }
                    case 31: FindKeyword("[SNOWPACKS]"); break;
                    case 35: FindKeyword("[STREETS]"); break;
                    case 36: FindKeyword("[INLETS]"); break;
                    default:
                        // A section equal to ProjectControl.DurationColumn maps to [LID_CONTROLS];
                        // other unknown codes paint nothing.
                        if (sections[i] == ProjectControl.DurationColumn) FindKeyword("[LID_CONTROLS]");
                        break;
                }
            }

            return;
        }
        catch (Exception x)
        {
            AppHelpers.ShowErrorDialog(x, null);
            return;
        }
        finally
        {
            AppHelpers.ResetCursor();
            // Runs on success or error, so the caret always returns to the start of the text.
            this.txtInput.SelectionStart = 0;
        }
    }

    // Highlights structures in text of input file depending on analysis engine
    private void LocateVertices()
    {
        if (hasOrificesOrWeirs)
            return;

        hasOrificesOrWeirs = true;
        FindKeyword("[VERTICES]");
    }

    private void LocateSWMMQuality()
    {
        if (hasPumps)
            return;

        hasPumps = true;
        FindKeyword("[TREATMENT]");
        FindKeyword("[INFLOWS]");
        FindKeyword("[DWF]");
        FindKeyword("[RDII]");
        FindKeyword("[COORDINATES]");
    }

    private void LocateStructure()
    {
        if (hasPumps)
            return;

        hasPumps = true;
        FindKeyword("[QUALITY]");
        FindKeyword("[SOURCES]");
        FindKeyword("[COORDINATES]");
    }

    // Selects portion of input file such that its text is highlighted
    private void FindKeyword(string Structure)
    {
        // Paints from the header up to the next '[' anywhere after it, or to the end of the text.
        // For example, a header at 100 with the next '[' at 250 selects 150 characters. The search
        // is case-sensitive and only the first occurrence is used.
        int ind1, ind2, strlen;
        string ptxtInput = txtInput.Text;

        ind1 = ptxtInput.IndexOf(Structure);

        if (ind1 < 0)
            return;

        ind2 = ind1;
        strlen = ptxtInput.Length;
        // Starting two characters in skips the header's own opening bracket.
        ind1 = ptxtInput.IndexOf('[', ind2 + 2);

        if (ind1 < 0)
            ind1 = strlen; // Don't go past last section of file

        // A selection is made only when the end lies past the start.
        if (ind1 <= ind2)
            return;
        else
            txtInput.Select(ind2, (ind1 - ind2));

        txtInput.SelectionColor = textColor;
    }
    #endregion

    #region Top Section Search

    // Fills in search criteria of toolbar's drop-down for detecting text in input file
    private void ChargeSearch()
    {
        // Rebuilds the drop-down with the overview item first, then one item for each header found
        // anywhere in the text, ignoring case. The header and display arrays are read at the same
        // index, so the display array needs an entry for each header. Each item's Tag keeps the
        // header string.
        int i;

        string inputText = txtInput.Text;
        string[] strvalES = GetSegmentsToFindES();
        string[] strviewES = GetVisibleSegmentsES();

        optionsPopupCommand.Commands.Clear();

        //adds complete model to top search
        NCommand command = new NCommand();
        command.Properties.Text = StatusDetail.OverviewLabel();
        command.Properties.Style = CommandStyle.Text;
        command.Click += new CommandEventHandler(OverviewCommand_Click);
        optionsPopupCommand.Commands.Add(command);

        // Marks the overview item if it was the previous choice; a header match further down
        // replaces this Tag.
        if (StructToSearch == StatusDetail.OverviewLabel())
            optionsPopupCommand.Properties.Tag = StatusDetail.OverviewLabel();

        // With empty text, only the overview item is offered.
        if (string.IsNullOrEmpty(inputText))
            return;

        // loop through input sections
        for (i = 0; i < strvalES.Length; i++)
        {
            if (inputText.IndexOf(strvalES[i], StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                command = new NCommand();
                command.Properties.Text = strviewES[i];
                command.Properties.Tag = strvalES[i];
                command.Properties.Style = CommandStyle.Text;
                command.Click += new CommandEventHandler(optionsPopupCommand_Click);
                optionsPopupCommand.Commands.Add(command);

                // Set default selection to structure searched before
                if (!string.IsNullOrEmpty(StructToSearch) && AppHelpers.EqualsIgnoreCaseTrimmed(StructToSearch, strvalES[i]))
                    optionsPopupCommand.Properties.Tag = strvalES[i];
            }
        }
    }

    // sections for top search toolbar by analysis engine
    private string[] GetSegmentsToFindES()
    {
        // The header set follows the active engine, and GetVisibleSegmentsES must return names in
        // the same order.
        if (formMain.IsEpanetEngine())
            return ModelConstants.SectionHeaders;
        else
            return AppConstants.SectionHeaders;
    }

    // names of sections by analysis engine
    private string[] GetVisibleSegmentsES()
    {
        if (formMain.IsEpanetEngine())
            return ModelConstants.SectionHeaderList();
        else
            return AppConstants.FieldNames();
    }

    // Scrolls to top of input file if user selects the complete model item
    private void OverviewCommand_Click(object sender, CommandEventArgs e)
    {
        optionsPopupCommand.Properties.Tag = StatusDetail.OverviewLabel();
        StructToSearch = StatusDetail.OverviewLabel();
        txtInput.SelectionStart = 0;
        txtInput.ScrollToCaret();
    }

    // Scrolls text of input file to specified keyword if user selects drop-down item
    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        NCommand comand = (NCommand)sender;
        optionsPopupCommand.Properties.Tag = comand.Properties.Tag;
        // The Tag set in ChargeSearch is the header string to search for.
        StructToSearch = comand.Properties.Tag.ToString();
        SearchStructureChanged();
    }

    // Auto-Scrolls text of input file to specified keyword for viewing
    private void SearchStructureChanged()
    {
        // Scrolls the first case-insensitive match of the chosen header to the top of the box. It
        // does nothing if the caret already sits on that match.
        int Ind2;
        string searchStructure;

        if (string.IsNullOrEmpty(StructToSearch))
            return;

        if (StructToSearch == StatusDetail.OverviewLabel())
        {
            txtInput.SelectionStart = 0;
            txtInput.ScrollToCaret();
            return;
        }

        searchStructure = StructToSearch;

        int Ind = txtInput.Text.IndexOf(searchStructure, StringComparison.InvariantCultureIgnoreCase);

        if (StructToSearch != "")
        {
            if (Ind >= 0)
            {
                // Start Selection is set first to bottom of
                // buffer to ensure desired structure selection is at
                // top of buffer after ScrollToCaret is invoked
                Ind2 = txtInput.SelectionStart;
                if (Ind != Ind2)
                {
                    // The caret moves to the end first, so the second ScrollToCaret brings the
                    // match up to the top line.
                    txtInput.SelectionStart = txtInput.Text.Length;
                    txtInput.ScrollToCaret();
                    if (Ind < 0) Ind = 0;
                    txtInput.SelectionStart = Ind;
                    txtInput.ScrollToCaret();
                }
            }
        }
    }

    #endregion

    private void FormViewInput_Resize(object sender, EventArgs e)
    {
        // The text box fills the client width plus 2 and runs from its own top to the bottom plus
        // 1. Then the close button, toolbar, notes label and swatch are placed right to left, 12
        // then 6 pixels apart. With client width 884 and a 75-wide button, the button goes to
        // x=797 and the 74-wide toolbar to x=717.
        int maxwidth;
        int n;
        try
        {
            if (this.Width >= MIN_WIDTH && this.Height >= MIN_HEIGHT)
            {
                int cwidth = this.ClientRectangle.Width;
                int cheight = this.ClientRectangle.Height;
                maxwidth = cwidth + 2;
                n = cheight + 1 - txtInput.Location.Y;
                txtInput.Size = new Size(maxwidth, n);

                // Reposition toolbar and Close buttons
                maxwidth = cwidth - 12 - btnClose.Width;
                btnClose.Location = new Point(maxwidth, btnClose.Location.Y);
                maxwidth = maxwidth - 6 - barCommand.Width;
                barCommand.Location = new Point(maxwidth, barCommand.Location.Y);

                maxwidth = maxwidth - 6 - lblNotes.Width;
                lblNotes.Location = new Point(maxwidth, lblNotes.Location.Y);

                maxwidth = maxwidth - 6 - picBox.Width;
                picBox.Location = new Point(maxwidth, picBox.Location.Y);
            }
            else
                return;

        }
        catch (Exception x)
        {
            // Layout errors are only written to the console.
            Console.Write(x.ToString());
            return;
        }
        return;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }
    #region Windows Form Designer generated code
    /// <summary>
    /// Designer layout for the initial 468x397 client size; the Load handler resizes the form and
    /// Resize moves the controls.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.txtInput = new System.Windows.Forms.RichTextBox();
        this.barCommand = new StyledToolbar();
        this.optionsPopupCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.picBox = new PictureBox();
        this.lblNotes = new Label();
        this.label1 = new Label();
        ((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
        this.SuspendLayout();
        //
        // btnClose
        //
        this.btnClose.DialogResult = DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(377, 3);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 0;
        this.btnClose.Text = "Close";
        //
        // txtInput
        //
        this.txtInput.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.txtInput.Location = new System.Drawing.Point(-2, 29);
        this.txtInput.Name = "txtInput";
        this.txtInput.Size = new System.Drawing.Size(453, 356);
        this.txtInput.TabIndex = 1;
        this.txtInput.Text = "";
        //
        // barCommand
        //
        this.barCommand.Commands.AddRange(new NCommand[] { this.optionsPopupCommand });
        this.barCommand.HasGripper = false;
        this.barCommand.Location = new System.Drawing.Point(297, 2);
        this.barCommand.Name = "barCommand";
        this.barCommand.Size = new System.Drawing.Size(74, 26);
        this.barCommand.Text = "nToolbar1";

        //
        // optionsPopupCommand
        //
        this.optionsPopupCommand.Properties.DropDownBehavior = DropDownBehavior.ExclusivePopup;
        this.optionsPopupCommand.Properties.ShowArrowStyle = ShowArrowStyle.LineArrow;
        this.optionsPopupCommand.Properties.Style = CommandStyle.Text;
        this.optionsPopupCommand.Properties.Text = "Sections";
        //
        // picBox
        //
        this.picBox.BackColor = System.Drawing.Color.Green;
        this.picBox.Location = new System.Drawing.Point(122, 8);
        this.picBox.Name = "picBox";
        this.picBox.Size = new System.Drawing.Size(12, 12);
        this.picBox.TabIndex = 4;
        this.picBox.TabStop = false;

        this.lblNotes.AutoSize = true;
        this.lblNotes.Location = new System.Drawing.Point(140, 7);
        this.lblNotes.Name = "lblNotes";
        this.lblNotes.Size = new System.Drawing.Size(151, 13);
        this.lblNotes.TabIndex = 20;
        this.lblNotes.Text = "Sections selected for importing";

        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(12, 7);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(104, 13);
        this.label1.TabIndex = 22;
        this.label1.Text = "Source file contents:";

        //
        // FormViewInput
        //
        this.AcceptButton = this.btnClose;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnClose;
        this.ClientSize = new System.Drawing.Size(468, 397);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.lblNotes);
        this.Controls.Add(this.picBox);
        this.Controls.Add(this.barCommand);
        this.Controls.Add(this.txtInput);
        this.Controls.Add(this.btnClose);
        this.Name = "FormViewInput";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.Manual;
        this.Text = "FormViewInput";
        this.Resize += new System.EventHandler(this.FormViewInput_Resize);
        this.Shown += new System.EventHandler(this.FormViewInput_Shown);
        this.Load += new System.EventHandler(this.FormViewInput_Load);
        ((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
    #endregion
    private System.ComponentModel.IContainer components;
    private Nevron.UI.WinForm.Controls.NButton btnClose;
    /// <summary>
    /// FindKeyword and the search code read its Text, so it must hold the whole file.
    /// </summary>
    private System.Windows.Forms.RichTextBox txtInput;
    private StyledToolbar barCommand;
    /// <summary>
    /// The drop-down filled by ChargeSearch; its Tag holds the header currently picked.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NCommand optionsPopupCommand;
    private PictureBox picBox;
    private Label lblNotes;
    private Label label1;
}
