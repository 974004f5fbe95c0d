using System;

/// <summary>
/// The event data of the legend's layer-changed and layer-removed notifications (see Delegates.cs).
/// </summary>
public class LayerEventArgs : EventArgs
{
}
