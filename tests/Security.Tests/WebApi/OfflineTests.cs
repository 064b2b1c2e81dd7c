/*
 * Exercises ValkyrieWebApiProvider with no real service behind it, using either a port that was
 * just released, so connections are refused, or a raw TcpListener that scripts its own HTTP
 * replies. It also checks the enum-description, form-building and JSON-converter helpers. Each
 * test builds its own provider through At, so the tests share no state.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;
using Valkyrie.WebApiProvider.Extensions;
using Xunit;

namespace Security.Tests.WebApi
{
	/// <summary>
	/// The library's error paths with nothing (or a bare socket) listening, and its helpers.
	/// </summary>
	public class OfflineTests
	{
		static ValkyrieWebApiProvider At(int port)
		{
			var provider = new ValkyrieWebApiProvider();
			provider.SetBaseUri(new Uri($"http://127.0.0.1:{port}/"));
			return provider;
		}

		[Fact]
		public void EndScanGivesNullAndSubmitEmailNeverThrowsWhenNothingListens()
		{
			// Binding to port 0 lets the OS choose a free port, and stopping the listener straight
			// after leaves that port closed, so every call meets a refused connection.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var provider = At(((IPEndPoint)listener.LocalEndpoint).Port);
			listener.Stop();
			// The two calls report the failure differently: EndScan gives null, while SubmitEmail
			// returns a response with ReturnCode None and Error set instead of throwing.
			Assert.Null(provider.EndScan(new EndScanRequest("key", 1, "scan")));
			var email = provider.SubmitEmail(new SubscribeEmailRequest { ApiKey = "key", ScanId = "scan" });
			Assert.Equal(ErrorCodesEnum.None, email.ReturnCode);
			Assert.NotNull(email.Error);
		}

		[Fact]
		public async Task FailedCallIsRetried()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The server drops the first connection without replying and answers only the second,
			// so the asserted scan id can only come from a retry.
			var server = Task.Run(() =>
			{
				listener.AcceptTcpClient().Dispose(); // the first attempt is dropped
				using var client = listener.AcceptTcpClient();
				var stream = client.GetStream();
				var buffer = new byte[4096];
				var request = "";
				int read, end;
				// The loop has an empty body and does all its work in the condition. It keeps
				// reading until the blank line ending the headers is found and the body has
				// reached Content-Length; for example, if the headers end at index 100 and
				// Content-Length is 20, the text needs at least 124 characters.
				while ((read = stream.Read(buffer)) > 0 && ((request += Encoding.ASCII.GetString(buffer, 0, read)) is var text)
					&& ((end = text.IndexOf("\r\n\r\n")) < 0 || text.Length < end + 4 + int.Parse(Regex.Match(text, @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value)))
				{
				}
				var json = "{\"return_code\":0,\"apt_scan_id\":\"second\"}";
				stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {json.Length}\r\nConnection: close\r\n\r\n{json}"));
			});
			try
			{
				Assert.Equal("second", At(((IPEndPoint)listener.LocalEndpoint).Port).StartScan(new StartScanRequest("key")).AptScanId);
				// WaitAsync caps the wait at five seconds, so a server still blocked in Accept
				// fails the test instead of hanging it.
				await server.WaitAsync(TimeSpan.FromSeconds(5));
			}
			finally
			{
				// Stopping the listener in finally releases the port even when the assertion
				// fails.
				listener.Stop();
			}
		}

		[Fact]
		public void GetEnumDescriptionGivesTheDescriptionOrTheName()
		{
			// A member with a description gives that text and a member without one gives its name,
			// while a value outside the enum throws InvalidOperationException.
			Assert.Equal("API Key is invalid", ErrorCodesEnum.InvalidApiKey.GetEnumDescription());
			Assert.Equal("AptNoStartedScanFound", ErrorCodesEnum.AptNoStartedScanFound.GetEnumDescription());
			Assert.Equal("Pending", ValkyrieVerdict.FirstSeen.GetEnumDescription());
			Assert.Throws<InvalidOperationException>(() => ((ErrorCodesEnum)999).GetEnumDescription());
		}

		[Fact]
		public void ToNameValueCollectionUsesTheJsonNames()
		{
			// The keys are the JSON property names, not the C# ones. A null scan id becomes an
			// empty string instead of being dropped, and an array property is sent as one JSON
			// string.
			var form = new InfoRequest("ab12", "PC-1", null, "key", @"C:\x.exe").ToNameValueCollection();
			Assert.Equal(new[] { "api_key", "apt_scan_id", "endpoint_id", "file_path", "sha1" }, form.AllKeys.Order());
			Assert.Equal(("", @"C:\x.exe"), (form["apt_scan_id"], form["file_path"]));
			var paths = new FatSubmitFilePathsRequest { FilePaths = new[] { new FilePath { MachineName = "PC-1", Path = "p" } } }.ToNameValueCollection()["file_paths"];
			Assert.Equal("PC-1", JsonConvert.DeserializeObject<FilePath[]>(paths)[0].MachineName);
		}

		[Theory]
		[InlineData("{\"anomalies\":{\"Antivmpresent\":1}}")]
		[InlineData("{\"anomalies\":[{\"Antivmpresent\":1}]}")]
		public void ObjectToArrayConverterReadsOneObjectOrAnArray(string json)
		{
			// Anomalies given as a single object and as an array both end up as a one-element
			// collection.
			Assert.Equal(1, Assert.Single(JsonConvert.DeserializeObject<ComponentAnalysisResults>(json).anomalies).Antivmpresent);
		}
	}
}
