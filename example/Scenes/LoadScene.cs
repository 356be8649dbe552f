// Builder of SceneLoad: the loading scene the owner passes through (reconnect, F5), whose LevelLoad loads the match's arena.
using UnityEngine;

namespace Example
{
	public static class LoadScene
	{
		public static void Build()
		{
			var canvasGo = Util.MakeUI("CanvasLoad", null);
			canvasGo.AddComponent<Canvas>();
			Util.Text("Loading", canvasGo.transform, "Loading...");
			Util.Make("LevelLoad", null, typeof(LevelLoad));
		}
	}
}
