/*
 * Paces the connection monitor between checks. Execute blocks on a reset event until
 * TimeBetweenChecksMs passes, the context token is cancelled, or a registered trigger calls
 * Triggered. It then clears the event and the triggers' flags, and picks CheckConnectionState or
 * AttemptConnectState from the last connection reading. AddWaitTrigger hands this state to each
 * trigger through SetItem.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace LANLADOR.RoguePlatform.CoreServices
{
    /// <summary>
    /// Waits TimeBetweenChecksMs, or less when one of its triggers fires, then checks a live link or
    /// attempts to connect again.
    /// </summary>
    public class WaitingState : ConnectionMonitorState, ITriggerable
    {
        private readonly List<IWaitingTrigger> _triggers;
        private readonly ManualResetEventSlim _triggered;

        public WaitingState(ConnectionMonitorStateContext context, ConnectionMonitorStateFactory stateFactory)
            : base(context, stateFactory)
        {
            _triggers = new List<IWaitingTrigger>();
            _triggered = new ManualResetEventSlim(false);
        }

        public void AddWaitTrigger(IWaitingTrigger trigger)
        {
            lock (_triggers)
            {
                _triggers.Add(trigger);
            }
            trigger.SetItem(this);
        }

        public void Triggered()
        {
            _triggered.Set();
        }

        public override ConnectionMonitorState Execute()
        {
            try
            {
                // A trigger fired before the wait began ends it at once, since the event stays set
                // until it is reset below.
                _triggered.Wait(_context.TimeBetweenChecksMs, _context.Token.Token);
            }
            catch (OperationCanceledException)
            {
                // The monitor is stopping; it leaves its loop after this state.
            }

            // Without this reset the event would stay set and every later wait would end
            // immediately.
            _triggered.Reset();
            lock (_triggers)
            {
                foreach (var trigger in _triggers)
                {
                    trigger.IsTriggered = false;
                }
            }

            return _context.IsConnected ? _stateFactory.GetState(typeof(CheckConnectionState).ToString()) : _stateFactory.GetState(typeof(AttemptConnectState).ToString());
        }
    }
}
