/*
 * Covers four areas: the sign-in model's field rules and password masking, delivery of AppMessage
 * objects through the MessageManager singleton to methods marked with MessageReceiver, how
 * StatisticsService handles statistics requests as seen in Trace output, and the current-domain
 * lookup of TargetsDiscoveryService over a directory file.
 */
using System.Diagnostics;
using APTAT.Core.CMC.Request;
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using CALVIVAN.Application.Messages;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Services;
using Xunit;

namespace Security.Tests.ProgramTests
{
	/// <summary>
	/// Sign-in form validation, message delivery with the statistics receiver, and the current-domain lookup.
	/// </summary>
	public class RegistrationAndMessageTests
	{
		/// <summary>
		/// OnScan records the type and answers through the message's callback. OnStatistics takes a
		/// different payload type, NotMarked lacks the attribute, and OnText throws so a test can
		/// see that handler exceptions reach the publisher.
		/// </summary>
		class Receiver
		{
			public readonly List<MessageTypes> Received = new List<MessageTypes>();
			public int Statistics, Unmarked;

			[MessageReceiver]
			public void OnScan(AppMessages.AppMessage<object> message)
			{
				Received.Add(message.Type);
				message.Action?.Invoke("done");
			}

			[MessageReceiver]
			void OnStatistics(AppMessages.AppMessage<IScanStartedRequest> message) => Statistics++;

			public void NotMarked(AppMessages.AppMessage<object> message) => Unmarked++;

			[MessageReceiver]
			public void OnText(AppMessages.AppMessage<string> message) => throw new InvalidOperationException(message.Type.ToString());
		}

		[Fact]
		public void EachSignInFieldIsRequiredUnlessTheOtherMethodIsFilledIn()
		{
			var model = new ValkyrieRegistrationModel();
			// An empty model fails on the first missing field, the user name; the indexer gives
			// per-field errors and null for names it does not know.
			Assert.False(model.ValidateModel());
			Assert.Equal("User Name is required.", model.ErrorMessage);
			Assert.Equal(("Password is required.", "Given license id is invalid.", null), (model["Password"], model["LicenseId"], model["Other"]));

			model.UserName = "user";
			Assert.False(model.ValidateModel());
			Assert.Equal("Password is required.", model.ErrorMessage);
			// PasswordBuffer holds masked text: each '*' keeps a character and other characters
			// are appended. So "**x" after "pw" gives "pwx" with buffer "***", and shortening the
			// buffer to "**" drops the last character.
			model.PasswordBuffer = "pw";
			model.PasswordBuffer = "**x";
			Assert.Equal(("pwx", "***"), (model.Password, model.PasswordBuffer));
			model.PasswordBuffer = "**";
			Assert.Equal(("pw", "user"), (model.Password, model.UserName));
			// A character typed over the selected mask replaces the password.
			model.PasswordBuffer = "z";
			Assert.Equal(("z", "*"), (model.Password, model.PasswordBuffer));
			model.PasswordBuffer = "pw";
			Assert.True(model.ValidateModel());
			Assert.Null(model.ErrorMessage);

			// A licence key replaces the account fields.
			model.LicenseId = "short";
			// Setting a licence id clears the user name to empty and the password to null, and
			// hides the login fields.
			Assert.Equal(("", null, false), (model.UserName, model.Password, model.LoginVisiblity));
			Assert.False(model.ValidateModel());
			Assert.Equal("Given license id is invalid.", model.ErrorMessage);
			// A GUID-formatted id passes where "short" failed.
			model.LicenseId = Guid.NewGuid().ToString();
			Assert.True(model.ValidateModel());
		}

		[Fact]
		public void MessagesReachOnlyTheMarkedMethodsThatAcceptThem()
		{
			var receiver = new Receiver();
			MessageManager.Instance.Register(receiver);
			// Registering the same receiver twice still delivers once, as Assert.Single below
			// shows.
			MessageManager.Instance.Register(receiver);
			object answer = null;
			// Only OnScan gets the StopScan message, because OnStatistics's payload type does not
			// match and NotMarked lacks the attribute.
			AppMessages.ScanMessages.Send(MessageTypes.StopScan, a => answer = a);
			Assert.Equal(MessageTypes.StopScan, Assert.Single(receiver.Received));
			Assert.Equal(("done", 0, 0), (answer, receiver.Statistics, receiver.Unmarked));
			// The handler's exception comes out of PublishMessage, with the message type as its
			// text.
			var error = Assert.Throws<InvalidOperationException>(() => MessageManager.Instance.PublishMessage(new AppMessages.AppMessage<string>(MessageTypes.FilterTarget, null)));
			Assert.Equal("FilterTarget", error.Message);
		}

		[Fact]
		public void StatisticsRequestsAreFilledAndHandedOnAndAThrowingOneIsDropped()
		{
			MessageManager.Instance.Register(new StatisticsService());
			var trace = new StringWriter();
			var listener = new TextWriterTraceListener(trace);
			// Trace.Listeners is process wide, so the listener is removed in finally.
			Trace.Listeners.Add(listener);
			try
			{
				AppMessages.CMCStatisticsMessages<IScanStartedRequest>.Send(r => r.CountOfScannedComputers = 3);
				// The first request is filled with 3 computers; the second throws, and
				// StatisticsService is expected to log and drop it instead of letting it through.
				AppMessages.CMCStatisticsMessages<IScanFinishedRequest>.Send(r => throw new ArgumentException("unlisted source"));
				listener.Flush();
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			Assert.Contains("scan started", trace.ToString());
			Assert.Contains("computers 3 of 0", trace.ToString());
			Assert.Contains("IScanFinishedRequest dropped: unlisted source", trace.ToString());
		}

		[Fact]
		public async Task CurrentDomainComesFromTheDirectoryFileAndIsNoneWithoutOne()
		{
			// A fresh service for each file, so each lookup reads only the given directory file.
			static Task<GetDomainNameResponse> CurrentDomain(string file) =>
				new TargetsDiscoveryService(new TargetsManager(file), new NetworkObserver()).GetCurrentDomainName();
			var named = await CurrentDomain(Path.Combine(AppContext.BaseDirectory, "directory.example.json"));
			Assert.Equal("corp.example", named.Name);
			Assert.Null(named.Exception);
			// No file gives no name and no exception.
			var none = await CurrentDomain(null);
			Assert.Null(none.Name);
			Assert.Null(none.Exception);
			var broken = Path.GetTempFileName();
			try
			{
				// A lone "{" is not valid JSON; the failure is returned in the response as
				// DirectoryQueryException, not thrown.
				File.WriteAllText(broken, "{");
				var failed = await CurrentDomain(broken);
				Assert.Null(failed.Name);
				Assert.IsType<DirectoryQueryException>(failed.Exception);
			}
			finally
			{
				File.Delete(broken);
			}
		}
	}
}
