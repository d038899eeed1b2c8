/*
 * The short host: plays BepInEx's plug-in loader and the game for the Fatty add-on, then takes
 * typed commands on standard input (see README). Options:
 *   --data DIR          data folder (BepInEx/config lives in it; the player's profile too)
 *   --server / --client the network role (default: server, a single-player world)
 *   --plugins A,B       other add-ons' stand-ins to load first: durations, cuisine
 *   --player NAME       the local player's name (default Hero)
 *   --dt SECONDS        the frame time (default 0.1)
 *   --late-items        the world's item database is filled after ZNetScene.Awake
 */
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new HostOptions();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": options.DataFolder = args[++i]; break;
                    case "--server": options.Server = true; break;
                    case "--client": options.Server = false; break;
                    case "--plugins": options.Plugins = args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries); break;
                    case "--player": options.PlayerName = args[++i]; break;
                    case "--late-items": options.LateItems = true; break;
                    case "--dt": options.FrameTime = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
                    default:
                        System.Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }

            var game = new GameHost(options, System.Console.Out);
            game.Boot();
            string line;
            while ((line = System.Console.In.ReadLine()) != null)
            {
                if (!game.Execute(line)) return 0;
            }
            game.Quit();
            return 0;
        }
    }

    public sealed class HostOptions
    {
        public string DataFolder = Path.Combine(Directory.GetCurrentDirectory(), "data");
        public bool Server = true;
        public string[] Plugins = Array.Empty<string>();
        public string PlayerName = "Hero";
        public float FrameTime = 0.1f;
        public bool LateItems;
    }
}
