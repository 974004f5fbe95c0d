/*
 * Sorts the rows of a DataTable-bound grid and remembers each table's or layer's view in a saved
 * view state. A sort copies the bound table through a DataView into a new table in sorted order,
 * reapplies the old row filter, rebinds the grid and keeps the horizontal scroll position. View
 * states are kept in two dictionaries, one for project tables and one for map layers, and are
 * created on first use. A state records the sort text, column order and filter that
 * ApplySortFromState and the layout code read back. The file also checks edited cell values
 * against fixed lists per table kind, adds units to result column captions, and drives the label
 * shown when no data is visible.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

public partial class GISTable : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Builds an expression such as "Length DESC" from the column's Name and sorts the whole table
	/// by it. A button column whose header is the default name is refused with a message instead.
	/// </summary>
	private void SortGridByColumn(int columnIndex, bool ascending)
	{
		// Rebinding the grid moves the horizontal scroll, so the offset is kept here and restored
		// after rebinding and again in the finally block.
		int scrollOffset = this.grid.HorizontalScrollingOffset;
		try
		{
			this.grid.SuspendLayout();
			if (this.grid.Columns[columnIndex] is DataGridViewButtonColumn && this.grid.Columns[columnIndex].HeaderText == GISTable.GetDefaultName())
			{
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("7926"), MessageBoxIcon.Asterisk);
			}
			else
			{
				string name = this.grid.Columns[columnIndex].Name;
				string text;
				if (ascending)
				{
					text = name + " ASC";
				}
				else
				{
					text = name + " DESC";
				}
				// The table is taken back from the grid so the sort starts from what is bound now.
				this.dataTable = (DataTable)this.grid.DataSource;
				// The filter sits on the old table's DefaultView, so it is read before the table
				// is replaced. The new DataView has no filter, so ToTable copies every row in
				// sorted order. ApplyRowFilter then puts the filter back on the new table.
				string rowFilter = this.dataTable.DefaultView.RowFilter;
				DataView dataView = new DataView(this.dataTable);
				dataView.Sort = text;
				this.dataTable = dataView.ToTable();
				this.ApplyRowFilter(rowFilter);
				this.grid.DataSource = this.dataTable;
				this.grid.HorizontalScrollingOffset = scrollOffset;
				if (ascending)
				{
					// The glyph is set after rebinding and found by column name, not by the index
					// passed in.
					this.grid.Columns[name].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
				}
				else
				{
					this.grid.Columns[name].HeaderCell.SortGlyphDirection = SortOrder.Descending;
				}
				this.grid.ClearSelection();
				// The flag is raised before every cell of the sorted column is selected.
				// ResetSelectionState runs in the finally block on every path, including a refused
				// column or an error.
				this.columnSelectionActive = true;
				for (int i = 0; i < this.grid.Rows.Count; i++)
				{
					this.grid.Rows[i].Cells[name].Selected = true;
				}
				// The sort text is stored in the view state only when no radar shape file is
				// loaded or the radar type is Grid; the layout is then applied again from that
				// state.
				if (this.mainForm.radarDataManager == null || !this.mainForm.radarDataManager.HasShapeFile() || this.mainForm.radarDataManager.RadarType == RadarDataManager.TRadarType.Grid)
				{
					FavoriteTable favorite = this.GetOrCreateViewState();
					favorite.SortText = text;
					this.ApplyFavoriteLayout(favorite);
				}
				this.RefreshHeaderStyles();
				this.RefreshAvailability();
			}
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
		finally
		{
			this.ResetSelectionState();
			if (this.grid.HorizontalScrollingOffset != scrollOffset)
			{
				this.grid.HorizontalScrollingOffset = scrollOffset;
			}
			this.grid.ResumeLayout();
		}
	}

	/// <summary>
	/// Sorts by several columns, all in the same direction. For example, ["A", "B"] ascending gives
	/// "A ASC, B ASC". An empty list leaves the text empty, which gives DataView no sort order.
	/// Filter and scroll handling match SortGridByColumn.
	/// </summary>
	private void SortGridByColumns(bool ascending, List<string> columnNames)
	{
		int scrollOffset = this.grid.HorizontalScrollingOffset;
		try
		{
			this.grid.SuspendLayout();
			this.dataTable = (DataTable)this.grid.DataSource;
			string text = "";
			for (int i = 0; i < columnNames.Count; i++)
			{
				if (i == 0)
				{
					text = columnNames[i];
				}
				else
				{
					text = text + ", " + columnNames[i];
				}
				if (ascending)
				{
					text += " ASC";
				}
				else
				{
					text += " DESC";
				}
			}
			this.dataTable = (DataTable)this.grid.DataSource;
			string rowFilter = this.dataTable.DefaultView.RowFilter;
			DataView dataView = new DataView(this.dataTable);
			dataView.Sort = text;
			this.dataTable = dataView.ToTable();
			this.ApplyRowFilter(rowFilter);
			this.grid.DataSource = this.dataTable;
			this.grid.HorizontalScrollingOffset = scrollOffset;
			for (int i = 0; i < columnNames.Count; i++)
			{
				// The name indexer of the column collection returns null for an unknown name, so
				// listed names without a grid column get no glyph.
				if (this.grid.Columns[columnNames[i]] != null)
				{
					if (ascending)
					{
						this.grid.Columns[columnNames[i]].HeaderCell.SortGlyphDirection = SortOrder.Ascending;
					}
					else
					{
						this.grid.Columns[columnNames[i]].HeaderCell.SortGlyphDirection = SortOrder.Descending;
					}
				}
			}
			// Unlike the single-column sort, the radar type is not checked here and the layout is
			// not applied again; only the sort text is stored.
			if (this.mainForm.radarDataManager == null || !this.mainForm.radarDataManager.HasShapeFile())
			{
				this.GetOrCreateViewState().SortText = text;
			}
			this.RefreshHeaderStyles();
			this.RefreshAvailability();
			this.grid.ClearSelection();
		}
		catch (Exception e)
		{
			AppHelpers.ShowErrorDialog(e, null);
		}
		finally
		{
			if (this.grid.HorizontalScrollingOffset != scrollOffset)
			{
				this.grid.HorizontalScrollingOffset = scrollOffset;
			}
			this.grid.ResumeLayout();
		}
	}

	/// <summary>
	/// Returns the view state for the table or layer shown now. The cached currentFavorite is
	/// reused when it matches. For a table, it must be a non-query state of the same table kind
	/// and, while tabs are visible, saved for the selected tab index. For a layer, it must be a
	/// query state named after the layer. Otherwise the state is looked up, or created, by key.
	/// </summary>
	private FavoriteTable GetOrCreateViewState()
	{
		if (this.currentFavorite != null)
		{
			if (this.currentLayer == null)
			{
				if (!this.currentFavorite.IsQuery && this.currentFavorite.TableKind == this.currentTableId)
				{
					if (this.tabControl.Visible && this.tabControl.SelectedTab != null)
					{
						if (this.currentFavorite.LayoutValue == this.tabControl.SelectedIndex)
						{
							return this.currentFavorite;
						}
					}
					else
					{
						return this.currentFavorite;
					}
				}
			}
			else if (this.currentFavorite.IsQuery && this.currentFavorite.QueryText == this.currentLayer.Name)
			{
				return this.currentFavorite;
			}
		}
		Dictionary<string, FavoriteTable> dictionary;
		FavoriteTable favorite;
		// The key is the base view name, for example "X". For the tab-specific tables below it
		// becomes "X-Y" when the selected tab's text is "Y".
		string text = this.baseViewName;
		// Only these table ids keep a separate view state per tab; the tab's text is added to the
		// key. The curve tabs (14-21) too: the pump tab's type column would stay hidden in a
		// state made on another tab.
		if (this.currentLayer == null && this.tabControl.Visible && this.tabControl.SelectedTab != null && (this.currentTableId == 27 || this.currentTableId == 23 || this.currentTableId == 32 || this.currentTableId == 36 || (this.currentTableId >= 14 && this.currentTableId <= 21)))
		{
			text = text + "-" + this.tabControl.SelectedTab.Text;
		}
		// Table states and layer states live in separate dictionaries, so clearing layer states
		// leaves table states in place.
		if (this.currentLayer == null)
		{
			dictionary = this.favoritesBackup;
		}
		else
		{
			dictionary = this.favoritesByName;
		}
		if (dictionary.ContainsKey(text))
		{
			dictionary.TryGetValue(text, out favorite);
		}
		else
		{
			favorite = new FavoriteTable();
			favorite.Name = text;
			// MinVisibleColumns starts at the table's column count and is one less for layers.
			favorite.MinVisibleColumns = this.dataTable.Columns.Count;
			bool flag = false;
			if (this.currentLayer != null)
			{
				int layerType = this.mainForm.GetLayerTypeIndex(this.currentLayer);
				flag = this.mainForm.IsKnownLayerName(this.currentLayer.Name);
				favorite.IsQuery = true;
				favorite.QueryText = this.currentLayer.Name;
				favorite.MinVisibleColumns--;
				// Under the SWMM engine, with Hide2DObjects on and a known layer name, layers of
				// the listed types start with a filter that leaves out rows tagged 2D.
				if (this.mainForm.IsSwmmEngine() && flag && this.mainForm.GetSettings().Hide2DObjects && (layerType == 5 || layerType == 1 || layerType == 7))
				{
					favorite.FilterText = "Tag <> '2D'";
				}
			}
			favorite.TableKind = this.currentTableId;
			favorite.SetLayoutState(this.tabControl.SelectedIndex);
			string tagColumn;
			// Layer tables name the tag column by its caption and project tables by its field
			// name, so the matching form is picked here.
			if (favorite.IsQuery)
			{
				tagColumn = FieldCatalog.GetCommonFields()[3].caption;
			}
			else
			{
				tagColumn = FieldCatalog.GetCommonFields()[3].name;
			}
			if (this.dataTable != null)
			{
				bool hideTag = FormPrefers.HideTagColumn();
				for (int i = 0; i < this.dataTable.Columns.Count; i++)
				{
					// The variable text is reused for column names. The dictionary key comes from
					// favorite.Name, which was set before this loop.
					text = this.dataTable.Columns[i].ColumnName;
					// GIS_UID never enters the column order. The tag column is left out only for
					// known layer names when the preference hides it.
					if (!(text == "GIS_UID"))
					{
						if (!flag || !hideTag || !(text == tagColumn))
						{
							favorite.ColumnOrder.Add(text, i);
						}
					}
				}
			}
			dictionary.Add(favorite.Name, favorite);
		}
		// For tables, the default-name column is added at the last index (column count − 1) when
		// it is missing. This covers states that were found as well as ones just created.
		if (this.currentLayer == null && !favorite.ColumnOrder.ContainsKey(GISTable.GetDefaultName()))
		{
			favorite.ColumnOrder.Add(GISTable.GetDefaultName(), this.dataTable.Columns.Count - 1);
		}
		// Caching the state lets the next call return it from the fast path at the top.
		this.currentFavorite = favorite;
		return favorite;
	}

	/// <summary>
	/// Removes the view state kept for a layer. The current state is dropped too when it is the
	/// query for that layer, so it cannot be reused.
	/// </summary>
	internal void RemoveViewState(string layerName)
	{
		if (this.favoritesByName != null && this.favoritesByName.ContainsKey(layerName))
		{
			this.favoritesByName.Remove(layerName);
		}
		if (this.currentFavorite != null && this.currentFavorite.IsQuery && this.currentFavorite.QueryText == layerName)
		{
			this.currentFavorite = null;
		}
	}

	internal void ClearAllViewStates()
	{
		if (this.favoritesByName != null && this.favoritesByName.Count > 0)
		{
			this.favoritesByName.Clear();
		}
		if (this.favoritesBackup != null && this.favoritesBackup.Count > 0)
		{
			this.favoritesBackup.Clear();
		}
		this.currentFavorite = null;
	}

	/// <summary>
	/// Only layer states are cleared; table states in favoritesBackup are kept.
	/// </summary>
	internal void ClearLayerViewStates()
	{
		if (this.favoritesByName != null && this.favoritesByName.Count > 0)
		{
			this.favoritesByName.Clear();
		}
		this.currentFavorite = null;
	}

	/// <summary>
	/// Under Mono the grid keeps its first shown column when its columns are cleared, and a
	/// narrower table bound next fails to scroll and paint; moving the current cell to the first
	/// column before the columns are cleared scrolls the grid back to its left edge.
	/// </summary>
	private void ScrollGridToLeftEdge()
	{
		// The grid refuses a current cell in a hidden column, so the move happens only when column
		// 0 is visible and a current cell exists.
		if (this.grid.CurrentCell != null && this.grid.Columns[0].Visible)
		{
			this.grid.CurrentCell = this.grid[0, this.grid.CurrentCell.RowIndex];
		}
	}

	/// <summary>
	/// Reads the stored sort text, sorts the given table by it and binds the sorted copy, then
	/// applies the saved layout and sets a sort glyph for each sorted column. With no sort text,
	/// the table is bound as it is.
	/// </summary>
	private void ApplySortFromState(DataTable table)
	{
		try
		{
			FavoriteTable favorite = this.GetOrCreateViewState();
			string text = favorite.SortText;
			List<string> list = new List<string>();
			List<SortOrder> list2 = new List<SortOrder>();
			if (!string.IsNullOrEmpty(text))
			{
				text = text.Trim();
				// For example, "Name ASC, Area DESC" splits into "Name ASC", which gives Name
				// ascending, and "Area DESC", which gives Area descending. The name is everything
				// before the last space, so "Max Depth ASC" gives "Max Depth". An item without a
				// space gets no glyph but stays in the sort text.
				string[] array = text.Split(new char[]
				{
					','
				});
				bool flag = false;
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = array[i].Trim();
					int num = array[i].IndexOf("DESC");
					if (num > 0)
					{
						flag = true;
					}
					else
					{
						flag = false;
					}
					num = array[i].LastIndexOf(' ');
					if (num > 0)
					{
						list.Add(array[i].Substring(0, num));
						if (flag)
						{
							list2.Add(SortOrder.Descending);
						}
						else
						{
							list2.Add(SortOrder.Ascending);
						}
					}
				}
				// The full text is used for the sort, including any item that got no glyph.
				table.DefaultView.Sort = text;
				DataTable dataTable = table.DefaultView.ToTable();
				// The original table is disposed once copied. From here on, table refers to the
				// sorted copy, and the catch block binds that copy.
				table.Dispose();
				table = dataTable;
				this.grid.DataSource = table;
				this.ApplyFavoriteLayout(favorite);
				for (int i = 0; i < list.Count; i++)
				{
					// A name with no grid column only breaks into an attached debugger and is
					// otherwise skipped.
					if (this.grid.Columns[list[i]] == null)
					{
						if (Debugger.IsAttached)
						{
							Debugger.Break();
						}
					}
					else
					{
						// Programmatic mode lets code set the glyph, and the grid does not sort
						// that column by itself on header clicks.
						if (this.grid.Columns[list[i]].SortMode != DataGridViewColumnSortMode.Programmatic)
						{
							this.grid.Columns[list[i]].SortMode = DataGridViewColumnSortMode.Programmatic;
						}
						this.grid.Columns[list[i]].HeaderCell.SortGlyphDirection = list2[i];
					}
				}
				// ExecuteLayerAction runs on both branches, but only outside single mode.
				if (!this.IsSingleMode())
				{
					this.ExecuteLayerAction();
				}
			}
			else
			{
				this.grid.DataSource = table;
				this.ApplyFavoriteLayout(favorite);
				if (!this.IsSingleMode())
				{
					this.ExecuteLayerAction();
				}
			}
		}
		catch (Exception ex)
		{
			// Failures here are reported to the user; a grid left without a data source is bound to
			// the current table.
			AppHelpers.ShowErrorDialog(ex, null);
			if (this.grid.DataSource == null)
			{
				this.grid.DataSource = table;
			}
		}
	}

	internal void SetContextObject(object value)
	{
		this.contextObject = value;
	}

	/// <summary>
	/// Clears every selected project object, then looks up one object by its trimmed name in the
	/// list chosen by the current table id. An empty or blank name, or a table id not listed,
	/// leaves them all null. Under the EPANET engine the method returns before anything is cleared.
	/// </summary>
	internal void ResolveActiveObject(string objectName)
	{
		if (this.mainForm.IsEpanetEngine())
		{
			return;
		}
		this.pattern = null;
		this.pollutant = null;
		this.selectedSnowpack = null;
		this.selectedTransect = null;
		this.aquifer = null;
		this.raingage = null;
		this.hydrograph = null;
		this.landuse = null;
		this.lid = null;
		this.selectedStreet = null;
		this.inlet = null;
		this.curve = null;
		if (objectName != null && objectName.Trim().Length != 0)
		{
			objectName = objectName.Trim();
			switch (this.currentTableId)
			{
			case 2:
				this.raingage = this.mainForm.GetProject().GetRaingage(objectName);
				return;
			case 23:
				this.pattern = this.mainForm.GetProject().GetPattern(objectName);
				return;
			case 24:
				this.selectedTransect = this.mainForm.GetProject().GetTransect(objectName);
				return;
			case 25:
				this.hydrograph = this.mainForm.GetProject().FindHydrograph(objectName);
				return;
			case 26:
				this.pollutant = this.mainForm.GetProject().FindPollutant(objectName);
				return;
			case 27:
				this.landuse = this.mainForm.GetProject().FindLanduse(objectName);
				return;
			case 28:
				this.aquifer = this.mainForm.GetProject().FindAquifer(objectName);
				return;
			case 31:
				this.selectedSnowpack = this.mainForm.GetProject().FindSnowpack(objectName);
				return;
			case 32:
				this.lid = this.mainForm.GetProject().FindLidControl(objectName);
				return;
			case 35:
				this.selectedStreet = this.mainForm.GetProject().FindStreet(objectName);
				return;
			case 36:
				this.inlet = this.mainForm.GetProject().FindInlet(objectName);
				return;
			case 14: case 15: case 16: case 17: case 18: case 19: case 20: case 21:
				this.curve = this.mainForm.GetProject().FindCurve(this.currentTableId, objectName);
				return;
			}
		}
	}

	/// <summary>
	/// Returns false when a value is rejected. The message is then shown, or appended to errors, or
	/// dropped when errors is null and showMessage is false. Listed values match case-insensitively
	/// after trimming, and value is replaced by the list's own spelling. Columns and table kinds
	/// not covered return true.
	/// </summary>
	internal bool ValidateCellValue(string objectName, int columnIndex, ref string value, bool showMessage, StringBuilder errors)
	{
		switch (this.currentTableId)
		{
		case 2:
		{
			string name = this.grid.Columns[columnIndex].Name;
			if (name == FormRaingage.GetFormatColumnName())
			{
				int i;
				for (i = 0; i < FieldCatalog.RaingageFormatValues.Length; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(FieldCatalog.RaingageFormatValues[i], value))
					{
						break;
					}
				}
				if (i < FieldCatalog.RaingageFormatValues.Length)
				{
					value = FieldCatalog.RaingageFormatValues[i];
					return true;
				}
				string text = string.Format(Localizer2.GetLocalizedString("3682"), name, value, this.baseViewName, objectName);
				if (showMessage)
				{
					FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Hand);
				}
				else if (errors != null)
				{
					errors.AppendLine(text);
				}
				return false;
			}
			if (name == FormRaingage.GetFields()[6].name)
			{
				try
				{
					if (Convert.ToDouble(value) <= 0.0)
					{
						string text4 = string.Format(Localizer2.GetLocalizedString("3682"), name, value, this.baseViewName, objectName);
						if (showMessage)
						{
							FormMessage.ShowTextWithIcon(text4, MessageBoxIcon.Hand);
						}
						else if (errors != null)
						{
							errors.AppendLine(text4);
						}
						return false;
					}
					return true;
				}
				catch
				{
					try
					{
						DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo();
						string[] array = new string[]
						{
							"h:mm",
							"h:mm:ss"
						};
						dateTimeFormatInfo.SetAllDateTimePatterns(array, 't');
						DateTime.Parse(value, dateTimeFormatInfo);
						return true;
					}
					catch
					{
						string text5 = string.Format(Localizer2.GetLocalizedString("3682"), name, value, this.baseViewName, objectName);
						if (showMessage)
						{
							FormMessage.ShowTextWithIcon(text5, MessageBoxIcon.Hand);
						}
						else if (errors != null)
						{
							errors.AppendLine(text5);
						}
						return false;
					}
				}
			}
			if (name == FormRaingage.GetSourceColumnName())
			{
				int j;
				for (j = 0; j < TRaingage.RaingageDataSource.Length; j++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(TRaingage.RaingageDataSource[j], value))
					{
						break;
					}
				}
				if (j < TRaingage.RaingageDataSource.Length)
				{
					value = TRaingage.RaingageDataSource[j];
					return true;
				}
				string text2 = string.Format(Localizer2.GetLocalizedString("3682"), name, value, this.baseViewName, objectName);
				if (showMessage)
				{
					FormMessage.ShowTextWithIcon(text2, MessageBoxIcon.Hand);
				}
				else if (errors != null)
				{
					errors.AppendLine(text2);
				}
				return false;
			}
			if (name == FormRaingage.GetUnitsColumnName())
			{
				int k;
				for (k = 0; k < FieldCatalog.RaingageUnitValues.Length; k++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(FieldCatalog.RaingageUnitValues[k], value))
					{
						break;
					}
				}
				if (k < FieldCatalog.RaingageUnitValues.Length)
				{
					value = FieldCatalog.RaingageUnitValues[k];
					return true;
				}
				string text3 = string.Format(Localizer2.GetLocalizedString("3682"), name, value, this.baseViewName, objectName);
				if (showMessage)
				{
					FormMessage.ShowTextWithIcon(text3, MessageBoxIcon.Hand);
				}
				else if (errors != null)
				{
					errors.AppendLine(text3);
				}
				return false;
			}
			break;
		}
		// On the curve table with id 16, the column named by GetApplyCaption must hold one of the
		// pump type names.
		case 16:
			if (this.grid.Columns[columnIndex].Name == GISTable.GetApplyCaption())
			{
				int l;
				for (l = 0; l < FormCurve.PumpTypeNames.Length; l++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(FormCurve.PumpTypeNames[l], value))
					{
						break;
					}
				}
				if (l < FormCurve.PumpTypeNames.Length)
				{
					value = FormCurve.PumpTypeNames[l];
					return true;
				}
				string text6 = string.Format(Localizer2.GetLocalizedString("3682"), GISTable.GetApplyCaption(), value, this.baseViewName, objectName);
				if (showMessage)
				{
					FormMessage.ShowTextWithIcon(text6, MessageBoxIcon.Hand);
				}
				else if (errors != null)
				{
					errors.AppendLine(text6);
				}
				return false;
			}
			break;
		case 25:
		{
			string name = this.grid.Columns[columnIndex].Name;
			// The value is written back trimmed even when accepted. Null, empty or blank values
			// are rejected with their own message.
			if (name == FormHydrograph.GetFields()[1].name)
			{
				if (value != null)
				{
					value = value.Trim();
				}
				if (string.IsNullOrEmpty(value))
				{
					string text13 = Localizer2.GetLocalizedString("7927");
					if (showMessage)
					{
						FormMessage.ShowTextWithIcon(text13, MessageBoxIcon.Hand);
					}
					else if (errors != null)
					{
						errors.AppendLine(text13);
					}
					return false;
				}
			}
			break;
		}
		case 26:
		{
			string name = this.grid.Columns[columnIndex].Name;
			if (name == FieldCatalog.GetPollutantFields()[1].name)
			{
				int m;
				for (m = 0; m < FieldCatalog.PollutantYesNoValues.Length; m++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(FieldCatalog.PollutantYesNoValues[m], value))
					{
						break;
					}
				}
				if (m < FieldCatalog.PollutantYesNoValues.Length)
				{
					value = FieldCatalog.PollutantYesNoValues[m];
					return true;
				}
				string text7 = string.Format(Localizer2.GetLocalizedString("3682"), Localizer2.GetLocalizedString("3191"), value, this.baseViewName, objectName);
				if (showMessage)
				{
					FormMessage.ShowTextWithIcon(text7, MessageBoxIcon.Hand);
				}
				else if (errors != null)
				{
					errors.AppendLine(text7);
				}
				return false;
			}
			else if (name == FieldCatalog.GetPollutantFields()[8].name)
			{
				int n;
				for (n = 0; n < FieldCatalog.PollutantUnitValues.Length; n++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(FieldCatalog.PollutantUnitValues[n], value))
					{
						break;
					}
				}
				if (n < FieldCatalog.PollutantUnitValues.Length)
				{
					value = FieldCatalog.PollutantUnitValues[n];
					return true;
				}
				string text8 = string.Format(Localizer2.GetLocalizedString("3682"), Localizer2.GetLocalizedString("3197"), value, this.baseViewName, objectName);
				if (showMessage)
				{
					FormMessage.ShowTextWithIcon(text8, MessageBoxIcon.Hand);
				}
				else if (errors != null)
				{
					errors.AppendLine(text8);
				}
				return false;
			}
			else if (name == FieldCatalog.GetPollutantFields()[9].name && (this.mainForm.GetProject() == null || !this.mainForm.GetProject().Lists[26].ContainsKey(value)))
			{
				string text9 = string.Format(Localizer2.GetLocalizedString("77"), value);
				if (showMessage)
				{
					FormMessage.ShowTextWithIcon(text9, MessageBoxIcon.Hand);
				}
				else if (errors != null)
				{
					errors.AppendLine(text9);
				}
				return false;
			}
			break;
		}
		case 27:
			// On this table only tabs whose Tag is a positive number are checked; the first tab's
			// columns pass unchecked.
			if (this.tabControl.Visible && this.tabControl.SelectedTab != null && (int)this.tabControl.SelectedTab.Tag > 0)
			{
				string name = this.grid.Columns[columnIndex].Name;
				if (name == GISTable.GetMenuItemTexts()[0])
				{
					int num;
					for (num = 0; num < FormLanduse.BuildupFunctionNames.Length; num++)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(FormLanduse.BuildupFunctionNames[num], value))
						{
							break;
						}
					}
					if (num < FormLanduse.BuildupFunctionNames.Length)
					{
						value = FormLanduse.BuildupFunctionNames[num];
						return true;
					}
					string text10 = string.Format(Localizer2.GetLocalizedString("3682"), Localizer2.GetLocalizedString("7839"), value, this.baseViewName, objectName);
					if (showMessage)
					{
						FormMessage.ShowTextWithIcon(text10, MessageBoxIcon.Hand);
					}
					else if (errors != null)
					{
						errors.AppendLine(text10);
					}
					return false;
				}
				else if (name == GISTable.GetMenuItemTexts()[4])
				{
					int num2;
					for (num2 = 0; num2 < FormLanduse.CurbTypeNames.Length; num2++)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(FormLanduse.CurbTypeNames[num2], value))
						{
							break;
						}
					}
					if (num2 < FormLanduse.CurbTypeNames.Length)
					{
						value = FormLanduse.CurbTypeNames[num2];
						return true;
					}
					string text11 = string.Format(Localizer2.GetLocalizedString("3682"), Localizer2.GetLocalizedString("7842"), value, this.baseViewName, objectName);
					if (showMessage)
					{
						FormMessage.ShowTextWithIcon(text11, MessageBoxIcon.Hand);
					}
					else if (errors != null)
					{
						errors.AppendLine(text11);
					}
					return false;
				}
				else if (name == GISTable.GetMenuItemTexts()[5])
				{
					int num3;
					for (num3 = 0; num3 < FormLanduse.WashoffFunctionNames.Length; num3++)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(FormLanduse.WashoffFunctionNames[num3], value))
						{
							break;
						}
					}
					if (num3 < FormLanduse.WashoffFunctionNames.Length)
					{
						value = FormLanduse.WashoffFunctionNames[num3];
						return true;
					}
					string text12 = string.Format(Localizer2.GetLocalizedString("3682"), Localizer2.GetLocalizedString("7843"), value, this.baseViewName, objectName);
					if (showMessage)
					{
						FormMessage.ShowTextWithIcon(text12, MessageBoxIcon.Hand);
					}
					else if (errors != null)
					{
						errors.AppendLine(text12);
					}
					return false;
				}
			}
			break;
		// Table kinds not listed accept any value.
		default:
			return true;
		}
		return true;
	}

	/// <summary>
	/// Adds " (U)" to the captions of the flow-related result columns, where U is the hydraulic
	/// panel's units label. For example, caption "C" becomes "C (U)", and the same suffix goes to
	/// SetRawFormat. resultKind picks the captions: 1 to 4 share three, 4 and 2 add more, 0 and 5
	/// to 9 have their own. Other kinds, and the EPANET engine, leave columns unchanged.
	/// </summary>
	private void AppendUnitsToHeaders(ref List<ColumnInfo2> columns, int resultKind)
	{
		if (this.mainForm.IsEpanetEngine())
		{
			return;
		}
		string units = this.mainForm.HydraulicPanel.GetUnitsLabel();
		units = " (" + units + ")";
		List<string> captions = new List<string>();
		if (resultKind >= 1 && resultKind <= 4)
		{
			captions.Add(HydraulicFields.GetDefinitions()[5].name);
			captions.Add(HydraulicFields.GetDefinitions()[6].name);
			captions.Add(HydraulicFields.GetDefinitions()[14].name);
			if (resultKind == 4)
			{
				captions.Add(StorageReportFormat.GetFieldDefinitions()[7].name);
			}
			if (resultKind == 2)
			{
				captions.Add(SwmmReportImporter.GetRunoffColumns()[1].name);
				captions.Add(SwmmReportImporter.GetRunoffColumns()[2].name);
			}
		}
		else if (resultKind == 0)
		{
			captions.Add(RunoffReportFormat.GetFieldDefinitions()[8].name);
			captions.Add(GroundwaterFields.GetDefinitions()[3].name);
		}
		else
		{
			switch (resultKind)
			{
			case 5:
				captions.Add(SwmmReportImporter.GetNodeInflowColumns()[0].name);
				break;
			case 6:
				captions.Add(SwmmReportImporter.GetNodeSurchargeColumns()[0].name);
				captions.Add(SwmmReportImporter.GetPumpColumns()[3].name);
				captions.Add(SwmmReportImporter.GetPumpColumns()[2].name);
				break;
			case 7:
				captions.Add(SwmmReportImporter.GetNodeFloodingColumns()[0].name);
				break;
			case 8:
				captions.Add(SwmmReportImporter.GetOutfallColumns()[0].name);
				break;
			case 9:
				captions.Add(SwmmReportImporter.GetStorageColumns()[0].name);
				break;
			default:
				return;
			}
		}
		foreach (string caption in captions)
		{
			// Only the first column with a matching caption is changed for each caption.
			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i].caption == caption)
				{
					columns[i].caption = caption + units;
					columns[i].SetRawFormat(units);
					break;
				}
			}
		}
	}

	/// <summary>
	/// A left click on a data cell forgets the remembered rows. A left click on the top-left header
	/// cell, where both indexes are −1, remembers every row. With any button, an edit in another
	/// cell is committed and the grid repainted.
	/// </summary>
	private void grid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
	{
		if (e.Button == MouseButtons.Left)
		{
			if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
			{
				this.selectedRowIndexes.Clear();
			}
			if (e.ColumnIndex < 0 && e.RowIndex < 0)
			{
				this.selectedRowIndexes.Clear();
				for (int i = 0; i < this.grid.Rows.Count; i++)
				{
					this.selectedRowIndexes.Add(i);
				}
			}
		}
		if (this.grid.IsCurrentCellInEditMode && (this.grid.CurrentCell.RowIndex != e.RowIndex || this.grid.CurrentCell.ColumnIndex != e.ColumnIndex))
		{
			this.grid.EndEdit();
			this.grid.Refresh();
		}
	}

	private void commandRefresh_Click(object sender, CommandEventArgs e)
	{
		this.commandRefresh.Checked = !this.commandRefresh.Checked;
	}

	/// <summary>
	/// True when the grid has no columns and the label is empty or shows the generic no-data text,
	/// not a named-object or filter message.
	/// </summary>
	public bool IsNoDataShown()
	{
		return this.grid.Columns.Count == 0 && (string.IsNullOrEmpty(this.lblNoDataSet.Text) || this.lblNoDataSet.Text == Localizer2.GetLocalizedString("7928"));
	}

	/// <summary>
	/// The label takes markup, so the object name is wrapped in bold italic tags.
	/// </summary>
	private void ShowNoDataMessage(string objectName, bool isLayer)
	{
		this.lblNoDataSet.Visible = true;
		if (string.IsNullOrEmpty(objectName))
		{
			this.lblNoDataSet.Text = Localizer2.GetLocalizedString("7928");
			return;
		}
		if (isLayer)
		{
			this.lblNoDataSet.Text = string.Format(Localizer2.GetLocalizedString("7929"), "<b><i>" + objectName + "</i></b>");
			return;
		}
		// When an '&' appears after the first character, every '&' is written as &amp; so the
		// markup shows it.
		if (objectName.IndexOf('&') > 0)
		{
			objectName = objectName.Replace("&", "&amp;");
		}
		this.lblNoDataSet.Text = string.Format(Localizer2.GetLocalizedString("7930"), "<b><i>" + objectName + "</i></b>");
		// A second line is added for project tables, whose id is zero or more.
		if (this.currentTableId >= 0)
		{
			this.lblNoDataSet.Text += "<br/>" + string.Format(Localizer2.GetLocalizedString("7931"), "<b><i>" + objectName + "</i></b>");
		}
	}

	/// <summary>
	/// Does nothing unless the selected-only panel is checked. Otherwise it hides the grid and
	/// shows the label in front, with different texts while editing and with the row count
	/// formatted in.
	/// </summary>
	private void ShowFilteredMessage(string objectName, int count)
	{
		if (!this.commandPanelRight.Checked)
		{
			return;
		}
		string arg;
		if (this.isEditing)
		{
			this.lblNoDataSet.Text = string.Format(Localizer2.GetLocalizedString("7932"), objectName);
			arg = string.Format(Localizer2.GetLocalizedString("7933"), count, objectName);
		}
		else
		{
			this.lblNoDataSet.Text = string.Format(Localizer2.GetLocalizedString("7934"), objectName);
			arg = string.Format(Localizer2.GetLocalizedString("7935"), count);
		}
		this.lblNoDataSet.Text += string.Format(Localizer2.GetLocalizedString("7936"), arg, this.commandPanelRight.Properties.Text);
		this.lblNoDataSet.Visible = true;
		this.grid.Visible = false;
		this.lblNoDataSet.BringToFront();
	}

	/// <summary>
	/// With a GIS layer bound, the link turns off the profile-only filter, or else the
	/// selected-only filter, and reloads the layer. Otherwise it selects the current gallery item
	/// again; a missing item passes a null label.
	/// </summary>
	private void OnNoDataLinkClicked(object sender, NHyperLinkEventArgs e)
	{
		if (this.IsGisLayerBound())
		{
			if (this.IsCommand5On())
			{
				this.commandPanelDouble.Checked = false;
				this.pnlMain.GetHeader().ShowProfileOnly = false;
			}
			else if (this.commandPanelRight.Checked)
			{
				this.commandPanelRight.Checked = false;
				this.pnlMain.GetHeader().ShowSelectedOnly = false;
			}
			this.RefreshLayerAsync(this.mainForm.GetCurrentLayer());
			return;
		}
		NGalleryItem item = this.mainForm.ProjectCtrl.FindGalleryItem(this.mainForm.ProjectCtrl.GetSelectedItemName());
		this.mainForm.ProjectCtrl.SelectGalleryItem(item?.Label.Text);
	}
}
