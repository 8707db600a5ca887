/*
 * Sends a notification about a project action by its uid and name, using the exposed Context.
 */
using Android.Content;

namespace Gemini.Services
{
    public interface INotificationBuilderService
    {
        Context Context { get; }

        void SendNotification(string projectUid, string projectName, string projectAction);
    }
}
