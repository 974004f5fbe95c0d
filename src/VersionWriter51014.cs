/// <summary>
/// Keeps every heading of VersionWriter51013 but sends WriteShortRuleRow, WriteCompactRuleRow and
/// WriteMinimalRuleRow to one private helper. All three then write the same Subcatchment row with
/// five ten-wide generic Param columns, followed by five ten-dash runs.
/// </summary>
internal class VersionWriter51014 : VersionWriter51013
{
	internal VersionWriter51014(SwmmInputWriter inputWriter) : base(inputWriter)
	{
	}

	internal override void WriteShortRuleRow()
	{
		this.WriteParameterColumns();
	}

	internal override void WriteCompactRuleRow()
	{
		this.WriteParameterColumns();
	}

	internal override void WriteMinimalRuleRow()
	{
		this.WriteParameterColumns();
	}

	private void WriteParameterColumns()
	{
        string s = ";;Subcatchment  " + Separator + "Param1    " + Separator + "Param2    ";
        s += Separator + "Param3    " + Separator + "Param4    " + Separator + "Param5    ";
		Output(s);
        s = LinePrefix + Separator + DashTen + Separator + DashTen;
        s += Separator + DashTen + Separator + DashTen + Separator + DashTen;
		Output(s);
	}
}
