/*
 * Runs a fixed list of steps, in registration order, against one shared handle and returns that
 * same handle. An empty list throws, and an exception from any step stops the remaining steps.
 */
using System;
using System.Collections.Generic;

namespace AtdSerializer
{
    internal class Processor<T> : IProcessor<T>
    {
        private readonly List<Process<T>> Processes = new List<Process<T>>();
        
        public void RegisterProcess(Process<T> process)
        {
            Processes.Add(process);
        }

        public T Run(T handle)
        {
            if (Processes.Count == 0)
            {
                throw new Exception("At least one process must be registered");
            }

            foreach (var process in Processes)
            {
                process.Invoke(handle);
            }

            return handle;
        }
    }
}
