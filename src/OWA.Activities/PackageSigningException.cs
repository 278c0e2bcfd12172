/*
 * Signals that a package could not be signed; SignPackageActivity throws it when neither an
 * explicit certificate nor one from the chosen store is available.
 */
using System;
using System.Runtime.Serialization;

namespace OWA.Activities
{
	[Serializable]
	public class PackageSigningException : OWAException
	{
		#region Constructors

		public PackageSigningException() { }
		public PackageSigningException(String message) : base(message) { }
		public PackageSigningException(String message, Exception inner) : base(message, inner) { }
		protected PackageSigningException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion
	}
}
