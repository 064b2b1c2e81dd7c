/*
 * The constructor only loads this results page's XAML through InitializeComponent.
 */
namespace CALVIVAN.Application.Views.Scan
{
    public partial class ScanResultsWithFiles
    {
        public ScanResultsWithFiles()
        {
            InitializeComponent();
        }
    }
}
