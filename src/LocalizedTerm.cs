/*
 * Translates fixed result-variable labels into the current interface language, for four languages.
 * Translate picks one of five term tables based on the menu category and whether the EPANET engine
 * is active. Each table is built as a static array the first time it is used. TranslateWith tries
 * the terms in array order and uses the first one that matches, and that term returns its word for
 * the current language. Text that matches nothing, an unknown category, or an unsupported language
 * gives back the input unchanged.
 */
using System;
using PCSWMM;

class LocalizedTerm
{
	/// <summary>
	/// Each table stays null until its *Terms2 accessor first builds it, and is then reused for
	/// every later call.
	/// </summary>
	private static LocalizedTerm[] hydrologyTerms;
	private static LocalizedTerm[] nodeTerms;
	private static LocalizedTerm[] hydraulicTerms;
	private static LocalizedTerm[] demandTerms;
	private static LocalizedTerm[] qualityTerms;
	private const int LanguageCount = 4;
    /// <summary>
    /// The term in English, French, Spanish and Chinese, in that order
    /// </summary>
	private string[] words;
    /// <summary>
    /// true if the whole text must equal one of the words; false if the text only has to start with one
    /// </summary>
	internal bool ExactMatch;
   
	/// <summary>
	/// The category is compared against the three menu labels with ordinal string equality.
	/// </summary>
	internal static string Translate(string category, string text)
	{
		FormMain formMain = AppContext.MainForm;
		if (category == AppConstants.PrintMenuTitle)
		{
			if (formMain.IsEpanetEngine())
			{
				return TranslateQuality(text);
			}
			return TranslateHydraulics(text);
		}
		if (category == AppConstants.SaveMenuLabel)
		{
			if (formMain.IsEpanetEngine())
			{
				return TranslateDemands(text);
			}
			return TranslateNodes(text);
		}
		if (category == AppConstants.OpenMenuLabel)
		{
			return TranslateHydrology(text);
		}
		return text;
	}

	internal static LocalizedTerm[] HydrologyTerms2()
	{
		if (hydrologyTerms == null)
		{
			InitHydrologyTerms();
		}
		return hydrologyTerms;
	}

	private static void InitHydrologyTerms()
	{
		// The array index, not the order of the statements, decides which term is tried first;
		// Rainfall at index 0 is tried before all the others.
		hydrologyTerms = new LocalizedTerm[9];
		hydrologyTerms[2] = new LocalizedTerm("Evaporation", "Évaporation", "Evaporación", "蒸发");
		hydrologyTerms[7] = new LocalizedTerm("Groundwater elevation", "Cote eau souterraine", "Cota de agua subterránea", "地下水标高");
		hydrologyTerms[6] = new LocalizedTerm("Groundwater outflow", "Débit sortant eau souterraine", "Caudal saliente de agua subterránea", "地下水出流");
		hydrologyTerms[3] = new LocalizedTerm("Infiltration", "Infiltration", "Infiltración", "下渗");
		hydrologyTerms[4] = new LocalizedTerm("Losses", "Pertes", "Pérdidas", "损失");
		hydrologyTerms[0] = new LocalizedTerm("Rainfall", "Précipitation", "Precipitación", "降雨");
		hydrologyTerms[5] = new LocalizedTerm("Runoff", "Ruissellement", "Flujo", "汇流");
		hydrologyTerms[1] = new LocalizedTerm("Snow depth", "Hauteur neige", "Profundidad de nieve", "积雪深度");
		// The Spanish word here is the English text, so in Spanish "Soil moisture" comes back
		// unchanged.
		hydrologyTerms[8] = new LocalizedTerm("Soil moisture", "Humidité du sol", "Soil moisture", "土壤湿度");
	}

	internal static string TranslateHydrology(string text)
	{
		return TranslateWith(HydrologyTerms2(), text);
	}

    /// <summary>
    /// Translates the text with the first of the given terms that matches it; returns the text unchanged if none does
    /// </summary>
	private static string TranslateWith(LocalizedTerm[] terms, string text)
	{
		// Any exception raised while matching or translating is swallowed and the input is
		// returned unchanged. For example, a null text reaching StartsWith in a prefix term throws
		// and is caught here.
		try
		{
			foreach (LocalizedTerm term in terms)
			{
				if (term.Matches(text))
				{
					return term.TranslateText(text);
				}
			}
		}
		catch
		{
		}
		return text;
	}
	
	internal static LocalizedTerm[] NodeTerms2()
	{
		if (nodeTerms == null)
		{
			InitNodeTerms();
		}
		return nodeTerms;
	}

	private static void InitNodeTerms()
	{
		nodeTerms = new LocalizedTerm[7];
		// The French word is empty. In exact mode, an empty word matches only an empty text, and
		// in French this term translates to an empty string.
		nodeTerms[0] = new LocalizedTerm("Height", "", "Altura", "高度");
		nodeTerms[1] = new LocalizedTerm("Depth", "Hauteur", "Profundidad", "深度");
		nodeTerms[2] = new LocalizedTerm("Head", "Charge", "Cabeza", "水头");
		nodeTerms[3] = new LocalizedTerm("Volume", "Volume", "Volumen", "体积");
		nodeTerms[4] = new LocalizedTerm("Lateral inflow", "Débit latéral entrant", "Caudal lateral entrante", "横向入流");
		nodeTerms[5] = new LocalizedTerm("Total inflow", "Débit entrant total", "Caudal entrante total", "总入流");
		nodeTerms[6] = new LocalizedTerm("Flooding", "Débordement", "Desbordamiento", "洪水");
	}

	internal static string TranslateNodes(string text)
	{
		return TranslateWith(NodeTerms2(), text);
	}

	internal static LocalizedTerm[] HydraulicTerms2()
	{
		if (hydraulicTerms == null)
		{
			InitHydraulicTerms();
		}
		return hydraulicTerms;
	}

	private static void InitHydraulicTerms()
	{
		hydraulicTerms = new LocalizedTerm[6];
		hydraulicTerms[0] = new LocalizedTerm("Flow", "Débit", "Caudal", "流量");
		hydraulicTerms[1] = new LocalizedTerm("Depth", "Hauteur", "Profundidad", "深度");
		hydraulicTerms[2] = new LocalizedTerm("Velocity", "Vitesse", "Velocidad", "速度");
		hydraulicTerms[3] = new LocalizedTerm("Volume", "Volume", "Volumen", "体积");
		hydraulicTerms[4] = new LocalizedTerm("Froude number", "Nombre de Froude", "Número Froude", "弗劳德数");
		hydraulicTerms[5] = new LocalizedTerm("Capacity", "Capacité", "Capacidad", "容量");
	}

	internal static string TranslateHydraulics(string text)
	{
		return TranslateWith(HydraulicTerms2(), text);
	}

	internal static LocalizedTerm[] DemandTerms2()
	{
		if (demandTerms == null)
		{
			InitDemandTerms();
		}
		return demandTerms;
	}

	private static void InitDemandTerms()
	{
		demandTerms = new LocalizedTerm[6];
		demandTerms[0] = new LocalizedTerm("Demand", "Demande", "", "用水量");
		demandTerms[1] = new LocalizedTerm("Head", "Charge", "Cabeza", "水头");
		demandTerms[2] = new LocalizedTerm("Pressure", "Pression", "", "压力");
		demandTerms[3] = new LocalizedTerm("Quality", "Qualité", "Calidad", "水质");
		demandTerms[4] = new LocalizedTerm("Age", "Age", "", "年龄");
		// The word has a trailing space and the term uses prefix mode, so "Trace Chlorine" matches
		// and only the "Trace " prefix is translated.
		demandTerms[5] = new LocalizedTerm("Trace ", "Trace ", "", "跟踪");
		demandTerms[5].ExactMatch = false;
	}

	internal static string TranslateDemands(string text)
	{
		return TranslateWith(DemandTerms2(), text);
	}

	internal static LocalizedTerm[] QualityTerms2()
	{
		if (qualityTerms == null)
		{
			InitQualityTerms();
		}
		return qualityTerms;
	}

	private static void InitQualityTerms()
	{
		qualityTerms = new LocalizedTerm[10];
		qualityTerms[0] = new LocalizedTerm("Flow", "Débit", "Caudal", "流量");
		qualityTerms[1] = new LocalizedTerm("Velocity", "Vitesse", "Velocidad", "速度");
		qualityTerms[2] = new LocalizedTerm("Unit Headloss", "Unité Pertes de charges", "", "单位水头损失");
		qualityTerms[3] = new LocalizedTerm("Status", "Statut", "Estatus", "状况");
		qualityTerms[4] = new LocalizedTerm("Setting", "Paramétrage", "Parametraje", "设置");
		qualityTerms[5] = new LocalizedTerm("Reaction Rate", "Taux de réaction", "", "反应速率");
		qualityTerms[6] = new LocalizedTerm("Friction Factor", "Facteur de Friction", "", "摩擦系数");
		qualityTerms[7] = new LocalizedTerm("Quality", "Qualité", "Calidad", "水质");
		qualityTerms[8] = new LocalizedTerm("Age", "Age", "", "年龄");
		qualityTerms[9] = new LocalizedTerm("Trace ", "Trace ", "", "跟踪");
		qualityTerms[9].ExactMatch = false;
	}

	internal static string TranslateQuality(string text)
	{
		return TranslateWith(QualityTerms2(), text);
	}

    /// <summary>
    /// Creates a term from its words in English, French, Spanish and Chinese order.
    /// </summary>
	private LocalizedTerm(params string[] words)
	{
		if (words == null || words.Length != 4)
		{
			new System.Exception("Invalid words.");
		}
		// The array is stored as passed. Its position order must match the language indexes used
		// by TranslateText, and each term starts in exact mode.
		this.words = words;
		ExactMatch = true;
	}

    /// <summary>
    /// Returns true if the text equals one of the words (ignoring case) or, when ExactMatch is false, starts with one of them
    /// </summary>
	private bool Matches(string text)
	{
		// All four words are tried, so a label in any language matches. In exact mode the
		// comparison ignores case, so "VELOCITY" matches "Velocity".
		for (int e = 0; e < words.Length; e++)
		{
			if (ExactMatch)
			{
				if (words[e].Equals(text, System.StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				continue;
			}
			if (text.StartsWith(words[e], System.StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Gets the text in the current language, so that:
    /// "Flow" -> "Débit" if in French.    
    /// </summary>
	private string TranslateText(string text)
	{
		// Maps the interface language to a word index: English 0, French 1, Spanish 2, Chinese 3.
		// Any other language leaves -1, and the text is returned unchanged.
		int e = -1;
		switch (Localizer2.GetLanguage())
		{
            case Localizer2.Languages.Spanish:
                e = 2;
                break;
            case Localizer2.Languages.English:
                e = 0;
                break;
            case Localizer2.Languages.French:
                e = 1;
                break;
            case Localizer2.Languages.Chinese:
                e = 3;
                break;			
		}
		if (e >= 0 && e < words.Length)
		{
			// In exact mode, the target word is returned whichever language matched, so in French
			// "depth" becomes "Hauteur".
			if (ExactMatch)
			{
				return words[e];
			}
			int y = 0;
			for (; y < words.Length; y++)
			{
				// Empty words are skipped because String.Replace throws on an empty search string.
				// In Chinese, "Trace Chlorine" matches "Trace " and becomes "跟踪Chlorine".
				if (!string.IsNullOrEmpty(words[y]) && text.StartsWith(words[y], System.StringComparison.OrdinalIgnoreCase))
				{
					text = text.Replace(words[y], words[e]);
					return text;
				}
			}
			return text;
		}
		return text;
	}
}
