/*
 * Throws InvalidFoundationAddressException when an address is null, empty, only white space, or
 * contains the ':' character; any other address passes and the method just returns.
 */
using System;

namespace LANLADOR.Foundation.Common
{
	public static class FoundationAddressValidator
	{
		private const string SEPARATOR = ":";

		public static void ValidAddress(string foundationAddress)
		{
			if (String.IsNullOrWhiteSpace(foundationAddress))
			{
				throw new InvalidFoundationAddressException("Address can not be null, empty, or just white space.");
			}

			if (foundationAddress.Contains(SEPARATOR))
			{
				throw new InvalidFoundationAddressException("Address can not contain the ':' char.");
			}
		}
	}
}
