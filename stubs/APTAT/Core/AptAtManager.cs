// Stand-in for the maker's engine library (APTAT.Core): the scan engine facade. Scans run through AptScanner; the
// cloud analysis, e-mail subscription and details link go to the analysis web service through the 002 library.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using APTAT.Common;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Reports;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;
using WebVerdict = Valkyrie.WebApiProvider.Enums.ValkyrieVerdict;

namespace APTAT.Core
{
	public class AptAtManager : IAptAtManager
	{
		private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);
		private static readonly AggregatedScanResults NoOperation = new AggregatedScanResults(new ComputerScanResult[0]);
		private readonly IValkyrieWebApiProvider _provider;
		private readonly ScanStore _store;
		private readonly IMachineKeyProvider _machineKeyProvider = new MachineKeyProvider();
		private readonly object _callLock = new object();
		private volatile AggregatedScanResults _current;
		private Task _analysis = Task.CompletedTask;

		public AptAtManager(IValkyrieWebApiProvider provider, string dataFolder)
		{
			_provider = provider;
			_store = new ScanStore(dataFolder);
		}

		public event EventHandler<AnalyzeCompletedEventArgs> ValkyrieAnalyzeCompleted;

		public AggregatedScanResults AggregatedScanResults => _current ?? NoOperation;

		private string NoAnswer => $"The analysis web service at {_provider.GetBaseUri()} did not answer.";

		internal int UdpPort { get; private set; }
		internal int TcpPort { get; private set; }

		public IAptScanner GetAptScanner(IComputer[] targets, IDevicesSourceDescription devicesSourceDescription, ScanOptions options)
		{
			return new AptScanner(this, targets ?? new IComputer[0], devicesSourceDescription, options);
		}

		public void StopScan(Guid[] targets)
		{
			var op = _current;
			if (op == null)
				return;
			if (targets == null || targets.Length == 0)
				op.Cancellation.Cancel();
			else
				foreach (var target in targets)
					op.StoppedTargets[target] = true;
		}

		public void StartValkyrieAnalysis(string systemLogin, string systemPassword, string camLicenseId, string camUserName, string camPassword, NetworkCredential proxyCredentials, string applicationName)
		{
			if (proxyCredentials != null && WebRequest.DefaultWebProxy != null)
			{
				WebRequest.DefaultWebProxy.Credentials = proxyCredentials;
				ProxySettings.Proxy = WebRequest.DefaultWebProxy;
			}
			var op = _current ?? new AggregatedScanResults(new ComputerScanResult[0]);
			op.AnalysisRunning = true;
			_analysis = Task.Run(() => Analyze(op, camLicenseId, camUserName, camPassword, applicationName));
		}

		public IEnumerable<FlcResult> GetModifiedFileVerdicts(DateTime? lastFlcUtcTime)
		{
			var op = AggregatedScanResults;
			lock (op)
				return op.FileVerdicts.Values.Where(v => lastFlcUtcTime == null || v.ModifiedDateTime > lastFlcUtcTime).ToArray();
		}

		public ValkyrieVerdictBatch GetModifiedValkyrieVerdicts(DateTime? lastValkyrieTime, Dictionary<string, IModule> knownFiles, out Dictionary<string, IValkyrieAnalysisResult> hashToResult)
		{
			var op = AggregatedScanResults;
			lock (op)
			{
				var results = op.Verdicts.Values.Where(v => lastValkyrieTime == null || v.Modified > lastValkyrieTime).ToArray();
				hashToResult = (knownFiles?.Keys ?? Enumerable.Empty<string>()).Where(op.Verdicts.ContainsKey)
					.ToDictionary(k => k, k => (IValkyrieAnalysisResult)op.Verdicts[k], StringComparer.OrdinalIgnoreCase);
				return new ValkyrieVerdictBatch
				{
					Results = results,
					LastModifiedDate = results.Length == 0 ? (DateTime?)null : results.Max(r => r.Modified)
				};
			}
		}

		public Task<ReportBuildResult> BuildReportAsync(ReportType reportType, bool flag)
		{
			var op = _current;
			if (op == null)
				return Task.FromResult(new ReportBuildResult(null, null, new InvalidOperationException("There is no scan to report on.")));
			return Task.Run(() => ReportBuilder.Build(op, reportType, GetValkyrieDetailsLink()));
		}

		public string GetValkyrieDetailsLink()
		{
			var op = _current;
			return op?.ApiKey == null || op.ScanId == null ? null : GetValkyrieDetailsLink(op.ApiKey, op.ScanId);
		}

		public string GetValkyrieDetailsLink(string apiKey, string scanId)
		{
			var baseUri = _provider.GetBaseUri();
			return baseUri == null ? null
				: new Uri(baseUri, $"scan_details?api_key={Uri.EscapeDataString(apiKey ?? "")}&scan_id={Uri.EscapeDataString(scanId ?? "")}").ToString();
		}

		public void InitEmail(string[] addresses)
		{
			Raise(() => _store.SaveEmails(addresses));
		}

		public Task<IOperationResult> SubmitEmailAsync(string[] addresses)
		{
			var op = _current;
			return Task.Run<IOperationResult>(() =>
			{
				ValkyrieResponse response;
				lock (_callLock)
					response = _provider.SubmitEmail(new SubscribeEmailRequest { ApiKey = op?.ApiKey, ScanId = op?.ScanId, CustomerEmails = addresses });
				Raise(() => _store.SaveEmails(addresses));
				var succeeded = response?.ReturnCode == ErrorCodesEnum.Success;
				return new OperationResult
				{
					IsSucceeded = succeeded,
					ErrorMessage = succeeded ? null : response?.Error != null ? NoAnswer : Describe(response?.ReturnCode ?? ErrorCodesEnum.None, response?.ResultMessage)
				};
			});
		}

		public void UpdateFlsPorts(int udpPort, int tcpPort)
		{
			UdpPort = udpPort;
			TcpPort = tcpPort;
		}

		/// <summary>Ends a running cloud analysis; the analysis ends its web-service scan (EndScan) as it stops.</summary>
		public Task OnAppClosing()
		{
			var op = _current;
			if (op != null && op.AnalysisRunning)
				op.Cancellation.Cancel();
			return _analysis;
		}

		public void Dispose()
		{
			_current?.Cancellation.Cancel();
		}

		internal void Begin(AggregatedScanResults op)
		{
			_current = op;
			Save(op);
		}

		internal void Save(AggregatedScanResults op)
		{
			Raise(() => _store.SaveOperation(op.ToStored()));
		}

		/// <summary>Calls the web service one call at a time (the 002 client is not meant for concurrent calls).</summary>
		internal T Call<T>(Func<IValkyrieWebApiProvider, T> call) where T : class
		{
			T response;
			try
			{
				lock (_callLock)
					response = call(_provider);
			}
			catch (Exception e) when (!(e is WebException || e is InvalidOperationException || e is OperationCanceledException))
			{
				throw new Exception(NoAnswer, e);
			}
			return response ?? throw new Exception(NoAnswer);
		}

		/// <summary>Runs an action, tracing instead of throwing (event handlers, store writes).</summary>
		internal static void Raise(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				LogHelper.Trace(TraceEventType.Error, e.ToString());
			}
		}

		internal static CloudVerdict ToCloud(WebVerdict verdict)
		{
			return verdict == WebVerdict.Malware ? CloudVerdict.Black_Zone_Malware
				: verdict == WebVerdict.Clean ? CloudVerdict.Clean : CloudVerdict.Clean_Zone_Unknown;
		}

		private static Valkyrie.ValkyrieVerdict ToValkyrie(WebVerdict verdict)
		{
			switch (verdict)
			{
				case WebVerdict.Clean: return Valkyrie.ValkyrieVerdict.Clean;
				case WebVerdict.Malware: return Valkyrie.ValkyrieVerdict.Malware;
				case WebVerdict.PotentiallyUnwantedApplication: return Valkyrie.ValkyrieVerdict.PotentiallyUnwanted;
				case WebVerdict.FirstSeen: return Valkyrie.ValkyrieVerdict.InProgress;
				default: return Valkyrie.ValkyrieVerdict.Unknown;
			}
		}

		private static string Describe(ErrorCodesEnum code, string message)
		{
			if (!string.IsNullOrWhiteSpace(message))
				return message;
			try
			{
				return code.GetEnumDescription();
			}
			catch (InvalidOperationException)
			{
				return $"The analysis web service answered {(int)code}.";
			}
		}

		private static void Check(ErrorCodesEnum code, string message)
		{
			if (code != ErrorCodesEnum.Success)
				throw new Exception(Describe(code, message));
		}

		private void Analyze(AggregatedScanResults op, string camLicenseId, string camUserName, string camPassword, string applicationName)
		{
			var token = op.Cancellation.Token;
			Exception error = null;
			var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			try
			{
				// The analysis needs CAM credentials or a licence id; without either it ends before any call to the service.
				var productVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
				RegisterWithResponse registration;
				if (!string.IsNullOrEmpty(camUserName) && !string.IsNullOrEmpty(camPassword))
					registration = Call(p => p.RegisterWithCamCredentials(new RegisterWithCamCredentials
					{
						ProductName = applicationName, ProductVersion = productVersion, UserName = camUserName, Password = camPassword
					}));
				else if (!string.IsNullOrEmpty(camLicenseId))
				{
					var machine = Call(p => p.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = _machineKeyProvider.GetMachineKey() }));
					Check((ErrorCodesEnum)machine.ReturnCode, machine.ResultMessage ?? machine.ResultDescription);
					registration = Call(p => p.RegisterWithCamLicense(new RegisterWithCamLicenseRequest
					{
						ProductName = applicationName, ProductVersion = productVersion, LicenseId = camLicenseId, ApiKey = machine.Key
					}));
				}
				else
					throw new Exception(Describe(ErrorCodesEnum.CamLicenseRequired, null));
				Check((ErrorCodesEnum)registration.ReturnCode, registration.ResultMessage ?? registration.ResultDescription);
				var apiKey = !string.IsNullOrEmpty(registration.Key) ? registration.Key : throw new Exception("The analysis web service gave no API key.");

				var scan = Call(p => p.StartScan(new StartScanRequest(apiKey)));
				Check(scan.ReturnCode, scan.ResultMessage);
				op.ScanId = scan.AptScanId;
				op.ApiKey = apiKey;
				Save(op);

				while (true)
				{
					var scanEnded = !op.InProgress;
					var pending = Pending(op, done);
					foreach (var files in pending)
					{
						token.ThrowIfCancellationRequested();
						AnalyzeFile(op, apiKey, files, token);
						done.Add(files.Key);
					}
					if (scanEnded && pending.Length == 0)
						break;
					if (pending.Length == 0 && token.WaitHandle.WaitOne(PollInterval))
						token.ThrowIfCancellationRequested();
				}
			}
			catch (Exception) when (token.IsCancellationRequested)
			{
				foreach (var files in Pending(op, done))
					Apply(op, files.Key, files.First().File.Cloud, new ValkyrieAnalysisResult
						{ Sha1 = files.Key, Verdict = Valkyrie.ValkyrieVerdict.Canceled, SkipReason = SkippReasonEnum.Cancelled.ToString() });
			}
			catch (Exception e)
			{
				LogHelper.Trace(TraceEventType.Error, $"Cloud analysis failed: {e}");
				error = e;
			}

			if (op.ApiKey != null)
				Raise(() => { lock (_callLock) _provider.EndScan(new EndScanRequest(op.ApiKey, op.Computers.Length, op.ScanId)); });
			op.AnalysisRunning = false;
			Save(op);
			Raise(() => ValkyrieAnalyzeCompleted?.Invoke(this, new AnalyzeCompletedEventArgs(error, error == null && token.IsCancellationRequested)));
		}

		/// <summary>The files still without a verdict, by SHA-1, that this analysis has not handled yet.</summary>
		private static IGrouping<string, (ComputerScanResult Computer, StoredFile File)>[] Pending(AggregatedScanResults op, HashSet<string> done)
		{
			return op.AllFiles().Where(x => (x.File.Cloud == CloudVerdict.NeedCheck || x.File.IsUnknown()) && !done.Contains(x.File.Sha1))
				.GroupBy(x => x.File.Sha1, StringComparer.OrdinalIgnoreCase).ToArray();
		}

		/// <summary>GetBasicInfo; when the service wants the file: upload, then poll until analysed. Then the paths.</summary>
		private void AnalyzeFile(AggregatedScanResults op, string apiKey, IGrouping<string, (ComputerScanResult Computer, StoredFile File)> files, CancellationToken token)
		{
			var sha1 = files.Key;
			var path = files.First().File.Path;
			var info = Call(p => p.GetBasicInfo(new InfoRequest(sha1, Environment.MachineName, op.ScanId, apiKey, path)));
			Check(info.ReturnCode, info.ResultMessage);
			var result = new ValkyrieAnalysisResult { Sha1 = sha1, MalwareProbability = info.MalwareProbability, IsWhiteListed = info.IsWhiteListed };
			WebVerdict? verdict = info.Presence && info.Verdict != WebVerdict.FirstSeen ? info.Verdict : (WebVerdict?)null;

			if (verdict == null && info.Upload)
			{
				Apply(op, sha1, files.First().File.Cloud, new ValkyrieAnalysisResult { Sha1 = sha1, Verdict = Valkyrie.ValkyrieVerdict.InProgress });
				try
				{
					SubmitToAutomaticResponse submitted;
					using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
						submitted = Call(p => p.SubmitToAutomaticAnalysis(new SubmitToAutomaticRequest
							{ ApiKey = apiKey, SubmitToken = info.SubmitToken, FilePath = path, EndpointId = Environment.MachineName, AptScanId = op.ScanId },
							stream, token, path));
					while (true)
					{
						var check = Call(p => p.CheckAnalysisResult(new CheckAnalysisResultRequest(submitted.AnalysisId, apiKey)));
						if (check.ReturnCode == ErrorCodesEnum.AnalysisNotFinished)
						{
							if (token.WaitHandle.WaitOne(PollInterval))
								token.ThrowIfCancellationRequested();
							continue;
						}
						if (check.ReturnCode == ErrorCodesEnum.AnalysisFailed)
						{
							result.Verdict = Valkyrie.ValkyrieVerdict.Failed;
							result.OperationStatus = Describe(check.ReturnCode, null);
							break;
						}
						Check(check.ReturnCode, null);
						verdict = check.Verdict;
						result.MalwareProbability = check.MalwareProbability;
						result.IsWhiteListed = check.IsWhiteListed;
						break;
					}
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					result.Verdict = Valkyrie.ValkyrieVerdict.Failed;
					result.SkipReason = SkippReasonEnum.FileNotFound.ToString();
					result.OperationStatus = e.Message;
				}
			}

			if (verdict != null)
				result.Verdict = ToValkyrie(verdict.Value);
			Apply(op, sha1, verdict == null ? CloudVerdict.NoVerdict_Zone_Unknown : ToCloud(verdict.Value), result);

			var paths = files.Select(x => new FilePath { MachineName = x.Computer.Name ?? Environment.MachineName, Path = x.File.Path }).ToArray();
			var answer = Call(p => p.FatSubmitFiles(new FatSubmitFilePathsRequest { ApiKey = apiKey, ScanId = op.ScanId, Sha1 = sha1, FilePaths = paths }));
			Check(answer.ReturnCode, answer.ResultMessage);
		}

		/// <summary>Records a cloud result and gives every file with that SHA-1 its verdicts.</summary>
		private static void Apply(AggregatedScanResults op, string sha1, CloudVerdict cloud, ValkyrieAnalysisResult result)
		{
			lock (op)
			{
				var now = DateTime.UtcNow;
				result.Modified = now;
				op.Verdicts[sha1] = result;
				op.FileVerdicts[sha1] = new FlcResult(sha1, cloud, now);
				foreach (var computer in op.Computers)
					computer.SetVerdict(sha1, cloud, result.Verdict, op.Elapsed);
			}
		}
	}
}
