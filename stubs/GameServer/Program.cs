// Stand-in for the game's server and its web side: a console program on 127.0.0.1 that keeps its
// state in memory and answers the client's HTTP requests under the patch root and its game messages.
//
//   dotnet run --project stubs/GameServer -- [--http-port N] [--game-port N] [--patch-dir DIR] [--data-dir DIR]
//       [--account user:password:character[:email[:gold:platinum:tokens[:template*count,...]]]]
//
// Each option may come from an environment variable instead: GAME_SERVER_HTTP_PORT (else the port of
// GAME_SERVER_ROOT, the client's setting, else 14250), GAME_SERVER_GAME_PORT (14251),
// GAME_SERVER_PATCH_DIR (none: no patches, no notice), GAME_SERVER_DATA_DIR (the game's
// 001_Assets/Resources, found above the working or program folder), GAME_SERVER_ACCOUNT (an account
// with one character, held from the start, so a run can sign in and play without the front end; its
// e-mail, purse and carried items may follow). Lines typed on standard input send what the server
// sends on its own (OperatorLines); when the input ends the server keeps running.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		const int DEFAULT_HTTP_PORT = 14250;
		const int DEFAULT_GAME_PORT = 14251;

		public static int Main(string[] args)
		{
			string httpPort = Setting(args, "--http-port", "GAME_SERVER_HTTP_PORT") ?? RootPort();
			string gamePort = Setting(args, "--game-port", "GAME_SERVER_GAME_PORT");
			string patchDir = Setting(args, "--patch-dir", "GAME_SERVER_PATCH_DIR");
			string dataDir = Setting(args, "--data-dir", "GAME_SERVER_DATA_DIR") ?? FindDataFolder();

			Running server = Start(httpPort != null ? int.Parse(httpPort) : DEFAULT_HTTP_PORT,
				gamePort != null ? int.Parse(gamePort) : DEFAULT_GAME_PORT, patchDir, dataDir);
			Console.WriteLine("game server: game port 127.0.0.1:" + server.Game.Port + ", web root http://127.0.0.1:" + server.WebPort + "/"
				+ ", patch folder " + (patchDir ?? "(none)") + ", data folder " + (dataDir ?? "(none)"));
			string account = Setting(args, "--account", "GAME_SERVER_ACCOUNT");
			if (account != null)
				server.World.HoldAccount(account);
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					Console.WriteLine(server.Lines.Run(line));
			});
			reader.IsBackground = true;
			reader.Start();

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
			{
				stop.WaitOne();
			}
			server.Dispose();
			Console.WriteLine("game server: stopped");
			return 0;
		}

		/// <summary>Starts the web side and the game port; tests run the server in their own process this way.</summary>
		public static Running Start(int webPort, int gamePort, string patchDir, string dataDir)
		{
			World world = new World();
			world.LoadZoneData(dataDir ?? FindDataFolder());
			world.LoadItemStats(dataDir ?? FindDataFolder());
			GameProtocol game = new GameProtocol(world, gamePort);
			game.Start();
			PatchWebServer web = new PatchWebServer(world, webPort, patchDir, dataDir ?? FindDataFolder(), game.Port);
			web.Start();
			return new Running(world, game, web, webPort);
		}

		public sealed class Running : IDisposable
		{
			internal readonly World World;
			internal readonly GameProtocol Game;
			internal readonly OperatorLines Lines;
			readonly PatchWebServer m_web;
			public readonly int WebPort;

			internal Running(World world, GameProtocol game, PatchWebServer web, int webPort)
			{
				World = world;
				Game = game;
				Lines = new OperatorLines(game);
				m_web = web;
				WebPort = webPort;
			}

			public void Dispose()
			{
				m_web.Stop();
				Game.Stop();
			}
		}

		static string Setting(string[] args, string option, string variable)
		{
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == option)
					return args[i + 1];
			}
			string value = Environment.GetEnvironmentVariable(variable);
			return string.IsNullOrEmpty(value) ? null : value;
		}

		/// <summary>The port of the client's GAME_SERVER_ROOT, when it is set.</summary>
		static string RootPort()
		{
			Uri root;
			string value = Environment.GetEnvironmentVariable("GAME_SERVER_ROOT");
			if (string.IsNullOrEmpty(value) || !Uri.TryCreate(value, UriKind.Absolute, out root))
				return null;
			return root.Port.ToString();
		}

		static string FindDataFolder()
		{
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "001_Assets", "Resources");
					if (Directory.Exists(candidate))
						return candidate;
				}
			}
			return null;
		}
	}
}
