// `show` extras for the goal replay, the replay GIF, the playing music and the debug system.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Example
{
	public static class ShowReplayMusic
	{
		static string F(object v) { return Program.F((float)v); }

		public static void Write(TextWriter o)
		{
			SystemReplay replay = Systems.Replay;
			if (replay != null && SystemGame.GetValid())
			{
				string state = SystemReplay.GetReplaying() ? "playing" : SystemReplay.GetRecording() ? "recording" : "idle";
				float goal = (float)Util.Get(replay, "m_goalTime");
				o.WriteLine("replay: " + state + "  time " + F(Util.Get(replay, "m_time")) + " of " + F(Util.Get(replay, "m_timeEnd"))
					+ (goal >= 0f ? "  goal at " + Program.F(goal) : "") + (SystemReplay.GetReplaying() ? "  speed " + Program.F(SystemReplay.GetPlaybackSpeed()) : "")
					+ "  replay active " + SystemGame.GetReplayActive());
			}

			// GIFs: the game camera's recorder, and the files in its folder (width x height from the GIF header)
			Moments.Recorder recorder = CameraGame.Get != null ? CameraGame.Get.GetComponent<Moments.Recorder>() : null;
			string folder = recorder != null ? recorder.SaveFolder : Application.persistentDataPath;
			var files = new List<string>();
			foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.gif") : new string[0])
			{
				byte[] head = new byte[10];
				using (FileStream s = File.OpenRead(file))
					s.Read(head, 0, 10);
				files.Add(Path.GetFileName(file) + " " + (head[6] | head[7] << 8) + "x" + (head[8] | head[9] << 8));
			}
			if (recorder != null || files.Count > 0)
				o.WriteLine("gif: option " + Systems.OptionsData.GifRecordingType + (recorder != null ? "  recorder " + recorder.State + " " + recorder.Width + "x" + recorder.Height
					+ ", " + recorder.FrameCount + " frames" : "") + "  files in " + folder + ": " + (files.Count > 0 ? string.Join(", ", files) : "none")
					+ "  folder to open " + (Util.Get(Systems.Main, "m_showFolderOnDefocus") ?? "none"));

			// Music: the active track and any still fading out
			if (Systems.Audio != null)
			{
				var music = new List<string>();
				object active = Util.Get(Systems.Audio, "m_music");
				foreach (object sound in (IList)Util.Get(Systems.Audio, "m_playing"))
				{
					var source = (AudioSource)Util.Get(sound, "m_source");
					var cue = (AudioCue)Util.Get(sound, "m_cue");
					if ((AudioCue.eAudioType)Util.Get(sound, "m_type") == AudioCue.eAudioType.Music && source != null && cue != null)
						music.Add((sound == active ? "" : "fading ") + cue.name + " volume " + Program.F(source.volume));
				}
				o.WriteLine("music: " + (music.Count > 0 ? string.Join(", ", music) : "none"));
			}

			// Debug (once on): its switches, and what its OnGUI drew on the last frame
			if (SystemDebug.Get != null && SystemDebug.GetEnabled())
			{
				SystemDebug.DebugData data = SystemDebug.Data;
				o.WriteLine("debug: on  hud " + (data.m_hudDisabled ? "hidden" : "shown") + "  mech debug controls " + data.m_mechDebugControls);
				int log = GUI.Drawn.LastIndexOf("Log:");
				if (log >= 0)
					o.WriteLine("debug log on screen: " + string.Join(" | ", GUI.Drawn.GetRange(log, GUI.Drawn.Count - log)));
			}
		}
	}

	// Scene data for the replay: a Replayable recording the given kinds, with the scripts it turns off during the replay
	public static class ReplayScene
	{
		public const eReplayDataMask MOVE = eReplayDataMask.PositionX | eReplayDataMask.PositionY | eReplayDataMask.Angle;

		public static Replayable Add(GameObject go, eReplayDataMask mask, params MonoBehaviour[] movement)
		{
			return Add(go, mask, new Replayable.ReplayFloat(), movement);
		}

		public static Replayable Add(GameObject go, eReplayDataMask mask, Replayable.ReplayFloat customFloat, params MonoBehaviour[] movement)
		{
			return Util.Add<Replayable>(go, "m_recordMask", mask, "m_customFloatSettings", customFloat, "m_movementComponents", movement);
		}
	}
}
