/*
 * Finds the custom XML part whose properties carry StoreItemID in the bound package and stores its
 * parsed content in CustomXml. A missing part or malformed XML raises OWAException.
 */
using System.Workflow.ComponentModel;
using System.IO.Packaging;
using System.IO;
using System.Xml;

namespace OWA.Activities
{
    public class ExtractCustomXmlActivity : AbstractCustomXmlActivity
    {
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Package package = GetPackage();
            // StoreItemID must be set before execution, because it selects the part.
            PackagePart part = GetCustomXmlPart(package, StoreItemID);

            if (part == null) {
                throw new OWAException("Custom XML part not found.");
            }

            XmlDocument content = new XmlDocument();
            content.XmlResolver = null;
            
            try {
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read)) {
                    content.Load(stream);
                }
            } catch (XmlException) {
                throw new OWAException("Custom XML error");
            }
            // Assigned only after a successful load, so CustomXml keeps its earlier value when an
            // exception is thrown.
            CustomXml = content;
            return ActivityExecutionStatus.Closed;
        }
    }
}
