using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Runs the scenarios of the current project (mainForm.gclass1_0.list_0, picked by index) one
/// after another through FormRunSWMM5, and holds the socket helpers that the grid-computing
/// clients and listeners share: plain text messages, encoded with AppHelpers.DefaultEncoding.
/// </summary>
public class FormRunScenario : Form
{
	/// <summary>A computer taking part in a grid run.</summary>
	internal class ComputerEntry
	{
		/// <summary>Port the computer listens on.</summary>
		internal int listenPort;

		/// <summary>Number of processors (runs it takes at once).</summary>
		internal int processorCount;

		/// <summary>Runs active on it now.</summary>
		internal int activeRuns;

		/// <summary>Runs it has finished.</summary>
		internal int finishedRuns;

		/// <summary>IP address of the computer.</summary>
		internal string ipAddress;

		/// <summary>Messages it reported.</summary>
		internal StringBuilder messages;

		internal ComputerEntry(string address, int port)
		{
			ipAddress = address;
			listenPort = port;
		}
	}

	private const int BufferSize = 4096;

	private readonly FormMain mainForm;

	private readonly List<int> scenarioIndexes;

	/// <summary>True when the run comes from the program's own scenario command, false when an
	/// analysis (sensitivity, gate settings) runs its test scenarios.</summary>
	private readonly bool mainRun;

	private Label lblStatus;

	private ProgressBar progressBar;

	public FormRunScenario(FormMain main, List<int> indexes, bool mainRun)
	{
		mainForm = main;
		scenarioIndexes = indexes;
		this.mainRun = mainRun;
		lblStatus = new Label { Location = new Point(12, 12), Size = new Size(360, 20) };
		progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(360, 20), Maximum = Math.Max(1, indexes.Count) };
		Controls.Add(lblStatus);
		Controls.Add(progressBar);
		ClientSize = new Size(384, 75);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Owner = main;
	}

	protected override void OnShown(EventArgs e)
	{
		base.OnShown(e);
		List<ProjectScenario> scenarios = mainForm.gclass1_0.list_0;
		for (int i = 0; i < scenarioIndexes.Count; i++)
		{
			int index = scenarioIndexes[i];
			if (scenarios != null && index >= 0 && index < scenarios.Count)
			{
				ProjectScenario scenario = scenarios[index];
				lblStatus.Text = scenario.ToString();
				lblStatus.Refresh();
				PCSWMM.TBaseProject project = scenario.Project ?? scenario.LoadProject(new StringBuilder());
				if (project != null && scenario.projectFile != null)
				{
					using (FormRunSWMM5 form = new FormRunSWMM5(mainForm, project, scenario.projectFile, true))
					{
						form.ShowDialog(this);
						// The open project's own scenario loads its results as the run command does.
						if (mainRun && form.ExitCode == 0L && !form.RolledBack && AppHelpers.EqualsIgnoreCaseTrimmed(scenario.InputPath, mainForm.gclass1_0.InputFilePath))
						{
							mainForm.gclass1_0.ResetResults(true);
							mainForm.RunSuccessful(false);
						}
					}
				}
			}
			progressBar.Value = i + 1;
		}
		// The scenarios' results are loaded for comparison after the program's own scenario runs.
		if (mainRun)
		{
			mainForm.gclass1_0.RegisterOutputFiles();
		}
		DialogResult = DialogResult.OK;
	}

	/// <summary>Address this computer listens on.</summary>
	internal string GetListenAddress()
	{
		return FindLocalIPv4Address();
	}

	/// <summary>Handles a client that connected to the grid listener: reads its message and
	/// acknowledges it.</summary>
	internal void HandleGridClient(object client)
	{
		Socket socket = (Socket)client;
		try
		{
			ReceiveText(socket);
			SendText(socket, "OK");
		}
		finally
		{
			socket.Close();
		}
	}

	/// <summary>First IPv4 address of this computer, or the loopback address when it has none.</summary>
	internal static string FindLocalIPv4Address()
	{
		foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
		{
			if (address.AddressFamily == AddressFamily.InterNetwork)
			{
				return address.ToString();
			}
		}
		return IPAddress.Loopback.ToString();
	}

	internal static string GetLocalIPAddress()
	{
		return FindLocalIPv4Address();
	}

	/// <summary>Sends a text message.</summary>
	internal static void SendText(Socket socket, string message)
	{
		byte[] bytes = AppHelpers.DefaultEncoding().GetBytes(message);
		socket.Send(bytes, bytes.Length, SocketFlags.None);
	}

	internal static void SendMessageToSocket(Socket socket, string message)
	{
		SendText(socket, message);
	}

	/// <summary>Receives a text message; empty when the other side closed the connection.</summary>
	internal static string ReceiveText(Socket socket)
	{
		byte[] buffer = new byte[BufferSize];
		int size = socket.Receive(buffer, buffer.Length, SocketFlags.None);
		return AppHelpers.DefaultEncoding().GetString(buffer, 0, size);
	}

	internal static string GetMessageFromSocket(Socket socket)
	{
		return ReceiveText(socket);
	}

	/// <summary>The ERROR lines of a report file, each followed by lineBreak; empty when the file
	/// is missing or has none.</summary>
	internal static string ReadReportErrors(string reportPath, string lineBreak)
	{
		StringBuilder text = new StringBuilder();
		if (File.Exists(reportPath))
		{
			foreach (string line in File.ReadAllLines(reportPath, AppHelpers.DefaultEncoding()))
			{
				string trimmed = line.Trim();
				if (trimmed.StartsWith("ERROR"))
				{
					text.Append(trimmed).Append(lineBreak);
				}
			}
		}
		return text.ToString();
	}
}
