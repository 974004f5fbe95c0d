/*
 * Exposes a land use to scripts: Data slots 0 to 2 as numbers, slot 3 as the description, and its
 * nonpoint sources as buildup and washoff wrappers. The project and the TLanduse are only assigned
 * in SetObject, so the indexers and dictionaries depend on that call having run. Indexing Buildup
 * or Washoff checks the pollutant, then fetches the source through GetOrAddNonpointSource.
 * Buildups and Washoffs wrap only the sources already in the list.
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyLandUse : PyNonVisualObject
    {
        TProject project;
        public ReadOnlyIndexProperty<string, PyBuildup> Buildup;
        public ReadOnlyIndexProperty<string, PyWashoff> Washoff;
        internal TLanduse Landuse { get; private set; }

        /// <summary>
        /// A new dictionary with new wrappers is built on each access.
        /// </summary>
        public IronPython.Runtime.PythonDictionary Buildups
        {
            get { return getBuildups(); }
        }

        public IronPython.Runtime.PythonDictionary Washoffs
        {
            get { return getWashoffs(); }
        }

        public string Description
        {
            get { return this.Object.Data[3]; }
            set
            {
                // Stored without validation, unlike the numeric slots, which go through
                // SetVauleProp.
                Object.Data[3] = value;
                this.Changed();
            }
        }
        public object SweepInterval
        {
            get { return AppHelpers.ParseDoubleOrZero(this.Object.Data[0]); }
            set
            {
                this.SetVauleProp(0, value);
            }
        }

        public object Availability
        {
            get { return AppHelpers.ParseDoubleOrZero(this.Object.Data[1]); }
            set
            {
                this.SetVauleProp(1, value);
            }
        }

        public object LastSwept
        {
            get { return AppHelpers.ParseDoubleOrZero(this.Object.Data[2]); }
            set
            {
                this.SetVauleProp(2, value);
            }
        }

        public PyLandUse()
        {
            Buildup = new ReadOnlyIndexProperty<string, PyBuildup>(getBuildup);
            Washoff = new ReadOnlyIndexProperty<string, PyWashoff>(getWashoff);
        }

        private PyBuildup getBuildup(string pollutant)
        {
            // The pollutant is checked against the project before the source is looked up.
            PyValidate.CheckPollutant(pollutant, project);
            return new PyBuildup(this, Landuse.GetOrAddNonpointSource(pollutant));
        }

        private PyWashoff getWashoff(string pollutant)
        {
            PyValidate.CheckPollutant(pollutant, project);
            return new PyWashoff(this, Landuse.GetOrAddNonpointSource(pollutant));
        }

        private IronPython.Runtime.PythonDictionary getWashoffs()
        {
            IronPython.Runtime.PythonDictionary pyDict = new PythonDictionaryExt();
            TNonpointSource source;
            // Each entry is keyed by the source's ID and wraps that same source object.
            for (int i = 0; i < Landuse.NonpointSources.Count; i++)
            {
                source = Landuse.NonpointSources[i];
                pyDict.Add(source.ID, new PyWashoff(this, source));
            }

            return pyDict;
        }

        private IronPython.Runtime.PythonDictionary getBuildups()
        {
            IronPython.Runtime.PythonDictionary pyDict = new PythonDictionaryExt();
            TNonpointSource source;
            for (int i = 0; i < Landuse.NonpointSources.Count; i++)
            {
                source = Landuse.NonpointSources[i];
                pyDict.Add(source.ID, new PyBuildup(this, source));
            }
            return pyDict;
        }

        internal override void SetObject(TObject obj, TBaseProject project)
        {
            // Both fields are set before base.SetObject. project becomes null when the given
            // project is not a TProject.
            this.project = project as TProject;
            Landuse = obj as TLanduse;
            base.SetObject(obj, project);
        }

    }
}
