/*
 * Supplies spinner entries for OLTS engines. The closed spinner view and each drop-down row both
 * show a short mode label built from the engine's mode type, an engine index derived from its
 * port, and the IsDCQ flag, which can be changed after construction.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gemini.ExtensionMethods;
using Gemini.Olts;
using Gemini.Views.ViewHelpers;

namespace Gemini.Adapters
{
    public class OLTSEngineModeAdapter : ArrayAdapter<SpinnerContentWrapper<OLTSEngine>>
    {
        private readonly int _resourceId;

        public bool IsDCQ { get; set; }

        public OLTSEngineModeAdapter(Context context, int resourceId, List<SpinnerContentWrapper<OLTSEngine>> items,
            bool isDCQ) : base(context, resourceId, items)
        {
            _resourceId = resourceId;

            IsDCQ = isDCQ;
        }

        public override long GetItemId(int position)
        {
            // Returns the wrapped engine's ID as the row id, or -1 when the adapter is empty and
            // the indexer yields null.
            return this[position]?.Wrapped.ID ?? -1;
        }

        public new SpinnerContentWrapper<OLTSEngine> this[int index]
        {
            get { return Count > 0 ? GetItem(index) : null; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is reused as it is; only a missing one is inflated from the layout
            // given to the constructor.
            var currentConvertView = convertView ?? LayoutInflater.FromContext(Context).Inflate(_resourceId, parent,
                false);

            var textToDisplay = currentConvertView.FindViewById<TextView>(Resource.Id.engineModeText);
            textToDisplay.Text = GetFormatedString(position);
            return currentConvertView;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView) base.GetDropDownView(position, convertView, parent);
            view.Text = GetFormatedString(position);
            return view;
        }

        private string GetFormatedString(int position)
        {
            var engineNumber = GeminiEngineUtility.GetEngineIndex(this[position].Wrapped.Port);
            return this[position].Wrapped.ModeType.GetShortString(engineNumber, IsDCQ);
        }
    }
}
