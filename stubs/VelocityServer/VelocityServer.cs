// Stands in for VelocityServerNg, the server the velocity client (Cynotor.Ng.Velocity) talks to; not in the repository.
// Own small replacement on 003's PortalV2 server API: each session carries one VelocityMessage request and is
// stopped with the reply. Counters are kept in memory per item (type, info) and event type as a list of
// occurrences; a velocity is the count and value sum of the occurrences within its time window
// (Messages.Enums.EVelocityType numbering). Locks are flags per item with an expiry.
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Velocity.Messages;

namespace VelocityServer
    {
    public class VelocityServer : ISessionAccepter, ISession
        {
        /// <summary>Time window of each velocity type.</summary>
        static readonly Dictionary<uint, TimeSpan> Windows = new Dictionary<uint, TimeSpan>()
            {
            { 1, TimeSpan.FromDays(7) }, { 2, TimeSpan.FromDays(30) }, { 3, TimeSpan.FromDays(365) }, { 4, TimeSpan.FromDays(1) },
            { 5, TimeSpan.FromDays(28) }, { 6, TimeSpan.FromHours(1) }, { 7, TimeSpan.FromMinutes(30) }, { 8, TimeSpan.FromDays(365) },
            { 10, TimeSpan.FromHours(6) }, { 11, TimeSpan.FromDays(90) }, { 12, TimeSpan.FromHours(3) }, { 13, TimeSpan.FromDays(60) },
            { 14, TimeSpan.FromMinutes(2) }, { 15, TimeSpan.FromDays(14) }, { 16, TimeSpan.FromMinutes(5) }
            };

        class Occurrence
            {
            public DateTime Time;
            public uint Count;
            public ulong Value;
            }

        readonly Dictionary<string, Dictionary<uint, List<Occurrence>>> items = new Dictionary<string, Dictionary<uint, List<Occurrence>>>();
        readonly Dictionary<string, DateTime> locks = new Dictionary<string, DateTime>();
        object portal;

        /// <summary>Listens for velocity clients on listenAddress:port.</summary>
        public void Start(int port, string listenAddress = "127.0.0.1")
            {
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.portalV2.Start(null, "VelocityServerNg", out portal);
                cynotor.ng.portalV2.StartAcceptingSessions(portal, this);
                cynotor.ng.portalV2.AddTcpServer(portal, port, listenAddress);
                }
            }

        void ISessionAccepter.ISessionAccepterNewSession(object SystemReferencePortal, object ClientReferencePortal, object SystemReferenceSession, CBinaryField Message, out ISession ISession, ref object ClientReferenceSession)
            {
            ISession = this;
            var request = new VelocityMessage();
            var reply = new VelocityMessage();
            reply.m_ieResult.Present = true;
            if (!request.Decode(Message) || !request.m_ieMessageType.Present || !request.m_ieItem.Present)
                Fail(reply, VelocityMessage.Result.ECode.InnerError, "Missing IE: MessageType or Item");
            else
                lock (items)
                    Handle(request, reply);
            cynotor.ng.portalV2.session.Stop(SystemReferenceSession, reply);
            }

        static void Fail(VelocityMessage reply, VelocityMessage.Result.ECode code, string description)
            {
            reply.m_ieResult.m_eCode = code;
            reply.m_ieResult.m_ieInnerErrors[0].Present = true;
            reply.m_ieResult.m_ieInnerErrors[0].m_sDescription = description;
            }

        void Handle(VelocityMessage request, VelocityMessage reply)
            {
            string item = string.Format("{0}:{1}", request.m_ieItem.m_uiType.Value, request.m_ieItem.m_sInfo.Value);
            DateTime now = DateTime.UtcNow;
            Dictionary<uint, List<Occurrence>> events;
            items.TryGetValue(item, out events);
            DateTime lockedUntil;
            bool locked = locks.TryGetValue(item, out lockedUntil) && lockedUntil > now;
            reply.m_ieResult.m_eCode = VelocityMessage.Result.ECode.Success;
            switch (request.m_ieMessageType.m_eMessageType.Value)
                {
                case VelocityMessage.MessageType.EMessageType.SetEvent:
                    {
                    var set = request.m_ieSetEvent;
                    if (!set.Present)
                        {
                        Fail(reply, VelocityMessage.Result.ECode.InnerError, "Missing IE: SetEvent");
                        return;
                        }
                    if (events == null)
                        items.Add(item, events = new Dictionary<uint, List<Occurrence>>());
                    List<Occurrence> occurrences;
                    if (!events.TryGetValue(set.m_uiType, out occurrences))
                        events.Add(set.m_uiType, occurrences = new List<Occurrence>());
                    DateTime time = set.m_cTime.Year == 0 ? now : ((DateTime)set.m_cTime).ToUniversalTime();
                    occurrences.Add(new Occurrence() { Time = time, Count = set.m_uiCount, Value = set.m_ui64Value });
                    AddEvent(reply, set.m_uiType, occurrences, now);
                    bool hit = set.m_ieMaxCountConditions.Any(c => Sum(occurrences, c.m_uiVeloType, now, o => o.Count) > c.m_ui64Max.Value)
                        || set.m_ieMaxValueConditions.Any(c => Sum(occurrences, c.m_uiVeloType, now, o => o.Value) > c.m_ui64Max.Value);
                    if (hit)
                        reply.m_ieResult.m_eCode = VelocityMessage.Result.ECode.ConditionHit;
                    break;
                    }
                case VelocityMessage.MessageType.EMessageType.GetEvent:
                    if (events == null)
                        {
                        Fail(reply, VelocityMessage.Result.ECode.ItemUnknown, "Unknown item " + item);
                        return;
                        }
                    if (request.m_ieEvents.Count > 0)
                        {
                        uint eventType = request.m_ieEvents[0].m_uiType;
                        if (!events.ContainsKey(eventType))
                            {
                            Fail(reply, VelocityMessage.Result.ECode.EventUnknown, "Unknown event " + eventType);
                            return;
                            }
                        AddEvent(reply, eventType, events[eventType], now);
                        }
                    else
                        foreach (var e in events)
                            AddEvent(reply, e.Key, e.Value, now);
                    break;
                case VelocityMessage.MessageType.EMessageType.ResetEvent:
                    {
                    uint eventType = request.m_ieSetEvent.Present ? request.m_ieSetEvent.m_uiType.Value : request.m_ieEvents.Count > 0 ? request.m_ieEvents[0].m_uiType.Value : 0;
                    if (events == null)
                        Fail(reply, VelocityMessage.Result.ECode.ItemUnknown, "Unknown item " + item);
                    else if (!events.Remove(eventType))
                        Fail(reply, VelocityMessage.Result.ECode.EventUnknown, "Unknown event " + eventType);
                    break;
                    }
                case VelocityMessage.MessageType.EMessageType.Lock:
                    if (locked)
                        Fail(reply, VelocityMessage.Result.ECode.Locked, "Item is locked");
                    else
                        locks[item] = now.AddSeconds(request.m_ieDuration.Present ? request.m_ieDuration.m_uiSeconds.Value : 0);
                    break;
                case VelocityMessage.MessageType.EMessageType.Unlock:
                    locks.Remove(item);
                    break;
                case VelocityMessage.MessageType.EMessageType.CheckLock:
                    reply.m_ieResult.m_eCode = locked ? VelocityMessage.Result.ECode.Locked : VelocityMessage.Result.ECode.Unlocked;
                    break;
                default:
                    Fail(reply, VelocityMessage.Result.ECode.InnerError, "Unknown message type");
                    break;
                }
            }

        static ulong Sum(List<Occurrence> occurrences, uint velocityType, DateTime now, Func<Occurrence, ulong> value)
            {
            TimeSpan window;
            if (!Windows.TryGetValue(velocityType, out window))
                return 0;
            return occurrences.Where(o => o.Time > now - window && o.Time <= now).Aggregate(0UL, (sum, o) => sum + value(o));
            }

        static void AddEvent(VelocityMessage reply, uint eventType, List<Occurrence> occurrences, DateTime now)
            {
            var e = reply.m_ieEvents[reply.m_ieEvents.Count];
            e.Present = true;
            e.m_uiType = eventType;
            foreach (var window in Windows.Keys.OrderBy(k => k))
                {
                var velocity = e.m_ieVelocities[e.m_ieVelocities.Count];
                velocity.Present = true;
                velocity.m_uiType = window;
                velocity.m_uiCount = (uint)Sum(occurrences, window, now, o => o.Count);
                velocity.m_i64Sum = (long)Sum(occurrences, window, now, o => o.Value);
                }
            }

        void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
            {
            }

        void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
            {
            }

        void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
            {
            }
        }
    }
