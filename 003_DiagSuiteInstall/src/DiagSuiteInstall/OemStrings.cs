namespace DiagSuiteInstall
{
	/// <summary>
	/// Strings that are OEM specific.
	/// </summary>
	public static class OemStrings
	{
		/// <summary>
		/// Application version.
		/// </summary>
		public const string VersionString = "1.8.0.54938";

		/// <summary>
		/// Application Company Name
		/// </summary>
		public static string ApplicationCompany = "Northwind Devices";

		/// <summary>
		/// Application Company Legal Name
		/// </summary>
		public static string ApplicationCompanyLegal = "Northwind Devices Ltd.";

		/// <summary>
		/// Support website address.
		/// </summary>
		public static string SupportWebsite = "http://www.northwind-devices.example/";

		/// <summary>
		/// Support email address.
		/// </summary>
		public static string SupportEmail = "support@northwind-devices.example";
	}
}
