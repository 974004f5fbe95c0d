/*
 * Keeps one shared, case-insensitive table of chart favorites. The first controller loads built-in
 * defaults plus entries from an XML file, and SaveFavorites writes the user entries back. Each
 * controller binds that table to a layer properties control. When the popup opens, the controller
 * builds a candidate favorite from the current settings and enables Add only if that works.
 * BuildItemIndex maps column names to positions, and RefreshFavorites passes that map to
 * RebuildFavorites for filtering. SaveFavorites writes nothing until InitializeControls has run on
 * some controller.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TatukGIS.NDK;

public class ChartFavoritesController : FavoriteControl
{
	/// <summary>
	/// Static, so every controller instance sees the same favorites. Keys ignore case under the
	/// invariant culture.
	/// </summary>
	internal static Dictionary<string, BaseFavorite> Favorites;

	/// <summary>
	/// Static gate for SaveFavorites. It is set once any controller initializes its controls and is
	/// never reset here.
	/// </summary>
	private static bool isInitialized;

	private BaseLayerProperties layerProperties;

	private ChartFavorite currentFavorite;

	private Dictionary<string, int> itemIndex;

	public ChartFavoritesController(BaseLayerProperties properties)
	{
		layerProperties = properties;
		if (Favorites == null)
		{
			LoadFavorites();
		}
		// The base-class field points at the shared table rather than at a copy.
		favorites = Favorites;
	}

	internal override void InitializeManager()
	{
		favoriteManager = new ChartFavoriteManager(this);
		HostedControl(favoriteManager);
		favoriteManager.SetRowHeight(36);
	}

	internal override void InitializeControls()
	{
		isInitialized = true;
	}

	internal override void InitializeLayout()
	{
		SetTitle(Localizer2.GetLocalizedString("9502"));
		SetSubtitle(Localizer2.GetLocalizedString("9503"));
	}

	internal override void OnPopupOpening()
	{
		// currentFavorite receives whatever TryBuildChartSettings returns, and GetActiveFavorite
		// hands it out even after a failed build.
		if (layerProperties.TryBuildChartSettings(out currentFavorite))
		{
			favoriteManager.SetAddCommandEnabled(true);
		}
		else
		{
			favoriteManager.SetAddCommandEnabled(false);
		}
		favoriteManager.Close();
	}

	internal override BaseFavorite GetActiveFavorite()
	{
		return currentFavorite;
	}

	internal void BuildItemIndex(List<ColumnInfo2> columns)
	{
		// A null or empty list leaves the previous index, or null, in place.
		if (columns != null && columns.Count > 0)
		{
			if (itemIndex == null)
			{
				itemIndex = new Dictionary<string, int>();
			}
			else
			{
				itemIndex.Clear();
			}
			for (int i = 0; i < columns.Count; i++)
			{
				// When column names repeat, the first position is kept.
				if (!itemIndex.ContainsKey(columns[i].name))
				{
					itemIndex.Add(columns[i].name, i);
				}
			}
		}
	}

	internal override void RefreshFavorites()
	{
		// itemIndex is still null if BuildItemIndex has never received columns.
		RebuildFavorites(Favorites, itemIndex);
	}

	private void LoadFavorites()
	{
		Favorites = new Dictionary<string, BaseFavorite>(StringComparer.InvariantCultureIgnoreCase);
		// Defaults are added before the file is read, so a saved entry whose name matches a
		// default (ignoring case) is skipped.
		AddDefaultFavorites();
		string text = GetFavoritesFilePath();
		if (!File.Exists(text))
		{
			return;
		}
		FileStream fileStream = null;
		XmlReader xmlReader = null;
		try
		{
			fileStream = new FileStream(text, FileMode.Open, FileAccess.Read);
			XmlReaderSettings settings = new XmlReaderSettings
			{
				IgnoreComments = true,
				IgnoreWhitespace = true,
				CloseInput = true
			};
			xmlReader = XmlReader.Create(fileStream, settings);
			while (xmlReader.Read())
			{
				// Only "favorite" elements are read; the metadata written by SaveFavorites is
				// passed over.
				if (xmlReader.NodeType != XmlNodeType.Element || !(xmlReader.Name == "favorite"))
				{
					continue;
				}
				ChartFavorite favorite = new ChartFavorite(null);
				// A favorite element with no attributes has no id and is dropped.
				if (!xmlReader.HasAttributes)
				{
					continue;
				}
				while (xmlReader.MoveToNextAttribute())
				{
					if (xmlReader.Name == "id")
					{
						favorite.Name = xmlReader.Value;
					}
					else if (xmlReader.Name == "style")
					{
						try
						{
							// An unknown style name is ignored, leaving the default chart style.
							favorite.ChartStyle = (TGIS_ChartStyle)Enum.Parse(typeof(TGIS_ChartStyle), xmlReader.Value);
						}
						catch
						{
						}
					}
					else if (xmlReader.Name == "size")
					{
						favorite.Size = AppHelpers.ToIntOrZero(xmlReader.Value);
					}
					else if (xmlReader.Name == "maxY")
					{
						favorite.MaxY = xmlReader.Value;
					}
					else if (xmlReader.Name == "chart")
					{
						favorite.ChartSeries = xmlReader.Value;
					}
					else if (xmlReader.Name == "legend")
					{
						favorite.LegendLabels = xmlReader.Value;
					}
					else if (xmlReader.Name == "colors")
					{
						favorite.Colors = xmlReader.Value;
					}
					else if (xmlReader.Name == "scenarioMode")
					{
						favorite.ScenarioMode = AppHelpers.ToBoolOrFalse(xmlReader.Value);
					}
					else if (xmlReader.Name == "scenarioField")
					{
						favorite.ScenarioField = xmlReader.Value;
					}
				}
				// Entries without an id, or with a name already present, are discarded.
				if (!string.IsNullOrEmpty(favorite.Name) && !Favorites.ContainsKey(favorite.Name))
				{
					Favorites.Add(favorite.Name, favorite);
				}
			}
		}
		catch (Exception exception)
		{
			// On a read error, favorites parsed before the failure stay loaded.
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			// With CloseInput set, closing the reader also closes the stream. The stream is closed
			// directly only if the reader was never created.
			if (xmlReader != null)
			{
				xmlReader.Close();
				xmlReader = null;
			}
			else if (fileStream != null)
			{
				fileStream.Close();
			}
		}
	}

	/// <summary>
	/// Each built-in favorite is marked excluded, so it exists only in memory. Dictionary.Add
	/// throws if two localized names coincide.
	/// </summary>
	private void AddDefaultFavorites()
	{
		AddRunoffBalanceFavorite();
		AddImperviousFavorite();
		AddInflowFavorite();
		AddSubareaFavorite();
		AddGroundwaterFavorite();
		AddLandUseFavorite();
		AddFlowCapacityFavorite();
		AddDepthCapacityFavorite();
	}

	private void AddRunoffBalanceFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(Localizer2.GetLocalizedName("9575"));
		favorite.SetExcluded(true);
		// Series start with two empty segments. The legend labels sit at the same colon positions
		// as the series expressions they describe.
		favorite.ChartSeries = "::TotalInfil:TotalEvap:TotRunoffD::::::";
		favorite.LegendLabels = "::Infiltration:Evaporation:Runoff::::::";
		favorite.Colors = "3394713:6737100:13395507:10053222:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private void AddImperviousFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(Localizer2.GetLocalizedName("9576"));
		favorite.SetExcluded(true);
		favorite.ChartSeries = "::Imperv:100-Imperv:::::::";
		favorite.LegendLabels = "::Impervious:Pervious:::::::";
		favorite.Colors = "6710886:3394713:13395507:10053222:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private void AddInflowFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(Localizer2.GetLocalizedName("9577"));
		favorite.SetExcluded(true);
		favorite.ChartSeries = "::TotPrecip:TotalRunon:::::::";
		favorite.LegendLabels = "::Precipitation:Runon:::::::";
		favorite.Colors = "16750899:3394713:13395507:10053222:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private void AddSubareaFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(Localizer2.GetLocalizedName("9578"));
		favorite.SetExcluded(true);
		favorite.ChartSeries = "::100 - Imperv:(100-ZeroImperv)/100*Imperv:ZeroImperv/100*Imperv::::::";
		favorite.LegendLabels = "::Pervious area:Impervious area:Zero impervious area::::::";
		favorite.Colors = "3394713:39423:13209:10053222:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private void AddGroundwaterFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(Localizer2.GetLocalizedName("9579"));
		favorite.SetExcluded(true);
		favorite.ChartSeries = "::GWEvap:GWSeep:GWFlow::::::";
		favorite.LegendLabels = "::GW Evaporation:GW Seepage:GW Outflow::::::";
		favorite.Colors = "16764057:39423:13395507:10053222:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private void AddLandUseFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedName("290")));
		favorite.SetExcluded(true);
		favorite.ChartSeries = "::LU_Commerc:LU_Highway:LU_Open_Go:LU_Residen:::::";
		favorite.LegendLabels = "::Commercial/Institutional:Highway:Open/Golf:Residential:::::";
		favorite.Colors = "10066278:6737100:26316:16751001:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private void AddFlowCapacityFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedName("3504")));
		favorite.SetExcluded(true);
		favorite.ChartSeries = "::CapFlow:1 - CapFlow:::::::";
		favorite.LegendLabels = "::Max/Full Flow:Capacity remaining:::::::";
		favorite.Colors = "26316:10066329:26316:16751001:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private void AddDepthCapacityFavorite()
	{
		ChartFavorite favorite = new ChartFavorite(AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedName("3505")));
		favorite.SetExcluded(true);
		favorite.ChartSeries = "::CapDepth:1 - CapDepth:::::::";
		favorite.LegendLabels = "::Max/Full Depth:1 - CapFlow:::::::";
		favorite.Colors = "16750899:10066329:26316:16751001:3381708:6710784:16750899:13209:";
		Favorites.Add(favorite.Name, favorite);
	}

	private static string GetFavoritesFilePath()
	{
		string text = AppHelpers.GetAppDataDirectory();
		// Appends a separator only when the directory lacks a trailing backslash, so the file name
		// is never doubled up or glued on.
		if (!text.EndsWith("\\"))
		{
			text += "\\";
		}
		return text + "Chart favorites.xml";
	}

	internal static void SaveFavorites()
	{
		// The count includes the excluded defaults, so after a load this passes even when no user
		// favorites exist. In that case the file is rewritten with no favorite elements.
		if (!isInitialized || Favorites == null || Favorites.Count == 0)
		{
			return;
		}

		XmlWriter xmlWriter = null;
		try
		{
			XmlWriterSettings settings = new XmlWriterSettings()
			{
				CloseOutput = true,
				Indent = true
			};
			xmlWriter = XmlWriter.Create(GetFavoritesFilePath(), settings);
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteStartElement("favorites");

			foreach (ChartFavorite fav in Favorites.Values)
			{
				if (!fav.IsExcluded())
				{
					xmlWriter.WriteStartElement("favorite");
					// Attribute names mirror those read by LoadFavorites. A null string value is
					// written as an empty attribute, so it reads back as an empty string.
					xmlWriter.WriteAttributeString("id", fav.Name);
					// The enum name is written so that Enum.Parse in LoadFavorites can read it
					// back.
					xmlWriter.WriteAttributeString("style", fav.ChartStyle.ToString());
					xmlWriter.WriteAttributeString("size", fav.Size.ToString());
					xmlWriter.WriteAttributeString("maxY", fav.MaxY);
					xmlWriter.WriteAttributeString("chart", fav.ChartSeries);
					xmlWriter.WriteAttributeString("legend", fav.LegendLabels);
					xmlWriter.WriteAttributeString("colors", fav.Colors);
					xmlWriter.WriteAttributeString("scenarioMode", fav.ScenarioMode.ToString());
					xmlWriter.WriteAttributeString("scenarioField", fav.ScenarioField);
					xmlWriter.WriteEndElement();
				}
			}

			xmlWriter.WriteStartElement("metadata");

			xmlWriter.WriteStartElement("creator");
			xmlWriter.WriteAttributeString("name", "PCSWMM");
			xmlWriter.WriteAttributeString("version", FormWelcome.GetFileVersion());
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("created");
			xmlWriter.WriteAttributeString("date", DateTime.Now.ToString());
			xmlWriter.WriteEndElement();

			// Closes metadata, then the favorites root.
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndDocument();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			// Runs whether or not the write failed. With CloseOutput set, closing the writer also
			// closes the file.
			AppHelpers.ResetCursor();
			if (xmlWriter != null)
			{
				xmlWriter.Close();
			}
		}
	}
}
