/*
 * Carries an API key and scan id fixed at construction, plus a settable DetailedLink that
 * ScanOperationsManager fills in from both.
 */
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Represents Valkyrie operation details.
    /// </summary>
    public class ValkyrieOperationInfo : IValkyrieOperationInfo
    {
        public ValkyrieOperationInfo(string apiKey, string scanId)
        {
            ApiKey = apiKey;
            ScanId = scanId;
        }

        public string ApiKey { get; }

        public string ScanId { get; }

        public string DetailedLink { get; set; }
    }
}
