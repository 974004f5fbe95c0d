/*
 * Shows and edits a SuggestionSettings object as a modal-style dialog. The constructor localizes
 * every caption, picks the slope unit text from the project's unit system and attaches the event
 * handlers. On Load the settings are copied into the check boxes, tolerance boxes and one
 * join-preference radio button. The tolerance column is then aligned to the widest check box, and
 * under the EPANET engine the SWMM-only rows are hidden and the rest moved up. OK writes the
 * controls back into the same settings object, saves it and closes; Cancel only closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;

public class FormSuggestions : HelpAwareForm
{
	private System.ComponentModel.IContainer components;

	/// <summary>
	/// Read in FormSuggestions_Load and written back, then saved, in btnOK_Click.
	/// </summary>
	private SuggestionSettings settings;

	private Label lblTitle;

	private Label lblNote;

	private Label label1;

	private NCheckBox chkXSection;

	private Label label2;

	private Label lblTolerance;

	private NCheckBox chkShapeCurve;

	private NCheckBox chkTransect;

	private NCheckBox chkSlope;

	private NCheckBox chkRoughness;

	private NCheckBox chkDiameter;

	private Label lblXsectionTolerance;

	private Label lbl6;

	private Label lbl5;

	private Label lblSlopeUnits;

	private Label lbl3;

	private Label lbl2;

	private CaptionTextBox txtDiameter;

	private CaptionTextBox txtRoughness;

	private CaptionTextBox txtSlope;

	private GrayedTextGroupBox lblPreference;

	private NRadioButton optShorterConduit;

	private NRadioButton optLongerConduit;

	private NRadioButton optClosestSlope;

	private NRadioButton optUpstream;

	private NRadioButton optDownstream;

	private NButton btnOK;

	private NButton btnCancel;

	private Label lblXsection;

	/// <summary>
	/// The localized texts are set only after InitializeComponent, because the controls do not
	/// exist before it runs.
	/// </summary>
	public FormSuggestions(SuggestionSettings settings)
	{
		this.HelpTopic = 88;
		this.settings = settings;
		this.InitializeComponent();
		this.label1.Text = Localizer2.GetLocalizedString("6553") + AppConstants.ColonSeparator();
		this.label2.Text = Localizer2.GetLocalizedString("108");
		this.lblTolerance.Text = Localizer2.GetLocalizedString("7171");
		this.chkShapeCurve.Text = Localizer2.GetLocalizedString("3060");
		this.chkTransect.Text = Localizer2.GetLocalizedString("1476");
		this.chkSlope.Text = Localizer2.GetLocalizedString("1453");
		this.chkRoughness.Text = Localizer2.GetLocalizedString("1856");
		this.chkDiameter.Text = Localizer2.GetLocalizedString("7172");
		this.lblXsectionTolerance.Text = Localizer2.GetLocalizedString("7173");
		this.lbl6.Text = Localizer2.GetLocalizedString("7173");
		this.lbl5.Text = Localizer2.GetLocalizedString("7173");
		this.lblPreference.Text = Localizer2.GetLocalizedString("7174");
		this.btnOK.Text = Localizer2.GetLocalizedString("66");
		this.btnCancel.Text = Localizer2.GetLocalizedString("32");
		this.lblXsection.Text = Localizer2.GetLocalizedString("3062");
		// The window caption and the title label share one localized string.
		Text = (lblTitle.Text = Localizer2.GetLocalizedString("7175"));
		this.lblNote.Text = Localizer2.GetLocalizedString("7176");
		this.optShorterConduit.Text = Localizer2.GetLocalizedString("7177");
		this.optLongerConduit.Text = Localizer2.GetLocalizedString("7178");
		this.optClosestSlope.Text = Localizer2.GetLocalizedString("7179");
		this.optUpstream.Text = Localizer2.GetLocalizedString("7180");
		this.optDownstream.Text = Localizer2.GetLocalizedString("7181");
		// The ?? creates the icon delegate on first use and stores it in FormActionCache, so later
		// dialogs reuse that same Action instance.
		AppHelpers.ConfigureDialog(this, this.btnOK, this.btnCancel, FormActionCache.ShowFormAction ?? (FormActionCache.ShowFormAction = new Action<Form>(FormMain.SetIconForFormToMainFormIcon)));
		// Only a loaded project in the US unit system gets the first slope unit text; no project
		// or any other unit system gets the second.
		if (AppContext.MainForm.GetProject() != null && AppContext.MainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.US)
		{
			this.lblSlopeUnits.Text = Localizer2.GetLocalizedString("8006");
		}
		else
		{
			this.lblSlopeUnits.Text = Localizer2.GetLocalizedString("1603");
		}
		base.Load += FormSuggestions_Load;
		this.btnCancel.Click += btnCancel_Click;
		this.btnOK.Click += btnOK_Click;
		// The same decimal key filter is attached to all three tolerance boxes.
		this.txtDiameter.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtRoughness.KeyPress += AppHelpers.HandleDecimalKeyPress;
		this.txtSlope.KeyPress += AppHelpers.HandleDecimalKeyPress;
		// For Chinese, the designer's title font is replaced with a 9 pt bold font in the form's
		// own font family.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			this.lblTitle.Font = new System.Drawing.Font(this.Font.Name, 9f, FontStyle.Bold);
		}
	}

	/// <summary>
	/// Palette and check/radio resizing run first because the column math below reads the resized
	/// Bounds of the check boxes.
	/// </summary>
	private void FormSuggestions_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(this);
		AppHelpers.ResizeCheckAndRadioButtons(this.lblPreference);
		// Cross-section is forced on and its box disabled, so the user cannot clear it; this also
		// changes the settings object even if the dialog is later cancelled.
		this.settings.UseXSection = true;
		this.chkXSection.Enabled = false;
		this.chkXSection.Checked = this.settings.UseXSection;
		this.chkDiameter.Checked = this.settings.UseDiameter;
		this.txtDiameter.Text = this.settings.DiameterTolerance.ToString();
		this.chkRoughness.Checked = this.settings.UseRoughness;
		this.txtRoughness.Text = this.settings.RoughnessTolerance.ToString();
		this.chkSlope.Checked = this.settings.UseSlope;
		this.txtSlope.Text = this.settings.SlopeTolerance.ToString();
		this.chkTransect.Checked = this.settings.UseTransect;
		this.chkShapeCurve.Checked = this.settings.UseShapeCurve;
		switch (this.settings.JoinPreference)
		{
		// Any JoinPreference value not listed below falls back to the shorter-conduit option.
		default:
			this.optShorterConduit.Checked = true;
			break;
		case JoinPreference.ShorterConduit:
			this.optShorterConduit.Checked = true;
			break;
		case JoinPreference.LongerConduit:
			this.optLongerConduit.Checked = true;
			break;
		case JoinPreference.ClosestSlope:
			this.optClosestSlope.Checked = true;
			break;
		case JoinPreference.UpstreamConduit:
			this.optUpstream.Checked = true;
			break;
		case JoinPreference.DownstreamConduit:
			this.optDownstream.Checked = true;
			break;
		}
		// The tolerance column starts 8 px right of the widest check box, e.g. with designer sizes
		// 69 + 142 = 211, so column = 219.
		int column = this.chkXSection.Bounds.Right;
		if (this.chkDiameter.Bounds.Right > column)
		{
			column = this.chkDiameter.Bounds.Right;
		}
		if (this.chkRoughness.Bounds.Right > column)
		{
			column = this.chkRoughness.Bounds.Right;
		}
		if (this.chkSlope.Bounds.Right > column)
		{
			column = this.chkSlope.Bounds.Right;
		}
		if (this.chkTransect.Bounds.Right > column)
		{
			column = this.chkTransect.Bounds.Right;
		}
		if (this.chkShapeCurve.Bounds.Right > column)
		{
			column = this.chkShapeCurve.Bounds.Right;
		}
		column += 8;
		this.lblTolerance.Location = new System.Drawing.Point(column, this.lblTolerance.Location.Y);
		this.lblXsectionTolerance.Location = new System.Drawing.Point(column, this.lblXsectionTolerance.Location.Y);
		this.txtDiameter.Location = new System.Drawing.Point(column, this.txtDiameter.Location.Y);
		this.txtRoughness.Location = new System.Drawing.Point(column, this.txtRoughness.Location.Y);
		this.txtSlope.Location = new System.Drawing.Point(column, this.txtSlope.Location.Y);
		this.lbl5.Location = new System.Drawing.Point(column, this.lbl5.Location.Y);
		this.lbl6.Location = new System.Drawing.Point(column, this.lbl6.Location.Y);
		// The unit labels go 6 px past the text boxes, e.g. 219 + 52 + 6 = 277.
		column += this.txtSlope.Width + 6;
		this.lbl2.Location = new System.Drawing.Point(column, this.lbl2.Location.Y);
		this.lbl3.Location = new System.Drawing.Point(column, this.lbl3.Location.Y);
		this.lblSlopeUnits.Location = new System.Drawing.Point(column, this.lblSlopeUnits.Location.Y);
		// Must run after the columns are set, since ArrangeLayout reads lblSlopeUnits.Right.
		ArrangeLayout();
	}

	/// <summary>
	/// Right-aligns OK and Cancel and shrinks the client area around them. With designer values, x
	/// = max(25*2 + 65, 292 + 69) = 361, Cancel goes to 274, OK to 193, and the width becomes 274 +
	/// 75 + 12 = 361.
	/// </summary>
	private void ArrangeLayout()
	{
		int x = Math.Max(this.lblNote.Location.X * 2 + this.lblNote.Width, this.lblSlopeUnits.Right + this.chkSlope.Location.X);
		int y = this.btnCancel.Location.Y;
		// Under EPANET the buttons move up to 6 px below the rearranged preference group instead
		// of keeping their designer row.
		if (AppContext.MainForm.IsEpanetEngine())
		{
			HideSwmmOnlyControls();
			AdaptOptionTextsForEpanet();
			RearrangeForEpanet();
			y = this.lblPreference.Bounds.Bottom + 6;
		}
		x = x - 12 - this.btnCancel.Width;
		this.btnCancel.Location = new System.Drawing.Point(x, y);
		x = x - 6 - this.btnOK.Width;
		this.btnOK.Location = new System.Drawing.Point(x, y);
		base.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, y + this.btnCancel.Height + 12);
	}

	/// <summary>
	/// Moves the rows that remain into the slots of hidden ones. The order matters: roughness and
	/// lbl3 must take diameter's and lbl2's old places before those two move up to the
	/// cross-section row. In the same way, optUpstream must take the closest-slope slot before
	/// optDownstream takes optUpstream's old place.
	/// </summary>
	private void RearrangeForEpanet()
	{
		this.chkRoughness.Location = this.chkDiameter.Location;
		this.txtRoughness.Location = this.txtDiameter.Location;
		this.lbl3.Location = this.lbl2.Location;
		this.chkDiameter.Location = this.chkXSection.Location;
		this.txtDiameter.Location = this.lblXsectionTolerance.Location;
		this.lbl2.Location = new System.Drawing.Point(this.lbl3.Location.X, this.lblXsectionTolerance.Location.Y);
		// The group is placed 12 px below the roughness box, which now sits in the diameter row.
		this.lblPreference.Location = new System.Drawing.Point(this.lblPreference.Location.X, this.txtRoughness.Bounds.Bottom + 12);
		this.optDownstream.Location = this.optUpstream.Location;
		this.optUpstream.Location = this.optClosestSlope.Location;
		// optDownstream's bounds are relative to the group, so its bottom plus 8 px is the group's
		// new height.
		this.lblPreference.Height = this.optDownstream.Bounds.Bottom + 8;
	}

	/// <summary>
	/// Only the four options still visible under EPANET have their texts rewritten by
	/// FormSetArea.ReplaceInletTerm.
	/// </summary>
	private void AdaptOptionTextsForEpanet()
	{
		this.optShorterConduit.Text = FormSetArea.ReplaceInletTerm(this.optShorterConduit.Text);
		this.optLongerConduit.Text = FormSetArea.ReplaceInletTerm(this.optLongerConduit.Text);
		this.optUpstream.Text = FormSetArea.ReplaceInletTerm(this.optUpstream.Text);
		this.optDownstream.Text = FormSetArea.ReplaceInletTerm(this.optDownstream.Text);
	}

	private void HideSwmmOnlyControls()
	{
		this.lblXsectionTolerance.Visible = false;
		this.lblXsection.Visible = false;
		this.chkXSection.Visible = false;
		this.lblSlopeUnits.Visible = false;
		this.txtSlope.Visible = false;
		this.chkSlope.Visible = false;
		this.lbl5.Visible = false;
		this.chkTransect.Visible = false;
		this.lbl6.Visible = false;
		this.chkShapeCurve.Visible = false;
		this.optClosestSlope.Visible = false;
		// Moves a closest-slope choice to longer conduit, so a hidden option cannot stay selected
		// and be saved on OK.
		if (this.optClosestSlope.Checked)
		{
			this.optLongerConduit.Checked = true;
		}
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// Diameter and roughness are written for every engine.
		this.settings.UseDiameter = this.chkDiameter.Checked;
		this.settings.DiameterTolerance = AppHelpers.ParseDoubleOrZero(this.txtDiameter.Text);
		this.settings.UseRoughness = this.chkRoughness.Checked;
		this.settings.RoughnessTolerance = AppHelpers.ParseDoubleOrZero(this.txtRoughness.Text);
		// Under any engine other than SWMM, the cross-section, slope, transect and shape-curve
		// settings keep their previous values.
		if (AppContext.MainForm.IsSwmmEngine())
		{
			this.settings.UseXSection = this.chkXSection.Checked;
			this.settings.UseSlope = this.chkSlope.Checked;
			this.settings.SlopeTolerance = AppHelpers.ParseDoubleOrZero(this.txtSlope.Text);
			this.settings.UseTransect = this.chkTransect.Checked;
			this.settings.UseShapeCurve = this.chkShapeCurve.Checked;
		}
		// If no option is checked, JoinPreference is left unchanged.
		if (this.optShorterConduit.Checked)
		{
			this.settings.JoinPreference = JoinPreference.ShorterConduit;
		}
		else if (this.optLongerConduit.Checked)
		{
			this.settings.JoinPreference = JoinPreference.LongerConduit;
		}
		else if (this.optClosestSlope.Checked)
		{
			this.settings.JoinPreference = JoinPreference.ClosestSlope;
		}
		else if (this.optUpstream.Checked)
		{
			this.settings.JoinPreference = JoinPreference.UpstreamConduit;
		}
		else if (this.optDownstream.Checked)
		{
			this.settings.JoinPreference = JoinPreference.DownstreamConduit;
		}
		this.settings.SaveSettings();
		base.Close();
	}

	/// <summary>
	/// Closes without writing any control values, though Load has already set UseXSection.
	/// </summary>
	private void btnCancel_Click(object sender, EventArgs e)
	{
		base.Close();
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
	/// Designer layout; Load and ArrangeLayout later overwrite the tolerance column, the unit
	/// labels, the buttons and the client size.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblTitle = new Label();
		this.lblNote = new Label();
		this.label1 = new Label();
		this.chkXSection = new NCheckBox();
		this.label2 = new Label();
		this.lblTolerance = new Label();
		this.chkShapeCurve = new NCheckBox();
		this.chkTransect = new NCheckBox();
		this.chkSlope = new NCheckBox();
		this.chkRoughness = new NCheckBox();
		this.chkDiameter = new NCheckBox();
		this.lblXsectionTolerance = new Label();
		this.lbl6 = new Label();
		this.lbl5 = new Label();
		this.lblSlopeUnits = new Label();
		this.lbl3 = new Label();
		this.lbl2 = new Label();
		this.txtDiameter = new CaptionTextBox();
		this.txtRoughness = new CaptionTextBox();
		this.txtSlope = new CaptionTextBox();
		this.lblPreference = new GrayedTextGroupBox();
		this.optShorterConduit = new NRadioButton();
		this.optLongerConduit = new NRadioButton();
		this.optClosestSlope = new NRadioButton();
		this.optDownstream = new NRadioButton();
		this.optUpstream = new NRadioButton();
		this.btnOK = new NButton();
		this.btnCancel = new NButton();
		this.lblXsection = new Label();
		this.lblPreference.SuspendLayout();
		this.SuspendLayout();
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.lblTitle.Location = new System.Drawing.Point(25, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(77, 13);
		this.lblTitle.TabIndex = 20;
		this.lblTitle.Text = "place holder";
		this.lblNote.AutoSize = true;
		this.lblNote.Location = new System.Drawing.Point(25, 39);
		this.lblNote.Name = "lblNote";
		this.lblNote.Size = new System.Drawing.Size(65, 13);
		this.lblNote.TabIndex = 19;
		this.lblNote.Text = "place holder";
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(25, 66);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(42, 13);
		this.label1.TabIndex = 21;
		this.label1.Text = "Criteria:";
		this.chkXSection.ButtonProperties.BorderOffset = 2;
		this.chkXSection.Location = new System.Drawing.Point(69, 97);
		this.chkXSection.Name = "chkXSection";
		this.chkXSection.Size = new System.Drawing.Size(142, 19);
		this.chkXSection.TabIndex = 1;
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(87, 81);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(46, 13);
		this.label2.TabIndex = 23;
		this.label2.Text = "Attribute";
		this.lblTolerance.AutoSize = true;
		this.lblTolerance.Location = new System.Drawing.Point(250, 81);
		this.lblTolerance.Name = "lblTolerance";
		this.lblTolerance.Size = new System.Drawing.Size(55, 13);
		this.lblTolerance.TabIndex = 24;
		this.lblTolerance.Text = "Tolerance";
		this.chkShapeCurve.ButtonProperties.BorderOffset = 2;
		this.chkShapeCurve.Location = new System.Drawing.Point(69, 222);
		this.chkShapeCurve.Name = "chkShapeCurve";
		this.chkShapeCurve.Size = new System.Drawing.Size(142, 19);
		this.chkShapeCurve.TabIndex = 9;
		this.chkShapeCurve.Text = "Shape curve";
		this.chkTransect.ButtonProperties.BorderOffset = 2;
		this.chkTransect.Location = new System.Drawing.Point(69, 197);
		this.chkTransect.Name = "chkTransect";
		this.chkTransect.Size = new System.Drawing.Size(142, 19);
		this.chkTransect.TabIndex = 8;
		this.chkTransect.Text = "Transect";
		this.chkSlope.ButtonProperties.BorderOffset = 2;
		this.chkSlope.Location = new System.Drawing.Point(69, 172);
		this.chkSlope.Name = "chkSlope";
		this.chkSlope.Size = new System.Drawing.Size(142, 19);
		this.chkSlope.TabIndex = 6;
		this.chkSlope.Text = "Slope";
		this.chkRoughness.ButtonProperties.BorderOffset = 2;
		this.chkRoughness.Location = new System.Drawing.Point(69, 147);
		this.chkRoughness.Name = "chkRoughness";
		this.chkRoughness.Size = new System.Drawing.Size(142, 19);
		this.chkRoughness.TabIndex = 4;
		this.chkRoughness.Text = "Roughness";
		this.chkDiameter.ButtonProperties.BorderOffset = 2;
		this.chkDiameter.Location = new System.Drawing.Point(69, 122);
		this.chkDiameter.Name = "chkDiameter";
		this.chkDiameter.Size = new System.Drawing.Size(142, 19);
		this.chkDiameter.TabIndex = 2;
		this.chkDiameter.Text = "Diameter";
		this.lblXsectionTolerance.AutoSize = true;
		this.lblXsectionTolerance.Location = new System.Drawing.Point(250, 99);
		this.lblXsectionTolerance.Name = "lblXsectionTolerance";
		this.lblXsectionTolerance.Size = new System.Drawing.Size(71, 13);
		this.lblXsectionTolerance.TabIndex = 30;
		this.lblXsectionTolerance.Text = "(exact match)";
		this.lbl6.AutoSize = true;
		this.lbl6.Location = new System.Drawing.Point(250, 224);
		this.lbl6.Name = "lbl6";
		this.lbl6.Size = new System.Drawing.Size(71, 13);
		this.lbl6.TabIndex = 31;
		this.lbl6.Text = "(exact match)";
		this.lbl5.AutoSize = true;
		this.lbl5.Location = new System.Drawing.Point(250, 199);
		this.lbl5.Name = "lbl5";
		this.lbl5.Size = new System.Drawing.Size(71, 13);
		this.lbl5.TabIndex = 32;
		this.lbl5.Text = "(exact match)";
		this.lblSlopeUnits.AutoSize = true;
		this.lblSlopeUnits.Location = new System.Drawing.Point(311, 174);
		this.lblSlopeUnits.Name = "lblSlopeUnits";
		this.lblSlopeUnits.Size = new System.Drawing.Size(15, 13);
		this.lblSlopeUnits.TabIndex = 33;
		this.lblSlopeUnits.Text = "%";
		this.lbl3.AutoSize = true;
		this.lbl3.Location = new System.Drawing.Point(311, 149);
		this.lbl3.Name = "lbl3";
		this.lbl3.Size = new System.Drawing.Size(15, 13);
		this.lbl3.TabIndex = 34;
		this.lbl3.Text = "%";
		this.lbl2.AutoSize = true;
		this.lbl2.Location = new System.Drawing.Point(311, 124);
		this.lbl2.Name = "lbl2";
		this.lbl2.Size = new System.Drawing.Size(15, 13);
		this.lbl2.TabIndex = 35;
		this.lbl2.Text = "%";
		this.txtDiameter.Caption = null;
		this.txtDiameter.SetPasteFilterEnabled(false);
		this.txtDiameter.Location = new System.Drawing.Point(253, 122);
		this.txtDiameter.Name = "txtDiameter";
		this.txtDiameter.Size = new System.Drawing.Size(52, 18);
		this.txtDiameter.TabIndex = 3;
		this.txtRoughness.Caption = null;
		this.txtRoughness.SetPasteFilterEnabled(false);
		this.txtRoughness.Location = new System.Drawing.Point(253, 147);
		this.txtRoughness.Name = "txtRoughness";
		this.txtRoughness.Size = new System.Drawing.Size(52, 18);
		this.txtRoughness.TabIndex = 5;
		this.txtSlope.Caption = null;
		this.txtSlope.SetPasteFilterEnabled(false);
		this.txtSlope.Location = new System.Drawing.Point(253, 172);
		this.txtSlope.Name = "txtSlope";
		this.txtSlope.Size = new System.Drawing.Size(52, 18);
		this.txtSlope.TabIndex = 7;
		this.lblPreference.Controls.Add(this.optShorterConduit);
		this.lblPreference.Controls.Add(this.optLongerConduit);
		this.lblPreference.Controls.Add(this.optClosestSlope);
		this.lblPreference.Controls.Add(this.optDownstream);
		this.lblPreference.Controls.Add(this.optUpstream);
		this.lblPreference.FlatStyle = FlatStyle.Flat;
		this.lblPreference.Location = new System.Drawing.Point(25, 247);
		this.lblPreference.Name = "lblPreference";
		this.lblPreference.BorderVisible = false;
		this.lblPreference.Size = new System.Drawing.Size(446, 146);
		this.lblPreference.TabIndex = 39;
		this.lblPreference.TabStop = false;
		this.lblPreference.Text = "Join preference:";
		this.optShorterConduit.ButtonProperties.BorderOffset = 2;
		this.optShorterConduit.Location = new System.Drawing.Point(44, 23);
		this.optShorterConduit.Name = "optShorterConduit";
		this.optShorterConduit.Size = new System.Drawing.Size(104, 19);
		this.optShorterConduit.TabIndex = 10;
		this.optLongerConduit.ButtonProperties.BorderOffset = 2;
		this.optLongerConduit.Location = new System.Drawing.Point(44, 48);
		this.optLongerConduit.Name = "optLongerConduit";
		this.optLongerConduit.Size = new System.Drawing.Size(104, 19);
		this.optLongerConduit.TabIndex = 11;
		this.optClosestSlope.ButtonProperties.BorderOffset = 2;
		this.optClosestSlope.Location = new System.Drawing.Point(44, 73);
		this.optClosestSlope.Name = "optClosestSlope";
		this.optClosestSlope.Size = new System.Drawing.Size(104, 19);
		this.optClosestSlope.TabIndex = 12;
		this.optDownstream.ButtonProperties.BorderOffset = 2;
		this.optDownstream.Location = new System.Drawing.Point(44, 123);
		this.optDownstream.Name = "optDownstream";
		this.optDownstream.Size = new System.Drawing.Size(104, 19);
		this.optDownstream.TabIndex = 14;
		this.optUpstream.ButtonProperties.BorderOffset = 2;
		this.optUpstream.Location = new System.Drawing.Point(44, 98);
		this.optUpstream.Name = "optUpstream";
		this.optUpstream.Size = new System.Drawing.Size(104, 19);
		this.optUpstream.TabIndex = 13;
		this.btnOK.Location = new System.Drawing.Point(315, 399);
		this.btnOK.Name = "btnOK";
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 18;
		this.btnOK.Text = "OK";
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(396, 399);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 19;
		this.btnCancel.Text = "Cancel";
		this.lblXsection.AutoSize = true;
		this.lblXsection.Location = new System.Drawing.Point(87, 99);
		this.lblXsection.Name = "lblXsection";
		this.lblXsection.Size = new System.Drawing.Size(70, 13);
		this.lblXsection.TabIndex = 40;
		this.lblXsection.Text = "Cross-section";
		this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(483, 434);
		this.Controls.Add(this.lblXsection);
		this.Controls.Add(this.btnOK);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.txtSlope);
		this.Controls.Add(this.txtRoughness);
		this.Controls.Add(this.lbl2);
		this.Controls.Add(this.lbl3);
		this.Controls.Add(this.lblSlopeUnits);
		this.Controls.Add(this.lbl5);
		this.Controls.Add(this.lbl6);
		this.Controls.Add(this.lblXsectionTolerance);
		this.Controls.Add(this.chkDiameter);
		this.Controls.Add(this.chkRoughness);
		this.Controls.Add(this.chkSlope);
		this.Controls.Add(this.chkTransect);
		this.Controls.Add(this.chkShapeCurve);
		this.Controls.Add(this.lblTolerance);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.chkXSection);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.lblTitle);
		this.Controls.Add(this.lblNote);
		this.Controls.Add(this.txtDiameter);
		this.Controls.Add(this.lblPreference);
		this.Name = "FormSuggestions";
		this.lblPreference.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	/// <summary>
	/// Holds the icon delegate that every instance shares; it is filled on the first construction.
	/// </summary>
	private static class FormActionCache
	{
		public static Action<Form> ShowFormAction;
	}
}
