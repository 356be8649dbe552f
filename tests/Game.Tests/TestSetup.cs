// The tests' shared start: each test boots the example's game (Example.Boot.Start, as `dotnet run --project example` does)
// in a folder of its own and drives it with frames and keys.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Static state, the working directory and the environment are shared, hence tests run one at a
	/// time.
	/// </summary>
	public static class Game
	{
		// The test's folder: working directory (Save.sav), Data/ (GAME_DATA_PATH), Cloud/ (GAME_CLOUD_PATH)
		public static string Dir { get; private set; }

		static readonly StringWriter s_log = new StringWriter();

		// What the game logged since the last Boot
		public static string Log => s_log.ToString();

		// Boots the game in a fresh folder (again: in the same folder, as a second start of the program would)
		public static void Boot(bool again = false)
		{
			// The first boot always makes a new folder. Only a repeat boot reuses it.
			if (!again || Dir == null)
			{
				if (Dir != null)
					try { Directory.Delete(Dir, true); } catch (IOException) { }
				Dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(Dir);
			}
			Directory.SetCurrentDirectory(Dir);
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Dir, "Data"));
			Environment.SetEnvironmentVariable("GAME_CLOUD_PATH", Path.Combine(Dir, "Cloud"));
			// Clear and redirect before Start, so Log holds only this boot's output.
			s_log.GetStringBuilder().Clear();
			Console.SetOut(s_log);
			Example.Boot.Start();
		}

		// Swaps the menu scene for an empty one (the systems stay): for tests of the systems on their own
		public static void EmptyScene()
		{
			SceneManager.RegisterScene("Empty", () => { });
			SceneManager.LoadScene("Empty");
			Engine.Step(1);
		}

		public static void Frames(int n) => Engine.Step(n);

		// Each key down for one frame, then up for one frame, in turn
		public static void Press(params KeyCode[] keys)
		{
			foreach (KeyCode key in keys)
			{
				Input.SetKey(key, true);
				// A step between down and up lets the game see the key held for a frame.
				Engine.Step(1);
				Input.SetKey(key, false);
				Engine.Step(1);
			}
		}
	}
}
