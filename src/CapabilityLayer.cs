using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A Layer element of WMS capabilities: its name (empty for a folder layer), title, abstract,
/// keywords, styles, coordinate systems, legends, links, attribution, scale hint, the layer
/// attributes (queryable, cascaded, opaque, noSubsets, fixedWidth, fixedHeight) and its child
/// layers. Properties a layer does not state itself are inherited from its parent where WMS says
/// so (styles and coordinate systems add up, attribution is taken over).
/// </summary>
public class CapabilityLayer : INamed
{
	private readonly XmlElement element;

	private readonly CapabilityLayer parent;

	private readonly CapabilitiesDocument document;

	private readonly List<CapabilityLayer> children = new List<CapabilityLayer>();

	internal CapabilityLayer(XmlElement element, CapabilityLayer parent, CapabilitiesDocument document)
	{
		this.element = element;
		this.parent = parent;
		this.document = document;
		foreach (XmlElement child in WmsXml.Children(element, "Layer"))
		{
			this.children.Add(new CapabilityLayer(child, this, document));
		}
	}

	/// <summary>A link: its MIME format and URL.</summary>
	public class Envelope
	{
		public string Format;

		public string Url;

		internal Envelope(XmlElement element)
		{
			this.Format = WmsXml.Text(element, "Format");
			this.Url = WmsXml.Href(element);
		}

		public bool IsEmpty()
		{
			return this.Url.Length == 0;
		}
	}

	/// <summary>A MetadataURL: the metadata standard (type) and its link.</summary>
	public class EnvelopeEntry
	{
		public string Crs;

		public Envelope Envelope;

		internal EnvelopeEntry(XmlElement element)
		{
			this.Crs = WmsXml.Attribute(element, "type");
			this.Envelope = new Envelope(element);
		}
	}

	/// <summary>An AuthorityURL: the authority's name and URL.</summary>
	public class AuthorityEntry
	{
		public string Name;

		public string Url;

		internal AuthorityEntry(XmlElement element)
		{
			this.Name = WmsXml.Attribute(element, "name");
			this.Url = WmsXml.Href(element);
		}
	}

	/// <summary>An Identifier: the authority that issued it and its value.</summary>
	public class ContactEntry
	{
		public string Name;

		public string Value;

		internal ContactEntry(XmlElement element)
		{
			this.Name = WmsXml.Attribute(element, "authority");
			this.Value = element.InnerText.Trim();
		}
	}

	/// <summary>A coordinate system (CRS in 1.3, SRS before).</summary>
	public class CrsEntry
	{
		private readonly string code;

		internal CrsEntry(string code)
		{
			this.code = code;
		}

		public override string ToString()
		{
			return this.code;
		}
	}

	/// <summary>A Style: name, title and abstract.</summary>
	public class LayerStyle
	{
		private readonly string name;

		private readonly string title;

		private readonly string description;

		internal LayerStyle(XmlElement element)
		{
			this.name = WmsXml.Text(element, "Name");
			this.title = WmsXml.Text(element, "Title");
			this.description = WmsXml.Text(element, "Abstract");
		}

		public override string ToString()
		{
			string text = this.title.Length > 0 ? this.name + " (" + this.title + ")" : this.name;
			return this.description.Length > 0 ? text + ": " + this.description : text;
		}
	}

	/// <summary>A LegendURL of a style: its size, format and link.</summary>
	public class LegendEntry
	{
		private readonly string width;

		private readonly string height;

		private readonly Envelope link;

		internal LegendEntry(XmlElement element)
		{
			this.width = WmsXml.Attribute(element, "width");
			this.height = WmsXml.Attribute(element, "height");
			this.link = new Envelope(element);
		}

		public override string ToString()
		{
			string size = this.width.Length > 0 ? this.width + " x " + this.height + ", " : string.Empty;
			return size + this.link.Format + ", " + this.link.Url;
		}
	}

	/// <summary>
	/// A Style in full: name, title, abstract, style sheet (MetadataLink), style URL (DataLink)
	/// and its first legend.
	/// </summary>
	public class SubLayerInfo
	{
		public string Name;

		public string Title;

		public string Abstract;

		public Envelope MetadataLink;

		public Envelope DataLink;

		public LegendInfo Legend;

		internal SubLayerInfo(XmlElement style)
		{
			this.Name = WmsXml.Text(style, "Name");
			this.Title = WmsXml.Text(style, "Title");
			this.Abstract = WmsXml.Text(style, "Abstract");
			this.MetadataLink = new Envelope(WmsXml.Child(style, "StyleSheetURL"));
			this.DataLink = new Envelope(WmsXml.Child(style, "StyleURL"));
			this.Legend = new LegendInfo(WmsXml.Child(style, "LegendURL"));
		}
	}

	/// <summary>A LegendURL: its link and size.</summary>
	public class LegendInfo
	{
		public Envelope Link;

		public string Width;

		public string Height;

		internal LegendInfo(XmlElement element)
		{
			this.Link = new Envelope(element);
			this.Width = WmsXml.Attribute(element, "width");
			this.Height = WmsXml.Attribute(element, "height");
		}

		public bool IsEmpty()
		{
			return this.Link.IsEmpty();
		}
	}

	/// <summary>Attribution: title, URL and logo.</summary>
	public class AttributionInfo
	{
		public string Title;

		public string Url;

		public LogoInfo Logo;

		internal AttributionInfo(XmlElement element)
		{
			this.Title = WmsXml.Text(element, "Title");
			this.Url = WmsXml.Href(element);
			this.Logo = new LogoInfo(WmsXml.Child(element, "LogoURL"));
		}

		public bool IsEmpty()
		{
			return this.Title.Length == 0 && this.Url.Length == 0 && this.Logo.Link.IsEmpty();
		}
	}

	/// <summary>The LogoURL of an attribution.</summary>
	public class LogoInfo
	{
		public Envelope Link;

		internal LogoInfo(XmlElement element)
		{
			this.Link = new Envelope(element);
		}
	}

	/// <summary>The scales the layer is meant for: ScaleHint (1.1) or Min/MaxScaleDenominator (1.3).</summary>
	public class ScaleRange
	{
		public string Minimum;

		public string Maximum;

		internal ScaleRange(XmlElement layer)
		{
			XmlElement hint = WmsXml.Child(layer, "ScaleHint");
			if (hint != null)
			{
				this.Minimum = WmsXml.Attribute(hint, "min");
				this.Maximum = WmsXml.Attribute(hint, "max");
			}
			else
			{
				this.Minimum = WmsXml.Text(layer, "MinScaleDenominator");
				this.Maximum = WmsXml.Text(layer, "MaxScaleDenominator");
			}
		}

		public bool IsEmpty()
		{
			return this.Minimum.Length == 0 && this.Maximum.Length == 0;
		}
	}

	/// <summary>The name used in map requests; empty for a layer that only groups others.</summary>
	public string Name
	{
		get
		{
			return WmsXml.Text(this.element, "Name");
		}
	}

	/// <summary>The document the layer was read from.</summary>
	public CapabilitiesDocument GetDocument()
	{
		return this.document;
	}

	public CapabilitiesDocument GetCapabilities()
	{
		return this.document;
	}

	/// <summary>The title, as the caption of a layer added to the map.</summary>
	public string GetLayerCaption()
	{
		return this.GetTitle();
	}

	public bool HasParent()
	{
		return this.parent != null;
	}

	public List<CapabilityLayer> GetChildLayers()
	{
		return this.children;
	}

	public string GetTitle() => WmsXml.Text(this.element, "Title");

	public string GetAbstract() => WmsXml.Text(this.element, "Abstract");

	public string[] GetKeywords() => WmsXml.Keywords(this.element);

	public int GetQueryable() => WmsXml.IntAttribute(this.element, "queryable");

	/// <summary>How many servers the layer was cascaded through; inherited.</summary>
	public int GetCascadeCount()
	{
		if (this.element.HasAttribute("cascaded") || this.parent == null)
		{
			return WmsXml.IntAttribute(this.element, "cascaded");
		}
		return this.parent.GetCascadeCount();
	}

	public int GetFixedWidth() => this.InheritedInt("fixedWidth");

	public int GetFixedHeight() => this.InheritedInt("fixedHeight");

	public bool IsOpaque() => this.InheritedInt("opaque") != 0;

	/// <summary>A transparent layer is one that is not opaque.</summary>
	public bool IsTransparent() => !this.IsOpaque();

	public bool HasNoSubsets() => this.InheritedInt("noSubsets") != 0;

	private int InheritedInt(string name)
	{
		if (this.element.HasAttribute(name) || this.parent == null)
		{
			return WmsXml.IntAttribute(this.element, name);
		}
		return this.parent.InheritedInt(name);
	}

	/// <summary>The layer's styles and those of its ancestors.</summary>
	public LayerStyle[] GetStyles()
	{
		List<LayerStyle> styles = new List<LayerStyle>();
		for (CapabilityLayer layer = this; layer != null; layer = layer.parent)
		{
			foreach (XmlElement style in WmsXml.Children(layer.element, "Style"))
			{
				styles.Add(new LayerStyle(style));
			}
		}
		return styles.ToArray();
	}

	/// <summary>The layer's coordinate systems and those of its ancestors, each once.</summary>
	public CrsEntry[] GetCrsEntries()
	{
		List<string> codes = new List<string>();
		for (CapabilityLayer layer = this; layer != null; layer = layer.parent)
		{
			foreach (string name in new string[] { "CRS", "SRS" })
			{
				foreach (XmlElement crs in WmsXml.Children(layer.element, name))
				{
					// 1.1 allows several space-separated codes in one SRS element.
					foreach (string code in crs.InnerText.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
					{
						if (!codes.Contains(code))
						{
							codes.Add(code);
						}
					}
				}
			}
		}
		return codes.ConvertAll(code => new CrsEntry(code)).ToArray();
	}

	/// <summary>The legends of the layer's styles.</summary>
	public LegendEntry[] GetLegends()
	{
		List<LegendEntry> legends = new List<LegendEntry>();
		foreach (XmlElement style in WmsXml.Children(this.element, "Style"))
		{
			foreach (XmlElement legend in WmsXml.Children(style, "LegendURL"))
			{
				legends.Add(new LegendEntry(legend));
			}
		}
		return legends.ToArray();
	}

	/// <summary>The URLs of the layer's DataURL elements.</summary>
	public string[] GetDataUrls()
	{
		List<string> urls = new List<string>();
		foreach (XmlElement link in WmsXml.Children(this.element, "DataURL"))
		{
			urls.Add(WmsXml.Href(link));
		}
		return urls.ToArray();
	}

	public AuthorityEntry[] GetAuthorities()
	{
		return WmsXml.Children(this.element, "AuthorityURL").ConvertAll(item => new AuthorityEntry(item)).ToArray();
	}

	public ContactEntry[] GetContacts()
	{
		return WmsXml.Children(this.element, "Identifier").ConvertAll(item => new ContactEntry(item)).ToArray();
	}

	/// <summary>The MetadataURL elements.</summary>
	public EnvelopeEntry[] GetEnvelopes()
	{
		return WmsXml.Children(this.element, "MetadataURL").ConvertAll(item => new EnvelopeEntry(item)).ToArray();
	}

	/// <summary>The DataURL elements as links.</summary>
	public Envelope[] GetMetadataUrls()
	{
		return WmsXml.Children(this.element, "DataURL").ConvertAll(item => new Envelope(item)).ToArray();
	}

	/// <summary>The FeatureListURL elements.</summary>
	public Envelope[] GetDataLinks()
	{
		return WmsXml.Children(this.element, "FeatureListURL").ConvertAll(item => new Envelope(item)).ToArray();
	}

	/// <summary>The attribution, the layer's own or else the nearest ancestor's.</summary>
	public AttributionInfo GetAttribution()
	{
		for (CapabilityLayer layer = this; layer != null; layer = layer.parent)
		{
			XmlElement attribution = WmsXml.Child(layer.element, "Attribution");
			if (attribution != null)
			{
				return new AttributionInfo(attribution);
			}
		}
		return new AttributionInfo(null);
	}

	public ScaleRange GetScaleHint()
	{
		return new ScaleRange(this.element);
	}

	/// <summary>The layer's own styles in full.</summary>
	public SubLayerInfo[] GetSubLayers()
	{
		return WmsXml.Children(this.element, "Style").ConvertAll(style => new SubLayerInfo(style)).ToArray();
	}
}
