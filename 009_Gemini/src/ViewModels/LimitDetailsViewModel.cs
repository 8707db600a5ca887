/*
 * Loads one limit from the repository by id and copies its fields into string and bool properties
 * for a details view to bind. NavigatedTo is the only method that fills them. Each setter skips
 * the change notification when the value is unchanged, comparing strings under the current
 * culture.
 */
using System;
using GalaSoft.MvvmLight;
using Gemini.Models;
using Gemini.Repository;

namespace Gemini.ViewModels
{
    public class LimitDetailsViewModel : ViewModelBase
    {
        private readonly ILimitRepository _limitRepository;
        /// <summary>
        /// Holds the model so derived classes can read it; only this class can assign it.
        /// </summary>
        private Limit _limit;
        private string _limitId;
        private string _fiberType;
        private bool _isCustomTestLimit;
        private string _limitName;
        private string _lossThresholdType;
        private string _maxLength;
        private string _title;

        protected Limit Limit
        {
            get => _limit;
            private set
            {
                if (Equals(_limit, value))
                    return;

                _limit = value;
                RaisePropertyChanged(() => Limit);
            }
        }

        public string FiberType
        {
            get => _fiberType;
            set
            {
                if (string.Equals(_fiberType, value, StringComparison.CurrentCulture))
                    return;

                _fiberType = value;
                RaisePropertyChanged(() => FiberType);
            }
        }

        public bool IsCustomTestLimit
        {
            get => _isCustomTestLimit;
            set
            {
                if (_isCustomTestLimit == value)
                    return;

                _isCustomTestLimit = value;
                RaisePropertyChanged(() => IsCustomTestLimit);
            }
        }

        public string LimitName
        {
            get => _limitName;
            set
            {
                if (string.Equals(_limitName, value, StringComparison.CurrentCulture))
                    return;

                _limitName = value;
                RaisePropertyChanged(() => LimitName);
            }
        }

        public string LossThresholdType
        {
            get => _lossThresholdType;
            set
            {
                if (string.Equals(_lossThresholdType, value, StringComparison.CurrentCulture))
                    return;

                _lossThresholdType = value;
                RaisePropertyChanged(() => LossThresholdType);
            }
        }

        public string MaxLength
        {
            get => _maxLength;
            set
            {
                if (string.Equals(_maxLength, value, StringComparison.CurrentCulture))
                    return;

                _maxLength = value;
                RaisePropertyChanged(() => MaxLength);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.CurrentCulture))
                    return;

                _title = value;

                RaisePropertyChanged(() => Title);
            }
        }

        public LimitDetailsViewModel(ILimitRepository limitRepository)
        {
            _limitRepository = limitRepository;
        }

        public void NavigatedTo(string limitId)
        {
            _limitId = limitId;

            // The repository's result is stored before the null check. A missing id can therefore
            // leave Limit null while the display properties keep whatever an earlier call put
            // there.
            Limit = _limitRepository.Get(_limitId);

            if (Limit != null)
            {
                LimitName = Limit.Name;
                // The name feeds both the editable name and the screen title.
                Title = Limit.Name;
                // A missing value becomes the type's default before formatting. For a numeric
                // type, an absent max length therefore shows as "0" rather than an empty string.
                MaxLength = Limit.MaxLength.GetValueOrDefault().ToString();

                // Each link of FiberType.Mode.Text is checked in turn, so a missing fiber type,
                // mode or text gives an empty string instead of throwing.
                FiberType = Limit.FiberType != null && Limit.FiberType.Mode != null &&
                            !string.IsNullOrEmpty(Limit.FiberType.Mode.Text)
                    ? Limit.FiberType.Mode.Text
                    : string.Empty;

                // This is copied as is, without the empty-string fallback used for FiberType, so
                // it may be null.
                LossThresholdType = Limit.LossThresholdType;

                IsCustomTestLimit = Limit.IsCustomTestLimit;
            }
         }
   }

}
