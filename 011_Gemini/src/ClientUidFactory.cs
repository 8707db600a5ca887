/*
 * Each call returns a newly generated random GUID in its default string form, for use as a unique
 * client id.
 */
using System;

namespace Gemini
{
	public class ClientUidFactory
	{
		public ClientUidFactory()
		{
		}

		public static String Uid()
		{
			return Guid.NewGuid().ToString();
		}
	}
}
