/*
 * Reports a failed package signature check, keeping the VerifyResult and putting it in the
 * message. GetObjectData stores the result under the key VerifyResult, and the protected
 * constructor reads the same key back, so the two names must stay equal for serialization
 * round-trips.
 */
using System;
using System.IO.Packaging;
using System.Runtime.Serialization;

namespace OWA.Activities
{
	[Serializable]
	public class SignatureVerificationException : OWAException
	{
		#region Constants

		private static readonly String _defaultMessage = "The signature verification failed with error code {0}";

		#endregion
		#region Fields

		private VerifyResult _verifyResult;

		#endregion
		#region Constructors

		public SignatureVerificationException(VerifyResult result) : base(String.Format(_defaultMessage, result))
		{
			_verifyResult = result;
		}

		protected SignatureVerificationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			_verifyResult = (VerifyResult) info.GetValue("VerifyResult", typeof(VerifyResult));
		}

		#endregion
		#region Methods

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("VerifyResult", _verifyResult);
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
