// Builder of SceneTestRobin, the Photon test scene: a camera and the object carrying MenuPhotonTest (its IMGUI menu
// needs only the systems, which live across scenes).
using UnityEngine;

namespace Example
{
	public static class TestRobinScene
	{
		public static void Build()
		{
			var camGo = Util.Make("Camera", null);
			camGo.transform.position = new Vector3(0, 0, -10);
			var cam = camGo.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 10;

			Util.Make("MenuPhotonTest", null, typeof(MenuPhotonTest));
		}
	}
}
