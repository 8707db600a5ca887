/*
 * Runs the given action on the UI thread.
 */
using System;

namespace LANLADOR.AppShell.Services
{
    public interface IThreadMarshalService
    {
        void RunOnUIThread(System.Action action);
    }
}
