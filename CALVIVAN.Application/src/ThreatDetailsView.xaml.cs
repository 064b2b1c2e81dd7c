namespace CALVIVAN.Application
{
  using APTAT.Common;
  using APTAT.Common.CompositionHelper;
  using CALVIVAN.Application.Models;
  using System;
  using System.Windows;

  /// <summary>
  /// Interaction logic for ThreatDetailsView.xaml
  /// </summary>
  public partial class ThreatDetailsView : BaseView
  {
    public event EventHandler BackClick;

    /// <summary>
    /// Initializes a new instance of the <see cref="ThreatDetailsView"/> class.
    /// </summary>
    public ThreatDetailsView()
    {
      this.InitializeComponent();

      // The view model is resolved from the composition container when the view is created, and
      // the bindings read from it.
      this.DataContext = CompositionHelper.Instance.Resolve<ThreatDetailsViewModel>();
    }

    private void OnBackClick(object sender, RoutedEventArgs e)
    {
      // The event is raised only when a handler is attached. With no subscriber, Back does
      // nothing.
      if (this.BackClick != null)
      {
        this.BackClick(this, EventArgs.Empty);
      }
    }
  }
}
