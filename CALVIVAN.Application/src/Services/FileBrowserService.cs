/*
 * Lists fixed, ready drives and the readable subfolders of a folder on a thread-pool task, and
 * reports each result through one of two events. Run captures the caller's SynchronizationContext
 * before the task starts. It then runs the listing, wraps the items or the caught exception in
 * GetFoldersEventArgs, and posts the event to that context, or raises it on the worker thread when
 * there was none. Calls run independently; nothing cancels or orders them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Lists the fixed drives and the folders of this computer on a worker thread. The completion
    /// events are raised on the caller's synchronization context (the UI thread) when there is one.
    /// </summary>
    public class FileBrowserService : IFileBrowserService
    {
        public event EventHandler<GetFoldersEventArgs> GetAvailableDrivesCompleted;
        public event EventHandler<GetFoldersEventArgs> GetFoldersCompleted;

        public void GetAvailableDrives(object userState)
        {
            // Drives that report not ready are left out; drive items are marked as not folders,
            // which GetFolders uses to add the separator.
            Run(() => DriveInfo.GetDrives()
                    .Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                    .Select(d => new FolderItem(d.RootDirectory.FullName, false))
                    .ToArray(),
                null, userState, true);
        }

        public void GetFolders(FolderItem folderItem, object userState)
        {
            Run(() =>
                {
                    // A drive's FullName has no trailing separator ("C:"), which would mean the
                    // current folder of that drive.
                    var path = folderItem.IsFolder
                        ? folderItem.FullName
                        : folderItem.FullName.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                    // Default EnumerationOptions skip entries that cannot be accessed, as well as
                    // hidden or system folders. Children start selected only when the parent's
                    // IsSelected is exactly true, so an undecided parent gives unselected
                    // children.
                    return new DirectoryInfo(path).EnumerateDirectories("*", new EnumerationOptions())
                        .Where(IsReadable)
                        .OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                        .Select(d => new FolderItem(d.FullName, true)
                        {
                            Parent = folderItem,
                            IsSelected = folderItem.IsSelected == true
                        })
                        .ToArray();
                },
                folderItem, userState, false);
        }

        /// <summary>
        /// Treats a folder as readable when its first entry can be read, an empty folder included;
        /// any exception while opening or reading counts as unreadable.
        /// </summary>
        private static bool IsReadable(DirectoryInfo directory)
        {
            try
            {
                using (var entries = directory.EnumerateFileSystemInfos().GetEnumerator())
                    entries.MoveNext();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Run(Func<FolderItem[]> list, FolderItem parent, object userState, bool drives)
        {
            // Read on the calling thread, since inside the task the current context would not be
            // the caller's.
            var context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                FolderItem[] items = null;
                Exception error = null;
                try
                {
                    items = list();
                }
                catch (Exception e)
                {
                    error = e;
                }

                var args = new GetFoldersEventArgs(parent, items, userState, error);
                // The drives flag picks which event to raise; handlers are read when the callback
                // runs.
                SendOrPostCallback raise = _ =>
                    (drives ? GetAvailableDrivesCompleted : GetFoldersCompleted)?.Invoke(this, args);
                // Post queues the event without waiting, so the task ends independently of the
                // handlers.
                if (context != null)
                    context.Post(raise, null);
                else
                    raise(null);
            });
        }
    }
}
