/*
 * Serializes to analysis_id plus the inherited api_key, both fixed by the constructor; the
 * analysis ID is the first argument.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class CheckAnalysisResultRequest : RequestBase
    {
        public CheckAnalysisResultRequest(string analysisId, string apiKey)
        {
            ApiKey = apiKey;
            AnalysisId = analysisId;
        }

        [JsonProperty("analysis_id")]
        public string AnalysisId { get; }
    }
}
