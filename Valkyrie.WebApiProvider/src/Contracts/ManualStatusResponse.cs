/*
 * Reports the progress, verdict and result details of a manual analysis, identified by
 * manual_analysis_id.
 */
using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class ManualStatusResponse
    {
        [JsonProperty("analysis_detail")]
        public string AnalysisDetail { get; set; }

        [JsonProperty("analysis_result_attachment_link")]
        public string AnalysisResultAttachmentLink { get; set; }

        /// <summary>
        /// An omitted status leaves 0, which matches no AnalysisStatusEnum member because those
        /// start at 1.
        /// </summary>
        [JsonProperty("analysis_status")]
        public AnalysisStatusEnum AnalysisStatus { get; set; }

        [JsonProperty("analysis_verdict")]
        public ValkyrieVerdict AnalysisVerdict { get; set; }

        [JsonProperty("manual_analysis_id")]
        public string ManualAnalysisId { get; set; }

        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        /// <summary>
        /// Has no JsonProperty, so it binds by its own lowercase name.
        /// </summary>
        public string sha1 { get; set; }
    }
}
