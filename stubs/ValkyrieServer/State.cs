// Stand-in for the file-analysis web service: the state it keeps in memory and the answer to each call.
using System.Net;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;

using Valkyrie.WebApiProvider;
using Valkyrie.WebApiProvider.Contracts;
using Valkyrie.WebApiProvider.Enums;

namespace ValkyrieServer
{
	public class Sample
	{
		public BasicFileInfo Info;
		public ValkyrieVerdict Verdict;
		public DateTime First, Last;
		public int Seen;
		/// <summary>Malware probability in percent, as the program shows it.</summary>
		public float Probability => Verdict == ValkyrieVerdict.Malware ? 100 : 0;
	}

	public class Scan
	{
		public string Key;
		public bool Ended;
		public int MachineCount;
		public Dictionary<(string Machine, string Path), string> Files = new Dictionary<(string, string), string>();
		public List<string> Emails = new List<string>();
	}

	public class Manual
	{
		public string Sha1;
		public AnalysisStatusEnum Status = AnalysisStatusEnum.WaitingInQueue;
	}

	public class State
	{
		// Built at run time so the whole test string never stands in the binary.
		static readonly string Eicar = string.Concat("X5O!P%@AP[4\\PZX54(P^)7CC)7}$", "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
		readonly Dictionary<string, string> keys = new Dictionary<string, string>();      // machine id -> api key
		readonly Dictionary<string, Sample> samples = new Dictionary<string, Sample>();  // sha1 -> analysed file
		readonly Dictionary<string, string> tokens = new Dictionary<string, string>();    // submit token -> sha1 asked for
		readonly Dictionary<string, string> analyses = new Dictionary<string, string>();  // analysis id (the submit token) -> sha1
		readonly Dictionary<string, Manual> manuals = new Dictionary<string, Manual>();
		readonly Dictionary<string, Scan> scans = new Dictionary<string, Scan>();

		static string NewId() => Guid.NewGuid().ToString("N");

		static object Error(ErrorCodesEnum code, string message = null) =>
			new { return_code = (int)code, result_message = message ?? code.GetEnumDescription(), result_description = message ?? code.GetEnumDescription() };

		public object Handle(string route, Form f)
		{
			switch (route)
			{
				case "fvs_register_with_machine_id":
					var machineId = f["machine_id"];
					if (string.IsNullOrEmpty(machineId))
						return Error(ErrorCodesEnum.ClientIdMissing);
					if (!keys.TryGetValue(machineId, out var issued))
						keys[machineId] = issued = NewId();
					return new RegisterWithResponse { ApiKey = issued, ApiKeys = new[] { issued }, ResultMessage = "Success", ResultDescription = "API key issued" };
				// Both licence routes always refuse here, whatever is sent, so a key can come only
				// from fvs_register_with_machine_id. The service itself registers a valid licence
				// or valid credentials.
				case "fvs_register_with_cam_license":
					return Error(ErrorCodesEnum.NoValidLicenseFound, "The licence server refused the licence");
				case "fvs_register_with_cam_credentials":
					return Error(ErrorCodesEnum.InvalidCamCredentials, "The licence server refused the credentials");
			}
			var key = f["api_key"];
			if (string.IsNullOrEmpty(key) || !keys.ContainsValue(key))
				return Error(ErrorCodesEnum.InvalidApiKey);
			var sha1 = f["sha1"]?.ToLowerInvariant();
			Sample sample;
			switch (route)
			{
				case "fvs_basic_info":
				case "fvs_full_info":
					if (string.IsNullOrEmpty(sha1))
						return Error(ErrorCodesEnum.InvalidSha1);
					Record(f["apt_scan_id"], key, f["endpoint_id"], f["file_path"], sha1);
					string token = null;
					if (!samples.TryGetValue(sha1, out sample))
						tokens[token = NewId()] = sha1;
					if (route == "fvs_basic_info")
						return new BasicInfoResponse
						{
							SHA1 = f["sha1"], Presence = sample != null, Upload = sample == null, SubmitToken = token, Verdict = sample?.Verdict ?? default,
							MalwareProbability = sample?.Probability, FirstAnalysisDate = sample?.First, LastAnalysisDate = sample?.Last,
							VerdictSource = sample == null ? null : "stand-in", ResultMessage = "Success"
						};
					return new FullInfoResponse
					{
						SHA1 = f["sha1"], Presence = sample != null, Upload = sample == null, SubmitToken = token, Verdict = sample?.Verdict ?? default,
						MalwareProbability = sample?.Probability ?? 0, FirstAnalysisDate = sample?.First, LastAnalysisDate = sample?.Last,
						NumberOfSeenBefore = sample?.Seen ?? 0, BasicFileInfo = sample?.Info, VerdictSource = sample == null ? null : "stand-in",
						file_path = f["file_path"], file_name = (f["file_path"] ?? "").Split('\\', '/').Last(), ResultMessage = "Success"
					};
				case "fvs_submit_auto":
					var submitToken = f["submit_token"];
					if (string.IsNullOrEmpty(submitToken))
						return Error(ErrorCodesEnum.AnalysisTokenMissing);
					if (!tokens.ContainsKey(submitToken))
						return Error(ErrorCodesEnum.InvalidAnalysisToken);
					if (analyses.ContainsKey(submitToken))
						return Error(ErrorCodesEnum.AnalysisTokenAlreadyUsed);
					if (f.File == null)
						return Error(ErrorCodesEnum.FileMissing);
					sample = Analyse(f.File);
					analyses[submitToken] = sample.Info.SHA1;
					Record(f["apt_scan_id"], key, f["endpoint_id"], f["file_path"], sample.Info.SHA1);
					return new SubmitToAutomaticResponse { AnalysisId = submitToken, ResultMessage = "Success" };
				case "fvs_check_analysis_result":
					if (!analyses.TryGetValue(f["analysis_id"] ?? "", out sha1))
						return Error(ErrorCodesEnum.AnalysisNotFound);
					sample = samples[sha1];
					return new CheckAnalysisResultResponse
					{
						SHA1 = sha1, Verdict = sample.Verdict, MalwareProbability = sample.Probability, BasicFileInfo = sample.Info,
						FirstAnalysisDate = sample.First, LastAnalysisDate = sample.Last, NumberOfSeenBefore = sample.Seen - 1, VerdictSource = "stand-in"
					};
				case "fvs_submit_manual":
				case "fvs_submit_manual_sha1":
					if (route == "fvs_submit_manual")
					{
						if (f.File == null)
							return Error(ErrorCodesEnum.FileMissing);
						sha1 = Analyse(f.File).Info.SHA1;
					}
					else if (string.IsNullOrEmpty(sha1) || !samples.ContainsKey(sha1))
						return Error(ErrorCodesEnum.FileNotUploadedBefore);
					var manualId = NewId();
					manuals[manualId] = new Manual { Sha1 = sha1 };
					return new SubmitToManualResponse { ManualAnalysisId = manualId, SHA1 = sha1, ResultMessage = "Success" };
				case "fvs_manual_status":
					// Each poll moves the analysis one step on: waiting, in progress, completed.
					if (!manuals.TryGetValue(f["manual_analysis_id"] ?? "", out var manual))
						return Error(ErrorCodesEnum.ManualAnalysisNotFound);
					if (manual.Status < AnalysisStatusEnum.Completed)
						manual.Status++;
					var done = manual.Status == AnalysisStatusEnum.Completed;
					return new ManualStatusResponse
					{
						ManualAnalysisId = f["manual_analysis_id"], sha1 = manual.Sha1, AnalysisStatus = manual.Status,
						AnalysisVerdict = done ? samples[manual.Sha1].Verdict : default, AnalysisDetail = done ? "Analysed by the stand-in" : null
					};
				case "apt_start_scan":
					var scanId = NewId();
					scans[scanId] = new Scan { Key = key };
					return new StartAndFinalizeScanResponse { AptScanId = scanId, ResultMessage = "Success" };
			}
			if (route != "apt_end_scan" && route != "fat_submit_file_paths" && route != "fat_email_subscription")
				return null;
			var scan = FindScan(f["apt_scan_id"] ?? f["scan_id"], key);
			if (scan == null || (route == "apt_end_scan" && scan.Ended))
				return Error(ErrorCodesEnum.AptNoStartedScanFound);
			try
			{
				switch (route)
				{
					case "apt_end_scan":
						scan.MachineCount = int.Parse(f["machine_count"] ?? "0");
						scan.Ended = true;
						return new StartAndFinalizeScanResponse { AptScanId = f["apt_scan_id"], ResultMessage = "Success" };
					case "fat_submit_file_paths":
						foreach (var path in JsonConvert.DeserializeObject<FilePath[]>(f["file_paths"] ?? "") ?? new FilePath[0])
							Record(f["scan_id"], key, path.MachineName, path.Path, sha1);
						return new ValkyrieResponse { ResultMessage = "Success" };
					case "fat_email_subscription":
						foreach (var list in new[] { f["customer_email_list"], f["salesman_email_list"] })
							scan.Emails.AddRange(JsonConvert.DeserializeObject<string[]>(list ?? "") ?? new string[0]);
						return new ValkyrieResponse { ResultMessage = "Success" };
				}
			}
			catch (FormatException e)
			{
				return Error(ErrorCodesEnum.InvalidNumericValue, e.Message);
			}
			catch (JsonException e)
			{
				return Error(ErrorCodesEnum.BadRequest, e.Message);
			}
			return null;
		}

		Sample Analyse(byte[] data)
		{
			var sha1 = Convert.ToHexStringLower(SHA1.HashData(data));
			if (!samples.TryGetValue(sha1, out var sample))
				samples[sha1] = sample = new Sample
				{
					Info = new BasicFileInfo
					{
						SHA1 = sha1, MD5 = Convert.ToHexStringLower(MD5.HashData(data)), SHA256 = Convert.ToHexStringLower(SHA256.HashData(data)),
						FileSize = data.Length, FileType = "application/octet-stream"
					},
					Verdict = Encoding.Latin1.GetString(data).Contains(Eicar) ? ValkyrieVerdict.Malware : ValkyrieVerdict.Clean,
					First = DateTime.UtcNow
				};
			sample.Last = DateTime.UtcNow;
			sample.Seen++;
			return sample;
		}

		Scan FindScan(string scanId, string key) => scanId != null && scans.TryGetValue(scanId, out var scan) && scan.Key == key ? scan : null;

		void Record(string scanId, string key, string machine, string path, string sha1)
		{
			var scan = FindScan(scanId, key);
			if (scan != null && !string.IsNullOrEmpty(path))
				scan.Files[(machine ?? "", path)] = sha1;
		}

		/// <summary>
		/// The details page: a scan's file paths and verdicts as plain HTML, null for an unknown scan or key.
		/// </summary>
		public string Details(string key, string scanId)
		{
			var scan = FindScan(scanId, key);
			if (scan == null)
				return null;
			var html = new StringBuilder($"<html><body><h1>Scan {WebUtility.HtmlEncode(scanId)}</h1><p>{(scan.Ended ? "Ended" : "Running")}, {scan.MachineCount} computers</p>")
				.Append("<table border=\"1\"><tr><th>Computer</th><th>Path</th><th>SHA-1</th><th>Verdict</th></tr>");
			foreach (var file in scan.Files)
				html.Append($"<tr><td>{WebUtility.HtmlEncode(file.Key.Machine)}</td><td>{WebUtility.HtmlEncode(file.Key.Path)}</td><td>{file.Value}</td>")
					.Append($"<td>{(file.Value != null && samples.TryGetValue(file.Value, out var sample) ? sample.Verdict.ToString() : "Not analysed")}</td></tr>");
			return html.Append("</table></body></html>").ToString();
		}
	}
}
