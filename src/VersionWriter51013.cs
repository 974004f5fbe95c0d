/*
 * Writes the commented table headings for one input-file layout. Each heading is built from padded
 * column labels joined by the inherited Separator and passed to Output. Most methods then write a
 * second row, LinePrefix followed by one dash run per column, each as wide as its label above, so
 * a heading and its rule line up. Three methods also hand back a width through an out parameter.
 * The only state used is what TableWriter provides; each method writes its lines immediately, so
 * the caller's call order sets where each heading appears.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

internal class VersionWriter51013 : TableWriter
{
	/// <summary>
	/// Internal rather than private, so this label can be used outside the class as well as by
	/// WriteEmptySection.
	/// </summary>
	internal const string TitleNote = ";;Project Title/Notes";

	/// <summary>
	/// Used only under the nine-character "Format   " label in WriteColumnHeaders; no other
	/// inherited dash run has that width.
	/// </summary>
	private const string DashNine = "---------";

	/// <summary>
	/// Matches the eighteen-character "X-Coord" and "Y-Coord" labels shared by the four coordinate
	/// headings below.
	/// </summary>
	private const string DashEighteen = "------------------";

	internal VersionWriter51013(SwmmInputWriter inputWriter) : base(inputWriter)
	{
	}

	/// <summary>
	/// Writes the single title/notes comment line and no dash rule.
	/// </summary>
	internal override void WriteEmptySection()
	{
	    Output(TitleNote);
	}

	/// <summary>
	/// Writes only the label row; unlike most headings here, no dash rule follows.
	/// </summary>
	internal override void WriteTitle()
	{
        Output(";;Option            " + Separator + "Value");
	}

	internal override void WriteUnitsRow()
	{
        string s = ";;Data Source   " + Separator + "Parameters";
		Output(s);
		// One sixteen-dash run follows the prefix, so the rule spans only the column after the
		// first label.
		Output(LinePrefix + Separator + DashSixteen);
	}

	internal override void WriteDividerRow()
	{
        // There are nine labels and eight dash runs after LinePrefix: one sixteen-wide run under
        // "Rain Gage/Month", then seven eight-wide runs under Response through Dinit, each label
        // padded to eight characters.
        string s = ";;Hydrograph    " + Separator + "Rain Gage/Month " + Separator + "Response" + Separator + "R       " + Separator + "T       " + Separator + "K       " + Separator + "Dmax    " + Separator + "Drecov  " + Separator + "Dinit   ";
		Output(s);
        s = LinePrefix + Separator + DashSixteen + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight;
		Output(s);
	}

	internal override void WriteColumnHeaders(out int columnWidth)
	{
		// Tells the caller a width of 16. This is set before any line is written, so the value is
		// the same whatever Output does.
		columnWidth = 16;
        string s = ";;Name          " + Separator + "Format   " + Separator + "Interval" + Separator + "SCF     " + Separator + "Source    ";
		Output(s);
        // Four runs of 9, 8, 8 and 10 dashes sit under "Format   ", "Interval", "SCF     " and
        // "Source    ".
        s = LinePrefix + Separator + DashNine + Separator + DashEight + Separator + DashEight + Separator + DashTen;
		Output(s);
	}

	internal override void WriteParameterHeader()
	{
        // Label row only, with no dash rule after it.
        string s = ";;Parameter   " + Separator + "Subcatchment    " + Separator + "Monthly Adjustments";
		Output(s);
	}

	internal override void WriteHeadlossHeader()
	{
        string s = ";;Name          " + Separator + "Type/Layer" + Separator + "Parameters";
		Output(s);
        // Built with a format string instead of LinePrefix and the dash constants; {0} takes
        // Separator in both gaps, and each ten-dash run sits under the ten-character "Type/Layer"
        // and "Parameters" slots.
        s = string.Format(";;--------------{0}----------{0}----------", Separator);
		Output(s);
	}

	internal override void WriteValueHeader()
	{
        string s = ";;Name          " + Separator + "Rain Gage       " + Separator + "Outlet          " + Separator + "Area    " + Separator + "%Imperv " + Separator + "Width   " + Separator + "%Slope  " + Separator + "CurbLen " + Separator + "SnowPack        ";
		Output(s);
        // Eight runs after the prefix: 16 for the gage and the outlet, 8 for each of the five
        // numeric columns, and 16 for SnowPack.
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashSixteen;
		Output(s);
	}

	internal override void WriteCompactRuleRow()
	{
        string s = ";;Subcatchment  " + Separator + "Suction   " + Separator + "Ksat      " + Separator + "IMD       ";
		Output(s);
        s = LinePrefix + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteMinimalRuleRow()
	{
        // The middle heading is ten blank characters, yet the rule still writes a ten-dash run
        // under it so that DryTime stays aligned.
        string s = ";;Subcatchment  " + Separator + "CurveNum  " + Separator + "          " + Separator + "DryTime   ";
		Output(s);
        s = LinePrefix + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteCoeffHeader()
	{
        string s = ";;Subcatchment  " + Separator + "LID Process     " + Separator + "Number " + Separator + "Area      " + Separator + "Width     " + Separator + "InitSat   " + Separator + "FromImp   " + Separator + "ToPerv    " + Separator + "RptFile                 " + Separator + "DrainTo         " + Separator + "FromPerv  ";
		Output(s);
        // Two literal runs cover widths no constant supplies: seven dashes under "Number " and
        // twenty-four under the RptFile label.
        s = LinePrefix + Separator + DashSixteen + Separator + "-------" + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + "------------------------" + Separator + DashSixteen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteFlagColumns(out int columnWidth)
	{
		// Hands back 14, which differs from the 16 used by WriteColumnHeaders.
		columnWidth = 14;
        string s = ";;Name          " + Separator + "Por   " + Separator + "WP    " + Separator + "FC    " + Separator + "Ksat  " + Separator + "Kslope" + Separator + "Tslope" + Separator + "ETu   " + Separator + "ETs   " + Separator + "Seep  " + Separator + "Ebot  " + Separator + "Egw   " + Separator + "Umc   " + Separator + "ETupat ";
		Output(s);
        s = LinePrefix;
		// Thirteen passes, one per parameter label from Por through ETupat, each adding a six-dash
		// run under a six-character label.
		for (int i = 0; i < 13; i++)
		{
            s = s + Separator + DashSix;
		}
		Output(s);
	}

	internal override void WriteFooterColumns()
	{
        string s = ";;Subcatchment  " + Separator + "Aquifer         " + Separator + "Node            " + Separator + "Esurf " + Separator + "A1    " + Separator + "B1    " + Separator + "A2    " + Separator + "B2    " + Separator + "A3    " + Separator + "Dsw   " + Separator + "Egwt  " + Separator + "Ebot  " + Separator + "Wgr   " + Separator + "Umc   ";
		Output(s);
        // Holds four six-dash columns. Used twice and then extended by three more, it gives 4 + 4
        // + 3 = 11 runs, one per label from Esurf to Umc.
        string format = Separator + DashSix + Separator + DashSix + Separator + DashSix + Separator + DashSix;
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + format + format;
        s = s + Separator + DashSix + Separator + DashSix + Separator + DashSix;
		Output(s);
	}

	internal override void WriteDoubleRuleRow()
	{
        string s = ";;Name          " + Separator + "Elevation " + Separator + "MaxDepth  " + Separator + "InitDepth " + Separator + "SurDepth  " + Separator + "Aponded   ";
		Output(s);
        s = LinePrefix + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	/// <summary>
	/// The flag argument is not read, so the output is the same for true and false.
	/// </summary>
	internal override void WriteOptionalColumns(bool bool_0)
	{
        string s = ";;Name          " + Separator + "Elevation " + Separator + "Type      " + Separator + "Stage Data      " + Separator + "Gated   " + Separator + "Route To        ";
		Output(s);
        // Five runs: ten each for Elevation and Type, sixteen for Stage Data, eight for Gated and
        // sixteen for Route To.
        s = LinePrefix + Separator + DashTen + Separator + DashTen + Separator + DashSixteen + Separator + DashEight + Separator + DashSixteen;
		Output(s);
	}

	internal override void WriteRowSeparator()
	{
        string s = ";;Name          " + Separator + "Elevation " + Separator + "Diverted Link   " + Separator + "Type      " + Separator + "Parameters";
		Output(s);
        // The run widths 10, 16, 10, 10 follow the label widths of Elevation, Diverted Link, Type
        // and Parameters.
        s = LinePrefix + Separator + DashTen + Separator + DashSixteen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteStatusHeader()
	{
        string s = ";;Name          " + Separator + "Elev.   " + Separator + "MaxDepth  " + Separator + "InitDepth " + Separator + "Shape      " + Separator + "Curve Name/Params           " + Separator + "SurDepth" + Separator + "Fevap   " + Separator + "Psi     " + Separator + "Ksat    " + Separator + "IMD     ";
		Output(s);
        // Literal runs of eleven and twenty-eight dashes match the "Shape" and "Curve Name/Params"
        // labels, which no dash constant fits.
        s = LinePrefix + Separator + DashEight + Separator + DashTen + Separator + DashTen + Separator + "-----------" + Separator + "----------------------------" + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight;
		Output(s);
	}

	internal override void WriteWideDivider()
	{
        string s = ";;Name          " + Separator + "From Node       " + Separator + "To Node         " + Separator + "Length    " + Separator + "Roughness " + Separator + "InOffset  " + Separator + "OutOffset " + Separator + "InitFlow  " + Separator + "MaxFlow   ";
		Output(s);
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteKindHeader()
	{
        string s = ";;Name          " + Separator + "From Node       " + Separator + "To Node         " + Separator + "Pump Curve      " + Separator + "Status  " + Separator + "Startup " + Separator + "Shutoff ";
		Output(s);
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + Separator + DashSixteen + Separator + DashEight + Separator + DashEight + Separator + DashEight;
		Output(s);
	}

	internal override void WriteCodeHeader()
	{
        string s = ";;Name          " + Separator + "From Node       " + Separator + "To Node         " + Separator + "Type        " + Separator + "Offset    " + Separator + "Qcoeff    " + Separator + "Gated   " + Separator + "CloseTime ";
		Output(s);
        // The twelve-dash literal sits under the twelve-character "Type" label; Gated gets an
        // eight-wide run and the other numeric columns ten.
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + Separator + "------------" + Separator + DashTen + Separator + DashTen + Separator + DashEight + Separator + DashTen;
		Output(s);
	}

	internal override void WriteSurchargeHeader()
	{
        string s = ";;Name          " + Separator + "From Node       " + Separator + "To Node         " + Separator + "Type        " + Separator + "CrestHt   " + Separator + "Qcoeff    " + Separator + "Gated   " + Separator + "EndCon  " + Separator + "EndCoeff  " + Separator + "Surcharge " + Separator + "RoadWidth " + Separator + "RoadSurf  " + Separator + "Coeff. Curve";
		Output(s);
        // Twelve runs, one per label after Name: 16, 16 for the nodes, 12 for Type, then tens and
        // eights, ending with 16 for "Coeff. Curve".
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + Separator + "------------" + Separator + DashTen + Separator + DashTen + Separator + DashEight + Separator + DashEight + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashSixteen;
		Output(s);
	}

	internal override void WriteFlowHeader()
	{
        string s = ";;Name          " + Separator + "From Node       " + Separator + "To Node         " + Separator + "Offset    " + Separator + "Type            " + Separator + "QTable/Qcoeff   " + Separator + "Qexpon    " + Separator + "Gated   ";
		Output(s);
        // "Type" and "QTable/Qcoeff" are sixteen wide here, not ten or twelve as in the headings
        // above, so their runs use DashSixteen.
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + Separator + DashTen + Separator + DashSixteen + Separator + DashSixteen + Separator + DashTen + Separator + DashEight;
		Output(s);
	}

	internal override void WriteLinkRule()
	{
        string s = ";;Link          " + Separator + "Shape       " + Separator + "Geom1           " + Separator + "Geom2     " + Separator + "Geom3     " + Separator + "Geom4     " + Separator + "Barrels   " + Separator + "Culvert   ";
		Output(s);
        // The twelve-dash literal matches the "Shape" label, and Geom1 alone is sixteen wide.
        s = LinePrefix + Separator + "------------" + Separator + DashSixteen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteAreaHeader()
	{
        string s = ";;Link          " + Separator + "Kentry    " + Separator + "Kexit     " + Separator + "Kavg      " + Separator + "Flap Gate " + Separator + "Seepage   ";
		Output(s);
        s = LinePrefix + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteSlopeHeader()
	{
        string s = ";;Name          " + Separator + "Units " + Separator + "Crain     " + Separator + "Cgw       " + Separator + "Crdii     " + Separator + "Kdecay    " + Separator + "SnowOnly  " + Separator + "Co-Pollutant    " + Separator + "Co-Frac   " + Separator + "Cdwf      " + Separator + "Cinit     ";
		Output(s);
        // The first run is six wide, for the six-character "Units " label; "Co-Pollutant" gets
        // sixteen and every other column ten.
        s = LinePrefix + Separator + DashSix + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashSixteen + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteGroupRule()
	{
        // The labels span two rows. This first row has a blank sixteen-character lead and the
        // upper words, and the next row starts with Name and puts the lower words under them, so
        // both rows are written before the single rule.
        string s = ";;              " + Separator + "Sweeping  " + Separator + "Fraction  " + Separator + "Last      ";
		Output(s);
        s = ";;Name          " + Separator + "Interval  " + Separator + "Available " + Separator + "Swept     ";
		Output(s);
        s = LinePrefix + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteTypeRule()
	{
        string s = ";;Land Use      " + Separator + "Pollutant       " + Separator + "Function  " + Separator + "Coeff1    " + Separator + "Coeff2    " + Separator + "Coeff3    " + Separator + "Per Unit  ";
		Output(s);
        s = LinePrefix + Separator + DashSixteen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteOutletHeader()
	{
        string s = ";;Land Use      " + Separator + "Pollutant       " + Separator + "Function  " + Separator + "Coeff1    " + Separator + "Coeff2    " + Separator + "SweepRmvl " + Separator + "BmpRmvl   ";
		Output(s);
        s = LinePrefix + Separator + DashSixteen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteInletRule()
	{
        string s = ";;Subcatchment  " + Separator + "Pollutant       " + Separator + "Buildup   ";
		Output(s);
        s = LinePrefix + Separator + DashSixteen + Separator + DashTen;
		Output(s);
	}

	internal override void WriteLengthHeader(out int columnWidth)
	{
		// Hands back 18, the same width as the DashEighteen runs under X-Coord and Y-Coord.
		columnWidth = 18;
        string s = ";;Node          " + Separator + "X-Coord           " + Separator + "Y-Coord           ";
		Output(s);
        s = LinePrefix + Separator + DashEighteen + Separator + DashEighteen;
		Output(s);
	}

	internal override void WriteSlopeRule()
	{
        // Same two eighteen-wide coordinate columns as WriteLengthHeader; only the first label
        // differs.
        string s = ";;Link          " + Separator + "X-Coord           " + Separator + "Y-Coord           ";
		Output(s);
        s = LinePrefix + Separator + DashEighteen + Separator + DashEighteen;
		Output(s);
	}

	internal override void WriteDepthHeader()
	{
        // Same coordinate layout, headed by Subcatchment.
        string s = ";;Subcatchment  " + Separator + "X-Coord           " + Separator + "Y-Coord           ";
		Output(s);
        s = LinePrefix + Separator + DashEighteen + Separator + DashEighteen;
		Output(s);
	}

	internal override void WriteVolumeHeader()
	{
        // Same coordinate layout, headed by Gage.
        string s = ";;Gage          " + Separator + "X-Coord           " + Separator + "Y-Coord           ";
		Output(s);
        s = LinePrefix + Separator + DashEighteen + Separator + DashEighteen;
		Output(s);
	}

	internal override void WriteTimeHeader()
	{
        string s = ";;Node          " + Separator + "Constituent     " + Separator + "Time Series     " + Separator + "Type    " + Separator + "Mfactor " + Separator + "Sfactor " + Separator + "Baseline" + Separator + "Pattern";
		Output(s);
        // Seven runs after the prefix: sixteen each for Constituent and Time Series, then eight
        // for each of the last five columns. The seven-character "Pattern" label still gets an
        // eight-dash run.
        s = LinePrefix + Separator + DashSixteen + Separator + DashSixteen + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight + Separator + DashEight;
		Output(s);
	}

	internal override void WriteRegimeHeader()
	{
        string s = ";;Node          " + Separator + "Constituent     " + Separator + "Baseline  " + Separator + "Patterns  ";
		Output(s);
        // Three runs: sixteen under Constituent and ten each under Baseline and Patterns.
        s = LinePrefix + Separator + DashSixteen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}
}
