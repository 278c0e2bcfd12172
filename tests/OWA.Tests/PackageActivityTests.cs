/*
 * Checks the OWA package activities end to end. Each test makes a fresh Word document with
 * TestWorkflow.CreateDocument and runs activities on it in a workflow through TestWorkflow.Run. It
 * then reopens the file read-only and asserts on parts, relationships or properties. Failures are
 * checked by the type of the exception that terminated the workflow and by words in its message.
 * The signing tests load test.pfx from the test's base directory. One of them adds that
 * certificate to the current user's root store for a single validation run and takes it out again
 * in finally.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using OWA.Activities;
using Xunit;

namespace OWA.Tests
{
    public class PackageActivityTests
    {
        /// <summary>
        /// Read-only access; tests that change a part themselves call Package.Open(path), which
        /// opens the file for reading and writing.
        /// </summary>
        private static Package Open(string path)
        {
            return Package.Open(path, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// LoadXml throws on malformed xml here, before any workflow runs.
        /// </summary>
        private static EmbedCustomXmlActivity Embed(Guid storeItemID, string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return new EmbedCustomXmlActivity { StoreItemID = storeItemID, CustomXml = document };
        }

        private static SignPackageActivity Sign()
        {
            // The password-protected test.pfx must sit beside the test assembly; its private key
            // signs, and the signature test later trusts its public part.
            X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx"), "owa");
            return new SignPackageActivity { Certificate = certificate, SigningName = "Signer", SignatureLineID = "{11111111-2222-3333-4444-555555555555}" };
        }

        [Fact]
        public void PackageScope_SavesTheChangesOfItsChildrenToThePath()
        {
            string path = TestWorkflow.CreateDocument();
            // CorePropertiesActivity is the only child here, so a Title read back from a newly
            // opened Package shows that the scope saved its children's changes to the file.
            TestWorkflow.Run(path, new CorePropertiesActivity { Title = "Final" });
            using (Package package = Open(path))
            {
                Assert.Equal("Final", package.PackageProperties.Title);
            }
        }

        [Fact]
        public void CoreProperties_SetsTheGivenPropertiesAndLeavesEmptyOnes()
        {
            string path = TestWorkflow.CreateDocument();
            DateTime created = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // Creator is an empty string and the assertions below expect "Author" to remain, so an
            // empty string counts as not given; Title is not set and keeps "Draft".
            TestWorkflow.Run(path, new CorePropertiesActivity { Subject = "Contract", Created = created, Creator = "" });
            using (Package package = Open(path))
            {
                Assert.Equal("Contract", package.PackageProperties.Subject);
                // Converted to UTC before comparing with the UTC value that was set.
                Assert.Equal(created, package.PackageProperties.Created.Value.ToUniversalTime());
                Assert.Equal("Author", package.PackageProperties.Creator);
                Assert.Equal("Draft", package.PackageProperties.Title);
            }
        }

        [Fact]
        public void CustomXml_IsEmbeddedAndExtractedByStoreItemIDAndReplacedUnderTheSameID()
        {
            string path = TestWorkflow.CreateDocument();
            Guid storeItemID = Guid.NewGuid();
            ExtractCustomXmlActivity extract = new ExtractCustomXmlActivity { StoreItemID = storeItemID };
            // Two items with different IDs go in before the extract, so the result shows the
            // extract picks its item by StoreItemID and not by position.
            TestWorkflow.Run(path, Embed(storeItemID, "<a>1</a>"), Embed(Guid.NewGuid(), "<b/>"), extract);
            Assert.Equal("<a>1</a>", extract.CustomXml.DocumentElement.OuterXml);

            ExtractCustomXmlActivity again = new ExtractCustomXmlActivity { StoreItemID = storeItemID };
            // A second run embeds under the same ID. The main part still ends with two customXml
            // relationships, one per ID, so this embed replaced the item rather than adding a
            // third.
            TestWorkflow.Run(path, Embed(storeItemID, "<a>2</a>"), again);
            Assert.Equal("<a>2</a>", again.CustomXml.DocumentElement.OuterXml);
            using (Package package = Open(path))
            {
                PackagePart main = package.GetPart(new Uri("/word/document.xml", UriKind.Relative));
                Assert.Equal(2, main.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml").Count());
            }
        }

        [Fact]
        public void ExtractCustomXml_WithAnUnknownStoreItemID_Throws()
        {
            string path = TestWorkflow.CreateDocument();
            // The workflow terminates with OWAException, and Start rethrows that exception to the
            // test.
            Assert.Throws<OWAException>(() => TestWorkflow.Run(path, new ExtractCustomXmlActivity { StoreItemID = Guid.NewGuid() }));
        }

        [Fact]
        public void InspectWML_RemovesCommentsAndReviewingDataAsTheFlagsSay()
        {
            string path = TestWorkflow.CreateDocument();
            // Default flags: the comment markup and the comments part go, but w:del is still
            // there, so reviewing data is kept by default.
            TestWorkflow.Run(path, new InspectWMLPackageActivity());
            using (Package package = Open(path))
            {
                string document = TestWorkflow.ReadPart(package, "/word/document.xml");
                Assert.DoesNotContain("comment", document);
                Assert.False(package.PartExists(new Uri("/word/comments.xml", UriKind.Relative)));
                Assert.Contains("<w:del ", document);
            }

            // Only reviewing data is removed on this pass. The inserted text stays but loses its
            // w:ins wrapper. Deleted and moved-from runs and the rPrChange format change
            // disappear.
            TestWorkflow.Run(path, new InspectWMLPackageActivity { RemoveComments = false, RemoveReviewingData = true });
            using (Package package = Open(path))
            {
                string document = TestWorkflow.ReadPart(package, "/word/document.xml");
                Assert.Contains("<w:t>kept</w:t>", document);
                Assert.Contains("<w:t>inserted</w:t>", document);
                foreach (string removed in new[] { "w:ins", "deleted", "w:del", "moved", "rPrChange" })
                {
                    Assert.DoesNotContain(removed, document);
                }
            }

            // the designer saves a value only where it differs from the declared default
            PropertyDescriptor removeReviewingData = TypeDescriptor.GetProperties(typeof(InspectWMLPackageActivity))["RemoveReviewingData"];
            // True for a value of true means the declared default of RemoveReviewingData is false.
            Assert.True(removeReviewingData.ShouldSerializeValue(new InspectWMLPackageActivity { RemoveReviewingData = true }));
        }

        [Fact]
        public void MarkAsFinal_RelatesACustomPropertiesPartWithMarkAsFinalTrue()
        {
            string path = TestWorkflow.CreateDocument();
            TestWorkflow.Run(path, new MarkAsFinalActivity());
            using (Package package = Open(path))
            {
                // Single throws unless the package has exactly one custom-properties relationship
                // at package level.
                PackageRelationship relationship = package.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties").Single();
                XmlDocument properties = new XmlDocument();
                properties.Load(package.GetPart(PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri)).GetStream(FileMode.Open, FileAccess.Read));
                // The first property element must be named _MarkAsFinal and hold a vt bool whose
                // text is "true".
                XmlElement property = (XmlElement)properties.DocumentElement.FirstChild;
                Assert.Equal("_MarkAsFinal", property.GetAttribute("name"));
                Assert.Equal("bool", property.FirstChild.LocalName);
                Assert.Equal("true", property.InnerText);
            }
        }

        [Fact]
        public void SignPackage_SignatureHoldsTheOfficeObjectAndVerifiesOnceSaved()
        {
            string path = TestWorkflow.CreateDocument();
            SignPackageActivity sign = Sign();
            // A core property change and the signing run in the same workflow, so signing follows
            // a change made to the same open package.
            TestWorkflow.Run(path, new CorePropertiesActivity { Title = "Signed" }, sign);
            // A copy built from RawData holds only the public certificate, so no private key goes
            // into the root store.
            X509Certificate2 signer = new X509Certificate2(sign.Certificate.RawData);
            // The signer becomes a trusted root for the current user only for the one validation
            // run; finally removes it even when validation throws.
            X509Store trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            trusted.Open(OpenFlags.ReadWrite);
            trusted.Add(signer);
            try
            {
                TestWorkflow.Run(path, new ValidateSignaturesActivity());
            }
            finally
            {
                trusted.Remove(signer);
                trusted.Close();
            }
            using (Package package = Open(path))
            {
                // The signature part is found by its .psdsxs extension, because its name is a new
                // GUID on every signing.
                string signature = TestWorkflow.ReadPart(package, package.GetParts().Single(part => part.Uri.OriginalString.EndsWith(".psdsxs")).Uri.OriginalString);
                // The office object must carry the SignatureLineID and SigningName set in Sign(),
                // as SetupID and SignatureText.
                Assert.Contains("<SetupID>{11111111-2222-3333-4444-555555555555}</SetupID><SignatureText>Signer</SignatureText>", signature);
            }
        }

        [Fact]
        public void ValidateSignatures_RefusesUnsignedUntrustedAndChangedPackages()
        {
            string path = TestWorkflow.CreateDocument();
            // There are three stages on one file. Unsigned gives NotSigned. Signed with a
            // certificate that is not in the root store gives InvalidCertificate. After the main
            // part changes, it gives InvalidSignature.
            Assert.Contains("NotSigned", Assert.Throws<SignatureVerificationException>(() => TestWorkflow.Run(path, new ValidateSignaturesActivity())).Message);

            TestWorkflow.Run(path, Sign());
            Assert.Contains("InvalidCertificate", Assert.Throws<SignatureVerificationException>(() => TestWorkflow.Run(path, new ValidateSignaturesActivity())).Message);
            using (Package package = Package.Open(path))
            {
                // A null content type is passed because the part already exists, and WritePart
                // then reuses it.
                TestWorkflow.WritePart(package, "/word/document.xml", null, "<changed/>");
            }
            Assert.Contains("InvalidSignature", Assert.Throws<SignatureVerificationException>(() => TestWorkflow.Run(path, new ValidateSignaturesActivity())).Message);
        }

        [Fact]
        public void SignPackage_WithNoCertificateInTheStore_NamesTheStore()
        {
            string path = TestWorkflow.CreateDocument();
            // No Certificate is set, so the activity must fail with a message that names the
            // CurrentUser store.
            Assert.Contains("CurrentUser store", Assert.Throws<PackageSigningException>(() => TestWorkflow.Run(path, new SignPackageActivity())).Message);
        }

        [Fact]
        public void ValidatePackage_AcceptsWhatTheActivitiesWrote()
        {
            string path = TestWorkflow.CreateDocument();
            // Dates taken from DateTime.Now are local times. A package written with them, custom
            // xml and mark-as-final must still pass validation.
            TestWorkflow.Run(path, new CorePropertiesActivity { Title = "Valid", Modified = DateTime.Now, LastPrinted = DateTime.Now }, Embed(Guid.NewGuid(), "<a/>"), new MarkAsFinalActivity());
            TestWorkflow.Run(path, new ValidatePackageActivity());
        }

        [Fact]
        public void ValidatePackage_NamesAnUnreadableOrInvalidPart()
        {
            string path = TestWorkflow.CreateDocument();
            // The first xml is well formed but puts "maybe" in a vt:bool. The second is not well
            // formed at all. Both must give a message naming the part.
            string customProperties = "<Properties xmlns='http://schemas.openxmlformats.org/officeDocument/2006/custom-properties' xmlns:vt='http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes'>"
                + "<property fmtid='{D5CDD505-2E9C-101B-9397-08002B2CF9AE}' pid='2' name='Reviewed'><vt:bool>maybe</vt:bool></property></Properties>";
            foreach (string xml in new[] { customProperties, "<Properties" })
            {
                // The part is created on the first pass and overwritten on the second.
                using (Package package = Package.Open(path))
                {
                    TestWorkflow.WritePart(package, "/docProps/custom.xml", "application/vnd.openxmlformats-officedocument.custom-properties+xml", xml);
                }
                Assert.Contains("/docProps/custom.xml part", Assert.Throws<PackageValidationException>(() => TestWorkflow.Run(path, new ValidatePackageActivity())).Message);
            }
        }
    }
}
