// Stands in for the Kafka.Client library (Kafka 0.8-era .NET client): the local store that replaces the brokers.
// Own code. Layout under the folder named by the appSetting "Kafka.Client.LogDirectory" or the environment
// variable KAFKA_CLIENT_LOGDIR (default <temp>/kafka.client):
//   <topic>/partitions              number of partitions, written when the topic is first used
//                                   (appSetting "Kafka.Client.Partitions" / KAFKA_CLIENT_PARTITIONS, default 1)
//   <topic>/<partition>.log         records: int32 key length (-1 = none), key, int32 message length (-1 = none), message
//   <topic>/<group>.<partition>.offset   committed "offset position" of a consumer group
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;

namespace Kafka.Client
    {
    internal sealed class LocalLog
        {
        static readonly ConcurrentDictionary<string, LocalLog> topics = new ConcurrentDictionary<string, LocalLog>();

        readonly string folder;
        int partitionCount;

        internal static string Directory
            {
            get
                {
                string dir = null;
                try { dir = ConfigurationManager.AppSettings["Kafka.Client.LogDirectory"]; } catch (ConfigurationException) { }
                if (string.IsNullOrEmpty(dir))
                    dir = Environment.GetEnvironmentVariable("KAFKA_CLIENT_LOGDIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "kafka.client");
                return dir;
                }
            }

        static int DefaultPartitions
            {
            get
                {
                string value = null;
                try { value = ConfigurationManager.AppSettings["Kafka.Client.Partitions"]; } catch (ConfigurationException) { }
                if (string.IsNullOrEmpty(value))
                    value = Environment.GetEnvironmentVariable("KAFKA_CLIENT_PARTITIONS");
                int count;
                return int.TryParse(value, out count) && count > 0 ? count : 1;
                }
            }

        internal static LocalLog Topic(string topic)
            {
            if (string.IsNullOrEmpty(topic) || topic.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException("Invalid topic name: " + topic, "topic");
            string folder = Path.Combine(Directory, topic);
            return topics.GetOrAdd(folder, f => new LocalLog(f));
            }

        LocalLog(string folder)
            {
            this.folder = folder;
            }

        internal int PartitionCount
            {
            get
                {
                if (partitionCount == 0)
                    {
                    using (Lock())
                        {
                        string file = Path.Combine(folder, "partitions");
                        if (!File.Exists(file))
                            File.WriteAllText(file, DefaultPartitions.ToString());
                        partitionCount = int.Parse(File.ReadAllText(file).Trim());
                        }
                    }
                return partitionCount;
                }
            }

        /// <summary>
        /// Takes the topic lock: a monitor for this process's threads and a file lock for other processes.
        /// </summary>
        IDisposable Lock()
            {
            return new TopicLock(this);
            }

        sealed class TopicLock : IDisposable
            {
            readonly LocalLog log;
            readonly FileStream stream;

            internal TopicLock(LocalLog log)
                {
                this.log = log;
                Monitor.Enter(log);
                try
                    {
                    System.IO.Directory.CreateDirectory(log.folder);
                    string file = Path.Combine(log.folder, "lock");
                    for (int attempt = 0; ; attempt++)
                        {
                        stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                        try
                            {
                            stream.Lock(0, 1);
                            return;
                            }
                        catch (IOException)
                            {
                            stream.Dispose();
                            if (attempt > 500)
                                throw;
                            Thread.Sleep(10);
                            }
                        }
                    }
                catch
                    {
                    Monitor.Exit(log);
                    throw;
                    }
                }

            public void Dispose()
                {
                stream.Dispose();
                Monitor.Exit(log);
                }
            }

        string LogFile(int partition)
            {
            return Path.Combine(folder, partition + ".log");
            }

        internal void Append(int partition, IEnumerable<KeyValuePair<byte[], byte[]>> records)
            {
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            foreach (var record in records)
                {
                writer.Write(record.Key == null ? -1 : record.Key.Length);
                if (record.Key != null)
                    writer.Write(record.Key);
                writer.Write(record.Value == null ? -1 : record.Value.Length);
                if (record.Value != null)
                    writer.Write(record.Value);
                }
            writer.Flush();
            using (Lock())
            using (var stream = new FileStream(LogFile(partition), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                buffer.WriteTo(stream);
                }
            }

        /// <summary>
        /// Reads the record at byte position; false while none (or only part of one) is there.
        /// </summary>
        internal bool Read(int partition, ref long position, out byte[] key, out byte[] message)
            {
            key = message = null;
            string file = LogFile(partition);
            if (!File.Exists(file))
                return false;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                if (stream.Length < position + 8)
                    return false;
                stream.Position = position;
                var reader = new BinaryReader(stream);
                int keyLength = reader.ReadInt32();
                if (keyLength > 0 && stream.Length < stream.Position + keyLength + 4)
                    return false;
                if (keyLength >= 0)
                    key = reader.ReadBytes(keyLength);
                int messageLength = reader.ReadInt32();
                if (messageLength > 0 && stream.Length < stream.Position + messageLength)
                    return false;
                if (messageLength >= 0)
                    message = reader.ReadBytes(messageLength);
                position = stream.Position;
                return true;
                }
            }

        string OffsetFile(string group, int partition)
            {
            return Path.Combine(folder, group + "." + partition + ".offset");
            }

        /// <summary>Committed offset and byte position of a group; false if the group never committed.</summary>
        internal bool ReadOffset(string group, int partition, out long offset, out long position)
            {
            offset = position = 0;
            string file = OffsetFile(group, partition);
            using (Lock())
                {
                if (!File.Exists(file))
                    return false;
                string[] parts = File.ReadAllText(file).Trim().Split(' ');
                offset = long.Parse(parts[0]);
                position = long.Parse(parts[1]);
                return true;
                }
            }

        internal void CommitOffset(string group, int partition, long offset, long position)
            {
            using (Lock())
                {
                File.WriteAllText(OffsetFile(group, partition), offset + " " + position, Encoding.ASCII);
                }
            }

        /// <summary>Offset and byte position after the last record of a partition.</summary>
        internal void End(int partition, out long offset, out long position)
            {
            offset = position = 0;
            byte[] key, message;
            while (Read(partition, ref position, out key, out message))
                offset++;
            }
        }
    }
