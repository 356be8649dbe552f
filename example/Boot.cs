// Unity's player part: registers the scenes, builds the system prefabs and Constants, creates the boot object
// with SystemMain and opens the first scene.
using System;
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

		// The other scenes the code loads (and SceneMenuJoin, which the example holds for MenuJoin)
		static void RegisterOtherScenes()
		{
			SceneManager.RegisterScene("SceneLobby", LobbyScene.Build);
			SceneManager.RegisterScene("SceneLoad", LoadScene.Build);
			SceneManager.RegisterScene("SceneTestRobin", TestRobinScene.Build);
			SceneManager.RegisterScene("SceneMenuJoin", MenuJoinScene.Build);
			foreach (string arena in Prefabs.ARENA_SCENES)
			{
				string name = arena;
				SceneManager.RegisterScene(name, () => ArenaScene.Build(name));
			}
		}
	}
}
