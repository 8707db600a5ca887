/*
 * Lets the user pick an organization from a spinner filled by the view model, then waits for the
 * view model to report the outcome as an OrganizationSelectCompletedMessage. Services and the view
 * model come from the service locator in OnCreate, which also subscribes to the messenger;
 * OnDestroy unsubscribes. The spinner writes the current choice into the view model, and the
 * select button runs its SelectCommand. A successful message leads to the offline-copy prompt; any
 * other message closes the host activity.
 */
using System;
using Gemini.Services;

using Android.App;

using Android.OS;

using Android.Widget;
using Android.Views;
using LANLADOR.Foundation.Common;
using Gemini.ViewModels;
using Gemini.Shared;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Views;

namespace Gemini.Fragments
{
    public class OrganizationSelectFragment : BaseFragment
    {
        OrganizationSelectViewModel _viewModel;
        IMessenger _messenger;

        IAccountService _accountService;
        IPreferencesService _preferencesService;
        ILogger _logger;
        ILoginViewModel _loginViewModel;
        Activity _activity;

        Button _selectButton;
        Spinner _organizationSpinner;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _accountService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAccountService>();
            _viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<OrganizationSelectViewModel>();
            _messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>();
            _preferencesService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IPreferencesService>();
            _logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>();
            _loginViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILoginViewModel>();

            // Init runs in OnCreate, which Android calls before OnCreateView, so SetBindins later
            // reads Items after initialisation.
            _viewModel.Init();
            // Paired with the Unregister in OnDestroy; the handler arrives as a message, not as
            // the command's return value.
            _messenger.Register<OrganizationSelectCompletedMessage>(this, HandleOrganizationSelected);
        }

        public override void OnDestroy()
        {
            // Unregistering stops the messenger from calling HandleOrganizationSelected on a
            // destroyed fragment.
            _messenger.Unregister<OrganizationSelectCompletedMessage>(this);
            base.OnDestroy();
        }

        public OrganizationSelectViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            var view = inflater.Inflate(Resource.Layout.fragment_organisationselect, container, false);
            _selectButton = view.FindViewById<Button>(Resource.Id.Organization_Select_Button);
            _organizationSpinner = view.FindViewById<Spinner>(Resource.Id.spOrganizations);
            return view;
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            // The activity is kept for the offline-copy prompt, for Finish and for the toast.
            _activity = activity;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetBindins();
        }

        void SetBindins()
        {


            // Items are wrapped for display in the spinner; the ItemSelected handler below unwraps
            // the same wrapper to get the Organization back.
            var adapter = new ArrayAdapter(Activity, Resource.Layout.listitemorganizations, Views.ViewHelpers.SpinnerContentWrapper<Organization>.Wrap(_viewModel.Items));
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _organizationSpinner.Adapter = adapter;
            _organizationSpinner.SetSelection(0);
            _organizationSpinner.ItemSelected += delegate (object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
            {
                // Keeps the view model's ItemSelected in step with the spinner, so SelectCommand
                // acts on the current choice.
                _viewModel.ItemSelected = Views.ViewHelpers.SpinnerContentWrapper<Organization>.Unwrap(_organizationSpinner.SelectedItem);
            };



            _selectButton.Click += SelectButtonClick;

        }

        void SelectButtonClick(object sender, EventArgs e)
        {


            var organization = _preferencesService.GetLastOrganization();
            // The command's outcome reaches this fragment later through
            // HandleOrganizationSelected.
            _viewModel.SelectCommand.Execute(null);
        }

        public void Cancel()
        {
            _accountService.SignOut();
        }

        void HandleOrganizationSelected(OrganizationSelectCompletedMessage msg)
        {
            // A null or unsuccessful message closes the activity without prompting.
            if (msg != null && msg.Successful)
            {
                // The organization id and user id come from preferences; the first callback closes
                // the activity, the second tells the user they were logged out.
                _loginViewModel.PromptForOffLineCopy(_activity, _preferencesService.GetLastOrganization().Id, _preferencesService.GetLastUserId(),
                () => {
                    _activity.Finish();
                },
                () =>
                {
                    InformUserLogOut();
                });
            }
            else
            {
                _activity.Finish();
            }

        }

        void InformUserLogOut()
        {
            Toast.MakeText(_activity, Resource.String.terms_accepted_user_logged_out, ToastLength.Long).Show();

        }
    }
}
