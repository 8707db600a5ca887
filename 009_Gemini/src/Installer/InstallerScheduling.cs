using System;
using System.Collections.Generic;
using Android.Content;
using LANLADOR.Foundation.Common;
using Gemini.Olts;

namespace Gemini.Installer
{
    /// <summary>
    /// Maintains a queue of what needs to happen for the installer
    /// </summary>
    public class InstallScheduler
    {
        /// <summary>
        /// One FIFO list per stage. Every stage needs a key, or Add only logs and drops the item.
        /// </summary>
        private readonly Dictionary<ScheduledType, List<ScheduledItem>> _items;

        public InstallScheduler()
        {
            _items = new Dictionary<ScheduledType, List<ScheduledItem>>();

            _items.Add(ScheduledType.DownloadItem, new List<ScheduledItem>());
            _items.Add(ScheduledType.PushItem, new List<ScheduledItem>());
            _items.Add(ScheduledType.ReadToInstall, new List<ScheduledItem>());
        }

        /// <summary>
        /// An item whose type has no list is logged and discarded, and no error is raised.
        /// </summary>
        public void Add(ScheduledItem item)
        {
            if (_items.ContainsKey(item.Type))
            {
                _items[item.Type].Add(item);
                Logger.GetLogger().Log("Adding Item: {0}", item.Package.Package);
                return;
            }
            Logger.GetLogger().Log("InstallScheduler is missing a type");
        }

        /// <summary>
        /// Returns the oldest item of the earliest non-empty stage, so every download goes before
        /// any push and every push before any install. Returns null when all three lists are empty.
        /// </summary>
        public ScheduledItem Peek()
        {
            if (_items[ScheduledType.DownloadItem].Count > 0)
            {
                return _items[ScheduledType.DownloadItem][0];
            }
            else if (_items[ScheduledType.PushItem].Count > 0)
            {
                return _items[ScheduledType.PushItem][0];
            }
            else if (_items[ScheduledType.ReadToInstall].Count > 0)
            {
                return _items[ScheduledType.ReadToInstall][0];
            }
            return null;
        }

        /// <summary>
        /// Removes exactly the item Peek returned. Returns null, and changes nothing, when the
        /// queue is empty.
        /// </summary>
        public ScheduledItem Pop()
        {
            ScheduledItem item = Peek();
            if (item != null)
            {
                _items[item.Type].Remove(item);
                return item;
            }
            return item;
        }
    }



    /// <summary>
    /// Represents an item to put into the update queue
    /// </summary>
    public class ScheduledItem
    {
        /// <summary>
        /// What needs to be scheduled
        /// </summary>
        public ScheduledType Type
        {
            get;
            set;
        }

        public FoundationPackageInfo Package
        {
            get;
            set;
        }

        /// <summary>
        /// What you should store as a listener if you need to know updates on download/push
        /// </summary>
        public object Listener
        {
            get;
            set;
        }
    }
}
