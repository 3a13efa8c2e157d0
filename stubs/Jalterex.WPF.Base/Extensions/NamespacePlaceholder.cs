// Stand-in for the maker's Jalterex.WPF.Base: ConnectionManagerBase.Commands.cs (004) imports this namespace; every name it
// uses is either defined in the repo or belongs to another library.
namespace Jalterex.WPF.Base.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}
