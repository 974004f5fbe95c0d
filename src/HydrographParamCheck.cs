/*
 * Flags hydrographs in list 25 for which some index i from 0 to 12 meets two conditions. Params
 * must hold a positive number somewhere in its 3x3 block, and an InitAbs row must differ from its
 * column 0 in column 1 or 2. This applies only when LeftMargin() is below 50015. The first such i
 * writes one line and registers the step. The while(true) loop then breaks, so each hydrograph is
 * reported at most once, but AddItem runs once per flagged hydrograph.
 */
using System;


internal class HydrographParamCheck : UpgradeStep
{
	internal HydrographParamCheck(SwmmVersionSwitcher switcher)
		: base(switcher)
	{
	}

	internal override void Execute()
	{
		if (!(Project().LeftMargin() < 50015.0))
		{
			return;
		}
		foreach (PCSWMM.THydrograph value in Project().Project().Lists[25].Values)
		{
			bool flag = false;
			int i = 0;
			while (true)
			{
				if (i < 13)
				{
					flag = false;
					int j = 0;
					for (; j < 3; j++)
					{
						int k = 0;
						while (k < 3)
						{
							if (!string.IsNullOrEmpty(value.Params[i, j, k]) && !(Convert.ToDouble(value.Params[i, j, k]) <= 0.0))
							{
								flag = true;
								break;
							}
							k++;
						}
						if (flag)
						{
							break;
						}
					}
					if (flag)
					{
						flag = false;
						j = 0;
						for (; j < 3; j++)
						{
							int k = 1;
							while (k < 3)
							{
								// Values are compared as strings, so "1" and "1.0" count as
								// different.
								if (!string.IsNullOrEmpty(value.InitAbs[i, j, k]) && value.InitAbs[i, j, k] != value.InitAbs[i, j, 0])
								{
									flag = true;
									break;
								}
								k++;
							}
							if (flag)
							{
								break;
							}
						}
					}
					if (!flag)
					{
						i++;
						continue;
					}
				}
				if (flag)
				{
					Project().WriteLine(string.Format(Localizer2.GetLocalizedString("3613"), value.ID, Project().Title()));
					Project().AddItem(this);
				}
				break;
			}
		}
	}

	internal override void Undo()
	{
		// Undo touches every hydrograph and every row without rechecking the threshold. Column 0
		// is the reference copied into columns 1 and 2.
		foreach (PCSWMM.THydrograph value in Project().Project().Lists[25].Values)
		{
			for (int i = 0; i < 13; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					for (int k = 1; k < 3; k++)
					{
						value.InitAbs[i, j, k] = value.InitAbs[i, j, 0];
					}
				}
			}
		}
	}
}
