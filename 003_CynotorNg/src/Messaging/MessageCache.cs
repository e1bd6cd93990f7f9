/*
 * Pools message objects per concrete type so a released message can be handed out again instead of
 * allocating a new one. Claim<T> gets or creates the list for typeof(T) and pops a released
 * container or creates a fresh T; Release finds the container holding that exact instance, marks
 * it free, pushes it back and clears the message. Every step locks the shared
 * cynotor.ng.synchronization object. Each cache registers itself in MessageCacheList when
 * constructed so TraceAll can reach it, and its finalizer clears and unregisters it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Messaging
{
	public class MessageCache
	{
		#region Nested classes

		/// <summary>
		/// Pairs a pooled message with its bookkeeping; Claimed starts true because a container is
		/// created only inside Claim, already handed out, and Id is its index in AllObjects at
		/// creation.
		/// </summary>
		private class CachedMessageContainer
		{
			public int Id;
			public bool Claimed = true;
			public DateTime  LastClaimTime;
			public CMessage cachedobject;
			public void Trace()
			{
			  using (CLogTrace.FwFunctionEntry(Activity.General, this))
			  {
				 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "Id                 ", Id);
				 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "Claimed            ", Claimed);
				 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "LastClaimTime      ", LastClaimTime);
				 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.General, "Hashcode of message", cachedobject.GetHashCode());
			  }
			}
		}

		private class CachedMessageContainerList
		{
			public Type     MessageType { get; set; }

			/// <summary>
			/// Released containers wait here for reuse while AllObjects keeps every container ever
			/// created, so a free container sits in both lists and Trace counts from AllObjects.
			/// </summary>
			private Stack<CachedMessageContainer> FreeObjectStack = new Stack<CachedMessageContainer>();
			private List<CachedMessageContainer> AllObjects = new List<CachedMessageContainer>();


			public void Trace()
			{
			  using (CLogTrace.FwFunctionEntry(Activity.General, this))
			  {
				 cynotor.ng.logtrace.FwTrace(Activity.General, "Total number of items   = {0}", AllObjects.Count);
				 cynotor.ng.logtrace.FwTrace(Activity.General, "Number of claimed items = {0}", AllObjects.Count(x => x.Claimed));
				 cynotor.ng.logtrace.FwTrace(Activity.General, "Number of free    items = {0}", AllObjects.Count(x => !x.Claimed));
				 foreach (CachedMessageContainer Item in AllObjects)
				 {
					Item.Trace();
				 }
			  }
			}

			//******************************************************************* 2012-12-27 *

			public T Claim<T>() where T : CMessage, new()
			{
				lock (cynotor.ng.synchronization)
				{
					// Example: the first Claim creates container 0 and returns a new T; after
					// Release, the next Claim pops that container and returns the same, cleared
					// instance. The stack hands back the most recently released container first.
					if (FreeObjectStack.Count == 0)
					{
						CachedMessageContainer CachedMessageContainer = new CachedMessageContainer { cachedobject = new T(), LastClaimTime = DateTime.Now };
						CachedMessageContainer.Id = AllObjects.Count;

						AllObjects.Add(CachedMessageContainer);

						return (T)CachedMessageContainer.cachedobject;
					}
					else
					{
						CachedMessageContainer CachedMessageContainer = FreeObjectStack.Pop();
						CachedMessageContainer.Claimed = true;
						CachedMessageContainer.LastClaimTime = DateTime.Now;
						return (T)CachedMessageContainer.cachedobject;
					}
				}
			}

			//******************************************************************* 2012-12-27 *

			public void Release(CMessage message)
			{
				lock (cynotor.ng.synchronization)
				{
					// Single finds the container holding this message by ==; a message not claimed
					// from this list, or claimed before Clear emptied it, throws
					// InvalidOperationException.
					CachedMessageContainer CachedMessageContainer = AllObjects.Single(x => x.cachedobject == message);
					CachedMessageContainer.Claimed = false;
					FreeObjectStack.Push(CachedMessageContainer);
					// Clearing happens inside the lock, so a concurrent Claim cannot pop the
					// container before its message has been cleared.
					CachedMessageContainer.cachedobject.Clear();
				}
			}

			//******************************************************************* 2012-12-27 *

			internal void Clear()
			{
				lock (cynotor.ng.synchronization)
				{
					FreeObjectStack.Clear();
					AllObjects.Clear();
				}
			}
		}
		#endregion

		/// <summary>
		/// One list per message type, searched linearly by GetCachedMessageContainerList and
		/// created on first use.
		/// </summary>
		private List<CachedMessageContainerList> _CachedMessageContainerLists = new List<CachedMessageContainerList>();

		//******************************************************************* 2012-12-27 *

		public void Trace()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.General, this))
		  {
			 foreach (CachedMessageContainerList CachedMessageContainerList in _CachedMessageContainerLists)
			 {
				CachedMessageContainerList.Trace();
			 }
		  }
		}

		//******************************************************************* 2012-12-27 *
		
		public static void TraceAll()
		{
		  using (CLogTrace.FwFunctionEntry(Activity.General, null))
		  {
			 MessageCacheList.Instance.Trace();
		  }
		}

		/// <summary>
		/// Registers this cache in the process-wide MessageCacheList so TraceAll can reach it.
		/// </summary>
		public MessageCache()
		{
			MessageCacheList.Instance.Add(this);
		}

		//******************************************************************* 2012-12-27 *
		
		~MessageCache()
		{
			// Runs on the finalizer thread and takes the shared lock through both Clear and
			// Remove.
			Clear();
			MessageCacheList.Instance.Remove(this);
		}

		//******************************************************************* 2012-12-27 *

		public T Claim<T>() where T : CMessage, new()
		{
			// Monitor locks are reentrant, so the nested locks taken by
			// GetCachedMessageContainerList and the list's Claim on the same object do not block
			// this thread.
			lock (cynotor.ng.synchronization)
			{
				return GetCachedMessageContainerList(typeof(T)).Claim<T>();
			}
		}

		//******************************************************************* 2012-12-27 *
		
		public void Release(CMessage message)
		{
			lock (cynotor.ng.synchronization)
			{
				// The list is chosen by runtime type, which matches the typeof(T) used at Claim
				// because the pooled instance was created as new T().
				GetCachedMessageContainerList(message.GetType()).Release(message);
			}
		}

		//******************************************************************* 2012-12-27 *
		
		public void Release(ref CMessage message)
		{
			lock (cynotor.ng.synchronization)
			{
				Release(message);
				// The caller's reference is dropped as part of the release, so a later use of it
				// fails with NullReferenceException instead of touching a pooled message.
				message = null;
			}
		}

		//******************************************************************* 2012-12-27 *
		
		public void Clear()
		{
			lock (cynotor.ng.synchronization)
			{
				foreach (var CachedMessageContainerList in _CachedMessageContainerLists)
				{
					CachedMessageContainerList.Clear();
				}
			}
		}

		//******************************************************************* 2012-12-27 *
		
		private CachedMessageContainerList GetCachedMessageContainerList(Type messageType)
		{
			lock (cynotor.ng.synchronization)
			{
				// SingleOrDefault cannot meet two lists for one type, because lists are added only
				// here, under the lock, after this lookup fails.
				var CachedMessageContainerList = _CachedMessageContainerLists.SingleOrDefault(x => x.MessageType == messageType);
				if (CachedMessageContainerList == null)
				{
					CachedMessageContainerList = new CachedMessageContainerList { MessageType = messageType };
					_CachedMessageContainerLists.Add(CachedMessageContainerList);
				}
				return CachedMessageContainerList;
			}
		}

		//******************************************************************* 2012-12-27 *
	
		public class Statistics
		{
			public int Id { get; internal set; }

			public bool Claimed { get; internal set; }
			public DateTime LastClaimed { get; internal set; }
		}

		//******************************************************************* 2012-12-27 *
		
		public List<Statistics> GetStatistics()
		{
			List<Statistics> result = new List<Statistics>();
			lock (cynotor.ng.synchronization)
			{
			}
			return result;
		}
	}
}
