/*
 * A fragment that lists ORL loss thresholds for one limit through LimitDetailsArrayAdapter. Its
 * view model is passed in or fetched from the service locator, which logs and leaves it null if
 * the lookup throws. OnCreate builds the adapter, OnCreateView inflates the layout and attaches
 * the adapter to the list, and OnViewCreated calls NavigatedTo with the limit id from the
 * arguments. A single binding, made on resume and detached on pause, replaces the adapter's rows
 * whenever the view model's LossValues changes.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using Gemini.Models;
using Gemini.ViewModels;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Collections.Generic;

namespace Gemini.Fragments.Limits
{
    public class LimitDetailsOrlLossFragment : BaseFragment
    {
        private LimitDetailsArrayAdapter _adapter;
        private ListView _thresholdListView;
        private List<Binding> _bindingRef;

        public LimitDetailsOrlLossViewModel ViewModel { get; private set; }

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor; chaining with
        /// null makes that path use the service locator.
        /// </summary>
        public LimitDetailsOrlLossFragment()
                    : this(null)
        {
        }

        [GalaSoft.MvvmLight.Ioc.PreferredConstructor]
        public LimitDetailsOrlLossFragment(LimitDetailsOrlLossViewModel limitDetailsOrlLossViewModel)
        {
            // The locator is asked only when the caller gave no view model.
            if (limitDetailsOrlLossViewModel == null)
            {
                try
                {
                    limitDetailsOrlLossViewModel = ServiceLocator.Current.GetInstance<LimitDetailsOrlLossViewModel>();
                }
                catch (InvalidOperationException ioe)
                {
                    Log.Error("LimitDetailsOrlLossFragment InvalidOperationException {0}", ioe.Message);
                }
            }

            ViewModel = limitDetailsOrlLossViewModel;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _adapter = null;
            // The adapter uses this context to inflate rows and read string resources.
            _adapter = new LimitDetailsArrayAdapter(Activity.BaseContext);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View fragmentView = inflater.Inflate(Resource.Layout.fragment_limit_details_orl_loss, container, false);
                    
            _thresholdListView = fragmentView.FindViewById<ListView>(Resource.Id.threshold_list_view);
            // The adapter already exists from OnCreate, so it can be attached as soon as the list
            // view is found.
            _thresholdListView.Adapter = _adapter;           
            
            return fragmentView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // GetString with a default returns an empty string when PARAM_ID is absent.
            var activityId = Arguments.GetString(Limit.PARAM_ID, string.Empty);
            ViewModel.NavigatedTo(activityId);            
        }

        public override void OnResume()
        {
            base.OnResume();

            // Bindings live only between resume and pause, so list changes reach the adapter only
            // while the fragment is resumed.
            SetBindings();
        }

        public override void OnPause()
        {
            base.OnPause();

            UnSetBindings();
        }

        void SetBindings()
        {
            _bindingRef = new List<Binding>();
                                
            // The callback runs on each LossValues change and hands the whole list to Add, which
            // replaces the rows.
            _bindingRef.Add(this.SetBinding(() => ViewModel.LossValues).WhenSourceChanges(() =>
            {
                _adapter.Add(ViewModel.LossValues);
            }));            
        }

        void UnSetBindings()
        {
            // Nothing to detach if SetBindings has not run yet.
            if (_bindingRef == null)
                return;

            // The list reference is kept after detaching; the next SetBindings replaces it with a
            // new one.
            _bindingRef.ForEach((binding) =>
            {
                binding.Detach();
            });
        }


    }
}
