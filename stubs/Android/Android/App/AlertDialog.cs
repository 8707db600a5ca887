// Stands in for Mono.Android's Android.App.AlertDialog and its Builder: a dialog with a title, a message, an
// optional view or item list and up to three buttons, all real views (Resource.Id.Title, Message, Button1-3),
// so the host can read and click them; a button runs its handler, then dismisses the dialog.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class AlertDialog : Dialog
    {
        private readonly LinearLayout _root;
        private readonly TextView _title;
        private readonly TextView _message;
        private readonly FrameLayout _custom;
        private readonly Button[] _buttons = new Button[3];
        private readonly EventHandler<DialogClickEventArgs>[] _handlers = new EventHandler<DialogClickEventArgs>[3];

        protected internal AlertDialog(Context context) : base(context)
        {
            _root = new LinearLayout(context) { Orientation = Orientation.Vertical };
            _title = new TextView(context) { Id = Android.Resource.Id.Title, Visibility = ViewStates.Gone };
            _message = new TextView(context) { Id = Android.Resource.Id.Message, Visibility = ViewStates.Gone };
            _custom = new FrameLayout(context) { Visibility = ViewStates.Gone };
            // The list always exists here, hidden until items are set, unlike Android, where a
            // dialog without items has no list view and ListView gives null.
            ListView = new ListView(context) { Visibility = ViewStates.Gone };
            _root.AddView(_title);
            _root.AddView(_message);
            _root.AddView(ListView);
            _root.AddView(_custom);
            int[] ids = { Android.Resource.Id.Button1, Android.Resource.Id.Button2, Android.Resource.Id.Button3 };
            for (int i = 0; i < 3; i++)
            {
                int which = -1 - i;
                var button = new Button(context) { Id = ids[i], Visibility = ViewStates.Gone };
                button.Click += (sender, e) => ButtonClicked(which);
                _buttons[i] = button;
                _root.AddView(button);
            }
            Window.SetContentView(_root);
        }

        /// <summary>
        /// The theme is ignored, unlike Android, which styles the dialog with it; the Builder's
        /// theme overload drops it the same way.
        /// </summary>
        protected AlertDialog(Context context, int themeResId) : this(context)
        {
        }

        /// <summary>The message as set, or null.</summary>
        public string Message { get; private set; }

        /// <summary>The list of items (Builder.SetItems and the like); hidden when there are none.</summary>
        public ListView ListView { get; private set; }

        public override void SetTitle(string title)
        {
            base.SetTitle(title);
            _title.Text = title;
            _title.Visibility = string.IsNullOrEmpty(title) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetMessage(string message)
        {
            Message = message;
            _message.Text = message;
            _message.Visibility = string.IsNullOrEmpty(message) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetView(View view)
        {
            _custom.RemoveAllViews();
            if (view != null)
                _custom.AddView(view);
            _custom.Visibility = view == null ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// The icon is ignored, unlike Android, which shows it beside the title; both
        /// Builder.SetIcon overloads drop it too.
        /// </summary>
        public void SetIcon(int iconId)
        {
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((DialogButtonType)whichButton, text, handler);
        }

        public void SetButton(DialogButtonType whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            int index = -1 - (int)whichButton;
            _handlers[index] = handler;
            _buttons[index].Text = text;
            _buttons[index].Visibility = string.IsNullOrEmpty(text) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton(DialogButtonType.Positive, text, handler);
        }

        /// <summary>The button of DialogButtonType value whichButton (Positive -1, Negative -2, Neutral -3).</summary>
        public Button GetButton(int whichButton)
        {
            // The buttons exist as soon as the dialog is built, so this finds them before Show,
            // unlike Android, where it gives null until the dialog has been created.
            int index = -1 - whichButton;
            return index >= 0 && index < 3 ? _buttons[index] : null;
        }

        internal void SetItems(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler, bool dismissOnClick)
        {
            ListView.Adapter = adapter;
            ListView.Visibility = ViewStates.Visible;
            ListView.ItemClick += (sender, e) =>
            {
                if (handler != null)
                    handler(this, new DialogClickEventArgs(e.Position));
                if (dismissOnClick)
                    Dismiss();
            };
        }

        private void ButtonClicked(int which)
        {
            EventHandler<DialogClickEventArgs> handler = _handlers[-1 - which];
            if (handler != null)
                handler(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly List<Action<AlertDialog>> _steps = new List<Action<AlertDialog>>();
            private bool _cancelable = true;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Context Context
            {
                get { return _context; }
            }

            public Builder SetTitle(string title)
            {
                _steps.Add(d => d.SetTitle(title));
                return this;
            }

            public Builder SetTitle(int titleId)
            {
                return SetTitle(_context.GetString(titleId));
            }

            public Builder SetMessage(string message)
            {
                _steps.Add(d => d.SetMessage(message));
                return this;
            }

            public Builder SetMessage(int messageId)
            {
                return SetMessage(_context.GetString(messageId));
            }

            public Builder SetIcon(int iconId)
            {
                return this;
            }

            public Builder SetIcon(Android.Graphics.Drawables.Drawable icon)
            {
                return this;
            }

            public Builder SetView(View view)
            {
                _steps.Add(d => d.SetView(view));
                return this;
            }

            public Builder SetView(int layoutResId)
            {
                _steps.Add(d => d.SetView(LayoutInflater.From(_context).Inflate(layoutResId, null)));
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetButton(DialogButtonType.Positive, text, handler));
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetPositiveButton(_context.GetString(textId), handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetButton(DialogButtonType.Negative, text, handler));
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetNegativeButton(_context.GetString(textId), handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetButton(DialogButtonType.Neutral, text, handler));
                return this;
            }

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetNeutralButton(_context.GetString(textId), handler);
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetItems(new ArrayAdapter<string>(_context, Android.Resource.Layout.SimpleListItem1, items), handler, true));
                return this;
            }

            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetItems(_context.Resources.GetStringArray(itemsId), handler);
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d =>
                {
                    d.SetItems(new ArrayAdapter<string>(_context, Android.Resource.Layout.SimpleListItemSingleChoice, items), handler, false);
                    d.ListView.ChoiceMode = ChoiceMode.Single;
                    if (checkedItem >= 0)
                        d.ListView.SetItemChecked(checkedItem, true);
                });
                return this;
            }

            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetItems(adapter, handler, true));
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _cancelable = cancelable;
                return this;
            }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener onDismissListener)
            {
                _steps.Add(d => d.SetOnDismissListener(onDismissListener));
                return this;
            }

            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener onCancelListener)
            {
                _steps.Add(d => d.SetOnCancelListener(onCancelListener));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                dialog.SetCancelable(_cancelable);
                foreach (Action<AlertDialog> step in _steps)
                    step(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
