// The rules of the project's own utility types (issue 4): shuffled and weighted picks, bit masks, state machine
// transitions and callbacks, menu selection and messages.
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;

namespace Tests
{
	public class UtilityTests
	{
		enum eState { None, One, Two, Three }
		enum eItem { None, A, B, C, D }

		// Records the messages a ListMenu sends; MsgOpen shows the next menu
		class Owner : MonoBehaviour
		{
			public List<string> m_got = new List<string>();
			public GameObject m_next;
			void MsgOpen() { m_got.Add("MsgOpen"); m_next.SetActive(true); }
			void MsgD() { m_got.Add("MsgD"); }
			void MsgDRight() { m_got.Add("MsgDRight"); }
			void MsgBack() { m_got.Add("MsgBack"); }
			void MsgX() { m_got.Add("MsgX"); }
		}

		[Fact]
		public void ShuffledIndex_PlaysEachIndexOnceARoundAndNeverTheSameTwiceInARow()
		{
			var index = new ShuffledIndex(3);
			int last = -1;
			for (int round = 0; round < 50; ++round)
			{
				int[] picks = { index.Next(), index.Next(), index.Next() };
				Assert.Equal(new[] { 0, 1, 2 }, picks.OrderBy(i => i));
				Assert.NotEqual(last, picks[0]);
				last = picks[2];
				Assert.Equal(last, (int)index);   // the value is the current pick; reading it does not advance
			}
			Assert.Equal(-1, new ShuffledIndex(0).Next());
		}

		[Fact]
		public void WeightedShuffledIndex_DealsInProportionToTheWeightsAndNeverAZeroWeight()
		{
			var weights = new List<float> { 1f, 3f, 0f };
			var index = new WeightedShuffledIndex();
			Assert.False(index.GetInitialised(weights));
			Assert.Equal(-1, index.Next());

			index.SetWeights(weights, w => w);
			var counts = new int[3];
			for (int i = 0; i < 40; ++i)
				counts[(int)index]++;
			Assert.True(index.GetInitialised(weights));
			Assert.Equal(new[] { 10, 30, 0 }, counts);   // ten decks of 0,1,1,1
		}

		[Fact]
		public void BitMasks_SetAndClearBits_CopiesAreSnapshots_BigMasksGrowForSetBitsOnly()
		{
			var mask = new BitMask();
			mask.SetAt(eControl.BodyUp);
			mask.SetAt(eControl.ThrusterOn);
			mask.UnsetAt(eControl.BodyUp);
			BitMask copy = mask;   // as Mech keeps last frame's controls
			mask.SetAt(eControl.MagnetOn);
			Assert.True(mask.IsSet(eControl.ThrusterOn) && mask.IsSet(eControl.MagnetOn) && !mask.IsSet(eControl.BodyUp));
			Assert.Equal(1 << (int)eControl.ThrusterOn, copy.Value);

			var big = new BigBadBitMask();
			big.SetAt(40, true);
			big.SetAt(100, false);
			Assert.True(big.GetAt(40));
			Assert.False(big.GetAt(8) || big.GetAt(100) || big.GetAt(-1));
			Assert.Equal(2, big.m_masks.Length);
		}

		[Fact]
		public void StateMachine_ShowsTheStateObject_CallsExitThenEnter_AndRunsChangesAskedInACallbackAfterIt()
		{
			Engine.Reset();
			GameObject one = new GameObject("One"), two = new GameObject("Two");
			StateMachine states = Ui.States(new GameObject("States"), ("One", one), ("Two", two), ("Three", null));
			var calls = new List<string>();
			string updated = null;
			states.RegisterExitCallback((from, to) => calls.Add("exit " + from + ">" + to));
			states.RegisterEnterCallback((from, to) =>
			{
				calls.Add("enter " + from + ">" + to);
				if (to == "Two")
					states.SetState(eState.Three);
			});
			states.RegisterUpdateCallback(state => updated = state);

			Engine.Step(1);   // Start enters the first state
			Assert.True(one.activeSelf && !two.activeSelf);
			states.SetState(eState.Two);
			Assert.Equal(new[] { "enter >One", "exit One>Two", "enter One>Two", "exit Two>Three", "enter Two>Three" }, calls);
			Assert.False(one.activeSelf || two.activeSelf);
			states.SetState("Four");   // no such state: stays
			Engine.Step(30);
			Assert.Equal(eState.Three, states.GetState<eState>());
			Assert.Equal(eState.None, states.GetState<eState>("Four"));
			Assert.Equal("Three", updated);
			Assert.Equal(0.5f, states.GetStateTime(), 3);
		}

		[Fact]
		public void ListMenu_MovesOverSelectableItems_SendsMessagesToItsOwner_IgnoresTheKeyThatOpenedIt()
		{
			Game.Boot();
			Game.EmptyScene();
			var owner = new GameObject("Owner").AddComponent<Owner>();
			ListMenu menu = Ui.Menu("Menu", null, owner.gameObject, Ui.Item("A", "A", "a", "MsgOpen"), Ui.Item("B", "B", "b", "MsgB"),
				Ui.Item("C", "C", "c", "MsgC"), Ui.Item("D", "D", "d", "MsgD")).Menu;
			owner.m_next = Ui.Menu("Next", null, owner.gameObject, Ui.Item("X", "X", "x", "MsgX")).Go;
			menu.SetItemEnabled(eItem.B, false);
			menu.SetItemVisible(eItem.C, false);
			menu.gameObject.SetActive(true);
			owner.m_next.SetActive(true);

			Game.Press(KeyCode.DownArrow);   // past the disabled and the hidden item
			owner.m_next.SetActive(false);
			Assert.Equal("d", menu.GetSelectedDescription());
			Game.Press(KeyCode.RightArrow, KeyCode.Return, KeyCode.Escape, KeyCode.DownArrow, KeyCode.Return);   // Down wraps to A
			Assert.Equal(new[] { "MsgDRight", "MsgD", "MsgBack", "MsgOpen" }, owner.m_got);
		}
	}
}
