// The match's prefabs: the GUI stack items GuiManager adds by name (GuiGoal, GuiMatchComplete), the HUD effects
// GuiGame instantiates (countdown, go, time up) and the pooled goal effects (particles, speed lines).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class GamePrefabs
	{
		// Called by Prefabs.CreateGuiManager while the systems are built
		public static IEnumerable<GuiStackItem> CreateGuiPrefabs()
		{
			// Returns GuiGoal first, then GuiMatchComplete; both are built anew on each call.
			return new[] { GuiGoal(), GuiMatchComplete() };
		}

		/// <summary>
		/// The item is a UI object parked under Prefabs.Root. Its sort order and focus flag are set
		/// by field name, and m_dontDestroyOnLoad is always false.
		/// </summary>
		static T StackItem<T>(string name, int sortOrder, bool takesFocus) where T : GuiStackItem
		{
			var go = Util.MakeUI(name, Prefabs.Root);
			return Util.Add<T>(go, "m_sortOrder", sortOrder, "m_takesFocus", takesFocus, "m_dontDestroyOnLoad", false);
		}

		static GameObject Container(string name, Transform parent)
		{
			return Util.MakeUI(name, parent);
		}

		/// <summary>
		/// The three transition entries are two open poses at y, tilted +6.4 and -6.4 degrees, and
		/// one closed pose at closedY with no tilt, each taking 0.3 seconds.
		/// </summary>
		static GuiTransitionLerpTo Bar(string name, Transform parent, float y, float closedY)
		{
			var go = Util.MakeUI(name, parent);
			var data = new List<object>
			{
				Util.New(typeof(GuiTransitionLerpTo), "TransitionData", "m_position", new Vector2(0f, y), "m_angle", 6.4f, "m_time", 0.3f),
				Util.New(typeof(GuiTransitionLerpTo), "TransitionData", "m_position", new Vector2(0f, y), "m_angle", -6.4f, "m_time", 0.3f),
				Util.New(typeof(GuiTransitionLerpTo), "TransitionData", "m_position", new Vector2(0f, closedY), "m_angle", 0f, "m_time", 0.3f),
			};
			// The type field takes the PositionY and Angle flags combined and cast to int. So only
			// the y position and the angle are driven.
			return Util.Add<GuiTransitionLerpTo>(go, "m_type", (int)(GuiTransitionLerpTo.eType.PositionY | GuiTransitionLerpTo.eType.Angle), "m_data", data);
		}

		static GuiStackItem GuiGoal()
		{
			// Sort order 25, and the item does not take focus.
			var item = StackItem<GuiGoal>("GuiGoal", 25, false);
			Transform t = item.transform;
			var quad = Util.MakeUI("Quad", t).AddComponent<Image>();
			quad.color = new Color(1f, 1f, 1f, 0.5f);
			var bars = Container("Bars", t);
			// The top bar opens at y 480 and closes at 700; the bottom bar mirrors it at -480 and
			// -700.
			var barTop = Bar("BarTop", bars.transform, 480f, 700f);
			var barBottom = Bar("BarBottom", bars.transform, -480f, -700f);
			var score = Container("ContainerScore", t);
			var scoreText = Util.Text("GoalText", score.transform, "");
			var tally = Container("ContainerTally", t);
			var tallyLeft = Util.Text("TallyLeft", tally.transform, "");
			// Each tally text also carries a SpriteAnim on its own object.
			tallyLeft.gameObject.AddComponent<PowerTools.SpriteAnim>();
			var tallyRight = Util.Text("TallyRight", tally.transform, "");
			tallyRight.gameObject.AddComponent<PowerTools.SpriteAnim>();

			// Fill sets the GuiGoal fields by name. The speed lines and goal particle prefabs are
			// built here, inside this call, as plain parked objects.
			return Util.Fill(item,
				"m_animTallyNumber", Util.Anim("TallyNumber", 0.5f),
				"m_prefabSpeedLines", SpeedLines(),
				"m_prefabGoalParticle", GoalParticle(),
				"m_quad", quad,
				"m_containerScore", score,
				"m_containerBars", bars,
				"m_barTop", barTop,
				"m_barBottom", barBottom,
				"m_containerTally", tally,
				"m_textScore", scoreText,
				"m_textTallyLeft", tallyLeft,
				"m_textTallyRight", tallyRight);
		}

		static GameObject SpeedLines()
		{
			var go = Prefabs.Park("SpeedLines");
			var lines = Util.Make("Lines", go.transform);
			// The lines' sprite and SpriteAnim sit on a child, so the parked root itself has no
			// renderer.
			lines.AddComponent<SpriteRenderer>().sprite = Util.Sprite("SpeedLines");
			lines.AddComponent<PowerTools.SpriteAnim>();
			return go;
		}

		static GameObject GoalParticle()
		{
			var go = Prefabs.Park("GoalParticle");
			go.AddComponent<ParticleSystem>();
			return go;
		}

		static GuiStackItem GuiMatchComplete()
		{
			// Same sort order, 25, and the same no-focus setting as GuiGoal.
			var item = StackItem<GuiMatchComplete>("GuiMatchComplete", 25, false);
			Transform t = item.transform;
			var main = Container("ContainerMain", t);
			var scoreL = Util.Text("ScoreLeft", main.transform, "");
			var scoreR = Util.Text("ScoreRight", main.transform, "");
			// The forfeit and result texts are handed over as GameObjects, not as Text components.
			var forfeitL = Util.Text("ForfeitLeft", main.transform, "FORFEIT").gameObject;
			var forfeitR = Util.Text("ForfeitRight", main.transform, "FORFEIT").gameObject;
			var winL = Util.Text("WinLeft", t, "RED TEAM WINS!").gameObject;
			var winR = Util.Text("WinRight", t, "BLUE TEAM WINS!").gameObject;
			var draw = Util.Text("Draw", t, "DRAW!").gameObject;
			// Both forfeit colours are the same mid grey, 0.5 in each channel.
			return Util.Fill(item,
				"m_textScoreL", scoreL,
				"m_textScoreR", scoreR,
				"m_forfeightL", forfeitL,
				"m_forfeightR", forfeitR,
				"m_containerMain", main,
				"m_containerWinL", winL,
				"m_containerWinR", winR,
				"m_containerDraw", draw,
				"m_forfeightColorL", new Color(0.5f, 0.5f, 0.5f),
				"m_forfeightColorR", new Color(0.5f, 0.5f, 0.5f));
		}

		// ---- HUD effects (GuiGame instantiates them under itself; they remove themselves) -------------------
		public static GameObject EffectCountdown { get { return Prefabs.Get("EffectCountdown", () => HudEffect("EffectCountdown", "3 2 1", 2.9f)); } }
		/// <summary>
		/// Each effect property passes a name and a builder to Prefabs.Get. The builder's last
		/// argument is the lifetime: countdown 2.9 s, go 1 s, time up 2 s.
		/// </summary>
		public static GameObject EffectGo { get { return Prefabs.Get("EffectGo", () => HudEffect("EffectGo", "GO!", 1f)); } }
		public static GameObject EffectTimeUp { get { return Prefabs.Get("EffectTimeUp", () => HudEffect("EffectTimeUp", "TIME UP!", 2f)); } }

		static GameObject HudEffect(string name, string text, float time)
		{
			// The effect is a UI object with one text child named after it plus "Text". Effect
			// removes it after the given time, not at an animation's end.
			var go = Util.MakeUI(name, Prefabs.Root);
			Util.Text(name + "Text", go.transform, text);
			Util.Add<Effect>(go, "m_destroyAfterTime", time, "m_destroyOnAnimEnd", false);
			return go;
		}
	}
}
