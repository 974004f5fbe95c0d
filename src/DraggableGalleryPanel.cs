/*
 * Shows one group of tiles in a gallery hosted by a GalleryGroupHost and lets the user drag tiles
 * within the panel, into other panels, or out to a new position in the host's list of panels.
 * LoadItems fills the panel from a file path. For group files it keeps a ProjectFile whose
 * Scenarios list SyncGroupItems rewrites from the current tile order after every move or sort. A
 * drag runs in this order: OnMouseDown records the hit tile, OnMouseMove calls BeginItemDrag once
 * the pointer has moved more than 5 pixels, and the host later calls CancelDrag, which either
 * re-syncs the galleries or, when no panel is under the tile, runs DropOnGroup. Column count and
 * group name are read from and written to the group's INI settings file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;
using PCSWMM;

/// <summary>
/// Gallery panel that acts as both drag source and drop target; its drag handler always comes from
/// ownerControl.
/// </summary>
internal class DraggableGalleryPanel : NGalleryPanel, IDraggable
	{
		/// <summary>
		/// Lets InvalidateSafe queue RefreshNow onto the control's thread through BeginInvoke.
		/// </summary>
		private delegate void RefreshCallback();

		private const string GroupNameKey = "Group Name";

		private const string MinimumColumnsKey = "Minimum Columns";

		/// <summary>
		/// Tile width: 120 passed through AppHelpers.ScaleHorizontal once when the type loads; the
		/// constructor's ItemSize and every column calculation in CalculateItemsSize use it.
		/// </summary>
		private static int ItemWidth = AppHelpers.ScaleHorizontal(120);

		internal const int DefaultMargin = 58;

		/// <summary>
		/// Tile height, scaled in the same way as ItemWidth; CalculateItemsSize divides the
		/// available height by it to get the row count.
		/// </summary>
		private static int ItemHeight = AppHelpers.ScaleVertical(120);

		/// <summary>
		/// Only set for group type Value0 and in AddDuplicateItem; while it is null, SyncGroupItems
		/// does nothing, so tile order is not written anywhere.
		/// </summary>
		private ProjectFile group;

		private string groupName;

		/// <summary>
		/// The raw value may come straight from the INI file and may lie outside 1..10;
		/// GetMinimumColumns clamps it when it is read.
		/// </summary>
		private int minimumColumns;

		/// <summary>
		/// Created lazily by the DragInfo property; it holds the source, floating and target
		/// rectangles of the current drag.
		/// </summary>
		private DragInfo dragInfo;

		private bool isDragging;

		private bool allowDrag;

		/// <summary>
		/// Set by OnMouseDown and cleared in the finally block of CancelDrag, or at once in
		/// BeginItemDrag when the panel is not of type Value0.
		/// </summary>
		private PackageGalleryItem dragItem;

		internal GalleryGroupHost ownerControl;

		private ReportSection groupType;

		/// <summary>
		/// Tile index when the drag began; CancelDrag compares it with the final index to decide
		/// whether an in-panel move needs a re-sync.
		/// </summary>
		private int dragStartIndex;

		/// <summary>
		/// Client coordinates of the last mouse-down; used for the 5-pixel drag threshold and
		/// converted to screen coordinates as the drag start point.
		/// </summary>
		private Point mouseDownLocation;

		[System.Runtime.CompilerServices.SpecialName]
		internal ProjectFile GetGroup()
		{
			return this.group;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetGroup(ProjectFile projectFile)
		{
			this.group = projectFile;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal string GetGroupName()
		{
			return this.groupName;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetGroupName(string name)
		{
			this.groupName = name;
		}

		/// <summary>
		/// Clamps the stored value to 1..10 and writes it back, so an INI value of 15 becomes 10
		/// and 0 or a negative value becomes 1.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal int GetMinimumColumns()
		{
			if (this.minimumColumns < 1)
			{
				this.minimumColumns = 1;
			}
			if (this.minimumColumns > 10)
			{
				this.minimumColumns = 10;
			}
			return this.minimumColumns;
		}

		#region Dragging

		/// <summary>
		/// Delegates to the owner; SetDragHandler ignores its argument, so a handler cannot be set
		/// per panel.
		/// </summary>
		public virtual IDragHandler DragHandler
		{
			get
			{
				return this.ownerControl.DragHandler;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public virtual void SetDragHandler(IDragHandler handler)
		{
			// Update only by ownerControl;
		}

		/// <summary>
		/// Created on first access, so callers never receive null.
		/// </summary>
		public DragInfo DragInfo
		{
			get
			{
				if (this.dragInfo == null)
				{
					this.dragInfo = new DragInfo();
				}
				return this.dragInfo;
			}
		}

		/// <summary>
		/// Empty when no tile is under drag; otherwise the tile's own bounds, without the 2-pixel
		/// inflation that BeginItemDrag adds to the bitmap.
		/// </summary>
		public virtual Size DragSize
		{
			get
			{
				if (this.dragItem == null)
				{
					return System.Drawing.Size.Empty;
				}
				return this.dragItem.GetBounds().Size;
			}
		}

		public bool IsDragging
		{
			get
			{
				return this.isDragging;
			}
		}

		public virtual bool AllowDrag
		{
			get
			{
				return this.allowDrag;
			}
			set
			{
				this.allowDrag = value;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal PackageGalleryItem GetDragItem()
		{
			return this.dragItem;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ReportSection GetGroupType()
		{
			return this.groupType;
		}

		/// <summary>
		/// A hidden panel returns Rectangle.Empty. Its zero area adds nothing to the overlap
		/// scoring in DropOnGroup, but its X of 0 still takes part in column detection.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal Rectangle GetVisibleBounds()
		{
			if (base.Visible)
			{
				return this.ownerControl.GetPanelBounds(this);
			}
			return Rectangle.Empty;
		}

		public virtual bool TryBeginDrag()
		{
			return true;
		}

		/// <summary>
		/// Ends a tile drag. The drop panel is the first visible panel whose bounds meet the
		/// floating rectangle. When there is none, DropOnGroup may move the tile into a new group
		/// position. Otherwise, if the tile now belongs to another gallery, this source panel
		/// either asks the owner to remove it when it is empty or hands its overlay to its new
		/// first tile and re-syncs. The target gallery is re-synced as well. A reorder inside this
		/// panel re-syncs only when the index changed.
		/// </summary>
		public virtual void CancelDrag()
		{
			this.isDragging = false;
			try
			{
				if (this.dragItem != null)
				{
					this.dragItem.suppressPaint = false;

					DraggableGalleryPanel drag_owner = null;
					for (int i = 0; i < this.ownerControl.TilePanels.Length; i++)
					{
						// hostGallery was set to this panel in BeginItemDrag, so this reads this
						// panel's own floating bounds.
						if (this.ownerControl.TilePanels[i].GetVisibleBounds().IntersectsWith(this.dragItem.hostGallery.DragInfo.GetFloatingBounds()))
						{
							drag_owner = this.ownerControl.TilePanels[i];
							break;
						}
					}
					// A successful DropOnGroup has already detached, inserted and synced the tile,
					// so returning here skips the re-sync below; finally still clears dragItem.
					if (drag_owner == null && DropOnGroup())
					{
						return;
					}

					this.dragItem.ClearGallery();
					if (this.dragItem.GetGallery() != this)
					{
						// The tile was the last one here, so the owner discards this panel instead
						// of syncing an empty group.
						if (base.Items.Count == 0)
						{
							this.ownerControl.RemoveEmptyGroup(this);
						}
						else
						{
							// Copy image;
							if (this.dragItem.GetOverlayImage() != null)
							{
								((PackageGalleryItem)base.Items[0]).SetOverlay(this.dragItem.GetOverlayImage(), this.dragItem.IsFaded());
								// The source's new first tile now carries the group image, so the
								// dragged tile drops its copy.
								this.dragItem.ClearOverlay();
							}
							SyncGroupItems();
						}
						// Check if image has to be assigned as group-icon after moving group-item to first position;
						if (this.dragItem.Index > 0 && this.dragItem.GetOverlayImage() != null)
						{
							// Only the tile at index 0 keeps an overlay, which matches what
							// SyncGroupItems enforces.
							this.dragItem.ClearOverlay();
						}
						// Writes the new tile order into the target gallery's group file.
						this.dragItem.GetGallery().SyncGroupItems();
					}
					else
					{
						// Refresh gallery-menus if needed;
						if (this.dragItem.Index != this.dragStartIndex && this.GetGroupType() == ReportSection.Value0)
						{
							// Only Value0 panels have a ProjectFile to take the new order, and an
							// unchanged index needs no write.
							this.SyncGroupItems();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are shown to the user rather than passed back to the host's drag code;
				// finally clears dragItem on every path, including the early return above.
				AppHelpers.ShowErrorDialog(ex, null);
			}
			finally
			{
				this.dragItem = null;
			}
		}

		/// <summary>
		/// Moves the dragged tile out to a new position in the owner's TilePanels list, chosen by
		/// where the floating rectangle lies relative to the column layout. It returns false when
		/// the file no longer exists, when the user declines the out-of-folder prompt, when no
		/// column overlaps, or when any exception occurs, which is swallowed. On success the tile
		/// is removed from this panel and from its source gallery, then the owner inserts it or
		/// reloads all groups, and this panel is removed if it is left empty.
		/// </summary>
		private bool DropOnGroup()
		{
			bool is_external = false;
			try
			{
				if (!System.IO.File.Exists(this.dragItem.GetEntry().FilePath))
				{
					return false;
				}
				if (!this.ownerControl.AllowsAnyFile())
				{
					string file_path = this.dragItem.GetEntry().FilePath;
					// Prefix test on the raw path string. Declining the prompt aborts the drop;
					// accepting it marks the file as external, which later makes the owner reload
					// groups instead of inserting the tile.
					if (!file_path.StartsWith(this.ownerControl.GetProjectsFolder()))
					{
						if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("9029") + "\r\n\r\n" + file_path, MessageButtons.const_1, MessageBoxIcon.Question) != DlgResult.OK)
						{
							return false;
						}
						is_external = true;
					}
				}

				// Find insert-Index and group indices that can be rearranged;
				int[] gallery_indices = this.GetColumnStartIndices();

				// Index into gallery_indices while columns are scored, then reused as an index
				// into TilePanels; -1 means nothing found.
				int index_found = -1;

				// Insert position in TilePanels handed to InsertTileGroup; it may equal
				// TilePanels.Length, which means append.
				int index_new = -1;

				Rectangle rect_drag = DragInfo.GetFloatingBounds();

				// Behind the last column?
				if (gallery_indices.Length > 0)
				{
					// Dropping to the right of the last column inserts after that column's panels.
					// Example: panel X values [0,0,130,130,130] give column starts [0,2]; a drop
					// right of panel 2 scans panels 3 and 4, finds the same X, and lands at 5,
					// which is the end of the list.
					index_new = gallery_indices.Length - 1;
					Rectangle rectangle = ownerControl.TilePanels[gallery_indices[index_new]].GetVisibleBounds();
					if (rect_drag.X > rectangle.Right)
					{
						index_found = ownerControl.TilePanels.Length;
						int x_group = rectangle.X;
						int index = gallery_indices[index_new];
						int nextColumnIndex;
						for (nextColumnIndex = index + 1; nextColumnIndex < ownerControl.TilePanels.Length; nextColumnIndex++)
						{
							rectangle = ownerControl.TilePanels[nextColumnIndex].GetVisibleBounds();
							if (rectangle.X != x_group)
							{
								break;
							}
						}
						if (nextColumnIndex < ownerControl.TilePanels.Length)
						{
							index_found = nextColumnIndex;
						}
						index_new = index_found;
					}
				}

				// Inside a group;
				if (index_found < 0)
				{
					// No drop past the last column, so the column with the largest overlap area
					// wins. Each column rectangle is stretched to the owner's full height, so a
					// drop below a column's last panel still counts for that column.
					int pct_overlap = 0;
					for (int i = 0; i < gallery_indices.Length; i++)
					{
						Rectangle rectangle = ownerControl.TilePanels[gallery_indices[i]].GetVisibleBounds();
						rectangle.Height = ownerControl.Height;
						Rectangle rect_intersect = Rectangle.Intersect(rectangle, rect_drag);
						int pct_rect_intersect = rect_intersect.Width * rect_intersect.Height;
						if (pct_rect_intersect > pct_overlap)
						{
							index_found = i;
							pct_overlap = pct_rect_intersect;
						}
					}

					// Valid gallery found?
					if (index_found < 0)
					{
						// The floating rectangle meets no column at all.
						return false;
					}

					// Find index of next gallery;
					int index_first = gallery_indices[index_found];
					int index_last;
					// index_last is exclusive. For the last column it is found by scanning for the
					// first panel with a different X; for any other column it is the next column's
					// start.
					if (index_found >= gallery_indices.Length - 1)
					{
						index_found = gallery_indices.Length - 1;
						Rectangle rectangle = ownerControl.TilePanels[gallery_indices[index_found]].GetVisibleBounds();
						int x_group = rectangle.X;
						index_last = ownerControl.TilePanels.Length;
						int columnEndIndex;
						for (columnEndIndex = index_first + 1; columnEndIndex < ownerControl.TilePanels.Length; columnEndIndex++)
						{
							rectangle = ownerControl.TilePanels[columnEndIndex].GetVisibleBounds();
							if (rectangle.X != x_group)
							{
								break;
							}
						}
						if (columnEndIndex < ownerControl.TilePanels.Length)
						{
							index_last = columnEndIndex;
						}
					}
					else
					{
						index_last = gallery_indices[index_found + 1];
					}

					// Get fixed group-width;
					Rectangle rect_group = ownerControl.TilePanels[index_first].GetVisibleBounds();
					// Every panel in the column is scored with the width of the column's first
					// panel, so narrower panels still catch drops across the whole column.
					int width = rect_group.Width;

					// Find next gallery with correct fixed group-width;
					index_found = -1;
					pct_overlap = 0;
					// Picks the panel inside the column that the floating rectangle overlaps most.
					for (int itemIndex = index_first; itemIndex < index_last; itemIndex++)
					{
						rect_group = ownerControl.TilePanels[itemIndex].GetVisibleBounds();
						rect_group.Width = width;
						Rectangle rect_intersect = Rectangle.Intersect(rect_group, rect_drag);
						int pct_rect_intersect = rect_intersect.Width * rect_intersect.Height;
						if (pct_rect_intersect > pct_overlap)
						{
							index_found = itemIndex;
							pct_overlap = pct_rect_intersect;
						}
					}

					// No gallery found?
					if (index_found < 0)
					{
						// Nothing in the column overlaps, so the tile is appended after the
						// column's last panel.
						index_new = index_last;
					}
					else
					{
						index_new = index_found;
						rect_group = ownerControl.TilePanels[index_new].GetVisibleBounds();
						// A drop that reaches past the best panel's right or bottom edge goes
						// after it. For example, a floating bottom of 300 against a panel bottom
						// of 250 inserts at index_new + 1.
						if (rect_drag.Right > rect_group.Right || rect_drag.Bottom > rect_group.Bottom)
						{
							index_new++;
						}
					}
				}

				// Copy image?
				if (base.Items.Count > 0 && this.dragItem.GetOverlayImage() == null)
				{
					// The moved tile starts a group of its own, so it takes this panel's
					// first-tile image if it has none.
					PackageGalleryItem sourceItem = (PackageGalleryItem)base.Items[0];
					this.dragItem.SetOverlay(sourceItem.GetOverlayImage(), sourceItem.IsFaded());
				}

				// Remove dragItem from this.Items;
				for (int i = 0; i < base.Items.Count; i++)
				{
					if (base.Items[i] == this.dragItem)
					{
						base.Items.RemoveAt(i);
						break;
					}
				}
				// The remaining tiles are re-synced so the group file no longer lists the moved
				// path.
				if (base.Items.Count > 0)
				{
					SyncGroupItems();
				}
				this.dragItem.ClearGallery();

				// Remove dragItem from source-gallery;
				if (this.dragItem.GetGallery() != this)
				{
					// Also detaches the tile when it still belongs to a different source gallery.
					for (int i = 0; i < dragItem.GetGallery().Items.Count; i++)
					{
						if (dragItem.GetGallery().Items[i] == dragItem)
						{
							dragItem.GetGallery().Items.RemoveAt(i);
							break;
						}
					}
				}

				// Move/add-item;
				if (!is_external)
				{
					// A tile from the projects folder goes in at the computed slot; an external
					// file instead makes the owner rebuild all groups.
					ownerControl.InsertTileGroup(this.dragItem, index_new);
				}
				else
				{
					this.ownerControl.ReloadGroups();
				}

				// Add group-item to empty gallery;
				if (base.Items.Count == 0)
				{
					// This panel lost its only tile, so the owner drops it.
					this.ownerControl.RemoveEmptyGroup(this);
				}

				return true;
			}
			catch
			{
			}
			// Reached only after a swallowed exception, which makes CancelDrag fall back to its
			// normal re-sync.
			return false;
		}

		/// <summary>
		/// A panel begins a new column when its X is greater than the X of the last column start;
		/// panels stacked in one column share an X. Example: X values [0,0,130,130,260] give
		/// [0,2,4]. A panel whose X is smaller never starts a column.
		/// </summary>
		private int[] GetColumnStartIndices()
		{
			List<int> columnStarts = new List<int>();
			int lastX = int.MinValue;
			for (int i = 0; i < this.ownerControl.TilePanels.Length; i++)
			{
				Rectangle rectangle = this.ownerControl.TilePanels[i].GetVisibleBounds();
				if (rectangle.X > lastX)
				{
					columnStarts.Add(i);
					lastX = rectangle.X;
				}
			}
			return columnStarts.ToArray();
		}

		/// <summary>
		/// Updates the tab colour of the first tile whose entry path equals the scenario's path
		/// exactly; a null scenario or no match changes nothing.
		/// </summary>
		internal void RefreshItemImage(ProjectScenario scenario)
		{
			if (scenario == null)
			{
				return;
			}
			for (int i = 0; i < base.Items.Count; i++)
			{
				PackageGalleryItem item = (PackageGalleryItem)base.Items[i];
				if (item.GetEntry() != null && item.GetEntry().FilePath == scenario.FilePath)
				{
					item.GetEntry().ChangeTabColor(scenario.TabColor);
					return;
				}
			}
		}

		/// <summary>
		/// Rebuilds the group's Scenarios list from the current tile order, skipping empty paths
		/// and paths already seen. Path comparison ignores case, so a.x, A.X, b.x gives [a.x, b.x].
		/// The first overlay image found among the kept tiles moves to tile 0 and is cleared from
		/// its old tile. The group's linked scenarios are then refreshed.
		/// </summary>
		internal void SyncGroupItems()
		{
			if (this.GetGroup() == null)
			{
				return;
			}
			List<ProjectScenario> scenarios = new List<ProjectScenario>();
			System.Drawing.Image image = null;
			bool logoIsDefaultIcon = true;
			var pathsAdded = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

			for (int i = 0; i < this.Items.Count; i++)
			{
				var item = (PackageGalleryItem)this.Items[i];
				var reclent = (ProjectScenario)item.GetEntry();

				if (string.IsNullOrEmpty(reclent.FilePath)) {
					continue;
				}
				// Removes duplicates when adding the same file to the Quick Access Menu by clicking file buttons repeatedly.
				if (pathsAdded.ContainsKey(reclent.FilePath)) {
					continue;
				}

				pathsAdded.Add(reclent.FilePath, i);
				scenarios.Add(reclent);
				if (image == null && item.GetOverlayImage() != null)
				{
					image = item.GetOverlayImage();
					logoIsDefaultIcon = item.IsFaded();
					// Tile 0 keeps its own overlay; a later tile gives its overlay up here, and
					// the image is reapplied to tile 0 after the loop.
					if (i > 0)
					{
						item.ClearOverlay();
					}
				}
			}

			if (this.Items.Count > 0 && image != null) {
				var item = (PackageGalleryItem)this.Items[0];
				item.SetOverlay(image, logoIsDefaultIcon);
			}

			// Empties the current list before the new ordered list replaces it.
			this.GetGroup().Scenarios.Clear();
			this.GetGroup().Scenarios = scenarios;
			this.GetGroup().RefreshLinkedScenarios();
		}

		/// <summary>
		/// Starts handling only when dragging is allowed and the event is a left-button single
		/// click; double-clicks are left to the gallery.
		/// </summary>
		public virtual bool HandleMouseEvent(MouseEventArgs e)
		{
			if (!this.allowDrag)
			{
				return false;
			}
			return e.Clicks != 2 && e.Button == MouseButtons.Left;
		}

		/// <summary>
		/// Snaps the floating rectangle to the cursor for three of the DragInfo formats; any other
		/// format keeps its current bounds.
		/// </summary>
		public virtual void ResetDrag()
		{
			ExportFormat atCursorDirection = this.DragInfo.GetFormat();
			if (atCursorDirection == ExportFormat.Value1 || atCursorDirection == ExportFormat.Value2 || atCursorDirection == ExportFormat.Value3)
			{
				this.UpdateDragBounds();
			}
		}

		private void UpdateDragBounds()
		{
			Point mousePos = Control.MousePosition;
			DragInfo dragInfo = this.DragInfo;
			// Keeps the size and places the rectangle so the grab point stays under the cursor.
			// Example: mouse at (500,300) with a grab offset of (20,10) gives a location of
			// (480,290).
			dragInfo.SetFloatingBounds(new Rectangle(mousePos.X - dragInfo.GetGrabOffset().X, mousePos.Y - dragInfo.GetGrabOffset().Y, dragInfo.GetFloatingBounds().Width, dragInfo.GetFloatingBounds().Height));
		}

		#endregion

		/// <summary>
		/// Sets up fixed-size tiles with no scrollbars, a transparent fill, no border, shadow or
		/// focus rectangle, and single selection.
		/// </summary>
		internal DraggableGalleryPanel(GalleryGroupHost owner)
		{
			ownerControl = owner;
			this.minimumColumns = 1;
			base.ItemLayout = GalleryPanelLayout.ReuseArea;
			base.HScrollVisibility = ScrollVisibility.Hidden;
			base.VScrollVisibility = ScrollVisibility.Hidden;
			base.FillInfo.FillStyle = FillStyle.Solid;
			base.FillInfo.Color = Color.Transparent;
			base.StrokeInfo.Draw = false;
			base.ShadowInfo.Draw = false;
			base.ShowFocusRect = false;
			base.SelectionMode = GalleryPanelSelectionMode.Single;
			base.ItemSize = new NSize((float)DraggableGalleryPanel.ItemWidth, (float)DraggableGalleryPanel.ItemHeight);
		}

		/// <summary>
		/// Clears the tiles and loads them from filePath. Empty paths and kind Value5 leave the
		/// panel empty. For Value0 it loads a ProjectFile, adds one tile per non-null scenario,
		/// records each new path with its scenario index in the caller's shared pathIndices, and
		/// requests images until one scenario yields one; that image goes on tile 0. Other kinds
		/// give one tile, no group and one column; for Value4 a packager is loaded and stored in
		/// the label's Tag.
		/// </summary>
		internal void LoadItems(string filePath, Dictionary<string, int> pathIndices)
		{
			base.Items.Clear();
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}
			ProjectItem projectItem = new ProjectItem(filePath);
			if (projectItem.Kind == ReportSection.Value5)
			{
				return;
			}
			this.groupType = projectItem.Kind;
			if (projectItem.Kind == ReportSection.Value0)
			{
				this.SetGroup(new ProjectFile(filePath, false));
				this.GetGroup().LoadScenarios(false);
				// Two columns by default when the group holds more than one scenario; the INI file
				// may override this.
				this.LoadGroupSettings(this.GetGroup().IniFilePath, (this.GetGroup().Scenarios.Count > 1) ? 2 : 1);
				System.Drawing.Image image2 = null;
				bool logoIsDefaultIcon = true;
				for (int i = 0; i < this.GetGroup().Scenarios.Count; i++)
				{
					ProjectScenario item = this.GetGroup().Scenarios[i];
					if (item != null)		// Do not add a NULL Item.
					{
						var item2 = new PackageGalleryItem(item);
						base.Items.Add(item2);
						item2.Label.TooltipText = item.FilePath;
						// The first panel to load a path keeps its index in the shared dictionary;
						// later duplicates are not recorded.
						if (item.FilePath != null && !pathIndices.ContainsKey(item.FilePath))
						{
							pathIndices.Add(item.FilePath, i);
						}
						if (image2 == null)
						{
							image2 = Backstage.smethod_6(item.FilePath, Size.Empty, null, out logoIsDefaultIcon);
						}
					}
				}
				if (image2 != null && this.Items.Count > 0)
				{
					var item2 = (PackageGalleryItem)Items[0];
					item2.SetOverlay(image2, logoIsDefaultIcon);
				}
			}
			else
			{
				ProjectPackager packager = null;
				this.SetGroup(null);
				if (projectItem.Kind == ReportSection.Value4)
				{
					packager = new ProjectPackager(AppContext.MainForm, projectItem.FilePath);
					packager.LoadConfigFromPackage();
				}
				this.minimumColumns = 1;
				var group = new PackageGalleryItem(projectItem);
				group.Label.TooltipText = projectItem.FilePath;
				group.Label.Tag = packager;
				base.Items.Add(group);
				Image image2 = null;
				group.SetOverlay(image2, true);
			}
		}

		/// <summary>
		/// Resets the name to null and the columns to the default before reading, so an invalid
		/// path leaves those defaults in place. A non-numeric column value throws in Convert after
		/// the name has been set; the exception is written to the console and the default column
		/// count stays.
		/// </summary>
		private void LoadGroupSettings(string iniPath, int defaultColumns)
		{
			this.SetGroupName(null);
			this.minimumColumns = defaultColumns;
			try
			{
				if (!ProjectFile.IsValidLayerPath(iniPath))
				{
					return;
				}
				IniFile ini = new IniFile(iniPath);
				string value = ini.ReadSetting("General", "Group Name", string.Empty);
				this.SetGroupName(value);
				value = ini.ReadSetting("General", "Minimum Columns", defaultColumns.ToString());
				this.minimumColumns = Convert.ToInt32(value);
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Writes only to a settings file that already exists; a missing file is never created.
		/// </summary>
		private void WriteGroupName(string iniPath)
		{
			try
			{
				if (!System.IO.File.Exists(iniPath))
				{
					return;
				}
				IniFile ini = new IniFile(iniPath);
				ini.WriteSetting("General", "Group Name", this.GetGroupName());
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Writes the clamped value from GetMinimumColumns, which also clamps the stored field.
		/// </summary>
		private void WriteMinimumColumns(string iniPath)
		{
			try
			{
				if (!System.IO.File.Exists(iniPath))
				{
					return;
				}
				IniFile ini = new IniFile(iniPath);
				ini.WriteSetting("General", "Minimum Columns", this.GetMinimumColumns().ToString());
			}
			catch (Exception ex)
			{
				Console.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Stores the name, then writes it into each tile's settings file. For Value0 that is the
		/// entry path with its extension changed to .chi; for Value2 and Value3 it is the entry
		/// path itself. A Value4 tile resets the stored name to empty, so any tile after it in the
		/// list writes the empty name.
		/// </summary>
		internal void SaveGroupSettings(string name)
		{
			this.SetGroupName(name);
			foreach (PackageGalleryItem item in base.Items)
			{
				ProjectItem entry = item.GetEntry();
				switch (entry.Kind)
				{
					case ReportSection.Value0:
						this.WriteGroupName(System.IO.Path.ChangeExtension(entry.FilePath, ".chi"));
						break;

					case ReportSection.Value2:

					case ReportSection.Value3:
						this.WriteGroupName(entry.FilePath);
						break;

					case ReportSection.Value4:
						this.SetGroupName(string.Empty);
						break;
				}
			}
		}

		/// <summary>
		/// Compares against the clamped current value but stores columns unclamped. The .chi write
		/// then clamps it, so 12 is stored as 12, written as 10, and the field becomes 10.
		/// </summary>
		internal void SetMinimumColumnsValue(int columns)
		{
			if (this.GetMinimumColumns() == columns)
			{
				return;
			}
			this.minimumColumns = columns;
			foreach (PackageGalleryItem item in base.Items)
			{
				if (item.GetEntry().Kind == ReportSection.Value0)
				{
					this.WriteMinimumColumns(System.IO.Path.ChangeExtension(item.GetEntry().FilePath, ".chi"));
				}
			}
		}

		/// <summary>
		/// Finds a tile grid for the given height. Example with 120-pixel tiles: height 250 gives 2
		/// rows; 5 items with a minimum of 1 column exceed 1x2, so there are 5/2 = 2 columns,
		/// rounded up to 3, and then 5/3 = 1 row, rounded up to 2. That gives 362 x 245 pixels. If
		/// the caller's width is 600, the grid widens to 600/120 = 5 columns, or 602 pixels.
		/// </summary>
		internal Size CalculateItemsSize(int height, int width)
		{
			int rows, columns, totalWidth, totalHeight;

			int minColumns = 1;

			// Get max rows;
			rows = height / DraggableGalleryPanel.ItemHeight;
			if (rows < 1)
			{
				rows = 1;
			}

			if (minColumns < GetMinimumColumns())
			{
				minColumns = GetMinimumColumns();
			}

			// Few items fit in one row. With no items at all, columns is 0 here and is then raised
			// to the minimum below.
			if (base.Items.Count <= minColumns)
			{
				rows = 1;
				columns = base.Items.Count;
			}
			else if (base.Items.Count <= minColumns * rows)
			{
				// Items fit within minColumns per row: for 3 items and a minimum of 2 this gives 2
				// rows of 2 columns.
				rows = base.Items.Count / minColumns;
				if (base.Items.Count % minColumns > 0)
				{
					rows++;
				}
				columns = minColumns;
			}
			else
			{
				columns = base.Items.Count / rows;
				if (base.Items.Count % rows > 0)
				{
					columns++;
					rows = base.Items.Count / columns;
					if (base.Items.Count % columns > 0)
					{
						rows++;
					}
				}
			}
			// The grid is never narrower than the minimum, even when that leaves empty slots.
			if (columns < GetMinimumColumns())
			{
				columns = GetMinimumColumns();
			}

			totalWidth = columns * DraggableGalleryPanel.ItemWidth + 2;

			totalHeight = rows * DraggableGalleryPanel.ItemHeight + 2 + 3;

			// Widen to fill the available width;
			if (totalWidth < width)
			{
				// Columns are rounded up, so a width of 610 gives 6 columns and a total of 722,
				// which is wider than requested.
				columns = width / DraggableGalleryPanel.ItemWidth;
				if (width % DraggableGalleryPanel.ItemWidth > 0)
				{
					columns++;
				}
				totalWidth = columns * DraggableGalleryPanel.ItemWidth + 2;
			}
			return new Size(totalWidth, totalHeight);
		}

		/// <summary>
		/// Remembers the press position and the tile under it; a press on empty space clears
		/// dragItem, so no drag can start.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.mouseDownLocation = e.Location;
			NGalleryItem ngalleryItem = base.ItemFromPoint(new NPoint((float)e.X, (float)e.Y));
			if (ngalleryItem != null && ngalleryItem is PackageGalleryItem)
			{
				this.dragItem = (PackageGalleryItem)ngalleryItem;
				return;
			}
			this.dragItem = null;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			try
			{
				// The start point is the original press location in screen coordinates, not the
				// current pointer position.
				if (this.dragItem != null && e.Button == MouseButtons.Left && (Math.Abs(e.X - this.mouseDownLocation.X) > 5 || Math.Abs(e.Y - this.mouseDownLocation.Y) > 5))
				{
					Point point = base.PointToScreen(this.mouseDownLocation);
					this.BeginItemDrag(point);
				}
			}
			catch (Exception ex)
			{
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}

		/// <summary>
		/// Paints the tile into a bitmap inflated by 2 pixels on each side (120x120 gives 124x124,
		/// painted at (2,2,120,120)). It records source, floating, start and screen target bounds
		/// in DragInfo, invalidates the area, marks the tile as hosted here with painting
		/// suppressed, and notifies the owner.
		/// </summary>
		private void BeginItemDrag(Point screenPoint)
		{
			if (this.dragItem == null)
			{
				return;
			}
			Rectangle rectangle = this.dragItem.GetBounds();
			rectangle.Inflate(2, 2);
			Bitmap image = new Bitmap(rectangle.Width, rectangle.Height);
			DragInfo dragInfo = this.DragInfo;
			dragInfo.SetSourceBounds(rectangle);
			dragInfo.SetFloatingBounds(new Rectangle(0, 0, image.Width, image.Height));
			dragInfo.SetStartPoint(screenPoint);
			Point location = rectangle.Location;
			location = base.PointToScreen(location);
			dragInfo.SetTargetBounds(new Rectangle(location, rectangle.Size));
			this.isDragging = true;
			rectangle.Inflate(2, 2);
			base.Invalidate(rectangle);
			Graphics graphics = Graphics.FromImage(image);
			rectangle = dragInfo.GetFloatingBounds();
			rectangle.Inflate(-2, -2);
			this.dragItem.PaintItem(graphics, rectangle);
			this.ownerControl.OnTileDragStarted();
			this.dragStartIndex = this.dragItem.Index;

			//use this to allow Item drag into galleries;
			this.dragItem.hostGallery = this;
			this.dragItem.suppressPaint = true;

			// Value0 panels drag the single tile. Any other panel hands the whole parent group
			// control to the owner and clears dragItem, so CancelDrag on this panel then has no
			// tile to process.
			if (GetGroupType() == ReportSection.Value0)
			{
				this.ownerControl.BeginTileDrag(this, this.dragItem, image);
			}
			else
			{
				var group = (GalleryGroupControl)(this.Parent);
				this.dragItem.suppressPaint = false;
				this.dragItem = null;
				this.ownerControl.StartGroupDrag(group, image);
			}
		}

		/// <summary>
		/// Places a dropped tile, but only in Value0 panels. The slot is the tile with the largest
		/// screen overlap, moved one slot later when the drop reaches past that tile's right edge.
		/// With no overlap, an empty panel takes index 0; otherwise the tile is appended only when
		/// the drop lies right of the last tile and not above it.
		/// </summary>
		internal void InsertDroppedItem(PackageGalleryItem droppedItem, Rectangle dropBounds)
		{
			if (droppedItem == null)
			{
				return;
			}
			if (GetGroupType() != ReportSection.Value0)
			{
				return;
			}
			bool sameGallery = droppedItem.GetGallery() == this;
			int oldIndex = -1;
			int newIndex = -1;
			int bestOverlap = 0;
			for (int i = 0; i < base.Items.Count; i++)
			{
				if (sameGallery && base.Items[i] == droppedItem)
				{
					oldIndex = i;
				}
				Rectangle rectangle = ((PackageGalleryItem)base.Items[i]).GetBounds();
				rectangle = base.RectangleToScreen(rectangle);
				rectangle = Rectangle.Intersect(rectangle, dropBounds);
				int overlap = rectangle.Width * rectangle.Height;
				if (overlap > bestOverlap)
				{
					bestOverlap = overlap;
					newIndex = i;
					if (rectangle.Right < dropBounds.Right)
					{
						newIndex++;
					}
				}
			}
			if (newIndex < 0)
			{
				if (base.Items.Count == 0)
				{
					newIndex = 0;
				}
				else
				{
					Rectangle rectangle = ((PackageGalleryItem)base.Items[base.Items.Count - 1]).GetBounds();
					rectangle = base.RectangleToScreen(rectangle);
					if (rectangle.Right >= dropBounds.X || rectangle.Y > dropBounds.Y)
					{
						return;
					}
					newIndex = base.Items.Count;
				}
			}
			if (sameGallery)
			{
				// Both indices mean the tile stays where it is. Example: [A,B,C] moving A to 3
				// reduces newIndex to 2, removes A to give [B,C], then appends it: [B,C,A].
				if (oldIndex != newIndex && oldIndex != newIndex - 1)
				{
					if (oldIndex < newIndex)
					{
						newIndex--;
					}
					base.Items.RemoveAt(oldIndex);
					if (newIndex >= base.Items.Count)
					{
						base.Items.Add(droppedItem);
						return;
					}
					base.Items.Insert(newIndex, droppedItem);
				}
			}
			else
			{
				// A tile from another gallery is detached there, inserted here, and then the owner
				// rebuilds every group.
				droppedItem.GetGallery().Items.Remove(droppedItem);
				droppedItem.ClearGallery();
				if (newIndex >= base.Items.Count)
				{
					base.Items.Add(droppedItem);
				}
				else
				{
					base.Items.Insert(newIndex, droppedItem);
				}
				this.ownerControl.ReloadGroups();
			}
		}

		/// <summary>
		/// Adds a copy of the source tile with its overlay, takes its kind as this panel's type,
		/// and replaces the group with a new ProjectFile for the source path.
		/// </summary>
		internal void AddDuplicateItem(PackageGalleryItem source)
		{
			this.groupType = source.GetEntry().Kind;
			var item = new PackageGalleryItem(source.GetEntry());
			item.Label.TooltipText = item.GetEntry().FilePath;
			item.SetOverlay(source.GetOverlayImage(), source.IsFaded());
			base.Items.Add(item);
			this.SetGroup(new ProjectFile(source.GetEntry().FilePath, false));
		}

		/// <summary>
		/// Returns the name parts of the tile with the fewest parts, keeping the first one on a tie
		/// and stopping early at a single part; it returns null when there are no tiles or every
		/// split gives null.
		/// </summary>
		internal string[] GetShortestItemStrings()
		{
			int fewestParts = int.MaxValue;
			string[] shortest = null;
			for (int i = 0; i < base.Items.Count; i++)
			{
				string[] parts = ((PackageGalleryItem)base.Items[i]).SplitNameParts();
				if (parts != null && parts.Length < fewestParts)
				{
					fewestParts = parts.Length;
					shortest = parts;
					if (fewestParts <= 1)
					{
						break;
					}
				}
			}
			return shortest;
		}

		/// <summary>
		/// Sorts tiles by display text when partIndex is negative, otherwise by that name part,
		/// using exchange sort and string.CompareTo. Nothing is rebuilt unless a swap happened.
		/// After a sort, the first overlay found beyond position 0 moves to the new first tile, the
		/// first selected tile is re-selected after the rebuild, and the new order is synced to the
		/// group file.
		/// </summary>
		internal void SortItems(int partIndex)
		{
			bool flag = false;
			List<PackageGalleryItem> items = new List<PackageGalleryItem>();
			PackageGalleryItem item;

			for (int i = 0; i < base.Items.Count; i++)
			{
				item = (PackageGalleryItem)base.Items[i];
				if (partIndex < 0)
				{
					item.rawText = item.GetDisplayText();
				}
				else
				{
					item.rawText = item.SplitNameParts()[partIndex];
				}
				items.Add(item);
			}
			for (int i = 0; i < items.Count - 1; i++)
			{
				for (int j = i + 1; j < items.Count; j++)
				{
					if (items[i].rawText.CompareTo(items[j].rawText) > 0)
					{
						flag = true;
						item = items[i];
						items[i] = items[j];
						items[j] = item;
					}
				}
			}
			if (flag)
			{
				for (int i2 = 0; i2 < items.Count; i2++)
				{
					if (items[i2].GetOverlayImage() != null && i2 > 0)
					{
						PackageGalleryItem firstItem = items[0];
						firstItem.SetOverlay(items[i2].GetOverlayImage(), items[i2].IsFaded());
						items[i2].ClearOverlay();
						break;
					}
				}
				item = null;
				for (int i = 0; i < items.Count; i++)
				{
					if (items[i].Selected)
					{
						item = items[i];
						break;
					}
				}
				base.DeselectAll();
				base.Items.Clear();
				base.Items.AddRange(items.ToArray());
				if (item != null)
				{
					item.Selected = true;
				}
				this.Refresh();
				this.SyncGroupItems();
			}
		}

		/// <summary>
		/// Refreshes at once on the owning thread; from any other thread, BeginInvoke queues the
		/// refresh and returns without waiting.
		/// </summary>
		internal void InvalidateSafe()
		{
			if (this.InvokeRequired)
			{
				DraggableGalleryPanel.RefreshCallback method = new DraggableGalleryPanel.RefreshCallback(RefreshNow);
				this.BeginInvoke(method);
				return;
			}
			this.RefreshNow();
		}

		private void RefreshNow()
		{
			Refresh();
		}
	}
