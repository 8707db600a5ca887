/*
 * Loads one limit by id when the screen is navigated to and exposes its connector, splice and
 * test-cord losses as strings, plus a list built from the limit, for data binding. NavigatedTo is
 * the only place that fills these properties, so they stay null until it runs. Every setter
 * ignores a value equal to the current one and otherwise raises a change notification for its own
 * property.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Gemini.Models;
using Gemini.Repository;

namespace Gemini.ViewModels
{
    public class LimitDetailsFiberLossViewModel : ViewModelBase
    {
        private string _limitId;
        private readonly ILimitRepository _limitRepository;
        private Limit _limit;

        /// <summary>
        /// Set only by NavigatedTo; Equals means assigning the same instance again raises no
        /// notification.
        /// </summary>
        protected Limit Limit
        {
            get => _limit;
            private set
            {
                if (Equals(_limit, value)) return;

                _limit = value;
                RaisePropertyChanged(()=>Limit);
            }
        }
        /// <summary>
        /// Holds text rather than a number so the view can bind it directly; string.Equals compares
        /// the text, so setting the same text twice raises one notification.
        /// </summary>
        public string LossPerConnector
        {
            get => _lossPerConnector;
            set
            {
                if (string.Equals(_lossPerConnector, value)) return;

                _lossPerConnector = value;
                RaisePropertyChanged(()=>LossPerConnector);
            }
        }
        public string LossPerSplices
        {
            get => _lossPerSplices;
            set
            {
                if (string.Equals(_lossPerSplices, value)) return;

                _lossPerSplices = value;
                RaisePropertyChanged(()=>LossPerSplices);
            }
        }
        public string LossPerTestCordToFUT
        {
            get => _lossPerTestCordToFut;
            set
            {
                if (string.Equals(_lossPerTestCordToFut, value)) return;

                _lossPerTestCordToFut = value;
                RaisePropertyChanged(()=>LossPerTestCordToFUT);
            }
        }

        /// <summary>
        /// List&lt;T&gt; does not override Equals, so this check compares references: a new list
        /// with identical contents still raises a notification.
        /// </summary>
        public List<Limit> LossValues
        {
            get => _lossValues;
            set
            {
                if (Equals(_lossValues, value)) return;

                _lossValues = value;
                RaisePropertyChanged(()=>LossValues);
            }
        }

        public LimitDetailsFiberLossViewModel(ILimitRepository repository)
        {
            _limitRepository = repository;
        }

        /// <summary>
        /// If the repository finds the limit, each loss is the text of its value, and a missing
        /// value shows as the default's text (for a numeric type, "0"); if not, every string is
        /// empty and the list is empty.
        /// </summary>
        public void NavigatedTo(string limitId)
        { 
            _limitId = limitId;
            Limit = _limitRepository.Get(_limitId);

            if (Limit != null)
            {
                LossPerConnector = Limit.LossPerConnector.GetValueOrDefault().ToString();
                LossPerSplices = Limit.LossPerSplice.GetValueOrDefault().ToString();
                LossValues = Limit.ToListFromDictionary();
                LossPerTestCordToFUT = Limit.LossPerTestCordToFUT.GetValueOrDefault().ToString();
            }
            else
            {
                LossPerConnector = string.Empty;
                LossPerSplices = string.Empty;
                LossPerTestCordToFUT = string.Empty;
                // An empty list rather than null, so a bound view sees no rows instead of a null
                // source.
                LossValues = new List<Limit>();
            }
        }

        /// <summary>
        /// Backing fields for the bound properties above, written only through their setters.
        /// </summary>
        string _lossPerConnector;
        string _lossPerSplices;
        string _lossPerTestCordToFut;
        List<Limit> _lossValues;
    }
}
