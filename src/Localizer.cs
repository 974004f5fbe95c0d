/*
 * Maps English interface text back to a resource key and returns that key's localized string. The
 * first Translate call under a non-default language creates the single instance. Its constructor
 * starts a background thread that opens the file-based resource set named "resource" beside the
 * executable, reads each key in two numeric ranges through Localizer2.DecryptString and builds a
 * case-insensitive text-to-key dictionary. GetTranslation waits for that load, then looks the text
 * up under a lock shared with the loader. When no key or no localized string is found, it returns
 * the input text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

internal class Localizer
{
    /// <summary>
    /// Loop bounds are exclusive, so keys 1 to 10982 and 20000 to 20035 are read.
    /// </summary>
    private const int FirstRangeEnd = 10983;
    private const int SecondRangeStart = 20000;
    private const int SecondRangeEnd = 20036;

    /// <summary>
    /// Created lazily by Translate; under the default language no instance and no loader thread
    /// exist.
    /// </summary>
    private static Localizer instance;
    private ResourceManager resourceManager;
    private Thread renderThread;
    private CultureInfo culture;
    private Dictionary<string, string> keysByText;
    private readonly object keysLock = new object();
    /// <summary>
    /// Set by the loader when it finishes, or by GetTranslation after it stops waiting.
    /// </summary>
    private bool isLoaded;

    private Localizer()
    {
        renderThread = new Thread(new ThreadStart(LoadInBackground));
        renderThread.IsBackground = true;
        CultureInfo english = new CultureInfo("en-US");
        renderThread.CurrentCulture = english;
        renderThread.Start();
    }

    private void LoadDictionary()
    {
        // Ignoring case means "Open" and "open" share one entry.
        keysByText = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string text, key;
        for (int i = 1; i < FirstRangeEnd; i++)
        {
            key = i.ToString();
            text = ReadResource(key);
            AddEntry(text, key);
        }
        for (int i = SecondRangeStart; i < SecondRangeEnd; i++)
        {
            key = i.ToString();
            text = ReadResource(key);
            AddEntry(text, key);
        }
        isLoaded = true;
    }

    private string ReadResource(string key)
    {
        try
        {
            return Localizer2.DecryptString(resourceManager.GetString(key, culture));
        }
        catch (Exception ex)
        {
            // A failed read logs the message and yields an empty string, which AddEntry skips.
            Console.Write(ex.Message);
            return string.Empty;
        }
    }

    internal static string Translate(string text)
    {
        if (Localizer2.GetLanguage() == default)
        {
            return text;
        }
        if (instance == null)
        {
            instance = new Localizer();
        }
        bool found;
        // The found flag is discarded, so untranslated text comes back unchanged.
        return instance.GetTranslation(text, out found);
    }

    internal string GetTranslation(string text, out bool found)
    {
        // Polls once a second. After the eleventh sleep it marks loading done, so later calls stop
        // waiting, and lookups then use whatever the dictionary holds at that point.
        int waited = 0;
        while (!isLoaded)
        {
            waited++;
            Thread.Sleep(1000);
            if (waited > 10)
            {
                isLoaded = true;
                break;
            }
        }
        string result = text;
        found = false;
        string key = null;
        bool known;
        // The loader may not have made the dictionary yet, or may still be adding to it.
        lock (keysLock)
        {
            known = !string.IsNullOrEmpty(text) && keysByText != null && keysByText.TryGetValue(text, out key);
        }
        if (known)
        {
            string translated = Localizer2.GetLocalizedString(key);
            if (!string.IsNullOrEmpty(translated))
            {
                found = true;
                result = translated;
            }
        }
        return result;
    }

    private void LoadInBackground()
    {
        string folder = Application.ExecutablePath;
        folder = Path.GetDirectoryName(folder);
        string cultureName = "en-US";
        // Resource strings are read for en-US, giving the English text that the dictionary is
        // keyed by.
        culture = new CultureInfo(cultureName);
        renderThread.CurrentCulture = culture;
        // Looks for the resource files named from "resource" in the executable's folder.
        resourceManager = ResourceManager.CreateFileBasedResourceManager("resource", folder, null);
        LoadDictionary();
    }

    private void AddEntry(string text, string key)
    {
        if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(key))
        {
            lock (keysLock)
            {
                // When two keys share the same text, the first one read is kept, which is the
                // lowest number.
                if (keysByText.ContainsKey(text))
                {
                    return;
                }
                keysByText.Add(text, key);
            }
        }
    }
}
