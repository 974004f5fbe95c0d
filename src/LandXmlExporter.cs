/*
 * Writes the open project as a LandXML file: subcatchments and an optional parcel layer become
 * Parcel elements, nodes become Struct elements and links become Pipe elements with cross sections
 * and inverts. Export drives everything through one XmlWriter held in a field: OpenWriter creates
 * it, the Write methods append to it in document order, and CloseWriter ends the root element and
 * releases the writer, even after an error. XmlWriter accepts attributes only before an element's
 * first child, so each helper that adds attributes runs before its caller writes any child
 * element. When the project's special option is set, inverts are computed from node inverts cached
 * once at construction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using PCSWMM;
using TatukGIS.NDK;

internal class LandXmlExporter
{
	/// <summary>
	/// Reads the main form and project once, so an exporter reflects the project and option state
	/// at the moment it is created; AppContext.MainForm must already be set.
	/// </summary>
	internal LandXmlExporter()
	{
		this.formMain = AppContext.MainForm;
		this.project = this.formMain.GetProject();
		this.useRelativeOffsets = this.formMain.GetProject().IsSpecialOptionSet();
		this.LoadNodeInverts();
	}

	/// <summary>
	/// Fills nodeInverts only when relative offsets are on and the SWMM engine is active; otherwise
	/// the dictionary stays empty and every relative invert lookup falls back to 0.
	/// </summary>
	private void LoadNodeInverts()
	{
		this.nodeInverts = new Dictionary<string, double>();
		if (this.useRelativeOffsets)
		{
			if (this.formMain.IsSwmmEngine())
			{
				// Walks project lists 4 through 7; if the same ID appears in more than one list,
				// the first one found keeps its value.
				for (int i = 4; i <= 7; i++)
				{
					foreach (TObject tobject in this.project.Lists[i].Values)
					{
						if (!this.nodeInverts.ContainsKey(tobject.ID))
						{
							this.nodeInverts.Add(tobject.ID, AppHelpers.ParseDoubleOrZero(tobject.Data[7]));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sections are written in this order because the header opens the root element that the later
	/// sections nest inside. Errors are shown in a dialog rather than rethrown, and the finally
	/// block still closes the writer. If the project is null, no writer is opened and CloseWriter
	/// does nothing.
	/// </summary>
	internal void Export(string fileName)
	{
		try
		{
			if (this.project != null)
			{
				this.OpenWriter(fileName);
				this.WriteHeader();
				this.WriteSubcatchments();
				this.WriteParcelLayer();
				this.WritePipeNetworks();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			this.CloseWriter();
		}
	}

	/// <summary>
	/// Adds a second Parcels group taken from the parcel layer, if the host has one. A single
	/// TSubcatch is reused: each shape is loaded into it and written before the next shape
	/// overwrites it.
	/// </summary>
	private void WriteParcelLayer()
	{
		TGIS_LayerVector layer;
		if (this.formMain.IsSwmmEngine() && this.formMain.GetLayerHost().TryGetParcelLayer(out layer))
		{
			TSubcatch subcatch = new TSubcatch((TProject)null);
			List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
			// Returning here means an empty layer produces no empty Parcels element.
			if (shapeIds.Count == 0)
			{
				return;
			}
			this.writer.WriteStartElement("Parcels");
			this.writer.WriteAttributeString("name", layer.Name);
			for (int i = 0; i < shapeIds.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(shapeIds[i]);
				// The shape is made editable before it is loaded into the subcatchment.
				shape = shape.MakeEditable();
				subcatch.LoadFromShape(shape);
				this.WriteParcel(subcatch);
			}
			this.writer.WriteEndElement();
		}
	}

	private void WriteSubcatchments()
	{
		// Project list 3 holds the subcatchments written here; when it is empty, the Parcels
		// element is left out entirely.
		if (this.project.Lists[3].Count != 0)
		{
			this.writer.WriteStartElement("Parcels");
			this.writer.WriteAttributeString("name", AppConstants.ObjectTypeNames[0]);
			foreach (TObject tobject in this.project.Lists[3].Values)
			{
				((TSubcatch)tobject).UpdateCentroid();
				this.WriteParcel((TSubcatch)tobject);
			}
			this.writer.WriteEndElement();
		}
	}

	/// <summary>
	/// The name, area and desc attributes are written before the Center child, since XmlWriter
	/// throws if an attribute follows a child element. Only the first vertex ring, Vertices[0], is
	/// exported.
	/// </summary>
	private void WriteParcel(TSubcatch subcatch)
	{
		this.writer.WriteStartElement("Parcel");
		this.writer.WriteAttributeString("name", subcatch.ID);
		this.writer.WriteAttributeString("area", subcatch.Data[7]);
		this.WriteDescription(subcatch.Data[3]);
		this.WriteCenter(new TGIS_Point(subcatch.X, subcatch.Y));
		if (subcatch.Vertices != null && subcatch.Vertices.Count > 0)
		{
			this.WriteCoordGeom(subcatch.Vertices[0]);
		}
		this.writer.WriteEndElement();
	}

	private void WriteDescription(string description)
	{
		if (!string.IsNullOrEmpty(description))
		{
			this.writer.WriteAttributeString("desc", description);
		}
	}

	/// <summary>
	/// Writes Y before X; for example, X=500, Y=200 becomes "200 500". The same order is used by
	/// every coordinate writer here.
	/// </summary>
	private void WriteCenter(TGIS_Point point)
	{
		this.writer.WriteStartElement("Center");
		this.writer.WriteString(string.Format("{0} {1}", point.Y, point.X));
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// Start and End take the first and last vertex, so a single-vertex list writes the same point
	/// for both. Null or empty lists write nothing, which covers links that have no VList.
	/// </summary>
	private void WriteCoordGeom(List<Vertex> vertices)
	{
		if (vertices == null || vertices.Count == 0)
		{
			return;
		}
		this.writer.WriteStartElement("CoordGeom");
		this.writer.WriteStartElement("IrregularLine");
		this.WritePoint("Start", vertices[0]);
		this.WritePoint("End", vertices[vertices.Count - 1]);
		this.WritePointList(vertices);
		this.writer.WriteEndElement();
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// Joins all vertices into one space-separated string with a space only between pairs; for
	/// example, (x=10,y=20),(x=11,y=21) becomes "20 10 21 11".
	/// </summary>
	private void WritePointList(List<Vertex> vertices)
	{
		StringBuilder stringBuilder = new StringBuilder();
		this.writer.WriteStartElement("PntList2D");
		for (int i = 0; i < vertices.Count; i++)
		{
			Vertex vertex = vertices[i];
			if (stringBuilder.Length == 0)
			{
				stringBuilder.Append(string.Format("{0} {1}", vertex.Y, vertex.X));
			}
			else
			{
				stringBuilder.Append(string.Format(" {0} {1}", vertex.Y, vertex.X));
			}
		}
		this.writer.WriteString(stringBuilder.ToString());
		this.writer.WriteEndElement();
	}

	private void WritePoint(string elementName, Vertex vertex)
	{
		this.writer.WriteStartElement(elementName);
		this.writer.WriteString(string.Format("{0} {1}", vertex.Y, vertex.X));
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// The network name and type are fixed. Structs are written before Pipes inside the one
	/// PipeNetwork.
	/// </summary>
	private void WritePipeNetworks()
	{
		this.writer.WriteStartElement("PipeNetworks");
		this.writer.WriteStartElement("PipeNetwork");
		this.writer.WriteAttributeString("name", "NetWork-1");
		this.writer.WriteAttributeString("pipeNetType", "storm");
		this.WriteStructs();
		this.WritePipes();
		this.writer.WriteEndElement();
		this.writer.WriteEndElement();
	}

	private void WriteStructs()
	{
		this.writer.WriteStartElement("Structs");
		// Every entry in each node list is cast to TNode, so those lists must hold only nodes.
		foreach (int num in this.project.GetNodeListIndexes())
		{
			foreach (TObject tobject in this.project.Lists[num].Values)
			{
				this.WriteStruct((TNode)tobject, num);
			}
		}
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// Nodes from list 5 get an empty OutletStruct child and no elevRim attribute; all other nodes
	/// get elevRim from GetRimElevation. The attributes come first because the OutletStruct child
	/// ends attribute writing. Only list 7 nodes that have vertices also get a CoordGeom.
	/// </summary>
	private void WriteStruct(TNode node, int listIndex)
	{
		this.writer.WriteStartElement("Struct");
		this.writer.WriteAttributeString("name", node.ID);
		this.WriteDescription(node.Data[3]);
		this.writer.WriteAttributeString("elevSump", node.Data[7]);
		if (listIndex != 5)
		{
			this.writer.WriteAttributeString("elevRim", string.Empty + node.GetRimElevation().ToString());
		}
		else
		{
			this.writer.WriteStartElement("OutletStruct");
			this.writer.WriteEndElement();
		}
		this.WriteCenter(new TGIS_Point(node.X, node.Y));
		this.WriteConnection();
		this.WriteInverts(node);
		if (listIndex == 7 && node.Vertices != null && node.Vertices.Count > 0)
		{
			this.WriteCoordGeom(node.Vertices[0]);
		}
		this.writer.WriteEndElement();
	}

	private void WriteConnection()
	{
		this.writer.WriteStartElement("Connection");
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// Writes one Invert per link attached to the node, skipping link types 9 and 12. A link whose
	/// Node1 matches is "out" and a link whose Node2 matches is "in"; if both ends match, only
	/// "out" is written. Links matching neither end are skipped. IDs are compared ignoring case and
	/// surrounding whitespace.
	/// </summary>
	private void WriteInverts(TNode node)
	{
		for (int i = 0; i < node.Links.Count; i++)
		{
			TLink tlink = node.Links[i];
			if (tlink.ObjType != 9 && tlink.ObjType != 12)
			{
				string value;
				string value2;
				if (AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node1, node.ID))
				{
					value = "out";
					value2 = this.GetStartInvert(tlink);
				}
				else
				{
					if (!AppHelpers.EqualsIgnoreCaseTrimmed(tlink.Node2, node.ID))
					{
						continue;
					}
					value = "in";
					value2 = this.GetEndInvert(tlink);
				}
				this.writer.WriteStartElement("Invert");
				this.writer.WriteAttributeString("elev", value2);
				this.writer.WriteAttributeString("flowDir", value);
				this.writer.WriteAttributeString("refPipe", tlink.ID);
				this.writer.WriteEndElement();
			}
		}
	}

	/// <summary>
	/// With relative offsets, adds GetDefaultLength to the cached invert of Node1; for example, 100
	/// and 1.2 give "101.2". If Node1 is not cached, the result is "0". Without relative offsets,
	/// only GetDefaultLength is returned. The double is formatted with the current culture.
	/// </summary>
	private string GetStartInvert(TLink link)
	{
		double num = 0.0;
		if (this.useRelativeOffsets)
		{
			if (this.nodeInverts.ContainsKey(link.Node1))
			{
				this.nodeInverts.TryGetValue(link.Node1, out num);
				num += link.GetDefaultLength();
			}
		}
		else
		{
			num = link.GetDefaultLength();
		}
		return num.ToString();
	}

	/// <summary>
	/// Only type 8 links use Data[8] at the end node: added to the Node2 invert when relative (node
	/// 100 and offset 0.5 give "100.5"; an uncached Node2 gives "0"), or copied raw otherwise.
	/// Every other type reuses the start invert, so it depends on Node1, not Node2.
	/// </summary>
	private string GetEndInvert(TLink link)
	{
		if (link.ObjType == 8)
		{
			if (this.useRelativeOffsets)
			{
				double num = 0.0;
				if (this.nodeInverts.ContainsKey(link.Node2))
				{
					this.nodeInverts.TryGetValue(link.Node2, out num);
					num += AppHelpers.ParseDoubleOrZero(link.Data[8]);
				}
				return num.ToString();
			}
			return link.Data[8];
		}
		else
		{
			string result = this.GetStartInvert(link);
			return result;
		}
	}

	/// <summary>
	/// Skips whole link lists for which IsOutfallType is true; every entry in the remaining lists
	/// is cast to TLink.
	/// </summary>
	private void WritePipes()
	{
		this.writer.WriteStartElement("Pipes");
		foreach (int num in this.project.GetLinkListIndexes())
		{
			if (!this.project.IsOutfallType(num))
			{
				foreach (TObject tobject in this.project.Lists[num].Values)
				{
					this.WritePipe((TLink)tobject);
				}
			}
		}
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// Description, length (type 8 only) and the node references are written as attributes before
	/// the cross section, geometry and flow children.
	/// </summary>
	private void WritePipe(TLink link)
	{
		this.writer.WriteStartElement("Pipe");
		this.writer.WriteAttributeString("name", link.ID);
		this.WriteDescription(link.Data[3]);
		if (link.ObjType == 8)
		{
			this.writer.WriteAttributeString("length", link.Data[5]);
		}
		this.writer.WriteAttributeString("refStart", link.Node1);
		this.writer.WriteAttributeString("refEnd", link.Node2);
		this.WriteCrossSection(link);
		this.WriteCoordGeom(link.VList);
		this.WritePipeFlow(link);
		this.writer.WriteEndElement();
	}

	private void WritePipeFlow(TLink link)
	{
		// The test is on the exact text "0", so a value such as "0.0" still writes a PipeFlow
		// element. Non-type-8 links never get one.
		if (link.ObjType == 8 && link.Data[9] != "0")
		{
			this.writer.WriteStartElement("PipeFlow");
			this.writer.WriteAttributeString("flowIn", link.Data[9]);
			this.writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Link types other than 8, 10 and 11 get no cross-section element.
	/// </summary>
	private void WriteCrossSection(TLink link)
	{
		if (link.ObjType == 8)
		{
			this.WriteConduitSection(link);
			return;
		}
		if (link.ObjType == 10)
		{
			this.WriteOrificeSection(link);
			return;
		}
		if (link.ObjType == 11)
		{
			this.WriteWeirSection(link);
		}
	}

	private void WriteConduitSection(TLink link)
	{
		// Shape indexes 0–4 become channels, 11 and 12 box pipes, and 10, 14, 15 and 16
		// rectangular pipes. Any other index, including ones not listed, falls through to a
		// circular pipe.
		int num = FormXsect.GetShapeIndex(link.Data[16]);
		switch (num)
		{
		case 0:
		case 1:
		case 2:
		case 3:
		case 4:
			this.WriteOpenChannel(link, num);
			return;
		case 11:
		case 12:
			this.WriteBoxPipe(link);
			return;
		}
		switch (num)
		{
		case 10:
		case 14:
		case 15:
		case 16:
			this.WriteRectangularPipe(link);
			return;
		default:
			this.WriteCircularPipe(link);
			return;
		}
	}

	private void WriteCircularPipe(TLink link)
	{
		this.writer.WriteStartElement("CircPipe");
		// The text "N/A" in Data[17] is written as a diameter of "0"; other values are copied as
		// they are.
		if (link.Data[17] == "N/A")
		{
			this.writer.WriteAttributeString("diameter", "0");
		}
		else
		{
			this.writer.WriteAttributeString("diameter", link.Data[17]);
		}
		this.writer.WriteAttributeString("mannings", link.Data[6]);
		this.writer.WriteEndElement();
	}

	private void WriteRectangularPipe(TLink link)
	{
		this.writer.WriteStartElement("RectPipe");
		this.writer.WriteAttributeString("mannings", link.Data[6]);
		this.writer.WriteAttributeString("width", link.Data[18]);
		this.writer.WriteAttributeString("height", link.Data[17]);
		this.writer.WriteEndElement();
	}

	private void WriteOpenChannel(TLink link, int shapeIndex)
	{
		this.writer.WriteStartElement("Channel");
		this.writer.WriteAttributeString("mannings", link.Data[6]);
		this.writer.WriteAttributeString("height", link.Data[17]);
		this.writer.WriteAttributeString("widthBottom", this.GetBottomWidth(link, shapeIndex));
		this.writer.WriteAttributeString("widthTop", this.GetTopWidth(link, shapeIndex));
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// Shape indexes 2, 3 and 4 get a bottom width of "0"; every other index uses Data[18].
	/// </summary>
	private string GetBottomWidth(TLink link, int shapeIndex)
	{
		if (shapeIndex == 2 || shapeIndex == 4 || shapeIndex == 3)
		{
			return "0";
		}
		return link.Data[18];
	}

	private string GetTopWidth(TLink link, int shapeIndex)
	{
		// For shape index 1, top width = bottom + height×slope1 + height×slope2, reading Data[18],
		// Data[17], Data[19] and Data[20]; for example, 2 + 1.5×2 + 1.5×3 = 9.5.
		if (shapeIndex == 1)
		{
			double num = AppHelpers.ParseDoubleOrZero(link.Data[18]);
			double num2 = AppHelpers.ParseDoubleOrZero(link.Data[17]);
			double num3 = AppHelpers.ParseDoubleOrZero(link.Data[19]);
			double num4 = num2 * num3;
			num += num4;
			num3 = AppHelpers.ParseDoubleOrZero(link.Data[20]);
			num4 = num2 * num3;
			num += num4;
			return num.ToString();
		}
		return link.Data[18];
	}

	/// <summary>
	/// Uses the same RectPipe element as WriteRectangularPipe, but writes the width as "span".
	/// </summary>
	private void WriteBoxPipe(TLink link)
	{
		this.writer.WriteStartElement("RectPipe");
		this.writer.WriteAttributeString("mannings", link.Data[6]);
		this.writer.WriteAttributeString("height", link.Data[17]);
		this.writer.WriteAttributeString("span", link.Data[18]);
		this.writer.WriteEndElement();
	}

	private void WriteOrificeSection(TLink link)
	{
		// Data[6] is compared with CIRCULAR ignoring case and whitespace. A circular orifice uses
		// Data[7] as its diameter; any other shape is written as a rectangle with width Data[8]
		// and height Data[7].
		if (AppHelpers.EqualsIgnoreCaseTrimmed(link.Data[6], "CIRCULAR"))
		{
			this.writer.WriteStartElement("CircPipe");
			this.writer.WriteAttributeString("diameter", link.Data[7]);
		}
		else
		{
			this.writer.WriteStartElement("RectPipe");
			this.writer.WriteAttributeString("width", link.Data[8]);
			this.writer.WriteAttributeString("height", link.Data[7]);
		}
		this.writer.WriteEndElement();
	}

	/// <summary>
	/// Opens the Channel element itself; the three weir helpers only add attributes, so they must
	/// run between this start and its end. Shape 2 is triangular, shape 3 trapezoidal, and anything
	/// else rectangular.
	/// </summary>
	private void WriteWeirSection(TLink link)
	{
		int num = link.GetShapeIndex();
		this.writer.WriteStartElement("Channel");
		if (num == 2)
		{
			this.WriteTriangularWeir(link);
		}
		else if (num == 3)
		{
			this.WriteTrapezoidalWeir(link);
		}
		else
		{
			this.WriteRectangularWeir(link);
		}
		this.writer.WriteEndElement();
	}

	private void WriteTriangularWeir(TLink link)
	{
		this.writer.WriteAttributeString("height", link.Data[6]);
		this.writer.WriteAttributeString("widthBottom", "0");
		this.writer.WriteAttributeString("widthTop", link.Data[7]);
	}

	private void WriteTrapezoidalWeir(TLink link)
	{
		this.writer.WriteAttributeString("height", link.Data[6]);
		this.writer.WriteAttributeString("widthBottom", link.Data[7]);
		this.writer.WriteAttributeString("widthTop", this.GetTrapezoidTopWidth(link));
	}

	/// <summary>
	/// top = Data[7] + 2×Data[6]×Data[8]; for example, 3 + 2×1×0.5 = 4.
	/// </summary>
	private string GetTrapezoidTopWidth(TLink link)
	{
		double num = AppHelpers.ParseDoubleOrZero(link.Data[7]);
		double num2 = AppHelpers.ParseDoubleOrZero(link.Data[6]);
		double num3 = AppHelpers.ParseDoubleOrZero(link.Data[8]);
		double num4 = num2 * num3;
		num += num4 * 2.0;
		return num.ToString();
	}

	private void WriteRectangularWeir(TLink link)
	{
		this.writer.WriteAttributeString("height", link.Data[6]);
		this.writer.WriteAttributeString("widthBottom", link.Data[7]);
		// A rectangular weir writes Data[7] as both its bottom and top width.
		this.writer.WriteAttributeString("widthTop", link.Data[7]);
	}

	private void WriteHeader()
	{
		this.WriteRoot();
		this.WriteApplication();
		this.WriteUnits();
		this.WriteProjectInfo();
	}

	/// <summary>
	/// Opens the root element and leaves it open for the rest of the export; CloseWriter ends it.
	/// The xsi prefix is declared before schemaLocation so the writer can resolve that prefix from
	/// the namespace in scope. Date and time come from the local clock.
	/// </summary>
	private void WriteRoot()
	{
		DateTime now = DateTime.Now;
		this.writer.WriteStartElement("LandXML", "http://www.landxml.org/schema/LandXML-1.0");
		this.writer.WriteAttributeString("xmlns", "http://www.landxml.org/schema/LandXML-1.0");
		this.writer.WriteAttributeString("xmlns", "xsi", "http://www.w3.org/2000/xmlns/", "http://www.w3.org/2001/XMLSchema-instance");
		this.writer.WriteAttributeString("xsi", "schemaLocation", null, "http://www.landxml.org/schema/LandXML-1.0/LandXML-1.0.xsd");
		this.writer.WriteAttributeString("date", now.ToString("yyyy-MM-dd"));
		this.writer.WriteAttributeString("time", now.ToString("HH:mm:ss"));
		this.writer.WriteAttributeString("version", "1.0");
		this.writer.WriteAttributeString("language", "ENGLISH");
		this.writer.WriteAttributeString("readOnly", "FALSE");
	}

	private void WriteApplication()
	{
		this.writer.WriteStartElement("Application");
		this.writer.WriteAttributeString("name", "PCSWMM");
		this.writer.WriteAttributeString("version", FormWelcome.GetFileVersion());
		this.writer.WriteAttributeString("manufacturer", "Example Modeling Software Ltd.");
		this.writer.WriteAttributeString("manufacturerURL", "www.modeling-vendor.example");
		this.writer.WriteEndElement();
	}

	private void WriteUnits()
	{
		this.writer.WriteStartElement("Units");
		// Only the SI unit system gets metric units; any other system, or a null project, gets
		// imperial units.
		if (this.project != null && this.project.UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			this.WriteMetricUnits();
		}
		else
		{
			this.WriteImperialUnits();
		}
		this.writer.WriteEndElement();
	}

	private void WriteMetricUnits()
	{
		this.writer.WriteStartElement("Metric");
		this.writer.WriteAttributeString("areaUnit", "hectare");
		this.writer.WriteAttributeString("linearUnit", "meter");
		this.writer.WriteAttributeString("volumeUnit", "cubicMeter");
		this.writer.WriteAttributeString("temperatureUnit", "celsius");
		this.writer.WriteAttributeString("pressureUnit", "mmHG");
		this.writer.WriteAttributeString("diameterUnit", "meter");
		this.writer.WriteAttributeString("flowUnit", "cubicMeterSecond");
		this.writer.WriteEndElement();
	}

	private void WriteImperialUnits()
	{
		this.writer.WriteStartElement("Imperial");
		this.writer.WriteAttributeString("areaUnit", "acre");
		this.writer.WriteAttributeString("linearUnit", "foot");
		this.writer.WriteAttributeString("volumeUnit", "cubicFeet");
		this.writer.WriteAttributeString("temperatureUnit", "fahrenheit");
		this.writer.WriteAttributeString("pressureUnit", "inHG");
		this.writer.WriteAttributeString("diameterUnit", "foot");
		this.writer.WriteAttributeString("flowUnit", "cubicFeetSecond");
		this.writer.WriteEndElement();
	}

	private void WriteProjectInfo()
	{
		// The Project element is left out when there are no settings or the project name is empty.
		if (this.formMain.Settings != null && !string.IsNullOrEmpty(this.formMain.Settings.ProjectName))
		{
			this.writer.WriteStartElement("Project");
			this.writer.WriteAttributeString("name", this.formMain.Settings.ProjectName);
			this.writer.WriteEndElement();
		}
	}

	/// <summary>
	/// CloseOutput makes closing the writer also close the file. WriteStartDocument emits the XML
	/// declaration, which must come before the root element written by WriteRoot.
	/// </summary>
	private void OpenWriter(string fileName)
	{
		XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
		xmlWriterSettings.CloseOutput = true;
		xmlWriterSettings.Indent = true;
		this.writer = XmlWriter.Create(fileName, xmlWriterSettings);
		this.writer.WriteStartDocument();
	}

	private void CloseWriter()
	{
		if (this.writer != null)
		{
			// The LandXML root opened in WriteRoot is never closed elsewhere, so this closes it;
			// if the export failed mid-element without breaking the writer, WriteEndDocument
			// closes whatever is still open.
			try
			{
				if (this.writer.WriteState != WriteState.Error)
				{
					this.writer.WriteEndElement();
					this.writer.WriteEndDocument();
					this.writer.Flush();
				}
			}
			finally
			{
				this.writer.Close();
				this.writer.Dispose();
				this.writer = null;
			}
		}
	}

	/// <summary>
	/// The project read at construction; Export writes nothing when it is null.
	/// </summary>
	private TProject project;

	/// <summary>
	/// Valid only between OpenWriter and CloseWriter; it is null at other times.
	/// </summary>
	private XmlWriter writer;

	private FormMain formMain;

	/// <summary>
	/// Fixed at construction. When true, inverts are built from nodeInverts plus link values
	/// instead of the link values alone.
	/// </summary>
	private bool useRelativeOffsets;

	/// <summary>
	/// Maps a node ID to its parsed Data[7] value. It is filled only in relative-offset mode under
	/// the SWMM engine.
	/// </summary>
	private Dictionary<string, double> nodeInverts;
}
