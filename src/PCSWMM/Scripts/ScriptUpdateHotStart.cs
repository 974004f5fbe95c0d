/*
 * Rewrites a SWMM5 hotstart file after setting initial node depths and link settings from the
 * current project. Run checks the project and the paths, then reads the input file into per-object
 * records (THotstartSub, THotstartNode, THotstartLink). It changes depths and settings in those
 * records and writes every record back, in the same order, to the output path. The records hold
 * only values, so reading and writing must walk the project's lists in the same sequence and with
 * the same counts that the header is checked against. Node depths come from each node's Data[9]
 * entry and link settings come from a SETTINGS attribute on map layers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PCSWMM.Properties;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
	/// <summary>
	/// Reads, patches and writes one hotstart file. Its fields carry state across a single Run, and
	/// initArrays must run before any reading because the lists and lookups start out null.
	/// </summary>
	internal class ScriptUpdateHotStart : ScriptBase
	{
		private TProject project;
		private bool isSI;
		private int nSubcatch;
		private int nNodes;
		private int nLinks;
		private int nPollut;
		private int nLandUses;
		private int flowUnits;
		private const float Meter2Foot = 3.28084f;
		private List<THotstartSub> subs;
		private List<THotstartNode> nodes;
		private List<THotstartLink> links;
		/// <summary>
		/// Maps a node ID to its position in nodes. Like linkLookup and linkSettingLookup, keys are
		/// compared without regard to case.
		/// </summary>
		private Dictionary<string, int> nodeLookup;
		private Dictionary<string, int> linkLookup;
		private Dictionary<string, float> linkSettingLookup;
		private const string Field_Settings = "SETTINGS";
		private const float InvalidValue = -99f;
		private string inputHotstartFilePath;
		private string outputHotstartFilePath;
		/// <summary>
		/// Null or empty means every node depth and every layer setting is applied; otherwise only
		/// these IDs are patched.
		/// </summary>
		private List<string> entitiesToChange;

		internal ScriptUpdateHotStart(string inHotFile, string outHotFile, List<string> entities = null)
		{
			this.inputHotstartFilePath = inHotFile;
			this.outputHotstartFilePath = outHotFile;
			this.entitiesToChange = entities;
		}

		internal override string GetMethodBody()
		{
			return "pcpy.SWMM.update_hot_start()";
		}

		/// <summary>
		/// Needs an input path that exists on disk and a non-empty output path. A missing or
		/// nonexistent input path sets message 5801 formatted with that path.
		/// </summary>
		private bool validateInputs()
		{
			if (!string.IsNullOrEmpty(this.inputHotstartFilePath))
			{
				if (File.Exists(this.inputHotstartFilePath))
				{
					if (string.IsNullOrEmpty(this.outputHotstartFilePath))
					{
						return false;
					}
					return true;
				}
			}
			this.SetError(string.Format(Localizer2.GetLocalizedString("5801"), this.inputHotstartFilePath));
			return false;
		}

		/// <summary>
		/// The order matters. readHeader and getInitDepthInFeet need project and isSI, reading
		/// needs the arrays, and link settings are gathered only after a successful read. With a
		/// non-empty entity list, an unknown ID stops the run before anything is saved. Any
		/// exception, including I/O errors and short files, becomes the script error instead of
		/// propagating.
		/// </summary>
		internal override void Run()
		{
			try
			{
				if (base.ValidateSWMM5Project() && this.validateInputs())
				{
					this.project = ScriptBase.mainForm.GetProject();
					this.isSI = this.project.UnitSystem == FieldCatalog.TUnitSystem.SI;
					this.initArrays();
					if (!this.openHotstartFile())
					{
						return;
					}
					this.initLinkSettingsLookup();
					if (this.entitiesToChange != null && this.entitiesToChange.Count > 0)
					{
						if (!this.updateSelectedEntities())
						{
							return;
						}
					}
					else
					{
						this.updateNodeDepth();
						this.updateLinkSettings();
					}
					this.saveHotstartFile();
				}
			}
			catch (Exception ex)
			{
				this.SetError(ex.Message);
			}
		}

		/// <summary>
		/// Scans the layers named by AppConstants.ObjectTypeNames entries 5 through 9 inclusive.
		/// </summary>
		private void initLinkSettingsLookup()
		{
			for (int i = 5; i <= 9; i++)
			{
				this.checkOneLinkLayer(AppConstants.ObjectTypeNames[i]);
			}
		}

		/// <summary>
		/// Layers that getLayer rejects are skipped. Each shape's name is the key and its SETTINGS
		/// field is the value. A field that doesn't convert becomes 0 through ToFloatOrZero and is
		/// kept, while a value equal to -99 is left out. Add throws when two shapes share a name,
		/// compared without regard to case, and Run reports that as an error.
		/// </summary>
		private void checkOneLinkLayer(string lyrName)
		{
			if (this.getLayer(lyrName, out TGIS_LayerVector layer))
			{
				List<long> list = AppHelpers.GetAllShapeIds(layer);
				for (int i = 0; i < list.Count; i++)
				{
					TGIS_Shape shape = layer.GetShape(list[i]).MakeEditable();
					string text = ShapeExtensions.GetName(shape);
					float setting = AppHelpers.ToFloatOrZero(shape.GetField("SETTINGS"));
					if (setting != -99f)
					{
						this.linkSettingLookup.Add(text, setting);
					}
				}
			}
		}

		/// <summary>
		/// Sets layer whenever a vector layer with that name exists, even if false is returned.
		/// True only when SETTINGS is found at an index above 0 with Float or Number type.
		/// </summary>
		private bool getLayer(string lyrName, out TGIS_LayerVector layer)
		{
			layer = null;
			TGIS_Layer found = VectorLayerExtensions.FindLayerByName(AppContext.MainForm.tgis_ViewerWnd_0, lyrName);
			if (found != null && found is TGIS_LayerVector)
			{
				layer = (TGIS_LayerVector)found;
				int fieldIndex = layer.FindFieldInternal("SETTINGS");
				if (fieldIndex > 0)
				{
					TGIS_FieldInfo fieldInfo = layer.FieldInfo(fieldIndex);
					if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
					{
						return true;
					}
				}
			}
			return false;
		}

		private void initArrays()
		{
			this.subs = new List<THotstartSub>();
			this.nodes = new List<THotstartNode>();
			this.links = new List<THotstartLink>();
			this.nodeLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			this.linkLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			this.linkSettingLookup = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads strictly in file order: version tag, header, subcatchments, then nodes and links.
		/// When the version or header check returns false, the error has already been set.
		/// </summary>
		private bool openHotstartFile()
		{
			using (FileStream input = new FileStream(this.inputHotstartFilePath, FileMode.Open, FileAccess.Read))
			{
				using (BinaryReader binaryReader = new BinaryReader(input))
				{
					if (!this.readFileVersion(binaryReader))
					{
						return false;
					}
					if (!this.readHeader(binaryReader))
					{
						return false;
					}
					this.readRunoff(binaryReader);
					this.readRouting(binaryReader);
				}
			}
			return true;
		}

		/// <summary>
		/// Reads 15 characters, the length shared by the three numbered tags, and compares them. If
		/// none match, it rewinds and reads the shorter unnumbered tag. Only version 4 passes; any
		/// other result, including an unrecognised tag reported as version 0, sets an error. On
		/// success the reader is left just past the tag.
		/// </summary>
		private bool readFileVersion(BinaryReader reader)
		{
			int version = 0;
			string text = "SWMM5-HOTSTART";
			string tag2 = "SWMM5-HOTSTART2";
			string tag3 = "SWMM5-HOTSTART3";
			string tag4 = "SWMM5-HOTSTART4";
			string fileTag = "";
			char[] chars = new char[tag2.Length];
			reader.Read(chars, 0, chars.Length);
			fileTag = new string(chars);
			if (fileTag == tag4)
			{
				version = 4;
			}
			else if (fileTag == tag3)
			{
				version = 3;
			}
			else if (fileTag == tag2)
			{
				version = 2;
			}
			else
			{
				reader.BaseStream.Position = 0L;
				chars = new char[text.Length];
				reader.Read(chars, 0, chars.Length);
				if (new string(chars) == text)
				{
					version = 1;
				}
			}
			if (version < 4)
			{
				this.SetError("Invalid hotstart file version: " + version.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads six 32-bit integers and accepts the file only when each one equals the project's
		/// figure. Subcatchments are compared with list 3, land uses with list 27, nodes with lists
		/// 4 to 7 summed, links with lists 8 to 12 summed, and pollutants with list 26. flowUnits
		/// is compared with GetUnitSystemIndex. For example, lists 4 to 7 holding 10, 0, 2 and 3
		/// items require nNodes to be 15.
		/// </summary>
		private bool readHeader(BinaryReader reader)
		{
			this.nSubcatch = reader.ReadInt32();
			this.nLandUses = reader.ReadInt32();
			this.nNodes = reader.ReadInt32();
			this.nLinks = reader.ReadInt32();
			this.nPollut = reader.ReadInt32();
			this.flowUnits = reader.ReadInt32();
			if (this.nSubcatch == this.project.Lists[3].Count)
			{
				if (this.nLandUses == this.project.Lists[27].Count)
				{
					if (this.nNodes == this.countListItems(4, 7))
					{
						if (this.nLinks == this.countListItems(8, 12))
						{
							if (this.nPollut == this.project.Lists[26].Count)
							{
								if (this.flowUnits == this.project.GetUnitSystemIndex())
								{
									return true;
								}
							}
						}
					}
				}
			}
			this.SetError("Invalid hotstart file.");
			return false;
		}

		/// <summary>
		/// Both bounds are inclusive.
		/// </summary>
		private int countListItems(int first, int last)
		{
			int count = 0;
			for (int i = first; i <= last; i++)
			{
				count += this.project.Lists[i].Count;
			}
			return count;
		}

		private void readRunoff(BinaryReader reader)
		{
			this.getSubcatchments();
			for (int i = 0; i < this.subs.Count; i++)
			{
				this.subs[i].Read(reader);
			}
		}

		/// <summary>
		/// One record per value in list 3, in the list's enumeration order, sized by the pollutant
		/// and land-use counts taken from the header.
		/// </summary>
		private void getSubcatchments()
		{
			foreach (TSubcatch aSub in this.project.Lists[3].Values)
			{
				THotstartSub item = new THotstartSub(this.nPollut, this.nLandUses, aSub);
				this.subs.Add(item);
			}
		}

		private void readRouting(BinaryReader reader)
		{
			this.readNodes(reader);
			this.readLinks(reader);
		}

		private void readNodes(BinaryReader reader)
		{
			this.getNodes();
			for (int i = 0; i < this.nodes.Count; i++)
			{
				this.nodes[i].Read(reader);
			}
		}

		private void readLinks(BinaryReader reader)
		{
			this.getLinks();
			for (int i = 0; i < this.links.Count; i++)
			{
				this.links[i].Read(reader);
			}
		}

		/// <summary>
		/// Assigns positions 0, 1, 2 and so on across lists 4 to 7 in that order, so the lookup
		/// index equals the record's place in the file. Each record keeps its list number, which
		/// decides whether it carries storageHRT. A key repeated across lists makes Add throw.
		/// </summary>
		private void getNodes()
		{
			int num = 0;
			for (int i = 4; i <= 7; i++)
			{
				foreach (string key in this.project.Lists[i].Keys)
				{
					this.nodes.Add(new THotstartNode(i, this.nPollut));
					this.nodeLookup.Add(key, num);
					num++;
				}
			}
		}

		/// <summary>
		/// Same numbering scheme as getNodes, over lists 8 to 12.
		/// </summary>
		private void getLinks()
		{
			int num = 0;
			for (int i = 8; i <= 12; i++)
			{
				foreach (string key in this.project.Lists[i].Keys)
				{
					this.links.Add(new THotstartLink(this.nPollut));
					this.linkLookup.Add(key, num);
					num++;
				}
			}
		}

		/// <summary>
		/// Each ID is checked against nodes first, then links. A node ID that FindNodeById cannot
		/// resolve, or an ID that is neither a node nor a link, sets an error and returns false, so
		/// nothing is saved. A link with no layer setting is passed over silently and keeps the
		/// setting read from the file.
		/// </summary>
		private bool updateSelectedEntities()
		{
			using (List<string>.Enumerator enumerator = this.entitiesToChange.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string current = enumerator.Current;
					if (this.nodeLookup.ContainsKey(current))
					{
						TObject tObject = this.project.FindNodeById(current);
						if (tObject == null)
						{
							this.SetError(string.Format(Localizer2.GetLocalizedString("1881"), current));
							return false;
						}
						this.nodeLookup.TryGetValue(current, out int index);
						this.nodes[index].UpdateDepth(this.getInitDepthInFeet(tObject));
					}
					else if (this.linkLookup.ContainsKey(current))
					{
						if (this.linkSettingLookup.ContainsKey(current))
						{
							this.linkSettingLookup.TryGetValue(current, out float num);
							this.linkLookup.TryGetValue(current, out int index2);
							this.links[index2].UpdateSetting(num);
						}
					}
					else
					{
						this.SetError(string.Format(Localizer2.GetLocalizedString("4877"), current));
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Object types 4, 6 and 7 read Data[9], and every other type gives 0; text that doesn't
		/// parse also gives 0. For SI projects the value is multiplied by 3.28084, so 2 m becomes
		/// 6.56168 ft.
		/// </summary>
		private float getInitDepthInFeet(TObject node)
		{
			float num;
			if (node.ObjType == 4)
			{
				num = AppHelpers.ParseFloatOrZero(node.Data[9]);
			}
			else if (node.ObjType == 7)
			{
				num = AppHelpers.ParseFloatOrZero(node.Data[9]);
			}
			else if (node.ObjType == 6)
			{
				num = AppHelpers.ParseFloatOrZero(node.Data[9]);
			}
			else
			{
				num = 0f;
			}
			if (this.isSI)
			{
				num *= 3.28084f;
			}
			return num;
		}

		/// <summary>
		/// Visits lists 4, 6 and 7, skipping 5. A depth is written only when it is above zero, so
		/// nodes whose depth is 0 or negative keep the value read from the file.
		/// </summary>
		private void updateNodeDepth()
		{
			for (int i = 4; i <= 7; i++)
			{
				if (i != 5)
				{
					foreach (TObject value in this.project.Lists[i].Values)
					{
						float initDepthInFeet = this.getInitDepthInFeet(value);
						if (initDepthInFeet > 0f)
						{
							this.nodeLookup.TryGetValue(value.ID, out int index);
							this.nodes[index].UpdateDepth(initDepthInFeet);
						}
					}
				}
			}
		}

		/// <summary>
		/// Layer names that are not links in the project are ignored.
		/// </summary>
		private void updateLinkSettings()
		{
			foreach (KeyValuePair<string, float> linkSetting in this.linkSettingLookup)
			{
				if (this.linkLookup.ContainsKey(linkSetting.Key))
				{
					this.linkLookup.TryGetValue(linkSetting.Key, out int index);
					this.links[index].UpdateSetting(linkSetting.Value);
				}
			}
		}

		/// <summary>
		/// FileMode.Create overwrites an existing output file, and records are written in the order
		/// they were read.
		/// </summary>
		private void saveHotstartFile()
		{
			using (FileStream output = new FileStream(this.outputHotstartFilePath, FileMode.Create, FileAccess.Write))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(output))
				{
					this.writeHeader(binaryWriter);
					this.saveRunoff(binaryWriter);
					this.saveRouting(binaryWriter);
				}
			}
		}

		/// <summary>
		/// Always writes the version 4 tag followed by the header values as read, so the output
		/// header matches the input.
		/// </summary>
		private void writeHeader(BinaryWriter writer)
		{
			string value = "SWMM5-HOTSTART4";
			writer.Write(value.ToCharArray());
			writer.Write(this.nSubcatch);
			writer.Write(this.nLandUses);
			writer.Write(this.nNodes);
			writer.Write(this.nLinks);
			writer.Write(this.nPollut);
			writer.Write(this.flowUnits);
		}

		private void saveRunoff(BinaryWriter writer)
		{
			for (int i = 0; i < this.subs.Count; i++)
			{
				this.subs[i].Save(writer);
			}
		}

		private void saveRouting(BinaryWriter writer)
		{
			foreach (THotstartNode node in this.nodes)
			{
				node.Save(writer);
			}
			foreach (THotstartLink link in this.links)
			{
				link.Save(writer);
			}
		}
	}
	/// <summary>
	/// One link's record: flow, depth and setting as 32-bit floats, then one float per pollutant.
	/// Only setting is ever changed; the other values pass unchanged from Read to Save.
	/// </summary>
	internal class THotstartLink
	{
		private float newFlow;
		private float newDepth;
		private float setting;
		private float[] newQuality;

		/// <summary>
		/// With no pollutants newQuality stays null, and ReadArray and SaveArray then skip it.
		/// </summary>
		internal THotstartLink(int numPollut)
		{
			if (numPollut > 0)
			{
				this.newQuality = new float[numPollut];
			}
		}

		internal void UpdateSetting(float newSetting)
		{
			this.setting = newSetting;
		}

		internal void Save(BinaryWriter writer)
		{
			writer.Write(this.newFlow);
			writer.Write(this.newDepth);
			writer.Write(this.setting);
			THotstartLink.SaveArray(writer, this.newQuality);
		}

		/// <summary>
		/// Writes nothing for a null or empty array; node records use it as well.
		/// </summary>
		internal static void SaveArray(BinaryWriter writer, float[] data)
		{
			if (data != null)
			{
				if (data.Length != 0)
				{
					for (int i = 0; i < data.Length; i++)
					{
						writer.Write(data[i]);
					}
				}
			}
		}

		internal void Read(BinaryReader reader)
		{
			this.newFlow = reader.ReadSingle();
			this.newDepth = reader.ReadSingle();
			this.setting = reader.ReadSingle();
			THotstartLink.ReadArray(reader, this.newQuality);
		}

		internal static void ReadArray(BinaryReader reader, float[] data)
		{
			if (data != null)
			{
				if (data.Length != 0)
				{
					for (int i = 0; i < data.Length; i++)
					{
						data[i] = reader.ReadSingle();
					}
				}
			}
		}
	}
	/// <summary>
	/// Node record: depth and lateral flow, an extra storageHRT float only for nodes built from
	/// list 7, then the pollutant floats. Read and Save test the same condition, so the byte layout
	/// round-trips.
	/// </summary>
	internal class THotstartNode
	{
		private float newDepth;
		private float newLatFlow;
		private float storageHRT;
		private float[] newQuality;
		private int NType;

		internal THotstartNode(int nodeType, int numPollut)
		{
			this.NType = nodeType;
			if (numPollut > 0)
			{
				this.newQuality = new float[numPollut];
			}
		}

		internal void Read(BinaryReader reader)
		{
			this.newDepth = reader.ReadSingle();
			this.newLatFlow = reader.ReadSingle();
			if (this.NType == 7)
			{
				this.storageHRT = reader.ReadSingle();
			}
			THotstartLink.ReadArray(reader, this.newQuality);
		}

		internal void Save(BinaryWriter writer)
		{
			writer.Write(this.newDepth);
			writer.Write(this.newLatFlow);
			if (this.NType == 7)
			{
				writer.Write(this.storageHRT);
			}
			THotstartLink.SaveArray(writer, this.newQuality);
		}

		internal void UpdateDepth(float newDepth)
		{
			this.newDepth = newDepth;
		}
	}
	/// <summary>
	/// Subcatchment record stored as doubles in this order: three subarea depths, runoff, six
	/// infiltration values, four groundwater values when present, and a 3 by 5 snow block when
	/// HasRainGage is true. Pollutant arrays and buildup follow. The constructor decides from the
	/// project which optional parts exist, and Read and Save both skip the null ones, so the
	/// project must match the file for byte offsets to line up.
	/// </summary>
	internal class THotstartSub
	{
		private double[] subAreaDepth;
		private double newRunoff;
		private double[] infilState;
		private double[] GWState;
		private double[,] snowState;
		private double[] newQuality;
		private double[] pondedQuality;
		private double[,] buildup;
		private double[] lastSwept;

		/// <summary>
		/// buildup and lastSwept exist only when both the pollutant count and the land-use count
		/// are above zero.
		/// </summary>
		internal THotstartSub(int numPollut, int numLanduse, TSubcatch aSub)
		{
			this.subAreaDepth = new double[3];
			this.infilState = new double[6];
			if (aSub.HasGroundWater)
			{
				this.GWState = new double[4];
			}
			if (aSub.HasRainGage())
			{
				this.snowState = new double[3, 5];
			}
			if (numPollut > 0)
			{
				this.newQuality = new double[numPollut];
				this.pondedQuality = new double[numPollut];
				if (numLanduse > 0)
				{
					this.buildup = new double[numLanduse, numPollut];
					this.lastSwept = new double[numLanduse];
				}
			}
		}

		internal void Save(BinaryWriter writer)
		{
			this.saveArray(writer, this.subAreaDepth);
			writer.Write(this.newRunoff);
			this.saveArray(writer, this.infilState);
			if (this.GWState != null)
			{
				this.saveArray(writer, this.GWState);
			}
			if (this.snowState != null)
			{
				this.saveSnowState(writer);
			}
			if (this.newQuality != null)
			{
				this.saveArray(writer, this.newQuality);
				this.saveArray(writer, this.pondedQuality);
				if (this.buildup != null)
				{
					this.saveBuildup(writer);
				}
			}
		}

		private void saveSnowState(BinaryWriter writer)
		{
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					writer.Write(this.snowState[i, j]);
				}
			}
		}

		/// <summary>
		/// For each land use, writes one row of buildup and then its lastSwept value; 2 land uses
		/// and 3 pollutants write 3 + 1 doubles twice, 8 in all.
		/// </summary>
		private void saveBuildup(BinaryWriter writer)
		{
			for (int i = 0; i < this.lastSwept.Length; i++)
			{
				for (int j = 0; j < this.newQuality.Length; j++)
				{
					writer.Write(this.buildup[i, j]);
				}
				writer.Write(this.lastSwept[i]);
			}
		}

		private void saveArray(BinaryWriter writer, double[] data)
		{
			if (data != null)
			{
				if (data.Length != 0)
				{
					for (int i = 0; i < data.Length; i++)
					{
						writer.Write(data[i]);
					}
				}
			}
		}

		internal void Read(BinaryReader reader)
		{
			this.readArray(reader, this.subAreaDepth);
			this.newRunoff = reader.ReadDouble();
			this.readArray(reader, this.infilState);
			this.readArray(reader, this.GWState);
			this.readSnowpackState(reader);
			if (this.newQuality != null)
			{
				this.readArray(reader, this.newQuality);
				this.readArray(reader, this.pondedQuality);
				if (this.lastSwept != null)
				{
					this.readBuildup(reader);
				}
			}
		}

		private void readBuildup(BinaryReader reader)
		{
			for (int i = 0; i < this.lastSwept.Length; i++)
			{
				for (int j = 0; j < this.newQuality.Length; j++)
				{
					this.buildup[i, j] = reader.ReadDouble();
				}
				this.lastSwept[i] = reader.ReadDouble();
			}
		}

		private void readSnowpackState(BinaryReader reader)
		{
			if (this.snowState == null)
			{
				return;
			}
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					this.snowState[i, j] = reader.ReadDouble();
				}
			}
		}

		/// <summary>
		/// A null array is skipped, and a zero-length one reads nothing.
		/// </summary>
		private void readArray(BinaryReader reader, double[] data)
		{
			if (data == null)
			{
				return;
			}
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = reader.ReadDouble();
			}
		}
	}
}
