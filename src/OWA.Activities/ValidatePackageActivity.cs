/*
 * Checks each XML part of the bound package against the embedded Open XML schemas. Execute builds
 * the schema set once and selects parts by content type. Each selected part is loaded and
 * schema-validated. The first part that is malformed or invalid raises PackageValidationException
 * naming that part, and the remaining parts are not checked.
 */
using System;
using System.Workflow.ComponentModel;
using System.IO.Packaging;
using System.IO;
using System.Xml.Schema;
using System.Xml;

namespace OWA.Activities
{
    public class ValidatePackageActivity : AbstractPackageActivity
    {
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            Package package = GetPackage();
            XmlSchemaSet schemas = SchemaLoader.GetAllSchemas();
            foreach (PackagePart part in package.GetParts()) {
                if (IsXmlPart(part)) {
                    ValidatePart(part, schemas);
                }
            }
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// A part counts as XML when the last piece of its content type after splitting on '/', '.'
        /// and '+' is "xml", in any case. For example,
        /// "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml" gives
        /// "xml" and is checked, while "image/png" gives "png" and is skipped.
        /// </summary>
        private bool IsXmlPart(PackagePart part) {
            string contentType = part.ContentType;
            string[] contentTypeElements = contentType.Split(new char[] { '/', '.', '+' });
            return String.Equals(contentTypeElements[contentTypeElements.Length - 1], "xml", StringComparison.InvariantCultureIgnoreCase);
        }

        private void ValidatePart(PackagePart part, XmlSchemaSet schemas) {
            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs or entities in the part are not fetched.
            document.XmlResolver = null;
            try {
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read)) {
                    document.Load(stream);
                }
            } catch (XmlException xe) {
                string partName = part.Uri.ToString();
                string msg = String.Format("The {0} part could not be loaded", partName);
                throw new PackageValidationException(msg, xe);
            }

            document.Schemas.Add(schemas);
            try {
                // With no handler, the first validation error is thrown as
                // XmlSchemaValidationException, which is caught below.
                document.Validate(null);
            } catch (XmlSchemaValidationException se) {
                string partName = part.Uri.ToString();
                string msg = String.Format("The {0} part failed validation at line {1} with the error: {2}", partName, se.LineNumber, se.Message);
                throw new PackageValidationException(msg, se);
            }
        }
    }
}
