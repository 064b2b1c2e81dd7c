// Stand-in for the maker's engine library (APTAT.Core.Valkyrie): results of the cloud file analysis.
using System;
using System.ComponentModel;
using APTAT.Core.Descent.Apt;

namespace APTAT.Core.Valkyrie
{
	public enum ValkyrieVerdict { Unknown, Clean, Malware, PotentiallyUnwanted, InProgress, Canceled, Failed }

	public interface IValkyrieAnalysisResult
	{
		string Sha1 { get; }
		ValkyrieVerdict Verdict { get; }
		float? MalwareProbability { get; }
		string SkipReason { get; }
		string OperationStatus { get; }
		bool IsWhiteListed { get; }
	}

	internal class ValkyrieAnalysisResult : IValkyrieAnalysisResult
	{
		public string Sha1 { get; set; }
		public ValkyrieVerdict Verdict { get; set; }
		public float? MalwareProbability { get; set; }
		public string SkipReason { get; set; }
		public string OperationStatus { get; set; }
		public bool IsWhiteListed { get; set; }
		public DateTime Modified { get; set; }
	}

	/// <summary>
	/// A file's cloud verdict and when it last changed (UTC).
	/// </summary>
	public class FlcResult
	{
		internal FlcResult(string sha1, CloudVerdict cloud, DateTime modifiedDateTime)
		{
			Sha1 = sha1;
			Cloud = cloud;
			ModifiedDateTime = modifiedDateTime;
		}

		public string Sha1 { get; }
		public CloudVerdict Cloud { get; }
		public DateTime ModifiedDateTime { get; }
	}

	public class AnalyzeCompletedEventArgs : AsyncCompletedEventArgs
	{
		internal AnalyzeCompletedEventArgs(Exception error, bool cancelled) : base(error, cancelled, null)
		{
		}
	}
}
