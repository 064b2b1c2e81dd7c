/*
 * Turns each statistics message into one information trace line and sends nothing elsewhere.
 * OnStatistics accepts only AppMessage<T> messages of type CMCStatistics whose T the private
 * Request class implements. It lets the message's Action fill a fresh Request, then looks up the
 * IStatisticsService method whose single parameter is T and calls it on this instance to write the
 * line. Failures while filling or dispatching become an error trace line and the request is
 * dropped; the service keeps no state between messages.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using APTAT.Common;
using APTAT.Core.CMC;
using APTAT.Core.CMC.Request;
using CALVIVAN.Application.Messages;

namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Statistics go nowhere but one trace line per request. OnStatistics receives the CMCStatistics
    /// messages: it lets the message's action fill a request and hands it to the matching method.
    /// </summary>
    public class StatisticsService : IStatisticsService
    {
        [MessageReceiver]
        public void OnStatistics(object message)
        {
            // The request type is only known at run time, so the message is inspected by
            // reflection.
            var type = message.GetType();
            // Non-generic messages, other message classes and messages of another kind return
            // without a trace.
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(AppMessages.AppMessage<>) ||
                (MessageTypes)type.GetProperty("Type").GetValue(message) != MessageTypes.CMCStatistics)
                return;

            var requestType = type.GetGenericArguments()[0];
            // One Request implements every request interface, so a T it does not implement is
            // ignored silently.
            var request = new Request();
            if (!requestType.IsInstanceOfType(request))
                return;

            try
            {
                ((Delegate)type.GetProperty("Action").GetValue(message))?.DynamicInvoke(request);
                // The method is chosen by its exact parameter list, and the first match wins; if
                // no interface method takes T, nothing is called. Exceptions thrown by the action
                // or the handler arrive wrapped by reflection, hence the inner exception's message
                // in the trace.
                typeof(IStatisticsService).GetMethods()
                    .FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { requestType }))
                    ?.Invoke(this, new object[] { request });
            }
            catch (Exception e)
            {
                // The request is dropped, e.g. when the action throws for a source it does not list.
                LogHelper.Trace(TraceEventType.Error,
                    $"Statistics: {requestType.Name} dropped: {(e.InnerException ?? e).Message}");
            }
        }

        public void ApplicationLaunchedAsync(IApplicationLaunchedRequest request)
        {
            Trace("application launched");
        }

        public void AutoDiscoveryFinishedAsync(IAutoDiscoveryFinishedRequest request)
        {
            Trace($"auto discovery finished, status {request.DiscoveryStatus}, " +
                  $"computers {request.CountOfPotentiallyScanableDiscoveredComputers}");
        }

        public void ScanStartedAsync(IScanStartedRequest request)
        {
            Trace($"scan started, type {request.ScanType}, target {request.ScanTarget}, trigger {request.ScanTriggerType}, " +
                  $"computers {request.CountOfScannedComputers} of {request.TotalCountOfDiscoveredComputers}");
        }

        /// <summary>
        /// Counts the message's action did not set appear as their defaults, e.g. 0.
        /// </summary>
        public void ScanFinishedAsync(IScanFinishedRequest request)
        {
            Trace($"scan finished, status {request.ScanStatus}, successful scans {request.CountOfSuccessScans}, " +
                  $"failed scans {request.CountOfFailedScans}, malicious files {request.CountOfMaliciousFiles}, " +
                  $"unknown files {request.CountOfUnknownFiles}");
        }

        public void ScanUpdatedAsync(IScanUpdatedRequest request)
        {
            Trace($"scan updated, new malicious files {request.CountOfNewMaliciousFilesAfterTheScanWasFinished}, " +
                  $"new unknown files {request.CountOfNewUnknownFilesAfterTheScanWasFinished}");
        }

        public void ReportGeneratedAsync(IReportGeneratedRequest request)
        {
            Trace($"report generated, kind {request.ReportKind}");
        }

        public void ReportPrintedOrSavedAsync(IReportPrintedOrSavedRequest request)
        {
            Trace($"report {request.ReportAction}, kind {request.ReportKind}");
        }

        public void ApplicationClosedAsync(IApplicationClosedRequest request)
        {
            Trace("application closed");
        }

        /// <summary>
        /// Nothing is buffered, so closing has nothing to flush.
        /// </summary>
        public Task OnAppClosing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every line carries the Statistics prefix at Information level, matching the error lines
        /// written by OnStatistics.
        /// </summary>
        private static void Trace(string text)
        {
            LogHelper.Trace(TraceEventType.Information, "Statistics: " + text);
        }

        /// <summary>
        /// One request object serves every request interface.
        /// </summary>
        private class Request : IApplicationLaunchedRequest, IApplicationClosedRequest, IAutoDiscoveryFinishedRequest,
            IEmailActionRequest, IReportGeneratedRequest, IReportPrintedOrSavedRequest, IScanFinishedRequest,
            IScanStartedRequest, IScanUpdatedRequest
        {
            /// <summary>
            /// Plain auto-properties that keep their defaults until the message's action sets them;
            /// one instance is made per message.
            /// </summary>
            public int CountOfPotentiallyScanableDiscoveredComputers { get; set; }
            public DiscoveryStatus DiscoveryStatus { get; set; }
            public EmailAction EmailAction { get; set; }
            public APTAT.Core.CMC.ReportKind ReportKind { get; set; }
            public ReportAction ReportAction { get; set; }
            public int CountOfSuccessScans { get; set; }
            public int CountOfUnknownFiles { get; set; }
            public int CountOfMaliciousFiles { get; set; }
            public int CountOfFailedScans { get; set; }
            public ScanStatus ScanStatus { get; set; }
            public int TotalCountOfDiscoveredComputers { get; set; }
            public int CountOfScannedComputers { get; set; }
            public ETargetsDiscovererTypeRequest ScanTarget { get; set; }
            public ScanType ScanType { get; set; }
            public ScanTriggerType ScanTriggerType { get; set; }
            public int CountOfNewMaliciousFilesAfterTheScanWasFinished { get; set; }
            public int CountOfNewUnknownFilesAfterTheScanWasFinished { get; set; }
        }
    }
}
