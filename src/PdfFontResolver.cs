using System;
using System.IO;
using PdfSharp.Fonts;

/// <summary>
/// Font resolver for the report fonts of PdfReportBuilder (Verdana, and KaiTi for Chinese), since
/// the PDFsharp 6 Core build finds no fonts by itself. Under Windows the faces are read from the
/// Windows fonts folder; elsewhere every family is drawn with DejaVu Sans from the Debian package
/// fonts-dejavu-core.
/// </summary>
internal class PdfFontResolver : IFontResolver
{
    private const string DejaVuFolder = "/usr/share/fonts/truetype/dejavu";

    internal static void Register()
    {
        if (GlobalFontSettings.FontResolver == null)
        {
            GlobalFontSettings.FontResolver = new PdfFontResolver();
        }
    }

    /// <summary>
    /// The face name is the path of the font file.
    /// </summary>
    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            // fonts-dejavu-core has no italic faces, so italic is simulated.
            return new FontResolverInfo(Path.Combine(DejaVuFolder, bold ? "DejaVuSans-Bold.ttf" : "DejaVuSans.ttf"), false, italic);
        }
        string fontsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        if (familyName == "KaiTi")
        {
            // KaiTi has a single face, so bold and italic are simulated.
            return new FontResolverInfo(Path.Combine(fontsFolder, "simkai.ttf"), bold, italic);
        }
        return new FontResolverInfo(Path.Combine(fontsFolder, "verdana" + (bold ? (italic ? "z" : "b") : (italic ? "i" : "")) + ".ttf"));
    }

    public byte[] GetFont(string faceName)
    {
        return File.ReadAllBytes(faceName);
    }
}
