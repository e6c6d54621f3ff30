using System;
using System.IO;

namespace Host
{
    // Runs the game as the engine would: the first scene (or the scene named on the command line)
    // is built, frames run at a steady rate, and the typed commands on standard input stand for the
    // player's touches and keys. The game's own log goes to standard error, the commands' output to
    // standard output.
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextWriter output = Console.Out;
            Console.SetOut(Console.Error);
            GameHost.Start(args.Length > 0 ? args[0] : Scenes.First);
            GameHost.Run(Console.In, output);
            GameHost.Stop();
            // The game's background threads run until the process ends, as on a device.
            Environment.Exit(0);
            return 0;
        }
    }
}
