using System.Collections.Generic;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Messaging
{
	//******************************************************************* 2012-12-27 *
	
	internal class MessageCacheList
	{
		/// <summary>
		/// Process-wide registry of live caches, used only for tracing.
		/// </summary>
		public static readonly MessageCacheList Instance = new MessageCacheList();
		private List<MessageCache> _MessageCaches = new List<MessageCache>();

		/// <summary>
		/// Private so Instance stays the single registry.
		/// </summary>
		private MessageCacheList()
		{
		}

		//******************************************************************* 2012-12-27 *
	
		internal void Add(MessageCache mc)
		{
			_MessageCaches.Add(mc);
		}

		//******************************************************************* 2012-12-27 *
		
		internal void Remove(MessageCache mc)
		{
			_MessageCaches.Remove(mc);
		}

		//******************************************************************* 2012-12-27 *
		
		internal void Trace()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.General, null))
		  {
			 foreach (MessageCache mc in _MessageCaches)
			 {
				mc.Trace();
			 }
		  }
		}
	}
}
