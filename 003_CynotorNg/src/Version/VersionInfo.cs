namespace Cynotor.Ng.Version
{
	/// <summary>
	/// Definition of constans used to define the version number of the library.
	/// Refer to the document "Versioning Policy"
	/// </summary>
	public class VersionInfo
	{
		/// <summary>
		/// The name of this library
		/// </summary>
		public const string LIBRARY_NAME = "cynotor.framework";

		/// <summary>
		/// The version number as an int. Multipy major with 1000 to compare and report with interface
		/// </summary>
        public const int LIBRARY_VERSION = 1007;
	}
}
