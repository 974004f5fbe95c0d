// Stand-in for the TatukGIS engine (TatukGIS.NDK, TatukGIS.NDK.WinForms): the map viewers, the
// renderer, bitmaps, the editor and the few controls. A viewer keeps its layers, extent and zoom
// and draws no map of its own; the renderer draws the program's own figures on a bitmap with GDI+.
// Only what the program calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TatukGIS.NDK
{
	/// <summary>
	/// Imitates the TatukGIS viewers, renderer, editor and a few controls. TGIS_Viewer keeps the
	/// layers, the visible extent and a pixel size, and from them it derives the zoom and the
	/// map-to-screen transform. TGIS_ViewerWnd and the bitmap viewers wrap it.
	/// TGIS_RendererAbstract draws only the figures the program paints itself, with GDI+ on the
	/// bitmap its context holds. Unlike TatukGIS, no viewer here renders the content of its layers,
	/// so a map control or exported image shows only its background and what the program draws on
	/// it.
	/// </summary>
	public delegate void TGIS_BusyEvent(object sender, TGIS_BusyEventArgs e);
	public delegate void TGIS_PaintEvent(object sender, TGIS_PaintEventArgs e);
	public delegate void TGIS_ShapeEvent(object sender, TGIS_ShapeEventArgs e);
	public delegate void TGIS_LayerEvent(object sender, TGIS_LayerEventArgs e);
	public delegate void TGIS_RendererEvent(object sender, TGIS_RendererEventArgs e);
	public delegate void TGIS_HelpEvent(object sender, EventArgs e);
	public delegate void TGIS_EditorSnapPointEvent(object sender, TGIS_EditorSnapPointEventArgs e);

	public class TGIS_BusyEventArgs : EventArgs
	{
		public TGIS_BusyEventArgs(long pos, long endPos)
		{
			Pos = pos;
			EndPos = endPos;
		}

		public long Pos { get; }
		public long EndPos { get; }
		public bool Abort { get; set; }
	}

	public class TGIS_PaintEventArgs : EventArgs
	{
		public TGIS_PaintEventArgs(object graphics)
		{
			Graphics = graphics;
		}

		public object Graphics { get; }
	}

	public class TGIS_RendererEventArgs : EventArgs
	{
		public TGIS_RendererEventArgs(TGIS_RendererAbstract renderer)
		{
			Renderer = renderer;
		}

		public TGIS_RendererAbstract Renderer { get; }
	}

	public class TGIS_EditorSnapPointEventArgs : EventArgs
	{
		public TGIS_Point3D Ptg { get; set; }
		public TGIS_Point3D Proj { get; set; }
	}

	public interface IGIS_ViewerParent
	{
		IGIS_Viewer GetViewer();
	}

	/// <summary>What every viewer offers.</summary>
	public interface IGIS_Viewer
	{
		TGIS_LayerAbstractList Items { get; }
		TGIS_CSCoordinateSystem CS { get; set; }
		TGIS_Color Color { get; set; }
		int CustomPPI { get; set; }
		bool IsEmpty { get; }
		bool IsLocked { get; }
		bool RestrictedDrag { get; set; }
		double TemporaryScaleInternal { get; set; }
		TGIS_Extent TemporaryVisibleExtent { get; set; }
		TGIS_Extent VisibleExtent { get; set; }
		int OverlappedExtentMargin { get; set; }
		IGIS_ViewerParent ViewerParent { get; }
		TGIS_LabelsArea LabelsReg { get; }
		TGIS_RendererAbstract Renderer { get; set; }
		double RotationAngle { get; set; }
		double Zoom { get; set; }
		void Add(TGIS_LayerAbstract layer);
		TGIS_Layer Get(string name);
		void Delete(string name);
		void FullExtent();
		void InvalidateWholeMap();
		void Lock();
		void Unlock();
		void Unlock(bool redraw);
		Point MapToScreen(TGIS_Point point);
		TGIS_Point ScreenToMap(Point point);
		void ReParent(IGIS_ViewerParent parent);
		void Reposition();
	}

	public class TGIS_LabelsArea
	{
		public void Reset()
		{
		}
	}

	/// <summary>A layer list of a viewer.</summary>
	public class TGIS_LayerAbstractList : List<TGIS_LayerAbstract>
	{
		public new TGIS_Layer this[int index]
		{
			get { return base[index] as TGIS_Layer; }
			set { base[index] = value; }
		}

		public TGIS_Layer get_Items(int index)
		{
			return this[index];
		}

		public void set_Items(int index, TGIS_LayerAbstract value)
		{
			base[index] = value;
		}
	}

	/// <summary>The reference from a layer to its viewer.</summary>
	public class TGIS_ViewerRef
	{
		public TGIS_ViewerRef(IGIS_Viewer viewer)
		{
			Ref = viewer;
		}

		public IGIS_Viewer Ref { get; }
	}

	/// <summary>The state of a viewer that all kinds share: layers, extent, zoom, coordinate system.</summary>
	public class TGIS_Viewer : IGIS_Viewer
	{
		private readonly IGIS_Viewer owner;
		private int lockCount;
		private TGIS_Extent visibleExtent = new TGIS_Extent(0, 0, 1, 1);
		private TGIS_Extent extent = TGIS_Utils.GisNoWorld();
		internal Size size = new Size(100, 100);

		public TGIS_Viewer()
		{
			owner = this;
		}

		internal TGIS_Viewer(IGIS_Viewer owner)
		{
			this.owner = owner;
		}

		public TGIS_LayerAbstractList Items { get; } = new TGIS_LayerAbstractList();
		public TGIS_CSCoordinateSystem CS { get; set; } = new TGIS_CSUnknownCoordinateSystem();
		public TGIS_Color Color { get; set; } = TGIS_Color.White;
		public int CustomPPI { get; set; }
		public bool IsLocked => lockCount > 0;
		public bool IsBusy { get; internal set; }
		public bool InPaint { get; internal set; }
		public bool RestrictedDrag { get; set; }
		public double TemporaryScaleInternal { get; set; }
		public TGIS_Extent TemporaryVisibleExtent { get; set; }
		public int OverlappedExtentMargin { get; set; }
		public IGIS_ViewerParent ViewerParent { get; internal set; }
		/// <summary>The control that shows this viewer, if any.</summary>
		public object Parent => ViewerParent;
		public TGIS_LabelsArea LabelsReg { get; } = new TGIS_LabelsArea();
		public TGIS_RendererAbstract Renderer { get; set; } = new TGIS_RendererAbstract();
		public double RotationAngle { get; set; }

		public bool IsEmpty
		{
			get
			{
				foreach (TGIS_LayerAbstract layer in Items)
				{
					if (layer != null)
					{
						return false;
					}
				}
				return true;
			}
		}

		public TGIS_Extent Extent => extent;

		public TGIS_Extent VisibleExtent
		{
			get { return visibleExtent; }
			set
			{
				if (TGIS_Utils.GisIsEmptyExtent(value))
				{
					return;
				}
				double zoom = Zoom;
				visibleExtent = value;
				VisibleExtentChanged?.Invoke(owner, EventArgs.Empty);
				if (Zoom != zoom)
				{
					ZoomChanged?.Invoke(owner, EventArgs.Empty);
				}
			}
		}

		internal event EventHandler VisibleExtentChanged;

		/// <summary>Raised when a new visible extent changes the zoom (wheel, zoom, full extent).</summary>
		internal event EventHandler ZoomChanged;

		/// <summary>Screen pixels per map unit.</summary>
		public double Zoom
		{
			get
			{
				double w = visibleExtent.XMax - visibleExtent.XMin;
				return w > 0 ? size.Width / w : 1.0;
			}
			set
			{
				if (value <= 0)
				{
					return;
				}
				TGIS_Point c = TGIS_Utils.GisCenterPoint(visibleExtent);
				double hw = size.Width / value / 2.0, hh = size.Height / value / 2.0;
				VisibleExtent = new TGIS_Extent(c.X - hw, c.Y - hh, c.X + hw, c.Y + hh);
			}
		}

		public TGIS_Point Center
		{
			get { return TGIS_Utils.GisCenterPoint(visibleExtent); }
			set
			{
				double hw = (visibleExtent.XMax - visibleExtent.XMin) / 2.0, hh = (visibleExtent.YMax - visibleExtent.YMin) / 2.0;
				VisibleExtent = new TGIS_Extent(value.X - hw, value.Y - hh, value.X + hw, value.Y + hh);
			}
		}

		public void Add(TGIS_LayerAbstract layer)
		{
			if (layer == null)
			{
				return;
			}
			Items.Add(layer);
			if (layer is TGIS_Layer gisLayer)
			{
				gisLayer.viewer = this;
				gisLayer.Open();
				if (Items.Count == 1 && !(gisLayer.CS is TGIS_CSUnknownCoordinateSystem))
				{
					CS = gisLayer.CS;
				}
			}
			RecalcExtent();
		}

		public TGIS_Layer Get(string name)
		{
			foreach (TGIS_LayerAbstract layer in Items)
			{
				if (layer is TGIS_Layer found && string.Equals(layer.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return found;
				}
			}
			return null;
		}

		public void Delete(string name)
		{
			TGIS_LayerAbstract layer = Get(name);
			if (layer != null)
			{
				Items.Remove(layer);
				if (layer is TGIS_Layer gisLayer)
				{
					gisLayer.viewer = null;
				}
				RecalcExtent();
			}
		}

		/// <summary>Removes all layers.</summary>
		public void Close()
		{
			foreach (TGIS_LayerAbstract layer in Items)
			{
				if (layer is TGIS_Layer gisLayer)
				{
					gisLayer.viewer = null;
				}
			}
			Items.Clear();
			extent = TGIS_Utils.GisNoWorld();
		}

		public void RecalcExtent()
		{
			TGIS_Extent e = TGIS_Utils.GisNoWorld();
			foreach (TGIS_LayerAbstract layer in Items)
			{
				if (layer is TGIS_Layer gisLayer)
				{
					e = TGIS_Utils.GisMaxExtent(e, gisLayer.Extent);
				}
			}
			extent = e;
		}

		public void FullExtent()
		{
			RecalcExtent();
			if (!TGIS_Utils.GisIsEmptyExtent(extent))
			{
				VisibleExtent = extent;
			}
		}

		public void InvalidateWholeMap()
		{
		}

		public void Lock()
		{
			lockCount++;
		}

		public void Unlock()
		{
			Unlock(true);
		}

		/// <summary>
		/// The redraw argument is ignored and nothing is repainted in this stub, whereas in
		/// TatukGIS a final Unlock with redraw true repaints the map.
		/// </summary>
		public void Unlock(bool redraw)
		{
			if (lockCount > 0)
			{
				lockCount--;
			}
		}

		public Point MapToScreen(TGIS_Point point)
		{
			double z = Zoom;
			return new Point((int)Math.Round((point.X - visibleExtent.XMin) * z), (int)Math.Round((visibleExtent.YMax - point.Y) * z));
		}

		public TGIS_Point ScreenToMap(Point point)
		{
			double z = Zoom;
			return new TGIS_Point(visibleExtent.XMin + point.X / z, visibleExtent.YMax - point.Y / z);
		}

		public void ReParent(IGIS_ViewerParent parent)
		{
			ViewerParent = parent;
		}

		public void Reposition()
		{
		}

		public void Interrupt()
		{
		}
	}

	public class TGIS_Bitmap : TGIS_ObjectDisposable
	{
		private Bitmap bitmap;

		public TGIS_Bitmap()
		{
		}

		public TGIS_Bitmap(int width, int height)
		{
			bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
		}

		public TGIS_Bitmap(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public object NativeBitmap => bitmap;
		public int Width => bitmap?.Width ?? 0;
		public int Height => bitmap?.Height ?? 0;
		public bool Transparent { get; set; }

		public static bool IsNilOrEmpty(TGIS_Bitmap bitmap)
		{
			return bitmap == null || bitmap.bitmap == null;
		}

		public void MakeGlowing(TGIS_Color color, int size)
		{
		}

		public override void Dispose()
		{
			bitmap?.Dispose();
			bitmap = null;
		}
	}

	/// <summary>Where a renderer draws: a bitmap.</summary>
	public class TGIS_RendererContext : TGIS_ObjectDisposable
	{
		internal object baseMap;

		public void AssignBaseMap(object bitmap, bool transparent)
		{
			baseMap = bitmap;
		}
	}

	/// <summary>Draws on the bitmap of its context with GDI+.</summary>
	public class TGIS_RendererAbstract : TGIS_ObjectDisposable
	{
		private Graphics graphics;
		private TGIS_RendererContext context;

		public TGIS_Pen CanvasPen { get; } = new TGIS_Pen();
		public TGIS_Brush CanvasBrush { get; } = new TGIS_Brush();
		public TGIS_Font CanvasFont { get; } = new TGIS_Font();
		public int PPI { get; private set; } = 96;
		public Rectangle ViewRect { get; private set; }

		public virtual TGIS_RendererAbstract CreateInstance()
		{
			return (TGIS_RendererAbstract)Activator.CreateInstance(GetType());
		}

		public void CreateContext(IGIS_ViewerParent parent, IGIS_Viewer viewer, TGIS_RendererContext context, Point shift, int width, int height, int ppi, int fontScale)
		{
			this.context = context;
			PPI = ppi > 0 ? ppi : 96;
			ViewRect = new Rectangle(shift.X, shift.Y, width, height);
		}

		public void ReleaseContext()
		{
			AfterDraw();
			context = null;
		}

		public void PrepareDraw()
		{
			if (graphics == null && context?.baseMap is Image image)
			{
				graphics = Graphics.FromImage(image);
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
			}
		}

		public void AfterDraw()
		{
			graphics?.Dispose();
			graphics = null;
		}

		public object CanvasNative()
		{
			return graphics;
		}

		private static Color ToColor(TGIS_Color c)
		{
			return Color.FromArgb(c.A, c.R, c.G, c.B);
		}

		private Pen MakePen()
		{
			Pen pen = new Pen(ToColor(CanvasPen.Color), Math.Max(CanvasPen.Width, 1));
			switch (CanvasPen.Style)
			{
				case TGIS_PenStyle.Dash: pen.DashStyle = DashStyle.Dash; break;
				case TGIS_PenStyle.Dot: pen.DashStyle = DashStyle.Dot; break;
				case TGIS_PenStyle.DashDot: pen.DashStyle = DashStyle.DashDot; break;
				case TGIS_PenStyle.DashDotDot: pen.DashStyle = DashStyle.DashDotDot; break;
			}
			return pen;
		}

		private void Fill(Action<Brush> fill)
		{
			if (graphics == null || CanvasBrush.Style == TGIS_BrushStyle.Clear)
			{
				return;
			}
			using (Brush brush = new SolidBrush(ToColor(CanvasBrush.Color)))
			{
				fill(brush);
			}
		}

		private void Outline(Action<Pen> draw)
		{
			if (graphics == null || CanvasPen.Style == TGIS_PenStyle.Clear)
			{
				return;
			}
			using (Pen pen = MakePen())
			{
				draw(pen);
			}
		}

		public void CanvasDrawLine(int x1, int y1, int x2, int y2)
		{
			Outline(p => graphics.DrawLine(p, x1, y1, x2, y2));
		}

		public void CanvasDrawRectangle(Rectangle rect)
		{
			Fill(b => graphics.FillRectangle(b, rect));
			Outline(p => graphics.DrawRectangle(p, rect));
		}

		public void CanvasDrawEllipse(int x, int y, int width, int height)
		{
			Fill(b => graphics.FillEllipse(b, x, y, width, height));
			Outline(p => graphics.DrawEllipse(p, x, y, width, height));
		}

		public void CanvasDrawPolyLine(Point[] points)
		{
			if (points != null && points.Length > 1)
			{
				Outline(p => graphics.DrawLines(p, points));
			}
		}

		public void CanvasDrawPolygon(Point[] points)
		{
			if (points != null && points.Length > 2)
			{
				Fill(b => graphics.FillPolygon(b, points));
				Outline(p => graphics.DrawPolygon(p, points));
			}
		}

		private Font MakeFont()
		{
			FontStyle style = FontStyle.Regular;
			if ((CanvasFont.Style & TGIS_FontStyle.Bold) != 0) style |= FontStyle.Bold;
			if ((CanvasFont.Style & TGIS_FontStyle.Italic) != 0) style |= FontStyle.Italic;
			if ((CanvasFont.Style & TGIS_FontStyle.Underline) != 0) style |= FontStyle.Underline;
			if ((CanvasFont.Style & TGIS_FontStyle.StrikeOut) != 0) style |= FontStyle.Strikeout;
			return new Font(CanvasFont.Name, Math.Max(CanvasFont.Size, 1) * PPI / 96f, style, GraphicsUnit.Point);
		}

		public void CanvasDrawText(Rectangle rect, string text)
		{
			if (graphics == null || string.IsNullOrEmpty(text))
			{
				return;
			}
			using (Font font = MakeFont())
			using (Brush brush = new SolidBrush(ToColor(CanvasFont.Color)))
			{
				graphics.DrawString(text, font, brush, rect.Left, rect.Top);
			}
		}

		public Point CanvasTextExtent(string text)
		{
			using (Bitmap scratch = new Bitmap(1, 1))
			using (Graphics g = graphics == null ? Graphics.FromImage(scratch) : null)
			using (Font font = MakeFont())
			{
				SizeF size = (graphics ?? g).MeasureString(text ?? string.Empty, font);
				return new Point((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
			}
		}
	}

	public class TGIS_SymbolAbstract : TGIS_ObjectDisposable
	{
		public bool AutoCenter { get; set; }
		public string Name { get; internal set; } = string.Empty;
		public int Width { get; protected set; }
		public int Height { get; protected set; }

		public void Prepare(IGIS_Viewer viewer, int size, TGIS_Color color, TGIS_Color outlineColor, double angle, int gap, TGIS_LabelPosition position, bool drawFull, TGIS_RendererAbstract renderer)
		{
			Width = Math.Abs(size);
			Height = Math.Abs(size);
		}
	}

	/// <summary>A character of a font used as a marker ("Font:code").</summary>
	public class TGIS_SymbolFont : TGIS_SymbolAbstract
	{
		public char Char { get; internal set; }
		public string FontName { get; internal set; } = string.Empty;
	}

	public class TGIS_SymbolList
	{
		public TGIS_SymbolAbstract Prepare(string name)
		{
			TGIS_SymbolFont symbol = new TGIS_SymbolFont { Name = name ?? string.Empty };
			string[] parts = symbol.Name.Split(':');
			int code;
			if (parts.Length == 2 && int.TryParse(parts[1], out code))
			{
				symbol.FontName = parts[0];
				symbol.Char = (char)code;
			}
			return symbol;
		}
	}

	public class TGIS_EditorStyle
	{
		public TGIS_BrushStyle BrushStyle { get; set; } = TGIS_BrushStyle.Solid;
		public TGIS_Color BrushColor { get; set; } = TGIS_Color.White;
	}

	/// <summary>How the editor shows the points of the edited shape.</summary>
	public class TGIS_EditorPointsStyle
	{
		public TGIS_EditorStyle ActivePoints { get; } = new TGIS_EditorStyle();
		public TGIS_EditorStyle SnappingPoints { get; } = new TGIS_EditorStyle();
	}

	/// <summary>The shape editor of a viewer.</summary>
	public class TGIS_Editor
	{
		public TGIS_Shape CurrentShape { get; set; }
		public TGIS_LayerAbstract SnapLayer { get; set; }
		public TGIS_EditorSnapType SnapType { get; set; } = TGIS_EditorSnapType.None;
		public TGIS_EditorMode Mode { get; set; } = TGIS_EditorMode.Edit;
		public int SnapMargin { get; set; } = 8;
		public int PointPos { get; set; }
		public bool ShowPointsNumbers { get; set; }
		public bool ShowPoints3D { get; set; }
		public bool ShowDraggingTrack { get; set; } = true;
		public TGIS_EditorPointsStyle EditingPointsStyle { get; } = new TGIS_EditorPointsStyle();
		/// <summary>
		/// Always false in this stub, and Undo does nothing, whereas the TatukGIS editor keeps an
		/// undo history of the edits made to the current shape.
		/// </summary>
		public bool CanUndo => false;
		public int PointCount => CurrentShape?.GetNumPoints() ?? 0;

		public event TGIS_EditorSnapPointEvent SnapPointEvent;

		public TGIS_Point3D get_Point(int index)
		{
			int n = 0;
			if (CurrentShape != null)
			{
				for (int p = 0; p < CurrentShape.GetNumParts(); p++)
				{
					int size = CurrentShape.GetPartSize(p);
					if (index < n + size)
					{
						return CurrentShape.parts[p][index - n];
					}
					n += size;
				}
			}
			return new TGIS_Point3D();
		}

		public void CreateShape(TGIS_LayerVector layer, TGIS_Point point, TGIS_ShapeType type)
		{
			if (layer == null)
			{
				return;
			}
			CurrentShape = layer.CreateShape(type);
			CurrentShape.AddPart();
			CurrentShape.AddPoint(point);
		}

		/// <summary>Starts a new part of the edited shape at a point.</summary>
		public void CreatePart(TGIS_Point3D point)
		{
			if (CurrentShape != null)
			{
				CurrentShape.AddPart();
				CurrentShape.AddPoint3D(point);
			}
		}

		public void EditShape(TGIS_Shape shape, int part)
		{
			CurrentShape = shape;
		}

		public void EndEdit()
		{
			CurrentShape = null;
		}

		public void DeleteShape()
		{
			if (CurrentShape?.Layer != null)
			{
				CurrentShape.Layer.Delete(CurrentShape.Uid);
			}
			CurrentShape = null;
		}

		/// <summary>
		/// In this stub DeletePointEx removes no point and ChangeWinding reverses nothing; in
		/// TatukGIS they delete the point at the index and reverse the order of the edited shape's
		/// points.
		/// </summary>
		public void DeletePointEx(int index)
		{
		}

		public void Undo()
		{
		}

		public void ChangeWinding()
		{
		}
	}

	/// <summary>Exports the map of a viewer into a pixel layer. The viewer draws nothing, so an
	/// image file named by the layer's path gets a blank (white) image of the layer's size; a grid
	/// layer gets the values of the viewer's grid layers over the extent.</summary>
	public class TGIS_PixelExportManager : TGIS_ObjectDisposable
	{
		private readonly TGIS_LayerPixel layer;

		public TGIS_PixelExportManager(TGIS_LayerPixel layer)
		{
			this.layer = layer;
		}

		public event TGIS_BusyEvent BusyEvent;

		public void ExportFrom(IGIS_Viewer viewer, object viewerBmp, TGIS_Extent extent, int ppi)
		{
			BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(0, 1));
			System.Drawing.Imaging.ImageFormat format;
			switch (System.IO.Path.GetExtension(layer?.Path ?? string.Empty).ToLowerInvariant())
			{
				case ".png": format = System.Drawing.Imaging.ImageFormat.Png; break;
				case ".jpg": case ".jpeg": format = System.Drawing.Imaging.ImageFormat.Jpeg; break;
				case ".bmp": format = System.Drawing.Imaging.ImageFormat.Bmp; break;
				case ".tif": case ".tiff": format = System.Drawing.Imaging.ImageFormat.Tiff; break;
				case ".gif": format = System.Drawing.Imaging.ImageFormat.Gif; break;
				default: format = null; break;
			}
			if (format != null)
			{
				using (Bitmap bitmap = new Bitmap(Math.Max(1, layer.BitWidth), Math.Max(1, layer.BitHeight)))
				{
					using (Graphics graphics = Graphics.FromImage(bitmap))
					{
						graphics.Clear(Color.White);
					}
					bitmap.SetResolution(Math.Max(1, ppi), Math.Max(1, ppi));
					// Through a managed stream, which takes paths written with '\' under Mono.
					using (System.IO.Stream stream = System.IO.File.Create(layer.Path))
					{
						bitmap.Save(stream, format);
					}
				}
			}
			else if (layer != null && layer.IsGridImage)
			{
				foreach (TGIS_LayerAbstract item in viewer.Items)
				{
					TGIS_LayerPixel source = item as TGIS_LayerPixel;
					if (source != null && source != layer && source.IsGridImage)
					{
						layer.ImportLayer(source, extent);
					}
				}
			}
			BusyEvent?.Invoke(this, new TGIS_BusyEventArgs(1, 1));
		}
	}
}

namespace TatukGIS.NDK.WinForms
{
	public class TGIS_RendererWinForms : TGIS_RendererAbstract
	{
	}

	/// <summary>Helper of the map control for dragging and delayed updates.</summary>
	public class TGIS_ViewerWndHelper
	{
		private readonly TGIS_ViewerWnd viewer;

		internal TGIS_ViewerWndHelper(TGIS_ViewerWnd viewer)
		{
			this.viewer = viewer;
		}

		/// <summary>Moves the visible extent by a screen offset in pixels.</summary>
		public void DoDrag(double dx, double dy)
		{
			double z = viewer.Zoom;
			TGIS_Extent e = viewer.VisibleExtent;
			viewer.VisibleExtent = new TGIS_Extent(e.XMin - dx / z, e.YMin + dy / z, e.XMax - dx / z, e.YMax + dy / z);
		}

		public void FitScreenAnimation()
		{
		}

		public void UpdateDelayed()
		{
			viewer.Invalidate();
		}
	}

	/// <summary>The map control: keeps layers, extent and zoom; draws no map.</summary>
	public class TGIS_ViewerWnd : Panel, IGIS_Viewer, IGIS_ViewerParent
	{
		private readonly TGIS_Viewer core;
		private TGIS_ViewerWndHelper O73g;

		public TGIS_ViewerWnd()
		{
			core = new TGIS_Viewer(this);
			core.ViewerParent = this;
			core.VisibleExtentChanged += (s, e) => VisibleExtentChangeEvent?.Invoke(this, EventArgs.Empty);
			core.ZoomChanged += (s, e) => ZoomChangeEvent?.Invoke(this, EventArgs.Empty);
			O73g = new TGIS_ViewerWndHelper(this);
		}

		public IGIS_Viewer GetViewer()
		{
			return this;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			core.size = new Size(Math.Max(Width, 1), Math.Max(Height, 1));
		}

		public event TGIS_PaintEvent AfterPaintEvent;
		public event TGIS_RendererEvent PaintExtraEvent;
		public event TGIS_RendererEvent AfterPaintRendererEvent;
		public event EventHandler VisibleExtentChangeEvent;
		public event EventHandler ZoomChangeEvent;
		public event TGIS_BusyEvent BusyEvent;

		/// <summary>The viewer fills its whole area with its own colour; with a transparent back colour
		/// Mono would paint the parent behind it, so a viewer drawn from its parent's paint (a legend's
		/// symbols) would paint that parent again.</summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			e.Graphics.Clear(System.Drawing.Color.FromArgb(255, core.Color.R, core.Color.G, core.Color.B));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			AfterPaintEvent?.Invoke(this, new TGIS_PaintEventArgs(e.Graphics));
		}

		public TGIS_LayerAbstractList Items => core.Items;
		public TGIS_CSCoordinateSystem CS { get { return core.CS; } set { core.CS = value ?? new TGIS_CSUnknownCoordinateSystem(); } }
		public TGIS_Color Color { get { return core.Color; } set { core.Color = value; } }
		public int CustomPPI { get { return core.CustomPPI; } set { core.CustomPPI = value; } }
		public int PPI => CustomPPI > 0 ? CustomPPI : 96;
		public int FontScale { get; set; } = 100;
		public bool IsEmpty => core.IsEmpty;
		public bool IsLocked => core.IsLocked;
		public bool IsBusy => core.IsBusy;
		public bool InPaint => core.InPaint;
		public bool RestrictedDrag { get { return core.RestrictedDrag; } set { core.RestrictedDrag = value; } }
		public double TemporaryScaleInternal { get { return core.TemporaryScaleInternal; } set { core.TemporaryScaleInternal = value; } }
		public TGIS_Extent TemporaryVisibleExtent { get { return core.TemporaryVisibleExtent; } set { core.TemporaryVisibleExtent = value; } }
		public int OverlappedExtentMargin { get { return core.OverlappedExtentMargin; } set { core.OverlappedExtentMargin = value; } }
		public int BigExtentMargin { get; set; }
		public IGIS_ViewerParent ViewerParent => core.ViewerParent;
		public TGIS_LabelsArea LabelsReg => core.LabelsReg;
		public TGIS_RendererAbstract Renderer { get { return core.Renderer; } set { core.Renderer = value; } }
		public TGIS_Extent VisibleExtent { get { return core.VisibleExtent; } set { core.VisibleExtent = value; Invalidate(); } }
		public TGIS_Extent Extent => core.Extent;
		public double Zoom { get { return core.Zoom; } set { core.Zoom = value; Invalidate(); } }
		public double ZoomEx { get { return Zoom; } set { Zoom = value; } }
		public TGIS_Point Center { get { return core.Center; } set { core.Center = value; } }
		public double RotationAngle { get { return core.RotationAngle; } set { core.RotationAngle = value; } }
		public TGIS_Editor Editor { get; } = new TGIS_Editor();
		public TGIS_ViewerMode Mode { get; set; } = TGIS_ViewerMode.Select;
		public MouseButtons ModeMouseButton { get; set; } = MouseButtons.Left;
		public TGIS_MultiUser MultiUserMode { get; set; } = TGIS_MultiUser.Default;
		public bool AutoCenter { get; set; }
		public bool AutoStyle { get; set; }
		public bool View3D { get; set; }
		public int DelayedUpdate { get; set; }
		public int MinZoomSize { get; set; }
		public double Level { get; set; }
		public Cursor CursorForDrag { get; set; } = Cursors.Hand;
		public Cursor CursorForEdit { get; set; } = Cursors.Cross;
		public Cursor CursorForSelect { get; set; } = Cursors.Default;
		public Cursor CursorForUserDefined { get; set; } = Cursors.Default;
		public Cursor CursorForZoom { get; set; } = Cursors.Cross;
		public Cursor CursorForZoomEx { get; set; } = Cursors.Cross;
		public System.Drawing.Color SelectionColor { get; set; } = System.Drawing.Color.Red;
		public int SelectionTransparency { get; set; } = 100;
		public int SelectionWidth { get; set; } = 1;

		/// <summary>Map scale as 1 : n, from the zoom and the screen resolution.</summary>
		public double ScaleAsFloat
		{
			get { return Zoom * 0.0254 / PPI; }
			set
			{
				if (value > 0)
				{
					Zoom = value * PPI / 0.0254;
				}
			}
		}

		public string ScaleAsText
		{
			get { return ScaleAsFloat > 0 ? "1:" + Math.Round(1.0 / ScaleAsFloat) : string.Empty; }
			set
			{
				string text = (value ?? string.Empty).Replace(" ", string.Empty);
				int colon = text.IndexOf(':');
				double n;
				if (colon >= 0 && double.TryParse(text.Substring(colon + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out n) && n > 0)
				{
					ScaleAsFloat = 1.0 / n;
				}
			}
		}

		public void Add(TGIS_LayerAbstract layer)
		{
			core.Add(layer);
			Invalidate();
		}

		public TGIS_Layer Get(string name)
		{
			return core.Get(name);
		}

		public void Delete(string name)
		{
			core.Delete(name);
			Invalidate();
		}

		public void Close()
		{
			core.Close();
			Invalidate();
		}

		public void FullExtent()
		{
			core.FullExtent();
			Invalidate();
		}

		public void RecalcExtent()
		{
			core.RecalcExtent();
		}

		public void InvalidateWholeMap()
		{
			Invalidate();
		}

		public bool SelectionOutlineOnly { get; set; }
		public bool IncrementalPaint { get; set; }

		public void InvalidateSelection()
		{
			Invalidate();
		}

		public void ControlUpdateTopmost()
		{
			Invalidate();
		}

		public void InvalidateTopmost()
		{
			Invalidate();
		}

		public void InvalidateEditor(bool full)
		{
			Invalidate();
		}

		public void Interrupt()
		{
		}

		public void Lock()
		{
			core.Lock();
		}

		public void Unlock()
		{
			core.Unlock();
		}

		public void Unlock(bool redraw)
		{
			core.Unlock(redraw);
		}

		public Point MapToScreen(TGIS_Point point)
		{
			return core.MapToScreen(point);
		}

		public TGIS_Point ScreenToMap(Point point)
		{
			return core.ScreenToMap(point);
		}

		public void ReParent(IGIS_ViewerParent parent)
		{
			core.ReParent(parent);
		}

		public void Reposition()
		{
		}

		public void ZoomBy(double factor, int x, int y)
		{
			TGIS_Point anchor = ScreenToMap(new Point(x, y));
			TGIS_Extent e = VisibleExtent;
			if (factor <= 0)
			{
				return;
			}
			VisibleExtent = new TGIS_Extent(anchor.X - (anchor.X - e.XMin) / factor, anchor.Y - (anchor.Y - e.YMin) / factor, anchor.X + (e.XMax - anchor.X) / factor, anchor.Y + (e.YMax - anchor.Y) / factor);
		}

		public int TwipsToPixels(int twips)
		{
			return twips * PPI / 1440;
		}

		/// <summary>A bitmap of the control's size (the map itself is not drawn).</summary>
		public void PrintBmp(ref TGIS_Bitmap bitmap)
		{
			if (bitmap == null)
			{
				bitmap = new TGIS_Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
			}
		}
	}

	/// <summary>An off-screen viewer of a given size.</summary>
	public class TGIS_ViewerBmp : TatukGIS.NDK.Common.TGIS_ViewerBmp
	{
		public TGIS_ViewerBmp()
		{
		}

		public TGIS_ViewerBmp(int width, int height)
		{
			SetSize(width, height);
		}
	}

	public class TGIS_ControlLegend : UserControl
	{
	}

	public static class TGIS_ControlLegendForm
	{
		/// <summary>
		/// Shows no dialog and always returns Cancel, so the layer is never changed here; TatukGIS
		/// opens its layer properties dialog.
		/// </summary>
		public static DialogResult ShowLayerProperties(TGIS_LayerVector layer, TGIS_ControlLegend legend)
		{
			return DialogResult.Cancel;
		}
	}

	/// <summary>The coordinate-system picker; shows no dialog in this stand-in.</summary>
	public class TGIS_ControlCSSystem : System.ComponentModel.Component
	{
		public TGIS_CSCoordinateSystem CS { get; private set; } = new TGIS_CSUnknownCoordinateSystem();

		public DialogResult Execute(TGIS_CSCoordinateSystem cs, TGIS_HelpEvent help)
		{
			CS = cs ?? CS;
			return DialogResult.Cancel;
		}
	}
}

namespace TatukGIS.NDK.Common
{
	/// <summary>An off-screen viewer drawing onto a bitmap.</summary>
	public class TGIS_ViewerBmp : TGIS_Viewer
	{
		private TGIS_Bitmap bitmap = new TGIS_Bitmap(100, 100);

		public TGIS_Bitmap GIS_Bitmap => bitmap;
		public double ScaleAsFloat => Zoom * 0.0254 / 96;

		public void SetSize(int width, int height)
		{
			size = new Size(Math.Max(width, 1), Math.Max(height, 1));
			bitmap.Dispose();
			bitmap = new TGIS_Bitmap(size.Width, size.Height);
		}

		public void SetViewer(IGIS_Viewer viewer)
		{
			if (viewer != null)
			{
				CS = viewer.CS;
				VisibleExtent = viewer.VisibleExtent;
			}
		}

		/// <summary>
		/// Draws nothing, so GIS_Bitmap stays as SetSize created it; in TatukGIS this renders the
		/// viewer's layers over the visible extent onto the bitmap.
		/// </summary>
		public void Draw()
		{
		}

		public void Dispose()
		{
			Close();
			bitmap.Dispose();
		}
	}
}

namespace TatukGIS.NDK.SharpDX
{
	public class TGIS_RendererSharpDX : TGIS_RendererAbstract
	{
	}
}
