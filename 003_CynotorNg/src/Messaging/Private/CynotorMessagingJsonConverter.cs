using Newtonsoft.Json;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Messaging.Private
{
    /// <summary>
    /// Write-only converter for CIE and CMessage values. Deserialization goes through
    /// CMessage.JsonDecode instead.
    /// </summary>
    public class CynotorMessagingJsonConverter : JsonConverter
    {
        private readonly System.Type typeCIE = typeof(CIE);
        private readonly System.Type typeCMessage = typeof(CMessage);
        /// <summary>
        /// Can be used in the JsonConvert.SerializeObject(object value, Newtonsoft.Json.JsonConverter converter) method
        /// to convert messages to a json string
        /// </summary>
        public CynotorMessagingJsonConverter()
            : base()
        { }

        public override bool CanConvert(System.Type objectType)
        {
            // CIE, CMessage and their subclasses are claimed by this
            // converter.
            return typeCIE.IsAssignableFrom(objectType) || typeCMessage.IsAssignableFrom(objectType);
        }

        /// <summary>
        /// WriteJson is used to convert a object to Json.
        /// Since the Json can be used in connection with the framework, we try to make it smaller than usual to reduce
        /// log sizes and network corresponce sizes.
        /// </summary>
        /// <param name="writer">the Json string is returned in this parameter</param>
        /// <param name="value">The object to convert</param>
        /// <param name="serializer">Unused</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is CIE)
            {
                ((IIE)(value as CIE)).JsonEncode(string.Empty, ref writer);
            }
            else if (value is CMessage)
            {
                (value as CMessage).JsonEncode(ref writer);
            }
            else
            {
                throw new JsonSerializationException("Expected CIE or CMesssage.");
            }
        }

        public override bool CanRead
        {
            get
            {
                // Returning false makes Newtonsoft.Json skip ReadJson entirely.
                return false;
            }
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new System.NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
        }
    }
}
