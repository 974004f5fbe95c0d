/*
 * Merges chosen sections of another model input file into the active project. Execute loads
 * filePath into sourceProject and asks for confirmation when unit systems differ or, on SWMM,
 * option 27 differs. It then dispatches each checked tree text by its item code to a SWMM or
 * EPANET switch. Layer and list sections go through LayerSyncBase or ObjectSyncChange importers
 * whose counts feed a report, while options, notes, rules, climatology and demands are copied or
 * merged directly. hasChanges and logBuilder gather results across steps and decide the report and
 * status refresh, and static members build the selection tree and remove single objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;
using TatukGIS.NDK;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System.Windows.Forms;
using System.Linq;

class ProjectMerger
{
	/// <summary>
	/// One of the six item kinds that GetTrackedKinds returns together.
	/// </summary>
	private const int TrackedKind1 = 1;

	private const int TrackedKind6 = 6;

	private const int TrackedKind7 = 7;

	private const int TrackedKind8 = 8;

	private const int TrackedKind11 = 11;

	private const int TrackedKind12 = 12;

	protected FormMain mainForm;

	protected FormImport importForm;

	/// <summary>
	/// Project receiving the merge, taken from the main form's active project in the constructor.
	/// </summary>
	protected TBaseProject targetProject;

	/// <summary>
	/// Project read from filePath by LoadTargetProject; it is null until Execute calls that method.
	/// </summary>
	protected TBaseProject sourceProject;

	/// <summary>
	/// Collects per-section messages through AppendLog; WriteReport emits anything only when this
	/// is non-empty.
	/// </summary>
	private StringBuilder logBuilder;

	/// <summary>
	/// Raised by any step that changes the target; decides whether Execute refreshes the main form
	/// status.
	/// </summary>
	private bool hasChanges;

	/// <summary>
	/// Input file to merge; it must be set before Execute, which loads it.
	/// </summary>
	internal string filePath;

	/// <summary>
	/// Texts of the checked tree nodes, filled by LoadSelectedItems, which must run before Execute;
	/// ImportKind26 and ImportKind27 remove entries from it.
	/// </summary>
	protected List<string> selectedItems;

	/// <summary>
	/// Read by MergeRules together with skipAll to choose how incoming control rules are merged
	/// without prompting.
	/// </summary>
	internal bool overwriteAll;

	internal bool skipAll;

	internal bool skipDependentLinks;

	internal string pendingName;

	internal bool forceReplace;

	internal string pendingTitle;

	/// <summary>
	/// Every importer run, in run order; each becomes one row of the change table.
	/// </summary>
	private List<ObjectImporter> importers;

	/// <summary>
	/// True when a selected SWMM item has code 36; when false, RunImporter clears Inlet on links in
	/// section 8.
	/// </summary>
	private bool hasTimeArray;

	internal readonly string ImportTitle;

	internal readonly string DialogCaption;

	internal readonly string DialogHeading;

	/// <summary>
	/// Localized names in a fixed order, built once in the constructor.
	/// </summary>
	protected readonly string[] ObjectTypeNames;

	/// <summary>
	/// Only targetProject is resolved here; sourceProject, filePath and selectedItems come later,
	/// so the caller sets filePath and calls LoadSelectedItems before Execute.
	/// </summary>
	internal ProjectMerger(FormImport form)
	{
		importForm		= form;
		mainForm			= AppContext.MainForm;
		targetProject		= mainForm.GetActiveProject();
		overwriteAll				= false;
		skipAll				= false;
		skipDependentLinks				= false;
		forceReplace				= false;
		logBuilder		= new StringBuilder();
		hasChanges				= false;
		importers				= new List<ObjectImporter>();

		ImportTitle			= ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("258"), false);
		DialogCaption			= Localizer2.GetLocalizedString("413");
		DialogHeading			= Localizer2.GetLocalizedString("412");

		ObjectTypeNames		    = new string[] {
			Localizer2.GetLocalizedString("271"),
			Localizer2.GetLocalizedString("135"),
			Localizer2.GetLocalizedString("272"),
			Localizer2.GetLocalizedString("273"),
			Localizer2.GetLocalizedString("274"),
			Localizer2.GetLocalizedString("275"),
			Localizer2.GetLocalizedString("276"),
			Localizer2.GetLocalizedString("277"),
			Localizer2.GetLocalizedString("278"),
			Localizer2.GetLocalizedString("279"),
			Localizer2.GetLocalizedString("280"),
			Localizer2.GetLocalizedString("281"),
			Localizer2.GetLocalizedString("282"),
			Localizer2.GetLocalizedString("283"),
			Localizer2.GetLocalizedString("284"),
			Localizer2.GetLocalizedString("285"),
			Localizer2.GetLocalizedString("286"),
			Localizer2.GetLocalizedString("287"),
			Localizer2.GetLocalizedString("288"),
			Localizer2.GetLocalizedString("289"),
			Localizer2.GetLocalizedString("290"),
			Localizer2.GetLocalizedString("291"),
			Localizer2.GetLocalizedString("292"),
			Localizer2.GetLocalizedString("293"),
			Localizer2.GetLocalizedString("294"),
			Localizer2.GetLocalizedString("295"),
			Localizer2.GetLocalizedString("296"),
			Localizer2.GetLocalizedString("297"),
			Localizer2.GetLocalizedString("298"),
			Localizer2.GetLocalizedString("299"),
			Localizer2.GetLocalizedString("300"),
		};
	}

	/// <summary>
	/// Snapshots the checked node texts; Execute iterates this list and may shrink it.
	/// </summary>
	internal void LoadSelectedItems(NTreeViewEx treeView)
	{
		selectedItems = FormImport.GetCheckedNodeTexts(treeView);
	}


	/// <summary>
	/// Allocates a new array on each call, so a caller changing it does not affect later calls.
	/// </summary>
	protected int[] GetTrackedKinds()
	{
		return new int[6] {
			TrackedKind1,
			TrackedKind6,
			TrackedKind7,
			TrackedKind8,
			TrackedKind11,
			TrackedKind12
		};
	}

	/// <summary>
	/// Order matters here. Kinds 26 and 27 are imported first and removed from selectedItems so the
	/// loop does not import them twice. UpdateHasTimeArray runs before the loop because RunImporter
	/// reads hasTimeArray.
	/// </summary>
	internal void Execute()
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			LoadTargetProject();
			// If either project is null, nothing is imported, but the report and refresh steps
			// after the try still run.
			if (targetProject != null && sourceProject != null)
			{
				// Declining either dialog returns from inside try: finally restores the cursor,
				// but WriteReport and the refresh are skipped.
				if (!ConfirmUnitSystem())
				{
					return;
				}

				if (!ConfirmMatchingOption())
				{
					return;
				}

				ImportKind26();
				ImportKind27();
				UpdateHasTimeArray();

                // The engine is checked per item because the same code means different sections in
                // the SWMM and EPANET switches.
                for (int j = 0; j < selectedItems.Count; j++)
				{
					if (mainForm.IsEpanetEngine())
					{
						ImportEpanetItem(selectedItems[j]);
					}
					else
					{
						ImportSwmmItem(selectedItems[j]);
					}
				}

				OnImportCompleted();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}

        WriteReport();
	 
        if (hasChanges)
	    {
	        mainForm.RefreshStatusSafe(true);
	    }
	}

	/// <summary>
	/// Only under the SWMM engine, looks for any selected item with code 36 and stops at the first
	/// match; under EPANET the flag stays false.
	/// </summary>
	private void UpdateHasTimeArray()
	{
		hasTimeArray = false;
		if (mainForm.IsSwmmEngine())
		{
			for (int i = 0; i < selectedItems.Count; i++)
			{
				if (mainForm.ProjectCtrl.GetItemCode(selectedItems[i]) == 36)
				{
					hasTimeArray = true;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Hook for subclasses, reached only after every selected item was processed with no exception
	/// or declined dialog.
	/// </summary>
	protected virtual void OnImportCompleted()
	{
	}

	/// <summary>
	/// Returns true without prompting when unit systems match; otherwise it shows a two-button
	/// dialog naming both projects, and only button 1 continues.
	/// </summary>
	private bool ConfirmUnitSystem()
	{
		if (targetProject.UnitSystem != sourceProject.UnitSystem)
		{
			TaskDialog dialog = new TaskDialog(importForm);
			string str = null;
			string str2 = Localizer2.GetLocalizedString("604");
			string str3 = Localizer2.GetLocalizedString("9691");
			dialog.AddButtonWithDetail(1, Resources.greenCheckMark48, str2, str3);
			str2 = Localizer2.GetLocalizedString("32");
			str3 = Localizer2.GetLocalizedString("9692");
			dialog.AddButtonWithDetail(2, Resources.cancel48, str2, str3);
			str = string.Format(Localizer2.GetLocalizedString("9693"), targetProject.GetDisplayName());
			str3 = string.Format(Localizer2.GetLocalizedString("9694"), sourceProject.GetDisplayName());
			dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("442"), str, str3, TaskDialogButtons.None, 2);
			if (dialog.ShowDialog() != 1)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// SWMM only: compares Options.Data[27] of both projects via
	/// AppHelpers.EqualsIgnoreCaseTrimmed. On mismatch it shows the same two buttons as
	/// ConfirmUnitSystem with both values in the text, and only button 1 continues.
	/// </summary>
	private bool ConfirmMatchingOption()
	{
		if (mainForm.IsSwmmEngine() && !AppHelpers.EqualsIgnoreCaseTrimmed(targetProject.Options.Data[27], sourceProject.Options.Data[27]))
		{
			TaskDialog dialog = new TaskDialog(importForm);
			string str = null;
			string str2 = Localizer2.GetLocalizedString("604");
			string str3 = Localizer2.GetLocalizedString("9691");
			dialog.AddButtonWithDetail(1, Resources.greenCheckMark48, str2, str3);
			str2 = Localizer2.GetLocalizedString("32");
			str3 = Localizer2.GetLocalizedString("9692");
			dialog.AddButtonWithDetail(2, Resources.cancel48, str2, str3);
			str = string.Format(Localizer2.GetLocalizedString("9695"), targetProject.Options.Data[27]);
			str3 = string.Format(Localizer2.GetLocalizedString("9696"), sourceProject.Options.Data[27]);
			dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("442"), str, str3, TaskDialogButtons.None, 2);
			if (dialog.ShowDialog() != 1)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// If nothing was appended through AppendLog, no report is written, even when importers
	/// recorded counts.
	/// </summary>
	private void WriteReport()
	{
		string text = logBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			string report = BuildReport();
			string title = GetReportTitle();
			text = report + "\r\n" + text;
			mainForm.WriteLogMessage(text, title);
		}
	}

	/// <summary>
	/// Dispatches one SWMM item by its code. Codes 26 and 27 never arrive here because ImportKind26
	/// and ImportKind27 removed them, and unlisted codes such as 13 are ignored.
	/// </summary>
	private void ImportSwmmItem(string itemName)
	{
		int itemCode = mainForm.ProjectCtrl.GetItemCode(itemName);
		switch (itemCode)
		{
		case 0:
			// Notes and options in this switch go to mainForm.GetProject(), not to targetProject.
			mainForm.GetProject().NotesObj.ParseLines(sourceProject.NotesObj.Lines);
			hasChanges = true;
			break;
		case 1:
		{
			// Options are assigned as a whole; interface, report and name settings and Events come
			// along only when the source is a TProject.
			mainForm.GetProject().Options = sourceProject.Options;
			TProject tProject = sourceProject as TProject;
			if (tProject != null)
			{
				mainForm.GetProject().IfaceFiles	= tProject.IfaceFiles;
				mainForm.GetProject().ReportAllLinks = tProject.ReportAllLinks;
				mainForm.GetProject().ReportAllNodes = tProject.ReportAllNodes;
				mainForm.GetProject().ReportAllSub	= tProject.ReportAllSub;
				mainForm.GetProject().NodeNames		= tProject.NodeNames;
				mainForm.GetProject().LinkNames		= tProject.LinkNames;
				mainForm.GetProject().SubNames		= tProject.SubNames;
				mainForm.GetProject().Events		= tProject.Events;
			}

			hasChanges			= true;
			break;
		}

		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 12:
			// Layer-backed sections use LayerSyncBase, while the list sections below use
			// ObjectSyncChange.
			ImportLayerItems(itemCode, itemName);
			break;
		case 2:
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
		case 20:
		case 21:
		case 22:
		case 23:
		case 24:
		case 25:
		case 28:
		case 31:
		case 32:
		case 35:
		case 36:
			ImportListItems(itemCode, itemName);
			break;
		case 29:
			// hasChanges is raised only when MergeRules reports an inserted or replaced rule.
			if (MergeRules())
			{
				hasChanges = true;
			}
			break;
		case 30:
			// Climatology is taken only from a TProject source; otherwise nothing changes.
			if (sourceProject is TProject)
			{
				mainForm.GetProject().Climatology = ((TProject)sourceProject).Climatology;
				hasChanges = true;
			}
			break;
		}
	}

	/// <summary>
	/// Each helper builds one importer for the section and hands it to RunImporter.
	/// </summary>
	private void ImportLayerItems(int kind, string itemName)
	{
		LayerSyncBase importer = new LayerSyncBase(kind, itemName, this);
		RunImporter(importer);
	}

	private void ImportListItems(int kind, string itemName)
	{
		ObjectSyncChange importer = new ObjectSyncChange(kind, itemName, this);
		RunImporter(importer);
	}

	private void RunImporter(ObjectImporter importer)
	{
		// Objects come from the source project's section given by the importer's SectionIndex.
		List<IIdentified> list = sourceProject.GetListItems(importer.SectionIndex);

		// With no code-36 item selected, Inlet is cleared on each TLink in SWMM section 8 before
		// import; this edits the source objects themselves.
		if (mainForm.IsSwmmEngine() && importer.SectionIndex == 8 && !hasTimeArray)
		{
			foreach (var item in list)
            {
				if (item is TLink && ((TLink)item).Inlet != null)
				{
					((TLink)item).Inlet = null;
				}
			}
		}

		importer.ImportObjects(list);
		// Recorded even when nothing was added or updated, so every section that ran appears in
		// the change table.
		RecordChange(importer);
	}

	protected void RecordChange(ObjectImporter importer)
	{
		importers.Add(importer);


		if (importer.AddedCount > 0 || importer.UpdatedCount > 0)
		{
			hasChanges = true;
		}
	}

	/// <summary>
	/// Imports at most the first item with code 27, then removes it so the main loop skips it; the
	/// loop breaks right after RemoveAt, so the shifted indices are never read.
	/// </summary>
	private void ImportKind27()
	{
		if (mainForm.IsSwmmEngine())
		{
			for (int i = 0; i < selectedItems.Count; i++)
			{
				int itemCode = mainForm.ProjectCtrl.GetItemCode(selectedItems[i]);
				if (itemCode == 27)
				{
					ObjectSyncChange importer = new ObjectSyncChange(itemCode, selectedItems[i], this);
					RunImporter(importer);
					selectedItems.RemoveAt(i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same as ImportKind27 but for code 26; Execute calls this one first, so a code-26 section is
	/// imported before code 27.
	/// </summary>
	private void ImportKind26()
	{
		if (mainForm.IsSwmmEngine())
		{
			for (int i = 0; i < selectedItems.Count; i++)
			{
				int itemCode = mainForm.ProjectCtrl.GetItemCode(selectedItems[i]);
				if (itemCode == 26)
				{
					ObjectSyncChange importer = new ObjectSyncChange(itemCode, selectedItems[i], this);
					RunImporter(importer);
					selectedItems.RemoveAt(i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// EPANET codes: 0–5 are layers and 6–7 are lists, while 8, 9, 10, 12 and 13 copy or merge
	/// directly; 11 and any other code are ignored. Unlike the SWMM path, options and notes go to
	/// targetProject.
	/// </summary>
	private void ImportEpanetItem(string itemName)
	{
		int itemCode = mainForm.ProjectCtrl.GetItemCode(itemName);
		switch (itemCode)
		{
		case 0:
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
			ImportLayerItems(itemCode, itemName);
			break;
		case 6:
		case 7:
			ImportListItems(itemCode, itemName);
			break;
		case 8:
			targetProject.Options	= sourceProject.Options;
			hasChanges = true;
			break;
		case 9:
			// SimpleControls are copied only when both projects are TProject2, and
			// SimpleRuleManager.ApplyRule runs afterwards.
			if (targetProject is TProject2 && sourceProject is TProject2)
			{
				((TProject2)targetProject).SimpleControls = ((TProject2)sourceProject).SimpleControls;
				hasChanges = true;
				SimpleRuleManager.ApplyRule();
			}
			break;
		case 10:
			if (MergeRules())
			{
				hasChanges = true;
			}
			break;
		case 12:
			targetProject.NotesObj.ParseLines(sourceProject.NotesObj.Lines);
			hasChanges = true;
			break;
		case 13:
			if (MergeJunctionDemands())
			{
				hasChanges = true;
			}
			break;
		}
	}

	/// <summary>
	/// Walks Lists[0] of the target and copies demands from the source object with the same ID when
	/// both are TJunc; IDs absent from the source and non-junctions are skipped. For example,
	/// target J1 and J2 against source J2 gives one copy and true; it returns false when no
	/// junction was updated or a project is null.
	/// </summary>
	private bool MergeJunctionDemands()
	{
		bool result = false;
		if (sourceProject != null && targetProject != null)
		{
            foreach (TObject tObject in targetProject.Lists[0].Values)
			{
				if (!sourceProject.Lists[0].ContainsKey(tObject.ID))
				{
					continue;
				}
				sourceProject.Lists[0].TryGetValue(tObject.ID, out var value);
				if (tObject is TJunc tJunc)
				{
					if (value is TJunc tJunc2)
					{
						tJunc.CopyDemandsFrom(tJunc2);
						// Refreshes the map shape after the demands change.
						tJunc.UpdateMapShape();
						result = true;
					}
				}
			}

			return result;
		}

		return false;
	}

	/// <summary>
	/// Joins the title, the current time in parentheses, the header, filePath, localized fragments
	/// around mainForm.gclass1_0.string_108, a dashed rule and the change table.
	/// </summary>
	private string BuildReport()
	{
		return GetReportTitle() + string.Format(" ({0})\r\n\r\n", DateTime.Now.ToString()) + GetReportHeader() + filePath + Localizer2.GetLocalizedString("403") + mainForm.gclass1_0.string_108 + Localizer2.GetLocalizedString("404") + Localizer2.GetLocalizedString("405") + "\t-----------------------------------------------\r\n" + BuildChangeTable();
	}

	/// <summary>
	/// Builds one tab-separated row per importer: the section name via PadWithSpaces with width 20,
	/// the added count with width 10, then the updated count. Returns an empty string when no
	/// importer ran.
	/// </summary>
	private string BuildChangeTable()
	{
		string text = string.Empty;
		for (int i = 0; i < importers.Count; i++)
		{
			text = text + "\t" + AppHelpers.PadWithSpaces(20, importers[i].SectionName) + "\t" + AppHelpers.PadWithSpaces(10, importers[i].AddedCount.ToString()) + "\t" + importers[i].UpdatedCount.ToString() + "\r\n";
		}

		return text;
	}

	/// <summary>
	/// Overridable header text; GetReportTitle below is used both inside the report and as the log
	/// title.
	/// </summary>
	protected virtual string GetReportHeader()
	{
		return ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("402"), false);
	}

	protected virtual string GetReportTitle()
	{
		return ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("406"), false);
	}

	/// <summary>
	/// Fills sourceProject from filePath, using InpFileLoader on EPANET and ProjectInputReader
	/// otherwise; it is virtual so subclasses can load differently.
	/// </summary>
	protected virtual void LoadTargetProject()
	{
		if (mainForm.IsEpanetEngine())
		{
			InpFileLoader loader = new InpFileLoader(mainForm);
			loader.Load(filePath, null);
			sourceProject = loader.Project();
			return;
		}

		ProjectInputReader reader = new ProjectInputReader(mainForm);
		reader.LoadFile(filePath, null);
		sourceProject = reader.Project();
	}

	/// <summary>
	/// Ignores null or empty text; otherwise it writes a line break, the heading with a colon, and
	/// then the text.
	/// </summary>
	internal void AppendLog(string heading, string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			logBuilder.AppendLine(string.Format("\r\n{0}:", heading));
			logBuilder.Append(text);
		}
	}

	/// <summary>
	/// Parses control rules from both projects, merges each source rule into the target's list, and
	/// writes the list back with SetControlRules. Each rule follows the overwriteAll branch, the
	/// skipAll branch or per-rule prompting. Returns true when any rule was logged as added or
	/// replaced.
	/// </summary>
	private bool MergeRules()
	{
		bool result = false;
		string str = "";
		// text holds ProjectControl.DataFolderPath, used both in the prompt and as the log
		// heading.
		string text = ProjectControl.DataFolderPath;
		// flag is set once the user picks Yes to all; later duplicates are then replaced without
		// asking.
		bool flag = false;
		if (sourceProject != null && targetProject != null)
		{
			List<KeywordItem> list = targetProject.ParseControlRules(null, false);
			List<KeywordItem> sourceRules = sourceProject.ParseControlRules(null, false);
			for (int i = 0; i < sourceRules.Count; i++)
			{
				KeywordItem item = sourceRules[i];
				string ruleName = item.Name;
				// With overwriteAll, a rule with no duplicate is inserted and logged with message
				// 409, and a duplicate CompositeKeyword is upserted without a log line or result
				// change. Other duplicates are left alone.
				if (overwriteAll)
				{
					if (!PremiseRule.ContainsDuplicate(list, item))
					{
						str = str + string.Format(Localizer2.GetLocalizedString("409"), ruleName);
						FormControl.InsertRule(list, item);
						result = true;
					}
					else if (item is CompositeKeyword)
					{
						((CompositeKeyword)item).Upsert(list);
					}

					continue;
				}

				// With skipAll, duplicates are upserted and logged with message 410, and a
				// non-duplicate CompositeKeyword is inserted without logging; other non-duplicates
				// are left out.
				if (skipAll)
				{
					if (PremiseRule.ContainsDuplicate(list, item))
					{
						item.Upsert(list);
						str = str + string.Format(Localizer2.GetLocalizedString("410"), ruleName);
						result = true;
					}
					else if (item is CompositeKeyword)
					{
						FormControl.InsertRule(list, item);
					}

					continue;
				}

				bool flag2 = false;
				if (PremiseRule.ContainsDuplicate(list, item))
				{
					flag2 = true;
					// CompositeKeyword duplicates skip the prompt and are upserted directly.
					if (!flag && !(item is CompositeKeyword))
					{
						DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("408"), text, ruleName), ImportTitle, MessageButtons.YesYesToAllNoCancel, MessageBoxIcon.Question);
						// Yes to all also applies to this rule, and No skips only this rule.
						// Cancel ends the loop, yet rules merged so far are still logged and saved
						// below.
						if (dlgResult == DlgResult.Yes2All)
						{
							flag = true;
						}
						else if (dlgResult != DlgResult.Yes)
						{
							if (dlgResult == DlgResult.Cancel)
							{
								break;
							}

							continue;
						}
					}

                    item.Upsert(list);
				}
				else
				{
					FormControl.InsertRule(list, item);
				}

				// flag2 separates a replaced duplicate, logged with message 410, from a newly
				// inserted rule, logged with 409.
				if (flag2)
				{
					str = str + string.Format(Localizer2.GetLocalizedString("410"), ruleName);
				}
				else
				{
					str = str + string.Format(Localizer2.GetLocalizedString("409"), ruleName);
				}

				result = true;
			}

			AppendLog(ProjectControl.DataFolderPath, str);
			// Runs whenever both projects exist, even if no rule changed, so the target rules are
			// rewritten from the parsed list.
			targetProject.SetControlRules(list);
			ControlRulesProperty.UpdateControlRuleFlags();
			return result;
		}

		return false;
	}

	/// <summary>
	/// Deletes an object's map shape and its entry in the active project's Lists[kind]; the shape
	/// is deleted before the list check. Returns false only when an active project exists and lacks
	/// the ID, otherwise true, including when there is no active project.
	/// </summary>
	internal static bool RemoveObject(TObject obj, int kind, StringBuilder log)
	{
		string iD = obj.ID;
		FormMain formMain = AppContext.MainForm;
		TBaseProject tBaseProject = formMain.GetActiveProject();

        // SWMM kinds are offset by 3 to get the layer index, so kind 5 maps to 2; EPANET uses kind
        // unchanged.
        int  y = formMain.IsEpanetEngine() ? kind : kind - 3;

		if (formMain.IsLayerTypeEnabled(y))
		{
            // Casts to TBaseNode, so obj must be a TBaseNode whenever this branch is taken.
            TGIS_Shape nodeShape = ((TBaseNode)obj).GetShape();
			if (nodeShape != null)
			{
				nodeShape.Layer.Delete(nodeShape.Uid);
				formMain.shapeNameIndexes[y].Unregister(iD);
			}
			else
			{
				// A missing shape is logged as message 411 plus the ID, but the list removal below
				// still proceeds.
				log.AppendLine(Localizer2.GetLocalizedString("411") + iD);
			}
		}
		else if (formMain.IsLayerTypeExtended(y))
		{
            TGIS_Shape extendedShape = formMain.gclass27_0.method_62(y, iD);
			if (extendedShape != null)
			{
				extendedShape.Layer.Delete(extendedShape.Uid);
				formMain.shapeNameIndexes[y].Unregister(iD);
			}
			else
			{
				log.AppendLine(Localizer2.GetLocalizedString("411") + iD);
			}
		}
		else if (formMain.IsKindZeroIndex(y))
		{
			TGIS_Shape objectShape = formMain.gclass27_0.method_55(obj.ID);
			if (objectShape != null)
			{
				objectShape.Layer.Delete(objectShape.Uid);
				// Here the name index is unregistered under kind - 3 whatever the engine.
				y = kind - 3;
				formMain.shapeNameIndexes[y].Unregister(iD);
			}
			else
			{
				log.AppendLine(Localizer2.GetLocalizedString("411") + iD);
			}
		}

		if (tBaseProject != null)
		{
			if (!(tBaseProject.Lists[kind].ContainsKey(iD)))
			{
				return false;
			}

			tBaseProject.Lists[kind].Remove(iD);
		}

		return true;
	}

	/// <summary>
	/// Rebuilds the tree for the current engine and expands it. It checks top-level nodes from
	/// index 3 on SWMM and from 0 on EPANET, so on SWMM the KeyDefault, KeyNone and KeyReset nodes
	/// start unchecked.
	/// </summary>
	internal static void PopulateTree(NTreeViewEx treeView)
	{
		treeView.Nodes.Clear();
		if (AppContext.MainForm.IsEpanetEngine())
		{
			PopulateEpanetTree(treeView);
		}
		else
		{
			PopulateSwmmTree(treeView);
		}

		treeView.ExpandAll();
		
        int startIndex = AppContext.MainForm.IsEpanetEngine() ? 0 : 3;

        for (int i = startIndex; i < treeView.Nodes.Count; i++)
		{
            ((NTreeNode)treeView.Nodes[i]).CheckState = ItemCheckState.Checked;
		}
	}

	/// <summary>
	/// Top-level order starts with three single keys, then group 439 with six entries and group
	/// 440. Group 440 holds subgroups 276 and 281, storage, an optional export pair and
	/// DataFolderPath. After these come the patterns group, a curve group with one child per curve
	/// kind, rain gages and map backdrop.
	/// </summary>
	private static void PopulateSwmmTree(NTreeViewEx treeView)
	{
		NTreeNode nTreeNode = new CheckableTreeNode(ProjectControl.KeyDefault);
		treeView.Nodes.Add(nTreeNode);
		nTreeNode = new CheckableTreeNode(ProjectControl.KeyNone);
		treeView.Nodes.Add(nTreeNode);
		nTreeNode = new CheckableTreeNode(ProjectControl.KeyReset);
		treeView.Nodes.Add(nTreeNode);
		nTreeNode = new CheckableTreeNode(Localizer2.GetLocalizedString("439"));
		NTreeNode nTreeNode2 = new CheckableTreeNode(ProjectControl.FileExtension);
		nTreeNode.Nodes.Add(nTreeNode2);
		nTreeNode2 = new CheckableTreeNode(AppConstants.ToolbarLabels()[0]);
		nTreeNode.Nodes.Add(nTreeNode2);
        nTreeNode2 = new CheckableTreeNode(ProjectControl.FileNameColumn);
		nTreeNode.Nodes.Add(nTreeNode2);
		nTreeNode2 = new CheckableTreeNode(ProjectControl.DateColumn);
		nTreeNode.Nodes.Add(nTreeNode2);
		nTreeNode2 = new CheckableTreeNode(ProjectControl.KeyJunctions);
		nTreeNode.Nodes.Add(nTreeNode2);
		nTreeNode2 = new CheckableTreeNode(ProjectControl.DurationColumn);
		nTreeNode.Nodes.Add(nTreeNode2);
		treeView.Nodes.Add(nTreeNode);
		nTreeNode = new CheckableTreeNode(Localizer2.GetLocalizedString("440"));
		nTreeNode2 = new CheckableTreeNode(Localizer2.GetLocalizedString("276"));
		NTreeNode nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[1]);
		nTreeNode2.Nodes.Add(nTreeNode3);
		nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[2]);
		nTreeNode2.Nodes.Add(nTreeNode3);
		nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[3]);
		nTreeNode2.Nodes.Add(nTreeNode3);
        nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[4]);
		nTreeNode2.Nodes.Add(nTreeNode3);
		nTreeNode.Nodes.Add(nTreeNode2);
		nTreeNode2 = new CheckableTreeNode(Localizer2.GetLocalizedString("281"));
		nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[5]);
		nTreeNode2.Nodes.Add(nTreeNode3);
		nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[6]);
		nTreeNode2.Nodes.Add(nTreeNode3);
		nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[7]);
		nTreeNode2.Nodes.Add(nTreeNode3);
		nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[8]);
		nTreeNode2.Nodes.Add(nTreeNode3);
        nTreeNode3 = new CheckableTreeNode(AppConstants.ToolbarLabels()[9]);
		nTreeNode2.Nodes.Add(nTreeNode3);
		nTreeNode.Nodes.Add(nTreeNode2);
		nTreeNode2 = new CheckableTreeNode(ProjectControl.KeyStorage);
		nTreeNode.Nodes.Add(nTreeNode2);
		// The two export entries are added only when IsSwmmVersionAtLeast returns true.
		if (AppContext.MainForm.IsSwmmVersionAtLeast())
		{
			nTreeNode2 = new CheckableTreeNode(ProjectControl.ExportFileFilter);
			nTreeNode.Nodes.Add(nTreeNode2);
			nTreeNode2 = new CheckableTreeNode(ProjectControl.ExportFolderLabel);
			nTreeNode.Nodes.Add(nTreeNode2);
		}

		nTreeNode2 = new CheckableTreeNode(ProjectControl.DataFolderPath);
		nTreeNode.Nodes.Add(nTreeNode2);
        treeView.Nodes.Add(nTreeNode);
		// The group caption uses key 4160 under Chinese and 441 otherwise.
		nTreeNode = new CheckableTreeNode((!(Localizer2.GetLanguage() == Localizer2.Languages.Chinese)) ? Localizer2.GetLocalizedString("441") : Localizer2.GetLocalizedString("4160"));
		nTreeNode2 = new CheckableTreeNode(ProjectControl.KeyPatterns);
		nTreeNode.Nodes.Add(nTreeNode2);
		nTreeNode2 = new CheckableTreeNode(ProjectControl.EndDateLabel);
		nTreeNode.Nodes.Add(nTreeNode2);
		treeView.Nodes.Add(nTreeNode);
		nTreeNode = new CheckableTreeNode(Localizer2.GetLocalizedString("291"));
		for (int i = 0; i < FormCurve.LocalizedCurveKindNames().Length; i++)
		{
			nTreeNode2 = new CheckableTreeNode(FormCurve.LocalizedCurveKindNames()[i]);
			nTreeNode.Nodes.Add(nTreeNode2);
		}

		treeView.Nodes.Add(nTreeNode);

        nTreeNode = new CheckableTreeNode(ProjectControl.KeyRainGages);
        treeView.Nodes.Add(nTreeNode);
        nTreeNode = new CheckableTreeNode(ProjectControl.KeyMapBackdrop);
        treeView.Nodes.Add(nTreeNode);
    }

	/// <summary>
	/// Builds a flat list of plain NTreeNode items from GetTreeItems, in its order.
	/// </summary>
	private static void PopulateEpanetTree(NTreeViewEx treeView)
	{
		string[] treeItems = GetTreeItems();
		foreach (string nLightUIItem in treeItems)
		{
			NTreeNode nTreeNode = new NTreeNode();
			nTreeNode.Text = nLightUIItem;
			treeView.Nodes.Add(nTreeNode);
		}
	}

	/// <summary>
	/// Order is KeyDefault, KeyNone, each ObjectGroupNames entry, then the simple controls,
	/// DataFolderPath, advanced, legend and calibration keys.
	/// </summary>
	internal static string[] GetTreeItems()
	{
		List<string> list = new List<string>
		{
			ProjectControl.KeyDefault,
			ProjectControl.KeyNone
		};
		list.AddRange(ModelConstants.ObjectGroupNames);
		list.Add(ProjectControl.KeySimpleControls);
		list.Add(ProjectControl.DataFolderPath);
		list.Add(ProjectControl.KeyAdvanced);
		list.Add(ProjectControl.KeyLegend);
		list.Add(ProjectControl.KeyCalibration);
		return list.ToArray();
	}
}
