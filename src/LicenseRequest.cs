/*
 * Builds the flat JSON object that identifies the license and the requested service. The values
 * are placed between quotes exactly as stored, and MessageSender encrypts the result into its
 * service URL.
 */
using System.Text;

public class LicenseRequest
{
	public string LicenseNumber { get; set; }

	public string Email { get; set; }

	public string InstallationCode { get; set; }

	public string ServiceType { get; set; }

	internal string ToJson()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("{");
		stringBuilder.AppendFormat("\"LicenseNumber\":\"{0}\"", LicenseNumber);
		stringBuilder.AppendFormat(",\"Email\":\"{0}\"", Email);
		stringBuilder.AppendFormat(",\"InstallationCode\":\"{0}\"", InstallationCode);
		stringBuilder.AppendFormat(",\"ServiceType\":\"{0}\"", ServiceType);
		stringBuilder.Append("}");
		return stringBuilder.ToString();
	}

	public LicenseRequest()
	{
	}
}
