/*
 * During setup, opens a Visual Studio automation instance, adds a Toolbox tab and registers the
 * activities DLL from the AssemblyPath parameter as a .NET component item; any failure is
 * swallowed so setup continues.
 */
using System;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using EnvDTE;

namespace OWA.Installer.CustomActions
{
    /// <summary>
    /// Marks this class so installer tooling runs it as a custom action.
    /// </summary>
    [RunInstaller(true)]
    public class OWAToolboxInstaller : System.Configuration.Install.Installer
    {
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            DTE dte = null;
            Window toolboxWindow = null;
            ToolBox toolbox = null;
            ToolBoxTabs tabs = null;
            ToolBoxTab owaTab = null;

            try
            {
                string assemblyPath = GetOWAAssemblyPath();
                dte = new DTEClass();
                toolboxWindow = dte.Windows.Item("{B1E99781-AB81-11D0-B683-00AA00A3EE26}");
                // If the window's object is not a ToolBox, the cast throws and the catch below
                // absorbs it.
                toolbox = (ToolBox)toolboxWindow.Object;
                tabs = toolbox.ToolBoxTabs;

                // Add OWA tab
                owaTab = tabs.Add("Office Workflow Activities");
                owaTab.Activate();

                // Add OWA activities to toolbox
                var items = owaTab.ToolBoxItems;
                items.Add("Office Workflow Activities", assemblyPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
            }
            catch (Exception)
            {
                // Don't fail installation
            }
        }

        private string GetOWAAssemblyPath()
        {
            string assemblyPath = Context.Parameters["AssemblyPath"];
            if (string.IsNullOrEmpty(assemblyPath))
            {
                throw new ApplicationException("OWA assembly path not found.");
            }
            // For example, AssemblyPath=C:\App yields C:\App\OWA.Activities.dll; a missing or
            // empty value throws, which Install then ignores.
            return Path.Combine(assemblyPath, "OWA.Activities.dll");
        }
    }
}
