/*
 * Holds one report build's outcome: the file name, the document bytes, the error returned from the
 * build and whether a report was produced.
 */
using System;

namespace CALVIVAN.Application.Services
{
	public class BuildReportResult
	{
		public string FileName { get; }
		public byte[] DocumentBytes { get; }
		public Exception Exception { get; }
		public bool IsGenerated { get; }

		public BuildReportResult(string fileName, byte[] documentBytes, Exception e, bool reportGenerated)
		{
			DocumentBytes = documentBytes;
			Exception = e;
			FileName = fileName;
		    IsGenerated = reportGenerated;
		}
	}
}
