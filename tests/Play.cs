/*
 * Runs one scene of the game for a test, with its own PlayerPrefs file and a chosen server URL,
 * played by clicks, waits and taps through Engine and Program. Log messages from the game are kept
 * and used to count ads and to spot errors. Play and the Recorder both use one static GameServer.
 * Play sets static state: the PlayerPrefs path, APIRequest.ServerUrl and the engine itself. Tests
 * are therefore run one at a time, as the assembly attribute makes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game as the start runs it: the start's scene against the stand-in server, with its own
/// PlayerPrefs file, played by clicks and waits.
/// </summary>
public sealed class Play : IDisposable
{
    /// <summary>
    /// Static, so every Play and Recorder in the run talks to this one server.
    /// </summary>
    static readonly GameServer server = new GameServer();
    public readonly List<string> Logs = new List<string>();
    readonly string scene;

    public Play(string scene = "game", string serverUrl = null)
    {
        this.scene = scene;
        // A Guid in the name gives each Play an empty save file; Dispose deletes it.
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "stargame-test-" + Guid.NewGuid() + ".json");
        // A null URL falls back to the shared server; tests pass a Recorder's URL or one with
        // nothing behind it.
        APIRequest.ServerUrl = serverUrl ?? server.Url;
        // Subscribed before Launch so errors raised while the scene starts are already in Logs.
        Application.logMessageReceived += OnLog;
        Launch();
    }

    void OnLog(string message, string stackTrace, LogType type) => Logs.Add(message);

    /// <summary>Starts the scene afresh, keeping the saved PlayerPrefs.</summary>
    public void Launch()
    {
        Engine.Reset();
        // A fixed seed makes random results such as lottery prizes and card faces repeat from run
        // to run, which the exact text checks rely on.
        UnityEngine.Random.InitState(7);
        Engine.Load(Scenes.Named(scene));
        Engine.Run(0.5f);
    }

    public void Click(string path, float wait = 0.1f)
    {
        // Fails the test with the path when Engine.Click reports nothing clickable there, instead
        // of going on silently.
        Assert.True(Engine.Click(Engine.Find(path)), "nothing to click at " + path);
        Engine.Run(wait);
    }

    public void Wait(float seconds) => Engine.Run(seconds);

    public GameObject Find(string path) => Engine.Find(path);

    /// <summary>
    /// Null is checked first, so a path that isn't in the scene counts as not shown instead of
    /// throwing.
    /// </summary>
    public bool Shown(string path) => Find(path) != null && Find(path).activeInHierarchy;

    public string Text(string path) => Find(path).GetComponent<Text>().text;

    public string Screen(string path = null) => path == null ? Engine.Screen() : Engine.Screen(Find(path));

    /// <summary>How many ads and native videos have played.</summary>
    public int Ads => Logs.Count(l => l.StartsWith("[ad]") || l.StartsWith("[phone]"));

    /// <summary>
    /// Null while the dialog box is hidden, so a stale message from an earlier dialog is never
    /// read.
    /// </summary>
    public string Dialog => Shown("Canvas/dialog/box") ? Text("Canvas/dialog/box/message") : null;

    public Star[] Stars => Program.Stars();

    /// <summary>Repaints the dealt board: colour(column, row) for each star.</summary>
    public void Paint(Func<int, int, int> colour)
    {
        foreach (var star in Stars) star.color = colour(star.index_i, star.index_j);
    }

    public void Tap(int column, int row, float wait = 3)
    {
        // Program.Command answers with an empty string on success, which is what this assertion
        // requires.
        Assert.Equal("", Program.Command(new[] { "tap", column.ToString(), row.ToString() }));
        Engine.Run(wait);
    }

    public string[] Board => Program.Board().Split('\n');

    public void Dispose()
    {
        // logMessageReceived is a static event, so without this an old Play would keep collecting
        // the next Play's logs.
        Application.logMessageReceived -= OnLog;
        Engine.Reset();
        File.Delete(PlayerPrefs.FilePath);
    }

    /// <summary>Passes each request on to the stand-in server and keeps its route and query.</summary>
    public sealed class Recorder : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly HttpListener listener = new HttpListener();
        readonly List<string> requests = new List<string>();
        public readonly string Url;

        public Recorder()
        {
            Url = GameServer.FreeUrl();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    // GetContext blocks until a request arrives, so this loop runs on its own
                    // task.
                    var context = listener.GetContext();
                    // The path and query are kept without the leading slash, e.g.
                    // "tuixy/select?uid=…&type=1", and are appended to the server URL below.
                    var route = context.Request.Url.PathAndQuery.TrimStart('/');
                    // Locked because Sent reads the list from the test thread while this task adds
                    // to it.
                    lock (requests) requests.Add(route);
                    var message = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), server.Url + route);
                    if (context.Request.HasEntityBody)
                    {
                        message.Content = new StreamContent(context.Request.InputStream);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                    }
                    // The server's status code and body are copied back unchanged, so the game
                    // sees the same answer it would get directly.
                    using var answer = client.Send(message);
                    context.Response.StatusCode = (int)answer.StatusCode;
                    answer.Content.ReadAsStream().CopyTo(context.Response.OutputStream);
                    context.Response.Close();
                }
            });
        }

        public string[] Sent(string route)
        {
            // Only entries whose route is followed by "?" match, so a request to the route with no
            // query is not counted.
            lock (requests) return requests.Where(r => r.StartsWith(route + "?")).ToArray();
        }

        public void Dispose() => listener.Close();
    }
}
