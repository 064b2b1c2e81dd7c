/*
 * Holds the api_key field that derived request payloads serialize alongside their own fields.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class RequestBase
    {
        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
