namespace CALVIVAN.Application.Models.Directory
{
    /// <summary>
    /// MainViewModel.cs and StartScanView.xaml.cs import this namespace but use nothing from it.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
