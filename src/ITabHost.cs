/// <summary>
/// Exposes a settable DraggableTab reference for whatever implements this host contract.
/// </summary>
public interface ITabHost
{
	DraggableTab Tab { get; set; }
}
