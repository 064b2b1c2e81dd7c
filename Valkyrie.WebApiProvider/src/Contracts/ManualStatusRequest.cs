/*
 * Requests the state of one manual analysis, sending manual_analysis_id and api_key, both set once
 * by the constructor.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class ManualStatusRequest : RequestBase
    {
        public ManualStatusRequest(string analysisId, string apiKey)
        {
            ManualAnalysisId = analysisId;
            ApiKey = apiKey;
        }

        [JsonProperty("manual_analysis_id")]
        public string ManualAnalysisId { get; private set; }
    }
}
