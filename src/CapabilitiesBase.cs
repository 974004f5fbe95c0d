/// <summary>
/// Reads text and attribute values from child nodes of an XML tree, for use by subclasses that
/// parse capabilities documents. A missing node yields a fallback value instead of an error: null,
/// an empty string, or an unassigned value.
/// </summary>
internal class CapabilitiesBase
{
	/// <summary>
	/// A null parent returns null. A missing child, or one that is not a text element, returns an
	/// empty string, so callers can tell the two cases apart.
	/// </summary>
	protected internal string GetChildNodeText(TatukGIS.RTL.XML.IXMLNode parent, string childName)
	{
		string result = null;
		if (parent == null)
		{
			return result;
		}
		TatukGIS.RTL.XML.IXMLNode node = parent.ChildNodes.FindNode(childName);
		if (node != null && node.IsTextElement)
		{
			return node.Text;
		}
		return "";
	}

	protected internal object GetChildAttributeValue(TatukGIS.RTL.XML.IXMLNode parent, string childName, string attributeName)
	{
		// Stays unassigned unless both the child and its attribute are found.
		object result = TatukGIS.RTL.__Global.Unassigned();
		TatukGIS.RTL.XML.IXMLNode node = parent.ChildNodes.FindNode(childName);
		if (node == null)
		{
			return result;
		}
		TatukGIS.RTL.XML.IXMLNode attribute = node.AttributeNodes.FindNode(attributeName);
		if (attribute != null)
		{
			result = attribute.Text;
		}
		return result;
	}

	protected internal object GetAttributeValue(TatukGIS.RTL.XML.IXMLNode node, string attributeName)
	{
		object result = TatukGIS.RTL.__Global.Unassigned();
		if (node == null)
		{
			return result;
		}
		TatukGIS.RTL.XML.IXMLNode attribute = node.AttributeNodes.FindNode(attributeName);
		if (attribute != null)
		{
			result = attribute.Text;
		}
		return result;
	}
}
