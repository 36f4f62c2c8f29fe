/*
 * Drives the game without a window, from a script: Main reads the options, has Scene.Build set up
 * the level and prints its first state. It then turns each input line into one Scene call and
 * prints the state after that call. Point and Number turn a command's words into a screen position
 * or a float.
 */
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: builds the scene, then reads one command a line from standard input and prints a
/// short state after each. Commands: tap X Z | tap NAME | hold X Z | hold NAME | drag DX DY |
/// release | key KEYCODE | wait SECONDS. Options: --touch --hell --arena --seed N.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        bool touch = false, hell = false, arena = false;
        int seed = 1;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--touch": touch = true; break;
                case "--hell": hell = true; break;
                case "--arena": arena = true; break;
                // The seed is the word after the option, read with int.Parse, and the index is
                // skipped past it.
                case "--seed": seed = int.Parse(args[++i]); break;
                default:
                    System.Console.Error.WriteLine("unknown option " + args[i]);
                    // Exit code 2 means an unknown option; the scene is never built.
                    return 2;
            }
        }

        Scene scene = Scene.Build(touch, hell, arena, seed);
        System.Console.WriteLine(scene.State());
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            string[] word = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped: they are not echoed and no state
            // is printed.
            if (word.Length == 0 || word[0].StartsWith("#"))
                continue;
            System.Console.WriteLine("> " + line.Trim());
            try
            {
                switch (word[0])
                {
                    case "tap":
                        scene.Tap(Point(scene, word));
                        break;
                    case "hold":
                        scene.Press(Point(scene, word));
                        break;
                    case "drag":
                        scene.Drag(Number(word[1]), Number(word[2]));
                        break;
                    case "release":
                        scene.Release();
                        break;
                    case "key":
                        // Enum.Parse is case-sensitive, so "key Escape" works but "key escape"
                        // throws ArgumentException, which the catch below reports as a bad
                        // command.
                        scene.Key((KeyCode)System.Enum.Parse(typeof(KeyCode), word[1]));
                        break;
                    case "wait":
                        scene.Frames(Number(word[1]));
                        break;
                    default:
                        System.Console.WriteLine("unknown command " + word[0]);
                        // This continue leaves the switch and goes on to the next input line, so
                        // an unknown command prints no state.
                        continue;
                }
            }
            catch (System.Exception e) when (e is System.FormatException || e is System.ArgumentException || e is System.IndexOutOfRangeException)
            {
                // A missing word (IndexOutOfRangeException), an unreadable number or an unknown
                // name only skips this line; the loop goes on and no state is printed for it.
                System.Console.WriteLine("bad command: " + e.Message);
                continue;
            }
            System.Console.WriteLine(scene.State());
        }
        return 0;
    }

    private static Vector2 Point(Scene scene, string[] word)
    {
        // Three or more words mean world coordinates X and Z, as in "tap 4 7"; with two words the
        // second is an object name. A bare "tap" throws IndexOutOfRangeException.
        if (word.Length >= 3)
            return scene.ScreenOf(Number(word[1]), Number(word[2]));
        return scene.ScreenOf(word[1]);
    }

    private static float Number(string text)
    {
        // The invariant culture makes "1.5" parse the same whatever the machine's locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
