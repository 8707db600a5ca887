/*
 * Exception types for a user without an organization, an invalid hardware selection, unsupported
 * tests and a generic error identified by keys.
 */
using System;
namespace Gemini.Exceptions {
	public class OrganizationNotFoundException : Exception {
		public OrganizationNotFoundException (string user) : base (string.Format ("No Organization found for user {0}", user)) {
		}
		/// <summary>
		/// Prefixes the type name to the message and drops the stack trace that the default
		/// ToString would include.
		/// </summary>
		public override string ToString () {
			return string.Format ("[OrganizationNotFoundException] {0}", Message);
		}
	}

	public class InvalidHardwareSelectionException : Exception {
		public InvalidHardwareSelectionException () : base () {}
	}

	public class TestNotSupportedException : Exception {
		public TestNotSupportedException (string message) : base(message) {}
	}

	public class EngineDoesNotSupportTestException : Exception {
		public EngineDoesNotSupportTestException (string message) : base(message) {}
	}

	/// <summary>
	/// Carries two integer keys instead of a message, so the base message keeps its default text.
	/// </summary>
	public class GenericException : Exception
	{
		public int HeaderKey { get; }
		public int BodyKey { get; }

		public GenericException(int headerKey, int bodyKey)
		{
			HeaderKey = headerKey;
			BodyKey = bodyKey;
		}
	}
}
