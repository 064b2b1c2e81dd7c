namespace CALVIVAN.Application
{
  using System.Windows;
  using APTAT.Common;
  using APTAT.Common.CompositionHelper;
  using System;
  using System.Threading.Tasks;
  using System.Windows.Threading;
  using CALVIVAN.Application.Models;
  using System.Windows.Controls;
  using CALVIVAN.Application.Models.Directory;

  /// <summary>
  /// Interaction logic for StartScanView.xaml
  /// </summary>
  public partial class StartScanView : BaseView
  {
    /// <summary>
    /// Active Directory view model.
    /// </summary>
    private readonly CALVIVAN.Application.Models.WizardViewModel _scanDomainViewModel;

    /// <summary>
    /// Workgroup view model.
    /// </summary>
    private readonly CALVIVAN.Application.Models.WizardViewModel _scanWorkgroupViewModel;

    /// <summary>
    /// IP view model.
    /// </summary>
    private readonly CALVIVAN.Application.Models.WizardViewModel _scanByIpViewModel;

    /// <summary>
    /// Local view model.
    /// </summary>
    private readonly CALVIVAN.Application.Models.WizardViewModel _scanLocalViewModel;

    /// <summary>
    /// Represents the view model hosted by current view.
    /// </summary>
    private CALVIVAN.Application.Models.WizardViewModel _currentViewModel;

    /// <summary>
    /// Indicate that quick scan was clicked.
    /// </summary>
    private bool _isQuickScan;

    /// <summary>
    /// Initializes a new instance of the <see cref="StartScanView"/> class.
    /// </summary>
    public StartScanView()
    {
      InitializeComponent();

      // Each wizard view model is resolved once per view, so returning to a path reuses the same
      // instance and its state.
      _scanDomainViewModel = CompositionHelper.Instance.Resolve<StartScanDomainViewModel>();
      _scanWorkgroupViewModel = CompositionHelper.Instance.Resolve<StartScanWorkgroupViewModel>();
      _scanByIpViewModel = CompositionHelper.Instance.Resolve<StartScanByIpViewModel>();
      _scanLocalViewModel = CompositionHelper.Instance.Resolve<Models.StartScanLocalViewModel>();

      // Every step view is bound to its own wizard from the start, while this view's DataContext
      // follows the selected wizard.
      viewScanByIp.DataContext = this._scanByIpViewModel;
      viewScanDomain.DataContext = this._scanDomainViewModel;
      viewScanWorkgroup.DataContext = this._scanWorkgroupViewModel;
      viewScanLocal.DataContext = this._scanLocalViewModel;
      // The local scan view's own buttons use the same handlers as the footer: full scan goes to
      // Finish and custom scan goes to Next.
      viewScanLocal.QuickScanAction = this.OnQuickScanClick;
      viewScanLocal.FullScanAction = this.OnFinishClick;
      viewScanLocal.CustomScanAction = this.OnNextClick;
      this.Unloaded += this.OnUnloaded;
    }

    /// <summary>
    /// Cancel click event
    /// </summary>
    public event EventHandler CancelClick;

    /// <summary>
    /// Finish click event.
    /// </summary>
    public event EventHandler<StartScanEventArgs> FinishClick;

    /// <summary>
    /// Handles cancel action clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      if (CancelClick != null)
        CancelClick(this, EventArgs.Empty);
    }

    /// <summary>
    /// Handles finish action clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnFinishClick(object sender, RoutedEventArgs e)
    {
      // Finish, Quick Scan and Next all ask for the step after the current one. Only Next sets
      // IsNext, and the Completed callback does nothing here.
      this._isQuickScan = false;
      this._currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = this._currentViewModel.CurrentStepIndex + 1, Completed = ctx => { } }); ;
    }

    /// <summary>
    /// Handles next action clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnNextClick(object sender, RoutedEventArgs e)
    {
      this._isQuickScan = false;
      this._currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = this._currentViewModel.CurrentStepIndex + 1, IsNext = true, Completed = ctx => { } }); ;
    }

    /// <summary>
    /// Handles back action clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnBackClick(object sender, RoutedEventArgs e)
    {
      this._currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = this._currentViewModel.CurrentStepIndex - 1 });
      if(_currentViewModel == null)
        cancel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Handles Active Directory button clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnActiveDirectoryClick(object sender, RoutedEventArgs e)
    {
      this.SetCurrentViewModel(this._scanDomainViewModel);
      this.UpdateViewVisibility();
    }

    /// <summary>
    /// Handles workgroup button clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnWorkgroupClick(object sender, RoutedEventArgs e)
    {
      this.SetCurrentViewModel(this._scanWorkgroupViewModel);
      this.UpdateViewVisibility();
    }

    /// <summary>
    /// Handles IP button clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnIpClick(object sender, RoutedEventArgs e)
    {
      this.SetCurrentViewModel(this._scanByIpViewModel);
      this.UpdateViewVisibility();
    }

    /// <summary>
    /// Handles local button clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnThisClick(object sender, RoutedEventArgs e)
    {
      this.SetCurrentViewModel(this._scanLocalViewModel);
      this.UpdateViewVisibility();
    }

    /// <summary>
    /// Sets the current view model.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    private void SetCurrentViewModel(CALVIVAN.Application.Models.WizardViewModel viewModel)
    {
      // Initialize the new view data context.
      this.DataContext = viewModel;

      // The previous wizard is detached before switching. Its unload command runs and its events
      // are unsubscribed, so a wizard left earlier no longer raises Completed or Cancelled into
      // this view.
      if (this._currentViewModel != null)
      {
        this._currentViewModel.ViewUnloadedCommand.Execute(null);
        this._currentViewModel.Completed -= this.OnWizardCompleted;
        this._currentViewModel.Cancelled -= this.OnWizardCancelled;
      }

      this._currentViewModel = viewModel;

      if (this._currentViewModel != null)
      {
        this.wizardBorder.Visibility = Visibility.Visible;
        this.pathSelector.Visibility = Visibility.Collapsed;
        // The load command and the event subscriptions are only done for a non-null wizard.
        // Passing null just leaves the wizard.
        this._currentViewModel.ViewLoadedCommand.Execute(null);
        this._currentViewModel.Completed += this.OnWizardCompleted;
        this._currentViewModel.Cancelled += this.OnWizardCancelled;
        // The parent view model's current step is set to the selected wizard's step, so the two
        // agree from the first screen.
        this._currentViewModel.ParentViewModel.CurrentStep = this._currentViewModel.Step;
      }

      // Closing the tooltip is queued on the dispatcher, so it runs after the current click has
      // been handled and the path selector has been collapsed.
      this.Dispatcher.BeginInvoke((Action)(() =>
      {
        this._tooltip.IsOpen = false;
      }));
 
    }

    /// <summary>
    /// Handles the wizard cancellation.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnWizardCancelled(object sender, EventArgs e)
    {
      // Passing null detaches the active wizard. The visibility changes below then bring the user
      // back to the path selector.
      this.SetCurrentViewModel(null);
      this.wizardBorder.Visibility = Visibility.Collapsed;
      this.pathSelector.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Launch the finish click event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnWizardCompleted(object sender, EventArgs e)
    {
      if (FinishClick != null)
      {
        // FinishClick is raised only when the wizard reports Completed, not directly by a button
        // click.
        var eventArgs = new StartScanEventArgs() { IsQuickScan = _isQuickScan };
        FinishClick(this, eventArgs);
      }
    }

    /// <summary>
    /// Called when view unloaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event args.</param>
    void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (this._currentViewModel != null)
      {
        // When the view unloads, the active wizard is notified and sent back to step 0.
        this._currentViewModel.ViewUnloadedCommand.Execute(true);
        this._currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = 0 });
      }
    }

    /// <summary>
    /// Visibility update
    /// </summary>
    private void UpdateViewVisibility()
    {
      this.viewScanByIp.Visibility = Visibility.Collapsed;
      this.viewScanDomain.Visibility = Visibility.Collapsed;
      this.viewScanWorkgroup.Visibility = Visibility.Collapsed;
      this.viewScanLocal.Visibility = Visibility.Collapsed;
      this.cancel.Visibility = Visibility.Visible;

      // With no wizard selected, every step view stays collapsed and only Cancel is shown.
      if (this._currentViewModel == null)
        return;

      this.cancel.Visibility = Visibility.Collapsed;

      // Type checks pick which step view to show. A new wizard type needs its own branch here, or
      // no step view becomes visible.
      if (this._currentViewModel is StartScanDomainViewModel)
      {
        this.viewScanDomain.Visibility = Visibility.Visible;
      }
      else if (this._currentViewModel is StartScanWorkgroupViewModel)
      {
        this.viewScanWorkgroup.Visibility = Visibility.Visible;
      }
      else if (this._currentViewModel is StartScanByIpViewModel)
      {
        this.viewScanByIp.Visibility = Visibility.Visible;
      }
      else if (this._currentViewModel is StartScanLocalViewModel)
      {
        this.viewScanLocal.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Handles quick scan clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void OnQuickScanClick(object sender, RoutedEventArgs e)
    {
      // This flag is set only here and cleared by Finish and Next. It is passed on in the
      // FinishClick arguments once the wizard completes.
      this._isQuickScan = true;

      this._currentViewModel.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = this._currentViewModel.CurrentStepIndex + 1, Completed = ctx => { } }); ;
    }

    private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      var btn = sender as Button;
      // The shared ToolTip is attached only when the button has none yet, so a repeated MouseEnter
      // does not set the value again or start a second delayed open.
      if(btn.GetValue(ToolTipHelper.ToolTipProperty) == null)
        btn.SetValue(ToolTipHelper.ToolTipProperty, _tooltip);
    }

    private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      var btn = sender as Button;
      // Setting null raises OnToolTipChanged, which closes the shared tooltip. The check in
      // ApplyToolTip then stops any delayed open that is still waiting.
      btn.SetValue(ToolTipHelper.ToolTipProperty, null);
    }

    private ToolTip _tooltip = new ToolTip();

    public class ToolTipHelper : DependencyObject
    {
      /// <summary>
      /// The change callback fires on every set. It is what moves the one shared ToolTip between
      /// buttons.
      /// </summary>
      public static readonly DependencyProperty ToolTipProperty =
        DependencyProperty.RegisterAttached("ToolTip", typeof(ToolTip), typeof(ToolTipHelper),
                                            new UIPropertyMetadata(null, OnToolTipChanged));

      public static ToolTip GetToolTip(DependencyObject obj)
      {
        return (ToolTip)obj.GetValue(ToolTipProperty);
      }

      public static void SetToolTip(DependencyObject obj, ToolTip value)
      {
        obj.SetValue(ToolTipProperty, value);
      }

      private static void OnToolTipChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
        // All buttons share one ToolTip. Clearing its content and closing it here keeps it from
        // showing the previous button's text when it moves to another button.
        if (e.OldValue != null)
        {
          (e.OldValue as ToolTip).Content = null;
          (e.OldValue as ToolTip).IsOpen = false;
        }

        if (e.NewValue != null && obj is ContentControl)
            ApplyToolTip(obj as ContentControl, e.NewValue as ToolTip);
      }

      private static void ApplyToolTip(
        ContentControl targetElement,ToolTip tooltip)
      {
        if (targetElement == null)
          return;

        // The tooltip opens only after a 500 ms delay. The continuation runs on a thread-pool
        // thread, so the UI work is sent back to the element's dispatcher.
        Task.Delay(500).ContinueWith((_) => targetElement.Dispatcher.BeginInvoke(new Action(() =>
        {
          // This re-checks the attached value because MouseLeave may have cleared it during the
          // 500 ms wait. Only a button that is still hovered gets the tooltip.
          if (GetToolTip(targetElement) != null)
          {
            tooltip.PlacementTarget = targetElement;
            tooltip.Content = targetElement.Content;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            tooltip.IsOpen = true;
          }
        }), DispatcherPriority.Normal, new object[0]));
      }
    }
  }
}
