using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// Grand Prix, Time Trial and the podium, and the Test Drive, played from the Main Menu with the pad
	[Collection("Game")]
	public class TournamentTests
	{
		readonly GameFixture f;

		public TournamentTests(GameFixture fixture)
		{
			f = fixture;
		}

		/// <summary>
		/// This reads a private static field by name. If the field is renamed, GetField returns
		/// null and the call throws.
		/// </summary>
		static object Private(Type type, string name) => type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

		static int TestDriveCounter => (int)Private(typeof(TestDrive), "testDriveCounter");
		/// <summary>
		/// Each test drive step spans 60 counts, so a counter of 130 is step 2.
		/// </summary>
		static int TestDriveStep => TestDriveCounter / 60;

		// Main Menu, answering a first run's Set Screen Edges (A) and Test Drive question (Maybe Later) if they come
		void ToMainMenu()
		{
			Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 20000));
			for (int i = 0; i < 100 && Intro.playingIntro; i++)
				f.Press(Buttons.Start);
			for (int i = 0; i < 50 && Input.playerControllers[0] == -1; i++)
				f.Press(Buttons.Start);
			// settled counts steps in a row on which the Main Menu is idle with nothing open. Any
			// other step sets it back to 0, so one quiet step between two prompts does not end the
			// loop.
			for (int settled = 0, i = 0; settled < 2 && i < 3000; i++)
			{
				if (TitleSafe.isActive()) f.Press(Buttons.A);
				else if (Message.isActive()) f.Press(Buttons.B);
				else f.Step();
				settled = MenuEngine.getCurrentMenu() == "Main Menu" && !MenuEngine.menuCurrentlyTransitioning() && !Message.isActive() && !TitleSafe.isActive()
					&& TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle ? settled + 1 : 0;
			}
			f.WaitForMenu("Main Menu");
		}

		// Player selection: player one presses A until the race is under way
		void ReadyToRace()
		{
			for (int i = 0; i < 60 && Game1.gameState != Game1.GameState.InGame; i++)
				f.Press(Buttons.A);
			Assert.Equal(Game1.GameState.InGame, Game1.gameState);
		}

		// Main Menu > Grand Prix at 150cc in the fixed track order > Start Grand Prix: the first qualifying lap begins
		void StartGrandPrix()
		{
			f.Select("Grand Prix");
			f.WaitForMenu("Grand Prix Options");
			f.Highlight("Speed");
			// Each A moves the speed on by one. Three presses at most are allowed, then the assert
			// checks that 2 was reached.
			for (int i = 0; i < 3 && TitleScreen.storageStructure.lastGPSpeed != 2; i++)
				f.Press(Buttons.A);
			Assert.Equal(2, TitleScreen.storageStructure.lastGPSpeed);
			Assert.False(TitleScreen.storageStructure.lastGPTracksRandom);
			f.Select("Start Grand Prix");
			ReadyToRace();
			Assert.Equal(Tournament.TournamentType.GrandPrix, Tournament.tournamentType);
			// The first event is track 0's qualifying lap, one lap long, with eight cars and
			// powerups off.
			Assert.Equal(new object[] { 0, 1, true, 8, Race.PowerupModes.Off }, new object[] { Race.track, Race.totalLaps, Race.qualifyingLap, Race.carsInThisRace, Race.powerups });
		}

		// After a failed test: back to the Main Menu through the pause menu (or the podium), so the next test can start
		void LeaveToMainMenu()
		{
			// This runs from finally blocks. Any exception is swallowed so it cannot hide the
			// test's own failure.
			try
			{
				// Inputs a failed test may have left held are released first.
				VirtualGamePads.SetRightTrigger(PlayerIndex.One, 0);
				VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, Vector2.Zero);
				if (Podium.podium.Enabled)
					f.Press(Buttons.Start);
				for (int i = 0; i < 3 && Game1.gameState == Game1.GameState.InGame && !Podium.podium.Enabled; i++)
				{
					// Start is pressed only when paused is -1, so a pause menu that is already
					// open is left as it is.
					if (Race.paused == -1)
						f.Press(Buttons.Start);
					f.Step(30);
					f.Select("Return to Main Menu");
					f.StepUntil(() => Message.isActive(), 60);
					f.Press(Buttons.A);
					f.StepUntil(() => Game1.gameState != Game1.GameState.InGame, 120);
				}
				f.StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 300);
			}
			catch (Exception)
			{
			}
		}

		// Player one drives every lap, presses Start once all the humans are home and A through the results
		void DriveRaceToItsEnd()
		{
			Assert.True(f.StepUntil(() => Race.raceStarted, 600));
			try
			{
			// The step limit allows 4000 steps for each lap.
			Assert.True(f.DriveUntil(() => Race.cars[0].lap > Race.totalLaps, 4000 * Race.totalLaps), "car 0 did not finish: lap " + Race.cars[0].lap);
			Assert.True(f.StepUntil(() => Race.allHumanCarsFinishedCounter >= 60, 300));
			f.Press(Buttons.Start);
			Assert.True(f.StepUntil(() => Race.allHumanCarsFinishedCounter == -1, 120));
			}
			catch (Exception e) when (e.Message.Contains("off track"))
			{
				string cars = "";
				for (int c = 0; c < Race.carsInThisRace; c++)
					cars += " car " + c + " " + Race.cars[c].carType + " lap " + Race.cars[c].lap + " index " + Race.cars[c].trackCollisionIndex + " at " + Race.cars[c].position + " auto " + Race.cars[c].autoDriveAfterRace + ";";
				throw new Exception(e.Message + " track " + Race.track + " CC " + Race.CC + " frame " + Race.frameCounter + cars, e);
			}
			// At most 30 presses of A. After each, the loop waits for the results counter to reach
			// 141 or at least 360.
			for (int i = 0; i < 30 && Race.raceResultsCounter < 390; i++)
			{
				f.Press(Buttons.A);
				f.StepUntil(() => Race.raceResultsCounter == 141 || Race.raceResultsCounter >= 360, 200);
			}
			Assert.True(f.StepUntil(() => Race.raceResultsCounter > 390, 60));
		}

		// The standings the game keeps after the given number of races (and one more qualifying lap than races): car k
		// qualified and finished kth every time and car 0 set every fastest lap, on top of the qualifying lap just driven
		static void StandingsAfterRaces(int races, int nextTrack)
		{
			for (int k = 0; k < 8; k++)
			{
				// These use += because the qualifying lap just driven is already counted. With
				// races 11, car 0 gains 11 times its qualifying points, finishing points and
				// fastest lap points.
				Tournament.tournamentPoints[k] += races * (Tournament.pointsForQualifyingPositions[6][k] + Tournament.pointsForFinishingPositions[6][k] + (k == 0 ? Tournament.pointsForFastestLap : 0));
				Tournament.tournamentFinishingPositions[k, k] += races;
				Tournament.tournamentTotalFastestLaps[k] = k == 0 ? races : 0;
				for (int r = 0; r < races; r++)
					Tournament.tournamentRecentForm[k].Add(k + 1);
				Tournament.previousTournamentPositions[k] = Tournament.tournamentPositions[k] = k;
			}
			Tournament.track = nextTrack;
			// With nextTrack 11 this reads "Track 12 of 12".
			Tournament.nextTrackString = "Track " + (nextTrack + 1) + " of 12";
		}

		[Fact]
		public void AGrandPrixDrivenToItsEndGivesThePodiumAndSavesTheTrophy()
		{
			// Trial mode is turned off only for this test. The finally below turns it back on,
			// which TrialModeStopsAGrandPrixAtTrackThree asserts.
			Guide.SimulateTrialMode = false;
			try
			{
				ToMainMenu();
				StartGrandPrix();
				DriveRaceToItsEnd();
				f.WaitForMenu("Grand Prix Qualifying");

				// Eleven tracks later: the twelfth track's qualifying lap is done and player one leads by far
				StandingsAfterRaces(11, 11);
				string gamerTag = Input.getGamerTagPlayerIndex(0);
				int gamer = TitleScreen.storageStructure.gamerTags.IndexOf(gamerTag);
				Assert.True(gamer >= 0);
				byte previousPosition = TitleScreen.storageStructure.grandPrixTournamentPositions[gamer][2, 0];
				int stars = TitleScreen.storageStructure.stars[gamer];

				f.Select("Start Race");
				ReadyToRace();
				// The twelfth event is a race, not a qualifying lap: three laps with powerups on.
				Assert.Equal(new object[] { 11, 3, false, Race.PowerupModes.On }, new object[] { Race.track, Race.totalLaps, Race.qualifyingLap, Race.powerups });
				DriveRaceToItsEnd();

				// The tournament is over: the podium, with player one on the top step, and the trophy saved for the gamer
				Assert.True(Podium.podium.Enabled);
				Assert.Equal(-1, Tournament.track);
				Assert.Equal(0, Tournament.tournamentPositions[0]);
				Assert.Equal(0, ((int[])Private(typeof(Podium), "podiumCarIndex"))[0]);
				int points = Tournament.tournamentPoints[0];
				Assert.Equal(0, TitleScreen.storageStructure.grandPrixTournamentPositions[gamer][2, 0]);
				Assert.Equal(points, TitleScreen.storageStructure.grandPrixTournamentPoints[gamer][2, 0]);
				// A star is added only when the position stored before was not already 0.
				Assert.Equal(previousPosition != 0 ? stars + 1 : stars, TitleScreen.storageStructure.stars[gamer]);

				// Start ends the ceremony on the Main Menu
				f.Step(30);
				f.Press(Buttons.Start);
				f.WaitForMenu("Main Menu");
				Assert.False(Podium.podium.Enabled);
				Assert.Equal(Game1.GameState.TitleScreen, Game1.gameState);

				// What was saved comes back from the storage device when the player presses Start again
				f.Press(Buttons.B);
				Assert.True(f.StepUntil(() => Input.playerControllers[0] == -1 && TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 600));
				// The points are zeroed in memory, so the equal value asserted below can only have
				// come from the save.
				TitleScreen.storageStructure.grandPrixTournamentPoints[gamer][2, 0] = 0;
				ToMainMenu();
				// The index is looked up again after the reload rather than assumed to be the
				// same.
				gamer = TitleScreen.storageStructure.gamerTags.IndexOf(gamerTag);
				Assert.Equal(0, TitleScreen.storageStructure.grandPrixTournamentPositions[gamer][2, 0]);
				Assert.Equal(points, TitleScreen.storageStructure.grandPrixTournamentPoints[gamer][2, 0]);
			}
			finally
			{
				Guide.SimulateTrialMode = true;
				LeaveToMainMenu();
			}
		}

		[Fact]
		public void TrialModeStopsAGrandPrixAtTrackThree()
		{
			// This test relies on trial mode being on when it starts.
			Assert.True(Guide.IsTrialMode);
			try
			{
			ToMainMenu();
			StartGrandPrix();
			DriveRaceToItsEnd();
			f.WaitForMenu("Grand Prix Qualifying");

			// One track later: track 2's qualifying lap is done; its race is allowed in trial mode
			StandingsAfterRaces(1, 1);
			f.Select("Start Race");
			ReadyToRace();
			Assert.Equal(1, Race.track);
			DriveRaceToItsEnd();
			f.WaitForMenu("Grand Prix Race");
			Assert.Equal(2, Tournament.track);
			Assert.Equal("Track 3 of 12", Tournament.nextTrackString);

			// Next Track is refused with the trial message, and the Grand Prix stays where it is
			f.Select("Next Track");
			Assert.True(f.StepUntil(() => Message.isActive(), 60));
			Assert.Equal("Trial Mode", Private(typeof(Message), "title"));
			f.Press(Buttons.A);
			Assert.True(f.StepUntil(() => !Message.isActive(), 120));
			f.WaitForMenu("Grand Prix Race");
			Assert.Equal(0, TitleScreen.playerSelection);
			Assert.Equal(Game1.GameState.TitleScreen, Game1.gameState);

			// Return to Main Menu, Yes
			f.Select("Return to Main Menu");
			Assert.True(f.StepUntil(() => Message.isActive(), 60));
			Assert.Equal("Quit Grand Prix", Private(typeof(Message), "title"));
			f.Press(Buttons.A);
			f.WaitForMenu("Main Menu");
			}
			finally
			{
				LeaveToMainMenu();
			}
		}

		[Fact]
		public void AMissedTimeTrialTargetCostsALifeAndOffersTheRetry()
		{
			try
			{
			ToMainMenu();
			f.Select("Time Trial");
			f.WaitForMenu("Time Trial Options");
			f.Highlight("Speed");
			for (int i = 0; i < 3 && TitleScreen.storageStructure.lastTTSpeed != 2; i++)
				f.Press(Buttons.A);
			f.Select("Start Time Trial");
			ReadyToRace();
			Assert.Equal(Tournament.TournamentType.TimeTrial, Tournament.tournamentType);
			Assert.Equal(new object[] { 1, 1, Race.PowerupModes.Off, 3 }, new object[] { Race.carsInThisRace, Race.totalLaps, Race.powerups, Tournament.timeTrialLives });

			// The player waits on the grid until the target time has gone, then drives the lap
			long target = TrackConstants.timeTrialTargets[Race.CC, Race.reverseMode ? 1 : 0, Race.track];
			Assert.True(f.StepUntil(() => Race.raceStarted, 600));
			// No input is given, so the car waits on the grid until its time has passed the
			// target.
			Assert.True(f.StepUntil(() => Race.cars[0].time > target, 100000));
			Assert.True(f.DriveUntil(() => Race.cars[0].lap > Race.totalLaps, 4000), "car 0 did not finish: lap " + Race.cars[0].lap);
			Assert.True(f.StepUntil(() => Race.allHumanCarsFinishedCounter >= 60, 300));
			f.Press(Buttons.Start);

			// A life lost: "Lives: 2", then A leads to the retry menu
			Assert.True(f.StepUntil(() => Race.loseLifeScreen > 0, 120));
			Assert.True(Tournament.lostALifeThisRace);
			Assert.Equal(2, Tournament.timeTrialLives);
			Assert.Equal(0, Tournament.track);
			f.Step(10);
			f.Press(Buttons.A);
			f.WaitForMenu("Retry Time Trial Race");

			// Return to Main Menu, Yes
			f.Select("Return to Main Menu");
			Assert.True(f.StepUntil(() => Message.isActive(), 60));
			Assert.Equal("Quit Time Trial", Private(typeof(Message), "title"));
			f.Press(Buttons.A);
			f.WaitForMenu("Main Menu");
			}
			finally
			{
				LeaveToMainMenu();
			}
		}

		[Fact]
		public void TheFirstRunOffersTheTestDriveWhoseStepsWaitForThePlayer()
		{
			// A fresh temporary folder stands in for a storage device that has never been used.
			// The finally puts the old root back and deletes the folder.
			string oldRoot = StorageDevice.RootFolder;
			string newRoot = Path.Combine(Path.GetTempPath(), "AvatarGrandPrix2Tests-" + Guid.NewGuid().ToString("N"));
			try
			{
				// A new storage device: pressing Start loads nothing from it, so this is the game's first run
				ToMainMenu();
				StorageDevice.RootFolder = newRoot;
				f.Press(Buttons.B);
				Assert.True(f.StepUntil(() => Input.playerControllers[0] == -1 && !MenuEngine.menuCurrentlyTransitioning(), 600));
				for (int i = 0; i < 50 && Input.playerControllers[0] == -1; i++)
					f.Press(Buttons.Start);
				Assert.True(f.StepUntil(() => TitleSafe.isActive(), 600), "no Set Screen Edges on the first run");
				for (int i = 0; i < 100 && TitleSafe.isActive(); i++)
					f.Press(Buttons.A);
				Assert.True(f.StepUntil(() => Message.isActive(), 300), "no Test Drive question on the first run");
				Assert.Equal("Test Drive", Private(typeof(Message), "title"));
				// A answers the question with Yes Please!.
				f.Press(Buttons.A);

				// Yes Please! starts the test drive on track 1 at 50cc with one car
				Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.InGame, 300));
				Assert.Equal(Tournament.TournamentType.TestDrive, Tournament.tournamentType);
				Assert.Equal(new object[] { 0, 0, 1 }, new object[] { Race.track, Race.CC, Race.carsInThisRace });

				// Y moves on from the welcome and from how to quit to the step that asks for accelerating
				Assert.Equal(0, TestDriveStep);
				NextInstruction();
				Assert.Equal(1, TestDriveStep);
				NextInstruction();
				Assert.Equal(2, TestDriveStep);

				// That step waits while the trigger is not pulled, then moves on by itself once it is
				f.Step(90);
				Assert.Equal(2, TestDriveStep);
				VirtualGamePads.SetRightTrigger(PlayerIndex.One, 1);
				try
				{
					Assert.True(f.StepUntil(() => TestDriveStep == 3, 400), "the accelerate step did not move on");
				}
				finally
				{
					// The trigger is released even on failure, so later tests do not start out
					// accelerating.
					VirtualGamePads.SetRightTrigger(PlayerIndex.One, 0);
				}

				// Y through the rest: the last step fades out and returns to the title screen
				for (int i = 0; i < 20 && TestDriveCounter != -1; i++)
					NextInstruction();
				Assert.Equal(-1, TestDriveCounter);
				Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 60));
				f.WaitForMenu("Main Menu");
				Assert.Equal(Tournament.TournamentType.NotSetYet, Tournament.tournamentType);
				Assert.False(TitleScreen.storageStructure.firstRun);
			}
			finally
			{
				StorageDevice.RootFolder = oldRoot;
				try { Directory.Delete(newRoot, true); } catch (IOException) { }
			}
		}

		// Waits until the instruction box has faded in and presses Y
		void NextInstruction()
		{
			// Y is pressed only once the counter is 6 to 30 counts into its 60-count step. For
			// example, 126 is 6 counts into step 2. A counter of -1 means the test drive has
			// ended.
			Assert.True(f.StepUntil(() => TestDriveCounter == -1 || (TestDriveCounter % 60 > 5 && TestDriveCounter % 60 <= 30), 120));
			if (TestDriveCounter == -1)
				return;
			f.Press(Buttons.Y);
			f.StepUntil(() => TestDriveCounter == -1 || TestDriveCounter % 60 == 0, 60);
		}
	}
}
