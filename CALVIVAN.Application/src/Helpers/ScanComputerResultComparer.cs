using System;
using System.Collections.Generic;
using CALVIVAN.Application.Models.Apt;

namespace CALVIVAN.Application.Helpers
{
    /// <summary>
    /// Computers with malware first, then those with unknown files, then the rest; by name within
    /// each group.
    /// </summary>
    public class ScanComputerResultComparer : IComparer<IFatScanComputerResult>
    {
        public int Compare(IFatScanComputerResult x, IFatScanComputerResult y)
        {
            var result = Rank(x).CompareTo(Rank(y));
            return result != 0 ? result : StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
        }

        private static int Rank(IFatScanComputerResult result)
        {
            return result.MalwareFilesCount > 0 ? 0 : result.UnknownFilesCount > 0 ? 1 : 2;
        }
    }
}
