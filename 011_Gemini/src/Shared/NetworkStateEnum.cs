/*
 * Whether a network is reachable: unavailable is zero, available is one.
 */
namespace Gemini.Shared
{
    public enum NetworkStateEnum
    {
        NetworkUnavailable = 0,
        NetworkAvailable = 1,
    }
}
