/*
 * Runs a weakly held action when a menu item is clicked. Once the action's target is gone, the
 * click is reported as unhandled. Disposing marks the action for deletion.
 */
using Java.Lang;
using Android.Views;

namespace Gemini.QR
{

    public class MenuItemClickListener : Java.Lang.Object, IMenuItemOnMenuItemClickListener
    {
        private readonly GalaSoft.MvvmLight.Helpers.WeakAction _action;
        public MenuItemClickListener(GalaSoft.MvvmLight.Helpers.WeakAction action)
        {
            _action = action;
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            if (!_action.IsAlive)
            {
                return false;
            }

            _action.Execute();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _action.MarkForDeletion();
            }
        }
    }
}
