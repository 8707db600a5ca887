/*
 * Describes one layout entry: view type, view model, tag, automation id, section index and header
 * flag.
 */
using System;

namespace LANLADOR.Components.UI.AppShell.Layouts.Models
{
	public class Component
	{
		/// <summary>
		/// Starts at -1 until a caller assigns a section.
		/// </summary>
		public int SectionIndex = -1;
		public string Tag;
		public Type ViewType;
		public Object ViewModel;
		public bool IsSectionHeader = false;
		public String AutomationId;

		public Component() { }
	}

}
