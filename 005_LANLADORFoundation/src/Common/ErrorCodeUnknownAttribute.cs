using System;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// If we want to switch back to error code based exceptions, this can be used
	/// to not throw an error if a new error code does not exist in the current version of the code.
	/// Don't forget to never use an already existing error code value.
	/// </summary>
	public class ErrorCodeUnknownAttribute : Attribute
	{
		/// <summary>
		/// Marker only; the attribute carries no data.
		/// </summary>
		public ErrorCodeUnknownAttribute()
		{
			// Does nothing here, this is just for easier identification.
		}
	}
}
