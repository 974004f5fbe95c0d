using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>Gives the Windows Forms tests an X display: the one set, or an Xvfb started for the test run.</summary>
internal static class Display
{
    private static readonly object Gate = new object();

    internal static void Ensure()
    {
        lock (Gate)
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            int number = 90;
            while (File.Exists($"/tmp/.X{number}-lock"))
            {
                number++;
            }
            Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", $":{number} -screen 0 1280x1024x24 -nolisten tcp") { UseShellExecute = false });
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => xvfb.Kill();
            for (int i = 0; i < 100 && !File.Exists($"/tmp/.X11-unix/X{number}"); i++)
            {
                Thread.Sleep(50);
            }
            Environment.SetEnvironmentVariable("DISPLAY", $":{number}");
        }
    }
}
