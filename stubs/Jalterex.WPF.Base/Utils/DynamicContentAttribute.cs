// Stand-in for the maker's Jalterex.WPF.Base: names the view that shows a view model.
using System;

namespace Jalterex.WPF.Base.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DynamicContentAttribute : Attribute
    {
        public DynamicContentAttribute(Type view)
        {
            View = view;
        }

        public Type View { get; }
    }
}
