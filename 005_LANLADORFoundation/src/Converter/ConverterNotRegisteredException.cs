using System;

namespace LANLADOR.Foundation.Converter
{
	/// <summary>
	/// Converter not registered exception.
	/// </summary>
	public class ConverterNotRegisteredException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LANLADOR.Foundation.Converter.ConverterNotRegisteredException"/> class.
		/// </summary>
		public ConverterNotRegisteredException()
		{
		}
	}
}
