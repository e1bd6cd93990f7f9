/*
 * Encodes messages to binary and JSON, decodes them into the same or a related class, and checks
 * what comes back. TestMessage carries every field kind, an IE array and a whole message inside a
 * field. PeerMessage shares a Note IE with TestMessage but has more members after the shared ones,
 * and the two Endpoint messages differ by one trailing member, so decoding one class's bytes into
 * the other shows how missing, extra and unknown IEs are handled. Bytes encodes a message and cuts
 * its buffer to the encoded size, and each decode is handed that same size. A last test checks
 * that a MessageCache nobody references can be garbage collected.
 */
using System;
using System.Linq;
using System.Net;
using Cynotor.Ng.Messaging;
using Xunit;

namespace Cynotor.Tests.Messaging
    {
    /// <summary>
    /// Values start at 1. Green is the default given to the Colour and Extra members below, and
    /// unset members are expected to decode back to it.
    /// </summary>
    public enum EColour { Red = 1, Green = 2, Blue = 3 }

    /// <summary>
    /// Holds one IE with every field type, an IE array, and a message inside a field.
    /// </summary>
    public class TestMessage : CMessage
        {
        /// <summary>
        /// Holds one member of each field kind, two field arrays, a nested IE and a PeerMessage
        /// inside a field; the first test fills all of them and checks that each comes back.
        /// </summary>
        public class Header : CIE
            {
            public CIntField Int;
            public CUIntField UInt;
            public CInt64Field Int64;
            public CUInt64Field UInt64;
            public CBoolField Bool;
            public CByteField Byte;
            public CDecimalField Decimal;
            public CStringField Text;
            public CPasswordField Password;
            public CIpAddressField Ip;
            public CIPv64AddressField Ip64;
            /// <summary>
            /// Built here with an explicit default of Green, which is what the second half of the
            /// first test expects when Colour is never set.
            /// </summary>
            public CEnumField<EColour> Colour = new CEnumField<EColour>("Colour", EColour.Green);
            public CDateTimeField Time;
            public CDateField Date;
            public CBinaryField Data;
            /// <summary>
            /// An unset array is expected to decode as empty.
            /// </summary>
            public CFieldArray<CIntField> Numbers;
            public CFieldArray<CStringField> Texts;
            public Inner Nested;
            /// <summary>
            /// Carries a whole PeerMessage, whose ieNote is set and read back through Value.
            /// </summary>
            public CMessageField<PeerMessage> Message;

            public class Inner : CIE
                {
                public CStringField Name;
                }
            }

        /// <summary>
        /// Fills ieItems. Setting slot 1 alone is enough for the decoded array to report two
        /// entries.
        /// </summary>
        public class Item : CIE
            {
            public CFieldArray<CDateTimeField> Times;
            }

        /// <summary>
        /// Same name and leading members as PeerMessage.Note, which has more after them.
        /// </summary>
        public class Note : CIE
            {
            public CStringField Text;
            public CEnumField<EColour> Colour;
            }

        /// <summary>
        /// An IE whose Present stays false is expected to decode as not present.
        /// </summary>
        public Header ieHeader;
        public CIEArray<Item> ieItems;
        public Note ieNote;
        }

    public class PeerMessage : CMessage
        {
        public class Note : CIE
            {
            public CStringField Text;
            /// <summary>
            /// With this attribute JSON writes the enum by its name, while Extra below, which lacks
            /// it, is written as a number.
            /// </summary>
            [EnumValueAsString]
            public CEnumField<EColour> Colour;
            public CDateTimeField Time;
            public CBinaryField Data;
            [EnumValueAsString]
            public CFieldArray<CEnumField<EColour>> Colours;
            /// <summary>
            /// Defaults to Green, so when TestMessage's shorter Note is decoded into this class,
            /// Extra comes back as Green.
            /// </summary>
            public CEnumField<EColour> Extra = new CEnumField<EColour>("Extra", EColour.Green);
            }

        public Note ieNote;
        }

    /// <summary>
    /// An endpoint as an older peer sends it, its address also in the backwards compatible block.
    /// </summary>
    public class OldEndpointMessage : CMessage
        {
        public class Endpoint : CIE
            {
            /// <summary>
            /// Marked the same way in NewEndpointMessage; the address is expected to survive
            /// decoding even though the newer Endpoint is longer.
            /// </summary>
            [BackwardsCompatible]
            public CIPv64AddressField Ip;
            public CUIntField Port;
            }

        public Endpoint ieEndpoint;
        }

    /// <summary>
    /// The same endpoint with a member more, as a newer peer reads it.
    /// </summary>
    public class NewEndpointMessage : CMessage
        {
        public class Endpoint : CIE
            {
            [BackwardsCompatible]
            public CIPv64AddressField Ip;
            public CUIntField Port;
            /// <summary>
            /// The member the older Endpoint lacks; decoding the older bytes leaves it at zero.
            /// </summary>
            public CUIntField Priority;
            }

        public Endpoint ieEndpoint;
        }

    public class MessagingTests
        {
        /// <summary>
        /// xUnit builds a new instance for each test, so the framework is started before every test
        /// in this class.
        /// </summary>
        public MessagingTests()
            {
            Framework.Start();
            }

        /// <summary>
        /// Encodes the message and copies only the first EncodedBufferSize bytes, because the
        /// buffer may be larger. Callers write Decode(Bytes(m), m.EncodedBufferSize): C# evaluates
        /// arguments left to right, so the size is read after this encode and matches the returned
        /// bytes.
        /// </summary>
        private static byte[] Bytes(CMessage message)
            {
            message.Encode();
            return message.EncodedBuffer.Take(message.EncodedBufferSize).ToArray();
            }

        [Fact]
        public void EveryFieldTypeRoundTripsSetAndUnset()
            {
            var sent = new TestMessage();
            var h = sent.ieHeader;
            h.Present = true;
            // 4000000000 is above int.MaxValue, so the unsigned field must hold a value that a
            // signed 32-bit field could not.
            h.Int = -2; h.UInt = 4000000000; h.Int64 = -5L; h.UInt64 = 6UL; h.Bool = true; h.Byte = (byte)7;
            h.Decimal = 1.25m; h.Text = "line1\nline2"; h.Password = "pw"; h.Ip = IPAddress.Parse("10.1.2.3");
            h.Ip64 = IPAddress.Parse("::1"); h.Colour = EColour.Blue; h.Time = new DateTime(2024, 2, 29, 13, 14, 15);
            // The date is set part by part and is expected to print back as year, month and day
            // joined by dashes.
            h.Date.Year = 2023; h.Date.Month = 12; h.Date.Day = 31; h.Data = new byte[] { 1, 2, 3 };
            h.Numbers.Add(1); h.Numbers.Add(-1); h.Texts.Add("a");
            h.Nested.Present = true; h.Nested.Name = "inner";
            h.Message.Value.ieNote.Present = true; h.Message.Value.ieNote.Text = "carried";
            // Indexing slot 1 of an empty IE array also makes room for slot 0, which stays unset.
            // The decoded array therefore has Count 2.
            sent.ieItems[1].Present = true; sent.ieItems[1].Times.Add(new DateTime(2020, 1, 2, 3, 4, 5));

            var got = new TestMessage();
            Assert.True(got.Decode(Bytes(sent), sent.EncodedBufferSize));
            var g = got.ieHeader;
            // The values are compared as boxed objects, so each must come back with the same type
            // as well as the same value; for example 4000000000u must be a uint, not a long.
            Assert.Equal(new object[] { -2, 4000000000u, -5L, 6UL, true, (byte)7, 1.25m, "line1\nline2", "pw", "10.1.2.3", "::1" },
                         new object[] { g.Int.Value, g.UInt.Value, g.Int64.Value, g.UInt64.Value, g.Bool.Value, g.Byte.Value, g.Decimal.Value, g.Text.Value, g.Password.Value, g.Ip.ToString(), g.Ip64.ToString() });
            Assert.Equal(EColour.Blue, (EColour)g.Colour);
            Assert.Equal(new DateTime(2024, 2, 29, 13, 14, 15), (DateTime)g.Time);
            Assert.Equal("2023-12-31", g.Date.ToString());
            Assert.Equal(new byte[] { 1, 2, 3 }, g.Data.Value);
            Assert.Equal(new[] { 1, -1 }, g.Numbers.Select(x => x.Value));
            Assert.Equal("a", g.Texts[0].Value);
            Assert.Equal("inner", g.Nested.Name.Value);
            Assert.Equal("carried", g.Message.Value.ieNote.Text.Value);
            Assert.False(got.ieNote.Present);
            Assert.Equal(2, got.ieItems.Count);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), (DateTime)got.ieItems[1].Times[0]);
            // The text form of the message is expected to show the enum by name, with that
            // padding.
            Assert.Contains("Colour  = Blue", got.ToString());

            // Members never set travel as their cleared values.
            var empty = new TestMessage();
            empty.ieHeader.Present = true;
            var back = new TestMessage();
            Assert.True(back.Decode(Bytes(empty), empty.EncodedBufferSize));
            var b = back.ieHeader;
            Assert.Equal(EColour.Green, b.Colour.Value);
            Assert.Equal(DateTime.MinValue, (DateTime)b.Time);
            // An unset binary member decodes with a zero-length buffer.
            Assert.Equal(0, b.Data.BufferLength);
            Assert.Empty(b.Numbers);
            Assert.False(b.Nested.Present);
            Assert.False(b.Message.Value.ieNote.Present);
            // An unset IP field prints as the all-zero IPv4 address.
            Assert.Equal("0.0.0.0", b.Ip.ToString());
            }

        [Fact]
        public void JsonWritesEnumNamesWhereAskedAndReadsBack()
            {
            var sent = new PeerMessage();
            sent.ieNote.Present = true;
            sent.ieNote.Text = "hi";
            sent.ieNote.Colour = EColour.Blue;
            sent.ieNote.Time = new DateTime(2024, 2, 29, 13, 14, 15);
            sent.ieNote.Data = new byte[] { 1, 2, 3 };
            sent.ieNote.Colours.Add(EColour.Red);
            sent.ieNote.Colours.Add(EColour.Green);
            string json = sent.JsonEncode();
            // Colour and Colours are written as names because of the attribute, Extra as its
            // number 2, and Data as a string.
            Assert.Equal("{\"Note\":{\"Text\":\"hi\",\"Colour\":\"Blue\",\"Time\":\"2024-02-29T13:14:15\",\"Data\":\"AQID\",\"Colours\":[\"Red\",\"Green\"],\"Extra\":2}}", json);

            var got = new TestMessage();
            // TestMessage's Note lacks the attribute but still reads the name. The members it has
            // no place for, such as Time and Extra, do not make the decode fail.
            Assert.True(got.JsonDecode(json));
            Assert.Equal(EColour.Blue, got.ieNote.Colour.Value);
            var peer = new PeerMessage();
            // The number 3 replaces the name. A member marked for names still reads it, and
            // re-encoding writes the name again, so the output equals the original JSON.
            Assert.True(peer.JsonDecode(json.Replace("\"Blue\"", "3")));
            Assert.Equal(json, peer.JsonEncode());
            }

        [Fact]
        public void AnotherClassWithTheSameElementsDecodesAndKeepsTheRest()
            {
            var sent = new TestMessage();
            sent.ieHeader.Present = true;
            sent.ieHeader.Text = "kept";
            sent.ieNote.Present = true;
            sent.ieNote.Text = "shared";
            sent.ieNote.Colour = EColour.Red;

            // The sender's Note is shorter: the members it lacks come back cleared, at their
            // defaults.
            var peer = new PeerMessage();
            Assert.True(peer.Decode(Bytes(sent), sent.EncodedBufferSize));
            Assert.Equal("shared", peer.ieNote.Text.Value);
            Assert.Equal(EColour.Red, peer.ieNote.Colour.Value);
            // The sender's shorter Note has no Extra or Colours, so they keep their defaults:
            // Green and an empty array.
            Assert.Equal(EColour.Green, peer.ieNote.Extra.Value);
            Assert.Empty(peer.ieNote.Colours);

            // The Header the peer does not know is carried through, and the longer Note reads
            // back into the shorter one.
            peer.ieNote.Extra = EColour.Blue;
            var back = new TestMessage();
            // Decoding the peer's re-encoded bytes back into TestMessage checks the size mismatch
            // in the other direction.
            Assert.True(back.Decode(Bytes(peer), peer.EncodedBufferSize));
            Assert.Equal("shared", back.ieNote.Text.Value);
            Assert.Equal("kept", back.ieHeader.Text.Value);
            }

        /// <summary>
        /// The member the older peer lacks comes back cleared, and the address after the older
        /// section reads as sent.
        /// </summary>
        [Fact]
        public void AnOlderPeersShorterIeWithABackwardsCompatibleMemberDecodes()
            {
            var sent = new OldEndpointMessage();
            sent.ieEndpoint.Present = true;
            sent.ieEndpoint.Ip = IPAddress.Parse("10.1.2.3");
            sent.ieEndpoint.Port = 5060u;

            var got = new NewEndpointMessage();
            // The newer class must accept an Endpoint that is shorter than its own.
            Assert.True(got.Decode(Bytes(sent), sent.EncodedBufferSize));
            Assert.Equal("10.1.2.3", got.ieEndpoint.Ip.ToString());
            Assert.Equal(5060u, got.ieEndpoint.Port.Value);
            Assert.Equal(0u, got.ieEndpoint.Priority.Value);
            }

        [Fact]
        public void AnIeThatFailsToDecodeIsKeptAndTheRestStillDecodes()
            {
            var sent = new TestMessage();
            sent.ieHeader.Present = true;
            // Four distinctive bytes, so the search below can find the binary member in the
            // encoded output.
            sent.ieHeader.Data = new byte[] { 0xAB, 0xCD, 0xEF, 0x12 };
            sent.ieNote.Present = true;
            sent.ieNote.Text = "after";
            byte[] bytes = Bytes(sent);
            // The Header's binary length is made to run past the end of the buffer.
            int at = Enumerable.Range(0, bytes.Length - 8).First(i => bytes.Skip(i).Take(8).SequenceEqual(new byte[] { 0, 0, 0, 4, 0xAB, 0xCD, 0xEF, 0x12 }));
            // Writing 0x7F into the first length byte makes the declared length far exceed the
            // bytes that follow.
            bytes[at] = 0x7F;

            var got = new TestMessage();
            // Decode still returns true: the broken Header does not fail the message, and the Note
            // after it is read normally.
            Assert.True(got.Decode(bytes, bytes.Length));
            Assert.Equal("after", got.ieNote.Text.Value);
            // The Header that failed to decode is kept and shown in the text form as an unknown
            // IE.
            Assert.Contains("Unknown IE with length", got.ToString());
            }

        /// <summary>A cache no one holds any more is collected, and the caches still traced.</summary>
        [Fact]
        public void ADroppedMessageCacheIsCollected()
            {
            WeakReference dropped = null;
            // The cache is only referenced inside this thread's delegate, so once Join returns, no
            // frame of the test thread can keep it reachable; only the WeakReference points at it.
            var maker = new System.Threading.Thread(() =>
                {
                var cache = new MessageCache();
                // One claim and one release, so the cache has been used before it is dropped.
                cache.Release(cache.Claim<TestMessage>());
                dropped = new WeakReference(cache);
                });
            maker.Start();
            maker.Join();
            // Collects up to ten times and stops as soon as the cache is gone, since one
            // collection with finalizers pending may not be enough.
            for (int i = 0; i < 10 && dropped.IsAlive; i++)
                {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                }
            Assert.False(dropped.IsAlive);
            // Runs after the dropped cache has been collected, so tracing must cope with caches
            // that no longer exist.
            MessageCache.TraceAll();
            }
        }
    }
