// Stands in for the game and its mod loader: starts the mod named by the GBGravity assembly's
// MelonInfo, then runs one frame per line of standard input. A line names the keys pressed in
// that frame (g, r, equals, minus, ...), or is one of the game's own words: `wait SECONDS`,
// `scene NAME`, `gravity Y`.
using System;
using System.Globalization;
using System.Reflection;
using MelonLoader;
using UnityEngine;

MelonInfoAttribute info = Assembly.Load("GBGravity").GetCustomAttribute<MelonInfoAttribute>();
MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
mod.OnInitializeMelon();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    Time.unscaledTime += 0.02f;
    if (words.Length == 2 && words[0] == "wait")
        Time.unscaledTime += float.Parse(words[1], CultureInfo.InvariantCulture);
    else if (words.Length == 2 && words[0] == "scene")
        mod.OnSceneWasLoaded(0, words[1]);
    else if (words.Length == 2 && words[0] == "gravity")
        Physics.gravity = new Vector3(Physics.gravity.x, float.Parse(words[1], CultureInfo.InvariantCulture), Physics.gravity.z);
    else
        foreach (string word in words)
        {
            KeyCode key;
            if (Enum.TryParse(word, true, out key)) Input.pressed.Add(key);
            else Console.WriteLine("not a key: " + word);
        }
    mod.OnUpdate();
    mod.OnGUI();
    Input.pressed.Clear();
    Console.WriteLine("gravity " + Physics.gravity);
}
