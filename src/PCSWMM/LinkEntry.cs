/*
 * One selectable function in a LinkGroup. Its checked state is read from the registry under
 * "Graph", keyed by the group's link path and the formatted category/value label, and SaveState
 * writes it back.
 */
namespace PCSWMM;

internal class LinkEntry
{
	private LinkGroup group;

	internal string Category;

	internal string Value;

	internal int FunctionIndex;

	internal bool IsChecked;

	internal LinkEntry(string category, string value, int functionIndex, LinkGroup owner)
	{
		group = owner;
		Category = category;
		Value = value;
		FunctionIndex = functionIndex;
		IsChecked = global::AppHelpers.ReadRegistryBool("Graph", owner.BuildLinkPath(), global::GigaChart.FormatLabel(Category, value), false);
	}

	internal void SaveState()
	{
		global::AppHelpers.WriteRegistryObject("Graph", group.BuildLinkPath(), global::GigaChart.FormatLabel(Category, Value), IsChecked);
	}

	public override string ToString()
	{
		return $"{Category} ({Value})";
	}
}
