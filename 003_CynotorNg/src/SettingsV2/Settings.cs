/*
 * Configuration access that loads a named section with or without tags, a file, or raw text, and
 * addresses keys by tag paths to test existence, count values, enumerate through an
 * IConfigurationKeyValue callback, or read and write typed values, optionally cached.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Settings;

namespace Cynotor.Ng.SettingsV2
{
    public interface Settings
    {
        void                 Load(string sNamedSection);
        void                 Load(string sNamedSection, Tags aTags);
        void                 LoadFromFile(string fileName);
        void                 LoadFromString(string configContent);
        bool                 KeyExists(params Tag[] aTag);
        bool                 KeyExists(UInt32 lTagCount, params Tag[] aTag);

        void                 QueryEach(IConfigurationKeyValue ConfigurationKeyValue, Tags tags, object UserReference);
        void                 QueryEach(IConfigurationKeyValue ConfigurationKeyValue, string[] TagArray, object UserReference);
                             
        int                  GetValueCount(params Tag[] aTag);
        int                  GetValueCount(UInt32 lTagCount, params Tag[] aTag);
                             
        /// <summary>
        /// DefaultValue is a params array, so a caller may add zero or more default values after
        /// UseCache.
        /// </summary>
        ValueType            GetValue<ValueType>(Tags aTags, ValueType valueToReturn, bool UseCache, params object[] DefaultValue);
        ValueType            GetValue<ValueType>(ValueType valueToReturn, bool UseCache, params object[] DefaultValue);

        ValueType            GetValue<ValueType>(params Tag[] aTags);
        ValueType            GetValue<ValueType>(UInt32 lTagCount, params Tag[] aTags);
        /// <summary>
        /// This overload returns string whatever ValueType is: GetValue&lt;int&gt;("x") still
        /// yields a string, so the caller converts the text itself.
        /// </summary>
        string               GetValue<ValueType>(string tag);

        // used in the TCP Port Server Id is not used anywhere yet this is a place to start to use it.
        void SetValue<ValueType>(Tags aTags, ValueType valueToReturn, bool UseCache);
        void SetValue<ValueType>(ValueType valueToReturn, bool UseCache);
    }
}
