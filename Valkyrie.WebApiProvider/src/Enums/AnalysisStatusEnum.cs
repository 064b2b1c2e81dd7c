/*
 * Progress of a manual analysis; numbering starts at 1, which leaves 0 unnamed.
 */
namespace Valkyrie.WebApiProvider.Enums
{
    public enum AnalysisStatusEnum
    {
        WaitingInQueue = 1,
        InProgress = 2,
        Completed = 3
    }
}
