// Builder of SceneMenuJoin: the join screen MenuJoin and its MenuJoinPlayer rows. Nothing in the game's code opens
// it (Unity's menu scene held it as a panel); the example gives it a scene of its own, opened with `load SceneMenuJoin`.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class MenuJoinScene
	{
		public static void Build()
		{
			var canvasGo = Util.MakeUI("CanvasMenuJoin", null);
			canvasGo.AddComponent<Canvas>();

			var join = Util.MakeUI("MenuJoin", canvasGo.transform);
			var players = Util.MakeUI("Players", join.transform);
			var status = Util.Text("Status", join.transform, "");

			// The arena list: item 0 is "Random" (MenuJoin skips it when reading the chosen arena); MenuJoin adds the arenas
			var arenas = Ui.Menu("Arenas", join.transform, join,
				Ui.Item("Random", "Random", "Play a random arena", "MsgArenaRandom"));
			Util.Set(arenas.Menu, "m_itemPrefab", Prefabs.Get("MenuJoinArenaItem", CreateArenaItem));

			Ui.States(join, ("Join", null), ("Arenas", arenas.Go));
			Util.Add<MenuJoin>(join,
				"m_playerContainer", players.transform,
				"m_txtStatus", status,
				"m_prefabPlayer", Prefabs.Get("MenuJoinPlayer", CreatePlayerItem),
				"m_menuArenas", arenas.Menu);
		}

		// The arena entry ListMenu.AddItem clones (its label set here: the list is hidden when the items are added)
		static GameObject CreateArenaItem()
		{
			var go = Util.MakeUI("ArenaItem", Prefabs.Root);
			Util.Add<ListMenuItemMain>(go, "m_text", Util.Text("Text", go.transform, ""));
			return go;
		}

		// A row of the join list: name, background and team arrows, and the player's figure (PlayerParts on a sprite)
		static GameObject CreatePlayerItem()
		{
			var go = Util.MakeUI("MenuJoinPlayer", Prefabs.Root);
			Transform t = go.transform;
			var bg = Util.MakeUI("Background", t).AddComponent<Image>();
			var arrowL = Util.MakeUI("ArrowLeft", t).AddComponent<Image>();
			var arrowR = Util.MakeUI("ArrowRight", t).AddComponent<Image>();
			var name = Util.Text("Name", t, "");

			var figure = Util.MakeUI("Figure", t);
			figure.AddComponent<SpriteRenderer>().sprite = Util.Sprite("Idle");
			figure.AddComponent<PowerTools.SpriteAnimNodes>();
			figure.AddComponent<PlayerParts>();

			Color red = new Color(1f, 0.4f, 0.4f), blue = new Color(0.4f, 0.6f, 1f);
			Util.Add<MenuJoinPlayer>(go,
				"m_text", name,
				"m_imgBG", bg,
				"m_imgArrowL", arrowL,
				"m_imgArrowR", arrowR,
				"m_colorPressKey", new Color(0.3f, 0.3f, 0.3f),
				"m_colorSelectNone", Color.grey,
				"m_colorSelectA", red * 0.7f,
				"m_colorSelectB", blue * 0.7f,
				"m_colorReadyA", red,
				"m_colorReadyB", blue,
				"m_colorPressKeyTxt", new Color(0.7f, 0.7f, 0.7f),
				"m_colorDefaultTxt", Color.white,
				"m_xOffset", 150f);
			return go;
		}
	}
}
