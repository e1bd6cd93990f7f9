/*
 * Holds identity details and counters for one message queue destination, with every field starting
 * empty, false or zero. MQStatisticsList is a plain list of these entries with no members added.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Connections.MsMQ.Private
{
	public class MQStatistics
	{
		public MQStatistics()
		{
			SystemReference = null;
			DestinationName = System.String.Empty;
			LoadBalanceGroup = System.String.Empty;
			Path = System.String.Empty;
			Open = false;
			MemQueueInMemory = 0;
			MemQueueMaxInMemory = 0;
			MemQueueProcessed = 0;
			MessagesSend = 0;
		}
		public Object SystemReference
		{
			get;
			set;
		}

		public string DestinationName
		{
			get;
			set;
		}
		public string LoadBalanceGroup
		{
			get;
			set;
		}
		public string Path
		{
			get;
			set;
		}
		public bool Open
		{
			get;
			set;
		}
		public UInt64 MemQueueInMemory
		{
			get;
			set;
		}
		public UInt64 MemQueueMaxInMemory
		{
			get;
			set;
		}
		public UInt64 MemQueueProcessed
		{
			get;
			set;
		}
		public UInt64 MessagesSend
		{
			get;
			set;
		}
	}
	public class MQStatisticsList : List<MQStatistics>
	{
	}
}
