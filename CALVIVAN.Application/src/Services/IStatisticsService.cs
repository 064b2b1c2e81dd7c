using APTAT.Core.CMC.Request;
using System.Threading.Tasks;

namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Interface of the service used for collecting application's statistics.
    /// </summary>
    public interface IStatisticsService
    {
        /// <summary>
        /// Logs that application successfully launched.
        /// </summary>
        void ApplicationLaunchedAsync(IApplicationLaunchedRequest request);

        /// <summary>
        /// Logs that auto discovery finished.
        /// </summary>
        void AutoDiscoveryFinishedAsync(IAutoDiscoveryFinishedRequest request);

        /// <summary>
        /// Logs that Scan started.
        /// </summary>
        void ScanStartedAsync(IScanStartedRequest request);


        /// <summary>
        /// Logs Scan finished.
        /// </summary>
        void ScanFinishedAsync(IScanFinishedRequest request);

        /// <summary>
        /// Logs Scan updated.
        /// </summary>
        void ScanUpdatedAsync(IScanUpdatedRequest request);

        /// <summary>
        /// Logs that some report is generated.
        /// </summary>
        void ReportGeneratedAsync(IReportGeneratedRequest request);


        /// <summary>
        /// Logs that report is printed or saved.
        /// </summary>
        void ReportPrintedOrSavedAsync(IReportPrintedOrSavedRequest request);

        /// <summary>
        /// Logs that application is closed.
        /// </summary>
        void ApplicationClosedAsync(IApplicationClosedRequest request);

        /// <summary>
        /// Logs application closing 
        /// </summary>
        /// <returns></returns>
        Task OnAppClosing();
    }
}
