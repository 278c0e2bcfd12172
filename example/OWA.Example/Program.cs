/*
 * Runs ReviewWorkflow on the document named by the first argument. Main passes the document path,
 * a fixed review XML and, if given, a certificate into the workflow's public properties, then
 * prints the extracted XML on completion or the error on termination. ReviewWorkflow nests eight
 * package activities inside one FileSystemPackageScope, which opens the document from
 * DocumentPath. Each child reads the scope's Package through a binding, and the workflow's own
 * properties carry the inputs and the one output.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using System.Xml;
using OWA.Activities;

namespace OWA.Example
{
    // Usage: mono OWA.Example.exe document.docx [certificate.pfx password]
    // Does the WF host's part: runs ReviewWorkflow on the document and prints what it gave.
    class Program
    {
        static int Main(string[] args)
        {
            XmlDocument review = new XmlDocument();
            review.LoadXml("<review xmlns=\"urn:owa-example\"><status>Approved</status></review>");
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["DocumentPath"] = args[0];
            parameters["Review"] = review;
            // The certificate is loaded only when both a .pfx path and its password follow the
            // document path; with fewer arguments Certificate stays null.
            if (args.Length > 2)
            {
                parameters["Certificate"] = new X509Certificate2(args[1], args[2]);
            }

            int exitCode = 0;
            WorkflowRuntime workflowRuntime = new WorkflowRuntime();
            workflowRuntime.WorkflowCompleted += delegate(object sender, WorkflowCompletedEventArgs e)
            {
                // ExtractedXml is the workflow property bound to extractCustomXml's CustomXml.
                Console.WriteLine("Extracted custom XML: " + ((XmlDocument)e.OutputParameters["ExtractedXml"]).OuterXml);
            };
            workflowRuntime.WorkflowTerminated += delegate(object sender, WorkflowTerminatedEventArgs e)
            {
                Console.WriteLine("Workflow terminated: " + e.Exception.Message);
                exitCode = 1;
            };
            // Each key in parameters must match a public property name of ReviewWorkflow.
            workflowRuntime.CreateWorkflow(typeof(ReviewWorkflow), parameters).Start();
            return exitCode;
        }
    }

    // A workflow as the workflow designer generates it: each child's Package is bound to the scope.
    public class ReviewWorkflow : SequentialWorkflowActivity
    {
        private FileSystemPackageScope packageScope;
        private CorePropertiesActivity coreProperties;
        private InspectWMLPackageActivity inspectWML;
        private EmbedCustomXmlActivity embedCustomXml;
        private ExtractCustomXmlActivity extractCustomXml;
        private MarkAsFinalActivity markAsFinal;
        private ValidatePackageActivity validatePackage;
        private SignPackageActivity signPackage;
        private ValidateSignaturesActivity validateSignatures;

        public ReviewWorkflow()
        {
            InitializeComponent();
        }

        public string DocumentPath { get; set; }

        public XmlDocument Review { get; set; }

        public X509Certificate2 Certificate { get; set; }

        public XmlDocument ExtractedXml { get; set; }

        /// <summary>
        /// Both custom XML activities use the same StoreItemID. The children run in the order they
        /// are added to packageScope. Each ActivityBind names an activity by the Name value set
        /// below, so renaming one breaks its bindings.
        /// </summary>
        private void InitializeComponent()
        {
            Guid reviewStoreItemID = new Guid("{6C3C8BC8-F283-45AE-878A-BAB7291924A1}");
            this.packageScope = new FileSystemPackageScope();
            this.coreProperties = new CorePropertiesActivity();
            this.inspectWML = new InspectWMLPackageActivity();
            this.embedCustomXml = new EmbedCustomXmlActivity();
            this.extractCustomXml = new ExtractCustomXmlActivity();
            this.markAsFinal = new MarkAsFinalActivity();
            this.validatePackage = new ValidatePackageActivity();
            this.signPackage = new SignPackageActivity();
            this.validateSignatures = new ValidateSignaturesActivity();
            // 
            // coreProperties
            // 
            this.coreProperties.Name = "coreProperties";
            this.coreProperties.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            this.coreProperties.ContentStatus = "Final";
            this.coreProperties.LastModifiedBy = "Office Workflow Accelerator";
            // 
            // inspectWML
            // 
            this.inspectWML.Name = "inspectWML";
            this.inspectWML.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            this.inspectWML.RemoveComments = true;
            this.inspectWML.RemoveReviewingData = true;
            // 
            // embedCustomXml
            // 
            this.embedCustomXml.Name = "embedCustomXml";
            this.embedCustomXml.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            this.embedCustomXml.SetBinding(AbstractCustomXmlActivity.CustomXmlProperty, new ActivityBind("ReviewWorkflow", "Review"));
            this.embedCustomXml.StoreItemID = reviewStoreItemID;
            // 
            // extractCustomXml
            // 
            this.extractCustomXml.Name = "extractCustomXml";
            this.extractCustomXml.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            this.extractCustomXml.SetBinding(AbstractCustomXmlActivity.CustomXmlProperty, new ActivityBind("ReviewWorkflow", "ExtractedXml"));
            this.extractCustomXml.StoreItemID = reviewStoreItemID;
            // 
            // markAsFinal
            // 
            this.markAsFinal.Name = "markAsFinal";
            this.markAsFinal.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            // 
            // validatePackage
            // 
            this.validatePackage.Name = "validatePackage";
            this.validatePackage.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            // 
            // signPackage
            // 
            this.signPackage.Name = "signPackage";
            this.signPackage.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            this.signPackage.SetBinding(SignPackageActivity.CertificateProperty, new ActivityBind("ReviewWorkflow", "Certificate"));
            this.signPackage.SigningName = "Office Workflow Accelerator";
            this.signPackage.SignatureLineID = "{0F2C0EB8-5B43-4F0E-9A45-6E7E1B6C1D0A}";
            // 
            // validateSignatures
            // 
            this.validateSignatures.Name = "validateSignatures";
            this.validateSignatures.SetBinding(AbstractPackageActivity.PackageProperty, new ActivityBind("packageScope", "Package"));
            // 
            // packageScope
            // 
            this.packageScope.Name = "packageScope";
            this.packageScope.SetBinding(FileSystemPackageScope.PathProperty, new ActivityBind("ReviewWorkflow", "DocumentPath"));
            this.packageScope.Activities.Add(this.coreProperties);
            this.packageScope.Activities.Add(this.inspectWML);
            this.packageScope.Activities.Add(this.embedCustomXml);
            this.packageScope.Activities.Add(this.extractCustomXml);
            this.packageScope.Activities.Add(this.markAsFinal);
            this.packageScope.Activities.Add(this.validatePackage);
            this.packageScope.Activities.Add(this.signPackage);
            this.packageScope.Activities.Add(this.validateSignatures);
            // 
            // ReviewWorkflow
            // 
            this.Activities.Add(this.packageScope);
            this.Name = "ReviewWorkflow";
        }
    }
}
