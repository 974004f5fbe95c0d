/*
 * Resizes the project's conduits through a PipeSizingRun, using a minimum diameter and three
 * options for pipe crowns, node inverts and node rims. ValidateInputs requires a SWMM project, a
 * positive minimum diameter, a conduit layer, a valid entity selection and existing simulation
 * output. ExecuteCore builds the run, sizes the entities and applies the results, and Apply later
 * commits them. Apply works on the run that ExecuteCore created, so ExecuteCore must run first.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    /// <inheritdoc cref="IPyPipeSizing" />
    public class PyPipeSizing : PyBaseTool
    {
        private TGIS_LayerVector lyrConduit;
        private PipeSizingRun pipeSizing;

        /// <inheritdoc cref="IPyPipeSizing.Conduits" />
        public List<PyEntity> Conduits
        {
            // The script's conduit list is stored in the base class's EntitiesFromScript, so
            // reading and writing Conduits share that one list.
            get { return EntitiesFromScript; }
            set { EntitiesFromScript = value; }
        }

        /// <inheritdoc cref="IPyPipeSizing.MinDiameter" />
        public double MinDiameter { get; set; } = 0.3;

        /// <inheritdoc cref="IPyPipeSizing.PreservePipeCrown" />
        public bool PreservePipeCrown { get; set; } = true;

        /// <inheritdoc cref="IPyPipeSizing.AdjustNodeInvert" />
        public bool AdjustNodeInvert { get; set; }

        /// <inheritdoc cref="IPyPipeSizing.PreserveNodeRim" />
        public bool PreserveNodeRim { get; set; } = true;

        internal PyPipeSizing()
        {
            Title = Localizer2.GetLocalizedString("6767");
        }

        protected override bool ValidateInputs()
        {
            CheckSWMMProject();
            // A minimum diameter of zero or less is rejected before any layer lookup.
            if (MinDiameter <= 0)
            {
                HandleError("Minimum diameter must be greater than 0.");
                return false;
            }
            lyrConduit = (TGIS_LayerVector)mainForm.GisViewer.Get(AppConstants.ObjectTypeNames[5]);
            if (lyrConduit == null)
            {
                HandleError(Localizer2.GetLocalizedString("731"));
                return false;
            }
            if (!SetEntities(lyrConduit))
                return false;
            // Sizing needs simulation results, so a context with no output stops the tool with an
            // error that names the expected results file.
            if (mainForm.GetContext().GetOutput() == null)
            {
                string error = string.Format(Localizer2.GetLocalizedString("1905"), mainForm.Settings.ResultsFileName)
                    + "\r\n\r\n" + Localizer2.GetLocalizedString("732")
                    + "\r\n\r\n" + Localizer2.GetLocalizedString("733");
                HandleError(error);
                return false;
            }
            return true;
        }

        protected override void ExecuteCore()
        {            
            // A new run is created on each execution, so Apply always commits the most recent
            // sizing.
            pipeSizing = new PipeSizingRun();
            pipeSizing.StartSizing(EntitiesFromGUI, MinDiameter, PreservePipeCrown, AdjustNodeInvert, PreserveNodeRim);
            pipeSizing.ApplyResults();
            base.ExecuteCore();
        }

        protected override void Apply()
        {
            pipeSizing.CommitChanges();
        }
    }
}
