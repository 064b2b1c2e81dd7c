using System;
using System.Windows;
using System.Windows.Threading;

namespace CALVIVAN.Application.Extensions
{
    public static class UIElementExtensions
    {
        /// <summary>
        /// Focuses the element once the dispatcher is idle, after pending layout and bindings.
        /// </summary>
        public static void DelayedFocus(this UIElement element)
        {
            element.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => element.Focus()));
        }
    }
}
