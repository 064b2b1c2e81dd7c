/*
 * Carries the registration result, where the key may come back singly or as a list; Key picks one
 * value for callers.
 */
using Newtonsoft.Json;
using System.Linq;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class RegisterWithResponse
    {
        [JsonProperty("api_keys")]
        public string[] ApiKeys { get; set; }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("return_code")]
        public int ReturnCode { get; set; }

        /// <summary>
        /// Prefers api_key unless it is blank, then the first of api_keys, then an empty string.
        /// With ApiKey "  " and ApiKeys ["k1","k2"] it returns "k1"; an empty array yields null.
        /// JsonIgnore keeps it out of serialized output.
        /// </summary>
        [JsonIgnore]
        public string Key
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ApiKey))
                    return ApiKey;

                else if (ApiKeys != null)
                    return ApiKeys.FirstOrDefault();

                else
                    return string.Empty;
            }
        }
    }
}
