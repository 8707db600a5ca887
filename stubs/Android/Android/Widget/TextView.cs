// Stands in for Mono.Android's Android.Widget TextView and its kin (EditText, Button, CheckedTextView): the text,
// hint, error, colour, size, typeface and paint flags are kept; setting the text raises the text change events.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Text widgets that keep their settings as plain properties: every text change goes through
    /// ChangeText, which tells the text watchers and events before, during and after the change,
    /// and the checkable buttons keep a checked flag whose changes notify listeners and, for a
    /// radio button, its RadioGroup.
    /// </summary>
    public class TextView : View
    {
        private string _text = "";
        private readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ApplyTextAttributes(attrs);
        }

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            ApplyTextAttributes(attrs);
        }

        private void ApplyTextAttributes(IAttributeSet attrs)
        {
            if (attrs == null)
                return;
            string text = attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "text");
            if (text != null)
                _text = Resources.Resolve(text);
            string hint = attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "hint");
            if (hint != null)
                Hint = Resources.Resolve(hint);
        }

        /// <summary>
        /// The style arguments are ignored here, unlike Android, which applies the given default
        /// style.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        public TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Setting the text raises BeforeTextChanged, TextChanged and AfterTextChanged (and the text watchers), as Android does.</summary>
        public virtual string Text
        {
            get { return _text; }
            set { ChangeText(value ?? ""); }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get { return new Java.Lang.String(_text); }
            set { Text = value == null ? "" : value.ToString(); }
        }

        public virtual IEditable EditableText
        {
            get { return new Editable(this); }
        }

        public virtual string Hint { get; set; }
        public virtual string Error { get; set; }
        public virtual Color CurrentTextColor { get; private set; } = Color.Black;
        public virtual Color CurrentHintTextColor { get; private set; } = Color.Gray;
        public virtual float TextSize { get; set; } = 28f;
        public virtual Typeface Typeface { get; set; } = Typeface.Default;
        public virtual PaintFlags PaintFlags { get; set; } = PaintFlags.AntiAlias;
        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public virtual InputTypes InputType { get; set; } = InputTypes.ClassText;
        public virtual Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public virtual TextUtils.TruncateAt Ellipsize { get; set; }
        public virtual int MaxLines { get; set; } = int.MaxValue;
        public virtual Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetText(int resid)
        {
            Text = Context.GetString(resid);
        }

        /// <summary>
        /// The buffer type is ignored, unlike Android, which uses it to choose a spannable or
        /// editable buffer.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            TextFormatted = text;
        }

        public void SetText(string text, BufferType type)
        {
            Text = text;
        }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        public void SetHintTextColor(Color color)
        {
            CurrentHintTextColor = color;
        }

        /// <summary>The input type alone, without the key handling that setting InputType would choose.</summary>
        public void SetRawInputType(InputTypes type)
        {
            InputType = type;
        }

        public virtual void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
        }

        public void SetTextSize(float size)
        {
            SetTextSize(ComplexUnitType.Sp, size);
        }

        public virtual void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = Typeface.Create(tf, style);
        }

        public virtual void SetTypeface(Typeface tf)
        {
            Typeface = tf;
        }

        /// <summary>
        /// The icon is dropped; only the message is kept.
        /// </summary>
        public void SetError(string error, Drawable icon)
        {
            Error = error;
        }

        public void SetSingleLine(bool singleLine)
        {
            MaxLines = singleLine ? 1 : int.MaxValue;
        }

        public void SetMaxLines(int maxlines)
        {
            MaxLines = maxlines;
        }

        /// <summary>
        /// Sets only the maximum, unlike Android, where SetLines fixes the height at exactly that
        /// many lines by setting both the minimum and the maximum.
        /// </summary>
        public void SetLines(int lines)
        {
            MaxLines = lines;
        }

        /// <summary>
        /// Empty body: the style is not applied, unlike Android, which copies its text colour, size
        /// and typeface to the view.
        /// </summary>
        public void SetTextAppearance(Context context, int resId)
        {
        }

        public void SetTextAppearance(int resId)
        {
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            CompoundDrawables = new[] { left, top, right, bottom };
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            Func<int, Drawable> load = id => id == 0 ? null : Resources.GetDrawable(id);
            CompoundDrawables = new[] { load(left), load(top), load(right), load(bottom) };
        }

        public void AddTextChangedListener(ITextWatcher watcher)
        {
            _watchers.Add(watcher);
        }

        public void RemoveTextChangedListener(ITextWatcher watcher)
        {
            _watchers.Remove(watcher);
        }

        /// <summary>Raises EditorAction (the keyboard's action key); false when nothing handled it.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            if (EditorAction == null)
                return false;
            var args = new EditorActionEventArgs(false, actionCode, null);
            EditorAction(this, args);
            return args.Handled;
        }

        private void ChangeText(string text)
        {
            string old = _text;
            var oldSequence = new Java.Lang.String(old);
            foreach (ITextWatcher watcher in _watchers.ToArray())
                watcher.BeforeTextChanged(oldSequence, 0, old.Length, text.Length);
            if (BeforeTextChanged != null)
                BeforeTextChanged(this, new TextChangedEventArgs(old, 0, old.Length, text.Length));
            _text = text;
            OnTextChanged(new Java.Lang.String(text), 0, old.Length, text.Length);
            foreach (ITextWatcher watcher in _watchers.ToArray())
                watcher.OnTextChanged(new Java.Lang.String(text), 0, old.Length, text.Length);
            if (TextChanged != null)
                TextChanged(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
            IEditable editable = new Editable(this);
            foreach (ITextWatcher watcher in _watchers.ToArray())
                watcher.AfterTextChanged(editable);
            if (AfterTextChanged != null)
                AfterTextChanged(this, new AfterTextChangedEventArgs(editable));
        }

        protected virtual void OnTextChanged(Java.Lang.ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; private set; }
            public KeyEvent Event { get; private set; }
        }

        /// <summary>The view's text as an editable sequence; edits change the view's text.</summary>
        private sealed class Editable : Java.Lang.Object, IEditable
        {
            private readonly TextView _view;

            public Editable(TextView view)
            {
                _view = view;
            }

            public char CharAt(int index)
            {
                return _view.Text[index];
            }

            public int Length()
            {
                return _view.Text.Length;
            }

            public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end)
            {
                return new Java.Lang.String(_view.Text.Substring(start, end - start));
            }

            public void Clear()
            {
                _view.Text = "";
            }

            public IEditable Append(string text)
            {
                _view.Text += text;
                return this;
            }

            public IEnumerator<char> GetEnumerator()
            {
                return _view.Text.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public override string ToString()
            {
                return _view.Text;
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = true;
            FocusableInTouchMode = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index)
        {
            SetSelection(index, index);
        }

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > Text.Length)
                throw new Java.Lang.RuntimeException("setSpan (" + start + " ... " + stop + ") ends beyond length " + Text.Length);
            SelectionStart = start;
            SelectionEnd = stop;
        }

        public void SelectAll()
        {
            SetSelection(0, Text.Length);
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                SelectionStart = SelectionEnd = Math.Min(SelectionEnd, base.Text.Length);
            }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
            Focusable = true;
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            Focusable = true;
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public interface ICheckable : Android.Runtime.IJavaObject
    {
        bool Checked { get; set; }
        void Toggle();
    }

    public class CheckedTextView : TextView, ICheckable
    {
        public CheckedTextView(Context context) : base(context)
        {
        }

        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Checked = attrs != null && attrs.GetAttributeBooleanValue(XmlAttributeSet.AndroidNamespace, "checked", false);
        }

        public virtual bool Checked { get; set; }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }
    }

    /// <summary>A two-state button: a tap toggles it; a change of state raises CheckedChange.</summary>
    public abstract class CompoundButton : Button, ICheckable
    {
        private bool _checked;
        private IOnCheckedChangeListener _listener;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _checked = attrs != null && attrs.GetAttributeBooleanValue(XmlAttributeSet.AndroidNamespace, "checked", false);
        }

        protected CompoundButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                if (_listener != null)
                    _listener.OnCheckedChanged(this, value);
                if (CheckedChange != null)
                    CheckedChange(this, new CheckedChangeEventArgs(value));
                OnCheckedChanged(value);
            }
        }

        /// <summary>Called after a change of state, after the listeners (a radio button tells its group).</summary>
        internal virtual void OnCheckedChanged(bool isChecked)
        {
        }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// Empty body: the drawable is ignored, unlike Android, which shows it as the button's
        /// check mark.
        /// </summary>
        public void SetButtonDrawable(Drawable drawable)
        {
        }

        public void SetButtonDrawable(int resid)
        {
        }

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public interface IOnCheckedChangeListener : Android.Runtime.IJavaObject
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public CheckBox(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null)
                return;
            TextOn = Resources.Resolve(attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "textOn"));
            TextOff = Resources.Resolve(attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "textOff"));
        }

        public Switch(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context)
        {
        }

        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null)
                return;
            TextOn = Resources.Resolve(attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "textOn"));
            TextOff = Resources.Resolve(attrs.GetAttributeValue(XmlAttributeSet.AndroidNamespace, "textOff"));
        }

        public ToggleButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public string TextOn { get; set; } = "ON";
        public string TextOff { get; set; } = "OFF";

        /// <summary>A toggle button shows TextOn or TextOff as its state says.</summary>
        public override string Text
        {
            get { return Checked ? TextOn : TextOff; }
            // The value set here is stored but never shown, since the getter always gives TextOn
            // or TextOff; in Android a set text shows until the checked state next changes.
            set { base.Text = value; }
        }
    }

    /// <summary>A radio button: a tap only checks it; its RadioGroup unchecks the others.</summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RadioButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }

        internal override void OnCheckedChanged(bool isChecked)
        {
            var group = ParentView as RadioGroup;
            if (group != null && isChecked)
                group.ChildChecked(this);
        }
    }
}
