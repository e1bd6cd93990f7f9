/*
 * Tests whether an address lies between two bounds of the same family by comparing raw address
 * bytes from most to least significant.
 */
using System.Net;
using System.Net.Sockets;

namespace Cynotor.Ng._Private
{
	class IPAddressRange
	{
		AddressFamily addressFamily;
		byte[] lowerBytes;
		byte[] upperBytes;

		public IPAddressRange(IPAddress lower, IPAddress upper)
		{
			// Assert that lower.AddressFamily == upper.AddressFamily

			addressFamily = lower.AddressFamily;
			lowerBytes = lower.GetAddressBytes();
			upperBytes = upper.GetAddressBytes();
		}

		public bool IsInRange(IPAddress address)
		{
			if (address.AddressFamily != addressFamily)
			{
				return false;
			}

			byte[] addressBytes = address.GetAddressBytes();

			// Assert that lowerBytes.Length == addressBytes.Length

			bool lowerBoundary = true, upperBoundary = true;

			for (int i = 0;
				i < this.lowerBytes.Length &&
				(lowerBoundary || upperBoundary);
				i++)
			{
				if ((lowerBoundary && addressBytes[i] < lowerBytes[i]) ||
					(upperBoundary && addressBytes[i] > upperBytes[i]))
				{
					return false;
				}

				// Each flag stays true only while the prefix so far equals that bound. Example:
				// lower [1,5] and upper [2,0] with bytes [1,9]: the first byte ends the upper
				// check, and 9 >= 5 passes the lower one.
				lowerBoundary &= (addressBytes[i] == lowerBytes[i]);
				upperBoundary &= (addressBytes[i] == upperBytes[i]);
			}

			return true;
		}
	}
}
