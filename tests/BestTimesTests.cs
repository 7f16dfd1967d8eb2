/*
 * Drives the running game through its fixture to check the best-times tables. One test registers
 * local times as a race would, waits for the save file, reads the Online/Local Best Times screen's
 * choices back through reflection, then wipes the table and checks that it reloads. The other acts
 * as a second machine hosting a score session: it reads the table the game sends and sends back
 * one whose better time for one of the game's names replaces that entry. Both tests change static
 * game state, so each finally block puts it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	/// <summary>
	/// Tests in the same xUnit collection run one at a time, so these tests never step the shared
	/// game at the same moment as another class in the collection.
	/// </summary>
	[Collection("Game")]
	public class BestTimesTests
	{
		readonly GameFixture f;

		public BestTimesTests(GameFixture fixture)
		{
			f = fixture;
		}

		/// <summary>
		/// Reads a private static field of TitleScreen; a misspelled name gives a null FieldInfo
		/// and so a NullReferenceException.
		/// </summary>
		static object TitleScreenField(string name)
		{
			return typeof(TitleScreen).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		}

		static int SaveRequired()
		{
			return (int)typeof(OnlineScores).GetField("saveRequired", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		}

		/// <summary>
		/// Read afresh on each use, because the first test replaces
		/// OnlineScores.onlineScoresStructure and later reads must see the new instance.
		/// </summary>
		static OnlineScores.OnlineScoresStructure Scores
		{
			get { return OnlineScores.onlineScoresStructure; }
		}

		[Fact]
		public void RegisteredLocalTime_ShowsInTheBestTimesTable_AndSurvivesAReload()
		{
			// track 2, 100cc, mirror
			int group = TitleScreen.getOnlineScoreboardIndex(1, 1, true, false);
			try
			{
				QuickRaceSteps.ToMainMenu(f);
				string gamertag = Input.getGamerTagPlayerIndex(0);
				DateTime date = new DateTime(2012, 3, 4, 5, 6, 7, DateTimeKind.Utc);

				// as Race.finishRace registers a track record: the slower of two times does not replace the faster
				OnlineScores.registerScore(0, group, 345670000, date);
				OnlineScores.registerScore(0, group, 355670000, date.AddDays(1));
				// A slower time leaves the count at 1, and the save is done once nothing is
				// pending and the storage device is idle again; 300 is the frame limit.
				Assert.True(f.StepUntil(() => Scores.localHighScoreNames[group].Count == 1 && SaveRequired() == 0 && TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 300));
				Assert.Equal(new[] { 345670000 }, Scores.localHighScoreScores[group]);
				Assert.Equal(new[] { gamertag }, Scores.localHighScoreNames[group]);
				// The container is an ordinary folder under the fixture's save folder, so the save
				// shows up as a plain file there.
				Assert.True(File.Exists(Path.Combine(f.SaveFolder, Game1.storageContainerName, "onlinescores.dat")));

				// Main Menu > Online/Local Best Times: RB track 2, Y 100cc, X mirror, A the local table
				f.Select("Online/Local Best Times");
				Assert.True(f.StepUntil(() => (int)TitleScreenField("onlineScores") == 30, 100));
				f.Press(Buttons.RightShoulder);
				f.Press(Buttons.Y);
				f.Press(Buttons.X);
				f.Press(Buttons.A);
				f.Step(10);
				// Rebuilding the index from the screen's own fields proves that RB, Y and X chose
				// track 2, 100cc and mirror, with reverse left off.
				Assert.Equal(group, TitleScreen.getOnlineScoreboardIndex((int)TitleScreenField("onlineScoresTrack"), (int)TitleScreenField("onlineScoresCC"),
					(bool)TitleScreenField("onlineScoresMirror"), (bool)TitleScreenField("onlineScoresReverse")));
				Assert.False((bool)TitleScreenField("onlineScoresGlobal"));
				Assert.Equal(345670000, Scores.localHighScoreScores[group][0]);

				// B returns to the Main Menu; B again leaves it for "Press Start"
				f.Press(Buttons.B);
				f.WaitForMenu("Main Menu");
				f.Press(Buttons.B);
				Assert.True(f.StepUntil(() => Input.playerControllers[0] == -1, 200));

				// as after a restart, the table is empty until the save files load on Start
				OnlineScores.onlineScoresStructure = new OnlineScores.OnlineScoresStructure(true);
				f.Step(40);
				f.GoToMainMenu();
				Assert.Equal(new[] { 345670000 }, Scores.localHighScoreScores[group]);
				Assert.Equal(new[] { gamertag }, Scores.localHighScoreNames[group]);
				// DateTime equality compares ticks only, so this checks the saved time and not its
				// Kind.
				Assert.Equal(date, Scores.localHighScoreDates[group][0]);
			}
			finally
			{
				Scores.localHighScoreScores[group].Clear();
				Scores.localHighScoreNames[group].Clear();
				Scores.localHighScoreDates[group].Clear();
				// Leaves the best-times view if an assert failed while it was still open.
				if (Game1.gameState == Game1.GameState.TitleScreen && Input.playerControllers[0] != -1 && (int)TitleScreenField("onlineScores") != 0)
					f.Press(Buttons.B);
			}
		}

		[Fact]
		public void PeerTableSentThroughTheScoreSession_IsMerged_KeepingTheBest20InTimeOrder()
		{
			// track 2, 50cc, mirror and reverse
			int group = TitleScreen.getOnlineScoreboardIndex(1, 0, true, true);
			DateTime date = new DateTime(2012, 5, 6, 0, 0, 0, DateTimeKind.Utc);
			SignedInGamer player = null;
			NetworkSession peerSession = null;
			try
			{
				QuickRaceSteps.ToMainMenu(f);

				// this machine's table for the group: 12 times; the peer's: 12 others, and a better time for one of ours
				var own = Enumerable.Range(0, 12).Select(i => Tuple.Create(400000000 + i * 2000000, "Own" + i)).ToList();
				var peer = Enumerable.Range(0, 12).Select(i => Tuple.Create(401000000 + i * 2000000, "Peer" + i)).ToList();
				peer.Add(Tuple.Create(400500000, "Own5"));
				// At 400,500,000, Own5 sorts to index 0 of the peer's 13 entries, ahead of its own
				// 410,000,000.
				peer = peer.OrderBy(t => t.Item1).ToList();
				for (int slot = 0; slot < 20; slot++)
				{
					// Slots past the 12 times stay empty: int.MaxValue, an empty name and
					// DateTime.MinValue.
					Scores.highScoreScores[group, slot] = slot < own.Count ? own[slot].Item1 : int.MaxValue;
					Scores.highScoreNames[group, slot] = slot < own.Count ? own[slot].Item2 : "";
					Scores.highScoreDates[group, slot] = slot < own.Count ? date : DateTime.MinValue;
				}

				// another machine hosts a score session
				SignedInGamer peerGamer = new SignedInGamer(PlayerIndex.Two, "Peer Machine") { IsSignedInToLive = true };
				NetworkSessionProperties properties = new NetworkSessionProperties();
				properties[0] = 0;
				peerSession = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, new[] { peerGamer }, 31, 1, properties, null, null));

				// sharing needs the full game and a profile on Xbox Live: the game finds the session and joins it
				Guide.SimulateTrialMode = false;
				player = Gamer.SignedInGamers[PlayerIndex.One];
				player.IsSignedInToLive = true;
				NetworkSession session = peerSession;
				// The peer session is not part of the game's loop, so the test has to pump it in
				// every frame.
				Assert.True(f.StepUntil(() => { session.Update(); return session.RemoteGamers.Count == 1; }, 300), "the game did not join the score session");
				NetworkGamer gameGamer = peerSession.RemoteGamers[0];

				// it sends its table to the peer
				PacketReader reader = new PacketReader();
				NetworkGamer sender = null;
				Assert.True(f.StepUntil(() => { session.Update(); return session.LocalGamers[0].ReceiveData(reader, out sender) > 0; }, 300), "no table from the game");
				Assert.Equal(gameGamer, sender);
				// A table packet is a 255 byte, then 144 groups of 20 slots, each holding an int
				// score, a name and the date's ticks.
				Assert.Equal(255, reader.ReadByte());
				for (int g = 0; g < 144; g++)
					for (int slot = 0; slot < 20; slot++)
					{
						int score = reader.ReadInt32();
						string name = reader.ReadString();
						// Scores and dates are still read, to keep the reader aligned with the
						// next slot.
						reader.ReadInt64();
						if (g == group)
							Assert.Equal(slot < own.Count ? own[slot].Item2 : "", name);
					}

				// the peer's table, sent to the game, is merged into the Online table
				PacketWriter writer = new PacketWriter();
				writer.Write((byte)255);
				for (int g = 0; g < 144; g++)
					for (int slot = 0; slot < 20; slot++)
					{
						bool filled = g == group && slot < peer.Count;
						writer.Write(filled ? peer[slot].Item1 : int.MaxValue);
						writer.Write(filled ? peer[slot].Item2 : "");
						writer.Write((filled ? date : DateTime.MinValue).Ticks);
					}
				peerSession.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, gameGamer);
				peerSession.Update();

				// Example: the 11 own times without Own5 plus the 13 peer times make 24. Taking
				// the best 20 drops 420 to 423 million, and Own5 moves from slot 5 to slot 1.
				var expected = own.Where(t => t.Item2 != "Own5").Concat(peer).OrderBy(t => t.Item1).Take(20).ToList();
				// Slot 1 held Own1 before the merge, so seeing Own5 there shows the merge has
				// happened.
				Assert.True(f.StepUntil(() => { session.Update(); return Scores.highScoreNames[group, 1] == expected[1].Item2; }, 300), "the peer's table was not merged");
				Assert.Equal(expected.Select(t => t.Item1), Enumerable.Range(0, 20).Select(slot => Scores.highScoreScores[group, slot]));
				Assert.Equal(expected.Select(t => t.Item2), Enumerable.Range(0, 20).Select(slot => Scores.highScoreNames[group, slot]));
				// The neighbouring group has to stay untouched.
				Assert.Equal(int.MaxValue, Scores.highScoreScores[group + 1, 0]);

				// the game answers with its gamertag, and saves the merged table once the pad has been left alone for a moment
				Assert.True(f.StepUntil(() => { session.Update(); return session.LocalGamers[0].ReceiveData(reader, out sender) > 0; }, 100));
				// The reply to a table is a 254 byte followed by the game's gamertag.
				Assert.Equal(254, reader.ReadByte());
				Assert.Equal(Input.getGamerTagPlayerIndex(0), reader.ReadString());
				f.Press(Buttons.DPadDown);
				Assert.True(f.StepUntil(() => SaveRequired() == 0 && TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle, 300), "the merged table was not saved");
				f.Press(Buttons.DPadUp);
			}
			finally
			{
				// Puts back trial mode and Live sign-in, and stops syncing, so later tests start
				// without a score session.
				Guide.SimulateTrialMode = true;
				if (player != null)
					player.IsSignedInToLive = false;
				OnlineScores.disableSync();
				if (peerSession != null)
					peerSession.Dispose();
				// Empties the group's Online slots, whether or not the merge took place.
				for (int slot = 0; slot < 20; slot++)
				{
					Scores.highScoreScores[group, slot] = int.MaxValue;
					Scores.highScoreNames[group, slot] = "";
					Scores.highScoreDates[group, slot] = DateTime.MinValue;
				}
			}
		}
	}
}
