/*
 * Loads a limit by id when navigated to and exposes the list built from it through LossValues for
 * binding. A limit the repository cannot find yields an empty list, never null.
 */
using GalaSoft.MvvmLight;
using Gemini.Models;
using Gemini.Repository;
using System.Collections.Generic;

namespace Gemini.ViewModels
{
	public class LimitDetailsLossTypeViewModel : ViewModelBase
	{
		private string _limitId;
		private readonly ILimitRepository _limitRepository;
		private Limit _limit;

		public LimitDetailsLossTypeViewModel(ILimitRepository limitRepository)
		{
			_limitRepository = limitRepository;
		}

		protected Limit Limit
		{
			get => _limit;
			private set
			{
				if (Equals(_limit, value)) return;

				_limit = value;
				RaisePropertyChanged(() => Limit);
			}
		}

		public List<Limit> LossValues
		{
			get => _lossValues;
			set
			{
				if (Equals(_lossValues, value)) return;

				_lossValues = value;
				RaisePropertyChanged(() => LossValues);
			}
		}

		/// <summary>
		/// Must run before LossValues holds anything; each call replaces the list, so the view
		/// always shows the latest limit.
		/// </summary>
		public void NavigatedTo(string limitId)
		{
			_limitId = limitId;
			Limit = _limitRepository.Get(_limitId);

			if(Limit != null)
				LossValues = Limit.ToListFromDictionary();
			else
				LossValues = new List<Limit>();
		}

		List<Limit> _lossValues;
	}
}
