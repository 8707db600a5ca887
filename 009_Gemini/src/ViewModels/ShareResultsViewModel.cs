/*
 * Exports test results in the ATD format, either for one project chosen by name or for all
 * projects at once. OnActivated loads project names into Projects with an ALL entry first, and the
 * view sets SelectedProject from that list. GenerateReport then maps the name back to a project id
 * through the cached _projectModels and runs the share service on the thread pool. Share outcomes
 * reach the view through Toast and Loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Input;

using Android.App;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using Gemini.Repository;
using Gemini.Models;
using Gemini.Services;
using LANLADOR.Foundation.Common;
using System.Threading.Tasks;
using Activity = Android.App.Activity;

namespace Gemini.ViewModels
{
    public class ShareResultsViewModel : ViewModelBase
    {
        /// <summary>
        /// A sentinel entry placed at the top of Projects; selecting it shares every project's
        /// results instead of looking up one project by name.
        /// </summary>
        private const string ALL_PROJECTS = "ALL";

        string _selectedProject;
        public string SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (string.Equals(_selectedProject, value))
                {
                    return;
                }
                _selectedProject = value;
                RaisePropertyChanged("SelectedProject");
            }
        }

        List<string> _projects;
        public List<string> Projects
        {
            get { return _projects; }
            private set
            {
                if (Equals(_projects, value))
                {
                    return;
                }
                _projects = value;
                RaisePropertyChanged("Projects");
            }
        }

        bool _loading;
        public bool Loading
        {
            get { return _loading; }
            private set
            {
                if (_loading == value)
                {
                    return;
                }
                _loading = value;
                RaisePropertyChanged("Loading");
            }
        }

        string _toast;
        public string Toast
        {
            get { return _toast; }
            set
            {
                if (string.Equals(_toast, value))
                {
                    return;
                }
                _toast = value;
                RaisePropertyChanged(nameof(Toast));
            }
        }

        public bool OniB1 { get { return _configService.IsFoundation;  } }

        ICommand _helpClickedCommand;
        public ICommand HelpClickedCommand { get { return _helpClickedCommand; } private set { if (Equals(_helpClickedCommand, value)) return; _helpClickedCommand = value; RaisePropertyChanged(nameof(HelpClickedCommand)); } }


        #region Private Fields

        readonly IProjectRepository _projectRepo;
        readonly IShareResultsService _shareService;
        readonly IConfigurationService _configService;
        IList<Project> _projectModels;

        #endregion


        public ShareResultsViewModel(IProjectRepository projectRepo, IShareResultsService shareService, IConfigurationService configurationService)
        {
            _projectRepo = projectRepo;
            _shareService = shareService;
            _configService = configurationService;
            Projects = new List<string>();
            // Help opens for the ATD format, with the activity supplied as the command parameter.
            HelpClickedCommand = new RelayCommand<Activity>((a) => { _shareService.ShowHelp(a, ResultsFormat.ATD); });
        }

        public void OnActivated()
        {
            PopulateProjects();
        }

        public void OnDeActivated()
        {
        }

        /// <summary>
        /// When SelectedProject is not ALL, First resolves the name, and it throws if no cached
        /// project has that name or _projectModels was never loaded. That lookup sits outside the
        /// try, so a throw faults the returned task instead of setting Toast. With duplicate names,
        /// the first match in repository order wins.
        /// </summary>
        public Task GenerateReport(Activity activity)
        {
            return Task.Run(() =>
            {
                Action toShare = null;
                if (SelectedProject == ALL_PROJECTS)
                {
                    toShare = ShareAllResults(activity);
                }
                else
                {
                    Project selected = _projectModels.First(p => p.Name == SelectedProject);
                    toShare = ShareProject(activity, selected.Uid);
                }

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    toShare();
                    sw.Stop();
                    // For example, 2500 elapsed milliseconds print as 2.5s.
                    float t = sw.ElapsedMilliseconds / 1000f;
                    System.Console.WriteLine($"Took {t}s to Generate");
                    System.Console.WriteLine("Success");
                }
                catch (Exception e)
                {
                    // A failure from the share task surfaces through Task.Result as an
                    // AggregateException, so Toast shows that wrapper's message.
                    System.Console.Error.WriteLine(e.Message);
                    Toast = "Failed to generate file . " + e.Message;
                }
                finally
                {
                    Loading = false;
                }
            });
        }

        /// <summary>
        /// Returns the work instead of doing it, so GenerateReport can time and guard both paths
        /// the same way. Result blocks the pool thread until the service finishes, and a false
        /// result means nothing was created.
        /// </summary>
        System.Action ShareProject(Activity activity, string pid)
        {
            return () =>
            {
                bool created = _shareService.ShareProjectResults(activity, pid, ResultsFormat.ATD).Result;
                if (!created)
                {
                    Toast = "No Results Found";
                }
            };
        }

        System.Action ShareAllResults(Activity activity)
        {
            return () =>
            {
                bool created = _shareService.ShareAllResults(activity, ResultsFormat.ATD).Result;
                if (!created)
                {
                    Toast = "No Results Found";
                }
            };
        }

        /// <summary>
        /// Sorts a copy by name, ignoring case with the invariant culture, so _projectModels keeps
        /// repository order; for example, beta and Alpha become ALL, Alpha, beta. A new list is
        /// assigned each time, so the Projects setter sees a different reference and notifies.
        /// </summary>
        Task PopulateProjects()
        {
            return RunLoadTask(() =>
            {
                _projectModels = _projectRepo.List();
                List<Project> sortedProjects = _projectModels.ToList();
                sortedProjects.Sort((x, y) => { return string.Compare(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase); });

                var projects = new List<string>(
                        from project in sortedProjects
                        select project.Name);

                // Inserted after the sort so ALL always stays first, before the list is published.
                projects.Insert(0, ALL_PROJECTS);
                Projects = projects;
            });
        }

        /// <summary>
        /// Loading is true only while the action runs, and both changes are raised from the pool
        /// thread.
        /// </summary>
        Task RunLoadTask(Action action)
        {
            return Task.Run(() =>
            {
                Loading = true;
                action();
                Loading = false;
            });
        }
    }
}
