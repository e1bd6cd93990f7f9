// Stands in for the Kafka.Client library (Kafka 0.8-era .NET client): encoders and decoders.
// Own small replacement.
using System.Text;

namespace Kafka.Client.Serializers
    {
    public interface IEncoder<T>
        {
        byte[] ToBytes(T value);
        }

    public interface IDecoder<T>
        {
        T FromBytes(byte[] bytes);
        }

    /// <summary>Bytes as they are.</summary>
    public class DefaultEncoder : IEncoder<byte[]>
        {
        public byte[] ToBytes(byte[] value)
            {
            return value;
            }
        }

    public class DefaultDecoder : IDecoder<byte[]>
        {
        public byte[] FromBytes(byte[] bytes)
            {
            return bytes;
            }
        }

    /// <summary>Strings as UTF-8.</summary>
    public class StringEncoder : IEncoder<string>
        {
        public byte[] ToBytes(string value)
            {
            return value == null ? null : Encoding.UTF8.GetBytes(value);
            }
        }

    public class StringDecoder : IDecoder<string>
        {
        public string FromBytes(byte[] bytes)
            {
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
            }
        }
    }
