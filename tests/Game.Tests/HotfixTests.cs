using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one after another, so the shared engine state never sees two
/// tests at once.
/// </summary>
[Collection("engine")]
public class HotfixTests
{
    static ChangeStarLike Star()
    {
        ChangeStarLike star = null;
        Engine.Build(() => { star = new GameObject("star").AddComponent<ChangeStarLike>(); Engine.FillSerializedFields(star); });
        return star;
    }

    [Fact]
    public void A_patch_replaces_the_method_until_it_is_cleared()
    {
        using var w = new World();
        LuaEnv env = new LuaEnv();
        ChangeStarLike star = Star();
        env.DoString("xlua.hotfix('ChangeStarLike', 'Init', function(self, t, like) got = tostring(t) .. ':' .. tostring(like) end)");
        star.Init(1.5f, true);
        Assert.Equal("1.5:true", env.DoString("return got")[0]);
        // The field is read by reflection. While the patch is in place, Init's C# body does not
        // run, so tianchong keeps its default 0.
        var field = typeof(ChangeStarLike).GetField("tianchong", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Equal(0f, field.GetValue(star));

        // A nil function clears the patch. The next Init runs the C# body again and stores t, 1.5.
        env.DoString("xlua.hotfix('ChangeStarLike', 'Init', nil)");
        star.Init(1.5f, true);
        Assert.Equal(1.5f, field.GetValue(star));
    }

    [Fact]
    public void A_Lua_error_in_a_patched_call_surfaces_as_an_exception()
    {
        using var w = new World();
        LuaEnv env = new LuaEnv();
        ChangeStarLike star = Star();
        env.DoString("xlua.hotfix('ChangeStarLike', 'Init', function() error('boom') end)");
        try
        {
            Assert.Throws<LuaException>(() => star.Init(1f, false));
        }
        finally
        {
            // Cleared in finally so that a failed assertion does not leave the patch in place for
            // later tests that call Init.
            env.DoString("xlua.hotfix('ChangeStarLike', 'Init', nil)");
        }
    }
}
