/*
 * Runs a scene from the console and drives it with typed commands. Unity's log is echoed to the
 * console, and a local GameServer is started when no server URL is set. The scene named by the
 * first argument is loaded and run for half a second, then commands are read until end of input or
 * "quit". Each command goes through Command, which finds objects with Engine.Find or reads the
 * board from GameManager's grid, and answers with text to print. Clicks and taps go through Tap,
 * which runs a tenth of a second of frames so their effects show before the next command.
 */
using System;
using System.Linq;
using System.Text;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does Unity's part. Starts the stand-in server unless GAME_SERVER_URL names one,
/// loads a scene (the game, or "test" / "test111") and runs its frames while it reads commands.
/// </summary>
public static class Program
{
    public const string Help = "commands: screen [path] | board | click <path> | tap <column> <row> | type <path> <text> | wait <seconds> | quit";

    public static int Main(string[] args)
    {
        // UTF-8 output lets the scenes' Chinese labels print intact.
        Console.OutputEncoding = Encoding.UTF8;
        // Plain logs print bare, while warnings and errors carry their LogType in front, for
        // example "Error: Image Error " followed by the URL.
        Application.logMessageReceived += (message, stackTrace, type) =>
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
        GameServer server = null;
        // ServerUrl comes from GAME_SERVER_URL. When it is empty, the local server's Url takes its
        // place for every APIRequest.Create made without a URL. server stays null otherwise, so
        // the disposal at the end touches only a server started here.
        if (string.IsNullOrEmpty(APIRequest.ServerUrl))
        {
            server = new GameServer();
            APIRequest.ServerUrl = server.Url;
        }
        // Any name other than "test" or "test111" gives the game scene (see Scenes.Named).
        string scene = args.Length > 0 ? args[0] : "game";
        Engine.Load(Scenes.Named(scene));
        Engine.Run(0.5f);
        Console.WriteLine(Help);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // The split limit keeps the rest of the line whole. "type" and "tap" split into at
            // most three parts, so "type input hello world" gives ["type", "input", "hello world"]
            // and a typed text may hold spaces. Other commands split into at most two, so a path
            // containing spaces stays one word.
            var words = line.Trim().Split(' ', line.StartsWith("type") || line.StartsWith("tap") ? 3 : 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                Console.Write(Command(words));
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(Help);
            }
        }
        // server is null when an outside URL was given, so nothing is disposed then.
        server?.Dispose();
        return 0;
    }

    /// <summary>Carries out one typed command and answers what it shows.</summary>
    public static string Command(string[] words)
    {
        switch (words[0])
        {
            case "screen":
                // With a path: the screen of that object, or "no <path>" when Find gives nothing.
                // Without a path: the whole screen. Find runs twice for a found path.
                return words.Length > 1 ? Engine.Find(words[1]) ? Engine.Screen(Engine.Find(words[1])) : "no " + words[1] + "\n" : Engine.Screen();
            case "board":
                return Board();
            case "click":
                return Tap(Engine.Find(words[1]), words[1]);
            case "tap":
                int column = int.Parse(words[1]), row = int.Parse(words[2]);
                // Column matches index_i and row matches index_j. When no star matches, the target
                // is null and Tap is left to report it.
                return Tap(Stars().FirstOrDefault(s => s.index_i == column && s.index_j == row)?.gameObject, "star " + column + "," + row);
            case "type":
                var input = Engine.Find(words[1])?.GetComponent<InputField>();
                if (input == null) return "no input field " + words[1] + "\n";
                // "type <path>" with no text clears the field.
                input.text = words.Length > 2 ? words[2] : "";
                return "";
            case "wait":
                // Invariant culture makes "0.5" parse the same whatever the system's decimal
                // separator.
                Engine.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                return "";
            default:
                return Help + "\n";
        }
    }

    /// <summary>
    /// Clicks the target and, only when Engine.Click returns true, runs 0.1 seconds of frames. A
    /// successful click answers empty text.
    /// </summary>
    static string Tap(GameObject target, string what)
    {
        if (!Engine.Click(target)) return "nothing to click at " + what + "\n";
        Engine.Run(0.1f);
        return "";
    }

    /// <summary>The stars on the board.</summary>
    public static Star[] Stars()
    {
        // Only direct children of gridTrans that carry a Star count. A null grid gives an empty
        // array.
        var grid = MonoSingleton<GameManager>.Instance.gridTrans;
        return grid == null ? new Star[0]
            : Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<Star>()).Where(s => s != null).ToArray();
    }

    /// <summary>The board's colours by their first letter, top row first; '.' where no star is.</summary>
    public static string Board()
    {
        // Ten rows of ten dots. Rows are indexed by index_j and columns by index_i, and a star
        // outside 0..9 on either axis is skipped.
        var rows = Enumerable.Range(0, 10).Select(_ => new StringBuilder("..........")).ToArray();
        foreach (var star in Stars())
            if (star.index_i >= 0 && star.index_i < 10 && star.index_j >= 0 && star.index_j < 10)
                rows[star.index_j][star.index_i] = Scenes.StarColours[star.color][0];
        // The rows are reversed so that row 9 prints first. k counts the printed lines, so 9 - k
        // is the row number: the first line starts "9 " and the last row line starts "0 ", with
        // the column ruler below it.
        return string.Join("", rows.Reverse().Select((r, k) => (9 - k) + " " + r + "\n")) + "  0123456789\n";
    }
}
