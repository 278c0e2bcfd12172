/*
 * Fails unless the bound package is signed, every signature verifies and each signer's certificate
 * passes VerifyCertificate. Failures throw SignatureVerificationException carrying a VerifyResult.
 */
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using System.Workflow.ComponentModel;

namespace OWA.Activities
{
    public class ValidateSignaturesActivity : AbstractPackageActivity
    {
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Package package = GetPackage();
            PackageDigitalSignatureManager signatureManager = new PackageDigitalSignatureManager(package);

            if (!signatureManager.IsSigned) {
                throw new SignatureVerificationException(VerifyResult.NotSigned);
            }

            // Passing false makes it check every signature instead of stopping at the first
            // failure.
            VerifyResult result = signatureManager.VerifySignatures(false);
            if (result != VerifyResult.Success) {
                throw new SignatureVerificationException(result);
            }
            foreach (PackageDigitalSignature signature in signatureManager.Signatures) {
                // Any chain status other than NoError is reported as InvalidCertificate, so the
                // specific status flags are not passed on.
                if (PackageDigitalSignatureManager.VerifyCertificate(signature.Signer) != X509ChainStatusFlags.NoError) {
                    throw new SignatureVerificationException(VerifyResult.InvalidCertificate);
                }
            }

            return ActivityExecutionStatus.Closed;
        }
    }
}
