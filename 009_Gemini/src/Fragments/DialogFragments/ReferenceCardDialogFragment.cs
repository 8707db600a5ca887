/*
 * Shows a cancelable dialog holding a reference card view, which closes when the card is tapped.
 * SetData must be called before the dialog is created, because OnCreateDialog builds the table and
 * final result from the stored reference and fiber.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Gemini.Models;
using Gemini.Shared;
using Gemini.Views.Referencing;

namespace Gemini.Fragments.DialogFragments
{
    public class ReferenceCardDialogFragment : BaseDialogFragment
    {
        private TestReferenceCardView _view;
        private FiberGroup _fiberGroup;
        private OltsReferenceData _reference;
        private long _fiber;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder dialogBuilder = new AlertDialog.Builder(Activity);
            _view = new TestReferenceCardView(Activity);
            _view.Click += OnViewClick;
            _view.InitTable(_reference);
            _view.ShowFinalResult(_reference, _fiber);
            dialogBuilder.SetView(_view);
            dialogBuilder.SetCancelable(true);
            return dialogBuilder.Create();
        }

        public void SetData(FiberGroup fiberGroup, OltsReferenceData reference, long fiber)
        {
            _fiberGroup = fiberGroup;
            _reference = reference;
            _fiber = fiber;
        }

        private void OnViewClick(object sender, EventArgs e)
        {
            Dismiss();
        }

        public override void Dismiss()
        {
            // Removes the handler added in OnCreateDialog before closing, so the card view no
            // longer holds a delegate to this fragment.
            _view.Click -= OnViewClick;
            base.Dismiss();
        }
    }
}
