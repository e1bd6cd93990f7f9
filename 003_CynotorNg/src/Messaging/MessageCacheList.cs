using System;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Messaging
{
	//******************************************************************* 2012-12-27 *
	
	internal class MessageCacheList
	{
		/// <summary>
		/// Process-wide registry of live caches, used only for tracing. It holds them weakly, so a
		/// dropped cache is still finalized.
		/// </summary>
		public static readonly MessageCacheList Instance = new MessageCacheList();
		private List<WeakReference<MessageCache>> _MessageCaches = new List<WeakReference<MessageCache>>();

		/// <summary>
		/// Private so Instance stays the single registry.
		/// </summary>
		private MessageCacheList()
		{
		}

		//******************************************************************* 2012-12-27 *
	
		internal void Add(MessageCache mc)
		{
			lock (cynotor.ng.synchronization)
				_MessageCaches.Add(new WeakReference<MessageCache>(mc));
		}

		//******************************************************************* 2012-12-27 *
		
		internal void Remove(MessageCache mc)
		{
			// Called from the finalizer, when the cache's own entry no longer has a target.
			lock (cynotor.ng.synchronization)
				_MessageCaches.RemoveAll(x => { MessageCache target; return !x.TryGetTarget(out target) || target == mc; });
		}

		//******************************************************************* 2012-12-27 *
		
		internal void Trace()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.General, null))
		  lock (cynotor.ng.synchronization)
		  {
			 foreach (WeakReference<MessageCache> reference in _MessageCaches)
			 {
				MessageCache mc;
				if (reference.TryGetTarget(out mc))
					mc.Trace();
			 }
		  }
		}
	}
}
