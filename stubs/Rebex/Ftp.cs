// Stand-in for the Rebex.Net FTP client (a paid library): hands the real transfers on to the
// FluentFTP package. Only what the program calls.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using FluentFTP;
using Rebex.IO;

namespace Rebex.Net
{
	public enum SslMode
	{
		None,
		Implicit,
		Explicit
	}

	public class Ftp : IDisposable
	{
		private readonly FtpClient client = new FtpClient();

		/// <summary>Timeout of each operation, in milliseconds.</summary>
		public int Timeout { get; set; } = 60000;

		public bool IsConnected => client.IsConnected;

		/// <summary>
		/// Keeps the server and the security mode; the connection itself is opened by Login, since
		/// FluentFTP logs in as it connects.
		/// </summary>
		public void Connect(string serverName, int serverPort, SslMode security)
		{
			client.Host = serverName;
			client.Port = serverPort;
			switch (security)
			{
			case SslMode.Implicit:
				client.Config.EncryptionMode = FtpEncryptionMode.Implicit;
				break;
			case SslMode.Explicit:
				client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
				break;
			default:
				client.Config.EncryptionMode = FtpEncryptionMode.None;
				break;
			}
		}

		public void Login(string userName, string password)
		{
			client.Credentials = new NetworkCredential(userName, password);
			client.Config.ConnectTimeout = Timeout;
			client.Config.ReadTimeout = Timeout;
			client.Config.DataConnectionConnectTimeout = Timeout;
			client.Config.DataConnectionReadTimeout = Timeout;
			client.Connect();
		}

		public void Disconnect()
		{
			client.Disconnect();
		}

		public void ChangeDirectory(string remotePath)
		{
			client.SetWorkingDirectory(remotePath);
		}

		public FtpItemCollection GetItems(string remotePath)
		{
			FtpItemCollection items = new FtpItemCollection();
			foreach (FtpListItem listItem in client.GetListing(remotePath))
			{
				items.Add(new FtpItem(listItem.FullName, listItem.Type == FtpObjectType.File));
			}
			return items;
		}

		public bool FileExists(string remotePath)
		{
			return client.FileExists(remotePath);
		}

		public void DeleteFile(string remotePath)
		{
			client.DeleteFile(remotePath);
		}

		public long PutFile(Stream sourceStream, string remotePath)
		{
			long start = sourceStream.CanSeek ? sourceStream.Position : 0;
			if (client.UploadStream(sourceStream, remotePath, FtpRemoteExists.Overwrite) == FtpStatus.Failed)
			{
				throw new IOException("Upload of '" + remotePath + "' failed.");
			}
			return sourceStream.CanSeek ? sourceStream.Position - start : 0;
		}

		public void Dispose()
		{
			client.Dispose();
		}
	}

	public class FtpItem : FileSystemItem
	{
		public FtpItem(string path, bool isFile) : base(path, isFile)
		{
		}
	}

	public class FtpItemCollection : Collection<FtpItem>
	{
	}
}
