/*
 * Tests the plug-in through the same surfaces the game gives it: its load log and Harmony patches,
 * hover text, held Use buttons over frames, the panel's controls, the ZDO keys and the generator
 * radii. Each test gets a fresh plug-in, player and generator from the constructor and tears
 * everything down in Dispose, which closes the panel, ends any hold and destroys every live
 * object. Destroying the loader there also removes the patches, so the next test's constructor
 * patches afresh. Rows and buttons are picked by creation index: row 0 is the minimum radius, row
 * 1 the maximum.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using ShieldGeneratorCustomizer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Drives the plug-in as its host does: BepInEx's AddComponent<Plugin>(), the engine's frame loop, the
// game's objects, and the panel's own sliders, fields and buttons. The plug-in's state is static, so
// the tests of this one class run one at a time.
public class PluginTests : IDisposable
{
    const string Min = Plugin.ZDO_KEY_MIN_RADIUS, Max = Plugin.ZDO_KEY_MAX_RADIUS;
    readonly GameObject _loader = new GameObject("BepInEx_Manager");
    readonly string _log;
    readonly Player _player;
    readonly ShieldGenerator _gen;

    public PluginTests()
    {
        // Console output is captured only while the plug-in loads, so _log holds just its start-up
        // messages.
        TextWriter console = Console.Out, log = new StringWriter();
        Console.SetOut(log);
        _loader.AddComponent<Plugin>();
        Console.SetOut(console);
        _log = log.ToString();
        _player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        _gen = NewGenerator("Shield generator");
        // Every test starts with the local player looking at a valid, unsaved generator.
        _player.m_hovering = _gen.gameObject;
    }

    public void Dispose()
    {
        ShieldConfigMenu.CloseMenu();
        ZInput.Held.Clear();
        Frames(1); // a frame with no key held ends any hold
        // This takes in fonts as well, so a font made by one test cannot leak into the next.
        foreach (Object obj in Resources.FindObjectsOfTypeAll<Object>()) Object.Destroy(obj);
    }

    static ShieldGenerator NewGenerator(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<ZNetView>();
        return go.AddComponent<ShieldGenerator>();
    }

    static ZDO Zdo(ShieldGenerator gen) => gen.GetComponent<ZNetView>().GetZDO();
    static T[] Panel<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    static void Click(int button) => Panel<Button>()[button].onClick.Invoke(); // 0, 1: resets; 2: save

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.RunFrame(0.1f);
    }

    static void Hold(string button, int frames)
    {
        ZInput.Held.Add(button);
        Frames(frames);
    }

    static void Release()
    {
        ZInput.Held.Clear();
        // One frame with nothing held, so the plug-in sees the hold end before the next one
        // starts.
        Frames(1);
    }

    static void Type(int row, string text)
    {
        InputField field = Panel<InputField>()[row];
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    static void AssertRow(int row, float value, float min, float max, string text)
    {
        Slider slider = Panel<Slider>()[row];
        // Comparing one tuple reports all four values when any of them differs.
        Assert.Equal((value, min, max, text), (slider.value, slider.minValue, slider.maxValue, Panel<InputField>()[row].text));
    }

    [Fact]
    public void LoadAppliesThePatchesThatUnloadRemoves()
    {
        Assert.Contains("[Shield Generator Customizer] Loaded successfully!", _log);
        // Six patched methods are owned by the plug-in's GUID.
        Assert.Equal(6, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.ModGUID)));
        Assert.Equal("Shield generator\n[<color=yellow><b>Hold E</b></color>] Configure Radius", _gen.GetHoverText());

        Object.Destroy(_loader);
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.ModGUID));
        Assert.Equal("Shield generator", _gen.GetHoverText());
    }

    [Theory]
    [InlineData("Use")]
    [InlineData("JoyUse")]
    public void HoldingUseOpensThePanelOncePerHold(string button)
    {
        Hold(button, 7);
        Assert.True(ShieldConfigMenu.IsOpen);

        Input.PressKey(KeyCode.Escape);
        // Use is still held through these 11 frames, yet the panel stays shut: one hold opens it
        // only once.
        Frames(11);
        Assert.False(ShieldConfigMenu.IsOpen);

        Release();
        Hold(button, 7);
        Assert.True(ShieldConfigMenu.IsOpen);
    }

    [Fact]
    public void HoldCountsOnlyTheLocalPlayersHeldLookAtAValidGenerator()
    {
        new GameObject("Other player").AddComponent<Player>().m_hovering = _gen.gameObject;
        Hold("Use", 4);
        _player.m_hovering = null;
        Frames(10);
        Assert.False(ShieldConfigMenu.IsOpen);
        _player.m_hovering = _gen.gameObject;
        Frames(3);
        Assert.True(ShieldConfigMenu.IsOpen);

        ShieldConfigMenu.CloseMenu();
        Release();
        Hold("Use", 5);
        Release();
        Hold("Use", 5);
        // Two holds of 5 frames, split by a release, do not add up: a release starts the count
        // again.
        Assert.False(ShieldConfigMenu.IsOpen);

        Release();
        ShieldGenerator invalid = NewGenerator("No network");
        invalid.GetComponent<ZNetView>().ResetZDO();
        _player.m_hovering = invalid.gameObject;
        Hold("Use", 4);
        _player.m_hovering = _gen.gameObject;
        Frames(3);
        // The 4 frames spent on a generator whose view lost its ZDO do not count toward the hold.
        Assert.False(ShieldConfigMenu.IsOpen);
    }

    [Fact]
    public void PanelShowsSavedRadiiWideningItsSlidersElseTheDefaults()
    {
        Zdo(_gen).Set(Min, 150f);
        Zdo(_gen).Set(Max, 40.5f);
        ShieldConfigMenu.OpenMenu(_gen);
        // A saved minimum of 150 stretches that slider's top from 100 to 150; a saved 40.5 fits
        // the default 5 to 200.
        AssertRow(0, 150f, 1f, 150f, "150");
        AssertRow(1, 40.5f, 5f, 200f, "40.5");

        ShieldConfigMenu.OpenMenu(NewGenerator("Unsaved"));
        AssertRow(0, 10f, 1f, 100f, "10");
        AssertRow(1, 30f, 5f, 200f, "30");
    }

    [Theory]
    [InlineData(null, "Arial")]
    [InlineData("AveriaSerifLibre-Bold", "AveriaSerifLibre-Bold")]
    public void PanelTextUsesALoadedAveriaFontElseArial(string loaded, string expected)
    {
        new Font("Roboto");
        if (loaded != null) new Font(loaded);
        ShieldConfigMenu.OpenMenu(_gen);
        Assert.All(Panel<Text>(), text => Assert.Equal(expected, text.font.name));
    }

    [Fact]
    public void EditingARowRoundsFloorsWidensAndResets()
    {
        ShieldConfigMenu.OpenMenu(_gen);
        Slider min = Panel<Slider>()[0], max = Panel<Slider>()[1];
        min.value = 12.34f;
        // The field shows one decimal, while the slider keeps 12.34.
        AssertRow(0, 12.34f, 1f, 100f, "12.3");
        Type(1, "250.06");
        // 250.06 rounds to 250.1, which also becomes the slider's new top.
        AssertRow(1, 250.1f, 5f, 250.1f, "250.1");
        Type(0, "0.04");
        // 0.04 is below the slider's floor of 1, so it is clamped to 1.
        AssertRow(0, 1f, 1f, 100f, "1");
        Type(0, "abc");
        AssertRow(0, 1f, 1f, 100f, "1");
        Click(1);
        // Reset restores the default 30 but keeps the widened top of 250.1.
        AssertRow(1, 30f, 5f, 250.1f, "30");

        Click(2);
        Assert.Equal((1f, 30f), (Zdo(_gen).GetFloat(Min), Zdo(_gen).GetFloat(Max)));
    }

    [Fact]
    public void SaveAndClosePullsMinDownToMaxAndStoresBoth()
    {
        ShieldConfigMenu.OpenMenu(_gen);
        Type(0, "40");
        Type(1, "25");
        Click(2);

        // A minimum of 40 above a maximum of 25 is pulled down to 25 on save.
        Assert.Equal((25f, 25f), (Zdo(_gen).GetFloat(Min), Zdo(_gen).GetFloat(Max)));
        Assert.Equal((25f, 25f), (_gen.m_minShieldRadius, _gen.m_maxShieldRadius));
        Assert.True(_gen.GetComponent<ZNetView>().IsOwner());
        Assert.Equal("[Shield] Radius saved: 25m - 25m", Assert.Single(_player.m_messages));
        Assert.False(ShieldConfigMenu.IsOpen);
    }

    [Fact]
    public void EscapeOrAnotherGeneratorsPanelDropsTheEdits()
    {
        ShieldConfigMenu.OpenMenu(_gen);
        Type(0, "40");
        Input.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.False(ShieldConfigMenu.IsOpen);

        ShieldConfigMenu.OpenMenu(_gen);
        Type(0, "40");
        ShieldGenerator other = NewGenerator("Other");
        // Opening another generator replaces the panel rather than adding a second one, and drops
        // the edit typed for _gen.
        ShieldConfigMenu.OpenMenu(other);
        Assert.Equal(2, Panel<Slider>().Length);
        Click(2);
        Assert.Equal(10f, Zdo(other).GetFloat(Min));
        // Nothing was ever stored under _gen's key, so the default passed in comes back.
        Assert.Equal(-1f, Zdo(_gen).GetFloat(Min, -1f));
    }

    [Fact]
    public void OpenPanelFreesTheCursorAndTakesNoInput()
    {
        new GameObject("Main Camera").AddComponent<GameCamera>();
        ShieldConfigMenu.OpenMenu(_gen);
        Frames(1);
        // With the panel open, the camera's capture no longer locks the cursor and the player
        // takes no input.
        Assert.Equal((CursorLockMode.None, true, false), (ZCursor.LockState, ZCursor.Visible, _player.TakeInput()));

        ShieldConfigMenu.CloseMenu();
        Frames(1);
        Assert.Equal((CursorLockMode.Locked, false, true), (ZCursor.LockState, ZCursor.Visible, _player.TakeInput()));
    }

    [Fact]
    public void ShieldUpdatePutsTheSavedRadiiElseTheDefaults()
    {
        ShieldGenerator unsaved = NewGenerator("Unsaved");
        unsaved.m_minShieldRadius = 3f;
        unsaved.m_maxShieldRadius = 4f;
        Zdo(_gen).Set(Min, 20f);
        Zdo(_gen).Set(Max, 60f);
        Frames(1);
        // Each generator's Update writes its radii: the saved 20 and 60, or the defaults 10 and 30
        // over the unsaved generator's 3 and 4.
        Assert.Equal((20f, 60f, 10f, 30f), (_gen.m_minShieldRadius, _gen.m_maxShieldRadius, unsaved.m_minShieldRadius, unsaved.m_maxShieldRadius));
    }

    [Theory]
    [InlineData(100f, 500f)]
    [InlineData(800f, 800f)]
    public void DomeDrawDistanceIsRaisedToAtLeast500(float start, float expected)
    {
        var dome = new GameObject("Main Camera").AddComponent<ShieldDomeImageEffect>();
        dome.m_drawDistance = start;
        // AddComponent already ran Awake once; it runs again here after the start value is set, so
        // 100 is raised to 500 and 800 is left as it is.
        typeof(ShieldDomeImageEffect).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dome, null);
        Assert.Equal(expected, dome.m_drawDistance);
    }
}
