/// <summary>
/// Result of a download: status starts as Success and the task overwrites it on timeout or failure;
/// filePath is set only after a successful save.
/// </summary>
public class DownloadCompletedEventArgs : ResponseEventArgs
{
  internal DownloadCompletedEventArgs.DownloadStatus status;
  internal string filePath;

  public DownloadCompletedEventArgs(DownloadTask retriever)
    : base(retriever)
  {
    this.status = DownloadCompletedEventArgs.DownloadStatus.Success;
  }

  public DownloadCompletedEventArgs.DownloadStatus GetStatus() => this.status;

  public string GetFilePath() => this.filePath;

  public enum DownloadStatus
  {
    Success,
    Timeout,
    Failed,
    Cancelled,
  }
}
