using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Gemini.Activities.FiberGroupListActivity;
using static Gemini.Activities.ProjectListActivity;
using Gemini.Adapters.Test;
using Gemini.Fragments.Test;
using Gemini.Fragments.DialogFragments;
using Gemini.Models;
using Gemini.Repository;
using LANLADOR.Foundation.Common;

namespace Gemini.Activities
{
	[Activity(Label = "", 
		ParentActivity = typeof(FiberGroupListActivity), 
		WindowSoftInputMode = SoftInput.AdjustResize, 
		Theme = "@style/Gemini",
		ScreenOrientation = ScreenOrientation.Portrait)]			
	public class TestActivity : BaseFragmentActivity
	{
		private const int FRAGMENT_CONTAINER_ID = Resource.Id.fragment_container;
		private const string FRAGMENT_CONTAINER_TAG = "testactivityfragment";

		private List<IFiberGroupContainer> _children;
		private TestActivityContentObserver _contentObserver;
		private TestActivityFragment _testActivityFragment;

		private Project _project;
		private FiberGroup _fiberGroup;

		private string _fiberGroupIdSelectedBeforeReferencing;

		public const string PARAM_TEST_TYPE = "PARAM_TEST_TYPE";

		public Project Project { get { return _project; } }
		public long InitialFiber { get; private set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// On recreation from saved state the fields start empty, so _fiberGroup is always null
			// here and the activity finishes instead of restoring.
			if (savedInstanceState != null && _fiberGroup == null)
			{
				this.Finish();
			}

			SetContentView(Resource.Layout.activity_test);

			_children = new List<IFiberGroupContainer>();
			_contentObserver = new TestActivityContentObserver(this);

			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);


			Bundle bundle;
			string testType;
			if (FindViewById(FRAGMENT_CONTAINER_ID) != null && _testActivityFragment == null)
			{
				// After recreation the fragment manager restores the fragment itself, so adding
				// another here would stack a second copy in the container.
				if (savedInstanceState != null)
				{
					return;
				}

				testType = Intent?.GetStringExtra(PARAM_TEST_TYPE);
				bundle = new Bundle();
				bundle.PutString(PARAM_TEST_TYPE, testType);

				InstantiateFragment(bundle);
			}
			else
			{
                Console.WriteLine("OnCreate() -- Some internal problem has ocurred");
            }
		}

		private void DeleteFragment()
		{
			if (_testActivityFragment != null)
			{
				// this is to "refresh" fragment
				var ft = SupportFragmentManager.BeginTransaction();
				ft.Detach(_testActivityFragment);
				ft.Attach(_testActivityFragment);
			}
			// This flushes the framework FragmentManager, while the transaction above was begun on
			// SupportFragmentManager and is never committed.
			FragmentManager.ExecutePendingTransactions();
		}

		private void InstantiateFragment(Bundle bundle)
		{
			_testActivityFragment = TestActivityFragment.CreateInstance(bundle);
			SupportFragmentManager.BeginTransaction().Add(FRAGMENT_CONTAINER_ID, _testActivityFragment).Commit();
			FragmentManager.ExecutePendingTransactions();
		}


		public void OnNextFiberGroup(FiberGroup fiberGroup)
		{
            Console.WriteLine("Showing fiber group after {0}", (fiberGroup == null ? "null" : fiberGroup.Name));

			// Stepping does nothing at the first or last group, where the service returns no
			// neighbour.
			var nextFiberGroup = fiberGroup == null ? null : NextFiberGroup(fiberGroup);

			if (nextFiberGroup != null)
			{
				DeleteFragment();
				SetFiberGroup(nextFiberGroup);
			}
		}

		private void InitialiseProjectAndFiberGroup(Intent intent)
		{
			var projectId = intent.GetStringExtra(ProjectListActivity.PARAM_PROJECT_ID);
		    string fiberGroupId;
            // The remembered id is used once and then cleared, so only the first OnStart after a
            // pause prefers it over the intent.
            if (!string.IsNullOrEmpty(_fiberGroupIdSelectedBeforeReferencing))
		    {
		        fiberGroupId = _fiberGroupIdSelectedBeforeReferencing;
                _fiberGroupIdSelectedBeforeReferencing = null;
            }
            else
            {
                fiberGroupId = intent.GetStringExtra(FiberGroupListActivity.PARAM_FIBER_GROUP_ID);
            }
            
            if (projectId != null)
			{
				var project = ProjectRepositoryService.Get(projectId);
				var fiberGroup = fiberGroupId != null ? FiberGroupRepositoryService.Get(projectId, fiberGroupId) : FiberGroupRepositoryService.GetFirstForProject(projectId);
				long fiber = intent.GetLongExtra(FiberGroupListActivity.PARAM_FIBER_ID, 0);
				SetProjectAndFiberGroup(project, fiberGroup, fiber);
			}
		}

		public void OnPreviousFiberGroup(FiberGroup fiberGroup)
		{
			Console.WriteLine("Showing fiber group before {0}", (fiberGroup == null ? "null" : fiberGroup.Name));

			var nextFiberGroup = fiberGroup == null ? null : PreviousFiberGroup(fiberGroup);

			if (nextFiberGroup != null)
			{
				DeleteFragment();
				SetFiberGroup(nextFiberGroup);
			}
		}

		/**
		* Show fiber groups for this project
		*/
		public void OnShowFiberGroupsForProject()
		{
			Console.WriteLine("Showing fiber groups for project {0}", (_project == null ? "null project" : _project.Uid));

			StartFiberGroupsActivity(_project, Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, (ActivityFlags)0, false);
		}

		public FiberGroup NextFiberGroup(FiberGroup fiberGroup)
		{
			return (fiberGroup == null ? null : ProjectManagerService.NextFiberGroup(fiberGroup));
		}

		public FiberGroup PreviousFiberGroup(FiberGroup fiberGroup)
		{
			return (fiberGroup == null ? null : ProjectManagerService.PreviousFiberGroup(fiberGroup));
		}

		public bool HasNextFiberGroup(FiberGroup fiberGroup)
		{
			return (fiberGroup != null) && ProjectManagerService.HasNextFiberGroup(fiberGroup);
		}


		public bool HasPreviousFiberGroup(FiberGroup fiberGroup)
		{
			return (fiberGroup != null) && ProjectManagerService.HasPreviousFiberGroup(fiberGroup);
		}

		/**
		* Override the pending transition when the user presses back to make it look smooth.
		*/
		public override void OnBackPressed()
		{
			// The fragment refresh and the transition override come after base handling has
			// already started finishing the activity.
			base.OnBackPressed();

			DeleteFragment();

			OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.test_menu, menu);
			_menu = menu;

			return true;
		}

		private void SetProjectAndFiberGroup(Project project, FiberGroup fiberGroup, long fiber)
		{
			if (project != null)
			{
				// A missing or deleted group falls back to the project's first group; if the
				// project has none, fiberGroup stays null and reading StartFiber throws.
				if (fiberGroup == null)
				{
					fiberGroup = FiberGroupRepositoryService.GetFirstForProject(project.Uid);
				}

				_project = project;
				// A fiber of 0 in the intent means none was given, so the group's first fiber is
				// the starting point.
				InitialFiber = (fiber == 0) ? fiberGroup.StartFiber : fiber;

				SetFiberGroup(fiberGroup);
				_titleText.Text = project.Name;
			}
		}

		void SetFiberGroup(FiberGroup fiberGroup)
		{
		    // Any failure while pushing the group to children or the fragment is logged and
		    // swallowed, so _fiberGroup may already be updated when the fragment still shows the
		    // old one.
		    try
		    {
		        _fiberGroup = fiberGroup;
		        NotifyFiberGroupContainers();
		        _testActivityFragment.SetFiberGroup(fiberGroup);
            }
            catch (Exception e)
		    {
		        if (e != null)
		        {
		            Log.Info("RogueApp", string.Format("TestActivity.SetFiberGroup Trapped exception  {0} ", e));
		        }
            }
		}


		public void OnShowFiberGroupResults(FiberGroup fiberGroup)
		{
			Console.WriteLine("Showing fiber group results for {0}", fiberGroup.Name);

			StartFiberGroupResultsActivity(_fiberGroup, Resource.Animation.slide_in_right, Resource.Animation.slide_out_left, 0);
		}

		public void OnEditFiberGroup()
		{
            var editFiberGroupDialogFragment = new EditFiberGroupDialogFragment(TestSetupRepositoryService, _fiberGroup, false, this);
            editFiberGroupDialogFragment.Show(SupportFragmentManager, "EditFiberGroup");
            editFiberGroupDialogFragment.Dismissed += (dialog, updatedFiberGroup) =>
            {
                var fiberGroup = FiberGroupRepositoryService.FindByProjectUidAndName(updatedFiberGroup.ProjectUid, updatedFiberGroup.Name);
                // A match on name alone is allowed when it is the same group, so saving an edit
                // without renaming it is not reported as a duplicate.
                if (fiberGroup != null && fiberGroup.Uid != updatedFiberGroup.Uid)
                {
                    RunOnUiThread(() => Toast.MakeText(this, Resources.GetString(Resource.String.fiber_group_list_error_duplicate_fiber_group), ToastLength.Short).Show());
                    // Returning false leaves the dialog open so the user can pick another name;
                    // true lets it close after saving.
                    return false;
                }
                ProjectManagerService.SaveAndCascadeResultChanges(updatedFiberGroup, true);
                DeleteFragment();
                SetFiberGroup(updatedFiberGroup);

                return true;
            };
        }

		protected override void OnPause()
		{
			base.OnPause();
			// Observers are only live between OnResume and OnPause, so changes made while the
			// screen is hidden do not trigger navigation.
			ContentResolver.UnregisterContentObserver(_contentObserver);

			// Remembering the shown group lets the next OnStart reload that group instead of the
			// one in the intent, so a pause and resume keeps the user where they stepped to.
			_fiberGroupIdSelectedBeforeReferencing = _fiberGroup != null ? _fiberGroup.Uid : null;
        }

		protected override void OnStart()
		{
			base.OnStart();			
			InitialiseProjectAndFiberGroup(this.Intent);
			
			ShowNavbarElementForProject(_project);
		}

		protected override void OnResume()
		{			
			base.OnResume();
			// OnStart always runs before OnResume, so _project and _fiberGroup are set by here; if
			// the intent had no project id they stay null and this line throws.
			ContentResolver.RegisterContentObserver(ProjectContract.ContentUriWithProjectId(_project.Uid), true, _contentObserver);
			ContentResolver.RegisterContentObserver(FiberGroupContract.ContentUriWithFiberGroupId(_project.Uid, _fiberGroup.Uid), true, _contentObserver);
		}		

		/// <summary>
		/// Containers are kept once each, and one added after a group is known gets that group at
		/// once instead of waiting for the next change.
		/// </summary>
		public void AddFiberGroupContainer(IFiberGroupContainer container)
		{
			if (!_children.Contains(container))
			{
				_children.Add(container);
			}

			if (_fiberGroup != null)
			{
				container.SetFiberGroup(_fiberGroup);
			}
		}

		/// <summary>
		/// One failing container stops the loop, so containers after it in the list are not
		/// updated.
		/// </summary>
		public void NotifyFiberGroupContainers()
		{
			try
			{
				foreach (IFiberGroupContainer child in _children)
				{
					child.SetFiberGroup(_fiberGroup);
				}
			}
			catch (Exception e)
			{
				Logger.GetLogger().Log(string.Format("Error notifying fiber group containers={0}", e));
			}
		}

		private void SetProject(string projectId, string fiberGroupId, long fiberId)
		{
			var project = ProjectRepositoryService.Get(projectId);
			var fiberGroup = FiberGroupRepositoryService.Get(projectId, fiberGroupId);
			SetProjectAndFiberGroup(project, fiberGroup, fiberId);
		}


		public void OnCreateFiberGroup()
		{
			Console.WriteLine("Create a fiber group for project {0}", _project.Uid);

            var duplicatedFiberGroup = FiberGroup.CloneFiberGroup(_fiberGroup);
            // The clone gets a suffix so its default name differs from the source group's and does
            // not fail the duplicate check straight away.
            duplicatedFiberGroup.Name = duplicatedFiberGroup.Name + this.Resources.GetString(Resource.String.fiber_group_list_duplicate_suffix);

            var editFiberGroupDialogFragment = new EditFiberGroupDialogFragment(TestSetupRepositoryService,  duplicatedFiberGroup, true, this);
			editFiberGroupDialogFragment.Show(SupportFragmentManager, "EditFiberGroup");
			editFiberGroupDialogFragment.Dismissed += (dialog, updatedFiberGroup) => {
				var fiberGroup = FiberGroupRepositoryService.FindByProjectUidAndName(updatedFiberGroup.ProjectUid, updatedFiberGroup.Name);
				// A new copy has no stored counterpart, so any group with the same name in the
				// project counts as a duplicate.
				if (fiberGroup != null)
				{
                    Toast.MakeText(this, Resources.GetString(Resource.String.fiber_group_list_error_duplicate_fiber_group), ToastLength.Short).Show();
					return false;
				}

				ProjectManagerService.SaveAndCascadeResultChanges(updatedFiberGroup, true);
				SetFiberGroup(updatedFiberGroup);
				
				return true;
			};
        }

		public override bool OnOptionsItemSelected(IMenuItem menuItem)
		{
			switch (menuItem.ItemId)
			{
				case Resource.Id.action_create_fiber_group:
					OnCreateFiberGroup();
					break;
				case Resource.Id.action_edit_fiber_group:
					OnEditFiberGroup();
					break;
				default:
					base.OnOptionsItemSelected(menuItem);
					break;
			}
			// Every item is reported as handled, including the ones passed to the base class.
			return true;
		}

		/**
		* It observes the Project and FiberGroup. If the FiberGroup changes, then, the UI is updated. 
		* Nevertheless, if the Project changes, then, the execution returns to the Project List.
		* This mechanism handles the project sharing and the project synchronization.
		*/
		private class TestActivityContentObserver : ContentObserver
		{
			private readonly TestActivity _parent;

			/// <summary>
			/// A handler on the main looper delivers OnChange on the UI thread, where the parent's
			/// fields are read.
			/// </summary>
			public TestActivityContentObserver(TestActivity parent) : base(new Handler(Looper.MainLooper))
			{
				this._parent = parent;
			}

			public override void OnChange(bool selfChange, Android.Net.Uri uri)
			{
				base.OnChange(selfChange, uri);
				Logger.GetLogger().Log("TestActivityContentObserver.OnChange() Uri: {0}", uri);

				// Only URIs matching the current project or group are acted on; a null URI carries
				// no target to compare.
				if (uri == null) { return;  }

				if (uri.Equals(ProjectContract.ContentUriWithProjectId(_parent._project.Uid)))
				{
					Logger.GetLogger().Log("TestActivityContentObserver.OnChange() Project selfChanged {0} - Project: {1} - FiberGroup: {2}", selfChange, _parent._project.Name, _parent._fiberGroup.Name);
					// A project change may mean it was deleted or unshared, so the check can leave
					// this screen for the project list.
					_parent.RunOnUiThread(() => _parent.ReturnToProjectsIfProjectIsInvalid(_parent._project));
				}
				else if (uri.Equals(FiberGroupContract.ContentUriWithFiberGroupId(_parent._project.Uid, _parent._fiberGroup.Uid)))
				{
					Logger.GetLogger().Log("TestActivityContentObserver.OnChange() FiberGroup selfChanged {0} - Project: {1} - FiberGroup: {2}", selfChange, _parent._project.Name, _parent._fiberGroup.Name);
					_parent.RunOnUiThread(() =>
					{
						// A group change refreshes the screen if the group is still valid,
						// otherwise it goes back to the group list.
						var isValid = _parent.ReturnToFiberGroupsIfFiberGroupIsInvalid(_parent._fiberGroup);
						Logger.GetLogger().Log("TestActivityContentObserver.OnChange() FiberGroup is valid? {0}", isValid);
					});
				}
			}
		}
	}
}
