using System.Collections;
using System.Configuration.Install;
using OWA.Installer.CustomActions;

namespace OWA.Setup
{
    // Usage: mono OWA.Setup.exe <install folder>
    // Does InstallUtil's part for the MSI custom action: the install folder goes into the AssemblyPath parameter.
    class Program
    {
        static void Main(string[] args)
        {
            OWAToolboxInstaller installer = new OWAToolboxInstaller();
            installer.Context = new InstallContext();
            if (args.Length > 0)
            {
                installer.Context.Parameters["AssemblyPath"] = args[0];
            }
            installer.Install(new Hashtable());
        }
    }
}
