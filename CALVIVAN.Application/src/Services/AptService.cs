/*
 * Drives one scan and the Valkyrie analysis that follows it through IAptAtManager, raising the
 * results as events on the WPF dispatcher thread. BeginScan subscribes to the scanner.
 * OnScanStarted then raises FatScanStarted and starts the analysis once. FatScanCompleted comes
 * either from the analysis-completed handler or, when no analysis was started, from
 * OnScanCompleted. The shared _valkyrieEvent is reset at each scan and set on every ending path,
 * and SubmitEmailAsync waits for it. A proxy authentication failure prompts for proxy credentials
 * and retries the analysis start. Callers poll GetModifiedResultsForOperation with their last seen
 * timestamps to receive only newer data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using APTAT.Application.Models.Apt;
using APTAT.Application.Services.EventArgs;
using APTAT.COT.Login;
using APTAT.Common;
using APTAT.Core;
using APTAT.Core.CamLicense;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Reports;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Descent;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Properties;
using ErrorEventArgs = APTAT.Application.Services.EventArgs.ErrorEventArgs;

namespace CALVIVAN.Application.Services
{
	public class AptService : IAptService, IDisposable
	{
		private IAptAtManager _manager;
        private readonly ICamLicenseProvider _camLicenseProvider;
        private readonly IProxySettingsViewModel _proxyCredentialsProvider;
        private NetworkCredential _proxyCredentials;
        /// <summary>
        /// The same fixed Guid is used for every instance.
        /// </summary>
        public Guid SessionId { get; } = new Guid("C78DA9FA-4DC3-4F26-B7C3-304D24220B15");
        private string _systemLogin;
        private string _systemPassword;
        /// <summary>
        /// Caches the free license after the first non-null fetch, so retries in this service reuse
        /// it. A null result is fetched again next time.
        /// </summary>
        private string _camLicense = null;
        /// <summary>
        /// Reset to false by BeginScan and set by the first StartValkyrieAnalysis call. It is read
        /// under lock(this) in OnScanCompleted to decide whether that handler or the analysis
        /// completion ends the scan.
        /// </summary>
        private bool _isValkyrieStarted = false;
        /// <summary>
        /// Starts unset, so SubmitEmailAsync waits even before any scan has run until some path
        /// sets it.
        /// </summary>
        private ManualResetEventSlim _valkyrieEvent = new ManualResetEventSlim(false);

        public AptService(IAptAtManager aptAtManager, ICamLicenseProvider camLicenseProvider, IProxySettingsViewModel settingsViewModel)
        {
            _camLicenseProvider = camLicenseProvider;
            _manager = aptAtManager;
            _proxyCredentialsProvider = settingsViewModel;

            // Subscribed for the lifetime of the service and removed again in Dispose.
            _manager.ValkyrieAnalyzeCompleted += OnValkyrieAnalyzeCompleted;
		}

        /// <summary>
        /// Passes the values straight to the manager. It does not touch _isValkyrieStarted or
        /// _valkyrieEvent, unlike the path that starts from OnScanStarted.
        /// </summary>
        public void BeginValkyrieAnalysis(string systemLogin, string systemPassword, string camLicenseId, string camUserName, string camPassword, NetworkCredential networkCredential)
        {
            _manager.StartValkyrieAnalysis(systemLogin, systemPassword, camLicenseId, camUserName, camPassword, networkCredential, Settings.Default.applicationName);
        }

        public async Task<BuildReportResult> BuildReportAsync(ReportKind reportKind)
		{
			var report = await _manager.BuildReportAsync(ToReportType(reportKind), false);
			// Copies the manager's report fields into the local result type. An error is carried
			// in the result rather than thrown.
			return new BuildReportResult(report.FileName, report.DocumentBytes, report.Error, report.IsGenerated);
		}

        /// <summary>
        /// Maps each of the six ReportKind values to its ReportType. Any other value throws an
        /// ArgumentException whose message is the text "kind".
        /// </summary>
        private ReportType ToReportType(ReportKind kind)
        {
            if (kind == ReportKind.Executive)
            {
                return ReportType.Executive;
            }
            else if (kind == ReportKind.DetailedPerProgram)
            {
                return ReportType.PerProgram;
            }
            else if (kind == ReportKind.DetailedPerDevice)
            {
                return ReportType.PerDevice;
            }
            else if (kind == ReportKind.ExecutiveWithValkyrie)
            {
                return ReportType.ExecutiveWithValkyrie;
            }
            else if (kind == ReportKind.DetailedPerProgramWithValkyrie)
            {
                return ReportType.DetailedPerProgramWithValkyrie;
            }
            else if (kind == ReportKind.DetailedPerDeviceWithValkyrie)
            {
                return ReportType.DetailedPerDeviceWithValkyrie;
            }

            throw new ArgumentException(nameof(kind));
        }

		public event EventHandler<ScanStartedEventArgs> FatScanStarted;
		public event EventHandler<ErrorEventArgs> FatScanCompleted;
		public event EventHandler<APTAT.Application.Services.EventArgs.CancelEventArgs> CancelScanStarted;

        public void BeginScan(APTAT.DeploymentCore.IComputer[] targets, APTAT.DeploymentCore.Directory.IDevicesSourceDescription devicesSourceDescription, ScanOptions options)
        {
            // Both the event and the flag are reset before the scanner exists, so a fast
            // ScanStarted cannot see the previous scan's state.
            _valkyrieEvent.Reset();
            
            lock (this)
            {
                _isValkyrieStarted = false;
            }
           
            var scanner = _manager.GetAptScanner(targets, devicesSourceDescription, options);
            // The system credentials are kept for StartValkyrieAnalysis, which runs later from
            // OnScanStarted.
            _systemLogin = options.Login;
            _systemPassword = options.Password;

            // The handlers are attached before BeginScan so that no early event is missed.
            scanner.ScanStarted += OnScanStarted;
            scanner.ComputerScanCompleted += OnComputerScanCompleted;
            scanner.ScanCompleted += OnScanCompleted;
            scanner.BeginScan(options.CamLogin, options.CamPassword, options.CamLicenseID, null);
        }

        /// <summary>
        /// Detaches all three handlers and disposes the scanner. If the analysis never started,
        /// nothing else will end the scan, so this handler releases waiters and raises
        /// FatScanCompleted with no error. Otherwise it leaves both to OnValkyrieAnalyzeCompleted.
        /// </summary>
        private void OnScanCompleted(object sender, ScanCompletedEventArgs e)
        {
            var scanner = sender as IAptScanner;
            if (scanner != null)
            {
                scanner.ScanCompleted -= OnScanCompleted;
                scanner.ScanStarted -= OnScanStarted;
                scanner.ComputerScanCompleted -= OnComputerScanCompleted;
                scanner.Dispose();
            }

            lock (this)
            {
                if (!_isValkyrieStarted)
                {
                    // No analysis will signal, so waiters are released here.
                    _valkyrieEvent.Set();
                    Action act = () => { FatScanCompleted?.Invoke(this, new ErrorEventArgs()); };

                    // The event is queued to the UI dispatcher rather than raised on the scanner's
                    // thread.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(act);
                }
            }
        }

        private void OnComputerScanCompleted(object sender, ComputerScanCompletedEventArgs e)
        {
            // As soon as one computer reports fewer safe files than total files, the handler
            // detaches itself. For example, 100 of 100 safe keeps it attached, while 98 of 100
            // detaches it, and later computers are then ignored.
            if (e.CompletedResult.SafeFilesCount != e.CompletedResult.TotalFilesCount)
            {
                var scanner = sender as IAptScanner;
                if (scanner != null)
                    scanner.ComputerScanCompleted -= OnComputerScanCompleted;
            }
        }
        

        private void StartValkyrieAnalysis(string camLogin, SecureString camPass, string camLicenseId)
        {
            // Check and set happen under one lock, so only the first caller goes on. Repeated
            // ScanStarted events or retries return early unless the flag was cleared first.
            lock (this)
            {
                if (_isValkyrieStarted)
                    return;
                _isValkyrieStarted = true;
            }
            
            var credentialResult = SecurityCamCredentials.SetCredentials(camLogin, camPass.ConvertToString(), camLicenseId);
            // When the given CAM credentials cannot be applied, the free license (cached in
            // _camLicense) replaces the license id.
            if (!credentialResult.CanApplay)
            {
                try
                {
                    camLicenseId = _camLicense ?? (_camLicense = _camLicenseProvider.TryGetFreeLicense(_proxyCredentials));
                }
                catch (Exception e)
                {
                    // A failed license fetch is routed to OnErrorOccurred, which may prompt for
                    // proxy credentials and call back here. The flag stays true on this return.
                    OnErrorOccurred(e);
                    return;
                }
            }

            // _proxyCredentials is null until a 407 response has prompted for proxy credentials.
            _manager.StartValkyrieAnalysis(_systemLogin, _systemPassword, camLicenseId, camLogin, camPass.ConvertToString(), _proxyCredentials, Settings.Default.applicationName);
		}

        public void OnErrorOccurred(Exception ex)
        {
            var webException = ex as WebException;
            var webResponse = webException?.Response as HttpWebResponse;
            var webResponseStatus = webResponse?.StatusCode;

            // Only an HTTP 407 carried in a WebException takes this branch. Any other exception,
            // including non-web ones, goes to the else branch.
            if (webResponseStatus == HttpStatusCode.ProxyAuthenticationRequired)
            {
                _proxyCredentials = _proxyCredentialsProvider.GetProxyCredentials();

                if (_proxyCredentials != null)
                {
                    // The flag is cleared so that the retry below passes the started check. The
                    // retry passes null for all CAM arguments.
                    _isValkyrieStarted = false;
                    StartValkyrieAnalysis(null, null, null);
                }
                else
                {
                    // When the user supplies no proxy credentials, the scan is cancelled with
                    // proxyError set and the waiters are released.
                    StopScanInternal(new Guid[0], true);
                    _valkyrieEvent.Set();
                }
            }
            else
            {
                Action act = () => { FatScanCompleted?.Invoke(this, new ErrorEventArgs(ex)); };

                System.Windows.Application.Current.Dispatcher.BeginInvoke(act);
                _valkyrieEvent.Set();
                // The failure is posted to the dispatcher and the waiters are released before the
                // scan is stopped with an empty target array.
                StopScan(new Guid[0]);
            }
        }

        /// <summary>
        /// Builds an incremental snapshot for polling. Operation completion is read first, before
        /// any results. Scan results newer than lastUtcTime are included, or all of them when it is
        /// null. Bad files that are unknown or need a cloud check are collected by SHA1 and passed
        /// to the Valkyrie verdict query. The returned verdicts combine file verdicts, dated
        /// Valkyrie results and the extra hash results.
        /// </summary>
        public GetModifiedResultsForOperationEventArgs GetModifiedResultsForOperation(Guid operationUid, TimeSpan? lastUtcTime, DateTime? lastFlcUtcTime, DateTime? lastValkyrieTime)
		{
			var aggResult = _manager.AggregatedScanResults;
			var operationCompleted = !aggResult.IsOperationInProgress(operationUid);

			var resultItems = new List<IScanResultItem>();
			// SHA1 keys are compared case-insensitively, so "AB12" and "ab12" count as one file,
			// and the first file seen is kept.
			var knownFiles = new Dictionary<string, IModule>(StringComparer.OrdinalIgnoreCase);
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (var result in aggResult.ScanResults
                .Where(c => lastUtcTime.HasValue ? c.Modified > lastUtcTime : true))
			{
				var modified = result.Modified;
				var scanStage = result.ScanStage;
				var badFilesItems = new List<IBadFileItem>();
			    // ReSharper disable once LoopCanBeConvertedToQuery
				foreach (var badFile in result.BadFiles)
				{
					if (!knownFiles.ContainsKey(badFile.Sha1) &&
                        (badFile.IsUnknown() || badFile.Cloud == CloudVerdict.NeedCheck))
                        knownFiles.Add(badFile.Sha1, badFile);
					badFilesItems.Add(new BadFileItem
					{
						Name = badFile.Path,
						Size = badFile.Size,
						Accessed = badFile.Accessed,
						Created = badFile.Created,
						Modified = badFile.Modified,
						Product = badFile.Product,
						Copyright = badFile.Copyright,
						Version = badFile.Version,
						Description = badFile.Description,
						Signer = badFile.Signer,
						Attributes = badFile.Attributes,
						Sha1 = badFile.Sha1,
						Cloud = badFile.Cloud
					});
				}

				resultItems.Add(new ScanResultItem
				{
					TargetUid = result.TargetUid,
					TotalFilesCount = result.TotalFilesCount,
					Percentage = result.Percentage,
					MalwareFilesCount = result.MalwareFilesCount,
					NoVerdictFilesCount = result.NoVerdictFilesCount,
					FailedToAnalyzeFilesCount = result.FailedToAnalyzeFilesCount,
					UnknownFilesCount = result.UnknownFilesCount,
					CleanFilesCount = result.SafeFilesCount,
					ScanStage = FromAptScanStage(scanStage),
					Modified = modified,
					StatusMessage = result.ShortStatusMessage.ToString(),
					BadFiles = badFilesItems.ToArray(),
				});
			}

			var verdicts = _manager.GetModifiedFileVerdicts(lastFlcUtcTime);
            var valkyrieResult = _manager.GetModifiedValkyrieVerdicts(lastValkyrieTime, knownFiles, out var hashToResult);

			var items = verdicts.Select(r => new FileVerdictContext(r.Sha1, r.Cloud, r.ModifiedDateTime)).OfType<IFileVerdictContext>().ToList();
			// When the Valkyrie query returns no LastModifiedDate, its Results are skipped
			// entirely.
			if (valkyrieResult.LastModifiedDate.HasValue)
				items.AddRange(valkyrieResult.Results.Select(vr => new FileVerdictContext(vr.Sha1, vr, valkyrieResult.LastModifiedDate.Value)));
			// These entries carry DateTime.MinValue instead of a real modification time.
			items.AddRange(hashToResult.Values.Select(vr => new FileVerdictContext(vr.Sha1, vr, DateTime.MinValue)));
			return new GetModifiedResultsForOperationEventArgs(resultItems.ToArray(), items.ToArray(), operationCompleted);
		}

        /// <summary>
        /// Both outcomes run on the dispatcher. An error goes to OnErrorOccurred, which may retry
        /// through the proxy prompt without releasing waiters. Otherwise the waiters are released
        /// and FatScanCompleted is raised, carrying an OperationCanceledException only when the
        /// analysis was cancelled.
        /// </summary>
        private void OnValkyrieAnalyzeCompleted(object sender, AnalyzeCompletedEventArgs e)
        {
            Action act;
            
            if (e.Error != null)
            {
                act = () =>
                {
                    OnErrorOccurred(e.Error);
                };
            }

            else
            {
                act = () =>
                {
                    var args = new ErrorEventArgs();
                    if (e.Cancelled)
                    {
                        args.Error = new OperationCanceledException("Scan operation was canceled.");
                    }
                    _valkyrieEvent.Set();
                    FatScanCompleted?.Invoke(this, args);
                };
            }

            System.Windows.Application.Current.Dispatcher.BeginInvoke(act);
        }

		private void OnScanStarted(object sender, ScanStartedEventArgs e)
		{
			var scanner = sender as IAptScanner;
			if (scanner != null)
			{
				// The handler detaches itself, so only the first ScanStarted from a scanner is
				// handled.
				scanner.ScanStarted -= OnScanStarted;
			}

		    // When starting fails, neither FatScanStarted nor the analysis happens.
		    if (e.Error != null)
		        return;

	        Action act = () =>
	        {
	            // Only OperationUid is copied into the event that is passed on.
	            var scanStartedEventArgs = new ScanStartedEventArgs { OperationUid = e.OperationUid };
                FatScanStarted?.Invoke(this, scanStartedEventArgs);
            };

	        System.Windows.Application.Current.Dispatcher.BeginInvoke(act);
            // The analysis starts on the scanner's thread right after FatScanStarted is queued, so
            // it can begin before the UI has handled that event.
            StartValkyrieAnalysis(e.CamLogin, e.CamPassword, e.CamLicenceID);
		}

	    public void StopScan(Guid[] targets)
	    {
            StopScanInternal(targets);
        }

        /// <summary>
        /// CancelScanStarted is raised synchronously on the calling thread, unlike
        /// FatScanCompleted. proxyError tells handlers that the stop came from declined proxy
        /// credentials.
        /// </summary>
        private void StopScanInternal(Guid[] targets, bool proxyError = false)
        {
            _manager.StopScan(targets);
            CancelScanStarted?.Invoke(this, new APTAT.Application.Services.EventArgs.CancelEventArgs(proxyError));
        }

        public void UpdateFlsPorts(int udpPort, int tcpPort)
		{
			_manager.UpdateFlsPorts(udpPort,tcpPort);
		}

        public async Task OnAppClosing()
        {
            await _manager.OnAppClosing();
        }

        /// <summary>
        /// Navigate to the web portal that displays Valkyrie results of current scan.
        /// This link contains a token, so it's valid only for existing scan and should not be stored.
        /// </summary>
        /// <returns>The web link.</returns>
        public string GetValkyrieDetailsLink()
        {
            return _manager.GetValkyrieDetailsLink();
        }

        /// <summary>
        /// Get valkyrie links with specific scan identifiers.
        /// </summary>
        public string GetValkyrieDetailsLink(string apiKey, string scanId)
        {
            return _manager.GetValkyrieDetailsLink(apiKey, scanId);
        }

        public void InitEmail(string[] addresses)
        {
            _manager.InitEmail(addresses);
        }

        public async Task<IOperationResult> SubmitEmailAsync(string[] addresses)
        {
            // Submission waits until the current scan's ending path has set the event.
            await _valkyrieEvent.WaitHandle.AsTask();
            return await _manager.SubmitEmailAsync(addresses);
        }

        /// <summary>
		/// Convert APT Scanner stage to FileHunter runtime stage.
		/// </summary>
		private ScanStage FromAptScanStage(AptScanStage stage)
		{
			// Stages without a case map to Unknown rather than throwing, unlike ToReportType.
			switch (stage)
			{
				case AptScanStage.Pending:
					return ScanStage.Pending;
				case AptScanStage.Connecting:
					return ScanStage.Connecting;
				case AptScanStage.CopyingScanner:
					return ScanStage.CopyingScanner;
				case AptScanStage.ConfiguringScanner:
					return ScanStage.ConfiguringScanner;
				case AptScanStage.StartingScanner:
					return ScanStage.StartingScanner;
				case AptScanStage.ScanInProgress:
					return ScanStage.ScanInProgress;
				case AptScanStage.ScanCompleted:
					return ScanStage.ScanCompleted;
				case AptScanStage.ScanFailed:
					return ScanStage.ScanFailed;
				case AptScanStage.ScanResultsObtaning:
					return ScanStage.ScanResultsObtaning;
				case AptScanStage.ScanResultsProcessing:
					return ScanStage.ScanResultsProcessing;
				case AptScanStage.DescentOperationCompleted:
					return ScanStage.DescentOperationCompleted;
				case AptScanStage.RemoteOperationCompleted:
					return ScanStage.RemoteOperationCompleted;
				case AptScanStage.OperationCompleted:
					return ScanStage.OperationCompleted;
				case AptScanStage.OperationFailed:
					return ScanStage.OperationFailed;
				case AptScanStage.OperationCanceled:
					return ScanStage.OperationCanceled;
				default:
					return ScanStage.Unknown;
			}
		}

		public void Dispose()
		{
			// The null check makes a second Dispose do nothing. The handler is detached before the
			// manager is disposed.
			if (_manager != null)
			{
                _manager.ValkyrieAnalyzeCompleted -= OnValkyrieAnalyzeCompleted;
                _manager.Dispose();
                _manager = null;
                _valkyrieEvent.Dispose();
			}
        }
    }
}
