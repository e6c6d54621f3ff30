// Stand-in for the game's server: its web side, the requests the client makes under the patch root
// (GAME_SERVER_ROOT): patch level, patch file list and files, device specification, account-name
// check, server notice, random character names, the world list and the Android expansion file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
	internal class PatchWebServer
	{
		const string DEVICE_SPEC_FILE = "device_specifications.txt";
		const string NAMES_FILE = "random_names.txt";
		const string STATUS_FILE = "ServerStatus.txt";

		readonly World m_world;
		readonly HttpListener m_listener = new HttpListener();
		readonly string m_patchFolder;
		readonly string m_dataFolder;
		readonly int m_gamePort;
		Thread m_thread;

		/// <param name="patchFolder">Holds level/platform/file for each patch level, and ServerStatus.txt; null = no patches.</param>
		/// <param name="dataFolder">Holds device_specifications.txt and random_names.txt; null = none.</param>
		internal PatchWebServer(World world, int port, string patchFolder, string dataFolder, int gamePort)
		{
			m_world = world;
			m_patchFolder = patchFolder != null ? Path.GetFullPath(patchFolder) : null;
			m_dataFolder = dataFolder;
			m_gamePort = gamePort;
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_listener.Prefixes.Add("http://localhost:" + port + "/");
		}

		internal void Start()
		{
			m_listener.Start();
			m_thread = new Thread(Run);
			m_thread.IsBackground = true;
			m_thread.Name = "PatchWebServer";
			m_thread.Start();
		}

		internal void Stop()
		{
			m_listener.Stop();
			m_listener.Close();
		}

		void Run()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (HttpListenerException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (InvalidOperationException)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			string path = request.Url.AbsolutePath;
			try
			{
				string reply;
				switch (path)
				{
					case "/PatchInfoRequest.aspx":
						reply = PatchLevel().ToString();
						break;
					case "/PatchFileRequest.aspx":
						reply = PatchFileList(request.QueryString["platform"]);
						break;
					case "/DeviceSpecificationRequest.aspx":
						reply = DeviceSpecification(request.QueryString["device"]);
						break;
					case "/accountAvailability.aspx":
						reply = AccountAvailability(request.QueryString["uname"]);
						break;
					case "/ServerStatus.aspx":
						reply = ServerStatus();
						break;
					case "/RandomNameRequest.aspx":
						reply = RandomNames(request.QueryString["gender"], request.QueryString["count"]);
						break;
					case "/WorldListRequest.aspx":
						reply = WorldList(request.QueryString["uname"], request.Url.Host);
						break;
					default:
						if (path.StartsWith("/patchfiles/", StringComparison.Ordinal))
						{
							ServePatchFile(Uri.UnescapeDataString(path.Substring("/patchfiles/".Length)), response);
							return;
						}
						if (path.StartsWith("/obb/", StringComparison.Ordinal))
						{
							ServeExpansionFile(Uri.UnescapeDataString(path.Substring(1)), response);
							return;
						}
						reply = null;
						break;
				}
				Console.WriteLine("http: " + request.Url.PathAndQuery + (reply == null ? " -> 404" : ""));
				if (reply == null)
				{
					response.StatusCode = 404;
					response.Close();
					return;
				}
				byte[] body = Encoding.UTF8.GetBytes(reply);
				response.ContentType = "text/plain; charset=utf-8";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
				response.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine("http: " + path + " failed: " + e.Message);
				try
				{
					response.StatusCode = 500;
					response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>The highest numbered level folder in the patch folder; 0 when there is none.</summary>
		int PatchLevel()
		{
			int level = 0;
			if (m_patchFolder == null || !Directory.Exists(m_patchFolder))
				return level;
			foreach (string dir in Directory.GetDirectories(m_patchFolder))
			{
				int n;
				if (int.TryParse(Path.GetFileName(dir), out n) && n > level)
					level = n;
			}
			return level;
		}

		/// <summary>The files of the current level for the platform, one relative name a line.</summary>
		string PatchFileList(string platform)
		{
			StringBuilder list = new StringBuilder();
			string folder = PatchPath(PatchLevel() + "/" + platform);
			if (string.IsNullOrEmpty(platform) || folder == null || !Directory.Exists(folder))
				return string.Empty;
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				list.Append(Path.GetRelativePath(folder, file).Replace('\\', '/')).Append('\n');
			return list.ToString();
		}

		/// <summary>level/platform/file below the patch folder, with its length and Last-Modified date.</summary>
		void ServePatchFile(string relative, HttpListenerResponse response)
		{
			string file = PatchPath(relative);
			Console.WriteLine("http: patchfiles/" + relative + (file == null || !File.Exists(file) ? " -> 404" : ""));
			if (file == null || !File.Exists(file))
			{
				response.StatusCode = 404;
				response.Close();
				return;
			}
			SendFile(response, File.ReadAllBytes(file), File.GetLastWriteTimeUtc(file));
		}

		/// <summary>
		/// obb/name: that file in the patch folder, else the data folder packed as a zip (the expansion
		/// file holds the game's data).
		/// </summary>
		void ServeExpansionFile(string relative, HttpListenerResponse response)
		{
			string file = PatchPath(relative);
			if ((file != null && File.Exists(file)) || m_dataFolder == null || !Directory.Exists(m_dataFolder))
			{
				ServePatchFile(relative, response);
				return;
			}
			Console.WriteLine("http: " + relative + " from the data folder");
			MemoryStream zip = new MemoryStream();
			ZipFile.CreateFromDirectory(m_dataFolder, zip);
			SendFile(response, zip.ToArray(), Directory.GetLastWriteTimeUtc(m_dataFolder));
		}

		void SendFile(HttpListenerResponse response, byte[] body, DateTime modified)
		{
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = body.Length;
			response.Headers["Last-Modified"] = modified.ToString("R");
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		/// <summary>A path inside the patch folder, or null for none or one that leaves it.</summary>
		string PatchPath(string relative)
		{
			if (m_patchFolder == null)
				return null;
			string full = Path.GetFullPath(Path.Combine(m_patchFolder, relative));
			if (!full.StartsWith(m_patchFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
				return null;
			return full;
		}

		/// <summary>The table line whose device names ('^'-separated) hold the device, ignoring case.</summary>
		string DeviceSpecification(string device)
		{
			if (!string.IsNullOrEmpty(device))
			{
				foreach (string line in DataLines(DEVICE_SPEC_FILE))
				{
					string[] fields = line.Split(';');
					if (fields.Length < 27)
						continue;
					foreach (string name in fields[2].Split('^'))
					{
						if (name.Length > 0 && string.Equals(name, device, StringComparison.OrdinalIgnoreCase))
							return line;
					}
				}
			}
			return "No device spec found";
		}

		string AccountAvailability(string user)
		{
			lock (m_world.Lock)
			{
				return !string.IsNullOrEmpty(user) && AccountHandlers.IsNewAccountNameAllowed(m_world, user) ? "Y" : "N";
			}
		}

		/// <summary>First line the colour tag, the rest the notice; empty when there is no notice.</summary>
		string ServerStatus()
		{
			string file = m_patchFolder != null ? Path.Combine(m_patchFolder, STATUS_FILE) : null;
			return file != null && File.Exists(file) ? File.ReadAllText(file) : string.Empty;
		}

		/// <summary>
		/// Up to count names from the name list ("gender,name"; gender 0 suits both) for the gender,
		/// leaving out names characters already have, in random order.
		/// </summary>
		string RandomNames(string genderText, string countText)
		{
			int gender, count;
			int.TryParse(genderText, out gender);
			if (!int.TryParse(countText, out count) || count < 0)
				count = 0;
			List<string> candidates = new List<string>();
			HashSet<string> taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			lock (m_world.Lock)
			{
				foreach (string name in m_world.CharacterNames)
					taken.Add(name);
			}
			foreach (string line in DataLines(NAMES_FILE))
			{
				string[] fields = line.Split(',');
				int nameGender;
				if (fields.Length < 2 || !int.TryParse(fields[0], out nameGender))
					continue;
				string name = fields[1].Trim();
				if ((nameGender == 0 || nameGender == gender) && name.Length > 0 && !taken.Contains(name))
					candidates.Add(name);
			}
			StringBuilder names = new StringBuilder();
			for (int i = 0; i < count && candidates.Count > 0; i++)
			{
				int index = RandomNumberGenerator.GetInt32(candidates.Count);
				names.Append(candidates[index]).Append('\n');
				candidates.RemoveAt(index);
			}
			return names.ToString();
		}

		/// <summary>
		/// id;name;host;port;blocked;loginAvailable;statusCode;numCharacters;maxCharacters for each
		/// world, whose game port is this server's; host is the address the client reached us at.
		/// </summary>
		string WorldList(string user, string host)
		{
			int numCharacters = 0;
			int maxCharacters = World.CHARACTER_SLOTS;
			StringBuilder list = new StringBuilder();
			lock (m_world.Lock)
			{
				Account account = m_world.FindAccount(user);
				if (account != null)
				{
					numCharacters = account.NumCharacters;
					maxCharacters = account.m_numSlots;
				}
				foreach (WorldEntry world in m_world.m_worldList)
					list.Append(world.m_id + ";" + world.m_name + ";" + host + ";" + m_gamePort + ";0;" + (world.m_loginAvailable ? 1 : 0) + ";" + world.m_status + ";" + numCharacters + ";" + maxCharacters + "\n");
			}
			return list.ToString();
		}

		IEnumerable<string> DataLines(string fileName)
		{
			if (m_dataFolder == null)
				yield break;
			string file = Path.Combine(m_dataFolder, fileName);
			if (!File.Exists(file))
				yield break;
			foreach (string line in File.ReadAllLines(file))
				yield return line;
		}
	}
}
