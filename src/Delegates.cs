/// <summary>
/// Declares seven legend event-handler signatures, each pairing the sending object with an
/// event-args payload; the layer-changed and layer-removed delegates share LayerEventArgs.
/// </summary>
public delegate void LegendItemChangedHandler(object sender, PropertyEventArgs e);

public delegate void LegendMouseActionHandler(object sender, System.Windows.Forms.MouseEventArgs e);

public delegate void LegendSelectionChangedHandler(object sender, SelectionEventArgs e);

public delegate void LegendValueChangedHandler(object sender, DownloadCompletedEventArgs e);

public delegate void LegendCommandInvokedHandler(object sender, CellColorEventArgs e);

public delegate void LegendLayerChangedHandler(object sender, LayerEventArgs e);

public delegate void LegendLayerRemovedHandler(object sender, LayerEventArgs e);
