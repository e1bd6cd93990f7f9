/*
 * Applies the per-activity trace switches kept under storage\trace\activities\activity. Start
 * subscribes, receives the existing entries and passes each one to Trace.Enable. New and changed
 * entries are applied as they are reported. Deleting an entry re-enables the activity only if that
 * entry had disabled it.
 */
using log4net;
using System.Collections.Generic;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.LogTrace.Private.Configuration {
	internal class ActivityBinding {
		/// <summary>
		/// Each binding is filled from the configuration values named in its attributes: activity
		/// number, application part and enable flag.
		/// </summary>
		[ConfigNameValue("activity")]
		public int Activity { get; private set; }
		[ConfigNameValue("applicationpart")]
		public Cynotor.Ng.LogTrace.ApplicationPart ApplicationPart { get; private set; }
		[ConfigNameValue("enable")]
		public bool Enabled { get; private set; }
	}

	internal class Activities : ISubScribe<ActivityBinding> {
		public static readonly Activities Instance = new Activities();
		public void Start() {
			object systemReference;
			IEnumerable<ActivityBinding> deserializedValue;
			cynotor.ng.configurationV2.subscribe.Start<ActivityBinding>(
				  this
				, null
				, out systemReference
				, out deserializedValue
				, EConfigLocation.MACHINE_SYSTEM
				, @"storage\trace\activities\activity"
			);
			foreach(ActivityBinding ab in deserializedValue) {
				Trace.Enable(ab.ApplicationPart, ab.Activity, ab.Enabled);
			}
		}

		void ISubScribe<ActivityBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ActivityBinding newConfig) {
			Trace.Enable(newConfig.ApplicationPart, newConfig.Activity, newConfig.Enabled);
		}
		void ISubScribe<ActivityBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ActivityBinding oldConfig, ActivityBinding newConfig) {
			Trace.Enable(newConfig.ApplicationPart, newConfig.Activity, newConfig.Enabled);
		}
		void ISubScribe<ActivityBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ActivityBinding deletedConfig) {
			// Deleting an entry that had enabled the activity leaves the switch unchanged.
			if(deletedConfig.Enabled == false) {
				Trace.Enable(deletedConfig.ApplicationPart, deletedConfig.Activity, true);
			}
		}
	}
}
