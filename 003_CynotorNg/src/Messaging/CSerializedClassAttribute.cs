using System;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Names a message, IE or field for peers that know it by that name. Description only: the
    /// binary encoding identifies IEs by the MD5 of the class name and fields by their position.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class CSerializedClassAttribute : Attribute
    {
        public readonly string Name;
        public readonly bool Mandatory;

        public CSerializedClassAttribute(string name)
            : this(name, true)
        {
        }

        public CSerializedClassAttribute(string name, bool mandatory)
        {
            this.Name = name;
            this.Mandatory = mandatory;
        }
    }
}
