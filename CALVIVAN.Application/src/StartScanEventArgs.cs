using System;

namespace CALVIVAN.Application
{
    /// <summary>
    /// Raised by StartScanView when the wizard finishes; IsQuickScan chooses a quick or a full scan.
    /// </summary>
    public class StartScanEventArgs : EventArgs
    {
        public bool IsQuickScan { get; set; }
    }
}
