/*
 * Pairs a machine name with a file path under snake_case JSON keys.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class FilePath
    {
        [JsonProperty("machine_name")]
        public string MachineName { get; set; }
        [JsonProperty("file_path")]
        public string Path { get; set; }
    }
}
