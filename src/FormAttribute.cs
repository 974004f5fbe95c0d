/*
 * Charts how the values of one attribute are spread across the shapes of a map layer, or across
 * the locations of a stored function. On load it fills a tree with layer nodes, each holding one
 * field node per attribute, and, when a model file is selected, function nodes; each leaf's Tag is
 * a TimeSeriesTracker. Selecting a node reads every field value of its layer in one pass through
 * LoadLayerValues. ShowChart then draws numeric fields as a histogram, step, line or percentile
 * graph, and text fields as a pie of category counts. The grouping bar, graph type, pie style,
 * color and statistics box redraw the selected leaf through RefreshChart, and their settings are
 * saved to the registry on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials;

using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.GraphicsCore;

using PCSWMM;
using TatukGIS.NDK;
using Button = Nevron.UI.WinForm.Controls.NButton;
using ListBox = Nevron.UI.WinForm.Controls.NListBox;
using TextBox = Nevron.UI.WinForm.Controls.NTextBox;

/// <summary>
/// Shows the distribution of a layer attribute or a stored function.
/// </summary>
public class FormAttribute : HelpAwareForm
{
	/// <summary>
	/// Main window that supplies the map viewer, layer names, engine checks, progress bar and graph
	/// grid settings; it is also set as this form's Owner.
	/// </summary>
	private FormMain formMain;

	private Nevron.UI.WinForm.Controls.NButton btnClose;

	/// <summary>
	/// Holds the same text as the registry value name used for the grouping count in InitGroupBar
	/// and FormAttribute_FormClosing.
	/// </summary>
	private const string DistributionGroupKey = "Distribution group";

	private const string ShowStatisticsKey = "Show statistics";

	/// <summary>
	/// Maps unit abbreviations to longer descriptions, ignoring case. InitUnitDescriptions fills it
	/// on load, and GetUnitDescription reads it to set a numeric tracker's FunctionName, which
	/// becomes the graph's X axis label.
	/// </summary>
	private Dictionary<string, string> unitDescriptions;

	private const string BellTypeKey = "Bell Type";

	private const string PieTypeKey = "Pie Type";

	private const string BellColorKey = "Bell Color";

	/// <summary>
	/// Graph combo index 0 draws the stepped histogram: BuildGraphData runs BuildStepData on the
	/// histogram points, and ShowGraph picks plot method 9.
	/// </summary>
	private const int DistributionGraphIndex = 0;

	/// <summary>
	/// Index 2 changes only the plotting method; its data comes from BuildHistogramData, as with
	/// index 1.
	/// </summary>
	private const int ProbabilityGraphIndex = 2;

	/// <summary>
	/// Index 3 plots sorted absolute values against cumulative percent. It fixes the Y maximum at
	/// 100, hides the statistics and grouping controls, and may show the time-step picker.
	/// </summary>
	private const int PercentileGraphIndex = 3;

	internal const int DefaultSettingIndex = 0;

	internal Gigasoft.ProEssentials.Pesgo graph;

	private System.Windows.Forms.Label label1;

	private ScrollbarWidthTreeView attributeTree;

	/// <summary>
	/// Color of the single graph subset. InitBarColor restores it from the registry, btnColor
	/// changes it, and it is saved as an ARGB integer on close.
	/// </summary>
	private System.Drawing.Color barColor;

	private System.Windows.Forms.Label lblError;

	private ClickJumpTrackBar barGroup;

	private System.Windows.Forms.Label lblGroup;

	private System.Windows.Forms.Label lblValue;

	private Pepco pieChart;

	private Nevron.UI.WinForm.Controls.NButton btnCopy;

	private Nevron.UI.WinForm.Controls.NButton btnPrint;

	private Nevron.UI.WinForm.Controls.NCheckBox chkShowStatistics;

	private ItemGridControl cmbGraph;

	private ItemGridControl cmbPie;

	private ShapeColorButton btnColor;

	private IContainer components;

	/// <summary>
	/// Created on the first print and reused afterwards; disposed and cleared in
	/// FormAttribute_FormClosing.
	/// </summary>
	private Dialog0 printDialog;

	/// <summary>
	/// Hidden chart used only to render clipboard images at a larger size. It is created on the
	/// first copy and sized once by GetCopyImageSize.
	/// </summary>
	private Pesgo copyGraph;

	/// <summary>
	/// Position in AppHelpers.DefaultColors for the next pie slice. ShowPieChart resets it to 0
	/// before each pie, so slice colors start from the same place on every draw.
	/// </summary>
	private int colorIndex;

	private System.Windows.Forms.Panel pnlMain;

	/// <summary>
	/// Chooses which time step of a pending function tracker is charted. It shares the bottom panel
	/// row with chkShowStatistics and is placed at that box's X in setText.
	/// </summary>
	private TimeSeriesPicker timeStepPicker1;

	public FormAttribute(FormMain mainForm)
	{
		HelpTopic = 55;
		this.formMain = mainForm;

		this.Owner = mainForm;
		InitializeComponent();
		// setText must follow InitializeComponent because it writes to the created controls and
		// positions the picker relative to btnColor and the statistics box.
		this.setText();
		FormMain.ApplyButtonTheme(this);

		// Replaces the designer's fixed border so the user can resize the form. Each resize reruns
		// LayoutControls, which keeps the buttons at the bottom right and stretches the chart and
		// tree.
		FormBorderStyle = FormBorderStyle.Sizable;
		SizeChanged += FormAttribute_SizeChanged;

		timeStepPicker1.PointSelected += OnPointSelected;
	}

	private void OnPointSelected(object sender, PointSelectedEventArgs e)
	{
		this.SelectTimeStep(e.SelectedIndex);
	}

	private double AddAxisMargin(float value)
	{
		// Pads the Y axis maximum by about a tenth of the value, with a minimum of 1. For example,
		// 47 gives 47 + 4 = 51, and 5 gives 5 + 1 = 6 because the integer division yields 0. The
		// cast truncates, so 9.8 also adds 1.
		int i = (int)value / 10;
		if (i == 0)
		{
			i = 1;
		}
		value += i;
		return value;
	}

	private void SelectTimeStep(int index)
	{
		TimeSeriesTracker tracker = this.GetSelectedTracker();
		// Only pending trackers (function series with time steps) react. The new index is stored
		// on the tracker, then the picker is reloaded at that step and the chart is redrawn.
		if (tracker != null && tracker.IsPending)
		{
			tracker.CurrentIndex = index;
			UpdateTimeStepPicker(tracker);
			RefreshChart();
		}
	}

	protected override void setText()
	{
		this.label1.Text = Localizer2.GetLocalizedString("108") + AppConstants.ColonSeparator();
		this.lblGroup.Text = Localizer2.GetLocalizedString("6514");
		this.lblValue.Text = Localizer2.GetLocalizedString("109");
		this.btnCopy.Text = Localizer2.GetLocalizedString("451");
		this.btnPrint.Text = Localizer2.GetLocalizedString("2242") + "...";
		this.btnClose.Text = Localizer2.GetLocalizedString("168");
		this.Text = Localizer2.GetLocalizedString("6517");
		this.chkShowStatistics.Text = Localizer2.GetLocalizedString("6516");

		// The picker takes the statistics box's X on the color button's row. The two never show
		// together in percentile mode, because UpdateGraphTypeControls hides the box whenever the
		// picker can appear.
		this.timeStepPicker1.Location = new System.Drawing.Point(this.chkShowStatistics.Location.X, this.btnColor.Location.Y);
		this.timeStepPicker1.Height = this.btnColor.Height;

		// When the localized group label is wider than the designer layout allows, barGroup starts
		// at the label's right edge and shrinks, so its own right edge stays where it was.
		int right = lblGroup.Bounds.Right;
		if (right > barGroup.Location.X)
		{
			barGroup.Width = barGroup.Bounds.Right - right;
			barGroup.Location = new Point(right, barGroup.Location.Y);
		}
	}

	private void FormAttribute_SizeChanged(object sender, EventArgs e)
	{
		LayoutControls();
	}

	private void LayoutControls()
	{
		// x is the top of the bottom button row. The three buttons are laid out right to left with
		// 6-pixel gaps and a 12-pixel margin. For example, with the designer's 868 by 588 client
		// size and 75 by 23 buttons, x is 553, and Print, Copy and Close start at 619, 700 and
		// 781; Close then ends at 856, which is 12 pixels from the edge.
		int x = ClientSize.Height - 12 - btnClose.Height;
		int h1, h2;
		h1 = ClientSize.Width - 12 - btnClose.Width - btnCopy.Width - btnPrint.Width - 12;

		btnPrint.Location = new Point(h1, x);
		h1 += btnPrint.Width + 6;
		btnCopy.Location = new Point(h1, x);
		h1 += btnCopy.Width + 6;
		btnClose.Location = new Point(h1, x);

		// If the panel's statistics box would come within 6 pixels of the Print button, x moves up
		// by one combo row plus 6 pixels. The panel then sits above the button row instead of
		// beside it.
		if (this.chkShowStatistics.Bounds.Right + this.pnlMain.Location.X > this.btnPrint.Location.X - 6)
		{
			x = x - 6 - this.cmbGraph.Height - this.cmbGraph.Location.Y;
		}
		// Places the panel so that btnColor's top, which is offset inside the panel, lands on x.
		this.pnlMain.Location = new System.Drawing.Point(this.pnlMain.Location.X, x - this.btnColor.Location.Y);
		x = x - 6;
		// The graph fills from its left edge to Close's right edge and down to 6 pixels above the
		// panel. The pie takes the same size because only one of the two is visible at a time, and
		// the tree shares the same bottom edge.
		this.graph.Size = new Size(this.btnClose.Bounds.Right - this.graph.Location.X, x - this.graph.Location.Y);
		this.pieChart.Size = this.graph.Size;
		attributeTree.Height = x - attributeTree.Location.Y;

		// Centers the error label over the graph area both ways.
		x = (graph.Height - lblError.Height) / 2 + graph.Location.Y;
		h1 = this.graph.Width;
		h2 = this.lblError.Width;
		h1 = (h1 - h2) / 2 + this.graph.Location.X;
		lblError.Location = new Point(h1, x);
	}

	private void FormAttribute_Load(object sender, EventArgs e)
	{
		try {
			Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);

			this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

			// The order matters. InitControls disables the option controls first. The combos and
			// the group bar must be set before LoadLayerNodes, because its first SelectNode reads
			// cmbGraph and barGroup. BuildFunctionNodes must run after LoadLayerNodes, because
			// CreateLayersNode moves the layer nodes already in the tree.
			this.InitUnitDescriptions();
			this.InitControls();
			this.InitGraphCombo();
			this.InitBarColor();
			this.InitGroupBar();
			this.InitPieCombo();
			this.LoadLayerNodes();
			this.BuildFunctionNodes();
			AppHelpers.ResizeCheckAndRadioButtons(this);
			AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
			this.LayoutControls();

			// After layout, barGroup is trimmed so it ends at the value label instead of running
			// under it.
			if (barGroup.Bounds.Right > lblValue.Location.X)
			{
				this.barGroup.Width = lblValue.Location.X - this.barGroup.Location.X;
			}
		} catch (Exception exception) {
			// Any failure during setup is shown in an error dialog, and the form stays open with
			// whatever was filled so far.
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void BuildFunctionNodes()
	{
		// The tree is regrouped only when a custom functions node can be built. The existing
		// top-level layer nodes move under a new layers node, followed by the functions node and,
		// when available, a dual drainage node. Otherwise the layer nodes stay at the top level
		// and no function nodes are shown.
		Nevron.UI.WinForm.Controls.NTreeNode ntreeNode = this.CreateCustomFunctionsNode();
		if (ntreeNode != null)
		{
			Nevron.UI.WinForm.Controls.NTreeNode ntreeNode2 = this.CreateLayersNode();
			attributeTree.Nodes.Clear();
			attributeTree.Nodes.Add(ntreeNode2);
			attributeTree.Nodes.Add(ntreeNode);
			// Expands the root and both new groups so their categories are visible at once.
			attributeTree.Expand(0, false);
			ntreeNode2.Expand();
			ntreeNode.Expand();
			ntreeNode = this.CreateDualDrainageNode();
			if (ntreeNode != null)
			{
				attributeTree.Nodes.Add(ntreeNode);
			}
			if (ntreeNode != null)
			{
				ntreeNode.Expand();
				return;
			}
		}
	}

	private Nevron.UI.WinForm.Controls.NTreeNode CreateLayersNode()
	{
		// Moves every current top-level node under a new parent and clears the tree's root list;
		// the caller then adds the parent back together with the function groups.
		Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = new Nevron.UI.WinForm.Controls.NTreeNode();
		nTreeNode.Text = Localizer2.GetLocalizedString("8281");
		foreach (Nevron.UI.WinForm.Controls.NTreeNode nTreeNode1 in attributeTree.Nodes)
		{
			nTreeNode.Nodes.Add(nTreeNode1);
		}
		attributeTree.Nodes.Clear();
		return nTreeNode;
	}

	private Nevron.UI.WinForm.Controls.NTreeNode CreateDualDrainageNode()
	{
		// Built only when IsSwmmEngine is true, the mesh builder's bool_4 is set and method_239
		// returns a file. Its functions go through AddFunctionNode with the same filters as custom
		// functions.
		if (this.formMain.IsSwmmEngine() && this.formMain.GetMeshBuilder().bool_4)
		{
			FileType fileType = this.formMain.GetMeshBuilder().method_239();
			if (fileType != null)
			{
				Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = new Nevron.UI.WinForm.Controls.NTreeNode();
				nTreeNode.Tag = fileType;
				nTreeNode.Text = Localizer2.GetLocalizedString("790");
				for (int i = 0; i < fileType.Fns.Count; i++)
				{
					this.AddFunctionNode(nTreeNode, fileType.Fns[i]);
				}
				return nTreeNode;
			}
		}
		return null;
	}

	private Nevron.UI.WinForm.Controls.NTreeNode CreateCustomFunctionsNode()
	{
		// Built only when IsEpanetEngine or IsSwmmEngine is true and a file is selected;
		// AddFunctionNode groups its functions into category nodes. Returning null stops
		// BuildFunctionNodes from regrouping the tree.
		if (this.formMain.IsEpanetEngine() || this.formMain.IsSwmmEngine())
		{
			FileType fileType = this.formMain.GetContext().GetSelectedFile();
			if (fileType != null)
			{
				Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = new Nevron.UI.WinForm.Controls.NTreeNode();
				nTreeNode.Tag = fileType;
				nTreeNode.Text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("8495"), false);
				for (int i = 0; i < fileType.Fns.Count; i++)
				{
					this.AddFunctionNode(nTreeNode, fileType.Fns[i]);
				}
				return nTreeNode;
			}
		}
		return null;
	}

	private void AddFunctionNode(Nevron.UI.WinForm.Controls.NTreeNode parentNode, FunctionType function)
	{
		// Functions with fewer than three locations are left out. Each accepted function becomes a
		// leaf under its category node, tagged with a TimeSeriesTracker that keeps the function in
		// SourceFunction; the time-step picker later reads that function's first location.
		if (function != null && function.Locations != null && function.Locations.Count >= 3)
		{
			Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = this.GetCategoryNode(parentNode, function);
			Nevron.UI.WinForm.Controls.NTreeNode nTreeNode1 = new Nevron.UI.WinForm.Controls.NTreeNode();
			nTreeNode1.Text = function.Name;
			TimeSeriesTracker tracker = new TimeSeriesTracker(function.Type, null, true);
			tracker.SourceFunction = function;
			nTreeNode1.Tag = tracker;
			nTreeNode.Nodes.Add(nTreeNode1);
		}
	}

	private Nevron.UI.WinForm.Controls.NTreeNode GetCategoryNode(Nevron.UI.WinForm.Controls.NTreeNode parentNode, FunctionType function)
	{
		// Returns the first child whose text function.CategoryIs accepts; otherwise it appends a
		// new category node titled with function.Category and tagged with the function. SelectNode
		// and HasTimeSteps use that FunctionType tag to recognize a category node. The enumerator
		// is disposed in finally, as foreach would do.
		Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = null;
		IEnumerator enumerator = parentNode.Nodes.GetEnumerator();
		try
		{
			Nevron.UI.WinForm.Controls.NTreeNode nTreeNode1;
			while (enumerator.MoveNext())
			{
				nTreeNode1 = (Nevron.UI.WinForm.Controls.NTreeNode)enumerator.Current;
				if (!function.CategoryIs(nTreeNode1.Text))
				{
					continue;
				}
				nTreeNode = nTreeNode1;
				return nTreeNode;
			}
		}
		finally
		{
			IDisposable disposable = enumerator as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		if (nTreeNode == null)
		{
			nTreeNode = new Nevron.UI.WinForm.Controls.NTreeNode();
			nTreeNode.Text = function.Category;
			nTreeNode.Tag = function;
			parentNode.Nodes.Add(nTreeNode);
		}
		return nTreeNode;
	}

	private void InitGroupBar()
	{
		// The saved count (default 20) is clamped to the bar's range as it stands now, after
		// InitControls has set Maximum to 100; Minimum is raised to 3 only after that.
		// ValueChanged is attached after the value is set, so restoring the value does not trigger
		// a redraw.
		int groupCount = AppHelpers.ReadRegistryInt(null, "General", "Distribution group", 20);
		if (groupCount < this.barGroup.TrackBarElement.Minimum)
		{
			groupCount = this.barGroup.TrackBarElement.Minimum;
		}
		if (groupCount > this.barGroup.TrackBarElement.Maximum)
		{
			groupCount = this.barGroup.TrackBarElement.Maximum;
		}
		this.barGroup.TrackBarElement.Value = groupCount;
		this.barGroup.TrackBarElement.Minimum = 3;
		this.barGroup.TrackBarElement.ValueChanged += new EventHandler(barGroup_ValueChanged);
		this.lblValue.Text = this.barGroup.TrackBarElement.Value.ToString() ?? "";
	}

	private void InitControls()
	{
		// Both charts start hidden and every option control starts disabled. SelectNode turns the
		// options on through UpdateControlStates once a field is chosen, and ShowGraph or
		// ShowPieChart enable Copy and Print.
		this.graph.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		this.graph.Visible = false;
		this.chkShowStatistics.Checked = AppHelpers.ReadRegistryBool(null, "General", "Show statistics", true);
		this.barGroup.TrackBarElement.LargeChange = 1;
		// Maximum is set here, before InitGroupBar clamps the saved grouping count against it.
		this.barGroup.TrackBarElement.Maximum = 100;

		this.pieChart.Location = this.graph.Location;
		this.pieChart.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		this.pieChart.Size = this.graph.Size;
		this.pieChart.Visible = false;
		this.btnPrint.Enabled = false;
		this.btnCopy.Enabled = false;
		this.barGroup.Enabled = false;
		this.cmbGraph.Enabled = false;
		this.chkShowStatistics.Enabled = false;
		this.btnColor.Enabled = false;
	}

	private void InitPieCombo()
	{
		// The pie combo sits exactly over the graph combo; UpdateControlStates shows one or the
		// other depending on whether the field is numeric.
		FormAttribute.InitPieTypeCombo(this.cmbPie);
		this.cmbPie.Location = this.cmbGraph.Location;
		this.cmbPie.Visible = false;
	}

	internal static void InitPieTypeCombo(ItemGridControl combo)
	{
		combo.items.AddText(Localizer2.GetLocalizedString("6520"));
		combo.items.AddText(Localizer2.GetLocalizedString("6521"));
		// A saved pie type outside 0..1 falls back to 0, matching the two items just added. The
		// method is static and internal so another form can fill a combo the same way.
		int pieType = AppHelpers.ToIntOrZero(AppHelpers.ReadRegistryInt(null, "General", "Pie Type", 0));
		if (pieType > 1 || pieType < 0)
		{
			pieType = 0;
		}
		combo.SelectedIndex(pieType);
	}

	private void InitBarColor()
	{
		// A fixed default color is stored as ARGB, passed as the default for the registry read,
		// and restored if building a color from the saved integer throws; the result is shown on
		// btnColor.
		this.barColor = System.Drawing.Color.FromArgb(154, 205, 50);
		int color = barColor.ToArgb();
		color = AppHelpers.ToIntOrZero(AppHelpers.ReadRegistryInt(null, "General", "Bell Color", color));
		try {
			barColor = System.Drawing.Color.FromArgb(color);
		} catch {
			barColor = System.Drawing.Color.FromArgb(154, 205, 50);
		}
		btnColor.SetSelectedColor(barColor);
	}

	private void InitGraphCombo()
	{
		this.cmbGraph.items.AddText(Localizer2.GetLocalizedString("6518"));
		this.cmbGraph.items.AddText(Localizer2.GetLocalizedString("868"));
		this.cmbGraph.items.AddText(Localizer2.GetLocalizedString("6519"));
		this.cmbGraph.items.AddText(Localizer2.GetLocalizedString("9509"));
		// A saved graph type outside 0..3 falls back to 0, matching the four items just added.
		int typeBell = AppHelpers.ToIntOrZero(AppHelpers.ReadRegistryInt(null, "General", "Bell Type", 0));
		if (typeBell > 3 || typeBell < 0)
		{
			typeBell = 0;
		}
		this.cmbGraph.SelectedIndex(typeBell);
	}

	private void InitUnitDescriptions()
	{
		// Pairs of unit abbreviation and description. Many keys are themselves localized strings,
		// so the keys follow the current language.
		string[,] strArray = new string[,] { { "ac", Localizer2.GetLocalizedString("6490") }, { "ha", Localizer2.GetLocalizedString("6491") }, { AppConstants.CancelLabel, Localizer2.GetLocalizedString("1822") }, { AppConstants.ApplyLabel, Localizer2.GetLocalizedString("1823") }, { Localizer2.GetLocalizedString("1605"), Localizer2.GetLocalizedString("4869") }, { Localizer2.GetLocalizedString("1602"), Localizer2.GetLocalizedString("4870") }, { Localizer2.GetLocalizedString("6367"), Localizer2.GetLocalizedString("6492") }, { Localizer2.GetLocalizedString("2783"), Localizer2.GetLocalizedString("6493") }, { Localizer2.GetLocalizedString("6494"), Localizer2.GetLocalizedString("6495") }, { Localizer2.GetLocalizedString("6496"), Localizer2.GetLocalizedString("4134") }, { Localizer2.GetLocalizedString("6497"), Localizer2.GetLocalizedString("4135") }, { "ft/ft", Localizer2.GetLocalizedString("6498") }, { Localizer2.GetLocalizedString("1603"), Localizer2.GetLocalizedString("6499") }, { "hrs", Localizer2.GetLocalizedString("4296") }, { FieldCatalog.GetCubicMetersPerSecondLabel(), Localizer2.GetLocalizedString("6500") }, { Localizer2.GetLocalizedString("6501"), Localizer2.GetLocalizedString("6502") }, { Localizer2.GetLocalizedString("6503"), Localizer2.GetLocalizedString("6504") }, { Localizer2.GetLocalizedString("6505"), Localizer2.GetLocalizedString("6506") }, { Localizer2.GetLocalizedString("3483"), Localizer2.GetLocalizedString("6507") }, { Localizer2.GetLocalizedString("6508"), Localizer2.GetLocalizedString("6509") }, { Localizer2.GetLocalizedString("6510"), Localizer2.GetLocalizedString("6511") }, { Localizer2.GetLocalizedString("2678"), Localizer2.GetLocalizedString("6512") }, { Localizer2.GetLocalizedString("2677"), Localizer2.GetLocalizedString("6513") } };
		// The dictionary ignores case, and indexer assignment lets a later pair overwrite an
		// earlier pair with a matching key, so duplicate keys never throw.
		this.unitDescriptions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		int length = strArray.GetLength(0);
		for (int i = 0; i < length; i++)
		{
			this.unitDescriptions[strArray[i, 0]] = strArray[i, 1];
		}
	}

	private void FormAttribute_FormClosing(object sender, FormClosingEventArgs e)
	{
		// The five settings are written under the General section with the same names read on
		// load. The print dialog and the hidden copy chart are disposed here because they are not
		// part of components.
		AppHelpers.WriteRegistryInt(null, "General", "Distribution group", barGroup.TrackBarElement.Value);
		AppHelpers.WriteRegistryObject(null, "General", "Show statistics", chkShowStatistics.Checked);
		AppHelpers.WriteRegistryInt(null, "General", "Bell Type", this.cmbGraph.SelectedIndex());
		AppHelpers.WriteRegistryInt(null, "General", "Pie Type", this.cmbPie.SelectedIndex());
		AppHelpers.WriteRegistryInt(null, "General", "Bell Color", barColor.ToArgb());
		if (this.printDialog != null) {
			this.printDialog.Dispose();
			this.printDialog = null;
		}
		if (this.copyGraph != null) {
			this.copyGraph.Dispose();
		}
	}

	private void barGroup_ValueChanged(object sender, System.EventArgs e)
	{
		// Shows the new group count next to the bar. The redraw happens only if a single leaf is
		// selected.
		this.lblValue.Text = this.barGroup.TrackBarElement.Value.ToString() ?? "";
		this.RefreshChart();
	}

	private void attributeTree_ItemNotify(object sender, NLightUIItemNotifyData notifyData)
	{
		// Only notify code 11 leads to a node selection; other tree notifications are ignored.
		if (notifyData.NotifyCode == 11)
		{
			this.SelectNode((Nevron.UI.WinForm.Controls.NTreeNode)notifyData.Sender);
		}
	}

	private void LoadLayerNodes()
	{
		// Model layers come first, then the other vector layers. The first node is charted by a
		// direct SelectNode call, and the tree's ItemNotify handler is attached only afterwards.
		this.AddModelLayers();
		this.AddOtherLayers();
		if (attributeTree.Nodes.Count > 0)
		{
			this.SelectNode(attributeTree.Nodes[0]);
			this.attributeTree.Nodes[0].Selected = true;
		}
		attributeTree.ItemNotify += new NLightUIItemNotifyEventHandler(attributeTree_ItemNotify);
	}

	private void AddOtherLayers()
	{
		// Takes map layers that are not among the model's known names, are not pixel layers, have
		// a non-empty path and contain at least one shape. Each such layer is cast to a vector
		// layer and added only if AddFieldNodes found a field. The Tag keeps the layer name, which
		// LoadLayerValues uses to fetch the layer again.
		for (int i = 0; i < this.formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_Layer tgis_Layer = (TGIS_Layer)this.formMain.tgis_ViewerWnd_0.Items.get_Items(i);
			if (!this.formMain.IsKnownLayerName(tgis_Layer.Name) && !(tgis_Layer is TGIS_LayerPixel) && !string.IsNullOrEmpty(tgis_Layer.Path))
			{
				TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)tgis_Layer;
				if (tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld()) != null)
				{
					Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = new Nevron.UI.WinForm.Controls.NTreeNode();
					nTreeNode.Text = tgis_LayerVector.Name;
					nTreeNode.Tag = tgis_LayerVector.Name;
					if (this.AddFieldNodes(tgis_LayerVector, nTreeNode))
					{
						attributeTree.Nodes.Add(nTreeNode);
					}
				}
			}
		}
	}

	private void AddModelLayers()
	{
		// Model layers are looked up by name, and missing or empty layers are skipped. The node
		// text is the display name, while the Tag keeps the real layer name for later lookups.
		string[] strArray = this.formMain.GetLayerNames();
		for (int i = 0; i < strArray.Length; i++)
		{
			TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(strArray[i]);
			if (tgis_LayerVector != null && tgis_LayerVector.FindFirst(TGIS_Utils.GisWholeWorld()) != null)
			{
				string displayName = this.formMain.GetLayerDisplayName(tgis_LayerVector);
				Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = new Nevron.UI.WinForm.Controls.NTreeNode();
				nTreeNode.Text = displayName;
				nTreeNode.Tag = tgis_LayerVector.Name;
				if (this.AddFieldNodes(tgis_LayerVector, nTreeNode))
				{
					attributeTree.Nodes.Add(nTreeNode);
				}
			}
		}
	}

	private bool AddFieldNodes(TGIS_LayerVector layer, Nevron.UI.WinForm.Controls.NTreeNode layerNode)
	{
		Nevron.UI.WinForm.Controls.NTreeNode item;
		List<Nevron.UI.WinForm.Controls.NTreeNode> fieldNodes = new List<Nevron.UI.WinForm.Controls.NTreeNode>();
		TGIS_FieldInfo fieldInfo;
		bool hasFields = false;
		string value;

		Dictionary<string, TGIS_FieldInfo> fieldInfos = null;
		Dictionary<string, string> fieldNames;
		Dictionary<string, string> fieldUnits;
		// Known layers get caption-to-field mappings and units. Other layers get empty maps, so
		// all of their fields are listed under raw names in the second loop.
		this.GetFieldMappings(layer, out fieldNames, out fieldUnits);
		fieldInfos = this.GetFieldInfos(layer);
		// Mapped fields come first, in mapping order, labelled with their caption and unit
		// description. Each field found is removed from fieldInfos, so the next loop adds only
		// fields without a mapping. Mappings whose field is absent or deleted are skipped.
		foreach (KeyValuePair<string, string> mapping in fieldNames)
		{
			value = mapping.Value;
			if (fieldInfos.ContainsKey(value))
			{
				fieldInfos.TryGetValue(value, out fieldInfo);
				item = this.CreateFieldNode(mapping.Key, fieldInfo, this.GetUnitDescription(fieldUnits, mapping.Key));
				fieldNodes.Add(item);
				hasFields = true;
				fieldInfos.Remove(mapping.Value);
			}
		}
		foreach (KeyValuePair<string, TGIS_FieldInfo> keyValuePair in fieldInfos)
		{
			fieldInfo = keyValuePair.Value;
			item = this.CreateFieldNode(fieldInfo.Name, fieldInfo, null);
			fieldNodes.Add(item);
			hasFields = true;
		}
		// For the SWMM engine, layer type 0 moves one subcatchment field after another, and other
		// enabled layer types rename and move the rim elevation field. The reordering happens on
		// the list before the nodes are added to the layer node.
		if (this.formMain.IsSwmmEngine())
		{
			int layerType = this.formMain.GetLayerTypeIndex(layer);
			if (layerType == 0)
			{
				this.MoveSecondFieldAfterFirst(fieldNodes);
			}
			else if (this.formMain.IsLayerTypeEnabled(layerType))
			{
				this.RenameAndMoveField(fieldNodes);
			}
		}
		layerNode.Nodes.AddRange(fieldNodes.ToArray());
		return hasFields;
	}

	private void RenameAndMoveField(List<Nevron.UI.WinForm.Controls.NTreeNode> nodes)
	{
		Nevron.UI.WinForm.Controls.NTreeNode item;
		// Both nodes must be found at a position above 0. The rim elevation node, found by its
		// short name, gets its full caption on both the node and the tracker's SeriesName. It is
		// then reinserted after the node for the catalog's junction field 7.
		int num = this.IndexOfNode(nodes, FieldCatalog.GetJunctionFields()[7].CaptionText);
		int num1 = this.IndexOfNode(nodes, FieldCatalog.GetRimElevationDefinition().ShortName);
		if (num > 0 && num1 > 0)
		{
			item = nodes[num1];
			item.Text = FieldCatalog.GetRimElevationDefinition().CaptionText;
			((TimeSeriesTracker)item.Tag).SeriesName = item.Text;
			nodes.RemoveAt(num1);
			nodes.Insert(num + 1, item);
		}
	}

	private void MoveSecondFieldAfterFirst(List<Nevron.UI.WinForm.Controls.NTreeNode> nodes)
	{
		Nevron.UI.WinForm.Controls.NTreeNode item;
		// Moves the node captioned by subcatchment field 51 to just after the node for field 8,
		// when both are found at positions above 0.
		int anchorIndex = this.IndexOfNode(nodes, FieldCatalog.GetSubcatchmentFields()[8].CaptionText);
		int fieldIndex = this.IndexOfNode(nodes, FieldCatalog.GetSubcatchmentFields()[51].CaptionText);
		if (anchorIndex > 0 && fieldIndex > 0)
		{
			item = nodes[fieldIndex];
			nodes.RemoveAt(fieldIndex);
			nodes.Insert(anchorIndex + 1, item);
		}
	}

	private int IndexOfNode(List<Nevron.UI.WinForm.Controls.NTreeNode> nodes, string text)
	{
		// Returns the first position whose text matches ignoring case and surrounding spaces, or
		// -1 when none does.
		text = text?.ToLower();
		for (int i = 0; i < nodes.Count; i++)
		{
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(nodes[i].Text, text))
			{
				continue;
			}
			return i;
		}
		return -1;
	}

	private Dictionary<string, TGIS_FieldInfo> GetFieldInfos(TGIS_LayerVector layer)
	{
		// Deleted fields are skipped. Names are keyed without case, so two live fields whose names
		// differ only in case make Add throw. For known layers, identifier fields are dropped so
		// they never get a node.
		Dictionary<string, TGIS_FieldInfo> strs = new Dictionary<string, TGIS_FieldInfo>(StringComparer.InvariantCultureIgnoreCase);
		for (int i = 0; i < layer.Fields.Count; i++)
		{
			TGIS_FieldInfo item = layer.FieldInfo(i);
			if (item.Deleted)
			{
				continue;
			}
			strs.Add(item.Name, item);
		}
		if (this.formMain.IsKnownLayerName(layer.Name))
		{
			this.RemoveIdentifierFields(strs);
		}
		return strs;
	}

	private void GetFieldMappings(TGIS_LayerVector layer, out Dictionary<string, string> fieldNames, out Dictionary<string, string> fieldUnits)
	{
		// Both maps ignore case and stay empty for layers outside the model's known names. For
		// known layers, the catalog fills in caption-to-field names and, through the layer's name
		// index, the units.
		fieldNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		fieldUnits = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
		if (this.formMain.IsKnownLayerName(layer.Name))
		{
			FieldCatalog.GetLayerFieldNames(layer, ref fieldNames, true);
			FieldCatalog.GetFieldUnits(this.formMain.GetLayerNameIndex(layer.Name), ref fieldUnits);
		}
	}

	private Nevron.UI.WinForm.Controls.NTreeNode CreateFieldNode(string text, TGIS_FieldInfo fieldInfo, string unitsText)
	{
		Nevron.UI.WinForm.Controls.NTreeNode tNode = new Nevron.UI.WinForm.Controls.NTreeNode()
		{
			Text = text
		};
		TimeSeriesTracker tracker;
		// Number and Float fields get a tracker built with true, and their FunctionName carries
		// the unit description used for the X axis label. Every other field type gets a tracker
		// built with false.
		if (fieldInfo.FieldType == TGIS_FieldType.Number || fieldInfo.FieldType == TGIS_FieldType.Float)
		{
			tracker = new TimeSeriesTracker(text, fieldInfo.Name, true);
			tracker.FunctionName = unitsText;
		}
		else
		{
			tracker = new TimeSeriesTracker(text, fieldInfo.Name, false);
		}
		tNode.Tag = tracker;
		return tNode;
	}

	private void RemoveIdentifierFields(Dictionary<string, TGIS_FieldInfo> fields)
	{
		// Removes the name, description, inlet and outlet node, and coordinate fields when
		// present; the lookups ignore case because the dictionary was built that way.
		if (fields.ContainsKey("Name"))
		{
			fields.Remove("Name");
		}
		if (fields.ContainsKey("Descript"))
		{
			fields.Remove("Descript");
		}
		if (fields.ContainsKey("InletNode"))
		{
			fields.Remove("InletNode");
		}
		if (fields.ContainsKey("OutletNode"))
		{
			fields.Remove("OutletNode");
		}
		if (fields.ContainsKey("X"))
		{
			fields.Remove("X");
		}
		if (fields.ContainsKey("Y"))
		{
			fields.Remove("Y");
		}
	}

	private string GetUnitDescription(Dictionary<string, string> fieldUnits, string key)
	{
		// Returns null when the field has no unit entry. Otherwise it returns the unit's
		// description from unitDescriptions when one exists, or the raw unit text; for example, a
		// unit of "HRS" matches the "hrs" key.
		if (fieldUnits != null && fieldUnits.ContainsKey(key))
		{
			string unit;
			fieldUnits.TryGetValue(key, out unit);
			if (this.unitDescriptions.ContainsKey(unit))
			{
				this.unitDescriptions.TryGetValue(unit, out unit);
			}
			return unit;
		}
		return null;
	}

	private void SelectNode(Nevron.UI.WinForm.Controls.NTreeNode node)
	{
		try
		{
			TimeSeriesTracker tracker;
			if (node == null)
			{
				return;
			}
			// A node tagged with a FileType or FunctionType groups functions rather than fields of
			// a layer, so no layer values are loaded for it here.
			bool isGroupNode = false;
			if (node.Tag is FileType || node.Tag is FunctionType)
			{
				isGroupNode = true;
			}
			Nevron.UI.WinForm.Controls.NTreeNode rElement = node;
			bool i = false;
			// For a leaf, the layer to load is its parent. For a node with children, the first
			// child's tracker sets the state of the controls, the clicked node itself is loaded,
			// and a message later replaces the chart.
			if (node.Nodes.Count == 0)
			{
				rElement = (Nevron.UI.WinForm.Controls.NTreeNode)node.Parent;
			}
			else
			{
				node = node.Nodes[0];
				i = true;
			}
			if (node.Tag is TimeSeriesTracker)
			{
				tracker = (TimeSeriesTracker)node.Tag;
				// All fields of a layer are read in one pass the first time any of them is needed.
				// LoadLayerValues sets NeedsRefresh, so later selections in the same layer skip
				// the reload; pending function trackers never load through here.
				if (!tracker.NeedsRefresh && !isGroupNode && !tracker.IsPending)
				{
					this.LoadLayerValues(rElement);
				}
				this.UpdateControlStates(tracker.IsAnalyzable);
				UpdateTimeStepPicker(tracker);
				this.UpdateGraphTypeControls();
			}
			// Only a leaf is charted; a parent node shows a localized message and disables Print
			// and Copy.
			if (!i)
			{
				this.ShowChart(node);
				return;
			}
			this.ShowErrorText(Localizer2.GetLocalizedString("6522"));
			this.btnPrint.Enabled = false;
			this.btnCopy.Enabled = false;
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
	}

	private void UpdateTimeStepPicker(TimeSeriesTracker tracker)
	{
		// Loads the first location of the source function at the tracker's current step. If the
		// picker needs more room it grows, and the form widens by how far the picker plus 6 pixels
		// would pass Print's left edge: a picker right edge of 700, panel X of 12 and Print X of
		// 619 give 99 pixels. MinimumSize then rises to the new width so the form cannot shrink
		// back over the picker.
		if (tracker != null && tracker.IsPending)
		{
			this.timeStepPicker1.LoadSeries(tracker.SourceFunction?.Locations[0], tracker.CurrentIndex);
			int width = this.timeStepPicker1.GetPreferredWidth();
			if (timeStepPicker1.Width < width)
			{
				timeStepPicker1.Width = width;

				width = this.timeStepPicker1.Bounds.Right + 6 + pnlMain.Location.X - btnPrint.Location.X;
				if (width > 0)
				{
					Width += width;
				}
				if (this.Width > this.MinimumSize.Width)
				{
					this.MinimumSize = new Size(this.Width, this.MinimumSize.Height);
				}
			}
		}
	}

	private void UpdateControlStates(bool isNumeric)
	{
		// Numeric fields show the graph combo, color, statistics box and picker; text fields show
		// the pie combo instead, in the same spot. Grouping is enabled only for numeric fields
		// outside percentile mode, because percentile charts use every value rather than bins.
		bool isPercentile = this.cmbGraph.SelectedIndex() == 3;
		System.Windows.Forms.Label label = this.lblGroup;
		bool groupingEnabled = isNumeric && !isPercentile;
		bool flag2 = groupingEnabled;
		this.barGroup.Enabled = flag2;
		bool enabled = flag2;
		this.lblValue.Enabled = flag2;
		label.Enabled = enabled;
		this.cmbGraph.Visible = isNumeric;
		this.cmbGraph.Enabled = isNumeric;
		this.btnColor.Enabled = isNumeric;
		this.chkShowStatistics.Enabled = isNumeric;
		this.timeStepPicker1.Enabled = isNumeric;
		this.cmbPie.Visible = !isNumeric;
		this.cmbPie.Enabled = !isNumeric;
	}

	private void ShowErrorText(string message)
	{
		// Hides both charts and centers the message horizontally over the graph, keeping the
		// label's vertical position from LayoutControls.
		this.pieChart.Visible = false;
		this.graph.Visible = false;
		this.lblError.Text = message;
		this.lblError.Location = new System.Drawing.Point((this.graph.Width - this.lblError.Width) / 2 + this.graph.Location.X, this.lblError.Location.Y);
		this.lblError.Visible = true;
	}

	private void LoadLayerValues(Nevron.UI.WinForm.Controls.NTreeNode layerNode)
	{
		try
		{
			// Function group nodes carry no layer, so they return before any work is done; the
			// wait cursor is reset in finally in every case.
			AppHelpers.ShowWaitCursor();

			if (layerNode.Tag is FunctionType)
			{
				return;
			}
			TGIS_LayerVector tgis_LayerVector;
			string layerName = layerNode.Tag.ToString();
			tgis_LayerVector = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(layerName);
			if (tgis_LayerVector == null)
			{
				return;
			}

			TGIS_Shape shape;
			int count, num1;
			double value;
			// The progress bar spans twice the shape count: one step per shape while reading, then
			// one more step per field node while computing statistics, continuing from where the
			// shape loop left k1.
			List<long> shapeIds = AppHelpers.GetAllShapeIds(tgis_LayerVector);
			count = shapeIds.Count;
			this.formMain.SetProgressBar(Localizer2.GetLocalizedString("6523"), count * 2);
			num1 = count;
			int k1 = 0;
			for (; k1 < shapeIds.Count; k1++)
			{
				shape = tgis_LayerVector.GetShape(shapeIds[k1]);
				shape = shape.MakeEditable();
				// Every child of the layer node is expected to hold a TimeSeriesTracker. Numeric
				// trackers store one parsed value per shape, in shape order, and their array is
				// reallocated when the shape count changes. Text values are counted per distinct
				// string in LookupTable; for example, a value found on three shapes ends with a
				// count of 3.
				foreach (Nevron.UI.WinForm.Controls.NTreeNode node in layerNode.Nodes)
				{
					TimeSeriesTracker item = (TimeSeriesTracker)node.Tag;
					item.LocationCount = num1;
					if (item.IsAnalyzable)
					{
						value = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, item.Label));

						if (item.Values == null)
						{
							item.Values = new double[num1];
						}
						else if (item.Values.Length != num1)
						{
							item.Values = new double[num1];
						}
						item.Values[k1] = value;
					}
					else
					{
						layerName = AppHelpers.GetShapeFieldString(shape, item.Label);

						if (item.LookupTable.ContainsKey(layerName))
						{
							item.LookupTable.TryGetValue(layerName, out count);
							count++;
							item.LookupTable.Remove(layerName);
							item.LookupTable.Add(layerName, count);
						}
						else
						{
							item.LookupTable.Add(layerName, 1);
						}
					}
					item.NeedsRefresh = true;
				}
				this.formMain.Step(k1);
			}

			foreach (Nevron.UI.WinForm.Controls.NTreeNode node in layerNode.Nodes)
			{
				TimeSeriesTracker item = (TimeSeriesTracker)node.Tag;
				// Statistics are computed only after every shape has been read, so each tracker
				// sees its complete set of values.
				item.ComputeStatistics();
				k1++;
				this.formMain.Step(k1);
			}

			this.formMain.CloseBar();
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	private void ShowChart(Nevron.UI.WinForm.Controls.NTreeNode node)
	{
		if (node == null)
		{
			return;
		}
		// Numeric trackers get the graph and all others get the pie; nodes without a tracker tag
		// are ignored.
		if (node.Tag is TimeSeriesTracker)
		{
			TimeSeriesTracker item = (TimeSeriesTracker)node.Tag;
			if (item.IsAnalyzable)
			{
				this.ShowGraph(item);
				return;
			}
			this.ShowPieChart(item);
		}
	}

	private void ShowGraph(TimeSeriesTracker tracker)
	{
		// The charts are hidden and the buttons disabled first, so a failed build leaves only the
		// error text on screen.
		this.ClearCharts();
		if (tracker != null && tracker.IsAnalyzable)
		{
			try
			{
				List<float> floats; //x轴数据
				List<float> floats1; //y轴数据
				if (!this.BuildGraphData(tracker, out floats, out floats1))
				{
					return;
				}
				GigaChart.ClearGraphAnnotations(this.graph);
				this.graph.PeData.Subsets = 1;
				this.graph.PeData.Points = floats.Count;
				// Tracks the largest Y while copying the points into the single subset; that value
				// later sets the Y axis maximum.
				float item = floats1[0];
				for (int i = 0; i < floats.Count; i++)
				{
					this.graph.PeData.X[0, i] = floats[i];
					this.graph.PeData.Y[0, i] = floats1[i];
					if (floats1[i] <= item)
					{
						continue;
					}
					item = floats1[i];
				}
				float single;
				// The X axis is widened by one spacing on each side. Step data repeats each X
				// twice (0, 0, 2, 2 and so on for bins of 2), so its spacing comes from the second
				// and third points; other types use the first two, and a single point uses 1. A
				// histogram with min 0, max 10 and 5 groups starts at -1 with spacing 2, so the
				// axis runs from -3 to 13.
				if (this.cmbGraph.SelectedIndex() == 0 && floats.Count > 2)
				{
					single = floats[2] - floats[1];
				}
				else if (floats.Count <= 1)
				{
					single = 1f;
				}
				else
				{
					single = floats[1] - floats[0];
				}
				float item1 = floats[0] - single;
				float single1 = floats[floats.Count - 1] + single;
				this.graph.Visible = true;
				this.btnColor.Enabled = true;
				// The title text changes for percentile mode, which is passed as a flag.
				this.graph.PeString.MainTitle = tracker.BuildDisplayText((this.cmbGraph.SelectedIndex() == 3 ? true : false));
				this.graph.PeString.SubTitle = string.Empty;
				this.SetAxisLabels(tracker);
				// Index 2 uses plot method 6, index 0 uses method 9, and indexes 1 and 3 draw
				// lines.
				if (this.cmbGraph.SelectedIndex() == 2)
				{
					this.graph.PePlot.Method = (SGraphPlottingMethod)6;
				}
				else if (this.cmbGraph.SelectedIndex() == 0)
				{
					this.graph.PePlot.Method = (SGraphPlottingMethod)9;
				}
				else
				{
					this.graph.PePlot.Method = SGraphPlottingMethod.Line;
				}
				// ConfigureGraph applies the common style before the manual X range is set and the
				// image is rebuilt. The Y maximum is fixed at 100 for percent, and otherwise is
				// the largest count plus AddAxisMargin.
				this.ConfigureGraph();
				this.graph.PeGrid.Configure.ManualMinX = (double)item1;
				this.graph.PeGrid.Configure.ManualMaxX = (double)single1;
				this.graph.PeFunction.ReinitializeResetImage();
				if (this.cmbGraph.SelectedIndex() == 3)
				{
					this.graph.PeGrid.Configure.ManualMaxY = 100;
				}
				else
				{
					this.graph.PeGrid.Configure.ManualMaxY = this.AddAxisMargin(item);
				}
				this.graph.Refresh();
				// The statistics markers read ManualMaxY, so they must come after it is set.
				this.ShowStatistics(this.graph, tracker, false);
			}
			catch (Exception exception1)
			{
				// Drawing failures are only written to the console; Copy and Print are still
				// enabled afterwards.
				Exception exception = exception1;
				Console.Write(exception.ToString());
			}
			this.btnCopy.Enabled = true;
			this.btnPrint.Enabled = true;
		}
	}

	/// <summary>
	/// 清除
	/// </summary>
	private void ClearCharts()
	{
		// The buttons come back on at the end of ShowGraph or ShowPieChart after drawing, even
		// after a caught exception, but not when building the data fails and an error message is
		// shown.
		this.btnCopy.Enabled = false;
		this.btnPrint.Enabled = false;
		this.pieChart.Visible = false;
		this.graph.Visible = false;
		this.lblError.Text = string.Empty;
	}

	private void SetAxisLabels(TimeSeriesTracker tracker)
	{
		// Percent mode and count modes get different localized Y labels; the X label is the unit
		// description, or empty for fields without units.
		if (this.cmbGraph.SelectedIndex() == 3)
		{
			this.graph.PeString.YAxisLabel = Localizer2.GetLocalizedString("9510");
		}
		else
		{
			this.graph.PeString.YAxisLabel = Localizer2.GetLocalizedString("6526");
		}
		if (string.IsNullOrEmpty(tracker.FunctionName))
		{
			this.graph.PeString.XAxisLabel = "";
			return;
		}
		this.graph.PeString.XAxisLabel = tracker.FunctionName;
	}

	private bool BuildGraphData(TimeSeriesTracker tracker, out List<float> xValues, out List<float> yValues)
	{
		xValues = new List<float>();
		yValues = new List<float>();
		// RefreshValues runs first so the checks below see current values. Percentile mode uses
		// the raw values only. The other modes need a histogram, and mode 0 then turns it into
		// steps, so BuildStepData must follow BuildHistogramData. Each failure shows a localized
		// message with the series name and returns false, as does an empty point list.
		tracker.RefreshValues();
		bool cmbType = this.cmbGraph.SelectedIndex() == 3;
		if (cmbType)
		{
			if (!this.BuildPercentileData(tracker, xValues, yValues))
			{
				this.ShowErrorText(string.Format(Localizer2.GetLocalizedString("6525"), tracker.SeriesName));
				return false;
			}
		}
		else if (tracker.Values.Length == 0)
		{
			this.ShowErrorText(string.Format(Localizer2.GetLocalizedString("6524"), tracker.SeriesName));
			return false;
		}
		else if (!this.BuildHistogramData(tracker, xValues, yValues))
		{
			this.ShowErrorText(string.Format(Localizer2.GetLocalizedString("6525"), tracker.SeriesName));
			return false;
		}
		else if (this.cmbGraph.SelectedIndex() == 0 && !this.BuildStepData(tracker, xValues, yValues))
		{
			this.ShowErrorText(string.Format(Localizer2.GetLocalizedString("6525"), tracker.SeriesName));
			return false;
		}
		return xValues.Count > 0;
	}

	private bool BuildPercentileData(TimeSeriesTracker tracker, List<float> xValues, List<float> yValues)
	{
		if (!tracker.IsAnalyzable || tracker.Values == null || tracker.Values.Length == 0)
		{
			return false;
		}
		for (int i = 0; i < tracker.Values.Length; i++)
		{
			// X holds the absolute values sorted ascending, and Y the percent of values that come
			// before each one. With four values Y is 0, 25, 50 and 75, so the last point never
			// reaches 100.
			xValues.Add((float)Math.Abs(tracker.Values[i]));
		}
		xValues.Sort();
		for (int j = 0; j < xValues.Count; j++)
		{
			float count = (float)(j * 100) / (float)xValues.Count;
			yValues.Add(count);
		}
		return true;
	}

	private void ConfigureGraph()
	{
		// Applies the chart's fixed style on every draw: subset color from barColor, no legend or
		// grid lines, -99999 as the missing-data marker for X and Y, and manual min/max scaling on
		// both axes with Y starting at 0. The main window's grid settings are applied last, after
		// everything set here.
		this.graph.PeConfigure.ImageAdjustLeft = 18;
		this.graph.PeConfigure.ImageAdjustTop = 8;
		this.graph.PeConfigure.ImageAdjustBottom = 8;
		GigaChart.ApplyFontDefaults(this.graph);
		this.graph.PePlot.SubsetColors[0] = this.barColor;
		this.graph.PePlot.SubsetLineTypes[0] = LineType.MediumSolid;
		this.graph.PeLegend.Show = false;
		this.graph.PePlot.DataShadows = DataShadows.None;
		this.graph.PeGrid.LineControl = GridLineControl.None;
		this.graph.PeFont.Fixed = true;
		this.graph.PeFont.FontSize = FontSize.Medium;
		this.graph.PeColor.BitmapGradientMode = true;
		this.graph.PeConfigure.PrepareImages = true;
		this.graph.PeConfigure.BorderTypes = TABorder.SingleLine;
		this.graph.PeColor.QuickStyle = QuickStyle.LightInset;
		this.graph.PeColor.Text = Color.Black;
		this.graph.PeData.NullDataValueX = -99999;
		this.graph.PeData.NullDataValue = -99999;
		this.graph.PeData.ScaleForXData = 0;
		this.graph.PeData.AutoScaleData = true;
		this.graph.PePlot.Option.AllowDataLabels = (AllowDataLabels)2;
		this.graph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
		this.graph.PeGrid.Configure.ManualMinY = 0;
		this.graph.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
		this.graph.PeColor.GridBold = true;
		this.graph.PeColor.GridBands = false;
		GigaChart.ApplyStandardRendering(this.graph);
		this.graph.PeUserInterface.Allow.Popup = false;
		this.formMain.Graph.ApplyGridSettings(this.graph);
	}

	private void ShowPieChart(TimeSeriesTracker tracker)
	{
		this.ClearCharts();
		if (tracker != null && !tracker.IsAnalyzable)
		{
			try
			{
				// An empty lookup table means no text values were read for this field.
				if (tracker.LookupTable.Count == 0)
				{
					this.ShowErrorText(string.Format(Localizer2.GetLocalizedString("6524"), tracker.SeriesName));
					return;
				}
				else
				{
					int sliceCount;
					string otherLabel;
					Dictionary<string, int> slices = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
					bool flag = true;
					bool hasOther = false;
					int otherCount = 0;
					// Categories holding at most 4% of all locations go into one combined slice.
					// With 100 locations, a category of 4 is merged and a category of 5 gets its
					// own slice. The slice dictionary ignores case, so categories that differ only
					// in case are added together.
					foreach (KeyValuePair<string, int> keyValuePair in tracker.LookupTable)
					{
						if ((double)keyValuePair.Value * 1 / (double)tracker.LocationCount <= 0.04)
						{
							hasOther = true;
							otherCount = otherCount + keyValuePair.Value;
						}
						else
						{
							flag = false;
							sliceCount = keyValuePair.Value;
							if (slices.ContainsKey(keyValuePair.Key))
							{
								slices.TryGetValue(keyValuePair.Key, out sliceCount);
								sliceCount = sliceCount + keyValuePair.Value;
								slices.Remove(keyValuePair.Key);
							}
							slices.Add(keyValuePair.Key, sliceCount);
						}
					}
					otherLabel = Localizer2.GetLocalizedString("6527");
					// If a real category already carries the localized label of the combined
					// slice, its count is merged into that slice.
					if (hasOther)
					{
						if (slices.ContainsKey(otherLabel))
						{
							slices.TryGetValue(otherLabel, out sliceCount);
							otherCount = otherCount + sliceCount;
							slices.Remove(otherLabel);
						}
						slices.Add(otherLabel, otherCount);
					}
					// When no category passes 4%, or more than 50 slices remain, a message is
					// shown instead of a pie.
					if (flag)
					{
						this.ShowErrorText(string.Format(Localizer2.GetLocalizedString("6528"), tracker.SeriesName));
						return;
					}
					else if (slices.Count > 50)
					{
						this.ShowErrorText(string.Format(Localizer2.GetLocalizedString("6529"), tracker.SeriesName));
						return;
					}
					else
					{
						this.pieChart.PeData.Subsets = 1;
						this.pieChart.PeData.Points = slices.Count;
						sliceCount = 0;
						colorIndex = 0;
						foreach (KeyValuePair<string, int> keyValuePair1 in slices)
						{
							this.pieChart.PeData.X[0, sliceCount] = (float)keyValuePair1.Value;
							otherLabel = keyValuePair1.Key;
							// Labels longer than 255 characters are cut to their first 10
							// characters plus an ellipsis.
							if (otherLabel.Length > 255)
							{
								otherLabel = otherLabel.Substring(0, 10) + "...";
							}
							this.pieChart.PeString.PointLabels[sliceCount] = otherLabel;
							this.pieChart.PeColor.SubsetColors[sliceCount] = this.NextPieColor();
							sliceCount++;
						}
						this.pieChart.PeString.SubsetLabels[0] = tracker.SeriesName;
						this.pieChart.PeString.MainTitle = tracker.SeriesName;
						// Combo index 0 selects the shaded style.
						FormAttribute.ConfigurePieStyle(this.pieChart, (this.cmbPie.SelectedIndex() == 0 ? true : false));
						this.pieChart.Visible = true;
						this.pieChart.PeFunction.ReinitializeResetImage();
						this.pieChart.Refresh();
					}
				}
			}
			catch (Exception exception1)
			{
				Exception exception = exception1;
				Console.Write(exception.ToString());
				// After a drawing failure the pie control is reset and the exception is written to
				// the console.
				this.pieChart.PeFunction.Reset();
			}
			this.btnCopy.Enabled = true;
			this.btnPrint.Enabled = true;
		}
	}

	internal static void ConfigurePieStyle(Gigasoft.ProEssentials.Pepco pieGraph, bool shaded)
	{
		// Static so other forms can style a pie the same way. shaded selects three-dimensional
		// shadows with gradient style 0; otherwise there are no shadows and gradient style 3 is
		// used. All other settings are the same for both styles.
		pieGraph.PeString.SubTitle = string.Empty;
		pieGraph.PeConfigure.BorderTypes = TABorder.DropShadow;
		pieGraph.PeColor.GraphBackground = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		pieGraph.PeColor.Text = Color.Black;
		pieGraph.PeFonts.MainTitle.Font = "Arial";
		pieGraph.PeFonts.SubTitle.Font = "Arial";
		pieGraph.PeFonts.Label.Font = "Arial";
		pieGraph.PeUserInterface.Allow.FocalRect = false;
		pieGraph.PeData.Precision = DataPrecision.OneDecimal;
		pieGraph.PePlot.GroupingPercent = (GroupingPercent)4;
		if (shaded)
		{
			pieGraph.PePlot.DataShadows = DataShadows.ThreeDimensional;
			pieGraph.PePlot.GradientStyle = (PieGradientStyle)0;
		}
		else
		{
			pieGraph.PePlot.DataShadows = DataShadows.None;
			pieGraph.PePlot.GradientStyle = (PieGradientStyle)3;
		}
		pieGraph.PePlot.Show3DShadow = false;
		pieGraph.PeUserInterface.AutoExplode = (AutoExplode)1;
		pieGraph.PeConfigure.PrepareImages = true;
		pieGraph.PeConfigure.CacheBmp = true;
		pieGraph.PeFonts.FontSize = FontSize.Medium;
		pieGraph.PeFonts.Fixed = true;
		pieGraph.PeFonts.SizeGlobalCntl = 1f;
		pieGraph.PeConfigure.RenderEngine = (RenderEngine)2;
		pieGraph.PeConfigure.AntiAliasGraphics = true;
		pieGraph.PeConfigure.AntiAliasText = true;
		pieGraph.PeColor.BitmapGradientMode = true;
		pieGraph.PeConfigure.TextShadows = (TextShadows)1;
		pieGraph.PeSpecial.DpiX = 600;
		pieGraph.PeSpecial.DpiY = 600;
		pieGraph.PeUserInterface.Allow.Popup = false;
	}

	private Color NextPieColor()
	{
		Color blue = Color.Blue;
		try
		{
			// Cycles through the default palette and wraps to the first color after the last; blue
			// is returned if reading the palette throws.
			if (this.colorIndex < 0 || this.colorIndex >= AppHelpers.DefaultColors().Length)
			{
				this.colorIndex = 0;
			}
			blue = AppHelpers.DefaultColors()[this.colorIndex];
			this.colorIndex++;
		}
		catch
		{
		}
		return blue;
	}

	private void btnCopy_Click(object sender, EventArgs e)
	{
		// When the realtime run manager's method_0 returns true, its help is shown and nothing is
		// copied; btnPrint_Click makes the same check.
		if (formMain.GetRealtimeRunManager().method_0())
		{
			formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}

		// The hidden copy chart is built once. Its size comes from the on-screen graph's image DPI
		// and is also reused for pie copies.
		if (this.copyGraph == null)
		{
			this.copyGraph = FormAttribute.CreateHiddenControl<Gigasoft.ProEssentials.Pesgo>();
			int width;
			int height;
			FormAttribute.GetCopyImageSize(this.graph.PeFunction, out width, out height);
			this.copyGraph.Size = new Size(width, height);
		}
		if (this.graph.Visible)
		{
			// Graph copies need the selected tracker to redraw the statistics with the copy marker
			// types; without exactly one selected node, nothing is copied.
			Nevron.UI.WinForm.Controls.NTreeNode nTreeNode1 = this.GetSelectedNode();
			if (nTreeNode1 == null)
			{
				return;
			}
			TimeSeriesTracker tag = (TimeSeriesTracker)nTreeNode1.Tag;
			// CopyGraphTo already puts an image on the clipboard; the statistics are then redrawn
			// on the copy, and its bitmap replaces that image.
			this.CopyGraphTo(this.graph, this.copyGraph);
			this.ShowStatistics(this.copyGraph, tag, true);
			this.copyGraph.PeFunction.Image.BitmapToClipboard(this.copyGraph.Width, this.copyGraph.Height);
			return;
		}
		else if (this.pieChart.Visible)
		{
			// The pie is copied from the visible control. A white background and a fourfold font
			// scale apply only while the bitmap is made, then the palette background and a scale
			// of 1 are restored.
			this.pieChart.BackColor = System.Drawing.Color.White;
			this.pieChart.PeColor.GraphBackground = System.Drawing.Color.White;
			this.pieChart.PeFonts.SizeGlobalCntl = 4f;
			this.pieChart.PeFunction.Image.BitmapToClipboard(this.copyGraph.Width, this.copyGraph.Height);
			this.pieChart.PeFonts.SizeGlobalCntl = (float)1;
			this.pieChart.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
			this.pieChart.PeColor.GraphBackground = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		}
	}

	private void CopyGraphTo(Pesgo source, Pesgo target)
	{
		// Clones the chart's settings and data through a saved stream, then applies a white desk,
		// larger points and fourfold fonts for a larger image.
		var memoryStream = source.PeFunction.SaveObjectToStream();
		target.PeFunction.LoadObjectFromStream(memoryStream);
		target.PeColor.Desk = Color.White;
		target.PePlot.PointSize = (PointSize)2;
		target.PeFont.SizeGlobalCntl = 4f;
		target.PeFunction.ReinitializeResetImage();
		target.Refresh();
		target.PeFunction.Image.BitmapToClipboard(target.Width, target.Height);
	}

	private Nevron.UI.WinForm.Controls.NTreeNode GetSelectedNode()
	{
		Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = null;
		// Returns a node only when exactly one is selected. Zero or several selected nodes give
		// null, which makes RefreshChart, copying and time-step handling do nothing.
		if (attributeTree.SelectedNodes.Length == 1)
		{
			nTreeNode = attributeTree.SelectedNodes[0];
		}
		return nTreeNode;
	}

	private TimeSeriesTracker GetSelectedTracker()
	{
		Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = this.GetSelectedNode();
		if (nTreeNode != null && nTreeNode.Tag is TimeSeriesTracker)
		{
			return (TimeSeriesTracker)(nTreeNode.Tag);
		}
		return null;
	}

	private void btnPrint_Click(object sender, EventArgs e)
	{
		try
		{
			if (formMain.GetRealtimeRunManager().method_0())
			{
				formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			if (!this.graph.Visible && !this.pieChart.Visible)
			{
				return;
			}
			if (this.printDialog == null)
			{
				this.printDialog = new Dialog0(true);
			}
			// The chart's background is white only while the print dialog is open and returns to
			// the palette color afterwards. The dialog is created once and reused.
			if (this.graph.Visible)
			{
				this.graph.BackColor = System.Drawing.Color.White;
				this.printDialog.SetPesgoControl(this.graph);
			}
			else if (this.pieChart.Visible)
			{
				this.pieChart.BackColor = System.Drawing.Color.White;
				this.pieChart.PeColor.GraphBackground = System.Drawing.Color.White;
				this.printDialog.SetPepcoControl(this.pieChart);
			}
			this.printDialog.ShowDialog();
			if (this.graph.Visible)
			{
				this.graph.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
				this.graph.Refresh();
				return;
			}
			else if (this.pieChart.Visible)
			{
				this.pieChart.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
				this.pieChart.PeColor.GraphBackground = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
				this.pieChart.Refresh();
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private bool BuildStepData(TimeSeriesTracker tracker, List<float> xValues, List<float> yValues)
	{
		if (!tracker.IsAnalyzable || tracker.Values == null || tracker.Values.Length == 0)
		{
			return false;
		}
		// Rebuilds the lists from the histogram points already in them, turning those points into
		// a stepped outline.
		float[] array = xValues.ToArray();
		float[] array1 = yValues.ToArray();
		xValues.Clear();
		yValues.Clear();
		// When every value is equal, the histogram has three points (min-1, min and min+1, with
		// counts 0, n and 0). The steps then form a box: up at min-1, across at height n, and down
		// at min+1.
		if (tracker.MinValue == tracker.MaxValue)
		{
			xValues.Add(array[0]);
			yValues.Add((float)0);
			xValues.Add(array[0]);
			yValues.Add(array1[1]);
			int lastIndex = array.Length - 1;
			xValues.Add(array[lastIndex]);
			yValues.Add(array1[1]);
			xValues.Add(array[lastIndex]);
			yValues.Add((float)0);
		}
		else
		{
			// Otherwise the histogram has groups + 2 points, and each pair of neighbours becomes a
			// vertical jump at a bin edge, starting at the minimum and stepping by the bin width.
			// With min 0, max 10 and 5 groups, the edges are 0, 2 and so on up to 10, each with
			// two points; the first rises from 0 and the last falls back to 0.
			float binWidth = (float)(tracker.MaxValue - tracker.MinValue) / barGroup.TrackBarElement.Value;
			float item = (float)tracker.MinValue;
			for (int i = 0; i < array.Length - 1; i++)
			{
				xValues.Add(item);
				yValues.Add(array1[i]);
				xValues.Add(item);
				yValues.Add(array1[i + 1]);
				item = item + binWidth;
			}
		}
		return true;
	}

	private bool BuildHistogramData(TimeSeriesTracker tracker, List<float> xValues, List<float> yValues)
	{
		if (!tracker.IsAnalyzable || tracker.Values == null || tracker.Values.Length == 0)
		{
			return false;
		}
		// Equal values give a single spike: 0 at min-1, the location count at min, and 0 at min+1.
		if (tracker.MinValue == tracker.MaxValue)
		{
			float single = (float)tracker.MinValue;
			xValues.Add(single - (float)1);
			yValues.Add((float)0);
			xValues.Add(single);
			yValues.Add((float)tracker.LocationCount);
			xValues.Add(single + (float)1);
			yValues.Add((float)0);
		}
		else
		{
			// Bins split the range evenly. X values are bin centers, with a zero point half a bin
			// before the first bin and after the last. With min 0, max 10 and 5 groups, the width
			// is 2 and X is -1, 1, 3, 5, 7, 9, 11; bin 1 counts values up to 2, bin 2 values up to
			// 4, and so on.
			int scanStart = 0;
			int groups = barGroup.TrackBarElement.Value;
			int binLimit = groups + 1;
			double binWidth = (tracker.MaxValue - tracker.MinValue) / barGroup.TrackBarElement.Value;
			double binCenter = tracker.MinValue - binWidth / 2;
			xValues.Add((float)binCenter);
			yValues.Add((float)0);
			double binUpperEdge = tracker.MinValue;
			for (int i = 1; i < binLimit; i++)
			{
				binCenter = binCenter + binWidth;
				binUpperEdge = binUpperEdge + binWidth;
				int binCount = 0;
				int valueIndex = scanStart;
				// The scan only moves forward from scanStart, so the counts are correct only when
				// Values is in ascending order.
				while (valueIndex < tracker.Values.Length)
				{
					if (!(tracker.Values[valueIndex] <= binUpperEdge))
					{
						scanStart = valueIndex;
						break;
					}
					binCount++;
					valueIndex++;
				}
				xValues.Add((float)binCenter);
				// The last bin takes every value not yet counted, so values that land just above
				// the final edge through rounding are still counted.
				if (i == groups)
				{
					binCount = tracker.Values.Length - scanStart;
				}
				yValues.Add((float)binCount);
			}
			binCenter = binCenter + binWidth;
			xValues.Add((float)binCenter);
			yValues.Add((float)0);
		}
		return true;
	}

	private void ShowStatistics(Pesgo target, TimeSeriesTracker tracker, bool forCopy)
	{
		// Statistics are drawn only when the box is checked and the chart is not in percentile
		// mode.
		if (this.chkShowStatistics.Checked)
		{
			if (this.cmbGraph.SelectedIndex() != 3)
			{
				target.PeAnnotation.Show = true;
				target.PeAnnotation.Graph.Show = true;
				target.PeGrid.WorkingAxis = 0;
				int item = 0;
				// Four annotation points are written: the mean at the top and then the bottom of
				// the Y range in red, and the median the same way in blue, so each pair shares an
				// X value. The top point's type differs between the screen chart (38) and the copy
				// (43).
				target.PeAnnotation.Graph.Axis[0] = 0;
				target.PeAnnotation.Graph.X[item] = tracker.MeanValue;
				target.PeAnnotation.Graph.Y[item] = target.PeGrid.Configure.ManualMaxY;
				if (forCopy)
				{
					target.PeAnnotation.Graph.Type[item] = 43;
				}
				else
				{
					target.PeAnnotation.Graph.Type[item] = 38;
				}

				string meanText = Localizer2.GetLocalizedString("4734");
				// The mean's text prefix is always the opposite of the median's, chosen by
				// comparing the two values, so the two labels sit on opposite sides.
				if (tracker.MeanValue >= tracker.MedianValue)
				{
					target.PeAnnotation.Graph.Text[item] = "|L" + meanText;
				}
				else
				{
					target.PeAnnotation.Graph.Text[item] = "|R" + meanText;
				}
				target.PeAnnotation.Graph.Color[item] = System.Drawing.Color.Red;
				item++;
				target.PeAnnotation.Graph.Axis[item] = 0;
				target.PeAnnotation.Graph.X[item] = tracker.MeanValue;
				target.PeAnnotation.Graph.Y[item] = target.PeGrid.Configure.ManualMinY;
				target.PeAnnotation.Graph.Type[item] = 45;
				target.PeAnnotation.Graph.Text[item] = "";
				target.PeAnnotation.Graph.Color[item] = System.Drawing.Color.Red;
				item++;
				target.PeAnnotation.Graph.Axis[item] = 0;
				target.PeAnnotation.Graph.X[item] = tracker.MedianValue;
				target.PeAnnotation.Graph.Y[item] = target.PeGrid.Configure.ManualMaxY;
				if (forCopy)
				{
					target.PeAnnotation.Graph.Type[item] = 43;
				}
				else
				{
					target.PeAnnotation.Graph.Type[item] = 38;
				}

				meanText = Localizer2.GetLocalizedString("6530");
				if (tracker.MeanValue >= tracker.MedianValue)
				{
					target.PeAnnotation.Graph.Text[item] = "|R" + meanText;
				}
				else
				{
					target.PeAnnotation.Graph.Text[item] = "|L" + meanText;
				}
				target.PeAnnotation.Graph.Color[item] = System.Drawing.Color.Blue;
				item++;
				target.PeAnnotation.Graph.Axis[item] = 0;
				target.PeAnnotation.Graph.X[item] = tracker.MedianValue;
				target.PeAnnotation.Graph.Y[item] = target.PeGrid.Configure.ManualMinY;
				target.PeAnnotation.Graph.Type[item] = 45;
				target.PeAnnotation.Graph.Text[item] = "";
				target.PeAnnotation.Graph.Color[item] = System.Drawing.Color.Blue;

				// The table has two columns: the localized labels, and the minimum, maximum, mean,
				// median and standard deviation as default ToString text.
				string minLabel = Localizer2.GetLocalizedString("4823");
				string maxLabel = Localizer2.GetLocalizedString("5305") + AppConstants.ColonSeparator();
				string meanLabel = Localizer2.GetLocalizedString("4734") + AppConstants.ColonSeparator();
				string medianLabel = Localizer2.GetLocalizedString("6530") + AppConstants.ColonSeparator();
				string stdDevLabel = Localizer2.GetLocalizedString("6489");
				List<string>[] lists = new List<string>[2];
				lists[0] = new List<string>();
				lists[0].AddRange(new string[] { minLabel, maxLabel, meanLabel, medianLabel, stdDevLabel });
				List<string> strs = new List<string>();
				lists[1] = strs;
				strs.AddRange(new string[] { tracker.MinValue.ToString(), tracker.MaxValue.ToString(), tracker.MeanValue.ToString(), tracker.MedianValue.ToString(), tracker.StdDeviation.ToString() });
				this.AddStatisticsTable(target, lists, 0, tracker.MeanValue, tracker.MedianValue);
				return;
			}
		}
		// With statistics off, or in percentile mode, all annotations and the table are hidden.
		target.PeAnnotation.Show = false;
		target.PeAnnotation.Graph.Show = false;
		target.PeAnnotation.Table.Show = false;
		target.Refresh();
	}

	private void AddStatisticsTable(Pesgo target, List<string>[] columns, int subset, double meanValue, double medianValue)
	{
		// Needs at least one column with rows. Column 0 gives the row count, and every column must
		// have that many entries.
		if (columns == null || columns.Length == 0 || columns[0] == null)
		{
			return;
		}
		int count = columns[0].Count;
		if (count == 0)
		{
			return;
		}
		target.PeAnnotation.Table.Working = 0;
		target.PeAnnotation.Table.Rows = count;
		target.PeAnnotation.Table.Columns = columns.Length;
		target.PeAnnotation.Table.TextSize = 85;
		target.PeAnnotation.Table.ForeColor = System.Drawing.Color.Gray;
		for (int i = 0; i < count; i++)
		{
			for (int j = 0; j < columns.Length; j++)
			{
				target.PeAnnotation.Table.Text[i, j] = columns[j][i];
				target.PeAnnotation.Table.Color[i, j] = System.Drawing.Color.Black;
			}
		}
		target.PeAnnotation.Table.Show = true;
		target.PeAnnotation.Table.BackColor = System.Drawing.Color.White;
		target.PeAnnotation.Table.GradientStyle = PlotGradientStyle.NoGradient;
		target.PeAnnotation.Table.BevelStyle = BevelStyle.None;
		target.PeAnnotation.Table.Border = TABorder.SingleLine;
		target.PeAnnotation.Table.Location = (SGraphTALocation)16;
		// The image is rebuilt so GetRectAxis returns the current plot area. The table then goes
		// to its top-left corner with a margin of 6 pixels times the font scale, at least 6; that
		// is 24 pixels for a copy at scale 4.
		target.PeFunction.ReinitializeResetImage();
		Rectangle rectAxis = target.PeFunction.GetRectAxis();
		int sizeGlobalCntl = (int)((float)6 * target.PeFont.SizeGlobalCntl);
		if (sizeGlobalCntl < 6)
		{
			sizeGlobalCntl = 6;
		}
		target.PeAnnotation.Table.X = rectAxis.Left + sizeGlobalCntl;
		target.PeAnnotation.Table.Y = rectAxis.Top + sizeGlobalCntl;
		target.PeAnnotation.Table.Moveable = (TAMoveable)0;
		// Rebuilt again so GetRectTA reflects the table's new position.
		target.PeFunction.ReinitializeResetImage();
		Rectangle rectTA = target.PeAnnotation.Table.GetRectTA();
		bool overlaps = false;
		int pixelX = 0;
		int pixelY = 0;
		double graphX = meanValue;
		double graphY = target.PeData.Y[0, 0];
		// ConvPixelToGraph is called with its last flag set to true, and pixelX and pixelY are
		// then read as the screen position of the given graph point.
		target.PeFunction.ConvPixelToGraph(ref subset, ref pixelX, ref pixelY, ref graphX, ref graphY, false, false, true);
		if (rectTA.Left <= pixelX && pixelX <= rectTA.Right)
		{
			overlaps = true;
		}
		if (!overlaps)
		{
			graphX = medianValue;
			graphY = target.PeData.Y[0, 0];
			target.PeFunction.ConvPixelToGraph(ref subset, ref pixelX, ref pixelY, ref graphX, ref graphY, false, false, true);
			if (rectTA.Left <= pixelX && pixelX <= rectTA.Right)
			{
				overlaps = true;
			}
		}
		// If neither marker's X falls within the table's width, each data point is checked, and
		// the first point inside the table rectangle counts as an overlap.
		if (!overlaps)
		{
			int points = target.PeData.Points;
			int pointIndex = 0;
			while (pointIndex < points)
			{
				graphX = target.PeData.X[0, pointIndex];
				graphY = target.PeData.Y[0, pointIndex];
				target.PeFunction.ConvPixelToGraph(ref subset, ref pixelX, ref pixelY, ref graphX, ref graphY, false, false, true);
				if (!rectTA.Contains(new Point(pixelX, pixelY)))
				{
					pointIndex++;
				}
				else
				{
					overlaps = true;
					break;
				}
			}
		}
		// On any overlap the table moves to the top-right corner with the same margin.
		if (overlaps)
		{
			target.PeAnnotation.Table.X = rectAxis.Right - rectTA.Width - sizeGlobalCntl;
		}
		target.PeAnnotation.Table.HeaderColumn = false;
		target.Refresh();
	}

	private void chkShowStatistics_CheckedChanged(object sender, System.EventArgs e)
	{
		RefreshChart();
	}

	private void RefreshChart()
	{
		Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = this.GetSelectedNode();
		// Only leaves are redrawn; a parent node, or anything other than a single selection,
		// leaves the current display as it is.
		if (nTreeNode != null && nTreeNode.Nodes.Count == 0)
		{
			ShowChart(nTreeNode);
		}
	}

	private void cmbPie_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		this.RefreshChart();
	}

	private void cmbGraph_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		this.UpdateGraphTypeControls();
		this.RefreshChart();
	}

	private void UpdateGraphTypeControls()
	{
		// Runs only while the graph combo is visible, that is, for numeric fields. In percentile
		// mode the picker appears when the selection has time steps, the statistics box is hidden,
		// and grouping is disabled.
		if (this.cmbGraph.Visible)
		{
			this.timeStepPicker1.Visible = this.cmbGraph.SelectedIndex() == 3 && this.HasTimeSteps();
			this.chkShowStatistics.Visible = !(this.cmbGraph.SelectedIndex() == 3);
			System.Windows.Forms.Label label = this.lblGroup;
			bool flag = !(this.cmbGraph.SelectedIndex() == 3);
			bool flag1 = flag;
			this.lblValue.Enabled = flag1;
			this.barGroup.Enabled = flag1;
			label.Enabled = flag1;
		}
	}

	private bool HasTimeSteps()
	{
		// Function files and categories count as having time steps. A tracker has them only while
		// it is pending; no selection or any other tag means none.
		Nevron.UI.WinForm.Controls.NTreeNode nTreeNode = this.GetSelectedNode();
		if (nTreeNode == null)
		{
			return false;
		}
		if (nTreeNode.Tag is FileType)
		{
			return true;
		}
		if (nTreeNode.Tag is FunctionType)
		{
			return true;
		}
		if (!(nTreeNode.Tag is TimeSeriesTracker))
		{
			return false;
		}
		return ((TimeSeriesTracker)nTreeNode.Tag).IsPending;
	}

	private void btnColor_ColorChanged(object sender, System.EventArgs e)
	{
		// Stores the picked color for ConfigureGraph and redraws; the color is saved on close.
		this.barColor = btnColor.GetSelectedColor();
		RefreshChart();
	}

	internal static T CreateHiddenControl<T>() where T : Control, new()
	{
		// Returns a new invisible control with a white background and a fixed 888-pixel square
		// size. Callers resize it as needed, and it is not added to any form here.
		T control = new T();
		control.Location = new System.Drawing.Point(0, 0);
		control.Name = "tmpCopy";
		control.Size = new System.Drawing.Size(888, 888);
		control.TabIndex = 72;
		control.BackColor = System.Drawing.Color.White;
		control.Visible = false;
		return control;
	}

	internal static void GetCopyImageSize(FunctionItems functionItems, out int width, out int height)
	{
		// Uses the image DPI, falling back to the export DPI for any axis whose DPI is 0, for a 9
		// by 6.5 unit image, then enforces at least 1024 by 768. At 96 DPI that gives 864 by 624,
		// which is raised to 1024 by 768; at 300 DPI it gives 2700 by 1950.
		int dpiX = functionItems.Image.DpiX;
		if (dpiX == 0)
		{
			dpiX = functionItems.Image.ExportImageDpi;
		}
		int dpiY = functionItems.Image.DpiY;
		if (dpiY == 0)
		{
			dpiY = functionItems.Image.ExportImageDpi;
		}
		width = 9 * dpiX;
		height = (int)(6.5 * dpiY);
		if (width < 1024)
		{
			width = 1024;
		}
		if (height < 768)
		{
			height = 768;
		}
	}

	protected override void Dispose(bool disposing)
	{
		// Disposes the designer components; printDialog and copyGraph are released in
		// FormAttribute_FormClosing instead.
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout: the charts, buttons and tree sit directly on the form, while the option
	/// controls (grouping bar, combos, color, statistics box and picker) live in pnlMain, which
	/// LayoutControls moves as one block. The constructor, setText and LayoutControls replace the
	/// fixed border and several positions at run time.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
		this.graph = new Gigasoft.ProEssentials.Pesgo();
		this.label1 = new System.Windows.Forms.Label();
		this.attributeTree = new ScrollbarWidthTreeView();
		this.lblError = new System.Windows.Forms.Label();
		this.barGroup = new ClickJumpTrackBar();
		this.lblGroup = new System.Windows.Forms.Label();
		this.lblValue = new System.Windows.Forms.Label();
		this.pieChart = new Gigasoft.ProEssentials.Pepco();
		this.btnCopy = new Nevron.UI.WinForm.Controls.NButton();
		this.btnPrint = new Nevron.UI.WinForm.Controls.NButton();
		this.chkShowStatistics = new Nevron.UI.WinForm.Controls.NCheckBox();
		this.pnlMain = new System.Windows.Forms.Panel();
		this.btnColor = new ShapeColorButton();
		this.cmbPie = new ItemGridControl();
		this.cmbGraph = new ItemGridControl();
		this.timeStepPicker1 = new TimeSeriesPicker();
		((System.ComponentModel.ISupportInitialize)(this.barGroup)).BeginInit();
		this.pnlMain.SuspendLayout();
		this.SuspendLayout();
		// 
		// btnClose
		// 
		this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnClose.Location = new System.Drawing.Point(734, 483);
		this.btnClose.Name = "btnClose";
		this.btnClose.Size = new System.Drawing.Size(75, 23);
		this.btnClose.TabIndex = 8;
		this.btnClose.Text = "&Close";
		// 
		// graph
		// 
		this.graph.BackColor = System.Drawing.Color.White;
		this.graph.Location = new System.Drawing.Point(233, 28);
		this.graph.Name = "graph";
		this.graph.Size = new System.Drawing.Size(576, 443);
		this.graph.TabIndex = 19;
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(9, 9);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(49, 13);
		this.label1.TabIndex = 59;
		this.label1.Text = "Attribute:";
		// 
		// attributeTree
		// 
		this.attributeTree.Location = new System.Drawing.Point(12, 28);
		this.attributeTree.Name = "ntv";
		this.attributeTree.Size = new System.Drawing.Size(215, 445);
		this.attributeTree.TabIndex = 1;
		this.attributeTree.Text = "nTreeViewEx1";
		// 
		// lblError
		// 
		this.lblError.AutoSize = true;
		this.lblError.Location = new System.Drawing.Point(327, 232);
		this.lblError.Name = "lblError";
		this.lblError.Size = new System.Drawing.Size(0, 13);
		this.lblError.TabIndex = 66;
		// 
		// barGroup
		// 
		this.barGroup.Location = new System.Drawing.Point(62, 2);
		this.barGroup.Name = "barGroup";
		this.barGroup.Size = new System.Drawing.Size(150, 23);
		this.barGroup.TabIndex = 2;
		this.barGroup.TrackBarElement.Padding = new Nevron.UI.NPadding(4, 4, 0, 4);
		this.barGroup.TrackBarElement.ThumbSize = new Nevron.GraphicsCore.NSize(9, 16);
		this.barGroup.TrackBarElement.TickInfo = new Nevron.UI.NTickInfo(3, 1, System.Windows.Forms.TickStyle.None);
		// 
		// lblGroup
		// 
		this.lblGroup.AutoSize = true;
		this.lblGroup.Location = new System.Drawing.Point(3, 8);
		this.lblGroup.Name = "lblGroup";
		this.lblGroup.Size = new System.Drawing.Size(58, 13);
		this.lblGroup.TabIndex = 68;
		this.lblGroup.Text = "Groupings:";
		// 
		// lblValue
		// 
		this.lblValue.AutoSize = true;
		this.lblValue.Location = new System.Drawing.Point(209, 8);
		this.lblValue.Name = "lblValue";
		this.lblValue.Size = new System.Drawing.Size(34, 13);
		this.lblValue.TabIndex = 69;
		this.lblValue.Text = "Value";
		// 
		// pieChart
		// 
		this.pieChart.Location = new System.Drawing.Point(290, 28);
		this.pieChart.Name = "pieChart";
		this.pieChart.Size = new System.Drawing.Size(576, 422);
		this.pieChart.TabIndex = 71;
		this.pieChart.Text = "pepco1";
		// 
		// btnCopy
		// 
		this.btnCopy.Location = new System.Drawing.Point(653, 483);
		this.btnCopy.Name = "btnCopy";
		this.btnCopy.Size = new System.Drawing.Size(75, 23);
		this.btnCopy.TabIndex = 7;
		this.btnCopy.Text = "Copy";
		this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
		// 
		// btnPrint
		// 
		this.btnPrint.Location = new System.Drawing.Point(572, 483);
		this.btnPrint.Name = "btnPrint";
		this.btnPrint.Size = new System.Drawing.Size(75, 23);
		this.btnPrint.TabIndex = 6;
		this.btnPrint.Text = "Print...";
		this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
		// 
		// chkShowStatistics
		// 
		this.chkShowStatistics.ButtonProperties.BorderOffset = 2;
		this.chkShowStatistics.Location = new System.Drawing.Point(383, 7);
		this.chkShowStatistics.Name = "chkShowStatistics";
		this.chkShowStatistics.Size = new System.Drawing.Size(124, 17);
		this.chkShowStatistics.TabIndex = 5;
		this.chkShowStatistics.Text = ShowStatisticsKey;
		this.chkShowStatistics.CheckedChanged += new System.EventHandler(this.chkShowStatistics_CheckedChanged);
		// 
		// pnlMain
		// 
		this.pnlMain.Controls.Add(this.timeStepPicker1);
		this.pnlMain.Controls.Add(this.lblGroup);
		this.pnlMain.Controls.Add(this.btnColor);
		this.pnlMain.Controls.Add(this.barGroup);
		this.pnlMain.Controls.Add(this.cmbPie);
		this.pnlMain.Controls.Add(this.lblValue);
		this.pnlMain.Controls.Add(this.cmbGraph);
		this.pnlMain.Controls.Add(this.chkShowStatistics);
		this.pnlMain.Location = new System.Drawing.Point(12, 512);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(815, 40);
		this.pnlMain.TabIndex = 74;
		// 
		// btnColor
		// 
		this.btnColor.ArrowClickOptions = false;
		this.btnColor.ArrowWidth = 14;
		this.btnColor.SetSelectedColor(System.Drawing.Color.Empty);
		this.btnColor.Location = new System.Drawing.Point(340, 4);
		this.btnColor.Name = "btnColor";
		this.btnColor.ShowArrow = false;
		this.btnColor.Size = new System.Drawing.Size(37, 23);
		this.btnColor.TabIndex = 4;
		this.btnColor.AddColorChanged(new System.EventHandler(this.btnColor_ColorChanged));
		// 
		// cmbPie
		// 
		this.cmbPie.IsHighlighted(false);
		this.cmbPie.HighlightColor(System.Drawing.Color.White);
		this.cmbPie.Caption(null);
		this.cmbPie.PopupWidth(88);
		this.cmbPie.IsActive(true);
		this.cmbPie.Location = new System.Drawing.Point(491, 15);
		this.cmbPie.Name = "cmbPie";
		this.cmbPie.Size = new System.Drawing.Size(88, 23);
		this.cmbPie.TabIndex = 4;
		this.cmbPie.SelectedIndexChanged(new System.EventHandler(this.cmbPie_SelectedIndexChanged));
		// 
		// cmbGraph
		// 
		this.cmbGraph.IsHighlighted(false);
		this.cmbGraph.HighlightColor(System.Drawing.Color.White);
		this.cmbGraph.Caption(null);
		this.cmbGraph.PopupWidth(88);
		this.cmbGraph.IsActive(true);
		this.cmbGraph.Location = new System.Drawing.Point(245, 4);
		this.cmbGraph.Name = "cmbGraph";
		this.cmbGraph.Size = new System.Drawing.Size(88, 23);
		this.cmbGraph.TabIndex = 3;
		this.cmbGraph.SelectedIndexChanged(new System.EventHandler(this.cmbGraph_SelectedIndexChanged));
		// 
		// timeStepPicker1
		// 
		this.timeStepPicker1.SetArrowWidth(14);
		this.timeStepPicker1.Location = new System.Drawing.Point(636, 11);
		this.timeStepPicker1.Name = "timeStepPicker1";
		this.timeStepPicker1.Size = new System.Drawing.Size(150, 23);
		this.timeStepPicker1.TabIndex = 70;
		this.timeStepPicker1.Text = "timeStepPicker1";
		this.timeStepPicker1.Series = null;
		this.timeStepPicker1.SelectedIndex = 0;
		// 
		// FormAttribute
		// 
		this.AcceptButton = this.btnClose;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btnClose;
		this.ClientSize = new System.Drawing.Size(868, 588);
		this.Controls.Add(this.btnPrint);
		this.Controls.Add(this.btnCopy);
		this.Controls.Add(this.pieChart);
		this.Controls.Add(this.lblError);
		this.Controls.Add(this.attributeTree);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.graph);
		this.Controls.Add(this.btnClose);
		this.Controls.Add(this.pnlMain);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(818, 600);
		this.Name = "FormAttribute";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "Attribute Distributions";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAttribute_FormClosing);
		this.Load += new System.EventHandler(this.FormAttribute_Load);
		((System.ComponentModel.ISupportInitialize)(this.barGroup)).EndInit();
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
