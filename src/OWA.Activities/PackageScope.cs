/*
 * Loads a package as bytes through LoadPackage and opens it in memory for the child activities.
 * When the sequence finishes, it hands the resulting bytes to SavePackage. Subclasses decide where
 * the bytes come from and where they go. Children reach the open package through their Package
 * binding to this scope. The backing MemoryStream is kept in UserData between Execute and
 * OnSequenceComplete.
 */
using System;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.IO.Packaging;
using System.IO;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace OWA.Activities
{
    [Designer(typeof(PackageScopeDesigner), typeof(IDesigner))]
    public abstract class PackageScope : SequenceActivity
    {
        private Package _package;
        
        [Category("OWA")]
        [Description("The package used inside the PackageScope.")]
        public Package Package {
            get { return _package; }
            set { _package = value; } 
        }
        
        
        /// <summary>
        /// Rejects activities added at run time that are not package activities.
        /// </summary>
        protected override void OnActivityChangeAdd(ActivityExecutionContext executionContext, Activity addedActivity) {
            if (!(addedActivity is AbstractPackageActivity)) {
                throw new Exception("Only AbstractPackageActivity children allowed");
            }

            base.OnActivityChangeAdd(executionContext, addedActivity);
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            MemoryStream memoryStream = new MemoryStream();

            // Copying into a MemoryStream keeps all edits in memory until the sequence completes.
            byte[] loadedPackage = LoadPackage();
            memoryStream.Write(loadedPackage, 0, loadedPackage.Length);

            // Replaces any package assigned to Package earlier.
            _package = Package.Open(memoryStream, FileMode.Open, FileAccess.ReadWrite);
            UserData.Add("stream", memoryStream);
            
            return base.Execute(executionContext);
        }

        protected override void OnSequenceComplete(ActivityExecutionContext executionContext)
        {
            MemoryStream memoryStream = (MemoryStream)UserData["stream"];
            // Flush writes pending part changes into the MemoryStream, so it has to come before
            // ToArray for the saved bytes to include them.
            _package.Flush();
            SavePackage(memoryStream.ToArray());
            _package.Close();
            memoryStream.Close();
            UserData["stream"] = null;
            base.OnSequenceComplete(executionContext);
        }
        
        protected abstract byte[] LoadPackage();
        protected abstract void SavePackage(byte[] packageContent);
    }    
}
