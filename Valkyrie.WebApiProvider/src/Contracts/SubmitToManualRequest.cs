/*
 * Manual submission payload. It declares its own api_key instead of deriving from RequestBase, and
 * Priority stays 0 unless it is set.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class SubmitToManualRequest
    {
        [JsonProperty("api_key")]
        public string ApiKey { get; set; }

        [JsonProperty("submit_token")]
        public string SubmitToken { get; set; }

        [JsonProperty("file_path")]
        public string FilePath { get; set; }

        [JsonProperty("priority")]
        public int Priority { get; set; }
    }
}
