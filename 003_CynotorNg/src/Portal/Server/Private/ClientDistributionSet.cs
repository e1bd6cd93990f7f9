/*
 * Holds one client's fixed array of distribution slots, numbered 0 to size minus one, and routes
 * each notification first to a slot and then, inside that slot, to a connection, both by the same
 * message id.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Portal.Server.Private
{
    internal class ClientDistributionSet
    {
        private string _SetName;
        private int _iDistributionSize;
        private ClientDistribution[] _arrDistribution;
        
        public ClientDistributionSet(string sClientName, int iDistributionSize)
        {
            _SetName = sClientName;
            _iDistributionSize = iDistributionSize;
            // The size must be at least one for sending; with zero the array is empty and the
            // modulo in SendClientNotification divides by zero.
            _arrDistribution = new ClientDistribution[iDistributionSize];
            for (int i = 0; i < iDistributionSize; i++)
            {
                _arrDistribution[i] = new ClientDistribution(i);
            }
        }

        public bool SendClientNotification(CMessage message, uint uiClientMessageId)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // For example, id 10 with size 4 picks slot 2. That slot then takes 10 modulo its
                // connection count, so with 3 connections the notification goes to connection 1.
                return _arrDistribution[Math.Abs(uiClientMessageId%(uint) _iDistributionSize)].
                    SendClientNotification(message, uiClientMessageId);
            }
        }

        public ClientDistribution Fetch(int iDistribution)
        {
            // Out-of-range slot numbers return null instead of throwing.
            if (iDistribution < 0 || iDistribution >= _iDistributionSize)
            {
                return null;
            }
            return _arrDistribution[iDistribution];
        }

        public string Name { get { return _SetName; } }

        public int DistributionSize { get { return _iDistributionSize; } }

        public override string ToString()
        {
            return string.Format("ClientDistributionSet {{{0}}} Size:{{{1}}}", _SetName,_iDistributionSize);
        }
    }
}
