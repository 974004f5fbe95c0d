/*
 * A modal dialog that turns 2D modeling on or off and assigns a map layer to each role the mesh
 * builder uses, such as boundary, nodes, obstructions, breaklines and DEM. On Load, every picker
 * is filled from the main form's map viewer. Vector layers are routed by shape type, grid layers
 * go to the DEM picker, and the names the mesh builder currently holds are pre-selected. Each
 * row's toolbar commands load a layer from a file, create a new one or clear the choice, and any
 * layer they add is put into that row's picker. OK validates the choices, copies every picker's
 * text back into the mesh builder through SaveSettings, and marks the project changed when
 * something differs; Cancel closes without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using Nevron.UI;
using System.IO;
using System.Drawing;
using TatukGIS.NDK;
using PCSWMM;

/// <summary>
/// The chosen layer names live only in the pickers' Text until OK copies them into the mesh
/// builder, so closing any other way leaves the mesh builder untouched.
/// </summary>
public class Form2DSetup : HelpAwareForm
{
    /// <summary>
    /// Supplies the map viewer, the folder settings and the mesh builder; it is set once in the
    /// constructor and read by nearly every handler.
    /// </summary>
    private FormMain formMain;
    /// <summary>
    /// One tooltip shared by every picker's hover handler, which rewrites its text to the hovered
    /// layer's path before showing it.
    /// </summary>
    private NTooltip tooltip;
    /// <summary>
    /// Released in Dispose when it is non-null.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private ItemGridControl cmbPoints;
    private ItemGridControl cmbBlock;
    private System.Windows.Forms.Label lblBlock;
    private ItemGridControl cmbBoundary;
    private System.Windows.Forms.Label lblBounding;
    private System.Windows.Forms.Label lblPoints;
    private Nevron.UI.WinForm.Controls.NButton btnOK;
    private Nevron.UI.WinForm.Controls.NButton btnCancel;
    /// <summary>
    /// Each StyledToolbar holds the open, new and, on most rows, clear commands for the picker on
    /// the same row, and LayoutHelpers.AlignRightOf places it just right of that picker.
    /// </summary>
    private StyledToolbar barBlock;
    private Nevron.UI.WinForm.Controls.NCommand openObstructionCommand;
    private Nevron.UI.WinForm.Controls.NCommand newObstructionCommand;
    private StyledToolbar barBounding;
    private Nevron.UI.WinForm.Controls.NCommand openBoundaryCommand;
    private Nevron.UI.WinForm.Controls.NCommand newBoundaryCommand;
    private StyledToolbar barPoint;
    private Nevron.UI.WinForm.Controls.NCommand openPointsCommand;
    private Nevron.UI.WinForm.Controls.NCommand newPointsCommand;
    /// <summary>
    /// Master switch: its state decides whether OK validates the pickers, it is written to
    /// MeshBuilder.IsEnabled by SaveSettings, and chk2D_CheckedChanged copies it to the Enabled
    /// state of the other controls and commands.
    /// </summary>
    private Nevron.UI.WinForm.Controls.NCheckBox chk2D;
    private StyledToolbar barEdge;
    private Nevron.UI.WinForm.Controls.NCommand openEdgeCommand;
    private Nevron.UI.WinForm.Controls.NCommand newEdgeCommand;
    private ItemGridControl cmbEdge;
    private System.Windows.Forms.Label lblEdge;
    /// <summary>
    /// Toolbar for cmbDownstream; its commands are wired to the downstream handlers in Load.
    /// </summary>
    private StyledToolbar barOut;
    private Nevron.UI.WinForm.Controls.NCommand openDownstreamCommand;
    private Nevron.UI.WinForm.Controls.NCommand newDownstreamCommand;
    private ItemGridControl cmbDownstream;
    private System.Windows.Forms.Label lblDownstream;
    private Nevron.UI.WinForm.Controls.NCommand clearObstructionCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearEdgeCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearDownstreamCommand;
    private StyledToolbar barCenterline;
    private Nevron.UI.WinForm.Controls.NCommand openCenterlineCommand;
    private Nevron.UI.WinForm.Controls.NCommand newCenterlineCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearCenterlineCommand;
    private ItemGridControl cmbCenterline;
    private System.Windows.Forms.Label lblCenterline;
    /// <summary>
    /// Holds only open and clear commands, because the DEM row offers no way to create a layer.
    /// </summary>
    private StyledToolbar barDEM;
    private Nevron.UI.WinForm.Controls.NCommand openDemCommand;
    private System.Windows.Forms.Label lblDEM;
    private ItemGridControl cmbDEM;
    private Nevron.UI.WinForm.Controls.NCommand clearDemCommand;
    private StyledToolbar barElevation;
    private Nevron.UI.WinForm.Controls.NCommand openElevationCommand;
    private Nevron.UI.WinForm.Controls.NCommand newElevationCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearElevationCommand;
    private ItemGridControl cmbElevation;
    private System.Windows.Forms.Label lblElevation;
    private StyledToolbar barHydrograph;
    private Nevron.UI.WinForm.Controls.NCommand openHydrographCommand;
    private Nevron.UI.WinForm.Controls.NCommand newHydrographCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearHydrographCommand;
    private ItemGridControl cmbHydrograph;
    private System.Windows.Forms.Label lblHydro;
    private StyledToolbar barBreakline;
    private Nevron.UI.WinForm.Controls.NCommand openBreaklineCommand;
    private Nevron.UI.WinForm.Controls.NCommand newBreaklineCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearBreaklineCommand;
    private ItemGridControl cmbBreakline;
    private System.Windows.Forms.Label lblBreakline;
    private StyledToolbar barWSE;
    private Nevron.UI.WinForm.Controls.NCommand openWseCommand;
    private Nevron.UI.WinForm.Controls.NCommand newWseCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearWseCommand;
    private ItemGridControl cmbWSE;
    private System.Windows.Forms.Label lblWSE;
    private StyledToolbar barInflow;
    private Nevron.UI.WinForm.Controls.NCommand openInflowCommand;
    private Nevron.UI.WinForm.Controls.NCommand newInflowCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearInflowCommand;
    private ItemGridControl cmbInflow;
    private System.Windows.Forms.Label lblInflow;
    private StyledToolbar barDownspouts;
    private Nevron.UI.WinForm.Controls.NCommand openDownspoutsCommand;
    private Nevron.UI.WinForm.Controls.NCommand newDownspoutsCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearDownspoutsCommand;
    private ItemGridControl cmbDownspouts;
    private System.Windows.Forms.Label lblDownspouts;
    private StyledToolbar barProfile;
    private Nevron.UI.WinForm.Controls.NCommand openProfileCommand;
    private Nevron.UI.WinForm.Controls.NCommand newProfileCommand;
    private Nevron.UI.WinForm.Controls.NCommand clearProfileCommand;
    private ItemGridControl cmbProfile;
    private System.Windows.Forms.Label lblProfile;

    /// <summary>
    /// The mesh builder's current state is not read here; the pickers are filled and selected
    /// later, in Form2DSetup_Load.
    /// </summary>
    public Form2DSetup(FormMain mainForm)
	{
        HelpTopic = 126;
		formMain = mainForm;
        // Making the main form the owner keeps this dialog above it and lets it minimize and close
        // together with it.
        this.Owner = mainForm;
        // The designer creates every control here, so setText and the event hookups below must
        // come after this line or they would hit null fields.
        InitializeComponent();
        setText();

        // Only OK, Cancel and Load are wired here; every toolbar command gets its Click handler in
        // Form2DSetup_Load.
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
        this.Load += Form2DSetup_Load;

        tooltip = new NTooltip();

        // The UI font is applied before the labels are measured, because with AutoSize the label
        // widths depend on the font.
        FormMain.ApplyUiFont(this);
        // Takes the value AppHelpers returns for all fourteen labels and compares it, less a
        // 3-pixel allowance, with the pickers' left edge. The designer puts cmbBlock at x = 133.
        // If the labels now reach 140, then 137 > 133, and every picker is re-aligned against 140.
        // If the labels reach 130, then 127 is not greater than 133, so the designer layout stays.
        int labelRight = AppHelpers.GetMaxRightEdge(new Control[] { lblBounding, lblPoints, lblBlock, lblEdge, lblDownstream, lblCenterline, lblDEM, lblElevation, lblHydro,lblBreakline,lblWSE,lblDownspouts,lblInflow,lblProfile});
        if (labelRight - 3 > this.cmbBlock.Location.X)
        {
            AppHelpers.AlignControlsLeft(new Control[] { cmbBoundary, cmbPoints, cmbBlock, cmbCenterline, cmbDEM, cmbEdge,cmbElevation,cmbHydrograph,cmbDownstream,cmbBreakline,cmbWSE,cmbProfile,cmbInflow,cmbDownspouts }, labelRight, true);
        }
    }

    /// <summary>
    /// Fills in the localized captions, clears each picker's text and gives it the localized
    /// empty-text placeholder, and places and wires the three inflow, downspouts and profile rows.
    /// </summary>
    protected override void setText()
    {
        lblBlock.Text = Localizer2.GetLocalizedString("1702");
        lblBounding.Text = Localizer2.GetLocalizedString("1703");
        lblPoints.Text = Localizer2.GetLocalizedString("1704");
        btnOK.Text = Localizer2.GetLocalizedString("66");
        btnCancel.Text = Localizer2.GetLocalizedString("3");
        chk2D.Text = Localizer2.GetLocalizedString("1724");
        lblEdge.Text = Localizer2.GetLocalizedString("1705");
        lblDownstream.Text = Localizer2.GetLocalizedString("1725");
        lblCenterline.Text = Localizer2.GetLocalizedString("1714");
        // This label and some of the ones below get AppConstants.ColonSeparator appended to the
        // localized string; the rest use the localized string as it is.
        lblDEM.Text = Localizer2.GetLocalizedString("1708") + AppConstants.ColonSeparator();
        lblElevation.Text = Localizer2.GetLocalizedString("1727");
        lblHydro.Text = Localizer2.GetLocalizedString("1728");

        Text = Localizer2.GetLocalizedString("849");

        lblBreakline .Text = Localizer2.GetLocalizedString("5349") + AppConstants.ColonSeparator();
        lblWSE.Text = Localizer2.GetLocalizedString("5351") + AppConstants.ColonSeparator();
        // Chained assignment: each picker named here has its Text set to null before the
        // empty-text placeholders are set.
        cmbBlock.Text = cmbBoundary.Text = cmbPoints.Text = cmbEdge.Text = cmbDownstream.Text = cmbCenterline.Text = cmbDEM.Text = cmbElevation.Text = cmbHydrograph.Text = null;
        string emptyText = Localizer2.GetLocalizedString("1730");
        cmbHydrograph.SetEmptyText(emptyText); cmbElevation.SetEmptyText(emptyText); cmbDEM.SetEmptyText(emptyText); cmbCenterline.SetEmptyText(emptyText); cmbDownstream.SetEmptyText(emptyText); cmbEdge.SetEmptyText(emptyText); cmbBlock.SetEmptyText(emptyText);
        cmbBreakline.Text = null;cmbBreakline.SetEmptyText(cmbBlock.GetEmptyText());
        cmbWSE.Text = null; cmbWSE.SetEmptyText(cmbBlock.GetEmptyText());
        
        cmbInflow.Text = cmbDownspouts.Text = cmbProfile.Text = null;
        cmbInflow.SetEmptyText(cmbBlock.GetEmptyText()); cmbDownspouts.SetEmptyText(cmbBlock.GetEmptyText()); cmbProfile.SetEmptyText(cmbBlock.GetEmptyText());

        // These three toolbars are aligned here, while the other toolbars are aligned in
        // Form2DSetup_Load.
        LayoutHelpers.AlignRightOf(barInflow, cmbInflow);
        LayoutHelpers.AlignRightOf(barDownspouts, cmbDownspouts);
        LayoutHelpers.AlignRightOf(barProfile, cmbProfile);
        // Only these three pickers get the hover handler here; the other pickers that have it
        // subscribe in Form2DSetup_Load.
        cmbDownspouts.MouseHover += cmbHydrograph_MouseHover;
        cmbInflow.MouseHover += cmbHydrograph_MouseHover;
        cmbProfile.MouseHover += cmbHydrograph_MouseHover;

        lblInflow.Text = Localizer2.GetLocalizedString("10854") + AppConstants.ColonSeparator();
        lblDownspouts.Text = Localizer2.GetLocalizedString("10855") + AppConstants.ColonSeparator();
        lblProfile.Text = Localizer2.GetLocalizedString("10856") + AppConstants.ColonSeparator();
    }
    #region AutoGenerated
    /// <summary>
    /// Runs once the form is loading. It sets command captions, tooltips and Click handlers, fills
    /// every picker from the map viewer, pre-selects the mesh builder's current names, and then
    /// applies the checkbox state.
    /// </summary>
    private void Form2DSetup_Load(object sender, EventArgs e)
    {
        // Three captions shared by the command of the same kind on every row.
        string cmdLoad = Localizer2.GetLocalizedString("218");
        string cmdNew = Localizer2.GetLocalizedString("220");
        string cmdClear = Localizer2.GetLocalizedString("1731");
 
        NUIManager.ApplyPalette(this);
        // The back color is read from the palette after ApplyPalette, so that it matches the
        // palette just applied.
        this.BackColor = NUIManager.Palette.Control;

        try
        {
            chk2D.Checked = formMain.GetMeshBuilder().IsEnabled;
            this.chk2D.CheckedChanged += new System.EventHandler(this.chk2D_CheckedChanged);
            openBoundaryCommand.Properties.Text = cmdLoad;
            openBoundaryCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1732");
            newBoundaryCommand.Properties.Text = cmdNew;
            newBoundaryCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1733");
            openObstructionCommand.Properties.Text = cmdLoad;
            openObstructionCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1734");
            newObstructionCommand.Properties.Text = cmdNew;
            newObstructionCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1735");
            clearObstructionCommand.Properties.Text = cmdClear;
            // Clear commands get their remove icon here; the open and new icons come from
            // InitializeComponent.
            clearObstructionCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            clearObstructionCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1736");
            clearObstructionCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearObstructionCommand_Click);
            openPointsCommand.Properties.Text = cmdLoad;
            openPointsCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1737");
            newPointsCommand.Properties.Text = cmdNew;
            newPointsCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1738");
            openEdgeCommand.Properties.Text = cmdLoad;
            openEdgeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1739");
            newEdgeCommand.Properties.Text = cmdNew;
            newEdgeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1740");
            clearEdgeCommand.Properties.Text = cmdClear;
            clearEdgeCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            clearEdgeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1741");
            clearEdgeCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearEdgeCommand_Click);

            // Captions for the inflow, downspouts and profile commands; their Click handlers are
            // attached further down, after the layout calls.
            openInflowCommand.Properties.Text = cmdLoad;
            openInflowCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10857");
            newInflowCommand.Properties.Text = cmdNew;
            newInflowCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10858");
            clearInflowCommand.Properties.Text = cmdClear;
            clearInflowCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10859");
            clearInflowCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;

            openDownspoutsCommand.Properties.Text = cmdLoad;
            openDownspoutsCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10860");
            newDownspoutsCommand.Properties.Text = cmdNew;
            newDownspoutsCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10861");
            clearDownspoutsCommand.Properties.Text = cmdClear;
            clearDownspoutsCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10862");
            clearDownspoutsCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;

            openProfileCommand.Properties.Text = cmdLoad;
            openProfileCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10863");
            newProfileCommand.Properties.Text = cmdNew;
            newProfileCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10864");
            clearProfileCommand.Properties.Text = cmdClear;
            clearProfileCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10865");
            clearProfileCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;


           
            // Downstream row: captions, icon and all three Click handlers are set together.
            openDownstreamCommand.Properties.Text = cmdLoad;
            openDownstreamCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1742");
            newDownstreamCommand.Properties.Text = cmdNew;
            newDownstreamCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1743");
            clearDownstreamCommand.Properties.Text = cmdClear;
            clearDownstreamCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            clearDownstreamCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1744");
            this.openDownstreamCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openDownstreamCommand_Click);
            this.newDownstreamCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newDownstreamCommand_Click);
            this.clearDownstreamCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearDownstreamCommand_Click);


            openCenterlineCommand.Properties.Text = cmdLoad;
            openCenterlineCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1745");
            newCenterlineCommand.Properties.Text = cmdNew;
            newCenterlineCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1746");
            clearCenterlineCommand.Properties.Text = cmdClear;
            clearCenterlineCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1747");
            clearCenterlineCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            this.openCenterlineCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openCenterlineCommand_Click);
            this.newCenterlineCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newCenterlineCommand_Click);
            this.clearCenterlineCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearCenterlineCommand_Click);


            // The DEM row has no new command, so only open and clear are set up.
            openDemCommand.Properties.Text = cmdLoad;
            openDemCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1748");
            clearDemCommand.Properties.Text = cmdClear;
            clearDemCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1749");
            clearDemCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            this.openDemCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openDemCommand_Click);
            this.clearDemCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearDemCommand_Click);

            openElevationCommand.Properties.Text = cmdLoad;
            openElevationCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1750");
            newElevationCommand.Properties.Text = cmdNew;
            newElevationCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1751");
            clearElevationCommand.Properties.Text = cmdClear;
            clearElevationCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1752");
            clearElevationCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            this.openElevationCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openElevationCommand_Click);
            this.newElevationCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newElevationCommand_Click);
            this.clearElevationCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearElevationCommand_Click);

            openHydrographCommand.Properties.Text = cmdLoad;
            openHydrographCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1753");
            newHydrographCommand.Properties.Text = cmdNew;
            newHydrographCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1754");
            clearHydrographCommand.Properties.Text = cmdClear;
            clearHydrographCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1755");
            clearHydrographCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            this.openHydrographCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openHydrographCommand_Click);
            this.newHydrographCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newHydrographCommand_Click);
            this.clearHydrographCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearHydrographCommand_Click);

            openBreaklineCommand.Properties.Text = cmdLoad;
            openBreaklineCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6487");
            newBreaklineCommand.Properties.Text = cmdNew;
            newBreaklineCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4727");
            clearBreaklineCommand.Properties.Text = cmdClear;
            clearBreaklineCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6485");
            clearBreaklineCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            this.openBreaklineCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openBreaklineCommand_Click);
            this.newBreaklineCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newBreaklineCommand_Click);
            this.clearBreaklineCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearBreaklineCommand_Click);

            openWseCommand.Properties.Text = cmdLoad;
            openWseCommand.Properties.TooltipText = Localizer2.GetLocalizedString("4164");
            newWseCommand.Properties.Text = cmdNew;
            newWseCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1028");
            clearWseCommand.Properties.Text = cmdClear;
            clearWseCommand.Properties.TooltipText = Localizer2.GetLocalizedString("6375");
            clearWseCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_remove;
            this.clearWseCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearWseCommand_Click);
            this.newWseCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newWseCommand_Click);
            this.openWseCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openWseCommand_Click);

            // Aligns the remaining toolbars right of their pickers. This must run after the
            // constructor's AlignControlsLeft has moved the pickers, or the toolbars would sit at
            // the pickers' old positions.
            LayoutHelpers.AlignRightOf(barBlock, cmbBlock);
            LayoutHelpers.AlignRightOf(barBounding, cmbBoundary);
            LayoutHelpers.AlignRightOf(barCenterline, cmbCenterline);
            LayoutHelpers.AlignRightOf(barDEM, cmbDEM);
            LayoutHelpers.AlignRightOf(barEdge, cmbEdge);
            LayoutHelpers.AlignRightOf(barElevation, cmbElevation);
            LayoutHelpers.AlignRightOf(barOut, cmbDownstream);
            LayoutHelpers.AlignRightOf(barPoint, cmbPoints);
            LayoutHelpers.AlignRightOf(barHydrograph, cmbHydrograph);
            LayoutHelpers.AlignRightOf(barBreakline, cmbBreakline);
            LayoutHelpers.AlignRightOf(barWSE, cmbWSE); 
            // All these pickers share one hover handler, which works out the picker from the
            // sender.
            cmbBlock.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbBoundary.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbCenterline.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbDEM.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbEdge.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbDownstream.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbPoints.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbElevation.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            cmbHydrograph.MouseHover += new System.EventHandler(cmbHydrograph_MouseHover);
            this.openBoundaryCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openBoundaryCommand_Click);
            this.newBoundaryCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newBoundaryCommand_Click);
            this.openObstructionCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openObstructionCommand_Click);
            this.newObstructionCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newObstructionCommand_Click);
            this.openPointsCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openPointsCommand_Click);
            this.newPointsCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newPointsCommand_Click);
            this.openEdgeCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openEdgeCommand_Click);
            this.newEdgeCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newEdgeCommand_Click);

            this.openInflowCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openInflowCommand_Click);
            this.newInflowCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newInflowCommand_Click);
            this.clearInflowCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearInflowCommand_Click);
            this.openDownspoutsCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openDownspoutsCommand_Click);
            this.newDownspoutsCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newDownspoutsCommand_Click);
            this.clearDownspoutsCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearDownspoutsCommand_Click);
            this.openProfileCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.openProfileCommand_Click);
            this.newProfileCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.newProfileCommand_Click);
            this.clearProfileCommand.Click += new Nevron.UI.WinForm.Controls.CommandEventHandler(this.clearProfileCommand_Click);

            // Walks every viewer item once and offers each layer to every picker whose role
            // accepts that layer's shape type.
            for (int i = 0; i <= formMain.MapViewer.Items.Count - 1; i++)
            {
                TGIS_Layer layer = (TGIS_Layer)this.formMain.MapViewer.Items[i];
                TGIS_LayerVector layerVector = formMain.MapViewer.Items[i] as TGIS_LayerVector;
                if (layerVector != null)
                {
                    // Only vector layers that have a file path and are not cell layers are
                    // offered, so a layer with an empty path never reaches any picker.
                    if (!string.IsNullOrEmpty(layerVector.Path) && !VectorLayerExtensions.IsCellLayerType(layerVector))
                    {
                        // Point layers feed the nodes, elevation, WSE and downspouts pickers,
                        // polygons feed boundary and obstruction, and arcs feed seven pickers. One
                        // layer can therefore appear in several lists, and any other shape type
                        // goes nowhere.
                        if (layerVector.DefaultShapeType == TGIS_ShapeType.Point)
                        {
                            cmbPoints.Items.Add(layerVector.Name);
                            cmbElevation.Items.Add(layerVector.Name);
                            cmbWSE.Items.Add(layerVector.Name);
                            cmbDownspouts.Items.Add(layerVector.Name);
                        }
                        else if (layerVector.DefaultShapeType == TGIS_ShapeType.Polygon)
                        {
                            cmbBoundary.Items.Add(layerVector.Name);
                            cmbBlock.Items.Add(layerVector.Name);
                        }
                        else if (layerVector.DefaultShapeType == TGIS_ShapeType.Arc)
                        {
                            cmbEdge.Items.Add(layerVector.Name);
                            cmbDownstream.Items.Add(layerVector.Name);
                            cmbCenterline.Items.Add(layerVector.Name);
                            cmbHydrograph.Items.Add(layerVector.Name);
                            cmbBreakline.Items.Add(layerVector.Name);
                            cmbInflow.Items.Add(layerVector.Name);
                            cmbProfile.Items.Add(layerVector.Name);
                        }
                    }


                }
                else if (TransectManager2.IsGridLayer(layer))
                {
                    this.cmbDEM.Items.Add(layer.Name);
                }
            }
            // Pre-selects each role's current name from the mesh builder. The obstruction and
            // downspouts names come from getter methods, the others from properties.
            cmbBoundary.SelectText(formMain.GetMeshBuilder().LayerName);
            cmbBlock.SelectText(formMain.GetMeshBuilder().GetObstructionLayerName());
            cmbPoints.SelectText(formMain.GetMeshBuilder().PointsLayerName);
            cmbEdge.SelectText(formMain.GetMeshBuilder().EdgeLayerName);
            cmbDownstream.SelectText(formMain.GetMeshBuilder().OutLayerName);
            cmbCenterline.SelectText(formMain.GetMeshBuilder().CenterLineLayerName);
            cmbDEM.SelectText(formMain.GetMeshBuilder().DemLayerName);
            cmbElevation.SelectText(formMain.GetMeshBuilder().CustomLayerName);
            cmbHydrograph.SelectText(formMain.GetMeshBuilder().ConduitLayerName);
            cmbBreakline.SelectText(formMain.GetMeshBuilder().BreaklineLayerName);
            cmbWSE.SelectText(formMain.GetMeshBuilder().NodeLayerName);
            cmbInflow.SelectText(formMain.GetMeshBuilder().InflowLayerName);
            cmbDownspouts.SelectText(formMain.GetMeshBuilder().GetDownspoutsLayerName());
            cmbProfile.SelectText(formMain.GetMeshBuilder().ProfileLayerName);
            // Applies the checkbox state to every control once. The handler never reads its
            // arguments, so null is passed for both.
            chk2D_CheckedChanged(null, null);


        }
        catch (Exception exceptionLocal)
        {
            AppHelpers.ShowErrorDialog(exceptionLocal, null);
        } 
        // Runs whether or not the try block failed, so check boxes and radio buttons are always
        // resized.
        AppHelpers.ResizeCheckAndRadioButtons(this);
    }

    /// <summary>
    /// ChooseLayerFile shows the dialog, checks that the file holds arcs, rejects names already in
    /// the viewer, and adds and selects the new layer in cmbInflow. Its returned name is not used
    /// here.
    /// </summary>
    private void openInflowCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("10866");
        string titleText = Localizer2.GetLocalizedString("10867");
        ChooseLayerFile(TGIS_ShapeType.Arc, errorText, titleText, cmbInflow);
    }

    /// <summary>
    /// The picker receives layerVector.Name rather than this default, and only when PromptNewLayer
    /// returns true.
    /// </summary>
    private void newInflowCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Inflows";
        string description = Localizer2.GetLocalizedString("10868");
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, layerName, description, out layerVector, true))
        {
            // Adds the same FlowSeriesFields set that ValidateInputs later requires of the inflow
            // layer, so a layer created here passes that check.
            MeshBuilder.AddLayerFields(layerVector, TGIS_ShapeType.Arc, MeshBuilder.FlowSeriesFields());
            MeshBuilder.ApplyBlueLineStyle(layerVector);
            cmbInflow.AddItem(layerVector.Name);
        }
    }

    /// <summary>
    /// Only deselects the picker; the layer itself stays in the map viewer.
    /// </summary>
    private void clearInflowCommand_Click(object sender, CommandEventArgs e)
    {
        cmbInflow.SetSelectedIndex(-1);
    }

    private void openDownspoutsCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("10869");
        string titleText = Localizer2.GetLocalizedString("10870");
        ChooseLayerFile(TGIS_ShapeType.Point, errorText, titleText, cmbDownspouts);
    }

    private void newDownspoutsCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Downspouts";
        string description = Localizer2.GetLocalizedString("10871");
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Point, layerName, description, out layerVector, true))
        {
            // BuildingFields is also the set ValidateInputs checks for downspouts, so a layer
            // created here passes that check.
            MeshBuilder.AddLayerFields(layerVector, TGIS_ShapeType.Point, MeshBuilder.BuildingFields());
            cmbDownspouts.AddItem(layerVector.Name);
        }
    }

    private void clearDownspoutsCommand_Click(object sender, CommandEventArgs e)
    {
        cmbDownspouts.SetSelectedIndex(-1);
    }

    private void openProfileCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("10872");
        string titleText = Localizer2.GetLocalizedString("10873");
        ChooseLayerFile(TGIS_ShapeType.Arc, errorText, titleText, cmbProfile);
    }

    private void newProfileCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Profiles";
        string description = Localizer2.GetLocalizedString("10874");
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, layerName, description, out layerVector, true))
        {
            // NameFields matches the set that ValidateInputs checks for the profile layer.
            MeshBuilder.AddLayerFields(layerVector, TGIS_ShapeType.Arc, MeshBuilder.NameFields());
            MeshBuilder.ApplyOrangeLineStyle(layerVector);
            cmbProfile.AddItem(layerVector.Name);
        }
    }

    private void clearProfileCommand_Click(object sender, CommandEventArgs e)
    {
        cmbProfile.SetSelectedIndex(-1);
    }

    /// <summary>
    /// Shows the file path of the layer selected in the hovered picker. Nothing happens when no
    /// item is selected, when the text is blank, or when no viewer layer has that name.
    /// </summary>
    private void cmbHydrograph_MouseHover(object sender, EventArgs e)
    {
        ItemGridControl gControl;
        if ((gControl = (sender as ItemGridControl)) != null && gControl != null && gControl.GetSelectedIndex() >= 0)
        {
            string name = gControl.Text;
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // The layer is looked up by the picker's text, so a layer renamed or removed from the
            // viewer since Load gives null and no tooltip is shown.
            TGIS_Layer layer = VectorLayerExtensions.FindLayerByName(this.formMain.MapViewer, name);
            if (layer == null)
            {
                return;
            }
            (tooltip.Content as NImageAndTextItem).Text = layer.Path;
            tooltip.SetTooltip(gControl);
        }
    }
    /// <summary>
    /// The DEM picker receives the file name returned by the browse dialog, whereas the other
    /// pickers hold layer names.
    /// </summary>
    private void openDemCommand_Click(object sender, CommandEventArgs e)
    {
      string filename;
      if (FormFloodTransect.BrowseDemLayer(out filename))
      {
        cmbDEM.Items.Add(filename);
        // Selects the last index, the one the item was appended at.
        cmbDEM.SetSelectedIndex(cmbDEM.Items.GetCount() - 1);
      }
    }

    private void clearDemCommand_Click(object sender, CommandEventArgs e)
    {
      cmbDEM.SetSelectedIndex(-1);
    }

    private void openCenterlineCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("1756");
        string titleText = Localizer2.GetLocalizedString("1757");
        ChooseLayerFile(TGIS_ShapeType.Arc, errorText, titleText, cmbCenterline);
    }

    /// <summary>
    /// Unlike the hydrograph and WSE rows, no fields are added here; the new layer only gets a
    /// green line style.
    /// </summary>
    private void newCenterlineCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Centerlines";
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, layerName, Localizer2.GetLocalizedString("1758"), out layerVector, true))
        {
            MeshBuilder.ApplyGreenLineStyle(layerVector);
            cmbCenterline.AddItem(layerVector.Name);
        }
    }

    private void clearCenterlineCommand_Click(object sender, CommandEventArgs e)
    {
        cmbCenterline.SetSelectedIndex(-1);
    }

    /// <summary>
    /// Sets every top-level control and every toolbar command to the checkbox state. The commands
    /// are not in Controls, so they are set one by one below.
    /// </summary>
    private void chk2D_CheckedChanged(object sender, EventArgs e)
    {
        foreach (object obj in base.Controls)
        {
            Control control = (Control)obj;
            control.Enabled = this.chk2D.Checked;
        }
        // The commands live inside toolbars and each has its own Enabled flag, which the Controls
        // loop above does not reach.
        openBoundaryCommand.Enabled = chk2D.Checked;
        newBoundaryCommand.Enabled = chk2D.Checked;
        openObstructionCommand.Enabled = chk2D.Checked;
        newObstructionCommand.Enabled = chk2D.Checked;
        clearObstructionCommand.Enabled = chk2D.Checked;
        openPointsCommand.Enabled = chk2D.Checked;
        newPointsCommand.Enabled = chk2D.Checked;
        openEdgeCommand.Enabled = chk2D.Checked;
        newEdgeCommand.Enabled = chk2D.Checked;
        clearEdgeCommand.Enabled = chk2D.Checked;
        openDownstreamCommand.Enabled = chk2D.Checked;
        newDownstreamCommand.Enabled = chk2D.Checked;
        clearDownstreamCommand.Enabled = chk2D.Checked;
        openElevationCommand.Enabled = newElevationCommand.Enabled = clearElevationCommand.Enabled = chk2D.Checked;
        openCenterlineCommand.Enabled = newCenterlineCommand.Enabled = clearCenterlineCommand.Enabled = chk2D.Checked;
        openDemCommand.Enabled = clearDemCommand.Enabled = chk2D.Checked;
        openHydrographCommand.Enabled = newHydrographCommand.Enabled = clearHydrographCommand.Enabled = chk2D.Checked;
        openBreaklineCommand.Enabled = newBreaklineCommand.Enabled = clearBreaklineCommand.Enabled = chk2D.Checked;
        openWseCommand.Enabled = newWseCommand.Enabled = clearWseCommand.Enabled = chk2D.Checked;

        openInflowCommand.Enabled = newInflowCommand.Enabled = clearInflowCommand.Enabled = chk2D.Checked;
        openDownspoutsCommand.Enabled = newDownspoutsCommand.Enabled = clearDownspoutsCommand.Enabled = chk2D.Checked;
        openProfileCommand.Enabled = newProfileCommand.Enabled = clearProfileCommand.Enabled = chk2D.Checked;
        // The loop above also disabled the checkbox and both buttons. Re-enabling them lets the
        // user tick 2D back on or close the dialog after unchecking; without these lines the
        // dialog would lock itself.
        chk2D.Enabled = true;
        btnOK.Enabled = true;
        btnCancel.Enabled = true;
    }

    /// <summary>
    /// Inline version of ChooseLayerFile fixed to polygons and cmbBoundary. Here any exception,
    /// including one from setting the filter, goes to the error dialog.
    /// </summary>
    private void openBoundaryCommand_Click(object sender, CommandEventArgs e)
    {
        OpenFileDialog openFileDialog1 = null;
        string errorString = Localizer2.GetLocalizedString("1759");
        string value = Localizer2.GetLocalizedString("1760");
        openFileDialog1 = new OpenFileDialog();
        try
        {
            openFileDialog1.Filter = this.formMain.LayerFileFilter;
            openFileDialog1.Title = value;
            // Folder slot 2 is shared by every layer dialog in this form, so each one opens where
            // the last one left off.
            openFileDialog1.InitialDirectory = this.formMain.GetFolderSettings().GetFolder(2);
            if (openFileDialog1.ShowDialog() != DialogResult.Cancel)
            {
                string fileName = openFileDialog1.FileName;
                // The folder is remembered before the file is checked, so even a rejected file
                // moves the starting folder.
                this.formMain.GetFolderSettings().SetFolder(2, Path.GetDirectoryName(fileName));
                string layerName;
                // Fails when the file cannot be loaded as a layer of the given shape type; on
                // success it returns that layer's name.
                if (!LayerUtils.TryLoadLayerOfShapeType(fileName, TGIS_ShapeType.Polygon, out layerName))
                {
                    FormMessage.ShowTextWithIcon(errorString, MessageBoxIcon.Hand);
                }
                else if (formMain.MapViewer.Get(layerName) != null)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), layerName), MessageBoxIcon.Hand);
                }
                else
                {
                    // The name returned here replaces the one from the check; null means the layer
                    // was not added, and the picker stays unchanged.
                    layerName = this.formMain.AddLayerFromFile(fileName, false);
                    if (layerName != null)
                    {
                        cmbBoundary.Items.Add(layerName);
                        cmbBoundary.SetSelectedIndex(cmbBoundary.Items.GetCount() - 1);
                        this.formMain.RefreshViewer();
                    }
                }
            }
        }
        catch (Exception exceptionLocal)
        {
            AppHelpers.ShowErrorDialog(exceptionLocal, null);
        }
        finally
        {
            // Runs on every path, including cancel and exceptions, so the dialog is always
            // disposed.
            openFileDialog1.Dispose();
            openFileDialog1 = null;
        }
    }

    /// <summary>
    /// The mesh builder creates the layer and returns its name; a null or empty name means nothing
    /// was created and the picker stays unchanged.
    /// </summary>
    private void newBoundaryCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = this.formMain.GetMeshBuilder().CreateCellLayer();
        if (!string.IsNullOrEmpty(layerName))
        {
            cmbBoundary.Items.Add(layerName);
            cmbBoundary.SetSelectedIndex(cmbBoundary.Items.GetCount() - 1);
        }
    }

    /// <summary>
    /// Same flow as openBoundaryCommand_Click, also for polygons, but the result goes to cmbBlock.
    /// </summary>
    private void openObstructionCommand_Click(object sender, CommandEventArgs e)
    {
        OpenFileDialog openFileDialog1 = null;
        string errorString = Localizer2.GetLocalizedString("1761");
        string value = Localizer2.GetLocalizedString("1762");
        openFileDialog1 = new OpenFileDialog();
        try
        {
            openFileDialog1.Filter = this.formMain.LayerFileFilter;
            openFileDialog1.Title = value;
            openFileDialog1.InitialDirectory = this.formMain.GetFolderSettings().GetFolder(2);
            if (openFileDialog1.ShowDialog() != DialogResult.Cancel)
            {
                string fileName = openFileDialog1.FileName;
                this.formMain.GetFolderSettings().SetFolder(2, Path.GetDirectoryName(fileName));
                string layerName;
                if (!LayerUtils.TryLoadLayerOfShapeType(fileName, TGIS_ShapeType.Polygon, out layerName))
                {
                    FormMessage.ShowTextWithIcon(errorString, MessageBoxIcon.Hand);
                }
                else if (formMain.MapViewer.Get(layerName) != null)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), layerName), MessageBoxIcon.Hand);
                }
                else
                {
                    layerName = this.formMain.AddLayerFromFile(fileName, false);
                    if (layerName != null)
                    {
                        cmbBlock.Items.Add(layerName);
                        cmbBlock.SetSelectedIndex(cmbBlock.Items.GetCount() - 1);
                        this.formMain.RefreshViewer();
                    }
                }
            }
        }
        catch (Exception exceptionLocal)
        {
            AppHelpers.ShowErrorDialog(exceptionLocal, null);
        }
        finally
        {
            openFileDialog1.Dispose();
            openFileDialog1 = null;
        }
    }

    /// <summary>
    /// The name comes from the mesh builder's own obstruction-layer creation; a null or empty name
    /// adds nothing.
    /// </summary>
    private void newObstructionCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = this.formMain.GetMeshBuilder().CreateObstructionLayer();
        if (!string.IsNullOrEmpty(layerName))
        {
            cmbBlock.AddItem(layerName);
        }
    }

    private void openPointsCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("1763");
        string titleText = Localizer2.GetLocalizedString("1764");
        ChooseLayerFile(TGIS_ShapeType.Point, errorText, titleText, cmbPoints);
    }

    /// <summary>
    /// The new nodes layer is initialized in red; the elevation layer created in
    /// newElevationCommand_Click uses blue.
    /// </summary>
    private void newPointsCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "2D Nodes";
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Point, layerName, Localizer2.GetLocalizedString("1765"), out layerVector, true))
        {
            MeshBuilder.InitializeLayer(layerVector, Color.Red);
            cmbPoints.AddItem(layerVector.Name);
        }
    }

    private void openEdgeCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("1766");
        string titleText = Localizer2.GetLocalizedString("1767");
        ChooseLayerFile(TGIS_ShapeType.Arc, errorText, titleText, cmbEdge);
    }

    /// <summary>
    /// Shared load-from-file routine that needs no Form2DSetup instance and takes the main form
    /// from AppContext. It returns the added layer's name. It returns null on cancel, on a wrong
    /// shape type, on a name clash, when AddLayerFromFile gives null, and on any exception.
    /// </summary>
    internal static string ChooseLayerFile(TGIS_ShapeType shapeType, string errorText, string title, ItemGridControl layerCombo)
    {
        // Stays true until the dialog's filter, title and start folder are set. An exception in
        // that window is logged along with the filter text instead of being shown. For example,
        // OpenFileDialog.Filter throws ArgumentException for a malformed filter string.
        bool settingFilter = true;
        FormMain mainForm = AppContext.MainForm;
        OpenFileDialog openFileDialog = new OpenFileDialog();
        try
        {
            openFileDialog.Filter = mainForm.LayerFileFilter;
            openFileDialog.Title = title;
            openFileDialog.InitialDirectory = mainForm.GetFolderSettings().GetFolder(2);
            settingFilter = false;
            if (openFileDialog.ShowDialog() != DialogResult.Cancel)
            {
                string fileName = openFileDialog.FileName;
                mainForm.GetFolderSettings().SetFolder(2, Path.GetDirectoryName(fileName));
                string layerName;
                if (!LayerUtils.TryLoadLayerOfShapeType(fileName, shapeType, out layerName))
                {
                    FormMessage.ShowTextWithIcon(errorText, MessageBoxIcon.Hand);
                    return null;
                }
                if (mainForm.MapViewer.Get(layerName) != null)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), layerName), MessageBoxIcon.Hand);
                    return null;
                }
                layerName = mainForm.AddLayerFromFile(fileName, false);
                if (layerName != null)
                {
                    // Appends the name to the given picker and selects the last index, so the new
                    // layer becomes that picker's choice.
                    layerCombo.Items.Add(layerName);
                    layerCombo.SetSelectedIndex(layerCombo.Items.GetCount() - 1);
                    mainForm.RefreshViewer();
                    return layerName;
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            if (settingFilter)
            {
                mainForm.WriteLogMessage("Invalid filter:\r\n" + mainForm.LayerFileFilter, AppConstants.ApplicationTitle);
            }
            else
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return null;
        }
        finally
        {
            openFileDialog.Dispose();
        }
    }

    /// <summary>
    /// The edge layer gets only a dark red line style; no fields are added.
    /// </summary>
    private void newEdgeCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Edge";
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, layerName, Localizer2.GetLocalizedString("1768"), out layerVector, true))
        {
            MeshBuilder.ApplyDarkRedLineStyle(layerVector);
            cmbEdge.AddItem(layerVector.Name);
        }
    }

    /// <summary>
    /// Inline equivalent of ChooseLayerFile for arcs, targeting cmbDownstream.
    /// </summary>
    private void openDownstreamCommand_Click(object sender, CommandEventArgs e)
    {
        OpenFileDialog openFileDialog1 = null;
        string errorString = Localizer2.GetLocalizedString("1769");
        string value = Localizer2.GetLocalizedString("1770");
        openFileDialog1 = new OpenFileDialog();
        try
        {
            openFileDialog1.Filter = this.formMain.LayerFileFilter;
            openFileDialog1.Title = value;
            openFileDialog1.InitialDirectory = this.formMain.GetFolderSettings().GetFolder(2);
            if (openFileDialog1.ShowDialog() != DialogResult.Cancel)
            {
                string fileName = openFileDialog1.FileName;
                this.formMain.GetFolderSettings().SetFolder(2, Path.GetDirectoryName(fileName));
                string layerName;
                if (!LayerUtils.TryLoadLayerOfShapeType(fileName, TGIS_ShapeType.Arc, out layerName))
                {
                    FormMessage.ShowTextWithIcon(errorString, MessageBoxIcon.Hand);
                }
                else if (formMain.MapViewer.Get(layerName) != null)
                {
                    FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("228"), layerName), MessageBoxIcon.Hand);
                }
                else
                {
                    layerName = this.formMain.AddLayerFromFile(fileName, false);
                    if (layerName != null)
                    {
                        cmbDownstream.Items.Add(layerName);
                        cmbDownstream.SetSelectedIndex(cmbDownstream.Items.GetCount() - 1);
                        this.formMain.RefreshViewer();
                    }
                }
            }
        }
        catch (Exception exceptionLocal)
        {
            AppHelpers.ShowErrorDialog(exceptionLocal, null);
        }
        finally
        {
            openFileDialog1.Dispose();
            openFileDialog1 = null;
        }
    }

    /// <summary>
    /// Does not prompt for or create a layer itself; it adds whatever name GetBoundaryLayerName
    /// returns, and nothing when that name is null or empty.
    /// </summary>
    private void newDownstreamCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = this.formMain.GetMeshBuilder().GetBoundaryLayerName();
        if (!string.IsNullOrEmpty(layerName))
        {
            cmbDownstream.AddItem(layerName);
        }
    }

    private void clearObstructionCommand_Click(object sender, CommandEventArgs e)
    {
        cmbBlock.SetSelectedIndex(-1);
    }

    private void clearEdgeCommand_Click(object sender, CommandEventArgs e)
    {
        cmbEdge.SetSelectedIndex(-1);
    }

    private void clearDownstreamCommand_Click(object sender, CommandEventArgs e)
    {
        cmbDownstream.SetSelectedIndex(-1);
    }

    /// <summary>
    /// Closes without touching the mesh builder. btnCancel is also the form's CancelButton with
    /// DialogResult.Cancel, so Esc has the same effect.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Check for optional layers. An empty picker passes. A name that is not a vector layer in the
    /// viewer also passes. A vector layer must satisfy MeshBuilder.EnsureLayerFields for the given
    /// shape and fields; when it fails, the picker gets focus and false is returned.
    /// </summary>
    internal static bool ValidateLayerSource(ItemGridControl layerCombo, TGIS_ShapeType shapeType, FieldCatalog.FieldDefinition[] fields, string layerLabel)
    {
        if (string.IsNullOrEmpty(layerCombo.Text))
        {
            return true;
        }
        TGIS_LayerVector layerVector = AppContext.MainForm.MapViewer.Get(layerCombo.Text) as TGIS_LayerVector;
        if (layerVector != null && !MeshBuilder.EnsureLayerFields(layerVector, shapeType, fields, layerLabel))
        {
            layerCombo.Focus();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Check for the required boundary and nodes layers. An empty picker, a name not found in the
    /// viewer, or a layer of the wrong shape (points when isPointLayer is true, polygons otherwise)
    /// shows the localized message for that label, focuses the picker and returns false.
    /// </summary>
    internal static bool ValidateLayerChoice(ItemGridControl layerCombo, string layerLabel, bool isPointLayer)
    {
        string value = Localizer2.GetLocalizedString("1719");
        if (string.IsNullOrEmpty(layerCombo.Text))
        {
            // Drops the label's last character, its trailing colon: "bounding layer:" becomes
            // "bounding layer" before it goes into the message. An empty layerLabel stays empty.
            layerLabel = layerLabel.Substring(0, Math.Max(layerLabel.Length - 1, 0));
            value = string.Format(value, layerLabel);
            layerCombo.Focus();
            FormMessage.ShowTextWithIcon(value, MessageBoxIcon.Hand);
            return false;
        }

        // Get returning null leaves layer null, which fails the shape check below.
        var layer = (TGIS_LayerVector)AppContext.MainForm.MapViewer.Get(layerCombo.Text);

        bool cond;
        if (isPointLayer)
        {
            cond = layer != null && layer.DefaultShapeType == TGIS_ShapeType.Point;
        }
        else
        {
            cond = layer != null && layer.DefaultShapeType == TGIS_ShapeType.Polygon;
        }

        if (!cond)
        {
            // Same trimming as above. A label such as "2d nodes layer:" becomes "2d nodes layer"
            // before it is put into the message.
            layerLabel = layerLabel.Substring(0, Math.Max(layerLabel.Length - 1, 0));
            value = string.Format(value, layerLabel);
            layerCombo.Focus();
            FormMessage.ShowTextWithIcon(value, MessageBoxIcon.Hand);
            return false;
        }

        // Field checks come last. When they fail, false is returned without any focus or message
        // from this method.
        if (isPointLayer)
        {
            if (!MeshBuilder.EnsurePointFields(layer))
            {
                return false;
            }
        }
        else
        {
            if (!MeshBuilder.EnsureBoundingFields(layer))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// OK handler: validate, detect changes, confirm an on/off switch, save, then refresh. Any
    /// early return leaves the dialog open with nothing written to the mesh builder.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        bool needsRefresh = false;
        bool justEnabled = false;
        // Validation runs only with 2D enabled, so a user who is switching 2D off is never blocked
        // by bad layer choices.
        if (this.chk2D.Checked)
        {
            if (!this.ValidateInputs())
            {
                return;
            }
            if (this.HasChanges())
            {
                needsRefresh = true;
            }
        }
        // Switching the state needs confirmation: turning 2D on requires
        // CheckSwmmVersionUpdate(false) to return true, and turning it off requires the run-choice
        // dialog to return true.
        if (this.formMain.GetMeshBuilder().IsEnabled != this.chk2D.Checked)
        {
            needsRefresh = true;
            if (this.chk2D.Checked)
            {
                justEnabled = true;
                if (!this.formMain.CheckSwmmVersionUpdate(false))
                {
                    return;
                }
            }
            else if (!this.formMain.GetMeshBuilder().ShowRunChoiceDialog(this.Text, this))
            {
                return;
            }
        }
        this.SaveSettings();
        if (needsRefresh)
        {
            this.formMain.ProjectData.MarkChanged();
            this.formMain.RefreshAttributesAsync();
        }
        // Trace: the dialog opens with 2D off and the user ticks it and picks layers. Validation
        // passes, HasChanges is true, and IsEnabled (false) differs from the checkbox (true). So
        // justEnabled is set, the version check runs, SaveSettings stores everything, the project
        // is marked changed, the max values are updated and the cell layer is ensured.
        if (justEnabled)
        {
            this.formMain.GetMeshBuilder().NeedsRefresh = true;
            this.formMain.GetMeshBuilder().UpdateMaxValues();
        }
        if (this.formMain.GetMeshBuilder().IsEnabled)
        {
            this.formMain.GetMeshBuilder().EnsureCellLayer();
        }
        base.Close();
    }

    /// <summary>
    /// Copies every picker into the mesh builder and collects, in a case-insensitive set, the old
    /// and new names of the roles that changed. Each collected layer then gets
    /// LayerFieldConfig.AttachToLayer exactly once.
    /// </summary>
    private void SaveSettings()
    {
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        this.formMain.GetMeshBuilder().IsEnabled = this.chk2D.Checked;
        if (this.formMain.GetMeshBuilder().LayerName != this.cmbBoundary.Text)
        {
            this.AddLayerName(this.formMain.GetMeshBuilder().LayerName, dictionary);
            this.AddLayerName(this.cmbBoundary.Text, dictionary);
            this.formMain.GetMeshBuilder().LayerName = this.cmbBoundary.Text;
        }
        // The obstruction name is always passed to the setter, whether it changed or not, and is
        // never added to the set.
        this.formMain.GetMeshBuilder().SetObstructionLayer(this.cmbBlock.Text);
        if (this.formMain.GetMeshBuilder().PointsLayerName != this.cmbPoints.Text)
        {
            this.AddLayerName(this.formMain.GetMeshBuilder().PointsLayerName, dictionary);
            this.AddLayerName(this.cmbPoints.Text, dictionary);
            this.formMain.GetMeshBuilder().PointsLayerName = this.cmbPoints.Text;
        }
        // These four roles are assigned directly, with no comparison, so their layers never get
        // AttachToLayer from here.
        this.formMain.GetMeshBuilder().EdgeLayerName = this.cmbEdge.Text;
        this.formMain.GetMeshBuilder().OutLayerName = this.cmbDownstream.Text;
        this.formMain.GetMeshBuilder().CenterLineLayerName = this.cmbCenterline.Text;
        this.formMain.GetMeshBuilder().DemLayerName = this.cmbDEM.Text;
        // The getter is read again after SetElevationsLayerName runs. So the first AddLayerName
        // call receives the value that the setter left, and nothing is added when that value is
        // empty.
        if (this.formMain.GetMeshBuilder().CustomLayerName != this.cmbElevation.Text)
        {
            this.formMain.GetMeshBuilder().SetElevationsLayerName(this.cmbElevation.Text);
            if (!string.IsNullOrEmpty(this.formMain.GetMeshBuilder().CustomLayerName))
            {
                this.AddLayerName(this.formMain.GetMeshBuilder().CustomLayerName, dictionary);
                this.AddLayerName(this.cmbElevation.Text, dictionary);
            }
        }
        if (this.formMain.GetMeshBuilder().ConduitLayerName != this.cmbHydrograph.Text)
        {
            this.AddLayerName(this.formMain.GetMeshBuilder().ConduitLayerName, dictionary);
            this.AddLayerName(this.cmbHydrograph.Text, dictionary);
            this.formMain.GetMeshBuilder().ConduitLayerName = this.cmbHydrograph.Text;
        }

        if (this.formMain.GetMeshBuilder().InflowLayerName != this.cmbInflow.Text)
        {
            this.AddLayerName(this.formMain.GetMeshBuilder().InflowLayerName, dictionary);
            this.AddLayerName(this.cmbInflow.Text, dictionary);
            this.formMain.GetMeshBuilder().InflowLayerName = this.cmbInflow.Text;
        }
        if (this.formMain.GetMeshBuilder().GetDownspoutsLayerName() != this.cmbDownspouts.Text)
        {
            this.AddLayerName(this.formMain.GetMeshBuilder().GetDownspoutsLayerName(), dictionary);
            this.AddLayerName(this.cmbDownspouts.Text, dictionary);
            this.formMain.GetMeshBuilder().SetDownspoutsLayerName(this.cmbDownspouts.Text);
            // Derived values are recomputed only when the downspouts layer actually changed.
            this.formMain.GetMeshBuilder().UpdateDerivedValues();
        }
        if (this.formMain.GetMeshBuilder().ProfileLayerName != this.cmbProfile.Text)
        {
            this.AddLayerName(this.formMain.GetMeshBuilder().ProfileLayerName, dictionary);
            this.AddLayerName(this.cmbProfile.Text, dictionary);
            this.formMain.GetMeshBuilder().ProfileLayerName = this.cmbProfile.Text;
        }


        // Breakline and WSE are always overwritten and are never added to the set.
        this.formMain.GetMeshBuilder().BreaklineLayerName = this.cmbBreakline.Text;
        this.formMain.GetMeshBuilder().NodeLayerName = this.cmbWSE.Text;

        foreach (string layerName in dictionary.Keys)
        {
            LayerFieldConfig.AttachToLayer(layerName);
        }
    }

    /// <summary>
    /// Checks the two required layers first, then each optional layer's fields in row order, and
    /// stops at the first failure. Label texts are lowercased and passed through StripUnitSuffix
    /// for the messages, except the WSE label, which is not lowercased.
    /// </summary>
    private bool ValidateInputs()
    {
        if (!ValidateLayerChoice(this.cmbBoundary, this.lblBounding.Text.ToLower(), false))
        {
            return false;
        }
        if (!ValidateLayerChoice(this.cmbPoints, this.lblPoints.Text.ToLower(), true))
        {
            return false;
        }
        if (!Form2DSetup.ValidateLayerSource(this.cmbBlock, TGIS_ShapeType.Polygon, MeshBuilder.OutletFields(), AppHelpers.StripUnitSuffix(this.lblBlock.Text.ToLower())))
        {
            return false;
        }
        if (!Form2DSetup.ValidateLayerSource(this.cmbWSE, TGIS_ShapeType.Point, MeshBuilder.HeadFields(), AppHelpers.StripUnitSuffix(this.lblWSE.Text)))
        {
            return false;
        }
        if (!Form2DSetup.ValidateLayerSource(this.cmbHydrograph, TGIS_ShapeType.Arc, MeshBuilder.FlowFields(), AppHelpers.StripUnitSuffix(this.lblHydro.Text.ToLower())))
        {
            return false;
        }

        if (!Form2DSetup.ValidateLayerSource(this.cmbInflow, TGIS_ShapeType.Arc, MeshBuilder.FlowSeriesFields(), AppHelpers.StripUnitSuffix(this.lblInflow.Text.ToLower())))
        {
            return false;
        }
        if (!Form2DSetup.ValidateLayerSource(this.cmbDownspouts, TGIS_ShapeType.Point, MeshBuilder.BuildingFields(), AppHelpers.StripUnitSuffix(this.lblDownspouts.Text.ToLower())))
        {
            return false;
        }
        if (!Form2DSetup.ValidateLayerSource(this.cmbProfile, TGIS_ShapeType.Arc, MeshBuilder.NameFields(), AppHelpers.StripUnitSuffix(this.lblProfile.Text.ToLower())))
        {
            return false;
        }
        // The nodes and elevation pickers may not name the same layer, compared trimmed and
        // without regard to case. Nodes cannot be empty here because it was checked above, so two
        // empty pickers never trigger this. On a clash the elevation choice is cleared.
        if (AppHelpers.EqualsIgnoreCaseTrimmed(cmbPoints.Text, cmbElevation.Text))
        {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9282"), MessageBoxIcon.Hand);
            this.cmbElevation.Focus();
            cmbElevation.SetSelectedIndex(-1); return false;
        }
        return true;
    }

    /// <summary>
    /// True when any role's stored name differs from its picker's text. The string != here is
    /// ordinal and case-sensitive and treats null and "" as different. Every comparison runs, with
    /// no early exit.
    /// </summary>
    private bool HasChanges()
    {
        bool result = false;
        if (this.formMain.GetMeshBuilder().LayerName != this.cmbBoundary.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().GetObstructionLayerName() != this.cmbBlock.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().PointsLayerName != this.cmbPoints.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().EdgeLayerName != this.cmbEdge.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().OutLayerName != this.cmbDownstream.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().CenterLineLayerName != this.cmbCenterline.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().DemLayerName != this.cmbDEM.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().CustomLayerName != this.cmbElevation.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().ConduitLayerName != this.cmbHydrograph.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().BreaklineLayerName != this.cmbBreakline.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().NodeLayerName != this.cmbWSE.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().InflowLayerName != this.cmbInflow.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().GetDownspoutsLayerName() != this.cmbDownspouts.Text)
        {
            result = true;
        }
        if (this.formMain.GetMeshBuilder().ProfileLayerName != this.cmbProfile.Text)
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Skips null or empty names. The ContainsKey test matters because Dictionary.Add throws on a
    /// duplicate key, and a role's old and new names can match under the case-insensitive comparer.
    /// </summary>
    private void AddLayerName(string layerName, Dictionary<string, int> layerNames)
    {
        if (!string.IsNullOrEmpty(layerName) && !layerNames.ContainsKey(layerName))
        {
            layerNames.Add(layerName, 0);
        }
    }

    private void clearElevationCommand_Click(object sender, CommandEventArgs e)
    {
        cmbElevation.SetSelectedIndex(-1);
    }

    /// <summary>
    /// Blue marks the elevation layer, while the nodes layer from newPointsCommand_Click is red.
    /// </summary>
    private void newElevationCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Elevations";
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Point, layerName, Localizer2.GetLocalizedString("1776"), out layerVector, true))
        {
            MeshBuilder.InitializeLayer(layerVector, Color.Blue);
            cmbElevation.AddItem(layerVector.Name);
        }
    }

    private void openElevationCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("1777");
        string titleText = Localizer2.GetLocalizedString("1778");
        Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Point, errorText, titleText, cmbElevation);
    }

    private void clearHydrographCommand_Click(object sender, CommandEventArgs e)
    {
        cmbHydrograph.SetSelectedIndex(-1);
    }

    /// <summary>
    /// Adds FlowFields, the same set ValidateInputs checks for the hydrograph layer.
    /// </summary>
    private void newHydrographCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Hydrographs";
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, layerName, Localizer2.GetLocalizedString("1779"), out layerVector, true))
        {
            MeshBuilder.AddLayerFields(layerVector, TGIS_ShapeType.Arc, MeshBuilder.FlowFields());
            cmbHydrograph.AddItem(layerVector.Name);
        }
    }

    private void openHydrographCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("1780");
        string titleText = Localizer2.GetLocalizedString("1781");
        Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, errorText, titleText, cmbHydrograph);
    }
    private void openBreaklineCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("1332");
        string titleText = Localizer2.GetLocalizedString("6378");
        Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Arc, errorText, titleText, cmbBreakline);
    }

    /// <summary>
    /// The breakline layer gets neither fields nor a style; only its name is added to the picker.
    /// </summary>
    private void newBreaklineCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Breaklines";
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Arc, layerName, Localizer2.GetLocalizedString("3745"), out layerVector, true))
        {
            cmbBreakline.AddItem(layerVector.Name);
        }
    }

    private void clearBreaklineCommand_Click(object sender, CommandEventArgs e)
    {
        cmbBreakline.SetSelectedIndex(-1);
    }
    private void openWseCommand_Click(object sender, CommandEventArgs e)
    {
        string errorText = Localizer2.GetLocalizedString("1399");
        string titleText = Localizer2.GetLocalizedString("1396");
        Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Point, errorText, titleText, cmbWSE);
    }

    private void newWseCommand_Click(object sender, CommandEventArgs e)
    {
        string layerName = "Water surface elevations";
        TGIS_LayerVector layerVector;
        if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Point, layerName, Localizer2.GetLocalizedString("5361"), out layerVector, true))
        {
            // HeadFields matches the set ValidateInputs checks for the WSE picker, so a layer
            // created here passes it.
            MeshBuilder.AddLayerFields(layerVector, TGIS_ShapeType.Point, MeshBuilder.HeadFields());
            cmbWSE.AddItem(layerVector.Name);
        }
    }

    private void clearWseCommand_Click(object sender, CommandEventArgs e)
    {
        cmbWSE.SetSelectedIndex(-1);
    }

    /// <summary>
    /// Disposes components only when called from Dispose() and the container exists, then lets the
    /// base class release the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: positions, sizes, tab order and toolbar contents. Captions set here are
    /// replaced by setText, and every picker is created non-editable and sorted.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblBlock = new System.Windows.Forms.Label();
        this.lblBounding = new System.Windows.Forms.Label();
        this.lblPoints = new System.Windows.Forms.Label();
        this.btnOK = new Nevron.UI.WinForm.Controls.NButton();
        this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
        this.barBlock = new StyledToolbar();
        this.openObstructionCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newObstructionCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearObstructionCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.barBounding = new StyledToolbar();
        this.openBoundaryCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newBoundaryCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.barPoint = new StyledToolbar();
        this.openPointsCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newPointsCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.chk2D = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.barEdge = new StyledToolbar();
        this.openEdgeCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newEdgeCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearEdgeCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblEdge = new System.Windows.Forms.Label();
        this.barOut = new StyledToolbar();
        this.openDownstreamCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newDownstreamCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearDownstreamCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblDownstream = new System.Windows.Forms.Label();
        this.barCenterline = new StyledToolbar();
        this.openCenterlineCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newCenterlineCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearCenterlineCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblCenterline = new System.Windows.Forms.Label();
        this.barDEM = new StyledToolbar();
        this.openDemCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearDemCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblDEM = new System.Windows.Forms.Label();
        this.barElevation = new StyledToolbar();
        this.openElevationCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newElevationCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearElevationCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblElevation = new System.Windows.Forms.Label();
        this.barHydrograph = new StyledToolbar();
        this.openHydrographCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newHydrographCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearHydrographCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.lblHydro = new System.Windows.Forms.Label();
        this.cmbHydrograph = new ItemGridControl();
        this.cmbElevation = new ItemGridControl();
        this.cmbDEM = new ItemGridControl();
        this.cmbCenterline = new ItemGridControl();
        this.cmbDownstream = new ItemGridControl();
        this.cmbEdge = new ItemGridControl();
        this.cmbPoints = new ItemGridControl();
        this.cmbBlock = new ItemGridControl();
        this.cmbBoundary = new ItemGridControl();
        this.barBreakline = new StyledToolbar();
        this.openBreaklineCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newBreaklineCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearBreaklineCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.cmbBreakline = new ItemGridControl();
        this.lblBreakline = new System.Windows.Forms.Label();
        this.barWSE = new StyledToolbar();
        this.openWseCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newWseCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearWseCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.cmbWSE = new ItemGridControl();
        this.lblWSE = new System.Windows.Forms.Label();
        this.barInflow = new StyledToolbar();
        this.openInflowCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newInflowCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearInflowCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.cmbInflow = new ItemGridControl();
        this.lblInflow = new System.Windows.Forms.Label();
        this.barDownspouts = new StyledToolbar();
        this.openDownspoutsCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newDownspoutsCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearDownspoutsCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.cmbDownspouts = new ItemGridControl();
        this.lblDownspouts = new System.Windows.Forms.Label();
        this.barProfile = new StyledToolbar();
        this.openProfileCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.newProfileCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.clearProfileCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.cmbProfile = new ItemGridControl();
        this.lblProfile = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // lblBlock
        // 
        this.lblBlock.AutoSize = true;
        this.lblBlock.Location = new System.Drawing.Point(33, 160);
        this.lblBlock.Name = "lblBlock";
        this.lblBlock.Size = new System.Drawing.Size(89, 13);
        this.lblBlock.TabIndex = 69;
        this.lblBlock.Text = "Obstruction layer:";
        // 
        // lblBounding
        // 
        this.lblBounding.AutoSize = true;
        this.lblBounding.Location = new System.Drawing.Point(33, 52);
        this.lblBounding.Name = "lblBounding";
        this.lblBounding.Size = new System.Drawing.Size(80, 13);
        this.lblBounding.TabIndex = 68;
        this.lblBounding.Text = "Bounding layer:";
        // 
        // lblPoints
        // 
        this.lblPoints.AutoSize = true;
        this.lblPoints.Location = new System.Drawing.Point(33, 79);
        this.lblPoints.Name = "lblPoints";
        this.lblPoints.Size = new System.Drawing.Size(81, 13);
        this.lblPoints.TabIndex = 70;
        this.lblPoints.Text = "2D nodes layer:";
        // 
        // btnOK
        // 
        this.btnOK.Location = new System.Drawing.Point(280, 440);
        this.btnOK.Name = "btnOK";
        this.btnOK.Size = new System.Drawing.Size(75, 23);
        this.btnOK.TabIndex = 18;
        this.btnOK.Text = "OK";
        // 
        // btnCancel
        // 
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new System.Drawing.Point(361, 440);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 19;
        this.btnCancel.Text = "&Cancel";
        // 
        // barBlock
        // 
        this.barBlock.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barBlock.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openObstructionCommand,
            this.newObstructionCommand,
            this.clearObstructionCommand});
        this.barBlock.HasGripper = false;
        this.barBlock.Location = new System.Drawing.Point(359, 156);
        this.barBlock.Name = "barBlock";
        this.barBlock.Size = new System.Drawing.Size(70, 26);
        this.barBlock.Tag = "";
        // 
        // openObstructionCommand
        // 
        this.openObstructionCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newObstructionCommand
        // 
        this.newObstructionCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // barBounding
        // 
        this.barBounding.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barBounding.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openBoundaryCommand,
            this.newBoundaryCommand});
        this.barBounding.HasGripper = false;
        this.barBounding.Location = new System.Drawing.Point(359, 48);
        this.barBounding.Name = "barBounding";
        this.barBounding.Size = new System.Drawing.Size(48, 26);
        this.barBounding.Tag = "";
        // 
        // openBoundaryCommand
        // 
        this.openBoundaryCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newBoundaryCommand
        // 
        this.newBoundaryCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // barPoint
        // 
        this.barPoint.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barPoint.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openPointsCommand,
            this.newPointsCommand});
        this.barPoint.HasGripper = false;
        this.barPoint.Location = new System.Drawing.Point(359, 75);
        this.barPoint.Name = "barPoint";
        this.barPoint.Size = new System.Drawing.Size(48, 26);
        this.barPoint.Tag = "";
        // 
        // openPointsCommand
        // 
        this.openPointsCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newPointsCommand
        // 
        this.newPointsCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // chk2D
        // 
        this.chk2D.ButtonProperties.BorderOffset = 2;
        this.chk2D.Location = new System.Drawing.Point(36, 22);
        this.chk2D.Name = "chk2D";
        this.chk2D.Size = new System.Drawing.Size(222, 17);
        this.chk2D.TabIndex = 0;
        this.chk2D.Text = "Enable 2D modeling";
        // 
        // barEdge
        // 
        this.barEdge.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barEdge.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openEdgeCommand,
            this.newEdgeCommand,
            this.clearEdgeCommand});
        this.barEdge.HasGripper = false;
        this.barEdge.Location = new System.Drawing.Point(359, 210);
        this.barEdge.Name = "barEdge";
        this.barEdge.Size = new System.Drawing.Size(70, 26);
        this.barEdge.Tag = "";
        // 
        // openEdgeCommand
        // 
        this.openEdgeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newEdgeCommand
        // 
        this.newEdgeCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // lblEdge
        // 
        this.lblEdge.AutoSize = true;
        this.lblEdge.Location = new System.Drawing.Point(33, 214);
        this.lblEdge.Name = "lblEdge";
        this.lblEdge.Size = new System.Drawing.Size(60, 13);
        this.lblEdge.TabIndex = 73;
        this.lblEdge.Text = "Edge layer:";
        // 
        // barOut
        // 
        this.barOut.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barOut.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openDownstreamCommand,
            this.newDownstreamCommand,
            this.clearDownstreamCommand});
        this.barOut.HasGripper = false;
        this.barOut.Location = new System.Drawing.Point(359, 291);
        this.barOut.Name = "barOut";
        this.barOut.Size = new System.Drawing.Size(70, 26);
        this.barOut.Tag = "";
        // 
        // openDownstreamCommand
        // 
        this.openDownstreamCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newDownstreamCommand
        // 
        this.newDownstreamCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // lblDownstream
        // 
        this.lblDownstream.AutoSize = true;
        this.lblDownstream.Location = new System.Drawing.Point(33, 295);
        this.lblDownstream.Name = "lblDownstream";
        this.lblDownstream.Size = new System.Drawing.Size(94, 13);
        this.lblDownstream.TabIndex = 79;
        this.lblDownstream.Text = "Downstream layer:";
        // 
        // barCenterline
        // 
        this.barCenterline.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barCenterline.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openCenterlineCommand,
            this.newCenterlineCommand,
            this.clearCenterlineCommand});
        this.barCenterline.HasGripper = false;
        this.barCenterline.Location = new System.Drawing.Point(359, 237);
        this.barCenterline.Name = "barCenterline";
        this.barCenterline.Size = new System.Drawing.Size(70, 26);
        this.barCenterline.Tag = "";
        // 
        // openCenterlineCommand
        // 
        this.openCenterlineCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newCenterlineCommand
        // 
        this.newCenterlineCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // lblCenterline
        // 
        this.lblCenterline.AutoSize = true;
        this.lblCenterline.Location = new System.Drawing.Point(33, 241);
        this.lblCenterline.Name = "lblCenterline";
        this.lblCenterline.Size = new System.Drawing.Size(82, 13);
        this.lblCenterline.TabIndex = 86;
        this.lblCenterline.Text = "Centerline layer:";
        // 
        // barDEM
        // 
        this.barDEM.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barDEM.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openDemCommand,
            this.clearDemCommand});
        this.barDEM.HasGripper = false;
        this.barDEM.Location = new System.Drawing.Point(359, 399);
        this.barDEM.Name = "barDEM";
        this.barDEM.Size = new System.Drawing.Size(48, 26);
        this.barDEM.Tag = "";
        // 
        // openDemCommand
        // 
        this.openDemCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // lblDEM
        // 
        this.lblDEM.AutoSize = true;
        this.lblDEM.Location = new System.Drawing.Point(33, 403);
        this.lblDEM.Name = "lblDEM";
        this.lblDEM.Size = new System.Drawing.Size(59, 13);
        this.lblDEM.TabIndex = 90;
        this.lblDEM.Text = "DEM layer:";
        // 
        // barElevation
        // 
        this.barElevation.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barElevation.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openElevationCommand,
            this.newElevationCommand,
            this.clearElevationCommand});
        this.barElevation.HasGripper = false;
        this.barElevation.Location = new System.Drawing.Point(359, 102);
        this.barElevation.Name = "barElevation";
        this.barElevation.Size = new System.Drawing.Size(70, 26);
        this.barElevation.Tag = "";
        // 
        // openElevationCommand
        // 
        this.openElevationCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newElevationCommand
        // 
        this.newElevationCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // lblElevation
        // 
        this.lblElevation.AutoSize = true;
        this.lblElevation.Location = new System.Drawing.Point(33, 106);
        this.lblElevation.Name = "lblElevation";
        this.lblElevation.Size = new System.Drawing.Size(79, 13);
        this.lblElevation.TabIndex = 99;
        this.lblElevation.Text = "Elevation layer:";
        // 
        // barHydrograph
        // 
        this.barHydrograph.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barHydrograph.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openHydrographCommand,
            this.newHydrographCommand,
            this.clearHydrographCommand});
        this.barHydrograph.HasGripper = false;
        this.barHydrograph.Location = new System.Drawing.Point(359, 345);
        this.barHydrograph.Name = "barHydrograph";
        this.barHydrograph.Size = new System.Drawing.Size(70, 26);
        this.barHydrograph.Tag = "";
        // 
        // openHydrographCommand
        // 
        this.openHydrographCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newHydrographCommand
        // 
        this.newHydrographCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // lblHydro
        // 
        this.lblHydro.AutoSize = true;
        this.lblHydro.Location = new System.Drawing.Point(33, 349);
        this.lblHydro.Name = "lblHydro";
        this.lblHydro.Size = new System.Drawing.Size(90, 13);
        this.lblHydro.TabIndex = 109;
        this.lblHydro.Text = "Hydrograph layer:";
        // 
        // cmbHydrograph
        // 
        this.cmbHydrograph.SetEditable(false);
        this.cmbHydrograph.SetListBackColor(System.Drawing.Color.White);
        this.cmbHydrograph.SetEmptyText(null);
        this.cmbHydrograph.SetDropDownWidth(219);
        this.cmbHydrograph.SetSorted(true);
        this.cmbHydrograph.Location = new System.Drawing.Point(133, 347);
        this.cmbHydrograph.Name = "cmbHydrograph";
        this.cmbHydrograph.Size = new System.Drawing.Size(219, 21);
        this.cmbHydrograph.TabIndex = 9;
        // 
        // cmbElevation
        // 
        this.cmbElevation.SetEditable(false);
        this.cmbElevation.SetListBackColor(System.Drawing.Color.White);
        this.cmbElevation.SetEmptyText(null);
        this.cmbElevation.SetDropDownWidth(219);
        this.cmbElevation.SetSorted(true);
        this.cmbElevation.Location = new System.Drawing.Point(133, 104);
        this.cmbElevation.Name = "cmbElevation";
        this.cmbElevation.Size = new System.Drawing.Size(219, 21);
        this.cmbElevation.TabIndex = 3;
        // 
        // cmbDEM
        // 
        this.cmbDEM.SetEditable(false);
        this.cmbDEM.SetListBackColor(System.Drawing.Color.White);
        this.cmbDEM.SetEmptyText(null);
        this.cmbDEM.SetDropDownWidth(219);
        this.cmbDEM.SetSorted(true);
        this.cmbDEM.Location = new System.Drawing.Point(133, 401);
        this.cmbDEM.Name = "cmbDEM";
        this.cmbDEM.Size = new System.Drawing.Size(219, 21);
        this.cmbDEM.TabIndex = 11;
        // 
        // cmbCenterline
        // 
        this.cmbCenterline.SetEditable(false);
        this.cmbCenterline.SetListBackColor(System.Drawing.Color.White);
        this.cmbCenterline.SetEmptyText(null);
        this.cmbCenterline.SetDropDownWidth(219);
        this.cmbCenterline.SetSorted(true);
        this.cmbCenterline.Location = new System.Drawing.Point(133, 239);
        this.cmbCenterline.Name = "cmbCenterline";
        this.cmbCenterline.Size = new System.Drawing.Size(219, 21);
        this.cmbCenterline.TabIndex = 7;
        // 
        // cmbDownstream
        // 
        this.cmbDownstream.SetEditable(false);
        this.cmbDownstream.SetListBackColor(System.Drawing.Color.White);
        this.cmbDownstream.SetEmptyText(null);
        this.cmbDownstream.SetDropDownWidth(219);
        this.cmbDownstream.SetSorted(true);
        this.cmbDownstream.Location = new System.Drawing.Point(133, 293);
        this.cmbDownstream.Name = "cmbDownstream";
        this.cmbDownstream.Size = new System.Drawing.Size(219, 21);
        this.cmbDownstream.TabIndex = 8;
        // 
        // cmbEdge
        // 
        this.cmbEdge.SetEditable(false);
        this.cmbEdge.SetListBackColor(System.Drawing.Color.White);
        this.cmbEdge.SetEmptyText(null);
        this.cmbEdge.SetDropDownWidth(219);
        this.cmbEdge.SetSorted(true);
        this.cmbEdge.Location = new System.Drawing.Point(133, 212);
        this.cmbEdge.Name = "cmbEdge";
        this.cmbEdge.Size = new System.Drawing.Size(219, 21);
        this.cmbEdge.TabIndex = 6;
        // 
        // cmbPoints
        // 
        this.cmbPoints.SetEditable(false);
        this.cmbPoints.SetListBackColor(System.Drawing.Color.White);
        this.cmbPoints.SetEmptyText(null);
        this.cmbPoints.SetDropDownWidth(219);
        this.cmbPoints.SetSorted(true);
        this.cmbPoints.Location = new System.Drawing.Point(133, 77);
        this.cmbPoints.Name = "cmbPoints";
        this.cmbPoints.Size = new System.Drawing.Size(219, 21);
        this.cmbPoints.TabIndex = 2;
        // 
        // cmbBlock
        // 
        this.cmbBlock.SetEditable(false);
        this.cmbBlock.SetListBackColor(System.Drawing.Color.White);
        this.cmbBlock.SetEmptyText(null);
        this.cmbBlock.SetDropDownWidth(219);
        this.cmbBlock.SetSorted(true);
        this.cmbBlock.Location = new System.Drawing.Point(133, 158);
        this.cmbBlock.Name = "cmbBlock";
        this.cmbBlock.Size = new System.Drawing.Size(219, 21);
        this.cmbBlock.TabIndex = 5;
        // 
        // cmbBoundary
        // 
        this.cmbBoundary.SetEditable(false);
        this.cmbBoundary.SetListBackColor(System.Drawing.Color.White);
        this.cmbBoundary.SetEmptyText(null);
        this.cmbBoundary.SetDropDownWidth(219);
        this.cmbBoundary.SetSorted(true);
        this.cmbBoundary.Location = new System.Drawing.Point(133, 50);
        this.cmbBoundary.Name = "cmbBoundary";
        this.cmbBoundary.Size = new System.Drawing.Size(219, 21);
        this.cmbBoundary.TabIndex = 1;
        // 
        // barBreakline
        // 
        this.barBreakline.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barBreakline.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openBreaklineCommand,
            this.newBreaklineCommand,
            this.clearBreaklineCommand});
        this.barBreakline.HasGripper = false;
        this.barBreakline.Location = new System.Drawing.Point(359, 129);
        this.barBreakline.Name = "barBreakline";
        this.barBreakline.Size = new System.Drawing.Size(70, 26);
        this.barBreakline.Tag = "";
        // 
        // openBreaklineCommand
        // 
        this.openBreaklineCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newBreaklineCommand
        // 
        this.newBreaklineCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // cmbBreakline
        // 
        this.cmbBreakline.SetEditable(false);
        this.cmbBreakline.SetListBackColor(System.Drawing.Color.White);
        this.cmbBreakline.SetEmptyText(null);
        this.cmbBreakline.SetDropDownWidth(219);
        this.cmbBreakline.SetSorted(true);
        this.cmbBreakline.Location = new System.Drawing.Point(133, 131);
        this.cmbBreakline.Name = "cmbBreakline";
        this.cmbBreakline.Size = new System.Drawing.Size(219, 21);
        this.cmbBreakline.TabIndex = 4;
        // 
        // lblBreakline
        // 
        this.lblBreakline.AutoSize = true;
        this.lblBreakline.Location = new System.Drawing.Point(33, 133);
        this.lblBreakline.Name = "lblBreakline";
        this.lblBreakline.Size = new System.Drawing.Size(79, 13);
        this.lblBreakline.TabIndex = 120;
        this.lblBreakline.Text = "Breakline layer:";
        // 
        // barWSE
        // 
        this.barWSE.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barWSE.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openWseCommand,
            this.newWseCommand,
            this.clearWseCommand});
        this.barWSE.HasGripper = false;
        this.barWSE.Location = new System.Drawing.Point(359, 372);
        this.barWSE.Name = "barWSE";
        this.barWSE.Size = new System.Drawing.Size(70, 26);
        this.barWSE.Tag = "";
        // 
        // openWseCommand
        // 
        this.openWseCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newWseCommand
        // 
        this.newWseCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // cmbWSE
        // 
        this.cmbWSE.SetEditable(false);
        this.cmbWSE.SetListBackColor(System.Drawing.Color.White);
        this.cmbWSE.SetEmptyText(null);
        this.cmbWSE.SetDropDownWidth(219);
        this.cmbWSE.SetSorted(true);
        this.cmbWSE.Location = new System.Drawing.Point(133, 374);
        this.cmbWSE.Name = "cmbWSE";
        this.cmbWSE.Size = new System.Drawing.Size(219, 21);
        this.cmbWSE.TabIndex = 10;
        // 
        // lblWSE
        // 
        this.lblWSE.AutoSize = true;
        this.lblWSE.Location = new System.Drawing.Point(33, 376);
        this.lblWSE.Name = "lblWSE";
        this.lblWSE.Size = new System.Drawing.Size(60, 13);
        this.lblWSE.TabIndex = 132;
        this.lblWSE.Text = "WSE layer:";
        // 
        // barInflow
        // 
        this.barInflow.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barInflow.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openInflowCommand,
            this.newInflowCommand,
            this.clearInflowCommand});
        this.barInflow.HasGripper = false;
        this.barInflow.Location = new System.Drawing.Point(359, 264);
        this.barInflow.Name = "barInflow";
        this.barInflow.Size = new System.Drawing.Size(70, 26);
        this.barInflow.Tag = "";
        // 
        // openInflowCommand
        // 
        this.openInflowCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newInflowCommand
        // 
        this.newInflowCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // cmbInflow
        // 
        this.cmbInflow.SetEditable(false);
        this.cmbInflow.SetListBackColor(System.Drawing.Color.White);
        this.cmbInflow.SetEmptyText(null);
        this.cmbInflow.SetDropDownWidth(219);
        this.cmbInflow.SetSorted(true);
        this.cmbInflow.Location = new System.Drawing.Point(133, 266);
        this.cmbInflow.Name = "cmbInflow";
        this.cmbInflow.Size = new System.Drawing.Size(219, 21);
        this.cmbInflow.TabIndex = 144;
        // 
        // lblInflow
        // 
        this.lblInflow.AutoSize = true;
        this.lblInflow.Location = new System.Drawing.Point(33, 268);
        this.lblInflow.Name = "lblInflow";
        this.lblInflow.Size = new System.Drawing.Size(63, 13);
        this.lblInflow.TabIndex = 145;
        this.lblInflow.Text = "Inflow layer:";
        // 
        // barDownspouts
        // 
        this.barDownspouts.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barDownspouts.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openDownspoutsCommand,
            this.newDownspoutsCommand,
            this.clearDownspoutsCommand});
        this.barDownspouts.HasGripper = false;
        this.barDownspouts.Location = new System.Drawing.Point(359, 183);
        this.barDownspouts.Name = "barDownspouts";
        this.barDownspouts.Size = new System.Drawing.Size(70, 26);
        this.barDownspouts.Tag = "";
        // 
        // openDownspoutsCommand
        // 
        this.openDownspoutsCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newDownspoutsCommand
        // 
        this.newDownspoutsCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // cmbDownspouts
        // 
        this.cmbDownspouts.SetEditable(false);
        this.cmbDownspouts.SetListBackColor(System.Drawing.Color.White);
        this.cmbDownspouts.SetEmptyText(null);
        this.cmbDownspouts.SetDropDownWidth(219);
        this.cmbDownspouts.SetSorted(true);
        this.cmbDownspouts.Location = new System.Drawing.Point(133, 185);
        this.cmbDownspouts.Name = "cmbDownspouts";
        this.cmbDownspouts.Size = new System.Drawing.Size(219, 21);
        this.cmbDownspouts.TabIndex = 148;
        // 
        // lblDownspouts
        // 
        this.lblDownspouts.AutoSize = true;
        this.lblDownspouts.Location = new System.Drawing.Point(33, 187);
        this.lblDownspouts.Name = "lblDownspouts";
        this.lblDownspouts.Size = new System.Drawing.Size(94, 13);
        this.lblDownspouts.TabIndex = 149;
        this.lblDownspouts.Text = "Downspouts layer:";
        // 
        // barProfile
        // 
        this.barProfile.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Solid;
        this.barProfile.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.openProfileCommand,
            this.newProfileCommand,
            this.clearProfileCommand});
        this.barProfile.HasGripper = false;
        this.barProfile.Location = new System.Drawing.Point(359, 318);
        this.barProfile.Name = "barProfile";
        this.barProfile.Size = new System.Drawing.Size(70, 26);
        this.barProfile.Tag = "";
        // 
        // openProfileCommand
        // 
        this.openProfileCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
        // 
        // newProfileCommand
        // 
        this.newProfileCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_newProject;
        // 
        // cmbProfile
        // 
        this.cmbProfile.SetEditable(false);
        this.cmbProfile.SetListBackColor(System.Drawing.Color.White);
        this.cmbProfile.SetEmptyText(null);
        this.cmbProfile.SetDropDownWidth(219);
        this.cmbProfile.SetSorted(true);
        this.cmbProfile.Location = new System.Drawing.Point(133, 320);
        this.cmbProfile.Name = "cmbProfile";
        this.cmbProfile.Size = new System.Drawing.Size(219, 21);
        this.cmbProfile.TabIndex = 152;
        // 
        // lblProfile
        // 
        this.lblProfile.AutoSize = true;
        this.lblProfile.Location = new System.Drawing.Point(33, 322);
        this.lblProfile.Name = "lblProfile";
        this.lblProfile.Size = new System.Drawing.Size(64, 13);
        this.lblProfile.TabIndex = 153;
        this.lblProfile.Text = "Profile layer:";
        // 
        // Form2DSetup
        // 
        this.AcceptButton = this.btnOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new System.Drawing.Size(448, 475);
        this.Controls.Add(this.barProfile);
        this.Controls.Add(this.cmbProfile);
        this.Controls.Add(this.lblProfile);
        this.Controls.Add(this.barDownspouts);
        this.Controls.Add(this.cmbDownspouts);
        this.Controls.Add(this.lblDownspouts);
        this.Controls.Add(this.barInflow);
        this.Controls.Add(this.cmbInflow);
        this.Controls.Add(this.lblInflow);
        this.Controls.Add(this.barWSE);
        this.Controls.Add(this.cmbWSE);
        this.Controls.Add(this.lblWSE);
        this.Controls.Add(this.barBreakline);
        this.Controls.Add(this.cmbBreakline);
        this.Controls.Add(this.lblBreakline);
        this.Controls.Add(this.barHydrograph);
        this.Controls.Add(this.cmbHydrograph);
        this.Controls.Add(this.lblHydro);
        this.Controls.Add(this.barElevation);
        this.Controls.Add(this.cmbElevation);
        this.Controls.Add(this.lblElevation);
        this.Controls.Add(this.cmbDEM);
        this.Controls.Add(this.barDEM);
        this.Controls.Add(this.lblDEM);
        this.Controls.Add(this.barCenterline);
        this.Controls.Add(this.cmbCenterline);
        this.Controls.Add(this.lblCenterline);
        this.Controls.Add(this.barOut);
        this.Controls.Add(this.cmbDownstream);
        this.Controls.Add(this.lblDownstream);
        this.Controls.Add(this.barEdge);
        this.Controls.Add(this.cmbEdge);
        this.Controls.Add(this.lblEdge);
        this.Controls.Add(this.chk2D);
        this.Controls.Add(this.barPoint);
        this.Controls.Add(this.barBlock);
        this.Controls.Add(this.barBounding);
        this.Controls.Add(this.cmbPoints);
        this.Controls.Add(this.cmbBlock);
        this.Controls.Add(this.lblBlock);
        this.Controls.Add(this.cmbBoundary);
        this.Controls.Add(this.lblBounding);
        this.Controls.Add(this.lblPoints);
        this.Controls.Add(this.btnOK);
        this.Controls.Add(this.btnCancel);
        this.Name = "Form2DSetup";
        this.Text = "FormCreate2D";
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion
}
