/*
 * Runs one race as an XNA drawable component: reset prepares the track models, cars, grid order,
 * intro strings and music, then sets the game state to InGame so Update and Draw start working.
 * Each Update handles network readiness and pausing first, then counts frameCounter through the
 * countdown to the start on frame 325 and, while racing, updates positions, collisions, engine
 * volumes, finish detection and music. Once allHumanCarsFinishedCounter reaches -1, finishRace
 * settles the results and Update steps raceResultsCounter through the results screen, or the
 * lose-life screen, before moving the tournament on. Nearly all state is static and shared with
 * Car, Tournament, TitleScreen and the network code, and Draw mostly reads the counters Update
 * advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// Each instance creates the eight Car components; all race state is static, so other classes
    /// read and set it through Race directly.
    /// </summary>
    public class Race : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Elapsed time of 166667 ticks is 16.6667 ms, one sixtieth of a second; finishRace hands
        /// it to updateCar to simulate unfinished cars frame by frame without real time passing.
        /// </summary>
        public static readonly GameTime gameTimeOneFrame = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(166667));

        /// <summary>
        /// Middle of the 1280x720 space the 2D pass draws in; the countdown images are centred
        /// here.
        /// </summary>
        private static readonly Vector2 centreScreen = new Vector2(640.0f, 360.0f);
        /// <summary>
        /// Half of the 586x203 source rectangle of one countdown image, used as the draw origin so
        /// the images scale about their own centre.
        /// </summary>
        private static readonly Vector2 centreCountdownImages = new Vector2(293.0f, 101.5f);
        /// <summary>
        /// One tint per countdown image: the first three are red-tinted and the last green-tinted.
        /// </summary>
        private static readonly Color[] countdownImagesColours = new Color[] { new Color(255, 128, 128), new Color(255, 128, 128), new Color(255, 128, 128), new Color(128, 255, 128) };
        /// <summary>
        /// One pause menu per controller slot, so the menu belongs to whichever player paused; the
        /// constructor builds all four.
        /// </summary>
        private static readonly string[] pausedMenus = new string[] { "Paused {g0}", "Paused {g1}", "Paused {g2}", "Paused {g3}" };
        /// <summary>
        /// Template cloned into each new gamer record by addGamerTagToStorage, indexed [CC, mirror
        /// + reverse]. 255 is above any finishing place, so updateTournamentWins treats it as no
        /// result yet and the first tournament finish always replaces it.
        /// </summary>
        private static readonly byte[,] blankGrandPrixTournamentPositionsArray = new byte[,] { { 255, 255, 255, 255 },
                                                                                              { 255, 255, 255, 255 },
                                                                                              { 255, 255, 255, 255 } };
        /// <summary>
        /// Zeroed [3,4] template of best Grand Prix points per CC and mirror/reverse mode; any
        /// positive points total beats it.
        /// </summary>
        private static readonly byte[,] blankGrandPrixTournamentPointsArray = new byte[3, 4];
        /// <summary>
        /// Best Time Trial totals template; long.MaxValue marks a combination never completed,
        /// which updateTournamentWins also uses to award a star on the first completion.
        /// </summary>
        private static readonly long[,] blankTimeTrialTournamentArray = new long[,] { { long.MaxValue, long.MaxValue, long.MaxValue, long.MaxValue },
                                                                                      { long.MaxValue, long.MaxValue, long.MaxValue, long.MaxValue },
                                                                                      { long.MaxValue, long.MaxValue, long.MaxValue, long.MaxValue } };
        /// <summary>
        /// Indexed by remaining lives, so index 0 is the game-over text; the lose-life screen shows
        /// the entry for lives + 1 first and then the entry for the new count.
        /// </summary>
        private static readonly string[] livesStrings = new string[] { "Game Over", "Lives: 1", "Lives: 2", "Lives: 3" };
        /// <summary>
        /// Labels for the per-place counts on the statistics panel, one for each of the eight
        /// possible race places.
        /// </summary>
        private static readonly string[] racePositionStatistics = new string[] { "1st: ", "2nd: ", "3rd: ", "4th: ", "5th: ", "6th: ", "7th: ", "8th: " };
        /// <summary>
        /// Pixel widths of those labels in font 0, so each count is drawn right after its label;
        /// they are measured when the type initializes, so Text.fonts must already be loaded when
        /// Race is first used.
        /// </summary>
        private static readonly int[] racePositionStatisticsWidths = new int[] { (int)Text.fonts[0].MeasureString(racePositionStatistics[0]).X, (int)Text.fonts[0].MeasureString(racePositionStatistics[1]).X, (int)Text.fonts[0].MeasureString(racePositionStatistics[2]).X, (int)Text.fonts[0].MeasureString(racePositionStatistics[3]).X, (int)Text.fonts[0].MeasureString(racePositionStatistics[4]).X, (int)Text.fonts[0].MeasureString(racePositionStatistics[5]).X, (int)Text.fonts[0].MeasureString(racePositionStatistics[6]).X, (int)Text.fonts[0].MeasureString(racePositionStatistics[7]).X };

        /// <summary>
        /// CPU difficulty for reset: None and SingleCar leave every car at quality 1.0, the others
        /// spread quality across car indices.
        /// </summary>
        public enum CPUCars
        {
            None,
            Embarrassing,
            Poor,
            Average,
            Good,
            Awesome,
            GrandPrix,
            SingleCar
        }

        /// <summary>
        /// Only On places boxes in addPowerupBoxesForCurrentTrack; reset forces Off for qualifying
        /// laps.
        /// </summary>
        public enum PowerupModes
        {
            Off,
            On,
            Insane
        }

        /// <summary>
        /// How reset chooses starting slots; RandomThenCycle shuffles on a tournament's first race
        /// and rotates afterwards, while QualifiedPosition, SingleCar and
        /// AlreadySetFromXBoxLiveLobby leave randomGridPositions as it is.
        /// </summary>
        public enum GridPositions
        {
            Random,
            QualifiedPosition,
            RandomThenCycle,
            SingleCar,
            AlreadySetFromXBoxLiveLobby
        }

        /// <summary>
        /// Kept so detectPausingAndUnpausing can check whether the window is active and exitGame
        /// can quit.
        /// </summary>
        private static Game game;
        /// <summary>
        /// Always eight cars; only the first carsInThisRace take part and reset marks the rest
        /// Inactive.
        /// </summary>
        public static Car[] cars = new Car[8];

        public static int track;
        public static int CC;
        public static int totalLaps;
        /// <summary>
        /// -1 after reset; once it holds another value in a network race, Update counts
        /// oneNetworkCarFinished up every frame.
        /// </summary>
        public static long winningRaceTime;
        public static bool mirrorMode;
        public static bool reverseMode;
        public static int carsInThisRace;
        public static int gridModel;
        /// <summary>
        /// Scratch copy of each car's rank from the previous frame, taken by calculateRacePositions
        /// before ranks are recomputed.
        /// </summary>
        private static int[] racePositions = new int[8];
        private static Vector3[,] collisionCorners = new Vector3[8, 4];  //Go around the corners anti-clockwise; i.e. front left corner, rear left corner, rear right corner and front right corner
        /// <summary>
        /// Per-car engine volumes built up by setCarSoundEffectVolumes every racing frame before
        /// the overall cap is applied.
        /// </summary>
        private static float[] volumes = new float[8];
        public static bool qualifyingLap;
        /// <summary>
        /// 0 while racing; incremented each frame once every human car is done. A negative value
        /// counts up towards -1, and the draw and volume code fade over the range -60 to 0;
        /// reaching -1 calls finishRace and switches Update and Draw to the after-race screens.
        /// </summary>
        public static int allHumanCarsFinishedCounter;
        /// <summary>
        /// Results screen clock running 0 to 390, held at 141, 360 and 390 until a button or the
        /// host moves it on, then set to 391 when the screen is left.
        /// </summary>
        public static int raceResultsCounter;
        /// <summary>
        /// Statistics panel slide: 0 hidden, 1 to 59 opening, held at 60 while open, 61 to 119
        /// closing, wrapped back to 0 at 120.
        /// </summary>
        public static int raceResultsStatisticsCounter;
        public static bool raceStarted;
        /// <summary>
        /// Frames since the countdown began; only advances once every car is ready. Lights sound at
        /// 150, 200 and 250 and the race starts at 325; Test Drive starts at 500 to skip all of it.
        /// </summary>
        public static int frameCounter;
        private static SoundEffect lightOnSound;
        private static SoundEffect lightOffSound;
        private static Texture2D countdownImages;
        public static bool trackRecordAttempt;
        public static PowerupModes powerups = PowerupModes.Off;

        private static Song endRaceBadSong;
        private static Song endRaceQualifyingSong;
        private static Song endRaceGoodSong;
        private static Song preRaceSong;
        private static Song lastLapSong;
        /// <summary>
        /// 0 until a local car starts its last lap, then a frame count; 1000000 marks the fast
        /// last-lap music as handled, and one-lap races start there.
        /// </summary>
        private static int firstHumanCarOnLastLap = 0;
        /// <summary>
        /// 0 until the first local car finishes, then counts frames; setCarSoundEffectVolumes uses
        /// it to change the engine volume cap.
        /// </summary>
        private static int firstHumanCarFinished = 0;
        /// <summary>
        /// Slot of the first local car to finish, -1 before that.
        /// </summary>
        public static int firstHumanCarIndex;
        /// <summary>
        /// Three race tracks, each with a faster version at the same index in lastLapRaceSongs,
        /// chosen by nextRaceMusic.
        /// </summary>
        private static Song[] raceSongs = new Song[3];
        private static Song[] lastLapRaceSongs = new Song[3];

        /// <summary>
        /// -1 outside Time Trial.
        /// </summary>
        private static long timeTrialTarget;
        private static string timeTrialTargetString;
        /// <summary>
        /// Intro and HUD strings built by reset; trackRecordTargetString is empty when there is no
        /// record to show, which hides that intro row.
        /// </summary>
        private static string trackRecordTargetString;
        public static string timeTrialTargetStringShort;
        public static string timeTrialTargetStringWithoutPrefix;

        private static string introTextLine1, introTextLine2;
        /// <summary>
        /// Starting slots from the last qualifying lap, stored by finishRace and used when the grid
        /// mode is QualifiedPosition.
        /// </summary>
        private static int[] qualifyingPositions = new int[8];
        /// <summary>
        /// Starting slot for each car index, shuffled, rotated, or left as set beforehand; slots at
        /// or beyond carsInThisRace keep their own index after randomizeGridPositions.
        /// </summary>
        public static int[] randomGridPositions = { 0, 1, 2, 3, 4, 5, 6, 7 };

        /// <summary>
        /// Shared buffer returned by timeToString; every call overwrites it, so a caller must draw
        /// or copy the text before the next call.
        /// </summary>
        private static StringBuilder timeStringBuilder = new StringBuilder(100);

        /// <summary>
        /// -1 while not paused, otherwise the controller index that paused; only offline races set
        /// it, network races use networkPaused.
        /// </summary>
        public static int paused = -1;
        public static Texture2D colourBar;
        /// <summary>
        /// -1 after reset; finishRace compares it with the stored ghost time to decide whether to
        /// record a new ghost car.
        /// </summary>
        public static long potentialGhostCarTime = -1;
        public static Vector2 gridMapPosition;

        /// <summary>
        /// Bottom-right quarter of the screen, blacked out when three cameras split the screen four
        /// ways.
        /// </summary>
        private static Vector2 thirdCameraBlackScreenPosition = new Vector2(640, 360);
        private static Rectangle thirdCameraBlackScreenRectangle = new Rectangle(0, 0, 640, 360);

        /// <summary>
        /// Lose-life screen frame: 0 off, started at 1 by advanceTournament, counts to 300 and
        /// holds; loseLifeScreenFade then runs 1 to 30 for the fade-out.
        /// </summary>
        public static int loseLifeScreen = 0;
        public static int loseLifeScreenFade = 0;
        private static Song loseLifeSong;

        /// <summary>
        /// Cars whose ready packet has arrived; offline races set it to carsInThisRace so nothing
        /// waits.
        /// </summary>
        private static int waitingForNetworkCars = 0;
        /// <summary>
        /// Network handshake timer starting at 360: the ready packet goes out when it reaches 300
        /// and the race gives up when it reaches 0, unless every car reports first and it is set to
        /// 0.
        /// </summary>
        private static int networkWait = 0;

        /// <summary>
        /// Frames counted since winningRaceTime was set in a network race.
        /// </summary>
        public static int oneNetworkCarFinished = 0;

        /// <summary>
        /// The slot of cars driven on this machine in a network race; every other slot is a
        /// NetworkPlayer.
        /// </summary>
        private static int humanCarIndexInNetworkRace;

        /// <summary>
        /// Per-local-player wins/races text built by finishRace for the statistics panel; empty for
        /// every other car.
        /// </summary>
        private static string[] totalRaceStatistics = new string[8];

        /// <summary>
        /// Star count each network car sent in its ready packet.
        /// </summary>
        public static int[] networkCarStars = new int[8];
        public static bool networkPaused;

        private static bool playedLastLapSong = false;

        /// <summary>
        /// Counts up every Update; pause resets it to 0 and unpause to -30, so pausing is refused
        /// for 30 frames after unpausing and Continue is refused for the first 20 frames of a
        /// pause.
        /// </summary>
        private static int pauseCounter = 0;

        /// <summary>
        /// Camera angle per controller slot for players who are not signed in, kept in memory
        /// between races.
        /// </summary>
        private static int[] nonSignedInPlayerCameraAngles = new int[4];

        /// <summary>
        /// Builds the parts every race reuses: eight Car components, the grid model, sounds, songs,
        /// textures, one pause menu per player and the network reader for packet id 7, raising
        /// loadProgress in steps as loading goes.
        /// </summary>
        public Race(Game game) : base(game)
        {
            Race.game = game;

            // Cars are created once here and reused by every race through resetCar.
            for (int c = 0; c < cars.Length; c++)
            {
                cars[c] = new Car(game, c);
                Game1.addComponent(game, cars[c]);
            }

            // loadProgress values only ever rise through the constructor, marking how far loading
            // has come.
            Game1.loadProgress = 0.8549f;
            gridModel = GameModelManager.addModel(game.Content.Load<Model>(@"models\grid"), GameModel.Lights.Off, GameModel.ShadowMode.AfterShadows);
            lightOnSound = game.Content.Load<SoundEffect>(@"audio\lighton");
            lightOffSound = game.Content.Load<SoundEffect>(@"audio\lightoff");
            countdownImages = game.Content.Load<Texture2D>(@"images\countdown");

            Game1.loadProgress = 0.8742f;
            endRaceBadSong = game.Content.Load<Song>(@"audio\endracebad");
            endRaceQualifyingSong = game.Content.Load<Song>(@"audio\endracequalifying");
            endRaceGoodSong = game.Content.Load<Song>(@"audio\endracegood");

            Game1.loadProgress = 0.8777f;
            preRaceSong = game.Content.Load<Song>(@"audio\prerace");
            lastLapSong = game.Content.Load<Song>(@"audio\lastlap");

            Game1.loadProgress = 0.8807f;
            // Loads race0 to race2 and their fast variants, so both song arrays line up by index.
            for (int c = 0; c < raceSongs.Length; c++)
            {
                raceSongs[c] = game.Content.Load<Song>(@"audio\race" + c);
                lastLapRaceSongs[c] = game.Content.Load<Song>(@"audio\race" + c + "fast");
            }

            Game1.loadProgress = 0.8894f;
            colourBar = game.Content.Load<Texture2D>(@"images\colourbar");
            loseLifeSong = game.Content.Load<Song>(@"audio\loselife");

            Game1.loadProgress = 0.8929f;
            // Each player's menu lets Continue call unpause, with allowDelayBeforeUnpause deciding
            // when it can be chosen; the other two items ask for confirmation first.
            for (int p = 0; p < 4; p++)
            {
                MenuEngine.addMenu(pausedMenus[p], 0.7f, p, "Continue", "");
                MenuEngine.addMenuItem(pausedMenus[p], "Continue", "Continue the current race.", "", unpause, unpauseWhenDisabled, allowDelayBeforeUnpause, false, false);
                MenuEngine.addMenuItem(pausedMenus[p], "Return to Main Menu", "Quit the race and tournament and return to the main menu.", "", confirmReturnToMainMenu, null, null, true, false);
                MenuEngine.addMenuItem(pausedMenus[p], "Exit Game", "Exit the game and return to the XBox 360 Dashboard.", "", confirmExitGame, null, null, true, false);
            }

            // One disconnect notice with a text per controller slot; detectPausingAndUnpausing
            // tells it which slot by setting ControllerDisconnect.playerIndex.
            Game1.addComponent(game, new ControllerDisconnect(game, new string[] { "{g0} Controller Disconnected!", "{g1} Controller Disconnected!", "{g2} Controller Disconnected!", "{g3} Controller Disconnected!" }, 1, -999999, 450, Color.Red));
            // Registers receviedRaceReadyNotification for packets with id 7, the same id Update
            // writes first when it sends this machine's ready data.
            Network.addReadDataDelegateFunction(7, receviedRaceReadyNotification, true, false);
            Game1.loadProgress = 0.8931f;
        }

        /// <summary>
        /// Per-frame driver with a fixed order: pause counter, early exits, network handshake,
        /// pause handling, countdown, then either the after-race screens or the racing steps.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Runs even outside InGame, so the unpause cooldown keeps counting.
            pauseCounter++;

            if (Game1.gameState == Game1.GameState.InGame && paused != -1)
            {
                Game1.globalAnimationLoopCounter--;  //Stop ground moving around and other stuff that is constantly changing in this frame
            }

            // While a message box is open nothing below runs, including the network timeout
            // countdown.
            if (Game1.gameState != Game1.GameState.InGame || Message.isActive())
            {
                base.Update(gameTime);
                return;
            }

            // Network handshake; only active in network races, because reset sets networkWait to 0
            // offline.
            if (networkWait > 0)
            {
                networkWait--;

                // 60 frames after reset this machine sends its tournament data. The write order
                // must match the reads in receviedRaceReadyNotification: points, eight
                // finishing-place counts, total time, fastest laps, recent-form count and entries,
                // then stars.
                if (networkWait == 300)
                {
                    Network.packetWriter.Write((byte)7);
                    Network.packetWriter.Write((short)Tournament.networkTournamentPoints);
                    for (int c = 0; c < 8; c++)
                    {
                        Network.packetWriter.Write((short)Tournament.networkTournamentFinishingPositions[c]);
                    }
                    Network.packetWriter.Write(Tournament.networkTournamentTotalTime);
                    Network.packetWriter.Write((short)Tournament.networkTournamentFastestLaps);
                    Network.packetWriter.Write((byte)Tournament.networkTournamentRecentForm.Count);
                    for (int c = 0; c < Tournament.networkTournamentRecentForm.Count; c++)
                    {
                        Network.packetWriter.Write((byte)Tournament.networkTournamentRecentForm[c]);
                    }
                    // Stars come from the stored record for the gamer on controller 0; a gamer
                    // with no stored record sends 0.
                    bool foundStorage = false;
                    for (int c = 0; c < TitleScreen.storageStructure.gamerTags.Count; c++)
                    {
                        if (TitleScreen.storageStructure.gamerTags[c] == Input.getGamerTagPlayerIndex(0))
                        {
                            Network.packetWriter.Write(TitleScreen.storageStructure.stars[c]);
                            foundStorage = true;
                            break;
                        }
                    }
                    if (foundStorage == false)
                    {
                        Network.packetWriter.Write((byte)0);
                    }
                    // Sent reliably because the race can't start on any machine until every car's
                    // packet has arrived.
                    Network.sendData(SendDataOptions.Reliable);
                }
                else if (networkWait == 0)
                {
                    // 300 frames after sending, still not every car has reported, so the race is
                    // abandoned and everyone returns to the lobby.
                    Message.setMessage("Time out", "Not all machines are responding - one or more may have left the network game. The game will now return to the lobby.", "OK", "", 0, true, true, null, null);
                    TitleScreen.returnToLobby(false);
                    base.Update(gameTime);
                    return;
                }
            }

            // While paused only pause detection runs, so the countdown, cars and results all stay
            // frozen.
            if (paused != -1)
            {
                detectPausingAndUnpausing();
                base.Update(gameTime);
                return;
            }

            // frameCounter stays put until every car is ready, holding the countdown behind the
            // waiting text.
            if (waitingForNetworkCars == carsInThisRace)
            {
                frameCounter++;
            }
            // Start of the race. The launch boost depends on how close the frame of maximum revs
            // came to 260: within 8 frames gives 1.75, within 16 gives 1.5, within 24 gives 1.25,
            // earlier gives wheelspin. Example: maxRevsFrame 250 gives boost 1.5; 200 is 60 early,
            // giving wheelspin 60; 100 clamps to 80. A value of -1, or more than 24 frames late,
            // gets neither.
            if (frameCounter == 325)
            {
                // Set once here; reset only sets it directly for Test Drive.
                raceStarted = true;
                for (int c = 0; c < carsInThisRace; c++)
                {
                    if (Math.Abs(260 - cars[c].maxRevsFrame) < 8)
                    {
                        cars[c].speedBoost = 1.75f;
                    }
                    else if (Math.Abs(260 - cars[c].maxRevsFrame) < 16)
                    {
                        cars[c].speedBoost = 1.5f;
                    }
                    else if (Math.Abs(260 - cars[c].maxRevsFrame) < 24)
                    {
                        cars[c].speedBoost = 1.25f;
                    }
                    else if (cars[c].maxRevsFrame != -1 && cars[c].maxRevsFrame < 260)
                    {
                        cars[c].startLineWheelspin = (int)MathHelper.Clamp(260 - cars[c].maxRevsFrame, 30f, 80f);
                    }
                }
                Audio.playSoundEffect(lightOffSound);

                // Race music starts as the lights go out; with a single lap it starts on the fast
                // version at once.
                if (TitleScreen.storageStructure.inRaceMusic)
                {
                    Audio.playSong(totalLaps == 1 ? lastLapRaceSongs[TitleScreen.storageStructure.nextRaceMusic] : raceSongs[TitleScreen.storageStructure.nextRaceMusic], true);
                }
            }
            else if (frameCounter > 100 && frameCounter <= 250 && frameCounter % 50 == 0)
            {
                // Light sound on frames 150, 200 and 250, the only multiples of 50 between 101 and
                // 250.
                Audio.playSoundEffect(lightOnSound);
            }

            // -1 means the race is over: run the lose-life screen or the results screen.
            if (allHumanCarsFinishedCounter == -1)
            {
                #region lose life screen
                // Lose-life screen counts to 300 and waits; the fade starts at 300 or when Start,
                // A, Back or B is pressed, and takes 30 frames together with the music.
                if (loseLifeScreen > 0)
                {
                    if (loseLifeScreen < 300)
                    {
                        loseLifeScreen++;
                    }
                    if ((loseLifeScreenFade > 0 && loseLifeScreenFade < 30) || loseLifeScreen == 300)
                    {
                        loseLifeScreenFade++;
                        UsefulStuff.fadeMediaPlayer(0, 30, loseLifeScreenFade, true);
                    }
                    if (loseLifeScreenFade == 0 && (Input.stateStart(true, 0) || Input.stateA(true, 0) || Input.stateBack(true, 0) || Input.stateB(true, 0)))
                    {
                        loseLifeScreenFade = 1;
                    }
                    // Fade done: restore the menu sound level, then go to the title screen when no
                    // lives remain, otherwise to the between-races menu.
                    if (loseLifeScreenFade == 30)
                    {
                        MediaPlayer.Stop();
                        Audio.masterSoundEffectVolume = 0.5f;
                        Audio.resetVolumes();
                        loseLifeScreen = 0;
                        loseLifeScreenFade = 0;
                        if (Tournament.timeTrialLives == 0)
                        {
                            TitleScreen.returnToTitleScreen(false, true, false, true);
                        }
                        else
                        {
                            TitleScreen.showBetweenRacesMenu(false);
                        }
                        base.Update(gameTime);
                        return;
                    }
                }
                #endregion
                
                // A network results screen can't carry on without the session, so the player is
                // sent back to the main menu.
                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive && Network.networkSessionActive() == false)
                {
                    Message.setMessage("Disconnected!", "You have been disconnected from the network session and will now be returned to the main menu.", "OK", "", 0, true, true, returnToMainMenu, null);
                    base.Update(gameTime);
                    return;
                }

                // Results timeline, stepping once per frame except at the holds 141, 360 and 390.
                if (raceResultsCounter <= 390)
                {
                    TitleScreen.waveTrackCamera();
                    if (raceResultsCounter != 141 && raceResultsCounter != 360 && raceResultsCounter != 390) raceResultsCounter++;
                    // Start or A skips ahead: before 141 jumps to 141, at 141 moves on, between
                    // 142 and 359 jumps to 360, and at 360 starts the fade-out.
                    if (Input.stateStart(true, 0) || Input.stateA(true, 0))
                    {
                        if (raceResultsCounter < 141)
                        {
                            raceResultsCounter = 141;
                        }
                        else if (raceResultsCounter == 141)
                        {
                            raceResultsCounter++;
                        }
                        else if (raceResultsCounter < 360)
                        {
                            raceResultsCounter = 360;
                        }
                        else if (raceResultsCounter == 360)
                        {
                            raceResultsCounter = 361;
                        }
                    }
                    // Music fades along with the screen between 361 and 389.
                    if (raceResultsCounter > 360 && raceResultsCounter < 390)
                    {
                        UsefulStuff.fadeMediaPlayer(360, 389, raceResultsCounter, true);
                    }
                    // End of the results. Network: the host, or anyone once the session is back in
                    // the lobby or gone, returns to the lobby when no message is open; a non-host
                    // whose session is still playing waits and may press B or Back to quit.
                    // Offline the tournament moves on at once.
                    if (raceResultsCounter == 390)
                    {
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        {
                            if ((Network.networkSession.IsHost == true || Network.networkSession.SessionState == NetworkSessionState.Lobby || Network.networkSessionActive() == false) && Message.isActive() == false)
                            {
                                TitleScreen.returnToLobby(true);
                                raceResultsCounter = 391;
                            }
                            else if (Network.networkSession.IsHost == false && Network.networkSession.SessionState == NetworkSessionState.Playing && (Input.stateB(true, 0) || Input.stateBack(true, 0)))
                            {
                                Message.setMessage("End Network Session", "Are you sure you want to end the network session?", "Yes", "No", 0, true, true, quitNetworkTournament, null);
                            }
                        }
                        else
                        {
                            advanceTournament();
                            raceResultsCounter = 391;
                        }
                    }
                    // B opens the statistics panel from 330 on; pressed mid-slide it reverses from
                    // the same point, e.g. at 30 it becomes 91, the matching frame of the closing
                    // slide.
                    if (raceResultsCounter >= 330 && Input.stateB(true, 0))
                    {
                        if (raceResultsStatisticsCounter == 0)
                        {
                            raceResultsStatisticsCounter = 1;
                        }
                        else
                        {
                            raceResultsStatisticsCounter = 121 - raceResultsStatisticsCounter;
                        }
                    }
                    // The panel slides every frame except when closed (0) or fully open (60).
                    if (raceResultsStatisticsCounter != 0 && raceResultsStatisticsCounter != 60)
                    {
                        raceResultsStatisticsCounter++;
                    }
                    if (raceResultsStatisticsCounter == 120)
                    {
                        raceResultsStatisticsCounter = 0;
                    }
                    // Points tally: every 4 frames from 244 to 356 the shown points rise by one; a
                    // tick plays while below the largest gain of any car and a select sound when
                    // it is reached. Example: largest gain 10 ticks on 244 to 276 and selects at
                    // 280; a largest gain of 0 plays nothing.
                    if (raceResultsCounter > 240 && raceResultsCounter < 360 && (raceResultsCounter - 240) % 4 == 0)
                    {
                        int mostTournamentPointsGained = 0;
                        for (int c = 0; c < carsInThisRace; c++)
                        {
                            if (Tournament.tournamentPoints[c] - Tournament.previousTournamentPoints[c] > mostTournamentPointsGained)
                            {
                                mostTournamentPointsGained = Tournament.tournamentPoints[c] - Tournament.previousTournamentPoints[c];
                            }
                        }
                        if ((raceResultsCounter - 240) / 4 == mostTournamentPointsGained)
                        {
                            Audio.playSoundEffect(TitleScreen.menuOptionSelectSoundEffect);
                        }
                        else if ((raceResultsCounter - 240) / 4 < mostTournamentPointsGained)
                        {
                            Audio.playSoundEffect(TitleScreen.menuOptionChangeSoundEffect);
                        }
                    }
                }
            }
            else
            {
                // Once the last-lap jingle has had at least 220 frames and has stopped, switch to
                // the looping fast version; setting the counter to 1000000 stops it happening
                // twice.
                if (TitleScreen.storageStructure.inRaceMusic && firstHumanCarOnLastLap > 220 && firstHumanCarOnLastLap < 1000000 && MediaPlayer.GameHasControl && MediaPlayer.State == MediaState.Stopped)
                {
                    Audio.playSong(lastLapRaceSongs[TitleScreen.storageStructure.nextRaceMusic], true);
                    firstHumanCarOnLastLap = 1000000;
                }

                // Positions come first, so collisions, volumes and the finish check below use this
                // frame's ranks.
                calculateRacePositions();

                // Qualifying cars share the track but never touch.
                if (qualifyingLap == false)
                {
                    calculateCarCollisions();
                }

                setCarSoundEffectVolumes(1.0f);

                // May call finishRace, after which the next frame takes the after-race branch.
                detectIfAllHumanCarsFinished();
                
                playLastLapOrRaceFinishedMusic();

                detectPausingAndUnpausing();

                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                {
                    // Counts frames from the moment a winning time exists in a network race.
                    if (winningRaceTime != -1)
                    {
                        oneNetworkCarFinished++;
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws only in the 2D pass of InGame: the race overlays while racing, the lose-life
        /// screen or the results afterwards, then the start fade-in and the network waiting text on
        /// top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState != Game1.GameState.InGame || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            if (allHumanCarsFinishedCounter != -1)  //Race in progress
            {
                // With three cameras the fourth quarter is blacked out and shows the logo under a
                // black layer at 0.75 opacity, plus a 0.25 transition while the finish counter is
                // negative.
                if (Camera.activeCameras == 3)
                {
                    Game1.spriteBatch.Draw(Game1.whiteScreen,
                                           Race.thirdCameraBlackScreenPosition,
                                           Race.thirdCameraBlackScreenRectangle,
                                           Color.Black);  //black bars
                    Intro.drawLogo(new Vector2(320 - TitleScreen.storageStructure.leftScreenOffset / 2, 180 - TitleScreen.storageStructure.topScreenOffset / 2), 0.45f, 0);
                    Game1.spriteBatch.Draw(Game1.whiteScreen,
                                           Race.thirdCameraBlackScreenPosition,
                                           Race.thirdCameraBlackScreenRectangle,
                                           Color.Black * (allHumanCarsFinishedCounter < 0 ? UsefulStuff.transition(-60, 0, allHumanCarsFinishedCounter, false, false, 0.25f) + 0.75f : 0.75f));  //black bars
                }

                // Countdown images and intro text only exist during the first 360 frames.
                if (frameCounter < 360)
                {
                    for (int c = 0; c < 4; c++)  //Draw countdown images
                    {
                        float interpValue, colourMultiplier;
                        // Image clock that holds at 250 for frames 251 to 275 and then runs 25
                        // behind, e.g. frame 300 reads 275; this keeps the last red image up
                        // longer and makes the green one reach full size on frame 325, the start.
                        int frameCounterPause = frameCounter > 250 && frameCounter <= 275 ? 250 : frameCounter > 275 ? frameCounter - 25 : frameCounter;
                        // Image c owns a 50-frame window starting at (c + 2) * 50. Red images grow
                        // over its last 30 frames, ending at 150, 200 and 250, the frames their
                        // light sounds play; from 70 frames in they grow further and fade out over
                        // 15 frames. The green image grows over the last 15 frames and fades from
                        // 50 frames in over 35.
                        if (frameCounterPause - 50 * (c + 2) <= (c == 3 ? 50 : 70))
                        {
                            interpValue = UsefulStuff.transition((c + 2) * 50 + (c == 3 ? 35 : 20), (c + 2) * 50 + 50, frameCounterPause, true, true, 1.0f);
                            colourMultiplier = interpValue;
                        }
                        else
                        {
                            interpValue = UsefulStuff.transition((c + 2) * 50 + (c == 3 ? 50 : 70), (c + 2) * 50 + (c == 5 ? 65 : 85), frameCounterPause, true, true, 1.0f) + 1.0f;
                            colourMultiplier = 2.0f - interpValue;
                        }
                        // Images that have fully faded are skipped.
                        if (colourMultiplier > 0)
                        {
                            // The texture stacks the four 586x203 images vertically, so image c
                            // starts at y = c * 203.
                            Game1.spriteBatch.Draw(countdownImages,
                                                   centreScreen,
                                                   new Rectangle(0, c * 203, 586, 203),
                                                   countdownImagesColours[c] * colourMultiplier,
                                                   0,
                                                   centreCountdownImages,
                                                   interpValue,
                                                   SpriteEffects.None,
                                                   0);
                        }
                    }

                    // Intro rows fly in and out one after another, 6 frames apart, starting 80
                    // frames into the countdown; between targets 62 and 178 a row sits at full
                    // size.
                    for (int c = 0; c < 4; c++)  //Draw trackname, options used and target times
                    {
                        int frameCounterTarget = frameCounter - c * 6 - 80;
                        float timePercent;
                        if (frameCounterTarget < 62)
                        {
                            timePercent = UsefulStuff.doubleTransition(20, 80, frameCounterTarget, true, 1.25f, 0f, 1.25f);
                        }
                        else if (frameCounterTarget < 178)
                        {
                            timePercent = 1.0f;
                        }
                        else
                        {
                            timePercent = UsefulStuff.doubleTransition(160, 220, frameCounterTarget, true, 1.25f, 0f, 1.25f);
                        }
                        // Text becomes fully opaque once the size factor is half way.
                        float opac = MathHelper.Clamp(timePercent * 2f, 0.0f, 1.0f);
                        if (c == 0)
                        {
                            Text.drawText(introTextLine1, 1, -999999, 72, Color.CornflowerBlue * opac, Color.Black * opac, timePercent);
                        }
                        else if (c == 1)
                        {
                            Text.drawText(introTextLine2, 1, -999999, 107, Color.White * opac, Color.Black * opac, timePercent);
                        }
                        else if (c == 2 && Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                        {
                            Text.drawText(timeTrialTargetString, 1, -999999, 565, Color.White * opac, Color.Black * opac, timePercent);
                        }
                        else if (c == 3 && trackRecordTargetString != "")
                        {
                            Text.drawText(trackRecordTargetString, 1, -999999, 600, Color.White * opac, Color.Black * opac, timePercent);
                        }
                    }
                }

                // Network voice list: one 36-pixel row per car, stacked up from the bottom-right
                // corner inset by the stored screen offsets and right-aligned by measuring each
                // gamer tag; talkers show a full speaker and their tag, silent players a
                // half-faded speaker.
                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive && frameCounter > 100 && TitleScreen.storageStructure.showNetworkVoices)
                {
                    float opac = UsefulStuff.transition(100, 160, frameCounter, false, false, 1);
                    for (int c = 0; c < carsInThisRace; c++)
                    {
                        int gamerTagX = 1280 - TitleScreen.storageStructure.leftScreenOffset - 44;
                        int gamerTagY = 720 - TitleScreen.storageStructure.topScreenOffset - (carsInThisRace - c) * 36;
                        if (cars[c].networkCarConnectedToNetwork == 0)
                        {
                            if (Network.isChatting(c, true))
                            {
                                string gamerTag = Network.getGamerTag(c, true);
                                gamerTagX -= (int)Text.fonts[0].MeasureString(gamerTag).X;
                                Game1.spriteBatch.Draw(TitleScreen.speakerImage,
                                                       new Vector2(gamerTagX, gamerTagY),
                                                       Car.startRaceTextColours[c] * opac);
                                Text.drawText(gamerTag, 0, gamerTagX + 32, gamerTagY - 4, Car.startRaceTextColours[c] * opac, Color.Black * opac);
                            }
                            else
                            {
                                Game1.spriteBatch.Draw(TitleScreen.speakerImage,
                                                       new Vector2(gamerTagX, gamerTagY),
                                                       Car.startRaceTextColours[c] * 0.5f * opac);
                            }
                        }
                        else if (cars[c].networkCarConnectedToNetwork < 180)  //Player disconnect - show a message for 3 seconds
                        {
                            // A disconnected player's tag and notice fade out while
                            // networkCarConnectedToNetwork runs from 1 to 179; after that the row
                            // is left empty.
                            float disconnectedOpac = opac * UsefulStuff.doubleTransition(0, 180, cars[c].networkCarConnectedToNetwork, false, 3f, 0f, 1f);
                            string gamerTag = Network.getGamerTag(c, true);
                            // Moved left by both widths so the tag and the notice together end at
                            // the right-hand edge.
                            gamerTagX -= (int)Text.fonts[0].MeasureString(gamerTag).X + (int)Text.fonts[0].MeasureString(" Disconnected!").X;
                            Text.drawText(gamerTag, 0, gamerTagX + 32, gamerTagY - 4, Car.startRaceTextColours[c] * disconnectedOpac, Color.Black * disconnectedOpac);
                            gamerTagX += (int)Text.fonts[0].MeasureString(gamerTag).X;
                            Text.drawText(" Disconnected!", 0, gamerTagX + 32, gamerTagY - 4, Car.startRaceTextColours[c] * disconnectedOpac, Color.Black * disconnectedOpac);
                        }
                    }
                }

                // A network pause is only an overlay; the race keeps running under it.
                if (networkPaused)
                {
                    // Darkens the screen behind the overlay; the first line changes once the
                    // session has ended, since the race can then no longer continue.
                    UsefulStuff.blackBackground(0.7f);
                    Text.drawText((Network.networkSessionActive() ? "{a} Continue Race" : "Disconnected from network race!"), 0, -999999, -999999 - 106);
                    Text.drawText("{b} Quit Network Tournament", 0, -999999, -999999 - 71);
                }
            }
            else if (loseLifeScreen > 0)
            {
                int currentLoseLifeScreen = loseLifeScreen;  //Take a copy here so the value can be restored after drawing
                // A fade started before frame 225 is drawn as frame 225, so the fading text shows
                // the new lives count rather than the old one.
                if (loseLifeScreenFade > 0 && currentLoseLifeScreen < 225)
                {
                    loseLifeScreen = 225;
                }
                // First half shows the lives held before the loss, second half the lives left now.
                if (loseLifeScreen < 150)
                {
                    float opacity = UsefulStuff.doubleTransition(0, 150, loseLifeScreen, false, 3f, 0f, 1f);
                    int yOffset = (int)(loseLifeScreen <= 75 ? UsefulStuff.transition(30, 0, loseLifeScreen, false, true, 150) : UsefulStuff.transition(120, 150, loseLifeScreen, true, false, -150));
                    Text.drawText(livesStrings[Tournament.timeTrialLives + 1], 2, -999999, -999999 + yOffset, Color.White * opacity, Color.Black * opacity);
                }
                else
                {
                    float opacity = UsefulStuff.doubleTransition(150, 300, loseLifeScreen, true, 3f, 0f, 1f);
                    int yOffset = (int)(loseLifeScreen <= 225 ? UsefulStuff.transition(180, 150, loseLifeScreen, false, true, 150) : UsefulStuff.transition(270, 300, loseLifeScreen, true, false, -150));
                    Text.drawText(livesStrings[Tournament.timeTrialLives], 2, -999999, -999999 + yOffset, Color.White * opacity, Color.Black * opacity);
                }
                loseLifeScreen = currentLoseLifeScreen;
                // Fade in from black over the first 30 frames; the fade-out below follows
                // loseLifeScreenFade instead.
                if (loseLifeScreen < 30)
                {
                    UsefulStuff.fadeScreen(0, 30, loseLifeScreen, false);
                }
                if (loseLifeScreenFade > 0)
                {
                    UsefulStuff.fadeScreen(0, 30, loseLifeScreenFade, true);
                }
            }
            else if (raceResultsCounter <= 390)
            {
                // Results layout: rows 50 pixels apart slide in in race order, move to previous
                // tournament order between 141 and 201, then to new tournament order between 300
                // and 360.
                float startTransition = UsefulStuff.transition(141, 201, raceResultsCounter, false, false, 1);
                float endTransition = UsefulStuff.transition(300, 360, raceResultsCounter, false, false, 1);
                int xStart = 168;
                int xStart2 = 217;
                int xGap = 273;
                int xOffset = 750;
                int xOffset2 = 950;
                // Centres the rows around y 302: 8 cars start at 102, 4 cars at 202.
                int yOffset = 302 - (carsInThisRace * 25);

                // Points counted so far by the tally: 0 up to frame 243, then one more every 4
                // frames.
                int pointsGained = Math.Max((raceResultsCounter - 240) / 4, 0);

                // Everything fades out between 360 and 390.
                float yTransition = UsefulStuff.transition(390, 360, raceResultsCounter, false, false, 1);
                Color textColour = Color.White * yTransition;
                Color textOutlineColour = Color.Black * yTransition;
                Color textColour2 = Color.CornflowerBlue * yTransition;

                // Opening the statistics panel slides the name and points columns right by up to
                // 1100 and the ball and picture columns left by up to 113; closing runs the same
                // curve back.
                int scorebarX = raceResultsStatisticsCounter < 60 ? (int)UsefulStuff.transition(0, 60, raceResultsStatisticsCounter, true, true, 1100) : (int)UsefulStuff.transition(120, 60, raceResultsStatisticsCounter, true, true, 1100);
                int scorebarX2 = raceResultsStatisticsCounter < 60 ? (int)UsefulStuff.transition(0, 60, raceResultsStatisticsCounter, true, true, -113) : (int)UsefulStuff.transition(120, 60, raceResultsStatisticsCounter, true, true, -113);

                if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                {
                    Text.drawText(qualifyingLap ? "Grand Prix Qualifying Results" : "Grand Prix Race Results", 1, -999999, 56, textColour, textOutlineColour);
                }
                else if (Tournament.tournamentType == Tournament.TournamentType.QuickRace)
                {
                    Text.drawText(qualifyingLap ? "Quick Race Qualifying Results" : "Quick Race Results", 1, -999999, 56, textColour, textOutlineColour);
                }
                else if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                {
                    Text.drawText("Network Race Results", 1, -999999, 56, textColour, textOutlineColour);
                }

                float percent = Math.Min(UsefulStuff.transition(0, 30, raceResultsCounter, false, false, 0.75f), yTransition);  //This reaches its target faster so that there isn't a black background in the way for an ugly amount of time
                for (int c = 0; c < carsInThisRace; c++)  //Draw scorebars
                {
                    // Row y is the race-place slot, plus a slide-in from -500 delayed 3 frames per
                    // place, plus the moves to the previous and new tournament slots.
                    int y = yOffset + cars[c].racePosition * 50 + 8 + (int)UsefulStuff.transition(80, 20, raceResultsCounter - cars[c].racePosition * 3, true, true, -500) + (int)UsefulStuff.transition(141, 201, raceResultsCounter, true, true, Tournament.previousTournamentPositions[c] * 50 - cars[c].racePosition * 50) + (int)UsefulStuff.transition(300, 360, raceResultsCounter, true, true, Tournament.tournamentPositions[c] * 50 - Tournament.previousTournamentPositions[c] * 50);
                    Game1.spriteBatch.Draw(colourBar,
                                           new Vector2(0, y),
                                           null,
                                           TitleScreen.carColours[c] * percent);
                }

                for (int c = 0; c < carsInThisRace; c++)  //Text is drawn last so that it isn't hidden behind the scorebars
                {
                    // scrollingOffset2 moves the right-hand text 113 pixels during the final
                    // reorder; each column's own slide-in starts 3 frames later per race place.
                    int scrollingOffset2 = (int)UsefulStuff.transition(300, 360, raceResultsCounter, true, true, 113);
                    int scrollingOffset = (int)UsefulStuff.transition(60, 0, raceResultsCounter - cars[c].racePosition * 3, true, true, -500) + scrollingOffset2;
                    int i1 = (int)UsefulStuff.transition(60, 0, raceResultsCounter - cars[c].racePosition * 3, true, true, -500);
                    int i2 = (int)UsefulStuff.transition(80, 20, raceResultsCounter - cars[c].racePosition * 3, true, true, -500);
                    int i3 = (int)UsefulStuff.transition(141, 201, raceResultsCounter, true, true, Tournament.previousTournamentPositions[c] * 50 - cars[c].racePosition * 50);
                    int i4 = (int)UsefulStuff.transition(300, 360, raceResultsCounter, true, true, Tournament.tournamentPositions[c] * 50 - Tournament.previousTournamentPositions[c] * 50);

                    //Draw colour ball
                    Game1.spriteBatch.Draw(Car.positionImages, new Vector2(scrollingOffset + xStart + scorebarX2, yOffset + cars[c].racePosition * 50 + i1 + 32),
                                           new Rectangle(0, cars[c].racePosition * 203, 416, 203),
                                           Car.racePositionColours[cars[c].racePosition] * yTransition,
                                           0,
                                           Car.racePositionCentre,
                                           0.2f,
                                           SpriteEffects.None,
                                           0);

                    // Picture and name slide in 20 frames after the coloured ball.
                    scrollingOffset = (int)UsefulStuff.transition(80, 20, raceResultsCounter - cars[c].racePosition * 3, true, true, -500) + scrollingOffset2;

                    //Draw Gamer Picture
                    Texture2D gamerPicture;
                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                    {
                        gamerPicture = Network.getGamerPicture(c, true);
                    }
                    else
                    {
                        // Local players on a connected controller show their gamer picture,
                        // everyone else the CPU chip image.
                        gamerPicture = (c < 4 && Input.playerControllers[c] != -1) ? Input.getGamerPicturePlayerIndex(c) : DrawCars.CPUChipImage;
                    }
                    Game1.spriteBatch.Draw(gamerPicture, new Vector2(scrollingOffset + xStart2 + scorebarX2, cars[c].racePosition * 50 + i2 + i3 + i4 + yOffset + 9),
                                           null, 
                                           textColour,
                                           0,
                                           Vector2.Zero,
                                           0.75f,
                                           SpriteEffects.None,
                                           0);

                    string gamerTag = Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? Network.getGamerTag(c, true) : (c < 4 && Input.playerControllers[c] != -1) ? Input.getGamerTagPlayerIndex(c) : TitleScreen.storageStructure.CPUCarNames[c];
                    // Names wider than the column (457 pixels in font 1) drop to font 0 and move
                    // down 12 pixels.
                    byte driverNameFontIndex = (byte)(Text.fonts[1].MeasureString(gamerTag).X > (xOffset - xGap - 20) ? 0 : 1);

                    //Draw driver name
                    if (raceResultsStatisticsCounter != 60)
                    {
                        // Name colour blends from the race-place colour to the previous
                        // tournament-place colour and then to the new one as startTransition and
                        // endTransition each run to 1.
                        Text.drawText(gamerTag, driverNameFontIndex, scrollingOffset + xGap + scorebarX, cars[c].racePosition * 50 + i2 + i3 + i4 + yOffset + (driverNameFontIndex == 0 ? 12 : 0), new Color((byte)(Car.racePositionColours[cars[c].racePosition].R * (1f - startTransition) + Car.racePositionColours[Tournament.previousTournamentPositions[c]].R * startTransition * (1f - endTransition) + Car.racePositionColours[Tournament.tournamentPositions[c]].R * endTransition),
                                                                               (byte)(Car.racePositionColours[cars[c].racePosition].G * (1f - startTransition) + Car.racePositionColours[Tournament.previousTournamentPositions[c]].G * startTransition * (1f - endTransition) + Car.racePositionColours[Tournament.tournamentPositions[c]].G * endTransition),
                                                                               (byte)(Car.racePositionColours[cars[c].racePosition].B * (1f - startTransition) + Car.racePositionColours[Tournament.previousTournamentPositions[c]].B * startTransition * (1f - endTransition) + Car.racePositionColours[Tournament.tournamentPositions[c]].B * endTransition)) * yTransition, textOutlineColour);
                    }
                    
                    // The fastest-lap car is repeated under the fastest-lap time line on its own
                    // colour bar; qualifying has no fastest lap.
                    if (qualifyingLap == false && c == Tournament.fastestLapCarIndex)
                    {
                        Game1.spriteBatch.Draw(colourBar,
                                               new Vector2(0, 541),
                                               null,
                                               TitleScreen.carColours[c] * percent);
                        Text.drawText(gamerTag, 1, -999999, 533, textColour, textOutlineColour);
                    }

                    // Time and points columns use later slide-ins and move 500 pixels between 141
                    // and 171, staggered by race place, before the reorder.
                    i3 = (int)UsefulStuff.transition(141, 171, raceResultsCounter - cars[c].racePosition * 3, true, true, -500);
                    i1 = (int)UsefulStuff.transition(100, 40, raceResultsCounter - cars[c].racePosition * 3, true, true, -500);
                    i2 = (int)UsefulStuff.transition(100, 40, raceResultsCounter - cars[c].racePosition * 3, true, true, -500);

                    //Draw finishing time (or gap)
                    if (raceResultsStatisticsCounter != 60)
                    {
                        // The shared builder from timeToString is drawn straight away, before the
                        // next call overwrites it.
                        Text.drawText(timeToString("", cars[c].time, -1), 1, i1 + xOffset, cars[c].racePosition * 50 + i2 + i3 + yOffset, Car.racePositionColours[cars[c].racePosition] * yTransition, textOutlineColour);
                    }

                    i1 = (int)UsefulStuff.transition(120, 60, raceResultsCounter - cars[c].racePosition * 3, true, true, -500);
                    i2 = (int)UsefulStuff.transition(120, 60, raceResultsCounter - cars[c].racePosition * 3, true, true, -500);

                    //Draw points gained
                    if (raceResultsStatisticsCounter != 60)
                    {
                        // Points for this race come from the table row for carsInThisRace cars,
                        // where row 0 is two cars; the fastest-lap car uses column 2 of
                        // pointsStrings.
                        Text.drawText(qualifyingLap ? Tournament.pointsStrings[Tournament.pointsForQualifyingPositions[carsInThisRace - 2][cars[c].racePosition], 0] : Tournament.pointsStrings[Tournament.pointsForFinishingPositions[carsInThisRace - 2][cars[c].racePosition], c == Tournament.fastestLapCarIndex ? 2 : 0], 1, i1 + xOffset2, cars[c].racePosition * 50 + i2 + i3 + yOffset, Car.racePositionColours[cars[c].racePosition] * yTransition, textOutlineColour);
                    }

                    int i5 = (int)UsefulStuff.transition(201, 171, raceResultsCounter - Tournament.previousTournamentPositions[c] * 3, true, true, -500);
                    // Tournament total as shown: previous points plus the points tallied so far,
                    // capped at this race's award (2 extra for fastest lap). Example: 12 before
                    // and 6 earned; at frame 260 the tally is 5, showing 17, and from 264 on it
                    // shows 18.
                    int tournamentPointsTotal = Tournament.previousTournamentPoints[c] + (qualifyingLap ? Math.Min(pointsGained, Tournament.pointsForQualifyingPositions[carsInThisRace - 2][cars[c].racePosition]) : Math.Min(pointsGained, Tournament.pointsForFinishingPositions[carsInThisRace - 2][cars[c].racePosition] + (Tournament.fastestLapCarIndex == c ? 2 : 0)));
                    // Totals beyond the pointsStrings table are built on the fly.
                    string tournamentPointsTotalString = tournamentPointsTotal < Tournament.pointsStrings.GetLength(0) ? Tournament.pointsStrings[tournamentPointsTotal, 0] : tournamentPointsTotal + " Pts";

                    //Draw old position number
                    if (raceResultsStatisticsCounter != 60)
                    {
                        Text.drawText(tournamentPointsTotalString, 1, xOffset + scrollingOffset2 + scorebarX, Tournament.previousTournamentPositions[c] * 50 + i5 + i4 + yOffset, new Color((byte)(Car.racePositionColours[Tournament.previousTournamentPositions[c]].R * (1f - endTransition) + Car.racePositionColours[Tournament.tournamentPositions[c]].R * endTransition),
                                                                                   (byte)(Car.racePositionColours[Tournament.previousTournamentPositions[c]].G * (1f - endTransition) + Car.racePositionColours[Tournament.tournamentPositions[c]].G * endTransition),
                                                                                   (byte)(Car.racePositionColours[Tournament.previousTournamentPositions[c]].B * (1f - endTransition) + Car.racePositionColours[Tournament.tournamentPositions[c]].B * endTransition)) * yTransition, textOutlineColour);
                    }

                    // The points-gained text slides 800 pixels right during the final reorder.
                    int i7 = (int)UsefulStuff.transition(300, 360, raceResultsCounter, true, true, 800f);

                    //Draw new position number and points gained from this race
                    if (raceResultsStatisticsCounter != 60)
                    {
                        // Shows the points still to be added, counting down to zero as the tally
                        // runs, so the total and this value always add up to the final score.
                        Text.drawText(qualifyingLap ? Tournament.plusPointsStrings[Tournament.pointsForQualifyingPositions[carsInThisRace - 2][cars[c].racePosition] - Math.Min(pointsGained, Tournament.pointsForQualifyingPositions[carsInThisRace - 2][cars[c].racePosition])] : Tournament.plusPointsStrings[Tournament.pointsForFinishingPositions[carsInThisRace - 2][cars[c].racePosition] + (Tournament.fastestLapCarIndex == c ? 2 : 0) - Math.Min(pointsGained, Tournament.pointsForFinishingPositions[carsInThisRace - 2][cars[c].racePosition] + (Tournament.fastestLapCarIndex == c ? 2 : 0))], 1, i7 + xOffset2, Tournament.previousTournamentPositions[c] * 50 + i5 + yOffset, Car.racePositionColours[cars[c].racePosition] * yTransition, textOutlineColour);
                    }

                    // Statistics per car: name and total time, a row of place counts, then points,
                    // fastest laps, win totals for humans and recent form.
                    if (raceResultsStatisticsCounter > 0)
                    {
                        int statisticsY = Tournament.previousTournamentPositions[c] * 50 + i5 + i4 + yOffset - 5;

                        // Statistics columns start at 1371, off the 1280-pixel screen until
                        // scorebarX slides them in.
                        Text.drawText(gamerTag, 0, 1371 - scorebarX, statisticsY, textColour2, textOutlineColour);
                        Text.drawText(Tournament.tournamentTotalTimesString[c], 0, 1890 - scorebarX, statisticsY, textColour, textOutlineColour);
                        statisticsY += 17;

                        for (int d = 0; d < carsInThisRace; d++)
                        {
                            Text.drawText(racePositionStatistics[d], 0, 1371 - scorebarX + d * 110, statisticsY, Car.racePositionColours[d] * yTransition, textOutlineColour);
                            // How often this car finished in place d during the tournament, placed
                            // after its label using the measured width.
                            Text.drawText(Tournament.tournamentFinishingPositions[c, d].ToString(), 0, 1371 - scorebarX + d * 110 + racePositionStatisticsWidths[d], statisticsY, Car.racePositionColours[d] * yTransition, textOutlineColour);
                        }
                        statisticsY += 17;

                        Text.drawText(tournamentPointsTotalString, 0, 1371 - scorebarX, statisticsY, textColour, textOutlineColour);
                        Text.drawText(Tournament.tournamentTotalFastestLapsString[c], 0, 1504 - scorebarX, statisticsY, textColour, textOutlineColour);

                        // Win totals exist only for local human players, as built by finishRace.
                        if (cars[c].carType == Car.CarType.Human)
                        {
                            Text.drawText(totalRaceStatistics[c], 0, 1634 - scorebarX, statisticsY, textColour, textOutlineColour);
                        }

                        int startX = 1887 - scorebarX;
                        if (Tournament.tournamentRecentForm[c].Count > 0)
                        {
                            Text.drawText("Recent:", 0, startX, statisticsY, textColour, textOutlineColour);
                            startX += (int)Text.fonts[0].MeasureString("Recent:").X + 10;
                            // Recent form is drawn from the last entry back to the first; each
                            // value is a 1-based place coloured by racePositionColours[value - 1].
                            for (int d = Tournament.tournamentRecentForm[c].Count - 1; d >= 0; d--)
                            {
                                Text.drawText(Tournament.tournamentRecentForm[c][d].ToString(), 0, startX, statisticsY, Car.racePositionColours[Tournament.tournamentRecentForm[c][d] - 1] * yTransition, textOutlineColour);
                                startX += 19;
                            }
                        }
                    }
                }

                if (qualifyingLap == false)
                {
                    // The fastest-lap line only follows real races, not qualifying.
                    Text.drawText(Tournament.fastestLapTimeString, 1, -999999, 502, textColour, textOutlineColour);
                }

                // Continue prompt: fades in 111 to 141, out again by 151, back in from 330 to 360
                // with the Statistics option, then follows the final fade.
                byte percDiffMenuScrollEnd1 = 141;
                byte percDiffMenuScrollEnd2 = 151;
                byte percDiffMenuScrollStart1 = 111;
                float percDiffMenu;
                if (raceResultsCounter <= percDiffMenuScrollEnd1)
                {
                    percDiffMenu = UsefulStuff.transition(percDiffMenuScrollStart1, percDiffMenuScrollEnd1, raceResultsCounter, false, false, 1.0f);
                }
                else if (raceResultsCounter <= percDiffMenuScrollEnd2)
                {
                    percDiffMenu = UsefulStuff.transition(percDiffMenuScrollEnd2, percDiffMenuScrollEnd1, raceResultsCounter, false, false, 1.0f);
                }
                else if (raceResultsCounter <= 360)
                {
                    percDiffMenu = UsefulStuff.transition(330, 360, raceResultsCounter, false, false, 1.0f);
                }
                else if (raceResultsCounter <= 390)
                {
                    percDiffMenu = yTransition;
                }
                else
                {
                    percDiffMenu = 0.0f;
                }

                if (percDiffMenu != 0.0f)
                {
                    Text.drawText(raceResultsCounter < 330 ? "{g0}{a} Continue" : "{g0}{a} Continue   {b} Statistics", 1, -999999, 600, Color.White * percDiffMenu, Color.Black * percDiffMenu);
                }

                // Screen fades in over the first 30 results frames and out between 360 and 390.
                if (raceResultsCounter < 30)
                {
                    UsefulStuff.fadeScreen(0, 30, raceResultsCounter, false);
                }
                else if (raceResultsCounter > 360)
                {
                    UsefulStuff.fadeScreen(360, 390, raceResultsCounter, true);
                }

                // A non-host in a network game still playing waits here for the host.
                if (raceResultsCounter == 390 && Tournament.tournamentType == Tournament.TournamentType.XBoxLive && Network.networkSession.IsHost == false && Network.networkSession.SessionState == NetworkSessionState.Playing)
                {
                    Text.drawText("Waiting for host...", 1, -999999, -999999 - 30, Color.CornflowerBlue);
                    Text.drawText("{b} Quit Network Tournament", 0, -999999, -999999 + 20);
                }
            }

            // The race fades in over the first 30 countdown frames.
            if (frameCounter < 30)
            {
                UsefulStuff.fadeScreen(0, 30, frameCounter, false);
            }

            // Offline races start with waitingForNetworkCars already equal to the car count, so
            // this only shows in network races.
            if (waitingForNetworkCars < carsInThisRace)
            {
                Text.drawText("Waiting for all network players...", 1, -999999, -999999 - 30, Color.CornflowerBlue);
                Text.drawText(TitleScreen.fractions[waitingForNetworkCars, carsInThisRace], 1, -999999 + 30, -999999);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Prepares a race from scratch: stores settings, clears counters, sets up network waiting
        /// or presence, activates track models, chooses the grid, resets every car, builds intro
        /// strings and targets, switches to InGame and starts the pre-race music. Update and Draw
        /// depend on everything it sets, so it must run before each race.
        /// </summary>
        public static void reset(int track, int CC, int carsInThisRace, int totalLaps, bool mirrorMode, bool reverseMode, bool qualifyingLap, PowerupModes powerups, GridPositions gridPositions, bool firstRaceInTournament, CPUCars CPUCarQuality, int humanCarIndexInNetworkRace)
        {
            // Qualifying is always a single lap without power-ups.
            if (qualifyingLap)
            {
                powerups = Race.PowerupModes.Off;
                totalLaps = 1;
            }

            // Stored after the qualifying overrides, so the rest of the race sees the forced
            // values.
            Race.track = track;
            Race.CC = CC;
            Race.carsInThisRace = carsInThisRace;
            Race.totalLaps = totalLaps;
            Race.mirrorMode = mirrorMode;
            Race.reverseMode = reverseMode;
            Race.qualifyingLap = qualifyingLap;
            Race.powerups = powerups;
            Race.humanCarIndexInNetworkRace = humanCarIndexInNetworkRace;
            // -1 means no car has a winning time yet.
            Race.winningRaceTime = -1;
            Race.oneNetworkCarFinished = 0;
            Race.allHumanCarsFinishedCounter = 0;
            Race.raceResultsCounter = 0;
            Race.raceResultsStatisticsCounter = 0;
            // Test Drive skips the countdown: started at once, with frameCounter already past 360
            // so nothing of the countdown is drawn.
            Race.raceStarted = Tournament.tournamentType == Tournament.TournamentType.TestDrive;
            Race.frameCounter = Tournament.tournamentType == Tournament.TournamentType.TestDrive ? 500 : 0;
            // Only single-lap runs without power-ups, either qualifying or with one car, count as
            // record attempts, enabling the ghost car and online scores.
            Race.trackRecordAttempt = totalLaps == 1 && (qualifyingLap || carsInThisRace == 1) && powerups == PowerupModes.Off;
            // One-lap races have no last lap to announce.
            Race.firstHumanCarOnLastLap = totalLaps == 1 ? 1000000 : 0;
            Race.firstHumanCarFinished = 0;
            Race.firstHumanCarIndex = -1;
            Race.paused = -1;
            Race.potentialGhostCarTime = -1;
            Tournament.lostALifeThisRace = false;
            Race.loseLifeScreen = 0;
            Race.loseLifeScreenFade = 0;
            Race.playedLastLapSong = false;
            Race.pauseCounter = 0;

            // Network: wait for every car's ready packet, using the timer that sends this
            // machine's packet and times out.
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                Tournament.qualifyingLap = false;  //Make sure we don't do qualifying races in network games
                Race.waitingForNetworkCars = 0;
                Race.networkWait = 360;
                for (int c = 0; c < 8; c++)
                {
                    networkCarStars[c] = 0;
                }
                // Rich presence is set per tournament type; unpause sets the same values again.
                Input.setPresence(GamerPresenceMode.OnlineVersus);
            }
            else
            {
                // Offline: every car counts as ready at once.
                Race.waitingForNetworkCars = carsInThisRace;
                Race.networkWait = 0;
                if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix) Input.setPresence(GamerPresenceMode.ChallengeMode);
                if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial) Input.setPresence(GamerPresenceMode.TryingForRecord);
                if (Tournament.tournamentType == Tournament.TournamentType.TestDrive) Input.setPresence(GamerPresenceMode.PracticeMode);
                if (Tournament.tournamentType == Tournament.TournamentType.QuickRace) Input.setPresence(GamerPresenceMode.LocalVersus);
            }
            Race.networkPaused = false;

            // Only the track, its optional extra models and the grid are drawn in this race.
            GameModelManager.mirrorMode = Race.mirrorMode;
            GameModelManager.deactivateAllModels();
            GameModelManager.diffuseLightingMultiplier = 1.0f;

            Skid.reset();
            GameModelManager.activateModel(TrackConstants.trackModels[track], -1);
            if (TrackConstants.trackHasAfterShadowsModel[track])
            {
                GameModelManager.activateModel(TrackConstants.trackAfterShadowsModels[track], -1);
            }
            if (TrackConstants.trackHasSkyModel[track])
            {
                GameModelManager.activateModel(TrackConstants.trackSkyModels[track], -1);
            }
            GameModelManager.activateModel(gridModel, -1);

            // In reverse the grid model is moved 8 along z and turned half a circle.
            GameModelManager.models[gridModel].position(0, 0, reverseMode ? 8 : 0);
            GameModelManager.models[gridModel].rotate(0, reverseMode ? (float)Math.PI : 0, 0);


            // The map marker for the grid moves to match the reversed grid.
            gridMapPosition = new Vector2(0.0f, reverseMode ? 0.0f : 32.53924f);
            // Qualifying uses one shadow target per camera and draws particles per camera; races
            // share one target and draw particles on every camera.
            GameModelManager.shadowRenderTargetType = qualifyingLap ? GameModelManager.ShadowRenderTargetType.OnePerCamera : GameModelManager.ShadowRenderTargetType.One;
            TrackConstants.turnShadowsOnForTrack(track);

            if (Race.qualifyingLap)
            {
                ParticleEngine3D.drawParticlesOnSeparateCameras();
            }
            else
            {
                ParticleEngine3D.drawParticlesOnAllCameras();
            }
            ParticleEngine3D.unpause();

            // Random shuffles every race; RandomThenCycle shuffles on the first race and rotates
            // after it.
            if (gridPositions == GridPositions.Random || (gridPositions == GridPositions.RandomThenCycle && firstRaceInTournament == true))
            {
                randomizeGridPositions();
            }
            else if (gridPositions == GridPositions.RandomThenCycle)
            {
                cycleGridPositions();
            }

            // Network: the local car gets index 0 and is human, every other slot is a
            // NetworkPlayer with index 1 upwards in slot order; all start from
            // randomGridPositions.
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                // Camera angle from the signed-in gamer's record, 0 by default, creating a record
                // for a gamer tag seen for the first time.
                int cameraAngle = 0;
                if (Input.playerSignedIn(0))
                {
                    cameraAngle = -1;
                    for (int i = 0; i < TitleScreen.storageStructure.gamerTags.Count; i++)
                    {
                        if (TitleScreen.storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(0))
                        {
                            cameraAngle = TitleScreen.storageStructure.cameraAngles[i];
                            break;
                        }
                    }
                    if (cameraAngle == -1)
                    {
                        cameraAngle = 0;
                        addGamerTagToStorage(Input.getGamerTagPlayerIndex(0));
                    }
                }
                // The local car gets quality 1.0, as do the remote cars below.
                Race.cars[humanCarIndexInNetworkRace].resetCar(randomGridPositions[humanCarIndexInNetworkRace], 1.0f, 0.0f, 0.0f, Car.CarType.Human, cameraAngle);

                int otherDriverIndex = 1;
                for (int c = 0; c < carsInThisRace; c++)
                {
                    if (c != humanCarIndexInNetworkRace)
                    {
                        Race.cars[c].index = otherDriverIndex++;
                        Race.cars[c].resetCar(randomGridPositions[c], 1.0f, 0.0f, 0.0f, Car.CarType.NetworkPlayer, 0);
                    }
                    else
                    {
                        Race.cars[c].index = 0;
                    }
                    Race.cars[c].networkCarConnectedToNetwork = 0;
                }
            }
            else
            {
                // Offline: the first Camera.activeCameras cars are human and the rest CPU; quality
                // rises with index, so higher slots are stronger.
                for (int c = 0; c < carsInThisRace; c++)
                {
                    Race.cars[c].index = c;
                    float carQuality = 1.0f;
                    // Example for Average: car 0 is 0.775, car 3 is 0.85, car 7 is 0.95; None and
                    // SingleCar keep 1.0.
                    if (CPUCarQuality == CPUCars.Embarrassing)
                    {
                        carQuality = c * 0.0125f + 0.7125f;  //Between 71.25% and 80% performance
                    }
                    else if (CPUCarQuality == CPUCars.Poor)
                    {
                        carQuality = c * 0.01875f + 0.76875f;  //Between 76.875% and 90% performance
                    }
                    else if (CPUCarQuality == CPUCars.Average)
                    {
                        carQuality = c * 0.025f + 0.775f;  //Between 77.5% and 95% performance
                    }
                    else if (CPUCarQuality == CPUCars.Good)
                    {
                        carQuality = c * 0.021875f + 0.821875f;  //Between 82.1875% and 97.5% performance
                    }
                    else if (CPUCarQuality == CPUCars.Awesome)
                    {
                        carQuality = c * 0.00625f + 0.95625f;  //Between 95.625% and 100% performance
                    }
                    else if (CPUCarQuality == CPUCars.GrandPrix)
                    {
                        carQuality = c * 0.03125f + 0.78125f; //Between 78.125% and 100% performance
                    }
                    int playerCameraAngle = 0;
                    // Humans get their stored camera angle, or the one remembered for a controller
                    // slot without a signed-in gamer.
                    if (c < Camera.activeCameras)
                    {
                        if (Input.playerSignedIn(c))
                        {
                            playerCameraAngle = -1;
                            for (int i = 0; i < TitleScreen.storageStructure.gamerTags.Count; i++)
                            {
                                if (TitleScreen.storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(c))
                                {
                                    playerCameraAngle = TitleScreen.storageStructure.cameraAngles[i];
                                    break;
                                }
                            }
                            if (playerCameraAngle == -1)
                            {
                                playerCameraAngle = 0;
                                addGamerTagToStorage(Input.getGamerTagPlayerIndex(c));
                            }
                        }
                        else
                        {
                            playerCameraAngle = nonSignedInPlayerCameraAngles[c];
                        }
                    }

                    // Grid slot: 0 in qualifying or single-car mode, the qualifying result for
                    // QualifiedPosition, otherwise randomGridPositions.
                    Race.cars[c].resetCar(qualifyingLap || gridPositions == GridPositions.SingleCar ? 0 : gridPositions == GridPositions.QualifiedPosition ? qualifyingPositions[c] : randomGridPositions[c], carQuality, Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? 0.0025f : 0.01f, Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? 0.75f : 0.70f, c < Camera.activeCameras ? Car.CarType.Human : Car.CarType.CPU, playerCameraAngle);
                }
            }

            //Make all other cars inactive
            for (int c = carsInThisRace; c < 8; c++)
            {
                // Cars beyond the field size are marked Inactive so the rest of the game can tell
                // they are not racing.
                Race.cars[c].carType = Car.CarType.Inactive;
            }

            // Only record attempts reset the ghost car.
            if (Race.trackRecordAttempt)
            {
                GhostCar.resetGhostCar(track, CC, mirrorMode, reverseMode);
            }

            // Power-up boxes are rebuilt for every race, and cleared when power-ups are off.
            addPowerupBoxesForCurrentTrack();

            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix) introTextLine1 = "Grand Prix";
            else if (Tournament.tournamentType == Tournament.TournamentType.QuickRace) introTextLine1 = "Quick Race";
            else if (Tournament.tournamentType == Tournament.TournamentType.TestDrive) introTextLine1 = "Test Drive";
            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial) introTextLine1 = "Time Trial";
            else if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive) introTextLine1 = "Network Race";

            // Example: track index 2 in a Grand Prix with CC 1 and 3 laps gives Grand Prix Track 3
            // and the track name, with a second line of 3 Laps - 100CC.
            introTextLine1 += " Track " + (track + 1) + " - " + TrackConstants.trackNames[track];
            if (qualifyingLap == true) introTextLine2 = "Qualifying Lap - " + ((CC + 1) * 50) + "CC";
            else introTextLine2 = totalLaps + " Lap" + (totalLaps == 1 ? "" : "s") + " - " + ((CC + 1) * 50) + "CC";

            // Target indexed by CC, direction and track; -1 outside Time Trial, which timeToString
            // formats as 0:00:000.
            Race.timeTrialTarget = Tournament.tournamentType == Tournament.TournamentType.TimeTrial ? TrackConstants.timeTrialTargets[CC, reverseMode ? 1 : 0, track] : -1;
            // ToString copies the text out of the shared builder before the next timeToString call
            // overwrites it.
            Race.timeTrialTargetStringWithoutPrefix = Race.timeToString("", Race.timeTrialTarget, -1).ToString();
            Race.timeTrialTargetString = "Target Time: " + Race.timeTrialTargetStringWithoutPrefix;
            Race.timeTrialTargetStringShort = "Target: " + Race.timeTrialTargetStringWithoutPrefix;

            int onlineScoreboardIndex = TitleScreen.getOnlineScoreboardIndex(track, CC, mirrorMode, reverseMode);
            // The first stored local high score for this track setup is shown as the record, only
            // on record attempts.
            if (Race.trackRecordAttempt && OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoreboardIndex].Count > 0)
            {
                Race.trackRecordTargetString = "Track Record: " + Race.timeToString("", OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoreboardIndex][0], -1) + " - " + OnlineScores.onlineScoresStructure.localHighScoreNames[onlineScoreboardIndex][0];
            }
            else
            {
                Race.trackRecordTargetString = "";
            }

            // Test Drive has its own setup on top of the normal race.
            if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
            {
                TestDrive.activate();
            }

            Game1.gameState = Game1.GameState.InGame;

            // In-race effects volume comes from a 0 to 100 setting.
            Audio.masterSoundEffectVolume = TitleScreen.storageStructure.inRaceSoundEffectVolume / 100f;
            Audio.resetVolumes();

            // Music off or Test Drive means silence until the race ends.
            if (TitleScreen.storageStructure.inRaceMusic && Tournament.tournamentType != Tournament.TournamentType.TestDrive)
            {
                Audio.playSong(preRaceSong, false);
            }
            else
            {
                MediaPlayer.Stop();
            }

            // A full garbage collection runs once at the end of setup, before any racing frame.
            System.GC.Collect();
        }

        /// <summary>
        /// Ranks cars by racePositionCode, highest first, and starts a position-change animation on
        /// each car whose rank moved. Example with codes 5, 9, 5: car 1 is first, car 0 second
        /// because it wins the tie with car 2 by lower index, car 2 third.
        /// </summary>
        private static void calculateRacePositions()
        {
            // Every car starts last and moves up one place for each car it beats.
            for (int c = 0; c < carsInThisRace; c++)
            {
                racePositions[c] = Race.cars[c].racePosition;
                Race.cars[c].racePosition = carsInThisRace - 1;
            }
            for (int c = 0; c < carsInThisRace; c++)
            {
                for (int d = 0; d < carsInThisRace; d++)
                {
                    if (c != d)
                    {
                        // Equal codes are ordered by index, so exactly one car of each pair is
                        // counted ahead and ranks stay distinct.
                        if (Race.cars[c].racePositionCode > Race.cars[d].racePositionCode || (Race.cars[c].racePositionCode == Race.cars[d].racePositionCode && c < d))
                        {
                            Race.cars[c].racePosition--;
                        }
                    }
                }
            }

            // A change starts the animation, which runs 2 to 19 and then returns to 0; a change
            // during it is picked up at step 19, restarting from the rank the previous animation
            // ended on.
            for (int c = 0; c < carsInThisRace; c++)
            {
                if (racePositions[c] != Race.cars[c].racePosition && Race.cars[c].racePositionTransition == 0)
                {
                    Race.cars[c].previousRacePosition = racePositions[c];
                    Race.cars[c].newRacePosition = Race.cars[c].racePosition;
                    Race.cars[c].racePositionTransition = 1;
                }
                else if (Race.cars[c].racePositionTransition == 19 && Race.cars[c].newRacePosition != Race.cars[c].racePosition)
                {
                    Race.cars[c].previousRacePosition = Race.cars[c].newRacePosition;
                    Race.cars[c].newRacePosition = Race.cars[c].racePosition;
                    Race.cars[c].racePositionTransition = 1;
                }
                if (Race.cars[c].racePositionTransition > 0) Race.cars[c].racePositionTransition++;
                if (Race.cars[c].racePositionTransition == 20) Race.cars[c].racePositionTransition = 0;
            }
        }

        /// <summary>
        /// Formats a tick difference as seconds with three decimals: 12,345,000 ticks gives +1.234,
        /// with anything below a millisecond dropped first; zero gives Interval.
        /// </summary>
        private static string timeDifferenceToString(long timeDifference)
        {
            if (timeDifference != 0)
            {
                return "+" + ((timeDifference / 10000) / 1000f).ToString("0.000");
            }
            return "Interval";
        }

        /// <summary>
        /// Formats ticks as minutes:seconds:milliseconds into the shared builder, adding seconds
        /// remaining in brackets unless that is -1. Example: 753,210,000 ticks is 75,321 ms, giving
        /// 1:15:321. Returns the shared builder itself, so its text changes at the next call.
        /// </summary>
        public static StringBuilder timeToString(string prefix, long time, int secondsRemaining)
        {
            // Clear the builder instead of allocating, so formatting each frame makes no new
            // objects.
            timeStringBuilder.Remove(0, timeStringBuilder.Length);
            timeStringBuilder.Append(prefix);

            time = time / 10000;
            // Convert.ToInt16 throws OverflowException for a part above 32,767, which only the
            // minutes can reach.
            int milliseconds = Convert.ToInt16(time % 1000);
            int seconds = Convert.ToInt16((time / 1000) % 60);
            int minutes = Convert.ToInt16(time / (1000 * 60));

            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, minutes);
            timeStringBuilder.Append(":");
            // Pad seconds to two digits and milliseconds to three, so 5 seconds 7 ms reads
            // :05:007.
            if (seconds < 10) timeStringBuilder.Append("0");
            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, seconds);
            timeStringBuilder.Append(":");
            if (milliseconds < 10) timeStringBuilder.Append("00");
            else if (milliseconds < 100) timeStringBuilder.Append("0");
            UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, milliseconds);
            
            // -1 leaves out the bracketed seconds.
            if (secondsRemaining != -1)
            {
                timeStringBuilder.Append(" (");
                UsefulStuff.appendIntToStringBuilderWithoutGarbage(timeStringBuilder, secondsRemaining);
                timeStringBuilder.Append(")");
            }

            return timeStringBuilder;
        }

        /// <summary>
        /// Pushes overlapping cars apart on the ground plane. Each car's box is its wheel positions
        /// scaled 1.4 times from its centre; pairs close on all three axes are tested corner by
        /// corner, and while any corner of one lies inside the other's box both move apart a little
        /// further each pass. Every pair is tested both ways round.
        /// </summary>
        public static void calculateCarCollisions()
        {
            for (int c1 = 0; c1 < carsInThisRace; c1++)
            {
                for (int wheelCount = 0; wheelCount < 4; wheelCount++)
                {
                    // Corners come from the wheel transforms without rotation, scaled 1.4 times
                    // away from the car's centre.
                    collisionCorners[c1, wheelCount] = (Race.cars[c1].wheelWorldsWithoutRotation[wheelCount].Translation - Race.cars[c1].position) * 1.4f + Race.cars[c1].position;
                }
            }
            for (int c1 = 0; c1 < carsInThisRace; c1++)
            {
                // Cars in the middle of the invisibility effect neither hit nor are hit.
                if (Race.cars[c1].invisibilityEffect <= 30 || Race.cars[c1].invisibilityEffect >= 330)
                {
                    for (int c2 = 0; c2 < carsInThisRace; c2++)
                    {
                        if (c1 != c2)
                        {
                            if (Race.cars[c2].invisibilityEffect < 30 || Race.cars[c2].invisibilityEffect > 330)
                            {
                                // Cheap check first: centres within 0.5 on every axis.
                                if ((Math.Abs(Race.cars[c1].position.X - Race.cars[c2].position.X) < 0.5f) && (Math.Abs(Race.cars[c1].position.Y - Race.cars[c2].position.Y) < 0.5f) && (Math.Abs(Race.cars[c1].position.Z - Race.cars[c2].position.Z) < 0.5f))
                                {
                                    //POSSIBLE COLLISION
                                    float counter = 1.0f;  //Pushes the cars apart further each time they still overlap
                                    bool possibleCollision = true;
                                    // Remembers whether any push happened, since possibleCollision
                                    // is always false once the loop ends.
                                    bool reallyCollided = false;

                                    while (possibleCollision)
                                    {
                                        //Create vectors representing the edges of the car, pointing away from the first corner i.e. two sides of a rectangle
                                        Vector2 corner1 = new Vector2(collisionCorners[c1, 0].X, collisionCorners[c1, 0].Z);
                                        Vector2 side1 = new Vector2(collisionCorners[c1, 1].X, collisionCorners[c1, 1].Z) - corner1;
                                        Vector2 side2 = new Vector2(collisionCorners[c1, 2].X, collisionCorners[c1, 2].Z) - corner1;

                                        //Determine whether any of the other car's corners is within these edges
                                        for (int otherCorner = 0; otherCorner < 4; otherCorner++)
                                        {
                                            // Tests c2's corners against c1's box and stops at the
                                            // first one inside.
                                            possibleCollision = pointInRectangle(new Vector2(collisionCorners[c2, otherCorner].X, collisionCorners[c2, otherCorner].Z) - corner1, side1, side2);
                                            if (possibleCollision) break;
                                        }

                                        if (possibleCollision)
                                        {
                                            reallyCollided = true;
                                            // Each pass moves both cars along the line between
                                            // their centres by 1%, 2%, 3% and so on of the current
                                            // gap; coincident centres get a fixed 0.01 step along
                                            // z so the loop keeps moving.
                                            Vector3 difference = (Race.cars[c1].position - Race.cars[c2].position) / 100 * counter;
                                            if (difference == Vector3.Zero) difference = new Vector3(0, 0, 0.01f);
                                            Race.cars[c1].position += difference;
                                            Race.cars[c2].position -= difference;
                                            // Wheel transforms and corners move with the cars, so
                                            // the next pass and later pairs test the new
                                            // positions.
                                            for (int c3 = 0; c3 < 4; c3++)
                                            {
                                                Race.cars[c1].wheelWorldsWithoutRotation[c3].Translation += difference;
                                                Race.cars[c2].wheelWorldsWithoutRotation[c3].Translation -= difference;
                                                collisionCorners[c1, c3] += difference;
                                                collisionCorners[c2, c3] -= difference;
                                            }
                                            counter += 1;
                                            // Only applies when both cars have finished and drive
                                            // themselves; the car further back brakes for 10
                                            // frames.
                                            if (Race.cars[c1].autoDriveAfterRace && Race.cars[c2].autoDriveAfterRace)
                                            {
                                                //Stop the cars from catching up with the ones they are just behind
                                                if (Race.cars[c1].racePosition < Race.cars[c2].racePosition)
                                                {
                                                    Race.cars[c2].brakeFrames = 10;
                                                }
                                                else
                                                {
                                                    Race.cars[c1].brakeFrames = 10;
                                                }
                                            }
                                        }
                                    }

                                    // Vibration for local players scales with speed, reaching half
                                    // strength at terminal velocity, and is skipped during the
                                    // intro.
                                    if (reallyCollided && TitleScreen.storageStructure.controllerVibration && Intro.playingIntro == false)
                                    {
                                        if (c1 < Camera.activeCameras)
                                        {
                                            Input.setControllerVibration(c1, Race.cars[c1].speed / Car.terminalVelocity[Race.CC] * 0.5f, Input.ControllerVibration.Both);
                                        }
                                        if (c2 < Camera.activeCameras)
                                        {
                                            Input.setControllerVibration(c2, Race.cars[c2].speed / Car.terminalVelocity[Race.CC] * 0.5f, Input.ControllerVibration.Both);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the point's projection onto each vector lies between 0 and that vector's
        /// length; the point is already relative to the corner. With side1 (2,0) and side2 (0,4),
        /// point (1,3) gives 2 ≤ 4 and 12 ≤ 16, inside; point (3,1) gives 6 &gt; 4, outside.
        /// </summary>
        private static bool pointInRectangle(Vector2 pointMinusCorner, Vector2 side1, Vector2 side2)
        {
            float a = Vector2.Dot(pointMinusCorner, side1);
            float b = Vector2.Dot(pointMinusCorner, side2);
            return 0 <= a && a <= Vector2.Dot(side1, side1) && 0 <= b && b <= Vector2.Dot(side2, side2);
        }

        /// <summary>
        /// Sets each car's engine and skid volume from who is listening, distance, an overall cap,
        /// engine pitch and the end-of-race fade; multiplier only scales the cap in the normal
        /// racing case.
        /// </summary>
        public static void setCarSoundEffectVolumes(float multiplier)
        {
            for (int c = 0; c < volumes.Length; c++)
            {
                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                {
                    // Network: only the local car has a base volume.
                    volumes[c] = c == humanCarIndexInNetworkRace ? 1 : 0;
                }
                else
                {
                    // Offline: each camera's car has base volume 1, none during the intro.
                    volumes[c] = Intro.playingIntro || c >= Camera.activeCameras ? 0 : 1;
                }
            }
            // Qualifying keeps just the base volumes.
            if (qualifyingLap == false)
            {
                //Add volume for engine noises near the active cameras
                for (int c2 = (Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? humanCarIndexInNetworkRace : 0); c2 < (Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? humanCarIndexInNetworkRace + 1 : Camera.activeCameras); c2++)
                {
                    // For each listening car: its own engine gets another 0.5, others add (1.6 -
                    // ln d) / 3.2 clamped to 0..1, so a car 1 unit away adds 0.5 and one beyond
                    // about 4.95 adds nothing.
                    for (int c1 = 0; c1 < carsInThisRace; c1++)
                    {
                        if (Intro.playingIntro == false && c1 == c2)
                        {
                            volumes[c1] += 0.5f;
                        }
                        else if (Intro.playingIntro == true)
                        {
                            // During the intro the distance is from camera 0, with a wider range:
                            // 6.4 and 12.8 instead of 1.6 and 3.2.
                            volumes[c1] += (float)(Math.Max(Math.Min((6.4f - Math.Log(Vector3.Distance(Race.cars[c1].position, Game1.cameras[0].position))) / 12.8, 1), 0));
                        }
                        else
                        {
                            volumes[c1] += (float)(Math.Max(Math.Min((1.6f - Math.Log(Vector3.Distance(Race.cars[c1].position, Race.cars[c2].position))) / 3.2, 1), 0));
                        }
                    }
                }
            }

            //Don't allow volumes to go above a maximum
            float totalVolume = 0.0f;
            for (int c = 0; c < volumes.Length; c++)
            {
                totalVolume += volumes[c];
            }
            // Cap on the summed volumes: ramps up to 1.4 over the first 250 countdown frames,
            // follows a 30-frame transition plus 0.4 once a local car has finished, and is 1.4
            // times multiplier otherwise; a larger sum is scaled down to it.
            float maxVolume = Race.frameCounter < 250 ? UsefulStuff.transition(0, 250, Race.frameCounter, false, false, 1.4f) : Race.firstHumanCarFinished > 0 ? UsefulStuff.transition(30, 0, Race.firstHumanCarFinished, false, false, 1.0f) + 0.4f : 1.4f * multiplier;
            if (totalVolume > maxVolume)
            {
                float ratio = maxVolume / totalVolume;
                for (int c = 0; c < volumes.Length; c++)
                {
                    volumes[c] *= ratio;
                }
            }
            
            // Fades all car sounds while the finish counter is negative; 1 otherwise.
            float allCarsCompleteTransitionValue = allHumanCarsFinishedCounter < 0 ? UsefulStuff.transition(0, -60, allHumanCarsFinishedCounter, false, false, 1f) : 1f;
            for (int c = 0; c < carsInThisRace; c++)
            {
                // Higher pitch is louder: the factor runs from 0.25 at pitch -1 through 1.0 at
                // pitch 0 to 1.75 at pitch 1, capped at 1 overall.
                float finalVolume = Math.Min(volumes[c] * (((Race.cars[c].carEngineSoundEffectInstance.Pitch + 1.0f) * 0.75f) + 0.25f), 1.0f) * allCarsCompleteTransitionValue;
                Race.cars[c].carEngineSoundEffectInstance.Volume = finalVolume;
                // Skid follows the start-line wheelspin count, full at 10 or more, or else the
                // drift amount, full at 40.
                Race.cars[c].carSkidSoundEffectInstance.Volume = finalVolume * (cars[c].startLineWheelspin > 0 ? Math.Min(cars[c].startLineWheelspin / 10f, 1f) : Math.Min(Math.Abs(Race.cars[c].driftAmount) / 40, 1));
            }
        }

        /// <summary>
        /// Finish check, true when no human car is still driving itself and every network car has a
        /// time above 0. Counts allHumanCarsFinishedCounter up while true, fixes network positions
        /// on the first count, and at -1 ends the race; a single-car race moves the tournament on
        /// at once.
        /// </summary>
        private static void detectIfAllHumanCarsFinished()
        {
            bool allFinished = true;
            for (int c = 0; c < carsInThisRace; c++)
            {
                // One unfinished car is enough to keep the race going.
                if ((cars[c].carType == Car.CarType.Human && cars[c].autoDriveAfterRace == false) || (cars[c].carType == Car.CarType.NetworkPlayer && cars[c].time <= 0))
                {
                    allFinished = false;
                    break;
                }
            }
            if (allFinished)
            {
                Race.allHumanCarsFinishedCounter++;
            }

            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive && Race.allHumanCarsFinishedCounter == 1)
            {
                calculateRacePositions();  //Fix the final race positions as the cars continue driving at the end of the network race
            }

            if (allHumanCarsFinishedCounter == -1)
            {
                // Runs exactly once, on the frame the counter reaches -1.
                finishRace();
                if (carsInThisRace == 1)
                {
                    advanceTournament();
                }
            }
        }

        /// <summary>
        /// Ends a race: silences cars, stops ghost and power-ups, updates stored race counts,
        /// saves, finishes CPU cars by simulation, ranks cars, scores the tournament, posts record
        /// times, stores qualifying positions or rotates the music, and may replace the ghost car.
        /// Test Drive stops after saving and returns to the title screen.
        /// </summary>
        public static void finishRace()
        {
            for (int c = 0; c < carsInThisRace; c++)
            {
                Race.cars[c].carEngineSoundEffectInstance.Stop();
                Race.cars[c].carSkidSoundEffectInstance.Stop();
                Race.cars[c].forcefieldSoundEffectInstance.Stop();
                Race.cars[c].avatar.deactivate();
                Race.cars[c].networkAvatar.deactivate();
            }

            // Back to the menu sound level used outside racing.
            Audio.masterSoundEffectVolume = 0.5f;
            Audio.resetVolumes();

            GhostCar.disableGhostCar();

            Powerups.endRace();

            // Cleared for every slot so cars without a signed-in player show nothing.
            for (int c = 0; c < 8; c++)
            {
                totalRaceStatistics[c] = "";
            }

            // Stats for each signed-in local player, found by gamer tag; a tag without a record is
            // skipped.
            for (int playerCounter = 0; playerCounter < Camera.activeCameras; playerCounter++)
            {
                if (Input.playerSignedIn(playerCounter))
                {
                    for (int c = 0; c < TitleScreen.storageStructure.gamerTags.Count; c++)
                    {
                        if (TitleScreen.storageStructure.gamerTags[c] == Input.getGamerTagPlayerIndex(playerCounter))
                        {
                            bool first = (cars[playerCounter].racePosition == 0);
                            if (qualifyingLap)
                            {
                                TitleScreen.storageStructure.qualifyingLaps[c]++;
                                if (first)
                                {
                                    TitleScreen.storageStructure.polePositions[c]++;
                                }
                            }
                            else if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                            {
                                TitleScreen.storageStructure.grandPrixRaces[c]++;
                                if (first)
                                {
                                    TitleScreen.storageStructure.grandPrixWins[c]++;
                                }
                            }
                            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                            {
                                TitleScreen.storageStructure.timeTrialRaces[c]++;
                                // A Time Trial counts as won when the time is at or under the
                                // target for this CC, direction and track.
                                if (Race.cars[playerCounter].time <= TrackConstants.timeTrialTargets[Race.CC, Race.reverseMode ? 1 : 0, Race.track])
                                {
                                    TitleScreen.storageStructure.timeTrialWins[c]++;
                                }
                            }
                            else if (Tournament.tournamentType == Tournament.TournamentType.QuickRace)
                            {
                                TitleScreen.storageStructure.quickRaces[c]++;
                                if (first)
                                {
                                    TitleScreen.storageStructure.quickRaceWins[c]++;
                                }
                            }
                            else if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            {
                                TitleScreen.storageStructure.networkRaces[c]++;
                                for (int d = 0; d < carsInThisRace; d++)
                                {
                                    // In network races only the local car is Human, so this
                                    // credits a win only when the local car came first.
                                    if (cars[d].carType == Car.CarType.Human && cars[d].racePosition == 0)
                                    {
                                        TitleScreen.storageStructure.networkWins[c]++;
                                        break;
                                    }
                                }
                            }

                            // Wins over races across Grand Prix, Time Trial, Quick Race and
                            // network; qualifying laps are not included.
                            totalRaceStatistics[playerCounter] =
                            "Total: " + (TitleScreen.storageStructure.grandPrixWins[c] +
                                          TitleScreen.storageStructure.timeTrialWins[c] +
                                          TitleScreen.storageStructure.quickRaceWins[c] +
                                          TitleScreen.storageStructure.networkWins[c]) + "/" +
                                         (TitleScreen.storageStructure.grandPrixRaces[c] +
                                          TitleScreen.storageStructure.timeTrialRaces[c] +
                                          TitleScreen.storageStructure.quickRaces[c] +
                                          TitleScreen.storageStructure.networkRaces[c]);

                            break;
                        }
                    }
                }
            }

            // Saves the camera angles and the counters just updated.
            updateCameraAnglesAndSave();
            
            if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
            {
                TitleScreen.returnToTitleScreen(false, true, false, true);
                return;
            }

            // Offline, every car is stepped one frame at a time with gameTimeOneFrame until all
            // have finished and auto-drive, so cars still racing get finishing times at once;
            // network cars are left alone.
            if (Tournament.tournamentType != Tournament.TournamentType.XBoxLive)
            {
                bool finished = false;
                while (finished == false)
                {
                    finished = true;
                    for (int c = 0; c < carsInThisRace; c++)
                    {
                        if (Race.cars[c].autoDriveAfterRace == false)
                        {
                            finished = false;
                            break;
                        }
                    }
                    if (finished == false)
                    {
                        for (int c = 0; c < carsInThisRace; c++)
                        {
                            Race.cars[c].updateCar(true, gameTimeOneFrame);
                        }
                    }
                }
            }

            // Rank again after the simulation so results use the final order.
            calculateRacePositions();

            // Scores are computed from the final ranks, which the results screen then animates.
            Tournament.updateTournamentScores();

            if (Race.trackRecordAttempt)
            {
                DateTime dateAndTime = DateTime.Now.ToUniversalTime();
                for (int driverCounter = 0; driverCounter < Camera.activeCameras; driverCounter++)
                {
                    if (Race.cars[driverCounter].time < 600000000)  //Only allow times below 60.000s
                    {
                        OnlineScores.registerScore(driverCounter, TitleScreen.getOnlineScoreboardIndex(Race.track, Race.CC, Race.mirrorMode, Race.reverseMode), (int)Race.cars[driverCounter].time, dateAndTime);
                    }
                }
            }
            //If qualifyingLap is false at this point, then a race must have just finished and the actual results have just been updated: otherwise update qualifyingPositions
            if (Race.qualifyingLap == false)
            {
                // The next race uses the next of the three songs, wrapping after the third.
                TitleScreen.storageStructure.nextRaceMusic = (byte)((TitleScreen.storageStructure.nextRaceMusic + 1) % raceSongs.Length);
            }
            else
            {
                // The qualifying order becomes the grid for QualifiedPosition races.
                for (int c = 0; c < Race.carsInThisRace; c++)
                {
                    Race.qualifyingPositions[c] = Race.cars[c].racePosition;
                }
            }

            // The track background replaces the race view behind the results.
            TitleScreen.showTrackBackground(Race.track);
            ParticleEngine3D.deactivateAllParticles();
            ParticleEngine3D.pause();

            #region ghost car check
            // The best-placed signed-in human car may become the new ghost if its potential time
            // beats the stored time for this mode and CC; the mode index is mirror 1 plus reverse
            // 2.
            if (trackRecordAttempt)
            {
                int foundHumanCar = -1;
                int lowestRacePosition = int.MaxValue;
                for (int c = 0; c < carsInThisRace; c++)
                {
                    if (cars[c].carType == Car.CarType.Human && cars[c].racePosition < lowestRacePosition && Input.playerSignedIn(c))
                    {
                        foundHumanCar = c;
                        lowestRacePosition = cars[c].racePosition;
                    }
                }
                if (foundHumanCar != -1)
                {
                    if (potentialGhostCarTime < GhostCar.ghostCars[track].times[(mirrorMode ? 1 : 0) + (reverseMode ? 2 : 0), CC])
                    {
                        GhostCar.setNewGhostCar(potentialGhostCarTime, foundHumanCar, track, CC, mirrorMode, reverseMode);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Music cues for local cars: the last-lap jingle when one first starts the final lap, then
        /// the end-of-race song when one first finishes. Both counters keep counting frames
        /// afterwards, for Update and for the volume cap.
        /// </summary>
        private static void playLastLapOrRaceFinishedMusic()
        {
            if (firstHumanCarOnLastLap == 0 && totalLaps > 1)
            {
                for (int c = Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? humanCarIndexInNetworkRace : 0; c < (Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? humanCarIndexInNetworkRace + 1 : Camera.activeCameras); c++)
                {
                    // Network races only check the local car, offline races each camera's car.
                    if (Race.cars[c].lap == Race.totalLaps)
                    {
                        firstHumanCarOnLastLap = 1;
                        if (TitleScreen.storageStructure.inRaceMusic && playedLastLapSong == false)
                        {
                            Audio.playSong(lastLapSong, false);
                            playedLastLapSong = true;
                        }
                        break;
                    }
                }
            }
            else
            {
                // Counts frames after the jingle; one-lap races start at 1000000 and so never
                // trigger it.
                firstHumanCarOnLastLap++;
            }

            if (Race.firstHumanCarFinished == 0)
            {
                for (int c = Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? Race.humanCarIndexInNetworkRace : 0; c < (Tournament.tournamentType == Tournament.TournamentType.XBoxLive ? Race.humanCarIndexInNetworkRace + 1 : Camera.activeCameras); c++)
                {
                    // The first local car found auto-driving counts as the first to finish.
                    if (Race.cars[c].autoDriveAfterRace)
                    {
                        Race.firstHumanCarFinished = 1;
                        Race.firstHumanCarIndex = c;
                        if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                        {
                            // Time Trial compares car 0's time with the target for this CC,
                            // direction and track.
                            Audio.playSong(Race.cars[0].time <= TrackConstants.timeTrialTargets[Race.CC, Race.reverseMode ? 1 : 0, Race.track] ? endRaceGoodSong : endRaceBadSong, false);
                        }
                        else
                        {
                            // Otherwise the qualifying song, or good or bad depending on the
                            // avatar reaction table for this field size and place.
                            Audio.playSong(Race.qualifyingLap ? endRaceQualifyingSong : Car.avatarRaceReaction[Race.carsInThisRace - 1][Race.cars[c].racePosition] == 0 ? endRaceGoodSong : endRaceBadSong, false);
                        }
                        break;
                    }
                }
            }
            else
            {
                Race.firstHumanCarFinished++;
            }
        }

        /// <summary>
        /// Tournament.advanceTournament returning true means another race follows: a lost life
        /// starts the lose-life screen, else the between-races menu opens. False ends the
        /// tournament, storing best results and showing the podium.
        /// </summary>
        private static void advanceTournament()
        {
            if (Tournament.advanceTournament(false) == true)
            {
                if (Tournament.lostALifeThisRace == true)
                {
                    Audio.playSong(Race.loseLifeSong, false);
                    Audio.masterSoundEffectVolume = 0.5f;
                    Audio.resetVolumes();
                    // Setting 1 starts the lose-life screen that Update and Draw run next.
                    Race.loseLifeScreen = 1;
                }
                else
                {
                    TitleScreen.showBetweenRacesMenu(Race.qualifyingLap);
                }
            }
            else
            {
                updateTournamentWins();
                Podium.activate();
            }
        }

        /// <summary>
        /// Resets to identity, then makes 1000 random swaps among the first carsInThisRace slots;
        /// other slots keep their own index, and with one car nothing moves.
        /// </summary>
        public static void randomizeGridPositions()
        {
            for (int c = 0; c < 8; c++)
            {
                randomGridPositions[c] = c;
            }
            for (int tester = 0; tester < 1000; tester++)
            {
                // Random.Next excludes its upper bound, so both picks stay inside the field.
                int pos1 = UsefulStuff.random.Next(0, carsInThisRace);
                int pos2 = UsefulStuff.random.Next(0, carsInThisRace);
                if (pos1 != pos2)
                {
                    int temp = randomGridPositions[pos1];
                    randomGridPositions[pos1] = randomGridPositions[pos2];
                    randomGridPositions[pos2] = temp;
                }
            }
        }

        /// <summary>
        /// Moves each car one slot forward with the front car going to the back: with 4 cars, slots
        /// 0, 1, 2, 3 become 3, 0, 1, 2.
        /// </summary>
        private static void cycleGridPositions()
        {
            for (int c = 0; c < carsInThisRace; c++)
            {
                randomGridPositions[c] = ((randomGridPositions[c] + carsInThisRace - 1) % carsInThisRace);
            }
        }

        /// <summary>
        /// Pauses only while racing and outside the 30-frame cooldown after unpausing. Network
        /// games can't stop, so they only raise an overlay once the race has started and the local
        /// car has not finished. Offline it records the player, pauses music, particles, avatars
        /// and power-ups, mutes the cars and opens that player's menu.
        /// </summary>
        private static void pause(int player, bool highlightBackOption)
        {
            if (Race.allHumanCarsFinishedCounter == 0 && Race.pauseCounter >= 0)
            {
                // Restarted so Continue stays unavailable for the first 20 frames.
                Race.pauseCounter = 0;

                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                {
                    // Before the start or after finishing, a network pause request does nothing.
                    Race.networkPaused = Race.frameCounter > 325 && Race.cars[Network.getNetworkGamerIndex(true)].autoDriveAfterRace == false;
                }
                else
                {
                    Input.setPresence(GamerPresenceMode.Paused);
                    Race.paused = player;
                    if (Tournament.tournamentType != Tournament.TournamentType.TestDrive && TitleScreen.storageStructure.inRaceMusic)
                    {
                        MediaPlayer.Pause();
                    }
                    ParticleEngine3D.pause();
                    // Back highlights Return to Main Menu, Start keeps the default item.
                    MenuEngine.resetMenu(pausedMenus[player], highlightBackOption ? "Return to Main Menu" : "", false);
                    // No restore is needed on unpause; setCarSoundEffectVolumes sets every car's
                    // volume on each racing frame.
                    for (int c = 0; c < Race.carsInThisRace; c++)
                    {
                        Race.cars[c].carEngineSoundEffectInstance.Volume = 0;
                        Race.cars[c].carSkidSoundEffectInstance.Volume = 0;
                        Race.cars[c].forcefieldSoundEffectInstance.Volume = 0;
                    }
                    Avatar.pause();
                    Powerups.pause();
                }
            }
        }

        /// <summary>
        /// Called from the Continue item offline and from A or Start on the network overlay.
        /// Offline it resumes what pause stopped, restores presence and sets the counter to -30,
        /// blocking a new pause for 30 frames.
        /// </summary>
        private static void unpause()
        {
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                Race.networkPaused = false;
            }
            else
            {
                // Music is resumed only if it was paused, leaving stopped music stopped.
                if (Tournament.tournamentType != Tournament.TournamentType.TestDrive && TitleScreen.storageStructure.inRaceMusic && MediaPlayer.State == MediaState.Paused)
                {
                    MediaPlayer.Resume();
                }
                ParticleEngine3D.unpause();
                Avatar.unpause();
                Powerups.unpause();
                // Clearing paused lets the next Update run the race again.
                Race.paused = -1;
                if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix) Input.setPresence(GamerPresenceMode.ChallengeMode);
                if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial) Input.setPresence(GamerPresenceMode.TryingForRecord);
                if (Tournament.tournamentType == Tournament.TournamentType.TestDrive) Input.setPresence(GamerPresenceMode.PracticeMode);
                if (Tournament.tournamentType == Tournament.TournamentType.QuickRace) Input.setPresence(GamerPresenceMode.LocalVersus);
                Race.pauseCounter = -30;
            }
        }

        /// <summary>
        /// Runs every frame, paused or not. Lost window focus or a lost network session pauses for
        /// player 0; otherwise each active controller can pause by disconnecting, Start, or Back.
        /// On the network overlay A or Start resumes and B or Back quits, asking first while the
        /// session is alive. Offline unpausing only happens through the pause menu.
        /// </summary>
        private static void detectPausingAndUnpausing()
        {
            if (Race.paused == -1 && Race.game.IsActive == false)
            {
                pause(0, false);
                return;
            }
            else if (Race.networkPaused == false && Tournament.tournamentType == Tournament.TournamentType.XBoxLive && Network.networkSessionActive() == false)
            {
                pause(0, false);
                return;
            }
            else if ((Tournament.tournamentType != Tournament.TournamentType.XBoxLive && Race.paused == -1) || (Tournament.tournamentType == Tournament.TournamentType.XBoxLive && Race.networkPaused == false))
            {
                for (int cameraCounter = 0; cameraCounter < Camera.activeCameras; cameraCounter++)
                {
                    // A disconnected controller pauses for its own player.
                    if (Input.controllerConnected(cameraCounter) == false || Input.stateStart(true, cameraCounter))
                    {
                        pause(cameraCounter, false);
                        break;
                    }
                    else if (Input.stateBack(true, cameraCounter))
                    {
                        pause(cameraCounter, true);
                    }
                }
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive && Race.networkPaused)
            {
                // Resuming is only possible while the session is still alive.
                if (Network.networkSessionActive() && (Input.stateStart(true, 0) || Input.stateA(true, 0)))
                {
                    unpause();
                }
                else if (Input.stateBack(true, 0) || Input.stateB(true, 0))
                {
                    if (Network.networkSessionActive())
                    {
                        Message.setMessage("End Network Session", "Are you sure you want to end the network session?", "Yes", "No", 0, true, true, quitNetworkTournament, null);
                    }
                    else
                    {
                        quitNetworkTournament();
                    }
                }
            }

            // The first disconnected controller is handed to ControllerDisconnect.
            for (int c = 0; c < Camera.activeCameras; c++)
            {
                if (Input.controllerConnected(c) == false)
                {
                    ControllerDisconnect.playerIndex = c;
                    break;
                }
            }
        }
        /// <summary>
        /// Asks the pausing player, passed as paused, to confirm before returnToMainMenu; pause
        /// menus only open offline, so there is no network case.
        /// </summary>
        private static void confirmReturnToMainMenu()
        {
            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                Message.setMessage("Quit Grand Prix", "Are you sure you want to quit this race and the Grand Prix tournament?", "Yes", "No", paused, true, true, returnToMainMenu, null);
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.QuickRace)
            {
                Message.setMessage("Quit Quick Race", "Are you sure you want to quit this race and the Quick Race tournament?", "Yes", "No", paused, true, true, returnToMainMenu, null);
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
            {
                Message.setMessage("Quit Test Drive", "Are you sure you want to quit the test drive?", "Yes", "No", paused, true, true, returnToMainMenu, null);
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
            {
                Message.setMessage("Quit Time Trial", "Are you sure you want to quit this race and the Time Trial tournament?", "Yes", "No", paused, true, true, returnToMainMenu, null);
            }
        }

        private static void confirmExitGame()
        {
            // Exit goes through exitGame, which saves first.
            Message.setMessage("Exit Game", "Are you sure you want to exit the game and return to the XBox 360 Dashboard?", "Yes", "No", paused, true, true, exitGame, null);
        }

        /// <summary>
        /// Leaves a race part-way: clears the pause, silences cars, saves camera angles, stops the
        /// ghost and power-ups, undoes the particle and avatar pause and returns to the title
        /// screen.
        /// </summary>
        private static void returnToMainMenu()
        {
            paused = -1;

            for (int c = 0; c < carsInThisRace; c++)
            {
                Race.cars[c].carEngineSoundEffectInstance.Stop();
                Race.cars[c].carSkidSoundEffectInstance.Stop();
                Race.cars[c].forcefieldSoundEffectInstance.Stop();
                Race.cars[c].avatar.deactivate();
                Race.cars[c].networkAvatar.deactivate();
            }

            updateCameraAnglesAndSave();

            GhostCar.disableGhostCar();

            Powerups.endRace();

            // Pause stopped particles and avatars, so they are restarted here rather than left
            // paused for later screens.
            ParticleEngine3D.unpause();
            Avatar.unpause();

            TitleScreen.returnToTitleScreen(false, true, false, true);
        }

        /// <summary>
        /// Saves camera angles and the stored data before quitting.
        /// </summary>
        private static void exitGame()
        {
            updateCameraAnglesAndSave();

            game.Exit();
        }

        /// <summary>
        /// Stores each local player's current camera angle, in the gamer's record when signed in
        /// and otherwise in nonSignedInPlayerCameraAngles, then always saves.
        /// </summary>
        private static void updateCameraAnglesAndSave()
        {
            for (int c = 0; c < Camera.activeCameras; c++)
            {
                if (Input.playerSignedIn(c))
                {
                    for (int i = 0; i < TitleScreen.storageStructure.gamerTags.Count; i++)
                    {
                        if (TitleScreen.storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(c))
                        {
                            // In network races the local car is not at slot c, so the angle comes
                            // from the only Human car.
                            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            {
                                for (int carCounter = 0; carCounter < Race.carsInThisRace; carCounter++)
                                {
                                    if (Race.cars[carCounter].carType == Car.CarType.Human)
                                    {
                                        TitleScreen.storageStructure.cameraAngles[i] = (byte)Race.cars[carCounter].cameraAngle;
                                        break;
                                    }
                                }
                                break;
                            }
                            else
                            {
                                TitleScreen.storageStructure.cameraAngles[i] = (byte)cars[c].cameraAngle;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Kept in memory for the same controller slot in the next reset.
                    nonSignedInPlayerCameraAngles[c] = cars[c].cameraAngle;
                }
            }
            TitleScreen.save();
        }

        /// <summary>
        /// Adds one entry to every per-gamer list, so a gamer's data shares one index across all
        /// lists; leaving any list out would misalign them. The templates are cloned, giving each
        /// gamer an own array.
        /// </summary>
        private static void addGamerTagToStorage(string gamerTag)
        {
            TitleScreen.storageStructure.gamerTags.Add(gamerTag);
            TitleScreen.storageStructure.cameraAngles.Add(0);
            TitleScreen.storageStructure.grandPrixTournamentPoints.Add((byte[,])blankGrandPrixTournamentPointsArray.Clone());
            TitleScreen.storageStructure.grandPrixTournamentPositions.Add((byte[,])blankGrandPrixTournamentPositionsArray.Clone());
            TitleScreen.storageStructure.timeTrialTournamentTimes.Add((long[,])blankTimeTrialTournamentArray.Clone());
            TitleScreen.storageStructure.stars.Add(0);
            TitleScreen.storageStructure.grandPrixRaces.Add(0);
            TitleScreen.storageStructure.grandPrixWins.Add(0);
            TitleScreen.storageStructure.timeTrialRaces.Add(0);
            TitleScreen.storageStructure.timeTrialWins.Add(0);
            TitleScreen.storageStructure.quickRaces.Add(0);
            TitleScreen.storageStructure.quickRaceWins.Add(0);
            TitleScreen.storageStructure.networkRaces.Add(0);
            TitleScreen.storageStructure.networkWins.Add(0);
            TitleScreen.storageStructure.qualifyingLaps.Add(0);
            TitleScreen.storageStructure.polePositions.Add(0);
        }

        /// <summary>
        /// Records best tournament results for signed-in players and saves only when something
        /// changed; mirrorAndReverse picks column 0 to 3.
        /// </summary>
        private static void updateTournamentWins()
        {
            int mirrorAndReverse = (Race.mirrorMode ? 1 : 0) + (Race.reverseMode ? 2 : 0);
            bool updated = false;

            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                // Only the first four slots can be local players.
                for (int c = 0; c < 4; c++)
                {
                    if (Race.cars[c].carType == Car.CarType.Human && Input.playerSignedIn(c))
                    {
                        for (int i = 0; i < TitleScreen.storageStructure.gamerTags.Count; i++)
                        {
                            if (TitleScreen.storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(c))
                            {
                                // Higher points replace the stored best.
                                if (Tournament.tournamentPoints[c] > TitleScreen.storageStructure.grandPrixTournamentPoints[i][Race.CC, mirrorAndReverse])
                                {
                                    TitleScreen.storageStructure.grandPrixTournamentPoints[i][Race.CC, mirrorAndReverse] = (byte)Tournament.tournamentPoints[c];
                                    updated = true;
                                }
                                // A better place replaces the stored one; the first tournament win
                                // for this CC and mode also earns a star.
                                if (Tournament.tournamentPositions[c] < TitleScreen.storageStructure.grandPrixTournamentPositions[i][Race.CC, mirrorAndReverse])
                                {
                                    if (Tournament.tournamentPositions[c] == 0 && TitleScreen.storageStructure.grandPrixTournamentPositions[i][Race.CC, mirrorAndReverse] != 0)
                                    {
                                        TitleScreen.storageStructure.stars[i]++;
                                    }

                                    TitleScreen.storageStructure.grandPrixTournamentPositions[i][Race.CC, mirrorAndReverse] = (byte)Tournament.tournamentPositions[c];
                                    updated = true;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial && Input.playerSignedIn(0))
            {
                for (int i = 0; i < TitleScreen.storageStructure.gamerTags.Count; i++)
                {
                    if (TitleScreen.storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(0))
                    {
                        // Time Trial: a lower total time replaces the best, and the first
                        // completion earns a star.
                        if (Tournament.tournamentTotalTimes[0] < TitleScreen.storageStructure.timeTrialTournamentTimes[i][Race.CC, mirrorAndReverse])
                        {
                            if (TitleScreen.storageStructure.timeTrialTournamentTimes[i][Race.CC, mirrorAndReverse] == long.MaxValue)
                            {
                                TitleScreen.storageStructure.stars[i]++;
                            }

                            TitleScreen.storageStructure.timeTrialTournamentTimes[i][Race.CC, mirrorAndReverse] = Tournament.tournamentTotalTimes[0];
                            updated = true;
                        }
                        break;
                    }
                }
            }

            if (updated)
            {
                TitleScreen.save();
            }
        }

        /// <summary>
        /// Clears power-ups and, only in On mode, adds a box at each of the track's positions.
        /// </summary>
        public static void addPowerupBoxesForCurrentTrack()
        {
            Powerups.reset();
            if (Race.powerups == PowerupModes.On)
            {
                for (int c = 0; c < TrackConstants.powerupPositions[Race.track].Length; c++)
                {
                    Powerups.addPowerupBox(c, TrackConstants.powerupPositions[Race.track][c]);
                }
            }
        }

        /// <summary>
        /// Reads a car's ready packet into the tournament tables at the sender's index; once every
        /// car has reported it ranks the tournament and ends the wait.
        /// </summary>
        private static void receviedRaceReadyNotification(PacketReader packetReader, int senderIndex)
        {
            // An unknown sender is ignored.
            if (senderIndex == -1)
            {
                return;
            }

            short receivedPoints = packetReader.ReadInt16();
            // Negative points are stored as 0.
            Tournament.tournamentPoints[senderIndex] = receivedPoints < 0 ? 0 : receivedPoints;
            for (int c = 0; c < 8; c++)
            {
                Tournament.tournamentFinishingPositions[senderIndex, c] = packetReader.ReadInt16();
            }
            Tournament.tournamentTotalTimes[senderIndex] = packetReader.ReadInt64();
            Tournament.tournamentTotalFastestLaps[senderIndex] = packetReader.ReadInt16();
            
            // Recent form is replaced, not appended to.
            Tournament.tournamentRecentForm[senderIndex].Clear();
            int count = packetReader.ReadByte();
            for (int c = 0; c < count; c++)
            {
                byte recentFormPosition = packetReader.ReadByte();
                // Only places from 1 to the number of position colours are kept, since Draw picks
                // colours by place - 1.
                if (recentFormPosition >= 1 && recentFormPosition <= Car.racePositionColours.Length)
                {
                    Tournament.tournamentRecentForm[senderIndex].Add(recentFormPosition);
                }
            }
            
            // The last field of the packet.
            Race.networkCarStars[senderIndex] = packetReader.ReadByte();

            // Each packet counts one car; the race starts when the count reaches the field size.
            Race.waitingForNetworkCars++;
            if (Race.waitingForNetworkCars == Race.carsInThisRace)
            {
                for (int c = 0; c < carsInThisRace; c++)
                {
                    // Tournament rank: more points first; ties go to more first places, then more
                    // second places and so on, then lower total time, then lower index. Example:
                    // equal points with 2 wins against 1 ranks higher.
                    Tournament.tournamentPositions[c] = carsInThisRace - 1;
                }
                for (int c = 0; c < carsInThisRace; c++)
                {
                    for (int d = 0; d < carsInThisRace; d++)
                    {
                        if (c != d)
                        {
                            if (Tournament.tournamentPoints[c] > Tournament.tournamentPoints[d])
                            {
                                Tournament.tournamentPositions[c]--;
                            }
                            else if (Tournament.tournamentPoints[c] == Tournament.tournamentPoints[d])
                            {
                                bool tiedOnFinishingPositions = true;
                                for (int e = 0; e < 8; e++)
                                {
                                    if (Tournament.tournamentFinishingPositions[c, e] > Tournament.tournamentFinishingPositions[d, e])
                                    {
                                        Tournament.tournamentPositions[c]--;
                                        tiedOnFinishingPositions = false;
                                        break;
                                    }
                                    else if (Tournament.tournamentFinishingPositions[c, e] < Tournament.tournamentFinishingPositions[d, e])
                                    {
                                        tiedOnFinishingPositions = false;
                                        break;
                                    }
                                }
                                if (tiedOnFinishingPositions)
                                {
                                    if (Tournament.tournamentTotalTimes[c] < Tournament.tournamentTotalTimes[d] || (Tournament.tournamentTotalTimes[c] == Tournament.tournamentTotalTimes[d] && c < d))
                                    {
                                        Tournament.tournamentPositions[c]--;
                                    }
                                }
                            }
                        }
                    }
                }

                // Stops the timeout in Update.
                networkWait = 0;
                Network.fixNetworkState();
                DrawCars.setCarTextureImages();
            }
        }

        /// <summary>
        /// Leaves a network tournament with the same cleanup as returnToMainMenu, minus clearing
        /// paused and the ghost car, ending the network session before going to the title screen.
        /// </summary>
        private static void quitNetworkTournament()
        {
            for (int c = 0; c < carsInThisRace; c++)
            {
                Race.cars[c].carEngineSoundEffectInstance.Stop();
                Race.cars[c].carSkidSoundEffectInstance.Stop();
                Race.cars[c].forcefieldSoundEffectInstance.Stop();
                Race.cars[c].avatar.deactivate();
                Race.cars[c].networkAvatar.deactivate();
            }

            updateCameraAnglesAndSave();

            Powerups.endRace();

            ParticleEngine3D.unpause();
            Avatar.unpause();

            // The session is ended before the title screen is shown.
            Network.endNetworkSession();
            TitleScreen.returnToTitleScreen(false, true, false, true);
        }

        /// <summary>
        /// Continue is only accepted more than 20 frames after pausing.
        /// </summary>
        private static bool allowDelayBeforeUnpause()
        {
            return Race.pauseCounter > 20;
        }

        /// <summary>
        /// Given to the Continue item together with unpause; its body is empty.
        /// </summary>
        private static void unpauseWhenDisabled()
        {

        }
    }
}
