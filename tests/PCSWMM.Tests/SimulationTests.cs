using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public class SimulationTests
{
    private const string TinyInput =
        "[TITLE]\r\ntiny\r\n\r\n[OPTIONS]\r\nFLOW_UNITS CMS\r\nSTART_DATE 01/01/2024\r\nSTART_TIME 00:00:00\r\n" +
        "REPORT_START_DATE 01/01/2024\r\nREPORT_START_TIME 00:00:00\r\nEND_DATE 01/01/2024\r\nEND_TIME 06:00:00\r\n" +
        "REPORT_STEP 00:15:00\r\nROUTING_STEP 0:00:30\r\n\r\n[JUNCTIONS]\r\nJ1 10 2 0 0 0\r\n\r\n[OUTFALLS]\r\nO1 9 FREE NO\r\n\r\n" +
        "[CONDUITS]\r\nC1 J1 O1 100 0.013 0 0 0 0\r\n\r\n[XSECTIONS]\r\nC1 CIRCULAR 1 0 0 0 1\r\n\r\n" +
        "[COORDINATES]\r\nJ1 0 0\r\nO1 100 0\r\n";

    private static string WriteTinyInput()
    {
        string folder = Path.Combine(Path.GetTempPath(), "t6-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string input = Path.Combine(folder, "tiny.inp");
        File.WriteAllText(input, TinyInput);
        return input;
    }

    /// <summary>Stands in for the grid server: greets each connection and answers every message but "REQ".</summary>
    private sealed class GridServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        internal readonly List<List<string>> Connections = new List<List<string>>();

        internal GridServer()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        internal int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    var messages = new List<string>();
                    lock (Connections) Connections.Add(messages);
                    new Thread(() => Serve(socket, messages)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static void Serve(Socket socket, List<string> messages)
        {
            using (socket)
            {
                var buffer = new byte[4096];
                socket.Send(Encoding.ASCII.GetBytes("HELLO"));
                int size;
                while ((size = socket.Receive(buffer)) > 0)
                {
                    string message = Encoding.Default.GetString(buffer, 0, size);
                    lock (messages) messages.Add(message);
                    if (message != "REQ")
                    {
                        socket.Send(Encoding.ASCII.GetBytes("ACK"));
                    }
                }
            }
        }

        public void Dispose() => listener.Stop();
    }

    /// <summary>
    /// Runs the path Startup2.Main takes for five arguments, before the licence check (without
    /// Main's process-wide setup, which would outlive the test), against a grid server on the
    /// loopback; gives the messages of the status connection (the second one).
    /// </summary>
    private static List<string> RunBatch(string input, int expectedConnections = 2)
    {
        using (var server = new GridServer())
        {
            string[] args = { input, IPAddress.Loopback.ToString(), server.Port.ToString(), "7", "SWMM5_2_4" };
            bool handled = false;
            var batch = new Thread(() => handled = new StartupArguments(args).TryRunBatchSimulation());
            batch.SetApartmentState(ApartmentState.STA);
            batch.Start();
            Assert.True(batch.Join(TimeSpan.FromMinutes(2)), "the batch run did not return");
            Assert.True(handled);
            Assert.Equal(expectedConnections, server.Connections.Count);
            return expectedConnections == 2 ? server.Connections[1] : null;
        }
    }

    [Fact]
    public void BatchRunReportsSuccessToTheGridServer()
    {
        Display.Ensure();
        string input = WriteTinyInput();
        List<string> status = RunBatch(input);
        Assert.True(status.Count >= 4, string.Join(" | ", status));
        Assert.Equal("7", status[0]);
        Assert.DoesNotContain(status, m => m.StartsWith("5,"));
        Assert.Contains("0,21600", status);
        Assert.Equal("4", status[status.Count - 1]);
        Assert.True(File.Exists(Path.ChangeExtension(input, ".rpt")));
        Assert.True(File.Exists(Path.ChangeExtension(input, ".out")));
        Directory.Delete(Path.GetDirectoryName(input), true);
    }

    [Fact]
    public void BatchRunOfAMissingOrForeignInputRunsNothing()
    {
        Display.Ensure();
        string input = WriteTinyInput();
        File.Delete(input);
        List<string> status = RunBatch(input);
        Assert.StartsWith("5,", status[2]);
        Assert.Equal("4", status[status.Count - 1]);
        Assert.DoesNotContain(status, m => m.StartsWith("0,"));
        Assert.False(File.Exists(Path.ChangeExtension(input, ".out")));

        // Only an .inp file is run; other starts are left to the normal start.
        RunBatch(Path.ChangeExtension(input, ".txt"), 0);
        Assert.False(new StartupArguments(new[] { input, "-r", "1", "7", "SWMM5_2_4" }).TryRunBatchSimulation());
        Assert.False(new StartupArguments(new[] { input, "localhost", "1", "7" }).TryRunBatchSimulation());
        Directory.Delete(Path.GetDirectoryName(input), true);
    }
}
