namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// The folders chosen for a custom scan of this computer.
    /// </summary>
    public class CustomScanOptions
    {
        public CustomScanOptions(FolderItem[] folderItems, bool scanCriticalAreas)
        {
            FolderItems = folderItems;
            ScanCriticalAreas = scanCriticalAreas;
        }

        public FolderItem[] FolderItems { get; }

        public bool ScanCriticalAreas { get; }
    }
}
