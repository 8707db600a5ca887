/*
 * Shows one paged card list and line indicator per engine, plus an instruction label and a done
 * button that closes the hosting referencing activity. Initialize inflates the layout, hides both
 * pagers and the instructions, and attaches a plain card adapter to each pager.
 * SetOltsReferenceData later takes reference records keyed by engine index 0 or 1. For each key
 * present, VerifyReferenceData shows that engine's pager and the instructions and stamps the
 * engine index onto the records. SetDataToPager then swaps in an adapter chosen from the newest
 * record. The adapter fields are passed by reference, so the replacement is the adapter kept in
 * the field.
 */
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using LANLADOR.Foundation.Common;
using Gemini.Activities;
using Gemini.Adapters.Referencing;
using Gemini.Shared;
using Gemini.Views.ViewPagerIndicator;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Views.Referencing
{
    public class ReferencingEnginesView : RelativeLayout
    {
        #region Member Variables
        private Button _doneBtn;
        private TextView _referenceInstructions;
        private ViewPager _pager0;
        private ViewPager _pager1;
        private LinePageIndicator _indicator0;
        private LinePageIndicator _indicator1;
        /// <summary>
        /// These fields hold the adapter last attached to the matching pager. They stay null when
        /// Initialize finds no fragment manager, and SetDataToPager then does nothing for that
        /// engine.
        /// </summary>
        private CustomReferencingCardPagingAdapter _pagerAdapter0;    
        private CustomReferencingCardPagingAdapter _pagerAdapter1;

        /// <summary>
        /// Null when the context is not a ReferencingActivity; the click handler and the adapters
        /// would then receive null.
        /// </summary>
        private ReferencingActivity ReferencingActivity => Context as ReferencingActivity;


        #endregion

        #region Constructor/Destructor
        public ReferencingEnginesView(Context context) : base(context)
        {
            Initialize();
        }

        public ReferencingEnginesView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ReferencingEnginesView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }
        #endregion

        #region Private Methods

        private void Initialize()
        {
            // Inflating with attachToRoot true places the layout's views under this
            // RelativeLayout, so the FindViewById calls below search inside it.
            LayoutInflater.From(Context).Inflate(Resource.Layout.referencing_engines_layout, this, true);
            _pager0 = FindViewById<ViewPager>(Resource.Id.engine_0_pager);
            _pager1 = FindViewById<ViewPager>(Resource.Id.engine_1_pager);

            _indicator0 = FindViewById<LinePageIndicator>(Resource.Id.indicator0);
            _indicator1 = FindViewById<LinePageIndicator>(Resource.Id.indicator1);

            _doneBtn = FindViewById<Button>(Resource.Id.referenceCompleteBtn);
            _referenceInstructions = FindViewById<TextView>(Resource.Id.referenceInstructions);

            // Both pagers start hidden; only VerifyReferenceData makes one visible, once data for
            // its engine arrives.
            _pager0.Visibility = ViewStates.Gone;
            _pager1.Visibility = ViewStates.Gone;

            // Direct cast: the view must be created in a FragmentActivity, otherwise this throws
            // InvalidCastException before any adapter is set.
            var fragManager = ((FragmentActivity)Context).SupportFragmentManager;
            if (fragManager != null)
            {
                _pagerAdapter0 = new ReferencingCardPagerAdapter(fragManager, ReferencingActivity);
                _pager0.Adapter = _pagerAdapter0;
                _pager0.HorizontalFadingEdgeEnabled = true;
                _pager0.HorizontalScrollBarEnabled = true;
                _indicator0.SetViewPager(_pager0);
                _indicator0.NotifyDataSetChanged();

                _pagerAdapter1 = new ReferencingCardPagerAdapter(fragManager, ReferencingActivity);
                _pager1.Adapter = _pagerAdapter1;
                _pager1.HorizontalFadingEdgeEnabled = true;
                _pager1.HorizontalScrollBarEnabled = true;
                _indicator1.SetViewPager(_pager1);
                _indicator1.NotifyDataSetChanged();
            }

            _doneBtn.Click += (sender, e) => { ReferencingActivity.Close(); };

            // The instructions stay hidden until VerifyReferenceData runs for at least one engine.
            _referenceInstructions.Visibility = ViewStates.Gone;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the Olts ReferenceData. disableEngineTwoReferenceCapabilityAfterEngineOne = true if user has selected that engine0 referencing method can determine both middle case nad initial case specifying to disable further referencing after engine0 is referenced 
        /// </summary>
        public void SetOltsReferenceData(Dictionary<int, List<OltsReferenceData>> engineReferenceData, bool disableEngineTwoReferenceCapabilityAfterEngineOne = false)
        {
            // A null dictionary is logged and leaves the current pagers, adapters and visibility
            // untouched.
            if (engineReferenceData == null)
            {
                Logger.GetLogger().Log($"SetOltsReferenceData() engineReferenceData was null");
                return;
            }

            var fragManager = ((FragmentActivity)Context).SupportFragmentManager;

            // Both pagers are hidden first, so an engine missing from this dictionary stays hidden
            // even if an earlier call showed it.
            _pager1.Visibility = ViewStates.Gone;
            _pager0.Visibility = ViewStates.Gone;

            if (engineReferenceData.ContainsKey(0))
            {
                // Engine 0 never has its referencing button disabled; only engine 1 receives the
                // caller's flag.
                VerifyReferenceData(engineReferenceData, false, fragManager, 0, _pager0, ref _pagerAdapter0, _indicator0);
            }

            if (engineReferenceData.ContainsKey(1))
            {
                VerifyReferenceData(engineReferenceData, disableEngineTwoReferenceCapabilityAfterEngineOne, fragManager, 1, _pager1, ref _pagerAdapter1, _indicator1);
            }
        }

        /// <summary>
        /// Builds the one or two records an engine's cards show and attaches a new adapter for
        /// them; it does nothing if pagerAdapter or fragmentManager is null. The newest record goes
        /// first. Unless that record uses a three-jumper MPO method, a second record is appended:
        /// the first one in list order whose method differs from the newest and is none of the four
        /// three-jumper MPO variants.
        /// </summary>
        private void SetDataToPager(int engine, FragmentManager fragmentManager, ViewPager pager, ref CustomReferencingCardPagingAdapter pagerAdapter, 
            IPageIndicator indicator, List<OltsReferenceData> data, bool disableEngineReferencingCapability = false)
        {
            if (pagerAdapter != null && fragmentManager != null)
            {
                // Aggregate keeps the left item only when it is strictly newer, so on equal
                // timestamps the later list entry wins. An empty list would throw here, which
                // VerifyReferenceData prevents by adding a default record.
                OltsReferenceData refData = data.Aggregate((l, r) => l.ReferenceTimeStamp > r.ReferenceTimeStamp ? l : r);

                List<OltsReferenceData> engineData = new List<OltsReferenceData>();
                engineData.Add(refData);

                if(refData.ReferencingMethod != Models.Constants.ReferencingMethod.THREE_JUMPER_MPO
                    && refData.ReferencingMethod != Models.Constants.ReferencingMethod.THREE_JUMPER_MPO_DCQ)
                {
                     // Example: records A (THREE_JUMPER, stamp 10) and B (ONE_JUMPER, stamp 20)
                     // give refData B. Find skips B because its method matches and returns A, so
                     // engineData is [B, A].
                     OltsReferenceData refData2 = data.Find(obj => obj.ReferencingMethod != Models.Constants.ReferencingMethod.THREE_JUMPER_MPO
                    && obj.ReferencingMethod != Models.Constants.ReferencingMethod.THREE_JUMPER_MPO_DCQ && obj.ReferencingMethod != Models.Constants.ReferencingMethod.THREE_JUMPER_MPO_DMM
                    && obj.ReferencingMethod != Models.Constants.ReferencingMethod.THREE_JUMPER_MPO_DSM && obj.ReferencingMethod != refData.ReferencingMethod);

                    if (refData2 != null)
                    {
                        engineData.Add(refData2);
                    }
                }

                // MPO-capable methods get the engine-aware MPO adapter, built with the data. All
                // others get a plain card adapter, whose data is set on the next step.
                if (refData != null
                    && (Models.Constants.TestMethod.THREE_JUMPER_MPO.IsSupportedBy(refData.ReferencingMethod)
                        || Models.Constants.TestMethod.ONE_JUMPER_MPO.IsSupportedBy(refData.ReferencingMethod)))
                {
                    pagerAdapter = new MPOReferencingCardPagingAdapter(engine, fragmentManager, ReferencingActivity, engineData);
                }
                else
                {
                    pagerAdapter = new ReferencingCardPagerAdapter(fragmentManager, ReferencingActivity);
                }

                // Set for both adapter kinds, so EngineReferenceData matches engineData whichever
                // adapter was built.
                pagerAdapter.EngineReferenceData = engineData;

                pager.Adapter = pagerAdapter;
                pagerAdapter.NotifyDataSetChanged();

                // Only the plain card adapter receives the disable flag; an MPO adapter never gets
                // it.
                if (pagerAdapter is ReferencingCardPagerAdapter referencingCardPagerAdapter)
                {
                    referencingCardPagerAdapter.DisableReferencingButton(disableEngineReferencingCapability);
                }

                // The indicator is bound again because the pager's adapter was just replaced.
                indicator.SetViewPager(pager);
                indicator.NotifyDataSetChanged();
            }
        }

        private void VerifyReferenceData(Dictionary<int, List<OltsReferenceData>> engineReferenceData, bool disableEngineTwoReferenceCapabilityAfterEngineOne,
            FragmentManager fragmentManager, int engine, ViewPager viewPager, ref CustomReferencingCardPagingAdapter pagerAdapter, LinePageIndicator indicator)
        {
            // The pager becomes visible as soon as the engine key is present, before its data is
            // checked.
            viewPager.Visibility = ViewStates.Visible;

            // An empty list gets one default record so the Aggregate in SetDataToPager has an
            // item. This adds to the caller's own list.
            if (engineReferenceData[engine] != null && engineReferenceData[engine].Count == 0)
            {
                //Create an OltsReferenceData for the adapter to access, fills adapter with empty thresholds(pass/fail)
                engineReferenceData[engine].Add(new OltsReferenceData());
            }

            //Give the OltsReferenceData its enginenumber
            foreach (var refData in engineReferenceData[engine])
            {
                // The index is written into the caller's objects, so the records keep it after
                // this call.
                refData.EngineIndex = engine;
            }

            _referenceInstructions.Visibility = ViewStates.Visible;

            SetDataToPager(engine, fragmentManager, viewPager, ref pagerAdapter, indicator, engineReferenceData[engine], disableEngineTwoReferenceCapabilityAfterEngineOne);
        }
        #endregion
    }
}
