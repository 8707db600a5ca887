/*
 * Asks a remote side to launch an app or an activity by writing a named event on a Foundation
 * pipe.
 */
using System.Text;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services
{
    public class RemoteIntentLauncher : IRemoteIntentLauncher
    {
        readonly string APP_EVENT = "lanlador.launch.app";
        readonly string ACTIVITY_EVENT = "lanlador.launch.activity";

        readonly FoundationPipe _eventPipe;
        public RemoteIntentLauncher(IFoundationManager manager)
        {
            // The pipe is created once in the constructor and reused by both launch methods.
            _eventPipe = manager.CreateClientPipe("*", 801);
        }

        public void LaunchRemoteApp(string packageName)
        {
            // The package name travels as its UTF-8 bytes under the app event name; activity names
            // go under the activity event instead.
            _eventPipe.WriteEvent("*", APP_EVENT, Encoding.UTF8.GetBytes(packageName));
        }

        public void LaunchRemoteActivity(string activityName)
        {
            _eventPipe.WriteEvent("*", ACTIVITY_EVENT, Encoding.UTF8.GetBytes(activityName));
        }
    }
}
