/*
 * Sets the localized captions and tooltips of the table view's toolbar, fills a gallery with one
 * item per table kind and its record count, and loads the chosen table kind into the grid.
 * LoadTable is the entry point for loading: it commits any pending cell edit, saves the column
 * layout, clears the grid and tab pages, and then sends control to LoadTableByType for the EPANET
 * engine or LoadByCategory for the other engine. EPANET tables are built as a DataTable through
 * DefineColumns followed by a Fill method, while LoadByCategory either calls one loader or passes
 * per-tab counts from a Count method to BuildTabs. State shared between the methods includes
 * currentTableId, dataTable, columnSelectionActive, isPanelVisible and hasPendingChanges, and the
 * gallery items are found again later through the key kept in each label's Tag.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.EPANET;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class GISTable : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Reapplies every localized caption, then rebuilds the gallery; with fullReset it also resets
	/// the favorite selector, drops the favorites backup and row layout choice, and reruns the
	/// resize handler. Layout is suspended on the header and five panels while this runs. An
	/// exception is only written to the console, and the finally block still restores the
	/// separators and resumes layout.
	/// </summary>
	internal void ReloadView(bool fullReset)
	{
		// The separators are hidden while captions change, so their earlier visibility is kept
		// here and put back in the finally block.
		bool visible = this.leftSeparator.Visible;
		bool visible2 = this.bottomSeparator.Visible;
		try
		{
			this.headerPanel.SuspendLayout();
			this.gclass113_0.SuspendLayout();
			this.gclass113_1.SuspendLayout();
			this.gclass113_2.SuspendLayout();
			this.gclass113_3.SuspendLayout();
			this.gclass113_4.SuspendLayout();
			this.leftSeparator.Visible = false;
			this.bottomSeparator.Visible = false;
			this.headerLabel.Text = Localizer2.GetLocalizedString("7902") + AppConstants.ColonSeparator();
			this.commandMenu.Properties.Text = Localizer2.GetLocalizedString("1619");
			// Each rich tooltip has the same shape: the caption in bold, two line breaks, then the
			// description, all wrapped by TaskDialog.WrapWithFont.
			this.commandMenu.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandMenu.Properties.Text) + Localizer2.GetLocalizedString("7894"));
			this.cellAlignCommand.Properties.Text = Localizer2.GetLocalizedString("3787");
			this.cellAlignCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.cellAlignCommand.Properties.Text) + Localizer2.GetLocalizedString("7896"));
			this.commandSynchronize.Properties.Text = Localizer2.GetLocalizedString("7897");
			this.commandSynchronize.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandSynchronize.Properties.Text) + GetWarningLabel());
			this.commandOpen.Properties.Text = Localizer2.GetLocalizedString("451");
			this.commandOpen.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandOpen.Properties.Text) + Localizer2.GetLocalizedString("7898"));
			this.commandSave.Properties.Text = Localizer2.GetLocalizedString("993");
			this.commandSave.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandSave.Properties.Text) + Localizer2.GetLocalizedString("7899"));
			this.commandClose.Properties.Text = Localizer2.GetLocalizedString("35");
			this.commandClose.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandClose.Properties.Text) + GetHintLabel());
			// In French the caption is cut to its first four characters plus a period; a shorter
			// caption makes Substring throw, which lands in the catch and skips every later
			// caption in this method.
			if (Localizer2.GetLanguage() == Localizer2.Languages.French)
			{
				this.commandClose.Properties.Text = this.commandClose.Properties.Text.Substring(0, 4) + ".";
			}
			this.beginGroupCommand.Properties.Text = Localizer2.GetLocalizedString("7645");
			this.beginGroupCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.beginGroupCommand.Properties.Text) + GetPromptLabel());
			this.commandDeleteRow.Properties.Text = Localizer2.GetLocalizedString("1285");
			this.commandDeleteRow.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandDeleteRow.Properties.Text) + GetInfoLabel());
			if (Localizer2.GetLanguage() == Localizer2.Languages.French)
			{
				this.commandDeleteRow.Properties.Text = this.commandDeleteRow.Properties.Text.Substring(0, 6) + ".";
			}
			this.commandMoveDown.Properties.Text = Localizer2.GetLocalizedString("7900");
			this.commandMoveDown.Properties.TooltipText = GetDeleteHelpHtml();
			this.commandMoveDown.Properties.Text = Localizer2.GetLocalizedString("1062");
			this.commandCopy.Properties.Text = Localizer2.GetLocalizedString("2272");
			this.commandCopy.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandCopy.Properties.Text) + Localizer2.GetLocalizedString("9588"));
			this.commandPaste.Properties.Text = Localizer2.GetLocalizedString("5105");
			this.commandPaste.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.commandPaste.Properties.Text) + Localizer2.GetLocalizedString("7903"));
			this.commandPanelRight.Properties.Text = Localizer2.GetLocalizedString("8");
			this.commandPanelRight.Properties.TooltipText = TaskDialog.WrapWithFont(GetConfirmLabel());
			this.commandPanelDouble.Properties.Text = Localizer2.GetLocalizedString("10228");
			this.commandPanelDouble.Properties.TooltipText = Localizer2.GetLocalizedString("10229");
			this.centerSelectionCommand.Properties.Text = Localizer2.GetLocalizedString("1287");
			this.commandExport.Properties.Text = Localizer2.GetLocalizedString("13");
			this.commandExport.Properties.TooltipText = TaskDialog.WrapWithFont(GetErrorLabel());
			this.addRecordCommand.Properties.TooltipText = TaskDialog.WrapWithFont(GetStatusLabel());
			this.addRecordCommand.Properties.Text = Localizer2.GetLocalizedString("599") + "...";
			this.commandRefresh.Properties.Text = Localizer2.GetLocalizedString("7904");
			this.commandFilter.Properties.Text = Localizer2.GetLocalizedString("7906");
			this.commandAddFavorite.Properties.Text = Localizer2.GetLocalizedString("7907");
			this.commandRemoveFavorite.Properties.Text = Localizer2.GetLocalizedString("451");
			this.commandRenameFavorite.Properties.Text = Localizer2.GetLocalizedString("993");
			this.centerViewCommand.Properties.Text = Localizer2.GetLocalizedString("35");
			this.centerLabel.Text = Localizer2.GetLocalizedString("5166");
			this.commandRefresh.Properties.TooltipText = TaskDialog.WrapWithFont(Localizer2.GetLocalizedString("95"));
			this.commandFilter.Properties.TooltipText = TaskDialog.WrapWithFont(Localizer2.GetLocalizedString("3881"));
			this.commandSort.Properties.Text = Localizer2.GetLocalizedString("1045") + "...";
			this.secondaryInfoLabel.Text = Localizer2.GetLocalizedString("4272");
			// Only English captions are converted to title case; other languages keep the
			// localized text as is.
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				this.commandPanelRight.Properties.Text = AppHelpers.TitleCaseWords(this.commandPanelRight.Properties.Text);
				this.centerSelectionCommand.Properties.Text = AppHelpers.TitleCaseWords(this.centerSelectionCommand.Properties.Text);
				this.commandExport.Properties.Text = AppHelpers.TitleCaseWords(this.commandExport.Properties.Text);
			}
			// Reads the caption set just above, so this must stay after the commandPanelDouble
			// text assignment.
			this.pnlMain.GetHeader().profileOnlyLabel = this.commandPanelDouble.Properties.Text;
			// Falls back to the application's main form when none was given through SetMainForm;
			// the menu fonts follow that form only if one is found.
			if (this.mainForm == null)
			{
				this.mainForm = AppContext.MainForm;
			}
			if (this.mainForm != null)
			{
				this.commandMenu.Properties.MenuOptions.Font = this.mainForm.Font;
				this.gclass84_0.MenuOptions.Font = this.mainForm.Font;
			}
			// Runs before RefreshGallery because the gallery items take their keys and labels from
			// rowKeys and columnKeys.
			this.BuildColumnNames();
			this.layerGallery.LocalizeHeaders();
			this.galleryPanelHost.SetHeaderText(Localizer2.GetLocalizedString("8968"));
			this.RefreshGallery(this.isPanelVisible);
			this.summaryStyle.Title = Localizer2.GetLocalizedString("462");
			this.summaryStyle.Description = Localizer2.GetLocalizedString("9589");
			// A full reset clears favorites and the row layout choice as well as captions; without
			// it only texts and gallery are refreshed.
			if (fullReset)
			{
				this.gcontrol7_0.UpdateFavorite(Localizer2.GetLocalizedString("7908"), Localizer2.GetLocalizedString("472"));
				this.favoritesBackup.Clear();
				this.gclass44_0 = null;
				this.rowLayout.ClearChoice();
				GISTable_Resize(null, null);
			}
			AppHelpers.AddMnemonicUnderlines(this.commandMenu);

		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			// Runs even after an exception, so the separators and suspended layouts never stay in
			// their temporary state.
			this.leftSeparator.Visible = visible;
			this.bottomSeparator.Visible = visible2;
			this.gclass113_0.ResumeLayout();
			this.gclass113_1.ResumeLayout();
			this.gclass113_2.ResumeLayout();
			this.gclass113_3.ResumeLayout();
			this.gclass113_4.ResumeLayout();
			this.headerPanel.ResumeLayout();
		}
	}
	/// <summary>
	/// Fills the gallery key arrays. rowKeys has 15 entries that line up by position with the 15
	/// list ids in AddFilteredGalleryItems, and columnKeys has 3 entries that line up with the
	/// three list indexes in AddSummaryGalleryItems; reordering either array without the other
	/// mislabels the counts.
	/// </summary>
	private void BuildColumnNames()
	{
		string text = Localizer2.GetLocalizedName("291");
		this.rowKeys = new string[]
		{
			ProjectControl.FileExtension,
			ProjectControl.FileNameColumn,
			ProjectControl.DateColumn,
			ProjectControl.KeyJunctions,
			ProjectControl.DurationColumn,
			ProjectControl.RadarFolderPath,
			ProjectControl.KeyStorage,
			ProjectControl.ExportFileFilter,
			ProjectControl.ExportFolderLabel,
			ProjectControl.RadarGridLabel,
			ProjectControl.KeyPatterns,
			ProjectControl.EndDateLabel,
			text,
			ProjectControl.KeyRainGages,
			ProjectControl.KeyMapBackdrop
		};
		this.columnKeys = new string[]
		{
			ProjectControl.KeyAdvanced,
			ProjectControl.KeyLegend,
			text
		};
	}
	/// <summary>
	/// Passes the list and index unchanged to the layer gallery.
	/// </summary>
	internal void ForwardListItems(List<string> items, int index)
	{
		this.layerGallery.RebuildItems(items, index);
	}
	internal void ResetEditor()
	{
		this.layerGallery.SyncSummaryPanel();
	}
	public void SetActiveLayer(TGIS_Layer layer)
	{
		this.layerGallery.RefreshLayerItem(layer);
	}
	/// <summary>
	/// Picks the gallery builder by engine, then sets item height from the main form while keeping
	/// the current item width.
	/// </summary>
	internal void RefreshGallery(bool filtered)
	{
		if (this.mainForm.IsEpanetEngine())
		{
			this.AddSummaryGalleryItems();
		}
		else
		{
			this.AddFilteredGalleryItems(filtered);
		}
		this.galleryPanel.ItemSize = new NSize(this.galleryPanel.ItemSize.Width, this.mainForm.int_16);
	}
	/// <summary>
	/// Leaves the gallery empty unless an EPANET project exists and hasPendingChanges is true.
	/// </summary>
	private void AddSummaryGalleryItems()
	{
		this.galleryPanel.Items.Clear();
		if (this.mainForm.GetEpanetProject() != null && this.hasPendingChanges)
		{
			int[] listIndexes = new int[]
			{
				0,
				6,
				7
			};
			string foreColor = AppHelpers.ColorToHex(Color.Gray);
			for (int i = 0; i < listIndexes.Length; i++)
			{
				// For position i the count comes from the project list at listIndexes[i] and the
				// label key from columnKeys[i]; for example i = 1 reads Lists[6] and labels it
				// with columnKeys[1].
				int count = this.mainForm.GetEpanetProject().Lists[listIndexes[i]].Count;
				NGalleryItem ngalleryItem = this.CreateGalleryItem(this.columnKeys[i]);
				ProjectControl.FormatItemLabel(ngalleryItem.Label, this.columnKeys[i], count, foreColor, this.Font);
				this.galleryPanel.Items.Add(ngalleryItem);
			}
		}
	}
	/// <summary>
	/// Returns the filter flag last stored by AddFilteredGalleryItems.
	/// </summary>
	internal bool IsFiltered()
	{
		return this.isPanelVisible;
	}
	/// <summary>
	/// Rebuilds the gallery for the non-EPANET engine. The filter flag is stored first, so
	/// IsFiltered reports it even when the guard below leaves the gallery empty.
	/// </summary>
	private void AddFilteredGalleryItems(bool filtered)
	{
		this.galleryPanel.Items.Clear();
		this.isPanelVisible = filtered;
		int num2;
		if (this.mainForm.GetProject() == null)
		{
			num2 = 0;
		}
		else
		{
			num2 = this.mainForm.GetProject().CountLidUnits();
		}
		if (this.mainForm.IsSwmmEngine() && this.mainForm.GetProject() != null && this.hasPendingChanges)
		{
			// Each entry is a project list id paired by position with rowKeys; two ids take their
			// count from elsewhere, 14 from CountCurveEntries and 34 from the unit count computed
			// above.
			int[] array = new int[]
			{
				2,
				28,
				31,
				25,
				32,
				34,
				24,
				35,
				36,
				36,
				26,
				27,
				14,
				22,
				23
			};
			int[] array2 = new int[array.Length];
			// When the version check fails, items for ids 35 and 36 are left out, which matches
			// LoadByCategory loading nothing for those ids under the same check.
			bool flag = !this.mainForm.IsSwmmVersionAtLeast();
			// The bound is rowKeys.Length while array is indexed, so both arrays must keep the
			// same length.
			for (int i = 0; i < this.rowKeys.Length; i++)
			{
				int num;
				if (array[i] == 14)
				{
					num = this.mainForm.GetProject().CountCurveEntries();
				}
				else if (array[i] == 34)
				{
					num = num2;
				}
				else
				{
					num = this.mainForm.GetProject().Lists[array[i]].Count;
				}
				array2[i] = num;
			}
			string foreColor = AppHelpers.ColorToHex(Color.Gray);
			for (int i = 0; i < array2.Length; i++)
			{
				// With the filter on, kinds with a count of 0 are skipped; with it off they are
				// shown with 0.
				if (!filtered || array2[i] > 0)
				{
					if (!flag || (array[i] != 35 && array[i] != 36))
					{
						NGalleryItem ngalleryItem = this.CreateGalleryItem(this.rowKeys[i]);
						ProjectControl.FormatItemLabel(ngalleryItem.Label, this.rowKeys[i], array2[i], foreColor, this.Font);
						this.galleryPanel.Items.Add(ngalleryItem);
					}
				}
			}
			// The toggle item is always appended last and shows the current filter state.
			NGalleryItem ngalleryItem2 = ProjectControl.CreateToggleItem(filtered);
			this.galleryPanel.Items.Add(ngalleryItem2);
		}
	}
	/// <summary>
	/// The key goes into the label's Tag, which RemoveGalleryItem and UpdateGalleryItemCount
	/// compare against to find the item again.
	/// </summary>
	private NGalleryItem CreateGalleryItem(string key)
	{
		TableGalleryItem galleryItem = new TableGalleryItem(false);
		NLabelElement label = galleryItem.Label;
		label.Style.FontInfo = new NThemeFontInfo(this.Font.Name, this.Font.Size, FontStyleEx.Regular);
		label.Tag = key;
		LayerGalleryPanel.ConfigureLabel(label);
		label.Animatable = false;
		return galleryItem;
	}
	/// <summary>
	/// Uses the same gray formatting as the gallery builders, so an updated label looks like a
	/// freshly built one.
	/// </summary>
	private void ApplyItemLabel(NLabelElement label, string key, int count)
	{
		string foreColor = AppHelpers.ColorToHex(Color.Gray);
		ProjectControl.FormatItemLabel(label, key, count, foreColor, this.Font);
	}
	/// <summary>
	/// Removes only the first item whose string Tag equals key; items with non-string tags are
	/// passed over, and returning right after RemoveAt avoids reading shifted indexes.
	/// </summary>
	internal void RemoveGalleryItem(string key)
	{
		int num = 0;
		while (num < this.galleryPanel.Items.Count)
		{
			if (this.galleryPanel.Items[num].Label.Tag is string && (string)this.galleryPanel.Items[num].Label.Tag == key)
			{
				this.galleryPanel.Items.RemoveAt(num);
				return;
			}
			num++;
		}
	}
	/// <summary>
	/// Rewrites the label of the first item tagged with key; if no item matches, nothing changes.
	/// </summary>
	internal void UpdateGalleryItemCount(string key, int count)
	{
		for (int i = 0; i < this.galleryPanel.Items.Count; i++)
		{
			NLabelElement label = this.galleryPanel.Items[i].Label;
			if (label.Tag is string && (string)label.Tag == key)
			{
				this.ApplyItemLabel(label, key, count);
				break;
			}
		}
	}
	/// <summary>
	/// Builds a popup-style combo column whose cells use a ComboCellTemplate built from items.
	/// </summary>
	internal static DataGridViewComboBoxColumn CreateComboColumn(string name, string headerText, string[] items)
	{
		DataGridViewComboBoxColumn column = new DataGridViewComboBoxColumn
		{
			HeaderText = headerText,
			Name = name,
			CellTemplate = new ComboCellTemplate(items),
			FlatStyle = FlatStyle.Popup
		};

		return column;
	}
	/// <summary>
	/// Errors from sorting are shown in a dialog instead of escaping the mouse event.
	/// </summary>
	private void grid_ColumnHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
	{
		try
		{
			this.ToggleColumnSort(e.ColumnIndex);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Sorts descending only when the header already shows an ascending glyph; a header with no
	/// glyph or a descending one sorts ascending. Indexes outside the column range, such as -1, are
	/// ignored.
	/// </summary>
	private void ToggleColumnSort(int columnIndex)
	{
		if (this.grid != null && this.grid.Columns != null)
		{
			if (columnIndex >= 0 && columnIndex < this.grid.Columns.Count)
			{
				bool ascending;
				if (this.grid.Columns[columnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending)
				{
					ascending = false;
				}
				else
				{
					ascending = true;
				}
				this.SortGridByColumn(columnIndex, ascending);
			}
		}
	}
	/// <summary>
	/// Besides storing the form, creates the form's IndexSetHelper from this control's cell color
	/// palette, so form must not be null.
	/// </summary>
	public void SetMainForm(FormMain form)
	{
		this.mainForm = form;
		this.mainForm.class344_0 = new IndexSetHelper(this.mainForm, this.cellColorPalette);
	}
	/// <summary>
	/// Loads only when a project is active and columnSelectionActive is false; it sets that flag to
	/// true after loading, so a second call does nothing until the flag is cleared again.
	/// </summary>
	public void LoadTable(int tableId)
	{
		if (this.mainForm != null && this.mainForm.GetActiveProject() != null)
		{
			if (!this.columnSelectionActive)
			{
				// If the pending edit cannot be committed, for example because the cell stays in
				// edit mode, the whole load is skipped and the current table stays.
				if (this.TryCommitGridEdit())
				{
					this.tgis_Layer_0 = null;
					this.isEditing = false;
					this.columnIndexByName.Clear();
					// The layout is captured before columns are cleared and restored for the same
					// tableId in the finally block.
					ColumnLayoutState layoutState = new ColumnLayoutState();
					try
					{
						layoutState.Capture(tableId, this.grid);
						this.ScrollGridToLeftEdge();
						this.grid.DataSource = null;
						this.grid.Columns.Clear();
						this.ClearTabPages();
						this.grid.ColumnHeadersHeight = GISTable.HeaderHeightLarge;
						this.currentTableId = tableId;
						this.grid.Visible = false;
						this.lblNoDataSet.Visible = false;
						AppHelpers.ApplyGridStyle(this.grid, false, 23, true);
						this.grid.ScrollBars = ScrollBars.Both;
						this.control4_0.Visible = false;
						// A tabbed table left the grid on one of its cleared tab pages: it is put
						// back in the panel.
						if (this.pnlMain.GetContent() != this.grid || this.grid.Parent != this.pnlMain)
						{
							this.pnlMain.SetContent(this.grid);
						}
						this.UpdatePanelVisibility();
						// The selected favorite is cleared unless an export is running.
						if (!this.isExporting)
						{
							this.gcontrol7_0.SelectedIndex(-1);
						}
						this.isSynchronized = false;
						if (this.mainForm.IsEpanetEngine())
						{
							this.LoadTableByType();
						}
						else
						{
							this.LoadByCategory();
						}
						// Reselects the gallery item whose text equals baseViewName; the label is
						// cast to NImageAndTextItem to read that text.
						if (this.galleryPanel.Items.Count > 0)
						{
							for (int i = 0; i < this.galleryPanel.Items.Count; i++)
							{
								if (((NImageAndTextItem)this.galleryPanel.Items[i].Label).Text == this.baseViewName)
								{
									this.galleryPanel.Items[i].Selected = true;
									break;
								}
							}
						}
					}
					catch (Exception ex)
					{
						AppHelpers.ShowErrorDialog(ex, null);
					}
					finally
					{
						// Runs even when a loader threw, so command states and the saved layout
						// are always applied.
						this.UpdateCommandStates();
						layoutState.Restore(tableId);
					}
					this.columnSelectionActive = true;
					this.grid.Visible = true;
					this.DisableColumnSorting();
					// Saved widths are reused only when they match the new column set; otherwise
					// widths are fitted again.
					if (layoutState.WidthsMatch())
					{
						layoutState.RestoreWidths();
					}
					else
					{
						this.FitColumnWidths();
					}
					this.AlignColumnsByType();
					this.ResetSelectionState();
					this.DisableInfo();
					// A column with the default name gets a fixed width of 33, scaled for the
					// display.
					if (this.grid.Columns[GetDefaultName()] != null)
					{
						this.grid.Columns[GetDefaultName()].Width = AppHelpers.ScaleHorizontal(33);
					}
					this.grid.SyncScrollBars();
					this.grid.Focus();
				}
			}
		}
	}
	/// <summary>
	/// Detaches the grid when it is a direct child of the tab control, then clears all tab pages;
	/// isEditing2 stays true while this happens.
	/// </summary>
	private void ClearTabPages()
	{
		try
		{
			this.isEditing2 = true;
			if (this.control4_0.Controls.Contains(this.grid))
			{
				this.control4_0.Controls.Remove(this.grid);
			}
			this.control4_0.SelectedIndex = 0;
			this.control4_0.TabPages.Clear();
			this.isEditing2 = false;
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}
	/// <summary>
	/// Table ids 7, 6 and 13 choose the curve, pattern and demand loaders; every other id shows the
	/// no-data view.
	/// </summary>
	private void LoadTableByType()
	{
		try
		{
			if (this.currentTableId == 7)
			{
				this.LoadCurveTable2();
			}
			else
			{
				if (this.currentTableId == 6)
				{
					this.LoadPatternTable();
				}
				else
				{
					if (this.currentTableId == 13)
					{
						this.LoadDemandTable();
					}
					else
					{
						this.LoadDefaultView();
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}
	/// <summary>
	/// Demand tables get no usage column, their first column is frozen and the key column is
	/// read-only.
	/// </summary>
	private void LoadDemandTable()
	{
		this.ShowObject(ProjectControl.KeyAdvanced);
		this.DefineDemandColumns();
		this.FillDemandRows();
		this.columnSelectionActive = true;
		this.ApplySortFromState(this.dataTable);
		this.AddTextButtonColumn();
		this.ResetSelectionState();
		this.grid.Columns[0].Frozen = true;
		this.MakeColumnReadOnly(this.GetKeyColumnName());
	}
	private void DefineDemandColumns()
	{
		// The first column holds TDemand objects themselves, not their IDs.
		Type[] columnTypes = new Type[]
		{
			typeof(TDemand),
			typeof(double),
			typeof(string),
			typeof(string)
		};
		this.DefineColumns(ModelConstants.NodeLabelList(), columnTypes, false);
	}
	/// <summary>
	/// A junction with no demands first calls SyncDataFromDemands; each demand then adds one row
	/// from GetCellValues, whose length must match the four defined columns.
	/// </summary>
	private void FillDemandRows()
	{
		foreach (TObject tobject in this.mainForm.GetEpanetProject().Lists[0].Values)
		{
			if (tobject is TJunc)
			{
				TJunc tjunc = (TJunc)tobject;
				if (tjunc.Demands.Count == 0)
				{
					tjunc.SyncDataFromDemands();
				}
				foreach (TDemand tdemand in tjunc.Demands)
				{
					object[] value = tdemand.GetCellValues();
					this.dataTable.Rows.Add(value);
				}
			}
		}
	}
	private void LoadPatternTable()
	{
		this.ShowObject(Localizer2.GetLocalizedString("5118"));
		this.DefinePatternColumns();
		this.FillPatternRows();
		this.columnSelectionActive = true;
		this.ApplySortFromState(this.dataTable);
		this.AddSupplementalColumns();
		this.AddTextButtonColumn();
		this.ResetSelectionState();
		this.FitGridFirstColumn();
		this.grid.Columns[0].Frozen = true;
	}
	private void DefinePatternColumns()
	{
		// Three named columns plus the usage column that DefineColumns appends, which is why
		// FillPatternRows writes row[3].
		string[] columnNames = new string[]
		{
			GetTableName(),
			GetCancelCaption(),
			GetSortLabel()
		};
		Type[] columnTypes = new Type[]
		{
			typeof(string),
			typeof(string),
			typeof(int)
		};
		this.DefineColumns(columnNames, columnTypes, true);
	}
	private void FillPatternRows()
	{
		// A pattern whose ID is in this reference dictionary gets FooterLabel in the usage cell;
		// any other pattern gets NoteLabel.
		Dictionary<string, int> dictionary = FormENPattern.CountPatternReferences(this.mainForm.GetEpanetProject());
		foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetEpanetProject().Lists[6])
		{
			object[] row = new object[this.dataTable.Columns.Count];
			TPattern tenPattern = (TPattern)keyValuePair.Value;
			row[0] = tenPattern.ID;
			row[1] = tenPattern.Comment;
			row[2] = tenPattern.Multipliers.Count;
			if (dictionary.ContainsKey(tenPattern.ID))
			{
				row[3] = AppConstants.FooterLabel;
			}
			else
			{
				row[3] = AppConstants.NoteLabel;
			}
			this.dataTable.Rows.Add(row);
		}
	}
	/// <summary>
	/// After sorting, the type column is turned into a combo column listing LossTypeNames.
	/// </summary>
	private void LoadCurveTable2()
	{
		this.ShowObject(Localizer2.GetLocalizedName("291"));
		this.DefineCurveColumns();
		this.FillCurveRows2();
		this.columnSelectionActive = true;
		this.ApplySortFromState(this.dataTable);
		this.ApplyComboColumns(GetFilterLabel(), ModelConstants.LossTypeNames);
		this.AddSupplementalColumns();
		this.AddTextButtonColumn();
		this.ResetSelectionState();
		this.FitGridFirstColumn();
		this.grid.Columns[0].Frozen = true;
	}
	/// <summary>
	/// Widens column 1 to fill the control width left by all other columns, capped at 500. Example:
	/// width 900 and other columns totalling 300 give 600, capped to 500, so a 120-wide column 1
	/// grows to 500; a column 1 wider than the grid is also set to that value.
	/// </summary>
	private void FitGridFirstColumn()
	{
		int num = this.Width;
		for (int i = 0; i < this.grid.Columns.Count; i++)
		{
			if (i != 1)
			{
				num -= this.grid.Columns[i].Width;
			}
		}
		if (num > 500)
		{
			num = 500;
		}
		if (this.grid.Columns[1].Width < num)
		{
			this.grid.Columns[1].Width = num;
		}
		if (this.grid.Columns[1].Width > this.grid.Width)
		{
			this.grid.Columns[1].Width = num;
		}
	}
	/// <summary>
	/// Makes the usage column and the count column read-only.
	/// </summary>
	private void AddSupplementalColumns()
	{
		this.MakeColumnReadOnly(GetDialogTitle());
		this.MakeColumnReadOnly(GetSortLabel());
	}
	/// <summary>
	/// Row layout is ID, comment, curve type, point count (0 when Xdata is null) and usage label.
	/// </summary>
	private void FillCurveRows2()
	{
		foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetEpanetProject().Lists[7])
		{
			object[] row = new object[this.dataTable.Columns.Count];
			TCurve tCurve = (TCurve)keyValuePair.Value;
			row[0] = tCurve.ID;
			row[1] = tCurve.Comment;
			row[2] = tCurve.CurveType;
			if (tCurve.Xdata == null)
			{
				row[3] = 0;
			}
			else
			{
				row[3] = tCurve.Xdata.Count;
			}
			if (ProjectEditHelper.IsCurveInUse(tCurve))
			{
				row[4] = AppConstants.FooterLabel;
			}
			else
			{
				row[4] = AppConstants.NoteLabel;
			}
			this.dataTable.Rows.Add(row);
		}
	}
	private void DefineCurveColumns()
	{
		string[] columnNames = new string[]
		{
			GetTableName(),
			GetCancelCaption(),
			GetFilterLabel(),
			GetSortLabel()
		};
		Type[] columnTypes = new Type[]
		{
			typeof(string),
			typeof(string),
			typeof(string),
			typeof(int)
		};
		this.DefineColumns(columnNames, columnTypes, true);
	}
	/// <summary>
	/// Names and types are paired by index, so types needs at least as many entries as names; the
	/// optional usage column is always added last.
	/// </summary>
	private void DefineColumns(string[] names, Type[] types, bool addUsageColumn = true)
	{
		this.ResetDataTable();
		for (int i = 0; i < names.Length; i++)
		{
			this.dataTable.Columns.Add(names[i], types[i]);
		}
		if (addUsageColumn)
		{
			this.dataTable.Columns.Add(GetDialogTitle(), typeof(string));
		}
	}
	/// <summary>
	/// Disposes the previous table before creating a new empty one, so each load starts with no
	/// columns or rows.
	/// </summary>
	private void ResetDataTable()
	{
		if (this.dataTable != null)
		{
			this.dataTable.Dispose();
			this.dataTable = null;
		}
		this.dataTable = new DataTable();
	}
	/// <summary>
	/// Dispatches by table id: single-table ids call one loader, tabbed ids compute per-tab counts
	/// and call BuildTabs. Ids 35 and 36 return without loading when the version check fails, and
	/// ids with no case fall through to LoadDefaultView.
	/// </summary>
	private void LoadByCategory()
	{
		switch (this.currentTableId)
		{
		case 2:
			this.ShowObject(ProjectControl.FileExtension);
			this.LoadRaingages();
			return;
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
		case 20:
		case 21:
		{
			this.ShowObject(Localizer2.GetLocalizedName("291"));
			int[] value = this.CountCurveData();
			this.BuildTabs(FormCurve.LocalizedCurveKindNames(), value);
			return;
		}
		case 22:
			this.ShowObject(ProjectControl.KeyRainGages);
			this.LoadTimeseriesTable();
			return;
		case 23:
		{
			this.ShowObject(ProjectControl.KeyMapBackdrop);
			int[] value2 = this.CountPatternTypes();
			this.BuildTabs(GetColumnTitles(), value2);
			return;
		}
		case 24:
			this.ShowObject(ProjectControl.KeyStorage);
			this.LoadStreetGrid();
			return;
		case 25:
		{
			this.ShowObject(ProjectControl.KeyJunctions);
			int[] value3 = this.CountHydrographData();
			this.BuildTabs(FormHydrograph.GetMonthTabs(), value3);
			return;
		}
		case 26:
			this.ShowObject(ProjectControl.KeyPatterns);
			this.LoadPollutants();
			return;
		case 27:
		{
			this.ShowObject(ProjectControl.EndDateLabel);
			// CountRecordsByKey also fills columnNames, so it must run before BuildTabs reads that
			// field on the next line.
			int[] value4 = this.CountRecordsByKey();
			this.BuildTabs(this.columnNames, value4);
			return;
		}
		case 28:
			this.ShowObject(ProjectControl.FileNameColumn);
			this.LoadAquifers();
			return;
		case 31:
			this.ShowObject(ProjectControl.DateColumn);
			this.LoadSnowpacks();
			return;
		case 32:
		{
			this.ShowObject(ProjectControl.DurationColumn);
			List<string> list = new List<string>
			{
				Localizer2.GetLocalizedString("2048")
			};
			list.AddRange(LidSection.Labels);
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				// For English, index 0 is left as is, index 2 gets "es" and the other labels get
				// "s"; the list then holds 1 + Labels.Length + 1 titles, matching the
				// CountLidControls array.
				for (int i = 1; i < list.Count; i++)
				{
					if (i == 2)
					{
						list[i] += "es";
					}
					else
					{
						list[i] += "s";
					}
				}
			}
			list.Add(ProjectControl.RadarFolderPath);
			int[] value5 = this.CountLidControls();
			this.BuildTabs(list.ToArray(), value5);
			return;
		}
		case 33:
			this.LoadDefaultView();
			return;
		case 34:
			this.ShowObject(ProjectControl.RadarFolderPath);
			this.LoadLidRows();
			return;
		case 35:
			if (this.mainForm.IsSwmmVersionAtLeast())
			{
				this.ShowObject(ProjectControl.ExportFileFilter);
				this.LoadTransectGrid();
			}
			return;
		case 36:
			if (this.mainForm.IsSwmmVersionAtLeast())
			{
				this.ShowObject(ProjectControl.ExportFolderLabel);
				List<string> list4 = new List<string>
				{
					Localizer2.GetLocalizedString("2048")
				};
				list4.AddRange(FormInlet.GetInletTypeNames());
				list4.Add(ProjectControl.RadarGridLabel);
				int[] value6 = this.CountInletData();
				this.BuildTabs(list4.ToArray(), value6);
			}
			return;
		}
		this.LoadDefaultView();
	}
	/// <summary>
	/// Clears the object view, hides the grid and shows the no-data message for the project
	/// control's selected path.
	/// </summary>
	private void LoadDefaultView()
	{
		this.ClearObjectView();
		this.grid.Visible = false;
		string path = this.mainForm.ProjectCtrl.GetSelectedPath();
		this.ShowNoDataMessage(path, false);
		this.ResetSelectionState();
	}
	/// <summary>
	/// The tabbed table ids listed here hide the header's bottom border; the EPANET engine and
	/// every other id show it and bring the header to the front.
	/// </summary>
	private void UpdatePanelVisibility()
	{
		if (this.mainForm.IsEpanetEngine())
		{
			this.pnlMain.GetHeader().ShowBottomBorder = true;
			this.pnlMain.GetHeader().BringToFront();
			return;
		}
		switch (this.currentTableId)
		{
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
		case 20:
		case 21:
		case 23:
		case 25:
		case 27:
		case 32:
			this.pnlMain.GetHeader().ShowBottomBorder = false;
			return;
		}
		this.pnlMain.GetHeader().ShowBottomBorder = true;
		this.pnlMain.GetHeader().BringToFront();
	}
	/// <summary>
	/// Counts per month tab how many hydrographs have data, refreshing HasData first for any
	/// hydrograph marked as changed.
	/// </summary>
	private int[] CountHydrographData()
	{
		int[] counts = new int[FormHydrograph.GetMonthTabs().Length];
		for (int i = 0; i < counts.Length; i++)
		{
			counts[i] = 0;
		}
		foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[25])
		{
			THydrograph tHydrograph = (THydrograph)keyValuePair.Value;
			if (tHydrograph.HasChanged)
			{
				tHydrograph.RefreshHasData();
			}
			for (int j = 0; j < counts.Length; j++)
			{
				if (tHydrograph.HasData[j])
				{
					counts[j]++;
				}
			}
		}
		return counts;
	}
	/// <summary>
	/// Slot 0 holds the total, slots 1 to Labels.Length count controls by ProcessType shifted by
	/// one, and the last slot holds the LID count of the first subcatchment that has any. Example:
	/// three controls of types 0, 0 and 2 give slot 0 = 3, slot 1 = 2 and slot 3 = 1.
	/// </summary>
	private int[] CountLidControls()
	{
		int[] array = new int[LidSection.Labels.Length + 2];
		array[0] = this.mainForm.GetProject().Lists[32].Count;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[32])
		{
			int typeIndex = ((LidSection.TLID)keyValuePair.Value).ProcessType + 1;
			array[typeIndex]++;
		}
		int lastIndex = array.Length - 1;
		array[lastIndex] = 0;
		if (array[0] > 0)
		{
			using (Dictionary<string, TObject>.ValueCollection.Enumerator enumerator2 = this.mainForm.GetProject().Lists[3].Values.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					TSubcatch tSubcatch = (TSubcatch)enumerator2.Current;
					if (tSubcatch.LIDs.Count > 0)
					{
						array[lastIndex] = tSubcatch.LIDs.Count;
						break;
					}
				}
			}
		}
		return array;
	}
	/// <summary>
	/// Same layout as CountLidControls: total, then per InletType shifted by one. Entries that are
	/// not TInlet count in the total only, and the last slot becomes 1 as soon as one link with a
	/// valid inlet is found.
	/// </summary>
	private int[] CountInletData()
	{
		int[] counts = new int[FormInlet.GetInletTypeNames().Length + 2];
		counts[0] = this.mainForm.GetProject().Lists[36].Count;
		foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[36])
		{
			int typeIndex;
			if (keyValuePair.Value is TInlet)
			{
				TInlet tinlet = (TInlet)keyValuePair.Value;
				typeIndex = tinlet.InletType + 1;
				counts[typeIndex]++;
			}
		}
		int lastIndex = counts.Length - 1;
		counts[lastIndex] = 0;
		if (counts[0] > 0)
		{
			foreach (TObject current2 in this.mainForm.GetProject().Lists[8].Values)
			{
				if (typeof(TLink).IsInstanceOfType(current2))
				{
					TLink tlink = (TLink)current2;
					if (tlink.Inlet != null && tlink.Inlet.IsValid())
					{
						counts[lastIndex]++;
						break;
					}
				}
			}
		}
		return counts;
	}
	/// <summary>
	/// Four slots indexed directly by PatternType, so a type outside 0 to 3 would throw.
	/// </summary>
	private int[] CountPatternTypes()
	{
		int[] counts = new int[4];
		foreach (KeyValuePair<string, TObject> keyValuePair in this.mainForm.GetProject().Lists[23])
		{
			TPattern tenPattern = (TPattern)keyValuePair.Value;
			counts[tenPattern.PatternType]++;
		}
		return counts;
	}
	/// <summary>
	/// Slot i counts project list 14 + i, the same ids that cases 14 to 21 of LoadByCategory use.
	/// </summary>
	private int[] CountCurveData()
	{
		int[] counts = new int[FormCurve.CurveKindNames.Length];
		for (int i = 0; i < counts.Length; i++)
		{
			counts[i] = this.mainForm.GetProject().Lists[14 + i].Count;
		}
		return counts;
	}
	/// <summary>
	/// Builds tab titles from a localized first title followed by each non-empty key of list 26,
	/// and stores them in columnNames; every slot gets the total count of list 27, so all tabs show
	/// the same number.
	/// </summary>
	private int[] CountRecordsByKey()
	{
		List<string> list = new List<string>
		{
			Localizer2.GetLocalizedString("998")
		};
		foreach (string text in this.mainForm.GetProject().Lists[26].Keys)
		{
			if (text != null && !(text == ""))
			{
				list.Add(text);
			}
		}
		this.columnNames = list.ToArray();
		int[] counts = new int[list.Count];
		counts[0] = this.mainForm.GetProject().Lists[27].Count;
		for (int i = 1; i < counts.Length; i++)
		{
			counts[i] = counts[0];
		}
		return counts;
	}
	/// <summary>
	/// Returns true when no edit is pending or EndEdit completed it; returns false when the cell is
	/// still in edit mode or EndEdit threw.
	/// </summary>
	public bool TryCommitGridEdit()
	{
		try
		{
			if (this.grid.IsCurrentCellInEditMode)
			{
				this.grid.EndEdit();
				if (this.grid.IsCurrentCellInEditMode)
				{
					return false;
				}
			}
			return true;
		}
		catch
		{
		}
		return false;
	}
	/// <summary>
	/// Does nothing unless isEditing is true; LoadTable clears that flag before loading a table.
	/// </summary>
	private void ShowNoDataMessage(string name, int count)
	{
		if (this.isEditing)
		{
			this.lblNoDataSet.Text = string.Format(Localizer2.GetLocalizedString("10230"), name);
			string text = string.Format(Localizer2.GetLocalizedString("7933"), count, name);
			this.lblNoDataSet.Text += string.Format(Localizer2.GetLocalizedString("7936"), text, this.commandPanelDouble.Properties.Text);
			this.lblNoDataSet.Visible = true;
			this.grid.Visible = false;
			this.lblNoDataSet.BringToFront();
		}
	}
}
