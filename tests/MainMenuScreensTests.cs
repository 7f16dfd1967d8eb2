using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// Reads the game's own private state, and runs frames without drawing them where only the game's rules matter
	static class GamePeek
	{
		/// <summary>
		/// Statics and instances alike; the instance stays null for statics
		/// </summary>
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		public static T Field<T>(Type type, string name, object instance = null)
		{
			return (T)type.GetField(name, Any).GetValue(instance);
		}

		public static T TitleScreenField<T>(string name)
		{
			return Field<T>(typeof(TitleScreen), name);
		}

		public static string MainDatPath(this GameFixture fixture)
		{
			return Path.Combine(fixture.SaveFolder, Game1.storageContainerName, "main.dat");
		}

		public static void WaitForStorage(this GameFixture fixture)
		{
			// 600 frames at most; the message names the state it was stuck in
			Assert.True(fixture.StepUntil(() => TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 600), "the storage stayed " + TitleScreen.storage.storageDeviceState);
		}

		// From the Main Menu back to "Press Start", with no player in the game
		public static void GoToPressStart(this GameFixture fixture)
		{
			fixture.GoToMainMenu();
			fixture.Press(Buttons.B);
			// B on the Main Menu drops player 0; the menu must also have stopped moving before the
			// next press
			Assert.True(fixture.StepUntil(() => Input.playerControllers[0] == -1 && !MenuEngine.menuCurrentlyTransitioning(), 200));
			fixture.Step(30);
		}

		// The index of player 0's gamertag in the saved records, -1 if they have none
		public static int PlayerZeroRecord()
		{
			return TitleScreen.storageStructure.gamerTags.IndexOf(Input.getGamerTagPlayerIndex(0));
		}
	}

	// While it is in the game's components, frames are updated but not drawn (for tests of rules, where the picture does not matter).
	// While the storage is busy on its threads a frame still takes the time of a real one, so the disk work keeps pace with the frames.
	sealed class UndrawnFrames : GameComponent
	{
		/// <summary>
		/// Updated after every other component, so the storage state checked is the one this
		/// frame's updates left
		/// </summary>
		UndrawnFrames(Game game) : base(game) { UpdateOrder = int.MaxValue; }

		public static UndrawnFrames Start(GameFixture fixture)
		{
			UndrawnFrames component = new UndrawnFrames(fixture.Game);
			fixture.Game.Components.Add(component);
			return component;
		}

		public override void Update(GameTime gameTime)
		{
			// Suppresses only this frame's Draw, so it is called on every frame while enabled
			Game.SuppressDraw();
			// 16 ms is about one frame at 60 per second
			if (TitleScreen.storage.storageDeviceState != Storage.StorageDeviceState.Idle)
				System.Threading.Thread.Sleep(16);
		}

		protected override void Dispose(bool disposing)
		{
			// Leaves the game's components when disposed, so "using" ends the undrawn frames even
			// when a test fails
			if (disposing)
				Game.Components.Remove(this);
			base.Dispose(disposing);
		}
	}

	// A one-lap Quick Race for player 0 alone, driven round the track with the pad, back to the Main Menu afterwards
	static class QuickRaceDriver
	{
		public static void RunOneLapQuickRace(GameFixture f)
		{
			f.GoToMainMenu();
			f.Select("Quick Race");
			f.WaitForMenu("Quick Race Options");
			f.Highlight("Laps");
			// LeftShoulder steps the laps down until 1, at most 14 presses
			for (int i = 0; i < 14 && GamePeek.TitleScreenField<int>("laps") != 1; i++)
				f.Press(Buttons.LeftShoulder);
			f.Highlight("CPU Cars");
			// RightShoulder steps CPU Cars until None, at most 6 presses
			for (int i = 0; i < 6 && GamePeek.TitleScreenField<Race.CPUCars>("CPUCars") != Race.CPUCars.None; i++)
				f.Press(Buttons.RightShoulder);
			f.Select("Start Quick Race");
			// Only one A follows, so player 0's zoom must have reached 60 first
			Assert.True(f.StepUntil(() => TitleScreen.playerSelection == 30 && TitleScreen.playerChangeZoom[0] == 60, 300), "no player selection");
			f.Press(Buttons.A);
			Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.InGame, 300), "the race did not start");

			Car car = Race.cars[0];
			// Throttle held the whole lap; the finally lets go so no later test drives on
			VirtualGamePads.SetRightTrigger(PlayerIndex.One, 1f);
			try
			{
				// steer for the track's direction a few sections ahead, until the lap is done
				Assert.True(f.StepUntil(() =>
				{
					float[] angles = TrackConstants.trackAnglesInterpolated[Race.track];
					// One angle per 10 collision indexes; 3 entries ahead, wrapping from the last
					// to the first
					float ahead = angles[(car.trackCollisionIndex / 10 + 3) % angles.Length];
					float turn = MathHelper.WrapAngle(ahead - car.yaw);
					// Negated, with full lock past a third of a radian: a turn of 0.2 gives -0.6
					VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, new Vector2(MathHelper.Clamp(-turn * 3f, -1f, 1f), 0));
					// Over 60 frames after finishing; at most 400000 frames of driving
					return Race.allHumanCarsFinishedCounter > 60;
				}, 400000), "the lap was not finished");
			}
			finally
			{
				VirtualGamePads.SetRightTrigger(PlayerIndex.One, 0f);
				VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, Vector2.Zero);
			}
			f.Press(Buttons.Start);
			Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 600), "the race did not end");
			f.WaitForMenu("Quick Race");
			f.Press(Buttons.B);  // Return to Main Menu, then "Yes" to quitting the Quick Race
			Assert.True(f.StepUntil(() => Message.isActive(), 200));
			f.Press(Buttons.A);
			f.GoToMainMenu();
		}
	}

	[Collection("Game")]
	public class MainMenuScreensTests
	{
		readonly GameFixture f;

		public MainMenuScreensTests(GameFixture fixture)
		{
			f = fixture;
		}

		[Fact]
		public void ControlsOpensWithTheProfilesButtonSettingsAndBReturns()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			GameDefaults defaults = Gamer.SignedInGamers[PlayerIndex.One].GameDefaults;
			try
			{
				f.GoToMainMenu();
				f.Select("Controls");
				Assert.True(f.StepUntil(() => GamePeek.TitleScreenField<int>("controlsScreen") == 30, 200), "the Controls screen did not open");
				Assert.Equal("", MenuEngine.getCurrentMenu());

				// the labels for a profile that accelerates and brakes with buttons are drawn from the signed-in profile
				defaults.AccelerateWithButtons = defaults.BrakeWithButtons = true;
				// Two drawn frames, so the labels are drawn from the changed profile
				undrawn.Enabled = false;
				f.Step(2);
				undrawn.Enabled = true;

				f.Press(Buttons.B);
				Assert.True(f.StepUntil(GameFixture.OnMainMenu, 200), "B did not return to the Main Menu");
				Assert.Equal(0, GamePeek.TitleScreenField<int>("controlsScreen"));
			}
			finally
			{
				defaults.AccelerateWithButtons = defaults.BrakeWithButtons = false;
			}
		}

		[Fact]
		public void TrophyCabinetShowsPlayerZerosSavedRecords()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			f.GoToMainMenu();
			// player 0's records on disk: first place in the 150cc Mirror Grand Prix, a won 50cc Normal Time Trial
			if (GamePeek.PlayerZeroRecord() == -1)
				typeof(Race).GetMethod("addGamerTagToStorage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Input.getGamerTagPlayerIndex(0) });
			int record = GamePeek.PlayerZeroRecord();
			byte[,] positions = TitleScreen.storageStructure.grandPrixTournamentPositions[record];
			long[,] times = TitleScreen.storageStructure.timeTrialTournamentTimes[record];
			// The values overwritten are kept and put back in the finally
			byte oldPosition = positions[1, 1];
			long oldTime = times[2, 0];
			try
			{
				positions[1, 1] = 0;
				// Shown below as 0:45:234
				times[2, 0] = 452340000;  // 45.234 s
				TitleScreen.save();
				f.WaitForStorage();
				// Dropped and reloaded on the next frame, so the cabinet shows what was read back
				// from main.dat, not what was in memory
				TitleScreen.storage.resetStorage();
				f.Step();
				f.WaitForStorage();

				f.Select("Trophy Cabinet");
				Assert.True(f.StepUntil(() => GamePeek.TitleScreenField<int>("trophiesScreen") == 30, 200), "the Trophy Cabinet did not open");
				Assert.Equal(record, GamePeek.TitleScreenField<int>("trophiesAndStatisticsScreenGamerIndex"));
				Assert.Equal(0, TitleScreen.storageStructure.grandPrixTournamentPositions[record][1, 1]);
				string[,] timeTexts = GamePeek.TitleScreenField<string[,]>("trophyTimeTrialTimes");
				Assert.Equal("0:45:234", timeTexts[2, 0]);

				f.Press(Buttons.B);
				Assert.True(f.StepUntil(GameFixture.OnMainMenu, 200), "B did not return to the Main Menu");
			}
			finally
			{
				TitleScreen.storageStructure.grandPrixTournamentPositions[record][1, 1] = oldPosition;
				TitleScreen.storageStructure.timeTrialTournamentTimes[record][2, 0] = oldTime;
				TitleScreen.save();
				f.WaitForStorage();
			}
		}

		[Fact]
		public void StatisticsCountOneMoreQuickRaceAfterOneIsRun()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			f.GoToMainMenu();
			int record = GamePeek.PlayerZeroRecord();
			// No record yet counts as 0 races
			int racesBefore = record == -1 ? 0 : TitleScreen.storageStructure.quickRaces[record];

			QuickRaceDriver.RunOneLapQuickRace(f);

			f.Select("Statistics");
			Assert.True(f.StepUntil(() => GamePeek.TitleScreenField<int>("statisticsScreen") == 30, 200), "the Statistics screen did not open");
			record = GamePeek.TitleScreenField<int>("trophiesAndStatisticsScreenGamerIndex");
			Assert.Equal(GamePeek.PlayerZeroRecord(), record);
			Assert.NotEqual(-1, record);
			// One race more, under the same record
			Assert.Equal(racesBefore + 1, TitleScreen.storageStructure.quickRaces[record]);
			f.Press(Buttons.B);
			Assert.True(f.StepUntil(GameFixture.OnMainMenu, 200), "B did not return to the Main Menu");
		}

		[Fact]
		public void SetScreenEdgesMovesTheEdgesWithTheDPadAndTheHudUsesThem()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			try
			{
				f.GoToMainMenu();
				f.Select("Options");
				f.WaitForMenu("Options");
				f.Select("Set Screen Edges");
				Assert.True(f.StepUntil(() => TitleSafe.isActive(), 100));
				f.Step(30);

				// B cancels: the edges stay where they were
				int left = TitleScreen.storageStructure.leftScreenOffset, top = TitleScreen.storageStructure.topScreenOffset;
				VirtualGamePads.Press(PlayerIndex.One, Buttons.DPadLeft);
				f.Step(10);
				VirtualGamePads.Release(PlayerIndex.One, Buttons.DPadLeft);
				// While held, the cut-off moves but the stored offset does not
				Assert.True(GamePeek.Field<int>(typeof(TitleSafe), "horizontalCutOff") < left);
				f.Press(Buttons.B);
				f.WaitForMenu("Options");
				// B leaves the stored edges untouched
				Assert.Equal(left, TitleScreen.storageStructure.leftScreenOffset);

				// the DPad moves them (every second frame), A keeps them
				f.Select("Set Screen Edges");
				Assert.True(f.StepUntil(() => TitleSafe.isActive(), 100));
				f.Step(30);
				VirtualGamePads.Press(PlayerIndex.One, Buttons.DPadRight | Buttons.DPadDown);
				f.Step(20);
				VirtualGamePads.Release(PlayerIndex.One, Buttons.DPadRight | Buttons.DPadDown);
				f.Press(Buttons.A);
				f.WaitForMenu("Options");
				// 20 frames held at one step every second frame is 10 steps; one either way for
				// where the press falls
				Assert.InRange(TitleScreen.storageStructure.leftScreenOffset, left + 9, left + 11);
				Assert.InRange(TitleScreen.storageStructure.topScreenOffset, top + 9, top + 11);
				left = TitleScreen.storageStructure.leftScreenOffset;
				top = TitleScreen.storageStructure.topScreenOffset;
				f.Select("Return to Main Menu");
				f.WaitForMenu("Main Menu");

				// the HUD of a race is laid out inside them
				f.Select("Test Drive");
				Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.InGame, 200), "the Test Drive did not start");
				Vector2 racePosition = GamePeek.Field<Vector2>(typeof(Car), "racePositionPosition", Race.cars[0]);
				Vector2 centre = GamePeek.Field<Vector2>(typeof(Car), "racePositionCentre", Race.cars[0]);
				// The race position sits at the left and top edges plus half its centre
				Assert.Equal(new Vector2(left, top) + centre / 2, racePosition);
				// The map sits 8 pixels in from the left edge
				Assert.Equal(left + 8, GamePeek.Field<Microsoft.Xna.Framework.Graphics.Viewport>(typeof(Car), "mapViewport", Race.cars[0]).X);
				QuitRace();
			}
			finally
			{
				TitleScreen.storageStructure.leftScreenOffset = 64;
				TitleScreen.storageStructure.topScreenOffset = 36;
				TitleScreen.save();
				f.WaitForStorage();
			}
		}

		[Fact]
		public void EachOptionChangesItsSettingAndTheVolumePreviewsTheEngine()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			TitleScreen.StorageStructure before = TitleScreen.storageStructure;
			// The settings are copied out before toggling, both to compare against and to put back
			bool music = before.inRaceMusic, vibration = before.controllerVibration, ghosts = before.ghostCars, maps = before.inRaceMaps, speech = before.showNetworkVoices;
			int volume = before.inRaceSoundEffectVolume;
			try
			{
				f.GoToMainMenu();
				f.Select("Options");
				f.WaitForMenu("Options");
				foreach (string item in new[] { "In-race Music", "Controller Vibration", "Ghost Cars", "In-race Maps", "Show Network Speech" })
					f.Select(item);
				Assert.Equal(!music, TitleScreen.storageStructure.inRaceMusic);
				Assert.Equal(!vibration, TitleScreen.storageStructure.controllerVibration);
				Assert.Equal(!ghosts, TitleScreen.storageStructure.ghostCars);
				Assert.Equal(!maps, TitleScreen.storageStructure.inRaceMaps);
				Assert.Equal(!speech, TitleScreen.storageStructure.showNetworkVoices);

				// the engine sound plays at the chosen volume while the volume is highlighted, in steps of 5%
				f.Highlight("In-race Sound Volume");
				f.Press(Buttons.LeftShoulder);
				// One frame so the preview sound starts
				f.Step();
				Assert.Equal(volume - 5, TitleScreen.storageStructure.inRaceSoundEffectVolume);
				Assert.Equal(Microsoft.Xna.Framework.Audio.SoundState.Playing, Race.cars[0].carEngineSoundEffectInstance.State);
				// The volume is a percentage: 80 less 5 plays at 0.75, checked to 3 decimal places
				Assert.Equal((volume - 5) / 100f, Race.cars[0].carEngineSoundEffectInstance.Volume, 3);
				f.Press(Buttons.RightShoulder);
				Assert.Equal(volume, TitleScreen.storageStructure.inRaceSoundEffectVolume);
				f.Highlight("Return to Main Menu");
				// One frame off the item stops the preview
				f.Step();
				Assert.NotEqual(Microsoft.Xna.Framework.Audio.SoundState.Playing, Race.cars[0].carEngineSoundEffectInstance.State);
				f.Press(Buttons.A);
				f.GoToMainMenu();
			}
			finally
			{
				TitleScreen.storageStructure.inRaceMusic = music;
				TitleScreen.storageStructure.controllerVibration = vibration;
				TitleScreen.storageStructure.ghostCars = ghosts;
				TitleScreen.storageStructure.inRaceMaps = maps;
				TitleScreen.storageStructure.showNetworkVoices = speech;
				TitleScreen.storageStructure.inRaceSoundEffectVolume = volume;
				TitleScreen.save();
				f.WaitForStorage();
			}
		}

		[Fact]
		public void ReturnFromOptionsSavesMainDatOnlyWhenSomethingChanged()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			// Index 7 is the driver White Gender changes below
			int gender = TitleScreen.storageStructure.CPUCarGenders[7];
			try
			{
				f.GoToMainMenu();
				TitleScreen.save();
				f.WaitForStorage();
				// The write time of main.dat shows whether a save happened
				DateTime saved = File.GetLastWriteTimeUtc(f.MainDatPath());

				// nothing changed, or Set Screen Edges cancelled, or CPU Driver Names only visited: no save
				f.Select("Options");
				f.WaitForMenu("Options");
				f.Select("Set Screen Edges");
				Assert.True(f.StepUntil(() => TitleSafe.isActive(), 100));
				f.Step(30);
				f.Press(Buttons.B);
				f.WaitForMenu("Options");
				f.Select("CPU Driver Names");
				f.WaitForMenu("CPU Driver Names");
				f.Select("Return to Options Menu");
				f.WaitForMenu("Options");
				f.Select("Return to Main Menu");
				f.WaitForMenu("Main Menu");
				// No storage work within 20 frames means nothing is being saved
				Assert.False(f.StepUntil(() => TitleScreen.storage.storageDeviceState != Storage.StorageDeviceState.Idle, 20), "main.dat was saved with nothing changed");
				Assert.Equal(saved, File.GetLastWriteTimeUtc(f.MainDatPath()));

				// a CPU driver's gender changed: saved, and it loads back
				f.Select("Options");
				f.WaitForMenu("Options");
				f.Select("CPU Driver Names");
				f.WaitForMenu("CPU Driver Names");
				f.Select("White Gender");
				int changed = TitleScreen.storageStructure.CPUCarGenders[7];
				// Genders cycle through three: 2 goes back to 0
				Assert.Equal((gender + 1) % 3, changed);
				f.Select("Return to Options Menu");
				f.WaitForMenu("Options");
				f.Select("Return to Main Menu");
				f.WaitForMenu("Main Menu");
				f.WaitForStorage();
				Assert.NotEqual(saved, File.GetLastWriteTimeUtc(f.MainDatPath()));
				// Memory set back to the old gender before reloading, so the changed one can only
				// have come from main.dat
				TitleScreen.storageStructure.CPUCarGenders[7] = (byte)gender;
				TitleScreen.storage.resetStorage();
				f.Step();
				f.WaitForStorage();
				Assert.Equal(changed, TitleScreen.storageStructure.CPUCarGenders[7]);
			}
			finally
			{
				TitleScreen.storageStructure.CPUCarGenders[7] = (byte)gender;
				TitleScreen.save();
				f.WaitForStorage();
			}
		}

		[Fact]
		public void ExitGameEndsRun()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			// Run's loop ends once the platform is told to exit (the exit delegates and the threads' ends follow Run's loop);
			// here the game is stepped frame by frame, so it keeps running after the flag is checked and lowered
			FieldInfo exiting = GamePeek.Field<object>(typeof(Game), "Platform", f.Game).GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance);
			object platform = GamePeek.Field<object>(typeof(Game), "Platform", f.Game);
			try
			{
				f.GoToMainMenu();
				// 0 before Exit Game
				Assert.Equal(0, (int)exiting.GetValue(platform));
				f.Highlight("Exit Game");
				f.Press(Buttons.A);
				Assert.True((int)exiting.GetValue(platform) > 0, "Exit Game did not end Run's loop");
				// Exit Game leaves no save in progress
				Assert.Equal(Storage.StorageDeviceState.Idle, TitleScreen.storage.storageDeviceState);
			}
			finally
			{
				// Lowered again so the fixture's game goes on for the other tests
				exiting.SetValue(platform, 0);
			}
		}

		// Pauses the race with Start and leaves it with "Return to Main Menu", "Yes"
		void QuitRace()
		{
			f.Step(20);
			f.Press(Buttons.Start);
			// -1 until Start takes effect; any other value means paused
			Assert.True(f.StepUntil(() => Race.paused != -1, 50));
			f.Highlight("Return to Main Menu");
			f.Press(Buttons.A);
			Assert.True(f.StepUntil(() => Message.isActive(), 200));
			// A answers Yes
			f.Press(Buttons.A);
			f.GoToMainMenu();
		}
	}
}
