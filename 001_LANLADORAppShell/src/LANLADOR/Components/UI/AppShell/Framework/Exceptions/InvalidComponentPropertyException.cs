/*
 * Declares an Exception subclass with a parameterless constructor and one that takes a message.
 */
using System;

namespace LANLADOR.Components.UI.AppShell.Framework.Exceptions
{
	public class InvalidComponentPropertyException : Exception
	{
		public InvalidComponentPropertyException()
		{
		}
		public InvalidComponentPropertyException(string message) : base(message)
		{
		}
	}
}
