/*
 * Reports the paths where a hash was seen during a scan; FilePaths goes out as one form field
 * containing the array's JSON text.
 */
using Valkyrie.WebApiProvider.Contracts;

using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider
{
    public class FatSubmitFilePathsRequest : RequestBase
    {
        [JsonProperty("scan_id")]
        public string ScanId { get; set; }
        [JsonProperty("sha1")]
        public string Sha1 { get; set; }
        [JsonProperty("file_paths")] public FilePath[] FilePaths { get; set; }
    }
}
