// The host's part: loads the mod the way MelonLoader does, shows the game's title screen, and plays the keys given.
using System;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Plays a scripted session: loads the mod's assembly through the host, opens the title scene,
// builds a title controller with two labelled buttons and version text under one GUI object, runs
// a frame, then taps each key named on the command line (Down arrow then Return by default) and
// prints the controller's clicked button and quit flag.
MelonHost.LoadMod(typeof(TromboneChampAccessibility.AccessibilityMod).Assembly);
SceneManager.LoadScene("title");

var title = new GameObject("TitleScreenController").AddComponent<TitleScreenController>();
title.guiobj = new GameObject("GUI");
title.buttons = new[] { MakeButton("Play", title.guiobj), MakeButton("Quit", title.guiobj) };
title.versiontxt = MakeText("Version 1.0", title.guiobj);

Engine.Frame();
foreach (string key in args.Length > 0 ? args : new[] { "DownArrow", "Return" })
{
    Console.WriteLine("Key: " + key);
    // Key names are parsed ignoring case, so "downarrow" works too; an unknown name throws.
    Engine.Tap(Enum.Parse<KeyCode>(key, true));
}
Console.WriteLine($"Button clicked: {title.clickedbtn}, quit: {title.quitclicked}");

static GameObject MakeButton(string label, GameObject parent)
{
    Text text = MakeText(label, parent);
    text.gameObject.AddComponent<Button>();
    return text.gameObject;
}

static Text MakeText(string label, GameObject parent)
{
    var go = new GameObject(label);
    go.transform.SetParent(parent.transform);
    Text text = go.AddComponent<Text>();
    text.text = label;
    return text;
}
