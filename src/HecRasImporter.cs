/*
 * Reads a line-oriented river geometry text file into reaches, cross-section transects, culvert
 * and bridge structures and junctions, then turns them into conduits and junction nodes whose
 * shapes follow each reach centerline. ImportFile runs the parse and then a fixed chain of
 * post-passes: name cleanup, transect sorting, junction length adjustment through TatukGIS
 * topology, and invert elevations. ConvertReaches or SplitReaches need that to have run, and they
 * fill Conduits, ExportedJunctions and OrphanJunctions. The section parsers share one line index
 * passed by reference, and each leaves it on the last line it consumed. Most messages collect in
 * one StringBuilder that is handed to the main form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;


/// <summary>
/// Holds the parsed network and the conversion results in its list fields. Reaches and junctions
/// stay empty until ImportFile runs, so ConvertReaches and SplitReaches build nothing before it.
/// The nested types are plain data holders, apart from the parsing helpers on Reach and Transect.
/// </summary>
public class HecRasImporter {
    private const string JunctionPrefix = "J";

    private const string ConduitPrefix = "C";

    private const int BridgeSectionType = 3;

    /// <summary>
    /// Same value the Junction constructor writes into InvertElevation and MaxElevation;
    /// Junction.CreateNode leaves those node fields untouched while they still hold it.
    /// </summary>
    private const int MissingValue = -99999;

    private const int ConfluenceJunction = 1;

    private const int SplitJunction = 2;

    /// <summary>
    /// One entry per "River Reach=" line, in file order. SplitReaches removes each reach it managed
    /// to split, so afterwards only the reaches it could not split remain.
    /// </summary>
    internal List<HecRasImporter.Reach> Reaches;

    /// <summary>
    /// Junctions parsed from "Junct Name=" blocks. ComputeJunctionOffsets and ComputeInverts
    /// rewrite the Station and Elevation values on their branches, and ConvertReaches copies each
    /// of them into ExportedJunctions.
    /// </summary>
    private List<HecRasImporter.Junction> junctions;

    /// <summary>
    /// Nodes to be exported: one per transect, created by AddTransectJunction, plus the parsed
    /// junctions that ConvertReaches appends.
    /// </summary>
    internal List<HecRasImporter.Junction> ExportedJunctions;

    /// <summary>
    /// Outfall nodes that FindEndJunctions creates for reaches with no junction at their downstream
    /// end. ConvertReaches passes this list in directly, while SplitReach adds its own outfalls
    /// only after a successful split.
    /// </summary>
    internal List<HecRasImporter.Junction> OrphanJunctions;

    /// <summary>
    /// Conduits built between consecutive transect nodes. Most of them run from a new transect node
    /// (FromNode) to the node built just before it, downstream (ToNode).
    /// </summary>
    internal List<HecRasImporter.Conduit> Conduits;

    /// <summary>
    /// Flat copy of the transects of all reaches, filled by CollectTransects after sorting, so each
    /// reach's entries appear in ascending RiverStation order.
    /// </summary>
    internal List<HecRasImporter.Transect> Transects;

    /// <summary>
    /// Outfall ids already issued, compared case-insensitively. Its Count seeds the next number in
    /// NextOutfallId, and its keys are skipped there, so one importer never issues the same id
    /// twice.
    /// </summary>
    private Dictionary<string, string> outfallIds;

    /// <summary>
    /// Shared message buffer. ImportFile flushes and renews it in its finally block, ConvertReaches
    /// flushes it without renewing it, and SplitReaches starts a fresh one.
    /// </summary>
    private StringBuilder log;

    /// <summary>
    /// Main form used for progress display, log output, temporary map layers, shape attributes and
    /// project settings such as id prefixes and the unit system.
    /// </summary>
    private FormMain formMain;

    /// <summary>
    /// When true, BuildBridgeShape turns each separate part left after removing the piers into its
    /// own subsection with its own shape curve. When false, one curve covers the whole opening.
    /// </summary>
    private bool splitAtPiers;

    /// <summary>
    /// When true, ConvertReaches builds a high chord transect for each conduit that carries a
    /// structure and collects it in HighChordTransects.
    /// </summary>
    private bool createHighChordTransects;

    internal List<HecRasImporter.Transect> HighChordTransects;

    /// <summary>
    /// Marker lines that open and close a free-text block. The lines between them are gathered into
    /// the description of the current transect or structure.
    /// </summary>
    private string beginDescription = "BEGIN DESCRIPTION:";

    private string endDescription = "END DESCRIPTION:";

    /// <summary>
    /// Stores the option flags and creates each result list, so callers can read the lists even
    /// when parsing fails. outfallIds uses a case-insensitive comparer, like the other id lookups
    /// in this class.
    /// </summary>
    public HecRasImporter(FormMain formMain, bool splitAtPiers, bool createHighChordTransects) {
        this.formMain = formMain;
        this.splitAtPiers = splitAtPiers;
        this.createHighChordTransects = createHighChordTransects;
        this.Reaches = new List<HecRasImporter.Reach>();
        this.junctions = new List<HecRasImporter.Junction>();
        this.ExportedJunctions = new List<HecRasImporter.Junction>();
        this.Conduits = new List<HecRasImporter.Conduit>();
        this.OrphanJunctions = new List<HecRasImporter.Junction>();
        this.outfallIds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        this.HighChordTransects = new List<HecRasImporter.Transect>();
        this.Transects = new List<HecRasImporter.Transect>();
        this.log = new StringBuilder();
    }

    /// <summary>
    /// Returns false for a null or empty name without any message, and false after a message when
    /// the file is missing. After a successful parse the passes run in a fixed order. Names are
    /// cleaned before anything uses them as ids. Transects are sorted before ComputeJunctionOffsets
    /// and ComputeInverts pick the first and last transect of a reach. Inverts come after the
    /// junction branch lengths are adjusted, because ComputeInverts weights by those lengths.
    /// </summary>
    public bool ImportFile(string fileName) {
        bool result;
        if (string.IsNullOrEmpty(fileName)) {
            result = false;
        }
        else if (!File.Exists(fileName)) {
            FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2717") + fileName, MessageBoxIcon.Hand);
            result = false;
        }
        else {
            // There is no catch here. An exception from a post-pass reaches the caller, but the
            // finally block still closes the progress display and flushes the log first.
            try {
                if (!this.ParseGeometryFile(fileName)) {
                    // ParseGeometryFile has already logged the parse error, and the finally block
                    // below still writes it out.
                    return false;
                }
                this.SanitizeTransectNames();
                this.SanitizeJunctionNames();
                this.SortReachTransects();
                this.ComputeJunctionOffsets();
                this.ComputeInverts();
                this.CollectTransects();
                result = true;
            }
            finally {
                // Runs on each exit path once parsing has started, including exceptions.
                this.formMain.CloseBar();
                string row = this.log.ToString();
                if (!string.IsNullOrEmpty(row)) {
                    this.formMain.WriteLogMessage(row, AppConstants.ApplicationTitle);
                    // A fresh buffer keeps the next run from repeating these messages.
                    this.log = new StringBuilder();
                }
            }
            return result;
        }
        return result;
    }

    /// <summary>
    /// Appends without clearing Transects. ImportFile calls it once, after SortReachTransects.
    /// </summary>
    private void CollectTransects() {
        for (int i = 0; i < this.Reaches.Count; i++) {
            for (int j = 0; j < this.Reaches[i].Transects.Count; j++) {
                this.Transects.Add(this.Reaches[i].Transects[j]);
            }
        }
    }

    /// <summary>
    /// Junction names become node ids and the tail of conduit names ("C" plus the from-node name),
    /// so separator characters are replaced before any of those are built.
    /// </summary>
    private void SanitizeJunctionNames() {
        for (int i = 0; i < this.junctions.Count; i++) {
            this.junctions[i].junctionName = AppHelpers.ReplaceSeparatorsWithUnderscore(this.junctions[i].junctionName);
        }
    }

    /// <summary>
    /// Transect names feed node names ("J" plus the name) and structure names, so they are cleaned
    /// right after parsing, before sorting.
    /// </summary>
    private void SanitizeTransectNames() {
        for (int i = 0; i < this.Reaches.Count; i++) {
            for (int j = 0; j < this.Reaches[i].Transects.Count; j++) {
                this.Reaches[i].Transects[j].transectName = AppHelpers.ReplaceSeparatorsWithUnderscore(this.Reaches[i].Transects[j].transectName);
            }
        }
    }

    /// <summary>
    /// Walks the file once and dispatches on the prefix of the trimmed line to the junction, reach
    /// and section parsers. Each parser receives i by reference and leaves it on the last line it
    /// used, so the for loop's increment moves to the next unread line. The most recent cross
    /// section is carried in transect, so a following culvert or bridge section attaches to it. Any
    /// exception stops parsing, is logged with the line index and text, and makes the method return
    /// false.
    /// </summary>
    private bool ParseGeometryFile(string fileName) {
        string sectionTag = "Type RM Length L Ch R =";
        string reachTag = "River Reach=";
        string reachXyTag = "Reach XY=";
        string junctionTag = "Junct Name=";
        // Section type codes compared with the first field after the section header tag. Sections
        // with any other code are skipped one line at a time.
        int crossSectionType = 1;
        int culvertType = 2;
        int bridgeType = 3;
        // Last cross section parsed. ParseStructure links the next structure to it as that
        // structure's upstream transect.
        HecRasImporter.Transect transect = null;
        HecRasImporter.Reach reach = null;
        string[] lines = AppHelpers.ReadTextLines(fileName);
        string line = "";
        // Transect names issued so far across the whole file, compared case-insensitively, so
        // MakeUniqueId can give a repeated river station a suffix.
        Dictionary<string, string> sectionIds = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        ProgressCounter progress = new ProgressCounter(Localizer2.GetLocalizedString("2718"), lines.Length, false);
        int i = 0;
        try {
            for (i = 0; i < lines.Length; i++) {
                line = lines[i];
                progress.Increment(0);
                if (string.IsNullOrEmpty(line)) {
                    continue;
                }
                // Only this dispatching copy is trimmed. The sub-parsers read raw lines from the
                // array again, so their tag checks expect each tag at the very start of the line.
                line = line.Trim();
                if (line.StartsWith(junctionTag, StringComparison.InvariantCultureIgnoreCase)) {
                    this.ParseJunction(lines, ref i, progress, line);
                }
                else if (line.StartsWith(reachTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // The text after "=" is the reach id, the part before the first comma is the
                    // river name, and the rest is the reach name. For "River Reach=Main ,Upper"
                    // this gives ReachId "Main ,Upper", RiverName "Main" and ReachName "Upper".
                    reach = new HecRasImporter.Reach();
                    this.Reaches.Add(reach);
                    line = this.TextAfter(line, "=");
                    reach.ReachId = line.Trim();
                    reach.RiverName = this.TakeToken(ref line, ",").Trim();
                    reach.ReachName = line.Trim();
                    // Scans forward for the coordinate block. If none is found before the end of
                    // the file, the reach keeps an empty centerline and i ends past the last line,
                    // which also ends the outer loop.
                    i++;
                    bool found = false;
                    while (i < lines.Length) {
                        line = lines[i];
                        progress.Increment(0);
                        if (line != null && line.StartsWith(reachXyTag, StringComparison.InvariantCultureIgnoreCase)) {
                            found = true;
                            break;
                        }
                        i++;
                    }
                    if (found) {
                        try {
                            // ParseCoordinates leaves i on the last coordinate line.
                            reach.ParseCoordinates(lines, ref i, progress);
                        }
                        catch {
                            // A malformed coordinate line is logged, and parsing goes on with the
                            // points read so far.
                            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2719"), reach.ReachId, i, lines[i]));
                        }
                        // Reversed so that index 0 is the end where FindEndJunctions places a
                        // missing downstream outfall and where SplitReach starts cutting.
                        reach.Centerline.Reverse();
                        // Cumulative distances are computed after the reversal, so
                        // StationDistances[0] belongs to the new first point.
                        reach.ComputeStations();
                    }
                }
                else if (line.StartsWith(sectionTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // Takes the first comma field after the tag as the type. For "Type RM Length L
                    // Ch R = 3 ,250.0 ,..." typeText becomes "3", so the structure branch runs.
                    // Non-numeric text becomes 0 and matches no branch.
                    string typeText = line.Substring(sectionTag.Length);
                    typeText = this.TakeToken(ref typeText, ",").Trim();
                    int sectionType = AppHelpers.ToIntOrZero(typeText);
                    bool isCulvert = sectionType == culvertType;
                    if (sectionType == crossSectionType) {
                        // The new cross section replaces transect, so later structures attach to
                        // it.
                        this.ParseCrossSection(reach, lines, ref i, progress, line, sectionIds, out transect);
                    }
                    else if (sectionType == culvertType || sectionType == bridgeType) {
                        // isCulvert separates the two structure codes; ParseStructure otherwise
                        // treats the section as a bridge.
                        this.ParseStructure(reach, lines, ref i, progress, line, isCulvert, transect);
                    }
                }
            }
        }
        catch (Exception ex) {
            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2720"), AppHelpers.GetExceptionDetails(ex), i, line));
            return false;
        }
        return true;
    }

    private void SortReachTransects() {
        for (int i = 0; i < this.Reaches.Count; i++) {
            this.Reaches[i].SortTransects();
        }
    }

    /// <summary>
    /// Reads the lines of one culvert or bridge section up to the next section header or the end of
    /// the file. It fills a new Structure that is linked both ways with the preceding cross
    /// section. Values in the data blocks sit in fixed 8-character columns, and each block's count
    /// comes from its header line. On return ln points at the line before the next header, so the
    /// caller's loop increment lands on that header.
    /// </summary>
    private void ParseStructure(HecRasImporter.Reach reach, string[] lines, ref int ln, ProgressCounter progress, string line, bool isCulvert, HecRasImporter.Transect upstreamTransect) {
        string deckTag = "Bridge Culvert--";
        string culvertTag = "Culvert=";
        string multipleBarrelTag = "Multiple Barrel Culv=";
        string bottomTag = "Culvert Bottom n=";
        string pierTag = "Pier Skew, UpSta & Num, DnSta & Num=";
        string highChordTag = "BR U #Sta/Elev=";
        string highChordManningTag = "BR U #Mann=";
        HecRasImporter.Opening opening = null;
        HecRasImporter.Transect highChord = null;
        // Skips the type field and takes the second comma field as the name, dropping a trailing
        // "*". For "= 3 ,250.0* ,..." the name is "250.0", the same text ParseHeader uses for a
        // transect's river station.
        line = this.TextAfter(line, "=");
        line = this.TextAfter(line, ",");
        string name = this.TakeToken(ref line, ",");
        name = name.Trim();
        if (name.EndsWith("*"))
        {
            name = name.Substring(0, name.Length - 1);
        }
        // A new structure is a bridge unless the section code marked it as a culvert.
        HecRasImporter.Structure bridge = new HecRasImporter.Structure(name, reach);
        bridge.UpstreamTransect = upstreamTransect;
        if (isCulvert) {
            bridge.Kind = HecRasImporter.StructureKind.Culvert;
        }
        // The upstream cross section points back to the structure, so AssignStructure can reach it
        // through the conduit's transect, and its channel length becomes the structure's flow
        // length. Without a preceding cross section the structure stays unlinked.
        if (upstreamTransect != null) {
            upstreamTransect.structure = bridge;
            bridge.FlowLength = upstreamTransect.ChannelLength;
        }
        ln++;
        while (ln < lines.Length) {
            line = lines[ln];
            progress.Increment(0);
            if (string.IsNullOrEmpty(line)) {
                ln++;
            }
            else {
                // Stepping back one line hands the header to the caller, whose loop increment
                // lands on it again.
                if (line.StartsWith("Type RM Length L Ch R =", StringComparison.InvariantCultureIgnoreCase)) {
                    ln--;
                    return;
                }
                // Collects each line up to the end marker. An apostrophe after the first character
                // is replaced with a space, and each kept line ends with CRLF. The inner loop has
                // no end-of-file check, so a block without its end marker throws, which the
                // caller's catch logs before it stops the parse.
                if (line.StartsWith(this.beginDescription, StringComparison.InvariantCultureIgnoreCase)) {
                    string description = "";
                    ln++;
                    line = lines[ln];
                    progress.Increment(0);
                    while (!line.StartsWith(this.endDescription, StringComparison.InvariantCultureIgnoreCase)) {
                        if (line.IndexOf("'") > 0)
                        {
                            line = line.Replace("'", " ");
                        }
                        description = description + line + "\r\n";
                        ln++;
                        line = lines[ln];
                        progress.Increment(0);
                    }
                    bridge.description += description;
                }
                else if (line.StartsWith(pierTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // The second comma field after "=" becomes Skew, and the first 8 characters of
                    // the next line become PierStation. BuildBridgeShape later uses Skew as the
                    // pier's centre station and PierStation as its full width.
                    line = this.TextAfter(line, "=");
                    string[] array = line.Split(new char[]{ ',' });
                    HecRasImporter.PierSkew pier = new HecRasImporter.PierSkew();
                    pier.Skew = AppHelpers.ParseDoubleOrZero(array[1]);
                    ln++;
                    line = lines[ln];
                    line = line.Substring(0, 8);
                    pier.PierStation = AppHelpers.ParseDoubleOrZero(line);
                    bridge.Piers.Add(pier);
                }
                else if (line.StartsWith(deckTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // Skips two lines to the count line, whose fifth comma field gives the number
                    // of deck points. Three blocks follow, each starting on a new line: stations,
                    // then low elevations, then high elevations. Each line holds Length/8 values.
                    // With 12 points on 80-character lines, each block takes two lines and the
                    // second line holds 2 values.
                    ln += 2;
                    line = lines[ln];
                    string[] array2 = line.Split(new char[]{ ',' });
                    int count = Convert.ToInt32(array2[4]);
                    bridge.DeckStations = new double[count];
                    bridge.DeckLowElevations = new double[count];
                    bridge.DeckHighElevations = new double[count];
                    double maxElevation = double.MinValue;
                    int index = 0;
                    ln++;
                    while (ln < lines.Length) {
                        line = lines[ln];
                        progress.Increment(0);
                        // count is reused as the number of whole 8-character fields on this line;
                        // a shorter tail is ignored.
                        count = line.Length / 8;
                        for (int i = 0; i < count; i++) {
                            string value = line.Substring(i * 8, 8);
                            bridge.DeckStations[index] = AppHelpers.ParseDoubleOrZero(value);
                            // Stops mid-line once the declared count is reached, leaving ln on
                            // that line. The ln++ before the next block then moves to a fresh
                            // line.
                            if (++index >= bridge.DeckStations.Length) {
                                break;
                            }
                        }
                        if (index >= bridge.DeckStations.Length) {
                            break;
                        }
                        ln++;
                    }
                    index = 0;
                    ln++;
                    while (ln < lines.Length) {
                        line = lines[ln];
                        progress.Increment(0);
                        count = line.Length / 8;
                        for (int i = 0; i < count; i++) {
                            string value2 = line.Substring(i * 8, 8);
                            bridge.DeckLowElevations[index] = AppHelpers.ParseDoubleOrZero(value2);
                            if (++index >= bridge.DeckLowElevations.Length) {
                                break;
                            }
                        }
                        if (index >= bridge.DeckLowElevations.Length) {
                            break;
                        }
                        ln++;
                    }
                    index = 0;
                    ln++;
                    while (ln < lines.Length) {
                        line = lines[ln];
                        progress.Increment(0);
                        count = line.Length / 8;
                        for (int i = 0; i < count; i++) {
                            string value3 = line.Substring(i * 8, 8);
                            bridge.DeckHighElevations[index] = AppHelpers.ParseDoubleOrZero(value3);
                            // Tracks the highest deck high elevation for the check at the end of
                            // BuildHighChordTransect.
                            if (bridge.DeckHighElevations[index] > maxElevation) {
                                maxElevation = bridge.DeckHighElevations[index];
                            }
                            if (++index >= bridge.DeckHighElevations.Length) {
                                break;
                            }
                        }
                        if (index >= bridge.DeckHighElevations.Length) {
                            break;
                        }
                        ln++;
                    }
                    bridge.MaxDeckElevation = maxElevation;
                }
                else if (line != null && line.StartsWith(culvertTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // A Culvert= line counts only when it has exactly 16 comma fields. Otherwise
                    // the fresh Opening is not listed, though it still receives a following bottom
                    // roughness line. Field 1 becomes EndStation and field 2 StartStation. Each
                    // line adds one barrel: an opening that IsSameOpening matches to one already
                    // listed raises that opening's Barrels instead of being added.
                    line = this.TextAfter(line, "=");
                    string[] array3 = line.Split(new char[]{ ',' });
                    opening = new HecRasImporter.Opening();
                    if (array3.Length == 16) {
                        opening.ShapeType = AppHelpers.ToIntOrZero(array3[0]);
                        opening.StartStation = AppHelpers.ParseDoubleOrZero(array3[2]);
                        opening.EndStation = AppHelpers.ParseDoubleOrZero(array3[1]);
                        opening.Rise = AppHelpers.ParseDoubleOrZero(array3[5]);
                        opening.Span = AppHelpers.ParseDoubleOrZero(array3[6]);
                        opening.Barrels = 1;
                        opening.OpeningLength = AppHelpers.ParseDoubleOrZero(array3[9]);
                        opening.OpeningElevation = AppHelpers.ParseDoubleOrZero(array3[11]);
                        int j;
                        for (j = 0; j < bridge.Openings.Count; j++) {
                            if (opening.IsSameOpening(bridge.Openings[j])) {
                                bridge.Openings[j].Barrels++;
                                break;
                            }
                        }
                        if (j >= bridge.Openings.Count) {
                            bridge.Openings.Add(opening);
                        }
                    }
                }
                else if (line != null && line.StartsWith(multipleBarrelTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // A multiple-barrel line needs exactly 15 fields. Its barrel count comes from
                    // field 11 and its elevation from field 10, and a matching existing opening
                    // absorbs the whole count.
                    line = this.TextAfter(line, "=");
                    string[] array4 = line.Split(new char[]{ ',' });
                    opening = new HecRasImporter.Opening();
                    if (array4.Length == 15) {
                        opening.ShapeType = AppHelpers.ToIntOrZero(array4[0]);
                        opening.StartStation = AppHelpers.ParseDoubleOrZero(array4[2]);
                        opening.EndStation = AppHelpers.ParseDoubleOrZero(array4[1]);
                        opening.Rise = AppHelpers.ParseDoubleOrZero(array4[5]);
                        opening.Span = AppHelpers.ParseDoubleOrZero(array4[6]);
                        opening.Barrels = AppHelpers.ToIntOrZero(array4[11]);
                        opening.OpeningLength = AppHelpers.ParseDoubleOrZero(array4[9]);
                        opening.OpeningElevation = AppHelpers.ParseDoubleOrZero(array4[10]);
                        int k;
                        for (k = 0; k < bridge.Openings.Count; k++) {
                            if (opening.IsSameOpening(bridge.Openings[k])) {
                                bridge.Openings[k].Barrels += opening.Barrels;
                                break;
                            }
                        }
                        if (k >= bridge.Openings.Count) {
                            bridge.Openings.Add(opening);
                        }
                    }
                }
                else if (line != null && line.StartsWith(bottomTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // Sets the invert of the Opening created by the most recent culvert or
                    // multiple-barrel line.
                    line = this.TextAfter(line, "=");
                    opening.InvertElevation = AppHelpers.ParseDoubleOrZero(line);
                }
                else if (line.StartsWith(highChordTag, StringComparison.InvariantCultureIgnoreCase)) {
                    // High chord points are read only for bridges. For a culvert the header
                    // matches here but does nothing, and its data lines fall through as unmatched
                    // lines. Each 16-character field holds an 8-character station followed by an
                    // 8-character elevation, and the header gives the point count.
                    if (bridge.Kind == HecRasImporter.StructureKind.Bridge) {
                        int pointCount = AppHelpers.ToIntOrZero(line.Substring(highChordTag.Length));
                        highChord = new HecRasImporter.Transect(reach);
                        highChord.Stations = new double[pointCount];
                        highChord.Elevations = new double[pointCount];
                        int pointIndex = 0;
                        ln++;
                        while (ln < lines.Length) {
                            line = lines[ln];
                            progress.Increment(0);
                            pointCount = line.Length / 16;
                            for (int j = 0; j < pointCount; j++)
                            {
                                string value4 = line.Substring(j * 16, 8);
                                highChord.Stations[pointIndex] = AppHelpers.ParseDoubleOrZero(value4);
                                value4 = line.Substring(j * 16 + 8, 8);
                                highChord.Elevations[pointIndex] = AppHelpers.ParseDoubleOrZero(value4);
                                if (++pointIndex >= highChord.Elevations.Length)
                                {
                                    break;
                                }
                            }
                            if (pointIndex >= highChord.Elevations.Length) {
                                break;
                            }
                            ln++;
                        }
                        // The high chord transect has no name, so ApplyManningValues only records
                        // its subareas.
                        bridge.HighChordTransect = highChord;
                        highChord.structure = bridge;
                    }
                }
                else if (line.StartsWith(highChordManningTag, StringComparison.InvariantCultureIgnoreCase) && bridge.Kind == HecRasImporter.StructureKind.Bridge) {
                    int valueCount = AppHelpers.ToIntOrZero(line.Substring(highChordManningTag.Length));
                    HecRasImporter.ElevationPoint[] roughness = new HecRasImporter.ElevationPoint[valueCount];
                    int valueIndex = 0;
                    ln++;
                    while (ln < lines.Length) {
                        line = lines[ln];
                        progress.Increment(0);
                        valueCount = line.Length / 16;
                        for (int j = 0; j < valueCount; j++) {
                            string value5 = line.Substring(j * 16, 8);
                            roughness[valueIndex].Station = AppHelpers.ParseDoubleOrZero(value5);
                            value5 = line.Substring(j * 16 + 8, 8);
                            roughness[valueIndex].Elevation = AppHelpers.ParseDoubleOrZero(value5);
                            if (++valueIndex >= roughness.Length) {
                                break;
                            }
                        }
                        if (valueIndex >= roughness.Length) {
                            break;
                        }
                        ln++;
                    }
                    // The block loop leaves ln on its last data line, so one step lands on the
                    // bank line.
                    ln++;
                    line = lines[ln];
                    line = this.TextAfter(line, "=");
                    string[] banks = line.Split(new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (banks.Length == 2) {
                        highChord.LeftBankStation = AppHelpers.ParseDoubleOrZero(banks[0]);
                        highChord.RightBankStation = AppHelpers.ParseDoubleOrZero(banks[1]);
                    }
                    else {
                        highChord.LeftBankStation = upstreamTransect.LeftBankStation;
                        highChord.RightBankStation = upstreamTransect.RightBankStation;
                    }
                    // The banks are set first because ApplyManningValues inserts them into the
                    // subarea list.
                    this.ApplyManningValues(roughness, highChord);
                }
                // Moves past the line just handled; for multi-line blocks that is the block's last
                // line.
                ln++;
            }
        }
    }

    /// <summary>
    /// Builds a transect from a cross-section header and the blocks that follow it: an optional cut
    /// line and description, the station/elevation block, the roughness block and the bank
    /// stations. Each search starts after the previous find, so the blocks must appear in that
    /// order. If the roughness or bank block is missing the method returns early and FlowSubareas
    /// stays empty. The out transect is the new object, which the caller keeps for any following
    /// structure.
    /// </summary>
    private void ParseCrossSection(HecRasImporter.Reach reach, string[] lines, ref int ln, ProgressCounter progress, string line, Dictionary<string, string> sectionIds, out HecRasImporter.Transect transect) {
        string stationTag = "#Sta/Elev=";
        string manningTag = "#Mann=";
        string bankTag = "Bank Sta=";
        string cutLineTag = "XS GIS Cut Line=";
        transect = new HecRasImporter.Transect(reach);
        reach.Transects.Add(transect);
        if (reach == null) {
            return;
        }
        try {
            // A header that fails to parse is logged, and the transect keeps whatever fields were
            // set before the failure.
            transect.ParseHeader(line, this, sectionIds);
        }
        catch {
            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2721"), transect.transectName, ln, lines[ln]));
        }
        ln++;
        bool found = false;
        while (ln < lines.Length) {
            line = lines[ln];
            progress.Increment(0);
            // The count after "=" is the number of cut-line vertices, and ReadCoordinates advances
            // ln to the last coordinate line. The checks below still look at the cut line's text,
            // which matches neither tag.
            if (line != null && line.StartsWith(cutLineTag, StringComparison.InvariantCultureIgnoreCase)) {
                int vertexCount = AppHelpers.ToIntOrZero(this.TextAfter(line, "="));
                transect.ReadCoordinates(vertexCount, lines, ref ln, this.log, progress);
            }
            if (line != null && line.StartsWith(stationTag, StringComparison.InvariantCultureIgnoreCase)) {
                found = true;
                break;
            }
            // Description lines are joined with CRLF, and an apostrophe after the first character
            // is replaced with a space.
            if (line.StartsWith(this.beginDescription, StringComparison.InvariantCultureIgnoreCase)) {
                string description = "";
                ln++;
                line = lines[ln];
                while (!line.StartsWith(this.endDescription, StringComparison.InvariantCultureIgnoreCase)) {
                    if (line.IndexOf("'") > 0)
                    {
                        line = line.Replace("'", " ");
                    }
                    description = description + line + "\r\n";
                    ln++;
                    line = lines[ln];
                    progress.Increment(0);
                }
                transect.description += description;
            }
            ln++;
        }
        if (found) {
            // The number after the tag is the point count: "#Sta/Elev= 42" gives 42, and
            // ParseStations reads that many fixed-width pairs.
            string countText = line.Substring(stationTag.Length);
            int stationCount = AppHelpers.ToIntOrZero(countText);
            transect.ParseStations(stationCount, lines, ref ln, progress);
        }
        ln++;
        found = false;
        while (ln < lines.Length) {
            line = lines[ln];
            progress.Increment(0);
            if (line != null && line.StartsWith(manningTag, StringComparison.InvariantCultureIgnoreCase)) {
                found = true;
                break;
            }
            ln++;
        }
        if (!found) {
            return;
        }
        // The first comma field after "=" holds the entry count, so "#Mann= 3 ,0 ,0" gives 3.
        line = this.TextAfter(line, "=");
        line = this.TakeToken(ref line, ",");
        int valueCount = AppHelpers.ToIntOrZero(line);
        HecRasImporter.ElevationPoint[] roughness = new HecRasImporter.ElevationPoint[valueCount];
        int j = 0;
        if (valueCount > 0) {
            ln++;
            while (ln < lines.Length) {
                line = lines[ln];
                progress.Increment(0);
                // Roughness entries are 24 characters wide: an 8-character station, an 8-character
                // value and 8 more characters that are not read.
                valueCount = line.Length / 24;
                for (int i = 0; i < valueCount; i++) {
                    string value = line.Substring(i * 24, 8);
                    roughness[j].Station = AppHelpers.ParseDoubleOrZero(value);
                    value = line.Substring(i * 24 + 8, 8);
                    roughness[j].Elevation = AppHelpers.ParseDoubleOrZero(value);
                    j++;
                    if (j >= roughness.Length) {
                        break;
                    }
                }
                if (j >= roughness.Length) {
                    break;
                }
                ln++;
            }
        }
        // Moves off the last line of the roughness block before looking for the bank line.
        ln++;
        found = false;
        while (ln < lines.Length) {
            line = lines[ln];
            progress.Increment(0);
            if (line != null && line.StartsWith(bankTag, StringComparison.InvariantCultureIgnoreCase)) {
                found = true;
                break;
            }
            ln++;
        }
        if (!found) {
            return;
        }
        // The left bank is the text before the first comma and the right bank is the remainder; a
        // missing part becomes 0. "Bank Sta=120,180" gives 120 and 180.
        line = this.TextAfter(line, "=");
        string leftBank = this.TakeToken(ref line, ",");
        if (string.IsNullOrEmpty(leftBank)) {
            transect.LeftBankStation = 0.0;
        }
        else {
            transect.LeftBankStation = AppHelpers.ParseDoubleOrZero(leftBank);
        }
        if (string.IsNullOrEmpty(line)) {
            transect.RightBankStation = 0.0;
        }
        else {
            transect.RightBankStation = AppHelpers.ParseDoubleOrZero(line);
        }
        // Runs after the banks are set, because the per-zone averages are split at those stations.
        this.ApplyManningValues(roughness, transect);
    }

    /// <summary>
    /// Reads one junction block: its name, its position line, the Up River and Dn River branch
    /// lines, and then the "Junc L&amp;A" lines whose first numbers are the branch lengths. The
    /// number of upstream branches decides the type. The type decides whether the lengths go to the
    /// downstream or the upstream branches, one line per branch in listing order. If the position
    /// line is missing, the junction keeps only its name and type 0.
    /// </summary>
    private void ParseJunction(string[] lines, ref int ln, ProgressCounter progress, string line) {
        string positionTag = "Junct X Y & Text X Y=";
        string upRiverTag = "Up River";
        string downRiverTag = "Dn River";
        string lengthTag = "Junc L&A";
        HecRasImporter.Junction junction = new HecRasImporter.Junction();
        junction.junctionName = this.TextAfter(line, "=").Trim();
        this.junctions.Add(junction);
        ln++;
        bool found = false;
        while (ln < lines.Length) {
            line = lines[ln];
            progress.Increment(0);
            if (line != null && line.StartsWith(positionTag, StringComparison.InvariantCultureIgnoreCase)) {
                found = true;
                break;
            }
            ln++;
        }
        if (!found) {
            return;
        }
        try {
            line = this.TextAfter(line, "=");
            junction.X = Convert.ToDouble(this.TakeToken(ref line, ","), System.Globalization.CultureInfo.InvariantCulture);
            junction.Y = Convert.ToDouble(this.TakeToken(ref line, ","), System.Globalization.CultureInfo.InvariantCulture);
        }
        catch {
            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2723"), junction.junctionName, ln, lines[ln]));
        }
        // Branch lines are collected until the first "Junc L&A" line, which stays in line for the
        // length parsing below.
        ln++;
        while (ln < lines.Length) {
            line = lines[ln];
            progress.Increment(0);
            if (line != null) {
                // Each branch line holds "river,reach" after "=". The part before the first comma
                // is the river name, and both parts are trimmed.
                if (line.StartsWith(upRiverTag, StringComparison.InvariantCultureIgnoreCase)) {
                    HecRasImporter.ReachKey item = new HecRasImporter.ReachKey();
                    line = this.TextAfter(line, "=");
                    item.RiverName = this.TakeToken(ref line, ",");
                    item.ReachName = line.Trim();
                    item.RiverName = item.RiverName.Trim();
                    junction.UpstreamBranches.Add(item);
                }
                else if (line.StartsWith(downRiverTag, StringComparison.InvariantCultureIgnoreCase)) {
                    HecRasImporter.ReachKey item2 = new HecRasImporter.ReachKey();
                    line = this.TextAfter(line, "=");
                    item2.RiverName = this.TakeToken(ref line, ",");
                    item2.ReachName = line.Trim();
                    item2.RiverName = item2.RiverName.Trim();
                    junction.DownstreamBranches.Add(item2);
                }
                else if (line.StartsWith(lengthTag, StringComparison.InvariantCultureIgnoreCase)) {
                    break;
                }
            }
            ln++;
        }
        // More than one upstream branch gives type 1; one or no upstream branch gives type 2. The
        // rest of the class uses these two values to decide which side holds the single branch.
        if (junction.UpstreamBranches.Count > 1) {
            junction.JunctionType = 1;
        }
        else {
            junction.JunctionType = 2;
        }
        // Cuts the line at the first comma, then skips the 9 characters of "Junc L&A=", so "Junc
        // L&A=250,0" leaves "250".
        line = this.TakeToken(ref line, ",");
        if (junction.JunctionType == 2) {
            string value = line.Substring(9);
            if (junction.DownstreamBranches.Count > 0) {
                junction.DownstreamBranches[0].Station = AppHelpers.ParseDoubleOrZero(value);
            }
            // Each further downstream branch takes its length from the next line, in the order the
            // Dn River lines were listed.
            for (int i = 1; i < junction.DownstreamBranches.Count; i++) {
                ln++;
                line = lines[ln];
                progress.Increment(0);
                line = this.TakeToken(ref line, ",");
                value = line.Substring(9);
                junction.DownstreamBranches[i].Station = AppHelpers.ParseDoubleOrZero(value);
            }
            return;
        }
        if (junction.JunctionType == 1) {
            string value2 = line.Substring(9);
            junction.UpstreamBranches[0].Station = AppHelpers.ParseDoubleOrZero(value2);
            for (int j = 1; j < junction.UpstreamBranches.Count; j++) {
                ln++;
                line = lines[ln];
                progress.Increment(0);
                line = this.TakeToken(ref line, ",");
                // An upstream length line shorter than 9 characters leaves that branch's Station
                // at 0.
                if (line.Length >= 9) {
                    value2 = line.Substring(9);
                    junction.UpstreamBranches[j].Station = AppHelpers.ParseDoubleOrZero(value2);
                }
            }
        }
    }

    /// <summary>
    /// Adjusts the branch lengths of the junctions reachable from reaches that no junction lists as
    /// an Up River branch. For each queued reach it finds the junction that lists the reach as a Dn
    /// River branch, corrects that junction's lengths and queues the junction's Up River reaches.
    /// The walk therefore moves upstream one junction at a time. A temporary off-screen viewer and
    /// layer hold the shapes that TryComputeStationOffset splits.
    /// </summary>
    private void ComputeJunctionOffsets() {
        TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
        TatukGIS.NDK.TGIS_LayerVector layer;
        layer = new TatukGIS.NDK.TGIS_LayerVector();
        viewer.Size = new System.Drawing.Size(800, 800);
        layer.Name = "Temp";
        this.formMain.AddLayerMarshalled(viewer, layer, false);
        // The layer is fetched back from the viewer by name after AddLayerMarshalled, and two text
        // fields are added so shapes can be tagged.
        layer = (viewer.Get(layer.Name) as TatukGIS.NDK.TGIS_LayerVector);
        layer.AddField("Name", TatukGIS.NDK.TGIS_FieldType.String, 50, 0);
        layer.AddField("TAG", TatukGIS.NDK.TGIS_FieldType.String, 50, 0);
        Queue<HecRasImporter.Reach> queue = new Queue<HecRasImporter.Reach>();
        for (int i = 0; i < this.Reaches.Count; i++) {
            // A reach is a starting point only if no junction lists it as an upstream branch. Keys
            // of the form "river,reach" are compared with ReachId, trimmed and case-insensitive.
            bool isSource = true;
            for (int j = 0; j < this.junctions.Count; j++) {
                for (int k = 0; k < this.junctions[j].UpstreamBranches.Count; k++) {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(this.junctions[j].UpstreamBranches[k].ToKey(), this.Reaches[i].ReachId)) {
                        isSource = false;
                        break;
                    }
                }
                if (!isSource) {
                    break;
                }
            }
            if (isSource) {
                queue.Enqueue(this.Reaches[i]);
            }
        }
        while (queue.Count > 0) {
            HecRasImporter.Reach reach = queue.Dequeue();
            for (int k = 0; k < this.junctions.Count; k++) {
                HecRasImporter.Junction junction = this.junctions[k];
                int j;
                for (j = 0; j < junction.DownstreamBranches.Count; j++) {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(junction.DownstreamBranches[j].ToKey(), reach.ReachId)) {
                        // visited keeps a junction from being adjusted twice when several queued
                        // reaches lead to it. A reach that meets an already visited junction stops
                        // there and queues nothing.
                        if (junction.visited) {
                            break;
                        }
                        junction.visited = true;
                        double offset;
                        // When an offset is measured, TryComputeJunctionOffset has already stored
                        // it on the single opposite branch. Type 1 then shortens its upstream
                        // lengths by the offset, and type 2 shortens its downstream ones. A branch
                        // shorter than the offset is logged and left unchanged. Example: upstream
                        // lengths 300 and 250 with offset 100 become 200 and 150.
                        if (this.TryComputeJunctionOffset(layer, junction, out offset)) {
                            if (junction.JunctionType == 1) {
                                for (int i = 0; i < junction.UpstreamBranches.Count; i++) {
                                    if (junction.UpstreamBranches[i].Station < offset) {
                                        this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2724"), new object[]{
                                            junction.junctionName,
                                            junction.UpstreamBranches[i].Station,
                                            junction.UpstreamBranches[i].ToKey(),
                                            offset
                                        }));
                                    }
                                    else {
                                        junction.UpstreamBranches[i].Station = junction.UpstreamBranches[i].Station - offset;
                                    }
                                }
                            }
                            else if (junction.JunctionType == 2) {
                                for (int i = 0; i < junction.DownstreamBranches.Count; i++) {
                                    if (junction.DownstreamBranches[i].Station < offset) {
                                        this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2725"), new object[]{
                                            junction.junctionName,
                                            junction.DownstreamBranches[i].Station,
                                            junction.DownstreamBranches[i].ToKey(),
                                            offset
                                        }));
                                    }
                                    else {
                                        junction.DownstreamBranches[i].Station = junction.DownstreamBranches[i].Station - offset;
                                    }
                                }
                            }
                        }
                        else if (junction.JunctionType == 1) {
                            // Without a measured offset, a type 1 junction gives half of its
                            // shortest upstream length to the downstream branch and removes that
                            // half from each upstream branch. Lengths 100 and 60 give 30
                            // downstream, and the upstream lengths become 70 and 30.
                            double half = junction.UpstreamBranches[0].Station;
                            for (int i = 1; i < junction.UpstreamBranches.Count; i++) {
                                if (junction.UpstreamBranches[i].Station < half) {
                                    half = junction.UpstreamBranches[i].Station;
                                }
                            }
                            half = Math.Round(half / 2.0, 3);
                            junction.DownstreamBranches[0].Station = half;
                            for (int i = 0; i < junction.UpstreamBranches.Count; i++) {
                                junction.UpstreamBranches[i].Station = junction.UpstreamBranches[i].Station - half;
                            }
                        }
                        else if (junction.JunctionType == 2 && junction.UpstreamBranches.Count > 0) {
                            double half = junction.DownstreamBranches[0].Station;
                            for (int i = 1; i < junction.DownstreamBranches.Count; i++) {
                                if (junction.DownstreamBranches[i].Station < half) {
                                    half = junction.DownstreamBranches[i].Station;
                                }
                            }
                            half = Math.Round(half / 2.0, 3);
                            junction.UpstreamBranches[0].Station = half;
                            for (int i = 0; i < junction.DownstreamBranches.Count; i++) {
                                junction.DownstreamBranches[i].Station = junction.DownstreamBranches[i].Station - half;
                            }
                        }
                        // The reaches that flow into this junction are queued next; branch names
                        // with no matching reach are skipped.
                        for (int i = 0; i < junction.UpstreamBranches.Count; i++) {
                            HecRasImporter.Reach upstreamReach = this.FindReach(junction.UpstreamBranches[i].ToKey());
                            if (upstreamReach != null) {
                                queue.Enqueue(upstreamReach);
                            }
                        }
                        // Only the first junction that lists the reach as a downstream branch is
                        // processed for it.
                        break;
                    }
                }
                if (j < junction.DownstreamBranches.Count) {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Measures where the single branch on one side of a junction meets its reach's end transect
    /// and writes that distance into the branch's Station. Type 2 needs exactly one upstream branch
    /// and uses that reach's first transect, measured from the centerline start. Type 1 needs
    /// exactly one downstream branch and uses that reach's last transect, measured from the
    /// centerline end. Any missing piece, or an exception, gives false with the offset left at 0.
    /// </summary>
    private bool TryComputeJunctionOffset(TatukGIS.NDK.TGIS_LayerVector newLayer, HecRasImporter.Junction node, out double toStationOffset) {
        toStationOffset = 0.0;
        bool result;
        try {
            HecRasImporter.Reach reach;
            HecRasImporter.Transect transect;
            if (node.JunctionType == 2) {
                if (node.UpstreamBranches.Count != 1) {
                    result = false;
                    return result;
                }
                reach = this.FindReach(node.UpstreamBranches[0].ToKey());
                if (reach == null) {
                    result = false;
                    return result;
                }
                // Transects[0] has the lowest river station after sorting. An empty list throws,
                // and the catch below turns that into false.
                transect = reach.Transects[0];
                if (!transect.HasValidShape()) {
                    result = false;
                    return result;
                }
                if (this.TryComputeStationOffset(newLayer, reach, transect, out toStationOffset, true)) {
                    node.UpstreamBranches[0].Station = toStationOffset;
                    result = true;
                    return result;
                }
            }
            else {
                if (node.JunctionType != 1) {
                    result = false;
                    return result;
                }
                if (node.DownstreamBranches.Count != 1) {
                    result = false;
                    return result;
                }
                reach = this.FindReach(node.DownstreamBranches[0].ToKey());
                if (reach == null) {
                    result = false;
                    return result;
                }
                transect = reach.Transects[reach.Transects.Count - 1];
                if (!transect.HasValidShape()) {
                    result = false;
                    return result;
                }
                if (this.TryComputeStationOffset(newLayer, reach, transect, out toStationOffset, false)) {
                    node.DownstreamBranches[0].Station = toStationOffset;
                    result = true;
                    return result;
                }
            }
        }
        catch (Exception ex) {
            Console.Write(ex.ToString());
            result = false;
            return result;
        }
        result = false;
        return result;
    }

    /// <summary>
    /// Splits the reach centerline at the transect's cut line and scales the length of the piece
    /// touching the chosen centerline end into river-length units. The scale is the reach's river
    /// length divided by the map length of the other piece. The river length is the reach's
    /// upstream-branch Station at the first junction that lists it, plus all its transect channel
    /// lengths. Example: a matched piece of 40, a remainder of 200 and a river length of 500 give a
    /// ratio of 2.5 and an offset of 100.
    /// </summary>
    private bool TryComputeStationOffset(TatukGIS.NDK.TGIS_LayerVector newLayer, HecRasImporter.Reach reach, HecRasImporter.Transect transect, out double toStationOffset, bool sourceIsUpstream) {
        toStationOffset = 0.0;
        bool result;
        try {
            // CreateShape may return null for this layer, so the second call passes the layer's
            // default dimension.
            TatukGIS.NDK.TGIS_Shape reachShape = newLayer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc);
            if (reachShape == null) {
                reachShape = newLayer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc, newLayer.DefaultDimension);
            }
            reachShape = reachShape.MakeEditable();
            AppHelpers.SetShapePoints(reachShape, reach.Centerline.ToArray());
            this.formMain.SetShapeAttribute(reachShape, "Name", reach.ReachId, false, null, false);
            this.formMain.SetShapeAttribute(reachShape, "TAG", "Reach", false, null, false);
            TatukGIS.NDK.TGIS_Shape transectShape = newLayer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc);
            if (transectShape == null) {
                transectShape = newLayer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc, newLayer.DefaultDimension);
            }
            AppHelpers.SetShapePoints(transectShape, transect.Vertices.ToArray());
            transectShape = transectShape.MakeEditable();
            this.formMain.SetShapeAttribute(transectShape, "Name", transect.transectName, false, null, false);
            this.formMain.SetShapeAttribute(transectShape, "TAG", "Transect", false, null, false);
            // The extent is recalculated and the map refreshed after both shapes are added, before
            // the split.
            newLayer.RecalcExtent();
            ViewerExtensions.InvalidateMapSafe(newLayer.Viewer.Ref);
            TatukGIS.NDK.TGIS_Topology topology = new TatukGIS.NDK.TGIS_Topology();
            int lastIndex = reach.Centerline.Count - 1;
            TatukGIS.NDK.TGIS_Point toPnt;
            if (sourceIsUpstream) {
                toPnt = reach.Centerline[0];
            }
            else {
                toPnt = reach.Centerline[lastIndex];
            }
            System.Collections.ArrayList pieces = (System.Collections.ArrayList)topology.SplitByArc(reachShape, (TatukGIS.NDK.TGIS_ShapeArc)transectShape, true);
            if (pieces == null) {
                result = false;
                return result;
            }
            // The split must give exactly two pieces; otherwise there is no single crossing to
            // measure from.
            if (pieces.Count != 2) {
                result = false;
                return result;
            }
            TatukGIS.NDK.TGIS_Shape matched = null;
            int i;
            // The matched piece is the one whose first point (upstream case) or last point
            // (downstream case) lies within 0.001 of the chosen centerline end.
            for (i = 0; i < pieces.Count; i++) {
                matched = (TatukGIS.NDK.TGIS_Shape)pieces[i];
                TatukGIS.NDK.TGIS_Point point;
                if (sourceIsUpstream) {
                    point = matched.GetPoint(0, 0);
                }
                else {
                    point = matched.GetPoint(0, matched.GetNumPoints() - 1);
                }
                if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, toPnt) < 0.001) {
                    break;
                }
            }
            // Neither piece touches that end, so no offset can be measured.
            if (i == pieces.Count) {
                result = false;
                return result;
            }
            TatukGIS.NDK.TGIS_Shape remainder;
            if (i == 0) {
                remainder = (TatukGIS.NDK.TGIS_Shape)pieces[1];
            }
            else {
                remainder = (TatukGIS.NDK.TGIS_Shape)pieces[0];
            }
            double riverLength = 0.0;
            bool found = false;
            // Only the first junction that lists this reach as an upstream branch contributes its
            // Station. With none, the river length is just the sum of the channel lengths.
            for (int j = 0; j < this.junctions.Count; j++) {
                HecRasImporter.Junction junction = this.junctions[j];
                int k;
                for (k = 0; k < junction.UpstreamBranches.Count; k++) {
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(junction.UpstreamBranches[k].ToKey(), reach.ReachId)) {
                        break;
                    }
                }
                if (k < junction.UpstreamBranches.Count) {
                    riverLength = junction.UpstreamBranches[k].Station;
                    found = true;
                }
                if (found) {
                    break;
                }
            }
            for (int j = 0; j < reach.Transects.Count; j++) {
                riverLength += reach.Transects[j].ChannelLength;
            }
            double ratio = riverLength / remainder.Length();
            toStationOffset = matched.Length();
            toStationOffset = Math.Round(toStationOffset * ratio, 3);
            result = true;
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Linear search by ReachId, trimmed and case-insensitive; returns the first match or null.
    /// </summary>
    private HecRasImporter.Reach FindReach(string reachId) {
        int i;
        for (i = 0; i < this.Reaches.Count; i++) {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(reachId, this.Reaches[i].ReachId)) {
                break;
            }
        }
        if (i >= this.Reaches.Count) {
            return null;
        }
        return this.Reaches[i];
    }

    /// <summary>
    /// Returns the text after the first occurrence of separator, or an empty string when it is
    /// absent; TextAfter("a=b=c", "=") gives "b=c". A null text throws inside, which is logged, and
    /// also gives an empty string.
    /// </summary>
    private string TextAfter(string text, string separator) {
        string result = "";
        try {
            int length = separator.Length;
            int index = text.IndexOf(separator);
            if (index >= 0) {
                result = text.Substring(index + length);
            }
        }
        catch {
            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2726"), text, separator));
        }
        return result;
    }

    /// <summary>
    /// Trims text, then splits it at the first separator: the part before is returned untrimmed and
    /// text keeps the rest. For "1 ,2,3" with "," it returns "1 " and leaves "2,3". When the
    /// separator is missing or is the first character, the whole trimmed text is returned and text
    /// becomes empty.
    /// </summary>
    private string TakeToken(ref string text, string separator) {
        string result = "";
        try {
            text = text.Trim();
            int length = separator.Length;
            int index = text.IndexOf(separator);
            if (index > 0) {
                result = text.Substring(0, index);
                text = text.Substring(index + length);
            }
            else {
                result = text;
                text = "";
            }
        }
        catch {
            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2727"), text, separator));
        }
        return result;
    }

    /// <summary>
    /// Euclidean distance rounded to 2 decimals. ComputeStations sums these rounded values, so
    /// centerline stations carry that rounding.
    /// </summary>
    private static double Distance(TatukGIS.NDK.TGIS_Point p1, TatukGIS.NDK.TGIS_Point p2) {
        return Math.Round(Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y)), 2);
    }

    /// <summary>
    /// Turns raw station/value pairs into a transect's flow subareas and three length-weighted
    /// averages split at the bank stations. Pairs with a value of 0 or less are dropped, and pairs
    /// sharing a station keep the larger value. Bank stations not already present are inserted with
    /// a neighbouring value, so each zone starts at a bank. Each average weights an entry by the
    /// station span up to the next entry. Results go to LeftFlowLength (left of the left bank),
    /// RightFlowLength (between the banks) and FarRightFlowLength (right of the right bank).
    /// </summary>
    private void ApplyManningValues(HecRasImporter.ElevationPoint[] levs, HecRasImporter.Transect transect) {
        List<HecRasImporter.ElevationPoint> list = new List<HecRasImporter.ElevationPoint>();
        int i;
        // Finds the first entry with a positive value; the entries before it are never added to
        // the list.
        for (i = 0; i < levs.Length; i++) {
            if (!(levs[i].Elevation <= 0.0)) {
                break;
            }
        }
        // Copies the first positive entry into slot 0 when earlier entries were skipped.
        if (i < levs.Length && i != 0) {
            levs[0] = levs[i];
        }
        for (; i < levs.Length; i++) {
            if (levs[i].Elevation > 0.0) {
                int j;
                for (j = 0; j < list.Count; j++) {
                    // Stations must match exactly. Duplicates keep the larger value: (50, 0.03)
                    // followed by (50, 0.04) leaves (50, 0.04).
                    if (list[j].Station == levs[i].Station) {
                        break;
                    }
                }
                if (j < list.Count) {
                    if (list[j].Elevation < levs[i].Elevation) {
                        list[j] = levs[i];
                    }
                }
                else {
                    list.Add(levs[i]);
                }
            }
        }
        // levs is reused only to test for an empty result below.
        levs = list.ToArray();
        for (i = 0; i < list.Count; i++) {
            transect.FlowSubareas.Add(list[i]);
        }
        // Unnamed transects, such as a bridge's high chord section, only get their subareas; their
        // zone averages are not touched.
        if (string.IsNullOrEmpty(transect.transectName)) {
            return;
        }
        transect.RightFlowLength = 0.0;
        transect.LeftFlowLength = 0.0;
        transect.FarRightFlowLength = 0.0;
        try {
            if (levs.Length == 0) {
                return;
            }
            int leftIndex = -1;
            for (i = 0; i < list.Count; i++) {
                if (transect.LeftBankStation == list[i].Station) {
                    leftIndex = i;
                    break;
                }
            }
            if (leftIndex < 0) {
                HecRasImporter.ElevationPoint item = default(HecRasImporter.ElevationPoint);
                item.Station = transect.LeftBankStation;
                // A left bank before the first entry is inserted at the front with value 0. A left
                // bank past the last entry copies the last value, and one inside the list copies
                // the value of the entry just before it. If none of these places it, leftIndex
                // stays -1 and the transect is logged below.
                if (transect.LeftBankStation < list[0].Station) {
                    item.Elevation = 0.0;
                    list.Insert(0, item);
                    leftIndex = 0;
                }
                else if (transect.LeftBankStation > list[list.Count - 1].Station) {
                    item.Elevation = list[list.Count - 1].Elevation;
                    list.Add(item);
                    leftIndex = list.Count - 1;
                }
                else {
                    for (i = 1; i < list.Count; i++) {
                        if (list[i - 1].Station < transect.LeftBankStation && transect.LeftBankStation < list[i].Station) {
                            break;
                        }
                    }
                    if (i < list.Count) {
                        item.Elevation = list[i - 1].Elevation;
                        list.Insert(i, item);
                        leftIndex = i;
                    }
                }
            }
            if (leftIndex < 0) {
                this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2728"), transect.transectName));
            }
            else {
                int rightIndex = -1;
                // The right bank is searched for only after the left bank's position, so a right
                // bank at or below the left bank's station ends up unplaced and is logged.
                for (i = leftIndex + 1; i < list.Count; i++) {
                    if (transect.RightBankStation == list[i].Station) {
                        rightIndex = i;
                        break;
                    }
                }
                if (rightIndex < 0) {
                    HecRasImporter.ElevationPoint item = default(HecRasImporter.ElevationPoint);
                    item.Station = transect.RightBankStation;
                    if (transect.RightBankStation > list[list.Count - 1].Station) {
                        item.Elevation = list[list.Count - 1].Elevation;
                        list.Add(item);
                        rightIndex = list.Count - 1;
                    }
                    else {
                        for (i = leftIndex + 1; i < list.Count; i++) {
                            if (list[i - 1].Station < transect.RightBankStation && transect.RightBankStation < list[i].Station) {
                                break;
                            }
                        }
                        if (i < list.Count) {
                            item.Elevation = list[i - 1].Elevation;
                            list.Insert(i, item);
                            rightIndex = i;
                        }
                    }
                }
                if (rightIndex < 0) {
                    this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2729"), transect.transectName));
                }
                else {
                    // Example: entries (0, 0.06), (20, 0.04) and (50, 0.07) with banks at 20 and
                    // 50 give LeftFlowLength 0.06·20/20 = 0.06 and RightFlowLength 0.04·30/30 =
                    // 0.04. Because the right bank is the last entry, FarRightFlowLength is its
                    // value, 0.07.
                    double leftSum = 0.0;
                    double channelSum = 0.0;
                    double rightSum = 0.0;
                    if (leftIndex > 0) {
                        for (i = 1; i <= leftIndex; i++) {
                            leftSum += list[i - 1].Elevation * Math.Abs(list[i].Station - list[i - 1].Station);
                        }
                        transect.LeftFlowLength = Math.Round(leftSum / Math.Abs(list[leftIndex].Station - list[0].Station), 3);
                    }
                    if (rightIndex > leftIndex) {
                        for (i = leftIndex + 1; i <= rightIndex; i++) {
                            channelSum += list[i - 1].Elevation * Math.Abs(list[i].Station - list[i - 1].Station);
                        }
                        transect.RightFlowLength = Math.Round(channelSum / Math.Abs(list[rightIndex].Station - list[leftIndex].Station), 3);
                    }
                    // When the right bank is not the last entry, the last entry's value extends to
                    // the transect's last station, so Stations must already be filled.
                    if (rightIndex == list.Count - 1) {
                        transect.FarRightFlowLength = list[rightIndex].Elevation;
                    }
                    else {
                        for (i = rightIndex + 1; i < list.Count; i++) {
                            rightSum += list[i - 1].Elevation * Math.Abs(list[i].Station - list[i - 1].Station);
                        }
                        int lastStation = transect.Stations.Length - 1;
                        i = list.Count - 1;
                        rightSum += list[i].Elevation * Math.Abs(transect.Stations[lastStation] - list[i].Station);
                        transect.FarRightFlowLength = Math.Round(rightSum / Math.Abs(transect.Stations[lastStation] - list[rightIndex].Station), 3);
                    }
                }
            }
        }
        catch (Exception ex) {
            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2730"), AppHelpers.GetExceptionDetails(ex)));
        }
    }

    /// <summary>
    /// Converts each reach without cutting at transect crossings. Each reach gets its end junctions
    /// from FindEndJunctions and a chain of transect nodes and conduits from BuildReachConduits,
    /// written straight into Conduits, ExportedJunctions and OrphanJunctions. When createNodes is
    /// true, BuildReachConduits also attaches culvert or bridge data to each conduit. An exception
    /// stops the conversion and is logged. The log is then written to the main form but not
    /// cleared.
    /// </summary>
    internal void ConvertReaches(bool createNodes) {
        // When the main form reports valid conduits, AddConduit leaves the conduit offsets unset.
        bool calibrate = this.formMain.HasValidConduits();
        try {
            for (int i = 0; i < this.Reaches.Count; i++) {
                string linkPrefix;
                double upstreamOffset;
                double downstreamOffset;
                HecRasImporter.Junction upstreamJunction;
                HecRasImporter.Junction downstreamJunction;
                HecRasImporter.Junction lastJunction;
                HecRasImporter.Reach reach = this.Reaches[i];
                this.FindEndJunctions(reach, this.OrphanJunctions, out upstreamJunction, out upstreamOffset, out downstreamJunction, out downstreamOffset, out linkPrefix);
                this.BuildReachConduits(reach, this.Conduits, this.ExportedJunctions, upstreamJunction, upstreamOffset, downstreamJunction, downstreamOffset, linkPrefix, calibrate, createNodes, true, out lastJunction);
            }
            // The parsed junctions are exported after the reach loop, next to the transect nodes
            // built inside it.
            for (int j = 0; j < this.junctions.Count; j++) {
                this.ExportedJunctions.Add(this.junctions[j]);
            }
            // High chord transects are built from the conduits' structures. Conduits whose
            // structure AssignStructure rejected have none and are skipped.
            if (this.createHighChordTransects) {
                for (int i = 0; i < this.Conduits.Count; i++) {
                    if (this.Conduits[i].structure != null) {
                        HecRasImporter.Structure structure = this.Conduits[i].structure;
                        structure.ExportTransect = this.BuildHighChordTransect(structure);
                        if (structure.ExportTransect != null) {
                            this.HighChordTransects.Add(structure.ExportTransect);
                        }
                    }
                }
            }
        }
        catch (Exception ex) {
            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2731"), AppHelpers.GetExceptionDetails(ex)));
        }
        string row = this.log.ToString();
        if (!string.IsNullOrEmpty(row)) {
            this.formMain.WriteLogMessage(row, AppConstants.ApplicationTitle);
        }
    }

    /// <summary>
    /// Returns id unchanged when it is free; otherwise returns the first free id_N, with N counting
    /// from 1. With "100" and "100_1" taken it returns "100_2". The caller must add the result to
    /// existingIds itself.
    /// </summary>
    private string MakeUniqueId(string id, Dictionary<string, string> existingIds) {
        int suffix = 1;
        if (!existingIds.ContainsKey(id)) {
            return id;
        }
        string text = id + "_" + suffix.ToString();
        while (existingIds.ContainsKey(text)) {
            suffix++;
            text = id + "_" + suffix.ToString();
        }
        return text;
    }

    /// <summary>
    /// Hands out an outfall id through the project's id prefix entry at index 5, giving that entry
    /// the prefix "O_" when it has none. NextID is reset to the number of ids issued so far, at
    /// least 1, before asking. The request repeats while the id is used by a subcatchment, is on
    /// the map or was already issued here. The chosen id is recorded so later calls skip it.
    /// </summary>
    private string NextOutfallId() {
        int nextId = this.outfallIds.Count;
        if (nextId == 0) {
            nextId = 1;
        }
        if (string.IsNullOrEmpty(this.formMain.GetProject().IDPrefix[5].Prefix)) {
            this.formMain.GetProject().IDPrefix[5].Prefix = "O_";
        }
        this.formMain.GetProject().IDPrefix[5].NextID = nextId;
        string str = this.formMain.GetProject().IDPrefix[5].GetNextId(this.formMain.GetProject().IDincrement);
        while (this.formMain.GetProject().IsSubcatchIdUsed(str) || this.formMain.GetProject().IsIdOnMap(str) || this.outfallIds.ContainsKey(str)) {
            str = this.formMain.GetProject().IDPrefix[5].GetNextId(this.formMain.GetProject().IDincrement);
        }
        this.outfallIds.Add(str, str);
        return str;
    }

    /// <summary>
    /// Attaches the structure of the conduit's transect to the conduit, or clears it. Culvert
    /// openings get a shape code from their type, and openings of an unsupported type are removed
    /// and reported. Bridges get shape curves from BuildBridgeShape. The finally block settles the
    /// outcome on each path: the structure is attached only when no error text was produced;
    /// otherwise the conduit's structure is cleared and the error logged.
    /// </summary>
    private void AssignStructure(HecRasImporter.Conduit link, HecRasImporter.Transect transect) {
        // Readable names used only in the unsupported-shape message, looked up with ShapeType
        // minus 1.
        string[] shapeNames = new string[]{
            "Circular",
            "Box",
            "Pipe Arch",
            "Ellipse",
            "Arch",
            "Semi-Circle",
            "Low Arch",
            "High Arch",
            "Conspan Arch"
        };
        if (link != null) {
            if (transect != null) {
                HecRasImporter.Structure structure = transect.structure;
                if (structure == null) {
                    return;
                }
                string error = null;
                try {
                    if (structure.Kind == HecRasImporter.StructureKind.Culvert) {
                        // Walks backwards so RemoveAt does not skip the next opening. Only the
                        // message for the last opening removed in this walk is kept in error.
                        for (int i = structure.Openings.Count - 1; i >= 0; i--) {
                            HecRasImporter.Opening opening = structure.Openings[i];
                            if (opening.ShapeType == 1) {
                                opening.ShapeCode = "CIRCULAR";
                            }
                            else if (opening.ShapeType == 2) {
                                opening.ShapeCode = "RECT_CLOSED";
                            }
                            else if (opening.ShapeType == 3) {
                                opening.ShapeCode = "ARCH";
                            }
                            else if (opening.ShapeType == 4) {
                                opening.ShapeCode = "HORIZ_ELLIPSE";
                            }
                            else if (opening.ShapeType == 5) {
                                opening.ShapeCode = "ARCH";
                            }
                            else if (opening.ShapeType == 6) {
                                opening.ShapeCode = "SEMICIRCULAR";
                            }
                            else if (opening.ShapeType == 9) {
                                opening.ShapeCode = "MODBASKETHANDLE";
                            }
                            else {
                                // Types 7 and 8 and any out-of-range type reach this branch; a
                                // type outside 1 to 9 is reported by its number.
                                string shapeName = opening.ShapeType.ToString();
                                int index = opening.ShapeType - 1;
                                if (index >= 0 && index < shapeNames.Length) {
                                    shapeName = shapeNames[index];
                                }
                                shapeName = string.Format(Localizer2.GetLocalizedString("2732"), shapeName);
                                error = string.Format(Localizer2.GetLocalizedString("2733"), structure.name, link.conduitName, shapeName) + "\r\n";
                                structure.Openings.RemoveAt(i);
                            }
                        }
                        // With no opening left the method returns early, and the finally block
                        // then sets the conduit's structure according to error.
                        if (structure.Openings.Count == 0) {
                            link.structure = null;
                            return;
                        }
                    }
                    else {
                        // For bridges, shape curves are built; a non-null return is the error
                        // text.
                        error = this.BuildBridgeShape(transect, link.conduitName);
                    }
                    return;
                }
                catch (Exception ex) {
                    error = string.Format(Localizer2.GetLocalizedString("2733"), structure.name, link.conduitName, ex.Message);
                    return;
                }
                finally {
                    if (string.IsNullOrEmpty(error)) {
                        link.structure = structure;
                    }
                    else {
                        link.structure = null;
                        this.log.AppendLine(error);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Computes the open area under a bridge as a polygon and turns it into one or more shape
    /// curves. The area above the ground profile is intersected with the area below the deck high
    /// elevations, and then each pier is cut out as a vertical strip. Depending on splitAtPiers and
    /// on how many parts remain, either the whole polygon or each part becomes a shape curve.
    /// Returns null on success, otherwise localized error text naming the structure and the
    /// conduit.
    /// </summary>
    private string BuildBridgeShape(HecRasImporter.Transect transect, string conduitName) {
        string text = null;
        HecRasImporter.Structure structure = transect.structure;
        string format = Localizer2.GetLocalizedString("2734");
        TatukGIS.NDK.TGIS_Topology topology = new TatukGIS.NDK.TGIS_Topology();
        try {
            double minElevation = transect.Elevations[0];
            double maxElevation = minElevation;
            for (int i = 1; i < transect.Elevations.Length; i++) {
                if (transect.Elevations[i] < minElevation) {
                    minElevation = transect.Elevations[i];
                }
                if (transect.Elevations[i] > maxElevation) {
                    maxElevation = transect.Elevations[i];
                }
            }
            for (int i = 0; i < structure.DeckHighElevations.Length; i++) {
                if (structure.DeckHighElevations[i] < minElevation) {
                    minElevation = structure.DeckHighElevations[i];
                }
                if (structure.DeckHighElevations[i] > maxElevation) {
                    maxElevation = structure.DeckHighElevations[i];
                }
            }
            // Both polygons are closed 9 units beyond the combined elevation range, so their
            // closing edges lie clear of both profiles and only the profiles bound the
            // intersection.
            minElevation -= 9.0;
            maxElevation += 9.0;
            TatukGIS.NDK.TGIS_Shape shape = new TatukGIS.NDK.TGIS_ShapePolygon();
            shape.Reset();
            shape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
            shape.AddPart();
            // Ground polygon: starts at the first station at the top limit, follows the ground
            // points, rises at the last station and closes back at the start.
            TatukGIS.NDK.TGIS_Point ptg = new TatukGIS.NDK.TGIS_Point(transect.Stations[0], maxElevation);
            shape.AddPoint(ptg);
            for (int i = 0; i < transect.Stations.Length; i++) {
                shape.AddPoint(new TatukGIS.NDK.TGIS_Point(transect.Stations[i], transect.Elevations[i]));
            }
            int lastIndex = transect.Stations.Length - 1;
            shape.AddPoint(new TatukGIS.NDK.TGIS_Point(transect.Stations[lastIndex], maxElevation));
            shape.AddPoint(ptg);
            shape.Unlock();
            TatukGIS.NDK.TGIS_Shape channelShape = shape.MakeEditable();
            shape = new TatukGIS.NDK.TGIS_ShapePolygon();
            shape.Reset();
            shape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
            shape.AddPart();
            // Deck polygon: starts at the first deck station at the bottom limit, follows the deck
            // high elevations, drops at the last deck station and closes.
            ptg = new TatukGIS.NDK.TGIS_Point(structure.DeckStations[0], minElevation);
            shape.AddPoint(ptg);
            for (int i = 0; i < structure.DeckStations.Length; i++) {
                shape.AddPoint(new TatukGIS.NDK.TGIS_Point(structure.DeckStations[i], structure.DeckHighElevations[i]));
            }
            lastIndex = structure.DeckStations.Length - 1;
            shape.AddPoint(new TatukGIS.NDK.TGIS_Point(structure.DeckStations[lastIndex], minElevation));
            shape.AddPoint(ptg);
            shape.Unlock();
            TatukGIS.NDK.TGIS_Shape deckShape = shape.MakeEditable();
            shape = topology.Intersection(channelShape, deckShape, true);
            if (shape == null) {
                text = string.Format(format, structure.name, conduitName, Localizer2.GetLocalizedString("2735"));
                return text;
            }
            for (int i = 0; i < structure.Piers.Count; i++) {
                // A pier with zero or negative width is logged and not cut out.
                if (structure.Piers[i].PierStation <= 0.0) {
                    this.log.AppendLine(string.Format("Zero width found for piers in bridge {0}.", structure.name) + "\r\n");
                }
                else {
                    // A pier with Skew 50 and PierStation 2 removes the strip from 49 to 51 over
                    // the full elevation range. If the difference fails, the previous shape is
                    // kept.
                    double halfWidth = structure.Piers[i].PierStation / 2.0;
                    TatukGIS.NDK.TGIS_Shape pier = new TatukGIS.NDK.TGIS_ShapePolygon();
                    pier.Reset();
                    pier.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
                    pier.AddPart();
                    ptg = new TatukGIS.NDK.TGIS_Point(structure.Piers[i].Skew - halfWidth, minElevation);
                    pier.AddPoint(ptg);
                    pier.AddPoint(new TatukGIS.NDK.TGIS_Point(ptg.X, maxElevation));
                    pier.AddPoint(new TatukGIS.NDK.TGIS_Point(structure.Piers[i].Skew + halfWidth, maxElevation));
                    pier.AddPoint(new TatukGIS.NDK.TGIS_Point(structure.Piers[i].Skew + halfWidth, minElevation));
                    pier.AddPoint(ptg);
                    pier.Unlock();
                    pier = topology.Combine(shape, pier, TatukGIS.NDK.TGIS_TopologyCombineType.Difference);
                    if (pier != null) {
                        shape = pier;
                    }
                }
            }
            if (!this.splitAtPiers) {
                // EffectiveWidth receives the AverageRoughness result over the polygon's station
                // range.
                structure.EffectiveWidth = this.AverageRoughness(transect, shape.Extent.XMin, shape.Extent.XMax);
                text = this.BuildShapeCurve(structure, conduitName, shape);
            }
            else if (structure.Piers.Count == 0) {
                structure.EffectiveWidth = this.AverageRoughness(transect, shape.Extent.XMin, shape.Extent.XMax);
                text = this.BuildShapeCurve(structure, conduitName, shape);
            }
            else {
                // A single part means the piers did not divide the opening; one curve is built and
                // the case is logged.
                int numParts = shape.GetNumParts();
                if (numParts <= 1) {
                    structure.EffectiveWidth = this.AverageRoughness(transect, shape.Extent.XMin, shape.Extent.XMax);
                    text = this.BuildShapeCurve(structure, conduitName, shape);
                    this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2736"), structure.name) + "\r\n");
                }
                else {
                    for (int i = 0; i < numParts; i++) {
                        int partSize = shape.GetPartSize(i);
                        TatukGIS.NDK.TGIS_Shape part = new TatukGIS.NDK.TGIS_ShapePolygon();
                        part.Reset();
                        part.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
                        part.AddPart();
                        for (int j = 0; j < partSize; j++) {
                            ptg = shape.GetPoint(i, j);
                            part.AddPoint(ptg);
                        }
                        part.Unlock();
                        // While its curve is built, each part is a subsection named after the
                        // structure with a 1-based suffix, so the curve id uses that name.
                        // Afterwards the subsection is renamed after the conduit with the same
                        // suffix. BaseElevation is the part's lowest point.
                        HecRasImporter.Structure subsection = new HecRasImporter.Structure(structure.name + "_" + (i + 1).ToString(), transect.reach);
                        subsection.FlowLength = transect.ChannelLength;
                        subsection.EffectiveWidth = this.AverageRoughness(transect, part.Extent.XMin, part.Extent.XMax);
                        text = this.BuildShapeCurve(subsection, conduitName, part);
                        subsection.BaseElevation = part.Extent.YMin;
                        if (i == 0) {
                            subsection.description = structure.description;
                        }
                        // Stops at the first part whose curve fails; the subsections added before
                        // it stay in the list.
                        if (!string.IsNullOrEmpty(text) || subsection.ShapeCurve == null) {
                            return text;
                        }
                        subsection.name = conduitName + "_" + (i + 1).ToString();
                        structure.Subsections.Add(subsection);
                    }
                    // n piers should leave n + 1 parts. Fewer or more parts are logged, but the
                    // subsections are kept.
                    if (structure.Subsections.Count < structure.Piers.Count + 1) {
                        this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2737"), structure.name) + "\r\n");
                    }
                    else if (structure.Subsections.Count > structure.Piers.Count + 1) {
                        this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2738"), structure.name) + "\r\n");
                    }
                }
            }
        }
        catch (Exception ex) {
            text = string.Format(format, structure.name, conduitName, ex.Message);
        }
        return text;
    }

    /// <summary>
    /// Builds a depth/width shape curve from a polygon. Each distinct vertex Y is a level. A
    /// level's depth is its height above the lowest point divided by the total height, and its
    /// value is the polygon's width along a horizontal line at that level, also divided by the
    /// height. Interior levels split the polygon with the line and measure the pieces just below
    /// and just above it. When the two widths differ by more than 0.1, a second point is added
    /// 0.001 higher. Returns null on success or the error text.
    /// </summary>
    private string BuildShapeCurve(HecRasImporter.Structure bridge, string conduitName, TatukGIS.NDK.TGIS_Shape intersect) {
        string result = null;
        string format = Localizer2.GetLocalizedString("2734");
        TatukGIS.NDK.TGIS_Topology topology = new TatukGIS.NDK.TGIS_Topology();
        SortedList<double, double> levels = new SortedList<double, double>();
        try {
            int numPoints = intersect.GetNumPoints();
            TatukGIS.NDK.TGIS_Point point = intersect.GetPoint(0, 0);
            double maxY = point.Y;
            double minY = point.Y;
            double maxX = point.X;
            double minX = point.X;
            for (int part = 0; part < intersect.GetNumParts(); part++)
            for (int i = 0; i < intersect.GetPartSize(part); i++) {
                point = intersect.GetPoint(part, i);
                if (point.X > maxX)
                {
                    maxX = point.X;
                }
                if (point.X < minX)
                {
                    minX = point.X;
                }
                if (point.Y > maxY)
                {
                    maxY = point.Y;
                }
                if (point.Y < minY)
                {
                    minY = point.Y;
                }
                // The SortedList keeps unique Y values in ascending order; the stored X is never
                // read.
                if (!levels.ContainsKey(point.Y)) {
                    levels.Add(point.Y, point.X);
                }
            }
            double height = maxY - minY;
            bridge.Height = Math.Round(height, 3);
            PCSWMM.TCurve tcurve = new PCSWMM.TCurve(18);
            tcurve.ID = bridge.name;
            tcurve.Comment = bridge.description;
            tcurve.CurveType = "Shape";
            minX -= 10.0;
            // The cutting line reaches 10 units past the polygon on both sides, so it always spans
            // it.
            maxX += 10.0;
            TatukGIS.NDK.TGIS_ShapePolygon original = (TatukGIS.NDK.TGIS_ShapePolygon)intersect;

            TatukGIS.NDK.TGIS_Extent upperExtent = default(TatukGIS.NDK.TGIS_Extent);
            TatukGIS.NDK.TGIS_Extent lowerExtent = default(TatukGIS.NDK.TGIS_Extent);
            // Bands used to sort the split pieces: the lower band runs from just below the bottom
            // up to the level, and the upper band from the level to just above the top. The margin
            // starts at one hundredth of the height and is recalculated for each level below.
            double margin = (maxY - minY) / 100.0;
            lowerExtent.XMax = maxX;
            lowerExtent.XMin = minX;
            lowerExtent.YMin = minY - margin;
            upperExtent.XMin = minX;
            upperExtent.XMax = maxX;
            upperExtent.YMax = maxY + margin;

            List<TatukGIS.NDK.TGIS_Shape> upperPieces = new List<TatukGIS.NDK.TGIS_Shape>();
            List<TatukGIS.NDK.TGIS_Shape> lowerPieces = new List<TatukGIS.NDK.TGIS_Shape>();
            List<double> levelList = new List<double>();
            foreach (double key in levels.Keys)
            {
                levelList.Add(key);
            }
            double lastDepth = -1.0;
            for (int i = 0; i < levelList.Count; i++) {
                double level = levelList[i];
                // Example: with the polygon's lowest Y at 1 and height 3, a level at 2.5 has depth
                // 0.5. A level whose rounded depth is not above the last added depth is skipped,
                // which keeps the depths strictly increasing.
                double depth = Math.Round((level - minY) / height, 3);
                if (!(lastDepth >= depth)) {
                    lastDepth = depth;
                    TatukGIS.NDK.TGIS_Shape line = new TatukGIS.NDK.TGIS_ShapeArc();
                    line.Reset();
                    line.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
                    line.AddPart();
                    line.AddPoint(new TatukGIS.NDK.TGIS_Point(minX, level));
                    line.AddPoint(new TatukGIS.NDK.TGIS_Point(maxX, level));
                    line.Unlock();
                    if (level != minY && level != maxY) {
                        System.Collections.ArrayList pieces = (System.Collections.ArrayList)topology.SplitByArc(intersect, (TatukGIS.NDK.TGIS_ShapeArc)line, true);
                        if (pieces == null) {
                            continue;
                        }
                        upperPieces.Clear();
                        lowerPieces.Clear();
                        // Half the height of the thinnest piece sets how far each band reaches
                        // past the level, so each piece fits only the band on its own side.
                        margin = maxY - minY;
                        for (int j = 0; j < pieces.Count; j++) {
                            TatukGIS.NDK.TGIS_Shape piece = (TatukGIS.NDK.TGIS_Shape)pieces[j];
                            if (piece != null && piece.Extent.YMax - piece.Extent.YMin < margin) {
                                margin = piece.Extent.YMax - piece.Extent.YMin;
                            }
                        }
                        margin /= 2.0;
                        upperExtent.YMin = level - margin;
                        lowerExtent.YMax = level + margin;
                        for (int j = 0; j < pieces.Count; j++) {
                            TatukGIS.NDK.TGIS_Shape piece = (TatukGIS.NDK.TGIS_Shape)pieces[j];
                            if (piece != null) {
                                if (TatukGIS.NDK.TGIS_Utils.GisIsContainExtent(piece.Extent, lowerExtent)) {
                                    lowerPieces.Add(piece);
                                }
                                else if (TatukGIS.NDK.TGIS_Utils.GisIsContainExtent(piece.Extent, upperExtent)) {
                                    upperPieces.Add(piece);
                                }
                            }
                        }
                        // A level that does not leave pieces on both sides adds no point.
                        if (lowerPieces.Count == 0 || upperPieces.Count == 0) {
                            continue;
                        }
                        double lowerWidth = 0.0;
                        double upperWidth = 0.0;
                        for (int j = 0; j < lowerPieces.Count; j++) {
                            TatukGIS.NDK.TGIS_Shape section = lowerPieces[j].Intersection(line, true);
                            if (section != null) {
                                lowerWidth += section.Length();
                            }
                        }
                        for (int j = 0; j < upperPieces.Count; j++) {
                            TatukGIS.NDK.TGIS_Shape section = upperPieces[j].Intersection(line, true);
                            if (section != null) {
                                upperWidth += section.Length();
                            }
                        }
                        tcurve.Xdata.Add(depth);
                        // Example: a lower width of 6 with height 3 stores 2.0 for that depth.
                        double val = Math.Round(lowerWidth / height, 3);
                        tcurve.Ydata.Add(val);
                        if (Math.Abs(lowerWidth - upperWidth) > 0.1) {
                            val = Math.Round((level - minY) / height, 3);
                            val += 0.001;
                            // levelList[i + 1] exists here because the last level is the top,
                            // which the else branch handles. The extra point is skipped when it
                            // would not stay below the next level's depth.
                            if (val < (levelList[i + 1] - minY) / height) {
                                lastDepth = val;
                                tcurve.Xdata.Add(val);
                                val = Math.Round(upperWidth / height, 3);
                                tcurve.Ydata.Add(val);
                            }
                        }
                    }
                    else {
                        // At the bottom and top levels the width is the polygon's own intersection
                        // with the line, or 0 when there is none.
                        TatukGIS.NDK.TGIS_Shape section = intersect.Intersection(line);
                        double width;
                        if (section == null) {
                            width = 0.0;
                        }
                        else {
                            width = section.Length();
                        }
                        tcurve.Xdata.Add(depth);
                        double val = Math.Round(width / height, 3);
                        tcurve.Ydata.Add(val);
                    }
                }
            }
            bridge.ShapeCurve = tcurve;
            // Rebuilds a symmetric polygon from the curve, with each point at half its width on
            // either side of 0, and records both areas in the curve comment for comparison.
            // Example: value 2.0 at depth 0.5 with height 3 becomes points at x = ±3 and y = 1.5,
            // so the full width of 6 is restored.
            double originalArea = original.Area();
            List<TatukGIS.NDK.TGIS_Point> mirrored = new List<TatukGIS.NDK.TGIS_Point>();
            TatukGIS.NDK.TGIS_Shape curveShape = new TatukGIS.NDK.TGIS_ShapePolygon();
            curveShape.Reset();
            curveShape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
            curveShape.AddPart();
            for (int i = 0; i < tcurve.Xdata.Count; i++) {
                point = new TatukGIS.NDK.TGIS_Point(-tcurve.Ydata[i] * height / 2.0, tcurve.Xdata[i] * height);
                if (i == 0) {
                    mirrored.Add(point);
                }
                curveShape.AddPoint(point);
                point = new TatukGIS.NDK.TGIS_Point(-point.X, point.Y);
                mirrored.Insert(0, point);
            }
            for (int i = 0; i < mirrored.Count; i++) {
                curveShape.AddPoint(mirrored[i]);
            }
            curveShape.Unlock();
            double curveArea = curveShape.Area();
            // The area text is appended directly after the structure description already in the
            // comment.
            tcurve.Comment = tcurve.Comment + string.Format("Original area={0}, shape curve area={1}", Math.Round(originalArea, 3), Math.Round(curveArea, 3));
        }
        catch (Exception ex) {
            result = string.Format(format, bridge.name, conduitName, ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Adds two vertices to a link so that it runs parallel to the straight line between its end
    /// nodes, shifted sideways. The shift is 2 units in SI projects and 6 otherwise, at most half
    /// the link length, and offset multiplies it; createCulvertUpNode picks one side and false
    /// picks the other. Returns without change when either node shape is missing or both nodes
    /// coincide.
    /// </summary>
    internal void OffsetLinkEnds(PCSWMM.TLink link, bool createCulvertUpNode, int offset) {
        TatukGIS.NDK.TGIS_Shape nodeShape = this.formMain.gclass27_0.method_61(link.Node1);
        if (nodeShape == null) {
            return;
        }
        TatukGIS.NDK.TGIS_Point start = nodeShape.Centroid();
        nodeShape = this.formMain.gclass27_0.method_61(link.Node2);
        if (nodeShape == null) {
            return;
        }
        TatukGIS.NDK.TGIS_Point end = nodeShape.Centroid();
        // Example: nodes at (0,0) and (0,10) in a non-SI project, offset 1 and createCulvertUpNode
        // true. Half the length, 5, caps the shift at 5; the link is mostly vertical, so shiftX is
        // 5 and shiftY is 0; vertices (5,0) and (5,10) are added.
        double dx = Math.Abs(end.X - start.X);
        double dy = Math.Abs(end.Y - start.Y);
        double length = Math.Sqrt(dx * dx + dy * dy);
        if (length == 0.0) {
            return;
        }
        double distance;
        if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI) {
            distance = 2.0;
        }
        else {
            distance = 6.0;
        }
        length /= 2.0;
        if (distance > length) {
            distance = length;
        }
        double shiftY;
        double shiftX;
        // The component across the link's main direction equals distance, and the other is scaled
        // by dx/dy or dy/dx, which makes the shift perpendicular to the link.
        if (dy > dx) {
            shiftX = distance;
            shiftY = dx * shiftX / dy;
        }
        else {
            shiftY = distance;
            shiftX = dy * shiftY / dx;
        }
        shiftX *= offset;
        shiftY *= offset;
        double x;
        double y;
        // The signs pick the side. With end above and to the right of start, this branch shifts to
        // the right of the link and the branch further down shifts to the left.
        if (createCulvertUpNode) {
            if (end.Y > start.Y) {
                x = start.X + shiftX;
            }
            else {
                x = start.X - shiftX;
            }
            if (end.X > start.X) {
                y = start.Y - shiftY;
            }
            else {
                y = start.Y + shiftY;
            }
            link.AddVertex(x, y);
            if (end.Y > start.Y) {
                x = end.X + shiftX;
            }
            else {
                x = end.X - shiftX;
            }
            if (end.X > start.X) {
                y = end.Y - shiftY;
            }
            else {
                y = end.Y + shiftY;
            }
            link.AddVertex(x, y);
            return;
        }
        if (end.Y > start.Y) {
            x = start.X - shiftX;
        }
        else {
            x = start.X + shiftX;
        }
        if (end.X > start.X) {
            y = start.Y + shiftY;
        }
        else {
            y = start.Y - shiftY;
        }
        link.AddVertex(x, y);
        if (end.Y > start.Y) {
            x = end.X - shiftX;
        }
        else {
            x = end.X + shiftX;
        }
        if (end.X > start.X) {
            y = end.Y + shiftY;
        }
        else {
            y = end.Y - shiftY;
        }
        link.AddVertex(x, y);
    }

    /// <summary>
    /// Derives each transect's lowest elevation and elevation range, then gives each junction an
    /// invert elevation and a MaxElevation from the transects of the reaches it joins. Reaches are
    /// looked up by "river,reach" keys, the same format ReachKey.ToKey builds, and by ReachId.
    /// Junction inverts are interpolated along the branch lengths that ComputeJunctionOffsets
    /// adjusted, then averaged over the branches.
    /// </summary>
    private void ComputeInverts() {
        Dictionary<string, int> ids = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        string format = "Invert elevation not initialized for junction {0}.\r\n";
        for (int i = 0; i < this.Reaches.Count; i++) {
            HecRasImporter.Reach reach = this.Reaches[i];
            string key = reach.RiverName + "," + reach.ReachName;
            // A reach whose ReachId is already registered is skipped, so its transects keep
            // MinInvert and InvertRange at 0 and lookups return the earlier reach.
            if (!ids.ContainsKey(reach.ReachId)) {
                if (!ids.ContainsKey(key)) {
                    ids.Add(key, i);
                }
                if (!ids.ContainsKey(reach.ReachId)) {
                    ids.Add(reach.ReachId, i);
                }
                for (int j = 0; j < reach.Transects.Count; j++) {
                    HecRasImporter.Transect transect = reach.Transects[j];
                    if (transect.Elevations.Length != 0) {
                        // Example: elevations 12.1, 10.4 and 13.0 give MinInvert 10.4 and
                        // InvertRange 2.6.
                        double max = transect.Elevations[0];
                        double min = max;
                        for (int k = 1; k < transect.Elevations.Length; k++) {
                            if (max < transect.Elevations[k]) {
                                max = transect.Elevations[k];
                            }
                            if (min > transect.Elevations[k]) {
                                min = transect.Elevations[k];
                            }
                        }
                        transect.MinInvert = min;
                        transect.InvertRange = Math.Round(max - min, 3);
                    }
                }
            }
        }
        for (int i = 0; i < this.junctions.Count; i++) {
            HecRasImporter.Junction junction = this.junctions[i];
            bool failed = false;
            // A type 2 junction with no upstream branch takes its invert and MaxElevation from the
            // last transect of its first downstream reach.
            if (junction.JunctionType == 2 && junction.UpstreamBranches.Count == 0) {
                if (junction.DownstreamBranches.Count > 0 && ids.ContainsKey(junction.DownstreamBranches[0].ToKey())) {
                    int index;
                    ids.TryGetValue(junction.DownstreamBranches[0].ToKey(), out index);
                    HecRasImporter.Reach reach = this.Reaches[index];
                    HecRasImporter.Transect transect = reach.Transects[reach.Transects.Count - 1];
                    junction.InvertElevation = transect.MinInvert;
                    junction.MaxElevation = transect.InvertRange;
                }
            }
            else if (junction.JunctionType == 2) {
                // Type 2: the first transect of the single upstream reach gives the starting
                // invert. Each downstream branch gets an elevation on the straight line to its
                // reach's last transect, in proportion to the branch lengths.
                if (!ids.ContainsKey(junction.UpstreamBranches[0].ToKey())) {
                    this.log.AppendLine(string.Format(format, junction.junctionName));
                }
                else {
                    int index;
                    ids.TryGetValue(junction.UpstreamBranches[0].ToKey(), out index);
                    HecRasImporter.Reach upstreamReach = this.Reaches[index];
                    double upstreamInvert = upstreamReach.Transects[0].MinInvert;
                    double upstreamLength = junction.UpstreamBranches[0].Station;
                    junction.MaxElevation = upstreamReach.Transects[0].InvertRange;
                    junction.InvertElevation = upstreamReach.Transects[0].MinInvert;
                    for (int j = 0; j < junction.DownstreamBranches.Count; j++) {
                        if (!ids.ContainsKey(junction.DownstreamBranches[j].ToKey())) {
                            this.log.AppendLine(string.Format(format, junction.junctionName));
                            failed = true;
                            break;
                        }
                        ids.TryGetValue(junction.DownstreamBranches[j].ToKey(), out index);
                        HecRasImporter.Reach downstreamReach = this.Reaches[index];
                        HecRasImporter.Transect transect = downstreamReach.Transects[downstreamReach.Transects.Count - 1];
                        double downstreamInvert = transect.MinInvert;
                        // Example: upstream invert 10, downstream invert 8, upstream length 30 and
                        // branch length 70 give a total of 100, a drop of 2, a share of 0.6 and a
                        // branch elevation of 9.4. When both lengths are zero, the branch sits
                        // halfway.
                        double totalLength = upstreamLength + junction.DownstreamBranches[j].Station;
                        double drop = upstreamInvert - downstreamInvert;
                        double share;
                        if (totalLength == 0.0) {
                            share = drop / 2.0;
                        }
                        else {
                            share = upstreamLength * drop / totalLength;
                        }
                        junction.DownstreamBranches[j].Elevation = upstreamInvert - share;
                        // MaxElevation keeps the largest elevation range among the transects
                        // involved.
                        if (transect.InvertRange > junction.MaxElevation) {
                            junction.MaxElevation = transect.InvertRange;
                        }
                    }
                    // The invert is averaged over the branches only when each branch reach was
                    // found; otherwise it stays at the upstream transect's minimum.
                    if (!failed) {
                        junction.AverageDownstreamInvert();
                    }
                }
            }
            else if (junction.JunctionType == 1) {
                // Type 1 mirrors this: the last transect of the single downstream reach gives the
                // end invert, and each upstream branch is interpolated from its own first
                // transect. Example: upstream invert 12, downstream invert 10, downstream length
                // 50 and upstream length 150 give a share of 1.5 and an elevation of 10.5.
                if (!ids.ContainsKey(junction.DownstreamBranches[0].ToKey())) {
                    this.log.AppendLine(string.Format(format, junction.junctionName));
                }
                else {
                    int index;
                    ids.TryGetValue(junction.DownstreamBranches[0].ToKey(), out index);
                    HecRasImporter.Reach downstreamReach = this.Reaches[index];
                    HecRasImporter.Transect transect = downstreamReach.Transects[downstreamReach.Transects.Count - 1];
                    double downstreamInvert = transect.MinInvert;
                    double downstreamLength = junction.DownstreamBranches[0].Station;
                    junction.MaxElevation = transect.InvertRange;
                    for (int k = 0; k < junction.UpstreamBranches.Count; k++) {
                        if (!ids.ContainsKey(junction.UpstreamBranches[k].ToKey())) {
                            this.log.AppendLine(string.Format(format, junction.junctionName));
                            failed = true;
                            break;
                        }
                        ids.TryGetValue(junction.UpstreamBranches[k].ToKey(), out index);
                        HecRasImporter.Reach upstreamReach = this.Reaches[index];
                        transect = upstreamReach.Transects[0];
                        double upstreamInvert = transect.MinInvert;
                        double totalLength = downstreamLength + junction.UpstreamBranches[k].Station;
                        double drop = upstreamInvert - downstreamInvert;
                        double share;
                        if (totalLength == 0.0) {
                            share = drop / 2.0;
                        }
                        else {
                            share = junction.UpstreamBranches[k].Station * drop / totalLength;
                        }
                        junction.UpstreamBranches[k].Elevation = upstreamInvert - share;
                        if (transect.InvertRange > junction.MaxElevation) {
                            junction.MaxElevation = transect.InvertRange;
                        }
                    }
                    // If a branch reach was missing, the invert stays at the constructor's
                    // missing-value sentinel, so CreateNode leaves it out.
                    if (!failed) {
                        junction.AverageUpstreamInvert();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Text for a structure: a localized header with the river, reach and structure names, then the
    /// description on the next line when there is one.
    /// </summary>
    internal string DescribeStructure(HecRasImporter.Structure bridge) {
        string text = string.Format(Localizer2.GetLocalizedString("2739"), bridge.reach.RiverName, bridge.reach.ReachName, bridge.name);
        if (!string.IsNullOrEmpty(bridge.description)) {
            text = text + "\r\n" + bridge.description;
        }
        return text;
    }

    /// <summary>
    /// Same pattern for a reach; AddConduit passes the transect's description here.
    /// </summary>
    internal string DescribeReach(HecRasImporter.Reach reach, string description) {
        string text = string.Format(Localizer2.GetLocalizedString("2740"), reach.RiverName, reach.ReachName);
        if (!string.IsNullOrEmpty(description)) {
            text = text + "\r\n" + description;
        }
        return text;
    }

    /// <summary>
    /// Averages the subarea values over the ground from xmin to xmax, weighting each value by the
    /// sloped length of ground it covers. Without subareas it returns the fixed default 0.013. When
    /// the stretch starts at or past the last subarea station, or lies inside one subarea interval,
    /// it returns that single value. The ground profile is cut at xmin and xmax by linear
    /// interpolation before measuring.
    /// </summary>
    private double AverageRoughness(HecRasImporter.Transect transect, double xmin, double xmax) {
        List<double> stations = new List<double>();
        List<double> elevations = new List<double>();
        double result;
        if (transect.FlowSubareas.Count == 0) {
            result = 0.013;
        }
        else {
            int i;
            // Finds the ground segment that holds xmin. An exact match keeps that point, and a
            // point strictly inside a segment gets an interpolated elevation.
            for (i = 0; i < transect.Stations.Length - 1; i++) {
                if (xmin == transect.Stations[i]) {
                    stations.Add(transect.Stations[i]);
                    elevations.Add(transect.Elevations[i]);
                    break;
                }
                if (xmin > transect.Stations[i] && xmin < transect.Stations[i + 1]) {
                    stations.Add(xmin);
                    elevations.Add(transect.Elevations[i] + (xmin - transect.Stations[i]) * (transect.Elevations[i + 1] - transect.Elevations[i]) / (transect.Stations[i + 1] - transect.Stations[i]));
                    break;
                }
            }
            // When xmax lies in the same segment, only its interpolated point is added. Otherwise
            // the following ground points up to xmax are taken and, if xmax falls before the end
            // of the profile, an interpolated point closes the stretch.
            if (xmax > transect.Stations[i] && xmax < transect.Stations[i + 1]) {
                stations.Add(xmax);
                elevations.Add(transect.Elevations[i] + (xmax - transect.Stations[i]) * (transect.Elevations[i + 1] - transect.Elevations[i]) / (transect.Stations[i + 1] - transect.Stations[i]));
            }
            else {
                i++;
                bool inside = false;
                while (i < transect.Stations.Length) {
                    if (xmax < transect.Stations[i]) {
                        inside = true;
                        break;
                    }
                    stations.Add(transect.Stations[i]);
                    elevations.Add(transect.Elevations[i]);
                    i++;
                }
                if (inside) {
                    stations.Add(xmax);
                    elevations.Add(transect.Elevations[i - 1] + (xmax - transect.Stations[i - 1]) * (transect.Elevations[i] - transect.Elevations[i - 1]) / (transect.Stations[i] - transect.Stations[i - 1]));
                }
            }
            // Collects the subareas from the one containing xmin through the last one starting at
            // or before xmax.
            if (xmin < transect.FlowSubareas[transect.FlowSubareas.Count - 1].Station) {
                List<HecRasImporter.ElevationPoint> subareas = new List<HecRasImporter.ElevationPoint>();
                for (i = 0; i < transect.FlowSubareas.Count - 1; i++) {
                    if (xmin == transect.FlowSubareas[i].Station) {
                        subareas.Add(transect.FlowSubareas[i]);
                        break;
                    }
                    if (xmin > transect.FlowSubareas[i].Station && xmin < transect.FlowSubareas[i + 1].Station) {
                        subareas.Add(transect.FlowSubareas[i]);
                        break;
                    }
                }
                // Both ends fall in one subarea interval, so that subarea's value is the answer.
                if (xmax > transect.FlowSubareas[i].Station && xmax <= transect.FlowSubareas[i + 1].Station) {
                    result = transect.FlowSubareas[i].Elevation;
                }
                else {
                    i++;
                    while (i < transect.FlowSubareas.Count) {
                        if (xmax < transect.FlowSubareas[i].Station) {
                            break;
                        }
                        subareas.Add(transect.FlowSubareas[i]);
                        i++;
                    }
                    double totalLength = 0.0;
                    double weighted = 0.0;
                    for (i = 0; i < stations.Count - 1; i++) {
                        // Distance measures the segment in the station/elevation plane, so steep
                        // ground counts for more than its horizontal span.
                        double segment = HecRasImporter.Distance(new TatukGIS.NDK.TGIS_Point(stations[i], elevations[i]), new TatukGIS.NDK.TGIS_Point(stations[i + 1], elevations[i + 1]));
                        totalLength += segment;
                        // Segments that start before the first collected subarea add to the total
                        // length but carry no weight.
                        if (stations[i] >= subareas[0].Station) {
                            if (stations[i] < subareas[subareas.Count - 1].Station) {
                                int j;
                                for (j = 0; j < subareas.Count - 1; j++) {
                                    if (stations[i] >= subareas[j].Station && stations[i] < subareas[j + 1].Station) {
                                        break;
                                    }
                                }
                                if (j < subareas.Count - 1) {
                                    if (stations[i + 1] <= subareas[j + 1].Station) {
                                        weighted += subareas[j].Elevation * segment;
                                    }
                                    else {
                                        // A segment that crosses a subarea boundary is shared by
                                        // station: a segment from 10 to 20 with length 10.2 and a
                                        // boundary at 14 gives 4.08 to the first value and 6.12 to
                                        // the next.
                                        double part = segment * (subareas[j + 1].Station - stations[i]) / (stations[i + 1] - stations[i]);
                                        weighted += subareas[j].Elevation * part;
                                        weighted += subareas[j + 1].Elevation * (segment - part);
                                    }
                                }
                            }
                            else {
                                double roughness = subareas[subareas.Count - 1].Elevation;
                                weighted += roughness * segment;
                            }
                        }
                    }
                    result = Math.Round(weighted / totalLength, 3);
                }
            }
            else {
                result = transect.FlowSubareas[transect.FlowSubareas.Count - 1].Elevation;
            }
        }
        return result;
    }

    /// <summary>
    /// Writes the link's Data[7] and Data[8] fields from a target level. For a culvert, both fields
    /// hold the level's height above the respective invert; the downstream one is also lowered by
    /// the conduit's drop, and negative results become 0. A level of 12 with inverts 10 and 9 gives
    /// 2 and 2. Otherwise Data[7] gets the raw level when it is above the upstream invert, and
    /// Data[8] gets the level minus the drop when that is above the downstream invert; a field that
    /// fails its test keeps its value.
    /// </summary>
    internal void SetLinkOffsets(PCSWMM.TLink link, HecRasImporter.Conduit conduit, double toStationOffset, bool isCulvert) {
        double drop = conduit.UpstreamInvert - conduit.DownstreamInvert;
        double offset;
        if (isCulvert) {
            offset = Math.Round(toStationOffset - conduit.UpstreamInvert, 3);
            if (offset < 0.0) {
                offset = 0.0;
            }
            link.Data[7] = string.Format("{0}", offset);
            offset = Math.Round(toStationOffset - conduit.DownstreamInvert - drop, 3);
            if (offset < 0.0) {
                offset = 0.0;
            }
            link.Data[8] = string.Format("{0}", offset);
            return;
        }
        if (toStationOffset > conduit.UpstreamInvert) {
            link.Data[7] = toStationOffset.ToString();
        }
        toStationOffset -= drop;
        if (toStationOffset > conduit.DownstreamInvert) {
            link.Data[8] = toStationOffset.ToString();
        }
    }

    /// <summary>
    /// Intersects two profiles in the station/elevation plane, the upstream transect's ground and
    /// the deck's low elevations, and returns their crossing points, which BuildHighChordTransect
    /// adds to its station grid.
    /// </summary>
    private TatukGIS.NDK.TGIS_PointList GetDeckCrossings(HecRasImporter.Structure bridge) {
        TatukGIS.NDK.TGIS_Shape groundShape = new TatukGIS.NDK.TGIS_ShapeArc();
        groundShape.Reset();
        groundShape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
        groundShape.AddPart();
        for (int i = 0; i < bridge.UpstreamTransect.Stations.Length; i++) {
            groundShape.AddPoint(new TatukGIS.NDK.TGIS_Point(bridge.UpstreamTransect.Stations[i], bridge.UpstreamTransect.Elevations[i]));
        }
        groundShape.Unlock();
        TatukGIS.NDK.TGIS_Shape deckShape = new TatukGIS.NDK.TGIS_ShapeArc();
        deckShape.Reset();
        deckShape.Lock(TatukGIS.NDK.TGIS_Lock.Extent);
        deckShape.AddPart();
        for (int i = 0; i < bridge.DeckStations.Length; i++) {
            deckShape.AddPoint(new TatukGIS.NDK.TGIS_Point(bridge.DeckStations[i], bridge.DeckLowElevations[i]));
        }
        deckShape.Unlock();
        return groundShape.GetCrossings(deckShape);
    }

    /// <summary>
    /// Builds a combined ground-and-deck profile for a bridge. On a shared station grid it takes,
    /// at each station, the higher of the ground and the deck low elevations; the ground comes from
    /// the high chord transect when the bridge has one. The grid merges both profiles' stations and
    /// their crossings, so the envelope bends exactly where they meet. The ends are trimmed to
    /// where the profiles overlap, with a vertical drop added where the deck ends above lower
    /// ground. The result is named after the bridge with "_HC"; exceptions are logged.
    /// </summary>
    private HecRasImporter.Transect BuildHighChordTransect(HecRasImporter.Structure bridge) {
        HecRasImporter.Transect result = null;
        try
        {
            if (bridge.HighChordTransect != null) {
                // When the bridge has a high chord section, it replaces UpstreamTransect on the
                // structure itself, so GetDeckCrossings below uses it too.
                bridge.UpstreamTransect = bridge.HighChordTransect;
            }
            result = bridge.UpstreamTransect;
            for (int i = 0; i < result.Stations.Length - 1; i++) {
                if (result.Stations[i] > result.Stations[i + 1]) {
                    this.log.AppendLine("Reverse order found in high chord transect for bridge " + bridge.name);
                    break;
                }
            }
            List<double> stations = new List<double>();
            List<double> elevations = new List<double>();
            stations.Add(result.Stations[0]);
            elevations.Add(result.Elevations[0]);
            // Points whose station goes back below the previous raw station are dropped, leaving a
            // non-decreasing profile; equal stations stay and form vertical steps.
            for (int i = 1; i < result.Stations.Length; i++) {
                if (result.Stations[i] >= result.Stations[i - 1]) {
                    stations.Add(result.Stations[i]);
                    elevations.Add(result.Elevations[i]);
                }
            }
            HecRasImporter.Transect ground = new HecRasImporter.Transect(null);
            ground.Stations = new double[stations.Count];
            ground.Elevations = new double[elevations.Count];
            Array.Copy(stations.ToArray(), ground.Stations, ground.Stations.Length);
            Array.Copy(elevations.ToArray(), ground.Elevations, ground.Elevations.Length);
            for (int i = 0; i < bridge.DeckStations.Length - 1; i++) {
                if (bridge.DeckStations[i] > bridge.DeckStations[i + 1]) {
                    this.log.AppendLine("Reverse order found in high chord transect for bridge " + bridge.name);
                    break;
                }
            }
            stations.Clear();
            elevations.Clear();
            stations.Add(bridge.DeckStations[0]);
            elevations.Add(bridge.DeckLowElevations[0]);
            for (int i = 1; i < bridge.DeckStations.Length; i++) {
                if (bridge.DeckStations[i] >= bridge.DeckStations[i - 1]) {
                    stations.Add(bridge.DeckStations[i]);
                    elevations.Add(bridge.DeckLowElevations[i]);
                }
            }
            HecRasImporter.Transect deck = new HecRasImporter.Transect(null);
            deck.Stations = new double[stations.Count];
            deck.Elevations = new double[elevations.Count];
            Array.Copy(elevations.ToArray(), deck.Elevations, deck.Elevations.Length);
            Array.Copy(stations.ToArray(), deck.Stations, deck.Stations.Length);
            // merged starts as the ground stations, and each deck station is then added. Values at
            // or below the start go in front, and values at or above the end are appended, except
            // a final deck station equal to the last one. An equal interior value is doubled to
            // allow a vertical step, and other values are inserted in order. start makes each
            // search resume after the previous insert.
            List<double> merged = new List<double>();
            merged.Add(ground.Stations[0]);
            for (int i = 1; i < ground.Stations.Length; i++) {
                int last = merged.Count - 1;
                if (ground.Stations[i] >= merged[last]) {
                    merged.Add(ground.Stations[i]);
                }
            }
            int start = 0;
            for (int i = 0; i < deck.Stations.Length; i++) {
                int last = merged.Count - 1;
                double station = deck.Stations[i];
                if (station <= merged[0]) {
                    merged.Insert(0, station);
                }
                else if (station >= merged[last]) {
                    if (station != merged[last] || i != deck.Stations.Length - 1) {
                        merged.Add(station);
                    }
                }
                else {
                    for (int j = start; j < merged.Count - 1; j++) {
                        if (merged[j] == station) {
                            merged.Insert(j, station);
                            start = j;
                            break;
                        }
                        if (merged[j] < station && station < merged[j + 1]) {
                            merged.Insert(j + 1, station);
                            start = j + 1;
                            break;
                        }
                    }
                }
            }
            // Crossing stations, rounded to 3 decimals, are inserted where they fall strictly
            // between grid stations; a crossing equal to an existing station is not duplicated.
            TatukGIS.NDK.TGIS_PointList crossings = this.GetDeckCrossings(bridge);
            if (crossings != null && crossings.Count > 0) {
                start = 0;
                for (int i = 0; i < crossings.Count; i++) {
                    double station = Math.Round(crossings[i].X, 3);
                    for (int j = start; j < merged.Count - 1; j++) {
                        if (merged[j] == station) {
                            start = j;
                            break;
                        }
                        if (merged[j] < station && station < merged[j + 1]) {
                            merged.Insert(j + 1, station);
                            start = j + 1;
                            break;
                        }
                    }
                }
            }
            // Three equal stations in a row are reduced to two, which is enough for one vertical
            // step.
            int lastMerged = merged.Count - 1;
            for (int i = 1; i < lastMerged; i++) {
                if (merged[i - 1] == merged[i] && merged[i] == merged[i + 1]) {
                    merged.RemoveAt(i);
                    i--;
                    lastMerged = merged.Count - 1;
                }
            }
            HecRasImporter.Transect grid = new HecRasImporter.Transect(null);
            grid.Stations = new double[merged.Count];
            Array.Copy(merged.ToArray(), grid.Stations, grid.Stations.Length);
            // After resampling, grid stations outside a profile's own range keep elevation 0, so
            // the maximum taken below falls to the other profile there.
            ground = this.ResampleTransect(ground, grid);
            deck = this.ResampleTransect(deck, grid);
            double groundStation = bridge.UpstreamTransect.Stations[0];
            double deckStation = bridge.DeckStations[0];
            double deckElevation = bridge.DeckLowElevations[0];
            TatukGIS.NDK.TGIS_Point startPoint = default(TatukGIS.NDK.TGIS_Point);
            bool addStart = false;
            TatukGIS.NDK.TGIS_Point endPoint = default(TatukGIS.NDK.TGIS_Point);
            bool addEnd = false;
            int first = 0;
            // If the ground starts after the deck, the envelope starts at the grid index of the
            // ground's first station. If the ground starts before the deck and lies below the deck
            // at the deck's first station, a start point at that ground level is added. No point
            // is added when an equal-station neighbour already reaches the deck, and the higher of
            // equal-station ground values is used.
            if (groundStation > deckStation) {
                for (int i = 0; i < deck.Stations.Length; i++) {
                    if (deck.Stations[i] == groundStation) {
                        first = i;
                        break;
                    }
                }
            }
            else if (groundStation < deckStation) {
                int i;
                for (i = 0; i < ground.Stations.Length; i++) {
                    if (ground.Stations[i] == deckStation) {
                        break;
                    }
                }
                if (i < ground.Stations.Length && ground.Elevations[i] < deckElevation) {
                    addStart = true;
                    startPoint.X = deckStation;
                    startPoint.Y = ground.Elevations[i];
                    if (i > 0 && ground.Stations[i - 1] == deckStation) {
                        if (ground.Elevations[i - 1] >= deckElevation) {
                            addStart = false;
                        }
                        else if (ground.Elevations[i - 1] > ground.Elevations[i]) {
                            startPoint.Y = ground.Elevations[i - 1];
                        }
                    }
                    if (i < ground.Stations.Length - 1 && ground.Stations[i + 1] == deckStation) {
                        if (ground.Elevations[i + 1] >= deckElevation) {
                            addStart = false;
                        }
                        else if (ground.Elevations[i + 1] > ground.Elevations[i]) {
                            startPoint.Y = ground.Elevations[i + 1];
                        }
                    }
                }
            }
            // The same checks at the far end. A deck reaching past the ground ends the envelope at
            // the ground's last station, and ground reaching past the deck adds an end point at
            // the ground level below the deck's last station.
            groundStation = bridge.UpstreamTransect.Stations[bridge.UpstreamTransect.Stations.Length - 1];
            deckStation = bridge.DeckStations[bridge.DeckStations.Length - 1];
            deckElevation = bridge.DeckLowElevations[bridge.DeckLowElevations.Length - 1];
            int end = grid.Stations.Length - 1;
            if (groundStation > deckStation) {
                int i;
                for (i = 0; i < ground.Stations.Length; i++) {
                    if (ground.Stations[i] == deckStation) {
                        break;
                    }
                }
                if (i < ground.Stations.Length && ground.Elevations[i] < deckElevation) {
                    addEnd = true;
                    endPoint.X = deckStation;
                    endPoint.Y = ground.Elevations[i];
                    if (i > 0 && ground.Stations[i - 1] == deckStation) {
                        if (ground.Elevations[i - 1] >= deckElevation) {
                            addEnd = false;
                        }
                        else if (ground.Elevations[i - 1] > ground.Elevations[i]) {
                            endPoint.Y = ground.Elevations[i - 1];
                        }
                    }
                    if (i < ground.Stations.Length - 1 && ground.Stations[i + 1] == deckStation) {
                        if (ground.Elevations[i + 1] >= deckElevation) {
                            addEnd = false;
                        }
                        else if (ground.Elevations[i + 1] > ground.Elevations[i]) {
                            endPoint.Y = ground.Elevations[i + 1];
                        }
                    }
                }
            }
            else if (groundStation < deckStation) {
                for (int i = 0; i < deck.Stations.Length; i++) {
                    if (deck.Stations[i] == groundStation) {
                        end = i;
                        break;
                    }
                }
            }
            stations.Clear();
            elevations.Clear();
            for (int i = first; i <= end; i++) {
                // Of two points at the same station, the first is skipped when both have the same
                // envelope value, so flat runs do not gain duplicate points.
                if (i < grid.Stations.Length - 1 && grid.Stations[i + 1] == grid.Stations[i]) {
                    double current;
                    double next;
                    if (ground.Elevations[i] > deck.Elevations[i]) {
                        current = ground.Elevations[i];
                    }
                    else {
                        current = deck.Elevations[i];
                    }
                    if (ground.Elevations[i + 1] > deck.Elevations[i + 1]) {
                        next = ground.Elevations[i + 1];
                    }
                    else {
                        next = deck.Elevations[i + 1];
                    }
                    if (next == current) {
                        continue;
                    }
                }
                // The start point goes before the grid point at its station and the end point
                // after it, which creates the vertical sides at the deck ends.
                if (addStart && grid.Stations[i] == startPoint.X) {
                    stations.Add(startPoint.X);
                    elevations.Add(startPoint.Y);
                    addStart = false;
                }
                stations.Add(grid.Stations[i]);
                if (ground.Elevations[i] > deck.Elevations[i]) {
                    elevations.Add(ground.Elevations[i]);
                }
                else {
                    elevations.Add(deck.Elevations[i]);
                }
                if (addEnd && grid.Stations[i] == endPoint.X) {
                    stations.Add(endPoint.X);
                    elevations.Add(endPoint.Y);
                    addEnd = false;
                }
            }
            result = new HecRasImporter.Transect(bridge.reach);
            result.transectName = bridge.name + "_HC";
            result.description = string.Format(Localizer2.GetLocalizedString("2741"), bridge.name, bridge.reach.RiverName, bridge.reach.ReachName);
            if (!string.IsNullOrEmpty(bridge.UpstreamTransect.description)) {
                result.description = result.description + "\r\n" + bridge.UpstreamTransect.description;
            }
            result.Stations = new double[stations.Count];
            result.Elevations = new double[stations.Count];
            Array.Copy(stations.ToArray(), result.Stations, stations.Count);
            Array.Copy(elevations.ToArray(), result.Elevations, stations.Count);
            // Collinear points are removed before the lowest elevation is taken, and a lowest
            // point below the highest deck elevation is logged.
            this.RemoveCollinearPoints(result);
            result.MinInvert = result.Elevations[0];
            for (int i = 1; i < result.Elevations.Length; i++) {
                if (result.Elevations[i] < result.MinInvert) {
                    result.MinInvert = result.Elevations[i];
                }
            }
            if (result.MinInvert < bridge.MaxDeckElevation) {
                this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2742"), bridge.name));
            }
        }
        catch (Exception ex) {
            this.log.AppendLine("Failed calculating high chord transect for bridge " + bridge.name + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Copies the grid's stations and fills elevations from source. Grid stations equal to a source
    /// station take its value, and those in between are interpolated linearly and rounded to 3
    /// decimals. Example: source (0, 10) and (10, 20) on grid 0, 4, 10 gives 10, 14, 20. Grid
    /// stations before the first source station keep 0.
    /// </summary>
    private HecRasImporter.Transect ResampleTransect(HecRasImporter.Transect source, HecRasImporter.Transect grid) {
        HecRasImporter.Transect result = new HecRasImporter.Transect(null);
        result.Stations = new double[grid.Stations.Length];
        result.Elevations = new double[grid.Stations.Length];
        Array.Copy(grid.Stations, result.Stations, result.Stations.Length);
        double station = source.Stations[0];
        int i;
        for (i = 0; i < result.Stations.Length; i++) {
            if (result.Stations[i] == station) {
                result.Elevations[i] = source.Elevations[0];
                break;
            }
        }
        int previous = 0;
        int previousIndex = i;
        while (previous < source.Stations.Length - 1) {
            int next = previous + 1;
            station = source.Stations[next];
            for (i = previousIndex + 1; i < result.Stations.Length; i++) {
                if (result.Stations[i] == station) {
                    result.Elevations[i] = source.Elevations[next];
                    break;
                }
                // When the very next grid station already lies past this source station, there is
                // no grid match; nextIndex then equals previousIndex and nothing is interpolated
                // for that step.
                if (result.Stations[i] > station && i == previousIndex + 1) {
                    i--;
                    break;
                }
            }
            int nextIndex = i;
            if (nextIndex - previousIndex > 1) {
                double rise = source.Elevations[next] - source.Elevations[previous];
                double run = source.Stations[next] - source.Stations[previous];
                for (i = previousIndex + 1; i < nextIndex; i++) {
                    // Equal source stations, a vertical step, take the later value.
                    if (run == 0.0) {
                        result.Elevations[i] = source.Elevations[next];
                    }
                    else {
                        result.Elevations[i] = Math.Round(source.Elevations[previous] + (result.Stations[i] - result.Stations[previousIndex]) * rise / run, 3);
                    }
                }
            }
            previous = next;
            previousIndex = nextIndex;
        }
        return result;
    }

    /// <summary>
    /// Removes interior points that add nothing to the profile's shape: a point equal to the next
    /// one, a second point equal to the first, and a point where the slope from the last kept point
    /// and the slope to the next point differ by at most 0.001. Example: (0,0), (5,5), (10,10)
    /// loses (5,5). Vertical or backward segments get slope 1 coming in and -1 going out instead of
    /// a division. An error shows a dialog and leaves the transect as it was.
    /// </summary>
    private void RemoveCollinearPoints(HecRasImporter.Transect transect) {
        double tolerance = 0.001;
        try {
            List<double> stations = new List<double>();
            List<double> elevations = new List<double>();
            List<int> removed = new List<int>();
            stations.AddRange(transect.Stations);
            elevations.AddRange(transect.Elevations);
            // anchor is the last kept point. A removed point does not move it, so a long straight
            // run is measured from its start.
            int anchor = 0;
            for (int i = 1; i < stations.Count - 1; i++) {
                double dx = stations[i] - stations[anchor];
                double dy = elevations[i] - elevations[anchor];
                if (dx == 0.0 && dy == 0.0) {
                    if (i == 1) {
                        // Indices go to the front of the list, giving descending order, so each
                        // RemoveAt leaves the remaining targets in place.
                        removed.Insert(0, i);
                    }
                }
                else {
                    double slope;
                    if (dx > 0.0) {
                        slope = dy / dx;
                    }
                    else {
                        slope = 1.0;
                    }
                    dx = stations[i + 1] - stations[i];
                    dy = elevations[i + 1] - elevations[i];
                    if (dx == 0.0 && dy == 0.0) {
                        removed.Insert(0, i);
                    }
                    else {
                        double nextSlope;
                        if (dx > 0.0) {
                            nextSlope = dy / dx;
                        }
                        else {
                            nextSlope = -1.0;
                        }
                        slope -= nextSlope;
                        if (Math.Abs(slope) <= tolerance) {
                            removed.Insert(0, i);
                        }
                        else {
                            anchor = i;
                        }
                    }
                }
            }
            if (removed.Count > 0) {
                for (int i = 0; i < removed.Count; i++) {
                    stations.RemoveAt(removed[i]);
                    elevations.RemoveAt(removed[i]);
                }
                transect.Stations = new double[stations.Count];
                transect.Elevations = new double[stations.Count];
                Array.Copy(stations.ToArray(), transect.Stations, transect.Stations.Length);
                Array.Copy(elevations.ToArray(), transect.Elevations, transect.Elevations.Length);
            }
        }
        catch (Exception ex) {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Converts reaches by cutting each centerline at the transects' cut lines instead of spacing
    /// nodes by length. Each reach that SplitReach converts is removed from Reaches afterwards,
    /// even if a later reach throws; reaches left in Reaches were not converted by this call. The
    /// log is replaced with a fresh buffer at the start and is not written out here.
    /// </summary>
    public void SplitReaches(bool createNodes) {
        bool calibrate = this.formMain.HasValidConduits();
        this.log = new StringBuilder();
        List<int> list = new List<int>();
        try {
            this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2743"), this.Reaches.Count);
            for (int i = 0; i < this.Reaches.Count; i++) {
                HecRasImporter.Reach reach = this.Reaches[i];
                if (this.SplitReach(reach, calibrate, createNodes)) {
                    // Indices are inserted at the front, so the removals in the finally block run
                    // from the highest index down and do not shift the others.
                    list.Insert(0, i);
                }
                this.formMain.SetRange(i + 1, 1);
            }
        }
        catch (Exception ex) {
            this.log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        finally {
            this.formMain.CloseBar();
            for (int i = 0; i < list.Count; i++) {
                this.Reaches.RemoveAt(list[i]);
            }
        }
    }

    /// <summary>
    /// Converts one reach by its transects' cut lines. Each transect whose cut line crosses the
    /// centerline exactly once marks a split point; with none, false is returned and no links or
    /// nodes are created. Walking the transects in order, the centerline is cut at each crossing.
    /// Consecutive crossed transects give a node at the crossing and one conduit along the piece
    /// just cut, while uncrossed transects in between form a sub-reach for BuildReachConduits.
    /// Results are committed only at the end, so an exception adds nothing.
    /// </summary>
    private bool SplitReach(HecRasImporter.Reach reach, bool calibrate, bool createNodes) {
        List<HecRasImporter.Conduit> links = new List<HecRasImporter.Conduit>();
        List<HecRasImporter.Junction> nodes = new List<HecRasImporter.Junction>();
        List<HecRasImporter.Junction> orphans = new List<HecRasImporter.Junction>();
        bool crossed = false;
        try
        {
            TatukGIS.NDK.TGIS_Topology topology = new TatukGIS.NDK.TGIS_Topology();
            TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
            TatukGIS.NDK.TGIS_LayerVector layer = new TatukGIS.NDK.TGIS_LayerVector();
            viewer.Size = new Size(800, 800);
            layer.Name = "Temp";
            this.formMain.AddLayerMarshalled(viewer, layer, false);
            layer = viewer.Get(layer.Name) as TatukGIS.NDK.TGIS_LayerVector;
            layer.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Arc;
            TatukGIS.NDK.TGIS_Shape reachShape = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc);
            if (reachShape == null) {
                reachShape = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc, layer.DefaultDimension);
            }
            AppHelpers.SetShapePoints(reachShape, reach.Centerline.ToArray());
            reachShape = reachShape.MakeEditable();
            layer.RecalcExtent();
            viewer.RecalcExtent();
            viewer.FullExtent();
            ViewerExtensions.InvalidateMapSafe(viewer);
            for (int i = 0; i < reach.Transects.Count; i++) {
                HecRasImporter.Transect transect = reach.Transects[i];
                // Transects with fewer than two cut-line vertices cannot cross and are ignored. A
                // single crossing is recorded with its shape uid; none or several are logged.
                if (transect.Vertices != null && transect.Vertices.Count >= 2) {
                    TatukGIS.NDK.TGIS_Shape shape = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc);
                    if (shape == null) {
                        shape = layer.CreateShape(TatukGIS.NDK.TGIS_ShapeType.Arc, layer.DefaultDimension);
                    }
                    AppHelpers.SetShapePoints(shape, transect.Vertices.ToArray());
                    shape = shape.MakeEditable();
                    TatukGIS.NDK.TGIS_PointList crossings = reachShape.GetCrossings(shape);
                    if (crossings != null && crossings.Count != 0) {
                        if (crossings.Count > 1) {
                            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2745"), transect.transectName, reach.ReachId));
                        }
                        else if (crossings.Count == 1) {
                            transect.hasCrossing = true;
                            transect.CrossingPoint = crossings[0];
                            transect.ShapeUid = shape.Uid;
                            crossed = true;
                        }
                    }
                    else {
                        this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2744"), transect.transectName, reach.ReachId));
                    }
                }
            }
            if (!crossed) {
                return false;
            }
            string linkPrefix;
            double upstreamOffset;
            double downstreamOffset;
            HecRasImporter.Junction upstreamJunction;
            HecRasImporter.Junction downstreamJunction;
            HecRasImporter.Junction lastJunction = null;
            this.FindEndJunctions(reach, orphans, out upstreamJunction, out upstreamOffset, out downstreamJunction, out downstreamOffset, out linkPrefix);
            int lastCrossed = -1;
            // other is the start of the centerline not yet consumed, initially its first point;
            // after each cut it moves to that transect's crossing.
            TatukGIS.NDK.TGIS_Point other = new TatukGIS.NDK.TGIS_Point(reach.Centerline[0].X, reach.Centerline[0].Y);
            for (int i = 0; i < reach.Transects.Count; i++) {
                HecRasImporter.Transect transect = reach.Transects[i];
                if (!transect.hasCrossing) {
                    continue;
                }
                TatukGIS.NDK.TGIS_Shape transectShape = layer.GetShape(transect.ShapeUid);
                transectShape = transectShape.MakeEditable();
                System.Collections.ArrayList pieces = (System.Collections.ArrayList)topology.SplitByArc(reachShape, (TatukGIS.NDK.TGIS_ShapeArc)transectShape, true);
                if (pieces == null || pieces.Count != 2) {
                    this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2746"), transect.transectName, reach.ReachId));
                    transect.hasCrossing = false;
                    continue;
                }
                TatukGIS.NDK.TGIS_Shape piece = (TatukGIS.NDK.TGIS_Shape)pieces[0];
                int numPoints = piece.GetNumPoints();
                // The piece touching other, by its first or last point, is the part just passed,
                // and the other piece becomes the centerline still to be cut.
                if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(piece.GetPoint(0, 0), other) < 0.001) {
                    reachShape = (TatukGIS.NDK.TGIS_Shape)pieces[1];
                }
                else if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(piece.GetPoint(0, numPoints - 1), other) < 0.001) {
                    reachShape = (TatukGIS.NDK.TGIS_Shape)pieces[1];
                }
                else {
                    reachShape = piece;
                    piece = (TatukGIS.NDK.TGIS_Shape)pieces[1];
                }
                // No uncrossed transect since the previous crossing: one node at this crossing and
                // one conduit whose shape is the cut piece.
                if (i - lastCrossed == 1) {
                    lastJunction = this.AddTransectJunction(nodes, reach, transect);
                    // The last transect of a reach with no upstream junction ends at the end of
                    // the centerline, so its node moves there and its conduit also takes the
                    // remaining centerline.
                    if (i == reach.Transects.Count - 1 && upstreamJunction == null) {
                        lastJunction.X = reach.Centerline[reach.Centerline.Count - 1].X;
                        lastJunction.Y = reach.Centerline[reach.Centerline.Count - 1].Y;
                    }
                    HecRasImporter.Conduit conduit = this.AddConduit(links, reach, transect, lastJunction, downstreamJunction, calibrate, i == 0, downstreamOffset);
                    this.AppendShapePoints(conduit, piece, other);
                    if (i == reach.Transects.Count - 1 && upstreamJunction == null) {
                        this.AppendShapePoints(conduit, reachShape, transect.CrossingPoint);
                    }
                }
                else {
                    // Uncrossed transects lie between the two crossings, so they and this transect
                    // become a sub-reach built from the cut piece. Only the first sub-reach
                    // carries the downstream offset.
                    HecRasImporter.Reach subReach = this.CreateSubReach(reach, piece, other);
                    for (int j = lastCrossed + 1; j <= i; j++) {
                        subReach.Transects.Add(reach.Transects[j]);
                    }
                    double offset = downstreamOffset;
                    if (lastCrossed >= 0) {
                        offset = 0.0;
                    }
                    this.BuildReachConduits(subReach, links, nodes, null, 0.0, downstreamJunction, offset, linkPrefix, calibrate, false, lastCrossed < 0, out lastJunction);
                }
                // The node just made becomes the downstream end of the next link.
                downstreamJunction = lastJunction;
                other = transect.CrossingPoint;
                lastCrossed = i;
                // At the last transect, a reach with an upstream junction gets one more conduit
                // from that junction to the last node. It is named with the link prefix (or "C")
                // and the junction name, its length is the branch length, and its shape is the
                // rest of the centerline.
                if (i == reach.Transects.Count - 1 && upstreamJunction != null) {
                    lastJunction = upstreamJunction;
                    if (transect.InvertRange > upstreamJunction.MaxElevation) {
                        upstreamJunction.MaxElevation = transect.InvertRange;
                    }
                    HecRasImporter.Conduit conduit = this.AddConduit(links, reach, transect, lastJunction, downstreamJunction, calibrate, false, downstreamOffset);
                    conduit.transect = null;
                    if (!string.IsNullOrEmpty(linkPrefix)) {
                        conduit.conduitName = linkPrefix + upstreamJunction.junctionName;
                    }
                    else {
                        conduit.conduitName = "C" + upstreamJunction.junctionName;
                    }
                    // A zero or negative length falls back to 5 in SI projects and 15 otherwise,
                    // with a log entry.
                    conduit.Length = upstreamOffset;
                    if (conduit.Length <= 0.0) {
                        if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI) {
                            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2747"), conduit.conduitName) + "\r\n");
                            conduit.Length = 5.0;
                        }
                        else {
                            this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2748"), conduit.conduitName) + "\r\n");
                            conduit.Length = 15.0;
                        }
                    }
                    this.AppendShapePoints(conduit, reachShape, other);
                }
            }
            // Transects after the last crossing form a final sub-reach on the remaining
            // centerline, which connects to the upstream junction if there is one.
            if (lastCrossed >= 0 && lastCrossed < reach.Transects.Count - 1) {
                HecRasImporter.Reach remainder = this.CreateSubReach(reach, reachShape, other);
                for (int i = lastCrossed + 1; i < reach.Transects.Count; i++) {
                    remainder.Transects.Add(reach.Transects[i]);
                }
                this.BuildReachConduits(remainder, links, nodes, upstreamJunction, upstreamOffset, downstreamJunction, 0.0, linkPrefix, calibrate, false, false, out lastJunction);
            }
            for (int i = 0; i < links.Count; i++) {
                HecRasImporter.Conduit conduit = links[i];
                // The sub-reach calls above pass createNodes as false, so the structures for all
                // of this reach's links are attached here.
                if (createNodes) {
                    this.AssignStructure(conduit, conduit.transect);
                }
                this.Conduits.Add(conduit);
            }
            this.ExportedJunctions.AddRange(nodes);
            if (orphans.Count > 0) {
                this.OrphanJunctions.AddRange(orphans);
            }
            return true;
        }
        catch (Exception ex) {
            this.log.AppendLine(AppHelpers.GetExceptionDetails(ex));
        }
        return false;
    }

    /// <summary>
    /// Creates the node for a transect. Its name is "J" plus the transect name, its invert is the
    /// transect's lowest elevation, MaxElevation is the elevation range, and its position is the
    /// crossing point. BuildReachConduits later moves the node onto the centerline, while
    /// SplitReach keeps the crossing.
    /// </summary>
    private HecRasImporter.Junction AddTransectJunction(List<HecRasImporter.Junction> nodes, HecRasImporter.Reach reach, HecRasImporter.Transect transect) {
        HecRasImporter.Junction junction = new HecRasImporter.Junction();
        nodes.Add(junction);
        junction.junctionName = "J" + transect.transectName;
        junction.comment = string.Format("River: {0}\r\nReach: {1}\r\nTransect: {2}", reach.RiverName, reach.ReachName, transect.transectName);
        junction.InvertElevation = transect.MinInvert;
        junction.MaxElevation = transect.InvertRange;
        junction.X = transect.CrossingPoint.X;
        junction.Y = transect.CrossingPoint.Y;
        return junction;
    }

    /// <summary>
    /// Creates a conduit from fromNode to toNode named "C" plus the from-node name. The inverts
    /// always come from the two nodes, and the offsets get the same values only when calibrate is
    /// false. A bridge with a high chord section uses that section as the conduit's transect; other
    /// transects are used directly.
    /// </summary>
    private HecRasImporter.Conduit AddConduit(List<HecRasImporter.Conduit> links, HecRasImporter.Reach reach, HecRasImporter.Transect transect, HecRasImporter.Junction fromNode, HecRasImporter.Junction toNode, bool calibrate, bool isFirstLink, double previousLength) {
        HecRasImporter.Conduit conduit = new HecRasImporter.Conduit();
        links.Add(conduit);
        conduit.FromNode = fromNode.junctionName;
        conduit.ToNode = toNode.junctionName;
        if (!calibrate) {
            conduit.UpstreamOffset = fromNode.InvertElevation;
            conduit.DownstreamOffset = toNode.InvertElevation;
        }
        conduit.UpstreamInvert = fromNode.InvertElevation;
        conduit.DownstreamInvert = toNode.InvertElevation;
        conduit.comment = this.DescribeReach(reach, transect.description);
        conduit.conduitName = "C" + fromNode.junctionName;
        conduit.SourceTransect = transect.transectName;
        if (transect.structure != null && transect.structure.Kind == HecRasImporter.StructureKind.Bridge && transect.structure.HighChordTransect != null) {
            conduit.transect = transect.structure.HighChordTransect;
        }
        else {
            conduit.transect = transect;
        }
        // The first link of a reach also covers the length before the first transect:
        // previousLength 40 and channel length 120 give 160. Combining two positive lengths is
        // logged.
        if (isFirstLink) {
            conduit.Length = Math.Round(previousLength + transect.ChannelLength, 3);
            if (transect.ChannelLength > 0.0 && previousLength > 0.0 && toNode != null) {
                this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2749"), new object[]{
                    conduit.conduitName,
                    previousLength + transect.ChannelLength,
                    toNode.junctionName,
                    previousLength,
                    transect.ChannelLength,
                    transect.transectName
                }) + "\r\n");
            }
        }
        else {
            conduit.Length = transect.ChannelLength;
        }
        // A zero or negative length becomes 5 in SI projects and 15 otherwise, with a log entry.
        if (conduit.Length <= 0.0) {
            if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI) {
                this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2747"), conduit.conduitName) + "\r\n");
                conduit.Length = 5.0;
            }
            else {
                this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2748"), conduit.conduitName) + "\r\n");
                conduit.Length = 15.0;
            }
        }
        return conduit;
    }

    /// <summary>
    /// Adds a polyline's points to a conduit shape. A polyline that starts at pt is inserted point
    /// by point at the front, which reverses it: points A, B, C give C, B, A ahead of the existing
    /// points. Otherwise the points are appended in their stored order.
    /// </summary>
    private void AppendShapePoints(HecRasImporter.Conduit link, TatukGIS.NDK.TGIS_Shape intersect, TatukGIS.NDK.TGIS_Point pt) {
        int numPoints = intersect.GetNumPoints();
        TatukGIS.NDK.TGIS_Point first = intersect.GetPoint(0, 0);
        if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(first, pt) < 0.001) {
            for (int i = 0; i < numPoints; i++) {
                TatukGIS.NDK.TGIS_Point point = intersect.GetPoint(0, i);
                link.Shape.Insert(0, new TatukGIS.NDK.TGIS_Point(point.X, point.Y));
            }
            return;
        }
        for (int i = 0; i < numPoints; i++) {
            TatukGIS.NDK.TGIS_Point point = intersect.GetPoint(0, i);
            link.Shape.Add(new TatukGIS.NDK.TGIS_Point(point.X, point.Y));
        }
    }

    /// <summary>
    /// Makes a reach with the same ids and names from one cut piece of a centerline. It copies the
    /// piece's points in stored order and computes fresh cumulative stations; the caller adds the
    /// transects.
    /// </summary>
    private HecRasImporter.Reach CreateSubReach(HecRasImporter.Reach reach, TatukGIS.NDK.TGIS_Shape intersect, TatukGIS.NDK.TGIS_Point pt) {
        int numPoints = intersect.GetNumPoints();
        TatukGIS.NDK.TGIS_Point point = intersect.GetPoint(0, 0);
        double distance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, pt);
        HecRasImporter.Reach subReach = new HecRasImporter.Reach();
        subReach.Centerline.Clear();
        subReach.ReachId = reach.ReachId;
        subReach.ReachName = reach.ReachName;
        subReach.RiverName = reach.RiverName;
        if (distance < 0.001) {
            for (int i = 0; i < numPoints; i++) {
                point = intersect.GetPoint(0, i);
                subReach.Centerline.Add(point);
            }
        }
        else {
            for (int i = 0; i < numPoints; i++) {
                point = intersect.GetPoint(0, i);
                subReach.Centerline.Add(point);
            }
        }
        subReach.ComputeStations();
        return subReach;
    }

    /// <summary>
    /// Finds the junctions at both ends of a reach by river and reach name, and the branch lengths
    /// that go with them. The first junction that lists the reach as a downstream branch is its
    /// upstream end, and the first that lists it as an upstream branch is its downstream end. When
    /// no downstream junction exists and the reach has transects, an outfall node is created at the
    /// centerline's first point from the first transect and added to nodes.
    /// </summary>
    private void FindEndJunctions(HecRasImporter.Reach reach, List<HecRasImporter.Junction> nodes, out HecRasImporter.Junction upstreamJunction, out double upstreamOffset, out HecRasImporter.Junction downstreamJunction, out double downstreamOffset, out string linkPrefix) {
        upstreamJunction = null;
        downstreamJunction = null;
        upstreamOffset = 0.0;
        downstreamOffset = 0.0;
        linkPrefix = "";
        if (this.junctions.Count > 0) {
            for (int i = 0; i < this.junctions.Count; i++) {
                for (int j = 0; j < this.junctions[i].DownstreamBranches.Count; j++) {
                    if (reach.MatchesBranch(this.junctions[i].DownstreamBranches[j])) {
                        upstreamJunction = this.junctions[i];
                        break;
                    }
                }
                if (upstreamJunction != null) {
                    break;
                }
            }
            // Type 2 upstream end: the reach's own branch length is the offset, and the link
            // prefix is "CD" plus its 1-based branch position, so the second Dn River branch gives
            // "CD2".
            if (upstreamJunction != null) {
                if (upstreamJunction.JunctionType == 2) {
                    for (int i = 0; i < upstreamJunction.DownstreamBranches.Count; i++) {
                        if (reach.MatchesBranch(upstreamJunction.DownstreamBranches[i])) {
                            upstreamOffset = upstreamJunction.DownstreamBranches[i].Station;
                            int number = i + 1;
                            linkPrefix = "CD" + number.ToString();
                            break;
                        }
                    }
                }
                else if (upstreamJunction.JunctionType == 1) {
                    upstreamOffset = upstreamJunction.DownstreamBranches[0].Station;
                    if (upstreamOffset <= 0.0) {
                        double smallest = double.MaxValue;
                        for (int i = 0; i < upstreamJunction.UpstreamBranches.Count; i++) {
                            double half = upstreamJunction.UpstreamBranches[i].Station / 2.0;
                            if (half < smallest) {
                                smallest = half;
                            }
                        }
                        upstreamOffset = smallest;
                    }
                }
            }
            for (int i = 0; i < this.junctions.Count; i++) {
                for (int j = 0; j < this.junctions[i].UpstreamBranches.Count; j++) {
                    if (reach.MatchesBranch(this.junctions[i].UpstreamBranches[j])) {
                        downstreamJunction = this.junctions[i];
                        break;
                    }
                }
                if (downstreamJunction != null) {
                    break;
                }
            }
            // Downstream end: type 1 uses the reach's own upstream-branch length, and type 2 uses
            // the first upstream branch's length.
            if (downstreamJunction != null) {
                if (downstreamJunction.JunctionType == 1) {
                    for (int i = 0; i < downstreamJunction.UpstreamBranches.Count; i++) {
                        if (reach.MatchesBranch(downstreamJunction.UpstreamBranches[i])) {
                            downstreamOffset = downstreamJunction.UpstreamBranches[i].Station;
                            break;
                        }
                    }
                }
                else if (downstreamJunction.JunctionType == 2) {
                    downstreamOffset = downstreamJunction.UpstreamBranches[0].Station;
                }
            }
        }
        if (reach.Transects.Count > 0) {
            HecRasImporter.Transect first = reach.Transects[0];
            if (downstreamJunction == null) {
                downstreamJunction = new HecRasImporter.Junction();
                downstreamJunction.junctionName = "J" + first.transectName;
                downstreamJunction.comment = first.description;
                downstreamJunction.MaxElevation = first.InvertRange;
                downstreamJunction.X = reach.Centerline[0].X;
                downstreamJunction.Y = reach.Centerline[0].Y;
                downstreamJunction.InvertElevation = first.MinInvert;
                nodes.Add(downstreamJunction);
                // The outfall's "J" name is replaced by a project-wide unique outfall id.
                downstreamJunction.junctionName = this.NextOutfallId();
            }
        }
    }

    /// <summary>
    /// Places one node per transect along the reach centerline and links the nodes with conduits,
    /// working up from the downstream end. One scale factor maps the channel lengths plus both end
    /// offsets onto the centerline's drawn length, and each node sits where the scaled centerline
    /// distance equals its cumulative channel distance. Each conduit's shape receives the
    /// centerline vertices between its two nodes. With an upstream junction, a final conduit joins
    /// it to the last transect node; otherwise the last node moves to the centerline end.
    /// </summary>
    private void BuildReachConduits(HecRasImporter.Reach reach, List<HecRasImporter.Conduit> links, List<HecRasImporter.Junction> nodes, HecRasImporter.Junction upstreamJunction, double upstreamOffset, HecRasImporter.Junction downstreamJunction, double downstreamOffset, string linkPrefix, bool calibrate, bool createNodes, bool isFirstLink, out HecRasImporter.Junction lastJunction) {
        int lastVertex = 0;
        double totalLength = upstreamOffset + downstreamOffset;
        for (int i = 0; i < reach.Transects.Count; i++) {
            totalLength += reach.Transects[i].ChannelLength;
        }
        // Example: channel lengths 100, 100 and 100 with no offsets on a centerline 150 long give
        // scale 2, so centerline vertices at 0, 50, 100 and 150 count as 0, 100, 200 and 300.
        double scale = totalLength / reach.StationDistances[reach.StationDistances.Count - 1];
        lastJunction = null;
        double distance = downstreamOffset;
        for (int i = 0; i < reach.Transects.Count; i++) {
            HecRasImporter.Transect transect = reach.Transects[i];
            distance += transect.ChannelLength;
            lastJunction = this.AddTransectJunction(nodes, reach, transect);
            HecRasImporter.Conduit conduit = this.AddConduit(links, reach, transect, lastJunction, downstreamJunction, calibrate, i == 0 && isFirstLink, downstreamOffset);
            if (createNodes) {
                this.AssignStructure(conduit, conduit.transect);
            }
            // upper walks forward to the first vertex whose scaled station is not below the node's
            // distance, and lower walks back to the last one not above it; equal indices mean the
            // node lies exactly on a vertex. In the example, the first node at distance 100 gives
            // upper = lower = 1 and sits on Centerline[1].
            int upper = lastVertex - 1;
            if (upper < 0) {
                upper = 0;
            }
            double position = scale * reach.StationDistances[upper];
            while (distance > position) {
                upper++;
                if (upper >= reach.StationDistances.Count) {
                    upper = reach.StationDistances.Count - 1;
                    break;
                }
                position = scale * reach.StationDistances[upper];
            }
            int lower = upper;
            position = scale * reach.StationDistances[upper];
            while (distance < position) {
                lower--;
                if (lower < 0) {
                    lower = 0;
                    break;
                }
                position = scale * reach.StationDistances[lower];
            }
            if (lower < 0) {
                lower = 0;
            }
            if (upper >= reach.StationDistances.Count) {
                upper = reach.StationDistances.Count - 1;
            }
            if (i == reach.Transects.Count - 1 && upstreamJunction == null && upper < reach.StationDistances.Count - 1) {
                upper = reach.StationDistances.Count - 1;
            }
            if (i == reach.Transects.Count - 1 && upstreamJunction == null) {
                int index = reach.StationDistances.Count - 1;
                lastJunction.X = reach.Centerline[index].X;
                lastJunction.Y = reach.Centerline[index].Y;
                upper = reach.Centerline.Count - 1;
                if (upper - lastVertex > 1) {
                    // The vertices strictly between the previous node and this one are pushed to
                    // the front of the shape, skipping vertex 0.
                    for (int j = (lastVertex < 1) ? 1 : lastVertex; j < upper; j++) {
                        conduit.Shape.Insert(0, reach.Centerline[j]);
                    }
                }
            }
            else if (lower == upper && upper != reach.StationDistances.Count - 1) {
                lastJunction.X = reach.Centerline[lower].X;
                lastJunction.Y = reach.Centerline[lower].Y;
                if (upper - lastVertex > 1) {
                    for (int j = (lastVertex < 1) ? 1 : lastVertex; j < upper; j++) {
                        conduit.Shape.Insert(0, reach.Centerline[j]);
                    }
                }
            }
            else {
                // Otherwise the node is interpolated on the centerline segment that ends at upper,
                // by the share of that segment's scaled length already covered.
                bool addVertices = upper - lastVertex >= 1;
                if (lastVertex == upper) {
                    lastVertex = upper - 1;
                }
                int previous = lower;
                if (previous != upper - 1) {
                    previous = upper - 1;
                }
                double along = distance - scale * reach.StationDistances[previous];
                double segment = scale * (reach.StationDistances[upper] - reach.StationDistances[previous]);
                // A zero-length segment, from duplicate vertices, puts the node at its start.
                if (segment == 0.0) {
                    lastJunction.X = reach.Centerline[previous].X;
                    lastJunction.Y = reach.Centerline[previous].Y;
                    lastVertex = lower;
                    addVertices = upper - lastVertex > 1;
                }
                else {
                    lastJunction.X = reach.Centerline[previous].X + along / segment * (reach.Centerline[upper].X - reach.Centerline[previous].X);
                    lastJunction.Y = reach.Centerline[previous].Y + along / segment * (reach.Centerline[upper].Y - reach.Centerline[previous].Y);
                }
                if (addVertices) {
                    for (int j = (lastVertex < 1) ? 1 : lastVertex; j < upper; j++) {
                        conduit.Shape.Insert(0, reach.Centerline[j]);
                    }
                }
            }
            // lastVertex only moves forward, so the next conduit's shape starts where this one
            // ended.
            if (upper > lastVertex) {
                lastVertex = upper;
            }
            downstreamJunction = lastJunction;
            if (i == reach.Transects.Count - 1 && upstreamJunction != null) {
                lastJunction = upstreamJunction;
                if (transect.InvertRange > upstreamJunction.MaxElevation) {
                    upstreamJunction.MaxElevation = transect.InvertRange;
                }
                conduit = this.AddConduit(links, reach, transect, lastJunction, downstreamJunction, calibrate, false, downstreamOffset);
                if (!string.IsNullOrEmpty(linkPrefix)) {
                    conduit.conduitName = linkPrefix + upstreamJunction.junctionName;
                }
                else {
                    conduit.conduitName = "C" + upstreamJunction.junctionName;
                }
                conduit.Length = upstreamOffset;
                if (conduit.Length <= 0.0) {
                    if (this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI) {
                        this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2747"), conduit.conduitName) + "\r\n");
                        conduit.Length = 5.0;
                    }
                    else {
                        this.log.AppendLine(string.Format(Localizer2.GetLocalizedString("2748"), conduit.conduitName) + "\r\n");
                        conduit.Length = 15.0;
                    }
                }
                // ratio converts the distance back to centerline units; the vertices from the
                // segment containing it to the end become the final conduit's shape.
                double ratio = distance / scale;
                int k = 1;
                while (k < reach.StationDistances.Count && (ratio <= reach.StationDistances[k - 1] || ratio > reach.StationDistances[k])) {
                    k++;
                }
                while (k < reach.Centerline.Count) {
                    conduit.Shape.Insert(0, reach.Centerline[k]);
                    k++;
                }
            }
        }
    }

    /// <summary>
    /// Data for a culvert or bridge: deck profile arrays of equal length, piers, culvert openings
    /// and the shape curves built later. For a split bridge, Subsections holds one Structure per
    /// opening part, each with its own curve.
    /// </summary>
    internal class Structure
    {
        internal HecRasImporter.Reach reach;

        internal string name;

        internal HecRasImporter.StructureKind Kind;

        internal string description;

        internal double[] DeckStations;

        internal double[] DeckLowElevations;

        internal double[] DeckHighElevations;

        /// <summary>
        /// Channel length of the upstream transect at the time the structure was read.
        /// </summary>
        internal double FlowLength;

        /// <summary>
        /// Total height of the polygon the shape curve was built from, rounded to 3 decimals; the
        /// curve's depths and widths are relative to it.
        /// </summary>
        internal double Height;

        internal PCSWMM.TCurve ShapeCurve;

        internal List<HecRasImporter.PierSkew> Piers;

        internal List<HecRasImporter.Structure> Subsections;

        /// <summary>
        /// Result of BuildHighChordTransect, set by ConvertReaches.
        /// </summary>
        internal HecRasImporter.Transect ExportTransect;

        /// <summary>
        /// Cross section that precedes the structure in the file; BuildHighChordTransect replaces
        /// it with HighChordTransect when one exists.
        /// </summary>
        internal HecRasImporter.Transect UpstreamTransect;

        internal HecRasImporter.Transect HighChordTransect;

        /// <summary>
        /// Set from AverageRoughness over the station range of the opening.
        /// </summary>
        internal double EffectiveWidth;

        /// <summary>
        /// Lowest elevation of the opening part; set only on subsections.
        /// </summary>
        internal double BaseElevation;

        /// <summary>
        /// Highest deck high elevation read for this structure.
        /// </summary>
        internal double MaxDeckElevation;

        internal List<HecRasImporter.Opening> Openings;

        internal Structure(string name, HecRasImporter.Reach reach) {
            this.reach = reach;
            this.name = name;
            this.Kind = HecRasImporter.StructureKind.Bridge;
            this.Openings = new List<HecRasImporter.Opening>();
            this.Piers = new List<HecRasImporter.PierSkew>();
            this.Subsections = new List<HecRasImporter.Structure>();
        }
    }

    /// <summary>
    /// One culvert opening; Barrels counts the identical openings merged into it.
    /// </summary>
    internal class Opening
    {

        internal double StartStation;

        internal double EndStation;

        internal int ShapeType;

        internal string ShapeCode;

        internal double Rise;

        internal double Span;

        internal double InvertElevation;

        internal int Barrels;

        internal double OpeningLength;

        internal double OpeningElevation;

        /// <summary>
        /// Two openings are the same when their station range, shape type, length and elevation
        /// match exactly. Rise, span, invert and barrel count are not compared, so openings that
        /// differ only in those still merge.
        /// </summary>
        internal bool IsSameOpening(HecRasImporter.Opening other)
        {
            if (this.StartStation != other.StartStation)
            {
                return false;
            }
            if (this.EndStation != other.EndStation)
            {
                return false;
            }
            if (this.ShapeType != other.ShapeType)
            {
                return false;
            }
            if (this.OpeningLength != other.OpeningLength)
            {
                return false;
            }
            if (this.OpeningElevation != other.OpeningElevation)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Pier data from a pier line: BuildBridgeShape cuts a strip centred on Skew that is
    /// PierStation wide.
    /// </summary>
    internal class PierSkew
    {

        internal double Skew;

        internal double PierStation;
    }

    /// <summary>
    /// One river reach: its centerline, stored with the file's last point first, the cumulative
    /// distances along it, and its cross sections sorted by river station.
    /// </summary>
    internal class Reach
    {

        internal string RiverName;

        internal string ReachName;

        internal string ReachId;

        internal List<TatukGIS.NDK.TGIS_Point> Centerline;

        /// <summary>
        /// StationDistances[i] is the cumulative length from Centerline[0] to Centerline[i]; its
        /// last entry equals TotalLength.
        /// </summary>
        internal List<double> StationDistances;

        internal List<HecRasImporter.Transect> Transects;

        internal double TotalLength;

        internal Reach()
        {
            this.Transects = new List<HecRasImporter.Transect>();
            this.Centerline = new List<TatukGIS.NDK.TGIS_Point>();
            this.StationDistances = new List<double>();
        }

        /// <summary>
        /// Points (0,0), (3,4) and (3,10) give 0, 5 and 11, with TotalLength 11; each step is
        /// rounded to 2 decimals before it is added.
        /// </summary>
        internal void ComputeStations()
        {
            this.StationDistances.Clear();
            this.StationDistances.Add(0.0);
            double total = 0.0;
            for (int i = 1; i < this.Centerline.Count; i++)
            {
                total += HecRasImporter.Distance(this.Centerline[i], this.Centerline[i - 1]);
                this.StationDistances.Add(total);
            }
            this.TotalLength = total;
        }

        /// <summary>
        /// Compares the river and reach names separately, trimmed and case-insensitive; ReachId is
        /// not used.
        /// </summary>
        internal bool MatchesBranch(HecRasImporter.ReachKey branch)
        {
            return AppHelpers.EqualsIgnoreCaseTrimmed(branch.RiverName, this.RiverName) && AppHelpers.EqualsIgnoreCaseTrimmed(branch.ReachName, this.ReachName);
        }

        /// <summary>
        /// The number after "=" is the point count. Points come two per line, and an odd count
        /// takes one more line with a single point: 5 points use two full lines for 4 points and a
        /// third line for the fifth. ln is left on the last coordinate line.
        /// </summary>
        internal void ParseCoordinates(string[] lines, ref int ln, ProgressCounter progress)
        {
            string text = lines[ln];
            int index = text.IndexOf("=");
            int count = AppHelpers.ToIntOrZero(text.Substring(index + 1));
            bool isEven = count % 2 == 0;
            this.Centerline.Clear();
            count /= 2;
            for (int i = 0; i < count; i++)
            {
                ln++;
                text = lines[ln];
                progress.Increment(0);
                this.AddCoordinatePair(text);
            }
            if (!isEven)
            {
                ln++;
                text = lines[ln];
                progress.Increment(0);
                double x = AppHelpers.ParseDoubleOrZero(text.Substring(0, 16));
                double y = AppHelpers.ParseDoubleOrZero(text.Substring(16));
                this.Centerline.Add(new TatukGIS.NDK.TGIS_Point(x, y));
            }
        }

        /// <summary>
        /// Four 16-character fields per line: x and y of one point, then x and y of the next; the
        /// last field takes the rest of the line.
        /// </summary>
        private void AddCoordinatePair(string line)
        {
            double x = AppHelpers.ParseDoubleOrZero(line.Substring(0, 16));
            double y = AppHelpers.ParseDoubleOrZero(line.Substring(16, 16));
            this.Centerline.Add(new TatukGIS.NDK.TGIS_Point(x, y));
            x = AppHelpers.ParseDoubleOrZero(line.Substring(32, 16));
            y = AppHelpers.ParseDoubleOrZero(line.Substring(48));
            this.Centerline.Add(new TatukGIS.NDK.TGIS_Point(x, y));
        }

        /// <summary>
        /// Exchange sort into ascending RiverStation; transects with equal stations may change
        /// order.
        /// </summary>
        internal void SortTransects()
        {
            for (int i = 0; i < this.Transects.Count - 1; i++)
            {
                for (int j = i + 1; j < this.Transects.Count; j++)
                {
                    if (this.Transects[i].RiverStation > this.Transects[j].RiverStation)
                    {
                        HecRasImporter.Transect swap = this.Transects[i];
                        this.Transects[i] = this.Transects[j];
                        this.Transects[j] = swap;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One cross section: the header values, the station/elevation profile, the optional cut-line
    /// vertices on the map, the bank stations, the flow subareas and the per-zone averages derived
    /// from them.
    /// </summary>
    internal class Transect
    {

        internal HecRasImporter.Reach reach;

        internal string transectName;

        internal double LeftFlowLength;

        internal double FarRightFlowLength;

        internal double RightFlowLength;

        internal double LeftBankStation;

        internal double RightBankStation;

        internal double ManningLeft;

        internal double ManningChannel;

        internal double ManningRight;

        internal double ChannelLength;

        /// <summary>
        /// Numeric value of the name field; SortTransects orders by it.
        /// </summary>
        internal double RiverStation;

        /// <summary>
        /// Lowest profile elevation, set by ComputeInverts.
        /// </summary>
        internal double MinInvert;

        /// <summary>
        /// Highest minus lowest profile elevation, rounded to 3 decimals.
        /// </summary>
        internal double InvertRange;

        internal string description;

        internal double[] Stations;

        internal double[] Elevations;

        /// <summary>
        /// Cut-line points on the map; splitting and offset measurement need at least two.
        /// </summary>
        internal List<TatukGIS.NDK.TGIS_Point> Vertices;

        internal HecRasImporter.Structure structure;

        /// <summary>
        /// Station/value pairs from the roughness block after ApplyManningValues filters them, in
        /// the order they were read.
        /// </summary>
        public List<HecRasImporter.ElevationPoint> FlowSubareas;

        /// <summary>
        /// Set by SplitReach when the cut line crosses the reach centerline exactly once.
        /// </summary>
        internal bool hasCrossing;

        internal TatukGIS.NDK.TGIS_Point CrossingPoint;

        internal long ShapeUid;

        internal Transect(HecRasImporter.Reach reach)
        {
            this.hasCrossing = false;
            this.reach = reach;
            this.FlowSubareas = new List<HecRasImporter.ElevationPoint>();
            this.Vertices = new List<TatukGIS.NDK.TGIS_Point>();
        }

        internal bool HasValidShape()
        {
            return this.Vertices != null && this.Vertices.Count >= 2;
        }

        /// <summary>
        /// Reads count vertices from the following lines, each made of two 16-character fields,
        /// with as many whole vertices as fit on a line, and leaves ln on the last line read. A
        /// vertex that throws while being read is logged and skipped without counting toward count.
        /// </summary>
        internal void ReadCoordinates(int count, string[] lines, ref int ln, StringBuilder sb, ProgressCounter progress)
        {
            if (count <= 0)
            {
                return;
            }
            int read = 0;
            this.Vertices.Clear();
            ln++;
            while (ln < lines.Length)
            {
                string text = lines[ln];
                progress.Increment(0);
                int pairs = text.Length / 16 / 2;
                for (int i = 0; i < pairs; i++)
                {
                    try
                    {
                        double x = AppHelpers.ParseDoubleOrZero(text.Substring(i * 32, 16));
                        double y = AppHelpers.ParseDoubleOrZero(text.Substring(i * 32 + 16, 16));
                        this.Vertices.Add(new TatukGIS.NDK.TGIS_Point(x, y));
                        if (++read >= count)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        sb.AppendLine(AppHelpers.GetExceptionDetails(ex));
                    }
                }
                if (read >= count)
                {
                    break;
                }
                ln++;
            }
        }

        /// <summary>
        /// Reads the section header after the type field. Tracing "= 1 ,100.5 ,50,60,70": the name
        /// and RiverStation come from "100.5", ManningLeft gets 50, ManningChannel gets the text
        /// after the next comma, 70, and ManningRight and ChannelLength get 60. A repeated name
        /// receives a suffix from MakeUniqueId and is recorded in sectionIds.
        /// </summary>
        internal void ParseHeader(string line, HecRasImporter importer, Dictionary<string, string> sectionIds)
        {
            line = importer.TextAfter(line, "=");
            line = importer.TextAfter(line, ",");
            string text = importer.TakeToken(ref line, ",");
            text = text.Trim();
            if (text.EndsWith("*"))
            {
                text = text.Substring(0, text.Length - 1);
            }
            this.RiverStation = AppHelpers.ParseDoubleOrZero(text);
            this.transectName = importer.MakeUniqueId(text, sectionIds);
            sectionIds.Add(this.transectName, text);
            text = importer.TakeToken(ref line, ",");
            this.ManningLeft = AppHelpers.ParseDoubleOrZero(text);
            text = importer.TextAfter(line, ",");
            this.ManningChannel = AppHelpers.ParseDoubleOrZero(text);
            text = importer.TakeToken(ref line, ",");
            this.ManningRight = AppHelpers.ParseDoubleOrZero(text);
            this.ChannelLength = this.ManningRight;
        }

        /// <summary>
        /// Reads count station/elevation pairs, 16 characters per pair split 8 and 8, continuing
        /// across lines until count is reached; ln stays on the last line read.
        /// </summary>
        internal void ParseStations(int count, string[] lines, ref int ln, ProgressCounter progress)
        {
            this.Stations = new double[count];
            this.Elevations = new double[count];
            int read = 0;
            ln++;
            while (ln < lines.Length)
            {
                string text = lines[ln];
                progress.Increment(0);
                if (read >= this.Elevations.Length)
                {
                    break;
                }
                int pairs = text.Length / 16;
                for (int i = 0; i < pairs; i++)
                {
                    if (read >= this.Elevations.Length)
                    {
                        break;
                    }
                    string value = text.Substring(i * 16, 8);
                    this.Stations[read] = AppHelpers.ParseDoubleOrZero(value);
                    value = text.Substring(i * 16 + 8, 8);
                    this.Elevations[read] = AppHelpers.ParseDoubleOrZero(value);
                    read++;
                }
                if (read >= this.Elevations.Length)
                {
                    break;
                }
                ln++;
            }
        }
    }

    /// <summary>
    /// A node that joins reaches, or a node built for a transect or an outfall. The branch lists
    /// hold the connected reaches with their lengths and interpolated inverts.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Name = {ID}")]
    internal class Junction
    {

        /// <summary>
        /// 1 when the junction has more than one upstream branch, 2 otherwise, and 0 when it was
        /// never set.
        /// </summary>
        internal int JunctionType;

        internal string junctionName;

        internal double X;

        internal double Y;

        internal string comment;

        internal double InvertElevation;

        internal double MaxElevation;

        internal List<HecRasImporter.ReachKey> UpstreamBranches;

        internal List<HecRasImporter.ReachKey> DownstreamBranches;

        /// <summary>
        /// Marks a junction that ComputeJunctionOffsets has already adjusted.
        /// </summary>
        internal bool visited;

        /// <summary>
        /// -99999 marks both elevations as not set; CreateNode checks for that value.
        /// </summary>
        internal Junction()
        {
            this.UpstreamBranches = new List<HecRasImporter.ReachKey>();
            this.DownstreamBranches = new List<HecRasImporter.ReachKey>();
            this.InvertElevation = -99999.0;
            this.MaxElevation = -99999.0;
            this.visited = false;
        }

        /// <summary>
        /// Mean of the branch elevations rounded to 3 decimals: 9.4 and 9.0 give 9.2. With no
        /// branches the invert is unchanged.
        /// </summary>
        internal void AverageDownstreamInvert()
        {
            if (this.DownstreamBranches.Count > 0)
            {
                double total = 0.0;
                for (int i = 0; i < this.DownstreamBranches.Count; i++)
                {
                    total += this.DownstreamBranches[i].Elevation;
                }
                this.InvertElevation = Math.Round(total / this.DownstreamBranches.Count, 3);
            }
        }

        internal void AverageUpstreamInvert()
        {
            if (this.UpstreamBranches.Count > 0)
            {
                double total = 0.0;
                for (int i = 0; i < this.UpstreamBranches.Count; i++)
                {
                    total += this.UpstreamBranches[i].Elevation;
                }
                this.InvertElevation = Math.Round(total / this.UpstreamBranches.Count, 3);
            }
        }

        /// <summary>
        /// Builds a node from the given property values, then overwrites the id, the comment slot
        /// and the position, and also the two elevation slots unless they still hold the sentinel.
        /// </summary>
        internal PCSWMM.TNode CreateNode(string[] properties)
        {
            PCSWMM.TNode tnode = new PCSWMM.TNode(4);
            AppHelpers.CopyStringArray(properties, tnode.Data);
            tnode.ID = this.junctionName;
            tnode.Data[3] = this.comment;
            tnode.X = this.X;
            tnode.Y = this.Y;
            if (this.InvertElevation != -99999.0)
            {
                tnode.Data[7] = this.InvertElevation.ToString();
            }
            if (this.MaxElevation != -99999.0)
            {
                tnode.Data[8] = this.MaxElevation.ToString();
            }
            return tnode;
        }
    }

    /// <summary>
    /// Link between two node names, with its length, inverts, optional offsets, map shape, and the
    /// transect and structure it was built from.
    /// </summary>
    internal class Conduit
    {

        internal string conduitName;

        internal string comment;

        internal string FromNode;

        internal string ToNode;

        internal string SourceTransect;

        /// <summary>
        /// River length in file units, or the 5/15 fallback when no positive length was found.
        /// </summary>
        internal double Length;

        internal double UpstreamOffset;

        internal double DownstreamOffset;

        internal double UpstreamInvert;

        internal double DownstreamInvert;

        /// <summary>
        /// Intermediate map points. BuildReachConduits inserts them at the front, so there they run
        /// from the FromNode end toward the ToNode end.
        /// </summary>
        internal List<TatukGIS.NDK.TGIS_Point> Shape;

        /// <summary>
        /// Set by AssignStructure only when the structure converted without error.
        /// </summary>
        internal HecRasImporter.Structure structure;

        /// <summary>
        /// Transect the conduit represents; for a bridge with a high chord section, that section.
        /// </summary>
        internal HecRasImporter.Transect transect;

        internal Conduit()
        {
            this.Shape = new List<TatukGIS.NDK.TGIS_Point>();
        }
    }

    /// <summary>
    /// A branch entry of a junction: river and reach names, plus the branch length (Station) and
    /// the interpolated invert (Elevation).
    /// </summary>
    public class ReachKey
    {

        internal string RiverName;

        internal string ReachName;

        /// <summary>
        /// Starts as the length read from the "Junc L&amp;A" lines; ComputeJunctionOffsets may
        /// rewrite it.
        /// </summary>
        public double Station;

        public double Elevation;

        /// <summary>
        /// Key "river,reach", the same form ComputeInverts builds for reaches; FindReach and
        /// ComputeJunctionOffsets compare it with ReachId.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public string ToKey()
        {
            return this.RiverName + "," + this.ReachName;
        }
    }

    /// <summary>
    /// Bridge is the default that the Structure constructor sets.
    /// </summary>
    internal enum StructureKind
    {

        Bridge,

        Culvert
    }

    /// <summary>
    /// Station/value pair; besides elevations, Elevation carries the second value of each roughness
    /// entry.
    /// </summary>
    public struct ElevationPoint
    {

        public double Station;

        public double Elevation;
    }
}
