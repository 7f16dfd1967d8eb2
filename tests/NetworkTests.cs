using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// The other machine of a network tournament, played by the test through the Net stand-in: its gamer, its view of
	// the session and the packets it has received from the game (the message code first)
	sealed class Peer : IDisposable
	{
		public readonly SignedInGamer Gamer;
		public NetworkSession Session;
		public readonly List<byte[]> Received = new List<byte[]>();
		readonly PacketReader reader = new PacketReader();

		public Peer(string gamertag)
		{
			Gamer = new SignedInGamer(PlayerIndex.Two, gamertag);
		}

		// A System Link race tournament with the game's own session properties
		public void Host(int laps, int CC, Race.PowerupModes powerups)
		{
			// Index 0 is set to 1 here and in Find, so the search only finds sessions that carry
			// the same value.
			NetworkSessionProperties properties = new NetworkSessionProperties();
			properties[0] = 1;
			properties[1] = laps;
			properties[2] = CC;
			properties[3] = (int)powerups;
			// Up to eight gamers and no private slots. The properties travel with the session, so
			// the game reads laps, speed and powerups from them.
			Session = NetworkSession.EndCreate(NetworkSession.BeginCreate(NetworkSessionType.SystemLink, new[] { Gamer }, 8, 0, properties, null, null));
			Session.AllowHostMigration = true;
		}

		public AvailableNetworkSessionCollection Find()
		{
			NetworkSessionProperties search = new NetworkSessionProperties();
			search[0] = 1;
			// Only index 0 is set in the search, so a session matches whatever its laps, speed or
			// powerups.
			return NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.SystemLink, new[] { Gamer }, search, null, null));
		}

		public void Update()
		{
			// A peer has no session until Host or a join sets one.
			if (Session == null)
				return;
			// Packets queued by Send only leave, and incoming ones only arrive, when the session
			// is updated. A peer that is not updated neither sends nor hears anything.
			Session.Update();
			NetworkGamer sender;
			int length;
			// ReceiveData returns the packet's length, or 0 once nothing is waiting. Packets from
			// a local sender are skipped, so Received keeps only what other machines sent.
			while ((length = Session.LocalGamers[0].ReceiveData(reader, out sender)) > 0)
				if (!sender.IsLocal)
					Received.Add(reader.ReadBytes(length));
		}

		// The last packet with this code from the game, or null
		public byte[] Last(byte code)
		{
			// FindLast gives null when no packet has the code. Every stored packet holds at least
			// its code byte, since only lengths above 0 are kept.
			return Received.FindLast(p => p[0] == code);
		}

		public void Send(SendDataOptions options, params object[] values)
		{
			PacketWriter writer = new PacketWriter();
			// Each value is written at the width of its boxed type: (byte)5 writes one byte and
			// 10000000L writes eight. Callers cast every literal, since a boxed int matches no
			// case.
			foreach (object value in values)
				switch (value)
				{
					case byte b: writer.Write(b); break;
					case sbyte s: writer.Write(s); break;
					case short s: writer.Write(s); break;
					case long l: writer.Write(l); break;
				}
			Session.LocalGamers[0].SendData(writer, options);
		}

		// Packet 7, sent by every racer once the race is set up: no points, finishes, time, fastest laps, recent form or stars yet
		public void SendRaceReady()
		{
			// Code, then a short, eight shorts, a long, a short and two bytes: 1 + 2 + 16 + 8 + 2
			// + 1 + 1 = 31 bytes.
			List<object> values = new List<object> { (byte)7, (short)0 };
			for (int c = 0; c < 8; c++)
				values.Add((short)0);
			values.AddRange(new object[] { 0L, (short)0, (byte)0, (byte)0 });
			Send(SendDataOptions.Reliable, values.ToArray());
		}

		public void Dispose()
		{
			// Session stays null for a peer that never hosted or joined.
			if (Session != null)
				Session.Dispose();
		}
	}

	[Collection("Game")]
	public class NetworkTests
	{
		readonly GameFixture fx;

		public NetworkTests(GameFixture fx)
		{
			this.fx = fx;
		}

		static bool InLobby()
		{
			return Game1.gameState == Game1.GameState.TitleScreen && Network.networkSessionActive() && GamePeek.TitleScreenField<int>("inNetworkGame") == 30;
		}

		bool StepUntil(Peer peer, Func<bool> condition, int maxFrames)
		{
			// The peer is updated on every game frame, so its packets go out and Received fills
			// while the game runs.
			return fx.StepUntil(() => { peer.Update(); return condition(); }, maxFrames);
		}

		void ToNetworkMenu(string item, string menu)
		{
			fx.GoToMainMenu();
			// Recover turns trial mode back on.
			Guide.SimulateTrialMode = false;
			fx.Select("XBox Live/System Link");
			fx.WaitForMenu("Network Tournament");
			fx.Select(item);
			fx.WaitForMenu(menu);
			GuideSteps.Choose(fx, "Network Session Type", () => TitleScreen.storageStructure.lastXLNetworkTypeForHostAndSearch == 1);
		}

		// B (in the lobby, or in the network pause), "Yes" to ending the session: back to the Main Menu
		void EndSession()
		{
			fx.Press(Buttons.B);
			Assert.True(fx.StepUntil(Message.isActive, 100));
			Assert.Equal("End Network Session", GuideSteps.MessageTitle);
			fx.Press(Buttons.A);
			fx.WaitForMenu("Main Menu", 2000);
			Assert.False(Network.networkSessionActive());
		}

		void LeaveLobby(Peer peer)
		{
			EndSession();
			// A count of 1 means the peer sees only itself.
			Assert.True(StepUntil(peer, () => peer.Session.AllGamers.Count == 1, 100), "the peer still sees the game");
		}

		// Whatever a failed test left: the session ended, the game back on its title screen
		static void Recover(Peer peer)
		{
			// Undoes the trial setting made in ToNetworkMenu.
			Guide.SimulateTrialMode = true;
			// The peer goes first, so the game's own session is the only one left to end.
			peer.Dispose();
			if (Network.networkSessionActive())
				Network.endNetworkSession();
			Message.deactivateMessageImmediately();
			// Only returns to the title screen when the game is elsewhere, or still in a network
			// state.
			if (Game1.gameState != Game1.GameState.TitleScreen || GamePeek.TitleScreenField<int>("inNetworkGame") != 0)
				TitleScreen.returnToTitleScreen(false, false, false, false);
		}

		[Fact]
		public void HostedTournament_PeerJoins_ChoicesTravel_RaceRunsOnBoth_HostReturnsEveryoneToTheLobby()
		{
			Peer peer = new Peer("Peer Host Test");
			Peer third = new Peer("Peer Third Test");
			try
			{
				ToNetworkMenu("Host Tournament", "Network - Host");
				GuideSteps.Choose(fx, "Laps", () => TitleScreen.storageStructure.lastXLLaps == 1);
				GuideSteps.Choose(fx, "Powerups", () => TitleScreen.storageStructure.lastXLPowerups == 0);
				fx.Select("Host Tournament");
				Assert.True(fx.StepUntil(InLobby, 300), "the lobby did not open");

				// the peer finds the session with its host and settings, and joins
				AvailableNetworkSessionCollection found = peer.Find();
				Assert.Single(found);
				// The host is the gamer on pad 0, and the only gamer until the peer joins.
				Assert.Equal(Input.getGamerTagPlayerIndex(0), found[0].HostGamertag);
				Assert.Equal(1, found[0].CurrentGamerCount);
				Assert.Equal(1, found[0].SessionProperties[1]);
				Assert.Equal((int)Race.PowerupModes.Off, found[0].SessionProperties[3]);
				peer.Session = NetworkSession.EndJoin(NetworkSession.BeginJoin(found[0], null, null));
				Assert.True(StepUntil(peer, () => Network.gamerCount() == 2 && peer.Session.AllGamers.Count == 2, 100), "the game did not see the peer join");
				// As host the game is network gamer 0. In the Search test, where it joins, it is
				// 1.
				Assert.Equal(0, Network.getNetworkGamerIndex(false));
				third.Session = NetworkSession.EndJoin(NetworkSession.BeginJoin(third.Find()[0], null, null));
				Assert.True(StepUntil(peer, () => Network.gamerCount() == 3, 100), "the game did not see the third gamer join");

				// track and orientation choices travel both ways: the game takes the first track (RB) and orientation (RT)
				fx.Press(Buttons.RightShoulder);
				fx.Press(Buttons.RightTrigger);
				foreach (Peer p in new[] { peer, third })
				{
					p.Send(SendDataOptions.ReliableInOrder, (byte)0, (sbyte)0);
					p.Send(SendDataOptions.ReliableInOrder, (byte)1, (sbyte)0);
				}
				// The third peer is not pumped by StepUntil, so its packets only leave on this
				// call.
				third.Update();
				Assert.True(StepUntil(peer, () => peer.Last(0) != null && peer.Last(0)[1] == 0 && peer.Last(1) != null && peer.Last(1)[1] == 0, 100), "the game's choice did not reach the peer");
				Assert.True(fx.StepUntil(() => GamePeek.TitleScreenField<int[]>("networkTracks")[1] == 0 && GamePeek.TitleScreenField<int[]>("networkOrientation")[1] == 0, 10), "the peer's choice did not reach the game");

				// everyone ready: the host picks whose choice wins, sends the track and grid, and the race starts on both
				peer.Session.LocalGamers[0].IsReady = true;
				third.Session.LocalGamers[0].IsReady = true;
				fx.Press(Buttons.A);
				Assert.True(StepUntil(peer, () => Game1.gameState == Game1.GameState.InGame, 600), "the race did not start");
				Assert.Equal(NetworkSessionState.Playing, peer.Session.SessionState);
				Assert.NotNull(peer.Last(2));
				Assert.Equal(new byte[] { 3, 0, 0 }, new[] { peer.Last(3)[0], peer.Last(3)[1], peer.Last(3)[2] });
				Assert.Equal(0, Race.track);
				Assert.Equal(3, Race.carsInThisRace);
				Assert.Equal(1, Race.totalLaps);

				// the lights only go out once every machine has reported
				Assert.True(StepUntil(peer, () => peer.Last(7) != null, 200), "the game did not report");
				fx.Step(60);
				Assert.Equal(0, Race.frameCounter);
				peer.SendRaceReady();
				third.SendRaceReady();
				third.Update();
				Assert.True(StepUntil(peer, () => Race.raceStarted, 600), "the countdown did not end");
				Assert.True(StepUntil(peer, () => peer.Last(4) != null, 10), "no car data from the game");

				// the peer's car finishes its lap in a second; the game's car times out ten seconds later and says so; the
				// third car, which never finishes, is given a time after that, in its own place: last, behind both
				peer.Send(SendDataOptions.Reliable, (byte)5, (byte)2, 10000000L);
				Assert.True(StepUntil(peer, () => Race.cars[1].time == 10000000L, 10), "the peer's lap did not arrive");
				Assert.True(StepUntil(peer, () => Race.allHumanCarsFinishedCounter >= 60, 1500), "the race did not end");
				Assert.NotNull(peer.Last(6));
				Assert.Equal(2, Race.cars[2].time % 10000);

				// the results, then the host takes everyone back to the lobby
				fx.Press(Buttons.Start);
				// Each A is followed by ten frames that keep the peer updated. The false condition
				// only makes StepUntil step; its result is ignored.
				for (int i = 0; i < 60 && !InLobby(); i++)
				{
					fx.Press(Buttons.A);
					StepUntil(peer, () => false, 10);
				}
				Assert.True(InLobby(), "the host did not return to the lobby");
				Assert.Equal(NetworkSessionState.Lobby, peer.Session.SessionState);
				// The return to the lobby clears every gamer's ready flag.
				Assert.False(peer.Session.IsEveryoneReady);

				// Disposed here so the game sees only two gamers. The Dispose in finally covers a
				// failure before this point.
				third.Dispose();
				Assert.True(StepUntil(peer, () => Network.gamerCount() == 2, 100), "the game still sees the third gamer");
				LeaveLobby(peer);
			}
			finally
			{
				// Runs before Recover, which only disposes the first peer.
				third.Dispose();
				Recover(peer);
			}
		}

		[Fact]
		public void Search_NoGamesFound_JoinError_ThenJoinsAndRaces_PeerLeavingMarksItsCarDisconnected()
		{
			Peer peer = new Peer("Peer Search Test");
			try
			{
				ToNetworkMenu("Search for Tournament", "Network - Search");
				GuideSteps.Choose(fx, "Speed", () => TitleScreen.storageStructure.lastXLSearchSpeed == -1);
				GuideSteps.Choose(fx, "Laps", () => TitleScreen.storageStructure.lastXLSearchLaps == -1);
				GuideSteps.Choose(fx, "Powerups", () => TitleScreen.storageStructure.lastXLSearchPowerups == -1);

				// nobody hosts
				Assert.Equal("No Games Found", GuideSteps.SelectForMessage(fx, "Search for Tournaments"));
				GuideSteps.AnswerMessage(fx, Buttons.A);
				fx.WaitForMenu("Network - Search");

				// the peer's session is listed, but has ended by the time the game joins
				peer.Host(1, 2, Race.PowerupModes.Off);
				fx.Select("Search for Tournaments");
				Assert.True(fx.StepUntil(() => GamePeek.TitleScreenField<int>("networkGameSelection") == 30, 200), "no list of games");
				Assert.Equal("Peer Search Test", Network.availableNetworkSessionCollection[0].HostGamertag);
				// The session ends after it is listed but before A joins it, so the join fails.
				peer.Session.Dispose();
				fx.Press(Buttons.A);
				Assert.True(fx.StepUntil(Message.isActive, 100));
				Assert.Equal("Join Network Tournament", GuideSteps.MessageTitle);
				GuideSteps.AnswerMessage(fx, Buttons.A);
				fx.WaitForMenu("Network - Search");

				// a new session: found and joined
				peer.Host(1, 2, Race.PowerupModes.Off);
				fx.Select("Search for Tournaments");
				Assert.True(fx.StepUntil(() => GamePeek.TitleScreenField<int>("networkGameSelection") == 30, 200), "no list of games");
				fx.Press(Buttons.A);
				Assert.True(StepUntil(peer, () => InLobby() && peer.Session.AllGamers.Count == 2, 300), "the game did not join");
				Assert.Equal(1, Network.getNetworkGamerIndex(false));
				Assert.True(StepUntil(peer, () => peer.Last(0) != null, 10), "the game did not send its track choice");
				// A value written as sbyte -1 arrives as byte 255.
				Assert.Equal(unchecked((byte)-1), peer.Last(0)[1]);

				// the peer, as host, waits for everyone to be ready, then lets the game's pick win and sends track 2, reversed, with the grid
				fx.Press(Buttons.A);
				peer.Session.LocalGamers[0].IsReady = true;
				Assert.True(StepUntil(peer, () => peer.Session.IsEveryoneReady, 100), "the game did not get ready");
				// Track and grid go out before StartGame, so the game already holds them when the
				// session turns to Playing.
				peer.Send(SendDataOptions.ReliableInOrder, (byte)2, (byte)1);
				peer.Send(SendDataOptions.ReliableInOrder, (byte)3, (byte)1, (byte)2, (byte)1, (byte)0, (byte)2, (byte)3, (byte)4, (byte)5, (byte)6, (byte)7);
				peer.Session.StartGame();
				Assert.True(StepUntil(peer, () => Game1.gameState == Game1.GameState.InGame, 400), "the race did not start");
				Assert.Equal(1, Race.track);
				Assert.True(Race.reverseMode && !Race.mirrorMode);
				Assert.Equal(2, Race.CC);
				peer.SendRaceReady();
				Assert.True(StepUntil(peer, () => Race.raceStarted, 600), "the countdown did not end");

				// the peer leaves mid-race, its last lap still on the way: its car is marked disconnected and fades away
				peer.Send(SendDataOptions.Reliable, (byte)5, (byte)2, 10000000L);
				// Flushes the lap packet before the session is disposed, so it leaves the peer.
				peer.Update();
				peer.Dispose();
				// The peer hosted, so its car is car 0. The game's car, car 1, stays connected.
				Assert.True(fx.StepUntil(() => Race.cars[0].networkCarConnectedToNetwork > 0, 20), "the peer's car was not marked disconnected");
				Assert.Equal(0, Race.cars[1].networkCarConnectedToNetwork);
				// The departed gamer's tag is still known after it leaves.
				Assert.Equal("Peer Search Test", Network.getGamerTag(0, true));

				// the game, now alone, leaves from its pause: Start, then B and "Yes"
				fx.Press(Buttons.Start);
				Assert.True(Race.networkPaused);
				EndSession();
			}
			finally
			{
				Recover(peer);
			}
		}

		[Fact]
		public void AcceptedInvite_BringsTheGameIntoTheInvitingSessionsLobby()
		{
			Peer peer = new Peer("Peer Invite Test");
			try
			{
				fx.GoToMainMenu();
				Guide.SimulateTrialMode = false;
				peer.Host(1, 0, Race.PowerupModes.On);
				// The invite is accepted for pad One's gamer, without going through the network
				// menus.
				NetworkSession.RaiseInviteAccepted(Gamer.SignedInGamers[PlayerIndex.One], peer.Session);
				Assert.True(StepUntil(peer, () => InLobby() && peer.Session.AllGamers.Count == 2, 600), "the invite did not lead to the lobby");
				Assert.True(StepUntil(peer, () => peer.Last(0) != null && peer.Last(1) != null, 10), "the game did not send its choices");
				LeaveLobby(peer);
			}
			finally
			{
				Recover(peer);
			}
		}
	}
}
