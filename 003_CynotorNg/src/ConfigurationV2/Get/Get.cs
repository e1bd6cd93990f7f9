/*
 * Reads one named integer or string under a location and key, and returns the given default when
 * it is not found.
 */
using System;

namespace Cynotor.Ng.ConfigurationV2.Get
{
    public interface Get
    {
        int Integer(EConfigLocation location, string key, string name, int defaultValueWhenNotFound = -1);

        string String(EConfigLocation location, string key, string name, string defaultValueWhenNotFound = "");
    }
}
