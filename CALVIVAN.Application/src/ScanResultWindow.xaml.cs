/*
 * Shows a scan-result notification window that places itself over an element supplied through
 * GetVisual and closes itself ten seconds after loading. The timer and the click handlers share
 * the closed and buttonClicked flags, so whichever acts first decides what the timer does when it
 * wakes. When the main view model reports no login, both the timer and the report button close the
 * window and then show the credentials dialog modally.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Diagnostics;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application
{
    /// <summary>
    /// Interaction logic for ScanResultWindow.xaml
    /// </summary>
    public partial class ScanResultWindow : Window
    {
        /// <summary>
        /// Set only by the report button, so the delayed timer skips its own closing and
        /// credentials dialog.
        /// </summary>
        private bool buttonClicked = false;
        /// <summary>
        /// Set by the Closed event and by the close button, and read by the timer after its delay.
        /// </summary>
        private bool closed = false;

        /// <summary>
        /// Gets reference to Main Window View Model.
        /// </summary>
        /// <value>The parent view model.</value>
        public IMainViewModel ParentViewModel => System.Windows.Application.Current.MainWindow.DataContext as IMainViewModel;

        public ScanResultWindow()
        {
            this.InitializeComponent();
            this.Loaded += Window_Loaded;
            this.Closed += (s, e) => closed = true;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Close it in 10 seconds
            await Task.Delay(10000);

            // closed is set once the window closes, by the X button or otherwise, buttonClicked by
            // the report button; either means the timer does nothing.
            if (!closed)
            {
                if (!buttonClicked)
                {
                    if (!ParentViewModel.LogedIn)
                    {
                        this.Close();
                        ParentViewModel.CamCredentialsModel.ShowDialog();
                    }
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Supplied by the caller. If it is null or returns null, OnActivated leaves the window
        /// position unchanged.
        /// </summary>
        public Func<FrameworkElement> GetVisual { get; set; }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            closed = true;
            this.Close();
        }

        protected override async void OnActivated(EventArgs e)
        {
            //Restore main window from a minimized state if necessary
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                // ContextIdle priority delays the restore until the dispatcher has finished
                // higher-priority work, and the await resumes afterwards.
                await this.Dispatcher.BeginInvoke((Action)delegate 
                {
                    System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
                    System.Windows.Application.Current.MainWindow.Activate();
                }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

            //Set notification window positioning
            var relativeTo = this.GetVisual?.Invoke();
            if (relativeTo != null)
            {
                // Any open popup is closed before the window is repositioned over the element.
                this.ClosePopups();

                var loc = relativeTo.PointToScreen(new Point(0, -6));
                // This centres the window horizontally on the element. For example, an element 200
                // wide, a window 120 wide and loc.X 500 give (200 - 120) / 2 + 500 = 540.
                this.Left = (relativeTo.ActualWidth - this.ActualWidth) / 2 + loc.X;
                this.Top = loc.Y;
            }

            base.OnActivated(e);
        }

        private void ClosePopups()
        {
            // Scans the root visual of every HwndSource and picks the first one whose parent is an
            // open Popup.
            var popup = (from screen in PresentationSource.CurrentSources.OfType<HwndSource>()
                         select screen.RootVisual).OfType<FrameworkElement>()
                         .Select(root => root.Parent)
                         .OfType<Popup>()
                         .FirstOrDefault(p => p.IsOpen);

            if (popup != null) popup.IsOpen = false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the system open the link in its default handler, and Handled
            // stops further navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void GetDetailScanReport_Click(object sender, RoutedEventArgs e)
        {
            buttonClicked = true;
            // The window closes before the modal credentials dialog is shown.
            if (!ParentViewModel.LogedIn)
            {
                this.Close();
                ParentViewModel.CamCredentialsModel.ShowDialog();
            }
            this.Close();
        }

    }
}
