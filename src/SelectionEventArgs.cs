/// <summary>
/// Progress event data holding the tick count at raise time; percent complete is always 0, since
/// nothing else sets it.
/// </summary>
public class SelectionEventArgs : ResponseEventArgs
{
  private double percentComplete;
  private int tickCount;

  public SelectionEventArgs(DownloadTask retriever, int tickCount)
    : base(retriever)
  {
    this.percentComplete = 0.0;
    this.tickCount = tickCount;
  }

  public double GetPercentComplete() => this.percentComplete;

  public int GetTickCount() => this.tickCount;
}
