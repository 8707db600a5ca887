/*
 * Abstract base view model for a modal progress dialog, holding bindable state that raises a
 * change notification only when a value actually changes: content, OK and cancel commands, the
 * cancel callback, cancel-button visibility and a back-button flag. Subclasses supply the title,
 * message texts, percent display and maximum, and implement showing, cancelling, progress updates
 * and reset. The constructor stores the cancel callback and builds CancelCommand, which runs
 * OnCancel: the callback first, then the subclass Cancel. Subclasses are expected to call
 * HandleDialogRunning before showing, so that a second dialog is refused while _dialogRunning is
 * set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels.Dialogs
{
	/// <summary>
	/// This class implements basic functionality to show modal progress bar dialogs.
	/// Because this class is base, concrete implementations must inherit it on template
	/// method pattern
	/// </summary>
	public abstract class ProgressDialogViewModel : BaseViewModel, IProgressDialogViewModel
	{
		public ProgressDialogViewModel(IThreadHelperService threadHelper, ILogger logger, INavigationService navigationService, Action onCancel = null)
			: base(logger, navigationService)
		{
			_cancelAction = onCancel;
			CancelAction = onCancel;
			_logger = logger;
			_threadHelper = threadHelper;
			// The onCancel argument is stored in the private _cancelAction field and in the
			// CancelAction property, which OnCancel reads.
			Init(onCancel);
		}

		protected ILogger _logger;
		/// <summary>
		/// Read by HandleDialogRunning, where true makes any further show attempt throw; assigning
		/// it is left to subclasses.
		/// </summary>
		protected bool _dialogRunning;
		protected IThreadHelperService _threadHelper;

		private ProgressMeterType ProgressSkin
		{
			get { return _progressSkin; }
			set
			{
				// Equal values return early so bindings are not notified of non-changes.
				if (_progressSkin == value)
				{
					return;
				}
				_progressSkin = value;
				OnPropertyChanged(()=>ProgressSkin);
			}
		}

		public abstract string WindowTitle
		{
			get;
			set;
		}

		public string Content
		{
			get { return _content; }
			set
			{
				if (string.Equals(_content, value))
				{
					return;
				}
				_content = value;
				OnPropertyChanged(()=>Content);
			}
		}

		public abstract string ProgressMessageLeft
		{
			set;
			get;
		}

	    public abstract string ProgressMessageRight
	    {
	        set;
	        get;
	    }

		public abstract string ProgressMessageAbove
		{
			set;
			get;
		}
		public abstract string ProgressMessageBelow
		{
			set;
			get;
		}
		public abstract bool ShowPercentComplete
		{
			set;
			get;
		}

		public abstract int ProgressMax
		{
			set;
			get;
		}

		public ICommand OkCommand
		{
			get	{ return okCommand; }
			set
			{
				if (Equals(okCommand, value))
				{
					return;
				}
				okCommand = value;
				OnPropertyChanged(()=>OkCommand);
			}
		}

		public ICommand CancelCommand
		{
			get	{ return cancelCommand; }
			set
			{
				if (Equals(cancelCommand, value))
				{
					return;
				}
				cancelCommand = value;
				OnPropertyChanged(()=>CancelCommand);
			}
		}

		public Action CancelAction
		{
			get	{ return cancelAction; }
			set
			{
				if (Equals(cancelAction, value))
				{
					return;
				}
				cancelAction = value;
				OnPropertyChanged(()=>CancelAction);
			}
		}

		public bool ShowCancelButton
		{
			get { return _showCancelButton; }
			set
			{
				if (_showCancelButton == value) return;
				_showCancelButton = value;
				OnPropertyChanged(()=>ShowCancelButton);
			}
		}

	    public bool BackButtonEnabled
	    {
	        get { return backButtonEnabled; }
	        set
	        {
	            if (backButtonEnabled == value)
	            {
	                return;
	            }
	            backButtonEnabled = value;
	            OnPropertyChanged(()=>BackButtonEnabled);
	        }
	    }

        /// <summary>
        /// Short overload for a dialog with one message; the longer overload also takes left,
        /// right, above and below texts, a percent flag and a progress maximum.
        /// </summary>
        public abstract Task ShowDialog(string title, string message, bool showCancelButton, Action cancelAction);

		public abstract Task ShowDialog(bool showPercentComplete, string title, string messageLeft, string messageRight, string messageAbove, string messageBelow, bool showCancelButton, Action cancelAction, int progressMax);

		public abstract Task Cancel();

		/// <summary>
		/// Receives an increment, not an absolute value, so callers pass how far progress moved
		/// since the last call.
		/// </summary>
		public abstract void ApplyProgress(int progressIncrement);

		public abstract void Reset();

		#region Private methods

		/// <summary>
		/// Binds CancelCommand to OnCancel; the callback actually run is whatever CancelAction
		/// holds when the command executes, not the argument passed here.
		/// </summary>
		public void Init(Action onCancel)
		{
			CancelCommand = new Command(() =>
			{
				OnCancel();
			});
		}

		/// <summary>
		/// The caller's callback runs before the dialog's own Cancel; the Task from Cancel is not
		/// awaited, so this returns before that work necessarily finishes.
		/// </summary>
		public void OnCancel()
		{
			if (CancelAction != null)
			{
				CancelAction();
			}
			Cancel();
		}

		protected void HandleDialogRunning()
		{
			if (_dialogRunning)
			{
				// Logs a warning first, then throws, so the caller gets an exception rather than a
				// second modal dialog.
				_logger.Warning("App is trying to show 2 modal dialogs at the same time.", GetType(), "ShowDialog");
				throw new Exception("Can't show more than one instance of AppShell ProgressDialog because it is modal. Call Cancel method first.");
			}
		}
        #endregion

        #region Fields
        private ProgressMeterType _progressSkin;
		private string _content;
		private ICommand okCommand;
		private ICommand cancelCommand;
		private Action cancelAction;

		private bool _showCancelButton;
		private Action _cancelAction;
		/// <summary>
		/// The back button starts enabled until a caller sets it otherwise.
		/// </summary>
		private bool backButtonEnabled = true;
        #endregion
    }
}
