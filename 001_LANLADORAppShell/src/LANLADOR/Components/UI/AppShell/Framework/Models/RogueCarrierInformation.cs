/*
 * Keeps a list of label/value pairs in which each label is meant to appear once. Adding an entry
 * whose label is already present overwrites that entry's value instead of appending it, and
 * removing matches by label rather than by reference.
 */
using System.Collections.Generic;
using System.Linq;

namespace LANLADOR.Components.UI.AppShell.Framework.Models
{
	public class RogueCarrierInformation
	{
		public string Label { get; set; }
		public string Value { get; set; }
	}

	public class RogueCarrierInformationList : List<RogueCarrierInformation>
	{
		public void AddRogueCarrierInfo(RogueCarrierInformation rogueCarrierInformation)
		{
			if (rogueCarrierInformation == null)
				return;
			// SingleOrDefault throws if two entries share this label, which can only happen when
			// items were added through the inherited List Add.
			var item = this.SingleOrDefault(e => e.Label == rogueCarrierInformation.Label);
			if (item == null)
			{
				this.Add(rogueCarrierInformation);
			}
			else
			{
				item.Value = rogueCarrierInformation.Value;
			}
		}

		public void RemoveRogueCarrierInfo(RogueCarrierInformation rogueCarrierInformation)
		{
			if (rogueCarrierInformation == null)
				return;
			// Any entry with the same label is removed, even if it is a different object with a
			// different value.
			var item = this.SingleOrDefault(e => e.Label == rogueCarrierInformation.Label);
			if (item != null)
			{
				this.Remove(item);
			}
		}
	}
}
