/*
 * Shows a side panel for one conduit or pipe shape: a tree list of its attribute values and, above
 * it, a cross-section picture with dimension labels, a transect chart or a shape-curve chart.
 * ShowShapeDetails is the entry point. It refreshes the main form and project, fills the tree
 * through FillAttributes, clears the preview with HideAll, then picks a preview from the engine
 * and the XSection field. When a suggested shape and settings are given, compared rows are colored
 * ok, warning or error, and matches stays true only while no compared value falls outside its
 * tolerance. CompareShapes runs the same kind of checks without touching the UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Properties;
using TatukGIS.NDK;

public class ConduitPreview : UserControl
{
	/// <summary>
	/// Shape last passed to ShowShapeDetails; ShowGeometry reads its Geom and Diameter fields, so
	/// it must be set before that call.
	/// </summary>
	private TGIS_Shape currentShape;

	/// <summary>
	/// Re-read from AppContext.MainForm on every ShowShapeDetails call; supplies the engine checks
	/// and the ok, warning and error colors.
	/// </summary>
	private FormMain formMain;

	/// <summary>
	/// Active project at the last ShowShapeDetails call; its UnitSystem picks unit suffixes and its
	/// Lists hold transects and curves.
	/// </summary>
	private TBaseProject project;

	/// <summary>
	/// Unit text appended to every dimension label; set in ShowShapeDetails before any ShowGeometry
	/// call.
	/// </summary>
	private string lengthUnit;

	private NTreeList treeList;

	/// <summary>
	/// Last row forwarded by RaiseTreeMouseMove; it starts at 0, so a call for row 0 before any
	/// other row returns without forwarding.
	/// </summary>
	private int lastRowIndex;

	private IContainer components;

	private Label lblGeom4;

	private Label lblGeom3;

	private Label lblGeom2;

	private Label lblGeom1;

	private PictureBox picArea;

	private Pesgo inpGraph;

	private Label lblErr;

	private Label lblLeft;

	private Label lblRight;

	/// <summary>
	/// Tree list whose OnMouseDown never calls the base, so mouse presses neither select nor expand
	/// rows and raise no MouseDown event.
	/// </summary>
	private class NoClickTreeList : NTreeList
	{
		protected override void OnMouseDown(MouseEventArgs e)
		{
		}
	}

	/// <summary>
	/// Builds the designer controls, replaces label texts with localized strings, then adds the
	/// tree list made in code; the real layout happens in ConduitPreview_Resize.
	/// </summary>
	public ConduitPreview()
	{
		InitializeComponent();
		lblGeom4.Text = Localizer2.GetLocalizedString("2672");
		lblGeom3.Text = Localizer2.GetLocalizedString("2671");
		lblGeom2.Text = Localizer2.GetLocalizedString("2670");
		lblGeom1.Text = Localizer2.GetLocalizedString("2669");
		lblErr.Text = Localizer2.GetLocalizedString("6390");
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		Resize += ConduitPreview_Resize;
		picArea.Location = new Point(0, 0);
		((Control)inpGraph).Location = new Point(0, 0);
		treeList = CreateTreeList();
		// CreateTreeList turns every stroke off; the lines below turn the outer border back on in
		// the palette's border color for this control only.
		Controls.Add(treeList);
		((NItemsControl)treeList).StrokeInfo.PenStyle = (PenStyle)0;
		((NItemsControl)treeList).StrokeInfo.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
		((NRenderInfo)((NItemsControl)treeList).StrokeInfo).Color = NUIManager.Palette.Border;
		((NRenderInfo)((NItemsControl)treeList).StrokeInfo).Draw = true;
		treeList.ShowRowHeader = false;
		treeList.ShowColumnHeader = false;
		((NItemsControl)treeList).SelectionMode = (ItemSelectionMode)0;
	}

	/// <summary>
	/// Builds a flat, header-less, unselectable two-column list with no fills, grid lines or scroll
	/// bars, so rows read as plain caption and value pairs.
	/// </summary>
	internal static NTreeList CreateTreeList()
	{
		NoClickTreeList list = new NoClickTreeList();
		list.TabIndex = 1;
		list.ShowRowHeader = false;
		list.DefaultColumnHeaderContextMenu = false;
		list.ShowColumnHeader = false;
		((NTreeViewEx)list).BoxVisibility = (TreeViewAdornerVisibility)0;
		((NItemsControl)list).SelectionMode = (ItemSelectionMode)0;
		((NRenderInfo)((NItemsControl)list).FillInfo).Draw = false;
		((NRenderInfo)((NItemsControl)list).StrokeInfo).Draw = false;
		((NRenderInfo)list.SortedColumnFillInfo).Draw = false;
		AppHelpers.ScaleTreeListHeaders(list, list.ColumnHeaderHeight);
		NTreeListGridInfo gridInfo = list.GridInfo;
		gridInfo.HLineStyle = (TreeListGridLineHStyle)0;
		gridInfo.VLineStyle = (TreeListGridLineVStyle)0;
		list.GridInfo = gridInfo;
		// Column 0 holds the caption and column 1 the value; the Compare methods color
		// SubItems[1], the value cell.
		list.Columns.Add(new NTreeListColumn());
		list.Columns.Add(new NTreeListColumn());
		((NRenderInfo)list.OddRowFillInfo).Draw = false;
		((NRenderInfo)list.EvenRowFillInfo).Draw = false;
		list.AutoSizeColumns = false;
		((NScrollableControl)list).VScrollVisibility = (ScrollVisibility)0;
		((NScrollableControl)list).HScrollVisibility = (ScrollVisibility)0;
		((NItemsControl)list).ShowFocusedItemCues = false;
		return list;
	}

	/// <summary>
	/// Splits the list width evenly with integer division, e.g. width 293 over 2 columns gives 146
	/// each and leaves 1 pixel unused; a null list or one with no columns is left unchanged.
	/// </summary>
	internal static void DistributeColumnWidths(NTreeList list)
	{
		if (list != null && list.Columns.Count > 0)
		{
			int width = ((Control)list).Width;
			int columnWidth = width / list.Columns.Count;
			for (int i = 0; i < list.Columns.Count; i++)
			{
				list.Columns[i].Width = columnWidth;
			}
		}
	}

	/// <summary>
	/// Lays out the control top to bottom: a picture strip 170 high when wider than 228 pixels,
	/// else 140, then the tree list 2 pixels below it filling the rest. Example: 293 by 555 gives a
	/// 293 by 170 strip and a tree at y 172, 383 high.
	/// </summary>
	private void ConduitPreview_Resize(object sender, EventArgs e)
	{
		int num;
		if (Width > 228)
		{
			num = 170;
		}
		else
		{
			num = 140;
		}
		picArea.Size = new Size(Width, num);
		((Control)inpGraph).Size = new Size(Width, num);
		num += 2;
		((Control)treeList).Location = new Point(0, num);
		((Control)treeList).Size = new Size(Width, Height - num);
		DistributeColumnWidths(treeList);
	}

	/// <summary>
	/// Each call adds another subscription; the Action is wrapped through its Invoke method so it
	/// fits the MouseMove event.
	/// </summary>
	public void AddTreeMouseMoveHandler(Action<object, MouseEventArgs> handler)
	{
		((Control)treeList).MouseMove += handler.Invoke;
	}

	/// <summary>
	/// Forwards a mouse move into the tree list as if the list had received it, but only when the
	/// row differs from the last forwarded one.
	/// </summary>
	public void RaiseTreeMouseMove(int rowIndex, MouseEventArgs e)
	{
		if (rowIndex == lastRowIndex)
		{
			return;
		}
		lastRowIndex = rowIndex;
		// OnMouseMove is protected, so it is reached through reflection on the runtime type; if it
		// is not found, nothing is forwarded.
		System.Reflection.MethodInfo method = ((object)treeList).GetType().GetMethod("OnMouseMove", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		if (method != null)
		{
			method.Invoke(treeList, new object[1] { e });
		}
	}

	/// <summary>
	/// Fills the attribute tree and the preview for shape; matches starts false and only
	/// FillAttributes can set it true. Any exception in the steps below is caught and shown as text
	/// in lblErr instead of propagating.
	/// </summary>
	public void ShowShapeDetails(TGIS_Shape shape, TGIS_Shape suggestedShape, SuggestionSettings settings, out bool matches)
	{
		formMain = AppContext.MainForm;
		project = formMain.GetActiveProject();
		currentShape = shape;
		matches = false;
		try
		{
			// The tree is filled before HideAll and the early returns, so attributes and
			// comparison colors appear even when no picture is drawn.
			FillAttributes(shape, suggestedShape, settings, ref matches);
			HideAll();
			BackColor = NUIManager.Palette.Control;
			((Control)treeList).BackColor = formMain.color_3;
			// No preview is drawn for a null shape, a missing form or project, or a layer whose
			// name fails IsKindFiveName.
			if (shape == null || formMain == null || !formMain.IsKindFiveName(((TGIS_Layer)shape.Layer).Name) || project == null)
			{
				return;
			}
			if (formMain.IsEpanetEngine())
			{
				// EPANET pipes always show the force-main picture with index -1, which sends
				// ShowGeometry to its diameter-only branch.
				lengthUnit = ModelConstants.PipeColumnList()[6].GetUnitName(project.UnitSystem);
				ShowGeometry(Resources.Force_Main, -1);
				return;
			}
			if (project != null)
			{
				// lengthUnit takes one of two AppConstants values depending on whether the project
				// uses SI.
				if (project.UnitSystem == FieldCatalog.TUnitSystem.SI)
				{
					lengthUnit = AppConstants.ApplyLabel;
				}
				else
				{
					lengthUnit = AppConstants.CancelLabel;
				}
			}
			else
			{
				lengthUnit = "";
			}
			string xSection = AppHelpers.GetShapeFieldString(shape, "XSection");
			// Irregular sections have no fixed picture; they plot the named transect in the chart
			// instead.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(xSection, "Irregular"))
			{
				string transectName = AppHelpers.GetShapeFieldString(shape, "Transect");
				// TryGetValue leaves value null when the name is absent, so the cast yields null
				// and the missing-transect message is shown.
				project.Lists[24].TryGetValue(transectName, out var value);
				TTransect transect = (TTransect)(object)value;
				if (transect == null)
				{
					ShowError(string.Format(Localizer2.GetLocalizedString("6391"), transectName));
					return;
				}
				((Control)inpGraph).Visible = true;
				picArea.Visible = false;
				double lengthFactor = Convert.ToDouble(AppHelpers.GetShapeFieldString(shape, SwmmReportImporter.GetNodeInflowColumns()[4].ShortName));
				AttributesControl.PlotTransectChart(inpGraph, transect, lengthUnit, lengthFactor, false);
			}
			else if (AppHelpers.EqualsIgnoreCaseTrimmed(xSection, "CUSTOM"))
			{
				string curveName = AppHelpers.GetShapeFieldString(shape, "ShapeCurve");
				project.Lists[18].TryGetValue(curveName, out var value2);
				TCurve curve = (TCurve)(object)value2;
				if (curve == null)
				{
					ShowError(string.Format(Localizer2.GetLocalizedString("6392"), curveName));
					return;
				}
				((Control)inpGraph).Visible = true;
				picArea.Visible = false;
				// The curve is copied into a throwaway grid scaled by Geom1, which is zero when
				// unreadable, and the grid is what gets plotted.
				float depth = AppHelpers.ToFloatOrZero(shape.GetField("Geom1"));
				DataGridView grid = new DataGridView();
				FormCurve.FillGridFromCurve(grid, curve, depth);
				FormCurve.ConfigureGraphLayout(inpGraph, "", "", FieldCatalog.GetShapeCurveCaption() + " " + curve.ID, true, formMain);
				FormCurve.PlotGridData(inpGraph, grid, depth);
			}
			else
			{
				// Section names with no picture leave the preview empty, as HideAll left it.
				if (TryGetShapeImage(xSection, out var image, out var shapeIndex))
				{
					ShowGeometry(image, shapeIndex);
				}
			}
		}
		catch (Exception ex)
		{
			ShowError(AppHelpers.GetExceptionDetails(ex));
		}
	}

	/// <summary>
	/// Maps a section name, compared case-insensitively and trimmed, to its picture and to the
	/// index that ShowGeometry uses to place labels. Unknown names return false with a null image
	/// and index -1.
	/// </summary>
	private bool TryGetShapeImage(string shapeName, out Image image, out int shapeIndex)
	{
		image = null;
		shapeIndex = -1;
		if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "Circular"))
		{
			image = Resources.circular;
			shapeIndex = 7;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "Filled_Circular"))
		{
			image = Resources.Filled_Circular;
			shapeIndex = 9;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "RECT_CLOSED"))
		{
			image = Resources.Rect_Closed;
			shapeIndex = 10;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "RECT_OPEN"))
		{
			image = Resources.Rect_Open;
			shapeIndex = 0;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "TRAPEZOIDAL"))
		{
			image = Resources.trapezoidal;
			shapeIndex = 1;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "TRIANGULAR"))
		{
			image = Resources.Triangular;
			shapeIndex = 2;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "HORIZ_ELLIPSE"))
		{
			image = Resources.Horiz_Ellipse;
			shapeIndex = 11;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "VERT_ELLIPSE"))
		{
			image = Resources.Vert_Ellipse;
			shapeIndex = 12;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "ARCH"))
		{
			image = Resources.Arch;
			shapeIndex = 13;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "PARABOLIC"))
		{
			image = Resources.Parabolic;
			shapeIndex = 3;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "POWER"))
		{
			image = Resources.Power;
			shapeIndex = 4;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "RECT_TRIANGULAR"))
		{
			image = Resources.Rect_Triangular;
			shapeIndex = 14;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "RECT_ROUND"))
		{
			image = Resources.Rect_Round;
			shapeIndex = 15;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "MODBASKETHANDLE"))
		{
			image = Resources.ModBasketHandle;
			shapeIndex = 16;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "EGG"))
		{
			image = Resources.Egg;
			shapeIndex = 17;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "HORSESHOE"))
		{
			image = Resources.HorseShoe;
			shapeIndex = 18;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "GOTHIC"))
		{
			image = Resources.Gothic;
			shapeIndex = 19;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "CATENARY"))
		{
			image = Resources.Catenary;
			shapeIndex = 20;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "SEMIELLIPTICAL"))
		{
			image = Resources.Semielliptical;
			shapeIndex = 21;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "BASKETHANDLE"))
		{
			image = Resources.BasketHandle;
			shapeIndex = 22;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "SEMICIRCULAR"))
		{
			image = Resources.SemiCircular;
			shapeIndex = 23;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "FORCE_MAIN"))
		{
			image = Resources.Force_Main;
			shapeIndex = 8;
		}
		else if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, "DUMMY"))
		{
			// DUMMY has no stored picture; a dotted circle is drawn at the control's current size.
			image = CreateDummyImage();
			shapeIndex = 25;
		}
		return image != null;
	}

	/// <summary>
	/// Draws a dotted circle 80 percent of the smaller side, centered along the longer side.
	/// Example: 300 by 170 gives x = (300-170)/2 + 17 = 82, y = 17 and a 136 diameter.
	/// </summary>
	private Image CreateDummyImage()
	{
		float x;
		float y;
		float width = Width;
		float height = Height;
		// Square sizes take a 10 percent margin on both axes; the other branches center along the
		// longer side first, then add the margin.
		if (width == height)
		{
			x = (y = 0.1f * width);
			width = (height = 0.8f * width);
		}
		else if (width > height)
		{
			x = (width - height) / 2f;
			y = height * 0.1f;
			x += y;
			width = (height = 0.8f * height);
		}
		else
		{
			y = (height - width) / 2f;
			x = width * 0.1f;
			y += x;
			width = (height = 0.8f * width);
		}
		Bitmap bitmap = new Bitmap(Width, Height);
		Graphics graphics = Graphics.FromImage(bitmap);
		graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
		Pen pen = new Pen(Color.Black);
		pen.Width = 2f;
		pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
		graphics.DrawEllipse(pen, x, y, width, height);
		return bitmap;
	}

	/// <summary>
	/// Centers lblErr over the whole control using the measured text width and brings it above the
	/// picture and chart.
	/// </summary>
	private void ShowError(string message)
	{
		lblErr.Visible = true;
		lblErr.Text = message;
		lblErr.BringToFront();
		// A disabled label draws its text grayed.
		lblErr.Enabled = false;
		int textWidth = AppHelpers.MeasureTextWidth(message, lblErr.Font);
		int x = (Width - textWidth) / 2;
		int y = (Height - lblErr.Height) / 2;
		lblErr.Location = new Point(x, y);
	}

	/// <summary>
	/// Shows the picture, then labels it with the Geom values of currentShape. ShowImage runs first
	/// because every label position below is computed from picArea's new size and location.
	/// </summary>
	private void ShowGeometry(Image image, int shapeIndex)
	{
		try
		{
			ShowImage(image);
			string geom1 = string.Empty;
			string geom2 = string.Empty;
			string geom3 = string.Empty;
			string geom4 = string.Empty;
			string shapeNote = string.Empty;
			// Index -1 means no section picture was matched; only the EPANET path below labels it.
			if (shapeIndex >= 0)
			{
				geom1 = AppHelpers.GetShapeFieldString(currentShape, "Geom1");
				geom2 = AppHelpers.GetShapeFieldString(currentShape, "Geom2");
				geom3 = AppHelpers.GetShapeFieldString(currentShape, "Geom3");
				geom4 = AppHelpers.GetShapeFieldString(currentShape, "Geom4");
				// Arch and the two ellipses may be replaced by a standard size: width comes from
				// Geom2, height from Geom1, and when a size is applied shapeNote is set and shown
				// in lblGeom3 below.
				if (shapeIndex == 13 || shapeIndex == 11 || shapeIndex == 12)
				{
					double shapeWidth = AppHelpers.ParseDoubleOrZero(geom2);
					double shapeHeight = AppHelpers.ParseDoubleOrZero(geom1);
					if (FormXsect.TryApplyStandardSize(shapeIndex, ref shapeWidth, ref shapeHeight, ref shapeNote, project.UnitSystem))
					{
						geom2 = shapeWidth.ToString() ?? "";
						geom1 = shapeHeight.ToString() ?? "";
					}
				}
			}
			else if (formMain.IsEpanetEngine())
			{
				// EPANET pipes show only their diameter, right-aligned beside the picture.
				geom1 = AppHelpers.GetShapeFieldString(currentShape, "Diameter");
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				PositionGeom1Right();
				return;
			}
			int x;
			int y;
			// Each index places its labels for its picture; an index with no case, such as 25 or
			// -1 outside EPANET, shows the picture alone.
			switch (shapeIndex)
			{
			case 7:
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				PositionGeom1Right();
				break;
			case 8:
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				PositionGeom1Right();
				break;
			// Two labels on the right edge: Geom1 at 40 percent of the picture height and Geom2
			// near its bottom, at seven eighths.
			case 9:
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = Width - 6 - lblGeom1.Width;
				y = (int)((float)picArea.Height * 0.8f / 2f + (float)picArea.Location.Y);
				lblGeom1.Location = new Point(x, y);
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = Width - lblGeom2.Width;
				y = picArea.Height * 7 / 8 + picArea.Location.Y - 6;
				lblGeom2.Location = new Point(x, y);
				break;
			// Width label centered above the picture, lifted 10 pixels when the picture is under
			// 100 high; height label at 90 percent across, halfway down plus 6.
			case 0:
			case 10:
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 10;
				y = picArea.Location.Y;
				if (picArea.Height < 100)
				{
					y -= 10;
				}
				lblGeom2.Location = new Point(x, y);
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y + 6;
				lblGeom1.Location = new Point(x, y);
				break;
			case 11:
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 10;
				y = picArea.Location.Y;
				if (picArea.Height < 100)
				{
					y -= 10;
				}
				lblGeom2.Location = new Point(x, y);
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				lblGeom3.Visible = true;
				lblGeom3.Text = shapeNote;
				lblGeom3.Location = new Point((Width - lblGeom3.Width) / 2, 6);
				break;
			case 12:
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 9;
				y = picArea.Location.Y - 1;
				lblGeom2.Location = new Point(x, y);
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				lblGeom3.Visible = true;
				lblGeom3.Text = shapeNote;
				lblGeom3.Location = new Point((Width - lblGeom3.Width) / 2, 2);
				break;
			case 13:
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 9;
				y = picArea.Location.Y - 1;
				lblGeom2.Location = new Point(x, y);
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				lblGeom3.Visible = true;
				lblGeom3.Text = shapeNote;
				x = 2;
				if (Width > lblGeom3.Width)
				{
					x = (Width - lblGeom3.Width) / 2;
				}
				lblGeom3.Location = new Point(x, 2);
				break;
			// Trapezoid: lblLeft and lblRight mark the two side slopes, with Geom3 and Geom4
			// placed 23 pixels (20 + 3) below them. The y value steps down for Geom3, back up 23
			// for lblRight, then down again for Geom4.
			case 1:
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 10;
				y = picArea.Location.Y;
				if (picArea.Height < 100)
				{
					y -= 10;
				}
				lblGeom2.Location = new Point(x, y);
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				lblLeft.Visible = true;
				x = (int)((double)picArea.Width * 0.05) + picArea.Location.X - 6;
				y = picArea.Height * 3 / 4 + picArea.Location.Y + 2;
				lblLeft.Location = new Point(x, y);
				lblGeom3.Visible = true;
				lblGeom3.Text = geom3;
				// Geom3 sits 12 pixels right of lblLeft; Geom4 sits 18 pixels (12 + 6) left of
				// lblRight.
				x += 12;
				y = y + 20 + 3;
				lblGeom3.Location = new Point(x, y);
				lblRight.Visible = true;
				x = (int)((double)picArea.Width * 0.77) + picArea.Location.X;
				y = y - 20 - 3;
				lblRight.Location = new Point(x, y);
				lblGeom4.Visible = true;
				lblGeom4.Text = geom4;
				x = x - 12 - 6;
				y = y + 20 + 3;
				lblGeom4.Location = new Point(x, y);
				break;
			case 2:
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 10;
				y = picArea.Location.Y;
				if (picArea.Height < 100)
				{
					y -= 10;
				}
				lblGeom2.Location = new Point(x, y);
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				break;
			case 3:
			case 4:
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 9;
				y = picArea.Location.Y - 1;
				lblGeom2.Location = new Point(x, y);
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				break;
			// Here lblGeom2 carries Geom3 near the lower right and lblGeom3 carries Geom2 centered
			// above the picture.
			case 14:
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.85) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				lblGeom2.Visible = true;
				lblGeom2.Text = geom3 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.98) + picArea.Location.X;
				y = picArea.Height * 7 / 8 + picArea.Location.Y - 6;
				lblGeom2.Location = new Point(x, y);
				lblGeom3.Visible = true;
				lblGeom3.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom3.Width) / 2 + picArea.Location.X - 9;
				y = picArea.Location.Y - 1;
				lblGeom3.Location = new Point(x, y);
				break;
			case 15:
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.89) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y;
				lblGeom1.Location = new Point(x, y);
				lblGeom2.Visible = true;
				lblGeom2.Text = geom3 + " " + lengthUnit;
				// This white background stays until HideAll sets lblGeom2 back to transparent on
				// the next ShowShapeDetails call.
				lblGeom2.BackColor = Color.White;
				x = (int)((double)picArea.Width * 0.3) + picArea.Location.X;
				y = picArea.Height * 6 / 8 + picArea.Location.Y - 6;
				lblGeom2.Location = new Point(x, y);
				lblGeom3.Visible = true;
				lblGeom3.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom3.Width) / 2 + picArea.Location.X - 9;
				y = picArea.Location.Y - 1;
				lblGeom3.Location = new Point(x, y);
				break;
			case 16:
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y + 6;
				lblGeom1.Location = new Point(x, y);
				lblGeom2.Visible = true;
				lblGeom2.Text = geom2 + " " + lengthUnit;
				x = (picArea.Width - lblGeom2.Width) / 2 + picArea.Location.X - 10;
				y = picArea.Location.Y;
				if (picArea.Height < 100)
				{
					y -= 10;
				}
				lblGeom2.Location = new Point(x, y);
				break;
			case 17:
			case 18:
			case 19:
			case 20:
			case 21:
			case 22:
			case 23:
				lblGeom1.Visible = true;
				lblGeom1.Text = geom1 + " " + lengthUnit;
				x = (int)((double)picArea.Width * 0.9) + picArea.Location.X;
				y = picArea.Height / 2 + picArea.Location.Y - 6;
				lblGeom1.Location = new Point(x, y);
				break;
			}
		}
		catch (Exception ex)
		{
			ShowError(AppHelpers.GetExceptionDetails(ex));
		}
	}

	/// <summary>
	/// Puts lblGeom1 flush with the right edge, 6 pixels above the picture's vertical middle.
	/// </summary>
	private void PositionGeom1Right()
	{
		int x = Width - lblGeom1.Width;
		int y = picArea.Height / 2 + picArea.Location.Y - 6;
		lblGeom1.Location = new Point(x, y);
	}

	/// <summary>
	/// Sizes picArea to fit the image inside the chart's bounds, centered on them. Images that
	/// already fit keep their own size; larger ones are fitted and then cut to 80 percent.
	/// </summary>
	private void ShowImage(Image image)
	{
		int width = image.Width;
		int height = image.Height;
		int num = ((Control)inpGraph).Width;
		int num2 = ((Control)inpGraph).Height;
		// Example: a 200 by 100 image in a 150 by 170 chart: 100*150/200 = 75 fits, giving 150 by
		// 75; the size changed, so height becomes 60 and width 200*60/100 = 120, placed at (15,
		// 55).
		if (width <= num && height <= num2)
		{
			num2 = image.Height;
			num = image.Width;
		}
		else
		{
			// Integer arithmetic, so the fitted height is truncated before it is compared.
			double num3 = height * num / width;
			if (num3 < (double)num2)
			{
				num2 = (int)num3;
			}
			else
			{
				num = width * num2 / height;
			}
			if (num != width || num2 != height)
			{
				num2 = (int)(0.8 * (double)num2);
				num = width * num2 / height;
			}
		}
		// Docking is cleared so the explicit size and location below take effect.
		picArea.Dock = DockStyle.None;
		picArea.Height = num2;
		picArea.Width = num;
		picArea.Location = new Point((((Control)inpGraph).Width - num) / 2, (((Control)inpGraph).Height - num2) / 2);
		picArea.BackgroundImage = image;
		picArea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
		picArea.Visible = true;
	}

	/// <summary>
	/// Resets the preview area between shapes: hides every label, the picture, the chart and the
	/// error text.
	/// </summary>
	private void HideAll()
	{
		lblLeft.Visible = false;
		lblRight.Visible = false;
		lblGeom1.Visible = false;
		lblGeom2.Visible = false;
		lblGeom3.Visible = false;
		lblGeom4.Visible = false;
		picArea.Visible = false;
		((Control)inpGraph).Visible = false;
		lblErr.Visible = false;
		// Undoes the white background that the rect-round layout sets on lblGeom2.
		lblGeom2.BackColor = Color.Transparent;
	}

	/// <summary>
	/// Rebuilds the tree from the layer's fields, then colors compared rows when a suggested shape
	/// and settings are given. matches is set true only when all three inputs are non-null, and
	/// each failed comparison clears it.
	/// </summary>
	private void FillAttributes(TGIS_Shape shape, TGIS_Shape suggestedShape, SuggestionSettings settings, ref bool matches)
	{
		// Used as the index into each field's Suffixes, so the unit text follows the project's
		// unit system.
		int unitIndex = (int)formMain.GetActiveProject().UnitSystem;
		// A null shape hides the tree and the error text and leaves matches unchanged.
		if (shape == null)
		{
			((Control)treeList).Visible = false;
			lblErr.Visible = false;
			return;
		}
		((Control)treeList).Visible = true;
		treeList.Nodes.Clear();
		((Control)treeList).Invalidate();
		// Field names of this layer; only definitions whose layer field exists here get a row.
		Dictionary<string, int> fieldIndexMap = LayerUtils.GetFieldIndexMap(shape.Layer);
		FieldCatalog.FieldDefinition[] fields;
		if (formMain.IsEpanetEngine())
		{
			fields = ModelConstants.PipeColumnList();
		}
		else
		{
			fields = FieldCatalog.ConduitFields();
		}
		for (int i = 0; i < fields.Length; i++)
		{
			FieldCatalog.FieldDefinition field = fields[i];
			// Fields with style 0 or filtered by IsFieldShown get no row, so comparisons on them
			// find no row and are skipped.
			if ((int)field.Style == 0 || !IsFieldShown(i))
			{
				continue;
			}
			string fieldName = field.GetLayerFieldName();
			// The name is removed once used, so a second definition mapping to the same layer
			// field adds no second row.
			if (fieldIndexMap.ContainsKey(fieldName))
			{
				fieldIndexMap.Remove(fieldName);
				string value = AppHelpers.GetShapeFieldString(shape, fieldName);
				string unit = field.Suffixes[unitIndex];
				string caption = field.CaptionText;
				if (!string.IsNullOrEmpty(unit))
				{
					caption += unit;
				}
				// The field position i is passed along; the comparisons below look rows up by
				// these same positions through FindNodeByTag.
				ProjectInfo.AddRow(treeList, caption, value, i);
			}
		}
		if (shape != null && suggestedShape != null && settings != null)
		{
			matches = true;
			if (formMain.IsSwmmEngine() && settings.UseXSection)
			{
				// Row positions differ by engine: SWMM uses 16 for XSection, 17 for Geom1, 6 for
				// roughness, 28 for slope, 22 for transect and 23 for shape curve; EPANET uses 6
				// for diameter and 7 for roughness.
				int rowIndex = FindNodeByTag(16);
				CompareText(AppHelpers.GetShapeFieldString(shape, "XSection"), AppHelpers.GetShapeFieldString(suggestedShape, "XSection"), rowIndex, ref matches);
			}
			if (settings.UseDiameter)
			{
				int rowIndex2 = -1;
				double value1;
				double value2;
				if (formMain.IsEpanetEngine())
				{
					rowIndex2 = FindNodeByTag(6);
					value1 = AppHelpers.ToDoubleOrZero(shape.GetField("Diameter"));
					value2 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Diameter"));
				}
				else
				{
					rowIndex2 = FindNodeByTag(17);
					value1 = AppHelpers.ToDoubleOrZero(shape.GetField("Geom1"));
					value2 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Geom1"));
				}
				// A missing row makes FindNodeByTag return -1, and the Compare methods then
				// neither color anything nor change matches.
				ComparePercent(value1, value2, settings.DiameterTolerance, rowIndex2, ref matches);
			}
			if (settings.UseRoughness)
			{
				int rowIndex3 = -1;
				double value3;
				double value4;
				if (formMain.IsEpanetEngine())
				{
					rowIndex3 = FindNodeByTag(7);
					value3 = AppHelpers.ToDoubleOrZero(shape.GetField("Roughness"));
					value4 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Roughness"));
				}
				else
				{
					rowIndex3 = FindNodeByTag(6);
					value3 = AppHelpers.ToDoubleOrZero(shape.GetField("Roughness"));
					value4 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Roughness"));
				}
				ComparePercent(value3, value4, settings.RoughnessTolerance, rowIndex3, ref matches);
			}
			if (formMain.IsSwmmEngine() && settings.UseSlope)
			{
				int rowIndex4 = FindNodeByTag(28);
				double value5 = AppHelpers.ToDoubleOrZero(shape.GetField("Slope"));
				double value6 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Slope"));
				CompareAbsolute(value5, value6, settings.SlopeTolerance, rowIndex4, ref matches);
			}
			if (formMain.IsSwmmEngine() && settings.UseTransect)
			{
				int rowIndex5 = FindNodeByTag(22);
				CompareText(AppHelpers.GetShapeFieldString(shape, "Transect"), AppHelpers.GetShapeFieldString(suggestedShape, "Transect"), rowIndex5, ref matches);
			}
			if (formMain.IsSwmmEngine() && settings.UseShapeCurve)
			{
				int rowIndex6 = FindNodeByTag(23);
				CompareText(AppHelpers.GetShapeFieldString(shape, "ShapeCurve"), AppHelpers.GetShapeFieldString(suggestedShape, "ShapeCurve"), rowIndex6, ref matches);
			}
		}
		((Control)treeList).Refresh();
	}

	/// <summary>
	/// Hides field positions 0 to 4 for both engines and, for SWMM only, positions 9 and 10 as
	/// well.
	/// </summary>
	private bool IsFieldShown(int fieldIndex)
	{
		if (formMain.IsEpanetEngine())
		{
			switch (fieldIndex)
			{
			case 0:
			case 1:
			case 2:
			case 3:
			case 4:
				return false;
			}
		}
		else if (fieldIndex == 0 || fieldIndex == 1 || fieldIndex == 2 || fieldIndex == 3 || fieldIndex == 4 || fieldIndex == 9 || fieldIndex == 10)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the first row whose Tag equals tag, or -1 if none does.
	/// </summary>
	private int FindNodeByTag(int tag)
	{
		int result = -1;
		for (int i = 0; i < treeList.Nodes.Count; i++)
		{
			if ((int)((NLightUIObject)treeList.Nodes[i]).Tag == tag)
			{
				result = i;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Colors the value cell: ok when the two strings are exactly equal (ordinal, case-sensitive),
	/// otherwise error with matches cleared; text has no warning tier.
	/// </summary>
	private void CompareText(string value1, string value2, int rowIndex, ref bool matches)
	{
		if (rowIndex >= 0 && rowIndex < treeList.Nodes.Count)
		{
			NTreeListNode node = (NTreeListNode)(object)treeList.Nodes[rowIndex];
			if (node.SubItems[1].FillInfo == null)
			{
				node.SubItems[1].FillInfo = new NFillInfo();
			}
			node.SubItems[1].FillInfo.FillStyle = (FillStyle)1;
			if (value1 == value2)
			{
				((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.okColor;
				return;
			}
			((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.errorColor;
			matches = false;
		}
	}

	/// <summary>
	/// Colors the value cell by percent difference relative to value2, the suggested value.
	/// Example: 0.9 against 1.0 is 10 percent, a warning with tolerance 10 and an error with
	/// tolerance 5.
	/// </summary>
	private void ComparePercent(double value1, double value2, double tolerance, int rowIndex, ref bool matches)
	{
		if (rowIndex >= 0 && rowIndex < treeList.Nodes.Count)
		{
			NTreeListNode node = (NTreeListNode)(object)treeList.Nodes[rowIndex];
			if (node.SubItems[1].FillInfo == null)
			{
				node.SubItems[1].FillInfo = new NFillInfo();
			}
			node.SubItems[1].FillInfo.FillStyle = (FillStyle)1;
			// When value2 is zero and value1 is not, the difference is infinite and the row is an
			// error; two zeros are caught first by the equality test and show ok.
			double difference = Math.Abs((value1 - value2) * 100.0 / value2);
			if (value1 == value2)
			{
				((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.okColor;
			}
			else if (difference <= tolerance)
			{
				((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.warningColor;
			}
			else
			{
				((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.errorColor;
				matches = false;
			}
		}
	}

	/// <summary>
	/// Same three tiers as ComparePercent but on the plain difference, e.g. slopes 0.012 and 0.010
	/// differ by 0.002, a warning under tolerance 0.005.
	/// </summary>
	private void CompareAbsolute(double value1, double value2, double tolerance, int rowIndex, ref bool matches)
	{
		if (rowIndex >= 0 && rowIndex < treeList.Nodes.Count)
		{
			NTreeListNode node = (NTreeListNode)(object)treeList.Nodes[rowIndex];
			if (node.SubItems[1].FillInfo == null)
			{
				node.SubItems[1].FillInfo = new NFillInfo();
			}
			node.SubItems[1].FillInfo.FillStyle = (FillStyle)1;
			double difference = Math.Abs(value1 - value2);
			if (value1 == value2)
			{
				((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.okColor;
			}
			else if (difference <= tolerance)
			{
				((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.warningColor;
			}
			else
			{
				((NRenderInfo)node.SubItems[1].FillInfo).Color = formMain.errorColor;
				matches = false;
			}
		}
	}

	/// <summary>
	/// Runs the checks of FillAttributes without any UI. Unlike FillAttributes it checks no engine,
	/// always reads Geom1 for the diameter, and treats a value within tolerance as a match.
	/// </summary>
	internal void CompareShapes(TGIS_Shape shape, TGIS_Shape suggestedShape, SuggestionSettings settings, ref bool matches)
	{
		if (shape != null && suggestedShape != null && settings != null)
		{
			matches = true;
			// Text fields must be exactly equal, case-sensitive, to keep matches.
			if (settings.UseXSection && AppHelpers.GetShapeFieldString(shape, "XSection") != AppHelpers.GetShapeFieldString(suggestedShape, "XSection"))
			{
				matches = false;
			}
			if (settings.UseDiameter)
			{
				double value1 = AppHelpers.ToDoubleOrZero(shape.GetField("Geom1"));
				double value2 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Geom1"));
				CheckPercent(value1, value2, settings.DiameterTolerance, ref matches);
			}
			if (settings.UseRoughness)
			{
				double value3 = AppHelpers.ToDoubleOrZero(shape.GetField("Roughness"));
				double value4 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Roughness"));
				CheckPercent(value3, value4, settings.RoughnessTolerance, ref matches);
			}
			if (settings.UseSlope)
			{
				double value5 = AppHelpers.ToDoubleOrZero(shape.GetField("Slope"));
				double value6 = AppHelpers.ToDoubleOrZero(suggestedShape.GetField("Slope"));
				CheckAbsolute(value5, value6, settings.SlopeTolerance, ref matches);
			}
			if (settings.UseTransect && AppHelpers.GetShapeFieldString(shape, "Transect") != AppHelpers.GetShapeFieldString(suggestedShape, "Transect"))
			{
				matches = false;
			}
			if (settings.UseShapeCurve && AppHelpers.GetShapeFieldString(shape, "ShapeCurve") != AppHelpers.GetShapeFieldString(suggestedShape, "ShapeCurve"))
			{
				matches = false;
			}
		}
	}

	/// <summary>
	/// Clears matches when the percent difference from value2 exceeds tolerance. Two zeros give
	/// NaN, which is not greater than tolerance, so matches is kept.
	/// </summary>
	private void CheckPercent(double value1, double value2, double tolerance, ref bool matches)
	{
		if (Math.Abs((value1 - value2) * 100.0 / value2) > tolerance)
		{
			matches = false;
		}
	}

	/// <summary>
	/// Clears matches when the values differ by more than tolerance; a difference equal to
	/// tolerance still matches.
	/// </summary>
	private void CheckAbsolute(double value1, double value2, double tolerance, ref bool matches)
	{
		if (Math.Abs(value1 - value2) > tolerance)
		{
			matches = false;
		}
	}

	/// <summary>
	/// Releases designer-created components before the base control.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout; label positions and sizes here are replaced at runtime by
	/// ConduitPreview_Resize and ShowGeometry, and lblErr's text by the constructor.
	/// </summary>
	private void InitializeComponent()
	{
		lblGeom4 = new System.Windows.Forms.Label();
		lblGeom3 = new System.Windows.Forms.Label();
		lblGeom2 = new System.Windows.Forms.Label();
		lblGeom1 = new System.Windows.Forms.Label();
		picArea = new System.Windows.Forms.PictureBox();
		inpGraph = new Gigasoft.ProEssentials.Pesgo();
		lblErr = new System.Windows.Forms.Label();
		lblLeft = new System.Windows.Forms.Label();
		lblRight = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)picArea).BeginInit();
		base.SuspendLayout();
		lblGeom4.AutoSize = true;
		lblGeom4.BackColor = System.Drawing.Color.White;
		lblGeom4.Location = new System.Drawing.Point(208, 192);
		lblGeom4.Name = "lblGeom4";
		lblGeom4.Size = new System.Drawing.Size(41, 13);
		lblGeom4.TabIndex = 11;
		lblGeom4.Text = "Geom4";
		lblGeom3.AutoSize = true;
		lblGeom3.Location = new System.Drawing.Point(134, 192);
		lblGeom3.Name = "lblGeom3";
		lblGeom3.Size = new System.Drawing.Size(41, 13);
		lblGeom3.TabIndex = 10;
		lblGeom3.Text = "Geom3";
		lblGeom2.AutoSize = true;
		lblGeom2.Location = new System.Drawing.Point(202, 54);
		lblGeom2.Name = "lblGeom2";
		lblGeom2.Size = new System.Drawing.Size(41, 13);
		lblGeom2.TabIndex = 9;
		lblGeom2.Text = "Geom2";
		lblGeom1.AutoSize = true;
		lblGeom1.Location = new System.Drawing.Point(121, 54);
		lblGeom1.Name = "lblGeom1";
		lblGeom1.Size = new System.Drawing.Size(41, 13);
		lblGeom1.TabIndex = 8;
		lblGeom1.Text = "Geom1";
		picArea.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
		picArea.Location = new System.Drawing.Point(170, 89);
		picArea.Name = "picArea";
		picArea.Size = new System.Drawing.Size(94, 90);
		picArea.TabIndex = 6;
		picArea.TabStop = false;
		((System.Windows.Forms.Control)inpGraph).Location = new System.Drawing.Point(29, 70);
		((System.Windows.Forms.Control)inpGraph).Name = "inpGraph";
		((System.Windows.Forms.Control)inpGraph).Size = new System.Drawing.Size(127, 109);
		((System.Windows.Forms.Control)inpGraph).TabIndex = 7;
		lblErr.AutoSize = true;
		lblErr.Location = new System.Drawing.Point(26, 182);
		lblErr.Name = "lblErr";
		lblErr.Size = new System.Drawing.Size(89, 13);
		lblErr.TabIndex = 12;
		lblErr.Text = "No output to plot.";
		lblLeft.AutoSize = true;
		lblLeft.Location = new System.Drawing.Point(140, 123);
		lblLeft.Name = "lblLeft";
		lblLeft.Size = new System.Drawing.Size(13, 13);
		lblLeft.TabIndex = 20;
		lblLeft.Text = "1";
		lblLeft.Visible = false;
		lblRight.AutoSize = true;
		lblRight.Location = new System.Drawing.Point(143, 151);
		lblRight.Name = "lblRight";
		lblRight.Size = new System.Drawing.Size(13, 13);
		lblRight.TabIndex = 21;
		lblRight.Text = "1";
		lblRight.Visible = false;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(lblRight);
		base.Controls.Add(lblLeft);
		base.Controls.Add(lblErr);
		base.Controls.Add(lblGeom4);
		base.Controls.Add(lblGeom3);
		base.Controls.Add(lblGeom2);
		base.Controls.Add(lblGeom1);
		base.Controls.Add(picArea);
		base.Controls.Add(inpGraph);
		base.Name = "ConduitPreview";
		base.Size = new System.Drawing.Size(293, 555);
		((System.ComponentModel.ISupportInitialize)picArea).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
