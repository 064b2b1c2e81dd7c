// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore): a computer that can be scanned.
namespace APTAT.DeploymentCore
{
    public interface IComputer
    {
    }
}
