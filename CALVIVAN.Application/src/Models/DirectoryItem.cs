/*
 * Node of a computer directory tree. It extends a deployment item with its directory path, DNS
 * name, node type and child nodes, plus selection state for a selectable tree.
 */
using System;
using System.Collections.ObjectModel;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    public class DirectoryItem : DeploymentItem, ISelectableTreeItem<DirectoryItem>
    {
        private ObservableCollection<DirectoryItem> _items;

        public string LdapPath { get; set; }

        public string DnsName { get; set; }

        public DirectoryItemType Type { get; set; }

        public ObservableCollection<DirectoryItem> Items
        {
            get { return _items; }
                
            set
            {
                // Raising Items tells bindings that the whole collection was replaced. Adds and
                // removes inside it are reported by ObservableCollection itself.
                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        public bool IsLoadOnDemand { get; internal set; }

        public bool IsWorkgroup { get; internal set; }

        /// <summary>
        /// Nullable, so the selection can hold a third state besides true and false.
        /// </summary>
        public bool? IsSelected { get; set; }

        public Action SelectionChangedAction { get; internal set; }
    }
}
