/*
 * Serves as the common base for the exceptions in this namespace, so callers can catch them all in
 * one place, and the protected constructor lets serialized instances be rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace OWA.Activities
{
	[Serializable]
	public class OWAException : ApplicationException
	{
		#region Constructors

		public OWAException() { }
		public OWAException(String message) : base(message) { }
		public OWAException(String message, Exception inner) : base(message, inner) { }
		protected OWAException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		#endregion
	}
}
