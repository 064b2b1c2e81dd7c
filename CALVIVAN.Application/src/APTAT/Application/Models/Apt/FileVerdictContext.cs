/*
 * Holds one verdict change for a file hash. One constructor fills the FLS verdict and its date,
 * and the other fills the cloud analysis result and its date. The pair a constructor does not set
 * stays null, which is how a reader tells the two kinds apart.
 */
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using System;

namespace APTAT.Application.Models.Apt
{
	/// <summary>
	/// One verdict change for a file: either the file-lookup (FLS) verdict or a cloud analysis result.
	/// </summary>
	public class FileVerdictContext : IFileVerdictContext
	{
		/// <summary>
		/// Leaves ValkyrieAnalysisResult and ValkyrieModifiedDate null.
		/// </summary>
		public FileVerdictContext(string sha1, CloudVerdict flsVerdict, DateTime flsVerdictModifiedDate)
		{
			Sha1 = sha1;
			FlsVerdict = flsVerdict;
			FlsVerdictModifiedDate = flsVerdictModifiedDate;
		}

		/// <summary>
		/// Leaves FlsVerdict and FlsVerdictModifiedDate null.
		/// </summary>
		public FileVerdictContext(string sha1, IValkyrieAnalysisResult valkyrieAnalysisResult, DateTime valkyrieModifiedDate)
		{
			Sha1 = sha1;
			ValkyrieAnalysisResult = valkyrieAnalysisResult;
			ValkyrieModifiedDate = valkyrieModifiedDate;
		}

		public string Sha1 { get; }

		public CloudVerdict? FlsVerdict { get; }

		public DateTime? FlsVerdictModifiedDate { get; }

		public IValkyrieAnalysisResult ValkyrieAnalysisResult { get; }

		public DateTime? ValkyrieModifiedDate { get; set; }
	}
}
