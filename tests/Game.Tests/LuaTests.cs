/*
 * Tests the Lua bridge in four ways: game scenes and pause events calling global Lua entry
 * functions, Lua calling back into C# singletons, the generated TweenType conversion, and a bullet
 * over an enemy reporting to a Lua callback. The Main script appends each entry's arguments to the
 * global string calls, and Calls reads it back, so one assertion checks both what was called and
 * in which order. StartLogin must come first in the Lua-state tests. Enemy builds the model and
 * collision child hierarchy that every enemy in these tests is given.
 */
using System.IO;
using UnityEngine;
using XLua;
using Xunit;
using TweenType = EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType;

// J9 Lua scene entries, appFocus, platformCallback, Lua reaching C#; J19 TweenType binding; J16 bullet hits -> Lua.
public class LuaTests
{
    /// <summary>
    /// Each entry appends "text;" to calls. main joins the scene type, the value returned by
    /// sub/lib.lua and the game name read from C#, which shows that require found sub/lib.lua next
    /// to main.lua. appFocus records math.type of hideTime: the expected strings give nil for a
    /// pause and integer for a resume. platformCallback reads the first listed enemy's indexId.
    /// boom exists only to raise a Lua error.
    /// </summary>
    const string Main = @"local lib = require 'sub.lib'
calls = ''
local function add(s) calls = calls .. s .. ';' end
function main(s) add(s .. ' ' .. lib .. ' ' .. CS.CustomerUtil.Instance:getGameName()) end
function loadingScene(s) add('loading ' .. s) end
function appFocus(t) add(tostring(t.focus) .. ':' .. tostring(math.type(t.hideTime))) end
function platformCallback(t) add(t.data .. ' ' .. CS.SkyForceMgr.Instance:getEnemyList()[0].indexId) end
function boom() error('boom') end";

    /// <summary>
    /// Reads the global from LuaMgr's live environment, so it is only usable while Lua has not been
    /// disposed.
    /// </summary>
    static string Calls { get { return LuaMgr.Instance.Env.Global.Get<string>("calls"); } }

    // Writes main.lua and sub/lib.lua into pack mode's search path (the unpacked scripts) and loads LoginScene.
    static void StartLogin()
    {
        // Reset comes first so that InitSearchPath and the written scripts use this test's new
        // folders.
        TestEnv.Reset();
        GameMgr.Instance.InitSearchPath();
        var dir = TestEnv.Writable + "script/Modular/";
        Directory.CreateDirectory(dir + "sub");
        // Both scripts must exist before the scene loads, because the first recorded entry is main
        // with LOGIN and it needs sub/lib.lua.
        File.WriteAllText(dir + "main.lua", Main);
        File.WriteAllText(dir + "sub/lib.lua", "return 'lib'");
        EngineHost.LoadScene("LoginScene");
    }

    /// <summary>
    /// Sends a pause followed by a resume. The finally block puts the platform back even if a
    /// handler throws, so later code sees the platform it started with.
    /// </summary>
    static void Paused(RuntimePlatform platform)
    {
        var was = Application.platform;
        Application.platform = platform;
        try { EngineHost.Pause(true); EngineHost.Pause(false); }
        finally { Application.platform = was; }
    }

    // enemy / model, collision / sphere (SphereCollider) at pos.
    static EnemyControl Enemy(int id, Vector3 pos)
    {
        var go = new GameObject("enemy");
        go.transform.position = pos;
        new GameObject("model").transform.SetParent(go.transform, false);
        var collision = new GameObject("collision");
        collision.transform.SetParent(go.transform, false);
        new GameObject("sphere", typeof(SphereCollider)).transform.SetParent(collision.transform, false);
        // The root is positioned before EnemyControl is added. isActive is set because the bullet
        // test shows that an inactive enemy gives no hit.
        var enemy = go.AddComponent<EnemyControl>();
        enemy.indexId = id;
        enemy.isActive = true;
        return enemy;
    }

    [Fact]
    public void ScenesCallLuaEntriesAndLuaReachesCSharp()
    {
        StartLogin();
        Assert.False(LuaMgr.IS_LUA_DISPOSE);
        EngineHost.LoadScene("MainScene");
        GameMgr.Instance.CurrentUIScene = "Hall";
        // With CurrentUIScene set to Hall on Android, the pause/resume pair adds
        // "false:nil;true:integer;".
        Paused(RuntimePlatform.Android);
        // Enemy 7 is the first entry of getEnemyList, so platformCallback appends "paid 7".
        Enemy(7, Vector3.zero);
        GameObject.Find("StartScene").SendMessage("PlatformCallback", "paid");
        // loadingScene is called with LOADING only after the frame stepped below.
        new GameObject("Loading").AddComponent<StartScene>().sceneType = SceneType.LOADING;
        TestEnv.Frames(1);
        Assert.Equal("LOGIN lib 宝藏之城;HALL lib 宝藏之城;false:nil;true:integer;paid 7;loading LOADING;", Calls);
    }

    [Fact]
    public void PauseReachesLuaOnlyInAUiSceneOnPhonePlatformsAndLuaFaultsSurface()
    {
        StartLogin();
        // The expected string holds exactly one focus pair. Of the four rounds, only the iPhone
        // round with a UI scene set may add it; the round before any UI scene is set and the Linux
        // and editor rounds in Hall add nothing.
        Paused(RuntimePlatform.IPhonePlayer);
        GameMgr.Instance.CurrentUIScene = "Login";
        Paused(RuntimePlatform.IPhonePlayer);
        GameMgr.Instance.CurrentUIScene = "Hall";
        Paused(RuntimePlatform.LinuxPlayer);
        Paused(RuntimePlatform.WindowsEditor);
        Assert.Equal("LOGIN lib 宝藏之城;false:nil;true:integer;", Calls);

        // A missing global is logged and not thrown, while an error raised inside Lua comes out as
        // a LuaException that carries the Lua message.
        LuaMgr.Instance.getGlobalFun("missing")("x");
        Assert.True(TestEnv.Logged("lua global function not found: missing"));
        Assert.Contains("boom", Assert.Throws<LuaException>(() => LuaMgr.Instance.getGlobalFun("boom")("x")).Message);
        LuaMgr.Instance.DisposeLua();
        Assert.True(LuaMgr.IS_LUA_DISPOSE);
        // Once Lua is disposed, Call2Lua must return without throwing, since any exception here
        // fails the test.
        LuaMgr.Instance.Call2Lua("appFocus", null);
    }

    [Fact]
    public void TweenTypeReachesLuaThroughItsWrap()
    {
        TestEnv.Reset();
        // This is a separate LuaEnv from LuaMgr's, disposed by the using block.
        using (var env = new LuaEnv())
        {
            env.DoString("T = CS.EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType");
            // __CastFrom maps the number 3 to easeInQuad and the name 'linear' to linear. The
            // string '2' is not a member name, so pcall returns false together with the error
            // text.
            var r = env.DoString("local ok, e = pcall(T.__CastFrom, '2') return T.easeInQuad, T.__CastFrom(3), T.__CastFrom('linear'), ok, e");
            Assert.Equal(new object[] { TweenType.easeInQuad, TweenType.easeInQuad, TweenType.linear, false,
                "invalid string for EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType!" }, r);
            // A table is neither a number nor a string, so the error is thrown through DoString
            // instead of caught.
            var ex = Assert.Throws<LuaException>(() => env.DoString("T.__CastFrom({})"));
            Assert.Equal("invalid lua type for EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType! Expect number or string, got + 5", ex.Message);
        }
    }

    [Fact]
    public void BulletSeenOverAnActiveEnemyCallsLuaWithItsIdAndPosition()
    {
        TestEnv.Reset();
        var camera = new GameObject("camera");
        // Camera at height 15. The ray from (0,15,0) through the bullet at (1,7.5,0) has direction
        // (1,-7.5,0); doubled, it reaches y = 0 at (2,0,0), which is where the enemy stands.
        camera.transform.position = new Vector3(0, 15, 0);
        var man = new GameObject("cameraman");
        camera.transform.SetParent(man.transform, true);
        man.transform.SetParent(new GameObject("AircraftGameLayer").transform, true);
        var enemy = Enemy(3, new Vector3(2, 0, 0));
        var bullet = new GameObject("bullet").AddComponent<BulletControl>();
        bullet.transform.position = new Vector3(1, 7.5f, 0);
        using (var env = new LuaEnv())
        {
            env.Global.Set("bullet", bullet);
            // The Lua function is assigned to the C# field collisionLuaBack; each call appends
            // "id@x,y,z;" using the bullet's own position.
            env.DoString("hits = '' bullet.collisionLuaBack = function(id, p) hits = hits .. string.format('%d@%g,%g,%g;', id, p.x, p.y, p.z) end");
            TestEnv.Frames(1);
            // A deactivated enemy must add nothing on the next frame, so the single entry comes
            // from the first frame.
            enemy.isActive = false;
            TestEnv.Frames(1);
            Assert.Equal("3@1,7.5,0;", env.Global.Get<string>("hits"));

            // Scenery with no enemy above it, on the ray and nearer than the enemy: no hit, no error.
            enemy.isActive = true;
            // The rock at (1.5,3.75,0) lies on the same camera ray at 1.5 times its direction,
            // nearer than the enemy. It has no EnemyControl above it.
            new GameObject("rock", typeof(SphereCollider)).transform.position = new Vector3(1.5f, 3.75f, 0);
            TestEnv.Frames(1);
            Assert.Equal("3@1,7.5,0;", env.Global.Get<string>("hits"));
            Assert.False(TestEnv.Logged("NullReferenceException"));
        }
    }
}
