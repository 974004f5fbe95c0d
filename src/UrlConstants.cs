/// <summary>
/// Holds fixed scheme prefixes and web addresses as compile-time constants, which are inlined
/// wherever they are used. Nothing is computed here: callers use a value as it stands, append a
/// value to one ending in "=", or fill the numbered placeholders of the Format constants with
/// string.Format, which throws FormatException if given fewer arguments than the highest index
/// needs.
/// </summary>
internal class UrlConstants
{
	internal const string HttpScheme = "http://";

	internal const string HttpsScheme = "https://";

	internal const string FtpScheme = "ftp://";

	/// <summary>
	/// The third slash lets an absolute local path appended directly after it form a three-slash
	/// file URI.
	/// </summary>
	internal const string FileScheme = "file:///";

	internal const string DotNetFrameworkInstallerUrl = "http://www.vendor-eng.example/files/dotNetFx40_Full_setup.exe";

	internal const string TopBarLogoUrl = "https://www.vendor.example/Home/Images/topbar_logo.png";

	internal const string NodeImageUrl = "https://www.vendor.example/images/node.png";

	/// <summary>
	/// Takes two arguments, and the second is followed directly by "bit", so passing 64 yields a
	/// name ending in 64bit.zip.
	/// </summary>
	internal const string PythonPackageUrlFormat = "https://www.vendor.example/Files/Python{0}-{1}bit.zip";

	internal const string WebsiteBaseUrl = "https://www.vendor.example";

	/// <summary>
	/// The caller appends the item value directly after "item=", and no escaping is applied here.
	/// </summary>
	internal const string PcswmmRedirectUrl = "https://www.vendor.example/PCSWMMredirect.aspx?item=";

	internal const string PricingPageUrl = "https://www.product.example/Pricing";

	internal const string HelpIndexUrl = "https://www.vendor.example/help.aspx?index=";

	internal const string NewsPageUrlFormat = "https://www.vendor.example/Software/PCSWMM.NET/News/index.asp?license={0}&version={1}&theme={2}";

	internal const string NewsFeedUrl = "https://secure.vendor.example/help/news.aspx?v=";

	internal const string ErrorHelpUrl = "https://www.vendor.example/SWMM5ErrorHelp.aspx?Error=";

	internal const string OnlineActivationUrl = "https://www.vendor.example/Activate/HandleOnlineActivation2.aspx";

	internal const string OnlineActivationTestUrl = "https://secure.vendor.example/vendor/ActivationUAT/HandleOnlineActivation2.aspx";

	/// <summary>
	/// The first two arguments are joined by a hyphen into one code value, followed by email and
	/// license, four arguments in all.
	/// </summary>
	internal const string WebActivationUrlFormat = "https://www.vendor.example/activate/handleWebActivation.aspx?code={0}-{1}&email={2}&license={3}";

	internal const string RequestNewActivationUrlFormat = "https://www.vendor.example/activate/RequestNewActivation.aspx?Email={0}&license={1}";

	internal const string PcswmmBaseUrl = "https://www.product.example";

	internal const string PcswmmDownloadUrl = "https://www.product.example/Download";

	internal const string HelpPageUrl = "https://secure.vendor.example/help/Help.aspx?v=";

	internal const string SubscriptionPageUrl = "https://secure.vendor.example/help/Subscription.aspx?v=";

	internal const string WelcomePageUrl = "https://secure.vendor.example/help/Welcome.aspx?v=";

	internal const string StartupApiUrlFormat = "https://secure.vendor.example/help/api/rest/startup/?id={0}";

	/// <summary>
	/// This and the startup format match ApiUrlFormat with its path segment fixed; there, {0} picks
	/// the segment and {1} the id.
	/// </summary>
	internal const string BingApiUrlFormat = "https://secure.vendor.example/help/api/rest/bing/?id={0}";

	internal const string ApiUrlFormat = "https://secure.vendor.example/help/api/rest/{0}/?id={1}";

	/// <summary>
	/// Needs three arguments, and the second fills two query values.
	/// </summary>
	internal const string WorkbookExerciseUrlFormat = "https://secure.vendor.example/Workbook/Exercise.aspx?pcswmmcode=2&ChapterID={0}&ChapterNum=1&WorkbookID={1}&License={1}&Email={2}";

	internal const string ReleaseNotesSupportUrl = "https://support.vendor.example/162061/new-swmm-and-epanet-project-file-formats-in-pcswmm-7-4";

	public UrlConstants()
	{
	}
}
