/*
 * Harmony patches that let game-pref selectors in the UI whose view id starts with "WMM" drive
 * WMMOptions.GameOptions instead of a real game preference. InitMod applies every patch in the
 * assembly. At Init the WMM id is copied into the selector's CustomAttributes, and the later
 * patches recognise WMM selectors by that stored id, so Init must run before they can tell them
 * apart. Value changes write into GameOptions, SetCurrentValue turns GameOptions back into a combo
 * index, the default check compares against the GameOptions defaults, and saving the game's
 * options also saves the WMM file.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

public class WMMCoreHarmony
{
    private const string WMMGamePrefSelectorId = "WMMGamePrefSelectorId";
    /// <summary>
    /// Counter for synthetic gamePref values; each WMM selector's Init raises it by one, so the
    /// first gets 501 and the next 502, for the life of the process.
    /// </summary>
    public static int GamePrefValue = 500;

    /// <summary>
    /// True only for selectors whose Init stored a WMM id; other selectors have no entry, and
    /// GetString returns an empty string for them.
    /// </summary>
    static bool IsWMMGameOption(XUiC_GamePrefSelector __instance)
    {
        var id = __instance.CustomAttributes.GetString(WMMGamePrefSelectorId);
        return !string.IsNullOrEmpty(id) && id.StartsWith("WMM");
    }

    public class WMMCoreHarmony_Init : IModApi
    {
        /// <summary>
        /// Turns off stack traces for Log and Warning messages, then applies every
        /// Harmony-attributed class in this assembly under an id taken from this type's name.
        /// </summary>
        public void InitMod(Mod _modInstance)
        {
            Log.Out(" Loading Patch: " + GetType());
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
            var harmony = new Harmony(GetType().ToString());
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }
    }

    // Add children to GameOptions XML. 'gamePref' cannot be a child element, so add a custom attribute with the value, 
    [HarmonyPatch(typeof(XUiC_GamePrefSelector))]
    [HarmonyPatch("Init")]
    [HarmonyPatch(new Type[] { })]
    public class PatchXUiC_GamePrefSelectorInit
    {
        // Runs before the original Init. For a WMM view it saves the real id under the custom key
        // and sets the view's private id field to "Last", so the original Init works with that id
        // instead; returning true lets the original run.
        private static bool Prefix(XUiC_GamePrefSelector __instance)
        {
            if (__instance.ViewComponent.ID.StartsWith("WMM"))
            {
                __instance.CustomAttributes.SetString(WMMGamePrefSelectorId, __instance.ViewComponent.ID);
                AccessTools.Field(typeof(XUiView), "id").SetValue(__instance.ViewComponent, "Last");
            }

            return true;
        }

        // After the original Init, gives the selector a unique gamePref value cast from the
        // counter and puts the WMM id back on the view. Non-WMM selectors have no stored id, so
        // the empty string fails StartsWith.
        private static void Postfix(XUiC_GamePrefSelector __instance, ref EnumGamePrefs ___gamePref)
        {
            var id = __instance.CustomAttributes.GetString(WMMGamePrefSelectorId);
            if (id.StartsWith("WMM"))
            {
                GamePrefValue++;
                ___gamePref = (EnumGamePrefs)GamePrefValue;
                AccessTools.Field(typeof(XUiView), "id").SetValue(__instance.ViewComponent, id);
            }
        }
    }

    [HarmonyPatch(typeof(XUiC_GamePrefSelector))]
    [HarmonyPatch("SetVisible")]
    [HarmonyPatch(new[] { typeof(bool) })]
    public class PatchXUiC_GamePrefSelectorSetVisible
    {
        // WMM selectors are always shown, whatever _visible asks for, and the original method is
        // skipped.
        private static bool Prefix(XUiC_GamePrefSelector __instance, ref bool _visible)
        {
            if (IsWMMGameOption(__instance))
            {
                __instance.ViewComponent.IsVisible = true;
                return false;
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(XUiC_GamePrefSelector))]
    [HarmonyPatch("ControlCombo_OnValueChanged")]
    [HarmonyPatch(new[]
        {
            typeof(XUiController), typeof(XUiC_GamePrefSelector.GameOptionValue),
            typeof(XUiC_GamePrefSelector.GameOptionValue)
        }
    )]
    public class PatchXUiC_GamePrefSelectorControlCombo_OnValueChanged
    {
        // Writes the combo's new IntValue straight into GameOptions, with 1 meaning true for the
        // booleans and no range check at this point. It then calls the private CheckDefaultValue
        // by reflection and skips the original handler. An unknown WMM id changes no option but
        // still runs the check.
        private static bool Prefix(XUiC_GamePrefSelector __instance, XUiController _sender,
            XUiC_GamePrefSelector.GameOptionValue _oldValue, XUiC_GamePrefSelector.GameOptionValue _newValue)
        {
            if (!IsWMMGameOption(__instance))
                return true;

            var id = __instance.CustomAttributes.GetString(WMMGamePrefSelectorId);
            switch (id)
            {
                case "WMMCityZombieMultiplier":
                    WMMOptions.GameOptions.CityZombieMultiplier = _newValue.IntValue;
                    break;
                case "WMMHeadShotOnly":
                    WMMOptions.GameOptions.HeadShotOnly = _newValue.IntValue == 1;
                    break;
                case "WMMZombieRage":
                    WMMOptions.GameOptions.ZombieRage = _newValue.IntValue == 1;
                    break;
                case "WMMWanderingHordeFrequency":
                    WMMOptions.GameOptions.WanderingHordeFrequency = _newValue.IntValue;
                    break;
                case "WMMWanderingHordeMultiplier":
                    WMMOptions.GameOptions.WanderingHordeMultiplier = _newValue.IntValue;
                    break;
                case "WMMBiomeRespawnDelay":
                    WMMOptions.GameOptions.BiomeRespawnDelay = _newValue.IntValue;
                    break;
                case "WMMHeatMap":
                    WMMOptions.GameOptions.HeatMap = _newValue.IntValue;
                    break;
            }

            AccessTools.Method(typeof(XUiC_GamePrefSelector), "CheckDefaultValue")
                .Invoke(__instance, new object[] { });

            return false;
        }
    }


    [HarmonyPatch(typeof(XUiC_GamePrefSelector))]
    [HarmonyPatch("SetCurrentValue")]
    [HarmonyPatch(new Type[] { })]
    public class PatchXUiC_GamePrefSelectorSetCurrentValue
    {
        // Reverse of the change handler: turns each option into a combo index. Multipliers use
        // value - 1 (3 gives index 2), frequency uses the value itself, and booleans map true to
        // 1.
        private static bool Prefix(XUiC_GamePrefSelector __instance,
            ref XUiC_ComboBoxList<XUiC_GamePrefSelector.GameOptionValue> ___controlCombo)
        {
            if (!IsWMMGameOption(__instance))
                return true;

            var id = __instance.CustomAttributes.GetString(WMMGamePrefSelectorId);
            switch (id)
            {
                case "WMMCityZombieMultiplier":
                    ___controlCombo.SelectedIndex = WMMOptions.GameOptions.CityZombieMultiplier - 1;
                    break;
                case "WMMHeadShotOnly":
                    ___controlCombo.SelectedIndex = WMMOptions.GameOptions.HeadShotOnly ? 1 : 0;
                    break;
                case "WMMZombieRage":
                    ___controlCombo.SelectedIndex = WMMOptions.GameOptions.ZombieRage ? 1 : 0;
                    break;
                case "WMMWanderingHordeFrequency":
                    ___controlCombo.SelectedIndex = WMMOptions.GameOptions.WanderingHordeFrequency;
                    break;
                case "WMMWanderingHordeMultiplier":
                    ___controlCombo.SelectedIndex = WMMOptions.GameOptions.WanderingHordeMultiplier - 1;
                    break;
                case "WMMBiomeRespawnDelay":
                    // Integer division: 100 gives 0, 70 gives 3, 10 gives 9 and 75 gives 2.
                    ___controlCombo.SelectedIndex = (100 - WMMOptions.GameOptions.BiomeRespawnDelay) / 10;
                    break;
                case "WMMHeatMap":
                    // Searches from index 1 for an entry whose IntValue equals HeatMap; if none
                    // matches, the selection stays as it was.
                    for (int i = 1; i < ___controlCombo.Elements.Count; i++)
                    {
                        if (___controlCombo.Elements[i].IntValue != WMMOptions.GameOptions.HeatMap) continue;
                        ___controlCombo.SelectedIndex = i;
                        break;
                    }
                    break;
            }

            AccessTools.Method(typeof(XUiC_GamePrefSelector), "CheckDefaultValue")
                .Invoke(__instance, new object[] { });
            return false;
        }
    }

    [HarmonyPatch(typeof(XUiC_GamePrefSelector))]
    [HarmonyPatch("IsDefaultValueForGameMode")]
    [HarmonyPatch(new Type[] { })]
    public class PatchXUiC_GamePrefSelectorIsDefaultValueForGameMode
    {
        // Sets __result by comparing the combo's current IntValue with the option's default, and
        // skips the original. The booleans compare with 1 directly: HeadShotOnly counts as default
        // when not 1 (off), and ZombieRage when 1 (on).
        private static bool Prefix(XUiC_GamePrefSelector __instance, ref bool __result)
        {
            if (!IsWMMGameOption(__instance))
                return true;

            // controlCombo is a private field, so it is read here by reflection rather than
            // through Harmony field injection.
            var controlCombo = AccessTools.Field(typeof(XUiC_GamePrefSelector), "controlCombo").GetValue(__instance) as XUiC_ComboBoxList<XUiC_GamePrefSelector.GameOptionValue>;
            var id = __instance.CustomAttributes.GetString(WMMGamePrefSelectorId);
            switch (id)
            {
                case "WMMCityZombieMultiplier":
                    __result = (controlCombo.Value.IntValue == WMMOptions.GameOptions.CityZombieMultiplierDefault);
                    break;
                case "WMMHeadShotOnly":
                    __result = controlCombo.Value.IntValue != 1;
                    break;
                case "WMMZombieRage":
                    __result = (controlCombo.Value.IntValue == 1);
                    break;
                case "WMMWanderingHordeFrequency":
                    __result = (controlCombo.Value.IntValue == WMMOptions.GameOptions.WanderingHordeFrequencyDefault);
                    break;
                case "WMMWanderingHordeMultiplier":
                    __result = (controlCombo.Value.IntValue == WMMOptions.GameOptions.WanderingHordeMultiplierDefault);
                    break;
                case "WMMBiomeRespawnDelay":
                    __result = (controlCombo.Value.IntValue == WMMOptions.GameOptions.BiomeRespawnDelayDefault);
                    break;
                case "WMMHeatMap":
                    __result = (controlCombo.Value.IntValue == WMMOptions.GameOptions.HeatMapDefault);
                    break;
            }

            return false;
        }
    }

    [HarmonyPatch(typeof(XUiC_NewContinueGame))]
    [HarmonyPatch("SaveGameOptions")]
    [HarmonyPatch(new Type[] { })]
    public class PatchXUiC_NewContinueGameSaveGameOptions
    {
        // After the game saves its own options, writes the current GameOptions to the WMM file as
        // well; this is how selector changes persist between sessions.
        private static void Postfix(XUiC_NewContinueGame __instance)
        {
            Log.Out("SaveGameOptions");
            WMMOptions.SaveGameOptions();
        }
    }
}
