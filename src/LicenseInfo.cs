using System;
using System.IO;
using System.Xml;

/// <summary>
/// The licence held on this computer: who it is for, its number and the activation code that the
/// activation server issued for this installation. It is kept in an XML file that
/// LicenseXmlParser reads back.
/// </summary>
public class LicenseInfo
{
	internal string country;

	private string userName;

	private string companyName;

	private string firstName;

	private string lastName;

	private string licenseNumber;

	private string activationCode;

	private string secondaryKey;

	private string lastUsedHash;

	private DateTime registrationDate;

	private DateTime lastUsedDate;

	internal static string GetLicenseFilePath()
	{
		return Path.Combine(AppHelpers.GetAppDataDirectory(), "pcswmm license.xml");
	}

	public void LoadLicenseFile()
	{
		string path = GetLicenseFilePath();
		if (!File.Exists(path))
		{
			return;
		}
		LicenseInfo stored = LicenseXmlParser.ParseLicense(path);
		country = stored.country;
		userName = stored.userName;
		companyName = stored.companyName;
		firstName = stored.firstName;
		lastName = stored.lastName;
		licenseNumber = stored.licenseNumber;
		activationCode = stored.activationCode;
		secondaryKey = stored.secondaryKey;
		lastUsedHash = stored.lastUsedHash;
		registrationDate = stored.registrationDate;
		lastUsedDate = stored.lastUsedDate;
	}

	public void SaveLicenseFile()
	{
		string path = GetLicenseFilePath();
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		using (XmlWriter writer = XmlWriter.Create(path, settings))
		{
			writer.WriteStartElement("license");
			writer.WriteElementString("licenseversion", "1");
			writer.WriteElementString("programname", GetProgramName());
			writer.WriteElementString("programversion", GetProgramVersion());
			writer.WriteElementString("username", userName ?? "");
			writer.WriteElementString("companyname", companyName ?? "");
			writer.WriteElementString("firstname", firstName ?? "");
			writer.WriteElementString("lastname", lastName ?? "");
			writer.WriteElementString("registrationdate", XmlConvert.ToString(registrationDate, XmlDateTimeSerializationMode.Utc));
			writer.WriteElementString("lastused", XmlConvert.ToString(lastUsedDate, XmlDateTimeSerializationMode.Utc));
			writer.WriteElementString("lastusedhash", lastUsedHash ?? "");
			writer.WriteElementString("installationcode", GetInstallationCode());
			writer.WriteElementString("activationcode", activationCode ?? "");
			writer.WriteElementString("licensenumber", licenseNumber ?? "");
			writer.WriteElementString("country", country ?? "");
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Keeps the user's details where the welcome page and the main window read them.
	/// </summary>
	public void SaveToRegistry()
	{
		AppHelpers.WriteRegistryObject(null, "General", "Email", userName ?? "");
		AppHelpers.WriteRegistryObject(null, "General", "License Number", licenseNumber ?? "");
		AppHelpers.WriteRegistryObject(null, "General", "First Name", firstName ?? "");
		AppHelpers.WriteRegistryObject(null, "General", "Last Name", lastName ?? "");
	}

	/// <summary>
	/// Drops the activation after the server reported this installation deactivated.
	/// </summary>
	public void method_40()
	{
		activationCode = null;
		SaveLicenseFile();
	}

	/// <summary>
	/// The licence line of a report's cover page.
	/// </summary>
	public string method_13()
	{
		return string.IsNullOrEmpty(companyName) ? userName : companyName;
	}

	/// <summary>
	/// Identifies this licence and installation to the support pages.
	/// </summary>
	public string BuildSupportInfo(bool pythonReady)
	{
		return string.Join("|", userName, licenseNumber, GetInstallationCode(), GetProgramVersion(), pythonReady ? "1" : "0");
	}

	/// <summary>
	/// A code of this computer, sent with an activation request; the activation code is issued for it.
	/// </summary>
	public string GetInstallationCode()
	{
		string hash = LicenseValidator.ComputeMd5Hex(Environment.MachineName.ToUpperInvariant() + "|" + Environment.ProcessorCount).ToUpperInvariant();
		return hash.Substring(0, 4) + "-" + hash.Substring(4, 4) + "-" + hash.Substring(8, 4);
	}

	public bool IsUnitedStates()
	{
		return country != null && (country.Trim().Equals("US", StringComparison.OrdinalIgnoreCase) || country.Trim().Equals("USA", StringComparison.OrdinalIgnoreCase) || country.Trim().Equals("United States", StringComparison.OrdinalIgnoreCase));
	}

	public string GetProgramName()
	{
		return System.Windows.Forms.Application.ProductName;
	}

	public string GetProgramVersion()
	{
		return secondaryKey ?? PCSWMM.FormWelcome.GetFileVersion();
	}

	/// <summary>The program version the licence was stored for.</summary>
	public string GetVersion()
	{
		return secondaryKey;
	}

	public string GetUserName()
	{
		return userName;
	}

	public void SetUserName(string value)
	{
		userName = value;
	}

	public string GetCompanyName()
	{
		return companyName;
	}

	public void SetCompanyName(string value)
	{
		companyName = value;
	}

	public string GetFirstName()
	{
		return firstName;
	}

	public void SetFirstName(string value)
	{
		firstName = value;
	}

	public string GetLastName()
	{
		return lastName;
	}

	public void SetLastName(string value)
	{
		lastName = value;
	}

	public string GetLicenseNumber()
	{
		return licenseNumber;
	}

	public void SetLicenseNumber(string value)
	{
		licenseNumber = value;
	}

	public string GetActivationCode()
	{
		return activationCode;
	}

	public void SetActivationCode(string value)
	{
		activationCode = value;
	}

	public void SetSecondaryKey(string value)
	{
		secondaryKey = value;
	}

	public void SetRegistrationDate(DateTime value)
	{
		registrationDate = value;
	}

	public void SetLastUsedDate(DateTime value)
	{
		lastUsedDate = value;
	}

	public void SetLastUsedHash(string value)
	{
		lastUsedHash = value;
	}
}
