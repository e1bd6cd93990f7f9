/*
 * Internal notice that a connection stopped, with an abnormal flag and a reason.
 */
namespace Cynotor.Ng.Connections.Private
{
    internal interface IConnectionStopped
    {
        void Stopped(object systemReferenceConnection, bool bAbnormal, string abnormalReason);
    }
}
