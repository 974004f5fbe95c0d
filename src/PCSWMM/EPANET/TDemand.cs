/*
 * Holds one demand entry of a junction as text: a demand value, a time pattern name and a
 * category, tied to the junction name given at construction. ToLineString turns the entry into an
 * input line, GetCellValues and ReadFromRow move it to and from a grid row, and Clone copies it
 * under the same name.
 */
using System;
using System.Windows.Forms;

namespace PCSWMM.EPANET
{
    [Serializable]
    public class TDemand
    {
        internal string JunName
        {
            get;
            private set;
        }

        public string Demand { get; set; } = "0";
        public string Pattern { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;

        public TDemand(string junctionName)
        {
            JunName = junctionName;
        }

        public override string ToString()
        {
            return JunName;
        }

        /// <summary>
        /// With a category, the pattern is also passed to PadField with width 16, and the category
        /// follows a ';', which starts a comment in an EPANET input line; without one the pattern
        /// ends the line.
        /// </summary>
        public string ToLineString(char separator)
        {
            string result;
            if (string.IsNullOrEmpty(Category))
            {
                result = SwmmInputWriter.PadField(12, Demand, 0, 0) + separator.ToString() + Pattern;
            }
            else
            {
                result = (((SwmmInputWriter.PadField(12, Demand, 0, 0) + separator.ToString()) + SwmmInputWriter.PadField(16, Pattern, 0, 0)) + separator.ToString()) + ";" + Category;
            }
            return result;
        }

        public TDemand Clone()
        {
            return new TDemand(JunName)
            {
                Demand = Demand,
                Pattern = Pattern,
                Category = Category
            };
        }

        /// <summary>
        /// The first cell holds the object itself, so that column shows JunName through ToString.
        /// </summary>
        internal object[] GetCellValues()
        {
            return new object[]
            {
                this,
                Demand,
                Pattern,
                Category
            };
        }

        /// <summary>
        /// A null cell value leaves the property null rather than empty.
        /// </summary>
        internal void ReadFromRow(DataGridViewRow row, string demandColumn, string patternColumn, string categoryColumn)
        {
            Demand = row.Cells[demandColumn].Value?.ToString();
            Pattern = row.Cells[patternColumn].Value?.ToString();
            Category = row.Cells[categoryColumn].Value?.ToString();
        }
    }
}
