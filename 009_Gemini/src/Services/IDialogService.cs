/*
 * Base dialog contract that holds an untyped context to show dialogs in, plus a results format
 * enumeration.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Gemini.Services
{
	public interface IDialogService
	{
		void SetContext(object context);
		object Context { get; }
	}

    public enum ResultsFormat
    {
        ATD
    }
}
