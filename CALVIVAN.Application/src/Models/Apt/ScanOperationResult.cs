/*
 * Pairs one scan operation with the results of the computers it scanned. Both values are set once
 * in the constructor and cannot change afterwards.
 */
namespace CALVIVAN.Application.Models.Apt
{
    public class ScanOperationResult : IScanOperationResult
    {
        public ScanOperationResult(IScanOperation scanOperation, IFatScanComputerResult[] computerResults)
        {
            ScanOperation = scanOperation;
            ComputerResults = computerResults;
        }

        public IScanOperation ScanOperation { get; }

        public IFatScanComputerResult[] ComputerResults { get; }
    }
}
