/*
 * Contributes one public unsigned integer constant to the partial StatusInterfaceData class.
 */
using System.Security.Cryptography;

namespace Cynotor.Ng.Fcr
{
    public partial class StatusInterfaceData
    {
		public const uint uiValueEnumMultiplier = 10000;
	}
}
