// Stands in for Mono.Android's Android.OS.Build: the host device, which reports Android 9 (API level 28),
// and Process (this process's id).
using System;

namespace Android.OS
{
    public static class Build
    {
        public static string Manufacturer { get { return "AndroidHost"; } }
        public static string Brand { get { return "AndroidHost"; } }
        public static string Model { get { return System.Environment.MachineName; } }
        public static string Hardware { get { return System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString(); } }
        public static string User { get { return System.Environment.UserName; } }

        /// <summary>The host's machine name stands for the device's serial number.</summary>
        public static string GetSerial()
        {
            return System.Environment.MachineName;
        }

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }
            public static string Release { get { return "9"; } }
            public static string BaseOs { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        }
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        KitkatWatch = 20,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }
    }
}
