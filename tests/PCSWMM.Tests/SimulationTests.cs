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

    [Fact]
    public void BatchRunReportsSuccessToTheGridServer()
    {
        Display.Ensure();
        string input = WriteTinyInput();
        using (var server = new GridServer())
        {
            string[] args = { input, IPAddress.Loopback.ToString(), server.Port.ToString(), "7", "SWMM5_2_4" };
            var main = new Thread(() => Startup2.Main(args));
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            Assert.True(main.Join(TimeSpan.FromMinutes(2)), "Startup2.Main did not return");

            Assert.Equal(2, server.Connections.Count);
            List<string> status = server.Connections[1];
            Assert.True(status.Count >= 3, string.Join(" | ", status));
            Assert.Equal("7", status[0]);
            Assert.DoesNotContain(status, m => m.StartsWith("5,"));
            Assert.Contains(status, m => m.StartsWith("0,21600"));
            Assert.Equal("4", status[status.Count - 1]);
            Assert.True(File.Exists(Path.ChangeExtension(input, ".rpt")));
            Assert.True(File.Exists(Path.ChangeExtension(input, ".out")));
        }
    }
}
