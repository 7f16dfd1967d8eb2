using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// The real game, started as Program.Main does, with its saves in a folder of its own; stepped frame by frame.
	public sealed class GameFixture : IDisposable
	{
		public readonly Game1 Game;
		public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "AvatarGrandPrix2Tests-" + Guid.NewGuid().ToString("N"));

		public GameFixture()
		{
			StorageDevice.RootFolder = SaveFolder;
			Program.game = Game = new Game1();
			Game.IsFixedTimeStep = false;
			Assert.True(StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 20000), "the game did not load");
			// Start skips the intro, as a player would
			for (int i = 0; i < 100 && Intro.playingIntro; i++)
				Press(Buttons.Start);
			Assert.False(Intro.playingIntro);
		}

		// What MonoGame's own loop does after each frame: runs the graphics work queued by other threads (the load thread)
		static readonly Action runQueuedWork = (Action)Delegate.CreateDelegate(typeof(Action),
			typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic));

		public void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
			{
				Game.RunOneFrame();
				runQueuedWork();
			}
		}

		public bool StepUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				Step();
			}
			return condition();
		}

		// A single press: down for one frame, up the next
		public void Press(Buttons button, PlayerIndex pad = PlayerIndex.One)
		{
			VirtualGamePads.Press(pad, button);
			Step();
			VirtualGamePads.Release(pad, button);
			Step();
		}

		// Waits until the menus settle on the given menu
		public void WaitForMenu(string menu, int maxFrames = 600)
		{
			Assert.True(StepUntil(() => MenuEngine.getCurrentMenu() == menu && !MenuEngine.menuCurrentlyTransitioning(), maxFrames),
				"expected the menu \"" + menu + "\", on \"" + MenuEngine.getCurrentMenu() + "\"");
		}

		// Moves the highlight down to the item and presses A on it
		public void Select(string item, PlayerIndex pad = PlayerIndex.One)
		{
			Highlight(item, pad);
			Press(Buttons.A, pad);
		}

		public void Highlight(string item, PlayerIndex pad = PlayerIndex.One)
		{
			Assert.True(StepUntil(() => !MenuEngine.menuCurrentlyTransitioning(), 600));
			for (int i = 0; i < 40 && MenuEngine.getCurrentMenuItem() != item; i++)
				Press(Buttons.DPadDown, pad);
			Assert.Equal(item, MenuEngine.getCurrentMenuItem());
		}

		// From the title screen (intro, "Press Start", the first run's screens) or from a Main Menu sub screen: reaches the Main Menu
		public void GoToMainMenu()
		{
			Assert.True(StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 20000));
			for (int i = 0; i < 100 && Intro.playingIntro; i++)
				Press(Buttons.Start);
			Assert.False(Intro.playingIntro);
			for (int i = 0; i < 50 && Input.playerControllers[0] == -1; i++)
				Press(Buttons.Start);
			Assert.NotEqual(-1, Input.playerControllers[0]);

			// the first run (and a run after the save was lost) shows Set Screen Edges, then offers a Test Drive
			Assert.True(StepUntil(() => TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 2000), "the save files did not load");
			Step(2);
			if (TitleSafe.isActive())
			{
				bool firstRun = TitleScreen.storageStructure.firstRun;
				Step(30);  // the screen takes 30 frames to come in; then A keeps the edges
				Press(Buttons.A);
				Assert.True(StepUntil(() => !TitleSafe.isActive(), 100));
				if (firstRun)
				{
					Assert.True(StepUntil(() => Message.isActive(), 600), "no Test Drive offer after the first run's screen edges");
					Press(Buttons.B);  // Maybe Later
					Assert.True(StepUntil(() => !Message.isActive(), 100));
				}
			}

			// from a sub menu or screen, B goes back until the Main Menu is reached (B on the Main Menu itself would leave it)
			for (int i = 0; i < 8 && !OnMainMenu(); i++)
			{
				StepUntil(() => !MenuEngine.menuCurrentlyTransitioning(), 200);
				if (OnMainMenu())
					break;
				Press(Buttons.B);
				StepUntil(() => MenuEngine.menuCurrentlyTransitioning(), 100);
			}
			WaitForMenu("Main Menu", 2000);
			Assert.True(OnMainMenu(), "not on the Main Menu");
		}

		// Player 0 is on the Main Menu, with nothing over it
		public static bool OnMainMenu()
		{
			return Game1.gameState == Game1.GameState.TitleScreen && Input.playerControllers[0] != -1 && MenuEngine.onMainMenu()
				&& !MenuEngine.menuCurrentlyTransitioning() && !TitleSafe.isActive() && !Message.isActive();
		}

		// One frame of driving car c through its pad: the right trigger held and the left stick steering for the centre
		// line a few quads ahead (behind, to drive the wrong way)
		public void Drive(int c = 0, PlayerIndex pad = PlayerIndex.One, bool wrongWay = false)
		{
			Car car = Race.cars[c];
			Vector2[] centre = TrackConstants.centrePoints[Race.track];
			int ahead = Race.reverseMode != wrongWay ? -4 : 4;
			Vector2 target = centre[((car.trackCollisionIndex / 10 + ahead) % centre.Length + centre.Length) % centre.Length];
			float change = MathHelper.WrapAngle((float)Math.Atan2(target.X - car.position.X, target.Y - car.position.Z) - car.yaw);
			VirtualGamePads.SetLeftThumbStick(pad, new Vector2(MathHelper.Clamp(-change * 4, -1, 1) * (Race.mirrorMode ? -1 : 1), 0));
			VirtualGamePads.SetRightTrigger(pad, 1);
			Step();
		}

		// Drives until the condition holds, then lets go of the pad
		public bool DriveUntil(Func<bool> condition, int maxFrames, int c = 0, PlayerIndex pad = PlayerIndex.One, bool wrongWay = false)
		{
			bool done = false;
			for (int i = 0; i < maxFrames && !(done = condition()); i++)
				Drive(c, pad, wrongWay);
			VirtualGamePads.SetLeftThumbStick(pad, Vector2.Zero);
			VirtualGamePads.SetRightTrigger(pad, 0);
			return done || condition();
		}

		public void Dispose()
		{
			Game.Exit();
			Game.RunOneFrame();
			try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
		}
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture>
	{
	}
}
