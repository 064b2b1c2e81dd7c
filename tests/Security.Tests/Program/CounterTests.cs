/*
 * Checks how a result row turns a cloud verdict and a later analysis verdict into the verdict it
 * shows. It also checks how a computer row turns polled scan results and file verdicts into count
 * changes gathered in a ScanCounterDiff, and how ScanCounterManager adds those diffs up into
 * totals, percentages and selection. Rows are built through the two static helpers. Each diff is
 * handed to the manager only after a row has filled it, so the manager sees the changes in the
 * order they happen.
 */
using APTAT.Application.Models.Apt;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using CALVIVAN.Application.Models;
using Xunit;

namespace Security.Tests.ProgramTests
{
	/// <summary>
	/// The result rows (ThreatInfoItem) and the counters (ScanCounterManager) as MainViewModel drives them while polling.
	/// </summary>
	public class CounterTests
	{
		/// <summary>
		/// Minimal settable IValkyrieAnalysisResult, so a file verdict context can carry an
		/// analysis with a chosen verdict and probability.
		/// </summary>
		class Analysis : IValkyrieAnalysisResult
		{
			public string Sha1 { get; set; }
			public ValkyrieVerdict Verdict { get; set; }
			public float? MalwareProbability { get; set; }
			public string SkipReason { get; set; }
			public string OperationStatus { get; set; }
			public bool IsWhiteListed { get; set; }
		}

		/// <summary>
		/// The file name is made from the hash, and the cloud verdict is the only verdict set; the
		/// analysis verdict stays at its default until a test assigns it.
		/// </summary>
		static ThreatInfoItem FileRow(string sha1, CloudVerdict cloud) => new ThreatInfoItem(new BadFileItem { Name = "/apps/" + sha1, Sha1 = sha1, Cloud = cloud });

		/// <summary>
		/// Online computer row with a fresh Uid; the starting stage decides whether later count and
		/// status calls still change it.
		/// </summary>
		static ThreatInfoItem Computer(ScanStage stage) =>
			new ThreatInfoItem(new DeploymentTarget { Name = "PC-1", IPAddress = "10.0.0.5", IsOnline = true, Uid = Guid.NewGuid() }) { ScanStage = stage };

		/// <summary>
		/// Per the cases, a malware cloud verdict beats a clean analysis and a plain clean cloud
		/// verdict beats a malware analysis, while an unknown-zone cloud verdict lets the analysis
		/// decide. Failed and Canceled both show NotAnalyzed, and a check is still wanted only for
		/// Canceled, InProgress, or NeedCheck with no analysis yet.
		/// </summary>
		[Theory]
		[InlineData(CloudVerdict.Black_Zone_Malware, ValkyrieVerdict.Clean, UiFinalVerdict.Malware, false)]
		[InlineData(CloudVerdict.Clean, ValkyrieVerdict.Malware, UiFinalVerdict.Clean, false)]
		[InlineData(CloudVerdict.Clean_Zone_Unknown, ValkyrieVerdict.Clean, UiFinalVerdict.Clean, false)]
		[InlineData(CloudVerdict.NoVerdict_Zone_Unknown, ValkyrieVerdict.PotentiallyUnwanted, UiFinalVerdict.Malware, false)]
		[InlineData(CloudVerdict.NoVerdict_Zone_Unknown, ValkyrieVerdict.Failed, UiFinalVerdict.NotAnalyzed, false)]
		[InlineData(CloudVerdict.Clean_Zone_Unknown, ValkyrieVerdict.Canceled, UiFinalVerdict.NotAnalyzed, true)]
		[InlineData(CloudVerdict.NeedCheck, ValkyrieVerdict.InProgress, UiFinalVerdict.InProgress, true)]
		[InlineData(CloudVerdict.Clean_Zone_Unknown, ValkyrieVerdict.Unknown, UiFinalVerdict.Unknown, false)]
		[InlineData(CloudVerdict.NeedCheck, null, UiFinalVerdict.Unknown, true)]
		public void FileVerdictAndCloudCheck(CloudVerdict cloud, ValkyrieVerdict? analysis, UiFinalVerdict verdict, bool shouldCheck)
		{
			var file = FileRow("ab", cloud);
			// A null case leaves the analysis verdict unassigned, to test the row before any
			// analysis answer.
			if (analysis != null)
				file.ValkyrieVerdict = analysis.Value;
			Assert.Equal((verdict, shouldCheck), (file.FinalVerdict, file.ShouldCheckOnValkyrie));
		}

		[Fact]
		public void ComputerCountsFollowProgressThenItsFilesAndFeedTheCounters()
		{
			var counters = new ScanCounterManager(new ScanCounterFactory());
			var computer = Computer(ScanStage.Pending);
			var statusChanges = 0;
			computer.ScanStatusUpdated = () => statusChanges++;

			var diff = new ScanCounterDiff();
			// Half way through 4 files, with 1 clean and 1 malware, the other 2 count as unknown
			// and as new unknowns; the expected 40 is 80 percent of the reported 50.
			computer.UpdateCounters(new ScanResultItem { ScanStage = ScanStage.ScanInProgress, Percentage = 50, TotalFilesCount = 4, CleanFilesCount = 1, MalwareFilesCount = 1 }, diff);
			Assert.Equal((1, 1, 2, 2), (diff.CleanDiff, diff.MalwareDiff, diff.UnknownDiff, diff.NewUnknownFilesCount));
			Assert.Equal(40, computer.TotalProgressPercentage);
			// The manager sees only what the diff holds, so the row must fill it before this call.
			counters.UpdateCounters(diff);

			// Scan of the computer completed: from now on its files decide; the ones not listed are clean.
			computer.AddFile(FileRow("AB", CloudVerdict.Black_Zone_Malware));
			computer.AddFile(FileRow("CD", CloudVerdict.Clean_Zone_Unknown));
			// After RemoteScanCompleted the counts come from the added rows, and files that are
			// not listed count as clean.
			computer.RemoteScanCompleted();
			diff = new ScanCounterDiff();
			// 4 files with AB malware and CD unknown give clean 2, malware 1, unknown 1; against
			// the earlier 1/1/2 that is +1, 0 and -1, with no new unknowns.
			computer.UpdateCounters(new ScanResultItem { ScanStage = ScanStage.OperationCompleted, Percentage = 100, TotalFilesCount = 4, CleanFilesCount = 2, MalwareFilesCount = 1 }, diff);
			Assert.Equal((1, 0, -1, 0), (diff.CleanDiff, diff.MalwareDiff, diff.UnknownDiff, diff.NewUnknownFilesCount));
			// One of the two listed files still lacks a final verdict, so progress stops at 90
			// rather than 100 and the status stays InProgress.
			Assert.Equal((90.0, ScanStatusEnum.InProgress), (computer.TotalProgressPercentage, computer.ScanStatusAsEnum));
			counters.UpdateCounters(diff);

			diff = new ScanCounterDiff();
			// "cd" matches the CD row despite the different case and turns it from unknown to
			// malware; "ef" has no row and changes no count.
			computer.UpdateVerdictForFiles(new IFileVerdictContext[]
			{
				new FileVerdictContext("cd", new Analysis { Sha1 = "cd", Verdict = ValkyrieVerdict.Malware, MalwareProbability = 97 }, DateTime.UtcNow),
				new FileVerdictContext("ef", CloudVerdict.Clean, DateTime.UtcNow)
			}, diff);
			Assert.Equal((0, 1, -1), (diff.CleanDiff, diff.MalwareDiff, diff.UnknownDiff));
			// With no unknown left the row is Completed, and ScanStatusUpdated has fired exactly
			// once over the whole test.
			Assert.Equal((2, 2, 0), (computer.CleanFilesCount, computer.MalwareFilesCount, computer.UnknownFilesCount));
			Assert.Equal((UiFinalVerdict.Malware, ScanStatusEnum.Completed, 1), (computer.FinalVerdict, computer.ScanStatusAsEnum, statusChanges));
			// Items[1] is the CD row, which takes its probability from the analysis result.
			Assert.Equal(97f, computer.Items[1].MalwareProbabilityValue);
			counters.UpdateCounters(diff);
			// Totals are the sum of the three diffs: clean 1+1+0=2, malware 1+0+1=2, unknown
			// 2-1-1=0, 4 in all.
			Assert.Equal((4, 2, false, true), (counters.Total, counters.MalwaresCount, counters.HasUnknowns, counters.HasClean));
		}

		[Fact]
		public void CancelAndFailureEndOnlyUnfinishedComputers()
		{
			// A cancelling computer's counts are off the totals: its changes no longer reach the diff.
			var cancelling = Computer(ScanStage.OperationCancelling);
			var diff = new ScanCounterDiff();
			cancelling.UpdateCounters(new ScanResultItem { ScanStage = ScanStage.ScanInProgress, TotalFilesCount = 3, MalwareFilesCount = 3 }, diff);
			Assert.Equal((3, 0), (cancelling.MalwareFilesCount, diff.MalwareDiff));
			// The cancelling row ends with full progress; passing true gives a message that
			// mentions a proxy, while false below gives the plain cancel message.
			cancelling.TrySetCancelledStatus(true);
			Assert.Equal((ScanStatusEnum.Canceled, 100.0), (cancelling.ScanStatusAsEnum, cancelling.TotalProgressPercentage));
			Assert.Contains("proxy", cancelling.StatusMessage);
			// Once cancelled, the stage ignores a later failure.
			cancelling.TrySetFailedStatus();
			Assert.Equal(ScanStage.OperationCanceled, cancelling.ScanStage);

			var connecting = Computer(ScanStage.Connecting);
			connecting.TrySetCancelledStatus(false);
			Assert.Equal((ScanStage.OperationCanceled, "Scan operation was canceled."), (connecting.ScanStage, connecting.StatusMessage));

			var running = Computer(ScanStage.ScanInProgress);
			running.TrySetFailedStatus();
			Assert.Equal((ScanStatusEnum.Failed, "Scan operation failed.", 100.0), (running.ScanStatusAsEnum, running.StatusMessage, running.TotalProgressPercentage));

			// A scanned computer keeps its results; its cloud analysis counts as done.
			var scanned = Computer(ScanStage.OperationCompleted);
			scanned.RemoteScanCompleted();
			// A completed scan with no file rows stands at 80 after RemoteScanCompleted.
			Assert.Equal(80, scanned.TotalProgressPercentage);
			// On a scanned row both calls keep the results and complete it, with full progress.
			scanned.TrySetFailedStatus();
			scanned.TrySetCancelledStatus(false);
			Assert.Equal((ScanStatusEnum.Completed, 100.0), (scanned.ScanStatusAsEnum, scanned.TotalProgressPercentage));
			// Statuses sort by their value.
			Assert.Equal((0, -1, 1), (running.ScanStatus.CompareTo(running.ScanStatus), Math.Sign(scanned.ScanStatus.CompareTo(running.ScanStatus)),
				Math.Sign(running.ScanStatus.CompareTo(scanned.ScanStatus))));
		}

		[Fact]
		public void CountersNeverGoBelowZeroAndSelectionFollowsThem()
		{
			var manager = new ScanCounterManager(new ScanCounterFactory());
			int[] selected = null;
			var resets = 0;
			manager.SelectedOrdersChanged = orders => selected = orders;
			manager.CounterCollection.CollectionChanged += (s, e) => resets++;
			IScanCounter Counter(CounterOrder order) => manager.CounterCollection.Single(c => c.OrderAsEnum == order);

			// The computer counter moves only through AddComputer, not through file diffs.
			manager.AddComputer();
			// Total is clean plus malware plus unknown, 3+1+0=4, and each percentage is a share of
			// it in parentheses: 3 of 4 and 1 of 4.
			manager.UpdateCounters(new ScanCounterDiff { CleanDiff = 3, MalwareDiff = 1 });
			Assert.Equal((4, 1, true, false), (manager.Total, Counter(CounterOrder.Computer).Count, manager.HasMalwares, manager.HasUnknowns));
			Assert.Equal(("(75%)", "(25%)"), (Counter(CounterOrder.Clean).Percentage, Counter(CounterOrder.Malware).Percentage));
			// Selection is reported as int orders: Malware gives 2 here and Clean gives 1 below.
			Counter(CounterOrder.Malware).IsSelected = true;
			Assert.Equal(new[] { 2 }, selected);

			// Counts clamp at zero: malware 1-5 gives 0 and unknown 0-1 gives 0, leaving a total
			// of 3.
			manager.UpdateCounters(new ScanCounterDiff { MalwareDiff = -5, UnknownDiff = -1 });
			Assert.Equal((0, 0, 3), (manager.MalwaresCount, manager.UnknownsCount, manager.Total));
			// Once Malware's count is zero its selection is dropped and an empty list is reported.
			Assert.Empty(selected);

			Counter(CounterOrder.Clean).IsSelected = true;
			Assert.Equal(new[] { 1 }, selected);
			// Clear zeroes every count including computers, empties the selection, and raises
			// CollectionChanged once.
			manager.Clear();
			Assert.Empty(selected);
			Assert.Equal((0, 0, 1), (manager.Total, Counter(CounterOrder.Computer).Count, resets));
		}
	}
}
