/*
 * Request body for registering with a username and password; the provider masks the password and
 * api_key fields as *** when it traces the outgoing form values.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class RegisterWithCamCredentials
    {
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
