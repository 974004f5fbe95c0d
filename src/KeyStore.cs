/*
 * Holds four strings looked up by id through Localizer2, filled on first use of the type;
 * InitializeKeys can be called again to reload them.
 */
using System.Windows.Forms;
using TatukGIS.NDK;

public class KeyStore
{
    static KeyStore()
    {
        // Runs once before any field of this type is first read.
        KeyStore.InitializeKeys();
    }

    public static void InitializeKeys()
    {
        KeyStore.FirstKey = Localizer2.GetLocalizedString("8315");
        KeyStore.SecondKey = Localizer2.GetLocalizedString("6347");
        KeyStore.ThirdKey = Localizer2.GetLocalizedString("8316");
        KeyStore.FourthKey = Localizer2.GetLocalizedString("1924");
    }

    public static string FirstKey;

    public static string SecondKey;

    public static string ThirdKey;

    public static string FourthKey;
}
