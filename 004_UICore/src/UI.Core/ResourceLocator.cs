using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UI.Core
{
    /// <summary>
    /// Finds the program's shared instances by key: an instance registered (or created) here first, else a resource of the
    /// running WPF application (App.xaml), else, when <paramref name="create"/> allows it, a new instance registered under the key.
    /// </summary>
    public static class ResourceLocator
    {
        private static readonly Dictionary<string, object> Instances = new Dictionary<string, object>();

        public static T Find<T>(string key, bool create = true) where T : class
        {
            lock (Instances)
            {
                object instance;
                if (Instances.TryGetValue(key, out instance) || (instance = FindApplicationResource(key)) != null)
                {
                    return (T)instance;
                }
                if (!create)
                {
                    throw new InvalidOperationException($"'{key}' has not been created yet");
                }
                T created = Activator.CreateInstance<T>();
                Instances[key] = created;
                return created;
            }
        }

        public static void Register(string key, object instance)
        {
            lock (Instances)
            {
                Instances[key] = instance;
            }
        }

        private static object FindApplicationResource(string key)
        {
            try
            {
                return ApplicationResource(key);
            }
            catch (System.IO.FileNotFoundException)
            {
                // No PresentationFramework (the tests run under Mono): there is no application to ask.
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object ApplicationResource(string key)
        {
            return System.Windows.Application.Current?.TryFindResource(key);
        }
    }
}
