/*
 * Wraps plain actions in weak actions for menu items and other listeners. The extension method
 * installs a click listener and returns the same item for chaining. ListenerHelper runs its action
 * on demand, reports false once the target is gone, and marks the action for deletion when
 * disposed.
 */
using System;
using Android.Views;

namespace Gemini.QR
{
    public static class  MenuItemHelper 
    {
        public static IMenuItem SetClickListener(this IMenuItem menuItem, Action action)
        {
            menuItem.SetOnMenuItemClickListener(new MenuItemClickListener(new GalaSoft.MvvmLight.Helpers.WeakAction(action)));
            return menuItem;
        }
    }
    public class ListenerHelper
    {
        private readonly GalaSoft.MvvmLight.Helpers.WeakAction _action;

        public ListenerHelper(Action action)
        {
            _action = new GalaSoft.MvvmLight.Helpers.WeakAction(action);
        }

        public bool OnListened()
        {
            if (!_action.IsAlive)
            {
                return false;
            }

            _action.Execute();

            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                _action.MarkForDeletion();
            }
        }

    }
}
