// Stand-in for the runner program runswmm5.exe, which the program starts from its own folder: it
// runs a model through the engine stand-ins (-r: stormwater engine, -r2: water distribution
// engine) and exits with the engine's error code (0 = success). It sends no progress messages to
// the window (window messages don't cross processes here): the window learns of the end of the
// run from the process exit. The first-start tasks (-convert, -lookup, -checkVC2015) have nothing
// to do here, and -createMDB makes no database (the caller then falls back to its template).
// Only what the program starts it with.
using System;
using System.IO;
using System.Runtime.InteropServices;

internal static class Program
{
	private static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			return Fail("no command");
		}
		switch (args[0])
		{
		case "-r":
			// -r "input" "window handle" "engine version" "mode" "duration"
			return args.Length >= 2 ? ExitCode(RunSwmm(args[1])) : Fail("no input file");
		case "-r2":
			// -r2 "input" "window handle" "engine version" "mode" "duration"
			return args.Length >= 2 ? ExitCode(RunEpanet(args[1], args.Length >= 4 && args[3] == "EPANET2_0_12")) : Fail("no input file");
		case "-convert":
		case "-lookup":
		case "-checkVC2015":
			return 0;
		case "-createMDB":
			return Fail("cannot create an Access database");
		default:
			return Fail("unknown command " + args[0]);
		}
	}

	private static int Fail(string message)
	{
		Console.Error.WriteLine("runswmm5: " + message);
		return 1;
	}

	// Exit codes above 255 would wrap around (to 0 for 256), so they are capped.
	private static int ExitCode(int error)
	{
		return error > 255 ? 255 : error;
	}

	private static int RunSwmm(string inputFile)
	{
		string reportFile = Path.ChangeExtension(inputFile, ".rpt");
		string outputFile = Path.ChangeExtension(inputFile, ".out");
		int error = Swmm.swmm_open(inputFile, reportFile, outputFile);
		if (error == 0)
		{
			error = Swmm.swmm_start(1);
			if (error == 0)
			{
				double elapsedDays = 0.0;
				do
				{
					error = Swmm.swmm_step(ref elapsedDays);
				}
				while (elapsedDays > 0.0 && error == 0);
			}
			int endError = Swmm.swmm_end();
			if (error == 0)
			{
				error = endError;
			}
			float runoffError = 0f, flowError = 0f, qualityError = 0f;
			Swmm.swmm_getMassBalErr(ref runoffError, ref flowError, ref qualityError);
		}
		Swmm.swmm_close();
		return error;
	}

	// The same order as the program's own run: open, hydraulics, quality, report, close. Codes of
	// 100 and below are warnings.
	private static int RunEpanet(string inputFile, bool legacy)
	{
		string reportFile = Path.ChangeExtension(inputFile, ".rpt");
		string outputFile = Path.ChangeExtension(inputFile, ".out");
		int error = legacy ? Epanet2.ENopen(inputFile, reportFile, outputFile) : Epanet22.ENopen(inputFile, reportFile, outputFile);
		if (error == 0)
		{
			error = legacy ? Epanet2.ENopenH() : Epanet22.ENopenH();
			if (error == 0)
			{
				if (legacy) Epanet2.ENinitH(1); else Epanet22.ENinitH(1);
				long time = 0L, timeStep;
				do
				{
					timeStep = 0L;
					error = legacy ? Epanet2.ENrunH(ref time) : Epanet22.ENrunH(ref time);
					if (error <= 100)
					{
						error = legacy ? Epanet2.ENnextH(ref timeStep) : Epanet22.ENnextH(ref timeStep);
					}
				}
				while (timeStep != 0L && error <= 100);
				if (legacy) Epanet2.ENcloseH(); else Epanet22.ENcloseH();
				if (error <= 100)
				{
					error = 0;
				}
			}
			if (error == 0)
			{
				error = legacy ? Epanet2.ENopenQ() : Epanet22.ENopenQ();
				if (error == 0)
				{
					if (legacy) Epanet2.ENinitQ(1); else Epanet22.ENinitQ(1);
					long time = 0L, timeStep;
					do
					{
						error = legacy ? Epanet2.ENrunQ(ref time) : Epanet22.ENrunQ(ref time);
						timeStep = 0L;
						if (error <= 100)
						{
							error = legacy ? Epanet2.ENnextQ(ref timeStep) : Epanet22.ENnextQ(ref timeStep);
						}
					}
					while (timeStep != 0L && error <= 100);
					if (legacy) Epanet2.ENcloseQ(); else Epanet22.ENcloseQ();
				}
			}
			if (error == 0)
			{
				error = legacy ? Epanet2.ENreport() : Epanet22.ENreport();
			}
		}
		if (legacy) Epanet2.ENclose(); else Epanet22.ENclose();
		return error;
	}

	private static class Swmm
	{
		[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int swmm_open(string inputFile, string reportFile, string outputFile);

		[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int swmm_start(int saveFlag);

		[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int swmm_step(ref double elapsedTime);

		[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int swmm_end();

		[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int swmm_getMassBalErr(ref float runoffError, ref float flowError, ref float qualityError);

		[DllImport("swmm5.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int swmm_close();
	}

	private static class Epanet2
	{
		[DllImport("epanet2.dll")] public static extern int ENopen(string inputFile, string reportFile, string outputFile);
		[DllImport("epanet2.dll")] public static extern int ENreport();
		[DllImport("epanet2.dll")] public static extern int ENclose();
		[DllImport("epanet2.dll")] public static extern int ENopenH();
		[DllImport("epanet2.dll")] public static extern int ENinitH(int saveFlag);
		[DllImport("epanet2.dll")] public static extern int ENrunH(ref long time);
		[DllImport("epanet2.dll")] public static extern int ENnextH(ref long timeStep);
		[DllImport("epanet2.dll")] public static extern int ENcloseH();
		[DllImport("epanet2.dll")] public static extern int ENopenQ();
		[DllImport("epanet2.dll")] public static extern int ENinitQ(int saveFlag);
		[DllImport("epanet2.dll")] public static extern int ENrunQ(ref long time);
		[DllImport("epanet2.dll")] public static extern int ENnextQ(ref long timeStep);
		[DllImport("epanet2.dll")] public static extern int ENcloseQ();
	}

	private static class Epanet22
	{
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENopen(string inputFile, string reportFile, string outputFile);
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENreport();
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENclose();
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENopenH();
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENinitH(int saveFlag);
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENrunH(ref long time);
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENnextH(ref long timeStep);
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENcloseH();
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENopenQ();
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENinitQ(int saveFlag);
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENrunQ(ref long time);
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENnextQ(ref long timeStep);
		[DllImport("epanet2_2.dll", CallingConvention = CallingConvention.StdCall)] public static extern int ENcloseQ();
	}
}
