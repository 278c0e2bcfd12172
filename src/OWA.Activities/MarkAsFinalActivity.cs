/*
 * Adds a new custom-properties part to the bound package, links it from the package root and fills
 * it with the MarkAsFinal resource text.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Packaging;
using System.Workflow.ComponentModel;

namespace OWA.Activities
{
    public class MarkAsFinalActivity : AbstractPackageActivity
    {
        private static readonly string CT_CustomProperties = "application/vnd.openxmlformats-officedocument.custom-properties+xml";

        private static readonly string RT_CustomProperties = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Package package = this.GetPackage();
            // Picks "/markasfinal.xml", or a numbered name such as "/markasfinal1.xml" if that
            // name is already taken.
            Uri partUri = this.CreatePartUri(package, "markasfinal.xml");

            // The relationship that follows is created at package level, pointing from the package
            // root at the new part.
            PackagePart part = package.CreatePart(partUri, CT_CustomProperties);
            package.CreateRelationship(partUri, TargetMode.Internal, RT_CustomProperties);

            // Encoding.Unicode writes UTF-16 with a byte order mark, and disposing the writer
            // closes the part stream.
            using (StreamWriter writer = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.ReadWrite), Encoding.Unicode)) {
                writer.Write(OWA.Activities.Properties.Resources.MarkAsFinal);
            }

            return ActivityExecutionStatus.Closed;
        }
    }
}
