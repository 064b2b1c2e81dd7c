/*
 * Verdicts run Clean -1, Undetected 0, Malware 1, FirstSeen 2 and PotentiallyUnwantedApplication
 * 3, so an unset verdict reads as Undetected.
 */
using System.ComponentModel;

namespace Valkyrie.WebApiProvider.Enums
{
    public enum ValkyrieVerdict
    {
        Clean = -1,

        [Description("No Threat Found")]
        Undetected,

        Malware,

        [Description("Pending")]
        FirstSeen,

        [Description("Potentially Unwanted Application")]
        PotentiallyUnwantedApplication
    }
}
