/*
 * Keeps view objects by name and asks one master view to show them. AddView replaces any entry
 * with the same name. TransitionToView logs and does nothing when the name is unknown or no master
 * view is set. SetMasterView stores whatever it receives, null included, and logs when that is
 * null.
 */
using System.Collections.Generic;
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Ioc;
using Gemini.Shared;

namespace Gemini.Services
{
    public class SubviewNavigationService : ISubviewNavigationService
    {
        private readonly Dictionary<string, object> _views;
        private IMasterView _masterView;
        private readonly ILogger _logger;

        public SubviewNavigationService(ILogger logger)
        {
            _logger = logger;
            _views = new Dictionary<string, object>();
        }

        public void SetMasterView(IMasterView view)
        {
            _masterView = view;

            if (_masterView == null)
            {
                _logger.Error("Master view has been set to null");
                return;
            }
        }

        public void AddView(string name, object view)
        {
            // Removing first lets a name be re-registered without Dictionary.Add throwing on a
            // duplicate key.
            if (_views.ContainsKey(name))
            {
                _views.Remove(name);
            }

            _views.Add(name, view);
        }

        public void TransitionToView(string name)
        {
            if (!_views.ContainsKey(name))
            {
                _logger.Error("NavigationController: Could not change to view. Name was not found.");
                return;
            }

            if (_masterView == null)
            {
                _logger.Error("NavigationController: Could not change to view. Master view not found.");
                return;
            }

            _logger.Error($"Transition to: {name}");
            // The master view receives both the name and the stored object.
            _masterView.TransitionToView(name, _views[name]);
        }
    }
}
