/*
 * Defines an application insights message in which MessageType picks the kind and Uptime holds a
 * start time and a count of seconds. Two arrays carry named statistics, one with 64-bit integer
 * values and one with string values. Every member is created inline, so none starts as null.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class ApplicationInsightsMessage : CMessage
    {
        public MessageType               ieMessageType = new MessageType();
        public Uptime                    ieUptime = new Uptime();
        public CIEArray<StatisticsInfoInt>        ieStatisticsInfoInt = new CIEArray<StatisticsInfoInt>();
        public CIEArray<StatisticsInfoString>     ieStatisticsInfoString = new CIEArray<StatisticsInfoString>();

        /// <summary>
        /// Only mtStatistics has an explicit number and the rest count up from it, so
        /// PControlApplicationStop is 9 and pControlApplicationKill is 21; inserting or moving a
        /// member renumbers every member after it.
        /// </summary>
        public enum EMessageType
        {
            mtStatistics = 0,				// For statistics sending system
            // ApplicationStatus messages
            ApplicationStatusRequest,
            ApplicationStatus,
            ApplicationInfoRequest,
            ApplicationInfo,
            ApplicationDisable,
            ApplicationEnable,
            ApplicationStoppable,
            ApplicationStarted,
            // PControl commands for ApplicationStatus
            PControlApplicationStop,
            PControlApplicationStopped,
            PControlApplicationKilled,
            PControlApplicationStart,
            PControlApplicationStarted,
            PControlApplicationUpdate,
            PControlApplicationUpdateResult,
            PControlStartSession,
            PControlApplicationStatus,
            // Crud to control applications
            PControlRemoveApplication,
            PControlAddApplication,
            pControlSetMaintenanceOnApplication,
            pControlApplicationKill
        }

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }

        public class Uptime : CIE
        {
            public CDateTimeField  UpSince = new CDateTimeField();
            public CInt64Field          UptimeInSeconds = new CInt64Field();
        }

        /// <summary>
        /// Integer and string statistics live in separate arrays, so each value goes into the array
        /// matching its type, as a Name with one Value.
        /// </summary>
        public class StatisticsInfoInt : CIE
        {
            public CStringField Name = new CStringField();
            public CInt64Field  Value = new CInt64Field();
        }

        public class StatisticsInfoString : CIE
        {
            public CStringField Name = new CStringField();
            public CStringField Value = new CStringField();
        }
    }
}
