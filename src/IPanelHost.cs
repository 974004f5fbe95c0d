/*
 * Form host contract that adds, removes and clears DraggableTab lists and attaches TabStrip items
 * to a given tab.
 */
using System.Collections.Generic;
using System.Windows.Forms;

internal interface IPanelHost
{
	Form GetForm();

	void AddTabs(List<DraggableTab> tabs);

	void RemoveTabs(List<DraggableTab> tabs);

	void ClearTabs();

	void AddPanelItems(List<TabStrip> items, DraggableTab tab);

	void RemovePanelItem(TabStrip item);
}
