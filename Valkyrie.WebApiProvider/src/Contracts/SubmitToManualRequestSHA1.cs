/*
 * Asks for manual analysis by hash and path alone, without uploading the file; the provider posts
 * its serialized properties as ordinary form fields.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class SubmitToManualRequestSHA1 : RequestBase
    {
        [JsonProperty("sha1")]
        public string SHA1 { get; set; }
        [JsonProperty("file_path")]
        public string FilePath { get; set; }
        [JsonProperty("priority")]
        public int Priority { get; set; }
        [JsonProperty("submit_token")]
        public string SubmitToken { get; set; }
    }
}
