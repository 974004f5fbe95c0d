/// <summary>
/// Event delegate taking a sender and BrowserResetEventArgs, returning nothing.
/// </summary>
public delegate void ItemEventHandler(object sender, BrowserResetEventArgs e);
