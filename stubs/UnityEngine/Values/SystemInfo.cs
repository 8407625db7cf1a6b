// Stand-in for UnityEngine.SystemInfo (device facts, taken from this machine).
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel => Environment.GetEnvironmentVariable("GAME_DEVICE_MODEL") ?? "PC " + Environment.MachineName;
        // Physical memory in MB.
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }
}
