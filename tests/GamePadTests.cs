using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// The controllers the game reads through GamePad.GetState, pressed through the stand-in's pads
	[Collection("Game")]
	public class GamePadTests
	{
		readonly GameFixture f;

		public GamePadTests(GameFixture fixture)
		{
			f = fixture;
		}

		[Fact]
		public void StartOnPadOneOnTheTitleScreenMakesItPlayerZeroAndOpensTheMainMenu()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			f.GoToPressStart();
			f.Press(Buttons.Start);
			// The pad that presses Start becomes player 0; index 0 is pad One.
			Assert.Equal(0, Input.playerControllers[0]);  // pad One
			Assert.True(f.StepUntil(GameFixture.OnMainMenu, 300), "the Main Menu did not open");
			Assert.Equal("Quick Race", MenuEngine.getCurrentMenuItem());
		}

		[Fact]
		public void DownMovesTheHighlightAndASelectsAndBReturns()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			f.GoToMainMenu();
			int first = MenuEngine.getHighlightedMenuItem();
			f.Press(Buttons.DPadDown);
			Assert.Equal(first + 1, MenuEngine.getHighlightedMenuItem());
			f.Press(Buttons.DPadUp);
			Assert.Equal(first, MenuEngine.getHighlightedMenuItem());
			// the left stick moves it as the DPad does, once pushed far enough
			VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, new Vector2(0, -1));
			f.Step();
			VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, Vector2.Zero);
			f.Step();
			Assert.Equal(first + 1, MenuEngine.getHighlightedMenuItem());

			f.Highlight("Controls");
			f.Press(Buttons.A);
			// 30 is the screen counter's value once the screen is fully open.
			Assert.True(f.StepUntil(() => GamePeek.TitleScreenField<int>("controlsScreen") == 30, 200), "A did not open the Controls screen");
			f.Press(Buttons.B);
			Assert.True(f.StepUntil(GameFixture.OnMainMenu, 200), "B did not return to the Main Menu");
		}

		[Fact]
		public void StartOnASecondPadJoinsThePlayerSelectionOfAQuickRace()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			// Otherwise only pad One is attached; pad Two is detached again in finally.
			VirtualGamePads.Attach(PlayerIndex.Two);
			try
			{
				f.GoToMainMenu();
				f.Select("Quick Race");
				f.WaitForMenu("Quick Race Options");
				f.Select("Start Quick Race");
				Assert.True(f.StepUntil(() => TitleScreen.playerSelection == 30, 300), "no player selection");

				f.Press(Buttons.Start, PlayerIndex.Two);
				Assert.Equal(1, Input.playerControllers[1]);  // pad Two is player 1
				Assert.True(f.StepUntil(() => TitleScreen.playerChangeZoom[1] == 60, 100));

				// Back on pad One takes back player 0's ready, and leaves player 1 where they are
				f.Press(Buttons.A);
				Assert.True(f.StepUntil(() => TitleScreen.playerReady[0] == 30, 100));
				f.Press(Buttons.Back);
				Assert.Equal(1, Input.playerControllers[1]);
				Assert.True(f.StepUntil(() => TitleScreen.playerReady[0] == 0, 100), "player 0 is still ready");

				// B on pad Two leaves again; B on pad One asks to quit the Quick Race, and A says yes
				f.Press(Buttons.B, PlayerIndex.Two);
				// -1 means slot 1 has no pad again.
				Assert.Equal(-1, Input.playerControllers[1]);
				f.Press(Buttons.B);
				Assert.True(f.StepUntil(() => Message.isActive(), 100));
				f.Press(Buttons.A);
				f.GoToMainMenu();
			}
			finally
			{
				// Still on player selection after a failed assert: quit it the way the test does.
				if (TitleScreen.playerSelection > 0 && !Message.isActive())
				{
					f.Press(Buttons.B);
					f.StepUntil(() => Message.isActive(), 100);
					f.Press(Buttons.A);
					f.StepUntil(() => TitleScreen.playerSelection == 0, 200);
				}
				Input.clearControllersInGame(true);
				VirtualGamePads.Detach(PlayerIndex.Two);
			}
		}
	}
}
