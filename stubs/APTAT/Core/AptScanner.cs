// Stand-in for the maker's engine library (APTAT.Core): the scanner. This computer is scanned for real (executable
// files: SHA-1, size, dates, attributes, version info, cloud verdict); deploying the scanner to other computers is
// not rebuilt, so they end in OperationFailed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using APTAT.Common;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Extensions;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;

namespace APTAT.Core
{
	internal class AptScanner : IAptScanner
	{
		private static readonly HashSet<string> Executables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{ ".exe", ".dll", ".sys", ".scr", ".com", ".cpl", ".ocx", ".msi", ".bat", ".cmd", ".ps1", ".vbs", ".js" };

		private readonly AptAtManager _manager;
		private readonly IComputer[] _targets;
		private readonly IDevicesSourceDescription _source;
		private readonly ScanOptions _options;
		private readonly Dictionary<string, CloudVerdict> _lookups = new Dictionary<string, CloudVerdict>(StringComparer.OrdinalIgnoreCase);

		public AptScanner(AptAtManager manager, IComputer[] targets, IDevicesSourceDescription source, ScanOptions options)
		{
			_manager = manager;
			_targets = targets;
			_source = source;
			_options = options;
		}

		public event EventHandler<ScanStartedEventArgs> ScanStarted;
		public event EventHandler<ComputerScanCompletedEventArgs> ComputerScanCompleted;
		public event EventHandler<ScanCompletedEventArgs> ScanCompleted;

		public void BeginScan(string camLogin, SecureString camPassword, string camLicenseId, object userState)
		{
			Task.Run(() => Run(camLogin, camPassword, camLicenseId));
		}

		public void Dispose()
		{
			ScanStarted = null;
			ComputerScanCompleted = null;
			ScanCompleted = null;
		}

		private void Run(string camLogin, SecureString camPassword, string camLicenseId)
		{
			var computers = _targets.Select(t => t as DeploymentTarget).Select(t => new ComputerScanResult(
				t?.Uid ?? Guid.NewGuid(), t?.Name ?? t?.DnsName, t?.IPAddress, t?.IsLocalComputer == true, t?.IsOnline == true)).ToArray();
			var op = new AggregatedScanResults(computers) { Kind = _options.Kind, Source = _source, InProgress = true };
			_manager.Begin(op);
			AptAtManager.Raise(() => ScanStarted?.Invoke(this, new ScanStartedEventArgs
				{ OperationUid = op.OperationUid, CamLogin = camLogin, CamPassword = camPassword, CamLicenceID = camLicenseId }));

			foreach (var computer in computers)
			{
				try
				{
					if (op.IsStopped(computer))
						computer.SetStage(AptScanStage.OperationCanceled, "Scan operation was canceled.", computer.Percentage, op.Elapsed);
					else if (computer.IsLocal)
						ScanLocal(op, computer);
					else
						computer.SetStage(AptScanStage.OperationFailed, "Deploying the scanner to other computers is not available in this build.", 100, op.Elapsed);
				}
				catch (Exception e)
				{
					LogHelper.Trace(TraceEventType.Error, $"Scan of {computer.Name} failed: {e}");
					computer.SetStage(AptScanStage.OperationFailed, e.Message, 100, op.Elapsed);
				}
				AptAtManager.Raise(() => ComputerScanCompleted?.Invoke(this, new ComputerScanCompletedEventArgs(computer)));
			}

			op.Finished = DateTime.Now;
			op.InProgress = false;
			_manager.Save(op);
			AptAtManager.Raise(() => ScanCompleted?.Invoke(this, new ScanCompletedEventArgs()));
		}

		private void ScanLocal(AggregatedScanResults op, ComputerScanResult computer)
		{
			computer.SetStage(AptScanStage.ScanInProgress, "Collecting files", 0, op.Elapsed);
			var paths = new List<string>();
			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = FileAttributes.ReparsePoint };
			foreach (var root in Roots().Where(Directory.Exists))
			{
				foreach (var path in Directory.EnumerateFiles(root, "*", options))
				{
					if (op.IsStopped(computer))
						break;
					if (Executables.Contains(Path.GetExtension(path)) && seen.Add(path))
						paths.Add(path);
				}
			}

			computer.SetStage(AptScanStage.ScanInProgress, "Scanning files", 0, op.Elapsed);
			for (var i = 0; i < paths.Count; i++)
			{
				if (op.IsStopped(computer))
				{
					computer.SetStage(AptScanStage.OperationCanceled, "Scan operation was canceled.", computer.Percentage, op.Elapsed);
					return;
				}
				var module = Inspect(paths[i]);
				if (module == null)
					continue;
				module.Cloud = LookUp(op, module);
				lock (op)
				{
					// A SHA-1 the cloud analysis already answered gets that verdict at once.
					if (op.FileVerdicts.TryGetValue(module.Sha1, out var known))
					{
						module.Cloud = known.Cloud;
						module.ValkyrieVerdict = op.Verdicts.TryGetValue(module.Sha1, out var result) ? result.Verdict : null;
					}
					computer.Add(module, 99.0 * (i + 1) / paths.Count, op.Elapsed);
				}
			}
			computer.SetStage(AptScanStage.OperationCompleted, $"Scan completed: {computer.TotalFilesCount} files.", 100, op.Elapsed);
		}

		/// <summary>Quick: startup, application-data and temp folders; Full: every fixed drive; Custom: the given folders.</summary>
		private IEnumerable<string> Roots()
		{
			var quick = new[]
			{
				Environment.GetFolderPath(Environment.SpecialFolder.Startup),
				Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup),
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				Path.GetTempPath()
			}.Where(p => !string.IsNullOrEmpty(p));
			switch (_options.Kind)
			{
				case ScanKind.Full:
					return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.RootDirectory.FullName);
				case ScanKind.Custom:
					// A drive comes as "C:", which alone would mean the current folder of that drive.
					return _options.Folders.Where(f => !string.IsNullOrEmpty(f)).Select(f => f.EndsWith(":") ? f + Path.DirectorySeparatorChar : f)
						.Concat(_options.ScanCriticalAreas ? quick : new string[0]);
				default:
					return quick;
			}
		}

		private static StoredFile Inspect(string path)
		{
			try
			{
				var info = new FileInfo(path);
				string sha1;
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
					sha1 = SHA1.HashData(stream).ToHex();
				FileVersionInfo version = null;
				try
				{
					version = FileVersionInfo.GetVersionInfo(path);
				}
				catch (Exception)
				{
					// No version information on this file or platform.
				}
				return new StoredFile
				{
					Path = info.FullName, Size = info.Length, Created = info.CreationTime, Modified = info.LastWriteTime,
					Accessed = info.LastAccessTime, Attributes = info.Attributes.ToString(), Sha1 = sha1,
					Product = version?.ProductName, Version = version?.ProductVersion ?? version?.FileVersion,
					Copyright = version?.LegalCopyright, Description = version?.FileDescription, Cloud = CloudVerdict.NeedCheck
				};
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return null;
			}
		}

		/// <summary>The file's verdict from the web service while a cloud analysis runs; NeedCheck otherwise.</summary>
		private CloudVerdict LookUp(AggregatedScanResults op, StoredFile module)
		{
			var apiKey = op.ApiKey;
			if (apiKey == null)
				return CloudVerdict.NeedCheck;
			if (_lookups.TryGetValue(module.Sha1, out var verdict))
				return verdict;
			try
			{
				var info = _manager.Call(p => p.GetBasicInfo(new InfoRequest(module.Sha1, Environment.MachineName, op.ScanId, apiKey, module.Path)));
				verdict = info.ReturnCode == ErrorCodesEnum.Success && info.Presence ? AptAtManager.ToCloud(info.Verdict) : CloudVerdict.NeedCheck;
			}
			catch (Exception e)
			{
				LogHelper.Trace(TraceEventType.Warning, $"Verdict lookup of {module.Path} failed: {e.Message}");
				verdict = CloudVerdict.NeedCheck;
			}
			return _lookups[module.Sha1] = verdict;
		}
	}
}
