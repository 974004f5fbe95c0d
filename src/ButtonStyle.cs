/// <summary>
/// The view a favorites manager serves: const_0 the profile (hydraulic) panel, const_1 the graph,
/// const_2 the table, const_3 the map; const_4 to const_7 are further views with their own help
/// topics. Push is the push-changes favorites list, which is none of these views.
/// </summary>
public enum ButtonStyle
{
	const_0,
	const_1,
	const_2,
	const_3,
	const_4,
	const_5,
	const_6,
	const_7,
	Push,

	/// <summary>The profile view (FavoriteEditor's name for it).</summary>
	profile = const_0,

	/// <summary>The map view's favorites drop-down.</summary>
	Dropdown = const_3
}
