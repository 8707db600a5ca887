/*
 * Loads one Limit by id when the page is navigated to, and exposes it with a list form of its
 * values for binding.
 */
using GalaSoft.MvvmLight;
using Gemini.Models;
using Gemini.Repository;
using System.Collections.Generic;

namespace Gemini.ViewModels
{
    public class LimitDetailsOrlLossViewModel : ViewModelBase
    {
        private readonly ILimitRepository _limitRepository;

        private List<Limit> _lossValues;
        public List<Limit> LossValues
        {
            get { return _lossValues; }
            set
            {
                if (Equals(_lossValues, value))
                {
                    return;
                }

                _lossValues = value;
                RaisePropertyChanged(() => LossValues);
            }
        }

        private Limit _limit;
        public Limit Limit
        {
            get { return _limit; }
            set
            {
                if (Equals(_limit, value))
                {
                    return;
                }

                _limit = value;
                RaisePropertyChanged(() => Limit);
            }
        }

        public LimitDetailsOrlLossViewModel(ILimitRepository limitRepository)
        {
            _limitRepository = limitRepository;
        }

        /// <summary>
        /// Limit is assigned first because LossValues is derived from it. When the repository
        /// returns null, Limit becomes null and LossValues becomes an empty list, so the binding
        /// still gets a list. Both setters skip notification when the new value equals the old one.
        /// </summary>
        public void NavigatedTo(string limitId)
        {
            Limit = _limitRepository.Get(limitId);
            LossValues = Limit != null ? Limit.ToListFromDictionary() : new List<Limit>();
        }
    }
}
