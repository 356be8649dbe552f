// The start: boots the game as Unity's player would and runs typed commands, one a line.
using System;
using System.Globalization;
using System.IO;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	/// <summary>
	/// Runs a script of commands against the booted game; each command feeds input or reads state,
	/// then steps the engine so the game reacts before the next command.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// A first argument is read as a script path; otherwise commands come from the console
			// until end of input.
			TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
			// Booting comes before the first read, so even the first command finds a running game.
			Boot.Start();
			string line;
			// The loop ends at end of input, on a `quit` command (Run returns false), or once the
			// game has asked to quit, checked before each read.
			while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with # are script comments: neither echoed nor
				// run.
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				Console.WriteLine("> " + line);
				try
				{
					if (!Run(line, Console.Out))
						break;
				}
				catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
				{
					// Bad numbers, unknown key or control names and missing words print a ? line
					// and the script goes on; any other exception leaves Main.
					Console.WriteLine("? " + e.Message);
				}
			}
			if (Engine.QuitRequested)
				Console.WriteLine("Application.Quit");
			return 0;
		}

		/// <summary>
		/// Invariant culture makes "0.5" parse the same whatever the machine's locale.
		/// </summary>
		static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		/// <summary>
		/// At most two decimals, trailing zeros dropped: 3.14159 gives "3.14", 2 gives "2".
		/// </summary>
		public static string F(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }
		public static string Pos(Vector2 v) { return "(" + F(v.x) + ", " + F(v.y) + ")"; }

		// A KeyCode name (ignoring case); also Up/Down/Left/Right for the arrows and Enter for Return
		public static KeyCode Key(string s)
		{
			switch (s.ToLowerInvariant())
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.Return;
			}
			// Names not matched above are parsed case-insensitively as KeyCode members, so "space"
			// gives KeyCode.Space.
			return (KeyCode)Enum.Parse(typeof(KeyCode), s, true);
		}

		// Runs one command; false to stop
		public static bool Run(string line, TextWriter output)
		{
			// A null separator splits on any whitespace and empty entries are dropped; Main trims
			// the line and skips empty ones, so words[0] exists.
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			switch (words[0].ToLowerInvariant())
			{
				case "frames":
					Engine.Step(int.Parse(words[1]));
					break;
				case "press":
				case "hold":
				{
					// KEY, or keys held together: BackQuote+D
					KeyCode[] keys = Array.ConvertAll(words[1].Split('+'), Key);
					// Keys go down together for one frame (press) or N frames (hold), then up for
					// one more frame so the game sees the release: "hold Right 30" runs 31 frames.
					Array.ForEach(keys, key => Input.SetKey(key, true));
					Engine.Step(words[0].ToLowerInvariant() == "hold" ? int.Parse(words[2]) : 1);
					Array.ForEach(keys, key => Input.SetKey(key, false));
					Engine.Step(1);
					break;
				}
				case "pad":
					Pad(words);
					break;
				case "steam":
					Steam(words);
					break;
				case "click":
				{
					// the IMGUI button that shows TEXT returns true when the next frame draws it
					string text = string.Join(" ", words, 1, words.Length - 1);
					// If a button showing TEXT was drawn during the frame, the text has been taken
					// off the queue; if Remove still finds it, nothing matched, and removing it
					// keeps it from clicking a later button.
					GUI.PendingClicks.Add(text);
					Engine.Step(1);
					if (GUI.PendingClicks.Remove(text))
						output.WriteLine("? no button " + text);
					break;
				}
				case "show":
					Show(output);
					break;
				case "load":
					SceneManager.LoadScene(words[1]);
					// The requested scene is only in place after a frame, so one is stepped.
					Engine.Step(1);
					break;
				case "move":
					Move(words[1], Num(words[2]), Num(words[3]), output);
					break;
				case "quit":
					return false;
				default:
					output.WriteLine("? unknown command: " + words[0] + " (frames N, press KEY[+KEY..], hold KEY[+KEY..] N, pad attach, pad press N CONTROL, pad hold N CONTROL FRAMES, pad stick N X Y FRAMES, steam join|invite|leave NAME, click TEXT, show, load SCENE, move NAME X Y, quit)");
					break;
			}
			return true;
		}

		// Pads are numbered from 1 in the order they were attached; CONTROL is an InControl InputControlType name
		static void Pad(string[] words)
		{
			string verb = words[1].ToLowerInvariant();
			if (verb == "attach")
			{
				// Names follow the attach count, so the first pad is "Pad 1", matching the 1-based
				// N used below.
				InputManager.AttachDevice(new InputDevice("Pad " + (InputManager.Devices.Count + 1)));
				return;
			}
			if (verb != "press" && verb != "hold" && verb != "stick")
				throw new ArgumentException("pad attach, pad press N CONTROL, pad hold N CONTROL FRAMES, pad stick N X Y FRAMES");
			// N counts from 1: "pad press 1 Action1" uses Devices[0].
			InputDevice pad = InputManager.Devices[int.Parse(words[2]) - 1];
			Action<float> set;
			if (verb == "stick")
			{
				float x = Num(words[3]), y = Num(words[4]);
				// The direction is scaled by v so set(0f) recentres the stick.
				set = v => pad.SetLeftStick(x * v, y * v);
			}
			else
			{
				var control = (InputControlType)Enum.Parse(typeof(InputControlType), words[3], true);
				set = v => pad.SetControl(control, v);
			}
			set(1f);
			// FRAMES is words[4] for hold but words[5] for stick: "pad stick 1 1 0 20" pushes
			// right for 20 frames, then one release frame.
			Engine.Step(verb == "press" ? 1 : int.Parse(words[verb == "stick" ? 5 : 4]));
			set(0f);
			Engine.Step(1);
		}

		// What a friend does in their own Steam client; then the frames in which Steam's callbacks reach the game (an accepted
		// invitation takes two: the request, then the lobby's answer) and its menus show them
		static void Steam(string[] words)
		{
			switch (words[1].ToLowerInvariant())
			{
				case "join": Steamworks.SteamFriendClient.Join(words[2]); break;
				case "invite": Steamworks.SteamFriendClient.Invite(words[2]); break;
				case "leave": Steamworks.SteamFriendClient.Leave(words[2]); break;
				default: throw new ArgumentException("steam join NAME, steam invite NAME, steam leave NAME");
			}
			Engine.Step(3);
		}

		static void Move(string name, float x, float y, TextWriter output)
		{
			GameObject go = GameObject.Find(name);
			if (go == null)
			{
				output.WriteLine("? no object " + name);
				return;
			}
			// z is kept so the object's depth is unchanged.
			go.transform.position = new Vector3(x, y, go.transform.position.z);
			var body = go.GetComponent<Rigidbody2D>();
			if (body != null)
			{
				// The body is moved too and its motion cleared, so physics neither puts it back
				// nor carries old speed.
				body.position = new Vector2(x, y);
				body.velocity = Vector2.zero;
				body.angularVelocity = 0f;
			}
		}

		public static void Show(TextWriter o)
		{
			o.WriteLine("scene: " + SceneManager.GetActiveScene().name + "  frame " + Time.frameCount + "  time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture));
			// The match line appears only while a SystemMatch exists; goals[0] and goals[1] are
			// the two teams' scores.
			if (Singleton<SystemMatch>.GetValid())
			{
				SystemMatch m = Systems.Match;
				int[] goals = m.GetGoals();
				o.WriteLine("match: " + m.GetMatchState() + "  mode " + m.GetMode() + "  time " + m.GetMatchTimer().ToString("0.0", CultureInfo.InvariantCulture)
					+ "  score " + goals[0] + " - " + goals[1] + "  result " + m.GetResult());
			}
			foreach (var sm in UnityEngine.Object.FindObjectsOfType<StateMachine>())
				o.WriteLine("state " + sm.name + ": " + sm.GetStateName());
			foreach (var text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
				if (!string.IsNullOrEmpty(text.text))
					o.WriteLine("text " + text.name + ": " + text.text.Replace("\n", " | "));
			if (CameraGameMenu.Get != null)
				o.WriteLine("menu camera: " + Pos(CameraGameMenu.Get.transform.position) + "  size " + F(CameraGameMenu.Get.GetCamera().orthographicSize));
			foreach (var mech in UnityEngine.Object.FindObjectsOfType<MenuMech>())
				o.WriteLine("menu mech: " + Pos(mech.transform.position) + "  velocity " + Pos(mech.GetVelocity()));
			AchievementShow.Write(o);
			NetShow.Write(o);
			ShowReplayMusic.Write(o);
			LobbyScene.ShowPlayers(o);
			ArenaScene.ShowGame(o);
		}
	}
}
