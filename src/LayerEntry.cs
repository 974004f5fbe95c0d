/*
 * Describes one layer source, held as a file path or as a compound string containing "<---->", for
 * display in a layer list with a name, label, tooltip, icon and thumbnail. Refresh works out the
 * layer kind and then builds the icon, label, tooltip and name from those flags and from one
 * shared ExternalLayerParser. TryLoadThumbnail replaces the icon with a real image when one can be
 * obtained, and ReleaseThumbnail disposes it again. MarkRemoteIfUnknownPrefix decides IsRemote,
 * which chooses how TryLoadThumbnail fetches its image.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Web;

using TatukGIS.NDK;

[DebuggerDisplay("Name = {Name}")]
internal class LayerEntry {
	private readonly string source;

	private string name;

	private Image thumbnail;

	private bool isLoaded;

	private string tooltip;

	private string label;

	private bool isVector;

	private bool isRemote;

	private bool isCompound;

	private bool isGeoPackage;

	private bool isFileGeodatabase;

	private string group;

	internal string Source {
		get {
			return this.source;
		}
	}

	internal string Name {
		get {
			return this.name;
		}
		private set {
			this.name = value;
		}
	}

	internal Image Thumbnail {
		get {
			return this.thumbnail;
		}
		private set {
			this.thumbnail = value;
		}
	}

	internal bool IsLoaded {
		get {
			return this.isLoaded;
		}
		private set {
			this.isLoaded = value;
		}
	}

	internal string Tooltip {
		get {
			return this.tooltip;
		}
		private set {
			this.tooltip = value;
		}
	}

	internal string Label {
		get {
			return this.label;
		}
		private set {
			this.label = value;
		}
	}

	internal bool IsVector {
		get {
			return this.isVector;
		}
		private set {
			this.isVector = value;
		}
	}

	internal bool IsRemote {
		get {
			return this.isRemote;
		}
		private set {
			this.isRemote = value;
		}
	}

	internal bool IsCompound {
		get {
			return this.isCompound;
		}
	}

	internal string Group {
		get {
			return this.group;
		}
	}

	/// <summary>
	/// Target size passed to Backstage.smethod_6 for local and compound thumbnails; remote images
	/// are stored in the cache as loaded.
	/// </summary>
	private Size thumbnailSize = new Size(128, 128);

	public LayerEntry(string group, string source) {
		this.group = group;
		this.source = source;
	}

	/// <summary>
	/// Compound layers read from FormWS.GetThumbnailPath(Name), so Refresh must have set Name
	/// first. Local layers read from Source. Remote layers need a cache: the cached image is used
	/// if present, otherwise one is loaded and stored. On a null result, Thumbnail and IsLoaded
	/// stay unchanged and false is returned.
	/// </summary>
	internal bool TryLoadThumbnail(ThumbnailCache cache) {
		Image bitmap;
		bool fromFile;
		if (this.isCompound) {
			bitmap = Backstage.smethod_6(FormWS.GetThumbnailPath(this.Name), this.thumbnailSize, this.Thumbnail, out fromFile);
		} else if (!this.IsRemote) {
			bitmap = Backstage.smethod_6(this.Source, this.thumbnailSize, this.Thumbnail, out fromFile);
		} else {
			if (cache == null) {
				return false;
			}
			if (!cache.TryGetImage(Source, 0.0, out bitmap)) {
				bitmap = LayerThumbnails.LoadThumbnail(this);
				if (bitmap != null) {
					cache.StoreImage(this.Source, bitmap);
				}
			}
		}
		if (bitmap == null) {
			return false;
		}
		this.Thumbnail = bitmap;
		this.IsLoaded = true;
		return true;
	}

	/// <summary>
	/// DetectLayerKind must run first because the later steps read its flags. The parser it fills
	/// also supplies Caption, Format, Path and Name to the label and tooltip steps.
	/// </summary>
	internal void Refresh() {
		ExternalLayerParser parser = new ExternalLayerParser();
		this.DetectLayerKind(parser);
		this.UpdateIcon();
		this.UpdateLabel(parser);
		this.UpdateTooltipAndName(parser);
	}

	private void DetectLayerKind(ExternalLayerParser parser) {
		// Flags are cleared first so a repeated Refresh does not keep an earlier kind. IsRemote is
		// not reset here.
		this.isCompound = false;
		this.isGeoPackage = false;
		this.isFileGeodatabase = false;
		this.IsVector = false;
		try {
			string source = this.Source;
			if (source.Contains("<---->")) {
				this.isCompound = parser.TryParse(source);
				this.isGeoPackage = parser.IsGeoPackage();
				this.isFileGeodatabase = parser.IsFileGeodatabase();
				this.IsVector = this.isGeoPackage || this.isFileGeodatabase || parser.IsWebVector();
			} else {
				// A source shorter than four characters throws here, and the catch then leaves the
				// layer marked as raster.
				string extension = source.Substring(source.Length - 4, 4).ToLower();
				if (!(extension == ".shp") && !(extension == ".dwg") && !(extension == ".dgn") && !(extension == ".xyz") && !(extension == ".las") && !(extension == ".csv") && !(extension == ".kml") && !(extension == ".xml") && !(extension == ".e00") && !(extension == ".dlg") && !(extension == ".mif") && !(extension == ".tab") && !(extension == ".dxf")) {
					if (!(extension == ".jpeg") && !(extension == ".jpg") && !(extension == ".png") && !(extension == ".bmp") && !(extension == ".tif") && !(extension == ".tiff") && !(extension == ".sid") && !(extension == ".ecw") && !(extension == ".flt") && !(extension == ".adf") && !(extension == ".dem") && !(extension == ".grd") && !(extension == ".agr") && !(extension == ".img") && !(extension == ".bt") && !(extension == ".jp2")) {
						// For an extension in neither list, a layer object is created for the
						// source and its type decides vector or raster.
						TGIS_Layer probeLayer = TGIS_Utils.GisCreateLayer(extension, source);
						IsVector = probeLayer is TGIS_LayerVector;
					} else {
						IsVector = false;
					}
				} else {
					IsVector = true;
				}
			}
		} catch {
			// If an exception occurs after TryParse, the compound, GeoPackage and FileGeodatabase
			// flags keep the values already set.
			IsVector = false;
		}
	}

	private void UpdateIcon() {
		if (!this.isGeoPackage && !this.isFileGeodatabase) {
			if (this.IsVector) {
				this.Thumbnail = FormOpenLayer.VectorLayerIcon();
			} else {
				this.Thumbnail = FormOpenLayer.RasterLayerIcon();
			}
		} else {
			this.Thumbnail = FormOpenLayer.VectorLayerIcon();
		}
	}

	private void UpdateLabel(ExternalLayerParser parser) {
		string text;
		if (this.isCompound) {
			text = parser.Caption;
			// A caption longer than 17 characters keeps its first 14 plus "...", so a 20-character
			// caption becomes 17 characters.
			if (text.Length > 17) {
				text = text.Substring(0, 14) + "...";
			}
			if (string.IsNullOrEmpty(parser.Format)) {
				text += Localizer2.GetLocalizedString("7951");
			} else {
				text += string.Format(" ({0})", parser.Format);
			}
		} else {
			text = this.ShortenFileName(this.Source);
		}
		// Encoding happens after truncation, so the length limits count raw characters, not
		// entities.
		text = HttpUtility.HtmlEncode(text);
		this.Label = text;
	}

	/// <summary>
	/// Paths that GetFileNameWithoutExtension rejects fall back to the whole Source. Longer than 20
	/// characters becomes 17 plus "...", for example 25 characters becomes 20.
	/// </summary>
	private string ShortenFileName(string path) {
		string name;
		try {
			name = System.IO.Path.GetFileNameWithoutExtension(path);
		} catch {
			name = this.Source;
		}
		if (name.Length > 20) {
			name = name.Substring(0, 17) + "...";
		}
		return name;
	}

	private void UpdateTooltipAndName(ExternalLayerParser parser) {
		if (!this.isCompound) {
			this.Tooltip = this.Source;
			this.Name = this.ShortenFileName(this.Source);
		} else {
			// GeoPackage, file geodatabase and KMZ sources get a two-line tooltip joined by
			// "<br/>". Other compound sources use a localized format with Path and Caption.
			if (!this.isGeoPackage && !this.isFileGeodatabase && !(parser.Format == "KMZ")) {
				this.Tooltip = string.Format(Localizer2.GetLocalizedString("7953"), parser.Path, parser.Caption);
			} else {
				this.Tooltip = parser.Name + "<br/>" + parser.Path;
			}
			this.Name = parser.Caption;
		}
	}

	internal void ReleaseThumbnail() {
		// Skips the objects returned by the shared icon methods so that only a loaded image is
		// disposed.
		if (this.Thumbnail != null && this.Thumbnail != FormOpenLayer.RasterLayerIcon() && this.Thumbnail != FormOpenLayer.VectorLayerIcon()) {
			this.Thumbnail.Dispose();
			this.Thumbnail = null;
		}
	}

	/// <summary>
	/// Returns as soon as Source starts with any listed prefix. Otherwise, including with an empty
	/// list, IsRemote becomes true; it is never set back to false.
	/// </summary>
	internal void MarkRemoteIfUnknownPrefix(System.Collections.Generic.List<string> prefixes) {
		int i = 0;
		while (i < prefixes.Count) {
			if (!this.Source.StartsWith(prefixes[i])) {
				i++;
				continue;
			}
			return;
		}
		this.IsRemote = true;
	}

	internal void SaveToRecent() {
		// Removes the registry value whose name is this entry's group, under "Recent Layers".
		AppHelpers.DeleteRegistryValue(null, "Recent Layers", this.group);
	}

	internal void UpdateRecent() {
		// Stores Source under "Recent Layers" with the group as the value name.
		AppHelpers.WriteRegistryString(null, "Recent Layers", this.group, this.Source);
	}
}
