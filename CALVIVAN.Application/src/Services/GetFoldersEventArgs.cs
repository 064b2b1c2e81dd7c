using System;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Result of a drive or folder listing; Parent is null for the list of drives.
    /// </summary>
    public class GetFoldersEventArgs : DomainEventArgs
    {
        public FolderItem Parent { get; private set; }
        public FolderItem[] Items { get; private set; }

        public GetFoldersEventArgs(FolderItem parent, FolderItem[] items, object userState, Exception error = null)
        {
            Parent = parent;
            Items = items;
            UserState = userState;
            Exception = error;
        }
    }
}
