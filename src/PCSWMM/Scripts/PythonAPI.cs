/*
 * Python-facing wrappers that expose model entities and EPANET projects to IronPython scripts.
 * PyVisualObject and PyBaseNode wrap a TEntity. Their setters go through the entity's field and
 * shape methods when IsCurrentProject is true, and otherwise write straight into the entity's Data
 * slots. PyEPANETInputFile presents a TProject2 as dictionaries keyed by ID and offers add_ and
 * delete_ methods addressed by list index: 0 to 2 for junctions, reservoirs and tanks, 3 to 5 for
 * pipes, pumps and valves, 6 for patterns and 7 for curves. PyEPANET binds to the main form's
 * current EPANET project and deletes through the map layer when a shape with the name exists.
 */
using PCSWMM.EPANET;
using System;
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    public class PyBaseNode : PyVisualObject
    {
        private TBaseNode node;
        internal PyBaseNode(TBaseNode node,TBaseProject project):base(node,project)
        {
            this.node = node;
        }
        public object X
        {
            get => this.node.X;
            set
            {
                // CheckNumber runs in both branches. Its result only drives the shape move, while
                // the field receives the raw value.
                var dvalue =  PyValidate.CheckNumber(value);
                if (IsCurrentProject)
                {
                    // For the current project, the coordinate is written both to the attribute
                    // field at index 1 and to the map shape, which keeps the two in step.
                    this.node.SetFieldValue(ModelConstants.JunctionColumnList(), 1, value);
                    ShapeMeasures.SetNodeCoordinate(this.node.GetShape(), this.node, 1, dvalue);                    
                }
                else
                    this.node.X = Convert.ToDouble(value);
            }
        }
        public object Y
        {
            get => this.node.Y;
            set 
            {
                // Mirrors X, using field index 2 for the vertical coordinate.
                var dvalue = PyValidate.CheckNumber(value);
                if (IsCurrentProject)
                {
                    this.node.SetFieldValue(ModelConstants.JunctionColumnList(), 2, value);
                    ShapeMeasures.SetNodeCoordinate(this.node.GetShape(), this.node, 2, dvalue);
                }
                else
                    this.node.Y = Convert.ToDouble(value);
            }
        }

    }
    public class PyVisualObject : PyNonVisualObject
    {
        /// <summary>
        /// The wrapped entity; every property of this class reads or writes through it.
        /// </summary>
        private TEntity rx;
        public object Vertices
        {
            get => getVertices();
            set => setVertices(value);
        }
        private void setVertices(object value)
        {
            // The entity takes the value as given. Only the current project then saves the shape
            // and refreshes the status bar.
            rx.SetVertices(value);
            if (IsCurrentProject)
            {
                rx.SaveShape();
                AppContext.MainForm.RefreshStatusSafe(false);
            }
        }
        /// <summary>
        /// For a link, puts the Node1 coordinate at the front and appends the Node2 coordinate, so
        /// the list runs from end to end. Example: two interior vertices with both end nodes found
        /// yield four points. Any end node that cannot be found is left out, and a result that is
        /// not a List&lt;TGIS_Point&gt; is returned unchanged.
        /// </summary>
        private object getVertices()
        {
            object result = rx?.GetShapePoints();
            var link = rx as TLink;
            if(link != null)
            {
                var pts = result as List<TatukGIS.NDK.TGIS_Point>;
                if(pts != null)
                {
                    var node1 = Project.FindNode(link.Node1);
                    if(node1 != null)
                    {
                        pts.Insert(0, new TatukGIS.NDK.TGIS_Point(node1.X, node1.Y));
                    }
                    node1 = Project.FindNode(link.Node2);
                    if (node1 != null)
                    {
                        pts.Add(new TatukGIS.NDK.TGIS_Point(node1.X, node1.Y));
                    }
                }
            }
            return result;
        }

        internal PyVisualObject(TEntity entity, TBaseProject project) : base(entity, project)
        {
            this.rx = entity;
        }

        internal void SetValueField(FieldCatalog.FieldDefinition[] props,int attr_Index, object value)
        {
            // CheckNumber is used only to validate; the raw value is what gets stored.
            PyValidate.CheckNumber(value);
            SetField(props,attr_Index, value);
        }

        /// <summary>
        /// The current project goes through SetFieldValue. Any other project stores the value's
        /// string form in Data, and null stays null.
        /// </summary>
        internal void SetField(FieldCatalog.FieldDefinition[] props, int attr_Index, object value)
        {
            if (IsCurrentProject)
            {
                rx.SetFieldValue(props, attr_Index, value);
            }
            else
                rx.Data[attr_Index] = value!=null? value.ToString():null;
        }

        internal void SetPercentField(FieldCatalog.FieldDefinition[] props, int attr_Index, object value)
        {
            PyValidate.CheckPercent(value);
            SetField(props,attr_Index, value);
        }

        internal void SetListField(FieldCatalog.FieldDefinition[] props,int attr_Index, string[] list, string value)
        {
            // The ref argument lets MatchOption change value, and whatever it leaves there is what
            // gets stored.
            if (!ShapeAttributeValidator.MatchOption(list,ref value))
            {
                throw new Exception(String.Format("Invalid {0} value: {1}", props[attr_Index].Name, value));
            }
            SetField(props, attr_Index, value);
        }

        internal void SetNameField(FieldCatalog.FieldDefinition[] props, int attr_Index,string value)
        {
            PyValidate.CheckName(value);
            SetField(props,attr_Index, value);
        }

        public object Notes
        {
            get => getNotes();
            set => setNotes(value);
        }

        /// <summary>
        /// Replaces the entity's whole note list; a null or empty input leaves the entity with no
        /// notes.
        /// </summary>
        private void setNotes(object notes)
        {
            var notes2 = PCSWMMpy.GetArray<PyNote>(notes);
            // TNotes is built from the entity, which is why its list is cleared before the new
            // notes are added.
            var tNotes = new TNotes(rx);
            tNotes.NoteList.Clear();
            if(notes2 !=null && notes2.Count > 0)
            {
                for(var i = 0; i < notes2.Count; i++)
                {
                    tNotes.NoteList.Add(notes2[i].Note);
                }
            }
            saveNotes(tNotes);
        }

        private List<PyNote> getNotes()
        {
            var tNotes = new TNotes(rx);
            return tNotes.ToPyNotes();
        }

        /// <summary>
        /// Wraps the content and author into a PyNote, appends it through the overload below, and
        /// returns the new note to the script.
        /// </summary>
        public PyNote add_note(string content, string author=null)
        {
            var pyNote = PCSWMMpy.GetNote(content,author);
            add_note(pyNote);
            return pyNote;
        }
        
        public void add_note(PyNote value)
        {
            // Existing notes are read fresh from the entity, so the new note is appended to what
            // is currently stored.
            var tNotes = new TNotes(rx);
            tNotes.NoteList.Add(value.Note);
            saveNotes(tNotes);
        }

        /// <summary>
        /// Serialises the notes into UserNotes and marks the object as changed; both setNotes and
        /// add_note save through here.
        /// </summary>
        private void saveNotes(TNotes notes)
        {
            var text = notes.BuildText(false);
            rx.UserNotes = text;
            Changed();
        }

        /// <summary>
        /// Returns null outside the current project; callers treat null as "no shape".
        /// </summary>
        private TatukGIS.NDK.TGIS_Shape getShape()
        {
            if (IsCurrentProject)
            {
                return this.rx?.GetShape();
            }
            return null;
        }

        public string Description
        {
            get
            {
                var form = AppContext.MainForm;
                // The description lives in GeneralNotes for layer types that isSystemDesc accepts,
                // and in Data slot 3 otherwise.
                if (this.isSystemDesc())
                {
                    return this.rx.GeneralNotes;
                }
                return rx.Data[3];
            }
            set
            {
                if (this.isSystemDesc())
                {
                    // PyValidate.SetField writes to the shape's "Descript" field and returns the
                    // value that is then kept in GeneralNotes; OnNotesChanged runs whether or not
                    // that value differed.
                    var val = PyValidate.SetField(getShape(), "Descript", value);
                    if (this.rx.GeneralNotes != val)
                        this.rx.GeneralNotes = val;
                    this.rx.OnNotesChanged();
                }
                else
                    rx.Data[3] = value;
                Changed();
            }
        }

        /// <summary>
        /// True only for the current project with a main form present. Under the SWMM engine the
        /// layer test uses ObjType minus 3; under EPANET it uses ObjType itself.
        /// </summary>
        private bool isSystemDesc()
        {
            FormMain main = AppContext.MainForm;
            bool result = IsCurrentProject && main != null && main.IsSwmmEngine() && main.IsValidLayerType(this.rx.ObjType - 3);
            if (IsCurrentProject && main != null && main.IsEpanetEngine() && main.IsValidLayerType(this.rx.ObjType))
            {
                result = true;
            }
            return result;
        }

        public string Tag
        {
            get => rx.Data[4];
            set
            {
                // The tag is validated first. For the current project it is also written to the
                // shape's "TAG" field, and whatever that call returns is stored in Data slot 4.
                var tag = PyValidate.CheckTag(value);
                if (IsCurrentProject)
                {                    
                    tag = PyValidate.SetField(getShape(), "TAG", tag);
                }
                rx.Data[4] = tag;
                Changed();
            }
        }

        /// <summary>
        /// Builds a new PyEntity on every access; returns null outside the current project or when
        /// the entity has no shape.
        /// </summary>
        public PyEntity entity
        {
            get
            {
                var shape = getShape();
                if (shape != null)
                {
                    return new PyEntity(shape);
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Bound to the EPANET project the main form held at construction. IsOutdated and
    /// CheckEPANETProject compare against the form's current project by reference.
    /// </summary>
    public class PyEPANET : PyEPANETInputFile
    {
        PCSWMM.EPANET.TProject2 project;

        public string SimpleControls
        {
            get => project?.GetSimpleControlsText();
            set => project?.SetSimpleControlsText(value);
        }


        public DateTime StartDateTime 
        {
            get => ProjectFile.GetStartDateTime(AppContext.MainForm.CurrentProjectFile);
            // The setter splits the value into a "MM/dd/yyyy" date and an "HH:mm:ss" time; for
            // example, half past two in the afternoon gives "14:30:00". The time is stored both in
            // Options.Data[30] and on the project file.
            set 
            {
                var date = value.ToString("MM/dd/yyyy");
                AppContext.MainForm.CurrentProjectFile.StartingDate = date;
                var time = value.ToString("HH:mm:ss");
                project.Options.Data[30] = AppContext.MainForm.CurrentProjectFile.StartingTime = time;
                AppContext.MainForm.RefreshStatusSafe(true);
            }
        }

        public string StartDate
        {
            get => AppContext.MainForm.CurrentProjectFile.StartingDate;
            set
            {
                var projectFile = AppContext.MainForm.CurrentProjectFile;
                // Does nothing when the text is unchanged. A date that TrySetStartDate rejects
                // throws, and an accepted one requests a refresh.
                if (value != projectFile.StartingDate)
                {
                    if (!projectFile.TrySetStartDate(value))
                    {
                        throw new Exception("Invalid start date (MM/dd/yyyy): " + value);
                    }
                    projectFile.RequestRefresh();
                }
            }
        }

        public string StartTime
        {
            get=> project.Options.Data[30];
            set 
            {
                // Keeps Options.Data[30] and the project file's StartingTime equal. The string is
                // stored without validation.
                if (value != project.Options.Data[30])
                {
                    project.Options.Data[30] = value;
                    AppContext.MainForm.CurrentProjectFile.StartingTime = value;
                    AppContext.MainForm.RefreshStatusSafe(true);
                }
            }
        }


        public PyEPANET():base(AppContext.MainForm.GetEpanetProject())
        {
            this.project = AppContext.MainForm.GetEpanetProject();
             
        }
        internal void CheckEPANETProject()
        {
            // Throws when no EPANET project was open at construction, or when the main form now
            // holds a different project object.
            if (project == null)
            {
                throw new Exception("Please open a PCSWMM/EPANET project first.");
            }

            if (project != AppContext.MainForm.GetEpanetProject())
            {
                throw new Exception("EPANET project data is out-dated.");
            }

        }
        internal bool IsOutdated => !(project == AppContext.MainForm.GetEpanetProject());

        /// <summary>
        /// When the map layer has a shape with this name, the entity is deleted through that shape;
        /// otherwise the item is removed from the project lists only.
        /// </summary>
        protected override void deleteNode(int lyrIndex, string name)
        {
            var entity = AppContext.MainForm.MapLayers.GetShapeByName(lyrIndex, name);
            if (entity != null)
            {
                this.deleteEntity(entity);
            }
            else
            {
                project.DeleteItem(lyrIndex, name);
            }
        }
        protected override void deleteLink(int lyrIndex, string name)
        {
            var entity = AppContext.MainForm.MapLayers.GetLinkShapeByName(lyrIndex, name);
            if (entity != null)
            {
                this.deleteEntity(entity);
            }
            else
            {
                project.DeleteItem(lyrIndex, name);
            }
        }

        public void RunSimulation()
        {
            Run();
        }

        public void refresh_output(string dest_folder=null)
        {
            RefreshOutput(dest_folder);
        }

        public void export_input_file(string input_file_path)
        {
            ExportInputFile(input_file_path);
        }

        public string ProjectFolder => GetProjectFolder();

        public string ProjectName => GetProjectName();

        public IronPython.Runtime.PythonDictionary Scenarios => GetScenarios();
    }

    public class PyEPANETInputFile : PyBaseProject
    {
        /// <summary>
        /// The wrapper can hold any TProject2, not just the current one, so project may be null;
        /// the list getters return empty dictionaries in that case.
        /// </summary>
        private PCSWMM.EPANET.TProject2 project;
        public readonly PyEPANETOption Options;

        public override object Notes
        {
            // Script-level Notes map to the project Title; setting them goes through the main
            // form's UpdateProjectTitleSafe.
            get => project.Title;
            set => setTitle(value);
        }

        private void setTitle(object value)
        {
            AppContext.MainForm.UpdateProjectTitleSafe(project, value?.ToString());
        }

        internal PCSWMM.EPANET.VEPANET EPANETVersion => InpFileWriter.GetEpanetVersion(project);
        public string Version
        {
            get => FormMain.GetEpanetVersionText(EPANETVersion);
            set
            {
                // Leading characters are trimmed before parsing, and an unparsed version throws.
                // An unchanged version is a no-op, and the current project's version cannot be
                // changed here.
                var ver = EngineWrapper.TryParseVersion(TrimLeadingChars(value), out bool found);
                if (!found) throw new Exception("Invalid EPANET version: " + value);

                if (project != null && project.Version != ver)
                {
                    if (project == AppContext.MainForm.GetEpanetProject())
                        throw new Exception("Cannot change EPANET version for the current project."); 

                    project.Version = ver; 
                }
            }
        }   


        public PyEPANETInputFile(PCSWMM.EPANET.TProject2 tProject) : base(tProject)
        {
            this.project = tProject;
            Options = new PyEPANETOption(project?.Options, project);
            var projectFile = AppContext.MainForm.CurrentProjectFile;
            if (project != null && projectFile != null)
            {
                // Whenever a project file is open, the wrapped project's version is overwritten
                // with that file's EPANET version, even for a project that is not current.
                project.Version = projectFile.epanetVersion;
            }
        }
        public IronPython.Runtime.PythonDictionary Nodes => getAllNodes();
        public IronPython.Runtime.PythonDictionary Links => getAllLinks();
        public IronPython.Runtime.PythonDictionary Junctions => getNodes(0);
        public IronPython.Runtime.PythonDictionary Reservoirs => getNodes(1);
        public IronPython.Runtime.PythonDictionary Tanks => getNodes(2);
        public IronPython.Runtime.PythonDictionary Pipes => getLinks(3);
        public IronPython.Runtime.PythonDictionary Pumps => getLinks(4);
        public IronPython.Runtime.PythonDictionary Valves => getLinks(5);
        public IronPython.Runtime.PythonDictionary Patterns => project?.GetPyObjects<PyEPANETPattern>(6);
        public IronPython.Runtime.PythonDictionary Curves => project?.GetPyObjects<PyEPANETCurve>(7);


        /// <summary>
        /// Junctions, reservoirs and tanks (lists 0, 1 and 2) are merged into one dictionary keyed
        /// by node ID.
        /// </summary>
        private IronPython.Runtime.PythonDictionary getAllNodes()
        {
            var d = getNodes(0);
            addNodes(1, d);
            addNodes(2, d);
            return d;
        }

        private IronPython.Runtime.PythonDictionary getNodes(int nodeType)
        {
            var d = new PythonDictionaryExt();
            addNodes(nodeType, d);
            return d;
        }
        private void addNodes(int nodeType, IronPython.Runtime.PythonDictionary dictionary)
        {
            if (project != null)
            {
                // Node types outside 0 to 2 add nothing, so the caller gets an empty dictionary.
                if (nodeType >= 0 && nodeType <= 2)
                {
                    foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[nodeType])
                    {
                        // Only TNode2 entries are wrapped, and an entry whose wrapper comes back
                        // null is skipped.
                        if (keyValuePair.Value is PCSWMM.EPANET.TNode2 tNode)
                        {
                            var node = tNode.CreatePyVisualObject(project);
                            if (node != null)
                            {
                                dictionary.Add(tNode.ID, node);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pipes, pumps and valves (lists 3, 4 and 5) are merged into one dictionary keyed by link
        /// ID.
        /// </summary>
        private IronPython.Runtime.PythonDictionary getAllLinks()
        {
            var d = getLinks(3);
            addLinks(4, d);
            addLinks(5, d);
            return d;
        }

        private IronPython.Runtime.PythonDictionary getLinks(int linkType)
        {
            var d = new PythonDictionaryExt();
            addLinks(linkType, d);
            return d;
        }
        private void addLinks(int linkType, IronPython.Runtime.PythonDictionary dictionary)
        {
            if (project != null)
            {
                if (linkType >= 3 && linkType <= 5)
                {
                    foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[linkType])
                    {
                        // Only TLink entries are wrapped, and a null wrapper is skipped.
                        if (keyValuePair.Value is TLink tLink)
                        {
                            var link = tLink.CreatePyLink(project);
                            if (link != null)
                            {
                                dictionary.Add(tLink.ID, link);
                            }
                        }
                    }
                }
            }
        }


        internal override void SaveInput(string inpPath)
        {
            project.CreateInpWriter(SwmmVersions.SwmmVersion.SWMM5_2_4).ShouldSkipLine(inpPath);
        }


        /// <summary>
        /// Runs ScriptAddPattern for the named file and function, using the main form's context as
        /// Series, and returns its PatternAdded value.
        /// </summary>
        public int add_pattern(string fileName, string fnName)
        {
            var scriptAddPattern = new ScriptAddPattern(fileName, fnName)
            {
                Series = AppContext.MainForm.GetContext()
            };
            scriptAddPattern.Run(project);
            return scriptAddPattern.PatternAdded;
        }

        public PyEPANETPattern add_pattern(string name)
        {
            // Adds a pattern to list 6 and returns a wrapper bound to this project.
            var obj1 = project.AddItem<TPattern>(6, "Pattern", name);
            PyEPANETPattern pattern = new PyEPANETPattern();
            pattern.SetObject(obj1, project);
            return pattern;
        }

        public void delete_pattern(string name)
        {
            project.DeleteItem(6, name);
        }

        public PyEPANETCurve add_curve(string name)
        {
            // Adds a curve to list 7 and returns a wrapper bound to this project.
            var obj1 = project.AddItem<TCurve>(7, "Curve", name);
            var curve = new PyEPANETCurve();
            curve.SetObject(obj1, project);
            return curve;
        }

        public void delete_curve(string name)
        {
            project.DeleteItem(7, name);
        }

        public PyEPANETJunction add_junction(string name)
        {
            // Each add_ method passes the list index as both leading arguments of addNode or
            // addLink and wraps the result for this project.
            return new PyEPANETJunction(this.addNode<PCSWMM.EPANET.TJunc>(0, 0, name), project);
        }

        public PyEPANETReservoir add_reservoir(string name)
        {
            return new PyEPANETReservoir(this.addNode<PCSWMM.EPANET.TNode2>(1, 1, name), project);
        }

        public PyEPANETTank add_tank(string name)
        {
            return new PyEPANETTank(this.addNode<PCSWMM.EPANET.TNode2>(2, 2, name), project);
        }

        public PyEPANETPipe add_pipe(string name)
        {
            return new PyEPANETPipe(this.addLink<PCSWMM.EPANET.TLink2>(3, 3, name), project);
        }

        public PyEPANETPump add_pump(string name)
        {
            return new PyEPANETPump(this.addLink<PCSWMM.EPANET.TLink2>(4, 4, name), project);
        }

        public PyEPANETValve add_valve(string name)
        {
            return new PyEPANETValve(this.addLink<PCSWMM.EPANET.TLink2>(5, 5, name), project);
        }

        /// <summary>
        /// for EPANET only
        /// </summary>
        public PyEPANETPipe add_pipe(string name,string inletNode, string outletNode)
        {
            // Inlet and outlet node names go to addLink together with the pipe's list index.
            return new PyEPANETPipe(this.addLink<PCSWMM.EPANET.TLink2>(3, 3, name,inletNode,outletNode), project);
        }

        /// <summary>
        /// for EPANET only
        /// </summary>
        public PyEPANETPump add_pump(string name, string inletNode, string outletNode)
        {
            return new PyEPANETPump(this.addLink<PCSWMM.EPANET.TLink2>(4, 4, name, inletNode, outletNode), project);
        }

        /// <summary>
        /// for EPANET only
        /// </summary>
        public PyEPANETValve add_valve(string name, string inletNode, string outletNode)
        {
            return new PyEPANETValve(this.addLink<PCSWMM.EPANET.TLink2>(5, 5, name, inletNode, outletNode), project);
        }

        public void delete_junction(string name)
        {
            this.deleteNode(0, name);
        }

        public void delete_reservoir(string name)
        {
            this.deleteNode(1, name);
        }

        public void delete_tank(string name)
        {
            this.deleteNode(2, name);
        }



        public void delete_pipe(string name)
        {
            this.deleteLink(3, name);
        }

        public void delete_pump(string name)
        {
            this.deleteLink(4, name);
        }

        public void delete_valve(string name)
        {
            this.deleteLink(5, name);
        }

        /// <summary>
        /// The base version removes the item from the project lists only; PyEPANET overrides it to
        /// delete through the map shape when one exists.
        /// </summary>
        protected virtual void deleteNode(int lyrIndex, string name)
        {
            project.DeleteItem(lyrIndex, name);
        }

        protected virtual void deleteLink(int lyrIndex, string name)
        {
            project.DeleteItem(lyrIndex, name);
        }
    }

    public class PyEPANETCurve : PyCurve
    {
        public string Type
        {
            get => this.curve.CurveType;
            set
            {
                // The value must match one of ModelConstants.LossTypeNames through CheckList. The
                // checked result is what gets stored, and the object is then marked as changed.
                var svalue = PyValidate.CheckList(ModelConstants.LossTypeNames, value, "Curve Type");
                this.curve.CurveType = svalue;
                Changed();
            }
        }

        public override string ToString()
        {
            // Shown to scripts as "Name, Type".
            return this.Name + ", " + Type;
        }

        public PyEPANETCurve() : base()
        {
        }
    }
}
