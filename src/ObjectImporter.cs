/*
 * Applies a list of imported objects to one project section, deciding for each whether to add it,
 * update it, leave it or stop. ImportObjects picks the action from the ProjectMerger flags, or by
 * asking the user through AskImportAction. It then calls the virtual AddObject or UpdateObject,
 * whose base versions only count, report and run SWMM follow-ups for some sections.
 * AfterShapeWritten receives whatever shape those return, or null. The gathered report goes to
 * options.AppendLog at the end.
 */
using System.Collections.Generic;
using System.Text;
using PCSWMM;

internal class ObjectImporter
{
	protected int layerIndex;

	protected FormMain mainForm;

	protected TBaseProject project;

	protected ProjectMerger options;

	private StringBuilder report;

	internal string SectionName { get; private set; }

	internal int AddedCount { get; private set; }

	internal int UpdatedCount { get; private set; }

	internal int SectionIndex { get; private set; }

	internal ObjectImporter(int sectionIndex, string sectionName, ProjectMerger options)
	{
		SectionIndex = sectionIndex;
		SectionName = sectionName;
		this.options = options;
		mainForm = AppContext.MainForm;
		project = mainForm.GetActiveProject();
		report = new StringBuilder();
		// Under EPANET the layer index equals the section index; otherwise it is three less, so
		// section 8 uses layer 5.
		layerIndex = (mainForm.IsEpanetEngine() ? sectionIndex : (sectionIndex - 3));
	}

	protected void AppendReport(string line)
	{
		report.AppendLine(line);
	}

	protected virtual TatukGIS.NDK.TGIS_Shape UpdateObject(IIdentified item)
	{
		UpdatedCount++;
		report.AppendLine(string.Format(options.DialogHeading, item.ID));
		RefreshHydrograph(item);
		return null;
	}

	protected virtual TatukGIS.NDK.TGIS_Shape AddObject(IIdentified item)
	{
		AddedCount++;
		report.AppendLine(string.Format(options.DialogCaption, item.ID));
		RefreshHydrograph(item);
		RegisterLandUse(item.ID);
		RegisterIBItem(item.ID);
		return null;
	}

	protected virtual void PrepareObject(IIdentified item)
	{
	}

	protected virtual void AfterShapeWritten(TatukGIS.NDK.TGIS_Shape shape)
	{
	}

	protected virtual bool IsLayerEnabled()
	{
		return mainForm.IsValidLayerType(layerIndex);
	}

	/// <summary>
	/// Node sections check the map, link sections check every use of the ID, and SWMM section 3
	/// also accepts a name already in shapeNameIndexes[0].
	/// </summary>
	protected virtual bool ObjectExists(string id)
	{
		if (project.IsNodeCategory(SectionIndex))
		{
			return project.IsIdOnMap(id);
		}
		if (project.IsLinkCategory(SectionIndex))
		{
			return project.IsIdUsedAnywhere(id);
		}
		if (SectionIndex == 3 && mainForm.IsSwmmEngine())
		{
			if (project.Lists[SectionIndex].ContainsKey(id))
			{
				return true;
			}
			if (mainForm.shapeNameIndexes[0].Contains(id))
			{
				return true;
			}
			return false;
		}
		return project.Lists[SectionIndex].ContainsKey(id);
	}

	internal void ImportObjects(List<IIdentified> items)
	{
		bool yesToAll = false;
		bool layerEnabled = IsLayerEnabled();
		ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("407"), SectionName), items.Count, false);
		SelectionMode2 action;
		foreach (IIdentified item in items)
		{
			// Value0 leaves the item untouched.
			action = SelectionMode2.Value0;
			string id = item.ID;
			TatukGIS.NDK.TGIS_Shape shape = null;
			if (options.forceReplace)
			{
				(item as IEntity)?.SetName(options.pendingTitle);
			}
			// With overwriteAll only absent IDs are added and existing ones are left alone. With
			// skipAll only existing IDs are updated and new ones are left alone.
			if (options.overwriteAll)
			{
				if (!ObjectExists(id))
				{
					action = SelectionMode2.Value1;
				}
			}
			else if (options.skipAll)
			{
				if (ObjectExists(id))
				{
					action = SelectionMode2.Value2;
				}
			}
			else
			{
				if (options.skipDependentLinks && layerEnabled)
				{
					// "#" in pendingName is replaced by the ID, so "New_#" with "J1" gives
					// "New_J1"; the existence check then uses the renamed ID.
					id = options.pendingName?.Replace("#", id);
					item.ID = id;
					PrepareObject(item);
				}
				AskImportAction(id, ref yesToAll, out action);
			}
			if (action == SelectionMode2.Value1)
			{
				shape = AddObject(item);
			}
			else
			{
				if (action == SelectionMode2.Value2)
				{
					shape = UpdateObject(item);
				}
				else if (action == SelectionMode2.Value3)
				{
					// Cancel stops the loop, but the section's report is still logged below.
					break;
				}
			}
			// Called for every item processed before a cancel, with null when neither AddObject
			// nor UpdateObject ran.
			AfterShapeWritten(shape);
			progress.Increment(0);
		}
		progress.Finish();
		if (mainForm.IsSwmmEngine() && SectionIndex == 8)
		{
			mainForm.ComputeAllSlopes();
		}
		options.AppendLog(SectionName, report.ToString());
		if (AddedCount > 0 || UpdatedCount > 0)
		{
			mainForm.RefreshStatusSafe(true);
		}
	}

	/// <summary>
	/// An ID not already in the project is added without a prompt. yesToAll lasts for one
	/// ImportObjects call, so a Yes-to-all answer updates the rest of this section without asking.
	/// Any answer other than Yes, Yes-to-all or Cancel leaves the item untouched.
	/// </summary>
	private void AskImportAction(string id, ref bool yesToAll, out SelectionMode2 action)
	{
		action = SelectionMode2.Value1;
		if (!ObjectExists(id))
		{
			return;
		}
		if (yesToAll)
		{
			action = SelectionMode2.Value2;
			return;
		}
		PCSWMM.Utility.DlgResult dlgResult = FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("408"), SectionName, id), options.ImportTitle, MessageButtons.const_6, System.Windows.Forms.MessageBoxIcon.Question);
		if (dlgResult == PCSWMM.Utility.DlgResult.Yes2All)
		{
			yesToAll = true;
			action = SelectionMode2.Value2;
		}
		else if (dlgResult == PCSWMM.Utility.DlgResult.Yes)
		{
			action = SelectionMode2.Value2;
		}
		else if (dlgResult == PCSWMM.Utility.DlgResult.Cancel)
		{
			action = SelectionMode2.Value3;
		}
		else
		{
			action = SelectionMode2.Value0;
		}
	}

	private void RefreshHydrograph(IIdentified item)
	{
		if (mainForm.IsSwmmEngine() && SectionIndex == 25 && item is THydrograph hydrograph)
		{
			hydrograph.RefreshHasData();
		}
	}

	private void RegisterLandUse(string id)
	{
		if (mainForm.IsSwmmEngine() && SectionIndex == 27)
		{
			mainForm.gclass27_0.EnsureLayerField("LU_", id);
			mainForm.gclass27_0.RebuildFieldDefinitions();
		}
	}

	private void RegisterIBItem(string id)
	{
		if (mainForm.IsSwmmEngine() && SectionIndex == 26)
		{
			mainForm.gclass27_0.EnsureLayerField("IB_", id);
			mainForm.gclass27_0.RebuildFieldDefinitions();
		}
	}
}
