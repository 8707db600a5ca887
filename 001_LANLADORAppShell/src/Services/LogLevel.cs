/*
 * Levels are ordered from Trace (0) through Fatal (5), with Off (6) last.
 */
namespace LANLADOR.AppShell.Services
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }
}
