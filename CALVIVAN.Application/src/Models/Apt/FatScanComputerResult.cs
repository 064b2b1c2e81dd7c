/*
 * Holds the scan result of one computer: its identity, its online and local status, the bad files
 * found, and file counts by verdict. ScanComputerResultComparer orders lists of these by
 * MalwareFilesCount, UnknownFilesCount and Name.
 */
using System;

namespace CALVIVAN.Application.Models.Apt
{
	public class FatScanComputerResult : IFatScanComputerResult
	{
		public IFatFileResult[] BadFiles { get; set; }
		public int CleanFilesCount { get; set; }
		public int MalwareFilesCount { get; set; }
		public int InAnalysisFilesCount { get; set; }
		public ScanStage ScanStage { get; set; }
		public string StatusMessage { get; set; }
		public Guid TargetUid { get; set; }
		public int TotalFilesCount { get; set; }
		public int UnknownFilesCount { get; set; }
		public int NotAnalyzedFilesCount { get; set; }

		public string Name { get; set; }
		public string IpAddress { get; set; }

		public bool IsLocal { get; set; }
		public bool IsOnline { get; set; }
	}
}
