/*
 * Routes configuration tracing through one shared trace source that the static ConfigTrace helpers
 * forward to. The shared instance is created when the type is first used. Its default listener is
 * replaced by a framework listener for configuration activity. Tracing is either fully on or fully
 * off.
 */
using System.Diagnostics;
using System.Collections.Generic;

using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.LogTrace.Private;

namespace Cynotor.Ng.Configuration.Private
{
	internal class ConfigTraceSource : TraceSource
	{
		// To be used regardless if configuration class (Used by trace config)
		public static ConfigTraceSource Instance
		{
			get
			{
				return	_instance;
			}			
		}
	
		/// <summary>
		/// Removes the listener at index 0, which for a plain TraceSource is the default listener,
		/// so output goes only to the framework listener.
		/// </summary>
		public ConfigTraceSource() : 
					   base("Cynotor::Ng::Configuration")
		{
			Listeners.RemoveAt(0);
			Listeners.Add(new FrameworkTraceListener(EFrameworkActivity.ConfigurationActivity));
			Switch.Level = SourceLevels.All;
		}

		public void Enable(bool bEnable)
		{
			if (bEnable)
			{
				Switch.Level = SourceLevels.All;
			}
			else
			{
				Switch.Level = SourceLevels.Off;
			}
		}

		/// <summary>
		/// True only while the level is exactly All, which is the level Enable(true) sets.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return	Switch.Level == SourceLevels.All;
			}
		}
		
		private static ConfigTraceSource _instance = new ConfigTraceSource();
	}

	internal static class ConfigTrace
	{
		public static void Trace(string format, params object[] args)
		{
			ConfigTraceSource.Instance.TraceInformation(format, args);
		}

		public static void Trace(string message)
		{
			ConfigTraceSource.Instance.TraceInformation(message);
		}

		public static bool Enabled
		{
			get
			{
				return	ConfigTraceSource.Instance.Enabled;
			}
		}
	}
	
	/// <summary>
	/// Configuration data kept in order of ConfigKey under its default comparer.
	/// </summary>
	internal class dbsConfig : SortedDictionary<ConfigKey, ConfigData>
	{
	}
}
