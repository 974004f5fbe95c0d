/*
 * Exposes a time pattern to scripts: its comment, its type keyword and its multipliers. The type
 * is stored as an index into FieldCatalog.PatternTypeKeywords. The number of multipliers read or
 * written is whatever pattern.GetPeriodCount reports. The type and multiplier setters validate,
 * write into the TPattern and then call Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCSWMM.Scripts
{
    public class PySWMMPattern : PyNonVisualObject
    {
        private TPattern pattern;

        internal override void SetObject(TObject tobject, TBaseProject project)
        {
            // The cast comes before the base call so that pattern is set. An object that isn't a
            // TPattern leaves it null.
            pattern = tobject as TPattern;
            base.SetObject(tobject, project);
        }

        public string Description
        {
            get
            {
                return pattern.Comment;
            }

            set
            {
                // Writes the comment directly without calling Changed.
                pattern.Comment = value;
            }
        }

        public string Type
        {
            get
            {
                return FieldCatalog.PatternTypeKeywords[pattern.PatternType];
            }

            set
            {
                // The checked result isn't used. The stored index comes from the value as passed,
                // looked up by FindPrefixIndex in the same keyword list.
                PyValidate.CheckList(FieldCatalog.PatternTypeKeywords, value);

                pattern.PatternType = AppHelpers.FindPrefixIndex(value, FieldCatalog.PatternTypeKeywords, 4);

                Changed();
            }
        }

        public object[] Multipliers
        {
            get
            {
                return getData();
            }

            set
            {
                setData(value);
            }
        }

        private object[] getData()
        {
            // Only the first count entries of pattern.Data are returned, as their stored values.
            int count = pattern.GetPeriodCount();
            List<object> list = new List<object>();

            for (int i = 0; i < count; i++)
            {
                list.Add(pattern.Data[i]);
            }

            return list.ToArray();
        }

        private void setData(object[] value)
        {
            int count = pattern.GetPeriodCount();

            // For example, if GetPeriodCount gives 24 and 12 values are passed, this throws with
            // the type, 24 and 12 in the message, and nothing is written.
            if (count != value.Length)
            {
                throw new Exception(Type + string.Format(" patterns requires {0} multipliers, but {1} is given.", count, value.Length));
            }

            // Every entry is validated before any is written, so a bad entry part way through
            // leaves the pattern as it was.
            foreach (object entry in value)
                PyValidate.CheckNumber(entry);

            for (int i = 0; i < count; i++)
            {
                // Each entry is stored as its ToString text.
                pattern.Data[i] = value[i].ToString();
            }

            Changed();
        }
    }
}
