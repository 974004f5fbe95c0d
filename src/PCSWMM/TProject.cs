/*
 * Keeps a SWMM project's 37 object lists and the references between their objects consistent when
 * one object is renamed or deleted. ApplyEditAction routes a single edit by list index to a rename
 * method. ApplyRenames carries tables of subcatchment, node and link renames into every field that
 * names them. In the current project most updates go to map shape fields; otherwise they go to
 * data tables through ReplaceDataValue. PrepareForRun and InitializeObjects connect objects before
 * RunParallelUpdate walks downstream from each conduit in parallel, and FinishItems then releases
 * the walk marks. The rest covers id lookups and generation, unit and date options, imports with
 * overwrite prompts, and listing and relocating data files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSWMM.Utility;

namespace PCSWMM
{
    /// <summary>
    /// Marked Serializable, so its fields are included when a serializer that honours this
    /// attribute saves the project.
    /// </summary>
    [Serializable()]
    public class TProject : TBaseProject
    {
        /// <summary>
        /// Interface-file lines. TryGetIfaceFilePath splits each into three quoted fields, where
        /// the first is a usage word and the third a file path, and RelocateDataFiles rewrites that
        /// path in place.
        /// </summary>
        public List<string> IfaceFiles;

        /// <summary>
        /// Holds the temperature and evaporation timeseries names and the temperature file.
        /// Renames, reference scans, file listing and relocation all read or write it.
        /// </summary>
        public TClimatology Climatology;

        /// <summary>
        /// Default infiltration values. ApplyInfiltrationDefaults refills it from the SI or US
        /// list, ApplyDefaultsToSubcatch copies it into subcatchments, and BuildDefInfilString
        /// formats it.
        /// </summary>
        public TDefProp DefInfil;

        public bool ConfirmDelete;

        /// <summary>
        /// When a flag is true, every object of that kind is reported and RenameReportNames leaves
        /// the matching name list alone. The constructor and SetDefaultOptions set all three to
        /// true.
        /// </summary>
        public bool ReportAllSub, ReportAllNodes, ReportAllLinks;

        /// <summary>
        /// Report selections by name. The Merge methods drop names of removed objects, and
        /// RenameReportNames follows renames. ResidenceTimeNodes is renamed and pruned even when
        /// ReportAllNodes is true.
        /// </summary>
        public List<string> SubNames, NodeNames, LinkNames, ResidenceTimeNodes;

        public List<string> Events;

        /// <summary>
        /// Numeric form of SWMM5Version taken from SwmmVersions.GetNumber. SetSWMMVersion keeps the
        /// two in step, and IsSWMM52OrLater compares this number against 52002.
        /// </summary>
        private double SWMM5VersionNum;
        /// <summary>
        /// True when option field 27 equals the first FieldCatalog.LinkOffsetKeywords entry,
        /// ignoring case and surrounding spaces.
        /// </summary>
        internal bool IsSpecialOptionSet()
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(Options.Data[27], FieldCatalog.LinkOffsetKeywords[0]);
        }
        /// <summary>
        /// Written only through SetSWMMVersion, which also updates SWMM5VersionNum.
        /// </summary>
        public SwmmVersions.SwmmVersion SWMM5Version { get; private set; }
        internal override bool IsSWMM52OrLater()
        {
            return SWMM5VersionNum >= 52002d;
        }
        /// <summary>
        /// Sets both values together; setting SWMM5Version alone would leave IsSWMM52OrLater
        /// answering for the previous version.
        /// </summary>
        internal void SetSWMMVersion(SwmmVersions.SwmmVersion version)
        {
            SWMM5Version = version;
            SWMM5VersionNum = SwmmVersions.GetNumber(SWMM5Version);
        }
        /// <summary>
        /// Creates 37 lists, which is why the loops in this class walk indexes 0 to 36. It then
        /// fills report flags, empty name lists, defaults and the per-list state. Any exception is
        /// shown in a dialog rather than thrown, so the caller still gets an object whose later
        /// steps may not have run.
        /// </summary>
        public TProject()
        {
            try
            {
                CreateLists(37);
                ReportAllSub = true;
                ReportAllNodes = true;
                ReportAllLinks = true;
                SubNames = new System.Collections.Generic.List<string>();
                NodeNames = new System.Collections.Generic.List<string>();
                LinkNames = new System.Collections.Generic.List<string>();
                ResidenceTimeNodes = new List<string>();
                ConfirmDelete = true;
                DefInfil = new TDefProp();
                IfaceFiles = new List<string>();
                Climatology = new TClimatology();
                Events = new List<string>();
                // Starts at SWMM5_2_4 until a caller chooses another version through
                // SetSWMMVersion.
                SetSWMMVersion(SwmmVersions.SwmmVersion.SWMM5_2_4);
                // Built-in defaults and any INI overrides are loaded first; InitializeCurrentItems
                // then resets climatology and the per-list current item and id counters.
                LoadDefaultProperties();
                InitializeCurrentItems();
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Applies one edit in list listIndex to the objects that refer to the edited item; an
        /// empty or null newName means the item was deleted. The base class handles its share
        /// first, then the switch picks the update for that list. Lists without a case get only the
        /// base handling.
        /// </summary>
        internal override void ApplyEditAction(int listIndex, string oldName, string newName)
        {
            base.ApplyEditAction(listIndex, oldName, newName);
            // Read once, so every handler in the switch sees the same current-project state.
            bool isCurrent = IsCurrentProject;
            switch (listIndex)
            {
                case 2: RenameRaingage(oldName, newName); break;
                // Subcatchments (captions) and nodes (translations) are renamed where other
                // objects name them, as many renames at once are.
                case 3: ApplyRenames(SingleRename(oldName, newName, false)); break;
                // Lists 4 to 7 hold the node kinds, so all four share the translation path.
                case 4:
                case 5:
                case 6:
                case 7: ApplyRenames(SingleRename(oldName, newName, true)); break;
                // Lists 15 to 21 are curve lists; RenameLayerItem maps each to the one layer field
                // that stores that curve's name.
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21: RenameLayerItem(listIndex, oldName, newName); break;
                // List 22 holds timeseries, whose names are stored on raingages, climatology,
                // outfalls and direct inflows.
                case 22: RenameRaingageAndClimate(oldName, newName, isCurrent); break;
                case 23: ReplaceValueInInflowsAndPatterns(oldName, newName); break;
                case 24: RenameGageLayerIdField(oldName, newName); break;
                case 25: RenameIIGroup(oldName, newName); break;
                // The pollutant list is passed in so that pollutants naming the changed one are
                // updated as well.
                case 26: RenamePollutant(oldName, newName, isCurrent, true, Lists[26]); break;
                case 27: RenameLanduse(oldName, newName, isCurrent, true); break;
                case 28: RenameGroundwaterData(oldName, newName); break;
                case 31: RenameTimeseries(oldName, newName); break;
                case 32: RenameLidControl(oldName, newName, isCurrent); break;
                case 35: RenameGageLayerOtherField(oldName, newName); break;
                case 36: RenameInletIds(oldName, newName); break;
            }
        }
        /// <summary>One rename as a table of many; a deleted object (no new name) gives an empty table.</summary>
        private static TranslationTables SingleRename(string oldName, string newName, bool isNode)
        {
            TranslationTables renames = new TranslationTables();
            if (string.IsNullOrEmpty(newName)) return renames;
            if (isNode) renames.AddTranslation(oldName, newName);
            else renames.AddCaption(oldName, newName);
            return renames;
        }
        /// <summary>
        /// Renames the raingage where subcatchments and hydrographs use it; a deleted gage leaves
        /// "*" in those places. In the current project the subcatchment layer's RainGage field is
        /// rewritten; otherwise table 3 field 5 is. Hydrographs in list 25 are updated in both
        /// cases, compared ignoring case and spaces.
        /// </summary>
        internal void RenameRaingage(string oldName, string newName)
        {
            try
            {
                if (string.IsNullOrEmpty(newName)) newName = "*";
                TatukGIS.NDK.TGIS_LayerVector layer;
                if (IsCurrentProject)
                {
                    layer = (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
                    ReplaceShapeFieldValue(layer, "RainGage", oldName, newName);
                }
                else ReplaceDataValue(3, 5, oldName, newName);

                THydrograph hydrograph;
                foreach (KeyValuePair<string, TObject> entry in Lists[25])
                {
                    hydrograph = (THydrograph)entry.Value;
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(hydrograph.Raingage, oldName)) hydrograph.Raingage = newName;
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Renames or clears the aquifer named in each subcatchment's GWData[0]. Clearing also sets
        /// HasGroundWater to false and leaves the field empty.
        /// </summary>
        internal void RenameGroundwaterData(string oldName, string newName)
        {
            TSubcatch subcatch;
            TatukGIS.NDK.TGIS_Shape shape;
            string fieldName;
            List<PCSWMM.LyrProp.TField> fields = null;

            FormMain mainForm = AppContext.MainForm;
            bool isCurrent = IsCurrentProject;
            bool isCleared = newName == "";
            try
            {
                // Shape field that holds the aquifer name: subcatchment field 35.
                fieldName = FieldCatalog.GetSubcatchmentFields()[35].ShortName;
                foreach (KeyValuePair<string, TObject> entry in Lists[3])
                {
                    subcatch = (TSubcatch)entry.Value;
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(subcatch.GWData[0], oldName))
                    {
                        if (isCleared) subcatch.HasGroundWater = false;
                        subcatch.GWData[0] = newName;
                        if (isCurrent)
                        {
                            // gclass27_0.method_55 is given the subcatchment ID and its result is
                            // used as the shape. The field list is fetched once, from the first
                            // shape found, and reused for every later shape.
                            shape = mainForm.gclass27_0.method_55(subcatch.ID);
                            if (fields == null && shape != null) fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
                            mainForm.SetShapeAttribute(shape, fieldName, newName, false, fields, false);
                        }
                    }
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Replaces oldName with newName in subcatchment field 22. This happens on the layer for
        /// the current project, or in table 3 otherwise. Returns the count those helpers return, or
        /// 0 after an error.
        /// </summary>
        internal int RenameTimeseries(string oldName, string newName)
        {
            TatukGIS.NDK.TGIS_LayerVector layer;
            string fieldName;
            FormMain mainForm = AppContext.MainForm;
            try
            {
                if (IsCurrentProject)
                {
                    layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
                    fieldName = FieldCatalog.GetSubcatchmentFields()[22].ShortName;
                    return ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                }
                else return ReplaceDataValue(3, 22, oldName, newName);
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
            return 0;
        }
        /// <summary>
        /// Renames or clears the I/I group on nodes in lists 4 to 7. Clearing sets IIGroup to null
        /// in the object but writes the empty string to the shape. In the current project node
        /// inflow field 9 is rewritten, with a field list fetched for each shape, and
        /// WriteInflowsFlag is then called on that same shape.
        /// </summary>
        internal void RenameIIGroup(string oldName, string newName)
        {
            int listIndex;
            TNode node;
            bool isCleared;
            TatukGIS.NDK.TGIS_Shape shape;
            string fieldName;

            FormMain mainForm = AppContext.MainForm;
            bool isCurrent = IsCurrentProject;
            isCleared = newName == "";
            try
            {
                fieldName = FieldCatalog.GetNodeInflowFields()[9].ShortName;
                _ = FieldCatalog.GetJunctionFields()[5].ShortName;
                for (listIndex = 4; listIndex <= 7; listIndex++)
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                    {
                        node = (TNode)entry.Value;
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(node.IIGroup, oldName))
                        {
                            if (isCleared) node.IIGroup = null;
                            else node.IIGroup = newName;

                            if (isCurrent)
                            {
                                shape = node.GetShape();
                                mainForm.SetShapeAttribute(shape, fieldName, newName, false, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName), false);
                                node.WriteInflowsFlag(shape);
                            }
                        }

                    }
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Renames or removes every LID unit with a matching ID in every subcatchment. When
        /// updateShapes is true, UpdateLidFields runs once per changed subcatchment, not once per
        /// unit.
        /// </summary>
        internal void RenameLidControl(string oldName, string newName, bool updateShapes)
        {
            int index;
            TSubcatch subcatch;

            bool isCleared = String.IsNullOrEmpty(newName);
            try
            {
                bool changed;
                foreach (KeyValuePair<string, TObject> entry in Lists[3])
                {
                    subcatch = (TSubcatch)entry.Value;
                    if (subcatch.LIDs == null || subcatch.LIDs.Count == 0) continue;
                    changed = false;
                    // Walks backwards so that RemoveAt never shifts an element still to be
                    // checked; a forward walk would skip the unit that follows each removal.
                    for (index = subcatch.LIDs.Count - 1; index >= 0; index--)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(subcatch.LIDs[index].ID, oldName))
                        {
                            if (isCleared)
                            {
                                subcatch.LIDs.RemoveAt(index);
                                changed = true;
                            }
                            else
                            {
                                subcatch.LIDs[index].ID = newName;
                                changed = true;
                            }
                        }
                    }

                    if (changed && updateShapes) subcatch.UpdateLidFields();
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Renames or deletes pollutant oldName everywhere it is referenced: the "IB_" field
        /// definitions, other pollutants, land-use nonpoint sources, node treatments and inflows,
        /// and subcatchment loadings. An empty newName means deletion. Layer work runs only when
        /// updateShapes is true. An exception stops the remaining steps and is shown in a dialog.
        /// </summary>
        internal void RenamePollutant(string oldName, string newName, bool updateShapes, bool refreshFields, Dictionary<string, TObject> pollutants)
        {
            int sourceIndex;
            TPollutant pollutant;
            TLanduse landuse;

            FormMain mainForm = AppContext.MainForm;
            bool isCleared = string.IsNullOrEmpty(newName);
            try
            {
                // On deletion, the pollutant's "IB_" field, its erosion-label scenario and its
                // mesh-builder fields are removed; on rename, the same three are renamed instead.
                if (updateShapes)
                {
                    if (isCleared)
                    {
                        mainForm.gclass27_0.method_0("IB_", oldName);
                        mainForm.GetErosionLabels().RemoveScenario(oldName);
                        mainForm.GetMeshBuilder().ClearPollutantFields(oldName);
                    }
                    else
                    {
                        mainForm.gclass27_0.UpdateFieldDefinition("IB_", oldName, newName);
                        mainForm.GetErosionLabels().RenameScenario(oldName, newName);
                        mainForm.GetMeshBuilder().ApplyLabelSettings(oldName, newName);
                    }

                    // refreshFields set to false skips RebuildFieldDefinitions after the field
                    // change.
                    if (refreshFields) mainForm.gclass27_0.RebuildFieldDefinitions();
                }

                foreach (KeyValuePair<string, TObject> entry in pollutants)
                {
                    pollutant = (TPollutant)entry.Value;
                    // A pollutant's Data[9] can name another pollutant. It takes newName, and when
                    // that pollutant is deleted, Data[10] is also set to "0".
                    if (pollutant != null && AppHelpers.EqualsIgnoreCaseTrimmed(pollutant.Data[9], oldName))
                    {
                        pollutant.Data[9] = newName;
                        if (isCleared) pollutant.Data[10] = "0";
                    }
                }

                foreach (KeyValuePair<string, TObject> entry in Lists[27])
                {
                    landuse = (TLanduse)entry.Value;
                    if (landuse != null && landuse.NonpointSources != null)
                    {
                        // Only the first matching nonpoint source in each land use is renamed or
                        // removed; the search breaks on the first hit.
                        sourceIndex = -1;
                        for (int index = 0; index < landuse.NonpointSources.Count; index++)
                        {
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(landuse.NonpointSources[index].ID, oldName))
                            {
                                sourceIndex = index;
                                break;
                            }
                        }

                        if (sourceIndex < 0) continue;

                        if (isCleared) landuse.NonpointSources.RemoveAt(sourceIndex);
                        else landuse.NonpointSources[sourceIndex].ID = newName;
                    }
                }

                // These run after the land-use step and use the same updateShapes flag.
                RenamePollutantInNodes(oldName, newName, updateShapes);
                RenamePollutantInLoadings(oldName, newName, updateShapes);
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Treatment, DXInflow and DWInflow on each node are keyed by pollutant name. A rename
        /// reads the value, removes the old key and adds the value back under newName; a deletion
        /// only removes the key. Shape fields are rewritten once per node that changed, and only
        /// when updateShapes is true.
        /// </summary>
        private void RenamePollutantInNodes(string oldName, string newName, bool updateShapes)
        {
            bool changed;
            TNode node;
            string treatment = "";
            TInflow inflow;

            bool isCleared = string.IsNullOrEmpty(newName);

            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                {
                    node = (TNode)entry.Value;
                    changed = false;
                    if (node.Treatment.ContainsKey(oldName))
                    {
                        if (isCleared) node.Treatment.Remove(oldName);
                        else
                        {
                            node.Treatment.TryGetValue(oldName, out treatment);
                            node.Treatment.Remove(oldName);
                            node.Treatment.Add(newName, treatment);
                        }

                        changed = true;
                    }

                    if (node.DXInflow.ContainsKey(oldName))
                    {
                        if (isCleared) node.DXInflow.Remove(oldName);
                        else
                        {
                            node.DXInflow.TryGetValue(oldName, out inflow);
                            node.DXInflow.Remove(oldName);
                            node.DXInflow.Add(newName, inflow);
                        }

                        changed = true;
                    }

                    if (node.DWInflow.ContainsKey(oldName))
                    {
                        if (isCleared) node.DWInflow.Remove(oldName);
                        else
                        {
                            node.DWInflow.TryGetValue(oldName, out inflow);
                            node.DWInflow.Remove(oldName);
                            node.DWInflow.Add(newName, inflow);
                        }

                        changed = true;
                    }

                    if (changed && updateShapes) node.WriteShapeFields(node.GetShape(), null);
                }
            }
        }
        /// <summary>
        /// Renames or removes the first loading in each subcatchment that names the pollutant. The
        /// cached field list of the first layer is read once, before the loop. On rename with
        /// updateShapes, method_57 returns the field definition for newName. When it returns one,
        /// the loading is written to the subcatchment's shape and expression fields are applied;
        /// when it returns null, the shape is left unchanged.
        /// </summary>
        private void RenamePollutantInLoadings(string oldName, string newName, bool updateShapes)
        {
            FieldCatalog.FieldDefinition field;
            TatukGIS.NDK.TGIS_Shape shape;
            TSubcatch subcatch;

            FormMain mainForm = AppContext.MainForm;
            List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetCachedFields(mainForm.GetFirstLayer());
            bool isCleared = string.IsNullOrEmpty(newName);

            foreach (KeyValuePair<string, TObject> entry in Lists[3])
            {
                subcatch = (TSubcatch)entry.Value;
                int loadingIndex = -1;
                for (int index = 0; index < subcatch.Loadings.Count; index++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(oldName, subcatch.Loadings[index].PollutName))
                    {
                        loadingIndex = index;
                        break;
                    }
                }

                if (loadingIndex < 0) continue;

                if (isCleared) subcatch.Loadings.RemoveAt(loadingIndex);
                else
                {
                    subcatch.Loadings[loadingIndex].PollutName = newName;
                    if (updateShapes)
                    {
                        field = mainForm.gclass27_0.method_57(newName);
                        if (field != null)
                        {
                            shape = mainForm.gclass27_0.method_55(subcatch.ID);
                            subcatch.Loadings[loadingIndex].ApplyWith(shape, field);
                            ShapeExtensions.ApplyExpressionFields(shape, fields);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Follows RenamePollutant for land uses. Field definitions with prefix "LU_" are removed
        /// or renamed first. Then the first matching land use in each subcatchment is removed or
        /// renamed. On rename with updateShapes, its shape fields are written through the
        /// definition method_58 returns for newName.
        /// </summary>
        internal void RenameLanduse(string oldName, string newName, bool updateShapes, bool refreshFields)
        {
            TSubcatch subcatch;
            bool isCleared;
            FormMain mainForm = AppContext.MainForm;
            isCleared = string.IsNullOrEmpty(newName);
            List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetCachedFields(mainForm.GetFirstLayer());
            try
            {
                if (updateShapes)
                {
                    if (isCleared) mainForm.gclass27_0.method_0("LU_", oldName);
                    else mainForm.gclass27_0.UpdateFieldDefinition("LU_", oldName, newName);
                    if (refreshFields) mainForm.gclass27_0.RebuildFieldDefinitions();
                }

                foreach (KeyValuePair<string, TObject> entry in Lists[3])
                {
                    subcatch = (TSubcatch)entry.Value;
                    int landUseIndex = -1;
                    for (int index = 0; index < subcatch.LandUses.Count; index++)
                    {
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(subcatch.LandUses[index].landuseName, oldName))
                        {
                            landUseIndex = index;
                            break;
                        }
                    }

                    if (landUseIndex < 0) continue;

                    if (isCleared) subcatch.LandUses.RemoveAt(landUseIndex);
                    else
                    {
                        subcatch.LandUses[landUseIndex].landuseName = newName;
                        if (updateShapes)
                        {
                            FieldCatalog.FieldDefinition field = mainForm.gclass27_0.method_58(newName);
                            if (field != null)
                            {
                                TatukGIS.NDK.TGIS_Shape shape = mainForm.gclass27_0.method_55(subcatch.ID);
                                subcatch.LandUses[landUseIndex].ApplyWith(shape, field);
                                ShapeExtensions.ApplyExpressionFields(shape, fields);
                            }
                        }
                    }
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Renames a pattern wherever it is used: dry-weather inflow slots from index 2 up, slot 6
        /// of direct inflows, and subcatchment seasonal patterns. newName is written as given, so a
        /// deleted pattern leaves an empty or null slot.
        /// </summary>
        internal override void ReplaceValueInInflowsAndPatterns(string oldName, string newName)
        {
            int listIndex;
            TNode node;
            TInflow inflow;
            bool changed;

            TatukGIS.NDK.TGIS_Shape shape = null;
            FormMain mainForm = AppContext.MainForm;
            bool isCurrent = IsCurrentProject;

            try
            {
                for (listIndex = 4; listIndex <= 7; listIndex++)
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                    {
                        node = (TNode)entry.Value;
                        changed = false;
                        // Every dry-weather inflow's Data from index 2 to the end is compared, so
                        // a pattern used in several slots is replaced in each of them.
                        foreach (KeyValuePair<string, TInflow> inflowEntry in node.DWInflow)
                        {
                            inflow = inflowEntry.Value;
                            for (int dataIndex = 2; dataIndex < inflow.Data.Length; dataIndex++)
                            {
                                if (AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[dataIndex], oldName))
                                {
                                    inflow.Data[dataIndex] = newName;
                                    changed = true;
                                }
                            }
                        }

                        foreach (KeyValuePair<string, TInflow> inflowEntry in node.DXInflow)
                        {
                            inflow = inflowEntry.Value;
                            int patternIndex = 6;
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[6], oldName))
                            {
                                inflow.Data[patternIndex] = newName;
                                changed = true;
                            }
                        }
                        // RefreshShapeInflows runs once per changed node, and only in the current
                        // project.
                        if (changed && isCurrent) node.RefreshShapeInflows();
                    }
                }

                TSubcatch subcatch;
                foreach (KeyValuePair<string, TObject> entry in Lists[3])
                {
                    subcatch = (TSubcatch)entry.Value;
                    if (subcatch.SeasonPatts == null) continue;
                    // In the current project a subcatchment without a shape is skipped completely,
                    // so its SeasonPatts keep the old name. Outside it, only the data changes.
                    if (isCurrent)
                    {
                        shape = mainForm.gclass27_0.method_55(subcatch.ID);
                        if (shape == null) continue;
                    }

                    for (int seasonIndex = 0; seasonIndex < subcatch.SeasonPatts.Length; seasonIndex++)
                    {
                        if (!String.IsNullOrEmpty(subcatch.SeasonPatts[seasonIndex]) && AppHelpers.EqualsIgnoreCaseTrimmed(subcatch.SeasonPatts[seasonIndex], oldName))
                        {
                            subcatch.SeasonPatts[seasonIndex] = newName;
                            // Season slot i is written to shape field
                            // SeasonalPatterns.Patterns()[i], so the two arrays must keep the same
                            // order.
                            if (isCurrent) shape?.SetField(SeasonalPatterns.Patterns()[seasonIndex].ShortName, newName);
                        }
                    }
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Rewrites the field that stores a curve name, for curve lists 15 to 21. Each list pairs
        /// with layer ObjectTypeNames[k], or outside the current project with table k + 3 and the
        /// same field number. For example, list 16 uses layer 6 with pump field 5, or table 9 field
        /// 5. Other list indexes change nothing.
        /// </summary>
        internal override void RenameLayerItem(int listIndex, string oldName, string newName)
        {
            TatukGIS.NDK.TGIS_LayerVector layer;
            string fieldName;
            int tableIndex = -1;
            int fieldIndex = -1;
            FormMain mainForm = AppContext.MainForm;

            // A deleted curve is written as "*", except for list 21, whose field takes the empty
            // value as given.
            if (String.IsNullOrEmpty(newName) && listIndex != 21) newName = "*";

            try
            {
                switch (listIndex)
                {
                    case 15:
                        if (IsCurrentProject)
                        {
                            layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[3]);
                            fieldName = FieldCatalog.GetDividerFields()[15].ShortName;
                            ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                        }
                        else
                        {
                            tableIndex = 6;
                            fieldIndex = 15;
                        }

                        break;
                    case 16:
                        if (IsCurrentProject)
                        {
                            layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[6]);
                            fieldName = FieldCatalog.PumpFields()[5].ShortName;
                            ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                        }
                        else
                        {
                            tableIndex = 9;
                            fieldIndex = 5;
                        }

                        break;
                    case 17:
                        if (IsCurrentProject)
                        {
                            layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[9]);
                            fieldName = FieldCatalog.OutletFields()[10].ShortName;
                            ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                        }
                        else
                        {
                            tableIndex = 12;
                            fieldIndex = 10;
                        }

                        break;
                    case 18:
                        if (IsCurrentProject)
                        {
                            layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
                            fieldName = FieldCatalog.ConduitFields()[23].ShortName;
                            ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                        }
                        else
                        {
                            tableIndex = 8;
                            fieldIndex = 23;
                        }

                        break;
                    case 19:
                        if (IsCurrentProject)
                        {
                            layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[4]);
                            fieldName = FieldCatalog.GetStorageUnitFields()[18].ShortName;
                            ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                        }
                        else
                        {
                            tableIndex = 7;
                            fieldIndex = 18;
                        }

                        break;
                    case 20:
                        if (IsCurrentProject)
                        {
                            layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
                            fieldName = FieldCatalog.OutfallFields()[12].ShortName;
                            ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                        }
                        else
                        {
                            tableIndex = 5;
                            fieldIndex = 12;
                        }

                        break;
                    case 21:
                        if (IsCurrentProject)
                        {
                            layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[8]);
                            fieldName = FieldCatalog.WeirFields()[15].ShortName;
                            ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                        }
                        else
                        {
                            tableIndex = 11;
                            fieldIndex = 15;
                        }

                        break;
                }
                // tableIndex stays -1 for the current project, so this runs only for the
                // non-current branch of each case.
                if (tableIndex > 0) ReplaceDataValue(tableIndex, fieldIndex, oldName, newName);
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Renames a timeseries in raingage Data[10], the climatology temperature and evaporation
        /// series, outfall field 13 and node inflow field 2; a deleted series becomes "*". With
        /// updateShapes, the outfall layer and the four node layers are rewritten; those layers are
        /// ObjectTypeNames 1 to 4, reached as listIndex - 3. Otherwise table 5 field 13 and every
        /// node's DXInflow Data[1] are updated.
        /// </summary>
        internal void RenameRaingageAndClimate(string oldName, string newName, bool updateShapes)
        {
            TRaingage raingage;
            TatukGIS.NDK.TGIS_LayerVector layer;
            string fieldName;
            FormMain mainForm = AppContext.MainForm;

            try
            {
                if (String.IsNullOrEmpty(newName)) newName = "*";

                foreach (KeyValuePair<string, TObject> entry in Lists[2])
                {
                    raingage = (TRaingage)entry.Value;
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(raingage.Data[10], oldName)) raingage.Data[10] = newName;
                }

                if (AppHelpers.EqualsIgnoreCaseTrimmed(Climatology.TempTseries, oldName)) Climatology.TempTseries = newName;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(Climatology.EvapTseries, oldName)) Climatology.EvapTseries = newName;

                if (updateShapes)
                {
                    layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[2]);
                    fieldName = FieldCatalog.OutfallFields()[13].ShortName;
                    ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                    fieldName = FieldCatalog.GetNodeInflowFields()[2].ShortName;
                    for (int listIndex = 4; listIndex <= 7; listIndex++)
                    {
                        layer = (TatukGIS.NDK.TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[listIndex - 3]);
                        ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                    }
                }
                else
                {
                    ReplaceDataValue(5, 13, oldName, newName);
                    RenameInflowTimeseries(oldName, newName);
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Data[1] of each direct inflow holds its timeseries name, the same slot
        /// GetReferencedNames reads.
        /// </summary>
        private void RenameInflowTimeseries(string oldName, string newName)
        {
            int dataIndex = 1;
            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                {
                    foreach (KeyValuePair<string, TInflow> inflowEntry in ((TNode)entry.Value).DXInflow)
                    {
                        TInflow inflow = inflowEntry.Value;
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(inflow.Data[dataIndex], oldName)) inflow.Data[dataIndex] = newName;
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the value in conduit field 22. This is done on the layer for ObjectTypeNames[5]
        /// in the current project, or in table 8 otherwise. A deleted name becomes "*". Returns the
        /// helper's count, or 0 after an error.
        /// </summary>
        internal int RenameGageLayerIdField(string oldName, string newName)
        {
            try
            {
                if (String.IsNullOrEmpty(newName)) newName = "*";
                if (IsCurrentProject)
                {
                    TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
                    string fieldName = FieldCatalog.ConduitFields()[22].ShortName;
                    return ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                }
                else return ReplaceDataValue(8, 22, oldName, newName);
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); return 0; }
        }
        /// <summary>
        /// Same as RenameGageLayerIdField but for conduit field 26, and it returns nothing.
        /// </summary>
        internal void RenameGageLayerOtherField(string oldName, string newName)
        {
            try
            {
                if (String.IsNullOrEmpty(newName)) newName = "*";
                if (IsCurrentProject)
                {
                    TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
                    string fieldName = FieldCatalog.ConduitFields()[26].ShortName;
                    ReplaceShapeFieldValue(layer, fieldName, oldName, newName);
                }
                else ReplaceDataValue(8, 26, oldName, newName);
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
        }
        /// <summary>
        /// Renames or detaches the inlet used by conduits in list 8 and returns how many conduits
        /// referenced it. Deletion sets link.Inlet to null; a rename sets both Inlet.ID and
        /// Inlet.Data[0]. In the current project, changed conduits rewrite their inlet fields.
        /// After an error, the count reached so far is returned.
        /// </summary>
        internal int RenameInletIds(string oldName, string newName)
        {
            TLink link;
            bool isCleared, changed;

            int matchCount = 0;
            isCleared = string.IsNullOrEmpty(newName);
            bool isCurrent = IsCurrentProject;

            try
            {
                foreach (KeyValuePair<string, TObject> entry in Lists[8])
                {
                    link = (TLink)entry.Value;
                    if (link.Inlet != null)
                    {
                        changed = false;
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Inlet.Data[0], oldName))
                        {
                            matchCount++;
                            if (isCleared)
                            {
                                link.Inlet = null;
                                changed = true;
                            }
                            else
                            {
                                link.Inlet.ID = link.Inlet.Data[0] = newName;
                                changed = true;
                            }
                        }

                        if (changed && isCurrent) link.WriteInletFields(null);
                    }
                }
            }
            catch (Exception exception) { AppHelpers.ShowErrorDialog(exception, null); }
            return matchCount;
        }
        /// <summary>
        /// Applies a batch of renames. After the base class, each step covers one kind of
        /// reference: report name lists, snowpack plowing targets, outfall subcatchments, LID
        /// drains, subcatchment outlets, groundwater nodes, runoff-layer outlets, divider links and
        /// inlet capture nodes.
        /// </summary>
        internal override void ApplyRenames(TranslationTables renames, StringBuilder log = null)
        {
            base.ApplyRenames(renames, log);
            RenameReportNames(renames);
            RenameSnowpackSubcatchments(renames);
            RenameOutfallSubcatchments(renames);
            RenameLidDrains(renames);
            RenameSubcatchOutlets(renames);
            RenameGroundwaterNodes(renames);
            RenameRunoffOutlets(renames);
            RenameDividerLinks(renames);
            RenameInletCaptureNodes(renames);
        }
        /// <summary>
        /// The subcatchment and link report lists are renamed only while in use, that is, while the
        /// matching ReportAll flag is false. Labels supply the link renames.
        /// </summary>
        private void RenameReportNames(TranslationTables renames)
        {
            if (!ReportAllSub && renames.Captions.Count > 0)
            {
                for (int index = 0; index < SubNames.Count; index++)
                {
                    if (renames.Captions.ContainsKey(SubNames[index]))
                    {
                        renames.Captions.TryGetValue(SubNames[index], out string newName);
                        SubNames[index] = newName;
                    }
                }
            }

            if (renames.Translations.Count > 0)
            {
                if (!ReportAllNodes) ReplaceTranslatedNames(NodeNames, renames);
                ReplaceTranslatedNames(ResidenceTimeNodes, renames);
            }

            if (!ReportAllLinks && renames.Labels.Count > 0)
            {
                for (int index = 0; index < LinkNames.Count; index++)
                {
                    if (renames.Labels.ContainsKey(LinkNames[index]))
                    {
                        renames.Labels.TryGetValue(LinkNames[index], out string newName);
                        LinkNames[index] = newName;
                    }
                }
            }
        }
        /// <summary>
        /// Plowing[6] of each snowpack names a subcatchment and follows caption renames. Nothing
        /// runs when there are no snowpacks or no caption renames.
        /// </summary>
        private void RenameSnowpackSubcatchments(TranslationTables renames)
        {
            if (Lists[31].Count == 0 || renames.Captions.Count == 0) return;

            string name;
            foreach (TSnowpack snowpack in Lists[31].Values)
            {
                name = snowpack.Plowing[6];
                if (renames.Captions.ContainsKey(name))
                {
                    renames.Captions.TryGetValue(name, out name);
                    snowpack.Plowing[6] = name;
                }
            }
        }
        /// <summary>
        /// Outfall Data[9] names a subcatchment; AssignUpstreamOutfalls reads the same field to set
        /// USOutfall. Empty values are skipped. In the current project the shape field for outfall
        /// field 9 is written too, with its field list taken from the first shape found.
        /// </summary>
        private void RenameOutfallSubcatchments(TranslationTables renames)
        {
            if (Lists[5].Count == 0 || renames.Captions.Count == 0) return;
            string name;

            bool isCurrent = IsCurrentProject;
            string fieldName = FieldCatalog.OutfallFields()[9].GetLayerFieldName();
            TatukGIS.NDK.TGIS_Shape shape;
            List<PCSWMM.LyrProp.TField> fields = null;

            foreach (TBaseNode node in Lists[5].Values)
            {
                name = node.Data[9];
                if (String.IsNullOrEmpty(name) || !renames.Captions.ContainsKey(name)) continue;
                renames.Captions.TryGetValue(name, out name);
                node.Data[9] = name;
                if (isCurrent)
                {
                    shape = node.GetShape();
                    if (fields == null && shape != null) fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
                    ShapeExtensions.SetFieldValue(shape, fieldName, name, fields, false);
                }
            }
        }
        /// <summary>
        /// A LID unit's Data[9] may name a subcatchment or a node. Captions are tried first, so a
        /// name present in both tables takes the subcatchment's new name.
        /// </summary>
        private void RenameLidDrains(TranslationTables renames)
        {
            if (Lists[3].Count == 0) return;
            if (renames.Translations.Count == 0 && renames.Captions.Count == 0) return;

            string name;
            foreach (TSubcatch subcatch in Lists[3].Values)
            {
                if (subcatch.LIDs == null || subcatch.LIDs.Count == 0) continue;
                for (int index = 0; index < subcatch.LIDs.Count; index++)
                {
                    name = subcatch.LIDs[index].Data[9];
                    if (String.IsNullOrEmpty(name)) continue;
                    if (renames.Captions.ContainsKey(name))
                    {
                        renames.Captions.TryGetValue(name, out name);
                        subcatch.LIDs[index].Data[9] = name;
                    }
                    else if (renames.Translations.ContainsKey(name))
                    {
                        renames.Translations.TryGetValue(name, out name);
                        subcatch.LIDs[index].Data[9] = name;
                    }
                }
            }
        }
        /// <summary>
        /// Subcatchment Data[6] is the outlet, which may be a node or another subcatchment. In the
        /// current project the editable shape's Outlet field is updated as well.
        /// </summary>
        private void RenameSubcatchOutlets(TranslationTables renames)
        {
            TatukGIS.NDK.TGIS_Shape shape;
            List<PCSWMM.LyrProp.TField> fields = null;

            if (renames.Translations.Count == 0 && renames.Captions.Count == 0) return;

            bool isCurrent = IsCurrentProject;
            foreach (TSubcatch subcatch in Lists[3].Values)
            {
                if (subcatch == null || !TryTranslateOutlet(subcatch.Data[6], renames, out string newName)) continue;
                subcatch.Data[6] = newName;
                if (isCurrent)
                {
                    shape = subcatch.GetShape();
                    if (shape != null)
                    {
                        shape = shape.MakeEditable();
                        if (fields == null) fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Outlet");
                        ShapeExtensions.SetFieldValue(shape, "Outlet", newName, fields, false);
                    }
                }
            }
        }
        /// <summary>
        /// Translations are tried before captions, the reverse of RenameLidDrains. newName is null
        /// and the result false when neither table has the name.
        /// </summary>
        private bool TryTranslateOutlet(string name, TranslationTables renames, out string newName)
        {
            newName = null;
            if (renames.Translations.ContainsKey(name))
            {
                renames.Translations.TryGetValue(name, out newName);
                return true;
            }
            else if (renames.Captions.ContainsKey(name))
            {
                renames.Captions.TryGetValue(name, out newName);
                return true;
            }

            return false;
        }
        /// <summary>
        /// GWData[1] names the node that receives groundwater and follows node renames. In the
        /// current project the change is mirrored to the ToNode shape field.
        /// </summary>
        private void RenameGroundwaterNodes(TranslationTables renames)
        {
            TatukGIS.NDK.TGIS_Shape shape;
            List<PCSWMM.LyrProp.TField> fields = null;

            if (renames.Translations.Count == 0) return;

            bool isCurrent = IsCurrentProject;
            foreach (TSubcatch subcatch in Lists[3].Values)
            {
                if (renames.Translations.ContainsKey(subcatch.GWData[1]))
                {
                    renames.Translations.TryGetValue(subcatch.GWData[1], out string newName);
                    subcatch.GWData[1] = newName;
                    if (isCurrent)
                    {
                        shape = subcatch.GetShape();
                        if (shape != null)
                        {
                            shape = shape.MakeEditable();
                            if (fields == null) fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "ToNode");
                            ShapeExtensions.SetFieldValue(shape, "ToNode", newName, fields, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs only for the current project, only with node renames, and only when runoff settings
        /// are enabled and supply a layer. Every shape on that layer is made editable, and its
        /// Outlet field is replaced when it names a renamed node.
        /// </summary>
        private void RenameRunoffOutlets(TranslationTables renames)
        {
            bool isCurrent = IsCurrentProject;
            RunoffSettings runoffSettings = AppContext.MainForm.GetRunoffSettings();
            if (!isCurrent) return;

            if (renames.Translations.Count == 0 || !runoffSettings.IsEnabled() || !runoffSettings.TryGetLayer(out TatukGIS.NDK.TGIS_LayerVector layer)) return;

            List<PCSWMM.LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, "Outlet");
            List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
            for (int index = 0; index < shapeIds.Count; index++)
            {
                TatukGIS.NDK.TGIS_Shape shape = layer.GetShape(shapeIds[index]);
                shape = shape.MakeEditable();
                string outlet = AppHelpers.GetShapeFieldString(shape, "Outlet");
                if (renames.Translations.ContainsKey(outlet))
                {
                    renames.Translations.TryGetValue(outlet, out string newName);
                    ShapeExtensions.SetFieldValue(shape, "Outlet", newName, fields, false);
                }
            }
        }
        /// <summary>
        /// Inlet Data[1] names a capture node and follows node renames; empty values are skipped.
        /// The shape field name comes from inlet property 1. Errors are shown in a dialog.
        /// </summary>
        private void RenameInletCaptureNodes(TranslationTables renames)
        {
            TLink link;
            List<PCSWMM.LyrProp.TField> fields = null;
            if (renames.Translations.Count == 0) return;

            try
            {
                bool isCurrent = IsCurrentProject;
                string fieldName = FormInletUsage.GetInletProperties()[1].GetLayerFieldName();
                foreach (KeyValuePair<string, TObject> entry in Lists[8])
                {
                    link = entry.Value as TLink;
                    if (link != null && link.Inlet != null)
                    {
                        if (!String.IsNullOrEmpty(link.Inlet.Data[1]) && renames.Translations.ContainsKey(link.Inlet.Data[1]))
                        {
                            renames.Translations.TryGetValue(link.Inlet.Data[1], out string newName);
                            link.Inlet.Data[1] = newName;
                            if (isCurrent)
                            {
                                TatukGIS.NDK.TGIS_Shape shape = link.GetLinkShape();
                                if (shape != null)
                                {
                                    shape = shape.MakeEditable();
                                    if (fields == null) fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
                                    ShapeExtensions.SetFieldValue(shape, fieldName, newName, fields, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) { AppHelpers.ShowErrorDialog(e, null); }
        }
        /// <summary>
        /// Divider nodes in list 6 store a link name in Data[12], which follows the Labels table.
        /// </summary>
        private void RenameDividerLinks(TranslationTables renames)
        {
            TNode node;

            if (renames.Labels.Count == 0) return;

            try
            {
                bool isCurrent = IsCurrentProject;
                string fieldName = FieldCatalog.GetDividerFields()[12].GetLayerFieldName();
                List<PCSWMM.LyrProp.TField> fields = null;
                foreach (KeyValuePair<string, TObject> entry in Lists[6])
                {
                    node = (TNode)entry.Value;
                    if (renames.Labels.ContainsKey(node.Data[12]))
                    {
                        renames.Labels.TryGetValue(node.Data[12], out string newName);
                        node.Data[12] = newName;
                        if (isCurrent)
                        {
                            TatukGIS.NDK.TGIS_Shape shape = node.GetShape();
                            if (fields == null && shape != null) fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
                            ShapeExtensions.SetFieldValue(shape, fieldName, newName, fields, false);
                        }
                    }
                }
            }
            catch (Exception e) { AppHelpers.ShowErrorDialog(e, null); }
        }
        /// <summary>
        /// Connects all objects, then walks downstream from each conduit in parallel, adding the
        /// conduit's Data[5] value to each object reached through AddUpLength.
        /// Task.Factory.StartNew(...).Wait() blocks the caller until every walk ends. FinishItems
        /// in finally frees the visit marks even if a walk throws.
        /// </summary>
        internal void RunParallelUpdate()
        {
            PrepareForRun();
            InitializeObjects();
            try
            {
                List<TObject> links = GetLinksToProcess();
                ProgressCounter progress = new ProgressCounter(String.Format(Localizer2.GetLocalizedString("3358"), AppConstants.ToolbarLabels()[5]), links.Count, false);
                int completed = 0;
                // Each object gets one visit bit per conduit, in groups of eight; 20 conduits give
                // 3 groups.
                int chunkCount = CountChunks(links.Count);
                Task.Factory.StartNew(delegate
                {
                    // Limits the worker count to the processor count.
                    Parallel.For(0, links.Count, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, delegate (int index)
                    {
                        this.PropagateFromLink(links[index], chunkCount, index, delegate ()
                        {
                            // All workers share one progress counter, so each increment runs under
                            // a lock on it.
                            lock (progress)
                            {
                                progress.Increment(0);
                                completed++;
                            }
                        });
                    });
                }).Wait();
                progress.Finish();
            }
            finally
            {
                FinishItems();
            }
        }
        /// <summary>
        /// Divides by eight, rounding up: 16 gives 2, 17 gives 3 and 0 gives 0.
        /// </summary>
        internal int CountChunks(int count)
        {
            int chunks = count / 8;
            if (count % 8 > 0) chunks++;
            return chunks;
        }
        /// <summary>
        /// Depth-first walk over a stack, starting from the objects below start. The conduit's
        /// index picks its own bit; index 13 uses group 1, bit 5. The visited test stops repeat
        /// visits where paths merge. Because every start uses its own bit, marks left by other
        /// conduits' walks do not stop this one. A conduit whose Data[5] parses to 0, or fails to
        /// parse, is not walked.
        /// </summary>
        private void PropagateFromLink(TObject start, int chunkCount, int index, Action onDone)
        {
            TObject current;

            double value = AppHelpers.ParseDoubleOrZero(start.Data[5]);
            if (value == 0) return;

            int chunk = index / 8;
            int bit = index % 8;

            Stack<TObject> pending = new Stack<TObject>();
            start.PushDownstream(pending, false);
            while (pending.Count > 0)
            {
                current = pending.Pop();
                // Called before every test, so the marks exist with chunkCount groups on each
                // object reached.
                current.EnsureVisitMarks(chunkCount);
                if (current.IsVisited(chunk, bit)) continue;
                current.MarkVisited(chunk, bit);
                current.AddUpLength(value);
                current.PushDownstream(pending, false);
            }
            onDone();
        }
        /// <summary>
        /// Returns the conduits of list 8. When the mesh builder's bool_4 is true, conduits that
        /// IsAny2DTag accepts are left out.
        /// </summary>
        private List<TObject> GetLinksToProcess()
        {
            List<TObject> links = new List<TObject>();

            bool skip2D = AppContext.MainForm.GetMeshBuilder().bool_4;
            foreach (TObject link in Lists[8].Values)
            {
                if (skip2D && ShapeExtensions.IsAny2DTag(link)) continue;
                links.Add(link);
            }
            return links;
        }
        /// <summary>
        /// Sets PathLen to Int32.MaxValue and clears Marked for every node in lists 4 to 7.
        /// </summary>
        internal override void ResetPathState()
        {
            for (int listIndex = 0; listIndex < 37; listIndex++)
            {
                if (IsNodeCategory(listIndex))
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                    {
                        TBaseNode node = (TBaseNode)entry.Value;
                        node.PathLen = Int32.MaxValue;
                        node.Marked = false;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the simulation start from Options (called with true), or the current time when
        /// there are no Options.
        /// </summary>
        internal override DateTime GetStartDateTime()
        {
            DateTime now = DateTime.Now;
            if (Options != null) return Options.GetSimulationStart(true);
            return now;
        }
        internal override DateTime GetEndDateTime()
        {
            DateTime now = DateTime.Now;
            if (Options != null) return Options.GetSimulationEnd(true);
            return now;
        }
        /// <summary>
        /// Hours from seconds, so 5400 seconds gives 1.5; returns 0 without Options.
        /// </summary>
        internal override double GetDurationHours()
        {
            if (Options == null) return 0;
            return Options.GetDurationSeconds(true) / 3600.0;
        }
        /// <summary>
        /// Text export always goes through SwmmInputWriter for the version given.
        /// </summary>
        internal override ProjectTextExporter CreateWriter(SwmmVersions.SwmmVersion version)
        {
            return new SwmmInputWriter(this, version);
        }
        /// <summary>
        /// Prefixes for ids generated in lists 2 to 12, plus the runoff prefix.
        /// IniFile.LoadIdPrefixes in LoadDefaultProperties also writes prefixes.
        /// </summary>
        internal override void SetIdPrefixes()
        {
            IDPrefix[2].Prefix = "RG";
            IDPrefix[3].Prefix = "S";
            IDPrefix[4].Prefix = "J";
            IDPrefix[5].Prefix = "OF";
            IDPrefix[6].Prefix = "D";
            IDPrefix[7].Prefix = "SU";
            IDPrefix[8].Prefix = "C";
            IDPrefix[9].Prefix = "P";
            IDPrefix[10].Prefix = "OR";
            IDPrefix[11].Prefix = "W";
            IDPrefix[12].Prefix = "OL";
            IDPrefixRunoff.Prefix = "R";
        }
        /// <summary>
        /// These remove names of deleted objects from the report lists; removing nodes also prunes
        /// ResidenceTimeNodes.
        /// </summary>
        public void MergeSubNames(List<string> removedNames)
        {
            RemoveNames(SubNames, removedNames);
        }
        public void MergeNodeNames(List<string> removedNames)
        {
            RemoveNames(NodeNames, removedNames);
            RemoveNames(ResidenceTimeNodes, removedNames);
        }
        public void MergeLinkNames(List<string> removedNames)
        {
            RemoveNames(LinkNames, removedNames);
        }
        /// <summary>
        /// Builds a case-insensitive map of the names, deletes every removed name, and rebuilds the
        /// list only when the map size differs from the list size. That happens after a removal, or
        /// when names differ only in case. A rebuilt list holds each name once, spelled as first
        /// seen. Example: [A, b, B] with "a" removed becomes [b].
        /// </summary>
        private void RemoveNames(List<string> names, List<string> removedNames)
        {
            if (names == null || names.Count == 0) return;
            if (removedNames == null || removedNames.Count == 0) return;

            int index;
            Dictionary<string, int> remaining = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            for (index = 0; index < names.Count; index++)
            {
                if (!remaining.ContainsKey(names[index])) remaining.Add(names[index], index);
            }

            for (index = 0; index < removedNames.Count; index++)
            {
                if (remaining.ContainsKey(removedNames[index])) remaining.Remove(removedNames[index]);
            }

            if (remaining.Count != names.Count)
            {
                names.Clear();
                foreach (string name in remaining.Keys)
                {
                    names.Add(name);
                }
            }
        }
        /// <summary>
        /// Fills default property arrays for lists 1 to 12 and 26 from built-in tables and picks
        /// infiltration defaults for the unit system. If the INI file exists, it then overrides id
        /// prefixes and defaults. Errors are shown rather than thrown, so defaults set before a
        /// failure stay.
        /// </summary>
        public override void LoadDefaultProperties()
        {
            try
            {
                DefProp[2].SetData(FormRaingage.DefaultGageData);
                DefProp[3].SetData(FieldCatalog.SubcatchmentDefaults);
                DefProp[4].SetData(FieldCatalog.JunctionDefaults);
                DefProp[5].SetData(FieldCatalog.OutfallDefaults);
                DefProp[6].SetData(FieldCatalog.DividerDefaults);
                DefProp[7].SetData(FieldCatalog.StorageDefaults);
                DefProp[8].SetData(FieldCatalog.ConduitDefaults);
                DefProp[9].SetData(FieldCatalog.PumpDefaults);
                DefProp[10].SetData(FieldCatalog.OrificeDefaults);
                DefProp[11].SetData(FieldCatalog.WeirDefaults);
                DefProp[12].SetData(FieldCatalog.OutletDefaults);
                DefProp[26].SetData(FieldCatalog.PollutantDefaults);
                DefProp[1].SetData(FieldCatalog.GetDefaultOptionValues());
                ApplyInfiltrationDefaults();
                if (File.Exists(ProjectFile.GetIniFilePath()))
                {
                    IniFile iniFile = new IniFile(ProjectFile.GetIniFilePath());
                    iniFile.LoadIdPrefixes(this);
                    iniFile.LoadDefaultProperties(this);
                }
            }
            catch (Exception e)
            {
                AppHelpers.ShowErrorDialog(e, null);
            }
        }
        /// <summary>
        /// Zeroes the positions of raingages, subcatchments, nodes and map labels, and clears
        /// subcatchment and link vertices; other lists are untouched.
        /// </summary>
        public void ResetCoordinates()
        {
            for (int listIndex = 0; listIndex < 37; listIndex++)
            {
                if (listIndex == 2)
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[2])
                    {
                        TRaingage raingage = (TRaingage)entry.Value;
                        raingage.X = 0;
                        raingage.Y = 0;
                    }
                }
                else if (IsSubcatchCategory(listIndex))
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                    {
                        TSubcatch subcatch = (TSubcatch)entry.Value;
                        subcatch.X = 0;
                        subcatch.Y = 0;
                        subcatch.ClearVertices();
                    }
                }
                else if (IsNodeCategory(listIndex))
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                    {
                        TNode node = (TNode)entry.Value;
                        node.X = 0;
                        node.Y = 0;
                    }
                }
                else if (IsLinkCategory(listIndex))
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[listIndex]) { ((TLink)entry.Value).ClearVertices(); }
                }
                else if (listIndex == 13)
                {
                    foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                    {
                        TMapLabel label = (TMapLabel)entry.Value;
                        label.X = 0;
                        label.Y = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Clears AnchorNode on every map label in list 13 that points at this node; the == test is
        /// an exact, case-sensitive match.
        /// </summary>
        public void ClearAnchorNodeRef(TNode node)
        {
            for (int index = 0; index < Lists[13].Count; index++)
            {
                TMapLabel label = GetLabelAt(index);
                if (label.AnchorNode == node.ID) label.AnchorNode = null;
            }
        }
        /// <summary>
        /// Removes the first nonpoint source matching sourceName from each land use.
        /// </summary>
        public void RemoveNonpointSourceRef(string sourceName)
        {
            TLanduse landuse;

            foreach (KeyValuePair<string, TObject> entry in Lists[27])
            {
                landuse = (TLanduse)entry.Value;
                for (int index = 0; index < landuse.NonpointSources.Count; index++)
                {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(landuse.NonpointSources[index].ID, sourceName))
                    {
                        landuse.NonpointSources.RemoveAt(index);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when the id is not a key of list 2.
        /// </summary>
        internal override TRaingage FindRaingage(string id)
        {
            TRaingage raingage = null;
            Lists[2].TryGetValue(id, out TObject item);
            if (item != null) raingage = (TRaingage)item;
            return raingage;
        }
        /// <summary>
        /// Parses node Data[7] as a number; an unknown id or an unparseable value gives 0.
        /// </summary>
        public double GetNodeValue(string id)
        {
            TNode node = FindNodeById(id);
            if (node != null) return AppHelpers.ParseDoubleOrZero(node.Data[7]);
            return 0;
        }
        /// <summary>
        /// Empty ids and "*", the value written for deleted references, return null before any
        /// search. Lists 4 to 7 are searched in order and the first match wins.
        /// </summary>
        public TNode FindNodeById(string id)
        {
            TNode node = null;
            if (String.IsNullOrEmpty(id)) return null;
            if (id == "*") return null;
            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                node = FindNodeInList(listIndex, id);
                if (node != null) break;
            }
            return node;

        }
        /// <summary>The node with this ID, see FindNodeById.</summary>
        public TNode GetNodeById(string id)
        {
            return FindNodeById(id);
        }
        /// <summary>The node with this ID in one list, see FindNodeInList.</summary>
        public TNode GetNodeInList(int listIndex, string id)
        {
            return FindNodeInList(listIndex, id);
        }
        /// <summary>Drops removed links from the link name list, see MergeLinkNames.</summary>
        public void RemoveLinkNames(List<string> removedNames)
        {
            MergeLinkNames(removedNames);
        }
        /// <summary>The number of curves in the curve lists, see CountCurveEntries.</summary>
        internal int GetCurveCount()
        {
            return CountCurveEntries();
        }
        /// <summary>
        /// Returns null for an empty id, a missing id, or an entry that is not a TNode.
        /// </summary>
        public TNode FindNodeInList(int listIndex, string id)
        {
            TNode node = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[listIndex].TryGetValue(id, out TObject item);
            if (item != null)
            {
                if (item is TNode) node = (TNode)item;
            }

            return node;
        }
        /// <summary>
        /// Collects nodes from lists 4 to 7 for which HasNoOpenLinks(true) is true.
        /// </summary>
        internal List<TBaseNode> GetNodesNeedingUpdate()
        {
            List<TBaseNode> nodes = new List<TBaseNode>();
            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                foreach (TBaseNode node in Lists[listIndex].Values)
                {
                    if (node.HasNoOpenLinks(true)) nodes.Add(node);
                }
            }
            return nodes;
        }
        /// <summary>
        /// Maps the flow-unit text in Options.Data[0] to the lower-case label at the same
        /// FieldCatalog index. Text not found in FlowUnitValues is returned unchanged.
        /// </summary>
        public override string GetUnitSystemName()
        {
            string units = Options.Data[0];
            for (int index = 0; index < FieldCatalog.FlowUnitValues.Length; index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(units, FieldCatalog.FlowUnitValues[index]))
                {
                    units = FieldCatalog.FlowUnitLabelsLower[index];
                    break;
                }
            }
            return units;
        }
        /// <summary>
        /// Position of Options.Data[0] in FlowUnitValues, ignoring case and spaces, or -1 when
        /// absent.
        /// </summary>
        public int GetUnitSystemIndex()
        {
            string units = Options.Data[0];
            for (int index = 0; index < FieldCatalog.FlowUnitValues.Length; index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(units, FieldCatalog.FlowUnitValues[index])) return index;
            }
            return -1;
        }

        public override string GetUnitSystemText()
        {
            return Options.Data[0];
        }
        internal override void SetUnitSystemText(string units)
        {
            Options.Data[0] = units;
        }
        /// <summary>
        /// Only the first three FlowUnitValues entries count as valid here.
        /// </summary>
        public override bool IsValidUnitSystem(string units)
        {
            for (int index = 0; index < 3; index++)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(FieldCatalog.FlowUnitValues[index], units)) return true;
            }
            return false;
        }
        /// <summary>
        /// An empty id returns null without a lookup, and a missing id also gives null;
        /// FindTimeseries, FindSnowpack, FindHydrograph and FindLidControl follow the same pattern.
        /// </summary>
        public TAquifer FindAquifer(string id)
        {
            TAquifer aquifer = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[28].TryGetValue(id, out TObject item);
            if (item != null) aquifer = (TAquifer)item;
            return aquifer;
        }
        public TTimeseries FindTimeseries(string id)
        {
            TTimeseries timeseries = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[22].TryGetValue(id, out TObject item);
            if (item != null) timeseries = (TTimeseries)item;
            return timeseries;
        }
        /// <summary>
        /// Collects the names that ReportElseMessages reports for every PremiseRule from
        /// ParseControlRules(null, true). Empty names and "*" are skipped, and each name is stored
        /// once, ignoring case, with the value 8.
        /// </summary>
        public Dictionary<string, int> GetPatternNameIndex()
        {
            Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            List<KeywordItem> rules = ParseControlRules(null, true);
            if (rules != null)
            {
                foreach (KeywordItem rule in rules)
                {
                    if (rule is PremiseRule premiseRule)
                    {
                        premiseRule.ReportElseMessages(delegate (string name)
                        {
                            if (String.IsNullOrEmpty(name) || name == "*") return;
                            if (names.ContainsKey(name)) return;
                            names.Add(name, 8);
                        });
                    }
                }
            }

            return names;
        }
        /// <summary>
        /// Gathers names referenced by raingage Data[10], the climatology series, outfall Data[13],
        /// direct-inflow Data[1] and control-rule ReportThenMessages. Each name appears once,
        /// ignoring case, with value 8.
        /// </summary>
        public Dictionary<string, int> GetReferencedNames()
        {
            Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            TNode node;
            TRaingage raingage;
            TInflow inflow;

            // Shared by every source below, so all of them skip empty names and "*" and ignore
            // later duplicates.
            void AddName(string name)
            {
                if (String.IsNullOrEmpty(name) || name == "*") return;
                if (names.ContainsKey(name)) return;
                names.Add(name, 8);
            }

            // raingages and timeseries
            foreach (KeyValuePair<string, TObject> entry in Lists[2])
            {
                raingage = (TRaingage)entry.Value;
                AddName(raingage.Data[10]);
            }
            AddName(Climatology.TempTseries);
            AddName(Climatology.EvapTseries);

            // outfalls and timeseries
            foreach (KeyValuePair<string, TObject> entry in Lists[5])
            {
                node = (TNode)entry.Value;
                AddName(node.Data[13]);
            }

            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                {
                    node = (TNode)entry.Value;
                    if (node.DXInflow != null)
                    {
                        foreach (KeyValuePair<string, TInflow> inflowEntry in node.DXInflow)
                        {
                            inflow = inflowEntry.Value;
                            AddName(inflow.Data[1]);
                        }
                    }
                }
            }

            List<KeywordItem> rules = ParseControlRules(null, true);
            if (rules != null)
            {
                foreach (KeywordItem rule in rules)
                {
                    if (rule is PremiseRule premiseRule)
                    {
                        premiseRule.ReportThenMessages(AddName);
                    }
                }
            }

            return names;
        }
        public TSnowpack FindSnowpack(string id)
        {
            TSnowpack snowPack = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[31].TryGetValue(id, out TObject item);
            if (item != null) snowPack = (TSnowpack)item;
            return snowPack;
        }
        public THydrograph FindHydrograph(string id)
        {
            THydrograph hydrograph = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[25].TryGetValue(id, out TObject item);
            if (item != null) hydrograph = (THydrograph)item;
            return hydrograph;
        }
        internal LidSection.TLID FindLidControl(string id)
        {
            LidSection.TLID lid = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[32].TryGetValue(id, out TObject item);
            if (item != null) lid = (LidSection.TLID)item;
            return lid;
        }
        /// <summary>
        /// There is no empty-id check here. Dictionary.TryGetValue throws ArgumentNullException for
        /// a null key, so callers must pass a non-null id. FindCurve, FindPattern, FindLanduse and
        /// FindPollutant work the same way.
        /// </summary>
        public override TTransect FindTransect(string id)
        {
            TTransect transect = null;
            Lists[24].TryGetValue(id, out TObject item);
            if (item != null) transect = (TTransect)item;
            return transect;
        }
        /// <summary>
        /// Sums the counts of curve lists 14 to 21, the same total CountCurveEntries returns.
        /// </summary>
        public int CountCurves()
        {
            int count = 0;
            for (int listIndex = 0; listIndex < 37; listIndex++)
            {
                if (IsCurveCategory(listIndex)) count += Lists[listIndex].Count;
            }
            return count;
        }
        public override TCurve FindCurve(int listIndex, string id)
        {
            TCurve curve = null;
            Lists[listIndex].TryGetValue(id, out TObject item);
            if (item != null) curve = (TCurve)item;
            return curve;
        }
        /// <summary>
        /// Searches curve lists 14 to 21 in order. listIndex is set to the list holding the id, or
        /// stays -1 with a null result.
        /// </summary>
        public TCurve FindCurveWithCategory(string id, out int listIndex)
        {
            listIndex = -1;
            TObject item;
            for (int index = 14; index <= 21; index++)
            {
                Lists[index].TryGetValue(id, out item);
                if (item != null)
                {
                    listIndex = index;
                    return (TCurve)item;
                }
            }
            return null;
        }
        public override TPattern FindPattern(string id)
        {
            TPattern pattern = null;
            Lists[23].TryGetValue(id, out TObject item);
            if (item != null) pattern = (TPattern)item;
            return pattern;
        }
        internal override TLink FindConduit(string id)
        {
            return FindLink(8, id);
        }
        /// <summary>
        /// Searches link lists 8 to 12 in order and returns the first match.
        /// </summary>
        public override TLink FindAnyLink(string id)
        {
            TLink link;
            for (int listIndex = 8; listIndex <= 12; listIndex++)
            {
                link = FindLink(listIndex, id);
                if (link != null) return link;
            }
            return null;
        }
        /// <summary>
        /// The SI list is used for SI units, the US list for any other unit system.
        /// </summary>
        internal string[] GetDefaultUnitsList()
        {
            if (UnitSystem == FieldCatalog.TUnitSystem.SI) return FieldCatalog.InfiltrationDefaultsSI;
            return FieldCatalog.InfiltrationDefaultsUS;
        }
        internal void ApplyInfiltrationDefaults()
        {
            string[] defaults = GetDefaultUnitsList();
            if (defaults != null) DefInfil.SetData(defaults);
        }
        /// <summary>
        /// Stores the units in both the options and the default options, then reloads the
        /// infiltration defaults.
        /// </summary>
        internal void SetUnitsOption(string units)
        {
            Options.Data[1] = units;
            DefProp[1].Data[1] = units;
            ApplyInfiltrationDefaults();
        }
        /// <summary>
        /// Moves every subcatchment using oldModel to newModel. Within one family, subcatchments
        /// keep their infiltration values; otherwise LoadInfilDefaults replaces them. Nothing
        /// happens when the two names match ignoring case.
        /// </summary>
        internal void RenameInfilModel(string oldModel, string newModel)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(oldModel, newModel)) return;

            bool sameFamily = IsSameInfilFamily(oldModel, newModel);
            foreach (TObject item in Lists[3].Values)
            {
                TSubcatch subcatch = item as TSubcatch;
                if (subcatch != null && AppHelpers.EqualsIgnoreCaseTrimmed(subcatch.InfilModel, oldModel))
                {
                    subcatch.InfilModel = newModel;
                    if (!sameFamily) subcatch.LoadInfilDefaults(this);
                }
            }
        }
        /// <summary>
        /// Before comparing, keyword 3 is read as keyword 0 and keyword 4 as keyword 1. So keyword
        /// 3 against keyword 0 is one family, while keyword 3 against keyword 1 is not.
        /// </summary>
        private bool IsSameInfilFamily(string firstModel, string secondModel)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(firstModel, FieldCatalog.InfiltrationModelKeywords[3])) firstModel = FieldCatalog.InfiltrationModelKeywords[0];
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(firstModel, FieldCatalog.InfiltrationModelKeywords[4])) firstModel = FieldCatalog.InfiltrationModelKeywords[1];

            if (AppHelpers.EqualsIgnoreCaseTrimmed(secondModel, FieldCatalog.InfiltrationModelKeywords[3])) secondModel = FieldCatalog.InfiltrationModelKeywords[0];
            else if (AppHelpers.EqualsIgnoreCaseTrimmed(secondModel, FieldCatalog.InfiltrationModelKeywords[4])) secondModel = FieldCatalog.InfiltrationModelKeywords[1];

            return AppHelpers.EqualsIgnoreCaseTrimmed(firstModel, secondModel);
        }
        /// <summary>
        /// Maps each link id, ignoring case, to its list index 8 to 12. With skip2D and the mesh
        /// builder's bool_4 both true, conduits with "2D" in Data[4] are left out. An id present in
        /// several lists keeps the first list's index.
        /// </summary>
        internal override Dictionary<string, int> GetLinkIndex(bool skip2D = false)
        {
            Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            bool skip;
            for (int listIndex = 8; listIndex <= 12; listIndex++)
            {
                skip = false;
                if (skip2D && listIndex == 8) skip = AppContext.MainForm.GetMeshBuilder().bool_4;
                AddIndexEntries(listIndex, index, skip);
            }

            return index;
        }
        /// <summary>
        /// Same as GetLinkIndex for nodes in lists 4 to 7, where only list 4 can be filtered for 2D
        /// entries.
        /// </summary>
        internal override Dictionary<string, int> GetNodeIndex(bool skip2D = false)
        {
            Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            bool skip;
            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                skip = false;
                if (skip2D && listIndex == 4) skip = AppContext.MainForm.GetMeshBuilder().bool_4;
                AddIndexEntries(listIndex, index, skip);
            }
            return index;
        }
        /// <summary>
        /// Data[4] must equal "2D" exactly, case included, to be skipped; keys already present are
        /// not overwritten.
        /// </summary>
        internal void AddIndexEntries(int listIndex, Dictionary<string, int> index, bool skip2D)
        {
            foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
            {
                if (skip2D && entry.Value.Data[4] == "2D") continue;
                if (!index.ContainsKey(entry.Key)) index.Add(entry.Key, listIndex);
            }
        }
        /// <summary>
        /// Every subcatchment id maps to list 3, with a case-insensitive key comparison.
        /// </summary>
        internal override Dictionary<string, int> GetSubcatchIndex()
        {
            Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            int listIndex = 3;
            foreach (string id in Lists[3].Keys)
            {
                index.Add(id, listIndex);
            }
            return index;
        }
        /// <summary>
        /// Fixed list indexes for node and link kinds, matching the ranges IsNodeCategory and
        /// IsLinkCategory test.
        /// </summary>
        internal override int[] GetNodeListIndexes()
        {
            return new int[] { 4, 5, 6, 7 };
        }
        internal override int[] GetLinkListIndexes()
        {
            return new int[] { 8, 9, 10, 11, 12 };
        }
        public override bool IsOutfallType(int listIndex)
        {
            return listIndex == 9;
        }
        /// <summary>
        /// Copies one list's ids, in the list's enumeration order, into the combo box; an empty
        /// list adds nothing.
        /// </summary>
        internal void FillItemSink(ComboBoxWithDefaultText comboBox, int listIndex)
        {
            if (Lists[listIndex].Count > 0)
            {
                int position = 0;
                string[] ids = new string[Lists[listIndex].Count];
                foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                {
                    ids[position] = entry.Key;
                    position++;
                }

                comboBox.AddItems(ids);
            }
        }
        public TEntity FindEntity(int listIndex, string id)
        {
            if (String.IsNullOrEmpty(id)) return null;
            TEntity entity;
            Lists[listIndex].TryGetValue(id, out TObject item);
            if (item != null && item is TEntity) entity = (TEntity)item;
            else entity = null;
            return entity;
        }
        public override TLink FindLink(int listIndex, string id)
        {
            TLink link = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[listIndex].TryGetValue(id, out TObject item);
            if (item != null) link = (TLink)item;
            return link;
        }
        public override int CountNodes()
        {
            int count = 0;
            for (int listIndex = 0; listIndex < 37; listIndex++)
            {
                if (IsLinkCategory(listIndex)) count += Lists[listIndex].Count;
            }
            return count;
        }
        /// <summary>
        /// Uses the subcatchment prefix, restarting at 1 when restart is true. Ids are drawn until
        /// one is neither used per IsIdUsed nor found by IsIdOnMap. An IDincrement below 1 is first
        /// reset to 1.
        /// </summary>
        public override string GenerateSubcatchId(bool restart)
        {
            if (IDincrement <= 0) IDincrement = 1;
            if (restart) IDPrefix[3].NextID = 1;
            string id = IDPrefix[3].GetNextId(IDincrement);
            while (IsIdUsed(id) || IsIdOnMap(id))
            {
                id = IDPrefix[3].GetNextId(IDincrement);
            }
            return id;
        }
        /// <summary>
        /// The factor comes from the upper-cased flow-unit text. Under SI, FlowUnitValues[4] gives
        /// 1000 and [5] gives 86.4. Otherwise, [1] gives 448.8312 and [2] gives 0.6463. Any other
        /// text, or null, gives 1. The == test matches only if the catalog values are upper case.
        /// </summary>
        internal override float GetFlowUnitFactor()
        {
            float factor;
            string units = GetUnitSystemText()?.ToUpper();
            if (UnitSystem == FieldCatalog.TUnitSystem.SI)
            {
                if (units == FieldCatalog.FlowUnitValues[4]) factor = 1000f;
                else if (units == FieldCatalog.FlowUnitValues[5]) factor = 86.4f;
                else factor = 1f;
            }
            else
            {
                if (units == FieldCatalog.FlowUnitValues[1]) factor = 448.8312f;
                else if (units == FieldCatalog.FlowUnitValues[2]) factor = 0.6463f;
                else factor = 1f;
            }
            return factor;
        }
        /// <summary>
        /// Uses "Pattern" as the prefix when none is set. Numbering restarts at 1 on every call,
        /// and ids are drawn until one is not a key of list 23.
        /// </summary>
        public string GenerateNewPatternId()
        {
            string id;
            int listIndex = 23;
            if (String.IsNullOrEmpty(IDPrefix[23].Prefix)) IDPrefix[listIndex].Prefix = "Pattern";
            if (IDincrement <= 0) IDincrement = 1;
            IDPrefix[listIndex].NextID = 1;
            id = IDPrefix[listIndex].GetNextId(IDincrement);
            while (Lists[listIndex].ContainsKey(id)) id = IDPrefix[listIndex].GetNextId(IDincrement);
            return id;
        }
        /// <summary>
        /// Appends _1, _2 and so on until the name is free. With "Dry" and "Dry_1" taken, baseName
        /// "Dry" gives "Dry_2".
        /// </summary>
        public string MakeUniquePatternName(string baseName)
        {
            string name;
            int listIndex = 23;
            int suffix = 1;
            name = baseName;
            while (Lists[listIndex].ContainsKey(name))
            {
                name = baseName + "_" + suffix.ToString();
                suffix++;
            }
            return name;
        }
        /// <summary>
        /// Same scheme as GenerateNewPatternId, with "Transect" as the default prefix and list 24.
        /// </summary>
        public string GenerateNewTransectId()
        {
            string id;
            int listIndex = 24;
            if (String.IsNullOrEmpty(IDPrefix[24].Prefix)) IDPrefix[listIndex].Prefix = "Transect";
            if (IDincrement <= 0) IDincrement = 1;
            IDPrefix[listIndex].NextID = 1;
            id = IDPrefix[listIndex].GetNextId(IDincrement);
            while (Lists[listIndex].ContainsKey(id)) id = IDPrefix[listIndex].GetNextId(IDincrement);
            return id;
        }
        /// <summary>
        /// Copies the default subcatchment data and the default infiltration values into the
        /// subcatchment's arrays.
        /// </summary>
        internal void ApplyDefaultsToSubcatch(TSubcatch subcatch)
        {
            AppHelpers.CopyStringArray(DefProp[3].Data, subcatch.Data);
            AppHelpers.CopyStringArray(DefInfil.Data, subcatch.InfilData);
        }
        /// <summary>
        /// Two command entries always come first. When junctions plus subcatchments exceed 1000,
        /// only the StatusLabelSuffix entry follows. Otherwise the ids of lists 4 to 7 follow, plus
        /// subcatchments on request. Only lists 4 and 3 count toward the threshold.
        /// </summary>
        public string[] GetNodeIds(bool includeSubcatchments)
        {
            List<string> ids = new List<string> { FormMain.commandLabel, FormMain.commandEllipsisLabel };
            if (Lists[4].Count + Lists[3].Count > 1000) ids.Add(FormMain.StatusLabelSuffix());
            else
            {
                for (int listIndex = 4; listIndex <= 7; listIndex++)
                {
                    foreach (string id in Lists[listIndex].Keys)
                    {
                        ids.Add(id);
                    }
                }

                if (includeSubcatchments)
                {
                    foreach (string id in Lists[3].Keys)
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids.ToArray();
        }
        /// <summary>
        /// Same 1000 threshold as GetNodeIds, applied to subcatchments alone.
        /// </summary>
        public string[] GetSubcatchIds()
        {
            List<string> ids = new List<string> { FormMain.commandLabel, FormMain.commandEllipsisLabel };
            if (Lists[3].Count > 1000) ids.Add(FormMain.StatusLabelSuffix());
            else
            {
                foreach (string id in Lists[3].Keys)
                {
                    ids.Add(id);
                }
            }
            return ids.ToArray();
        }
        public TLanduse FindLanduse(string id)
        {
            TLanduse landuse = null;
            Lists[27].TryGetValue(id, out TObject item);
            if (item != null) landuse = (TLanduse)item;
            return landuse;
        }
        public TPollutant FindPollutant(string id)
        {
            TPollutant pollutant = null;
            Lists[26].TryGetValue(id, out TObject item);
            if (item != null) pollutant = (TPollutant)item;
            return pollutant;
        }
        public override int CountActiveItems()
        {
            int count = 0;
            for (int listIndex = 0; listIndex < 37; listIndex++)
            {
                if (IsNodeCategory(listIndex)) count += Lists[listIndex].Count;
            }
            return count;
        }
        internal TSubcatch FindSubcatchment(string id) => FindSubcatch(id);
        internal override TSubcatch FindSubcatch(string id)
        {
            TSubcatch subcatch = null;
            if (String.IsNullOrEmpty(id)) return null;
            Lists[3].TryGetValue(id, out TObject item);
            if (item != null) subcatch = (TSubcatch)item;
            return subcatch;
        }
        /// <summary>
        /// Resets climatology, sets each list's current item to 0, or -1 when the list is empty,
        /// and starts every prefix counter at IDincrement.
        /// </summary>
        private void InitializeCurrentItems()
        {
            Climatology.ResetDefaults();
            for (int listIndex = 0; listIndex < 37; listIndex++)
            {
                if (Lists[listIndex].Count == 0) CurrentItem[listIndex] = -1;
                else CurrentItem[listIndex] = 0;
                IDPrefix[listIndex].NextID = IDincrement;
            }
        }
        /// <summary>
        /// The category tests go by list index: curves are 14-21, nodes 4-7, links 8-12,
        /// subcatchments 3, data 2-28 and map layers 2-13.
        /// </summary>
        public bool IsCurveCategory(int listIndex)
        {
            bool result = false;
            if (listIndex >= 14 && listIndex <= 21) result = true;
            return result;
        }
        public bool CurveExists(string id)
        {
            for (int listIndex = 14; listIndex <= 21; listIndex++)
            {
                if (Lists[listIndex].ContainsKey(id)) return true;
            }
            return false;
        }
        public string GenerateCurveId(int listIndex)
        {
            if (String.IsNullOrEmpty(IDPrefix[listIndex].Prefix)) IDPrefix[listIndex].Prefix = "Curve";
            if (IDincrement <= 0) IDincrement = 1;
            IDPrefix[listIndex].NextID = 1;
            string id = IDPrefix[listIndex].GetNextId(IDincrement);
            while (CurveExists(id)) id = IDPrefix[listIndex].GetNextId(IDincrement);
            return id;
        }
        public override bool IsNodeCategory(int listIndex)
        {
            bool result = false;
            if (listIndex >= 4 && listIndex <= 7) result = true;
            return result;
        }
        public override bool IsReservedCategory(int listIndex)
        {
            return IsReservedRange(listIndex);
        }
        /// <summary>
        /// Static form of IsReservedCategory, true for indexes 1 to 4.
        /// </summary>
        public static bool IsReservedRange(int listIndex)
        {
            if (listIndex >= 1 && listIndex <= 4) return true;
            return false;
        }
        /// <summary>
        /// Turns the layer's index into a list index by adding 3, the reverse of TryGetLayerIndex,
        /// and tests whether that list holds links.
        /// </summary>
        internal override bool IsInletNameUsed(string layerName)
        {
            int layerIndex = AppContext.MainForm.GetLayerNameIndex(layerName);
            return this.IsLinkCategory(layerIndex + 3);
        }
        public override bool IsLinkCategory(int listIndex)
        {
            bool result = false;
            if (listIndex >= 8 && listIndex <= 12) result = true;
            return result;
        }
        public bool IsDataCategory(int listIndex)
        {
            bool result = false;
            if (listIndex >= 2 && listIndex <= 28) result = true;
            return result;
        }
        public bool IsSubcatchCategory(int listIndex)
        {
            bool result = false;
            if (listIndex == 3) result = true;
            return result;
        }
        public bool IsAnyMapCategory(int listIndex)
        {
            return IsNodeCategory(listIndex) || IsLinkCategory(listIndex) || IsSubcatchCategory(listIndex);
        }
        public bool IsMapLayerCategory(int listIndex)
        {
            bool result = false;
            if (listIndex >= 2 && listIndex <= 13) result = true;
            return result;
        }
        /// <summary>
        /// Sets Data[17] to maxDepth on every conduit whose Data[22] equals streetId exactly.
        /// </summary>
        public void UpdateLinkStreetField(string streetId, string maxDepth)
        {
            TLink link;
            foreach (KeyValuePair<string, TObject> entry in Lists[8])
            {
                link = (TLink)entry.Value;
                if (streetId == link.Data[22]) link.Data[17] = maxDepth;
            }
        }
        /// <summary>
        /// An id counts as used when it is a subcatchment key or appears in the map's name index 0.
        /// </summary>
        internal override bool IsIdUsed(string id)
        {
            if (Lists[3].ContainsKey(id)) return true;
            if (AppContext.MainForm.shapeNameIndexes[0].Contains(id)) return true;
            return false;
        }
        /// <summary>
        /// Checks link lists 8 to 12 and map name indexes 5 to 9, the same kinds shifted by 3.
        /// </summary>
        public override bool IsIdUsedAnywhere(string id)
        {
            for (int listIndex = 8; listIndex <= 12; listIndex++)
            {
                if (Lists[listIndex].ContainsKey(id)) return true;
            }
            for (int layerIndex = 5; layerIndex <= 9; layerIndex++)
            {
                if (AppContext.MainForm.shapeNameIndexes[layerIndex].Contains(id)) return true;
            }
            return false;
        }
        internal int CountCurveEntries()
        {
            int count = 0;
            for (int listIndex = 14; listIndex <= 21; listIndex++)
            {
                count += Lists[listIndex].Count;
            }
            return count;
        }
        /// <summary>
        /// Total LID units over all subcatchments; subcatchments without a LID list add nothing.
        /// </summary>
        internal int CountLidUnits()
        {
            int count = 0;
            foreach (TSubcatch subcatch in Lists[3].Values)
            {
                if (subcatch.LIDs != null) count += subcatch.LIDs.Count;
            }
            return count;
        }
        /// <summary>
        /// Counts conduits whose inlet exists and reports IsValid.
        /// </summary>
        internal int CountValidInlets()
        {
            int count = 0;
            foreach (TLink link in Lists[8].Values)
            {
                if (link.Inlet != null && link.Inlet.IsValid()) count++;
            }
            return count;
        }
        /// <summary>
        /// Builds the default infiltration line from DefInfil.Data[0] through PadField, then
        /// further values joined by single spaces. Model index 0 or 3 uses five values; other
        /// models use three. Empty or null values are written as "0", so Data [a, b, ""] for a
        /// three-value model yields a, b and 0.
        /// </summary>
        internal string BuildDefInfilString()
        {
            string result;
            char separator = ' ';
            int infilModel = Options.GetInfiltrationModelIndex();
            int valueCount = 3;
            if (infilModel == 0 || infilModel == 3) valueCount = 5;

            result = SwmmInputWriter.PadField(10, DefInfil.Data[0], 0, 0);
            for (int index = 1; index < valueCount; index++)
            {
                if (DefInfil.Data[index] != null && DefInfil.Data[index] != "")
                {
                    result = string.Concat(new string[] { result, separator.ToString(), SwmmInputWriter.PadField(10, DefInfil.Data[index], 0, 0) });
                }
                else
                {
                    result = string.Concat(new string[] { result, separator.ToString(), SwmmInputWriter.PadField(10, "0", 0, 0) });
                }
            }

            return result;
        }
        /// <summary>
        /// Asks only when some node has inflow tables. Choice 1 calls SetHasChanged(false) and sets
        /// DWFChanged. Choice 0 does the same and then calls AssignInflowNodeIds on every node in
        /// lists 4 to 7. Any other result sets IsCanceled.
        /// </summary>
        internal void ConfirmDwfChange()
        {
            if (HasNodesWithInflowTables())
            {
                int choice = AskDwfChangeAction();
                switch (choice)
                {
                    case 1:
                        SetHasChanged(false);
                        DWFChanged = true;
                        break;
                    case 0:

                        SetHasChanged(false);
                        DWFChanged = true;
                        foreach (KeyValuePair<string, TObject> entry in Lists[4])
                        {
                            ((TNode)entry.Value).AssignInflowNodeIds();
                        }
                        foreach (KeyValuePair<string, TObject> entry in Lists[5])
                        {
                            ((TNode)entry.Value).AssignInflowNodeIds();
                        }
                        foreach (KeyValuePair<string, TObject> entry in Lists[6])
                        {
                            ((TNode)entry.Value).AssignInflowNodeIds();
                        }
                        foreach (KeyValuePair<string, TObject> entry in Lists[7])
                        {
                            ((TNode)entry.Value).AssignInflowNodeIds();
                        }
                        break;
                    default:
                        IsCanceled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Offers two command buttons with ids 0 and 1, each with a localized title and detail
        /// text, and returns the ShowDialog result.
        /// </summary>
        private int AskDwfChangeAction()
        {
            TaskDialog dialog = new TaskDialog(null);
            string title = Localizer2.GetLocalizedString("9258");
            string text = Localizer2.GetLocalizedString("9259");
            dialog.AddButtonWithDetail(0, null, title, text);
            title = Localizer2.GetLocalizedString("9260");
            text = Localizer2.GetLocalizedString("9261");
            dialog.AddButtonWithDetail(1, null, title, text);
            title = Localizer2.GetLocalizedString("9262");
            text = Localizer2.GetLocalizedString("9263");
            dialog.ConfigureDialogWithDetails(FormMessage.DefaultCaption, title, text, Nevron.UI.WinForm.Controls.TaskDialogButtons.Yes, 2);
            return dialog.ShowDialog();
        }
        /// <summary>
        /// Returns LID controls of list 32 whose ProcessType equals processType; entries that are
        /// not TLID are skipped.
        /// </summary>
        internal List<LidSection.TLID> GetLidsByProcessType(int processType)
        {
            List<LidSection.TLID> lids = new List<LidSection.TLID>();
            foreach (KeyValuePair<string, TObject> entry in Lists[32])
            {
                TObject item = entry.Value;
                LidSection.TLID lid = item as LidSection.TLID;
                if (lid == null) continue;
                if (lid.ProcessType != processType) continue;
                lids.Add(lid);
            }
            return lids;
        }
        /// <summary>
        /// Stops at the first node in lists 4 to 7 that has inflow tables.
        /// </summary>
        private bool HasNodesWithInflowTables()
        {
            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                foreach (TObject item in Lists[listIndex].Values)
                {
                    TNode node = (TNode)item;
                    if (!node.HasInflowTables()) continue;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the node with this id in the list, creating a TNode for that list and adding it
        /// when the id is absent.
        /// </summary>
        internal override TBaseNode GetOrCreateNode(int listIndex, string id)
        {
            TNode node;
            Lists[listIndex].TryGetValue(id, out TObject item);
            if (item == null)
            {
                node = new TNode(listIndex) { ID = id };
                Lists[listIndex].Add(node.ID, node);
            }
            else node = (TNode)item;
            return node;
        }
        /// <summary>
        /// Resets node and subcatchment link state before links and subcatchments attach to nodes,
        /// so the linking starts from cleared state. Outfalls are tied to the subcatchments they
        /// name last.
        /// </summary>
        internal override void PrepareForRun()
        {
            ResetNodes();
            ResetSubcatchLinks();
            LinkAllNodes();
            LinkSubcatchments();
            AssignUpstreamOutfalls();
        }
        private void ResetNodes()
        {
            for (int listIndex = 4; listIndex <= 7; listIndex++)
            {
                foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                {
                    ((TNode)entry.Value).ResetState();
                }
            }
        }
        private void ResetSubcatchLinks()
        {
            foreach (KeyValuePair<string, TObject> entry in Lists[3])
            {
                ((TSubcatch)entry.Value).ResetLinks();
            }
        }
        private void LinkAllNodes()
        {
            for (int listIndex = 8; listIndex <= 12; listIndex++)
            {
                foreach (KeyValuePair<string, TObject> entry in Lists[listIndex])
                {
                    ((TLink)entry.Value).LinkNodes(this);
                }
            }
        }
        /// <summary>
        /// Each subcatchment links to its outlet and, when GetGWNode returns a node, is added to
        /// that node's routed subcatchments.
        /// </summary>
        private void LinkSubcatchments()
        {
            TSubcatch subcatch;
            foreach (KeyValuePair<string, TObject> entry in Lists[3])
            {
                subcatch = (TSubcatch)entry.Value;
                subcatch.LinkToOutfall(this);
                subcatch.GetGWNode(this)?.AddRoutedSubcatchment(subcatch);
            }
        }
        /// <summary>
        /// Outfall Data[9] names a subcatchment, whose USOutfall is set to that outfall; unknown or
        /// empty names are skipped.
        /// </summary>
        private void AssignUpstreamOutfalls()
        {
            string subcatchId;
            TSubcatch subcatch;
            foreach (TNode node in Lists[5].Values)
            {
                subcatchId = node.Data[9];
                if (String.IsNullOrEmpty(subcatchId)) continue;
                subcatch = this.FindSubcatch(subcatchId);
                if (subcatch != null) subcatch.USOutfall = node;
            }
        }
        /// <summary>
        /// Releases the visit marks on lists 3 to 12 that RunParallelUpdate created.
        /// </summary>
        internal void FinishItems()
        {
            for (int listIndex = 3; listIndex <= 12; listIndex++)
            {
                foreach (TObject item in Lists[listIndex].Values)
                {
                    item.ReleaseVisitMarks();
                }
            }
        }
        /// <summary>
        /// Every object in lists 3 to 12 resets its walk state before any object connects
        /// downstream, so no reset runs after another object has connected.
        /// </summary>
        internal override void InitializeObjects()
        {
            for (int listIndex = 3; listIndex <= 12; listIndex++)
            {
                foreach (TObject item in Lists[listIndex].Values)
                {
                    item.ResetWalkState();
                }
            }

            for (int listIndex = 3; listIndex <= 12; listIndex++)
            {
                foreach (TObject item in Lists[listIndex].Values)
                {
                    item.ConnectDownstream();
                }
            }
        }
        /// <summary>
        /// Sets the simulation period to a timeseries' span, with the date in Options.Data[3] as
        /// the reference for GetSeriesDateRange. The offsets move start and end in hours: a series
        /// from 0 h to 24 h with endOffsetHours 6 ends at 30 h. Returns false when no range is
        /// found or the end is not after the start.
        /// </summary>
        internal bool TrySetDateRangeFromSeries(TTimeseries timeseries, double endOffsetHours = 0, double startOffsetHours = 0)
        {
            DateTime startDate;
            AppHelpers.TryParseUsDateOut(Options.Data[3], out startDate);
            DateTime seriesStart = startDate;
            DateTime seriesEnd = startDate;

            if (FormOptionsEditor.GetSeriesDateRange(timeseries, startDate, ref seriesStart, ref seriesEnd))
            {
                seriesEnd = seriesEnd.AddHours(endOffsetHours);
                seriesStart = seriesStart.AddHours(startOffsetHours);
                if (seriesEnd <= seriesStart) return false;

                DisaggregationEngine.StormEvent range = new DisaggregationEngine.StormEvent { StartTime = seriesStart, EndTime = seriesEnd };
                ApplyDateRange(range, 0);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The report starts at the event start, while the simulation starts antecedentDays
        /// earlier; with 2 days, only the simulation start moves back two days. Both end at the
        /// event end.
        /// </summary>
        internal void ApplyDateRange(DisaggregationEngine.StormEvent range, double antecedentDays)
        {
            DateTime startDate = range.StartTime;
            SetReportStartDate(startDate);
            if (antecedentDays > 0) startDate = startDate.AddDays(-antecedentDays);
            SetStartDate(startDate);
            SetEndDate(range.EndTime);
        }
        /// <summary>
        /// Writes MM/dd/yyyy and HH:mm:ss in the invariant culture, so separators do not follow the
        /// user's locale. Start, report start and end use Options.Data 3-4, 5-6 and 7-8.
        /// </summary>
        internal void SetStartDate(DateTime date)
        {
            string dateFormat = "MM/dd/yyyy";
            string timeFormat = "HH:mm:ss";
            Options.Data[3] = date.ToString(dateFormat, CultureInfo.InvariantCulture);
            Options.Data[4] = date.ToString(timeFormat, CultureInfo.InvariantCulture);
            SetHasChanged(true);
        }
        internal void SetEndDate(DateTime date)
        {
            string dateFormat = "MM/dd/yyyy";
            string timeFormat = "HH:mm:ss";
            Options.Data[7] = date.ToString(dateFormat, CultureInfo.InvariantCulture);
            Options.Data[8] = date.ToString(timeFormat, CultureInfo.InvariantCulture);
            SetHasChanged(true);
        }
        internal void SetReportStartDate(DateTime date)
        {
            string dateFormat = "MM/dd/yyyy";
            string timeFormat = "HH:mm:ss";
            Options.Data[5] = date.ToString(dateFormat, CultureInfo.InvariantCulture);
            Options.Data[6] = date.ToString(timeFormat, CultureInfo.InvariantCulture);
            SetHasChanged(true);
        }
        /// <summary>
        /// Returns the series start plus offsetHours. When the id is not a timeseries, or its range
        /// cannot be found, error is set and the current time is returned.
        /// </summary>
        internal DateTime GetTimeseriesStartTime(string id, double offsetHours, out string error)
        {
            DateTime startTime = DateTime.Now;
            error = null;
            DateTime seriesStart, seriesEnd;

            Lists[22].TryGetValue(id, out TObject item);
            if (item is TTimeseries)
            {
                AppHelpers.TryParseUsDate(Options.Data[3], ref startTime);
                seriesStart = startTime;
                seriesEnd = startTime;
                if (FormOptionsEditor.GetSeriesDateRange((TTimeseries)item, startTime, ref seriesStart, ref seriesEnd))
                {
                    startTime = seriesStart.AddHours(offsetHours);
                }
                else error = String.Format(Localizer2.GetLocalizedString("1947"), id);
            }
            else error = String.Format(Localizer2.GetLocalizedString("6072"), id);
            return startTime;
        }
        /// <summary>
        /// Adds timeseries to list 22, asking before replacing an existing id unless replaceAll is
        /// set. Yes to all replaces this one and all later ones, No skips it, Cancel returns the
        /// count so far, and any other answer replaces. When replaceAll ends true and the realtime
        /// run manager's bool_9 is set, a summary of replaced and added names goes to its log.
        /// </summary>
        internal int ImportTimeseries(List<TTimeseries> seriesList, bool replaceAll, out string lastId)
        {
            TTimeseries series;
            DlgResult answer;
            int importedCount = 0;
            StringBuilder replacedNames = new System.Text.StringBuilder();
            int replacedCount = 0;
            StringBuilder addedNames = new System.Text.StringBuilder();
            int addedCount = 0;
            // Names are collected while the count is below 81, so at most 80 of each kind are
            // listed; from the 81st on, an ellipsis line is added.
            int listLimit = 81;
            lastId = null;
            for (int index = 0; index < seriesList.Count; index++)
            {
                series = seriesList[index];
                lastId = series.ID;
                if (Lists[22].ContainsKey(lastId))
                {
                    if (!replaceAll)
                    {
                        answer = FormMessage.ShowTextWithKindAndIcon(GigaChart.BuildErrorMessage(lastId), MessageButtons.const_6, MessageBoxIcon.Question);
                        if (answer == DlgResult.Yes2All) replaceAll = true;
                        else if (answer == DlgResult.No) continue;
                        else if (answer == DlgResult.Cancel) return importedCount;
                        Lists[22].Remove(lastId);
                    }
                    else Lists[22].Remove(lastId);

                    replacedCount++;
                    if (replacedCount < listLimit) AppendName(replacedNames, lastId, replacedCount);
                }
                else
                {
                    addedCount++;
                    if (addedCount < listLimit) AppendName(addedNames, lastId, addedCount);
                }
                Lists[22].Add(series.ID, series);
                importedCount++;
            }

            if (replaceAll && (replacedCount > 0 || addedCount > 0))
            {
                FormMain mainForm = AppContext.MainForm;

                if (mainForm != null && mainForm.GetRealtimeRunManager() != null && mainForm.GetRealtimeRunManager().bool_9)
                {
                    string message = Localizer2.GetLocalizedString("5276");
                    if (replacedCount > 0)
                    {
                        if (replacedCount >= listLimit) replacedNames.AppendLine("\r\n\t...");
                        message = message + String.Format(Localizer2.GetLocalizedString("5274"), replacedCount) + "\r\n" + replacedNames.ToString();
                    }
                    if (addedCount > 0)
                    {
                        if (addedCount >= listLimit) addedNames.AppendLine("\r\n\t...");
                        message = message + "\r\n" + String.Format(Localizer2.GetLocalizedString("5275"), addedCount) + "\r\n" + addedNames.ToString();
                    }

                    mainForm.GetRealtimeRunManager().WriteLog(message);
                }
            }

            return importedCount;
        }
        /// <summary>
        /// Puts a tab before each name and a line break after every eighth.
        /// </summary>
        private void AppendName(StringBuilder names, string name, int count)
        {
            names.Append("\t" + name);
            if (count % 8 == 0) names.AppendLine();
        }
        /// <summary>
        /// Adds raingages to list 2. For an existing id it asks, unless an earlier answer was Yes
        /// to all. Yes and Yes to all replace the old gage, and No keeps it. Any other answer logs
        /// and returns, so later gages are not added. Each outcome is logged when log is given.
        /// </summary>
        internal void ConfirmRaingageOverwrite(List<TRaingage> raingages, StringBuilder log)
        {
            string gageId;
            bool replaceAll = false;
            for (int index = 0; index < raingages.Count; index++)
            {
                gageId = raingages[index].ID;
                if (Lists[2].ContainsKey(gageId))
                {
                    if (replaceAll)
                    {
                        if (log != null) log.AppendLine(String.Format(Localizer2.GetLocalizedString("4519"), gageId));
                        Lists[2].Remove(gageId);
                    }
                    else
                    {
                        DlgResult answer = FormMessage.ShowTextWithKindAndIcon(String.Format(Localizer2.GetLocalizedString("4518"), gageId), MessageButtons.const_6, MessageBoxIcon.Question);
                        if (answer == DlgResult.Yes)
                        {
                            if (log != null) log.AppendLine(String.Format(Localizer2.GetLocalizedString("4519"), gageId));
                            Lists[2].Remove(gageId);
                        }
                        else if (answer == DlgResult.Yes2All)
                        {
                            replaceAll = true;
                            if (log != null) log.AppendLine(String.Format(Localizer2.GetLocalizedString("4519"), gageId));
                            Lists[2].Remove(gageId);
                        }
                        else if (answer == DlgResult.No)
                        {
                            if (log != null) log.AppendLine(String.Format(Localizer2.GetLocalizedString("4520"), gageId));
                            continue;
                        }
                        else
                        {
                            if (log != null) log.AppendLine(Localizer2.GetLocalizedString("4521"));
                            return;
                        }
                    }
                }
                else if (log != null) log.AppendLine(String.Format(Localizer2.GetLocalizedString("4522"), gageId));
                Lists[2].Add(gageId, raingages[index]);
            }
        }
        /// <summary>
        /// Collects paths of interface lines whose usage is "save", ignoring case, plus every
        /// non-empty LID output path.
        /// </summary>
        internal List<string> GetFilesToSave()
        {
            string filePath = null;
            List<string> files = new List<string>();
            for (int index = 0; index < IfaceFiles.Count; index++)
            {
                if (TryGetIfaceFilePath(IfaceFiles[index], ref filePath, "save")) files.Add(filePath);
            }

            foreach (TObject item in Lists[3].Values)
            {
                TSubcatch subcatch = item as TSubcatch;
                if (subcatch == null || subcatch.LIDs == null) continue;
                foreach (LidSection.TLIDUnit lidUnit in subcatch.LIDs)
                {
                    filePath = lidUnit.BuildOutputPath(null, null);
                    if (!String.IsNullOrEmpty(filePath)) files.Add(filePath);
                }
            }
            return files;
        }
        /// <summary>
        /// Lists existing data files. These are interface files of any usage, the climatology
        /// temperature file when TempDataSource is 2, Data[12] of raingages whose source is
        /// RaingageDataSource[1], and timeseries files. Missing files are left out.
        /// </summary>
        internal List<string> GetExistingDataFiles()
        {
            List<string> files = new List<string>();
            string filePath = null;
            for (int index = 0; index < IfaceFiles.Count; index++)
            {
                if (TryGetIfaceFilePath(IfaceFiles[index], ref filePath, null))
                {
                    if (File.Exists(filePath)) files.Add(filePath);
                }
            }

            if (Climatology.TempDataSource == 2 && !String.IsNullOrEmpty(Climatology.TempFile))
            {
                filePath = Climatology.TempFile;
                if (File.Exists(filePath)) files.Add(filePath);
            }

            foreach (TRaingage raingage in Lists[2].Values)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(raingage.Data[8], TRaingage.RaingageDataSource[1]))
                {
                    filePath = raingage.Data[12];
                    if (File.Exists(filePath)) files.Add(filePath);
                }
            }

            foreach (TTimeseries timeseries in Lists[22].Values)
            {
                if (!String.IsNullOrEmpty(timeseries.Filename) && File.Exists(timeseries.Filename)) files.Add(timeseries.Filename);
            }

            return files;
        }
        /// <summary>
        /// The line must split into exactly three fields. A null usage accepts any first field;
        /// otherwise the first field must match ignoring case. filePath is set only on success.
        /// </summary>
        private bool TryGetIfaceFilePath(string line, ref string filePath, string usage = null)
        {
            List<string> fields = new List<string>();
            int fieldCount = 0;
            AppHelpers.SplitQuotedFields(line, ref fields, ref fieldCount);
            if (fieldCount == 3)
            {
                if (usage == null || AppHelpers.EqualsIgnoreCaseTrimmed(usage, fields[0]))
                {
                    filePath = fields[2];
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Rebuilds a three-field line with the path quoted; any other line is returned unchanged.
        /// </summary>
        private string ReplaceIfaceFilePath(string line, string filePath)
        {
            List<string> fields = new List<string>();
            int fieldCount = 0;
            AppHelpers.SplitQuotedFields(line, ref fields, ref fieldCount);
            if (fieldCount != 3) return line;
            return String.Format("{0} {1} \"{2}\"", fields[0], fields[1], filePath);
        }
        /// <summary>
        /// Repoints data-file references to a file of the same name in primaryFolder or
        /// secondaryFolder when one exists, setting changed for each rewrite. LID units with a
        /// non-empty Data[7] get Data[8] = primaryFolder without a file check. changed is only ever
        /// set to true, never reset.
        /// </summary>
        internal void RelocateDataFiles(string primaryFolder, string secondaryFolder, ref bool changed)
        {
            string filePath, newPath;

            for (int index = 0; index < IfaceFiles.Count; index++)
            {
                filePath = IfaceFiles[index];
                // filePath is both the line being parsed and the ref output, so afterwards it
                // holds the parsed path.
                if (TryGetIfaceFilePath(filePath, ref filePath, null) && TryRelocateFile(filePath, out newPath, primaryFolder, secondaryFolder))
                {
                    filePath = ReplaceIfaceFilePath(IfaceFiles[index], newPath);
                    IfaceFiles[index] = filePath;
                    changed = true;
                }
            }

            if (Climatology.TempDataSource == 2 && !String.IsNullOrEmpty(Climatology.TempFile))
            {
                filePath = Climatology.TempFile;
                if (TryRelocateFile(filePath, out newPath, primaryFolder, secondaryFolder))
                {
                    Climatology.TempFile = newPath;
                    changed = true;
                }
            }

            foreach (TRaingage raingage in Lists[2].Values)
            {
                if (AppHelpers.EqualsIgnoreCaseTrimmed(raingage.Data[8], TRaingage.RaingageDataSource[1]))
                {
                    filePath = raingage.Data[12];
                    if (TryRelocateFile(filePath, out newPath, primaryFolder, secondaryFolder))
                    {
                        raingage.Data[12] = newPath;
                        changed = true;
                    }
                }
            }

            foreach (TTimeseries timeseries in Lists[22].Values)
            {
                if (!String.IsNullOrEmpty(timeseries.Filename) &&
                    TryRelocateFile(timeseries.Filename, out newPath, primaryFolder, secondaryFolder))
                {
                    timeseries.Filename = newPath;
                    changed = true;
                }
            }

            foreach (TObject item in Lists[3].Values)
            {
                TSubcatch subcatch = item as TSubcatch;
                if (subcatch == null || subcatch.LIDs == null) continue;
                foreach (LidSection.TLIDUnit lidUnit in subcatch.LIDs)
                {
                    if (!String.IsNullOrEmpty(lidUnit.Data[7])) lidUnit.Data[8] = primaryFolder;
                }
            }
        }
        /// <summary>
        /// Field indexes for the infiltration model currently selected in the options.
        /// </summary>
        internal int[] GetProcessIndexes()
        {
            return IndexSetHelper.GetInfiltrationModelFields(Options.GetInfiltrationModelIndex());
        }
        internal string[] GetRaingageIds()
        {
            List<string> ids = new List<string>();
            foreach (string id in Lists[2].Keys)
            {
                ids.Add(id);
            }
            return ids.ToArray();
        }
        /// <summary>
        /// Each transect in list 24 runs EnsureXAscending.
        /// </summary>
        internal void UpdateTransects()
        {
            foreach (TObject item in Lists[24].Values)
            {
                ((TTransect)item).EnsureXAscending();
            }
        }
        /// <summary>
        /// Each street recomputes MaxDepth before conduits naming it copy that depth, so they
        /// receive the new value.
        /// </summary>
        internal void UpdateStreets()
        {
            foreach (TStreet street in Lists[35].Values)
            {
                street.CalculateMaxDepth();
                this.UpdateLinkStreetField(street.ID, street.MaxDepth);
            }
        }
        /// <summary>
        /// For inlets with a non-empty Data[10]: when it is a key of list 17, Data[10] is cleared;
        /// otherwise Data[11] is cleared.
        /// </summary>
        internal void ClearInletReferences()
        {
            foreach (TObject item in Lists[36].Values)
            {
                TInlet inlet = item as TInlet;
                if (inlet != null && inlet.Data[10].Length > 0)
                {
                    if (Lists[17].ContainsKey(inlet.Data[10])) inlet.Data[10] = string.Empty;
                    else inlet.Data[11] = string.Empty;
                }
            }
        }
        /// <summary>
        /// Irregular conduits whose Data[22] names a transect get Data[17] set to that transect's
        /// MaxDepth rounded to 3 decimals, so 1.23456 becomes "1.235". ToString uses the current
        /// culture.
        /// </summary>
        internal void UpdateStreetMaxDepths()
        {
            string transectId;
            Dictionary<string, double> maxDepths = GetTransectMaxDepths();
            if (maxDepths != null && maxDepths.Count > 0)
            {
                foreach (TLink link in Lists[8].Values)
                {
                    if (link.IsIrregular())
                    {
                        transectId = link.Data[22];
                        if (!String.IsNullOrEmpty(transectId) && maxDepths.ContainsKey(transectId))
                        {
                            maxDepths.TryGetValue(transectId, out double depth);
                            link.Data[17] = Math.Round(depth, 3).ToString();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 3.28084 is feet per metre. For degree maps the length, in metres, is split along the
        /// angle, and each part is divided by the map's distance per degree. For example, 100 m at
        /// angle 0 with XperDeg 111195 m gives about 0.0009 degrees.
        /// </summary>
        internal double ConvertLengthToMapUnits(double angle, double length)
        {
            // Unit kinds other than the three cases return length unchanged.
            FieldCatalog.MapUnitKind mapUnits = MapDimension.Units;
            switch (mapUnits)
            {
                // An SI length on a const_0 map is multiplied by 3.28084 to give feet; a US length
                // passes through unchanged.
                case FieldCatalog.MapUnitKind.const_0:
                    if (UnitSystem == FieldCatalog.TUnitSystem.SI) length *= 3.28084;
                    break;
                // A US length on a const_1 map is divided by 3.28084 to give metres.
                case FieldCatalog.MapUnitKind.const_1:
                    if (UnitSystem == FieldCatalog.TUnitSystem.usUS) length /= 3.28084;
                    break;
                case FieldCatalog.MapUnitKind.const_2:
                    if (UnitSystem == FieldCatalog.TUnitSystem.usUS) length /= 3.28084;
                    // Math.Cos and Math.Sin take radians, so angle must be in radians.
                    double deltaX = length * Math.Cos(angle);
                    double deltaY = length * Math.Sin(angle);
                    deltaX /= MapDimension.XperDeg;
                    double degreesY = deltaY / MapDimension.YperDeg;
                    length = Math.Sqrt(degreesY * degreesY + deltaX * deltaX);
                    break;
            }
            return length;
        }
        /// <summary>
        /// Maps each transect id, ignoring case, to its MaxDepth. The first transect with a given
        /// id wins, and empty ids are skipped.
        /// </summary>
        private Dictionary<string, double> GetTransectMaxDepths()
        {
            Dictionary<string, double> maxDepths = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
            foreach (TTransect transect in Lists[24].Values)
            {
                if (!String.IsNullOrEmpty(transect.ID) && !maxDepths.ContainsKey(transect.ID)) maxDepths.Add(transect.ID, transect.MaxDepth);
            }
            return maxDepths;
        }
        /// <summary>
        /// Lists 2 and 14 to 36 that have cases get localized names, and the curve lists share one
        /// name. Other lists fall back to DisplayLabels at listIndex - 3, or null when that is out
        /// of range.
        /// </summary>
        internal override string GetLayerDisplayName(int listIndex)
        {
            string name = null;
            switch (listIndex)
            {
                case 2:
                    name = Localizer2.GetLocalizedString("2882");
                    break;
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                    name = Localizer2.GetLocalizedString("2655");
                    break;
                case 22:
                    name = Localizer2.GetLocalizedString("299");
                    break;
                case 23:
                    name = Localizer2.GetLocalizedString("2652");
                    break;
                case 24:
                    name = Localizer2.GetLocalizedString("1476");
                    break;
                case 25:
                    name = Localizer2.GetLocalizedString("2651");
                    break;
                case 26:
                    name = Localizer2.GetLocalizedString("4069");
                    break;
                case 27:
                    name = Localizer2.GetLocalizedString("9974");
                    break;
                case 28:
                    name = Localizer2.GetLocalizedString("6719");
                    break;
                case 31:
                    name = Localizer2.GetLocalizedString("2892");
                    break;
                case 32:
                    name = Localizer2.GetLocalizedString("8725");
                    break;
                case 35:
                    name = Localizer2.GetLocalizedString("4425");
                    break;
                case 36:
                    name = Localizer2.GetLocalizedString("1341");
                    break;
                default:
                    if (this.TryGetLayerIndex(listIndex, out int labelIndex)) name = AppConstants.DisplayLabels()[labelIndex];
                    break;
            }
            return name;
        }
        /// <summary>
        /// List 4 gives label 1; lists 0 to 2 give negative indexes and false.
        /// </summary>
        internal override bool TryGetLayerIndex(int listIndex, out int labelIndex)
        {
            labelIndex = listIndex - 3;
            return labelIndex >= 0 && labelIndex < AppConstants.DisplayLabels().Length;
        }
        /// <summary>
        /// Resets the report flags, copies the default options, and runs the simulation from today
        /// at 00:00:00 to tomorrow at 00:00:00. These dates are month/day/year without zero
        /// padding. When FormMain.IsRefreshing is true, FlowUnitValues[0], US units and map unit
        /// const_0 are chosen; otherwise FlowUnitValues[3], SI and const_1.
        /// </summary>
        internal void SetDefaultOptions()
        {
            ReportAllSub = true;
            ReportAllNodes = true;
            ReportAllLinks = true;
            AppHelpers.CopyStringArray(DefProp[1].Data, Options.Data);
            DateTime date = DateTime.Now;
            string str = date.Month + "/" + date.Day.ToString() + "/" + date.Year.ToString();
            Options.Data[3] = str;
            Options.Data[4] = "00:00:00";
            date = date.AddDays(1);
            str = date.Month + "/" + date.Day.ToString() + "/" + date.Year.ToString();
            Options.Data[7] = str;
            Options.Data[8] = "00:00:00";
            if (FormMain.IsRefreshing)
            {
                Options.Data[0] = FieldCatalog.FlowUnitValues[0];
                UnitSystem = FieldCatalog.TUnitSystem.usUS;
                MapDimension.SetMapUnits(FieldCatalog.MapUnitKind.const_0);
            }
            else
            {
                Options.Data[0] = FieldCatalog.FlowUnitValues[3];
                UnitSystem = FieldCatalog.TUnitSystem.SI;
                MapDimension.SetMapUnits(FieldCatalog.MapUnitKind.const_1);
            }
        }
        /// <summary>
        /// Copies the project by calling SwmmInputWriter.ShouldSkipLine with a temporary path and
        /// reading that file back with ProjectInputReader. The writer uses the open file's SWMM
        /// version, or SWMM5_2_4 without one. The copy then takes states from the current project.
        /// Any exception returns false.
        /// </summary>
        protected override bool TryLoadFromTempFile(out TBaseProject loadedProject)
        {
            string tempPath = Path.GetTempFileName();
            loadedProject = null;
            try
            {
                ProjectFile projectFile = AppContext.MainForm.gclass1_0;
                SwmmVersions.SwmmVersion version = projectFile == null ? SwmmVersions.SwmmVersion.SWMM5_2_4 : projectFile.swmmVersion;
                new SwmmInputWriter(this, version).ShouldSkipLine(tempPath);
                ProjectInputReader reader = new ProjectInputReader(AppContext.MainForm);
                reader.LoadFile(tempPath, null);
                loadedProject = reader.Project();

                TBaseProject currentProject = AppContext.MainForm.GetProject();
                if (currentProject == null) return false;

                loadedProject.TakeStatesFrom(currentProject);
                File.Delete(tempPath);
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Sorts lists 2 to 32 by id, skipping 13, 29, 30 and empty lists; errors go to the
        /// console.
        /// </summary>
        internal override void ProcessAllLists()
        {
            try
            {
                for (int listIndex = 2; listIndex <= 32; listIndex++)
                {
                    if (listIndex == 13 || listIndex == 29) continue;
                    if (listIndex != 30 && HasItems(listIndex)) SortListById(listIndex);
                }
            }
            catch (Exception exception) { Console.WriteLine(exception.Message); }
        }
        /// <summary>
        /// True as soon as any subcatchment has no vertices.
        /// </summary>
        internal bool HasSubcatchWithoutVertices()
        {
            foreach (TObject item in Lists[3].Values)
            {
                TSubcatch subcatch = item as TSubcatch;
                if (subcatch != null && subcatch.Vertices.Count == 0) return true;
            }
            return false;
        }
        /// <summary>
        /// FindInlet and FindStreet return null when the id is missing or the entry is of another
        /// type.
        /// </summary>
        internal TInlet FindInlet(string id)
        {
            Lists[36].TryGetValue(id, out TObject item);
            TInlet inlet;
            if (item is TInlet) inlet = item as TInlet;
            else inlet = null;
            return inlet;
        }
        internal TStreet FindStreet(string id)
        {
            Lists[35].TryGetValue(id, out TObject item);
            TStreet street;
            if (item is TStreet) street = item as TStreet;
            else street = null;
            return street;
        }
        /// <summary>
        /// Ids of inlets in list 36 for which MatchesGroup(inletType) holds.
        /// </summary>
        internal List<string> GetInletIds(int inletType)
        {
            List<string> ids = new List<string>();
            foreach (TInlet inlet in Lists[36].Values)
            {
                if (inlet.MatchesGroup(inletType)) ids.Add(inlet.ID);
            }
            return ids;
        }
        /// <summary>
        /// Replaces each entry that the Translations table renames, keeping the list's order and
        /// length.
        /// </summary>
        private static void ReplaceTranslatedNames(List<string> names, TranslationTables renames)
        {
            for (int index = 0; index < names.Count; index++)
            {
                if (renames.Translations.ContainsKey(names[index]))
                {
                    renames.Translations.TryGetValue(names[index], out string newName);
                    names[index] = newName;
                }
            }
        }
        /// <summary>
        /// Tries primaryFolder, then secondaryFolder, joined directly with the file name, so each
        /// folder must end with a separator. Returns true with newPath set when such a file exists.
        /// Otherwise newPath is the original path, and the result is true only when primaryFolder
        /// is empty or the original file exists. With primary "data/", "rain.dat" is looked for as
        /// "data/rain.dat".
        /// </summary>
        private static bool TryRelocateFile(string filePath, out string newPath, string primaryFolder, string secondaryFolder)
        {
            if (!String.IsNullOrEmpty(primaryFolder))
            {
                newPath = primaryFolder + Path.GetFileName(filePath);
                if (File.Exists(newPath)) return true;
            }

            if (!String.IsNullOrEmpty(secondaryFolder))
            {
                newPath = secondaryFolder + Path.GetFileName(filePath);
                if (File.Exists(newPath)) return true;
            }

            newPath = filePath;
            return String.IsNullOrEmpty(primaryFolder) || File.Exists(newPath);
        }
    }
}
