/*
 * Embeds an XML document into a package as a custom XML part keyed by a store item GUID. Execute
 * looks for an existing part for that GUID, creates one only when none is found, and then
 * overwrites the part's content with the supplied XML. Repeated runs with the same GUID therefore
 * replace the data rather than adding parts.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Workflow.ComponentModel;
using System.Xml;
using OWA.Activities.Properties;

namespace OWA.Activities
{
	public class EmbedCustomXmlActivity : AbstractCustomXmlActivity
	{
		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
		{
			Package package = GetPackage();
			Guid storeItemID = StoreItemID;
			XmlDocument customXmlData = CustomXml;

			PackagePart customXmlPart = GetCustomXmlPart(package, storeItemID);
			if (customXmlPart == null)
			{
				// A new item part is linked from the main part and gets its own properties part,
				// whose datastoreItem element records the GUID in braced form, e.g.
				// {0f8fad5b-d9cb-469f-a165-70867728950e}.
				customXmlPart = CreateCustomXmlPart(package, storeItemID);
			}

			StoreCustomXmlData(customXmlPart, customXmlData);

			return ActivityExecutionStatus.Closed;
		}

		private PackagePart CreateCustomXmlPart(Package package, Guid storeItemID)
		{
			//FYI: This structure is defined in 15.2.2 and 22.6.1 of OpenDocumentSchema-1-8.pdf

			Uri itemPartUri = CreatePartUri(package, "customXml/item.xml");
			PackagePart mainPart = GetMainPart(package);

			//customXml/item.xml <- Custom XML content database
			PackagePart customXmlPart = package.CreatePart(itemPartUri, "application/xml");
			mainPart.CreateRelationship(itemPartUri, TargetMode.Internal, RT_CustomXml);

			Uri itemPropsPartUri = CreatePartUri(package, "customXml/itemprops.xml");
			//customXml/itemprops.xml <- Custom XML data item store
			PackagePart customXmlPropsPart = package.CreatePart(itemPropsPartUri, "application/xml");

			//customXml/_rels/item1.xml.rels -> customXml/itemprops.xml
			customXmlPart.CreateRelationship(itemPropsPartUri, TargetMode.Internal, RT_CustomXmlProperties);

			using (XmlWriter writer = XmlWriter.Create(customXmlPropsPart.GetStream(FileMode.Create, FileAccess.ReadWrite)))
			{
				writer.WriteStartDocument(false);
				writer.WriteStartElement("ds", "datastoreItem", XMLNS_Datastore);
				writer.WriteAttributeString("ds", "itemID", XMLNS_Datastore, storeItemID.ToString("B"));
				writer.WriteEndDocument();
			}

			return customXmlPart;
		}

		private void StoreCustomXmlData(PackagePart customXmlPart, XmlDocument xmlDocument)
		{
			// FileMode.Create truncates the stream, so any earlier XML in the part is discarded
			// before the new document is saved.
			using (Stream stream = customXmlPart.GetStream(FileMode.Create, FileAccess.ReadWrite))
			{
				xmlDocument.Save(stream);
			}
		}
	}
}
