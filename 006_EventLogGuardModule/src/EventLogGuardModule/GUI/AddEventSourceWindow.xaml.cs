/*
 * Lets the user pick a source of one event log and an FCR process for it. If the module already
 * has the log's sources, they are shown at once. Otherwise a progress indicator stays visible
 * until the module's SourcesLoaded event delivers them for this log. An optional source name is
 * preselected with a case-insensitive match, either in the constructor or when the sources arrive.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Collections.Generic;
using MahApps.Metro.Controls;
using CYNOTOR.CustomControls;
using EventLogGuardModule.GUI.ViewObjects;
using MessageBox = CYNOTOR.CustomControls.MessageBox;

namespace EventLogGuardModule.GUI
{
	/// <summary>
	/// Interaction logic for AddEventSourceWindow.xaml
	/// </summary>
	public partial class AddEventSourceWindow : MetroWindow
	{
		readonly EventLogGuardModule Module;
		readonly ViewEventLog EventLog;
		readonly CollectionViewSource EventSourcesViewSource, FcrProcessesViewSource;
		readonly string SelectedSourceName;

		internal AddEventSourceWindow(EventLogGuardModule Module, ViewEventLog EventLog, string SelectedSourceName = null)
		{
			InitializeComponent();
			Closing += Window_Closing;

			this.EventLog = EventLog;
			this.Module = Module;
			// Subscribed before the sources are queried, so a load that finishes in between still
			// reaches this window; the handler is removed in Window_Closing.
			this.Module.SourcesLoaded += Module_SourcesLoaded;
			this.SelectedSourceName = SelectedSourceName;

			IEnumerable<string> Sources = null;

			EventSourcesViewSource = (CollectionViewSource)FindResource("EventSourcesViewSource");

			if (Module.SourcesAvailable(EventLog.Name) && Module.GetSources(EventLog.Name, out Sources))
			{
				EventSourcesViewSource.Source = Sources;
			}

			if (EventSourcesViewSource.Source == null)
			{
				prProgress.Visibility = Visibility.Visible;
				cbSources.Visibility = Visibility.Hidden;
			}
			else
			{
				prProgress.Visibility = Visibility.Hidden;
				cbSources.Visibility = Visibility.Visible;
			}

			FcrProcessesViewSource = (CollectionViewSource)FindResource("FcrProcessesViewSource");
			FcrProcessesViewSource.Source = Module.SrConfigStore.FcrProcesses;

			// When sources aren't loaded yet, preselection is left to Module_SourcesLoaded.
			if (SelectedSourceName == null || Sources == null)
			{
				return;
			}

			var Source = Sources.FirstOrDefault(s => string.Compare(SelectedSourceName, s, true) == 0);
			cbSources.SelectedItem = Source;
		}

		public string SourceName
		{
			get
			{
				return cbSources.SelectedItem as string;
			}
		}

		internal ViewFcrProcess FcrProcess
		{
			get
			{
				return cbSourceFcrProcess.SelectedItem as ViewFcrProcess;
			}
		}

		private void EventSourcesViewSource_Filter(object sender, System.Windows.Data.FilterEventArgs e)
		{
			// Hides sources already attached to the log; unlike the preselection lookup, this
			// comparison is case-sensitive.
			e.Accepted = EventLog.Sources.Count(s => s.Name == e.Item as string) == 0;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Unsubscribes only when the close goes ahead, so a cancelled close keeps receiving
			// loaded sources.
			if (e.Cancel == false)
			{
				Module.SourcesLoaded -= Module_SourcesLoaded;
			}
		}
		
		private void Module_SourcesLoaded(object sender, SourcesLoadedEventArgs e)
		{
			// The event may be raised off the UI thread; the same handler is queued on the
			// dispatcher with the same arguments before any control is touched.
			if (Dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				Dispatcher.BeginInvoke(new EventHandler<SourcesLoadedEventArgs>(Module_SourcesLoaded), sender, e);
				return;
			}

			// Ignores loads for other logs; the name match here is case-sensitive.
			if (e.EventLog == EventLog.Name)
			{
				EventSourcesViewSource.Source = e.Sources;

				if (SelectedSourceName != null)
				{
					var Source = e.Sources.FirstOrDefault(s => string.Compare(SelectedSourceName, s, true) == 0);
					cbSources.SelectedItem = Source;
				}

				prProgress.Visibility = Visibility.Hidden;
				cbSources.Visibility = Visibility.Visible;
			}
		}

		private void btOk_Click(object sender, RoutedEventArgs e)
		{
			// With no source selected, OK closes as a cancel; with a source selected but no FCR
			// process, the dialog stays open.
			if (cbSources.SelectedItem != null)
			{
				if (cbSourceFcrProcess.SelectedItem == null)
				{
					MessageBox.Show("Please select an FCR process", "Invalid Source", MessageBoxButtons.Ok, this);
					return;
				}

				DialogResult = true;
				Close();

				return;
			}

			DialogResult = false;
			Close();
		}

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
