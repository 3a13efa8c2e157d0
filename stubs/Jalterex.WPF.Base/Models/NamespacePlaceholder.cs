// Stand-in for the maker's Jalterex.WPF.Base: ConnectionManagerBase (004 Core/Core) imports this namespace and takes
// nothing from it.
namespace Jalterex.WPF.Base.Models
{
    internal static class NamespacePlaceholder
    {
    }
}
