using System.Windows.Forms;

/// <summary>
/// The licence's feature restrictions that the main window hands out (GetKeyManager, GetAccessGuard,
/// GetLicense): a feature is blocked while no licence has passed LicenseManager's check, and the
/// premium option counts as not purchased unless it was bought.
/// </summary>
internal class LicenseRestrictions
{
	/// <summary>Whether the premium option was purchased; nothing in the program sets it.</summary>
	internal static bool PremiumPurchased;

	internal bool IsPremiumAccellerated()
	{
		return !PremiumPurchased;
	}

	internal void AskToPurchsePremium()
	{
		FormMessage.ShowTextWithIcon("This feature needs the premium option, which is not purchased.", MessageBoxIcon.Asterisk);
	}

	internal bool IsBlocked()
	{
		return LicenseManager.CurrentLicense == null;
	}

	internal void ShowBlockedMessage()
	{
		FormMessage.ShowTextWithIcon(LicenseManager.GetInstance().GetLastError() ?? "This feature needs an activated licence.", MessageBoxIcon.Hand);
	}

	internal bool IsRestricted()
	{
		return IsBlocked();
	}

	internal void ShowRestrictionMessage()
	{
		ShowBlockedMessage();
	}
}
