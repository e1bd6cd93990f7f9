/*
 * Internal callbacks through which a portal client connection reports link state, PortalInfo
 * updates, failed session requests, the distribution size, and raw notification bytes with their
 * length.
 */
using Cynotor.Ng.Portal.Client;

namespace Cynotor.Ng.Portal.Client.Private
{
    internal interface IConnection
    {
        void ConnectionUp(Connection connection);

        void ConnectionDown(Connection connection);

        void Disconnected(Connection connection);

        void StateChange(Connection connection, PortalInfo portalInfo);

        void RequestFailed(bool bConnectionLost, ClientSession priv, string Reason);

        void SetDistributionSize(int iDistributionSize);

        void ClientNotificationReceived(Connection connection, byte[] buf, int iLen);
    }
}
