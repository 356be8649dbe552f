// The way every script reaches the game's systems. Each is null while it does not exist
// (Game outside a game scene, Lobby outside the lobby scene).
public static class Systems
{
	public static SystemMain Main { get { return Singleton<SystemMain>.Get; } }
	public static SystemMatch Match { get { return Singleton<SystemMatch>.Get; } }
	public static SystemNet Net { get { return SystemNet.Get; } }
	public static SystemAudio Audio { get { return Singleton<SystemAudio>.Get; } }
	public static SystemSave Save { get { return Singleton<SystemSave>.Get; } }
	public static SystemLobby Lobby { get { return Singleton<SystemLobby>.Get; } }
	public static SystemGame Game { get { return Singleton<SystemGame>.Get; } }
	public static GuiManager Gui { get { return Singleton<GuiManager>.Get; } }
	public static SystemPlayers Players { get { return Singleton<SystemPlayers>.Get; } }
	public static SystemReplay Replay { get { return Singleton<SystemReplay>.Get; } }
	public static SystemCommentator Commentator { get { return Singleton<SystemCommentator>.Get; } }
	public static SystemAchievements Achievements { get { return Singleton<SystemAchievements>.Get; } }
	public static SystemSteam Steam { get { return Singleton<SystemSteam>.Get; } }
	public static SystemTime Time { get { return Singleton<SystemTime>.Get; } }

	public static SystemMain.OptionsData OptionsData
	{
		get
		{
			SystemMain main = Main;
			return main != null ? main.GetOptionsData() : null;
		}
	}

	// The systems SystemMain creates at start exist
	public static bool Valid
	{
		get { return Main != null && Save != null && Net != null; }
	}

	// The systems are up and not being torn down (scene objects may still call them from OnDestroy)
	public static bool Active
	{
		get { return Valid && Gui != null; }
	}
}
