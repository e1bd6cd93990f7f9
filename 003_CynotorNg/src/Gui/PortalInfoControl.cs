/*
 * Hosts the portal, distribution and instance lists on three fixed tabs and discards any other tab
 * page that is added later. The constructor creates each list filling its tab, and OnControlAdded
 * rejects foreign pages. Each list runs its own refresh timer, which only ticks while that list is
 * visible, so only the list on the selected tab keeps updating.
 */
using System.Windows.Forms;

using Cynotor.Ng.PortalV2.Private;
using Cynotor.Ng.PortalV2.Stats;

namespace Cynotor.Ng.Gui
{
    public class PortalInfoControl : TabControl
    {
        public bool FullRowSelect { get; set; }
        public bool ShowItemToolTips { get; set; }
        public bool UseCompatibleStateImageBehavior { get; set; }
        public bool VirtualMode { get; set; }
        public View View { get; set; }

        /// <summary>
        /// These fields are assigned before their pages are added, so OnControlAdded already
        /// recognises them when the constructor's TabPages.Add calls arrive.
        /// </summary>
        private readonly TabPage TabPortals;
        private readonly TabPage TabDistributions;
        private readonly TabPage TabInstances;

        private readonly PortalPortalInfoControl Portals;
        private readonly PortalDistributionInfoControl Distributions;
        private readonly PortalInstanceInfoControl Instances;

        public PortalInfoControl()
        {
            SuspendLayout();
            // Clears any pages that exist before the constructor runs, so exactly the three pages
            // built below remain.
            TabPages.Clear();

            // The lists are built without a portal, so each one shows data from all portals.
            Portals = new PortalPortalInfoControl();
            Portals.Dock = DockStyle.Fill;
            TabPortals = new TabPage("Portals");
            TabPortals.Controls.Add(Portals);
            TabPages.Add(TabPortals);

            Distributions = new PortalDistributionInfoControl();
            Distributions.Dock = DockStyle.Fill;
            TabDistributions = new TabPage("Distributions");
            TabDistributions.Controls.Add(Distributions);
            TabPages.Add(TabDistributions);

            Instances = new PortalInstanceInfoControl();
            Instances.Dock = DockStyle.Fill;
            TabInstances = new TabPage("Instances");
            TabInstances.Controls.Add(Instances);
            TabPages.Add(TabInstances);

            ResumeLayout();
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);

            // Any TabPage other than the three built here is removed again as soon as it is added;
            // controls that are not tab pages are left alone.
            if (e.Control != TabPortals &&
                e.Control != TabDistributions &&
                e.Control != TabInstances &&
                e.Control is TabPage)
            {
                TabPages.Remove(e.Control as TabPage);
            }
        }
    }
}
