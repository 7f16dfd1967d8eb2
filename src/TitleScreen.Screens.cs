using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix2
{
    public partial class TitleScreen : DrawableGameComponent
    {
        static readonly Color[] playerColours = new Color[] { Color.Red, Color.Blue, Color.Green, Color.Yellow };

        static readonly Vector2[] gamerPicturePositions = new Vector2[] { new Vector2(566, 82), new Vector2(138, 574),
                                                                                 new Vector2(1078, 82), new Vector2(650, 574) };

        static readonly Vector2[] guideIconPositions = new Vector2[] { new Vector2(497, 82), new Vector2(207, 574),
                                                                             new Vector2(1009, 82), new Vector2(719, 574) };

        static readonly int[] gamerTagLeft = new int[] { -1000317, -1000189,
                                                               -999805, -999677 };

        static readonly int[] gamerTagTop = new int[] { 81, 573, 81, 573 };

        public static int playerSelection = 0;
        static int networkGameSelection = 0, onlineScores = 0;

        const GamerPresenceMode titleScreenPresenceMode = (GamerPresenceMode)46;
        const GamerPresenceMode tournamentLobbyPresenceMode = (GamerPresenceMode)43;
        const GamerPresenceMode networkingPresenceMode = (GamerPresenceMode)41;

        static readonly Vector2[] splitscreenPositions = new Vector2[] { new Vector2(335, 521), new Vector2(395, 169),
                                                                               new Vector2(847, 521), new Vector2(907, 169) };

        static readonly int[] splitscreenTextLeft = new int[] { -1000405, -1000108,
                                                                     -999893, -999596 };

        static readonly int[] splitscreenTextTop = new int[] { 507, 155, 507, 155 };

        static readonly String[] splitscreenNames = new String[] { "Whole Screen", "Top", "Bottom", "Top Left", "Top Right", "Bottom Left", "Bottom Right" };

        static readonly int[] menuLeft = new int[] { 138, 394,
                                                          650, 906 };

        static readonly int[] menuTop = new int[] { -999939, -1000133,
                                                       -999939, -1000133 };

        static readonly int[] menuCentre = new int[] { -1000380, -1000124,
                                                       -999868, -999612 };

        static readonly int[] playerSelectStatisticsX = new int[] { -1000343, -1000087,
                                                                         -999831, -999575 };

        static readonly int[] playerSelectStatisticsY = new int[] { -1000191, -1000017,
                                                                       -1000191, -1000017 };

        static readonly Vector2[] playerSelectStarPosition = new Vector2[] { new Vector2(263, 245), new Vector2(519, 422),
                                                                                 new Vector2(765, 245), new Vector2(1031, 422) };

        static readonly Viewport[] avatarPlayerSelectViewports = new Viewport[] { new Viewport(137, 82, 238, 454), new Viewport(393, 263, 238, 454),
                                                                                     new Viewport(649, 82, 238, 454), new Viewport(905, 263, 238, 454) };

        static readonly Matrix avatarPlayerSelectProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 0.52422905f, 0.05f, 10f);

        static readonly Matrix avatarPlayerSelectWorld = Matrix.CreateFromYawPitchRoll(MathHelper.Pi, 0f, 0f) * Matrix.CreateTranslation(-0.09f, -0.095f, -0.75f);

        static void trophiesScreenSelectedWhenDisabled()
        {
            Message.setMessage("Trophy Cabinet","You must be signed in to keep track of trophies earned.","OK","",0,true,true,null,null);
        }

        static void statisticsScreenSelectedWhenDisabled()
        {
            Message.setMessage("Statistics", "You must be signed in to keep track of race statistics.", "OK", "", 0, true, true, null, null);
        }

        //Go to screens
        static void goToStatisticsScreen()
        {
            statisticsScreen = 1;
            trophiesAndStatisticsScreenGamerIndex = -1;
            for (int i = 0; i < storageStructure.gamerTags.Count; i++) { if (storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(0)) { trophiesAndStatisticsScreenGamerIndex = i; break; } }
        }

        static void goToControlsScreen()
        {
            controlsScreen = 1;
        }

        //Trial mode methods
        static bool checkTrialModeDoesNotPreventRaceStart() { return !Guide.IsTrialMode || (tournamentType != Tournament.TournamentType.QuickRace ? Tournament.track < 2 : storageStructure.lastQRTrack < 2); }
        static void cannotStartTrackDueToTrialRestrictions()
        {
            Message.setMessage("Trial Mode", "Only the first two tracks are available in trial mode. Purchase the game to continue racing!", "OK", "Purchase", 0, true, true, null, () => purchaseGame());
        }

        static bool checkTrialModeDoesNotPreventTournamentStart() { return !Guide.IsTrialMode || (tournamentType == Tournament.TournamentType.GrandPrix ? !storageStructure.lastGPTracksRandom : !storageStructure.lastTTTracksRandom); }
        static void cannotStartTournamentDueToTrialRestrictions()
        {
            Message.setMessage("Trial Mode", "You cannot race the tracks in a random order in trial mode because only the first two tracks are available. Please set the track order to fixed or purchase the game.", "OK", "Purchase", 0, true, true, null, () => purchaseGame());

        }

        //Go to player selection
        static void goToPlayerSelection()
        {
            if (!Tournament.hadFirstRace)
            {
                if (tournamentType == Tournament.TournamentType.GrandPrix)
                {
                    if (storageStructure.lastGPTracksRandom) { Tournament.setTracksInRandomOrder(); } else { Tournament.setTracksInOrder(); }
                }
                else if (tournamentType == Tournament.TournamentType.TimeTrial)
                {
                    if (storageStructure.lastTTTracksRandom) { Tournament.setTracksInRandomOrder(); } else { Tournament.setTracksInOrder(); }
                }
                if (tournamentType == Tournament.TournamentType.GrandPrix || tournamentType == Tournament.TournamentType.TimeTrial) { showTrackBackground(Tournament.trackOrder[0]); }
            }
            if (!Tournament.hadFirstRace || (tournamentType == Tournament.TournamentType.QuickRace && (gridPositions != Race.GridPositions.QualifiedPosition || Tournament.qualifyingLap))) { save(); }
            if (tournamentType == Tournament.TournamentType.TimeTrial) { Input.clearControllersInGame(true); }
            playerSelection = 1;
            startingOrContinuingTournament = false;
            for (int i = 0; i < playerChangeZoom.Length; ++i) { playerChangeZoom[i] = 60; playerChangePrevious[i] = i; playerReady[i] = 0; }
            Camera.activeCameras = 1;
            for (int i = 0; i < 4; ++i)
            {
                if (Input.playerControllers[i] != -1)
                {
                    Race.cars[i].avatar.activate(avatarPlayerSelectViewports[i], avatarPlayerSelectProjection, -1);
                    Race.cars[i].avatar.setPose(avatarStandingPose);
                }
                else { Race.cars[i].avatar.deactivate(); }
                Race.cars[i].avatar.world = avatarPlayerSelectWorld;
            }
            DrawCars.setCarTextureImages();
        }

        //Start the tournament
        static void startTournament()
        {
            if (tournamentType == Tournament.TournamentType.QuickRace && CPUCars == Race.CPUCars.None && Input.playerControllers[1] == -1 && gridPositions == Race.GridPositions.QualifiedPosition)
            {
                gridPositions = Race.GridPositions.Random;
                Message.setMessage("Quick Race", "You cannot have qualifying laps turned on when there is only one car in the race. Qualifying laps have been turned off.", "OK", "", -1, true, true, () => startTournament(), null);
                return;
            }
            int startingPlayers = (tournamentType == Tournament.TournamentType.TimeTrial) ? 1 : 8;
            if (tournamentType == Tournament.TournamentType.QuickRace && CPUCars == Race.CPUCars.None)
            {
                startingPlayers = 0;
                for (int i = 0; i < 4; ++i) { if (Input.playerControllers[i] != -1) { startingPlayers ++; } }
            }
            Tournament.resetTournament(tournamentType, track, CC, mirror, reverse, startingPlayers, laps, powerups, gridPositions, CPUCars);
        }

        //Back to title screen
        public static void returnToTitleScreen(bool backToPressStart, bool restartMusic, bool fromIntro, bool fadeMainMenuIn)
        {
            Camera.activeCameras = 1;
            playerSelection = 0; networkGameSelection = 0; inNetworkGame = 0; onlineScores = 0; animationLoopCounter = 0;
            Game1.gameState = Game1.GameState.TitleScreen;
            Tournament.hadFirstRace = false;
            Tournament.tournamentType = Tournament.TournamentType.NotSetYet;
            if (backToPressStart)
            {
                Input.clearControllersInGame(false);
                pressStartZoom = fromIntro ? -30 : 0;
                OnlineScores.disableSync();
            }
            else
            {
                pressStartZoom = 30;
                MenuEngine.resetMenu(fadeMainMenuIn);
                OnlineScores.enableSync();
            }
            showTrackBackground(System.DateTime.Now.Month - 1);
            if (restartMusic) { Audio.playSong(titleSong, true); }
            Audio.masterSoundEffectVolume = 0.5f;
            Audio.resetVolumes();
            Input.setPresence(titleScreenPresenceMode);
		    #if XBOX360
			GC.Collect();
		    #endif
        }

        //Start performing Xbox Live methods
        static void hostXBoxLiveTournament()
        {
            save();
            NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
            sessionProperties[0] = 1;
            sessionProperties[1] = laps;
            sessionProperties[2] = CC;
            sessionProperties[3] = (int)powerups;
            Input.clearControllersInGame(true);
            Network.hostGame(XBoxLiveTournamentType == 0 ? NetworkSessionType.PlayerMatch : NetworkSessionType.SystemLink, XBoxLiveTournamentPlayers, new List<SignedInGamer> { Input.signedInGamer(0) }, XBoxLiveTournamentPrivatePlayers,
                             sessionProperties, successfullyHostedXBoxLiveGame, failedToHostNetworkGame, (gamer,isLocal) => gamerJoinedNetworkGame(gamer,isLocal), (gamer,isLocal,previousGamerIndex) => gamerLeftNetworkGame(gamer,isLocal,previousGamerIndex), true, true, false, true);
            resetNetworkTrackVariables();
            Tournament.resetXBoxLiveTournament(sessionProperties[1].Value);
        }

        static void successfullyHostedXBoxLiveGame()
        {
            inNetworkGame = 1;
            Input.setPresence(tournamentLobbyPresenceMode);
        }

        static void successfullyJoinedGame()
        {
            networkGameSelection = 61 - networkGameSelection;
            inNetworkGame = 1;
            Input.setPresence(tournamentLobbyPresenceMode);
            networkTracks[Network.getNetworkGamerIndex(false)] = -1;
            networkOrientation[Network.getNetworkGamerIndex(false)] = -1;
            sendNetworkChosenTrack();
            sendNetworkChosenOrientation();
        }

        public static void successfullyJoinedGameViaInvite()
        {
            Tournament.resetXBoxLiveTournament(Network.networkSession.SessionProperties[1].Value);
            inNetworkGame = 1;
            Input.setPresence(tournamentLobbyPresenceMode);
            networkTracks[Network.getNetworkGamerIndex(false)] = -1;
            networkOrientation[Network.getNetworkGamerIndex(false)] = -1;
            sendNetworkChosenTrack();
            sendNetworkChosenOrientation();
        }

        static void searchForXBoxLiveTournaments()
        {
            save();
            NetworkSessionProperties searchProperties = new NetworkSessionProperties();
            searchProperties[0] = 1;
            searchProperties[1] = XBoxLiveTournamentLapsFilter;
            searchProperties[2] = XBoxLiveTournamentSpeedFilter;
            searchProperties[3] = XBoxLiveTournamentPowerupsFilter;
            Network.findGames(XBoxLiveTournamentType == 0 ? NetworkSessionType.PlayerMatch : NetworkSessionType.SystemLink, new List<SignedInGamer> { Input.signedInGamer(0) }, searchProperties, searchForXBoxLiveTournamentsSuccess, searchForXBoxLiveTournamentsFail);
            Input.setPresence(networkingPresenceMode);
        }

        static void searchForXBoxLiveTournamentsSuccess()
        {
            if (Network.availableNetworkSessionCollection.Count == 0)
            {
                Message.setMessage("No Games Found", "No games were found that match the search criteria.", "OK", "", 0, true, true, null, null);
                setTournamentTypeXBoxLive();
                MenuEngine.resetMenu("Network - Search", false);
                Input.setPresence(titleScreenPresenceMode);
            }
            else
            {
                networkGameSelection = 1;
                networkGameSelectionPage = 0;
                currentlySelectedNetworkGame = 0;
            }
        }

        static void searchForXBoxLiveTournamentsFail()
        {
            Message.setMessage("Search for Network Tournament", "There was an error searching for network tournaments. Please try the search again.", "OK", "", 0, true, true, null, null);
            Network.endNetworkSession();
            networkGameSelection = 0;
            MenuEngine.resetMenu("Network - Search", false);
            Input.setPresence(titleScreenPresenceMode);
        }

        static void failedToJoinNetworkGame()
        {
            Message.setMessage("Join Network Tournament", "There was an error joining the network tournament. Please try searching for games again.", "OK", "", 0, true, true, null, null);
            Network.endNetworkSession();
            networkGameSelection = 0;
            MenuEngine.resetMenu("Network - Search", false);
        }

        public static void failedToJoinNetworkGameViaInvite()
        {
            Message.setMessage("Join Network Tournament", "There was an error accepting the invitation to join the network tournament. The tournament may have ended or a race may have begun.", "OK", "", 0, true, true, null, null);
            Network.endNetworkSession();
            networkGameSelection = 0;
            MenuEngine.resetMenu(false);
        }

        static void failedToHostNetworkGame()
        {
            Message.setMessage("Host Network Tournament", "There was an error hosting the network tournament. Please try again.", "OK", "", 0, true, true, null, null);
            MenuEngine.resetMenu("Network - Host", false);
        }
        //End Xbox Live methods

        static readonly string[] positionsWithSuffixes = new string[] { "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th" };

        static readonly string[] CCStrings = new string[] { "50cc", "100cc", "150cc" };

        static readonly string[] tracksNamesWithNumberPrefixes = new string[] { "1 - " + TrackConstants.trackNames[0], "2 - " + TrackConstants.trackNames[1], "3 - " + TrackConstants.trackNames[2],
                                                                                "4 - " + TrackConstants.trackNames[3], "5 - " + TrackConstants.trackNames[4], "6 - " + TrackConstants.trackNames[5],
                                                                                "7 - " + TrackConstants.trackNames[6], "8 - " + TrackConstants.trackNames[7], "9 - " + TrackConstants.trackNames[8],
                                                                                "10 - " + TrackConstants.trackNames[9], "11 - " + TrackConstants.trackNames[10], "12 - " + TrackConstants.trackNames[11] };

        static readonly string[] orientations = new string[] { "Normal", "Mirror", "Reverse", "Reverse Mirror" };

        public static readonly Color[] carColours = new Color[] {Color.Red, Color.Blue, Color.Green, Color.Yellow, Color.Purple, Color.Orange, Color.Aqua, Color.White };

        static String[] trackNamesForOnlineScoresScreen = new String[TrackConstants.numberOfTracks]; static String[,] onlineScoresPageHeaders = new String[20,20];

        static int[] playerControllersBeforeChange = new int[4];
        public static int[] playerChangeZoom = new int[4];
        public static int[] playerChangePrevious = new int[4];
        public static int[] playerReady = new int[4];

        static int backgroundTrack = 0;
        static int logoMoveAway = 0;
        static int animationLoopCounter = 0;

        public static String[,] fractions = new String[9, 9];

        static String[,, ,] onlinescoresButtons = new String[2, 2, 2, 3];

        public static StorageStructure storageStructure = new StorageStructure(true);
        
        static bool checkIfTitleSafeIsRequired = false;

        static int inNetworkGame = 0;

        static readonly Color networkReadyColour = new Color(128, 255, 128);
        static readonly Color networkNotReadyColour = new Color(255, 128, 128);

        static String[,] networkSearchResultsPages = new String[10,10];

        static int trophiesScreen = 0, statisticsScreen = 0;

        static String[,] trophyTimeTrialTimes = new String[3, 4];

        static SoundEffect[] playerReadySoundEffects = new SoundEffect[4];

        static int[] networkTracks = new int[8];
        static int[] networkOrientation = new int[8];

        static String networkParametersText = "";

        static int playerSelectionStatsCounter = 0;

        static String[] percentages = new String[101];

        static int controlsScreen = 0;
        static bool askAboutTestDrive = false;

        //Network message handling methods
        static void receiveNetworkChosenTrack(PacketReader packetReader, int senderIndex)
        {
            if (senderIndex == -1) { return; }
            int receivedTrack = packetReader.ReadSByte();
            if (receivedTrack < -1 || receivedTrack >= tracksNamesWithNumberPrefixes.Length) { return; }
            networkTracks[senderIndex] = receivedTrack;
        }

        static void receiveNetworkChosenOrientation(PacketReader packetReader, int senderIndex)
        {
            if (senderIndex == -1) { return; }
            int receivedOrientation = packetReader.ReadSByte();
            if (receivedOrientation < -1 || receivedOrientation >= orientations.Length) { return; }
            networkOrientation[senderIndex] = receivedOrientation;
        }

        static void receiveNetworkChosenPlayer(PacketReader packetReader, int senderIndex)
        {
            if (senderIndex == -1) { return; }
            networkPlayerTrackSelect = packetReader.ReadByte();
            networkReadyCounter = 1000000000;
            Audio.playSoundEffect(menuOptionSelectSoundEffect);
        }

        static void receiveNetworkFinalChosenTrackAndOrientation(PacketReader packetReader, int senderIndex)
        {
            if (senderIndex == -1) { return; }
            byte finalTrack = packetReader.ReadByte();
            byte finalOrientation = packetReader.ReadByte();
            byte[] finalGridPositions = new byte[8];
            for (int i = 0; i < 8; ++i) { finalGridPositions[i] = packetReader.ReadByte(); }
            if (finalTrack >= tracksNamesWithNumberPrefixes.Length || finalOrientation >= orientations.Length) { return; }
            chosenNetworkTrack = finalTrack;
            showTrackBackground(chosenNetworkTrack);
            chosenNetworkOrientation = finalOrientation;
            for (int i = 0; i < 8; ++i) { Race.randomGridPositions[i] = finalGridPositions[i]; }
            networkReadyCounter = 2000000000;
            Audio.playSoundEffect(menuOptionSelectSoundEffect);
            Avatar[] avatars = new Avatar[8];
            for (int i = 0; i < 8; ++i) { avatars[i] = Race.cars[i].networkAvatar; }
            Network.assignAvatars(avatars);
        }

        static void sendNetworkChosenTrack()
        {
            Network.packetWriter.Write((Byte)0);
            Network.packetWriter.Write((SByte)networkTracks[Network.getNetworkGamerIndex(false)]);
            Network.sendData(SendDataOptions.ReliableInOrder);
        }

        static void sendNetworkChosenOrientation()
        {
            Network.packetWriter.Write((Byte)1);
            Network.packetWriter.Write((SByte)networkOrientation[Network.getNetworkGamerIndex(false)]);
            Network.sendData(SendDataOptions.ReliableInOrder);
        }
        //End network message handling methods

        //Player callback methods
        public static void gamerJoinedNetworkGame(Gamer gamer, bool isLocal)
        {
            sendNetworkChosenTrack();
            sendNetworkChosenOrientation();
        }

        public static void gamerLeftNetworkGame(Gamer gamer, bool isLocal, int previousGamerIndex)
        {
            if (previousGamerIndex != -1)
            {
                for (int i = previousGamerIndex + 1; i < 8; i++)
                {
                    networkTracks[i - 1] = networkTracks[i];
                    networkOrientation[i - 1] = networkOrientation[i];
                }
            }
        }
        //End player callback methods

        //Return from network session
        public static void returnToLobby(bool raceEnded)
        {
            networkReadyCounter = 0;
            networkPlayerTrackSelect = -1;
            chosenNetworkTrack = -1;
            chosenNetworkOrientation = -1;
            inNetworkGame = 1;
            Input.setPresence(tournamentLobbyPresenceMode);
            Game1.gameState = Game1.GameState.TitleScreen;
            if (raceEnded) { Tournament.hadFirstRace = true; }
            if (Network.networkSession.IsHost && Network.networkSession.SessionState == NetworkSessionState.Playing) { Network.networkSession.EndGame(); }
            Audio.playSong(titleSong, true);
            Audio.masterSoundEffectVolume = 0.5f;
            Audio.resetVolumes();
            if (networkTracks[Network.getNetworkGamerIndex(false)] != -1) { showTrackBackground(networkTracks[Network.getNetworkGamerIndex(false)]); }
        }

        static void endNetworkSession()
        {
            inNetworkGame = 61 - inNetworkGame;
        }

        static Rectangle getStarRectangle(int carIndex)
        {
            if (Input.playerControllers[carIndex] != -1 && Input.playerSignedIn(carIndex))
            {
                for (int i = 0; i < storageStructure.gamerTags.Count; i++) { if (storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(carIndex)) { return new Rectangle(storageStructure.stars[i] % 3 * 68, storageStructure.stars[i] / 3 * 68, 68, 68); } }
            }
            return new Rectangle(0, 0, 68, 68);
        }

        public static int getOnlineScoreboardIndex(int track, int CC, bool mirror, bool reverse)
        {
            return track * 12 + CC * 4 + (mirror ? 1 : 0) + (reverse ? 2 : 0);
        }

        static void resetOnlineScoresPage()
        {
            onlineScoresPage = 0;
            onlineScoresTotalPages = onlineScoresGlobal ? 1 : Math.Min(((OnlineScores.onlineScoresStructure.localHighScoreScores[getOnlineScoreboardIndex(onlineScoresTrack, onlineScoresCC, onlineScoresMirror, onlineScoresReverse)].Count - 1) / 20) + 1, 20);
        }

        //Starting QR/GP that has had qualifying method, resulting from end of race or qualifying
        public static void showBetweenRacesMenu(bool justHadQualifying)
        {
            Game1.gameState = Game1.GameState.TitleScreen;
            hadOneTournamentRace = true;
            playerSelection = 0;
            if (tournamentType == Tournament.TournamentType.GrandPrix) 
            {
                MenuEngine.resetMenu(justHadQualifying ? "Grand Prix Qualifying" : "Grand Prix Race", true);
            }
            else if (tournamentType == Tournament.TournamentType.QuickRace) 
            {
                MenuEngine.resetMenu(justHadQualifying ? "Quick Race Qualifying" : "Quick Race", true);
            }
            else if (tournamentType == Tournament.TournamentType.TimeTrial)
            {
                MenuEngine.resetMenu(Tournament.lostALifeThisRace ? "Retry Time Trial Race" : "Time Trial",true);
            }
            Audio.playSong(titleSong, true);
            Audio.masterSoundEffectVolume = 0.5f;
            Audio.resetVolumes();
		    #if XBOX360
			GC.Collect();
		    #endif
        }

        //Load/save storage (referenced by storage)
        static void setCarTextureImages(Gamer gamer)
        {
            DrawCars.setCarTextureImages();
        }

        static void setCarTextureImages(int oldPlayerIndex)
        {
            DrawCars.setCarTextureImages();
        }

        public static void loadStorage(object storageObject)
        {
            storageStructure = (StorageStructure)storageObject;
        }

        public static object saveStorage()
        {
            return storageStructure;
        }

        public static void showTrackBackground(int track)
        {
            Camera.activeCameras = 1;
            backgroundTrack = track;
            GameModelManager.deactivateAllModels();
            GameModelManager.activateModel(Race.gridModel,-1);
            GameModelManager.activateModel(TrackConstants.trackModels[backgroundTrack],-1);
            if (TrackConstants.trackHasAfterShadowsModel[track]) { GameModelManager.activateModel(TrackConstants.trackAfterShadowsModels[backgroundTrack],-1); }
            if (TrackConstants.trackHasSkyModel[track]) { GameModelManager.activateModel(TrackConstants.trackSkyModels[backgroundTrack],-1); }
            GameModelManager.diffuseLightingMultiplier = Intro.playingIntro ? 1f : 0.7f;
            GameModelManager.mirrorMode = false;
            TrackConstants.turnShadowsOnForTrack(backgroundTrack);
            waveTrackCamera();
        }

        public static void waveTrackCamera()
        {
            Vector3 trackCameraWaving = new Vector3(0, UsefulStuff.wave(375, (int)(Game1.globalAnimationLoopCounter % 750), 0.25f, 0f),0);
            Game1.cameras[0].setView(TrackConstants.trackOverheadCameraPositions[backgroundTrack] + trackCameraWaving, TrackConstants.trackOverheadCameraTargets[backgroundTrack] + trackCameraWaving);
        }
        //End show track background

        public static void save()
        {
            storage.save(storageFileIndex);
        }

        static void changeTitleSafeFromOptionsMenu(int horizontalCutOff,int verticalCutOff)
        {
            storageStructure.leftScreenOffset = horizontalCutOff;
            storageStructure.topScreenOffset = verticalCutOff;
            optionsChanged ++;
            MenuEngine.resetMenu("Options", false);
        }

        static void cancelTitleSafeFromOptionsMenu() { optionsChanged -= totalOptions; MenuEngine.resetMenu("Options", false); }

        static void changeTitleSafeFromTitleScreen(int horizontalCutOff,int verticalCutOff)
        {
            storageStructure.firstRun = false;
            storageStructure.leftScreenOffset = horizontalCutOff;
            storageStructure.topScreenOffset = verticalCutOff;
            save(); MenuEngine.resetMenu(false);
        }

        static void cancelTitleSafeFromTitleScreen()
        {
            storageStructure.firstRun = false;
            save();
            MenuEngine.resetMenu(false);
        }

        //Reset network track variables
        static void resetNetworkTrackVariables()
        {
            for (int i = 0; i < 8; ++i) { networkTracks[i] = -1; networkOrientation[i] = -1; }
            networkReadyCounter = 0;
            chosenNetworkTrack = -1; chosenNetworkOrientation = -1;
            networkPlayerTrackSelect = -1;
        }

        //Prepare for invite
        public static void prepareForNetworkInvite()
        {
            OnlineScores.disableSync();
            resetVariables();
            Intro.playingIntro = false;
		    Intro.engineSoundEffectInstance.Stop();
            for (int i = 0; i < Race.carsInThisRace; ++i)
            {
                Race.cars[i].carEngineSoundEffectInstance.Stop();
                Race.cars[i].carSkidSoundEffectInstance.Stop();
                Race.cars[i].forcefieldSoundEffectInstance.Stop();
                Race.cars[i].avatar.deactivate();
                Race.cars[i].networkAvatar.deactivate();
            }
            Camera.wideScreenProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16f / 9f, 0.05f, 100f);
            Intro.animationLoopCounter = 3035;
            MenuEngine.leaveMenuImmediately();
            Game1.gameState = Game1.GameState.TitleScreen;
            Powerups.reset(); Powerups.endRace();
            ParticleEngine3D.unpause();
            Avatar.unpause();
            Skid.reset();
            GhostCar.disableGhostCar();
            Race.paused = -1;
            Race.loseLifeScreen = 0;
            Race.loseLifeScreenFade = 0;
            showTrackBackground(System.DateTime.Now.Month - 1);
            if (!storage.Enabled) { storage.resetStorage(); }
            inNetworkGame = 0;
            tournamentType = Tournament.TournamentType.XBoxLive;
            Tournament.tournamentType = Tournament.TournamentType.NotSetYet;
            playerSelection = 0;
            networkGameSelection = 0; onlineScores = 0;
            pressStartZoom = 30; hadOneTournamentRace = false; trophiesScreen = 0; statisticsScreen = 0; resetNetworkTrackVariables();
            playerSelectionStatsCounter = 0;
            controlsScreen = 0;
            askAboutTestDrive = false;
            Audio.playSong(titleSong, true);
            Audio.masterSoundEffectVolume = 0.5f;
            Audio.resetVolumes();
            Input.setPresence(tournamentLobbyPresenceMode);
            Podium.podium.Enabled = false;
            Podium.podium.Visible = false;
            TitleSafe.deactivate();
            Message.deactivateMessageImmediately();
            #if XBOX360
            GC.Collect();
            #endif
        }
    }
}
