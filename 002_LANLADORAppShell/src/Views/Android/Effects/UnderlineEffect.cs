/*
 * Underlines the native Android TextView behind a Forms Label by toggling its underline paint
 * flag: set on attach, cleared on detach, and set again when the text changes.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Label = Xamarin.Forms.Label;
using PlatformEffect = Xamarin.Forms.Platform.Android.PlatformEffect;

namespace LANLADOR.AppShell.Views.Android.Effects
{
	public class UnderlineEffect : PlatformEffect
	{

		protected override void OnAttached()
		{
			this.SetUnderline(true);
		}

		protected override void OnDetached()
		{
			this.SetUnderline(false);
		}

		protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnElementPropertyChanged(args);
			// Only text or formatted-text changes reapply the flag; other property changes leave
			// it untouched.
			if (args.PropertyName == Label.TextProperty.PropertyName ||
				args.PropertyName == Label.FormattedTextProperty.PropertyName)
			{
				this.SetUnderline(true);
			}
		}

		private void SetUnderline(bool underlined)
		{
			// A disposed view is ignored silently; other errors are logged and not rethrown.
			try
			{
				if (this.Control is global::Android.Widget.TextView label)
				{
					// OR sets the underline bit, AND with its complement clears just that bit,
					// keeping other paint flags.
					if (underlined)
						label.PaintFlags |= global::Android.Graphics.PaintFlags.UnderlineText;
					else
						label.PaintFlags &= ~global::Android.Graphics.PaintFlags.UnderlineText;
				}
			}
			catch (ObjectDisposedException)
			{
				// ignore it
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Cannot underline Label. Error: {ex}");
			}
		}

	}
}
