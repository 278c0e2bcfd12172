/*
 * Base for each activity that works on an Open XML package supplied through the Package dependency
 * property, which is normally bound to an enclosing PackageScope. Subclasses call GetPackage in
 * Execute to fail at once when nothing was supplied. They call GetMainPart to reach the part named
 * by the package-level officeDocument relationship, and CreatePartUri to pick a part name not yet
 * in use.
 */
using System;
using System.Workflow.ComponentModel;
using System.IO.Packaging;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.IO;

namespace OWA.Activities
{
    /// <summary>
    /// Hooks in the validator that reports a missing Package and the designer that binds Package to
    /// a parent PackageScope.
    /// </summary>
    [ActivityValidator(typeof(AbstractPackageActivityValidator))]
    [Designer(typeof(AbstractPackageActivityDesigner), typeof(IDesigner))]
    public abstract class AbstractPackageActivity : Activity
    {
        private static readonly string RT_MainDocument = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

        public static DependencyProperty PackageProperty = DependencyProperty.Register("Package", typeof(Package), typeof(AbstractPackageActivity));
        [Browsable(true)]
        [Category("OWA")]
        [Description("The package to work with in the activity.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Package Package
        {
            get { return (Package)GetValue(PackageProperty); }
            set { SetValue(PackageProperty, value); }
        }
        
        /// <summary>
        /// Throws InvalidOperationException when neither a value nor a binding produced a package
        /// at run time.
        /// </summary>
        protected Package GetPackage() {
            Package package = this.Package;
            if (package == null) {
                throw new InvalidOperationException();
            }

            return package;
        }

        protected PackagePart GetMainPart(Package package) {
            PackagePart mainPart = null;

            // Only the first officeDocument relationship is used; any later ones are ignored.
            foreach (PackageRelationship rel in package.GetRelationshipsByType(RT_MainDocument)) {
                Uri partUri = PackUriHelper.ResolvePartUri(rel.SourceUri, rel.TargetUri);
                mainPart = package.GetPart(partUri);
                break;
            }

            if (mainPart == null) {
                throw new OWAException("Unexpected missing content in package, missing main part");
            }

            return mainPart;
        }

        /// <summary>
        /// Tries the given name first, then numbered variants, until one is unused. For
        /// "markasfinal.xml", which has no directory, the folder becomes "/". The candidates are
        /// "/markasfinal.xml", then "/markasfinal1.xml", "/markasfinal2.xml" and so on. After
        /// suffixes up to 999 it throws OWAException.
        /// </summary>
        protected Uri CreatePartUri(Package package, String uriString) {
            String partName = Path.GetDirectoryName(uriString).Replace('\\', '/');
            if (!partName.StartsWith("/")) {
                partName = "/" + partName;
            }
            String baseName = Path.GetFileNameWithoutExtension(uriString);
            string extension = Path.GetExtension(uriString);
            for (int i = 0; i < 1000; i++) {
                // Backslashes produced by Path are turned into the forward slashes that part URIs
                // use.
                String fileName = Path.Combine(partName, baseName + ((i > 0) ? "" + i : "") + extension).Replace('\\', '/');
                Uri uri = new Uri(fileName, UriKind.Relative);
                if (!package.PartExists(uri)) {
                    return uri;
                }
            }
            throw new OWAException("Could not create unique part name");
        }
    }
}
