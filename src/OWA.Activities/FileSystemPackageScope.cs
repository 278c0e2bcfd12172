/*
 * PackageScope that reads the whole package from the file at Path before its children run, then
 * writes the changed bytes back to the same file.
 */
using System;
using System.IO.Packaging;
using System.IO;
using System.ComponentModel;
using System.Workflow.ComponentModel;

namespace OWA.Activities
{
    public class FileSystemPackageScope : PackageScope
    {
        public static DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(String), typeof(FileSystemPackageScope));

        [Description("The path to the package on the local filesystem.")]
        [Browsable(true)]
        [Category("OWA")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Path {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        protected override byte[] LoadPackage() {
            return File.ReadAllBytes(Path);
        }

        protected override void SavePackage(byte[] packageContent) {
            // WriteAllBytes replaces the file, so the saved package is exactly the in-memory
            // result of the scope's children.
            File.WriteAllBytes(Path, packageContent);
        }
    }
}
