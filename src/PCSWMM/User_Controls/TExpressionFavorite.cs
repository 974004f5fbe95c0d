/*
 * Holds a named formula together with the attribute it targets and the units of each attribute it
 * uses. It is saved to and loaded from a sectioned text file with [General], [Expression] and
 * [Units] blocks, and can also be written as a numbered block into another file. Only favorites
 * with ExprType Option0 are written; both writers return early for other kinds.
 * LoadAttributesFromExpression rebuilds AttrAndUnits by scanning the formula for names in square
 * or curly brackets and reading each name's units from a layer.
 */
using PCSWMM.LyrProp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TatukGIS.NDK;

namespace PCSWMM.User_Controls
{
    [Serializable]
    class TExpressionFavorite
    {
        #region Fields

        /// <summary>
        /// Properties file format:
        /// [General]
        /// <list type="bullet">
        /// <item><description>Attr=[Attribute]</description></item>
        /// </list>
        /// [Expression]
        /// <list type="bullet">
        /// <item><description>expression lines ...</description></item>
        /// </list>
        /// [Units]
        /// <list type="bullet">
        /// <item><description>Units0=[Attribute][Units]</description></item>
        /// </list>        
        /// </summary>

        #region Sections

        private const string Sec_General = "[General]";
        /// <summary>
        /// LoadFile compares header lines to these texts exactly. A bracketed line that matches no
        /// header while inside the expression block is kept as formula text.
        /// </summary>
        private const string Sec_Expr = "[Expression]";
        private const string Sec_Units = "[Units]";

        #endregion Sections   
     
        #region Keys
       
        /// <summary>
        /// Units and Expression are prefixes followed by a counter and '=', as in "Units0=Length m"
        /// or "Expression0=" followed by a formula line.
        /// </summary>
        internal const string Key_Attr = "Attr=";
        internal const string Key_AttrUnits = "AttrUnits=";
        private const string Key_SelectOnly = "SelectOnly=";
        private const string Key_UseUnits = "UseUnits=";
        internal const string Key_Units = "Units";
        internal const string Key_Expr = "Expression";
        #endregion Keys

        #region Index

        /// <summary>
        /// These ids track the section being read; -1 means the reader is outside any known
        /// section.
        /// </summary>
        private const int General_Index = 1;
        private const int Expression_Index = 2;
        private const int Units_Index = 3;
        #endregion Index

        internal string Name;

        internal string Expression;

        internal string Attribute;

        internal string AttrUnits;

        internal bool SelectAttributeOnly;

        internal bool UseUnits;

        /// <summary>
        /// The list of attributes and units within the formula.
        /// </summary>
        internal Dictionary<string, string> AttrAndUnits;

        /// <summary>
        /// Starts as Option0, the only kind the writers save.
        /// </summary>
        internal LevelKind ExprType;
        
        #endregion Fields
      
        #region Constructors

        internal TExpressionFavorite()
        {
            this.ExprType = LevelKind.Option0;
            this.SelectAttributeOnly = false;
            this.UseUnits = false;
            // Keys ignore case, so "Length" and "LENGTH" are a single entry.
            this.AttrAndUnits = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }
        public override string ToString()
        {
            // Name is set by LoadFile from the file name and is null until then.
            return this.Name;
        }
        #endregion Constructors
       
        internal void WriteExpressionSection(StreamWriter fileWriter, int number)
        {
            if (this.ExprType != LevelKind.Option0)
            {
                return;
            }

            fileWriter.WriteLine();           
            // The header carries the caller's number, such as "[Expression2]". SelectAttributeOnly
            // and UseUnits are not written in this form.
            fileWriter.WriteLine("[Expression" + number.ToString() +"]");
            fileWriter.WriteLine(Key_Attr + this.Attribute);
            fileWriter.WriteLine(Key_AttrUnits + this.AttrUnits);
                       
            // Save units.            
            int count = 0;
            foreach(KeyValuePair<string,string> pair in this.AttrAndUnits)
            {
                // Each unit pair is written as its key and value separated by one space.
                fileWriter.WriteLine(Key_Units + count.ToString() + "=" + pair.Key + " " +pair.Value);                
                count++;
            }

            // Expression must not be null. Blank formula lines are dropped, and each remaining
            // line is numbered from 0.
            string[] strExpr = SplitLines(this.Expression);
            count = 0;
            for (int i = 0; i < strExpr.Length; i++)
            {
                fileWriter.WriteLine(Key_Expr + count.ToString() + "=" + strExpr[i]);
                count++;
            }            
        }

        internal void SaveFile(string filename)
        {
            try
            {
                if (this.ExprType != LevelKind.Option0)
                    return;

                // Overwrites any existing file.
                using (StreamWriter sw = new StreamWriter(filename, false, AppHelpers.DefaultEncoding()))
                {
                    // [General]
                    sw.WriteLine(Sec_General);
                    sw.WriteLine(Key_Attr + this.Attribute);
                    sw.WriteLine(Key_AttrUnits + this.AttrUnits);
                    sw.WriteLine(Key_SelectOnly + this.SelectAttributeOnly.ToString());
                    sw.WriteLine(Key_UseUnits + this.UseUnits.ToString());
                    sw.WriteLine();

                    // Save expression.
                    sw.WriteLine(Sec_Expr);
                    // The formula is written as-is, so a multi-line formula fills several lines
                    // under the header.
                    sw.WriteLine(this.Expression);

                    // Save units.
                    if (this.UseUnits)
                    {
                        // The units block is written only when units are in use. Each line uses "
                        // = ", the separator LoadFile splits on.
                        sw.WriteLine(Sec_Units);
                        foreach (KeyValuePair<string, string> pair in this.AttrAndUnits)
                        {
                            sw.WriteLine(pair.Key + " = " + pair.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are shown to the user instead of being thrown.
                AppHelpers.ShowErrorDialog(e, null);
            }
        }

        internal void LoadFile(string fileName)
        {               
            int Section;
            string currLine;          
            StringBuilder sbExpr;
            string[] splitter;

            string[] strUnit = new string[] { " = " };
            
            string strUnits;
            try
            {                
                // A missing file leaves the favorite unchanged, including its name.
                if(!File.Exists(fileName))
                {
                    return;
                }

                // The name comes from the file name, so "Slope.txt" gives "Slope".
                this.Name = Path.GetFileNameWithoutExtension(fileName);
                sbExpr = new StringBuilder();
                using (StreamReader sr = new StreamReader(fileName, AppHelpers.DefaultEncoding(), false))
                {
                    // Lines before the first known header are ignored.
                    Section = -1;
                    currLine = sr.ReadLine();
                    while (currLine != null)
                    {
                        //-Sections begin and end with bracket.. [ ].
                        if (currLine.StartsWith("["))
                        {
                            if (currLine == Sec_General)
                            {
                                Section = General_Index;
                            }
                            else if (currLine == Sec_Expr)
                            {
                                Section = Expression_Index;
                            }
                            else if (currLine == Sec_Units)
                            {
                                Section = Units_Index;
                            }
                            else if (Section == Expression_Index)
                            {
                                sbExpr.AppendLine(currLine);
                            }
                            else
                            {
                                Section = -1;
                            }
                        }
                        else if (Section == General_Index)
                        {
                            // "AttrUnits=" does not start with "Attr=", so checking Attr first
                            // cannot capture the units line.
                            if (currLine.StartsWith(Key_Attr))
                            {
                                this.Attribute = currLine.Substring(Key_Attr.Length);
                            }
                            else if (currLine.StartsWith(Key_AttrUnits))
                            {
                                this.AttrUnits = currLine.Substring(Key_AttrUnits.Length);
                            }
                            else if (currLine.StartsWith(Key_SelectOnly))
                            {
                                this.SelectAttributeOnly = AppHelpers.ToBoolOrFalse(currLine.Substring(Key_SelectOnly.Length));
                            }
                            else if (currLine.StartsWith(Key_UseUnits))
                            {
                                this.UseUnits = AppHelpers.ToBoolOrFalse(currLine.Substring(Key_UseUnits.Length));
                            }                            
                        }
                        else if (Section == Expression_Index)
                        {
                            // Blank lines inside the formula are kept here; only trailing blank
                            // lines are trimmed later.
                            sbExpr.AppendLine(currLine);                            
                        }
                        else if (Section == Units_Index)
                        {
                            // For example, "Length = m" gives the pair Length and m, while "Length
                            // = " leaves only "Length" and gets empty units. Lines with three or
                            // more parts are skipped, and a repeated name keeps its first units.
                            splitter = currLine.Split(strUnit, StringSplitOptions.RemoveEmptyEntries);
                            if (splitter.Length == 2 || splitter.Length == 1)
                            {
                                if( splitter.Length == 1)
                                {
                                    strUnits = string.Empty;
                                }
                                else
                                {
                                    strUnits = splitter[1];
                                }
                                if (!this.AttrAndUnits.ContainsKey(splitter[0]))
                                {
                                    this.AttrAndUnits.Add(splitter[0], strUnits);
                                }
                            }
                        }                        
                        currLine = sr.ReadLine();
                    }
                }

                // An empty or missing expression block leaves the existing Expression in place.
                if (sbExpr.Length > 0)
                {
                    this.Expression = sbExpr.ToString().TrimEnd();
                }
            }
            catch (Exception e)
            {
                // Read errors are shown to the user; entries read before the error stay applied.
                AppHelpers.ShowErrorDialog(e, null);
            }
        }

        /// <summary>
        /// Load the attribute information into the formula.
        /// </summary>
        internal void LoadAttributesFromExpression(TatukGIS.NDK.TGIS_LayerVector layer)
        {
            // Clear the dictionary.
            this.AttrAndUnits.Clear();

            // Search the formula for legal attribute names.
            string expression = GetExpressionText();

            // Attribute name can be delimited with brackets
            ParseState s = new ParseState();
            // The key dictionary ignores case, so [Length] and {length} count once. Each key
            // stores the position of its first opening bracket.
            s.keys = new Dictionary<string, int>( StringComparer.InvariantCultureIgnoreCase );
            // Both scans share the same state, so names found in both bracket styles merge.
            ScanForBrackets( expression, '[', ']', ref s );
            ScanForBrackets( expression, '{', '}', ref s );

            // Look up the attributes in the gis table.
            if( s.keys.Count > 0 )
            {
                TField tfield;
                foreach( string key in s.keys.Keys )
                {
                    // A null layer or an unknown name gives empty units rather than failing.
                    tfield = TField.FindField( layer, key);
                    if (tfield == null)
                    {
                        this.AttrAndUnits.Add(key, string.Empty);
                    }
                    else
                    {
                        this.AttrAndUnits.Add(key, tfield.Units);
                    }
                }
            }
        }

        internal string GetExpressionText()
        {
            // Drops blank lines, then hands the rest to FormReplace.JoinExpressionLines to form
            // one formula string.
            return FormReplace.JoinExpressionLines(SplitLines(this.Expression));
        }

        /// <summary>
        /// Splits each line in the expression into an individual string.
        /// </summary>        
        internal static string[] SplitLines(string expreesion)
        {
            // Both CRLF and bare LF line ends split the text, and empty pieces are removed. A null
            // expression throws.
            string[] args = new string[] { "\r\n", "\n" };
            return expreesion.Split(args, StringSplitOptions.RemoveEmptyEntries);
        }
      
        /// <summary>
        /// Finds strings between open/close brackets and
        /// adds them to a dictionary.
        /// </summary>        
        private static void ScanForBrackets( string expression, char c_Open, char c_Close, ref ParseState s )
        {		
            if( expression != null )
            {
                // Each opening bracket is paired with the next closing bracket after it, without
                // nesting. For "[a[b]" the keys are "a[b" and then "b". An empty "[]" yields an
                // empty key.
                s.openIndex = expression.IndexOf( c_Open );
                while( s.openIndex >= 0 )
                {
                    s.closeIndex = expression.IndexOf( c_Close, s.openIndex + 1 );
                    // A missing close gives -1, which is below openIndex and ends the scan.
                    if( s.closeIndex < s.openIndex )
                    {
                        break;
                    }

                    s.key = expression.Substring( s.openIndex + 1, s.closeIndex - s.openIndex - 1 );
                    if( ! s.keys.ContainsKey( s.key ) )
                    {
                        s.keys.Add( s.key, s.openIndex );
                    }
                    s.openIndex = expression.IndexOf( c_Open, s.openIndex + 1 );
                }
            }
        }

        /// <summary>
        /// Passed by ref so that both scans add to the same key dictionary.
        /// </summary>
        private struct ParseState
        {
            public int openIndex;
            public int closeIndex;
            public string key;
            public Dictionary<string, int> keys;
        }
    }
}
