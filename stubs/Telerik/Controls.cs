// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the command, tree-list and watermark text box the program uses.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using Telerik.Windows.Data;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Data")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// ICommand over two delegates. CanExecuteChanged is raised on the thread (synchronization
    /// context) the command was created on, so view models may invalidate from worker threads.
    /// </summary>
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly int _threadId = Environment.CurrentManagedThreadId;

        public DelegateCommand(Action<object> execute) : this(execute, null) { }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public void InvalidateCanExecute()
        {
            if (_context != null && Environment.CurrentManagedThreadId != _threadId)
                _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            else
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A text box with a hint (WatermarkContent); the stand-in keeps the hint but does not draw it.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        public object WatermarkContent { get; set; }
    }

    /// <summary>Where the children of a row come from (for example ItemsSource="{Binding Items}").</summary>
    public class TreeListViewTableDefinition
    {
        public BindingBase ItemsSource { get; set; }
    }

    /// <summary>
    /// A tree whose rows are laid out in the <see cref="Columns"/> under a header row; two levels
    /// (rows and their children). FilterDescriptors filter the top-level rows through a collection
    /// view of ItemsSource that is this control's own, so no other control sees its filters.
    /// </summary>
    public class RadTreeListView : TreeView
    {
        private readonly GridViewColumnCollection _columns = new GridViewColumnCollection();
        private bool _refreshQueued;
        private ListCollectionView _view;

        public RadTreeListView()
        {
            FilterDescriptors.Changed += (s, e) =>
            {
                // Queued, so bindings that changed together with the filter are read afterwards.
                if (_refreshQueued) return;
                _refreshQueued = true;
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(RefreshFilter));
            };
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(GridViewHeaderRowPresenter));
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(GridViewHeaderRowPresenter.ColumnsProperty, _columns);
            root.AppendChild(header);
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            root.AppendChild(scroll);
            Template = new ControlTemplate(typeof(RadTreeListView)) { VisualTree = root };
        }

        public Collection<GridView.GridViewColumn> Columns { get; } = new Collection<GridView.GridViewColumn>();

        public Collection<TreeListViewTableDefinition> ChildTableDefinitions { get; } = new Collection<TreeListViewTableDefinition>();

        public FilterDescriptorCollection FilterDescriptors { get; } = new FilterDescriptorCollection();

        protected override void OnInitialized(EventArgs e)
        {
            foreach (var column in Columns)
                _columns.Add(column);
            ItemTemplate = new HierarchicalDataTemplate
            {
                VisualTree = Row(),
                ItemsSource = ChildTableDefinitions.FirstOrDefault()?.ItemsSource,
                ItemTemplate = new DataTemplate { VisualTree = Row() }
            };
            base.OnInitialized(e);
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // A bound collection is shown through a view of its own; the binding stays in place.
            if (newValue is System.Collections.IList list && newValue != _view)
            {
                _view = new ListCollectionView(list);
                SetCurrentValue(ItemsSourceProperty, _view);
            }
            else
                RefreshFilter();
        }

        private FrameworkElementFactory Row()
        {
            var row = new FrameworkElementFactory(typeof(GridViewRowPresenter));
            row.SetValue(GridViewRowPresenter.ColumnsProperty, _columns);
            row.SetBinding(GridViewRowPresenter.ContentProperty, new Binding());
            return row;
        }

        private void RefreshFilter()
        {
            _refreshQueued = false;
            if (_view == null || ItemsSource != _view) return;
            var descriptors = FilterDescriptors.ToArray();
            _view.Filter = descriptors.Length == 0 ? (Predicate<object>)null : item => descriptors.All(d => d.SatisfiesFilter(item));
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>A column of RadTreeListView (Header, Width, DisplayMemberBinding, CellTemplate).</summary>
    public class GridViewColumn : System.Windows.Controls.GridViewColumn
    {
        /// <summary>Column filter menus are not part of the stand-in, so a column holds no filters.</summary>
        public void ClearFilters() { }
    }

    /// <summary>A column filter; the stand-in has no column filter menus, so it lets every row pass.</summary>
    public class MemberColumnFilterDescriptor : IFilterDescriptor
    {
        public bool SatisfiesFilter(object dataItem) => true;
    }
}
