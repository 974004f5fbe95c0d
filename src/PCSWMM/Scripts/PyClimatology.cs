/*
 * Wraps one project's climatology record for scripts. The constructor notes whether the project is
 * the one active in the main form, keeps its climatology, and hands itself to six section
 * wrappers. It also gives helpers to turn stored strings into doubles and to write a script array
 * back into a stored string array. SetArray ends each successful write with Changed, which flags
 * the main form's project as modified only when this wrapper belongs to the active project.
 */
namespace PCSWMM.Scripts
{
    public class PyClimatology
    {
        private bool isCurrentProject;
        public readonly PyTemperature Temperature;
        public readonly PyEvaporation Evap;
        public readonly PyWindSpeed WindSpeed;
        public readonly PySnowMelt SnowMelt;
        public readonly PyArealDepletion ArealDepletion;
        public readonly PyAdjustments Adjustments;
        internal TClimatology Climatology;

        internal bool IsCurrentProject
        {
            get { return isCurrentProject; }
        }

        internal PyClimatology(TProject project)
        {
            // The casts to object force a reference comparison, so only this exact project
            // instance counts as the active one.
            isCurrentProject = (object)project == (object)AppContext.MainForm.GetActiveProject();
            // A null project leaves Climatology null instead of throwing.
            Climatology = project?.Climatology;

            Temperature = new PyTemperature(this);
            Evap = new PyEvaporation(this);
            WindSpeed = new PyWindSpeed(this);
            SnowMelt = new PySnowMelt(this);
            ArealDepletion = new PyArealDepletion(this);
            Adjustments = new PyAdjustments(this);            
        }

        internal static double[] GetDoubleArray(string[] data)
        {
            double[] arr = new double[data.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = AppHelpers.ParseDoubleOrZero(data[i]);
            }
            return arr;
        }

        internal void SetArray(ref string[] storeAs, object obj)
        {
            var list = PCSWMMpy.GetArray<object>(obj);
            // The incoming list must match the stored length exactly. For a 12-element store, 12
            // items are copied one by one, while 11 or 13 items, or a null list, throw before
            // anything is written.
            if (list != null && list.Count == storeAs.Length)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Null items are stored as null rather than as text.
                    storeAs[i] = list[i]?.ToString();
                }
            }
            else
            {
                throw new System.Exception(string.Format("Array of {0} elements is reqired.", storeAs.Length));
            }
            Changed();
        }

        internal void Changed()
        {
            // Edits to any other project are not flagged in the main form.
            if (isCurrentProject)
            {
                AppContext.MainForm?.SetProjectChanged(true);
            }
        }
    }
}
