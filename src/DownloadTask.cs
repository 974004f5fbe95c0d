/*
 * Downloads a WmsRequestBase URI to a file while a Windows Forms timer watches for timeout,
 * cancellation and progress. Callers set the request, destination, timeout and handlers before
 * Start3; these setters throw while Running. The response is handled on a worker thread, saved to
 * disk, and the done event is marshalled to the owner control's UI thread through Invoke. The
 * timer raises progress and timeout events itself. Cancel only sets a flag, which the next tick
 * turns into an abort.
 */
using PCSWMM.Exceptions;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

public class DownloadTask : IDisposable
{
  private Control owner;
  private DownloadTask.RetrieverState state;
  private TimeSpan timeout;
  private TimeSpan progressInterval;
  private bool cancelRequested;
  private string destination;
  private DateTime startTime;
  private DateTime lastProgressTime;
  private LegendValueChangedHandler doneHandler;
  private LegendSelectionChangedHandler progressHandler;
  private WebRequest webRequest;
  private System.Windows.Forms.Timer pollTimer;
  private WmsRequestBase request;
  private int tickCount;
  private bool disposed;

  /// <summary>
  /// Lock-free add and remove: the compare-exchange loop retries until no other thread has swapped
  /// the delegate between the read and the write, so concurrent subscriptions are not lost.
  /// Progress uses the same loop.
  /// </summary>
  private event LegendValueChangedHandler Done
  {
    add
    {
      LegendValueChangedHandler current = this.doneHandler;
      LegendValueChangedHandler objA;
      do
      {
        objA = current;
        LegendValueChangedHandler combined = (LegendValueChangedHandler) Delegate.Combine((Delegate) objA, (Delegate) value);
        current = Interlocked.CompareExchange<LegendValueChangedHandler>(ref this.doneHandler, combined, objA);
      }
      while (current != objA);
    }
    remove
    {
      LegendValueChangedHandler current = this.doneHandler;
      LegendValueChangedHandler objA;
      do
      {
        objA = current;
        LegendValueChangedHandler removed = (LegendValueChangedHandler) Delegate.Remove((Delegate) objA, (Delegate) value);
        current = Interlocked.CompareExchange<LegendValueChangedHandler>(ref this.doneHandler, removed, objA);
      }
      while (current != objA);
    }
  }

  private event LegendSelectionChangedHandler Progress
  {
    add
    {
      LegendSelectionChangedHandler current = this.progressHandler;
      LegendSelectionChangedHandler objA;
      do
      {
        objA = current;
        LegendSelectionChangedHandler combined = (LegendSelectionChangedHandler) Delegate.Combine((Delegate) objA, (Delegate) value);
        current = Interlocked.CompareExchange<LegendSelectionChangedHandler>(ref this.progressHandler, combined, objA);
      }
      while (current != objA);
    }
    remove
    {
      LegendSelectionChangedHandler current = this.progressHandler;
      LegendSelectionChangedHandler objA;
      do
      {
        objA = current;
        LegendSelectionChangedHandler removed = (LegendSelectionChangedHandler) Delegate.Remove((Delegate) objA, (Delegate) value);
        current = Interlocked.CompareExchange<LegendSelectionChangedHandler>(ref this.progressHandler, removed, objA);
      }
      while (current != objA);
    }
  }

  public DownloadTask(Control owner)
  {
    this.owner = owner != null ? owner : throw new ArgumentNullException("Control owner");
    // Defaults are a 60 s overall timeout and a 0.5 s progress interval.
    this.timeout = TimeSpan.FromSeconds(60.0);
    this.progressInterval = TimeSpan.FromSeconds(0.5);
    this.state = DownloadTask.RetrieverState.Idle;
    this.cancelRequested = false;
    // Ticks of a Windows Forms timer run on the UI thread, the same thread that receives
    // Invoke-marshalled done events.
    this.pollTimer = new System.Windows.Forms.Timer();
    this.pollTimer.Tick += new EventHandler(this.pollTimer_Tick);
  }

  public void Dispose()
  {
    this.Dispose5(true);
    GC.SuppressFinalize((object) this);
  }

  /// <summary>
  /// The disposed flag is set at the end, so later calls return at once.
  /// </summary>
  protected virtual void Dispose5(bool disposing)
  {
    if (this.disposed)
      return;
    if (this.pollTimer != null)
    {
      this.pollTimer.Dispose();
      this.pollTimer = null;
    }
    if (this.state == DownloadTask.RetrieverState.Running)
      this.Cancel();
    this.disposed = true;
  }

  public DownloadTask.RetrieverState GetState() => this.state;

  public bool IsRunning() => this.state == DownloadTask.RetrieverState.Running;

  public bool IsCancelRequested() => this.cancelRequested;

  public void SetRequest(WmsRequestBase request)
  {
    this.EnsureNotRunning("Request");
    this.request = request;
    // The state becomes Ready only when the request yields a non-null Uri. A null request resets
    // it to Idle, and Start3 then throws.
    if (this.request != null && this.request.ToUri() != (Uri) null)
      this.state = DownloadTask.RetrieverState.Ready;
    else
      this.state = DownloadTask.RetrieverState.Idle;
  }

  public WmsRequestBase GetRequest() => this.request;

  public void SetDestination(string destination)
  {
    this.EnsureNotRunning("Destination");
    this.destination = destination;
  }

  public string GetDestination() => this.destination;

  public void SetTimeout(TimeSpan timeout)
  {
    this.EnsureNotRunning("Timeout Interval");
    this.timeout = timeout;
  }

  public TimeSpan GetTimeout() => this.timeout;

  public TimeSpan GetProgressInterval() => this.progressInterval;

  public DateTime GetStartTime() => this.startTime;

  public void AddDoneHandler(LegendValueChangedHandler handler)
  {
    this.EnsureNotRunning("Done event handler");
    this.Done += handler;
  }

  public void RemoveDoneHandler(LegendValueChangedHandler handler) => this.Done -= handler;

  public void AddProgressHandler(LegendSelectionChangedHandler handler)
  {
    this.EnsureNotRunning("Progress event handler");
    this.Progress += handler;
  }

  public void RemoveProgressHandler(LegendSelectionChangedHandler handler) => this.Progress -= handler;

  /// <summary>
  /// Guards every setter and handler adder. Removing a handler is allowed while running.
  /// </summary>
  private void EnsureNotRunning(string propertyName)
  {
    if (this.state == DownloadTask.RetrieverState.Running)
      throw new RetrieverStateException(string.Format(Localizer2.GetLocalizedString("8314"), (object) propertyName));
  }

  /// <summary>
  /// Allowed from Ready or Aborted, so a finished or aborted task can be started again with the
  /// same request.
  /// </summary>
  public void Start3()
  {
    if (this.state == DownloadTask.RetrieverState.Idle)
      throw new RetrieverStateException("Retriever requires the URI to be set before calling Start().");
    if (this.state == DownloadTask.RetrieverState.Running)
      throw new RetrieverStateException("Retrieval already in progress.");
    this.startTime = DateTime.Now;
    this.lastProgressTime = this.startTime;
    this.webRequest = WebRequest.Create(this.request.ToUri());
    this.tickCount = 0;
    IWebProxy defaultWebProxy = WebRequest.DefaultWebProxy;
    this.webRequest.Proxy = defaultWebProxy;
    // OnGetResponse runs on a worker thread when the response arrives, while the timer polls in
    // the meantime.
    this.webRequest.BeginGetResponse(new AsyncCallback(this.OnGetResponse), (object) this);
    // The timer period is the smaller of timeout and progress interval, with a floor of 10 ms.
    // With the defaults, min(60000, 500) gives 500 ms, and a 5 ms timeout would be raised to 10
    // ms.
    ulong num = (ulong) Math.Min(this.timeout.TotalMilliseconds, this.progressInterval.TotalMilliseconds);
    if (this.pollTimer != null)
    {
      this.pollTimer.Interval = (int) Math.Max(num, 10UL);
      this.pollTimer.Start();
    }
    // Clearing the flag keeps a Cancel from an earlier run from aborting this one.
    this.cancelRequested = false;
    this.state = DownloadTask.RetrieverState.Running;
  }

  public void Cancel() => this.cancelRequested = true;

  /// <summary>
  /// Stops polling and aborts the web request only while Running. The finally block leaves the
  /// state Aborted even when the early return is taken.
  /// </summary>
  private void Abort()
  {
    if (this.pollTimer != null && this.pollTimer.Enabled)
      this.pollTimer.Stop();
    try
    {
      if (this.state != DownloadTask.RetrieverState.Running)
        return;
      this.webRequest.Abort();
    }
    finally
    {
      this.state = DownloadTask.RetrieverState.Aborted;
    }
  }

  /// <summary>
  /// Every tick sets the wait cursor. A tick does nothing unless Running; if cancel was requested
  /// or the owner is disposed, it aborts without a done event.
  /// </summary>
  private void pollTimer_Tick(object sender, EventArgs e)
  {
    ++this.tickCount;
    Cursor.Current = Cursors.WaitCursor;
    if (this.state != DownloadTask.RetrieverState.Running)
      return;
    if (!this.cancelRequested && !this.owner.IsDisposed)
    {
      // The timeout is measured from the start time. Abort runs before handlers see Timeout, so
      // the state is already Aborted.
      if (DateTime.Now - this.startTime > this.timeout)
      {
        this.Abort();
        if (this.doneHandler != null)
        {
          DownloadCompletedEventArgs completedArgs = new DownloadCompletedEventArgs(this);
          completedArgs.status = DownloadCompletedEventArgs.DownloadStatus.Timeout;
          this.doneHandler((object) this, completedArgs);
        }
      }
      else
      {
        // Progress is raised only after more than one interval has passed since the previous one;
        // percent complete stays 0.
        if (DateTime.Now - this.lastProgressTime > this.progressInterval)
        {
          if (this.progressHandler != null)
          {
            SelectionEventArgs progressArgs = new SelectionEventArgs(this, this.tickCount);
            this.progressHandler((object) this, progressArgs);
          }
          this.lastProgressTime = DateTime.Now;
        }
      }
    }
    else
      this.Abort();
  }

  /// <summary>
  /// Runs on a worker thread; each outcome reaches the UI thread through PostDone.
  /// </summary>
  private void OnGetResponse(IAsyncResult asyncResult)
  {
    WebResponse webResponse = null;
    try
    {
      webResponse = this.webRequest.EndGetResponse(asyncResult);
    }
    catch (WebException ex)
    {
      // RequestCanceled comes from Abort (timeout, cancel or disposed owner), and those paths
      // already decided what to report, so nothing is posted.
      if (ex.Status == WebExceptionStatus.RequestCanceled)
        return;
      if (ex.Status != WebExceptionStatus.Success)
      {
        DownloadCompletedEventArgs failedArgs = new DownloadCompletedEventArgs(this);
        failedArgs.status = DownloadCompletedEventArgs.DownloadStatus.Failed;
        failedArgs.SetMessage(ex.Message);
        this.PostDone(failedArgs);
        return;
      }
    }
    // The disk file name comes from the destination and the response content type. Length and type
    // are captured for the success event.
    string responseDiskFileName = GClass164.WithContentExtension(this.destination, webResponse.ContentType);
    long responseContentLength = webResponse.ContentLength;
    string responseContentType = webResponse.ContentType;
    try
    {
      webResponse.GetResponseStream();
      DownloadTask.SaveStream(webResponse.GetResponseStream(), responseDiskFileName);
    }
    catch (Exception ex)
    {
      DownloadCompletedEventArgs failedArgs = new DownloadCompletedEventArgs(this);
      failedArgs.status = DownloadCompletedEventArgs.DownloadStatus.Failed;
      failedArgs.SetMessage(ex.Message);
      this.PostDone(failedArgs);
      return;
    }
    finally
    {
      // Closes on success and on failure. Content length and type are read before closing.
      webResponse.Close();
    }
    // On success the event carries the saved path, length and type. The OnResponseReceived hook
    // runs here, on the worker thread, before the UI thread sees the event.
    DownloadCompletedEventArgs completedArgs = new DownloadCompletedEventArgs(this);
    completedArgs.filePath = responseDiskFileName;
    completedArgs.contentLength = responseContentLength;
    completedArgs.contentType = responseContentType;
    this.OnResponseReceived(completedArgs);
    this.PostDone(completedArgs);
  }

  protected virtual void OnResponseReceived(DownloadCompletedEventArgs args)
  {
  }

  /// <summary>
  /// Runs on the owner's UI thread. Handlers run before Abort, so during the event the state is
  /// still Running; afterwards it is Aborted.
  /// </summary>
  private void RaiseDone(object sender, DownloadCompletedEventArgs e)
  {
    if (this.pollTimer != null && this.pollTimer.Enabled)
      this.pollTimer.Stop();
    if (this.doneHandler != null)
      this.doneHandler((object) this, e);
    this.Abort();
  }

  /// <summary>
  /// Invoke blocks the worker thread until RaiseDone and its handlers finish. A disposed owner
  /// drops the event, and any exception, including one from a handler, is written to the console
  /// and not rethrown.
  /// </summary>
  private void PostDone(DownloadCompletedEventArgs args)
  {
    try
    {
      if (this.owner.IsDisposed)
        return;
      // The current thread is passed as sender, but RaiseDone reports the task itself.
      this.owner.Invoke((Delegate) new LegendValueChangedHandler(this.RaiseDone), (object) Thread.CurrentThread, (object) args);
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
  }

  /// <summary>
  /// A null or empty file name writes nothing. Otherwise the stream is copied in 8192-byte chunks
  /// into a file that File.Create creates or overwrites; disposing the buffered wrapper also closes
  /// the response stream.
  /// </summary>
  private static void SaveStream(Stream stream, string fileName)
  {
    if (string.IsNullOrEmpty(fileName))
      return;
    using (BufferedStream bufferedStream = new BufferedStream(stream))
    {
      using (FileStream fileStream = File.Create(fileName))
      {
        byte[] buffer = new byte[8192];
        int count;
        while ((count = bufferedStream.Read(buffer, 0, buffer.Length)) > 0)
          fileStream.Write(buffer, 0, count);
      }
    }
  }

  /// <summary>
  /// Idle has no usable request, Ready has one, Running lasts from Start3 to completion, and
  /// Aborted follows a timeout, cancel or finished download.
  /// </summary>
  public enum RetrieverState
  {
    Idle,
    Ready,
    Running,
    Aborted,
  }
}
