/*
 * Sets the log directory. Start first applies a default, taken from the machine-level vsnlogpath
 * environment variable or, when that is unset, the current directory. It then applies any
 * directory configured under storage\log\local. New or changed entries replace the directory
 * later, and deleting the entry restores the default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.LogTrace.Private.Configuration {
	internal class LogBinding {
		[ConfigNameValue("directory")]
		public string LogPath { get; private set; }
	}

	internal class Logging : ISubScribe<LogBinding> {
		public static readonly Logging Instance = new Logging();
		private string _DefaultLogDirectory = null;

		public void Start() {
			// With EnvironmentVariableTarget.Machine only the machine-wide value is read, and null
			// comes back when that variable is unset.
			_DefaultLogDirectory = System.Environment.GetEnvironmentVariable("vsnlogpath", EnvironmentVariableTarget.Machine);
			if(_DefaultLogDirectory == null) {
				_DefaultLogDirectory = Directory.GetCurrentDirectory();
			}
			CLogTrace.Instance.SetLogDirectory(_DefaultLogDirectory); // Fall back until configuration is made

			object systemReference;
			IEnumerable<LogBinding> deserializedValues;
			cynotor.ng.configurationV2.subscribe.Start<LogBinding>(
				  this
				, null
				, out systemReference
				, out deserializedValues
				, EConfigLocation.MACHINE_SYSTEM
				, @"storage\log\local"
			);
			// If several entries are returned, each is applied in turn and the last one's
			// directory stays in effect.
			foreach(LogBinding value in deserializedValues) {
				CLogTrace.Instance.SetLogDirectory(value.LogPath);
			}
		}

		void ISubScribe<LogBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, LogBinding newConfig) {
			CLogTrace.Instance.SetLogDirectory(newConfig.LogPath);
		}
		void ISubScribe<LogBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, LogBinding oldConfig, LogBinding newConfig) {
			CLogTrace.Instance.SetLogDirectory(newConfig.LogPath);
		}
		void ISubScribe<LogBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, LogBinding deletedConfig) {
			CLogTrace.Instance.SetLogDirectory(_DefaultLogDirectory);
		}
	}
}
