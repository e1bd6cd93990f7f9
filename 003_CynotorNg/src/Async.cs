/*
 * Runs a named action on the thread pool without waiting for it, tracing the call both where it is
 * queued and where it runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng {
	public class Async {
		public static void Start(string name, Action a) {
			using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, name)) {
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.AsyncResult, "Name", name);

				Task.Run(
					delegate {
						// Holding the shared lock makes queued actions run one at a time, and not
						// alongside other code that locks the same object.
						lock (cynotor.ng.synchronization) {
							using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, name)) {
								cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.AsyncResult, "Name", name);
								a();
							}
						}
					});
			}
		}
        static List<String> _AllRunningTasks = new List<string>();
	}
}
