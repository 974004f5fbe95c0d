/*
 * Builds a DataTable that compares model projects side by side. Each row is one statistic, grouped
 * by a category text in the Type column, with one string column per scenario, a Show/Hide filter
 * column and, for exactly two scenarios, a percent-change column. BuildReport collects the
 * scenarios, lays out the columns and creates every row with "n/a" values. RefreshReport then
 * fills values from each project's input data and its report file, prunes empty sections and rows,
 * appends layer-object rows and computes percent changes. Cells are found by matching Name and
 * Type texts through SetCellValue, so the labels used when filling must equal the labels used when
 * the rows were created.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// One builder owns one ReportTable. Localized label arrays are built once in the constructor, and
/// BuildSections makes unit-formatted copies of them. sectionRows records the exact label list of
/// each section, and its length is that section's row span in the table. IsSectionEmpty and
/// RemoveSectionRows find rows by summing those spans, so table rows must stay in section order.
/// Every change to a section's rows must also be made in sectionRows.
/// </summary>
internal class SummaryTableBuilder
{
    internal const int IndexZero = 0;
    internal const int IndexOne = 1;
    internal const int IndexTwo = 2;
    internal const int IndexThree = 3;
    internal const string NotAvailable = "n/a";
    private const string ShowFlag = "Show";
    private const string HideFlag = "Hide";
    private const string FilterColumnName = "Filter";
    private const string RunoffQuantityHeader = "Runoff quantity continuity";
    private const string RunoffQualityHeader = "Runoff quality continuity";
    private const string GroundwaterHeader = "Groundwater continuity";
    private const string FlowRoutingHeader = "Flow routing continuity";
    private const string QualityRoutingHeader = "Quality routing continuity";
    private const string NameWithUnitFormat = "{0} ({1})";
    /// <summary>
    /// Cache of the 14 section category names, shared by all instances and filled on first use. The
    /// same strings are written into the Type column and later used to find rows, so they must not
    /// change between building a report and filling it.
    /// </summary>
    private static string[] categoryNames;
    /// <summary>
    /// Input-file option keywords, matched by index with optionDisplayNames; both arrays hold 17
    /// entries. GetOptionDisplayName compares without regard to case and returns the display name
    /// of the first hit, so for a keyword listed twice the earlier entry decides.
    /// </summary>
    private static readonly string[] optionKeywords = new string[17]
    {
      "HORTON",
      "GREEN_AMPT",
      "CURVE_NUMBER",
      "NONE",
      "STEADY",
      "KINWAVE",
      "DYNWAVE",
      "DEPTH",
      "ELEVATION",
      "YES",
      "NO",
      "NONE",
      "PARTIAL",
      "FULL",
      "FROUDE",
      "SLOPE",
      "BOTH"
    };
    /// <summary>
    /// Row labels of the options section, read by FillOptions in exactly this order through a
    /// running label index. InitializeUnits appends a unit-system caption to entry 12, so that text
    /// differs between SI and other projects.
    /// </summary>
    private readonly string[] optionLabels;
    private readonly string[] optionDisplayNames;
    private readonly string[] objectCountLabels;
    private readonly string[] parameterCountLabels;
    private readonly string[] inflowCountLabels;
    /// <summary>
    /// Subcatchment statistic labels, each with a {0} placeholder. BuildSections fills entries 0,
    /// 1, 5 and 6 with the length unit, 2 to 4 with the area unit, and entries from unitLabelStart
    /// onward with the depth unit. It does this on a clone, so the placeholders here survive for
    /// the next build.
    /// </summary>
    private readonly string[] subcatchmentLabels;
    private readonly string[] nodeLabels;
    /// <summary>
    /// Conduit statistic labels. BuildSections fills entries 8 to 10 with the length unit and 11
    /// and 12 with the slope unit. FillConduitStatistics writes them in this order, and the two
    /// slope rows come last.
    /// </summary>
    private readonly string[] conduitLabels;
    /// <summary>
    /// Labels of the shape-length section, one per cross-section shape with the length unit
    /// appended. RemoveEmptyShapeRows replaces this array with a shorter one after it drops rows
    /// that are zero in every scenario.
    /// </summary>
    private string[] shapeLengthLabels;
    /// <summary>
    /// Labels of the diameter section. Two labels come first (hence diameterLabelOffset), then one
    /// per standard diameter, then the "other" and "total" labels. RemoveEmptyDiameterRows may
    /// shorten this array.
    /// </summary>
    private string[] diameterLabels;
    private readonly string imperialDiameterFormat;
    private readonly string metricDiameterFormat;
    private readonly string otherDiameterFormat;
    private readonly string totalDiameterFormat;
    /// <summary>
    /// One label per labelled diameter plus two trailing slots for the "other" and "total" labels.
    /// InitializeUnits creates it for the project's unit system.
    /// </summary>
    private string[] diameterSizeLabels;
    private readonly string[] unusedObjectLabels;
    private readonly string[] runoffContinuityLabels;
    /// <summary>
    /// Text that starts each line of the runoff quantity block in the report file, matched by index
    /// with runoffContinuityLabels; BuildKeyMap turns the pair into a lookup from report text to
    /// label. Entry 10 stays empty until FillReportResults picks its text from the scenario's
    /// engine version number.
    /// </summary>
    private readonly string[] runoffContinuityKeys;
    private readonly string[] groundwaterContinuityLabels;
    private readonly string[] groundwaterContinuityKeys;
    private readonly string[] flowRoutingLabels;
    /// <summary>
    /// Report-line keys of the flow routing block, matched by index with flowRoutingLabels. Entry 6
    /// is set for each scenario in FillReportResults from the engine version number, before the key
    /// map is built.
    /// </summary>
    private readonly string[] flowRoutingKeys;
    /// <summary>
    /// Labels of the final section, one per result statistic, written in fixed order by
    /// FillReportResults and FillConduitSurcharge. Entries 1, 17 and 20 hold a placeholder that
    /// InitializeUnits fills with the unit-system name, editing whichever of the two arrays it
    /// chose in place.
    /// </summary>
    private readonly string[] imperialSummaryLabels;
    private readonly string[] metricSummaryLabels;
    private string[] statisticsLabels;
    /// <summary>
    /// Pollutant runoff labels. AppendPollutantUnits adds the mass-unit text to every entry except
    /// the last. Each per-pollutant section built by BuildSections is a clone of this array.
    /// </summary>
    private string[] pollutantRunoffLabels;
    private string[] pollutantRunoffKeys;
    private string[] pollutantRoutingLabels;
    private string[] pollutantRoutingKeys;
    /// <summary>
    /// Shape codes matched against a link's shape field, matched by index with the untrimmed shape
    /// labels. FillShapeLengths uses the index of the matching code to pick the label.
    /// </summary>
    private string[] shapeCodes;
    private string lengthUnit;
    private string slopeUnit;
    private string areaUnit;
    private string depthUnit;
    /// <summary>
    /// Counts for each label from the latest FillParameterCounts call, kept so the final total row
    /// can sum the entries before it. An entry stays zero when its object list was empty.
    /// </summary>
    private int[] categoryCounts;
    /// <summary>
    /// First subcatchment label index that takes the depth unit instead of a length or area unit.
    /// </summary>
    private int unitLabelStart;
    private readonly string pollutantRunoffTitle;
    private readonly string pollutantRoutingTitle;
    /// <summary>
    /// Number of labels in diameterLabels that come before the first per-diameter label.
    /// </summary>
    private int diameterLabelOffset;
    /// <summary>
    /// Columns: 0 is Number (int), 1 is Name, 2 is Type (the section category), then one string
    /// column per scenario from index 3. After those come Filter and, with exactly two scenarios, a
    /// percent-change column.
    /// </summary>
    internal DataTable ReportTable;
    /// <summary>
    /// Titles of the sections in table order. Each title is also the Type text of that section's
    /// rows. Matched by index with sectionRows.
    /// </summary>
    internal List<string> SectionTitles;
    /// <summary>
    /// Label list of each section, matched by index with SectionTitles. Its length is the number of
    /// table rows the section occupies, which IsSectionEmpty and RemoveSectionRows use to work out
    /// row offsets.
    /// </summary>
    private List<string[]> sectionRows;
    /// <summary>
    /// Keys of project list 26 at the last build, in enumeration order. Their count shifts the
    /// index of every section after the runoff quantity section.
    /// </summary>
    private List<string> pollutantNames;
    /// <summary>
    /// Standard diameters of the current unit system. FillConduitStatistics compares each circular
    /// conduit's diameter against them, element by element.
    /// </summary>
    private float[] pipeDiameters;
    /// <summary>
    /// Factor applied to subcatchment area before it is divided by width: 10000 for SI projects and
    /// 43560 otherwise.
    /// </summary>
    private double areaFactor;
    private FormMain formMain;
    private List<ProjectScenario> scenarios;
    /// <summary>
    /// Running value for the Number column. BuildSections resets it, and layer-object rows continue
    /// it so they are numbered after the section rows.
    /// </summary>
    private int rowNumber;
    /// <summary>
    /// With two scenarios, the table column holding the reference value of the percent change and
    /// the column compared against it. Both are chosen in BuildColumns.
    /// </summary>
    private int baseColumn;
    private int compareColumn;
    /// <summary>
    /// Index of the Filter column. Rows hold "Show", "Hide" or the initial "n/a". Only "Show" rows
    /// reach the tree, the text output and the database.
    /// </summary>
    private int filterColumn;
    /// <summary>
    /// Index of the percent-change column, or -1 when the report does not have exactly two
    /// scenarios.
    /// </summary>
    internal int PercentColumnIndex;
    /// <summary>
    /// Number of rows before the layer-object rows. AddLayerObject and AddLayerObjects start their
    /// cell search here.
    /// </summary>
    private int baseRowCount;
    internal bool HasTwoScenarios;
    /// <summary>
    /// Caches for each object type, indexed by Entry.Column and each filled on first use.
    /// layerFieldNames holds the layer field names that FillLayerObjectValues treats as input
    /// fields. fieldUnits holds the field units that BuildDisplayName appends to names.
    /// </summary>
    private Dictionary<string, string>[] layerFieldNames;
    private Dictionary<string, string>[] fieldUnits;

    /// <summary>
    /// Drops the cached category names, so the next GetCategoryNames call reads them from
    /// Localizer2 again. Rows already in a table keep the old texts, so fill steps matching on the
    /// new texts would not find those rows.
    /// </summary>
    internal static void ResetCategoryNames()
    {
        categoryNames = null;
    }

    /// <summary>
    /// Returns the 14 category names, building the array on first use. Going by how the code uses
    /// them: 0 holds optionLabels rows, 1 objectCountLabels, 2 parameterCountLabels, 3
    /// inflowCountLabels, 4 subcatchment rows, 5 node rows, 6 conduit rows, 7 shape lengths, 8
    /// diameters, 9 unused objects, 10 runoff continuity, 11 groundwater, 12 flow routing and 13
    /// result statistics.
    /// </summary>
    internal static string[] GetCategoryNames()
    {
        if (SummaryTableBuilder.categoryNames == null)
            SummaryTableBuilder.categoryNames = new string[14]
            {
        Localizer2.GetLocalizedName("215"),
        Localizer2.GetLocalizedName("1408"),
        Localizer2.GetLocalizedName("10053"),
        Localizer2.GetLocalizedName("346"),
        Localizer2.GetLocalizedName("1409"),
        Localizer2.GetLocalizedName("1410"),
        Localizer2.GetLocalizedName("1411"),
        Localizer2.GetLocalizedName("1412"),
        Localizer2.GetLocalizedName("1413"),
        Localizer2.GetLocalizedName("1414"),
        Localizer2.GetLocalizedName("1415"),
        Localizer2.GetLocalizedName("1416"),
        Localizer2.GetLocalizedName("1417"),
        Localizer2.GetLocalizedName("1418")
            };
        return SummaryTableBuilder.categoryNames;
    }

    /// <summary>
    /// Recreates the grid's columns to mirror ReportTable: column name, caption as header text and
    /// data type, in table order. A row's ItemArray can then be added to the grid directly.
    /// </summary>
    internal void FillGridColumns(DataGridView grid)
    {
        grid.Columns.Clear();
        int index;
        for (int index1 = 0; index1 < this.ReportTable.Columns.Count; ++index1)
        {
            index = grid.Columns.Add(this.ReportTable.Columns[index1].ColumnName, this.ReportTable.Columns[index1].Caption);
            // Setting ValueType to the table column's type keeps the Number column an integer in
            // the grid.
            grid.Columns[index].ValueType = this.ReportTable.Columns[index1].DataType;
        }
    }

    /// <summary>
    /// Returns the table columns shown as values: Name (index 1) and every scenario column from 3
    /// up to the Filter column. With two scenarios the Filter column is 5, which gives [1, 3, 4].
    /// The Number, Type, Filter and percent columns are left out.
    /// </summary>
    internal List<int> BuildColumnIndexList()
    {
        List<int> intList = new List<int>();
        intList.Add(1);
        for (int index = 3; index < this.filterColumn; ++index)
            intList.Add(index);
        return intList;
    }

    /// <summary>
    /// Shows every table row whose Type text equals the category exactly, in table order and
    /// whatever its Filter flag. The comparison is case-sensitive and does no trimming.
    /// </summary>
    internal void FillGridRowsByCategory(DataGridView grid, string category)
    {
        grid.Rows.Clear();
        for (int index = 0; index < this.ReportTable.Rows.Count; ++index)
        {
            if (this.ReportTable.Rows[index].ItemArray[2].ToString() == category)
                grid.Rows.Add(this.ReportTable.Rows[index].ItemArray);
        }
    }

    /// <summary>
    /// Shows the table rows named by a stored page cache, in the cache's entry order. An entry with
    /// no matching row is skipped.
    /// </summary>
    internal void FillGridRowsByFilter(DataGridView grid, string filterName)
    {
        grid.Rows.Clear();
        // A filter name not stored in dictionary_0 leaves the grid empty.
        if (!this.formMain.gclass1_0.dictionary_0.ContainsKey(filterName))
            return;
        PageCache cache;
        this.formMain.gclass1_0.dictionary_0.TryGetValue(filterName, out cache);
        for (int index1 = 0; index1 < cache.Entries.Count; ++index1)
        {
            string name;
            string type;
            // Indexed entries supply display text and formatted name, the same pair AddLayerObject
            // and AddLayerObjects write as Name and Type, so layer rows can be found. Other
            // entries use their stored value and key.
            if (cache.Entries[index1].IsIndexed)
            {
                name = cache.Entries[index1].GetDisplayText();
                type = cache.Entries[index1].GetFormattedName();
            }
            else
            {
                name = cache.Entries[index1].Value;
                type = cache.Entries[index1].Key;
            }
            // Finds the first row whose Type equals the type and whose Name starts with the name.
            // The prefix test lets a name match a label with a unit suffix, such as "X (u)" for
            // "X". Only the first hit is added.
            int index2 = 0;
            while (index2 < this.ReportTable.Rows.Count && (!(this.ReportTable.Rows[index2].ItemArray[2].ToString() == type) || !this.ReportTable.Rows[index2].ItemArray[1].ToString().StartsWith(name)))
                ++index2;
            if (index2 < this.ReportTable.Rows.Count)
                grid.Rows.Add(this.ReportTable.Rows[index2].ItemArray);
        }
    }

    internal int ScenarioCount()
    {
        return this.scenarios.Count;
    }

    /// <summary>
    /// Localizes every label array, then reads the open project's unit system. The label arrays
    /// must exist before InitializeUnits and AppendPollutantUnits run, because both edit some of
    /// them in place. formMain must be set first because both query its project, and a null project
    /// is handled as the non-SI case.
    /// </summary>
    internal SummaryTableBuilder()
    {
        this.pollutantRunoffTitle = Localizer2.GetLocalizedString("9075");
        this.pollutantRoutingTitle = Localizer2.GetLocalizedString("9076");
        this.optionLabels = new string[31]
        {
      Localizer2.GetLocalizedString("125"),
      Localizer2.GetLocalizedString("1419"),
      Localizer2.GetLocalizedString("1420"),
      Localizer2.GetLocalizedString("1421"),
      Localizer2.GetLocalizedString("1422"),
      Localizer2.GetLocalizedString("1423"),
      Localizer2.GetLocalizedString("1424"),
      Localizer2.GetLocalizedString("1425"),
      Localizer2.GetLocalizedString("126"),
      Localizer2.GetLocalizedString("1426"),
      Localizer2.GetLocalizedString("1427"),
      Localizer2.GetLocalizedString("1428"),
      Localizer2.GetLocalizedString("1429"),
      Localizer2.GetLocalizedString("1430"),
      Localizer2.GetLocalizedString("1431"),
      Localizer2.GetLocalizedString("2502") + string.Format(" ({0})", (object) Localizer2.GetLocalizedString("4296")),
      Localizer2.GetLocalizedString("4141") + Localizer2.GetLocalizedString("2965"),
      Localizer2.GetLocalizedString("1434"),
      Localizer2.GetLocalizedString("1435"),
      Localizer2.GetLocalizedString("1436"),
      Localizer2.GetLocalizedString("1437"),
      Localizer2.GetLocalizedString("1438"),
      Localizer2.GetLocalizedString("1439"),
      Localizer2.GetLocalizedString("1440"),
      Localizer2.GetLocalizedString("1441"),
      Localizer2.GetLocalizedString("1442"),
      Localizer2.GetLocalizedString("1443"),
      Localizer2.GetLocalizedString("1444"),
      Localizer2.GetLocalizedString("1445"),
      Localizer2.GetLocalizedString("1446"),
      Localizer2.GetLocalizedString("9874")
        };
        this.optionDisplayNames = new string[17]
        {
      Localizer2.GetLocalizedString("1447"),
      Localizer2.GetLocalizedString("3233"),
      Localizer2.GetLocalizedString("1449"),
      Localizer2.GetLocalizedString("202"),
      Localizer2.GetLocalizedString("1187"),
      Localizer2.GetLocalizedString("1189"),
      Localizer2.GetLocalizedString("1188"),
      Localizer2.GetLocalizedString("458"),
      Localizer2.GetLocalizedString("459"),
      Localizer2.GetLocalizedString("578"),
      Localizer2.GetLocalizedString("580"),
      Localizer2.GetLocalizedString("202"),
      Localizer2.GetLocalizedString("1450"),
      Localizer2.GetLocalizedString("1451"),
      Localizer2.GetLocalizedString("1452"),
      Localizer2.GetLocalizedString("1453"),
      Localizer2.GetLocalizedString("1454")
        };
        this.objectCountLabels = new string[29]
        {
      Localizer2.GetLocalizedString("271"),
      Localizer2.GetLocalizedString("135"),
      Localizer2.GetLocalizedString("272"),
      Localizer2.GetLocalizedString("1455"),
      Localizer2.GetLocalizedString("1456"),
      Localizer2.GetLocalizedString("1457"),
      Localizer2.GetLocalizedString("1458"),
      Localizer2.GetLocalizedString("1459"),
      Localizer2.GetLocalizedString("1460"),
      Localizer2.GetLocalizedString("1461"),
      Localizer2.GetLocalizedString("1462"),
      Localizer2.GetLocalizedString("1463"),
      Localizer2.GetLocalizedString("1464"),
      Localizer2.GetLocalizedString("1465"),
      Localizer2.GetLocalizedString("1466"),
      Localizer2.GetLocalizedString("287"),
      Localizer2.GetLocalizedString("1467"),
      Localizer2.GetLocalizedString("289"),
      Localizer2.GetLocalizedString("290"),
      FormCurve.LocalizedCurveKindNames()[0],
      FormCurve.LocalizedCurveKindNames()[1],
      FormCurve.LocalizedCurveKindNames()[2],
      FormCurve.LocalizedCurveKindNames()[3],
      FormCurve.LocalizedCurveKindNames()[4],
      FormCurve.LocalizedCurveKindNames()[5],
      FormCurve.LocalizedCurveKindNames()[6],
      FormCurve.LocalizedCurveKindNames()[7],
      Localizer2.GetLocalizedString("299"),
      Localizer2.GetLocalizedString("300")
        };
        this.parameterCountLabels = new string[18]
        {
      Localizer2.GetLocalizedString("135"),
      Localizer2.GetLocalizedString("1475"),
      Localizer2.GetLocalizedString("272"),
      Localizer2.GetLocalizedString("1455"),
      Localizer2.GetLocalizedString("1456"),
      Localizer2.GetLocalizedString("1457"),
      Localizer2.GetLocalizedString("1458"),
      Localizer2.GetLocalizedString("1459"),
      Localizer2.GetLocalizedString("1460"),
      Localizer2.GetLocalizedString("1461"),
      Localizer2.GetLocalizedString("1462"),
      Localizer2.GetLocalizedString("1463"),
      Localizer2.GetLocalizedString("1464"),
      Localizer2.GetLocalizedString("1465"),
      Localizer2.GetLocalizedString("1476"),
      Localizer2.GetLocalizedString("289"),
      Localizer2.GetLocalizedString("290"),
      Localizer2.GetLocalizedString("1477")
        };
        this.inflowCountLabels = new string[4]
        {
      Localizer2.GetLocalizedString("1478"),
      Localizer2.GetLocalizedString("1479"),
      Localizer2.GetLocalizedString("1480"),
      Localizer2.GetLocalizedString("1481")
        };
        this.subcatchmentLabels = new string[19]
        {
      Localizer2.GetLocalizedString("1482"),
      Localizer2.GetLocalizedString("1483"),
      Localizer2.GetLocalizedString("1484"),
      Localizer2.GetLocalizedString("1485"),
      Localizer2.GetLocalizedString("1486"),
      Localizer2.GetLocalizedString("1487"),
      Localizer2.GetLocalizedString("1488"),
      Localizer2.GetLocalizedString("1489"),
      Localizer2.GetLocalizedString("1490"),
      Localizer2.GetLocalizedString("1491"),
      Localizer2.GetLocalizedString("1492"),
      Localizer2.GetLocalizedString("1493"),
      Localizer2.GetLocalizedString("1494"),
      Localizer2.GetLocalizedString("1495"),
      Localizer2.GetLocalizedString("1496"),
      Localizer2.GetLocalizedString("1497"),
      Localizer2.GetLocalizedString("1498"),
      Localizer2.GetLocalizedString("1499"),
      Localizer2.GetLocalizedString("1500")
        };
        // Subcatchment labels from index 13 onward take the depth unit in BuildSections.
        this.unitLabelStart = 13;
        this.nodeLabels = new string[6]
        {
      Localizer2.GetLocalizedString("1501"),
      Localizer2.GetLocalizedString("1502"),
      Localizer2.GetLocalizedString("1503"),
      Localizer2.GetLocalizedString("1504"),
      Localizer2.GetLocalizedString("1505"),
      Localizer2.GetLocalizedString("1506")
        };
        this.conduitLabels = new string[13]
        {
      Localizer2.GetLocalizedString("1507"),
      Localizer2.GetLocalizedString("1508"),
      Localizer2.GetLocalizedString("1509"),
      Localizer2.GetLocalizedString("1510"),
      Localizer2.GetLocalizedString("1511"),
      Localizer2.GetLocalizedString("1512"),
      Localizer2.GetLocalizedString("1513"),
      Localizer2.GetLocalizedString("1514"),
      Localizer2.GetLocalizedString("1515"),
      Localizer2.GetLocalizedString("1516"),
      Localizer2.GetLocalizedString("1517"),
      Localizer2.GetLocalizedString("1518"),
      Localizer2.GetLocalizedString("1519")
        };
        // The diameter section starts with two labels before the per-diameter ones, so
        // per-diameter label i is diameterLabels[2 + i].
        this.diameterLabelOffset = 2;
        this.imperialDiameterFormat = Localizer2.GetLocalizedString("1522");
        this.metricDiameterFormat = Localizer2.GetLocalizedString("1523");
        this.otherDiameterFormat = Localizer2.GetLocalizedString("1524");
        this.totalDiameterFormat = Localizer2.GetLocalizedString("1525");
        this.unusedObjectLabels = new string[15]
        {
      Localizer2.GetLocalizedString("141"),
      Localizer2.GetLocalizedString("272"),
      Localizer2.GetLocalizedString("273"),
      Localizer2.GetLocalizedString("274"),
      Localizer2.GetLocalizedString("287"),
      FormCurve.LocalizedCurveKindNames()[0],
      FormCurve.LocalizedCurveKindNames()[1],
      FormCurve.LocalizedCurveKindNames()[2],
      FormCurve.LocalizedCurveKindNames()[3],
      FormCurve.LocalizedCurveKindNames()[4],
      FormCurve.LocalizedCurveKindNames()[5],
      FormCurve.LocalizedCurveKindNames()[6],
      FormCurve.LocalizedCurveKindNames()[7],
      Localizer2.GetLocalizedString("299"),
      Localizer2.GetLocalizedString("300")
        };
        this.runoffContinuityLabels = new string[12]
        {
      Localizer2.GetLocalizedString("9083"),
      Localizer2.GetLocalizedString("1526"),
      Localizer2.GetLocalizedString("1527"),
      Localizer2.GetLocalizedString("9084"),
      Localizer2.GetLocalizedString("1528"),
      Localizer2.GetLocalizedString("1529"),
      Localizer2.GetLocalizedString("1530"),
      Localizer2.GetLocalizedString("9085"),
      Localizer2.GetLocalizedString("1531"),
      Localizer2.GetLocalizedString("1532"),
      Localizer2.GetLocalizedString("1541"),
      Localizer2.GetLocalizedString("1534")
        };
        this.runoffContinuityKeys = new string[12]
        {
      "Initial LID Storage",
      "Initial snow cover",
      "Total precipitation",
      "Outfall Runon",
      "Evaporation loss",
      "Infiltration loss",
      "Surface runoff",
      "LID Drainage",
      "Snow removed",
      "Final snow cover",
      "",
      "Continuity error (%)"
        };
        this.groundwaterContinuityLabels = new string[8]
        {
      Localizer2.GetLocalizedString("1535"),
      AppConstants.ViewLabel,
      Localizer2.GetLocalizedString("1537"),
      Localizer2.GetLocalizedString("1538"),
      Localizer2.GetLocalizedString("1539"),
      Localizer2.GetLocalizedString("1540"),
      Localizer2.GetLocalizedString("1541"),
      Localizer2.GetLocalizedString("1534")
        };
        this.groundwaterContinuityKeys = new string[8]
        {
      "Initial storage",
      "Infiltration",
      "Upper zone ET",
      "Lower zone ET",
      "Deep percolation",
      "Groundwater flow",
      "Final storage",
      "Continuity error (%)"
        };
        this.flowRoutingLabels = new string[12]
        {
      Localizer2.GetLocalizedString("1542"),
      Localizer2.GetLocalizedString("1543"),
      Localizer2.GetLocalizedString("1544"),
      Localizer2.GetLocalizedString("1545"),
      Localizer2.GetLocalizedString("1546"),
      Localizer2.GetLocalizedString("1547"),
      Localizer2.GetLocalizedString("9086"),
      Localizer2.GetLocalizedString("1528"),
      Localizer2.GetLocalizedString("9087"),
      Localizer2.GetLocalizedString("1549"),
      Localizer2.GetLocalizedString("1550"),
      Localizer2.GetLocalizedString("1534")
        };
        this.flowRoutingKeys = new string[12]
        {
      "Dry weather inflow",
      "Wet weather inflow",
      "Groundwater inflow",
      "RDII inflow",
      "External inflow",
      "External outflow",
      "",
      "Evaporation loss",
      "Exfiltration Loss",
      "Initial stored volume",
      "Final stored volume",
      "Continuity error (%)"
        };
        this.imperialSummaryLabels = new string[26]
        {
      Localizer2.GetLocalizedString("1551"),
      Localizer2.GetLocalizedString("1552"),
      Localizer2.GetLocalizedString("1553"),
      Localizer2.GetLocalizedString("1554"),
      Localizer2.GetLocalizedString("1555"),
      Localizer2.GetLocalizedString("1557"),
      Localizer2.GetLocalizedString("1558"),
      Localizer2.GetLocalizedString("1559"),
      Localizer2.GetLocalizedString("1560"),
      Localizer2.GetLocalizedString("1561"),
      Localizer2.GetLocalizedString("1562"),
      Localizer2.GetLocalizedString("1563"),
      Localizer2.GetLocalizedString("1564"),
      Localizer2.GetLocalizedString("1565"),
      Localizer2.GetLocalizedString("1566"),
      Localizer2.GetLocalizedString("1567"),
      Localizer2.GetLocalizedString("1568"),
      Localizer2.GetLocalizedString("1569"),
      Localizer2.GetLocalizedString("1570"),
      Localizer2.GetLocalizedString("1571"),
      Localizer2.GetLocalizedString("1572"),
      Localizer2.GetLocalizedString("1573"),
      Localizer2.GetLocalizedString("1574"),
      Localizer2.GetLocalizedString("1575"),
      Localizer2.GetLocalizedString("1576"),
      Localizer2.GetLocalizedString("1577")
        };
        this.metricSummaryLabels = new string[26]
        {
      Localizer2.GetLocalizedString("1578"),
      Localizer2.GetLocalizedString("1552"),
      Localizer2.GetLocalizedString("1553"),
      Localizer2.GetLocalizedString("1579"),
      Localizer2.GetLocalizedString("1580"),
      Localizer2.GetLocalizedString("1581"),
      Localizer2.GetLocalizedString("1558"),
      Localizer2.GetLocalizedString("1559"),
      Localizer2.GetLocalizedString("1582"),
      Localizer2.GetLocalizedString("1583"),
      Localizer2.GetLocalizedString("1562"),
      Localizer2.GetLocalizedString("1563"),
      Localizer2.GetLocalizedString("1584"),
      Localizer2.GetLocalizedString("1585"),
      Localizer2.GetLocalizedString("1586"),
      Localizer2.GetLocalizedString("1567"),
      Localizer2.GetLocalizedString("1568"),
      Localizer2.GetLocalizedString("1569"),
      Localizer2.GetLocalizedString("1587"),
      Localizer2.GetLocalizedString("1588"),
      Localizer2.GetLocalizedString("1572"),
      Localizer2.GetLocalizedString("1589"),
      Localizer2.GetLocalizedString("1590"),
      Localizer2.GetLocalizedString("1575"),
      Localizer2.GetLocalizedString("1576"),
      Localizer2.GetLocalizedString("1577")
        };
        this.pollutantRunoffLabels = new string[9]
        {
      Localizer2.GetLocalizedString("1591"),
      Localizer2.GetLocalizedString("1592"),
      Localizer2.GetLocalizedString("1593"),
      Localizer2.GetLocalizedString("1594"),
      Localizer2.GetLocalizedString("1529"),
      Localizer2.GetLocalizedString("1595"),
      Localizer2.GetLocalizedString("1530"),
      Localizer2.GetLocalizedString("1596"),
      Localizer2.GetLocalizedString("1534")
        };
        this.pollutantRunoffKeys = new string[9]
        {
      "Initial buildup",
      "Surface buildup",
      "Wet deposition",
      "Sweeping removal",
      "Infiltration loss",
      "BMP removal",
      "Surface runoff",
      "Remaining buildup",
      "Continuity error (%)"
        };
        this.pollutantRoutingLabels = new string[13]
        {
      Localizer2.GetLocalizedString("1542"),
      Localizer2.GetLocalizedString("1543"),
      Localizer2.GetLocalizedString("1544"),
      Localizer2.GetLocalizedString("1545"),
      Localizer2.GetLocalizedString("1546"),
      Localizer2.GetLocalizedString("1597"),
      Localizer2.GetLocalizedString("1547"),
      Localizer2.GetLocalizedString("9086"),
      Localizer2.GetLocalizedString("9087"),
      Localizer2.GetLocalizedString("1598"),
      Localizer2.GetLocalizedString("1599"),
      Localizer2.GetLocalizedString("1600"),
      Localizer2.GetLocalizedString("1534")
        };
        this.pollutantRoutingKeys = new string[13]
        {
      "Dry weather inflow",
      "Wet weather inflow",
      "Groundwater inflow",
      "RDII inflow",
      "External inflow",
      "Internal flooding",
      "External outflow",
      "Flooding Loss",
      "Exfiltration Loss",
      "Mass reacted",
      "Initial stored mass",
      "Final stored mass",
      "Continuity error (%)"
        };
        this.formMain = AppContext.MainForm;
        this.layerFieldNames = new Dictionary<string, string>[AppConstants.ToolbarLabels().Length];
        this.fieldUnits = new Dictionary<string, string>[AppConstants.ToolbarLabels().Length];
        // The table is created once here and reused. BuildColumns clears its rows and columns on
        // every build.
        this.ReportTable = new DataTable();
        this.scenarios = new List<ProjectScenario>();
        this.InitializeUnits();
        this.AppendPollutantUnits();
    }

    /// <summary>
    /// Returns the entry's display text with its field unit appended. Units for one object type are
    /// loaded once into fieldUnits[entry.Column] through FieldCatalog and looked up by entry.Value.
    /// A unit "u" turns "Depth" into "Depth (u)". A unit that already ends in ")" is appended as it
    /// is, and a missing or empty unit leaves the text unchanged.
    /// </summary>
    internal string BuildDisplayName(Entry entry)
    {
        string @string = entry.GetDisplayText();
        if (this.fieldUnits[entry.Column] == null)
        {
            // The unit dictionary matches field names without regard to case.
            this.fieldUnits[entry.Column] = new Dictionary<string, string>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
            FieldCatalog.GetFieldUnits(entry.Column, ref this.fieldUnits[entry.Column]);
        }
        if (this.fieldUnits[entry.Column].ContainsKey(entry.Value))
        {
            string s;
            this.fieldUnits[entry.Column].TryGetValue(entry.Value, out s);
            if (!string.IsNullOrEmpty(s))
            {
                if (!s.EndsWith(")"))
                    s = " (" + s + ")";
                @string += s;
            }
        }
        return @string;
    }

    /// <summary>
    /// Appends the pollutant mass-unit text, chosen by unit system, to every pollutant runoff and
    /// routing label except the last. The last label pairs with the "Continuity error (%)" key and
    /// is a percentage.
    /// </summary>
    private void AppendPollutantUnits()
    {
        string str;
        if (this.formMain.GetProject() != null && this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
            str = Localizer2.GetLocalizedString("1610");
        else
            str = Localizer2.GetLocalizedString("1611");
        for (int index = 0; index < this.pollutantRunoffLabels.Length; ++index)
        {
            if (index < this.pollutantRunoffLabels.Length - 1)
                this.pollutantRunoffLabels[index] += str;
        }
        for (int index = 0; index < this.pollutantRoutingLabels.Length; ++index)
        {
            if (index < this.pollutantRoutingLabels.Length - 1)
                this.pollutantRoutingLabels[index] += str;
        }
    }

    /// <summary>
    /// Sets the unit texts, the summary label set, the standard diameter list and its labels, the
    /// area factor and a unit caption on optionLabels[12], all from the project's unit system. A
    /// missing project takes the non-SI branch. The method runs once per builder, so its in-place
    /// edits of optionLabels and statisticsLabels are not repeated.
    /// </summary>
    private void InitializeUnits()
    {
        int index;
        if (this.formMain.GetProject() != null && this.formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
        {
            this.lengthUnit = AppConstants.ApplyLabel;
            this.areaUnit = Localizer2.GetLocalizedString("7996");
            this.depthUnit = Localizer2.GetLocalizedString("1602");
            this.slopeUnit = Localizer2.GetLocalizedString("1603");
            this.statisticsLabels = this.metricSummaryLabels;
            this.pipeDiameters = FormPipeSizing.MetricDiameters;
            string format1 = this.metricDiameterFormat;
            // Two extra slots at the end receive the "other" and "total" labels after the branch.
            this.diameterSizeLabels = new string[this.pipeDiameters.Length + 2];
            for (index = 0; index < this.pipeDiameters.Length; ++index)
                this.diameterSizeLabels[index] = string.Format(format1, (object) this.lengthUnit, (object) this.pipeDiameters[index]);
            this.optionLabels[12] += AppConstants.ErrorCaption;
            this.areaFactor = 10000.0;
        }
        else
        {
            this.lengthUnit = AppConstants.CancelLabel;
            this.areaUnit = Localizer2.GetLocalizedString("7995");
            this.depthUnit = Localizer2.GetLocalizedString("1605");
            this.slopeUnit = this.lengthUnit + "/" + this.lengthUnit;
            this.statisticsLabels = this.imperialSummaryLabels;
            this.pipeDiameters = FormPipeSizing.ImperialDiameters;
            // In this branch the size labels are formatted from this integer list, one label per
            // value.
            int[] numArray = new int[21]
            {
        8,
        10,
        12,
        15,
        18,
        21,
        24,
        27,
        30,
        36,
        42,
        48,
        54,
        60,
        66,
        72,
        78,
        84,
        96,
        108,
        120
            };
            string format1 = this.imperialDiameterFormat;
            this.diameterSizeLabels = new string[numArray.Length + 2];
            for (index = 0; index < numArray.Length; ++index)
                this.diameterSizeLabels[index] = string.Format(format1, (object) this.lengthUnit, (object) numArray[index]);
            this.optionLabels[12] += AppConstants.ConfirmCaption;
            this.areaFactor = 43560.0;
        }
        // After either loop, index equals the number of diameters labelled, which is the first
        // extra slot. These two lines fill "other" and then "total".
        this.diameterSizeLabels[index++] = string.Format(this.otherDiameterFormat, (object) this.lengthUnit);
        this.diameterSizeLabels[index++] = string.Format(this.totalDiameterFormat, (object) this.lengthUnit);
        // With no open project the name is null, and string.Format writes a null argument as an
        // empty string.
        string str = this.formMain.GetProject()?.GetUnitSystemName();
        this.statisticsLabels[1] = string.Format(this.statisticsLabels[1], (object) str);
        this.statisticsLabels[17] = string.Format(this.statisticsLabels[17], (object) str);
        this.statisticsLabels[20] = string.Format(this.statisticsLabels[20], (object) str);
    }

    /// <summary>
    /// Rebuilds the tree list's columns from the ReportTable captions. Only the first column
    /// (Number) stays sortable, and the Filter column is hidden. Looking that column up by "Filter"
    /// works because BuildColumns gives it no separate caption, and a DataColumn caption defaults
    /// to its name.
    /// </summary>
    internal void FillTreeColumns(NTreeList treeList)
    {
        ((NTreeViewEx) treeList).Nodes.Clear();
        treeList.Columns.Clear();
        for (int index = 0; index < this.ReportTable.Columns.Count; ++index)
        {
            NTreeListColumn ntreeListColumn = new NTreeListColumn();
            ntreeListColumn.Name = this.ReportTable.Columns[index].Caption;
            ((NLightUIItem) ntreeListColumn.Header).Text = this.ReportTable.Columns[index].Caption;
            ((NLightUIItem) ntreeListColumn.Header).TooltipInfo.ContentText = this.ReportTable.Columns[index].Caption;
            if (index > 0)
                ntreeListColumn.Sortable = false;
            treeList.Columns.Add(ntreeListColumn);
        }
        treeList.Columns["Filter"].Visible = false;
    }

    /// <summary>
    /// Adds one tree node per row whose Filter value is "Show"; rows still holding the initial
    /// "n/a" or "Hide" are skipped. Subitems are bound to columns by index, so FillTreeColumns must
    /// have run on the same table layout.
    /// </summary>
    internal void FillTreeRows(NTreeList treeList)
    {
        treeList.UngroupAll();
        ((NTreeViewEx) treeList).Nodes.Clear();
        for (int index1 = 0; index1 < this.ReportTable.Rows.Count; ++index1)
        {
            if (!(this.ReportTable.Rows[index1].ItemArray[this.filterColumn].ToString() != "Show"))
            {
                NTreeListNode ntreeListNode = new NTreeListNode();
                for (int index2 = 0; index2 < this.ReportTable.Columns.Count; ++index2)
                {
                    if (index2 == 0)
                    {
                        NTreeListNodeNumericSubItem nodeNumericSubItem = new NTreeListNodeNumericSubItem();
                        // The first cell shows the row's current table index, not the stored
                        // Number value, so the numbering reflects any moves or removals.
                        nodeNumericSubItem.Value = new Decimal?((Decimal) index1);
                        ((NTreeListNodeSubItem) nodeNumericSubItem).Column = treeList.Columns[index2];
                        ntreeListNode.SubItems.Add((NTreeListNodeSubItem) nodeNumericSubItem);
                    }
                    else
                    {
                        NTreeListNodeStringSubItem nodeStringSubItem = new NTreeListNodeStringSubItem();
                        nodeStringSubItem.Text = this.ReportTable.Rows[index1].ItemArray[index2].ToString();
                        ((NTreeListNodeSubItem) nodeStringSubItem).Column = treeList.Columns[index2];
                        ntreeListNode.SubItems.Add((NTreeListNodeSubItem) nodeStringSubItem);
                    }
                }
                ((NTreeViewEx) treeList).Nodes.Add((NTreeNode) ntreeListNode);
            }
        }
    }

    /// <summary>
    /// Starts a new report. Scenarios must be collected first because BuildColumns adds one column
    /// per scenario. BuildSections needs the final column count to size each row's value array.
    /// </summary>
    internal void BuildReport(StringBuilder messages)
    {
        this.CollectScenarios(messages);
        this.BuildColumns();
        this.BuildSections();
    }

    /// <summary>
    /// Fills the rows created by BuildReport. Values must be written before the pruning steps
    /// inspect them. RemoveEmptySections must run while the fixed section indexes used in
    /// FillReportResults still hold. baseRowCount is recorded after pruning so layer-object rows
    /// start right after the remaining section rows, and percent changes run last so they also
    /// cover layer rows.
    /// </summary>
    internal void RefreshReport(SideBar sideBar = null)
    {
        this.FillProjectStatistics();
        this.FillReportResults();
        this.RemoveEmptySections();
        this.RemoveEmptyShapeRows();
        this.RemoveEmptyDiameterRows();
        this.baseRowCount = this.ReportTable.Rows.Count;
        this.FillSideBar(sideBar);
        this.AddLayerObjects();
        if (!this.HasTwoScenarios)
            return;
        this.FillPercentChanges();
    }

    /// <summary>
    /// Lists the section titles and then FormSummary's table names as gallery items in the side
    /// bar's upper list. Does nothing without a side bar.
    /// </summary>
    private void FillSideBar(SideBar sideBar)
    {
        if (sideBar == null)
            return;
        // The upper list is cleared first, so repeated refreshes do not stack items.
        sideBar.GetUpList().Items.Clear();
        this.AddGalleryItems(sideBar, this.SectionTitles.ToArray());
        string[] smethod0 = FormSummary.BuildTableNames();
        this.AddGalleryItems(sideBar, smethod0);
    }

    private void AddGalleryItems(SideBar sideBar, string[] titles)
    {
        for (int index = 0; index < titles.Length; ++index)
        {
            NGalleryItem nGalleryItem = new NGalleryItem();
            ((Nevron.UI.NImageAndTextItem) nGalleryItem.Label).Text = titles[index];
            sideBar.GetUpList().Items.Add(nGalleryItem);
        }
    }

    /// <summary>
    /// Lays out the table columns for the collected scenarios. With exactly two scenarios it adds
    /// the percent column and chooses the base and compare columns. When the second scenario is the
    /// open project (its input path equals string_108), column 4 is the base and column 3 is
    /// compared; otherwise column 3 is the base.
    /// </summary>
    private void BuildColumns()
    {
        this.ReportTable.Rows.Clear();
        this.ReportTable.Columns.Clear();
        this.ReportTable.Columns.Add("Number", typeof (int));
        this.ReportTable.Columns.Add("Name", typeof (string));
        this.ReportTable.Columns.Add("Type", typeof (string));
        this.AddScenarioColumns();
        this.ReportTable.Columns.Add("Filter", typeof (string));
        // Filter sits right after the scenario columns. With two scenarios it is column 5 and the
        // percent column is 6.
        this.filterColumn = this.ReportTable.Columns.Count - 1;
        this.HasTwoScenarios = false;
        this.PercentColumnIndex = -1;
        // For any scenario count other than 2 the method stops here, leaving HasTwoScenarios false
        // and PercentColumnIndex at -1, so no percent changes are computed.
        if (this.scenarios.Count != 2)
            return;
        this.HasTwoScenarios = true;
        this.ReportTable.Columns.Add(Localizer2.GetLocalizedString("6625") + " (%)", typeof (string));
        this.PercentColumnIndex = this.ReportTable.Columns.Count - 1;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_108, this.scenarios[1].InputPath))
        {
            this.compareColumn = 3;
            this.baseColumn = 4;
        }
        else
        {
            this.baseColumn = 3;
            this.compareColumn = 4;
        }
    }

    /// <summary>
    /// Rebuilds the scenario list from the main form's scenario entries whose IsDirty flag is set.
    /// Any entry other than the open project's is loaded on demand and kept only if its unit-system
    /// text equals the open project's. A mismatch appends a message and clears the entry's flag, so
    /// later calls skip it too.
    /// </summary>
    private void CollectScenarios(StringBuilder messages)
    {
        string str = this.formMain.GetProject().GetUnitSystemText();
        this.scenarios.Clear();
        for (int index = 0; index < this.formMain.gclass1_0.list_0.Count; ++index)
        {
            if (this.formMain.gclass1_0.list_0[index].IsDirty)
            {
                // The entry whose input path equals string_108 is neither loaded nor unit-checked
                // here; it goes straight into the list.
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.list_0[index].InputPath, this.formMain.gclass1_0.string_108))
                {
                    if (this.formMain.gclass1_0.list_0[index].Project == null)
                    {
                        // A scenario file is loaded only once. The loaded project is stored on the
                        // entry and reused by FillProjectStatistics.
                        ProjectInputReader reader = new ProjectInputReader(this.formMain);
                        reader.LoadFile(this.formMain.gclass1_0.list_0[index].InputPath, null);
                        this.formMain.gclass1_0.list_0[index].Project = reader.Project();
                    }
                    string scenarioUnits = this.formMain.gclass1_0.list_0[index].Project.GetUnitSystemText();
                    // Unit-system texts are compared trimmed and without regard to case.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(scenarioUnits, str))
                    {
                        messages.AppendLine(string.Format(Localizer2.GetLocalizedString("764"), (object) this.formMain.gclass1_0.list_0[index].BaseName, (object) scenarioUnits, (object) str));
                        this.formMain.gclass1_0.list_0[index].IsDirty = false;
                        continue;
                    }
                }
                this.scenarios.Add(this.formMain.gclass1_0.list_0[index]);
            }
        }
    }

    /// <summary>
    /// Adds one string column per scenario, with the scenario's display name as caption. The open
    /// project's column is named "Current". Others are named "Scenario" plus their list position,
    /// for example "Scenario1".
    /// </summary>
    private void AddScenarioColumns()
    {
        for (int index = 0; index < this.scenarios.Count; ++index)
        {
            DataColumn dataColumn = new DataColumn();
            dataColumn.DataType = typeof (string);
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.scenarios[index].InputPath, this.formMain.gclass1_0.string_108))
                dataColumn.ColumnName = "Current";
            else
                dataColumn.ColumnName = "Scenario" + index.ToString();
            dataColumn.Caption = this.scenarios[index].DisplayName;
            this.ReportTable.Columns.Add(dataColumn);
        }
    }

    /// <summary>
    /// Defines the section list and creates every row. Ten fixed sections come first (indexes 0 to
    /// 9), then runoff quantity continuity at 10 and one pollutant runoff section per pollutant.
    /// Groundwater, flow routing, one pollutant routing section per pollutant and the result
    /// statistics follow. With 2 pollutants, groundwater is section 13 and flow routing is 14, the
    /// indexes FillReportResults computes.
    /// </summary>
    private void BuildSections()
    {
        if (this.SectionTitles == null)
            this.SectionTitles = new List<string>();
        else
            this.SectionTitles.Clear();
        if (this.sectionRows == null)
            this.sectionRows = new List<string[]>();
        else
            this.sectionRows.Clear();
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[0]);
        this.sectionRows.Add(this.optionLabels);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[1]);
        this.sectionRows.Add(this.objectCountLabels);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[2]);
        this.sectionRows.Add(this.parameterCountLabels);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[3]);
        this.sectionRows.Add(this.inflowCountLabels);
        // Labels are formatted on a clone so the {0} placeholders in subcatchmentLabels survive
        // for the next build.
        string[] strArray1 = (string[]) this.subcatchmentLabels.Clone();
        strArray1[0] = string.Format(strArray1[0], (object) this.lengthUnit);
        strArray1[1] = string.Format(strArray1[1], (object) this.lengthUnit);
        strArray1[2] = string.Format(strArray1[2], (object) this.areaUnit);
        strArray1[3] = string.Format(strArray1[3], (object) this.areaUnit);
        strArray1[4] = string.Format(strArray1[4], (object) this.areaUnit);
        strArray1[5] = string.Format(strArray1[5], (object) this.lengthUnit);
        strArray1[6] = string.Format(strArray1[6], (object) this.lengthUnit);
        for (int index = this.unitLabelStart; index < strArray1.Length; ++index)
            strArray1[index] = string.Format(strArray1[index], (object) this.depthUnit);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[4]);
        this.sectionRows.Add(strArray1);
        string[] strArray2 = (string[]) this.nodeLabels.Clone();
        for (int index = 0; index < strArray2.Length; ++index)
            strArray2[index] = string.Format(strArray2[index], (object) this.lengthUnit);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[5]);
        this.sectionRows.Add(strArray2);
        string[] strArray3 = (string[]) this.conduitLabels.Clone();
        for (int index = 8; index < 11; ++index)
            strArray3[index] = string.Format(strArray3[index], (object) this.lengthUnit);
        strArray3[11] = string.Format(strArray3[11], (object) this.slopeUnit);
        strArray3[12] = string.Format(strArray3[12], (object) this.slopeUnit);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[6]);
        this.sectionRows.Add(strArray3);
        // Shape codes and subtitles are read from FormXsect in the same order, so shapeCodes[i]
        // belongs to shapeLengthLabels[i] until the labels are trimmed.
        this.shapeCodes = new string[FormXsect.GetShapes().Length];
        string[] strArray4 = new string[FormXsect.GetShapes().Length];
        for (int index = 0; index < FormXsect.GetShapes().Length; ++index)
        {
            this.shapeCodes[index] = FormXsect.GetShapes()[index].values[0];
            strArray4[index] = FormXsect.GetShapes()[index].GetSubtitle();
        }
        // Each subtitle S becomes "S (u)", where u is the current length unit text.
        for (int index = 0; index < strArray4.Length; ++index)
            strArray4[index] = string.Format("{0} ({1})", (object) strArray4[index], (object) this.lengthUnit);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[7]);
        this.shapeLengthLabels = strArray4;
        this.sectionRows.Add(strArray4);
        // The diameter labels are the two formatted labels first, then the per-diameter, "other"
        // and "total" labels, which matches diameterLabelOffset.
        List<string> stringList = new List<string>();
        string[] strArray5 = new string[2]
        {
      Localizer2.GetLocalizedString("1520"),
      Localizer2.GetLocalizedString("1521")
        };
        for (int index = 0; index < strArray5.Length; ++index)
            strArray5[index] = string.Format(strArray5[index], (object) this.lengthUnit);
        stringList.AddRange((IEnumerable<string>) strArray5);
        stringList.AddRange((IEnumerable<string>) this.diameterSizeLabels);
        this.diameterLabels = stringList.ToArray();
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[8]);
        this.sectionRows.Add(this.diameterLabels);
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[9]);
        this.sectionRows.Add(this.unusedObjectLabels);
        string[] strArray6 = (string[]) this.runoffContinuityLabels.Clone();
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[10]);
        this.sectionRows.Add(strArray6);
        // Pollutant names are the keys of project list 26, the list CountPollutantParameters reads
        // as TPollutant objects. Each name gets its own runoff section and routing section, titled
        // "title: name".
        this.pollutantNames = new List<string>();
        foreach (string key in this.formMain.GetProject().Lists[26].Keys)
            this.pollutantNames.Add(key);
        if (this.pollutantNames.Count > 0)
        {
            for (int index = 0; index < this.pollutantNames.Count; ++index)
            {
                string[] strArray7 = (string[]) this.pollutantRunoffLabels.Clone();
                this.SectionTitles.Add(this.pollutantRunoffTitle + ": " + this.pollutantNames[index]);
                this.sectionRows.Add(strArray7);
            }
        }
        // The groundwater and flow routing sections are cloned per build, like the runoff one.
        // Unit suffixes added by ReadContinuitySection therefore change only this build's label
        // lists.
        string[] strArray8 = (string[]) this.groundwaterContinuityLabels.Clone();
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[11]);
        this.sectionRows.Add(strArray8);
        string[] strArray9 = (string[]) this.flowRoutingLabels.Clone();
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[12]);
        this.sectionRows.Add(strArray9);
        if (this.pollutantNames.Count > 0)
        {
            for (int index = 0; index < this.pollutantNames.Count; ++index)
            {
                string[] strArray7 = (string[]) this.pollutantRoutingLabels.Clone();
                this.SectionTitles.Add(this.pollutantRoutingTitle + ": " + this.pollutantNames[index]);
                this.sectionRows.Add(strArray7);
            }
        }
        // statisticsLabels is added without cloning because its {0} fields were already filled in
        // InitializeUnits.
        this.SectionTitles.Add(SummaryTableBuilder.GetCategoryNames()[13]);
        this.sectionRows.Add(this.statisticsLabels);
        // Rows are numbered from 1 across all sections, in section order.
        this.rowNumber = 0;
        for (int index = 0; index < this.SectionTitles.Count; ++index)
            this.AddSectionRows(this.sectionRows[index], this.SectionTitles[index]);
        this.baseRowCount = this.ReportTable.Rows.Count;
    }

    /// <summary>
    /// Appends one row per label, with the running number, the label as Name and the category as
    /// Type. Every other column, including Filter and the percent column, starts as "n/a", so new
    /// rows stay out of the Show-filtered views until a filter step marks them. One value array is
    /// reused because assigning DataRow.ItemArray copies the values into the row.
    /// </summary>
    private void AddSectionRows(string[] labels, string category)
    {
        object[] itemArray = new object[this.ReportTable.Columns.Count];
        for (int index = 3; index < itemArray.Length; ++index)
            itemArray[index] = (object) "n/a";
        for (int index = 0; index < labels.Length; ++index)
        {
            ++this.rowNumber;
            itemArray[0] = (object) this.rowNumber;
            itemArray[1] = (object) labels[index];
            itemArray[2] = (object) category;
            DataRow row = this.ReportTable.NewRow();
            row.ItemArray = itemArray;
            this.ReportTable.Rows.Add(row);
        }
    }

    /// <summary>
    /// Fills the input-data sections for each scenario, writing into column index + 3. The open
    /// project is taken live from the main form. Other scenarios reuse their loaded project or are
    /// loaded from their input file now. The progress bar steps once per scenario and closes after
    /// the loop.
    /// </summary>
    private void FillProjectStatistics()
    {
        this.formMain.SetProgressBar(Localizer2.GetLocalizedString("2776") + "...", this.scenarios.Count);
        for (int index = 0; index < this.scenarios.Count; ++index)
        {
            TProject project;
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_108, this.scenarios[index].InputPath))
            {
                project = this.formMain.GetProject();
                this.scenarios[index].Project = project;
            }
            else if (this.scenarios[index].Project != null)
            {
                project = this.scenarios[index].AsProject;
            }
            else
            {
                // A scenario without a loaded project is read from its input file. The result is
                // stored on the scenario so FillLayerObjectValues and later refreshes can reuse
                // it.
                ProjectInputReader reader = new ProjectInputReader(this.formMain);
                reader.LoadFile(this.scenarios[index].InputPath, null);
                project = reader.Project();
                this.scenarios[index].Project = project;
            }
            // Scenario i writes into column i + 3, the column AddScenarioColumns created for it.
            int column = index + 3;
            // The scenario's report path is passed on so FillOptions can read the routing time
            // steps from that report file.
            this.FillOptions(project, column, this.scenarios[index].gclass1_0.string_111);
            this.FillObjectCounts(project, column);
            this.FillParameterCounts(project, column);
            this.FillSubcatchmentStatistics(project, column);
            this.FillNodeStatistics(project, column);
            this.FillConduitStatistics(project, column);
            this.FillShapeLengths(project, column);
            this.FillUnusedObjectCounts(project, column);
            this.formMain.Step(index + 1);
        }
        this.formMain.CloseBar();
    }

    /// <summary>
    /// Resets the per-label counts and fills the parameter-count rows in label order. Each returned
    /// row is passed on as the next search start.
    /// </summary>
    private void FillParameterCounts(TProject project, int column)
    {
        this.categoryCounts = new int[this.parameterCountLabels.Length];
        int row = 0;
        for (int index = 0; index < this.parameterCountLabels.Length; ++index)
            row = this.FillParameterCount(project, column, index, row);
    }

    /// <summary>
    /// Counts the non-zero parameters of one object kind and writes the count to its row. A kind
    /// whose object list is empty writes nothing, so its row keeps "n/a" and its count stays 0.
    /// Case 17 writes the sum of every earlier count. Any exception is printed to the console, and
    /// the start row is returned unchanged.
    /// </summary>
    private int FillParameterCount(TProject project, int column, int labelIndex, int startRow)
    {
        int nextRow = startRow;
        try
        {
            switch (labelIndex)
            {
                case 0:
                    if (project.Lists[3].Count <= 0)
                        break;
                    int subcatchmentCount = this.CountSubcatchmentParameters(project);
                    this.categoryCounts[labelIndex] = subcatchmentCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], subcatchmentCount.ToString(), startRow);
                    break;
                case 1:
                    if (project.Lists[3].Count <= 0)
                        break;
                    int groundwaterCount = this.CountGroundwaterParameters(project);
                    this.categoryCounts[labelIndex] = groundwaterCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], groundwaterCount.ToString(), startRow);
                    break;
                case 2:
                    if (project.Lists[28].Count <= 0)
                        break;
                    int aquiferCount = this.CountAquiferParameters(project);
                    this.categoryCounts[labelIndex] = aquiferCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], aquiferCount.ToString(), startRow);
                    break;
                case 3:
                    if (project.Lists[31].Count <= 0)
                        break;
                    int snowpackCount = this.CountSnowpackParameters(project);
                    this.categoryCounts[labelIndex] = snowpackCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], snowpackCount.ToString(), startRow);
                    break;
                case 4:
                    if (project.Lists[25].Count <= 0)
                        break;
                    int hydrographCount = this.CountHydrographParameters(project);
                    this.categoryCounts[labelIndex] = hydrographCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], hydrographCount.ToString(), startRow);
                    break;
                case 5:
                    if (project.Lists[4].Count <= 0)
                        break;
                    int junctionCount = this.CountJunctionParameters(project);
                    this.categoryCounts[labelIndex] = junctionCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], junctionCount.ToString(), startRow);
                    break;
                case 6:
                    if (project.Lists[5].Count <= 0)
                        break;
                    int outfallCount = this.CountOutfallParameters(project);
                    this.categoryCounts[labelIndex] = outfallCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], outfallCount.ToString(), startRow);
                    break;
                case 7:
                    if (project.Lists[6].Count <= 0)
                        break;
                    int dividerCount = this.CountDividerParameters(project);
                    this.categoryCounts[labelIndex] = dividerCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], dividerCount.ToString(), startRow);
                    break;
                case 8:
                    if (project.Lists[7].Count <= 0)
                        break;
                    int storageCount = this.CountStorageParameters(project);
                    this.categoryCounts[labelIndex] = storageCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], storageCount.ToString(), startRow);
                    break;
                case 9:
                    if (project.Lists[8].Count <= 0)
                        break;
                    int conduitCount = this.CountConduitParameters(project);
                    this.categoryCounts[labelIndex] = conduitCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], conduitCount.ToString(), startRow);
                    break;
                case 10:
                    if (project.Lists[9].Count <= 0)
                        break;
                    int pumpCount = this.CountPumpParameters(project);
                    this.categoryCounts[labelIndex] = pumpCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], pumpCount.ToString(), startRow);
                    break;
                case 11:
                    if (project.Lists[10].Count <= 0)
                        break;
                    int orificeCount = this.CountOrificeParameters(project);
                    this.categoryCounts[labelIndex] = orificeCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], orificeCount.ToString(), startRow);
                    break;
                case 12:
                    if (project.Lists[11].Count <= 0)
                        break;
                    int weirCount = this.CountWeirParameters(project);
                    this.categoryCounts[labelIndex] = weirCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], weirCount.ToString(), startRow);
                    break;
                case 13:
                    if (project.Lists[12].Count <= 0)
                        break;
                    int outletCount = this.CountOutletParameters(project);
                    this.categoryCounts[labelIndex] = outletCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], outletCount.ToString(), startRow);
                    break;
                case 14:
                    if (project.Lists[24].Count <= 0)
                        break;
                    int transectCount = this.CountTransectParameters(project);
                    this.categoryCounts[labelIndex] = transectCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], transectCount.ToString(), startRow);
                    break;
                case 15:
                    if (project.Lists[26].Count <= 0)
                        break;
                    int pollutantCount = this.CountPollutantParameters(project);
                    this.categoryCounts[labelIndex] = pollutantCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], pollutantCount.ToString(), startRow);
                    break;
                case 16:
                    if (project.Lists[27].Count <= 0)
                        break;
                    int landuseCount = this.CountLanduseParameters(project);
                    this.categoryCounts[labelIndex] = landuseCount;
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], landuseCount.ToString(), startRow);
                    break;
                case 17:
                    // The last slot belongs to this total row itself, so the sum stops before it.
                    // With counts 5, 0 and 12 and every other slot 0, the total is 17.
                    int total = 0;
                    for (int index = 0; index < this.categoryCounts.Length - 1; ++index)
                        total += this.categoryCounts[index];
                    nextRow = this.SetCellValue(column, this.parameterCountLabels[labelIndex], SummaryTableBuilder.GetCategoryNames()[2], total.ToString(), startRow);
                    break;
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        return nextRow;
    }

    /// <summary>
    /// Returns a tab before each scenario's base name; for scenarios A and B that is a tab, A, a
    /// tab and B. It heads the unpadded lines of AppendReportText.
    /// </summary>
    internal string GetScenarioHeaderLine()
    {
        string str = "";
        for (int index = 0; index < this.scenarios.Count; ++index)
            str = str + "\t" + this.scenarios[index].BaseName;
        return str;
    }

    /// <summary>
    /// The same header padded to the widths AppendReportText uses: 30 spaces for the name column,
    /// then a tab and each base name padded to 20.
    /// </summary>
    internal string GetFormattedHeaderLine()
    {
        int nameWidth = 30;
        int valueWidth = 20;
        string str1 = AppHelpers.PadWithSpaces(nameWidth, "");
        for (int index = 0; index < this.scenarios.Count; ++index)
        {
            string str2 = str1;
            string str3 = AppHelpers.PadWithSpaces(valueWidth, this.scenarios[index].BaseName);
            str1 = str2 + "\t" + str3;
        }
        return str1;
    }

    /// <summary>
    /// Returns the base name at the index, or an empty string when the index is outside the
    /// scenario list.
    /// </summary>
    internal string GetScenarioName(int index)
    {
        if (index >= 0 && index < this.scenarios.Count)
            return this.scenarios[index].BaseName;
        return string.Empty;
    }

    /// <summary>
    /// Writes the object-count and inflow-count rows for one scenario. Nodes in lists 4 to 7 are
    /// scanned once to count the nodes that have dry-weather inflows, direct inflows, RDII and
    /// treatment. Subcatchments in list 3 are counted when they have groundwater. Each count row is
    /// searched for from the row after the previous one.
    /// </summary>
    private void FillObjectCounts(TProject project, int column)
    {
        int dryWeatherCount = 0;
        int directInflowCount = 0;
        int groundwaterCount = 0;
        int rdiiCount = 0;
        int treatmentCount = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[3])
        {
            // The pattern match skips entries of list 3 that are not TSubcatch instead of
            // throwing.
            if (keyValuePair.Value is TSubcatch tsubcatch && tsubcatch.HasGroundWater)
                ++groundwaterCount;
        }
        // Lists 4 to 7 are all read as TNode. FillNodeStatistics scans the same range.
        for (int index = 4; index <= 7; ++index)
        {
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[index])
            {
                TNode tnode = (TNode) keyValuePair.Value;
                if (tnode.DWInflow.Count > 0)
                    ++dryWeatherCount;
                if (tnode.DXInflow.Count > 0)
                    ++directInflowCount;
                if (tnode.HasRDII)
                    ++rdiiCount;
                if (tnode.Treatment.Count > 0)
                    ++treatmentCount;
            }
        }
        // PrepareForScript is called on the project before any count is written.
        project.PrepareForScript();
        string category = SummaryTableBuilder.GetCategoryNames()[1];
        // The first write starts at row 0 and each later write starts after the previous row. The
        // rows are therefore found in one forward pass when the labels are in table order.
        int row = this.SetCellValue(column, this.objectCountLabels[0], category, project.Lists[2].Count.ToString(), 0);
        row = this.SetCellValue(column, this.objectCountLabels[1], category, project.Lists[3].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[2], category, project.Lists[28].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[3], category, project.Lists[31].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[4], category, project.Lists[25].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[5], category, project.Lists[4].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[6], category, project.Lists[5].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[7], category, project.Lists[6].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[8], category, project.Lists[7].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[9], category, project.Lists[8].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[10], category, project.Lists[9].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[11], category, project.Lists[10].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[12], category, project.Lists[11].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[13], category, project.Lists[12].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[14], category, treatmentCount.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[15], category, project.Lists[24].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[16], category, project.Lists[29].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[17], category, project.Lists[26].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[18], category, project.Lists[27].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[19], category, project.Lists[14].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[20], category, project.Lists[15].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[21], category, project.Lists[16].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[22], category, project.Lists[17].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[23], category, project.Lists[18].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[24], category, project.Lists[19].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[25], category, project.Lists[20].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[26], category, project.Lists[21].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[27], category, project.Lists[22].Count.ToString(), row);
        row = this.SetCellValue(column, this.objectCountLabels[28], category, project.Lists[23].Count.ToString(), row);
        // The four inflow labels receive, in order, the direct-inflow, dry-weather, groundwater
        // and RDII counts.
        string inflowCategory = SummaryTableBuilder.GetCategoryNames()[3];
        row = this.SetCellValue(column, this.inflowCountLabels[0], inflowCategory, directInflowCount.ToString(), row);
        row = this.SetCellValue(column, this.inflowCountLabels[1], inflowCategory, dryWeatherCount.ToString(), row);
        row = this.SetCellValue(column, this.inflowCountLabels[2], inflowCategory, groundwaterCount.ToString(), row);
        this.SetCellValue(column, this.inflowCountLabels[3], inflowCategory, rdiiCount.ToString(), row);
    }

    /// <summary>
    /// Finds the largest and smallest subcatchment width, area, flow length and Data fields 9 to
    /// 14, and the total area, then writes them to the subcatchment rows. Nothing is written when
    /// list 3 is empty, so every row stays "n/a".
    /// </summary>
    private void FillSubcatchmentStatistics(TProject project, int column)
    {
        bool found = false;
        double maxArea = 0.0;
        // Minimums start at 1e8 and maximums at 0, so a maximum never reports a value below 0.
        double minArea = 100000000.0;
        double maxWidth = 0.0;
        double minWidth = 100000000.0;
        double totalArea = 0.0;
        double maxFlowLength = 0.0;
        double minFlowLength = 100000000.0;
        double maxSlope = 0.0;
        double minSlope = 100000000.0;
        double maxImperv = 0.0;
        double minImperv = 100000000.0;
        double maxImpervN = 0.0;
        double minImpervN = 100000000.0;
        double maxPervN = 0.0;
        double minPervN = 100000000.0;
        double maxImpervStorage = 0.0;
        double minImpervStorage = 100000000.0;
        double maxPervStorage = 0.0;
        double minPervStorage = 100000000.0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[3])
        {
            TSubcatch tsubcatch = (TSubcatch) keyValuePair.Value;
            double area = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[7]);
            double width = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[8]);
            totalArea += area;
            if (area > maxArea)
                maxArea = area;
            if (area < minArea)
                minArea = area;
            if (width > maxWidth)
                maxWidth = width;
            if (width < minWidth)
                minWidth = width;
            // Flow length is area times areaFactor divided by width, rounded to 4 places. An SI
            // subcatchment with area 2 and width 100 gives 2 × 10000 / 100 = 200.
            double value = Math.Round(area * this.areaFactor / width, 4);
            if (value > maxFlowLength)
                maxFlowLength = value;
            if (value < minFlowLength)
                minFlowLength = value;
            value = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[9]);
            if (value > maxSlope)
                maxSlope = value;
            if (value < minSlope)
                minSlope = value;
            value = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[10]);
            if (value > maxImperv)
                maxImperv = value;
            if (value < minImperv)
                minImperv = value;
            value = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[11]);
            if (value > maxImpervN)
                maxImpervN = value;
            if (value < minImpervN)
                minImpervN = value;
            value = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[12]);
            if (value > maxPervN)
                maxPervN = value;
            if (value < minPervN)
                minPervN = value;
            value = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[13]);
            if (value > maxImpervStorage)
                maxImpervStorage = value;
            if (value < minImpervStorage)
                minImpervStorage = value;
            value = AppHelpers.ParseDoubleOrZero(tsubcatch.Data[14]);
            if (value > maxPervStorage)
                maxPervStorage = value;
            if (value < minPervStorage)
                minPervStorage = value;
            found = true;
        }
        totalArea = Math.Round(totalArea, 4);
        int row = 0;
        int labelIndex = 0;
        string category = SummaryTableBuilder.GetCategoryNames()[4];
        if (!found)
            return;
        // Labels come from sectionRows[4], the unit-formatted copy. SetCellValue matches the Name
        // text of the rows BuildSections created, which the unformatted subcatchmentLabels would
        // not match.
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxWidth.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minWidth.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxArea.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minArea.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, totalArea.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxFlowLength.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minFlowLength.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxSlope.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minSlope.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxImperv.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minImperv.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxImpervN.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minImpervN.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxPervN.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minPervN.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxImpervStorage.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minImpervStorage.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, maxPervStorage.ToString(), row);
        this.SetCellValue(column, this.sectionRows[4][labelIndex++], category, minPervStorage.ToString(), row);
    }

    /// <summary>
    /// Hides every row, then shows the first row matching each cache entry: the same Type, and a
    /// Name starting with the entry's name. Returns how many entries found a row, so two entries
    /// hitting the same row count twice.
    /// </summary>
    internal int MarkInflowRows(PageCache cache)
    {
        int matchCount = 0;
        for (int index1 = 0; index1 < this.ReportTable.Rows.Count; ++index1)
        {
            object[] itemArray = this.ReportTable.Rows[index1].ItemArray;
            // ItemArray returns a copy, so the changed array is assigned back to store the flag.
            itemArray.SetValue((object) HideFlag, this.filterColumn);
            this.ReportTable.Rows[index1].ItemArray = itemArray;
        }
        for (int index2 = 0; index2 < cache.Entries.Count; ++index2)
        {
            string name;
            string type;
            if (cache.Entries[index2].IsIndexed)
            {
                name = cache.Entries[index2].GetDisplayText();
                type = cache.Entries[index2].GetFormattedName();
            }
            else
            {
                name = cache.Entries[index2].Value;
                type = cache.Entries[index2].Key;
            }
            int index3 = 0;
            while (index3 < this.ReportTable.Rows.Count && (!(this.ReportTable.Rows[index3].ItemArray[2].ToString() == type) || !this.ReportTable.Rows[index3].ItemArray[1].ToString().StartsWith(name)))
                ++index3;
            if (index3 >= this.ReportTable.Rows.Count)
                continue;
            object[] itemArray = this.ReportTable.Rows[index3].ItemArray;
            itemArray.SetValue((object) ShowFlag, this.filterColumn);
            this.ReportTable.Rows[index3].ItemArray = itemArray;
            ++matchCount;
        }
        return matchCount;
    }

    /// <summary>
    /// Appends one line per shown row of the category, compared trimmed and without regard to case.
    /// Each line is the Name, then a tab and each column from 3 onward except Filter, including the
    /// percent column when present. With padColumns the name is padded to 30 and each value to 20.
    /// includeHidden is false, so only "Show" rows are written.
    /// </summary>
    internal void AppendReportText(StringBuilder builder, string category, bool padColumns)
    {
        bool includeHidden = false;
        int nameWidth = 30;
        int valueWidth = 20;
        for (int index = 0; index < this.ReportTable.Rows.Count; ++index)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.ReportTable.Rows[index].ItemArray[2].ToString(), category) && (includeHidden || !(this.ReportTable.Rows[index].ItemArray[this.filterColumn].ToString() != "Show")))
            {
                string str1 = !padColumns ? this.ReportTable.Rows[index].ItemArray[1].ToString() : AppHelpers.PadWithSpaces(nameWidth, this.ReportTable.Rows[index].ItemArray[1].ToString());
                for (int index1 = 3; index1 < this.ReportTable.Columns.Count; ++index1)
                {
                    if (index1 != this.filterColumn)
                    {
                        if (padColumns)
                        {
                            string str2 = str1;
                            string str3 = AppHelpers.PadWithSpaces(valueWidth, this.ReportTable.Rows[index].ItemArray[index1].ToString());
                            str1 = str2 + "\t" + str3;
                        }
                        else
                            str1 = str1 + "\t" + this.ReportTable.Rows[index].ItemArray[index1].ToString();
                    }
                }
                builder.AppendLine(str1);
            }
        }
    }

    /// <summary>
    /// Writes the extremes of node fields for nodes in lists 4 to 7. Invert comes from Data[7] for
    /// every node; depth from Data[8] and rim (invert + depth) are taken for every list except 5. A
    /// node with invert 10 and depth 4 has rim 14. A row is written only when its extreme moved off
    /// its ±1e8 sentinel, so with nodes only in list 5 the rim and depth rows stay "n/a".
    /// </summary>
    private void FillNodeStatistics(TProject project, int column)
    {
        bool hasNodes = false;
        double maxRim = -100000000.0;
        double minRim = 100000000.0;
        double maxDepth = -100000000.0;
        double minDepth = 100000000.0;
        double maxInvert = -100000000.0;
        double minInvert = 100000000.0;
        for (int index = 4; index <= 7; ++index)
        {
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[index])
            {
                TNode tnode = (TNode) keyValuePair.Value;
                double invert = AppHelpers.ParseDoubleOrZero(tnode.Data[7]);
                if (invert > maxInvert)
                    maxInvert = invert;
                if (invert < minInvert)
                    minInvert = invert;
                if (index != 5)
                {
                    double depth = AppHelpers.ParseDoubleOrZero(tnode.Data[8]);
                    if (depth > maxDepth)
                        maxDepth = depth;
                    if (depth < minDepth)
                        minDepth = depth;
                    double rim = invert + depth;
                    if (rim > maxRim)
                        maxRim = rim;
                    if (rim < minRim)
                        minRim = rim;
                }
                hasNodes = true;
            }
        }
        int index1 = 0;
        if (hasNodes)
        {
            if (maxRim != -100000000.0)
                index1 = this.SetCellValue(column, this.sectionRows[5][0], SummaryTableBuilder.GetCategoryNames()[5], maxRim.ToString(), index1);
            if (minRim != 100000000.0)
                index1 = this.SetCellValue(column, this.sectionRows[5][1], SummaryTableBuilder.GetCategoryNames()[5], minRim.ToString(), index1);
            if (maxInvert != -100000000.0)
                index1 = this.SetCellValue(column, this.sectionRows[5][2], SummaryTableBuilder.GetCategoryNames()[5], maxInvert.ToString(), index1);
            if (minInvert != 100000000.0)
                index1 = this.SetCellValue(column, this.sectionRows[5][3], SummaryTableBuilder.GetCategoryNames()[5], minInvert.ToString(), index1);
            if (maxDepth != -100000000.0)
                index1 = this.SetCellValue(column, this.sectionRows[5][4], SummaryTableBuilder.GetCategoryNames()[5], maxDepth.ToString(), index1);
            if (minDepth != 100000000.0)
                this.SetCellValue(column, this.sectionRows[5][5], SummaryTableBuilder.GetCategoryNames()[5], minDepth.ToString(), index1);
        }
    }

    /// <summary>
    /// Scans list 8 for the extremes of roughness, losses, length and slope and for the total
    /// length. Circular links also give diameter extremes and the length per standard diameter.
    /// Conduit rows are written only if at least one qualifying link exists, and diameter rows only
    /// if one was circular.
    /// </summary>
    private void FillConduitStatistics(TProject project, int column)
    {
        bool found = false;
        // One slot per standard diameter, then the "other" slot at pipeDiameters.Length and the
        // "total" slot after it.
        double[] diameterLengths = new double[this.pipeDiameters.Length + 2];
        // Passed to TryGetConduitSlope to decide whether node inverts are added to the link
        // offsets.
        bool addInverts = project.IsSpecialOptionSet();
        bool hasCircular = false;
        double maxDiameter = 0.0;
        double minDiameter = 100000000.0;
        double maxLength = 0.0;
        double minLength = 100000000.0;
        double totalLength = 0.0;
        double maxRoughness = 0.0;
        double minRoughness = 100000000.0;
        double maxEntryLoss = 0.0;
        double minEntryLoss = 100000000.0;
        double maxExitLoss = 0.0;
        double minExitLoss = 100000000.0;
        double maxAverageLoss = 0.0;
        double minAverageLoss = 100000000.0;
        double maxSlope = 0.0;
        double minSlope = 100000000.0;
        for (int index = 0; index < diameterLengths.Length; ++index)
            diameterLengths[index] = 0.0;
        int otherIndex = this.pipeDiameters.Length;
        int totalIndex = otherIndex + 1;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[8])
        {
            TLink tlink = (TLink) keyValuePair.Value;
            // Entries of list 8 whose ObjType is not 8 are ignored for every statistic in this
            // method.
            if (tlink.ObjType != 8)
                continue;
            double length = AppHelpers.ParseDoubleOrZero(tlink.Data[5]);
            // Only links whose shape field is "Circular" in any case take part in the diameter
            // statistics. Every qualifying link counts for length, slope, roughness and loss
            // values.
            if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Data[16], "Circular"))
            {
                hasCircular = true;
                double diameter = AppHelpers.ParseDoubleOrZero(tlink.Data[17]);
                if (diameter > maxDiameter)
                    maxDiameter = diameter;
                if (diameter < minDiameter)
                    minDiameter = diameter;
                int index = 0;
                // The match is exact after the parsed diameter is narrowed to float. A parsed
                // diameter that does not round to the very same float value counts as "other".
                while (index < this.pipeDiameters.Length && (float) diameter != this.pipeDiameters[index])
                    ++index;
                if (index < this.pipeDiameters.Length)
                    diameterLengths[index] += length;
                else
                    diameterLengths[otherIndex] += length;
                diameterLengths[totalIndex] += length;
            }
            if (length > maxLength)
                maxLength = length;
            if (length < minLength)
                minLength = length;
            double value;
            // Slope extremes take only the links whose slope could be computed.
            if (this.TryGetConduitSlope(project, tlink, addInverts, out value))
            {
                if (value > maxSlope)
                    maxSlope = value;
                if (value < minSlope)
                    minSlope = value;
            }
            totalLength += length;
            value = AppHelpers.ParseDoubleOrZero(tlink.Data[6]);
            if (value > maxRoughness)
                maxRoughness = value;
            if (value < minRoughness)
                minRoughness = value;
            value = AppHelpers.ParseDoubleOrZero(tlink.Data[11]);
            if (value > maxEntryLoss)
                maxEntryLoss = value;
            if (value < minEntryLoss)
                minEntryLoss = value;
            value = AppHelpers.ParseDoubleOrZero(tlink.Data[12]);
            if (value > maxExitLoss)
                maxExitLoss = value;
            if (value < minExitLoss)
                minExitLoss = value;
            value = AppHelpers.ParseDoubleOrZero(tlink.Data[13]);
            if (value > maxAverageLoss)
                maxAverageLoss = value;
            if (value < minAverageLoss)
                minAverageLoss = value;
            found = true;
        }
        int labelIndex = 0;
        int row = 0;
        string category = SummaryTableBuilder.GetCategoryNames()[6];
        if (!found)
            return;
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, maxRoughness.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, minRoughness.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, maxEntryLoss.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, minEntryLoss.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, maxExitLoss.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, minExitLoss.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, maxAverageLoss.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, minAverageLoss.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, maxLength.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, minLength.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, totalLength.ToString(), row);
        // maxSlope starts at 0 and minSlope at 1e8, so this holds only when at least one slope was
        // computed. Otherwise both slope rows stay "n/a".
        if (maxSlope >= minSlope)
        {
            row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, maxSlope.ToString(), row);
            row = this.SetCellValue(column, this.sectionRows[6][labelIndex++], category, minSlope.ToString(), row);
        }
        if (!hasCircular)
            return;
        string diameterCategory = SummaryTableBuilder.GetCategoryNames()[8];
        // The diameter rows continue the search from the last conduit row, and SetCellValue wraps
        // round when a label lies earlier in the table.
        row = this.SetCellValue(column, this.sectionRows[8][0], diameterCategory, maxDiameter.ToString(), row);
        row = this.SetCellValue(column, this.sectionRows[8][1], diameterCategory, minDiameter.ToString(), row);
        // Per-diameter rows use diameterLabels shifted by diameterLabelOffset, and the "other" and
        // "total" rows use the two following positions.
        for (int index = 0; index < this.pipeDiameters.Length; ++index)
            row = this.SetCellValue(column, this.diameterLabels[this.diameterLabelOffset + index], diameterCategory, diameterLengths[index].ToString(), row);
        row = this.SetCellValue(column, this.diameterLabels[this.diameterLabelOffset + otherIndex], diameterCategory, diameterLengths[otherIndex].ToString(), row);
        this.SetCellValue(column, this.diameterLabels[this.diameterLabelOffset + totalIndex], diameterCategory, diameterLengths[totalIndex].ToString(), row);
    }

    /// <summary>
    /// Computes a link's slope as rise over horizontal run. Rise is the Node1 offset minus the
    /// Node2 offset, plus the difference of the node inverts when addInverts is set. Run is
    /// sqrt(length² − rise²), so the length is taken along the pipe. For example, length 100 and
    /// rise 6 give run sqrt(9964) ≈ 99.82 and slope 0.0601. Returns false when an end node is
    /// missing or anything throws.
    /// </summary>
    private bool TryGetConduitSlope(TProject project, TLink link, bool addInverts, out double slope)
    {
        slope = 0.0;
        double rise;
        double run;
        try
        {
            TNode node = project.FindNodeById(link.Node1);
            if (node == null)
                return false;
            double inletInvert = AppHelpers.ParseDoubleOrZero(node.Data[7]);
            node = project.FindNodeById(link.Node2);
            if (node == null)
                return false;
            double outletInvert = AppHelpers.ParseDoubleOrZero(node.Data[7]);
            double length = AppHelpers.ParseDoubleOrZero(link.Data[5]);
            double inletOffset = AppHelpers.ParseDoubleOrZero(link.Data[7]);
            double outletOffset = AppHelpers.ParseDoubleOrZero(link.Data[8]);
            // With addInverts, rise is (Node1 invert + offset) − (Node2 invert + offset). Inverts
            // 100 and 98 with zero offsets give a rise of 2.
            rise = !addInverts ? inletOffset - outletOffset : inletInvert + inletOffset - (outletInvert + outletOffset);
            run = length * length - rise * rise;
        }
        catch
        {
            slope = 0.0;
            return false;
        }
        // A rise whose size is at least the length leaves no horizontal run, so no slope is
        // reported.
        if (run <= 0.0)
            return false;
        slope = rise / Math.Sqrt(run);
        slope = Math.Round(slope, 4);
        return true;
    }

    /// <summary>
    /// Writes one unused-object count per object list, in unusedObjectLabels order. An empty list
    /// writes nothing but still advances the label index, so later counts stay under their own
    /// labels.
    /// </summary>
    private void FillUnusedObjectCounts(TProject project, int column)
    {
        int index1 = 0;
        int unusedGages = 0;
        int row = 0;
        string category = SummaryTableBuilder.GetCategoryNames()[9];
        if (project.Lists[2].Count > 0)
        {
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[2])
            {
                if (!FormRaingage.IsGageUsed(project, (TRaingage) keyValuePair.Value))
                    ++unusedGages;
            }
            row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedGages.ToString(), row);
        }
        else
            ++index1;
        if (project.Lists[28].Count > 0)
        {
            int unusedAquifers = 0;
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[28])
            {
                if (!FormAquifer.IsAquiferInUse(project, (TAquifer) keyValuePair.Value))
                    ++unusedAquifers;
            }
            row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedAquifers.ToString(), row);
        }
        else
            ++index1;
        if (project.Lists[31].Count > 0)
        {
            int unusedSnowpacks = 0;
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[31])
            {
                if (!FormSnowPack.IsPackUsed(project, (TSnowpack) keyValuePair.Value))
                    ++unusedSnowpacks;
            }
            row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedSnowpacks.ToString(), row);
        }
        else
            ++index1;
        if (project.Lists[25].Count > 0)
        {
            int unusedHydrographs = 0;
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[25])
            {
                if (!FormHydrograph.IsUsedByNodes(project, (THydrograph) keyValuePair.Value))
                    ++unusedHydrographs;
            }
            row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedHydrographs.ToString(), row);
        }
        else
            ++index1;
        if (project.Lists[24].Count > 0)
        {
            // A transect counts as unused when its ID is not a key returned by
            // FormTransect.CountTransectUses.
            Dictionary<string, int> transectRef = FormTransect.CountTransectUses(project);
            int unusedTransects = 0;
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[24])
            {
                if (!transectRef.ContainsKey(((TTransect) keyValuePair.Value).ID))
                    ++unusedTransects;
            }
            row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedTransects.ToString(), row);
        }
        else
            ++index1;
        // A curve in list 14 counts as used when its ID appears anywhere in the joined
        // control-rule text. As a plain substring search, an ID contained in a longer word also
        // counts as used. With no rules, every curve counts as unused.
        if (project.Lists[14].Count > 0)
        {
            int unusedRuleCurves = 0;
            if (project.ControlRules.Count > 0)
            {
                string str = "";
                for (int index2 = 0; index2 < project.ControlRules.Count; ++index2)
                    str = str + project.ControlRules[index2] + "\r\n";
                foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[14])
                {
                    if (str.IndexOf(((TCurve) keyValuePair.Value).ID) < 0)
                        ++unusedRuleCurves;
                }
            }
            else
                unusedRuleCurves = project.Lists[14].Count;
            row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedRuleCurves.ToString(), row);
        }
        else
            ++index1;
        // Lists 15 to 21 pair with the next seven labels, and FormCurve.IsCurveInUse checks each
        // curve against its list index.
        for (int index2 = 15; index2 <= 21; ++index2)
        {
            if (project.Lists[index2].Count > 0)
            {
                int unusedCurves = 0;
                foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[index2])
                {
                    if (!FormCurve.IsCurveInUse(project, index2, (TCurve) keyValuePair.Value))
                        ++unusedCurves;
                }
                row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedCurves.ToString(), row);
            }
            else
                ++index1;
        }
        if (project.Lists[22].Count > 0)
        {
            // A timeseries counts as unused when its ID is absent from the project's set of
            // referenced names.
            Dictionary<string, int> referencedNames = project.GetReferencedNames();
            int unusedTimeseries = 0;
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[22])
            {
                if (!referencedNames.ContainsKey(((TTimeseries) keyValuePair.Value).ID))
                    ++unusedTimeseries;
            }
            row = this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedTimeseries.ToString(), row);
        }
        else
            ++index1;
        if (project.Lists[23].Count <= 0)
            return;
        int unusedPatterns = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[23])
        {
            if (!FormPattern.IsPatternUsed(project, (TPattern) keyValuePair.Value))
                ++unusedPatterns;
        }
        this.SetCellValue(column, this.unusedObjectLabels[index1++], category, unusedPatterns.ToString(), row);
    }

    /// <summary>
    /// Writes the value into the given column of the row whose Name and Type equal label and
    /// category (trimmed, any case), and returns the row after it for the next search. The search
    /// runs from startRow to the end, then wraps to rows before startRow. When no row matches,
    /// nothing is written and startRow comes back unchanged. If rows 4, 5 and 6 hold A, B and C,
    /// writing B from startRow 6 wraps, writes row 5 and returns 6.
    /// </summary>
    private int SetCellValue(int column, string label, string category, string value, int startRow)
    {
        int index;
        for (index = startRow; index < this.ReportTable.Rows.Count && (!AppHelpers.EqualsIgnoreCaseTrimmed(label, this.ReportTable.Rows[index].ItemArray[1].ToString()) || !AppHelpers.EqualsIgnoreCaseTrimmed(category, this.ReportTable.Rows[index].ItemArray[2].ToString())); ++index)
        {
        }
        if (index >= this.ReportTable.Rows.Count)
        {
            for (index = 0; index < startRow && (!AppHelpers.EqualsIgnoreCaseTrimmed(label, this.ReportTable.Rows[index].ItemArray[1].ToString()) || !AppHelpers.EqualsIgnoreCaseTrimmed(category, this.ReportTable.Rows[index].ItemArray[2].ToString())); ++index)
            {
            }
            if (index < startRow)
            {
                this.ReportTable.Rows[index][column] = (object) value;
                startRow = index + 1;
                return startRow;
            }
        }
        else
        {
            this.ReportTable.Rows[index][column] = (object) value;
            startRow = index + 1;
        }
        return startRow;
    }

    /// <summary>
    /// Returns the display name for a known option keyword (trimmed, any case). Any other keyword
    /// is returned unchanged.
    /// </summary>
    private string GetOptionDisplayName(string keyword)
    {
        for (int index = 0; index < SummaryTableBuilder.optionKeywords.Length; ++index)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(keyword, SummaryTableBuilder.optionKeywords[index]))
                return this.optionDisplayNames[index];
        }
        return keyword;
    }

    /// <summary>
    /// Writes the options rows for one scenario, reading project.Options.Data fields in the order
    /// of optionLabels. When an optional row is not written, the label index is still advanced, so
    /// every later value stays under its own label.
    /// </summary>
    private void FillOptions(TProject project, int column, string reportPath)
    {
        string category = SummaryTableBuilder.GetCategoryNames()[0];
        int row = this.SetCellValue(column, this.optionLabels[0], category, project.Options.Data[0], 0);
        string value = this.GetOptionDisplayName(project.Options.Data[1]);
        row = this.SetCellValue(column, this.optionLabels[1], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[2]);
        row = this.SetCellValue(column, this.optionLabels[2], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[27]);
        row = this.SetCellValue(column, this.optionLabels[3], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[16]);
        row = this.SetCellValue(column, this.optionLabels[4], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[22]);
        row = this.SetCellValue(column, this.optionLabels[5], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[17]);
        row = this.SetCellValue(column, this.optionLabels[6], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[21]);
        row = this.SetCellValue(column, this.optionLabels[7], category, value, row);
        row = this.SetCellValue(column, this.optionLabels[8], category, project.Options.Data[26], row);
        // Labels 0 to 8 are written with fixed indexes, and from 9 onward the running labelIndex
        // takes over.
        int labelIndex = 9;
        // The switch row reads "On" when field 18 parses to an integer above 0. The next row shows
        // field 18's raw text.
        if (AppHelpers.ToIntOrZero(project.Options.Data[18]) > 0)
            value = "On";
        else
            value = "Off";
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[18], row);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[19], row);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[20], row);
        // Date and time fields are written raw first. If the text parses as a US date, the row is
        // rewritten with the formatted value. The --row moves the search start back onto the row
        // just written, because SetCellValue returned the row after it.
        value = project.Options.Data[3] + " " + project.Options.Data[4];
        row = this.SetCellValue(column, this.optionLabels[labelIndex], category, value, row);
        DateTime startTime;
        bool hasStart = false;
        if (AppHelpers.TryParseUsDateOut(value, out startTime))
        {
            --row;
            value = startTime.ToString("MMM-d-yyyy hh:mm:ss tt");
            row = this.SetCellValue(column, this.optionLabels[labelIndex], category, value, row);
            hasStart = true;
        }
        ++labelIndex;
        value = project.Options.Data[7] + " " + project.Options.Data[8];
        row = this.SetCellValue(column, this.optionLabels[labelIndex], category, value, row);
        DateTime endTime;
        bool hasEnd = false;
        if (AppHelpers.TryParseUsDateOut(value, out endTime))
        {
            --row;
            value = endTime.ToString("MMM-d-yyyy hh:mm:ss tt");
            row = this.SetCellValue(column, this.optionLabels[labelIndex], category, value, row);
            hasEnd = true;
        }
        ++labelIndex;
        // The duration in hours is written only if both start and end parsed; an end 30 hours
        // after the start writes 30.
        if (hasStart & hasEnd)
            row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, (endTime - startTime).TotalHours.ToString(), row);
        else
            ++labelIndex;
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[11], row);
        value = this.GetRainIntervalRange(project);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[12], row);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[13], row);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[14], row);
        value = project.Options.Data[15];
        double routingStep;
        // Field 15 is used as seconds when it is numeric. Otherwise it is read as a day fraction
        // and scaled by 24 × 60 × 60, so a fraction of 0.0005 becomes 43.2.
        if (!AppHelpers.TryParseDouble(value, out routingStep))
            routingStep = AppHelpers.ParseDayFraction(value) * 24.0 * 60.0 * 60.0;
        value = routingStep.ToString() ?? "";
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        // The minimum and average time steps come from the scenario's report file. If that file
        // cannot be read, their two labels are skipped.
        SwmmReportImporter importer = new SwmmReportImporter(this.formMain);
        if (importer.ReadRoutingTimeStep(reportPath))
        {
            row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, importer.minimumTimeStep.ToString(), row);
            row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, importer.averageTimeStep.ToString(), row);
        }
        else
            labelIndex += 2;
        // The remaining rows take field 28 raw, fields 29 to 33 through the keyword display names,
        // and a caption chosen by ReportAverage.
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, project.Options.Data[28], row);
        value = this.GetOptionDisplayName(project.Options.Data[29]);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[30]);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[31]);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[32]);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        value = this.GetOptionDisplayName(project.Options.Data[33]);
        row = this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
        // ReportAverage chooses between the same two shared captions that FillPercentChange
        // writes.
        value = project.Options.ReportAverage ? AppConstants.FooterLabel : AppConstants.NoteLabel;
        this.SetCellValue(column, this.optionLabels[labelIndex++], category, value, row);
    }

    /// <summary>
    /// Returns the rain interval range over the gages in list 2 that FormRaingage reports as used,
    /// as "min to max" or as one value. Intervals are compared with GetIntervalMinutes, while the
    /// texts shown come from each gage's Data[6], reformatted by FormatHours when numeric. Returns
    /// "n/a" without a project, without gages, or when no gage is in use.
    /// </summary>
    private string GetRainIntervalRange(TProject project)
    {
        string result = "n/a";
        int minInterval = 1000000;
        int maxInterval = 0;
        bool hasMax = false;
        bool hasMin = false;
        if (project != null && project.Lists[2].Count != 0)
        {
            string minText = NotAvailable;
            string maxText = NotAvailable;
            double hours;
            foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[2])
            {
                TRaingage raingage = (TRaingage) keyValuePair.Value;
                if (FormRaingage.IsGageUsed(project, raingage))
                {
                    int interval = FormRaingage.GetIntervalMinutes(raingage);
                    if (interval > maxInterval)
                    {
                        hasMax = true;
                        maxInterval = interval;
                        maxText = raingage.Data[6];
                    }
                    if (interval < minInterval)
                    {
                        hasMin = true;
                        minInterval = interval;
                        minText = raingage.Data[6];
                    }
                }
            }
            // Texts that are not numbers are shown unchanged.
            if (hasMax && AppHelpers.TryParseDouble(maxText, out hours))
                maxText = this.FormatHours(hours);
            if (hasMin && AppHelpers.TryParseDouble(minText, out hours))
                minText = this.FormatHours(hours);
            // When the largest interval equals the smallest, only one text is shown.
            if (hasMin & hasMax)
            {
                if (maxInterval > minInterval)
                    result = minText + " to " + maxText;
                else
                    result = maxText;
            }
            else if (hasMax)
                result = maxText;
            else if (hasMin)
                result = minText;
            return result;
        }
        return "n/a";
    }

    /// <summary>
    /// Removes every row whose Type equals the category exactly. The index steps back after each
    /// removal so the row that moved into the freed slot is checked too.
    /// </summary>
    internal void RemoveRowsWithSection(string category)
    {
        for (int index = 0; index < this.ReportTable.Rows.Count; ++index)
        {
            if (this.ReportTable.Rows[index].ItemArray[2].ToString() == category)
            {
                this.ReportTable.Rows.RemoveAt(index);
                --index;
            }
        }
    }

    /// <summary>
    /// Removes only the first row whose Type and Name both equal the given texts exactly.
    /// </summary>
    internal void RemoveRow(string category, string label)
    {
        int index1 = 0;
        while (index1 < this.ReportTable.Rows.Count && (!(this.ReportTable.Rows[index1].ItemArray[2].ToString() == category) || !(this.ReportTable.Rows[index1].ItemArray[1].ToString() == label)))
            ++index1;
        if (index1 < this.ReportTable.Rows.Count)
            this.ReportTable.Rows.RemoveAt(index1);
    }

    /// <summary>
    /// Formats decimal hours as hours and minutes, truncating both. For 1.25 the hours are 1 and
    /// the minutes 15, joined by a colon, with the minutes formatted by AppHelpers.FormatTwoDigits.
    /// </summary>
    private string FormatHours(double hours)
    {
        int wholeHours = (int) hours;
        string str = wholeHours.ToString();
        hours -= (double) wholeHours;
        hours *= 60.0;
        int minutes = (int) hours;
        return str + ":" + AppHelpers.FormatTwoDigits(minutes);
    }

    /// <summary>
    /// Copies one continuity block of a report file into a section. It finds the first line
    /// starting with header, skips the line after it, then reads lines until a blank one. Each
    /// line's key is its words up to the first token containing "..". keyMap turns the key into a
    /// label, and the line's last token goes into the first row of the section whose Name starts
    /// with that label. Errors are printed to the console.
    /// </summary>
    private void ReadContinuitySection(
        string reportPath,
        string header,
        int column,
        int sectionIndex,
        Dictionary<string, string> keyMap)
    {
        FileStream fileStream = (FileStream) null;
        StreamReader streamReader = (StreamReader) null;
        string unitText = null;
        try
        {
            fileStream = new FileStream(reportPath, FileMode.Open, FileAccess.Read);
            streamReader = AppHelpers.CreateStreamReader(fileStream);
            string str = streamReader.ReadLine();
            int startIndex = 0;
            bool headerFound = false;
            char[] chArray = new char[1]{ ' ' };
            string[] strArray1;
            for (; str != null; str = streamReader.ReadLine())
            {
                str = str.Trim();
                if (!headerFound)
                {
                    if (str.StartsWith(header, StringComparison.InvariantCultureIgnoreCase))
                    {
                        headerFound = true;
                        // Units are taken only when the file is the main form's report path
                        // (string_111), from the last word of the header line. "inches",
                        // "Mgallons" and "Mliters" are replaced by localized texts, as are "ltr"
                        // and "gal" when the word before them is "10^6".
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(reportPath, this.formMain.gclass1_0.string_111))
                        {
                            strArray1 = str.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
                            unitText = strArray1[strArray1.Length - 1].Trim();
                            if (AppHelpers.EqualsIgnoreCaseTrimmed(unitText, "inches"))
                                unitText = Localizer2.GetLocalizedString("1605");
                            else if (AppHelpers.EqualsIgnoreCaseTrimmed(unitText, "Mgallons"))
                                unitText = Localizer2.GetLocalizedString("1614");
                            else if (AppHelpers.EqualsIgnoreCaseTrimmed(unitText, "Mliters"))
                                unitText = Localizer2.GetLocalizedString("1615");
                            else if (AppHelpers.EqualsIgnoreCaseTrimmed(unitText, "ltr") && strArray1.Length - 2 > 0 && strArray1[strArray1.Length - 2] == "10^6")
                                unitText = Localizer2.GetLocalizedString("1615");
                            else if (AppHelpers.EqualsIgnoreCaseTrimmed(unitText, "gal") && strArray1.Length - 2 > 0 && strArray1[strArray1.Length - 2] == "10^6")
                                unitText = Localizer2.GetLocalizedString("1614");
                        }
                        // Reading here and again in the loop step skips the line right after the
                        // header.
                        str = streamReader.ReadLine();
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(str))
                        break;
                    strArray1 = str.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
                    string str2 = strArray1[0];
                    // For example, "Total precipitation ...... 1.234" splits into Total,
                    // precipitation, ...... and 1.234. The key is "Total precipitation", and
                    // "1.234" is the value written.
                    for (int index = 1; index < strArray1.Length && !strArray1[index].Contains(".."); ++index)
                        str2 = str2 + " " + strArray1[index];
                    // Report keys missing from the map are used as they are, so they match only a
                    // row whose label begins with the report text.
                    if (keyMap.ContainsKey(str2))
                        keyMap.TryGetValue(str2, out str2);
                    int index1;
                    // The StartsWith test lets a label without a unit suffix still find a row
                    // whose Name has had " (unit)" appended. The search starts after the last
                    // matched row and wraps to the rows before it.
                    for (index1 = startIndex; index1 < this.ReportTable.Rows.Count && (!this.ReportTable.Rows[index1].ItemArray[1].ToString().StartsWith(str2, StringComparison.InvariantCultureIgnoreCase) || !AppHelpers.EqualsIgnoreCaseTrimmed(this.ReportTable.Rows[index1].ItemArray[2].ToString(), this.SectionTitles[sectionIndex])); ++index1)
                    {
                    }
                    if (index1 >= this.ReportTable.Rows.Count)
                    {
                        for (index1 = 0; index1 < startIndex && (!this.ReportTable.Rows[index1].ItemArray[1].ToString().StartsWith(str2, StringComparison.InvariantCultureIgnoreCase) || !AppHelpers.EqualsIgnoreCaseTrimmed(this.ReportTable.Rows[index1].ItemArray[2].ToString(), this.SectionTitles[sectionIndex])); ++index1)
                        {
                        }
                        if (index1 < startIndex)
                        {
                            object[] itemArray = this.ReportTable.Rows[index1].ItemArray;
                            itemArray[column] = (object) strArray1[strArray1.Length - 1];
                            this.ReportTable.Rows[index1].ItemArray = itemArray;
                            startIndex = index1 + 1;
                        }
                    }
                    else
                    {
                        object[] itemArray = this.ReportTable.Rows[index1].ItemArray;
                        itemArray[column] = (object) strArray1[strArray1.Length - 1];
                        this.ReportTable.Rows[index1].ItemArray = itemArray;
                        startIndex = index1 + 1;
                    }
                }
            }
            // When a unit was found, every label of the section except the last gets " (unit)"
            // appended in sectionRows. The Name column of the matching rows is then rewritten from
            // the old label to the new one.
            if (!string.IsNullOrEmpty(unitText))
            {
                string[] strArray2 = (string[]) this.sectionRows[sectionIndex].Clone();
                for (int index = 0; index < this.sectionRows[sectionIndex].Length; ++index)
                {
                    if (index < this.sectionRows[sectionIndex].Length - 1)
                        this.sectionRows[sectionIndex][index] += " (" + unitText + ")";
                }
                // Renaming searches by the old label text, and each search starts after the
                // previously renamed row.
                int row = 0;
                for (int index = 0; index < strArray2.Length; ++index)
                    row = this.SetCellValue(1, strArray2[index], this.SectionTitles[sectionIndex], this.sectionRows[sectionIndex][index], row);
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        // The reader and stream are closed after the try block, so they are closed even when
        // reading failed.
        if (streamReader != null)
            streamReader.Close();
        if (fileStream == null)
            return;
        fileStream.Close();
    }

    /// <summary>
    /// Fills the continuity sections and the result statistics for each scenario whose report file
    /// exists, in column index + 3. Continuity blocks are read by header from the text file, and
    /// the statistics come from the tables SwmmReportImporter parses. Section indexes 10, 11 + n
    /// and 12 + n assume the layout BuildSections created with n pollutants, before any section
    /// removal.
    /// </summary>
    private void FillReportResults()
    {
        this.formMain.SetProgressBar(Localizer2.GetLocalizedString("1616"), this.scenarios.Count);
        for (int index1 = 0; index1 < this.scenarios.Count; ++index1)
        {
            int row = 0;
            // A scenario whose report file does not exist keeps "n/a" in all result rows.
            if (File.Exists(this.scenarios[index1].gclass1_0.string_111))
            {
                string reportPath = this.scenarios[index1].gclass1_0.string_111;
                int column = index1 + 3;
                double version = SwmmVersions.GetNumber(this.scenarios[index1].gclass1_0.tswmm_0);
                // The engine version number decides the report text used for continuity key 10.
                if (version > 51007.0)
                    this.runoffContinuityKeys[10] = "Final Storage";
                else
                    this.runoffContinuityKeys[10] = "Final Surface Storage";
                // The runoff key map pairs with sectionRows[10], the labels actually written for
                // this build.
                Dictionary<string, string> keyMap = this.BuildKeyMap(this.runoffContinuityKeys, this.sectionRows[10]);
                this.ReadContinuitySection(reportPath, RunoffQuantityHeader, column, 10, keyMap);
                if (this.pollutantNames.Count > 0)
                {
                    keyMap = this.BuildKeyMap(this.pollutantRunoffKeys, this.pollutantRunoffLabels);
                    // The pollutant maps pair with the base pollutant label arrays, which every
                    // per-pollutant section clones.
                    this.ReadPollutantContinuitySection(reportPath, this.pollutantRunoffTitle, RunoffQualityHeader, column, keyMap);
                }
                // Groundwater follows the n pollutant runoff sections, so with 3 pollutants it is
                // section 14.
                int sectionIndex = 11 + this.pollutantNames.Count;
                keyMap = this.BuildKeyMap(this.groundwaterContinuityKeys, this.sectionRows[sectionIndex]);
                this.ReadContinuitySection(reportPath, GroundwaterHeader, column, sectionIndex, keyMap);
                if (version > 51007.0)
                    this.flowRoutingKeys[6] = "Flooding Loss";
                else
                    this.flowRoutingKeys[6] = "Internal Outflow";
                sectionIndex = 12 + this.pollutantNames.Count;
                keyMap = this.BuildKeyMap(this.flowRoutingKeys, this.sectionRows[sectionIndex]);
                this.ReadContinuitySection(reportPath, FlowRoutingHeader, column, sectionIndex, keyMap);
                if (this.pollutantNames.Count > 0)
                {
                    keyMap = this.BuildKeyMap(this.pollutantRoutingKeys, this.pollutantRoutingLabels);
                    this.ReadPollutantContinuitySection(reportPath, this.pollutantRoutingTitle, QualityRoutingHeader, column, keyMap);
                }
                // ImportReport parses the whole report. The importer is kept on the scenario as
                // gclass173_0, which FillLayerObjectValues reads for fields that are not layer
                // fields.
                SwmmReportImporter importer = new SwmmReportImporter(this.formMain);
                importer.ImportReport(reportPath, false, false);
                int labelIndex = 0;
                this.scenarios[index1].gclass173_0 = importer;
                string category = SummaryTableBuilder.GetCategoryNames()[13];
                double value;
                // Each record group either writes its rows or advances labelIndex by the number of
                // rows it would have written (5, 9, 2, 4 and 3), so later statistics stay under
                // their own labels.
                if (importer.subcatchmentRecords.Count > 0)
                {
                    double maxField7 = 0.0;
                    double maxField8 = 0.0;
                    double maxField9 = 0.0;
                    double maxField0 = 0.0;
                    double minField0 = 100000000.0;
                    foreach (SwmmReportImporter.SubcatchmentRecord record in importer.subcatchmentRecords.Values)
                    {
                        value = AppHelpers.ParseDoubleOrZero(record.Values[7]);
                        if (value > maxField7)
                            maxField7 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[8]);
                        if (value > maxField8)
                            maxField8 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[9]);
                        if (value > maxField9)
                            maxField9 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[0]);
                        if (value > maxField0)
                            maxField0 = value;
                        if (value < minField0)
                            minField0 = value;
                    }
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField7.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField8.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField9.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField0.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, minField0.ToString(), row);
                }
                else
                    labelIndex += 5;
                if (importer.nodeRecords.Count > 0)
                {
                    int countField10 = 0;
                    int countField13 = 0;
                    double maxField1 = 0.0;
                    double maxField10 = 0.0;
                    double maxField11 = 0.0;
                    double minField12 = 100000000.0;
                    double maxField13 = 0.0;
                    double maxField15 = 0.0;
                    double maxField16 = 0.0;
                    foreach (SwmmReportImporter.NodeRecord record in importer.nodeRecords.Values)
                    {
                        value = AppHelpers.ParseDoubleOrZero(record.Values[1]);
                        if (value > maxField1)
                            maxField1 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[10]);
                        // Nodes with a positive field 10 are counted as well as maximized, and
                        // field 13 is handled the same way.
                        if (value > 0.0)
                            ++countField10;
                        if (value > maxField10)
                            maxField10 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[11]);
                        if (value > maxField11)
                            maxField11 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[12]);
                        if (value < minField12)
                            minField12 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[13]);
                        if (value > 0.0)
                            ++countField13;
                        if (value > maxField13)
                            maxField13 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[15]);
                        if (value > maxField15)
                            maxField15 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[16]);
                        if (value > maxField16)
                            maxField16 = value;
                    }
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField1.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, countField10.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField10.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField11.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, minField12.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, countField13.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField13.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField15.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField16.ToString(), row);
                }
                else
                    labelIndex += 9;
                if (importer.storageRecords.Count > 0)
                {
                    double maxField5 = 0.0;
                    double maxField6 = 0.0;
                    foreach (SwmmReportImporter.StorageRecord record in importer.storageRecords.Values)
                    {
                        value = AppHelpers.ParseDoubleOrZero(record.Values[5]);
                        if (value > maxField5)
                            maxField5 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[6]);
                        if (value > maxField6)
                            maxField6 = value;
                    }
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField5.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField6.ToString(), row);
                }
                else
                    labelIndex += 2;
                if (importer.outfallRecords.Count > 0)
                {
                    double maxField0 = 0.0;
                    double maxField2 = 0.0;
                    double maxField3 = 0.0;
                    foreach (SwmmReportImporter.OutfallRecord record in importer.outfallRecords.Values)
                    {
                        value = AppHelpers.ParseDoubleOrZero(record.Values[0]);
                        if (value > maxField0)
                            maxField0 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[2]);
                        if (value > maxField2)
                            maxField2 = value;
                        value = AppHelpers.ParseDoubleOrZero(record.Values[3]);
                        if (value > maxField3)
                            maxField3 = value;
                    }
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField0.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField2.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField3.ToString(), row);
                    // The system outfall row is written only when the importer found it, but its
                    // label is passed over either way.
                    if (importer.systemOutfall != null)
                        row = this.SetCellValue(column, this.statisticsLabels[labelIndex], category, importer.systemOutfall.Values[3], row);
                    ++labelIndex;
                }
                else
                    labelIndex += 4;
                if (importer.linkRecords.Count > 0)
                {
                    double maxField0 = 0.0;
                    double maxConduitValue = 0.0;
                    double minConduitValue = 100000000.0;
                    foreach (SwmmReportImporter.LinkRecord record in importer.linkRecords.Values)
                    {
                        value = AppHelpers.ParseDoubleOrZero(record.Values[0]);
                        if (value > maxField0)
                            maxField0 = value;
                        // Only CONDUIT and CHANNEL records feed the field-2 extremes. A leading
                        // ">" is dropped before parsing, so ">1.00" counts as 1.00, and an empty
                        // field counts as 0.
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(record.Type, "CONDUIT") || AppHelpers.EqualsIgnoreCaseTrimmed(record.Type, "CHANNEL"))
                        {
                            string s = record.Values[2];
                            if (string.IsNullOrEmpty(s))
                            {
                                value = 0.0;
                            }
                            else
                            {
                                if (s[0] == '>')
                                    s = s.Substring(1);
                                value = AppHelpers.ParseDoubleOrZero(s);
                            }
                            if (value > maxConduitValue)
                                maxConduitValue = value;
                            if (value < minConduitValue)
                                minConduitValue = value;
                        }
                    }
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField0.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxConduitValue.ToString(), row);
                    row = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, minConduitValue.ToString(), row);
                }
                else
                    labelIndex += 3;
                // FillConduitSurcharge writes the last three statistics rows, continuing from the
                // current row and label.
                this.FillConduitSurcharge(index1, row, labelIndex, importer);
            }
            this.formMain.Step(index1 + 1);
        }
        this.formMain.CloseBar();
    }

    /// <summary>
    /// Inserts one database row per shown row of the category. Values bind as OleDb parameters in
    /// order: the Name first, then each column from 3 onward except Filter, stopping once maxValues
    /// values are bound. With maxValues 3 and three scenario columns, the name and the first two
    /// scenario values are written. OleDb binds the "?" placeholders by position, so the parameter
    /// names are only labels.
    /// </summary>
    internal void InsertIntoDatabase(
        OleDbCommand command,
        string category,
        string tableName,
        string columnNames,
        int maxValues)
    {
        for (int index1 = 0; index1 < this.ReportTable.Rows.Count; ++index1)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.ReportTable.Rows[index1].ItemArray[2].ToString(), category) && !(this.ReportTable.Rows[index1].ItemArray[this.filterColumn].ToString() != "Show"))
            {
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@p" + command.Parameters.Count.ToString(), this.ReportTable.Rows[index1].ItemArray[1].ToString());
                string placeholders = "?";
                int valueCount = 1;
                for (int index2 = 3; index2 < this.ReportTable.Columns.Count; ++index2)
                {
                    if (index2 != this.filterColumn)
                    {
                        placeholders += ", ?";
                        command.Parameters.AddWithValue("@p" + command.Parameters.Count.ToString(), this.ReportTable.Rows[index1].ItemArray[index2].ToString());
                        ++valueCount;
                        // valueCount includes the Name, so maxValues counts it too.
                        if (valueCount == maxValues)
                            break;
                    }
                }
                string str2 = string.Format("INSERT INTO [{0}] ({1}) Values ({2})", (object) tableName, (object) columnNames, (object) placeholders);
                command.CommandText = str2;
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Makes exactly the rows of the category shown. Shown rows of other categories are hidden, and
    /// rows of the category that were not shown are shown. Rows of other categories holding "n/a"
    /// are left as they are. Returns the number of rows in the category.
    /// </summary>
    internal int SetStatusForSection(string category)
    {
        int sectionRowCount = 0;
        for (int index = 0; index < this.ReportTable.Rows.Count; ++index)
        {
            string str = this.ReportTable.Rows[index].ItemArray[this.filterColumn].ToString();
            string a = this.ReportTable.Rows[index].ItemArray[2].ToString();
            if (str == "Show")
            {
                if (a != category)
                    this.SetRowVisible(index, false);
                else
                    ++sectionRowCount;
            }
            else if (a == category)
            {
                this.SetRowVisible(index, true);
                ++sectionRowCount;
            }
        }
        return sectionRowCount;
    }

    /// <summary>
    /// Writes "Show" or "Hide" into the row's Filter cell through a copy of its ItemArray, which is
    /// then assigned back.
    /// </summary>
    private void SetRowVisible(int rowIndex, bool visible)
    {
        if (rowIndex < 0 || rowIndex > this.ReportTable.Rows.Count)
            return;
        object[] itemArray = this.ReportTable.Rows[rowIndex].ItemArray;
        if (visible)
            itemArray.SetValue((object) ShowFlag, this.filterColumn);
        else
            itemArray.SetValue((object) HideFlag, this.filterColumn);
        this.ReportTable.Rows[rowIndex].ItemArray = itemArray;
    }

    /// <summary>
    /// Writes the last three result statistics. The first is the number of conduit records whose
    /// IsUpdated flag is set, the second the largest of their fields 1 and 2 taken together, and
    /// the third their largest field 4. With no conduit records, all three rows get 0.
    /// </summary>
    private void FillConduitSurcharge(int scenarioIndex, int startRow, int labelIndex, SwmmReportImporter importer)
    {
        string category = SummaryTableBuilder.GetCategoryNames()[13];
        int column = scenarioIndex + 3;
        int surchargedCount = 0;
        double maxFullHours = 0.0;
        double maxField4 = 0.0;
        if (importer.conduitRecords.Count > 0)
        {
            foreach (SwmmReportImporter.ConduitRecord record in importer.conduitRecords.Values)
            {
                if (record.IsUpdated)
                {
                    ++surchargedCount;
                    // Fields 1 and 2 share one maximum: values 3.5 and 4.0 in one record and 2.0
                    // and 1.0 in another leave 4.0.
                    double value = AppHelpers.ParseDoubleOrZero(record.Values[1]);
                    if (value > maxFullHours)
                        maxFullHours = value;
                    value = AppHelpers.ParseDoubleOrZero(record.Values[2]);
                    if (value > maxFullHours)
                        maxFullHours = value;
                    value = AppHelpers.ParseDoubleOrZero(record.Values[4]);
                    if (value > maxField4)
                        maxField4 = value;
                }
            }
            startRow = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, surchargedCount.ToString(), startRow);
            startRow = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxFullHours.ToString(), startRow);
            this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxField4.ToString(), startRow);
        }
        else
        {
            startRow = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, surchargedCount.ToString(), startRow);
            startRow = this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxFullHours.ToString(), startRow);
            this.SetCellValue(column, this.statisticsLabels[labelIndex++], category, maxFullHours.ToString(), startRow);
        }
    }

    /// <summary>
    /// Maps report key text to label without regard to case, pairing the arrays by index. A length
    /// mismatch or a null array gives an empty map. Dictionary.Add throws on a repeated key, so
    /// each key array must hold distinct texts once its empty slots are set.
    /// </summary>
    private Dictionary<string, string> BuildKeyMap(string[] keys, string[] labels)
    {
        Dictionary<string, string> keyMap = new Dictionary<string, string>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
        if (keys != null && labels != null && keys.Length == labels.Length)
        {
            for (int index = 0; index < keys.Length; ++index)
                keyMap.Add(keys[index], labels[index]);
        }
        return keyMap;
    }

    /// <summary>
    /// Copies per-pollutant values from a report block whose header line follows a line of column
    /// titles. Each title gets titlePrefix and ": " in front to match the section titles from
    /// BuildSections, and titles[0] is skipped. For each data line, title i takes the token at
    /// tokens.Length − (titles.Length − i). With 3 titles and 6 tokens, title 1 takes token 4 and
    /// title 2 takes token 5.
    /// </summary>
    private void ReadPollutantContinuitySection(
        string reportPath,
        string titlePrefix,
        string header,
        int column,
        Dictionary<string, string> keyMap)
    {
        FileStream fileStream = (FileStream) null;
        StreamReader streamReader = (StreamReader) null;
        try
        {
            fileStream = new FileStream(reportPath, FileMode.Open, FileAccess.Read);
            streamReader = AppHelpers.CreateStreamReader(fileStream);
            string line = streamReader.ReadLine();
            bool headerFound = false;
            string previousLine = string.Empty;
            char[] chArray = new char[1]{ ' ' };
            string[] titles = (string[]) null;
            while (line != null)
            {
                line = line.Trim();
                if (!headerFound)
                {
                    if (line.StartsWith(header, StringComparison.InvariantCultureIgnoreCase))
                    {
                        headerFound = true;
                        // The title line is the line read just before the header, kept in
                        // previousLine.
                        titles = previousLine.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
                        for (int index = 0; index < titles.Length; ++index)
                            titles[index] = titlePrefix + ": " + titles[index];
                        line = streamReader.ReadLine();
                    }
                }
                else
                {
                    // Blank lines are skipped here rather than ending the block, unlike in
                    // ReadContinuitySection.
                    if (string.IsNullOrEmpty(line))
                    {
                        line = streamReader.ReadLine();
                        continue;
                    }
                    // A line starting with "***" ends the block unless the next line repeats the
                    // header. In that case the titles are rebuilt from the "***" line, two lines
                    // are read, and the second is parsed as data.
                    if (line.StartsWith("***"))
                    {
                        previousLine = line;
                        line = streamReader.ReadLine();
                        line = line.Trim();
                        if (!line.StartsWith(header, StringComparison.InvariantCultureIgnoreCase))
                            break;
                        titles = previousLine.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
                        for (int index = 0; index < titles.Length; ++index)
                            titles[index] = titlePrefix + ": " + titles[index];
                        line = streamReader.ReadLine();
                        line = streamReader.ReadLine();
                    }
                    string[] strArray2 = line.Split(chArray, StringSplitOptions.RemoveEmptyEntries);
                    string key = strArray2[0];
                    for (int index = 1; index < strArray2.Length && !strArray2[index].Contains(".."); ++index)
                        key = key + " " + strArray2[index];
                    if (keyMap.ContainsKey(key))
                        keyMap.TryGetValue(key, out key);
                    for (int index1 = 1; index1 < titles.Length; ++index1)
                    {
                        int index2;
                        // Rows are searched from the top each time, matched by Name prefix and by
                        // the pollutant section title. A title with no section writes nothing.
                        for (index2 = 0; index2 < this.ReportTable.Rows.Count && (!this.ReportTable.Rows[index2].ItemArray[1].ToString().StartsWith(key, StringComparison.InvariantCultureIgnoreCase) || !AppHelpers.EqualsIgnoreCaseTrimmed(this.ReportTable.Rows[index2].ItemArray[2].ToString(), titles[index1])); ++index2)
                        {
                        }
                        if (index2 < this.ReportTable.Rows.Count)
                        {
                            object[] itemArray = this.ReportTable.Rows[index2].ItemArray;
                            int index3 = strArray2.Length - (titles.Length - index1);
                            itemArray[column] = (object) strArray2[index3];
                            this.ReportTable.Rows[index2].ItemArray = itemArray;
                        }
                    }
                }
                // previousLine tracks the line just handled, so when the header is met it holds
                // the title line.
                previousLine = line;
                line = streamReader.ReadLine();
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
        if (streamReader != null)
            streamReader.Close();
        if (fileStream == null)
            return;
        fileStream.Close();
    }

    /// <summary>
    /// Moves the row named by the source node to just before or after the row named by the target
    /// node, finding both by exact Name text (first match). If either is missing, nothing changes.
    /// When moving down the target drops by one because removing the source shifts later rows.
    /// Source 2 and target 5 with insertAfter give 6 and then 5, so the row lands at index 5 and
    /// its Number is set to 5.
    /// </summary>
    internal void MoveReportRow(
        NTreeListNode sourceNode,
        NTreeListNode targetNode,
        bool insertAfter)
    {
        int index1 = 0;
        string str = ((object) sourceNode.SubItems[1].RawData).ToString();
        int index2;
        for (index2 = 0; index2 < this.ReportTable.Rows.Count && !(this.ReportTable.Rows[index2].ItemArray[1].ToString() == str); ++index2)
        {
        }
        if (index2 < this.ReportTable.Rows.Count)
            index1 = index2;
        if (index2 >= this.ReportTable.Rows.Count)
            return;
        // The source row's values are copied before removal and reused for the new row.
        object[] numArray = this.ReportTable.Rows[index1].ItemArray;
        int targetIndex = 0;
        string s = ((object) targetNode.SubItems[1].RawData).ToString();
        int index3;
        for (index3 = 0; index3 < this.ReportTable.Rows.Count && !(this.ReportTable.Rows[index3].ItemArray[1].ToString() == s); ++index3)
        {
        }
        if (index3 < this.ReportTable.Rows.Count)
            targetIndex = index3;
        if (index3 >= this.ReportTable.Rows.Count)
            return;
        if (insertAfter)
            ++targetIndex;
        if (index1 == targetIndex)
            return;
        if (index1 < targetIndex)
            --targetIndex;
        this.ReportTable.Rows.RemoveAt(index1);
        DataRow row = this.ReportTable.NewRow();
        numArray[0] = (object) targetIndex;
        row.ItemArray = numArray;
        if (targetIndex < this.ReportTable.Rows.Count)
            this.ReportTable.Rows.InsertAt(row, targetIndex);
        else
            this.ReportTable.Rows.Add(row);
    }

    /// <summary>
    /// Removes per-diameter and "other" rows that have no value above 0 in any scenario column. The
    /// two leading rows and the "total" row are kept. Rows are removed from the highest index down
    /// so the collected indexes stay valid. diameterLabels and the section's sectionRows entry are
    /// then rebuilt without the removed labels, keeping the section row spans consistent.
    /// </summary>
    private void RemoveEmptyDiameterRows()
    {
        string a = this.diameterLabels[this.diameterLabelOffset];
        string b = SummaryTableBuilder.GetCategoryNames()[8];
        int firstRow = 0;
        int index1;
        int index2;
        for (index1 = 0; index1 < this.ReportTable.Rows.Count && (!AppHelpers.EqualsIgnoreCaseTrimmed(a, this.ReportTable.Rows[index1].ItemArray[1].ToString()) || !AppHelpers.EqualsIgnoreCaseTrimmed(b, this.ReportTable.Rows[index1].ItemArray[2].ToString())); ++index1)
        {
        }
        if (index1 < this.ReportTable.Rows.Count)
            firstRow = index1;
        // The block is pipeDiameters.Length + 1 rows: one per standard diameter plus "other". If
        // it would run past the table end, nothing is removed.
        int index3 = firstRow + this.pipeDiameters.Length + 1;
        if (index3 > this.ReportTable.Rows.Count)
            return;
        List<int> intList = new List<int>();
        for (int index4 = firstRow; index4 < index3; ++index4)
        {
            int index5;
            for (index5 = 3; index5 < this.filterColumn; ++index5)
            {
                try
                {
                    string s = this.ReportTable.Rows[index4].ItemArray[index5].ToString();
                    // A cell counts as a value only when it is not "n/a" and converts to a number
                    // above 0. Conversion errors are swallowed and the next column is tried.
                    if (!(s == "n/a") && Convert.ToDouble(s) > 0.0)
                        break;
                }
                catch
                {
                }
            }
            if (index5 >= this.filterColumn)
                intList.Add(index4);
        }
        if (intList.Count <= 0)
            return;
        for (index2 = intList.Count - 1; index2 >= 0; --index2)
            this.ReportTable.Rows.RemoveAt(intList[index2]);
        List<string> stringList = new List<string>();
        for (int index4 = 0; index4 < this.diameterLabels.Length; ++index4)
        {
            if (index4 < this.diameterLabelOffset)
            {
                stringList.Add(this.diameterLabels[index4]);
            }
            else
            {
                // A row at offset k from the first diameter row has label diameterLabels[k +
                // diameterLabelOffset], so the labels at removed offsets are dropped.
                for (index2 = 0; index2 < intList.Count && intList[index2] - firstRow + this.diameterLabelOffset != index4; ++index2)
                {
                }
                if (index2 >= intList.Count)
                    stringList.Add(this.diameterLabels[index4]);
            }
        }
        this.diameterLabels = stringList.ToArray();
        for (int index4 = 0; index4 < this.SectionTitles.Count; ++index4)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.SectionTitles[index4], SummaryTableBuilder.GetCategoryNames()[8]))
            {
                this.sectionRows[index4] = this.diameterLabels;
                break;
            }
        }
    }

    /// <summary>
    /// Removes result sections whose rows hold "n/a" in every scenario column. It checks from the
    /// second-to-last section down to index 10, so the fixed input sections and the final
    /// statistics section are always kept. Walking backwards keeps the indexes of the sections
    /// still to be checked valid after a removal.
    /// </summary>
    private void RemoveEmptySections()
    {
        for (int sectionIndex = this.SectionTitles.Count - 2; sectionIndex >= 10; --sectionIndex)
        {
            if (this.IsSectionEmpty(sectionIndex))
            {
                this.RemoveSectionRows(sectionIndex);
                this.SectionTitles.RemoveAt(sectionIndex);
                this.sectionRows.RemoveAt(sectionIndex);
            }
        }
    }

    /// <summary>
    /// Deletes the section's rows, located by summing the row spans of every earlier section.
    /// Deleting from the last row back keeps the remaining indexes valid.
    /// </summary>
    private void RemoveSectionRows(int sectionIndex)
    {
        int index1 = 0;
        for (int index2 = 0; index2 < sectionIndex; ++index2)
            index1 += this.sectionRows[index2].Length;
        for (int index2 = index1 + this.sectionRows[sectionIndex].Length - 1; index2 >= index1; --index2)
            this.ReportTable.Rows.RemoveAt(index2);
    }

    /// <summary>
    /// True when every row of the section holds "n/a" in every scenario column. The first row is
    /// located by the same span sum as in RemoveSectionRows.
    /// </summary>
    private bool IsSectionEmpty(int sectionIndex)
    {
        int index1 = 0;
        for (int index2 = 0; index2 < sectionIndex; ++index2)
            index1 += this.sectionRows[index2].Length;
        for (int index2 = 0; index2 < this.sectionRows[sectionIndex].Length; ++index2)
        {
            for (int index3 = 3; index3 < this.filterColumn; ++index3)
            {
                if (this.ReportTable.Rows[index1 + index2].ItemArray[index3].ToString() != "n/a")
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Sums link length per cross-section shape over all links in list 8, with no ObjType filter,
    /// and writes one total per shape label. Links whose shape matches no code are not counted, and
    /// nothing is written when list 8 is empty. This runs before RemoveEmptyShapeRows, so
    /// shapeLengthLabels still has one label per shape.
    /// </summary>
    private void FillShapeLengths(TProject project, int column)
    {
        bool hasData = false;
        double[] numArray = new double[FormXsect.GetShapes().Length];
        for (int index = 0; index < numArray.Length; ++index)
            numArray[index] = 0.0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[8])
        {
            TLink tlink = (TLink) keyValuePair.Value;
            double length = AppHelpers.ParseDoubleOrZero(tlink.Data[5]);
            string str = tlink.Data[16];
            int index;
            // Shape codes are compared trimmed and without regard to case.
            for (index = 0; index < numArray.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(str, this.shapeCodes[index]); ++index)
            {
            }
            if (index < numArray.Length)
                numArray[index] += length;
            hasData = true;
        }
        int index1 = 0;
        if (!hasData)
            return;
        // Writing follows label order, and each search starts after the previous row.
        for (int index2 = 0; index2 < numArray.Length; ++index2)
            index1 = this.SetCellValue(column, this.shapeLengthLabels[index2], SummaryTableBuilder.GetCategoryNames()[7], numArray[index2].ToString(), index1);
    }

    /// <summary>
    /// Removes shape-length rows with no value above 0 in any scenario, then rebuilds
    /// shapeLengthLabels and the section's sectionRows entry without their labels. The block starts
    /// at the row of the first shape label and spans the label count.
    /// </summary>
    private void RemoveEmptyShapeRows()
    {
        string a = this.shapeLengthLabels[0];
        string b = SummaryTableBuilder.GetCategoryNames()[7];
        int firstRow = 0;
        int index1;
        for (index1 = 0; index1 < this.ReportTable.Rows.Count && (!AppHelpers.EqualsIgnoreCaseTrimmed(a, this.ReportTable.Rows[index1].ItemArray[1].ToString()) || !AppHelpers.EqualsIgnoreCaseTrimmed(b, this.ReportTable.Rows[index1].ItemArray[2].ToString())); ++index1)
        {
        }
        if (index1 < this.ReportTable.Rows.Count)
            firstRow = index1;
        // If the block would run past the table end, nothing is removed.
        int index2 = firstRow + this.shapeLengthLabels.Length;
        if (index2 > this.ReportTable.Rows.Count)
            return;
        List<int> intList = new List<int>();
        for (int index3 = firstRow; index3 < index2; ++index3)
        {
            int index4;
            for (index4 = 3; index4 < this.filterColumn; ++index4)
            {
                try
                {
                    string s = this.ReportTable.Rows[index3].ItemArray[index4].ToString();
                    if (!(s == "n/a") && Convert.ToDouble(s) > 0.0)
                        break;
                }
                catch
                {
                }
            }
            if (index4 >= this.filterColumn)
                intList.Add(index3);
        }
        if (intList.Count <= 0)
            return;
        int index5;
        for (index5 = intList.Count - 1; index5 >= 0; --index5)
            this.ReportTable.Rows.RemoveAt(intList[index5]);
        List<string> stringList = new List<string>();
        for (int index3 = 0; index3 < this.shapeLengthLabels.Length; ++index3)
        {
            for (index5 = 0; index5 < intList.Count && intList[index5] - firstRow != index3; ++index5)
            {
            }
            if (index5 >= intList.Count)
                stringList.Add(this.shapeLengthLabels[index3]);
        }
        this.shapeLengthLabels = stringList.ToArray();
        for (int index3 = 0; index3 < this.SectionTitles.Count; ++index3)
        {
            if (AppHelpers.EqualsIgnoreCaseTrimmed(this.SectionTitles[index3], SummaryTableBuilder.GetCategoryNames()[7]))
            {
                this.sectionRows[index3] = this.shapeLengthLabels;
                break;
            }
        }
    }

    /// <summary>
    /// Counts non-zero values per subcatchment: the IndexSetHelper fields, the infiltration fields,
    /// each loading and each land-use percent. Above version 51014 each subcatchment supplies its
    /// own infiltration field indexes. Otherwise the project-wide indexes, fetched once before the
    /// loop, are used.
    /// </summary>
    private int CountSubcatchmentParameters(TProject project)
    {
        int count = 0;
        double swmmVersion = SwmmVersions.GetNumber(project.SWMM5Version);
        int[] numArray1 = project.GetProcessIndexes();
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[3])
        {
            TSubcatch tsubcatch = (TSubcatch) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.SubcatchmentValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tsubcatch.Data[IndexSetHelper.SubcatchmentValues[index]]) != 0.0)
                    ++count;
            }
            int[] numArray2 = swmmVersion > 51014.0 ? tsubcatch.GetInfilParams(project) : numArray1;
            for (int index = 0; index < numArray2.Length; ++index)
            {
                if (!string.IsNullOrEmpty(tsubcatch.InfilData[numArray2[index]]) && AppHelpers.ParseDoubleOrZero(tsubcatch.InfilData[numArray2[index]]) != 0.0)
                    ++count;
            }
            if (tsubcatch.Loadings != null)
            {
                for (int index = 0; index < tsubcatch.Loadings.Count; ++index)
                {
                    if (AppHelpers.ParseDoubleOrZero(tsubcatch.Loadings[index].Loadings) != 0.0)
                        ++count;
                }
            }
            if (tsubcatch.LandUses != null)
            {
                for (int index = 0; index < tsubcatch.LandUses.Count; ++index)
                {
                    if (AppHelpers.ParseDoubleOrZero(tsubcatch.LandUses[index].Percent) != 0.0)
                        ++count;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Returns 0 when option field 31 is "YES". Otherwise it counts the non-zero groundwater values
    /// from index 2 onward of every subcatchment that has groundwater.
    /// </summary>
    private int CountGroundwaterParameters(TProject project)
    {
        int count = 0;
        if (AppHelpers.EqualsIgnoreCaseTrimmed(project.Options.Data[31], "YES"))
            return count;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[3])
        {
            TSubcatch tsubcatch = (TSubcatch) keyValuePair.Value;
            if (tsubcatch.HasGroundWater)
            {
                for (int index = 2; index < tsubcatch.GWData.Length; ++index)
                {
                    if (AppHelpers.ParseDoubleOrZero(tsubcatch.GWData[index]) != 0.0)
                        ++count;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Counts non-zero junction fields listed in IndexSetHelper.JunctionValues plus each node's
    /// inflow values. The outfall, divider and storage counts below follow the same pattern with
    /// their own field lists.
    /// </summary>
    private int CountJunctionParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[4])
        {
            TNode tnode = (TNode) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.JunctionValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tnode.Data[IndexSetHelper.JunctionValues[index]]) != 0.0)
                    ++count;
            }
            count += this.CountInflowParameters(tnode);
        }
        return count;
    }

    /// <summary>
    /// Counts the non-zero inflow values of one node: fields 3 to 5 of each direct inflow, field 1
    /// of each dry-weather inflow, and 1 for RDII with a non-zero area.
    /// </summary>
    private int CountInflowParameters(TNode node)
    {
        int count = 0;
        foreach (KeyValuePair<string, TInflow> keyValuePair in node.DXInflow)
        {
            TInflow tinflow = keyValuePair.Value;
            for (int index = 3; index < 6; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tinflow.Data[index]) != 0.0)
                    ++count;
            }
        }
        foreach (KeyValuePair<string, TInflow> keyValuePair in node.DWInflow)
        {
            TInflow tinflow = keyValuePair.Value;
            if (AppHelpers.ParseDoubleOrZero(tinflow.Data[1]) != 0.0)
                ++count;
        }
        if (node.HasRDII && node.IIArea != 0.0)
            ++count;
        return count;
    }

    private int CountOutfallParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[5])
        {
            TNode tnode = (TNode) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.OutfallValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tnode.Data[IndexSetHelper.OutfallValues[index]]) != 0.0)
                    ++count;
            }
            count += this.CountInflowParameters(tnode);
        }
        return count;
    }

    private int CountDividerParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[6])
        {
            TNode tnode = (TNode) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.DividerValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tnode.Data[IndexSetHelper.DividerValues[index]]) != 0.0)
                    ++count;
            }
            count += this.CountInflowParameters(tnode);
        }
        return count;
    }

    /// <summary>
    /// Storage nodes also count infiltration values, but only positive ones, unlike the non-zero
    /// test used elsewhere.
    /// </summary>
    private int CountStorageParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[7])
        {
            TNode tnode = (TNode) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.StorageValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tnode.Data[IndexSetHelper.StorageValues[index]]) != 0.0)
                    ++count;
            }
            count += this.CountInflowParameters(tnode);
            for (int index = 0; index < tnode.InfilData.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tnode.InfilData[index]) > 0.0)
                    ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Fields holding the literal "N/A" are skipped before parsing.
    /// </summary>
    private int CountConduitParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[8])
        {
            TLink tlink = (TLink) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.ConduitValues.Length; ++index)
            {
                int fieldIndex = IndexSetHelper.ConduitValues[index];
                if (!(tlink.Data[fieldIndex] == "N/A") && AppHelpers.ParseDoubleOrZero(tlink.Data[fieldIndex]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    private int CountPumpParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[9])
        {
            TLink tlink = (TLink) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.PumpValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tlink.Data[IndexSetHelper.PumpValues[index]]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    private int CountOrificeParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[10])
        {
            TLink tlink = (TLink) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.OrificeValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tlink.Data[IndexSetHelper.OrificeValues[index]]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    private int CountWeirParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[11])
        {
            TLink tlink = (TLink) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.WeirValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tlink.Data[IndexSetHelper.WeirValues[index]]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    private int CountOutletParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[12])
        {
            TLink tlink = (TLink) keyValuePair.Value;
            for (int index = 0; index < IndexSetHelper.OutletValues.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tlink.Data[IndexSetHelper.OutletValues[index]]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts the non-empty, non-zero aquifer fields 1 to 12.
    /// </summary>
    private int CountAquiferParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[28])
        {
            TAquifer taquifer = (TAquifer) keyValuePair.Value;
            for (int index = 1; index < 13; ++index)
            {
                if (!string.IsNullOrEmpty(taquifer.Data[index]) && AppHelpers.ParseDoubleOrZero(taquifer.Data[index]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// For each snowpack, counts the plowable fraction, a 3 by 7 grid of values and every plowing
    /// value except the last. A snowpack can therefore add at most 22 plus one fewer than its
    /// plowing count.
    /// </summary>
    private int CountSnowpackParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[31])
        {
            TSnowpack tsnowpack = (TSnowpack) keyValuePair.Value;
            if (AppHelpers.ParseDoubleOrZero(tsnowpack.FracPlowable) != 0.0)
                ++count;
            for (int index1 = 0; index1 < 3; ++index1)
            {
                for (int index2 = 0; index2 < 7; ++index2)
                {
                    if (AppHelpers.ParseDoubleOrZero(tsnowpack.Data[index1, index2]) != 0.0)
                        ++count;
                }
            }
            for (int index = 0; index < tsnowpack.Plowing.Length - 1; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tsnowpack.Plowing[index]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// For each hydrograph, checks 13 × 3 × 3 = 117 Params values and as many InitAbs values, so
    /// one hydrograph adds at most 234.
    /// </summary>
    private int CountHydrographParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[25])
        {
            THydrograph thydrograph = (THydrograph) keyValuePair.Value;
            for (int month = 0; month < 13; ++month)
            {
                for (int response = 0; response < 3; ++response)
                {
                    for (int parameter = 0; parameter < 3; ++parameter)
                    {
                        if (!string.IsNullOrEmpty(thydrograph.Params[month, response, parameter]) && AppHelpers.ParseDoubleOrZero(thydrograph.Params[month, response, parameter]) != 0.0)
                            ++count;
                    }
                }
                for (int response = 0; response < 3; ++response)
                {
                    for (int parameter = 0; parameter < 3; ++parameter)
                    {
                        if (!string.IsNullOrEmpty(thydrograph.InitAbs[month, response, parameter]) && AppHelpers.ParseDoubleOrZero(thydrograph.InitAbs[month, response, parameter]) != 0.0)
                            ++count;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Counts the non-empty, non-zero values in the first eight data fields of each transect.
    /// </summary>
    private int CountTransectParameters(TProject project)
    {
        int count = 0;
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[24])
        {
            TTransect ttransect = (TTransect) keyValuePair.Value;
            for (int index = 0; index < 8; ++index)
            {
                if (!string.IsNullOrEmpty(ttransect.Data[index]) && AppHelpers.ParseDoubleOrZero(ttransect.Data[index]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts non-zero pollutant fields 2, 3, 4, 7 and 10, plus field 5 from version 50017 on and
    /// field 6 from 51006 on. The version is the main form's engine version, or the SWMM5_2_4
    /// default when gclass1_0 is null.
    /// </summary>
    private int CountPollutantParameters(TProject project)
    {
        int count = 0;
        List<int> intList = new List<int>();
        intList.AddRange((IEnumerable<int>) new int[5]
        {
      2,
      3,
      4,
      7,
      10
        });
        double swmmVersion = this.formMain.gclass1_0 == null ? SwmmVersions.GetNumber(SwmmVersions.SwmmVersion.SWMM5_2_4) : SwmmVersions.GetNumber(this.formMain.gclass1_0.tswmm_0);
        if (swmmVersion >= 50017.0)
            intList.Add(5);
        if (swmmVersion >= 51006.0)
            intList.Add(6);
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[26])
        {
            TPollutant tpollutant = (TPollutant) keyValuePair.Value;
            for (int index = 0; index < intList.Count; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tpollutant.Data[intList[index]]) != 0.0)
                    ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// Counts non-zero land-use fields 1, 0 and 2. For each nonpoint source it also counts the
    /// buildup values from index 1 to the second-to-last and the washoff values from index 1 to the
    /// end.
    /// </summary>
    private int CountLanduseParameters(TProject project)
    {
        int count = 0;
        int[] numArray = new int[3]{ 1, 0, 2 };
        foreach (KeyValuePair<string, TObject> keyValuePair in project.Lists[27])
        {
            TLanduse tlanduse = (TLanduse) keyValuePair.Value;
            for (int index = 0; index < numArray.Length; ++index)
            {
                if (AppHelpers.ParseDoubleOrZero(tlanduse.Data[numArray[index]]) != 0.0)
                    ++count;
            }
            for (int index1 = 0; index1 < tlanduse.NonpointSources.Count; ++index1)
            {
                TNonpointSource nonpointSource = tlanduse.NonpointSources[index1];
                for (int index2 = 1; index2 < nonpointSource.BuildupData.Length - 1; ++index2)
                {
                    if (AppHelpers.ParseDoubleOrZero(nonpointSource.BuildupData[index2]) != 0.0)
                        ++count;
                }
                for (int index2 = 1; index2 < nonpointSource.WashoffData.Length; ++index2)
                {
                    if (AppHelpers.ParseDoubleOrZero(nonpointSource.WashoffData[index2]) != 0.0)
                        ++count;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Appends one row per entry in the main form's list_2 after the section rows, then fills each
    /// row's values. The fill searches start at baseRowCount and advance one row per entry, in the
    /// order the rows were appended. Rows added here keep "n/a" in Filter, and any exception is
    /// shown in an error dialog.
    /// </summary>
    private void AddLayerObjects()
    {
        try
        {
            if (this.formMain.gclass1_0.list_2.Count == 0)
                return;
            object[] objArray = new object[this.ReportTable.Columns.Count];
            for (int index = 3; index < objArray.Length; ++index)
                objArray[index] = (object) "n/a";
            for (int index = 0; index < this.formMain.gclass1_0.list_2.Count; ++index)
            {
                Entry entry = this.formMain.gclass1_0.list_2[index];
                ++this.rowNumber;
                objArray[0] = (object) this.rowNumber;
                objArray[1] = (object) this.BuildDisplayName(entry);
                objArray[2] = (object) entry.GetFormattedName();
                DataRow row = this.ReportTable.NewRow();
                row.ItemArray = objArray;
                this.ReportTable.Rows.Add(row);
            }
            int startRow = this.baseRowCount;
            for (int index = 0; index < this.formMain.gclass1_0.list_2.Count; ++index)
            {
                this.FillLayerObjectValues(this.formMain.gclass1_0.list_2[index], startRow);
                ++startRow;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Appends a single layer-object row already marked "Show" and fills its values. With two
    /// scenarios it also computes the row's percent change, then calls gclass1_0.method_115.
    /// </summary>
    internal void AddLayerObject(Entry entry)
    {
        object[] objArray = new object[this.ReportTable.Columns.Count];
        for (int index = 3; index < objArray.Length; ++index)
            objArray[index] = (object) "n/a";
        ++this.rowNumber;
        objArray[0] = (object) this.rowNumber;
        objArray[1] = (object) this.BuildDisplayName(entry);
        objArray[2] = (object) entry.GetFormattedName();
        objArray[this.filterColumn] = (object) "Show";
        DataRow row = this.ReportTable.NewRow();
        row.ItemArray = objArray;
        this.ReportTable.Rows.Add(row);
        // The value search starts at baseRowCount, the first layer-object row, and wraps if
        // needed.
        this.FillLayerObjectValues(entry, this.baseRowCount);
        if (this.HasTwoScenarios)
            this.FillPercentChange(this.ReportTable.Rows.Count - 1);
        this.formMain.gclass1_0.method_115();
    }

    /// <summary>
    /// Fills a layer-object row's scenario columns; only indexed entries are handled. A field that
    /// is a layer field of the entry's object type is read from each scenario's project. Any other
    /// field is read from the report importer stored by FillReportResults. Scenarios whose value
    /// cannot be obtained keep "n/a".
    /// </summary>
    private void FillLayerObjectValues(Entry entry, int startRow)
    {
        try
        {
            if (entry == null || !entry.IsIndexed)
                return;
            // Layer field names for an object type are read once from the GIS layer named after
            // the type, and read-only fields are then removed. When IsSwmmEngine is true and the
            // type is enabled, the caption of junction field 8 is kept even if it is read-only.
            if (this.layerFieldNames[entry.Column] == null)
            {
                TatukGIS.NDK.TGIS_LayerVector tgisLayerVector = (TatukGIS.NDK.TGIS_LayerVector) this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[entry.Column]);
                this.layerFieldNames[entry.Column] = new Dictionary<string, string>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
                FieldCatalog.GetLayerFieldNames(tgisLayerVector, ref this.layerFieldNames[entry.Column], true);
                Dictionary<string, string> excludedFields = (Dictionary<string, string>) null;
                FieldCatalog.GetReadOnlyFieldNames(tgisLayerVector, ref excludedFields);
                if (this.formMain.IsSwmmEngine() && this.formMain.IsLayerTypeEnabled(entry.Column))
                {
                    string key = FieldCatalog.GetJunctionFields()[8].CaptionText;
                    if (excludedFields.ContainsKey(key))
                        excludedFields.Remove(key);
                }
                foreach (string fieldKey in excludedFields.Keys)
                    this.layerFieldNames[entry.Column].Remove(fieldKey);
            }
            bool isLayerField = this.layerFieldNames[entry.Column].ContainsKey(entry.Value);
            // An entry still of kind const_0 after ResolveValue cannot be filled. With a debugger
            // attached, execution breaks here; otherwise the row is left unfilled.
            if (entry.Kind == ValueKind.const_0)
            {
                entry.ResolveValue(isLayerField);
                if (entry.Kind == ValueKind.const_0)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    return;
                }
            }
            string str1 = this.BuildDisplayName(entry);
            string a = entry.GetFormattedName();
            for (int index = 0; index < this.scenarios.Count; ++index)
            {
                string str2;
                if (isLayerField)
                {
                    TProject project;
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_108, this.scenarios[index].InputPath))
                    {
                        project = this.formMain.GetProject();
                    }
                    else
                    {
                        // A scenario that is not the open project and has no loaded project is
                        // skipped.
                        if (this.scenarios[index].Project == null)
                            continue;
                        project = this.scenarios[index].AsProject;
                    }
                    if (!entry.TryGetProjectValue(project, out str2))
                        continue;
                }
                else if (!entry.TryGetValueFrom(this.scenarios[index].gclass173_0, out str2))
                    continue;
                // Name and Type are rebuilt exactly as AddLayerObject and AddLayerObjects wrote
                // them, so SetCellValue finds the row.
                this.SetCellValue(index + 3, str1, a, str2, startRow);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Computes the percent change for every row, including layer-object rows, when two scenarios
    /// are compared.
    /// </summary>
    private void FillPercentChanges()
    {
        if (!this.HasTwoScenarios)
            return;
        for (int rowIndex = 0; rowIndex < this.ReportTable.Rows.Count; ++rowIndex)
            this.FillPercentChange(rowIndex);
    }

    /// <summary>
    /// Writes the change of the compare column relative to the base column, rounded to 2 places.
    /// Base 80 and compare 100 give (100 − 80) × 100 / 80 = 25, and equal values give 0. If either
    /// cell is not a plain number, the cell gets one caption when the texts are equal (trimmed, any
    /// case) and another when they differ. Rows where both cells are "n/a" are skipped.
    /// </summary>
    private void FillPercentChange(int rowIndex)
    {
        try
        {
            string s1 = this.ReportTable.Rows[rowIndex].ItemArray[this.baseColumn].ToString();
            string s2 = this.ReportTable.Rows[rowIndex].ItemArray[this.compareColumn].ToString();
            if (s1 == "n/a" && s2 == "n/a")
                return;
            double baseValue;
            object[] objArray;
            double compareValue;
            if (this.TryParseNumber(s1, out baseValue) && this.TryParseNumber(s2, out compareValue))
            {
                double percentChange = baseValue == compareValue ? 0.0 : Math.Round((compareValue - baseValue) * 100.0 / baseValue, 2);
                objArray = this.ReportTable.Rows[rowIndex].ItemArray;
                objArray[this.PercentColumnIndex] = (object) percentChange;
                this.ReportTable.Rows[rowIndex].ItemArray = objArray;
            }
            else
            {
                objArray = this.ReportTable.Rows[rowIndex].ItemArray;
                if (AppHelpers.EqualsIgnoreCaseTrimmed(s1, s2))
                    objArray[this.PercentColumnIndex] = (object) AppConstants.NoteLabel;
                else
                    objArray[this.PercentColumnIndex] = (object) AppConstants.FooterLabel;
                this.ReportTable.Rows[rowIndex].ItemArray = objArray;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Accepts only digits, "." and a "-" in first place before converting, so texts such as "1e5",
    /// "1,234" or " 5" are rejected. An empty text or a failed conversion returns false with value
    /// 0.
    /// </summary>
    private bool TryParseNumber(string text, out double value)
    {
        value = 0.0;
        if (string.IsNullOrEmpty(text))
            return false;
        for (int index = 0; index < text.Length; ++index)
        {
            if ((index != 0 || text[index] != '-') && !char.IsDigit(text[index]) && text[index] != '.')
                return false;
        }
        bool parsed;
        try
        {
            value = Convert.ToDouble(text);
            parsed = true;
        }
        catch
        {
            return false;
        }
        return parsed;
    }
}
