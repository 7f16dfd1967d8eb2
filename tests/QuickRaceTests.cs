using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// Quick Race steps through the menus, the player selection and the race, with pad One
	static class QuickRaceSteps
	{
		// Main Menu, answering the first run's Set Screen Edges (A) and Test Drive offer (B, Maybe Later) if they come
		public static void ToMainMenu(GameFixture f)
		{
			Assert.True(f.StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 20000));
			for (int i = 0; i < 100 && Intro.playingIntro; i++)
				f.Press(Buttons.Start);
			for (int i = 0; i < 50 && Input.playerControllers[0] == -1; i++)
				f.Press(Buttons.Start);
			Assert.True(f.StepUntil(() => TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 2000));
			f.Step(2);
			if (TitleSafe.isActive())
			{
				f.Step(30);
				f.Press(Buttons.A);
				Assert.True(f.StepUntil(() => Message.isActive(), 600));
				f.Press(Buttons.B);
				Assert.True(f.StepUntil(() => !Message.isActive(), 100));
			}
			f.GoToMainMenu();
		}

		// RB on a selectable item until the setting holds
		public static void Choose(GameFixture f, string item, Func<bool> chosen)
		{
			f.Highlight(item);
			for (int i = 0; i < 15 && !chosen(); i++)
				f.Press(Buttons.RightShoulder);
			Assert.True(chosen(), item);
		}

		// Main Menu > Quick Race: track 1, 150cc, 1 lap, random grid, with the given orientation, CPU cars and powerups
		public static void QuickRaceOptions(GameFixture f, bool reverse, int CPUCars, int powerups)
		{
			f.Select("Quick Race");
			f.WaitForMenu("Quick Race Options");
			Choose(f, "Speed", () => TitleScreen.storageStructure.lastQRSpeed == 2);
			Choose(f, "Orientation", () => !TitleScreen.storageStructure.lastQRMirror && TitleScreen.storageStructure.lastQRReverse == reverse);
			Choose(f, "Track", () => TitleScreen.storageStructure.lastQRTrack == 0);
			Choose(f, "Grid Positions", () => TitleScreen.storageStructure.lastQRGridPositions == 0);
			Choose(f, "Laps", () => TitleScreen.storageStructure.lastQRLaps == 1);
			Choose(f, "Powerups", () => TitleScreen.storageStructure.lastQRPowerups == powerups);
			Choose(f, "CPU Cars", () => TitleScreen.storageStructure.lastQRCPUCars == CPUCars);
		}

		// Selects the item that leads to the player selection, readies player 0 with A and waits for the lights to go out
		public static void StartRace(GameFixture f, string item)
		{
			f.Select(item);
			for (int i = 0; i < 60 && Game1.gameState != Game1.GameState.InGame; i++)
			{
				f.Press(Buttons.A);
				f.Step(5);
			}
			Assert.Equal(Game1.GameState.InGame, Game1.gameState);
			Assert.True(f.StepUntil(() => Race.raceStarted, 400), "the countdown did not end");
		}

		// Start once "Press Start" shows, then A through the results to the between-race menu
		public static void ResultsToBetweenRaceMenu(GameFixture f)
		{
			Assert.True(f.StepUntil(() => Race.allHumanCarsFinishedCounter >= 60, 300));
			f.Press(Buttons.Start);
			Assert.True(f.StepUntil(() => Race.allHumanCarsFinishedCounter == -1, 100));
			for (int i = 0; i < 60 && Game1.gameState == Game1.GameState.InGame; i++)
			{
				f.Press(Buttons.A);
				f.Step(10);
			}
			f.WaitForMenu("Quick Race");
		}

		// Back in a race opens the pause menu on "Return to Main Menu"; A, then A (Yes) on the question
		public static void QuitRace(GameFixture f)
		{
			f.Press(Buttons.Back);
			Assert.True(f.StepUntil(() => MenuEngine.getCurrentMenuItem() == "Return to Main Menu" && !MenuEngine.menuCurrentlyTransitioning(), 200));
			f.Press(Buttons.A);
			Assert.True(f.StepUntil(() => Message.isActive(), 100));
			f.Press(Buttons.A);
			f.WaitForMenu("Main Menu", 2000);
		}

		// Back to the Main Menu from wherever a failed test left a race
		public static void Recover(GameFixture f)
		{
			VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, Vector2.Zero);
			VirtualGamePads.SetRightTrigger(PlayerIndex.One, 0);
			try
			{
				if (Game1.gameState == Game1.GameState.InGame && Race.allHumanCarsFinishedCounter == 0 && Race.paused == -1)
					QuitRace(f);
				for (int i = 0; i < 60 && Game1.gameState == Game1.GameState.InGame; i++)
				{
					f.Press(Buttons.A);
					f.Step(10);
				}
				if (MenuEngine.getCurrentMenu() == "Quick Race")
				{
					f.Select("Return to Main Menu");
					f.StepUntil(() => Message.isActive(), 100);
					f.Press(Buttons.A);
				}
			}
			catch (Exception)
			{
			}
		}

		public static int StatisticsIndex()
		{
			return TitleScreen.storageStructure.gamerTags.IndexOf(Input.getGamerTagPlayerIndex(0));
		}

		static readonly FieldInfo drivingWrongWayCounter = typeof(Car).GetField("drivingWrongWayCounter", BindingFlags.Instance | BindingFlags.NonPublic);

		// How far the "Wrong Way!" sign has faded in (0: not shown)
		public static int WrongWay(Car car)
		{
			return (int)drivingWrongWayCounter.GetValue(car);
		}
	}

	[Collection("Game")]
	public class QuickRaceTests
	{
		readonly GameFixture f;

		public QuickRaceTests(GameFixture fixture)
		{
			f = fixture;
		}

		[Fact]
		public void OneLapRaceAgainstCPUCars_EveryCarFinishesInItsPlace_TheResultIsCounted_AndTheNextRaceStarts()
		{
			try
			{
				QuickRaceSteps.ToMainMenu(f);
				int statistics = QuickRaceSteps.StatisticsIndex();
				int racesBefore = statistics == -1 ? 0 : TitleScreen.storageStructure.quickRaces[statistics];
				int winsBefore = statistics == -1 ? 0 : TitleScreen.storageStructure.quickRaceWins[statistics];

				QuickRaceSteps.QuickRaceOptions(f, false, 3, 1);
				QuickRaceSteps.StartRace(f, "Start Quick Race");
				Assert.Equal(Tournament.TournamentType.QuickRace, Tournament.tournamentType);
				Assert.Equal(new object[] { 0, 2, 1, 8, false, false }, new object[] { Race.track, Race.CC, Race.totalLaps, Race.carsInThisRace, Race.reverseMode, Race.qualifyingLap });
				Assert.Equal(Car.CarType.Human, Race.cars[0].carType);
				Assert.All(Race.cars.Skip(1), c => Assert.Equal(Car.CarType.CPU, c.carType));

				// the lap is counted once the car has left the grid, and the race ends when it comes round again
				Assert.True(f.DriveUntil(() => Race.cars[0].lap == 1, 300));
				Assert.True(Race.cars[0].position.Z > 8);
				Assert.True(f.DriveUntil(() => Race.cars[0].lap > Race.totalLaps, 3000), "car 0 did not finish its lap");
				Assert.True(Race.cars[0].autoDriveAfterRace);

				QuickRaceSteps.ResultsToBetweenRaceMenu(f);
				Car[] cars = Race.cars.Take(8).ToArray();
				Assert.All(cars, c => Assert.True(c.autoDriveAfterRace && c.time > 0));
				Assert.Equal(Enumerable.Range(0, 8), cars.Select(c => c.racePosition).OrderBy(p => p));
				Assert.Equal(cars.OrderBy(c => c.time).Select(c => c.index), cars.OrderBy(c => c.racePosition).Select(c => c.index));

				statistics = QuickRaceSteps.StatisticsIndex();
				Assert.NotEqual(-1, statistics);
				Assert.Equal(racesBefore + 1, TitleScreen.storageStructure.quickRaces[statistics]);
				Assert.Equal(winsBefore + (cars[0].racePosition == 0 ? 1 : 0), TitleScreen.storageStructure.quickRaceWins[statistics]);

				// "Return to Main Menu" asks first: No stays on the menu
				f.Select("Return to Main Menu");
				Assert.True(f.StepUntil(() => Message.isActive(), 100));
				f.Press(Buttons.B);
				f.WaitForMenu("Quick Race");

				// "Start Quick Race" starts the next race of the same Quick Race
				QuickRaceSteps.StartRace(f, "Start Quick Race");
				Assert.Equal(Tournament.TournamentType.QuickRace, Tournament.tournamentType);
				Assert.Equal(8, Race.carsInThisRace);
				Assert.All(Race.cars.Take(8), c => Assert.True(c.lap <= 1 && !c.autoDriveAfterRace));
				QuickRaceSteps.QuitRace(f);
			}
			finally
			{
				QuickRaceSteps.Recover(f);
			}
		}

		[Fact]
		public void ReverseRace_CountsTheLapTheOtherWay_AndTellsAWrongWayDriver()
		{
			try
			{
				QuickRaceSteps.ToMainMenu(f);
				QuickRaceSteps.QuickRaceOptions(f, true, 0, 0);
				QuickRaceSteps.StartRace(f, "Start Quick Race");
				Assert.True(Race.reverseMode);
				Assert.Equal(1, Race.carsInThisRace);
				Car car = Race.cars[0];

				// turning round on the grid and driving the normal way is driving the wrong way
				Assert.True(f.DriveUntil(() => QuickRaceSteps.WrongWay(car) >= 10, 400, wrongWay: true), "no Wrong Way! sign");
				Assert.True(f.DriveUntil(() => QuickRaceSteps.WrongWay(car) == 0 && car.lap == 1 && car.position.Z < -1, 600), "the sign stayed or the line did not count");

				// the lap starts at the line going towards -z, and ends after the track backwards
				int lowestQuad = int.MaxValue;
				Assert.True(f.DriveUntil(() =>
				{
					if (car.trackCollisionIndex > 0) lowestQuad = Math.Min(lowestQuad, car.trackCollisionIndex);
					return car.lap > Race.totalLaps;
				}, 3000), "the reverse lap did not end");
				Assert.True(lowestQuad < 100, "the car did not go round");
				Assert.Equal(0, QuickRaceSteps.WrongWay(car));

				// alone, one lap, powerups off: a track record attempt, registered as the player's local best time
				QuickRaceSteps.ResultsToBetweenRaceMenu(f);
				int group = TitleScreen.getOnlineScoreboardIndex(0, 2, false, true);
				Assert.True(f.StepUntil(() => OnlineScores.onlineScoresStructure.localHighScoreNames[group].Contains(Input.getGamerTagPlayerIndex(0)), 100));
				Assert.Equal((int)car.time, OnlineScores.onlineScoresStructure.localHighScoreScores[group].Min());

				f.Select("Return to Main Menu");
				Assert.True(f.StepUntil(() => Message.isActive(), 100));
				f.Press(Buttons.A);
				f.WaitForMenu("Main Menu", 2000);
			}
			finally
			{
				QuickRaceSteps.Recover(f);
			}
		}
	}
}
