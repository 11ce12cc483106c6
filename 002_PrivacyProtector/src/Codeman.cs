/*
 * Holds the application's identity, version and registry path data as public static fields of one
 * static class, so other code reads them from one place. The fields are not readonly, so any code
 * can reassign them at run time.
 */
namespace PrivacyProtector
{
	/// <summary>
	///  Core's static central class for code maintenance (version numbers, names)
	/// </summary>
	public static class Codeman
	{
		/// <summary>
		/// Declared from least to most mature, so the underlying values run 0 for Unstable to 6 for
		/// Stable and comparisons such as VersionState &gt;= Beta follow this order.
		/// </summary>
		public enum VersionStates
		{
			Unstable,
			Alpha,
			Beta,
			RC1,
			RC2,
			RC3,
			Stable
		};

		public static VersionStates VersionState = VersionStates.Stable;

		public static string ProductNumber = "0904";
		public static string ObjectName = "PrivacyProtector2015";
		public static string ModuleName = "PrivacyProtector";

		public static string VersionShort = "1.0.0";
		/// <summary>
		/// Extends VersionShort with a fourth component and appends ProductNumber in parentheses.
		/// </summary>
		public static string VersionLong = "1.0.0.63 (0904)";
		public static string UpdateVersionShort = "1.0.0";

		public static string DisplayVersionShort = "1.0.0";
		public static string DisplayVersionLong = "1.0.0.63 (0904)";

        public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Privacy Protector 2015";
		/// <summary>
		/// Same path as WindowsRegistryKey with the leading Software segment removed.
		/// </summary>
		public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Privacy Protector 2015";

        public static string ApplicationName = "Pelmerel Privacy Protector 2015";
		public static string ApplicationNameNoSpace = "PelmerelPrivacyProtector2015";
		public static string ApplicationCompany = "Pelmerel";

        public static string ApplicationCopyright = "Copyright (C) 2008-2015 Pelmerel Technology GmbH Co. KG";

	};
}
