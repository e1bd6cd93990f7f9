/*
 * Collects the raw bytes of one HTTP request across several writes and decides when the request is
 * complete. Each Write appends to a memory stream and looks for the blank line that ends the
 * header. The header is parsed once, and content-length then decides whether the body is complete,
 * still short or too long. On completion the body is exposed as text and bytes, and as parsed form
 * data for url-encoded POSTs. Write reports through its out flag when the connection should be
 * dropped.
 */
using System;
using System.IO;
using System.Text;
using Cynotor.Ng.Connections.Http.Server.Private;

namespace Cynotor.Ng.Connections.Http.Server
{
	public class Request
	{
		private HeaderInstance _Header;
		private PostDataInstance _PostData;
		private MemoryStream _MemStream;
		public Request(Connection connection)
		{
			_Header = new HeaderInstance();
			Connection = connection;
			_MemStream = new MemoryStream();
		}


		/// <summary>
		/// Clears header, buffer, form data, content and completion flag so the instance can gather
		/// a new message; GetBody keeps its last value.
		/// </summary>
		internal void Reset()
		{
			_Header = new HeaderInstance();
			_MemStream = new MemoryStream();
			_PostData = null;
			ContentData = null;
			ContentLength = 0;
			Completed = false;
		}

		internal void Write(byte[] buffer, int offset, int count, out bool Disconnect)
		{
			Disconnect = false;
			Completed = false;
			_MemStream.Write(buffer, offset, count);
			// The whole buffer is copied on each write, so the header search starts again from the
			// first byte every time.
			byte[] data = _MemStream.ToArray(); // pretty fast operation so no worries :)
			// The scan below reads four bytes from each position, so it needs at least four.
			if (data.Length < 4)
			{
				return;
			}

			#region Check if want more data
			int headerEndIndex = -1;
			// Either CRLFCRLF or LFLF ends the header, and headerEndIndex is the first body byte;
			// for "GET / HTTP/1.1\r\n\r\n" the CRLFCRLF starts at 14, so headerEndIndex is 18.
			for (int i = 0; i < data.Length - 3; i++)
			{
				if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
				{
					headerEndIndex = i + 4;
					break;
				}
				else if (data[i] == '\n' && data[i + 1] == '\n')
				{
					headerEndIndex = i + 2;
					break;
				}
			}

			if (headerEndIndex == -1)
			{
				// we still didn't receive the full header
				return;
			}
			#endregion

			#region Header
			// The header is parsed only on the first write that holds its end; later writes for
			// the same request reuse it.
			if (!_Header.Valid)
			{
				// we need to decode our header
				string htmlHeaderStr = Encoding.UTF8.GetString(data, 0, headerEndIndex);
				cynotor.ng.logtrace.FwTrace(LogTrace.Activity.HttpServer, "HTTP Received raw on:{0}->\n{1}\n", Connection.EndPoint, htmlHeaderStr);
				if (!TryDecodeHeader(htmlHeaderStr))
				{
					Disconnect = true;
					return;
				}
			}
			#endregion

			#region Body
			// Reset to 0 so that a request without content-length completes as soon as its header
			// does and carries no body.
			this.ContentLength = 0;
			if (Header.Headers.ContainsKey("content-length"))
			{
				try
				{
					// A content-length that is not an integer drops the connection.
					this.ContentLength = Convert.ToInt32(Header.Headers["content-length"]);
				}
				catch
				{
					cynotor.ng.logtrace.Log("Rx'd a content-length which appears to be not an integer value?? content-length:{0}", Header.Headers["content-length"]);
					Disconnect = true;
					return;
				}
				// we know exactly how much data we need for this request (as specified in headers)
				if (data.Length == headerEndIndex + this.ContentLength)
				{
					// With the header ending at byte 100 and content-length 20, the request
					// completes at exactly 120 bytes; at 119 it waits for more, and at 121 the
					// connection is dropped.
					this.Completed = true;
				}
				else if (data.Length > headerEndIndex + this.ContentLength)
				{
					cynotor.ng.logtrace.Log("Rx'd more data than the content-length specified, expected:{0} received:{1}", headerEndIndex + this.ContentLength, data.Length);
					Disconnect = true;
					return;
				}
				else
				{
					// we need to read more data 
					return;
				}
			}
			else
			{
				// whatever we read from memory if an http request
				this.Completed = true;
			}

			// A body without a content-type header is refused and the connection dropped.
			if (this.ContentLength > 0 && !Header.Headers.ContainsKey("content-type"))
			{
				cynotor.ng.logtrace.Log("Rx'd no content-type so don't know how to handle received data");
				Disconnect = true;
				return;
			}
			// Only POSTs whose content-type contains application/x-www-form-urlencoded get parsed
			// form data; other requests leave PostData null.
			if (Header.RequestType == ERequestType.POST && Header.Headers.ContainsKey("content-type") && Header.Headers["content-type"].ToLower().Contains("application/x-www-form-urlencoded"))
			{
				string sBody = System.Text.Encoding.UTF8.GetString(data, headerEndIndex, ContentLength);
				_PostData = new PostDataInstance();
				_PostData.Parse(sBody);

			}

			try
			{
				// Any exception while decoding is swallowed, leaving GetBody unchanged.
				this.GetBody = Encoding.UTF8.GetString(data, headerEndIndex, this.ContentLength);
				if (GetBody.Length > 0)
					cynotor.ng.logtrace.FwTrace(LogTrace.Activity.HttpServer, "HTTP Received following content on:{0}->\n{1}\n", Connection.EndPoint, GetBody);
			}
			catch
			{

			}
			// ContentData stays null when there is no body.
			if (this.ContentLength > 0)
			{
				this.ContentData = new byte[this.ContentLength];
				Array.Copy(data, headerEndIndex, this.ContentData, 0, this.ContentLength);
			}
			#endregion
		}
		public HtmlHeader Header
		{
			get {return _Header;}
		}
		public PostData PostData
		{
			get {return _PostData;}
		}

		public string GetBody { get; private set; }
		public byte[] ContentData { get; private set; }
		public int ContentLength { get; private set; }

		internal bool Completed { get; private set; }
		#region Properties
		internal Connection Connection { get; private set; }

		#endregion

		#region Misc.
		internal bool BeginsReading
		{
			// True only while nothing has been written since construction; Connection uses this to
			// detect the first chunk of a request.
			get { return _MemStream.Length == 0; }
		}

		public override string ToString()
		{
			string s = "";
			try
			{
				// Decodes everything received so far, header and body together, and returns an
				// empty string if decoding throws.
				s = Encoding.UTF8.GetString(_MemStream.ToArray());
			}
			catch
			{

			}
			return s;
		}

        #endregion


        #region Private
        private bool TryDecodeHeader(String htmlHeaderStr)
		{
			// after every header line there is a new line
			String[] htmlHeaderLines = htmlHeaderStr.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			_Header = new HeaderInstance();
			String Error;
			if (!_Header.Parse(htmlHeaderLines,out Error))
			{
				cynotor.ng.logtrace.FwTrace(LogTrace.Activity.HttpServer, "Could not decode header (Error:{0}) of data read:{1}", Error, htmlHeaderStr);
				cynotor.ng.logtrace.Log("Could not decode header (Error:{0}) of data read:{1}", Error, htmlHeaderStr);
				return false;
			}
			return true;
		}
		#endregion
	}
}
