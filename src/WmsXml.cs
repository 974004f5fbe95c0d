using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Reading helpers for OGC WMS capabilities and service exception documents, by local element
/// name so that the namespaced (1.3) and plain (1.1) forms read alike.
/// </summary>
internal static class WmsXml
{
	private const string XLinkNamespace = "http://www.w3.org/1999/xlink";

	/// <summary>The document in the file, without its DTD (1.1 capabilities name one).</summary>
	internal static XmlDocument Load(string filePath)
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.DtdProcessing = DtdProcessing.Ignore;
		settings.XmlResolver = null;
		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		using (XmlReader reader = XmlReader.Create(filePath, settings))
		{
			document.Load(reader);
		}
		return document;
	}

	/// <summary>The first child element with the local name, or null.</summary>
	internal static XmlElement Child(XmlNode parent, string name)
	{
		if (parent == null)
		{
			return null;
		}
		foreach (XmlNode node in parent.ChildNodes)
		{
			if (node is XmlElement element && element.LocalName == name)
			{
				return element;
			}
		}
		return null;
	}

	/// <summary>The child elements with the local name.</summary>
	internal static List<XmlElement> Children(XmlNode parent, string name)
	{
		List<XmlElement> list = new List<XmlElement>();
		if (parent == null)
		{
			return list;
		}
		foreach (XmlNode node in parent.ChildNodes)
		{
			if (node is XmlElement element && element.LocalName == name)
			{
				list.Add(element);
			}
		}
		return list;
	}

	/// <summary>The trimmed text of the child element, or an empty string.</summary>
	internal static string Text(XmlNode parent, string name)
	{
		XmlElement element = Child(parent, name);
		return element == null ? string.Empty : element.InnerText.Trim();
	}

	/// <summary>The text along a path of child elements, or an empty string.</summary>
	internal static string Text(XmlNode parent, params string[] path)
	{
		XmlNode node = parent;
		for (int i = 0; i < path.Length - 1 && node != null; i++)
		{
			node = Child(node, path[i]);
		}
		return Text(node, path[path.Length - 1]);
	}

	/// <summary>The attribute of the element, or an empty string.</summary>
	internal static string Attribute(XmlElement element, string name)
	{
		if (element == null)
		{
			return string.Empty;
		}
		return element.GetAttribute(name) ?? string.Empty;
	}

	/// <summary>The xlink:href of the element's OnlineResource child, or an empty string.</summary>
	internal static string Href(XmlNode parent)
	{
		XmlElement resource = Child(parent, "OnlineResource");
		if (resource == null)
		{
			return string.Empty;
		}
		string href = resource.GetAttribute("href", XLinkNamespace);
		if (string.IsNullOrEmpty(href))
		{
			href = resource.GetAttribute("xlink:href");
		}
		return href ?? string.Empty;
	}

	/// <summary>The words of a KeywordList child.</summary>
	internal static string[] Keywords(XmlNode parent)
	{
		List<string> words = new List<string>();
		foreach (XmlElement keyword in Children(Child(parent, "KeywordList"), "Keyword"))
		{
			words.Add(keyword.InnerText.Trim());
		}
		// 1.0 capabilities have a plain Keywords element of space-separated words.
		string plain = Text(parent, "Keywords");
		if (plain.Length > 0)
		{
			words.AddRange(plain.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries));
		}
		return words.ToArray();
	}

	/// <summary>An integer attribute, 0 when absent or not a number; "1" and "true" count as 1.</summary>
	internal static int IntAttribute(XmlElement element, string name)
	{
		string text = Attribute(element, name);
		if (text == "true")
		{
			return 1;
		}
		int.TryParse(text, out int value);
		return value;
	}
}
