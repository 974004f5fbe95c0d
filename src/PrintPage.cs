/*
 * Lays out a printable page: it holds the printer, paper, orientation, margins and unit system,
 * keeps the child print objects as its Controls, and tracks which children are selected and
 * whether the layout has unsaved changes. Templates are XML files in a Pages folder under the
 * application data directory, each with a PNG thumbnail next to it. SaveFile writes the page
 * settings and then every child, and LoadFromSource rebuilds the page and its children from the
 * same format, passing the page element to ReadPageXml. CreateTemplate, LoadTemplate, LoadFromFile
 * and LoadFromReader first call ConfirmClose, which may offer to save and then disposes every
 * child. After a layout is built, loaded or rescaled, RunBackgroundRefresh redraws maps, scales,
 * legends, graphs and profiles on a BackgroundWorker, and copy and paste put the same XML, wrapped
 * in a Layers element, on the clipboard.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using PCSWMM.Print;
using PCSWMM.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;

public partial class PrintPage : TPrintObject
{
	public static float GetUnitScaleTwo()
	{
		return PrintPage.UnitScaleTwo;
	}

	public static float GetInchPerMmFactor()
	{
		return PrintPage.InchPerMmFactor;
	}

	public static float GetUnitScaleOne()
	{
		return PrintPage.UnitScaleOne;
	}

	public FieldCatalog.TUnitSystem GetUnitSystem()
	{
		return this.unitSystem;
	}

	public PrintDocument GetPrintDocument()
	{
		return this.printDocument;
	}

	public List<TPrintObject> GetSelectedObjects()
	{
		return this.selectedObjects;
	}

	public bool GetIsDirty()
	{
		return this.isDirty;
	}

	/// <summary>
	/// Computes the folder once and caches it in the static pagesFolder, creating the directory
	/// when it does not exist. The returned path ends with a backslash, so callers append a
	/// template name and ".tpl" or ".thm" directly. For example, the template "Site plan" is stored
	/// as &lt;folder&gt;Site plan.tpl and its thumbnail as &lt;folder&gt;Site plan.thm.
	/// </summary>
	public static string GetPagesFolder()
	{
		bool notCached = PrintPage.pagesFolder == null;
		if (notCached)
		{
			PrintPage.pagesFolder = Path.Combine(AppHelpers.GetAppDataDirectory(), "Pages\\");
			bool missing = !Directory.Exists(PrintPage.pagesFolder);
			if (missing)
			{
				Directory.CreateDirectory(PrintPage.pagesFolder);
			}
		}
		return PrintPage.pagesFolder;
	}

	public string GetTemplateName()
	{
		return this.templateName;
	}

	public void SetTemplateName(string name)
	{
		this.templateName = name;
	}

	/// <summary>
	/// The getter shows UnitsNames[0] for SI and UnitsNames[1] for anything else. The setter maps
	/// UnitsNames[0] to SI and every other string to usUS. It calls ChangeUnits only when the unit
	/// system really changes, because ChangeUnits converts every object on the page and marks the
	/// page dirty.
	/// </summary>
	[TypeConverter(typeof(UnitsToDisplayConverter))]
	[PropertyFilter(true)]
	[PrintCategory(0)]
	[PrintPropertyDescription(0, 0)]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[PrintDisplayName(0, 0)]
	public string UnitsToDisplay
	{
		get
		{
			bool isSi = this.unitSystem == FieldCatalog.TUnitSystem.SI;
			string result;
			if (isSi)
			{
				result = TPrintObject.UnitsNames[0];
			}
			else
			{
				result = TPrintObject.UnitsNames[1];
			}
			return result;
		}
		set
		{
			FieldCatalog.TUnitSystem newUnits;
			if (value == TPrintObject.UnitsNames[0])
			{
				newUnits = FieldCatalog.TUnitSystem.SI;
			}
			else
			{
				newUnits = FieldCatalog.TUnitSystem.usUS;
			}
			bool changed = this.unitSystem != newUnits;
			if (changed)
			{
				this.ChangeUnits(newUnits);
			}
		}
	}

	/// <summary>
	/// Assigning a name that differs from the current one runs ApplyPrinter with paper matching on.
	/// ApplyPrinter can refuse the printer and leave printerName unchanged when none of that
	/// printer's papers comes close enough to the current paper size. Assigning the same name does
	/// nothing.
	/// </summary>
	[PrintPropertyDescription(0, 1)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[TypeConverter(typeof(PrinterConverter))]
	[Browsable(false)]
	[PropertyFilter(true)]
	[PrintCategory(0)]
	[PrintDisplayName(0, 1)]
	public string Printer
	{
		get
		{
			return this.printerName;
		}
		set
		{
			string text = value;
			bool unchanged = this.printerName == text;
			if (!unchanged)
			{
				this.ApplyPrinter(text, true);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Always)]
	[Browsable(false)]
	[PrintPropertyDescription(0, 2)]
	[PropertyFilter(true)]
	[PrintCategory(0)]
	[PrintDisplayName(0, 2)]
	public TPrintResolution PrintResolution
	{
		get
		{
			return this.printResolution;
		}
		set
		{
			this.printResolution = value;
		}
	}

	/// <summary>
	/// PageSetup holds the paper, orientation and margins. Paper, PaperSize, IsLandscape and
	/// Margins below only pass values through to it for the property grid, so replacing PageSetup
	/// changes what all four of them report.
	/// </summary>
	public PageSetup PageSetup
	{
		get
		{
			return this.pageSetup;
		}
		set
		{
			this.pageSetup = value;
		}
	}

	[PrintDisplayName(0, 3)]
	[PrintPropertyDescription(0, 3)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[Browsable(false)]
	[TypeConverter(typeof(PaperConverter))]
	[PropertyFilter(true)]
	[PrintCategory(0)]
	public string Paper
	{
		get
		{
			return this.pageSetup.Paper;
		}
		set
		{
			this.pageSetup.Paper = value;
		}
	}

	[PropertyFilter(true)]
	[PrintPropertyDescription(0, 4)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[PrintDisplayName(0, 4)]
	[Browsable(false)]
	[PrintCategory(0)]
	public FloatSize PaperSize
	{
		get
		{
			return this.pageSetup.PaperSize;
		}
	}

	[PropertyFilter(true)]
	[PrintPropertyDescription(0, 5)]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[PrintCategory(0)]
	[PrintDisplayName(0, 5)]
	public bool IsLandscape
	{
		get
		{
			return this.pageSetup.IsLandscape;
		}
		set
		{
			this.pageSetup.IsLandscape = value;
		}
	}

	[PropertyFilter(true)]
	[PrintPropertyDescription(0, 6)]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Always)]
	[PrintCategory(0)]
	[PrintDisplayName(0, 6)]
	public PageMargins Margins
	{
		get
		{
			return this.pageSetup.Margins;
		}
		set
		{
			this.pageSetup.Margins = value;
		}
	}

	/// <summary>
	/// These overrides only re-expose the base members with PropertyFilter(false); get and set
	/// behave exactly as in the base class.
	/// </summary>
	[PropertyFilter(false)]
	public override PageMargins Padding
	{
		get
		{
			return base.Padding;
		}
		set
		{
			base.Padding = value;
		}
	}

	[PropertyFilter(false)]
	public override string Name
	{
		get
		{
			return base.Name;
		}
		set
		{
			base.Name = value;
		}
	}

	[PropertyFilter(false)]
	public override FloatPoint RealLocation
	{
		get
		{
			return base.RealLocation;
		}
		set
		{
			base.RealLocation = value;
		}
	}

	[PropertyFilter(false)]
	public override FloatSize RealSize
	{
		get
		{
			return base.RealSize;
		}
		set
		{
			base.RealSize = value;
		}
	}

	[PropertyFilter(false)]
	public override Color BGColor
	{
		get
		{
			return base.BGColor;
		}
		set
		{
			base.BGColor = value;
		}
	}

	[PropertyFilter(false)]
	public override bool DropShadow
	{
		get
		{
			return base.DropShadow;
		}
		set
		{
			base.DropShadow = value;
		}
	}

	[PropertyFilter(false)]
	public override BorderSettings Border
	{
		get
		{
			return base.Border;
		}
		set
		{
			base.Border = value;
		}
	}

	public Color GetMarginColor()
	{
		return this.marginColor;
	}

	/// <summary>
	/// These methods follow the ShouldSerialize + property-name convention that the PropertyGrid
	/// and component serialization look for. Returning false makes each value count as a default,
	/// so the grid does not show it in bold and component serialization skips it. Templates store
	/// these values through WriteXml instead.
	/// </summary>
	public bool ShouldSerializeUnitsToDisplay()
	{
		return false;
	}

	public bool ShouldSerializePrinter()
	{
		return false;
	}

	public bool ShouldSerializeMarginColor()
	{
		return false;
	}

	public bool ShouldSerializePrintResolution()
	{
		return false;
	}

	public bool ShouldSerializePaper()
	{
		return false;
	}

	public bool ShouldSerializePaperSize()
	{
		return false;
	}

	public bool ShouldSerializeIsLandscape()
	{
		return false;
	}

	public bool ShouldSerializeMargins()
	{
		return false;
	}

	/// <summary>
	/// The page takes its unit system from the open project and falls back to usUS when no project
	/// is open. PageSetup is built from the same printDocument the page keeps. The selection list
	/// starts empty rather than holding the page, and print resolution starts at Printer.
	/// </summary>
	public PrintPage(PrintDocument printDocument, PropertyGrid propertyGrid, FormTemplate formTemplate)
	{
		this.formTemplate = formTemplate;
		this.printDocument = printDocument;
		base.IsPage = true;
		bool hasProject = AppContext.MainForm.GetProject() != null;
		if (hasProject)
		{
			this.unitSystem = AppContext.MainForm.GetProject().UnitSystem;
		}
		else
		{
			this.unitSystem = FieldCatalog.TUnitSystem.usUS;
		}
		this.pageSetup = new PageSetup(printDocument, propertyGrid, this);
		// This near-white grey is the colour that GetMarginColor returns.
		this.marginColor = Color.FromArgb(248, 248, 248);
		this.selectedObjects = new List<TPrintObject>();
		this.printResolution = TPrintResolution.Printer;
	}

	/// <summary>
	/// The page reports the first entry of the shared Categories list as its object name.
	/// </summary>
	public override string GetObjectName()
	{
		return TPrintObject.Categories[0];
	}

	/// <summary>
	/// Children are converted first, then the page's own geometry through the base class, then the
	/// paper size and the margins. unitSystem is updated only after all of these, so GetUnitSystem
	/// still reports the old system while they run. Controls that are not TPrintObject are left as
	/// they are. Afterwards the property grid is refreshed when a form is attached, and the page is
	/// marked dirty.
	/// </summary>
	private void ChangeUnits(FieldCatalog.TUnitSystem newUnits)
	{
		for (int i = 0; i < this.Controls.Count; i++)
		{
			bool isPrintObject = this.Controls[i] is TPrintObject;
			if (isPrintObject)
			{
				((TPrintObject)this.Controls[i]).ConvertUnits(newUnits);
			}
		}
		base.ConvertUnits(newUnits);
		this.PageSetup.ConvertSize(newUnits);
		this.PageSetup.Margins.ConvertUnits(newUnits);
		this.unitSystem = newUnits;
		bool hasForm = this.formTemplate != null;
		if (hasForm)
		{
			this.formTemplate.propGrid.Refresh();
		}
		this.MarkDirty();
	}

	/// <summary>
	/// Records the name without touching printDocument, unlike the Printer setter, which applies
	/// the printer's settings.
	/// </summary>
	public void SetPrinterNameOnly(string name)
	{
		this.printerName = name;
	}

	/// <summary>
	/// With matchPaper on, the current paper size is turned into hundredths of an inch, the unit
	/// used by System.Drawing.Printing.PaperSize. SI sizes are first divided by InchPerMM; then
	/// both sides are multiplied by 100 and truncated. For example, a US page of 8.5 by 11 gives
	/// 850 by 1100. With matchPaper off, both values are 0, and this turns matching off below.
	/// </summary>
	public void ApplyPrinter(string name, bool matchPaper)
	{
		int paperWidth;
		int paperHeight;
		if (matchPaper)
		{
			float width = this.PageSetup.PaperSize.Width;
			float height = this.PageSetup.PaperSize.Height;
			bool isSi = this.GetUnitSystem() == FieldCatalog.TUnitSystem.SI;
			if (isSi)
			{
				width /= InchPerMM;
				height /= InchPerMM;
			}
			width *= 100f;
			height *= 100f;
			paperWidth = (int)width;
			paperHeight = (int)height;
		}
		else
		{
			paperWidth = 0;
			paperHeight = 0;
		}
		List<string> paperNames = new List<string>();
		// An invalid printer name falls back to a new PrinterSettings for the default printer, but
		// printerName is still set to the requested name at the end.
		PrinterSettings printerSettings = new PrinterSettings();
		string matchedPaper = null;
		printerSettings.PrinterName = name;
		bool invalid = !printerSettings.IsValid;
		if (invalid)
		{
			printerSettings = new PrinterSettings();
		}
		// When the printer reports no paper sizes, a single letter paper from
		// PageSetup.CreateLetterPaperSize is listed and also taken as the match, so matching
		// cannot fail in that case.
		bool noPaperSizes = printerSettings.PaperSizes.Count == 0;
		if (noPaperSizes)
		{
			PaperSize defaultSize = PageSetup.CreateLetterPaperSize();
			paperNames.Add(defaultSize.PaperName);
			matchedPaper = defaultSize.PaperName;
		}
		else
		{
			foreach (object obj in printerSettings.PaperSizes)
			{
				PaperSize size = (PaperSize)obj;
				paperNames.Add(size.PaperName);
				// A paper matches when its width and height each differ by less than 3 hundredths
				// of an inch. For example, 850 by 1100 matches 851 by 1098. The matchedPaper ==
				// null test keeps the first match, and paperWidth > 0 skips matching when
				// matchPaper is off. Every paper name is collected either way.
				bool matches = matchedPaper == null && paperWidth > 0 && Math.Abs(size.Width - paperWidth) < 3 && Math.Abs(size.Height - paperHeight) < 3;
				if (matches)
				{
					matchedPaper = size.PaperName;
				}
			}
		}
		// When matching is on and nothing matched, a message names the printer, the paper and the
		// page setup. The method then returns before printDocument or printerName change, so the
		// previous printer stays in effect.
		if (matchPaper)
		{
			bool notFound = matchedPaper == null;
			if (notFound)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5669"), name, this.Paper, this.PageSetup.ToString()), MessageBoxIcon.Hand);
				return;
			}
			this.PageSetup.SetPaperName(matchedPaper);
		}
		// Only after a successful match are the new settings put on the document. Orientation and
		// margins are then applied again on top of them, and the shared static paperNames list is
		// replaced with this printer's paper names.
		this.printDocument.PrinterSettings = printerSettings;
		this.printerName = name;
		this.printDocument.DefaultPageSettings.Landscape = this.PageSetup.IsLandscape;
		this.PageSetup.ApplyMargins();
		TPrintObject.paperNames = paperNames.ToArray();
	}

	/// <summary>
	/// Fills one localized format string with the localized label for the given mode; each of the
	/// three modes has its own label. Any other mode returns null.
	/// </summary>
	internal string GetDefaultTemplateName(FormTemplate.TemplateMode mode)
	{
		string result = null;
		string format = Localizer2.GetLocalizedString("10941");
		if (mode != FormTemplate.TemplateMode.FirstOption)
		{
			if (mode != FormTemplate.TemplateMode.SecondOption)
			{
				if (mode == FormTemplate.TemplateMode.ThirdOption)
				{
					result = string.Format(format, Localizer2.GetLocalizedString("473"));
				}
			}
			else
			{
				result = string.Format(format, Localizer2.GetLocalizedString("475"));
			}
		}
		else
		{
			result = string.Format(format, Localizer2.GetLocalizedString("471"));
		}
		return result;
	}

	/// <summary>
	/// Nothing is built if ConfirmClose is cancelled or its save fails. Otherwise the page has
	/// already been emptied by the time the builder for the chosen mode runs.
	/// </summary>
	public void CreateTemplate(FormTemplate.TemplateMode mode)
	{
		bool cancelled = !this.ConfirmClose();
		if (!cancelled)
		{
			if (mode != FormTemplate.TemplateMode.FirstOption)
			{
				if (mode != FormTemplate.TemplateMode.SecondOption)
				{
					if (mode == FormTemplate.TemplateMode.ThirdOption)
					{
						this.CreateGraphTemplate();
					}
				}
				else
				{
					this.CreateProfileTemplate();
				}
			}
			else
			{
				this.CreateMapTemplate();
			}
		}
	}

	/// <summary>
	/// Returns a fraction of the page body's width, rounded to two decimals; ScaleHeight below does
	/// the same with the height. For a body 9 wide, ScaleWidth(0.5) gives 4.5.
	/// </summary>
	private float ScaleWidth(double fraction)
	{
		return (float)Math.Round(fraction * (double)this.RealSize.Width, 2);
	}

	private float ScaleHeight(double fraction)
	{
		return (float)Math.Round(fraction * (double)this.RealSize.Height, 2);
	}

	/// <summary>
	/// When a saved template with the default map name exists, it is loaded and its first
	/// PrintableMap is pointed at the current map view extent, with IsLoadingTemplate set around
	/// that assignment. Otherwise the method builds a landscape page with one-inch margins and a
	/// white, borderless, shadowless body. A map, a legend, a compass and a scale are placed on it
	/// at fixed fractions of the body size.
	/// </summary>
	internal void CreateMapTemplate()
	{
		string name = this.GetDefaultTemplateName(FormTemplate.TemplateMode.FirstOption);
		bool exists = this.TemplateExists(name);
		if (exists)
		{
			// When this is reached through CreateTemplate, the page is already clean, so the
			// ConfirmClose inside LoadTemplate clears it without asking.
			this.LoadTemplate(name);
			this.Name = name;
			foreach (object obj in this.Controls)
			{
				PrintableMap existingMap = obj as PrintableMap;
				bool isMap = existingMap != null;
				if (isMap)
				{
					existingMap.IsLoadingTemplate = true;
					existingMap.MapExtent = ExtentSelectorEditor.GetViewExtentItem();
					existingMap.IsLoadingTemplate = false;
					break;
				}
			}
		}
		else
		{
			this.Canvas.RebuildPageImage();
			this.PageSetup.IsLandscape = true;
			bool isSi = this.GetUnitSystem() == FieldCatalog.TUnitSystem.SI;
			if (isSi)
			{
				// In SI the margin is set to InchPerMM, the same factor ResizeToPaper uses to turn
				// inches into SI page units, so both unit systems get a one-inch margin.
				this.PageSetup.Margins.All = InchPerMM;
			}
			else
			{
				this.PageSetup.Margins.All = 1f;
			}
			this.PageSetup.MatchPaperSize(850, 1100);
			this.BGColor = Color.White;
			this.DropShadow = false;
			this.Border.Style = TBorderStyle.None;
			this.Border.Width = 20;
			this.Border.Color = Color.Black;
			this.ResizeToPaper();
			// Worked layout for a body that comes out at 9 by 6.5. The map sits at the origin,
			// 7.33 wide and 6.5 high. The legend starts at x 7.33 and is 9 - 7.33 = 1.67 wide. The
			// compass is 0.65 square and centred in the legend column at 7.33 + (1.67 - 0.65) / 2
			// = 7.84. The scale sits at y 6.0, is 0.5 high and is as wide as the legend.
			float height = (float)Math.Round((double)this.RealSize.Height, 2);
			PrintableMap map = new PrintableMap(this);
			float width = this.ScaleWidth(0.8144444444444444);
			map.SetRealLoc = new FloatPoint(0f, 0f);
			map.SetRealSize = new FloatSize(width, height);
			// The map gets its unique name before the legend copies it into MapName and before the
			// scale's Map is set, so both links carry the final name.
			map.Name = TPrintObject.GetUniqueName(map.Name, this);
			map.IsLoadingTemplate = true;
			map.MapExtent = ExtentSelectorEditor.GetViewExtentItem();
			map.IsLoadingTemplate = false;
			map.FrameStyle = TFrameStyle.Simple;
			map.Canvas = this.Canvas;
			this.Controls.Add(map);
			map.BringToFront();
			MapLegend legend = new MapLegend(this);
			legend.SetRealLoc = new FloatPoint(width, 0f);
			legend.SetRealSize = new FloatSize((float)Math.Round((double)(this.RealSize.Width - width), 2), height);
			legend.FrameStyle = TFrameStyle.Simple;
			legend.Canvas = this.Canvas;
			legend.MapName = map.Name;
			this.Controls.Add(legend);
			legend.BringToFront();
			AppContext.MainForm.MapPanel.ApplyLegendToLayer(legend);
			CompassObject compass = new CompassObject(this);
			width = this.ScaleWidth(0.07222222222222223);
			float x = (float)Math.Round((double)(legend.RealLocation.X + (legend.RealSize.Width - width) / 2f), 2);
			float y = this.ScaleHeight(0.8238461538461539);
			compass.SetRealLoc = new FloatPoint(x, y);
			compass.SetRealSize = new FloatSize(width, width);
			compass.Canvas = this.Canvas;
			this.Controls.Add(compass);
			compass.BringToFront();
			TScale scale = new TScale(this, true);
			float scaleY = this.ScaleHeight(0.9230769230769231);
			scale.SetRealLoc = new FloatPoint(legend.RealLocation.X, scaleY);
			height = this.ScaleHeight(0.07692307692307693);
			scale.SetRealSize = new FloatSize(legend.RealSize.Width, height);
			scale.Name = TPrintObject.GetUniqueName(scale.Name, this);
			scale.Canvas = this.Canvas;
			this.Controls.Add(scale);
			scale.BringToFront();
			scale.Map = map;
			this.templateName = null;
		}
		// Both branches end with the same steps. The page is marked clean and selected, the object
		// list and the property grid are rebuilt, the page image is invalidated, the body is
		// fitted to the paper again, the canvas view is reset and a background refresh is started.
		this.isDirty = false;
		this.IsSelected = true;
		this.formTemplate.RebuildObjectList();
		this.formTemplate.propGrid.Refresh();
		this.Canvas.InvalidatePageImage();
		this.ResizeToPaper();
		this.Canvas.ResetView();
		this.RunBackgroundRefresh();
	}

	/// <summary>
	/// Follows the map template's pattern, with a single ProfileObject filling the whole body and
	/// fed from the active hydraulic panel. When a saved template is loaded, only its first
	/// ProfileObject gets the new source. That branch returns before the finishing steps below; the
	/// finally block in LoadFromSource already refits the page, resets the view and starts a
	/// background refresh.
	/// </summary>
	private void CreateProfileTemplate()
	{
		string name = this.GetDefaultTemplateName(FormTemplate.TemplateMode.SecondOption);
		bool exists = this.TemplateExists(name);
		if (exists)
		{
			this.LoadTemplate(name);
			this.Name = name;
			foreach (object obj in this.Controls)
			{
				ProfileObject existingProfile = obj as ProfileObject;
				bool isProfile = existingProfile != null;
				if (isProfile)
				{
					existingProfile.SetProfileSource(AppContext.MainForm.HydraulicPanel.GetActivePanel());
					break;
				}
			}
			return;
		}
		else
		{
			this.Canvas.RebuildPageImage();
			this.PageSetup.IsLandscape = true;
			bool isSi = this.GetUnitSystem() == FieldCatalog.TUnitSystem.SI;
			if (isSi)
			{
				this.PageSetup.Margins.All = InchPerMM;
			}
			else
			{
				this.PageSetup.Margins.All = 1f;
			}
			this.PageSetup.MatchPaperSize(850, 1100);
			this.BGColor = Color.White;
			this.DropShadow = false;
			this.Border.Style = TBorderStyle.None;
			this.Border.Width = 20;
			this.Border.Color = Color.Black;
			this.ResizeToPaper();
			ProfileObject profile = new ProfileObject(this, ProfileView.GetReservedName());
			profile.SetRealLoc = new FloatPoint(0f, 0f);
			profile.SetRealSize = this.RealSize;
			profile.Name = TPrintObject.GetUniqueName(profile.Name, this);
			profile.DropShadow = false;
			profile.Border.Style = TBorderStyle.None;
			profile.Canvas = this.Canvas;
			profile.SetProfileSource(AppContext.MainForm.HydraulicPanel.GetActivePanel());
			this.Controls.Add(profile);
			this.templateName = null;
		}
		this.isDirty = false;
		this.IsSelected = true;
		this.formTemplate.RebuildObjectList();
		this.formTemplate.propGrid.Refresh();
		this.Canvas.InvalidatePageImage();
		this.ResizeToPaper();
		this.Canvas.ResetView();
		this.RunBackgroundRefresh();
	}

	/// <summary>
	/// Sets the orientation, resets all four margins to one inch (InchPerMM in SI), requests paper
	/// 850 by 1100 and refits the body. Any custom margins are overwritten.
	/// </summary>
	public void SetLandscape(bool landscape)
	{
		this.PageSetup.IsLandscape = landscape;
		bool isSi = this.GetUnitSystem() == FieldCatalog.TUnitSystem.SI;
		if (isSi)
		{
			this.PageSetup.Margins.All = InchPerMM;
		}
		else
		{
			this.PageSetup.Margins.All = 1f;
		}
		this.PageSetup.MatchPaperSize(850, 1100);
		this.ResizeToPaper();
	}

	/// <summary>
	/// A loaded template returns straight after loading, as in the profile case. A new template is
	/// a single borderless GraphObject that fills the body and is labelled with
	/// GigaChart.UnitsLabel().
	/// </summary>
	private void CreateGraphTemplate()
	{
		string name = this.GetDefaultTemplateName(FormTemplate.TemplateMode.ThirdOption);
		bool exists = this.TemplateExists(name);
		if (exists)
		{
			this.LoadTemplate(name);
			this.Name = name;
			return;
		}
		else
		{
			this.Canvas.RebuildPageImage();
			this.SetLandscape(true);
			this.BGColor = Color.White;
			this.DropShadow = false;
			this.Border.Style = TBorderStyle.None;
			this.Border.Width = 20;
			this.Border.Color = Color.Black;
			this.ResizeToPaper();
			GraphObject graph = new GraphObject(this, GigaChart.UnitsLabel());
			graph.SetRealLoc = new FloatPoint(0f, 0f);
			graph.SetRealSize = this.RealSize;
			graph.Name = TPrintObject.GetUniqueName(graph.Name, this);
			graph.DropShadow = false;
			graph.Border.Style = TBorderStyle.None;
			graph.Canvas = this.Canvas;
			this.Controls.Add(graph);
			this.templateName = null;
		}
		this.isDirty = false;
		this.IsSelected = true;
		this.formTemplate.RebuildObjectList();
		this.formTemplate.propGrid.Refresh();
		this.Canvas.InvalidatePageImage();
		this.ResizeToPaper();
		this.Canvas.ResetView();
		this.RunBackgroundRefresh();
	}

	/// <summary>
	/// ConfirmClose runs first. A null or empty name, or a name with no .tpl file, shows a message
	/// and leaves the now-empty page as it is. LoadFromFile calls ConfirmClose again, but by then
	/// the page is clean, so it only clears the page.
	/// </summary>
	public void LoadTemplate(string name)
	{
		bool cancelled = !this.ConfirmClose();
		if (!cancelled)
		{
			string path = PrintPage.GetPagesFolder() + name + ".tpl";
			bool found = !string.IsNullOrEmpty(name) && File.Exists(path);
			if (found)
			{
				this.LoadFromFile(path);
			}
			else
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("5732"), name), MessageBoxIcon.Hand);
			}
		}
	}

	/// <summary>
	/// Copies the bounds area of the control's drawn surface into a bitmap with BitBlt through two
	/// device contexts. It then draws that bitmap into a new thumbnail FormTemplate.Counter pixels
	/// wide and FormTemplate.FilterColumnWidth pixels high, keeping the aspect ratio and centring
	/// the picture. A null control returns null.
	/// </summary>
	public static Image CaptureControlImage(Control control, Rectangle bounds)
	{
		bool noControl = control == null;
		Image result;
		if (noControl)
		{
			result = null;
		}
		else
		{
			Graphics graphics = control.CreateGraphics();
			Size size = new Size(bounds.Width, bounds.Height);
			Bitmap capture = new Bitmap(size.Width, size.Height, graphics);
			Graphics captureGraphics = Graphics.FromImage(capture);
			IntPtr sourceDc = graphics.GetHdc();
			IntPtr targetDc = captureGraphics.GetHdc();
			// The source offset is bounds.X and bounds.Y and the target starts at 0,0. SrcCopy is
			// passed as BitBlt's raster operation.
			NativeMethods.BitBlt(targetDc, 0, 0, size.Width, size.Height, sourceDc, bounds.X, bounds.Y, PrintPage.SrcCopy);
			graphics.ReleaseHdc(sourceDc);
			captureGraphics.ReleaseHdc(targetDc);
			float width = (float)FormTemplate.Counter;
			float height = (float)FormTemplate.FilterColumnWidth;
			// The longer side of the capture fixes that side of the thumbnail, and the other side
			// is scaled by the capture's ratio. For example, with a 100 by 100 thumbnail, a 400 by
			// 200 capture is drawn 100 by 50, with left 0 and top (100 - 50) / 2 = 25.
			bool wide = size.Width > size.Height;
			if (wide)
			{
				height = width * (float)size.Height / (float)size.Width;
			}
			else
			{
				width = height * (float)size.Width / (float)size.Height;
			}
			float left;
			bool narrower = width < (float)FormTemplate.Counter;
			if (narrower)
			{
				left = ((float)FormTemplate.Counter - width) / 2f;
			}
			else
			{
				left = 0f;
			}
			float top;
			bool shorter = height < (float)FormTemplate.FilterColumnWidth;
			if (shorter)
			{
				top = ((float)FormTemplate.FilterColumnWidth - height) / 2f;
			}
			else
			{
				top = 0f;
			}
			Bitmap thumbnail = new Bitmap(FormTemplate.Counter, FormTemplate.FilterColumnWidth);
			graphics = Graphics.FromImage(thumbnail);
			graphics.DrawImage(capture, new RectangleF(left, top, width, height), new RectangleF(0f, 0f, (float)capture.Width, (float)capture.Height), GraphicsUnit.Pixel);
			capture.Dispose();
			result = thumbnail;
		}
		return result;
	}

	/// <summary>
	/// Checks a proposed name against existing template files through TemplateExists.
	/// </summary>
	internal bool PromptNewTemplateName(out string name, string currentName, bool allowSameName, string caption, string prompt)
	{
		return PrintPage.PromptAndValidateName(out name, currentName, allowSameName, caption, prompt, new Func<string, bool>(this.TemplateExists));
	}

	/// <summary>
	/// Returns false with name set to null when the dialog is not confirmed. Otherwise name is the
	/// trimmed input and the result comes from ValidateTemplateName; its error is shown in a
	/// message box titled with caption. Empty input returns false with no message, because
	/// validation sets no error for it.
	/// </summary>
	internal static bool PromptAndValidateName(out string name, string currentName, bool allowSameName, string caption, string prompt, Func<string, bool> exists)
	{
		name = null;
		FormInput formInput = new FormInput(AppContext.MainForm, caption, prompt);
		formInput.bool_1 = true;
		formInput.string_0 = currentName;
		bool notConfirmed = formInput.ShowDialog() != DialogResult.OK;
		bool result;
		if (notConfirmed)
		{
			result = false;
		}
		else
		{
			name = formInput.string_0.Trim();
			string error;
			bool valid = PrintPage.ValidateTemplateName(name, exists, out error, currentName, allowSameName);
			bool showError = !valid && error != null;
			if (showError)
			{
				FormMessage.ShowTextWithCaptionAndIcon(error, caption, MessageBoxIcon.Hand);
			}
			result = valid;
		}
		return result;
	}

	/// <summary>
	/// Rules are checked in this order. An empty name gives false and no error. With allowSameName,
	/// a name equal to currentName (ignoring case and outer spaces) gives true without checking
	/// existence; for example, current "Plan A" and input "plan a" give true even though the file
	/// exists. A taken name gets the localized "exists" suffix. Otherwise invalid file-name
	/// characters produce an error formatted from KeyStore.ThirdKey.
	/// </summary>
	internal static bool ValidateTemplateName(string name, Func<string, bool> exists, out string error, string currentName = null, bool allowSameName = false)
	{
		error = null;
		bool empty = string.IsNullOrEmpty(name);
		bool result;
		if (empty)
		{
			result = false;
		}
		else
		{
			bool unchanged = allowSameName && AppHelpers.EqualsIgnoreCaseTrimmed(name, currentName);
			if (unchanged)
			{
				result = true;
			}
			else
			{
				bool taken = exists(name);
				bool invalidChars = false;
				if (taken)
				{
					error = name + Localizer2.GetLocalizedString("122");
				}
				else
				{
					invalidChars = AppHelpers.HasInvalidFileNameChars(name);
					if (invalidChars)
					{
						error = string.Format(KeyStore.ThirdKey, name);
					}
				}
				result = (!taken && !invalidChars);
			}
		}
		return result;
	}

	/// <summary>
	/// An unnamed page asks for a new name (the current name is not allowed) and is written by
	/// SaveFile to &lt;Pages&gt;name.tpl. If either step fails the result is false and the page
	/// stays dirty, though templateName keeps a name that was just entered. On success the page is
	/// marked clean, the selection is reset to the page, the delete control is switched off, and a
	/// freshly chosen name is reloaded through the form.
	/// </summary>
	public bool SaveTemplate()
	{
		bool prompted = false;
		string newName = null;
		bool result;
		try
		{
			bool unnamed = string.IsNullOrEmpty(this.templateName);
			if (unnamed)
			{
				bool cancelled = !this.PromptNewTemplateName(out newName, this.templateName, false, Localizer2.GetLocalizedString("5734"), Localizer2.GetLocalizedString("5682"));
				if (cancelled)
				{
					return false;
				}
				this.templateName = newName;
				prompted = true;
			}
			bool stillUnnamed = string.IsNullOrEmpty(this.templateName);
			if (stillUnnamed)
			{
				result = false;
			}
			else
			{
				string path = PrintPage.GetPagesFolder() + this.templateName + ".tpl";
				bool failed = !this.SaveFile(path);
				if (failed)
				{
					result = false;
				}
				else
				{
					try
					{
						// Exceptions from finding or refreshing the page item are swallowed, so
						// they cannot turn an already written file into a failed save.
						int index = this.formTemplate.FindPageIndex(this.templateName);
						this.formTemplate.RefreshPageItem(index);
					}
					catch
					{
					}
					this.isDirty = false;
					this.ClearSelection();
					this.IsSelected = true;
					this.formTemplate.RebuildObjectList();
					this.formTemplate.propGrid.Refresh();
					this.formTemplate.SetDeleteEnabled(false);
					if (prompted)
					{
						this.formTemplate.LoadTemplate(newName);
					}
					result = true;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Only the .tpl file is checked; the thumbnail plays no part.
	/// </summary>
	public bool TemplateExists(string name)
	{
		bool exists = File.Exists(PrintPage.GetPagesFolder() + name + ".tpl");
		return exists;
	}

	/// <summary>
	/// Moves the current template's .tpl file, and its .thm file if there is one, to the new name.
	/// Backstage.LockFiles first opens each source file; a true result means a file could not be
	/// taken, and the rename stops with false. Existing target files are deleted first, unless the
	/// target is the same path ignoring case. An empty newName returns false at once, and errors
	/// are logged to the main form under the rename caption.
	/// </summary>
	public bool RenameTemplate(string newName)
	{
		string caption = Localizer2.GetLocalizedString("5685");
		FileStream[] streams = null;
		StringBuilder messages = new StringBuilder();
		bool empty = string.IsNullOrEmpty(newName);
		if (empty)
		{
			return false;
		}
		try
		{
			string targetFile = PrintPage.GetPagesFolder() + newName + ".tpl";
			string targetThumbnail = Path.ChangeExtension(targetFile, ".thm");
			List<string> sourceFiles = new List<string>();
			List<string> targetFiles = new List<string>();
			string sourceFile = PrintPage.GetPagesFolder() + this.templateName + ".tpl";
			sourceFiles.Add(sourceFile);
			targetFiles.Add(targetFile);
			sourceFile = Path.ChangeExtension(sourceFile, ".thm");
			bool sourceThumbnailExists = File.Exists(sourceFile);
			if (sourceThumbnailExists)
			{
				sourceFiles.Add(sourceFile);
				targetFiles.Add(targetThumbnail);
			}
			streams = new FileStream[sourceFiles.Count];
			bool locked = Backstage.LockFiles(messages, sourceFiles, streams);
			if (locked)
			{
				Backstage.CloseStreams(streams);
				return false;
			}
			// For a rename that only changes letter case, the target is the source file itself, so
			// deleting it is skipped.
			bool sameFile = string.Equals(sourceFiles[0], targetFiles[0], StringComparison.OrdinalIgnoreCase);
			bool targetExists = !sameFile && File.Exists(targetFile);
			if (targetExists)
			{
				File.Delete(targetFile);
			}
			bool thumbnailExists = !sameFile && File.Exists(targetThumbnail);
			if (thumbnailExists)
			{
				File.Delete(targetThumbnail);
			}
			// Each stream is closed just before its own file is moved. streams is then set to null
			// so that the finally block has nothing left to close.
			for (int i = 0; i < sourceFiles.Count; i++)
			{
				bool open = streams[i] != null;
				if (open)
				{
					streams[i].Close();
					streams[i] = null;
				}
				File.Move(sourceFiles[i], targetFiles[i]);
			}
			streams = null;
			this.templateName = newName;
			return true;
		}
		catch (Exception ex)
		{
			messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			// After an exception this closes any streams still open. It then writes the collected
			// messages, including those from LockFiles, to the main form's log.
			bool hasStreams = streams != null;
			if (hasStreams)
			{
				for (int i = 0; i < streams.Length; i++)
				{
					bool open = streams[i] != null;
					if (open)
					{
						streams[i].Close();
						streams[i] = null;
					}
				}
			}
			string log = messages.ToString();
			bool hasLog = !string.IsNullOrEmpty(log);
			if (hasLog)
			{
				AppContext.MainForm.WriteLogMessage(log, caption);
			}
		}
		return false;
	}

	/// <summary>
	/// Copies the files already saved on disk, not the layout in memory, to the new name. With no
	/// current name, newName is adopted and a normal SaveTemplate runs. A name equal to the current
	/// one ignoring case only takes on newName's spelling and returns true. Otherwise existing
	/// target files are deleted, the sources are locked, closed and copied with overwrite, and
	/// templateName switches to newName.
	/// </summary>
	public bool SaveTemplateAs(string newName)
	{
		string caption = Localizer2.GetLocalizedString("5683");
		FileStream[] streams = null;
		StringBuilder messages = new StringBuilder();
		bool empty = string.IsNullOrEmpty(newName);
		if (empty)
		{
			return false;
		}
		try
		{
			bool unnamed = string.IsNullOrEmpty(this.templateName);
			if (unnamed)
			{
				this.templateName = newName;
				return this.SaveTemplate();
			}
			bool sameName = string.Equals(newName, this.templateName, StringComparison.OrdinalIgnoreCase);
			if (sameName)
			{
				this.templateName = newName;
				return true;
			}
			string targetFile = PrintPage.GetPagesFolder() + newName + ".tpl";
			bool targetExists = File.Exists(targetFile);
			if (targetExists)
			{
				File.Delete(targetFile);
			}
			string targetThumbnail = Path.ChangeExtension(targetFile, ".thm");
			bool thumbnailExists = File.Exists(targetThumbnail);
			if (thumbnailExists)
			{
				File.Delete(targetThumbnail);
			}
			List<string> sourceFiles = new List<string>();
			List<string> targetFiles = new List<string>();
			string sourceFile = PrintPage.GetPagesFolder() + this.templateName + ".tpl";
			sourceFiles.Add(sourceFile);
			targetFiles.Add(targetFile);
			sourceFile = Path.ChangeExtension(sourceFile, ".thm");
			bool sourceThumbnailExists = File.Exists(sourceFile);
			if (sourceThumbnailExists)
			{
				sourceFiles.Add(sourceFile);
				targetFiles.Add(targetThumbnail);
			}
			streams = new FileStream[sourceFiles.Count];
			bool locked = Backstage.LockFiles(messages, sourceFiles, streams);
			if (locked)
			{
				Backstage.CloseStreams(streams);
				return false;
			}
			for (int i = 0; i < sourceFiles.Count; i++)
			{
				bool open = streams[i] != null;
				if (open)
				{
					streams[i].Close();
					streams[i] = null;
				}
				File.Copy(sourceFiles[i], targetFiles[i], true);
			}
			streams = null;
			this.templateName = newName;
			return true;
		}
		catch (Exception ex)
		{
			messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			bool hasStreams = streams != null;
			if (hasStreams)
			{
				for (int i = 0; i < streams.Length; i++)
				{
					bool open = streams[i] != null;
					if (open)
					{
						streams[i].Close();
						streams[i] = null;
					}
				}
			}
			string log = messages.ToString();
			bool hasLog = !string.IsNullOrEmpty(log);
			if (hasLog)
			{
				AppContext.MainForm.WriteLogMessage(log, caption);
			}
		}
		return false;
	}

	/// <summary>
	/// Deletes whichever of the .tpl and .thm files exist, locking them first as RenameTemplate
	/// does. isDirty is cleared before ConfirmClose, so ConfirmClose empties the page without
	/// offering to save. The method returns true even when neither file existed.
	/// </summary>
	public bool DeleteTemplate()
	{
		string caption = Localizer2.GetLocalizedString("5735");
		FileStream[] streams = null;
		StringBuilder messages = new StringBuilder();
		try
		{
			List<string> files = new List<string>();
			string path = PrintPage.GetPagesFolder() + this.templateName + ".tpl";
			bool templateFileExists = File.Exists(path);
			if (templateFileExists)
			{
				files.Add(path);
			}
			path = Path.ChangeExtension(path, ".thm");
			bool thumbnailExists = File.Exists(path);
			if (thumbnailExists)
			{
				files.Add(path);
			}
			bool hasFiles = files.Count > 0;
			if (hasFiles)
			{
				streams = new FileStream[files.Count];
				bool locked = Backstage.LockFiles(messages, files, streams);
				if (locked)
				{
					Backstage.CloseStreams(streams);
					return false;
				}
				for (int i = 0; i < files.Count; i++)
				{
					bool open = streams[i] != null;
					if (open)
					{
						streams[i].Close();
						streams[i] = null;
					}
					File.Delete(files[i]);
				}
				streams = null;
			}
			this.isDirty = false;
			this.ConfirmClose();
			this.templateName = null;
			this.IsSelected = true;
			this.formTemplate.RebuildObjectList();
			this.formTemplate.propGrid.Refresh();
			this.Canvas.InvalidatePageImage();
			return true;
		}
		catch (Exception ex)
		{
			messages.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			bool hasStreams = streams != null;
			if (hasStreams)
			{
				for (int i = 0; i < streams.Length; i++)
				{
					bool open = streams[i] != null;
					if (open)
					{
						streams[i].Close();
						streams[i] = null;
					}
				}
			}
			string log = messages.ToString();
			bool hasLog = !string.IsNullOrEmpty(log);
			if (hasLog)
			{
				AppContext.MainForm.WriteLogMessage(log, caption);
			}
		}
		return false;
	}

	/// <summary>
	/// Loads &lt;Pages&gt;templateName.thm; returns null when the file is absent or unreadable.
	/// </summary>
	public Image GetThumbnail()
	{
		return PrintPage.LoadThumbnail(PrintPage.GetPagesFolder() + this.templateName + ".thm");
	}

	/// <summary>
	/// Reads the whole file into a byte array and builds the image from a MemoryStream, so the
	/// using block can close the file while the image stays usable. Any exception, including a
	/// corrupt image, returns null.
	/// </summary>
	public static Image LoadThumbnail(string path)
	{
		Image image = null;
		try
		{
			bool exists = File.Exists(path);
			if (exists)
			{
				using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					byte[] buffer = new byte[fileStream.Length];
					fileStream.Read(buffer, 0, buffer.Length);
					image = Image.FromStream(new MemoryStream(buffer));
					buffer = null;
				}
			}
		}
		catch
		{
		}
		return image;
	}

	/// <summary>
	/// Flags every child print object as selected and lists it. The page itself is not added, so an
	/// empty page leaves the list empty.
	/// </summary>
	public void SelectAll()
	{
		this.selectedObjects.Clear();
		for (int i = 0; i < this.Controls.Count; i++)
		{
			TPrintObject printObject = this.Controls[i] as TPrintObject;
			bool isPrintObject = printObject != null;
			if (isPrintObject)
			{
				printObject.IsSelected = true;
				this.selectedObjects.Add(printObject);
			}
		}
	}

	/// <summary>
	/// Rebuilds selectedObjects in Controls order from each child's IsSelected flag and falls back
	/// to the page itself when no child is selected. It returns nothing; callers read the result
	/// through GetSelectedObjects.
	/// </summary>
	public void GetSelectedOrSelf()
	{
		this.selectedObjects.Clear();
		for (int i = 0; i < this.Controls.Count; i++)
		{
			TPrintObject printObject = this.Controls[i] as TPrintObject;
			bool selected = printObject != null && printObject.IsSelected;
			if (selected)
			{
				this.selectedObjects.Add(printObject);
			}
		}
		bool none = this.selectedObjects.Count == 0;
		if (none)
		{
			this.selectedObjects.Add(this);
		}
	}

	/// <summary>
	/// Empties the list and unflags every child. It neither adds the page back nor changes the
	/// page's own IsSelected.
	/// </summary>
	public void ClearSelection()
	{
		this.selectedObjects.Clear();
		for (int i = 0; i < this.Controls.Count; i++)
		{
			TPrintObject printObject = this.Controls[i] as TPrintObject;
			bool isPrintObject = printObject != null;
			if (isPrintObject)
			{
				printObject.IsSelected = false;
			}
		}
	}

	/// <summary>
	/// Adds only objects whose IsSelected is already true. When the list holds just the page as a
	/// placeholder, the page is removed first. Nothing checks for duplicates, so adding the same
	/// object twice lists it twice.
	/// </summary>
	public void AddToSelection(TPrintObject printObject)
	{
		bool selected = printObject != null && printObject.IsSelected;
		if (selected)
		{
			bool onlyPage = this.selectedObjects.Count == 1 && this.selectedObjects[0] == this;
			if (onlyPage)
			{
				this.selectedObjects.Clear();
			}
			this.selectedObjects.Add(printObject);
		}
	}

	/// <summary>
	/// Removes only the first occurrence. If that empties the list, the page is put back as the
	/// placeholder, so this method never leaves the list empty.
	/// </summary>
	public void RemoveFromSelection(TPrintObject printObject)
	{
		for (int i = 0; i < this.selectedObjects.Count; i++)
		{
			bool found = this.selectedObjects[i] == printObject;
			if (found)
			{
				this.selectedObjects.RemoveAt(i);
				break;
			}
		}
		bool none = this.selectedObjects.Count == 0;
		if (none)
		{
			this.selectedObjects.Add(this);
		}
	}

	/// <summary>
	/// Sets the flag that ConfirmClose checks before discarding the layout and enables the form's
	/// delete control; SaveTemplate switches that control off again. formTemplate must be set.
	/// </summary>
	public void MarkDirty()
	{
		this.isDirty = true;
		this.formTemplate.SetDeleteEnabled(true);
	}

	/// <summary>
	/// Fits the page body inside the printer paper minus the margins. The paper size is read from
	/// printDocument in hundredths of an inch, or letter if reading it throws. It is divided by 100
	/// to get inches, swapped for landscape and multiplied by InchPerMM in SI. Example: 850 by 1100
	/// in landscape with one-inch margins gives location (1,1) and size 11 - 1 - 1 = 9 by 8.5 - 1 -
	/// 1 = 6.5. Nothing happens when PageSetup or printDocument is null.
	/// </summary>
	public void ResizeToPaper()
	{
		bool ready = this.PageSetup != null && this.printDocument != null;
		if (ready)
		{
			float width;
			float height;
			try
			{
				PaperSize paperSize = this.printDocument.DefaultPageSettings.PaperSize;
				width = (float)paperSize.Width / 100f;
				height = (float)paperSize.Height / 100f;
			}
			catch
			{
				PaperSize paperSize = PageSetup.CreateLetterPaperSize();
				width = (float)paperSize.Width / 100f;
				height = (float)paperSize.Height / 100f;
			}
			bool isLandscape = this.PageSetup.IsLandscape;
			if (isLandscape)
			{
				float swap = width;
				width = height;
				height = swap;
			}
			bool isSi = this.GetUnitSystem() == FieldCatalog.TUnitSystem.SI;
			if (isSi)
			{
				width *= InchPerMM;
				height *= InchPerMM;
			}
			this.SetRealLoc = new FloatPoint(this.PageSetup.Margins.Left, this.PageSetup.Margins.Top);
			// RealLocation was just set to the left and top margins, so subtracting it removes
			// them; the right and bottom margins are subtracted explicitly.
			this.SetRealSize = new FloatSize(width - this.RealLocation.X - this.PageSetup.Margins.Right, height - this.RealLocation.Y - this.PageSetup.Margins.Bottom);
		}
	}

	/// <summary>
	/// Recomputes the bounds of the page and of each child, and clears each child's
	/// IsLoadingTemplate, which the loaders leave set. TextBoxObject children other than MapLegend
	/// and SequenceMarker also update their handle bounds. The canvas is invalidated when one is
	/// attached.
	/// </summary>
	public void RefreshLayout()
	{
		this.UpdateBounds();
		foreach (object obj in this.Controls)
		{
			Control control = (Control)obj;
			TPrintObject printObject = control as TPrintObject;
			bool isPrintObject = printObject != null;
			if (isPrintObject)
			{
				printObject.UpdateBounds();
				printObject.IsLoadingTemplate = false;
				bool isTextBox = printObject is TextBoxObject && !(printObject is MapLegend) && !(printObject is SequenceMarker);
				if (isTextBox)
				{
					((TextBoxObject)printObject).UpdateHandleBounds();
				}
			}
		}
		bool hasCanvas = this.Canvas != null;
		if (hasCanvas)
		{
			this.Canvas.Invalidate();
		}
	}

	/// <summary>
	/// Multiplies every child's position by scaleX and scaleY. Sizes are scaled too, except for
	/// SequenceMarker, which only moves. KeepProportion objects scale both sides by scaleX to keep
	/// their aspect ratio. Example with scaleX 0.5 and scaleY 0.8: a 4 by 2 object becomes 2 by 1
	/// when proportional and 2 by 1.6 otherwise. IsLoadingTemplate is held true while each size is
	/// set, and a background refresh follows.
	/// </summary>
	public void ScaleObjects(float scaleX, float scaleY)
	{
		foreach (object obj in this.Controls)
		{
			Control control = (Control)obj;
			TPrintObject printObject = control as TPrintObject;
			bool isPrintObject = printObject != null;
			if (isPrintObject)
			{
				printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X * scaleX, printObject.RealLocation.Y * scaleY);
				bool resizable = !(printObject is SequenceMarker);
				if (resizable)
				{
					printObject.IsLoadingTemplate = true;
					bool keepProportion = printObject.KeepProportion;
					if (keepProportion)
					{
						printObject.SetRealSize = new FloatSize(printObject.RealSize.Width * scaleX, printObject.RealSize.Height * scaleX);
					}
					else
					{
						printObject.SetRealSize = new FloatSize(printObject.RealSize.Width * scaleX, printObject.RealSize.Height * scaleY);
					}
					printObject.IsLoadingTemplate = false;
				}
			}
		}
		this.RunBackgroundRefresh();
	}

	/// <summary>
	/// Draws the page body, then the children from the last Controls index down to 0, so index 0 is
	/// painted last and ends up on top. Maps are drawn in this pass and afterwards asked to
	/// RequestRedraw(true). The progress bar advances once per control and is closed in finally
	/// even if drawing throws.
	/// </summary>
	public void PaintObjects(Graphics graphics, DpiScale dpiScale)
	{
		int step = 0;
		int count = this.Controls.Count;
		FormMain formMain = AppContext.MainForm;
		List<PrintableMap> maps = new List<PrintableMap>();
		this.DrawBody(graphics, dpiScale);
		try
		{
			formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("5678"), this.Name), count);
			for (int i = this.Controls.Count - 1; i >= 0; i--)
			{
				step++;
				formMain.Step(step);
				Control control = this.Controls[i];
				bool isPrintObject = control is TPrintObject;
				if (isPrintObject)
				{
					TPrintObject printObject = (TPrintObject)control;
					formMain.SetCaption(string.Format(Localizer2.GetLocalizedString("5678"), printObject.Name));
					printObject.DrawBody(graphics, dpiScale);
					PrintableMap map = control as PrintableMap;
					bool isMap = map != null;
					if (isMap)
					{
						formMain.SetProgressMaximum2(count);
						maps.Add(map);
					}
				}
			}
			bool hasMaps = maps.Count > 0;
			if (hasMaps)
			{
				for (int i = 0; i < maps.Count; i++)
				{
					maps[i].RequestRedraw(true);
				}
			}
		}
		finally
		{
			formMain.CloseBar();
		}
	}

	/// <summary>
	/// Grows the page's draw bounds until they enclose each child's outer bounds. Growth to the
	/// left or top moves X or Y and widens by the same amount, so the right or bottom edge stays
	/// put. Example: page (0,0,100,80) and a child at x -10 give X -10 and width 110.
	/// </summary>
	public RectangleF GetChildrenBounds(DpiScale dpiScale)
	{
		RectangleF bounds = this.GetDrawBounds(dpiScale);
		for (int i = this.Controls.Count - 1; i >= 0; i--)
		{
			Control control = this.Controls[i];
			bool isPrintObject = control is TPrintObject;
			if (isPrintObject)
			{
				RectangleF childBounds = ((TPrintObject)control).GetOuterBounds(dpiScale);
				bool leftOf = childBounds.X < bounds.X;
				if (leftOf)
				{
					bounds.Width += bounds.X - childBounds.X;
					bounds.X = childBounds.X;
				}
				bool above = childBounds.Y < bounds.Y;
				if (above)
				{
					bounds.Height += bounds.Y - childBounds.Y;
					bounds.Y = childBounds.Y;
				}
				bool rightOf = childBounds.Right > bounds.Right;
				if (rightOf)
				{
					bounds.Width = childBounds.Right - bounds.X;
				}
				bool below = childBounds.Bottom > bounds.Bottom;
				if (below)
				{
					bounds.Height = childBounds.Bottom - bounds.Y;
				}
			}
		}
		return bounds;
	}

	/// <summary>
	/// Writes the page settings as child elements of the element the caller has open; SaveFile
	/// opens Page. The background colour is written as an ARGB integer, followed by border, units,
	/// printer, resolution, paper size, paper name, landscape flag and margins. ReadPageXml accepts
	/// these elements in any order.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement(TPrintObject.attr_bgColor);
		writer.WriteString(this.BGColor.ToArgb().ToString());
		writer.WriteEndElement();
		writer.WriteStartElement(TPrintObject.attr_border);
		writer.WriteString(this.Border.ToPlainString());
		writer.WriteEndElement();
		writer.WriteStartElement(PrintPage.UnitsElementName);
		writer.WriteString(this.GetUnitSystem().ToString());
		writer.WriteEndElement();
		writer.WriteStartElement(PrintPage.PrinterElementName);
		writer.WriteString(this.Printer);
		writer.WriteEndElement();
		writer.WriteStartElement(PrintPage.ResolutionElementName);
		writer.WriteString(this.PrintResolution.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement(PrintPage.SizeElementName);
		writer.WriteString(this.PageSetup.PaperSize.ToPlainString());
		writer.WriteEndElement();
		writer.WriteStartElement(PrintPage.PaperElementName);
		writer.WriteString(this.PageSetup.Paper);
		writer.WriteEndElement();
		writer.WriteStartElement(PrintPage.LandscapeElementName);
		writer.WriteString(this.PageSetup.IsLandscape.ToString());
		writer.WriteEndElement();
		writer.WriteStartElement(PrintPage.MarginsElementName);
		writer.WriteString(this.PageSetup.Margins.ToString());
		writer.WriteEndElement();
	}

	/// <summary>
	/// Acts only when the reader is on a Page start element. Each known child is read with
	/// ReadElementContentAsString, which leaves the reader on the following node, and the loop
	/// continues from there. Names are sorted by length and first letter: Size (4), Units and Paper
	/// (5), Layers (6), Printer and Margins (7), Landscape (9) and Resolution (10). attr_border and
	/// attr_bgColor match only if they are 6 and 7 characters long and start with 'b'. Any
	/// exception, such as an Enum.Parse failure, is shown and stops the reading.
	/// </summary>
	public void ReadPageXml(XmlReader reader, StringBuilder messages, out bool paperMatched)
	{
		paperMatched = false;
		try
		{
			bool isPage = reader.NodeType == XmlNodeType.Element && reader.Name == PrintPage.PageElementName;
			if (isPage)
			{
				reader.Read();
				string text;
				bool done = false;
				while (!done)
				{
					string name = reader.Name;
					bool hasName = name != null;
					if (hasName)
					{
						switch (name.Length)
						{
						case 4:
						{
							bool isSize = name == "Size";
							if (isSize)
							{
								text = reader.ReadElementContentAsString();
								this.PageSetup.ParseSize(text);
								continue;
							}
							break;
						}
						case 5:
							switch (name[0])
							{
							case 'U':
							{
								bool isUnits = name == PrintPage.UnitsElementName;
								if (isUnits)
								{
									text = reader.ReadElementContentAsString();
									this.unitSystem = (FieldCatalog.TUnitSystem)Enum.Parse(typeof(FieldCatalog.TUnitSystem), text);
									continue;
								}
								break;
							}
							case 'P':
							{
								bool isPaper = name == PrintPage.PaperElementName;
								if (isPaper)
								{
									// SelectPaper reports through paperMatched whether the stored
									// paper name was found. LoadFromSource uses this to size the
									// body directly from PageSetup.
									this.PageSetup.SelectPaper(reader.ReadElementContentAsString(), true, out paperMatched);
									continue;
								}
								break;
							}
							}
							break;
						case 6:
							switch (name[0])
							{
							case 'b':
							{
								bool isBorder = name == TPrintObject.attr_border;
								if (isBorder)
								{
									text = reader.ReadElementContentAsString();
									this.Border = new BorderSettings(text, this);
									continue;
								}
								break;
							}
							case 'L':
							{
								// Layers ends the page reading without consuming the element, so
								// the caller's loop reads Layers and the objects inside it.
								bool isLayers = name == PrintPage.LayersElementName;
								if (isLayers)
								{
									done = true;
									continue;
								}
								break;
							}
							}
							break;
						case 7:
							switch (name[0])
							{
							case 'b':
							{
								bool isBgColor = name == TPrintObject.attr_bgColor;
								if (isBgColor)
								{
									this.BGColor = Color.FromArgb(reader.ReadElementContentAsInt());
									continue;
								}
								break;
							}
							case 'P':
							{
								bool isPrinter = name == PrintPage.PrinterElementName;
								if (isPrinter)
								{
									// matchPaper is false here, so only the printer is switched;
									// the Paper element selects the paper on its own.
									this.ApplyPrinter(reader.ReadElementContentAsString(), false);
									continue;
								}
								break;
							}
							case 'M':
							{
								bool isMargins = name == PrintPage.MarginsElementName;
								if (isMargins)
								{
									text = reader.ReadElementContentAsString();
									this.PageSetup.Margins = new PageMargins(text);
									continue;
								}
								break;
							}
							}
							break;
						case 9:
						{
							bool isLandscape = name == PrintPage.LandscapeElementName;
							if (isLandscape)
							{
								this.PageSetup.IsLandscape = Convert.ToBoolean(reader.ReadElementContentAsString());
								continue;
							}
							break;
						}
						case 10:
						{
							bool isResolution = name == PrintPage.ResolutionElementName;
							if (isResolution)
							{
								text = reader.ReadElementContentAsString();
								this.PrintResolution = (TPrintResolution)Enum.Parse(typeof(TPrintResolution), text);
								continue;
							}
							break;
						}
						}
					}
					// An end tag or any other non-element node stops the reading. An unknown
					// element is logged with err_badAttr1 and its content is skipped.
					bool notElement = reader.NodeType != XmlNodeType.Element;
					if (notElement)
					{
						done = true;
					}
					else
					{
						messages.AppendFormat(TPrintObject.err_badAttr1, PrintPage.PageElementName, reader.Name);
						text = reader.ReadElementContentAsString();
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
	/// Writes one object's XML, indented, into a string. A null object gives an empty string. On an
	/// error the message is shown and whatever was written before the failure is returned.
	/// </summary>
	public string SerializeToString(TPrintObject printObject)
	{
		StringBuilder stringBuilder = new StringBuilder();
		XmlWriter xmlWriter = null;
		string result;
		try
		{
			bool hasObject = printObject != null;
			if (hasObject)
			{
				XmlWriterSettings settings = new XmlWriterSettings
				{
					CloseOutput = true,
					Indent = true
				};
				xmlWriter = XmlWriter.Create(stringBuilder, settings);
				printObject.WriteXml(xmlWriter);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			bool hasWriter = xmlWriter != null;
			if (hasWriter)
			{
				xmlWriter.Close();
			}
		}
		result = stringBuilder.ToString();
		return result;
	}

	/// <summary>
	/// Builds one print object for each recognised element, bound to this page and canvas with
	/// IsLoadingTemplate set, and returns the last one built, or null if none. The object is not
	/// added to Controls. Arrow, Callout and CalloutA are not among the names recognised here. Read
	/// errors go into a local buffer that is never shown, so a failure just gives null or a partly
	/// read object.
	/// </summary>
	public TPrintObject DeserializeObject(string xml)
	{
		TPrintObject result = null;
		XmlReader xmlReader = null;
		StringBuilder stringBuilder = new StringBuilder();
		try
		{
			XmlReaderSettings settings = new XmlReaderSettings
			{
				IgnoreComments = true,
				IgnoreWhitespace = true
			};
			xmlReader = XmlReader.Create(new StringReader(xml), settings);
			while (xmlReader.Read())
			{
				bool isElement = xmlReader.NodeType == XmlNodeType.Element;
				if (isElement)
				{
					if (xmlReader.Name == PrintPage.MapElementName)
					{
						PrintableMap map = new PrintableMap(this)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						map.ReadXml(xmlReader, stringBuilder);
						result = map;
					}
					else if (xmlReader.Name == PrintPage.ProfileElementName)
					{
						ProfileObject profile = new ProfileObject(this, null)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						profile.ReadXml(xmlReader, stringBuilder);
						result = profile;
					}
					else if (xmlReader.Name == PrintPage.GraphElementName)
					{
						GraphObject graph = new GraphObject(this, null)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						graph.ReadXml(xmlReader, stringBuilder);
						result = graph;
					}
					else if (xmlReader.Name == PrintPage.CompassElementName)
					{
						CompassObject compass = new CompassObject(this)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						compass.ReadXml(xmlReader, stringBuilder);
						result = compass;
					}
					else if (xmlReader.Name == PrintPage.ScaleElementName)
					{
						TScale scale = new TScale(this, true)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						scale.ReadXml(xmlReader, stringBuilder);
						result = scale;
					}
					else if (xmlReader.Name == PrintPage.LegendElementName)
					{
						MapLegend legend = new MapLegend(this)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						legend.ReadXml(xmlReader, stringBuilder);
						result = legend;
					}
					else if (xmlReader.Name == PrintPage.IconElementName)
					{
						IconItem icon = new IconItem(this)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						icon.ReadXml(xmlReader, stringBuilder);
						result = icon;
					}
					else if (xmlReader.Name == PrintPage.SequenceElementName)
					{
						SequenceMarker sequence = new SequenceMarker(this)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						sequence.ReadXml(xmlReader, stringBuilder);
						result = sequence;
					}
					else if (xmlReader.Name == PrintPage.TextboxElementName)
					{
						TextBoxObject textBox = new TextBoxObject(this)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						textBox.ReadXml(xmlReader, stringBuilder);
						result = textBox;
					}
					else if (xmlReader.Name == PrintPage.ImageElementName)
					{
						TImage image = new TImage(this)
						{
							IsLoadingTemplate = true,
							Canvas = this.Canvas
						};
						image.ReadXml(xmlReader, stringBuilder);
						result = image;
					}
				}
			}
		}
		catch (Exception ex)
		{
			stringBuilder.Append(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			bool hasReader = xmlReader != null;
			if (hasReader)
			{
				xmlReader.Close();
			}
			xmlReader = null;
		}
		return result;
	}

	/// <summary>
	/// Writes an XML document whose Page root holds WriteXml's settings and, when the page has
	/// children, a Layers element with each print object. It then saves the canvas image, resized
	/// to the thumbnail size, as a PNG at the same path with the .thm extension. Returns true on
	/// success; errors are shown and return false. The cursor is reset and the writer closed in
	/// finally.
	/// </summary>
	internal bool SaveFile(string path)
	{
		XmlWriter xmlWriter = null;
		try
		{
			AppHelpers.ShowWaitCursor();
			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
			{
				CloseOutput = true,
				Indent = true
			};
			xmlWriter = XmlWriter.Create(path, xmlWriterSettings);
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement(PrintPage.PageElementName);
			this.WriteXml(xmlWriter);
			bool hasObjects = this.Controls.Count > 0;
			if (hasObjects)
			{
				// For each TScale linked to a map, this finds the PrintableMap whose Name equals
				// scale.MapName. If that map sits at a lower index j than the scale's index i, the
				// scale moves to j and pushes the map to j + 1. Example: map at 1 and scale at 3
				// end as scale 1 and map 2, so the map is written first. When no map matches, j
				// ends at Count and nothing moves.
				bool reordered = false;
				for (int i = 0; i < this.Controls.Count; i++)
				{
					TScale scale = this.Controls[i] as TScale;
					bool hasMap = scale != null && scale.Map != null;
					if (hasMap)
					{
						int j;
						for (j = 0; j < this.Controls.Count; j++)
						{
							PrintableMap map = this.Controls[j] as PrintableMap;
							bool isScaleMap = map != null && scale.MapName == map.Name;
							if (isScaleMap)
							{
								break;
							}
						}
						bool mapBefore = j < i;
						if (mapBefore)
						{
							this.Controls.SetChildIndex(scale, j);
							reordered = true;
						}
					}
				}
				bool refreshList = reordered && this.formTemplate != null;
				if (refreshList)
				{
					this.formTemplate.RebuildObjectList();
				}
				xmlWriter.WriteStartElement(PrintPage.LayersElementName);
				// Writing runs from the last index back to 0. The loaders Add each object and call
				// BringToFront in file order, so the first object written ends up at the back and
				// the stacking order comes back as it was.
				for (int i = this.Controls.Count - 1; i >= 0; i--)
				{
					bool isPrintObject = this.Controls[i] is TPrintObject;
					if (isPrintObject)
					{
						((TPrintObject)this.Controls[i]).WriteXml(xmlWriter);
					}
				}
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
			// The thumbnail is skipped when the canvas has no image or the resize returns null.
			path = Path.ChangeExtension(path, ".thm");
			Image image = this.Canvas.Image;
			bool hasImage = image != null;
			if (hasImage)
			{
				image = POIList.ResizeImage(image, FormTemplate.Counter, FormTemplate.FilterColumnWidth, false);
				bool resized = image != null;
				if (resized)
				{
					image.Save(path, ImageFormat.Png);
					image.Dispose();
					image = null;
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
			bool hasWriter = xmlWriter != null;
			if (hasWriter)
			{
				xmlWriter.Close();
			}
		}
		return false;
	}

	/// <summary>
	/// Puts a Layers document on the clipboard. It holds a Page element with the units, the
	/// printable area under Size and the landscape flag, followed by each selected object from last
	/// to first. The printable area is the paper size, swapped for landscape, minus the margins.
	/// For example, 8.5 by 11 in landscape with one-inch margins gives 9 by 6.5. Returns false when
	/// nothing is selected or on an error.
	/// </summary>
	internal bool CopyToClipboard()
	{
		bool result;
		try
		{
			bool hasSelection = this.GetSelectedObjects() != null && this.GetSelectedObjects().Count > 0;
			if (hasSelection)
			{
				StringBuilder stringBuilder = new StringBuilder();
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(new StringWriter(stringBuilder)))
				{
					xmlTextWriter.WriteStartElement(PrintPage.LayersElementName);
					xmlTextWriter.WriteStartElement(PrintPage.PageElementName);
					xmlTextWriter.WriteStartElement(PrintPage.UnitsElementName);
					xmlTextWriter.WriteString(this.GetUnitSystem().ToString());
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteStartElement("Size");
					bool isLandscape = this.PageSetup.IsLandscape;
					float width;
					float height;
					if (isLandscape)
					{
						width = this.PageSetup.PaperSize.Height;
						height = this.PageSetup.PaperSize.Width;
					}
					else
					{
						width = this.PageSetup.PaperSize.Width;
						height = this.PageSetup.PaperSize.Height;
					}
					width = width - this.PageSetup.Margins.Left - this.PageSetup.Margins.Right;
					height = height - this.PageSetup.Margins.Top - this.PageSetup.Margins.Bottom;
					xmlTextWriter.WriteString(new FloatSize(width, height).ToPlainString());
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteStartElement(PrintPage.LandscapeElementName);
					xmlTextWriter.WriteString(this.PageSetup.IsLandscape.ToString());
					xmlTextWriter.WriteEndElement();
					xmlTextWriter.WriteEndElement();
					for (int i = this.GetSelectedObjects().Count - 1; i >= 0; i--)
					{
						this.GetSelectedObjects()[i].WriteXml(xmlTextWriter);
					}
					xmlTextWriter.WriteEndElement();
				}
				Clipboard.SetText(stringBuilder.ToString());
				return true;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		result = false;
		return result;
	}

	/// <summary>
	/// True when the selection has at least one entry and is not just a single PrintPage, the
	/// placeholder that GetSelectedOrSelf and RemoveFromSelection add.
	/// </summary>
	internal bool CanCopySelection()
	{
		bool hasSelection = this.GetSelectedObjects() != null && this.GetSelectedObjects().Count > 0;
		bool result;
		if (hasSelection)
		{
			bool onlyPage = this.GetSelectedObjects().Count == 1 && this.GetSelectedObjects()[0] is PrintPage;
			if (onlyPage)
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Parses clipboard XML written by CopyToClipboard into print objects not attached to any page.
	/// It converts them to this page's units, optionally rescales them to this page's printable
	/// area and passes them to formTemplate.DuplicateObjects. The comparison uses a clone of the
	/// page setup, so pasting never changes this page's own paper settings.
	/// </summary>
	internal void PasteFromClipboard()
	{
		int choice = -1;
		StringBuilder stringBuilder = new StringBuilder();
		XmlReader xmlReader = null;
		List<TPrintObject> pasteObjects = new List<TPrintObject>();
		FieldCatalog.TUnitSystem pastedUnits = this.unitSystem;
		List<string> mapNames = new List<string>();
		List<TScale> pastedScales = new List<TScale>();
		PageSetup pastedSetup = this.PageSetup.Clone();
		try
		{
			// isPasting makes a paste that starts while another is running do nothing; finally
			// resets it.
			bool busy = this.isPasting;
			if (!busy)
			{
				string text = Clipboard.GetText();
				// Text that does not start exactly with "<Layers>" is rejected with a message
				// quoting at most its first 188 characters, followed by "......".
				bool notLayers = !text.StartsWith(string.Format("<{0}>", PrintPage.LayersElementName));
				if (notLayers)
				{
					bool tooLong = text.Length > 188;
					if (tooLong)
					{
						text = text.Substring(0, 188) + "\r\n......";
					}
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("3989"), "\r\n\r\n" + text), MessageBoxIcon.Hand);
				}
				else
				{
					this.Canvas.SuspendRefresh();
					this.isPasting = true;
					AppHelpers.ShowWaitCursor();
					StringReader input = new StringReader(text);
					XmlReaderSettings settings = new XmlReaderSettings
					{
						IgnoreComments = true,
						IgnoreWhitespace = true
					};
					xmlReader = XmlReader.Create(input, settings);
					while (xmlReader.Read())
					{
						bool isElement = xmlReader.NodeType == XmlNodeType.Element;
						if (isElement)
						{
							if (xmlReader.Name == PrintPage.PageElementName)
							{
								// Units, Size and Landscape are read only in that order, and each
								// test sees where the previous read left the reader. A missing
								// element is just passed over, but if the same elements come in a
								// different order, some of them are not read.
								xmlReader.Read();
								if (xmlReader.Name == PrintPage.UnitsElementName)
								{
									text = xmlReader.ReadElementContentAsString();
									pastedUnits = (FieldCatalog.TUnitSystem)Enum.Parse(typeof(FieldCatalog.TUnitSystem), text);
								}
								if (xmlReader.Name == "Size")
								{
									text = xmlReader.ReadElementContentAsString();
									pastedSetup.ParseSize(text);
								}
								if (xmlReader.Name == PrintPage.LandscapeElementName)
								{
									pastedSetup.IsLandscape = Convert.ToBoolean(xmlReader.ReadElementContentAsString());
								}
							}
							else if (xmlReader.Name == PrintPage.MapElementName)
							{
								// Objects are created without a page or canvas and are first
								// attached to the page when DuplicateObjects receives them.
								PrintableMap map = new PrintableMap(null);
								map.IsLoadingTemplate = true;
								map.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(map);
								map.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.ProfileElementName)
							{
								ProfileObject profile = new ProfileObject(null, null);
								profile.IsLoadingTemplate = true;
								profile.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(profile);
								profile.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.GraphElementName)
							{
								GraphObject graph = new GraphObject(null, null);
								graph.IsLoadingTemplate = true;
								graph.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(graph);
								graph.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.CompassElementName)
							{
								CompassObject compass = new CompassObject(null);
								compass.IsLoadingTemplate = true;
								compass.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(compass);
								compass.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.ScaleElementName)
							{
								// Each pasted scale and its MapName go into two parallel lists, so
								// index i of one matches index i of the other.
								TScale scale = new TScale(null, true);
								scale.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(scale);
								scale.BringToFront();
								pastedScales.Add(scale);
								mapNames.Add(scale.MapName);
							}
							else if (xmlReader.Name == PrintPage.LegendElementName)
							{
								MapLegend legend = new MapLegend(null);
								legend.IsLoadingTemplate = true;
								legend.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(legend);
								legend.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.IconElementName)
							{
								IconItem icon = new IconItem(null);
								icon.IsLoadingTemplate = true;
								icon.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(icon);
								icon.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.SequenceElementName)
							{
								SequenceMarker sequence = new SequenceMarker((PrintPage)null);
								sequence.IsLoadingTemplate = true;
								sequence.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(sequence);
								sequence.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.TextboxElementName)
							{
								TextBoxObject textBox = new TextBoxObject((PrintPage)null);
								textBox.IsLoadingTemplate = true;
								textBox.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(textBox);
								textBox.BringToFront();
							}
							else if (xmlReader.Name == PrintPage.ImageElementName)
							{
								TImage image = new TImage(null);
								image.IsLoadingTemplate = true;
								image.ReadXml(xmlReader, stringBuilder);
								pasteObjects.Add(image);
								image.BringToFront();
							}
						}
					}
					xmlReader.Close();
					xmlReader = null;
					// Units are converted before the size comparison, so both areas are compared
					// in this page's units.
					bool otherUnits = pastedUnits != this.unitSystem;
					if (otherUnits)
					{
						for (int i = 0; i < pasteObjects.Count; i++)
						{
							pasteObjects[i].ConvertUnits(this.unitSystem);
						}
						pastedSetup.ConvertSize(this.unitSystem);
					}
					float availableHeight;
					float availableWidth;
					if (this.PageSetup.IsLandscape)
					{
						availableHeight = this.PageSetup.PaperSize.Width;
						availableWidth = this.PageSetup.PaperSize.Height;
					}
					else
					{
						availableWidth = this.PageSetup.PaperSize.Width;
						availableHeight = this.PageSetup.PaperSize.Height;
					}
					availableWidth = availableWidth - this.PageSetup.Margins.Left - this.PageSetup.Margins.Right;
					availableHeight = availableHeight - this.PageSetup.Margins.Top - this.PageSetup.Margins.Bottom;
					float pastedWidth = pastedSetup.PaperSize.Width;
					float pastedHeight = pastedSetup.PaperSize.Height;
					// When both sides differ by no more than 0.1, the objects are pasted unchanged
					// without a question. Otherwise a dialog offers to fit them to this page
					// (button 0, showing this page's area) or to keep their original size (button
					// 1, showing the pasted area). Example: a 9 by 6.5 area pasted onto a portrait
					// 6.5 by 9 page asks.
					bool sizeDiffers = Math.Abs(availableWidth - pastedWidth) > 0.1 || Math.Abs(availableHeight - pastedHeight) > 0.1;
					if (sizeDiffers)
					{
						string instruction = Localizer2.GetLocalizedString("8407");
						TaskDialog dialog = new TaskDialog(this.formTemplate);
						dialog.AddButtonWithDetail(0, null, Localizer2.GetLocalizedString("8409"), string.Format(Localizer2.GetLocalizedString("8410"), availableWidth, availableHeight));
						dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("8411"), string.Format(Localizer2.GetLocalizedString("8412"), pastedWidth, pastedHeight));
						dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("993"), instruction, string.Empty, PrintPage.ChoiceDialogButtons, 0);
						choice = dialog.ShowDialog();
					}
					bool rescale = choice == 0;
					if (rescale)
					{
						// Fitting scales by the ratio of the two areas: 9 by 6.5 pasted into 6.5
						// by 9 gives scaleX 0.72 and scaleY 1.38. KeepProportion and
						// SequenceMarker follow the same rules as in ScaleObjects.
						float scaleX = availableWidth / pastedWidth;
						float scaleY = availableHeight / pastedHeight;
						for (int i = 0; i < pasteObjects.Count; i++)
						{
							TPrintObject printObject = pasteObjects[i];
							printObject.SetRealLoc = new FloatPoint(printObject.RealLocation.X * scaleX, printObject.RealLocation.Y * scaleY);
							bool resizable = !(printObject is SequenceMarker);
							if (resizable)
							{
								bool keepProportion = printObject.KeepProportion;
								if (keepProportion)
								{
									printObject.SetRealSize = new FloatSize(printObject.RealSize.Width * scaleX, printObject.RealSize.Height * scaleX);
								}
								else
								{
									printObject.SetRealSize = new FloatSize(printObject.RealSize.Width * scaleX, printObject.RealSize.Height * scaleY);
								}
							}
						}
					}
					// Choice 2 cancels the paste. -1 (no dialog was shown), 0 and 1 all paste.
					bool cancelled = choice == 2;
					if (!cancelled)
					{
						this.formTemplate.DuplicateObjects(pasteObjects, true);
						// After duplication, each scale on the page whose Name equals a pasted
						// scale's Name gets back the MapName recorded when it was read. Sequence
						// numbers and the lock state on the canvas are then updated.
						for (int i = 0; i < pastedScales.Count; i++)
						{
							foreach (object obj in this.Controls)
							{
								Control control = (Control)obj;
								TScale existingScale = control as TScale;
								bool samePasted = existingScale != null && existingScale.Name == pastedScales[i].Name;
								if (samePasted)
								{
									existingScale.MapName = mapNames[i];
								}
							}
						}
						this.Canvas.UpdateSequenceNumbers();
						this.Canvas.ToggleLocked();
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
			// Refresh is resumed only if it is paused, because the path that rejects the text
			// never suspended it.
			AppHelpers.ResetCursor();
			this.isPasting = false;
			bool resume = this.Canvas.IsRefreshPaused;
			if (resume)
			{
				this.Canvas.ResumeRefresh();
			}
		}
	}

	/// <summary>
	/// Searches the parent's controls and their descendants depth-first for an exact runtime-type
	/// match; subclasses do not count. The search stops at the first hit.
	/// </summary>
	internal bool ContainsControlOfType(Control parent, Type type)
	{
		bool found = false;
		IEnumerator enumerator = parent.Controls.GetEnumerator();
		{
			while (enumerator.MoveNext())
			{
				Control control = (Control)enumerator.Current;
				bool matches = control.GetType() == type;
				if (matches)
				{
					found = true;
				}
				else
				{
					found = this.ContainsControlOfType(control, type);
				}
				if (found)
				{
					break;
				}
			}
		}
		return found;
	}

	/// <summary>
	/// Controls.Find with searchAllChildren true also finds controls nested inside children.
	/// </summary>
	internal bool HasControlNamed(string name)
	{
		Control[] controls = this.Controls.Find(name, true);
		return controls != null && controls.Length != 0;
	}

	/// <summary>
	/// Empties the page and asks first when it is dirty. Dialog choice 2 cancels and returns false;
	/// choice 0 saves and returns false if the save fails; choice 1 discards the changes. Then the
	/// selection is cleared, each child is disposed, isDirty and templateName are reset and the
	/// canvas is rebuilt. Any exception is shown and returns false.
	/// </summary>
	public bool ConfirmClose()
	{
		bool result;
		try
		{
			bool dirty = this.GetIsDirty();
			if (dirty)
			{
				string fileName = null;
				bool named = !string.IsNullOrEmpty(this.templateName);
				if (named)
				{
					// The template name shown in the dialog is HTML-encoded.
					fileName = HttpUtility.HtmlEncode(Path.GetFileName(this.templateName));
				}
				TaskDialog dialog = new TaskDialog(this.formTemplate);
				dialog.AddButtonWithDetail(0, Resources.save48, Localizer2.GetLocalizedString("5734"), Localizer2.GetLocalizedString("5736"));
				dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("5737"), Localizer2.GetLocalizedString("5738"));
				dialog.ConfigureDialogWithDetails(Localizer2.GetLocalizedString("5734"), Localizer2.GetLocalizedString("5739"), fileName, PrintPage.ChoiceDialogButtons, 0);
				int choice = dialog.ShowDialog();
				bool cancelled = choice == 2;
				if (cancelled)
				{
					result = false;
					return result;
				}
				bool saveFailed = choice == 0 && !this.SaveTemplate();
				if (saveFailed)
				{
					result = false;
					return result;
				}
			}
			this.selectedObjects.Clear();
			// Disposing a WinForms control removes it from its parent's Controls, so disposing
			// index 0 repeatedly drains the collection; Clear then empties anything left.
			while (this.Controls.Count > 0)
			{
				this.Controls[0].Dispose();
			}
			this.Controls.Clear();
			this.isDirty = false;
			this.templateName = null;
			bool hasCanvas = this.Canvas != null;
			if (hasCanvas)
			{
				this.Canvas.RebuildPageImage();
				this.Canvas.Refresh();
			}
			result = true;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// ConfirmClose runs first. templateName is set from the file name without its extension before
	/// parsing starts, so it stays set even if parsing fails partway. The file stream is closed in
	/// finally.
	/// </summary>
	internal void LoadFromFile(string path)
	{
		FileStream fileStream = null;
		try
		{
			bool cancelled = !this.ConfirmClose();
			if (!cancelled)
			{
				this.templateName = Path.GetFileNameWithoutExtension(path);
				fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
				this.LoadFromSource(fileStream);
			}
		}
		finally
		{
			bool hasStream = fileStream != null;
			if (hasStream)
			{
				fileStream.Close();
			}
		}
	}

	/// <summary>
	/// Loads from an in-memory XML string. The reader is closed even when ConfirmClose cancels.
	/// templateName stays null after ConfirmClose, so a later SaveTemplate asks for a name.
	/// </summary>
	public void LoadFromReader(StringReader stringReader)
	{
		try
		{
			bool cancelled = !this.ConfirmClose();
			if (!cancelled)
			{
				this.LoadFromSource(stringReader);
			}
		}
		finally
		{
			bool hasReader = stringReader != null;
			if (hasReader)
			{
				stringReader.Close();
			}
		}
	}

	/// <summary>
	/// Reads a template from a Stream or a StringReader and ignores any other type. The Page
	/// element goes through ReadPageXml. Each recognised object element creates an object bound to
	/// this page and canvas with IsLoadingTemplate set, reads it, adds it and calls BringToFront.
	/// Unknown elements are skipped with a logged message. Canvas refresh is suspended throughout,
	/// and the finally block restores and rebuilds everything, even after an exception.
	/// </summary>
	private void LoadFromSource(object source)
	{
		bool paperMatched = false;
		StringBuilder stringBuilder = new StringBuilder();
		XmlReader xmlReader = null;
		// A null source returns before the try block, so no canvas state is changed.
		if (source == null)
		{
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			this.Canvas.SuspendRefresh();
			this.Canvas.TextBuffer = stringBuilder;
			this.isDirty = false;
			XmlReaderSettings settings = new XmlReaderSettings
			{
				IgnoreComments = true,
				IgnoreWhitespace = true
			};
			if (source is Stream)
			{
				xmlReader = XmlReader.Create((Stream)source, settings);
			}
			else if (source is StringReader)
			{
				xmlReader = XmlReader.Create((StringReader)source, settings);
			}
			else
			{
				// Returning here still runs finally, which resumes the canvas, but skips writing
				// the log after it.
				return;
			}
			while (xmlReader.Read())
			{
				bool isElement = xmlReader.NodeType == XmlNodeType.Element;
				if (isElement)
				{
					if (xmlReader.Name == PrintPage.PageElementName)
					{
						this.ReadPageXml(xmlReader, stringBuilder, out paperMatched);
						// When the stored paper was found, the body is placed from PageSetup's own
						// paper size and margins, swapped for landscape, without the /100 and
						// InchPerMM steps that ResizeToPaper applies to printDocument.
						// ResizeToPaper in finally refits the body afterwards.
						if (paperMatched)
						{
							this.SetRealLoc = new FloatPoint(this.PageSetup.Margins.Left, this.PageSetup.Margins.Top);
							float width;
							float height;
							bool isLandscape = this.PageSetup.IsLandscape;
							if (isLandscape)
							{
								width = this.PageSetup.PaperSize.Height;
								height = this.PageSetup.PaperSize.Width;
							}
							else
							{
								width = this.PageSetup.PaperSize.Width;
								height = this.PageSetup.PaperSize.Height;
							}
							this.SetRealSize = new FloatSize(width - this.RealLocation.X - this.PageSetup.Margins.Right, height - this.RealLocation.Y - this.PageSetup.Margins.Bottom);
						}
					}
					else if (xmlReader.Name == PrintPage.MapElementName)
					{
						PrintableMap map = new PrintableMap(this);
						map.IsLoadingTemplate = true;
						map.Canvas = this.Canvas;
						map.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(map);
						map.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.ProfileElementName)
					{
						ProfileObject profile = new ProfileObject(this, null);
						profile.IsLoadingTemplate = true;
						profile.Canvas = this.Canvas;
						profile.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(profile);
						profile.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.GraphElementName)
					{
						GraphObject graph = new GraphObject(this, null);
						graph.IsLoadingTemplate = true;
						graph.Canvas = this.Canvas;
						graph.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(graph);
						graph.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.CompassElementName)
					{
						CompassObject compass = new CompassObject(this);
						compass.IsLoadingTemplate = true;
						compass.Canvas = this.Canvas;
						compass.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(compass);
						compass.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.ScaleElementName)
					{
						TScale scale = new TScale(this, true);
						scale.IsLoadingTemplate = true;
						scale.Canvas = this.Canvas;
						scale.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(scale);
						scale.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.LegendElementName)
					{
						MapLegend legend = new MapLegend(this);
						legend.IsLoadingTemplate = true;
						legend.Canvas = this.Canvas;
						legend.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(legend);
						legend.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.IconElementName)
					{
						IconItem icon = new IconItem(this);
						icon.IsLoadingTemplate = true;
						icon.Canvas = this.Canvas;
						icon.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(icon);
						icon.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.SequenceElementName)
					{
						SequenceMarker sequence = new SequenceMarker(this);
						sequence.IsLoadingTemplate = true;
						sequence.Canvas = this.Canvas;
						sequence.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(sequence);
						sequence.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.TextboxElementName)
					{
						TextBoxObject textBox = new TextBoxObject(this);
						textBox.IsLoadingTemplate = true;
						textBox.Canvas = this.Canvas;
						textBox.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(textBox);
						textBox.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.ImageElementName)
					{
						TImage image = new TImage(this);
						image.IsLoadingTemplate = true;
						image.Canvas = this.Canvas;
						image.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(image);
						image.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.ArrowElementName)
					{
						TArrow arrow = new TArrow(this);
						arrow.IsLoadingTemplate = true;
						arrow.Canvas = this.Canvas;
						arrow.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(arrow);
						arrow.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.CalloutElementName)
					{
						CalloutShape callout = new CalloutShape(this);
						callout.IsLoadingTemplate = true;
						callout.Canvas = this.Canvas;
						callout.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(callout);
						callout.BringToFront();
					}
					else if (xmlReader.Name == PrintPage.CalloutAElementName)
					{
						CalloutArrowShape calloutArrow = new CalloutArrowShape(this);
						calloutArrow.IsLoadingTemplate = true;
						calloutArrow.Canvas = this.Canvas;
						calloutArrow.ReadXml(xmlReader, stringBuilder);
						this.Controls.Add(calloutArrow);
						calloutArrow.BringToFront();
					}
					else
					{
						this.SkipUnknownObject(xmlReader, stringBuilder);
					}
				}
			}
			// When the page sits on a FormTemplate, the page is selected and the object list is
			// rebuilt.
			bool inTemplateForm = this.ParentForm != null && this.ParentForm is FormTemplate;
			if (inTemplateForm)
			{
				FormTemplate formTemplate = (FormTemplate)this.ParentForm;
				formTemplate.SelectObject(this);
				formTemplate.RebuildObjectList();
			}
		}
		catch (Exception ex)
		{
			stringBuilder.Append(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			// After a matched paper, PageSetup selects the paper again from the document's current
			// paper name, this time with matching off.
			if (paperMatched)
			{
				bool ignored;
				this.PageSetup.SelectPaper(this.printDocument.DefaultPageSettings.PaperSize.PaperName, false, out ignored);
			}
			bool hasReader = xmlReader != null;
			if (hasReader)
			{
				xmlReader.Close();
			}
			// For each profile whose source has non-empty list_0 and list_1, those lists are
			// merged and passed with the profiles to StartRenderThread. StartRenderThread is
			// called even when the lists are empty.
			List<ConduitLink> links = new List<ConduitLink>();
			List<NodeElevationData> nodes = new List<NodeElevationData>();
			List<ProfileObject> profiles = new List<ProfileObject>();
			foreach (object obj in this.Controls)
			{
				Control control = (Control)obj;
				ProfileObject profile = control as ProfileObject;
				bool hasProfileData = profile != null && profile.GetProfileSource() != null && profile.GetProfileSource().list_0 != null && profile.GetProfileSource().list_0.Count > 0 && profile.GetProfileSource().list_1 != null && profile.GetProfileSource().list_1.Count > 0;
				if (hasProfileData)
				{
					profiles.Add(profile);
					links.AddRange(profile.GetProfileSource().list_0);
					nodes.AddRange(profile.GetProfileSource().list_1);
				}
			}
			AppContext.MainForm.HydraulicPanel.StartRenderThread(links, nodes, profiles);
			// Restore steps: refit to the paper, resume the canvas and reset its view, detach the
			// text buffer, update the lock state and sequence numbers, run RefreshLayout (which
			// clears IsLoadingTemplate), start a background refresh and reset the cursor.
			this.ResizeToPaper();
			this.Canvas.ToggleSuspended();
			this.Canvas.ResumeRefresh();
			this.Canvas.ResetView();
			this.Canvas.TextBuffer = null;
			this.Canvas.ToggleLocked();
			this.Canvas.UpdateSequenceNumbers();
			this.RefreshLayout();
			this.RunBackgroundRefresh();
			AppHelpers.ResetCursor();
		}
		string log = stringBuilder.ToString();
		bool hasLog = !string.IsNullOrEmpty(log);
		if (hasLog)
		{
			AppContext.MainForm.WriteLogMessage(log, Localizer2.GetLocalizedString("5740"));
		}
	}

	/// <summary>
	/// Requests cancellation of any previous worker and starts a new one without waiting, so two
	/// workers can overlap for a while. A cancelled worker that notices the request reports false,
	/// so it does not invalidate the page image.
	/// </summary>
	internal void RunBackgroundRefresh()
	{
		bool running = this.refreshWorker != null;
		if (running)
		{
			this.refreshWorker.CancelAsync();
		}
		this.refreshWorker = new BackgroundWorker();
		this.refreshWorker.WorkerSupportsCancellation = true;
		this.refreshWorker.DoWork += new DoWorkEventHandler(this.RefreshWorker_DoWork);
		this.refreshWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RefreshWorker_RunWorkerCompleted);
		this.refreshWorker.RunWorkerAsync();
	}

	/// <summary>
	/// Invalidates the page image only when DoWork reported true.
	/// </summary>
	private void RefreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		object result = e.Result;
		bool changed = result is bool && (bool)result;
		if (changed)
		{
			this.Canvas.InvalidatePageImage();
		}
	}

	/// <summary>
	/// Walks Controls and refreshes each map, scale, legend, graph and profile, setting changed
	/// whenever it finds one. Cancellation is checked before each control and returns false at
	/// once, skipping the final assignment. An exception is written to the console, and the result
	/// still reports whether anything was refreshed before it. A page with none of these objects
	/// reports false.
	/// </summary>
	private void RefreshWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		BackgroundWorker worker = (BackgroundWorker)sender;
		bool changed = false;
		try
		{
			e.Result = changed;
			for (int i = 0; i < this.Controls.Count; i++)
			{
				bool cancellationPending = worker.CancellationPending;
				if (cancellationPending)
				{
					e.Result = false;
					return;
				}
				PrintableMap map = this.Controls[i] as PrintableMap;
				bool isMap = map != null;
				if (isMap)
				{
					map.RequestRedraw(true);
					changed = true;
				}
				else
				{
					TScale scale = this.Controls[i] as TScale;
					bool isScale = scale != null;
					if (isScale)
					{
						scale.UpdateScaleBitmap();
						changed = true;
					}
					else
					{
						bool isLegend = this.Controls[i] is MapLegend;
						if (isLegend)
						{
							((MapLegend)this.Controls[i]).RequestRefresh();
							changed = true;
						}
						else
						{
							GraphObject graph = this.Controls[i] as GraphObject;
							bool isGraph = graph != null;
							if (isGraph)
							{
								graph.RefreshGraph();
								changed = true;
							}
							else
							{
								ProfileObject profile = this.Controls[i] as ProfileObject;
								bool isProfile = profile != null;
								if (isProfile)
								{
									profile.RefreshPreview();
									changed = true;
								}
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		e.Result = changed;
	}

	/// <summary>
	/// Steps into the unknown element and lets a plain TPrintObject read the common elements it
	/// knows. It then discards the remaining elements and logs err_badObj with the name of the node
	/// it stopped on.
	/// </summary>
	private void SkipUnknownObject(XmlReader reader, StringBuilder messages)
	{
		bool isElement = reader.NodeType == XmlNodeType.Element;
		if (isElement)
		{
			reader.Read();
			new TPrintObject().ReadXml(reader, messages);
			while (reader.NodeType == XmlNodeType.Element)
			{
				reader.ReadElementContentAsString();
			}
			messages.AppendFormat(TPrintObject.err_badObj, reader.Name);
		}
	}

	internal const int ItemKind0 = 0;

	internal const int ItemKind1 = 1;

	internal const int ItemKind2 = 2;

	internal const int ItemKind3 = 3;

	internal const int ItemKind4 = 4;

	internal const int ItemKind5 = 5;

	internal const int ItemKind6 = 6;

	internal const int ItemKind7 = 7;

	internal const int ItemKind8 = 8;

	internal const int ItemKind9 = 9;

	internal const int ItemKind10 = 10;

	internal const int ItemKind11 = 11;

	internal const int ItemKind12 = 12;

	internal const int ItemKind13 = 13;

	internal const int ItemKind22 = 22;

	internal const int ItemKind23 = 23;

	internal const int ItemKind24 = 24;

	internal const int ItemKind25 = 25;

	/// <summary>
	/// These element names are shared by WriteXml, SaveFile, the loaders, DeserializeObject and the
	/// clipboard code. Renaming one means files written with the old name are no longer recognised,
	/// and ReadPageXml's switch also depends on each name's length and first letter.
	/// </summary>
	private const string PageElementName = "Page";

	private const string LayersElementName = "Layers";

	public const string MapElementName = "Map";

	public const string ProfileElementName = "Profile";

	public const string GraphElementName = "Graph";

	public const string CompassElementName = "Compass";

	public const string ScaleElementName = "Scale";

	public const string LegendElementName = "Legend";

	public const string IconElementName = "Icon";

	public const string SequenceElementName = "Sequence";

	public const string TextboxElementName = "Textbox";

	public const string ImageElementName = "Image";

	public const string ArrowElementName = "Arrow";

	public const string CalloutElementName = "Callout";

	public const string CalloutAElementName = "CalloutA";

	private const string UnitsElementName = "Units";

	private const string PrinterElementName = "Printer";

	private const string PaperElementName = "Paper";

	private const string SizeElementName = "Size";

	private const string LandscapeElementName = "Landscape";

	private const string MarginsElementName = "Margins";

	private const string ResolutionElementName = "Resolution";

	private const TaskDialogButtons ChoiceDialogButtons = (TaskDialogButtons)2;

	/// <summary>
	/// The name last set by ApplyPrinter or SetPrinterNameOnly; it is written into templates.
	/// </summary>
	private string printerName;

	private PageSetup pageSetup;

	private FieldCatalog.TUnitSystem unitSystem;

	private PrintDocument printDocument;

	private Color marginColor;

	/// <summary>
	/// Holds the page itself as a placeholder when no child is selected; AddToSelection removes
	/// that placeholder first.
	/// </summary>
	private List<TPrintObject> selectedObjects;

	private FormTemplate formTemplate;

	/// <summary>
	/// Set by MarkDirty and cleared by saving, loading, creating and clearing; ConfirmClose asks to
	/// save only while it is true.
	/// </summary>
	private bool isDirty;

	/// <summary>
	/// Cached by GetPagesFolder after its first call and shared by every page.
	/// </summary>
	private static string pagesFolder;

	/// <summary>
	/// The template's file name under the Pages folder, without extension; null while the layout is
	/// unsaved.
	/// </summary>
	private string templateName;

	/// <summary>
	/// The most recently started refresh worker; earlier ones are only asked to cancel.
	/// </summary>
	private BackgroundWorker refreshWorker;

	private const float UnitScaleOne = 1f;

	private const float InchPerMmFactor = 1.286f;

	private const float UnitScaleTwo = 2f;

	private TPrintResolution printResolution;

	/// <summary>
	/// True while PasteFromClipboard is running; a second paste started meanwhile does nothing.
	/// </summary>
	private bool isPasting;

	/// <summary>
	/// Passed as the raster operation to BitBlt in CaptureControlImage.
	/// </summary>
	private const int SrcCopy = 13369376;
}
