// Stand-in for Microsoft.Deployment.WindowsInstaller (Windows Installer, not present here): the patch query App.xaml.cs makes.
// There is no Windows Installer on this machine, so it knows of no installed patch.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum UserContexts
    {
        None = 0,
        UserManaged = 1,
        UserUnmanaged = 2,
        Machine = 4,
        All = 7
    }

    public enum PatchStates
    {
        None = 0,
        Applied = 1,
        Superseded = 2,
        Obsoleted = 4,
        Registered = 8,
        All = 15
    }

    public sealed class PatchInstallation
    {
        public string DisplayName { get; private set; }

        public static IEnumerable<PatchInstallation> GetPatches(string patchCode, string targetProductCode, string userSid, UserContexts context, PatchStates states)
        {
            return Enumerable.Empty<PatchInstallation>();
        }
    }
}
