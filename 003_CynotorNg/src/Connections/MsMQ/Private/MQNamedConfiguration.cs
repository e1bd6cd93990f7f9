/*
 * Routes messages for one named MSMQ destination configuration to its load-balance groups and
 * tracks their shutdown. Until the first destination is added, sends, statistics, purges and stops
 * all go to a single default group. AddDestination then files that group under its load-balance
 * group name, or under queue plus address when it has no group name, and clears the default. From
 * then on every operation fans out to all groups in both maps. Groups report back through
 * IMQLoadbalancegroup.Stopped, which drops them from the maps and tells the owner once both maps
 * are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Fcr;

namespace Cynotor.Ng.Connections.MsMQ.Private
{
	class MQNamedConfiguration : Stoppable.Private.StoppableInstance, IMQLoadbalancegroup
	{
		/// <summary>
		/// Groups with an empty load-balance name, one per destination, keyed by queue name
		/// followed by address, e.g. queue "q1" at "hostA" gives "q1hostA".
		/// </summary>
		private Dictionary<string, MQLoadbalancegroup> _dictNotLoadBalanced = new Dictionary<string, MQLoadbalancegroup>();
		/// <summary>
		/// Groups with a non-empty load-balance name, keyed by that name; one group may hold
		/// several destinations.
		/// </summary>
		private Dictionary<string, MQLoadbalancegroup> _dictLoadBalanced = new Dictionary<string, MQLoadbalancegroup>();
		/// <summary>
		/// Non-null only until the first AddDestination; every method branches on it to pick the
		/// default group or the two maps.
		/// </summary>
		private MQLoadbalancegroup _defaultLoadBalanceGroup;
		/// <summary>
		/// Holds one entry per ignored duplicate, so the same key can appear several times and each
		/// later removal of that key consumes one entry.
		/// </summary>
		private List<string> _lstDuplicates= new List<string>();
	
		private IMQNamedConfiguration _Itf;
		private MQalarm _mqAlarm;
		public MQNamedConfiguration(String sName,IMQNamedConfiguration Itf)
			: base(Stoppable.Private.StoppableInstanceLevel.Level900, Stoppable.UserStopLevel.First)
		{
			Name = sName;
			_Itf = Itf;
			// The alarm is raised for duplicate ungrouped destinations and cleared once
			// _lstDuplicates empties.
			_mqAlarm = new MQalarm( sName );
			_defaultLoadBalanceGroup = new MQLoadbalancegroup(sName, "");
		}
		public string Name { get; private set; }

		public override void Stop()
		{
			// Each group is stopped with this instance as its callback, so completion comes back
			// through IMQLoadbalancegroup.Stopped.
			if (_defaultLoadBalanceGroup!=null)
			{
				_defaultLoadBalanceGroup.Stop(this);
			}
			else
			{
				foreach (MQLoadbalancegroup item in _dictNotLoadBalanced.Values)
				{
					item.Stop(this);
				}
				foreach (MQLoadbalancegroup item in _dictLoadBalanced.Values)
				{
					item.Stop(this);
				}
			}
		}

		public override string InstanceName
		{
			get { return "MQSender["+Name+ "]"; }
		}

		public override void Cancel()
		{
		}

		public override bool IsStopped
		{
			get
			{
				// Stopped only when no group reports any message still held in memory.
				MQStatisticsList mqsl = new MQStatisticsList();
				GetStats(mqsl);
				foreach (MQStatistics mqs in mqsl)
				{
					if (mqs.MemQueueInMemory > 0)
						return false;
				}
				return true;
			}
		}

		public override string StopStatus
		{
			get
			{
				MQStatisticsList mqsl = new MQStatisticsList();
				GetStats(mqsl);
				UInt64 iCounter = 0;
				string sLast = "";
				foreach (MQStatistics mqs in mqsl)
				{
					// Consecutive entries of the same non-empty group are counted once. For
					// example, entries (G,5), (G,5), ("",2) give 5 + 2 = 7, so the method returns
					// "7 MQ messages remaining".
					if (string.IsNullOrEmpty(mqs.LoadBalanceGroup) || string.CompareOrdinal(sLast, mqs.LoadBalanceGroup) != 0)
					{
						iCounter += mqs.MemQueueInMemory;
					}
					sLast = mqs.LoadBalanceGroup;
				}

				if (iCounter == 0)
					return "Nothing remaining";

				if (iCounter == 1)
					return "1 MQ message remaining";

				return string.Format("{0} MQ messages remaining", iCounter);
			}
		}

		public void Send(CMessage mes, string sMessageHeader, bool bTraceMessage = true)
		{
			// With the flag set, the message is only traced and then dropped. Nothing is queued,
			// and the groups' own flush flags are not consulted here.
			if (_bFlushAll)
			{
				cynotor.ng.logtrace.FwTrace(LogTrace.Activity.MsMQ, "message for destination {0} flushed into oblivion,", Name);
			}
			else
			{
				if (_defaultLoadBalanceGroup!=null)
				{
					_defaultLoadBalanceGroup.Send(mes, sMessageHeader,bTraceMessage);
				}
				else
				{
					// Every group receives the message, so each ungrouped destination gets its own
					// copy, and each load-balanced group gets one copy to handle itself.
					foreach (MQLoadbalancegroup item in _dictNotLoadBalanced.Values)
					{
						item.Send(mes, sMessageHeader,bTraceMessage);
					}
					foreach (MQLoadbalancegroup item in _dictLoadBalanced.Values)
					{
						item.Send(mes, sMessageHeader,bTraceMessage);
					}
				}
			}
		}
		public void Send(byte[] buffer, string sMessageHeader)
		{
			if (_bFlushAll)
			{
				cynotor.ng.logtrace.FwTrace(LogTrace.Activity.MsMQ, "message for destination {0} flushed into oblivion,", Name);
			}
			else
			{
				if (_defaultLoadBalanceGroup != null)
				{
					_defaultLoadBalanceGroup.Send(buffer,sMessageHeader);
				}
				else
				{
					foreach (MQLoadbalancegroup item in _dictNotLoadBalanced.Values)
					{
						item.Send(buffer,sMessageHeader);
					}
					foreach (MQLoadbalancegroup item in _dictLoadBalanced.Values)
					{
						item.Send(buffer,sMessageHeader);
					}
				}
			}
		}

		/// <summary>
		/// This flag covers the whole configuration. It is separate from the per-group flag set by
		/// SetFlushAllForLoadBalanceGroup.
		/// </summary>
		bool _bFlushAll = false;
		public void SetFlushAll(bool bFlushAll)
		{
			_bFlushAll = bFlushAll;
		}

		/// <summary>
		/// Only named groups can be flushed individually; an unknown name is silently ignored.
		/// </summary>
		public void SetFlushAllForLoadBalanceGroup(string csLoadbalanceGroup, bool bFlushAll)
		{
			MQLoadbalancegroup mqLoadBalanceGroup;
			if (_dictLoadBalanced.TryGetValue(csLoadbalanceGroup, out mqLoadBalanceGroup))
			{
				mqLoadBalanceGroup.SetFlushAll(bFlushAll);
			}
		}


		/// <summary>
		/// Stops the group before removing it; Stopped then finds no matching entry and only
		/// rechecks whether both maps are empty.
		/// </summary>
		public void RemoveLoadlanceGroup(string sLoadBalanceGroup)
		{
			MQLoadbalancegroup l;
			if (_dictLoadBalanced.TryGetValue(sLoadBalanceGroup, out l))
			{
				l.Stop(this);
				_dictLoadBalanced.Remove(sLoadBalanceGroup);
			}

		}


		public void AddDestination(string sLoadBalanceGroup, string sRemoteQueue, string sRemoteAddress, bool bFlushAll)
		{
			// The status is reported as an error when the destination is added with flush-all set,
			// and as OK otherwise.
			StatusMessage msgStatus = new StatusMessage(bFlushAll ? StatusInterfaceData.EErrorType.eError : StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorFlushAllActive);
			msgStatus.AddKeyField(StatusInterfaceData.EField.eFieldLoadBalanceGroup, sLoadBalanceGroup);
			msgStatus.AddKeyField(StatusInterfaceData.EField.eFieldQueueName, sRemoteQueue);
			msgStatus.AddKeyField(StatusInterfaceData.EField.eFieldAddress, sRemoteAddress);
			msgStatus.ConcerningHostname = sRemoteAddress;
			cynotor.ng.fcr.Send(msgStatus);


			// The first destination reuses the default group instead of creating a new one, so
			// messages already queued there stay with that destination.
			if (_defaultLoadBalanceGroup!=null)
			{
				_defaultLoadBalanceGroup.LoadBalanceGroupName = sLoadBalanceGroup;
				_defaultLoadBalanceGroup.AddDestination(sRemoteQueue, sRemoteAddress, bFlushAll);
				if (sLoadBalanceGroup.Length==0)
				{
					string sRemoteKey = string.Format("{0}{1}",sRemoteQueue, sRemoteAddress);
					_dictNotLoadBalanced.Add(sRemoteKey, _defaultLoadBalanceGroup);
				}
				else
				{
					_dictLoadBalanced.Add(sLoadBalanceGroup, _defaultLoadBalanceGroup);
				}
				_defaultLoadBalanceGroup = null;
			}
			else 
			{

				// For an ungrouped destination, a repeated queue and address pair is not added. It
				// raises the duplicate alarm and is recorded, and the existing group keeps
				// serving.
				if (sLoadBalanceGroup.Length == 0)
				{
					string sRemoteKey = string.Format("{0}{1}", sRemoteQueue, sRemoteAddress);
					MQLoadbalancegroup mqLoadbalanceGroup;
					if (_dictNotLoadBalanced.TryGetValue(sRemoteKey, out mqLoadbalanceGroup))
					{
						cynotor.ng.logtrace.Log("Duplicate destination {{{0}}} ignored", sRemoteKey);
						_mqAlarm.FcrDuplicateConfigAlarmOn(sRemoteKey);
						_lstDuplicates.Add(sRemoteKey);
					}
					else
					{
						MQLoadbalancegroup mqNew = new MQLoadbalancegroup(Name, "");
						mqNew.AddDestination(sRemoteQueue, sRemoteAddress, bFlushAll);

						_dictNotLoadBalanced.Add(sRemoteKey, mqNew);
					}
				}
				else
				{
					MQLoadbalancegroup mqLoadbalanceGroup;
					// A known group name gains one more destination; an unknown one gets a new
					// group holding just this destination.
					if (_dictLoadBalanced.TryGetValue(sLoadBalanceGroup, out mqLoadbalanceGroup))
					{
						mqLoadbalanceGroup.AddDestination(sRemoteQueue, sRemoteAddress, bFlushAll);
					}
					else
					{
						MQLoadbalancegroup mqNew = new MQLoadbalancegroup(Name, sLoadBalanceGroup);
						mqNew.AddDestination(sRemoteQueue, sRemoteAddress,bFlushAll);
						_dictLoadBalanced.Add(sLoadBalanceGroup, mqNew);
					}
				}
			}
		}

		public void RemoveDestination(string sLoadBalanceGroup, string sRemoteQueue, string sRemoteAddress)
		{
			StatusMessage msgStatus = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorFlushAllActive);
			msgStatus.AddKeyField(StatusInterfaceData.EField.eFieldQueueName, sRemoteQueue);
			msgStatus.AddKeyField(StatusInterfaceData.EField.eFieldLoadBalanceGroup, sLoadBalanceGroup);
			msgStatus.AddKeyField(StatusInterfaceData.EField.eFieldAddress, sRemoteAddress);
			msgStatus.ConcerningHostname = sRemoteAddress;
			cynotor.ng.fcr.Send(msgStatus);


			// Before any destination has been promoted, removal goes straight to the default
			// group.
			if (_defaultLoadBalanceGroup != null)
			{
				_defaultLoadBalanceGroup.RemoveDestination(sRemoteQueue, sRemoteAddress);
			}
			else
			{
				if (sLoadBalanceGroup.Length == 0)
				{
					string sRemoteKey = string.Format("{0}{1}", sRemoteQueue, sRemoteAddress);
					// A pending duplicate is removed first, so removing one of two identical
					// entries leaves the original group running. The alarm is cleared only when no
					// duplicates remain.
					if (_lstDuplicates.Remove(sRemoteKey))
					{
						cynotor.ng.logtrace.Log("Previous duplicate {{{0}}} removal ignored", sRemoteKey);
						if (_lstDuplicates.Count == 0)
						{
							_mqAlarm.FcrDuplicateConfigAlarmOff();
						}
					}
					else
					{
						MQLoadbalancegroup mqLoadbalanceGroup;
						if (_dictNotLoadBalanced.TryGetValue(sRemoteKey, out mqLoadbalanceGroup))
						{
							mqLoadbalanceGroup.Stop(this);
							_dictNotLoadBalanced.Remove(sRemoteKey);
						}
						else
						{
							cynotor.ng.logtrace.Log("Could not find nongrouped entry {0} to remove", sRemoteKey);
						}
					}
				}
				else
				{
					MQLoadbalancegroup mqLoadbalanceGroup;
					if (_dictLoadBalanced.TryGetValue(sLoadBalanceGroup, out mqLoadbalanceGroup))
					{
						mqLoadbalanceGroup.RemoveDestination(sRemoteQueue, sRemoteAddress);
						// A named group is stopped and dropped only once it has no destinations
						// and no elements left, so removing its last destination while messages
						// remain keeps it in the map.
						if (mqLoadbalanceGroup.DestinationCount == 0 && mqLoadbalanceGroup.ElementCount == 0)
						{
							mqLoadbalanceGroup.Stop(this);
							_dictLoadBalanced.Remove(sLoadBalanceGroup);
						}
					}
					else
					{
						cynotor.ng.logtrace.Log("Could not find grouped entry {0} to remove destination {1}/{2} from", sLoadBalanceGroup, sRemoteQueue, sRemoteAddress);
					}
				}
			}
		}

		public void Purge()
		{
			// Runs on the purge thread: the copies are taken under the lock that the
			// configuration callbacks and Stopped hold when they change the maps.
			Dictionary<string, MQLoadbalancegroup> notLoadBalanced, loadBalanced;
			lock (cynotor.ng.synchronization)
			{
				notLoadBalanced = new Dictionary<string, MQLoadbalancegroup>(_dictNotLoadBalanced);
				loadBalanced = new Dictionary<string, MQLoadbalancegroup>(_dictLoadBalanced);
			}
			foreach (KeyValuePair<string, MQLoadbalancegroup> entry in notLoadBalanced)
			{
				entry.Value.Purge();
			}
			foreach (KeyValuePair<string, MQLoadbalancegroup> entry in loadBalanced)
			{
				entry.Value.Purge();
			}
			// The field is read once into a local so the null check and the Purge call see the
			// same group, even if AddDestination clears it meanwhile.
			MQLoadbalancegroup def = _defaultLoadBalanceGroup;
			if (def != null)
			{
				def.Purge();
			}
		}

		/// <summary>
		/// Appends to the caller's list rather than replacing it. Entries come from the default
		/// group alone, or from the ungrouped map and then the grouped map.
		/// </summary>
		public void GetStats(MQStatisticsList list)
		{
			if (_defaultLoadBalanceGroup != null)
			{
				_defaultLoadBalanceGroup.GetStats(list);
			}
			else
			{
				foreach (MQLoadbalancegroup item in _dictNotLoadBalanced.Values)
				{
					item.GetStats(list);
				}
				foreach (MQLoadbalancegroup item in _dictLoadBalanced.Values)
				{
					item.GetStats(list);
				}
			}
		}

		void IMQLoadbalancegroup.Stopped(MQLoadbalancegroup mqLoadbalancegroup)
		{
			// A group removed from the maps when it was stopped may since have been replaced by a
			// new one under the same key, which stays.
			MQLoadbalancegroup current;
			if (mqLoadbalancegroup.LoadBalanceGroupName.Length == 0)
			{
				if (_dictNotLoadBalanced.TryGetValue(mqLoadbalancegroup.NonGroupRemoteKey, out current) && current == mqLoadbalancegroup)
					_dictNotLoadBalanced.Remove(mqLoadbalancegroup.NonGroupRemoteKey);
			}
			else
			{
				if (_dictLoadBalanced.TryGetValue(mqLoadbalancegroup.LoadBalanceGroupName, out current) && current == mqLoadbalancegroup)
					_dictLoadBalanced.Remove(mqLoadbalancegroup.LoadBalanceGroupName);
			}
			// The owner is told only when both maps are empty, which can also follow a removal
			// that was not triggered by Stop.
			if (_dictLoadBalanced.Count == 0 && _dictNotLoadBalanced.Count == 0)
			{
				if (_Itf != null)
					_Itf.Stopped(this);
			}
		}

	}
}
