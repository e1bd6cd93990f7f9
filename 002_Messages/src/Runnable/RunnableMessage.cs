using System;
using System.Collections.Generic;
using Cynotor.Ng.Messaging;

namespace Messages.Runnable
{
    /// <summary>
    ///  Need this to mirror the string message sent to Runnable Server
    /// </summary>
    public class MetricMessage
    {
        /// <summary>
        /// Only meaningful when MessageType is Tweet (2).
        /// </summary>
        public string TweetText; // MessageType = 2;
        public MessageTypeEnum MessageType;
        /// <summary>
        /// Numeric copy of MessageType, set only in the constructor. Assigning MessageType
        /// afterwards does not update Type.
        /// </summary>
        public int Type;

        public string UserId;
        public string RunId;
        public double TotalDistance;
        public int TotalDuration;

        /// <summary>
        /// These lists start empty rather than null, so callers can add to them without a null
        /// check.
        /// </summary>
        public List<HeartRate> HeartRates = new List<HeartRate>();
        public List<GpsLocation> GpsLocations = new List<GpsLocation>();
        public List<RunnerStatistics> RunnerStats = new List<RunnerStatistics>();

        /// <summary>
        /// If you want to use it like this: MetricMessage blah = new MetricMessage(MessageTypeEnum.Metrics);
        /// </summary>
        /// <param name="messageType"></param>
        public MetricMessage(MessageTypeEnum messageType = MessageTypeEnum.Metrics)
        {
            this.MessageType = messageType;
            this.Type = (int)messageType;
        }

        #region Message Types
        public enum MessageTypeEnum
        {
            /// <summary>
            /// The numeric values end up in Type, so keep them fixed.
            /// </summary>
            Metrics = 0,
            RunnerStats = 1,
            Tweet = 2
        }
        #endregion 
    }

    public class RunnerStatistics
    {
        public string UserId;

        public string RunId;

        public int Rank;

        public double TotalDistance;

        public int TotalDuration;

        public double Speed;

        public int Pace;

        public int HeartRate;

        public RunnerStatistics() {; }
    }

    public class Metric
    {
        public DateTime UtcTimeStamp;
    }

    public class HeartRate : Metric
    {
        // HR 
        public int Rate;

        public HeartRate() {; }

        /// <summary>
        /// Expects the timestamp at row[2] and the rate at row[3]. A shorter row throws
        /// IndexOutOfRangeException, and a null row[2] throws on ToString.
        /// </summary>
        public HeartRate(object[] row)
        {
            // Parsed with the current culture, so the accepted date format depends on the
            // machine's culture settings. AssumeUniversal treats a time without an offset as UTC,
            // and ToUniversalTime then returns a UTC-kind value.
            this.UtcTimeStamp = DateTime.Parse(row[2].ToString(), System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
            // Convert.ToInt32 turns a null cell into 0 rather than throwing.
            this.Rate = Convert.ToInt32(row[3]);
        }
    }

    public class GpsLocation : Metric
    {

        public double Longitude;

        public double Latitude;

        public double Altitude;

        public double Speed;

        /// <summary>
        /// -1.0 is the default for all four values when no row is given.
        /// </summary>
        public GpsLocation()
        {
            this.Longitude = -1.0;
            this.Latitude = -1.0;
            this.Altitude = -1.0;
            this.Speed = -1.0;
        }

        /// <summary>
        /// Same timestamp handling as HeartRate. Columns 3 to 6 are longitude, latitude, altitude
        /// and speed, in that order.
        /// </summary>
        public GpsLocation(object[] row)
        {
            this.UtcTimeStamp = DateTime.Parse(row[2].ToString(), System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
            this.Longitude = Convert.ToDouble(row[3]);
            this.Latitude = Convert.ToDouble(row[4]);
            this.Altitude = Convert.ToDouble(row[5]);
            this.Speed = Convert.ToDouble(row[6]);
        }
    }

    /// <summary>
    ///  Need this to mirror the message sent to Cynotor.NG.NgRunnableServer (robot)
    /// </summary>
	public class RunnableMessage : CMessage
	{
        public MessageType ieMessageType; // Stored in a string as the first argument before the JSON-enclosed object
		public Result ieResult;           // Not needed for now (or maybe we'll only send stuff TO NgRobot and return static strings)
        public UserId ieUserId;           // Not needed for now (may need it later for authentication)
		/// <summary>
		/// Metric here resolves to the nested RunnableMessage.Metric element, not to
		/// Messages.Runnable.Metric.
		/// </summary>
		public CIEArray<Metric> ieMetrics;

		#region Message-Specific Enumerations (to select IE repetition)
		public enum EMessageType
		{
			Unknown,
			StoreMetrics
		}

		public class MessageType : CIE
		{
			public CEnumField<EMessageType> eMessageType;
        }

		public class Result : CIE
		{
			public CBoolField Success;
			public CStringField Description;
		}

		public class UserId : CIE
		{
			public CInt64Field Id;
		}

        // Note: MeasureTime needs to be strictly increasing for all "Metrics" of one MessageType
        //       (HeartRate, GpsLocation or whatever we want). Otherwise it will be ignored.
		public class Metric : CIE // 1...n 
		{
			public CDateTimeField UTCMeasureTime;
			/// <summary>
			/// These resolve to the nested HeartRate and GpsLocation elements, not to the
			/// Messages.Runnable classes of the same names.
			/// </summary>
			public HeartRate ieHeartRate;
			public GpsLocation ieGpsLocation;

			#region Message-Specific Enumerations (to select IE repetition)
			public class HeartRate : CIE
			{
				public CIntField Rate;
			}
			public class GpsLocation : CIE
			{
				/// <summary>
				/// Unlike GpsLocation above, this element has no Speed field.
				/// </summary>
				public CDecimalField Longitude;
				public CDecimalField Latitude;
				public CDecimalField Altitude;
			}
			#endregion
		}
		#endregion
	}	
}
