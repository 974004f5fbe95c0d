using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// The recent-projects gallery of the start page: one group (GalleryGroupControl with its
/// DraggableGalleryPanel) per entry of the recent-projects list ("Recent Projects" values "1",
/// "2", ... of the application's registry key, the list the backstage reads and prunes), laid
/// out side by side at full height with a horizontal scroll bar. Groups and tiles are dragged
/// through the GalleryDragController; a new order is written back to the list (SaveGroups).
/// Selecting a tile shows it in the project information pane.
/// </summary>
internal class GalleryGroupHost : Panel, ProjectListController
{
	private const string RecentProjectsKey = "Recent Projects";

	private const int GroupSpacing = 6;

	private static string projectsFolder;

	private readonly List<GalleryGroupControl> groups = new List<GalleryGroupControl>();

	private readonly GalleryDragController dragController;

	private bool isDirty;

	/// <summary>The panel of the last selected tile.</summary>
	private DraggableGalleryPanel selectedPanel;

	/// <summary>The project information pane that shows the selected tile.</summary>
	internal ProjectInfo infoPane;

	public GalleryGroupHost()
	{
		AutoScroll = true;
		dragController = new GalleryDragController(this);
		ReloadGroups();
	}

	/// <summary>Drops the cached projects folder (it follows the settings).</summary>
	internal static void ClearProjectsFolder()
	{
		projectsFolder = null;
	}

	/// <summary>The drag handler of the groups and their tiles.</summary>
	internal IDragHandler DragManager => dragController;

	internal IDragHandler DragHandler => dragController;

	/// <summary>The tile panels of the groups, in display order.</summary>
	internal DraggableGalleryPanel[] Panels
	{
		get
		{
			DraggableGalleryPanel[] panels = new DraggableGalleryPanel[groups.Count];
			for (int i = 0; i < groups.Count; i++)
			{
				panels[i] = groups[i].GalleryPanel();
			}
			return panels;
		}
	}

	internal DraggableGalleryPanel[] TilePanels => Panels;

	/// <summary>The groups, in display order.</summary>
	internal List<GalleryGroupControl> GetGroups()
	{
		return groups;
	}

	/// <summary>The user's projects folder; files outside it are confirmed before regrouping.</summary>
	internal string GetProjectsFolder()
	{
		if (projectsFolder == null)
		{
			projectsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}
		return projectsFolder;
	}

	/// <summary>The host lists the recent projects (not a folder), so any file may be regrouped.</summary>
	internal bool AllowsAnyFile()
	{
		return true;
	}

	/// <summary>Whether the order of the groups changed since it was last saved.</summary>
	internal bool IsOrderChanged()
	{
		return isDirty;
	}

	/// <summary>Reloads the groups from the recent-projects list and lays them out.</summary>
	internal void ReloadGroups()
	{
		SuspendLayout();
		foreach (GalleryGroupControl group in groups)
		{
			Controls.Remove(group);
			group.Dispose();
		}
		groups.Clear();
		Dictionary<string, int> pathIndices = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		foreach (string path in ReadRecentProjects())
		{
			if (!File.Exists(path) || pathIndices.ContainsKey(path))
			{
				continue;
			}
			GalleryGroupControl group = new GalleryGroupControl(this);
			group.LoadItems(path, pathIndices);
			if (group.GalleryPanel().Items.Count == 0)
			{
				group.Dispose();
				continue;
			}
			AddGroup(group, groups.Count);
		}
		isDirty = false;
		ResumeLayout(false);
		LayoutGroups();
	}

	/// <summary>Lays the groups out again (after a resize or a change of texts).</summary>
	internal void LayoutGroups()
	{
		int x = GroupSpacing - HorizontalScroll.Value;
		int height = ClientSize.Height - SystemInformation.HorizontalScrollBarHeight;
		foreach (GalleryGroupControl group in groups)
		{
			Size size = group.FitToSize(group.MeasureSize(Math.Max(height, 188)));
			group.Location = new Point(x, 0);
			x += size.Width + GroupSpacing;
		}
		Invalidate();
	}

	protected override void OnResize(EventArgs eventargs)
	{
		base.OnResize(eventargs);
		LayoutGroups();
	}

	/// <summary>Saves the order of the groups as the recent-projects list.</summary>
	internal void SaveGroups()
	{
		List<string> paths = new List<string>();
		foreach (DraggableGalleryPanel panel in Panels)
		{
			foreach (NGalleryItem item in panel.Items)
			{
				string path = (item as PackageGalleryItem)?.GetEntry()?.FilePath;
				if (!string.IsNullOrEmpty(path) && !paths.Contains(path))
				{
					paths.Add(path);
					break;
				}
			}
		}
		AppHelpers.DeleteRegistryKey(null, RecentProjectsKey);
		for (int i = 0; i < paths.Count; i++)
		{
			AppHelpers.WriteRegistryString(null, RecentProjectsKey, (i + 1).ToString(), paths[i]);
		}
		isDirty = false;
	}

	/// <summary>Reloads the groups once the recent-projects list was rewritten (the backstage marks the page stale).</summary>
	internal void OnRecentListChanged()
	{
		ReloadGroups();
	}

	/// <summary>Clears the selection of every group but the given panel's (null clears all).</summary>
	internal void ClearOtherSelections(DraggableGalleryPanel keep)
	{
		foreach (GalleryGroupControl group in groups)
		{
			if (group.GalleryPanel() != keep)
			{
				group.ClearSelection();
			}
		}
	}

	/// <summary>Called when a tile drag starts: no other tile stays selected.</summary>
	internal void OnTileDragStarted()
	{
		ClearOtherSelections(null);
	}

	/// <summary>Screen bounds of a tile panel, as far as it is visible in the host.</summary>
	internal Rectangle GetPanelBounds(DraggableGalleryPanel panel)
	{
		return VisibleScreenBounds(panel);
	}

	/// <summary>Screen bounds of a group, as far as it is visible in the host.</summary>
	internal Rectangle GetGroupBounds(GalleryGroupControl group)
	{
		return VisibleScreenBounds(group);
	}

	private Rectangle VisibleScreenBounds(Control control)
	{
		if (control == null || control.Parent == null)
		{
			return Rectangle.Empty;
		}
		Rectangle bounds = control.Parent.RectangleToScreen(control.Bounds);
		bounds.Intersect(RectangleToScreen(ClientRectangle));
		return bounds;
	}

	/// <summary>Starts dragging a tile of a project group.</summary>
	internal void BeginTileDrag(DraggableGalleryPanel panel, PackageGalleryItem item, Bitmap image)
	{
		dragController.BeginDrag(panel, item, image);
	}

	/// <summary>Starts dragging a whole group.</summary>
	internal void StartGroupDrag(GalleryGroupControl group, Bitmap image)
	{
		BeginGroupDrag(group, image);
	}

	internal void BeginGroupDrag(GalleryGroupControl group, Bitmap image)
	{
		dragController.BeginDrag(group, null, image);
	}

	internal void EndGroupDrag(GalleryGroupControl group)
	{
		LayoutGroups();
	}

	/// <summary>Removes the group of a panel that has become empty.</summary>
	internal void RemoveEmptyGroup(DraggableGalleryPanel panel)
	{
		GalleryGroupControl group = panel.Parent as GalleryGroupControl;
		if (group == null || !groups.Remove(group))
		{
			return;
		}
		Controls.Remove(group);
		group.Dispose();
		isDirty = true;
		LayoutGroups();
	}

	/// <summary>A tile dropped between groups becomes a group of its own at that place.</summary>
	internal void InsertTileGroup(PackageGalleryItem item, int index)
	{
		GalleryGroupControl group = new GalleryGroupControl(this, item);
		AddGroup(group, Math.Max(0, Math.Min(index, groups.Count)));
		isDirty = true;
		LayoutGroups();
	}

	/// <summary>
	/// A group dropped between groups moves there: before the first group whose middle lies right
	/// of the drop point.
	/// </summary>
	internal void MoveGroup(IDraggable source)
	{
		GalleryGroupControl group = source as GalleryGroupControl;
		if (group == null || !groups.Contains(group))
		{
			Refresh();
			return;
		}
		Point drop = PointToClient(group.DragInfo.GetDragBounds().Location);
		groups.Remove(group);
		int index = 0;
		while (index < groups.Count && groups[index].Bounds.Left + groups[index].Width / 2 < drop.X)
		{
			index++;
		}
		groups.Insert(index, group);
		for (int i = 0; i < groups.Count; i++)
		{
			Controls.SetChildIndex(groups[i], i);
		}
		isDirty = true;
		LayoutGroups();
		Refresh();
	}

	private void AddGroup(GalleryGroupControl group, int index)
	{
		groups.Insert(index, group);
		Controls.Add(group);
		group.GalleryPanel().ItemSelectionChanged += OnItemSelectionChanged;
		group.GalleryPanel().MouseDoubleClick += (sender, e) => AppContext.MainForm.BackstageView.LoadSelectedProject((NGalleryPanel)sender);
	}

	private void OnItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		PackageGalleryItem item = e.Item as PackageGalleryItem;
		if (item == null || !item.Selected || infoPane == null)
		{
			return;
		}
		selectedPanel = sender as DraggableGalleryPanel;
		ClearOtherSelections(selectedPanel);
		object shown = item.Label.Tag as ProjectPackager;
		infoPane.ShowItem(shown ?? item.GetEntry()?.FilePath, false);
	}

	public void RenameProject(Backstage backstage)
	{
		if (selectedPanel != null && backstage != null && backstage.RenameSelectedProject(selectedPanel, true))
		{
			AfterSelectedChanged();
		}
	}

	/// <summary>Moves the selected project into a folder the user chooses (the backstage asks).</summary>
	public void MoveProject(Backstage backstage)
	{
		if (selectedPanel != null && backstage != null && backstage.OpenProjectFromGallery(selectedPanel, true))
		{
			AfterSelectedChanged();
		}
	}

	/// <summary>Takes the selected project off the recent-projects list (its files stay).</summary>
	public void RemoveProject()
	{
		PackageGalleryItem item = SelectedItem();
		if (item == null)
		{
			return;
		}
		Backstage.RemoveRecentProject(item.GetEntry().FilePath);
		selectedPanel.Items.Remove(item);
		AfterSelectedChanged();
	}

	public void DeleteProject(Backstage backstage)
	{
		if (selectedPanel != null && backstage != null && backstage.DeleteSelectedProject(selectedPanel))
		{
			AfterSelectedChanged();
		}
	}

	public void GetCommandStates(out bool renameEnabled, out bool deleteEnabled, out ReportSection location)
	{
		PackageGalleryItem item = SelectedItem();
		renameEnabled = item != null;
		deleteEnabled = item != null;
		location = item != null ? item.GetEntry().Kind : ReportSection.Value5;
	}

	private PackageGalleryItem SelectedItem()
	{
		if (selectedPanel == null || selectedPanel.SelectedItems == null || selectedPanel.SelectedItems.Length != 1)
		{
			return null;
		}
		return selectedPanel.SelectedItems[0] as PackageGalleryItem;
	}

	/// <summary>After the selected tile was renamed, moved, removed or deleted: drops an emptied group and saves the list.</summary>
	private void AfterSelectedChanged()
	{
		if (selectedPanel != null && selectedPanel.Items.Count == 0)
		{
			RemoveEmptyGroup(selectedPanel);
			selectedPanel = null;
		}
		SaveGroups();
		LayoutGroups();
	}

	private static List<string> ReadRecentProjects()
	{
		List<string> paths = new List<string>();
		string[] names = AppHelpers.ListRegistryValueNames(null, RecentProjectsKey);
		if (names == null)
		{
			return paths;
		}
		SortedDictionary<int, string> ordered = new SortedDictionary<int, string>();
		foreach (string name in names)
		{
			if (int.TryParse(name, out int number))
			{
				ordered[number] = AppHelpers.ReadRegistryString(null, RecentProjectsKey, name, string.Empty);
			}
		}
		foreach (string path in ordered.Values)
		{
			if (!string.IsNullOrEmpty(path))
			{
				paths.Add(path);
			}
		}
		return paths;
	}
}
