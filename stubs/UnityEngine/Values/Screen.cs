// Stand-in for UnityEngine.Screen (display size and density).
using System;

namespace UnityEngine
{
    public static class Screen
    {
        // The game lays out against a 1920x1080 landscape reference; the size comes from the environment.
        public static int width => EnvInt("GAME_SCREEN_WIDTH", 1920);
        public static int height => EnvInt("GAME_SCREEN_HEIGHT", 1080);
        public static float dpi => EnvInt("GAME_SCREEN_DPI", 440);

        static int EnvInt(string name, int def) =>
            int.TryParse(Environment.GetEnvironmentVariable(name), out int v) && v > 0 ? v : def;
    }
}
