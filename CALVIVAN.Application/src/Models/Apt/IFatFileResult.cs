using APTAT.Core.Valkyrie;

namespace CALVIVAN.Application.Models.Apt
{
	/// <summary>
	/// Adds the cloud analysis results to a bad file item.
	/// </summary>
	public interface IFatFileResult : IBadFileItem
	{
		/// <summary>
		/// Provides notification if the file sample was ignored by ValkyrieAPI (and why). Empty if no filter was applied to the sample.
		/// </summary>
		string SkipReason { get; set; }

		/// <summary>
		/// Provides error notification during ValkyrieVerdict operation. Empty if the operation completed successfuly.
		/// </summary>
		string OperationStatus{ get; set; }

		/// <summary>
		/// Malware Probability provided by ValkyrieAPI. Expressed as percentage value where 0 is clean (float.Min()) and 1 is definitely malicious (float.Max()).
		/// </summary>
		float? MalwareProbabilityValue { get; set; }

		/// <summary>
		/// Final Verdict provided by Valkyrie Cloud.
		/// </summary>
		ValkyrieVerdict? ValkyrieVerdictValue { get; set; }

		/// <summary>
		/// Reverse Engineer Corporate white-listed this file and forced Clean verdict.
		/// </summary>
		bool IsWhiteListed { get; set; }
	}
}
