/*
 * Checks the toolbox custom action by running its Install step and reading what it writes to the
 * console. The Install helper redirects Console.Out and restores it afterwards.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using OWA.Installer.CustomActions;
using Xunit;

namespace OWA.Tests
{
    public class ToolboxInstallerTests
    {
        /// <summary>
        /// Passing null leaves the AssemblyPath parameter unset, so the installer sees an empty
        /// parameter set.
        /// </summary>
        private static string Install(string assemblyPath)
        {
            OWAToolboxInstaller installer = new OWAToolboxInstaller { Context = new InstallContext() };
            if (assemblyPath != null)
            {
                installer.Context.Parameters["AssemblyPath"] = assemblyPath;
            }
            TextWriter console = System.Console.Out;
            StringWriter output = new StringWriter();
            // Console.Out is process-wide, so every write the installer makes while this is in
            // effect ends up in the returned string.
            System.Console.SetOut(output);
            try
            {
                installer.Install(new Hashtable());
            }
            finally
            {
                // Restored in finally so a throwing installer can't leave other tests writing into
                // this StringWriter.
                System.Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void Install_AddsTheTabWithTheActivitiesOfAssemblyPathAndNothingWithoutIt()
        {
            string added = Install("/opt/owa");
            Assert.Contains("Toolbox tab added: Office Workflow Activities", added);
            Assert.Contains(Path.Combine("/opt/owa", "OWA.Activities.dll"), added);
            // With no AssemblyPath, the installer must write nothing at all.
            Assert.Equal("", Install(null));
        }
    }
}
