using System;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class RateAdaptationTests
{
    [Theory]
    [InlineData(1920, 1080, 0, 1920, 1080)]
    [InlineData(2340, 1080, 1, 2340, 1080)]
    [InlineData(1024, 768, -1, 1920, 1440)]
    public void Rate_and_game_size_follow_the_screen(int width, int height, int rate, int gameWidth, int gameHeight)
    {
        using var w = new World();
        Environment.SetEnvironmentVariable("GAME_SCREEN_WIDTH", width.ToString());
        Environment.SetEnvironmentVariable("GAME_SCREEN_HEIGHT", height.ToString());
        try
        {
            RateAdaptation r = null;
            Engine.Build(() => r = new GameObject("rate").AddComponent<RateAdaptation>());
            Assert.Equal(rate, r.Rate);
            Assert.Equal(gameWidth, r.GameWidth);
            Assert.Equal(gameHeight, r.GameHeight);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_SCREEN_WIDTH", null);
            Environment.SetEnvironmentVariable("GAME_SCREEN_HEIGHT", null);
        }
    }
}
