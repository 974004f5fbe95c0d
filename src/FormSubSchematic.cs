/*
 * A dialog that redraws subcatchment polygons as a schematic at a scale chosen on a slider. On
 * load it picks a layer, clamps the remembered scale and enables the selected-only option when the
 * layer has a selection. Apply walks each chosen shape, looks up its subcatchment and outlet node,
 * and wraps each shape it accepts in a PolygonSnapper. It lets each found subcatchment place its
 * shape, then passes the wrapped shapes to FormConfirm. Per-shape problems go into one log
 * message, and an exception ends the loop and is logged the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using TatukGIS.NDK;

public class FormSubSchematic : HelpAwareForm
{
	private FormMain formMain;

	private TGIS_LayerVector layer;

	private bool usingCurrentLayer;

	internal List<PolygonSnapper> editedShapes;

	/// <summary>
	/// Static, so the slider position carries over between openings of the dialog; the default of
	/// 20 maps to a scale of 1.0 in ApplySchematic.
	/// </summary>
	private static int lastScale = 20;

	private IContainer components;

	private Label lblTitle;

	private Label timeLabel;

	private NButton btnApply;

	private NButton btnCancel;

	private Label label1;

	private ClickJumpTrackBar barScale;

	private Label label2;

	private Label label3;

	private NCheckBox chkSelectedOnly;

	public FormSubSchematic(FormMain formMain)
	{
		base.HelpTopic = 90;
		InitializeComponent();
		lblTitle.Text = Localizer2.GetLocalizedString("7167");
		this.btnApply.Text = Localizer2.GetLocalizedString("31");
		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		this.label1.Text = Localizer2.GetLocalizedString("5646") + AppConstants.ColonSeparator();
		this.label2.Text = Localizer2.GetLocalizedString("1012");
		this.label3.Text = Localizer2.GetLocalizedString("1011");
		this.Text = Localizer2.GetLocalizedString("7169");
		this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
		this.formMain = formMain;
		this.Owner = formMain;
		FormMain.ApplyButtonTheme(this);
		lblTitle.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
		AppHelpers.ResizeCheckAndRadioButtons(this);
		this.editedShapes = new List<PolygonSnapper>();
		this.btnApply.Click += new EventHandler(this.btnApply_Click);
		base.Load += new EventHandler(this.FormSubSchematic_Load);
	}

	private void FormSubSchematic_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		base.BackColor = NUIManager.Palette.Control;
		timeLabel.Text = Localizer2.GetLocalizedString("7170");
		barScale.TrackBarElement.Minimum = 1;
		barScale.TrackBarElement.Maximum = 100;
		// Keeps the stored value inside the 1 to 100 range set just above before it is given to
		// the track bar.
		if (lastScale < 1)
		{
			lastScale = 1;
		}
		if (lastScale > 100)
		{
			lastScale = 100;
		}
		barScale.TrackBarElement.Value = lastScale;
		// The form is widened to the localized label's right edge plus 35. The buttons are then
		// right-aligned with a 12 px margin and a 6 px gap; with a 400 px client width and 75 px
		// buttons, Cancel lands at x 313 and Apply at 232.
		int num = timeLabel.Location.X + timeLabel.Width + 35;
		base.Width = num;
		num = base.ClientSize.Width - 12 - this.btnCancel.Width;
		this.btnCancel.Location = new Point(num, this.btnCancel.Location.Y);
		num = num - 6 - this.btnApply.Width;
		this.btnApply.Location = new Point(num, this.btnApply.Location.Y);
		this.SelectLayer();
		if (this.layer == null)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("3580"), MessageBoxIcon.Hand);
			base.Close();
			return;
		}
		if (AppHelpers.HasSelectedShapes(this.layer))
		{
			this.chkSelectedOnly.Enabled = true;
			this.chkSelectedOnly.Checked = true;
			return;
		}
		this.chkSelectedOnly.Enabled = false;
	}

	private void SelectLayer()
	{
		// If the current layer is a subcatchment layer it is used directly, and FindSubcatch then
		// returns null for every shape. Otherwise a layer is looked up by name and may be null,
		// which the Load handler reports before closing.
		if (this.formMain.GetRunoffSettings().IsSubcatchmentLayer(this.formMain.GetCurrentLayer()))
		{
			this.layer = (TGIS_LayerVector)this.formMain.GetCurrentLayer();
			this.usingCurrentLayer = true;
			return;
		}
		this.layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
		this.usingCurrentLayer = false;
	}

	private void btnApply_Click(object sender, EventArgs e)
	{
		try
		{
			this.ApplySchematic();
			FormSubSchematic.lastScale = barScale.TrackBarElement.Value;
			if (this.editedShapes.Count > 0)
			{
				FormConfirm formConfirm = new FormConfirm(this.formMain, this.editedShapes);
				formConfirm.Show();
			}
			base.Close();
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void ApplySchematic()
	{
		StringBuilder stringBuilder = new StringBuilder();
		try
		{
			// Reset on each run so that a second Apply does not keep shapes from the first.
			this.editedShapes = new List<PolygonSnapper>();
			List<long> shapeIds;
			if (this.chkSelectedOnly.Checked)
			{
				shapeIds = AppHelpers.GetSelectedShapeIds(this.layer);
			}
			else
			{
				shapeIds = AppHelpers.GetAllShapeIds(this.layer);
			}
			if (shapeIds == null || shapeIds.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6573"), MessageBoxIcon.Hand);
				return;
			}
			// The slider value divided by 20 gives the scale: 20 gives 1.0, 40 gives 2.0, 1 gives
			// 0.05 and 100 gives 5.0.
			double scale = (double)barScale.TrackBarElement.Value / 20.0;
			for (int i = 0; i < shapeIds.Count; i++)
			{
				TGIS_Shape shape = this.layer.GetShape(shapeIds[i]);
				shape = (TGIS_Shape)shape.MakeEditable();
				string name;
				if (shape != null)
				{
					name = ShapeExtensions.GetName(shape);
				}
				else
				{
					name = null;
				}
				string outletName = AppHelpers.GetShapeFieldString(shape, "Outlet");
				TSubcatch subcatch = this.FindSubcatch(name);
				// When a project layer is used, a shape with no matching subcatchment is logged
				// and skipped. On the current layer the subcatchment is always null, but the shape
				// is still recorded.
				if (subcatch == null && !this.usingCurrentLayer)
				{
					stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("2658"), name));
				}
				else
				{
					PolygonSnapper item = new PolygonSnapper(this.layer, shape);
					this.editedShapes.Add(item);
					TNode outlet;
					if (string.IsNullOrEmpty(outletName))
					{
						outlet = null;
					}
					else
					{
						outlet = this.formMain.GetProject().GetNodeById(outletName);
					}
					// An empty or unknown outlet is only logged and does not stop placement.
					if (outlet == null)
					{
						stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3581"), outletName, name));
					}
					if (subcatch != null)
					{
						subcatch.ApplyPlacement(shape, scale);
					}
				}
			}
			// Extents and the viewer are refreshed only when at least one shape was recorded.
			if (this.editedShapes.Count > 0)
			{
				this.layer.RecalcExtent();
				this.formMain.tgis_ViewerWnd_0.RecalcExtent();
				this.formMain.RefreshViewer();
			}
		}
		catch (Exception ex)
		{
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		// All messages are written as one log entry tagged with the dialog's title.
		string log = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(log))
		{
			this.formMain.WriteLogMessage(log, this.Text);
		}
	}

	private TSubcatch FindSubcatch(string name)
	{
		if (this.usingCurrentLayer)
		{
			return null;
		}
		TSubcatch subcatch = this.formMain.GetProject().LookupSubcatch(name);
		if (subcatch != null)
		{
			// Existing vertices are cleared here so that ApplyPlacement rebuilds the outline from
			// the edited shape.
			subcatch.ClearVertices();
		}
		return subcatch;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.lblTitle = new Label();
		this.timeLabel = new Label();
		this.btnApply = new NButton();
		this.btnCancel = new NButton();
		this.label1 = new Label();
		this.barScale = new ClickJumpTrackBar();
		this.label2 = new Label();
		this.label3 = new Label();
		this.chkSelectedOnly = new NCheckBox();
		((ISupportInitialize)this.barScale).BeginInit();
		base.SuspendLayout();
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		this.lblTitle.Location = new Point(25, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new Size(188, 13);
		this.lblTitle.TabIndex = 73;
		this.lblTitle.Text = "Create subcatchment schematic";
		this.timeLabel.AutoSize = true;
		this.timeLabel.Location = new Point(25, 45);
		this.timeLabel.Name = "lbl";
		this.timeLabel.Size = new Size(65, 13);
		this.timeLabel.TabIndex = 72;
		this.timeLabel.Text = "place holder";
		this.btnApply.Location = new Point(217, 190);
		this.btnApply.Name = "btnApply";
		this.btnApply.Size = new Size(75, 23);
		this.btnApply.TabIndex = 8;
		this.btnApply.Text = "Apply";
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(298, 190);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.btnCancel.Text = "&Cancel";
		this.label1.AutoSize = true;
		this.label1.Location = new Point(25, 106);
		this.label1.Name = "label1";
		this.label1.Size = new Size(37, 13);
		this.label1.TabIndex = 76;
		this.label1.Text = "Scale:";
		this.barScale.Location = new Point(88, 100);
		this.barScale.Name = "barScale";
		this.barScale.Size = new Size(206, 28);
		this.barScale.TabIndex = 1;
		this.barScale.Text = "nTrackBar1";
		this.barScale.TrackBarElement.LargeChange = 10;
		this.barScale.TrackBarElement.SmallChange = 5;
		this.barScale.TrackBarElement.ThumbSize = new Nevron.GraphicsCore.NSize(8, 17);
		this.barScale.TrackBarElement.TickInfo = new NTickInfo(3, 1, TickStyle.None);
		this.label2.AutoSize = true;
		this.label2.Location = new Point(85, 131);
		this.label2.Name = "label2";
		this.label2.Size = new Size(32, 13);
		this.label2.TabIndex = 78;
		this.label2.Text = "Small";
		this.label3.AutoSize = true;
		this.label3.Location = new Point(267, 131);
		this.label3.Name = "label3";
		this.label3.Size = new Size(34, 13);
		this.label3.TabIndex = 79;
		this.label3.Text = "Large";
		this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		this.chkSelectedOnly.Location = new Point(28, 167);
		this.chkSelectedOnly.Name = "chkSelectedOnly";
		this.chkSelectedOnly.Size = new Size(185, 18);
		this.chkSelectedOnly.TabIndex = 2;
		this.chkSelectedOnly.Text = "Selected entities only";
		base.AcceptButton = this.btnApply;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new Size(385, 225);
		base.Controls.Add(this.chkSelectedOnly);
		base.Controls.Add(this.label3);
		base.Controls.Add(this.label2);
		base.Controls.Add(this.barScale);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.btnApply);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblTitle);
		base.Controls.Add(this.timeLabel);
		base.Name = "FormSubSchematic";
		this.Text = "Subcatchment Schematic";
		((ISupportInitialize)this.barScale).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
