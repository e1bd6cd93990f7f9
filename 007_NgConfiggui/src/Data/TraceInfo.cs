/*
 * Container for a list of InstanceTrace entries that starts empty; the setter replaces the whole
 * list.
 */
using System.Collections.Generic;

namespace NgConfig.gui.Data
{
    public class TraceInfo
    {
        private List<InstanceTrace> items = new List<InstanceTrace>();
        public List<InstanceTrace> Items
        {
            get { return items; }
            set { items = value; }
        }
    }
}
