/*
 * Builds the payload that identifies one file by SHA1, endpoint and scan ID. It is serialized with
 * snake_case keys alongside the inherited api_key.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class InfoRequest : RequestBase
    {
        /// <summary>
        /// path comes last in the argument list but maps to file_path; all five arguments are
        /// strings, so swapping two of them still compiles.
        /// </summary>
        public InfoRequest(string sha1, string endpointId, string aptScanId, string apiKey, string path)
        {
            SHA1 = sha1;
            EndpointId = endpointId;
            FilePath = path;
            AptScanId = aptScanId;
            ApiKey = apiKey;
        }

        [JsonProperty("sha1")]
        public string SHA1 { get; }

        [JsonProperty("endpoint_id")]
        public string EndpointId { get; }

        [JsonProperty("file_path")]
        public string FilePath { get; }

        [JsonProperty("apt_scan_id")]
        public string AptScanId { get; }
    }
}
