/*
 * Finds LID controls in list 32 that settings below certain LeftMargin() thresholds cannot hold,
 * reports each group as a table, and removes or resets them in Undo. Below 50021 the whole list is
 * reported by count only. Otherwise Execute records its findings in unsupportedLids and the has...
 * flags. Undo reads those fields, so it depends on Execute having run on the same instance.
 * Process types 6 and 7 are collected by extra instances that are added as separate items.
 */
using System;
using System.Collections.Generic;


internal class LidControlCheck : UpgradeStep
{
	/// <summary>
	/// IDs of LIDs whose process type was collected. Undo removes these from list 32 and from every
	/// subcatchment's LID usages.
	/// </summary>
	private List<ObjectReference> unsupportedLids;

	/// <summary>
	/// Each has... flag records that a table was written for that finding. Undo uses the flag to
	/// reset that slot in every LID, not only in the reported ones.
	/// </summary>
	private bool hasPavementLayer5;

	private bool hasPavementLayer6;

	private bool hasDrainLayer4;

	private bool hasDrainLayer5;

	/// <summary>
	/// Set inside CheckDrainLayerText rather than by an assignment in Execute. The same holds for
	/// hasDrainRemovals and hasCoveredLids.
	/// </summary>
	private bool hasDrainLayer6;

	private bool hasDrainRemovals;

	private bool hasCoveredLids;

	internal LidControlCheck(ReportBuilder builder)
		: base(builder)
	{
		// Allocated here so that a fresh instance, such as the one AddProcessTypeCheck builds, can
		// append to it and report Count at once.
		unsupportedLids = new List<ObjectReference>();
	}

	internal override void Execute()
	{
		if (Project().LeftMargin() < 50021.0)
		{
			// Below 50021 only the count is reported. The return skips every later check, and Undo
			// then clears everything.
			if (Project().Project().Lists[32].Count > 0)
			{
				Project().AddItem(this);
				Project().WriteLine(string.Format(Localizer2.GetLocalizedString("3621"), Project().Title(), Project().Project().Lists[32].Count));
			}
			return;
		}
		// From 50021 up to 51006, type 5 is collected into this instance and types 6 and 7 each
		// get their own instance. From 51006 up to 51009, only type 7 is collected, here.
		if (Project().LeftMargin() < 51006.0)
		{
			CollectProcessType(5);
			AddProcessTypeCheck(6);
			AddProcessTypeCheck(7);
		}
		else if (Project().LeftMargin() < 51009.0)
		{
			CollectProcessType(7);
		}
		if (Project().LeftMargin() < 51013.0)
		{
			// Pavement slots 5 and 6 and drain slots 4 and 5 are numeric checks. Drain slot 6 is
			// checked for any text.
			hasPavementLayer5 = CheckPavementLayer(5, Localizer2.GetLocalizedString("9852"));
			hasPavementLayer6 = CheckPavementLayer(6, Localizer2.GetLocalizedString("9853"));
			hasDrainLayer4 = CheckDrainLayer(4, Localizer2.GetLocalizedString("9854"));
			hasDrainLayer5 = CheckDrainLayer(5, Localizer2.GetLocalizedString("9855"));
			CheckDrainLayerText();
			CheckDrainRemovals();
		}
		if (Project().LeftMargin() < 52002.0 && Project().TopMargin() >= 52002.0)
		{
			CheckCoveredLids();
		}
		if (unsupportedLids.Count > 0 || hasDrainLayer5 || hasDrainLayer6 || hasDrainLayer4 || hasPavementLayer6 || hasPavementLayer5 || hasDrainRemovals || hasCoveredLids)
		{
			Project().AddItem(this);
		}
	}

	/// <summary>
	/// Collects LIDs whose PavementLayer[index] parses as a positive number, writes them as one
	/// table with label in the footer, and returns whether any were found. Entries that are empty
	/// or unparsable count as absent, and non-TLID entries are skipped by the as-cast.
	/// </summary>
	private bool CheckPavementLayer(int index, string label)
	{
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (PCSWMM.TObject value2 in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value2 as LidSection.TLID;
			if (tLID != null && AppHelpers.TryParseDouble(tLID.PavementLayer[index], out var num) && num > 0.0)
			{
				list.Add(new ObjectReference(tLID.ID));
			}
		}
		if (list.Count > 0)
		{
			string text = Localizer2.GetLocalizedString("8725") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("4089") + "\r\n\t" + string.Format(Project().Footer(), label, Project().Title());
			Project().WriteTable(text, list);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same scan as CheckPavementLayer, but over DrainLayer[index] and with a different localized
	/// subtitle.
	/// </summary>
	private bool CheckDrainLayer(int index, string label)
	{
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (PCSWMM.TObject value2 in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value2 as LidSection.TLID;
			if (tLID != null && AppHelpers.TryParseDouble(tLID.DrainLayer[index], out var num) && num > 0.0)
			{
				list.Add(new ObjectReference(tLID.ID));
			}
		}
		if (list.Count > 0)
		{
			string text = Localizer2.GetLocalizedString("8725") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("4096") + "\r\n\t" + string.Format(Project().Footer(), label, Project().Title());
			Project().WriteTable(text, list);
			return true;
		}
		return false;
	}

	private void CheckDrainLayerText()
	{
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (PCSWMM.TObject value2 in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value2 as LidSection.TLID;
			// Any non-empty DrainLayer[6] counts, even "0".
			if (tLID != null && !string.IsNullOrEmpty(tLID.DrainLayer[6]))
			{
				list.Add(new ObjectReference(tLID.ID));
			}
		}
		if (list.Count > 0)
		{
			string text = Localizer2.GetLocalizedString("8725") + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("4096") + "\r\n\t" + string.Format(Project().Header(), Localizer2.GetLocalizedString("9866"), Project().Title());
			Project().WriteTable(text, list);
			hasDrainLayer6 = true;
		}
	}

	/// <summary>
	/// Lists every LID with Covered set. It is called only when LeftMargin() is below 52002 and
	/// TopMargin() is at least 52002.
	/// </summary>
	private void CheckCoveredLids()
	{
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (PCSWMM.TObject value2 in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value2 as LidSection.TLID;
			if (tLID != null && tLID.Covered)
			{
				list.Add(new ObjectReference(tLID.ID));
			}
		}
		if (list.Count > 0)
		{
			string text = Localizer2.GetLocalizedString("8725") + AppConstants.ColonSeparator() + "\r\n\t" + string.Format(Project().Header(), LidSection.Labels[3] + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("10769"), Project().Title());
			Project().WriteTable(text, list);
			hasCoveredLids = true;
		}
	}

	private void CheckDrainRemovals()
	{
		List<ObjectReference> list = new List<ObjectReference>();
		foreach (PCSWMM.TObject value2 in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value2 as LidSection.TLID;
			// A LID counts if its DrainRemovals collection holds at least one entry.
			if (tLID != null && tLID.DrainRemovals.Count > 0)
			{
				list.Add(new ObjectReference(tLID.ID));
			}
		}
		if (list.Count > 0)
		{
			string text = Localizer2.GetLocalizedString("8725") + AppConstants.ColonSeparator() + string.Format(Project().Header(), Localizer2.GetLocalizedString("9868"), Project().Title());
			Project().WriteTable(text, list);
			hasDrainRemovals = true;
		}
	}

	/// <summary>
	/// Builds a separate step on the same Project() object, so that LIDs of one process type are
	/// reported and removed as their own item. Its Execute never runs, so its flags stay false and
	/// its Undo only removes its own unsupportedLids.
	/// </summary>
	private void AddProcessTypeCheck(int processType)
	{
		LidControlCheck step = new LidControlCheck(Project());
		step.CollectProcessType(processType);
		if (step.unsupportedLids.Count > 0)
		{
			Project().AddItem(step);
		}
	}

	/// <summary>
	/// Unlike the other scans, this one reads list 32 through AppContext.MainForm.GetProject() and
	/// casts each entry directly to TLID. Matches are appended to unsupportedLids without clearing
	/// it first.
	/// </summary>
	private void CollectProcessType(int processType)
	{
		foreach (PCSWMM.TObject value in AppContext.MainForm.GetProject().Lists[32].Values)
		{
			if (((LidSection.TLID)value).ProcessType == processType)
			{
				unsupportedLids.Add(new ObjectReference(value.ID));
			}
		}
		if (unsupportedLids.Count > 0)
		{
			// The table title uses LidSection.Labels[processType]. For example, type 6 is titled
			// with Labels[6].
			string text = Localizer2.GetLocalizedString("4082") + AppConstants.WordSpacing() + string.Format(Project().Header(), LidSection.Labels[processType], Project().Title());
			Project().WriteTable(text, unsupportedLids);
		}
	}

	internal override void Undo()
	{
		PCSWMM.TProject tProject = Project().Project();
		// Uses the same 50021 threshold as Execute, so the whole-list branch pairs with the
		// count-only report.
		if (Project().LeftMargin() < 50021.0)
		{
			// Every LID is dropped, and every subcatchment in list 3 loses all of its LID usages.
			tProject.Lists[32].Clear();
			foreach (PCSWMM.TObject value in tProject.Lists[3].Values)
			{
				((PCSWMM.TSubcatch)value).LIDs.Clear();
			}
		}
		else
		{
			RemoveUnsupportedLids();
			ResetLayerValues();
			if (hasCoveredLids)
			{
				ResetStorageCovers();
			}
		}
	}

	private void RemoveUnsupportedLids()
	{
		if (unsupportedLids.Count <= 0)
		{
			return;
		}
		// Keys are compared case-insensitively, so duplicate or differently cased IDs are removed
		// from list 32 only once. Subcatchment usages are matched the same way.
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		for (int num = 0; num < unsupportedLids.Count; num++)
		{
			if (!dictionary.ContainsKey(unsupportedLids[num].Id()))
			{
				dictionary.Add(unsupportedLids[num].Id(), num);
			}
		}
		foreach (string key in dictionary.Keys)
		{
			Project().Project().Lists[32].Remove(key);
		}
		foreach (PCSWMM.TSubcatch value in Project().Project().Lists[3].Values)
		{
			// Walks backwards so that RemoveAt does not shift entries not yet visited. For
			// example, with usages A, B, A and A unsupported, index 2 and then index 0 are
			// removed, leaving B.
			for (int num = value.LIDs.Count - 1; num >= 0; num--)
			{
				if (dictionary.ContainsKey(value.LIDs[num].ID))
				{
					value.LIDs.RemoveAt(num);
				}
			}
		}
	}

	/// <summary>
	/// Numeric slots go back to "0" and the text slot DrainLayer[6] to empty, matching how each was
	/// detected.
	/// </summary>
	private void ResetLayerValues()
	{
		if (hasPavementLayer5)
		{
			SetPavementLayer(5, "0");
		}
		if (hasPavementLayer6)
		{
			SetPavementLayer(6, "0");
		}
		if (hasDrainLayer4)
		{
			SetDrainLayer(4, "0");
		}
		if (hasDrainLayer5)
		{
			SetDrainLayer(5, "0");
		}
		if (hasDrainLayer6)
		{
			SetDrainLayer(6, string.Empty);
		}
		if (hasDrainRemovals)
		{
			ClearDrainRemovals();
		}
	}

	private void SetPavementLayer(int index, string newValue)
	{
		foreach (PCSWMM.TObject value in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value as LidSection.TLID;
			if (tLID != null)
			{
				tLID.PavementLayer[index] = newValue;
			}
		}
	}

	private void SetDrainLayer(int index, string newValue)
	{
		foreach (PCSWMM.TObject value in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value as LidSection.TLID;
			if (tLID != null)
			{
				tLID.DrainLayer[index] = newValue;
			}
		}
	}

	private void ClearDrainRemovals()
	{
		foreach (PCSWMM.TObject value in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value as LidSection.TLID;
			if (tLID != null)
			{
				tLID.DrainRemovals.Clear();
			}
		}
	}

	/// <summary>
	/// Only LIDs with ProcessType 3 are changed, by setting StorageLayer[4] to "NO". Other covered
	/// LIDs are left as they are.
	/// </summary>
	private void ResetStorageCovers()
	{
		foreach (PCSWMM.TObject value in Project().Project().Lists[32].Values)
		{
			LidSection.TLID tLID = value as LidSection.TLID;
			if (tLID != null && tLID.ProcessType == 3)
			{
				tLID.StorageLayer[4] = "NO";
			}
		}
	}
}
