/*
 * Wraps any value in a Java object so lists of it can go into a non-generic ArrayAdapter, which
 * displays each item through ToString. Unwrap casts a selected item back and throws
 * InvalidCastException for any item that is not a wrapper of T.
 */
using System.Collections.Generic;
using System.Linq;
using Java.Lang;

namespace Gemini.Views.ViewHelpers
{
	public class SpinnerContentWrapper<T> : Object
	{
		public T Wrapped { get; private set; }

		public SpinnerContentWrapper(T wrap)
		{
			Wrapped = wrap;
		}

		public override string ToString()
		{
			return Wrapped.ToString();
		}

		public static List<SpinnerContentWrapper<T>> Wrap(List<T> elements)
		{
			return elements.Select(el => new SpinnerContentWrapper<T>(el)).ToList();
		}

		public static T Unwrap(Object selectedItem)
		{
			return ((SpinnerContentWrapper<T>) selectedItem).Wrapped;
		}
	}
}
