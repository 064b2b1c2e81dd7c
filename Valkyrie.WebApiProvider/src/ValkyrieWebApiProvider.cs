/*
 * Client for a remote file-analysis web service: each public method picks an endpoint under a
 * configurable base URI, posts a request object as form fields and deserializes the JSON reply
 * into a response type. Most calls go through CallValkyrie, which uses WebClient, makes up to
 * three attempts on web errors, and traces each call and reply. File uploads go through
 * MultipartPostHelper instead and throw when the reply's return code is not Success. SetBaseUri
 * must run before any call, because every endpoint URI is built from the stored base each time it
 * is read.
 */
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;
using Valkyrie.WebApiProvider.Extensions;
using Valkyrie.WebApiProvider.Helpers;

using Newtonsoft.Json;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Valkyrie.WebApiProvider
{
    public class ValkyrieWebApiProvider : IValkyrieWebApiProvider
    {
        /// <summary>
        /// Form field names whose values are replaced by *** in the traced request line; they match
        /// the JsonProperty names used by the registration requests.
        /// </summary>
        private static readonly string[] SecretKeys = { "password", "api_key" };
        private Uri _valkyrieBaseUri;
        /// <summary>
        /// One counter shared by both CallValkyrie overloads; it lives on the instance rather than
        /// per call and is reset at the start of each call.
        /// </summary>
        private int retries = 0;
        private readonly int maxRetries = 3;
        /// <summary>
        /// Each access resolves a relative path against the base. A base path ending in a slash
        /// keeps its last segment, while a base without the slash has that segment replaced. A null
        /// base makes the Uri constructor throw.
        /// </summary>
        Uri BasicInfoUri => new Uri(_valkyrieBaseUri, "fvs_basic_info");
        Uri FullInfoUri => new Uri(_valkyrieBaseUri, "fvs_full_info");
        Uri SubmitToManualAnalysisUri => new Uri(_valkyrieBaseUri, "fvs_submit_manual");
        Uri SubmitToManualAnalysisWithoutFileUploadUri => new Uri(_valkyrieBaseUri, "fvs_submit_manual_sha1");
        Uri SubmitToAutomaticAnalysisUri => new Uri(_valkyrieBaseUri, "fvs_submit_auto");
        Uri ManualStatusUri => new Uri(_valkyrieBaseUri, "fvs_manual_status");
        Uri RegisterWithMachineIdUri => new Uri(_valkyrieBaseUri, "fvs_register_with_machine_id");
        Uri FinalizeScanUri => new Uri(_valkyrieBaseUri, "apt_finalize_scan");
        Uri StartScanUri => new Uri(_valkyrieBaseUri, "apt_start_scan");
        Uri EndScanUri => new Uri(_valkyrieBaseUri, "apt_end_scan");
        Uri RegisterWithCamLicenseUri => new Uri(_valkyrieBaseUri, "fvs_register_with_cam_license");
        Uri RegisterWithCamCredentialsUri => new Uri(_valkyrieBaseUri, "fvs_register_with_cam_credentials");
        Uri CheckAnalysisResultUri => new Uri(_valkyrieBaseUri, "fvs_check_analysis_result");
        Uri FatSubmitFilePaths => new Uri(_valkyrieBaseUri, "fat_submit_file_paths");
        Uri FatEmailSubscription => new Uri(_valkyrieBaseUri, "fat_email_subscription");
        /// <summary>
        /// The match ignores case, because the base is upper-cased before looking for STAGING; any
        /// base containing staging in any casing counts as non-production.
        /// </summary>
        bool IsProduction => !_valkyrieBaseUri.ToString().ToUpper().Contains("STAGING");

        public IBasicInfoResponse GetBasicInfo(InfoRequest request)
        {
            return CallValkyrie<BasicInfoResponse>(BasicInfoUri, request);
        }

        public RegisterWithResponse RegisterWithMachineId(RegisterWithMachineIdRequest request)
        {
            return CallValkyrie<RegisterWithResponse>(RegisterWithMachineIdUri, request);
        }

        public RegisterWithResponse RegisterWithCamLicense(RegisterWithCamLicenseRequest request)
        {
            return CallValkyrie<RegisterWithResponse>(RegisterWithCamLicenseUri, request);
        }

        public RegisterWithResponse RegisterWithCamCredentials(RegisterWithCamCredentials request)
        {
            return CallValkyrie<RegisterWithResponse>(RegisterWithCamCredentialsUri, request);
        }

        public StartAndFinalizeScanResponse StartScan(StartScanRequest request)
        {
            return CallValkyrie<StartAndFinalizeScanResponse>(StartScanUri, request);
        }

        public StartAndFinalizeScanResponse EndScan(EndScanRequest request)
        {
            StartAndFinalizeScanResponse response = null;
            // Every failure, including a transport error after the retries, is swallowed, and the
            // caller then gets null.
            try
            {
                response = CallValkyrie<StartAndFinalizeScanResponse>(EndScanUri, request);
            }
            catch (Exception)
            {
                //Just in case machines can't communicate
            }
            return response;
        }

        public StartAndFinalizeScanResponse EndScanWithErrorHandling(EndScanRequest request)
        {
            bool scanEnded = false;
            var attempts = 0;
            // Eighteen attempts with a ten-second pause after each give up to 180 seconds of
            // sleeping, plus the time the calls themselves take.
            var maxAttempts = 18;
            // If every attempt throws, this empty response is returned, with ReturnCode left at
            // the enum's default.
            var response = new StartAndFinalizeScanResponse();
            const int SCAN_END_SLEEP = 10 * 1000;
            while (!scanEnded && attempts < maxAttempts)
            {
                try
                {
                    response = CallValkyrie<StartAndFinalizeScanResponse>(EndScanUri, request);
                    // AptNoStartedScanFound also ends the loop, since there is no open scan left
                    // to end.
                    scanEnded = response.ReturnCode == ErrorCodesEnum.Success || response.ReturnCode == ErrorCodesEnum.AptNoStartedScanFound;
                }
                catch (Exception)
                {
                    //Just in case machines can't communicate
                }
                finally
                {
                    attempts++;
                }

                System.Threading.Thread.Sleep(SCAN_END_SLEEP);
            }
            return response;
        }

        public FullInfoResponse GetFullInfo(InfoRequest request)
        {
            return CallValkyrie<FullInfoResponse>(FullInfoUri, request);
        }

        public SubmitToManualResponse SubmitToManualAnalysis(SubmitToManualRequest request, string filePath,
            CancellationToken token)
        {
            // The name sent to the server comes from the request's path, while the bytes are read
            // from the separate filePath argument. An empty name makes the helper use filePath
            // instead.
            var fileName = Path.GetFileName(request.FilePath);
            var payload = request.ToNameValueCollection();
            var responseContent = MultipartPostHelper.Post(filePath, SubmitToManualAnalysisUri.AbsoluteUri, payload,
                fileName, token);
            var uploadResponse = JsonConvert.DeserializeObject<SubmitToManualResponse>(responseContent);

            // Upload replies are checked here, unlike the replies from CallValkyrie callers; the
            // exception message is the return code's Description text.
            if (uploadResponse.ReturnCode != ErrorCodesEnum.Success)
            {
                throw new InvalidOperationException(uploadResponse.ReturnCode.GetEnumDescription());
            }

            return uploadResponse;
        }

        public SubmitToManualResponse SubmitToManualAnalysisWithoutUpload(SubmitToManualRequestSHA1 request)
        {
            return CallValkyrie<SubmitToManualResponse>(SubmitToManualAnalysisWithoutFileUploadUri, request);
        }

        public SubmitToAutomaticResponse SubmitToAutomaticAnalysis(SubmitToAutomaticRequest request, FileStream fileStream,
            CancellationToken token, string originalFilePath)
        {
            var payload = request.ToNameValueCollection();
            // originalFilePath is used only as the form filename; a blank one makes the helper
            // throw before anything is sent.
            var responseContent = MultipartPostHelper.Post(fileStream, SubmitToAutomaticAnalysisUri.AbsoluteUri, payload, originalFilePath, token);
            var uploadResponse = JsonConvert.DeserializeObject<SubmitToAutomaticResponse>(responseContent);

            if (uploadResponse.ReturnCode != ErrorCodesEnum.Success)
            {
                throw new InvalidOperationException(uploadResponse.ReturnCode.GetEnumDescription());
            }

            return uploadResponse;
        }

        public ValkyrieResponse FatSubmitFiles(FatSubmitFilePathsRequest request)
        {
            return CallValkyrie<ValkyrieResponse>(FatSubmitFilePaths, request);
        }

        public ManualStatusResponse ManualStatus(ManualStatusRequest request)
        {
            return CallValkyrie<ManualStatusResponse>(ManualStatusUri, request);
        }

        public CheckAnalysisResultResponse CheckAnalysisResult(CheckAnalysisResultRequest request)
        {
            return CallValkyrie<CheckAnalysisResultResponse>(CheckAnalysisResultUri, request);
        }


        /// <summary>
        /// Posts an empty form; apart from that it follows the same retry and trace flow as the
        /// overload below.
        /// </summary>
        private T CallValkyrie<T>(Uri apiUri)
        {
            retries = 0;
            Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Call {apiUri}");
            string result = null;
            using (var client = new WebClient())
            {

                if (ProxySettings.Proxy != null)
                {
                    client.Proxy = ProxySettings.Proxy;
                }

                // Only WebException is caught, so other errors propagate at once. After three
                // failed attempts the loop ends with result still null.
                while (retries < maxRetries)
                {
                    try
                    {
                        var payload = new System.Collections.Specialized.NameValueCollection();


                        var response = client.UploadValues(apiUri, payload);
                        result = Encoding.UTF8.GetString(response);
                        break;
                    }
                    catch (WebException e)
                    {
                        Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} :Error {apiUri} {Environment.NewLine}{e}");
                        if (retries < maxRetries)
                        {
                            // retries is logged before it is incremented, so the first failure
                            // logs 0.
                            Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} :Retrying {apiUri} {Environment.NewLine}{retries}");
                        }
                        retries++;
                    }
                }
                Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Response for {apiUri} {Environment.NewLine}{result}");
                return JsonConvert.DeserializeObject<T>(result);
            }
        }
        /// <summary>
        /// Same retry loop as the overload above; each failed attempt is traced.
        /// </summary>
        private T CallValkyrie<T>(Uri apiUri, object request)
        {
            retries = 0;
            var payload = request.ToNameValueCollection();
            // Builds a trace line such as product_name : X, password : ***, api_key : *** from the
            // form fields, masking the secret keys.
            var reqValues = string.Join(", ", payload.AllKeys.Select(key => key + " : " + (SecretKeys.Contains(key) ? "***" : payload[key])));
            Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Call {apiUri} : Values: {reqValues}");
            string result = null;
            using (var client = new WebClient())
            {

                if (ProxySettings.Proxy != null)
                {
                    client.Proxy = ProxySettings.Proxy;
                }

                while (retries < maxRetries)
                {
                    try
                    {
                        // WebClient posts the fields as an application/x-www-form-urlencoded body.
                        // The reply bytes are decoded as UTF-8 before JSON deserialization, and
                        // return codes are not checked here.
                        var response = client.UploadValues(apiUri, payload);
                        result = Encoding.UTF8.GetString(response);
                        break;
                    }
                    catch (WebException e)
                    {
                        Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} :Error {apiUri} {Environment.NewLine}{e}");
                        retries++;
                    }
                }
                Trace.WriteLine($"{DateTime.UtcNow:MM/dd/yy H:mm:ss.ffff} : Response for {apiUri} {Environment.NewLine}{result}");
                return JsonConvert.DeserializeObject<T>(result);
            }
        }

        public ValkyrieResponse SubmitEmail(SubscribeEmailRequest request)
        {
            ValkyrieResponse response;
            try
            {
                // Any failure becomes a response that carries the exception and its message, with
                // ReturnCode None, so this method does not throw from the call.
                response = CallValkyrie<ValkyrieResponse>(FatEmailSubscription, request);
            }
            catch (Exception e)
            {
                response = new ValkyrieResponse
                {
                    ResultMessage = e.Message,
                    Error = e,
                    ReturnCode = ErrorCodesEnum.None
                };
            }

            return response;
        }
        public Uri GetBaseUri()
        {
            return _valkyrieBaseUri;
        }

        public void SetBaseUri(Uri uri)
        {
            // This takes effect on the next call, since endpoint URIs are rebuilt from this field
            // each time they are read.
            _valkyrieBaseUri = uri;
        }

        public IBasicInfoResponse GetBasicInfoEmpty()
        {
            return CallValkyrie<BasicInfoResponse>(BasicInfoUri);
        }
    }
}
