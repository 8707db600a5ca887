/*
 * Exception types that PusherProtocolConverter's error check returns, not throws, to describe
 * installer failures. The field and unknown-error types carry a message, while the file-creation
 * and package-start types use the base default.
 */
using System;

namespace LANLADOR.AppShell.Services
{
    public class CouldNotCreateFileException : Exception
    {
        public CouldNotCreateFileException() : base()
        { }
    }

    public class MissingRequiredFieldException : Exception
    {
        public MissingRequiredFieldException(string message) : base(message)
        { }
    }

    public class PackageStartException : Exception
    {
        public PackageStartException() : base()
        { }
    }

	public class UnknownErrorException : Exception
	{
		public UnknownErrorException(string message) : base(message)
		{

		}
	}
}
