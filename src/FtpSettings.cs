/*
 * Holds the FTP connection details for a report and turns them into the values the FTP client
 * needs. GetPort and GetSslMode both derive from Encryption, and Validate checks the required
 * fields and tells the user when one is missing. The password is converted through StringEncryptor
 * with the application passphrase.
 */
using PCSWMM.Enums;
using Rebex.Net;
using System.Windows.Forms;

public class FtpSettings
{
	internal string Host;

	internal string Port;

	internal string RemotePath;

	internal string UserName;

	internal string EncryptedPassword;

	internal FTPEncrypt Encryption;

	internal string GetPassword()
	{
		return StringEncryptor.EncryptString(EncryptedPassword, Localizer2.GetPassphrase());
	}

	/// <summary>
	/// A value that cannot be converted is ignored, and the stored password keeps its previous
	/// value.
	/// </summary>
	internal void SetPassword(string value)
	{
		try
		{
			EncryptedPassword = StringEncryptor.DecryptString(value, Localizer2.GetPassphrase());
		}
		catch
		{
		}
	}

	internal bool Validate()
	{
		if (!string.IsNullOrEmpty(Host) && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(EncryptedPassword))
		{
			return true;
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4830"), AppHelpers.StripUnitSuffix(Localizer2.GetLocalizedString("7378"))), MessageBoxIcon.Hand);
		return false;
	}

	internal int GetPort()
	{
		// An empty port falls back to 990 for implicit encryption and 21 otherwise; a non-numeric
		// entry yields zero.
		if (string.IsNullOrEmpty(Port))
		{
			if (Encryption != FTPEncrypt.Implicit)
			{
				return 21;
			}
			return 990;
		}
		return AppHelpers.ToIntOrZero(Port);
	}

	internal Rebex.Net.SslMode GetSslMode()
	{
		// Any Encryption value other than Implicit or Explicit maps to no TLS.
		Rebex.Net.SslMode result = Rebex.Net.SslMode.None;
		switch (Encryption)
		{
		case FTPEncrypt.Implicit:
			result = Rebex.Net.SslMode.Implicit;
			break;
		case FTPEncrypt.Explicit:
			result = Rebex.Net.SslMode.Explicit;
			break;
		}
		return result;
	}
}
