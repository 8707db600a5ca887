/*
 * Shows a screen with a Retry and a Close button, both handled by the hosting ReferencingActivity.
 * It inflates its layout into itself, and then wires the two buttons. Retry asks the activity to
 * restart and passes this view as the argument. Close asks the activity to close.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;
using Gemini.Activities;
using Gemini.Devices;
using Gemini.Olts;
using System.Collections.Generic;

namespace Gemini.Views.Referencing
{
	public class ReferencingRemoteView : RelativeLayout
	{
		/// <summary>
		/// The host activity is the view's own context, and both button handlers reach it through
		/// this cast.
		/// </summary>
		private ReferencingActivity ReferencingActivity
		{
			get { return this.Context as ReferencingActivity; }
		}

		public ReferencingRemoteView(Context context) : base (context)
		{
			this.Initialize();
		}

		public ReferencingRemoteView(Context context, IAttributeSet attrs): base (context, attrs)
		{
			this.Initialize();
		}

		public ReferencingRemoteView(Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			this.Initialize();
		}
		
		private void Initialize()
		{
            LayoutInflater layoutInflater = LayoutInflater.From (this.Context);
			layoutInflater.Inflate (Resource.Layout.ReferencingRemote, this, true);

			Button retryButton = this.FindViewById<Button>(Resource.Id.referencingRemoteViewButtonRetry);
            // The handler is async, so the restart is awaited without blocking the click, and the
            // view passes itself as the argument.
            retryButton.Click += async (a, b) =>
				{
                    await this.ReferencingActivity.Restart(this);
				};

			Button cancelButton = this.FindViewById<Button>(Resource.Id.referencingRemoteViewButtonClose);
            cancelButton.Click += (a, b) =>
            {
                this.ReferencingActivity.Close();
            };
        }
	}
}
