/*
 * Singleton that maps the WebGateway interface onto HttpSession objects, using opaque object
 * references on both sides. Start builds a session from the VtpPrivate reference and the URL,
 * without parameters. It hands the session back only if its VTP session was created. Cancel and
 * Send cast the reference back to VtpSession.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.Sessions;
using Cynotor.Ng.Connections.Vtp.Private;

namespace Cynotor.Ng.Connections.Vtp
{
	internal class WebGatewayImplementation : WebGateway
	{
		internal static readonly WebGatewayImplementation Instance = new WebGatewayImplementation();
		
		private WebGatewayImplementation()
		{
		}

		bool WebGateway.Start(object systemReferenceVtpClient, IWebGateway interFace, object clientReferenceWebGateway, out object systemReferenceWebGateway, string url)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				systemReferenceWebGateway = null;

				// systemReferenceVtpClient is cast with as, so a reference of any other type
				// reaches the session as null.
				HttpSession httpSession = new HttpSession(systemReferenceVtpClient as VtpPrivate, null, url, null, interFace, clientReferenceWebGateway);

				// On failure the out reference stays null and the new session object is not
				// returned.
				if (httpSession.createVtpSession(null, null))
				{
					systemReferenceWebGateway = httpSession;
					return true;
				}

				// Failed;
				return false;
			}
		}

		void WebGateway.Cancel(ref object systemReference)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				(systemReference as VtpSession).cancelVtpSession();
				// The caller's variable is nulled, so it cannot be cancelled or used again through
				// this reference.
				systemReference = null;
			}
		}

		void WebGateway.Send(object systemReference, byte[] data)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				(systemReference as VtpSession).sendData(data, data.Length);
			}
		}

		void WebGateway.Send(object systemReference, byte[] data, int offset, int count)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				byte[] segment = data;
				// A copy is made only for a positive offset and count. For example, 100 bytes with
				// offset 10 and count 20 sends a new 20-byte array holding bytes 10 to 29. With
				// offset 0 the original array is sent, with count as the length.
				if (data != null && offset > 0 && count > 0)
				{
					segment = new byte[count];
					System.Buffer.BlockCopy(data, offset, segment, 0, count);
				}
				(systemReference as VtpSession).sendData(segment, count);
			}
		}
	}
}
