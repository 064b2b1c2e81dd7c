/*
 * Runs a scan operation. BeginScan starts on chosen computers, StopScan stops by Guid, and three
 * events signal start, completion and cancellation. GetModifiedResultsForOperation returns what
 * changed since the given times. The service also builds reports, sends and initializes email
 * addresses, starts Valkyrie analysis with login, CAM and proxy credentials, and handles app
 * closing.
 */
using APTAT.Core;
using APTAT.Core.Descent.Apt;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using System;
using System.Net;
using System.Threading.Tasks;
using APTAT.Application.Services.EventArgs;

namespace CALVIVAN.Application.Services
{
	public interface IAptService : IDisposable
	{
		void UpdateFlsPorts(int udpPort, int tcpPort);
		void StopScan(Guid[] items);
		Task<BuildReportResult> BuildReportAsync(ReportKind reportKind);
		string GetValkyrieDetailsLink();
		string GetValkyrieDetailsLink(string apiKey, string scanId);
		Task<IOperationResult> SubmitEmailAsync(string[] addresses);
		void InitEmail(string[] addresses);
		void BeginScan(IComputer[] targets, IDevicesSourceDescription devicesSourceDescription, ScanOptions options);
		/// <summary>
		/// The three nullable cursors are a TimeSpan for scan results and DateTimes for FLC and
		/// Valkyrie results. Their types match IScanResultItem.Modified and the modified dates on
		/// IFileVerdictContext.
		/// </summary>
		GetModifiedResultsForOperationEventArgs GetModifiedResultsForOperation(Guid operationUid, TimeSpan? lastUtcTime, DateTime? lastFlcUtcTime, DateTime? lastValkyrieTime);
		event EventHandler<ScanStartedEventArgs> FatScanStarted;
		event EventHandler<ErrorEventArgs> FatScanCompleted;
		event EventHandler<CancelEventArgs> CancelScanStarted;
		Task OnAppClosing();
		void BeginValkyrieAnalysis(string login, string password, string camLicenseId, string camUserName, string camPassword, NetworkCredential networkCredential);
	}
}
