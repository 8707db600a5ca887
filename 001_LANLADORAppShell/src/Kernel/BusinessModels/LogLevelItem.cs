/*
 * Pairs a LogLevel value with its display text. ToString returns that text, and FindItem looks up
 * the entry for a given level.
 */
using System.Collections.ObjectModel;

namespace LANLADOR.AppShell.Kernel.BusinessModels
{
    /// <summary>
    /// A selectable log level with its display text.
    /// </summary>
    public class LogLevelItem
    {
		public LANLADOR.AppShell.Services.LogLevel LogLevelValue { get; set; }
		public string LogLevelDisplay { get; set; }

		public override string ToString()
		{
			return LogLevelDisplay;
		}

		/// <summary>
		/// This is a shallow copy: the new item shares the same LogLevelDisplay string.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Does a linear scan and returns the first item whose value matches, or null when none
		/// does; a null collection throws in the foreach.
		/// </summary>
		static public LogLevelItem FindItem(LANLADOR.AppShell.Services.LogLevel level, ObservableCollection<LogLevelItem> logLevels)
		{
			LogLevelItem result = null;

			foreach (LogLevelItem item in logLevels)
			{
				if (item.LogLevelValue == level)
				{
					result = item;
					break;
				}
			}

			return result;
		}
	}
}
