/*
 * Runs the game headless from standard input. Each line becomes key presses held for some engine
 * steps, or it types or posts a highscore name. After each line a text snapshot of the scene is
 * printed. Reading stops at the end of input or once the engine sets its quit flag.
 */
using System;
using System.Linq;
using UnityEngine;

// The start: does the engine's part. Each input line holds keys for some frames (or waits, types a name, posts it);
// after each line it prints what the screen shows.
public static class Play
{
    static void Main(string[] args)
    {
        // A command-line argument wins over the HIGHSCORE_URL environment variable; with neither,
        // the URL is null.
        Scene.highscoreUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("HIGHSCORE_URL");
        Scene.Load();
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            Line(line);
            Console.WriteLine(Screen());
        }
    }

    public static void Line(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        string command = words.FirstOrDefault();
        if (command == "type" || command == "post")
        {
            Scene.ui.inputfield.isFocused = command == "type";
            if (command == "type") Scene.ui.inputfield.text = line.Trim().Substring(4).Trim();
            else if (Scene.ui.panel.activeSelf) Scene.ui.PostScore();
            // With the words cleared, no keys are held and the step count falls back to one, so
            // typing or posting still advances a single frame.
            words.Clear();
        }
        var keys = words.Where(w => !char.IsDigit(w[0]) && w != "wait").Select(w => Enum.Parse<KeyCode>(w, true)).ToArray();
        // For example "W D 50" holds W and D for 50 steps, while "wait" holds nothing for one
        // step.
        int frames = int.TryParse(words.LastOrDefault(), out int n) ? n : 1;
        for (int i = 0; i < frames && !Engine.quit; i++) Engine.Step(keys);
    }

    public static string Screen()
    {
        var body = Scene.ship.GetComponent<Rigidbody>();
        string screen = $"t={Time.time:F2}s ship {Scene.ship.transform.position} speed {body.velocity.magnitude:F1} motherships {Scene.levels.Sum(l => l.obstacles.Count)}\n{Scene.ui.text.text}";
        if (Scene.ui.gameover.alpha > 0) screen += "\n" + Scene.ui.gameover.text;
        if (Scene.ui.panel.activeSelf) screen += "\nNAME: " + Scene.ui.inputText.text;
        for (int i = 0; i < Scene.ui.cellList.transform.childCount; i++)
        {
            var cell = Scene.ui.cellList.transform.GetChild(i).GetComponent<ScoreCell>();
            screen += $"\n{cell.name.text} {cell.score.text}";
        }
        return screen;
    }
}
