using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using PCSWMM.EPANET;
using PCSWMM.Scripts;
using PCSWMM.User_Controls;
using TatukGIS.NDK;

namespace PCSWMM
{
	/// <summary>
	/// Base of the two project models, TProject (SWMM, 37 lists) and TProject2 (EPANET, 11 lists).
	/// It keeps one dictionary of objects for each list index, keyed by ID without regard to case,
	/// with the current item, the ID prefix and the default properties of each list, and the
	/// settings common to both engines (options, units, map dimensions, notes, control rules).
	///
	/// The two subclasses override the same virtual members under two naming schemes (TProject's
	/// descriptive names, TProject2's older ones, which are also the vmethod_N names many callers
	/// use). Each such pair is declared here under both names, and each name reaches whichever of
	/// the two the object's class overrides, so a call by either name runs the subclass's code.
	/// </summary>
	[Serializable]
	public class TBaseProject
	{
		#region Fields

		/// <summary>The objects of each list index, keyed by ID without regard to case.</summary>
		public Dictionary<string, TObject>[] Lists;

		/// <summary>The index of the current item of each list, -1 when the list is empty.</summary>
		public int[] CurrentItem;

		/// <summary>The prefix and next number of new IDs for each list.</summary>
		public TIDPrefix[] IDPrefix;

		/// <summary>The prefix of new runoff (subcatchment) IDs.</summary>
		public TIDPrefix IDPrefixRunoff;

		/// <summary>The default property values of new objects of each list.</summary>
		public TDefProp[] DefProp;

		/// <summary>The step between the numbers of consecutive new IDs.</summary>
		public int IDincrement = 1;

		/// <summary>The simulation options.</summary>
		public TOptions Options;

		/// <summary>The unit system of the model's values.</summary>
		public FieldCatalog.TUnitSystem UnitSystem;

		/// <summary>The map extent and units.</summary>
		public TMapDimension MapDimension;

		/// <summary>The backdrop image of the map.</summary>
		public TMapBackDrop Backdrop;

		private List<TMapLabel> labels;

		/// <summary>The project notes.</summary>
		internal TNotes NotesObj;

		/// <summary>The saved profiles, keyed by name without regard to case.</summary>
		internal Dictionary<string, TProfileFavorite> Profiles;

		/// <summary>The lines of the control rules section.</summary>
		public List<string> ControlRules;

		/// <summary>The title of the model.</summary>
		public string Title;

		/// <summary>The input file of the model.</summary>
		public string FilePath;

		/// <summary>The output (binary results) file of the model.</summary>
		public string OutputFilePath;

		/// <summary>The rainfall/runoff model file of the model.</summary>
		public string ArmFilePath;

		/// <summary>The extra layer file of the model.</summary>
		public string ExtraLayerPath;

		/// <summary>Set when the model changed since it was last saved.</summary>
		public bool HasChanged;

		/// <summary>Set when the user cancelled the loading of the model.</summary>
		public bool IsCanceled;

		/// <summary>Set when a dry weather flow setting changed.</summary>
		public bool DWFChanged;

		/// <summary>The keywords of a control rule, in the order the rule parser indexes them.</summary>
		public string[] RuleKeyWords = (string[])OldRuleKeyWords.Clone();

		/// <summary>The rule keywords offered for the old rule syntax.</summary>
		public static string[] OldRuleKeyWords = new string[] { "RULE", "IF", "AND", "OR", "THEN", "ELSE", "PRIORITY" };

		private static readonly ConcurrentDictionary<string, bool> overrideCache = new ConcurrentDictionary<string, bool>();

		#endregion

		#region Construction

		public TBaseProject()
		{
			Options = new TOptions();
			MapDimension = new TMapDimension();
			Backdrop = new TMapBackDrop();
			labels = new List<TMapLabel>();
			NotesObj = new TNotes();
			Profiles = new Dictionary<string, TProfileFavorite>(StringComparer.InvariantCultureIgnoreCase);
			ControlRules = new List<string>();
			IDPrefixRunoff = new TIDPrefix("R");
			Title = string.Empty;
			Lists = new Dictionary<string, TObject>[0];
			CurrentItem = new int[0];
			IDPrefix = new TIDPrefix[0];
			DefProp = new TDefProp[0];
		}

		/// <summary>
		/// Creates the given number of lists, each with its current item, ID prefix and default
		/// properties, then lets the subclass set its prefixes.
		/// </summary>
		internal void CreateLists(int listCount)
		{
			Lists = new Dictionary<string, TObject>[listCount];
			CurrentItem = new int[listCount];
			IDPrefix = new TIDPrefix[listCount];
			DefProp = new TDefProp[listCount];
			for (int i = 0; i < listCount; i++)
			{
				Lists[i] = new Dictionary<string, TObject>(StringComparer.OrdinalIgnoreCase);
				CurrentItem[i] = -1;
				IDPrefix[i] = new TIDPrefix(string.Empty);
				DefProp[i] = new TDefProp();
			}
			SetIdPrefixes();
		}

		/// <summary>The reader of input files for the engine of the main form.</summary>
		internal static InpReaderBase CreateInputReader()
		{
			FormMain mainForm = AppContext.MainForm;
			if (mainForm != null && mainForm.IsEpanetEngine()) return new InpFileLoader(mainForm);
			return new ProjectInputReader(mainForm);
		}

		#endregion

		#region State

		/// <summary>True when this is the project shown by the main form.</summary>
		internal bool IsCurrentProject
		{
			get
			{
				FormMain mainForm = AppContext.MainForm;
				return mainForm != null && mainForm.GetActiveProject() == this;
			}
		}

		/// <summary>True for an EPANET model.</summary>
		internal virtual bool IsEPANETProject
		{
			get { return false; }
		}

		/// <summary>True when the model needs SWMM 5.2 or later.</summary>
		internal virtual bool IsSWMM52OrLater()
		{
			return false;
		}

		/// <summary>True when the model needs SWMM 5.2 or later.</summary>
		internal bool RequiresSWMM52()
		{
			return IsSWMM52OrLater();
		}

		/// <summary>The name of the input file without folder and extension.</summary>
		internal string FileTitle
		{
			get { return string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetFileNameWithoutExtension(FilePath); }
		}

		/// <summary>The name the model is shown with: its file name, or its title without a file.</summary>
		internal string GetDisplayName()
		{
			return string.IsNullOrEmpty(FilePath) ? Title : Path.GetFileName(FilePath);
		}

		/// <summary>Marks the model as changed.</summary>
		internal void SetHasChanged(bool refresh)
		{
			HasChanged = true;
		}

		/// <summary>Marks the model as changed.</summary>
		internal void MarkChanged(bool refresh)
		{
			SetHasChanged(refresh);
		}

		/// <summary>Marks the model as changed.</summary>
		internal void MarkModified(bool refresh)
		{
			SetHasChanged(refresh);
		}

		/// <summary>Marks the model as changed.</summary>
		internal void SetModified(bool refresh)
		{
			SetHasChanged(refresh);
		}

		/// <summary>Marks the model as changed.</summary>
		internal void UpdateState(bool refresh)
		{
			SetHasChanged(refresh);
		}

		/// <summary>Clears the changed mark, once the model was saved.</summary>
		internal void ClearChanged()
		{
			HasChanged = false;
		}

		/// <summary>Sets the unit system from the flow units of the options.</summary>
		internal void UpdateUnitSystem()
		{
			UnitSystem = IsValidUnitSystem(GetUnitSystemText()) ? FieldCatalog.TUnitSystem.usUS : FieldCatalog.TUnitSystem.SI;
		}

		/// <summary>The number of decimals of map coordinates.</summary>
		internal int GetCoordinateDigits()
		{
			return MapDimension != null ? MapDimension.Digits : 0;
		}

		/// <summary>The flow units of the options.</summary>
		internal string GetFlowUnits()
		{
			return GetUnitSystemText();
		}

		/// <summary>Sets the title of the model and the [TITLE] lines the writer takes.</summary>
		internal void SetTitle(string title)
		{
			Title = title;
			NotesObj.Lines = new List<string>(title.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
			NotesObj.IsParsed = false;
		}

		/// <summary>Prepares the links of nodes and links for a script.</summary>
		internal void PrepareForScript()
		{
			PrepareForRun();
		}

		/// <summary>Takes the title, options, notes and control rules of another project.</summary>
		internal void ApplyFrom(TBaseProject source)
		{
			if (source == null || source == this) return;
			Title = source.Title;
			if (source.Options?.Data != null) Options.Data = (string[])source.Options.Data.Clone();
			UnitSystem = source.UnitSystem;
			ControlRules = new List<string>(source.ControlRules);
			SetHasChanged(false);
		}

		/// <summary>
		/// A copy of the model, made by writing it to an input file and reading that back.
		/// Returns null when that fails.
		/// </summary>
		internal TBaseProject DuplicateModel()
		{
			return TryLoadFromTempFile(out TBaseProject copy) ? copy : null;
		}

		/// <summary>A copy of the model, see DuplicateModel.</summary>
		internal TBaseProject CreateCopy()
		{
			return DuplicateModel();
		}

		/// <summary>A copy of the model, see DuplicateModel.</summary>
		internal TBaseProject Clone()
		{
			return DuplicateModel();
		}

		/// <summary>Loads a copy of the model through a temporary input file.</summary>
		protected virtual bool TryLoadFromTempFile(out TBaseProject loadedProject)
		{
			loadedProject = null;
			return false;
		}

		/// <summary>Each object of a copy takes state from the object with the same ID and list of the source project.</summary>
		internal void TakeStatesFrom(TBaseProject source)
		{
			for (int listIndex = 0; listIndex < Lists.Length; listIndex++)
			{
				if (Lists[listIndex] != null)
				{
					foreach (TObject item in Lists[listIndex].Values)
					{
						TEntity entity = item as TEntity;
						if (entity != null)
						{
							if (source.Lists[listIndex].TryGetValue(item.ID, out TObject currentItem))
							{
								TEntity currentEntity = currentItem as TEntity;
								if (currentEntity != null) entity.CopyStateFrom(currentEntity);
							}
						}
					}
				}
			}
		}

		/// <summary>Processes the data lists after loading.</summary>
		internal virtual void ProcessAllLists()
		{
		}

		/// <summary>True when the list of this index exists and has objects.</summary>
		internal bool HasItems(int listIndex)
		{
			return HasList(listIndex) && Lists[listIndex].Count > 0;
		}

		/// <summary>Sorts the objects of a list by ID.</summary>
		internal void SortListById(int listIndex)
		{
			Dictionary<string, TObject> list = Lists[listIndex];
			List<KeyValuePair<string, TObject>> items = list.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase).ToList();
			list.Clear();
			foreach (KeyValuePair<string, TObject> pair in items) list.Add(pair.Key, pair.Value);
		}

		/// <summary>True when the project has a list of this index.</summary>
		internal bool HasList(int listIndex)
		{
			return Lists != null && listIndex >= 0 && listIndex < Lists.Length && Lists[listIndex] != null;
		}

		#endregion

		#region Notes, controls and profiles

		/// <summary>The control rules as one text.</summary>
		internal string GetControlsText()
		{
			return string.Join("\r\n", ControlRules);
		}

		/// <summary>Replaces the control rules with the lines of a text.</summary>
		internal void SetControlsText(string text)
		{
			ControlRules.Clear();
			if (!string.IsNullOrEmpty(text)) ControlRules.AddRange(text.Replace("\r\n", "\n").Split('\n'));
			SetHasChanged(false);
		}

		/// <summary>The control rules parsed into rules.</summary>
		internal List<KeywordItem> ParseControlRules(Dictionary<string, int> variableCodes, bool showMessages)
		{
			List<KeywordItem> rules = new List<KeywordItem>();
			StringBuilder messages = new StringBuilder();
			PremiseRule.ParseRules(this, GetControlsText(), rules, messages, showMessages, out bool hasErrors, variableCodes);
			return rules;
		}

		/// <summary>The control rules parsed into rules.</summary>
		internal List<KeywordItem> GetRuleList(Dictionary<string, int> variableCodes, bool showMessages)
		{
			return ParseControlRules(variableCodes, showMessages);
		}

		/// <summary>The control rules parsed into rules.</summary>
		internal List<KeywordItem> GetKeywordItems(Dictionary<string, int> variableCodes, bool showMessages)
		{
			return ParseControlRules(variableCodes, showMessages);
		}

		/// <summary>Replaces the control rules with the text of the given rules.</summary>
		internal void SetControlRules(List<KeywordItem> rules)
		{
			ControlRules.Clear();
			foreach (KeywordItem rule in rules)
			{
				string text = rule.ToString();
				if (string.IsNullOrEmpty(text)) continue;
				if (ControlRules.Count > 0) ControlRules.Add(string.Empty);
				ControlRules.AddRange(text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));
			}
			SetHasChanged(false);
		}

		/// <summary>Replaces the control rules with the text of the given rules.</summary>
		internal void SetRuleList(List<KeywordItem> rules)
		{
			SetControlRules(rules);
		}

		/// <summary>Replaces the control rules with the text of the given rules.</summary>
		internal void SetKeywordItems(List<KeywordItem> rules)
		{
			SetControlRules(rules);
		}

		/// <summary>The objects the rules act on, with the list index of each.</summary>
		internal static Dictionary<string, int> GetReferencedObjects(List<KeywordItem> rules)
		{
			Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			if (rules == null) return names;
			foreach (KeywordItem rule in rules) rule.LoadCodes(names);
			return names;
		}

		/// <summary>The objects the control rules act on, with the list index of each.</summary>
		internal Dictionary<string, int> GetControlRuleObjects()
		{
			return GetReferencedObjects(ParseControlRules(null, false));
		}

		/// <summary>The names of the saved profiles.</summary>
		internal List<string> GetProfileNames()
		{
			return new List<string>(Profiles.Keys);
		}

		/// <summary>
		/// The map labels, in order. A SWMM model keeps them as the objects of list 13, and this is
		/// then a copy of that list; an EPANET model keeps them here.
		/// </summary>
		public List<TMapLabel> Labels
		{
			get
			{
				if (KeepsLabelsInList()) return Lists[13].Values.OfType<TMapLabel>().ToList();
				return labels;
			}
		}

		/// <summary>Adds a map label, with a new ID when it has none and the model keeps labels in list 13.</summary>
		internal void AddLabel(TMapLabel label)
		{
			if (!KeepsLabelsInList())
			{
				labels.Add(label);
				return;
			}
			label.ObjType = 13;
			if (string.IsNullOrEmpty(label.ID) || Lists[13].ContainsKey(label.ID))
			{
				int number = Lists[13].Count + 1;
				while (Lists[13].ContainsKey("Label" + number.ToString())) number++;
				label.ID = "Label" + number.ToString();
			}
			Lists[13].Add(label.ID, label);
		}

		private bool KeepsLabelsInList()
		{
			return !IsEPANETProject && HasList(13);
		}

		/// <summary>The map label at a position of the label list.</summary>
		internal TMapLabel GetLabelAt(int index)
		{
			if (KeepsLabelsInList()) return (TMapLabel)Lists[13].Values.ElementAt(index);
			return labels[index];
		}

		#endregion

		#region Lookups

		/// <summary>The object of a list with this ID, or null.</summary>
		internal TObject LookupObject(int listIndex, string id)
		{
			if (string.IsNullOrEmpty(id) || !HasList(listIndex)) return null;
			Lists[listIndex].TryGetValue(id, out TObject item);
			return item;
		}

		/// <summary>The object of a list with this ID, or null.</summary>
		internal TObject FindObject(int listIndex, string id)
		{
			return LookupObject(listIndex, id);
		}

		/// <summary>The node with this ID in any node list, or null; "*" means no node.</summary>
		public virtual TBaseNode FindNodeInAnyList(string id)
		{
			if (string.IsNullOrEmpty(id) || id == "*") return null;
			foreach (int listIndex in GetNodeListIndexes())
			{
				if (LookupObject(listIndex, id) is TBaseNode node) return node;
			}
			return null;
		}

		/// <summary>The node with this ID in any node list, or null.</summary>
		internal TBaseNode FindNode(string id)
		{
			return FindNodeInAnyList(id);
		}

		/// <summary>The node with this ID in any node list, or null.</summary>
		internal TBaseNode FindAnyNode(string id)
		{
			return FindNodeInAnyList(id);
		}

		/// <summary>True when a node has this ID.</summary>
		internal bool NodeExists(string id)
		{
			return FindNodeInAnyList(id) != null;
		}

		/// <summary>True when a node has this ID.</summary>
		internal bool NodeIdExists(string id)
		{
			return FindNodeInAnyList(id) != null;
		}

		/// <summary>The node with this ID in the given list, or null.</summary>
		public virtual TBaseNode LookupNode(int listIndex, string id)
		{
			return LookupObject(listIndex, id) as TBaseNode;
		}

		/// <summary>The node with this ID in the given list, or null.</summary>
		internal TBaseNode FindNode(int listIndex, string id)
		{
			return LookupNode(listIndex, id);
		}

		/// <summary>The SWMM node with this ID in the given list, or null.</summary>
		internal TNode FindNodeOfType(int listIndex, string id)
		{
			return LookupNode(listIndex, id) as TNode;
		}

		/// <summary>The SWMM node with this ID in the given list, or null.</summary>
		internal TNode GetNode(int listIndex, string id)
		{
			return LookupNode(listIndex, id) as TNode;
		}

		/// <summary>The link with this ID in the given list, or null.</summary>
		public virtual TLink FindLink(int listIndex, string id)
		{
			if (Overrides(nameof(FindLinkInList), typeof(int), typeof(string))) return FindLinkInList(listIndex, id);
			return LookupObject(listIndex, id) as TLink;
		}

		/// <summary>The link with this ID in the given list, or null.</summary>
		public virtual TLink FindLinkInList(int listIndex, string id)
		{
			if (Overrides(nameof(FindLink), typeof(int), typeof(string))) return FindLink(listIndex, id);
			return LookupObject(listIndex, id) as TLink;
		}

		/// <summary>The link with this ID in the given list, or null.</summary>
		internal TLink FindLinkOfType(int listIndex, string id)
		{
			return FindLink(listIndex, id);
		}

		/// <summary>The link with this ID in any link list, or null.</summary>
		public virtual TLink FindAnyLink(string id)
		{
			if (Overrides(nameof(FindLinkInAnyList), typeof(string))) return FindLinkInAnyList(id);
			return FindInLists(GetLinkListIndexes(), id) as TLink;
		}

		/// <summary>The link with this ID in any link list, or null.</summary>
		public virtual TLink FindLinkInAnyList(string id)
		{
			if (Overrides(nameof(FindAnyLink), typeof(string))) return FindAnyLink(id);
			return FindInLists(GetLinkListIndexes(), id) as TLink;
		}

		/// <summary>The link with this ID in any link list, or null.</summary>
		internal TLink FindLink(string id)
		{
			return FindAnyLink(id);
		}

		/// <summary>True when a link has this ID.</summary>
		internal bool LinkExists(string id)
		{
			return FindAnyLink(id) != null;
		}

		/// <summary>The conduit (pipe) with this ID, or null.</summary>
		internal virtual TLink FindConduit(string id)
		{
			if (Overrides(nameof(FindConduitLink), typeof(string))) return FindConduitLink(id);
			return FindLink(GetLinkListIndexes()[0], id);
		}

		/// <summary>The conduit (pipe) with this ID, or null.</summary>
		internal virtual TLink FindConduitLink(string id)
		{
			if (Overrides(nameof(FindConduit), typeof(string))) return FindConduit(id);
			return FindLink(GetLinkListIndexes()[0], id);
		}

		/// <summary>The pump with this ID, or null.</summary>
		internal TLink FindPump(string id)
		{
			foreach (int listIndex in GetLinkListIndexes())
			{
				if (IsOutfallType(listIndex)) return FindLink(listIndex, id);
			}
			return null;
		}

		/// <summary>The subcatchment with this ID, or null.</summary>
		internal virtual TSubcatch FindSubcatch(string id)
		{
			return null;
		}

		/// <summary>The subcatchment with this ID, or null.</summary>
		internal TSubcatch LookupSubcatch(string id)
		{
			return FindSubcatch(id);
		}

		/// <summary>The rain gage with this ID, or null.</summary>
		internal virtual TRaingage FindRaingage(string id)
		{
			return null;
		}

		/// <summary>The rain gage with this ID, or null.</summary>
		internal TRaingage LookupRaingage(string id)
		{
			return FindRaingage(id);
		}

		/// <summary>The rain gage with this ID, or null.</summary>
		internal TRaingage FindGage(string id)
		{
			return FindRaingage(id);
		}

		/// <summary>The rain gage with this ID, or null.</summary>
		internal TRaingage GetRaingage(string id)
		{
			return FindRaingage(id);
		}

		/// <summary>The transect with this ID, or null.</summary>
		public virtual TTransect FindTransect(string id)
		{
			return null;
		}

		/// <summary>The transect with this ID, or null.</summary>
		internal TTransect LookupTransect(string id)
		{
			return FindTransect(id);
		}

		/// <summary>The transect with this ID, or null.</summary>
		internal TTransect GetTransect(string id)
		{
			return FindTransect(id);
		}

		/// <summary>The time pattern with this ID, or null.</summary>
		public virtual TPattern FindPattern(string id)
		{
			if (Overrides(nameof(GetPattern), typeof(string))) return GetPattern(id);
			return null;
		}

		/// <summary>The time pattern with this ID, or null.</summary>
		public virtual TPattern GetPattern(string id)
		{
			if (Overrides(nameof(FindPattern), typeof(string))) return FindPattern(id);
			return null;
		}

		/// <summary>The curve with this ID in the given curve list, or null.</summary>
		public virtual TCurve FindCurve(int listIndex, string id)
		{
			if (Overrides(nameof(GetCurve), typeof(int), typeof(string))) return GetCurve(listIndex, id);
			return LookupObject(listIndex, id) as TCurve;
		}

		/// <summary>The curve with this ID in the given curve list, or null.</summary>
		public virtual TCurve GetCurve(int listIndex, string id)
		{
			if (Overrides(nameof(FindCurve), typeof(int), typeof(string))) return FindCurve(listIndex, id);
			return LookupObject(listIndex, id) as TCurve;
		}

		private TObject FindInLists(IEnumerable<int> listIndexes, string id)
		{
			foreach (int listIndex in listIndexes)
			{
				TObject item = LookupObject(listIndex, id);
				if (item != null) return item;
			}
			return null;
		}

		/// <summary>The IDs of the objects of a list, in list order.</summary>
		internal List<IIdentified> GetListItems(int listIndex)
		{
			List<IIdentified> items = new List<IIdentified>();
			if (HasList(listIndex)) items.AddRange(Lists[listIndex].Values.Cast<IIdentified>());
			return items;
		}

		#endregion

		#region Categories

		/// <summary>The list indexes of the node lists.</summary>
		internal virtual int[] GetNodeListIndexes()
		{
			if (Overrides(nameof(GetNodeLists))) return GetNodeLists();
			return new int[0];
		}

		/// <summary>The list indexes of the node lists.</summary>
		internal virtual int[] GetNodeLists()
		{
			if (Overrides(nameof(GetNodeListIndexes))) return GetNodeListIndexes();
			return new int[0];
		}

		/// <summary>The list indexes of the link lists.</summary>
		internal virtual int[] GetLinkListIndexes()
		{
			if (Overrides(nameof(GetLinkLists))) return GetLinkLists();
			return new int[0];
		}

		/// <summary>The list indexes of the link lists.</summary>
		internal virtual int[] GetLinkLists()
		{
			if (Overrides(nameof(GetLinkListIndexes))) return GetLinkListIndexes();
			return new int[0];
		}

		/// <summary>True for the index of a node list.</summary>
		public virtual bool IsNodeCategory(int listIndex)
		{
			if (Overrides(nameof(IsNodeList), typeof(int))) return IsNodeList(listIndex);
			return Array.IndexOf(GetNodeListIndexes(), listIndex) >= 0;
		}

		/// <summary>True for the index of a node list.</summary>
		public virtual bool IsNodeList(int listIndex)
		{
			if (Overrides(nameof(IsNodeCategory), typeof(int))) return IsNodeCategory(listIndex);
			return Array.IndexOf(GetNodeListIndexes(), listIndex) >= 0;
		}

		/// <summary>True for the index of a link list.</summary>
		public virtual bool IsLinkCategory(int listIndex)
		{
			if (Overrides(nameof(IsLinkList), typeof(int))) return IsLinkList(listIndex);
			return Array.IndexOf(GetLinkListIndexes(), listIndex) >= 0;
		}

		/// <summary>True for the index of a link list.</summary>
		public virtual bool IsLinkList(int listIndex)
		{
			if (Overrides(nameof(IsLinkCategory), typeof(int))) return IsLinkCategory(listIndex);
			return Array.IndexOf(GetLinkListIndexes(), listIndex) >= 0;
		}

		/// <summary>True for the index of a link list.</summary>
		internal bool IsLinkSection(int listIndex)
		{
			return IsLinkCategory(listIndex);
		}

		/// <summary>True for the indexes that the subclass reserves (see its override).</summary>
		public virtual bool IsReservedCategory(int listIndex)
		{
			if (Overrides(nameof(IsReservedList), typeof(int))) return IsReservedList(listIndex);
			return false;
		}

		/// <summary>True for the indexes that the subclass reserves (see its override).</summary>
		public virtual bool IsReservedList(int listIndex)
		{
			if (Overrides(nameof(IsReservedCategory), typeof(int))) return IsReservedCategory(listIndex);
			return false;
		}

		/// <summary>True for the index of the pump list.</summary>
		public virtual bool IsOutfallType(int listIndex)
		{
			if (Overrides(nameof(IsPumpList), typeof(int))) return IsPumpList(listIndex);
			return false;
		}

		/// <summary>True for the index of the pump list.</summary>
		public virtual bool IsPumpList(int listIndex)
		{
			if (Overrides(nameof(IsOutfallType), typeof(int))) return IsOutfallType(listIndex);
			return false;
		}

		/// <summary>True when the map layer of this name holds links.</summary>
		internal virtual bool IsInletNameUsed(string layerName)
		{
			if (Overrides(nameof(IsLinkLayerName), typeof(string))) return IsLinkLayerName(layerName);
			return false;
		}

		/// <summary>True when the map layer of this name holds links.</summary>
		internal virtual bool IsLinkLayerName(string layerName)
		{
			if (Overrides(nameof(IsInletNameUsed), typeof(string))) return IsInletNameUsed(layerName);
			return false;
		}

		/// <summary>The name shown for a list.</summary>
		internal virtual string GetLayerDisplayName(int listIndex)
		{
			if (Overrides(nameof(GetCategoryName), typeof(int))) return GetCategoryName(listIndex);
			return null;
		}

		/// <summary>The name shown for a list.</summary>
		internal virtual string GetCategoryName(int listIndex)
		{
			if (Overrides(nameof(GetLayerDisplayName), typeof(int))) return GetLayerDisplayName(listIndex);
			return null;
		}

		/// <summary>The name shown for a list.</summary>
		internal string GetListDisplayName(int listIndex)
		{
			return GetLayerDisplayName(listIndex);
		}

		/// <summary>The index of the display label of a map list.</summary>
		internal virtual bool TryGetLayerIndex(int listIndex, out int labelIndex)
		{
			if (Overrides(nameof(IsValidCategory), typeof(int), typeof(int).MakeByRefType())) return IsValidCategory(listIndex, out labelIndex);
			labelIndex = -1;
			return false;
		}

		/// <summary>The index of the display label of a map list.</summary>
		internal virtual bool IsValidCategory(int listIndex, out int labelIndex)
		{
			if (Overrides(nameof(TryGetLayerIndex), typeof(int), typeof(int).MakeByRefType())) return TryGetLayerIndex(listIndex, out labelIndex);
			labelIndex = -1;
			return false;
		}

		#endregion

		#region Counts and indexes

		/// <summary>The number of nodes. TProject names its override CountActiveItems.</summary>
		public virtual int CountActiveItems()
		{
			if (Overrides(nameof(CountAllNodes))) return CountAllNodes();
			return CountInLists(GetNodeListIndexes());
		}

		/// <summary>The number of nodes.</summary>
		public virtual int CountAllNodes()
		{
			if (Overrides(nameof(CountActiveItems))) return CountActiveItems();
			return CountInLists(GetNodeListIndexes());
		}

		/// <summary>The number of links. TProject names its override CountNodes.</summary>
		public virtual int CountNodes()
		{
			if (Overrides(nameof(CountAllLinks))) return CountAllLinks();
			return CountInLists(GetLinkListIndexes());
		}

		/// <summary>The number of links.</summary>
		public virtual int CountAllLinks()
		{
			if (Overrides(nameof(CountNodes))) return CountNodes();
			return CountInLists(GetLinkListIndexes());
		}

		/// <summary>The number of nodes.</summary>
		internal int GetNodeCount()
		{
			return CountAllNodes();
		}

		/// <summary>The number of links.</summary>
		internal int GetLinkCount()
		{
			return CountAllLinks();
		}

		private int CountInLists(IEnumerable<int> listIndexes)
		{
			int count = 0;
			foreach (int listIndex in listIndexes)
			{
				if (HasList(listIndex)) count += Lists[listIndex].Count;
			}
			return count;
		}

		/// <summary>The list index of each link ID; the first list with an ID wins.</summary>
		internal virtual Dictionary<string, int> GetLinkIndex(bool skip2D = false)
		{
			if (Overrides(nameof(GetLinkIndexMap), typeof(bool))) return GetLinkIndexMap(skip2D);
			return IndexLists(GetLinkListIndexes());
		}

		/// <summary>The list index of each link ID; the first list with an ID wins.</summary>
		internal virtual Dictionary<string, int> GetLinkIndexMap(bool includeAll = false)
		{
			if (Overrides(nameof(GetLinkIndex), typeof(bool))) return GetLinkIndex(includeAll);
			return IndexLists(GetLinkListIndexes());
		}

		/// <summary>The list index of each node ID; the first list with an ID wins.</summary>
		internal virtual Dictionary<string, int> GetNodeIndex(bool skip2D = false)
		{
			if (Overrides(nameof(GetNodeIndexMap), typeof(bool))) return GetNodeIndexMap(skip2D);
			return IndexLists(GetNodeListIndexes());
		}

		/// <summary>The list index of each node ID; the first list with an ID wins.</summary>
		internal virtual Dictionary<string, int> GetNodeIndexMap(bool includeAll = false)
		{
			if (Overrides(nameof(GetNodeIndex), typeof(bool))) return GetNodeIndex(includeAll);
			return IndexLists(GetNodeListIndexes());
		}

		/// <summary>The list index of each link ID.</summary>
		internal Dictionary<string, int> MapLinkIdsToLists(bool skip2D)
		{
			return GetLinkIndex(skip2D);
		}

		/// <summary>The list index of each node ID.</summary>
		internal Dictionary<string, int> MapNodeIdsToLists(bool skip2D)
		{
			return GetNodeIndex(skip2D);
		}

		/// <summary>The list index of each link ID.</summary>
		internal Dictionary<string, int> GetLinks(bool skip2D)
		{
			return GetLinkIndex(skip2D);
		}

		/// <summary>The list index of each node ID.</summary>
		internal Dictionary<string, int> GetNodes(bool skip2D)
		{
			return GetNodeIndex(skip2D);
		}

		/// <summary>The list index of each node ID.</summary>
		internal Dictionary<string, int> GetNodeNameIndex(bool skip2D)
		{
			return GetNodeIndex(skip2D);
		}

		/// <summary>The list index of each subcatchment ID.</summary>
		internal virtual Dictionary<string, int> GetSubcatchIndex()
		{
			return new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>The list index of each subcatchment ID.</summary>
		internal Dictionary<string, int> MapSubcatchIds()
		{
			return GetSubcatchIndex();
		}

		private Dictionary<string, int> IndexLists(IEnumerable<int> listIndexes)
		{
			Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			foreach (int listIndex in listIndexes)
			{
				if (!HasList(listIndex)) continue;
				foreach (string id in Lists[listIndex].Keys)
				{
					if (!index.ContainsKey(id)) index.Add(id, listIndex);
				}
			}
			return index;
		}

		/// <summary>
		/// The IDs of a list, each mapped to itself, twice: once to look them up, and once for an
		/// editor to record the new name of each ID it renames.
		/// </summary>
		internal void GetIdMaps(int listIndex, out Dictionary<string, string> ids, out Dictionary<string, string> renames)
		{
			ids = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			renames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			if (!HasList(listIndex)) return;
			foreach (string id in Lists[listIndex].Keys)
			{
				ids.Add(id, id);
				renames.Add(id, id);
			}
		}

		/// <summary>
		/// Fills a grid with the objects of a list, shown by their IDs, and selects the named item
		/// (the first of a list of names), or else the current item of the list.
		/// </summary>
		internal void FillGrid(ItemGrid grid, int listIndex, string selected)
		{
			if (grid == null || !HasList(listIndex)) return;
			List<object> ids = new List<object>(Lists[listIndex].Values);
			grid.SetItems(ids);
			int row = -1;
			if (!string.IsNullOrEmpty(selected))
			{
				string first = selected.Split(new char[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.Trim();
				row = ids.FindIndex(id => AppHelpers.EqualsIgnoreCaseTrimmed(((TObject)id).ID, first));
			}
			if (row < 0) row = CurrentItem[listIndex];
			if (row >= 0 && row < ids.Count) grid.SetSelectedRow(row);
		}

		#endregion

		#region Units and dates

		/// <summary>The flow units of the options, as stored.</summary>
		public virtual string GetUnitSystemText()
		{
			if (Overrides(nameof(GetFlowUnitsText))) return GetFlowUnitsText();
			return Options?.Data?[0];
		}

		/// <summary>The flow units of the options, as stored.</summary>
		public virtual string GetFlowUnitsText()
		{
			if (Overrides(nameof(GetUnitSystemText))) return GetUnitSystemText();
			return Options?.Data?[0];
		}

		/// <summary>The label of the flow units of the options.</summary>
		public virtual string GetUnitSystemName()
		{
			if (Overrides(nameof(GetFlowUnitsLabel))) return GetFlowUnitsLabel();
			return GetUnitSystemText();
		}

		/// <summary>The label of the flow units of the options.</summary>
		public virtual string GetFlowUnitsLabel()
		{
			if (Overrides(nameof(GetUnitSystemName))) return GetUnitSystemName();
			return GetUnitSystemText();
		}

		/// <summary>Sets the flow units of the options.</summary>
		internal virtual void SetUnitSystemText(string units)
		{
			if (Overrides(nameof(SetFlowUnits), typeof(string))) SetFlowUnits(units);
			else if (Options?.Data != null) Options.Data[0] = units;
		}

		/// <summary>Sets the flow units of the options.</summary>
		internal virtual void SetFlowUnits(string units)
		{
			if (Overrides(nameof(SetUnitSystemText), typeof(string))) SetUnitSystemText(units);
			else if (Options?.Data != null) Options.Data[0] = units;
		}

		/// <summary>True for flow units of the US unit system.</summary>
		public virtual bool IsValidUnitSystem(string units)
		{
			if (Overrides(nameof(IsUSFlowUnits), typeof(string))) return IsUSFlowUnits(units);
			return false;
		}

		/// <summary>True for flow units of the US unit system.</summary>
		public virtual bool IsUSFlowUnits(string units)
		{
			if (Overrides(nameof(IsValidUnitSystem), typeof(string))) return IsValidUnitSystem(units);
			return false;
		}

		/// <summary>The factor of the flow units to the base flow unit of the unit system.</summary>
		internal virtual float GetFlowUnitFactor()
		{
			return 1f;
		}

		/// <summary>The factor of the flow units to the base flow unit of the unit system.</summary>
		internal float GetFlowFactor()
		{
			return GetFlowUnitFactor();
		}

		/// <summary>The start of the simulation.</summary>
		internal virtual DateTime GetStartDateTime()
		{
			if (Overrides(nameof(GetCurrentDate))) return GetCurrentDate();
			return DateTime.Today;
		}

		/// <summary>The start of the simulation.</summary>
		internal virtual DateTime GetCurrentDate()
		{
			if (Overrides(nameof(GetStartDateTime))) return GetStartDateTime();
			return DateTime.Today;
		}

		/// <summary>The start of the simulation.</summary>
		internal DateTime GetSimulationStart()
		{
			return GetStartDateTime();
		}

		/// <summary>The end of the simulation.</summary>
		internal virtual DateTime GetEndDateTime()
		{
			if (Overrides(nameof(GetCurrentDateTime))) return GetCurrentDateTime();
			return DateTime.Today;
		}

		/// <summary>The end of the simulation.</summary>
		internal virtual DateTime GetCurrentDateTime()
		{
			if (Overrides(nameof(GetEndDateTime))) return GetEndDateTime();
			return DateTime.Today;
		}

		/// <summary>The end of the simulation.</summary>
		internal DateTime GetSimulationEnd()
		{
			return GetEndDateTime();
		}

		/// <summary>The duration of the simulation.</summary>
		internal virtual double GetDurationHours()
		{
			return 0;
		}

		/// <summary>The duration of the simulation.</summary>
		internal double GetSimulationHours()
		{
			return GetDurationHours();
		}

		#endregion

		#region Writers and defaults

		/// <summary>The writer of the model's input file.</summary>
		internal virtual ProjectTextExporter CreateWriter(SwmmVersions.SwmmVersion version)
		{
			if (Overrides(nameof(CreateInputWriter), typeof(SwmmVersions.SwmmVersion))) return CreateInputWriter(version);
			return null;
		}

		/// <summary>The writer of the model's input file.</summary>
		internal virtual ProjectTextExporter CreateInputWriter(SwmmVersions.SwmmVersion version)
		{
			if (Overrides(nameof(CreateWriter), typeof(SwmmVersions.SwmmVersion))) return CreateWriter(version);
			return null;
		}

		/// <summary>The writer of the model's input file.</summary>
		internal ProjectTextExporter CreateInpWriter(SwmmVersions.SwmmVersion version)
		{
			return CreateWriter(version);
		}

		/// <summary>Sets the ID prefixes of the lists.</summary>
		internal virtual void SetIdPrefixes()
		{
		}

		/// <summary>Loads the default properties of new objects.</summary>
		public virtual void LoadDefaultProperties()
		{
			if (Overrides(nameof(LoadDefaults))) LoadDefaults();
		}

		/// <summary>Loads the default properties of new objects.</summary>
		public virtual void LoadDefaults()
		{
			if (Overrides(nameof(LoadDefaultProperties))) LoadDefaultProperties();
		}

		#endregion

		#region Network state

		/// <summary>Clears the path state of every node before a path search.</summary>
		internal virtual void ResetPathState()
		{
			if (Overrides(nameof(ResetNodeState))) ResetNodeState();
			else ResetNodesForPath();
		}

		/// <summary>Clears the path state of every node before a path search.</summary>
		internal virtual void ResetNodeState()
		{
			if (Overrides(nameof(ResetPathState))) ResetPathState();
			else ResetNodesForPath();
		}

		private void ResetNodesForPath()
		{
			foreach (int listIndex in GetNodeListIndexes())
			{
				if (!HasList(listIndex)) continue;
				foreach (TObject item in Lists[listIndex].Values)
				{
					if (item is TBaseNode node)
					{
						node.PathLen = int.MaxValue;
						node.Marked = false;
					}
				}
			}
		}

		/// <summary>Connects the nodes and links of the model to each other.</summary>
		internal virtual void PrepareForRun()
		{
			if (Overrides(nameof(ResetAll))) ResetAll();
		}

		/// <summary>Connects the nodes and links of the model to each other.</summary>
		internal virtual void ResetAll()
		{
			if (Overrides(nameof(PrepareForRun))) PrepareForRun();
		}

		/// <summary>Connects the nodes and links of the model to each other.</summary>
		internal void ConnectNetwork()
		{
			PrepareForRun();
		}

		/// <summary>Connects the nodes and links of the model to each other.</summary>
		internal void EnsureConnection()
		{
			PrepareForRun();
		}

		/// <summary>Sets up every object for a walk of the network (see TObject.ResetWalkState).</summary>
		internal virtual void InitializeObjects()
		{
			if (Overrides(nameof(UpdateAll))) UpdateAll();
		}

		/// <summary>Sets up every object for a walk of the network (see TObject.ResetWalkState).</summary>
		internal virtual void UpdateAll()
		{
			if (Overrides(nameof(InitializeObjects))) InitializeObjects();
		}

		/// <summary>
		/// Finds the path with the fewest links from a node to a node, or to and through a link,
		/// over the links that PrepareForRun connected to the nodes. Links already marked (part of
		/// the path so far) are not used. With the main form's downstream-only setting, links are
		/// followed from their first to their second node only; with its avoid-outlets setting,
		/// outlet links are not used; a material (given only for parallel links) keeps to the links
		/// that have it as one of their values. The path is pushed on the stack with its first link
		/// on top; the stack is left empty when there is no path.
		/// </summary>
		internal void FindPath(TBaseNode fromNode, TBaseNode toNode, TLink toLink, System.Collections.Stack path, string material)
		{
			path.Clear();
			if (fromNode == null || (toNode == null && toLink == null)) return;
			FormMain mainForm = AppContext.MainForm;
			bool downstreamOnly = mainForm != null && mainForm.IsDownstreamTraceOnly;
			bool avoidOutlets = mainForm != null && mainForm.IsAvoidingOutlets;
			ResetPathState();
			Dictionary<TBaseNode, TLink> reachedBy = new Dictionary<TBaseNode, TLink>();
			Queue<TBaseNode> queue = new Queue<TBaseNode>();
			fromNode.PathLen = 0;
			queue.Enqueue(fromNode);
			TLink lastLink = null;
			TBaseNode lastNode = null;
			while (queue.Count > 0 && lastNode == null)
			{
				TBaseNode node = queue.Dequeue();
				if (toLink == null && node == toNode)
				{
					lastNode = node;
					break;
				}
				if (node.Links == null) continue;
				foreach (TLink link in node.Links)
				{
					if (link.Marked && link != toLink) continue;
					if (avoidOutlets && !IsEPANETProject && link.ObjType == 12 && link != toLink) continue;
					if (!string.IsNullOrEmpty(material) && link != toLink && (link.Data == null || !link.Data.Any(value => AppHelpers.EqualsIgnoreCaseTrimmed(value, material)))) continue;
					string nextId;
					if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, node.ID)) nextId = link.Node2;
					else if (!downstreamOnly) nextId = link.Node1;
					else continue;
					TBaseNode next = FindNodeInAnyList(nextId);
					if (link == toLink)
					{
						lastLink = link;
						lastNode = node;
						break;
					}
					if (next == null || next.PathLen <= node.PathLen + 1) continue;
					next.PathLen = node.PathLen + 1;
					reachedBy[next] = link;
					queue.Enqueue(next);
				}
			}
			if (lastNode == null) return;
			// Walking back from the end gives the links last first, so pushing them in that order
			// leaves the first link on top.
			if (lastLink != null) path.Push(lastLink);
			TBaseNode current = lastNode;
			while (current != fromNode && reachedBy.TryGetValue(current, out TLink link))
			{
				path.Push(link);
				current = FindNodeInAnyList(AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, current.ID) ? link.Node1 : link.Node2);
				if (current == null) break;
			}
		}

		#endregion

		#region New objects and IDs

		/// <summary>
		/// True when a shape of a node or link layer of the map has the ID; only the model shown by
		/// the main form has map layers.
		/// </summary>
		internal bool IsIdOnMap(string id)
		{
			if (string.IsNullOrEmpty(id) || !IsCurrentProject) return false;
			FormMain mainForm = AppContext.MainForm;
			foreach (int listIndex in GetNodeListIndexes().Concat(GetLinkListIndexes()))
			{
				// SWMM map layers start with the subcatchments of list 3; EPANET's match the lists.
				int layerIndex = IsEPANETProject ? listIndex : listIndex - 3;
				if (mainForm.shapeNameIndexes[layerIndex].Contains(id)) return true;
			}
			return false;
		}

		/// <summary>True when a subcatchment has this ID.</summary>
		internal virtual bool IsIdUsed(string id)
		{
			return false;
		}

		/// <summary>True when a subcatchment has this ID.</summary>
		internal bool IsSubcatchIdUsed(string id)
		{
			return IsIdUsed(id);
		}

		/// <summary>True when an object of the model uses the ID.</summary>
		public virtual bool IsIdUsedAnywhere(string id)
		{
			if (Overrides(nameof(IdExists), typeof(string))) return IdExists(id);
			return IsUsedInLists(id);
		}

		/// <summary>True when an object of the model uses the ID.</summary>
		public virtual bool IdExists(string id)
		{
			if (Overrides(nameof(IsIdUsedAnywhere), typeof(string))) return IsIdUsedAnywhere(id);
			return IsUsedInLists(id);
		}

		/// <summary>True when an object of the model uses the ID.</summary>
		internal bool IsIdTaken(string id)
		{
			return IsIdUsedAnywhere(id);
		}

		private bool IsUsedInLists(string id)
		{
			foreach (Dictionary<string, TObject> list in Lists)
			{
				if (list != null && list.ContainsKey(id)) return true;
			}
			return false;
		}

		/// <summary>
		/// A new ID for a list from its prefix; a restart begins again from 1. IDs already in the
		/// list or on the map are skipped.
		/// </summary>
		internal virtual string CreateNewId(int listIndex, bool restart)
		{
			if (IDincrement <= 0) IDincrement = 1;
			if (restart) IDPrefix[listIndex].NextID = 1;
			string id = IDPrefix[listIndex].GenerateId(IDincrement);
			while (Lists[listIndex].ContainsKey(id) || IsIdOnMap(id))
			{
				id = IDPrefix[listIndex].GenerateId(IDincrement);
			}
			return id;
		}

		/// <summary>A new ID for a list, see CreateNewId.</summary>
		internal string NewId(int listIndex, bool restart)
		{
			return CreateNewId(listIndex, restart);
		}

		/// <summary>A new ID for a list, see CreateNewId.</summary>
		internal string GenerateId(int listIndex, bool restart)
		{
			return CreateNewId(listIndex, restart);
		}

		/// <summary>A new ID for a list that is also not taken by the given test.</summary>
		internal string CreateUntakenId(int listIndex, Func<string, bool> isTaken)
		{
			string id = CreateNewId(listIndex, true);
			while (isTaken != null && isTaken(id)) id = CreateNewId(listIndex, false);
			return id;
		}

		/// <summary>A new ID for a list, see CreateNewId.</summary>
		internal string GetUniqueId(int listIndex, string baseName)
		{
			if (string.IsNullOrEmpty(baseName)) return CreateNewId(listIndex, false);
			string id = baseName;
			for (int i = 1; Lists[listIndex].ContainsKey(id); i++) id = baseName + i.ToString();
			return id;
		}

		/// <summary>A new subcatchment ID.</summary>
		public virtual string GenerateSubcatchId(bool restart)
		{
			return CreateNewId(3, restart);
		}

		/// <summary>A new subcatchment ID.</summary>
		internal string NewSubcatchId(bool restart)
		{
			return GenerateSubcatchId(restart);
		}

		/// <summary>The node of a list with this ID, added to the list when it is missing.</summary>
		internal virtual TBaseNode GetOrCreateNode(int listIndex, string id)
		{
			if (Overrides(nameof(GetOrAddNode), typeof(int), typeof(string))) return GetOrAddNode(listIndex, id);
			return LookupNode(listIndex, id);
		}

		/// <summary>The node of a list with this ID, added to the list when it is missing.</summary>
		internal virtual TBaseNode GetOrAddNode(int listIndex, string id)
		{
			if (Overrides(nameof(GetOrCreateNode), typeof(int), typeof(string))) return GetOrCreateNode(listIndex, id);
			return LookupNode(listIndex, id);
		}

		/// <summary>A new object of a kind with this ID and list index, not yet in the list.</summary>
		internal T CreateObject<T>(int listIndex, string kind, string id) where T : TObject, new()
		{
			T item = new T();
			item.ObjType = listIndex;
			item.ID = id;
			return item;
		}

		/// <summary>
		/// A new object of a kind with this ID, added to its list. Throws when the ID is empty or
		/// already in the list.
		/// </summary>
		internal T AddObject<T>(int listIndex, string kind, string id) where T : TObject, new()
		{
			if (string.IsNullOrEmpty(id)) throw new ArgumentException(string.Format("{0} name is empty.", kind));
			if (Lists[listIndex].ContainsKey(id)) throw new ArgumentException(string.Format("{0} '{1}' already exists.", kind, id));
			T item = CreateObject<T>(listIndex, kind, id);
			Lists[listIndex].Add(id, item);
			SetHasChanged(false);
			return item;
		}

		/// <summary>Gives a new object the default properties of its list, as ApplyNodeDefaults does for a node (the caller adds it to the list itself).</summary>
		internal void AddObject(TObject item)
		{
			AppHelpers.CopyStringArray(DefProp[item.ObjType].Data, item.Data);
		}

		/// <summary>A new object of a kind with this ID, added to its list (see AddObject).</summary>
		internal T AddItem<T>(int listIndex, string kind, string id) where T : TObject, new()
		{
			return AddObject<T>(listIndex, kind, id);
		}

		/// <summary>Adds a new object of a kind with this ID (see AddObject).</summary>
		internal T AddNewObject<T>(int listIndex, string kind, string id) where T : TObject, new()
		{
			return AddObject<T>(listIndex, kind, id);
		}

		/// <summary>Adds a node to the list of its kind.</summary>
		internal void AddNode(TBaseNode node)
		{
			Lists[node.ObjType].Add(node.ID, node);
			SetHasChanged(false);
		}

		/// <summary>Gives a new node the default properties of its list (the reader adds it to the list itself).</summary>
		internal void ApplyNodeDefaults(TBaseNode node)
		{
			AppHelpers.CopyStringArray(DefProp[node.ObjType].Data, node.Data);
		}

		/// <summary>Adds a link to the list of its kind.</summary>
		internal void AddLink(TLink link)
		{
			Lists[link.ObjType].Add(link.ID, link);
			SetHasChanged(false);
		}

		/// <summary>Adds a link to the list of its kind.</summary>
		internal void AddLinkToList(TLink link)
		{
			AddLink(link);
		}

		/// <summary>A new link of a link list with this ID, not yet in the list.</summary>
		internal TLink CreateLink(int listIndex, string id)
		{
			TLink link = IsEPANETProject ? new TLink2(listIndex) : new TLink(listIndex);
			link.ID = id;
			return link;
		}

		/// <summary>
		/// Removes an object from its list, after its references were cleared as for a rename to
		/// the empty name.
		/// </summary>
		internal void DeleteObject(int listIndex, string id)
		{
			if (!HasList(listIndex) || !Lists[listIndex].TryGetValue(id, out TObject item)) return;
			ApplyEditAction(listIndex, item.ID, string.Empty);
			Lists[listIndex].Remove(id);
			if (CurrentItem[listIndex] >= Lists[listIndex].Count) CurrentItem[listIndex] = Lists[listIndex].Count - 1;
			SetHasChanged(false);
		}

		/// <summary>Removes an object from its list (see DeleteObject).</summary>
		internal void DeleteItem(int listIndex, string id)
		{
			DeleteObject(listIndex, id);
		}

		/// <summary>Removes an object from its list (see DeleteObject).</summary>
		internal void RemoveObject(int listIndex, string id)
		{
			DeleteObject(listIndex, id);
		}

		/// <summary>Removes the objects with these IDs from a list (see DeleteObject).</summary>
		internal void DeleteObjects(int listIndex, IEnumerable<string> ids)
		{
			foreach (string id in ids.ToList()) DeleteObject(listIndex, id);
		}

		/// <summary>The script objects of a list, keyed by ID.</summary>
		internal IronPython.Runtime.PythonDictionary GetPyObjects<T>(int listIndex) where T : PyNonVisualObject, new()
		{
			IronPython.Runtime.PythonDictionary result = new PythonDictionaryExt();
			foreach (TObject item in Lists[listIndex].Values)
			{
				T pyObject = new T();
				pyObject.SetObject(item, this);
				result.Add(item.ID, pyObject);
			}
			return result;
		}

		#endregion

		#region Renames

		/// <summary>
		/// Checks a rename of an object of a list: the new name must not be empty, hold no space and
		/// not be taken by another object of the same kind. Returns false with a message otherwise.
		/// </summary>
		internal bool ValidateRename(int listIndex, string oldName, string newName, out string errorMessage)
		{
			errorMessage = null;
			if (string.IsNullOrWhiteSpace(newName))
			{
				errorMessage = "The name cannot be empty.";
				return false;
			}
			if (newName.IndexOfAny(new char[] { ' ', '\t', ';', '"' }) >= 0)
			{
				errorMessage = string.Format("The name '{0}' cannot contain spaces, tabs, semicolons or quotes.", newName);
				return false;
			}
			if (AppHelpers.EqualsIgnoreCaseTrimmed(oldName, newName)) return oldName != newName;
			bool taken;
			if (IsNodeCategory(listIndex)) taken = FindNodeInAnyList(newName) != null;
			else if (IsLinkCategory(listIndex)) taken = FindAnyLink(newName) != null;
			else taken = Lists[listIndex].ContainsKey(newName);
			if (taken)
			{
				errorMessage = string.Format("The name '{0}' is already used.", newName);
				return false;
			}
			return Lists[listIndex].ContainsKey(oldName);
		}

		/// <summary>
		/// Renames an object of a list: its key and ID change, then every reference to it is
		/// updated through ApplyEditAction.
		/// </summary>
		internal void RenameObject(int listIndex, string oldName, string newName)
		{
			Dictionary<string, TObject> list = Lists[listIndex];
			if (!list.TryGetValue(oldName, out TObject item)) return;
			// The list is rebuilt so the renamed object keeps its position.
			List<KeyValuePair<string, TObject>> items = list.ToList();
			list.Clear();
			foreach (KeyValuePair<string, TObject> pair in items)
			{
				if (pair.Value == item) list.Add(newName, item);
				else list.Add(pair.Key, pair.Value);
			}
			item.ID = newName;
			// The map's name index of the object's layer follows, as the replace dialog renames it.
			FormMain mainForm = AppContext.MainForm;
			int layerIndex = IsEPANETProject ? listIndex : listIndex - 3;
			if (IsCurrentProject && layerIndex >= 0 && layerIndex < mainForm.shapeNameIndexes.Length)
			{
				mainForm.shapeNameIndexes[layerIndex].Rename(oldName, newName);
			}
			ApplyEditAction(listIndex, oldName, newName);
			SetHasChanged(false);
		}

		/// <summary>
		/// Updates the references to an object of a list after it was renamed; an empty new name
		/// clears them. This handles what every model has: the ends of the links at a renamed
		/// node, and the anchor node of map labels. The subclasses add their own references.
		/// </summary>
		internal virtual void ApplyEditAction(int listIndex, string oldName, string newName)
		{
			if (Overrides(nameof(ApplyChange), typeof(int), typeof(string), typeof(string))) ApplyChange(listIndex, oldName, newName);
			else RenameReferences(listIndex, oldName, newName);
		}

		/// <summary>Updates the references to a renamed object (see ApplyEditAction).</summary>
		internal virtual void ApplyChange(int listIndex, string oldName, string newName)
		{
			if (Overrides(nameof(ApplyEditAction), typeof(int), typeof(string), typeof(string))) ApplyEditAction(listIndex, oldName, newName);
			else RenameReferences(listIndex, oldName, newName);
		}

		/// <summary>Updates the references to a renamed object (see ApplyEditAction).</summary>
		internal void UpdateReferences(int listIndex, string oldName, string newName)
		{
			ApplyEditAction(listIndex, oldName, newName);
		}

		private void RenameReferences(int listIndex, string oldName, string newName)
		{
			if (!IsNodeCategory(listIndex)) return;
			string node = string.IsNullOrEmpty(newName) ? "*" : newName;
			bool updateShapes = IsCurrentProject && !string.IsNullOrEmpty(newName);
			foreach (int linkList in GetLinkListIndexes())
			{
				if (!HasList(linkList)) continue;
				foreach (TObject item in Lists[linkList].Values)
				{
					TLink link = item as TLink;
					if (link == null) continue;
					if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, oldName))
					{
						link.Node1 = node;
						if (updateShapes) SetLinkShapeNode(link, "InletNode", node);
					}
					if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, oldName))
					{
						link.Node2 = node;
						if (updateShapes) SetLinkShapeNode(link, "OutletNode", node);
					}
				}
			}
			foreach (TMapLabel label in Labels)
			{
				if (AppHelpers.EqualsIgnoreCaseTrimmed(label.AnchorNode, oldName)) label.AnchorNode = string.IsNullOrEmpty(newName) ? null : newName;
			}
		}

		private static void SetLinkShapeNode(TLink link, string fieldName, string node)
		{
			FormMain mainForm = AppContext.MainForm;
			TGIS_Shape shape = mainForm.FindShape(link.GetTypeIndex(), link.ID);
			if (shape == null) return;
			shape = shape.MakeEditable();
			mainForm.SetShapeAttribute(shape, fieldName, node, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName), false);
		}

		/// <summary>Updates the references to a renamed pattern.</summary>
		internal virtual void ReplaceValueInInflowsAndPatterns(string oldName, string newName)
		{
			if (Overrides(nameof(ApplyChangeToFields), typeof(string), typeof(string))) ApplyChangeToFields(oldName, newName);
		}

		/// <summary>Updates the references to a renamed pattern.</summary>
		internal virtual void ApplyChangeToFields(string oldName, string newName)
		{
			if (Overrides(nameof(ReplaceValueInInflowsAndPatterns), typeof(string), typeof(string))) ReplaceValueInInflowsAndPatterns(oldName, newName);
		}

		/// <summary>Updates the references to a renamed curve.</summary>
		internal virtual void RenameLayerItem(int listIndex, string oldName, string newName)
		{
			if (Overrides(nameof(ApplyCurveChange), typeof(int), typeof(string), typeof(string))) ApplyCurveChange(listIndex, oldName, newName);
		}

		/// <summary>Updates the references to a renamed curve.</summary>
		internal virtual void ApplyCurveChange(int listIndex, string oldName, string newName)
		{
			if (Overrides(nameof(RenameLayerItem), typeof(int), typeof(string), typeof(string))) RenameLayerItem(listIndex, oldName, newName);
		}

		/// <summary>
		/// Applies many renames at once: the ends of links at renamed nodes, and the anchor node of
		/// map labels. The subclasses add their own references.
		/// </summary>
		internal virtual void ApplyRenames(TranslationTables renames, StringBuilder log = null)
		{
			if (Overrides(nameof(ApplyLabelMap), typeof(TranslationTables), typeof(StringBuilder))) ApplyLabelMap(renames, log);
			else ApplyRenamesToLinks(renames);
		}

		/// <summary>Applies many renames at once (see ApplyRenames).</summary>
		internal virtual void ApplyLabelMap(TranslationTables renames, StringBuilder log = null)
		{
			if (Overrides(nameof(ApplyRenames), typeof(TranslationTables), typeof(StringBuilder))) ApplyRenames(renames, log);
			else ApplyRenamesToLinks(renames);
		}

		private void ApplyRenamesToLinks(TranslationTables renames)
		{
			if (renames == null) return;
			foreach (int linkList in GetLinkListIndexes())
			{
				if (!HasList(linkList)) continue;
				foreach (TObject item in Lists[linkList].Values)
				{
					if (!(item is TLink link)) continue;
					// An end already moved to its node's new name (which a later node may have given
					// up, as J1 to J2 while J2 becomes J3) names a node and is left as it is.
					if (link.Node1 != null && FindNode(link.Node1) == null && renames.TryGetTranslation(link.Node1, out string node1)) link.Node1 = node1;
					if (link.Node2 != null && FindNode(link.Node2) == null && renames.TryGetTranslation(link.Node2, out string node2)) link.Node2 = node2;
				}
			}
			foreach (TMapLabel label in Labels)
			{
				if (label.AnchorNode != null && renames.TryGetTranslation(label.AnchorNode, out string node)) label.AnchorNode = node;
			}
		}

		/// <summary>
		/// Replaces a value in a field of the shapes of a map layer; returns how many shapes had it.
		/// Used for the model shown by the main form, whose shapes carry the values.
		/// </summary>
		internal int ReplaceShapeFieldValue(TGIS_LayerVector layer, string fieldName, string oldValue, string newValue)
		{
			if (layer == null || string.IsNullOrEmpty(fieldName)) return 0;
			FormMain mainForm = AppContext.MainForm;
			List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
			int count = 0;
			foreach (long uid in AppHelpers.GetAllShapeIds(layer))
			{
				TGIS_Shape shape = layer.GetShape(uid);
				if (shape == null || !AppHelpers.EqualsIgnoreCaseTrimmed(AppHelpers.GetShapeFieldString(shape, fieldName), oldValue)) continue;
				mainForm.SetShapeAttribute(shape.MakeEditable(), fieldName, newValue, false, fields, false);
				count++;
			}
			return count;
		}

		/// <summary>
		/// Replaces a value in a data slot of the objects of a list; returns how many objects had
		/// it. Used for a model that is not shown on the map.
		/// </summary>
		internal int ReplaceDataValue(int listIndex, int dataIndex, string oldValue, string newValue)
		{
			if (!HasList(listIndex)) return 0;
			int count = 0;
			foreach (TObject item in Lists[listIndex].Values)
			{
				if (item.Data == null || dataIndex >= item.Data.Length) continue;
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(item.Data[dataIndex], oldValue)) continue;
				item.Data[dataIndex] = newValue;
				count++;
			}
			return count;
		}

		/// <summary>
		/// Renames an object of a list when the new name passes ValidateRename; returns false with the
		/// message otherwise.
		/// </summary>
		internal bool TryRenameObject(int listIndex, string oldName, string newName, out string errorMessage)
		{
			if (!ValidateRename(listIndex, oldName, newName, out errorMessage)) return false;
			RenameObject(listIndex, oldName, newName);
			return true;
		}

		/// <summary>Applies many renames at once (see ApplyRenames).</summary>
		internal void ApplyRenameTables(TranslationTables renames, StringBuilder log)
		{
			ApplyRenames(renames, log);
		}

		/// <summary>
		/// Records that a shape was split into shapes of the given names. The model objects of the
		/// new shapes come from the map layer; the model is only marked as changed.
		/// </summary>
		internal void RecordSplit(string originalName, List<string> names)
		{
			SetHasChanged(false);
		}

		/// <summary>
		/// Records that shapes of the given names were merged into one of the given name. The model
		/// object of the merged shape comes from the map layer; the model is only marked as changed.
		/// </summary>
		internal void RecordMerge(List<string> names, string mergedName)
		{
			SetHasChanged(false);
		}

		/// <summary>Moves a link end from one node to another, on the model and its map shape.</summary>
		internal void MoveLinkEnd(TLink link, string oldNode, string newNode)
		{
			if (link == null) return;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node1, oldNode))
			{
				link.Node1 = newNode;
				if (IsCurrentProject) SetLinkShapeNode(link, "InletNode", newNode);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Node2, oldNode))
			{
				link.Node2 = newNode;
				if (IsCurrentProject) SetLinkShapeNode(link, "OutletNode", newNode);
			}
			SetHasChanged(false);
		}

		/// <summary>Sets the two end nodes of a link and records it at both nodes.</summary>
		internal void SetLinkNodes(TLink link, TBaseNode outletNode, TBaseNode inletNode)
		{
			if (link == null) return;
			link.RemoveFromNodes(this);
			link.Node1 = inletNode?.ID ?? "*";
			link.Node2 = outletNode?.ID ?? "*";
			link.AddToNodes(this);
			SetHasChanged(false);
		}

		/// <summary>
		/// Brings the positions of the nodes of a list up to date with their map shapes, before
		/// they are written. Used for the model shown by the main form, whose shapes carry the
		/// positions; layerName is the map layer of the list.
		/// </summary>
		internal void SyncNodePositions(string layerName, int listIndex)
		{
			if (!IsCurrentProject || !HasList(listIndex)) return;
			foreach (TObject item in Lists[listIndex].Values)
			{
				if (item is TBaseNode node) node.SyncPositionFromShape(node.GetShape());
			}
		}

		/// <summary>
		/// Brings the vertices of the links of a list up to date with their map shapes, before
		/// they are written. An end point of a shape is kept as a vertex only when the link's
		/// node at that end is not in nodeIndex. Used for the model shown by the main form.
		/// </summary>
		internal void SyncLinkVertices(string layerName, int listIndex, Dictionary<string, int> nodeIndex)
		{
			if (!IsCurrentProject || !HasList(listIndex)) return;
			foreach (TObject item in Lists[listIndex].Values)
			{
				if (!(item is TLink link)) continue;
				TGIS_Shape shape = link.GetLinkShape();
				if (shape == null) continue;
				bool hasNode1 = !string.IsNullOrEmpty(link.Node1) && nodeIndex != null && nodeIndex.ContainsKey(link.Node1);
				bool hasNode2 = !string.IsNullOrEmpty(link.Node2) && nodeIndex != null && nodeIndex.ContainsKey(link.Node2);
				link.LoadVerticesFromShape(shape, !hasNode1, !hasNode2);
			}
		}

		#endregion

		#region Overrides under two names

		private bool Overrides(string methodName, params Type[] parameterTypes)
		{
			Type type = GetType();
			if (type == typeof(TBaseProject)) return false;
			string key = type.FullName + "." + methodName + "/" + string.Join(",", parameterTypes.Select(t => t.Name));
			return overrideCache.GetOrAdd(key, delegate
			{
				MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameterTypes, null);
				return method != null && method.DeclaringType != typeof(TBaseProject);
			});
		}

		#endregion
	}
}
