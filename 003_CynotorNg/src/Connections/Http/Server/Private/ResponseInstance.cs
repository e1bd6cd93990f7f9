/*
 * Builds the raw bytes of an HTTP response. ToString writes the status line, connection, length,
 * date and content-type headers, a blank line and any ContentString. BufferToSend encodes that
 * text as UTF-8, appends the binary Content after it and logs what is sent.
 */
using System;
using System.Linq;
using System.Text;

namespace Cynotor.Ng.Connections.Http.Server.Private
{
    public class ResponseInstance
    {
        private const string HtmlDateTimeFormat = "";

        /// <summary>
        /// Defaults are 200 OK, connection closed, an empty text body, no binary body and UTF-8
        /// HTML.
        /// </summary>
        public ResponseInstance()
        {
            StatusCode = System.Net.HttpStatusCode.OK;
            KeepConnection = false;
            ContentString = "";
            Content = null;
            ContentType = "text/html; charset=utf-8";
        }

        public System.Net.HttpStatusCode StatusCode
        {
            get;
            set;
        }

        /// <summary>
        /// ContentString and Content can only be set from outside. If both are set, the text comes
        /// first and the bytes follow it.
        /// </summary>
        public string ContentString
        {
            private get;
            set;
        }

        public byte[] Content
        {
            private get;
            set;
        }

        public Boolean KeepConnection
        {
            get;
            set;
        }

        public EProtocol ProtocolVersion
        {
            get;
            set;
        }

        public string ContentType
        {
            get;
            set;
        }

        public byte[] BufferToSend
        {
            get
            {
                if (Content == null || Content.Length == 0)
                {
                    string bareString = ToString();
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.HttpServer, "Http transmit (no content)->\n{0}\n", bareString);
                    return Encoding.UTF8.GetBytes(bareString);
                }
                else
                {
                    string bareString = ToString();
                    byte[] stringPart = Encoding.UTF8.GetBytes(bareString);
                    // The header and text are copied first, then Content directly after them.
                    // Example: 120 header bytes plus 30 content bytes make a 150-byte buffer, with
                    // Content starting at index 120.
                    byte[] buffer = new byte[stringPart.Length + Content.Length];
                    Array.Copy(stringPart, buffer, stringPart.Length);
                    Array.Copy(Content, 0, buffer, stringPart.Length, Content.Length);
                    try
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.HttpServer, "Http transmit ->\n{0}\n", Encoding.UTF8.GetString(buffer));
                    }
                    catch { } // when content is binary...
                    return buffer;
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            switch (ProtocolVersion)
            {
                case EProtocol.Http1_0:
                    sb.Append("HTTP/1.0 ");
                    break;
                case EProtocol.Http1_1:
                    sb.Append("HTTP/1.1 ");
                    break;
                default:
                    sb.Append("HTTP/1.1 ");
                    break;
            }

            // The reason phrase is the enum name, so NotFound gives "404 NotFound".
            sb.Append(Convert.ToInt32(StatusCode) + " " + StatusCode.ToString() + "\r\n");
            sb.Append("Proxy-Connection: ");
            if (KeepConnection)
            {
                sb.Append("Keep-Alive\r\n");
            }
            else
            {
                sb.Append("Close\r\n");
            }

            sb.Append("Connection: ");
            if (KeepConnection)
            {
                sb.Append("Keep-Alive\r\n");
            }
            else
            {
                sb.Append("Close\r\n");
            }

            if ((ContentString.Length > 0) || (Content != null && Content.Length != 0))
            {
                // Counts the UTF-8 bytes of the text plus the binary bytes. Example: "héllo" (6
                // bytes) plus 4 content bytes gives Content-Length: 10. When both bodies are
                // empty, no length header is written.
                int contentLength = Encoding.UTF8.GetByteCount(ContentString);
                if (Content != null)
                {
                    contentLength += Content.Length;
                }
                sb.Append("Content-Length: " + contentLength.ToString() + "\r\n");
            }

            // The "R" format produces the RFC 1123 date form used in HTTP headers. Expires is set
            // one minute after now.
            sb.Append("Expires: " + DateTime.UtcNow.AddMinutes(1.0).ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\r\n");
            sb.Append("Date: " + DateTime.UtcNow.ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\r\n");

            sb.Append("Content-Type: " + ContentType + "\r\n");
          
            sb.Append("Last-Modified: " + DateTime.UtcNow.ToString("R", System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\r\n");

            // The blank line ends the headers, and ContentString follows directly after it.
            sb.Append("\r\n");

            if (ContentString.Length > 0)
            {
                sb.Append(ContentString);
            }

            return sb.ToString();
        }
    }
}
