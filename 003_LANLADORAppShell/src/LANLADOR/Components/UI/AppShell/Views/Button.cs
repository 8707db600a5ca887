/*
 * Turns touch reports from the platform renderer into Pressed, Released and Clicked events plus an
 * optional command, and keeps IsEnabled following the command's CanExecute. When Text, TextColor
 * or FontSize change, an owned Label is created or updated and put in Content, but only while
 * Content is empty or already that label, so custom content is never overwritten. Changing Command
 * moves the CanExecuteChanged subscription from the old command to the new one.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    /// <summary>
    /// A bordered button whose face is any content (or a label for Text). The platform renderer
    /// reports touches through IButtonController: Down, then Up or Clicked.
    /// </summary>
    public class Button : Border, IButtonController
    {
        /// <summary>
        /// Changing Command moves the CanExecuteChanged handler and recomputes IsEnabled; changing
        /// CommandParameter also recomputes it, because CanExecute is asked with the parameter.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button), null, propertyChanged: OnCommandChanged);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button), null, propertyChanged: (b, o, n) => ((Button)b).UpdateCanExecute());

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null, propertyChanged: (b, o, n) => ((Button)b).UpdateTextContent());

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), Color.Default, propertyChanged: (b, o, n) => ((Button)b).UpdateTextContent());

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), -1d, propertyChanged: (b, o, n) => ((Button)b).UpdateTextContent());

        /// <summary>
        /// The label this button built for Text; it is compared with Content to tell the button's
        /// own face from content set by a caller.
        /// </summary>
        private Label _textLabel;

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// Font size of the Text label; a negative value keeps the label's default size.
        /// </summary>
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public bool IsPressed { get; private set; }

        void IButtonController.Down()
        {
            IsPressed = true;
            Pressed?.Invoke(this, EventArgs.Empty);
        }

        void IButtonController.Up()
        {
            IsPressed = false;
            Released?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A completed press: raises Clicked and runs the command when it can execute.
        /// </summary>
        void IButtonController.Clicked()
        {
            // Released is raised even for a disabled button, so the release of a press reported by
            // Down is still announced; only Clicked and the command are withheld when IsEnabled is
            // false.
            IsPressed = false;
            Released?.Invoke(this, EventArgs.Empty);
            if (!IsEnabled)
                return;
            Clicked?.Invoke(this, EventArgs.Empty);
            var command = Command;
            // CanExecute is asked again here, so the command runs only if it allows the current
            // CommandParameter at the moment of the click.
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }

        private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (Button)bindable;
            // Unsubscribing from the old command stops its CanExecuteChanged from toggling this
            // button after the swap.
            if (oldValue is ICommand oldCommand)
                oldCommand.CanExecuteChanged -= button.OnCanExecuteChanged;
            if (newValue is ICommand newCommand)
                newCommand.CanExecuteChanged += button.OnCanExecuteChanged;
            button.UpdateCanExecute();
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            // With no command, IsEnabled is left as it was, so clearing Command does not re-enable
            // a button that the previous command had disabled.
            if (Command != null)
                IsEnabled = Command.CanExecute(CommandParameter);
        }

        private void UpdateTextContent()
        {
            // Content set by someone else takes precedence: for example, with a custom Image as
            // Content, setting Text only stores the property and changes nothing on screen.
            if (Content != null && Content != _textLabel)
                return;
            if (_textLabel == null)
                _textLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            _textLabel.Text = Text;
            _textLabel.TextColor = TextColor;
            // Only positive sizes are applied: the default -1 and 0 both leave the label's own
            // font size, and a later change back to -1 keeps the last size applied.
            if (FontSize > 0)
                _textLabel.FontSize = FontSize;
            Content = _textLabel;
        }
    }
}
