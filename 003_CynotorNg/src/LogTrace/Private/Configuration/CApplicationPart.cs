/*
 * Applies the per-application-part trace switches kept under
 * storage\trace\activities\applicationpart, using the Trace.Enable overload that takes no
 * activity. Start subscribes, receives the existing entries and applies each one. New and changed
 * entries are applied as they are reported. Deleting an entry re-enables the part only if that
 * entry had disabled it.
 */
using System.Collections.Generic;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.LogTrace.Private.Configuration {
	internal class ApplicationPartBinding {
		/// <summary>
		/// Filled from the "applicationpart" and "enable" configuration values.
		/// </summary>
		[ConfigNameValue("applicationpart")]
		public Cynotor.Ng.LogTrace.ApplicationPart ApplicationPart { get; private set; }
		[ConfigNameValue("enable")]
		public bool Enabled { get; private set; }
	}

	internal class ApplicationPart : ISubScribe<ApplicationPartBinding> {
		public static readonly ApplicationPart Instance = new ApplicationPart();

		public void Start() {
			object systemReference;
			IEnumerable<ApplicationPartBinding> deserializedValue;
			cynotor.ng.configurationV2.subscribe.Start<ApplicationPartBinding>(
				  this
				, null
				, out systemReference
				, out deserializedValue
				, EConfigLocation.MACHINE_SYSTEM
				, @"storage\trace\activities\applicationpart"
			);
			// The current entries arrive through the out parameter of the subscribe call, so the
			// switches are set before Start returns.
			foreach(ApplicationPartBinding ab in deserializedValue) {
				Trace.Enable(ab.ApplicationPart, ab.Enabled);
			}
		}

		void ISubScribe<ApplicationPartBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ApplicationPartBinding newConfig) {
			Trace.Enable(newConfig.ApplicationPart, newConfig.Enabled);
		}
		void ISubScribe<ApplicationPartBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ApplicationPartBinding oldConfig, ApplicationPartBinding newConfig) {
			Trace.Enable(newConfig.ApplicationPart, newConfig.Enabled);
		}
		void ISubScribe<ApplicationPartBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ApplicationPartBinding deletedConfig) {
			// Deleting an entry that had enabled the part leaves the switch unchanged.
			if(deletedConfig.Enabled == false) {
				Trace.Enable(deletedConfig.ApplicationPart, true);
			}
		}
	}
}
