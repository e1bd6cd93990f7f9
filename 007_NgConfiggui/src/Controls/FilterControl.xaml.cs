/*
 * Search result panel whose list, on double-click, asks the owning ConfigControl's tree to find
 * and select the matching node; _Parent must be set before any double-click, since the handler
 * dereferences it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NgConfig.gui.Code;
using NgConfig.gui.Windows;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl : UserControl
    {
        public String SearchTag { get; set;}
       
        public ConfigControl _Parent;

        public FilterControl()
        {
            InitializeComponent();
        }
  

        private void FilteredItemsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
             _Parent.TheTree.FindAndSelectNode(this);
        }
    }
}
