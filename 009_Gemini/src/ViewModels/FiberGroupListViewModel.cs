/*
 * Lists the fiber groups of one project for a view, wrapping each stored group in an observable
 * object, and deletes groups together with their results and references. LoadCommand must run
 * first, because it sets Project, and both the filtered reload and the delete read Project. Each
 * load runs its repository calls on a worker thread through Task.Run. It then replaces FiberGroups
 * with a new collection and raises a change for the property, rather than editing the old
 * collection. A shared-preference change re-raises every property and reloads the unfiltered list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LANLADOR.Foundation.Common;
using Gemini.Models;
using Gemini.ObservableObjects;
using Gemini.Repository;
using Gemini.Shared;
using GalaSoft.MvvmLight.Command;
using Gemini.Services;

namespace Gemini.ViewModels
{
    public class FiberGroupListViewModel : BaseViewModel
    {
        private readonly ISharedPreferenceService _preferenceChangedService;
		private readonly IFiberGroupRepository _fiberGroupRepository;
        private readonly IResultRepository _resultRepository;
        private readonly IReferenceRepository _referenceRepository;
        private readonly IProjectRepository _projectRepository;
		private readonly IProjectManager _projectManager;
		private ICommand _deleteFiberGroupCommand;
		private ICommand _loadFiberGroupsCommand;
	    private ICommand _loadCommand;
		/// <summary>
		/// Starts as an empty collection, so bindings have a list before any load runs.
		/// </summary>
		private ObservableCollection<FiberGroupObservableObject> _fiberGroups = new ObservableCollection<FiberGroupObservableObject>();
	    private Project _project;


	    public ICommand DeleteFiberGroupCommand
		{
			get { return _deleteFiberGroupCommand; }
			private set
			{
				if (Equals(value, _deleteFiberGroupCommand))
				{
					return;
				}
				_deleteFiberGroupCommand = value;
				RaisePropertyChanged(()=>DeleteFiberGroupCommand);
			}
		}

		public ICommand LoadFiberGroupsCommand
		{
			get { return _loadFiberGroupsCommand; }
			private set
			{
				if (Equals(value, _loadFiberGroupsCommand))
				{
					return;
				}
				_loadFiberGroupsCommand = value;
				RaisePropertyChanged(()=>LoadFiberGroupsCommand);
			}
		}

	    public ICommand LoadCommand
		{
		    get { return _loadCommand; }
		    private set
		    {
			    if (Equals(value, _loadCommand))
			    {
				    return;
			    }
				_loadCommand = value;
				RaisePropertyChanged(()=>LoadCommand);
		    }
	    }

		public ObservableCollection<FiberGroupObservableObject> FiberGroups
		{
			get { return _fiberGroups; }
			private set
			{
				if (Equals(value, _fiberGroups))
				{
					return;
				}
				_fiberGroups = value;
				RaisePropertyChanged(()=>FiberGroups);
			}
		}


	    public Project Project
	    {
		    get { return _project; }
		    set
		    {
			    if (Equals(value, _project))
			    {
				    return;
			    }
				_project = value;
				RaisePropertyChanged(()=>Project);
		    }
	    }

	    public FiberGroupListViewModel(ISharedPreferenceService preferenceChangedService,IFiberGroupRepository fiberGroupRepository,
                                       IProjectRepository projectRepository, IResultRepository resultRepository, IReferenceRepository referenceRepository,
	                        IProjectManager projectManager)
		{
			_preferenceChangedService = preferenceChangedService;
			_fiberGroupRepository = fiberGroupRepository;
            _projectRepository = projectRepository;
            _resultRepository = resultRepository;
            _referenceRepository = referenceRepository;
	        _projectManager = projectManager;

			// Each command wraps an async method in a RelayCommand lambda, so Execute returns
			// before the loading or deleting finishes.
			LoadFiberGroupsCommand = new RelayCommand<string>(async (filter) => await LoadFiberGroupsAsync(filter));
			LoadCommand = new RelayCommand<string>(async (projectId) => await LoadAsync(projectId));
			DeleteFiberGroupCommand = new RelayCommand<FiberGroup>(async (FiberGroup) => await DeleteFiberGroupAsync(FiberGroup));
			// An empty property name tells bindings that every property changed, so all of them
			// refresh after any shared-preference change; the groups are listed again in the sort
			// that may have changed.
			_preferenceChangedService.SharedPreferencesChanged += (sender, e) => { RaisePropertyChanged(""); LoadFiberGroupsCommand.Execute(null); };
		}


	    /// <summary>
	    /// Loads the project and then its groups by the same id, so Project is set before
	    /// FiberGroups changes. IsBusy is cleared in the finally block whether the load succeeds or
	    /// fails.
	    /// </summary>
	    private async Task LoadAsync(string projectId)
	    {
		    try
		    {
			    IsBusy = true;
				Project = await Task.Run(() => _projectRepository.Get(projectId));
				var items = (await Task.Run(()=> _fiberGroupRepository.List(projectId)))
					.Safe().Select((a) => new FiberGroupObservableObject(a)).ToList();
				FiberGroups = new ObservableCollection<FiberGroupObservableObject>(items);

		    }
		    catch (Exception)
		    {
			    throw;
		    }
		    finally
		    {
			    IsBusy = false;
		    }
	    }

        /// <summary>
        /// A null, empty or whitespace filter lists every group of the current project, and any
        /// other filter goes to FilterByName. For example, "  " lists all groups while "A1" is
        /// filtered. The preference-change handler passes null, so it always gets the full list. If
        /// Project has not been loaded, null is passed as the project id.
        /// </summary>
        public async Task LoadFiberGroupsAsync(string filter)
		{
			try
			{
				IsBusy = true;
				var items = (await Task.Run(() =>
				{
				    if (!string.IsNullOrWhiteSpace(filter))
				    {
                        return _fiberGroupRepository.FilterByName(Project?.Uid, filter);
				    }
					return _fiberGroupRepository.List(Project?.Uid);
				}))
					.Safe().Select((a) => new FiberGroupObservableObject(a)).ToList();
				FiberGroups = new ObservableCollection<FiberGroupObservableObject>(items);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Runs the whole synchronous delete on a worker thread, so the repository calls in
		/// DeleteFiberGroup do not block the caller's thread.
		/// </summary>
		public async Task DeleteFiberGroupAsync(FiberGroup fiberGroup)
        {
            await Task.Run(() => DeleteFiberGroup(fiberGroup));
        }

        /// <summary>
        /// Removes the group first, then its results and references by the group's Uid. FiberGroups
        /// is left unchanged here. Project must already be loaded, because it is updated and saved
        /// afterwards.
        /// </summary>
        public void DeleteFiberGroup(FiberGroup fiberGroup)
        {
			_fiberGroupRepository.Delete(fiberGroup);
            _resultRepository.DeleteAllForFiberGroup(fiberGroup.Uid);

            _referenceRepository.DeleteAllForFiberGroup(fiberGroup.Uid);

			// The groups are listed from the repository after the delete and passed to
			// Project.UpdateProgress. Put then stores the updated project.
			var items = _fiberGroupRepository.List(fiberGroup.ProjectUid);
			Project.UpdateProgress(items);
			_projectRepository.Put(Project);
        }

        /// <summary>
        /// Delegates saving to the project manager with the flag set to true. No list reload
        /// happens here.
        /// </summary>
        public void EditFiberGroup(FiberGroup fiberGroup)
        {
            _projectManager.SaveAndCascadeResultChanges(fiberGroup, true);
        }

        public FiberGroup GetFiberGroup(string id)
        {
            return _fiberGroupRepository.Get(id);
        }

        /// <summary>
        /// SetContext, RegisterForPreferenceChanged and UnRegisterForPreferenceChanged pass
        /// straight through to the shared-preference service, whose SharedPreferencesChanged event
        /// the constructor subscribes to.
        /// </summary>
        public void SetContext(object context)
        {
            _preferenceChangedService.SetContext(context);
        }

        public void UnRegisterForPreferenceChanged()
        {
            _preferenceChangedService.UnRegisterForPreferenceChanged();
        }

        public void RegisterForPreferenceChanged()
        {
            _preferenceChangedService.RegisterForPreferenceChanged();
        }

       public Project GetProject(string uid)
       {
           return _projectRepository.Get(uid);
       }
    }
}
