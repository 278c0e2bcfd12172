/*
 * Signs a package with an X.509 digital signature. Execute takes the certificate from the
 * Certificate property or, failing that, the first valid signing-capable certificate in the
 * configured store, and throws PackageSigningException when neither exists. SignPackage then
 * collects the core properties part and every part reachable through internal relationships,
 * starting at the package's officeDocument relationships, along with each of those relationships
 * by ID. An Office signature-info object, filled with the signature line ID and the signer name,
 * is added and referenced so that it is hashed into the signature, and the certificate is embedded
 * in the signature part.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Xml;
using OWA.Activities.Properties;

namespace OWA.Activities
{
	[ActivityValidator(typeof(SignPackageActivityValidator))]
	public class SignPackageActivity : AbstractPackageActivity
	{
		#region Constants

		private static readonly string RT_OfficeDocument = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

		#endregion
		#region Fields

		public static DependencyProperty CertificateProperty = DependencyProperty.Register("Certificate", typeof(X509Certificate2), typeof(SignPackageActivity));
		public static DependencyProperty SigningNameProperty = DependencyProperty.Register("SigningName", typeof(String), typeof(SignPackageActivity));
		public static DependencyProperty SignatureLineIDProperty = DependencyProperty.Register("SignatureLineID", typeof(String), typeof(SignPackageActivity));

		private StoreLocation _storeLocation = StoreLocation.CurrentUser;

		#endregion
		#region Properties

		[DefaultValue(StoreLocation.CurrentUser)]
		[Category("Certificate")]
		[Description("The store to retrieve a certificate from for signing the package. Used when Certificate is not specified.")]
		public StoreLocation StoreLocation
		{
			// An out-of-range value, such as (StoreLocation)7 assigned through the setter, reads
			// back as CurrentUser, so the X509Store and the error message only ever see a defined
			// location.
			get { return Enum.IsDefined(typeof(StoreLocation), _storeLocation) ? _storeLocation : StoreLocation.CurrentUser; }
			set { _storeLocation = value; }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Certificate")]
		[Description("The certificate used to sign the package.")]
		public X509Certificate2 Certificate
		{
			get { return (X509Certificate2)GetValue(CertificateProperty); }
			set { SetValue(CertificateProperty, value); }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Signature Details")]
		[Description("The name of the one signing the package.")]
		public String SigningName
		{
			get { return (String)GetValue(SigningNameProperty); }
			set { SetValue(SigningNameProperty, value); }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Signature Details")]
		[Description("The ID value of the signature line UI, if available.")]
		public String SignatureLineID
		{
			get { return (String)GetValue(SignatureLineIDProperty); }
			set { SetValue(SignatureLineIDProperty, value); }
		}

		#endregion
		#region Methods

		protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
		{
			Package package = GetPackage();
			X509Certificate2 certificate = GetCertificate();

			if (certificate == null)
			{
				String message = String.Format("No certificate was found in the {0} store", StoreLocation);
				throw new PackageSigningException(message);
			}

			SignPackage(package, certificate);

			return ActivityExecutionStatus.Closed;
		}

		private X509Certificate2 GetCertificate()
		{
			X509Certificate2 certificate = Certificate;

			if (certificate == null)
			{
				X509Store store = new X509Store(StoreLocation);
				store.Open(OpenFlags.ReadOnly);

				// Only certificates that have the DigitalSignature key usage and also pass
				// validation (the true argument) qualify, and the first match in store order is
				// used.
				X509Certificate2Collection certs = store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

				if (certs.Count > 0)
				{
					certificate = certs[0];
				}
			}
			return certificate;
		}

		private void SignPackage(Package package, X509Certificate2 certificate)
		{
			List<Uri> partsToSign = new List<Uri>();
			List<PackageRelationshipSelector> relationshipsToSign = new List<PackageRelationshipSelector>();

			// The core properties part is listed by its fixed path regardless of relationships, so
			// document metadata is always in the list of signed parts.
			partsToSign.Add(new Uri("/docProps/core.xml", UriKind.Relative));

			foreach (PackageRelationship relationship in package.GetRelationshipsByType(RT_OfficeDocument))
			{
				AddSignableItems(relationship, partsToSign, relationshipsToSign);
			}

			String signatureID = "idPackageSignature";
			DataObject officeObject = CreateOfficeObject();

			//Hash the office object element
			Reference reference = new Reference("#idOfficeObject");

			//Sign the package
			PackageDigitalSignatureManager signer = new PackageDigitalSignatureManager(package);
			signer.CertificateOption = CertificateEmbeddingOption.InSignaturePart;
			signer.Sign(partsToSign, certificate, relationshipsToSign, signatureID, new DataObject[] { officeObject }, new Reference[] { reference });
		}

		private static void AddSignableItems(PackageRelationship relationship, List<Uri> partsToSign, List<PackageRelationshipSelector> relationshipsToSign)
		{
			//Relationship should be signed
			PackageRelationshipSelector relationshipSelector = new PackageRelationshipSelector(relationship.SourceUri, PackageRelationshipSelectorType.Id, relationship.Id);
			relationshipsToSign.Add(relationshipSelector);

			// External targets have no part inside the package, so only their relationship is
			// signed.
			if (relationship.TargetMode == TargetMode.Internal)
			{
				//Part should be signed
				PackagePart part = relationship.Package.GetPart(PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri));
				// The Contains check stops both duplicates and endless recursion: if the document
				// and a header both point at one styles part, that part is added and walked once,
				// while both relationships are still recorded.
				if (!partsToSign.Contains(part.Uri))
				{
					partsToSign.Add(part.Uri);

					//Handle relationships in the part
					foreach (PackageRelationship childRelationship in part.GetRelationships())
					{
						AddSignableItems(childRelationship, partsToSign, relationshipsToSign);
					}
				}
			}
		}

		private DataObject CreateOfficeObject()
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(Resources.OfficeObject);

			XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
			ns.AddNamespace("x", SignedXml.XmlDsigNamespaceUrl);
			ns.AddNamespace("o", "http://schemas.microsoft.com/office/2006/digsig");

			// The resource template must contain the SetupID and SignatureText elements at these
			// paths, otherwise SelectSingleNode yields null and setting InnerText throws. Empty
			// values leave the template's text as it is.
			if (!String.IsNullOrEmpty(SignatureLineID))
			{
				String setupIDPath = "/x:SignatureProperties/x:SignatureProperty/o:SignatureInfoV1/o:SetupID";
				document.SelectSingleNode(setupIDPath, ns).InnerText = SignatureLineID;
			}

			if (!String.IsNullOrEmpty(SigningName))
			{
				String signatureTextPath = "/x:SignatureProperties/x:SignatureProperty/o:SignatureInfoV1/o:SignatureText";
				document.SelectSingleNode(signatureTextPath, ns).InnerText = SigningName;
			}

			DataObject dataObject = new DataObject();
			dataObject.LoadXml(document.DocumentElement);
			dataObject.Id = "idOfficeObject";

			return dataObject;
		}

		#endregion
	}
}
