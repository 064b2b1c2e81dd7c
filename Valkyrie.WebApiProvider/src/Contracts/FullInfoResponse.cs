/*
 * Models the detailed report for one file. Its top-level verdict fields repeat those of
 * BasicInfoResponse, while nested objects carry PE data, hashes, behaviour lists and per-component
 * results. Newtonsoft.Json fills it from the service's JSON. Properties with JsonProperty map to
 * the listed keys, and the rest bind by their own name, which is why several keep lowercase
 * snake_case names. Nothing here validates or links the parts, so a nested object is null when its
 * key is absent.
 */
using System;
using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class FullInfoResponse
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

        /// <summary>
        /// Non-nullable here, unlike in BasicInfoResponse, so an absent probability reads as 0
        /// rather than null.
        /// </summary>
        [JsonProperty("malware_probability")]
        public float MalwareProbability { get; set; }

        [JsonProperty("number_of_seen_before")]
        public int NumberOfSeenBefore { get; set; }

        [JsonProperty("presense")]
        public bool Presence { get; set; }

        [JsonProperty("upload")]
        public bool Upload { get; set; }

        /// <summary>
        /// Plain int rather than ErrorCodesEnum; compare through a cast, e.g.
        /// (ErrorCodesEnum)ReturnCode == ErrorCodesEnum.FileMissing when the value is 106.
        /// </summary>
        [JsonProperty("return_code")]
        public int ReturnCode { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("submit_token")]
        public string SubmitToken { get; set; }

        [JsonProperty("verdict")]
        public ValkyrieVerdict Verdict { get; set; }

        [JsonProperty("verdict_source")]
        public string VerdictSource { get; set; }

        [JsonProperty("white_listed")]
        public bool WhiteListed { get; set; }

        [JsonProperty("category_ids")]
        public FileCategories[] CategoryIds { get; set; }

        /// <summary>
        /// Has no JsonProperty, so this and file_path bind to the file_name and file_path keys by
        /// property name.
        /// </summary>
        public string file_name { get; set; }

        public string file_path { get; set; }
    }

    public class AdditionalFileInfo
    {
        /// <summary>
        /// Kept as a string, not a DateTime.
        /// </summary>
        public string compilation_time_stamp { get; set; }

        [JsonProperty("entry_point")]
        public string EntryPoint { get; set; }

        /// <summary>
        /// Nullable, so a missing count stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("number_of_sections")]
        public int? NumberOfSections { get; set; }

        /// <summary>
        /// Each entry pairs one name with its list of imports.
        /// </summary>
        [JsonProperty("pe_imports")]
        public PEImports[] PEImports { get; set; }

        public string[] pe_resources { get; set; }

        /// <summary>
        /// Jagged array: each inner string array is one row as the service sends it.
        /// </summary>
        public string[][] pe_sections { get; set; }

        public string target_machine { get; set; }
    }

    public class PEImports
    {
        [JsonProperty("imports")]
        public string[] Imports { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class BasicFileInfo
    {
        [JsonProperty("file_size")]
        public int FileSize { get; set; }

        [JsonProperty("file_type")]
        public string FileType { get; set; }

        [JsonProperty("magic_literal")]
        public string MagicLiteral { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("sha256")]
        public string SHA256 { get; set; }
    }

    /// <summary>
    /// Every property binds by its own name, for example the key CreateFile, and holds a list of
    /// strings under that key.
    /// </summary>
    public class BehavioralInfo
    {
        public string[] CreateFile { get; set; }
        public string[] CreateMutex { get; set; }
        public string[] CreateRegisteryKey { get; set; }
        public string[] LoadLibrary { get; set; }
        public string[] LowerChar { get; set; }
        public string[] OpenRegisteryKey { get; set; }
        public string[] QueryFilePath { get; set; }
        public string[] QueryProcessAddress { get; set; }
        public string[] ReadRegisteryKey { get; set; }
        public string[] ipAddresses { get; set; }
    }

    public class ComponentAnalysisResults
    {
        /// <summary>
        /// This key is deserialized through ObjectToArrayConverter&lt;Anomalies&gt; instead of the
        /// default array handling.
        /// </summary>
        [JsonConverter(typeof(Helpers.ObjectToArrayConverter<Anomalies>))]
        public Anomalies[] anomalies { get; set; }

        public Camas camas { get; set; }

        /// <summary>
        /// end_date parses into a nullable DateTime, while start_date further down stays a string.
        /// </summary>
        public DateTime? end_date { get; set; }

        public Fs fs { get; set; }

        public string md5 { get; set; }

        public Ml ml { get; set; }

        public int return_code { get; set; }

        public string session { get; set; }

        public string sha1 { get; set; }

        public string start_date { get; set; }
    }

    /// <summary>
    /// The int members bind to keys of the same spelling; the object[] members accept JSON values
    /// without giving them a type.
    /// </summary>
    public class Anomalies
    {
        public object[] Antidebugcalls { get; set; }

        public int Antivmpresent { get; set; }

        public int Basedonthesectionsentropycheckfileispossiblypacked { get; set; }

        public int Enrtypointisoutsidethe1stcodesectionBinaryispossiblypacked { get; set; }

        public int HeaderChecksumiszero { get; set; }

        public int IllegalsizeofoptionalHeader { get; set; }

        public int Nonasciioremptysectionnamesdetected { get; set; }

        public int OptionalHeaderLoaderFlagsfieldisvaluedillegal { get; set; }

        public int OptionalHeaderNumberOfRvaAndSizesfieldisvaluedillegal { get; set; }

        public object[] Packerdetectiononsignaturedatabase { get; set; }

        public object[] Suspicousapicalls { get; set; }

        public int TLScallbackfunctionsarraydetected { get; set; }

        public int TheSizeOfRawdataisvaluedillegalBinarymightcrashyourdisassemblerdebugger { get; set; }

        public int Timestampvaluesuspicious { get; set; }
    }

    /// <summary>
    /// Camas, Fs and Ml share probability, return code, SHA1 and verdict fields; verdict here is an
    /// int, not ValkyrieVerdict.
    /// </summary>
    public class Camas
    {
        public string detailed_log { get; set; }

        public string log { get; set; }

        public float malware_probability { get; set; }

        public int return_code { get; set; }

        public int score { get; set; }

        public string sha1 { get; set; }

        public float undetected_probability { get; set; }

        public int verdict { get; set; }
    }

    /// <summary>
    /// Has the same shape as Ml plus verdict_source.
    /// </summary>
    public class Fs
    {
        public float malware_probability { get; set; }

        public int return_code { get; set; }

        public string sha1 { get; set; }

        public float undetected_probability { get; set; }

        public int verdict { get; set; }

        public string verdict_source { get; set; }
    }

    public class Ml
    {
        public float malware_probability { get; set; }

        public int return_code { get; set; }

        public string sha1 { get; set; }

        public float undetected_probability { get; set; }

        public int verdict { get; set; }
    }
}
