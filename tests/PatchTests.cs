/*
 * Checks the mod's Harmony patches against the game's new-game selectors. Patches are applied
 * once, in the static constructor. Selectors are built from the mod's windows.xml or by hand and
 * then run through Init. The tests check how Init numbers the mod's preferences and keeps them
 * visible, and how SetCurrentValue shows the stored options. They also check that a pick writes
 * its option and default state, and that the game's save also writes the game options file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HarmonyLib;
using Xunit;

public class PatchTests : GameFolderTest
{
    /// <summary>
    /// InitMod runs once per test run: a second PatchAll would apply every patch twice.
    /// </summary>
    static PatchTests()
    {
        // A second PatchAll would apply every patch twice, so this runs only once per test run.
        new WMMCoreHarmony.WMMCoreHarmony_Init().InitMod(new Mod());
    }

    private static (XUiC_GamePrefSelector Selector, XUiC_ComboBoxList<XUiC_GamePrefSelector.GameOptionValue> Combo)
        InitSelector(string _id, IEnumerable<int> _values)
    {
        var combo = new XUiC_ComboBoxList<XUiC_GamePrefSelector.GameOptionValue>();
        combo.Elements.AddRange(_values.Select(_value => new XUiC_GamePrefSelector.GameOptionValue { IntValue = _value }));
        var selector = new XUiC_GamePrefSelector(new XUiView(_id), combo);
        // Init also subscribes the selector to the combo's OnValueChanged, so later Pick calls
        // reach the patched handler.
        selector.Init();
        return (selector, combo);
    }

    /// <summary>
    /// The mod's selectors as its view puts them on the new-game options screen, by view id.
    /// </summary>
    private static Dictionary<string, (XUiC_GamePrefSelector Selector, XUiC_ComboBoxList<XUiC_GamePrefSelector.GameOptionValue> Combo)> ModScreen()
    {
        // The windows.xml copied next to the test assembly is read here; ToDictionary throws if
        // two gamepref elements share an id.
        return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Config/XUi_Menu/windows.xml"))
            .Descendants("gamepref").ToDictionary(_element => _element.GetAttribute("id"),
                _element => InitSelector(_element.GetAttribute("id"), _element.GetAttribute("values").Split(',').Select(int.Parse)));
    }

    private static EnumGamePrefs GamePref(XUiC_GamePrefSelector _selector)
    {
        // gamePref is private, so it is read through AccessTools.
        return (EnumGamePrefs)AccessTools.Field(typeof(XUiC_GamePrefSelector), "gamePref").GetValue(_selector);
    }

    [Fact]
    public void InitNumbersWMMSelectorsAndKeepsThemVisible()
    {
        // The asserts expect WMMHeatMap at GamePrefValue + 1 and WMMZombieRage right after it,
        // while the game's own "Last" keeps its enum value.
        var first = WMMCoreHarmony.GamePrefValue + 1;
        var heatMap = InitSelector("WMMHeatMap", new[] { 100 }).Selector;
        var zombieRage = InitSelector("WMMZombieRage", new[] { 0, 1 }).Selector;
        var gameOwn = InitSelector("Last", new[] { 0 }).Selector;

        Assert.Equal((EnumGamePrefs)first, GamePref(heatMap));
        Assert.Equal((EnumGamePrefs)(first + 1), GamePref(zombieRage));
        Assert.Equal("WMMHeatMap", heatMap.ViewComponent.ID);
        Assert.Equal(EnumGamePrefs.Last, GamePref(gameOwn));

        foreach (var selector in new[] { heatMap, zombieRage, gameOwn })
        {
            selector.SetVisible(false);
        }

        // SetVisible(false) hides only the game's own selector.
        Assert.True(heatMap.ViewComponent.IsVisible);
        Assert.True(zombieRage.ViewComponent.IsVisible);
        Assert.False(gameOwn.ViewComponent.IsVisible);
    }

    [Fact]
    public void SetCurrentValueShowsEachStoredOption()
    {
        WMMOptions.GameOptions.CityZombieMultiplier = 3;
        WMMOptions.GameOptions.HeadShotOnly = true;
        WMMOptions.GameOptions.ZombieRage = false;
        WMMOptions.GameOptions.WanderingHordeFrequency = 4;
        WMMOptions.GameOptions.WanderingHordeMultiplier = 2;
        WMMOptions.GameOptions.BiomeRespawnDelay = 70;
        WMMOptions.GameOptions.HeatMap = 110;
        var screen = ModScreen();
        // The HeatMap combo starts off its stored value, so the assert shows that SetCurrentValue
        // moved it.
        screen["WMMHeatMap"].Combo.SelectedIndex = 2;

        foreach (var (selector, _) in screen.Values)
        {
            selector.SetCurrentValue();
        }

        // Booleans show as 1 and 0; the order follows the gamepref elements in windows.xml.
        Assert.Equal(new[] { 3, 1, 0, 4, 2, 70, 75 }, screen.Values.Select(_entry => _entry.Combo.Value.IntValue));
        // 70 is the fourth entry of WMMBiomeRespawnDelay's values list.
        Assert.Equal(3, screen["WMMBiomeRespawnDelay"].Combo.SelectedIndex);
        // None of these stored values counts as default, unlike the stub's
        // IsDefaultValueForGameMode, which always returns true.
        Assert.DoesNotContain(screen.Values, _entry => _entry.Selector.ShowsDefault);
    }

    [Fact]
    public void APickWritesTheOptionAndItsDefaultState()
    {
        var screen = ModScreen();
        var (headShotOnly, headShotOnlyCombo) = screen["WMMHeadShotOnly"];
        var (zombieRage, zombieRageCombo) = screen["WMMZombieRage"];

        // On these 0,1 lists, index 1 means true and index 0 means false.
        headShotOnlyCombo.Pick(1);
        zombieRageCombo.Pick(0);
        Assert.True(WMMOptions.GameOptions.HeadShotOnly);
        Assert.False(WMMOptions.GameOptions.ZombieRage);
        Assert.False(headShotOnly.ShowsDefault);
        Assert.False(zombieRage.IsDefaultValueForGameMode());

        // Picking HeadShotOnly false and ZombieRage true brings both back to what
        // IsDefaultValueForGameMode counts as default.
        headShotOnlyCombo.Pick(0);
        zombieRageCombo.Pick(1);
        Assert.False(WMMOptions.GameOptions.HeadShotOnly);
        Assert.True(WMMOptions.GameOptions.ZombieRage);
        Assert.True(headShotOnly.IsDefaultValueForGameMode());
        Assert.True(zombieRage.IsDefaultValueForGameMode());
    }

    [Fact]
    public void StartingTheGameSavesThePick()
    {
        var heatMap = ModScreen()["WMMHeatMap"].Combo;
        // The pick uses the index of the value 200 in HeatMap's list.
        heatMap.Pick(heatMap.Elements.FindIndex(_value => _value.IntValue == 200));

        // The stub's save only logs, so the file written into this test's Config comes from the
        // mod.
        new XUiC_NewContinueGame().SaveGameOptions();

        Assert.Contains(@"<config name=""HeatMap"" value=""200"" />",
            File.ReadAllText(Path.Combine(Config, "wmm_gameoptions.xml")));
    }
}
