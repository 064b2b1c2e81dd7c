/*
 * Lists drives and folders: each call takes a userState object, and its result arrives through the
 * matching Completed event with GetFoldersEventArgs.
 */
using CALVIVAN.Application.Models;
using System;

namespace CALVIVAN.Application.Services
{
    public interface IFileBrowserService
    {
        #region EVENTS
        event EventHandler<GetFoldersEventArgs> GetAvailableDrivesCompleted;
		event EventHandler<GetFoldersEventArgs> GetFoldersCompleted;
        #endregion

        #region SERIVCE MEMBERS
        void GetAvailableDrives(object userState);
        void GetFolders(FolderItem folderItem, object userState);
		#endregion
}
}
