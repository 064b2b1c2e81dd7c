// Stand-in for the maker's engine library (APTAT.Core): the scan engine facade and its result types.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Reports;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;

namespace APTAT.Core
{
	public interface IAptAtManager : IDisposable
	{
		event EventHandler<AnalyzeCompletedEventArgs> ValkyrieAnalyzeCompleted;

		AggregatedScanResults AggregatedScanResults { get; }

		IAptScanner GetAptScanner(IComputer[] targets, IDevicesSourceDescription devicesSourceDescription, ScanOptions options);
		void StopScan(Guid[] targets);
		void StartValkyrieAnalysis(string systemLogin, string systemPassword, string camLicenseId, string camUserName, string camPassword, NetworkCredential proxyCredentials, string applicationName);
		IEnumerable<FlcResult> GetModifiedFileVerdicts(DateTime? lastFlcUtcTime);
		ValkyrieVerdictBatch GetModifiedValkyrieVerdicts(DateTime? lastValkyrieTime, Dictionary<string, IModule> knownFiles, out Dictionary<string, IValkyrieAnalysisResult> hashToResult);
		Task<ReportBuildResult> BuildReportAsync(ReportType reportType, bool flag);
		string GetValkyrieDetailsLink();
		string GetValkyrieDetailsLink(string apiKey, string scanId);
		void InitEmail(string[] addresses);
		Task<IOperationResult> SubmitEmailAsync(string[] addresses);
		void UpdateFlsPorts(int udpPort, int tcpPort);
		Task OnAppClosing();
	}

	public interface IOperationResult
	{
		bool IsSucceeded { get; }
		string ErrorMessage { get; }
	}

	internal class OperationResult : IOperationResult
	{
		public bool IsSucceeded { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class ReportBuildResult
	{
		internal ReportBuildResult(string fileName, byte[] documentBytes, Exception error)
		{
			FileName = fileName;
			DocumentBytes = documentBytes;
			Error = error;
		}

		public string FileName { get; }
		public byte[] DocumentBytes { get; }
		public Exception Error { get; }
		public bool IsGenerated => Error == null && DocumentBytes != null;
	}

	public class ValkyrieVerdictBatch
	{
		public DateTime? LastModifiedDate { get; internal set; }
		public IEnumerable<IValkyrieAnalysisResult> Results { get; internal set; }
	}

	/// <summary>
	/// One scan operation: its computers, their files and the cloud analysis of those files.
	/// </summary>
	public class AggregatedScanResults
	{
		private readonly DateTime _startedUtc = DateTime.UtcNow;

		internal AggregatedScanResults(ComputerScanResult[] computers)
		{
			Computers = computers;
		}

		internal Guid OperationUid { get; } = Guid.NewGuid();
		internal DateTime Started { get; } = DateTime.Now;
		internal DateTime? Finished { get; set; }
		internal volatile bool InProgress;
		internal volatile bool AnalysisRunning;
		internal ComputerScanResult[] Computers { get; }
		internal CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();
		internal ScanKind Kind { get; set; }
		internal IDevicesSourceDescription Source { get; set; }
		internal string ApiKey { get; set; }
		internal string ScanId { get; set; }
		internal ConcurrentDictionary<Guid, bool> StoppedTargets { get; } = new ConcurrentDictionary<Guid, bool>();
		/// <summary>Cloud results per SHA-1; read and written under lock(this).</summary>
		internal Dictionary<string, ValkyrieAnalysisResult> Verdicts { get; } = new Dictionary<string, ValkyrieAnalysisResult>(StringComparer.OrdinalIgnoreCase);
		/// <summary>Cloud verdict changes per SHA-1; read and written under lock(this).</summary>
		internal Dictionary<string, FlcResult> FileVerdicts { get; } = new Dictionary<string, FlcResult>(StringComparer.OrdinalIgnoreCase);
		internal TimeSpan Elapsed => DateTime.UtcNow - _startedUtc;

		public IEnumerable<ComputerScanResult> ScanResults => Computers;

		public bool IsOperationInProgress(Guid operationUid) => operationUid == OperationUid && InProgress;

		internal IEnumerable<(ComputerScanResult Computer, StoredFile File)> AllFiles()
		{
			return Computers.SelectMany(c => c.Snapshot().Select(f => (c, f)));
		}

		internal bool IsStopped(ComputerScanResult computer)
		{
			return Cancellation.IsCancellationRequested || StoppedTargets.ContainsKey(computer.TargetUid);
		}

		internal Dictionary<string, ValkyrieAnalysisResult> VerdictsSnapshot()
		{
			lock (this)
				return new Dictionary<string, ValkyrieAnalysisResult>(Verdicts, StringComparer.OrdinalIgnoreCase);
		}

		internal StoredOperation ToStored()
		{
			var verdicts = VerdictsSnapshot();
			return new StoredOperation
			{
				OperationUid = OperationUid,
				Started = Started,
				Finished = Finished,
				ScanMethod = Kind,
				SourceType = Source?.Type ?? ETargetsDiscovererType.LocalMachine,
				SourceDescription = (Source as DevicesSourceDescription)?.Description,
				TotalComputers = Computers.Length,
				IsFailed = Computers.Any(c => c.ScanStage == AptScanStage.OperationFailed),
				IsCancelled = Cancellation.IsCancellationRequested || Computers.Any(c => c.ScanStage == AptScanStage.OperationCanceled),
				ValkyrieApiKey = ApiKey,
				ValkyrieScanId = ScanId,
				Computers = Computers.Select(c => new StoredComputerResult
				{
					TargetUid = c.TargetUid, Name = c.Name, IpAddress = c.IpAddress, IsLocal = c.IsLocal, IsOnline = c.IsOnline,
					ScanStage = c.ScanStage, StatusMessage = c.ShortStatusMessage?.ToString(),
					TotalFilesCount = c.TotalFilesCount, SafeFilesCount = c.SafeFilesCount, MalwareFilesCount = c.MalwareFilesCount,
					UnknownFilesCount = c.UnknownFilesCount, NoVerdictFilesCount = c.NoVerdictFilesCount,
					FailedToAnalyzeFilesCount = c.FailedToAnalyzeFilesCount, InAnalysisFilesCount = c.InAnalysisFilesCount,
					BadFiles = c.BadFiles.Cast<StoredFile>().Select(f =>
					{
						verdicts.TryGetValue(f.Sha1, out var v);
						return new StoredFile
						{
							Path = f.Path, Sha1 = f.Sha1, Product = f.Product, Version = f.Version, Copyright = f.Copyright,
							Description = f.Description, Signer = f.Signer, Attributes = f.Attributes, Size = f.Size,
							Created = f.Created, Modified = f.Modified, Accessed = f.Accessed, Cloud = f.Cloud,
							ValkyrieVerdict = v?.Verdict, MalwareProbability = v?.MalwareProbability, SkipReason = v?.SkipReason,
							OperationStatus = v?.OperationStatus, IsWhiteListed = v?.IsWhiteListed ?? false
						};
					}).ToList()
				}).ToList()
			};
		}
	}

	/// <summary>
	/// The progress and files of one computer of a scan operation.
	/// </summary>
	public class ComputerScanResult
	{
		private readonly List<StoredFile> _files = new List<StoredFile>();

		internal ComputerScanResult(Guid targetUid, string name, string ipAddress, bool isLocal, bool isOnline)
		{
			TargetUid = targetUid;
			Name = name;
			IpAddress = ipAddress;
			IsLocal = isLocal;
			IsOnline = isOnline;
		}

		internal string Name { get; }
		internal string IpAddress { get; }
		internal bool IsLocal { get; }
		internal bool IsOnline { get; }

		public Guid TargetUid { get; }
		public AptScanStage ScanStage { get; private set; } = AptScanStage.Pending;
		public object ShortStatusMessage { get; private set; } = "Pending";
		public double Percentage { get; private set; }
		public TimeSpan Modified { get; private set; }
		public int TotalFilesCount => Count(f => true);
		public int SafeFilesCount => Count(f => f.Cloud == CloudVerdict.Clean);
		public int MalwareFilesCount => Count(f => f.Cloud == CloudVerdict.Black_Zone_Malware);
		public int UnknownFilesCount => Count(f => f.Cloud == CloudVerdict.Clean_Zone_Unknown || f.Cloud == CloudVerdict.NeedCheck);
		public int NoVerdictFilesCount => Count(f => f.Cloud == CloudVerdict.NoVerdict_Zone_Unknown);
		public int FailedToAnalyzeFilesCount => Count(f => f.ValkyrieVerdict == ValkyrieVerdict.Failed);
		internal int InAnalysisFilesCount => Count(f => f.ValkyrieVerdict == ValkyrieVerdict.InProgress);

		/// <summary>Every file whose verdict is not Clean.</summary>
		public IEnumerable<IModule> BadFiles => Snapshot().Where(f => f.Cloud != CloudVerdict.Clean).ToArray();

		internal StoredFile[] Snapshot()
		{
			lock (_files)
				return _files.ToArray();
		}

		internal void Add(StoredFile file, double percentage, TimeSpan modified)
		{
			lock (_files)
			{
				_files.Add(file);
				Percentage = percentage;
				Modified = modified;
			}
		}

		internal void SetStage(AptScanStage stage, string message, double percentage, TimeSpan modified)
		{
			lock (_files)
			{
				ScanStage = stage;
				ShortStatusMessage = message;
				Percentage = percentage;
				Modified = modified;
			}
		}

		/// <summary>Sets the verdicts of every file with the given SHA-1; true when there was one.</summary>
		internal bool SetVerdict(string sha1, CloudVerdict cloud, ValkyrieVerdict? valkyrie, TimeSpan modified)
		{
			lock (_files)
			{
				var files = _files.Where(f => string.Equals(f.Sha1, sha1, StringComparison.OrdinalIgnoreCase)).ToArray();
				foreach (var file in files)
				{
					file.Cloud = cloud;
					file.ValkyrieVerdict = valkyrie;
				}
				if (files.Length > 0)
					Modified = modified;
				return files.Length > 0;
			}
		}

		private int Count(Func<StoredFile, bool> predicate)
		{
			lock (_files)
				return _files.Count(predicate);
		}
	}
}
