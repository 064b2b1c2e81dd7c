// Stand-in for the maker's deployment/discovery library: namespaces the program imports but uses nothing from.
namespace APTAT.DeploymentCore.Descent
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace APTAT.DeploymentCore.DomainTargetSearch
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace APTAT.DeploymentCore.Facade.Descent.Enums
{
    internal static class NamespacePlaceholder
    {
    }
}
