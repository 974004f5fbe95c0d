/*
 * Computes rim (ground) elevations for nodes in the current vector layer that have no rim, shows
 * them in a grid, and writes them back to the shapes. The first Analyze click runs AnalyzeNodes.
 * It takes invert plus depth where the depth is positive. Otherwise it carries a rim along
 * conduits from the nearest node that has a depth or an outfall rim, using TryInterpolateRim and
 * FindLinkPath. The same button, now relabelled, then runs ApplyResults, which copies the grid's
 * rim or depth column into the layer. The grid rows, rowIndexByNode and computedRims are shared
 * state: later nodes reuse rows and rims found for earlier ones.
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
using PCSWMM.LyrProp;
using TatukGIS.NDK;

/// <summary>
/// The dialog is owned by the main form, and it reads the project network through that form.
/// </summary>
public class FormSetRim : HelpAwareForm
{
	private FormMain formMain;

	/// <summary>
	/// Rims already derived during this analysis, keyed by node id. Values pass through a float
	/// cast, so they keep about seven significant digits. Later path steps and later nodes read
	/// these values instead of recomputing them.
	/// </summary>
	private Dictionary<string, double> computedRims;

	/// <summary>
	/// Search bookkeeping for FindLinkPath: conduit id mapped to the pair that reached it. It is
	/// cleared before every search.
	/// </summary>
	private Dictionary<string, LinkPair> linkPairs;

	private readonly string matchedTitleFormat;

	private readonly string interpolatedTitleFormat;

	private readonly string negativeDepthTitleFormat;

	private readonly string matchedHeaderFormat;

	private readonly string interpolatedHeaderFormat;

	private readonly string negativeDepthHeaderFormat;

	internal string[] legacyColumnHeaders;

	/// <summary>
	/// Grid row of each node that already has a result. Rows are added with Add, so each node gets
	/// at most one row.
	/// </summary>
	private Dictionary<string, int> rowIndexByNode;

	/// <summary>
	/// Report body for nodes whose rim came straight from invert plus a positive depth.
	/// </summary>
	private StringBuilder positiveDepthReport;

	/// <summary>
	/// Report body for rows derived along conduits. It also collects the message for nodes where no
	/// path was found.
	/// </summary>
	private StringBuilder interpolatedReport;

	/// <summary>
	/// Report body for nodes with no positive depth whose rim was resolved. Each line also gives
	/// the depth that follows from it.
	/// </summary>
	private StringBuilder negativeDepthReport;

	/// <summary>
	/// Lookup failures (missing nodes, unresolved conduit ends). It is written to the log after
	/// analysis and appended to the report.
	/// </summary>
	private StringBuilder errorReport;

	private int positiveDepthCount;

	private int interpolatedCount;

	private int negativeDepthCount;

	/// <summary>
	/// Label passed as the format argument to the numeric column headers and the report headers. It
	/// is chosen by the project unit system in the constructor.
	/// </summary>
	private string flagSettingKey;

	/// <summary>
	/// Set on every grid selection change and consumed once by SelectGridShapes when the mouse or
	/// key is released.
	/// </summary>
	private bool selectionChanged;

	/// <summary>
	/// Ten localized headers. Their count sets how many sub-items every grid row gets, so the
	/// indexes 0 to 9 used below are always valid.
	/// </summary>
	private readonly string[] columnHeaders;

	private const int NodeColumn = 0;

	private const int InvertColumn = 1;

	private const int FromNodeColumn = 2;

	private const int RimColumn = 3;

	private const int ChannelDepthColumn = 4;

	private const int DifferenceColumn = 5;

	private const int SlopeColumn = 6;

	private const int LengthColumn = 7;

	private const int selectedIndex = 8;

	private const int PositiveDepthColumn = 9;

	private IContainer components;

	private NButton btnCancel;

	private NButton btnAnalyze;

	private Label label5;

	private Label lblNote;

	private NCheckBox chkSelectedOnly;

	private NButton btnReport;

	private NButton btnCopy;

	private Panel pnlResults;

	private NCheckBox chkCenterSelection;

	private Label lblResults;

	private NCommand optionsPopupCommand;

	private NListView grid;

	private Panel pnlMain;

	private TimedContextMenu contextMenu;

	/// <summary>
	/// Localizes the controls, picks the unit label, and sizes the form around its buttons. The
	/// grid columns are built later, in FormSetRim_Load.
	/// </summary>
	public FormSetRim(FormMain mainForm) : base()
	{
		this.HelpTopic = 85;
		InitializeComponent();

		this.btnCancel.Text = Localizer2.GetLocalizedString("3");
		this.btnAnalyze.Text = Localizer2.GetLocalizedString("6406");
		this.label5.Text = Localizer2.GetLocalizedString("7044");
		this.chkSelectedOnly.Text = Localizer2.GetLocalizedString("1782");
		this.btnReport.Text = Localizer2.GetLocalizedString("1360");
		this.btnCopy.Text = Localizer2.GetLocalizedString("451");
		this.chkCenterSelection.Text = Localizer2.GetLocalizedString("1287");
		this.lblResults.Text = string.Empty;
		this.optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("13");
		this.Text = Localizer2.GetLocalizedString("7045");
		this.formMain = mainForm;
		this.Owner = mainForm;
		// Node ids are compared without regard to case in every lookup table, matching the trimmed
		// case-insensitive comparisons used on conduit ends.
		this.linkPairs = new Dictionary<string, LinkPair>(StringComparer.InvariantCultureIgnoreCase);
		this.computedRims = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
		this.rowIndexByNode = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		this.matchedTitleFormat = Localizer2.GetLocalizedString("7025");
		this.interpolatedTitleFormat = Localizer2.GetLocalizedString("7026");
		this.negativeDepthTitleFormat = Localizer2.GetLocalizedString("7027");
		this.matchedHeaderFormat = string.Concat(Localizer2.GetLocalizedString("7028"), Localizer2.GetLocalizedString("7029"));
		this.interpolatedHeaderFormat = string.Concat(Localizer2.GetLocalizedString("7030"), Localizer2.GetLocalizedString("7031"), Localizer2.GetLocalizedString("7032"));
		this.negativeDepthHeaderFormat = string.Concat(Localizer2.GetLocalizedString("7033"), Localizer2.GetLocalizedString("7034"));
		this.columnHeaders = new string[] { Localizer2.GetLocalizedString("6399"), Localizer2.GetLocalizedString("7035"), Localizer2.GetLocalizedString("7036"), Localizer2.GetLocalizedString("7037"), Localizer2.GetLocalizedString("7038"), Localizer2.GetLocalizedString("7039"), Localizer2.GetLocalizedString("7040"), Localizer2.GetLocalizedString("7041"), Localizer2.GetLocalizedString("7042"), Localizer2.GetLocalizedString("7043") };
		FormMain.ApplyButtonTheme(this);
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			this.label5.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);
		}
		this.negativeDepthCount = 0;
		this.interpolatedCount = 0;
		this.positiveDepthCount = 0;
		if (mainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			this.flagSettingKey = AppConstants.ApplyLabel;
		}
		else
		{
			this.flagSettingKey = AppConstants.CancelLabel;
		}
		this.lblNote.Text = Localizer2.GetLocalizedString("7046");
		this.btnCancel.BringToFront();
		this.btnAnalyze.BringToFront();
		// The form first shrinks to the button area plus a 12-pixel margin. If the note label is
		// wider, the form is widened instead and the buttons are right-aligned.
		this.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
		if (this.lblNote.Bounds.Right + 20 > this.ClientSize.Width)
		{
			this.pnlMain.Width = this.lblNote.Bounds.Right + 20;
			int top = this.ClientSize.Height - 12 - this.btnAnalyze.Height;
			this.ClientSize = new System.Drawing.Size(this.lblNote.Bounds.Right + 20, this.ClientSize.Height);
			// For example, a note ending at 500 gives a width of 520. Cancel goes to 520 - 12 - 75
			// = 433, and Analyze to 433 - 75 - 6 = 352.
			int left = this.lblNote.Bounds.Right + 20 - 12 - this.btnCancel.Width;
			this.btnCancel.Location = new System.Drawing.Point(left, top);
			left = left - this.btnCancel.Width - 6;
			this.btnAnalyze.Location = new System.Drawing.Point(left, top);
		}
	}

	private void FormSetRim_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette(this);
			this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;

			// Selected-only is offered, and pre-checked, only when the current layer has a
			// selection. Otherwise it stays disabled and unchecked.
			if (AppHelpers.HasSelectedShapes((TGIS_LayerVector)this.formMain.GetCurrentLayer()))
			{
				this.chkSelectedOnly.Checked = true;
				this.chkSelectedOnly.Enabled = true;
			}
			else
			{
				this.chkSelectedOnly.Enabled = false;
			}

			for (int i = 0; i < this.columnHeaders.Length; i++)
			{
				// Columns 0 and 2 hold node names and are shown as is, with string sorting. Every
				// other header is a format string that receives the unit label and sorts
				// numerically.
				string str = (i == 0 || i == 2 ? this.columnHeaders[i] : string.Format(this.columnHeaders[i], this.flagSettingKey));
				this.grid.Columns.Add(string.Concat("col", i), str);
				if (i == 0 || i == 2)
				{
					this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageLeftOfText, null, new NPadding(4, 2, 2, 4), true, Nevron.UI.WinForm.Controls.SortMode.String, true));
				}
				else
				{
					this.grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(this.grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ImageTextRelation.ImageLeftOfText, null, new NPadding(4, 2, 2, 4), true, Nevron.UI.WinForm.Controls.SortMode.Numeric, true));
				}
			}
			AppHelpers.StyleListView(this.grid);
			this.grid.HeaderHeight = AppHelpers.ScaleVertical(42);
			// The results panel and its buttons stay hidden until the first analysis.
			this.pnlResults.Visible = false;
			this.btnCopy.Visible = false;
			this.btnReport.Visible = false;
			AppHelpers.ResizeCheckAndRadioButtons(this.pnlMain);
			AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		this.Close();
	}

	private void btnAnalyze_Click(object sender, EventArgs e)
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			// The button text is replaced after analysis, so this comparison tells the apply click
			// apart from the first analyze click.
			if (this.btnAnalyze.Text == AppConstants.ErrorDialogTitle)
			{
				// Applying runs only when both run-manager checks are false. Otherwise ShowHelp is
				// called and nothing is written.
				if (!this.formMain.GetRealtimeRunManager().method_0() && !this.formMain.GetRealtimeRunManager().method_1())
				{
					string[] strArrays = new string[] { (this.formMain.ShowNotes ? "Depth" : "RimElev") };
					TGIS_LayerVector vectorLayer = (TGIS_LayerVector)this.formMain.GetCurrentLayer();
					// Results are written only when PromptExpressionFields returns false.
					// Afterwards Apply is disabled and Cancel is relabelled.
					if (!this.formMain.PromptExpressionFields(this.Text, vectorLayer, strArrays, this))
					{
						this.ApplyResults();
						this.btnAnalyze.Enabled = false;
						this.btnCancel.Text = AppConstants.WarningDialogTitle;
					}
				}
				else
				{
					this.formMain.GetRealtimeRunManager().ShowHelp();
					return;
				}
			}
			else
			{
				// Analysis fills the grid first. The layout then swaps pnlMain for pnlResults and
				// places Analyze and Cancel to the right of Report, 6 pixels apart.
				this.AnalyzeNodes();
				this.pnlResults.BringToFront();
				this.pnlResults.Location = AppHelpers.ScalePoint(15, 10);
				int x = this.btnReport.Bounds.Right + 6;
				this.btnAnalyze.Location = new Point(x, this.btnReport.Location.Y);
				x = this.btnAnalyze.Bounds.Right + 6;
				this.btnCancel.Location = new Point(x, this.btnReport.Location.Y);
				this.ClientSize = new Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
				this.pnlResults.Visible = true;
				this.btnCopy.Visible = true;
				this.btnReport.Visible = true;
				this.pnlMain.Visible = false;
				this.Refresh();
				this.btnAnalyze.Text = AppConstants.ErrorDialogTitle;
				// The form is centred on the primary screen's working area. For example, a width
				// of 1920 and a form width of 1000 give x = 460.
				int workingArea = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
				int height = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
				this.Location = new Point(workingArea, height);
				// With no rows there is nothing to apply, so Apply is disabled. The interpolation
				// report, which then holds only the "no path" messages, goes to the log.
				if (this.grid.Items.Count <= 0)
				{
					this.lblResults.Text = Localizer2.GetLocalizedString("7048");
					this.btnCancel.Text = AppConstants.WarningDialogTitle;
					this.btnAnalyze.Enabled = false;
					string report = this.interpolatedReport.ToString();
					if (!string.IsNullOrEmpty(report))
					{
						this.formMain.WriteLogMessage(report, AppConstants.ApplicationTitle);
					}
				}
				else
				{
					this.lblResults.Text = string.Format(Localizer2.GetLocalizedString("7047"), this.grid.Items.Count);
				}
			}
		}
		catch (Exception exception)
		{
			FormMessage.ShowTextWithIcon(exception.Message, MessageBoxIcon.Hand);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	private void AnalyzeNodes()
	{
		// When HasValidConduits is true, conduit drops include the node inverts as well as the
		// conduit offsets (see TryInterpolateRim).
		bool useNodeInverts = this.formMain.HasValidConduits();
		TGIS_LayerVector tGISLayerVector = (TGIS_LayerVector)this.formMain.GetCurrentLayer();
		// The report builders are recreated for each run, but the counters, grid, rowIndexByNode
		// and computedRims are kept.
		this.positiveDepthReport = new StringBuilder();
		this.interpolatedReport = new StringBuilder();
		this.negativeDepthReport = new StringBuilder();
		this.errorReport = new StringBuilder();
		this.formMain.gclass34_0.PrepareProject();

		List<long> uIDs;
		// Either the selected shapes or all shapes of the current layer are analysed, in the order
		// their ids are returned.
		if (this.chkSelectedOnly.Checked)
		{
			uIDs = AppHelpers.GetSelectedShapeIds(tGISLayerVector);
		}
		else
		{
			uIDs = AppHelpers.GetAllShapeIds(tGISLayerVector);
		}
		ProgressCounter classProgress = new ProgressCounter(Localizer2.GetLocalizedString("7049"), uIDs.Count, false);
		for (int i = 0; i < uIDs.Count; i++)
		{
			TGIS_Shape shape = tGISLayerVector.GetShape(uIDs[i]);
			shape = shape.MakeEditable();
			this.AnalyzeNode(shape, useNodeInverts);
			classProgress.Increment(0);
		}
		classProgress.Finish();
		// Lookup failures are logged once, after all nodes have been processed.
		string text = this.errorReport.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			this.formMain.WriteLogMessage(text, AppConstants.ApplicationTitle);
		}
	}

	private void AnalyzeNode(TGIS_Shape shape, bool useNodeInverts)
	{
		bool resolved = true;
		bool needsInterpolation = false;
		string name = (shape == null ? null : ShapeExtensions.GetName(shape));
		double invert = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "InvertElev"));
		double depth = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "Depth"));
		double originalDepth = depth;
		double rim = AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(shape, "RimElev"));
		double existingRim = rim;
		// Only nodes whose parsed rim is 0 are processed. A blank or unparsable rim also parses to
		// 0.
		if (rim != 0)
		{
			return;
		}

		// The row is pre-filled with empty sub-items so that later writes to indexes 1 to 9 are in
		// range.
		ListViewItem listViewItem = new ListViewItem(name);
		for (int i = 1; i < this.columnHeaders.Length; i++)
		{
			listViewItem.SubItems.Add("");
		}
		// For example, invert 100.25 with depth 2.5 gives rim 102.75, rounded to three decimals.
		rim = Math.Round(invert + depth, 3);
		// A zero or negative depth means the rim must be borrowed from the network. An earlier
		// path may already have computed it; otherwise a new search runs.
		if (depth <= 0)
		{
			needsInterpolation = true;
			if (this.computedRims.ContainsKey(name))
			{
				if (!this.computedRims.TryGetValue(name, out rim))
				{
					resolved = false;
				}
			}
			else if (!this.TryInterpolateRim(name, ref rim, useNodeInverts))
			{
				resolved = false;
			}
		}
		else
		{
			// Row layout: 0 is the node, 1 the invert, 6 the existing rim, 7 the new rim, 8 the
			// original depth, and 9 the depth to write. Here 6 is always 0 because nonzero rims
			// returned earlier.
			listViewItem.SubItems[0].Text = name;
			listViewItem.SubItems[1].Text = invert.ToString();
			listViewItem.SubItems[8].Text = originalDepth.ToString();
			listViewItem.SubItems[6].Text = existingRim.ToString();
			listViewItem.SubItems[7].Text = rim.ToString();
			listViewItem.SubItems[9].Text = originalDepth.ToString();
			this.grid.Items.Add(listViewItem);
			this.rowIndexByNode.Add(name, this.grid.Items.Count - 1);
			this.positiveDepthReport.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}", new object[] { AppHelpers.PadWithSpaces(12, name), AppHelpers.PadWithSpaces(15, invert.ToString() ?? ""), AppHelpers.PadWithSpaces(15, depth.ToString() ?? ""), rim }));
			this.positiveDepthCount++;
		}
		if (resolved)
		{
			if (needsInterpolation)
			{
				// The new depth follows from the borrowed rim. For example, rim 104.0 over invert
				// 101.2 gives depth 2.8.
				depth = Math.Round(rim - invert, 3);
				this.negativeDepthCount++;
				// TryInterpolateRim usually adds a row for the target node itself. That row gets
				// only its depth columns updated here; a new row is added only if none exists.
				if (this.rowIndexByNode.ContainsKey(name))
				{
					int item;
					this.rowIndexByNode.TryGetValue(name, out item);
					this.grid.Items[item].SubItems[8].Text = originalDepth.ToString();
					this.grid.Items[item].SubItems[9].Text = depth.ToString();
				}
				else
				{
					listViewItem.SubItems[0].Text = name;
					listViewItem.SubItems[1].Text = invert.ToString();
					listViewItem.SubItems[8].Text = depth.ToString();
					listViewItem.SubItems[6].Text = existingRim.ToString();
					listViewItem.SubItems[7].Text = rim.ToString();
					listViewItem.SubItems[9].Text = depth.ToString();
					this.grid.Items.Add(listViewItem);
					this.rowIndexByNode.Add(name, this.grid.Items.Count - 1);
				}
				this.negativeDepthReport.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}", new object[] { AppHelpers.PadWithSpaces(12, name), AppHelpers.PadWithSpaces(20, Math.Round(rim, 3).ToString() ?? ""), AppHelpers.PadWithSpaces(15, invert.ToString() ?? ""), AppHelpers.PadWithSpaces(15, "0"), depth }));
			}
		}
	}

	/// <summary>
	/// Finds a rim for nodeId by walking conduits to a node that has one. It tries a direct
	/// upstream neighbour with positive depth, then a direct downstream one, then a breadth-first
	/// search upstream, then downstream. It then steps rim by rim along the path, adding a grid row
	/// for each node it passes, and stops at the target. It returns false when the node is missing
	/// or no path exists.
	/// </summary>
	private bool TryInterpolateRim(string profileSettingKey, ref double rimElevation, bool useNodeInverts)
	{
		LinkPair linkPair;
		Stack<TLink> linkStack = new Stack<TLink>();

		// An unknown id is logged to errorReport, and no rim is produced.
		TNode tNode = this.formMain.GetProject().GetNodeById(profileSettingKey);
		if (tNode == null)
		{
			this.errorReport.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), profileSettingKey));
			return false;
		}
		Queue<LinkPair> pending = new Queue<LinkPair>();
		List<TLink> path = new List<TLink>();
		bool foundUpstream = false;
		bool foundDownstream = false;
		// First try: a conduit ending at this node whose upstream node has a positive depth, read
		// from Data[8]. Only the first such conduit is used.
		for (int i = 0; i < tNode.Links.Count; i++)
		{
			TLink item = tNode.Links[i];
			if (item.ObjType != ObjectType.Conduit || !AppHelpers.EqualsIgnoreCaseTrimmed(tNode.ID, item.Node2))
			{
				continue;
			}
			TNode upstreamNode = this.formMain.GetProject().GetNodeById(item.Node1);
			if (upstreamNode == null)
			{
				continue;
			}
			float upstreamDepth = AppHelpers.ParseFloatOrZero(upstreamNode.Data[8]);
			if (upstreamDepth <= 0f)
			{
				continue;
			}
			path.Add(item);
			foundUpstream = true;
			break;
		}
		// Second try: a conduit leaving this node whose downstream node has a positive depth.
		if (!foundUpstream)
		{
			for (int i = 0; i < tNode.Links.Count; i++)
			{
				TLink tLink = tNode.Links[i];
				if (tLink.ObjType != ObjectType.Conduit || !AppHelpers.EqualsIgnoreCaseTrimmed(tNode.ID, tLink.Node1))
				{
					continue;
				}
				TNode downstreamNode = this.formMain.GetProject().GetNodeById(tLink.Node2);
				if (downstreamNode == null)
				{
					continue;
				}
				float downstreamDepth = AppHelpers.ParseFloatOrZero(downstreamNode.Data[8]);
				if (downstreamDepth <= 0f)
				{
					continue;
				}
				path.Add(tLink);
				foundDownstream = true;
				break;
			}
		}
		// Third try: search upstream from each incoming conduit until one search reaches a node
		// with a rim.
		if (!foundUpstream && !foundDownstream)
		{
			for (int i = 0; i < tNode.Links.Count; i++)
			{
				TLink item2 = tNode.Links[i];
				if (item2.ObjType != ObjectType.Conduit || !AppHelpers.EqualsIgnoreCaseTrimmed(tNode.ID, item2.Node2))
				{
					continue;
				}
				pending.Clear();
				this.linkPairs.Clear();
				linkPair = this.FindLinkPath(item2, true, pending);
				if (linkPair != null)
				{
					// The returned pair belongs to the conduit farthest from the target. Following
					// SecondLink back through linkPairs appends conduits toward the target, so the
					// path runs from the far end down to the target.
					path.Add(linkPair.FirstLink);
					while (linkPair != null)
					{
						if (linkPair.SecondLink == null)
						{
							break;
						}
						path.Add(linkPair.SecondLink);
						this.linkPairs.TryGetValue(linkPair.SecondLink.ID, out linkPair);
					}
					foundUpstream = true;
					break;
				}
			}
		}
		// Fourth try: search downstream from each outgoing conduit.
		if (!foundUpstream && !foundDownstream)
		{
			for (int i = 0; i < tNode.Links.Count; i++)
			{
				TLink tLink1 = tNode.Links[i];
				if (tLink1.ObjType != ObjectType.Conduit || !AppHelpers.EqualsIgnoreCaseTrimmed(tNode.ID, tLink1.Node1))
				{
					continue;
				}
				pending.Clear();
				this.linkPairs.Clear();
				linkPair = this.FindLinkPath(tLink1, false, pending);
				if (linkPair == null)
				{
					continue;
				}
				// The same back-walk yields target-first order here. The stack reverses it, so the
				// path starts at the conduit leaving the target and ends at the far conduit.
				linkStack.Clear();
				linkStack.Push(linkPair.FirstLink);
				while (linkPair != null)
				{
					if (linkPair.SecondLink == null)
					{
						break;
					}
					linkStack.Push(linkPair.SecondLink);
					this.linkPairs.TryGetValue(linkPair.SecondLink.ID, out linkPair);
				}
				while (linkStack.Count > 0)
				{
					path.Add(linkStack.Pop());
					foundDownstream = true;
				}
				break;
			}
		}
		// The path is walked in order, from the node with a known rim down to the target. Each
		// step turns the rim at a conduit's upstream end into the rim at its downstream end.
		if (foundUpstream)
		{
			for (int i = 0; i < path.Count; i++)
			{
				TLink item4 = path[i];
				double rim;
				// A node that already has a grid row reuses that row's new rim (column 7), and no
				// second row is added.
				if (this.rowIndexByNode.ContainsKey(item4.Node2))
				{
					int row;
					this.rowIndexByNode.TryGetValue(item4.Node2, out row);
					rim = AppHelpers.ParseFloatOrZero(this.grid.Items[row].SubItems[7].Text);
				}
				else
				{
					TNode downNode = this.formMain.GetProject().GetNodeById(item4.Node2);
					if (downNode == null || downNode.ObjType == ObjectType.Outfall)
					{
						// A missing or outfall end node is recorded in errorReport.
						this.errorReport.AppendLine(string.Format(Localizer2.GetLocalizedString("7050"), item4.Node2, item4.ID));
					}
					float downInvert = AppHelpers.ParseFloatOrZero(downNode.Data[7]);
					float downDepth = AppHelpers.ParseFloatOrZero(downNode.Data[8]);
					TNode upNode = this.formMain.GetProject().GetNodeById(item4.Node1);
					if (upNode == null || upNode.ObjType == ObjectType.Outfall)
					{
						this.errorReport.AppendLine(string.Format(Localizer2.GetLocalizedString("7051"), item4.Node1, item4.ID));
					}
					float upDepth = AppHelpers.ParseFloatOrZero(upNode.Data[8]);
					float upInvert = AppHelpers.ParseFloatOrZero(upNode.Data[7]);
					// The starting rim is the upstream node's depth plus invert. A rim computed
					// earlier on this path, or by an earlier node, takes precedence.
					rim = upDepth + upInvert;
					if (this.computedRims.ContainsKey(item4.Node1))
					{
						this.computedRims.TryGetValue(item4.Node1, out rim);
					}
					double fromRim = Math.Round(rim, 3);
					float inletOffset = AppHelpers.ParseFloatOrZero(item4.Data[7]);
					float outletOffset = AppHelpers.ParseFloatOrZero(item4.Data[8]);
					double difference;
					// The drop is measured between the conduit ends. With node inverts, it is the
					// upstream invert plus the inlet offset minus the downstream invert plus the
					// outlet offset. Without them, it is the offsets alone.
					if (useNodeInverts)
					{
						difference = upInvert + inletOffset - (downInvert + outletOffset);
					}
					else
					{
						difference = inletOffset - outletOffset;
					}
					// The ground is assumed to fall with the pipe. For example, upstream rim
					// 105.0, inverts 100.0 and 99.0, and zero offsets give a drop of 1.0 and a
					// downstream rim of 104.0.
					rim = Math.Round(rim - difference, 3);
					float length = AppHelpers.ParseFloatOrZero(item4.Data[5]);
					// Slope is in percent: a drop of 1.0 over length 50 gives 2.0. A zero length
					// gives an infinite or NaN value, not an exception.
					double slope = Math.Round(difference * 100d / length, 3);

					ListViewItem listViewItem = new ListViewItem(string.Empty);
					for (int j = 1; j < this.columnHeaders.Length; j++)
					{
						listViewItem.SubItems.Add(string.Empty);
					}
					// Interpolated rows also fill the from-node (2), from-rim (3), length (4) and
					// slope (5) columns. Column 9 is filled later, and only for the analysed node
					// itself.
					listViewItem.SubItems[0].Text = item4.Node2;
					listViewItem.SubItems[1].Text = Math.Round((double)downInvert, 3).ToString();
					listViewItem.SubItems[2].Text = item4.Node1;
					listViewItem.SubItems[3].Text = fromRim.ToString();
					listViewItem.SubItems[4].Text = Math.Round((double)length, 3).ToString();
					listViewItem.SubItems[5].Text = slope.ToString();
					listViewItem.SubItems[8].Text = downDepth.ToString();
					listViewItem.SubItems[6].Text = this.GetRimElevation(downNode.ID).ToString();
					listViewItem.SubItems[7].Text = rim.ToString();
					this.grid.Items.Add(listViewItem);
					this.rowIndexByNode.Add(item4.Node2, this.grid.Items.Count - 1);
					this.interpolatedCount++;
					this.interpolatedReport.AppendLine(string.Format("{0}\t{1}{2}\t{3}\t{4}\t{5}", new object[] { AppHelpers.PadWithSpaces(12, item4.Node2), AppHelpers.PadWithSpaces(10, item4.Node1), AppHelpers.PadWithSpaces(12, fromRim.ToString()), AppHelpers.PadWithSpaces(10, length.ToString()), AppHelpers.PadWithSpaces(10, AppHelpers.RoundToDefaultPrecision(slope).ToString()), rim }));
				}
				// Reaching the target ends the walk and returns its rim through the ref parameter.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(item4.Node2, profileSettingKey))
				{
					rimElevation = (float)rim;
					return true;
				}
				// Intermediate nodes are remembered so the next conduit on the path, and later
				// analysed nodes, can start from them.
				if (this.computedRims.ContainsKey(item4.Node2))
				{
					this.computedRims.Remove(item4.Node2);
				}
				this.computedRims.Add(item4.Node2, (float)rim);
			}
			return true;
		}
		else if (foundDownstream)
		{
			// Downstream paths are walked backwards, from the conduit touching the known node up
			// to the one leaving the target. Each step raises the downstream rim by the conduit
			// drop to get the upstream rim.
			for (int i = path.Count - 1; i >= 0; i--)
			{
				TLink tLink2 = path[i];
				double rim;
				if (this.rowIndexByNode.ContainsKey(tLink2.Node1))
				{
					int row;
					this.rowIndexByNode.TryGetValue(tLink2.Node1, out row);
					rim = AppHelpers.ParseFloatOrZero(this.grid.Items[row].SubItems[7].Text);
				}
				else
				{
					TNode downNode = this.formMain.GetProject().GetNodeById(tLink2.Node2);
					if (downNode == null)
					{
						this.errorReport.AppendLine(string.Format(Localizer2.GetLocalizedString("7050"), tLink2.Node2, tLink2.ID));
					}
					float downInvert;
					// An outfall has no depth, so its stored RimElev field is used as the starting
					// rim.
					if (downNode.ObjType == ObjectType.Outfall)
					{
						downInvert = AppHelpers.ParseFloatOrZero(downNode.Data[7]);
						rim = AppHelpers.ToDoubleOrZero(downNode.GetShape().MakeEditable().GetField("RimElev"));
					}
					else
					{
						float downDepth = AppHelpers.ParseFloatOrZero(downNode.Data[8]);
						downInvert = AppHelpers.ParseFloatOrZero(downNode.Data[7]);
						rim = downDepth + downInvert;
					}
					if (this.computedRims.ContainsKey(tLink2.Node2))
					{
						this.computedRims.TryGetValue(tLink2.Node2, out rim);
					}
					double toRim = Math.Round(rim, 3);
					TNode upNode = this.formMain.GetProject().GetNodeById(tLink2.Node1);
					if (upNode == null)
					{
						this.errorReport.AppendLine(string.Format(Localizer2.GetLocalizedString("7051"), tLink2.Node1, tLink2.ID));
					}
					float upInvert = AppHelpers.ParseFloatOrZero(upNode.Data[7]);
					float upDepth = AppHelpers.ParseFloatOrZero(upNode.Data[8]);
					float inletOffset = AppHelpers.ParseFloatOrZero(tLink2.Data[7]);
					float outletOffset = AppHelpers.ParseFloatOrZero(tLink2.Data[8]);
					double difference;
					if (useNodeInverts)
					{
						difference = upInvert + inletOffset - (downInvert + outletOffset);
					}
					else
					{
						difference = inletOffset - outletOffset;
					}
					// For example, downstream rim 104.0 plus a drop of 1.0 gives an upstream rim
					// of 105.0.
					rim = Math.Round(rim + difference, 3);
					float length = AppHelpers.ParseFloatOrZero(tLink2.Data[5]);
					double slope = Math.Round(difference * 100d / length, 3);

					ListViewItem listViewItem1 = new ListViewItem(string.Empty);
					for (int k = 1; k < this.columnHeaders.Length; k++)
					{
						listViewItem1.SubItems.Add(string.Empty);
					}
					listViewItem1.SubItems[0].Text = tLink2.Node1;
					listViewItem1.SubItems[1].Text = Math.Round((double)upInvert, 3).ToString();
					listViewItem1.SubItems[2].Text = tLink2.Node2;
					listViewItem1.SubItems[3].Text = toRim.ToString();
					listViewItem1.SubItems[4].Text = Math.Round((double)length, 3).ToString();
					listViewItem1.SubItems[5].Text = slope.ToString();
					listViewItem1.SubItems[8].Text = upDepth.ToString();
					listViewItem1.SubItems[6].Text = this.GetRimElevation(upNode.ID).ToString();
					listViewItem1.SubItems[7].Text = rim.ToString();
					this.grid.Items.Add(listViewItem1);
					this.rowIndexByNode.Add(tLink2.Node1, this.grid.Items.Count - 1);
					this.interpolatedCount++;
					this.interpolatedReport.AppendLine(string.Format("{0}\t{1}{2}\t{3}\t{4}\t{5}", new object[] { AppHelpers.PadWithSpaces(12, tLink2.Node1), AppHelpers.PadWithSpaces(10, tLink2.Node2), AppHelpers.PadWithSpaces(12, toRim.ToString()), AppHelpers.PadWithSpaces(10, length.ToString()), AppHelpers.PadWithSpaces(10, slope.ToString()), rim }));
				}
				// The target is the upstream end here, so the walk stops when Node1 matches it.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tLink2.Node1, profileSettingKey))
				{
					rimElevation = (float)rim;
					return true;
				}
				if (this.computedRims.ContainsKey(tLink2.Node1))
				{
					this.computedRims.Remove(tLink2.Node1);
				}
				this.computedRims.Add(tLink2.Node1, (float)rim);
			}
			return true;
		}
		else
		{
			// No path was found in any direction. The message goes to the interpolation report and
			// the caller marks the node unresolved.
			this.interpolatedReport.AppendLine(string.Format(Localizer2.GetLocalizedString("7052"), profileSettingKey));
			return false;
		}
	}

	/// <summary>
	/// Breadth-first search from a conduit toward a node that has a rim: an outfall whose rim is
	/// not below its invert, or any node with a positive depth. When a conduit ends at such a node,
	/// the pair recorded for that conduit is returned; the first conduit is paired with no previous
	/// conduit, so a direct hit returns that pair. Each pair links a next conduit back to the
	/// conduit that reached it.
	/// </summary>
	private LinkPair FindLinkPath(TLink link, bool upstream, Queue<LinkPair> pending)
	{
		LinkPair value;

		if (link == null)
		{
			return null;
		}
		// TryInterpolateRim clears linkPairs before each search, so only the first call sees its
		// conduit unregistered. Queued conduits are registered before they are visited.
		bool isStart = !this.linkPairs.ContainsKey(link.ID);
		if (isStart)
		{
			this.linkPairs.Add(link.ID, new LinkPair(link, null));
		}
		// An upstream search continues from a conduit's Node1, and a downstream search from its
		// Node2.
		TNode tNode = (upstream ? this.formMain.GetProject().GetNodeById(link.Node1) : this.formMain.GetProject().GetNodeById(link.Node2));
		if (tNode == null)
		{
			return null;
		}
		if (tNode.ObjType == ObjectType.Outfall)
		{
			double num = AppHelpers.ParseDoubleOrZero(tNode.Data[7]);
			TGIS_Shape shape = tNode.GetShape();
			if (shape == null)
			{
				return null;
			}
			shape = shape.MakeEditable();
			// An outfall whose rim is below its invert ends this branch with null. It does not
			// continue beyond the outfall.
			if (AppHelpers.ToDoubleOrZero(shape.GetField("RimElev")) < num)
			{
				return null;
			}
			this.linkPairs.TryGetValue(link.ID, out value);
			return value;
		}
		// A positive depth in Data[8] means the node's rim can be derived, so the path ends here.
		if (AppHelpers.ParseDoubleOrZero(tNode.Data[8]) > 0)
		{
			this.linkPairs.TryGetValue(link.ID, out value);
			return value;
		}

		for (int i = 0; i < tNode.Links.Count; i++)
		{
			TLink item = tNode.Links[i];

			// Only conduits that continue in the search direction are queued. Upstream, conduits
			// leaving the node are skipped; downstream, conduits entering it are skipped. The
			// conduit just arrived on is always skipped.
			if (item.ObjType != ObjectType.Conduit || object.ReferenceEquals(item, link) || upstream && AppHelpers.EqualsIgnoreCaseTrimmed(item.Node1, tNode.ID) || !upstream && AppHelpers.EqualsIgnoreCaseTrimmed(item.Node2, tNode.ID))
			{
				continue;
			}
			// A conduit already reached is not queued again, so the first path found to it is kept.
			if (this.linkPairs.ContainsKey(item.ID))
			{
				continue;
			}
			value = new LinkPair(item, link);
			pending.Enqueue(value);
			try
			{
				this.linkPairs.Add(item.ID, value);
			}
			catch
			{
			}
		}
		// Only the first call drains the shared queue, so conduits queued by later calls are
		// also tried before returning null.
		while (isStart && pending.Count > 0)
		{
			value = pending.Dequeue();
			value = this.FindLinkPath(value.FirstLink, upstream, pending);
			if (value != null)
			{
				return value;
			}
		}
		return null;
	}

	/// <summary>
	/// Turning the option on calls ZoomToLayers once. The flag itself is read by SelectGridShapes.
	/// </summary>
	private void chkCenterSelection_CheckedChanged(object sender, EventArgs e)
	{
		if (this.chkCenterSelection.Checked)
		{
			this.formMain.ZoomToLayers(true);
		}
		this.grid.Focus();
	}

	private void btnCopy_Click(object sender, EventArgs e)
	{
		int i;
		StringBuilder stringBuilder = new StringBuilder();
		string str = null;
		// Copying is blocked, and help is shown, when method_0 of the run manager returns true.
		if (this.formMain.GetRealtimeRunManager().method_0())
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		// The clipboard text is tab-separated: the header line first, then one line per row, with
		// columns in grid order.
		for (i = 0; i < this.grid.Columns.Count; i++)
		{
			if (i == 0)
			{
				str = this.grid.Columns[i].Text;
			}
			else
			{
				str = string.Concat(str, "\t", this.grid.Columns[i].Text);
			}
		}
		stringBuilder.AppendLine(str);
		for (i = 0; i < this.grid.Items.Count; i++)
		{
			for (int j = 0; j < this.grid.Columns.Count; j++)
			{
				if (j == 0)
				{
					str = this.grid.Items[i].SubItems[j].Text;
				}
				else
				{
					str = string.Concat(str, "\t", this.grid.Items[i].SubItems[j].Text);
				}
			}
			stringBuilder.AppendLine(str);
		}
		str = stringBuilder.ToString();
		Clipboard.SetText(str);
		this.grid.Focus();
	}

	/// <summary>
	/// Report is gated by the same run-manager check as Copy.
	/// </summary>
	private void btnReport_Click(object sender, EventArgs e)
	{
		if (this.formMain.GetRealtimeRunManager().method_0())
		{
			this.formMain.GetRealtimeRunManager().ShowHelp();
			return;
		}
		this.ShowReport();
		this.grid.Focus();
	}

	private void grid_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			// Selection changes are collected and pushed to the map once, when the mouse is
			// released.
			if (this.selectionChanged)
			{
				SelectGridShapes();
			}
			if (e != null && e.Button == MouseButtons.Right)
			{
				this.contextMenu.Show(sender, System.Windows.Forms.Cursor.Position);
			}
		}
		catch (Exception exception)
		{
			Console.Write(exception.ToString());
		}
	}

	/// <summary>
	/// The flag is cleared first, so further MouseUp or KeyUp events do nothing until the selection
	/// changes again.
	/// </summary>
	private void SelectGridShapes()
	{
		selectionChanged = false;
		ShapeSelection selection = new ShapeSelection(this.grid, this.chkCenterSelection.Checked, false, null);
		selection.ProcessSelectedShapes(new Func<ListViewItem, TGIS_Shape>(selection.GetShapeByItem), null, null);
	}

	/// <summary>
	/// Returns the stored RimElev of the node's shape, rounded to three decimals, or 0 when
	/// gclass27_0.method_61 finds no shape.
	/// </summary>
	private double GetRimElevation(string profileSettingKey)
	{
		double num = 0;
		TGIS_Shape tGISShape = this.formMain.gclass27_0.method_61(profileSettingKey);
		if (tGISShape != null)
		{
			num = Math.Round(AppHelpers.ParseDoubleOrZero(AppHelpers.GetShapeFieldString(tGISShape, "RimElev")), 3);
		}
		return num;
	}

	/// <summary>
	/// Writes each grid row back to its shape. Row 0 holds the node name. The depth column (9) is
	/// used when ShowNotes is set, otherwise the rim column (7). Missing shapes are logged.
	/// </summary>
	private void ApplyResults()
	{
		TGIS_Shape shape;
		string name;
		string value;
		string str;
		StringBuilder stringBuilder = new StringBuilder();
		if (this.formMain.ShowNotes)
		{
			str = "Depth";
		}
		else
		{
			str = "RimElev";
		}
		TGIS_LayerVector vectorLayer = (TGIS_LayerVector)this.formMain.GetCurrentLayer();
		List<TField> tFields = LayerFieldConfig.GetFieldsByAttribute(vectorLayer, str);
		ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("7053"), this.grid.Items.Count, false);
		for (int i = 0; i < this.grid.Items.Count; i++)
		{
			name = this.grid.Items[i].SubItems[0].Text;
			shape = this.formMain.gclass27_0.method_61(name);
			if (shape == null)
			{
				stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("1998"), name));
			}
			else
			{
				shape = shape.MakeEditable();
				if (this.formMain.ShowNotes)
				{
					value = this.grid.Items[i].SubItems[9].Text;
				}
				else
				{
					value = this.grid.Items[i].SubItems[7].Text;
				}
				this.formMain.SetShapeAttribute(shape, str, value, true, tFields, false);
				// Shapes for which HydraulicPanel.method_128 returns true also get their
				// attributes refreshed in that panel.
				if (this.formMain.HydraulicPanel.method_128(name))
				{
					this.formMain.HydraulicPanel.RefreshShapeAttributes(shape);
				}
				progress.Increment(0);
			}
		}
		// The field expression is registered once, after all rows are written. The views are then
		// refreshed.
		this.formMain.AddFieldExpression(vectorLayer, str);
		progress.Finish();
		this.formMain.RefreshStatusSafe(true);
		this.formMain.RefreshStableView();
		this.formMain.RefreshAttributesAsync();
		string text = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			this.formMain.WriteLogMessage(text, AppConstants.ApplicationTitle);
		}
	}

	/// <summary>
	/// Builds one log entry: a header line, then a section for each non-empty result group, then
	/// any lookup errors.
	/// </summary>
	private void ShowReport()
	{
		string report = AppHelpers.BuildCopyrightLine(this.Text, this.formMain.gclass1_0.string_124);
		// All three counters at zero means nothing was found, and a single message replaces the
		// sections.
		if (this.positiveDepthCount <= 0 && this.interpolatedCount <= 0 && this.negativeDepthCount <= 0)
		{
			report += Localizer2.GetLocalizedString("7054");
		}
		else
		{
			if (this.positiveDepthCount > 0)
			{
				// Each section has a title (count and rim caption), a header formatted with the
				// unit label, and the accumulated lines.
				report = string.Concat(report, string.Format(this.matchedTitleFormat, this.positiveDepthCount, FieldCatalog.GetRimElevationDefinition().CaptionText), string.Format(this.matchedHeaderFormat, this.flagSettingKey), this.positiveDepthReport.ToString());
			}
			if (this.interpolatedCount > 0)
			{
				report = string.Concat(report, string.Format(this.interpolatedTitleFormat, this.interpolatedCount, FieldCatalog.GetRimElevationDefinition().CaptionText), string.Format(this.interpolatedHeaderFormat, this.flagSettingKey), this.interpolatedReport.ToString());
			}
			if (this.negativeDepthCount > 0)
			{
				report = string.Concat(report, string.Format(this.negativeDepthTitleFormat, this.negativeDepthCount, FieldCatalog.GetRimElevationDefinition().CaptionText), string.Format(this.negativeDepthHeaderFormat, this.flagSettingKey), this.negativeDepthReport.ToString());
			}
			string errors = this.errorReport.ToString();
			if (!string.IsNullOrEmpty(errors))
			{
				report = string.Concat(report, errors);
			}
		}
		this.formMain.WriteLogMessage(report, this.Text);
	}

	/// <summary>
	/// Select All, from the context menu or Ctrl+A, selects every row and then pushes the selection
	/// to the map.
	/// </summary>
	private void optionsPopupCommand_Click(object sender, Nevron.UI.WinForm.Controls.CommandEventArgs e)
	{
		for (int i = 0; i < this.grid.Items.Count; i++)
		{
			this.grid.Items[i].Selected = true;
		}
		this.grid.Refresh();
		if (this.selectionChanged)
		{
			this.SelectGridShapes();
		}
		this.grid.Focus();
	}

	private void grid_KeyUp(object sender, KeyEventArgs e)
	{
		if (this.selectionChanged)
		{
			this.SelectGridShapes();
		}
	}

	/// <summary>
	/// Only marks the change. The shapes are selected on the next MouseUp or KeyUp.
	/// </summary>
	private void grid_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.selectionChanged = true;
	}

	/// <summary>
	/// Clearing the Ctrl+A shortcut and the owner before the context menu is disposed detaches the
	/// dialog from the main form.
	/// </summary>
	private void FormSetRim_FormClosing(object sender, FormClosingEventArgs e)
	{
		this.optionsPopupCommand.Properties.Shortcut = null;
		this.Owner = null;
		AppHelpers.DisposeContextMenu(this.contextMenu);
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
	/// Designer layout. Sizes and positions here are starting values that the constructor and
	/// btnAnalyze_Click overwrite.
	/// </summary>
	private void InitializeComponent()
	{
		this.btnCancel = new NButton();
		this.btnAnalyze = new NButton();
		this.label5 = new Label();
		this.lblNote = new Label();
		this.chkSelectedOnly = new NCheckBox();
		this.btnReport = new NButton();
		this.btnCopy = new NButton();
		this.pnlResults = new Panel();
		this.grid = new NListView();
		this.chkCenterSelection = new NCheckBox();
		this.lblResults = new Label();
		this.contextMenu = new TimedContextMenu();
		this.optionsPopupCommand = new NCommand();
		this.pnlMain = new Panel();
		this.pnlResults.SuspendLayout();
		this.pnlMain.SuspendLayout();
		this.SuspendLayout();
		// 
		// btnCancel
		// 
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new Point(382, 145);
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.Size = new Size(75, 23);
		this.btnCancel.TabIndex = 11;
		this.btnCancel.Text = "&Cancel";
		this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
		// 
		// btnAnalyze
		// 
		this.btnAnalyze.Location = new Point(301, 145);
		this.btnAnalyze.Name = "btnAnalyze";
		this.btnAnalyze.Size = new Size(75, 23);
		this.btnAnalyze.TabIndex = 10;
		this.btnAnalyze.Text = "&Analyze...";
		this.btnAnalyze.Click += new EventHandler(this.btnAnalyze_Click);
		// 
		// label5
		// 
		this.label5.AutoSize = true;
		this.label5.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
		this.label5.Location = new Point(25, 19);
		this.label5.Name = "label5";
		this.label5.Size = new Size(266, 13);
		this.label5.TabIndex = 18;
		this.label5.Text = "Compute missing node rim (ground) elevations";
		// 
		// lblNote
		// 
		this.lblNote.AutoSize = true;
		this.lblNote.Location = new Point(25, 39);
		this.lblNote.Name = "lblNote";
		this.lblNote.Size = new Size(0, 13);
		this.lblNote.TabIndex = 17;
		// 
		// chkSelectedOnly
		// 
		this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		this.chkSelectedOnly.Location = new Point(28, 116);
		this.chkSelectedOnly.Name = "chkSelectedOnly";
		this.chkSelectedOnly.Size = new Size(180, 17);
		this.chkSelectedOnly.TabIndex = 3;
		this.chkSelectedOnly.Text = "Selected entities only";
		// 
		// btnReport
		// 
		this.btnReport.Location = new Point(573, 416);
		this.btnReport.Name = "btnReport";
		this.btnReport.Size = new Size(75, 23);
		this.btnReport.TabIndex = 4;
		this.btnReport.Text = "&Report";
		this.btnReport.Click += new EventHandler(this.btnReport_Click);
		// 
		// btnCopy
		// 
		this.btnCopy.Location = new Point(492, 416);
		this.btnCopy.Name = "btnCopy";
		this.btnCopy.Size = new Size(75, 23);
		this.btnCopy.TabIndex = 3;
		this.btnCopy.Text = "Copy";
		this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
		// 
		// pnlResults
		// 
		this.pnlResults.Controls.Add(this.grid);
		this.pnlResults.Controls.Add(this.chkCenterSelection);
		this.pnlResults.Controls.Add(this.lblResults);
		this.pnlResults.Location = new Point(510, 2);
		this.pnlResults.Name = "pnlResults";
		this.pnlResults.Size = new Size(800, 395);
		this.pnlResults.TabIndex = 67;
		// 
		// grid
		// 
		this.grid.AlternateRowColorBackColor = Color.Empty;
		this.grid.AlternateRows = true;
		this.grid.BackColor = Color.FromArgb(245, 245, 245);
		this.grid.ForeColor = Color.Red;
		this.grid.FullRowSelect = true;
		this.grid.GridLines = true;
		this.grid.HeaderHeight = 32;
		this.grid.Location = new Point(1, 36);
		this.grid.Name = "grid";
		this.grid.Size = new Size(797, 357);
		this.grid.TabIndex = 2;
		this.grid.UseCompatibleStateImageBehavior = false;
		this.grid.View = View.Details;
		this.grid.SelectedIndexChanged += new EventHandler(this.grid_SelectedIndexChanged);
		this.grid.KeyUp += new KeyEventHandler(this.grid_KeyUp);
		this.grid.MouseUp += new MouseEventHandler(this.grid_MouseUp);
		// 
		// chkCenterSelection
		// 
		this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
		this.chkCenterSelection.Location = new Point(693, 9);
		this.chkCenterSelection.Name = "chkCenterSelection";
		this.chkCenterSelection.Size = new Size(107, 17);
		this.chkCenterSelection.TabIndex = 1;
		this.chkCenterSelection.Text = "Center selection";
		this.chkCenterSelection.CheckedChanged += new EventHandler(this.chkCenterSelection_CheckedChanged);
		// 
		// lblResults
		// 
		this.lblResults.AutoSize = true;
		this.lblResults.Location = new Point(3, 2);
		this.lblResults.Name = "lblResults";
		this.lblResults.Size = new Size(29, 13);
		this.lblResults.TabIndex = 53;
		this.lblResults.Text = "label";
		// 
		// contextMenu
		// 
		this.contextMenu.Commands.AddRange(new NCommand[] { this.optionsPopupCommand });
		this.contextMenu.MenuOptions.ColumnOnLeft = false;
		// 
		// optionsPopupCommand
		// 
		this.optionsPopupCommand.Properties.Shortcut = new NShortcut(Keys.A, Keys.Control);
		this.optionsPopupCommand.Properties.Text = "Select All";
		this.optionsPopupCommand.Click += new CommandEventHandler(this.optionsPopupCommand_Click);
		// 
		// pnlMain
		// 
		this.pnlMain.Controls.Add(this.label5);
		this.pnlMain.Controls.Add(this.lblNote);
		this.pnlMain.Controls.Add(this.chkSelectedOnly);
		this.pnlMain.Location = new Point(0, 0);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new Size(472, 139);
		this.pnlMain.TabIndex = 70;
		// 
		// FormSetRim
		// 
		this.AcceptButton = this.btnAnalyze;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.CancelButton = this.btnCancel;
		this.ClientSize = new Size(1423, 478);
		this.Controls.Add(this.pnlMain);
		this.Controls.Add(this.btnReport);
		this.Controls.Add(this.btnCopy);
		this.Controls.Add(this.pnlResults);
		this.Controls.Add(this.btnCancel);
		this.Controls.Add(this.btnAnalyze);
		this.Name = "FormSetRim";
		this.Text = "Set Rim (Ground)";
		this.FormClosing += new FormClosingEventHandler(this.FormSetRim_FormClosing);
		this.Load += new EventHandler(this.FormSetRim_Load);
		this.pnlResults.ResumeLayout(false);
		this.pnlResults.PerformLayout();
		this.pnlMain.ResumeLayout(false);
		this.pnlMain.PerformLayout();
		this.ResumeLayout(false);
	}
}
