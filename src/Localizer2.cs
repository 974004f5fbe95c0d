using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Provides the language, culture, fonts and localized texts of the application.
/// </summary>
public class Localizer2
{
	private static string passphrase;

	/// <summary>
	/// Registry value that holds the chosen culture.
	/// </summary>
	private const string CultureSettingKey = "Culture String";

	private const string EnglishCultureName = "en-US";
	private const string FrenchCultureName = "fr-FR";
	private const string SpanishCultureName = "es-ES";
	private const string ChineseCultureName = "zh-CN";
	private const string KoreanCultureName = "ko-KR";

	public const int ChineseCodePage = 936;
	public const int KoreanCodePage = 949;

	private static string wordSpacing;
	private static ResourceManager resourceManager;
	private static Languages language;
	private static Font defaultFont;
	private static Font uiFont;
	private static CultureInfo englishCulture;
	private static CultureInfo threadCulture;
	private static string currencySymbol;
	private static CultureInfo systemCulture;

	/// <summary>
	/// Salt used to derive the key and initialization vector.
	/// </summary>
	private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

	/// <summary>
	/// Gets the passphrase used for the localized texts.
	/// </summary>
	public static string GetPassphrase()
	{
		// Lazily set once and then reused by every key derivation.
		if (passphrase == null)
		{
			passphrase = "PASSPHRASE_PLACEHOLDER";
		}
		return passphrase;
	}

	/// <summary>
	/// Gets the date format of the current language.
	/// </summary>
	internal static string GetDateFormat()
	{
		if (GetLanguage() == Languages.Chinese)
		{
			return AppHelpers.DatePattern();
		}
		// Only Chinese uses a pattern from AppHelpers; all other languages share one English-style
		// format.
		return "MMMM d, yyyy";
	}

	/// <summary>
	/// Gets the date and time format of the current language.
	/// </summary>
	internal static string GetDateTimeFormat()
	{
		if (GetLanguage() == Languages.Chinese)
		{
			return AppHelpers.DateTimePattern();
		}
		return "MMM dd, yyyy h:mm tt";
	}

	/// <summary>
	/// Gets the spacing put between words; empty for Chinese and Korean.
	/// </summary>
	public static string GetWordSpacing()
	{
		return wordSpacing;
	}

	public static Languages GetLanguage()
	{
		return language;
	}

	/// <summary>
	/// Whether the current language is Chinese or Korean.
	/// </summary>
	public static bool IsCjkLanguage()
	{
		return language == Languages.Chinese || language == Languages.Korean;
	}

	public static Font GetDefaultFont()
	{
		if (defaultFont == null)
		{
			defaultFont = SystemFonts.DefaultFont;
		}
		return defaultFont;
	}

	/// <summary>
	/// Gets the font for the user interface, falling back to fonts that can show Chinese text.
	/// </summary>
	public static Font GetUiFont()
	{
		if (uiFont == null)
		{
			try
			{
				Font font = GetDefaultFont();
				string defaultName = font.Name;
				// Only when the system default is Microsoft Sans Serif are other fonts tried. GDI+
				// substitutes a missing family silently, so a name equal to the default means the
				// font is not installed and the next one is tried.
				if (defaultName == "Microsoft Sans Serif")
				{
					font = new Font("SimSun", 9f);
					if (font.Name == defaultName)
					{
						font = new Font("KaiTi", 9f);
						if (font.Name == defaultName)
						{
							font = new Font("NSimSun", 9f);
							if (font.Name == defaultName)
							{
								font = new Font("FangSong", 9f);
								if (font.Name == defaultName)
								{
									font = new Font("Arial Unicode MS", 8.25f);
								}
							}
						}
					}
				}
				uiFont = font;
			}
			catch
			{
				uiFont = GetDefaultFont();
			}
		}
		return uiFont;
	}

	public static string GetFontName()
	{
		// OriginalFontName holds the name asked for, which can be empty, so the actual name is the
		// fallback.
		string name = GetUiFont().OriginalFontName;
		if (string.IsNullOrEmpty(name))
		{
			name = GetUiFont().Name;
		}
		return name;
	}

	public static CultureInfo GetEnglishCulture()
	{
		if (englishCulture == null)
		{
			englishCulture = new CultureInfo(EnglishCultureName);
		}
		return englishCulture;
	}

	public static CultureInfo GetThreadCulture()
	{
		if (threadCulture == null)
		{
			threadCulture = Thread.CurrentThread.CurrentCulture;
		}
		return threadCulture;
	}

	public static string GetCurrencySymbol()
	{
		return currencySymbol;
	}

	public static CultureInfo GetSystemCulture()
	{
		return systemCulture;
	}

	/// <summary>
	/// Remembers the currency symbol and culture of the system.
	/// </summary>
	private static void CaptureSystemRegion()
	{
		currencySymbol = RegionInfo.CurrentRegion.ISOCurrencySymbol;
		systemCulture = CultureInfo.CurrentCulture;
	}

	/// <summary>
	/// Chooses the language and culture and opens the resource file of the texts.
	/// </summary>
	public static void Initialize()
	{
		// Runs once; SetLanguage clears resourceManager to force a rerun.
		if (resourceManager != null)
		{
			return;
		}
		CaptureSystemRegion();
		CultureInfo culture;
		string defaultCultureName;
		string[] supportedCultures = new string[] { EnglishCultureName, FrenchCultureName, SpanishCultureName, ChineseCultureName, KoreanCultureName };
		try
		{
			culture = Thread.CurrentThread.CurrentCulture;
			// A Chinese ANSI code page picks Chinese even when the thread culture says otherwise.
			if (Encoding.Default.CodePage == ChineseCodePage)
			{
				defaultCultureName = ChineseCultureName;
			}
			else if (culture.Parent.Name == "fr")
			{
				defaultCultureName = FrenchCultureName;
			}
			else if (culture.Parent.Name == "es")
			{
				defaultCultureName = SpanishCultureName;
			}
			else if (culture.Parent.Name == "zh")
			{
				defaultCultureName = ChineseCultureName;
			}
			else if (culture.Parent.Name == "ko")
			{
				defaultCultureName = KoreanCultureName;
			}
			else
			{
				defaultCultureName = EnglishCultureName;
			}
		}
		catch
		{
			defaultCultureName = EnglishCultureName;
		}

		// A stored choice overrides the detected default; a name outside the five supported
		// cultures falls back to English.
		string cultureName = AppHelpers.ReadRegistryString(null, "General", CultureSettingKey, defaultCultureName);
		try
		{
			bool supported = false;
			foreach (string name in supportedCultures)
			{
				if (name == cultureName)
				{
					supported = true;
					break;
				}
			}
			if (!supported)
			{
				cultureName = EnglishCultureName;
			}
			culture = new CultureInfo(cultureName);
		}
		catch
		{
			culture = new CultureInfo(defaultCultureName);
		}

		if (culture.Name == ChineseCultureName)
		{
			language = Languages.Chinese;
		}
		else if (culture.Name == FrenchCultureName)
		{
			language = Languages.French;
		}
		else if (culture.Name == SpanishCultureName)
		{
			language = Languages.Spanish;
		}
		else if (culture.Name == KoreanCultureName)
		{
			language = Languages.Korean;
		}
		else
		{
			language = Languages.English;
		}

		threadCulture = culture;
		Thread.CurrentThread.CurrentCulture = culture;
		Thread.CurrentThread.CurrentUICulture = culture;
		// The decimal separator is forced to a dot for every language, so numbers format and parse
		// with a dot everywhere in the process.
		if (culture.NumberFormat.NumberDecimalSeparator != ".")
		{
			if (culture.NumberFormat.NumberGroupSeparator == ".")
			{
				culture.NumberFormat.NumberGroupSeparator = culture.NumberFormat.NumberDecimalSeparator;
			}
			culture.NumberFormat.NumberDecimalSeparator = ".";
		}

		string folder = Path.GetDirectoryName(Application.ExecutablePath);
		// Texts come from a "resource" file beside the executable, not from embedded resources.
		resourceManager = ResourceManager.CreateFileBasedResourceManager("resource", folder, null);
		if (IsCjkLanguage())
		{
			wordSpacing = string.Empty;
		}
		else
		{
			wordSpacing = " ";
		}
		DefaultPythonInterpreter.WriteLocaleSettings();
	}

	public static string ToTitleCase(string text)
	{
		return GetThreadCulture().TextInfo.ToTitleCase(text);
	}

	/// <summary>
	/// Gets the localized text stored under the given key, or an empty string.
	/// </summary>
	public static string GetLocalizedString(string key)
	{
		try
		{
			if (resourceManager == null)
			{
				Initialize();
			}
			// Each stored text is base64 of encrypted UTF-16 bytes; any failure, including a
			// missing key, returns an empty string.
			return DecryptWithPassphrase(resourceManager.GetString(key), GetPassphrase());
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
			return string.Empty;
		}
	}

	/// <summary>
	/// Gets the localized text stored under the given key, or the key itself when no text can be
	/// had; for texts that serve as a name, a key or a compared state rather than a caption.
	/// </summary>
	public static string GetLocalizedName(string key)
	{
		string text = GetLocalizedString(key);
		return string.IsNullOrEmpty(text) ? key : text;
	}

	internal static byte[] EncryptBytes(byte[] data)
	{
		// Key and IV come from the same derivation in order, 32 bytes then 16, so encrypt and
		// decrypt must keep that order to match.
		PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(GetPassphrase(), Salt);
		return EncryptBytesWithKey(data, deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
	}

	internal static byte[] DecryptBytes(byte[] data)
	{
		PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(GetPassphrase(), Salt);
		return DecryptBytesWithKey(data, deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
	}

	internal static string DecryptString(string base64Text)
	{
		return DecryptToString(Convert.FromBase64String(base64Text), GetPassphrase());
	}

	private static string DecryptWithPassphrase(string base64Text, string password)
	{
		return DecryptToString(Convert.FromBase64String(base64Text), password);
	}

	private static string DecryptToString(byte[] data, string password)
	{
		PasswordDeriveBytes deriveBytes = new PasswordDeriveBytes(password, Salt);
		byte[] decrypted = DecryptBytesWithKey(data, deriveBytes.GetBytes(32), deriveBytes.GetBytes(16));
		return Encoding.Unicode.GetString(decrypted);
	}

	private static byte[] DecryptBytesWithKey(byte[] data, byte[] key, byte[] iv)
	{
		MemoryStream output = new MemoryStream();
		Rijndael rijndael = Rijndael.Create();
		rijndael.Key = key;
		rijndael.IV = iv;
		CryptoStream cryptoStream = new CryptoStream(output, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(data, 0, data.Length);
		cryptoStream.Close();
		return output.ToArray();
	}

	/// <summary>
	/// Gets the culture name of the current language.
	/// </summary>
	public static string GetCultureName()
	{
		string name;
		switch (language)
		{
			case Languages.French:
				name = FrenchCultureName;
				break;
			case Languages.Spanish:
				name = SpanishCultureName;
				break;
			case Languages.Chinese:
				name = ChineseCultureName;
				break;
			case Languages.Korean:
				name = KoreanCultureName;
				break;
			default:
				name = EnglishCultureName;
				break;
		}
		return name;
	}

	/// <summary>
	/// Switches to the given language, stores it and reloads the texts.
	/// </summary>
	public static void SetLanguage(Languages newLanguage)
	{
		language = newLanguage;
		// The choice is stored before reloading so Initialize reads it back from the registry.
		SaveCultureName(GetCultureName());
		resourceManager = null;
		Initialize();
		// Cached texts elsewhere are reloaded so they pick up the new language.
		AppConstants.LoadStrings();
		KeyStore.InitializeKeys();
		FormMessage.InitializeTexts();
	}

	private static void SaveCultureName(string cultureName)
	{
		AppHelpers.WriteRegistryString(null, "General", CultureSettingKey, cultureName);
	}

	internal static byte[] EncryptBytesWithKey(byte[] data, byte[] key, byte[] iv)
	{
		MemoryStream output = new MemoryStream();
		Rijndael rijndael = Rijndael.Create();
		rijndael.Key = key;
		rijndael.IV = iv;
		CryptoStream cryptoStream = new CryptoStream(output, rijndael.CreateEncryptor(), CryptoStreamMode.Write);
		cryptoStream.Write(data, 0, data.Length);
		cryptoStream.Close();
		return output.ToArray();
	}

	public enum Languages
	{
		English = 0,
		French = 1,
		Spanish = 2,
		Chinese = 3,
		Korean = 4
	}
}
