/*
 * Fragment pager adapters for referencing cards, fed by a list of per-engine OltsReferenceData.
 * The base class holds the data, the page count and the list of fragments. Setting
 * EngineReferenceData recomputes the page count as one page per entry with a minimum of one,
 * except in the MPO subclass, which computes its own count in Init. GetItemPosition returns
 * PositionNone, so NotifyDataSetChanged after UpdateEngineReferenceData rebuilds every page. The
 * MPO adapter shows one engine's loss data split into pages of four entries, while the plain
 * adapter shows one card per data entry.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Gemini.Activities;
using Gemini.Fragments;
using Gemini.Olts;
using Gemini.Models.Constants;
using Gemini.Shared;
using LANLADOR.Foundation.Common;
using Java.Lang;

namespace Gemini.Adapters.Referencing
{
	public abstract class CustomReferencingCardPagingAdapter : FragmentStatePagerAdapter
	{

		/// <summary>
		/// Returned as Count by both subclasses.
		/// </summary>
		protected int NumberOfItems;
		private List<OltsReferenceData> engineReferenceData;

		public List<Fragment> Fragments { get; protected set; }

		protected CustomReferencingCardPagingAdapter(FragmentManager manager):base(manager)
		{
		}

		protected ReferencingActivity Context { get; set; }


		public List<OltsReferenceData> EngineReferenceData
		{
			get { return engineReferenceData; }
			set
			{
				engineReferenceData = value;
				var fibercount = engineReferenceData.Count;
				// For the MPO adapter the count set in Init stays in place, including after
				// UpdateEngineReferenceData.
				if (!(this is MPOReferencingCardPagingAdapter))
				{
					// e.g. 3 entries give 3 pages, and 0 entries give 1 page, so the pager always
					// shows at least one card.
					NumberOfItems = fibercount > 0 ? fibercount : 1;
				}
			}
		}

		public void UpdateEngineReferenceData(List<OltsReferenceData> data)
		{
			EngineReferenceData = data;
			NotifyDataSetChanged();
		}

		public override int GetItemPosition(Object objectValue)
		{
			// Marks every existing page as changed, so the pager drops it and calls GetItem again.
			return PositionNone;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Drops the fragment references when the adapter is disposed.
				Fragments = null;
			}
			base.Dispose(disposing);
		}
	}

	internal class MPOReferencingCardPagingAdapter : CustomReferencingCardPagingAdapter
	{

		/// <summary>
		/// Stays 0 when the two-argument constructor is used.
		/// </summary>
		private int _engine;

		public MPOReferencingCardPagingAdapter(FragmentManager manager, ReferencingActivity context) : base(manager)
		{
			// With an empty list Init finds no engine entry, so the pager shows one page.
			EngineReferenceData = new List<OltsReferenceData>();
			Init(context, _engine);
		}

		public MPOReferencingCardPagingAdapter(int engine, FragmentManager manager, ReferencingActivity context, List<OltsReferenceData> engineReferenceData) : base(manager)
		{
			EngineReferenceData = engineReferenceData;
			_engine = engine;
			Init(context, _engine);

		}

		private void Init(ReferencingActivity context, int engine)
		{
			Context = context;
			Fragments = new List<Fragment>();
			// The page count is the number of fibers for the engine's polarity. When no entry
			// matches the engine, one page is shown, as in the base class.
			var engineData = EngineReferenceData.Find(x => x.EngineIndex == engine);
			NumberOfItems = engineData == null ? 1 :
				MpoHelperUtility.GetFibersForPolarity(
					MpoPolarity.ForId(engineData.Polarity)
						.FoundationPolarity, 999);
			// Builds every page up front so GetItem normally returns a stored fragment.
			InitFragmentViews();
		}


		public override int Count => NumberOfItems;

		public override Fragment GetItem(int position)
		{
			// ElementAtOrDefault gives null past the end of the list, which triggers lazy
			// creation.
			var f = Fragments.ElementAtOrDefault(position);
			if(f == null)
			{
				Logger.GetLogger().Log("MPOReferencingCardPagingAdapter.GetItem() Fragment Item not found at position {0}. Creating one", position);
				f = CreateViews(position);
				// Stored at its position so later calls for that page reuse it.
				Fragments.Insert(position, f);
			}

			return f;
		}

		private void InitFragmentViews()
		{
			for(var i = 0; i < NumberOfItems; i++)
			{
				var f = CreateViews(i);
				Fragments.Add(f);
			}

		}

		private Fragment CreateViews(int position)
		{
			var exists = EngineReferenceData.Find(x => x.EngineIndex == _engine);

			// When no entry matches _engine, the card gets an empty OltsReferenceData.
			var result = new OltsReferenceData();
			if (exists != null)
			{
				var loss = new Dictionary<string, PowerTestData>();
				// Page n takes Loss entries 4n to 4n+3 in Loss's enumeration order, e.g. page 2
				// takes entries 8 to 11; ElementAt throws if Loss has fewer entries.
				for (var i = (position*4); i < (position + 1)*4; i++)
				{
					loss.Add(exists.Loss.ElementAt(i).Key, exists.Loss.ElementAt(i).Value);
				}

				result.EngineIndex = exists.EngineIndex;
				result.Length = exists.Length;
				result.Loss = loss;
				result.OltsSerialNumber = exists.OltsSerialNumber;
				result.ReferencingMethod = exists.ReferencingMethod;
			}

			// The page position is passed to the card along with its slice of data.
			return new ReferencingEngineCardFragment(Context, result, position);
		}


	}

	internal class ReferencingCardPagerAdapter : CustomReferencingCardPagingAdapter
	{

		public ReferencingCardPagerAdapter(FragmentManager manager, ReferencingActivity context) : base(manager)
		{
			Context = context;
			EngineReferenceData = new List<OltsReferenceData>();
			Fragments = new List<Fragment>();
			// One page until data arrives through UpdateEngineReferenceData, which recounts pages
			// from the entries.
			NumberOfItems = 1;
		}

		public override int Count => NumberOfItems;

		public override Fragment GetItem(int position)
		{
			// Indexes the data by page. A page without an entry shows an empty card.
			var f = new ReferencingEngineCardFragment(Context, EngineReferenceData.ElementAtOrDefault(position) ?? new OltsReferenceData(), 0);
			// Every fragment created here is kept, and the list is not trimmed when the pager
			// replaces pages.
			Fragments.Add(f);
			return f;
		}

		/// <summary>
		/// Reaches the fragments GetItem has made so far.
		/// </summary>
		public void DisableReferencingButton(bool disable)
		{
			foreach(var item in Fragments)
			{
				if(item is ReferencingEngineCardFragment refItem)
				{
					refItem.DisableReferencingButton(disable);
				}
			}
		}
	}
}
