/*
 * Drives the local and workgroup scan wizards through ChangeStepCommand and checks their step
 * validation. It then tests typed input: target address parsing and size limits, port ranges,
 * keyword matching and the order of computer results. The helpers move a wizard one step and poll
 * a condition where a wizard loads or moves asynchronously.
 */
using System.Collections.ObjectModel;
using APTAT.DeploymentCore;
using CALVIVAN.Application.Extensions;
using CALVIVAN.Application.Helpers;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Models.Apt;
using CALVIVAN.Application.Services;
using Xunit;

namespace Security.Tests.ProgramTests
{
	/// <summary>
	/// The wizards' step rules that do not reach the main window, and the checks of typed input.
	/// </summary>
	public class WizardAndInputTests
	{
		/// <summary>
		/// isNext false moves back instead of forward.
		/// </summary>
		static void Step(WizardViewModel wizard, int step, bool isNext = true) =>
			wizard.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = step, IsNext = isNext });

		/// <summary>
		/// Polls every 25 ms, up to 200 times, then returns without failing, so the caller's
		/// assertions report the outcome.
		/// </summary>
		static async Task Until(Func<bool> condition)
		{
			for (var i = 0; !condition() && i < 200; i++)
				await Task.Delay(25);
		}

		[Fact]
		public async Task LocalWizardWantsAFolderBeforeScanningAndCancelsBelowItsFirstStep()
		{
			var wizard = new StartScanLocalViewModel(new TargetsDiscoveryService(new TargetsManager(null), new NetworkObserver()),
				new StorageService(), new FileBrowserService());
			var cancelled = false;
			wizard.Cancelled += (s, e) => cancelled = true;
			wizard.ViewLoadedCommand.Execute(null);
			// On load the wizard is at step 1, with Next (named Custom Scan) and Finish enabled
			// and Back disabled.
			Assert.Equal((1, StartScanLocalViewModel.SelectPort, "Custom Scan", true, true, false),
				(wizard.CurrentStepIndex, wizard.CurrentStep, wizard.NextName, wizard.IsNextEnabled, wizard.IsFinishEnabled, wizard.IsBackEnabled));
			// Items load asynchronously after the view is loaded.
			await Until(() => wizard.Items != null);
			Assert.NotNull(wizard.Items);

			var moved = 0;
			// Completed is called once when the move succeeds.
			wizard.ChangeStepCommand.Execute(new ChangeStepCommandContext { Step = 2, IsNext = true, Completed = c => moved++ });
			Assert.Equal((StartScanLocalViewModel.SelectTargets, "Scan", true, 1), (wizard.CurrentStep, wizard.NextName, wizard.IsBackEnabled, moved));

			// Moving past the targets step needs a checked folder.
			Step(wizard, 3);
			Assert.Equal("Select at least one folder to scan", wizard.Error);
			var folder = new FolderItem(Path.GetTempPath(), true);
			// Checking a folder clears the error, but the check is repeated on each move, so
			// unselecting it brings the error back and keeps the index at 2.
			wizard.CheckItemCommand.Execute(folder);
			Assert.Null(wizard.Error);
			folder.IsSelected = false;
			Step(wizard, 3);
			Assert.Equal(("Select at least one folder to scan", 2), (wizard.Error, wizard.CurrentStepIndex));

			// Going back clears the error, and going back from step 1 to 0 raises Cancelled.
			Step(wizard, 1, false);
			Assert.Equal(StartScanLocalViewModel.SelectPort, wizard.CurrentStep);
			Assert.Null(wizard.Error);
			Step(wizard, 0, false);
			Assert.True(cancelled);
		}

		[Fact]
		public void CheckedFoldersAreTheTopMostSelectedOnes()
		{
			FolderItem Folder(string name, bool selected, params FolderItem[] children) =>
				new FolderItem("/data/" + name, true) { IsSelected = selected, Items = new ObservableCollection<FolderItem>(children) };
			var wizard = new StartScanLocalViewModel(null, null, null)
			{
				Items = new ObservableCollection<FolderItem>
					{ Folder("root", false, Folder("a", true, Folder("a1", true)), Folder("b", false, Folder("b1", true))), Folder("c", true) }
			};
			// A selected folder hides its selected children (a1), while an unselected parent lets
			// a selected child through (b1).
			Assert.Equal(new[] { "a", "b1", "c" }, wizard.GetCheckedFolderItems().Select(f => f.Name));
		}

		[Fact]
		public async Task WorkgroupWizardWantsAWorkgroupThenListsThemThenWantsASelection()
		{
			var discovery = new TargetsDiscoveryService(new TargetsManager(Path.Combine(AppContext.BaseDirectory, "directory.example.json")), new NetworkObserver());
			var wizard = new StartScanWorkgroupViewModel(discovery, new StorageService());
			// Its view-loaded step reads the main window (WPF), so the steps are driven from the first one.
			Step(wizard, 1);
			Assert.Equal(StartScanWorkgroupViewModel.SelectWorkgroup, wizard.CurrentStep);
			// With enumeration off a workgroup must be named, so the move fails and stays at step
			// 1.
			wizard.EnumerateWorkgroups = false;
			Step(wizard, 2);
			Assert.Equal(("Please specify Workgroup", 1), (wizard.Error, wizard.CurrentStepIndex));

			// With enumeration on, workgroups are read from the directory file asynchronously, so
			// the test waits for step 2.
			wizard.EnumerateWorkgroups = true;
			Step(wizard, 2);
			await Until(() => wizard.CurrentStepIndex == 2);
			Assert.Equal((StartScanWorkgroupViewModel.SelectTargets, null), (wizard.CurrentStep, wizard.Error));
			Assert.Contains(wizard.Items, w => w.Name == "LAB" && w.IsWorkgroup);
			// At least one item must be selected to go on.
			Step(wizard, 3);
			Assert.Equal(("Please select at least one item", 2), (wizard.Error, wizard.CurrentStepIndex));
		}

		/// <summary>
		/// Syntax is checked first, and only valid text is size-checked and normalised. Leading
		/// zeros are dropped and a prefix length becomes a dotted mask. A range of 1023 addresses
		/// is small enough but 1025 is not, and likewise prefix 22 but not 21. A reversed range, a
		/// first octet of 0 and a non-contiguous mask fail syntax.
		/// </summary>
		[Theory]
		[InlineData("192.168.001.010", true, true, typeof(SingleIPAddressWrapper), "192.168.1.10")]
		[InlineData("10.0.0.0 / 24", true, true, typeof(SubnetAddressWrapper), "10.0.0.0/255.255.255.0")]
		[InlineData("10.0.0.0/255.255.252.0", true, true, typeof(SubnetAddressWrapper), "10.0.0.0/255.255.252.0")]
		[InlineData("10.0.0.0/10", true, false, typeof(SubnetAddressWrapper), "10.0.0.0/255.192.0.0")]
		[InlineData("10.0.0.0/21", true, false, typeof(SubnetAddressWrapper), "10.0.0.0/255.255.248.0")]
		[InlineData("10.0.0.1-10.0.3.255", true, true, typeof(IPRangeAddressWrapper), "10.0.0.1-10.0.3.255")]
		[InlineData("10.0.0.1-10.0.4.1", true, false, typeof(IPRangeAddressWrapper), "10.0.0.1-10.0.4.1")]
		[InlineData("server-1.corp.example", true, true, typeof(DnsNameAddressWrapper), "server-1.corp.example")]
		[InlineData("10.0.0.9-10.0.0.1", false, false, null, null)]
		[InlineData("0.1.2.3", false, false, null, null)]
		[InlineData("10.0.0.0/255.0.255.0", false, false, null, null)]
		public void TypedTargetIsCheckedForSyntaxThenForSize(string text, bool valid, bool small, Type endpoint, string formatted)
		{
			var target = new IpAddressWrapper { Text = text };
			Assert.Equal(valid, IpAddressWrapper.Validator.ValidateSyntax(target, out _));
			if (!valid)
				return;
			Assert.Equal((small, formatted), (IpAddressWrapper.Validator.ValidateSize(target, out _), target.FormattedText));
			// Each accepted form maps to its own endpoint wrapper type.
			Assert.IsType(endpoint, target.GetEndpointAddress());
		}

		[Theory]
		[InlineData("65535", false)]
		[InlineData("8o", true)]
		[InlineData("0", true)]
		[InlineData("65536", true)]
		public void PortMustBeANumberFrom1To65535(string port, bool error)
		{
			// Both validators return an empty string for a valid port and the error text
			// otherwise, with the out flag set; 0, 65536 and non-digits fail.
			Assert.Equal(error ? "TCP port must be a number from 1 to 65535" : "", port.ValidateTCP(out var tcpError));
			Assert.Equal(error ? "UDP port must be a number from 1 to 65535" : "", port.ValidateUDP(out var udpError));
			Assert.Equal((error, error), (tcpError, udpError));
		}

		[Fact]
		public void KeywordSearchIgnoresCaseAndAnEmptyKeywordMatchesAll()
		{
			// A null string matches only the empty keyword.
			Assert.True(((string)null).ContainsString(""));
			Assert.False(((string)null).ContainsString("lab"));
			Assert.True("Workgroup LAB".ContainsString("lab"));
			Assert.False("Workgroup LAB".ContainsString("labs"));
		}

		[Fact]
		public void ComputersWithMalwareComeFirstThenUnknownThenByName()
		{
			var results = new List<IFatScanComputerResult>
			{
				new FatScanComputerResult { Name = "b" }, new FatScanComputerResult { Name = "Z", UnknownFilesCount = 1 },
				new FatScanComputerResult { Name = "y", MalwareFilesCount = 1, UnknownFilesCount = 5 }, new FatScanComputerResult { Name = "A" }
			};
			// Malware count first, then unknown count, then name: y has malware, Z has unknowns,
			// then A before b.
			results.Sort(new ScanComputerResultComparer());
			Assert.Equal(new[] { "y", "Z", "A", "b" }, results.Select(r => r.Name));
		}
	}
}
