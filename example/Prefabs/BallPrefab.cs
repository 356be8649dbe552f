// The ball prefab: Ball on the same object as its Rigidbody2D and CircleCollider2D, on the ball layer (17, which
// GoalTrigger's sensors look for); the squish and visuals transforms, a trail, a small collider on top that tells
// the ball it is stuck under something, and a bounce sound.
using UnityEngine;

namespace Example
{
	public static class BallPrefab
	{
		public const float RADIUS = 1f;

		public static GameObject Create()
		{
			var go = Prefabs.Park("Ball");
			go.layer = (int)eLayers.Ball;
			var body = go.AddComponent<Rigidbody2D>();
			body.mass = 1f;
			go.AddComponent<CircleCollider2D>().radius = RADIUS;

			var squish = Util.Make("Squish", go.transform);
			var visuals = Util.Make("Visuals", squish.transform);
			visuals.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Ball");
			var trail = Util.Make("Trail", go.transform);
			trail.AddComponent<TrailRenderer>();

			var stuck = Util.Make("StuckDetector", go.transform);
			stuck.layer = (int)eLayers.Ball;
			stuck.transform.localPosition = new Vector3(0f, RADIUS * 0.8f, 0f);
			var stuckCollider = stuck.AddComponent<CircleCollider2D>();
			stuckCollider.radius = RADIUS * 0.3f;
			go.AddComponent<RigidBodyCenter>(); // the centre of mass back in the middle, where the stuck detector's collider moved it from

			Util.Add<VelocitySound>(go, "m_data", new[]
			{
				Util.New(typeof(VelocitySound), "SoundData", "cue", Prefabs.Cue("SoundBallBounce"), "m_minVelocity", 30f, "m_maxVelocity", 300f,
					"m_minVolume", 0.2f, "m_maxVolume", 1f),
			}, "m_minRepeatTime", 0.1f);
			Util.Add<Ball>(go,
				"m_squishTrans", squish.transform,
				"m_visualsTrans", visuals.transform,
				"m_bounceSquishCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f),
				"m_stuckCollider", stuckCollider);
			ReplayScene.Add(go, eReplayDataMask.Active | ReplayScene.MOVE); // replayed after a goal
			return go;
		}
	}
}
