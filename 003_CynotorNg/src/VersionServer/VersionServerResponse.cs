/*
 * Lists the possible outcomes of a version check against a version server, and returns the answer
 * given by WaitOnServerResponse on the internal VersionServer singleton.
 */
namespace Cynotor.Ng.VersionServer
{
    public class VersionServerResponse
    {
        public enum Response : int 
        { 
            /// <summary>
            /// Unknown is 0, the enum's default value.
            /// </summary>
            Unknown,
            VersionNotConfigured,
            VersionLessThanRequiredVersion,
            VersionGreaterOrEqualRequiredAndLessThanCurrent,
            VersionGreaterOrEqualRequiredAndEqualToCurrent,
            VersionGreaterOrEqualRequiredAndNewerThanCurrent,
        }

        public static Response VersionServerGetVersion( )
        {
            return VersionServer.Internal.VersionServer.Instance.WaitOnServerResponse( );
        }
    }
}
