/*
 * Adapts a delegate to SimpleCursorAdapter's cursor-to-string converter: each
 * ConvertToStringFormatted call hands the cursor to the delegate supplied at construction and
 * returns its text.
 */
namespace Gemini.Providers {
    using Android.Database;
    using Android.Widget;
    using System;
    using Java.Lang;

    public class CursorToStringConverter : Java.Lang.Object, SimpleCursorAdapter.ICursorToStringConverter {

        public CursorToStringConverter(Func<ICursor, ICharSequence> converter) {
            _converter = converter;
        }

        public ICharSequence ConvertToStringFormatted(ICursor cursor) {
            return _converter(cursor);
        }

        private Func<ICursor, ICharSequence> _converter;
    }
}
