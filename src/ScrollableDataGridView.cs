/*
 * Extends the WinForms DataGridView by placing a Nevron scroll bar inside each of the grid's own
 * scroll bars and keeping each pair in step, and adds sorting, column sizing, in-cell editing and
 * clipboard helpers. The constructor reads the grid's private scroll bar fields and scroll
 * handlers by reflection, adds an overlay at the native bar's origin, and subscribes to value and
 * size changes on both sides. The shared isSyncing flag stops the overlay-to-native and
 * native-to-overlay handlers from echoing writes back to each other. Row, resize and column-width
 * overrides call SyncScrollBars, which copies range and position from native to overlay unless
 * SuspendScrollSync is in effect.
 */
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

public class ScrollableDataGridView : DataGridView
{
	/// <summary>
	/// Child control of nativeVScrollBar, so its Parent is that native bar, which the handlers cast
	/// back to VScrollBar.
	/// </summary>
	private MinThumbScrollBar verticalBar;

	/// <summary>
	/// The grid's own vertical bar, read from a private field; its Value still decides which rows
	/// the grid shows.
	/// </summary>
	private VScrollBar nativeVScrollBar;

	private NHScrollBar horizontalBar;

	private HScrollBar nativeHScrollBar;

	/// <summary>
	/// Non-public DataGridView scroll handlers, invoked with the native bar and a built
	/// ScrollEventArgs so the grid scrolls as though the native bar had moved; null if the lookup
	/// found nothing, which callers check.
	/// </summary>
	private System.Reflection.MethodInfo vScrolledMethod;

	private System.Reflection.MethodInfo hScrolledMethod;

	/// <summary>
	/// Set while one bar is written from the other, so the ValueChanged handler on the opposite
	/// side returns early instead of writing back.
	/// </summary>
	private bool isSyncing;

	/// <summary>
	/// Width reserved for the vertical bar; SetScrollBarWidth keeps it at 17 or more.
	/// </summary>
	internal int ScrollBarWidth;

	/// <summary>
	/// While true SyncScrollBars returns at once; SuspendScrollSync sets it and ResumeScrollSync
	/// clears it and then syncs.
	/// </summary>
	private bool scrollSyncSuspended;

	/// <summary>
	/// Reports the native bar's visibility, not the overlay's; FitColumnsToWidth uses it to decide
	/// whether to subtract ScrollBarWidth.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsVerticalScrollBarVisible()
	{
		return nativeVScrollBar.Visible;
	}

	public ScrollableDataGridView()
	{
		// User painting with optimized double buffering, applied by UpdateStyles, cuts flicker
		// while the overlays repaint.
		SetStyle(ControlStyles.UserPaint, true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		UpdateStyles();

		System.Type gridType = typeof(DataGridView);
		// The private field is looked up under either of two names; the first one found is used.
		System.Reflection.FieldInfo scrollBarField = gridType.GetField("vertScrollBar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) ?? gridType.GetField("verticalScrollBar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		vScrolledMethod = gridType.GetMethod("DataGridViewVScrolled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		System.Windows.Forms.Control scrollBarControl = (System.Windows.Forms.Control)scrollBarField.GetValue(this);
		nativeVScrollBar = (System.Windows.Forms.VScrollBar)scrollBarControl;
		MinThumbScrollBar overlayBar = new MinThumbScrollBar();
		// Adding the overlay to the native bar's Controls makes it sit over that bar and move with
		// it; NativeVScrollBar_Resize later sizes it to fill the parent.
		scrollBarControl.Controls.Add(overlayBar);
		overlayBar.Dock = DockStyle.None;
		overlayBar.TabStop = false;
		overlayBar.BringToFront();
		overlayBar.Location = new System.Drawing.Point(0, 0);
		// Native changes flow to the overlay through these handlers, and overlay changes flow back
		// through VerticalBar_ValueChanged.
		nativeVScrollBar.ValueChanged += NativeVScrollBar_ValueChanged;
		nativeVScrollBar.Resize += NativeVScrollBar_Resize;
		verticalBar = overlayBar;
		verticalBar.ValueChanged += VerticalBar_ValueChanged;
		// Seeds ScrollBarWidth and the row header width from the native bar before any resize
		// arrives.
		SetScrollBarWidth(this.nativeVScrollBar.Width);

		gridType = typeof(DataGridView);
		// Same lookup as the vertical bar, with the horizontal field names and handler.
		scrollBarField = gridType.GetField("horizScrollBar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) ?? gridType.GetField("horizontalScrollBar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		hScrolledMethod = gridType.GetMethod("DataGridViewHScrolled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		scrollBarControl = (System.Windows.Forms.Control)scrollBarField.GetValue(this);
		this.nativeHScrollBar = (System.Windows.Forms.HScrollBar)scrollBarControl;
		NHScrollBar nhscrollBar = new NHScrollBar();
		scrollBarControl.Controls.Add(nhscrollBar);
		nhscrollBar.Dock = DockStyle.None;
		nhscrollBar.BringToFront();
		nhscrollBar.Location = new System.Drawing.Point(0, 0);
		this.nativeHScrollBar.ValueChanged += NativeHScrollBar_ValueChanged;
		this.nativeHScrollBar.Resize += NativeHScrollBar_Resize;
		horizontalBar = nhscrollBar;
		horizontalBar.ValueChanged += HorizontalBar_ValueChanged;

		RowTemplate.HeaderCell = new CurrentRowHeaderCell();
	}

	/// <summary>
	/// Replaces the grid's comparison and sets Handled so the grid uses SortResult.
	/// </summary>
	protected override void OnSortCompare(DataGridViewSortCompareEventArgs e)
	{
		System.Collections.Comparer defaultInvariant = System.Collections.Comparer.Default;
		object obj1 = e.CellValue1;
		object obj2 = e.CellValue2;
		int num;
		// Neither value is IComparable: two nulls give 0, null against a value gives 1 and a value
		// against null gives -1, so nulls sort after values in ascending order; two values compare
		// by their ToString text.
		if (!(obj1 is System.IComparable) && !(obj2 is System.IComparable))
		{
			if (obj1 == null)
			{
				num = 0;
				if (obj2 != null)
				{
					num = 1;
				}
			}
			else if (obj2 != null)
			{
				num = defaultInvariant.Compare(obj1.ToString(), obj2.ToString());
			}
			else
			{
				num = -1;
			}
		}
		else
		{
			try
			{
				// If the default comparer throws, for example on an int against a string, the text
				// forms are compared instead.
				num = defaultInvariant.Compare(obj1, obj2);
			}
			catch
			{
				num = defaultInvariant.Compare(obj1.ToString(), obj2.ToString());
			}
		}
		e.SortResult = num;
		e.Handled = true;
		base.OnSortCompare(e);
	}

	/// <summary>
	/// Splits the visible width evenly by integer division; e.g. width 400 with the vertical bar
	/// shown and ScrollBarWidth 17 gives 383 / 3 = 127 per column, and the last column is then
	/// trimmed to 126.
	/// </summary>
	internal void FitColumnsToWidth()
	{
		if (this.Columns.Count == 0)
		{
			return;
		}
		int width = this.Width;
		if (this.IsVerticalScrollBarVisible())
		{
			width -= this.ScrollBarWidth;
		}
		width /= this.Columns.Count;
		for (int i = 0; i < this.ColumnCount; i++)
		{
			this.Columns[i].Width = width;
		}
		this.Columns[this.ColumnCount - 1].Width -= 1;
	}

	/// <summary>
	/// Creates a left-aligned text column with the palette's window colour as cell background, adds
	/// it to the grid and returns it for further setup.
	/// </summary>
	internal DataGridViewTextBoxColumn AddTextColumn(string name, string headerText)
	{
		DataGridViewTextBoxColumn dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
		dataGridViewTextBoxColumn.HeaderText = headerText;
		dataGridViewTextBoxColumn.Name = name;
		dataGridViewTextBoxColumn.DefaultCellStyle.BackColor = NUIManager.Palette.Window;
		dataGridViewTextBoxColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
		dataGridViewTextBoxColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
		base.Columns.Add(dataGridViewTextBoxColumn);
		return dataGridViewTextBoxColumn;
	}

	/// <summary>
	/// Each call adds another subscription, so calling it twice runs the Delete handling twice per
	/// key release.
	/// </summary>
	internal void HookKeyUp()
	{
		base.KeyUp += this.ScrollableDataGridView_KeyUp;
	}

	/// <summary>
	/// Delete with exactly one selected cell starts an edit and blanks the editor; any exception is
	/// swallowed.
	/// </summary>
	private void ScrollableDataGridView_KeyUp(object sender, KeyEventArgs e)
	{
		try
		{
			if (e.KeyCode == Keys.Delete)
			{
				DataGridViewSelectedCellCollection selectedCells = base.SelectedCells;
				if (selectedCells != null && selectedCells.Count == 1)
				{
					ClearCellForEdit(selectedCells[0]);
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Makes the cell current, begins editing with all text selected and empties the editing
	/// control, so the cell value changes only when that edit is committed; read-only columns are
	/// left alone.
	/// </summary>
	private void ClearCellForEdit(DataGridViewCell cell)
	{
		int columnIndex = cell.ColumnIndex;
		if (this.Columns[columnIndex].ReadOnly)
		{
			return;
		}
		if (columnIndex >= 0 && columnIndex < this.Columns.Count)
		{
			int rowIndex = cell.RowIndex;
			if (rowIndex >= 0 && rowIndex < base.Rows.Count)
			{
				base.CurrentCell = base.Rows[rowIndex].Cells[columnIndex];
				base.BeginEdit(true);
				if (base.EditingControl != null)
				{
					base.EditingControl.Text = "";
				}
			}
		}
	}

	/// <summary>
	/// Clamps the reserved width to at least 17 and widens the row headers to match; e.g. width 12
	/// becomes 17 and a row header width of 15 is raised to 17.
	/// </summary>
	private void SetScrollBarWidth(int width)
	{
		this.ScrollBarWidth = width;
		if (this.ScrollBarWidth < 17)
		{
			this.ScrollBarWidth = 17;
		}
		if (base.RowHeadersWidth < this.ScrollBarWidth)
		{
			base.RowHeadersWidth = this.ScrollBarWidth;
		}
	}

	/// <summary>
	/// A click on a combo box column cell opens its list at once: select the cell, begin editing,
	/// then drop the list down.
	/// </summary>
	protected override void OnCellClick(DataGridViewCellEventArgs e)
	{
		base.OnCellClick(e);
		try
		{
			if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
			{
				if (base.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
				{
					base.Rows[e.RowIndex].Cells[e.ColumnIndex].Selected = true;
					base.BeginEdit(true);
					var comboBox = base.EditingControl as ComboBox;
					if (comboBox != null)
					{
						// Removing before adding keeps a single subscription when the grid reuses
						// the same editing control for later clicks.
						comboBox.DropDownClosed -= ComboBox_DropDownClosed;
						comboBox.DropDownClosed += ComboBox_DropDownClosed;
						comboBox.DroppedDown = true;
					}
				}
			}
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex);
		}
	}

	/// <summary>
	/// Writes the text showing in the combo box into the current cell and ends the edit, so a
	/// choice is committed as soon as the list closes.
	/// </summary>
	private void ComboBox_DropDownClosed(object sender, System.EventArgs e)
	{
		if (base.IsCurrentCellInEditMode)
		{
			string text = ((ComboBox)sender).Text;
			if (base.CurrentCell != null)
			{
				base.CurrentCell.Value = text;
			}
			base.EndEdit();
		}
	}

	/// <summary>
	/// Text editors get a TextBoxContextMenu the first time they appear; an editor that already has
	/// a menu keeps it.
	/// </summary>
	protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
	{
		base.OnEditingControlShowing(e);
		if (base.EditingControl != null && base.EditingControl is TextBox)
		{
			TextBox textBox = (TextBox)base.EditingControl;
			if (textBox.ContextMenuStrip == null)
			{
				textBox.ContextMenuStrip = new TextBoxContextMenu(textBox);
			}
		}
	}

	/// <summary>
	/// Only editable DropDown-style combo box editors are intercepted, and only on key-down
	/// messages (256 is WM_KEYDOWN); other keys and editors take the normal path.
	/// </summary>
	protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
	{
		if (base.EditingControl != null && base.EditingControl is ComboBox)
		{
			ComboBox comboBox = (ComboBox)base.EditingControl;
			if (comboBox.DropDownStyle == ComboBoxStyle.DropDown && m.Msg == 256)
			{
				// Current modifier keys are combined into the key data; KeyCode then yields the
				// key without them.
				KeyEventArgs keyEventArgs = new KeyEventArgs((Keys)(int)m.WParam | System.Windows.Forms.Control.ModifierKeys);
				return HandleComboBoxKey(comboBox, keyEventArgs.KeyCode);
			}
		}
		return base.ProcessKeyPreview(ref m);
	}

	/// <summary>
	/// Returning true marks the key as handled so the grid does not use it for cell navigation;
	/// false leaves it to default processing.
	/// </summary>
	private bool HandleComboBoxKey(ComboBox comboBox, Keys key)
	{
		if (comboBox != null && comboBox.Text != null)
		{
			switch (key)
			{
			case Keys.Left:
			case Keys.Right:
				break;
			default:
				if (key != Keys.Home)
				{
					if (key == Keys.End)
					{
						break;
					}
					// Space with no selected text is inserted at the caret; e.g. text "ab" with
					// caret 1 becomes "a b" with caret 2.
					if (key == Keys.Space && comboBox.SelectionLength == 0)
					{
						int num = comboBox.SelectionStart + 1;
						comboBox.Text = comboBox.Text.Insert(comboBox.SelectionStart, " ");
						comboBox.SelectionStart = num;
						return true;
					}
					return false;
				}
				break;
			}
			// Left, Right, Home and End clear any selection and move the caret inside the text,
			// clamped to its ends; e.g. Right on "ab" with caret 2 keeps caret 2.
			comboBox.SelectionLength = 0;
			switch (key)
			{
			case Keys.End:
				comboBox.SelectionStart = comboBox.Text.Length;
				break;
			case Keys.Home:
				comboBox.SelectionStart = 0;
				break;
			case Keys.Left:
				comboBox.SelectionStart = System.Math.Max(comboBox.SelectionStart - 1, 0);
				break;
			case Keys.Right:
				comboBox.SelectionStart = System.Math.Min(comboBox.SelectionStart + 1, comboBox.Text.Length);
				break;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Makes the overlay fill the native bar, shrinks it if it would run past the grid's right
	/// edge, then records its width as ScrollBarWidth.
	/// </summary>
	private void NativeVScrollBar_Resize(object sender, System.EventArgs e)
	{
		if (this.verticalBar != null && this.verticalBar.Parent != null)
		{
			this.verticalBar.Width = this.verticalBar.Parent.Width;
			this.verticalBar.Height = this.verticalBar.Parent.Height;
			// E.g. grid width 300, native bar at X 285, overlay width 17: 17 + 285 = 302 > 300, so
			// the overlay becomes 300 - 0 - 285 = 15 wide.
			if (this.verticalBar.Bounds.Right + this.nativeVScrollBar.Location.X > base.Width)
			{
				System.Drawing.Size minimumSize = this.verticalBar.MinimumSize;
				// The width is assigned, the minimum size lowered if it is wider than the new
				// width, and the width assigned again so it can take the new value.
				int num = this.verticalBar.Width = base.Width - this.verticalBar.Location.X - this.nativeVScrollBar.Location.X;
				if (minimumSize.Width > num)
				{
					this.verticalBar.MinimumSize = new System.Drawing.Size(num, minimumSize.Height);
				}
				this.verticalBar.Width = num;
			}
			this.SetScrollBarWidth(this.verticalBar.Width);
		}
	}

	/// <summary>
	/// Runs when the overlay moves; mirrors its range from the native bar, works out a scroll event
	/// type, moves the native bar and calls the grid's scroll handler.
	/// </summary>
	private void VerticalBar_ValueChanged(object sender, ScrollBarEventArgs e)
	{
		try
		{
			if (this.isSyncing)
			{
				return;
			}
			VScrollBar vscrollBar = (VScrollBar)this.verticalBar.Parent;
			// Nothing is done while the native bar's Maximum is below the row count.
			if (vscrollBar.Maximum < base.Rows.Count)
			{
				return;
			}
			if (this.verticalBar.Minimum != vscrollBar.Minimum)
			{
				this.verticalBar.Minimum = vscrollBar.Minimum;
			}
			if (this.verticalBar.Maximum != vscrollBar.Maximum)
			{
				this.verticalBar.Maximum = vscrollBar.Maximum;
			}
			if (this.verticalBar.LargeChange != vscrollBar.LargeChange)
			{
				this.verticalBar.LargeChange = vscrollBar.LargeChange;
			}
			ScrollEventType type = ScrollEventType.ThumbTrack;
			// At either end the type is First or Last; otherwise the overlay's non-public
			// GetCapture tells which part holds the mouse: the thumb gives ThumbTrack, the arrow
			// buttons give small steps, and no capture gives a page step in the direction of the
			// change.
			if (this.verticalBar.Value == this.verticalBar.Minimum)
			{
				type = ScrollEventType.First;
			}
			else if (this.verticalBar.Value == this.verticalBar.Maximum)
			{
				type = ScrollEventType.Last;
			}
			else
			{
				NScrollBarButton nscrollBarButton = (NScrollBarButton)AppHelpers.InvokeNonPublicMethod(typeof(NScrollBar), this.verticalBar, "GetCapture", new object[0], false, null);
				if (nscrollBarButton != null)
				{
					if (nscrollBarButton.IsThumb)
					{
						type = ScrollEventType.ThumbTrack;
					}
					else if (nscrollBarButton.Direction == Nevron.UI.Direction.Left)
					{
						type = ScrollEventType.SmallDecrement;
					}
					else if (nscrollBarButton.Direction == Nevron.UI.Direction.Right)
					{
						type = ScrollEventType.SmallIncrement;
					}
				}
				else if (this.verticalBar.Value > vscrollBar.Value)
				{
					type = ScrollEventType.LargeIncrement;
				}
				else
				{
					type = ScrollEventType.LargeDecrement;
				}
			}
			this.isSyncing = true;
			// The native value before the write is kept as the event's OldValue.
			int value = vscrollBar.Value;
			// Small steps leave the native bar for the grid's handler to move; other types copy
			// the overlay value across and set AutoScrollOffset in proportion, e.g. value 50,
			// height 200, Maximum 100 gives Y 100.
			if (type != ScrollEventType.SmallIncrement && type != ScrollEventType.SmallDecrement)
			{
				vscrollBar.Value = this.verticalBar.Value;
				vscrollBar.AutoScrollOffset = new System.Drawing.Point(0, vscrollBar.Value * vscrollBar.Height / vscrollBar.Maximum);
			}
			this.isSyncing = false;
			if (this.vScrolledMethod != null && base.Rows.Count > 0)
			{
				ScrollOrientation scrollOrientation = ScrollOrientation.VerticalScroll;
				ScrollEventArgs scrollEventArgs = new ScrollEventArgs(type, value, this.verticalBar.Value, ScrollOrientation.VerticalScroll);
				this.vScrolledMethod.Invoke(this, new object[]
				{
					vscrollBar,
					scrollEventArgs
				});
				// After a small increment, if the handler returned a NewValue other than the
				// overlay value, both bars are set to that value under isSyncing and the handler
				// is invoked again.
				if (this.verticalBar.Value != scrollEventArgs.NewValue && type == ScrollEventType.SmallIncrement)
				{
					value = this.verticalBar.Value;
					this.isSyncing = true;
					this.verticalBar.Value = scrollEventArgs.NewValue;
					vscrollBar.Value = scrollEventArgs.NewValue;
					this.isSyncing = false;
					scrollEventArgs = new ScrollEventArgs(type, vscrollBar.Value, value, scrollOrientation);
					this.vScrolledMethod.Invoke(this, new object[]
					{
						vscrollBar,
						scrollEventArgs
					});
				}
			}
		}
		catch (System.Exception ex)
		{
			// Breaks into an attached debugger, then writes the exception to the console; it never
			// propagates to the caller.
			if (System.Diagnostics.Debugger.IsAttached)
			{
				System.Diagnostics.Debugger.Break();
			}
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Runs when the grid moves its own bar; during a sync only the overlay is repainted, otherwise
	/// range then value are copied under isSyncing so VerticalBar_ValueChanged returns early.
	/// </summary>
	private void NativeVScrollBar_ValueChanged(object sender, System.EventArgs e)
	{
		if (this.verticalBar == null)
		{
			return;
		}
		if (this.isSyncing)
		{
			this.verticalBar.Refresh();
			return;
		}
		VScrollBar vscrollBar = (VScrollBar)sender;
		if (this.verticalBar.Minimum != vscrollBar.Minimum)
		{
			this.verticalBar.Minimum = vscrollBar.Minimum;
		}
		if (this.verticalBar.Maximum != vscrollBar.Maximum)
		{
			this.verticalBar.Maximum = vscrollBar.Maximum;
		}
		if (this.verticalBar.LargeChange != vscrollBar.LargeChange)
		{
			this.verticalBar.LargeChange = vscrollBar.LargeChange;
		}
		this.isSyncing = true;
		if (this.verticalBar.Value != vscrollBar.Value)
		{
			this.verticalBar.Value = vscrollBar.Value;
			this.verticalBar.Refresh();
		}
		this.isSyncing = false;
	}

	/// <summary>
	/// Lowers the overlay's minimum height to the native bar's height first, so the Height
	/// assignment below can take, then fills the native bar.
	/// </summary>
	private void NativeHScrollBar_Resize(object sender, System.EventArgs e)
	{
		NHScrollBar nhscrollBar = this.horizontalBar;
		System.Windows.Forms.Control control = (nhscrollBar != null) ? nhscrollBar.Parent : null;
		if (control != null)
		{
			if (this.horizontalBar.MinimumSize.Height > control.Height)
			{
				this.horizontalBar.MinimumSize = new System.Drawing.Size(this.horizontalBar.MinimumSize.Width, control.Height);
			}
			this.horizontalBar.Width = control.Width;
			this.horizontalBar.Height = control.Height;
		}
	}

	/// <summary>
	/// Horizontal counterpart of VerticalBar_ValueChanged, except the native bar is always updated
	/// and the event type is chosen after that write, comparing the new native value with the one
	/// kept before it.
	/// </summary>
	private void HorizontalBar_ValueChanged(object sender, ScrollBarEventArgs e)
	{
		try
		{
			if (this.isSyncing)
			{
				return;
			}
			HScrollBar hscrollBar = (HScrollBar)this.horizontalBar.Parent;
			if (this.horizontalBar.Minimum != hscrollBar.Minimum)
			{
				this.horizontalBar.Minimum = hscrollBar.Minimum;
			}
			if (this.horizontalBar.Maximum != hscrollBar.Maximum)
			{
				this.horizontalBar.Maximum = hscrollBar.Maximum;
			}
			if (this.horizontalBar.LargeChange != hscrollBar.LargeChange)
			{
				this.horizontalBar.LargeChange = hscrollBar.LargeChange;
			}
			this.isSyncing = true;
			int value = hscrollBar.Value;

			hscrollBar.Value = this.horizontalBar.Value;
			hscrollBar.AutoScrollOffset = new System.Drawing.Point(0, hscrollBar.Value * hscrollBar.Width / hscrollBar.Maximum);

			this.isSyncing = false;
			if (this.hScrolledMethod != null)
			{
				ScrollEventType type = ScrollEventType.ThumbTrack;
				ScrollOrientation scrollOrientation = ScrollOrientation.HorizontalScroll;
				if (hscrollBar.Value == hscrollBar.Minimum)
				{
					type = ScrollEventType.First;
				}
				else if (hscrollBar.Value == hscrollBar.Maximum)
				{
					type = ScrollEventType.Last;
				}
				else
				{
					NScrollBarButton nscrollBarButton = (NScrollBarButton)AppHelpers.InvokeNonPublicMethod(typeof(NScrollBar), this.horizontalBar, "GetCapture", new object[0], false, null);
					if (nscrollBarButton != null)
					{
						if (nscrollBarButton.IsThumb)
						{
							type = ScrollEventType.ThumbTrack;
						}
						else if (nscrollBarButton.Direction == Nevron.UI.Direction.Up)
						{
							type = ScrollEventType.SmallDecrement;
						}
						else if (nscrollBarButton.Direction == Nevron.UI.Direction.Down)
						{
							type = ScrollEventType.SmallIncrement;
						}
					}
					else if (hscrollBar.Value > value)
					{
						type = ScrollEventType.LargeIncrement;
					}
					else
					{
						type = ScrollEventType.LargeDecrement;
					}
				}
				ScrollEventArgs scrollEventArgs = new ScrollEventArgs(type, value, hscrollBar.Value, scrollOrientation);
				hScrolledMethod.Invoke(this, new object[]
				{
					hscrollBar,
					scrollEventArgs
				});
			}
		}
		catch (System.Exception ex)
		{
			System.Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Horizontal counterpart of NativeVScrollBar_ValueChanged, with the same isSyncing handling.
	/// </summary>
	private void NativeHScrollBar_ValueChanged(object sender, System.EventArgs e)
	{
		if (this.horizontalBar == null)
		{
			return;
		}
		if (this.isSyncing)
		{
			this.horizontalBar.Refresh();
			return;
		}
		HScrollBar hscrollBar = (HScrollBar)sender;
		if (this.horizontalBar.Minimum != hscrollBar.Minimum)
		{
			this.horizontalBar.Minimum = hscrollBar.Minimum;
		}
		if (this.horizontalBar.Maximum != hscrollBar.Maximum)
		{
			this.horizontalBar.Maximum = hscrollBar.Maximum;
		}
		if (this.horizontalBar.LargeChange != hscrollBar.LargeChange)
		{
			this.horizontalBar.LargeChange = hscrollBar.LargeChange;
		}
		this.isSyncing = true;
		if (this.horizontalBar.Value != hscrollBar.Value)
		{
			this.horizontalBar.Value = hscrollBar.Value;
			this.horizontalBar.Refresh();
		}
		this.isSyncing = false;
	}

	protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
	{
		// The row template is raised before the base handler runs, then the overlays are resynced
		// for the new row count.
		ScrollableDataGridView.ApplyMinimumRowHeight(this);
		base.OnRowsAdded(e);
		SyncScrollBars();
	}

	/// <summary>
	/// Raises the template row height to at least LayoutHelpers.ButtonHeight; lower heights are
	/// replaced and any exception is ignored.
	/// </summary>
	internal static void ApplyMinimumRowHeight(DataGridView grid)
	{
		try
		{
			if (grid.RowTemplate.Height < LayoutHelpers.ButtonHeight)
			{
				grid.RowTemplate.Height = LayoutHelpers.ButtonHeight;
			}
		}
		catch
		{
		}
	}

	protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
	{
		base.OnRowsRemoved(e);
		SyncScrollBars();
	}

	protected override void OnResize(System.EventArgs e)
	{
		base.OnResize(e);
		SyncScrollBars();
	}

	protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
	{
		base.OnColumnWidthChanged(e);
		SyncScrollBars();
	}

	/// <summary>
	/// Clears the suspension and syncs once so changes made while suspended reach the overlays.
	/// </summary>
	internal void ResumeScrollSync()
	{
		this.scrollSyncSuspended = false;
		SyncScrollBars();
	}

	internal void SuspendScrollSync()
	{
		this.scrollSyncSuspended = true;
	}

	/// <summary>
	/// Copies Minimum, Maximum and LargeChange before Value, so Value is set against the current
	/// range; overlays are repainted only when their value changes.
	/// </summary>
	internal void SyncScrollBars()
	{
		if (this.scrollSyncSuspended)
		{
			return;
		}
		VScrollBar vscrollBar = (VScrollBar)this.verticalBar.Parent;
		if (vscrollBar != null)
		{
			if (this.verticalBar.Minimum != vscrollBar.Minimum)
			{
				this.verticalBar.Minimum = vscrollBar.Minimum;
			}
			if (this.verticalBar.Maximum != vscrollBar.Maximum)
			{
				this.verticalBar.Maximum = vscrollBar.Maximum;
			}
			if (this.verticalBar.LargeChange != vscrollBar.LargeChange)
			{
				this.verticalBar.LargeChange = vscrollBar.LargeChange;
			}
			if (this.verticalBar.Value != vscrollBar.Value)
			{
				this.verticalBar.Value = vscrollBar.Value;
				this.verticalBar.Refresh();
			}
		}
		if (this.horizontalBar.Minimum != this.nativeHScrollBar.Minimum)
		{
			this.horizontalBar.Minimum = this.nativeHScrollBar.Minimum;
		}
		if (this.horizontalBar.Maximum != this.nativeHScrollBar.Maximum)
		{
			this.horizontalBar.Maximum = this.nativeHScrollBar.Maximum;
		}
		if (this.horizontalBar.LargeChange != this.nativeHScrollBar.LargeChange)
		{
			this.horizontalBar.LargeChange = this.nativeHScrollBar.LargeChange;
		}
		if (this.horizontalBar.Value != this.nativeHScrollBar.Value)
		{
			this.horizontalBar.Value = this.nativeHScrollBar.Value;
			this.horizontalBar.Refresh();
		}
	}

	/// <summary>
	/// Sets the native Maximum to row count times the first row's height and LargeChange to the
	/// grid height; e.g. 10 rows of 22 with height 150 give Maximum 220 and LargeChange 150 * 220 /
	/// 220 = 150.
	/// </summary>
	internal void UpdateVerticalScrollRange()
	{
		VScrollBar vscrollBar = (VScrollBar)this.verticalBar.Parent;
		if (vscrollBar == null)
		{
			return;
		}
		int num = 0;
		if (base.Rows.Count > 0)
		{
			num = base.Rows.Count * base.Rows[0].Height;
		}
		// With no rows, or a total equal to the current Maximum, the native range is left as it is
		// and only mirrored to the overlay.
		if (num > 0 && num != vscrollBar.Maximum)
		{
			vscrollBar.Maximum = num;
			num = base.Height * vscrollBar.Maximum / num;
			vscrollBar.LargeChange = num;
		}
		if (this.verticalBar.Minimum != vscrollBar.Minimum)
		{
			this.verticalBar.Minimum = vscrollBar.Minimum;
		}
		if (this.verticalBar.Maximum != vscrollBar.Maximum)
		{
			this.verticalBar.Maximum = vscrollBar.Maximum;
		}
		if (this.verticalBar.LargeChange != vscrollBar.LargeChange)
		{
			this.verticalBar.LargeChange = vscrollBar.LargeChange;
		}
		if (this.verticalBar.Value != vscrollBar.Value)
		{
			this.verticalBar.Value = vscrollBar.Value;
			this.verticalBar.Refresh();
		}
	}

	/// <summary>
	/// Lets outside code raise the grid's CellEndEdit processing for a given cell.
	/// </summary>
	internal void EndCellEdit(DataGridViewCellEventArgs e)
	{
		base.OnCellEndEdit(e);
	}

	/// <summary>
	/// Puts the whole grid on the clipboard as tab-separated text: an optional title line, one
	/// header line with CRLF in header text replaced by a space, then one line per row.
	/// </summary>
	internal void CopyGridAsText(string title = null, string nullText = null)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		if (title != null)
		{
			stringBuilder.AppendLine(title);
		}
		object[] array = new object[this.Columns.Count];
		for (int i = 0; i < this.Columns.Count; i++)
		{
			array[i] = this.Columns[i].HeaderText.Replace("\r\n", " ");
		}
		stringBuilder.AppendLine(string.Join("\t", array));
		for (int j = 0; j < this.Rows.Count; j++)
		{
			for (int k = 0; k < this.Columns.Count; k++)
			{
				array[k] = this.Rows[j].Cells[k].Value;
				// Null and DBNull cells become nullText only when nullText is given; otherwise
				// string.Join renders them as empty text.
				if (nullText != null && (array[k] == null || (array[k] is System.DBNull)))
				{
					array[k] = nullText;
				}
			}
			stringBuilder.AppendLine(string.Join("\t", array));
		}
		System.Windows.Forms.Clipboard.SetText(stringBuilder.ToString());
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// Uses the grid's own selection copy, with or without header text, and optionally puts a title
	/// line first; errors are swallowed.
	/// </summary>
	internal void CopySelectionToClipboard(bool includeHeaders = true, string title = null)
	{
		DataGridViewClipboardCopyMode clipboardCopyMode = this.ClipboardCopyMode;
		try
		{
			if (includeHeaders)
			{
				this.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
			}
			else
			{
				this.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			}
			System.Windows.Forms.DataObject clipboardContent = this.GetClipboardContent();
			if (clipboardContent != null)
			{
				if (title != null)
				{
					System.Windows.Forms.Clipboard.SetText(title + "\r\n" + clipboardContent.GetText());
				}
				else
				{
					System.Windows.Forms.Clipboard.SetText(clipboardContent.GetText());
				}
			}
		}
		catch
		{
		}
		finally
		{
			// The caller's copy mode is restored even when copying fails.
			this.ClipboardCopyMode = clipboardCopyMode;
		}
	}

	/// <summary>
	/// True only when exactly one whole row is selected; selected cells that do not make up a full
	/// row are not counted.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasSingleSelectedRow()
	{
		System.Windows.Forms.DataGridViewSelectedRowCollection selectedRows = base.SelectedRows;
		return selectedRows != null && selectedRows.Count == 1;
	}

	/// <summary>
	/// True when one or more whole rows are selected.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasSelectedRows()
	{
		System.Windows.Forms.DataGridViewSelectedRowCollection selectedRows = base.SelectedRows;
		return selectedRows != null && selectedRows.Count > 0;
	}
}
