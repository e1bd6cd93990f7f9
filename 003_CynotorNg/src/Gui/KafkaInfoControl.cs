using System.Windows.Forms;

namespace Cynotor.Ng.Gui
{
    /// <summary>
    /// A tab control with exactly two fixed pages, Consumers and Producers. Any other page added to
    /// it is removed again.
    /// </summary>
    public class KafkaInfoControl : TabControl
    {
        public KafkaInfoControl()
        {
            SuspendLayout();
            TabPages.Clear();

            Consumers = new KafkaConsumerInfoControl
            {
                Dock = DockStyle.Fill
            };
            TabConsumers = new TabPage("Consumers");
            TabConsumers.Controls.Add(Consumers);
            TabPages.Add(TabConsumers);


            Producers = new KafkaProducerInfoControl
            {
                Dock = DockStyle.Fill
            };
            TabProducers = new TabPage("Producers");
            TabProducers.Controls.Add(Producers);
            TabPages.Add(TabProducers);

            ResumeLayout();
        }

        #region Forbidden types
#pragma warning disable 108,114
        private readonly TabPage TabConsumers;
        private readonly TabPage TabProducers;
        private readonly KafkaConsumerInfoControl Consumers;
        private readonly KafkaProducerInfoControl Producers;

        /// <summary>
        /// These properties hide same-named members that callers may set on list-view-style
        /// controls. They store values and have no effect on the tabs.
        /// </summary>
        public bool FullRowSelect { get; set; }
        public bool ShowItemToolTips { get; set; }
        public bool UseCompatibleStateImageBehavior { get; set; }
        public bool VirtualMode { get; set; }
        public View View { get; set; }

        /// <summary>
        /// This runs for every page added, including the two fixed pages added in the constructor,
        /// which pass the check because those fields are already assigned.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Check to see if the control that is being added to the Tabcontrol (namely, the TabPage)
            // is any of them "lives".
            if (e.Control != TabConsumers && e.Control != TabProducers)
                // the control being added is not any of them "lives", so remove it.
                TabPages.Remove(e.Control as TabPage);
        }

        #endregion
    }
}
