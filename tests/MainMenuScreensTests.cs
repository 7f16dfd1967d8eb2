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
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		public static T Field<T>(Type type, string name, object instance = null)
		{
			return (T)type.GetField(name, Any).GetValue(instance);
		}

		public static T TitleScreenField<T>(string name)
		{
			return Field<T>(typeof(TitleScreen), name);
		}

		public static bool StepUndrawnUntil(this GameFixture fixture, Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
			{
				fixture.Game.SuppressDraw();
				fixture.Step();
			}
			return condition();
		}

		public static string MainDatPath(this GameFixture fixture)
		{
			return Path.Combine(fixture.SaveFolder, Game1.storageContainerName, "main.dat");
		}

		public static void WaitForStorage(this GameFixture fixture)
		{
			Assert.True(fixture.StepUntil(() => TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 600), "the storage stayed " + TitleScreen.storage.storageDeviceState);
		}

		// The index of player 0's gamertag in the saved records, -1 if they have none
		public static int PlayerZeroRecord()
		{
			return TitleScreen.storageStructure.gamerTags.IndexOf(Input.getGamerTagPlayerIndex(0));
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
			for (int i = 0; i < 14 && GamePeek.TitleScreenField<int>("laps") != 1; i++)
				f.Press(Buttons.LeftShoulder);
			f.Highlight("CPU Cars");
			for (int i = 0; i < 6 && GamePeek.TitleScreenField<Race.CPUCars>("CPUCars") != Race.CPUCars.None; i++)
				f.Press(Buttons.RightShoulder);
			f.Select("Start Quick Race");
			Assert.True(f.StepUntil(() => TitleScreen.playerSelection == 30 && TitleScreen.playerChangeZoom[0] == 60, 300), "no player selection");
			f.Press(Buttons.A);
			Assert.True(f.StepUndrawnUntil(() => Game1.gameState == Game1.GameState.InGame, 300), "the race did not start");

			Car car = Race.cars[0];
			VirtualGamePads.SetRightTrigger(PlayerIndex.One, 1f);
			try
			{
				// steer for the track's direction a few sections ahead, until the lap is done
				Assert.True(f.StepUndrawnUntil(() =>
				{
					float[] angles = TrackConstants.trackAnglesInterpolated[Race.track];
					float ahead = angles[(car.trackCollisionIndex / 10 + 3) % angles.Length];
					float turn = MathHelper.WrapAngle(ahead - car.yaw);
					VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, new Vector2(MathHelper.Clamp(-turn * 3f, -1f, 1f), 0));
					return Race.allHumanCarsFinishedCounter > 60;
				}, 400000), "the lap was not finished");
			}
			finally
			{
				VirtualGamePads.SetRightTrigger(PlayerIndex.One, 0f);
				VirtualGamePads.SetLeftThumbStick(PlayerIndex.One, Vector2.Zero);
			}
			f.Press(Buttons.Start);
			Assert.True(f.StepUndrawnUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 600), "the race did not end");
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
			GameDefaults defaults = Gamer.SignedInGamers[PlayerIndex.One].GameDefaults;
			try
			{
				f.GoToMainMenu();
				f.Select("Controls");
				Assert.True(f.StepUntil(() => GamePeek.TitleScreenField<int>("controlsScreen") == 30, 200), "the Controls screen did not open");
				Assert.Equal("", MenuEngine.getCurrentMenu());

				// the labels for a profile that accelerates and brakes with buttons are drawn from the signed-in profile
				defaults.AccelerateWithButtons = defaults.BrakeWithButtons = true;
				f.Step(2);

				f.Press(Buttons.B);
				Assert.True(f.StepUntil(GameFixture.OnMainMenu, 200), "B did not return to the Main Menu");
				Assert.Equal(0, GamePeek.TitleScreenField<int>("controlsScreen"));
			}
			finally
			{
				defaults.AccelerateWithButtons = defaults.BrakeWithButtons = false;
			}
		}
	}
}
