// Stand-in for the game's server (a Python program that also serves the phones' pages and runs the piper
// text-to-speech tool): a WebSocket server at ws://*:port/websocket that answers the game, makes up
// arithmetic questions with silent WAV files in place of spoken ones, and sends each line typed on its
// standard input to the game, as a phone would. Start: TriviaServer <port> <piper folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class TriviaServer
{
    private readonly HttpListener listener = new HttpListener();

    private readonly string folder;

    private readonly List<string[]> questions = new List<string[]>();

    private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

    // Messages go to the game connection that connected last.
    private WebSocket game;

    /// <summary>
    /// Every message the game sent, in order.
    /// </summary>
    public readonly List<string> Received = new List<string>();

    public TriviaServer(int port, string piperFolder)
    {
        folder = Path.Combine(piperFolder, "game_data", "TriviaRacetrack");
        listener.Prefixes.Add("http://*:" + port + "/");
    }

    public static void Main(string[] args)
    {
        var server = new TriviaServer(int.Parse(args[0]), args[1]);
        server.Start();
        Console.WriteLine("Trivia server stand-in at ws://*:" + args[0] + "/websocket, writing into " + server.folder);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            server.Send(line);
        }
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        Directory.CreateDirectory(folder);
        listener.Start();
        _ = Accept();
    }

    public void Stop() => listener.Stop();

    private async Task Accept()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }
            if (context.Request.Url.AbsolutePath != "/websocket" || !context.Request.IsWebSocketRequest)
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                continue;
            }
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            game = socket;
            _ = Task.Run(() => Receive(socket));
        }
    }

    private async Task Receive(WebSocket socket)
    {
        var buffer = new byte[4096];
        var message = new MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    Handle(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                }
            }
        }
        catch (WebSocketException)
        {
        }
    }

    private void Handle(string text)
    {
        Console.WriteLine("game: " + text);
        lock (Received)
        {
            Received.Add(text);
        }
        string[] parts = text.Split(';');
        if (parts[0] == "unity_validate")
        {
            Send("python_server;TriviaRacetrack");
        }
        else if (parts[0] == "unity_01_generate_questions")
        {
            Generate(int.Parse(parts[1]));
        }
        else if (parts[0] == "unity_02_get_question")
        {
            Send("python_03_send_question;" + string.Join(";", questions[int.Parse(parts[1])]));
        }
    }

    /// <summary>
    /// Sends a line to the game as it is; a phone's login also gets its callout clip written.
    /// </summary>
    public void Send(string line)
    {
        string[] parts = line.Split(';');
        if (parts[0] == "phone_00_login" && parts.Length > 1)
        {
            WriteSilence("trivia-callout-" + parts[1].Replace(":", "") + ".wav", parts[1] + ", that is five wrong answers in a row!");
        }
        WebSocket socket = game;
        if (socket == null || socket.State != WebSocketState.Open)
        {
            Console.WriteLine("no game is connected: " + line);
            return;
        }
        sending.Wait();
        try
        {
            socket.SendAsync(Encoding.UTF8.GetBytes(line), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (WebSocketException e)
        {
            Console.WriteLine("not sent: " + e.Message);
        }
        finally
        {
            sending.Release();
        }
    }

    /// <summary>
    /// Makes count questions, each with four answers, the right one marked with * in a random place,
    /// and writes trivia-I.wav for each.
    /// </summary>
    private void Generate(int count)
    {
        var random = new Random();
        lock (questions)
        {
            questions.Clear();
            for (int i = 0; i < count; i++)
            {
                bool times = random.Next(2) == 0;
                int a = random.Next(2, times ? 13 : 100), b = random.Next(2, times ? 13 : 100);
                int right = times ? a * b : a + b;
                string question = "What is " + a + (times ? " times " : " plus ") + b + "?";
                var values = new List<int> { right };
                while (values.Count < 4)
                {
                    int wrong = right + random.Next(-10, 11);
                    if (!values.Contains(wrong))
                    {
                        values.Add(wrong);
                    }
                }
                questions.Add(values.OrderBy(v => random.Next()).Select(v => v == right ? v + "*" : v.ToString()).Prepend(question).ToArray());
                WriteSilence("trivia-" + i + ".wav", question);
            }
        }
    }

    /// <summary>
    /// A silent 16-bit PCM WAV as long as the text would take to read aloud.
    /// </summary>
    private void WriteSilence(string file, string spoken)
    {
        const int rate = 8000;
        int samples = (int)(rate * (0.5 + 0.35 * spoken.Split(' ').Length));
        using var writer = new BinaryWriter(File.Create(Path.Combine(folder, file)));
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(36 + samples * 2);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        writer.Write(rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(samples * 2);
        writer.Write(new byte[samples * 2]);
    }
}
