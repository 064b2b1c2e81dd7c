/*
 * Code-behind whose constructor only loads the page's XAML.
 */
namespace CALVIVAN.Application.Views.Scan
{
    public partial class ScanResultsWithComputers
    {
        public ScanResultsWithComputers()
        {
            InitializeComponent();
        }
    }
}
