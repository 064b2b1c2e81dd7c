/*
 * Holds the service's basic verdict for one file. Newtonsoft.Json fills it from snake_case keys,
 * and callers read it through the getters of IBasicInfoResponse. The nullable dates and
 * probability stay null when the payload omits them. The bools and enums fall back to false and to
 * their zero member.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class BasicInfoResponse : IBasicInfoResponse
    {
        [JsonProperty("first_analysis_date")]
        public DateTime? FirstAnalysisDate { get; set; }

        [JsonProperty("last_analysis_date")]
        public DateTime? LastAnalysisDate { get; set; }

        [JsonProperty("malware_probability")]
        public float? MalwareProbability { get; set; }

        [JsonProperty("presence")]
        public bool Presence { get; set; }

        [JsonProperty("upload")]
        public bool Upload { get; set; }

        /// <summary>
        /// An omitted return_code leaves 0, which is ErrorCodesEnum.Success, not None (-1).
        /// </summary>
        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("submit_token")]
        public string SubmitToken { get; set; }

        /// <summary>
        /// An omitted verdict reads as Undetected (0), because Clean is -1.
        /// </summary>
        [JsonProperty("verdict")]
        public ValkyrieVerdict Verdict { get; set; }

        [JsonProperty("verdict_source")]
        public string VerdictSource { get; set; }

        [JsonProperty("white_listed")]
        public bool IsWhiteListed { get; set; }

        [JsonProperty("category_ids")]
        public FileCategories[] CategoryIds { get; set; }

        /// <summary>
        /// Permissions arrive as a flat string-to-string map; an absent key leaves it null.
        /// </summary>
        [JsonProperty("filesystem_permissions")]
        public Dictionary<string, string> FilesystemPermissions { get; set; }
    }
}
