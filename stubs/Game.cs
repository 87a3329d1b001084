// Stand-in for the game that hosts the mod, which can't be had here: only the types and members that
// the mod uses. The game folder is the folder the game was started in; the screen types keep the
// names that the mod's Harmony patches look up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

public interface IModApi
{
    void InitMod(Mod _modInstance);
}

public class Mod
{
}

public static class Log
{
    public static void Out(string _text)
    {
        Console.WriteLine(_text);
    }
}

public static class GameIO
{
    /// <summary>
    /// The folder below the game folder, made where it is missing.
    /// </summary>
    public static string GetGameDir(string _relDir)
    {
        return Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), _relDir)).FullName;
    }
}

public class XmlFile
{
    public XDocument XmlDoc;

    /// <summary>
    /// Loads the file of that name from the game's Data/Config.
    /// </summary>
    public XmlFile(string _fileName)
    {
        XmlDoc = XDocument.Load(Path.Combine(GameIO.GetGameDir("Data/Config"), _fileName));
    }
}

public static class XElementExtensions
{
    public static bool HasAttribute(this XElement _element, string _name)
    {
        return _element.Attribute(_name) != null;
    }

    public static string GetAttribute(this XElement _element, string _name)
    {
        return _element.Attribute(_name)?.Value ?? string.Empty;
    }
}

public class GameRandom
{
}

public class GameRandomManager
{
    public static GameRandomManager Instance = new GameRandomManager();

    public GameRandom CreateGameRandom()
    {
        return new GameRandom();
    }
}

public enum EnumGamePrefs
{
    Last
}

public class XUiView
{
    private string id;

    public bool IsVisible = true;

    public XUiView(string _id)
    {
        id = _id;
    }

    public string ID => id;
}

public class XUiController
{
    public XUiView ViewComponent;

    public Dictionary<string, string> CustomAttributes = new Dictionary<string, string>();
}

public class XUiC_ComboBoxList<T> : XUiController
{
    public List<T> Elements = new List<T>();

    public int SelectedIndex;

    public event Action<XUiController, T, T> OnValueChanged;

    public T Value => Elements[SelectedIndex];

    /// <summary>
    /// A player's click: selects the element and tells the listener the old and new value.
    /// </summary>
    public void Pick(int _index)
    {
        var oldValue = Value;
        SelectedIndex = _index;
        OnValueChanged?.Invoke(this, oldValue, Value);
    }
}

/// <summary>
/// A selector of one game preference on the new-game options screen. The stand-in keeps no
/// preferences of the game, so a game's own selector always counts as its default.
/// </summary>
public class XUiC_GamePrefSelector : XUiController
{
    public struct GameOptionValue
    {
        public int IntValue;
    }

    private EnumGamePrefs gamePref;
    private XUiC_ComboBoxList<GameOptionValue> controlCombo;

    /// <summary>
    /// What the screen shows of the selector's value: whether it is the game mode's default.
    /// </summary>
    public bool ShowsDefault;

    public XUiC_GamePrefSelector(XUiView _view, XUiC_ComboBoxList<GameOptionValue> _controlCombo)
    {
        ViewComponent = _view;
        controlCombo = _controlCombo;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init()
    {
        gamePref = Enum.Parse<EnumGamePrefs>(ViewComponent.ID);
        controlCombo.OnValueChanged += ControlCombo_OnValueChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetVisible(bool _visible)
    {
        ViewComponent.IsVisible = _visible;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ControlCombo_OnValueChanged(XUiController _sender, GameOptionValue _oldValue, GameOptionValue _newValue)
    {
        CheckDefaultValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCurrentValue()
    {
        CheckDefaultValue();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsDefaultValueForGameMode()
    {
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckDefaultValue()
    {
        ShowsDefault = IsDefaultValueForGameMode();
    }
}

public class XUiC_NewContinueGame : XUiController
{
    /// <summary>
    /// Stands for the game saving its own options when a new game starts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGameOptions()
    {
        Log.Out("Game options saved.");
    }
}
