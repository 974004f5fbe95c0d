/*
 * Presents one LID unit placed in a subcatchment as properties over its Data string array. Numeric
 * getters parse a slot to a double or int, and fall back to zero when the text doesn't parse.
 * Setters validate the value, store it as text in its slot, and then call the owning
 * subcatchment's Changed so the edit is recorded. Slot 6 holds a flag shown as YES or NO, and
 * slots 8 and 7 together make up the report file path.
 */
using System.IO;

namespace PCSWMM.Scripts
{
    public class PyLIDUsage
    {
        private PySubcatchment pySubcatchment;
        private LidSection.TLIDUnit lidusage;

        internal PyLIDUsage(PySubcatchment pySubcatchment, LidSection.TLIDUnit lidusage)
        {
            this.pySubcatchment = pySubcatchment;
            this.lidusage = lidusage;
        }

        public string LIDName
        {
            get => lidusage.ID;
            set
            {
                // The name goes through the subcatchment's CheckLID before the ID is overwritten
                // and before Changed is called.
                this.pySubcatchment.CheckLID(value);
                lidusage.ID = value;
                pySubcatchment.Changed();
            }
        }
        public object AreaOfEachUnit
        {
            get => AppHelpers.ParseDoubleOrZero(lidusage.Data[1]);
            set
            {
                lidusage.Data[1] = PyValidate.CheckNumber(value);
                pySubcatchment.Changed();
            }
        }
        public int NumberOfUnits
        {
            get => AppHelpers.ToIntOrZero(lidusage.Data[0]);
            set
            {
                // Casting the int to object calls the same object-taking CheckNumber that the
                // other numeric slots use.
                lidusage.Data[0] = PyValidate.CheckNumber((object)value);
                pySubcatchment.Changed();
            }
        }
        public object SurfaceWidth
        {
            get => AppHelpers.ParseDoubleOrZero(lidusage.Data[2]);
            set
            {
                lidusage.Data[2] = PyValidate.CheckNumber(value);
                pySubcatchment.Changed();
            }
        }
        public object InitialSaturatedPercent
        {
            get => AppHelpers.ParseDoubleOrZero(lidusage.Data[3]);
            set
            {
                PyValidate.CheckPercent(value);
                // After the percent check, the value's own text is stored, and a null value stores
                // null.
                lidusage.Data[3] = value?.ToString();
                pySubcatchment.Changed();
            }
        }
        public object ImpervAreaTreatedPercent
        {
            get => AppHelpers.ParseDoubleOrZero(lidusage.Data[4]);
            set
            {
                PyValidate.CheckPercent(value);
                lidusage.Data[4] = value?.ToString();
                pySubcatchment.Changed();
            }
        }
        public string DrainFlowTo
        {
            get { return lidusage.Data[9]; }
            set
            {
                PyValidate.CheckName(value);
                lidusage.Data[9] = value?.ToString();
                pySubcatchment.Changed();
            }
        }
        public string ReturnOutflowToPerv
        {
            get
            {
                // Any text that converts to a non-zero integer reads as YES, for example "1".
                // Zero, or text that converts to zero, reads as NO.
                if (AppHelpers.ToIntOrZero(lidusage.Data[6]) != 0) return "YES";
                return "NO";
            }
            set
            {
                // Only a checked result exactly equal to YES stores "1", and anything else stores
                // "0". This matches the getter's non-zero test.
                var value_ = PyValidate.CheckList(FieldCatalog.PollutantUnitValues, value, null) == "YES" ? "1" : "0";
                lidusage.Data[6] = value_;
                pySubcatchment.Changed();
            }
        }
        public string DetailedReportFile
        {
            // Slot 8 is the directory and slot 7 the file name, so a folder in slot 8 and
            // "lid.txt" in slot 7 give folder\lid.txt.
            get => Path.Combine(lidusage.Data[8], lidusage.Data[7]);
            set
            {
                lidusage.SetFileName(value, null);
                pySubcatchment.Changed();
            }
        }

        public object PervAreaTreatedPercent
        {
            get => AppHelpers.ParseDoubleOrZero(lidusage.Data[5]);
            set
            {
                PyValidate.CheckPercent(value);
                lidusage.Data[5] = value?.ToString();
                pySubcatchment.Changed();
            }
        }
    }
}
