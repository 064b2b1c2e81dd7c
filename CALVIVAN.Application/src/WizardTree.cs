using System.Windows;
using System.Windows.Controls;
using CALVIVAN.Application.Models;
using Telerik.Windows.Controls;

namespace CALVIVAN.Application
{
    /// <summary>
    /// The tree handlers the wizard views share: selecting a node loads its children and expands it,
    /// and a node's check box runs the check or uncheck command.
    /// </summary>
    internal static class WizardTree
    {
        public static void Expand(DelegateCommand expandCommand, RoutedEventArgs e)
        {
            var node = (TreeViewItem)e.OriginalSource;
            expandCommand.Execute(new ExpandCommandContext { DirectoryItem = node.DataContext, TreeItem = node, Completed = c => node.IsExpanded = true });
        }

        public static void Check(DelegateCommand checkCommand, DelegateCommand uncheckCommand, object sender)
        {
            var box = (CheckBox)sender;
            (box.IsChecked == true ? checkCommand : uncheckCommand).Execute(box.DataContext);
        }
    }
}
