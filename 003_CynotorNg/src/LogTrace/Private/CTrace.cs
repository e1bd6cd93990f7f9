/*
 * Writes trace entries asynchronously. Trace turns each call into a TraceQueueElement and puts it
 * on a CynotorQueue. A lowest-priority worker thread, started by Init, drains the queue to the
 * trace file and also to NetworkTrace when it is connected. Trace applies flow control to the
 * queue: an error status goes out at 50000 entries, lines are dropped from 100000, and only below
 * 40000 is the limit lifted and an OK status sent. Exit signals the queue to end, and the worker
 * then closes the file and returns.
 */
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;
using Cynotor.Queues;
using Cynotor.Ng.Fcr;

namespace Cynotor.Ng.LogTrace.Private {
	internal class CTrace {
		/// <summary>
		/// Records the text, parameters, time, thread id and indent level at the moment of the
		/// trace call. The output text is built only in ToString, which the worker calls, and the
		/// result is cached.
		/// </summary>
		internal class TraceQueueElement {
			private DateTime _TimeStamp;
			private string _sText;
			private object[] _oParams;
			private int _ThreadId;
			private string _sTraceString;

			public bool EndOfBlock = false;

			/// <summary>
			/// Caches indent strings by level, each one space longer than the previous one. With
			/// only "" stored, Get(2) adds " " and "  " and returns the two-space string.
			/// </summary>
			internal class Indenter {
				private object Protector = new object();
				private List<string> Indents = new List<string>();

				public Indenter() {
					Indents.Add("");
				}
				public string Get(int Level) {
					lock(Protector) {
						while(Indents.Count <= Level) {
							Indents.Add(Indents.Last() + " ");
						}
					}

					return Indents[Level];
				}
			}
			static Indenter indenter = new Indenter();

			public TraceQueueElement(string sText) {
				_sTraceString = null;
				_sText = sText;
				_TimeStamp = DateTime.Now;

				IndentLevel = cynotor.ng.logtrace.indent.Level;
				_ThreadId = Thread.CurrentThread.ManagedThreadId;
			}
			public TraceQueueElement(string sText, object[] oParams) : this(sText) {
				if(oParams != null) {
					_oParams = new object[oParams.Length];
					for(int o = 0; o < oParams.Length; o++) {
						// The parameters are converted to strings now, so the later string.Format
						// uses their values as of the trace call and not as of the moment the
						// worker formats the line.
						_oParams[o] = oParams[o] == null ? null : oParams[o].ToString();
					}
				}
			}

			public int IndentLevel {
				get;
				set;
			}

			public override string ToString() {
				if(_sTraceString == null) {
					StringBuilder line = new StringBuilder();

					// An element without text is a separator line holding only the timestamp and
					// thread id. For an end-of-block element it is empty when
					// TraceNothingOnEndOfEventBlock is set.
					if(string.IsNullOrEmpty(_sText)) {
						if(!EndOfBlock) {
							line.Append(_TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
							line.Append(" [").Append(_ThreadId.ToString().PadLeft(5)).Append("]");
						} else if(!cynotor.InitParameters.TraceNothingOnEndOfEventBlock) {
							line.Append(_TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
							line.Append(" [").Append(_ThreadId.ToString().PadLeft(5)).Append("]");
						}
					} else {
						if(_oParams != null && _oParams.Length > 0) {
							_sText = string.Format(_sText, _oParams);
							_oParams = null;
						}

						string sLine;
						string sThread = _ThreadId.ToString().PadLeft(5);
						string sTime = _TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff");
						// Every line of a multi-line text gets the same time, thread and indent
						// prefix. For example, "a\nb" at level 2 yields two lines that end in "
						// a" and "  b".
						using(StringReader sr = new StringReader(_sText)) {
							while((sLine = sr.ReadLine()) != null) {
								line.Append(sTime);
								line.Append(" [").Append(sThread).Append("] ");
								line.Append(indenter.Get(IndentLevel));
								line.Append(sLine).AppendLine();
							}
						}
					}
					// TrimEnd drops the newline left by the last AppendLine, because the worker's
					// WriteLine adds its own.
					_sTraceString = line.ToString().TrimEnd();
				}
				return _sTraceString;
			}
		}

		private static readonly CTrace _Instance = new CTrace();
		/// <summary>
		/// These limits form a hysteresis: an error status at 50000 queued entries, dropping at
		/// 100000, and recovery only once the queue falls below 40000.
		/// </summary>
		private const int QUEUE_SIZE_DROPPING = 100000;
		private const int QUEUE_SIZE_FCR_ERROR = 50000;
		private const int QUEUE_SIZE_FCR_OK = 40000;

		CynotorQueue<TraceQueueElement> _queue;
		bool LimitActive;
		bool ErrorFcrSent;
		bool HadTraceSinceLastEmptyElement;

		public static CTrace Instance {
			get { return _Instance; }
		}
		public int QueueSize {
			get { return _queue == null ? 0 : _queue.Count; }
		}
		public DateTime? LastFlowLimiterAction { get; private set; }
		public bool Enabled { get; set; }

		private CTrace() {
			Enabled = true;
			LimitActive = false;
			ErrorFcrSent = false;
			HadTraceSinceLastEmptyElement = false;
			_queue = new CynotorQueue<TraceQueueElement>(1000);
		}

		~CTrace() {
			_queue.Close();
			_queue = null;
		}

		public bool Init() {
			cynotor.ng.threadpool.StartThread(
				  "Framework Trace"
				, Cynotor.Ng.ThreadPool.ThreadPool.Priority.Lowest
				, delegate() {
					WorkerThread();
					return;
				}
			);
			return true;
		}

		public void Exit() {
			_queue.SignalEnd();
		}

		internal void FwTrace(Cynotor.Ng.LogTrace.Activity activity, string format, params object[] args) {
			Trace(Cynotor.Ng.LogTrace.ApplicationPart.Framework, (int)activity, format, args);
		}
		internal void Trace(Cynotor.Ng.LogTrace.ApplicationPart applicationPart, int activity, string format, params object[] args) {
			// A trace call made without the framework lock is reported by mail with its formatted
			// text, and the entry is still processed after that.
			if(!Cynotor.Ng.Synchronization.IsLocked) {
				string sText;
				if(args == null || args.Length == 0) {
					sText = format;
				} else {
					sText = string.Format(format, args);
				}
				lock(cynotor.ng.synchronization) {
					cynotor.ng.guard.SendMailToProgrammer(
						  "Trace called without framework being locked, trace:{0}"
						, sText
					);
				}
			}
			// When fatal-dump lines are configured, the line goes to TraceFatalDump even if normal
			// tracing filters it out or the limit drops it.
			bool TraceFatal = cynotor.InitParameters.NrOfTraceLinesToDumpOnFatalException > 0;
			if(LimitActive || ErrorFcrSent) {
				// Once the queue has drained below 40000, the limit is lifted. If an error status
				// was sent, a matching OK status follows.
				if(_queue.Count < QUEUE_SIZE_FCR_OK) {
					LimitActive = false;
					if(ErrorFcrSent) {
						using(TraceDisabler disableTrace = new TraceDisabler()) {
							StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorQueueThresholdReached);
							msg.AddKeyField(StatusInterfaceData.EField.eFieldFileName, cynotor.ng.logtrace.TraceFilename);
							cynotor.ng.fcr.Send(msg);
						}
						ErrorFcrSent = false;
					}
				}
			}

			bool TraceIt = !LimitActive && Enabled && Cynotor.Ng.LogTrace.Trace.Enabled(applicationPart, activity);      
			if(TraceFatal || TraceIt) {
				TraceQueueElement optionalEmptyLine = null;
				TraceQueueElement normalLine = null;

                // A separator is created once each time the indent level returns to zero.
                // PoppedToZero is reset so that the next call does not create another one.
                if(cynotor.ng.logtrace.AddEmptyLineAfterEventInTrace && cynotor.ng.logtrace.indent.Level == 0 && cynotor.ng.logtrace.indent.PoppedToZero) {
					cynotor.ng.logtrace.indent.PoppedToZero = false;
					optionalEmptyLine = new TraceQueueElement(null) {EndOfBlock = true};
				}

				if(args != null && args.Length > 0) {
					normalLine = new TraceQueueElement(format, args);
				} else {
					normalLine = new TraceQueueElement(format);
				}

				if(TraceFatal) {
					if(optionalEmptyLine != null) {
						TraceFatalDump.Instance.Write(optionalEmptyLine);
					}
					TraceFatalDump.Instance.Write(normalLine);
				}

				// The separator is queued only if some line was queued since the previous
				// separator, so consecutive block ends do not stack up blank lines.
				if(optionalEmptyLine != null && HadTraceSinceLastEmptyElement) {
					HadTraceSinceLastEmptyElement = false;
					_queue.Write(optionalEmptyLine);
				}

				if(TraceIt) {
					if(_queue.Count >= QUEUE_SIZE_FCR_ERROR) {
						// ErrorFcrSent allows only one error status per overflow, until the
						// recovery step above clears it.
						if(!ErrorFcrSent) {
							using(TraceDisabler disableTrace = new TraceDisabler()) {
								StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorQueueThresholdReached);
								msg.AddKeyField(StatusInterfaceData.EField.eFieldFileName, cynotor.ng.logtrace.TraceFilename);
								msg.AddField(StatusInterfaceData.EField.eFieldQueueSize, _queue.Count);
								ErrorFcrSent = true;
								cynotor.ng.fcr.Send(msg);
							}
						}
						if(_queue.Count >= QUEUE_SIZE_DROPPING) {
							LimitActive = true;
							LastFlowLimiterAction = DateTime.Now;
						}
					}
					// The call that engages the limit queues a marker in place of its own line.
					// Later calls have TraceIt false and queue nothing until recovery.
					if(LimitActive) {
						normalLine = new TraceQueueElement("#### FLOWCONTROL LIMIT ####");
					}
					HadTraceSinceLastEmptyElement = true;
					_queue.Write(normalLine);
				}
			}
		}

		/// <summary>
		/// Nulls the writer even when Close throws IOException, so the worker reopens the file for
		/// the next entry.
		/// </summary>
		void CloseStream(ref StreamWriter sw) {
			if(sw != null) {
				try {
					sw.Close();
				} catch(IOException) {
				} finally {
					sw = null;
				}
			}
		}

		void WorkerThread() {
			TraceQueueElement trace;

			// Sending an OK status at start clears any error state earlier reported for this trace
			// file.
			lock(cynotor.ng.synchronization) {
				StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorQueueThresholdReached);
				msg.AddKeyField(StatusInterfaceData.EField.eFieldFileName, cynotor.ng.logtrace.TraceFilename);
				cynotor.ng.fcr.Send(msg);
				ErrorFcrSent = false;
			}

			StreamWriter sw = null;
			int LinesWritten = 0;
			while(true) {
				EReadResult result = _queue.Read(out trace, 100);
				switch(result) {
					case EReadResult.eOk:
						// The file is opened lazily in append mode and shared for reading and
						// deleting. If opening fails, the entry just read is lost, and the next
						// entry tries again.
						if(sw == null) {
							try {
								sw = new StreamWriter(
									File.Open(cynotor.ng.logtrace.TraceFilename, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Delete)
								);
							} catch(Exception) {
							}
							LinesWritten = 0;
						}

						if(sw == null) {
							continue;
						}

						if(NetworkTrace.Connected) {
							NetworkTrace.Instance.Send(trace.ToString());
						}
						try {
							sw.WriteLine(trace.ToString());
							LinesWritten++;
						} catch(Exception) {
							CloseStream(ref sw);
							continue;
						}

						// Drains a batch without waiting. With Count 5, --QueueSize gives 4, 3, 2
						// and 1, so up to four more entries are written before the next timed
						// read.
						int QueueSize = _queue.Count;
						while(--QueueSize > 0) {
							if(_queue.Read(out trace, 0) != EReadResult.eOk) {
								break;
							}

							if(NetworkTrace.Connected) {
								NetworkTrace.Instance.Send(trace.ToString());
							}
							try {
								sw.WriteLine(trace.ToString());
								LinesWritten++;
							} catch(Exception) {
								CloseStream(ref sw);
								break;
							}
						}
						// After more than 1000 lines the file is closed, so the next entry reopens
						// it under the current TraceFilename.
						if(LinesWritten > 1000) {
							if(sw != null) {
								CloseStream(ref sw);
							}
						}
						break;

					case EReadResult.eShutdown:
						if(sw != null) {
							CloseStream(ref sw);
						}
						return;
					case EReadResult.eTimeout:
						// A read timeout closes the file while the queue is idle.
						if(sw != null) {
							CloseStream(ref sw);
						}
						break;
				}
			}
		}
	}
}
