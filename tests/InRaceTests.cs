using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using Xunit.Abstractions;

namespace AvatarGrandPrix2.Tests
{
	// Reaching a race from the title screen through the menus with the pad, and leaving it through the pause menu
	public static class InRace
	{
		/// <summary>
		/// Public and non-public statics alike, so the game's private state can be read too
		/// </summary>
		static readonly BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

		public static object Field(Type type, string name)
		{
			return type.GetField(name, statics).GetValue(null);
		}

		public static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		// The option a selectable menu item shows
		public static string Shown()
		{
			int menu = (int)Field(typeof(MenuEngine), "currentMenu");
			int item = (int)Field(typeof(MenuEngine), "currentMenuItem");
			var options = (List<List<string[]>>)Field(typeof(MenuEngine), "selectableMenuOptionOptions");
			// The item's value index picks its text among that item's options
			return options[menu][item][((int[])Field(typeof(MenuEngine), "selectableOptionValues"))[item]];
		}

		public static string MessageTitle()
		{
			return Message.isActive() ? (string)Field(typeof(Message), "title") : null;
		}

		// Presses A on a selectable item until it shows the option
		public static void Choose(GameFixture f, string item, string option)
		{
			f.Highlight(item);
			// At most 20 presses, so an option that never comes round fails the assertion below
			// instead of looping forever
			for (int i = 0; i < 20 && Shown() != option; i++)
				f.Press(Buttons.A);
			Assert.Equal(option, Shown());
		}

		// Main Menu > Quick Race on the first track with the given options; pads One.. join at player selection and press A; waits for the start
		public static void StartQuickRace(GameFixture f, string speed, string laps, string powerups, int players = 1)
		{
			f.Select("Quick Race");
			f.WaitForMenu("Quick Race Options");
			Choose(f, "Track", "1 - " + TrackConstants.trackNames[0]);
			Choose(f, "Speed", speed);
			Choose(f, "Orientation", "Normal");
			Choose(f, "Grid Positions", "Random");
			Choose(f, "Laps", laps);
			Choose(f, "Powerups", powerups);
			Choose(f, "CPU Cars", "None");
			f.Select("Start Quick Race");
			Assert.True(f.StepUntil(() => TitleScreen.playerSelection == 30, 600));
			for (int p = 1; p < players; p++)
			{
				// Pads join in order, so pad p is expected in controller slot p
				VirtualGamePads.Attach((PlayerIndex)p);
				f.Press(Buttons.Start, (PlayerIndex)p);
				Assert.Equal(p, Input.playerControllers[p]);
			}
			// a player is ready once A is pressed after their avatar has zoomed in
			for (int i = 0; i < 30 && Game1.gameState != Game1.GameState.InGame; i++)
			{
				for (int p = 0; p < players; p++)
					if (TitleScreen.playerReady[p] == 0)
						f.Press(Buttons.A, (PlayerIndex)p);
				f.Step(5);
			}
			Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.InGame, 600));
			Assert.True(f.StepUntil(() => Race.raceStarted, 400));
		}

		// Start, Return to Main Menu, Yes
		public static void QuitRace(GameFixture f)
		{
			// -1 while the race runs; a race already paused is quit from its open menu without
			// another Start
			if (Race.paused == -1)
			{
				f.Step(30);
				f.Press(Buttons.Start);
			}
			f.WaitForMenu("Paused {g0}");
			f.Select("Return to Main Menu");
			Assert.True(f.StepUntil(() => MessageTitle() == "Quit Quick Race", 60));
			f.Step(20);
			f.Press(Buttons.A);
			f.WaitForMenu("Main Menu");
			Assert.Equal(Game1.GameState.TitleScreen, Game1.gameState);
		}

		// One frame of steering car 0 at a point, the right trigger held
		public static void DriveTowards(GameFixture f, Vector3 target)
		{
			Car car = Race.cars[0];
			// Heading to the target less the yaw; WrapAngle keeps it in -π..π so the car turns the
			// short way round
			float change = MathHelper.WrapAngle((float)Math.Atan2(target.X - car.position.X, target.Z - car.position.Z) - car.yaw);
			// Negated, with full lock reached at a quarter of a radian: a change of 0.1 gives -0.4
			VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, new Vector2(MathHelper.Clamp(-change * 4, -1, 1), 0));
			VirtualGamePads.SetRightTrigger(PlayerIndex.One, 1);
			f.Step();
		}

		public static void LetGo()
		{
			VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, Vector2.Zero);
			VirtualGamePads.SetRightTrigger(PlayerIndex.One, 0);
		}

		// After a test: the pad let go, and a race still running left for the Main Menu
		public static void Leave(GameFixture f)
		{
			LetGo();
			// A finished race or an open message is left as it is; only a race still being driven
			// is quit
			if (Game1.gameState == Game1.GameState.InGame && Race.allHumanCarsFinishedCounter == 0 && !Message.isActive())
				QuitRace(f);
		}
	}

	[Collection("Game")]
	public class InRaceTests
	{
		readonly GameFixture f;
		readonly ITestOutputHelper output;

		public InRaceTests(GameFixture fixture, ITestOutputHelper output)
		{
			f = fixture;
			this.output = output;
		}

		static int[] boxStates()
		{
			return (int[])InRace.Field(typeof(Powerups), "powerupBoxesState");
		}

		// A press while driving fires the held powerup: the HUD box fades its icon out and the powerup does its job
		void fire()
		{
			Car car = Race.cars[0];
			// A held powerup is 100 plus its type, e.g. 103 for type 3
			int type = car.powerup - 100;
			Assert.InRange(type, 0, Powerups.powerupTypes - 1);
			// The item slots of that type before firing, so the default case can find the one that
			// went from 0 to above 0
			int[] before = Enumerable.Range(0, Powerups.maxPowerupsOfOneType).Select(k => Powerups.powerupsState[type, k]).ToArray();
			// Held for one frame and released for one: a single press
			VirtualGamePads.Press(PlayerIndex.One, Buttons.A);
			f.Drive();
			VirtualGamePads.Release(PlayerIndex.One, Buttons.A);
			f.Drive();
			output.WriteLine("fired " + (Powerups.PowerupType)type);
			// After firing, the thousands hold the type plus one, e.g. type 3 gives 4000 to 4999
			Assert.Equal(type + 1, car.powerup / 1000);
			switch ((Powerups.PowerupType)type)
			{
				case Powerups.PowerupType.SpeedBoost:
					Assert.True(car.speedBoost > 1.7f);
					break;
				case Powerups.PowerupType.Lightning:
					Assert.True(car.lightningEffect > 0);
					break;
				case Powerups.PowerupType.Invisibility:
					Assert.True(car.invisibilityEffect > 300);
					break;
				case Powerups.PowerupType.Forcefield:
					Assert.True(car.forcefieldEffect > 0);
					break;
				default:
					// the item that hovered over the car is dropped, fired or switched on
					Assert.Contains(Enumerable.Range(0, Powerups.maxPowerupsOfOneType), k => before[k] == 0 && Powerups.powerupsState[type, k] > 0);
					if (type == (int)Powerups.PowerupType.Shield)
						Assert.True(car.shielded);
					break;
			}
		}

		[Fact]
		public void PowerupBoxesGivePowerupsThatAFiresInsaneHandsThemOutAndOffHasNone()
		{
			f.GoToMainMenu();
			Car car = Race.cars[0];
			try
			{
				// On: the boxes are out; driving through one rolls the HUD roulette, then a powerup is held until A fires it
				InRace.StartQuickRace(f, "150cc", "3", "On");
				// Box positions and box states share their indexes; the state array may be longer
				// than the track's boxes, hence Take
				Vector3[] boxes = TrackConstants.powerupPositions[Race.track];
				Assert.NotEmpty(boxes);
				Assert.All(boxStates().Take(boxes.Length), s => Assert.Equal(0, s));
				Vector3 box = boxes[1];
				// Near box 1 first, then aimed straight at it until the roulette starts, at most
				// 200 frames
				Assert.True(f.DriveUntil(() => Vector3.Distance(car.position, box) < 4, 1500));
				for (int i = 0; i < 200 && car.powerup == 0; i++)
					InRace.DriveTowards(f, box);
				// 1 to 59 while the roulette rolls
				Assert.InRange(car.powerup, 1, 59);
				// The box driven through is no longer 0
				Assert.True(boxStates()[1] > 0);
				Assert.True(f.DriveUntil(() => car.powerup >= 100, 60));
				// A condition that never holds drives exactly 30 frames; the false it returns is
				// ignored
				f.DriveUntil(() => false, 30);
				Assert.InRange(car.powerup, 100, 109);
				fire();
				InRace.QuitRace(f);

				// Insane: no boxes; a car without a powerup is handed one every 45 frames
				InRace.StartQuickRace(f, "150cc", "3", "Insane");
				// With no boxes placed every state is -1, not just the track's
				Assert.All(boxStates(), s => Assert.Equal(-1, s));
				for (int round = 0; round < 3; round++)
				{
					Assert.True(f.DriveUntil(() => car.powerup >= 100, 400));
					fire();
					Assert.True(f.DriveUntil(() => car.powerup == 0, 60));
					// 45 frames without one, then the roulette starts
					int frames = 0;
					for (; frames < 100 && car.powerup == 0; frames++)
						f.Drive();
					// The count includes the frame that starts the roulette: 45 without a powerup,
					// then the 46th
					Assert.Equal(46, frames);
					Assert.InRange(car.powerup, 1, 59);
				}
				InRace.QuitRace(f);

				// Off: no boxes, and driving where one would be gives nothing
				InRace.StartQuickRace(f, "150cc", "3", "Off");
				Assert.All(boxStates(), s => Assert.Equal(-1, s));
				Assert.True(f.DriveUntil(() => Vector3.Distance(car.position, box) < 4, 1500));
				// Within 0.2 of the point, so the car passes right through where the box would
				// stand
				for (int i = 0; i < 60 && Vector3.Distance(car.position, box) > 0.2f; i++)
					InRace.DriveTowards(f, box);
				f.DriveUntil(() => false, 30);
				Assert.Equal(0, car.powerup);
				InRace.QuitRace(f);
			}
			finally
			{
				InRace.Leave(f);
			}
		}

		[Fact]
		public void StartPausesTheRaceAndThePauseMenuContinuesAsksAndQuitsBackPausesOnReturn()
		{
			f.GoToMainMenu();
			Car car = Race.cars[0];
			try
			{
				InRace.StartQuickRace(f, "50cc", "3", "Off");
				f.DriveUntil(() => false, 30);
				MediaState music = MediaPlayer.State;
				output.WriteLine("music " + music);

				// Start: the pause menu, the cars frozen however the pad is held, particles and music stopped
				f.Press(Buttons.Start);
				// Paused is 0 from the frame Start is pressed, before the menu has come in
				Assert.Equal(0, Race.paused);
				f.WaitForMenu("Paused {g0}");
				Vector3 at = car.position;
				int frame = Race.frameCounter;
				// Drive holds the pad throughout; neither the car nor the frame counter may move
				for (int i = 0; i < 20; i++)
					f.Drive();
				InRace.LetGo();
				Assert.Equal(at, car.position);
				Assert.Equal(frame, Race.frameCounter);
				Assert.True((bool)InRace.Field(typeof(ParticleEngine3D), "paused"));
				// The music is only checked when it was playing, as it can be off
				if (music == MediaState.Playing)
					Assert.Equal(MediaState.Paused, MediaPlayer.State);

				// Exit Game asks first; No leaves the race paused
				f.Select("Exit Game");
				Assert.True(f.StepUntil(() => InRace.MessageTitle() == "Exit Game", 60));
				f.Step(20);
				// B answers No
				f.Press(Buttons.B);
				Assert.True(f.StepUntil(() => !Message.isActive(), 100));
				Assert.Equal(0, Race.paused);

				// Continue: the race goes on
				f.Select("Continue");
				Assert.True(f.StepUntil(() => Race.paused == -1, 100));
				Assert.False((bool)InRace.Field(typeof(ParticleEngine3D), "paused"));
				f.DriveUntil(() => false, 30);
				Assert.NotEqual(at, car.position);

				// Back pauses with Return to Main Menu highlighted, which asks and then leaves the race
				f.Press(Buttons.Back);
				Assert.Equal(0, Race.paused);
				f.WaitForMenu("Paused {g0}");
				Assert.Equal("Return to Main Menu", MenuEngine.getCurrentMenuItem());
				InRace.QuitRace(f);
				Assert.Equal(-1, Race.paused);
			}
			finally
			{
				InRace.Leave(f);
			}
		}

		[Fact]
		public void UnpluggingARacingPadPausesWithItsMessageUntilItIsBack()
		{
			f.GoToMainMenu();
			Car car = Race.cars[0];
			try
			{
				InRace.StartQuickRace(f, "50cc", "3", "Off");
				f.DriveUntil(() => false, 30);

				VirtualGamePads.Detach(PlayerIndex.One);
				// No drawing this frame, so the disconnect message is still up when checked
				f.Game.SuppressDraw();
				f.Step();
				Assert.Equal(0, Race.paused);
				// the red "{g0} Controller Disconnected!" is up for this frame's drawing, which takes it down again
				Assert.Equal(0, ControllerDisconnect.playerIndex);
				// This frame is drawn, which clears it
				f.Step();
				Assert.Equal(-1, ControllerDisconnect.playerIndex);
				Vector3 at = car.position;
				// The race stays paused while the pad is out
				f.Step(30);
				Assert.Equal(at, car.position);

				VirtualGamePads.Attach(PlayerIndex.One);
				// Undrawn again: a message put up on reconnecting would still be seen here; none
				// is, and the race stays paused until Continue
				f.Game.SuppressDraw();
				f.Step();
				Assert.Equal(-1, ControllerDisconnect.playerIndex);
				Assert.Equal(0, Race.paused);
				f.WaitForMenu("Paused {g0}");
				f.Select("Continue");
				Assert.True(f.StepUntil(() => Race.paused == -1, 100));
				f.DriveUntil(() => false, 30);
				Assert.NotEqual(at, car.position);
				InRace.QuitRace(f);
			}
			finally
			{
				// Pad One back even if the test failed while it was out
				VirtualGamePads.Attach(PlayerIndex.One);
				InRace.Leave(f);
			}
		}

		static void assertHudIn(Car car, Rectangle view)
		{
			Viewport map = (Viewport)InRace.Field(car, "mapViewport");
			Vector2 powerupBox = (Vector2)InRace.Field(car, "powerupPosition");
			// Contains with a Vector2 tests one point only, the box's position, not its size
			Assert.True(view.Contains(map.Bounds), "map " + map.Bounds + " outside " + view);
			Assert.True(view.Contains(powerupBox), "powerup box " + powerupBox + " outside " + view);
		}

		[Fact]
		public void PlayersJoinedAtPlayerSelectionRaceInTheirOwnViewportsWithTheirOwnHud()
		{
			f.GoToMainMenu();
			try
			{
				// Two: top and bottom halves, each car driven by its own pad
				InRace.StartQuickRace(f, "50cc", "3", "Off", 2);
				Assert.Equal(2, Camera.activeCameras);
				Assert.Equal(2, Race.carsInThisRace);
				// A 1280 x 720 back buffer, split into halves for two players
				Rectangle[] halves = { new Rectangle(0, 0, 1280, 360), new Rectangle(0, 360, 1280, 360) };
				for (int c = 0; c < 2; c++)
				{
					Assert.Equal(Car.CarType.Human, Race.cars[c].carType);
					Assert.Equal(halves[c], Camera.getViewport(c).Bounds);
					assertHudIn(Race.cars[c], halves[c]);
				}
				Vector3 first = Race.cars[0].position, second = Race.cars[1].position;
				// Only pad Two drives: car 0 must stay put while car 1 moves
				f.DriveUntil(() => false, 30, 1, PlayerIndex.Two);
				Assert.Equal(first, Race.cars[0].position);
				Assert.NotEqual(second, Race.cars[1].position);
				InRace.QuitRace(f);

				// Three: quadrants, and the fourth shows the logo on black
				InRace.StartQuickRace(f, "50cc", "3", "Off", 3);
				Assert.Equal(3, Camera.activeCameras);
				Assert.Equal(3, Race.carsInThisRace);
				Rectangle[] quadrants = { new Rectangle(0, 0, 640, 360), new Rectangle(640, 0, 640, 360), new Rectangle(0, 360, 640, 360) };
				for (int c = 0; c < 3; c++)
				{
					Assert.Equal(quadrants[c], Camera.getViewport(c).Bounds);
					assertHudIn(Race.cars[c], quadrants[c]);
				}
				Color[] screen = new Color[1280 * 720];
				f.Game.GraphicsDevice.GetBackBufferData(screen);
				// Every 8th pixel each way, 80 x 45 samples per quadrant, counted as lit when
				// R+G+B exceeds 30
				int lit(int x0, int y0) { int n = 0; for (int y = y0; y < y0 + 360; y += 8) for (int x = x0; x < x0 + 640; x += 8) if (screen[y * 1280 + x].R + screen[y * 1280 + x].G + screen[y * 1280 + x].B > 30) n++; return n; }
				Assert.True(lit(0, 0) > 0 && lit(640, 0) > 0 && lit(0, 360) > 0);
				Assert.Equal(0, lit(640, 360));
				InRace.QuitRace(f);
			}
			finally
			{
				InRace.Leave(f);
				// B on the Main Menu sends everyone back to the title; pad One starts again alone
				if (MenuEngine.getCurrentMenu() == "Main Menu" && Game1.gameState == Game1.GameState.TitleScreen)
				{
					f.Press(Buttons.B);
					f.GoToMainMenu();
				}
				VirtualGamePads.Detach(PlayerIndex.Three);
				VirtualGamePads.Detach(PlayerIndex.Two);
			}
		}

		[Fact]
		public void ATrackRecordLapIsSavedAsAGhostCarAndReplayedOnTheNextAttempt()
		{
			f.GoToMainMenu();
			Car car = Race.cars[0];
			try
			{
				f.Select("Options");
				f.WaitForMenu("Options");
				InRace.Choose(f, "Ghost Cars", "On");
				f.Select("Return to Main Menu");
				f.WaitForMenu("Main Menu");

				// A 1-lap race alone with powerups off is a track record attempt; there is no ghost yet
				InRace.StartQuickRace(f, "150cc", "1", "Off");
				Assert.True(Race.trackRecordAttempt);
				Assert.False(GhostCar.isActive());
				var driven = new Dictionary<int, Vector3>();
				// The car's position per frame, keyed by frame counter, until the lap ends and the
				// car drives itself
				Assert.True(f.DriveUntil(() => { driven[Race.frameCounter] = car.position; return car.autoDriveAfterRace; }, 2500));
				// The lap time is published within 5 frames of the finish
				Assert.True(f.StepUntil(() => Race.potentialGhostCarTime != -1, 5));
				long time = Race.potentialGhostCarTime;
				output.WriteLine("lap " + time);
				// Ticks of 10 million per second: 600000000 is 60 s, so the lap must take under a
				// minute
				Assert.InRange(time, 1, 600000000 - 1);
				// Start is pressed only once the finished counter reaches 60
				Assert.True(f.StepUntil(() => Race.allHumanCarsFinishedCounter >= 60, 200));
				f.Press(Buttons.Start);
				Assert.True(f.StepUntil(() => Race.allHumanCarsFinishedCounter == -1 || Game1.gameState != Game1.GameState.InGame, 100));

				// The signed-in player's new best is kept and saved
				Assert.Equal(time, GhostCar.ghostCars[0].times[0, 2]);
				Assert.True(f.StepUntil(() => Directory.GetFiles(f.SaveFolder, "ghostcar0.dat", SearchOption.AllDirectories).Length == 1, 300));

				// A through the results until the Quick Race menu is back, at most 30 presses 10
				// frames apart
				for (int i = 0; i < 30 && MenuEngine.getCurrentMenu() != "Quick Race"; i++)
				{
					f.Press(Buttons.A);
					f.Step(10);
				}
				f.WaitForMenu("Quick Race");
				f.Select("Start Quick Race");
				Assert.True(f.StepUntil(() => TitleScreen.playerSelection == 30, 600));
				// Only player 0 this time; A repeated until they are ready
				for (int i = 0; i < 30 && TitleScreen.playerReady[0] == 0; i++)
				{
					f.Press(Buttons.A);
					f.Step(5);
				}
				Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.InGame, 600));

				// The next attempt replays it: a ghost fading in along the recorded line
				Assert.True(GhostCar.isActive());
				// By frame 340 the ghost is part way faded in, neither hidden nor solid
				Assert.True(f.StepUntil(() => Race.frameCounter >= 340, 400));
				Assert.InRange(GhostCar.ghostCarAlpha, 0.01f, 0.99f);
				f.DriveUntil(() => Race.frameCounter >= 500, 200);
				Vector2 ghost = GhostCar.ghostCarMapPositionOffset / 4.067405f;
				int frame = Race.frameCounter;
				// The ghost and the recording may be a frame apart, so the nearest of the three
				// frames counts; Min throws if none of them was recorded
				float nearest = new[] { frame - 1, frame, frame + 1 }.Where(driven.ContainsKey).Min(k => Vector2.Distance(ghost, new Vector2(driven[k].X, driven[k].Z)));
				Assert.True(nearest < 0.05f, "ghost " + ghost + " is " + nearest + " from the recorded lap");
				Assert.True(GhostCar.ghostCarAlpha > 0.9f);
				InRace.QuitRace(f);
				Assert.False(GhostCar.isActive());
			}
			finally
			{
				InRace.Leave(f);
			}
		}
	}
}
