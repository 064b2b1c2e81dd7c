using System.Security.Cryptography;
using System.Text;
using APTAT.Core;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Services;
using Valkyrie.WebApiProvider;
using Xunit;

namespace Security.Tests.ProgramTests
{
	/// <summary>
	/// A local scan through the engine stand-in, read back through AptService as the main view model reads it.
	/// The scan is driven as AptService.BeginScan drives it, whose event handlers need the WPF dispatcher.
	/// </summary>
	[Collection(ValkyrieServerCollection.Name)]
	public class ScanTests
	{
		readonly ValkyrieServerFixture _server;

		public ScanTests(ValkyrieServerFixture server)
		{
			_server = server;
		}

		[Fact]
		public async Task LocalScanFindsEicarAsMalwareReportsItAndLinksTheCloudScan()
		{
			var root = Directory.CreateTempSubdirectory("scan").FullName;
			try
			{
				var folder = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
				var eicar = Path.Combine(folder, "eicar.com");
				File.WriteAllText(eicar, string.Concat(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$", "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*"));
				File.WriteAllText(Path.Combine(folder, "clean.exe"), "clean " + Guid.NewGuid());
				var sha1 = Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(eicar)));

				var provider = new ValkyrieWebApiProvider();
				provider.SetBaseUri(_server.BaseUri);
				var manager = new AptAtManager(provider, Path.Combine(root, "data"));
				var analysed = new TaskCompletionSource<AnalyzeCompletedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
				manager.ValkyrieAnalyzeCompleted += (s, e) => analysed.TrySetResult(e);
				// Subscribed after the test's handler: AptService's own handler needs the WPF dispatcher.
				using var service = new AptService(manager, null, null);

				var operationUid = Guid.Empty;
				var target = new DeploymentTarget { IsLocalComputer = true, IsOnline = true, Name = Environment.MachineName, Uid = Guid.NewGuid() };
				var scanner = manager.GetAptScanner(new IComputer[] { target },
					new DevicesSourceDescription { Type = ETargetsDiscovererType.LocalScan, Description = "localhost" },
					new ScanOptions(null, null, new[] { folder }, false, null, null, false));
				scanner.ScanStarted += (s, e) =>
				{
					operationUid = e.OperationUid;
					manager.StartValkyrieAnalysis(null, null, null, null, null, null, "Security");
				};
				scanner.BeginScan(null, null, null, null);
				var end = await analysed.Task.WaitAsync(TimeSpan.FromSeconds(30));
				Assert.Null(end.Error);
				Assert.False(end.Cancelled);

				var result = service.GetModifiedResultsForOperation(operationUid, null, null, null);
				Assert.True(result.OperationCompleted);
				var computer = Assert.Single(result.Computers);
				Assert.Equal((target.Uid, ScanStage.OperationCompleted), (computer.TargetUid, computer.ScanStage));
				Assert.Equal((2, 1, 1), (computer.TotalFilesCount, computer.MalwareFilesCount, computer.CleanFilesCount));
				var bad = Assert.Single(computer.BadFiles);
				Assert.Equal((eicar, CloudVerdict.Black_Zone_Malware), (bad.Name, bad.Cloud));
				var verdicts = result.Files.Where(f => sha1.Equals(f.Sha1, StringComparison.OrdinalIgnoreCase)).ToArray();
				Assert.Contains(verdicts, f => f.FlsVerdict == CloudVerdict.Black_Zone_Malware);
				Assert.Contains(verdicts, f => f.ValkyrieAnalysisResult?.Verdict == ValkyrieVerdict.Malware);

				// The next poll, from the newest dates seen, brings nothing.
				var next = service.GetModifiedResultsForOperation(operationUid, computer.Modified,
					result.Files.Max(f => f.FlsVerdictModifiedDate), result.Files.Max(f => f.ValkyrieModifiedDate));
				Assert.Empty(next.Computers);
				Assert.Empty(next.Files);

				var link = service.GetValkyrieDetailsLink();
				Assert.StartsWith(new Uri(_server.BaseUri, "scan_details?").ToString(), link);
				using (var http = new HttpClient())
					Assert.Contains(eicar, await http.GetStringAsync(link));

				foreach (var kind in Enum.GetValues<ReportKind>())
				{
					var report = await service.BuildReportAsync(kind);
					Assert.True(report.IsGenerated, kind.ToString());
					var html = Encoding.UTF8.GetString(report.DocumentBytes);
					var name = kind.ToString();
					Assert.Contains(name.StartsWith("Executive") ? "Executive summary" : name.Contains("PerDevice") ? "per device" : "per program", html);
					Assert.Equal(name.EndsWith("WithValkyrie"), html.Contains("Cloud analysis details"));
					Assert.Equal(!name.StartsWith("Executive"), html.Contains(eicar));
				}
				await Assert.ThrowsAsync<ArgumentException>(() => service.BuildReportAsync((ReportKind)99));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public async Task WithoutAScanThereIsNoReportAndNoLink()
		{
			using var service = new AptService(new AptAtManager(_server.Provider, Path.GetTempPath()), null, null);
			var report = await service.BuildReportAsync(ReportKind.Executive);
			Assert.False(report.IsGenerated);
			Assert.NotNull(report.Exception);
			Assert.Null(service.GetValkyrieDetailsLink());
		}
	}
}
