/*
 * Lets the user pick an event log to add: the list comes from Module.GetEventLogs, and a filter
 * hides logs already present in the configuration. If GetEventLogs fails, the list stays empty.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using MahApps.Metro.Controls;

namespace EventLogGuardModule.GUI
{
	/// <summary>
	/// Interaction logic for AddEventLogWindow.xaml
	/// </summary>
	public partial class AddEventLogWindow : MetroWindow
	{
		readonly EventLogGuardModule Module;
		
		public AddEventLogWindow(EventLogGuardModule Module)
		{
			InitializeComponent();

			this.Module = Module;
			CollectionViewSource EventLogsViewSource = (CollectionViewSource)FindResource("EventLogsViewSource");

			if (Module.GetEventLogs(out var EventLogs))
			{
				EventLogsViewSource.Source = EventLogs;
			}
		}

		public string EventLogName
		{
			get
			{
				return cbEventLog.SelectedItem as string;
			}
		}

		private void btOk_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// OK with nothing selected closes the dialog as if it were cancelled.
			DialogResult = cbEventLog.SelectedItem != null;
			Close();
		}

		private void btCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void EventLogsViewSource_Filter(object sender, System.Windows.Data.FilterEventArgs e)
		{
			// Accepts a log only if no configured log has the same name, compared
			// case-insensitively.
			e.Accepted = Module.Config.EventLogs.Count(a => string.Compare(a.Name, e.Item as string, true) == 0) == 0;
		}
	}
}
