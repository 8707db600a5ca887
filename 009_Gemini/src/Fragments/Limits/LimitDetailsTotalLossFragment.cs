/*
 * Shows the loss values for one limit in a list. The view model is either injected or resolved
 * from the service locator, and the list adapter is built in OnCreate. Once the view exists the
 * adapter is attached and the view model is told which limit to load, using the id from the
 * fragment arguments. While the fragment is resumed, a one-way binding hands each new LossValues
 * to the adapter. Pausing detaches it, so changes made while paused are not forwarded.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Constants = Gemini.Models.Constants;
using Fragment = Android.Support.V4.App.Fragment;
using Gemini.Models;
using Gemini.ViewModels;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Adapters;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Android.Util;
using Gemini.Views;

namespace Gemini.Fragments.Limits
{
   public class LimitDetailsTotalLossFragment : BaseFragment
   {
      ListView _listview;
      LimitDetailsArrayAdapter _adapter;
      List<Binding> _bindings;

      public LimitDetailsLossTypeViewModel ViewModel { get; private set; }

      /// <summary>
      /// Parameterless path used when the system recreates the fragment; it passes null so the view
      /// model is resolved from the service locator instead.
      /// </summary>
      public LimitDetailsTotalLossFragment()
       : this(null)
      {
      }

      [PreferredConstructor]
      public LimitDetailsTotalLossFragment(LimitDetailsLossTypeViewModel limitDetailsLossTypeViewModel)
         : base()
      {
         // If resolution throws InvalidOperationException, the error is only logged and ViewModel
         // stays null, which later lifecycle calls then use.
         if (limitDetailsLossTypeViewModel == null)
         {
            try
            {
               limitDetailsLossTypeViewModel = ServiceLocator.Current.GetInstance<LimitDetailsLossTypeViewModel>();
            }
            catch (InvalidOperationException nullRef)
            {
               Log.Error("LimitDetailsTotalLossFragment InvalidOperationException {0}", nullRef.Message);
            }
         }
         ViewModel = limitDetailsLossTypeViewModel;
      }

      public override void OnCreate(Bundle savedInstanceState)
      {
         base.OnCreate(savedInstanceState);
         _adapter = null;
         _adapter = new LimitDetailsArrayAdapter(Activity.BaseContext);
      }

      public override void OnResume()
      {
         base.OnResume();
         SetBindings();
      }

      public override void OnPause()
      {
         base.OnPause();
         UnSetBindings();
      }

      void SetBindings()
      {
         _bindings = new List<Binding>();
         _bindings.Add(this.SetBinding(() => ViewModel.LossValues, BindingMode.OneWay).WhenSourceChanges(() =>
         {
            _adapter.Add(ViewModel.LossValues);
         }));
      }

      void UnSetBindings()
      {
         if (_bindings == null)
            return;
         _bindings.ForEach(bind => { bind.Detach(); });
         _bindings = null;
      }

      public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
      {
         var view = inflater.Inflate(Resource.Layout.fragment_limit_details_total_loss, container, false);
         _listview = view.FindViewById<ListView>(Resource.Id.limits_list);
         return view;
      }

      public override void OnViewCreated(View view, Bundle savedInstanceState)
      {
         base.OnViewCreated(view, savedInstanceState);
         // Expects Arguments to be set; a missing Limit.PARAM_ID key sends an empty string, while
         // null Arguments would throw here.
         _listview.Adapter = _adapter;

         // send the id of the LimitIndex
         ViewModel.NavigatedTo(Arguments.GetString(Limit.PARAM_ID, string.Empty));
      }
   }
}
