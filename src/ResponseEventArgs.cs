/// <summary>
/// Adds response content type and length, which stay empty and 0 until a successful download fills
/// them in.
/// </summary>
public class ResponseEventArgs : RetrieverEventArgs
{
  protected internal string contentType;
  protected internal long contentLength;

  public ResponseEventArgs(DownloadTask retriever)
    : base(retriever)
  {
    this.contentLength = 0L;
    this.contentType = string.Empty;
  }

  public string GetContentType() => this.contentType;

  public long GetContentLength() => this.contentLength;
}
