// Stand-in for Microsoft.Bcl.Async: namespaces that the callers import but take nothing from.
namespace Microsoft.Threading.Tasks
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Microsoft.Runtime.CompilerServices
{
    internal static class NamespacePlaceholder
    {
    }
}
