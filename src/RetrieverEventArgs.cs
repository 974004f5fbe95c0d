/*
 * Base event data naming the download task that raised it, plus a message that is empty unless
 * set, such as an error text on failure.
 */
using System;

public abstract class RetrieverEventArgs : EventArgs
{
  protected DownloadTask retriever;
  protected string message;

  private RetrieverEventArgs()
  {
  }

  public RetrieverEventArgs(DownloadTask retriever)
  {
    this.retriever = retriever;
    this.message = string.Empty;
  }

  public DownloadTask GetRetriever() => this.retriever;

  public void SetMessage(string message) => this.message = message;

  public string GetMessage() => this.message;
}
