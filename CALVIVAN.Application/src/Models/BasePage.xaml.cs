/*
 * Base page that passes WPF Loaded and Unloaded to the ViewLoadedCommand and ViewUnloadedCommand
 * of a ViewModel found in DataContext. A DataContext of any other type is ignored.
 */
using System.Windows;

namespace CALVIVAN.Application.Models
{
    public class BasePage : System.Windows.Controls.Page
    {
        public BasePage()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // DataContext is read when the event fires, so a context assigned after construction
            // still gets the call.
            var viewModel = DataContext as ViewModel;

            if (viewModel != null)
                viewModel.ViewUnloadedCommand.Execute(null);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModel;

            if (viewModel != null)
                viewModel.ViewLoadedCommand.Execute(null);
        }
    }
}
