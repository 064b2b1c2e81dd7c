using APTAT.Core.Valkyrie;

namespace CALVIVAN.Application.Models.Apt
{
	/// <summary>
	/// A stored bad file with its cloud analysis details.
	/// </summary>
	public class FatFileResult : BadFileItem, IFatFileResult
	{
		public string SkipReason { get; set; }

		public string OperationStatus { get; set; }

		public float? MalwareProbabilityValue { get; set; }

		public ValkyrieVerdict? ValkyrieVerdictValue { get; set; }

		public bool IsWhiteListed { get; set; }
	}
}
