// Working replacement for WindowsBase's System.IO.Packaging.PackageDigitalSignatureManager, whose constructor
// throws NotImplementedException in Mono, and for PackageDigitalSignature (below), which Mono's WindowsBase alone
// can construct. Compiled into OWA.Activities, where they take the place of WindowsBase's classes (warning CS0436).
// Only the members that the activities call; signatures follow the OPC digital signature layout of ECMA-376 Part 2,
// made and checked with System.Security.Cryptography.Xml, and certificates are checked with X509Chain.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace System.IO.Packaging
{
	internal class PackageDigitalSignatureManager
	{
		#region Constants

		private static readonly String RT_Origin = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin";
		private static readonly String RT_Signature = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature";
		private static readonly String CT_Relationships = "application/vnd.openxmlformats-package.relationships+xml";
		private static readonly String XMLNS_Relationships = "http://schemas.openxmlformats.org/package/2006/relationships";
		private static readonly String XMLNS_DigitalSignature = "http://schemas.openxmlformats.org/package/2006/digital-signature";
		private static readonly String RelationshipTransform = "http://schemas.openxmlformats.org/package/2006/RelationshipTransform";
		private static readonly String PackageObjectID = "idPackageObject";

		#endregion
		#region Fields

		private readonly Package _package;

		#endregion
		#region Constructors

		public PackageDigitalSignatureManager(Package package)
		{
			_package = package;
		}

		#endregion
		#region Properties

		/// <summary>
		/// In WindowsBase the default InCertificatePart stores the certificate in a part of its
		/// own. This stub stores no certificate unless the option is InSignaturePart, so Verify
		/// later gives CertificateRequired for such a signature.
		/// </summary>
		public CertificateEmbeddingOption CertificateOption { get; set; }

		public bool IsSigned
		{
			get { return GetSignatureParts().Count > 0; }
		}

		public ReadOnlyCollection<PackageDigitalSignature> Signatures
		{
			// Each read builds new PackageDigitalSignature objects from the signature parts, and
			// each holds only the signer certificate.
			get { return GetSignatureParts().Select(part => new PackageDigitalSignature(GetSigner(Load(part, new XmlDocument())))).ToList().AsReadOnly(); }
		}

		#endregion
		#region Methods

		/// <summary>
		/// This stub returns nothing, unlike WindowsBase, whose Sign returns the new
		/// PackageDigitalSignature.
		/// </summary>
		public void Sign(IEnumerable<Uri> parts, X509Certificate2 certificate, IEnumerable<PackageRelationshipSelector> relationshipSelectors, String signatureId, IEnumerable<DataObject> signatureObjects, IEnumerable<Reference> objectReferences)
		{
			// sign what the package will save: pending core properties are written on Flush
			_package.Flush();

			XmlDocument document = new XmlDocument();
			XmlElement packageObject = document.CreateElement("Object", SignedXml.XmlDsigNamespaceUrl);
			packageObject.SetAttribute("Id", PackageObjectID);
			XmlElement manifest = Append(packageObject, "Manifest", SignedXml.XmlDsigNamespaceUrl);
			foreach (Uri part in parts)
			{
				AddManifestReference(manifest, part, null);
			}
			Dictionary<Uri, List<String>> relationshipIds = new Dictionary<Uri, List<String>>();
			foreach (PackageRelationshipSelector selector in relationshipSelectors)
			{
				if (!relationshipIds.ContainsKey(selector.SourceUri))
				{
					relationshipIds[selector.SourceUri] = new List<String>();
				}
				relationshipIds[selector.SourceUri].AddRange(selector.Select(_package).Select(relationship => relationship.Id));
			}
			foreach (KeyValuePair<Uri, List<String>> source in relationshipIds)
			{
				AddManifestReference(manifest, PackUriHelper.GetRelationshipPartUri(source.Key), source.Value);
			}

			XmlElement property = Append(Append(packageObject, "SignatureProperties", SignedXml.XmlDsigNamespaceUrl), "SignatureProperty", SignedXml.XmlDsigNamespaceUrl);
			property.SetAttribute("Id", "idSignatureTime");
			property.SetAttribute("Target", "#" + signatureId);
			XmlElement signatureTime = Append(property, "SignatureTime", XMLNS_DigitalSignature);
			Append(signatureTime, "Format", XMLNS_DigitalSignature).InnerText = "YYYY-MM-DDThh:mm:ssTZD";
			Append(signatureTime, "Value", XMLNS_DigitalSignature).InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

			SignedXml signedXml = new SignedXml();
			signedXml.SigningKey = certificate.PrivateKey;
			signedXml.Signature.Id = signatureId;
			DataObject packageData = new DataObject();
			packageData.LoadXml(packageObject);
			signedXml.AddObject(packageData);
			Reference packageReference = new Reference("#" + PackageObjectID);
			packageReference.Type = "http://www.w3.org/2000/09/xmldsig#Object";
			signedXml.AddReference(packageReference);
			foreach (DataObject signatureObject in signatureObjects)
			{
				signedXml.AddObject(signatureObject);
			}
			foreach (Reference objectReference in objectReferences)
			{
				signedXml.AddReference(objectReference);
			}
			if (CertificateOption == CertificateEmbeddingOption.InSignaturePart)
			{
				signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
			}
			signedXml.ComputeSignature();

			XmlDocument signature = new XmlDocument();
			signature.PreserveWhitespace = true;
			signature.AppendChild(signature.ImportNode(signedXml.GetXml(), true));
			Uri signatureUri = new Uri("/package/services/digital-signature/xml-signature/" + Guid.NewGuid().ToString("N") + ".psdsxs", UriKind.Relative);
			PackagePart signaturePart = _package.CreatePart(signatureUri, "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml");
			using (Stream stream = signaturePart.GetStream(FileMode.Create, FileAccess.ReadWrite))
			{
				signature.Save(stream);
			}
			GetOriginPart(true).CreateRelationship(signatureUri, TargetMode.Internal, RT_Signature);
		}

		/// <summary>
		/// exitOnFailure is ignored: this stub always stops at the first signature that does not
		/// verify. With false, WindowsBase goes on to check the remaining signatures.
		/// </summary>
		public VerifyResult VerifySignatures(bool exitOnFailure)
		{
			VerifyResult result = VerifyResult.NotSigned;
			foreach (PackagePart signaturePart in GetSignatureParts())
			{
				result = Verify(signaturePart);
				if (result != VerifyResult.Success)
				{
					break;
				}
			}
			return result;
		}

		// NoError when the certificate chains to a trusted root and is valid now, else the chain's error flags
		public static X509ChainStatusFlags VerifyCertificate(X509Certificate certificate)
		{
			X509Chain chain = new X509Chain();
			chain.Build(new X509Certificate2(certificate));
			return chain.ChainStatus.Aggregate(X509ChainStatusFlags.NoError, (flags, status) => flags | status.Status);
		}

		private VerifyResult Verify(PackagePart signaturePart)
		{
			XmlDocument document = new XmlDocument();
			SignedXml signedXml = Load(signaturePart, document);
			X509Certificate2 certificate = GetSigner(signedXml);
			if (certificate == null)
			{
				return VerifyResult.CertificateRequired;
			}
			if (!signedXml.CheckSignature(certificate.PublicKey.Key))
			{
				return VerifyResult.InvalidSignature;
			}

			XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
			ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
			ns.AddNamespace("mdssi", XMLNS_DigitalSignature);
			foreach (XmlElement reference in document.SelectNodes("//ds:Object[@Id='" + PackageObjectID + "']/ds:Manifest/ds:Reference", ns))
			{
				Uri uri = new Uri(reference.GetAttribute("URI").Split('?')[0], UriKind.Relative);
				List<String> ids = null;
				XmlNode relationshipTransform = reference.SelectSingleNode("ds:Transforms/ds:Transform[@Algorithm='" + RelationshipTransform + "']", ns);
				if (relationshipTransform != null)
				{
					ids = relationshipTransform.SelectNodes("mdssi:RelationshipReference/@SourceId", ns).Cast<XmlNode>().Select(id => id.Value).ToList();
				}
				String digest = Digest(uri, ids);
				if (digest == null)
				{
					return VerifyResult.ReferenceNotFound;
				}
				if (digest != reference.SelectSingleNode("ds:DigestValue", ns).InnerText)
				{
					return VerifyResult.InvalidSignature;
				}
			}
			return VerifyResult.Success;
		}

		private static SignedXml Load(PackagePart signaturePart, XmlDocument document)
		{
			document.PreserveWhitespace = true;
			using (Stream stream = signaturePart.GetStream(FileMode.Open, FileAccess.Read))
			{
				document.Load(stream);
			}
			SignedXml signedXml = new SignedXml(document);
			signedXml.LoadXml(document.DocumentElement);
			return signedXml;
		}

		private static X509Certificate2 GetSigner(SignedXml signedXml)
		{
			X509Certificate2 certificate = null;
			foreach (KeyInfoClause clause in signedXml.KeyInfo)
			{
				if ((clause is KeyInfoX509Data) && (((KeyInfoX509Data)clause).Certificates.Count > 0))
				{
					certificate = (X509Certificate2)((KeyInfoX509Data)clause).Certificates[0];
				}
			}
			return certificate;
		}

		private void AddManifestReference(XmlElement manifest, Uri uri, List<String> relationshipIds)
		{
			String dsig = SignedXml.XmlDsigNamespaceUrl;
			XmlElement reference = Append(manifest, "Reference", dsig);
			String contentType = (relationshipIds == null) ? _package.GetPart(uri).ContentType : CT_Relationships;
			reference.SetAttribute("URI", uri + "?ContentType=" + contentType);
			if (relationshipIds != null)
			{
				XmlElement transforms = Append(reference, "Transforms", dsig);
				XmlElement relationshipTransform = Append(transforms, "Transform", dsig);
				relationshipTransform.SetAttribute("Algorithm", RelationshipTransform);
				foreach (String id in relationshipIds)
				{
					Append(relationshipTransform, "RelationshipReference", XMLNS_DigitalSignature).SetAttribute("SourceId", id);
				}
				Append(transforms, "Transform", dsig).SetAttribute("Algorithm", SignedXml.XmlDsigC14NTransformUrl);
			}
			Append(reference, "DigestMethod", dsig).SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
			Append(reference, "DigestValue", dsig).InnerText = Digest(uri, relationshipIds);
		}

		// SHA-256 of a part, or of the selected relationships of a relationships part after the relationship
		// transform (sorted by Id, TargetMode written out) and C14N; null when the part or its source is gone
		private String Digest(Uri uri, List<String> relationshipIds)
		{
			Stream content;
			if (relationshipIds == null)
			{
				if (!_package.PartExists(uri))
				{
					return null;
				}
				content = _package.GetPart(uri).GetStream(FileMode.Open, FileAccess.Read);
			}
			else
			{
				// "/dir/_rels/name.rels" holds the relationships of "/dir/name" ("/_rels/.rels" those of the package)
				String path = uri.OriginalString;
				int rels = path.LastIndexOf("/_rels/");
				Uri source = new Uri(path.Substring(0, rels) + "/" + path.Substring(rels + 7, path.Length - rels - 12), UriKind.Relative);
				bool isPackage = (source.OriginalString == "/");
				if (!isPackage && !_package.PartExists(source))
				{
					return null;
				}
				PackageRelationshipCollection relationships = isPackage ? _package.GetRelationships() : _package.GetPart(source).GetRelationships();
				XmlDocument document = new XmlDocument();
				XmlElement root = (XmlElement)document.AppendChild(document.CreateElement("Relationships", XMLNS_Relationships));
				foreach (PackageRelationship relationship in relationships.Where(r => relationshipIds.Contains(r.Id)).OrderBy(r => r.Id, StringComparer.Ordinal))
				{
					XmlElement element = Append(root, "Relationship", XMLNS_Relationships);
					element.SetAttribute("Id", relationship.Id);
					element.SetAttribute("Type", relationship.RelationshipType);
					element.SetAttribute("Target", relationship.TargetUri.OriginalString);
					element.SetAttribute("TargetMode", relationship.TargetMode.ToString());
				}
				XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
				c14n.LoadInput(document);
				content = (Stream)c14n.GetOutput(typeof(Stream));
			}
			using (content)
			using (SHA256 sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(content));
			}
		}

		private PackagePart GetOriginPart(bool create)
		{
			foreach (PackageRelationship relationship in _package.GetRelationshipsByType(RT_Origin))
			{
				return _package.GetPart(PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri));
			}
			if (!create)
			{
				return null;
			}
			Uri originUri = new Uri("/package/services/digital-signature/origin.psdsor", UriKind.Relative);
			_package.CreateRelationship(originUri, TargetMode.Internal, RT_Origin);
			return _package.CreatePart(originUri, "application/vnd.openxmlformats-package.digital-signature-origin");
		}

		private List<PackagePart> GetSignatureParts()
		{
			List<PackagePart> result = new List<PackagePart>();
			PackagePart origin = GetOriginPart(false);
			if (origin != null)
			{
				foreach (PackageRelationship relationship in origin.GetRelationshipsByType(RT_Signature))
				{
					result.Add(_package.GetPart(PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri)));
				}
			}
			return result;
		}

		private static XmlElement Append(XmlElement parent, String name, String namespaceUri)
		{
			return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name, namespaceUri));
		}

		#endregion
	}

	/// <summary>
	/// This stub has only Signer, unlike WindowsBase's class, which also exposes members such as
	/// SigningTime and SignedParts.
	/// </summary>
	internal class PackageDigitalSignature
	{
		internal PackageDigitalSignature(X509Certificate signer)
		{
			Signer = signer;
		}

		public X509Certificate Signer { get; private set; }
	}
}
