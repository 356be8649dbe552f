// Issue 10: the goal replay (SystemReplay, Replayable) and saving it as a GIF. The recording rules on their own, then
// the two jobs in an arena (MatchTests' Arena helper).
using System.Collections.Generic;
using System.IO;
using Example;
using UnityEngine;

namespace Tests
{
	public class ReplayTests
	{
		// A replay system and one recorded object, outside any scene
		static Replayable Recorded(eReplayDataMask mask)
		{
			// Reset first so this SystemReplay and object are the only ones, which is what Streams
			// relies on.
			Engine.Reset();
			new GameObject("SystemReplay").AddComponent<SystemReplay>();
			var go = new GameObject("Thing");
			go.AddComponent<SpriteRenderer>().sprite = Util.Sprite("A");
			var thing = ReplayScene.Add(go, mask, new Replayable.ReplayFloat { m_max = 10f, m_delta = 0.05f, m_accuracy = 0.01f });
			Engine.Step(1); // Start registers it
			return thing;
		}

		/// <summary>
		/// Reads the first recorded object's streams, so it only fits a setup with one Replayable,
		/// as Recorded makes.
		/// </summary>
		static MemoryStream[] Streams() => ((List<SystemReplay.ReplayableData>)Util.Get(Systems.Replay, "m_data"))[0].m_streams;

		// Moves the object along x (and its custom float) by the steps given, a frame each
		static void Run(Replayable thing, int frames, float dx, float df)
		{
			for (int i = 0; i < frames; ++i)
			{
				thing.transform.localPosition += new Vector3(dx, 0f, 0f);
				thing.SetCustomFloat(thing.GetCustomFloat() + df);
				Engine.Step(1);
			}
		}

		[Fact]
		public void Recording_StoresOnlySamplesThatLeaveThePredictedMotion()
		{
			Replayable thing = Recorded(eReplayDataMask.PositionX | eReplayDataMask.CustomFloat);
			thing.SetCustomFloat(5f);
			SystemReplay.StartRecording();
			// Each element is 4 bytes, so a stream of 8 bytes holds 2 samples.
			System.Func<int, long> elements = stream => Streams()[stream].Length / 4; // [ushort time][short position | 2-byte float]

			Run(thing, 30, 0.1f, 0.01f);
			long[] steady = { elements(0), elements(1) };
			Run(thing, 60, 0.1f, 0.01f);
			Assert.Equal(steady, new[] { elements(0), elements(1) });     // on the line: the last sample moves along, none added
			// Two samples fix a straight line. Later frames on that line only move the last sample
			// along.
			Assert.Equal(new long[] { 2, 2 }, steady);

			Run(thing, 30, -0.1f, -0.01f);                                 // a turn leaves the prediction: new samples
			long[] turned = { elements(0), elements(1) };
			Assert.True(turned[0] > 2 && turned[1] > 2);
			Run(thing, 60, -0.1f, -0.01f);
			Assert.Equal(turned, new[] { elements(0), elements(1) });
		}

		[Fact]
		public void Playback_InterpolatesBetweenSamplesAndReplaysChangesAtTheirTime()
		{
			// The cast to -1 sets every bit of the mask.
			Replayable thing = Recorded((eReplayDataMask)(-1));          // every kind, Pool and Wave bits too
			// There is one stream per eReplayData kind.
			Assert.Equal((int)eReplayData.Count, Streams().Length);
			var spriteA = thing.GetComponent<SpriteRenderer>().sprite;
			var order = Util.Add<ReplaySpriteOrderOverride>(new GameObject("Front"), "m_replaySortOrder", 50).gameObject.AddComponent<SpriteRenderer>();
			var head = new GameObject("Head").AddComponent<MechHeadReplayFix>();
			head.transform.localPosition = new Vector3(1f, 2f, 0f);
			// Step once so the order override and head objects run their Start before recording.
			Engine.Step(1);

			var events = new List<int>();
			thing.CallbackReplayEvent += events.Add;
			thing.SetCustomFloat(5f);
			SystemReplay.StartRecording();
			Run(thing, 60, 0.1f, 0.01f);                                   // x = 0.1 and the float + 0.01 a frame; samples every 11
			thing.transform.localScale = new Vector3(-1f, 1f, 1f);         // then it turns round, changes frame, raises event 3
			thing.GetComponent<SpriteRenderer>().sprite = Util.Sprite("B");
			thing.RecordEvent(3);
			Run(thing, 30, 0.1f, 0.01f);

			// At speed 0 the playback time stays where it is set while frames are stepped.
			SystemReplay.SetPlaybackSpeed(0f);
			SystemReplay.SetPlaybackTime(0.5f);
			// Move the head away after recording, so its later position shows playback put it back
			// at (1, 2).
			head.transform.localPosition = Vector3.zero;
			Engine.Step(1);
			// Drop events raised so far, so only the ones passed between 0.5 s and 1.25 s remain.
			events.Clear();
			// At 60 frames a second, 0.5 s is frame 30: x = 30 × 0.1 = 3.0 and the float is 5 +
			// 0.3 = 5.3.
			Assert.Equal(3.0f, thing.transform.localPosition.x, 2);          // between samples, on the recorded line
			Assert.Equal(5.3f, thing.GetCustomFloat(), 2);
			Assert.True(thing.transform.localScale.x > 0f);                // before the turn
			Assert.Same(spriteA, thing.GetComponent<SpriteRenderer>().sprite);
			Assert.Equal(50, order.sortingOrder);                          // the replay-start callback
			Assert.Equal(new Vector3(1f, 2f, 0f), head.transform.localPosition);

			SystemReplay.SetPlaybackTime(1.25f);
			Engine.Step(1);
			// 1.25 s is frame 75: x = 7.5 and the float is 5.75, after the turn at frame 60.
			Assert.Equal(7.5f, thing.transform.localPosition.x, 2);
			Assert.Equal(5.75f, thing.GetCustomFloat(), 2);
			Assert.Equal(new[] { 3 }, events);                             // passed on the way
			Assert.True(thing.transform.localScale.x < 0f);
			Assert.Equal("B", thing.GetComponent<SpriteRenderer>().sprite.name);
		}

		// From kick-off: a second at rest, the ball put at (20, 10), a goal for team 0 three seconds later; returns the
		// recording time of the goal
		internal static float ScoreAfterARun()
		{
			Game.Frames(60);
			Arena.Move(Arena.Ball, new Vector2(20f, 10f));
			Game.Frames(180);
			Arena.Score(0);
			// Two more frames let the goal be taken in before m_goalTime is read.
			Game.Frames(2);
			return (float)Util.Get(Systems.Replay, "m_goalTime");
		}

		[Fact]
		public void Goal_IsReplayedFromBeforeTheGoal_ThenTheNextRoundStarts()
		{
			Arena.Start();
			float goal = ScoreAfterARun();
			Assert.True(goal > 0f && SystemReplay.GetRecording() && !SystemGame.GetReplayActive());

			// From before the goal (here the kick-off), at full speed well before the goal
			Arena.RunUntil(() => SystemGame.GetReplayActive(), 900);
			System.Func<float> time = () => (float)Util.Get(Systems.Replay, "m_time");
			float t0 = time();
			Game.Frames(30);
			// 30 frames advancing 0.5 s is speed 1.
			Assert.Equal(0.5f, time() - t0, 2);
			Assert.False(SystemGame.GetMech(0).enabled);                   // movement scripts off, bodies moved by the replay
			Assert.True(Arena.Ball.GetComponent<Rigidbody2D>().isKinematic);
			Arena.RunUntil(() => time() >= 2f, 600);
			Assert.Equal(new Vector2(20f, 10f), (Vector2)Arena.Ball.transform.position); // the ball back on its run

			// slowed around the goal
			Arena.RunUntil(() => time() >= goal, 600);
			t0 = time();
			Game.Frames(30);
			// 30 frames advancing 0.15 to 0.3 s is a speed of 0.3 to 0.6.
			Assert.InRange(time() - t0, 0.15f, 0.3f);

			Arena.RunUntil(() => !SystemGame.GetReplayActive(), 900);
			Arena.RunUntil(() => SystemReplay.GetRecording(), 900);        // the next round, its own recording
			// A time under 1 s shows the recording restarted.
			Assert.True(SystemGame.GetGameStarted() && time() < 1f);
		}

		[Fact]
		public void SaveGifDuringTheReplay_WritesTheGifAtTheOptionsWidth()
		{
			Arena.Start();
			Systems.OptionsData.GifRecordingType = eReplayGifType.Medium;
			ScoreAfterARun();
			Arena.RunUntil(() => SystemGame.GetReplayActive(), 900);
			Assert.NotNull(GameObject.Find("ReplayGifControls"));          // the GIF controls, shown with the option on
			Game.Frames(60);

			Game.Press(KeyCode.G);
			var status = new List<string>();
			// Capped at 120 frames so the test ends even if the status never closes.
			for (int i = 0; i < 120 && Systems.Gui.GetGuiStackItem("GuiGifStatus") != null; ++i)
			{
				status.Add(Systems.Gui.GetGuiStackItem("GuiGifStatus").GetComponentInChildren<UnityEngine.UI.Text>().text);
				Game.Frames(1);
			}
			Assert.Contains("Saving Gif 100%", status);

			string folder = Application.persistentDataPath;
			string[] gifs = Directory.GetFiles(folder, "*.gif");
			Assert.Single(gifs);
			byte[] gif = File.ReadAllBytes(gifs[0]);
			// A GIF starts with "GIF89a", then the width as a little-endian ushort. Medium gives
			// 600.
			Assert.Equal("GIF89a600", System.Text.Encoding.ASCII.GetString(gif, 0, 6) + (gif[6] | gif[7] << 8));
			Assert.Equal(folder, Util.Get(Systems.Main, "m_showFolderOnDefocus"));
		}
	}
}
