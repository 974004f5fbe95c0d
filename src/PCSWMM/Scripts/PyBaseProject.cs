/*
 * Exposes one loaded model project to Python scripts by wrapping a TBaseProject and routing most
 * actions through AppContext.MainForm. Notes, profiles and scenarios are rebuilt as Py wrappers or
 * PythonDictionaryExt maps on each read, and setters write back to the model and mark the project
 * changed. Running, saving and reloading results go through MainForm.Invoke. Map updates for added
 * or deleted objects happen only when the wrapped project is the main form's active one.
 * Subclasses use the protected add and delete helpers to create typed nodes and links.
 */
using System;
using System.Collections.Generic;
using IronPython.Runtime;
using PCSWMM.User_Controls;
using System.IO;

namespace PCSWMM.Scripts
{
    public class PyBaseProject
    {
        /// <summary>
        /// Wrapped model. It may be null; then most getters return null or an empty result and
        /// setters do nothing.
        /// </summary>
        TBaseProject project;
        /// <summary>
        /// True only when the wrapped project is the same instance the main form reports as active;
        /// a null project or a missing main form gives false. It decides whether edits also reach
        /// the map and whether saving goes through the main form.
        /// </summary>
        internal bool IsCurrentProject
        {
            get
            {
                if (project != null)
                    return project == AppContext.MainForm?.GetActiveProject();
                return false;
            }
        }
        public string FilePath { get { return project?.FilePath; } }
        /// <summary>
        /// A new dictionary is built on every read, so adding or removing keys in it does not add
        /// or remove profiles.
        /// </summary>
        public PythonDictionary Profiles { get { return getProfiles(); } }
        public string Controls { 
            get { return project?.GetControlsText(); }
            set { project?.SetControlsText(value); }
        }
        /// <summary>
        /// Reading gives a list of PyNote; writing accepts anything PCSWMMpy.GetArray can turn into
        /// a PyNote list.
        /// </summary>
        public virtual object Notes 
        { 
            get { return getNotes(); }
            set { setNotes(value); }
        }
        public PyExtent Extent
        {
            get
            {
                var _ext = AppContext.MainForm.TryGetLayersExtent(out TatukGIS.NDK.TGIS_Extent ext, false, false) ? new PyExtent(ext) : new PyExtent(ext);
                return _ext;
            }
        }
        public string UnitSystem 
        { 
            // Only SI maps to "Metric". Every other unit system, and a null project, reads as
            // "Imperial", because the lifted comparison with null is false.
            get { return project?.UnitSystem == FieldCatalog.TUnitSystem.SI?"Metric":"Imperial"; } 
        }
        internal PyBaseProject(TBaseProject baseProject)
        {
            project = baseProject;
            // PrepareForScript runs once, at wrap time, before any property can be read.
            project?.PrepareForScript();
        }
        /// <summary>
        /// Write-only indexer exposed under the name auto_length; both the index and the assigned
        /// value are passed to MainForm.SetUnitsMode.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("auto_length")]
        public bool this[bool bool_0]{
            [param: System.Runtime.InteropServices.Optional]
            set{
                AppContext.MainForm.SetUnitsMode(bool_0,  value);
            }
        }
        internal string GetProjectFolder()
        {
            FormMain _main = AppContext.MainForm;
            // Returns an empty string unless the main form runs the SWMM or EPANET engine and has
            // a current project file.
            if ((_main.IsSwmmEngine() || _main.IsEpanetEngine()) && _main.CurrentProjectFile != null) { return _main.CurrentProjectFile.BaseDirectory; }
            return string.Empty;
        }
        internal string GetProjectName()
        {
            FormMain _main = AppContext.MainForm;
            if ((_main.IsSwmmEngine() || _main.IsEpanetEngine()) && _main.CurrentProjectFile != null) { return _main.CurrentProjectFile.ProjectName; }
            return string.Empty;
        }
        internal void Run()
        {
            // The simulation starts through MainForm.Invoke, so the call runs on the form's
            // thread, and the script waits until the call returns.
            AppContext.MainForm.Invoke(new Action(() =>
            {
                AppContext.MainForm.RunSimulation(true, false, true, null);
            }));
        }
        internal void SaveProject()
        {
            var _main = AppContext.MainForm;
            _main.Invoke(new Action(() =>
            {
                _main.SaveProject();
            }));
        }
        internal void SaveAs(string _path)
        {
            AppContext.MainForm.Invoke(new Action(() =>
            {
                AppContext.MainForm.SwitchToProjectFile(_path);
            }));
        }

        /// <summary>
        /// Optionally copies the output and report files from dest_folder over the current
        /// project's files, then reloads results. Each source path is dest_folder plus the project
        /// file's name: with dest_folder run2 and output model.out, run2\model.out is copied onto
        /// the project's output path.
        /// </summary>
        internal void RefreshOutput(string dest_folder = null)
        {
            var _main = AppContext.MainForm;
            if (!string.IsNullOrEmpty(dest_folder))
            {
                string _path = Path.Combine(dest_folder, Path.GetFileName(_main.CurrentProjectFile.OutputFilePath));
                copyOneFile(_path, _main.CurrentProjectFile.OutputFilePath);
                _path = Path.Combine(dest_folder, Path.GetFileName(_main.CurrentProjectFile.ReportFilePath));
                copyOneFile(_path, _main.CurrentProjectFile.ReportFilePath);
            }
            try
            {
                // The version prompt is suppressed only for the reload. The finally block clears
                // the flag even when the reset throws, so later imports prompt again.
                SwmmReportImporter.SuppressVersionPrompt = true;
                _main.Invoke(new Action(() =>
                {
                    // Results are reset, the run status is updated and RunSuccessful is called
                    // with false, in that order, all inside one Invoke.
                    _main.CurrentProjectFile.ResetResults(true);
                    _main.UpdateRunStatus(true);
                    _main.RunSuccessful(false);
                }));
            }
            finally
            {
                SwmmReportImporter.SuppressVersionPrompt = false;
            }
        }

        /// <summary>
        /// Copies fileToCopy onto dstPath. It throws if the source is missing, or if dstPath exists
        /// and was written at the same time as the source or later. A source written at 10:05 over
        /// a destination written at 10:00 is copied; equal times throw.
        /// </summary>
        void copyOneFile(string fileToCopy, string dstPath)
        {
            if (!File.Exists(fileToCopy)) { 
                throw new Exception("Output file does not exist: " + fileToCopy);
            }
            if (File.Exists(dstPath))
            {
                FileInfo fiSrc = new FileInfo(fileToCopy);
                FileInfo fiDest = new FileInfo(dstPath);
                if (fiDest.LastWriteTime >= fiSrc.LastWriteTime)
                {
                    throw new Exception("Output file is older: " + fileToCopy);
                }
            }
            File.Copy(fileToCopy, dstPath, true);
        }

        internal void ExportInputFile(string input_file_path)
        {
            // The writer is created for the active project with the current project file's SWMM
            // version. With no active project the method returns without writing.
            ProjectTextExporter exporter = AppContext.MainForm.GetActiveProject()?.CreateInpWriter(AppContext.MainForm.CurrentProjectFile.swmmVersion);
            if (exporter==null){ return; }
            exporter.ShouldSkipLine(input_file_path);
        }

        /// <summary>
        /// Keys are the scenario names of the current project file and values are new PyScenario
        /// wrappers; with no project file the dictionary is empty.
        /// </summary>
        internal PythonDictionary GetScenarios()
        {
            PythonDictionary GDictionary = new PythonDictionaryExt();
            PyScenario pyscenario;
            ProjectFile projectFile = AppContext.MainForm.CurrentProjectFile;
            if (projectFile != null)
            {
                for (int num = 0; num < projectFile.Scenarios.Count; num++)
                {
                    pyscenario = new PyScenario(projectFile.Scenarios[num]);
                    GDictionary.Add(projectFile.Scenarios[num].GetName(), pyscenario);
                }
            }
            return GDictionary;
        }

        /// <summary>
        /// A null list from GetArray or a null project leaves the notes untouched. Otherwise all
        /// existing notes are replaced by the new set.
        /// </summary>
        void setNotes(object notes)
        {
            List<PyNote> lstNotes = PCSWMMpy.GetArray<PyNote>(notes); 
            if (project != null && lstNotes != null)
            {
                project.NotesObj.CopyFrom(getNotesForSave(lstNotes));                
                project.MarkChanged(false);
            }
        }

        /// <summary>
        /// The first note with a null or empty author becomes DefNote. Every other note, including
        /// later notes without an author, goes to NoteList in order: authors "", "x", "" with notes
        /// A, B, C give DefNote A and NoteList [B, C].
        /// </summary>
        TNotes getNotesForSave(List<PyNote> lstNotes)
        {
            TNotes _notes = new TNotes();
            if (lstNotes != null && lstNotes.Count>0)
            {
                for (int i = 0; i < lstNotes.Count; i++) {
                    if (string.IsNullOrEmpty(lstNotes[i].Author) && _notes.DefNote==null)
                    {
                        _notes.DefNote = lstNotes[i].Note;
                    }
                    else
                    {
                        _notes.NoteList.Add(lstNotes[i].Note);
                    }
                }
            }
            return _notes;
        }

        /// <summary>
        /// The stored lines are parsed on first access, so the PyNote list reflects the text;
        /// returns null when there is no project.
        /// </summary>
        List<PyNote> getNotes()
        {
            if (project != null)
            {
                TNotes _notes = project.NotesObj;
                if (!_notes.IsParsed) _notes.ParseLines(_notes.Lines);
                return _notes.ToPyNotes();
            }
            return null;
        }
        /// <summary>
        /// Drops everything before the first digit: "v2.2" gives "2.2", a string with no digits
        /// gives "", and null or empty input is returned unchanged.
        /// </summary>
        internal string TrimLeadingChars(string version)
        {
            if (!string.IsNullOrEmpty(version))
            {
                int trim_ind = 0;
                for (; trim_ind < version.Length; trim_ind++)
                {
                    if (char.IsDigit(version[trim_ind])) { break; }
                }
                return version.Substring(trim_ind);
            }
            return version;
        }
        /// <summary>
        /// Adds the entity to the map layer that lyrIndex selects, but only for the active project.
        /// EPANET projects look the layer name up in ModelConstants.ObjectGroupNames and others in
        /// AppConstants.ObjectTypeNames, so lyrIndex must fit the table that matches the engine.
        /// </summary>
        protected void addEntityToGIS(TObject entity, int lyrIndex)
        {
            if (IsCurrentProject) {
                FormMain _main = AppContext.MainForm;

                TatukGIS.NDK.TGIS_LayerVector entity_layer;
                if (_main.IsEpanetEngine())
                    entity_layer = (TatukGIS.NDK.TGIS_LayerVector)_main.GisViewer.Get(ModelConstants.ObjectGroupNames[lyrIndex]);
                else
                    entity_layer = (TatukGIS.NDK.TGIS_LayerVector)_main.GisViewer.Get(AppConstants.ObjectTypeNames[lyrIndex]);
                _main.LayerSynchronizer.AddEntity(entity_layer, entity.ObjType, entity, null);
            }
        }

        /// <summary>
        /// Removes the shape from its own layer by its Uid, then refreshes status. A project that
        /// is not active is left unchanged.
        /// </summary>
        protected void deleteEntity(TatukGIS.NDK.TGIS_Shape shape)
        {
            if (IsCurrentProject)
            {
                FormMain _main = AppContext.MainForm;
                List<Int64> _lstUids = new List<long>() { shape.Uid };
                _main.DeleteShapesSafe(shape.Layer, _lstUids);
                _main.RefreshStatusSafe(true);
            }
        }
        /// <summary>
        /// Creates, defaults, registers and maps a node of type T. A duplicate name throws before
        /// anything is created. The type is set before ApplyNodeDefaults runs, and the node is
        /// added to the project before addEntityToGIS places it on the map.
        /// </summary>
        protected T addNode<T>(int nodeType, int lyrIndex, string name, bool as_polygon = false) where T:TBaseNode, new()
        {
            if (project.NodeExists(name)) { throw new Exception(string.Format("Node '{0}' alread exists.", name)); }
            var node = project.CreateObject<T>(nodeType, "Node", name);
            // A polygon node gets a single ring holding three copies of the node's X,Y, so the
            // polygon starts collapsed at that point. Types that are not TNode get no ring.
            if (as_polygon)
            {
                var _node = node as TNode;
                if (_node != null)
                {
                    var ver = new Vertex(node.X, node.Y);
                    var _lstVer = new List<Vertex>();
                    _lstVer.Add(ver);
                    _lstVer.Add(ver);
                    _lstVer.Add(ver);
                    _node.Vertices.Add(_lstVer);
                }
            }
            node.SetObjType(nodeType);
            project.ApplyNodeDefaults(node);
            project.AddNode(node);
            this.addEntityToGIS(node, lyrIndex);
            return node;
        }
        /// <summary>
        /// Same flow as addNode but with no defaults applied. The link is added both as an object
        /// and as a link before it goes to the map.
        /// </summary>
        protected T addLink<T>(int linkType, int lyrIndex, string name) where T:TLink, new()
        {
            if (project.LinkExists(name)) { throw new Exception(string.Format("Link '{0}' alread exists.", name)); }
            var link = project.CreateObject<T>(linkType, "Link", name);
            link.SetObjType(linkType);
            project.AddObject(link);
            project.AddLink(link);
            this.addEntityToGIS(link, lyrIndex);
            return link;
        }
        /// <summary>
        /// Like the overload above, but also sets the inlet and outlet names after registration.
        /// Both ends are therefore already set when addEntityToGIS runs; the names are not checked
        /// here.
        /// </summary>
        protected T addLink<T>(int linkType, int lyrIndex, string name, string inletNode, string outletNode)
            where T:TLink, new()
        {
            if (project.LinkExists(name)) { throw new Exception(string.Format("Link '{0}' alread exists.", name)); }
            var link = project.CreateObject<T>(linkType, "Link", name);
            link.SetObjType(linkType);
            project.AddObject(link);
            project.AddLink(link);
            link.Node1= inletNode;
            link.Node2 = outletNode;
            this.addEntityToGIS(link, lyrIndex);
            return link;
        }

        PythonDictionary getProfiles()
        {
            var result = new PythonDictionaryExt();
            if (project != null && project.Profiles != null)
            {
                foreach(var profile in project.Profiles.Values)
                {
                    result.Add(profile.Name, new PyProfile(project, profile));
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the PyNote with PCSWMMpy.GetNote, appends it through the overload below and
        /// returns it to the caller.
        /// </summary>
        public PyNote add_note(string content, string author = null)
        {
            var note = PCSWMMpy.GetNote(content, author);
            add_note(note);
            return note;
        }

        public  void add_note(PyNote value)
        {
            if (project != null)
            {
                // Parsing first keeps the existing notes in NoteList. RebuildLines then writes the
                // list back to the stored text before the change is marked.
                if (!project.NotesObj.IsParsed) project.NotesObj.ParseLines(project.NotesObj.Lines);
                project.NotesObj.NoteList.Add(value.Note);
                project.NotesObj.RebuildLines();
                project.MarkChanged(false);
            }
        }
        /// <summary>
        /// Does nothing in this class; save and save_as rely on it for projects that are not
        /// active.
        /// </summary>
        internal virtual void SaveInput(string inpPath) { }
        /// <summary>
        /// The active project is saved through the main form; any other project is written to its
        /// own FilePath through SaveInput.
        /// </summary>
        public void save()
        {
            if (IsCurrentProject) SaveProject();
            else SaveInput(this.FilePath);
        }

        public void save_as(string input_path)
        {
            // Only paths ending in .inp, compared ignoring case and surrounding spaces, are
            // accepted; any other path throws before anything is saved.
            if (!AppHelpers.EqualsIgnoreCaseTrimmed(Path.GetExtension(input_path), ".inp")) throw new Exception("Invalid project file path.");
            if (IsCurrentProject) SaveAs(input_path);
            else SaveInput(input_path);
        }

        /// <summary>
        /// Passes the names to UpdateLayerFiles with false; the scenarios setter below makes the
        /// same call with true.
        /// </summary>
        public void add_scenarios(params string[] value)
        {
            AppContext.MainForm.UpdateLayerFiles(value, false);
        }

        public string[] scenarios
        {
            set
            {
                AppContext.MainForm.UpdateLayerFiles(value, true);
            }
        }
    }
}
