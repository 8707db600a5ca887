/*
 * Keeps the home menu as an observable list of titled sections, each with its own observable list
 * of menu items, and notifies bound views when the list, separator visibility or separator color
 * is replaced. Items and sections are found by section title or by position. Adding an item under
 * an unknown title first creates that section. Each section's Index is meant to match its
 * position: AddSection sets it from the current count, and every section removal renumbers all
 * sections.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.ViewModels.Types;
using GalaSoft.MvvmLight;
using Xamarin.Forms;
using MenuItem = LANLADOR.AppShell.DAL.DataStorage.MenuItem;

namespace LANLADOR.AppShell.ViewModels
{
	public class HomeComponentViewModel : ViewModelBase, IHomeComponentViewModel
	{
		private bool _isSeparatorVisible;
		private Color _separatorColor;
		/// <summary>
		/// Starts empty rather than null, so AddSection and the lookups work before any list is
		/// assigned.
		/// </summary>
		private ObservableCollection<SectionComponent> _sections = new ObservableCollection<SectionComponent>();

		public HomeComponentViewModel() { }

		public ObservableCollection<SectionComponent> Sections
		{
			get => _sections;
			set
			{
				if (Equals(_sections, value))
					return;
				_sections = value;
				RaisePropertyChanged(nameof(Sections));
				RaisePropertyChanged(() => Sections);
			}
		}

		public bool IsSeparatorVisible
		{
			get => _isSeparatorVisible;
			set
			{
				if (_isSeparatorVisible == value)
					return;
				_isSeparatorVisible = value;
				RaisePropertyChanged(nameof(IsSeparatorVisible));
				RaisePropertyChanged(() => IsSeparatorVisible);
			}
		}

		public Color SeparatorColor
		{
			get => _separatorColor;
			set
			{
				if (_separatorColor == value)
					return;
				_separatorColor = value;
				RaisePropertyChanged(nameof(SeparatorColor));
				RaisePropertyChanged(() => SeparatorColor);
			}
		}

		/// <summary>
		/// Looks the section up by title. If none matches, it appends a new section whose
		/// automation id and title are both the given title, then looks it up again so the item
		/// lands in that new section.
		/// </summary>
		public void AddItem(string sectionTitle, MenuItem item)
		{
			var section = GetSection(sectionTitle);

			if (section == null)
			{
				AddSection(sectionTitle, sectionTitle, new ObservableCollection<MenuItem>());

				section = GetSection(sectionTitle);
			}

			section?.Items?.Add(item);
		}

		/// <summary>
		/// GetSection(int) uses ElementAt, so an index outside the list throws instead of being
		/// skipped.
		/// </summary>
		public void AddItem(int index, MenuItem item)
		{
			var section = GetSection(index);
			section?.Items?.Add(item);
		}

		public void RemoveItem(string sectionTitle, string title)
		{
			var section = GetSection(sectionTitle);
			var item = section?.Items?.Where(i => i.Name == title).FirstOrDefault();
			section?.Items?.Remove(item);
		}

		public void RemoveItem(string sectionTitle, int index)
		{
			var section = GetSection(sectionTitle);
			section?.Items?.RemoveAt(index);
		}

		public void RemoveItem(int sectionIndex, string title)
		{
			var section = GetSection(sectionIndex);
			var item = section?.Items?.Where(i => i.Name == title).FirstOrDefault();
			section?.Items?.Remove(item);
		}

		public void RemoveItem(int sectionIndex, int index)
		{
			SectionComponent section = GetSection(sectionIndex);
			section?.Items?.RemoveAt(index);
		}

		/// <summary>
		/// Index is the count before the append, which is the new section's position: with two
		/// sections present, the third gets Index 2.
		/// </summary>
		public void AddSection(string automationId, string title, ObservableCollection<MenuItem> items)
		{
			Sections.Add(new SectionComponent
				{AutomationId = automationId, Title = title, Index = Sections.Count, Items = items});
		}

		public SectionComponent GetSection(string title)
		{
			return Sections?.Where(s => s.Title == title).FirstOrDefault();
		}

		public SectionComponent GetSection(int index)
		{
			return Sections?.ElementAt(index);
		}

		/// <summary>
		/// Returns the stored Index of the first section with that title, or -1 when the list is
		/// null, empty or has no match.
		/// </summary>
		public int GetSectionIndex(string title)
		{
			if (Sections == null || Sections.Count == 0)
				return -1;

			return Sections.Where(s => s.Title == title).FirstOrDefault()?.Index ?? -1;
		}

		public void RemoveSection(string title)
		{
			var section = Sections?.Where(s => s.Title == title).FirstOrDefault();
			Sections?.Remove(section);
			ReassignSectionIndex();

		}

		public void RemoveSection(int index)
		{
			Sections?.RemoveAt(index);
			ReassignSectionIndex();
		}

		/// <summary>
		/// Renumbers from zero after a removal. For sections A, B and C with B removed, C's Index
		/// goes from 2 to 1, which keeps GetSectionIndex in step with positions.
		/// </summary>
		private void ReassignSectionIndex()
		{
			for (int i = 0; i < Sections?.Count; i++)
				Sections[i].Index = i;
		}
	}
}
