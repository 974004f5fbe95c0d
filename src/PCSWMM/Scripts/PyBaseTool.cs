/*
 * Lets script-driven tools run against the main form and report back. Run clears the log, report
 * and error. It then runs execute on the UI thread through Invoke when called from another thread,
 * or calls it directly otherwise. execute shows a wait cursor, stops early if ValidateInputs
 * fails, and runs ExecuteCore, which calls Apply only while UpdateModel is true. Finish then runs
 * in every case: it restores the view, resets the cursor and moves the log text into Report.
 * Subclasses pick the entity ids to change through SetEntitiesFromGUI or SetEntities, and
 * HandleError records ErrorMsg and either throws or shows a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyBaseTool
    {
        protected string Title { get; set; }
        protected FormMain mainForm { get; }
        protected bool InvokeRequired { get; private set; }
        internal bool SelectedOnly { get; set; }

        string report;
        public string Report { get { return report; } }
        string errorMsg;
        public string ErrorMsg { get { return errorMsg; } }
        internal bool UpdateModel { get; set; } = true;
        /// <summary>
        /// Captures view state; Finish calls RestoreView on it at the end of every run.
        /// </summary>
        internal ViewStateSnapshot monitor = new ViewStateSnapshot();

        /// <summary>
        /// Ids of the shapes to change; null means not chosen yet, in which case SetEntities fills
        /// it.
        /// </summary>
        protected List<long> EntitiesFromGUI;
        /// <summary>
        /// Entities supplied by a script; consulted only while EntitiesFromGUI is still null.
        /// </summary>
        protected List<PyEntity> EntitiesFromScript;
        
        /// <summary>
        /// Text gathered during one run; Finish copies it into Report and empties it.
        /// </summary>
        protected StringBuilder logBuilder = new StringBuilder();

        internal PyBaseTool()
        {
            mainForm = AppContext.MainForm;
        }

        protected void EnsureModelConnection()
        {
            mainForm.GetActiveProject()?.EnsureConnection();
            mainForm.RefreshAllLayerStates();
        }

        internal void SetEntitiesFromGUI(bool selectedOnly, TGIS_LayerVector layer)
        {
            if (selectedOnly)
            {
                EntitiesFromGUI = AppHelpers.GetSelectedShapeIds(layer);
            }
            else
            {
                EntitiesFromGUI = AppHelpers.GetAllShapeIds(layer);
            }
        }
        /// <summary>
        /// Resolves the ids to change in this order: ids already set, else the script's entities,
        /// else every shape in the layer. Example: a layer with 10 shapes and 3 script entities
        /// gives 3 ids and raises SelectedOnly. Once filled, EntitiesFromGUI stays set, so later
        /// calls reuse it instead of re-reading the layer.
        /// </summary>
        protected bool SetEntities(TGIS_LayerVector layer)
        {
            var totalUids = AppHelpers.GetAllShapeIds(layer);
            if (EntitiesFromGUI == null) //If the user has not specified the uids of the layer to be overwritten
            {
                if (EntitiesFromScript == null)
                    EntitiesFromGUI = totalUids; //all entities are changed.
                else
                    EntitiesFromGUI = GetEntitiesFromScript(); //entities to change set from script
            }
            if (EntitiesFromGUI == null || EntitiesFromGUI.Count == 0)
            {
                HandleError(string.Format(StringTable.GetLocalizedString("1883"), layer.Name));
                return false;
            }
            // SelectedOnly is only ever raised here, never lowered; a subset of the layer counts
            // as a selection.
            if (SelectedOnly == false)
                SelectedOnly = EntitiesFromGUI.Count < totalUids.Count;
            return true;
        }
        /// <summary>
        /// Needs EntitiesFromScript to be non-null; copies each Uid in order, and an empty script
        /// list yields an empty list that SetEntities then reports as an error.
        /// </summary>
        protected List<long> GetEntitiesFromScript()
        {
            List<long> uids = new List<long>();
            if (EntitiesFromScript.Count > 0)
            {
                for (int k = 0; k < EntitiesFromScript.Count; k++)
                {
                    uids.Add(EntitiesFromScript[k].Uid);
                }
            }
            return uids;
        }

        public void Run()
        {
            logBuilder.Clear();
            report = null;
            errorMsg = null;
            // Stored so that HandleError knows execute was marshalled from another thread.
            InvokeRequired = mainForm.InvokeRequired;
            if (InvokeRequired)
            {
                // Invoke blocks until execute finishes on the UI thread, so Report and ErrorMsg
                // are ready when Run returns.
                mainForm.Invoke(
                    new Action(
                        delegate { execute(); }));
            }
            else
            {
                execute();
            }
        }

        void execute()
        {
            try
            {
                AppHelpers.ShowWaitCursor();
                // Returning here still passes through the finally block, so Finish runs and Report
                // holds anything logged during validation.
                if (!ValidateInputs())
                    return;
                ExecuteCore();
            }
            finally
            {
                Finish();
            }
        }

        internal void CheckSWMMProject()
        {
            if (mainForm.GetActiveProject() == null)
                throw new Exception("Please open a PCSWMM/SWMM5 project first.");
        }

        internal bool Validate()
        {
            return ValidateInputs();
        }

        protected virtual bool ValidateInputs()
        {
            return true;
        }

        protected virtual void ExecuteCore()
        {
            if (UpdateModel)
                Apply();
        }

        protected virtual void Apply()
        {

        }

        protected virtual void Finish()
        {
            monitor.RestoreView();
            AppHelpers.ResetCursor();
            report = logBuilder.ToString();
            logBuilder.Clear();
        }

        /// <summary>
        /// Succeeds only when the name resolves to a pixel layer that LayerHelper accepts as a grid
        /// image. A height range with MaxHeight below MinHeight is recalculated before the layer is
        /// handed back.
        /// </summary>
        protected bool ValidateDEM(string name, out TGIS_LayerPixel lyrDEM)
        {
            lyrDEM = null;
            if (String.IsNullOrEmpty(name))
            {
                HandleError(StringTable.GetLocalizedString("6635"));
                return false;
            }
            TGIS_LayerPixel dem = mainForm.TGIS.Get(name) as TGIS_LayerPixel;
            if (dem != null && LayerHelper.IsGridImageLayer(dem))
            {
                lyrDEM = dem;
                if (lyrDEM.MaxHeight < lyrDEM.MinHeight)
                    lyrDEM.Recalculate();
                return lyrDEM != null;
            }
            HandleError(string.Format(StringTable.GetLocalizedString("1992"), name));
            return false;
        }

        internal void Log(string text = "")
        {
            logBuilder.AppendLine(text);
        }

        internal void LogHeader(string text)
        {
            text = AppHelpers.BuildCopyrightLine(Title, null) + "\r\n" + text;
            logBuilder.Insert(0, text);
        }

        /// <summary>
        /// Off the UI thread the message is thrown so the script caller receives it. Otherwise it
        /// is shown in a box and the method returns, so callers must act on their own return value.
        /// </summary>
        protected void HandleError(string text)
        {
            errorMsg = text;
            if (InvokeRequired || mainForm.InvokeRequired)
                throw new Exception(text);
            else
                FormMessage.ShowTextWithCaptionAndIcon(text, Title, MessageBoxIcon.Error);
        }
    }
}
