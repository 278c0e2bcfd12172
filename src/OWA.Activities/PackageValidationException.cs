/*
 * Provides a distinct OWAException subtype for validation failures, carrying only a message and an
 * optional inner exception, so callers can catch it apart from signing errors.
 */
using System;
using System.Runtime.Serialization;

namespace OWA.Activities
{
	[Serializable]
	public class PackageValidationException : OWAException
	{
		#region Constructors

		public PackageValidationException() { }
		public PackageValidationException(String message) : base(message) { }
		public PackageValidationException(String message, Exception inner) : base(message, inner) { }
		protected PackageValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion
	}
}
