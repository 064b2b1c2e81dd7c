/*
 * Adds analysis_id to the return code, messages and Error inherited from ValkyrieResponse.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class SubmitToAutomaticResponse : ValkyrieResponse
    {
        [JsonProperty("analysis_id")]
        public string AnalysisId { get; set; }
    }
}
