// Unity's player part: registers the scenes, builds the system prefabs and Constants, creates the boot object
// with SystemMain and opens the first scene.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	public static class Boot
	{
		public const string FIRST_SCENE = "SceneMenuMain";

		// Resets the engine and boots the game; returns after the first frame, with SceneMenuMain loaded.
		public static void Start()
		{
			Engine.Reset();

			foreach (eLayers layer in Enum.GetValues(typeof(eLayers)))
				LayerMask.SetLayerName((int)layer, layer.ToString());

			SceneManager.RegisterScene(FIRST_SCENE, MenuScene.Build);
			RegisterOtherScenes();
			ArenaScene.AddShowExtras();

			Prefabs.CreateRoot();
			var systems = Prefabs.CreateSystems();
			Prefabs.CreateConstants(); // a live object (its AudioCues are the SystemAudio prefab's)

			// The boot object, as it sits in the first scene: built inactive so its fields are set before Awake
			var boot = new GameObject("SystemMain");
			boot.SetActive(false);
			var main = boot.AddComponent<SystemMain>();
			Util.Set(main, "m_systems", systems);
			Util.Set(main, "m_gameScenes", new System.Collections.Generic.List<string> { "SceneLobby" });
			var options = new SystemMain.OptionsData();
			options.MatchMode = eMatchMode.Timed;
			options.MatchModeTimeLimit = 5;
			options.MatchModeGoalLimit = 5;
			Util.Set(main, "m_optionsData", options);
			boot.SetActive(true);

			SceneManager.LoadScene(FIRST_SCENE);
			Engine.Step(1);
		}

		// ---- Hooks for helper G --------------------------------------------------------------------------
		// The other scenes' builders: LobbyScene.Build(), ArenaScene.Build(sceneName) for each Constants arena,
		// LoadScene.Build(), TestRobinScene.Build(), MenuJoinScene.Build() for "SceneMenuJoin" (static classes in namespace Example). They are looked up
		// by name so this compiles before they exist; G may replace these lines with direct calls.
		static void RegisterOtherScenes()
		{
			SceneManager.RegisterScene("SceneLobby", LobbyScene.Build);
			RegisterIfPresent("SceneLoad", "Example.LoadScene");
			SceneManager.RegisterScene("SceneTestRobin", TestRobinScene.Build);
			SceneManager.RegisterScene("SceneMenuJoin", MenuJoinScene.Build);
			if (!Program.ShowExtras.Contains(LobbyScene.ShowPlayers))
				Program.ShowExtras.Add(LobbyScene.ShowPlayers);
			foreach (string arena in Prefabs.ARENA_SCENES)
			{
				MethodInfo build = Builder("Example.ArenaScene", typeof(string));
				if (build != null)
				{
					string name = arena;
					SceneManager.RegisterScene(name, () => build.Invoke(null, new object[] { name }));
				}
			}
		}

		static void RegisterIfPresent(string scene, string typeName)
		{
			MethodInfo build = Builder(typeName);
			if (build != null)
				SceneManager.RegisterScene(scene, () => build.Invoke(null, null));
		}

		internal static MethodInfo Builder(string typeName, params Type[] args)
		{
			Type type = typeof(Boot).Assembly.GetType(typeName);
			return type == null ? null : type.GetMethod("Build", BindingFlags.Public | BindingFlags.Static, null, args, null);
		}

		// Calls a static `Create` method of one of G's prefab classes (e.g. "Example.MechPrefab"), null if absent
		internal static GameObject CreateIfPresent(string typeName, params object[] args)
		{
			Type type = typeof(Boot).Assembly.GetType(typeName);
			MethodInfo create = type == null ? null : type.GetMethod("Create", BindingFlags.Public | BindingFlags.Static);
			return create == null ? null : (GameObject)create.Invoke(null, args);
		}
	}
}
