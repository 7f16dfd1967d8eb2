/*
 * Drives the running game through the shared GameFixture to check what trial mode refuses, the
 * purchase path, text typed into the on-screen keyboard and what needs a signed-in player.
 * GuideSteps holds the moves the tests share: reaching the Main Menu from any title-screen state,
 * answering Message dialogs, cycling options with RB, leaving player selection, and waiting for
 * saves. The tests expect trial mode to be simulated when they start. Most turn
 * Guide.SimulateTrialMode off partway to show the same action then goes through, and turn it back
 * on in finally. Tests that change a stored setting put the old value back and save it, because
 * the next test uses the same game and save folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// Steps through the game shared by the trial-mode, purchase, keyboard and sign-in tests
	static class GuideSteps
	{
		/// <summary>
		/// Message keeps its title in a private static field, so reflection is the only way to tell
		/// which dialog is up.
		/// </summary>
		static readonly FieldInfo messageTitle = typeof(Message).GetField("title", BindingFlags.NonPublic | BindingFlags.Static);

		// The title of the message the game's Message component shows
		public static string MessageTitle
		{
			get { return (string)messageTitle.GetValue(null); }
		}

		/// <summary>
		/// True once the storage component has finished any pending load or save.
		/// </summary>
		public static bool StorageIdle
		{
			get { return TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle; }
		}

		// From anywhere on the title screen to the Main Menu with player 0 on pad One; on the first run it
		// keeps the screen edges and answers "Maybe Later" to the test drive, as a player would
		public static void ToMainMenu(GameFixture fx)
		{
			// Start is pressed again for as long as the intro plays, then until player 0 owns a
			// controller, because one press may land while the screen is still fading.
			Assert.True(fx.StepUntil(() => Game1.gameState == Game1.GameState.TitleScreen, 20000));
			for (int i = 0; i < 100 && Intro.playingIntro; i++)
				fx.Press(Buttons.Start);
			Assert.False(Intro.playingIntro);
			for (int i = 0; i < 50 && Input.playerControllers[0] == -1; i++)
				fx.Press(Buttons.Start);
			// Any one of three outcomes ends the wait. Screen edges or a message means first-run
			// screens are coming. A settled Main Menu with storage idle and the first run over
			// means nothing else is coming.
			Assert.True(fx.StepUntil(() => TitleSafe.isActive() || Message.isActive() ||
				(StorageIdle && !TitleScreen.storageStructure.firstRun && MenuEngine.getCurrentMenu() == "Main Menu" && !MenuEngine.menuCurrentlyTransitioning()), 2000),
				"neither the Main Menu nor the first-run screens came up");
			if (TitleSafe.isActive())
			{
				// A press before the fade-in completes would be lost.
				fx.Step(30); // the screen edges take A once they have faded in
				fx.Press(Buttons.A);
				Assert.True(fx.StepUntil(Message.isActive, 600), "no test drive question after the screen edges");
			}
			// Only the Test Drive offer is answered here, with B for Maybe Later; any other
			// message is left for the caller.
			if (Message.isActive() && MessageTitle == "Test Drive")
				AnswerMessage(fx, Buttons.B);
			fx.WaitForMenu("Main Menu", 2000);
		}

		// Presses a button on the message shown and waits until it has gone
		public static void AnswerMessage(GameFixture fx, Buttons button)
		{
			// Fails fast if no dialog is up, so a wrong flow is not hidden by the wait below.
			Assert.True(Message.isActive());
			fx.Press(button);
			Assert.True(fx.StepUntil(() => !Message.isActive(), 200), "the message \"" + MessageTitle + "\" stayed");
		}

		// Selects the item and waits for the game's message; returns its title
		public static string SelectForMessage(GameFixture fx, string item)
		{
			fx.Select(item);
			Assert.True(fx.StepUntil(Message.isActive, 200), "no message after \"" + item + "\"");
			return MessageTitle;
		}

		// Sets a selectable item with RB until the condition holds
		public static void Choose(GameFixture fx, string item, Func<bool> chosen)
		{
			fx.Highlight(item);
			// Capped at 20 presses, so an option that can never satisfy the condition fails the
			// assert rather than looping forever.
			for (int i = 0; i < 20 && !chosen(); i++)
				fx.Press(Buttons.RightShoulder);
			Assert.True(chosen(), "could not set " + item);
		}

		// Player selection is open: B for player 0, then "Yes" to quitting, back to the Main Menu
		public static void QuitFromPlayerSelection(GameFixture fx)
		{
			// Player selection counts up to 30 while it opens; at 30 it accepts input.
			Assert.True(fx.StepUntil(() => TitleScreen.playerSelection == 30, 200), "player selection did not open");
			fx.Press(Buttons.B);
			Assert.True(fx.StepUntil(Message.isActive, 200));
			// Only the start of the title is checked.
			Assert.StartsWith("Quit", MessageTitle);
			AnswerMessage(fx, Buttons.A);
			fx.WaitForMenu("Main Menu", 2000);
		}

		public static void WaitForSave(GameFixture fx)
		{
			Assert.True(fx.StepUntil(() => StorageIdle, 2000), "the save did not finish");
		}

		// Puts back in main.dat what a test changed there
		public static void Save(GameFixture fx)
		{
			// The same save the game runs itself, followed by a wait until storage is idle again.
			TitleScreen.save();
			WaitForSave(fx);
		}
	}

	/// <summary>
	/// Shares one game with the other "Game" collection classes, so state left by one test carries
	/// into the next.
	/// </summary>
	[Collection("Game")]
	public class GuideTests
	{
		readonly GameFixture fx;

		public GuideTests(GameFixture fx)
		{
			this.fx = fx;
		}

		/// <summary>
		/// Private counters that reach 30 once their screen has fully opened, read the same way as
		/// the player selection count.
		/// </summary>
		static readonly FieldInfo trophiesScreen = typeof(TitleScreen).GetField("trophiesScreen", BindingFlags.NonPublic | BindingFlags.Static);
		static readonly FieldInfo statisticsScreen = typeof(TitleScreen).GetField("statisticsScreen", BindingFlags.NonPublic | BindingFlags.Static);

		[Fact]
		public void QuickRaceFromTrackThreeIsRefusedInTrial()
		{
			GuideSteps.ToMainMenu(fx);
			// The stored track is kept so finally can restore it and save, leaving main.dat as the
			// test found it.
			int track = TitleScreen.storageStructure.lastQRTrack;
			try
			{
				fx.Select("Quick Race");
				fx.WaitForMenu("Quick Race Options");
				// The track index is zero-based, so 2 is the third track, the first one the trial
				// refuses.
				GuideSteps.Choose(fx, "Track", () => TitleScreen.storageStructure.lastQRTrack == 2);
				Assert.Equal("Trial Mode", GuideSteps.SelectForMessage(fx, "Start Quick Race"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Quick Race Options", MenuEngine.getCurrentMenu());
				// Zero means the refusal opened no player selection.
				Assert.Equal(0, TitleScreen.playerSelection);

				// With the trial off, the same start now reaches player selection, showing the
				// refusal came from trial mode alone.
				Guide.SimulateTrialMode = false;
				fx.Select("Start Quick Race");
				GuideSteps.QuitFromPlayerSelection(fx);
			}
			finally
			{
				Guide.SimulateTrialMode = true;
				TitleScreen.storageStructure.lastQRTrack = track;
				GuideSteps.Save(fx);
			}
		}

		[Fact]
		public void GrandPrixAndTimeTrialInRandomOrderAreRefusedInTrial()
		{
			GuideSteps.ToMainMenu(fx);
			// Both orders are kept, because the Grand Prix and the Time Trial store theirs
			// separately.
			bool gpRandom = TitleScreen.storageStructure.lastGPTracksRandom, ttRandom = TitleScreen.storageStructure.lastTTTracksRandom;
			try
			{
				fx.Select("Grand Prix");
				fx.WaitForMenu("Grand Prix Options");
				GuideSteps.Choose(fx, "Track Order", () => TitleScreen.storageStructure.lastGPTracksRandom);
				Assert.Equal("Trial Mode", GuideSteps.SelectForMessage(fx, "Start Grand Prix"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Grand Prix Options", MenuEngine.getCurrentMenu());
				fx.Select("Return to Main Menu");
				fx.WaitForMenu("Main Menu");

				// the Time Trial reads its own track order: refused when it is random, whatever the Grand Prix's
				fx.Select("Time Trial");
				fx.WaitForMenu("Time Trial Options");
				GuideSteps.Choose(fx, "Track Order", () => TitleScreen.storageStructure.lastTTTracksRandom);
				Assert.Equal("Trial Mode", GuideSteps.SelectForMessage(fx, "Start Time Trial"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Time Trial Options", MenuEngine.getCurrentMenu());
				// The refusal happens before player selection.
				Assert.Equal(0, TitleScreen.playerSelection);

				Guide.SimulateTrialMode = false;
				fx.Select("Start Time Trial");
				GuideSteps.QuitFromPlayerSelection(fx);
			}
			finally
			{
				Guide.SimulateTrialMode = true;
				TitleScreen.storageStructure.lastGPTracksRandom = gpRandom;
				TitleScreen.storageStructure.lastTTTracksRandom = ttRandom;
				GuideSteps.Save(fx);
			}
		}

		[Fact]
		public void NextTrackFromTrackThreeIsRefusedInTrial()
		{
			GuideSteps.ToMainMenu(fx);
			bool ttRandom = TitleScreen.storageStructure.lastTTTracksRandom;
			try
			{
				fx.Select("Time Trial");
				fx.WaitForMenu("Time Trial Options");
				// A fixed order is needed so the third track is the next one after two advances.
				GuideSteps.Choose(fx, "Track Order", () => !TitleScreen.storageStructure.lastTTTracksRandom);
				fx.Select("Start Time Trial");
				Assert.True(fx.StepUntil(() => TitleScreen.playerSelection == 30, 200), "player selection did not open");
				fx.Press(Buttons.A);
				// The race starts only so the tournament state exists for the between-races menu;
				// no race is driven.
				Assert.True(fx.StepUntil(() => Game1.gameState == Game1.GameState.InGame, 600), "the Time Trial did not start");
				// the first two tracks beaten, as the end of each race advances the tournament
				Tournament.advanceTournament(false);
				Tournament.advanceTournament(false);
				// Two advances from the first track give index 2, the third track, which the Next
				// Track item would start.
				Assert.Equal(2, Tournament.track);
				TitleScreen.showBetweenRacesMenu(false);
				fx.WaitForMenu("Time Trial");

				Assert.Equal("Trial Mode", GuideSteps.SelectForMessage(fx, "Next Track"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Time Trial", MenuEngine.getCurrentMenu());
				Assert.Equal(0, TitleScreen.playerSelection);

				Guide.SimulateTrialMode = false;
				fx.Select("Next Track");
				GuideSteps.QuitFromPlayerSelection(fx);
			}
			finally
			{
				Guide.SimulateTrialMode = true;
				TitleScreen.storageStructure.lastTTTracksRandom = ttRandom;
				GuideSteps.Save(fx);
			}
		}

		[Fact]
		public void NetworkTournamentsAreClosedInTrial()
		{
			GuideSteps.ToMainMenu(fx);
			try
			{
				// Selecting the item shows the refusal on the Main Menu itself.
				Assert.Equal("Trial Mode", GuideSteps.SelectForMessage(fx, "XBox Live/System Link"));
				Assert.Equal("Main Menu", MenuEngine.getCurrentMenu());
				// "Purchase" on the message: nothing is bought, the game says why
				fx.Press(Buttons.B);
				// B is the message's Purchase choice here. Nothing is bought; the game follows up
				// with its own Purchase Game message.
				Assert.True(fx.StepUntil(() => GuideSteps.MessageTitle == "Purchase Game", 200));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Main Menu", MenuEngine.getCurrentMenu());

				// Out of trial, the same item opens the Network Tournament menu, and B brings the
				// player back.
				Guide.SimulateTrialMode = false;
				fx.Select("XBox Live/System Link");
				fx.WaitForMenu("Network Tournament");
				fx.Press(Buttons.B);
				fx.WaitForMenu("Main Menu");
			}
			finally
			{
				Guide.SimulateTrialMode = true;
			}
		}

		List<string> MainMenuItems()
		{
			List<string> items = new List<string>();
			// Fourteen DPad Down presses visit the items below the highlight and collect each
			// distinct name once. The highlight is left wherever the last press put it.
			for (int i = 0; i < 14; i++)
			{
				fx.Press(Buttons.DPadDown);
				if (!items.Contains(MenuEngine.getCurrentMenuItem()))
					items.Add(MenuEngine.getCurrentMenuItem());
			}
			return items;
		}

		[Fact]
		public void PurchaseGameIsListedOnlyInTrialAndEndsInTheGameMessage()
		{
			GuideSteps.ToMainMenu(fx);
			try
			{
				Assert.Contains("Purchase Game", MainMenuItems());
				Assert.Equal("Purchase Game", GuideSteps.SelectForMessage(fx, "Purchase Game"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Main Menu", MenuEngine.getCurrentMenu());
				Assert.True(Guide.IsTrialMode);

				Guide.SimulateTrialMode = false;
				List<string> items = MainMenuItems();
				Assert.DoesNotContain("Purchase Game", items);
				Assert.Contains("Exit Game", items);
			}
			finally
			{
				Guide.SimulateTrialMode = true;
			}
		}

		static void Type(string text)
		{
			// Feeds each character as keyboard text input. The carriage return maps to Enter, the
			// backspace to Back and character 27 to Escape, so one string can edit, confirm or
			// cancel.
			foreach (char c in text)
				Guide.OnTextInput(null, new TextInputEventArgs(c, c == '\r' ? Keys.Enter : c == '\b' ? Keys.Back : c == (char)27 ? Keys.Escape : Keys.None));
		}

		[Fact]
		public void TypedCpuDriverNameIsCutToTwentyAndSaved()
		{
			GuideSteps.ToMainMenu(fx);
			// Entry 7 is the name the White Name item edits.
			string old = TitleScreen.storageStructure.CPUCarNames[7];
			try
			{
				fx.Select("Options");
				fx.WaitForMenu("Options");
				fx.Select("CPU Driver Names");
				fx.WaitForMenu("CPU Driver Names");
				fx.Select("White Name: ");
				Assert.True(Guide.IsVisible);
				// One backspace per character clears the current name. The 28-character name then
				// confirms with Enter and is cut to its first 20 characters.
				Type(new string('\b', old.Length) + "Whitey McWhiteface the Third\r");
				fx.Step();
				Assert.False(Guide.IsVisible);
				// The 20 characters are "Whitey McWhiteface t", including the two spaces.
				Assert.Equal("Whitey McWhiteface t", TitleScreen.storageStructure.CPUCarNames[7]);

				// Escape cancels: the name stays
				fx.Select("White Name: ");
				Assert.True(Guide.IsVisible);
				Type("xyz" + (char)27);
				fx.Step();
				Assert.False(Guide.IsVisible);
				Assert.Equal("Whitey McWhiteface t", TitleScreen.storageStructure.CPUCarNames[7]);

				fx.Select("Return to Options Menu");
				fx.WaitForMenu("Options");
				fx.Select("Return to Main Menu");
				fx.WaitForMenu("Main Menu");
				GuideSteps.WaitForSave(fx);
				// The save sits somewhere below the fixture's folder, so the search is recursive.
				// Reading it as ASCII is enough to find the plain name.
				string saved = Directory.GetFiles(fx.SaveFolder, "main.dat", SearchOption.AllDirectories)[0];
				Assert.Contains("Whitey McWhiteface t", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(saved)));
			}
			finally
			{
				TitleScreen.storageStructure.CPUCarNames[7] = old;
				GuideSteps.Save(fx);
			}
		}

		[Fact]
		public void TrophiesAndStatisticsNeedPlayerZeroSignedIn()
		{
			GuideSteps.ToMainMenu(fx);
			try
			{
				fx.Select("Trophy Cabinet");
				// While player 0 is signed in, both screens open, and B returns to the Main Menu.
				Assert.True(fx.StepUntil(() => (int)trophiesScreen.GetValue(null) == 30, 200), "the Trophy Cabinet did not open");
				fx.Press(Buttons.B);
				fx.WaitForMenu("Main Menu");
				fx.Select("Statistics");
				Assert.True(fx.StepUntil(() => (int)statisticsScreen.GetValue(null) == 30, 200), "the Statistics did not open");
				fx.Press(Buttons.B);
				fx.WaitForMenu("Main Menu");

				SignedInGamer.SignOut(PlayerIndex.One);
				// One frame lets the game see the sign-out before the next selection.
				fx.Step();
				Assert.Equal("Trophy Cabinet", GuideSteps.SelectForMessage(fx, "Trophy Cabinet"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Statistics", GuideSteps.SelectForMessage(fx, "Statistics"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Main Menu", MenuEngine.getCurrentMenu());

				// out of trial, network tournaments still need a signed-in player
				Guide.SimulateTrialMode = false;
				Assert.Equal("Not Signed In", GuideSteps.SelectForMessage(fx, "XBox Live/System Link"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				Assert.Equal("Main Menu", MenuEngine.getCurrentMenu());
			}
			finally
			{
				Guide.SimulateTrialMode = true;
				// The fixture's player is signed back in under the machine's user name, but only
				// if still signed out, so the next test has a signed-in player 0.
				if (Gamer.SignedInGamers[PlayerIndex.One] == null)
					SignedInGamer.SignIn(PlayerIndex.One, Environment.UserName);
				fx.Step();
			}
		}
	}
}
