/*
 * Sorts event types into transient and non-transient. This works from either an EventType value or
 * its name as a string. The two overloads list the same event types.
 */
namespace Cynotor.Ng.EventAnalysis
{
    public class EventInfo
    {
        public static bool IsTransientType( EventType ev )
        {
            // Any EventType not listed in the cases, including values added later, counts as
            // non-transient.
            switch ( ev )
            {
                case EventType.RTCPStart:
                case EventType.RTCPData:
                case EventType.RTCPStop:
                case EventType.RTCPCarrierContainer:
                case EventType.RTCPClientContainer:
                case EventType.ORFData:
                case EventType.RuleEvaluation:
                case EventType.ORFDataBestRoute:
                    return true;
                default: 
                    return false;
            }
        }

        public static bool IsTransientType(string ev)
        {
            // The string is matched exactly and case-sensitively against each enum member's
            // ToString name, so "rtcpstart" gives false. A null string matches nothing and gives
            // false.
            if ( ev == EventType.RTCPStart.ToString() ||
                    ev == EventType.RTCPData.ToString() ||
                    ev == EventType.RTCPStop.ToString() ||
                    ev == EventType.RTCPCarrierContainer.ToString() ||
                    ev == EventType.RTCPStart.ToString() ||
                    ev == EventType.RTCPClientContainer.ToString() ||
                    ev == EventType.ORFData.ToString() ||
                    ev == EventType.RuleEvaluation.ToString() ||
                    ev == EventType.ORFDataBestRoute.ToString() )
            {
                return true;
            }

            return false;
        }

    }

}
