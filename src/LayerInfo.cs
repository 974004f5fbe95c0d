/*
 * Fills one layer's description from an XML layer element by walking its direct children once and
 * acting on each node name. Identifier, title and abstract overwrite their fields. Bounding boxes
 * are parsed from space-separated corner strings. Format, info-format and resource URL entries
 * accumulate in string lists, so parsing twice into one instance appends to them.
 */
using TatukGIS.NDK;
using TatukGIS.RTL;
using TatukGIS.RTL.XML;

internal class LayerInfo : CapabilitiesBase
{
	internal string Identifier;

	internal string Title;

	internal string Summary;

	internal TGIS_Extent Wgs84BoundingBox;

	internal TGIS_Extent BoundingBox;

	internal TStringList Formats = new TStringList();

	internal TStringList InfoFormats = new TStringList();

	internal TStringList ResourceUrls = new TStringList();

	public void ParseLayer(IXMLNode layerNode)
	{
		if (layerNode == null)
		{
			return;
		}
		int count = layerNode.ChildNodes.Count;
		for (int i = 0; i < count; i++)
		{
			IXMLNode child = layerNode.ChildNodes.get_Nodes(i);
			// Names are compared exactly, including the "ows:" prefix, so children with any other
			// name are skipped.
			if (child.NodeName == "ows:Identifier")
			{
				Identifier = child.Text;
			}
			else if (child.NodeName == "ows:Title")
			{
				Title = child.Text;
			}
			else if (child.NodeName == "ows:Abstract")
			{
				Summary = child.Text;
			}
			else if (child.NodeName == "ows:WGS84BoundingBox")
			{
				TGIS_Tokenizer tokenizer = new TGIS_Tokenizer();
				// A corner is applied only when splitting on a space gives exactly two tokens. For
				// example, "10.5 45.2" sets XMin to 10.5 and YMin to 45.2, while an empty corner
				// text leaves both fields as they were.
				tokenizer.Execute(GetChildNodeText(child, "ows:LowerCorner"), new char[1] { ' ' });
				if (tokenizer.Result.Count == 2)
				{
					Wgs84BoundingBox.XMin = __Global.DotStrToFloat(tokenizer.Result.get_Strings(0));
					Wgs84BoundingBox.YMin = __Global.DotStrToFloat(tokenizer.Result.get_Strings(1));
				}
				tokenizer.Execute(GetChildNodeText(child, "ows:UpperCorner"), new char[1] { ' ' });
				if (tokenizer.Result.Count == 2)
				{
					Wgs84BoundingBox.XMax = __Global.DotStrToFloat(tokenizer.Result.get_Strings(0));
					Wgs84BoundingBox.YMax = __Global.DotStrToFloat(tokenizer.Result.get_Strings(1));
				}
			}
			else if (child.NodeName == "ows:BoundingBox")
			{
				TGIS_Tokenizer tokenizer2 = new TGIS_Tokenizer();
				// Same corner handling as the WGS84 box, written into BoundingBox instead.
				tokenizer2.Execute(GetChildNodeText(child, "ows:LowerCorner"), new char[1] { ' ' });
				if (tokenizer2.Result.Count == 2)
				{
					BoundingBox.XMin = __Global.DotStrToFloat(tokenizer2.Result.get_Strings(0));
					BoundingBox.YMin = __Global.DotStrToFloat(tokenizer2.Result.get_Strings(1));
				}
				tokenizer2.Execute(GetChildNodeText(child, "ows:UpperCorner"), new char[1] { ' ' });
				if (tokenizer2.Result.Count == 2)
				{
					BoundingBox.XMax = __Global.DotStrToFloat(tokenizer2.Result.get_Strings(0));
					BoundingBox.YMax = __Global.DotStrToFloat(tokenizer2.Result.get_Strings(1));
				}
			}
			else if (child.NodeName == "Format")
			{
				Formats.Add(child.Text);
			}
			else if (child.NodeName == "InfoFormat")
			{
				InfoFormats.Add(child.Text);
			}
			else if (child.NodeName == "ResourceURL")
			{
				// Stored as the format and template attributes joined by "|", such as
				// "image/png|{template}". An absent attribute is passed to VarToString as an
				// unassigned value.
				ResourceUrls.Add(__Global.VarToString(GetAttributeValue(child, "format")) + "|" + __Global.VarToString(GetAttributeValue(child, "template")));
			}
		}
	}
}
