// The rules of the project's own systems (issue 5): audio volumes per type and stop, pool reuse, pause,
// achievements unlocked once and kept through a save and load.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Tests
{
	public class SystemTests
	{
		class Spawned : MonoBehaviour
		{
			public int m_spawns;
			void OnSpawn() { m_spawns++; }
		}

		[Fact]
		public void Audio_VolumePerTypeScalesWhatPlays_StopEndsItAtOnceOrAfterAFade()
		{
			Game.Boot();
			Game.EmptyScene();
			AudioSource music = SystemAudio.PlayMusic(Constants.Get.m_musicTitle);
			AudioSource sound = SystemAudio.Play("SoundGoal");
			SystemAudio.SetVolume(AudioCue.eAudioType.Music, 0.5f);
			SystemAudio.SetVolume(AudioCue.eAudioType.Sound, 2f);
			Assert.Equal(0.5f, music.volume);
			Assert.Equal(1f, sound.volume);
			Assert.True(Systems.Audio.GetIsActiveMusic(Constants.Get.m_musicTitle));

			AudioSource stopped = sound;
			SystemAudio.Stop(ref sound);
			Assert.Null(sound);
			Assert.False(stopped.isPlaying);
			SystemAudio.Stop(music, 1f);
			Game.Frames(30);
			Assert.True(music.isPlaying);
			Assert.Equal(0.25f, music.volume, 2);
			Game.Frames(35);
			Assert.True(music == null && Systems.Audio.GetActiveMusicSource() == null);
		}

		[Fact]
		public void Pool_ReusesADespawnedInstance_DestroysStrays_ForgetsAllOnLevelDeload()
		{
			Game.Boot();
			GameObject prefab = Example.Prefabs.Park("Thing", typeof(Spawned));
			GameObject first = prefab.Spawn(new Vector3(1, 2, 0));
			first.Despawn();
			Assert.False(first.activeSelf);
			GameObject again = prefab.Spawn(new Vector3(3, 4, 0));
			Assert.Same(first, again);
			Assert.True(again.activeSelf);
			Assert.Equal(new Vector3(3, 4, 0), again.transform.position);
			Assert.Equal(1, again.GetComponent<Spawned>().m_spawns);
			Assert.NotSame(again, prefab.Spawn());   // in use: a new one

			var stray = new GameObject("Stray");
			stray.Despawn();
			again.Despawn();
			SystemPool.OnGameLevelDeload();
			Game.Frames(1);
			Assert.True(stray == null && again == null);
			Assert.NotSame(again, prefab.Spawn());
		}

		[Fact]
		public void Pause_FreezesTheBodiesButNotTheClock_UnpauseLeavesBodiesFrozenBeforeAsTheyWere()
		{
			Game.Boot();
			Game.EmptyScene();
			var moving = new GameObject("Moving").AddComponent<Rigidbody2D>();
			moving.gravityScale = 0f;
			moving.velocity = new Vector2(6f, 0f);
			var off = new GameObject("Off").AddComponent<Rigidbody2D>();
			off.simulated = false;

			Systems.Time.PauseGame();
			float time = Time.time;
			Game.Frames(30);
			Assert.True(Systems.Time.Paused);
			Assert.Equal(0f, moving.position.x);
			Assert.Equal(time + 0.5f, Time.time, 3);
			Systems.Time.UnPauseGame();
			Game.Frames(30);
			Assert.Equal(3f, moving.position.x, 2);
			Assert.False(off.simulated);
		}

		[Fact]
		public void Achievements_UnlockOnce_AndStayUnlockedThroughASaveAndTheNextStart()
		{
			var unlocked = new List<string>();
			Game.Boot();
			Systems.Achievements.CallbackOnUnlock += data => unlocked.Add(data.m_name);
			var goals = Systems.Achievements.GetComponentInChildren<AchievementDataGoals>();
			Systems.Achievements.Unlock(goals, "local");
			Systems.Achievements.Unlock(goals, "local");
			Game.Frames(5);
			Assert.Equal(new[] { "GOALS_5" }, unlocked);
			Assert.True(File.Exists(Path.Combine(Game.Dir, "Save.sav")));

			Game.Boot(again: true);
			Game.Frames(5);
			Systems.Achievements.CallbackOnUnlock += data => unlocked.Add(data.m_name);
			Systems.Achievements.Unlock(Systems.Achievements.GetComponentInChildren<AchievementDataGoals>(), "local");
			Systems.Achievements.Unlock(Systems.Achievements.GetComponentInChildren<AchievementDataWins>(), "local");
			Assert.Equal(new[] { "GOALS_5", "WINS_1" }, unlocked);
		}
	}
}
