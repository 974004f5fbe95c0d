using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public class FormVoronoi : HelpAwareForm
{
	private const int FORM_STANDARD = 0;

	private const int FORM_MAXIMIZED = 1;

	private static int lastLayerIndex;

	private static bool setOutletsDefault = true;

	private static bool renameDefault = true;

	private static string namePrefix = "S";

	private static string nameSuffix;

	private static int stripModeIndex = 1;

	private FormMain formMain;

	private System.Text.StringBuilder log;

	private TGIS_LayerVector sourceLayer;

	private List<string> pointLayerNames;

	private Dictionary<long, int> skippedShapes;

	private bool isSubcatchmentLayer;

	private bool isRunoffLayer;

	private Dictionary<string, string> usedNames;

	private Dictionary<string, TGIS_FieldType> fieldTypes;

	private List<long> processedShapes;

	private bool hasTimeArray;

	private bool isPlaying;

	private System.ComponentModel.IContainer components;

	private Panel pnlMain;

	private ItemGridControl cmbLayer;

	private Label lblTitle;

	private Label timeLabel;

	private DataGridView gridSub;

	private ItemGridControl cmbStripSub;

	private Nevron.UI.WinForm.Controls.NCheckBox chkSelectedOnly;

	private Label lblSrcLyr;

	private Nevron.UI.WinForm.Controls.NButton btnAnalyze;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private TatukGIS.NDK.WinForms.TGIS_ViewerWnd GIS;

	private Panel pnlSub;

	private Nevron.UI.WinForm.Controls.NCheckBox chkRenameSub;

	private Nevron.UI.WinForm.Controls.NCheckBox chkSetOutlet;

	private Label lblLyr;

	private Label label2;

	private Panel pnlNonSub;

	private ItemGridControl cmbTextAttr;

	private Label label3;

	private ItemGridControl cmbNumAttr;

	private Label label1;

	public FormVoronoi(FormMain mainForm)
	{
		HelpTopic = 93;
		InitializeComponent();
		label3.Text = Localizer2.GetLocalizedString("1330");
		label1.Text = Localizer2.GetLocalizedString("1329");
		label2.Text = Localizer2.GetLocalizedString("7233");
		chkRenameSub.Text = Localizer2.GetLocalizedString("7234");
		chkSetOutlet.Text = Localizer2.GetLocalizedString("7235");
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("1713");
		lblSrcLyr.Text = Localizer2.GetLocalizedString("6626");
		btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		formMain = mainForm;
		base.Owner = mainForm;
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle.Font = new Font(base.Font.Name, base.Font.Size, FontStyle.Bold);
		}
		FormMain.smethod_37(this);
		base.ClientSize = new Size(btnCancel.Bounds.Right + 12, btnCancel.Bounds.Bottom + 12);
		base.Load += FormVoronoi_Load;
		btnAnalyze.Click += btnAnalyze_Click;
		base.Resize += FormVoronoi_Resize;
		base.FormClosing += FormVoronoi_FormClosing;
		base.Shown += FormVoronoi_Shown;
		cmbStripSub.items.method_7(new string[4]
		{
			Localizer2.GetLocalizedString("6811"),
			Localizer2.GetLocalizedString("6812"),
			Localizer2.GetLocalizedString("6813"),
			Localizer2.GetLocalizedString("6814")
		});
		cmbStripSub.SelectedIndex(stripModeIndex);
		FormRenumber.SetGridRowHeight(gridSub, cmbLayer.Height);
		InitializeNameGrid();
		gridSub.CellEndEdit += gridSub_CellEndEdit;
	}

	private void InitializeNameGrid()
	{
		gridSub.Rows.Add();
		gridSub.Rows[0].Cells[0].Value = AppConstants.DisplayLabels()[0];
		gridSub.Rows[0].Cells[1].Value = namePrefix;
		gridSub.Rows[0].Cells[2].Value = nameSuffix;
		gridSub.Rows[0].Height = gridSub.Height - gridSub.ColumnHeadersHeight;
	}

	private void gridSub_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	{
		UpdateNamePreview();
	}

	private void UpdateNamePreview()
	{
		if (gridSub.Rows.Count == 1)
		{
			string text = "0001";
			if (gridSub.Rows[0].Cells[1].Value != null)
			{
				text = gridSub.Rows[0].Cells[1].Value.ToString().Trim() + text;
			}
			if (gridSub.Rows[0].Cells[2].Value != null)
			{
				text += gridSub.Rows[0].Cells[2].Value.ToString().Trim();
			}
			gridSub.Rows[0].Cells[3].Value = text;
			DataGridViewCellStyle style = gridSub.Rows[0].Cells[3].Style;
			// A space after the first character turns the preview red, since the name would
			// contain a space.
			if (text.IndexOf(' ') > 0)
			{
				style.ForeColor = Color.Red;
			}
			else
			{
				style.ForeColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText;
			}
		}
	}

	private void FormVoronoi_FormClosing(object sender, FormClosingEventArgs e)
	{
		lastLayerIndex = cmbLayer.SelectedIndex();
		if (chkSetOutlet.Enabled)
		{
			setOutletsDefault = chkSetOutlet.Checked;
			if (chkRenameSub.Enabled)
			{
				renameDefault = chkRenameSub.Checked;
				stripModeIndex = cmbStripSub.SelectedIndex();
				ReadNameAffixes();
			}
		}
		GIS.Close();
	}

	private void ReadNameAffixes()
	{
		if (gridSub.Rows[0].Cells[1].Value == null)
		{
			namePrefix = string.Empty;
		}
		else
		{
			namePrefix = gridSub.Rows[0].Cells[1].Value.ToString().Trim();
		}
		if (gridSub.Rows[0].Cells[2].Value == null)
		{
			nameSuffix = string.Empty;
		}
		else
		{
			nameSuffix = gridSub.Rows[0].Cells[2].Value.ToString().Trim();
		}
	}

	private void FormVoronoi_Resize(object sender, EventArgs e)
	{
		// This text marks the preview phase, where the map fills the form and the buttons are kept
		// at the bottom right.
		if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
		{
			GIS.Width = base.ClientSize.Width - AppHelpers.ScaleHorizontal(12);
			GIS.Height = base.ClientSize.Height - AppHelpers.ScaleVertical(18) - btnAnalyze.Height;
			int y = GIS.Height + GIS.Location.Y + AppHelpers.ScaleVertical(6);
			int num = base.ClientSize.Width - AppHelpers.ScaleHorizontal(6) - btnCancel.Width;
			btnCancel.Location = new Point(num, y);
			num = num - AppHelpers.ScaleHorizontal(6) - btnAnalyze.Width;
			btnAnalyze.Location = new Point(num, y);
		}
	}

	private void FormVoronoi_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		base.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		AppHelpers.ResizeCheckAndRadioButtons(pnlSub);
		AppHelpers.ResizeCheckAndRadioButtons(pnlMain);
		base.Text = Localizer2.GetLocalizedString("7236");
		lblTitle.Text = Localizer2.GetLocalizedString("7237");
		timeLabel.Text = Localizer2.GetLocalizedString("7238");
		cmbNumAttr.items.method_5(Localizer2.GetLocalizedString("1335"));
		cmbNumAttr.items.method_5(Localizer2.GetLocalizedString("7239"));
		cmbNumAttr.items.method_5(Localizer2.GetLocalizedString("1337"));
		cmbNumAttr.SelectedIndex(1);
		cmbTextAttr.items.method_5(Localizer2.GetLocalizedString("1335"));
		cmbTextAttr.items.method_5(Localizer2.GetLocalizedString("1337"));
		cmbTextAttr.SelectedIndex(0);
		pnlNonSub.Location = pnlSub.Location;
		sourceLayer = (TGIS_LayerVector)formMain.GetCurrentLayer();
		isSubcatchmentLayer = formMain.IsSwmmEngine() && formMain.GetLayerNameIndex(sourceLayer.Name) == 0;
		isRunoffLayer = formMain.method_11().method_3(sourceLayer);
		lblLyr.Text = sourceLayer.Name;
		if (!isSubcatchmentLayer && !isRunoffLayer)
		{
			pnlSub.Visible = false;
		}
		else
		{
			pnlNonSub.Visible = false;
		}
		int num = label2.Bounds.Right + 6;
		if (num > lblLyr.Location.X)
		{
			lblLyr.Location = new Point(num, lblLyr.Location.Y);
			cmbLayer.Location = new Point(num, cmbLayer.Location.Y);
		}
		num = timeLabel.Bounds.Right + 12;
		if (num > base.ClientSize.Width)
		{
			pnlMain.Width = num;
			base.ClientSize = new Size(num, base.ClientSize.Height);
			num = num - 12 - btnCancel.Width;
			btnCancel.Location = new Point(num, btnCancel.Location.Y);
			num = num - 6 - btnAnalyze.Width;
			btnAnalyze.Location = new Point(num, btnAnalyze.Location.Y);
		}
		cmbStripSub.Location = new Point(cmbLayer.Location.X - pnlSub.Location.X, cmbStripSub.Location.Y);
	}

	private void FormVoronoi_Shown(object sender, EventArgs e)
	{
		try
		{
			Refresh();
			List<long> list = AppHelpers.GetSelectedShapeIds(sourceLayer);
			chkSelectedOnly.Enabled = false;
			if (list.Count > 0)
			{
				chkSelectedOnly.Checked = true;
				chkSelectedOnly.Enabled = true;
			}
			cmbLayer.items.method_5(Localizer2.GetLocalizedString("7240"));
			string text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("7241"), false);
			cmbLayer.items.method_5(text);
			LoadPointLayers();
			if (pointLayerNames.Count == 0)
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7242"), MessageBoxIcon.Hand);
				Close();
				return;
			}
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				cmbLayer.SelectedIndex(0);
			}
			else
			{
				cmbLayer.SelectedIndex(1);
			}
			// A remembered layer choice is reused only if it points to a specific layer that still
			// exists; indices 0 and 1 are the two fixed entries.
			if (lastLayerIndex > 1 && lastLayerIndex < cmbLayer.items.method_2())
			{
				cmbLayer.SelectedIndex(lastLayerIndex);
			}
			cmbLayer.SelectedIndexChanged(cmbLayer_SelectedIndexChanged);
			pnlSub.Enabled = isSubcatchmentLayer || isRunoffLayer;
			if (isSubcatchmentLayer || isRunoffLayer)
			{
				chkSetOutlet.Checked = setOutletsDefault;
				chkRenameSub.Checked = renameDefault;
				gridSub.Rows[0].Cells[1].Value = namePrefix;
				gridSub.Rows[0].Cells[2].Value = nameSuffix;
			}
			UpdateNamePreview();
			CreatePolygonLayer();
			CreatePointLayer();
			CreateResultsLayer();
			GIS.CS = sourceLayer.CS;
			ActiveControl = btnAnalyze;
			// Called once by hand to set the panel state for the first selection, because the
			// handler was attached after the index was set.
			cmbLayer_SelectedIndexChanged(null, null);
			chkRenameSub.CheckedChanged += chkRenameSub_CheckedChanged;
			chkSetOutlet.CheckedChanged += chkSetOutlet_CheckedChanged;
			chkSetOutlet.EnabledChanged += chkSetOutlet_EnabledChanged;
			chkRenameSub.EnabledChanged += chkRenameSub_EnabledChanged;
			if (chkSetOutlet.Enabled)
			{
				chkSetOutlet_CheckedChanged(null, null);
			}
			if (chkRenameSub.Enabled)
			{
				chkRenameSub_CheckedChanged(null, null);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			Close();
		}
	}

	private void LoadPointLayers()
	{
		pointLayerNames = new List<string>();
		List<string> list = new List<string>();
		for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_LayerVector tGIS_LayerVector = formMain.tgis_ViewerWnd_0.Items[i] as TGIS_LayerVector;
			if (tGIS_LayerVector != null && !string.IsNullOrEmpty(tGIS_LayerVector.Path) && (VectorLayerExtensions.HasShapeTypeFlags(tGIS_LayerVector.DefaultShapeType, TGIS_ShapeType.Point) || tGIS_LayerVector.DefaultShapeType == TGIS_ShapeType.MultiPoint))
			{
				if (formMain.IsKnownLayerName(tGIS_LayerVector.Name))
				{
					cmbLayer.LoadLayer(tGIS_LayerVector);
					pointLayerNames.Add(tGIS_LayerVector.Name);
				}
				else
				{
					list.Add(tGIS_LayerVector.Name);
				}
			}
		}
		if (list.Count > 0)
		{
			cmbLayer.items.method_7(list.ToArray());
			pointLayerNames.AddRange(list);
		}
	}

	private void CreatePolygonLayer()
	{
		TGIS_LayerVector tGIS_LayerVector = new TGIS_LayerVector();
		tGIS_LayerVector.Name = "Polygon";
		tGIS_LayerVector.DefaultShapeType = TGIS_ShapeType.Polygon;
		tGIS_LayerVector.CS = sourceLayer.CS;
		formMain.AddLayerMarshalled(GIS, tGIS_LayerVector, false);
	}

	private void CreatePointLayer()
	{
		TGIS_LayerVector tGIS_LayerVector = new TGIS_LayerVector();
		tGIS_LayerVector.Name = "Point";
		tGIS_LayerVector.DefaultShapeType = TGIS_ShapeType.Point;
		string text = System.IO.Path.GetTempPath();
		if (!text.EndsWith("\\"))
		{
			text += "\\";
		}
		text += "Voronoi.shp";
		tGIS_LayerVector = (TGIS_LayerVector)(object)TGIS_Utils.GisCreateLayer(tGIS_LayerVector.Name, text);
		tGIS_LayerVector.Path = text;
		TGIS_LayerVector tGIS_LayerVector2 = (TGIS_LayerVector)(object)formMain.tgis_ViewerWnd_0.Get(pointLayerNames[0]);
		tGIS_LayerVector.ImportLayer(tGIS_LayerVector2, tGIS_LayerVector2.Extent, TGIS_ShapeType.Point, "", false);
		formMain.AddLayerMarshalled(GIS, tGIS_LayerVector, false);
		tGIS_LayerVector = (TGIS_LayerVector)(object)GIS.Get(tGIS_LayerVector.Name);
		tGIS_LayerVector.DefaultShapeType = TGIS_ShapeType.Point;
		tGIS_LayerVector.CS = sourceLayer.CS;
		if (tGIS_LayerVector.FindFieldInternal("Name") < 0)
		{
			tGIS_LayerVector.AddField("Name", TGIS_FieldType.String, 255, 0);
		}
	}

	private void CreateResultsLayer()
	{
		TGIS_LayerVector tGIS_LayerVector = new TGIS_LayerVector();
		tGIS_LayerVector.Name = "Results";
		tGIS_LayerVector.DefaultShapeType = TGIS_ShapeType.Polygon;
		tGIS_LayerVector.ImportStructure(sourceLayer);
		tGIS_LayerVector.CS = sourceLayer.CS;
		formMain.AddLayerMarshalled(GIS, tGIS_LayerVector, false);
	}

	private void chkRenameSub_EnabledChanged(object sender, EventArgs e)
	{
		if (!chkRenameSub.Enabled)
		{
			chkRenameSub.Checked = false;
		}
	}

	private void chkSetOutlet_EnabledChanged(object sender, EventArgs e)
	{
		if (!chkSetOutlet.Enabled)
		{
			chkSetOutlet.Checked = false;
		}
	}

	private void chkSetOutlet_CheckedChanged(object sender, EventArgs e)
	{
		chkRenameSub.Enabled = chkSetOutlet.Checked;
	}

	private void chkRenameSub_CheckedChanged(object sender, EventArgs e)
	{
		gridSub.Enabled = chkRenameSub.Checked;
		cmbStripSub.Enabled = chkRenameSub.Checked;
	}

	private void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
	{
		bool flag;
		if (cmbLayer.SelectedIndex() == 0)
		{
			flag = false;
		}
		else if (cmbLayer.SelectedIndex() == 1)
		{
			flag = formMain.IsSwmmEngine();
		}
		else
		{
			flag = formMain.IsSwmmEngine() && formMain.IsKnownLayerName(cmbLayer.Text);
		}
		pnlSub.Enabled = flag;
		if (chkRenameSub.Enabled)
		{
			chkRenameSub_CheckedChanged(null, null);
		}
	}

	private void btnAnalyze_Click(object sender, EventArgs e)
	{
		// In the preview phase the button applies the results, but only when neither check on the
		// main form blocks editing; otherwise the main form handles the block.
		if (btnAnalyze.Text == AppConstants.ErrorDialogTitle)
		{
			if (!formMain.method_6().method_0() && !formMain.method_6().method_1())
			{
				Enabled = false;
				ApplyResults();
				Enabled = true;
				Close();
			}
			else
			{
				formMain.method_6().method_40();
			}
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			hasTimeArray = false;
			isPlaying = false;
			if (!PrepareAnalysis())
			{
				return;
			}
			RunAnalysis();
			pnlMain.Visible = false;
			FormBorderStyle = FormBorderStyle.Sizable;
			MaximizeBox = true;
			GIS.Location = AppHelpers.ScalePoint(6, 6);
			btnAnalyze.Text = AppConstants.ErrorDialogTitle;
			Size = AppHelpers.ScaleDimensions(800, 600);
			int x = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
			int y = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
			Location = new Point(x, y);
			Text = Localizer2.GetLocalizedString("7243");
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	private bool PrepareAnalysis()
	{
		int i;
		if (cmbLayer.SelectedIndex() == 1)
		{
			i = 0;
			for (; i < pointLayerNames.Count; i++)
			{
				if (!formMain.IsKnownLayerName(pointLayerNames[i]))
				{
					pointLayerNames.RemoveAt(i);
					i--;
				}
			}
		}
		else if (cmbLayer.SelectedIndex() != 0)
		{
			pointLayerNames.Clear();
			pointLayerNames.Add(cmbLayer.Text);
		}
		if (!isSubcatchmentLayer && !isRunoffLayer)
		{
			fieldTypes = new Dictionary<string, TGIS_FieldType>(StringComparer.InvariantCultureIgnoreCase);
			for (i = 0; i < sourceLayer.Fields.Count; i++)
			{
				TGIS_FieldInfo tGIS_FieldInfo = sourceLayer.FieldInfo(i);
				if (!tGIS_FieldInfo.Deleted && !fieldTypes.ContainsKey(tGIS_FieldInfo.Name))
				{
					fieldTypes.Add(tGIS_FieldInfo.Name, tGIS_FieldInfo.FieldType);
				}
			}
		}
		else
		{
			for (i = 0; i < pointLayerNames.Count && formMain.IsKnownLayerName(pointLayerNames[i]); i++)
			{
			}
			// Outlets are assigned only when every chosen point layer is a known model layer; a
			// plain point layer anywhere in the list stops the loop early and leaves i below
			// Count, which turns outlet assignment off.
			hasTimeArray = chkSetOutlet.Checked && i >= pointLayerNames.Count;
			if (hasTimeArray)
			{
				// Naming after outlets depends on outlet assignment, because the name is built
				// from the node name found at each area.
				isPlaying = chkRenameSub.Checked && i >= pointLayerNames.Count;
			}
		}
		// An empty prefix is refused when names come from outlets; without a prefix a subcatchment
		// would share the bare node name.
		if (isPlaying)
		{
			ReadNameAffixes();
			if (string.IsNullOrEmpty(namePrefix))
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6842"), MessageBoxIcon.Hand);
				return false;
			}
		}
		// Comparison ignores case, so "S1" and "s1" count as the same name. The dictionary is
		// seeded with every existing name so generated names never collide with names already in
		// the project.
		usedNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		if (isSubcatchmentLayer)
		{
			foreach (string key in formMain.GetProject().Lists[3].Keys)
			{
				usedNames.Add(key, key);
			}
		}
		else if (isRunoffLayer)
		{
			foreach (string key2 in formMain.method_11().GetShapeIds().Keys)
			{
				usedNames.Add(key2, key2);
			}
		}
		return true;
	}

	private void RunAnalysis()
	{
		skippedShapes = new Dictionary<long, int>();
		log = new System.Text.StringBuilder();
		processedShapes = new List<long>();
		List<long> list;
		if (chkSelectedOnly.Enabled && chkSelectedOnly.Checked)
		{
			list = AppHelpers.GetSelectedShapeIds(sourceLayer);
		}
		else
		{
			list = AppHelpers.GetAllShapeIds(sourceLayer);
		}
		if (isSubcatchmentLayer)
		{
			// Restarts the subcatchment ID counter at 1; GetUniqueName skips any ID already taken,
			// so numbering fills the lowest free slots.
			formMain.GetProject().IDPrefix[3].NextID = 1;
		}
		formMain.SetProgressBar(Localizer2.GetLocalizedString("7244"), list.Count);
		// Steps the progress bar about 100 times in all. For 250 shapes num is 2, so the bar moves
		// every third shape; below 100 shapes num is 0 and it moves on every shape.
		int num = list.Count / 100;
		int num2 = 0;
		for (int i = 0; i < list.Count; i++)
		{
			num2++;
			if (num2 > num)
			{
				formMain.Step(i);
				num2 = 0;
			}
			ProcessShape(list[i]);
		}
		ClearWorkLayers();
		ColorResults();
		GIS.FullExtent();
		ViewerExtensions.InvalidateMapSafe(GIS);
		formMain.CloseBar();
		string text = log.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			formMain.WriteLogMessage(text, Text);
		}
	}

	private void ColorResults()
	{
		List<long> list = AppHelpers.GetAllShapeIds(GetResultsLayer());
		// Random colors are given only for fewer than 100 pieces, since larger results would make
		// the preview slow and cluttered.
		if (list.Count < 100)
		{
			TGIS_LayerVector tGIS_LayerVector = GetResultsLayer();
			tGIS_LayerVector.IgnoreShapeParams = false;
			for (int i = 0; i < list.Count; i++)
			{
				((TGIS_ParamsFeature)tGIS_LayerVector.GetShape(list[i]).Params.Area).Color = ConversionExtensions.ToTatukColor(AppHelpers.RandomColorFromSeed(i));
			}
		}
	}

	private void ProcessShape(long shapeUid)
	{
		// The Polygon and Point work layers hold data for one source shape at a time and must be
		// emptied before the next shape is collected.
		ClearWorkLayers();
		string text = null;
		TGIS_Shape shape = sourceLayer.GetShape(shapeUid).MakeEditable();
		TGIS_ShapePolygon tGIS_ShapePolygon = CollectPoints(shape);
		if (!BuildVoronoi(tGIS_ShapePolygon, shapeUid))
		{
			return;
		}
		TGIS_LayerVector layer = GetVoronoiLayer();
		SetAreaAttributes(layer, shape);
		if (isSubcatchmentLayer || isRunoffLayer)
		{
			text = ((shape != null) ? ShapeExtensions.GetName(shape) : null);
			// The original polygon's name is released so one of its pieces can reuse it; the
			// original is removed when results are applied.
			if (usedNames.ContainsKey(text))
			{
				usedNames.Remove(text);
			}
		}
		if (hasTimeArray)
		{
			AssignOutlets(layer);
		}
		else if (isSubcatchmentLayer || isRunoffLayer)
		{
			AssignNewNames(layer);
		}
		// Read after naming, because AssignOutlets and ClipToPolygon can change which shapes the
		// Voronoi layer holds.
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		if (list.Count == 0)
		{
			skippedShapes.Add(shapeUid, 8);
		}
		else
		{
			processedShapes.Add(shapeUid);
		}
		CopyToResults(layer, list);
		GIS.Delete(layer.Name);
	}

	private bool BuildVoronoi(TGIS_ShapePolygon polygon, long shapeUid)
	{
		string name = "Voronoi";
		TGIS_LayerVector layer = GetPointLayer();
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		// A split needs at least two points; with fewer the polygon is logged, marked skipped and
		// left as it is.
		if (list.Count < 2)
		{
			log.AppendLine(string.Format(Localizer2.GetLocalizedString("7245"), shapeUid, list.Count));
			skippedShapes.Add(shapeUid, 8);
			return false;
		}
		if (GIS.Get(name) != null)
		{
			GIS.Delete(name);
		}
		GIS.FullExtent();
		ViewerExtensions.InvalidateMapSafe(GIS);
		TGIS_LayerVector tGIS_LayerVector = new TGIS_LayerVoronoi();
		tGIS_LayerVector.Name = name;
		// Only points inside the polygon's extent are imported, so cells are built from that
		// polygon's points alone.
		tGIS_LayerVector.ImportLayer(layer, polygon.Extent, TGIS_ShapeType.Unknown, "", false);
		formMain.AddLayerMarshalled(GIS, tGIS_LayerVector, false);
		ViewerExtensions.InvalidateMapSafe(GIS);
		tGIS_LayerVector = (TGIS_LayerVector)(object)GIS.Get(name);
		// The structure is imported after the layer is added to the viewer so the cells carry the
		// source fields that CopyFields and SetField fill in later.
		tGIS_LayerVector.ImportStructure(sourceLayer);
		ClipToPolygon(tGIS_LayerVector, polygon);
		return true;
	}

	private TGIS_LayerVector GetVoronoiLayer()
	{
		string name = "Voronoi";
		return (TGIS_LayerVector)(object)GIS.Get(name);
	}

	private TGIS_LayerVector GetPointLayer()
	{
		return (TGIS_LayerVector)(object)GIS.Get("Point");
	}

	private TGIS_LayerVector GetResultsLayer()
	{
		return (TGIS_LayerVector)(object)GIS.Get("Results");
	}

	private void AssignNewNames(TGIS_LayerVector layer)
	{
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tGIS_Shape = layer.GetShape(list[i]).MakeEditable();
			string text = GetUniqueName(null, false);
			tGIS_Shape.SetField("Name", text);
			usedNames.Add(text, text);
		}
	}

	private void CopyToResults(TGIS_LayerVector layer, List<long> shapeIds)
	{
		TGIS_LayerVector tGIS_LayerVector = GetResultsLayer();
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape tGIS_Shape = layer.GetShape(shapeIds[i]).MakeEditable();
			tGIS_LayerVector.AddShape(tGIS_Shape).MakeEditable().CopyFields(tGIS_Shape);
		}
	}

	private void ClipToPolygon(TGIS_LayerVector layer, TGIS_ShapePolygon polygon)
	{
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tGIS_Shape = layer.GetShape(list[i]);
			tGIS_Shape = tGIS_Shape.MakeEditable();
			double num = tGIS_Shape.Area();
			TGIS_Shape tGIS_Shape2 = polygon.Intersection(tGIS_Shape, true);
			double num2 = tGIS_Shape2.Area();
			if (num > num2)
			{
				layer.Delete(list[i]);
				layer.AddShape(tGIS_Shape2);
			}
		}
	}

	private TGIS_ShapePolygon CollectPoints(TGIS_Shape shape)
	{
		TGIS_LayerVector tGIS_LayerVector = GetPointLayer();
		// The source polygon is copied into the Polygon work layer so the search below uses an
		// editable copy with the viewer's settings.
		TGIS_Shape tGIS_Shape = ((TGIS_LayerVector)(object)GIS.Get("Polygon")).AddShape(shape);
		TGIS_ShapePolygon tGIS_ShapePolygon = (TGIS_ShapePolygon)(object)tGIS_Shape.MakeEditable();
		bool flag = VectorLayerExtensions.IsReprojectionNeeded(sourceLayer);
		for (int i = 0; i < pointLayerNames.Count; i++)
		{
			TGIS_LayerVector tGIS_LayerVector2 = (TGIS_LayerVector)(object)formMain.tgis_ViewerWnd_0.Get(pointLayerNames[i]);
			if (tGIS_LayerVector2 == null)
			{
				continue;
			}
			TGIS_Extent extent;
			// When the source layer needs reprojection, its projected extent is used to search the
			// point layers, which are in the main viewer's coordinate system.
			if (flag)
			{
				extent = shape.ProjectedExtent;
			}
			else
			{
				extent = shape.Extent;
			}
			// The "T********" matrix keeps point shapes whose interiors intersect the polygon. The
			// centroid is tested again below because the search may match on the extent alone.
			for (TGIS_Shape tGIS_Shape2 = tGIS_LayerVector2.FindFirst(extent, "", tGIS_ShapePolygon, "T********", true); tGIS_Shape2 != null; tGIS_Shape2 = tGIS_LayerVector2.FindNext())
			{
				tGIS_Shape2 = tGIS_Shape2.MakeEditable();
				TGIS_Point ptg = tGIS_Shape2.Centroid();
				if (flag)
				{
					// Converts the point back into the source layer's coordinate system so it
					// lines up with the polygon and the preview map.
					ptg = sourceLayer.CS.FromCS(formMain.tgis_ViewerWnd_0.CS, ptg);
				}
				if (TGIS_Utils.GisIsPointInsidePolygon(ptg, tGIS_ShapePolygon))
				{
					tGIS_Shape = tGIS_LayerVector.CreateShape(TGIS_ShapeType.Point);
					tGIS_Shape.Lock(TGIS_Lock.Projection);
					tGIS_Shape.AddPart();
					tGIS_Shape.AddPoint(ptg);
					tGIS_Shape.Unlock();
					tGIS_Shape = tGIS_Shape.MakeEditable();
					if (hasTimeArray)
					{
						// The node name is carried over only when outlets are assigned, since
						// AssignOutlets reads it back from the point.
						tGIS_Shape.SetField("Name", tGIS_Shape2.GetField("Name"));
					}
				}
			}
		}
		// Saves the temporary shapefile so the Voronoi layer built from it sees the points just
		// added.
		ProjectFile.SaveLayerSafely(tGIS_LayerVector);
		return tGIS_ShapePolygon;
	}

	private void AssignOutlets(TGIS_LayerVector layer)
	{
		TGIS_LayerVector pointLayer = GetPointLayer();
		List<long> list = AppHelpers.GetAllShapeIds(pointLayer);
		// Starts as every cell in the layer; each cell that gets an outlet is removed, and what
		// remains is named by NameUnassigned.
		Dictionary<long, int> dictionary = BuildUidIndex(layer);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tGIS_Shape = pointLayer.GetShape(list[i]);
			tGIS_Shape = tGIS_Shape.MakeEditable();
			string text = ((tGIS_Shape != null) ? ShapeExtensions.GetName(tGIS_Shape) : null);
			TGIS_Point centroid = tGIS_Shape.Centroid();
			// Finds the cell containing the node with a tolerance of one screen pixel in map
			// units, so accuracy changes with the preview's zoom.
			tGIS_Shape = layer.Locate(centroid, 1.0 / GIS.Zoom);
			if (tGIS_Shape == null)
			{
				log.AppendLine($"No subcatchment found for node {text}.");
				continue;
			}
			tGIS_Shape = tGIS_Shape.MakeEditable();
			tGIS_Shape.SetField("Outlet", text);
			// A cell hit by two nodes keeps the last outlet and name written. Both names stay
			// reserved in usedNames.
			if (dictionary.ContainsKey(tGIS_Shape.Uid))
			{
				dictionary.Remove(tGIS_Shape.Uid);
			}
			text = GetUniqueName(text, isPlaying);
			tGIS_Shape.SetField("Name", text);
			usedNames.Add(text, text);
		}
		NameUnassigned(dictionary, layer);
	}

	private void NameUnassigned(Dictionary<long, int> unassigned, TGIS_LayerVector layer)
	{
		if (unassigned.Count > 0)
		{
			log.AppendLine($"{unassigned.Count} subcatchments' outlet not assigned.");
			foreach (long key in unassigned.Keys)
			{
				// Shape UIDs are narrowed to int for GetShape; the keys come from GetAllShapeIds
				// on the same layer.
				int num = (int)key;
				TGIS_Shape tGIS_Shape = layer.GetShape(num).MakeEditable();
				string text = GetUniqueName(null, false);
				tGIS_Shape.SetField("Name", text);
				usedNames.Add(text, text);
			}
		}
	}

	private Dictionary<long, int> BuildUidIndex(TGIS_LayerVector layer)
	{
		Dictionary<long, int> dictionary = new Dictionary<long, int>();
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < list.Count; i++)
		{
			dictionary.Add(list[i], i);
		}
		return dictionary;
	}

	private void SetAreaAttributes(TGIS_LayerVector layer, TGIS_Shape source)
	{
		double num = source.Area();
		// The stored Area attribute is scaled by each piece's share of the geometric area. For
		// example, a source with stored Area 10 and geometry area 2000 gives a 500 piece an Area
		// of 10 × 500 / 2000 = 2.5.
		double num2 = AppHelpers.ToDoubleOrZero(source.GetField("Area"));
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tGIS_Shape = layer.GetShape(list[i]);
			tGIS_Shape = tGIS_Shape.MakeEditable();
			tGIS_Shape.CopyFields(source);
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				ApportionAttributes(tGIS_Shape, source);
				continue;
			}
			string value;
			// When the settings flag is set, the area is measured from the piece's own geometry
			// and the stored value is ignored.
			if (formMain.GetSettingsFlag())
			{
				value = ShapeMeasures.FormatArea(tGIS_Shape);
			}
			else
			{
				value = Math.Round(num2 * tGIS_Shape.Area() / num, 5).ToString();
			}
			tGIS_Shape.SetField("Area", value);
			tGIS_Shape.SetField("X", tGIS_Shape.Centroid().X);
			tGIS_Shape.SetField("Y", tGIS_Shape.Centroid().Y);
		}
	}

	/// <summary>
	/// Numeric options by index: 0 copies the value, 1 scales it by area share rounded to 3
	/// decimals, 2 sets 0. Text options: 0 copies, 1 clears. These indices must stay in step with
	/// the item order added in FormVoronoi_Load.
	/// </summary>
	private void ApportionAttributes(TGIS_Shape target, TGIS_Shape source)
	{
		double num = source.Area();
		foreach (KeyValuePair<string, TGIS_FieldType> item in fieldTypes)
		{
			if (item.Value == TGIS_FieldType.Number || item.Value == TGIS_FieldType.Float)
			{
				if (cmbNumAttr.SelectedIndex() == 0)
				{
					string value = AppHelpers.GetShapeFieldString(source, item.Key);
					target.SetField(item.Key, value);
					continue;
				}
				if (cmbNumAttr.SelectedIndex() == 1)
				{
					double value2 = AppHelpers.ToDoubleOrZero(source.GetField(item.Key));
					value2 = value2 * target.Area() / num;
					value2 = Math.Round(value2, 3);
					target.SetField(item.Key, value2);
					continue;
				}
				target.SetField(item.Key, "0");
			}
			else if (cmbTextAttr.SelectedIndex() == 0)
			{
				string value = AppHelpers.GetShapeFieldString(source, item.Key);
				target.SetField(item.Key, value);
			}
			else
			{
				target.SetField(item.Key, string.Empty);
			}
		}
	}

	private string BuildNameFromOutlet(string outletName, int stripMode)
	{
		string text = FormRenumber.DeriveName(outletName, stripMode);
		if (!string.IsNullOrEmpty(namePrefix))
		{
			text = namePrefix + text;
		}
		if (!string.IsNullOrEmpty(nameSuffix))
		{
			text += nameSuffix;
		}
		return text;
	}

	private string GetUniqueName(string outletName, bool fromOutlet)
	{
		string text;
		if (fromOutlet)
		{
			text = BuildNameFromOutlet(outletName, cmbStripSub.SelectedIndex());
			// Appends "_1", then "_2" and so on, until the name is free. Each suffix is added to
			// the name from the previous try, so "S12" becomes "S12_1", then "S12_1_2".
			for (int i = 1; NameExists(text); i++)
			{
				text = string.Format("{0}_{1}", text, i);
			}
		}
		else
		{
			// Makes sure the increment is positive so the ID generator below moves forward.
			if (formMain.GetProject().IDincrement <= 0)
			{
				formMain.GetProject().IDincrement = 1;
			}
			if (isRunoffLayer)
			{
				do
				{
					text = formMain.GetProject().IDPrefixRunoff.GetNextId(formMain.GetProject().IDincrement);
				}
				while (usedNames.ContainsKey(text) || formMain.method_11().method_37(text));
			}
			else
			{
				do
				{
					text = formMain.GetProject().IDPrefix[3].GetNextId(formMain.GetProject().IDincrement);
				}
				while (usedNames.ContainsKey(text) || formMain.GetProject().IsIdOnMap(text));
			}
		}
		return text;
	}

	private bool NameExists(string name)
	{
		if (isRunoffLayer)
		{
			return usedNames.ContainsKey(name) || formMain.method_11().method_37(name);
		}
		return usedNames.ContainsKey(name) || formMain.GetProject().IsIdOnMap(name);
	}

	private void ClearWorkLayers()
	{
		TGIS_LayerVector tGIS_LayerVector = (TGIS_LayerVector)(object)GIS.Get("Polygon");
		TGIS_LayerVector tGIS_LayerVector2 = GetPointLayer();
		List<long> list = AppHelpers.GetAllShapeIds(tGIS_LayerVector);
		for (int i = 0; i < list.Count; i++)
		{
			tGIS_LayerVector.Delete(list[i]);
		}
		list = AppHelpers.GetAllShapeIds(tGIS_LayerVector2);
		for (int i = 0; i < list.Count; i++)
		{
			tGIS_LayerVector2.Delete(list[i]);
		}
	}

	private void ApplyResults()
	{
		try
		{
			// Originals are removed before pieces are added, so the project's name checks see the
			// old names as gone when the new shapes arrive.
			RemoveOriginalShapes();
			AddResultShapes();
			formMain.RefreshViewer();
			formMain.RefreshStableView();
			formMain.RefreshAttributesAsync();
			if (isSubcatchmentLayer)
			{
				formMain.RefreshStatusSafe(true);
			}
			else if (formMain.gclass1_0 != null)
			{
				formMain.gclass1_0.RequestRefresh();
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	private void AddResultShapes()
	{
		TGIS_LayerVector tGIS_LayerVector = GetResultsLayer();
		List<long> list = AppHelpers.GetAllShapeIds(tGIS_LayerVector);
		Type type = typeof(TGIS_Shape);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tGIS_Shape = tGIS_LayerVector.GetShape(list[i]);
			tGIS_Shape = tGIS_Shape.MakeEditable();
			TGIS_Shape tGIS_Shape2 = sourceLayer.AddShape(tGIS_Shape);
			tGIS_Shape2 = tGIS_Shape2.MakeEditable();
			VectorLayerExtensions.CopyShapeAttributes(sourceLayer, tGIS_Shape, tGIS_Shape2);
			// Clears the copied shape's display parameters so it takes the source layer's styling
			// rather than the random preview colors.
			AppHelpers.SetPrivateFieldValue(tGIS_Shape2, "FParams", type, null);
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				ShapeExtensions.ApplyAutoExpressions(tGIS_Shape2);
			}
			else
			{
				formMain.gclass27_0.method_13(tGIS_Shape2, false, null, null);
			}
		}
	}

	private void RemoveOriginalShapes()
	{
		for (int i = 0; i < processedShapes.Count; i++)
		{
			// Processed shapes are never in skippedShapes, since a shape goes into exactly one of
			// the two lists; skipped polygons are never deleted.
			if (skippedShapes.ContainsKey(processedShapes[i]))
			{
				continue;
			}
			// Model layers are removed through the main form so linked model objects are removed
			// too; plain layers only delete the shape.
			if (!isSubcatchmentLayer && !isRunoffLayer)
			{
				sourceLayer.Delete(processedShapes[i]);
				continue;
			}
			TGIS_Shape shape = sourceLayer.GetShape(processedShapes[i]);
			shape = shape.MakeEditable();
			formMain.gclass27_0.method_53(shape);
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

	private void InitializeComponent()
	{
		pnlMain = new Panel();
		pnlNonSub = new Panel();
		cmbTextAttr = new ItemGridControl();
		label3 = new Label();
		cmbNumAttr = new ItemGridControl();
		label1 = new Label();
		label2 = new Label();
		lblLyr = new Label();
		pnlSub = new Panel();
		gridSub = new DataGridView();
		chkRenameSub = new Nevron.UI.WinForm.Controls.NCheckBox();
		cmbStripSub = new ItemGridControl();
		chkSetOutlet = new Nevron.UI.WinForm.Controls.NCheckBox();
		cmbLayer = new ItemGridControl();
		lblTitle = new Label();
		timeLabel = new Label();
		chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
		lblSrcLyr = new Label();
		btnAnalyze = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		GIS = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
		pnlMain.SuspendLayout();
		pnlNonSub.SuspendLayout();
		pnlSub.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)gridSub).BeginInit();
		SuspendLayout();
		pnlMain.Controls.Add(pnlNonSub);
		pnlMain.Controls.Add(label2);
		pnlMain.Controls.Add(lblLyr);
		pnlMain.Controls.Add(pnlSub);
		pnlMain.Controls.Add(cmbLayer);
		pnlMain.Controls.Add(lblTitle);
		pnlMain.Controls.Add(timeLabel);
		pnlMain.Controls.Add(chkSelectedOnly);
		pnlMain.Controls.Add(lblSrcLyr);
		pnlMain.Location = new Point(0, 0);
		pnlMain.Name = "pnlMain";
		pnlMain.Size = new Size(468, 284);
		pnlMain.TabIndex = 0;
		pnlNonSub.Controls.Add(cmbTextAttr);
		pnlNonSub.Controls.Add(label3);
		pnlNonSub.Controls.Add(cmbNumAttr);
		pnlNonSub.Controls.Add(label1);
		pnlNonSub.Location = new Point(221, 12);
		pnlNonSub.Name = "pnlNonSub";
		pnlNonSub.Size = new Size(341, 73);
		pnlNonSub.TabIndex = 73;
		cmbTextAttr.IsHighlighted(false);
		cmbTextAttr.HighlightColor(Color.White);
		cmbTextAttr.Caption(null);
		cmbTextAttr.PopupWidth(166);
		cmbTextAttr.IsActive(true);
		cmbTextAttr.Location = new Point(124, 39);
		cmbTextAttr.Name = "cmbTextAttr";
		cmbTextAttr.Size = new Size(166, 19);
		cmbTextAttr.TabIndex = 8;
		label3.AutoSize = true;
		label3.Location = new Point(15, 16);
		label3.Name = "label3";
		label3.Size = new Size(95, 13);
		label3.TabIndex = 5;
		label3.Text = "Numeric attributes:";
		cmbNumAttr.IsHighlighted(false);
		cmbNumAttr.HighlightColor(Color.White);
		cmbNumAttr.Caption(null);
		cmbNumAttr.PopupWidth(166);
		cmbNumAttr.IsActive(true);
		cmbNumAttr.Location = new Point(124, 13);
		cmbNumAttr.Name = "cmbNumAttr";
		cmbNumAttr.Size = new Size(166, 19);
		cmbNumAttr.TabIndex = 7;
		label1.AutoSize = true;
		label1.Location = new Point(15, 41);
		label1.Name = "label1";
		label1.Size = new Size(77, 13);
		label1.TabIndex = 6;
		label1.Text = "Text attributes:";
		label2.AutoSize = true;
		label2.Location = new Point(25, 78);
		label2.Name = "label2";
		label2.Size = new Size(73, 13);
		label2.TabIndex = 31;
		label2.Text = "Polygon layer:";
		lblLyr.AutoSize = true;
		lblLyr.Location = new Point(116, 78);
		lblLyr.Name = "lblLyr";
		lblLyr.Size = new Size(65, 13);
		lblLyr.TabIndex = 30;
		lblLyr.Text = "place holder";
		pnlSub.Controls.Add(gridSub);
		pnlSub.Controls.Add(chkRenameSub);
		pnlSub.Controls.Add(cmbStripSub);
		pnlSub.Controls.Add(chkSetOutlet);
		pnlSub.Location = new Point(28, 127);
		pnlSub.Name = "pnlSub";
		pnlSub.Size = new Size(438, 127);
		pnlSub.TabIndex = 4;
		gridSub.ColumnCount = 4;
		gridSub.AllowUserToAddRows = false;
		gridSub.AllowUserToDeleteRows = false;
		gridSub.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		gridSub.Location = new Point(64, 78);
		gridSub.Name = "gridSub";
		gridSub.Size = new Size(370, 43);
		gridSub.TabIndex = 8;
		chkRenameSub.ButtonProperties.BorderOffset = 2;
		chkRenameSub.Location = new Point(30, 28);
		chkRenameSub.Name = "chkRenameSub";
		chkRenameSub.Size = new Size(239, 17);
		chkRenameSub.TabIndex = 6;
		chkRenameSub.Text = "Name subcatchments based on outlets";
		cmbStripSub.IsHighlighted(false);
		cmbStripSub.HighlightColor(Color.White);
		cmbStripSub.Caption(null);
		cmbStripSub.PopupWidth(258);
		cmbStripSub.IsActive(true);
		cmbStripSub.Location = new Point(91, 51);
		cmbStripSub.Name = "cmbStripSub";
		cmbStripSub.Size = new Size(258, 18);
		cmbStripSub.TabIndex = 7;
		chkSetOutlet.ButtonProperties.BorderOffset = 2;
		chkSetOutlet.Location = new Point(0, 5);
		chkSetOutlet.Name = "chkSetOutlet";
		chkSetOutlet.Size = new Size(261, 17);
		chkSetOutlet.TabIndex = 5;
		chkSetOutlet.Text = "Assign subcatchment outlets to nodes";
		cmbLayer.IsHighlighted(false);
		cmbLayer.HighlightColor(Color.White);
		cmbLayer.Caption(null);
		cmbLayer.PopupWidth(258);
		cmbLayer.IsActive(true);
		cmbLayer.Location = new Point(119, 102);
		cmbLayer.Name = "cmbLayer";
		cmbLayer.Size = new Size(258, 19);
		cmbLayer.TabIndex = 2;
		lblTitle.AutoSize = true;
		lblTitle.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle.Location = new Point(25, 19);
		lblTitle.Name = "lblTitle";
		lblTitle.Size = new Size(77, 13);
		lblTitle.TabIndex = 28;
		lblTitle.Text = "place holder";
		timeLabel.AutoSize = true;
		timeLabel.Location = new Point(25, 39);
		timeLabel.Name = "lbl";
		timeLabel.Size = new Size(65, 13);
		timeLabel.TabIndex = 14;
		timeLabel.Text = "place holder";
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new Point(28, 259);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new Size(273, 17);
		chkSelectedOnly.TabIndex = 9;
		chkSelectedOnly.Text = "Selected polygons only";
		lblSrcLyr.AutoSize = true;
		lblSrcLyr.Location = new Point(25, 103);
		lblSrcLyr.Name = "lblSrcLyr";
		lblSrcLyr.Size = new Size(59, 13);
		lblSrcLyr.TabIndex = 25;
		lblSrcLyr.Text = "Point layer:";
		btnAnalyze.Location = new Point(312, 290);
		btnAnalyze.Name = "btnAnalyze";
		btnAnalyze.Size = new Size(75, 23);
		btnAnalyze.TabIndex = 11;
		btnAnalyze.Text = "Analyze...";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(393, 290);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 12;
		btnCancel.Text = "&Cancel";
		GIS.Cursor = Cursors.Default;
		GIS.Location = new Point(586, 39);
		GIS.MinZoomSize = -5;
		GIS.Name = "GIS";
		GIS.SelectionColor = Color.FromArgb(255, 255, 255);
		GIS.SelectionTransparency = 100;
		GIS.Size = new Size(472, 433);
		GIS.TabIndex = 88;
		AcceptButton = btnAnalyze;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(1153, 557);
		Controls.Add(GIS);
		Controls.Add(pnlMain);
		Controls.Add(btnAnalyze);
		Controls.Add(btnCancel);
		Name = "FormVoronoi";
		pnlMain.ResumeLayout(false);
		pnlMain.PerformLayout();
		pnlNonSub.ResumeLayout(false);
		pnlNonSub.PerformLayout();
		pnlSub.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)gridSub).EndInit();
		ResumeLayout(false);
	}
}
