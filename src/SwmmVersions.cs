using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// The SWMM engine versions a model can be run with: their names ("5.2.4"), their version numbers
/// (52004, as the engine and its output files report them) and the groups they fall in. An
/// instance is one run of the engine of a version (open, start, step, end, statistics, close).
/// </summary>
public class SwmmVersions
{
	/// <summary>The engine versions, oldest first.</summary>
	public enum SwmmVersion
	{
		SWMM5_0_013,
		SWMM5_0_018,
		SWMM5_0_022,
		SWMM5_1_007,
		SWMM5_1_907,
		SWMM5_1_912_v1,
		SWMM5_1_013,
		SWMM5_1_015,
		SWMM5_2_4
	}

	/// <summary>The names of the versions, in the order of the enum.</summary>
	internal static readonly string[] versionNames = new string[]
	{
		"5.0.013",
		"5.0.018",
		"5.0.022",
		"5.1.007",
		"5.1.907",
		"5.1.912_v1",
		"5.1.013",
		"5.1.015",
		"5.2.4"
	};

	/// <summary>The version numbers, in the order of the enum.</summary>
	private static readonly int[] versionNumbers = new int[]
	{
		50013,
		50018,
		50022,
		51007,
		// The 9xx builds are variants of 5.1.007 and 5.1.012 and have their features.
		51007,
		51012,
		51013,
		51015,
		52004
	};

	private readonly SwmmVersion version;

	public SwmmVersions(SwmmVersion version)
	{
		this.version = version;
	}

	#region Versions

	/// <summary>True for the custom builds (5.1.907 and 5.1.912_v1), which have extra options.</summary>
	internal static bool IsCustomBuild(SwmmVersion version)
	{
		return version == SwmmVersion.SWMM5_1_907 || version == SwmmVersion.SWMM5_1_912_v1;
	}

	/// <summary>True for the 5.2 versions.</summary>
	internal static bool IsVersion52(SwmmVersion version)
	{
		return GetNumber(version) >= 52000.0;
	}

	/// <summary>True for the 5.1 versions.</summary>
	internal static bool IsVersion51(SwmmVersion version)
	{
		double number = GetNumber(version);
		return number >= 51000.0 && number < 52000.0;
	}

	/// <summary>The name of a version, e.g. "5.2.4".</summary>
	internal static string GetName(SwmmVersion version)
	{
		return versionNames[(int)version];
	}

	/// <summary>The name of a version, e.g. "5.2.4".</summary>
	internal static string GetVersionName(SwmmVersion version)
	{
		return GetName(version);
	}

	/// <summary>The name of a version, e.g. "5.2.4".</summary>
	internal static string GetVersionText(SwmmVersion version)
	{
		return GetName(version);
	}

	/// <summary>The number of a version, e.g. 52004 for 5.2.4 and 51015 for 5.1.015.</summary>
	internal static double GetNumber(SwmmVersion version)
	{
		return versionNumbers[(int)version];
	}

	/// <summary>The number of a version (see GetNumber).</summary>
	internal static double GetVersionNumber(SwmmVersion version)
	{
		return GetNumber(version);
	}

	/// <summary>The number of a version (see GetNumber).</summary>
	internal static double ToVersionNumber(SwmmVersion version)
	{
		return GetNumber(version);
	}

	/// <summary>The number of a version (see GetNumber).</summary>
	internal static double GetEngineVersion(SwmmVersion version)
	{
		return GetNumber(version);
	}

	/// <summary>The number of a version as the engine reports it in its output files.</summary>
	internal static int GetVersionCode(SwmmVersion version)
	{
		return versionNumbers[(int)version];
	}

	/// <summary>The version of a name, or the newest version when the name is not known.</summary>
	internal static SwmmVersion GetVersionOrNewest(string name)
	{
		return FindVersion(name, out bool isValid);
	}

	/// <summary>
	/// The version of a name, with or without a leading "SWMM" and spaces; the newest version,
	/// with isValid false, when the name is not known.
	/// </summary>
	internal static SwmmVersion FindVersion(string name, out bool isValid)
	{
		string text = (name ?? string.Empty).Trim();
		if (text.StartsWith("SWMM", StringComparison.OrdinalIgnoreCase)) text = text.Substring(4).Trim();
		for (int i = 0; i < versionNames.Length; i++)
		{
			if (string.Equals(versionNames[i], text, StringComparison.OrdinalIgnoreCase))
			{
				isValid = true;
				return (SwmmVersion)i;
			}
		}
		isValid = false;
		return SwmmVersion.SWMM5_2_4;
	}

	/// <summary>The version of a name (see FindVersion).</summary>
	internal static SwmmVersion ParseVersion(string name, out bool isValid)
	{
		return FindVersion(name, out isValid);
	}

	/// <summary>
	/// The version named in a line such as the version line of a report file ("... VERSION
	/// 5.2.4 ..."): the first word of the line that names a version.
	/// </summary>
	internal static SwmmVersion TryParseVersion(string line, out bool isValid)
	{
		if (!string.IsNullOrEmpty(line))
		{
			foreach (string word in line.Split(new char[] { ' ', '\t', '(', ')' }, StringSplitOptions.RemoveEmptyEntries))
			{
				SwmmVersion version = FindVersion(word, out isValid);
				if (isValid) return version;
			}
		}
		isValid = false;
		return SwmmVersion.SWMM5_2_4;
	}

	/// <summary>The installer of the runtime that the 5.1.013 engine needs, beside the program.</summary>
	internal static string GetRedistInstallerPath()
	{
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vc_redist.x86.exe");
	}

	#endregion

	#region Engine run

	// One engine library serves every version (the engine stand-in, stubs/SwmmEngine); each
	// member returns the engine's error code, 0 when all is well.

	[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
	private static extern int swmm_open(string inputFile, string reportFile, string outputFile);

	[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
	private static extern int swmm_start(int saveFlag);

	[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
	private static extern int swmm_step(ref double elapsedTime);

	[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
	private static extern int swmm_end();

	[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
	private static extern int swmm_getMassBalErr(ref float runoffError, ref float flowError, ref float qualityError);

	[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
	private static extern int swmm_close();

	/// <summary>Opens the engine on an input file, with the report and output files to write.</summary>
	internal int Open(string inputFile, string reportFile, string outputFile)
	{
		return swmm_open(inputFile, reportFile, outputFile);
	}

	/// <summary>Starts the simulation; saveResults is 1 to write the output file.</summary>
	internal int Start(int saveResults)
	{
		return swmm_start(saveResults);
	}

	/// <summary>Runs one routing step; elapsedDays becomes 0 when the simulation is over.</summary>
	internal int Step(ref double elapsedDays)
	{
		return swmm_step(ref elapsedDays);
	}

	/// <summary>Ends the simulation.</summary>
	internal int End()
	{
		return swmm_end();
	}

	/// <summary>The runoff, flow routing and quality continuity errors, in percent.</summary>
	internal int GetMassBalanceErrors(ref float runoffError, ref float flowError, ref float qualityError)
	{
		return swmm_getMassBalErr(ref runoffError, ref flowError, ref qualityError);
	}

	/// <summary>Closes the engine.</summary>
	internal int Close()
	{
		return swmm_close();
	}

	#endregion
}
