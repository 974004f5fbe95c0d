/*
 * Runs a water-network simulation through one of two native EPANET libraries, chosen by the
 * version given to the constructor, and reports progress as it goes. RunWithProgress derives the
 * report and output paths, then RunCore opens the network, solves hydraulics, solves quality,
 * writes the report and closes the engine, stopping at the first stage that fails. Each small
 * wrapper method switches on the stored version and calls the same entry point in either the
 * legacy or the current library, so both libraries expose one shared step-by-step sequence.
 * Because these entry points take no project handle, the native library holds the open network as
 * shared state between calls.
 */
using PCSWMM.EPANET;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class EngineWrapper
{
    /// <summary>
    /// Index order must match the numeric values of VEPANET, since GetVersionName indexes this
    /// array by enum value and TryParseVersion casts the found index back to the enum.
    /// </summary>
    public static readonly string[] VersionNames = new string[] { "2.00.12", "2.2" };
    public const long SecondsPerDay = 86400L;
    public const VEPANET Version2012 = VEPANET.EPANET2_0_12;
    public const VEPANET Version22 = VEPANET.EPANET2_2;
    public const VEPANET DefaultVersion = VEPANET.EPANET2_2;
    public const double LegacyVersionCode = 20012;
    public const double CurrentVersionCode = 20201;
    /// <summary>
    /// Decides which native library every wrapper method calls: EPANET2_0_12 goes to the legacy
    /// library, and any other value goes to the current one.
    /// </summary>
    private VEPANET engineVersion;
    private int option;

    public EngineWrapper(VEPANET version, int option = 0)
    {
        engineVersion = version;
        this.option = option;
    }

    /// <summary>
    /// duration is in seconds, since ProgressState.Update converts elapsed days to seconds before
    /// dividing by it. The report and output files sit beside the input with their extensions
    /// replaced, so "net.inp" yields "net.rpt" and "net.out". The counter runs from 0 to 100 and is
    /// finished after RunCore returns, whatever the result.
    /// </summary>
    public int RunWithProgress(string inputFile, double duration)
    {
        var progressState = new EngineWrapper.ProgressState();
        progressState.totalDuration = duration;
        string reportFile = System.IO.Path.ChangeExtension(inputFile, ".rpt");
        string outputFile = System.IO.Path.ChangeExtension(inputFile, ".out");
        progressState.progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("1242"), System.IO.Path.GetFileName(inputFile)), 100, true);
        progressState.lastPercent = 0;
        int result = RunCore(inputFile, reportFile, outputFile, progressState.Update, new Func<bool>(EngineWrapper.ShouldCancel), new Action(EngineWrapper.OnHydraulicsSolved), new Action<int>(EngineWrapper.OnCompleted));
        progressState.progress.Finish();
        return result;
    }

    /// <summary>
    /// Uses the handle-based API of the current library whatever engineVersion holds: it creates a
    /// project, opens, solves hydraulics then quality, reports, and deletes the handle. The value
    /// returned is the result of creating the project.
    /// </summary>
    private int RunProject(string inputFile, string reportFile, string outputFile)
    {
        IntPtr project = IntPtr.Zero;
        int result = EngineWrapper.CurrentEngine.CurrentNative.EN_createproject(ref project);
        EngineWrapper.CurrentEngine.CurrentNative.EN_open(project, inputFile, reportFile, outputFile);
        EngineWrapper.CurrentEngine.CurrentNative.EN_solveH(project);
        EngineWrapper.CurrentEngine.CurrentNative.EN_solveQ(project);
        EngineWrapper.CurrentEngine.CurrentNative.EN_report(project);
        EngineWrapper.CurrentEngine.CurrentNative.EN_deleteproject(project);
        return result;
    }

    /// <summary>
    /// Returns 0 on success, or the code of the first stage that failed. onCompleted is called only
    /// when the network opened, but CloseEngine runs in every case so the native library is closed
    /// even after a failed open.
    /// </summary>
    internal int RunCore(string inputFile, string reportFile, string outputFile, Action<DateTime, double, int> onProgress, Func<bool> shouldCancel, Action onHydraulicsSolved, Action<int> onCompleted)
    {
        int error = OpenNetwork(inputFile, reportFile, outputFile);
        if (error == 0)
        {
            error = SolveHydraulics(onProgress, shouldCancel);
            if (error == 0)
            {
                // Runs between the two solvers, after the hydraulic results have been saved.
                onHydraulicsSolved();
                error = SolveQuality(onProgress, shouldCancel);
            }
            if (error == 0)
            {
                Report();
            }
            onCompleted(error);
        }
        CloseEngine();
        return error;
    }

    /// <summary>
    /// Maps the enum to its display name by numeric value; any value outside the array gives
    /// "Unknown" rather than an exception.
    /// </summary>
    public static string GetVersionName(VEPANET version)
    {
        int index = (int)version;
        if (index >= 0 && index < EngineWrapper.VersionNames.Length)
        {
            return EngineWrapper.VersionNames[index];
        }
        return "Unknown";
    }

    /// <summary>
    /// Only the legacy version gets LegacyVersionCode; every other value, including ones not
    /// listed, gets CurrentVersionCode.
    /// </summary>
    public static double GetVersionCode(VEPANET version)
    {
        double result;
        switch (version)
        {
            case VEPANET.EPANET2_0_12:
                result = LegacyVersionCode;
                break;
            default:
                result = CurrentVersionCode;
                break;
        }
        return result;
    }

    /// <summary>
    /// An unrecognised name silently gives EPANET2_2, because the found flag is discarded.
    /// </summary>
    public static VEPANET ParseVersion(string versionName)
    {
        bool found;
        return TryParseVersion(versionName, out found);
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "2.2" matches but "2.20" or " 2.2" do not, and
    /// found stays false. The first matching index is used and cast to the enum.
    /// </summary>
    public static VEPANET TryParseVersion(string versionName, out bool found)
    {
        VEPANET result = VEPANET.EPANET2_2;
        found = false;
        for (int i = 0; i < EngineWrapper.VersionNames.Length; i++)
        {
            if (EngineWrapper.VersionNames[i] == versionName)
            {
                result = (VEPANET)i;
                found = true;
                break;
            }
        }
        return result;
    }

    internal static bool IsBeta(VEPANET version)
    {
        return false;
    }

    /// <summary>
    /// True only for EPANET2_0_12.
    /// </summary>
    internal static bool IsLegacyVersion(VEPANET version)
    {
        bool result = false;
        if (version == VEPANET.EPANET2_0_12)
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// The process-wide current directory is changed to the input file's folder before opening, so
    /// relative paths resolve against it and every later relative path in the process sees the
    /// change. Any failure here, for instance a path with no directory part, is written to the
    /// console and rethrown, so no native call is made. Otherwise the native open code is returned,
    /// where 0 means success.
    /// </summary>
    public int OpenNetwork(string inputFile, string reportFile, string outputFile)
    {
        try
        {
            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(inputFile));
        }
        catch (Exception ex)
        {
            Console.Write(ex.Message);
            throw;
        }
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENopen(inputFile, reportFile, outputFile);
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENopen(inputFile, reportFile, outputFile);
                break;
        }
        return result;
    }

    internal int Report()
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENreport();
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENreport();
                break;
        }
        return result;
    }

    internal void CloseEngine()
    {
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                EngineWrapper.LegacyEngine.LegacyNative.ENclose();
                break;
            default:
                EngineWrapper.CurrentEngine.CurrentNative.ENclose();
                break;
        }
    }

    internal int OpenHydraulics()
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENopenH();
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENopenH();
                break;
        }
        return result;
    }

    internal int InitHydraulics()
    {
        int result;
        // A save flag of 1 keeps the hydraulic results in the engine's hydraulics file, which the
        // quality solver reads later.
        int saveFlag = 1;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENinitH(saveFlag);
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENinitH(saveFlag);
                break;
        }
        return result;
    }

    /// <summary>
    /// time receives the current simulation time in seconds computed by the native solver.
    /// </summary>
    internal int RunHydraulics(ref long time)
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENrunH(ref time);
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENrunH(ref time);
                break;
        }
        return result;
    }

    /// <summary>
    /// timeStep receives the seconds until the next hydraulic time; a value of 0 tells the caller
    /// the simulation period is over.
    /// </summary>
    internal int NextHydraulicStep(ref long timeStep)
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENnextH(ref timeStep);
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENnextH(ref timeStep);
                break;
        }
        return result;
    }

    internal int CloseHydraulics()
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENcloseH();
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENcloseH();
                break;
        }
        return result;
    }

    internal int OpenQuality()
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENopenQ();
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENopenQ();
                break;
        }
        return result;
    }

    internal int InitQuality()
    {
        int result;
        // A save flag of 1 makes the quality results go to the output file, which Report reads.
        int saveFlag = 1;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENinitQ(saveFlag);
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENinitQ(saveFlag);
                break;
        }
        return result;
    }

    internal int RunQuality(ref long time)
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENrunQ(ref time);
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENrunQ(ref time);
                break;
        }
        return result;
    }

    internal int NextQualityStep(ref long timeStep)
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENnextQ(ref timeStep);
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENnextQ(ref timeStep);
                break;
        }
        return result;
    }

    internal int CloseQuality()
    {
        int result;
        switch (engineVersion)
        {
            case VEPANET.EPANET2_0_12:
                result = EngineWrapper.LegacyEngine.LegacyNative.ENcloseQ();
                break;
            default:
                result = EngineWrapper.CurrentEngine.CurrentNative.ENcloseQ();
                break;
        }
        return result;
    }

    /// <summary>
    /// Steps the hydraulic solver through the whole period. If opening fails the code is returned
    /// straight away and nothing is closed here.
    /// </summary>
    internal int SolveHydraulics(Action<DateTime, double, int> onProgress, Func<bool> shouldCancel)
    {
        DateTime lastUpdate = DateTime.Now;
        int error = OpenHydraulics();
        if (error != 0)
        {
            return error;
        }
        InitHydraulics();
        long time = 0L;
        long timeStep;
        double elapsedDays = 0;
        do
        {
            timeStep = 0L;
            error = RunHydraulics(ref time);
            // Codes up to 100 are treated as warnings, so the loop continues; anything above 100
            // stops it.
            if (error <= 100)
            {
                error = NextHydraulicStep(ref timeStep);
            }
            DateTime now = DateTime.Now;
            TimeSpan sinceUpdate = now - lastUpdate;
            // Progress is reported at most every 100 milliseconds, and DoEvents keeps the window
            // responsive while this loop holds the UI thread.
            if (sinceUpdate.TotalMilliseconds > 100)
            {
                Application.DoEvents();
                onProgress(now, elapsedDays, 0);
                lastUpdate = now;
            }
            // Days are added after progress is reported, so each report lags by one step. For
            // example, a 3600-second step adds 3600 / 86400 = 0.041667 days.
            elapsedDays += timeStep * 1d / 86400d;
        }
        while (timeStep != 0L && error <= 100 && !shouldCancel());
        CloseHydraulics();
        // Warning codes are turned into 0 here so that RunCore still goes on to the quality stage.
        if (error <= 100)
        {
            error = 0;
        }
        return error;
    }

    /// <summary>
    /// Follows the same loop as SolveHydraulics but over the quality steps. The final code is
    /// returned as it is, so a warning code reaches RunCore as nonzero, and RunCore treats any
    /// nonzero code as failure.
    /// </summary>
    internal int SolveQuality(Action<DateTime, double, int> onProgress, Func<bool> shouldCancel)
    {
        DateTime lastUpdate = DateTime.Now;
        int error = OpenQuality();
        if (error != 0)
        {
            return error;
        }
        InitQuality();
        long time = 0L;
        long timeStep;
        double elapsedDays = 0;
        do
        {
            error = RunQuality(ref time);
            timeStep = 0L;
            if (error <= 100)
            {
                error = NextQualityStep(ref timeStep);
            }
            DateTime now = DateTime.Now;
            TimeSpan sinceUpdate = now - lastUpdate;
            if (sinceUpdate.TotalMilliseconds > 100)
            {
                Application.DoEvents();
                onProgress(now, elapsedDays, 0);
                lastUpdate = now;
            }
            elapsedDays += timeStep * 1d / 86400d;
        }
        while (timeStep != 0L && error <= 100 && !shouldCancel());
        CloseQuality();
        return error;
    }

    /// <summary>
    /// Always false, so the solver loops end only when the step reaches 0 or an error above 100
    /// occurs.
    /// </summary>
    internal static bool ShouldCancel()
    {
        return false;
    }

    /// <summary>
    /// Hook passed to RunCore; it does nothing here.
    /// </summary>
    internal static void OnHydraulicsSolved()
    {
    }

    internal static void OnCompleted(int error)
    {
    }

    /// <summary>
    /// Declarations for the older library without a calling convention, so the platform default
    /// applies. Each one mirrors an entry point of the same name in CurrentNative.
    /// </summary>
    private class LegacyEngine
    {
        internal class LegacyNative
        {
            [DllImport("epanet2.dll", EntryPoint = "ENopen")]
            public static extern int ENopen(string inputFile, string reportFile, string outputFile);

            [DllImport("epanet2.dll", EntryPoint = "ENreport")]
            public static extern int ENreport();

            [DllImport("epanet2.dll", EntryPoint = "ENclose")]
            public static extern int ENclose();

            [DllImport("epanet2.dll", EntryPoint = "ENopenH")]
            public static extern int ENopenH();

            [DllImport("epanet2.dll", EntryPoint = "ENinitH")]
            public static extern int ENinitH(int saveFlag);

            [DllImport("epanet2.dll", EntryPoint = "ENrunH")]
            public static extern int ENrunH(ref long time);

            [DllImport("epanet2.dll", EntryPoint = "ENnextH")]
            public static extern int ENnextH(ref long timeStep);

            [DllImport("epanet2.dll", EntryPoint = "ENcloseH")]
            public static extern int ENcloseH();

            [DllImport("epanet2.dll", EntryPoint = "ENopenQ")]
            public static extern int ENopenQ();

            [DllImport("epanet2.dll", EntryPoint = "ENinitQ")]
            public static extern int ENinitQ(int saveFlag);

            [DllImport("epanet2.dll", EntryPoint = "ENrunQ")]
            public static extern int ENrunQ(ref long time);

            [DllImport("epanet2.dll", EntryPoint = "ENnextQ")]
            public static extern int ENnextQ(ref long timeStep);

            [DllImport("epanet2.dll", EntryPoint = "ENcloseQ")]
            public static extern int ENcloseQ();
        }
    }

    /// <summary>
    /// Declares the current library's single-project calls alongside its handle-based EN_ calls,
    /// all with StdCall.
    /// </summary>
    internal class CurrentEngine
    {
        internal class CurrentNative
        {
            [DllImport("epanet2_2.dll", EntryPoint = "ENepanet", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENepanet(string inputFile, string reportFile, string outputFile, IntPtr callback);

            [DllImport("epanet2_2.dll", EntryPoint = "ENopen", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENopen(string inputFile, string reportFile, string outputFile);

            [DllImport("epanet2_2.dll", EntryPoint = "ENreport", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENreport();

            [DllImport("epanet2_2.dll", EntryPoint = "ENclose", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENclose();

            [DllImport("epanet2_2.dll", EntryPoint = "ENopenH", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENopenH();

            [DllImport("epanet2_2.dll", EntryPoint = "ENinitH", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENinitH(int saveFlag);

            [DllImport("epanet2_2.dll", EntryPoint = "ENrunH", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENrunH(ref long time);

            [DllImport("epanet2_2.dll", EntryPoint = "ENnextH", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENnextH(ref long timeStep);

            [DllImport("epanet2_2.dll", EntryPoint = "ENcloseH", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENcloseH();

            [DllImport("epanet2_2.dll", EntryPoint = "ENopenQ", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENopenQ();

            [DllImport("epanet2_2.dll", EntryPoint = "ENinitQ", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENinitQ(int saveFlag);

            [DllImport("epanet2_2.dll", EntryPoint = "ENrunQ", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENrunQ(ref long time);

            [DllImport("epanet2_2.dll", EntryPoint = "ENnextQ", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENnextQ(ref long timeStep);

            [DllImport("epanet2_2.dll", EntryPoint = "ENcloseQ", CallingConvention = CallingConvention.StdCall)]
            public static extern int ENcloseQ();

            [DllImport("epanet2_2.dll", EntryPoint = "EN_createproject", CallingConvention = CallingConvention.StdCall)]
            public static extern int EN_createproject(ref IntPtr project);

            [DllImport("epanet2_2.dll", EntryPoint = "EN_open", CallingConvention = CallingConvention.StdCall)]
            public static extern int EN_open(IntPtr project, string inputFile, string reportFile, string outputFile);

            [DllImport("epanet2_2.dll", EntryPoint = "EN_solveH", CallingConvention = CallingConvention.StdCall)]
            public static extern int EN_solveH(IntPtr project);

            [DllImport("epanet2_2.dll", EntryPoint = "EN_solveQ", CallingConvention = CallingConvention.StdCall)]
            public static extern int EN_solveQ(IntPtr project);

            [DllImport("epanet2_2.dll", EntryPoint = "EN_report", CallingConvention = CallingConvention.StdCall)]
            public static extern int EN_report(IntPtr project);

            [DllImport("epanet2_2.dll", EntryPoint = "EN_deleteproject", CallingConvention = CallingConvention.StdCall)]
            public static extern int EN_deleteproject(IntPtr project);
        }
    }

    /// <summary>
    /// Turns elapsed simulation days into a whole percentage for the progress counter.
    /// </summary>
    private sealed class ProgressState
    {
        public double totalDuration;

        public int lastPercent;

        public ProgressCounter progress;

        internal void Update(DateTime timeArray, double elapsedDays, int stage)
        {
            // Days are converted back to seconds and divided by the total duration in seconds. For
            // example, 0.5 days of a 86400-second run gives 43200 * 100 / 86400 = 50. The
            // fractional part is truncated.
            int percent = (int)(elapsedDays * 86400 * 100 / totalDuration);
            // The counter only moves forward, and only when the whole percentage rises, so
            // repeated calls within the same percent do not update it.
            if (percent > lastPercent)
            {
                lastPercent = percent;
                progress.SetCurrent(percent);
            }
        }
    }
}
