/*
 * Holds a water network model whose object lists are indexed by number: lists 0–2 hold nodes, 3–5
 * hold links, 6 holds patterns and 7 holds curves, with pumps in list 4. The constructor sets
 * default flow units, loads default properties and an optional settings file, then primes the
 * per-list current item and next ID counters. Renames of patterns and curves go either to the GIS
 * layer fields of the active project or to stored data of an inactive one, chosen by
 * IsCurrentProject. Simple controls are kept as raw text lines that can be remapped, edited
 * through a dialog, syntax checked and indexed by ID. Other members count, look up and create
 * nodes and links, save and load INI defaults, parse time options and rebuild the network through
 * a temporary input file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PCSWMM.Utility;
using TatukGIS.NDK;

namespace PCSWMM.EPANET
{
    [Serializable]
    public class TProject2 : TBaseProject
    {
        #region Constants

        /// <summary>
        /// INI section holding default object properties, read by LoadSettings and written by
        /// SaveSettings.
        /// </summary>
        private const string Sec_Props = "Properties";
        /// <summary>
        /// INI section holding options 0–10, copied into both Options.Data and DefProp[8] when
        /// options are loaded.
        /// </summary>
        private const string Sec_Hydraulics = "Hydraulics";

        #endregion

        #region Public members

        /// <summary>
        /// One entry per control line as typed; blank interior lines stay as empty entries, and
        /// RemapSimpleControls and MapNodeIds read entries by position.
        /// </summary>
        public List<string> SimpleControls;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Declared with new, so it hides the base class member of the same name; code that reaches
        /// this object through a TBaseProject reference reads the base member.
        /// </summary>
        internal new VEPANET Version;

        internal override bool IsEPANETProject
        {
            get { return true; }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// The order matters: lists must exist before InitializeCurrentItems reads their counts,
        /// and LoadDefaults must run before it so that IDincrement comes from the settings file.
        /// </summary>
        public TProject2()
        {
            // Eleven lists, matching the 0–10 loop in InitializeCurrentItems.
            CreateLists(11);
            SimpleControls = new List<string>();
            // Options start as a copy of OptionDefaults, so later edits do not touch the shared
            // defaults array.
            Options.Data = new string[ModelConstants.OptionDefaults.Length];
            AppHelpers.CopyStringArray(ModelConstants.OptionDefaults, Options.Data);
            Version = VEPANET.EPANET2_2;

            //Set the hydraulic default units (CFS vs LPS).
            if (FormMain.IsRefreshing)
            {
                //US units.
                Options.Data[0] = ModelConstants.FlowUnitNames[1];
                // FlowUnitNames[1] lies within the first five names that IsUSFlowUnits treats as
                // US units; FlowUnitNames[5] below lies outside them.
                UnitSystem = FieldCatalog.TUnitSystem.usUS;
                MapDimension.SetMapUnits(FieldCatalog.MapUnitKind.const_0);
            }
            else
            {
                //SI units.
                Options.Data[0] = ModelConstants.FlowUnitNames[5];
                UnitSystem = FieldCatalog.TUnitSystem.SI;
                MapDimension.SetMapUnits(FieldCatalog.MapUnitKind.const_1);
            }

            // LoadDefaults can overwrite Options.Data[0] from the settings file, while UnitSystem
            // and map units are set only in this constructor.
            LoadDefaults();
            InitializeCurrentItems();
        }

        #endregion

        #region base class overrides

        /// <summary>
        /// objectType 6 is the pattern list and 7 the curve list; the base class applies its part
        /// of the rename first.
        /// </summary>
        internal override void ApplyChange(int objectType, string oldName, string newName)
        {
            base.ApplyChange(objectType, oldName, newName);

            if (objectType == 7)
            {
                //A curve was renamed.
                ApplyCurveChange(objectType, oldName, newName);
            }
            else if (objectType == 6)
                //A pattern was renamed - update all properties that use the pattern.
                ApplyChangeToFields(oldName, newName);
        }

        /// <summary>
        /// A pattern name can sit in the global options and in junction, reservoir, tank and pump
        /// fields, so each holder is searched.
        /// </summary>
        internal override void ApplyChangeToFields(string oldName, string newName)
        {
            RenameGlobalPatterns(oldName, newName);
            RenameJunctionPatterns(oldName, newName);
            RenameReservoirReferences(oldName, newName);
            RenameTankReference(oldName, newName);
            RenamePumpReferences(oldName, newName);
        }

        /// <summary>
        /// Options.Data[7] changes only after the user agrees, and the prompt appears only for the
        /// current project; inactive projects are updated silently. Options.Data[34] is updated
        /// with no prompt.
        /// </summary>
        private void RenameGlobalPatterns(string oldName, string newName)
        {
            //Global patterns.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(Options.Data[7], oldName))
            {
                string sDlg = Localizer2.GetLocalizedString("10923");
                sDlg = string.Format(sDlg, oldName, newName);
                if (!IsCurrentProject || FormMessage.ShowTextWithKindAndIcon(sDlg, MessageButtons.YesNo, MessageBoxIcon.Question) ==
                    DlgResult.Yes)
                {
                    Options.Data[7] = newName;
                }
            }

            if (AppHelpers.EqualsIgnoreCaseTrimmed(Options.Data[34], oldName))
            {
                Options.Data[34] = newName;
            }
        }

        /// <summary>
        /// Junction columns 7 and 12 are updated in the GIS layer when this is the current project,
        /// otherwise in stored data through ReplaceDataValue(0, ...).
        /// </summary>
        private void RenameJunctionPatterns(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                #region Current project.

                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[0]);

                //Regular demand patterns.
                var propertyInfo_ = ModelConstants.JunctionColumnList()[7];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);

                //Pressure dependent demand patterns.
                propertyInfo_ = ModelConstants.JunctionColumnList()[12];
                sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);

                #endregion
            }
            else
            {
                #region Inactive project.

                //Regular demand patterns.
                ReplaceDataValue(0, 7, oldName, newName);

                //Pressure dependent demand patterns.
                ReplaceDataValue(0, 12, oldName, newName);

                #endregion
            }

            // Runs in both cases because demand categories live on the in-memory junction objects
            // rather than in a single layer column.
            RenameDemandPatterns(oldName, newName);
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces, so a category pattern stored as " pat1 "
        /// is renamed along with "PAT1".
        /// </summary>
        private void RenameDemandPatterns(string oldName, string newName)
        {
            //Now run through and change the pattern for all the demand categories.
            foreach (TJunc jct_ in Lists[0].Values)
            {
                //Run through the demand categories.
                for (int i = 0; i < jct_.Demands.Count; i++)
                {
                    //See if this demand category's pattern is being changed.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(jct_.Demands[i].Pattern, oldName))
                    {
                        jct_.Demands[i].Pattern = newName;
                    }
                }
            }
        }

        /// <summary>
        /// Reservoir columns 6 and 9 are updated; the list index 1 matches ObjectGroupNames[1] used
        /// for the layer.
        /// </summary>
        private void RenameReservoirReferences(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[1]);

                var propertyInfo_ = ModelConstants.ReservoirColumnList()[6];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);

                propertyInfo_ = ModelConstants.ReservoirColumnList()[9];
                sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);
            }
            else
            {
                ReplaceDataValue(1, 6, oldName, newName);

                ReplaceDataValue(1, 9, oldName, newName);
            }
        }

        /// <summary>
        /// Only tank column 17 holds a pattern reference; tank column 11 holds a curve and is
        /// handled by RenameTankCurve.
        /// </summary>
        private void RenameTankReference(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[2]);

                var propertyInfo_ = ModelConstants.TankColumnList()[17];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);
            }
            else
                ReplaceDataValue(2, 17, oldName, newName);
        }

        /// <summary>
        /// Pump columns 8 and 12 hold pattern references, kept separate from pump curve columns 5
        /// and 10.
        /// </summary>
        private void RenamePumpReferences(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[4]);

                var propertyInfo_ = ModelConstants.PumpColumnList()[8];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);

                propertyInfo_ = ModelConstants.PumpColumnList()[12];
                sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);
            }
            else
            {
                ReplaceDataValue(4, 8, oldName, newName);

                ReplaceDataValue(4, 12, oldName, newName);
            }
        }

        /// <summary>
        /// A blank new name becomes "*", the same placeholder FindNodeInAnyList treats as no ID.
        /// The curve is looked up in the main form's project under the old name, then under the new
        /// one in case it has already been renamed. If neither finds it, every curve field is
        /// updated; otherwise only the field matching its type index 0–3, and any other index
        /// changes nothing.
        /// </summary>
        internal override void ApplyCurveChange(int objectType, string oldName, string newName)
        {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
            int iType_;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
            TCurve crv_;

            var form = AppContext.MainForm;

            //Check for a blank new name.
            if (string.IsNullOrEmpty(newName))
                newName = "*";

            //Try to find the curve with the existing name.
            //If the curve wasn't found, try finding it with the new name.
            crv_ = form.GetEpanetProject().GetCurve(0, oldName);
            if (crv_ == null)
                crv_ = form.GetEpanetProject().GetCurve(0, newName);

            if (crv_ == null) //Curve not found - update every curve reference.
            {
                RenameTankCurve(oldName, newName);
                RenamePumpCurve(oldName, newName);
                RenamePumpSecondCurve(oldName, newName);
                RenameValveCurve(oldName, newName);
            }
            else //Curve was renamed.
            {
                iType_ = crv_.GetCurveTypeIndex();
                switch (iType_)
                {
                    case 0:
                        RenameTankCurve(oldName, newName);
                        break;
                    case 1:
                        RenamePumpCurve(oldName, newName);
                        break;
                    case 2:
                        RenamePumpSecondCurve(oldName, newName);
                        break;
                    case 3:
                        RenameValveCurve(oldName, newName);
                        break;
                }
            }
        }

        /// <summary>
        /// Tank curves sit in column 11 of the tank list (list 2).
        /// </summary>
        private void RenameTankCurve(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[2]);

                var propertyInfo_ = ModelConstants.TankColumnList()[11];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);
            }
            else
                ReplaceDataValue(2, 11, oldName, newName);
        }

        /// <summary>
        /// Pump column 5 is updated for type index 1; column 10 is left to RenamePumpSecondCurve.
        /// </summary>
        private void RenamePumpCurve(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[4]);

                var propertyInfo_ = ModelConstants.PumpColumnList()[5];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);
            }
            else
                ReplaceDataValue(4, 5, oldName, newName);
        }

        private void RenamePumpSecondCurve(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[4]);

                var propertyInfo_ = ModelConstants.PumpColumnList()[10];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);
            }
            else
                ReplaceDataValue(4, 10, oldName, newName);
        }

        private void RenameValveCurve(string oldName, string newName)
        {
            if (IsCurrentProject)
            {
                TGIS_LayerVector layerVector_ = (TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[5]);

                //Valve head loss curve.
                var propertyInfo_ = ModelConstants.ValveColumnList()[8];
                string sDataColumn = propertyInfo_.GetLayerFieldName();
                ReplaceShapeFieldValue(layerVector_, sDataColumn, oldName, newName);
            }
            else
                //Valve head loss curve.
                ReplaceDataValue(5, 8, oldName, newName);
        }

        /// <summary>
        /// After the base relabelling, the trace node option and simple controls are remapped,
        /// since they hold IDs in free text that the base does not reach.
        /// </summary>
        internal override void ApplyLabelMap(TranslationTables tables, StringBuilder report = null)
        {
            base.ApplyLabelMap(tables, report);
            RemapTraceNode(tables);
            RemapSimpleControls(tables);
        }

        /// <summary>
        /// Only runs when option 11 reads TRACE in any letter case; option 14 is then replaced by
        /// its translated ID, and an ID absent from Translations is left unchanged.
        /// </summary>
        private void RemapTraceNode(TranslationTables tables)
        {
            //Check if the analysis type is TRACE.
            if (Options.Data[11].ToUpper() == "TRACE")
            {
                //Check if there is anything to remap.
                string sOldID = Options.Data[14];
                if (tables.Translations.ContainsKey(sOldID))
                {
                    //Map the OLD ID to the source node.
                    tables.Translations.TryGetValue(sOldID, out sOldID);

                    Options.Data[14] = sOldID;
                }
            }
        }

        /// <summary>
        /// Entries are rewritten in place by index, so order and count are preserved.
        /// </summary>
        private void RemapSimpleControls(TranslationTables tables)
        {
            //Run through and remap the simple controls.
            for (int i = 0; i < SimpleControls.Count; i++)
            {
                string sControl = SimpleControls[i];

                sControl = RemapSimpleControl(sControl, tables);

                //Update the control.
                SimpleControls[i] = sControl;
            }
        }

        /// <summary>
        /// Fields come from SplitQuotedFields; more than five are needed so that index 5 exists.
        /// For "LINK P1 OPEN IF NODE J2 ABOVE 10", field 1 "P1" is mapped through Labels and, since
        /// field 4 is NODE, field 5 "J2" through Translations.
        /// </summary>
        private string RemapSimpleControl(string control, TranslationTables tables)
        {
            string sID_ = null;
            var strs_ = new List<string>();
            int iLen_ = 0;
            bool bChanged_ = false;

            AppHelpers.SplitQuotedFields(control, ref strs_, ref iLen_);
            if (strs_.Count > 5)
            {
                //Simple control ID.
                if (tables.Labels.ContainsKey(strs_[1]))
                {
                    tables.Labels.TryGetValue(strs_[1], out sID_);
                    strs_[1] = sID_;
                    bChanged_ = true;
                }

                if (strs_[4].ToUpper() == "NODE" && tables.Translations.ContainsKey(strs_[5]))
                {
                    //Map the OLD ID to the target node.
                    tables.Translations.TryGetValue(strs_[5], out sID_);
                    strs_[5] = sID_;
                    bChanged_ = true;
                }

                if (bChanged_)
                {
                    // Only a changed control is rebuilt, and then its fields are joined with
                    // single spaces, so the original spacing is lost only for controls that were
                    // remapped.
                    control = string.Join(" ", strs_);
                }
            }

            return control;
        }
        /// <summary>
        /// Touches node lists 0–2 only: each node gets int.MaxValue as PathLen and is unmarked.
        /// Links are not visited.
        /// </summary>
        internal override void ResetNodeState()
        {
            //Run through all the node lists.
            for (int i = 0; i <= 2; i++)
            {
                //Run through all the objects in the list.
                foreach (var obj_ in Lists[i])
                {
                    TBaseNode ln_ = (TBaseNode) obj_.Value;

                    ln_.PathLen = int.MaxValue;
                    ln_.Marked = false;
                }
            }
        }

        #endregion

        #region vmethods

        /// <summary>
        /// Returns today's date at midnight, from the local clock.
        /// </summary>
        internal override DateTime GetCurrentDate()
        {
            DateTime startDate = DateTime.Now;
            //Remove the time. Set it to midnight.
            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day);
            return startDate;
        }

        /// <summary>
        /// For example, a 36 hour duration gives noon of the following day.
        /// </summary>
        internal override DateTime GetCurrentDateTime()
        {
            DateTime startTime = DateTime.Now;

            //Remove the time. Set it to midnight.
            startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day);

            // The duration value is added as hours, so midnight today plus 24 gives midnight
            // tomorrow.
            startTime = startTime.AddHours(GetDurationHours());
            return startTime;
        }

        internal override double GetDurationHours()
        {
            // Converts the option's duration from seconds to hours, e.g. 86400 seconds gives 24.0.
            return Options.GetDurationSeconds(false) / 3600.0;
        }
        internal override ProjectTextExporter CreateInputWriter(SwmmVersions.SwmmVersion version)
        {
            // Returns a new InpFileWriter over this project for any version value passed in.
            return new InpFileWriter(this);
        }
        public override string GetFlowUnitsText()
        {
            return Options.Data[0];
        }

        /// <summary>
        /// Lowercases the stored units, then compares ignoring case and trimmed spaces against
        /// FlowUnitNames and returns the label at the same index. With no match the lowercased text
        /// is returned, and null stays null.
        /// </summary>
        public override string GetFlowUnitsLabel()
        {
            string sUnits = Options.Data[0]?.ToLower();
            int i;

            for (i = 0; i < ModelConstants.FlowUnitNames.Length; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(sUnits, ModelConstants.FlowUnitNames[i]))
                {
                    sUnits = ModelConstants.FlowUnitLabels[i];
                    break;
                }
            }

            return sUnits;
        }

        internal override void SetFlowUnits(string units)
        {
            Options.Data[0] = units;
        }

        /// <summary>
        /// The first five FlowUnitNames count as US units; any other value, including null, gives
        /// false.
        /// </summary>
        public override bool IsUSFlowUnits(string units)
        {
            for (int i = 0; i < 5; i++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(ModelConstants.FlowUnitNames[i], units))
                    return true;
            }
            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the current flow units are among the first five FlowUnitNames.
        /// </summary>
        public bool HasTimeBasedUnits()
        {
            return IsUSFlowUnits(GetFlowUnitsText());
        }

        /// <summary>
        /// Lists with items start at index 0, empty ones at -1. NextID starts at IDincrement, so
        /// LoadSettings must have set the increment first.
        /// </summary>
        private void InitializeCurrentItems()
        {
            for (int i = 0; i < 11; i++)
            {
                if (Lists[i].Count == 0)
                    CurrentItem[i] = -1;
                else
                    CurrentItem[i] = 0;

                IDPrefix[i].NextID = IDincrement;
            }
        }

        /// <summary>
        /// Prefixes are set for lists 0–7 only; lists 8–10 keep whatever IDPrefix already holds.
        /// </summary>
        internal override void SetIdPrefixes()
        {
            IDPrefix[0].Prefix = "J";
            IDPrefix[1].Prefix = "R";
            IDPrefix[2].Prefix = "T";
            IDPrefix[3].Prefix = "C";
            IDPrefix[4].Prefix = "P";
            IDPrefix[5].Prefix = "V";
            IDPrefix[6].Prefix = "Pat";
            IDPrefix[7].Prefix = "Curve";
        }

        /// <summary>
        /// Any exception is shown in an error dialog rather than thrown, so the constructor goes on
        /// with whatever defaults were set before the failure.
        /// </summary>
        public override void LoadDefaults()
        {
            try
            {
                DefProp[0].SetData(ModelConstants.JunctionDefaults);
                DefProp[1].SetData(ModelConstants.ReservoirDefaults);
                DefProp[2].SetData(ModelConstants.TankDefaults);
                DefProp[3].SetData(ModelConstants.PipeDefaults);
                DefProp[4].SetData(ModelConstants.PumpDefaults);
                DefProp[5].SetData(ModelConstants.ValveDefaults);
                DefProp[8].SetData(ModelConstants.OptionDefaults);
                string settingsFile = ModelConstants.GetTsFilePath();
                // Options are loaded from the settings file too (loadOptions true), so they
                // override the defaults copied above.
                if (System.IO.File.Exists(settingsFile))
                    LoadSettings(settingsFile, true);
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        
        /// <summary>
        /// Every read passes the current value as the fallback, so a missing key leaves that value
        /// unchanged.
        /// </summary>
        internal void LoadSettings(string fileName, bool loadOptions)
        {
            int i;
            IniFile iniFile = new IniFile(fileName);

            IDincrement = AppHelpers.ToIntOrZero(iniFile.ReadSetting("Labels", "Increment", IDincrement.ToString()));
            // A zero, negative or unparsable increment is replaced by 1 and written back to the
            // file.
            if (IDincrement <= 0)
            {
                IDincrement = 1;
                iniFile.WriteSetting("Labels", "Increment", "1");
            }

            for (i = 0; i < ModelConstants.NodeTypeNames.Length; i++)
                IDPrefix[i] = new TIDPrefix(iniFile.ReadSetting("Labels", ModelConstants.NodeTypeNames[i], IDPrefix[i]?.Prefix));

            if (loadOptions)
            {
                for (i = 0; i <= 10; i++)
                    DefProp[8].Data[i] = Options.Data[i] = iniFile.ReadSetting(Sec_Hydraulics, ModelConstants.OptionLabels[i], Options.Data[i]);
            }

            DefProp[0].Data[5] = iniFile.ReadSetting(Sec_Props, "Elevation", DefProp[0].Data[5]);
            // Reservoirs and tanks take the junction default elevation, and valves below take the
            // pipe default diameter; these copies must follow the reads they depend on.
            DefProp[1].Data[5] = DefProp[0].Data[5];
            DefProp[2].Data[5] = DefProp[0].Data[5];
            DefProp[2].Data[9] = iniFile.ReadSetting(Sec_Props, "TankDiam", DefProp[2].Data[9]);
            DefProp[2].Data[8] = iniFile.ReadSetting(Sec_Props, "TankHeight", DefProp[2].Data[8]);
            DefProp[3].Data[5] = iniFile.ReadSetting(Sec_Props, "Length", DefProp[3].Data[5]);
            DefProp[3].Data[6] = iniFile.ReadSetting(Sec_Props, "PipeDiam", DefProp[3].Data[6]);
            DefProp[3].Data[7] = iniFile.ReadSetting(Sec_Props, "Roughness", DefProp[3].Data[7]);
            DefProp[5].Data[5] = DefProp[3].Data[6];
        }

        /// <summary>
        /// Parses option 26 with ParseTimeValue; "0:15" gives 0.25, and zero, negative or
        /// unparsable text gives 1.
        /// </summary>
        internal float GetTimeStepHours()
        {
            float sngInc = TProject2.ParseTimeValue(Options.Data[26]);
            if (sngInc <= 0) sngInc = 1;
            return sngInc;
        }

        internal int GetDurationSeconds()
        {
            // Option 27 parsed as hours, negatives clamped to 0, then times 3600: "24" gives 86400
            // and "1:30" gives 5400.
            return (int) (Math.Max(0f, TProject2.ParseTimeValue(Options.Data[27])) * 3600f);
        }

        /// <summary>
        /// Null gives 0. Plain numbers parse with Convert.ToSingle under the current culture. If
        /// that throws, exactly two colon-separated parts are read as hours and minutes, so "1:30"
        /// gives 1.5. Any other text, such as "2:00:00", gives 0.
        /// </summary>
        internal static float ParseTimeValue(string value)
        {
            float sngRet = 0f;
            if (value == null)
                return sngRet;
            try
            {
                sngRet = Convert.ToSingle(value);
            }
            catch
            {
                string[] ssParts = value.Split(':');
                if (ssParts.Length == 2)
                {
                    float sngHours = AppHelpers.ParseFloatOrZero(ssParts[0]);
                    float sngMinutes = AppHelpers.ParseFloatOrZero(ssParts[1]);
                    sngRet = sngHours + sngMinutes / 60f;
                }
            }

            return sngRet;
        }

        /// <summary>
        /// With restart the prefix counter goes back to 1 first. IDs are generated with IDincrement
        /// until IsIdOnMap rejects one, and that ID is returned.
        /// </summary>
        internal override string CreateNewId(int objectType, bool restart)
        {
            if (IDincrement <= 0)
                IDincrement = 1;
            
            if (restart)
                IDPrefix[objectType].NextID = 1;

            string sID_ = IDPrefix[objectType].GenerateId(IDincrement);

            while (IsIdOnMap(sID_))
            {
                sID_ = IDPrefix[objectType].GenerateId(IDincrement);
            }

            return sID_;
        }

        /// <summary>
        /// Determines if the specified ID is in use by a link in the project.
        /// </summary>
        /// <param name="id">ID to evaluate.</param>
        /// <returns>True if the ID is in use.</returns>
        public override bool IdExists(string id)
        {
            int i_;
            bool bID_ = false;
            var frm = AppContext.MainForm;
            // Reference comparison decides whether the main form's shape name indexes, which
            // describe the active project, should also be checked.
            bool bThisPrj = ((object)this == (object)frm.GetActiveProject());

            // Only link lists 3–5 are searched, so a node, pattern or curve with the same ID is
            // not reported.
            for (i_ = 3; i_ <= 5; i_++)
            {
                if (Lists[i_].ContainsKey(id))
                {
                    bID_ = true;
                    break;
                }

                if (bThisPrj && frm.shapeNameIndexes[i_].Contains(id))
                {
                    bID_ = true;
                    break;
                }
            }

            return bID_;
        }

        /// <summary>
        /// An ID found in the list is cast to TNode2 and returned; otherwise list 0 gets a new
        /// TJunc and other lists a new TNode2, added under its ID.
        /// </summary>
        internal override TBaseNode GetOrAddNode(int objectType, string id)
        {
            TObject bin_;
            TNode2 nd_;

            //Check if the node is already in the list.
            Lists[objectType].TryGetValue(id, out bin_);

            //Create a new record if the node wasn't found.
            if (bin_ == null)
            {
                if (objectType == 0)
                    nd_ = new TJunc(objectType);
                else
                    nd_ = new TNode2(objectType);

                nd_.ID = id;
                Lists[objectType].Add(nd_.ID, nd_);
            }
            else
                nd_ = (TNode2)bin_;

            //Return the new reference.
            return nd_;
        }

        /// <summary>
        /// Mirrors LoadSettings. Reservoir, tank and valve values copied from other defaults are
        /// not written, since LoadSettings derives them again.
        /// </summary>
        public void SaveSettings(string fileName, bool saveOptions)
        {
            int i;
            IniFile iniFile = new IniFile(fileName);

            iniFile.WriteSetting("Labels", "Increment", IDincrement.ToString());

            for (i = 0; i < ModelConstants.NodeTypeNames.Length; i++)
                iniFile.WriteSetting("Labels", ModelConstants.NodeTypeNames[i], IDPrefix[i].Prefix);

            iniFile.WriteSetting(TProject2.Sec_Props, "Elevation", DefProp[0].Data[5]);
            iniFile.WriteSetting(TProject2.Sec_Props, "TankDiam", DefProp[2].Data[9]);
            iniFile.WriteSetting(TProject2.Sec_Props, "TankHeight", DefProp[2].Data[8]);
            iniFile.WriteSetting(TProject2.Sec_Props, "Length", DefProp[3].Data[5]);
            iniFile.WriteSetting(TProject2.Sec_Props, "PipeDiam", DefProp[3].Data[6]);
            iniFile.WriteSetting(TProject2.Sec_Props, "Roughness", DefProp[3].Data[7]);

            if (saveOptions)
            {
                //Save the current simulation options.
                for (i = 0; i <= 10; i++)
                {
                    // Options 0–10 are copied into DefProp[8] before writing, so the in-memory
                    // defaults match the saved file.
                    DefProp[8].Data[i] = Options.Data[i];
                    iniFile.WriteSetting(TProject2.Sec_Hydraulics, ModelConstants.OptionLabels[i], DefProp[8].Data[i]);
                }
            }
        }

        /// <summary>
        /// Lists 6 and 7 get localized names; other indices read InletLabelList when in range, and
        /// anything else gives null.
        /// </summary>
        internal override string GetCategoryName(int objectType)
        {
            string sCat_ = null;
            int iType_;

            if (objectType == 6)
                sCat_ = Localizer2.GetLocalizedString("2652");
            else if (objectType == 7)
                sCat_ = Localizer2.GetLocalizedString("2655");
            else if (IsValidCategory(objectType, out iType_))
                sCat_ = ModelConstants.InletLabelList()[iType_];

            return sCat_;
        }

        /// <summary>
        /// The category is the object type itself, valid from 0 up to one less than the length of
        /// InletLabelList.
        /// </summary>
        internal override bool IsValidCategory(int objectType, out int category)
        {
            category = objectType;
            if (category >= 0 && category < ModelConstants.InletLabelList().Length)
                return true;

            return false;
        }

        /// <summary>
        /// Returns null when no pattern has this ID.
        /// </summary>
        public override TPattern GetPattern(string id)
        {
            TPattern ptn_ = null;

            //Check if the pattern exists.
            Lists[6].TryGetValue(id, out TObject bin_);
            if (bin_ != null) ptn_ = (TPattern)bin_;
            return ptn_;
        }

        /// <summary>
        /// Appends 1, 2, … until the name is unused: with "P" and "P1" taken, "P2" is returned; an
        /// unused base name comes back unchanged.
        /// </summary>
        internal string GetUniquePatternId(string baseName)
        {
            //Test if the specified name is being used.
            string sName_ = baseName;

            var i = 1;
            while (Lists[6].ContainsKey(sName_))
            {
                sName_ = baseName + i.ToString();
                i++;
            }

            return sName_;
        }

        /// <summary>
        /// Looks only in the curve list (7) by ID and returns null when none matches.
        /// </summary>
        public override TCurve GetCurve(int iType_, string id)
        {
            TCurve crv_ = null;

            //Check if the curve exists.
            Lists[7].TryGetValue(id, out TObject bin_);

            if (bin_ != null) crv_ = (TCurve)bin_;
            return crv_;
        }

        public override bool IsNodeList(int objectType)
        {
            return (objectType >= 0 && objectType <= 2);
        }

        public override bool IsReservedList(int objectType)
        {
            // Delegates to ModelConstants.IsNodeGroupIndex rather than the 0–2 range used by
            // IsNodeList.
            return ModelConstants.IsNodeGroupIndex(objectType);
        }

        internal override bool IsLinkLayerName(string groupName)
        {
            // Maps the group name to its list index, then tests that index for the link range 3–5.
            int iType_ = ModelConstants.GetObjectGroupIndex(groupName);
            return IsLinkList(iType_);
        }

        public override bool IsLinkList(int objectType)
        {
            return (objectType >= 3 && objectType <= 5);
        }

        #endregion

        #region Counts

        /// <summary>
        /// Sums node lists 0–2; patterns and curves are not counted.
        /// </summary>
        public override int CountAllNodes()
        {
            int i;
            int iCount = 0;

            for (i = 0; i <= 2; i++)
                iCount += Lists[i].Count;

            return iCount;
        }

        /// <summary>
        /// Sums link lists 3–5.
        /// </summary>
        public override int CountAllLinks()
        {
            int i;
            int iCount = 0;

            for (i = 3; i <= 5; i++)
                iCount += Lists[i].Count;

            return iCount;
        }

        #endregion

        #region Node methods

        /// <summary>
        /// Null, empty and "*" give null. Lists 0, 1 and 2 are searched in that order, and the
        /// first match wins.
        /// </summary>
        public override TBaseNode FindNodeInAnyList(string id)
        {
            TBaseNode nd_ = null;
            if (!string.IsNullOrEmpty(id) && id != "*")
            {
                int i;
                for (i = 0; i <= 2; i++)
                {
                    object bin_ = LookupObject(i, id);
                    if (bin_ != null)
                    {
                        nd_ = (TBaseNode) bin_;
                        break;
                    }
                }

                return nd_;
            }

            return null;
        }

        /// <summary>
        /// Returns null for an empty ID, an absent ID, or an object that is not a TBaseNode.
        /// </summary>
        public override TBaseNode LookupNode(int objectType, string id)
        {
            TBaseNode nd_ = null;

            if (string.IsNullOrEmpty(id))
                return null;

            Lists[objectType].TryGetValue(id, out TObject bin_);
            if (bin_ != null)
            {
                if (bin_ is TBaseNode node)
                    nd_ = node;
            }

            return nd_;
        }

        /// <summary>
        /// Returns null for an empty or absent ID; a found object is cast to TLink.
        /// </summary>
        public override TLink FindLinkInList(int objectType, string id)
        {
            TLink ln_ = null;
            if (string.IsNullOrEmpty(id))
                return null;

            Lists[objectType].TryGetValue(id, out TObject bin_);
            if (bin_ != null)
                ln_ = (TLink)bin_;

            return ln_;
        }

        /// <summary>
        /// List 3 is searched alone, the first of the link lists.
        /// </summary>
        internal override TLink FindConduitLink(string id)
        {
            return FindLinkInList(3, id);
        }

        /// <summary>
        /// Searches lists 3, 4 and 5 in order and returns the first match.
        /// </summary>
        public override TLink FindLinkInAnyList(string id)
        {
            TLink ln_;

            for (int i = 3; i <= 5; i++)
            {
                ln_ = FindLinkInList(i, id);
                if (ln_ != null)
                    return ln_;
            }

            return null;
        }

        /// <summary>
        /// Keys ignore case, and when an ID appears in more than one link list the lower list index
        /// is kept; "X1" in both lists 3 and 4 maps to 3.
        /// </summary>
        internal override Dictionary<string, int> GetLinkIndexMap(bool includeAll = false)
        {
            var ds_ = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i_ = 3; i_ <= 5; i_++)
            {
                foreach (string s_ in Lists[i_].Keys)
                {
                    if (!ds_.ContainsKey(s_))
                        ds_.Add(s_, i_);
                }
            }

            return ds_;
        }

        /// <summary>
        /// Same rules as GetLinkIndexMap over node lists 0–2.
        /// </summary>
        internal override Dictionary<string, int> GetNodeIndexMap(bool includeAll = false)
        {
            var ds_ = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i_ = 0; i_ <= 2; i_++)
            {
                foreach (string s_ in Lists[i_].Keys)
                {
                    if (!ds_.ContainsKey(s_))
                        ds_.Add(s_, i_);
                }
            }

            return ds_;
        }
        /// <summary>
        /// A new array is returned on each call, so callers may change it freely.
        /// </summary>
        internal override int[] GetNodeLists()
        {
            var values_ = new[] {0, 1, 2};
            return values_;
        }

        internal override int[] GetLinkLists()
        {
            var values_ = new[] {3, 4, 5};
            return values_;
        }

        public override bool IsPumpList(int objectType)
        {
            return (objectType == 4);
        }

        #endregion

        /// <summary>
        /// Only one controls window is open at a time: an open one is activated and nothing else
        /// happens. The window is modeless, and on closing with OK and changed text the controls
        /// are replaced and onChanged gets the control counts before opening and after applying.
        /// </summary>
        internal void ShowSimpleControlsDialog(Action<int, int> onChanged)
        {
            //Check if a simple control dialog is open.
            FormSimpleControl frmControl_;
            try
            {
                var frm = AppContext.MainForm;
                frmControl_ = frm.FindOpenForm<FormSimpleControl>() as FormSimpleControl;
                if (frmControl_ != null)
                {
                    //Set the focus.
                    frmControl_.Activate();
                    return;
                }

                //Keep track of how many simple controls exist currently.
                int controlsCountBefore = frm.GetEpanetProject().SimpleControls.Count;


                frmControl_ = CreateSimpleControlsForm();
                frmControl_.FormClosed += (sender, e) =>
                {
                    if (frmControl_.DialogResult == DialogResult.OK && frmControl_.textChanged)
                    {
                        SetSimpleControlsText(frmControl_.GetControlsText());
                        int controlsCountAfter = frm.GetEpanetProject().SimpleControls.Count;
                        //Let the caller know how many changes have been made to the simple controls.
                        onChanged(controlsCountBefore, controlsCountAfter);
                        frm.Activate();
                    }
                };
                frmControl_.Show();

            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Modal variant: shows the caller's form, applies text only on OK with changes, and
        /// disposes the form whatever the result.
        /// </summary>
        internal void EditSimpleControls(FormSimpleControl controlsForm, out bool changed)
        {
            changed = false;
            if (controlsForm.ShowDialog() == DialogResult.OK)
            {
                if (controlsForm.textChanged)
                {
                    SetSimpleControlsText(controlsForm.GetControlsText());
                    changed = true;
                }
            }
            controlsForm.Dispose();
        }

        /// <summary>
        /// The form starts from the current control lines joined by GetSimpleControlsText.
        /// </summary>
        internal FormSimpleControl CreateSimpleControlsForm()
        {
            var formSimpleControl = new FormSimpleControl();
            formSimpleControl.LoadControlsText(GetSimpleControlsText());
            return formSimpleControl;
        }

        /// <summary>
        /// Modal; the editor is disposed after closing, and errors go to an error dialog.
        /// </summary>
        internal void ShowDefaultsDialog()
        {
            try
            {
                var defaultsEditor = new FormENDefaults();
                defaultsEditor.ShowDialog();
                defaultsEditor.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }

        /// <summary>
        /// Each control is followed by a line break, so SetSimpleControlsText trims the last one on
        /// the way back.
        /// </summary>
        internal string GetSimpleControlsText()
        {
            var sb_ = new StringBuilder();
            for (int i = 0; i < SimpleControls.Count; i++)
                sb_.AppendLine(SimpleControls[i]);

            return sb_.ToString();
        }

        /// <summary>
        /// Replaces every control with the given text split on CRLF or LF (Mono's text box and
        /// AppendLine give LF); blank or whitespace-only text leaves the list empty.
        /// </summary>
        internal void SetSimpleControlsText(string text)
        {
            SimpleControls.Clear();
            text = text?.Trim();

            if (!string.IsNullOrEmpty(text))
            {
                var sep = new[] { "\r\n", "\n" };
                var controls = text.Split(sep, StringSplitOptions.None);
                SimpleControls.AddRange(controls);
            }

            //Do a quick syntax check on the simple controls.
            var eh = new ListingWriter(this);
            eh.WriteAll(SimpleControls, out string error_);
            if (!string.IsNullOrEmpty(error_))
            {
                AppContext.MainForm.WriteLogMessage(error_, ProjectControl.KeySimpleControls + " - " + AppConstants.ApplicationTitle);
            }

            // Status refresh and the rule update run after the list has been replaced, so both see
            // the new controls.
            SetHasChanged(false);
            AppContext.MainForm.RefreshStatusSafe(true);
            SimpleRuleManager.ApplyRule();
        }

        /// <summary>
        /// Returns null when the ID is absent or its object is not a TJunc.
        /// </summary>
        internal TJunc FindJunction(string id)
        {
            TJunc jct_ = null;
            if (Lists[0].ContainsKey(id))
            {
                Lists[0].TryGetValue(id, out TObject obj_);
                if (obj_ is TJunc junc_)
                    jct_ = junc_;
            }

            return jct_;
        }

        /// <summary>
        /// Keys ignore case and include only patterns with a negative multiplier, each mapped to 8.
        /// </summary>
        internal Dictionary<string, int> GetPatternIndex()
        {
            var mapPatterns_ = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var obj_ in Lists[6].Values)
            {
                TPattern ptn_ = (TPattern)obj_;
                if (ptn_.HasNegativeMultiplier())
                    mapPatterns_.Add(ptn_.ID, 8);
            }
            return mapPatterns_;
        }

        /// <summary>
        /// Collects nodes from lists 0–2 for which HasNoOpenLinks(true) holds.
        /// </summary>
        internal List<TBaseNode> GetFlaggedNodes()
        {
            var nodes_ = new List<TBaseNode>();
            for (int i = 0; i <= 2; i++)
            {
                foreach (var obj_ in Lists[i].Values)
                {
                    TBaseNode node_ = (TBaseNode) obj_;
                    if (node_.HasNoOpenLinks(true))
                        nodes_.Add(node_);
                }
            }

            return nodes_;
        }

        /// <summary>
        /// Writes the network to a temporary input file and reads it back, as the stormwater project
        /// does, and each reloaded object takes state from this project's object with the same ID.
        /// </summary>
        protected override bool TryLoadFromTempFile(out TBaseProject loadedProject)
        {
            string tempPath = Path.GetTempFileName();
            loadedProject = null;
            try
            {
                // The network goes to a temporary file through InpFileWriter, a new loader reads
                // it, and the loaded project then takes states from this project. Any exception
                // gives false.
                new InpFileWriter(this).ShouldSkipLine(tempPath);
                InpFileLoader loader = new InpFileLoader(AppContext.MainForm);
                loader.Load(tempPath, null);
                loadedProject = loader.Project();
                loadedProject.TakeStatesFrom(this);
                File.Delete(tempPath);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Nodes are reset before links are relinked, so each link attaches to nodes whose state
        /// was just cleared.
        /// </summary>
        internal override void ResetAll()
        {
            ResetNodes();
            RelinkLinks();
        }

        private void ResetNodes()
        {
            for (int i = 0; i <= 2; i++)
            {
                foreach (var obj_ in Lists[i])
                {
                    TBaseNode ln_ = (TBaseNode) obj_.Value;
                    ln_.ResetState();
                }
            }
        }

        private void RelinkLinks()
        {
            for (int i = 3; i <= 5; i++)
            {
                foreach (var obj_ in Lists[i])
                {
                    TLink ln_ = (TLink) obj_.Value;
                    ln_.LinkNodes(this);
                }
            }
        }
        /// <summary>
        /// Two full passes over lists 0–5: every object's walk state is reset before any object
        /// connects downstream, so no connection is made against an object not yet reset.
        /// </summary>
        internal override void UpdateAll()
        {
            for (int i = 0; i <= 5; i++)
            {
                foreach (var obj_ in Lists[i].Values)
                {
                    obj_.ResetWalkState();
                }
            }

            for (int i = 0; i <= 5; i++)
            {
                foreach (var obj_ in Lists[i].Values)
                {
                    obj_.ConnectDownstream();
                }
            }
        }

        /// <summary>
        /// Add or update the patterns.
        /// </summary>
        /// <param name="patterns">List of patterns to add or update.</param>
        /// <param name="replaceAll">True to replace existing patterns without asking.</param>
        /// <param name="caption">Caption of the replace prompt.</param>
        /// <param name="lastId">ID of the last pattern processed.</param>
        /// <param name="report">Summary of the updated and added patterns.</param>
        /// <returns>Count of total patterns added or updated.</returns>
        internal int UpdatePatterns(List<TPattern> patterns, bool replaceAll, string caption, out string lastId, out string report)
        {
            TPattern ptn_;
            DlgResult result;
            int iupd_ = 0;
            StringBuilder sbUpd_ = new StringBuilder();
            int iUpdCnt_ = 0;
            StringBuilder sbAdd_ = new StringBuilder();
            int iAddCnt_ = 0;

            lastId = report = null;

            for (int i = 0; i < patterns.Count; i++)
            {
                ptn_ = patterns[i];
                lastId = ptn_.ID;
                if (Lists[6].ContainsKey(lastId))
                {
                    //Pattern was found - replace it.
                    if (!replaceAll)
                    {
                        result = FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5217"), lastId), caption, MessageButtons.const_6, MessageBoxIcon.Question);

                        if (result == DlgResult.Yes2All)
                            replaceAll = true;
                        else if (result == DlgResult.No)
                            continue;
                        else if (result == DlgResult.Cancel)
                            return iupd_;

                        // Removal then re-adding below swaps in the new pattern object under the
                        // same ID.
                        Lists[6].Remove(lastId);
                    }
                    else
                        Lists[6].Remove(lastId);

                    iUpdCnt_++;
                    AppendReportId(sbUpd_, lastId, iUpdCnt_);
                }
                else
                {
                    //Pattern wasn't found - add it.
                    iAddCnt_++;
                    AppendReportId(sbAdd_, lastId, iAddCnt_);
                }

                //Add the pattern.
                Lists[6].Add(ptn_.ID, ptn_);

                iupd_++;
            }

            if (replaceAll)
            {
                //Build the report.
                if (iUpdCnt_ > 0 || iAddCnt_ > 0)
                {
                    report = "Pattern update report" + AppConstants.ColonSeparator() + "\r\n\r\n";
                    if (iUpdCnt_ > 0)
                    {
                        report += string.Format("{0} patterns were updated:", iUpdCnt_) + "\r\n" + sbUpd_.ToString();
                    }

                    if (iAddCnt_ > 0)
                    {
                        report += "\r\n" + string.Format("{0} patterns were added", iAddCnt_) + "\r\n" + sbAdd_.ToString();
                    }
                }
            }

            return iupd_;
        }

        /// <summary>
        /// IDs are tab separated with a line break after every eighth, e.g. after the 8th and 16th
        /// IDs.
        /// </summary>
        private void AppendReportId(StringBuilder builder, string id, int count)
        {
            builder.Append("\t" + id);
            if (count % 8 == 0) builder.AppendLine();
        }

        internal bool HasZeroDuration()
        {
            // Exact comparison, so only a duration that parses to zero hours counts.
            return this.GetDurationHours() == 0;
        }

        /// <summary>
        /// Blank lines and lines starting with ";" are skipped. Other lines are split on spaces and
        /// tabs, and the second word maps to the line's index when there are at least three words.
        /// "LINK P7 CLOSED AT TIME 6" at index 3 gives "P7" to 3; keys ignore case and the first
        /// occurrence wins.
        /// </summary>
        internal Dictionary<string, int> MapNodeIds()
        {
            var dNames_ = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var delimiters_ = new[] { ' ', '\t' };
            string[] sParts_;
            string s_;

            for (int i_ = 0; i_ < SimpleControls.Count; i_++)
            {
                s_ = SimpleControls[i_];
                if (!string.IsNullOrEmpty(s_) && !s_.StartsWith(";"))
                {
                    sParts_ = s_.Split(delimiters_, StringSplitOptions.RemoveEmptyEntries);
                    if (sParts_ != null && sParts_.Length > 2)
                    {
                        if (!dNames_.ContainsKey(sParts_[1]))
                            dNames_.Add(sParts_[1], i_);
                    }
                }
            }

            return dNames_;
        }
    }
}
