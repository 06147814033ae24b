using UnityEngine;

/// <summary>
/// The start: the host's part. Runs the scene named in the argument, else the title screen, reading
/// click, screen, "object method" and quit from standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.AddAll();
        UnityPlayer.Run(args.Length > 0 ? args[0] : null);
    }
}
