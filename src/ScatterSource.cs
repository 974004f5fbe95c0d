/*
 * Names one scatter data series by project, dataset, variable and units, writes it as a slash or
 * tab line, and compares two sources. A project equal to the open SWMM or EPANET project's output
 * file is written blank, and Matches fills a blank project with that path.
 */
using System;
using PCSWMM;

internal class ScatterSource
{
	internal string Project;

	internal string Dataset;

	internal string Variable;

	internal string Units;

	public override string ToString()
	{
		string text = ((Project != null && !IsCurrentProject()) ? Project : string.Empty);
		return string.Format("{0}/{1}/{2}/{3}", text, Dataset, Variable, Units);
	}

	private bool IsCurrentProject()
	{
		FormMain formMain = AppContext.MainForm;
		if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
		{
			if (formMain.ActiveProject != null && AppHelpers.EqualsIgnoreCaseTrimmed(Project, formMain.ActiveProject.OutputFilePath))
			{
				return true;
			}
		}
		return false;
	}

	public string ToTabLine()
	{
		string text = ((Project != null && !IsCurrentProject()) ? Project : string.Empty);
		return string.Format("{0}\t{1}\t{2}\t{3}", text, Dataset, Variable, Units);
	}

	/// <summary>
	/// A blank project on either source is filled in place before comparing. The other's variable
	/// may carry a suffix from " (": "Flow (CFS)" matches "Flow", but " (" at the very start does
	/// not. Any exception counts as no match.
	/// </summary>
	public bool Matches(ScatterSource other)
	{
		try
		{
			if (string.IsNullOrEmpty(other.Project))
			{
				other.Project = GetCurrentProjectPath();
			}
			if (string.IsNullOrEmpty(Project))
			{
				Project = GetCurrentProjectPath();
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(other.Project, Project))
			{
				return false;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(other.Dataset, Dataset))
			{
				return false;
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(other.Variable, Variable))
			{
				int num = other.Variable.IndexOf(" (");
				if (num <= 0)
				{
					return false;
				}
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(other.Variable.Substring(0, num), Variable))
				{
					return false;
				}
			}
			if (!AppHelpers.EqualsIgnoreCaseTrimmed(other.Units, Units))
			{
				return false;
			}
			return true;
		}
		catch
		{
			return false;
		}
	}

	private string GetCurrentProjectPath()
	{
		string result = null;
		FormMain formMain = AppContext.MainForm;
		if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
		{
			if (formMain.ActiveProject != null)
			{
				result = formMain.ActiveProject.OutputFilePath;
			}
		}
		return result;
	}
}
