// Stand-in for the maker's Jalterex.WPF.Base: the view model base.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jalterex.WPF.Base
{
    /// <summary>
    /// Base of the view models. The constructor calls <see cref="DesignTimeConstructor"/> in the designer and
    /// <see cref="RunTimeConstructor"/> otherwise.
    /// </summary>
    public abstract class ViewModel : Model
    {
        protected ViewModel()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                DesignTimeConstructor();
            }
            else
            {
                RunTimeConstructor();
            }
        }

        /// <summary>
        /// No caller records validation errors, so a view model never has any.
        /// </summary>
        public bool HasErrors
        {
            get { return false; }
        }

        public virtual void RunTimeConstructor()
        {
        }

        public virtual void DesignTimeConstructor()
        {
        }

        /// <summary>
        /// Called when the view model becomes the shown one.
        /// </summary>
        public virtual void OnChangedInit()
        {
        }

        /// <summary>
        /// Called when the view model stops being the shown one.
        /// </summary>
        public virtual void OnChangeCleanup()
        {
        }

        protected bool SetProperty<T>(ref T field, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref field, value, propertyName))
            {
                return false;
            }

            onChanged?.Invoke();
            return true;
        }
    }
}
