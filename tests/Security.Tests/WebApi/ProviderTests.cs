/*
 * Runs each public call of ValkyrieWebApiProvider against the in-process server that
 * ValkyrieServerFixture starts once for the whole collection. Because registered keys and scans
 * all live on that one shared server, most tests take a fresh API key from NewApiKey. File tests
 * write a unique temp file, either upload it or refer to it by SHA-1, and compare the verdict and
 * hashes the server reports with values computed locally.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;
using Xunit;

namespace Security.Tests.WebApi
{
	/// <summary>
	/// Each public call of ValkyrieWebApiProvider against the web-service stand-in.
	/// </summary>
	[Collection(ValkyrieServerCollection.Name)]
	public class ProviderTests
	{
		/// <summary>
		/// Both fields are shared with every test class in the collection, so a test must not rely
		/// on server state left behind by another test.
		/// </summary>
		readonly ValkyrieServerFixture _server;
		readonly ValkyrieWebApiProvider _provider;

		public ProviderTests(ValkyrieServerFixture server)
		{
			_server = server;
			_provider = server.Provider;
		}

		/// <summary>A unique temporary file; a malicious one carries the EICAR test string, put together at run time.</summary>
		static string TempFile(bool malicious)
		{
			// GetTempFileName creates an empty file with a unique name. Appending a Guid makes
			// each file's content, and therefore its hashes, unique, so the server has never seen
			// the file before.
			var path = Path.GetTempFileName();
			File.WriteAllText(path, (malicious ? string.Concat(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$", "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*") : "clean ") + Guid.NewGuid());
			return path;
		}

		[Fact]
		public void MachineIdGetsOneKeyAndCamRegistrationIsRefused()
		{
			var first = _provider.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = "machine-a" });
			Assert.Equal(0, first.ReturnCode);
			Assert.NotEmpty(first.Key);
			// Registering the same machine id again returns the same key, and a different id
			// returns a different key.
			Assert.Equal(first.Key, _provider.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = "machine-a" }).Key);
			Assert.NotEqual(first.Key, _provider.RegisterWithMachineId(new RegisterWithMachineIdRequest { MachineId = "machine-b" }).Key);
			var licence = _provider.RegisterWithCamLicense(new RegisterWithCamLicenseRequest { ApiKey = first.Key, LicenseId = "L-1", ProductName = "Security" });
			var credentials = _provider.RegisterWithCamCredentials(new RegisterWithCamCredentials { ApiKey = first.Key, UserName = "user", Password = "secret" });
			// Both CAM registrations are refused with a non-zero code, an empty key and a message,
			// even though a valid key is supplied.
			foreach (var refused in new[] { licence, credentials })
			{
				Assert.NotEqual(0, refused.ReturnCode);
				Assert.Empty(refused.Key);
				Assert.NotEmpty(refused.ResultMessage);
			}
		}

		[Theory]
		[InlineData(true, ValkyrieVerdict.Malware)]
		[InlineData(false, ValkyrieVerdict.Clean)]
		public void UnknownFileIsUploadedAnalysedAndThenKnown(bool malicious, ValkyrieVerdict verdict)
		{
			var key = _server.NewApiKey();
			var path = TempFile(malicious);
			var bytes = File.ReadAllBytes(path);
			// The SHA-1 is computed as lower-case hex because that is the form the server reports,
			// as the comparison below checks.
			var sha1 = Convert.ToHexStringLower(SHA1.HashData(bytes));
			var info = new InfoRequest(sha1, "PC-1", null, key, path);
			var before = _provider.GetBasicInfo(info);
			// Before any upload the file is unknown, so it is not present and an upload is
			// requested.
			Assert.Equal((ErrorCodesEnum.Success, false, true), (before.ReturnCode, before.Presence, before.Upload));
			SubmitToAutomaticResponse submitted;
			using (var stream = File.OpenRead(path))
				submitted = _provider.SubmitToAutomaticAnalysis(new SubmitToAutomaticRequest { ApiKey = key, SubmitToken = before.SubmitToken, FilePath = path }, stream, CancellationToken.None, path);
			// The result is read once with no polling, so the assertions rely on the automatic
			// analysis being finished by the time of this call.
			var result = _provider.CheckAnalysisResult(new CheckAnalysisResultRequest(submitted.AnalysisId, key));
			Assert.Equal((verdict, sha1, bytes.Length), (result.Verdict, result.BasicFileInfo.SHA1, result.BasicFileInfo.FileSize));
			Assert.Equal(Convert.ToHexStringLower(MD5.HashData(bytes)), result.BasicFileInfo.MD5);
			var after = _provider.GetBasicInfo(info);
			// After analysis, the same InfoRequest finds the file present, asks for no upload and
			// carries the verdict.
			Assert.Equal((true, false, verdict), (after.Presence, after.Upload, after.Verdict));
			var full = _provider.GetFullInfo(info);
			Assert.Equal((true, verdict, Convert.ToHexStringLower(SHA256.HashData(bytes))), (full.Presence, full.Verdict, full.BasicFileInfo.SHA256));
			File.Delete(path);
		}

		[Fact]
		public void ManualSubmissionsGetAnIdAndAStatus()
		{
			var key = _server.NewApiKey();
			var path = TempFile(true);
			var uploaded = _provider.SubmitToManualAnalysis(new SubmitToManualRequest { ApiKey = key, FilePath = path, Priority = 1 }, path, CancellationToken.None);
			// Resubmitting by the SHA-1 from the upload sends no file content and still yields a
			// separate manual analysis id.
			var bySha1 = _provider.SubmitToManualAnalysisWithoutUpload(new SubmitToManualRequestSHA1 { ApiKey = key, SHA1 = uploaded.SHA1, FilePath = path });
			Assert.Equal(ErrorCodesEnum.Success, bySha1.ReturnCode);
			Assert.NotEqual(uploaded.ManualAnalysisId, bySha1.ManualAnalysisId);
			// ToList makes the three status calls in order. The first reports InProgress and the
			// later two report Completed, and only a completed status is checked for a verdict.
			var statuses = Enumerable.Range(0, 3).Select(_ => _provider.ManualStatus(new ManualStatusRequest(uploaded.ManualAnalysisId, key))).ToList();
			Assert.Equal(new[] { AnalysisStatusEnum.InProgress, AnalysisStatusEnum.Completed, AnalysisStatusEnum.Completed }, statuses.Select(s => s.AnalysisStatus));
			Assert.Equal(ValkyrieVerdict.Malware, statuses[2].AnalysisVerdict);
			File.Delete(path);
		}

		[Fact]
		public void WrongKeysIdsAndTokensGetTheirCodesAndFailedSubmitsThrow()
		{
			var key = _server.NewApiKey();
			// Lookups with a wrong key or an unknown id return an error code in the response. The
			// two uploads at the end instead throw InvalidOperationException, whose message is the
			// code's description.
			Assert.Equal(ErrorCodesEnum.InvalidApiKey, _provider.GetBasicInfoEmpty().ReturnCode);
			Assert.Equal(ErrorCodesEnum.InvalidApiKey, _provider.StartScan(new StartScanRequest("wrong")).ReturnCode);
			Assert.Equal(ErrorCodesEnum.AnalysisNotFound, _provider.CheckAnalysisResult(new CheckAnalysisResultRequest("none", key)).ReturnCode);
			Assert.Equal(ErrorCodesEnum.ManualAnalysisNotFound, _provider.ManualStatus(new ManualStatusRequest("none", key)).ReturnCode);
			Assert.Equal(ErrorCodesEnum.FileNotUploadedBefore,
				_provider.SubmitToManualAnalysisWithoutUpload(new SubmitToManualRequestSHA1 { ApiKey = key, SHA1 = new string('0', 40) }).ReturnCode);
			var path = TempFile(false);
			using (var stream = File.OpenRead(path))
				Assert.Equal("Invalid Analysis Token", Assert.Throws<InvalidOperationException>(() =>
					_provider.SubmitToAutomaticAnalysis(new SubmitToAutomaticRequest { ApiKey = key, SubmitToken = "forged" }, stream, CancellationToken.None, path)).Message);
			Assert.Equal("API Key is invalid", Assert.Throws<InvalidOperationException>(() =>
				_provider.SubmitToManualAnalysis(new SubmitToManualRequest { ApiKey = "wrong", FilePath = path }, path, CancellationToken.None)).Message);
			File.Delete(path);
		}

		[Fact]
		public void ScanRecordsPathsAndEmailsAndEndsOnce()
		{
			var key = _server.NewApiKey();
			// StartScan issues the id that the path submission, the email subscription and EndScan
			// all refer to.
			var scanId = _provider.StartScan(new StartScanRequest(key)).AptScanId;
			var paths = _provider.FatSubmitFiles(new FatSubmitFilePathsRequest
				{ ApiKey = key, ScanId = scanId, Sha1 = new string('a', 40), FilePaths = new[] { new FilePath { MachineName = "PC-1", Path = @"C:\a b.exe" } } });
			var email = _provider.SubmitEmail(new SubscribeEmailRequest { ApiKey = key, ScanId = scanId, CustomerEmails = new[] { "user@example.com" } });
			Assert.Equal((ErrorCodesEnum.Success, ErrorCodesEnum.Success), (paths.ReturnCode, email.ReturnCode));
			Assert.Equal(ErrorCodesEnum.AptNoStartedScanFound, _provider.FatSubmitFiles(new FatSubmitFilePathsRequest { ApiKey = key, ScanId = "none" }).ReturnCode);
			Assert.Equal(ErrorCodesEnum.Success, _provider.EndScan(new EndScanRequest(key, 1, scanId)).ReturnCode);
			// Ending the same scan a second time gives AptNoStartedScanFound, so an ended scan no
			// longer counts as started.
			Assert.Equal(ErrorCodesEnum.AptNoStartedScanFound, _provider.EndScan(new EndScanRequest(key, 1, scanId)).ReturnCode);
		}

		[Fact]
		public void EndScanWithErrorHandlingEndsAStartedScanAfterOneAttempt()
		{
			var key = _server.NewApiKey();
			var scanId = _provider.StartScan(new StartScanRequest(key)).AptScanId;
			var watch = Stopwatch.StartNew();
			// The scan ends successfully, yet the call must take between 9 and 15 seconds. An
			// immediate return or extra retries would move it outside that range.
			var response = _provider.EndScanWithErrorHandling(new EndScanRequest(key, 2, scanId));
			Assert.Equal((ErrorCodesEnum.Success, scanId), (response.ReturnCode, response.AptScanId));
			Assert.InRange(watch.Elapsed.TotalSeconds, 9, 15);
		}
	}
}
