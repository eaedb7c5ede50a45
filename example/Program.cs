// The host: loads the plug-in as BepInEx does and plays the game's part over the stand-ins in
// stubs/, reading the player's actions from standard input, one a line.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using ShieldGeneratorCustomizer;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The manager object plays BepInEx's part: adding the plug-in component runs its Awake at once,
// before any game object exists.
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<Plugin>();

// Both the static local player and the host's own reference point at the one player whose hover
// and messages the rest of the session uses.
Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
ShieldGenerator[] generators = { NewGenerator("Shield generator 1"), NewGenerator("Shield generator 2") };
// A Font only needs to be created to be found: it joins the loaded objects that
// Resources.FindObjectsOfTypeAll returns, and the tests expect the panel text to use a loaded
// Averia font over Arial.
new Font("AveriaSansLibre-Bold");
var camera = new GameObject("Main Camera");
camera.AddComponent<GameCamera>();
// AddComponent runs the dome effect's Awake at once, so the printed distance is the one left after
// that Awake; the tests expect it raised to at least 500.
Console.WriteLine($"Dome draw distance: {camera.AddComponent<ShieldDomeImageEffect>().m_drawDistance}");

string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine($"> {line}");
    // At most three parts, so a typed value keeps its spaces: "type min 12 3" gives "12 3" as the
    // text.
    string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string action = words.Length > 0 ? words[0] : "";
    string arg = words.Length > 1 ? words[1] : "";
    // "min" gives row 0 and "max" gives row 1, which index the panel's sliders, fields and reset
    // buttons; anything else gives -1.
    int row = Array.IndexOf(new[] { "min", "max" }, arg);
    bool panelRow = ShieldConfigMenu.IsOpen && row >= 0;
    // A number from 0 to 2 picks what the player looks at: 0 is nothing, 1 and 2 are the
    // generators.
    if (action == "look" && words.Length == 2 && int.TryParse(arg, out int n) && n >= 0 && n <= 2)
        player.m_hovering = n == 0 ? null : generators[n - 1].gameObject;
    else if (action is "press" or "release" && words.Length == 2)
    {
        // The game sees a button change in the next frame.
        if (action == "press") ZInput.Held.Add(arg);
        else ZInput.Held.Remove(arg);
        Engine.RunFrame(0.1f);
    }
    else if (action == "wait" && words.Length == 2 && float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        for (int i = 0; i < Math.Round(seconds / 0.1f); i++) Engine.RunFrame(0.1f);
    else if (action == "esc" && words.Length == 1)
    {
        // The key counts only for the next frame, because RunFrame clears pressed keys when it
        // ends.
        Input.PressKey(KeyCode.Escape);
        Engine.RunFrame(0.1f);
    }
    else if (action == "slide" && panelRow && words.Length == 3 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        Find<Slider>()[row].value = value;
    else if (action == "type" && panelRow && words.Length == 3)
    {
        // Setting the text alone fires nothing, so onEndEdit is invoked by hand as when Enter is
        // pressed.
        InputField field = Find<InputField>()[row];
        field.text = words[2];
        field.onEndEdit.Invoke(words[2]);
    }
    else if (action == "reset" && panelRow && words.Length == 2) Find<Button>()[row].onClick.Invoke();
    else if (action == "save" && ShieldConfigMenu.IsOpen && words.Length == 1) Find<Button>()[2].onClick.Invoke();
    else if (action == "unload" && words.Length == 1) Object.Destroy(loader);
    else
    {
        bool panelAction = action is "slide" or "type" or "reset" or "save";
        Console.WriteLine(panelAction && !ShieldConfigMenu.IsOpen ? "The panel is not open." : $"Unknown action: {line}");
        // An unknown action skips the state printout.
        continue;
    }
    Show();
}

static ShieldGenerator NewGenerator(string name)
{
    var go = new GameObject(name);
    // The view goes on first so that its Awake has made the ZDO before the generator is added.
    go.AddComponent<ZNetView>();
    return go.AddComponent<ShieldGenerator>();
}

// The stub returns objects in creation order, which the host's fixed indexes rely on.
static T[] Find<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);

void Show()
{
    // The game's text renderer shows rich-text tags as styling, not as text.
    string hover = player.GetHoverObject()?.GetComponent<ShieldGenerator>().GetHoverText() ?? "nothing";
    // Lines of the hover text are joined with " | " to keep the printout on one line.
    Console.WriteLine($"  Looking at: {Regex.Replace(hover, "<.*?>", "").Replace("\n", " | ")}");
    Console.WriteLine($"  Panel: {(ShieldConfigMenu.IsOpen ? $"open, font {Find<Text>()[0].font.name}" : "closed")}");
    for (int i = 0; ShieldConfigMenu.IsOpen && i < 2; i++)
    {
        Slider slider = Find<Slider>()[i];
        // Only texts named "Label" are row labels; the i-th one goes with the i-th slider.
        string label = Array.FindAll(Find<Text>(), text => text.gameObject.name == "Label")[i].text;
        Console.WriteLine($"    {label}: slider {slider.value:0.###} ({slider.minValue:0.###} to {slider.maxValue:0.###}), field \"{Find<InputField>()[i].text}\"");
    }
    Console.WriteLine($"  Cursor: {ZCursor.LockState}, {(ZCursor.Visible ? "shown" : "hidden")}; player takes input: {player.TakeInput()}");
    foreach (ShieldGenerator gen in generators)
        Console.WriteLine($"  {gen.gameObject.name}: min {gen.m_minShieldRadius:0.###}, max {gen.m_maxShieldRadius:0.###}");
}
