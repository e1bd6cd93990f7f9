/*
 * Process-wide string list reached through Instance and created on first access; the private
 * constructor prevents other instances.
 */
using System.Collections.Generic;

namespace ZENNETRA.Data
{
    public class SelectableLabels : List<string>
    {
        private static SelectableLabels instance;

        private SelectableLabels()
        {
        }

        public static SelectableLabels Instance
        {
            get { return instance ?? (instance = new SelectableLabels()); }
        }
    }
}
