/*
 * Dialog that shows a full result card for a fiber group's result together with its limit and ORL
 * limit. SetData must be called before the dialog is created, because OnCreateDialog passes the
 * stored values to the card's Show. Tapping the card dismisses the dialog, and Dismiss
 * unsubscribes the click handler before calling the base.
 */
using Android.App;
using Android.OS;
using Gemini.Models;
using Result = Gemini.Models.Result;
using Gemini.Views;
using Gemini.Views.TestResult;
using System;

namespace Gemini.Fragments.DialogFragments
{
    public class ResultsCardDialogFragment : BaseDialogFragment
    {
        private OltsTestFullResultCardView _view;
        private FiberGroup _fiberGroup;
        private Result _result;
        private Limit _limit;
        private Limit _orlLimit;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            _view = new OltsTestFullResultCardView(Activity);
            // The handler is subscribed by method name so that Dismiss can remove the same handler
            // again.
            _view.Click += OnViewClick;
            _view.Show(_fiberGroup, _result, _limit, _orlLimit);
            builder.SetView(_view);
            builder.SetCancelable(true);
            var dialog = builder.Create();

            return dialog;
        }

        public void SetData(FiberGroup fiberGroup, Result result, Limit limit, Limit orlLimit)
        {
            _fiberGroup = fiberGroup;
            _result = result;
            _limit = limit;
            _orlLimit = orlLimit;
        }

        private void OnViewClick(object sender, EventArgs e)
        {
            Dismiss();
        }

        public override void Dismiss()
        {
            _view.Click -= OnViewClick;
            base.Dismiss();
        }
    }
}
