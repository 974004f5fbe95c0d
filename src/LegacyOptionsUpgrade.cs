/*
 * When the target version code read through LeftMargin is below 20201, writes a line to the
 * switcher for each of options 39, 40 and 41 that is set. It registers itself with the switcher
 * only if it wrote something, so Undo can later reset those options.
 */
using PCSWMM;

internal class LegacyOptionsUpgrade : UpgradeStep
{

	private EpanetVersionSwitcher switcher;

	internal LegacyOptionsUpgrade(EpanetVersionSwitcher switcher) : base(switcher)
	{
		this.switcher = switcher;
	}

	internal override void Execute()
	{
		TOptions options = this.switcher.EpanetProject().Options;
		bool flag = false;
		if (this.switcher.LeftMargin() < 20201.0)
		{
			double num;
			// A value counts only if it parses and is above zero; "0" or unparsable text reports
			// nothing.
			if (AppHelpers.TryParseDouble(options.Data[39], out num) && num > 0.0)
			{
				flag = true;
				this.switcher.WriteLine(string.Format(this.switcher.Footer(), ModelConstants.OptionColumnList()[11].Caption, this.switcher.Title()));
			}
			if (AppHelpers.TryParseDouble(options.Data[40], out num) && num > 0.0)
			{
				flag = true;
				this.switcher.WriteLine(string.Format(this.switcher.Footer(), ModelConstants.OptionColumnList()[12].Caption, this.switcher.Title()));
			}
			// A trimmed, case-insensitive "PDA" reports four captions through the Header format
			// rather than Footer.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(options.Data[41], "PDA"))
			{
				flag = true;
				this.switcher.WriteLine(string.Format(this.switcher.Header(), ModelConstants.OptionColumnList()[13].Caption, this.switcher.Title()));
				this.switcher.WriteLine(string.Format(this.switcher.Header(), ModelConstants.OptionColumnList()[14].Caption, this.switcher.Title()));
				this.switcher.WriteLine(string.Format(this.switcher.Header(), ModelConstants.OptionColumnList()[15].Caption, this.switcher.Title()));
				this.switcher.WriteLine(string.Format(this.switcher.Header(), ModelConstants.OptionColumnList()[16].Caption, this.switcher.Title()));
			}
		}
		if (flag)
		{
			this.switcher.AddItem(this);
		}
	}

	internal override void Undo()
	{
		TOptions options = this.switcher.EpanetProject().Options;
		// These are the values the checks above treat as nothing to report.
		options.Data[39] = "0";
		options.Data[40] = "0";
		options.Data[41] = "DDA";
	}
}
