/*
 * Shared reply for starting and ending scans, where AptScanId carries the scan identifier. The
 * provider's retrying end-scan loop stops once ReturnCode is Success or AptNoStartedScanFound.
 */
using Newtonsoft.Json;

using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class StartAndFinalizeScanResponse
    {
        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("apt_scan_id")]
        public string AptScanId { get; set; }
    }
}
