// Stand-in for the game's highscore web server: takes the posted form (tag: the name, define: the score),
// keeps each name's best score and answers the table as a JSON array, best score first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public static class HighscoreServer
{
    static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine($"highscores on http://127.0.0.1:{args[0]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var scores = new Dictionary<string, float>();
        Task.Run(() => { while (listener.IsListening) Answer(listener.GetContext(), scores); });
        return listener;
    }

    static void Answer(HttpListenerContext context, Dictionary<string, float> scores)
    {
        var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
        string name = form["tag"];
        if (name != null) scores[name] = Math.Max(scores.GetValueOrDefault(name), float.Parse(form["define"], CultureInfo.InvariantCulture));
        var table = scores.OrderByDescending(s => s.Value).Select(s => new { name = s.Key, score = s.Value });
        context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(table));
        context.Response.Close();
    }
}
