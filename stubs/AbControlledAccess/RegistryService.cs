// Stand-in for the maker's controlled-folder-access library: it adds the programs to Windows
// Defender's allowed applications in the registry (needs administrator rights, as at install).
using System.Collections.Generic;
using AbLog.Commons.Interfaces;
using Microsoft.Win32;

namespace AbControlledAccess.Services.Interfaces
{
    public interface IControlledAccessService
    {
        void AllowAccessToControlledFolders(IList<string> executables);
    }
}

namespace AbControlledAccess.Services
{
    using AbControlledAccess.Services.Interfaces;

    public class RegistryService : IControlledAccessService
    {
        private const string AllowedApplicationsKey =
            @"SOFTWARE\Microsoft\Windows Defender\Windows Defender Exploit Guard\Controlled Folder Access\AllowedApplications";

        private readonly IAbLog _log;

        public RegistryService(IAbLog log)
        {
            _log = log;
        }

        public void AllowAccessToControlledFolders(IList<string> executables)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(AllowedApplicationsKey))
            {
                foreach (var executable in executables)
                {
                    key.SetValue(executable, 0, RegistryValueKind.DWord);
                    _log?.Info("Allowed in controlled folders: " + executable);
                }
            }
        }
    }
}
