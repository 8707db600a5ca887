/*
 * Entry behavior that tracks whether the attached Entry holds any text, exposing the result as a
 * read-only bindable IsValid. Attaching subscribes to TextChanged, each change recomputes IsValid,
 * and detaching unsubscribes so the behavior stops handling that entry's events.
 */
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Behaviours
{
    internal class MinLengthValidator : Behavior<Entry>
    {
        /// <summary>
        /// Created through a key so only this class can set IsValid; its default is false.
        /// </summary>
        static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(MinLengthValidator), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set
            {
                // Skips both the write and the extra notification when nothing changed.
                if (IsValid == value)
                    return;

                SetValue(IsValidPropertyKey, value);
                OnPropertyChanged("IsValid");
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            // IsValid is not computed here, so it stays false until the first text change even if
            // the entry already has text.
            bindable.TextChanged += bindable_TextChanged;
        }

        void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null new text gives a null length, and null > 0 is false, so null or empty text is
            // invalid; a single character such as "a" is enough to be valid.
            if (e.NewTextValue?.Length > 0)
            {
                IsValid = true;
            }
            else
            {
                IsValid = false;
            }
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;

        }
    }
}
