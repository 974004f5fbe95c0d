// Stand-in for the ProEssentials chart library (Gigasoft.ProEssentials): the chart controls Pesgo
// (scientific graph), Pego (graph) and Pepco (pie chart), their functions, events and the native
// Api calls the program makes. The controls are plain Windows Forms controls that keep what the
// program sets and paint only their background. Exported images are blank: PngToFile,
// BitmapToFile and JpegToFile write a blank image of the asked size, BitmapToImage returns one,
// MetafileToFile writes no file, and nothing is put on the clipboard. Only what the program calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using Gigasoft.ProEssentials.Structs;

namespace Gigasoft.ProEssentials
{
	/// <summary>What the three chart controls share: the property groups and the handle for Api.</summary>
	public class PEBase : Control
	{
		private static readonly Dictionary<int, PEBase> charts = new Dictionary<int, PEBase>();

		private static int lastHandle;

		public PEBase()
		{
			int handle;
			lock (charts)
			{
				handle = ++lastHandle;
				charts[handle] = this;
			}
			PeSpecial = new SpecialItems(handle);
			PeFunction = new GraphFunctionItems(this);
		}

		public BaseGraphDataItems PeData { get; } = new BaseGraphDataItems();

		public SGraphTextItems PeString { get; } = new SGraphTextItems();

		public AnnotationItems PeAnnotation { get; } = new AnnotationItems();

		public BaseGraphColorItems PeColor { get; } = new BaseGraphColorItems();

		public ConfigureItems PeConfigure { get; } = new ConfigureItems();

		public BaseGraphFontItems PeFont { get; } = new BaseGraphFontItems();

		public GridItems PeGrid { get; } = new GridItems();

		public BGLegendItems PeLegend { get; } = new BGLegendItems();

		public UserInterfaceItems PeUserInterface { get; } = new UserInterfaceItems();

		public SpecialItems PeSpecial { get; }

		public GraphFunctionItems PeFunction { get; }

		/// <summary>Raised by UndoZoom.</summary>
		public event EventHandler PeZoomOut;

		/// <summary>Raised when the user zooms in, which needs the renderer: never raised here.</summary>
		public event EventHandler PeZoomIn;

		internal static PEBase FromHandle(int handle)
		{
			lock (charts)
			{
				charts.TryGetValue(handle, out PEBase chart);
				return chart;
			}
		}

		internal void OnZoomOut()
		{
			PeZoomOut?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			PeUserInterface.Cursor.LastMouseMove = e.Location;
			base.OnMouseMove(e);
		}

		protected override void Dispose(bool disposing)
		{
			lock (charts)
			{
				charts.Remove(PeSpecial.HObject);
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>The scientific graph: subsets of X/Y points.</summary>
	public class Pesgo : PEBase
	{
		public delegate void DataHotSpotEventHandler(object sender, DataHotSpotEventArgs e);

		public delegate void GraphAnnotHotSpotEventHandler(object sender, GraphAnnotHotSpotEventArgs e);

		public delegate void HorzScrollEventHandler(object sender, EventArg.ScrollEventArgs e);

		public SGraphPlotItems PePlot { get; } = new SGraphPlotItems();

		/// <summary>Rebuilds the chart from its properties: nothing is laid out here.</summary>
		public void Reload()
		{
		}

		// Hot spots and scrolling come from the user's clicks on the rendered chart: never raised here.
		public event DataHotSpotEventHandler PeDataHotSpot;

		public event GraphAnnotHotSpotEventHandler PeGraphAnnotHotSpot;

		public event HorzScrollEventHandler PeHorzScroll;
	}

	/// <summary>The graph: subsets of Y values over common points (bars, lines).</summary>
	public class Pego : PEBase
	{
		public GraphPlotItems PePlot { get; } = new GraphPlotItems();
	}

	/// <summary>The pie chart.</summary>
	public class Pepco : PEBase
	{
		public PiePlotItems PePlot { get; } = new PiePlotItems();

		public BaseGraphFontItems PeFonts => PeFont;
	}

	// ----- PeFunction -----

	public class FunctionItems
	{
		internal FunctionItems(PEBase chart)
		{
			Chart = chart;
			Image = new ImageItems(chart);
		}

		internal PEBase Chart { get; }

		public ImageItems Image { get; }

		/// <summary>
		/// Rebuilds the chart from its properties. Nothing is drawn, but an automatic X scale
		/// (ManualScaleControlX None) is laid out as the library does: ManualMinX and ManualMaxX take
		/// the range of the X values (Xii where those are held), where the program reads the axis back.
		/// </summary>
		public void Reinitialize()
		{
			ConfigureGridItems axis = Chart.PeGrid.Configure;
			BaseGraphDataItems data = Chart.PeData;
			if (axis.ManualScaleControlX == ManualScaleControl.None && data.Points > 0)
			{
				double min, max;
				if (data.UsingXDataii || data.Xii.Length() > 0)
				{
					GraphFunctionItems.GetDataRange(data.Xii, data.NullDataValueX, out min, out max);
				}
				else
				{
					GraphFunctionItems.GetDataRange(data.X, data.NullDataValueX, out min, out max);
				}
				axis.ManualMinX = min;
				axis.ManualMaxX = max;
			}
		}

		/// <summary>Rebuilds the chart and its image, as Reinitialize: nothing is drawn.</summary>
		public void ReinitializeResetImage()
		{
			Reinitialize();
		}

		/// <summary>Resets the rendering state: there is none here.</summary>
		public void Reset()
		{
		}

		/// <summary>Switches the library's language resources: there are none here.</summary>
		public void ChangeResoureces(string fileName, int codePage, bool load, bool reinitialize)
		{
		}

		/// <summary>The plotting area: the whole client area, as nothing is laid out here.</summary>
		public Rectangle GetRectGraph()
		{
			return Chart.ClientRectangle;
		}

		/// <summary>
		/// The saved form of the chart's settings. Settings are not written out here: the stream is
		/// empty, and LoadObjectFromStream takes nothing from it.
		/// </summary>
		public MemoryStream SaveObjectToStream()
		{
			return new MemoryStream();
		}

		public void LoadObjectFromStream(Stream stream)
		{
		}
	}

	public class GraphFunctionItems : FunctionItems
	{
		private HotSpotData hotSpot;

		internal GraphFunctionItems(PEBase chart) : base(chart)
		{
		}

		/// <summary>The working axis's area: the whole client area, as nothing is laid out here.</summary>
		public Rectangle GetRectAxis()
		{
			return Chart.ClientRectangle;
		}

		/// <summary>Leaves the zoomed view.</summary>
		public void UndoZoom()
		{
			Chart.PeGrid.Zoom.Mode = false;
			Chart.OnZoomOut();
		}

		/// <summary>Finds the chart part under a point: nothing is drawn here, so it finds none.</summary>
		public HotSpotData GetHotSpot(int x, int y)
		{
			hotSpot = new HotSpotData();
			return hotSpot;
		}

		/// <summary>The part found by the last GetHotSpot.</summary>
		public HotSpotData GetHotSpotData()
		{
			return hotSpot;
		}

		/// <summary>
		/// Converts a pixel of the axis area to graph values, or back when viceVersa is set, on a
		/// linear scale over the axis area (GetRectAxis). The range is the zoomed one while zoomed,
		/// else the manual one where set, else that of the data. Returns 1 when the pixel lies in the
		/// axis area, else 0.
		/// </summary>
		public int ConvPixelToGraph(ref int axis, ref int pixelX, ref int pixelY, ref double x, ref double y, bool rightAxis, bool topAxis, bool viceVersa)
		{
			Rectangle area = GetRectAxis();
			GetRanges(out double minX, out double maxX, out double minY, out double maxY);
			double width = Math.Max(area.Width, 1);
			double height = Math.Max(area.Height, 1);
			if (viceVersa)
			{
				pixelX = area.Left + (int)Math.Round((x - minX) / (maxX - minX) * width);
				pixelY = area.Bottom - (int)Math.Round((y - minY) / (maxY - minY) * height);
			}
			else
			{
				x = minX + (pixelX - area.Left) / width * (maxX - minX);
				y = minY + (area.Bottom - pixelY) / height * (maxY - minY);
			}
			return area.Contains(pixelX, pixelY) ? 1 : 0;
		}

		private void GetRanges(out double minX, out double maxX, out double minY, out double maxY)
		{
			BaseGraphDataItems data = Chart.PeData;
			ZoomGridItems zoom = Chart.PeGrid.Zoom;
			ConfigureGridItems manual = Chart.PeGrid.Configure;
			if (zoom.Mode && zoom.MaxX > zoom.MinX)
			{
				minX = zoom.MinX;
				maxX = zoom.MaxX;
			}
			else if (manual.ManualScaleControlX != ManualScaleControl.None && manual.ManualMaxX > manual.ManualMinX)
			{
				minX = manual.ManualMinX;
				maxX = manual.ManualMaxX;
			}
			else if (data.UsingXDataii)
			{
				GetDataRange(data.Xii, data.NullDataValueX, out minX, out maxX);
			}
			else
			{
				GetDataRange(data.X, data.NullDataValueX, out minX, out maxX);
			}
			if (zoom.Mode && zoom.MaxY > zoom.MinY)
			{
				minY = zoom.MinY;
				maxY = zoom.MaxY;
			}
			else if (manual.ManualScaleControlY != ManualScaleControl.None && manual.ManualMaxY > manual.ManualMinY)
			{
				minY = manual.ManualMinY;
				maxY = manual.ManualMaxY;
			}
			else
			{
				GetDataRange(data.Y, data.NullDataValue, out minY, out maxY);
			}
		}

		internal static void GetDataRange<T>(PEDataArray<T> values, double nullValue, out double min, out double max) where T : IConvertible
		{
			min = double.MaxValue;
			max = double.MinValue;
			int subsets = values.GetLength(0);
			int points = values.GetLength(1);
			for (int s = 0; s < subsets; s++)
			{
				for (int p = 0; p < points; p++)
				{
					double value = values[s, p].ToDouble(null);
					if (value != nullValue)
					{
						min = Math.Min(min, value);
						max = Math.Max(max, value);
					}
				}
			}
			if (min > max)
			{
				min = 0.0;
				max = 1.0;
			}
			else if (min == max)
			{
				max = min + 1.0;
			}
		}
	}

	/// <summary>Image export of a chart. Nothing is drawn: every image is blank.</summary>
	public class ImageItems
	{
		private readonly PEBase chart;

		internal ImageItems(PEBase chart)
		{
			this.chart = chart;
		}

		public int DpiX { get; set; }

		public int DpiY { get; set; }

		public int ExportImageDpi { get; set; }

		/// <summary>A blank bitmap of the given size in the chart's desk colour.</summary>
		public Bitmap BitmapToImage(int width, int height)
		{
			Bitmap bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(chart.PeColor.Desk.IsEmpty ? Color.White : chart.PeColor.Desk);
			}
			return bitmap;
		}

		/// <summary>Writes a blank PNG of the given size (see BitmapToImage).</summary>
		public void PngToFile(int width, int height, string fileName)
		{
			using (Bitmap bitmap = BitmapToImage(width, height))
			{
				bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
			}
		}

		/// <summary>Writes a blank BMP of the given size (see BitmapToImage).</summary>
		public void BitmapToFile(int width, int height, string fileName)
		{
			using (Bitmap bitmap = BitmapToImage(width, height))
			{
				bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
			}
		}

		/// <summary>Writes a blank JPEG of the given size (see BitmapToImage).</summary>
		public void JpegToFile(int width, int height, string fileName)
		{
			using (Bitmap bitmap = BitmapToImage(width, height))
			{
				bitmap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
		}

		/// <summary>Writes no file: there is no drawing to record as a metafile.</summary>
		public void MetafileToFile(int width, int height, string fileName)
		{
		}

		/// <summary>Puts nothing on the clipboard.</summary>
		public void BitmapToClipboard(int width, int height)
		{
		}

		/// <summary>Puts nothing on the clipboard.</summary>
		public void EmfToClipboard(int width, int height, EmfType type, EmfDC dc, bool bitmapGradients)
		{
		}
	}

	/// <summary>
	/// The native calls the program makes on a chart's handle (PeSpecial.HObject). The bulk data
	/// copies go into the chart's data arrays; the other raw property ids the program sets this way
	/// (1937, 1938, 1939, 3464) are drawing options and are taken without effect.
	/// </summary>
	public static class Api
	{
		/// <summary>The X values (float), PeData.X.</summary>
		private const int XData = 2135;

		/// <summary>The Y values (float), PeData.Y.</summary>
		private const int YData = 2140;

		/// <summary>The double X values, PeData.Xii.</summary>
		private const int XDataII = 3013;

		public static int PEnset(int hObject, int property, int value)
		{
			return 0;
		}

		/// <summary>Sets count values of a data array in flat order (subset by subset, Points each).</summary>
		public static int PEvsetW(int hObject, int property, float[] values, int count)
		{
			return PEvsetEx(hObject, property, 0, count, values);
		}

		public static int PEvsetW(int hObject, int property, double[] values, int count)
		{
			return PEvsetEx(hObject, property, 0, count, values);
		}

		/// <summary>Sets count values of a data array from the flat index start on.</summary>
		public static int PEvsetEx(int hObject, int property, int start, int count, float[] values, ref float unused)
		{
			return PEvsetEx(hObject, property, start, count, values);
		}

		public static int PEvsetEx(int hObject, int property, int start, int count, double[] values, ref double unused)
		{
			return PEvsetEx(hObject, property, start, count, values);
		}

		private static int PEvsetEx(int hObject, int property, int start, int count, float[] values)
		{
			PEBase chart = PEBase.FromHandle(hObject);
			if (chart == null)
			{
				return 0;
			}
			if (property == XData)
			{
				chart.PeData.X.CopyFrom(values, start, count);
			}
			else if (property == YData)
			{
				chart.PeData.Y.CopyFrom(values, start, count);
			}
			return 1;
		}

		private static int PEvsetEx(int hObject, int property, int start, int count, double[] values)
		{
			PEBase chart = PEBase.FromHandle(hObject);
			if (chart == null)
			{
				return 0;
			}
			if (property == XDataII)
			{
				chart.PeData.Xii.CopyFrom(values, start, count);
			}
			return 1;
		}
	}
}

namespace Gigasoft.ProEssentials.Structs
{
	/// <summary>The chart part under a point (see GetHotSpot).</summary>
	public struct HotSpotData
	{
		public HotSpotType Type;

		public int Data1;
	}
}

namespace Gigasoft.ProEssentials.EventArg
{
	public class DataHotSpotEventArgs : EventArgs
	{
		public DataHotSpotEventArgs(int subsetIndex, int pointIndex)
		{
			SubsetIndex = subsetIndex;
			PointIndex = pointIndex;
		}

		public int SubsetIndex { get; }

		public int PointIndex { get; }
	}

	public class GraphAnnotHotSpotEventArgs : EventArgs
	{
	}

	public class ScrollEventArgs : EventArgs
	{
	}
}

namespace Gigasoft.ProEssentials.Properties
{
	/// <summary>Keeps the namespace that some files of the program import; nothing is used from it.</summary>
	internal static class NamespaceAnchor
	{
	}
}
