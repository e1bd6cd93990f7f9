/*
 * Enumerates kinds of client platform, with pUnknown as the zero value.
 */
namespace Cynotor
{
	public class Enums
	{
		public enum EPlatform
		{
			pUnknown,
			pWindowsDesktop,
			pIOS,
			pAndroid,
			pSymbian,
			pBlackBerry,
			pWindowsPhone7,
			pVoipClientMac,
			pWindowsMobile,
			pWindowsPhone8,
			pWindowsRT,
			pBrowser,
			pMobileBrowser,
			pChromePlugin,
			pSymbianJava,
			pAsha
		}
	}
}
