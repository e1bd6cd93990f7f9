using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Settings
{
    /// <summary>
    /// One step of a configuration tag path.
    /// </summary>
    public class Tag
    {
    }

    /// <summary>
    /// A configuration tag path.
    /// </summary>
    public class Tags : List<Tag>
    {
    }

    /// <summary>
    /// Receives each key found by Settings.QueryEach.
    /// </summary>
    public interface IConfigurationKeyValue
    {
        void ConfigurationKeyValue(string key, string value, object UserReference);
    }
}
