/*
 * Checks the classes of the Messages assembly against the wire format. Every class must encode,
 * decode and encode again to the same bytes, and one message type must not decode as another. The
 * version server's assembly scan must also find the messages' VersionInfo.
 */
using System;
using System.Linq;
using System.Reflection;
using Cynotor.Ng.Messaging;
using Messages;
using Xunit;

namespace Cynotor.Tests.Messages
    {
    /// <summary>
    /// 002_Messages: its message classes on the 003 wire format.
    /// </summary>
    public class MessagesTests
        {
        /// <summary>
        /// The copy is built from the runtime type rather than T, so a call with T as CMessage
        /// still decodes into the right class. Only the first EncodedBufferSize bytes are used.
        /// </summary>
        private static T RoundTrip<T>(T message) where T : CMessage, new()
            {
            message.Encode();
            var decoded = (T)Activator.CreateInstance(message.GetType());
            Assert.True(decoded.Decode(message.EncodedBuffer, message.EncodedBufferSize), message.GetType().Name);
            return decoded;
            }

        [Fact]
        public void EveryMessageClassEncodesAndDecodesBackEqual()
            {
            var types = typeof(PControlMessage).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(CMessage)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            Assert.True(types.Count >= 80);
            foreach (var type in types)
                {
                var message = (CMessage)Activator.CreateInstance(type);
                // Marking every information element present puts each optional part on the wire,
                // so the byte comparison covers them all.
                foreach (var field in type.GetFields().Where(f => typeof(CIE).IsAssignableFrom(f.FieldType)))
                    ((CIE)field.GetValue(message)).Present = true;
                message.Encode();
                // Take keeps only the used part of the buffer.
                byte[] encoded = message.EncodedBuffer.Take(message.EncodedBufferSize).ToArray();
                var decoded = RoundTrip(message);
                decoded.Encode();
                // Equal bytes after the second encode show that decoding lost no element.
                Assert.Equal(encoded, decoded.EncodedBuffer.Take(decoded.EncodedBufferSize).ToArray());
                }
            }

        [Fact]
        public void BaseMessageSetUtcTimeDecodesApartFromThePortInfoRequest()
            {
            var message = new CBaseMessage();
            message.m_cMessageType.Present = true;
            message.m_cMessageType.eMessageType.Value = CBaseMessage.MessageType.EMessageType.SetUtcTime;
            Assert.NotEqual(CBaseMessage.MessageType.EMessageType.GetInfoPort, RoundTrip(message).m_cMessageType.eMessageType.Value);
            }

        /// <summary>
        /// The version server's scan: the program's cynotor* assemblies, each public class VersionInfo.
        /// </summary>
        [Fact]
        public void VersionServerScanFindsTheMessagesVersionInfo()
            {
            var messages = Assembly.Load("ZENNETRA").GetSubAssemblies(s => s.StartsWith("cynotor")).Single(a => a.GetName().Name == "cynotor.messages");
            var info = messages.GetExportedTypes().Single(t => t.IsClass && t.Name == "VersionInfo");
            Assert.Equal("cynotor.messages", info.GetField("LIBRARY_NAME").GetRawConstantValue());
            }
        }
    }
