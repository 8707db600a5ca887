/*
 * Turns one InstallerPackage into the bindable values that draw its row in the installer list:
 * name, version, icon, a description that can be collapsed, the action button, the progress bar
 * and the status line. The constructor copies the package's static fields once and then calls
 * UpdateProgress. UpdateProgress can be called again whenever the package's InstallProgress
 * changes, and it recomputes the button, progress and status values from that progress and from
 * the computed Installing and HasError flags. ToggleDescription switches the row between the brief
 * and full text. Every property raises PropertyChanged so Xamarin.Forms bindings can refresh.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using LANLADOR.AppShell.Services;
using ServicesInterfaces = LANLADOR.AppShell.Services.Interfaces;
using System.Linq;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// The constructor fills the row once. After that, only ToggleDescription, UpdateProgress and
    /// the Package setter change what the row shows.
    /// </summary>
    public class InstallerListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Read only by UpdateProgress, which asks it whether the package can be launched so it can
        /// decide whether the Open button stays visible.
        /// </summary>
        private IAppLauncherService _launcherService;

        /// <summary>
        /// Maximum length of the collapsed description, and also the length that short descriptions
        /// are padded up to with spaces.
        /// </summary>
        private static int MAX_BRIEF_DESCRIPTION = 250;
        // default icon for new packages with no icon
        private static readonly string DefaultIcon = "aflpackage";

        /// <summary>
        /// Raised both by the guarded setters and by the unconditional re-raises at the end of
        /// ToggleDescription and UpdateProgress.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Getters and Setters

        private InstallerPackage _package;

        /// <summary>
        /// Installing and HasError have no setters of their own because both are computed from
        /// Package. Assigning a new package therefore also raises change events for those two
        /// names.
        /// </summary>
        public InstallerPackage Package
        {
            get { return _package; }
            set
            {
                // Uses object equality, so assigning the same instance again raises nothing.
                if (Equals(_package, value)) return;
                _package = value;
                // update other properties that depend on package
                OnPropertyChanged(PropertyChangedEventArgsCache.Installing);
                OnPropertyChanged(PropertyChangedEventArgsCache.HasError);
                OnPropertyChanged(PropertyChangedEventArgsCache.Package);
            }
        }

        private string _name;

        /// <summary>
        /// Every setter below follows the same pattern. Strings are compared ordinally and other
        /// values with ==, and the event is raised only when the stored value actually changes.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.Name);
            }
        }

        private bool _showFullDescription;

        /// <summary>
        /// Starts false in the constructor and is flipped only by ToggleDescription.
        /// </summary>
        public bool ShowFullDescription
        {
            get { return _showFullDescription; }
            set
            {
                if (_showFullDescription == value) return;
                _showFullDescription = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ShowFullDescription);
            }
        }

        private Color _backgroundColor;

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                if (_backgroundColor == value) return;
                _backgroundColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.BackgroundColor);
            }
        }

        private string _fullDescription;
        public string FullDescription
        {
            get { return _fullDescription; }
            set
            {
                if (string.Equals(_fullDescription, value, StringComparison.Ordinal)) return;
                _fullDescription = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.FullDescription);
            }
        }

        private string _briefDescription;
        /// <summary>
        /// Holds FullDescription cut to MAX_BRIEF_DESCRIPTION characters, including the trailing
        /// "...".
        /// </summary>
        public string BriefDescription
        {
            get { return _briefDescription; }
            set
            {
                if (string.Equals(_briefDescription, value, StringComparison.Ordinal)) return;
                _briefDescription = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.BriefDescription);
            }
        }

        private string _descriptionStatus;
        public string DescriptionStatus
        {
            get { return _descriptionStatus; }
            set
            {
                if (string.Equals(_descriptionStatus, value, StringComparison.Ordinal)) return;
                _descriptionStatus = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.DescriptionStatus);
            }
        }

        private string _description;
        /// <summary>
        /// The text that is actually shown. It is always either FullDescription or
        /// BriefDescription, depending on ShowFullDescription.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.Description);
            }
        }

        private string _version;

        public string Version
        {
            get { return _version; }
            set
            {
                if (string.Equals(_version, value, StringComparison.Ordinal)) return;
                _version = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.Version);
            }
        }

        private string _buttonText;
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                if (string.Equals(_buttonText, value, StringComparison.Ordinal)) return;
                _buttonText = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ButtonText);
            }
        }

        private bool _buttonEnabled;
        public bool ButtonEnabled
        {
            get { return _buttonEnabled; }
            set
            {
                if (_buttonEnabled == value) return;
                _buttonEnabled = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ButtonEnabled);
            }
        }

        private Color _buttonColor;
        public Color ButtonColor
        {
            get { return _buttonColor; }
            set
            {
                if (_buttonColor == value) return;
                _buttonColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ButtonColor);
            }
        }

        private bool _buttonVisible;
        public bool ButtonVisible
        {
            get { return _buttonVisible; }
            set
            {
                if (_buttonVisible == value) return;
                _buttonVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ButtonVisible);
            }
        }

        private float _progress;
        /// <summary>
        /// A fraction, not a percentage: UpdateProgress divides the package's progress value by
        /// 100, so 45 becomes 0.45.
        /// </summary>
        public float Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value) return;
                _progress = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.Progress);
            }
        }

        private bool _progressVisible;
        public bool ProgressVisible
        {
            get { return _progressVisible; }
            set
            {
                if (_progressVisible == value) return;
                _progressVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ProgressVisible);
            }
        }

        private Color _progressColor;
        public Color ProgressColor
        {
            get { return _progressColor; }
            set
            {
                if (_progressColor == value) return;
                _progressColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ProgressColor);
            }
        }

        private string _statusText;
        public string StatusText
        {
            get { return _statusText; }
            set
            {
                if (string.Equals(_statusText, value, StringComparison.Ordinal)) return;
                _statusText = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusText);
            }
        }

        private bool _statusVisible;
        public bool StatusVisible
        {
            get { return _statusVisible; }
            set
            {
                if (_statusVisible == value) return;
                _statusVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusVisible);
            }
        }

        private Color _statusColor;
        public Color StatusColor
        {
            get { return _statusColor; }
            set
            {
                if (_statusColor == value) return;
                _statusColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusColor);
            }
        }

        private ImageSource _icon;
        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                if (Equals(_icon, value)) return;
                _icon = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.Icon);
            }
        }

        private bool _indeterminateProgress;

        /// <summary>
        /// True while a spinner should replace the progress bar. UpdateProgress uses it to hide
        /// ProgressVisible.
        /// </summary>
        public bool IndeterminateProgress
        {
            get { return _indeterminateProgress; }
            set
            {
                if (_indeterminateProgress == value) return;
                _indeterminateProgress = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.IndeterminateProgress);
            }
        }

        private Color _activityIndicatorColor;

        public Color ActivityIndicatorColor
        {
            get { return _activityIndicatorColor; }
            set
            {
                if (_activityIndicatorColor == value) return;
                _activityIndicatorColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ActivityIndicatorColor);
            }
        }

        #endregion


        /// <summary>
        /// The logger argument is not stored. With a null package only the launcher and Package are
        /// set, every display property keeps its default, and UpdateProgress is not called.
        /// </summary>
        public InstallerListItem(
            InstallerPackage package, 
            IAppLauncherService appLauncher,
            ServicesInterfaces.ILogger logger)
        {
            _launcherService = appLauncher;

            // Set before anything else because UpdateProgress, called at the end, reads Package.
            Package = package;

            if (package != null)
            {
                Name = package.DisplayName;
                var fullDescription = "";
                // Bundles are described by BundledDescription. Every other package type uses
                // Description.
                if (package.Type == PackageType.BUNDLE)
                {
                    fullDescription = package.BundledDescription;
                }
                else
                {
                    fullDescription = package.Description;
                }

                // Adding padding of spaces to ensure line of text is long enough for the collapse/expand text
                if (fullDescription.Length < MAX_BRIEF_DESCRIPTION)
                {
                    string padding = "";
                    // Builds one space for each character missing from the chosen text and appends
                    // them to package.Description, which changes the shared package object itself.
                    // For a plain package with a 100-character description this adds 150 spaces,
                    // giving 250 characters.
                    for (int i = fullDescription.Length; i < MAX_BRIEF_DESCRIPTION; ++i)
                        padding += " ";

                    package.Description = package.Description + padding;
                }
                
                // Read again so that the stored text includes any padding just added to
                // package.Description.
                if (package.Type == PackageType.BUNDLE)
                {
                    fullDescription = package.BundledDescription;
                }
                else
                {
                    fullDescription = package.Description;
                }

                ShowFullDescription = false;
                FullDescription = fullDescription;
                // Text longer than the limit is cut to 247 characters and given "...", so a
                // 300-character text becomes exactly 250. Text at the limit or shorter is used
                // whole.
                BriefDescription =
                    FullDescription.Length > MAX_BRIEF_DESCRIPTION
                        ? string.Format("{0}{1}", FullDescription.Substring(0, MAX_BRIEF_DESCRIPTION - 3), @"...")
                        : FullDescription;

                // No tap hint is shown unless the text is longer than the limit. A padded
                // 250-character text is not longer, so it gets an empty status.
                DescriptionStatus =
                    FullDescription.Length <= MAX_BRIEF_DESCRIPTION ? "" : 
                        ShowFullDescription ? "(Tap to Collapse)" : "(Tap to Expand)";

                // ShowFullDescription was just set to false, so this starts with the brief text.
                Description = ShowFullDescription ? FullDescription : BriefDescription;
                BackgroundColor = Color.White;

                // Version stays null when the package has no version. Otherwise "1.2" is shown as
                // "v1.2".
                if (!string.IsNullOrEmpty(package.Version))
                {
                    Version = "v" + package.Version;
                }
                if (package.IconURL != null)
                {
                    // new Uri needs an absolute, well-formed URL string; a malformed one makes the
                    // constructor throw.
                    Icon = ImageSource.FromUri(new Uri(package.IconURL));
                }
                else
                {
                    // Packages without an IconURL fall back to the bundled DefaultIcon file.
                    Icon = ImageSource.FromFile(DefaultIcon);
                }

                // Fills the button, progress and status fields for the package's current install
                // state.
                UpdateProgress();
            }
        }

        /// <summary>
        /// Called when the row is tapped. It flips between brief and full text and updates the hint
        /// to match.
        /// </summary>
        public void ToggleDescription()
        {
            ShowFullDescription = !ShowFullDescription;

            DescriptionStatus = FullDescription.Length <= MAX_BRIEF_DESCRIPTION ? "" :
                        ShowFullDescription ? "(Tap to Collapse)" : "(Tap to Expand)";

            Description = ShowFullDescription ? FullDescription : BriefDescription;

            // Raised again without condition, even when a setter skipped its own event because the
            // value was unchanged, for example when the brief and full text are equal.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DescriptionStatus)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));
        }

        /// <summary>
        /// Expects Package to be non-null, since Package.InstallProgress is read without a check.
        /// The constructor calls it only when a package was given.
        /// </summary>
        public void UpdateProgress()
        {
            InstallerProgress progress = null;
            progress = Package.InstallProgress;

            StatusColor = Color.Default;
            // The button is disabled for as long as an install is running.
            ButtonEnabled = !Installing;

            // The first matching case wins: an installed package shows "Open", then "Installing",
            // then "Install" for a new package, and "Update" for everything else.
            ButtonText = Package.Installed ? "Open" : Installing ? "Installing" : Package.New ? "Install" : "Update";
            ButtonColor = Color.FromRgb(0, 66, 130);
            ButtonVisible = true;

            // Don't show open button if removed from all devices
            if ((Package.Installed && Package.Type != PackageType.LOCAL) ||
                (Package.Installed && !_launcherService.CanLaunch(Package.Name)))
                ButtonVisible = false;

            // Colors are reset on every call, so each call repaints the row from scratch.
            ProgressColor = Color.Green;
            ActivityIndicatorColor = Views.XamarinForms.Styles.ColorResources.StrongBlueColor;

            // A package with no InstallProgress gets no bar and no status. The else branch clears
            // them.
            if (progress != null)
            {
                Progress = progress.Progress / 100.0f;
                // Shown only while installing. The line after the spinner check can hide it again.
                ProgressVisible = Installing;
                // A null message counts as empty, and empty text hides the status line.
                StatusText = progress.Message ?? "";
                StatusVisible = StatusText != "";
                // Red on error, green once the status is DONE, and the default color otherwise.
                StatusColor = HasError ? Color.Red : (progress.Status == InstallerStatusType.DONE ? Color.Green : Color.Default);

                // The spinner is used for the five listed phases, but only when there is a status
                // message to go with it. For example, DOWNLOADING with the message "Fetching"
                // shows a spinner, while DOWNLOADING with no message shows neither the spinner nor
                // the text.
                IndeterminateProgress = 
                    (progress.Status == InstallerStatusType.DOWNLOADING ||
                    progress.Status == InstallerStatusType.PUSHING ||
                    progress.Status == InstallerStatusType.FORMATTING ||
                    progress.Status == InstallerStatusType.VERIFYING ||
                    progress.Status == InstallerStatusType.STARTING) && 
                        StatusVisible;

                // The bar and the spinner never show together. When the spinner is on, the bar is
                // hidden.
                ProgressVisible &= !IndeterminateProgress;
            }
            else
            {
                // Clears any state left from an earlier call, so a package whose progress was
                // removed shows no bar or text.
                Progress = 0;
                ProgressVisible = false;
                StatusVisible = false;
                StatusText = "";
            }

            // Raises these names again without condition so bindings refresh even where a setter
            // found no change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IndeterminateProgress)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonEnabled)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusColor)));
        }

        /// <summary>
        /// The Package.Installing flag wins. Otherwise any status other than NONE, DONE
        /// or ERROR counts, so an error ends the installing state and re-enables the button.
        /// </summary>
        public bool Installing
        {
            get
            {
                if (Package == null)
                    return false;
                if (Package.Installing)
                    return true;
                if (Package.InstallProgress == null)
                    return false;
                return Package.InstallProgress.Status != InstallerStatusType.NONE &&
                        Package.InstallProgress.Status != InstallerStatusType.DONE &&
                        !this.HasError;
            }
        }

        /// <summary>
        /// True only when the package has an InstallProgress whose status is ERROR. Installing and
        /// UpdateProgress both read it.
        /// </summary>
        bool HasError
        {
            get
            {
                if (Package == null)
                    return false;
                if (Package.InstallProgress == null)
                    return false;
                return Package.InstallProgress.Status == InstallerStatusType.ERROR;
            }
        }

        /// <summary>
        /// Copies the handler into a local first, so it cannot become null between the check and
        /// the call if the last subscriber leaves at that moment.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
