/// <summary>
/// Exposes a ButtonStyle mode, PopupListControl panel and IFavoriteStore, plus Close.
/// </summary>
public interface IViewHost
{
	ButtonStyle GetMode();

	PopupListControl GetPanel();

	IFavoriteStore GetStore();

	void Close();
}
