/*
 * Four cloud connection states, numbered explicitly from zero to three.
 */
namespace Gemini.Shared
{
    public enum CloudConnectionStateEnum
    {
        Offline = 0,
        Online = 1,
        Paused = 2,
        LoggingOut = 3
    }
}
