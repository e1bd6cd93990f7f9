/*
 * Internal framework activity codes stored as uint, numbered 1 to 10 with no member for 0, so a
 * default value of this enum maps to no name.
 */
using System;

namespace Cynotor.Ng.LogTrace.Private
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly.
    /// </summary>
    enum EFrameworkActivity : uint
    {
        ConfigurationActivity           = 1,
        ConnectionsActivity             = 2,
        ItemoperationsActivity          = 3,
        ResourceControllerActivity      = 4,
        ThreadPoolActivity              = 5,
        ConditionTracingActivity        = 6,
        FcrActivity                     = 7,
        DbsActivity                     = 8,
        Obsolete                        = 9,
        TimerActivity                   = 10,        
    }
}
