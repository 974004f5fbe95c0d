using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class InputFileTests
{
    private const string Model = @"[TITLE]
Round trip of a small model

[OPTIONS]
FLOW_UNITS           CMS
INFILTRATION         HORTON
FLOW_ROUTING         KINWAVE
START_DATE           01/01/2020
START_TIME           00:00:00
END_DATE             01/01/2020
END_TIME             06:00:00
REPORT_STEP          00:15:00
WET_STEP             00:05:00
DRY_STEP             01:00:00
ROUTING_STEP         30

[RAINGAGES]
;;Name Format Interval SCF Source
RG1  INTENSITY 0:15 1.0 TIMESERIES TS1

[SUBCATCHMENTS]
S1  RG1  J1  4.5   55  120  0.8  0
S2  RG1  J2  2.25  30  80   1.2  0
S3  RG1  J2  1.5   10  60   2    0
S4  RG1  J1  3     70  90   0.5  0

[SUBAREAS]
S1  0.015  0.12  1.5  5  25  OUTLET
S2  0.013  0.2   2    6  10  PERVIOUS  40
S3  0.01   0.1   0.05 0.05 25 OUTLET
S4  0.01   0.1   0.05 0.05 25 OUTLET

[INFILTRATION]
S1  76  3.5  4.1  7  0
S2  70  4    3    6  0
S3  3.5  0.5   0.25 0  0  GREEN_AMPT
S4  80   0.5   7    0  0  CURVE_NUMBER

[JUNCTIONS]
J1  100   3    0    0    0
J2  98.5  2.5  0.1  0.5  10

[OUTFALLS]
O1  95  FREE  NO

[CONDUITS]
C1  J1  J2  120   0.013  0    0  0  0
C2  J2  O1  85.5  0.015  0.2  0  0  0

[XSECTIONS]
C1  CIRCULAR   0.6  0    0  0  1
C2  RECT_OPEN  1.2  0.8  0  0  2

[POLLUTANTS]
TSS  MG/L  0  0  0  0  NO  *  0  0  0

[LID_CONTROLS]
BC1  BC
BC1  SURFACE  6  0  0.1  1  5
BC1  SOIL  12  0.5  0.2  0.1  0.5  10  3.5
BC1  STORAGE  12  0.75  0.5  0
BC1  DRAIN  0.5  0.5  6  6  0  0
BC1  REMOVALS  TSS  85.5

[TIMESERIES]
TS1  01/01/2020  00:00  0
TS1  01/01/2020  01:00  12.5
TS1  01/01/2020  02:00  3

[COORDINATES]
J1  10  20
J2  30  20.5
O1  50  21
";

    [Fact]
    public void ModelReadAndWrittenBackKeepsSectionsObjectsAndValues()
    {
        Display.Ensure();
        AppContext.ModalMessages = false; // as the program's "-rn" start: messages are not modal, so a fault fails instead of waiting
        string folder = Path.Combine(Path.GetTempPath(), "inp-rt-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string source = Path.Combine(folder, "model.inp"), copy = Path.Combine(folder, "copy.inp");
        File.WriteAllText(source, Model);
        MainWindow.SetProgramFolder();
        var main = AppContext.MainForm ?? new FormMain(null);
        try
        {
            var reader = new ProjectInputReader(main);
            var errors = new StringBuilder();
            Assert.True(reader.LoadFile(source, errors), errors.ToString());
            Assert.Equal(string.Empty, errors.ToString());
            Assert.Empty(reader.errorMessages);
            Assert.True(new SwmmInputWriter(reader.Project(), SwmmVersions.SwmmVersion.SWMM5_2_4).ShouldSkipLine(copy));

            var expected = Sections(File.ReadAllLines(source));
            var actual = Sections(File.ReadAllLines(copy));
            foreach (var section in expected)
            {
                Assert.True(actual.ContainsKey(section.Key), "missing " + section.Key + "\n" + File.ReadAllText(copy));
                var names = new HashSet<string>(section.Value.Select(row => row[0]), StringComparer.OrdinalIgnoreCase);
                var written = actual[section.Key].Where(row => names.Contains(row[0])).ToList();
                Assert.True(section.Value.Count == written.Count, section.Key + " rows:\n" + File.ReadAllText(copy));
                for (int i = 0; i < written.Count; i++)
                {
                    string want = string.Join(" ", section.Value[i]), got = string.Join(" ", written[i]);
                    Assert.True(section.Value[i].Count <= written[i].Count, section.Key + ": " + want + " <> " + got);
                    for (int j = 0; j < section.Value[i].Count; j++)
                    {
                        Assert.True(Same(section.Value[i][j], written[i][j]), section.Key + ": " + want + " <> " + got);
                    }
                }
            }

            // Written where the culture writes decimal commas, the LID's pollutant removal keeps its decimal point.
            string german = Path.Combine(folder, "german.inp");
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try { Assert.True(new SwmmInputWriter(reader.Project(), SwmmVersions.SwmmVersion.SWMM5_2_4).ShouldSkipLine(german)); }
            finally { CultureInfo.CurrentCulture = culture; CultureInfo.DefaultThreadCurrentCulture = null; }
            var removals = Sections(File.ReadAllLines(german))["[LID_CONTROLS]"].Single(row => row.Count > 1 && row[1] == "REMOVALS");
            Assert.Equal(new[] { "BC1", "REMOVALS", "TSS", "85.5" }, removals);

            // Time series lines of several time/value pairs, after a date or with none, keep every pair.
            File.WriteAllText(source, Model.Replace("TS1  01/01/2020  02:00  3", "TS1  01/01/2020  02:00  3  03:00  4\nTS2  0:00 1  1:00 2"));
            reader = new ProjectInputReader(main);
            Assert.True(reader.LoadFile(source, errors), errors.ToString());
            var ts1 = (PCSWMM.TTimeseries)reader.Project().Lists[22]["TS1"];
            var ts2 = (PCSWMM.TTimeseries)reader.Project().Lists[22]["TS2"];
            Assert.Equal("0 12.5 3 4 | 01/01/2020 03:00", string.Join(" ", ts1.Values) + " | " + ts1.Dates[3] + " " + ts1.Times[3]);
            Assert.Equal("1 2 | 0:00 1:00 | ", string.Join(" ", ts2.Values) + " | " + string.Join(" ", ts2.Times) + " | " + string.Join("", ts2.Dates));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    private static Dictionary<string, List<List<string>>> Sections(string[] lines)
    {
        var sections = new Dictionary<string, List<List<string>>>(StringComparer.OrdinalIgnoreCase);
        List<List<string>> rows = null;
        foreach (string raw in lines)
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith(";")) continue;
            if (line.StartsWith("["))
            {
                sections[line.ToUpperInvariant()] = rows = new List<List<string>>();
                continue;
            }
            rows?.Add(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList());
        }
        return sections;
    }

    private static bool Same(string want, string got)
    {
        if (string.Equals(want, got, StringComparison.OrdinalIgnoreCase)) return true;
        if (double.TryParse(want, NumberStyles.Float, CultureInfo.InvariantCulture, out double a)
            && double.TryParse(got, NumberStyles.Float, CultureInfo.InvariantCulture, out double b))
        {
            return Math.Abs(a - b) <= 1e-9 * Math.Max(1, Math.Abs(a));
        }
        return TimeSpan.TryParse(want, CultureInfo.InvariantCulture, out TimeSpan t)
            && TimeSpan.TryParse(got, CultureInfo.InvariantCulture, out TimeSpan u) && t == u;
    }
}
