/*
 * Generates sequential IDs from a prefix. It either appends a running counter or, when the prefix
 * holds one run of '#' characters, puts the zero-padded counter in place of that run. The
 * constructor trims the prefix and parses the format once. GenerateId reads NextID, then advances
 * it by the caller's step; GetNextId and NextId both forward to it.
 */
namespace PCSWMM
{
    using System;

    [Serializable]
    public class TIDPrefix
    {
        public string Prefix;
        /// <summary>
        /// Counter used for the next generated ID; starts at 1.
        /// </summary>
        public int NextID;
        public bool HasFormat;
        public string FormatStr;
        public string Separator;

        public TIDPrefix(string prefix)
        {
            if (prefix != null)
            {
                prefix = prefix.Trim();
            }
            this.Prefix = prefix;
            this.NextID = 1;
            this.HasFormat = false;
            if (!string.IsNullOrEmpty(this.Prefix))
            {
                this.ParseFormat();
            }
        }

        public override string ToString()
        {
            return this.Prefix;
        }

        /// <summary>
        /// Finds the first '#', collects the unbroken run of '#' into FormatStr and sets HasFormat.
        /// A second run later on, as in "A##B#", clears Prefix and leaves HasFormat false. A prefix
        /// with no '#' keeps HasFormat false.
        /// </summary>
        private void ParseFormat()
        {
            int index;
            char[] chars = this.Prefix.ToCharArray();
            for (index = 0; index < chars.Length; index++)
            {
                if (chars[index] == '#')
                {
                    break;
                }
            }
            if (index < chars.Length)
            {
                string format = string.Empty;
                while ((index < chars.Length) && (chars[index] == '#'))
                {
                    format = format + "#";
                    index++;
                }
                while (index < chars.Length)
                {
                    if (chars[index] == '#')
                    {
                        this.Prefix = string.Empty;
                        this.HasFormat = false;
                        return;
                    }
                    index++;
                }
                this.HasFormat = true;
                this.FormatStr = format;
            }
        }

        public string GenerateId(int step)
        {
            string id;
            if (this.HasFormat && !string.IsNullOrEmpty(this.Prefix))
            {
                id = this.NextID.ToString();
                // Pads the counter with leading zeros to the width of the '#' run. With FormatStr
                // "###" and NextID 7 this gives "007", so "P-###" yields "P-007". A counter wider
                // than the run is not cut.
                int padding = this.FormatStr.Length - id.Length;
                if (padding > 0)
                {
                    for (int i = 0; i < padding; i++)
                    {
                        id = "0" + id;
                    }
                }
                id = this.Prefix.Replace(this.FormatStr, id);
            }
            else
            {
                // Without a format the counter is simply appended: prefix "J" with NextID 12 gives
                // "J12".
                id = this.Prefix + this.NextID.ToString();
            }
            // Advances only after the ID is built, so the returned ID uses the value before the
            // step. A step of 0 repeats the same ID.
            this.NextID += step;
            return id;
        }

        /// <summary>The next ID, see GenerateId.</summary>
        public string GetNextId(int step)
        {
            return this.GenerateId(step);
        }

        /// <summary>The next ID, see GenerateId.</summary>
        public string NextId(int step)
        {
            return this.GenerateId(step);
        }
    }
}
