/*
 * Runs a real local scan of a temp folder through AptAtManager against a server fixture shared by
 * the collection. It waits for the cloud analysis to end with a licence error, then reads the
 * results, link and reports through AptService. A second test shows AptService and ReportViewModel
 * with no scan at all. Handlers go on the manager before AptService is built, and ScanStarted
 * starts the analysis, as AptService.BeginScan does.
 */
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
		/// <summary>
		/// Fixture shared across the collection; it supplies the base URI and a ready provider.
		/// </summary>
		readonly ValkyrieServerFixture _server;

		public ScanTests(ValkyrieServerFixture server)
		{
			_server = server;
		}

		/// <summary>
		/// The analysis gets what AptService.StartValkyrieAnalysis hands over: no CAM credentials, and the free licence
		/// (refused, so null) or a licence id typed in the sign-in dialog (refused by the service).
		/// </summary>
		[Theory]
		[InlineData(null, "CAM LICENSE REQUIRED")]
		[InlineData("typed-licence-id", "The licence server refused the licence")]
		public async Task LocalScanListsTheFilesAndTheCloudAnalysisEndsForWantOfALicence(string typedLicenseId, string expectedError)
		{
			var root = Directory.CreateTempSubdirectory("scan").FullName;
			try
			{
				var folder = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
				var eicar = Path.Combine(folder, "eicar.com");
				// One file holds the standard antivirus test string and the other random text, so
				// the clean file's hash differs on each run.
				File.WriteAllText(eicar, string.Concat(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$", "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*"));
				var clean = Path.Combine(folder, "clean.exe");
				File.WriteAllText(clean, "clean " + Guid.NewGuid());
				// Lowercase hex SHA-1 of the content, the form the rows are expected to carry.
				string Sha1(string path) => Convert.ToHexStringLower(SHA1.HashData(File.ReadAllBytes(path)));

				var provider = new ValkyrieWebApiProvider();
				provider.SetBaseUri(_server.BaseUri);
				var manager = new AptAtManager(provider, Path.Combine(root, "data"));
				// Continuations run asynchronously, so the awaiting test does not resume inside
				// the manager's event raise.
				var analysed = new TaskCompletionSource<AnalyzeCompletedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
				manager.ValkyrieAnalyzeCompleted += (s, e) => analysed.TrySetResult(e);
				// Subscribed after the test's handler: AptService's own handler needs the WPF dispatcher.
				using var service = new AptService(manager, null, null);

				// Set from ScanStarted, then used to poll and read the operation.
				var operationUid = Guid.Empty;
				var target = new DeploymentTarget { IsLocalComputer = true, IsOnline = true, Name = Environment.MachineName, Uid = Guid.NewGuid() };
				// Only the folder list is given; the other options are null or false.
				var scanner = manager.GetAptScanner(new IComputer[] { target },
					new DevicesSourceDescription { Type = ETargetsDiscovererType.LocalScan, Description = "localhost" },
					new ScanOptions(null, null, new[] { folder }, false, null, null, false));
				scanner.ScanStarted += (s, e) =>
				{
					operationUid = e.OperationUid;
					// With no typed id, the free licence is requested; the theory expects it to be
					// refused and so null.
					var licenseId = typedLicenseId ?? new CamLicenseProvider(new MachineKeyProvider(), false).TryGetFreeLicense(null);
					manager.StartValkyrieAnalysis(null, null, licenseId, null, null, null, "Security");
				};
				scanner.BeginScan(null, null, typedLicenseId, null);
				// WaitAsync throws TimeoutException if the analysis has not ended within 30
				// seconds.
				var end = await analysed.Task.WaitAsync(TimeSpan.FromSeconds(30));
				Assert.Equal(expectedError, end.Error?.Message);
				// The end of the analysis is not the end of the operation, so the in-progress flag
				// is polled before reading results.
				while (manager.AggregatedScanResults.IsOperationInProgress(operationUid))
					await Task.Delay(50);

				var result = service.GetModifiedResultsForOperation(operationUid, null, null, null);
				Assert.True(result.OperationCompleted);
				var computer = Assert.Single(result.Computers);
				Assert.Equal((target.Uid, ScanStage.OperationCompleted, 2), (computer.TargetUid, computer.ScanStage, computer.TotalFilesCount));
				// Ordered by name, so clean.exe comes before eicar.com.
				Assert.Equal(new[] { (clean, Sha1(clean), new FileInfo(clean).Length), (eicar, Sha1(eicar), new FileInfo(eicar).Length) },
					computer.BadFiles.Select(f => (f.Name, f.Sha1, f.Size)).OrderBy(f => f.Name));
				// Since the analysis ended with an error, both files stay NeedCheck with no
				// analysis result and no details link.
				Assert.All(computer.BadFiles, f => Assert.Equal(CloudVerdict.NeedCheck, f.Cloud));
				Assert.DoesNotContain(result.Files, f => f.ValkyrieAnalysisResult != null);
				Assert.Null(service.GetValkyrieDetailsLink());

				// Each ReportKind gives HTML. Only the executive report leaves out file paths, and
				// none has a cloud details section because no analysis finished.
				foreach (var kind in Enum.GetValues<ReportKind>())
				{
					var report = await service.BuildReportAsync(kind);
					Assert.True(report.IsGenerated, kind.ToString());
					var html = Encoding.UTF8.GetString(report.DocumentBytes);
					var name = kind.ToString();
					Assert.Contains(name.StartsWith("Executive") ? "Executive summary" : name.Contains("PerDevice") ? "per device" : "per program", html);
					Assert.Equal(!name.StartsWith("Executive"), html.Contains(eicar));
					Assert.DoesNotContain("Cloud analysis details", html);
				}
				// A value outside the enum is rejected with ArgumentException.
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
			// The temp path holds no scan, so the report is returned with an exception instead of
			// throwing.
			using var service = new AptService(new AptAtManager(_server.Provider, Path.GetTempPath()), null, null);
			var report = await service.BuildReportAsync(ReportKind.Executive);
			Assert.False(report.IsGenerated);
			Assert.NotNull(report.Exception);
			Assert.Null(service.GetValkyrieDetailsLink());

			// The report view shows why there is no report.
			var storage = new StorageService();
			// The view reads the report kind from storage, so it is stored first.
			storage.SetValue("ReportKind", ReportKind.Executive);
			var view = new ReportViewModel(service, storage);
			view.ViewLoadedCommand.Execute(null);
			// Loading builds the report in the background; this waits up to about five seconds for
			// the error.
			for (var i = 0; view.Error == null && i < 200; i++)
				await Task.Delay(25);
			Assert.Equal(("There is no scan to report on.", false), (view.Error, view.IsBusy));
		}
	}
}
