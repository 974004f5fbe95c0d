using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The WMS capabilities read from a downloaded file: the Service section (name, title, abstract,
/// keywords, online resource, contact, fees, access constraints, size limits), the version and
/// update sequence, the GetMap endpoint, and the top-level layers.
/// </summary>
public class LayerMetadata
{
	private readonly XmlElement service;

	private readonly XmlElement contact;

	private readonly string version;

	private readonly string updateSequence;

	private readonly string mapUrl;

	private readonly List<CapabilityLayer> layers = new List<CapabilityLayer>();

	/// <summary>Reads the capabilities file; throws when it is not a capabilities document.</summary>
	public LayerMetadata(string filePath, CapabilitiesDocument document)
	{
		XmlElement root = WmsXml.Load(filePath).DocumentElement;
		if (root == null || !root.LocalName.EndsWith("Capabilities"))
		{
			throw new XmlException("Not a WMS capabilities document: " + filePath);
		}
		this.version = WmsXml.Attribute(root, "version");
		this.updateSequence = WmsXml.Attribute(root, "updateSequence");
		this.service = WmsXml.Child(root, "Service");
		this.contact = WmsXml.Child(this.service, "ContactInformation");
		XmlElement capability = WmsXml.Child(root, "Capability");
		XmlElement getMap = WmsXml.Child(WmsXml.Child(capability, "Request"), "GetMap");
		if (getMap == null)
		{
			// 1.0 capabilities call the request Map.
			getMap = WmsXml.Child(WmsXml.Child(capability, "Request"), "Map");
		}
		XmlElement get = WmsXml.Child(WmsXml.Child(WmsXml.Child(getMap, "DCPType"), "HTTP"), "Get");
		this.mapUrl = WmsXml.Href(get);
		if (this.mapUrl.Length == 0)
		{
			this.mapUrl = WmsXml.Attribute(get, "onlineResource");
		}
		if (this.mapUrl.Length == 0)
		{
			this.mapUrl = this.GetOnlineResource();
		}
		foreach (XmlElement layer in WmsXml.Children(capability, "Layer"))
		{
			this.layers.Add(new CapabilityLayer(layer, null, document));
		}
	}

	/// <summary>The service title.</summary>
	public string GetServiceTitle()
	{
		return this.GetTitle();
	}

	/// <summary>The URL of GetMap requests (the service URL when none is given).</summary>
	public string GetMapUrl()
	{
		return this.mapUrl;
	}

	/// <summary>The top-level layers.</summary>
	public List<CapabilityLayer> GetLayers()
	{
		return this.layers;
	}

	public string GetName() => WmsXml.Text(this.service, "Name");

	public string GetTitle() => WmsXml.Text(this.service, "Title");

	public string GetAbstract() => WmsXml.Text(this.service, "Abstract");

	public string[] GetKeywords() => WmsXml.Keywords(this.service);

	/// <summary>The service's online resource: an xlink:href (1.1 and later) or the element text (1.0).</summary>
	public string GetOnlineResource()
	{
		string href = WmsXml.Href(this.service);
		return href.Length > 0 ? href : WmsXml.Text(this.service, "OnlineResource");
	}

	public string GetVersion() => this.version;

	public string GetUpdateSequence() => this.updateSequence;

	public string GetMaxWidth() => WmsXml.Text(this.service, "MaxWidth");

	public string GetMaxHeight() => WmsXml.Text(this.service, "MaxHeight");

	public string GetFees() => WmsXml.Text(this.service, "Fees");

	public string GetAccessConstraints() => WmsXml.Text(this.service, "AccessConstraints");

	public string GetContactPerson() => WmsXml.Text(this.contact, "ContactPersonPrimary", "ContactPerson");

	public string GetContactOrganization() => WmsXml.Text(this.contact, "ContactPersonPrimary", "ContactOrganization");

	public string GetContactPosition() => WmsXml.Text(this.contact, "ContactPosition");

	public string GetAddressType() => WmsXml.Text(this.contact, "ContactAddress", "AddressType");

	public string GetAddress() => WmsXml.Text(this.contact, "ContactAddress", "Address");

	public string GetCity() => WmsXml.Text(this.contact, "ContactAddress", "City");

	public string GetStateOrProvince() => WmsXml.Text(this.contact, "ContactAddress", "StateOrProvince");

	public string GetPostCode() => WmsXml.Text(this.contact, "ContactAddress", "PostCode");

	public string GetCountry() => WmsXml.Text(this.contact, "ContactAddress", "Country");

	public string GetPhone() => WmsXml.Text(this.contact, "ContactVoiceTelephone");

	public string GetFax() => WmsXml.Text(this.contact, "ContactFacsimileTelephone");

	public string GetEmail() => WmsXml.Text(this.contact, "ContactElectronicMailAddress");
}
