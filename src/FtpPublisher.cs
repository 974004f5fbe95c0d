/*
 * Uploads a report's generated output files to an FTP server in one background run. Callers reset
 * it with ClearState, queue local paths by category through the Add methods, then call
 * PublishAsync. The run normalizes the remote root, connects, optionally uploads the user database
 * and clears old remote files, then uploads each category into its own subfolder. Every step
 * shares the single connection in the ftp field and records failures in one error buffer, which is
 * shown to the user after the run.
 */
using PCSWMM.Enums;
using Rebex.IO;
using Rebex.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

internal class FtpPublisher
{
	private const string PathSeparator = "/";

	private const string RadarFolder = "radar";

	/// <summary>
	/// Source of the FTP settings, the clear flag and the user database choice; NormalizeRemotePath
	/// rewrites its RemotePath in place.
	/// </summary>
	private ReportItem report;

	/// <summary>
	/// Connection opened by Connect and shared by every remote step; it is null after a failed
	/// connect.
	/// </summary>
	private Ftp ftp;

	/// <summary>
	/// Local paths for one output category, created on first add; each list uploads to the remote
	/// subfolder of the same name.
	/// </summary>
	private List<string> radarFiles;

	private List<string> mapFiles;

	private List<string> graphFiles;

	private List<string> profileFiles;

	private List<string> tableFiles;

	/// <summary>
	/// Collects one line per failure during a run; steps keep going after an error is recorded.
	/// </summary>
	private StringBuilder errors;

	/// <summary>
	/// Pass counter for PutFiles, reset to zero before each folder so every folder gets up to three
	/// passes.
	/// </summary>
	private int attempt;

	internal FtpPublisher(ReportItem report)
	{
		this.report = report;
	}

	/// <summary>
	/// Empties the queues but keeps the list instances, and resets the error buffer, so a publisher
	/// can be reused for another run.
	/// </summary>
	internal void ClearState()
	{
		radarFiles?.Clear();
		mapFiles?.Clear();
		graphFiles?.Clear();
		profileFiles?.Clear();
		tableFiles?.Clear();
		if (errors == null)
		{
			errors = new StringBuilder();
		}
		else
		{
			errors.Length = 0;
		}
	}

	/// <summary>
	/// Creates the list on first use; a duplicate path is uploaded again under the same remote
	/// name.
	/// </summary>
	internal void AddRadarFile(string path)
	{
		if (radarFiles == null)
		{
			radarFiles = new List<string>();
		}
		radarFiles.Add(path);
	}

	internal void AddMapFile(string path)
	{
		if (mapFiles == null)
		{
			mapFiles = new List<string>();
		}
		mapFiles.Add(path);
	}

	internal void AddGraphFile(string path)
	{
		if (graphFiles == null)
		{
			graphFiles = new List<string>();
		}
		graphFiles.Add(path);
	}

	internal void AddProfileFile(string path)
	{
		if (profileFiles == null)
		{
			profileFiles = new List<string>();
		}
		profileFiles.Add(path);
	}

	internal void AddTableFile(string path)
	{
		if (tableFiles == null)
		{
			tableFiles = new List<string>();
		}
		tableFiles.Add(path);
	}

	/// <summary>
	/// Runs the whole publish on a thread pool thread, then returns to the caller's context to show
	/// any collected errors; callers cannot await its completion.
	/// </summary>
	internal async void PublishAsync()
	{
		await Task.Run(new Action(RunPublish));
		ShowErrors();
	}

	private void ShowErrors()
	{
		if (errors != null && errors.Length > 0)
		{
			// Puts a localized heading and a blank line before the collected lines; the buffer is
			// emptied afterwards so the next run starts clean.
			string str = Localizer2.GetLocalizedString("9718") + AppConstants.ColonSeparator() + "\r\n\r\n";
			AppContext.MainForm.ShowMessage(str + errors.ToString(), AppConstants.ApplicationTitle);
			errors.Length = 0;
		}
	}

	private void AddError(string message)
	{
		if (errors == null)
		{
			errors = new StringBuilder();
		}
		errors.AppendLine(message);
	}

	private void Publish()
	{
		try
		{
			// Must run before any remote path is built, because every path is RemotePath plus a
			// folder name; for example "site" becomes "/site/" and the map folder becomes
			// "/site/map/".
			NormalizeRemotePath();
			// A failed connect has already recorded its error, so nothing else runs except
			// Disconnect.
			if (Connect())
			{
				UploadUserDatabase();
				// Clearing happens before the uploads so the freshly uploaded files are not
				// deleted.
				if (report.ClearSubFolders)
				{
					ClearRemoteFolders();
				}
				UploadFiles(radarFiles, "radar");
				UploadFiles(mapFiles, "map");
				UploadFiles(graphFiles, "graph");
				UploadFiles(profileFiles, "profile");
				UploadFiles(tableFiles, "table");
			}
		}
		catch (Exception ex)
		{
			AddError(ex.Message);
		}
		finally
		{
			// Runs even after an exception, so the connection is closed whenever it is still open.
			Disconnect();
		}
	}

	/// <summary>
	/// Only folders that have new files queued are cleared, and a failure in one folder is recorded
	/// without stopping the others.
	/// </summary>
	private void ClearRemoteFolders()
	{
		if (radarFiles != null && radarFiles.Count > 1)
		{
			ClearRadarFolder();
		}
		if (mapFiles != null && mapFiles.Count > 0)
		{
			ClearRemoteFolder("map", ".png");
		}
		if (graphFiles != null && graphFiles.Count > 0)
		{
			ClearRemoteFolder("graph", ".png");
		}
		if (profileFiles != null && profileFiles.Count > 0)
		{
			ClearRemoteFolder("profile", ".png");
		}
		if (tableFiles != null && tableFiles.Count > 0)
		{
			ClearRemoteFolder("table", ".txt");
		}
	}

	private void ClearRemoteFolder(string folder, string extension)
	{
		try
		{
			string str = report.FtpSettings.RemotePath + folder + "/";
			this.ftp.ChangeDirectory(str);
			var items = this.ftp.GetItems(str);
			// Only files with the given extension are deleted; subfolders and other file types
			// stay.
			foreach (FtpItem ftpItem in items)
			{
				if (ftpItem.IsFile && ftpItem.Path.EndsWith(extension))
				{
					this.ftp.DeleteFile(ftpItem.Path);
				}
			}
		}
		catch (Exception ex)
		{
			AddError(string.Format(DeleteFailedFormat, folder) + ex.Message);
		}
	}

	private void ClearRadarFolder()
	{
		try
		{
			string path = report.FtpSettings.RemotePath + "radar";
			var items = this.ftp.GetItems(path);
			foreach (FtpItem ftpItem in items)
			{
				bool flag = ftpItem.IsFile;
				if (flag)
				{
					// Radar output is removed as image and world-file pairs, so both extensions
					// are deleted.
					bool flag2 = ftpItem.Path.EndsWith(".png") || ftpItem.Path.EndsWith(".pgw");
					if (flag2)
					{
						this.ftp.DeleteFile(ftpItem.Path);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AddError(string.Format(DeleteFailedFormat, "radar") + ex.Message);
		}
	}

	private void NormalizeRemotePath()
	{
		bool flag = !report.FtpSettings.RemotePath.StartsWith("/");
		if (flag)
		{
			report.FtpSettings.RemotePath = "/" + report.FtpSettings.RemotePath;
		}
		bool flag2 = !report.FtpSettings.RemotePath.EndsWith("/");
		if (flag2)
		{
			report.FtpSettings.RemotePath += "/";
		}
	}

	private bool Connect()
	{
		try
		{
			this.ftp = new Ftp();
			this.ftp.Timeout = 5000;
			// Connect and Login run inside the try, so a refused connection or a bad login becomes
			// a recorded error and a false result.
			this.ftp.Connect(report.FtpSettings.Host, report.FtpSettings.GetPort(), report.FtpSettings.GetSslMode());
			this.ftp.Login(report.FtpSettings.UserName, report.FtpSettings.EncryptedPassword);
			return true;
		}
		catch (Exception ex)
		{
			this.ftp.Dispose();
			this.ftp = null;
			AddError(ex.Message);
			return false;
		}
	}

	private void Disconnect()
	{
		try
		{
			bool flag = this.ftp != null && this.ftp.IsConnected;
			if (flag)
			{
				this.ftp.Disconnect();
			}
		}
		catch (Exception ex)
		{
			AddError(ex.Message);
		}
	}

	private void UploadUserDatabase()
	{
		try
		{
			// The database goes only to the App_Data subfolder, and only when the report uses one
			// and the local file exists; the remote copy is deleted first only when subfolder
			// clearing is on.
			bool isModelDbMode = report.UseUser;
			if (isModelDbMode)
			{
				string text = report.UserDatabase;
				bool flag = System.IO.File.Exists(text);
				if (flag)
				{
					string fileName = System.IO.Path.GetFileName(text);
					this.ftp.ChangeDirectory(report.FtpSettings.RemotePath + "App_Data/");
					bool flag2 = report.ClearSubFolders && this.ftp.FileExists(fileName);
					if (flag2)
					{
						this.ftp.DeleteFile(fileName);
					}
					using (System.IO.FileStream fileStream = new System.IO.FileStream(text, System.IO.FileMode.Open))
					{
						this.ftp.PutFile(fileStream, fileName);
					}
				}
			}
		}
		catch (Exception ex)
		{
			// The error is labeled with a fixed file name rather than the local file's name.
			AddError(string.Format(UploadFailedFormat, "user.mdb") + ex.Message);
		}
	}

	private void UploadFiles(List<string> files, string folder)
	{
		// An empty or absent category is skipped without changing directory, so a missing remote
		// folder only matters when it has files to receive.
		bool flag = files == null || files.Count == 0;
		if (!flag)
		{
			try
			{
				string str = report.FtpSettings.RemotePath + folder + "/";
				// Files are put by bare file name, so the working directory chosen here decides
				// where they land.
				this.ftp.ChangeDirectory(str);
				attempt = 0;
				PutFiles(this.ftp, files);
			}
			catch (Exception ex)
			{
				AddError(string.Format(UploadFailedFormat, folder) + ex.Message);
			}
		}
	}

	/// <summary>
	/// Uploads each existing local file, collects the ones that fail and recurses on just those,
	/// for up to three passes in all. For example, a file that fails on passes one and two is
	/// retried a third time; if it fails again, the exception propagates to UploadFiles, which
	/// records it for the folder and abandons the rest of that pass.
	/// </summary>
	private void PutFiles(Ftp client, List<string> files)
	{
		attempt++;
		List<string> list = new List<string>();
		for (int i = 0; i < files.Count; i++)
		{
			// Local files that no longer exist are skipped silently and are not retried.
			bool flag = System.IO.File.Exists(files[i]);
			if (flag)
			{
				try
				{
					using (System.IO.FileStream fileStream = new System.IO.FileStream(files[i], System.IO.FileMode.Open))
					{
						client.PutFile(fileStream, System.IO.Path.GetFileName(files[i]));
					}
				}
				catch (Exception ex)
				{
					bool flag2 = attempt >= 3;
					if (flag2)
					{
						throw ex;
					}
					list.Add(files[i]);
				}
			}
		}
		bool flag3 = attempt < 3 && list.Count > 0;
		if (flag3)
		{
			PutFiles(client, list);
		}
	}

	/// <summary>
	/// Localized format strings that take the folder name; the exception text is appended after the
	/// formatted prefix.
	/// </summary>
	private static readonly string UploadFailedFormat = Localizer2.GetLocalizedString("9716");

	private static readonly string DeleteFailedFormat = Localizer2.GetLocalizedString("9717");

	private void RunPublish()
	{
		Publish();
	}
}
