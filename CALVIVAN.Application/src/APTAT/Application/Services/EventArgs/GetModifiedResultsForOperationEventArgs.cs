/*
 * Carries one batch of changed results for a scan operation, and is what
 * IAptService.GetModifiedResultsForOperation returns. The computers, files and completion flag are
 * fixed by the constructor. The operation id, the whole-operation result and the FLC and Valkyrie
 * dictionaries are filled in afterwards through public setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using APTAT.Application.Services.EventArgs;
using APTAT.Application.Models.Apt;
using APTAT.Core.Valkyrie;
using CALVIVAN.Application.Models.Apt;

namespace APTAT.Application.Services.EventArgs
{
	public class GetModifiedResultsForOperationEventArgs : AsyncCompletedEventArgs
	{
		public GetModifiedResultsForOperationEventArgs(CALVIVAN.Application.Models.IScanResultItem[] computers, IFileVerdictContext[] files, bool operationCompleted)
			: base(null, false, null)
		{
			Computers = computers; Files = files; OperationCompleted = operationCompleted;
		}

		public CALVIVAN.Application.Models.IScanResultItem[] Computers { get; }

		public IFileVerdictContext[] Files { get; }

		public bool OperationCompleted { get; }

		public Guid OperationUid { get; set; }

		public IScanOperationResult ScanOperationResult { get; set; }

        public Dictionary<string, FlcResult> ModifiedFLCResults { get; set; }

		public Dictionary<string, IValkyrieAnalysisResult> ModifiedValkyrieResults { get; set; }
	}
}
