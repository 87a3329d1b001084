// Plays the game's part to start the mod: run it from the game folder, with picks as id=value.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

var modFolder = AppContext.BaseDirectory;
// The mod's assembly is loaded from the folder this program runs from, while the current folder
// serves as the game folder.
var mod = Assembly.LoadFrom(Path.Combine(modFolder, "WMMCore.dll"));
// As the game does, an instance of each non-abstract IModApi type is made and started, so the
// mod's patches are in place before any selector below is built.
foreach (var type in mod.GetTypes().Where(_type => typeof(IModApi).IsAssignableFrom(_type) && !_type.IsAbstract))
{
    ((IModApi)Activator.CreateInstance(type)).InitMod(new Mod());
}

var screen = XDocument.Load(Path.Combine(modFolder, "Config/XUi_Menu/windows.xml")).Descendants("gamepref")
    .Select(_element =>
    {
        var combo = new XUiC_ComboBoxList<XUiC_GamePrefSelector.GameOptionValue>();
        combo.Elements.AddRange(_element.GetAttribute("values").Split(',')
            .Select(_value => new XUiC_GamePrefSelector.GameOptionValue { IntValue = int.Parse(_value) }));
        return (Selector: new XUiC_GamePrefSelector(new XUiView(_element.GetAttribute("id")), combo), Combo: combo);
    }).ToList();

foreach (var (selector, _) in screen)
{
    // The stub's own Init parses the view id as an EnumGamePrefs, which has no member for the
    // mod's ids such as WMMHeatMap.
    selector.Init();
    // The game hides a pref that its game mode doesn't know.
    selector.SetVisible(false);
    selector.SetCurrentValue();
}

foreach (var pick in args.Select(_arg => _arg.Split('=')))
{
    // Single throws when no selector, or more than one, has that id; a value missing from the list
    // gives index -1, and Pick then throws when it reads Value.
    var combo = screen.Single(_entry => _entry.Selector.ViewComponent.ID == pick[0]).Combo;
    combo.Pick(combo.Elements.FindIndex(_value => _value.IntValue == int.Parse(pick[1])));
}

foreach (var (selector, combo) in screen)
{
    Console.WriteLine($"{selector.ViewComponent.ID} = {combo.Value.IntValue}, default: {selector.ShowsDefault}, visible: {selector.ViewComponent.IsVisible}");
}

// The stub only logs here; with the mod's patches in place the picks also land in
// wmm_gameoptions.xml under Data/Config.
new XUiC_NewContinueGame().SaveGameOptions();
