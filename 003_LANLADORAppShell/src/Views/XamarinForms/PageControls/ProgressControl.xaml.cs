/*
 * Draws a two-colour progress meter from three bindable integers holding pass, fail and total
 * counts, named as widths. All three start at -1 and share one static change callback, so every
 * change, whether it comes from a binding or a setter, recomputes both bars. The recompute turns
 * the counts into whole percentages of the total. It then queues the bar sizing onto the main
 * thread, where the percentages are scaled to the current main page width.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms; 
using LANLADOR.AppShell.Services.Interfaces;
using CommonServiceLocator;

namespace LANLADOR.AppShell.Views.XamarinForms.PageControls
{
    public partial class ProgressControl : StackLayout
    {
        /// <summary>
        /// Taken from the service locator in the constructor; the setters use it to log an
        /// ArgumentException thrown by SetValue.
        /// </summary>
        public ILogger _logger;
        /// <summary>
        /// Static, so every instance of the control shares this one lock.
        /// </summary>
        private static object lockObj = new object();

        #region "Bindable"
        /// <summary>
        /// The -1 default means no value yet, and while any of the three properties is -1 both bars
        /// stay at zero width.
        /// </summary>
        public static readonly BindableProperty FailWidthProperty = BindableProperty.Create("FailWidth", typeof(int), typeof(ProgressControl),
                                                defaultValue: (int)-1, 
                                                defaultBindingMode: BindingMode.TwoWay,
                                                propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty PassWidthProperty = BindableProperty.Create("PassWidth", typeof(int), typeof(ProgressControl),
                                                defaultValue: (int)-1,
                                                defaultBindingMode: BindingMode.TwoWay,
                                                propertyChanged: OnPropertyChanged);

        public static readonly BindableProperty TotalWidthProperty = BindableProperty.Create("TotalWidth", typeof(int), typeof(ProgressControl),
                                                defaultValue: (int)-1,
                                                defaultBindingMode: BindingMode.TwoWay,
                                                propertyChanged: OnPropertyChanged);
        #endregion
        public ProgressControl()
        {
            InitializeComponent();
            _logger = ServiceLocator.Current.GetInstance<ILogger>(); 
        }

        #region "Properties"
        public int FailWidth
        {
            get
            {
                return (int)GetValue(FailWidthProperty);
            }
            set
            {
                // Returning early on an equal value skips both the store and the change
                // notification.
                if (this.FailWidth == value)
                    return;
                try
                {
                    SetValue(FailWidthProperty, value);
                }
                catch (ArgumentException ae)
                {
                    _logger.Exception("Error setting progress meter fail width", ae);
                }
                // This string overload is the base BindableObject notification, not the static
                // callback below, which Xamarin.Forms invokes from SetValue itself.
                OnPropertyChanged("FailWidth");
            }
        }
        /// <summary>
        /// Runs for all three bindable properties, and ignores the old and new values because the
        /// recompute reads all three current values.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ProgressControl p = (ProgressControl)bindable;
            p.AssigneValuesToProgressBar();
        }

        public int PassWidth
        {
            get
            {
                return (int)GetValue(PassWidthProperty);
            }
            set
            {
                if (this.PassWidth == value)
                    return;
                try
                {
                    SetValue(PassWidthProperty, value);
                }
                catch (ArgumentException ae)
                {
                    _logger.Exception("Error setting progress meter pass width", ae);
                }
                OnPropertyChanged("PassWidth");
            }
        }
        public int TotalWidth
        {
            get
            {
                return (int)GetValue(TotalWidthProperty);
            }
            set
            {
                if (this.TotalWidth == value)
                    return;
                try
                {
                    SetValue(TotalWidthProperty, value);
                }
                catch (ArgumentException ae)
                {
                    _logger.Exception("Error setting progress meter total width", ae);
                }
                OnPropertyChanged("TotalWidth");
            }
        }
        #endregion
        #region "Private"

        private void AssigneValuesToProgressBar()
        {
            int TW = this.TotalWidth;
            int PW = this.PassWidth;
            int FW = this.FailWidth;

            // If any of these are -1 then the data load isn't complete 
            if (PW  == -1 || FW  == -1 || TW  == -1)
            {
                // Both bars are cleared here at once, unlike the ready case, whose sizing is
                // posted to the main thread.
                GreenBar.WidthRequest = 0;
                RedBar.WidthRequest = 0;
                return; // don't show the progress bar until it is ready. 
            }

            // The pass share rounds up and the fail share truncates, so PW 3, FW 1 and TW 8 give
            // 38 and 12.
            int passedPercent = (int)Math.Ceiling((100.0 * PW) / TW);
            int failedPercent = (int)((100.0 * FW) / TW);

            // A pool thread takes the shared lock and posts the width changes to the main thread,
            // since view sizes must be set there.
            Task.Run(()=> {
                lock (lockObj)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        int passCalcWidth = 0;
                        int failCalcWidth = 0;
                        double calcTotalWidth = 0;

                        // The bars are scaled to the main page width, not to this control's own
                        // width.
                        calcTotalWidth = Xamarin.Forms.Application.Current.MainPage.Width;

                        passCalcWidth = (int)Math.Ceiling((calcTotalWidth * (passedPercent / 100.0)));
                        failCalcWidth = (int)Math.Ceiling((calcTotalWidth * (failedPercent / 100.0)));

                        GreenBar.WidthRequest = passCalcWidth;
                        // The red bar's width covers pass plus fail, so on a 400-wide page the
                        // example above gives green 152 and red 200.
                        RedBar.WidthRequest = passCalcWidth + failCalcWidth;

                    });

                }
            });

 
        }


        #endregion
    }
}
