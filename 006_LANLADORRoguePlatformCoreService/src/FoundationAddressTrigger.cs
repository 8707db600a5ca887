using System.Collections.Generic;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Fires when the Foundation router gains or loses an address, that is when a node joins or
    /// leaves, so a waiting connection monitor checks its link at once.
    /// </summary>
    public class FoundationAddressTrigger : IWaitingTrigger
    {
        private readonly List<ITriggerable> _items;

        public FoundationAddressTrigger()
            : this(FoundationManager.GetManager())
        {
        }

        public FoundationAddressTrigger(IFoundationManager manager)
        {
            _items = new List<ITriggerable>();
            manager.SetOnAddressAddedListener(address => Trigger());
            manager.SetOnAddressRemovedListener(address => Trigger());
        }

        public bool IsTriggered { get; set; }

        public void SetItem(ITriggerable triggerable)
        {
            lock (_items)
            {
                _items.Add(triggerable);
            }
        }

        public void Trigger()
        {
            IsTriggered = true;

            List<ITriggerable> items;
            lock (_items)
            {
                items = new List<ITriggerable>(_items);
            }

            foreach (var item in items)
            {
                item.Triggered();
            }
        }
    }
}
