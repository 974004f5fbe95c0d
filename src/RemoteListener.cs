/*
 * Runs a TCP server that lets another machine pass scenario work to this one through a short text
 * handshake. The constructor takes the local IPv4 address and port 5000 and starts a background
 * thread. That thread binds the first free port from there upward, reports it to the main form,
 * and accepts connections, handling each on its own thread. Client handlers run one at a time
 * under a static lock and share flags on the main form. A REQ handshake marks the form as serving
 * a remote run and stores a lock name and job count. Later connections that present that lock name
 * deliver grid jobs, time-series jobs or a runner launch, until DONE clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using PCSWMM;
using PCSWMM.IXRARIX;

internal class RemoteListener
{
	private const int DefaultPort = 5000;

	private string hostAddress;

	/// <summary>
	/// Static, so every instance shares the form last passed to a constructor.
	/// </summary>
	private static FormMain formMain;

	private TcpListener listener;

	private Thread renderThread;

	private int port;

	internal int connectionCount;

	/// <summary>
	/// Static lock that holds each client conversation for its whole length, so at most one client
	/// is served at a time across all instances.
	/// </summary>
	private static object syncRoot = new object();

	internal RemoteListener(FormMain mainForm)
	{
		formMain = mainForm;
		port = DefaultPort;
		hostAddress = FormRunScenario.FindLocalIPv4Address();
		Start2();
	}

	/// <summary>
	/// Callers cannot await this; Stop runs on a pool thread.
	/// </summary>
	internal async void StopAsync()
	{
		await Task.Run(delegate
		{
			Stop();
		});
	}

	/// <summary>
	/// Body of the listener thread: bind, then accept until the form goes away or Stop clears the
	/// listener.
	/// </summary>
	private void ApplyDefaults()
	{
		while (true)
		{
			try
			{
				listener = new TcpListener(IPAddress.Parse(hostAddress), port);
				listener.Start();
			}
			catch
			{
				// Any bind failure moves on to the next port, with no upper bound. For example, if
				// 5000 is taken the listener ends up on 5001.
				port++;
				continue;
			}
			break;
		}
		// Hands the bound port to the form, since it may differ from DefaultPort.
		formMain.SetProgressStep(port);
		while (true)
		{
			try
			{
				if (!formMain.IsDisposed && !formMain.Disposing && listener != null)
				{
					Socket socket = listener.AcceptSocket();
					Thread thread = new Thread(HandleClient);
					thread.Start(socket);
					continue;
				}
			}
			catch (Exception ex)
			{
				// Socket errors, including those raised when Stop halts the listener, just loop
				// again. The next pass finds listener null and breaks.
				if (!(ex is ThreadAbortException) && !(ex is SocketException))
				{
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					Console.WriteLine(ex.ToString());
				}
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Send failures are swallowed, so a handler carries on through its sequence even after the
	/// peer is gone.
	/// </summary>
	private void SendMessage(Socket socket, string message)
	{
		try
		{
			byte[] bytes = AppHelpers.DefaultEncoding().GetBytes(message);
			socket.Send(bytes, bytes.Length, SocketFlags.None);
		}
		catch
		{
		}
	}

	/// <summary>
	/// A message is whatever one Receive returns, up to 1024 bytes, so the protocol depends on each
	/// side waiting for a reply before sending again. Returns null on error or timeout, and an
	/// empty string when the peer has closed.
	/// </summary>
	private string ReceiveMessage(Socket socket)
	{
		byte[] array = new byte[1024];
		int length = 0;
		string result = null;
		try
		{
			length = socket.Receive(array, array.Length, SocketFlags.None);
			result = AppHelpers.DefaultEncoding().GetString(array, 0, length);
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return result;
	}

	private static void ReceiveExactly(Socket socket, byte[] buffer)
	{
		int received = 0;
		while (received < buffer.Length)
		{
			int read = socket.Receive(buffer, received, buffer.Length - received, SocketFlags.None);
			if (read == 0)
			{
				break;
			}
			received += read;
		}
	}

	/// <summary>
	/// Reads until length bytes arrive or the peer closes, so the result can be short. For length
	/// 2500 it asks for 1024, then 1024, then 452.
	/// </summary>
	private static byte[] ReceivePayload(Socket socket, int length)
	{
		MemoryStream payload = new MemoryStream();
		byte[] chunk = new byte[1024];
		while (payload.Length < length)
		{
			int read = socket.Receive(chunk, 0, (int)Math.Min(chunk.Length, length - payload.Length), SocketFlags.None);
			if (read == 0)
			{
				break;
			}
			payload.Write(chunk, 0, read);
		}
		return payload.ToArray();
	}

	/// <summary>
	/// Removes double quotes so a value cannot end its quoted slot in the runner's command line.
	/// </summary>
	private static string SanitizeArgument(string value)
	{
		return value == null ? null : value.Replace("\"", string.Empty);
	}

	private void HandleClient(object state)
	{
		Socket socket = (Socket)state;
		// Read before taking the lock; this is the count a STATUS query reports.
		int taskCount = formMain.int_11;
		string message = ReceiveMessage(socket);
		// Set after the first read, so that read can block indefinitely. Later reads fail after 10
		// s and yield null.
		socket.ReceiveTimeout = 10000;
		Monitor.Enter(syncRoot);
		try
		{
			// With no scenario pending, every request gets NO.
			if (formMain.IsScenarioPending)
			{
				try
				{
					// STATUS answers NO while a remote run is being served. Otherwise it answers
					// OK, ignores one message, then sends the task count.
					if (message == "STATUS")
					{
						if (formMain.isServingRemoteRun)
						{
							SendMessage(socket, "NO");
							return;
						}
						SendMessage(socket, "OK");
						message = ReceiveMessage(socket);
						SendMessage(socket, taskCount.ToString());
					}
					else if (message == "REQ" && !formMain.isServingRemoteRun)
					{
						HandleRequest(socket);
					}
					else
					{
						if (formMain.isServingRemoteRun)
						{
							if (message == "DONE")
							{
								formMain.isServingRemoteRun = false;
								SendMessage(socket, "OK");
								return;
							}
							// While serving, a message must be DONE or the lock name HandleRequest
							// stored; anything else gets HOLD.
							if (message != formMain.SecondaryLockName)
							{
								SendMessage(socket, "HOLD");
								return;
							}
							SendMessage(socket, "OK");
							message = ReceiveMessage(socket);
							// The next message picks the job kind. Any text other than GRID or
							// PropTS is taken as an input file path for the runner.
							if (FormMain.IsNetworkLoaded && message == "GRID")
							{
								ReceiveGridJobs(socket);
							}
							else if (FormMain.IsNetworkLoaded && message == "PropTS")
							{
								ReceivePropTSJobs(socket);
							}
							else
							{
								LaunchRunner(socket, message);
							}
							// Sent even when the runner was skipped because the file was missing.
							SendMessage(socket, "OK");
							return;
						}
						SendMessage(socket, "NO");
					}
					return;
				}
				catch (Exception ex)
				{
					// Any failure during a conversation is answered with NO.
					if (Debugger.IsAttached)
					{
						Debugger.Break();
					}
					Console.Write(ex.ToString());
					SendMessage(socket, "NO");
					return;
				}
			}
			SendMessage(socket, "NO");
		}
		finally
		{
			Monitor.Exit(syncRoot);
		}
	}

	/// <summary>
	/// Sets the serving flag before the exchange, so clients that arrive later see the form as
	/// busy. On the peer's OK it sends int_11, then stores the peer's lock name and job count for
	/// LaunchRunner.
	/// </summary>
	private void HandleRequest(Socket socket)
	{
		formMain.isServingRemoteRun = true;
		SendMessage(socket, "OK");
		ReceiveMessage(socket);
		SendMessage(socket, formMain.string_56);
		if (ReceiveMessage(socket) == "OK")
		{
			SendMessage(socket, formMain.int_11.ToString() ?? "");
			string lockName = ReceiveMessage(socket);
			formMain.SecondaryLockName = lockName;
			SendMessage(socket, "OK");
			int jobCount = Convert.ToInt32(ReceiveMessage(socket));
			formMain.remoteJobCount = jobCount;
			SendMessage(socket, "OK");
		}
		else
		{
			// The peer declined string_56, so the form stops serving.
			formMain.isServingRemoteRun = false;
		}
	}

	/// <summary>
	/// Per job, the peer sends OK, then the byte length, then the payload, and each step gets an OK
	/// back. Any other message ends the loop. Jobs start only after all have arrived.
	/// </summary>
	private void ReceiveGridJobs(Socket socket)
	{
		// The binder limits which types the payload may name.
		BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new TrustedTypesBinder() };
		MemoryStream memoryStream = new MemoryStream();
		List<TMultiProcessing> tasks = new List<TMultiProcessing>();
		// Switches the shared radar manager out of realtime mode before the jobs use it.
		formMain.radarDataManager.IsRealtime = false;
		formMain.radarDataManager.CreateTimeSeriesDialog = null;
		SendMessage(socket, "OK");
		string reply;
		for (reply = ReceiveMessage(socket); reply == "OK"; reply = ReceiveMessage(socket))
		{
			SendMessage(socket, "OK");
			reply = ReceiveMessage(socket);
			int length = Convert.ToInt32(reply);
			SendMessage(socket, "OK");
			byte[] array = ReceivePayload(socket, length);
			SendMessage(socket, "OK");
			memoryStream = new MemoryStream(array);
			TMultiProcessing item = (TMultiProcessing)binaryFormatter.Deserialize(memoryStream);
			tasks.Add(item);
		}
		for (int i = 0; i < tasks.Count; i++)
		{
			// Background threads, so the jobs do not keep the process alive.
			Thread thread = new Thread(RunGridJob)
			{
				IsBackground = true
			};
			thread.Start(tasks[i]);
		}
	}

	/// <summary>
	/// Same exchange as ReceiveGridJobs, but for time-series jobs.
	/// </summary>
	private void ReceivePropTSJobs(Socket socket)
	{
		BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new TrustedTypesBinder() };
		MemoryStream memoryStream = new MemoryStream();
		List<TMultiProcessingTS> tasks = new List<TMultiProcessingTS>();
		formMain.radarDataManager.IsRealtime = false;
		formMain.radarDataManager.CreateTimeSeriesDialog = null;
		SendMessage(socket, "OK");
		string reply;
		for (reply = ReceiveMessage(socket); reply == "OK"; reply = ReceiveMessage(socket))
		{
			SendMessage(socket, "OK");
			reply = ReceiveMessage(socket);
			int length = Convert.ToInt32(reply);
			SendMessage(socket, "OK");
			byte[] array = ReceivePayload(socket, length);
			SendMessage(socket, "OK");
			memoryStream = new MemoryStream(array);
			TMultiProcessingTS item = (TMultiProcessingTS)binaryFormatter.Deserialize(memoryStream);
			tasks.Add(item);
		}
		for (int i = 0; i < tasks.Count; i++)
		{
			Thread thread = new Thread(RunTimeSeriesJob)
			{
				IsBackground = true
			};
			thread.Start(tasks[i]);
		}
	}

	/// <summary>
	/// After inputPath the peer sends, in order, a version name, an index and one more message that
	/// is ignored. A missing file then ends the launch quietly.
	/// </summary>
	private void LaunchRunner(Socket socket, string inputPath)
	{
		SendMessage(socket, "OK");
		string versionName = ReceiveMessage(socket);
		SwmmVersions.SwmmVersion version;
		try
		{
			version = (SwmmVersions.SwmmVersion)Enum.Parse(typeof(SwmmVersions.SwmmVersion), versionName);
		}
		catch
		{
			// An unknown or missing version name falls back to SWMM5_2_4.
			version = SwmmVersions.SwmmVersion.SWMM5_2_4;
		}
		SendMessage(socket, "OK");
		versionName = ReceiveMessage(socket);
		int index = -1;
		try
		{
			// A non-numeric index leaves -1.
			index = Convert.ToInt32(versionName);
		}
		catch
		{
		}
		SendMessage(socket, "OK");
		ReceiveMessage(socket);
		if (!File.Exists(inputPath))
		{
			return;
		}
		GetSimulationPeriod(inputPath, out var startDate, out var durationSeconds);
		string runnerPath = FormRunSWMM5.GetRunnerPath();
		// Seven quoted values follow -grid: path, lock name, job count, index, version, start as
		// OLE date, duration in seconds.
		string arguments = string.Format(" -grid \"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" \"{6}\"", inputPath, SanitizeArgument(formMain.SecondaryLockName), formMain.remoteJobCount, index, version.ToString(), startDate, durationSeconds);
		Process.Start(new ProcessStartInfo(runnerPath)
		{
			Arguments = arguments,
			UseShellExecute = true,
			WindowStyle = ProcessWindowStyle.Normal,
			CreateNoWindow = false
		});
	}

	/// <summary>
	/// Leaves both values at 0 when the path is empty or missing. Otherwise it reads the project
	/// and measures its simulation period.
	/// </summary>
	private void GetSimulationPeriod(string inputPath, out double startDate, out double durationSeconds)
	{
		startDate = 0.0;
		durationSeconds = 0.0;
		if (string.IsNullOrEmpty(inputPath))
		{
			return;
		}
		if (!File.Exists(inputPath))
		{
			return;
		}
		ProjectInputReader reader = new ProjectInputReader(AppContext.MainForm);
		reader.method_11(inputPath, 1, false);
		TProject tProject = reader.Project();
		DateTime dateTime = tProject.Options.GetSimulationStart(true);
		startDate = dateTime.ToOADate();
		TimeSpan timeSpan = tProject.Options.GetSimulationEnd(true) - dateTime;
		// For example, a start at 00:00 and an end at 06:00 the same day gives 21600.
		durationSeconds = timeSpan.TotalSeconds;
	}

	private void RunGridJob(object state)
	{
		TMultiProcessing multiProcessing = (TMultiProcessing)state;
		new RainfallImporter(formMain, multiProcessing).Process();
	}

	private void RunTimeSeriesJob(object state)
	{
		TMultiProcessingTS multiProcessingTS = (TMultiProcessingTS)state;
		new MultiProcessingTSWorker(formMain, multiProcessingTS).Run();
	}

	/// <summary>
	/// Starts the listener at most once, and only while a scenario is pending or none is running.
	/// </summary>
	internal void Start2()
	{
		if (renderThread != null)
		{
			return;
		}
		if (formMain.IsScenarioPending || !formMain.IsScenarioRunning)
		{
			renderThread = new Thread(ApplyDefaults);
			renderThread.IsBackground = true;
			renderThread.Name = "listerner";
			renderThread.Start();
		}
	}

	[SpecialName]
	internal bool IsRunning()
	{
		// True from Start2 until Stop clears the thread field.
		return renderThread != null;
	}

	/// <summary>
	/// Stopping the listener makes the blocked AcceptSocket throw, which ends the accept loop. A
	/// thread still alive is then aborted.
	/// </summary>
	private void Stop()
	{
		if (listener != null)
		{
			listener.Stop();
			listener = null;
		}
		if (renderThread != null && renderThread.IsAlive)
		{
			renderThread.Abort();
			renderThread = null;
		}
	}

	private sealed class TrustedTypesBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// Passing false makes GetType return null instead of throwing, so unresolved names
			// reach the rejection below.
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if (type == null || !IsAllowed(type))
			{
				throw new SerializationException("Type not allowed: " + typeName);
			}
			return type;
		}

		/// <summary>
		/// Arrays are judged by their element type, delegates are rejected, and constructed
		/// generics are judged by their definition. Anything from TMultiProcessing's assembly
		/// passes. From the core library only primitives, enums, a few value types, string and
		/// System.Collections types pass, so List&lt;T&gt; passes and Process does not.
		/// </summary>
		private static bool IsAllowed(Type type)
		{
			if (type.IsArray)
			{
				return IsAllowed(type.GetElementType());
			}
			if (typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
			{
				type = type.GetGenericTypeDefinition();
			}
			if (type.Assembly == typeof(TMultiProcessing).Assembly)
			{
				return true;
			}
			if (type.Assembly != typeof(object).Assembly)
			{
				return false;
			}
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Nullable<>) || type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections";
		}
	}
}
