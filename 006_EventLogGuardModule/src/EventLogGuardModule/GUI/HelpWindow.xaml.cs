using MahApps.Metro.Controls;

namespace EventLogGuardModule.GUI
{
	/// <summary>
	/// Interaction logic for HelpWindow.xaml: a short help text, shown modeless by the module window.
	/// </summary>
	public partial class HelpWindow : MetroWindow
	{
		public HelpWindow()
		{
			InitializeComponent();
		}
	}
}
