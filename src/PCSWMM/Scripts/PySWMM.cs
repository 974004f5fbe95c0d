/*
 * Exposes the currently open PCSWMM project to Python scripts through the `PySWMMInputFile` base,
 * capturing the main form's project at construction. Hot-start and time-series work is wrapped in
 * script jobs and run through a shared `ScriptExec`. Deletes prefer the map shape and fall back to
 * removing the object from the project by type index and name. `IsOutdated` and `CheckSWMMProject`
 * compare the captured project against the one the main form now holds. Option properties read or
 * toggle module and mode state on the main form, and the remaining members forward to base methods
 * under Python-style names.
 */
using System;
using PCSWMM;
using TatukGIS.NDK;
using IronPython.Runtime;
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    public class PySWMM : PySWMMInputFile 
    {
        /// <summary>
        /// Project open when this wrapper was built; later calls compare it with the main form's
        /// current project to detect that another project has been opened.
        /// </summary>
        private TProject project;
        /// <summary>
        /// Runs the script jobs below; built from the PCSWMMpy host with a null second argument.
        /// </summary>
        private ScriptExec exec;

        public PySWMM(PCSWMMpy pcpy)
            : base(AppContext.MainForm.GetProject())
        {
            exec = new ScriptExec(pcpy, null);
            // Holds the same instance that was passed to the base constructor, so both refer to
            // the project open at construction.
            project = AppContext.MainForm.GetProject();
        }

        internal bool IsOutdated
        {
            // The casts to object force a reference comparison and bypass any == overload on
            // TProject, so a different instance counts as outdated even if it is loaded from the
            // same file.
            get { return (object)project != (object)AppContext.MainForm.GetProject(); }
        }

        internal void CheckSWMMProject()
        {
            // The null test comes first so that, with no project open, the script is told to open
            // one instead of being told the data is out-dated.
            if (project == null)
            {
                throw new Exception("Please open a PCSWMM/SWMM5 project first.");
            }
            else if ((object)project != (object)AppContext.MainForm.GetProject())
            {
                    throw new Exception("SWMM5 project data is out-dated.");
             }
        }
        public void update_hot_start(string inHotFile, string outHotFile, object entities=null)
        {
            // Entities arrive from Python as an arbitrary object and are turned into a string list
            // before the job is built.
            List<string> ents = PCSWMMpy.GetArray<string>(entities);
            ScriptUpdateHotStart job = new ScriptUpdateHotStart(inHotFile, outHotFile, ents);
            this.exec.RunScript(job);
        }

        public int add_timeseries(string fileName, string fnName)
        {
            var job = new ScriptAddTimeseries(fileName, fnName);        
            this.exec.RunScript(job);
            // The count is read from the job after RunScript returns, so it is whatever the job
            // recorded during that run.
            return job.NumAdded;
        }

        #region Deleting

        public override void delete_subcatchment(string name)
        {
            // A subcatchment drawn on the map is removed through its shape; one with no shape is
            // deleted from the project by name, using object type 3.
            var shape = AppContext.MainForm.MapData.FindSubcatchment(name);
            if (shape != null) 
            {
                this.deleteEntity(shape);
            }
            else 
            {
                this.project.DeleteObject(3, name);
            }
        }

        protected override void deleteNode(int lyrIndex, string name)
        {
            var shape = AppContext.MainForm.MapData.FindNode(lyrIndex, name);
            if (shape != null)
            {
                this.deleteEntity(shape);
            }
            else
            {
                // The project's object type index is 3 plus the node layer index, so layer 2
                // deletes from type 5.
                this.project.DeleteObject(3 + lyrIndex, name);
            }          
        }

        protected override void deleteLink(int lyrIndex, string name)
        {
            var shape = AppContext.MainForm.MapData.FindLink(lyrIndex, name);
            if (shape != null)
            {
                this.deleteEntity(shape);
            }
            else
            {
                // Links use the same 3-plus-layer-index mapping as nodes, so the layer index alone
                // decides which project list the name is removed from.
                this.project.DeleteObject(3 + lyrIndex, name);
            }          
        }

        #endregion // Deleting

        #region Options

        public void enable_arm() 
        {
            var main = AppContext.MainForm;
            // The module is enabled before RefreshLayer so that the redraw reflects the enabled
            // state.
            main.GetArmModule().SetEnabled(true);
            main.GetArmModule().RefreshLayer();
        }

        public bool IsARMEnabled 
        {
            get 
            {
                return AppContext.MainForm.GetArmModule().IsEnabled();
            }
        }

        public bool Is2DEnabled 
        {
            get 
            {
                return AppContext.MainForm.Get2DModule().Enabled;
            }
        }

        public bool IsErosionEnabled 
        {
            get 
            {
                return AppContext.MainForm.GetErosionModule().IsEnabled;
            }
        }

        public bool IsFloodAnalysisEnabled 
        {
            get 
            {
                return AppContext.MainForm.GetFloodAnalysisModule().Enabled;
            }
        }

        public bool CalculateNodeDepth 
        {
            get 
            {
                // The getter is the inverse of MainForm.ShowNotes.
                return !AppContext.MainForm.ShowNotes;
            }
            set 
            {
                // The setter acts only when the requested value differs from the current getter
                // result. false applies Option2 and true applies Option1; assigning the current
                // value does nothing.
                if (!value != AppContext.MainForm.ShowNotes) 
                {
                    LevelKind mode;
                    if (!value)
                    {
                        mode = LevelKind.Option2;
                    }
                    else 
                    {
                        mode = LevelKind.Option1;
                    }
                    FormReplace.ApplyRimElevMode(mode);
                }
            }

        }

        public bool CalculateSubcatchmentWidth 
        {
            get 
            {
                return !AppContext.MainForm.IsMapReady;
            }
            set 
            {
                // Same pattern as CalculateNodeDepth. Example: with IsMapReady false the getter
                // returns true; assigning false makes !value (true) differ from IsMapReady
                // (false), so Option4 is passed to UpdateFlowLength.
                if (!value != AppContext.MainForm.IsMapReady) 
                {
                    LevelKind mode;
                    if (!value) 
                    {
                            mode =  LevelKind.Option4;
                    }
                    else 
                    {
                        mode = LevelKind.Option3;
                    }

                    FormReplace.UpdateFlowLength(mode);

                }
            }
        }

        public void RunSimulation() 
        {
            // These remaining members only forward to base-class methods under Python-style names.
            Run();
        }

        public void refresh_output(string dest_folder = null) 
        {
            RefreshOutput(dest_folder);
        }

        public void export_input_file(string input_file_path) 
        {
            ExportInputFile(input_file_path);
        }

        public string ProjectFolder 
        {
            get 
            {
                return GetProjectFolder();
            }
        }

        public string ProjectName 
        {
            get 
            {
                return GetProjectName();
            }
        }

        public PythonDictionary Scenarios 
        {
            get 
            {
                return GetScenarios();
            
            }
        }

        #endregion
    }
}
