using CALVIVAN.Application.Models;
using System;


namespace CALVIVAN.Application.Services
{
    using CALVIVAN.Application.Models.Apt;

    public interface IDataService
    {
        /// <summary>
        /// Gives the full results of every computer in one past operation.
        /// </summary>
        IFatScanComputerResult[] GetScanOperationDetailed(Guid operationUid);
        IScanOperation[] GetPreviousScans(string keyword);
        bool HasPreviousScans();

        /// <summary>
        /// Emails are kept in database. Persist emails in client.
        /// </summary>
        /// <returns>Client's emails</returns>
        string GetEmails();
	}
}
