using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CALVIVAN.Application.Views.Scan
{
    /// <summary>
    /// The list of previous scans. It is bound to the main window's view model, which loads the list
    /// and the details; the search keyword belongs to its PreviousScansViewModel.
    /// </summary>
    public partial class PreviousScanResults : Page
    {
        public PreviousScanResults()
        {
            InitializeComponent();
            DataContext = System.Windows.Application.Current.MainWindow.DataContext;
        }

        private void OnLinkNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
