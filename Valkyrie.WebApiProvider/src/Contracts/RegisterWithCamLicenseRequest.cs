/*
 * Request body for registering with a license identifier; its api_key field is one of the keys the
 * provider masks in trace output.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class RegisterWithCamLicenseRequest
    {
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }

        [JsonProperty("license_id")]
        public string LicenseId { get; set; }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
