using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cynotor.Ng.Messaging
{
    /// <summary>
    /// Attribute that can be used for the properties and fields in messages
    /// to define what name the IE should have in the message.
    /// Can use to shorten the name for instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited=false)]
    public class CynotorFieldInfoAttribute : Attribute
    {
        public readonly string Name;
        /// <summary>
        /// The name replaces the member name as the IE key, for instance to shorten JSON output.
        /// </summary>
        public CynotorFieldInfoAttribute(string name)
        {
            this.Name = name;
        }
    }

    
    /// <summary>
    /// A Backwards compatible message can be used to specify that an
    /// IE property should be ignored matching / exporting. See also RemoveIEToMatchWith(IIE IETest)
    /// in CMessagingFunctions and Match(CMessage mMsg, CMessage msg, IEList ListToMatch) in
    /// class CMessageMatch
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, 
        AllowMultiple = false, Inherited = true)]
    public class BackwardsCompatibleAttribute : Attribute
	{
    	public BackwardsCompatibleAttribute() :
            base()
        {
        }
    }
    
    /// <summary>
    /// Indicate that a enum should be encoded as a string using the ToString method instead of
    /// encoding it as an integer
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field,
    AllowMultiple = false, Inherited = true)]
    public class EnumValueAsStringAttribute : Attribute
    {
        public EnumValueAsStringAttribute()
            : base()
        {
        }
    }
}
