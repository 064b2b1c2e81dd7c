/*
 * Metadata and cloud verdict for one flagged file. Timestamps, attributes, descriptive strings,
 * signer, size and SHA-1 are settable. The formatted size, the SizeSorting string and the IsClean,
 * IsMalware and IsUnknown flags are read-only.
 */
using APTAT.Core.Descent.Apt;
using System;

namespace CALVIVAN.Application.Models
{
    public interface IBadFileItem
    {
        DateTime Accessed { get; set; }

        string Attributes { get; set; }

        CloudVerdict Cloud { get; set; }

        string Copyright { get; set; }

        DateTime Created { get; set; }

        string Description { get; set; }

        string FileSizeFormatted { get; }

        bool IsClean { get; }

        bool IsMalware { get; }

        bool IsUnknown { get; }

        DateTime Modified { get; set; }

        string Name { get; set; }

        string Path { get; set; }

        string Product { get; set; }

        string Sha1 { get; set; }

        string Signer { get; set; }

        long Size { get; set; }

        string SizeSorting { get; }

        string Version { get; set; }
    }
}
