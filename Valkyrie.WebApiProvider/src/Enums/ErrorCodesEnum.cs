/*
 * Lists the return codes the service reports, grouped by hundreds. 1xx covers tokens, keys, files
 * and metadata in a request, 2xx covers analysis and component outcomes, and 3xx covers licensing.
 * 400, 404 and 500 match the HTTP status codes with the same phrases. The Description attributes
 * give display text that can be read through System.ComponentModel reflection.
 */
using System.ComponentModel;

namespace Valkyrie.WebApiProvider.Enums
{
    public enum ErrorCodesEnum
    {
        /// <summary>
        /// None is -1 rather than 0, so default(ErrorCodesEnum) and any omitted return_code read as
        /// Success.
        /// </summary>
        [Description("None")] None = -1,

        [Description("Success")] Success = 0,

        /// <summary>
        /// Responses deserialize return_code from a number into this enum, so each numeric value
        /// must match the number the service sends; token codes run from 101 to 104.
        /// </summary>
        [Description("Analysis Token Expired")] AnalysisTokenExpired = 101,

        [Description("Analysis Token Already Used")] AnalysisTokenAlreadyUsed = 102,

        [Description("Invalid Analysis Token")] InvalidAnalysisToken = 103,

        [Description("Analysis Token Missing")] AnalysisTokenMissing = 104,

        [Description("Client Id Missing")] ClientIdMissing = 105,

        [Description("File Missing")] FileMissing = 106,

        [Description("Invalid Request Type")] InvalidRequestType = 107,

        [Description("Manual Analysis Not Found")] ManualAnalysisNotFound = 108,

        [Description("API Key is invalid")] InvalidApiKey = 109,

        [Description("Invalid file type")] InvalidFileType = 110,

        [Description("Timeout extracting archive file")] TimeoutExtractingArchiveFile = 111,

        [Description("No exe in archive file")] NoExeInArchiveFile = 112,

        [Description("FILE NOT UPLOADED BEFORE")] FileNotUploadedBefore = 113,

        [Description("INVALID SHA1")] InvalidSha1 = 114,

        /// <summary>
        /// InvalidNumericValue and AptNoStartedScanFound carry no Description attribute, unlike
        /// their neighbours.
        /// </summary>
        InvalidNumericValue = 115,

        AptNoStartedScanFound = 116,

        [Description("MANUAL ANALYSIS LIMIT REACHED")] ManualAnalysisLimitReached = 117,

        [Description("UNDEFINED MANUAL ANALYSIS LIMIT")] UNDEFINED_MANUAL_ANALYSIS_LIMIT = 118,

        [Description("MASTER USER NOT FOUND")] MASTER_USER_NOT_FOUND = 119,

        [Description("INVALID_USER_FOR_MANUAL_ANALYSIS")] INVALID_USER_FOR_MANUAL_ANALYSIS = 120,

        /// <summary>
        /// Metadata codes jump to 131 after 120, leaving 121 to 130 unassigned.
        /// </summary>
        [Description("MANUAL ANALYSIS LIMIT REACHED")] MetadataTokenMissing = 131,

        [Description("METADATA TOKEN ALREADY USED")] MetadataTokenAlreadyUsed = 132,

        [Description("INVALID METADATA TYPE")] InvalidMetadataType = 133,

        [Description("INVALID METADATA TOKEN PARAMETER")] InvalidMetadataTokenParameter = 134,

        [Description("METADATA TOKEN EXPIRED")] MetadataTokenExpired = 135,

        [Description("METADATA FILE MISSING")] MetadataFileMissing = 136,

        [Description("METADATA FILE IS INVALID")] MetadataFileIsInvalid = 137,

        /// <summary>
        /// Analysis and component outcome codes run from 201 to 207.
        /// </summary>
        [Description("Component Response Timeout")] ComponentResponseTimeout = 201,

        [Description("MANUAL VERDICT NOT GIVEN")] ManualVerdictNotGiven = 202,

        [Description("ALREADY_OBJECTED")] AlreadyObjected = 203,

        [Description("ANALYSIS NOT FINISHED")] AnalysisNotFinished = 204,

        [Description("ANALYSIS NOT FOUND")] AnalysisNotFound = 205,

        [Description("ANALYSIS FAILED")] AnalysisFailed = 206,

        [Description("COMPONENT ERROR OCCURRED")] ComponentErrorOccurred = 207,

        /// <summary>
        /// License codes run from 301 to 314 and cover API keys, endpoints and the CAM license
        /// server.
        /// </summary>
        [Description("LICENSE ALREADY ASSOCIATED TO ANOTHER API KEY")] LicenseAlreadyAssociatedToAnotherApiKey = 301,

        [Description("INVALID LICENSE ID")] InvalidLicenseId = 302,

        [Description("ENDPOINT ID MISSING")] EndpointIdMissing = 303,

        [Description("LICENSE EXPIRED")] LicenseExpired = 304,

        [Description("NO ACTIVE LICENSE FOUND")] NoActiveLicenseFound = 305,

        [Description("CANNOT CONNECT TO CAM LICENSE SERVER")] CannotConnectToCamLicenseServer = 306,

        [Description("INVALID CAM CREDENTIALS")] InvalidCamCredentials = 307,

        [Description("ALL LICENSES ARE ALREADY CONNECTED TO ANOTHER API KEY")] AllLicensesAreAlreadyConnectedToAnotherApiKey = 308,

        [Description("API KEY ALREADY HAS VALID LICENSE")] ApiKeyAlreadyHasValidLicense = 309,

        [Description("CAM LICENSE REQUIRED")] CamLicenseRequired = 310,

        [Description("ENDPOINT LIMIT REACHED")] EndpointLimitReached = 311,

        [Description("NO VALID LICENSE FOUND")] NoValidLicenseFound = 312,

        /// <summary>
        /// The condition is stated by the description rather than the name: a non-Enterprise
        /// license cannot obtain a file verdict.
        /// </summary>
        [Description("License limitation: upgrade to Enterprise to obtain file verdict")] NonEnterprise = 313,

        [Description("UNEXPECTED RESPONSE RETURNED FROM CAM")] UNEXPECTED_RESPONSE_RETURNED_FROM_CAM = 314,

        /// <summary>
        /// These three reuse HTTP status numbers together with their standard reason phrases.
        /// </summary>
        [Description("Bad Request")] BadRequest = 400,

        [Description("Page Not Found")] PageNotFound = 404,

        [Description("Internal Server Error")] InternalServerError = 500,
    }
}
