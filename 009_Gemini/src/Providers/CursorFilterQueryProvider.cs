/*
 * Adapts a delegate to Android's IFilterQueryProvider: each RunQuery passes the filter constraint
 * to the delegate given at construction and returns its cursor.
 */
namespace Gemini.Providers {
    using Android.Database;
    using Android.Widget;
    using System;
    using Java.Lang;

    public class CursorFilterQueryProvider : Java.Lang.Object, IFilterQueryProvider {

        public CursorFilterQueryProvider(Func<ICharSequence,ICursor> function) {
            _function = function;
        }

        public ICursor RunQuery(ICharSequence constraint) {
            return _function(constraint);
        }

        private Func<ICharSequence, ICursor> _function;
    }
}
