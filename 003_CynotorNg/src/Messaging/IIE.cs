/*
 * Message information element that codes to binary and JSON; unlike encoding, binary decoding gets
 * an explicit size, and the element exposes presence, a name and a hash.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
    public interface IIE
    {
        bool    Present         { get; }
        byte[]  IEHashBytes     { get; }
        long    IEHashNumber    { get; }

        bool Encode(ref byte[] aBuffer, ref int iBufferPos);
        bool Decode(ref byte[] pbBuffer, ref int iBufferPos, int iSize);

        string  Name            { get; }

        void JsonEncode(string MemberName, ref JsonWriter writer);
        bool JsonDecode(JToken jToken);
    }
}
