/*
 * Wraps one `TSubcatch` so that Python scripts can read and edit it as typed properties. Getters
 * read fixed slots of the subcatchment's string arrays (`Data`, `InfilData`, `GWData`,
 * `SeasonPatts`) and parse numbers with a zero fallback. Many setters written here validate
 * through `PyValidate`; when `IsCurrentProject` holds, they write to the map shape's attribute
 * field, store the string that `SetField` returns back on the `TSubcatch`, and then call
 * `Changed`. Land use and initial buildup are edited per key through two index properties. The
 * dictionaries of buildups, coverages and LID usages are rebuilt on every read.
 */
using System;
using PCSWMM;
using TatukGIS.NDK;
using IronPython.Runtime;
using System.Collections.Generic;
using System.Linq;


namespace PCSWMM.Scripts
{
    public class PySubcatchment : PyVisualObject
    {
        /// <summary>
        /// Each read builds a new dictionary of parsed floats, so editing the returned dictionary
        /// does not change the subcatchment.
        /// </summary>
        public PythonDictionary InitBuildups
        {
            get 
            {
                return getInitBuildups();
            }
        }

        public PythonDictionary Landuses 
        {
            get 
            {
                return getLanduseCoverages();
            }
        }

        /// <summary>
        /// Maps each LID name to one PyLIDUsage, or to a list of them when the subcatchment holds
        /// that LID more than once.
        /// </summary>
        public PythonDictionary LIDUsages
        {
            get 
            {
                return getLIDUsages();
            }
        }
        
        /// <summary>
        /// Throws through PyValidate when the LID name is not defined in the project this wrapper
        /// was built with.
        /// </summary>
        internal void CheckLID(string name)
        {
            PyValidate.CheckLID(name, project);
        }
        

        /// <summary>
        /// Project used for name checks and SWMM version lookup; checkLanduse skips its check when
        /// this is null.
        /// </summary>
        private TProject project;
        /// <summary>
        /// Backing subcatchment whose data arrays every property below reads and writes.
        /// </summary>
        private TSubcatch aSub;
        
        internal PySubcatchment(TSubcatch aSub, TProject project)
            : base(aSub, project)

        {
            this.project = project;
            this.aSub = aSub;

            // Each index property is built from a private getter/setter pair, so keyed reads and
            // writes pass through the pollutant or land-use checks below.
            InitialBuildup = new IndexProperty<string, object>(getBuildup, setBuildup);
            Landuse = new IndexProperty<string, object>(getLanduse, setLanduse);
         }
        
        public IndexProperty<string, object> Landuse;

        private object getLanduse(string landuse)
        {
            // Stays 0 when the land use exists in the project but this subcatchment has no
            // coverage for it; an unknown land use throws before that.
            double value = 0;

            checkLanduse(landuse, project);

            TSubcatch.TCoverage aCover;
            if (aSub.TryGetLandUse(landuse, out aCover))
            {
                // Percent is held as text, and text that does not parse also reads as 0.
                value = AppHelpers.ParseDoubleOrZero(aCover.Percent);
            }
            return value;
        }

        private void checkLanduse(string landuse, TProject project)
        {
            // Throws only when a project is present and list 27 lacks the name as a key; with a
            // null project every name passes.
            if (project != null && !project.Lists[27].ContainsKey(landuse))
                throw new Exception(string.Format("Landuse '{0}' does not exist.", landuse));
        }

        private void setLanduse(string landuse, object percent)
        {
            checkLanduse(landuse, project);
            PyValidate.CheckPercent(percent);


            // For the current project, the land use's map field, if one exists, is written first,
            // and its returned string replaces percent, so the shape and aSub hold the same text.
            // Without a field, the raw value is stored.
            if (IsCurrentProject)
            {
                var gf = AppContext.MainForm?.MapData.GetLanduseField(landuse);

                if (gf != null)
                    percent = PyValidate.SetField(aSub?.GetShape(), gf.GetFieldName(), percent);
            }

            aSub.SetLandUse(landuse, percent);
        }
        
        #region Pollutants        

        public IndexProperty<string, object> InitialBuildup;

        private object getBuildup(string pollutant)
        {
            double value = 0;
            // An unknown pollutant throws here; a known pollutant with no loading on this
            // subcatchment reads as 0.
            PyValidate.CheckPollutant(pollutant, project);

            TSubcatch.TLoadings aCover;
            if (aSub.TryGetLoading(pollutant, out aCover))
            {
                value = AppHelpers.ParseDoubleOrZero(aCover.Loadings);
            }
            return value;
        }

        private void setBuildup(string pollutant, object loading)
        {
            PyValidate.CheckPollutant(pollutant, project);
            PyValidate.CheckNumber(loading);
                        
            // Same order as setLanduse: write the shape field when one exists, then store the
            // returned value on aSub.
            if (IsCurrentProject)            
            {
                var gf = AppContext.MainForm?.MapData.GetPollutantField(pollutant);
           
                if (gf != null)
                    loading = PyValidate.SetField(aSub?.GetShape(), gf.GetFieldName(), loading);
            }

            aSub.SetLoading(pollutant, loading);
        }

              

        #endregion //Pollutants

        #region Properties


        public string RainGage
        {
            // Data is the subcatchment's string record. Each property here reads one fixed slot,
            // and numeric getters parse with a zero fallback, so a blank or non-numeric slot reads
            // as 0.
            get { return aSub.Data[5]; }
            set { SetNameField(FieldCatalog.SubcatchmentFields(), 5, value); }
        }

        public string Outlet
        {
            get { return aSub.Data[6]; }
            set { SetNameField(FieldCatalog.SubcatchmentFields(), 6, value); }
        }

        public object Area
        {
            set { SetValueField(FieldCatalog.SubcatchmentFields(), 7, value); }
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[7]); }
        }

        public object ImpervPercent
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[10]); }
            set { SetPercentField(FieldCatalog.SubcatchmentFields(), 10, value); }
        }

        public object Width
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[8]); }
            set { SetValueField(FieldCatalog.SubcatchmentFields(), 8, value); }
        }

        public object FlowLength
        {
            get
            {
                TGIS_Shape data;
                // FlowLength lives only in the map shape's Length attribute, not in Data. Outside
                // the current project both accessors throw, and inside it the getter returns null
                // when the subcatchment has no shape.
                if (IsCurrentProject)
                {
                    if ((data = aSub?.GetShape()) == null)
                        return null;
                }
                else
                    throw new Exception("FlowLength is not a valid PySWMMInputFile property.");

                return data.GetField("Length");
            }
            set
            {
                TGIS_Shape data;
                if (IsCurrentProject)
                    data = aSub?.GetShape();
                else
                    throw new Exception("FlowLength is not a valid PySWMMInputFile property.");
                                
                // The value returned by CheckNumber is what is written. Only the shape is updated,
                // not aSub.Data, and Changed still flags the edit.
                PyValidate.SetField(data, "Length", PyValidate.CheckNumber(value));               
               
                Changed();
            }
        }

        public object Slope
        {
            set
            {
                // The check runs before any write, so a rejected slope leaves both the shape and
                // Data[9] untouched; zero passes as non-negative.
                if (!ShapeAttributeValidator.IsNonNegative(value)) { throw new Exception("Invalid slope: " + value); }
                string @string;

                if (IsCurrentProject)
                {
                    // Data[9] gets the shape write's returned string. Outside the current project
                    // it gets the raw text, and a null value stays null.
                    @string = PyValidate.SetField(aSub?.GetShape(), "Slope", value);
                }

                else
                    @string = value?.ToString();

                aSub.Data[9] = @string;
                Changed();
            }
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[9]); }
        }

        public object CurbLength
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[18]); }
            set { SetValueField(FieldCatalog.SubcatchmentFields(), 18, value); }
        }

        public string SnowPack
        {
            get { return aSub.Data[22]; }
            set { SetNameField(FieldCatalog.SubcatchmentFields(), 22, value); }
        }

        public string NPervPattern
        {
            get { return aSub.Data[19]; }
            set { SetNameField(FieldCatalog.SubcatchmentFields(), 19, value); }
        }

        public string DStoragePattern
        {
            get { return aSub.Data[20]; }
            set { SetNameField(FieldCatalog.SubcatchmentFields(), 20, value); }
        }

        public string InfilPattern
        {
            get { return aSub.Data[21]; }
            set { SetNameField(FieldCatalog.SubcatchmentFields(), 21, value); }
        }

        public object ImpervN
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[11]); }
            set { SetValueField(FieldCatalog.SubcatchmentFields(), 11, value); }
        }

        public object PervN
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[12]); }
            set { SetValueField(FieldCatalog.SubcatchmentFields(), 12, value); }
        }

        public object ImpervDStorage
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[13]); }
            set { SetValueField(FieldCatalog.SubcatchmentFields(), 13, value); }
        }

        public object PervDStorage
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[14]); }
            set { SetValueField(FieldCatalog.SubcatchmentFields(), 14, value); }
        }

        public object ZeroImpervPercent
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[15]); }
            set { SetPercentField(FieldCatalog.SubcatchmentFields(), 15, value); }
        }

        public string Routing
        {
            get { return aSub.Data[16]; }
            set { SetListField(FieldCatalog.SubcatchmentFields(), 16, FieldCatalog.RoutingOptions, value); }
        }

        public object PercentRouted
        {
            get { return AppHelpers.ParseDoubleOrZero(aSub.Data[17]); }
            set { SetPercentField(FieldCatalog.SubcatchmentFields(), 17, value); }
        }

        #endregion //Properties


        #region Infiltration

        
        public object SuctionHead 
        {
            // Infiltration attributes are catalog indices 25 to 33, translated to an InfilData
            // slot by TryGetInfilIndex.
            get { return getInfilProperty(30); }
            set { setInfilField(30, value); }
        }
        
        public object Conductivity 
        {
            get { return getInfilProperty(31); }
            set { setInfilField(31, value); }
        }
        
        public object InitialDeficit 
        {
            get { return getInfilProperty(32); }
            set { setInfilField(32, value); }
        }
        
        public object MaxInfilRate 
        {
            get { return getInfilProperty(25); }
            set { setInfilField(25, value); }
        }

       public object MinInfilRate
       {
           get { return getInfilProperty(26); }
           set { setInfilField(26, value); }
       }
       
       public object DecayConst 
       {
            get { return getInfilProperty(27); }
            set { setInfilField(27, value); }
        }
       
       public object DryingTime 
       {
            get { return getInfilProperty(28); }
            set { setInfilField(28, value); }
        }
       
        public object MaxInfilVol 
        {
            get { return getInfilProperty(29);}
            set { setInfilField(29, value); }
        }
        
       public object CurveNumber 
       {
            get { return getInfilProperty(33); }
            set { setInfilField(33, value); }
        }

       private double getInfilProperty(int attr_Index)
        {
            int field_Index;
            // An attribute with no InfilData slot reads as 0, whereas setInfilField throws for the
            // same case.
            if (!aSub.TryGetInfilIndex(attr_Index, out field_Index)) { 
                return 0; 
            }
            return AppHelpers.ParseDoubleOrZero(aSub.InfilData[field_Index]);
        }

        private void setInfilField(int attr_Index, object value)
        {
            int field_Index;
            if (!aSub.TryGetInfilIndex(attr_Index, out field_Index))
            {
                // The slot lookup is checked before the number, so an unmapped attribute reports
                // the parameter error even when the value is also invalid.
                throw new Exception(getInfilErrMsg(attr_Index));
            }
            PyValidate.CheckNumber(value);

            string sv;

            if (IsCurrentProject)
            {
                // The shape field name comes from the subcatchment field catalog at the same
                // attribute index.
                var s = FieldCatalog.SubcatchmentFields()[attr_Index].FieldName;
                
                sv = PyValidate.SetField(aSub.GetShape(), s, value);
            }

            else
            {
                sv = value?.ToString();
            }
            aSub.InfilData[field_Index] = sv;
            Changed();
        }

        private string getInfilErrMsg(int attr_Index)
        {
            string s = "Invalid infiltration parameter";
            // Only indices 25 to 33 get a colon and the field caption; any other index, for
            // example 40, gets the bare message with a sentence end.
            if (attr_Index >= 25 && attr_Index <= 33)
            {
                s += AppConstants.ColonSeparator() + FieldCatalog.SubcatchmentFields()[attr_Index].Caption;
            }
            else
            {
                s += AppConstants.SentenceEnd();
            }
            return s;
        }
        #endregion //infiltration

        #region GroundWater

        public string ModelGW {
            get
            {
                // In the current project the answer is the shape's GrndWater field text. Otherwise
                // HasGroundWater picks FooterLabel when true and NoteLabel when false.
                if (IsCurrentProject)
                {
                    return AppHelpers.GetShapeFieldString(aSub?.GetShape(), "GrndWater");
                }

                return aSub.HasGroundWater ? AppConstants.FooterLabel : AppConstants.NoteLabel;
              
            }
            set {
                // The value must be one of FieldCatalog.PollutantUnitValues. The checked value is
                // written only to the shape, and only for the current project.
                string value2 = PyValidate.CheckList(FieldCatalog.PollutantUnitValues, value, null);
                if (IsCurrentProject)
                {
                    PyValidate.SetField(aSub?.GetShape(), "GrndWater", value2);
                }
            }
        }
        public string GWAquifer
        {
            get
            {
                return aSub.Aquifer;
            }
            set
            {
                // The name is checked before assignment, so an invalid name leaves Aquifer
                // unchanged; the shape field is catalog entry 35.
                PyValidate.CheckName(value);
                aSub.Aquifer = value;
                if (IsCurrentProject)
                {
                    PyValidate.SetField(aSub?.GetShape(), FieldCatalog.SubcatchmentFields()[35].FieldName, value);
                }
                Changed();
            }
        }
        public string GWReceiveNode
        {
            get
            {
                return aSub.GWNode;
            }
            set
            {
                // As with GWAquifer, the name is checked before assignment; the shape field is
                // catalog entry 36.
                PyValidate.CheckName(value);
                aSub.GWNode = value;
                if (IsCurrentProject)
                {
                    PyValidate.SetField(aSub?.GetShape(), FieldCatalog.SubcatchmentFields()[36].FieldName, value);
                }
                Changed();
            }
        }

        public object GWSurfaceElev 
        {
            // Groundwater numbers use catalog indices 37 to 47, and each maps to GWData slot index
            // minus 35, so 37 maps to slot 2.
            get { return getGWProperty(37); }
            set { setGWProperty(37, value); }
        }

        public object GWA1 
        {
            get { return getGWProperty(38); }
            set { setGWProperty(38, value); }
        }

        public object GWB1
        {
            get { return getGWProperty(39); }
            set { setGWProperty(39, value); }
        }

        public object GWA2
        {
            get { return getGWProperty(40); }
            set { setGWProperty(40, value); }
        }

        public object GWB2 
        {
            get { return getGWProperty(41); }
            set { setGWProperty(41, value); }
        }

        public object GWA3 
        {
            get { return getGWProperty(42); }
            set { setGWProperty(42, value); }
        }

        public object GWSurfaceWaterDepth 
        {
            get { return getGWProperty(43); }
            set { setGWProperty(43, value); }
        }

        public object GWThresholdWaterElev 
        {
            get { return getGWProperty(44); }
            set { setGWProperty(44, value); }
        }

        public object GWBottomElev 
        {
            get { return getGWProperty(45); }
            set { setGWProperty(45, value); }
        }

        public object GWInitialWaterElev 
        {
            get { return getGWProperty(46); }
            set { setGWProperty(46, value); }
        }

        public object GWInitialMoistureFrac 
        {
            get { return getGWProperty(47); }
            set { setGWProperty(47, value); }
        }

        private double getGWProperty(int attr_Index)
        {
            checkGWIndex(attr_Index);
            attr_Index -= 35;
            if (attr_Index < aSub.GWData.Length)
            {
                // A "*" entry reads as -99 rather than being parsed.
                if (aSub.GWData[attr_Index] == "*")
                {
                    return -99;
                }
                return AppHelpers.ParseDoubleOrZero(aSub.GWData[attr_Index]);
            }
            // Past the end of GWData, slots 9 and above read as -99 and lower slots as 0. Example:
            // index 44 gives slot 9 and -99; index 40 with a five-entry array gives slot 5 and 0.
            if (attr_Index >= 9)
            {
                return -99;
            }
            return 0;
        }

        private void setGWProperty(int attr_Index, object value)
        {
            checkGWIndex(attr_Index);
            PyValidate.CheckNumber(value);
            string s;
            if (IsCurrentProject)
            {
                var s2 = FieldCatalog.SubcatchmentFields()[attr_Index].FieldName;
                s = PyValidate.SetField(aSub.GetShape(), s2, value);
            }
            else s = value.ToString();

            // No length check is made here, so GWData must already reach slot attr_Index minus 35,
            // or the assignment throws IndexOutOfRangeException.
            attr_Index -= 35;
            aSub.GWData[attr_Index] = s;
            Changed();
        }

        private void checkGWIndex(int attr_Index)
        {
            // Accepts 37 to 47 inclusive; indices 35 and 36 are rejected here because GWAquifer
            // and GWReceiveNode store those values on their own properties.
            if (attr_Index < 37 || attr_Index > 47) 
            {                           
                throw new Exception(getGWErrMsg(attr_Index));
            }
        }

        private string getGWErrMsg(int attr_Index) 
        {
            string s = "Invalid groundwater parameter";
            // Unlike getInfilErrMsg, the bound is the catalog length, so any index inside the
            // catalog gets its caption in the message.
            if (attr_Index < FieldCatalog.SubcatchmentFields().Length)
            {
                s += AppConstants.ColonSeparator() + FieldCatalog.SubcatchmentFields()[attr_Index].Caption;
            }
            else
            {
                s += AppConstants.SentenceEnd();
            }
            return s;
        }
        
        public string GWLateralFlowEq 
        {
            get
            {
                return aSub.GwLatFlowEqn;
            }
            set
            {
                // The equation text is stored without validation and mirrored to catalog field 48
                // in the current project.
                aSub.GwLatFlowEqn = value;
                if (IsCurrentProject)
                {
                    PyValidate.SetField(aSub?.GetShape(), FieldCatalog.SubcatchmentFields()[48].FieldName, value);
                }
                Changed();
            }
        }

        public string GWDeepFlowEq 
        {
            get
            {
                return aSub.GwDeepFlowEqn;
            }
            set
            {
                // Stored without validation and mirrored to catalog field 49 in the current
                // project.
                aSub.GwDeepFlowEqn = value;
                if (IsCurrentProject)
                {
                    PyValidate.SetField(aSub?.GetShape(), FieldCatalog.SubcatchmentFields()[49].FieldName, value);
                }
                Changed();
            }
        }

        #endregion //GroundWater

        #region Hydrology

        public string InfilModel 
        {
            get
            {
                return aSub.InfilModel;
            }
            set 
            {
                // The list check runs before the version check; a project that resolves below
                // 51015.0 throws before either the shape or aSub changes. The checked value2 is
                // what gets stored.
                string value2 = PyValidate.CheckList(FieldCatalog.InfiltrationModels, value, null);
                if (SwmmVersions.ToVersionNumber(SwmmInputWriter.ResolveSwmmVersion(project)) < 51015.0)
                {
                    throw new Exception("Cannot edit infiltration method: apply to SWMM5.1.015 or later.");
                }
                if (IsCurrentProject)
                {
                    PyValidate.SetField(aSub?.GetShape(), FieldCatalog.InfilModelField.FieldName, value2);
                }

                aSub.InfilModel = value2;
                Changed();
            }
        }

        public string NPervPattern2 
        {
            get
            {
                // SeasonPatts slots 0 to 7 pair by position with SeasonalPatterns.Patterns(),
                // which supplies each slot's shape field name.
                return aSub.SeasonPatts[0];
            }
            set 
            {
                setSeasonalProperty(0, value);
            }
        }

        public string DStoragePervPattern
        {
            set
            {
                setSeasonalProperty(1, value);
            }

            get
            {
                return aSub.SeasonPatts[1];
            }
        }

        public string SuctionHeadPattern
        {
            set
            {
                setSeasonalProperty(2, value);
            }

            get
            {
                return aSub.SeasonPatts[2];
            }
        }

        public string ConductivityPattern
        {
            set
            {
                setSeasonalProperty(3, value);
            }

            get
            {
                return aSub.SeasonPatts[3];
            }
        }

        public string InitialDeficitPattern
        {
            set
            {
                setSeasonalProperty(4, value);
            }

            get
            {
                return aSub.SeasonPatts[4];
            }
        }
       
        public string MaxInfilRatePattern
        {
            get
            {
                return aSub.SeasonPatts[5];
            }
            set
            {
                setSeasonalProperty(5, value);
            }
        }

        public string MinInfilRatePattern
        {
            get
            {
                return aSub.SeasonPatts[6];
            }

            set
            {
                setSeasonalProperty(6, value);
            }
        }

        public string DecayPattern
        {
            get
            {
                return aSub.SeasonPatts[7];
            }
            set
            {
                setSeasonalProperty(7, value);
            }
        }

        private void setSeasonalProperty(int attr_Index, string value)
        {
            PyValidate.CheckName(value);
            string s;
            if (IsCurrentProject)
            {
                var attr_ = SeasonalPatterns.Patterns()[attr_Index].FieldName;
                s = PyValidate.SetField(aSub.GetShape(), attr_, value);
            }
            else s = value?.ToString();
            // Holds the shape write's returned string, or the raw name outside the current
            // project.
            aSub.SeasonPatts[attr_Index] = s;
            Changed();
        }

        #endregion

        private PythonDictionary getInitBuildups()
        {
            PythonDictionary initBuildups = new PythonDictionaryExt();
            aSub.Loadings.ToList().ForEach(delegate(TSubcatch.TLoadings loading)
            {
                initBuildups.Add(loading.PollutName, AppHelpers.ParseFloatOrZero(loading.Loadings));
            });
            return initBuildups;
        }

        private PythonDictionary getLanduseCoverages()
        {
            PythonDictionary landusecoverages = new PythonDictionaryExt();
            aSub.LandUses.ToList().ForEach(delegate(TSubcatch.TCoverage cover)
            {
                landusecoverages.Add(cover.landuseName, AppHelpers.ParseFloatOrZero(cover.Percent));
            });
            return landusecoverages;
        }

        private PythonDictionary getLIDUsages()
        {

            PythonDictionary retval = new PythonDictionaryExt();

            // The first usage of an ID is stored alone, a second turns the entry into a two-item
            // list, and later ones are appended. IDs A, B, A, A give A a list of three and B a
            // single usage.
            foreach (var usage in aSub.LIDs)
            {
                PyLIDUsage py = new PyLIDUsage(this, usage);

                if (retval.Contains(usage.ID))
                {
                    PyLIDUsage p = retval[usage.ID] as PyLIDUsage;
                    if (p != null)
                    {
                        var plist = new List<PyLIDUsage>();
                        plist.Add(p);
                        plist.Add(py);
                        retval[usage.ID] = plist;
                    }
                    else
                    {
                        List<PyLIDUsage> pyUsages = retval[usage.ID] as List<PyLIDUsage>;

                        if (pyUsages != null)
                        {
                            pyUsages.Add(py);                       
                        }
                        else 
                        {
                            // If the existing entry is neither a usage nor a list, it is replaced
                            // by the current usage.
                            retval[usage.ID] = py;
                        }
                    }
                }
                else
                {
                    retval.Add(usage.ID, py);
                }
            }

            return retval;
        }

        #region Crud

        public PyLIDUsage add_lid_usage(string LIDName)
        {
            // Validation comes first, so an unknown LID adds nothing to the list.
            PyValidate.CheckLID(LIDName, project);

             var lidUsage = new LidSection.TLIDUnit(LIDName, this.aSub);

             this.aSub.LIDs.Add(lidUsage);

             if (IsCurrentProject)
             {
                 // For the current project, the shape's LID fields are refreshed after the list
                 // changes.
                 aSub.UpdateLidFields();
             }
            
            Changed();
            
            return new PyLIDUsage(this, lidUsage);
        }

        /// <summary>
        /// This method is a bit misnomer. Because there can be many LID types
        /// placed in a subcatchment, this method actually removes all
        /// usages of that LID (many LIDProcs of that one type).
        /// </summary>
        public void delete_lid_usage(string LIDName)
        {
            for (int i = 0; i < this.aSub.LIDs.Count; i++ )
            {
                // Names match case-insensitively after trimming. The decrement makes the element
                // shifted into slot i be checked next, so adjacent matches are all removed, and no
                // match leaves the subcatchment unchanged.
                if (AppHelpers.EqualsIgnoreCaseTrimmed(aSub.LIDs[i].ID, LIDName))
                {
                    aSub.LIDs.RemoveAt(i);
                    i--;

                    if (IsCurrentProject)
                    {
                        aSub.UpdateLidFields();
                    }

                    Changed();
                }
            }
        }

        public void clear_lid_usages()
        {
            // The LID list is emptied before the shape fields are refreshed, so the refresh sees
            // no usages.
            aSub.LIDs.Clear();

            if (IsCurrentProject)
            {
                aSub.UpdateLidFields();
            }

            Changed();
        }
               
        #endregion //crud
    }
}
