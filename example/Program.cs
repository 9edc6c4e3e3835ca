using System.Globalization;
using UnityEngine;

// The start: plays the loader and the game, then runs one frame for each line of standard input and
// prints the screen and the game's state after it. At the end of input the game quits.
var game = new Game(Path.Combine(Environment.CurrentDirectory, "UserData"));
string? line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', 2, StringSplitOptions.TrimEntries);
    string[] numbers = words.Length > 1 ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();
    float Number(int i) => float.Parse(numbers[i], CultureInfo.InvariantCulture);
    switch (words[0])
    {
        case "":
            break;
        case "key" when numbers.Length == 1 && numbers[0] is "F10" or "F11":
            (numbers[0] == "F10" ? UnityEngine.InputSystem.Keyboard.current!.f10Key : UnityEngine.InputSystem.Keyboard.current!.f11Key).Press();
            break;
        case "click" when numbers.Length == 2:
            Host.Click(Number(0), Number(1));
            break;
        case "wheel" when numbers.Length == 3:
            Host.Wheel(Number(0), Number(1), Number(2));
            break;
        case "type" when words.Length == 2:
            Host.Type(words[1]);
            break;
        case "wait" when numbers.Length == 1:
            for (float end = Time.unscaledTime + Number(0); Time.unscaledTime + 1f / 120f < end;)
            {
                Host.Frame();
            }
            break;
        case "scene" when words.Length == 2:
            game.LoadScene(words[1]);
            break;
        default:
            Console.WriteLine("commands: (empty line), key F10, key F11, click X Y, wheel X Y D, type TEXT, wait S, scene NAME");
            continue;
    }
    if (words[0] != "wait")
    {
        Host.Frame();
    }
    Console.Write(Game.Screen());
    Console.WriteLine(game.State());
}
Host.Quit();
