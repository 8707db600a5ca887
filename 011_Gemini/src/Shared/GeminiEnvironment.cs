/*
 * Process-wide mutable settings kept in static members: emulation and simulated-messaging flags, a
 * simulated HTTP response delay, login credentials and an ORL flag.
 */
using System;

namespace Gemini.Shared
{
    public static class GeminiEnvironment
    {
        public static bool EmulationMode { get; set; }
        
        public static bool SimulateMessaging = false;

        public static TimeSpan _simulatedHTTPReponseDelay = TimeSpan.Zero;

        public static string _passWord;
        public static string _loginID;
        public static bool ORL = false;
    }
}
