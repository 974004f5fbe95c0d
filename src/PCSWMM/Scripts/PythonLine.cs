/*
 * Infers static types for one line of an IronPython script, so that other code can tell what a
 * variable or expression refers to. The constructor parses the line once: its leading spaces, then
 * either an assignment target with its right-hand side or a for line's loop variables and iterated
 * expression. Type lookups walk that expression segment by segment, resolving each one against the
 * previous type through fixed tables of known collection members and, failing those, reflection. A
 * segment naming a whole collection stores its element type in a static map keyed by variable name
 * and reports the variable as a PythonDictionary, so a later loop or indexer can recover the
 * element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PCSWMM.Scripts
{
    internal class PythonLine
    {

        internal int LineNumber; // Line number
        internal string Text; // Line text
        /// <summary>
        /// Only space characters are counted, so a tab ends the count and a tab-indented line
        /// reports 0.
        /// </summary>
        internal int Spaces; // Num spaces at start of line
        /// <summary>
        /// For a for line this is the first loop variable, e.g. k in 'for k, v in d.iteritems():'.
        /// </summary>
        internal string Variable; // Variable being assigned, used in var declaration
        /// <summary>
        /// Set only when a for line has more than four tokens and the fourth is 'in', i.e. the
        /// second of two loop variables.
        /// </summary>
        private string dictVariable; // Variable being iterated, used if dictionary with iteritems defined.
        /// <summary>
        /// Holds expression text, not a type name: the right side of an assignment or, for a for
        /// line, the iterated expression without its trailing colon, e.g. 'd.iteritems()'.
        /// </summary>
        internal string VariableType;
        /// <summary>
        /// True for null or empty text; checkAssignment and IsFunction do nothing on such a line.
        /// </summary>
        private bool emptyLine;
        private bool isForIn;
        internal PythonFunction Fn; // If def defining function
        /// <summary>
        /// Set by GetVariableType(Type, string) when the segment just resolved named a whole known
        /// collection without an index; callers read it right after that call, so it only describes
        /// the most recent segment.
        /// </summary>
        private bool isDictionary;

        /// <summary>
        /// Shared by every PythonLine: maps an assigned variable name to the element type of the
        /// collection it holds. It is null until InitDictionaryTypes runs.
        /// </summary>
        private static Dictionary<string, Type> dictionTypes;

        internal PythonLine(string line, int lineNumber)
        {
            // Only one trailing semicolon is dropped, so that a statement terminator does not end
            // up in VariableType.
            if (line != null)
                if (line.EndsWith(";"))
                    line = line.Substring(0, line.Length - 1);

            Text = line;
            LineNumber = lineNumber;

            emptyLine = String.IsNullOrEmpty(line);
            isForIn = false;

            // emptyLine and isForIn are set before this point because checkAssignment skips empty
            // lines and may switch isForIn on.
            checkSpaces();
            checkAssignment();
        }

        public override string ToString()
        {
            return Text;
        }

        private void checkSpaces()
        {
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] != ' ')
                    break;
                Spaces++;
            }
        }

        private void checkAssignment()
        {
            if (emptyLine)
                return;

            // The first '=' splits the line, so 'x = a == b' gives Variable 'x'; a line that
            // begins with '=' (pos 0) is not treated as an assignment.
            int pos = Text.IndexOf('=');

            if (pos > 0)
            {
                Variable = Text.Substring(0, pos).Trim();
                VariableType = Text.Substring(pos + 1).Trim();
            }
            else
            {
                // Any line that contains 'for ' anywhere is tried as a loop.
                if (Text.IndexOf("for ") >= 0)
                {
                    // Splitting on spaces and commas turns 'for k, v in d.iteritems():' into [for,
                    // k, v, in, d.iteritems():], five tokens, and 'for x in items:' into four.
                    string[] vars = Text.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (vars.Length >= 4)
                    {
                        Variable = vars[1];

                        pos = vars.Length - 1;
                        vars[pos] = vars[pos].TrimEnd();
                        // The last token loses its final character, the colon, so VariableType
                        // becomes 'd.iteritems()' or 'items'.
                        VariableType = vars[pos].Substring(0, vars[pos].Length - 1); //remove Last Letter :

                        isForIn = true;
                        // With five or more tokens and 'in' in fourth place, the second loop
                        // variable (v) is kept for loops over dictionary items.
                        if (vars.Length > 4)
                        {
                            if (vars[3] == "in")
                                dictVariable = vars[2];
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Recognises 'def name(args):' after trimming and, as a side effect, builds Fn from the
        /// text between 'def ' and the colon (e.g. 'foo(a, b)') with this line's number and indent.
        /// Otherwise it returns false and leaves Fn unchanged.
        /// </summary>
        internal bool IsFunction()
        {
            if (!emptyLine)
            {
                string line = Text.Trim();
                if (line.StartsWith("def ") && line.EndsWith(":"))
                {
                    line = line.Substring(4); // remove def
                    line = line.Substring(0, line.Length - 1).Trim(); // remove :

                    Fn = new PythonFunction(line, LineNumber, Spaces);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the type of varName as defined by this line. The base name of VariableType goes
        /// to the caller-supplied getVariableType callback together with startLine, and the rest of
        /// the expression is then followed through checkNextOperation. The result is null when
        /// getVariableName fails, e.g. for a bare name such as 'y = x'.
        /// </summary>
        internal Type GetVariableType(string varName, Func<string, int, Type> getVariableType, int startLine)
        {
            string fullType, firstSubType, nextOp = null;
            if (getVariableName(out fullType,out firstSubType, out nextOp))
            {
                Type type = getVariableType(fullType, startLine);
                // A PythonDictionary base means its element type was recorded earlier in
                // dictionTypes under that variable name.
                if (type != null && type.FullName == "IronPython.Runtime.PythonDictionary")
                {
                    //check dictai here
                    if (this.isForIn)
                    {
                        // In a loop, only itervalues()/values() matched against the first loop
                        // variable, or iteritems()/items() matched against the second, yield the
                        // stored element type. Any other loop over a dictionary, including one
                        // over its keys, ends as null.
                        if (dictionTypes.ContainsKey(fullType))
                        {
                            Type t;
                            dictionTypes.TryGetValue(fullType, out t);
                            if (nextOp == "itervalues()" || nextOp == "values()")
                            {
                                if (varName == Variable)
                                    return t;
                            }
                            if (nextOp == "iteritems()"|| nextOp=="items()")
                            {
                                if (varName == dictVariable)
                                    return t;
                            }
                        }
                        // Clearing type makes the general path below return null for the remaining
                        // loop forms.
                        type = null;
                    }
                    else if (isIndexArgs(firstSubType))
                    {
                        // An indexed dictionary such as d['J1'] yields the stored element type
                        // directly, and any remaining chain such as .Name is then followed.
                        dictionTypes.TryGetValue(fullType, out type);
                        type = checkNextOperation(type, varName, nextOp);
                        return type;
                    }
                }
                
                // Indexing on the base (the args from getVariableName) unwraps arrays and lists
                // before the chain is walked; in a loop the final type is unwrapped once more, to
                // the element the loop variable receives.
                type = CheckArrayType(type, firstSubType);
                type = checkNextOperation(type, varName, nextOp);

                if (this.isForIn)
                    type = checkArrayType(type);

                return type;
            }
            return null;
        }

        /// <summary>
        /// Walks a dotted chain from left to right, resolving each segment against the previous
        /// type, and stops with null as soon as one segment fails. Example 'GetX(a.b).Name': '(' is
        /// at 4, its matching ')' at 8 and the next '.' at 9, so the segment is 'GetX(a.b)' and the
        /// rest is 'Name'. Dots inside the first parenthesised group therefore do not split the
        /// chain.
        /// </summary>
        private Type checkNextOperation(Type type, string varName, string nextOp)
        {
            while (nextOp != null)
            {
                if (type==null)
                    break;

                int pos;
                string currentVar;
                int posOpenBracket = nextOp.IndexOf('(');
                if(posOpenBracket>0)
                {
                    int posCloseBracket = getEndBracketPoistion(nextOp, posOpenBracket);
                    pos =nextOp.IndexOf('.',posCloseBracket);
                }
                else
                {
                    pos = nextOp.IndexOf('.');
                    if (posOpenBracket > 0 && pos > posOpenBracket)
                        pos = 0;
                }
                if (pos > 0)
                {
                    currentVar = nextOp.Substring(0,pos);
                    nextOp = nextOp.Substring(pos + 1);
                }
                else
                {
                    currentVar = nextOp;
                    nextOp = null;
                }
                //chain of iter methods After dictionary
                
                type = GetVariableType(type, currentVar);
                // A segment naming a whole collection records its element type under varName and
                // turns the running type into PythonDictionary, which is what later loops and
                // indexers look up.
                if (this.isDictionary)
                {
                    addDictionType(varName, type);
                    type=typeof(IronPython.Runtime.PythonDictionary);
                }
                // args is recomputed from brackets in varName, not in the segment. Because varName
                // is passed by ref, a bracketed varName is also cut back to its bare name for
                // later registrations. With null args, CheckArrayType applies only its for-loop
                // unwrapping.
                string args = null;
                checkArguments(ref varName, ref args);
                type = CheckArrayType(type, args);
            }
            return type;
        }

        /// <summary>
        /// Returns the index of the ')' that matches the '(' at posOpenBracket, tracking nesting
        /// depth: in 'f(g(1))' with the open bracket at 1 the result is 6. It returns 0 when the
        /// brackets are unbalanced, which makes the caller search for '.' from the start.
        /// </summary>
        private int getEndBracketPoistion(string nextOp, int posOpenBracket)
        {
            int pos = 0;
            int count = 1;
            for(int i=posOpenBracket+1;i<nextOp.Length;i++)
            {
                if (nextOp[i] == ')')
                    count--;
                else if(nextOp[i]=='(')
                    count++;
                if (count == 0)
                {
                    pos = i;
                    break;
                }
            }
            return pos;
        }

        /// <summary>
        /// True only for text that, once trimmed, is '[...]' with something inside: '[key]' passes,
        /// while '[]', empty, null and '(1)' do not.
        /// </summary>
        private bool isIndexArgs(string args)
        {
            if (args != null)
                args = args.Trim();
            if (String.IsNullOrEmpty(args))
                return false;
            if(args.StartsWith("[") && args.EndsWith("]"))
            {
                return args.Length > 2;
            }
            return false;
        }

        /// <summary>
        /// Splits VariableType into a base name, the bracketed text after it and the chain after
        /// the first '.'. A for line always succeeds. Otherwise success needs a '.' after position
        /// 0, or else a '[' or '(' after position 0: 'd[key]' gives 'd' and '[key]', while a bare
        /// 'x' returns false.
        /// </summary>
        private bool getVariableName(out string variableName, out string args, out string nextOp)
        {

            if (isForIn)
            {
                variableName = checkSubitem(VariableType,out nextOp, out args);
                return true;
            }

            int pos = VariableType.IndexOf('.');
            variableName=checkSubitem(VariableType, out nextOp, out args);
            if (pos<0) //check pcpy.call -> IndexOf pcpy =-1 so should skip this this
            {
                // With no '.', brackets override the split from checkSubitem, and pos from here
                // also decides the return value.
                pos = VariableType.IndexOf('[');
                if (pos > 0)
                {
                    variableName = VariableType.Substring(0, pos);
                    args = VariableType.Substring(pos);
                }
            }

            if (pos<0)
            {
                pos = VariableType.IndexOf('(');
                if (pos > 0)
                {
                    variableName = VariableType.Substring(0, pos);
                    args = VariableType.Substring(pos);
                }
            }

            return pos > 0;
        }

        /// <summary>
        /// Cuts at the first '.' of the VariableType field. The part before it is split by
        /// ScriptEditorHelper.GetKeywordWithoutBrace into a keyword plus the trailing remainder
        /// (args), and the part after it becomes nextOp. The parameter is used as the whole text
        /// only when no '.' follows position 0.
        /// </summary>
        private string checkSubitem(string variableType,out string nextOp, out string args)
        {
            nextOp = null;
            string fullKeyword = variableType;
            int pos = VariableType.IndexOf('.');

            if (pos > 0)
            {
                nextOp = VariableType.Substring(pos + 1); //remove .
                fullKeyword = VariableType.Substring(0, pos);
            }
            string firstKeyword = ScriptEditorHelper.GetKeywordWithoutBrace(fullKeyword);
            // The keyword is a prefix of fullKeyword, and whatever follows it, such as '[0]', is
            // returned as args.
            args = fullKeyword.Substring(firstKeyword.Length);
            fullKeyword = firstKeyword;
            return fullKeyword;
        }

        /// <summary>
        /// Resolves one chain segment against type by trying the fixed indexer table, then the
        /// known-collection tables, then reflection; the first hit wins. isDictionary is reset
        /// first so that it reflects only this segment.
        /// </summary>
        internal Type GetVariableType(Type type, string variableName)
        {
            string args;
            string keywords = ScriptEditorHelper.GetKeywordWithoutBrace(variableName);

            args = variableName.Substring(keywords.Length);
            keywords = keywords.Trim();
            isDictionary = false;

            if (isIndexType(keywords, ref type))
                return type;
            if (isDictionaryType(keywords,args, ref type))
                    return type;

            return GetMemberType(type, keywords, args);
        }

        

        /// <summary>
        /// Maps collection members of known script types to their element type, replaces type in
        /// place and returns true on a match. isDictionary is set only when no '[' index follows:
        /// 'Junctions' on a SWMM object sets it, but 'Junctions["J1"]' does not.
        /// </summary>
        private bool isDictionaryType(string keywords, string indexer,ref Type type)
        {
            if (type == null)
                return false;
            
            bool isDict = false;
            bool expectArgument = true;
             indexer = indexer?.Trim();
            if (String.IsNullOrEmpty(indexer) || indexer[0] != '[')
                expectArgument = false;

            // After this match type is PyTimeSeriesLocation, which none of the tables below match,
            // so isDict stays true.
            if ("PCSWMM.Scripts.PyTimeSeriesFunction".Equals(type.FullName) && "Locations".Equals(keywords))
            {
                type = typeof(PyTimeSeriesLocation);
                isDict = true;
            }
            if (isEPANET(keywords, ref type))
                isDict = true;
            else if (isSubcatchment(keywords, ref type) || isSWMM(keywords, ref type) || isNodeInflows(keywords,ref type))
                isDict = true;
            else if (isLanduse(keywords, ref type))
                isDict = true;
            else if (isLayerAttributes(keywords,ref type))
                isDict = true;

            if (isDict && !expectArgument)
                isDictionary = true;

            return isDict;

        }

        /// <summary>
        /// The first registration for a name wins, so a later assignment to the same name keeps the
        /// earlier element type until InitDictionaryTypes clears the map.
        /// </summary>
        private void addDictionType(string keywords, Type type)
        {
            if (dictionTypes.ContainsKey(keywords))
                return;

            dictionTypes.Add(keywords, type);
        }

        /// <summary>
        /// Must run before any lookup that touches dictionTypes, since the static field is null
        /// until then; calling it again empties the shared map for a fresh parse.
        /// </summary>
        internal static void InitDictionaryTypes()
        {
            if (dictionTypes == null)
                dictionTypes = new Dictionary<string, Type>();
            else
                dictionTypes.Clear();
        }

        /// <summary>
        /// Fixed table of members that select a single object rather than a collection, e.g.
        /// PyGIS.Layer gives PyLayer, and DirectInflow on a junction, outfall, storage or divider
        /// gives PyDirectInflow. Matching uses the full type name and the member name, and a null
        /// type never matches.
        /// </summary>
        private bool isIndexType(string keywords, ref Type type)
        {
            if (type == null)
                return false;

            if ("PCSWMM.Scripts.PyGIS".Equals(type.FullName))
            {
                if ("Layer".Equals(keywords))
                {
                    type = typeof(PyLayer);
                    return true;
                }
                if ("RasterLayer".Equals(keywords))
                {
                    type = typeof(PyRasterLayer);
                    return true;
                }
            }
            else if ("PCSWMM.Scripts.PyLandUse".Equals(type.FullName) && "Buildup".Equals(keywords))
            {
                type = typeof(PyBuildup);
                return true;
            }
            else if ("PCSWMM.Scripts.PyLandUse".Equals(type.FullName) && "Washoff".Equals(keywords))
            {
                type = typeof(PyWashoff);
                return true;
            }
            else if ("DirectInflow".Equals(keywords))
            {
                if ("PCSWMM.Scripts.PySWMMJunction".Equals(type.FullName) ||
                    "PCSWMM.Scripts.PyOutfall".Equals(type.FullName) ||
                    "PCSWMM.Scripts.PyStorage".Equals(type.FullName) ||
                     "PCSWMM.Scripts.PyDivider".Equals(type.FullName)
                   )
                {
                    type = typeof(PyDirectInflow);
                    return true;
                }
            }

            else if ("DWInflow".Equals(keywords))
            {
                if ("PCSWMM.Scripts.PySWMMJunction".Equals(type.FullName) ||
                    "PCSWMM.Scripts.PyOutfall".Equals(type.FullName) ||
                    "PCSWMM.Scripts.PyStorage".Equals(type.FullName) ||
                     "PCSWMM.Scripts.PyDivider".Equals(type.FullName)
                   )
                {
                    type = typeof(PyDWInflow);
                    return true;
                }
            }
            else if ("PCSWMM.Scripts.PySubcatchment".Equals(type.FullName) && "InitialBuildup".Equals(keywords))
            {
                // On a subcatchment, both InitialBuildup and Landuse resolve to double.
                type = typeof(double);
                return true;
            }
            else if ("PCSWMM.Scripts.PySubcatchment".Equals(type.FullName) && "Landuse".Equals(keywords))
            {
                type = typeof(double);
                return true;
            }
            return false;
        }

        private bool isSubcatchment(string keywords, ref Type type)
        {
            if ("PCSWMM.Scripts.PySubcatchment".Equals(type?.FullName))
            {

                if ("LIDUsages".Equals(keywords))
                {
                    type = typeof(PyLIDUsage);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collection members of a SWMM model or input file, mapped to their element type; Nodes
        /// and Links both give PyVisualObject.
        /// </summary>
        private bool isSWMM(string keywords, ref Type type)
        {
            if("PCSWMM.Scripts.PySWMM".Equals(type?.FullName)|| "PCSWMM.Scripts.PySWMMInputFile".Equals(type?.FullName))
            {
                switch (keywords)
                {
                    case "TimeSeries":
                        type = typeof(PySWMMTimeSeries);
                        return true;
                    case "LIDControls":
                        type = typeof(PyLIDControl);
                        return true;
                    case "LandUses":
                        type = typeof(PyLandUse);
                        return true;
                    case "Pollutants":
                        type = typeof(PyPollutant);
                        return true;
                    case "Subcatchments":
                        type = typeof(PySubcatchment);
                        return true;
                    case "Raingages":
                        type = typeof(PyRaingage);
                        return true;
                    case "Junctions":
                        type = typeof(PySWMMJunction);
                        return true;
                    case "Storages":
                        type = typeof(PyStorage);
                        return true;
                    case "Outfalls":
                        type = typeof(PyOutfall);
                        return true;
                    case "Dividers":
                        type = typeof(PyDivider);
                        return true;
                    case "Conduits":
                        type = typeof(PyConduit);
                        return true;
                    case "Pumps":
                        type = typeof(PySWMMPump);
                        return true;
                    case "Weirs":
                        type = typeof(PyWeir);
                        return true;
                    case "Orifices":
                        type = typeof(PyOrifice);
                        return true;
                    case "Outlets":
                        type = typeof(PyOutlet);
                        return true;
                    case "Aquifers":
                        type = typeof(PyAquifer);
                        return true;
                    case "Curves":
                        type = typeof(PySWMMCurve);
                        return true;
                    case "Patterns":
                        type = typeof(PySWMMPattern);
                        return true;
                    case "Inlets":
                        type = typeof(PyInlet);
                        return true;
                    case "Streets":
                        type = typeof(PyStreet);
                        return true;
                    case "Transects":
                        type = typeof(PyTransect);
                        return true;
                    case "Profiles":
                        type = typeof(PyProfile);
                        return true;
                    case "Nodes":
                        type = typeof(PyVisualObject);
                        return true;
                    case "Links":
                        type = typeof(PyVisualObject);
                        return true;

                    case "UnitHydrographs":
                        type = typeof(PyUnitHydrograph);
                        return true;

                    case "SnowPacks":
                        type = typeof(PySnowPack);
                        return true;



                }
            }
            return false;

        }

        /// <summary>
        /// The same kind of table for EPANET. Junctions, Pumps, Patterns and Curves resolve to
        /// different types here than in isSWMM, so the object's type decides the result.
        /// </summary>
        private bool isEPANET(string keywords, ref Type type)
        {
            if ("PCSWMM.Scripts.PyEPANET".Equals(type?.FullName)|| "PCSWMM.Scripts.PyEPANETInputFile".Equals(type?.FullName))
            {
                switch (keywords)
                {
                    case "Junctions":
                        type = typeof(PyEPANETJunction);
                        return true;
                    case "Reservoirs":
                        type = typeof(PyEPANETReservoir);
                        return true;
                    case "Tanks":
                        type = typeof(PyEPANETTank);
                        return true;
                    case "Pipes":
                        type = typeof(PyEPANETPipe);
                        return true;
                    case "Pumps":
                        type = typeof(PyEPANETPump);
                        return true;
                    case "Valves":
                        type = typeof(PyEPANETValve);
                        return true;
                    case "Patterns":
                        type = typeof(PyEPANETPattern);
                        return true;
                    case "Curves":
                        type = typeof(PyEPANETCurve);
                        return true;
                    case "Profiles":
                        type = typeof(PyProfile);
                        return true;
                    case "Nodes":
                        type = typeof(PyVisualObject);
                        return true;
                    case "Links":
                        type = typeof(PyVisualObject);
                        return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Matches a PyNode or a type whose direct base is PyNode; deeper subclasses are not
        /// checked.
        /// </summary>
        private bool isNodeInflows(string keywords, ref Type type)
        {
            if (type?.BaseType != null)
            {
                if ("PCSWMM.Scripts.PyNode".Equals(type.BaseType.FullName) || "PCSWMM.Scripts.PyNode".Equals(type.FullName))
                {

                    if ("DirectInflows".Equals(keywords))
                    {
                        type = typeof(PyDirectInflow);
                        return true;
                    }
                    if ("DWInflows".Equals(keywords))
                    {
                        type = typeof(PyDWInflow);
                        return true;
                    }
                }
            }
            return false;
        }
        
        private bool isLayerAttributes(string keywords, ref Type type)
        {
            if ("PCSWMM.Scripts.PyLayer".Equals(type?.FullName))
            {
                if ("Attributes".Equals(keywords))
                {
                    type = typeof(PyAttribute);
                    return true;
                }
            }
            return false;
        }

        private bool isLanduse(string keywords, ref Type type)
        {
            if ("PCSWMM.Scripts.PyLandUse".Equals(type?.FullName))
            {
                if ("Buildups".Equals(keywords))
                {
                    type = typeof(PyBuildup);
                    return true;
                }
                if ("Washoffs".Equals(keywords))
                {
                    type = typeof(PyWashoff);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reflection fallback: finds the first member named keywords on type and returns its
        /// property type, field type or method return type. Exceptions are printed to the console
        /// and give null, and so do an unknown member or a method group that can't be narrowed.
        /// </summary>
        internal Type GetMemberType(Type type, string keywords, string args)
        {
            // 'Name(a, b)' becomes keywords 'Name' with args 'a, b', and 'Name[0]' becomes 'Name'
            // with args '0'.
            checkArguments(ref keywords, ref args);

            MemberInfo[] m = type?.GetMember(keywords);
            if (m != null && m.Any())
            {
                MemberInfo member = m[0];
                try
                {
                    switch (member.MemberType)
                    {
                        case MemberTypes.Property:
                            // The declaring type is looked up again by full name through
                            // ScriptEditorHelper.GetType and the property is taken from there;
                            // indexed access then unwraps arrays and lists.
                            var prop = ScriptEditorHelper.GetType(member.DeclaringType.FullName)?.GetProperties()
                                                          .Where(propertyInfo => propertyInfo.Name == (member.Name))
                                                          .FirstOrDefault();
                            type = prop?.PropertyType;
                            type = CheckArrayType(type, args);
                            return type;

                        case MemberTypes.Method:
                            var methods = ScriptEditorHelper.GetType(member.DeclaringType.FullName)
                                                              .GetMethods()
                                                              .Where(methodInfo => methodInfo.Name == (member.Name)).ToList();
                            // With arguments, the first overload whose parameter count equals the
                            // argument count wins, so two arguments pick a two-parameter overload.
                            if (args != null)
                            {
                                string[] argr = ScriptEditorHelper.GetArguments(args);
                                foreach (MethodInfo methodInfo in methods)
                                {
                                    if (methodInfo.GetParameters().Length == argr.Length)
                                    {
                                        type = methodInfo.ReturnType;
                                        // A two-argument call that returns PyLIDControl is
                                        // narrowed by the LID code in its first argument.
                                        if (type == typeof(PyLIDControl) && argr.Length == 2)
                                        {
                                            type = checkLIDType(argr[0]);
                                        }
                                        return type;
                                    }
                                }
                            }
                            // Without a count match, a single overload still answers, while
                            // several overloads leave the result null.
                            if (methods.Count == 1)
                            {
                                type = methods.Single().ReturnType;
                                return type;
                            }
                            break;

                        case MemberTypes.Field:
                            type = ScriptEditorHelper.GetType(member.DeclaringType.FullName)
                                                                   .GetFields()
                                                                   .Where(fieldInfo => fieldInfo.Name == member.Name)
                                                                   .FirstOrDefault()?.FieldType;

                            return type;
                    }
                }
                catch (Exception ex)
                {
                    Console.Write(ex.Message);
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Function parentheses are split first and square brackets second, so each call extracts
        /// at most one group.
        /// </summary>
        private void checkArguments(ref string keywords, ref string args)
        {
            checkFunctionArguments(ref keywords, ref args);
            CheckIndexArguments(ref keywords, ref args);
        }

        /// <summary>
        /// Takes the text between the first '(' after position 0 and the first ')' after it. Both
        /// values stay unchanged when either is missing, and exceptions, e.g. from a null keywords,
        /// are swallowed.
        /// </summary>
        private void checkFunctionArguments(ref string keywords, ref string args)
        {
            try
            {
                int pos = keywords.IndexOf('(');
                if (pos > 0)
                {
                    int endPos = keywords.IndexOf(')', pos);
                    if (endPos > pos)
                    {
                        args = keywords.Substring(pos + 1, endPos - pos - 1);
                        keywords = keywords.Substring(0, pos);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The same split for square brackets; it is static so that GetpcpyType can use it to test
        /// whether a token carried an index.
        /// </summary>
        internal static void CheckIndexArguments(ref string keywords, ref string args)
        {
            try
            {
                int pos = keywords.IndexOf('[');
                if (pos > 0)
                {
                    int endPos = keywords.IndexOf(']', pos);
                    if (endPos > pos)
                    {
                        args = keywords.Substring(pos + 1, endPos - pos - 1);
                        keywords = keywords.Substring(0, pos);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Maps the LID code argument, upper-cased and passed through AppHelpers.StripQuotes, to
        /// its LID control class, e.g. GR gives PyGreenRoof. Unrecognised codes keep PyLIDControl.
        /// </summary>
        private static Type checkLIDType(string LIDType)
        {
            Type ret = typeof(PyLIDControl);
            LIDType = AppHelpers.StripQuotes(LIDType?.ToUpper());
            if (LIDType != null)
                switch (LIDType)
                {
                    case "PP":
                        return typeof(PyPermeablePavement);
                    case "GR":
                        return typeof(PyGreenRoof);
                    case "VS":
                        return typeof(PyVegetativeSwale);
                    case "IT":
                        return typeof(PyInfiltrationTrench);
                    case "RB":
                        return typeof(PyRainBarrel);
                    case "BC":
                        return typeof(PyBioRetentionCell);
                    case "RD":
                        return typeof(PyRooftopDisconneciton);
                    case "RG":
                        return typeof(PyRainGarden);
                }
            return ret;
        }

        /// <summary>
        /// based on args and type or for line the array type
        /// </summary>
        internal Type CheckArrayType(Type type, string args)
        {
            // Indexed access (non-empty args) gives PyAttribute on a PyLayer and unwraps one array
            // or List level on anything else; without args, only for-loop lines unwrap arrays.
            if (type != null && !String.IsNullOrEmpty(args))
            {
                if ("PCSWMM.Scripts.PyLayer".Equals(type.FullName))
                {
                    return typeof(PyAttribute);
                }
                else
                    return checkArrayType(type);
            }

            return checkArrayTypeInFor(type);
        }

        /// <summary>
        /// 'System.String[]' becomes System.String via Type.GetType on the name without '[]', which
        /// returns null when a bare full name can't be resolved; List&lt;T&gt; becomes T. Other
        /// types, including multi-dimensional arrays, come back unchanged.
        /// </summary>
        private Type checkArrayType(Type type)
        {
            if (type == null)
                return type;

            if (type.FullName.EndsWith("[]"))
                return Type.GetType(type.FullName.Substring(0, type.FullName.Length - 2));
            else if (type.FullName.StartsWith("System.Collections.Generic.List") && type.GenericTypeArguments != null)
            {
                if (type.GenericTypeArguments.Count() == 1)
                    return type.GenericTypeArguments[0];
            }
            return type;
        }

        /// <summary>
        /// Acts only on for-loop lines: a type whose base is System.Array is cut at its first '['
        /// and looked up by name, and the array type is kept if that lookup finds nothing. Any
        /// exception is swallowed and leaves type as it was.
        /// </summary>
        private Type checkArrayTypeInFor(Type type)
        {
            try
            {
                if (type == null)
                    return type;

                if (typeof(System.Array).Equals(type.BaseType) && isForIn)
                {
                    string typeFullname=type.FullName;
                    int pos = typeFullname.IndexOf('[');
                    if (pos > 0)
                    {
                        typeFullname = typeFullname.Substring(0, pos);
                        Type t = Type.GetType(typeFullname);
                        if (t != null)
                            type = t;
                    }
                }
            }
            catch { }
            return type;
        }

        /// <summary>
        /// True when Variable is a plain identifier of letters, digits and underscores, so
        /// 'total_2' qualifies but 'a.b' and 'x[0]' do not.
        /// </summary>
        internal bool IsVariable()
        {
            if (String.IsNullOrEmpty(Variable))
                return false;

            foreach (char ch in Variable)
            {
                if (!'_'.Equals(ch))
                    if (!char.IsLetterOrDigit(ch))
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Adds this line's variable, and a for loop's second variable, to keys with the value 8.
        /// If Variable is already present, nothing is added, not even dictVariable.
        /// </summary>
        internal void GetVariables(Dictionary<string, int> keys)
        {
            if (IsVariable())
            {
                if (!keys.ContainsKey(Variable))
                    keys.Add(Variable, 8);
                else
                    return;

                if (!String.IsNullOrEmpty(dictVariable))
                {
                    if (!keys.ContainsKey(dictVariable))
                        keys.Add(dictVariable, 8);
                }
            }
        }

        /// <summary>
        /// Matches the assigned name or, on a for line, the second loop variable as well.
        /// </summary>
        internal bool UseVariable(string variableName)
        {
            return Variable == variableName ||
                (isForIn && dictVariable == variableName);
        }

        /// <summary>
        /// Tokenises the right-hand expression with PythonParser.GetKeywords and resolves it
        /// starting from the PCSWMMpy root.
        /// </summary>
        internal Type GetpcpyType(bool isCurrentLine)
        {
            string[] tokens = PythonParser.GetKeywords(this.VariableType, true);
            return GetpcpyType(tokens, isCurrentLine);
        }

        /// <summary>
        /// Token 0 is not resolved: the walk starts from PCSWMMpy, found by name with Type.GetType,
        /// and resolves tokens 1 onward in order. A failed token makes every later one null as
        /// well. When isCurrentLine is set and only the last token fails, the prefix's type is
        /// returned: for tokens [root, A, B] with B unknown, the result is the type found for A.
        /// </summary>
        internal Type GetpcpyType(string[] tokens, bool isCurrentLine)
        {
            string variableType;
            Type currentType = Type.GetType("PCSWMM.Scripts.PCSWMMpy");
            Type ret = currentType;
            for (int i = 1; i < tokens.Length; i++)
            {
                currentType = GetVariableType(currentType, tokens[i]);
                // A whole-collection token registers its element type under Variable. If the token
                // carried no [...] index (its length is unchanged by CheckIndexArguments), the
                // running type becomes PythonDictionary.
                if (isDictionary)
                {
                    variableType=tokens[i];
                    if (!String.IsNullOrEmpty(Variable))
                        addDictionType(Variable, currentType);
                    string args=null;
                    CheckIndexArguments(ref variableType,ref args);
                    if(variableType.Length==tokens[i].Length)
                        currentType = typeof(IronPython.Runtime.PythonDictionary);
                }
                if (currentType == null && i == tokens.Length - 1 && isCurrentLine)
                {
                    return ret;
                }
                ret = currentType;
            }
            return currentType;
        }
    }
}
