using System;
using System.IO;
using System.Threading;
using Valkyrie.WebApiProvider.Contracts;

namespace Valkyrie.WebApiProvider
{
    /// <summary>
    /// Client for the file-analysis web API. Every call takes a request contract carrying the API
    /// key and returns the matching response type.
    /// </summary>
    public interface IValkyrieWebApiProvider
    {
        /// <summary>
        /// Receives the analysis result.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        CheckAnalysisResultResponse CheckAnalysisResult(CheckAnalysisResultRequest request);

        /// <summary>
        /// Ends the scan using the specified request with error handling
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        StartAndFinalizeScanResponse EndScanWithErrorHandling(EndScanRequest request);

        /// <summary>
        /// Ends the scan using the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        StartAndFinalizeScanResponse EndScan(EndScanRequest request);

        /// <summary>
        /// Gets base address
        /// </summary>
        /// <returns></returns>
        Uri GetBaseUri();

        /// <summary>
        /// Gets basic information
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        IBasicInfoResponse GetBasicInfo(InfoRequest request);

        /// <summary>
        /// Gets full information
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        FullInfoResponse GetFullInfo(InfoRequest request);
        
        /// <summary>
        /// Checks the status of a manual analysis
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        ManualStatusResponse ManualStatus(ManualStatusRequest request);

        /// <summary>
        /// Registers with the API Key and CAM credentials
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>API response with API key(s) and result message</returns>
        RegisterWithResponse RegisterWithCamCredentials(RegisterWithCamCredentials request);

        /// <summary>
        /// Registers with the API Key and CAM License
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>API response with API key and result message</returns>
        RegisterWithResponse RegisterWithCamLicense(RegisterWithCamLicenseRequest request);

        /// <summary>
        /// Registers with the API Key and machine identifier
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>API response with API key and result message</returns>
        RegisterWithResponse RegisterWithMachineId(RegisterWithMachineIdRequest request);

        /// <summary>
        /// Sets Base Address manually
        /// </summary>
        /// <param name="uri">The URI.</param>
        void SetBaseUri(Uri uri);

        /// <summary>
        /// Starts the scan using the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        StartAndFinalizeScanResponse StartScan(StartScanRequest request);

        /// <summary>
        /// Submits to automatic analysis.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="fileStream">The file stream.</param>
        /// <param name="token">The token.</param>
        /// <param name="originalFilePath">The original file path.</param>
        /// <returns></returns>
        SubmitToAutomaticResponse SubmitToAutomaticAnalysis(SubmitToAutomaticRequest request, FileStream fileStream, CancellationToken token, string originalFilePath);

        /// <summary>
        /// Submits file for he manual analysis.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        SubmitToManualResponse SubmitToManualAnalysis(SubmitToManualRequest request, string filePath, CancellationToken token);

        /// <summary>
        /// Submits file for he manual analysis without uploading the file.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        SubmitToManualResponse SubmitToManualAnalysisWithoutUpload(SubmitToManualRequestSHA1 request);

        /// <summary>
        /// Submits a set of file paths
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Api status response</returns>
        ValkyrieResponse FatSubmitFiles(FatSubmitFilePathsRequest request);

        /// <summary>
        /// Submits user E-Mail address for subscription
        /// </summary>
        /// <param name="request">Request model with API Key and E-Mail address</param>
        /// <returns>Api status response</returns>
        ValkyrieResponse SubmitEmail(SubscribeEmailRequest request);

        /// <summary>
        /// Gets empty basic info response
        /// </summary>
        /// <returns></returns>
        IBasicInfoResponse GetBasicInfoEmpty();
    }
}
