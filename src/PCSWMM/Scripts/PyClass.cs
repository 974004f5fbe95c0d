/*
 * Parsed class record: name, line, indent, nested classes and functions; both lists are null in a
 * default struct until assigned.
 */
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    internal struct PyClass
    {
        internal string Name;
        internal int Line;
        internal List<PyClass> SubClasses;
        internal List<PyFunction> Functions;
        internal int Indent;
    }
}
