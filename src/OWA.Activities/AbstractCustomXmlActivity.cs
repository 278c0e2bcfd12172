/*
 * Locates a custom XML part inside an Open XML package by its store item ID. GetCustomXmlPart
 * walks the custom XML relationships of the main document part. For each target part it asks
 * HasStoreItemID, which opens that part's properties part and compares its itemID attribute with
 * the requested Guid. The first match is returned, or null when none matches. Subclasses set
 * StoreItemID before calling the lookup, and they read or fill CustomXml.
 */
using System;
using System.ComponentModel;
using System.Workflow.ComponentModel;
using System.Xml;
using System.IO.Packaging;
using System.IO;

namespace OWA.Activities
{
    public abstract class AbstractCustomXmlActivity : AbstractPackageActivity
    {
        /// <summary>
        /// Relationship type linking the main part to each custom XML part; GetCustomXmlPart
        /// follows only relationships of this type.
        /// </summary>
        protected static readonly string RT_CustomXml = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml";

        /// <summary>
        /// Namespace of the itemID attribute read from a custom XML properties part.
        /// </summary>
        protected static readonly string XMLNS_Datastore = "http://schemas.openxmlformats.org/officeDocument/2006/customXml";

        /// <summary>
        /// Relationship type from a custom XML part to its properties part, which carries the
        /// itemID.
        /// </summary>
        protected static readonly string RT_CustomXmlProperties = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXmlProps";

        /// <summary>
        /// Registered as a dependency property so the XML can be bound to properties of other
        /// activities in the workflow.
        /// </summary>
        public static DependencyProperty CustomXmlProperty = DependencyProperty.Register("CustomXml", typeof(XmlDocument), typeof(AbstractCustomXmlActivity));

        [Category("OWA")]
        [Description("The data to embed in the package.")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public XmlDocument CustomXml
        {
            get { return (XmlDocument)GetValue(CustomXmlProperty); }
            set { SetValue(CustomXmlProperty, value); }
        }

        /// <summary>
        /// Plain field rather than a dependency property, so it is set directly and not through an
        /// activity binding.
        /// </summary>
        private Guid _storeItemID;

        public Guid StoreItemID {
            get { return _storeItemID; }
            set { _storeItemID = value; }
        }

        /// <summary>
        /// GetMainPart throws OWAException when the package has no main document, so this throws
        /// rather than returning null in that case.
        /// </summary>
        protected PackagePart GetCustomXmlPart(Package package, Guid storeItemID) {
            PackagePart mainPart = GetMainPart(package);
            PackagePart result = null;
            foreach (PackageRelationship relationship in mainPart.GetRelationshipsByType(RT_CustomXml)) {
                Uri partUri = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);
                PackagePart part = package.GetPart(partUri);
                if (HasStoreItemID(part, storeItemID)) {
                    result = part;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first properties relationship is looked at. A part without one, or whose
        /// properties are not well-formed XML, counts as not matching.
        /// </summary>
        private bool HasStoreItemID(PackagePart customXmlPart, Guid storeItemID) {
            bool result = false;
            PackagePart relPart = null;
            foreach (PackageRelationship relationship in customXmlPart.GetRelationshipsByType(RT_CustomXmlProperties)) {
                Uri partUri = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);
                relPart = customXmlPart.Package.GetPart(partUri);
                break;
            }
            if (relPart != null) {
                try {
                    XmlDocument relDoc = new XmlDocument();
                    // With no resolver, external DTDs or entities named by the properties part are
                    // not fetched.
                    relDoc.XmlResolver = null;
                    using (Stream stream = relPart.GetStream(FileMode.Open, FileAccess.Read)) {
                        relDoc.Load(stream);
                    }
                    XmlAttribute itemIDAttribute = relDoc.DocumentElement.Attributes["itemID", XMLNS_Datastore];
                    Guid itemID = new Guid(itemIDAttribute.Value);

                    // Guids compare by value, so the letter case and brace format of the attribute
                    // text do not affect the match.
                    result = (itemID == storeItemID);
                }
                catch (XmlException)
                {
                }
            }
            return result;
        }
    }
}
