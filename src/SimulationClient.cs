/*
 * Runs a SWMM simulation of one input file and reports to a host over two TCP connections to the
 * same host and port. Start calls Run, which connects a listener socket and then a status socket
 * before calling RunLoop. A background thread waits on the listener socket for a cancel reply.
 * Progress, completion ("0,"/"4") and error ("5,") messages go over the status socket, and most
 * sends wait for one reply before continuing. RunSimulation returns 0 for success, -1 for failure,
 * -111 for a cancel and -1111 for a missing input file.
 */
using PCSWMM;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

internal class SimulationClient
{
	private bool connected;

	private DateTime simulationStart;

	private DateTime runStartTime;

	private double durationSeconds;

	private bool running;

	private Socket statusSocket;

	private bool cancelRequested;

	private int progressCount;

	private Thread listenerThread;

	private Socket listenerSocket;

	private string hostAddress;

	private int port;

	private string inputPath;

	private int clientId;

	private bool useLocalCopy;

	private SwmmVersions.SwmmVersion swmmVersion;


	internal SimulationClient(string inputFile, string host, int portNumber, int id)
	{
		inputPath = inputFile;
		hostAddress = host;
		port = portNumber;
		useLocalCopy = false;
		clientId = id;
		cancelRequested = false;
	}

	public void Start(SwmmVersions.SwmmVersion version)
	{
		swmmVersion = version;
		Run();
	}

	private void Run()
	{
		running = true;
		ConnectListener();
		ConnectStatus();
		// OpenSocket overwrites connected on each call, so this reflects the last socket
		// successfully opened.
		if (connected)
		{
			RunLoop();
		}
	}

	private void RunLoop()
	{
		long resultCode = -1L;
		// The body runs once: both the normal path and the catch clear running.
		while (running)
		{
			try
			{
				resultCode = RunSimulation();
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputPath);
				if (resultCode == 0L && useLocalCopy)
				{
					try
					{
						string value = Path.GetDirectoryName(inputPath) + "\\" + fileNameWithoutExtension;
						string sourceFileName = value + ".out";
						string destFileName = Path.GetDirectoryName(inputPath) + "\\" + fileNameWithoutExtension + ".out";
						File.Copy(sourceFileName, destFileName, overwrite: true);
						string sourceFileName2 = value + ".rpt";
						destFileName = Path.GetDirectoryName(inputPath) + "\\" + fileNameWithoutExtension + ".rpt";
						File.Copy(sourceFileName2, destFileName, overwrite: true);
					}
					catch (Exception ex2)
					{
						Send(statusSocket, "5," + Localizer2.GetLocalizedString("1273") + ex2.Message);
					}
				}
				else if (resultCode != 0L && resultCode != -1111L && resultCode != -111L)
				{
					string text = FormRunScenario.ReadReportErrors(Path.ChangeExtension(inputPath, ".rpt"), "<br/>") + string.Format(Localizer2.GetLocalizedString("1215"), fileNameWithoutExtension + ".rpt", FormRunScenario.FindLocalIPv4Address(), Path.GetDirectoryName(inputPath) + "\\");
					Send(statusSocket, "5," + text);
				}
				// On success the final "4" was already sent inside RunSimulation. After a failure
				// it is sent here with a 2-second reply timeout; after a cancel it is not sent.
				if (resultCode != 0L && resultCode != -111L)
				{
					statusSocket.ReceiveTimeout = 2000;
					SendAndWait(statusSocket, "4");
				}
				statusSocket.Shutdown(SocketShutdown.Both);
				statusSocket.Close();
				running = false;
				connected = false;
			}
			catch (Exception ex3)
			{
				Console.Write(Localizer2.GetLocalizedString("1274") + ex3.Message);
				running = false;
			}
		}
		listenerSocket?.Close();
		if (listenerThread != null && listenerThread.IsAlive)
		{
			listenerThread.Abort();
		}
	}

	private long RunSimulation()
	{
		long resultCode = 0L;
		try
		{
			if (!File.Exists(inputPath))
			{
				string arg = inputPath;
				Send(statusSocket, "5," + string.Format(Localizer2.GetLocalizedString("1231"), arg));
				return -1111L;
			}
			ProjectInputReader reader = new ProjectInputReader(AppContext.MainForm);
			// The project is parsed only to get the simulation start and end dates.
			reader.method_11(inputPath, 1, bool_4: false);
			PCSWMM.TProject tProject = reader.Project();
			simulationStart = tProject.Options.GetSimulationStart(useDates: true);
			DateTime dateTime = tProject.Options.GetSimulationEnd(useDates: true);
			TimeSpan timeSpan = dateTime - simulationStart;
			durationSeconds = timeSpan.TotalSeconds;
			if (durationSeconds == 0.0)
			{
				Send(statusSocket, "5," + Localizer2.GetLocalizedString("1232"));
				return -1L;
			}
			// Progress is due roughly every 1/20 of the run. For a 3600-second simulation, a
			// report is sent each time simulated time passes another 180 seconds, or after 10
			// wall-clock seconds without one.
			double reportStep = durationSeconds / 20.0;
			ProjectFile projectFile = new ProjectFile(inputPath, false);
			string reportPath = projectFile.ReportFilePath;
			string outputPath = projectFile.OutputFilePath;
			double elapsedDays = 0.0;
			float num3 = 0f;
			float num4 = 0f;
			float num5 = 0f;
			resultCode = -1L;
			// If the old report and output files cannot be deleted, the engine is never opened and
			// -1 is returned.
			if (DeleteOutputFiles(projectFile))
			{
				DateTime time = DateTime.Now;
				SwmmVersions engine = new SwmmVersions(swmmVersion);
				resultCode = engine.Open(inputPath, reportPath, outputPath);
				if (resultCode == 0L)
				{
					resultCode = engine.Start(1);
					if (resultCode == 0L)
					{
						runStartTime = DateTime.Now;
						do
						{
							resultCode = engine.Step(ref elapsedDays);
							dateTime = DateTime.Now;
							timeSpan = dateTime - time;
							double nextReport = reportStep * (double)progressCount;
							if (elapsedDays * 86400.0 > nextReport || timeSpan.TotalSeconds > 10.0)
							{
								time = dateTime;
								ReportProgress(elapsedDays);
							}
						}
						while (elapsedDays > 0.0 && resultCode == 0L && !cancelRequested);
					}
					if (cancelRequested)
					{
						resultCode = -111L;
					}
					engine.End();
					engine.GetMassBalanceErrors(ref num3, ref num4, ref num5);
				}
				engine.Close();
				if (resultCode == 0L)
				{
					FormRunSWMM5Client.RunModel(projectFile);
					string value = "0," + durationSeconds.ToString();
					SendAndWait(statusSocket, value);
					SendAndWait(statusSocket, "4");
				}
				else if (resultCode == -111L)
				{
					// A cancelled run leaves no partial report or output files.
					DeleteOutputFiles(projectFile);
				}
			}
		}
		catch (Exception ex)
		{
			Send(statusSocket, "5," + ex.Message);
			resultCode = -1L;
		}
		return resultCode;
	}

	private bool DeleteOutputFiles(ProjectFile projectFile)
	{
		try
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputPath);
			string path2;
			if (useLocalCopy)
			{
				path2 = Path.GetDirectoryName(inputPath) + "\\" + fileNameWithoutExtension + ".rpt";
			}
			else
			{
				path2 = projectFile.ReportFilePath;
			}
			File.Delete(path2);
			if (useLocalCopy)
			{
				path2 = Path.GetDirectoryName(inputPath) + "\\" + fileNameWithoutExtension + ".out";
			}
			else
			{
				path2 = projectFile.OutputFilePath;
			}
			File.Delete(path2);
		}
		catch (Exception ex)
		{
			string arg = "5" + Localizer2.GetLocalizedString("1275") + ex.Message;
			Send(statusSocket, arg);
			return false;
		}
		return true;
	}

	private void ReportProgress(double elapsedDays)
	{
		double elapsedSeconds = elapsedDays * 86400.0;
		string text = ",";
		// Raising the counter moves the next due threshold in RunSimulation by one report step.
		progressCount++;
		if (durationSeconds > 0.0)
		{
			int wholeSeconds = (int)elapsedSeconds;
			text = "0," + wholeSeconds;
		}
		DateTime dateTime = simulationStart.AddDays(elapsedDays);
		// The message has four lines: 0 = whole simulated seconds elapsed, 1 = simulated date and
		// time, 2 = wall seconds since the run started, 3 = estimated remaining wall seconds.
		text = ((text != null) ? (text + "\r\n1," + dateTime.ToString()) : ("1," + dateTime));
		TimeSpan timeSpan = DateTime.Now - runStartTime;
		int num3 = (int)timeSpan.TotalSeconds;
		text = text + "\r\n2," + num3;
		double remainingDays = durationSeconds / 86400.0 - elapsedDays;
		// Elapsed wall time is scaled by remaining over elapsed simulated days. With a 7200-second
		// run, 0.025 days done and 30 wall seconds spent, 30/0.025*0.0583 ≈ 70 seconds remain.
		num3 = (int)(timeSpan.TotalSeconds / elapsedDays * remainingDays);
		text = text + "\r\n3," + num3;
		SendAndWait(statusSocket, text);
	}

	private void ConnectStatus()
	{
		try
		{
			statusSocket = OpenSocket();
			// Replies have 10 seconds to arrive. The first receive reads the host's greeting, then
			// the client id and local IPv4 address are each sent and acknowledged.
			statusSocket.ReceiveTimeout = 10000;
			Receive(statusSocket);
			SendAndWait(statusSocket, clientId.ToString());
			SendAndWait(statusSocket, FormRunScenario.FindLocalIPv4Address());
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	internal void ConnectListener()
	{
		try
		{
			listenerSocket = OpenSocket();
			Receive(listenerSocket);
			SendAndWait(listenerSocket, clientId.ToString());
			SendAndWait(listenerSocket, FormRunScenario.FindLocalIPv4Address());
			// "REQ" is sent without waiting for a reply; the reply is read by Listen on the
			// background thread.
			Send(listenerSocket, "REQ");
			listenerThread = new Thread(Listen);
			listenerThread.Name = "listener";
			listenerThread.IsBackground = true;
			listenerThread.Start(listenerSocket);
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	private void Listen(object state)
	{
		Socket socket = (Socket)state;
		// Blocks with no timeout until the host replies or the socket is closed by RunLoop.
		socket.ReceiveTimeout = -1;
		if (!running)
		{
			return;
		}
		byte[] buffer = new byte[256];
		int size;
		string text = null;
		try
		{
			size = socket.Receive(buffer, buffer.Length, SocketFlags.None);
			text = AppHelpers.DefaultEncoding().GetString(buffer, 0, size);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		// Only a trimmed, case-insensitive "OK" requests a cancel. Any other text, or a failed
		// receive, ends the thread without cancelling.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(text, "OK"))
		{
			cancelRequested = true;
			Send(statusSocket, Localizer2.GetLocalizedString("1262"));
		}
	}

	private Socket OpenSocket()
	{
		Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		socket.Connect(global::System.Net.IPAddress.Parse(hostAddress), port);
		connected = socket.Connected;
		return socket;
	}

	private string Receive(Socket socket)
	{
		byte[] buffer = new byte[256];
		string result = null;
		try
		{
			int size = socket.Receive(buffer, buffer.Length, SocketFlags.None);
			// Reads at most 256 bytes in one call. Any failure returns null instead of throwing.
			result = Encoding.Default.GetString(buffer, 0, size);
		}
		catch
		{
		}
		return result;
	}

	private bool SendAndWait(Socket socket, string message)
	{
		Send(socket, message);
		try
		{
			// The reply content is discarded; it only paces the exchange so the next message is
			// not sent until the host answers.
			Receive(socket);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return false;
		}
		return true;
	}

	private void Send(Socket socket, string message)
	{
		try
		{
			byte[] bytes = AppHelpers.DefaultEncoding().GetBytes(message.ToCharArray());
			socket.Send(bytes, bytes.Length, SocketFlags.None);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			// A failed send clears running, which ends RunLoop after its current pass and makes a
			// not-yet-started Listen return at once.
			running = false;
		}
	}
}
