/*
 * Shared result shape holding the service's return code and messages, plus a slot for an
 * Exception.
 */
using System;
using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class ValkyrieResponse
    {
        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Newtonsoft.Json matches it by the name Error.
        /// </summary>
        public Exception Error { get; set; }
    }
}
