/*
 * Describes the JSON reply of the analysis-result check, which the provider's CheckAnalysisResult
 * call produces. Newtonsoft maps each snake_case key named in a JsonProperty attribute onto its
 * property. Keys missing from the reply leave the nullable dates, probability and count as null.
 */
using Valkyrie.WebApiProvider.Enums;

using Newtonsoft.Json;

using System;


namespace Valkyrie.WebApiProvider.Contracts
{
    public class CheckAnalysisResultResponse
    {
        [JsonProperty("additional_file_info")]
        public AdditionalFileInfo AdditionalFileInfo { get; set; }

        [JsonProperty("basic_file_info")]
        public BasicFileInfo BasicFileInfo { get; set; }
        [JsonProperty("behavioral_info")]
        public BehavioralInfo BehavioralInfo { get; set; }

        [JsonProperty("component_analysis_results")]
        public ComponentAnalysisResults ComponentAnalysisResults { get; set; }

        [JsonProperty("first_analysis_date")]
        public DateTime? FirstAnalysisDate { get; set; }

        [JsonProperty("last_analysis_date")]
        public DateTime? LastAnalysisDate { get; set; }

        [JsonProperty("malware_probability")]
        public float? MalwareProbability { get; set; }

        [JsonProperty("number_of_seen_before")]
        public int? NumberOfSeenBefore { get; set; }

        /// <summary>
        /// This property is not nullable, so a reply without return_code leaves the enum at its
        /// zero value. White_listed works the same way and defaults to false.
        /// </summary>
        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("verdict")]
        public ValkyrieVerdict Verdict { get; set; }
        [JsonProperty("verdict_source")]
        public string VerdictSource { get; set; }

        [JsonProperty("white_listed")]
        public bool IsWhiteListed { get; set; }

        [JsonProperty("category_ids")]
        public FileCategories[] CategoryIds { get; set; }

        public override string ToString()
        {
            // The hash printed here comes from the nested basic info, not from the top-level sha1
            // field; when basic info is null the hash prints as empty.
            return $"SHA1: {BasicFileInfo?.SHA1} Verdict: {Verdict}";
        }

    }
}
