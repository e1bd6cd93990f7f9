using System;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Marks a message field that holds a value worth showing when debugging, such as a customer id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ToHaveDebugFieldAttribute : Attribute
    {
        public bool IsCustomerId { get; set; }
    }
}
