/*
 * Parses the header lines of an HTTP request into a method, a URL, a protocol version and a
 * dictionary of headers keyed by lowercased name. Parse resets the instance first and sets Valid
 * only when every line was accepted, so callers check Valid or the return value before reading the
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Cynotor.Ng.Connections.Http.Server.Private
{
	public class HeaderInstance : HtmlHeader
	{
		public ERequestType RequestType { 
			get; 
			private set;
		}

		public EProtocol ProtocolVersion { get; private set; }

		public String UrlRequested { get; private set; }

		public Dictionary<string, string> Headers { get; private set; }

		public bool Valid { get; private set; }
		
		
		
		
		/// <summary>
		/// A new instance starts invalid, with an unsupported method, an unknown protocol and no
		/// headers.
		/// </summary>
		public HeaderInstance()
		{
			this.Headers = new Dictionary<string, string>();
			this.RequestType = ERequestType.UNSUPPORTED;
			this.ProtocolVersion = EProtocol.HttpUnknown;
			this.Valid = false;
		}

		/// <summary>
		/// fills up dictionary of headers by looking a lines .
		/// first line is ALWAYS request type
		/// </summary>
		/// <param name="headerlines"></param>
		/// <returns></returns>
		internal bool Parse(string[] headerlines, out string Error)
		{
			// Clearing first means a reused instance never keeps values from an earlier parse,
			// even when this one fails.
			Clear();
			Error = "";
			if (headerlines == null || headerlines.Length == 0)
			{
				Error = "Html request does not contain a valid header";
				return false;
			}
			// first lines indicates request type
			// parse request type
			string[] firstLine = headerlines[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// The request line must split into exactly three space-separated tokens, for example
			// "GET /index.html HTTP/1.1"; runs of spaces count as one separator.
			if (firstLine==null || firstLine.Length!=3)
			{
				Error = "First line does not contain a valid request type";
				return false;
			}
			
			// Method and version are matched case-insensitively; an unknown method or version is
			// kept as UNSUPPORTED or HttpUnknown rather than rejected.
			if (string.Compare(firstLine[0], "POST", true) == 0)
				RequestType = ERequestType.POST;
			else if (string.Compare(firstLine[0], "GET", true) == 0)
				RequestType = ERequestType.GET;
			else if (string.Compare(firstLine[0], "HEAD", true) == 0)
				RequestType = ERequestType.HEAD;
			else
				RequestType = ERequestType.UNSUPPORTED;

			UrlRequested = firstLine[1];

			if (string.Compare(firstLine[2], "HTTP/1.1", true) == 0)
				ProtocolVersion = EProtocol.Http1_1;
			else if (string.Compare(firstLine[2], "HTTP/1.0", true) == 0)
				ProtocolVersion = EProtocol.Http1_0;
			else
				ProtocolVersion = EProtocol.HttpUnknown;

			//  rest of the lines are headers 
			for (int i = 1; i < headerlines.Length; i++)
			{
				string[] vt = headerlines[i].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
				// Each header line needs a colon followed by some text; a line with no value part
				// fails the whole parse.
				if (vt==null || vt.Length<=1)
				{
					Error = string.Format("Could not parse headerline:{0}", headerlines[i]);
					return false;
				}
				// The value is cut from the raw line after the first colon, so a value holding
				// colons stays whole: "Host: a:80" gives key "host" and value "a:80".
				string sBody = headerlines[i].Substring(vt[0].Length + 1);
				string sKey = WebUtility.HtmlDecode(vt[0].Trim()).ToLower();
				// Keys are compared after HTML-decoding, trimming and lowercasing, so
				// "Content-Length" and "content-length" count as duplicates and fail the parse.
				if (Headers.ContainsKey(sKey))
				{
					Error = string.Format("Duplicate headerline:{0}", headerlines[i]);
					return false;
				}
				Headers.Add(sKey, WebUtility.HtmlDecode(sBody.Trim()));
			}
			Valid = true;
			return true;
		}
		private void Clear()
		{
			Headers.Clear();
			this.RequestType = ERequestType.UNSUPPORTED;
			this.ProtocolVersion = EProtocol.HttpUnknown;
			this.UrlRequested = "";
			this.Valid = false;
		}
	}
}
