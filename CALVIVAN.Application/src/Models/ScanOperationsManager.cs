/*
 * Loads past scan operations from the data service into a new collection, setting each one's
 * Valkyrie details link through the APT service when its API key and scan id are present, and
 * returns the first stored email address.
 */
using System;
using System.Linq;
using APTAT.Common.CompositionHelper;
using CALVIVAN.Application.Services;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Scan Operations Manager interface implementation.
    /// </summary>
    public class ScanOperationsManager : IScanOperationsManager
    {
        #region fields
        private IDataService _dataService;
        private IAptService _aptService;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanOperationsManager"/> class.
        /// </summary>
        public ScanOperationsManager(IDataService dataService, IAptService aptService)
        {
            _dataService = dataService;
            _aptService = aptService;
        }

        #region IScanOperationsManager members

        /// <summary>
        /// Gets the operation collection.
        /// </summary>
        public IScanOperationCollection OperationCollection
        {
            get;
            private set;
        }
        #endregion

        public void GetPreviousScans(string keyword)
        {
            // Replaced on each call, so a new search drops earlier results.
            OperationCollection = CompositionHelper.Instance.Resolve<IScanOperationCollection>();
            var previousScans = _dataService.GetPreviousScans(keyword);
            foreach (var operation in previousScans)
            {
                // Without the info, scan id or key, DetailedLink is left as loaded, so
                // ValkyrieDetailsLinkAvailable is false if it is empty.
                if (operation.ValkyrieOperationInfo != null && !string.IsNullOrEmpty(operation.ValkyrieOperationInfo.ScanId) && !string.IsNullOrEmpty(operation.ValkyrieOperationInfo.ApiKey))
                    operation.ValkyrieOperationInfo.DetailedLink = _aptService.GetValkyrieDetailsLink(operation.ValkyrieOperationInfo.ApiKey, operation.ValkyrieOperationInfo.ScanId);
                OperationCollection.Add(operation);
            }

        }

        public bool HasPreviousScans()
        {
            return _dataService.HasPreviousScans();
        }
        public string GetEmail()
        {
            // Split always yields at least one element, so this is the text before the first
            // comma, or the whole string.
            return _dataService.GetEmails().Split(',').FirstOrDefault();
        }

    }
}
