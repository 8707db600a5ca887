using Gemini.ViewModels;
using System;

namespace Gemini.Views
{
    /// <summary>
    /// Models stripped down android View, or a base view that rogue applications will implement.
    /// </summary>
    public interface IWeldaNiaViewBase : IDisposable
    {
        /// <summary>
        /// Gets the ui thread delegate.
        /// </summary>
        Action UIThreadDelegate { get; }

        /// <summary>
        /// Back reference to the view model, so view and view model point at each other.
        /// </summary>
        IWeldaNiaViewModelBase ViewModel { get; }
    }

    /// <summary>
    /// View of knowing its underlying implentation, needed for LayoutHelper
    /// currently.
    /// </summary>
    public interface IWeldaNiaViewBase<out T> : IWeldaNiaViewBase
        where T : class
    {
        /// <summary>
        /// Retrieves a reference for the platform specific view (iOS, Android, etc).
        /// Useful when trying to determine all platform specific attributes, etc.
        /// </summary>
        /// <value>The platform specific view.</value>
        T PlatformSpecificView { get; }
    }
}
