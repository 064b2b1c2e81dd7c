/*
 * A nullable IsSelected allows three states, and the recursive constraint makes a tree item's
 * children share its own type.
 */
using System.Collections.ObjectModel;

namespace CALVIVAN.Application.Models.ModelBase
{
    public interface ISelectableItem
    {
        bool? IsSelected { get; set; }
    }

    public interface ISelectableTreeItem<T> : ISelectableItem where T : class, ISelectableTreeItem<T>
    {
        ObservableCollection<T> Items { get; }
    }
}
