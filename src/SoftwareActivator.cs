/*
 * Handles license activation for the application. It checks an email and a six-character key and
 * stores them on a LicenseInfo. It then either asks LicenseManager to activate or posts a
 * hand-built SOAP XML request to an activation web service. The online path fills one
 * ActivationContext and passes it by reference through BuildSoapRequest, SendRequest and
 * ReadResponse, in that order. ReadResponse copies the returned names, activation code, error code
 * and message onto the license and this object. Callers read Message, ErrorCode, IsActivated and
 * IsDeactivated after each call.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.Win32;
using PCSWMM;

internal class SoftwareActivator
{
	/// <summary>
	/// Per-call state for one online request. Because it is a struct, every helper takes it by ref;
	/// without ref, the request, response and stream set in SendRequest would be lost before
	/// ReadResponse runs.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct ActivationContext
	{
		public SoftwareActivator Owner;

		public string InstallationCode;

		public bool IsDeactivate;

		/// <summary>
		/// Reused scratch value: SendRequest first sets it to the endpoint URL, then ReadResponse
		/// overwrites it with the text of several response elements.
		/// </summary>
		public string ResponseValue;

		public HttpWebRequest Request;

		public byte[] RequestBytes;

		public HttpWebResponse Response;

		public Stream ResponseStream;
	}

	/// <summary>
	/// ActivateOnline sets ErrorCode to this when a deactivation attempt throws.
	/// </summary>
	internal const int DeactivationFailedCode = -999;

	internal const int InvalidLicenseCode = 800;

	internal const int InvalidEmailCode = 801;

	internal const string PlaceholderText = "Set to something better!";

	internal const string RegistryKeyPath = "Software\\PCSWMM.NET\\General";

	internal string ActivationUrl;

	/// <summary>
	/// Zero means no error. ActivateLicense sets it to 800 or 801, and ReadResponse sets it from
	/// the server's activationerrorcode element.
	/// </summary>
	public int ErrorCode;

	internal string VersionHash { get; private set; }

	public string Message { get; internal set; }

	public bool IsActivated { get; private set; }

	public bool IsDeactivated { get; private set; }

	internal LicenseInfo License { get; private set; }

	/// <summary>
	/// Uses the license LicenseManager already holds, or builds a new one from the license file.
	/// The version hash is computed here so every later request can append it to the installation
	/// code.
	/// </summary>
	internal SoftwareActivator()
	{
		IsDeactivated = false;
		License = LicenseManager.GetInstance().LoadLicense();
		if (License == null)
		{
			License = new LicenseInfo();
			License.LoadLicenseFile();
		}
		IsActivated = false;
		ComputeVersionHash("7.7");
	}

	/// <summary>
	/// Only checks the inputs and stores them on License; nothing is sent. A null email makes
	/// IsValidEmail throw, and the catch turns that into Message with a false result.
	/// </summary>
	internal bool ActivateLicense(string email, string licenseKey)
	{
		Message = null;
		ErrorCode = 0;
		try
		{
			if (!IsValidEmail(email))
			{
				ErrorCode = InvalidEmailCode;
				Message = Localizer2.GetLocalizedString("5491");
				return false;
			}
			if (!IsValidLicenseKey(licenseKey))
			{
				ErrorCode = InvalidLicenseCode;
				Message = Localizer2.GetLocalizedString("5490");
				return false;
			}
			License.SetUserName(email);
			if (License.GetUserName() != null)
			{
				License.SetUserName(License.GetUserName().Trim());
			}
			License.SetLicenseNumber(licenseKey);
			return true;
		}
		catch (Exception ex)
		{
			Message = ex.Message;
			return false;
		}
	}

	/// <summary>
	/// The out flag from CanRun is ignored; only the return value decides IsActivated.
	/// </summary>
	internal bool ValidateStoredLicense()
	{
		bool flag = default(bool);
		if (LicenseManager.GetInstance().CanRun(out flag))
		{
			IsActivated = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true only when the server reports ErrorCode 0 and has supplied an activation code. A
	/// network or parse failure lands in the catch, which prefixes the exception text with
	/// "onlineActivation: ".
	/// </summary>
	internal bool ActivateOnline(bool resetSettings, bool deactivate)
	{
		ActivationContext context = default(ActivationContext);
		context.Owner = this;
		context.IsDeactivate = deactivate;
		try
		{
			context.InstallationCode = License.GetInstallationCode() + "-" + VersionHash;
			context.RequestBytes = BuildSoapRequest(ref context);
			SendRequest(ref context);
			// These registry defaults are written after the request has been sent but before the
			// response is read, so a showexpiry=false element in the reply can still turn "Show
			// Expiry" back off.
			if (resetSettings)
			{
				AppHelpers.WriteRegistryObject(null, "General", "Show Expiry", true);
				string value = Activation.smethod_2();
				AppHelpers.WriteRegistryInt(null, "Expiry", value, 30);
				AppHelpers.WriteRegistryObject(null, "Check new update", value, true);
				AppHelpers.WriteRegistryObject(null, "CheckImporters", value, true);
			}
			ReadResponse(ref context);
			// The license file is saved after a deactivation request whatever ErrorCode the server
			// returned.
			if (context.IsDeactivate)
			{
				License.SaveLicenseFile();
				IsDeactivated = true;
			}
			if (ErrorCode == 0)
			{
				context.Response.Close();
				return License.GetActivationCode() != null;
			}
			return false;
		}
		catch (Exception ex)
		{
			if (context.IsDeactivate)
			{
				ErrorCode = -999;
			}
			Message = "onlineActivation: " + ex.Message;
			return false;
		}
	}

	/// <summary>
	/// Turns the version string into a four-digit code: MD5 of the upper-cased ASCII bytes, then
	/// each of the first four hash bytes modulo 10 picks a digit. For example, a byte of 195 gives
	/// 195 % 10 = 5, so the digit is '5'.
	/// </summary>
	private void ComputeVersionHash(string version)
	{
		string text = "0123456789";
		int num = 4;
		MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
		byte[] bytes = Encoding.ASCII.GetBytes(version.ToUpper());
		byte[] array = mD5CryptoServiceProvider.ComputeHash(bytes);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < num; i++)
		{
			int num2 = (int)array[i] % text.Length;
			stringBuilder.Append(text[num2]);
		}
		VersionHash = stringBuilder.ToString();
	}

	private int GetBuildNumber()
	{
		string text = FormWelcome.GetFileVersion();
		if (text != null)
		{
			int num = text.LastIndexOf('.');
			if (num > 0)
			{
				text = text.Substring(num + 1);
				return AppHelpers.ToIntOrZero(text);
			}
		}
		return 0;
	}

	private int GetProcessorCount()
	{
		return Environment.ProcessorCount;
	}

	/// <summary>
	/// Builds a browser URL carrying the same installation code and version hash suffix as the SOAP
	/// request, plus the email and license number.
	/// </summary>
	internal void BuildActivationUrl()
	{
		ActivationUrl = string.Format("https://activation.example/activate/handleWebActivation.aspx?code={0}-{1}&email={2}&license={3}", License.GetInstallationCode(), VersionHash, License.GetUserName(), License.GetLicenseNumber());
	}

	/// <summary>
	/// Never returns null, so callers can show the result directly; a null Message is replaced by
	/// an empty string, which is also stored.
	/// </summary>
	internal string GetDisplayMessage()
	{
		if (Message == null)
		{
			Message = "";
		}
		if (Message.Contains("PCSWMM Professional 2D"))
		{
			Message = Message.Replace("PCSWMM Professional 2D", "PCSWMM 2024 Professional 2D");
		}
		return Message;
	}

	/// <summary>
	/// Saves to the registry, starts async validation and checks expiry only after LicenseManager
	/// reports success. A failed write of "Expired Today" is swallowed so it cannot undo a
	/// successful activation.
	/// </summary>
	internal bool ActivateSoftware()
	{
		try
		{
			FormMain.IsRefreshing = License.IsUnitedStates();
			IsActivated = LicenseManager.GetInstance().ActivateSoftware(License);
			Message = LicenseManager.GetInstance().GetLastError();
			if (IsActivated)
			{
				License.SaveToRegistry();
				Help.ValidateLicenseAsync(License);
				LicenseManager.GetInstance().CheckExpiry(License);
				bool value = true;
				try
				{
					Registry.CurrentUser.CreateSubKey("Software\\PCSWMM.NET\\General").SetValue("Expired Today", value);
				}
				catch
				{
				}
			}
			return IsActivated;
		}
		catch (Exception ex)
		{
			Message = "activateSoftware: " + AppHelpers.GetExceptionDetails(ex);
			return false;
		}
	}

	internal bool TryValidateLicense(string activationCode, out string error)
	{
		error = null;
		try
		{
			// The short-circuit means TryActivate is not called for a null or empty code, and that
			// case returns false with LicenseManager's last error.
			if (activationCode != null && activationCode.Length > 0 && LicenseManager.GetInstance().TryActivate(License))
			{
				return true;
			}
			error = LicenseManager.GetInstance().GetLastError();
			return false;
		}
		catch
		{
			error = LicenseManager.GetInstance().GetLastError();
			return false;
		}
	}

	internal static bool IsValidEmail(string email)
	{
		if (email.Contains("@") && email.Contains("."))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only the length is checked, so any six characters pass.
	/// </summary>
	internal static bool IsValidLicenseKey(string licenseKey)
	{
		return licenseKey != null && licenseKey.Length == 6;
	}

	/// <summary>
	/// Builds the SOAP envelope as a string and returns it as ASCII bytes. The element values are
	/// inserted as plain text.
	/// </summary>
	private byte[] BuildSoapRequest(ref ActivationContext context)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("<soap:envelope xmlns:soap=\"urn:schemas-xmlsoap-org:soap.v1\">");
		stringBuilder.Append("<soap:header></soap:header>");
		stringBuilder.Append("<soap:body>");
		stringBuilder.Append("<m:getactivationkey xmlns:m=\"urn:myserver/soap:getactivationkey\">");
		stringBuilder.AppendFormat("<version>{0}</version>", 5.ToString());
		stringBuilder.AppendFormat("<email>{0}</email>", License.GetUserName());
		stringBuilder.AppendFormat("<licensenumber>{0}</licensenumber>", License.GetLicenseNumber());
		stringBuilder.AppendFormat("<installationcode>{0}</installationcode>", context.InstallationCode);
		stringBuilder.AppendFormat("<softwaretitle>{0}</softwaretitle>", License.GetProgramName());
		stringBuilder.AppendFormat("<softwareversion>{0}</softwareversion>", License.GetProgramVersion());
		stringBuilder.AppendFormat("<build>{0}</build>", GetBuildNumber());
		stringBuilder.AppendFormat("<softwarebit>{0}</softwarebit>", FormMain.FilledOptionEnabled ? 64 : 32);
		bool flag3 = default(bool);
		bool flag4 = default(bool);
		stringBuilder.AppendFormat("<operatingsystem>{0}</operatingsystem>", Activation.smethod_3(out flag3, out flag4));
		stringBuilder.AppendFormat("<processorcount>{0}</processorcount>", GetProcessorCount().ToString());
		// The isdeactivate element is sent only for deactivation; its absence marks a normal
		// activation request.
		if (context.IsDeactivate)
		{
			stringBuilder.AppendFormat("<isdeactivate>true</isdeactivate>");
		}
		stringBuilder.Append("</m:getactivationkey>");
		stringBuilder.Append("</soap:body>");
		stringBuilder.Append("</soap:envelope>");
		return Encoding.ASCII.GetBytes(stringBuilder.ToString());
	}

	/// <summary>
	/// The endpoint comes from the ActivationUrl app setting when present, otherwise from the
	/// built-in default. ContentLength must equal the byte count written below. GetResponse throws
	/// a WebException on an error status, and ActivateOnline's catch handles it.
	/// </summary>
	private void SendRequest(ref ActivationContext context)
	{
		context.ResponseValue = ConfigurationManager.AppSettings["ActivationUrl"] ?? "https://activation.example/Activate/HandleOnlineActivation2.aspx";
		context.Request = (HttpWebRequest)WebRequest.Create(context.ResponseValue);
		context.Request.MaximumAutomaticRedirections = 4;
		context.Request.MaximumResponseHeadersLength = 4;
		context.Request.Timeout = 60000;
		context.Request.ContentType = "text/xml";
		context.Request.ContentLength = context.RequestBytes.Length;
		context.Request.Headers.Add("SOAPMethodName", "urn:myserver/soap:ActivationManager#GetActivationKey");
		context.Request.Method = "POST";
		Stream requestStream = context.Request.GetRequestStream();
		requestStream.Write(context.RequestBytes, 0, context.RequestBytes.Length);
		requestStream.Close();
		context.Response = (HttpWebResponse)context.Request.GetResponse();
		context.ResponseStream = context.Response.GetResponseStream();
	}

	/// <summary>
	/// Walks the response in a single pass. The ReadElementContentAs* calls move the reader past
	/// the whole element, so those branches use continue to skip the extra Read at the bottom; any
	/// other node just advances one step, which enters unknown elements and reads their children.
	/// </summary>
	private void ReadResponse(ref ActivationContext context)
	{
		XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
		xmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
		xmlReaderSettings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create(context.ResponseStream, xmlReaderSettings);
		xmlReader.Read();
		while (!xmlReader.EOF)
		{
			if (xmlReader.NodeType == XmlNodeType.Element)
			{
				string text = xmlReader.Name.ToLower();
				if (text != null)
				{
					// Dispatches on tag length, then on one character, before the full string
					// compare, so each tag needs only one comparison.
					switch (text.Length)
					{
					case 7:
						switch (text[2])
						{
						case 'u':
							if (text == "country")
							{
								License.country = xmlReader.ReadElementContentAsString();
								continue;
							}
							break;
						case 'm':
							if (text == "company")
							{
								License.SetCompanyName(xmlReader.ReadElementContentAsString());
								continue;
							}
							break;
						}
						break;
					case 8:
						if (text == "lastname")
						{
							License.SetLastName(xmlReader.ReadElementContentAsString());
							continue;
						}
						break;
					case 9:
						if (text == "firstname")
						{
							License.SetFirstName(xmlReader.ReadElementContentAsString());
							continue;
						}
						break;
					case 10:
						if (text == "showexpiry")
						{
							context.ResponseValue = xmlReader.ReadElementContentAsString();
							if (context.ResponseValue == null)
							{
								continue;
							}
							context.ResponseValue = context.ResponseValue.ToLower();
							if (!(context.ResponseValue == "false"))
							{
								continue;
							}
							AppHelpers.WriteRegistryObject(null, "General", "Show Expiry", false);
							continue;
						}
						break;
					case 12:
						switch (text[0])
						{
						case 's':
							if (text == "showhelppage")
							{
								context.ResponseValue = xmlReader.ReadElementContentAsString();
								if (context.ResponseValue == null)
								{
									continue;
								}
								context.ResponseValue = context.ResponseValue.ToLower();
								if (context.ResponseValue == "true")
								{
									AppHelpers.WriteRegistryObject(null, "General", "Show Web Pages", true);
									continue;
								}
								if (!(context.ResponseValue == "false"))
								{
									continue;
								}
								AppHelpers.WriteRegistryObject(null, "General", "Show Web Pages", false);
								continue;
							}
							break;
						case 'i':
							if (text == "isdeactivate")
							{
								IsDeactivated = true;
								context.ResponseValue = xmlReader.ReadElementContentAsString();
								continue;
							}
							break;
						}
						break;
					case 13:
						switch (text[0])
						{
						case 's':
							if (text == "supportexpiry")
							{
								// The supportexpiry text is only kept in ResponseValue, and the
								// next element that writes ResponseValue overwrites it.
								context.ResponseValue = xmlReader.ReadElementContentAsString();
								continue;
							}
							break;
						case 'a':
							if (text == "activationkey")
							{
								License.SetActivationCode(xmlReader.ReadElementContentAsString());
								continue;
							}
							break;
						}
						break;
					case 17:
						if (text == "activationmessage")
						{
							// The message is decoded only when "%20" appears after its first
							// character. It is HTML-decoded first and then URL-decoded if "%20" is
							// still there, so "Key%20expired" becomes "Key expired".
							Message = xmlReader.ReadElementContentAsString();
							if (Message == null)
							{
								continue;
							}
							if (Message.IndexOf("%20") > 0)
							{
								Message = HttpUtility.HtmlDecode(Message);
							}
							if (Message.IndexOf("%20") > 0)
							{
								Message = HttpUtility.UrlDecode(Message);
							}
							continue;
						}
						break;
					case 19:
						if (text == "activationerrorcode")
						{
							// ReadElementContentAsInt throws if the element is not an integer, and
							// ActivateOnline's catch reports that as a failure.
							ErrorCode = xmlReader.ReadElementContentAsInt();
							continue;
						}
						break;
					}
				}
				xmlReader.Read();
			}
			else
			{
				xmlReader.Read();
			}
		}
		xmlReader.Close();
	}
}
