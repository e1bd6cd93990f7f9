/*
 * Internal callback that hands a received ManagementServiceMessage to its consumer.
 */
using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Ng.ConfigurationV2.Private
{
    internal interface IManagementServiceConnection
    {
        void IManagementServiceConnection_MessageRxd(ManagementServiceMessage message);
    }
}
