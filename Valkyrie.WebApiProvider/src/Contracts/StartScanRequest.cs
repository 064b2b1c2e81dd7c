using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// Does not derive from RequestBase, so it declares its own "api_key" property.
    /// </summary>
    public class StartScanRequest
    {
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="apiKey">API key sent with the request</param>
        public StartScanRequest(string apiKey)
        {
            ApiKey = apiKey;
        }

        #region Request Fields

        /// <summary>
        /// API key sent with the request.
        /// </summary>
        [JsonProperty("api_key")]
        public string ApiKey { get; private set; }

        #endregion
    }
}
