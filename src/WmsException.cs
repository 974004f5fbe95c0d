using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A WMS service exception report (application/vnd.ogc.se_xml) read from a downloaded file: the
/// message is the text of its ServiceException elements, each with its code when it has one.
/// </summary>
public class WmsException : Exception
{
	public WmsException(string filePath)
		: base(ReadMessage(filePath))
	{
	}

	private static string ReadMessage(string filePath)
	{
		try
		{
			XmlElement root = WmsXml.Load(filePath).DocumentElement;
			List<string> lines = new List<string>();
			foreach (XmlElement exception in WmsXml.Children(root, "ServiceException"))
			{
				string code = WmsXml.Attribute(exception, "code");
				string text = exception.InnerText.Trim();
				lines.Add(code.Length > 0 ? code + ": " + text : text);
			}
			return string.Join(Environment.NewLine, lines);
		}
		catch (XmlException ex)
		{
			return ex.Message;
		}
		catch (System.IO.IOException ex)
		{
			return ex.Message;
		}
	}
}
