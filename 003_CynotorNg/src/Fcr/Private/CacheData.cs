/*
 * Wraps a status message for the offline cache and derives a key that identifies it. CacheData
 * builds a CStatusMessageV5 from a StatusMessage. It stamps the local machine name and a send time
 * in Unix seconds, and it tracks a repeat count, a sent flag and an opaque timer reference.
 * CacheKey reduces a message to one space-separated string. That string holds the process,
 * instance, error, the concerning process, instance and host, the local host, and the values of
 * the key fields. CacheKeyComparer treats two keys as equal exactly when those strings match, so
 * it can serve as the equality comparer of a dictionary or set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Fcr.Private;

namespace Cynotor.Ng.Fcr.Private
{
	/// <summary>
	/// Data stored in the offline cache.
	/// </summary>
	internal class CacheData
	{
		/// <summary>
		/// The encoded message. Every property except SendOk and TimerReference reads or writes
		/// through it.
		/// </summary>
		StatusMessageCoder.CStatusMessageV5 _status = null;
		bool _sendok = false;
		object _timerreference = null;

		public CacheData(StatusMessage mes)
		{
			_status = new StatusMessageCoder.CStatusMessageV5();
			_status.Message = mes;
			_status.ComputerName = System.Environment.MachineName;
			_status.ConcerningComputerName = mes.ConcerningHostname;
			_status.ConcerningInstance = mes.ConcerningInstance;
			_status.eConcerningProcess = mes.ConcerningProcess;
			_status.eProcess = mes.Process;
			_status.Instance = mes.Instance;
			_status.Present = true;
			_status.Repeats = 0;
			// Seconds since 1970 in UTC. Math.Abs keeps the value non-negative before
			// Convert.ToUInt64, which rounds to the nearest whole number, so 90.6 seconds becomes
			// 91.
			DateTime utcref = new DateTime(1970,1,1,0,0,0,0);
			TimeSpan diff = DateTime.Now.ToUniversalTime() - utcref;
			_status.SendTime = Convert.ToUInt64( Math.Abs(diff.TotalSeconds));
		
		}

		/// <summary>
		/// Return a representation.
		/// </summary>
		public override string ToString()
		{
			return _status.Message.ToString();
		}

		/// <summary>
		/// Read number of repeats.
		/// </summary>
		public int Repeats
		{
			get { return _status.Repeats; }
		}

		public StatusMessageCoder.CStatusMessageV5 Status
		{
			get
			{
				return _status;
			}
		}

		/// <summary>
		/// Mark as sent.
		/// </summary>
		public void MarkSend()
		{
			// Stamps the send time again in the same way as the constructor, so SendTime reflects
			// the latest send rather than the time of creation.
			DateTime utcref = new DateTime( 1970, 1, 1, 0, 0, 0, 0);
			TimeSpan diff = DateTime.Now.ToUniversalTime() - utcref;
			_status.SendTime = Convert.ToUInt64(Math.Abs(diff.TotalSeconds));
		}
		public void IncrementRepeat()
		{
			// Counts retries on the encoded message itself, so the count travels with Status.
			_status.Repeats++;
		}

		/// <summary>
		/// Clear repeats count.
		/// </summary>
		public void ClearRepeat()
		{
			_status.Repeats = 0;
		}

		public bool SendOk
		{
			get
			{
				return _sendok;
			}
			set
			{
				_sendok = value;
			}
		}

		/// <summary>
		/// Return code.
		/// </summary>
		public StatusInterfaceData.EErrorType ErrorType
		{
			get { return _status.Message.ErrorType; }
		}

		/// <summary>
		/// Timer identity.
		/// </summary>
		public object TimerReference
		{
			// Stored and returned as given; nothing in this class reads it.
			set { _timerreference = value; }
			get { return _timerreference; }
		}
	}

	/// <summary>
	/// Cache key comparer.
	/// </summary>
	class CacheKeyComparer : IEqualityComparer<CacheKey>
	{
		/// <summary>
		/// Both keys must be non-null, since CompareKey is read from each without a check.
		/// </summary>
		public bool Equals(CacheKey x, CacheKey y)
		{
			// only use compare key
			return x.CompareKey == y.CompareKey;
		}

		public int GetHashCode(CacheKey obj)
		{
			return obj.CompareKey.GetHashCode();
		}
	}

	/// <summary>
	/// Cache key Status.
	/// </summary>
	internal class CacheKey
	{
		StatusInterfaceData.EProcess _eProcess;
		int _iInstance;
		StatusInterfaceData.EError _eError;
		StatusInterfaceData.EProcess _eConcerningProcess;
		int _iConcerningInstance = 0;
		string _sHostName;
		string _sConcerningHostName;
		string _sKeyString = string.Empty;
		string _sCompareKey;

		#region Public
		/// <summary>
		/// Cache key, normal constructor.
		/// </summary>
		public CacheKey(StatusMessage mes)
		{
			_eProcess = mes.Process;
			// The instance comes from the application instance number, not from the message. The
			// other constructor takes it from the encoded message instead.
			_iInstance = cynotor.ng.ApplicationInstanceNumber;
			_eError = mes.Error;
			_eConcerningProcess = mes.ConcerningProcess;
			_iConcerningInstance = mes.ConcerningInstance;
			// Host names are lowercased, so keys differing only in host-name case compare equal.
			_sHostName = System.Environment.MachineName.ToLower();
			_sConcerningHostName = mes.ConcerningHostname.ToLower();
			_sKeyString = string.Empty;

			// Sorting by name makes the key string independent of field order. Only fields flagged
			// as Key contribute. For example, key fields B=7 (int) and A="x" (string) give "x\7".
			foreach (StatusMessage.Field field in mes.Fields.OrderBy(x => x.Name))
			{
				if (field.Key)
				{
					if (_sKeyString.Length > 0)
					{
						_sKeyString += "\\";
					}
					// Types are matched exactly. A key field of any other type adds only the
					// backslash separator.
					Type type = field.GetType();
					if (type == typeof(StatusMessage.IntField))
					{
						_sKeyString += ((StatusMessage.IntField)field).IntValue.ToString();
					}
					else if (type == typeof(StatusMessage.EnumField))
					{
						_sKeyString += ((StatusMessage.EnumField)field).EnumValue.ToString();
					}
					else if (type == typeof(StatusMessage.StringField))
					{
						_sKeyString += ((StatusMessage.StringField)field).StringValue.ToString();
					}
				}
			}
			// Eight values joined by single spaces, with key-field values last. The values are not
			// escaped, so the string is compared as built.
			_sCompareKey = string.Format("{0} {1} {2} {3} {4} {5} {6} {7}", _eProcess, _iInstance, _eError, _eConcerningProcess, _iConcerningInstance, _sHostName, _sConcerningHostName, _sKeyString);
		}

		/// <summary>
		/// Cache key, coded status version.
		/// </summary>
		public CacheKey(StatusMessageCoder.CStatusMessageV5 mes)
		{
			_eProcess = mes.eProcess;
			_iInstance = mes.Instance;
			_eError = mes.Message.Error;
			_eConcerningProcess = mes.eConcerningProcess;
			_iConcerningInstance = mes.ConcerningInstance;
			_sHostName = mes.ComputerName.ToLower();
			_sConcerningHostName = mes.ConcerningComputerName.ToLower();
			_sKeyString = string.Empty;

			// Uses the same ordering and joining as the StatusMessage constructor, so both paths
			// produce the same key string for matching inputs.
			foreach (StatusMessage.Field field in mes.Message.Fields.OrderBy(x => x.Name))
			{
				if (field.Key)
				{
					if (_sKeyString.Length > 0)
					{
						_sKeyString += "\\";
					}
					Type type = field.GetType();
					if (type == typeof(StatusMessage.IntField))
					{
						_sKeyString += ((StatusMessage.IntField)field).IntValue.ToString();
					}
					else if (type == typeof(StatusMessage.EnumField))
					{
						_sKeyString += ((StatusMessage.EnumField)field).EnumValue.ToString();
					}
					else if (type == typeof(StatusMessage.StringField))
					{
						_sKeyString += ((StatusMessage.StringField)field).StringValue;
					}
				}
			}
			_sCompareKey = string.Format("{0} {1} {2} {3} {4} {5} {6} {7}", _eProcess, _iInstance, _eError, _eConcerningProcess, _iConcerningInstance, _sHostName, _sConcerningHostName, _sKeyString);
		}

		/// <summary>
		/// Read comparison key.
		/// </summary>
		public string CompareKey
		{
			get { return _sCompareKey; }
		}
		#endregion Public
	}
}
