/*
 * Sends exceptions to Raygun and discards every other log level. The constructor attaches the
 * Raygun client with the given API key, and Exception queues the exception in the background.
 * Debug, Information, Error and Warning each await an empty task and write nothing.
 */
using System;
using LANLADOR.AppShell.Services.Interfaces;
using Mindscape.Raygun4Net;

namespace LANLADOR.AppShell.Services.Android
{
    public class RaygunLogWriter : ILogWriter
    {
        public RaygunLogWriter(string apiKey)
        {
            // Must run before Exception is called, because Exception relies on
            // RaygunClient.Current.
            RaygunClient.Attach(apiKey);
        }

        public async System.Threading.Tasks.Task Debug(object log)
        {
            await System.Threading.Tasks.Task.Run(()=> {
            });
        }

        public async System.Threading.Tasks.Task Information(object log)
        {
            await System.Threading.Tasks.Task.Run(()=> {
            });
        }

        public async System.Threading.Tasks.Task Error(object log)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
            });
        }

        public async System.Threading.Tasks.Task Exception(object log, Exception exception)
        {
            await System.Threading.Tasks.Task.Run(()=> {
                 // Only the exception object is sent. The log argument is not included in the
                 // report.
                 RaygunClient.Current.SendInBackground(exception);
            });
        }

        public async System.Threading.Tasks.Task Warning(object log)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
            });
        }
    }
}
