/*
 * Base user control that runs the ViewLoadedCommand or ViewUnloadedCommand of its DataContext's
 * ViewModel when WPF loads or unloads it. Any other DataContext is skipped.
 */
using System.Windows;

namespace CALVIVAN.Application.Models
{
    public class BaseView : System.Windows.Controls.UserControl
    {
        public BaseView()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext is looked up at event time rather than in the constructor, so late
            // binding works.
            var viewModel = DataContext as ViewModel;

            if (viewModel != null)
                viewModel.ViewLoadedCommand.Execute(null);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ViewModel;

            if (viewModel != null)
                viewModel.ViewUnloadedCommand.Execute(null);
        }
    }
}
