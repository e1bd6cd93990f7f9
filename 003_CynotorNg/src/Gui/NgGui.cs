using System;
using System.Windows.Forms;

namespace Cynotor.Ng.Gui
{
    /// <summary>
    /// The NG GUI: one window with a tab per framework part (trace switches, databases, caches,
    /// portals, TCP/SSL connections, MSMQ, Kafka, step control, dependencies). Opened through
    /// cynotor.ng.gui.Show(), which keeps at most one of them.
    /// </summary>
    public class NgGui : CynotorForm
    {
        private readonly TabControl Tabs;

        public NgGui()
        {
            SuspendLayout();
            Text = string.Format("NG GUI - {0}[{1}] {2}", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, cynotor.ng.ApplicationVersion);
            Width = 800;
            Height = 400;

            Tabs = new TabControl
            {
                Dock = DockStyle.Fill
            };
            AddTab("Trace", new TraceInfoControl());
            AddTab("Databases", new DatabaseInfoControl());
            AddTab("Caches", new CacheInfoControl());
            AddTab("Caches V2", new CacheV2InfoControl());
            AddTab("Portals", new PortalInfoControl());
            AddTab("TCP", new TcpConnectionsInfoControl());
            AddTab("SSL", new SslConnectionsInfoControl());
            AddTab("MSMQ", new MQStatisticsControl());
            AddTab("Kafka", new KafkaInfoControl());
            AddTab("Step control", new StepStatisticsControl());
            TabPage Dependencies = AddTab("Dependencies", new DependencyInfoControl());
            Dependencies.Controls.Add(new DependencyStatusControl { Dock = DockStyle.Top });
            AddTab("Dependencies V2", new DependencyV2InfoControl());
            Controls.Add(Tabs);
            ResumeLayout();

            WindowPosition.Instance.Enable(this);
        }

        private TabPage AddTab(string Title, Control Control)
        {
            Control.Dock = DockStyle.Fill;
            TabPage Page = new TabPage(Title);
            Page.Controls.Add(Control);
            Tabs.TabPages.Add(Page);
            return Page;
        }

        /// <summary>
        /// Shows the window, or brings it to the front when it is already shown.
        /// </summary>
        public new void Show()
        {
            if (Visible)
            {
                Activate();
            }
            else
            {
                base.Show();
            }
        }

        /// <summary>
        /// Closes the window from any thread; the framework's Exit passes force = true. The window
        /// always closes.
        /// </summary>
        public void Close(bool force)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(Close), force);
            }
            else
            {
                Close();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Gui.Instance.FormClosed(this);
        }
    }
}
