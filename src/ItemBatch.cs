/// <summary>
/// Starts not ready with an empty, non-null Items list; Name stays null.
/// </summary>
internal class ItemBatch {
    internal string Name;
    internal System.Collections.Generic.List<NetworkShare> Items;
    internal bool IsReady;

    internal ItemBatch() {
        IsReady = false;
        Items = new System.Collections.Generic.List<NetworkShare>();
    }
}
