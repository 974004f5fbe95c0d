#pragma warning disable

using PCSWMM;

partial class MapControl
{
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblLocation = new System.Windows.Forms.Label();
        this.lblTime = new System.Windows.Forms.Label();
        this.AnimateControl = new Configure();
        this.barAnimate = new StyledToolbar();
        this.stepBackCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.moveCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.stepForwardCommand = new Nevron.UI.WinForm.Controls.NCommand();
        this.pnlOverview = new Nevron.UI.WinForm.Controls.NDecorator();
        this.pnlMain = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlAnimate = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlMove = new Nevron.UI.WinForm.Controls.NUIPanel();
        this.pnlDensify = new System.Windows.Forms.Panel();
        this.btnUndoDensify = new Nevron.UI.WinForm.Controls.NButton();
        this.lblLayerToDensify = new System.Windows.Forms.Label();
        this.lblDencifyUnits = new System.Windows.Forms.Label();
        this.btnDensify = new Nevron.UI.WinForm.Controls.NButton();
        this.lblMaxDensifyDistance = new System.Windows.Forms.Label();
        this.txtMaxDensifyDistance = new CaptionTextBox();
        this.pnlSimplify = new System.Windows.Forms.Panel();
        this.btnUndoSimplify = new Nevron.UI.WinForm.Controls.NButton();
        this.lblLayerToSimplify = new System.Windows.Forms.Label();
        this.lblUnits = new System.Windows.Forms.Label();
        this.btnSimplify = new Nevron.UI.WinForm.Controls.NButton();
        this.lblMaxDistance = new System.Windows.Forms.Label();
        this.txtMaxDistance = new CaptionTextBox();
        this.btnStraighten = new Nevron.UI.WinForm.Controls.NButton();
        this.barStraighten = new ClickJumpTrackBar();
        this.pnlTranslate = new System.Windows.Forms.Panel();
        this.txtDifferenceY = new CaptionTextBox();
        this.barTarget = new StyledToolbar();
        this.barBase = new StyledToolbar();
        this.lblDeltaY = new System.Windows.Forms.Label();
        this.txtDifferenceX = new CaptionTextBox();
        this.lblDeltaX = new System.Windows.Forms.Label();
        this.txtTargetY = new CaptionTextBox();
        this.txtTargetX = new CaptionTextBox();
        this.btnTranslate = new Nevron.UI.WinForm.Controls.NButton();
        this.txtBaseY = new CaptionTextBox();
        this.txtBaseX = new CaptionTextBox();
        this.label9 = new System.Windows.Forms.Label();
        this.label12 = new System.Windows.Forms.Label();
        this.label11 = new System.Windows.Forms.Label();
        this.label8 = new System.Windows.Forms.Label();
        this.pnlRotate = new System.Windows.Forms.Panel();
        this.barCenter = new StyledToolbar();
        this.btnRotate = new Nevron.UI.WinForm.Controls.NButton();
        this.label5 = new System.Windows.Forms.Label();
        this.txtDeg = new CaptionTextBox();
        this.txtY = new CaptionTextBox();
        this.txtX = new CaptionTextBox();
        this.label4 = new System.Windows.Forms.Label();
        this.label2 = new System.Windows.Forms.Label();
        this.chkReverse = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.txtSnapDist = new CaptionTextBox();
        this.cmbSnapLayers = new ComboBoxWithDefaultText();
        this.lblSnapLayer = new System.Windows.Forms.Label();
        this.lblSnapDist = new System.Windows.Forms.Label();
        this.lblMode = new System.Windows.Forms.Label();
        this.lblLayer = new System.Windows.Forms.Label();
        this.toolbarDecorator = new ToolbarDecorator();
        this.pnlLeft = new Nevron.UI.WinForm.Controls.NUIPanel();
        ((System.ComponentModel.ISupportInitialize)(this.pnlOverview)).BeginInit();
        this.pnlAnimate.SuspendLayout();
        this.pnlMove.SuspendLayout();
        this.pnlDensify.SuspendLayout();
        this.pnlSimplify.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.barStraighten)).BeginInit();
        this.pnlTranslate.SuspendLayout();
        this.pnlRotate.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.toolbarDecorator)).BeginInit();
        this.SuspendLayout();
        // 
        // lblLocation
        // 
        this.lblLocation.AutoSize = true;
        this.lblLocation.Location = new System.Drawing.Point(582, 13);
        this.lblLocation.Name = "lblLocation";
        this.lblLocation.Size = new System.Drawing.Size(33, 13);
        this.lblLocation.TabIndex = 148;
        this.lblLocation.Text = "Time:";
        // 
        // lblTime
        // 
        this.lblTime.AutoSize = true;
        this.lblTime.Location = new System.Drawing.Point(543, 13);
        this.lblTime.Name = "lblTime";
        this.lblTime.Size = new System.Drawing.Size(33, 13);
        this.lblTime.TabIndex = 146;
        this.lblTime.Text = "Time:";
        // 
        // AnimateControl
        // 
        this.AnimateControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
        this.AnimateControl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
        this.AnimateControl.Location = new System.Drawing.Point(130, 5);
        this.AnimateControl.SetMaximum(0);
        this.AnimateControl.Name = "AnimateControl";
        this.AnimateControl.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
        this.AnimateControl.Size = new System.Drawing.Size(396, 30);
        this.AnimateControl.TabIndex = 1;
        // 
        // barAnimate
        // 
        this.barAnimate.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
        this.barAnimate.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] {
            this.stepBackCommand,
            this.moveCommand,
            this.stepForwardCommand});
        this.barAnimate.CommandSize = new System.Drawing.Size(24, 24);
        this.barAnimate.HasGripper = false;
        this.barAnimate.ImageSize = new System.Drawing.Size(24, 24);
        this.barAnimate.Location = new System.Drawing.Point(0, 0);
        this.barAnimate.Name = "barAnimate";
        this.barAnimate.Size = new System.Drawing.Size(94, 34);
        this.barAnimate.Text = "nToolbar1";
        // 
        // stepBackCommand
        // 
        this.stepBackCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.Back24;
        // 
        // moveCommand
        // 
        this.moveCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.Play24;
        // 
        // stepForwardCommand
        // 
        this.stepForwardCommand.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources.Next24;
        // 
        // pnlOverview
        // 
        this.pnlOverview.FillInfo.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
        this.pnlOverview.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        this.pnlOverview.Location = new System.Drawing.Point(615, 414);
        this.pnlOverview.Name = "pnlOverview";
        this.pnlOverview.Padding = new System.Windows.Forms.Padding(5);
        this.pnlOverview.Size = new System.Drawing.Size(190, DefaultSpacing);
        this.pnlOverview.TabIndex = 6;
        this.pnlOverview.Text = "nDecorator1";
        // 
        // pnlMain
        // 
        this.pnlMain.FillInfo.Draw = false;
        this.pnlMain.Location = new System.Drawing.Point(17, 39);
        this.pnlMain.Name = "pnlMain";
        this.pnlMain.Size = new System.Drawing.Size(563, 428);
        this.pnlMain.TabIndex = 7;
        this.pnlMain.Text = "nuiPanel1";
        this.pnlMain.UseCustomScrollBars = true;
        // 
        // pnlAnimate
        // 
        this.pnlAnimate.Controls.Add(this.lblLocation);
        this.pnlAnimate.Controls.Add(this.lblTime);
        this.pnlAnimate.Controls.Add(this.AnimateControl);
        this.pnlAnimate.Controls.Add(this.barAnimate);
        this.pnlAnimate.FillInfo.Draw = false;
        this.pnlAnimate.Location = new System.Drawing.Point(42, 516);
        this.pnlAnimate.Name = "pnlAnimate";
        this.pnlAnimate.Size = new System.Drawing.Size(727, 57);
        this.pnlAnimate.TabIndex = 10;
        this.pnlAnimate.UseCustomScrollBars = true;
        // 
        // pnlMove
        // 
        this.pnlMove.Controls.Add(this.pnlDensify);
        this.pnlMove.Controls.Add(this.pnlSimplify);
        this.pnlMove.Controls.Add(this.btnStraighten);
        this.pnlMove.Controls.Add(this.barStraighten);
        this.pnlMove.Controls.Add(this.pnlTranslate);
        this.pnlMove.Controls.Add(this.pnlRotate);
        this.pnlMove.Controls.Add(this.chkReverse);
        this.pnlMove.Controls.Add(this.txtSnapDist);
        this.pnlMove.Controls.Add(this.cmbSnapLayers);
        this.pnlMove.Controls.Add(this.lblSnapLayer);
        this.pnlMove.Controls.Add(this.lblSnapDist);
        this.pnlMove.Controls.Add(this.lblMode);
        this.pnlMove.Controls.Add(this.lblLayer);
        this.pnlMove.Location = new System.Drawing.Point(613, 113);
        this.pnlMove.Name = "pnlMove";
        this.pnlMove.Size = new System.Drawing.Size(801, 277);
        this.pnlMove.TabIndex = 8;
        this.pnlMove.Text = "nuiPanel1";
        this.pnlMove.UseCustomScrollBars = true;
        // 
        // pnlDensify
        // 
        this.pnlDensify.Controls.Add(this.btnUndoDensify);
        this.pnlDensify.Controls.Add(this.lblLayerToDensify);
        this.pnlDensify.Controls.Add(this.lblDencifyUnits);
        this.pnlDensify.Controls.Add(this.btnDensify);
        this.pnlDensify.Controls.Add(this.lblMaxDensifyDistance);
        this.pnlDensify.Controls.Add(this.txtMaxDensifyDistance);
        this.pnlDensify.Location = new System.Drawing.Point(3, 215);
        this.pnlDensify.Name = "pnlDensify";
        this.pnlDensify.Size = new System.Drawing.Size(490, 49);
        this.pnlDensify.TabIndex = 21;
        // 
        // btnUndoDensify
        // 
        this.btnUndoDensify.Location = new System.Drawing.Point(396, 24);
        this.btnUndoDensify.Name = "btnUndoDensify";
        this.btnUndoDensify.Size = new System.Drawing.Size(DefaultSpacing, 23);
        this.btnUndoDensify.TabIndex = 18;
        this.btnUndoDensify.Text = "Rotate";
        this.btnUndoDensify.UseVisualStyleBackColor = false;
        // 
        // lblLayerToDensify
        // 
        this.lblLayerToDensify.AutoSize = true;
        this.lblLayerToDensify.BackColor = System.Drawing.Color.Transparent;
        this.lblLayerToDensify.Location = new System.Drawing.Point(3, 6);
        this.lblLayerToDensify.Name = "lblLayerToDensify";
        this.lblLayerToDensify.Size = new System.Drawing.Size(65, 13);
        this.lblLayerToDensify.TabIndex = 20;
        this.lblLayerToDensify.Text = "place holder";
        // 
        // lblDencifyUnits
        // 
        this.lblDencifyUnits.AutoSize = true;
        this.lblDencifyUnits.BackColor = System.Drawing.Color.Transparent;
        this.lblDencifyUnits.Location = new System.Drawing.Point(243, 29);
        this.lblDencifyUnits.Name = "lblDencifyUnits";
        this.lblDencifyUnits.Size = new System.Drawing.Size(17, 13);
        this.lblDencifyUnits.TabIndex = 16;
        this.lblDencifyUnits.Text = "Y:";
        // 
        // btnDensify
        // 
        this.btnDensify.Location = new System.Drawing.Point(315, 24);
        this.btnDensify.Name = "btnDensify";
        this.btnDensify.Size = new System.Drawing.Size(DefaultSpacing, 23);
        this.btnDensify.TabIndex = 15;
        this.btnDensify.Text = "Rotate";
        this.btnDensify.UseVisualStyleBackColor = false;
        // 
        // lblMaxDensifyDistance
        // 
        this.lblMaxDensifyDistance.AutoSize = true;
        this.lblMaxDensifyDistance.BackColor = System.Drawing.Color.Transparent;
        this.lblMaxDensifyDistance.Location = new System.Drawing.Point(3, 29);
        this.lblMaxDensifyDistance.Name = "lblMaxDensifyDistance";
        this.lblMaxDensifyDistance.Size = new System.Drawing.Size(64, 13);
        this.lblMaxDensifyDistance.TabIndex = 13;
        this.lblMaxDensifyDistance.Text = "Angle (deg):";
        // 
        // txtMaxDensifyDistance
        // 
        this.txtMaxDensifyDistance.Caption = null;
        this.txtMaxDensifyDistance.SetPasteFilterEnabled(false);
        this.txtMaxDensifyDistance.Location = new System.Drawing.Point(161, 27);
        this.txtMaxDensifyDistance.Name = "txtMaxDensifyDistance";
        this.txtMaxDensifyDistance.Size = new System.Drawing.Size(79, 18);
        this.txtMaxDensifyDistance.TabIndex = 12;
        // 
        // pnlSimplify
        // 
        this.pnlSimplify.Controls.Add(this.btnUndoSimplify);
        this.pnlSimplify.Controls.Add(this.lblLayerToSimplify);
        this.pnlSimplify.Controls.Add(this.lblUnits);
        this.pnlSimplify.Controls.Add(this.btnSimplify);
        this.pnlSimplify.Controls.Add(this.lblMaxDistance);
        this.pnlSimplify.Controls.Add(this.txtMaxDistance);
        this.pnlSimplify.Location = new System.Drawing.Point(3, 162);
        this.pnlSimplify.Name = "pnlSimplify";
        this.pnlSimplify.Size = new System.Drawing.Size(490, 49);
        this.pnlSimplify.TabIndex = 16;
        // 
        // btnUndoSimplify
        // 
        this.btnUndoSimplify.Location = new System.Drawing.Point(396, 24);
        this.btnUndoSimplify.Name = "btnUndoSimplify";
        this.btnUndoSimplify.Size = new System.Drawing.Size(DefaultSpacing, 23);
        this.btnUndoSimplify.TabIndex = 18;
        this.btnUndoSimplify.Text = "Rotate";
        this.btnUndoSimplify.UseVisualStyleBackColor = false;
        // 
        // lblLayerToSimplify
        // 
        this.lblLayerToSimplify.AutoSize = true;
        this.lblLayerToSimplify.BackColor = System.Drawing.Color.Transparent;
        this.lblLayerToSimplify.Location = new System.Drawing.Point(3, 6);
        this.lblLayerToSimplify.Name = "lblLayerToSimplify";
        this.lblLayerToSimplify.Size = new System.Drawing.Size(65, 13);
        this.lblLayerToSimplify.TabIndex = 20;
        this.lblLayerToSimplify.Text = "place holder";
        // 
        // lblUnits
        // 
        this.lblUnits.AutoSize = true;
        this.lblUnits.BackColor = System.Drawing.Color.Transparent;
        this.lblUnits.Location = new System.Drawing.Point(243, 29);
        this.lblUnits.Name = "lblUnits";
        this.lblUnits.Size = new System.Drawing.Size(17, 13);
        this.lblUnits.TabIndex = 16;
        this.lblUnits.Text = "Y:";
        // 
        // btnSimplify
        // 
        this.btnSimplify.Location = new System.Drawing.Point(315, 24);
        this.btnSimplify.Name = "btnSimplify";
        this.btnSimplify.Size = new System.Drawing.Size(DefaultSpacing, 23);
        this.btnSimplify.TabIndex = 15;
        this.btnSimplify.Text = "Rotate";
        this.btnSimplify.UseVisualStyleBackColor = false;
        // 
        // lblMaxDistance
        // 
        this.lblMaxDistance.AutoSize = true;
        this.lblMaxDistance.BackColor = System.Drawing.Color.Transparent;
        this.lblMaxDistance.Location = new System.Drawing.Point(3, 29);
        this.lblMaxDistance.Name = "lblMaxDistance";
        this.lblMaxDistance.Size = new System.Drawing.Size(64, 13);
        this.lblMaxDistance.TabIndex = 13;
        this.lblMaxDistance.Text = "Angle (deg):";
        // 
        // txtMaxDistance
        // 
        this.txtMaxDistance.Caption = null;
        this.txtMaxDistance.SetPasteFilterEnabled(false);
        this.txtMaxDistance.Location = new System.Drawing.Point(161, 27);
        this.txtMaxDistance.Name = "txtMaxDistance";
        this.txtMaxDistance.Size = new System.Drawing.Size(79, 18);
        this.txtMaxDistance.TabIndex = 12;
        // 
        // btnStraighten
        // 
        this.btnStraighten.Location = new System.Drawing.Point(698, 16);
        this.btnStraighten.Name = "btnStraighten";
        this.btnStraighten.Size = new System.Drawing.Size(DefaultSpacing, 23);
        this.btnStraighten.TabIndex = 19;
        this.btnStraighten.Text = "Straighten";
        this.btnStraighten.UseVisualStyleBackColor = false;
        // 
        // barStraighten
        // 
        this.barStraighten.Location = new System.Drawing.Point(503, 1);
        this.barStraighten.Name = "barStraighten";
        this.barStraighten.Size = new System.Drawing.Size(189, 38);
        this.barStraighten.TabIndex = 18;
        // 
        // pnlTranslate
        // 
        this.pnlTranslate.Controls.Add(this.txtDifferenceY);
        this.pnlTranslate.Controls.Add(this.barTarget);
        this.pnlTranslate.Controls.Add(this.barBase);
        this.pnlTranslate.Controls.Add(this.lblDeltaY);
        this.pnlTranslate.Controls.Add(this.txtDifferenceX);
        this.pnlTranslate.Controls.Add(this.lblDeltaX);
        this.pnlTranslate.Controls.Add(this.txtTargetY);
        this.pnlTranslate.Controls.Add(this.txtTargetX);
        this.pnlTranslate.Controls.Add(this.btnTranslate);
        this.pnlTranslate.Controls.Add(this.txtBaseY);
        this.pnlTranslate.Controls.Add(this.txtBaseX);
        this.pnlTranslate.Controls.Add(this.label9);
        this.pnlTranslate.Controls.Add(this.label12);
        this.pnlTranslate.Controls.Add(this.label11);
        this.pnlTranslate.Controls.Add(this.label8);
        this.pnlTranslate.Location = new System.Drawing.Point(3, 50);
        this.pnlTranslate.Name = "pnlTranslate";
        this.pnlTranslate.Size = new System.Drawing.Size(498, 49);
        this.pnlTranslate.TabIndex = 16;
        // 
        // txtDifferenceY
        // 
        this.txtDifferenceY.Caption = null;
        this.txtDifferenceY.SetPasteFilterEnabled(false);
        this.txtDifferenceY.Location = new System.Drawing.Point(350, 26);
        this.txtDifferenceY.Name = "txtDifferenceY";
        this.txtDifferenceY.Size = new System.Drawing.Size(59, 18);
        this.txtDifferenceY.TabIndex = 11;
        // 
        // barTarget
        // 
        this.barTarget.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
        this.barTarget.HasGripper = false;
        this.barTarget.Location = new System.Drawing.Point(161, 22);
        this.barTarget.Name = "barTarget";
        this.barTarget.Size = new System.Drawing.Size(20, 20);
        this.barTarget.Text = "nToolbar1";
        // 
        // barBase
        // 
        this.barBase.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
        this.barBase.HasGripper = false;
        this.barBase.Location = new System.Drawing.Point(6, 22);
        this.barBase.Name = "barBase";
        this.barBase.Size = new System.Drawing.Size(20, 20);
        this.barBase.Text = "nToolbar1";
        // 
        // lblDeltaY
        // 
        this.lblDeltaY.AutoSize = true;
        this.lblDeltaY.BackColor = System.Drawing.Color.Transparent;
        this.lblDeltaY.Location = new System.Drawing.Point(320, 29);
        this.lblDeltaY.Name = "lblDeltaY";
        this.lblDeltaY.Size = new System.Drawing.Size(0, 13);
        this.lblDeltaY.TabIndex = 23;
        // 
        // txtDifferenceX
        // 
        this.txtDifferenceX.Caption = null;
        this.txtDifferenceX.SetPasteFilterEnabled(false);
        this.txtDifferenceX.Location = new System.Drawing.Point(350, 4);
        this.txtDifferenceX.Name = "txtDifferenceX";
        this.txtDifferenceX.Size = new System.Drawing.Size(59, 18);
        this.txtDifferenceX.TabIndex = 9;
        // 
        // lblDeltaX
        // 
        this.lblDeltaX.AutoSize = true;
        this.lblDeltaX.BackColor = System.Drawing.Color.Transparent;
        this.lblDeltaX.Location = new System.Drawing.Point(320, 6);
        this.lblDeltaX.Name = "lblDeltaX";
        this.lblDeltaX.Size = new System.Drawing.Size(0, 13);
        this.lblDeltaX.TabIndex = 20;
        // 
        // txtTargetY
        // 
        this.txtTargetY.Caption = null;
        this.txtTargetY.SetPasteFilterEnabled(false);
        this.txtTargetY.Location = new System.Drawing.Point(215, 26);
        this.txtTargetY.Name = "txtTargetY";
        this.txtTargetY.Size = new System.Drawing.Size(99, 18);
        this.txtTargetY.TabIndex = 8;
        // 
        // txtTargetX
        // 
        this.txtTargetX.Caption = null;
        this.txtTargetX.SetPasteFilterEnabled(false);
        this.txtTargetX.Location = new System.Drawing.Point(215, 4);
        this.txtTargetX.Name = "txtTargetX";
        this.txtTargetX.Size = new System.Drawing.Size(99, 18);
        this.txtTargetX.TabIndex = 7;
        // 
        // btnTranslate
        // 
        this.btnTranslate.Location = new System.Drawing.Point(415, 23);
        this.btnTranslate.Name = "btnTranslate";
        this.btnTranslate.Size = new System.Drawing.Size(DefaultSpacing, 23);
        this.btnTranslate.TabIndex = 12;
        this.btnTranslate.Text = "Translate";
        this.btnTranslate.UseVisualStyleBackColor = false;
        // 
        // txtBaseY
        // 
        this.txtBaseY.Caption = null;
        this.txtBaseY.SetPasteFilterEnabled(false);
        this.txtBaseY.Location = new System.Drawing.Point(53, 26);
        this.txtBaseY.Name = "txtBaseY";
        this.txtBaseY.Size = new System.Drawing.Size(99, 18);
        this.txtBaseY.TabIndex = 6;
        // 
        // txtBaseX
        // 
        this.txtBaseX.Caption = null;
        this.txtBaseX.SetPasteFilterEnabled(false);
        this.txtBaseX.Location = new System.Drawing.Point(53, 4);
        this.txtBaseX.Name = "txtBaseX";
        this.txtBaseX.Size = new System.Drawing.Size(99, 18);
        this.txtBaseX.TabIndex = 5;
        // 
        // label9
        // 
        this.label9.AutoSize = true;
        this.label9.BackColor = System.Drawing.Color.Transparent;
        this.label9.Location = new System.Drawing.Point(30, 29);
        this.label9.Name = "label9";
        this.label9.Size = new System.Drawing.Size(17, 13);
        this.label9.TabIndex = 11;
        this.label9.Text = "Y:";
        // 
        // label12
        // 
        this.label12.AutoSize = true;
        this.label12.BackColor = System.Drawing.Color.Transparent;
        this.label12.Location = new System.Drawing.Point(192, 29);
        this.label12.Name = "label12";
        this.label12.Size = new System.Drawing.Size(17, 13);
        this.label12.TabIndex = 19;
        this.label12.Text = "Y:";
        // 
        // label11
        // 
        this.label11.AutoSize = true;
        this.label11.BackColor = System.Drawing.Color.Transparent;
        this.label11.Location = new System.Drawing.Point(3, 6);
        this.label11.Name = "label11";
        this.label11.Size = new System.Drawing.Size(44, 13);
        this.label11.TabIndex = 7;
        this.label11.Text = "Base X:";
        // 
        // label8
        // 
        this.label8.AutoSize = true;
        this.label8.BackColor = System.Drawing.Color.Transparent;
        this.label8.Location = new System.Drawing.Point(158, 6);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(51, 13);
        this.label8.TabIndex = 13;
        this.label8.Text = "Target X:";
        // 
        // pnlRotate
        // 
        this.pnlRotate.Controls.Add(this.barCenter);
        this.pnlRotate.Controls.Add(this.btnRotate);
        this.pnlRotate.Controls.Add(this.label5);
        this.pnlRotate.Controls.Add(this.txtDeg);
        this.pnlRotate.Controls.Add(this.txtY);
        this.pnlRotate.Controls.Add(this.txtX);
        this.pnlRotate.Controls.Add(this.label4);
        this.pnlRotate.Controls.Add(this.label2);
        this.pnlRotate.Location = new System.Drawing.Point(3, 105);
        this.pnlRotate.Name = "pnlRotate";
        this.pnlRotate.Size = new System.Drawing.Size(393, 49);
        this.pnlRotate.TabIndex = 9;
        // 
        // barCenter
        // 
        this.barCenter.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Transparent;
        this.barCenter.HasGripper = false;
        this.barCenter.Location = new System.Drawing.Point(6, 22);
        this.barCenter.Name = "barCenter";
        this.barCenter.Size = new System.Drawing.Size(20, 20);
        this.barCenter.Text = "nToolbar1";
        // 
        // btnRotate
        // 
        this.btnRotate.Location = new System.Drawing.Point(246, 24);
        this.btnRotate.Name = "btnRotate";
        this.btnRotate.Size = new System.Drawing.Size(DefaultSpacing, 23);
        this.btnRotate.TabIndex = 15;
        this.btnRotate.Text = "Rotate";
        this.btnRotate.UseVisualStyleBackColor = false;
        // 
        // label5
        // 
        this.label5.AutoSize = true;
        this.label5.BackColor = System.Drawing.Color.Transparent;
        this.label5.Location = new System.Drawing.Point(158, 6);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(64, 13);
        this.label5.TabIndex = 13;
        this.label5.Text = "Angle (deg):";
        // 
        // txtDeg
        // 
        this.txtDeg.Caption = null;
        this.txtDeg.SetPasteFilterEnabled(false);
        this.txtDeg.Location = new System.Drawing.Point(161, 26);
        this.txtDeg.Name = "txtDeg";
        this.txtDeg.Size = new System.Drawing.Size(79, 18);
        this.txtDeg.TabIndex = 12;
        // 
        // txtY
        // 
        this.txtY.Caption = null;
        this.txtY.SetPasteFilterEnabled(false);
        this.txtY.Location = new System.Drawing.Point(53, 26);
        this.txtY.Name = "txtY";
        this.txtY.Size = new System.Drawing.Size(99, 18);
        this.txtY.TabIndex = 10;
        // 
        // txtX
        // 
        this.txtX.Caption = null;
        this.txtX.SetPasteFilterEnabled(false);
        this.txtX.Location = new System.Drawing.Point(53, 4);
        this.txtX.Name = "txtX";
        this.txtX.Size = new System.Drawing.Size(99, 18);
        this.txtX.TabIndex = 8;
        // 
        // label4
        // 
        this.label4.AutoSize = true;
        this.label4.BackColor = System.Drawing.Color.Transparent;
        this.label4.Location = new System.Drawing.Point(30, 29);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(17, 13);
        this.label4.TabIndex = 11;
        this.label4.Text = "Y:";
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.BackColor = System.Drawing.Color.Transparent;
        this.label2.Location = new System.Drawing.Point(3, 6);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(44, 13);
        this.label2.TabIndex = 7;
        this.label2.Text = "Base X:";
        // 
        // chkReverse
        // 
        this.chkReverse.ButtonProperties.BorderOffset = 2;
        this.chkReverse.Location = new System.Drawing.Point(336, 26);
        this.chkReverse.Name = "chkReverse";
        this.chkReverse.Size = new System.Drawing.Size(104, 17);
        this.chkReverse.TabIndex = 17;
        this.chkReverse.Text = "Reverse";
        // 
        // txtSnapDist
        // 
        this.txtSnapDist.Caption = null;
        this.txtSnapDist.SetPasteFilterEnabled(false);
        this.txtSnapDist.Location = new System.Drawing.Point(251, 26);
        this.txtSnapDist.Name = "txtSnapDist";
        this.txtSnapDist.Size = new System.Drawing.Size(79, 18);
        this.txtSnapDist.TabIndex = 6;
        // 
        // cmbSnapLayers
        // 
        this.cmbSnapLayers.DefaultText = null;
        this.cmbSnapLayers.ListProperties.CheckBoxDataMember = "";
        this.cmbSnapLayers.ListProperties.DataSource = null;
        this.cmbSnapLayers.ListProperties.DisplayMember = "";
        this.cmbSnapLayers.Location = new System.Drawing.Point(251, 1);
        this.cmbSnapLayers.Name = "cmbSnapLayers";
        this.cmbSnapLayers.SetDropDownOffset(0);
        this.cmbSnapLayers.Size = new System.Drawing.Size(246, 20);
        this.cmbSnapLayers.TabIndex = 4;
        // 
        // lblSnapLayer
        // 
        this.lblSnapLayer.AutoSize = true;
        this.lblSnapLayer.BackColor = System.Drawing.Color.Transparent;
        this.lblSnapLayer.Location = new System.Drawing.Point(167, 3);
        this.lblSnapLayer.Name = "lblSnapLayer";
        this.lblSnapLayer.Size = new System.Drawing.Size(55, 13);
        this.lblSnapLayer.TabIndex = 3;
        this.lblSnapLayer.Text = "Line layer:";
        // 
        // lblSnapDist
        // 
        this.lblSnapDist.AutoSize = true;
        this.lblSnapDist.BackColor = System.Drawing.Color.Transparent;
        this.lblSnapDist.Location = new System.Drawing.Point(167, 26);
        this.lblSnapDist.Name = "lblSnapDist";
        this.lblSnapDist.Size = new System.Drawing.Size(78, 13);
        this.lblSnapDist.TabIndex = 5;
        this.lblSnapDist.Text = "Snap distance:";
        // 
        // lblMode
        // 
        this.lblMode.AutoSize = true;
        this.lblMode.BackColor = System.Drawing.Color.Transparent;
        this.lblMode.Location = new System.Drawing.Point(3, 26);
        this.lblMode.Name = "lblMode";
        this.lblMode.Size = new System.Drawing.Size(37, 13);
        this.lblMode.TabIndex = 1;
        this.lblMode.Text = "Mode:";
        // 
        // lblLayer
        // 
        this.lblLayer.AutoSize = true;
        this.lblLayer.BackColor = System.Drawing.Color.Transparent;
        this.lblLayer.Location = new System.Drawing.Point(3, 3);
        this.lblLayer.Name = "lblLayer";
        this.lblLayer.Size = new System.Drawing.Size(65, 13);
        this.lblLayer.TabIndex = 0;
        this.lblLayer.Text = "place holder";
        // 
        // toolbarDecorator
        // 
        this.toolbarDecorator.Dock = System.Windows.Forms.DockStyle.Top;
        this.toolbarDecorator.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.LinearGradient;
        this.toolbarDecorator.Location = new System.Drawing.Point(0, 0);
        this.toolbarDecorator.Name = "toolbarDecorator";
        this.toolbarDecorator.SetRowCount(1);
        this.toolbarDecorator.Size = new System.Drawing.Size(1520, 33);
        this.toolbarDecorator.StrokeInfo.Draw = false;
        this.toolbarDecorator.TabIndex = 4;
        // 
        // pnlLeft
        // 
        this.pnlLeft.FillInfo.Draw = false;
        this.pnlLeft.Location = new System.Drawing.Point(932, 414);
        this.pnlLeft.Name = "pnlLeft";
        this.pnlLeft.Size = new System.Drawing.Size(238, 72);
        this.pnlLeft.TabIndex = 9;
        this.pnlLeft.UseCustomScrollBars = true;

        // 
        // MapControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.pnlAnimate);
        this.Controls.Add(this.pnlLeft);
        this.Controls.Add(this.pnlMove);
        this.Controls.Add(this.pnlMain);
        this.Controls.Add(this.pnlOverview);
        this.Controls.Add(this.toolbarDecorator);
        this.Name = "MapControl";
        this.Size = new System.Drawing.Size(1520, 662);
        ((System.ComponentModel.ISupportInitialize)(this.pnlOverview)).EndInit();
        this.pnlAnimate.ResumeLayout(false);
        this.pnlAnimate.PerformLayout();
        this.pnlMove.ResumeLayout(false);
        this.pnlMove.PerformLayout();
        this.pnlDensify.ResumeLayout(false);
        this.pnlDensify.PerformLayout();
        this.pnlSimplify.ResumeLayout(false);
        this.pnlSimplify.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.barStraighten)).EndInit();
        this.pnlTranslate.ResumeLayout(false);
        this.pnlTranslate.PerformLayout();
        this.pnlRotate.ResumeLayout(false);
        this.pnlRotate.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.toolbarDecorator)).EndInit();
        this.ResumeLayout(false);

    }
}
