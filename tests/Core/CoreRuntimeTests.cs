/*
 * Exercises the running framework's first- and second-generation timers, thread pool, in-memory
 * queue, both dependency trackers, MD5 and AES helpers and phone number plan rules. The test
 * object passes itself as the callback target for every interface it implements. Each callback
 * turns its arguments into a short text in a shared list and sets an event, and WaitFor polls that
 * list until the expected text appears. Most framework calls are made inside a lock on
 * cynotor.ng.synchronization. Assertions read a copy of the list taken under the list's own lock,
 * since some callbacks arrive on other threads.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using Cynotor.Ng.MemQueue;
using Xunit;

namespace Cynotor.Tests.Core
    {
    /// <summary>
    /// Timers, thread pool, in-memory queues, dependencies and encryption of the running framework.
    /// </summary>
    public class CoreRuntimeTests : Cynotor.Ng.Timers.ITimers, Cynotor.Ng.Dependency.IDependency, Cynotor.Ng.DependencyV2.IDependency, IMemQueueReader<string>
        {
        /// <summary>
        /// Every callback appends here, from the test thread or from framework threads, so the list
        /// is only touched under lock(events).
        /// </summary>
        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Set on each Record so that WaitFor wakes early. Being auto-reset, one Set releases only
        /// one wait, which is why WaitFor also rechecks the list after each timeout. The repeating
        /// timer test sets it directly.
        /// </summary>
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        /// <summary>Run inside a DependencyV2 Up or Down callback, with what was recorded.</summary>
        private Action<string> onDependencyV2;

        /// <summary>
        /// xUnit builds a new instance for each test, so the list, the signal and the callback hook
        /// start empty, and Framework.Start runs before every test.
        /// </summary>
        public CoreRuntimeTests()
            {
            Framework.Start();
            }

        /// <summary>
        /// Adds under the list's lock and only then signals, so a waiter woken by the signal
        /// already finds the entry.
        /// </summary>
        private void Record(string what)
            {
            lock (events)
                events.Add(what);
            signal.Set();
            }

        /// <summary>
        /// Returns a copy, so assertions and Array.IndexOf never see the list change under them
        /// while callbacks keep adding.
        /// </summary>
        private string[] Events()
            {
            lock (events)
                return events.ToArray();
            }

        /// <summary>
        /// Each explicit interface member records a prefix plus the client reference, which is how
        /// tests tell which callback fired and for whom. Here "v1 " marks a first-generation timer
        /// expiry.
        /// </summary>
        void Cynotor.Ng.Timers.ITimers.ITimersExpiry(object ClientReference) { Record("v1 " + ClientReference); }
        /// <summary>
        /// Both dependency generations record "up " and "down " the same way; tests keep them apart
        /// by using different client references.
        /// </summary>
        void Cynotor.Ng.Dependency.IDependency.IDependencyUp(object SystemReference, object ClientReference) { Record("up " + ClientReference); }
        void Cynotor.Ng.Dependency.IDependency.IDependencyDown(object SystemReference, object ClientReference) { Record("down " + ClientReference); }
        /// <summary>
        /// Records the joined dictionary values, so subscription v2 with two dependencies yields
        /// "created v2 sysref,sysrefb".
        /// </summary>
        void Cynotor.Ng.DependencyV2.IDependency.IDependency_Created(object systemReferenceDependency, object clientReference, Dictionary<string, object> dependenciesAndSystemReferences)
            { Record("created " + clientReference + " " + string.Join(",", dependenciesAndSystemReferences.Values)); }
        /// <summary>
        /// Records first and then runs the hook, so a test's hook already finds its own event in
        /// the list. The hook is null unless a test sets it.
        /// </summary>
        void Cynotor.Ng.DependencyV2.IDependency.IDependency_Up(object systemReferenceDependency, object clientReference) { Record("up " + clientReference); onDependencyV2?.Invoke("up " + clientReference); }
        void Cynotor.Ng.DependencyV2.IDependency.IDependency_Down(object systemReferenceDependency, object clientReference) { Record("down " + clientReference); onDependencyV2?.Invoke("down " + clientReference); }
        /// <summary>
        /// Records "data " plus the element delivered, so tests can check which queued element
        /// arrived.
        /// </summary>
        void IMemQueueReader<string>.Data(object SystemReference, object ClientReference, string element) { Record("data " + element); }
        void IMemQueueReader<string>.Stopped(object SystemReference, object ClientReference) { Record("stopped " + ClientReference); }

        /// <summary>
        /// Polls in 50 ms steps: with the default 5000 that is at most 100 waits, each cut short by
        /// a Record. A missed or consumed signal costs at most one step. On timeout,
        /// Assert.Contains fails and shows the list.
        /// </summary>
        private void WaitFor(string what, int timeoutMs = 5000)
            {
            for (int waited = 0; waited < timeoutMs && Array.IndexOf(Events(), what) < 0; waited += 50)
                signal.WaitOne(50);
            Assert.Contains(what, Events());
            }

        /// <summary>
        /// Two timers are started, and the second is cancelled in the same locked block, well
        /// before its 150 ms can pass.
        /// </summary>
        [Fact]
        public void TimersV2_FireAndCancel()
            {
            object fired, cancelled;
            // One expiry delegate serves both timers and records "v2 " plus the client reference.
            var expired = new Cynotor.Ng.TimersV2.ExpiredAction((s, c) => Record("v2 " + c));
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.timersv2.Start(100, expired, "fired", out fired);
                cynotor.ng.timersv2.Start(150, expired, "cancelled", out cancelled);
                cynotor.ng.timersv2.Cancel(cancelled);
                }
            WaitFor("v2 fired");
            // With "fired" seen at about 100 ms, another 300 ms goes well past the cancelled
            // timer's 150 ms. Its absence therefore means it was cancelled, not merely late.
            Thread.Sleep(300);
            Assert.DoesNotContain("v2 cancelled", Events());
            }

        [Fact]
        public void TimersV2_RepeatingTimer_FiresUntilCancelled()
            {
            object repeating;
            int count = 0;
            // Counts expiries atomically because they come from a framework thread. It sets the
            // signal exactly at the third expiry, which ends the wait loop below early.
            var expired = new Cynotor.Ng.TimersV2.ExpiredAction((s, c) => { if (Interlocked.Increment(ref count) == 3) signal.Set(); });
            // Started with the extra true argument; the test expects this timer to keep firing
            // every 50 ms until the Cancel below.
            lock (cynotor.ng.synchronization)
                cynotor.ng.timersv2.Start(50, true, expired, null, out repeating);
            // Waits up to 5 s for three expiries; at 50 ms each that normally takes about 150 ms.
            for (int waited = 0; waited < 5000 && count < 3; waited += 50)
                signal.WaitOne(50);
            lock (cynotor.ng.synchronization)
                cynotor.ng.timersv2.Cancel(repeating);
            // Snapshot taken right after Cancel. The 200 ms sleep covers four more periods, so any
            // firing after the cancel would change count.
            int atCancel = count;
            Thread.Sleep(200);
            Assert.True(atCancel >= 3);
            Assert.Equal(atCancel, count);
            }

        [Fact]
        public void TimersV1_FireAndStop()
            {
            // First-generation timers are keyed by the client reference: StopTimer takes the same
            // "stopped" string given to StartTimer, and expiry comes back through ITimersExpiry on
            // this object.
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.timers.StartTimer(this, "fired", 100);
                cynotor.ng.timers.StartTimer(this, "stopped", 150);
                cynotor.ng.timers.StopTimer("stopped");
                }
            WaitFor("v1 fired");
            // Sleeping 300 ms past "fired" lets the stopped timer's 150 ms elapse, so the test
            // proves it was stopped rather than late.
            Thread.Sleep(300);
            Assert.DoesNotContain("v1 stopped", Events());
            }

        [Fact]
        public void ThreadPool_RunsQueuedWork()
            {
            // The work records the name of the thread it ran on. The wait below therefore proves
            // it ran on a thread named "NG ThreadPool" and not on the test thread.
            lock (cynotor.ng.synchronization)
                cynotor.ng.threadpool.StartThread("CoreTest", () => Record("ran on " + Thread.CurrentThread.Name));
            WaitFor("ran on NG ThreadPool");
            }

        [Fact]
        public void MemQueue_PassesItems_AndRefusesWritesAfterStop()
            {
            object queue, read;
            string element;
            cynotor.ng.memqueue.Create<string>(out queue);
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.memqueue.writer.Write(queue, "first");
                // A synchronous Read, made before any reader is started, returns the queued
                // element at once. On the now empty queue, the next Read returns NoElements
                // instead of blocking.
                Assert.Equal(EReadResult.ElementRead, cynotor.ng.memqueue.reader.Read(queue, out element));
                Assert.Equal("first", element);
                Assert.Equal(EReadResult.NoElements, cynotor.ng.memqueue.reader.Read(queue, out element));
                cynotor.ng.memqueue.writer.Write(queue, "second");
                cynotor.ng.memqueue.writer.Write(queue, "third");
                // Two elements are queued before the reader starts. Delivery goes to Data on this
                // object, and the wait checks that the older element, "second", arrives.
                cynotor.ng.memqueue.reader.StartRead(queue, this, "reader", out read);
                }
            WaitFor("data second");

            lock (cynotor.ng.synchronization)
                {
                // Read is started twice more after "second" was delivered. The final assertion
                // requires "third" to have been delivered by the time the stop was reported.
                cynotor.ng.memqueue.reader.StartRead(queue, this, "reader", out read);
                cynotor.ng.memqueue.reader.StartRead(queue, this, "reader", out read);
                // A write after Stop must fail. Assert.Throws<Exception> passes only for that
                // exact type, not for a subclass.
                cynotor.ng.memqueue.Stop<string>(queue, "stop");
                Assert.Throws<Exception>(() => cynotor.ng.memqueue.writer.Write(queue, "late"));
                }
            // The reader is told of the stop with Stop's reference.
            WaitFor("stopped stop");
            Assert.Contains("data third", Events());
            }

        [Fact]
        public void MemQueue_ReadStartedOnAQueuedElement_IsServed()
            {
            object queue, read;
            cynotor.ng.memqueue.Create<string>(out queue);
            lock (cynotor.ng.synchronization)
                cynotor.ng.memqueue.writer.Write(queue, "waiting");
            // The delivery thread has seen the write with no reader; no write follows the read.
            Thread.Sleep(200);
            lock (cynotor.ng.synchronization)
                cynotor.ng.memqueue.reader.StartRead(queue, this, "reader", out read);
            // The element written before any reader existed must still be delivered, with no later
            // write to set delivery off.
            WaitFor("data waiting");
            // Stops the queue so the reader started above ends before the test returns.
            lock (cynotor.ng.synchronization)
                cynotor.ng.memqueue.Stop<string>(queue);
            }

        /// <summary>
        /// Subscription v1 hears only the combined state: up once both a and b are up, and down
        /// when one of them goes down.
        /// </summary>
        [Fact]
        public void DependencyV1_ReportsAllUpAndDownToSubscribers()
            {
            object a, b, subscription;
            // A fresh 32-digit hex name per run keeps these dependencies apart from those of other
            // tests in the same running framework.
            string name = Guid.NewGuid().ToString("N");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependency.Create(name + "a", null, out a);
                cynotor.ng.dependency.Create(name + "b", null, out b);
                // Names are unique regardless of case.
                Assert.Throws<Exception>(() => { object c; cynotor.ng.dependency.Create(name.ToUpper() + "A", null, out c); });
                // Subscribed after both dependencies exist and while both are down, so no event
                // comes yet.
                cynotor.ng.dependency.Subscribe(this, "v1", out subscription);
                cynotor.ng.dependency.Up(a);
                // Only a is up, so nothing is reported. Checking with no wait means that a report
                // made during Up would already be in the list.
                Assert.Empty(Events());
                cynotor.ng.dependency.Up(b);
                cynotor.ng.dependency.Down(a);
                cynotor.ng.dependency.Unsubscribe(subscription);
                cynotor.ng.dependency.Cancel(a);
                cynotor.ng.dependency.Cancel(b);
                }
            // Compared with no wait, so the test relies on V1 reporting during Up and Down
            // themselves. The Cancel calls, made after Unsubscribe, add nothing.
            Assert.Equal(new[] { "up v1", "down v1" }, Events());
            }

        [Fact]
        public void DependencyV2_ReportsCreatedUpAndDownToSubscribers()
            {
            object subscription, first;
            string name = Guid.NewGuid().ToString("N");
            lock (cynotor.ng.synchronization)
                {
                // SignalUp on a name that was never Created throws ArgumentException.
                Assert.Throws<ArgumentException>(() => cynotor.ng.dependencyV2.SignalUp(name));
                // v2 depends on both names, while first depends only on name. Neither is reported
                // until all of its dependencies are Created.
                cynotor.ng.dependencyV2.Subscribe(this, "v2", out subscription, name, name + "b");
                cynotor.ng.dependencyV2.Subscribe(this, "first", out first, name);
                // Completes first's set and gives "created first sysref"; v2 still waits for name
                // + "b".
                cynotor.ng.dependencyV2.Created(name, "sysref");
                cynotor.ng.dependencyV2.SignalUp(name);
                }
            // The first goes up and down while the second is not created yet: "v2" hears nothing
            // before its Created.
            WaitFor("up first");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.SignalDown(name);
            WaitFor("down first");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependencyV2.Unsubscribe(first);
                // first is unsubscribed before b is created, so it gets nothing more. Creating b
                // completes v2's set, with both system references joined.
                cynotor.ng.dependencyV2.Created(name + "b", "sysrefb");
                }
            WaitFor("created v2 sysref,sysrefb");
            lock (cynotor.ng.synchronization)
                {
                // v2 goes up only once both names are up; a single SignalDown then takes it down
                // again.
                cynotor.ng.dependencyV2.SignalUp(name);
                cynotor.ng.dependencyV2.SignalUp(name + "b");
                }
            WaitFor("up v2");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.SignalDown(name);
            WaitFor("down v2");
            // The exact list, in order, also proves that v2 heard nothing of the earlier up and
            // down of name, and that first heard nothing after Unsubscribe.
            Assert.Equal(new[] { "created first sysref", "up first", "down first", "created v2 sysref,sysrefb", "up v2", "down v2" }, Events());
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.Unsubscribe(subscription);
            }

        /// <summary>A subscription made while enforced down, on dependencies all up, waits for the lift to go up.</summary>
        [Fact]
        public void DependencyV2_SubscribeWhileEnforcedDown_GoesUpAtTheLift()
            {
            object first, late;
            bool upBeforeLift;
            string name = Guid.NewGuid().ToString("N");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependencyV2.Subscribe(this, "first", out first, name);
                cynotor.ng.dependencyV2.Created(name, "sysref");
                cynotor.ng.dependencyV2.SignalUp(name);
                }
            WaitFor("up first");
            // Forcing down takes first down even though its dependency is still signalled up.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.UserEnforcedDown(true);
            WaitFor("down first");
            // late's dependency is already created and up, so late is reported Created at once,
            // but the enforced down holds back its Up.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.Subscribe(this, "late", out late, name);
            WaitFor("created late sysref");
            lock (cynotor.ng.synchronization)
                {
                // Checked in the same locked block as the lift and just before it, so an "up late"
                // found here would have come while still enforced down.
                upBeforeLift = Array.IndexOf(Events(), "up late") >= 0;
                cynotor.ng.dependencyV2.UserEnforcedDown(false);
                }
            WaitFor("up late");
            Assert.False(upBeforeLift);
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependencyV2.Unsubscribe(first);
                cynotor.ng.dependencyV2.Unsubscribe(late);
                }
            }

        [Fact]
        public void DependencyV2_SubscribeFromACallback_KeepsNotifying()
            {
            // second starts as null because it is assigned only inside the lambda. The compiler
            // can't count that as definite assignment before Unsubscribe reads it.
            object first, second = null, probe;
            string name = Guid.NewGuid().ToString("N");
            // The first subscriber subscribes again from its Up, while the worker goes through the subscriptions.
            onDependencyV2 = what => { if (what == "up first") cynotor.ng.dependencyV2.Subscribe(this, "second", out second, name); };
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependencyV2.Subscribe(this, "first", out first, name);
                // probe waits on name + "b", which is created only after the reentrant subscribe.
                // Its Created therefore shows that the worker still handles new work.
                cynotor.ng.dependencyV2.Subscribe(this, "probe", out probe, name + "b");
                cynotor.ng.dependencyV2.Created(name, "sysref");
                cynotor.ng.dependencyV2.SignalUp(name);
                }
            // second subscribes to a name that is already created and up, so it is reported up
            // without any new SignalUp.
            WaitFor("up second");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.Created(name + "b", "sysrefb");
            WaitFor("created probe sysrefb");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependencyV2.Unsubscribe(first);
                cynotor.ng.dependencyV2.Unsubscribe(second);
                cynotor.ng.dependencyV2.Unsubscribe(probe);
                }
            }

        [Fact]
        public void DependencyV2_UnsubscribeFromACallback_KeepsNotifying()
            {
            object first, second, probe;
            string name = Guid.NewGuid().ToString("N");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependencyV2.Subscribe(this, "first", out first, name);
                cynotor.ng.dependencyV2.Subscribe(this, "second", out second, name);
                cynotor.ng.dependencyV2.Subscribe(this, "probe", out probe, name + "b");
                cynotor.ng.dependencyV2.Created(name, "sysref");
                cynotor.ng.dependencyV2.SignalUp(name);
                }
            // Both subscribers are up before the hook is set, so their Up events never reach it.
            WaitFor("up first");
            WaitFor("up second");
            // The first subscriber unsubscribes from its Down, while the worker goes through the subscriptions.
            onDependencyV2 = what => { if (what == "down first") cynotor.ng.dependencyV2.Unsubscribe(first); };
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.SignalDown(name);
            // second's Down must still arrive even though first was removed during the same pass
            // over the subscriptions.
            WaitFor("down second");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dependencyV2.Created(name + "b", "sysrefb");
            WaitFor("created probe sysrefb");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dependencyV2.Unsubscribe(second);
                cynotor.ng.dependencyV2.Unsubscribe(probe);
                }
            }

        [Fact]
        public void Md5_OfAString_IsThePlainDigest()
            {
            // MD5 of "abc" as lowercase hex. UHash1 is the first 8 digest bytes read big-endian:
            // 0x900150983cd24fb0 is the first 16 hex digits of Hash.
            var result = cynotor.ng.encryption.md5.Get("abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", result.Hash);
            Assert.Equal(0x900150983cd24fb0UL, result.UHash1);
            }

        [Fact]
        public void NumberPlan_CleanNationalDialingPrefix_DropsThePrefixAfterTheCountryCode()
            {
            // The number is "49" followed by the national prefix "0". The call drops that "0",
            // leaving 4930123456.
            string number = "49030123456";
            Cynotor.Ng.Misc.NumberPlan.CleanNationalDialingPrefix(ref number, Cynotor.Ng.Misc.NumberPlan.ECountry.cGermany);
            Assert.Equal("4930123456", number);
            }

        [Fact]
        public void NumberPlan_ANationalNumberOfTheOnePlan_KeepsItsAreaCodeOnce()
            {
            // The plan's leading "1" and area code 876 each appear once and stay that way:
            // applying the plan returns true and leaves the number unchanged.
            string number = "18765551234";
            Assert.True(Cynotor.Ng.Misc.NumberPlan.ApplyNumberPlan(ref number, Cynotor.Ng.Misc.NumberPlan.ECountry.cJamaica, false));
            Assert.Equal("18765551234", number);
            // The same number, written once bare and once with "+" and spaces, compares equal
            // under the Bahamas plan.
            Assert.True(Cynotor.Ng.Misc.NumberPlan.ComparePhoneNumbers("12425551234", "+1 242 555 1234", Cynotor.Ng.Misc.NumberPlan.ECountry.cBahamas, true, true));
            }

        [Fact]
        public void Aes_RoundTrips_WithBuiltInKeyAndWithPassword()
            {
            // Built character by character, since SecureString has no constructor that takes a
            // string.
            var password = new SecureString();
            foreach (char c in "another key")
                password.AppendChar(c);

            // Encryption with the built-in key yields uppercase hex only, and that cipher decrypts
            // back to the same text.
            string cipher = cynotor.ng.encryption.aes.Encrypt("db password");
            Assert.Matches("^[0-9A-F]+$", cipher);
            Assert.Equal("db password", cynotor.ng.encryption.aes.Decrypt(cipher));
            string cipherWithPassword = cynotor.ng.encryption.aes.Encrypt("db password", password);
            // A password gives a different cipher than the built-in key, and decrypting it needs
            // the same password.
            Assert.NotEqual(cipher, cipherWithPassword);
            Assert.Equal("db password", cynotor.ng.encryption.aes.Decrypt(cipherWithPassword, password));
            // Non-ASCII characters survive the round trip. aesV2 is checked only by its own round
            // trip.
            Assert.Equal("caf\u00e9 \u00fcber", cynotor.ng.encryption.aes.Decrypt(cynotor.ng.encryption.aes.Encrypt("caf\u00e9 \u00fcber")));
            Assert.Equal("field value", cynotor.ng.encryption.aesV2.Decrypt(cynotor.ng.encryption.aesV2.Encrypt("field value")));
            }

        [Fact]
        public void Aes_Decrypt_OfNoHexCipher_ThrowsCryptoException()
            {
            // "ABC" is three hex digits, an odd count that cannot form whole bytes. The test
            // expects the framework's CryptoException, not a general exception.
            Assert.Throws<Cynotor.Ng.Encryption.CryptoException>(() => cynotor.ng.encryption.aes.Decrypt("ABC"));
            }
        }
    }
