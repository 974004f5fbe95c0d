/*
 * Holds the input lines of one section of a model input file, compares them with the matching
 * section of a second file, and records each outcome as a DragState on the lines and on the group.
 * CompareWith sends MultiKeys and NoKey sections through a positional diff and matches the other
 * sections by exact text or by leading key. The diff gives identical texts shared integer ids,
 * splits the two id lists recursively at middle snakes while flagging unmatched lines in the
 * matched arrays, slides those flags and turns them into LineSpan runs. ApplyValues is a separate
 * pass that builds the project's default line or lines for the group's type code, under the EPANET
 * engine or the other engine, and marks entries whose values equal those defaults as Value4.
 * HighlightChangedEntries and CollectVisibleEntries read the states these passes leave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PCSWMM;

internal class ComparisonGroup
{
    #region Fields
    /// <summary>
    /// Dictionary keys under which BuildXsectionDefaults stores the orifice and weir cross-section
    /// defaults; GetSwmmDefaultLine reads them back through the same constants, so both sides stay
    /// in step.
    /// </summary>
    const string OrificeCircularKey = "Orifice_Circular";

    const string OrificeRectKey = "Orifice_Rect";

    const string WeirKey = "Weir";

    string sectionName;

    /// <summary>
    /// Section type code that selects how default lines are built and looked up. AddEntry can
    /// change it from 18 to 99 after construction, so it is not fixed by the constructor.
    /// </summary>
    int typeCode;

    /// <summary>
    /// Start of the section's character range. IsStrictlyInside treats it as exclusive, and the
    /// RangeEnd setter measures rangeLength from it.
    /// </summary>
    int rangeStart;

    int rangeEnd;

    /// <summary>
    /// Equals rangeEnd - rangeStart and is refreshed only by the RangeEnd setter. CompareByKey uses
    /// the other group's value as its hashtable capacity, so it stays 0 when RangeEnd was never
    /// assigned.
    /// </summary>
    int rangeLength;

    PCSWMM.Enums.CompareSectionType compareType;

    /// <summary>
    /// Lines of the section in the order they were added. AddEntry appends them and links each one
    /// back to this group; the diff, default-marking and highlight passes all index into this list
    /// directly.
    /// </summary>
    internal List<InputLine> entries;

    /// <summary>
    /// Group-level result of the comparison and default passes. It moves from Value0 to Value3 when
    /// changes are found, or to Value4 when default values are found; UpdateStatus holds the rules
    /// for later changes.
    /// </summary>
    DragState status;

    /// <summary>
    /// Inclusive bounds read by IsInBounds. Nothing in this class assigns them, unlike rangeStart
    /// and rangeEnd.
    /// </summary>
    internal int lowerBound;

    internal int upperBound;

    bool isFlagged;

    /// <summary>
    /// Starts at -1. GetEntryValue passes it to IsValidLayerType and returns null when that check
    /// fails.
    /// </summary>
    int matchIndex;

    string key;

    /// <summary>
    /// Hash table key for each item in list
    /// </summary>
    internal int[] entryIds;

    /// <summary>
    /// Per-entry diff flag written by DiffRange and ShiftDiscardedRuns: true marks a line with no
    /// counterpart in the other group. AssignEntryIds rebuilds it two slots longer than the entry
    /// list on every line-by-line comparison.
    /// </summary>
    internal bool[] matched;

    /// <summary>
    /// Single default line for type codes that have one layout. Types with one layout per keyword
    /// use defaultLines instead, and cross-sections use xsectionDefaults.
    /// </summary>
    InputLine defaultLine;

    /// <summary>
    /// Number of leading tokens handed to SubstringAfterTokens when the value part of a line is
    /// extracted. It is 1 after construction and can be changed by SetScanIndex or CopyFrom.
    /// </summary>
    int scanIndex;

    InputLine[] defaultLines;

    /// <summary>
    /// Cross-section default strings, keyed case-insensitively by shape name or by the three
    /// orifice and weir constants. Only type code 19 fills it.
    /// </summary>
    Dictionary<string, string> xsectionDefaults;

    #endregion

    #region Properties

    internal bool IsFlagged
    {
        get
        {
            return isFlagged;
        }
        set
        {
            isFlagged = value;
        }
    }

    internal string SectionName
    {
        get
        {
            return sectionName;
        }
    }

    internal int TypeCode
    {
        get
        {
            return typeCode;
        }
    }

    internal PCSWMM.Enums.CompareSectionType CompareType
    {
        get
        {
            return compareType;
        }
        set
        {
            compareType = value;
        }
    }

    /// <summary>
    /// Setting RangeEnd also recomputes rangeLength, so a start of 100 and an end of 250 give 150.
    /// The constructor has already set rangeStart, so the difference is always taken against the
    /// real start.
    /// </summary>
    internal int RangeEnd
    {
        get
        {
            return rangeEnd;
        }
        set
        {
            rangeEnd = value;
            rangeLength = rangeEnd - rangeStart;
        }
    }

    internal DragState Status
    {
        get
        {
            return status;
        }
        set
        {
            status = value;
        }
    }

    internal int MatchIndex
    {
        get
        {
            return matchIndex;
        }
        set
        {
            matchIndex = value;
        }
    }

    internal string Key
    {
        get
        {
            return key;
        }
        private set
        {
            key = value;
        }
    }

    #endregion

    /// <summary>
    /// A new group starts with no entries, OneKey comparison, Value0 status, a match index of -1,
    /// no flag and a scan index of 1.
    /// </summary>
    public ComparisonGroup(string sectionName, string key, int rangeStart, int typeCode)
    {
        Key = key;

        this.sectionName = sectionName;

        this.rangeStart = rangeStart;

        this.typeCode = typeCode;

        scanIndex = 1;

        entries = new List<InputLine>();

        compareType = PCSWMM.Enums.CompareSectionType.OneKey;

        status = DragState.Value0;

        matchIndex = -1;

        isFlagged = false;
    }

    internal void SetScanIndex(int index)
    {
        scanIndex = index;
    }

    /// <summary>
    /// Produces the section name followed by the comparison type in parentheses; a section named
    /// Pumps with OneKey gives "Pumps (OneKey)".
    /// </summary>
    public override string ToString()
    {
        return SectionName + string.Format(" ({0})", CompareType);
    }

    /// <summary>
    /// Appends a line and points its Section back at this group. Under the EPANET engine, a type-18
    /// group that receives a line starting with 'O' becomes type 99 for good. Later lines therefore
    /// skip this check, and ApplyValues then uses the flag-value rules instead of building default
    /// lines.
    /// </summary>
    public void AddEntry(InputLine line)
    {
        if (TypeCode == 18 && AppContext.MainForm.IsEpanetEngine() && line.GetText().Length > 0 && line.GetText()[0] == 'O')
        {
            typeCode = 99;
        }
        line.Section = this;

        entries.Add(line);
    }

    /// <summary>
    /// Sets every entry to Value3 but leaves the group status as it is, unlike the all-distinct
    /// branch of CompareLineByLine, which also sets the status.
    /// </summary>
    internal void MarkAllEntries()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            entries[i].SetState(DragState.Value3);
        }
    }

    /// <summary>
    /// MarkMultiKeys and NoKey sections go to the positional diff; OneKey and every other value go
    /// to the key lookup in CompareByKey.
    /// </summary>
    internal void CompareWith(ComparisonGroup other)
    {
        PCSWMM.Enums.CompareSectionType compareType_ = CompareType;
        switch (compareType_)
        {
            case PCSWMM.Enums.CompareSectionType.MultiKeys:
            case PCSWMM.Enums.CompareSectionType.NoKey:
                {
                    CompareLineByLine(other);
                    break;
                }
            default:
                CompareByKey(other);
                break;
        }
    }

    /// <summary>
    /// Diffs this group against other by line text. Both groups take ids from one shared table, so
    /// identical texts compare as equal integers. Lines on either side that end up in a change run
    /// are set to Value3, and the group status becomes Value3 when at least one run exists.
    /// </summary>
    private void CompareLineByLine(ComparisonGroup other)
    {
        Hashtable hashtable = new Hashtable(entries.Count + other.entries.Count + 8);
        AssignEntryIds(hashtable);
        other.AssignEntryIds(hashtable);
        // The table holds one slot per distinct text, so a count equal to both list sizes means no
        // text repeats, within or across the groups. For example, A = x, y and B = z give 3
        // distinct texts for 3 lines. Every line of this group is then a change, and only this
        // group's entries are marked in this branch.
        if (hashtable.Count == entries.Count + other.entries.Count)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].SetState(DragState.Value3);
            }
            if (entries.Count != 0 || other.entries.Count != 0)
            {
                status = DragState.Value3;
            }
            return;
        }
        else
        {
            // The other side is reset before marking so that states from an earlier pass do not
            // linger; this group's entries are not reset here.
            for (int i = 0; i < other.entries.Count; i++)
            {
                other.entries[i].SetState(DragState.Value0);
            }
            // Clearing the table is harmless at this point because every id has already been
            // copied into entryIds.
            hashtable.Clear();
            // FindMiddleSnake indexes both vectors by diagonal plus an offset of n+m+1, so
            // 2*(n+m+1)+2 slots cover every diagonal either search can reach. Every recursive call
            // in DiffRange reuses the same two vectors.
            int size_ = entries.Count + other.entries.Count + 1;
            int[] revert_ = new int[2 * size_ + 2];
            int[] change_ = new int[2 * size_ + 2];
            DiffRange(this, 0, entries.Count, other, 0, other.entries.Count, revert_, change_);
            // Both flag arrays are slid after the diff, so the spans below are built from the
            // shifted positions.
            ShiftDiscardedRuns(this);
            ShiftDiscardedRuns(other);
            LineSpan[] sectionRange_ = BuildChangedSpans(this, other);
            // Walks other's entries in step with the spans. The first inner loop only skips
            // forward to span.firstLineB and stops at the end of the list.
            int otherIndex = 0;
            for (int i = 0; i < sectionRange_.Length; i++)
            {
                LineSpan span;
                span = sectionRange_[i];
                while (otherIndex < span.firstLineB)
                {
                    if (otherIndex >= other.entries.Count)
                    {
                        break;
                    }
                    otherIndex++;
                }
                // Each span marks its A lines and its B lines as Value3; a span with firstLineA 2,
                // lineCountA 1, firstLineB 2 and lineCountB 0 marks only entries[2].
                for (int j = 0; j < span.lineCountA; j++)
                {
                    entries[span.firstLineA + j].SetState(DragState.Value3);
                }
                while (otherIndex < span.firstLineB + span.lineCountB)
                {
                    other.entries[otherIndex].SetState(DragState.Value3);
                    otherIndex++;
                }
            }
            // Status changes only when at least one run was found, so two groups with identical
            // lines keep their status.
            if (sectionRange_.Length != 0)
            {
                status = DragState.Value3;
            }

        }
    }

    /// <summary>
    /// Turns the two flag arrays into change runs. Positions where both current lines are unflagged
    /// count as a common pair and are passed over together. Otherwise a run collects flagged A
    /// lines and then flagged B lines; once one side is exhausted, all remaining lines of the other
    /// side join the run. For flags A = F,T,F and B = F,T,F the result is one span with firstLineA
    /// 1, lineCountA 1, firstLineB 1 and lineCountB 1.
    /// </summary>
    static LineSpan[] BuildChangedSpans(ComparisonGroup groupA, ComparisonGroup groupB)
    {
        ArrayList arrayList = new ArrayList();
        LineSpan span;
        LineSpan[] spans;
        int startA;
        int startB;
        int i = 0;
        int j = 0;
        while (i < groupA.entries.Count || j < groupB.entries.Count)
        {
            if (i < groupA.entries.Count && !groupA.matched[i] && j < groupB.entries.Count && !groupB.matched[j])
            {
                i++;
                j++;
                continue;
            }
            // Start of a run; at least one of the two while loops below advances, because the pair
            // at i and j is not a common pair.
            startA = i;
            startB = j;
            while (i < groupA.entries.Count && (j >= groupB.entries.Count || groupA.matched[i]))
            {
                i++;
            }
            while (j < groupB.entries.Count && (i >= groupA.entries.Count || groupB.matched[j]))
            {
                j++;
            }
            // A span is recorded only if the run is non-empty on at least one side.
            if (startA < i || startB < j)
            {
                span = new LineSpan(0, 0, 0);
                span.firstLineA = startA;
                span.firstLineB = startB;
                span.lineCountA = i - startA;
                span.lineCountB = j - startB;
                arrayList.Add(span);
            }
        }
        spans = new LineSpan[arrayList.Count];
        arrayList.CopyTo(spans);
        return spans;
    }

    /// <summary>
    /// Returns null when the main form rejects MatchIndex or when no entry has this line number.
    /// Otherwise it passes tokenIndex and offset on to ReadKeyAt of the found line and returns that
    /// result.
    /// </summary>
    internal string GetEntryValue(int lineNumber, int tokenIndex, ref int offset)
    {
        if (!AppContext.MainForm.IsValidLayerType(MatchIndex))
        {
            return null;
        }
        InputLine line;
        if ((line = FindEntryByCode(lineNumber)) == null)
        {
            return null;
        }

        return line.ReadKeyAt(tokenIndex, ref offset);
    }

    /// <summary>
    /// Linear search that returns the first entry with the given line number, or null. Unlike
    /// FindEntryBySortedKey, it does not need the entries to be sorted.
    /// </summary>
    internal InputLine FindEntryByCode(int lineNumber)
    {
        int i = 0;
        while (i < entries.Count && entries[i].GetLineNumber() != lineNumber)
        {
            i++;
        }
        if (i >= entries.Count)
        {
            return null;
        }
        return entries[i];
    }

    /// <summary>
    /// Exclusive test: with rangeStart 10 and rangeEnd 20, positions 11 to 19 pass and positions 10
    /// and 20 fail.
    /// </summary>
    internal bool IsStrictlyInside(int position)
    {
        return rangeStart < position && position < rangeEnd;
    }

    /// <summary>
    /// Inclusive test: with lowerBound 10 and upperBound 20, positions 10 and 20 both pass.
    /// </summary>
    internal bool IsInBounds(int position)
    {
        return lowerBound <= position && position <= upperBound;
    }

    /// <summary>
    /// Slides each run of flagged lines down one place at a time while the first line of the run
    /// has the same id as the first unflagged line after it. The marked content stays equal, and
    /// only its position moves. For ids 1, 2, 1 with flags T, T, F, ids[0] equals ids[2], so the
    /// flags become F, T, T.
    /// </summary>
    static void ShiftDiscardedRuns(ComparisonGroup group)
    {
        int i = 0;
        while (i < group.entries.Count)
        {
            while (i < group.entries.Count && !group.matched[i])
            {
                i++;
            }
            if (i >= group.entries.Count)
            {
                return;
            }
            int j = i;
            while (j < group.entries.Count && group.matched[j])
            {
                j++;
            }
            // j must lie inside the list, so a run that reaches the end of the list cannot move.
            if (j < group.entries.Count && group.entryIds[i] == group.entryIds[j])
            {
                group.matched[i] = false;
                group.matched[j] = true;
            }
            else
            {
                // This run cannot slide further, so scanning resumes at the unflagged line after
                // it.
                i = j;
            }
        }
    }

    /// <summary>
    /// Gives each entry the id of its text and adds new texts to the shared table. Ids continue
    /// from the table's current size, so calling this on the second group after the first keeps the
    /// numbering shared. For example, texts a, b, a followed by b, c get ids 1, 2, 1 and 2, 3.
    /// </summary>
    void AssignEntryIds(Hashtable hashtable)
    {
        int lastId = hashtable.Count;
        entryIds = new int[entries.Count];
        // The flag array is freshly allocated, so every flag starts false before DiffRange runs.
        matched = new bool[entries.Count + 2];
        for (int i = 0; i < entries.Count; i++)
        {
            object existingId = hashtable[entries[i].GetText()];
            if (existingId == null)
            {
                lastId++;
                hashtable[entries[i].GetText()] = lastId;
                entryIds[i] = lastId;
            }
            else
            {
                entryIds[i] = (int)existingId;
            }
        }
    }

    /// <summary>
    /// Recursive diff over the half-open ranges [lowA, highA) and [lowB, highB). It strips the
    /// common prefix and suffix, and flags everything that remains on one side when the other side
    /// is empty. Otherwise it splits at the middle snake and diffs the two halves. For ids A = 1, 2
    /// and B = 1, 3, trimming leaves A[1..2) and B[1..2); the split point (1, 2) makes the left
    /// call flag B[1] as added and the right call flag A[1] as removed.
    /// </summary>
    void DiffRange(ComparisonGroup groupA, int lowA, int highA, ComparisonGroup groupB, int lowB, int highB, int[] forwardPath, int[] backwardPath)
    {
        while (lowA < highA && lowB < highB && groupA.entryIds[lowA] == groupB.entryIds[lowB])
        {
            lowA++;
            lowB++;
        }
        while (lowA < highA && lowB < highB && groupA.entryIds[highA - 1] == groupB.entryIds[highB - 1])
        {
            highA--;
            highB--;
        }
        // Only additions remain: every line left in B lacks a counterpart in A.
        if (lowA == highA)
        {
            while (lowB < highB)
            {
                groupB.matched[lowB++] = true;
            }
            return;
        }
        // Only removals remain: every line left in A lacks a counterpart in B.
        if (lowB == highB)
        {
            while (lowA < highA)
            {
                groupA.matched[lowA++] = true;
            }
            return;
        }
        Point point_ = FindMiddleSnake(groupA, lowA, highA, groupB, lowB, highB, forwardPath, backwardPath);
        DiffRange(groupA, lowA, point_.X, groupB, lowB, point_.Y, forwardPath, backwardPath);
        DiffRange(groupA, point_.X, highA, groupB, point_.Y, highB, forwardPath, backwardPath);
    }

    /// <summary>
    /// Finds the middle snake of the shortest edit script between two ranges
    /// (An O(ND) Difference Algorithm and Its Variations).
    /// </summary>
    /// <param name="groupA"></param>
    /// <param name="lowA">lower bound of groupA</param>
    /// <param name="highA">upper bound of groupA</param>
    /// <param name="groupB"></param>
    /// <param name="lowB">lower bound of groupB</param>
    /// <param name="highB">upper bound of groupB</param>
    /// <param name="forwardPath"></param>
    /// <param name="backwardPath"></param>
    /// <returns></returns>
    private Point FindMiddleSnake(ComparisonGroup groupA, int lowA, int highA, ComparisonGroup groupB, int lowB, int highB, int[] forwardPath, int[] backwardPath)
    {
        // X of the returned point indexes groupA and Y indexes groupB; DiffRange splits both
        // ranges there.
        Point point_ = default(Point);

        // This offset keeps diagonal indexes non-negative in both vectors. It depends on the full
        // list sizes, not on the current range, which is why CompareLineByLine sizes the vectors
        // from the full counts.
        int offset_ = groupA.entries.Count + groupB.entries.Count + 1;

        // Diagonals are numbered k = x - y. backward_snake_k is the diagonal through (lowA, lowB),
        // where the forward search starts, and backward_dMlt_k is the diagonal through (highA,
        // highB), where the backward search starts; for lowA 1, lowB 1, highA 2 and highB 2, both
        // are 0.
        int backward_snake_k = lowA - lowB;
        int backward_dMlt_k = highA - highB;

        // The parity of the length difference decides which direction tests for overlap: the
        // forward pass when the difference is odd, the backward pass when it is even.
        int odd_ = ((highA - lowA) - (highB - lowB)) & 1;

        int forwardOffset = offset_ - backward_snake_k;
        int backwardOffset = offset_ - backward_dMlt_k;

        /* halfway mark */
        int hm_ = (highA - lowA + (highB - lowB)) / 2 + 1;

        // Seed values, so that at D = 0 the forward pass starts at x = lowA and the backward pass
        // starts at x = highA.
        forwardPath[forwardOffset + (backward_snake_k + 1)] = lowA;
        backwardPath[backwardOffset + (backward_dMlt_k - 1)] = highA;

        int hit_ = -1;
        // D counts the edits explored from each end. The forward and backward searches are
        // expected to meet by the halfway mark, so the loop stops there.
        for (int D = 0; D <= hm_; D++)
        {
            int k_incrmt_ = backward_snake_k - D;
            for (; k_incrmt_ <= backward_snake_k + D; k_incrmt_ += 2)
            {
                int snake_x_Idx;
                // On the lowest diagonal the only move is down from k+1. Elsewhere the path comes
                // from k-1 moved one step right, unless the neighbour on k+1 already reaches at
                // least as far.
                if (k_incrmt_ == backward_snake_k - D)
                {
                    snake_x_Idx = forwardPath[forwardOffset + (k_incrmt_ + 1)];
                }
                else
                {
                    snake_x_Idx = forwardPath[forwardOffset + (k_incrmt_ - 1)] + 1;

                    if (k_incrmt_ < backward_snake_k + D && forwardPath[forwardOffset + (k_incrmt_ + 1)] >= snake_x_Idx)
                    {
                        snake_x_Idx = forwardPath[forwardOffset + (k_incrmt_ + 1)];
                    }
                }

                // y follows from the diagonal. The snake then advances while the ids are equal and
                // both indexes stay inside their ranges.
                int snake_y_Idx = snake_x_Idx - k_incrmt_;

                /* find snake */
                while (snake_x_Idx < highA && snake_y_Idx < highB && groupA.entryIds[snake_x_Idx] == groupB.entryIds[snake_y_Idx])
                {
                    snake_x_Idx++;
                    snake_y_Idx++;
                }

                forwardPath[forwardOffset + k_incrmt_] = snake_x_Idx;

                // With an odd difference, overlap is tested only on diagonals the backward search
                // reached at step D-1. If the forward x reaches or passes the backward x there,
                // the paths meet, and the end of the forward snake becomes the split point.
                if (odd_ > 0)
                {
                    if (k_incrmt_ >= backward_dMlt_k - D + 1 && k_incrmt_ <= backward_dMlt_k + D - 1)
                    {
                        if (forwardPath[forwardOffset + k_incrmt_] >= backwardPath[backwardOffset + k_incrmt_])
                        {
                            hit_ = D;
                            point_.X = forwardPath[forwardOffset + k_incrmt_];
                            point_.Y = forwardPath[forwardOffset + k_incrmt_] - k_incrmt_;
                            break;
                        }
                    }
                }
            }
            if (hit_ > -1)
            {
                break;
            }
            // The backward pass mirrors the forward one. It starts the highest diagonal from k-1,
            // otherwise steps left from k+1 unless k-1 already lies further left, and then follows
            // equal ids backwards.
            for (int k_decrmt_ = backward_dMlt_k - D; k_decrmt_ <= backward_dMlt_k + D; k_decrmt_ += 2)
            {
                int x_Idx;
                if (k_decrmt_ == backward_dMlt_k + D)
                {
                    x_Idx = backwardPath[backwardOffset + (k_decrmt_ - 1)];
                }
                else
                {
                    x_Idx = backwardPath[backwardOffset + (k_decrmt_ + 1)] - 1;

                    if (k_decrmt_ > backward_dMlt_k - D && backwardPath[backwardOffset + (k_decrmt_ - 1)] < x_Idx)
                    {
                        x_Idx = backwardPath[backwardOffset + (k_decrmt_ - 1)];
                    }
                }

                int y_Idx = x_Idx - k_decrmt_;

                /* find snake */
                while (x_Idx > lowA && y_Idx > lowB && groupA.entryIds[x_Idx - 1] == groupB.entryIds[y_Idx - 1])
                {
                    x_Idx--;
                    y_Idx--;

                }

                backwardPath[backwardOffset + k_decrmt_] = x_Idx;

                // With an even difference the test runs here, on diagonals the forward search
                // covered at step D. The split point is read from the forward vector on the
                // diagonal where they meet.
                if (odd_ == 0)
                {
                    if (k_decrmt_ >= backward_snake_k - D && k_decrmt_ <= backward_snake_k + D && backwardPath[backwardOffset + k_decrmt_] <= forwardPath[forwardOffset + k_decrmt_])
                    {
                        hit_ = D;
                        point_.X = forwardPath[forwardOffset + k_decrmt_];
                        point_.Y = forwardPath[forwardOffset + k_decrmt_] - k_decrmt_;
                        break;
                    }

                }
            }
            if (hit_ > -1)
            {
                break;
            }
        }
        // Reached only when no overlap was found up to the halfway mark.
        if (hit_ < 0)
        {
            throw new ApplicationException("the algorithm should never come here.");
        }
        return point_;
    }

    /// <summary>
    /// Builds the defaults that ApplyValues compares entries against, chosen by TypeCode. It
    /// returns false when there is no active project or the code has no case, and ApplyValues then
    /// skips the group. EPANET projects go to BuildEpanetDefaultLines; for the rest, each case
    /// fills defaultLine, defaultLines or xsectionDefaults. Code 1 returns true without building
    /// anything, because ApplyValues treats it as the options section and calls MarkDefaultOptions.
    /// </summary>
    private bool BuildDefaultLines()
    {
        PCSWMM.TBaseProject tbaseProject_ = AppContext.MainForm.GetActiveProject();
        if (tbaseProject_ == null)
        {
            return false;
        }

        if (AppContext.MainForm.IsEpanetEngine())
        {
            return BuildEpanetDefaultLines(tbaseProject_);
        }

        bool valid_ = false;
        char fieldSep_ = ' ';
        switch (TypeCode)
        {
            case 1:
                valid_ = true;
                break;
            // Types 2, 11, 12, 13, 18, 47, 50, 53 and 57 build one default per keyword in
            // defaultLines. GetSwmmDefaultLine later picks one of them using a token of the
            // entry's line.
            case 2:
                BuildRaingageDefaults(fieldSep_);
                valid_ = true;
                break;
            case 5:
                defaultLine = new InputLine(SwmmInputWriter.FormatSubcatchment(tbaseProject_.DefProp[3].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 6:
                defaultLine = new InputLine(SwmmInputWriter.FormatSubarea(tbaseProject_.DefProp[3].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 7:
                defaultLine = new InputLine(((PCSWMM.TProject)tbaseProject_).BuildDefInfilString(), DragState.Value0);
                valid_ = true;
                break;
            case 8:
                defaultLine = new InputLine(SwmmInputWriter.FormatAquifer(FormAquifer.DefaultPropertyValues, fieldSep_, FormAquifer.DefaultPropertyValues.Length, 0), DragState.Value0);
                valid_ = true;
                break;
            case 9:
                defaultLine = new InputLine(PCSWMM.TSubcatch.JoinGWProps(), DragState.Value0);
                valid_ = true;
                break;
            case 10:
                defaultLine = new InputLine(SwmmInputWriter.FormatJunction(tbaseProject_.DefProp[4].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 11:
                BuildOutfallDefaults(tbaseProject_.DefProp[5].Data, fieldSep_);
                valid_ = true;
                break;
            case 12:
                BuildStorageDefaults(tbaseProject_.DefProp[7].Data, fieldSep_);
                valid_ = true;
                break;
            case 13:
                BuildDividerDefaults(tbaseProject_.DefProp[6].Data, fieldSep_);
                valid_ = true;
                break;
            case 14:
                // Links 14 to 17 pass "*" as the two leading fields in place of real values.
                defaultLine = new InputLine(SwmmInputWriter.FormatConduit("*", "*", tbaseProject_.DefProp[8].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 15:
                defaultLine = new InputLine(SwmmInputWriter.FormatPump("*", "*", tbaseProject_.DefProp[9].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 16:
                defaultLine = new InputLine(SwmmInputWriter.FormatOrifice("*", "*", tbaseProject_.DefProp[10].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 17:
                defaultLine = new InputLine(SwmmInputWriter.FormatWeir("*", "*", tbaseProject_.DefProp[11].Data, fieldSep_, 51010.0, true, 0), DragState.Value0);
                valid_ = true;
                break;
            case 18:
                BuildOutletDefaults(tbaseProject_.DefProp[12].Data, fieldSep_);
                valid_ = true;
                break;
            case 19:
                BuildXsectionDefaults(fieldSep_);
                valid_ = true;
                break;
            case 20:
                BuildTransectDefaults(fieldSep_);
                valid_ = true;
                break;
            case 21:
                defaultLine = new InputLine(SwmmInputWriter.FormatLoss(tbaseProject_.DefProp[8].Data, fieldSep_, 51010.0, 0), DragState.Value0);
                valid_ = true;
                break;
            case 23:
                defaultLine = new InputLine(SwmmInputWriter.FormatPollutant(FieldCatalog.PollutantDefaults, fieldSep_, 51010.0, 0), DragState.Value0);
                valid_ = true;
                break;
            case 24:
                defaultLine = new InputLine(SwmmInputWriter.FormatLanduse(FieldCatalog.LandUseDefaults, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 25:
                defaultLine = new InputLine(SwmmInputWriter.FormatBuildup(FieldCatalog.BuildupDefaults, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 26:
                defaultLine = new InputLine(SwmmInputWriter.FormatWashoff(FieldCatalog.WashoffDefaults, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 30:
                BuildFactorDefaults(fieldSep_);
                valid_ = true;
                break;
            case 27:
            case 32:
                // Types 27 and 32 compare against the single value "0".
                defaultLine = new InputLine("0", DragState.Value0);
                valid_ = true;
                break;
            case 47:
                BuildSnowpackDefaults(fieldSep_);
                valid_ = true;
                break;
            case 50:
                BuildLidLayerDefaults(fieldSep_);
                valid_ = true;
                break;
            case 51:
                defaultLine = new InputLine(LidSection.FormatUnitData(LidSection.UnitDefaultValues, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 53:
                BuildAdjustmentDefaults(fieldSep_);
                valid_ = true;
                break;
            case 55:
                defaultLine = FormStreetEditor.GetDefaultStreet();
                valid_ = true;
                break;
            case 56:
                defaultLine = FormInletUsage.GetDefaults();
                valid_ = true;
                break;
            case 57:
                defaultLines = FormInlet.GetDefaultInlets();
                valid_ = true;
                break;
        }

        return valid_;
    }

    /// <summary>
    /// EPANET counterpart of BuildDefaultLines. Codes 7, 8, 10 and 18 return false, so ApplyValues
    /// skips them. Codes 22 and 99 return true without building a line: 22 is the options section
    /// handled by MarkEpanetDefaultOptions, and ApplyValues intercepts 99 before this method runs.
    /// </summary>
    private bool BuildEpanetDefaultLines(PCSWMM.TBaseProject project)
    {
        bool valid_ = false;
        char fieldSep_ = ' ';
        // Version code derived from the project's EPANET version; only the tank formatter receives
        // it.
        double flowFactor_ = EngineWrapper.GetVersionCode(InpFileWriter.GetEpanetVersion((PCSWMM.EPANET.TProject2)project));
        switch (TypeCode)
        {
            case 1:
                defaultLine = new InputLine(InpFileWriter.FormatJunctionData(project.DefProp[0].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 2:
                defaultLine = new InputLine(InpFileWriter.FormatReservoirData(project.DefProp[1].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 3:
                defaultLine = new InputLine(InpFileWriter.FormatTankData(flowFactor_, project.DefProp[2].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 4:
                defaultLine = new InputLine(InpFileWriter.FormatPipeData("*", "*", project.DefProp[3].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 5:
                defaultLine = new InputLine(InpFileWriter.FormatPumpData("*", "*", project.DefProp[4].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 6:
                defaultLine = new InputLine(InpFileWriter.FormatValveData("*", "*", project.DefProp[5].Data, fieldSep_, 0), DragState.Value0);
                valid_ = true;
                break;
            case 7:
            case 8:
            case 10:
            case 18:
                break;
            case 22:
            case 99:
                valid_ = true;
                break;
            case 9:
                {
                    // The demand default comes from a TDemand built from an empty string and is
                    // written with the same separator.
                    var demand_fallback_ = new PCSWMM.EPANET.TDemand(string.Empty);
                    defaultLine = new InputLine(demand_fallback_.ToLineString(fieldSep_), DragState.Value0);
                    valid_ = true;
                }
                break;
            case 11:
                {
                    BuildEnergyDefaults(fieldSep_);
                    valid_ = true;
                }
                break;
        }
        return valid_;
    }

    /// <summary>
    /// Builds three keyword-plus-value lines. GetEpanetDefaultLine finds one by the first two words
    /// of an entry and compares only the text after them.
    /// </summary>
    private void BuildEnergyDefaults(char separator)
    {
        string[] strArray = ModelConstants.OptionDefaults;
        defaultLines = new InputLine[3]
        {
                new InputLine("Global Efficiency  " + separator + strArray[32], DragState.Value0),
                new InputLine("Global Price       " + separator + strArray[33], DragState.Value0),
                new InputLine("Demand Charge      " + separator + strArray[35], DragState.Value0)
        };
    }

    /// <summary>
    /// Fills xsectionDefaults for type 19. It adds one entry per shape from FormXsect.GetShapes,
    /// except shape indexes 5, 6 and 25, plus fixed entries for circular and rectangular orifices
    /// and for weirs. Each shape entry takes five conduit default fields and puts "*" in fields 1
    /// to 3 wherever the shape leaves that value empty. Dictionary.Add throws on a repeated key, so
    /// shape names must differ from one another and from the three constant keys, ignoring case.
    /// </summary>
    private void BuildXsectionDefaults(char separator)
    {
        xsectionDefaults = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        string joined;
        string[] natTypeDefaultsReference_ = AppContext.MainForm.GetProject().DefProp[8].Data;
        string[] sectionSeq_ = new string[5];
        for (int i = 0; i < FormXsect.GetShapes().Length; i++)
        {
            if (i != 25)
            {
                if (i != 5)
                {
                    if (i != 6)
                    {
                        // Reloaded for each shape, because a previous shape's "*" replacements
                        // would otherwise carry over.
                        sectionSeq_[0] = natTypeDefaultsReference_[17];
                        sectionSeq_[1] = natTypeDefaultsReference_[18];
                        sectionSeq_[2] = natTypeDefaultsReference_[19];
                        sectionSeq_[3] = natTypeDefaultsReference_[20];
                        sectionSeq_[4] = natTypeDefaultsReference_[21];

                        ImportRecord xsect_ = FormXsect.GetShapes()[i];
                        if (string.IsNullOrEmpty(xsect_.values[1]))
                        {
                            sectionSeq_[1] = "*";
                        }
                        if (string.IsNullOrEmpty(xsect_.values[2]))
                        {
                            sectionSeq_[2] = "*";
                        }
                        if (string.IsNullOrEmpty(xsect_.values[3]))
                        {
                            sectionSeq_[3] = "*";
                        }
                        joined = JoinFields(sectionSeq_, separator);
                        // Keyed by the shape's first value, and matched later against the second
                        // token of an entry's line.
                        xsectionDefaults.Add(xsect_.values[0], joined);
                    }
                }
            }
        }
        // [NODE_ORIFICE]
        natTypeDefaultsReference_ = AppContext.MainForm.GetProject().DefProp[10].Data;
        sectionSeq_ = new string[4];
        sectionSeq_[0] = natTypeDefaultsReference_[7];
        // Circular orifice: the first field comes from the orifice defaults and the other three
        // are "*".
        sectionSeq_[1] = sectionSeq_[2] = sectionSeq_[3] = "*";
        joined = JoinFields(sectionSeq_, separator);
        xsectionDefaults.Add(OrificeCircularKey, joined);
        // [NODE_ORIFICE]
        sectionSeq_[1] = natTypeDefaultsReference_[8];
        // Joined after only field 1 changed, so the rectangular orifice entry keeps "*" in fields
        // 2 and 3.
        joined = JoinFields(sectionSeq_, separator);
        xsectionDefaults.Add(OrificeRectKey, joined);
        // [NODE_WEIR]
        natTypeDefaultsReference_ = AppContext.MainForm.GetProject().DefProp[11].Data;
        // The weir entry overwrites all four fields from the weir defaults.
        sectionSeq_[0] = natTypeDefaultsReference_[6];
        sectionSeq_[1] = natTypeDefaultsReference_[7];
        sectionSeq_[2] = natTypeDefaultsReference_[8];
        sectionSeq_[3] = natTypeDefaultsReference_[8];
        joined = JoinFields(sectionSeq_, separator);
        xsectionDefaults.Add(WeirKey, joined);
    }

    /// <summary>
    /// Joins with single separators and no padding, so fields a, b, c with ' ' give "a b c". At
    /// least one field is required, because fields[0] is read unconditionally.
    /// </summary>
    private string JoinFields(string[] fields, char separator)
    {
        string result = fields[0];
        for (int i = 1; i < fields.Length; i++)
        {
            result = result + separator + fields[i];
        }
        return result;
    }

    /// <summary>
    /// Builds two lines of twelve fields, each passed through PadField with 6: all "0.0" in
    /// defaultLines[0] and all "1.0" in defaultLines[1]. GetSwmmDefaultLine uses the first for
    /// TEMPERATURE and EVAPORATION lines and the second for every other line.
    /// </summary>
    private void BuildAdjustmentDefaults(char separator)
    {
        string zero = "0.0";
        string one = "1.0";
        defaultLines = new InputLine[2];
        string line = SwmmInputWriter.PadField(6, zero, 0, 0);
        for (int i = 1; i < 12; i++)
        {
            line = line + separator + SwmmInputWriter.PadField(6, zero, 0, 0);
        }
        defaultLines[0] = new InputLine(line, DragState.Value0);
        line = SwmmInputWriter.PadField(6, one, 0, 0);
        for (int i = 1; i < 12; i++)
        {
            line = line + separator + SwmmInputWriter.PadField(6, one, 0, 0);
        }
        defaultLines[1] = new InputLine(line, DragState.Value0);
    }

    /// <summary>
    /// Builds one line from the first three transect roughness defaults, each passed through
    /// PadField with 8. ApplyValues compares it only against lines starting with "NC ".
    /// </summary>
    private void BuildTransectDefaults(char separator)
    {
        string line_;
        line_ = SwmmInputWriter.PadField(8, FieldCatalog.TransectRoughnessDefaults[0], 0, 0);
        for (int i = 1; i < 3; i++)
        {
            line_ = line_ + separator + (SwmmInputWriter.PadField(8, FieldCatalog.TransectRoughnessDefaults[i], 0, 0));
        }

        defaultLine = new InputLine(line_, DragState.Value0);
    }

    /// <summary>
    /// Builds one field from PadField(10, "1.0") followed by seven from PadField(5, "1.0"), eight
    /// fields in all.
    /// </summary>
    private void BuildFactorDefaults(char separator)
    {
        string line;
        string one = "1.0";
        line = SwmmInputWriter.PadField(10, one, 0, 0);
        for (int i = 0; i < 7; i++)
        {
            line = line + separator + SwmmInputWriter.PadField(5, one, 0, 0);
        }
        defaultLine = new InputLine(line, DragState.Value0);
    }

    /// <summary>
    /// Builds one line per LID layer keyword, with the default arrays assigned by index: 0 surface,
    /// 1 pavement, 2 soil, 3 storage, 4 drain and 5 drain mat. Any index above 5 stays null, and
    /// GetSwmmDefaultLine then returns null for that keyword, so its lines are not marked.
    /// </summary>
    private void BuildLidLayerDefaults(char separator)
    {
        defaultLines = new InputLine[LidSection.LayerKeywords.Length];
        for (int i = 0; i < defaultLines.Length; i++)
        {
            string[] layerDefaults_;
            if (i == 0)
            {
                layerDefaults_ = LidSection.SurfaceDefaults;
            }
            else if (i == 2)
            {
                layerDefaults_ = LidSection.SoilDefaults;
            }
            else if (i == 3)
            {
                layerDefaults_ = LidSection.StorageDefaults;
            }
            else if (i == 5)
            {
                layerDefaults_ = LidSection.DrainMatDefaults;
            }
            else if (i == 4)
            {
                layerDefaults_ = LidSection.DrainDefaults;
            }
            else
            {
                if (i != 1)
                {
                    continue;
                }
                layerDefaults_ = LidSection.PavementDefaults;
            }
            string layerLine = LidSection.FormatLayer(layerDefaults_, separator, 0, 0);
            defaultLines[i] = new InputLine(layerLine, DragState.Value0);
        }
    }

    /// <summary>
    /// Builds snowpack defaults in the project's unit system. Slots 0 to 2 share a base of "*" plus
    /// all but the last surface default. Slot 0 ends in "0.0", while slots 1 and 2 end in the last
    /// surface default. The final slot holds the snow removal line.
    /// </summary>
    private void BuildSnowpackDefaults(char separator)
    {
        bool isUS_ = AppContext.MainForm.GetProject().UnitSystem == FieldCatalog.TUnitSystem.usUS;
        defaultLines = new InputLine[FieldCatalog.SnowPackSurfaceKeywords.Length];
        string[] strArray;
        if (isUS_)
        {
            strArray = FieldCatalog.SnowSurfaceDefaultsUS;
        }
        else
        {
            strArray = FieldCatalog.SnowSurfaceDefaultsSI;
        }
        string line = SwmmInputWriter.PadField(10, "*", 0, 0);
        for (int i = 0; i < strArray.Length - 1; i++)
        {
            line = line + separator + (SwmmInputWriter.PadField(10, strArray[i], 0, 0));
        }
        for (int j = 0; j < 3; j++)
        {
            if (j == 0)
            {
                defaultLines[j] = new InputLine(line + separator + (SwmmInputWriter.PadField(10, "0.0", 0, 0)), DragState.Value0);
            }
            else
            {
                defaultLines[j] = new InputLine(line + separator + (SwmmInputWriter.PadField(10, strArray[strArray.Length - 1], 0, 0)), DragState.Value0);
            }
        }
        // The removal defaults are copied, so the SI override below does not change the shared
        // FieldCatalog array.
        strArray = new string[FieldCatalog.SnowRemovalDefaults.Length];
        Array.Copy(FieldCatalog.SnowRemovalDefaults, strArray, FieldCatalog.SnowRemovalDefaults.Length);
        if (!isUS_)
        {
            strArray[0] = "25.4";
        }
        line = SwmmInputWriter.PadField(10, "*", 0, 0);
        for (int k = 0; k < strArray.Length; k++)
        {
            line = line + separator + (SwmmInputWriter.PadField(10, strArray[k], 0, 0));
        }
        // The last slot receives the removal line. With more than four surface keywords, the slots
        // between index 2 and the last stay null.
        int lastIndex = defaultLines.Length - 1;
        defaultLines[lastIndex] = new InputLine(line, DragState.Value0);
    }

    /// <summary>
    /// Builds one outfall default per type keyword. Each pass writes the keyword into field 10,
    /// formats the line and replaces the keyword text with "*", so an entry is compared with the
    /// default for its own type. The defaults are copied first, so the project's array is not
    /// changed.
    /// </summary>
    private void BuildOutfallDefaults(string[] defaults, char separator)
    {
        defaultLines = new InputLine[FieldCatalog.OutfallTypeKeywords.Length];
        string line;
        string[] values = new string[defaults.Length];
        Array.Copy(defaults, values, values.Length);
        for (int i = 0; i < defaultLines.Length; i++)
        {
            values[10] = FieldCatalog.OutfallTypeKeywords[i];
            line = SwmmInputWriter.FormatOutfall(values, separator, false, 0);
            line = line.Replace(FieldCatalog.OutfallTypeKeywords[i], "*");
            defaultLines[i] = new InputLine(line, DragState.Value0);
        }
    }

    /// <summary>
    /// Same per-keyword pattern for storage shapes, using a fresh TNode whose Data field 14 takes
    /// each shape value. The version from SwmmVersions is passed to FormatStorage.
    /// </summary>
    private void BuildStorageDefaults(string[] defaults, char separator)
    {
        defaultLines = new InputLine[FieldCatalog.StorageShapeValues.Length];
        double version = SwmmVersions.GetNumber(AppContext.MainForm.gclass1_0.tswmm_0);
        PCSWMM.TNode TNode_ = new PCSWMM.TNode(7);
        Array.Copy(defaults, TNode_.Data, defaults.Length);
        for (int i = 0; i < defaultLines.Length; i++)
        {
            TNode_.Data[14] = FieldCatalog.StorageShapeValues[i];
            string line = SwmmInputWriter.FormatStorage(TNode_, separator, version, true, 0);
            line = line.Replace(FieldCatalog.StorageShapeValues[i], "*");
            defaultLines[i] = new InputLine(line, DragState.Value0);
        }
    }

    /// <summary>
    /// Same per-keyword pattern for divider types, with the keyword in field 13 of a copied array.
    /// </summary>
    private void BuildDividerDefaults(string[] defaults, char separator)
    {
        defaultLines = new InputLine[FieldCatalog.DividerTypeKeywords.Length];
        string line;
        string[] values = new string[defaults.Length];
        Array.Copy(defaults, values, values.Length);
        for (int i = 0; i < defaultLines.Length; i++)
        {
            values[13] = FieldCatalog.DividerTypeKeywords[i];
            line = SwmmInputWriter.FormatDivider(values, separator);
            line = line.Replace(FieldCatalog.DividerTypeKeywords[i], "*");
            defaultLines[i] = new InputLine(line, DragState.Value0);
        }
    }

    /// <summary>
    /// Same per-keyword pattern for outlet rating-curve keywords in field 7. The two link node
    /// fields are passed as "*".
    /// </summary>
    private void BuildOutletDefaults(string[] defaults, char separator)
    {
        defaultLines = new InputLine[FieldCatalog.OutletRatingCurveKeywords.Length];
        string line;
        string[] values = new string[defaults.Length];
        Array.Copy(defaults, values, values.Length);
        for (int i = 0; i < defaultLines.Length; i++)
        {
            values[7] = FieldCatalog.OutletRatingCurveKeywords[i];
            line = SwmmInputWriter.FormatOutlet("*", "*", values, separator, 51010.0, 0);
            line = line.Replace(FieldCatalog.OutletRatingCurveKeywords[i], "*");
            defaultLines[i] = new InputLine(line, DragState.Value0);
        }
    }

    /// <summary>
    /// Same per-keyword pattern for rain gage data sources, starting from the Data of a freshly
    /// created TRaingage with field 8 set to each source.
    /// </summary>
    private void BuildRaingageDefaults(char separator)
    {
        defaultLines = new InputLine[PCSWMM.TRaingage.RaingageDataSource.Length];
        PCSWMM.TRaingage TRaingage_ = new PCSWMM.TRaingage();
        for (int i = 0; i < defaultLines.Length; i++)
        {
            TRaingage_.Data[8] = PCSWMM.TRaingage.RaingageDataSource[i];
            string text_ = SwmmInputWriter.FormatRaingage(TRaingage_.Data, separator);
            text_ = text_.Replace(PCSWMM.TRaingage.RaingageDataSource[i], "*");
            defaultLines[i] = new InputLine(text_, DragState.Value0);
        }
    }

    /// <summary>
    /// Marks entries whose values equal the project defaults as Value4. EPANET codes 99 and 21 are
    /// checked line by line without default lines, and options sections compare against the option
    /// table. Every other section builds its defaults first and compares each entry's value part
    /// against the default chosen for that line.
    /// </summary>
    internal void ApplyValues()
    {
        bool isEpanet = AppContext.MainForm.IsEpanetEngine();
        bool transectOnly = TypeCode == 20 && !isEpanet;
        if (isEpanet && (TypeCode == 99 || TypeCode == 21))
        {
            MarkEpanetDefaultValues(TypeCode == 99);
            return;
        }
        if (!BuildDefaultLines())
        {
            return;
        }
        if (IsOptionsSection())
        {
            MarkDefaultOptions();
            return;
        }
        for (int i = 0; i < entries.Count; i++)
        {
            InputLine line = entries[i];
            // For transect sections, only lines starting with "NC " are compared; every other line
            // is skipped.
            if (!transectOnly || line.GetText().StartsWith("NC "))
            {
                string defaultLine;
                if (isEpanet)
                {
                    defaultLine = GetEpanetDefaultLine(line.GetText());
                }
                else
                {
                    defaultLine = GetSwmmDefaultLine(line.GetText());
                }
                if (!string.IsNullOrEmpty(defaultLine))
                {
                    int offset = -1;
                    // offset is where the value part starts within the line, measured after the
                    // first scanIndex tokens; it is later added to the line's start offset to
                    // place the span.
                    string actualText = line.SubstringAfterTokens(scanIndex, out offset);
                    // An exact match marks the whole value part with one span and sets the group
                    // to Value4.
                    if (actualText == defaultLine)
                    {
                        line.SetState(DragState.Value4);
                        LineSpan span = new LineSpan(line.GetStartOffset() + offset, actualText.Length, 0);
                        line.SetSingleSpan(span);
                        Status = DragState.Value4;
                    }
                    else
                    {
                        // Otherwise CompareTokens compares field by field. The group is promoted
                        // to Value4 only from Value0, so an earlier Value3 is kept.
                        DragState state_ = line.CompareTokens(actualText, defaultLine, offset, true);
                        if (Status == DragState.Value0 && state_ == DragState.Value4)
                        {
                            Status = DragState.Value4;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks trimmed EPANET lines whose value is a default, using the flag rules for the status
    /// section and the option table otherwise. For "Duration           24:00", the span starts 19
    /// characters in and covers 5.
    /// </summary>
    private void MarkEpanetDefaultValues(bool isStatusSection)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            string lineText = entries[i]?.GetText()?.Trim();
            int valueOffset;
            bool isDefault;
            if (!string.IsNullOrEmpty(lineText))
            {
                if (isStatusSection)
                {
                    isDefault = IsDefaultFlagValue(lineText, out valueOffset);
                }
                else
                {
                    isDefault = IsDefaultTimeOption(lineText, out valueOffset);
                }
                if (isDefault)
                {
                    entries[i].SetState(DragState.Value4);
                    LineSpan span = new LineSpan(entries[i].GetStartOffset() + valueOffset, lineText.Length - valueOffset, 1);
                    entries[i].SetSingleSpan(span);
                    Status = DragState.Value4;
                }
            }
        }
    }

    /// <summary>
    /// Compares the text after the matched key, trimmed and ignoring case, with the option default
    /// at the index TryParseOptionKey found.
    /// </summary>
    private bool IsDefaultTimeOption(string line, out int offset)
    {
        if (TryParseOptionKey(line, out offset, out var optionIndex))
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(line.Substring(offset)?.Trim(), ModelConstants.OptionDefaults[optionIndex]);
        }
        return false;
    }

    /// <summary>
    /// Finds which time option a line sets and where its value starts. The prefix test runs on a
    /// lowered copy, so the caller's text keeps its case.
    /// </summary>
    internal bool TryParseOptionKey(string line, out int offset, out int optionIndex)
    {
        offset = -1;
        optionIndex = -1;
        line = line?.Trim().ToLower();
        // Each prefix is padded with spaces to 19 characters, so a key matches only when enough
        // spaces follow it. "Duration 24:00" does not match, while "Duration           24:00"
        // gives index 23 and offset 19.
        var map = new (string, int)[]
        {
            ("duration           ", 23),
            ("hydraulic timestep ", 24),
            ("quality timestep   ", 25),
            ("pattern timestep   ", 26),
            ("pattern start      ", 27),
            ("report timestep    ", 28),
            ("report start       ", 29),
            ("start clocktime    ", 30),
            ("statistic          ", 31)
        };
        for (int i = 0; i < map.Length; i++)
        {
            var (prefix, idx) = map[i];
            if (line.StartsWith(prefix))
            {
                optionIndex = idx;
                offset = prefix.Length;
                break;
            }
        }
        // Every mapped index is above 0, so true means that a prefix matched.
        return optionIndex > 0;
    }

    /// <summary>
    /// The value is the text after the last space. It is a default when it is zero, except on lines
    /// starting with 'O', where 1 is the default instead. "P12 0" and "O5 1" return true; "O5 0"
    /// returns false. A line with no space, or whose only space is at index 0, returns false.
    /// </summary>
    private bool IsDefaultFlagValue(string line, out int offset)
    {
        offset = line.LastIndexOf(' ');
        if (offset <= 0)
        {
            return false;
        }
        double value = AppHelpers.ParseDoubleOrZero(line.Substring(offset).Trim());
        bool result;
        if (value == 0.0)
        {
            result = true;
            if (line[0] == 'O') // Orifice
            {
                result = false;
            }
        }
        else
        {
            result = false;
            if (value == 1.0 && line[0] == 'O')
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// The options section is code 22 under EPANET and code 1 otherwise.
    /// </summary>
    private bool IsOptionsSection()
    {
        if (AppContext.MainForm.IsEpanetEngine())
        {
            return TypeCode == 22;
        }
        return TypeCode == 1;
    }

    /// <summary>
    /// For type 11, lines starting with 'P' get no default. Otherwise the first two words must
    /// match the start of an energy default line, and only the value after those words is returned;
    /// "Global Price 0.5" is compared with the default after "Global Price". Other types return the
    /// single defaultLine text, or null when it is missing or empty.
    /// </summary>
    private string GetEpanetDefaultLine(string line)
    {
        char[] separator_ = new char[]
        {
                ' '
        };
        InputLine reference_ = null;
        if (TypeCode == 11)
        {
            if (line.Length > 0 && line[0] == 'P')
            {
                return null;
            }
            string[] tokens = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length > 2)
            {
                string key = tokens[0] + " " + tokens[1];
                int index = 0;
                while (index < defaultLines.Length && !defaultLines[index].GetText().StartsWith(key, StringComparison.InvariantCultureIgnoreCase))
                {
                    index++;
                }
                if (index < defaultLines.Length)
                {
                    reference_ = defaultLines[index];
                    return reference_.GetText().Substring(key.Length).Trim();
                }
            }
        }
        else
        {
            reference_ = defaultLine;
        }
        if (reference_ != null && !string.IsNullOrEmpty(reference_.GetText()))
        {
            return reference_.GetText();
        }
        return null;
    }

    /// <summary>
    /// Chooses the default text for one entry. Keyword-based types split the line on spaces, look
    /// up the keyword at a fixed token position, and fall back to index 0 when it is not found; the
    /// line must have at least that many tokens. Cross-sections return a string from
    /// xsectionDefaults directly, and the remaining types use defaultLine. A missing or empty
    /// default returns null, and ApplyValues then skips the line.
    /// </summary>
    private string GetSwmmDefaultLine(string line)
    {
        char[] separator_ = new char[]
        {
                ' '
        };
        InputLine reference_ = null;
        switch (TypeCode)
        {
            case 2:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int idx = SwmmInputWriter.IndexOfOption(PCSWMM.TRaingage.RaingageDataSource, parts[4]);
                    if (idx < 0) idx = 0;
                    reference_ = defaultLines[idx];
                    break;
                }

            case 11:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int idx = SwmmInputWriter.IndexOfOption(FieldCatalog.OutfallTypeKeywords, parts[2]);
                    if (idx < 0) idx = 0;
                    reference_ = defaultLines[idx];
                    break;
                }

            case 12:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int idx = SwmmInputWriter.IndexOfOption(FieldCatalog.StorageShapeValues, parts[4]);
                    if (idx < 0) idx = 0;
                    reference_ = defaultLines[idx];
                    break;
                }

            case 13:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int idx = SwmmInputWriter.IndexOfOption(FieldCatalog.DividerTypeKeywords, parts[3]);
                    if (idx < 0) idx = 0;
                    reference_ = defaultLines[idx];
                    break;
                }

            case 18:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int idx = SwmmInputWriter.IndexOfOption(FieldCatalog.OutletRatingCurveKeywords, parts[4]);
                    if (idx < 0) idx = 0;
                    reference_ = defaultLines[idx];
                    break;
                }

            case 19:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    var proj = AppContext.MainForm.GetProject();

                    // Weir links are checked first, then orifices, then any other link by its
                    // shape token. An orifice counts as circular when parts[1] in upper case is
                    // CIRCULAR, and as rectangular otherwise.
                    if (proj.Lists[11].ContainsKey(parts[0])) // Weir
                    {
                        xsectionDefaults.TryGetValue(WeirKey, out var v);
                        return v;
                    }
                    if (proj.Lists[10].ContainsKey(parts[0])) // Orifice
                    {
                        xsectionDefaults.TryGetValue(
                            parts[1].ToUpper() == "CIRCULAR"
                                ? OrificeCircularKey
                                : OrificeRectKey, out var v);
                        return v;
                    }
                    // An unknown shape leaves reference_ null, so the method returns null.
                    if (parts.Length > 1 && xsectionDefaults.TryGetValue(parts[1], out var v2))
                        return v2;

                    break;
                }

            case 1:
                reference_ = defaultLine;
                break;
            case 27:
            case 32:
                reference_ = defaultLine;
                break;
            case 47:
                {
                    var tmp = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int objectType_ = SwmmInputWriter.IndexOfOption(FieldCatalog.SnowPackSurfaceKeywords, tmp[1]);
                    if (objectType_ < 0) objectType_ = 0;
                    reference_ = defaultLines[objectType_];
                    break;
                }

            case 50:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int keywordIndex = SwmmInputWriter.IndexOfOption(LidSection.LayerKeywords, parts[1]);
                    if (keywordIndex < 0) keywordIndex = 0;
                    reference_ = defaultLines[keywordIndex];
                    break;
                }

            case 53:
                {
                    var parts_ = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    parts_[0] = parts_[0].ToUpper();
                    // TEMPERATURE and EVAPORATION lines use the zero line at index 0; every other
                    // keyword uses the line of ones.
                    int idx_ = (parts_[0] == "TEMPERATURE" || parts_[0] == "EVAPORATION") ? 0 : 1;
                    reference_ = defaultLines[idx_];
                    break;
                }

            case 14:
            case 15:
            case 16:
            case 17:
                {
                    reference_ = defaultLine;
                    break;
                }

            case 57:
                {
                    var parts = line.Split(separator_, StringSplitOptions.RemoveEmptyEntries);
                    int index = SwmmInputWriter.IndexOfOption(FormInlet.InletTypeCodes, parts[1]);
                    if (index < 0)
                    {
                        index = 0;
                    }

                    reference_ = defaultLines[index];

                    break;
                }

            default:
                reference_ = defaultLine;
                break;
        }
        if (reference_ != null && !string.IsNullOrEmpty(reference_.GetText()))
        {
            return reference_.GetText();
        }
        return null;
    }

    /// <summary>
    /// Empties the list but leaves entryIds, matched and the status untouched.
    /// </summary>
    internal void ClearEntries()
    {
        if (entries != null && entries.Count > 0)
        {
            entries.Clear();
        }
    }

    /// <summary>
    /// Marks option lines whose project value equals the project's default at the same option
    /// index. Only lines where SubstringAfterTokens reports a positive offset are considered; the
    /// text before that offset, trimmed, is the key passed to GetCodeIndex.
    /// </summary>
    private void MarkDefaultOptions()
    {
        FormMain formMain = AppContext.MainForm;
        if (formMain.IsEpanetEngine())
        {
            MarkEpanetDefaultOptions();
            return;
        }
        PCSWMM.TProject tproject = formMain.GetProject();
        for (int i = 0; i < entries.Count; i++)
        {
            InputLine line = entries[i];
            int valueOffset;
            string value = line.SubstringAfterTokens(scanIndex, out valueOffset);
            if (valueOffset > 0)
            {
                string key = line.GetText().Substring(0, valueOffset).Trim();
                int optionIndex = tproject.Options.GetCodeIndex(key, line.GetText());
                if (optionIndex >= 0 && optionIndex < tproject.DefProp[1].Data.Length)
                {
                    bool isDefault = tproject.DefProp[1].Data[optionIndex] == tproject.Options.Data[optionIndex];
                    // Option index 9 also counts as default when its value is "01/01".
                    if (!isDefault && optionIndex == 9 && "01/01" == tproject.Options.Data[optionIndex])
                    {
                        isDefault = true;
                    }
                    if (isDefault)
                    {
                        line.SetState(DragState.Value4);
                        LineSpan span = new LineSpan(line.GetStartOffset() + valueOffset, value.Length, 1);
                        line.SetSingleSpan(span);
                        Status = DragState.Value4;
                    }
                }
            }
        }
    }

    /// <summary>
    /// EPANET version of MarkDefaultOptions, comparing against DefProp[8] of the active project.
    /// </summary>
    private void MarkEpanetDefaultOptions()
    {
        PCSWMM.TBaseProject tbaseProject = AppContext.MainForm.GetActiveProject();
        for (int i = 0; i < entries.Count; i++)
        {
            InputLine line = entries[i];
            int valueOffset;
            string value = line.SubstringAfterTokens(scanIndex, out valueOffset);
            if (valueOffset > 0)
            {
                string key = line.GetText().Substring(0, valueOffset).Trim();
                int optionIndex = tbaseProject.Options.GetCodeIndex(key, line.GetText());
                if (optionIndex >= 0 && optionIndex < tbaseProject.DefProp[8].Data.Length
                        && tbaseProject.DefProp[8].Data[optionIndex] == tbaseProject.Options.Data[optionIndex])
                {
                    // For these option indexes the value is re-read after the first two tokens, so
                    // the marked span starts later in the line.
                    switch (optionIndex)
                    {
                        case 2:
                        case 8:
                        case 9:
                        case 42:
                        case 43:
                        case 44:
                            value = line.SubstringAfterTokens(2, out valueOffset);
                            break;
                    }
                    line.SetState(DragState.Value4);
                    LineSpan span = new LineSpan(line.GetStartOffset() + valueOffset, value.Length, 1);
                    line.SetSingleSpan(span);
                    Status = DragState.Value4;
                }
            }
        }
    }

    /// <summary>
    /// Matches lines by key. An exact text match in other marks both lines Value2. Otherwise the
    /// line's leading key is looked up as a case-insensitive prefix among other's lines: a hit
    /// hands both lines to MarkDifferences, and a miss marks this line Value3.
    /// </summary>
    private void CompareByKey(ComparisonGroup other)
    {
        Hashtable hashtable = new Hashtable(other.rangeLength);
        for (int i = 0; i < other.entries.Count; i++)
        {
            InputLine otherLine = other.entries[i];
            // Later duplicates overwrite earlier ones, so an exact text maps to its last position
            // in other.
            hashtable[otherLine.GetText()] = i;
        }
        for (int i = 0; i < entries.Count; i++)
        {
            InputLine line = entries[i];
            object match = hashtable[line.GetText()];
            if (match != null)
            {
                line.SetState(DragState.Value2);
                int otherIndex = (int)match;
                other.entries[otherIndex].SetState(DragState.Value2);
            }
            else
            {
                int keyEnd;
                // keyEnd reports where the leading key ends in this line and is passed on to
                // MarkDifferences together with the key length.
                string key = line.ReadLeadingKey(out keyEnd);
                InputLine otherLine = null;
                int j = 0;
                // Takes the first entry of other whose text begins with the key, ignoring case.
                while (j < other.entries.Count && !other.entries[j].GetText().StartsWith(key, StringComparison.OrdinalIgnoreCase))
                {
                    j++;
                }
                if (j < other.entries.Count)
                {
                    otherLine = other.entries[j];
                }
                if (otherLine == null)
                {
                    line.SetState(DragState.Value3);
                }
                else
                {
                    line.MarkDifferences(otherLine, key.Length, keyEnd);
                }
            }
        }
        // Only a status still at Value0 is raised, and only when some line of other is in Value3
        // at this point.
        if (Status == DragState.Value0)
        {
            for (int i = 0; i < other.entries.Count; i++)
            {
                InputLine otherLine = other.entries[i];
                if (otherLine.GetState() == DragState.Value3)
                {
                    Status = DragState.Value3;
                    break;
                }
            }
        }
        hashtable.Clear();
    }

    /// <summary>
    /// Calls RaiseActivated on each entry in list order; the group's own fields are not touched.
    /// </summary>
    internal void ResetMatchIndices()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            entries[i].RaiseActivated();
        }
    }

    /// <summary>
    /// Paints changed lines into the text box. Each run of consecutive Value3 entries that begins
    /// before the last entry gets one selection with RemovedColor as background. Every other entry,
    /// including a lone Value3 entry at the end, paints itself through HighlightIn.
    /// </summary>
    internal void HighlightChangedEntries(RichTextBox richTextBox)
    {
        InputLine first;
        int lastIndex = entries.Count - 1;
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].GetState() == DragState.Value3 && i < lastIndex)
            {
                first = entries[i];
                InputLine last = first;
                while (i + 1 <= lastIndex)
                {
                    if (entries[i + 1].GetState() != DragState.Value3)
                    {
                        break;
                    }
                    i++;
                    last = entries[i];
                }
                // The selection runs from the first line's start to the end of the last line in
                // the run; starts 100 and 130 with a last length of 12 give Select(100, 42).
                richTextBox.Select(first.GetStartOffset(), last.GetStartOffset() + last.GetLength() - first.GetStartOffset());
                richTextBox.SelectionBackColor = InputLine.RemovedColor;
            }
            else
            {
                entries[i].HighlightIn(richTextBox);
            }
        }
    }

    /// <summary>
    /// Adds entries to result in list order, without clearing it first.
    /// </summary>
    internal void CollectVisibleEntries(List<InputLine> result)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            InputLine line = entries[i];
            // Value1 lines are collected only when they have a paired line; Value4 lines are
            // collected unconditionally.
            if (line.GetState() == DragState.Value1 && line.PairedLine != null)
            {
                result.Add(line);
            }
            else if (line.GetState() == DragState.Value4)
            {
                result.Add(line);
            }
        }
    }

    /// <summary>
    /// Value1 is final: once set, later calls leave it unchanged. Value3 is accepted only from
    /// Value0, and Value1 replaces any other status; every other combination is ignored. Status
    /// Value3 with newStatus Value1 becomes Value1, while status Value4 with newStatus Value3 stays
    /// Value4.
    /// </summary>
    internal void UpdateStatus(DragState newStatus)
    {
        if (status == DragState.Value1)
        {
            return;
        }
        if (newStatus == DragState.Value3 && status == DragState.Value0)
        {
            status = DragState.Value3;
            return;
        }
        if (newStatus == DragState.Value1)
        {
            status = DragState.Value1;
        }
    }

    /// <summary>
    /// Copies only the comparison settings; entries, status and ranges stay as they are.
    /// </summary>
    internal void CopyFrom(ComparisonGroup other)
    {
        CompareType = other.CompareType;
        MatchIndex = other.MatchIndex;
        scanIndex = other.scanIndex;
    }

    /// <summary>
    /// Sets the group status and resets every entry to the same state through ResetState.
    /// </summary>
    internal void SetAllStatus(DragState newStatus)
    {
        Status = newStatus;
        for (int i = 0; i < entries.Count; i++)
        {
            entries[i].ResetState(newStatus);
        }
    }

    /// <summary>
    /// Binary search that requires entries sorted by ascending line number. Searching 7 among line
    /// numbers 3, 7, 9 checks the middle entry first and returns it at once.
    /// </summary>
    internal InputLine FindEntryBySortedKey(int lineNumber)
    {
        if (entries != null && entries.Count != 0)
        {
            return SearchSortedEntries(lineNumber, 0, entries.Count);
        }
        return null;
    }

    private InputLine SearchSortedEntries(int lineNumber, int low, int high)
    {
        if (low >= high)
        {
            return null;
        }
        // middle stays below high, and high never exceeds the list size on the first call. The
        // extra bound check returns null instead of indexing past the end.
        int middle = (low + high) / 2;
        if (middle >= entries.Count)
        {
            return null;
        }
        if (entries[middle].GetLineNumber() == lineNumber)
        {
            return entries[middle];
        }
        if (entries[middle].GetLineNumber() > lineNumber)
        {
            return SearchSortedEntries(lineNumber, low, middle);
        }
        return SearchSortedEntries(lineNumber, middle + 1, high);
    }

    /// <summary>
    /// True for EPANET codes 4, 5 and 6 and for other-engine codes 14 to 18 and 56. The engine is
    /// checked first because the same number names different sections: code 5 is a pump under
    /// EPANET and formats a subcatchment otherwise.
    /// </summary>
    internal bool IsIndexedType()
    {
        if (AppContext.MainForm.IsEpanetEngine())
        {
            if (TypeCode == 4 || TypeCode == 5 || TypeCode == 6)
            {
                return true;
            }
        }
        else
        {
            if (TypeCode == 14 || TypeCode == 15 || TypeCode == 16 ||
                TypeCode == 17 || TypeCode == 18 || TypeCode == 56)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only for EPANET groups with type code 5, which BuildEpanetDefaultLines formats with
    /// FormatPumpData.
    /// </summary>
    public bool IsProjectType5()
    {
        return (AppContext.MainForm.IsEpanetEngine() && TypeCode == 5);
    }
}
