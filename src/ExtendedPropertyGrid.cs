/*
 * Extends the WinForms PropertyGrid by reaching its private parts through reflection: child 0 is
 * used as the description panel and child 2 as the grid view, and that view's scroll bar, dialog
 * button and drop-down button are fetched by property name. Each native part gets a Nevron control
 * laid over it. Clicks, keys, focus loss and scrolling on an overlay are passed to the grid view's
 * non-public handlers with the native control as sender. Scroll range and position are mirrored in
 * both directions, with syncingScroll stopping echoes. A replace button follows the selected row
 * while that row is a computed layer field, and ApplyPalette recolours every added control.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

public class ExtendedPropertyGrid : PropertyGrid
{
	/// <summary>
	/// Shown only while the selected row is a computed layer field; it lives inside gridView, so
	/// its Location uses grid-view coordinates.
	/// </summary>
	private NButton replaceButton;

	/// <summary>
	/// One-shot 50 ms timer: an overlay value change made during mirroring starts it, and the tick
	/// turns it off and moves replaceButton.
	/// </summary>
	private Timer relocateTimer;

	private Control gridView;

	private Type gridViewType;

	private VScrollBar gridScrollBar;

	/// <summary>
	/// Child of gridScrollBar. Its Maximum is kept at the native Maximum plus one, and its Minimum,
	/// LargeChange and Value match the native bar's.
	/// </summary>
	private MinThumbScrollBar overlayScrollBar;

	private MethodInfo onScrollMethod;

	/// <summary>
	/// True only while GridScrollBar_ValueChanged pushes the native value onto the overlay, so the
	/// overlay's handler does not scroll the grid back.
	/// </summary>
	private bool syncingScroll;

	private NButton dropDownOverlay;

	private Button dropDownButton;

	private NButton dialogOverlay;

	private Button dialogButton;

	private MethodInfo onBtnClickMethod;

	private MethodInfo onBtnKeyDownMethod;

	private MethodInfo onChildLostFocusMethod;

	private Control docComment;

	/// <summary>
	/// Holds the line inside the description panel and the four border lines, so ApplyPalette can
	/// recolour all of them.
	/// </summary>
	private List<SeparatorLine> separators;

	private Label titleLabel;

	internal Label GetTitleLabel()
	{
		return titleLabel;
	}

	public ExtendedPropertyGrid()
	{
		// Child 0 is the description panel; its first separator docks to its top edge.
		Control control = base.Controls[0];
		docComment = control;
		SeparatorLine line = new SeparatorLine
		{
			Dock = DockStyle.Top
		};
		line.Direction = ToggleState.Value0;
		line.LineStyle = DashStyle.Solid;
		SeparatorLine item = line;
		docComment.Controls.Add(item);
		separators = new List<SeparatorLine>
		{
			item
		};
		object titleField = AppHelpers.GetPrivateFieldValue(control, "m_labelTitle", control.GetType());
		if (titleField != null && titleField is Label)
		{
			titleLabel = (Label)titleField;
			// With mnemonics on, an ampersand in the title marks an access key rather than showing
			// as text.
			titleLabel.UseMnemonic = true;
		}
		// Child 2 is the grid view; the rest of the constructor works only through it and its
		// runtime type.
		control = base.Controls[2];
		gridView = control;
		if (control != null)
		{
			gridViewType = control.GetType();
			titleField = AppHelpers.GetPrivatePropertyValue(control, "ScrollBar", gridViewType);
			if (titleField != null && titleField is VScrollBar)
			{
				onScrollMethod = gridViewType.GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic);
				gridScrollBar = (VScrollBar)titleField;
				// The overlay is a child of the native bar at its origin and is not docked;
				// GridScrollBar_Resize sizes it to cover the bar.
				MinThumbScrollBar overlay = new MinThumbScrollBar();
				gridScrollBar.Controls.Add(overlay);
				overlay.Dock = DockStyle.None;
				overlay.BringToFront();
				overlay.Location = new Point(0, 0);
				gridScrollBar.ValueChanged += GridScrollBar_ValueChanged;
				gridScrollBar.Resize += GridScrollBar_Resize;
				overlayScrollBar = overlay;
				overlayScrollBar.ValueChanged += OverlayScrollBar_ValueChanged;
			}
			titleField = AppHelpers.GetPrivatePropertyValue(gridView, "DialogButton", gridViewType);
			if (titleField != null && titleField is Button)
			{
				dialogButton = (Button)titleField;
				// The overlay fills the native "..." button, so clicks land on it; its handlers
				// forward them to the grid view's own button handlers.
				dialogOverlay = new NButton();
				dialogButton.Controls.Add(dialogOverlay);
				dialogOverlay.Dock = DockStyle.Fill;
				dialogOverlay.Text = "...";
				dialogOverlay.Click += DialogOverlay_Click;
				dialogOverlay.KeyDown += DialogOverlay_KeyDown;
				dialogOverlay.LostFocus += DialogOverlay_LostFocus;
				// Any of these lookups can return null; each overlay handler then returns without
				// acting.
				onBtnClickMethod = gridViewType.GetMethod("OnBtnClick", BindingFlags.Instance | BindingFlags.NonPublic);
				onBtnKeyDownMethod = gridViewType.GetMethod("OnBtnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
				onChildLostFocusMethod = gridViewType.GetMethod("OnChildLostFocus", BindingFlags.Instance | BindingFlags.NonPublic);
			}
			titleField = AppHelpers.GetPrivatePropertyValue(gridView, "DropDownButton", gridViewType);
			if (titleField != null && titleField is Button)
			{
				dropDownButton = (Button)titleField;
				// The drop-down overlay shares onBtnClickMethod and onChildLostFocusMethod with
				// the dialog overlay; the sender passed tells the grid view which button acted.
				dropDownOverlay = new ArrowButton2();
				dropDownButton.Controls.Add(dropDownOverlay);
				dropDownOverlay.Dock = DockStyle.Fill;
				dropDownOverlay.Click += DropDownOverlay_Click;
				dropDownOverlay.LostFocus += DropDownOverlay_LostFocus;
			}
			if (AppHelpers.ScalingEnabled)
			{
				// With scaling on, the grid view's cached row height is overwritten so rows match
				// the button height used elsewhere.
				AppHelpers.SetPrivateFieldValue(gridView, "cachedRowHeight", gridViewType, LayoutHelpers.ButtonHeight);
			}
		}
		// Sized like the native dialog button, or empty when none was found.
		replaceButton = new HighlightableButton
		{
			Text = null,
			Size = dialogButton?.Size ?? Size.Empty
		};
		// Subscribed before the first UpdateReplaceButtonImage call, so any later resize picks a
		// new image.
		replaceButton.SizeChanged += ReplaceButton_SizeChanged;
		UpdateReplaceButtonImage();
		replaceButton.ImageAlign = ContentAlignment.MiddleCenter;
		replaceButton.Click += ReplaceButton_Click;
		gridView.Controls.Add(replaceButton);
		replaceButton.BringToFront();
		replaceButton.Visible = false;
		relocateTimer = new Timer
		{
			Interval = 50,
			Enabled = false
		};
		relocateTimer.Tick += RelocateTimer_Tick;
		gridView.SizeChanged += GridView_SizeChanged;
		SelectedObjectsChanged += ExtendedPropertyGrid_SelectedObjectsChanged;
		SelectedGridItemChanged += ExtendedPropertyGrid_SelectedGridItemChanged;
		AddBorderLines(this);
		// Brought to the front so the lines draw over docked siblings instead of being covered by
		// them.
		for (int i = 0; i < separators.Count; i++)
		{
			separators[i].BringToFront();
		}
		ApplyPalette();
	}

	private void ReplaceButton_SizeChanged(object sender, EventArgs e)
	{
		UpdateReplaceButtonImage();
	}

	private void UpdateReplaceButtonImage()
	{
		try
		{
			// The icon edge is the button's shorter side, at least 16; a 24x22 button gives 22,
			// which falls in the "> 20" tier.
			int iconSize = Math.Min(replaceButton.Width, replaceButton.Height);
			iconSize = Math.Max(iconSize, 16);
			Bitmap bitmap;
			if (iconSize > 40)
			{
				bitmap = PCSWMM.Properties.Resources._32_replace;
			}
			else if (iconSize > 30)
			{
				bitmap = PCSWMM.Properties.Resources.expr24;
			}
			else if (iconSize > 20)
			{
				bitmap = PCSWMM.Properties.Resources._16_replace;
			}
			else
			{
				bitmap = PCSWMM.Properties.Resources.expr8;
			}
			// The chosen image is centred on a square canvas of the icon size: a 16-pixel image on
			// a 22-pixel canvas is offset (22 - 16) / 2 = 3; a larger image gets a negative offset
			// and its edges are cut off.
			Bitmap bitmap2 = new Bitmap(iconSize, iconSize);
			Graphics.FromImage(bitmap2).DrawImage(bitmap, new Rectangle((iconSize - bitmap.Width) / 2, (iconSize - bitmap.Height) / 2, bitmap.Width, bitmap.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
			replaceButton.Image = bitmap2;
			replaceButton.ButtonProperties.ImageSize = new Size(bitmap2.Width, bitmap2.Height);
		}
		catch
		{
		}
	}

	private void GridView_SizeChanged(object sender, EventArgs e)
	{
		// A docked control is placed by its parent's layout: resizing it here only makes that layout
		// size it back, which raises this event again without end.
		if (gridView.Dock != DockStyle.None)
		{
			return;
		}
		// If the grid view ends above the description panel, it is stretched to one pixel past the
		// panel's top edge so that no gap shows.
		if (gridView.Bounds.Bottom < docComment.Location.Y)
		{
			gridView.Height = docComment.Location.Y - gridView.Location.Y + 1;
		}
		// The view is moved left by the outline icon size plus 6 (20 if the method is absent) and
		// widened by the same amount, so its left margin is hidden. With a width of 300 and an
		// icon size of 10, it moves to -16 and becomes 316 wide. That is wider than the grid, so
		// the next SizeChanged skips this step.
		if (gridView.Width <= base.Width)
		{
			int iconSize = 20;
			MethodInfo method = gridView.GetType().GetMethod("GetOutlineIconSize", BindingFlags.Instance | BindingFlags.Public);
			if (method != null)
			{
				iconSize = (int)method.Invoke(gridView, null) + 6;
			}
			gridView.Location = new Point(-iconSize, 0);
			gridView.Width = base.Width + iconSize;
		}
	}

	private void HandleDividerMouseMove(MouseEventArgs e)
	{
		int dividerY = (int)AppHelpers.GetPrivateFieldValue(this, "dividerMoveY", typeof(PropertyGrid));
		if (dividerY == -1)
		{
			if (GetDividerControlAt(e.Y) != null)
			{
				base.Cursor = Cursors.HSplit;
				return;
			}
			base.Cursor = null;
			return;
		}
		int newY = ClampDividerY(e.Y);
		if (newY != dividerY)
		{
			InvertDividerLine(dividerY);
			dividerY = newY;
			InvertDividerLine(dividerY);
			AppHelpers.SetPrivateFieldValue(this, "dividerMoveY", typeof(PropertyGrid), dividerY);
		}
		base.OnMouseMove(e);
	}

	private void InvertDividerLine(int dividerY)
	{
		if (dividerY != -1)
		{
			Rectangle bounds = gridView.Bounds;
			bounds.Y = dividerY - 3;
			bounds.Height = 2;
			if (bounds.X < 0)
			{
				bounds.Width += bounds.X;
				bounds.X = 0;
			}
			DrawReversibleRectangle(this, bounds);
		}
	}

	private void DrawReversibleRectangle(ExtendedPropertyGrid grid, Rectangle bounds)
	{
		Rectangle rectangle = grid.RectangleToScreen(bounds);
		if (rectangle.Width < rectangle.Height)
		{
			for (int i = 0; i < rectangle.Width; i++)
			{
				ControlPaint.DrawReversibleLine(new Point(rectangle.X + i, rectangle.Y), new Point(rectangle.X + i, rectangle.Y + rectangle.Height), grid.BackColor);
			}
			return;
		}
		for (int j = 0; j < rectangle.Height; j++)
		{
			ControlPaint.DrawReversibleLine(new Point(rectangle.X, rectangle.Y + j), new Point(rectangle.X + rectangle.Width, rectangle.Y + j), grid.BackColor);
		}
	}

	private int ClampDividerY(int mouseY)
	{
		Rectangle bounds = docComment.Bounds;
		int num = mouseY;
		return Math.Min(bounds.Y + bounds.Height - 15, num);
	}

	private Control GetDividerControlAt(int mouseY)
	{
		int num = -1;
		if (docComment.Visible)
		{
			Point location = docComment.Location;
			if (mouseY >= location.Y - 3 && mouseY <= location.Y + 2)
			{
				return docComment;
			}
			if (num == -1)
			{
				num = 1;
			}
		}
		if (num != -1)
		{
			int y = gridView.Location.Y;
			if (Math.Abs(y + gridView.Size.Height - mouseY) <= 1 && mouseY > y)
			{
				switch (num)
				{
				case 1:
					return docComment;
				case 0:
					return null;
				}
			}
		}
		return null;
	}

	private void ReplaceButton_Click(object sender, EventArgs e)
	{
		ApplyFieldSelection();
	}

	internal void ApplyFieldSelection()
	{
		try
		{
			// With no selected row there is nothing to replace.
			if (base.SelectedGridItem == null)
			{
				return;
			}
			FormMain formMain = AppContext.MainForm;
			// The cast throws if the current layer is not a vector layer; the catch below shows
			// that as an error dialog.
			TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.GetCurrentLayer();
			PCSWMM.CustomProperty.LayerFieldDescriptor descriptor = base.SelectedGridItem.PropertyDescriptor as PCSWMM.CustomProperty.LayerFieldDescriptor;
			PCSWMM.LyrProp.TField tField = null;
			if (descriptor != null)
			{
				string fieldName = descriptor.GetItem().GetKey();
				tField = PCSWMM.LyrProp.TField.FindField(layer, fieldName);
				// For the Name field of a known layer under the SWMM engine, no field is passed,
				// the same as for a row that is not a layer field.
				if (formMain.IsSwmmEngine() && formMain.IsKnownLayerName(layer.Name) && AppHelpers.EqualsIgnoreCaseTrimmed(fieldName, "Name"))
				{
					tField = null;
				}
			}
			formMain.ReplaceFieldValues(layer, tField, null);
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void ExtendedPropertyGrid_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
	{
		// flag is set only once the button has been placed; the finally block uses it so the
		// button is hidden whenever the row is not a computed field or an exception occurs.
		bool flag = false;
		try
		{
			// Runs on every selection change; AttachUIServices returns early when the first
			// computed item already has a PropertyValueUIService.
			AttachUIServices();
			GridItem newSelection = e.NewSelection;
			if (newSelection == null)
			{
				return;
			}
			if (newSelection.PropertyDescriptor is PCSWMM.CustomProperty.LayerFieldDescriptor && ((PCSWMM.CustomProperty.LayerFieldDescriptor)newSelection.PropertyDescriptor).GetItem().isComputed)
			{
				replaceButton.Location = GetReplaceButtonLocation();
				flag = true;
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			if (flag)
			{
				if (!replaceButton.Visible)
				{
					replaceButton.Visible = true;
				}
				replaceButton.BringToFront();
			}
			else if (replaceButton.Visible)
			{
				replaceButton.Visible = false;
			}
		}
	}

	private Point GetReplaceButtonLocation()
	{
		// The button sits against the right edge, left of a visible scroll bar. With a client
		// width of 320, a 17-pixel bar and a 20-pixel button, x = 320 - 1 - 17 - 20 = 282.
		int x = gridView.ClientSize.Width - 1;
		if (gridScrollBar != null && gridScrollBar.Visible)
		{
			x -= gridScrollBar.Width;
		}
		x -= replaceButton.Width;
		Type type = gridView.GetType();
		// The row top comes from the grid view's non-public GetRectangle for its selectedRow
		// field.
		int selectedRow = (int)AppHelpers.GetPrivateFieldValue(gridView, "selectedRow", type);
		Rectangle rectangle = (Rectangle)AppHelpers.InvokeNonPublicMethod(type, gridView, "GetRectangle", new object[]
		{
			selectedRow,
			2
		}, false, null);
		return new Point(x, rectangle.Y);
	}

	internal void AttachUIServices()
	{
		// Only computed layer-field rows are returned, and an empty list or a non-vector current
		// layer ends the method.
		List<GridItem> items = GetFieldGridItems();
		if (items == null || items.Count == 0)
		{
			return;
		}
		TatukGIS.NDK.TGIS_LayerVector layer = null;
		if (AppContext.MainForm.GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector)
		{
			layer = (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.GetCurrentLayer();
		}
		if (layer == null)
		{
			return;
		}
		GridItem gridItem = items[0];
		Type type = gridItem.GetType();
		// If the first item already has a PropertyValueUIService, all items are taken as already
		// set up.
		if (AppHelpers.GetPrivatePropertyValue(gridItem, "PropertyValueUIService", type) != null)
		{
			return;
		}
		for (int i = 0; i < items.Count; i++)
		{
			gridItem = items[i];
			if (gridItem.PropertyDescriptor is PCSWMM.CustomProperty.LayerFieldDescriptor)
			{
				PCSWMM.CustomProperty.LayerFieldDescriptor descriptor = (PCSWMM.CustomProperty.LayerFieldDescriptor)gridItem.PropertyDescriptor;
				if (AppHelpers.GetPrivatePropertyValue(gridItem, "PropertyValueUIService", type) != null)
				{
					continue;
				}
				// An item whose key matches no field on the layer gets no editor service.
				PCSWMM.LyrProp.TField tField = PCSWMM.LyrProp.TField.FindField(layer, descriptor.GetItem().GetKey());
				if (tField != null)
				{
					FieldEditorService instance = new FieldEditorService(tField);
					AppHelpers.SetPrivateFieldValue(gridItem, "", type, instance);
				}
			}
		}
	}

	private List<GridItem> GetFieldGridItems()
	{
		// Every path returns this list and never null; after an error it holds the items gathered
		// before the failure.
		List<GridItem> items = new List<GridItem>();
		try
		{
			GridItemCollection gridItemCollection = null;
			if (gridView == null)
			{
				return items;
			}
			// allGridEntries is the grid view's private collection of every entry, including rows
			// inside collapsed categories.
			object entries = AppHelpers.GetPrivateFieldValue(gridView, "allGridEntries", gridView.GetType());
			if (entries != null && entries is GridItemCollection)
			{
				gridItemCollection = (GridItemCollection)entries;
			}
			if (gridItemCollection == null)
			{
				return items;
			}
			foreach (GridItem item in gridItemCollection)
			{
				if (item.PropertyDescriptor is PCSWMM.CustomProperty.LayerFieldDescriptor && ((PCSWMM.CustomProperty.LayerFieldDescriptor)item.PropertyDescriptor).GetItem().isComputed)
				{
					items.Add(item);
				}
			}
		}
		catch (Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		return items;
	}

	private void DropDownOverlay_LostFocus(object sender, EventArgs e)
	{
		// The four overlay handlers below pass the native button, not the overlay, as sender, so
		// the grid view treats the event as coming from its own child; exceptions are only written
		// to the console.
		try
		{
			if (dropDownButton != null && dropDownOverlay != null)
			{
				if (onChildLostFocusMethod == null)
				{
					return;
				}
				onChildLostFocusMethod.Invoke(gridView, new object[2]
				{
					dropDownButton,
					e
				});
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void DropDownOverlay_Click(object sender, EventArgs e)
	{
		try
		{
			if (dropDownButton != null && dropDownOverlay != null)
			{
				if (onBtnClickMethod == null)
				{
					return;
				}
				onBtnClickMethod.Invoke(gridView, new object[2]
				{
					dropDownButton,
					e
				});
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void DialogOverlay_LostFocus(object sender, EventArgs e)
	{
		try
		{
			if (dialogButton != null && dialogOverlay != null)
			{
				if (onChildLostFocusMethod == null)
				{
					return;
				}
				onChildLostFocusMethod.Invoke(gridView, new object[2]
				{
					dialogButton,
					e
				});
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void DialogOverlay_KeyDown(object sender, KeyEventArgs e)
	{
		try
		{
			if (dialogButton != null && dialogOverlay != null)
			{
				if (onBtnKeyDownMethod == null)
				{
					return;
				}
				onBtnKeyDownMethod.Invoke(gridView, new object[2]
				{
					dialogButton,
					e
				});
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void DialogOverlay_Click(object sender, EventArgs e)
	{
		try
		{
			if (dialogButton != null && dialogOverlay != null)
			{
				if (onBtnClickMethod == null)
				{
					return;
				}
				onBtnClickMethod.Invoke(gridView, new object[2]
				{
					dialogButton,
					e
				});
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void ExtendedPropertyGrid_SelectedObjectsChanged(object sender, EventArgs e)
	{
		// The new object may have no computed field, so the button stays hidden until a row is
		// selected.
		replaceButton.Visible = false;
		// Mono's PropertyGrid.Refresh sets SelectedObjects again, which would raise this event anew.
		SelectedObjectsChanged -= ExtendedPropertyGrid_SelectedObjectsChanged;
		Refresh();
		SelectedObjectsChanged += ExtendedPropertyGrid_SelectedObjectsChanged;
		// After Refresh the native range may have changed, so the overlay copies it; the Maximum
		// stays one above the native value.
		if (gridScrollBar != null && overlayScrollBar != null)
		{
			if (overlayScrollBar.Minimum != gridScrollBar.Minimum)
			{
				overlayScrollBar.Minimum = gridScrollBar.Minimum;
			}
			if (overlayScrollBar.Maximum != gridScrollBar.Maximum + 1)
			{
				overlayScrollBar.Maximum = gridScrollBar.Maximum + 1;
			}
			if (overlayScrollBar.LargeChange != gridScrollBar.LargeChange)
			{
				overlayScrollBar.LargeChange = gridScrollBar.LargeChange;
			}
			if (overlayScrollBar.Value != gridScrollBar.Value)
			{
				overlayScrollBar.Value = gridScrollBar.Value;
			}
		}
	}

	internal void SyncScrollBarState()
	{
		// Refreshes, then copies the native scroll state onto the overlay the same way as after a
		// change of selected objects.
		Refresh();
		if (gridScrollBar != null && overlayScrollBar != null)
		{
			if (overlayScrollBar.Minimum != gridScrollBar.Minimum)
			{
				overlayScrollBar.Minimum = gridScrollBar.Minimum;
			}
			if (overlayScrollBar.Maximum != gridScrollBar.Maximum + 1)
			{
				overlayScrollBar.Maximum = gridScrollBar.Maximum + 1;
			}
			if (overlayScrollBar.LargeChange != gridScrollBar.LargeChange)
			{
				overlayScrollBar.LargeChange = gridScrollBar.LargeChange;
			}
			if (overlayScrollBar.Value != gridScrollBar.Value)
			{
				overlayScrollBar.Value = gridScrollBar.Value;
			}
		}
	}

	private void GridScrollBar_Resize(object sender, EventArgs e)
	{
		// Overlay.Parent is null until the overlay has been added to the native bar.
		if (overlayScrollBar != null && overlayScrollBar.Parent != null)
		{
			if (overlayScrollBar.Minimum != gridScrollBar.Minimum)
			{
				overlayScrollBar.Minimum = gridScrollBar.Minimum;
			}
			if (overlayScrollBar.Maximum != gridScrollBar.Maximum + 1)
			{
				overlayScrollBar.Maximum = gridScrollBar.Maximum + 1;
			}
			if (overlayScrollBar.LargeChange != gridScrollBar.LargeChange)
			{
				overlayScrollBar.LargeChange = gridScrollBar.LargeChange;
			}
			overlayScrollBar.Width = overlayScrollBar.Parent.Width;
			overlayScrollBar.Height = overlayScrollBar.Parent.Height;
			// If the overlay would pass the grid's right edge, it is cut to fit. With a grid width
			// of 400, a bar at x = 383 and an overlay width of 20, 403 > 400, so the width becomes
			// 400 - 0 - 383 = 17.
			if (overlayScrollBar.Bounds.Right + gridScrollBar.Location.X > base.Width)
			{
				int width = overlayScrollBar.Width = base.Width - overlayScrollBar.Location.X - gridScrollBar.Location.X;
				// MinimumSize is lowered first, since a larger minimum would stop the width from
				// shrinking.
				if (overlayScrollBar.MinimumSize.Width > width)
				{
					overlayScrollBar.MinimumSize = new Size(width, overlayScrollBar.MinimumSize.Height);
				}
				overlayScrollBar.Width = width;
			}
		}
	}

	private void RelocateTimer_Tick(object sender, EventArgs e)
	{
		relocateTimer.Enabled = false;
		if (replaceButton != null && replaceButton.Visible)
		{
			replaceButton.Location = GetReplaceButtonLocation();
		}
	}

	private void OverlayScrollBar_ValueChanged(object sender, ScrollBarEventArgs e)
	{
		try
		{
			// This change came from mirroring the native bar, so the grid view has already
			// scrolled; only the button's later move is scheduled.
			if (syncingScroll)
			{
				if (!relocateTimer.Enabled)
				{
					relocateTimer.Enabled = true;
				}
				return;
			}
			VScrollBar vScrollBar = (VScrollBar)overlayScrollBar.Parent;
			if (overlayScrollBar.Minimum != vScrollBar.Minimum)
			{
				overlayScrollBar.Minimum = vScrollBar.Minimum;
			}
			if (overlayScrollBar.Maximum != vScrollBar.Maximum + 1)
			{
				overlayScrollBar.Maximum = vScrollBar.Maximum + 1;
			}
			if (overlayScrollBar.LargeChange != vScrollBar.LargeChange)
			{
				overlayScrollBar.LargeChange = vScrollBar.LargeChange;
			}
			// The scroll type comes from the new position. At Minimum it is First and at Maximum
			// it is Last. Otherwise the overlay's captured button decides: the thumb gives
			// ThumbTrack, the Left arrow SmallDecrement and the Right arrow SmallIncrement, and
			// any other captured button leaves ThumbTrack. With no capture, a click on the track
			// gives LargeIncrement or LargeDecrement, found by comparing against the native value.
			ScrollEventType type = ScrollEventType.ThumbTrack;
			if (overlayScrollBar.Value == overlayScrollBar.Minimum)
			{
				type = ScrollEventType.First;
			}
			else if (overlayScrollBar.Value == overlayScrollBar.Maximum)
			{
				type = ScrollEventType.Last;
			}
			else
			{
				NScrollBarButton nScrollBarButton = (NScrollBarButton)AppHelpers.InvokeNonPublicMethod(typeof(NScrollBar), overlayScrollBar, "GetCapture", new object[0], false, null);
				if (nScrollBarButton != null)
				{
					if (nScrollBarButton.IsThumb)
					{
						type = ScrollEventType.ThumbTrack;
					}
					else if (nScrollBarButton.Direction == Direction.Left)
					{
						type = ScrollEventType.SmallDecrement;
					}
					else if (nScrollBarButton.Direction == Direction.Right)
					{
						type = ScrollEventType.SmallIncrement;
					}
				}
				else if (overlayScrollBar.Value > vScrollBar.Value)
				{
					type = ScrollEventType.LargeIncrement;
				}
				else
				{
					type = ScrollEventType.LargeDecrement;
				}
			}
			int oldValue = e.OldValue;
			int value = overlayScrollBar.Value;
			if (onScrollMethod == null)
			{
				return;
			}
			ScrollEventArgs scrollEventArgs = new ScrollEventArgs(type, oldValue, value, ScrollOrientation.VerticalScroll);
			// The grid view's OnScroll is invoked as if the native bar had scrolled; the overlay
			// is then repainted and the replace button moved to the row's new position.
			onScrollMethod.Invoke(gridView, new object[2]
			{
				vScrollBar,
				scrollEventArgs
			});
			overlayScrollBar.Refresh();
			if (replaceButton != null && replaceButton.Visible)
			{
				replaceButton.Location = GetReplaceButtonLocation();
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	internal void ApplyPalette()
	{
		CategoryForeColor = NUIManager.Palette.WindowText;
		// The default scheme gets light grey grid lines, and other schemes use the palette's
		// control colour.
		if (AppHelpers.IsDefaultColorScheme())
		{
			LineColor = Color.LightGray;
		}
		else
		{
			LineColor = NUIManager.Palette.Control;
		}
		FormMain formMain = AppContext.MainForm;
		if (formMain != null)
		{
			// Falls back to the palette colour when no main form exists yet.
			ViewBackColor = formMain.color_3;
		}
		else
		{
			ViewBackColor = NUIManager.Palette.Control;
		}
		if (overlayScrollBar != null)
		{
			NUIManager.ApplyPalette(overlayScrollBar);
		}
		if (dialogOverlay != null)
		{
			NUIManager.ApplyPalette(dialogOverlay);
		}
		if (dropDownOverlay != null)
		{
			NUIManager.ApplyPalette(dropDownOverlay);
		}
		if (replaceButton != null)
		{
			NUIManager.ApplyPalette(replaceButton);
		}
		for (int i = 0; i < separators.Count; i++)
		{
			separators[i].LineColor = NUIManager.Palette.ControlBorder;
		}
	}

	private void GridScrollBar_ValueChanged(object sender, EventArgs e)
	{
		if (overlayScrollBar == null)
		{
			return;
		}
		// When the mirror flag is already set, the overlay is only repainted.
		if (syncingScroll)
		{
			overlayScrollBar.Refresh();
			return;
		}
		VScrollBar vScrollBar = (VScrollBar)sender;
		if (overlayScrollBar.Minimum != vScrollBar.Minimum)
		{
			overlayScrollBar.Minimum = vScrollBar.Minimum;
		}
		if (overlayScrollBar.Maximum != vScrollBar.Maximum + 1)
		{
			overlayScrollBar.Maximum = vScrollBar.Maximum + 1;
		}
		if (overlayScrollBar.LargeChange != vScrollBar.LargeChange)
		{
			overlayScrollBar.LargeChange = vScrollBar.LargeChange;
		}
		// The flag is held while the overlay value is set, so OverlayScrollBar_ValueChanged only
		// starts the timer and does not call OnScroll, which would move the native bar again.
		syncingScroll = true;
		if (overlayScrollBar.Value != vScrollBar.Value)
		{
			overlayScrollBar.Value = vScrollBar.Value;
			overlayScrollBar.Refresh();
		}
		syncingScroll = false;
	}

	private void AddBorderLines(Control target)
	{
		// One 1-pixel line is docked to each edge of the target; the top and bottom lines share
		// one Direction and the left and right lines the other, and each is added to separators
		// for palette updates.
		SeparatorLine line = new SeparatorLine
		{
			Dock = DockStyle.Top,
			Height = 1
		};
		line.Direction = ToggleState.Value0;
		line.LineStyle = DashStyle.Solid;
		SeparatorLine separator = line;
		target.Controls.Add(separator);
		separators.Add(separator);
		line = new SeparatorLine
		{
			Dock = DockStyle.Bottom,
			Height = 1
		};
		line.Direction = ToggleState.Value0;
		line.LineStyle = DashStyle.Solid;
		separator = line;
		target.Controls.Add(separator);
		separators.Add(separator);
		line = new SeparatorLine
		{
			Dock = DockStyle.Left,
			Width = 1
		};
		line.Direction = ToggleState.Value1;
		line.LineStyle = DashStyle.Solid;
		separator = line;
		target.Controls.Add(separator);
		separators.Add(separator);
		line = new SeparatorLine
		{
			Dock = DockStyle.Right,
			Width = 1
		};
		line.Direction = ToggleState.Value1;
		line.LineStyle = DashStyle.Solid;
		separator = line;
		target.Controls.Add(separator);
		separators.Add(separator);
	}
}
