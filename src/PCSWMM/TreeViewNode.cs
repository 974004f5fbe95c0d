using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PCSWMM.Properties;
using System.Runtime.Serialization.Formatters.Binary;
using PCSWMM;

namespace PCSWMM
{
    /// <summary>
    /// This class holds the names of the groups an item belongs to.
    /// </summary>
    [Serializable]
    public class TGroup
    {
        /// <summary>
        /// Group name list. 
        /// </summary>
        List<string> groups;
        /// <summary>
        /// Group name list. 
        /// </summary>
        internal List<string> Groups
        {
            get
            {
                return groups;
            }
        }
        /// <summary>
        /// Group name list pasred as a string using semicolon for separation.
        /// </summary>
        internal string GroupString
        {
            get
            {
                StringBuilder ret = new StringBuilder();
                // Joins the groups with ";". For example, [A, B] becomes "A;B". ParseGroups reads
                // this form back.
                for (int i = 0; i < groups.Count; i++)
                {
                    if (i == 0)
                        ret.Append(groups[i]);
                    else ret.Append(";" + groups[i]);
                }
                return ret.ToString();
            }
        }
        internal TGroup()
        {
            groups = new List<string>();
        }
        public override string ToString()
        {
            return this.GroupString;
        }
        internal bool ContainsGroup(string grp)
        {
            if (string.IsNullOrEmpty(grp))
                return false;
            for (int i = 0; i < groups.Count; i++)
            {
                // Ordinal and case-sensitive, so "Main" and "main" are different groups.
                if (groups[i] == grp)
                    return true;
            }
            return false;
        }
        internal bool HasAnyGroupIn(Dictionary<string, SeriesStyle> includedGrps)
        {
            if (includedGrps != null)
            {
                for (int i = 0; i < groups.Count; i++)
                {
                    if (includedGrps.ContainsKey(groups[i]))
                        return true;
                }
            }
            return false;
        }
        internal bool IsVisibleIn(Dictionary<string, bool> dctChecked)
        {
            if (dctChecked != null)
            {
                // An item with no groups is visible only when the entry keyed by
                // FormMain.HelpCaption() is checked.
                if (groups.Count == 0)
                {
                    if (dctChecked.ContainsKey(FormMain.HelpCaption()))
                        return true;
                }
                else
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        if (dctChecked.ContainsKey(groups[i]))
                            return true;
                    }
                }
            }
            return false;
        }
        internal void AddGroup(string grp)
        {
            if (string.IsNullOrEmpty(grp))
                return;
            // Keeps the list free of duplicates. ParseGroups does not, so "A;A" yields two
            // entries.
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i] == grp)
                    return;
            }
            groups.Add(grp);
        }
        /// <summary>True when the item is in this group, see ContainsGroup.</summary>
        internal bool IsInGroup(string grp)
        {
            return ContainsGroup(grp);
        }
        /// <summary>True when one of the item's groups is included, see HasAnyGroupIn.</summary>
        internal bool IsInAnyGroup(Dictionary<string, SeriesStyle> includedGrps)
        {
            return HasAnyGroupIn(includedGrps);
        }
        /// <summary>True when the item passes the checked groups, see IsVisibleIn.</summary>
        internal bool IsCheckedIn(Dictionary<string, bool> dctChecked)
        {
            return IsVisibleIn(dctChecked);
        }
        /// <summary>Replaces the groups with those of a text, see ParseGroups.</summary>
        internal void SetGroupsFromText(string ss)
        {
            ParseGroups(ss);
        }
        internal void ParseGroups(string ss)
        {
            string[] ss2 = new string[] { ";", PCSWMM.Properties.Resources.strSemicolonCN
            };
            string s;

            // The list is always cleared first, so a null or empty string leaves the item with no
            // groups.
            if (groups.Count > 0)
                groups.Clear();
            if (string.IsNullOrEmpty(ss))
                return;
            // Splits on both the ASCII semicolon and the one from the resource table. Entries are
            // trimmed and blank ones dropped.
            string[] ss3 = ss.Split(ss2, StringSplitOptions.RemoveEmptyEntries);
            if (ss3.Length > 0)
            {
                for (int i = 0; i < ss3.Length; i++)
                {
                    s = ss3[i].Trim();
                    if (!string.IsNullOrEmpty(s))
                        groups.Add(s);
                }
            }
        }
    }

    /// <summary>
    /// This class defines the exception for calling license manager
    /// </summary>
    [Serializable]
    public class LicenseManagerException : Exception
    {
        public LicenseManagerException()
        {
        }
        public LicenseManagerException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// This class represent a note.
    /// The node can be a subtype => subclass of this class.
    /// </summary>
    [Serializable]
    class TNote
    {
        string author;
        DateTime _created;
        string extraAttr;
        /// <summary>
        /// Record whether the notes are changed or not.
        /// </summary>
        internal bool ContentsChanged;
        /// <summary>
        /// Author who created this note.
        /// </summary>
        public string Author
        {
            get
            {
                return author;
            }
            set
            {
                author = value;
            }
        }
        /// <summary>
        /// Created date/time.
        /// </summary>
        public DateTime CreateDate
        {
            get
            {
                return _created;
            }
            set
            {
                _created = value;
            }
        }
        /// <summary>
        /// Extra attributions.
        /// </summary>
        public string ExtraAttr
        {
            get
            {
                return extraAttr;
            }
            set
            {
                extraAttr = value;
            }
        }
        string m_contents;
        /// <summary>
        /// The contents of this note.
        /// </summary>
        public string Contents
        {
            get
            {
                return m_contents;
            }
            set
            {
                // Every assignment marks the note as changed, even when the value is the same.
                m_contents = value;
                this.ContentsChanged = true;
                if (m_contents == null)
                {
                    this.lines = null;
                    return;
                }
                // Lines skips empty lines, so it can hold fewer entries than Contents has line
                // breaks.
                this.lines = m_contents.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        string[] lines;
        /// <summary>
        /// Contents of this note splitted by new line
        /// </summary>
        public string[] Lines
        {
            get
            {
                return this.lines;
            }
        }
        bool isResults;
        /// <summary>
        /// Indicate whether this note is results or not.
        /// </summary>
        internal bool IsResults
        {
            set
            {
                this.isResults = value;
            }
            get
            {
                return this.isResults;
            }
        }
        /// <summary>
        /// Determine this note is default description note or not.
        /// </summary>
        public bool IsDescription
        {
            get
            {
                return this is TDescriptionNote;
            }
        }
        /// <summary>
        /// Determine whether this note can be edited or not.
        /// </summary>
        internal bool Editable
        {
            get
            {
                // Result notes are never editable. Notes with no author always are. Authored notes
                // are editable only for 10 minutes after CreateDate.
                if (this.isResults)
                    return false;
                if (string.IsNullOrEmpty(this.author))
                    return true;
                if ((DateTime.Now - this.CreateDate).TotalMinutes < 10)
                    return true;
                return false;

            }
        }
        /// <summary>
        /// Indicate whether this note has content or not.
        /// </summary>
        internal bool HasNotes
        {
            get
            {
                return !string.IsNullOrEmpty(this.m_contents);
            }
        }
        /// <summary>
        /// Clone an new object from this one.
        /// </summary>
        /// <returns></returns>
        internal TNote Clone()
        {
            // Contents is set through the property, so the clone starts with ContentsChanged true.
            // IsResults is not copied, and the clone is always a plain TNote, even when the source
            // is a description note.
            return new TNote()
            {
                CreateDate = CreateDate,
                author = author,
                Contents = Contents,
                extraAttr = this.extraAttr
            };
        }
        /// <summary>
        /// Get an title for this note which will be used as the title for tree node.
        /// </summary>
        /// <returns></returns>
        internal virtual string BuildHeader()
        {
            string ret;
            if (string.IsNullOrEmpty(this.author))
            {
                // A note with no author uses a localized title.
                ret = StringTable.GetLocalizedString("8969");
            }
            else
            {
                // A date in year 1888 or earlier counts as unset, for example the default
                // DateTime. The header is then just the author.
                if (this.CreateDate.Year > 1888)
                    ret = string.Format("{0} - {1}", this.author, this.CreateDate.ToString("yyyy.MM.dd"));
                else ret = this.author;
            }
            return ret;
        }
        /// <summary>
        /// Get the extra attributions a a string which will be used to as a part of the header
        /// that indicates the note infomation.
        /// </summary>
        /// <returns></returns>
        internal string GetExtraSuffix()
        {
            if (!string.IsNullOrEmpty(this.ExtraAttr))
            {
                return " - " + this.ExtraAttr;
            }
            return string.Empty;
        }
        /// <summary>
        /// Append more contents to the end of this note
        /// </summary>
        /// <param name="newContent"></param>
        internal void AppendContents(string newContent)
        {
            if (this.Contents == null)
                this.Contents = newContent;
            else this.Contents = this.Contents + Environment.NewLine + newContent;
            this.ContentsChanged = true;
        }
        /// <summary>
        /// Override toString to get the note title
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.BuildHeader();
        }
        /// <summary>
        /// Get note lines and write to a list of strings.
        /// </summary>
        /// <param name="strColl"></param>
        internal void AppendLinesTo(List<string> strColl)
        {
            string[] ss = SplitLines(this.Contents);
            if (ss == null || ss.Length == 0)
                return;
            if (!string.IsNullOrEmpty(this.author))
            {
                // The braced header is prefixed to the first line only. ParseLines uses it to
                // split the notes again.
                string s = "{" + BuildHeader() + GetExtraSuffix() + "} ";
                ss[0] = s + ss[0];
            }
            strColl.AddRange(ss);
        }
        /// <summary>
        /// Parse a string with \n new line to an string array
        /// </summary>
        /// <param name="inStr"></param>
        /// <returns></returns>
        internal static string[] SplitLines(string inStr)
        {
            if (inStr == null)
                inStr = string.Empty;
            // The text is trimmed before splitting, so leading and trailing blank lines are lost.
            // Null or empty input gives a single empty string.
            inStr = inStr.Trim();
            return inStr.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        }
        /// <summary>
        /// Convert this note to a string
        /// </summary>
        /// <param name="resultStr"></param>
        internal void AppendTo(StringBuilder resultStr)
        {
            if (!string.IsNullOrEmpty(this.Contents))
            {
                // Notes without an author are written without a header. When parsed again, they
                // join the preceding note, or the description note if they come first.
                if (!string.IsNullOrEmpty(this.author))
                {
                    string s = "{" + BuildHeader() + GetExtraSuffix() + "} ";
                    resultStr.Append(s);
                }

                resultStr.Append(this.Contents);
                resultStr.AppendLine();
            }
        }
    }
    /// <summary>
    /// Default description note which is used to save the description of a python layer sequence.
    /// </summary>
    [Serializable]
    class TDescriptionNote : TNote
    {
        internal override string BuildHeader()
        {
            if (string.IsNullOrEmpty(this.Author))
            {
                return FieldCatalog.GetDescriptionCaption();
            }
            return base.BuildHeader();
        }
    }
    /// <summary>
    /// This class represents a notes saving all note information per Manhole, Conduit, etc.
    /// </summary>
    [Serializable]
    class TNotes
    {
        internal List<string> Lines;
        internal TNote DefNote;
        internal List<TNote> NoteList;
        internal bool IsParsed;

        internal TNotes()
        {
            this.Init();
        }
        void Init()
        {
            this.IsParsed = false;
            this.Lines = new List<string>();
            this.NoteList = new List<TNote>();
        }
        internal TNotes(TObject obj)
        {
            Init();
            if (obj != null)
            {
                // A null UserNotes marks the notes as parsed with nothing in them. DefNote is left
                // null in that case.
                string ss = obj.UserNotes;
                if (ss != null)
                {
                    ParseLines(new List<string>(TNote.SplitLines(ss)));
                }
                else
                    IsParsed = true;
            }
        }
        /// <summary>
        /// Convert these notes to a string
        /// </summary>
        /// <param name="isDefNote"></param>
        /// <returns></returns>
        internal string BuildText(bool isDefNote)
        {
            StringBuilder ret = new StringBuilder();
            if (isDefNote && DefNote != null && DefNote.HasNotes)
            {
                DefNote.AppendTo(ret);
            }
            for (int i = 0; i < NoteList.Count; i++)
            {
                NoteList[i].AppendTo(ret);
            }
            return ret.ToString();
        }
        /// <summary>
        /// Parse the notes from a string list.
        /// </summary>
        /// <param name="lstUserNotes"></param>
        internal void ParseLines(List<string> lstUserNotes)
        {
            string ln;
            TNote note2;
            int k1, k2;
            bool reParse = false;

            // When the caller passes this object's own Lines list, it is not cleared, because that
            // would erase the input being parsed.
            if (!object.ReferenceEquals(Lines, lstUserNotes))
            {
                Lines.Clear();
                reParse = true;
            }
            NoteList.Clear();

            // A new description note is created on every parse. Text before the first valid header
            // goes into it.
            DefNote = new TDescriptionNote();
            note2 = null;
            this.IsParsed = true;
            if (lstUserNotes != null && lstUserNotes.Count > 0)
            {
                for (int i = 0; i < lstUserNotes.Count; i++)
                {
                    ln = lstUserNotes[i];
                    if (ln == null)
                        continue;
                    if (reParse)
                        Lines.Add(ln);
                    k1 = ln.IndexOf('{');
                    if (k1 >= 0)
                    {
                        k2 = ln.IndexOf('}', k1);
                        TNote nt;
                        // A header must be non-empty and parse correctly. Otherwise the whole
                        // line, braces included, is kept as content of the current note.
                        if (k2 > k1 + 1 && TryParseHeader(ln.Substring(k1 + 1, k2 - k1 - 1), out nt))
                        {
                            note2 = nt;
                            NoteList.Add(note2);
                            // Text after the closing brace on the header line is the note's first
                            // line of content.
                            ln = ln.Substring(k2 + 1);
                        }
                    }
                    // Blank lines are dropped, so they do not survive a parse and rebuild.
                    if (string.IsNullOrWhiteSpace(ln))
                        continue;
                    ln = ln.Trim();
                    if (note2 == null)
                    {
                        this.DefNote.AppendContents(ln);
                    }
                    else
                    {
                        note2.AppendContents(ln);
                    }
                }
            }
        }
        /// <summary>
        /// Parse a note form a string.
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="note"></param>
        /// <returns></returns>
        internal static bool TryParseHeader(string ss, out TNote note)
        {
            string[] ss1, dateParts;
            char[] ds = new char[] { '.' };
            string[] ss2 = new string[] { " - " };
            string author;
            int yr, mth, day;
            int MinLen = 2;

            note = null;
            try
            {
                // The header is split on " - ". The first part is the author, the second the
                // yyyy.MM.dd date, and any further parts are joined back with " - " as ExtraAttr.
                ss1 = ss.Split(ss2, StringSplitOptions.RemoveEmptyEntries);
                if (ss1.Length < MinLen)
                    return false;
                author = ss1[0];
                ss = ss1[1];
                dateParts = ss.Split(ds, StringSplitOptions.RemoveEmptyEntries);
                if (dateParts.Length != 3)
                    return false;
                // Non-numeric parts or an invalid date throw. The catch below turns that into a
                // false result instead of a partial note.
                yr = Convert.ToInt32(dateParts[0]);
                mth = Convert.ToInt32(dateParts[1]);
                day = Convert.ToInt32(dateParts[2]);
                note = new TNote()
                {
                    Author = author,
                    CreateDate = new DateTime(yr, mth, day)
                };
                if (ss1.Length > MinLen)
                {
                    note.ExtraAttr = ss1[MinLen];
                    for (int i = MinLen + 1; i < ss1.Length; i++)
                    {
                        note.ExtraAttr += ss2[0] + ss1[i];
                    }
                }
                return true;
            }
            catch
            {
                note = null;
            }
            return false;
        }
        /// <summary>
        /// Merge notes from another set into this one.
        /// </summary>
        /// <param name="srcNotes"></param>
        internal void MergeNotes(TNotes srcNotes)
        {
            TNote note1, note2;
            int i, k1;
            if (srcNotes == null)
                return;
            // Keeps NoteList ordered newest first. Empty source notes are skipped, and the note
            // objects are shared, not copied.
            for (i = srcNotes.NoteList.Count - 1; i >= 0; i--)
            {
                note1 = srcNotes.NoteList[i];
                if (!note1.HasNotes)
                    continue;
                if (this.NoteList.Count == 0)
                {
                    this.NoteList.Add(note1);
                    continue;
                }
                note2 = this.NoteList[0];
                // A note as new as or newer than the current head goes to the front.
                if (note1.CreateDate >= note2.CreateDate)
                {
                    this.NoteList.Insert(0, note1);
                    continue;
                }
                for (k1 = 1; k1 < this.NoteList.Count; k1++)
                {
                    TNote def1 = this.NoteList[k1 - 1];
                    note2 = this.NoteList[k1];
                    // Inserted between the first neighbour that is strictly newer and the next one
                    // that is not newer.
                    if (def1.CreateDate > note1.CreateDate
                        && note1.CreateDate >= note2.CreateDate)
                    {
                        this.NoteList.Insert(k1, note1);
                        break;
                    }
                }
                // No slot was found, so the note is older than all the others and goes to the end.
                if (k1 >= this.NoteList.Count)
                {
                    this.NoteList.Add(note1);
                    continue;
                }
            }
        }
        /// <summary>
        /// Reset all notes
        /// </summary>
        internal void ClearNotes()
        {
            // The description note object is kept but emptied. Because of this, HasNotes is false
            // afterwards.
            if (this.DefNote != null)
                this.DefNote.Contents = string.Empty;
            this.NoteList.Clear();
            this.Lines.Clear();
        }
        /// <summary>
        /// Set default description note.
        /// </summary>
        /// <param name="val"></param>
        internal void SetDescription(string val)
        {
            // Always replaces the description note with a new one, and that note is marked as
            // changed.
            this.DefNote = new TDescriptionNote()
            {
                Contents = val
            };
        }
        /// <summary>
        /// Copy from a note set.
        /// </summary>
        /// <param name="tnotes"></param>
        internal void CopyFrom(TNotes tnotes)
        {
            // The list and the description note are shared with the source, not copied. Later
            // edits affect both sets.
            this.NoteList = tnotes.NoteList;
            this.DefNote = tnotes.DefNote;
            this.RebuildLines();
            this.IsParsed = true;
        }
        /// <summary>
        /// Write the notes to the string list.
        /// </summary>
        internal void RebuildLines()
        {
            this.Lines.Clear();

            // The description note comes first and is written only when it has content. The other
            // notes follow in list order.
            if (this.DefNote != null && this.DefNote.HasNotes)
            {
                this.DefNote.AppendLinesTo(this.Lines);
            }
            for (int i = 0; i < NoteList.Count; i++)
            {
                NoteList[i].AppendLinesTo(this.Lines);
            }
        }
        /// <summary>
        /// Create an array of python notes for passing
        /// </summary>
        /// <returns></returns>
        internal List<PCSWMM.Scripts.PyNote> ToPyNotes()
        {
            List<PCSWMM.Scripts.PyNote> ret = new List<Scripts.PyNote>();
            // Same order as RebuildLines: the description note first if it has content, then each
            // note in list order.
            if (this.DefNote != null && this.DefNote.HasNotes)
            {
                ret.Add(new Scripts.PyNote(this.DefNote));
            }
            for (int i = 0; i < NoteList.Count; i++)
            {
                ret.Add(new Scripts.PyNote(NoteList[i]));
            }
            return ret;
        }
    }
}
