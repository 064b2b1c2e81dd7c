/*
 * Connects a search box to the filter descriptors of a RadTreeListView. Changes to Keyword,
 * FilterOrders and Target all lead into UpdateTargetPredicate. That method keeps one
 * FilterDescriptor<object> on the target, which hands each item to the bound FilterPredicate, and
 * removes it when there is neither a keyword nor a filter order. FilterReset separately resets or
 * clears the target's column filters. Three properties are bound to the DataContext at runtime, so
 * the view model supplies the matching logic and this control decides when the target re-filters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using CALVIVAN.Application.Extensions;

namespace CALVIVAN.Application.Views
{
    public partial class SearchUserControl
    {
        /// <summary>
        /// Outside the designer, binds three properties to same-named DataContext members after the
        /// markup loads; Keyword, Target and Watermark are not bound here.
        /// </summary>
        public SearchUserControl()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                SetBinding(FilterPredicateProperty, new Binding("FilterPredicate"));
                SetBinding(FilterOrdersProperty, new Binding("FilterOrders"));
                SetBinding(FilterResetProperty, new Binding("FilterReset"));
            }
        }

        /// <summary>
        /// Indicates the target object associated with this search UserControl.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(RadTreeListView), typeof(SearchUserControl), new PropertyMetadata(null, OnTargetChanged));

        public RadTreeListView Target
        {
            get { return (RadTreeListView)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        private static void OnTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as SearchUserControl;
            // Reapplies the filter to a newly assigned target only when there is something to
            // filter; with no keyword and no orders, the target's descriptors stay untouched.
            if ((!string.IsNullOrEmpty(control.Keyword) || (control.FilterOrders != null && control.FilterOrders.Length != 0)))
                control.UpdateTargetPredicate();
        }

        /// <summary>
        /// Indicates the predicate to use when performing a match for each item in target object.
        /// </summary>
        public static readonly DependencyProperty FilterPredicateProperty =
            DependencyProperty.Register("FilterPredicate", typeof(Predicate<object>), typeof(SearchUserControl), new PropertyMetadata(null));

        public Predicate<object> FilterPredicate
        {
            get { return (Predicate<object>)GetValue(FilterPredicateProperty); }
            set { SetValue(FilterPredicateProperty, value); }
        }

        /// <summary>
        /// Indicates the keyword to match against whenever FilterPredicate is invoked.
        /// </summary>
        public static readonly DependencyProperty KeywordProperty =
            DependencyProperty.Register("Keyword", typeof(string), typeof(SearchUserControl), new PropertyMetadata(null, OnKeywordChanged));

        public string Keyword
        {
            get { return (string)GetValue(KeywordProperty); }
            set { SetValue(KeywordProperty, value); }
        }

        /// <summary>
        /// The target filter is refreshed before the clear button's visibility changes, and the
        /// button shows only for a non-empty keyword.
        /// </summary>
        private static void OnKeywordChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as SearchUserControl;
            control.UpdateTargetPredicate();
            var newValue = e.NewValue as string;

            // Hidden, unlike Collapsed, keeps the button's layout space.
            if (string.IsNullOrEmpty(newValue))
                control.clear.Visibility = Visibility.Hidden;
            else 
                control.clear.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Indicates the filter order to match against whenever FilterPredicate is invoked.
        /// </summary>
        public static readonly DependencyProperty FilterOrdersProperty =
            DependencyProperty.Register("FilterOrders", typeof(int[]), typeof(SearchUserControl), new PropertyMetadata(null, OnFilterOrdersChanged));

        public int[] FilterOrders
        {
            get { return (int[])GetValue(FilterOrdersProperty); }
            set { SetValue(FilterOrdersProperty, value); }
        }

        /// <summary>
        /// Only replacing the array triggers this, including null or empty; changing elements in
        /// place raises no notification.
        /// </summary>
        private static void OnFilterOrdersChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as SearchUserControl;
            control.UpdateTargetPredicate();
        }

        /// <summary>
        /// Indicates whether or not the target object should refresh its list view items' query.
        /// </summary>
        public static readonly DependencyProperty FilterResetProperty =
            DependencyProperty.Register("FilterReset", typeof(bool?), typeof(SearchUserControl), new PropertyMetadata(false, OnFilterResetChanged));

        public bool? FilterReset
        {
            get { return (bool?)GetValue(FilterResetProperty); }
            set { SetValue(FilterResetProperty, value); }
        }

        /// <summary>
        /// Acts only when the target already has per-column filters. Because the default is false,
        /// a bound false raises no change.
        /// </summary>
        private static void OnFilterResetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as SearchUserControl;
            if (control.Target == null || !control.Target.FilterDescriptors.Any(a => a is MemberColumnFilterDescriptor))
                return;

            var newValue = e.NewValue as bool?;
            // Suspending batches the changes, so listeners are notified once on
            // ResumeNotifications.
            control.Target.FilterDescriptors.SuspendNotifications();
            // Any non-null value, true or false, resets the descriptor collection; null instead
            // clears each column's filters.
            if (newValue.HasValue)
                control.Target.FilterDescriptors.Reset();

            else
            {
                foreach (var column in control.Target.Columns)
                    column.ClearFilters();
            }

            control.Target.FilterDescriptors.ResumeNotifications();
        }

        /// <summary>
        /// Indicates the watermark text to display on search text box.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(SearchUserControl), new PropertyMetadata(null, OnWatermarkChanged));

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        private static void OnWatermarkChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Relies on WatermarkContent being a TextBlock and writes the new watermark into its
            // Text.
            var control = obj as SearchUserControl;
            (control.search.WatermarkContent as TextBlock).Text = e.NewValue as string;
        }

        private void UpdateTargetPredicate()
        {
            // With no target there is nothing to update; OnTargetChanged re-runs this once a
            // target arrives with an active keyword or orders.
            if (Target == null)
                return;

            Target.FilterDescriptors.SuspendNotifications();

            // An existing descriptor is reused, and resetting the collection makes the target
            // re-run it; the expression reads FilterPredicate at evaluation time, so a changed
            // predicate takes effect.
            var descriptor = Target.FilterDescriptors.FirstOrDefault(a => a is FilterDescriptor<object>);
            if (descriptor == null)
            {
                // The lambda looks up FilterPredicate for each item instead of capturing it, so
                // swapping the bound predicate needs no new descriptor.
                descriptor = new FilterDescriptor<object>()
                {
                    FilteringExpression = _ => FilterPredicate(_)
                };

                Target.FilterDescriptors.Add(descriptor);
            }

            else
                Target.FilterDescriptors.Reset();

            // Example: a Keyword of "" with FilterOrders of length 0 removes the descriptor, even
            // one just added, leaving the target unfiltered; a keyword "ab" or orders {2} keep it.
            if (string.IsNullOrEmpty(Keyword) && (FilterOrders == null || FilterOrders.Length == 0))
                Target.FilterDescriptors.Remove(descriptor);

            Target.FilterDescriptors.ResumeNotifications();
        }

        /// <summary>
        /// Clearing the text lets Keyword go empty, which hides this clear button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            search.Text = null;
            search.DelayedFocus();
        }
    }
}
