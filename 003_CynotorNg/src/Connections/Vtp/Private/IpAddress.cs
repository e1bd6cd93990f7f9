/*
 * Converts IPv4 addresses between dotted strings and uint values in the host's byte order through
 * BitConverter. It also offers a byte swap that runs only on little-endian hosts.
 */
using System.Net;

namespace Cynotor.Ng.Connections.Vtp.Private
{
    public static class IpAddress
    {
        public static string IntToString(uint IpAddress)
        {
            // GetBytes yields host-order bytes. On a little-endian host, 0x0100007F gives 7F 00 00
            // 01, which is 127.0.0.1.
            IPAddress address = new IPAddress(System.BitConverter.GetBytes(IpAddress));
            return address.ToString();
        }

        public static uint StringToInt(string IpAddress)
        {
            IPAddress address = IPAddress.Parse (IpAddress);
            return System.BitConverter.ToUInt32 (address.GetAddressBytes (), 0);
        }

        public static uint ReverseEndiannessIfNeccessary(uint i)
        {
            // 0x0100007F becomes 0x7F000001 on little-endian hosts. On big-endian hosts the value
            // passes through unchanged.
            return System.BitConverter.IsLittleEndian ? ReverseEndianness(i) : i;
        }

        private static uint ReverseEndianness(uint num)
        {
            var bytes = System.BitConverter.GetBytes(num);
            var reverse = new byte[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                reverse[i] = bytes[bytes.Length - 1 - i];
            }
            return System.BitConverter.ToUInt32 (reverse, 0);
        }
    }
}
