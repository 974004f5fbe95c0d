/*
 * A dialog that connects each link of the current arc layer to nearby nodes. For every link, the
 * first vertex of its first part and the last vertex of its last part are each matched to the
 * nearest node centroid within the distance. That node's name is written to InletNode or
 * OutletNode through formMain. Node layers are collected once per run from the viewer. The viewer
 * and attribute views are refreshed only when at least one link changed. The distance and
 * selected-only choice are remembered in static fields for the next opening.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

/// <summary>
/// The auto-connect tool: each link of the current layer is connected to the nearest node within
/// the search distance of each of its ends, which becomes its inlet or outlet node.
/// </summary>
public class FormAutoConnect : HelpAwareForm
{
	private const string InletNodeField = "InletNode";

	private const string OutletNodeField = "OutletNode";

	/// <summary>
	/// Shared across instances; only updated on OK, once the layer has passed its check.
	/// </summary>
	private static decimal lastDistance = 1m;

	private static bool lastSelectedOnly = true;

	private readonly FormMain formMain;

	private Label lblTitle;

	private Label lblNote;

	private Label lblDistance;

	private NumericUpDown numDistance;

	private NCheckBox chkSelectedOnly;

	private NButton btnOK;

	private NButton btnCancel;

	public FormAutoConnect(FormMain mainForm)
	{
		formMain = mainForm;
		HelpTopic = 57;
		InitializeComponent();
		setText();
		attachEventHandlers();
		FormMain.ApplyButtonTheme(this);
		// Restored after InitializeComponent, because the control's range of 0 to 100000 must
		// exist before a value is assigned.
		numDistance.Value = lastDistance;
		chkSelectedOnly.Checked = lastSelectedOnly;
	}

	protected override void setText()
	{
		lblTitle.Text = Text = Localizer2.GetLocalizedString("6546");
		lblNote.Text = Localizer2.GetLocalizedString("7272");
		lblDistance.Text = Localizer2.GetLocalizedString("3261") + AppConstants.ColonSeparator();
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("1713");
		btnOK.Text = Localizer2.GetLocalizedString("66");
		btnCancel.Text = Localizer2.GetLocalizedString("32");
	}

	protected override void attachEventHandlers()
	{
		btnOK.Click += btnOK_Click;
		Load += FormAutoConnect_Load;
	}

	private void FormAutoConnect_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		try
		{
			TGIS_LayerVector layer = formMain.GetCurrentVectorLayer();
			if (layer == null || layer.DefaultShapeType != TGIS_ShapeType.Arc)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("658"), MessageBoxIcon.Hand);
				return;
			}
			// Saved here, after the layer check, so a rejected run does not change the remembered
			// values.
			lastDistance = numDistance.Value;
			lastSelectedOnly = chkSelectedOnly.Checked;
			List<TGIS_LayerVector> nodeLayers = GetNodeLayers();
			List<long> ids = chkSelectedOnly.Checked ? AppHelpers.GetSelectedShapeIds(layer) : AppHelpers.GetAllShapeIds(layer);
			double distance = (double)numDistance.Value;
			int connected = 0;
			AppHelpers.ShowWaitCursor();
			try
			{
				for (int i = 0; i < ids.Count; i++)
				{
					TGIS_Shape shape = layer.GetShape(ids[i]);
					// Shapes with no parts are skipped, since lastPart would be -1 below.
					if (shape == null || shape.GetNumParts() == 0)
					{
						continue;
					}
					shape = shape.MakeEditable();
					// For a link with parts of 3 and 5 points, start is part 0 point 0, and end is
					// part 1 point 4.
					int lastPart = shape.GetNumParts() - 1;
					TGIS_Point start = shape.GetPoint(0, 0);
					TGIS_Point end = shape.GetPoint(lastPart, shape.GetPartSize(lastPart) - 1);
					bool changed = false;
					// The two ends are matched independently; a link with only one end near a node
					// still counts as connected.
					string inlet = FindNearestNode(nodeLayers, start, distance);
					if (inlet != null)
					{
						// When no node is found for an end, that end's existing attribute is left
						// untouched rather than cleared.
						formMain.SetShapeAttribute(shape, InletNodeField, inlet, false, null);
						changed = true;
					}
					string outlet = FindNearestNode(nodeLayers, end, distance);
					if (outlet != null)
					{
						formMain.SetShapeAttribute(shape, OutletNodeField, outlet, false, null);
						changed = true;
					}
					if (changed)
					{
						connected++;
					}
				}
			}
			finally
			{
				AppHelpers.ResetCursor();
			}
			if (connected > 0)
			{
				formMain.RefreshStatusSafe(true);
				formMain.RefreshAttributesAsync();
				formMain.RefreshViewer();
			}
			// Reports changed links over ids considered, for example "3 / 10"; skipped shapes
			// still count in the total.
			FormMessage.ShowTextWithIcon(string.Format("{0} / {1}", connected, ids.Count), MessageBoxIcon.Asterisk);
			// Setting DialogResult closes a modal dialog; after an exception it stays open.
			DialogResult = DialogResult.OK;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private List<TGIS_LayerVector> GetNodeLayers()
	{
		List<TGIS_LayerVector> layers = new List<TGIS_LayerVector>();
		for (int i = 0; i < formMain.Viewer.Items.Count; i++)
		{
			TGIS_LayerVector layer = formMain.Viewer.Items[i] as TGIS_LayerVector;
			if (layer != null && formMain.IsNodeLayer(layer))
			{
				layers.Add(layer);
			}
		}
		return layers;
	}

	/// <summary>
	/// The name of the node whose centroid lies nearest to the point, not farther than the
	/// distance; null when there is none.
	/// </summary>
	private static string FindNearestNode(List<TGIS_LayerVector> nodeLayers, TGIS_Point point, double distance)
	{
		string name = null;
		double nearest = double.MaxValue;
		// The square box is only a coarse filter. For the point (100,50) and distance 5 it spans
		// (95,45)-(105,55), so a node at (104,54) is inside it but lies 5.66 away and is rejected
		// below.
		TGIS_Extent extent = new TGIS_Extent(point.X - distance, point.Y - distance, point.X + distance, point.Y + distance);
		for (int i = 0; i < nodeLayers.Count; i++)
		{
			TGIS_Shape node = nodeLayers[i].FindFirst(extent);
			while (node != null)
			{
				double d = TGIS_Utils.GisPoint2Point(point, node.Centroid());
				// The strict less-than keeps the first node found on a tie, so earlier layers in
				// viewer order win.
				if (d <= distance && d < nearest)
				{
					nearest = d;
					name = ShapeExtensions.GetName(node);
				}
				// FindNext continues the extent query that FindFirst started on the same layer.
				node = nodeLayers[i].FindNext();
			}
		}
		return name;
	}

	private void InitializeComponent()
	{
		lblTitle = new Label();
		lblNote = new Label();
		lblDistance = new Label();
		numDistance = new NumericUpDown();
		chkSelectedOnly = new NCheckBox();
		btnOK = new NButton();
		btnCancel = new NButton();
		((System.ComponentModel.ISupportInitialize)numDistance).BeginInit();
		SuspendLayout();
		lblTitle.Font = new Font("Arial", 12f, FontStyle.Bold);
		lblTitle.Location = new Point(12, 12);
		lblTitle.Size = new Size(330, 24);
		lblNote.Location = new Point(12, 40);
		lblNote.Size = new Size(330, 40);
		lblDistance.Location = new Point(12, 92);
		lblDistance.Size = new Size(150, 20);
		numDistance.DecimalPlaces = 2;
		numDistance.Maximum = 100000m;
		numDistance.Location = new Point(170, 90);
		numDistance.Size = new Size(100, 20);
		numDistance.TabIndex = 0;
		chkSelectedOnly.Location = new Point(12, 122);
		chkSelectedOnly.Size = new Size(330, 20);
		chkSelectedOnly.TabIndex = 1;
		btnOK.Location = new Point(186, 156);
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 2;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(267, 156);
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 3;
		AcceptButton = btnOK;
		CancelButton = btnCancel;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(354, 191);
		Controls.Add(lblTitle);
		Controls.Add(lblNote);
		Controls.Add(lblDistance);
		Controls.Add(numDistance);
		Controls.Add(chkSelectedOnly);
		Controls.Add(btnOK);
		Controls.Add(btnCancel);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormAutoConnect";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		((System.ComponentModel.ISupportInitialize)numDistance).EndInit();
		ResumeLayout(false);
	}
}
