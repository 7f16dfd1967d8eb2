using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// main.dat and the other save files, from the game's own start: loaded on the first Start, saved where the game asks
	[Collection("Game")]
	public class SavingTests
	{
		readonly GameFixture f;

		public SavingTests(GameFixture fixture)
		{
			f = fixture;
		}

		[Fact]
		public void AnOptionChangedWithThePadIsSavedInMainDatAndLoadsBack()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			bool music = TitleScreen.storageStructure.inRaceMusic;
			try
			{
				f.GoToMainMenu();
				f.Select("Options");
				f.WaitForMenu("Options");
				f.Select("In-race Music");
				Assert.Equal(!music, TitleScreen.storageStructure.inRaceMusic);
				DateTime before = File.GetLastWriteTimeUtc(f.MainDatPath());

				// while main.dat can't be written the save fails and the guide asks, the disk icon showing all the while;
				// once it can be written, typing 1 (Retry Save) in the game window saves it
				using (File.Open(f.MainDatPath(), FileMode.Open, FileAccess.Read, FileShare.None))
				{
					Guide.LastMessageBoxTitle = null;
					f.Select("Return to Main Menu");
					Assert.True(f.StepUntil(() => Guide.LastMessageBoxTitle != null, 300), "main.dat was not saved");
					Assert.Equal("Failed to Save Game Data", Guide.LastMessageBoxTitle);
					// Drawing is enabled for one frame only, because the disk icon flag is set
					// while drawing.
					undrawn.Enabled = false;
					f.Step();
					Assert.True(GamePeek.Field<bool>(typeof(Storage), "diskIconDrawnThisFrame"), "no disk icon while saving");
					undrawn.Enabled = true;
					Assert.Equal(before, File.GetLastWriteTimeUtc(f.MainDatPath()));
				}
				f.Step(5);
				Assert.True(Guide.IsVisible, "the box did not wait for the player");
				Assert.Equal(before, File.GetLastWriteTimeUtc(f.MainDatPath()));
				Guide.OnTextInput(null, new TextInputEventArgs('1', Keys.D1));
				f.WaitForMenu("Main Menu");
				f.WaitForStorage();
				Assert.NotEqual(before, File.GetLastWriteTimeUtc(f.MainDatPath()));

				// the game's own loader reads it back from the file
				TitleScreen.storageStructure.inRaceMusic = music;
				TitleScreen.storage.resetStorage();
				f.Step();
				f.WaitForStorage();
				Assert.Equal(!music, TitleScreen.storageStructure.inRaceMusic);
			}
			finally
			{
				undrawn.Enabled = true;
				Guide.LastMessageBoxTitle = null;
				// Restored and saved, so later tests start from the original setting.
				TitleScreen.storageStructure.inRaceMusic = music;
				TitleScreen.save();
				f.WaitForStorage();
			}
		}

		[Fact]
		public void TheFirstStartOnAnEmptyDiskLoadsDefaultsAndKeepsTheFirstRunsScreenEdges()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			f.GoToPressStart();
			string container = Path.Combine(f.SaveFolder, Game1.storageContainerName);
			foreach (string file in Directory.GetFiles(container))
				File.Delete(file);
			// Set to values unlike the defaults, so true and 64 afterwards can only come from the
			// loader.
			TitleScreen.storageStructure.firstRun = false;
			TitleScreen.storageStructure.leftScreenOffset = 10;

			f.Press(Buttons.Start);
			f.WaitForStorage();
			Assert.True(f.StepUntil(() => TitleSafe.isActive(), 10), "the first run did not ask for the screen edges");
			Assert.True(TitleScreen.storageStructure.firstRun);
			Assert.Equal(64, TitleScreen.storageStructure.leftScreenOffset);
			Assert.Empty(TitleScreen.storageStructure.gamerTags);
			// int.MaxValue marks an empty high score slot.
			Assert.Equal(int.MaxValue, OnlineScores.onlineScoresStructure.highScoreScores[0, 0]);
			Assert.False(Message.isActive());  // the Test Drive offer comes after the screen edges

			// A keeps the edges; the first run is over, and main.dat says so
			f.Step(30);
			f.Press(Buttons.A);
			Assert.True(f.StepUntil(() => Message.isActive(), 200), "no Test Drive offer");
			f.WaitForStorage();
			Assert.True(File.Exists(f.MainDatPath()));
			// Set to true before the reload, so false afterwards must come from main.dat.
			TitleScreen.storageStructure.firstRun = true;
			TitleScreen.storage.resetStorage();
			f.Step();
			f.WaitForStorage();
			Assert.False(TitleScreen.storageStructure.firstRun);
			f.GoToMainMenu();
		}

		[Fact]
		public void ADamagedMainDatOffersTheLoadErrorChoicesAndDeletingItStartsAfresh()
		{
			using UndrawnFrames undrawn = UndrawnFrames.Start(f);
			f.GoToMainMenu();
			TitleScreen.save();
			f.WaitForStorage();
			f.GoToPressStart();
			byte[] bytes = File.ReadAllBytes(f.MainDatPath());
			// Keeps only the first half of the file, so the load fails.
			File.WriteAllBytes(f.MainDatPath(), bytes[..(bytes.Length / 2)]);
			Guide.LastMessageBoxTitle = null;

			// the box waits for the player; typing 3 (Delete Corrupted Files) in the game window deletes the file
			f.Press(Buttons.Start);
			Assert.True(f.StepUntil(() => Guide.LastMessageBoxTitle != null, 300), "no load error");
			Assert.Equal("Failed to Load Game Data", Guide.LastMessageBoxTitle);
			f.Step(5);
			Assert.True(Guide.IsVisible);
			Assert.True(File.Exists(f.MainDatPath()));
			Guide.OnTextInput(null, new TextInputEventArgs('3', Keys.D3));
			f.WaitForStorage();
			Assert.False(File.Exists(f.MainDatPath()));
			Assert.True(f.StepUntil(() => TitleSafe.isActive(), 10), "the defaults were not loaded");
			Assert.True(TitleScreen.storageStructure.firstRun);
			f.GoToMainMenu();
		}
	}
}
