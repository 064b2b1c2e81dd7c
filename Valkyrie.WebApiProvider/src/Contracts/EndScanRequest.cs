/*
 * Holds the fields that end a scan, fixed at construction; Newtonsoft still serializes the
 * getter-only properties under their JsonProperty names when the provider turns them into form
 * fields.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class EndScanRequest
    {
        public EndScanRequest(string apiKey, int machineCount, string aptScanId)
        {
            MachineCount = machineCount;
            ApiKey = apiKey;
            AptScanId = aptScanId;
        }

        [JsonProperty("machine_count")]
        public int MachineCount { get; }
        [JsonProperty("api_key")]
        public string ApiKey { get; }
        [JsonProperty("apt_scan_id")]
        public string AptScanId { get; }
    }
}
