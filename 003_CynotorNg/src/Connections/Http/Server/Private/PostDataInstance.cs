using System;
using System.Collections.Generic;
using System.Web;

namespace Cynotor.Ng.Connections.Http.Server.Private
{
    /// <summary>
    /// This class is only created internally in the framework so you can only use properties and methods
    /// </summary>
    public class PostDataInstance : PostData
    {
        /// <summary>
        /// Keys are compared case-insensitively with invariant culture, so "Name" and "name" are
        /// the same field.
        /// </summary>
        Dictionary<string, string> _KeyValues;
        byte[] _Content;

        public PostDataInstance()
        {
            _KeyValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _Content = null;
        }

        /// <summary>
        /// After succesful receiving and reception internally filled
        /// </summary>
        public Dictionary<string, string> KeyValues { get { return _KeyValues; } }

        /// <summary>
        /// Non url-encoded,depends on content-type in header of http request
        /// </summary>
        public byte[] Content { get { return _Content; } }

        /// <summary>
        /// Reads an url-encoded form body such as "a=1&amp;b=x%20y" into {a:"1", b:"x y"}.
        /// </summary>
        internal void Parse(string bodyContent)
        {
            _KeyValues.Clear();
            // Empty pieces from "&&" or a trailing "&" are dropped.
            string[] splitContent = bodyContent.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

            if (splitContent == null || splitContent.Length == 0)
            {
                return;
            }

            foreach (string postItem in splitContent)
            {
                string[] parameters = postItem.Split(new char[] { '=' });

                // Pieces without exactly one '=', like "flag" or "a=b=c", are skipped without
                // notice.
                if (parameters != null && parameters.Length == 2)
                {
                    // A repeated key keeps its last value.
                    _KeyValues[HttpUtility.UrlDecode(parameters[0])] = HttpUtility.UrlDecode(parameters[1]);
                }
            }
        }
    }
}
