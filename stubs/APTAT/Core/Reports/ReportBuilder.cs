// Stand-in for the maker's engine library (APTAT.Core.Reports): builds the HTML reports of a scan operation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;

namespace APTAT.Core.Reports
{
	internal static class ReportBuilder
	{
		public static ReportBuildResult Build(AggregatedScanResults op, ReportType type, string detailsLink)
		{
			var cloud = type == ReportType.ExecutiveWithValkyrie || type == ReportType.DetailedPerDeviceWithValkyrie || type == ReportType.DetailedPerProgramWithValkyrie;
			var verdicts = op.VerdictsSnapshot();
			var computers = op.Computers;
			var html = new StringBuilder();
			var title = type == ReportType.Executive || type == ReportType.ExecutiveWithValkyrie ? "Executive summary"
				: type == ReportType.PerDevice || type == ReportType.DetailedPerDeviceWithValkyrie ? "Detailed report per device" : "Detailed report per program";
			html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(title).Append("</title>")
				.Append("<style>body{font-family:sans-serif}table{border-collapse:collapse;margin-bottom:1em}th,td{border:1px solid #999;padding:2px 6px;text-align:left}</style></head><body>")
				.Append("<h1>").Append(title).Append("</h1><p>")
				.Append(Encode($"Scan {op.OperationUid} ({op.Kind}) started {op.Started:g}, " + (op.Finished.HasValue ? $"finished {op.Finished:g}" : "not finished") + $"; {computers.Length} computer(s)."))
				.Append("</p>");
			Table(html, new[] { "Files", "Safe", "Malware", "Unknown", "No verdict", "Failed to analyse" }, new[]
			{
				new object[] { computers.Sum(c => c.TotalFilesCount), computers.Sum(c => c.SafeFilesCount), computers.Sum(c => c.MalwareFilesCount),
					computers.Sum(c => c.UnknownFilesCount), computers.Sum(c => c.NoVerdictFilesCount), computers.Sum(c => c.FailedToAnalyzeFilesCount) }
			});
			if (cloud)
			{
				html.Append("<h2>Cloud analysis</h2>");
				Table(html, new[] { "Cloud verdict", "Files" }, verdicts.Values.GroupBy(v => v.Verdict).Select(g => new object[] { g.Key, g.Count() }));
				if (detailsLink != null)
					html.Append("<p><a href=\"").Append(Encode(detailsLink)).Append("\">Cloud analysis details</a></p>");
			}

			var fileHeaders = new[] { "File", "SHA-1", "Size", "Product", "Version", "Verdict" }.Concat(cloud ? new[] { "Cloud analysis" } : new string[0]).ToArray();
			if (type == ReportType.Executive || type == ReportType.ExecutiveWithValkyrie)
			{
				html.Append("<h2>Computers</h2>");
				Table(html, new[] { "Computer", "Address", "Status", "Files", "Safe", "Malware", "Unknown" }, computers.Select(c => new object[]
					{ c.Name, c.IpAddress, c.ShortStatusMessage, c.TotalFilesCount, c.SafeFilesCount, c.MalwareFilesCount, c.UnknownFilesCount }));
			}
			else if (type == ReportType.PerDevice || type == ReportType.DetailedPerDeviceWithValkyrie)
			{
				foreach (var c in computers)
				{
					html.Append("<h2>").Append(Encode($"{c.Name} {c.IpAddress}")).Append("</h2><p>").Append(Encode(c.ShortStatusMessage?.ToString())).Append("</p>");
					Table(html, fileHeaders, c.BadFiles.Select(f => FileRow(f, f.Path, cloud, verdicts)));
				}
			}
			else
			{
				html.Append("<h2>Programs</h2>");
				var programs = computers.SelectMany(c => c.BadFiles.Select(f => (Computer: c, File: f))).GroupBy(x => x.File.Sha1, StringComparer.OrdinalIgnoreCase);
				Table(html, fileHeaders.Concat(new[] { "Found on" }).ToArray(), programs.Select(g => FileRow(g.First().File, g.First().File.Description ?? g.First().File.Path, cloud, verdicts)
					.Concat(new object[] { string.Join("; ", g.Select(x => $"{x.Computer.Name}: {x.File.Path}")) }).ToArray()));
			}
			html.Append("</body></html>");
			return new ReportBuildResult($"Report_{type}_{DateTime.Now:yyyyMMdd_HHmmss}.html", Encoding.UTF8.GetBytes(html.ToString()), null);
		}

		private static object[] FileRow(IModule file, string name, bool cloud, Dictionary<string, ValkyrieAnalysisResult> verdicts)
		{
			var row = new List<object> { name, file.Sha1, file.Size, file.Product, file.Version, VerdictText(file.Cloud) };
			if (cloud)
				row.Add(verdicts.TryGetValue(file.Sha1, out var v)
					? v.Verdict + (v.MalwareProbability.HasValue ? $" ({v.MalwareProbability / 100:P0})" : "")
					: "Not analysed");
			return row.ToArray();
		}

		private static string VerdictText(CloudVerdict verdict)
		{
			switch (verdict)
			{
				case CloudVerdict.Clean: return "Safe";
				case CloudVerdict.Black_Zone_Malware: return "Malware";
				case CloudVerdict.NoVerdict_Zone_Unknown: return "No verdict";
				case CloudVerdict.Clean_Zone_Unknown: return "Unknown";
				default: return "Not checked";
			}
		}

		private static void Table(StringBuilder html, string[] headers, IEnumerable<object[]> rows)
		{
			html.Append("<table><tr>");
			foreach (var header in headers)
				html.Append("<th>").Append(Encode(header)).Append("</th>");
			html.Append("</tr>");
			foreach (var row in rows)
			{
				html.Append("<tr>");
				foreach (var cell in row)
					html.Append("<td>").Append(Encode(cell?.ToString())).Append("</td>");
				html.Append("</tr>");
			}
			html.Append("</table>");
		}

		private static string Encode(string text)
		{
			return WebUtility.HtmlEncode(text ?? string.Empty);
		}
	}
}
