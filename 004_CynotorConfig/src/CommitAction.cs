/*
 * Holds one pending configuration change: the key path and value name, a type label, the new
 * value, the previous value and its type code, whether it updates, inserts or deletes, and two
 * encryption flags.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Config
{
    public class CommitAction
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public object Value { get; set; }
        public EActionType Action { get; set; }
        public object OldValue { get; set; }
        public int OldValueType { get; set; }
        public bool Encrypted { get; set; }
        public bool IsAlreadyEncrypted { get; set; }

        public enum EActionType
        {
            Update,
            Insert,
            Delete
        }
    }
}
