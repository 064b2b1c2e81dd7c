using System.Windows;
using System.Windows.Controls;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application
{
    /// <summary>
    /// The local scan wizard (StartScanLocalViewModel): quick, full or custom scan of this computer.
    /// Its buttons run the handlers the hosting StartScanView passes in.
    /// </summary>
    public partial class StartLocalScanView : UserControl
    {
        public StartLocalScanView()
        {
            InitializeComponent();
        }

        public RoutedEventHandler QuickScanAction { get; set; }

        public RoutedEventHandler FullScanAction { get; set; }

        public RoutedEventHandler CustomScanAction { get; set; }

        private StartScanLocalViewModel ViewModel => (StartScanLocalViewModel)DataContext;

        private void OnQuickScanClick(object sender, RoutedEventArgs e)
        {
            QuickScanAction?.Invoke(sender, e);
        }

        private void OnFullScanClick(object sender, RoutedEventArgs e)
        {
            FullScanAction?.Invoke(sender, e);
        }

        private void OnCustomScanClick(object sender, RoutedEventArgs e)
        {
            CustomScanAction?.Invoke(sender, e);
        }

        /// <summary>
        /// Selecting a drive or folder loads its subfolders and expands it.
        /// </summary>
        private void OnNodeSelected(object sender, RoutedEventArgs e)
        {
            WizardTree.Expand(ViewModel.ExpandCommand, e);
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            WizardTree.Check(ViewModel.CheckItemCommand, ViewModel.UncheckItemCommand, sender);
        }
    }
}
