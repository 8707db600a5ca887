using System;

namespace LANLADOR.Foundation.Converter
{
	/// <summary>
	/// Converter already registered exception.
	/// </summary>
	public class ConverterAlreadyRegisteredException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LANLADOR.Foundation.Converter.ConverterAlreadyRegisteredException"/> class.
		/// </summary>
		public ConverterAlreadyRegisteredException()
		{
		}
	}
}
