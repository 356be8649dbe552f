/*
 * Boots the game, then checks that the main menu scene is active, that each of the eleven systems
 * reached through Systems returns an object, and that Systems reports itself active.
 */
using UnityEngine.SceneManagement;

namespace Tests
{
	public class BootTests
	{
		[Fact]
		public void Boot_MakesEverySystemReachableAndOpensTheMenu()
		{
			Game.Boot();

			Assert.Equal("SceneMenuMain", SceneManager.GetActiveScene().name);
			UnityEngine.Object[] systems = { Systems.Main, Systems.Match, Systems.Net, Systems.Audio, Systems.Save, Systems.Gui,
				Systems.Players, Systems.Replay, Systems.Achievements, Systems.Steam, Systems.Time };
			Assert.All(systems, system => Assert.True(system != null));
			Assert.True(Systems.Active);
		}
	}
}
