/*
 * Strips comments and tracked changes from the main part of a WordprocessingML package, each under
 * its own flag. Execute loads the main part's XML once. It then removes the comment parts and
 * their relationships and strips the comment anchors from the loaded XML. Next it drops deleted,
 * moved-from and formatting-change markup and unwraps insertions and moved-to content, which
 * accepts every tracked change. Finally it writes the XML back over the main part. All markup
 * removal goes through RemoveSelectedNodes.
 */
using System;
using System.Collections.Generic;
using System.Workflow.ComponentModel;
using System.IO.Packaging;
using System.IO;
using System.ComponentModel;
using System.Xml;

namespace OWA.Activities
{
    public class InspectWMLPackageActivity : AbstractPackageActivity
    {
        private static readonly string XMLNS_WML = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        private static readonly string RT_Comments = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";
        
        /// <summary>
        /// Off by default, while comment removal is on by default.
        /// </summary>
        private bool _removeReviewingData = false;
        [Category("OWA")]
        [Description("Indicates whether to remove reviewing data from the package.")]
        [DefaultValue(false)]
        public bool RemoveReviewingData
        {
            get { return _removeReviewingData; }
            set { _removeReviewingData = value; }
        }

        private bool _removeComments = true;
        [Description("Indicates whether to remove comments from the package.")]
        [Category("OWA")]
        [DefaultValue(true)]
        public bool RemoveComments
        {
            get { return _removeComments; }
            set { _removeComments = value; }
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Package package = GetPackage();
            PackagePart mainPart = GetMainPart(package);

            XmlDocument document = LoadDocument(mainPart);
            if (RemoveComments) {
                RemoveCommentParts(mainPart);
                RemoveCommentMarkup(document);
            }
            if (RemoveReviewingData) {
                RemoveReviewingInternal(document);
            }

            // The main part is rewritten even when both flags are false.
            SaveDocument(document, mainPart);
            return ActivityExecutionStatus.Closed;
        }

        private XmlDocument LoadDocument(PackagePart mainPart) {
            // load document
            try {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs or entities in the document are not fetched.
                document.XmlResolver = null;
                using (Stream stream = mainPart.GetStream(FileMode.Open, FileAccess.Read)) {
                    document.Load(stream);
                }
                return document;
            } catch (XmlException xe) {
                throw new OWAException("Unexpected XML error while remoing comment markup.", xe);
            }
        }

        public void SaveDocument(XmlDocument document, PackagePart mainPart) {
            // save document
            try {
                // FileMode.Create truncates the part, so a shorter document leaves no trailing
                // bytes from the old content.
                using (Stream stream = mainPart.GetStream(FileMode.Create, FileAccess.ReadWrite)) {
                    document.Save(stream);
                }
            } catch (XmlException xe) {
                throw new OWAException("Unexpected XML error while remoing comment markup.", xe);
            }
        }

        /// <summary>
        /// Ids and target names are gathered first, so the relationship collection is not changed
        /// while it is being enumerated.
        /// </summary>
        private void RemoveCommentParts(PackagePart mainPart) {
            // remove comment relationship/part
            List<string> relationshipsToDelete = new List<string>();
            List<Uri> partNamesToDelete = new List<Uri>();
            foreach (PackageRelationship relationship in mainPart.GetRelationshipsByType(RT_Comments)) {
                relationshipsToDelete.Add(relationship.Id);
                partNamesToDelete.Add(PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri));
            }
            foreach (string id in relationshipsToDelete) {
                mainPart.DeleteRelationship(id);
            }
            foreach (Uri partName in partNamesToDelete) {
                mainPart.Package.DeletePart(partName);
            }
        }

        /// <summary>
        /// Only the anchors and reference marks are removed; the text between a range start and its
        /// end stays in place.
        /// </summary>
        private void RemoveCommentMarkup(XmlDocument document) {
            // remove comment markup
            string[] queries = new string[]{"//w:commentRangeStart", "//w:commentReference", "//w:commentRangeEnd"};
            RemoveSelectedNodes(document, queries, false);
        }

        private void RemoveReviewingInternal(XmlDocument document) {
            // These wrappers are unwrapped, so the inserted or moved-in content stays in the
            // document.
            string[] maintainTextQueries = {"//w:ins", "//w:moveTo"};
            string[] removeTextQueries = {"//w:rPrChange", "//w:pPrChange", "//w:tblPrChange", "//w:trPrChange", "//w:tcPrChange", 
                "//w:moveFrom", "//w:moveFromRangeStart", "//w:moveFromRangeEnd", 
                "//w:moveToRangeStart", "//w:moveToRangeEnd", 
                "//w:del", "//w:delText"};
            // Deleted content and change records are removed first; after that the insertion
            // wrappers are unwrapped in a second pass.
            RemoveSelectedNodes(document, removeTextQueries, false);
            RemoveSelectedNodes(document, maintainTextQueries, true);
        }

        /// <summary>
        /// Collects the matches for all queries before removing anything, so the tree is not
        /// changed while query results are still being read. When maintainChildren is true, each
        /// node's children are moved in front of it before it is removed. For example,
        /// &lt;w:p&gt;&lt;w:ins&gt;&lt;w:r/&gt;&lt;/w:ins&gt;&lt;/w:p&gt; becomes
        /// &lt;w:p&gt;&lt;w:r/&gt;&lt;/w:p&gt;.
        /// </summary>
        private void RemoveSelectedNodes(XmlDocument document, string[] xpathQueries, bool maintainChildren) {
            List<XmlNode> markedNodes = new List<XmlNode>();
            XmlNamespaceManager nsManager = new XmlNamespaceManager(document.NameTable);
            nsManager.AddNamespace("w", XMLNS_WML);
            foreach (string query in xpathQueries) {
                foreach (XmlNode nodeToMark in document.SelectNodes(query, nsManager)) {
                    markedNodes.Add(nodeToMark);
                }
            }
            foreach (XmlNode nodeToKill in markedNodes) {
                if (maintainChildren) {
                    while (nodeToKill.HasChildNodes) {
                        // Moving the current first child each time keeps the children in their
                        // original order in front of the wrapper.
                        nodeToKill.ParentNode.InsertBefore(nodeToKill.FirstChild, nodeToKill);
                    }
                }
                // A node inside an already removed subtree, such as w:delText under a removed
                // w:del, still has its own parent in that detached subtree, so it can still be
                // removed.
                nodeToKill.ParentNode.RemoveChild(nodeToKill);
            }
        }
    }
}
