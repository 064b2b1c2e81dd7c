/*
 * Read-only view of one file's verdict state, keyed by SHA-1. It pairs a cloud verdict and a
 * Valkyrie result with their modification times, and only the Valkyrie time is settable.
 */
using APTAT.Core.Descent.Apt;
using APTAT.Core.Valkyrie;
using System;

namespace APTAT.Application.Models.Apt
{
	public interface IFileVerdictContext
	{
		string Sha1 { get; }

		CloudVerdict? FlsVerdict { get; }

		DateTime? FlsVerdictModifiedDate { get; }

		IValkyrieAnalysisResult ValkyrieAnalysisResult { get; }

		DateTime? ValkyrieModifiedDate { get; set; }
	}
}
