// Stand-in for the maker's engine library (APTAT.Core): the JSON store of scan operations and e-mail addresses
// the engine keeps in its data folder (the program's DataService reads it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore.Directory;

namespace APTAT.Core
{
	public class ScanStore
	{
		private static readonly object Sync = new object();
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };
		private readonly string _scansFile;
		private readonly string _emailsFile;

		public ScanStore(string dataFolder)
		{
			_scansFile = Path.Combine(dataFolder, "scans.json");
			_emailsFile = Path.Combine(dataFolder, "emails.json");
		}

		/// <summary>Newest first; empty when there is no file.</summary>
		public StoredOperation[] LoadOperations()
		{
			return Read<StoredOperation[]>(_scansFile)?.OrderByDescending(o => o.Started).ToArray() ?? new StoredOperation[0];
		}

		/// <summary>Inserts the operation or replaces the one with the same OperationUid.</summary>
		public void SaveOperation(StoredOperation op)
		{
			lock (Sync)
			{
				var all = LoadOperations().Where(o => o.OperationUid != op.OperationUid).Append(op);
				Write(_scansFile, all.OrderByDescending(o => o.Started).ToArray());
			}
		}

		public string[] LoadEmails()
		{
			return Read<string[]>(_emailsFile) ?? new string[0];
		}

		public void SaveEmails(string[] addresses)
		{
			Write(_emailsFile, addresses ?? new string[0]);
		}

		private static T Read<T>(string file) where T : class
		{
			lock (Sync)
				return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), Options) : null;
		}

		private static void Write<T>(string file, T value)
		{
			lock (Sync)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
				var temp = file + ".tmp";
				File.WriteAllText(temp, JsonSerializer.Serialize(value, Options));
				File.Move(temp, file, true);
			}
		}
	}

	public class StoredOperation
	{
		public Guid OperationUid { get; set; }
		public DateTime Started { get; set; }
		public DateTime? Finished { get; set; }
		public ScanKind ScanMethod { get; set; }
		public ETargetsDiscovererType SourceType { get; set; }
		public string SourceDescription { get; set; }
		public int TotalComputers { get; set; }
		public bool IsFailed { get; set; }
		public bool IsCancelled { get; set; }
		public string ValkyrieApiKey { get; set; }
		public string ValkyrieScanId { get; set; }
		public List<StoredComputerResult> Computers { get; set; } = new List<StoredComputerResult>();
	}

	public class StoredComputerResult
	{
		public Guid TargetUid { get; set; }
		public string Name { get; set; }
		public string IpAddress { get; set; }
		public bool IsLocal { get; set; }
		public bool IsOnline { get; set; }
		public AptScanStage ScanStage { get; set; }
		public string StatusMessage { get; set; }
		public int TotalFilesCount { get; set; }
		public int SafeFilesCount { get; set; }
		public int MalwareFilesCount { get; set; }
		public int UnknownFilesCount { get; set; }
		public int NoVerdictFilesCount { get; set; }
		public int FailedToAnalyzeFilesCount { get; set; }
		public int InAnalysisFilesCount { get; set; }
		public List<StoredFile> BadFiles { get; set; } = new List<StoredFile>();
	}

	/// <summary>
	/// A file the scan found, as the engine keeps it and stores it.
	/// </summary>
	public class StoredFile : IModule
	{
		public string Path { get; set; }
		public string Sha1 { get; set; }
		public string Product { get; set; }
		public string Version { get; set; }
		public string Copyright { get; set; }
		public string Description { get; set; }
		public string Signer { get; set; }
		public string Attributes { get; set; }
		public long Size { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
		public DateTime Accessed { get; set; }
		public CloudVerdict Cloud { get; set; }
		public ValkyrieVerdict? ValkyrieVerdict { get; set; }
		public float? MalwareProbability { get; set; }
		public string SkipReason { get; set; }
		public string OperationStatus { get; set; }
		public bool IsWhiteListed { get; set; }

		public bool IsUnknown() => Cloud == CloudVerdict.Clean_Zone_Unknown || Cloud == CloudVerdict.NoVerdict_Zone_Unknown;
	}
}
