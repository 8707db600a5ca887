/*
 * A fragment that shows fiber loss limit details: three loss values in text views and a list of
 * loss thresholds through LimitDetailsArrayAdapter. The view model is passed in or, failing that,
 * fetched from the service locator. OnCreate builds the adapter, OnCreateView finds the views, and
 * OnViewCreated attaches the adapter and calls NavigatedTo with the limit id from the arguments.
 * OnResume creates MVVM Light bindings and OnPause detaches them. Each change of the view model's
 * LossValues replaces the adapter's rows.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Models;
using Gemini.ViewModels;
using System;
using System.Collections.Generic;

namespace Gemini.Fragments.Limits
{
    public class LimitDetailsFiberLossFragment : BaseFragment
    {
        private ListView _listview;
        private LimitDetailsArrayAdapter _adapter;
        private TextView _lossPerConnector;
        private TextView _lossPerSplice;
        private TextView _lossPerTestCordToFUT;
        private List<GalaSoft.MvvmLight.Helpers.Binding> _bindings;

        public LimitDetailsFiberLossViewModel ViewModel { get; private set; }

        /// <summary>
        /// Android recreates fragments through a public parameterless constructor; chaining with
        /// null sends that path to the service locator lookup.
        /// </summary>
        public LimitDetailsFiberLossFragment()
            : this(null)
      {
      }

      [GalaSoft.MvvmLight.Ioc.PreferredConstructor]
      public LimitDetailsFiberLossFragment(LimitDetailsFiberLossViewModel limitDetailsFiberLossViewModel)
      {
         // The locator is asked only when no view model was passed in.
         if (limitDetailsFiberLossViewModel == null)
         {
            try
            {
               limitDetailsFiberLossViewModel = ServiceLocator.Current.GetInstance<LimitDetailsFiberLossViewModel>();
            }
            catch (InvalidOperationException ioe)
            {
               // If the lookup throws, the error is logged and ViewModel stays null.
               Log.Error("LimitDetailsFiberLossFragment InvalidOperationException {0}", ioe.Message);
            }
         }

         ViewModel = limitDetailsFiberLossViewModel;
      }

      public override void OnCreate(Bundle savedInstanceState)
      {
         base.OnCreate(savedInstanceState);

         _adapter = null;
         // The adapter uses this context to inflate rows and read string resources.
         _adapter = new LimitDetailsArrayAdapter(Activity.BaseContext);
      }

      public override void OnResume()
      {
         base.OnResume();

         // Bindings are built on every resume and removed on every pause, so view model changes
         // reach the views only while the fragment is resumed.
         SetBindings();            
      }

      public override void OnPause()
      {
         base.OnPause();

         UnSetBindings();
      }

      void SetBindings()
      {
         // A fresh list on each call, so UnSetBindings detaches only the bindings from this
         // resume.
         _bindings = new List<GalaSoft.MvvmLight.Helpers.Binding>();

         // OneWay bindings copy view model values into the text views and never write back.
         _bindings.Add(this.SetBinding(() => ViewModel.LossPerConnector, () => _lossPerConnector.Text, GalaSoft.MvvmLight.Helpers.BindingMode.OneWay));
         _bindings.Add(this.SetBinding(() => ViewModel.LossPerSplices, () => _lossPerSplice.Text, GalaSoft.MvvmLight.Helpers.BindingMode.OneWay));
         _bindings.Add(this.SetBinding(() => ViewModel.LossPerTestCordToFUT, () => _lossPerTestCordToFUT.Text, GalaSoft.MvvmLight.Helpers.BindingMode.OneWay));

         // Instead of binding a target property, this runs a callback on each LossValues change
         // and hands the whole list to Add, which replaces the rows.
         _bindings.Add(this.SetBinding(() => ViewModel.LossValues).WhenSourceChanges(() =>
         {
             _adapter.Add(ViewModel.LossValues);
         }));         
      }

      void UnSetBindings()
      {
          // Nothing to detach if bindings were never set or were already removed.
          if (_bindings == null)
              return;

          _bindings.ForEach((bind) => {
              bind.Detach();
          });
          // Clearing the reference makes a second call return early.
          _bindings = null;
      }

      public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
      {
         // attachToRoot is false because the fragment manager adds the returned view to the
         // container itself.
         View view = inflater.Inflate(Resource.Layout.fragment_limit_details_fiber_loss, container, false);
         _lossPerConnector = view.FindViewById<TextView>(Resource.Id.TxtViewFLLossPerConn);
         _lossPerSplice = view.FindViewById<TextView>(Resource.Id.txt_view_loss_per_splice);
         _lossPerTestCordToFUT = view.FindViewById<TextView>(Resource.Id.txt_view_loss_per_test_cord_to_fut);
         _listview = view.FindViewById<ListView>(Resource.Id.list_loss_values);

         return view;
      }

      public override void OnViewCreated(View view, Bundle savedInstanceState)
      {
         base.OnViewCreated(view, savedInstanceState);

         // Done here because _adapter comes from OnCreate and _listview from OnCreateView, and
         // both exist by this point.
         _listview.Adapter = _adapter;
         // A missing PARAM_ID argument is passed as an empty string.
         ViewModel.NavigatedTo(Arguments.GetString(Models.Limit.PARAM_ID) ?? string.Empty);
      }
   }
}
