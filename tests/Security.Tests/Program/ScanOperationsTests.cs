/*
 * Writes two operations into a ScanStore in a temp folder and composes ScanOperationsManager,
 * DataService and AptService through the CompositionHelper singleton. It then checks the
 * previous-scan list: order, headers, detail links, keyword filtering, per-computer details and
 * the e-mail from AptService. The composition is reset before registering and again in finally, so
 * its registrations do not carry into other tests; the store folder is deleted there as well.
 */
using APTAT.Common.CompositionHelper;
using APTAT.Core;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore.Directory;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Services;
using Valkyrie.WebApiProvider;
using Xunit;

namespace Security.Tests.ProgramTests
{
	/// <summary>
	/// Previous scans: ScanOperationsManager over DataService over the engine's scan store, composed as App.OnStartup does.
	/// </summary>
	public class ScanOperationsTests
	{
		/// <summary>
		/// A null verdict means no analysis answer is stored for the file.
		/// </summary>
		static StoredFile BadFile(string sha1, CloudVerdict cloud, ValkyrieVerdict? verdict) =>
			new StoredFile { Path = "C:\\apps\\" + sha1 + ".exe", Sha1 = sha1, Cloud = cloud, ValkyrieVerdict = verdict };

		[Fact]
		public void PreviousScansComeFromTheStoreWithHeadersLinksDetailsAndEmail()
		{
			var data = Directory.CreateTempSubdirectory("store").FullName;
			var composition = CompositionHelper.Instance;
			try
			{
				var quickUid = Guid.NewGuid();
				var fullUid = Guid.NewGuid();
				var store = new ScanStore(data);
				store.SaveOperation(new StoredOperation
				{
					OperationUid = quickUid, Started = DateTime.Now.AddHours(-1), ScanMethod = ScanKind.Quick,
					SourceType = ETargetsDiscovererType.LocalMachine, SourceDescription = "localhost", TotalComputers = 2,
					ValkyrieApiKey = "key-1", ValkyrieScanId = "scan-1",
					Computers =
					{
						new StoredComputerResult
						{
							// Five files were scanned and four are listed (malware, unknown, in
							// analysis, failed), so the fifth counts as clean in the details.
							Name = "PC-1", ScanStage = AptScanStage.OperationCompleted, TotalFilesCount = 5,
							BadFiles =
							{
								BadFile("m", CloudVerdict.Black_Zone_Malware, null), BadFile("u", CloudVerdict.Clean_Zone_Unknown, null),
								BadFile("p", CloudVerdict.NoVerdict_Zone_Unknown, ValkyrieVerdict.InProgress),
								BadFile("f", CloudVerdict.NoVerdict_Zone_Unknown, ValkyrieVerdict.Failed)
							}
						},
						new StoredComputerResult { Name = "PC-2", ScanStage = AptScanStage.OperationFailed }
					}
				});
				// A cancelled operation with no computers and no scan id, started later so it is
				// listed first.
				store.SaveOperation(new StoredOperation
				{
					OperationUid = fullUid, Started = DateTime.Now, ScanMethod = ScanKind.Full, SourceType = ETargetsDiscovererType.Workgroup,
					SourceDescription = "LAB", IsCancelled = true, ValkyrieApiKey = "key-1"
				});

				var provider = new ValkyrieWebApiProvider();
				provider.SetBaseUri(new Uri("http://127.0.0.1:5080/"));
				// The provider only needs a base URI to build links here; AptService's other two
				// dependencies are passed as null.
				var aptService = new AptService(new AptAtManager(provider, data), null, null);
				composition.Reset();
				composition.RegisterInstance(new ScanStore(data));
				composition.RegisterInstance<IAptService>(aptService);
				// DataService is resolved only after ScanStore is registered, and is then
				// registered as the IDataService instance.
				composition.RegisterInstance<IDataService>(composition.Resolve<DataService>());
				composition.RegisterType<IScanOperationsManager, ScanOperationsManager>();
				composition.RegisterType<IScanOperationCollection, ScanOperationCollection>();
				var manager = composition.Resolve<IScanOperationsManager>();

				// The e-mail is empty until InitEmail, then the first address given.
				Assert.Equal("", manager.GetEmail());
				aptService.InitEmail(new[] { "first@example.test", "second@example.test" });
				Assert.Equal("first@example.test", manager.GetEmail());

				Assert.True(manager.HasPreviousScans());
				// A store over a folder that does not exist reports no previous scans.
				Assert.False(new ScanOperationsManager(new DataService(new ScanStore(Path.Combine(data, "none"))), aptService).HasPreviousScans());

				// A null keyword lists every operation, newest first.
				manager.GetPreviousScans(null);
				var all = manager.OperationCollection;
				Assert.Equal(new[] { fullUid, quickUid }, all.Select(o => o.OperationUid));
				var full = (ScanOperation)all[0];
				var quick = (ScanOperation)all[1];
				// Only the operation with a stored scan id gets a link, which AptService builds
				// from the API key and scan id on the provider's base URI.
				Assert.Equal(aptService.GetValkyrieDetailsLink("key-1", "scan-1"), quick.ValkyrieOperationInfo.DetailedLink);
				Assert.StartsWith("http://127.0.0.1:5080/scan_details?", quick.ValkyrieOperationInfo.DetailedLink);
				Assert.True(quick.ValkyrieDetailsLinkAvailable);
				Assert.Null(full.ValkyrieOperationInfo.DetailedLink);
				// The headers count only the completed computer, one of two, and list its file
				// categories; the cancelled operation shows a cancel header and an empty second
				// line.
				Assert.Equal(("Computers scanned: 1.", "Total files scanned: 5. Unknown: 1. Malicious: 1. In Analysis: 1. Not Analyzed: 1. ", "Local Computer", "Quick Scan"),
					(quick.ScanHeader, quick.ScanHeader2Full, quick.ScanTypeStr, quick.ScanMethodStr));
				Assert.Equal(("Scan Canceled.", "", "Workgroup", "Full Scan"), (full.ScanHeader, full.ScanHeader2Full, full.ScanTypeStr, full.ScanMethodStr));

				// Keywords match the source description or the scan method text in any case; the
				// collection read earlier still holds both items.
				manager.GetPreviousScans("lab");
				Assert.Equal(fullUid, Assert.Single(manager.OperationCollection).OperationUid);
				manager.GetPreviousScans("QUICK");
				Assert.Equal(quickUid, Assert.Single(manager.OperationCollection).OperationUid);
				Assert.Equal(2, all.Count);

				// The details keep a reference to the operation passed in, and stored stages map
				// to app stages.
				var details = quick.LoadDetailsFunc(quick);
				Assert.Same(quick, details.ScanOperation);
				Assert.Equal(new[] { ScanStage.OperationCompleted, ScanStage.OperationFailed }, details.ComputerResults.Select(c => c.ScanStage));
				var pc = details.ComputerResults[0];
				Assert.Equal("PC-1", pc.Name);
				// Each category counts one; the unlisted fifth file is the clean one.
				Assert.Equal((1, 1, 1, 1, 1), (pc.CleanFilesCount, pc.MalwareFilesCount, pc.UnknownFilesCount, pc.InAnalysisFilesCount, pc.NotAnalyzedFilesCount));
				Assert.Equal(ValkyrieVerdict.InProgress, pc.BadFiles.Single(f => f.Sha1 == "p").ValkyrieVerdictValue);
			}
			finally
			{
				composition.Reset();
				Directory.Delete(data, true);
			}
		}
	}
}
