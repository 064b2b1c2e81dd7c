using System.Collections.Generic;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Extensions
{
    public static class SelectableItemExtensions
    {
        /// <summary>
        /// Returns the selected nodes of a tree. A fully selected node is returned instead of its
        /// children; any other node is searched below.
        /// </summary>
        public static IEnumerable<T> GetSelectedItemsWithItemsPriority<T>(this IEnumerable<T> items)
            where T : class, ISelectableTreeItem<T>
        {
            if (items == null)
                yield break;

            foreach (var item in items)
            {
                if (item.IsSelected == true)
                    yield return item;
                else
                    foreach (var child in item.Items.GetSelectedItemsWithItemsPriority())
                        yield return child;
            }
        }
    }
}
