/*
 * Checks how the mod's options are read and written. The string dictionary helpers are checked on
 * their own. The game options file is loaded once by the options' static constructor inside a
 * folder arranged before any test runs. Malformed game files are checked, as are the forms of
 * crosshair colour in the video file, and a save followed by a load must give back the saved
 * values. Each test class gets a fresh game folder from GameFolderTest, which puts the option
 * fields back afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

public class DictionaryHelperTests
{
    [Fact]
    public void MissingKeysAndUnparsableValuesGiveDefaultsAndSetsOverwrite()
    {
        var dictionary = new Dictionary<string, string> { ["flag"] = "yes" };

        // "yes" does not parse as a bool, so it gives false, the same as a missing key.
        Assert.False(dictionary.GetBool("flag"));
        Assert.False(dictionary.GetBool("missing"));
        Assert.Equal(string.Empty, dictionary.GetString("missing"));

        dictionary.SetBool("flag", true);
        dictionary.SetString("name", "first");
        // A second set of the same key replaces the first value rather than failing on a
        // duplicate.
        dictionary.SetString("name", "second");
        Assert.True(dictionary.GetBool("flag"));
        Assert.Equal("second", dictionary.GetString("name"));
    }
}

public class GameOptionsFileTests : GameFolderTest
{
    /// <summary>
    /// This is the folder used for the one-time static load, kept apart from each test's own
    /// Config.
    /// </summary>
    private static string firstUseConfig;

    /// <summary>
    /// Arranges the game folder before anything uses the options, then uses them first.
    /// </summary>
    [ModuleInitializer]
    internal static void FirstUse()
    {
        // A module initializer runs before any test class is built, so this folder is the current
        // one when GameOptions first loads; later tests move the current folder elsewhere.
        firstUseConfig = CreateGameFolder();
        // The file mixes out-of-range, repeated, unparsable and unknown entries, along with an
        // <option> element; the asserts in the test below pin what the loader makes of each.
        File.WriteAllText(Path.Combine(firstUseConfig, "wmm_gameoptions.xml"),
            @"<wmm_gameoptions>
                <config name=""CityZombieMultiplier"" value=""9"" />
                <config name=""WanderingHordeMultiplier"" value=""3"" />
                <config name=""WanderingHordeMultiplier"" value=""-1"" />
                <config name=""WanderingHordeFrequency"" value=""2"" />
                <config name=""HeadShotOnly"" value=""TRUE"" />
                <config name=""ZombieRage"" value=""maybe"" />
                <config name=""BiomeRespawnDelay"" value=""70"" />
                <config name=""BiomeRespawnDelay"" value=""abc"" />
                <config name=""HeatMap"" value=""200"" />
                <config name=""HeatMap"" value=""400"" />
                <config name=""HeatMap"" value=""abc"" />
                <config name=""Unknown"" value=""1"" />
                <option name=""CityZombieMultiplier"" value=""2"" />
            </wmm_gameoptions>");
        // This forces the static constructor now, while the current folder is still
        // firstUseConfig, since it runs only once per process.
        RuntimeHelpers.RunClassConstructor(typeof(WMMOptions.GameOptions).TypeHandle);
    }

    [Fact]
    public void FirstUseReadsTheFileByItsRulesAndWritesTheMissingVideoFile()
    {
        // CityZombieMultiplier ends at 5, neither the 9 of its <config> nor the 2 of the <option>
        // element.
        Assert.Equal(5, WMMOptions.GameOptions.CityZombieMultiplier);
        Assert.Equal(1, WMMOptions.GameOptions.WanderingHordeMultiplier);
        Assert.Equal(2, WMMOptions.GameOptions.WanderingHordeFrequency);
        Assert.True(WMMOptions.GameOptions.HeadShotOnly);
        // "TRUE" parses regardless of case, and "maybe" still leaves ZombieRage true.
        Assert.True(WMMOptions.GameOptions.ZombieRage);
        Assert.Equal(70, WMMOptions.GameOptions.BiomeRespawnDelay);
        Assert.Equal(100, WMMOptions.GameOptions.HeatMap);

        // No video file was written into this folder, yet one exists after first use, holding the
        // default switches and colour.
        var videoFile = File.ReadAllText(Path.Combine(firstUseConfig, "wmm_videooptions.xml"));
        Assert.Contains(@"<config name=""ShowCrosshair"" value=""true"" />", videoFile);
        // The stored colour is lower-case hex without '#', unlike the upper case of
        // ToHtmlStringRGBA.
        Assert.Contains(@"<config name=""CrosshairColor"" value=""ffffffff"" />", videoFile);
    }

    /// <summary>
    /// An empty root element still gives the message that the root was not found.
    /// </summary>
    [Theory]
    [InlineData("<wmm_gameoptions />", "No element <wmm_gameoptions> found!")]
    [InlineData(@"<wmm_gameoptions><config value=""2"" /></wmm_gameoptions>", "Attribute 'name' missing on item")]
    [InlineData(@"<wmm_gameoptions><config name=""HeatMap"" /></wmm_gameoptions>", "Attribute 'value' missing on item")]
    public void AMalformedFileThrows(string _file, string _message)
    {
        File.WriteAllText(Path.Combine(Config, "wmm_gameoptions.xml"), _file);

        // Load goes through reflection, so the loader's exception arrives wrapped in
        // TargetInvocationException and its message is read from InnerException.
        var exception = Assert.Throws<TargetInvocationException>(() => Load("LoadGameOptions"));
        Assert.Equal(_message, exception.InnerException.Message);
    }
}

public class VideoOptionsFileTests : GameFolderTest
{
    /// <summary>
    /// The cases cover 8 hex digits without '#', a colour name, and a comma list whose fifth number
    /// is dropped; "1,x,0" does not parse and gives white.
    /// </summary>
    [Theory]
    [InlineData("ff000033", "FF000033")]
    [InlineData("red", "FF0000FF")]
    [InlineData("0,1,0,1,5", "00FF00FF")]
    [InlineData("1,x,0", "FFFFFFFF")]
    public void LoadingReadsTheSwitchesAndEachFormOfColour(string _color, string _expected)
    {
        File.WriteAllText(Path.Combine(Config, "wmm_videooptions.xml"),
            $@"<wmm_videooptions>
                <config name=""ShowCrosshair"" value=""False"" />
                <config name=""ShowXPPopUp"" value=""true"" />
                <config name=""ShowActivationText"" value=""no"" />
                <config name=""CrosshairColor"" value=""{_color}"" />
            </wmm_videooptions>");
        // The colour is zeroed first, so FFFFFFFF can only come from the loader setting white.
        WMMOptions.VideoOptions.CrosshairColor = default;

        Load("LoadVideoOptions");

        // "False" is read regardless of case, while "no" does not parse and ShowActivationText
        // still reads true.
        Assert.False(WMMOptions.VideoOptions.ShowCrosshair);
        Assert.True(WMMOptions.VideoOptions.ShowXPPopUp);
        Assert.True(WMMOptions.VideoOptions.ShowActivationText);
        Assert.Equal(_expected, ColorUtility.ToHtmlStringRGBA(WMMOptions.VideoOptions.CrosshairColor));
    }
}

public class SaveOptionsTests : GameFolderTest
{
    [Fact]
    public void SavedOptionsLoadBack()
    {
        WMMOptions.GameOptions.HeatMap = 250;
        WMMOptions.GameOptions.HeadShotOnly = false;
        WMMOptions.VideoOptions.CrosshairColor = new Color(1f, 0f, 0f, 0.2f);
        WMMOptions.VideoOptions.ShowZombieHealthBar = true;
        WMMOptions.SaveGameOptions();
        WMMOptions.SaveVideoOptions();
        // Other values are put in after the save, so the asserts can only pass when the load reads
        // the files back.
        WMMOptions.GameOptions.HeatMap = 100;
        WMMOptions.GameOptions.HeadShotOnly = true;
        WMMOptions.VideoOptions.CrosshairColor = Color.white;
        WMMOptions.VideoOptions.ShowZombieHealthBar = false;

        Load("LoadGameOptions");
        Load("LoadVideoOptions");

        Assert.Equal(250, WMMOptions.GameOptions.HeatMap);
        Assert.False(WMMOptions.GameOptions.HeadShotOnly);
        // Alpha 0.2 × 255 = 51, which is 0x33, so red at 0.2 alpha comes back as FF000033.
        Assert.Equal("FF000033", ColorUtility.ToHtmlStringRGBA(WMMOptions.VideoOptions.CrosshairColor));
        Assert.True(WMMOptions.VideoOptions.ShowZombieHealthBar);
        Assert.Contains(@"<config name=""CrosshairColor"" value=""ff000033"" />",
            File.ReadAllText(Path.Combine(Config, "wmm_videooptions.xml")));
    }
}
