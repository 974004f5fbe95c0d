/*
 * Parsed function record; Args stays null in a default instance.
 */
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    internal struct PyFunction
    {
        internal string Name;
        internal int Line;
        internal int Indent;
        internal List<string> Args;
    }
}
