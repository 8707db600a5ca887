/*
 * Extension that closes and then disposes a cursor, and does nothing when the cursor is null.
 */
using Android.Database;

namespace Gemini.Framework.Helpers
{
    public static class CursorHelper
    {
        public static void CloseAndDisposeCursor(this ICursor cursor)
        {
            if (cursor == null)
                return;
            
            cursor.Close();
            cursor.Dispose();
        }
    }
}
