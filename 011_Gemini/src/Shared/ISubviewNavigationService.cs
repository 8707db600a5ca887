using Gemini.ViewModels;
using Gemini.Views;

namespace Gemini.Shared
{
    /// <summary>
    /// Provides access to a ViewModel's Views.
    /// </summary>
    /// <remarks>
    /// The master view goes down and sets itself, and the sub views come up and register themselves..
    /// </remarks>
    public interface ISubviewNavigationService
    {
        /// <summary>
        /// Sets the master view, which is the view that contains the subviews.
        /// </summary>
        /// <param name="view">The master view.</param>
        void SetMasterView(IMasterView view);

        /// <summary>
        /// Adds a subview to the current collection of subviews.
        /// </summary>
        /// <param name="name">The diagnostic name of the view.</param>
        /// <param name="view">The subview that will be added.</param>
        void AddView(string name, object view);

        /// <summary>
        /// Transitions to a view via a diagnostic string name.
        /// </summary>
        /// <param name="name">The diagnostic name of the view.</param>
        void TransitionToView(string name);
    }
}
