/*
 * Holds the details of one flagged file and classifies it by its cloud verdict. It also turns the
 * byte size into two strings: a readable size for display, and a sort key that orders sizes first
 * by unit and then by scaled value.
 */
using System;
using APTAT.Core.Descent.Apt;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    public class BadFileItem : IBadFileItem
    {
        /// <summary>
        /// True for both unknown-zone verdicts, whether the zone verdict was clean or gave no
        /// verdict.
        /// </summary>
        public virtual bool IsUnknown => Cloud == CloudVerdict.Clean_Zone_Unknown ||
                                 Cloud == CloudVerdict.NoVerdict_Zone_Unknown;
        public virtual bool IsMalware => Cloud == CloudVerdict.Black_Zone_Malware;

        public virtual bool IsClean => Cloud == CloudVerdict.Clean;

        #region IBadFileItem

        public string Name { get; set; }

        public string Path { get; set; }

        public long Size { get; set; }

        public string Attributes { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public DateTime Accessed { get; set; }

        public string Sha1 { get; set; }

        public string Signer { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public string Copyright { get; set; }

        public string Product { get; set; }

        #endregion

        public string FileSizeFormatted => SizeToString(Size);

        public string SizeSorting => SizeToSorting(Size);

        /// <summary>
        /// Builds a sort key whose letter gives the unit step, so larger units sort after smaller
        /// ones. Integer division drops fractions: 3,000,000 becomes 2929 and then 2, which gives
        /// "C0.002".
        /// </summary>
        private static string SizeToSorting(long len)
        {
            string[] sizePrefixes = { "A", "B", "C", "D" };
            int order = 0;
            // Stops at the last prefix, so sizes of 1024 GB or more stay under "D" and are never
            // divided further.
            while (len >= 1024 && order + 1 < sizePrefixes.Length)
            {
                order++;
                len = len / 1024;
            }

            // Within a prefix the scaled value is below 1024, so it prints as 0.000 to 1.023 and
            // the keys have equal length.
            return $"{sizePrefixes[order]}{(((double)len / 1000)):0.000}";
        }

        /// <summary>
        /// Divides as a double, so fractions are kept: 1536 gives 1.5 and then "1.5 KB". Sizes stop
        /// scaling at GB.
        /// </summary>
        private static string SizeToString(long len)
        {
            string[] sizePrefixes = { "B", "KB", "MB", "GB" };
            int order = 0;
            double size = len;
            while (size >= 1024 && order + 1 < sizePrefixes.Length)
            {
                order++;
                size = size/1024;
            }

            // The "0.##" format drops trailing zeros, so 1024 prints as "1 KB" and 1100 prints as
            // "1.07 KB".
            return string.Format("{0:0.##} {1}", size, sizePrefixes[order]);
        }
        public CloudVerdict Cloud { get; set; }
    }
}
