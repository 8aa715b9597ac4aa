using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: builds the boot objects, then runs frames, reading input lines from stdin:
/// press Map/Action, release Map/Action, move Map/Action x y, key KeyCode down|up, wait seconds, quit.
/// </summary>
public static class Program
{
    public static int Main()
    {
        Boot.Build();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "press": Engine.Input.Press(words[1]); break;
                case "release": Engine.Input.Release(words[1]); break;
                case "move": Engine.Input.Set(words[1], Number(2), words.Length > 3 ? Number(3) : 0f); break;
                case "key": Engine.Input.Key(Enum.Parse<KeyCode>(words[1]), words.Length < 3 || words[2] == "down"); break;
                case "wait": Engine.Run(Number(1)); break;
                case "quit": Application.Quit(); break;
                default: Console.Error.WriteLine("Unknown command: " + line); break;
            }
            Engine.Frame();
        }
        PlayerPrefs.Save();
        return Engine.Exceptions.Count == 0 ? 0 : 1;
    }
}
