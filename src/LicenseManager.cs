using System;
using System.IO;

/// <summary>
/// Decides whether the program may run: a licence must be stored on this computer, and its
/// activation code must have been issued for this installation, licence number and user and not
/// have expired. Activation codes come only from the activation server (SoftwareActivator).
/// </summary>
public class LicenseManager : LicenseValidator
{
	private static LicenseManager instance;

	private string lastError;

	/// <summary>The licence that passed the last check; null until one does.</summary>
	internal static LicenseInfo CurrentLicense { get; private set; }

	public static LicenseManager GetInstance()
	{
		if (instance == null)
		{
			instance = new LicenseManager();
		}
		return instance;
	}

	public string GetLastError()
	{
		return lastError;
	}

	/// <summary>
	/// Reads the stored licence; null, with the reason in GetLastError, when there is none.
	/// </summary>
	public LicenseInfo LoadLicense()
	{
		lastError = null;
		if (!File.Exists(LicenseInfo.GetLicenseFilePath()))
		{
			lastError = "No licence is activated on this computer.";
			return null;
		}
		try
		{
			LicenseInfo license = new LicenseInfo();
			license.LoadLicenseFile();
			return license;
		}
		catch (Exception ex)
		{
			lastError = ex.Message;
			return null;
		}
	}

	/// <summary>
	/// True when the stored licence is activated for this installation; showMessage tells the
	/// caller to show GetLastError before offering activation.
	/// </summary>
	public bool CanRun(out bool showMessage)
	{
		showMessage = true;
		LicenseInfo license = LoadLicense();
		if (license == null || !TryActivate(license))
		{
			return false;
		}
		CurrentLicense = license;
		showMessage = false;
		return true;
	}

	/// <summary>
	/// Checks an activation code that the server has just issued and, when it holds, stores the licence.
	/// </summary>
	public bool ActivateSoftware(LicenseInfo license)
	{
		if (!TryActivate(license))
		{
			return false;
		}
		LicenseXmlParser.ActivateLicense(license);
		CurrentLicense = license;
		return true;
	}

	/// <summary>
	/// The activation code has seven hex parts: the first holds a check of the installation code,
	/// the second a check of the licence number and user, the third the expiry day counted from
	/// the Unix epoch.
	/// </summary>
	public bool TryActivate(LicenseInfo license)
	{
		lastError = null;
		try
		{
			if (license == null || string.IsNullOrEmpty(license.GetActivationCode()))
			{
				lastError = "The licence has no activation code.";
				return false;
			}
			string[] parts = SplitLicenseKey(license.GetActivationCode().Trim());
			foreach (BitLocation location in bitLocations)
			{
				ApplyBitLocation(location, ref parts);
			}
			if (ParseHexUInt32(parts[0]) != ComputeCrc16(license.GetInstallationCode(), 0)
				|| ParseHexUInt32(parts[1]) != ComputeCrc16(license.GetLicenseNumber() + license.GetUserName(), ComputeCrc16(license.GetInstallationCode(), 0)))
			{
				lastError = "The activation code was not issued for this installation.";
				return false;
			}
			return CheckExpiry(license);
		}
		catch (Exception ex)
		{
			lastError = ex.Message;
			return false;
		}
	}

	public bool CheckExpiry(LicenseInfo license)
	{
		string[] parts = SplitLicenseKey(license.GetActivationCode().Trim());
		DateTime expiry = unixEpoch.AddDays(ParseHexInt64(parts[2]));
		if (DateTime.UtcNow > expiry)
		{
			lastError = string.Format("The licence expired on {0:d}.", expiry);
			return false;
		}
		return true;
	}
}
