/*
 * Runs activities against a package file in the workflow runtime for the tests. Each run creates a
 * TestWorkflow with Path and either Children or Dropped set as workflow parameters. Path is bound
 * into the package scope, and the given activities are placed inside that scope. A
 * WorkflowTerminated handler captures the terminating exception so that Start can rethrow it on
 * the caller. CreateDocument, WritePart and ReadPart build and read the .docx files the tests work
 * on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.IO.Packaging;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using OWA.Activities;

namespace OWA.Tests
{
    // A workflow holding a FileSystemPackageScope over Path; Dropped children are placed in the scope as the
    // workflow designer does (their designers initialised), Children are only added.
    public class TestWorkflow : SequentialWorkflowActivity
    {
        /// <summary>
        /// The workflow's only direct child; every activity a test gives runs inside it.
        /// </summary>
        private readonly FileSystemPackageScope scope = new FileSystemPackageScope();

        public TestWorkflow()
        {
            Name = "TestWorkflow";
            scope.Name = "scope";
            // The binding ties the scope's Path to this workflow's Path, which the runtime fills
            // from the start parameters after construction.
            scope.SetBinding(FileSystemPackageScope.PathProperty, new ActivityBind("TestWorkflow", "Path"));
            Activities.Add(scope);
        }

        public string Path { get; set; }

        /// <summary>
        /// Write-only so that it can be passed as a start parameter; each set appends to the scope
        /// and never clears earlier children.
        /// </summary>
        public Activity[] Children
        {
            set
            {
                foreach (Activity child in value)
                {
                    scope.Activities.Add(child);
                }
            }
        }

        /// <summary>
        /// Children are added to the scope first, then each child's designer is created and
        /// initialised. CreateDesigner gives null for a type with no designer, and Initialize would
        /// then throw.
        /// </summary>
        public Activity[] Dropped
        {
            set
            {
                Children = value;
                foreach (Activity child in value)
                {
                    TypeDescriptor.CreateDesigner(child, typeof(IDesigner)).Initialize(child);
                }
            }
        }

        public static void Run(string path, params Activity[] dropped)
        {
            // Uses Dropped, so every test run also goes through designer initialisation of its
            // children.
            Start(path, "Dropped", dropped);
        }

        // creates and runs the workflow; throws the exception that terminated it
        public static void Start(string path, string childrenProperty, Activity[] children)
        {
            Exception terminated = null;
            WorkflowRuntime runtime = new WorkflowRuntime();
            // Only a terminating workflow sets this; one that completes leaves it null.
            runtime.WorkflowTerminated += (sender, e) => terminated = e.Exception;
            // The keys must match public property names of TestWorkflow: Path, and Children or
            // Dropped.
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "Path", path }, { childrenProperty, children } };
            runtime.CreateWorkflow(typeof(TestWorkflow), parameters).Start();
            if (terminated != null)
            {
                // The captured exception object itself is rethrown, so tests can assert on its
                // type and message.
                throw terminated;
            }
        }

        // a small Word document: core properties, a comment, an insertion, a deletion, a move and a format change
        public static string CreateDocument()
        {
            string w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            string rt = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
            // A new file in the temp folder on each call.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".docx");
            using (Package package = Package.Open(path, FileMode.Create))
            {
                // Ids 0 to 4 mark the comment range and four kinds of revision: a format change,
                // an insertion, a deletion and a move.
                PackagePart main = WritePart(package, "/word/document.xml", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml",
                    "<w:document xmlns:w='" + w + "'><w:body><w:p><w:commentRangeStart w:id='0'/>"
                    + "<w:r><w:rPr><w:b/><w:rPrChange w:id='1' w:author='A'><w:rPr/></w:rPrChange></w:rPr><w:t>kept</w:t></w:r>"
                    + "<w:ins w:id='2' w:author='A'><w:r><w:t>inserted</w:t></w:r></w:ins>"
                    + "<w:del w:id='3' w:author='A'><w:r><w:delText>deleted</w:delText></w:r></w:del>"
                    + "<w:moveFrom w:id='4' w:author='A'><w:r><w:t>moved</w:t></w:r></w:moveFrom>"
                    + "<w:commentRangeEnd w:id='0'/><w:r><w:commentReference w:id='0'/></w:r></w:p></w:body></w:document>");
                package.CreateRelationship(main.Uri, TargetMode.Internal, rt + "officeDocument");
                // The comments part is related from the main part, not from the package.
                PackagePart comments = WritePart(package, "/word/comments.xml", "application/vnd.openxmlformats-officedocument.wordprocessingml.comments+xml",
                    "<w:comments xmlns:w='" + w + "'><w:comment w:id='0' w:author='A'><w:p><w:r><w:t>note</w:t></w:r></w:p></w:comment></w:comments>");
                main.CreateRelationship(comments.Uri, TargetMode.Internal, rt + "comments");
                // The title "Draft" and the creator "Author" are the values the core properties
                // test expects to survive.
                PackagePart core = WritePart(package, "/docProps/core.xml", "application/vnd.openxmlformats-package.core-properties+xml",
                    "<cp:coreProperties xmlns:cp='http://schemas.openxmlformats.org/package/2006/metadata/core-properties' xmlns:dc='http://purl.org/dc/elements/1.1/'>"
                    + "<dc:title>Draft</dc:title><dc:creator>Author</dc:creator></cp:coreProperties>");
                package.CreateRelationship(core.Uri, TargetMode.Internal, "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties");
            }
            return path;
        }

        public static PackagePart WritePart(Package package, string partName, string contentType, string xml)
        {
            Uri uri = new Uri(partName, UriKind.Relative);
            // An existing part is reused, and contentType is then ignored and may be null;
            // FileMode.Create empties the part before writing.
            PackagePart part = package.PartExists(uri) ? package.GetPart(uri) : package.CreatePart(uri, contentType);
            using (StreamWriter writer = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write)))
            {
                writer.Write(xml);
            }
            return part;
        }

        public static string ReadPart(Package package, string partName)
        {
            // The whole part is read as one string, so tests can search the raw xml.
            using (StreamReader reader = new StreamReader(package.GetPart(new Uri(partName, UriKind.Relative)).GetStream(FileMode.Open, FileAccess.Read)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
