/*
 * Lists newer-style dependencies with name, translated status, configuration name and an icon.
 * UpdateView copies the current statuses under the shared lock, adds those not yet listed and
 * removes listed ones that are missing. FillListViewItem writes the texts and icon.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.DependencyV2.Private;

namespace Cynotor.Ng.Gui
{
    public class DependencyV2InfoControl : SortableListView<DependencyData>
    {
        public DependencyV2InfoControl() : base( true, 500)
        {

            View = View.Details;
            Columns.Add("Dependency (v2)   ", 140);
            Columns.Add("Status            ", 110);
            Columns.Add("Configuration name", 140);

            SmallImageList = new ImageList();
            SmallImageList.Images.Add(Properties.Resource.check);
            SmallImageList.Images.Add(Properties.Resource.delete3);
        }

        /// <summary>
        /// Order matters: not created gives Requested before IsUp is checked; up and enforced down
        /// gives "Down (enforced)"; up gives Up; anything else gives Down.
        /// </summary>
        string TranslatedStatus(DependencyData status)
        {
            if ( ! status.Created)
            {
                return "Requested";
            }
            else if (status.IsUp)
            {
                if (status.IsUserEnforcedDown)
                {
                    return "Down (enforced)";
                }
                return "Up";
            }

            return "Down";
        }

        protected override void UpdateView()
        {
           
            List<DependencyData> Statuses;
            lock (cynotor.ng.synchronization)
            {
              
                // The statuses are copied under the lock so the loop below runs on a snapshot.
                Statuses = new List<DependencyData>(DependencyImplementation.Instance.GetStats);
            }
         
            var NewItems = new List<DependencyData>();

            foreach (var Stat in Statuses)
            {
                NewItems.Add( Stat);

                if (!VirtualItems.Contains(Stat))
                    Add(Stat);
               
            }

            // Entries listed but absent from this snapshot are removed.
            var DeletedItems = new List<DependencyData>(VirtualItems.Except(NewItems));

            // remove deleted stats
            foreach (var stat in DeletedItems)
                Remove(stat);


        }

        protected override void FillListViewItem(ref ListViewItem ListViewItem, DependencyData Tag)
        {
            if (ListViewItem == null)
            {
                ListViewItem = new ListViewItem(Tag.Name);
                ListViewItem.SubItems.Add(TranslatedStatus(Tag));
                ListViewItem.SubItems.Add(Tag.ConfigurationName);

                // The icon follows IsUp alone, so a status shown as "Down (enforced)" still gets
                // index 0, the check icon.
                ListViewItem.ImageIndex = (Tag.IsUp) ? 0 : 1;
            }
            else
            {
                // Existing rows have all three texts and the icon rewritten.
                ListViewItem.SubItems[0].Text = Tag.Name;
                ListViewItem.SubItems[1].Text = TranslatedStatus(Tag);
                ListViewItem.SubItems[2].Text = Tag.ConfigurationName;

                ListViewItem.ImageIndex = (Tag.IsUp) ? 0 : 1;
            }
        }
    }
}
