/*
 * Sets the trace directory and the trace on/off switch. Start applies a default directory, taken
 * from the machine-level vsntracepath variable or else the current directory. It then applies each
 * entry under storage\trace\local, and later new and changed entries are applied the same way. An
 * empty directory keeps the current one while the enable flag is still applied.
 */
using System;
using log4net;
using System.Collections.Generic;
using System.IO;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.LogTrace.Private.Configuration {
	internal class TraceBinding {
		/// <summary>
		/// Missing values default to an empty path, which keeps the current directory, and to
		/// tracing enabled.
		/// </summary>
		[ConfigNameValue("directory", DefaultValue="")]
		public string TracePath { get; private set; }
		[ConfigNameValue("enable", DefaultValue="true")]
		public bool Enabled { get; private set; }
	}

	internal class Tracing : ISubScribe<TraceBinding> {
		public static readonly Tracing Instance = new Tracing();
		private string _DefaultTracePath = "";
		public void Start() {
			_DefaultTracePath = System.Environment.GetEnvironmentVariable("vsntracepath", EnvironmentVariableTarget.Machine);
			if(_DefaultTracePath == null) {
				_DefaultTracePath = Directory.GetCurrentDirectory();
			}
			CLogTrace.Instance.SetTraceDirectory(_DefaultTracePath); // Fall back until configuration is made

			object systemReference;
			IEnumerable<TraceBinding> deserializedValues;
			cynotor.ng.configurationV2.subscribe.Start<TraceBinding>(
				  this
				, null
				, out systemReference
				, out deserializedValues
				, EConfigLocation.MACHINE_SYSTEM
				, @"storage\trace\local"
			);
			foreach(TraceBinding value in deserializedValues) {
				if(!string.IsNullOrEmpty(value.TracePath)) {
					CLogTrace.Instance.SetTraceDirectory(value.TracePath);
				}
				// With several entries each one sets TraceEnabled, so the last entry decides.
				CLogTrace.Instance.TraceEnabled = value.Enabled;
			}
		}

		void ISubScribe<TraceBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, TraceBinding newConfig) {
			if(!string.IsNullOrEmpty(newConfig.TracePath)) {
				CLogTrace.Instance.SetTraceDirectory(newConfig.TracePath);
			}
			CLogTrace.Instance.TraceEnabled = newConfig.Enabled;
		}
		void ISubScribe<TraceBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, TraceBinding oldConfig, TraceBinding newConfig) {
			if(!string.IsNullOrEmpty(newConfig.TracePath)) {
				CLogTrace.Instance.SetTraceDirectory(newConfig.TracePath);
			}
			CLogTrace.Instance.TraceEnabled = newConfig.Enabled;
		}
		void ISubScribe<TraceBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, TraceBinding deletedConfig) {
			// Deleting the entry restores the default directory but leaves TraceEnabled at its
			// last configured value.
			CLogTrace.Instance.SetTraceDirectory(_DefaultTracePath);
		}
	}
}
