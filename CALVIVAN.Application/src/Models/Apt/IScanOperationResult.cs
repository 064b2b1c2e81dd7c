/*
 * Pairs one scan operation with the result of each computer it covered.
 */
namespace CALVIVAN.Application.Models.Apt
{
    public interface IScanOperationResult
    {
        IScanOperation ScanOperation { get; }

        IFatScanComputerResult[] ComputerResults { get; }
    }
}
