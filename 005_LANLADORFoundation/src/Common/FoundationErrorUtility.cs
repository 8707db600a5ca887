/*
 * Turns an error packet into an exception for the caller to throw. Only the first byte is read,
 * using the FoundationErrorCode values.
 */
using System;
using Newtonsoft.Json;

namespace LANLADOR.Foundation.Common
{
	public static class FoundationErrorUtility
	{
		public static Exception ExceptionFromErrorData(byte[] data)
		{
			// Null or empty data gives a state exception. A first byte of 0 gives an address
			// exception, 1 gives a port exception, and any other byte falls back to an address
			// exception.
			if (data == null || data.Length == 0)
			{
				return new InvalidFoundationStateException("Empty error data packet.");
			}

			if (data[0] == 0)
			{
				return new InvalidFoundationAddressException("Packet could not be routed.");
			}

			if (data[0] == 1)
			{
				return new InvalidFoundationPortException("Port is invalid.");
			}

			return new InvalidFoundationAddressException("Unknown error. Error packet contained data that could not be decoded.");
		}
	}
}
