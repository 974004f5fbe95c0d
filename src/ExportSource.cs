/*
 * Wraps FtpWebRequest for listing, uploading, downloading, deleting, renaming and sizing remote
 * files, and for making and removing directories. Each operation joins the server address to a
 * path, and CreateRequest attaches credentials and turns off keep-alive, so each call is its own
 * request. Bare names are placed under the root prefix, while names containing a slash are taken
 * from the server root. Listings record the listed directory in currentDirectory, which
 * ListDetails passes to ExportResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

public class ExportSource
{
    private const int ReservedValue = 2;

    /// <summary>
    /// Set only as a side effect of BuildDirectoryUri, so it holds the directory of the latest
    /// listing, or the empty string before any listing.
    /// </summary>
    private string currentDirectory;

    private string serverUri;

    private string userName;

    private string password;

    /// <summary>
    /// Always starts with a slash: the constructors set "/" and SetRootDirectory rejects anything
    /// else. GetRootPrefix adds the trailing slash.
    /// </summary>
    private string rootDirectory;

    public ExportSource()
    {
        currentDirectory = "";
        rootDirectory = "/";
    }

    public ExportSource(string server)
    {
        currentDirectory = "";
        rootDirectory = "/";
        serverUri = server;
    }

    public ExportSource(string server, string user, string pass)
    {
        currentDirectory = "";
        rootDirectory = "/";
        serverUri = server;
        userName = user;
        password = pass;
    }

    public List<string> ListNames(string directory)
    {
        FtpWebRequest ftpWebRequest = CreateRequest(BuildDirectoryUri(directory));
        ftpWebRequest.Method = "NLST";
        string listing = GetResponseText(ftpWebRequest);
        // CRLF pairs are collapsed and trailing line ends trimmed before splitting, so an empty
        // listing yields a list holding one empty string.
        listing = listing.Replace("\r\n", "\r").TrimEnd('\r');
        List<string> lines = new List<string>();
        lines.AddRange(listing.Split(new char[1] { '\r' }));
        return lines;
    }

    public ExportResult ListDetails(string directory)
    {
        FtpWebRequest ftpWebRequest = CreateRequest(BuildDirectoryUri(directory));
        ftpWebRequest.Method = "LIST";
        // The timeout is in milliseconds, so 120000 is two minutes.
        ftpWebRequest.Timeout = 120000;
        // BuildDirectoryUri above has already updated currentDirectory, so every entry is tagged
        // with the directory just listed.
        return new ExportResult(GetResponseText(ftpWebRequest).Replace("\r\n", "\r").TrimEnd('\r'), currentDirectory);
    }

    public bool UploadFile(string localFile, string targetName)
    {
        // The local file is checked before any network request is made.
        if (!File.Exists(localFile))
        {
            throw new ApplicationException("File " + localFile + " not found");
        }
        FileInfo fileInfo = new FileInfo(localFile);
        return UploadFileInfo(fileInfo, targetName);
    }

    public bool UploadFileInfo(FileInfo fileInfo, string targetName)
    {
        string remotePath;
        // A blank name uploads under the local file's own name into the root prefix. A name with a
        // slash is taken from the server root; any other name goes under the root prefix. With
        // root "/data", "x.txt" gives "/data/x.txt" and "in/x.txt" gives "/in/x.txt".
        if (targetName.Trim() == "")
        {
            remotePath = GetRootPrefix() + fileInfo.Name;
        }
        else if (targetName.Contains("/"))
        {
            remotePath = MakeAbsolute(targetName);
        }
        else
        {
            remotePath = GetRootPrefix() + targetName;
        }
        string requestUriString = GetServerUri() + remotePath;
        FtpWebRequest ftpWebRequest = CreateRequest(requestUriString);
        ftpWebRequest.Method = "STOR";
        ftpWebRequest.UseBinary = true;
        ftpWebRequest.ContentLength = fileInfo.Length;
        byte[] buffer = new byte[2048];
        using (FileStream fileStream = fileInfo.OpenRead())
        {
            try
            {
                using (Stream requestStream = ftpWebRequest.GetRequestStream())
                {
                    int bytesRead;
                    // Copies the file in 2048-byte chunks and stops after the first read that
                    // returns fewer bytes than the buffer holds.
                    do
                    {
                        bytesRead = fileStream.Read(buffer, 0, 2048);
                        requestStream.Write(buffer, 0, bytesRead);
                    }
                    while (bytesRead >= 2048);
                }
            }
            catch (Exception)
            {
                // Failures while opening the request stream or writing to it return false, while a
                // failure opening the local file propagates as an exception.
                return false;
            }
        }
        return true;
    }

    public bool DownloadFile(string remoteFile, string localFile, bool overwrite)
    {
        FileInfo fileInfo = new FileInfo(localFile);
        return DownloadToFile(remoteFile, fileInfo, overwrite);
    }

    public bool DownloadEntry(FileEntry entry, string localFile, bool overwrite)
    {
        return DownloadFile(entry.method_0(), localFile, overwrite);
    }

    public bool DownloadEntryTo(FileEntry entry, FileInfo fileInfo, bool overwrite)
    {
        return DownloadToFile(entry.method_0(), fileInfo, overwrite);
    }

    public bool DownloadToFile(string remoteFile, FileInfo fileInfo, bool overwrite)
    {
        // Both checks throw before any network work: an existing local file without overwrite, and
        // a blank remote name.
        if (fileInfo.Exists && !overwrite)
        {
            throw new ApplicationException("Target file already exists");
        }
        if (remoteFile.Trim() == "")
        {
            throw new ApplicationException("File not specified");
        }
        string remotePath;
        if (remoteFile.Contains("/"))
        {
            remotePath = MakeAbsolute(remoteFile);
        }
        else
        {
            remotePath = GetRootPrefix() + remoteFile;
        }
        string requestUriString = GetServerUri() + remotePath;
        FtpWebRequest ftpWebRequest = CreateRequest(requestUriString);
        ftpWebRequest.Method = "RETR";
        ftpWebRequest.UseBinary = true;
        ftpWebRequest.Timeout = 120000;
        // Server errors while getting the response are not caught, so this method reports failure
        // by exception and otherwise returns true.
        using (FtpWebResponse ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse())
        {
            using (Stream stream = ftpWebResponse.GetResponseStream())
            {
                // FileMode.Create truncates an existing file, which is why the overwrite check
                // must come first.
                using (FileStream fileStream = fileInfo.Open(FileMode.Create, FileAccess.Write))
                {
                    try
                    {
                        byte[] buffer = new byte[2048];
                        int bytesRead = 0;
                        // Reads until the response stream returns zero bytes, marking the end of
                        // the remote file.
                        do
                        {
                            bytesRead = stream.Read(buffer, 0, buffer.Length);
                            fileStream.Write(buffer, 0, bytesRead);
                        }
                        while (bytesRead != 0);
                        fileStream.Flush();
                    }
                    catch (Exception)
                    {
                        fileInfo.Delete();
                        throw;
                    }
                }
            }
        }
        return true;
    }

    public bool DeleteFile(string remoteFile)
    {
        // ResolvePath applies the same bare-name versus slash rule as uploads. Any failure,
        // including a missing file, returns false instead of throwing.
        string requestUriString = GetServerUri() + ResolvePath(remoteFile);
        FtpWebRequest ftpWebRequest = CreateRequest(requestUriString);
        ftpWebRequest.Method = "DELE";
        try
        {
            GetResponseText(ftpWebRequest);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    public bool FileExists(string remoteFile)
    {
        try
        {
            GetFileSize(remoteFile);
            return true;
        }
        catch (Exception ex)
        {
            // A successful SIZE request means the file exists. A WebException whose message
            // carries the FTP 550 reply (file unavailable) gives false, and any other error is
            // rethrown.
            if (ex is WebException)
            {
                if (!ex.Message.Contains("550"))
                {
                    throw;
                }
            }
            else
            {
                throw;
            }
            return false;
        }
    }

    public long GetFileSize(string remoteFile)
    {
        string remotePath;
        if (remoteFile.Contains("/"))
        {
            remotePath = MakeAbsolute(remoteFile);
        }
        else
        {
            remotePath = GetRootPrefix() + remoteFile;
        }
        string requestUriString = GetServerUri() + remotePath;
        FtpWebRequest ftpWebRequest = CreateRequest(requestUriString);
        ftpWebRequest.Method = "SIZE";
        GetResponseText(ftpWebRequest);
        // The size is read from the response's ContentLength after the SIZE reply has been
        // consumed.
        return GetContentLength(ftpWebRequest);
    }

    public bool RenameFile(string sourceFile, string targetFile)
    {
        // The checks run in order: the source must exist, the target must differ, and the target
        // must not exist. These throw, while a failed rename request only returns false.
        string sourcePath = ResolvePath(sourceFile);
        if (!FileExists(sourcePath))
        {
            throw new FileNotFoundException("File " + sourcePath + " not found");
        }
        string targetPath = ResolvePath(targetFile);
        if (targetPath == sourcePath)
        {
            throw new ApplicationException("Source and target are the same");
        }
        if (FileExists(targetPath))
        {
            throw new ApplicationException("Target file " + targetPath + " already exists");
        }
        string requestUriString = GetServerUri() + sourcePath;
        FtpWebRequest ftpWebRequest = CreateRequest(requestUriString);
        ftpWebRequest.Method = "RENAME";
        ftpWebRequest.RenameTo = targetPath;
        try
        {
            GetResponseText(ftpWebRequest);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    public bool CreateDirectory(string directory)
    {
        // Only MakeAbsolute is applied, not the root prefix, so "logs" becomes "/logs" even when
        // the root is "/data".
        string requestUriString = GetServerUri() + MakeAbsolute(directory);
        FtpWebRequest ftpWebRequest = CreateRequest(requestUriString);
        ftpWebRequest.Method = "MKD";
        try
        {
            GetResponseText(ftpWebRequest);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    public bool RemoveDirectory(string directory)
    {
        string requestUriString = GetServerUri() + MakeAbsolute(directory);
        FtpWebRequest ftpWebRequest = CreateRequest(requestUriString);
        ftpWebRequest.Method = "RMD";
        try
        {
            GetResponseText(ftpWebRequest);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    private FtpWebRequest CreateRequest(string uri)
    {
        FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(uri);
        ftpWebRequest.Credentials = GetCredentials();
        ftpWebRequest.KeepAlive = false;
        return ftpWebRequest;
    }

    private ICredentials GetCredentials()
    {
        return new NetworkCredential(GetUserName(), GetPassword());
    }

    /// <summary>
    /// Names with a slash get a leading slash if missing. Bare names go under the root prefix, so
    /// root "/data" and "a.txt" give "/data/a.txt".
    /// </summary>
    private string ResolvePath(string path)
    {
        if (path.Contains("/"))
        {
            return MakeAbsolute(path);
        }
        return GetRootPrefix() + path;
    }

    private string MakeAbsolute(string path)
    {
        // "a/b" becomes "/a/b"; "/a/b" is returned unchanged.
        return (path.StartsWith("/") ? "" : "/").ToString() + path;
    }

    private string BuildDirectoryUri(string directory)
    {
        string result;
        // An empty directory lists the root prefix; any other directory must be absolute. Both
        // branches record the directory in currentDirectory.
        if (directory == "")
        {
            result = GetServerUri() + GetRootPrefix();
            currentDirectory = GetRootPrefix();
        }
        else
        {
            if (!directory.StartsWith("/"))
            {
                throw new ApplicationException("Directory should start with /");
            }
            result = GetServerUri() + directory;
            currentDirectory = directory;
        }
        return result;
    }

    private string GetResponseText(FtpWebRequest request)
    {
        string result = "";
        // The response is read to the end as text, and disposing the reader closes the response
        // stream.
        using (StreamReader reader = new StreamReader(((FtpWebResponse)request.GetResponse()).GetResponseStream()))
        {
            result = reader.ReadToEnd();
        }
        return result;
    }

    private long GetContentLength(FtpWebRequest request)
    {
        long contentLength;
        using (FtpWebResponse ftpWebResponse = (FtpWebResponse)request.GetResponse())
        {
            contentLength = ftpWebResponse.ContentLength;
        }
        return contentLength;
    }

    public string GetServerUri()
    {
        if (serverUri.StartsWith("ftp://"))
        {
            return serverUri;
        }
        return "ftp://" + serverUri;
    }

    public void SetServerUri(string value)
    {
        serverUri = value;
    }

    public string GetUserName()
    {
        // An empty user name falls back to anonymous login.
        if (!(userName == ""))
        {
            return userName;
        }
        return "anonymous";
    }

    public void SetUserName(string value)
    {
        userName = value;
    }

    public string GetPassword()
    {
        return password;
    }

    public void SetPassword(string value)
    {
        password = value;
    }

    public string GetRootPrefix()
    {
        // "/data" becomes "/data/", and "/" stays "/".
        return rootDirectory + (rootDirectory.EndsWith("/") ? "" : "/").ToString();
    }

    public void SetRootDirectory(string value)
    {
        // The root must be absolute; otherwise the setter throws with a localized message.
        if (!value.StartsWith("/"))
        {
            throw new ApplicationException(Localizer2.GetLocalizedString("2715"));
        }
        rootDirectory = value;
    }
}
