using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZENNETRA.Data
{
    /// <summary>
    /// One row of the machine list (and the machine of a bookmark): the name with the tags, labels
    /// and connection method shown. Rows are equal when their machine names are, so a selection or a
    /// bookmark finds its machine again in a rebuilt list.
    /// </summary>
    public class TagsByMachine
    {
        public string MachineName { get; set; }
        public List<string> Tags { get; set; }
        public List<string> Labels { get; set; }
        public string DefaultConnectionMethod { get; set; }

        public override bool Equals(object obj)
        {
            return obj is TagsByMachine other && other.MachineName == MachineName;
        }

        public override int GetHashCode()
        {
            return MachineName == null ? 0 : MachineName.GetHashCode();
        }
    }

    /// <summary>
    /// The rows of the machine list shown, shared through Instance.
    /// </summary>
    public class SelectedTagsByMachine : ObservableCollection<TagsByMachine>
    {
        private static SelectedTagsByMachine instance;

        public static SelectedTagsByMachine Instance
        {
            get { return instance ?? (instance = new SelectedTagsByMachine()); }
        }
    }
}
