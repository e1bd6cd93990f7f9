/*
 * Declares the property attributes that bind configuration onto a class. Each one names a value or
 * a tree node, and some also carry a default value. ConfigRegistrationKey carries no data and only
 * marks a property.
 */
using System;

namespace Cynotor.Ng.ConfigurationV2
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigNameValueAttribute : Attribute
    {
        private string _Name;
        public ConfigNameValueAttribute(string name)
        {
            _Name = name;
        }

        public string Name
        {
            get { return _Name; }
        }
        public string DefaultValue { get; set; }
    }
    
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigTreeNodesAttribute: Attribute
    {
        public string Name{get;set;}
        public ConfigTreeNodesAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Derives from ConfigTreeNodesAttribute, so a reflection lookup for the base attribute type
    /// that includes derived types also returns this attribute; its default value is empty unless
    /// one is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigTreeNodeAttribute : ConfigTreeNodesAttribute
    {
        public string DefaultValue { get; set; }
        public ConfigTreeNodeAttribute(string name, string defaultValue = "")
            : base(name)
        {
            DefaultValue = defaultValue;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigRegistrationKey : Attribute
    {
    }
}
