/*
 * Holds the mod's game and video options in static fields, fills them from two XML files under the
 * game's Data/Config folder, and writes them back. Reading a value on WMMOptions.GameOptions or
 * WMMOptions.VideoOptions first runs that class's static constructor, which sets the defaults and
 * then calls LoadWMMConfigs. That call loads both files once, overwriting defaults with any values
 * that parse, and writes a file of current values wherever one is missing. SaveGameOptions and
 * SaveVideoOptions serialize the current fields in the same config/name/value layout that the
 * loaders read. Dictionary extension methods store typed values as strings, and WMMCore exposes a
 * shared GameRandom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// String-keyed dictionary helpers that never throw on a missing key; the Harmony patches use
/// GetString and SetString on selector CustomAttributes to keep a WMM id.
/// </summary>
public static class WMMExtensionMethods
{
    /// <summary>
    /// Returns false both when the key is absent and when the stored text is not "true" or "false"
    /// (case ignored), because a failed TryParse leaves val false.
    /// </summary>
    public static bool GetBool(this Dictionary<string, string> dictionary, string key)
    {
        if (!dictionary.ContainsKey(key)) return false;
        var val = false;
        bool.TryParse(dictionary[key], out val);
        return val;
    }

    /// <summary>
    /// Adds or overwrites the key with "True" or "False", which GetBool parses back.
    /// </summary>
    public static void SetBool(this Dictionary<string, string> dictionary, string key, bool value)
    {
        if (dictionary.ContainsKey(key)) dictionary[key] = value.ToString();
        else dictionary.Add(key, value.ToString());
    }

    /// <summary>
    /// A missing key yields an empty string rather than null, so callers can go straight to
    /// StartsWith or IsNullOrEmpty.
    /// </summary>
    public static string GetString(this Dictionary<string, string> dictionary, string key)
    {
        if (dictionary.ContainsKey(key))
        {
            return dictionary[key];
        }

        return string.Empty;
    }

    /// <summary>
    /// Adds the key or replaces its value; unlike Dictionary.Add it never throws on a duplicate
    /// key.
    /// </summary>
    public static void SetString(this Dictionary<string, string> dictionary, string key, string value)
    {
        if (dictionary.ContainsKey(key)) dictionary[key] = value;
        else dictionary.Add(key, value);
    }
}

public static class WMMCore
{
    public static Dictionary<string, int> BiomeSpawnGamestages = new Dictionary<string, int>();

    private static string StashBackpackFilename = "/StashBackpack.txt";

    static string DataConfigPath = "Data/Config";
    public static GameRandom Random;

    /// <summary>
    /// Creates the shared GameRandom from the game's GameRandomManager the first time WMMCore is
    /// touched, so that manager must already exist by then.
    /// </summary>
    static WMMCore()
    {
        if (Random == null)
        {
            Random = GameRandomManager.Instance.CreateGameRandom();
        }
    }
}

public class WMMOptions
{
    /// <summary>
    /// Set to true before any loading starts, so static constructors that re-enter LoadWMMConfigs
    /// during the load return at once instead of loading again or recursing.
    /// </summary>
    private static bool ConfigsLoaded = false;

    private static string DataConfigPath = "Data/Config";
    private static string GameOptionsFilename = "wmm_gameoptions.xml";
    private static string VideoOptionsFilename = "wmm_videooptions.xml";

    public static bool ReloadUI = false;

    public static string CompassTextureUrl = "@https://i.imgur.com/ktagIqe.png";

    /// <summary>
    /// Loads both files at most once per process. Trace: the first read of GameOptions.HeatMap runs
    /// its static constructor, which sets defaults and calls here; LoadGameOptions sets the fields,
    /// then LoadVideoOptions touches VideoOptions, whose constructor sets its defaults and calls
    /// here again. That call returns at once because ConfigsLoaded is already true, and the video
    /// values are then applied on top of those defaults.
    /// </summary>
    public static void LoadWMMConfigs()
    {
        if (!ConfigsLoaded)
        {
            ConfigsLoaded = true;
            LoadGameOptions();
            LoadVideoOptions();

            Log.Out("WMM Configs Loaded.");
        }
    }

    /// <summary>
    /// Applies each config child of the game options root to GameOptions. Names it does not know,
    /// and elements other than config, are skipped; if the file is missing, one is written from the
    /// current values instead.
    /// </summary>
    private static void LoadGameOptions()
    {
        string path = GameIO.GetGameDir(DataConfigPath);
        // Existence is checked under the game's Data/Config folder, the same folder
        // SaveGameOptions writes to.
        if (File.Exists(path + "/" + GameOptionsFilename))
        {
            var xmlFile = new XmlFile(GameOptionsFilename);
            XElement documentElement = xmlFile.XmlDoc.Root;
            // An empty or childless root throws; when this runs inside a static constructor, the
            // exception reaches the caller as a TypeInitializationException.
            if (documentElement == null || !documentElement.HasElements)
            {
                throw new Exception("No element <wmm_gameoptions> found!");
            }

            foreach (var xelement in documentElement.Elements())
            {
                if (xelement.Name.LocalName.Equals("config"))
                {
                    // Every config element needs both attributes; one missing throws and stops the
                    // load, leaving later entries at their defaults.
                    if (!xelement.HasAttribute("name"))
                    {
                        throw new Exception("Attribute 'name' missing on item");
                    }

                    if (!xelement.HasAttribute("value"))
                    {
                        throw new Exception("Attribute 'value' missing on item");
                    }

                    var value = xelement.GetAttribute("value");
                    switch (xelement.GetAttribute("name"))
                    {
                        case "CityZombieMultiplier":
                            var cityZombieMultiplier = 1;
                            // Unparseable text keeps the current value; parsed values are clamped
                            // to 1..5, so "9" gives 5 and "0" gives 1. The selector patch shows
                            // this value as combo index value - 1.
                            if (int.TryParse(value, out cityZombieMultiplier))
                            {
                                GameOptions.CityZombieMultiplier = cityZombieMultiplier;
                                if (GameOptions.CityZombieMultiplier > 5)
                                    GameOptions.CityZombieMultiplier = 5;
                                else if (GameOptions.CityZombieMultiplier < 1)
                                    GameOptions.CityZombieMultiplier = 1;
                            }

                            break;
                        case "HeadShotOnly":
                            var headShotOnly = false;
                            // bool.TryParse ignores case, so "TRUE" works; any other text keeps
                            // the current value.
                            if (bool.TryParse(value, out headShotOnly))
                            {
                                GameOptions.HeadShotOnly = headShotOnly;
                            }

                            break;
                        case "ZombieRage":
                            var zombieRage = true;
                            if (bool.TryParse(value, out zombieRage))
                            {
                                GameOptions.ZombieRage = zombieRage;
                            }

                            break;
                        case "WanderingHordeFrequency":
                            var wanderingHordeFrequency = 0;
                            if (int.TryParse(value, out wanderingHordeFrequency))
                            {
                                GameOptions.WanderingHordeFrequency = wanderingHordeFrequency;
                                // Clamped to 0..5 rather than 1..5, because the selector patch
                                // uses the value itself as the combo index.
                                if (GameOptions.WanderingHordeFrequency > 5)
                                    GameOptions.WanderingHordeFrequency = 5;
                                else if (GameOptions.WanderingHordeFrequency < 0)
                                    GameOptions.WanderingHordeFrequency = 0;
                            }

                            break;
                        case "WanderingHordeMultiplier":
                            var wanderingHordeMultiplier = 1;
                            if (int.TryParse(value, out wanderingHordeMultiplier))
                            {
                                GameOptions.WanderingHordeMultiplier = wanderingHordeMultiplier;
                                if (GameOptions.WanderingHordeMultiplier > 5)
                                    GameOptions.WanderingHordeMultiplier = 5;
                                else if (GameOptions.WanderingHordeMultiplier < 1)
                                    GameOptions.WanderingHordeMultiplier = 1;
                            }

                            break;
                        case "BiomeRespawnDelay":
                            var biomeRespawnDelay = 100;
                            if (int.TryParse(value, out biomeRespawnDelay))
                            {
                                GameOptions.BiomeRespawnDelay = biomeRespawnDelay;
                                // Out-of-range values are reset to the default rather than
                                // clamped: both 5 and 150 become 100. The 10..100 range matches
                                // the selector index (100 - value) / 10, which runs from 0 to 9.
                                if (GameOptions.BiomeRespawnDelay > 100 || GameOptions.BiomeRespawnDelay < 10)
                                    GameOptions.BiomeRespawnDelay = GameOptions.BiomeRespawnDelayDefault;
                            }

                            break;
                        case "HeatMap":
                            var heatMap = 100;
                            if (int.TryParse(value, out heatMap))
                            {
                                GameOptions.HeatMap = heatMap;
                                // Values outside 25..300 reset to the default of 100; for example
                                // 20 becomes 100, while 300 is kept.
                                if (GameOptions.HeatMap > 300 || GameOptions.HeatMap < 25)
                                    GameOptions.HeatMap = GameOptions.HeatMapDefault;
                            }

                            break;
                    }
                }
            }
        }
        else
        {
            // With no file, writes one holding the current values, which are the GameOptions
            // defaults at this point because the static constructor sets them before any load.
            SaveGameOptions();
        }
    }

    /// <summary>
    /// Same layout and rules as LoadGameOptions, applied to VideoOptions; booleans that fail to
    /// parse keep their current value.
    /// </summary>
    private static void LoadVideoOptions()
    {
        string path = GameIO.GetGameDir(DataConfigPath);
        if (File.Exists(path + "/" + VideoOptionsFilename))
        {
            var xmlFile = new XmlFile(VideoOptionsFilename);
            XElement documentElement = xmlFile.XmlDoc.Root;
            if (documentElement == null || !documentElement.HasElements)
            {
                throw new Exception("No element <wmm_videooptions> found!");
            }

            foreach (var xelement in documentElement.Elements())
            {
                if (xelement.Name.LocalName.Equals("config"))
                {
                    if (!xelement.HasAttribute("name"))
                    {
                        throw new Exception("Attribute 'name' missing on item");
                    }

                    if (!xelement.HasAttribute("value"))
                    {
                        throw new Exception("Attribute 'value' missing on item");
                    }

                    var value = xelement.GetAttribute("value");
                    switch (xelement.GetAttribute("name"))
                    {
                        case "ShowCrosshair":
                            var showCrosshair = false;
                            if (bool.TryParse(value, out showCrosshair))
                                VideoOptions.ShowCrosshair = showCrosshair;
                            break;
                        case "CrosshairColor":
                            // Colour text goes through GetColor, so unreadable text sets the
                            // default colour instead of keeping the current one.
                            VideoOptions.CrosshairColor = GetColor(value);
                            break;
                        case "ShowActivationText":
                            var showActivationText = false;
                            if (bool.TryParse(value, out showActivationText))
                                VideoOptions.ShowActivationText = showActivationText;
                            break;
                        case "ShowOnScreenSprites":
                            var showOnScreenSprites = false;
                            if (bool.TryParse(value, out showOnScreenSprites))
                                VideoOptions.ShowOnScreenSprites = showOnScreenSprites;
                            break;
                        case "ShowZombieHealthBar":
                            var showZombieHealthBar = false;
                            if (bool.TryParse(value, out showZombieHealthBar))
                                VideoOptions.ShowZombieHealthBar = showZombieHealthBar;
                            break;
                        case "ShowXPPopUp":
                            var showXPPopUp = false;
                            if (bool.TryParse(value, out showXPPopUp))
                                VideoOptions.ShowXPPopUp = showXPPopUp;
                            break;
                    }
                }
            }
        }
        else
        {
            // With no video file, writes one from the current values, which are the defaults here.
            SaveVideoOptions();
        }
    }

    /// <summary>
    /// The constants are the values the static constructor starts from, and the selector default
    /// check compares against them. The live fields are public and are written by the loader and by
    /// the Harmony selector patch.
    /// </summary>
    public static class GameOptions
    {
        public const int CityZombieMultiplierDefault = 1;
        public const bool HeadShotOnlyDefault = false;
        public const bool ZombieRageDefault = true;
        public const int WanderingHordeFrequencyDefault = 0;
        public const int WanderingHordeMultiplierDefault = 1;
        public const int BiomeRespawnDelayDefault = 100;
        public const int HeatMapDefault = 100;

        public static int CityZombieMultiplier;
        public static bool HeadShotOnly;
        public static bool ZombieRage;
        public static int WanderingHordeFrequency;
        public static int WanderingHordeMultiplier;
        public static int BiomeRespawnDelay;
        public static int HeatMap;

        /// <summary>
        /// Defaults are set first and the load runs afterward, so values from the file overwrite
        /// them; in the reverse order the loaded values would be lost.
        /// </summary>
        static GameOptions()
        {
            CityZombieMultiplier = CityZombieMultiplierDefault;
            HeadShotOnly = HeadShotOnlyDefault;
            ZombieRage = ZombieRageDefault;
            WanderingHordeFrequency = WanderingHordeFrequencyDefault;
            WanderingHordeMultiplier = WanderingHordeMultiplierDefault;
            BiomeRespawnDelay = BiomeRespawnDelayDefault;
            HeatMap = HeatMapDefault;

            LoadWMMConfigs();
        }
    }

    public static class VideoOptions
    {
        public const bool ShowCrosshairDefault = true;
        /// <summary>
        /// A static field rather than a const because Color is a struct; GetColor also returns it
        /// as its fallback for unreadable text.
        /// </summary>
        public static Color CrosshairColorDefault = Color.white;
        public const bool ShowActivationTextDefault = true;
        public const bool ShowOnScreenSpritesDefault = false;
        public const bool ShowZombieHealthBarDefault = false;
        public const bool ShowXPPopUpDefault = false;

        public static bool ShowCrosshair;
        public static Color CrosshairColor;
        public static bool ShowActivationText;
        public static bool ShowOnScreenSprites;
        public static bool ShowZombieHealthBar;
        public static bool ShowXPPopUp;

        /// <summary>
        /// Same order as GameOptions: defaults first, then the shared one-time load.
        /// </summary>
        static VideoOptions()
        {
            ShowCrosshair = ShowCrosshairDefault;
            CrosshairColor = CrosshairColorDefault;
            ShowActivationText = ShowActivationTextDefault;
            ShowOnScreenSprites = ShowOnScreenSpritesDefault;
            ShowZombieHealthBar = ShowZombieHealthBarDefault;
            ShowXPPopUp = ShowXPPopUpDefault;

            LoadWMMConfigs();
        }
    }

    /// <summary>
    /// Writes every game option as a config element with name and value under wmm_gameoptions, logs
    /// the XML and overwrites the file. The names come from nameof, so they match the case labels
    /// LoadGameOptions switches on only while the field names and those labels stay equal.
    /// </summary>
    public static void SaveGameOptions()
    {
        var xmlDocument = new XmlDocument();
        var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDocument.InsertBefore(xmlDeclaration, xmlDocument.DocumentElement);
        var parentNode = xmlDocument.AppendChild(xmlDocument.CreateElement("wmm_gameoptions"));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(GameOptions.CityZombieMultiplier),
            GameOptions.CityZombieMultiplier.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(GameOptions.HeadShotOnly),
            GameOptions.HeadShotOnly.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(GameOptions.ZombieRage),
            GameOptions.ZombieRage.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(GameOptions.WanderingHordeFrequency),
            GameOptions.WanderingHordeFrequency.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(GameOptions.WanderingHordeMultiplier),
            GameOptions.WanderingHordeMultiplier.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(GameOptions.BiomeRespawnDelay),
            GameOptions.BiomeRespawnDelay.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(GameOptions.HeatMap),
            GameOptions.HeatMap.ToString()));
        Log.Out(SerializeToString(xmlDocument));
        var path = GameIO.GetGameDir(DataConfigPath) + "/" + GameOptionsFilename;
        File.WriteAllText(path, SerializeToString(xmlDocument), System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Used for both option kinds. Values are lowercased, so "True" becomes "true", which
    /// bool.TryParse accepts either way, and a saved colour such as "FFFFFFFF" becomes "ffffffff".
    /// </summary>
    private static XmlElement CreateXMLGameOptionChild(XmlDocument xmlDocument, string name, string value)
    {
        var xelement = xmlDocument.CreateElement("config");
        var xname = xmlDocument.CreateAttribute("name");
        xname.Value = name;
        xelement.Attributes.Append(xname);
        var xValue = xmlDocument.CreateAttribute("value");
        xValue.Value = value.ToLower();
        xelement.Attributes.Append(xValue);

        return xelement;
    }

    /// <summary>
    /// Renders the whole document, declaration included, to a string through an XmlTextWriter that
    /// writes into a StringWriter.
    /// </summary>
    private static string SerializeToString(XmlDocument xmlDocument)
    {
        string xmlString;
        using (var stringWriter = new StringWriter())
        {
            using (var xmlTextWriter = new XmlTextWriter(stringWriter))
            {
                xmlDocument.WriteTo(xmlTextWriter);
                xmlString = stringWriter.ToString();
            }
        }

        return xmlString;
    }

    /// <summary>
    /// Video counterpart of SaveGameOptions. The colour is saved as eight hex digits, RRGGBBAA with
    /// no '#', which GetColor reads back on its first attempt because that attempt adds the '#'.
    /// </summary>
    public static void SaveVideoOptions()
    {
        var xmlDocument = new XmlDocument();
        var xmlDeclaration = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDocument.InsertBefore(xmlDeclaration, xmlDocument.DocumentElement);
        var parentNode = xmlDocument.AppendChild(xmlDocument.CreateElement("wmm_videooptions"));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(VideoOptions.ShowCrosshair),
            VideoOptions.ShowCrosshair.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(VideoOptions.CrosshairColor),
            ColorUtility.ToHtmlStringRGBA(VideoOptions.CrosshairColor)));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(VideoOptions.ShowActivationText),
            VideoOptions.ShowActivationText.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(VideoOptions.ShowOnScreenSprites),
            VideoOptions.ShowOnScreenSprites.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(VideoOptions.ShowZombieHealthBar),
            VideoOptions.ShowZombieHealthBar.ToString()));
        parentNode.AppendChild(CreateXMLGameOptionChild(xmlDocument, nameof(VideoOptions.ShowXPPopUp),
            VideoOptions.ShowXPPopUp.ToString()));
        Log.Out(SerializeToString(xmlDocument));
        var path = GameIO.GetGameDir(DataConfigPath) + "/" + VideoOptionsFilename;
        File.WriteAllText(path, SerializeToString(xmlDocument), System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Tries the text as hex with '#' added first, then as-is (for named colours or text that
    /// already has '#'), and then as a comma list. The comma list fills channels by position, so
    /// "1,0,0" sets r, g and b and keeps alpha from what the earlier parse attempts left; parts
    /// past the fourth are ignored. Any part that is not an integer, or text that is none of these
    /// forms, returns white.
    /// </summary>
    private static Color GetColor(string color)
    {
        var parsedColor = VideoOptions.CrosshairColorDefault;
        if (!ColorUtility.TryParseHtmlString($"#{color}", out parsedColor))
        {
            if (!ColorUtility.TryParseHtmlString(color, out parsedColor))
            {
                if (color.Contains(','))
                {
                    var rgba = color.Split(',');
                    for (var x = 0; x < rgba.Length && x < 4; x++)
                    {
                        var value = 0;
                        if (int.TryParse(rgba[x], out value))
                        {
                            // Unity's Color indexer maps 0..3 to r, g, b and a. The text is stored
                            // without scaling, so "1,0,0" gives r = 1, while "255,0,0" gives r =
                            // 255.
                            parsedColor[x] = float.Parse(rgba[x]);
                        }
                        else return VideoOptions.CrosshairColorDefault;
                    }
                }
                else return VideoOptions.CrosshairColorDefault;
            }
        }

        return parsedColor;
    }
}
