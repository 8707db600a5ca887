/*
 * Watches one path for files closed after writing and calls the supplied callback with the watched
 * path and the file name the event reports; the base observer is registered only for CloseWrite
 * events.
 */
using System;
using Android.OS;

namespace Gemini.Services
{
    public class PathFileObserver: FileObserver
    {
        Action<string, string> onCreated;
        string path;

        public PathFileObserver(string path, Action<string, string> onCreated) : base(path, FileObserverEvents.CloseWrite)
        {
            this.onCreated = onCreated;
            this.path = path;
        }

        public override void OnEvent(FileObserverEvents e, string filename)
        {
            if (e == FileObserverEvents.CloseWrite)
            {
                onCreated(path, filename);
            }
        }
    }
}
