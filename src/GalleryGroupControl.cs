/*
 * Pairs a caption header with a gallery panel and lays them out as one group card inside a
 * GalleryGroupHost, which it calls to save groups and to start and end drags. The host asks for a
 * size through MeasureSize and then applies one through FitToSize. When the caption is edited, the
 * header calls CommitEdit, which stores the new name in the panel and has the host save all
 * groups. A drag starts in the header, which fills the shared DragInfo and then hands its image to
 * SetDragImage.
 */
using PCSWMM.Properties;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PCSWMM;

internal class GalleryGroupControl : Control, IDraggable
{
	private const int EdgeMargin = 6;

	private GroupHeaderControl header;

	private DraggableGalleryPanel galleryPanel;

	internal Rectangle dragArea;

	private string caption;

	private GalleryGroupHost owner;

	private DragInfo dragInfo;

	private bool isDragging;

	private bool allowDrag;

	public DraggableGalleryPanel GalleryPanel()
	{
		return galleryPanel;
	}

	public GroupHeaderControl HeaderBox()
	{
		return header;
	}

	internal int HeaderHeight()
	{
		return header.Height;
	}

	internal string GetCaption()
	{
		return caption;
	}

	internal void SetCaption(string value)
	{
		caption = value;
	}

	/// <summary>
	/// The handler always comes from the owner's DragManager, and SetDragHandler below stores
	/// nothing.
	/// </summary>
	public virtual IDragHandler DragHandler => owner.DragManager;

	public virtual void SetDragHandler(IDragHandler handler)
	{
	}

	/// <summary>
	/// Created on first access, so the header's BeginDrag and UpdateDragBounds work on the same
	/// instance.
	/// </summary>
	public DragInfo DragInfo
	{
		get
		{
			if (dragInfo == null)
			{
				dragInfo = new DragInfo();
			}
			return dragInfo;
		}
	}

	public virtual Size DragSize => base.Size;

	public bool IsDragging => isDragging;

	public virtual bool AllowDrag
	{
		get
		{
			return allowDrag;
		}
		set
		{
			allowDrag = value;
		}
	}

	/// <summary>
	/// A hidden group reports an empty rectangle; otherwise the owner supplies the bounds.
	/// </summary>
	internal Rectangle GetDragBounds()
	{
		if (base.Visible)
		{
			return owner.GetGroupBounds(this);
		}
		return Rectangle.Empty;
	}

	public virtual bool TryBeginDrag()
	{
		return true;
	}

	public virtual void CancelDrag()
	{
		isDragging = false;
		owner.EndGroupDrag(this);
	}

	/// <summary>
	/// Only a single or other non-double click with the left button counts, and only while dragging
	/// is allowed.
	/// </summary>
	public virtual bool HandleMouseEvent(MouseEventArgs e)
	{
		if (!allowDrag)
		{
			return false;
		}
		if (e.Clicks != 2)
		{
			return e.Button == MouseButtons.Left;
		}
		return false;
	}

	/// <summary>
	/// Only modes Value1, Value2 and Value3 move the drag image; other modes leave it where it is.
	/// </summary>
	public virtual void ResetDrag()
	{
		switch (DragInfo.GetMode())
		{
		case ExportFormat.Value1:
		case ExportFormat.Value2:
		case ExportFormat.Value3:
			UpdateDragBounds();
			break;
		}
	}

	/// <summary>
	/// Keeps the pointer at the same offset inside the image. For example, pointer (300, 200) with
	/// offset (20, 10) puts the image at (280, 190), with its size unchanged.
	/// </summary>
	private void UpdateDragBounds()
	{
		Point p = MousePosition;
		DragInfo info = DragInfo;
		info.SetImageBounds(new Rectangle(p.X - info.GetDragOffset().X, p.Y - info.GetDragOffset().Y, info.GetImageBounds().Width, info.GetImageBounds().Height));
	}

	/// <summary>
	/// The header's own resize handling later replaces the 88 height with one based on its font.
	/// </summary>
	internal GalleryGroupControl(GalleryGroupHost host)
	{
		owner = host;
		base.Size = new Size(188, 188);
		header = new GroupHeaderControl();
		galleryPanel = new DraggableGalleryPanel(host);
		galleryPanel.TabStop = false;
		header.Location = new Point(9, 6);
		header.Size = new Size(base.Width, 88);
		header.TabStop = false;
		base.Controls.Add(header);
		base.Controls.Add(galleryPanel);
	}

	public GalleryGroupControl(GalleryGroupHost host, PackageGalleryItem item)
		: this(host)
	{
		caption = item.GetEntry().GetName();
		GalleryPanel().AddDuplicateItem(item);
	}

	/// <summary>
	/// The header shows the panel's group name after loading, not the name passed in.
	/// </summary>
	internal void LoadItems(string name, System.Collections.Generic.Dictionary<string, int> items)
	{
		caption = name;
		galleryPanel.LoadItems(name, items);
		header.SetText(galleryPanel.GetGroupName());
	}

	/// <summary>
	/// Saves only when the edited text differs from the panel's group name. If saving leaves the
	/// name null, the header is cleared.
	/// </summary>
	internal void CommitEdit()
	{
		string text = header.GetText();
		if (text != galleryPanel.GetGroupName())
		{
			galleryPanel.SaveGroupSettings(text);
			if (galleryPanel.GetGroupName() == null)
			{
				header.SetText(string.Empty);
			}
			if (owner != null)
			{
				owner.SaveGroups();
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		// Children are disposed after the base call, and only when they are not already disposed,
		// so a second dispose does no harm. The finalizer (disposing false) leaves them alone, as
		// Mono cannot free a control's drawing buffer from the finalizer thread.
		base.Dispose(disposing);
		if (disposing && !header.IsDisposed)
		{
			header.Dispose();
		}
		if (disposing && !galleryPanel.IsDisposed)
		{
			galleryPanel.Dispose();
		}
	}

	internal void ClearSelection()
	{
		galleryPanel.DeselectAll();
		header.CloseEditor();
	}

	internal bool IsGalleryPanel(NGalleryPanel panel)
	{
		return (object)galleryPanel == panel;
	}

	/// <summary>
	/// The panel gets the height left after 12 px of margins and the header. Then 12 px of width
	/// and 18 px plus the header height are added back. For example, height 200 with a 28 px header
	/// asks the panel for 160; items of 300x150 give 312x196.
	/// </summary>
	internal Size MeasureSize(int height)
	{
		int num = header.MeasureTextWidth();
		Size result = galleryPanel.CalculateItemsSize(height - 12 - header.Height, num);
		result.Width += 12;
		int num2 = 18 + header.Height;
		result.Height += num2;
		return result;
	}

	/// <summary>
	/// Example: size 200x150 with the header bottom at 36 puts the panel at (6, 38) with size
	/// 188x109. The header width becomes 194 - 4 - 9 = 181.
	/// </summary>
	internal Size FitToSize(Size size)
	{
		if (base.Width != size.Width || base.Height != size.Height)
		{
			base.Size = size;
		}
		galleryPanel.Location = new Point(6, header.Bounds.Bottom + 3 - 1);
		galleryPanel.Size = new Size(size.Width - 12, size.Height - 3 - galleryPanel.Location.Y);
		header.Width = galleryPanel.Bounds.Right - 4 - header.Location.X;
		return size;
	}

	internal void SetDragImage(Bitmap bitmap)
	{
		owner.BeginGroupDrag(this, bitmap);
	}
}
