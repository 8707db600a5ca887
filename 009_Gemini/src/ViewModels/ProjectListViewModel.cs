/*
 * Loads projects from the repository into a bindable collection of ProjectObservableObject
 * wrappers, optionally filtered by name, and looks up single projects by id. Every change to the
 * collection re-raises the Projects property, and IsBusy brackets each load.
 */
using Gemini.Models;
using Gemini.ObservableObjects;
using Gemini.Repository;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Gemini.ViewModels
{
    public class ProjectListViewModel : BaseViewModel
    {

        public ObservableCollection<ProjectObservableObject> Projects
        {
            get { return _projects; }
            set
            {
                if (Equals(_projects, value))
                {
                    return;
                }
                _projects = value;
                RaisePropertyChanged("Projects");
            }
        }

        ICommand _loadProjectsCommand;

        public ICommand LoadProjectsCommand { get { return _loadProjectsCommand; } private set { if (Equals(_loadProjectsCommand, value)) return; _loadProjectsCommand = value; RaisePropertyChanged(nameof(LoadProjectsCommand)); } }

        #region Private Fields

        private readonly IProjectRepository _projectRepository;

        #endregion

        public ProjectListViewModel(IProjectRepository projectRepository)
        {
            _projectRepository = projectRepository;
            LoadProjectsCommand = new RelayCommand<string>(async a => { await LoadProjectsAsync(a); });
            // The field initializer has already created the collection, so the handler can be
            // attached here. A collection assigned later through the Projects setter does not get
            // this handler.
            Projects.CollectionChanged += Projects_CollectionChanged;
        }

        private void Projects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs once per collection change, so a reload of three projects raises Projects four
            // times: once for Clear and once for each Add.
            RaisePropertyChanged(nameof(Projects));
        }



        private async Task LoadProjectsAsync(string filter)
        {
            IsBusy = true;
            // A null, empty or whitespace filter uses List(), and anything else goes to
            // FilterByName. Only the query itself runs off the calling thread.
            var projects = await Task.Run(() => { return (String.IsNullOrWhiteSpace(filter)) ? _projectRepository.List() : _projectRepository.FilterByName(filter); });
            Projects.Clear();
            foreach (Project p in projects)
            {
                Projects.Add(new ProjectObservableObject(p));
            }
            IsBusy = false;
        }

        /// <summary>
        /// Queries the repository directly on the calling thread and does not consult the loaded
        /// collection.
        /// </summary>
        public Project FilterProjectById(string projectId)
        {
            return _projectRepository.Get(projectId);
        }

        #region Private Fields

        private ObservableCollection<ProjectObservableObject> _projects = new ObservableCollection<ProjectObservableObject>();

        #endregion
    }
}
