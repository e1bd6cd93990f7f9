/*
 * Constants naming this message library and giving its integer version.
 */
using System;

namespace Messages.Version
{
	public class VersionInfo
	{
		public const string LIBRARY_NAME = "cynotor.messages";
		public const int LIBRARY_VERSION = 17;
	}
}
