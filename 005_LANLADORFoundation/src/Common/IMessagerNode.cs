/*
 * A node that acts on raw bytes, given a converter service for typed conversion.
 */
using System;

namespace LANLADOR.Foundation.Common
{
	interface IMessagerNode
	{
		void ExecuteAction(LANLADOR.Foundation.Converter.IConverterService converter, byte[] data);
	}
}
