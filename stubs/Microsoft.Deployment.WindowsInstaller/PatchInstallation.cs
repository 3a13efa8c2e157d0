// Stand-in for Microsoft.Deployment.WindowsInstaller (Windows Installer, not present here): the patch query App.xaml.cs makes.
// There is no Windows Installer on this machine, so it knows of no installed patch.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum UserContexts
    {
        Machine = 4
    }

    public enum PatchStates
    {
        Applied = 1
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
