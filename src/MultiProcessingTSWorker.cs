using PCSWMM;
using PCSWMM.IXRARIX;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// One worker of a multi-core time-series run: loads a series from the source database, resamples
/// it to the tracking time step, writes it to the destination database, reports it done and asks
/// for the next series name, until none is left. The coordinator is the time-series form in this
/// process, or else the computer named in SecondaryLockName, over TCP.
/// </summary>
internal class MultiProcessingTSWorker
{
	// Workers running in this process, reported with each message.
	private static int running;

	private readonly FormMain formMain;

	private readonly TMultiProcessingTS job;

	private readonly string threadId;

	internal MultiProcessingTSWorker(FormMain formMain, TMultiProcessingTS job)
	{
		this.formMain = formMain;
		this.job = job;
		threadId = FormRunScenario.GetLocalIPAddress();
	}

	internal void Run()
	{
		Interlocked.Increment(ref running);
		string name = job.TSName;
		try
		{
			while (!string.IsNullOrEmpty(name))
			{
				job.TSName = name;
				string error = ProcessSeries();
				name = (error == null) ? ReportDone(name) : ReportError(error);
			}
		}
		finally
		{
			Interlocked.Decrement(ref running);
		}
	}

	/// <summary>Returns null on success, else the error text.</summary>
	private string ProcessSeries()
	{
		try
		{
			TimeSeriesType series;
			if (!new TimeseriesSqlStore(false).TryLoadTimeSeries(job, out series))
			{
				return job.TSName + ": " + job.SrcSQL.TableName;
			}
			if (job.TimeStep > 0)
			{
				series.ResampleToInterval(job.TimeStep);
			}
			job.DstSQL.ExportSeries(series, null, PCSWMM.Enums.ExportOption.Replace);
			return null;
		}
		catch (Exception ex)
		{
			return job.TSName + ": " + ex.Message;
		}
	}

	private string ReportDone(string name)
	{
		return Exchange(name, false);
	}

	/// <summary>Errors go as "{computer};-1;message", which the coordinator logs.</summary>
	private string ReportError(string error)
	{
		return Exchange(error.Replace(';', ','), true);
	}

	/// <summary>
	/// Sends "{computer};{running workers};{series}" (or the error) and returns the next series
	/// name, or null when there is none.
	/// </summary>
	private string Exchange(string text, bool isError)
	{
		FormProcessTS dialog = formMain.radarDataManager.ProcessTimeSeriesDialog;
		if (dialog != null && !dialog.IsDisposed)
		{
			string next;
			bool more = dialog.TryTakeNextFile(out next) && next != null;
			int count = more ? running : Math.Max(0, running - 1);
			dialog.ReportStatus(threadId + ";" + (isError ? "-1" : count.ToString()) + ";" + text);
			return more ? next : null;
		}
		if (string.IsNullOrEmpty(formMain.SecondaryLockName) || formMain.remote_port <= 0)
		{
			return null;
		}
		Socket socket = null;
		try
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(IPAddress.Parse(formMain.SecondaryLockName), formMain.remote_port);
			FormRunScenario.SendMessageToSocket(socket, threadId + ";" + (isError ? "-1" : running.ToString()) + ";" + text);
			string next = FormRunScenario.GetMessageFromSocket(socket);
			if (next == "END")
			{
				FormRunScenario.SendMessageToSocket(socket, threadId + ";" + Math.Max(0, running - 1));
				return null;
			}
			return next;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			return null;
		}
		finally
		{
			socket?.Close();
		}
	}
}
