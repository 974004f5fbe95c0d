/*
 * Each entry holds one value caption together with either a free key (unindexed) or a column and
 * object id (indexed), and turns that caption into a readable value. ResolveValue compares Value
 * against many caption tables and records the match as Kind and a position in index.
 * TryGetValueFrom then reads the value from report record dictionaries, and TryGetProjectValue
 * reads it from project subcatchments, nodes and links, both keyed by ObjectId and positioned by
 * Index(). ResolveValue has to run before either read, because an entry still at ValueKind.const_0
 * matches no read case and returns false. ToString produces the text key that PageCache uses to
 * drop duplicates.
 */
using System;
using System.Diagnostics;

public class Entry
{
	/// <summary>
	/// Placed between ObjectId and Value by GetDisplayText, so object "J1" with value "Depth" shows
	/// as "J1 - Depth".
	/// </summary>
	public const string Separator = " - ";

	/// <summary>
	/// Chooses how ToString and IsSameAs identify the entry: true uses Column, ObjectId and Value,
	/// false uses Key and Value.
	/// </summary>
	public bool IsIndexed;

	public string Value;

	/// <summary>
	/// Set by PageCache.AddEntry; its Name begins the ToString text, so entries from different
	/// pages never collide as duplicates.
	/// </summary>
	public PageCache Owner;

	/// <summary>
	/// ValueKind.const_0 is the unmatched state; ResolveValue tests for it before trying its
	/// fallback tables, and the two read methods return false for it.
	/// </summary>
	public ValueKind Kind;

	/// <summary>
	/// Position of the matched caption inside the table chosen by Kind, and the slot the read
	/// methods index with; -1 after a failed TryFindField into it.
	/// </summary>
	private int index;

	public string Key;

	public int Column;

	public string ObjectId;

	public string TreatmentName;

	[System.Runtime.CompilerServices.SpecialName]
	public int Index()
	{
		return this.index;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public string Title()
	{
		// Column indexes the display label array directly, so a column outside that array throws
		// here and in every caller (ToString, GetFormattedName).
		return AppConstants.DisplayLabels()[this.Column];
	}

	/// <summary>
	/// Indexed form: index starts at -1 until ResolveValue finds a caption match.
	/// </summary>
	public Entry(int column, string objectId, string value)
	{
		this.Column = column;
		this.ObjectId = objectId;
		this.Value = value;
		this.IsIndexed = true;
		this.index = -1;
		this.Kind = ValueKind.const_0;
	}

	/// <summary>
	/// Unindexed form: Column and index keep their default of zero.
	/// </summary>
	public Entry(string key, string value)
	{
		this.Key = key;
		this.Value = value;
		this.IsIndexed = false;
		this.Kind = ValueKind.const_0;
	}

	/// <summary>
	/// Copies identity, Owner and Kind; index and TreatmentName keep their defaults.
	/// </summary>
	public Entry(Entry other)
	{
		this.Key = other.Key;
		this.Value = other.Value;
		this.Column = other.Column;
		this.ObjectId = other.ObjectId;
		this.IsIndexed = other.IsIndexed;
		this.Owner = other.Owner;
		this.Kind = other.Kind;
	}

	/// <summary>
	/// Builds "Owner;Key;Value" for unindexed entries or "Owner;Title;Column;ObjectId;Value" for
	/// indexed ones, e.g. owner "P1", key "A", value "3" gives "P1;A;3"; with no owner the "Owner;"
	/// part is left out.
	/// </summary>
	public override string ToString()
	{
		string record;
		if (this.Owner == null)
		{
			record = "";
		}
		else
		{
			record = string.Concat(this.Owner.Name, ";");
		}
		if (!this.IsIndexed)
		{
			record = string.Concat(new string[] { record, this.Key, ";", this.Value });
		}
		else
		{
			record = string.Concat(new string[] { record, this.Title(), ";", this.Column.ToString(), ";", this.ObjectId, ";", this.Value });
		}
		return record;
	}

	public string GetDisplayText()
	{
		// ObjectId comes first and then the value caption, with Separator between them.
		return string.Format("{0}{1}{2}", this.ObjectId, Entry.Separator, this.Value);
	}

	public string GetFormattedName()
	{
		// Named as FormSummary.BuildTableNames names its tables.
		return FormSensitivity.GetOutputFolder().Length > 0 ? string.Format(FormSensitivity.GetOutputFolder(), this.Title()) : this.Title();
	}

	/// <summary>
	/// Not symmetric: an indexed entry compares only Column, ObjectId and Value, even against an
	/// unindexed one, while an unindexed entry rejects any indexed one.
	/// </summary>
	public bool IsSameAs(Entry other)
	{
		if (other != null)
		{
			if (other.IsIndexed && !this.IsIndexed)
			{
				return false;
			}
			if (this.IsIndexed)
			{
				return (this.Column != other.Column ? false : this.ObjectId == other.ObjectId) && this.Value == other.Value;
			}
			return (this.Key != other.Key ? false : this.Value == other.Value);
		}
		return false;
	}

	/// <summary>
	/// fromProject picks the project caption tables (read later by TryGetProjectValue) over the
	/// report tables (read by TryGetValueFrom); inside each, the column and its layer type decide
	/// which tables are tried and in what order, and the first match sets Kind and index.
	/// </summary>
	internal void ResolveValue(bool fromProject)
	{
		int num;
		FormMain hDFormMain = AppContext.MainForm;
		if (fromProject)
		{
			PCSWMM.TProject tProject = hDFormMain.GetProject();
			// When the layer type for this column is not enabled, only column 0 has specific
			// tables here; other columns drop through to the default field lookup below.
			if (!hDFormMain.IsLayerTypeEnabled(this.Column))
			{
				if (this.Column == 0)
				{
					// Project list 27 is checked first, then the infiltration model caption, then
					// project list 26, then seasonal patterns, then subcatchment fields; each miss
					// on a TryFindField into index resets it to -1.
					if (tProject.Lists[27].ContainsKey(this.Value))
					{
						this.Kind = ValueKind.const_2;
					}
					else if (this.Value == FieldCatalog.InfiltrationModelField.CaptionText)
					{
						this.Kind = ValueKind.const_22;
					}
					else if (tProject.Lists[26].ContainsKey(this.Value))
					{
						this.Kind = ValueKind.const_3;
					}
					else if (this.TryFindField(SeasonalPatterns.Patterns(), out this.index))
					{
						this.Kind = ValueKind.const_4;
					}
					else if (this.TryFindField(FieldCatalog.GetSubcatchmentFields(), out this.index))
					{
						this.Kind = ValueKind.const_1;
					}
				}
			}
			else if (ChartFieldWriter.FindInflowCaption(this.Value, out num))
			{
				// Inflow and seepage captions carry their own position from the caption lookup,
				// and the method returns at once so no fallback can override them.
				this.Kind = ValueKind.const_5;
				this.index = num;
				return;
			}
			else if (this.Column == 4 && ChartFieldWriter.FindSeepageCaption(this.Value, out num))
			{
				this.Kind = ValueKind.const_7;
				this.index = num;
				return;
			}
			else if (this.TryFindField(hDFormMain.gclass27_0.gclass38_2, out num))
			{
				// The matched treatment's object name is stored because TryGetTreatmentValue reads
				// by that name, not by index.
				this.Kind = ValueKind.const_6;
				this.TreatmentName = hDFormMain.gclass27_0.gclass38_2[num].ModelObjectName;
				this.index = num;
				return;
			}
			// Fallback: a caption that matched nothing specific is tried against the standard
			// field table for this column, e.g. Column 1 uses the junction fields.
			if (this.Kind == ValueKind.const_0 && this.TryFindDefaultField(out num))
			{
				this.Kind = ValueKind.const_1;
				this.index = num;
			}
			// Only column 5 tries inlet properties, and only when nothing earlier matched.
			if (this.Kind == ValueKind.const_0 && this.Column == 5 && this.TryFindField(FormInletUsage.GetInletProperties(), out num))
			{
				this.Kind = ValueKind.const_21;
				this.index = num;
				return;
			}
		}
		else if (this.Column != 0)
		{
			// Report lookup for non-zero columns: enabled layer types try node-style report tables
			// in turn and stop at the first match.
			if (hDFormMain.IsLayerTypeEnabled(this.Column))
			{
				if (this.Value == ProjectLayerSync.DefaultProjectTitle)
				{
					this.Kind = ValueKind.const_11;
					// The default project title caption maps to the fixed slot 16 of the node
					// report values.
					this.index = 16;
					return;
				}
				if (this.TryFindField(HydraulicFields.GetDefinitions(), out num))
				{
					this.Kind = ValueKind.const_11;
					this.index = num;
					return;
				}
				if (this.TryFindField(SwmmReportImporter.GetRunoffColumns(), out num))
				{
					this.Kind = ValueKind.const_12;
					this.index = num;
					return;
				}
				if (this.TryFindField(hDFormMain.gclass27_0.gclass38_1, out num))
				{
					this.Kind = ValueKind.const_16;
					this.index = num;
					return;
				}
				if (this.TryFindField(StorageReportFormat.GetFieldDefinitions(), out num))
				{
					this.Kind = ValueKind.const_13;
					this.index = num;
					return;
				}
			}
			else if (hDFormMain.IsLayerTypeExtended(this.Column))
			{
				// Extended layer types choose report tables by column: 5 uses node inflow, 6 node
				// surcharge then pumps, 7 node flooding, 8 outfalls, 9 storage, and any other
				// column tries flow regime, link flow and spread tables in turn.
				if (this.Column != 5)
				{
					if (this.Column != 6)
					{
						if (this.Column != 7)
						{
							if (this.Column == 8 && this.TryFindField(SwmmReportImporter.GetOutfallColumns(), out num))
							{
								this.Kind = ValueKind.const_14;
								this.index = num;
							}
							else if (this.Column == 9 && this.TryFindField(SwmmReportImporter.GetStorageColumns(), out num))
							{
								this.Kind = ValueKind.const_14;
								this.index = num;
							}
						}
						else if (this.TryFindField(SwmmReportImporter.GetNodeFloodingColumns(), out num))
						{
							this.Kind = ValueKind.const_14;
							this.index = num;
						}
					}
					else if (this.TryFindField(SwmmReportImporter.GetNodeSurchargeColumns(), out num))
					{
						this.Kind = ValueKind.const_14;
						this.index = num;
					}
					else if (this.TryFindField(SwmmReportImporter.GetPumpColumns(), out num))
					{
						this.Kind = ValueKind.const_19;
						this.index = num;
					}
				}
				else if (this.TryFindField(SwmmReportImporter.GetNodeInflowColumns(), out num))
				{
					this.Kind = ValueKind.const_14;
					this.index = num;
				}
				else if (this.TryFindField(FlowRegimeFields.GetDefinitions(), out num))
				{
					this.Kind = ValueKind.const_17;
					this.index = num;
				}
				else if (this.TryFindField(SwmmReportImporter.GetLinkFlowColumns(), out num))
				{
					this.Kind = ValueKind.const_18;
					this.index = num;
				}
				else if (this.TryFindField(SpreadFields.GetDefinitions(), out num))
				{
					this.Kind = ValueKind.const_20;
					this.index = num;
				}
				// Pollutant captions are the last resort for extended columns, reached only if no
				// column-specific table matched.
				if (this.Kind == ValueKind.const_0 && this.TryFindField(hDFormMain.gclass27_0.gclass38_1, out num))
				{
					this.Kind = ValueKind.const_15;
					this.index = num;
				}
			}
		}
		else if (this.TryFindField(RunoffReportFormat.GetFieldDefinitions(), out this.index))
		{
			// Column 0 in report mode tries runoff, groundwater and then pollutant tables; the out
			// parameter writes index directly, so a full miss leaves it at -1.
			this.Kind = ValueKind.const_8;
			return;
		}
		else if (this.TryFindField(GroundwaterFields.GetDefinitions(), out this.index))
		{
			this.Kind = ValueKind.const_9;
			return;
		}
		else if (this.TryFindField(hDFormMain.gclass27_0.gclass38_1, out this.index))
		{
			this.Kind = ValueKind.const_10;
		}
	}

	/// <summary>
	/// Linear search by exact, case-sensitive caption text; returns the first matching position, or
	/// -1 and false for a null table or no match.
	/// </summary>
	private bool TryFindField(FieldCatalog.FieldDefinition[] definitions, out int foundIndex)
	{
		foundIndex = -1;
		if (definitions != null)
		{
			int index = 0;
			while (index < (int)definitions.Length)
			{
				if (this.Value != definitions[index].CaptionText)
				{
					index++;
				}
				else
				{
					foundIndex = index;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Maps the column onto the project list number Column + 3 and searches that list's standard
	/// fields, e.g. Column 5 gives list 8 and the conduit fields; columns outside 0 to 9 return
	/// false without searching.
	/// </summary>
	private bool TryFindDefaultField(out int foundIndex)
	{
		FieldCatalog.FieldDefinition[] definitions;
		foundIndex = -1;
		switch (this.Column + 3)
		{
			case 3:
			{
				definitions = FieldCatalog.GetSubcatchmentFields();
				break;
			}
			case 4:
			{
				definitions = FieldCatalog.GetJunctionFields();
				break;
			}
			case 5:
			{
				definitions = FieldCatalog.OutfallFields();
				break;
			}
			case 6:
			{
				definitions = FieldCatalog.GetDividerFields();
				break;
			}
			case 7:
			{
				definitions = FieldCatalog.GetStorageUnitFields();
				break;
			}
			case 8:
			{
				definitions = FieldCatalog.ConduitFields();
				break;
			}
			case 9:
			{
				definitions = FieldCatalog.PumpFields();
				break;
			}
			case 10:
			{
				definitions = FieldCatalog.OrificeFields();
				break;
			}
			case 11:
			{
				definitions = FieldCatalog.WeirFields();
				break;
			}
			case 12:
			{
				definitions = FieldCatalog.OutletFields();
				break;
			}
			default:
			{
				return false;
			}
		}
		return this.TryFindField(definitions, out foundIndex);
	}

	/// <summary>
	/// Kind picks both the report dictionary (subcatchment, node, outfall, storage, link, conduit
	/// or pump) and which value array of the record is read; a missing ObjectId or a Kind without a
	/// case returns false with an empty value.
	/// </summary>
	internal bool TryGetValueFrom(SwmmReportImporter report, out string value)
	{
		value = string.Empty;
		if (report == null)
		{
			return false;
		}
		try
		{
			switch (this.Kind)
			{
				case ValueKind.const_8:
				{
					if (report.subcatchmentRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.SubcatchmentRecord item;
						report.subcatchmentRecords.TryGetValue(this.ObjectId, out item);
						// Index() comes from ResolveValue; an index outside the array throws and
						// ends up in the catch below, returning false.
						value = item.Values[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_9:
				{
					if (report.subcatchmentRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.SubcatchmentRecord runoffRecord;
						report.subcatchmentRecords.TryGetValue(this.ObjectId, out runoffRecord);
						value = runoffRecord.RunoffValues[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_10:
				{
					if (report.subcatchmentRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.SubcatchmentRecord washoffRecord;
						report.subcatchmentRecords.TryGetValue(this.ObjectId, out washoffRecord);
						value = washoffRecord.WashoffValues[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_11:
				{
					if (report.nodeRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.NodeRecord nodeRecord;
						report.nodeRecords.TryGetValue(this.ObjectId, out nodeRecord);
						value = nodeRecord.Values[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_12:
				{
					if (report.outfallRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.OutfallRecord outfallRecord;
						report.outfallRecords.TryGetValue(this.ObjectId, out outfallRecord);
						value = outfallRecord.Values[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_13:
				{
					if (report.storageRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.StorageRecord storageRecord;
						report.storageRecords.TryGetValue(this.ObjectId, out storageRecord);
						value = storageRecord.Values[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_14:
				{
					if (report.linkRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.LinkRecord linkResult;
						report.linkRecords.TryGetValue(this.ObjectId, out linkResult);
						value = linkResult.Values[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_15:
				{
					if (report.linkRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.LinkRecord linkRecord;
						report.linkRecords.TryGetValue(this.ObjectId, out linkRecord);
						value = linkRecord.PollutantValues[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_16:
				{
					if (report.outfallRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.OutfallRecord loadingRecord;
						report.outfallRecords.TryGetValue(this.ObjectId, out loadingRecord);
						value = loadingRecord.LoadingValues[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_17:
				{
					if (report.conduitRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.ConduitRecord classRecord;
						report.conduitRecords.TryGetValue(this.ObjectId, out classRecord);
						value = classRecord.ClassValues[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_18:
				{
					if (report.conduitRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.ConduitRecord conduitRecord;
						report.conduitRecords.TryGetValue(this.ObjectId, out conduitRecord);
						value = conduitRecord.Values[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_19:
				{
					if (report.pumpRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.PumpRecord pumpRecord;
						report.pumpRecords.TryGetValue(this.ObjectId, out pumpRecord);
						value = pumpRecord.Values[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_20:
				{
					if (report.conduitRecords.ContainsKey(this.ObjectId))
					{
						SwmmReportImporter.ConduitRecord surchargeRecord;
						report.conduitRecords.TryGetValue(this.ObjectId, out surchargeRecord);
						value = surchargeRecord.SurchargeValues[this.Index()];
						return true;
					}
					break;
				}
			}
		}
		catch (Exception exception)
		{
			// Any read failure breaks into an attached debugger, is written to the console and
			// turns into false instead of being rethrown.
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(exception.ToString());
		}
		return false;
	}

	/// <summary>
	/// Reads the value from the live project model; as with report reads, any exception is logged
	/// and turns into false.
	/// </summary>
	internal bool TryGetProjectValue(PCSWMM.TProject project, out string value)
	{
		value = string.Empty;
		if (project == null)
		{
			return false;
		}
		FormMain formMain = AppContext.MainForm;
		try
		{
			switch (this.Kind)
			{
				case ValueKind.const_1:
				{
					// const_1 is a standard field, so the column decides whether it belongs to a
					// subcatchment, a node or a link.
					if (this.Column == 0)
					{
						return this.TryGetSubcatchValue(project, out value);
					}
					if (formMain.IsLayerTypeEnabled(this.Column))
					{
						return this.TryGetNodeValue(project, out value);
					}
					if (formMain.IsLayerTypeExtended(this.Column))
					{
						return this.TryGetLinkValue(project, out value);
					}
					break;
				}
				case ValueKind.const_2:
				{
					PCSWMM.TSubcatch item = project.FindSubcatch(this.ObjectId);
					if (item != null)
					{
						// A land use or pollutant not listed on the subcatchment yields "0" and
						// still returns true; only a missing subcatchment gives false.
						value = "0";
						for (int i = 0; i < item.LandUses.Count; i++)
						{
							if (item.LandUses[i].landuseName == this.Value)
							{
								value = item.LandUses[i].Percent;
								break;
							}
						}
						return true;
					}
					break;
				}
				case ValueKind.const_3:
				{
					PCSWMM.TSubcatch tSubcatch = project.FindSubcatch(this.ObjectId);
					if (tSubcatch != null)
					{
						value = "0";
						for (int j = 0; j < tSubcatch.Loadings.Count; j++)
						{
							if (tSubcatch.Loadings[j].PollutName == this.Value)
							{
								value = tSubcatch.Loadings[j].Loadings;
								break;
							}
						}
						return true;
					}
					break;
				}
				case ValueKind.const_4:
				{
					PCSWMM.TSubcatch tSubcatch1 = project.FindSubcatch(this.ObjectId);
					if (tSubcatch1 != null)
					{
						// An empty seasonal pattern counts as no value and returns false.
						value = tSubcatch1.SeasonPatts[this.Index()];
						if (string.IsNullOrEmpty(value))
						{
							return false;
						}
						return true;
					}
					break;
				}
				case ValueKind.const_5:
				{
					if (this.TryGetInflowValue(project, out value))
					{
						return true;
					}
					break;
				}
				case ValueKind.const_6:
				{
					if (this.TryGetTreatmentValue(project, out value))
					{
						return true;
					}
					break;
				}
				case ValueKind.const_7:
				{
					// Column + 3 converts the column into the project node list number, the same
					// mapping used by the default field lookup.
					PCSWMM.TNode tNode = project.FindNodeInList(this.Column + 3, this.ObjectId);
					if (tNode != null && this.Index() < (int)tNode.InfilData.Length)
					{
						value = tNode.InfilData[this.Index()];
						return true;
					}
					break;
				}
				case ValueKind.const_21:
				{
					// Inlet data is always looked up in link list 8, whatever the entry's column.
					PCSWMM.TLink tLink = project.FindLink(8, this.ObjectId);
					if (tLink != null && tLink.Inlet != null)
					{
						value = tLink.Inlet.Data[this.Index()];
						if (string.IsNullOrEmpty(value))
						{
							return false;
						}
						return true;
					}
					break;
				}
				case ValueKind.const_22:
				{
					PCSWMM.TSubcatch tSubcatch2 = project.FindSubcatch(this.ObjectId);
					if (tSubcatch2 != null)
					{
						value = tSubcatch2.InfilModel;
						if (string.IsNullOrEmpty(value))
						{
							return false;
						}
						return true;
					}
					break;
				}
			}
		}
		catch (Exception exception)
		{
			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}
			Console.Write(exception.ToString());
		}
		return false;
	}

	/// <summary>
	/// Positions 0 to 2 map to the link id and its two end nodes; higher positions read Data,
	/// capped per link list.
	/// </summary>
	private bool TryGetLinkValue(PCSWMM.TProject project, out string value)
	{
		value = null;
		// Lists 8 to 12 each have their own highest Data position, e.g. list 9 allows at most 8;
		// any other list returns false.
		int listIndex = this.Column + 3;
		PCSWMM.TLink tLink = project.FindLink(this.Column + 3, this.ObjectId);
		if (tLink == null)
		{
			return false;
		}
		int maxIndex = 0;
		if (listIndex == 8)
		{
			maxIndex = 24;
		}
		else if (listIndex == 9)
		{
			maxIndex = 8;
		}
		else if (listIndex == 10)
		{
			maxIndex = 12;
		}
		else if (listIndex == 11)
		{
			maxIndex = 17;
		}
		else
		{
			if (listIndex != 12)
			{
				return false;
			}
			maxIndex = 10;
		}
		if (this.Index() == 0)
		{
			value = tLink.ID;
		}
		else if (this.Index() == 1)
		{
			value = tLink.Node1;
		}
		else if (this.Index() == 2)
		{
			value = tLink.Node2;
		}
		else
		{
			// Example: list 10 has a cap of 12, so position 13 returns false while 12 reads
			// Data[12].
			if (this.Index() > maxIndex)
			{
				return false;
			}
			value = tLink.Data[this.Index()];
		}
		return true;
	}

	/// <summary>
	/// Same layout as links, but positions 1 and 2 are the node coordinates, formatted with the
	/// current culture.
	/// </summary>
	private bool TryGetNodeValue(PCSWMM.TProject project, out string value)
	{
		value = null;
		int listIndex = this.Column + 3;
		PCSWMM.TNode tNode = project.FindNodeInList(listIndex, this.ObjectId);
		if (tNode == null)
		{
			return false;
		}
		int maxIndex = 0;
		// Node lists 4 to 7 each cap the Data position differently; any other list returns false.
		if (listIndex == 4)
		{
			maxIndex = 11;
		}
		else if (listIndex == 7)
		{
			maxIndex = 22;
		}
		else if (listIndex == 6)
		{
			maxIndex = 18;
		}
		else
		{
			if (listIndex != 5)
			{
				return false;
			}
			maxIndex = 13;
		}
		if (this.Index() == 0)
		{
			value = tNode.ID;
		}
		else if (this.Index() == 1)
		{
			value = tNode.X.ToString();
		}
		else if (this.Index() == 2)
		{
			value = tNode.Y.ToString();
		}
		else
		{
			if (this.Index() > maxIndex)
			{
				return false;
			}
			value = tNode.Data[this.Index()];
		}
		return true;
	}

	/// <summary>
	/// Positions split into three groups: 0 to 3 read the direct "FLOW" inflow, 4 to 8 read the dry
	/// weather "FLOW" entry, and 9 and up read RDII settings.
	/// </summary>
	private bool TryGetInflowValue(PCSWMM.TProject project, out string value)
	{
		PCSWMM.TNode tNode = project.FindNodeInList(this.Column + 3, this.ObjectId);
		value = null;
		if (tNode == null)
		{
			return false;
		}
		if (this.Index() < 4)
		{
			if (!tNode.DXInflow.ContainsKey("FLOW"))
			{
				return false;
			}
			tNode.DXInflow.TryGetValue("FLOW", out var flow);
			if (flow == null)
			{
				return false;
			}
			if (this.Index() == 0)
			{
				// The first four positions do not follow Data order: they read slots 5, 6, 1 and 4
				// of the inflow record.
				value = flow.Data[5];
			}
			else if (this.Index() == 1)
			{
				value = flow.Data[6];
			}
			else if (this.Index() == 2)
			{
				value = flow.Data[1];
			}
			else if (this.Index() == 3)
			{
				value = flow.Data[4];
			}
			else
			{
				return false;
			}
		}
		else if (this.Index() >= 9)
		{
			// Requires RDII on the node; position 9 gives the group and any higher position gives
			// the area.
			if (!tNode.HasRDII)
			{
				return false;
			}
			if (this.Index() - 9 == 0)
			{
				value = tNode.IIGroup;
			}
			else
			{
				value = tNode.IIArea.ToString();
			}
		}
		else
		{
			if (!tNode.DWInflow.ContainsKey("FLOW"))
			{
				return false;
			}
			tNode.DWInflow.TryGetValue("FLOW", out var dryWeatherFlow);
			if (dryWeatherFlow == null)
			{
				return false;
			}
			// Shifted by three, e.g. position 4 reads Data[1] and position 8 reads Data[5].
			value = dryWeatherFlow.Data[this.Index() - 4 + 1];
		}
		return true;
	}

	private bool TryGetTreatmentValue(PCSWMM.TProject project, out string value)
	{
		// TreatmentName is filled by ResolveValue only for treatment matches, so this returns
		// false for entries resolved any other way.
		PCSWMM.TNode tNode = project.FindNodeInList(this.Column + 3, this.ObjectId);
		value = null;
		if (tNode == null || string.IsNullOrEmpty(this.TreatmentName))
		{
			return false;
		}
		if (!tNode.Treatment.ContainsKey(this.TreatmentName))
		{
			return false;
		}
		tNode.Treatment.TryGetValue(this.TreatmentName, out value);
		return true;
	}

	/// <summary>
	/// Positions map onto subcatchment storage: 0 is the id, 1 to 22 index Data, 23 is the LID
	/// count, 25 to 33 are infiltration values, and 35 to 49 are groundwater slots; 24, 34 and
	/// anything above 49 return false.
	/// </summary>
	private bool TryGetSubcatchValue(PCSWMM.TProject project, out string value)
	{
		value = string.Empty;
		PCSWMM.TSubcatch tSubcatch = project.FindSubcatch(this.ObjectId);
		if (tSubcatch == null || this.Index() < 0)
		{
			return false;
		}
		if (this.Index() == 0)
		{
			value = tSubcatch.ID;
		}
		else if (this.Index() <= 22)
		{
			value = tSubcatch.Data[this.Index()];
		}
		else
		{
			PCSWMM.TNode tNode = null;
			if (this.Index() == 23)
			{
				value = tSubcatch.LIDs.Count.ToString();
			}
			else if (this.Index() >= 25 && this.Index() <= 33)
			{
				value = tSubcatch.GetInfilValue(this.Index(), tSubcatch);
			}
			else
			{
				// The "*" set for positions 44 to 47 stays only when GWData is too short to hold
				// the slot.
				if (this.Index() < 35 || this.Index() > 49)
				{
					return false;
				}
				if (this.Index() != 49 && this.Index() != 48 && this.Index() >= 44)
				{
					value = "*";
				}
				else
				{
					value = string.Empty;
				}
				// Example: position 44 gives groundwater slot 9, the first one that gets the
				// checks below.
				int gwIndex = this.Index() - 35;
				if (gwIndex < (int)tSubcatch.GWData.Length)
				{
					value = tSubcatch.GWData[gwIndex];
					if (gwIndex >= 9)
					{
						// From slot 9 upward, a stored -99 shows as "*".
						if (AppHelpers.ParseDoubleOrZero(value) == -99)
						{
							value = "*";
						}
						// An empty value is replaced by Data[7] of the node named in GWData[1]; if
						// that node cannot be found the read fails.
						if (string.IsNullOrEmpty(value))
						{
							tNode = project.FindNodeById(tSubcatch.GWData[1]);
							if (tNode == null)
							{
								return false;
							}
							value = tNode.Data[7];
						}
					}
				}
			}
		}
		return true;
	}
}
