/*
 * Dialog for georeferencing by ground control points on the main map viewer. The user clicks a
 * source position and then a target position, and each pair becomes a grid row. Rows can also be
 * loaded from or saved to a tab-separated file. CollectPointPairs rebuilds pointPairs from the
 * grid, and PrepareTransform fits the shared first-order polynomial transform from those pairs;
 * the fitted transform fills the residual column and is applied to the chosen layers. Vector
 * layers are rewritten shape by shape, and pixel layers get their world file rewritten. Each apply
 * pushes an undoable operation. The internal members are entry points for map events and painting,
 * reached through the static Instance that exists between Load and FormClosing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using TatukGIS.NDK;

public class FormGeoreference : HelpAwareForm
{
	/// <summary>
	/// Assigned at the end of Load and cleared in FormClosing, so it is non-null only while the
	/// dialog is loaded and open.
	/// </summary>
	internal static FormGeoreference Instance;

	private GroupedColumnHeaderGrid gridPoints;

	private NCommand optionsPopupCommand;

	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private FormMain formMain;

	/// <summary>
	/// Rebuilt from the grid by CollectPointPairs. Each pair's Index is its grid row, which
	/// residual, hover and drag code use to find the row again.
	/// </summary>
	private List<PointPairTracker> pointPairs;

	/// <summary>
	/// One instance reused for the whole dialog. PrepareTransform clears and refills it before
	/// every residual update or apply.
	/// </summary>
	private TGIS_TransformPolynomial transform;

	/// <summary>
	/// Map position of the row still waiting for its target. DrawOverlay draws a line from it to
	/// the mouse.
	/// </summary>
	private TGIS_Point pendingSourcePoint;

	/// <summary>
	/// Set by the add command; the next map click adds a source point. It and pickingTarget are
	/// never both true.
	/// </summary>
	private bool pickingSource;

	/// <summary>
	/// Set after a source point is added; the next map click fills the target of the last grid row.
	/// </summary>
	private bool pickingTarget;

	/// <summary>
	/// Holds apply operations, newest on top. The Undo button stays enabled only while this is
	/// non-empty.
	/// </summary>
	private Stack<EditOperation> undoStack;

	/// <summary>
	/// Viewer mode saved in Load and put back in FormClosing, because the dialog forces Select mode
	/// while open.
	/// </summary>
	private TGIS_ViewerMode previousViewerMode;

	/// <summary>
	/// Pair hit by the last map click near one of its points; every map click clears it first.
	/// SetPointFromMap moves the chosen end of this pair.
	/// </summary>
	private PointPairTracker draggedPair;

	/// <summary>
	/// True when the dragged end is the source point, false when it is the target point.
	/// </summary>
	private bool draggingSource;

	/// <summary>
	/// Screen rectangles of the labels already drawn in the current overlay pass, used to skip
	/// labels that would overlap them.
	/// </summary>
	private List<Rectangle> labelRectangles;

	/// <summary>
	/// Screen point currently drawn with the highlight pen. (-888, -888) means none; the X &gt; 0
	/// test in UpdateHoverHighlight never draws it.
	/// </summary>
	private Point highlightedPoint;

	private Pen crossPen;

	private Pen highlightPen;

	private SolidBrush labelBrush;

	private Pen linkPen;

	/// <summary>
	/// Pixel widths of the two label texts, measured once in Load so painting does not remeasure
	/// them.
	/// </summary>
	private int sourceLabelWidth;

	private int targetLabelWidth;

	private System.ComponentModel.IContainer components;

	private Label lblTitle;

	private Label lblNote;

	private Label lblApplyTo;

	private NButton btnCancel;

	private NButton btnGeoreference;

	private ItemGridControl cmbApplyTo;

	private NCommand pageCommandThree;

	private StyledToolbar barCommand;

	private NButton btnSetFrom;

	private NButton btnFrom;

	private NButton btnSetTo;

	private NButton btnTo;

	private NButton btnUndo;

	/// <summary>
	/// Caption of the grouped project-layer item. LoadLayers may rewrite it for the EPANET engine.
	/// </summary>
	private string projectLayersText = Localizer2.GetLocalizedString("1326");

	private string sourceText = Localizer2.GetLocalizedString("1130");

	private string targetText = Localizer2.GetLocalizedString("1133");

	internal bool IsPickingSource()
	{
		return pickingSource;
	}

	internal bool IsPickingTarget()
	{
		return pickingTarget;
	}

	/// <summary>
	/// The order matters: InitializeComponent creates the controls, and the later steps configure
	/// them. InitializeGrid must run before LayoutExtentButtons, because that method reads the grid
	/// column widths.
	/// </summary>
	public FormGeoreference()
	{
		HelpTopic = 65;
		formMain = AppContext.MainForm;
		transform = new TGIS_TransformPolynomial();
		undoStack = new Stack<EditOperation>();
		InitializeComponent();
		InitializeCommands();
		InitializeGrid();
		LocalizeTexts();
		LayoutExtentButtons();
		CreateDrawingTools();
		Text = lblTitle.Text;
		base.Owner = formMain;
		barCommand.TabStop = false;
		AppHelpers.ConfigureDialog(this, btnGeoreference, btnCancel, FormMain.ApplyDialogLayout);
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
		}
		// Fits the client area to the Cancel button with a 12 px margin, after LocalizeTexts and
		// dialog configuration have placed the buttons.
		ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
		base.Load += FormGeoreference_Load;
		base.FormClosing += FormGeoreference_FormClosing;
		btnGeoreference.Click += btnGeoreference_Click;
		btnCancel.Click += btnCancel_Click;
	}

	/// <summary>
	/// Places the From and Set buttons over the two source columns and the To and Set buttons
	/// beside them. Example with grid X 30, first column 28, column width 100 and Set width 40:
	/// btnFrom.X is 58 and btnSetFrom.X is 30+28+200-40-1 = 217, so btnFrom.Width is 160. btnTo.X
	/// is 257 and btnSetTo.X is 416, overlapping btnTo by 1 px.
	/// </summary>
	private void LayoutExtentButtons()
	{
		int width = AppHelpers.MeasureTextWidth(btnSetFrom.Text, btnSetFrom.Font) + 18;
		btnSetFrom.Width = (btnSetTo.Width = width);
		int firstColumnWidth = gridPoints.Columns[0].Width;
		width = gridPoints.Columns[1].Width;
		btnFrom.Location = new Point(firstColumnWidth + gridPoints.Location.X, btnFrom.Location.Y);
		btnSetFrom.Location = new Point(gridPoints.Location.X + firstColumnWidth + width * 2 - btnSetFrom.Width - 1, btnFrom.Location.Y);
		btnFrom.Width = btnSetFrom.Location.X - btnFrom.Location.X + 1;
		btnTo.Location = new Point(btnSetFrom.Bounds.Right + 2, btnFrom.Location.Y);
		btnTo.Width = btnFrom.Width;
		btnSetTo.Location = new Point(btnTo.Bounds.Right - 1, btnFrom.Location.Y);
		// Right-aligns the toolbar with the grid, less the same 18 px reserved in SizeColumns.
		barCommand.Location = new Point(gridPoints.Bounds.Right - 18 - barCommand.Width, barCommand.Location.Y);
	}

	private void CreateDrawingTools()
	{
		linkPen = new Pen(NUIManager.Palette.ControlBorder);
		linkPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
		crossPen = new Pen(Color.Black, 1f);
		highlightPen = new Pen(NUIManager.Palette.HighlightDark, 1f);
		Color lightBlue = Color.LightBlue;
		// Alpha 196 makes the label background partly see-through, so the map stays faintly
		// visible under labels.
		labelBrush = new SolidBrush(Color.FromArgb(196, lightBlue.R, lightBlue.G, lightBlue.B));
	}

	/// <summary>
	/// Reverses what Load set up: clears Instance, disposes the pens and brush, restores the saved
	/// viewer mode and repaints the viewer.
	/// </summary>
	private void FormGeoreference_FormClosing(object sender, FormClosingEventArgs e)
	{
		pageCommandThree.Checked = false;
		Instance = null;
		linkPen.Dispose();
		crossPen.Dispose();
		highlightPen.Dispose();
		labelBrush.Dispose();
		formMain.Viewer.Mode = previousViewerMode;
		formMain.Viewer.Refresh();
	}

	private void FormGeoreference_Load(object sender, EventArgs e)
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		LoadLayers();
		// With only one candidate item, it is selected automatically.
		if (cmbApplyTo.items.GetCount() == 1)
		{
			cmbApplyTo.SelectedIndex(0);
		}
		sourceLabelWidth = AppHelpers.MeasureTextWidth(sourceText, Font);
		targetLabelWidth = AppHelpers.MeasureTextWidth(targetText, Font);
		previousViewerMode = formMain.Viewer.Mode;
		formMain.Viewer.Mode = TGIS_ViewerMode.Select;
		// The handler is attached after the automatic selection, so that selection does not pass
		// through it. Later selections re-enable Georeference after an apply has disabled it.
		cmbApplyTo.SelectedIndexChanged(cmbApplyTo_SelectedIndexChanged);
		Instance = this;
	}

	private void cmbApplyTo_SelectedIndexChanged(object sender, EventArgs e)
	{
		btnGeoreference.Enabled = true;
	}

	/// <summary>
	/// For the SWMM or EPANET engine, the first item groups the project vector layers, plus an
	/// extra SWMM layer when one exists, so one choice moves them all together. Then each viewer
	/// layer gets its own item if it is vector or world-file capable; cell layers are skipped.
	/// </summary>
	private void LoadLayers()
	{
		if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
		{
			if (formMain.IsEpanetEngine())
			{
				projectLayersText = ModelConstants.ToLegacyTitle(projectLayersText, false);
			}
			List<TGIS_Layer> list = LayerUtils.GetVectorLayersFromProject(formMain.Viewer);
			if (formMain.IsSwmmEngine() && formMain.GetSwmmModel().TryGetLayer(out TGIS_LayerVector extraLayer))
			{
				list.Add(extraLayer);
			}
			if (list != null && list.Count > 0)
			{
				AddLayerGroupItem(projectLayersText, list);
			}
		}
		List<TGIS_Layer> layers = LayerUtils.GetViewerLayers(formMain.Viewer, false);
		for (int i = 0; i < layers.Count; i++)
		{
			if (VectorLayerExtensions.IsCellLayerType(layers[i]))
			{
				continue;
			}
			if (layers[i] is TGIS_LayerVector)
			{
				AddLayerItem(layers[i]);
			}
			else if (WorldFileWriter.IsWorldFileCapable(layers[i]))
			{
				AddLayerItem(layers[i]);
			}
		}
	}

	/// <summary>
	/// The item value is the layer itself. AddLayerGroupItem stores a list instead, and
	/// GetSelectedLayers accepts both forms.
	/// </summary>
	private void AddLayerItem(TGIS_Layer layer)
	{
		ListItem item = new ListItem(layer);
		item.SetText(layer.Name);
		cmbApplyTo.items.Add(item);
	}

	private void AddLayerGroupItem(string text, List<TGIS_Layer> layers)
	{
		if (layers != null && layers.Count > 0)
		{
			ListItem item = new ListItem(layers);
			item.SetText(text);
			cmbApplyTo.items.Add(item);
		}
	}

	/// <summary>
	/// Wires the toolbar and button commands: add a pair, delete the selected row, load points,
	/// save points, undo, and the From/To extent buttons. Undo starts disabled until PushUndo
	/// stores an operation.
	/// </summary>
	private void InitializeCommands()
	{
		pageCommandThree.Properties.ImageInfo.Image = Resources._16_addShape;
		pageCommandThree.Properties.Text = Localizer2.GetLocalizedString("37");
		pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("9152");
		pageCommandThree.Click += pageCommandThree_Click;
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("244");
		optionsPopupCommand.Properties.TooltipText = Localizer2.GetLocalizedString("9153");
		optionsPopupCommand.Click += optionsPopupCommand_Click;
		barCommand.Commands.Add(optionsPopupCommand);
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.ImageInfo.Image = Resources._16_openProject;
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("2059");
		pageCommandTwo.Properties.TooltipText = Localizer2.GetLocalizedString("9154");
		pageCommandTwo.Click += pageCommandTwo_Click;
		barCommand.Commands.Add(pageCommandTwo);
		barCommand.DefaultCommandStyle = CommandStyle.ImageAndText;
		pageCommandOne = new NCommand();
		pageCommandOne.Properties.ImageInfo.Image = Resources._16_save;
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("1163");
		pageCommandOne.Properties.TooltipText = Localizer2.GetLocalizedString("9155");
		pageCommandOne.Click += pageCommandOne_Click;
		barCommand.Commands.Add(pageCommandOne);
		btnUndo.Text = Localizer2.GetLocalizedString("5854");
		btnUndo.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("5855");
		btnUndo.Click += btnUndo_Click;
		btnUndo.Enabled = false;
		btnFrom.Image = Resources._16_fullExtent;
		btnFrom.Text = Localizer2.GetLocalizedString("9156");
		btnFrom.TextImageRelation = TextImageRelation.ImageBeforeText;
		btnFrom.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("9157");
		btnFrom.Click += btnFrom_Click;
		btnSetFrom.Text = Localizer2.GetLocalizedString("7956");
		btnSetFrom.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("9158");
		btnSetFrom.Click += btnSetFrom_Click;
		btnTo.Image = Resources._16_fullExtent;
		btnTo.Text = Localizer2.GetLocalizedString("9159");
		btnTo.TextImageRelation = TextImageRelation.ImageBeforeText;
		btnTo.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("9160");
		btnTo.Click += btnTo_Click;
		btnSetTo.Text = Localizer2.GetLocalizedString("7956");
		btnSetTo.ButtonProperties.TooltipInfo.ContentText = Localizer2.GetLocalizedString("9161");
		btnSetTo.Click += btnSetTo_Click;
	}

	/// <summary>
	/// The button's Tag is the only store for the From extent. Set captures the current view;
	/// clicking From zooms back to it.
	/// </summary>
	private void btnSetFrom_Click(object sender, EventArgs e)
	{
		btnFrom.Tag = formMain.Viewer.VisibleExtent;
	}

	/// <summary>
	/// With no stored extent, one is derived from the selected layers. A single layer uses its
	/// projected extent when its coordinate system differs from the viewer's. A selection with as
	/// many layers as the project lists uses the combined layer extent. The result is kept in Tag,
	/// so later clicks reuse it even after the selection changes.
	/// </summary>
	private void btnFrom_Click(object sender, EventArgs e)
	{
		if (btnFrom.Tag == null)
		{
			List<TGIS_Layer> list = GetSelectedLayers();
			if (list != null)
			{
				if (list.Count == 1)
				{
					if (!AppHelpers.SameCoordinateSystem(formMain.Viewer.CS, list[0].CS))
					{
						btnFrom.Tag = list[0].ProjectedExtent;
					}
					else
					{
						btnFrom.Tag = list[0].Extent;
					}
				}
				else if (list.Count == formMain.GetLayerNames()?.Length && formMain.TryGetLayersExtent(out var layersExtent, false, true))
				{
					btnFrom.Tag = layersExtent;
				}
			}
		}
		if (btnFrom.Tag == null)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9162"), MessageBoxIcon.Hand);
			return;
		}
		TGIS_Extent tag = (TGIS_Extent)btnFrom.Tag;
		formMain.Viewer.VisibleExtent = tag;
	}

	private void btnSetTo_Click(object sender, EventArgs e)
	{
		btnTo.Tag = formMain.Viewer.VisibleExtent;
	}

	/// <summary>
	/// Unlike From, To has no fallback and needs Set to have been clicked first.
	/// </summary>
	private void btnTo_Click(object sender, EventArgs e)
	{
		if (btnTo.Tag == null)
		{
			FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9162"), MessageBoxIcon.Hand);
			return;
		}
		TGIS_Extent visibleExtent = (TGIS_Extent)btnTo.Tag;
		formMain.Viewer.VisibleExtent = visibleExtent;
	}

	/// <summary>
	/// Pops and applies the newest operation, then shows the name of the next operation in the
	/// tooltip, or clears the tooltip when the stack is empty.
	/// </summary>
	private void btnUndo_Click(object sender, EventArgs e)
	{
		try
		{
			if (undoStack.Count == 0)
			{
				btnUndo.Enabled = false;
				return;
			}
			EditOperation operation = undoStack.Pop();
			operation.Apply();
			formMain.RefreshViewer();
			btnUndo.Enabled = undoStack.Count > 0;
			if (undoStack.Count > 0)
			{
				operation = undoStack.Peek();
				btnUndo.ButtonProperties.TooltipInfo.ContentText = operation.GetName();
			}
			else
			{
				btnUndo.ButtonProperties.TooltipInfo.ContentText = null;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private bool TryGetSourcePoint(int rowIndex, out TGIS_Point point)
	{
		point = new TGIS_Point(0.0, 0.0);
		try
		{
			if (gridPoints.Rows[rowIndex].Cells[1].Value != null && gridPoints.Rows[rowIndex].Cells[2].Value != null)
			{
				double x = Convert.ToDouble(gridPoints.Rows[rowIndex].Cells[1].Value);
				double y = Convert.ToDouble(gridPoints.Rows[rowIndex].Cells[2].Value);
				point = new TGIS_Point(x, y);
				return true;
			}
			return false;
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Same as TryGetSourcePoint, but reads the target columns 3 and 4.
	/// </summary>
	private bool TryGetTargetPoint(int rowIndex, out TGIS_Point point)
	{
		point = new TGIS_Point(0.0, 0.0);
		try
		{
			if (gridPoints.Rows[rowIndex].Cells[3].Value != null && gridPoints.Rows[rowIndex].Cells[4].Value != null)
			{
				double x = Convert.ToDouble(gridPoints.Rows[rowIndex].Cells[3].Value);
				double y = Convert.ToDouble(gridPoints.Rows[rowIndex].Cells[4].Value);
				point = new TGIS_Point(x, y);
				return true;
			}
			return false;
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Residuals are recomputed before renumbering, and the recomputation rebuilds pointPairs so
	/// each pair's Index matches the shifted rows.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		if (gridPoints.HasSingleSelectedRow())
		{
			gridPoints.Rows.RemoveAt(gridPoints.SelectedRows[0].Index);
			UpdateResiduals();
			RenumberRows();
		}
	}

	private void RenumberRows()
	{
		for (int i = 0; i < gridPoints.Rows.Count; i++)
		{
			// Row numbers are 1-based: row 0 shows 1.
			gridPoints.Rows[i].Cells[0].Value = i + 1;
		}
	}

	private void InitializeGrid()
	{
		CreateGrid();
		formMain.Graph.ApplyGridStyle(gridPoints);
		AddColumns();
		SizeColumns();
		gridPoints.ColumnHeadersHeight = AppHelpers.ScaleVertical(46);
		// Puts columns 1–2 under the source header and columns 3–4 under the target header.
		gridPoints.AddGroup(1, 2, sourceText, Color.Blue);
		gridPoints.AddGroup(3, 2, targetText, Color.Blue);
		gridPoints.ShowCollapseBoxes = false;
	}

	/// <summary>
	/// Splits the width evenly over all columns but the first, after reserving 18 px and the 28 px
	/// first column. Example: width 600 with 6 columns gives (600-46)/5 = 110 px each.
	/// </summary>
	private void SizeColumns()
	{
		int firstColumnWidth = 28;
		int columnWidth = (gridPoints.Width - 18 - 28) / (gridPoints.Columns.Count - 1);
		for (int i = 0; i < gridPoints.Columns.Count; i++)
		{
			gridPoints.Columns[i].ValueType = typeof(double);
			gridPoints.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
			gridPoints.Columns[i].Width = columnWidth;
		}
		gridPoints.Columns[0].Width = firstColumnWidth;
		gridPoints.Columns[0].DefaultCellStyle = gridPoints.ColumnHeadersDefaultCellStyle;
	}

	/// <summary>
	/// The residual column is added last; GetResidualColumnIndex depends on that.
	/// </summary>
	private void AddColumns()
	{
		gridPoints.Columns.Add("num", "");
		gridPoints.Columns.Add("x1", "X");
		gridPoints.Columns.Add("y1", "Y");
		gridPoints.Columns.Add("x2", "X");
		gridPoints.Columns.Add("y2", "Y");
		gridPoints.Columns.Add("diff", Localizer2.GetLocalizedString("6625"));
	}

	/// <summary>
	/// The grid is built in code rather than in InitializeComponent. It sits below the toolbar and
	/// stretches to 6 px above Cancel. It is read-only, so rows change only through map picks, file
	/// loads or the delete command.
	/// </summary>
	private void CreateGrid()
	{
		gridPoints = new GroupedColumnHeaderGrid();
		gridPoints.AllowUserToAddRows = false;
		gridPoints.AllowUserToDeleteRows = false;
		gridPoints.AllowUserToResizeColumns = false;
		gridPoints.AllowUserToResizeRows = false;
		gridPoints.BackgroundColor = Color.White;
		gridPoints.BorderStyle = BorderStyle.None;
		gridPoints.ReadOnly = true;
		gridPoints.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		gridPoints.RowHeadersVisible = false;
		gridPoints.AllowUserToResizeRows = false;
		gridPoints.TabStop = false;
		Controls.Add(gridPoints);
		gridPoints.Location = new Point(barCommand.Location.X + 2, barCommand.Bounds.Bottom + 3);
		gridPoints.Size = new Size(ClientSize.Width - gridPoints.Location.X * 2 + 18, btnCancel.Location.Y - 6 - gridPoints.Location.Y);
	}

	private void LocalizeTexts()
	{
		lblTitle.Text = Localizer2.GetLocalizedString("9163");
		lblNote.Text = Localizer2.GetLocalizedString("9164") + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("9165");
		lblApplyTo.Text = Localizer2.GetLocalizedString("4653") + AppConstants.ColonSeparator();
		btnGeoreference.Text = Localizer2.GetLocalizedString("7779");
		btnCancel.Text = Localizer2.GetLocalizedString("199");
		// Widens Georeference when its translated text does not fit, keeping a 6 px gap to the
		// left of Cancel.
		int width = AppHelpers.MeasureTextWidth(btnGeoreference.Text, btnGeoreference.Font) + 12;
		if (width > btnGeoreference.Width)
		{
			btnGeoreference.Width = width;
			btnGeoreference.Location = new Point(btnCancel.Location.X - 6 - width, btnCancel.Location.Y);
		}
	}

	/// <summary>
	/// Loads points only when the access guard is not blocked. The dialog is owned by a new TopMost
	/// form, and any exception is shown rather than thrown.
	/// </summary>
	private void pageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		OpenFileDialog openFileDialog = null;
		try
		{
			if (formMain.GetAccessGuard().IsBlocked())
			{
				formMain.GetAccessGuard().ShowBlockedMessage();
				return;
			}
			openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = Localizer2.GetLocalizedString("3871");
			if (openFileDialog.ShowDialog(new Form
			{
				TopMost = true
			}) == DialogResult.OK)
			{
				LoadPoints(openFileDialog.FileName);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (openFileDialog != null)
			{
				openFileDialog.Dispose();
				openFileDialog = null;
			}
		}
	}

	/// <summary>
	/// Replaces all rows. Each line must hold exactly four tab-separated fields, X1 Y1 X2 Y2; blank
	/// lines and lines starting with ';' are skipped, and lines with another field count are
	/// silently dropped. For example, "100\t200\t5000\t6000" becomes a row with source (100,200)
	/// and target (5000,6000). Values stay strings until read.
	/// </summary>
	private void LoadPoints(string fileName)
	{
		gridPoints.Rows.Clear();
		char[] separator = new char[1] { '\t' };
		string[] lines = File.ReadAllLines(fileName);
		foreach (string text in lines)
		{
			if (string.IsNullOrEmpty(text) || text.StartsWith(";"))
			{
				continue;
			}
			string[] values = text.Split(separator);
			if (values.Length == 4)
			{
				gridPoints.Rows.Add();
				int rowIndex = gridPoints.Rows.Count - 1;
				gridPoints.Rows[rowIndex].Cells[0].Value = rowIndex + 1;
				gridPoints.Rows[rowIndex].Cells[1].Value = values[0];
				gridPoints.Rows[rowIndex].Cells[2].Value = values[1];
				gridPoints.Rows[rowIndex].Cells[3].Value = values[2];
				gridPoints.Rows[rowIndex].Cells[4].Value = values[3];
			}
		}
		UpdateResiduals();
	}

	private void pageCommandOne_Click(object sender, CommandEventArgs e)
	{
		SaveFileDialog saveFileDialog = null;
		try
		{
			if (formMain.GetAccessGuard().IsBlocked())
			{
				formMain.GetAccessGuard().ShowBlockedMessage();
				return;
			}
			saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = Localizer2.GetLocalizedString("3871");
			if (saveFileDialog.ShowDialog(new Form
			{
				TopMost = true
			}) == DialogResult.OK)
			{
				SavePoints(saveFileDialog.FileName);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (saveFileDialog != null)
			{
				saveFileDialog.Dispose();
				saveFileDialog = null;
			}
		}
	}

	/// <summary>
	/// The header lines start with ';' so LoadPoints skips them and a saved file loads back. Each
	/// cell is written with its own ToString, so numbers follow the current culture.
	/// </summary>
	private void SavePoints(string fileName)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine(";PCSWMM ground control points");
		stringBuilder.AppendLine();
		stringBuilder.AppendLine(";X1 \t Y1 \t X2 \t Y2");
		for (int i = 0; i < gridPoints.Rows.Count; i++)
		{
			stringBuilder.AppendFormat("{0}\t{1}\t{2}\t{3}", gridPoints.Rows[i].Cells[1].Value, gridPoints.Rows[i].Cells[2].Value, gridPoints.Rows[i].Cells[3].Value, gridPoints.Rows[i].Cells[4].Value);
			stringBuilder.AppendLine();
		}
		File.WriteAllText(fileName, stringBuilder.ToString());
	}

	/// <summary>
	/// Picking starts only when a layer is chosen. Without a selection, a warning appears only when
	/// items exist, and both picking flags are reset.
	/// </summary>
	private void pageCommandThree_Click(object sender, CommandEventArgs e)
	{
		if (cmbApplyTo.SelectedIndex() < 0)
		{
			if (cmbApplyTo.items.GetCount() > 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("9166"), MessageBoxIcon.Hand);
				cmbApplyTo.Focus();
			}
			pickingTarget = (pickingSource = false);
			return;
		}
		pickingSource = true;
		pickingTarget = false;
		formMain.Viewer.Cursor = formMain.Viewer.CursorForEdit;
		pageCommandThree.Checked = true;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// The form is disabled during the apply except for Cancel, and finally re-enables it. After a
	/// successful apply the project is saved and Georeference stays disabled until the layer
	/// selection changes.
	/// </summary>
	private void btnGeoreference_Click(object sender, EventArgs e)
	{
		List<TGIS_Layer> list = null;
		if (!ValidateInput(out list))
		{
			return;
		}
		try
		{
			base.Enabled = false;
			btnCancel.Enabled = true;
			ApplyGeoreference(list);
			formMain.RefreshViewer();
			formMain.SaveAll();
			btnGeoreference.Enabled = false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return;
		}
		finally
		{
			base.Enabled = true;
		}
	}

	private int GetResidualColumnIndex()
	{
		return gridPoints.Columns.Count - 1;
	}

	/// <summary>
	/// Checks in order: a layer is chosen, at least three complete pairs exist, and the transform
	/// can be solved, with its errors shown. When the first layer's coordinate system differs from
	/// the viewer's, each pair's Reproject is called with both systems before fitting.
	/// </summary>
	private bool ValidateInput(out List<TGIS_Layer> layers)
	{
		layers = null;
		try
		{
			layers = GetSelectedLayers();
			if (cmbApplyTo.SelectedIndex() < 0 || layers == null || layers.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6446"), MessageBoxIcon.Hand);
				cmbApplyTo.Focus();
				return false;
			}
			CollectPointPairs();
			if (pointPairs.Count < 3)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("9167"), pointPairs.Count), MessageBoxIcon.Hand);
				return false;
			}
			TGIS_CSCoordinateSystem layerCS = layers[0].CS;
			TGIS_CSCoordinateSystem viewerCS = formMain.Viewer.CS;
			if (viewerCS != null && !AppHelpers.SameCoordinateSystem(layerCS, viewerCS))
			{
				for (int i = 0; i < pointPairs.Count; i++)
				{
					pointPairs[i].Reproject(layerCS, viewerCS);
				}
			}
			if (!PrepareTransform(true))
			{
				return false;
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
	}

	/// <summary>
	/// Keeps only rows with both points, so Index can skip numbers. If rows 0 and 2 are complete
	/// but row 1 lacks a target, the pairs carry Index 0 and 2.
	/// </summary>
	private void CollectPointPairs()
	{
		if (pointPairs == null)
		{
			pointPairs = new List<PointPairTracker>();
		}
		else
		{
			pointPairs.Clear();
		}
		for (int i = 0; i < gridPoints.Rows.Count; i++)
		{
			if (TryGetSourcePoint(i, out var sourcePoint) && TryGetTargetPoint(i, out var targetPoint))
			{
				PointPairTracker item = new PointPairTracker
				{
					Index = i,
					FirstPoint = sourcePoint,
					SecondPoint = targetPoint
				};
				pointPairs.Add(item);
			}
		}
	}

	/// <summary>
	/// Fits from all current pairs, using the list position as the point id. A nonzero Error
	/// becomes a message, with a localized generic text for unlisted codes. UpdateResiduals passes
	/// false so failed fits stay silent while points are still being added.
	/// </summary>
	private bool PrepareTransform(bool showErrors)
	{
		transform.Clear();
		for (int i = 0; i < pointPairs.Count; i++)
		{
			transform.AddPoint(pointPairs[i].FirstPoint, pointPairs[i].SecondPoint, i);
		}
		transform.Prepare(TGIS_PolynomialOrder.First);
		if (transform.Error != 0)
		{
			string text = Localizer2.GetLocalizedString("712");
			switch (transform.Error)
			{
			case 100:
				text = "transformation can not be solved.";
				break;
			case 101:
				text = "not enough point for transformation.";
				break;
			case 102:
				text = "transformation has not been prepared.";
				break;
			case 1:
				text = "unknown internal problems.";
				break;
			}
			if (showErrors)
			{
				FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns null when nothing is selected or the item holds neither a layer nor a layer list.
	/// </summary>
	private List<TGIS_Layer> GetSelectedLayers()
	{
		List<TGIS_Layer> result = null;
		if (cmbApplyTo.SelectedIndex() >= 0)
		{
			ListItem item = cmbApplyTo.items.GetItem(cmbApplyTo.SelectedIndex());
			if (item.Value is List<TGIS_Layer>)
			{
				result = (List<TGIS_Layer>)item.Value;
			}
			else if (item.Value is TGIS_Layer)
			{
				result = new List<TGIS_Layer>();
				result.Add((TGIS_Layer)item.Value);
			}
		}
		return result;
	}

	/// <summary>
	/// All vector layers share one VectorEditBatch. Each pixel layer creates a SidecarFileEdit
	/// before its world file is rewritten. Both are then offered to PushUndo, which ignores null or
	/// unchanged operations.
	/// </summary>
	private void ApplyGeoreference(List<TGIS_Layer> layers)
	{
		VectorEditBatch vectorBatch = new VectorEditBatch();
		SidecarFileEdit pixelEdit = null;
		for (int i = 0; i < layers.Count; i++)
		{
			if (layers[i] != null)
			{
				if (layers[i] is TGIS_LayerVector)
				{
					TGIS_LayerVector vectorLayer = (TGIS_LayerVector)layers[i];
					LayerEdit layerEdit = vectorBatch.AddLayer(vectorLayer);
					TransformVectorLayer(vectorLayer, layerEdit);
				}
				else if (layers[i] is TGIS_LayerPixel)
				{
					TGIS_LayerPixel pixelLayer = (TGIS_LayerPixel)layers[i];
					pixelEdit = new SidecarFileEdit(pixelLayer);
					TransformPixelLayer(pixelLayer);
				}
			}
		}
		PushUndo(vectorBatch);
		PushUndo(pixelEdit);
	}

	/// <summary>
	/// The operation name combines a localized format with the current Apply-to text, and the Undo
	/// tooltip shows it.
	/// </summary>
	private void PushUndo(EditOperation operation)
	{
		if (operation != null && operation.HasChanges())
		{
			string format = Localizer2.GetLocalizedString("9168");
			operation.SetName(string.Format(format, cmbApplyTo.Text));
			undoStack.Push(operation);
			btnUndo.ButtonProperties.TooltipInfo.ContentText = operation.GetName();
			btnUndo.Enabled = true;
		}
	}

	/// <summary>
	/// Each shape is made editable and registered with layerEdit before it is transformed, so the
	/// edit can restore it. The extent is then recalculated. An empty layer returns before
	/// recalculating.
	/// </summary>
	private void TransformVectorLayer(TGIS_LayerVector layer, LayerEdit layerEdit)
	{
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		if (list.Count == 0)
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(list[i]);
			shape = shape.MakeEditable();
			layerEdit.AddShape(shape).TransformShape(transform);
		}
		layer.RecalcExtent();
	}

	private void TransformPixelLayer(TGIS_LayerPixel layer)
	{
		WorldFileWriter worldFileWriter = new WorldFileWriter(layer);
		worldFileWriter.ApplyTransform(transform);
	}

	/// <summary>
	/// Moves the dragged end in the grid and in its pair, and resets the hover highlight. Residuals
	/// are not recomputed here.
	/// </summary>
	internal void SetPointFromMap(TGIS_Point point)
	{
		if (draggedPair != null && draggedPair.Index < gridPoints.Rows.Count)
		{
			int index = draggedPair.Index;
			if (draggingSource)
			{
				gridPoints.Rows[index].Cells[1].Value = point.X;
				gridPoints.Rows[index].Cells[2].Value = point.Y;
				draggedPair.FirstPoint = point;
			}
			else
			{
				gridPoints.Rows[index].Cells[3].Value = point.X;
				gridPoints.Rows[index].Cells[4].Value = point.Y;
				draggedPair.SecondPoint = point;
			}
			highlightedPoint = new Point(-888, -888);
			formMain.Viewer.Refresh();
		}
	}

	/// <summary>
	/// Dispatch order: a pending source pick, then a pending target pick, then a hit test on
	/// existing points. If the click hits nothing, the viewer switches to Drag mode.
	/// </summary>
	internal void HandleMapClick(TGIS_Point point)
	{
		draggedPair = null;
		if (base.IsDisposed)
		{
			return;
		}
		if (IsPickingSource())
		{
			AddSourcePoint(point);
			return;
		}
		if (IsPickingTarget())
		{
			SetTargetPoint(point);
			return;
		}
		FindPairAt(point);
		if (draggedPair == null)
		{
			formMain.Viewer.Mode = TGIS_ViewerMode.Drag;
		}
	}

	/// <summary>
	/// Writes into the last row, which AddSourcePoint added just before. It ends picking, restores
	/// the select cursor and refreshes residuals.
	/// </summary>
	private void SetTargetPoint(TGIS_Point point)
	{
		int index = gridPoints.Rows.Count - 1;
		gridPoints.Rows[index].Cells[3].Value = point.X;
		gridPoints.Rows[index].Cells[4].Value = point.Y;
		pickingTarget = false;
		formMain.Viewer.Cursor = formMain.Viewer.CursorForSelect;
		UpdateResiduals();
		pageCommandThree.Checked = false;
	}

	/// <summary>
	/// Adds a row with only source coordinates, numbered by the new row count, and switches to
	/// target picking.
	/// </summary>
	private void AddSourcePoint(TGIS_Point point)
	{
		gridPoints.Rows.Add();
		int index = gridPoints.Rows.Count - 1;
		gridPoints.Rows[index].Cells[0].Value = gridPoints.Rows.Count;
		gridPoints.Rows[index].Cells[1].Value = point.X;
		gridPoints.Rows[index].Cells[2].Value = point.Y;
		pickingTarget = true;
		pickingSource = false;
		pendingSourcePoint = point;
	}

	/// <summary>
	/// Takes the first pair whose source or target lies within 5 screen pixels, checking the source
	/// before the target, and selects that pair's grid row.
	/// </summary>
	private void FindPairAt(TGIS_Point point)
	{
		if (pointPairs == null || pointPairs.Count == 0)
		{
			return;
		}
		Point screenPoint = formMain.Viewer.MapToScreen(point);
		int i = 0;
		while (i < pointPairs.Count)
		{
			if (IsNearMapPoint(screenPoint, pointPairs[i].FirstPoint))
			{
				draggedPair = pointPairs[i];
				draggingSource = true;
			}
			else
			{
				if (!IsNearMapPoint(screenPoint, pointPairs[i].SecondPoint))
				{
					i++;
					continue;
				}
				draggedPair = pointPairs[i];
				draggingSource = false;
			}
			SelectRow(draggedPair.Index);
			break;
		}
	}

	private void SelectRow(int rowIndex)
	{
		for (int i = 0; i < gridPoints.Rows.Count; i++)
		{
			gridPoints.Rows[i].Selected = i == rowIndex;
		}
	}

	private bool IsNearMapPoint(Point screenPoint, TGIS_Point mapPoint)
	{
		Point otherPoint = formMain.Viewer.MapToScreen(mapPoint);
		return IsNearScreenPoint(screenPoint, otherPoint);
	}

	/// <summary>
	/// The distance must be strictly below 5 px: 4.9 is near, 5.0 is not.
	/// </summary>
	private bool IsNearScreenPoint(Point first, Point second)
	{
		if (AppHelpers.GetPointDistance(first, second) < 5.0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears all residuals first, so rows without a pair, or every row when the fit fails, show
	/// blank. The viewer repaints either way.
	/// </summary>
	private void UpdateResiduals()
	{
		int index = GetResidualColumnIndex();
		for (int i = 0; i < gridPoints.Rows.Count; i++)
		{
			gridPoints.Rows[i].Cells[index].Value = null;
		}
		CollectPointPairs();
		if (PrepareTransform(false))
		{
			ComputeResiduals();
		}
		formMain.Viewer.Refresh();
	}

	/// <summary>
	/// Residual = distance from the pair's target to the transformed source, rounded to 6 decimals
	/// and written to the row given by Index.
	/// </summary>
	private void ComputeResiduals()
	{
		int index = GetResidualColumnIndex();
		for (int i = 0; i < pointPairs.Count; i++)
		{
			TGIS_Point transformedPoint = transform.Transform(pointPairs[i].FirstPoint);
			double distance = pointPairs[i].DistanceTo(transformedPoint);
			gridPoints.Rows[pointPairs[i].Index].Cells[index].Value = Math.Round(distance, 6);
		}
	}

	/// <summary>
	/// Rebuilds the label list each pass, so overlap tests only see labels from this paint. It
	/// draws every complete row, then a cross at the mouse while picking a source, or a line from
	/// the pending source to the mouse while picking a target.
	/// </summary>
	internal void DrawOverlay(Graphics graphics)
	{
		if (labelRectangles == null)
		{
			labelRectangles = new List<Rectangle>();
		}
		else
		{
			labelRectangles.Clear();
		}
		for (int i = 0; i < gridPoints.Rows.Count; i++)
		{
			if (TryGetSourcePoint(i, out var sourcePoint) && TryGetTargetPoint(i, out var targetPoint))
			{
				Point point = formMain.Viewer.MapToScreen(sourcePoint);
				Point point2 = formMain.Viewer.MapToScreen(targetPoint);
				DrawPointPair(graphics, point, point2);
			}
		}
		if (Instance.IsPickingSource())
		{
			Point mousePoint = formMain.Viewer.PointToClient(Control.MousePosition);
			DrawCross(graphics, mousePoint, crossPen);
		}
		else if (Instance.IsPickingTarget())
		{
			Point sourceScreenPoint = formMain.Viewer.MapToScreen(pendingSourcePoint);
			Point point2 = formMain.Viewer.PointToClient(Control.MousePosition);
			DrawPointPair(graphics, sourceScreenPoint, point2);
		}
	}

	/// <summary>
	/// The target is drawn first, so its label wins overlap checks. The source cross and label are
	/// drawn only within the viewer plus a 20 px margin. A line end outside that area is clipped to
	/// the viewer edge before the dotted link is drawn.
	/// </summary>
	private void DrawPointPair(Graphics graphics, Point sourcePoint, Point targetPoint)
	{
		DrawCross(graphics, targetPoint, crossPen);
		DrawLabel(graphics, targetPoint, targetText, targetLabelWidth);
		Rectangle clientRectangle = formMain.Viewer.ClientRectangle;
		clientRectangle.Inflate(20, 20);
		if (clientRectangle.Contains(sourcePoint))
		{
			DrawCross(graphics, sourcePoint, crossPen);
			DrawLabel(graphics, sourcePoint, sourceText, sourceLabelWidth);
		}
		else
		{
			sourcePoint = ClipToRectangle(formMain.Viewer.ClientRectangle, sourcePoint, targetPoint);
		}
		if (!clientRectangle.Contains(targetPoint))
		{
			targetPoint = ClipToRectangle(formMain.Viewer.ClientRectangle, targetPoint, sourcePoint);
		}
		graphics.DrawLine(linkPen, sourcePoint, targetPoint);
	}

	private void DrawLabel(Graphics graphics, Point point, string text, int textWidth)
	{
		// Offsets the label 12 px right of the point and 12 px above it plus one font height, then
		// pads it by 3 px. It is skipped when it misses the viewer or overlaps an earlier label.
		point = new Point(point.X + 12, point.Y - 12 - Font.Height);
		Rectangle rectangle = new Rectangle(point, new Size(textWidth, Font.Height));
		rectangle.Inflate(3, 3);
		if (rectangle.IntersectsWith(formMain.Viewer.ClientRectangle) && !OverlapsLabel(rectangle))
		{
			labelRectangles.Add(rectangle);
			graphics.FillRectangle(labelBrush, rectangle);
			graphics.DrawRectangle(crossPen, rectangle);
			graphics.DrawString(text, Font, Brushes.Black, point);
		}
	}

	private bool OverlapsLabel(Rectangle rectangle)
	{
		int i = 0;
		while (i < labelRectangles.Count)
		{
			if (!rectangle.IntersectsWith(labelRectangles[i]))
			{
				i++;
				continue;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Finds where the segment from outsidePoint to otherPoint meets the bounds. Vertical and
	/// horizontal lines choose an edge from outsidePoint's sign. Otherwise the left, right, top and
	/// bottom edges are tried in that order, and the first hit inside the segment's 1 px inflated
	/// box is used. Example with bounds (0,0,100,100), outside (-50,0) and other (50,100): slope 1
	/// and intercept 50 give (0,50).
	/// </summary>
	private Point ClipToRectangle(Rectangle bounds, Point outsidePoint, Point otherPoint)
	{
		if (otherPoint.X == outsidePoint.X)
		{
			if (outsidePoint.Y < 0)
			{
				return new Point(outsidePoint.X, bounds.Y);
			}
			return new Point(outsidePoint.X, bounds.Bottom);
		}
		double slope = (double)(otherPoint.Y - outsidePoint.Y) * 1.0 / (double)(otherPoint.X - outsidePoint.X);
		double intercept = (double)otherPoint.Y - slope * (double)otherPoint.X;
		if (slope == 0.0)
		{
			if (outsidePoint.X < 0)
			{
				return new Point(bounds.X, (int)intercept);
			}
			return new Point(bounds.Right, (int)intercept);
		}
		Rectangle segmentBounds = GetBounds(outsidePoint, otherPoint);
		segmentBounds.Inflate(1, 1);
		double y = slope * (double)bounds.X + intercept;
		Point result;
		if (y >= (double)bounds.Y && y <= (double)bounds.Bottom)
		{
			result = new Point(bounds.X, (int)y);
			if (segmentBounds.Contains(result))
			{
				return result;
			}
		}
		y = slope * (double)bounds.Right + intercept;
		if (y >= (double)bounds.Y && y <= (double)bounds.Bottom)
		{
			result = new Point(bounds.X + bounds.Width, (int)y);
			if (segmentBounds.Contains(result))
			{
				return result;
			}
		}
		double x = ((double)bounds.Y - intercept) / slope;
		if (x >= (double)bounds.X && x <= (double)bounds.Right)
		{
			result = new Point((int)x, bounds.Y);
			if (segmentBounds.Contains(result))
			{
				return result;
			}
		}
		x = ((double)bounds.Bottom - intercept) / slope;
		if (x >= (double)bounds.X && x <= (double)bounds.Right)
		{
			result = new Point((int)x, bounds.Bottom);
			if (segmentBounds.Contains(result))
			{
				return result;
			}
		}
		// No edge hit qualified, so the code falls back to the bounds corner in the same quadrant
		// as outsidePoint relative to the center.
		result = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
		if (outsidePoint.Y < result.Y)
		{
			if (outsidePoint.X < result.X)
			{
				return new Point(bounds.X, bounds.Y);
			}
			return new Point(bounds.X + bounds.Width, bounds.Y);
		}
		if (outsidePoint.X < result.X)
		{
			return new Point(bounds.X, bounds.Y + bounds.Height);
		}
		return new Point(bounds.X + bounds.Width, bounds.Y + bounds.Height);
	}

	/// <summary>
	/// Returns the box spanning both points, whatever their order.
	/// </summary>
	private Rectangle GetBounds(Point first, Point second)
	{
		int left = first.X;
		int right = first.X;
		int top = first.Y;
		int bottom = first.Y;
		if (second.X < left)
		{
			left = second.X;
		}
		if (second.X > right)
		{
			right = second.X;
		}
		if (second.Y < top)
		{
			top = second.Y;
		}
		if (second.Y > bottom)
		{
			bottom = second.Y;
		}
		return new Rectangle(left, top, right - left, bottom - top);
	}

	/// <summary>
	/// Draws straight onto the viewer renderer's canvas instead of a Graphics, so hover changes can
	/// be drawn without a full repaint. The arms are 10 px, as in DrawCross.
	/// </summary>
	private void DrawRendererCross(Point point, Pen pen)
	{
		TGIS_RendererAbstract renderer = formMain.Viewer.Renderer;
		renderer.CanvasPen.Style = TGIS_PenStyle.Solid;
		renderer.CanvasPen.Color = ConversionExtensions.ToTatukColor(pen.Color);
		Point pointA = new Point(point.X, point.Y - 10);
		Point pointB = new Point(point.X, point.Y + 10);
		ViewerExtensions.DrawCanvasLine(renderer, pointA, pointB);
		pointA = new Point(point.X - 10, point.Y);
		pointB = new Point(point.X + 10, point.Y);
		ViewerExtensions.DrawCanvasLine(renderer, pointA, pointB);
	}

	private void DrawCross(Graphics graphics, Point center, Pen pen)
	{
		Point point = new Point(center.X, center.Y - 10);
		Point p = new Point(center.X, center.Y + 10);
		graphics.DrawLine(pen, point, p);
		point = new Point(center.X - 10, center.Y);
		p = new Point(center.X + 10, center.Y);
		graphics.DrawLine(pen, point, p);
	}

	/// <summary>
	/// Finds the first point within 5 px of the mouse. Only when the highlighted spot changes is
	/// the old spot redrawn with crossPen and the new one with highlightPen; the sentinel is never
	/// drawn highlighted.
	/// </summary>
	internal void UpdateHoverHighlight(Point mousePoint)
	{
		Point point = new Point(-888, -888);
		if (pointPairs != null && pointPairs.Count > 0)
		{
			int i = 0;
			while (i < pointPairs.Count)
			{
				if (IsNearMapPoint(mousePoint, pointPairs[i].FirstPoint))
				{
					point = formMain.Viewer.MapToScreen(pointPairs[i].FirstPoint);
					break;
				}
				if (!IsNearMapPoint(mousePoint, pointPairs[i].SecondPoint))
				{
					i++;
					continue;
				}
				point = formMain.Viewer.MapToScreen(pointPairs[i].SecondPoint);
				break;
			}
		}
		if (point.X != highlightedPoint.X || point.Y != highlightedPoint.Y)
		{
			DrawRendererCross(highlightedPoint, crossPen);
			highlightedPoint = point;
			if (point.X > 0)
			{
				DrawRendererCross(highlightedPoint, highlightPen);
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

	/// <summary>
	/// Designer layout. LocalizeTexts, InitializeCommands and LayoutExtentButtons later replace
	/// many of these texts, sizes and positions.
	/// </summary>
	private void InitializeComponent()
	{
		this.lblTitle = new System.Windows.Forms.Label();
		this.lblNote = new System.Windows.Forms.Label();
		this.lblApplyTo = new System.Windows.Forms.Label();
		this.btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		this.btnGeoreference = new Nevron.UI.WinForm.Controls.NButton();
		this.pageCommandThree = new Nevron.UI.WinForm.Controls.NCommand();
		this.barCommand = new StyledToolbar();
		this.btnSetFrom = new Nevron.UI.WinForm.Controls.NButton();
		this.btnFrom = new Nevron.UI.WinForm.Controls.NButton();
		this.btnSetTo = new Nevron.UI.WinForm.Controls.NButton();
		this.btnTo = new Nevron.UI.WinForm.Controls.NButton();
		this.cmbApplyTo = new ItemGridControl();
		this.btnUndo = new Nevron.UI.WinForm.Controls.NButton();
		this.SuspendLayout();
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
		this.lblTitle.Location = new System.Drawing.Point(25, 19);
		this.lblTitle.Name = "lblTitle";
		this.lblTitle.Size = new System.Drawing.Size(84, 13);
		this.lblTitle.TabIndex = 61;
		this.lblTitle.Text = "Georeference";
		this.lblNote.Location = new System.Drawing.Point(25, 39);
		this.lblNote.Name = "lblNote";
		this.lblNote.Size = new System.Drawing.Size(592, 32);
		this.lblNote.TabIndex = 60;
		this.lblApplyTo.AutoSize = true;
		this.lblApplyTo.Location = new System.Drawing.Point(25, 86);
		this.lblApplyTo.Name = "lblApplyTo";
		this.lblApplyTo.Size = new System.Drawing.Size(48, 13);
		this.lblApplyTo.TabIndex = 62;
		this.lblApplyTo.Text = "Apply to:";
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(555, 326);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.btnCancel.Text = "&Cancel";
		this.btnGeoreference.Location = new System.Drawing.Point(474, 326);
		this.btnGeoreference.Name = "btnGeoreference";
		this.btnGeoreference.Size = new System.Drawing.Size(75, 23);
		this.btnGeoreference.TabIndex = 8;
		this.btnGeoreference.Text = "Georeference";
		this.pageCommandThree.Properties.ImageInfo.Image = global::PCSWMM.Properties.Resources._16_openProject;
		this.barCommand.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[] { this.pageCommandThree });
		this.barCommand.HasGripper = false;
		this.barCommand.Location = new System.Drawing.Point(28, 117);
		this.barCommand.Name = "barCommand";
		this.barCommand.Size = new System.Drawing.Size(26, 26);
		this.barCommand.Tag = "";
		this.btnSetFrom.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnSetFrom.Location = new System.Drawing.Point(141, 120);
		this.btnSetFrom.Name = "btnSetFrom";
		this.btnSetFrom.Size = new System.Drawing.Size(75, 23);
		this.btnSetFrom.TabIndex = 3;
		this.btnSetFrom.Text = "Set";
		this.btnFrom.Location = new System.Drawing.Point(60, 120);
		this.btnFrom.Name = "btnFrom";
		this.btnFrom.Size = new System.Drawing.Size(75, 23);
		this.btnFrom.TabIndex = 2;
		this.btnFrom.Text = "From";
		this.btnSetTo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnSetTo.Location = new System.Drawing.Point(336, 120);
		this.btnSetTo.Name = "btnSetTo";
		this.btnSetTo.Size = new System.Drawing.Size(75, 23);
		this.btnSetTo.TabIndex = 6;
		this.btnSetTo.Text = "Set";
		this.btnTo.Location = new System.Drawing.Point(255, 120);
		this.btnTo.Name = "btnTo";
		this.btnTo.Size = new System.Drawing.Size(75, 23);
		this.btnTo.TabIndex = 5;
		this.btnTo.Text = "To";
		this.cmbApplyTo.IsHighlighted(false);
		this.cmbApplyTo.HighlightColor(System.Drawing.Color.White);
		this.cmbApplyTo.Caption(null);
		this.cmbApplyTo.PopupWidth(308);
		this.cmbApplyTo.IsActive(true);
		this.cmbApplyTo.Location = new System.Drawing.Point(168, 83);
		this.cmbApplyTo.Name = "cmbApplyTo";
		this.cmbApplyTo.Size = new System.Drawing.Size(308, 21);
		this.cmbApplyTo.TabIndex = 1;
		this.btnUndo.Location = new System.Drawing.Point(28, 326);
		this.btnUndo.Name = "btnUndo";
		this.btnUndo.Size = new System.Drawing.Size(75, 23);
		this.btnUndo.TabIndex = 7;
		this.btnUndo.Text = "Undo";
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(642, 361);
		base.Controls.Add(this.btnUndo);
		base.Controls.Add(this.btnSetTo);
		base.Controls.Add(this.btnTo);
		base.Controls.Add(this.btnSetFrom);
		base.Controls.Add(this.btnFrom);
		base.Controls.Add(this.barCommand);
		base.Controls.Add(this.lblTitle);
		base.Controls.Add(this.lblNote);
		base.Controls.Add(this.lblApplyTo);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnGeoreference);
		base.Controls.Add(this.cmbApplyTo);
		base.Name = "FormGeoreference";
		this.Text = "Georeference";
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
