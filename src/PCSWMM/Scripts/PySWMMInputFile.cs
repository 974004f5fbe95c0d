/*
 * Exposes a SWMM project to IronPython scripts as one object. Read-only properties rebuild Python
 * dictionaries of wrapped model objects from the project's numbered Lists, and add_ and delete_
 * methods create or remove entries through AddObject, DeleteObject or direct list access. The
 * project open in the main window is treated differently in several places: its version cannot be
 * changed, the street and inlet version gates apply only to it, and prepare_run saves it on the UI
 * thread first. prepare_run works on a copy of the project, gathers output paths, writes a
 * temporary input file with its data files, and can copy or zip them into a destination folder.
 * Each simulation-control member builds a script command object and runs it against the project.
 */
using IronPython.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PCSWMM.Scripts
{
    public class PySWMMInputFile : PyBaseProject
    {

        /// <summary>
        /// The wrapped project. It may be null: the dictionary getters guard against that with null
        /// checks.
        /// </summary>
        TProject project;
        public readonly PySWMMOption Options;
        public readonly PyClimatology Climatology;
        /// <summary>
        /// A single status object is created in the constructor. RunStatus refreshes it from the
        /// report file each time before returning it.
        /// </summary>
        PySWMMRunStatus status;

        // Note: only public interfaces are exposed to scripts.
        // C# codes shall not depend on these interfaces because
        // they can be changed in the future.

        internal SwmmVersions.SwmmVersion SWMM5Version => SwmmInputWriter.ResolveSwmmVersion(project);
        public string Version
        {
            get => FormMain.GetSwmmVersionText(SWMM5Version);
            set
            {
                SwmmVersions.SwmmVersion version;
                bool isValid;
                // TrimLeadingChars strips leading characters before parsing. An unparseable value
                // throws, and the message carries the original text.
                version = SwmmVersions.ParseVersion(TrimLeadingChars(value), out isValid);
                if (!isValid)
                    throw new Exception("Invalid SWMM5 version: " + value);

                // A null project or an unchanged version makes the setter do nothing. Only a real
                // change reaches SetSWMMVersion, and that change is refused for the project open
                // in the main window.
                if ((project != null) && (project.SWMM5Version != version))
                {
                    if (project == AppContext.MainForm.GetProject())
                        throw new Exception("Cannot change SWMM5 version for the current project.");
                    else
                        project.SetSWMMVersion(version);
                }
            }
        }
        /// <summary>
        /// The getters backed by the private get helpers build a new PythonDictionaryExt on every
        /// read, keyed by object ID, so a dictionary kept by a script does not follow later adds or
        /// deletes. With a null project, getSubcatmentsList and the node and link helpers return an
        /// empty dictionary, while the GetPyObjects getters return null through the ?. operator.
        /// </summary>
        public IronPython.Runtime.PythonDictionary Subcatchments { get => getSubcatmentsList(); }
        public IronPython.Runtime.PythonDictionary Nodes { get => getAllNodes(); }
        public IronPython.Runtime.PythonDictionary Links { get => getAllLinks(); }
        /// <summary>
        /// Junctions through Storages each read one list, 4 to 7. Nodes merges those same four
        /// lists, so a node appears both in its own type dictionary and in Nodes.
        /// </summary>
        public IronPython.Runtime.PythonDictionary Junctions { get => getNodes(4); }
        public IronPython.Runtime.PythonDictionary Outfalls { get => getNodes(5); }
        public IronPython.Runtime.PythonDictionary Dividers { get => getNodes(6); }
        public IronPython.Runtime.PythonDictionary Storages { get => getNodes(7); }
        /// <summary>
        /// Conduits through Outlets each read one of lists 8 to 12, and Links merges all five of
        /// them.
        /// </summary>
        public IronPython.Runtime.PythonDictionary Conduits { get => getLinks(8); }
        public IronPython.Runtime.PythonDictionary Pumps { get => getLinks(9); }
        public IronPython.Runtime.PythonDictionary Orifices { get => getLinks(10); }
        public IronPython.Runtime.PythonDictionary Weirs { get => getLinks(11); }
        public IronPython.Runtime.PythonDictionary Outlets { get => getLinks(12); }
        public IronPython.Runtime.PythonDictionary Raingages { get => project?.GetPyObjects<PyRaingage>(2); }
        public IronPython.Runtime.PythonDictionary Pollutants { get => project?.GetPyObjects<PyPollutant>(26); }
        public IronPython.Runtime.PythonDictionary LandUses { get => project?.GetPyObjects<PyLandUse>(27); }
        public IronPython.Runtime.PythonDictionary Aquifers { get => project?.GetPyObjects<PyAquifer>(28); }
        public IronPython.Runtime.PythonDictionary SnowPacks { get => project?.GetPyObjects<PySnowPack>(31); }
        public IronPython.Runtime.PythonDictionary LIDControls { get => getLIDs(); }
        public IronPython.Runtime.PythonDictionary UnitHydrographs { get => project?.GetPyObjects<PyUnitHydrograph>(25); }
        public IronPython.Runtime.PythonDictionary Transects { get => project?.GetPyObjects<PyTransect>(24); }
        public IronPython.Runtime.PythonDictionary Curves { get => getCurves(); }
        public IronPython.Runtime.PythonDictionary Patterns { get => project?.GetPyObjects<PySWMMPattern>(23); }
        public IronPython.Runtime.PythonDictionary TimeSeries { get => project?.GetPyObjects<PySWMMTimeSeries>(22); }
        public IronPython.Runtime.PythonDictionary Streets
        {
            get
            {
                // The gate runs only for the project open in the main window and asks the main
                // form, not this project. Any other project gets list 35 back without a check.
                if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                    throw new Exception("pcpy.SWMM.Streets only applies to SWMM5.2.1 or later.");
                return project?.GetPyObjects<PyStreet>(35);
            }
        }
        public IronPython.Runtime.PythonDictionary Inlets
        {
            get
            {
                // Same gate as Streets, here guarding list 36.
                if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                    throw new Exception("pcpy.SWMM.Inlets only applies to SWMM5.2.1 or later.");
                return project?.GetPyObjects<PyInlet>(36);
            }
        }

        public PySWMMRunStatus RunStatus
        {
            get {
                // Refreshes the shared status against the report path beside FilePath before
                // handing it out. For example, a FilePath of C:\m\model.inp checks C:\m\model.rpt.
                status.CheckReportTime(Path.ChangeExtension(FilePath, ".rpt"));
                return status;
            }
        }
            
        /// <summary>
        /// A null project is accepted: Options is built with a null options object, and the version
        /// sync below is skipped.
        /// </summary>
        public PySWMMInputFile(TProject swmmProject) : base(swmmProject)
        {
            project = swmmProject;
            Options = new PySWMMOption(project, project?.Options);
            Climatology = new PyClimatology(project);
            status = new PySWMMRunStatus();
            // When a project file is open in the main window, the wrapped project is switched to
            // that file's swmmVersion, replacing whatever version it had.
            ProjectFile newer = AppContext.MainForm.CurrentProjectFile;


            // New project are initialized with the SWMM5 version of the current project.
            if ((project != null) && (newer != null))
                project.SetSWMMVersion(newer.swmmVersion);
        }

        /// <summary>
        /// Only TSubcatch entries of list 3 are wrapped, and each wrapper is keyed by the
        /// subcatchment ID. Other entries are skipped.
        /// </summary>
        IronPython.Runtime.PythonDictionary getSubcatmentsList()
        {
            IronPython.Runtime.PythonDictionary list = new PythonDictionaryExt();
            if (project != null)
            {
                foreach (KeyValuePair<string, TObject> kv in project.Lists[3])
                {
                    if (kv.Value is TSubcatch subCatch)
                    {
                        list.Add(subCatch.ID, new PySubcatchment(subCatch, project));
                    }
                }
            }
            return list;
        }
        IronPython.Runtime.PythonDictionary getAllNodes()
        {
            // Starts from the list 4 dictionary and appends lists 5 to 7 into the same dictionary.
            IronPython.Runtime.PythonDictionary list = getNodes(4);
            addNodes(5, list);
            addNodes(6, list);
            addNodes(7, list);
            return list;
        }
        IronPython.Runtime.PythonDictionary getNodes(int nodeType)
        {
            IronPython.Runtime.PythonDictionary list = new PythonDictionaryExt();
            addNodes(nodeType, list);
            return list;
        }
        void addNodes(int nodeType, IronPython.Runtime.PythonDictionary nodes)
        {
            // Indices outside 4 to 7 are ignored without error, so getNodes with another number
            // yields an empty dictionary. Nodes whose CreatePyVisualObject returns null are left
            // out rather than stored.
            if ((project != null) && (nodeType >= 4) && (nodeType <= 7))
            {
                foreach (KeyValuePair<string, TObject> kv in project.Lists[nodeType])
                {
                    if (kv.Value is TNode node)
                    {
                        PyVisualObject obj = node.CreatePyVisualObject(project);
                        if (obj != null)
                            nodes.Add(node.ID, obj);
                    }
                }
            }
        }
        IronPython.Runtime.PythonDictionary getAllLinks()
        {
            IronPython.Runtime.PythonDictionary list = getLinks(8);
            addLinks(9, list);
            addLinks(10, list);
            addLinks(11, list);
            addLinks(12, list);
            return list;
        }
        IronPython.Runtime.PythonDictionary getLinks(int linkType)
        {
            IronPython.Runtime.PythonDictionary list = new PythonDictionaryExt();
            addLinks(linkType, list);
            return list;
        }
        void addLinks(int linkType, IronPython.Runtime.PythonDictionary links)
        {
            // Follows the same pattern as addNodes. Only 8 to 12 are accepted, and a null
            // CreatePyLink result is skipped.
            if ((project != null) && (linkType >= 8) && (linkType <= 12))
            {
                foreach (KeyValuePair<string, TObject> kv in project.Lists[linkType])
                {
                    if (kv.Value is TLink link)
                    {
                        PyLink obj = link.CreatePyLink(project);
                        if (obj != null)
                            links.Add(link.ID, obj);
                    }
                }
            }
        }

        internal override void SaveInput(string inpPath)
        {
            // The writer is built for the version from SwmmInputWriter.ResolveSwmmVersion, the
            // same value the Version getter reports.
            project.CreateWriter(SWMM5Version).ShouldSkipLine(inpPath);
        }

        // Add a raingage to the project.
        public PyRaingage add_raingage(string name)
        {
            // AddObject takes the list index, a type label and the name. The returned TObject is
            // then bound to a new wrapper with SetObject; most add_ methods below follow the same
            // two steps.
            TObject Tobj = project.AddObject<TRaingage>(2, "Raingage", name);
            // Create the Python raingage and associate it with the TObject we created.
            PyRaingage Pyobj = new PyRaingage();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }

        // Delete the raingage of a given name
        public void delete_raingage(string name)
        {
            project.DeleteObject(2, name);
        }

        public PyPollutant add_pollutant(string name)
        {
            TObject Tobj = project.AddObject<TPollutant>(26, "Pollutant", name);
            PyPollutant Pyobj = new PyPollutant();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }
        public void delete_pollutant(string name)
        {
            project.DeleteObject(26, name);
        }
        public PyLandUse add_landuse(string name)
        {
            TObject Tobj = project.AddObject<TLanduse>(27, "Landuse", name);
            PyLandUse Pyobj = new PyLandUse();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }
        public void delete_landuse(string name)
        {
            project.DeleteObject(27, name);
        }
        public PyAquifer add_aquifer(string name)
        {
            TObject Tobj = project.AddObject<TAquifer>(28, "Aquifer", name);
            PyAquifer Pyobj = new PyAquifer();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }
        public void delete_aquifer(string name)
        {
            project.DeleteObject(28, name);
        }
        public PySnowPack add_snowpack(string name)
        {
            TObject Tobj = project.AddObject<TSnowpack>(31, "SnowPack", name);
            PySnowPack Pyobj = new PySnowPack();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }
        public void delete_snowpack(string name)
        {
            project.DeleteObject(31, name);
        }
        IronPython.Runtime.PythonDictionary getLIDs()
        {
            IronPython.Runtime.PythonDictionary list = new PythonDictionaryExt();
            // Only TLID entries of list 32 are wrapped, each through that control's own
            // CreateScript.
            foreach (KeyValuePair<string, TObject> kv in project.Lists[32])
            {
                if (kv.Value is LidSection.TLID lid)
                    list.Add(lid.ID, lid.CreateScript(project));
            }
            return list;
        }

        public PyLIDControl add_lid(string LIDType, string name)
        {
            // The name is trimmed before validation and the duplicate lookup, so ' LID1 ' and
            // 'LID1' count as the same control.
            name = name.Trim();
            PyValidate.CheckName(name);

            if (project.Lists[32].ContainsKey(name))   // Note: API uses ID as name for LID controls
                throw new Exception($"LID control '{name}' already exists.");

            // The type is parsed on the new object before it is added, so an invalid type throws
            // without touching list 32.
            LidSection.TLID lid = new LidSection.TLID(name);

            // LIDType cannot be 'Storage' (i.e., can only be BC, IT, PP, RB, VS, RG, GR and RD)
            if (!lid.TryParseProcessType(LIDType))
                throw new Exception($"Invalid LID control type '{LIDType}'. \r\nValid types are 'BC', 'IT', 'PP', 'RB', 'VS', 'RG', 'GR' and 'RD'.");

            project.Lists[32].Add(name, lid);
            // Only the project shown in the main window gets its status refreshed; other projects
            // are changed without a refresh.
            if (IsCurrentProject)
                AppContext.MainForm.RefreshStatusSafe(true);

            return lid.CreateScript(project);
        }
        public void delete_lid(string name)
        {
            project.DeleteObject(32, name);
        }
        public PyUnitHydrograph add_uh(string name)
        {
            TObject Tobj = project.AddObject<THydrograph>(25, "Unit Hydrograph", name);
            PyUnitHydrograph Pyobj = new PyUnitHydrograph();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }
        public void delete_uh(string name)
        {
            project.DeleteObject(25, name);
        }

        public PyInlet add_inlet(string inlet_type, string name)
        {
            if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                throw new Exception("add_inlet() only applies to SWMM5.2.1 or later.");
            else
            {
                // The type is checked against FormInlet.InletTypeKeys before the object is
                // created, so a bad type leaves the project unchanged. The value CheckList returns
                // is then matched by prefix to get the stored InletType index.
                inlet_type = PyValidate.CheckList(FormInlet.InletTypeKeys, inlet_type, null);

                TInlet Tobj = project.AddObject<TInlet>(36, "Inlet", name);
                Tobj.InletType = AppHelpers.FindPrefixIndex(inlet_type, FormInlet.InletTypeKeys, 8);

                PyInlet Pyobj = new PyInlet();
                Pyobj.SetObject(Tobj, project);
                return Pyobj;
            }
        }
        public void delete_inlet(string name)
        {
            // Deleting is gated like adding, so for the main window's project a delete throws
            // under an older version even when the name exists.
            if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                throw new Exception("delete_inlet() only applies to SWMM5.2.1 or later.");
            else
                project.DeleteObject(36, name);
        }
        public PyStreet add_street(string name)
        {
            if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                throw new Exception("add_street() only applies to SWMM5.2.1 or later.");
            else
            {
                TObject Tobj = project.AddObject<TStreet>(35, "Street", name);
                PyStreet Pyobj = new PyStreet();
                Pyobj.SetObject(Tobj, project);
                return Pyobj;
            }
        }
        public void delete_street(string name)
        {
            if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                throw new Exception("delete_street() only applies to SWMM5.2.1 or later.");
            else
                project.DeleteObject(35, name);
        }
        public PyTransect add_transect(string name)
        {
            TObject Tobj = project.AddObject<TTransect>(24, "Transect", name);
            PyTransect Pyobj = new PyTransect();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }

        public void delete_transect(string name)
        {
            project.DeleteObject(24, name);
        }

        public PySWMMCurve add_curve(string curveType, string name)
        {
            // Checks run in this order: the type first, then the trimmed name, then uniqueness
            // through CurveExists. All of them happen before any curve is built.
            curveType = PyValidate.CheckList(FormCurve.CurveKindNames, curveType, null);
            name = name.Trim();
            PyValidate.CheckName(name);

            if (project.CurveExists(name))
                throw new Exception($"Curve '{name}' already exists.");

            TCurve curve = new TCurve(-1);
            curve.ID = name;
            curve.SetCurveType(curveType);

            // The target list is taken from curve.ObjType, read after SetCurveType has run.
            // getCurves and delete_curve look only in lists 14 to 21.
            project.Lists[curve.ObjType].Add(name, curve);
            if (IsCurrentProject)
                AppContext.MainForm.RefreshStatusSafe(true);

            return getCurveObj(curve);
        }
        /// <summary>
        /// Shared by add_curve and getCurves, so both return wrappers bound to this project.
        /// </summary>
        PySWMMCurve getCurveObj(TCurve curve)
        {
            PySWMMCurve Pyobj = new PySWMMCurve();
            Pyobj.SetObject(curve, project);
            return Pyobj;
        }
        public void delete_curve(string name)
        {
            int lyrIndex;
            // Searches lists 14 to 21 in order and stops at the first list holding the name. If
            // the loop runs past 21, no list has it and the method returns without error.
            for (lyrIndex = 14;
                lyrIndex <= 21; lyrIndex++)
            {
                if (project.Lists[lyrIndex].ContainsKey(name))                
                    break;                
            }
            if (lyrIndex > 21)
                return;

            project.DeleteObject(lyrIndex, name);
        }
        IronPython.Runtime.PythonDictionary getCurves()
        {
            IronPython.Runtime.PythonDictionary list = new PythonDictionaryExt();
            // Merges every curve list from 14 to 21 into one dictionary keyed by curve ID.
            for (int lyrIndex = 14;
                lyrIndex <= 21; lyrIndex++)
            {                
                foreach (KeyValuePair<string, TObject> kv in project.Lists[lyrIndex])
                {
                    if (kv.Value is TCurve curve)
                        list.Add(curve.ID, getCurveObj(curve));
                }
            }
            return list;
        }
        public PySWMMPattern add_pattern(string name)
        {
            TObject Tobj = project.AddObject<TPattern>(23, "Pattern", name);
            PySWMMPattern Pyobj = new PySWMMPattern();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }
        public void delete_pattern(string name)
        {            
            project.DeleteObject(23, name);
        }

        public PySWMMTimeSeries add_timeseries(string name)
        {
            TObject Tobj = project.AddObject<TTimeseries>(22, "TimeSeries", name);
            PySWMMTimeSeries Pyobj = new PySWMMTimeSeries();
            Pyobj.SetObject(Tobj, project);
            return Pyobj;
        }
        public void delete_timeseries(string name)
        {
            project.DeleteObject(22, name);
        }

        public void delete_junction(string name)
        {
            // deleteNode adds 3, so the 1 here reaches list 4, the list Junctions reads. Likewise,
            // outfall 2 gives list 5 and storage 4 gives list 7.
            deleteNode(1, name);
        }
        public void delete_outfall(string name)
        {
            deleteNode(2, name);
        }
        public void delete_divider(string name)
        {
            deleteNode(3, name);
        }
        public void delete_storage(string name)
        {
            deleteNode(4, name);
        }
        /// <summary>
        /// deleteLink also adds 3: conduit 5 gives list 8, the list Conduits reads, up to outlet 9
        /// giving list 12.
        /// </summary>
        public void delete_conduit(string name)
        {
            deleteLink(5, name);
        }
        public void delete_pump(string name)
        {
            deleteLink(6, name);
        }
        public void delete_orifice(string name)
        {
            deleteLink(7, name);
        }
        public void delete_weir(string name)
        {
            deleteLink(8, name);
        }
        public void delete_outlet(string name)
        {
            deleteLink(9, name);
        }
        /// <summary>
        /// Virtual, like deleteNode and deleteLink, so a derived class can change removal. List 3
        /// here is the list getSubcatmentsList reads.
        /// </summary>
        public virtual void delete_subcatchment(string name)
        {
            project.DeleteObject(3, name);
        }
        protected virtual void deleteNode(int lyrIndex, string name)
        {
            project.DeleteObject(3 + lyrIndex, name);
        }
        protected virtual void deleteLink(int lyrIndex, string name)
        {
            project.DeleteObject(3 + lyrIndex, name);
        }
        public PySubcatchment add_subcatchment(string name)
        {            
            TSubcatch tsubcatment = project.AddObject<TSubcatch>(3, "Subcatchment", name);

            // The new subcatchment is passed to addEntityToGIS with 0 after AddObject has placed
            // it in list 3 and before it is wrapped.
            addEntityToGIS(tsubcatment, 0);            

            return new PySubcatchment(tsubcatment, project);
        }
        public PySWMMJunction add_junction(string name)
        {
            // Each node and link add passes a list index plus a second number that is three lower,
            // matching what deleteNode or deleteLink take. For example, junctions use 4 and 1.
            return new PySWMMJunction(this.addNode<TNode>(4, 1,
                name, false), project);
        }
        public PyOutfall add_outfall(string name)
        {
            return new PyOutfall(this.addNode<TNode>(5, 2,
                name, false), project);
        }
        public PyDivider add_divider(string name)
        {
            return new PyDivider(this.addNode<TNode>(6, 3,
                name, false), project);
        }
        public PyStorage add_storage(string name, bool as_polygon=false)
        {
            // as_polygon takes effect only when the main form reports a new enough SWMM version;
            // otherwise false is passed. This check consults the main form even when this is not
            // the current project.
            return new PyStorage(this.addNode<TNode>(7, 4,
                name, as_polygon && AppContext.MainForm.IsSwmmVersionAtLeast()), project);
        }
        public PyConduit add_conduit(string name)
        {
            return new PyConduit(this.addLink<TLink>(8, 5,
                name), project);
        }
        public PySWMMPump add_pump(string name)
        {
            return new PySWMMPump(this.addLink<TLink>(9, 6,
                name), project);
        }
        public PyOrifice add_orifice(string name)
        {
            return new PyOrifice(this.addLink<TLink>(10, 7,
                name), project);
        }
        public PyWeir add_weir(string name)
        {
            return new PyWeir(this.addLink<TLink>(11, 8,
                name), project);
        }
        public PyOutlet add_outlet(string name)
        {
            return new PyOutlet(this.addLink<TLink>(12, 9,
                name), project);
        }
        /// <summary>
        /// These overloads also hand the inlet and outlet node names to addLink, which the
        /// one-argument forms omit.
        /// </summary>
        public PyConduit add_conduit(string name, string inletNode, string outletNode)
        {
            return new PyConduit(this.addLink<TLink>(8, 5,
                name, inletNode, outletNode), project);
        }
        public PySWMMPump add_pump(string name, string inletNode, string outletNode)
        {
            return new PySWMMPump(this.addLink<TLink>(9, 6,
                name, inletNode, outletNode), project);
        }
        public PyOrifice add_orifice(string name, string inletNode, string outletNode)
        {
            return new PyOrifice(this.addLink<TLink>(10, 7,
                name, inletNode, outletNode), project);
        }
        public PyWeir add_weir(string name, string inletNode, string outletNode)
        {
            return new PyWeir(this.addLink<TLink>(11, 8,
                name, inletNode, outletNode), project);
        }
        public PyOutlet add_outlet(string name, string inletNode, string outletNode)
        {
            return new PyOutlet(this.addLink<TLink>(12, 9,
                name, inletNode, outletNode), project);
        }

        #region PCSWMM Script Components

        /// <summary>
        /// This method gathers information about files that are 1) used in input (e.g., through links in the data groups), 
        /// and 2) generated from the run (e.g., the RPT and OUT files). The collected information is used to copy 
        /// needed files to a specified location (e.g., another machine). Helper methods for copying files are also 
        /// provided, allowing users to choose between individual file copying or zipping multiple files into one archive. 
        /// </summary>
        /// <param name="dest_folder">Destination folder</param>
        /// <param name="zipped">Specify whether to make a zipped file</param>
        public (List<string> input_files, List<(string,string)> output_files) prepare_run(string dest_folder = null, bool zipped = false)
        {            
            //RPT and OUT files will be always generated from a successfuly run
            FormMain main;
            // okay stays false only when saving the main window's project fails. In that case
            // nothing is collected and two empty lists are returned.
            bool okay = false;
            List<string> input_files = new List<string>();
            List<(string, string)> output_files = new List<(string, string)>();
            if (IsCurrentProject)
            {
                main = AppContext.MainForm;
                // SaveProject runs through Invoke on the main form's thread, and this call waits
                // for it, so okay is set before it is read.
                main.Invoke(new Action(() => { okay = main.SaveProject(); }));
            }
            else
                okay = true;

            if (okay) {
                // All later steps, including the data-file relocation in getInputFilesForRun,
                // operate on this copy rather than on the wrapped project.
                TProject tproject = (TProject)project.CreateCopy();

                // Output paths are collected first. A repeated file name among them throws here,
                // before the temporary input file is written.
                getOutputFiles(tproject, output_files);

                string inpFile = getInputFilesForRun(tproject, input_files);


                if (input_files.Count > 0)
                {
                    //Copy files to destination
                    if (!string.IsNullOrEmpty(dest_folder))
                    {
                         // copyToFolder rewrites input_files in place, so from here the list holds
                         // destination paths, and the zip below is built from those copies.
                         copyToFolder(input_files, dest_folder);
                    }

                    //Zip files into one archive
                    if (zipped)
                    {
                        // The archive sits beside the temporary input file with a .zip extension,
                        // so model.inp in the temp directory gives model.zip there. An old archive
                        // with that name is deleted first.
                        string zipFile = Path.ChangeExtension(inpFile, ".zip");
                        if (File.Exists(zipFile))
                            File.Delete(zipFile);

                        ZipHelper.AddFilesToZip(zipFile, input_files, true);

                        // With a destination folder, the archive is copied there, and the returned
                        // path replaces the temporary one.
                        if (!string.IsNullOrEmpty(dest_folder))
                            zipFile = copyOneFile(zipFile, dest_folder);

                        // After zipping, input_files shrinks to the single archive path, which the
                        // caller receives instead of the individual files.
                        input_files.Clear();
                        input_files.Add(zipFile);
                    }
                }
            }

            return (input_files, output_files);
        }

        /// <summary>
        /// Collect input files
        /// </summary>
        private string getInputFilesForRun(TProject runProject, List<string> input_files)
        {
            // flag exists only as the ref argument of RelocateDataFiles; its value is not read
            // afterwards.
            bool flag = false;

            // Generate a local input file from a project
            string inpFile = Path.Combine(AppHelpers.GetTempDirectory(),
                Path.GetFileName(FilePath));

            // Existing data files are listed before relocation, so input_files holds their paths
            // as they were before RelocateDataFiles ran on the copy.
            List<string> files = runProject.GetExistingDataFiles();
            input_files.AddRange(files);
            // Relocation runs after the list is taken and before the writer below works on the
            // same copy.
            runProject.RelocateDataFiles(string.Empty, string.Empty, ref flag);
            
            // The input file is written into the temp directory under FilePath's file name, using
            // this object's SWMM5Version rather than a version read from the copy.
            new SwmmInputWriter(runProject, SWMM5Version).ShouldSkipLine(inpFile);

            // Ensures inpFile is first
            input_files.Insert(0, inpFile);

            return inpFile;
        }

        /// <summary>
        /// Collect output files
        /// </summary>
        private void getOutputFiles(TProject runProject, List<(string, string)> output_files)
        {
            // Collect output files: out and report
            List<string> outputs = runProject.GetFilesToSave();
            // Each Insert at 0 pushes earlier entries down, so the .out path ends up first and the
            // .rpt path second, ahead of the paths from GetFilesToSave.
            outputs.Insert(0, Path.ChangeExtension(FilePath, ".rpt"));
            // outFile must be first
            outputs.Insert(0, Path.ChangeExtension(FilePath, ".out"));

            checkDuplicateFiles(outputs);

            // Each output becomes a (file name, full path) pair, for example ('model.out',
            // C:\m\model.out).
            for (int i = 0; i<outputs.Count; i++)
                output_files.Add((Path.GetFileName(outputs[i]), outputs[i]));
        }

        /// <summary>
        /// Compares file names only, ignoring directories and case, because copyOneFile and the
        /// output pairs use only the file name. For example, C:\a\rain.dat and D:\b\RAIN.DAT clash.
        /// </summary>
        private void checkDuplicateFiles(List<string> paths)
        {
            string s;
            Dictionary<string, int> pathToIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            int i = 0;
            for (; i < paths.Count; i++)
            {
                s = Path.GetFileName(paths[i]);
                if (pathToIndex.ContainsKey(s))
                    break;
                else
                    pathToIndex.Add(s, i);
            }

            // The loop stops at the first repeat, and the message names the later path. An empty
            // list passes.
            if (i< paths.Count)
                throw new Exception($"{paths[i]}: referred multiple times in the input file.");
        }

        private void copyToFolder(List<string> filesToCopy, string dest_folder)
        {
            // The destination folder is created on demand, including any missing parent folders.
            if (!Directory.Exists(dest_folder))
                Directory.CreateDirectory(dest_folder);

            for (int i=0; i< filesToCopy.Count; i++)
                filesToCopy[i] = copyOneFile(filesToCopy[i], dest_folder);
            
        }
        private string copyOneFile(string fileToCopy, string dest_folder)
        {
            // An existing destination that is at least as new as the source is kept; for example,
            // a copy written at 10:05 is not replaced by a source from 10:00. Otherwise the copy
            // overwrites it. The destination path is returned in both cases.
            string destFile = Path.Combine(dest_folder, Path.GetFileName(fileToCopy));
            if (File.Exists(destFile))
            {
                FileInfo info1 = new FileInfo(fileToCopy);
                FileInfo info2 = new FileInfo(destFile);
                if(info2.LastWriteTime >= info1.LastWriteTime)
                    return destFile;
            }

            File.Copy(fileToCopy, destFile, true);
            return destFile;
        }
        #endregion

        #region SimulationControls

        /// <summary>
        /// Set-only indexer exposed under the name simulation_start. Each assignment builds a
        /// ScriptSetSimulationStart from the two keys and the assigned value, then runs it on the
        /// project.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("simulation_start")]
        public double this[string mode, string nameOrTime]
        {
            [param: System.Runtime.InteropServices.Optional]
            set => new ScriptSetSimulationStart(mode, nameOrTime, value).Run(project);
        }

        /// <summary>
        /// extraHours and value default to 0 and are passed unchanged to ScriptSetSimulationPeriod.
        /// </summary>
        public void set_simulation_period(string tsName, double extraHours = 0, double value = 0)
        {
            ScriptSetSimulationPeriod setSimulationPeriod = new ScriptSetSimulationPeriod(tsName, extraHours, value);
            setSimulationPeriod.Run(project);
        }

        /// <summary>
        /// Set-only property: the length is not stored here but applied to the project at once.
        /// </summary>
        public double simulation_length
        {
            set => new ScriptSetSimulationLength(value).Run(project);
        }
        public void set_report_start(string mode, string nameOrTime, object value = null)
        {
            ScriptSetReportingStart setReporting = new ScriptSetReportingStart(mode,
                nameOrTime, TypeHelper.ToDouble(value));
            setReporting.Run(project);
        }
        public void set_report_start(string mode, object value)
        {
            // A string value is treated as nameOrTime and sent to the other overload with value
            // left null. Any other value is converted to a double and used with the two-argument
            // constructor.
            if (value is string strValue)
                set_report_start(mode, strValue);
            else
            {
                ScriptSetReportingStart setReporting = new ScriptSetReportingStart(mode,
                    TypeHelper.ToDouble(value));
                setReporting.Run(project);
            }
        }

        public void set_interface_file(string fileType, string filePath, string value=null)
        {
            // fileType, filePath and the optional value go straight to ScriptSetInterfaceFile,
            // which is then run on the project.
            ScriptSetInterfaceFile setInterface = new ScriptSetInterfaceFile(fileType,filePath, value);
            setInterface.Run(project);
        }
        #endregion  
    }
}
