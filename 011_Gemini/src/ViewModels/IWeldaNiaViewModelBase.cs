using Gemini.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Gemini.ViewModels
{
    /// <summary>
    /// Disposable and raises property change notifications; any UI work must go through
    /// RunOnUIThread.
    /// </summary>
    public interface IWeldaNiaViewModelBase : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Provides a means for running a block of code on the UI thread.
        /// </summary>
        /// <param name="uiThreadBoundAction">The code to run on the UI thread.</param>
        void RunOnUIThread(Action uiThreadBoundAction);

        /// <summary>
        /// Provides access to the related View XAML for this ViewModel
        /// </summary>
        /// <value>The view reference.</value>
        IWeldaNiaViewBase View { get; }

        /// <summary>
        /// Views holds every registered view, while View is the main one.
        /// </summary>
        IList<IWeldaNiaViewBase> Views { get; }
    }
}
