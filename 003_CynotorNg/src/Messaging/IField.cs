using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// A message field with binary and JSON forms.
    /// </summary>
    public interface IField
    {
        /// <summary>
        /// Encode and Decode work on Buffer at BufferPos and move the position forward. Returning
        /// false means failure.
        /// </summary>
        bool Encode(ref byte[] Buffer, ref int BufferPos);
        bool Decode(ref byte[] Buffer, ref int BufferPos);

        /// <summary>
        /// attributes are the member's attributes, which can change how the JSON is written.
        /// </summary>
        void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer);
        /// <summary>
        /// Returns false when the token cannot be read into this field.
        /// </summary>
        bool JsonDecode(JToken jToken);
    }
}
