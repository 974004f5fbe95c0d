/*
 * Private helpers of the chart control: state holders for its export, event-import, tree-selection
 * and series-cache code, plus the FileSaver that writes a file through the chart. FillContext
 * turns time series into rows of objects and reports progress in batches. The event import runs
 * EventsLoader on a worker thread through an awaited task. Only after that task finishes are
 * events renumbered and the current series selected. TrySelectPath and ProcessSelectedNodes walk
 * the series tree, marking and gathering nodes whose selected image key is SelectedKey, while
 * GetOrAddSeries keeps one GraphFavorite per name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Timeseries;

public partial class GigaChart : UserControl
{
	/// <summary>
	/// Per-export state: WriteRow fills Rows one row per call, and column i comes from the series
	/// that Locations[i] names.
	/// </summary>
	private sealed class FillContext
	{
		public int RowsWritten;

		public FileType FileType;

		public List<LocationRef> Locations;

		public bool[] IncludeFlags;

		public int BatchCount;

		public int BatchSize;

		public FormMain MainForm;

		public object[][] Rows;

		public int ColumnCount;

		/// <summary>
		/// Puts the first column's time in slot 0 and column i's value in slot i+1, formatted
		/// round-trip, or null when IncludeFlags excludes it; every column is read at the same row
		/// index. Progress is reported once BatchCount exceeds BatchSize, so with BatchSize 100 the
		/// main form steps after each 101 rows.
		/// </summary>
		internal void WriteRow(int row)
		{
			RowsWritten++;
			Rows[row] = new object[ColumnCount + 1];
			for (int i = 0; i < ColumnCount; i++)
			{
				TimeSeriesType timeSeriesType = FileType.Fns[Locations[i].FnIndex].Locations[Locations[i].LocationIndex];
				if (i == 0)
				{
					Rows[row][0] = timeSeriesType.Time[row];
				}
				if (IncludeFlags[i])
				{
					Rows[row][i + 1] = timeSeriesType.Value[row].ToString("R");
				}
				else
				{
					Rows[row][i + 1] = null;
				}
			}
			BatchCount++;
			if (BatchCount > BatchSize)
			{
				MainForm.Step(RowsWritten);
				BatchCount = 0;
			}
		}
	}

	/// <summary>
	/// Carries the owning chart and the file path into the worker-thread import.
	/// </summary>
	private sealed class EventsLoader
	{
		public GigaChart Owner;

		public string Path;

		/// <summary>
		/// Runs on a worker thread through Task.Run. The load only happens when Path
		/// names an existing file, and string_7 is set to Path only after EventsFile.Load returns
		/// without throwing.
		/// </summary>
		internal void RunImport()
		{
			if (!string.IsNullOrEmpty(Path) && File.Exists(Path))
			{
				List<DisaggregationEngine.StormEvent> events = EventsFile.Load(Path, Owner.EventsManager.EventGroups);
				Owner.mainForm.ModelBridge.string_7 = Path;
				// Events are added or replaced one at a time, in the order the file returned them.
				for (int i = 0; i < events.Count; i++)
				{
					Owner.EventsManager.AddOrReplaceEvent(events[i]);
				}
			}
		}
	}

	/// <summary>
	/// Resumable state machine for an async void import. State 0 marks a pending await on the
	/// worker task and -2 marks completion; any other value starts the import.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct AsyncEventsLoader : IAsyncStateMachine
	{
		public int State;

		public AsyncVoidMethodBuilder Builder;

		public GigaChart Owner;

		public string Path;

		private TaskAwaiter Awaiter;

		void IAsyncStateMachine.MoveNext()
		{
			int num = State;
			GigaChart gigaChart = Owner;
			try
			{
				TaskAwaiter taskAwaiter;
				// First entry queues RunImport on the thread pool. If the task has not finished,
				// it stores the awaiter, asks the builder to call MoveNext again on completion,
				// and returns.
				if (num != 0)
				{
					taskAwaiter = Task.Run(new Action(new EventsLoader
					{
						Owner = Owner,
						Path = Path
					}.RunImport)).GetAwaiter();
					if (!taskAwaiter.IsCompleted)
					{
						State = (num = 0);
						Awaiter = taskAwaiter;
						Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
						return;
					}
				}
				else
				{
					// Resumed entry takes back the stored awaiter and clears the field before
					// reading the result.
					taskAwaiter = Awaiter;
					Awaiter = default(TaskAwaiter);
					State = (num = -1);
				}
				// Rethrows any exception from the worker, which the catch below hands to the
				// builder.
				taskAwaiter.GetResult();
				// Runs only after the worker has finished and only when events exist. The last
				// argument tells renumbering whether the events tab is the selected one.
				if (gigaChart.EventsManager.EventCount() > 0)
				{
					gigaChart.EventsManager.RenumberEvents(null, true, gigaChart.control4_0.SelectedTab == gigaChart.ntpEvents);
					gigaChart.EventsManager.SelectCurrentSeries();
				}
			}
			catch (Exception exception)
			{
				State = -2;
				Builder.SetException(exception);
				return;
			}
			State = -2;
			Builder.SetResult();
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			Builder.SetStateMachine(stateMachine);
		}
	}

	private delegate void ExpandNodeHandler(TreeNode node, bool flag);

	private delegate void RefreshHandler();

	private delegate void NodePathHandler(TreeNode root, TreeNode group, TreeNode subgroup, TreeNode leaf);

	private enum ChartStatus
	{
		Idle,
		Loading,
		Loaded
	}

	public delegate bool FileMatcher(FileType fileType);

	private delegate void FlagHandler(bool flag);

	private delegate void NamedNodeHandler(string name, TreeNode node);

	private delegate void FileUpdateDelegate(FormMain formMain, TimeseriesLink timeseriesLink, bool flag);

	private delegate void PathUpdateDelegate(string path, bool flag);

	private delegate void BoolHandler(bool flag);

	/// <summary>
	/// Value range with scale and offset; the two-argument constructor uses Scale 100 and Offset 0.
	/// </summary>
	private struct EnvelopePoint
	{
		public double Maximum;

		public double Minimum;

		public double Offset;

		public double Scale;

		public EnvelopePoint(double minimum, double maximum)
		{
			Maximum = maximum;
			Minimum = minimum;
			Offset = 0.0;
			Scale = 100.0;
		}

		public EnvelopePoint(double minimum, double maximum, double scale, double offset)
		{
			Maximum = maximum;
			Offset = offset;
			Minimum = minimum;
			Scale = scale;
		}

		/// <summary>
		/// True only when all four fields are exactly equal; no tolerance is applied to the
		/// doubles.
		/// </summary>
		public bool IsSameRange(EnvelopePoint other)
		{
			bool result = true;
			if (Minimum != other.Minimum || Scale != other.Scale || Maximum != other.Maximum || Offset != other.Offset)
			{
				result = false;
			}
			return result;
		}
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ExportContext
	{
		public GigaChart Owner;

		public FileType File;

		public int Index;

		public TimeSeriesType SeriesType;
	}

	[StructLayout(LayoutKind.Auto)]
	private struct ExportRequest
	{
		public FunctionType Kind;

		public string Name;
	}

	/// <summary>
	/// Shared across TrySelectPath calls: Log gathers messages for missing nodes, while ExpandRoot
	/// and TargetNode keep the first match found.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct NodeSearchState
	{
		public GigaChart Owner;

		public StringBuilder Log;

		public GraphFavorite Series;

		public TreeNode ExpandRoot;

		public TreeNode TargetNode;
	}

	[StructLayout(LayoutKind.Auto)]
	private struct TreeRefreshContext
	{
		public TreeNode Root;

		public TreeNode Group;

		public TreeNode Subgroup;

		public TreeNode Leaf;

		public GigaChart Owner;

		public TreeNode FirstSelected;
	}

	[StructLayout(LayoutKind.Auto)]
	private struct SeriesCacheState
	{
		public Dictionary<string, GraphFavorite> Cache;

		public bool IsShared;
	}

	/// <summary>
	/// Descends from node through its child named by Dataset, then Variable, then Units. At the
	/// first missing child it logs a localized message naming that part and returns false. Function
	/// nodes under a variable are loaded on demand when it has no children yet. On success the
	/// units node is marked with SelectedKey and its parent and grandparent are expanded. A null
	/// node or source also gives false.
	/// </summary>
	private bool TrySelectPath(ScatterSource source, TreeNode node, ref NodeSearchState state)
	{
		if (node != null && source != null)
		{
			// Kept so every message names the starting node rather than the node reached.
			string parentName = node.Text;
			node = FindChildNode(node, source.Dataset);
			if (node == null)
			{
				state.Log.AppendLine(string.Format(Localizer2.GetLocalizedString("5253"), source.Dataset, parentName, source.Units, source.Variable));
				return false;
			}
			node = FindChildNode(node, source.Variable);
			if (node == null)
			{
				state.Log.AppendLine(string.Format(Localizer2.GetLocalizedString("5254"), source.Variable, parentName, source.Units));
				return false;
			}
			if (node.Nodes.Count == 0)
			{
				LoadFunctionNodes(node, false);
			}
			node = FindChildNode(node, source.Units);
			if (node == null)
			{
				state.Log.AppendLine(string.Format(Localizer2.GetLocalizedString("5255"), source.Units, parentName, source.Variable));
				return false;
			}
			// Records the variable node only once, and only when the variable name starts with the
			// active function's name, ignoring case.
			if (state.Series.ActiveFunction != null && state.ExpandRoot == null && source.Variable.StartsWith(state.Series.ActiveFunction.FunctionName, StringComparison.InvariantCultureIgnoreCase))
			{
				state.ExpandRoot = node.Parent;
			}
			node.Parent.Parent.Expand();
			node.Parent.Expand();
			node.ImageKey = SelectedKey;
			node.SelectedImageKey = SelectedKey;
			// The first units node matching the series label, ignoring case and surrounding
			// spaces, becomes the target.
			if (state.TargetNode == null && AppHelpers.EqualsIgnoreCaseTrimmed(source.Units, state.Series.Label))
			{
				state.TargetNode = node;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Visits every root, group, subgroup and leaf, and selects the series of leaves marked with
	/// SelectedKey. The break leaves a subgroup after its first marked leaf, so at most one leaf
	/// per subgroup is selected. FirstSelected keeps the earliest such leaf across the tree.
	/// </summary>
	private void ProcessSelectedNodes(ref TreeRefreshContext context)
	{
		if (context.Root != null)
		{
			for (int i = 0; i < context.Root.Nodes.Count; i++)
			{
				context.Group = context.Root.Nodes[i];
				for (int j = 0; j < context.Group.Nodes.Count; j++)
				{
					context.Subgroup = context.Group.Nodes[j];
					for (int k = 0; k < context.Subgroup.Nodes.Count; k++)
					{
						context.Leaf = context.Subgroup.Nodes[k];
						if (context.Leaf.SelectedImageKey == SelectedKey)
						{
							SelectTreeNodeSeries(context.Leaf);
							if (context.FirstSelected == null)
							{
								context.FirstSelected = context.Leaf;
							}
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the cached series for the name, or creates one carrying the state's IsShared flag
	/// and caches it, so repeated names share one instance.
	/// </summary>
	private static GraphFavorite GetOrAddSeries(string name, ref SeriesCacheState state)
	{
		GraphFavorite result;
		if (state.Cache.ContainsKey(name))
		{
			state.Cache.TryGetValue(name, out result);
		}
		else
		{
			result = (new GraphFavorite(name)
			{
				IsShared = state.IsShared
			});
			state.Cache.Add(name, result);
		}
		return result;
	}
}
/// <summary>
/// Writes its target file as text produced by the owning chart.
/// </summary>
internal class FileSaver
{
	internal FileType Target;

	private GigaChart chart;

	internal FileSaver(FileType target, GigaChart owner)
	{
		Target = target;
		chart = owner;
	}

	/// <summary>
	/// Returns true only when the export produced text and the file was written. A null target,
	/// empty path, empty export or any exception gives false; an exception also shows an error
	/// dialog.
	/// </summary>
	internal bool SaveFile()
	{
		bool showScenarios = chart.IsShowScenariosChecked();
		if (Target == null)
		{
			return false;
		}
		if (string.IsNullOrEmpty(Target.FilePath))
		{
			return false;
		}
		try
		{
			// While the scenarios option is checked the refresh timer is paused. The finally block
			// resumes it on every exit from the try, including the empty-export return.
			if (showScenarios)
			{
				chart.SetRefreshTimerEnabled(false);
			}
			AppHelpers.ShowWaitCursor();
			string value = chart.ExportFileToText(Target);
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			StreamWriter streamWriter = new StreamWriter(new FileStream(Target.FilePath, FileMode.Create, FileAccess.Write), AppHelpers.DefaultEncoding());
			streamWriter.Write(value);
			streamWriter.Close();
			// All stored dates take the new write time and the changed flag is cleared, so the
			// file counts as freshly loaded and unmodified.
			Target.FileDate = File.GetLastWriteTime(Target.FilePath);
			Target.HasChanged = false;
			Target.LastCheckDate = Target.FileDate;
			Target.LastLoad = Target.FileDate;
			return true;
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
			if (showScenarios)
			{
				chart.SetRefreshTimerEnabled(true);
			}
		}
		return false;
	}
}
