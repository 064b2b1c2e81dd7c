namespace CALVIVAN.Application.Models
{
    public interface IScanOperationsManager
    {
        #region SERVICE MEMBERS
        /// <summary>
        /// Results are returned through OperationCollection, not from this call.
        /// </summary>
        void GetPreviousScans(string keyword);
        bool HasPreviousScans();
        #endregion

        #region DATA MEMBERS
        IScanOperationCollection OperationCollection { get; }
		#endregion

		/// <summary>
		/// Emails are kept in database. Persist emails in client.
		/// </summary>
		/// <returns>Client's emails</returns>
		string GetEmail();
	}
}
