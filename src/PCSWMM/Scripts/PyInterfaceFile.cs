/*
 * Represents one interface-file line of three fields: the use-or-save keyword, the file type and
 * the file path. Constructing from a line splits it into fields and unquotes the path, and
 * GetIfileString rebuilds the line with the path quoted again.
 */
using System;
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    public class PyInterfaceFile
    {
        public string UseOrSave;
        public string Type;
        public string File;

        public PyInterfaceFile(string useOrSave, string type, string file)
        {
            UseOrSave = useOrSave;
            Type = type;
            File = file;
        }

        public PyInterfaceFile(string line)
        {
            List<string> keys = new List<string>();
            int count = 0;

            AppHelpers.SplitQuotedFields(line, ref keys, ref count);

            // Any other field count leaves all three fields null.
            if (keys.Count == 3)
            {
                UseOrSave = keys[0];
                Type = keys[1];
                File = AppHelpers.StripQuotes(keys[2]);
            }
        }

        internal string GetIfileString()
        {
            return UseOrSave + " " + Type + " \"" + File  + "\"";
        }

        public override string ToString()
        {
            return File;
        }
    }
}
