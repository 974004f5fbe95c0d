/*
 * Base for one sync step named after a project item, whose code becomes objectType and indexes
 * project.Lists. Subclasses override ApplyChanges to copy from the active project into a target in
 * mode Value0, Value1 or Value2, CheckTreeNode to record user choices, and CheckVersion to refuse
 * unsupported targets. Shared helpers copy whole objects by ID, record added and updated IDs, and
 * log a summary through the static logger. Initialize must run before any logging, because it sets
 * the logger and the localized formats that every subclass uses.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;

internal class ProjectSyncTask
{
	public string GetName()
	{
		return this.name;
	}

	public int GetObjectType()
	{
		return this.objectType;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected string GetWarning()
	{
		return this.warning;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected void SetWarning(string value)
	{
		this.warning = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected TBaseProject GetMainProject()
	{
		return AppContext.MainForm.GetActiveProject();
	}

	internal static void Initialize(Action<string> log)
	{
		ProjectSyncTask.itemCountFormat = Localizer2.GetLocalizedString("412");
		// completionMessage is the count format filled with an empty string and trimmed, giving a
		// form of the same text without a count.
		ProjectSyncTask.completionMessage = string.Format(ProjectSyncTask.itemCountFormat, string.Empty).Trim();
		ProjectSyncTask.logger = log;
	}

	internal ProjectSyncTask(string name)
	{
		this.name = name;
		this.objectType = AppContext.MainForm.ProjectCtrl.GetItemCode(name);
	}

	/// <summary>
	/// Must run at the start of each ApplyChanges that records IDs, because the builders are null
	/// until the first call.
	/// </summary>
	protected void ResetCounters()
	{
		this.addedIds = new StringBuilder();
		this.updatedIds = new StringBuilder();
		this.addedCount = 0;
		this.updatedCount = 0;
	}

	public override string ToString()
	{
		return this.GetName();
	}

	internal virtual void ApplyChanges(TBaseProject targetProject, DrawMode2 mode)
	{
	}

	/// <summary>
	/// Clearing the warning keeps ReportSummary from repeating one left by an earlier check.
	/// </summary>
	internal virtual bool CheckVersion(SwmmVersions.SwmmVersion version)
	{
		this.SetWarning(null);
		return true;
	}

	internal virtual bool CheckTreeNode(NTreeNode node)
	{
		return false;
	}

	protected virtual string GetTypeName(int typeIndex)
	{
		return AppContext.MainForm.GetActiveProject().GetListDisplayName(typeIndex);
	}

	/// <summary>
	/// Maps selected shape names, ignoring case, to their position in the selection. Empty names
	/// and repeats are skipped, so the first one wins. Example: selected names A, a, B give {A:0,
	/// B:2}.
	/// </summary>
	protected Dictionary<string, int> BuildNameIndex(TGIS_LayerVector layer)
	{
		Dictionary<string, int> selectedNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			string name = ShapeExtensions.GetName(layer.GetShape(shapeIds[i]).MakeEditable());
			if (!string.IsNullOrEmpty(name) && !selectedNames.ContainsKey(name))
			{
				selectedNames.Add(name, i);
			}
		}
		return selectedNames;
	}

	/// <summary>
	/// Copies whole objects. Value1 copies only IDs already in the target, Value0 only selected
	/// IDs, and Value2 or any other mode copies all of them. A matched ID is removed from
	/// targetObjects and logged as updated, so the caller must put the returned copies back.
	/// </summary>
	protected virtual List<TObject> TransferObjects(TBaseProject sourceProject, TBaseProject targetProject, Dictionary<string, int> selectedNames, DrawMode2 mode)
	{
		List<TObject> transferred = new List<TObject>();
		Dictionary<string, TObject> sourceObjects = sourceProject.Lists[this.GetObjectType()];
		Dictionary<string, TObject> targetObjects = targetProject.Lists[this.GetObjectType()];
		foreach (TObject tobject in sourceObjects.Values)
		{
			bool isNew = true;
			if (mode == DrawMode2.Value1)
			{
				if (!targetObjects.ContainsKey(tobject.ID))
				{
					continue;
				}
				targetObjects.Remove(tobject.ID);
				this.RecordId(tobject.ID, false);
				isNew = false;
			}
			else if (mode == DrawMode2.Value0)
			{
				if (!selectedNames.ContainsKey(tobject.ID))
				{
					continue;
				}
				if (targetObjects.ContainsKey(tobject.ID))
				{
					targetObjects.Remove(tobject.ID);
					this.RecordId(tobject.ID, false);
					isNew = false;
				}
			}
			TObject tobject2 = tobject.CreateCopy();
			transferred.Add(tobject2);
			if (isNew)
			{
				this.RecordId(tobject2.ID, true);
			}
		}
		return transferred;
	}

	/// <summary>
	/// Appends tab-prefixed IDs and breaks the line before every tenth after the first. Example:
	/// the eleventh ID, seen at count 10, starts line two, so each line holds ten IDs.
	/// </summary>
	protected void RecordId(string id, bool isNew)
	{
		if (isNew)
		{
			if (this.addedCount > 0 && this.addedCount % 10 == 0)
			{
				this.addedIds.AppendLine();
			}
			this.addedIds.Append("\t" + id);
			this.addedCount++;
			return;
		}
		if (this.updatedCount > 0 && this.updatedCount % 10 == 0)
		{
			this.updatedIds.AppendLine();
		}
		this.updatedIds.Append("\t" + id);
		this.updatedCount++;
	}

	/// <summary>
	/// Logs a heading if anything changed, or a localized message in Value1 when nothing matched.
	/// It then logs the warning, the added block and the updated block. The updated count gets a
	/// leading break only when an added block comes before it.
	/// </summary>
	protected void ReportSummary(string typeName, DrawMode2 mode)
	{
		if (this.addedCount > 0 || this.updatedCount > 0)
		{
			ProjectSyncTask.logger("\r\n" + typeName + AppConstants.ColonSeparator());
		}
		else if (mode == DrawMode2.Value1)
		{
			ProjectSyncTask.logger("\r\n" + typeName + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("10844"));
		}
		if (this.GetWarning() != null)
		{
			ProjectSyncTask.logger("\r\n" + this.GetWarning());
		}
		if (this.addedCount > 0)
		{
			string format = Localizer2.GetLocalizedString("413");
			ProjectSyncTask.logger(string.Format(format, this.addedCount));
			ProjectSyncTask.logger(this.addedIds.ToString());
		}
		if (this.updatedCount > 0)
		{
			if (this.addedCount > 0)
			{
				ProjectSyncTask.logger("\r\n" + string.Format(ProjectSyncTask.itemCountFormat, this.updatedCount));
			}
			else
			{
				ProjectSyncTask.logger(string.Format(ProjectSyncTask.itemCountFormat, this.updatedCount));
			}
			ProjectSyncTask.logger(this.updatedIds.ToString());
		}
	}

	/// <summary>
	/// Checks two levels only. A checked top-level KindedTreeNode is passed on directly. Any other
	/// top-level node is treated as a group, and its checked children are passed on. Deeper nodes
	/// are never visited.
	/// </summary>
	internal void CheckCheckedNodes(NTreeNode root)
	{
		foreach (object obj in root.Nodes)
		{
			NTreeNode ntreeNode = (NTreeNode)obj;
			KindedTreeNode kindedNode = ntreeNode as KindedTreeNode;
			if (kindedNode != null)
			{
				if (kindedNode.CheckState == ItemCheckState.Checked)
				{
					this.CheckTreeNode(kindedNode);
				}
			}
			else
			{
				foreach (object obj2 in ntreeNode.Nodes)
				{
					NTreeNode ntreeNode2 = (NTreeNode)obj2;
					if (ntreeNode2.CheckState == ItemCheckState.Checked)
					{
						this.CheckTreeNode(ntreeNode2);
					}
				}
			}
		}
	}

	private readonly string name;

	private readonly int objectType;

	private string warning;

	/// <summary>
	/// Localized count format set by Initialize, also used for updated counts and junction counts.
	/// </summary>
	protected static string itemCountFormat;

	protected static string completionMessage;

	/// <summary>
	/// Shared log sink set by Initialize; it is null until that call.
	/// </summary>
	internal static Action<string> logger;

	private StringBuilder addedIds;

	private StringBuilder updatedIds;

	private int addedCount;

	private int updatedCount;
}
