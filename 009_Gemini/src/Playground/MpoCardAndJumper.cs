/*
 * A composite layout that inflates a jumper image, a fiber image and an OLTS result card into
 * itself. The images come either from a fiber type passed in directly or from a stored hardware
 * family. The stored family must be set through SetHardwareFamily before the parameterless
 * ShowDrawables is called. Result updates are passed to the card unchanged.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gemini.Models;

namespace Gemini.Playground
{
    public class MpoCardAndJumper : RelativeLayout
    {
        private ImageView _fiber;
        private ImageView _jumperColor;
        private Views.TestResult.OltsTestResultCardView _resultCardView;
        public Models.Constants.HardwareFamily HardwareFamily {get; private set;}

        public MpoCardAndJumper(Context context) : base(context)
        {
            Initialize(context);
        }

        public MpoCardAndJumper(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public MpoCardAndJumper(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Every constructor leads here. Inflating with attach set to true makes this layout the
        /// parent, so FindViewById searches the inflated children.
        /// </summary>
        private void Initialize(Context context)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.remote_playground_jumpersquare, this, true);

            _resultCardView = FindViewById<Views.TestResult.OltsTestResultCardView>(Resource.Id.fiber_result_card);
            _fiber = FindViewById<ImageView>(Resource.Id.fiberview);
            _jumperColor = FindViewById<ImageView>(Resource.Id.ivJumperColor);
        }

        /// <summary>
        /// Both drawables are chosen from the fiber type alone; the jumper lookup is called with
        /// false as its second argument.
        /// </summary>
        public void ShowDrawables(Models.Constants.FiberType fibertype)
        {
            _jumperColor.SetImageDrawable(Context.Resources.GetDrawable(Utils.SetJumperDrawable(fibertype, false)));
            _fiber.SetImageDrawable(Context.Resources.GetDrawable(Utils.SetFiberDrawable(fibertype)));
        }

        public void SetHardwareFamily(Models.Constants.HardwareFamily hardwareFamily)
        {
            HardwareFamily = hardwareFamily;
        }

        /// <summary>
        /// Uses the stored hardware family. When that family is null, the fiber drawable is looked
        /// up with a null fiber mode.
        /// </summary>
        public void ShowDrawables() {
            int jumperResource = Utils.GetJumperDrawable(HardwareFamily);
            using (Drawable jumperDrawable = Context.Resources.GetDrawable(jumperResource))
            {
                _jumperColor.SetImageDrawable(jumperDrawable);
            }

            int fiberResource = Utils.GetFiberDrawable(HardwareFamily != null ? HardwareFamily.FiberMode : null);
            using (Drawable fiberDrawable = Context.Resources.GetDrawable(fiberResource))
            {
                _fiber.SetImageDrawable(fiberDrawable);
            }
        }

        /// <summary>
        /// Passes every argument straight to the result card.
        /// </summary>
        public void UpdateProgress(FiberGroup fiberGroup, Result result, Limit limit, bool connected)
        {
            _resultCardView.Show(fiberGroup, result, limit, connected);
        }

    }
}
