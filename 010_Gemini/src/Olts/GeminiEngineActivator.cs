using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.Olts
{
    /// <summary>
    /// Runs engine activation requests one at a time in arrival order, and skips engines already
    /// activated since the last ClearAll.
    /// </summary>
    public class GeminiEngineActivator
    {
        private readonly List<OLTSEngine> _activeEngines;
        public List<GeminiEngineActivatorQueuedItem> _queue;
        public bool _executingTask;

        private readonly Object _lockObject = new Object();

        public GeminiEngineActivator()
        {
            _activeEngines = new List<OLTSEngine>();
            _queue = new List<GeminiEngineActivatorQueuedItem>();
            _executingTask = false;
        }

        /// <summary>
        /// Resets tracking so every engine is activated again next time; this is not done under the
        /// lock.
        /// </summary>
        public void ClearAll()
        {
            _activeEngines.Clear();
            _queue.Clear();
            _executingTask = false;
        }

        /// <summary>
        /// The returned task is not started until every item queued before it has finished, so
        /// callers awaiting it wait for the whole queue ahead.
        /// </summary>
        public Task ActivateEngines(IEngineActivator device, List<OLTSEngine> engines, List<int> linkDelays)
        {
            GeminiEngineActivatorQueuedItem quedItem;
            lock (_lockObject)
            {
                quedItem = new GeminiEngineActivatorQueuedItem(device, engines, linkDelays);
                // Created cold here; CheckExecuteNextItem starts it once it reaches the head of
                // the queue.
                quedItem.Task = EngineActivationTask(quedItem);
                _queue.Add(quedItem);
            }
            CheckExecuteNextItem();
            return quedItem.Task;
        }

        private Task EngineActivationTask(GeminiEngineActivatorQueuedItem item)
        {
            // Each run must reset _executingTask and call CheckExecuteNextItem on every path, or
            // the queue stalls for good.
            return new Task(() =>
            {
                Exception exception = null;
                var reset = new ManualResetEvent(false);
                List<OLTSEngine> notActivated = GetNotActivatedEngines(item.Engines);
                // Nothing left to activate, so release the slot and move on without calling the
                // device.
                if (notActivated == null || notActivated.Count == 0)
                {
                    lock (_lockObject)
                    {
                        _executingTask = false;
                    }
                    CheckExecuteNextItem();
                    return;
                }
                // The third argument is true only while no engine is active yet, which marks this
                // as the first activation.
                item.Activator.ActivateEngines(notActivated, item.LinkDelays, _activeEngines.Count == 0, GeminiModes.Manual, delegate
                {
                    foreach (OLTSEngine engine in notActivated)
                    {
                        _activeEngines.Add(engine);
                    }
                    reset.Set();
                }, delegate(Exception exc)
                {
                    exception = exc;
                    reset.Set();
                });

                // Blocks this pool thread until one of the two callbacks fires; if neither fires,
                // this item and everything queued after it never run.
                reset.WaitOne();
                lock (_lockObject)
                {
                    _executingTask = false;
                }
                // The next item starts before the error is rethrown, so one failed activation does
                // not block later ones.
                CheckExecuteNextItem();
                if (exception != null)
                {
                    // Rethrowing faults this item's task, and the caller of ActivateEngines sees
                    // the device error there.
                    throw exception;
                }
            });
        }

        private void CheckExecuteNextItem()
        {
            lock (_lockObject)
            {
                if (_queue.Count == 0)
                    return;
                if (_executingTask)
                    return;
                // The flag is claimed under the lock so only one caller dequeues and starts an
                // item.
                _executingTask = true;
            }
            var item = _queue[0];
            _queue.RemoveAt(0);
            item.Task.Start();
        }

        /// <summary>
        /// Matches by ID, not by reference. Returns an empty list, never null, when everything is
        /// already active.
        /// </summary>
        private List<OLTSEngine> GetNotActivatedEngines(List<OLTSEngine> engines)
        {
            var notActivated = new List<OLTSEngine>();
            foreach (var engine in engines)
            {
                bool foundActive = false;
                foreach (var active in _activeEngines)
                {
                    if (active.ID == engine.ID)
                    {
                        foundActive = true;
                        break;
                    }
                }
                if (!foundActive)
                {
                    notActivated.Add(engine);
                }
            }
            return notActivated;
        }
    }
}
