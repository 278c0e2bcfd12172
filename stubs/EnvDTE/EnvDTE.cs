// Plain stand-in for Visual Studio's automation model (EnvDTE), only what OWAToolboxInstaller calls. Visual Studio
// does not run here: the stand-in holds one toolbox for the process, as one running Visual Studio does, and writes
// each tab and item that it is given to standard output.
using System;

namespace EnvDTE
{
    public enum vsToolBoxItemFormat
    {
        vsToolBoxItemFormatDotNETComponent = 8
    }

    public interface DTE
    {
        Windows Windows { get; }
    }

    public class DTEClass : DTE
    {
        private static readonly Windows windows = new Windows();

        public Windows Windows
        {
            get { return windows; }
        }
    }

    public class Windows
    {
        private const string ToolboxWindowKey = "{B1E99781-AB81-11D0-B683-00AA00A3EE26}";
        private readonly Window toolboxWindow = new Window(new ToolBox());

        public Window Item(object index)
        {
            if (!ToolboxWindowKey.Equals(index as string, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("No window " + index);
            }
            return toolboxWindow;
        }
    }

    public class Window
    {
        internal Window(object windowObject)
        {
            Object = windowObject;
        }

        public object Object { get; private set; }
    }

    public class ToolBox
    {
        private readonly ToolBoxTabs tabs = new ToolBoxTabs();

        public ToolBoxTabs ToolBoxTabs
        {
            get { return tabs; }
        }
    }

    public class ToolBoxTabs
    {
        public ToolBoxTab Add(string Name)
        {
            Console.WriteLine("Toolbox tab added: " + Name);
            return new ToolBoxTab(Name);
        }
    }

    public class ToolBoxTab
    {
        private readonly ToolBoxItems items;

        internal ToolBoxTab(string name)
        {
            items = new ToolBoxItems(name);
        }

        public ToolBoxItems ToolBoxItems
        {
            get { return items; }
        }

        public void Activate() { }
    }

    public class ToolBoxItems
    {
        private readonly string tabName;

        internal ToolBoxItems(string tabName)
        {
            this.tabName = tabName;
        }

        public void Add(string Name, object Data, vsToolBoxItemFormat Format)
        {
            Console.WriteLine("Toolbox item added to {0}: {1}, {2} ({3})", tabName, Name, Data, Format);
        }
    }
}
