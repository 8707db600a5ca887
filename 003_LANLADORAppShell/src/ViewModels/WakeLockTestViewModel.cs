/*
 * Test screen view model for wake locks and a simple stopwatch. The constructor requests a lock
 * named "wakeLockTest"; LockSupported is true only if the service returned one, and LockCommand
 * toggles acquire and release on it. TimerCommand starts or stops a device timer that adds half a
 * second to an elapsed counter on every tick and shows it in Time. The timer keeps running only
 * while its callback returns true, which it does as long as TimerRunning is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
	public class WakeLockTestViewModel : BaseViewModel, IWakeLockViewModel
	{
		private readonly IWakeLockService _wakeLockService;
		private readonly IWakeLock _lock;

		/// <summary>
		/// Unlike the other properties, the setter notifies on every assignment, even when the text
		/// is unchanged.
		/// </summary>
		public string Time
		{
			get { return _timeText; }
			set
			{
				_timeText = value;
				OnPropertyChanged(()=>Time);
			}
		}

		public bool LockHeld
		{
			get { return _lockHeld; }
			set
			{
				if (_lockHeld == value)
				{
					return;
				}
				_lockHeld = value;
				OnPropertyChanged(()=>LockHeld);
			}
		}

		public bool LockSupported
		{
			get { return _lockSupported; }
			set
			{
				if (_lockSupported == value)
				{
					return;
				}
				_lockSupported = value;
				OnPropertyChanged(()=>LockSupported);
			}
		}

        public bool TimerRunning
		{
			get { return _timerRunning; }
			set
			{
				if (_timerRunning == value)
				{
					return;
				}
				_timerRunning = value;
				OnPropertyChanged(()=>TimerRunning);
			}
		}
        
        public ICommand LockCommand
		{
			get	{ return lockCommand; }
			set
			{
				if (Equals(lockCommand, value))
				{
					return;
				}
				lockCommand = value;
				OnPropertyChanged(()=>LockCommand);
			}
		}
        
        public ICommand TimerCommand
		{
			get	{ return timerCommand; }
			set
			{
				if (Equals(timerCommand, value))
				{
					return;
				}
				timerCommand = value;
				OnPropertyChanged(()=>TimerCommand);
			}
		}

        public WakeLockTestViewModel(IWakeLockService wakeLockService, ILogger logger, INavigationService navigationService)
            : base(logger, navigationService)
		{
			_wakeLockService = wakeLockService;
			_lock = _wakeLockService.RequestLock("wakeLockTest");
			LockSupported = _lock != null;

			LockCommand = new Command(HandleLockCommand);
			TimerCommand = new Command(HandleTimerCommand);

            _time = 0;
            // For example 0 formats as "0.00 s"; the digit grouping and decimal separator follow
            // the current culture.
            Time = _time.ToString("N2") + " s";
        }

        float _time;
		string _timeText;
		bool _lockHeld;
        bool _timerRunning;
        bool _lockSupported;
		ICommand lockCommand;
        ICommand timerCommand;
        /// <summary>
        /// In milliseconds, used both as the timer period and, divided by 1000, as the seconds
        /// added per tick.
        /// </summary>
        const float INTERVAL = 500.0f;

		void HandleLockCommand()
		{
			// With no lock from the service the command does nothing, leaving LockHeld false.
			if (_lock == null)
			{
				return;
			}
			if (LockHeld)
			{
				_lock.Release();
				LockHeld = false;
			}
			else
			{
				_lock.Acquire(0);
				LockHeld = true;
			}
		}

        void HandleTimerCommand()
        {
            if (TimerRunning)
            {
                // Stopping only clears the flag; the device timer ends when its next tick reads
                // TimerRunning and returns false.
                TimerRunning = false;		     
                return;
            }
            
            _time = 0;
            Time = _time.ToString("N2") + " s";
            TimerRunning = true;
            
            Device.StartTimer(TimeSpan.FromMilliseconds(INTERVAL), OnTimeElaspsed);
        }
		
        bool OnTimeElaspsed()
        {
            // Elapsed time counts ticks rather than reading a clock: after three ticks _time is
            // 1.5 and Time shows "1.50 s".
            _time += INTERVAL/1000;
            Time = _time.ToString("N2") + " s";
            return TimerRunning;
        }

        /// <summary>
        /// Holds a disposable lock named "functionX" for the using block, so it is released on
        /// disposal after the five-second delay.
        /// </summary>
        async Task DisposableLockExample()
		{
			using (_wakeLockService.RequestDisposableLock("functionX"))
			{
				// acquire the lock for 5s
				await Task.Delay(5000);
			}
		}

        ILogger IBaseViewModel.Logger => Logger;

	    INavigationService IBaseViewModel.NavigationService => NavigationService;

	    public Task Uninitialize()
		{
			return Extensions.CompletedTask;
		}

		/// <summary>
		/// Nothing to prepare; returns an already completed task.
		/// </summary>
		public Task Initialize()
		{
			return Extensions.CompletedTask;
		}
    }
}
