/*
 * Holds the options for one report, loads and saves them as key/value text, and runs the report
 * export. LoadSettings and SaveSettings hand the caller's reader or writer delegate to one helper
 * per settings area, all keyed under the given section, while the KML options live under the
 * section name plus a suffix. Run moves onto the main form's UI thread, and RunReport then picks a
 * report name, settles the output folder and calls each export step in turn, each adding its
 * messages to a shared log. The htmlPage builder, the exportedFiles map and pdfBuilder are
 * recreated by each run and shared by the export steps. ReportFolder may change during a run and
 * is restored when the run ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.Scripts;
using PCSWMM.Timeseries;

public class ReportItem : IFileItem, IReportOptions {
	/// <summary>
	/// Appended to the section name to form the section that holds the KML settings read and
	/// written by TimeseriesConfig.
	/// </summary>
	private const string GoogleSuffix = "-Google";

	private const string LayersSuffix = "-Layers";

	/// <summary>
	/// Stored "Map Scale" value meaning useMapScale is true; on reading, any other number makes
	/// useMapScale false.
	/// </summary>
	private const int MapScaleDefault = 0;

	/// <summary>
	/// Written as "Map Scale" when useMapScale is false.
	/// </summary>
	private const int MapScaleCustom = 1;

	private const string Separator = ", ";

	private const string CreateFilesKey = "Create Files";

	internal const string ReportFolderKey = "Report Folder";

	private const string CreateSubFoldersKey = "Create Sub folders";

	private const string ClearSubFolderKey = "Clear Sub folder";

	private const string AutoReportKey = "Auto-Report";

	private const string CreateWebPageKey = "Create Web Page";

	private const string UseUserKey = "Use User";

	private const string UserDatabaseKey = "User database";

	private const string UploadFtpKey = "Upload FTP";

	private const string FtpEncryptionKey = "FTP Encrytion";

	private const string FtpPortKey = "FTP Port";

	private const string CreatePdfKey = "Create PDF";

	private const string PdfPathKey = "PDF Path";

	private const string MarkAsDraftKey = "Mark As Draft";

	private const string AddCoverPageKey = "Add Cover Page";

	private const string EmailPdfKey = "Email PDF";

	private const string EmailToKey = "Email To";

	private const string EmailSubjectKey = "Email Subject";

	private const string EmailBodyKey = "Email Body";

	private const string EmailViaChiKey = "Email Via CHI";

	private const string EmailConfigKey = "Email Config";

	private const string MapWidthKey = "Map Width";

	private const string MapHeightKey = "Map Height";

	private const string KeepProportionsKey = "Keep Proportions";

	private const string MapScaleKey = "Map Scale";

	private const string MapDpiKey = "Map DPI";

	private const string MapQualityKey = "Map Quality";

	private const string MapGeoreferenceKey = "Map Georeference";

	private const string MapTransparencyKey = "Map Transparency";

	private const string ExportRadarKey = "Export Radar";

	private const string NewRadarOnlyKey = "New Radar Only";

	private const string RadarHoursKey = "Radar Hours";

	private const string MapExtentsKey = "Map Extents";

	private const string MapThumbnailKey = "Map Thumbnail";

	private const string MapThumbWidthKey = "Map TH Width";

	private const string MapThumbHeightKey = "Map TH Height";

	private const string MapFavoritesKey = "Map Favorites";

	private const string GraphWidthKey = "Graph Width";

	private const string GraphHeightKey = "Graph Height";

	private const string GraphsKey = "Graphs";

	private const string GraphThumbnailKey = "Graph Thumbnail";

	private const string GraphThumbWidthKey = "Graph TH Width";

	private const string GraphThumbHeightKey = "Graph TH Height";

	private const string ProfileWidthKey = "Profile Width";

	private const string ProfileHeightKey = "Profile Height";

	private const string ProfilesKey = "Profiles";

	private const string ProfileThumbnailKey = "Profile Thumbnail";

	private const string ProfileThumbWidthKey = "Profile TH Width";

	private const string ProfileThumbHeightKey = "Profile TH Height";

	private const string FtsTablesKey = "FTS Tables";

	private const string FtsServerKey = "FTS Server";

	private const string FtsDatabaseKey = "FTS Database";

	private const string FtsUserIdKey = "FTS UserID";

	private const string FtsPasswordKey = "FTS Password";

	private const string FtsTableKey = "FTS Table";

	private const string FtsDbPathKey = "FTS DB Path";

	private const string FtsRangeKey = "FTS Range";

	private const string FtsLocationKey = "FTSLocation";

	/// <summary>
	/// When false, or when ReportFolder is empty, EnsureReportFolder sends the run's output to a
	/// temporary folder.
	/// </summary>
	internal bool CreateFiles;

	/// <summary>
	/// The run may append a trailing backslash or swap in a temporary folder, and RunReport
	/// restores the saved value in its finally block.
	/// </summary>
	internal string ReportFolder;

	internal bool CreateSubFolders;

	/// <summary>
	/// When true and the subfolder already exists, PrepareSubfolder deletes the files in it before
	/// exporting.
	/// </summary>
	internal bool ClearSubFolders;

	internal bool CreateWebPage;

	internal bool AutoReport;

	internal bool UseUser;

	internal string UserDatabase;

	internal bool UploadFtp;

	/// <summary>
	/// Replaced with a new instance each time the settings are read.
	/// </summary>
	internal FtpSettings FtpSettings;

	/// <summary>
	/// Collects the files handed to its Add*File callbacks during a run and publishes them when
	/// UploadFtp is set; its state is cleared at the start of each run.
	/// </summary>
	private FtpPublisher publisher;

	internal bool CreatePdf;

	private bool addFooter = true;

	private string pdfPath;

	private bool markAsDraft;

	private bool addCoverPage;

	internal bool enabled = true;

	internal bool EmailPdf;

	internal string EmailTo;

	internal string EmailSubject;

	internal string EmailBody;

	internal string EmailConfig;

	internal bool EmailViaChi = true;

	/// <summary>
	/// Set per run: null when CreatePdf is false, and passed to every export step so each can add
	/// its output to the PDF.
	/// </summary>
	private PdfReportBuilder pdfBuilder;

	/// <summary>
	/// Filled by ParseMapExtents from the view's thumbnail cache; ParseMapFavorites can then set
	/// LayerName on these same objects.
	/// </summary>
	internal List<ExtentThumbnail> MapItems;

	internal ExportOptions.ExportSettings MapExportSettings;

	internal bool MapThumbnail;

	internal int MapThumbWidth;

	internal int MapThumbHeight;

	internal KmlSettings TimeseriesConfig;

	internal List<string> GraphNames;

	internal int GraphWidth;

	internal int GraphHeight;

	internal bool GraphThumbnail;

	internal int GraphThumbWidth;

	internal int GraphThumbHeight;

	internal List<string> ProfileNames;

	internal int ProfileWidth;

	internal int ProfileHeight;

	internal bool ProfileThumbnail;

	internal int ProfileThumbWidth;

	internal int ProfileThumbHeight;

	internal List<string> PendingNames;

	internal int PendingCount;

	internal TimeseriesLink ScriptLink;

	internal ExportOption ExportMode;

	internal TableExportBase MapSection;

	internal SummaryTableExport TimeseriesSection;

	/// <summary>
	/// Case-insensitive key lookup. Each key is a comma-separated triple that GetFtsSeries resolves
	/// to a series, and each value is the key's position in the stored list.
	/// </summary>
	internal Dictionary<string, int> SensorIndex;

	internal TableFormat TableFormat;

	internal TimeseriesLink FtsLink;

	internal string FtsDbPath;

	/// <summary>
	/// Minute offsets added to the report manager's savedTime; each offset yields one forecast time
	/// in WriteFtsTable.
	/// </summary>
	internal List<int> OffsetMinutes;

	private StringBuilder htmlPage;

	/// <summary>
	/// Case-insensitive names of image files already written to the report folder, used when no
	/// subfolders are used to spot two exports that share a file name.
	/// </summary>
	private Dictionary<string, int> exportedFiles;

	/// <summary>
	/// Created by RunReport, so it stays null until the first run and Log then returns null.
	/// </summary>
	private StringBuilder log;

	private string name;

	private string filePath;

	private DateTime lastModified;

	private Image icon;

	private string script;

	public string PDFPath {
		get {
			return pdfPath;
		}
		internal set {
			pdfPath = value;
		}
	}

	public bool AddFooter {
		get {
			return addFooter;
		}
		private set {
			addFooter = value;
		}
	}

	public bool MarkAsDraft {
		get {
			return markAsDraft;
		}
		internal set {
			markAsDraft = value;
		}
	}

	public bool AddCoverPage {
		get {
			return addCoverPage;
		}
		internal set {
			addCoverPage = value;
		}
	}

	/// <summary>
	/// Sets defaults of 1280 x 800 for maps, graphs and profiles and 300 x 270 for thumbnails, and
	/// marks PDFs as draft with a cover page. The publisher and both table sections keep a
	/// reference to this item.
	/// </summary>
	internal ReportItem(string itemName) {
		Name = itemName;
		TimeseriesConfig = new KmlSettings();
		MapItems = new List<ExtentThumbnail>();
		GraphNames = new List<string>();
		ProfileNames = new List<string>();
		PendingNames = new List<string>();
		MapExportSettings = new ExportOptions.ExportSettings(1280, 800);
		ScriptLink = new TimeseriesLink();
		FtsLink = new TimeseriesLink();
		OffsetMinutes = new List<int>();
		SensorIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		publisher = new FtpPublisher(this);
		GraphWidth = 1280;
		GraphHeight = 800;
		ProfileWidth = 1280;
		ProfileHeight = 800;
		GraphThumbWidth = 300;
		GraphThumbHeight = 270;
		ProfileThumbWidth = 300;
		ProfileThumbHeight = 270;
		MapThumbWidth = 300;
		MapThumbHeight = 270;
		MarkAsDraft = true;
		AddCoverPage = true;
		EmailSubject = "PCSWMM notification: SWMM5 run complete";
		EmailBody = "See attached report...";
		MapSection = new TsqlTableExport(this);
		TimeseriesSection = new SummaryTableExport(this);
	}

	/// <summary>
	/// Clears the graph, profile and pending name lists and the folder and page flags, and resets
	/// both table sections. MapItems, the email, PDF, FTP and FTS fields are left unchanged.
	/// </summary>
	public void ResetState() {
		GraphNames.Clear();
		ProfileNames.Clear();
		PendingNames.Clear();
		MapExportSettings = new ExportOptions.ExportSettings(1280, 800);
		ScriptLink = new TimeseriesLink();
		ReportFolder = null;
		AutoReport = false;
		CreateWebPage = false;
		CreateSubFolders = false;
		ClearSubFolders = false;
		MapSection.Reset();
		TimeseriesSection.Reset();
	}

	/// <summary>
	/// The message carries PDFPath as its only attachment, so a PDF should exist before it is sent.
	/// </summary>
	internal MessageSender CreateEmail() {
		MessageSender message = new MessageSender();
		message.Subject = EmailSubject;
		message.Recipient = EmailTo;
		message.Body = EmailBody;
		message.Attachments = new List<string> { PDFPath };
		return message;
	}

	/// <summary>
	/// A send failure does not propagate: its message and stack trace go into the run log.
	/// </summary>
	internal void SendEmail() {
		CustomEmailSender sender = new CustomEmailSender(this);
		try {
			sender.Send();
		} catch (Exception ex) {
			log.AppendLine("Failed to send an email because: " + ex.Message);
			log.AppendLine(ex.StackTrace);
		}
	}

	/// <summary>
	/// ReadGeneralSettings also reads the FTP settings. The map extents are resolved against the
	/// current view's thumbnails while reading, so a report loaded before that view has thumbnails
	/// ends up with no map items.
	/// </summary>
	public void LoadSettings(Func<string, string, string, string> reader, string section) {
		FormMain mainForm = AppContext.MainForm;
		ReadGeneralSettings(reader, section);
		ReadMapSettings(reader, section);
		ReadKmlSettings(reader, section);
		ReadGraphSettings(reader, section);
		// Profile settings exist only for the SWMM and EPANET engines, and the summary timeseries
		// and FTS settings only for SWMM. FTS settings are read only in compact mode.
		if (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) {
			ReadProfileSettings(reader, section);
		}
		TsExportOptions exportOptions = new TsExportOptions(this);
		exportOptions.LoadSettings(reader, section);
		MapSection.ReadSettings(reader, section);
		if (mainForm.IsSwmmEngine()) {
			TimeseriesSection.ReadSettings(reader, section);
			if (FormMain.IsCompactMode) {
				ReadFtsSettings(reader, section);
			}
		}
	}

	/// <summary>
	/// The extent size comes from the radar manager when a radar shapefile is loaded, otherwise
	/// from gclass1_0, or 0.0 when that is null. isLayerOpen reports no layer as open when there is
	/// no radar shapefile.
	/// </summary>
	private void ReadKmlSettings(Func<string, string, string, string> reader, string section) {
		if (TimeseriesConfig == null) {
			return;
		}
		FormMain mainForm = AppContext.MainForm;
		double extentSize;
		Func<string, bool> isLayerOpen;
		if (mainForm.radarDataManager.HasShapeFile()) {
			isLayerOpen = mainForm.radarDataManager.IsRadarFile;
			extentSize = mainForm.radarDataManager.CalculateSearchRadius(mainForm.tgis_ViewerWnd_0.VisibleExtent);
		} else {
			isLayerOpen = (string layerName) => false;
			extentSize = ((mainForm.gclass1_0 != null) ? mainForm.gclass1_0.ComputeExtentSize(mainForm.tgis_ViewerWnd_0.VisibleExtent) : 0.0);
		}
		// Each lambda binds the suffixed section name, so KmlSettings only has to supply the key
		// and a default. Layer options use an empty default.
		TimeseriesConfig.LoadSettings((string key, string defaultValue) => reader(section + GoogleSuffix, key, defaultValue), extentSize);
		TimeseriesConfig.LoadLayerOptions((string key) => reader(section + LayersSuffix, key, string.Empty), isLayerOpen);
	}

	/// <summary>
	/// SensorIndex is cleared before the compact-mode check, so outside compact mode the item keeps
	/// no sensors from an earlier load.
	/// </summary>
	private void ReadFtsSettings(Func<string, string, string, string> reader, string section) {
		SensorIndex.Clear();
		if (!FormMain.IsCompactMode) {
			return;
		}
		// A value that does not name a TableFormat falls back to MDB, and TEXT is also turned into
		// MDB, so TEXT is never kept after a load.
		string value = reader(section, "FTS Tables", "MDB");
		try {
			TableFormat = (TableFormat)Enum.Parse(typeof(TableFormat), value);
		} catch {
			TableFormat = TableFormat.MDB;
		}
		if (TableFormat == TableFormat.TEXT) {
			TableFormat = TableFormat.MDB;
		}
		FtsLink.Server = reader(section, "FTS Server", string.Empty);
		FtsLink.Database = reader(section, "FTS Database", string.Empty);
		FtsLink.UserID = reader(section, "FTS UserID", string.Empty);
		FtsLink.Password = reader(section, "FTS Password", string.Empty);
		FtsLink.TableName = reader(section, "FTS Table", string.Empty);
		FtsDbPath = reader(section, "FTS DB Path", string.Empty);
		value = reader(section, "FTS Range", string.Empty);
		ParseOffsets(value);
		// Reads FTSLocation0, FTSLocation1 and so on until a key returns an empty value. A
		// duplicate key is skipped but still advances the index, so the stored list A, B, A gives
		// A→0 and B→1.
		int index = 0;
		value = reader(section, "FTSLocation" + index, string.Empty);
		while (!string.IsNullOrEmpty(value)) {
			if (!SensorIndex.ContainsKey(value)) {
				SensorIndex.Add(value, index);
			}
			index++;
			value = reader(section, "FTSLocation" + index, string.Empty);
		}
	}

	/// <summary>
	/// When the keys are missing, the default size is the hydraulic panel's current size rounded by
	/// RoundDimension. For example, a width of 1347 gives 1300.
	/// </summary>
	private void ReadProfileSettings(Func<string, string, string, string> reader, string section) {
		FormMain mainForm = AppContext.MainForm;
		ProfileThumbnail = AppHelpers.ToBoolOrFalse(reader(section, "Profile Thumbnail", "false"));
		ProfileWidth = AppHelpers.ToIntOrZero(reader(section, "Profile Width", RoundDimension(mainForm.HydraulicPanel.Width).ToString()));
		ProfileHeight = AppHelpers.ToIntOrZero(reader(section, "Profile Height", RoundDimension(mainForm.HydraulicPanel.Height).ToString()));
		ProfileThumbWidth = AppHelpers.ToIntOrZero(reader(section, "Profile TH Width", "300"));
		ProfileThumbHeight = AppHelpers.ToIntOrZero(reader(section, "Profile TH Height", "270"));
		string names = reader(section, "Profiles", "");
		ParseProfileNames(names);
	}

	/// <summary>
	/// Same pattern as the profile settings, with defaults taken from the graph control's size.
	/// </summary>
	private void ReadGraphSettings(Func<string, string, string, string> reader, string section) {
		FormMain mainForm = AppContext.MainForm;
		GraphThumbnail = AppHelpers.ToBoolOrFalse(reader(section, "Graph Thumbnail", "false"));
		GraphWidth = AppHelpers.ToIntOrZero(reader(section, "Graph Width", RoundDimension(mainForm.Graph.Width).ToString()));
		GraphHeight = AppHelpers.ToIntOrZero(reader(section, "Graph Height", RoundDimension(mainForm.Graph.Height).ToString()));
		GraphThumbWidth = AppHelpers.ToIntOrZero(reader(section, "Graph TH Width", "300"));
		GraphThumbHeight = AppHelpers.ToIntOrZero(reader(section, "Graph TH Height", "270"));
		string names = reader(section, "Graphs", "");
		ParseGraphNames(names);
	}

	/// <summary>
	/// Each load forces the export settings to a non-JPEG format with recordSetting on, whatever
	/// was set before. The default map size is the GIS viewer's size rounded by RoundDimension.
	/// </summary>
	private void ReadMapSettings(Func<string, string, string, string> reader, string section) {
		FormMain mainForm = AppContext.MainForm;
		MapExportSettings.SetJpegFormat(false);
		MapExportSettings.recordSetting = true;
		MapExportSettings.imageWidth = AppHelpers.ToIntOrZero(reader(section, "Map Width", RoundDimension(mainForm.tgis_ViewerWnd_0.Width).ToString()));
		MapExportSettings.imageHeight = AppHelpers.ToIntOrZero(reader(section, "Map Height", RoundDimension(mainForm.tgis_ViewerWnd_0.Height).ToString()));
		MapExportSettings.keepProportions = AppHelpers.ToBoolOrFalse(reader(section, "Keep Proportions", "true"));
		int scale = AppHelpers.ToIntOrZero(reader(section, "Map Scale", "0"));
		// Only a stored 0 turns on useMapScale. This matches WriteMapSettings, which writes 0 or
		// 1.
		MapExportSettings.useMapScale = scale == MapScaleDefault;
		MapExportSettings.dpi = AppHelpers.ToIntOrZero(reader(section, "Map DPI", "50"));
		MapExportSettings.jpegQuality = AppHelpers.ToIntOrZero(reader(section, "Map Quality", "90"));
		MapExportSettings.writeWorldFile = AppHelpers.ToBoolOrFalse(reader(section, "Map Georeference", "true"));
		MapExportSettings.transparent = AppHelpers.ToBoolOrFalse(reader(section, "Map Transparency", "false"));
		MapExportSettings.exportRadar = AppHelpers.ToBoolOrFalse(reader(section, "Export Radar", "false"));
		MapExportSettings.newRadarOnly = AppHelpers.ToBoolOrFalse(reader(section, "New Radar Only", "true"));
		MapExportSettings.radarHours = AppHelpers.ToIntOrZero(reader(section, "Radar Hours", "2"));
		MapThumbnail = AppHelpers.ToBoolOrFalse(reader(section, "Map Thumbnail", "false"));
		MapThumbWidth = AppHelpers.ToIntOrZero(reader(section, "Map TH Width", "300"));
		MapThumbHeight = AppHelpers.ToIntOrZero(reader(section, "Map TH Height", "270"));
		// Extents must be parsed before favorites, because ParseMapFavorites looks up items in the
		// MapItems list built here.
		string value = reader(section, "Map Extents", string.Empty);
		ParseMapExtents(value);
		value = reader(section, "Map Favorites", string.Empty);
		ParseMapFavorites(value);
	}

	/// <summary>
	/// Email Subject and Email Body default to empty here, which replaces the constructor's default
	/// text when those keys are missing.
	/// </summary>
	private void ReadGeneralSettings(Func<string, string, string, string> reader, string section) {
		CreateFiles = AppHelpers.ToBoolOrFalse(reader(section, "Create Files", "true"));
		ReportFolder = reader(section, "Report Folder", "");
		CreateSubFolders = AppHelpers.ToBoolOrFalse(reader(section, "Create Sub folders", "false"));
		ClearSubFolders = AppHelpers.ToBoolOrFalse(reader(section, "Clear Sub folder", "false"));
		AutoReport = AppHelpers.ToBoolOrFalse(reader(section, "Auto-Report", "false"));
		CreateWebPage = AppHelpers.ToBoolOrFalse(reader(section, "Create Web Page", "false"));
		UseUser = AppHelpers.ToBoolOrFalse(reader(section, "Use User", "false"));
		UserDatabase = reader(section, "User database", string.Empty);
		ReadFtpSettings(reader, section);
		CreatePdf = AppHelpers.ToBoolOrFalse(reader(section, "Create PDF", "false"));
		PDFPath = reader(section, "PDF Path", string.Empty);
		MarkAsDraft = AppHelpers.ToBoolOrFalse(reader(section, "Mark As Draft", "true"));
		AddCoverPage = AppHelpers.ToBoolOrFalse(reader(section, "Add Cover Page", "true"));
		EmailPdf = AppHelpers.ToBoolOrFalse(reader(section, "Email PDF", "false"));
		EmailTo = reader(section, "Email To", string.Empty);
		EmailSubject = reader(section, "Email Subject", string.Empty);
		EmailBody = reader(section, "Email Body", string.Empty);
		EmailViaChi = AppHelpers.ToBoolOrFalse(reader(section, "Email Via CHI", "true"));
		EmailConfig = reader(section, "Email Config", string.Empty);
		// The body is stored encrypted with the localizer passphrase (see GetEncryptedEmailBody),
		// and an empty body is left as is.
		if (!string.IsNullOrEmpty(EmailBody)) {
			EmailBody = StringEncryptor.DecryptString(EmailBody, Localizer2.GetPassphrase());
		}
	}

	/// <summary>
	/// Splits on commas and converts each part. A part that is not an integer throws, the exception
	/// goes to the console, and the offsets parsed before it stay: "15,x,30" leaves [15].
	/// </summary>
	private void ParseOffsets(string text) {
		try {
			OffsetMinutes.Clear();
			if (string.IsNullOrEmpty(text)) {
				return;
			}
			char[] separator = new char[1] { ',' };
			string[] parts = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			foreach (string value in parts) {
				int offset = Convert.ToInt32(value);
				OffsetMinutes.Add(offset);
			}
		} catch (Exception ex) {
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Truncates to a multiple of 100 above 100 and to a multiple of 10 above 10, and leaves
	/// anything smaller alone. For example, 1347→1300, 100→100 (it takes the tens branch), 57→50
	/// and 8→8.
	/// </summary>
	public static int RoundDimension(int size) {
		if (size > 100) {
			size = size / 100 * 100;
		} else if (size > 10) {
			size = size / 10 * 10;
		}
		return size;
	}

	/// <summary>
	/// Empty entries between commas are dropped, and each name is trimmed, so "A, B" gives ["A",
	/// "B"].
	/// </summary>
	private void ParseProfileNames(string text) {
		ProfileNames.Clear();
		if (text != null && text.Length > 0) {
			string[] parts = text.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++) {
				ProfileNames.Add(parts[i].Trim());
			}
		}
	}

	private void ParseGraphNames(string text) {
		GraphNames.Clear();
		if (text != null && text.Length > 0) {
			string[] parts = text.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++) {
				GraphNames.Add(parts[i].Trim());
			}
		}
	}

	/// <summary>
	/// Each id is looked up in the current view's thumbnail cache. Ids that are not found are
	/// dropped, and an empty cache leaves MapItems empty. For example, "3, 7" with only id 7 cached
	/// gives one item.
	/// </summary>
	private void ParseMapExtents(string text) {
		MapItems.Clear();
		if (text == null || text.Length <= 0) {
			return;
		}
		string[] parts = text.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != 0) {
			Dictionary<int, ExtentThumbnail> thumbnails = GetThumbnailsById();
			if (thumbnails.Count <= 0) {
				return;
			}
			for (int i = 0; i < parts.Length; i++) {
				text = parts[i].Trim();
				int key = AppHelpers.ToIntOrZero(text);
				if (thumbnails.ContainsKey(key)) {
					thumbnails.TryGetValue(key, out var value);
					MapItems.Add(value);
				}
			}
		}
	}

	/// <summary>
	/// The text is read as id, layer-name pairs. Empty entries are kept so the pairs stay aligned,
	/// and parsing stops at the first id not found in MapItems. For example, "7, Roads, 9, Parcels"
	/// sets item 7's layer to "Roads", then item 9's layer to "Parcels" if item 9 exists.
	/// </summary>
	private void ParseMapFavorites(string text) {
		if (text == null || text.Length <= 0) {
			return;
		}
		string[] parts = text.Split(new char[1] { ',' }, StringSplitOptions.None);
		if (parts.Length == 0) {
			return;
		}
		for (int i = 0; i < parts.Length; i++) {
			text = parts[i].Trim();
			ExtentThumbnail item = FindMapItem(text);
			if (item == null) {
				break;
			}
			// Steps past the id to the layer name that follows it. A trailing id with no name
			// leaves that item's layer unchanged.
			i++;
			if (i < parts.Length) {
				item.LayerName = parts[i].Trim();
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first item with a matching id, or null when there is none.
	/// The text is converted with ToIntOrZero before comparing.
	/// </summary>
	private ExtentThumbnail FindMapItem(string idText) {
		int id = AppHelpers.ToIntOrZero(idText);
		int i;
		for (i = 0; i < MapItems.Count && MapItems[i].GetId() != id; i++) {
		}
		if (i >= MapItems.Count) {
			return null;
		}
		return MapItems[i];
	}

	/// <summary>
	/// When the cache has two thumbnails with the same id, the first one wins.
	/// </summary>
	private Dictionary<int, ExtentThumbnail> GetThumbnailsById() {
		Dictionary<int, ExtentThumbnail> dictionary = new Dictionary<int, ExtentThumbnail>();
		List<ExtentThumbnail> thumbnails = ExtentThumbnailCache.GetThumbnailsForView(false);
		for (int i = 0; i < thumbnails.Count; i++) {
			if (!dictionary.ContainsKey(thumbnails[i].GetId())) {
				dictionary.Add(thumbnails[i].GetId(), thumbnails[i]);
			}
		}
		return dictionary;
	}

	/// <summary>
	/// The password is set only when the stored value is non-empty. An encryption value that is
	/// missing or does not parse falls back to FTPEncrypt.None.
	/// </summary>
	private void ReadFtpSettings(Func<string, string, string, string> reader, string section) {
		FtpSettings = new FtpSettings();
		UploadFtp = AppHelpers.ToBoolOrFalse(reader(section, "Upload FTP", "false"));
		FtpSettings.Host = reader(section, "SFTP_SERVER ", string.Empty);
		FtpSettings.RemotePath = reader(section, "Remote Folder", string.Empty);
		FtpSettings.UserName = reader(section, "User", string.Empty);
		string value = reader(section, "Password", string.Empty);
		if (!string.IsNullOrEmpty(value)) {
			FtpSettings.SetPassword(value);
		}
		FtpSettings.Port = reader(section, "FTP Port", string.Empty);
		value = reader(section, "FTP Encrytion", "None");
		try {
			FtpSettings.Encryption = (FTPEncrypt)Enum.Parse(typeof(FTPEncrypt), value);
		} catch {
			FtpSettings.Encryption = FTPEncrypt.None;
		}
	}

	/// <summary>
	/// The engine and compact-mode conditions match LoadSettings, so each key group is written only
	/// when it would also be read back.
	/// </summary>
	public void SaveSettings(Action<string, string, string> writer, string section) {
		FormMain mainForm = AppContext.MainForm;
		WriteGeneralSettings(writer, section);
		WriteMapSettings(writer, section);
		MapSection.WriteSettings(writer, section);
		WriteGraphSettings(writer, section);
		if (mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) {
			WriteProfileSettings(writer, section);
		}
		TsExportOptions exportOptions = new TsExportOptions(this);
		exportOptions.SaveSettings(writer, section);
		WriteKmlSettings(writer, section);
		if (mainForm.IsSwmmEngine()) {
			TimeseriesSection.WriteSettings(writer, section);
			if (FormMain.IsCompactMode) {
				WriteFtsSettings(writer, section);
			}
		}
	}

	/// <summary>
	/// Offsets are joined with commas and no spaces, for example [15, 30] → "15,30", and an empty
	/// list writes null. Locations are renumbered from 0 in SensorIndex's enumeration order.
	/// </summary>
	private void WriteFtsSettings(Action<string, string, string> writer, string section) {
		if (!FormMain.IsCompactMode) {
			return;
		}
		writer(section, "FTS Tables", TableFormat.ToString());
		writer(section, "FTS DB Path", FtsDbPath);
		writer(section, "FTS Server", FtsLink.Server);
		writer(section, "FTS Database", FtsLink.Database);
		writer(section, "FTS UserID", FtsLink.UserID);
		writer(section, "FTS Password", FtsLink.Password);
		writer(section, "FTS Table", FtsLink.TableName);
		int index = 0;
		string offsets = null;
		for (index = 0; index < OffsetMinutes.Count; index++) {
			offsets = ((index != 0) ? (offsets + "," + OffsetMinutes[index]) : OffsetMinutes[index].ToString());
		}
		writer(section, "FTS Range", offsets);
		index = 0;
		foreach (string key in SensorIndex.Keys) {
			writer(section, "FTSLocation" + index, key);
			index++;
		}
	}

	private void WriteProfileSettings(Action<string, string, string> writer, string section) {
		writer(section, "Profile Thumbnail", ProfileThumbnail.ToString());
		writer(section, "Profile Width", ProfileWidth.ToString());
		writer(section, "Profile Height", ProfileHeight.ToString());
		writer(section, "Profile TH Width", ProfileThumbWidth.ToString());
		writer(section, "Profile TH Height", ProfileThumbHeight.ToString());
		string names = JoinNames(ProfileNames);
		writer(section, "Profiles", names);
	}

	private void WriteGraphSettings(Action<string, string, string> writer, string section) {
		writer(section, "Graph Thumbnail", GraphThumbnail.ToString());
		writer(section, "Graph Width", GraphWidth.ToString());
		writer(section, "Graph Height", GraphHeight.ToString());
		writer(section, "Graph TH Width", GraphThumbWidth.ToString());
		writer(section, "Graph TH Height", GraphThumbHeight.ToString());
		string names = JoinNames(GraphNames);
		writer(section, "Graphs", names);
	}

	private void WriteMapSettings(Action<string, string, string> writer, string section) {
		writer(section, "Map Width", MapExportSettings.imageWidth.ToString());
		writer(section, "Map Height", MapExportSettings.imageHeight.ToString());
		writer(section, "Keep Proportions", MapExportSettings.keepProportions.ToString());
		// Maps useMapScale back to the 0/1 value that ReadMapSettings expects.
		int scale = (MapExportSettings.useMapScale ? MapScaleDefault : MapScaleCustom);
		writer(section, "Map Scale", scale.ToString());
		writer(section, "Map DPI", MapExportSettings.dpi.ToString());
		writer(section, "Map Quality", MapExportSettings.jpegQuality.ToString());
		writer(section, "Map Georeference", MapExportSettings.writeWorldFile.ToString());
		writer(section, "Map Transparency", MapExportSettings.transparent.ToString());
		writer(section, "Export Radar", MapExportSettings.exportRadar.ToString());
		writer(section, "New Radar Only", MapExportSettings.newRadarOnly.ToString());
		writer(section, "Radar Hours", MapExportSettings.radarHours.ToString());
		writer(section, "Map Thumbnail", MapThumbnail.ToString());
		writer(section, "Map TH Width", MapThumbWidth.ToString());
		writer(section, "Map TH Height", MapThumbHeight.ToString());
		writer(section, "Map Extents", GetMapExtentIds());
		writer(section, "Map Favorites", GetMapFavorites());
	}

	/// <summary>
	/// Produces the list that ParseMapExtents reads back, for example ids 3 and 7 → "3, 7". An
	/// empty MapItems list gives "".
	/// </summary>
	private string GetMapExtentIds() {
		string ids = "";
		for (int i = 0; i < MapItems.Count; i++) {
			ids = ((i != 0) ? (ids + ", " + MapItems[i].GetId()) : MapItems[i].GetId().ToString());
		}
		return ids;
	}

	/// <summary>
	/// Items whose IsCurrentLayer is true are left out, so only items with a fixed layer are
	/// written, for example "7, Roads, 9, Parcels".
	/// </summary>
	private string GetMapFavorites() {
		string text = null;
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < MapItems.Count; i++) {
			if (!MapItems[i].IsCurrentLayer()) {
				text = MapItems[i].GetId() + ", " + MapItems[i].LayerName;
				if (stringBuilder.Length > 0) {
					stringBuilder.Append(", " + text);
				}
				else {
					stringBuilder.Append(text);
				}
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Uses the same section suffixes and the same isLayerOpen choice as ReadKmlSettings, so saved
	/// layer options match how they are loaded.
	/// </summary>
	private void WriteKmlSettings(Action<string, string, string> writer, string section) {
		if (TimeseriesConfig != null) {
			Func<string, bool> isLayerOpen = ((AppContext.MainForm.radarDataManager.HasShapeFile() == true) ? new Func<string, bool>(AppContext.MainForm.radarDataManager.IsRadarFile) : ((Func<string, bool>)((string layerName) => false)));
			TimeseriesConfig.SaveSettings(writer, section + "-Google");
			TimeseriesConfig.SaveLayerOptions(section + "-Layers", isLayerOpen, writer);
		}
	}

	/// <summary>
	/// PDF Path is written only when it is set. The FTP settings are written last, through
	/// WriteFtpSettings.
	/// </summary>
	private void WriteGeneralSettings(Action<string, string, string> writer, string section) {
		writer(section, "Create Files", CreateFiles.ToString());
		writer(section, "Report Folder", ReportFolder);
		writer(section, "Create Sub folders", CreateSubFolders.ToString());
		writer(section, "Clear Sub folder", ClearSubFolders.ToString());
		writer(section, "Auto-Report", AutoReport.ToString());
		writer(section, "Create Web Page", CreateWebPage.ToString());
		writer(section, "Use User", UseUser.ToString());
		writer(section, "User database", UserDatabase);
		writer(section, "Create PDF", CreatePdf.ToString());
		if (!string.IsNullOrEmpty(PDFPath)) {
			writer(section, "PDF Path", PDFPath);
		}
		writer(section, "Mark As Draft", MarkAsDraft.ToString());
		writer(section, "Add Cover Page", AddCoverPage.ToString());
		writer(section, "Email PDF", EmailPdf.ToString());
		writer(section, "Email To", EmailTo);
		writer(section, "Email Subject", EmailSubject);
		writer(section, "Email Body", GetEncryptedEmailBody());
		writer(section, "Email Via CHI", EmailViaChi.ToString());
		writer(section, "Email Config", EmailConfig);
		WriteFtpSettings(writer, section);
	}

	/// <summary>
	/// Encrypts with the same passphrase that ReadGeneralSettings uses to decrypt. A null or empty
	/// body is returned unchanged.
	/// </summary>
	private string GetEncryptedEmailBody() {
		if (string.IsNullOrEmpty(EmailBody)) {
			return EmailBody;
		}
		return StringEncryptor.EncryptString(EmailBody, Localizer2.GetPassphrase());
	}

	/// <summary>
	/// Joins with ", " and no trailing separator, for example ["A", "B"] → "A, B". An empty list
	/// gives "".
	/// </summary>
	internal string JoinNames(List<string> names) {
		string joined = "";
		for (int i = 0; i < names.Count; i++) {
			joined = ((i != 0) ? (joined + ", " + names[i]) : names[i]);
		}
		return joined;
	}

	/// <summary>
	/// Without a host nothing is written, not even the Upload FTP flag, so a later load reads that
	/// flag as its "false" default.
	/// </summary>
	private void WriteFtpSettings(Action<string, string, string> writer, string section) {
		if (FtpSettings == null || string.IsNullOrEmpty(FtpSettings.Host)) {
			return;
		}
		writer(section, "Upload FTP", UploadFtp.ToString());
		writer(section, "SFTP_SERVER ", FtpSettings.Host);
		writer(section, "FTP Port", FtpSettings.Port);
		writer(section, "FTP Encrytion", FtpSettings.Encryption.ToString());
		writer(section, "Remote Folder", FtpSettings.RemotePath);
		writer(section, "User", FtpSettings.UserName);
		writer(section, "Password", FtpSettings.GetPassword());
	}

	internal string Log => log?.ToString();

	/// <summary>
	/// Control.Invoke runs RunReport synchronously on the UI thread, so Run returns only after the
	/// report finishes in either branch.
	/// </summary>
	public void Run() {
		FormMain mainForm = AppContext.MainForm;
		if (mainForm.InvokeRequired) {
			Action action = RunReport;
			mainForm.Invoke(action);
		} else {
			RunReport();
		}
	}

	/// <summary>
	/// The report name is the project name for a SWMM or EPANET project, otherwise the radar output
	/// file name. When neither is available it is used only if a project exists with KeepTempFiles
	/// set; otherwise the run stops early.
	/// </summary>
	private void RunReport() {
		FormMain mainForm = AppContext.MainForm;
		exportedFiles = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		string savedFolder = ReportFolder;
		try {
			log = new StringBuilder();
			AppHelpers.ShowWaitCursor();
			publisher.ClearState();
			string reportName;
			if ((mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) && mainForm.gclass1_0 != null) {
				reportName = mainForm.gclass1_0.ProjectName;
			}
			else if (mainForm.radarDataManager.HasShapeFile()) {
				reportName = Path.GetFileNameWithoutExtension(mainForm.radarDataManager.OutputPath);
			}
			else {
				if (mainForm.gclass1_0 == null || !mainForm.gclass1_0.KeepTempFiles) {
					// Returning inside the try still runs the finally block, so the cursor and
					// folder are restored.
					return;
				}
				reportName = mainForm.gclass1_0.ProjectName;
			}
			if (!EnsureReportFolder()) {
				return;
			}
			// Created before any export step so that each step can add pages. A null builder means
			// no PDF for this run.
			pdfBuilder = (CreatePdf ? new PdfReportBuilder(false) : null);
			if (!mainForm.draggableTab1.Visible) {
				mainForm.draggableTab1.Activate();
			}
			StartHtmlPage(reportName);
			ExportKml(log);
			// Summary tables run only for a SWMM project with at least one table selected. Their
			// files go to the publisher for a possible upload.
			if (mainForm.IsSwmmEngine() && mainForm.gclass1_0 != null && TimeseriesSection.tableNames.Count > 0) {
				TimeseriesSection.Run(log);
				TimeseriesSection.Export(log, publisher.AddTableFile, pdfBuilder);
			}
			ExportMapImages(log);
			ExportGraphs(log);
			if ((mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) && mainForm.gclass1_0 != null) {
				ExportProfiles(log);
			}
			MapSection.Export(log, publisher.AddTableFile, pdfBuilder);
			ExportTimeseries(log, false);
			if (mainForm.IsSwmmEngine() && FormMain.IsCompactMode) {
				WriteFtsTable(log);
			}
			// The page is closed and written to ReportFolder + reportName + ".html".
			// EnsureReportFolder has already made sure the folder ends with a backslash.
			if (CreateWebPage) {
				htmlPage.AppendLine("</body>\r\n</html>");
				File.WriteAllText(ReportFolder + reportName + ".html", htmlPage.ToString());
			}
			// The upload starts only after every export step has handed its files to the
			// publisher.
			if (UploadFtp) {
				publisher.PublishAsync();
			}
			pdfBuilder?.CompleteJob(this);
		} catch (Exception ex) {
			log.AppendLine(ex.Message);
			log.AppendLine(ex.StackTrace);
		} finally {
			// Puts back the folder value from before the run, so a temporary folder or an added
			// backslash never reaches saved settings.
			ReportFolder = savedFolder;
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Appends the given text to the current run's log, if there is one. PDFPath is not changed.
	/// </summary>
	public void SetPdfPath(string text) {
		log?.AppendLine(text);
	}

	/// <summary>
	/// When files are not wanted or no folder is set, output goes to a "PCSWMM report" folder under
	/// the temp directory, with subfolders created and cleared. A folder that does not exist is
	/// logged and stops the run.
	/// </summary>
	private bool EnsureReportFolder() {
		if (!CreateFiles || string.IsNullOrEmpty(ReportFolder)) {
			ReportFolder = AppHelpers.GetTempDirectory() + "PCSWMM report";
			if (!ProjectFile.EnsureDirectory(ReportFolder, false)) {
				return false;
			}
			CreateSubFolders = true;
			ClearSubFolders = true;
		}
		if (!Directory.Exists(ReportFolder)) {
			log.AppendLine(Localizer2.GetLocalizedString("6199") + "\r\n" + ReportFolder);
			return false;
		}
		if (!ReportFolder.EndsWith("\\")) {
			ReportFolder += "\\";
		}
		return true;
	}

	/// <summary>
	/// Maps each distinct offset to itself, for example [15, 30, 15] → {15:15, 30:30}. A null list
	/// gives an empty dictionary.
	/// </summary>
	internal Dictionary<int, int> GetRangeOffsets() {
		return OffsetMinutes?.Distinct().ToDictionary((int offset) => offset, (int offset) => offset) ?? new Dictionary<int, int>();
	}

	/// <summary>
	/// The builder is always created so that later steps can append to it, but it gets content only
	/// when a web page was requested. The page template is filled with the report name, the output
	/// timestamp and the current time.
	/// </summary>
	private void StartHtmlPage(string reportName) {
		htmlPage = new StringBuilder();
		if (CreateWebPage) {
			string timestamp = AppContext.MainForm.gclass1_0?.GetOutputTimestamp();
			htmlPage.AppendLine("<html>");
			htmlPage.AppendLine("  <head>");
			htmlPage.AppendLine("    <style>body{font-family:Arial,sans-serif;color:#314b5b;font-size:17px;margin-left:10px}img:not(:first-child){width:100%;height:auto}.desc{margin-left:-2px;padding-top:10px;margin-bottom:-5px}</style>");
			htmlPage.AppendLine(string.Format(PCSWMM.Properties.Resources.ReportPageBody, reportName, timestamp, DateTime.Now));
		}
	}

	/// <summary>
	/// Prepares the kml subfolder, creating it or clearing its files, before the main form's
	/// ExecuteRun runs with this item. Any text the run produced is added to the messages under a
	/// heading.
	/// </summary>
	private void ExportKml(StringBuilder messages) {
		FormMain mainForm = AppContext.MainForm;
		StringBuilder stringBuilder = new StringBuilder();
		string subfolderName = "kml";
		PrepareSubfolder(subfolderName, out var kmlFolder);
		mainForm.ExecuteRun(this, stringBuilder);
		string runLog = stringBuilder.ToString();
		if (!string.IsNullOrEmpty(runLog)) {
			messages.AppendLine(Localizer2.GetLocalizedString("6200"));
			messages.AppendLine();
			messages.AppendLine(runLog);
		}
	}

	/// <summary>
	/// TOutput.One exports once with IsCustom false, Multiple exports once with IsCustom true, and
	/// Both exports twice, first false and then true, to the same .kmz path. Falls back to
	/// "Project" when there is no project.
	/// </summary>
	internal void WriteKmlLinks(StringBuilder messages) {
		FormMain mainForm = AppContext.MainForm;
		string projectName;
		KmlExporter exporter = new KmlExporter(mainForm);
		projectName = ((mainForm.gclass1_0 != null) ? mainForm.gclass1_0.ProjectName : "Project");
		PrepareSubfolder("kml", out var kmlFolder);
		projectName = kmlFolder + projectName + ".kmz";
		switch (TimeseriesConfig.KmlType) {
			case TOutput.One:
				TimeseriesConfig.IsCustom = false;
				exporter.ExportVisibleLayers(this, projectName, mainForm.tgis_ViewerWnd_0, messages);
				break;
			case TOutput.Multiple:
				TimeseriesConfig.IsCustom = true;
				exporter.ExportVisibleLayers(this, projectName, mainForm.tgis_ViewerWnd_0, messages);
				break;
			case TOutput.Both:
				TimeseriesConfig.IsCustom = false;
				exporter.ExportVisibleLayers(this, projectName, mainForm.tgis_ViewerWnd_0, messages);
				TimeseriesConfig.IsCustom = true;
				exporter.ExportVisibleLayers(this, projectName, mainForm.tgis_ViewerWnd_0, messages);
				break;
		}
		if (!CreateWebPage) {
			return;
		}
		// The link is relative to the page: the file name alone, or under "kml\" when subfolders
		// are used.
		string path = ((mainForm.gclass1_0 == null) ? mainForm.radarDataManager.ReportPath : mainForm.gclass1_0.KmzFilePath);
		string link = ((!CreateSubFolders) ? Path.GetFileName(path) : ("kml\\" + Path.GetFileName(path)));
		htmlPage.AppendLine("<p><a href=\"" + link + "\">" + link + "</a></p>");
	}

	/// <summary>
	/// Appends a trailing backslash to ReportFolder, which lasts for the rest of the run. For
	/// example, ReportFolder "R" and path "x\a.kmz" give "R\kml\a.kmz" with subfolders and
	/// "R\a.kmz" without.
	/// </summary>
	public string GetOutputPath(string path) {
		if (!ReportFolder.EndsWith("\\")) {
			ReportFolder += "\\";
		}
		return (!CreateSubFolders) ? (ReportFolder + Path.GetFileName(path)) : (ReportFolder + "kml\\" + Path.GetFileName(path));
	}

	/// <summary>
	/// Returns ReportFolder itself when subfolders are off or the name is empty. ReportFolder must
	/// already end with a backslash. A new subfolder is created, and an existing one has its files
	/// (not its subdirectories) deleted when ClearSubFolders is set.
	/// </summary>
	internal void PrepareSubfolder(string subfolderName, out string folder) {
		folder = ReportFolder;
		if (string.IsNullOrEmpty(subfolderName)) {
			return;
		}
		if (CreateSubFolders) {
			folder = folder + subfolderName + "\\";
			if (!Directory.Exists(folder)) {
				Directory.CreateDirectory(folder);
				return;
			}
			if (!ClearSubFolders) {
				return;
			}
			foreach (string path in Directory.GetFiles(folder)) {
				File.Delete(path);
			}
		}
	}

	/// <summary>
	/// appendOnly is passed through to TsExportOptions.ExportAll. RunReport calls this with false.
	/// </summary>
	private void ExportTimeseries(StringBuilder messages, bool appendOnly) {
		TsExportOptions exportOptions = new TsExportOptions(this);
		PrepareSubfolder("timeseries", out var folder);
		exportOptions.ExportAll(this, folder, messages, appendOnly, pdfBuilder);
	}

	/// <summary>
	/// The publisher callback is passed only when uploading. Page entries are added only for
	/// profile images that exist, named profileName + ".png" in the target folder.
	/// </summary>
	private void ExportProfiles(StringBuilder messages) {
		if (ProfileNames == null || ProfileNames.Count == 0) {
			return;
		}
		string relativeFolder = "profile";
		PrepareSubfolder(relativeFolder, out var folder);
		// From here on, relativeFolder is the prefix used in the page's img links: "profile\" with
		// subfolders, or empty.
		relativeFolder = (CreateSubFolders ? (relativeFolder + "\\") : string.Empty);
		if (UploadFtp) {
			AppContext.MainForm.HydraulicPanel.method_189(this, messages, folder, publisher.AddProfileFile, pdfBuilder);
		} else {
			AppContext.MainForm.HydraulicPanel.method_189(this, messages, folder, null, pdfBuilder);
		}
		for (int i = 0; i < ProfileNames.Count; i++) {
			string profileName = ProfileNames[i];
			string imagePath = folder + profileName + ".png";
			if (CreateWebPage && File.Exists(imagePath)) {
				htmlPage.AppendLine(string.Format(Localizer2.GetLocalizedString("6205"), profileName));
				htmlPage.AppendLine("<img src=\"" + relativeFolder + Path.GetFileName(imagePath) + "\">");
			}
			// When all files share one folder, a profile image whose name is already recorded gets
			// a message.
			if (!CreateSubFolders) {
				profileName = Path.GetFileName(imagePath);
				if (exportedFiles.ContainsKey(profileName)) {
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6206"), ProfileNames[i]));
				}
			}
		}
	}

	/// <summary>
	/// Same flow as ExportProfiles. Because maps are exported first, a graph image with the same
	/// file name as a map image gets a message instead of being recorded.
	/// </summary>
	private void ExportGraphs(StringBuilder messages) {
		if (GraphNames == null || GraphNames.Count == 0) {
			return;
		}
		string relativeFolder = "graph";
		PrepareSubfolder(relativeFolder, out var folder);
		relativeFolder = (CreateSubFolders ? (relativeFolder + "\\") : string.Empty);
		if (UploadFtp) {
			AppContext.MainForm.Graph.method_330(this, messages, folder, publisher.AddGraphFile, pdfBuilder);
		} else {
			AppContext.MainForm.Graph.method_330(this, messages, folder, null, pdfBuilder);
		}
		for (int i = 0; i < GraphNames.Count; i++) {
			string graphName = GraphNames[i];
			string imagePath = folder + graphName + ".png";
			if (File.Exists(imagePath)) {
				if (CreateWebPage) {
					htmlPage.AppendLine(string.Format(Localizer2.GetLocalizedString("6203"), graphName));
					htmlPage.AppendLine("<img src=\"" + relativeFolder + Path.GetFileName(imagePath) + "\">");
				}
				if (!CreateSubFolders) {
					graphName = Path.GetFileName(imagePath);
					if (exportedFiles.ContainsKey(graphName)) {
						messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6204"), graphName));
					}
					else {
						exportedFiles.Add(graphName, i);
					}
				}
			}
		}
	}

	private void ExportMapImages(StringBuilder messages) {
		ExportMaps(messages);
		ExportRadar(messages);
	}

	/// <summary>
	/// Runs only when a radar shapefile is loaded and the map settings ask for radar export. The
	/// frames go to the "radar" subfolder.
	/// </summary>
	private void ExportRadar(StringBuilder messages) {
		FormMain mainForm = AppContext.MainForm;
		if (mainForm.radarDataManager != null && mainForm.radarDataManager.HasShapeFile() && MapExportSettings.exportRadar) {
			PrepareSubfolder("radar", out var folder);
			if (UploadFtp) {
				mainForm.radarDataManager.ExportRadarFrames(this, folder, messages, publisher.AddRadarFile);
			} else {
				mainForm.radarDataManager.ExportRadarFrames(this, folder, messages, null);
			}
		}
	}

	/// <summary>
	/// Renders the selected extents into the "map" subfolder, then adds a page entry for each image
	/// that exists and records its file name in exportedFiles.
	/// </summary>
	private void ExportMaps(StringBuilder messages) {
		if (MapItems == null || MapItems.Count == 0) {
			return;
		}
		FormMain mainForm = AppContext.MainForm;
		string relativeFolder = "map";
		PrepareSubfolder(relativeFolder, out var folder);
		relativeFolder = (CreateSubFolders ? (relativeFolder + "\\") : string.Empty);
		if (UploadFtp) {
			mainForm.ExportExtentImages(this, messages, folder, publisher.AddMapFile, pdfBuilder);
		} else {
			mainForm.ExportExtentImages(this, messages, folder, null, pdfBuilder);
		}
		for (int i = 0; i < MapItems.Count; i++) {
			string fileName = MapItems[i].ThumbName;
			// Apostrophes in the thumbnail name become underscores to find the image file, for
			// example "North's extent" → "North_s extent.png".
			if (fileName.IndexOf('\'') >= 0) {
				fileName = fileName.Replace('\'', '_');
			}
			string imagePath = folder + fileName + ".png";
			if (CreateWebPage && File.Exists(imagePath)) {
				htmlPage.AppendLine(string.Format(Localizer2.GetLocalizedString("6201"), MapItems[i]));
				htmlPage.AppendLine("<img src=\"" + relativeFolder + Path.GetFileName(imagePath) + "\">");
			}
			if (!CreateSubFolders) {
				fileName = Path.GetFileName(imagePath);
				// A map name that is already recorded is not added again, so two extents with the
				// same file name keep the first entry.
				if (exportedFiles != null && !exportedFiles.ContainsKey(fileName)) {
					exportedFiles.Add(fileName, i);
				}
			}
		}
	}

	/// <summary>
	/// Nothing is written when there are no offsets, when modifiedTime is before 1900, or when
	/// savedTime is not later than modifiedTime. modifiedTime is then set to savedTime, so the same
	/// saved results are written only once.
	/// </summary>
	private void WriteFtsTable(StringBuilder messages) {
		try {
			if (OffsetMinutes == null || OffsetMinutes.Count == 0) {
				return;
			}
			FormMain mainForm = AppContext.MainForm;
			if (mainForm.GetReportManager().modifiedTime.Year < 1900) {
				return;
			}
			if (mainForm.GetReportManager().savedTime <= mainForm.GetReportManager().modifiedTime) {
				return;
			}
			mainForm.GetReportManager().modifiedTime = mainForm.GetReportManager().savedTime;
			List<TimeSeriesType> seriesList = GetFtsSeries(messages);
			if (seriesList.Count == 0) {
				return;
			}
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add("id", typeof(string));
			dataTable.Columns.Add("sensor", typeof(string));
			dataTable.Columns.Add("time", typeof(DateTime));
			dataTable.Columns.Add("value", typeof(float));
			// The first series supplies the time axis for every series, and each forecast time is
			// savedTime plus an offset in minutes.
			DateTime[] times = seriesList[0].Time;
			object[] row = new object[dataTable.Columns.Count];
			for (int i = 0; i < OffsetMinutes.Count; i++) {
				DateTime time = mainForm.GetReportManager().savedTime.AddMinutes(OffsetMinutes[i]);
				// A forecast time on or outside the first and last sample times is reported and
				// skipped, so only interior times are interpolated.
				if (time <= times[0] || time >= times[times.Length - 1]) {
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6208"), time, OffsetMinutes[i]));
					continue;
				}
				int index = -1;
				int upper = -1;
				int lower = index;
				// Finds k with times[k] ≤ time < times[k+1]. If no interval matches, k ends at the
				// last index and is then treated as not found.
				for (index = 0; index < times.Length - 1 && (!(time >= times[index]) || !(time < times[index + 1])); index++) {
				}
				if (index == times.Length - 1) {
					index = -1;
				}
				if (index != -1) {
					lower = index;
					upper = index + 1;
				}
				if (lower >= 0 && lower <= upper) {
					// A time exactly on a sample uses that value. Otherwise it interpolates: with
					// samples 10:00=2.0 and 10:15=5.0, 10:05 gives fraction 300/900 and value 2.0
					// + 3.0 × 1/3 = 3.0.
					bool interpolate = time > times[lower];
					DateTime start = times[lower];
					DateTime end = times[upper];
					float fraction = (float)((time - start).TotalSeconds / (end - start).TotalSeconds);
					row[2] = time;
					index = 0;
					while (index < seriesList.Count) {
						TimeSeriesType series = seriesList[index];
						float value = ((!interpolate) ? series.Value[lower] : (series.Value[lower] + (series.Value[upper] - series.Value[lower]) * fraction));
						// The row id is the series ID plus the offset, for example "S1+30".
						// Rows.Add copies the values from the reused array into a new row.
						row[0] = series.ID + string.Format("+{0}", OffsetMinutes[i]);
						row[1] = series.Fn.Type;
						row[3] = value;
						dataTable.Rows.Add(row);
						index++;
					}
				}
				else {
					messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6208"), time, OffsetMinutes[i]));
				}
			}
			if (dataTable.Rows.Count > 0) {
				// An MDB table format writes through AccessDatabase, and any other format through
				// AccessTableExporter.
				if (TableFormat == TableFormat.MDB) {
					AccessDatabase.WriteReportForecast(this, dataTable, messages);
				} else {
					AccessTableExporter exporter = new AccessTableExporter(AppContext.MainForm, false);
					exporter.WriteForecastTable(this, dataTable, messages);
				}
			}
		} catch (Exception ex) {
			messages.AppendLine(ex.Message);
			messages.AppendLine(ex.StackTrace);
		}
	}

	/// <summary>
	/// Each SensorIndex key is split on commas and must have exactly three parts. Keys with any
	/// other count are skipped without a message, and unresolved functions or locations are
	/// reported and skipped. Series that are found are loaded before they are returned.
	/// </summary>
	private List<TimeSeriesType> GetFtsSeries(StringBuilder messages) {
		char[] separator = new char[1] { ',' };
		FormMain mainForm = AppContext.MainForm;
		List<TimeSeriesType> list = new List<TimeSeriesType>();
		FileType fileType = mainForm.GetContext().GetSelectedFile();
		// Without a selected output file no series can be found, and the report names the
		// project's output file in its message.
		if (fileType == null) {
			messages.AppendLine(string.Format(Localizer2.GetLocalizedString("1905"), Path.GetFileName(mainForm.gclass1_0.OutputFilePath)));
			return list;
		}
		foreach (string key in SensorIndex.Keys) {
			string[] parts = key.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 3) {
				continue;
			}
			if (!fileType.TryFindFunction(parts[0], parts[1], out var function)) {
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("6209"), parts[1]));
				continue;
			}
			if (!function.TryGetLocation(parts[2], out var series)) {
				messages.AppendLine(string.Format(Localizer2.GetLocalizedString("3396"), parts[2]));
				continue;
			}
			if (!series.IsLoaded) {
				series.EnsureLoaded();
			}
			list.Add(series);
		}
		return list;
	}

	public string Name {
		get {
			return name;
		}
		private set {
			name = value;
		}
	}

	public string FilePath {
		get {
			return filePath;
		}
		set {
			filePath = value;
		}
	}

	public DateTime LastModified {
		get {
			return lastModified;
		}
		set {
			lastModified = value;
		}
	}

	public Image Icon {
		get {
			return icon;
		}
		set {
			icon = value;
		}
	}

	public string Script {
		get {
			return script;
		}
		set {
			script = value;
		}
	}

	public bool Delete() {
		return true;
	}

	/// <summary>
	/// Only the display name changes. FilePath is left as it is.
	/// </summary>
	public bool Rename(string newFilePath, string newName) {
		Name = newName;
		return true;
	}

	public void SetFilePath(string filePath) {
	}
}
