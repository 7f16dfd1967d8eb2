/*
 * Keeps two per-group score tables for the game and spreads the shared one between consoles over
 * network sessions. The shared table is a fixed array of scoresPerGroup slots per group. The local
 * table is a set of growing lists, and a new player is only added while there is room under
 * scoresPerGroup. Update, on the game thread, runs a search, join and host cycle and restarts it
 * after a random number of passes. A background thread drains the queues of registered scores,
 * received packets and send recipients, merges received tables into the shared one and performs
 * saves. The two threads share static fields, those queues and a save flag whose values 0 to 3
 * step a save from request to completion.
 */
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
using System.Threading;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// Game component whose state is all static, so the worker thread, the network callbacks and
    /// the static entry points all see the same tables and queues.
    /// </summary>
    public class OnlineScores : DrawableGameComponent
    {
        /// <summary>
        /// Written into both guard fields of every new OnlineScoresStructure and passed to
        /// storage.addFilename together with the file name.
        /// </summary>
        private const int storageUniqueCode = 1000007;
        /// <summary>
        /// Packet type bytes: 255 leads a packet holding the full shared table, and 254 leads the
        /// reply confirming that such a packet arrived.
        /// </summary>
        private const byte networkScoreDataCode = 255;
        private const byte networkScoreDataReceivedCode = 254;

        /// <summary>
        /// Everything saved to and loaded from the scores file as one value;
        /// loadOnlineScoresDelegate replaces it whole.
        /// </summary>
        public struct OnlineScoresStructure
        {
            public int uniqueCode;
            /// <summary>
            /// Shared table indexed [group, slot], with slot 0 the best. Empty slots hold the worst
            /// possible score and an empty name, so any real score ranks above them. Dates and then
            /// names break ties.
            /// </summary>
            public int[,] highScoreScores;
            public string[,] highScoreNames;
            public DateTime[,] highScoreDates;
            /// <summary>
            /// Local table: one list per group, with the three lists of a group kept parallel by
            /// index and sorted best first.
            /// </summary>
            public List<int>[] localHighScoreScores;
            public List<string>[] localHighScoreNames;
            public List<DateTime>[] localHighScoreDates;
            public int uniqueCode2;

            /// <summary>
            /// Reads the static scoreGroups, scoresPerGroup and higherScoresAreBetter, so the
            /// OnlineScores constructor must assign them before building an instance. A default
            /// instance made without this constructor has null arrays.
            /// </summary>
            public OnlineScoresStructure(bool newInstance)
            {
                uniqueCode = storageUniqueCode;
                uniqueCode2 = storageUniqueCode;

                highScoreScores = new int[scoreGroups, scoresPerGroup];
                highScoreNames = new string[scoreGroups, scoresPerGroup];
                highScoreDates = new DateTime[scoreGroups, scoresPerGroup];
                for (int currentGroup = 0; currentGroup < scoreGroups; currentGroup++)
                {
                    for (int currentSlot = 0; currentSlot < scoresPerGroup; currentSlot++)
                    {
                        // Empty-slot sentinel: Int32.MinValue when higher scores win and
                        // Int32.MaxValue otherwise. mergeScores and the insertion code both
                        // recognise an empty slot by this value.
                        highScoreScores[currentGroup, currentSlot] = higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue;
                        highScoreNames[currentGroup, currentSlot] = "";
                        highScoreDates[currentGroup, currentSlot] = DateTime.MinValue;
                    }
                }

                localHighScoreScores = new List<int>[scoreGroups];
                localHighScoreNames = new List<string>[scoreGroups];
                localHighScoreDates = new List<DateTime>[scoreGroups];
                for (int currentGroup = 0; currentGroup < scoreGroups; currentGroup++)
                {
                    localHighScoreScores[currentGroup] = new List<int>();
                    localHighScoreNames[currentGroup] = new List<string>();
                    localHighScoreDates[currentGroup] = new List<DateTime>();
                }
            }
        }

        /// <summary>
        /// Table shape and ranking direction, set once by the constructor and read by every
        /// ranking, merge and packet loop.
        /// </summary>
        private static int scoreGroups;
        private static int scoresPerGroup;
        private static bool higherScoresAreBetter;
        private static NetworkSessionType networkSessionType;

        public static OnlineScoresStructure onlineScoresStructure;
        /// <summary>
        /// Two-row merge buffers sized to one group. Row 0 holds a group read from a packet and row
        /// 1 a copy of the same group of the shared table; mergeScores reads both and may blank
        /// entries in either.
        /// </summary>
        private static int[,] highScoreScoresToBeMerged;
        private static string[,] highScoreNamesToBeMerged;
        private static DateTime[,] highScoreDatesToBeMerged;

        /// <summary>
        /// Numbers of Update passes to stay joined (720 to 1079) or hosting (1440 to 2159) before
        /// the cycle restarts. Random.Next(n) adds 0 to n-1, and because these are static readonly
        /// the values are drawn once per run.
        /// </summary>
        private readonly static int timeToRemainJoinedToAGame = (60 * 12) + UsefulStuff.random.Next(60 * 6);
        private readonly static int timeToHostAGame = (60 * 24) + UsefulStuff.random.Next(60 * 12);

        /// <summary>
        /// 0 means syncing is off. enableSync sets it to 1, and each Update pass that reaches the
        /// state machine adds 1, so any value above 1 means a search has already been issued.
        /// </summary>
        private static int syncOnlineScores = 0;
        private enum OnlineScoreNetworkState { Searching, Joining, Hosting };
        private static OnlineScoreNetworkState onlineScoreNetworkState = OnlineScoreNetworkState.Searching;
        /// <summary>
        /// Per-phase step counter for Update: passes waited after findGames, or passes spent joined
        /// or hosting. gamerJoined and the receive path set it back to 1.
        /// </summary>
        private static int counter = 0;
        /// <summary>
        /// Slot 0 is set to 0 and the rest to null in the constructor. The same object is passed to
        /// findGames as the search filter and to hostGame as the hosted session's properties.
        /// </summary>
        private static NetworkSessionProperties networkSessionPropertiesOnlineHighscores = new NetworkSessionProperties();
        /// <summary>
        /// Created here and started at the end of the constructor; it runs until terminateThreads
        /// is set on exit.
        /// </summary>
        private static Thread sendReceiveRegisterAnSaveThread = new Thread(new ThreadStart(sendReceiveRegisterAnSaveThreadMethod));
        /// <summary>
        /// Queues shared by the network callbacks and the worker. Every add, remove and clear takes
        /// a lock on the list itself.
        /// </summary>
        private static List<PacketReader> receiveDataPacketReaders = new List<PacketReader>();
        private static List<NetworkGamer> sendDataRecipients = new List<NetworkGamer>();
        private static bool terminateThreads = false;
        /// <summary>
        /// Newest-first log drawn by Draw when diagnostics is on; each entry ends with '*'.
        /// </summary>
        private static string diagnosticsString = "";
        public static bool diagnostics = false;

        private struct RegisterScoreStructure
        {
            public int playerIndex;
            public int scoreGroup;
            public int score;
            public DateTime currentDateTime;

            public RegisterScoreStructure(int playerIndex, int scoreGroup, int score, DateTime currentDateTime)
            {
                this.playerIndex = playerIndex;
                this.scoreGroup = scoreGroup;
                this.score = score;
                this.currentDateTime = currentDateTime;
            }
        }

        /// <summary>
        /// Save state: 0 means nothing pending, 1 waits for a lull in input, 2 tells the worker to
        /// save, and 3 waits for the storage device to go idle before returning to 0.
        /// </summary>
        private static int saveRequired = 0;
        /// <summary>
        /// Scores handed over by registerScore; the worker processes and removes them in arrival
        /// order.
        /// </summary>
        private static List<RegisterScoreStructure> registerScoreQueue = new List<RegisterScoreStructure>();

        private static Storage storage;
        private static int storageFilenameIndex;

        /// <summary>
        /// Gamer tags whose consoles confirmed receipt of this console's table. Joining skips hosts
        /// with these tags and gamerJoined sends nothing to them. The list is cleared whenever a
        /// new score changes the shared table, so every console gets the table again.
        /// </summary>
        private static List<string> gamerTagsWhoHaveBeenSentScores = new List<string>();
        private static int indexOfGameBeingJoined;
        /// <summary>
        /// Hosts whose sessions failed to join. Joining skips them until the next Hosting phase
        /// clears the list.
        /// </summary>
        private static List<string> gamerTagsWhoseGamesCannotBeJoined = new List<string>();
        private static string lastGamerTagAttemptedToJoin;

        /// <summary>
        /// Statics are assigned before the tables are built, because OnlineScoresStructure's
        /// constructor reads them. Handlers and the worker thread are set up last, once every field
        /// they touch is ready.
        /// </summary>
        public OnlineScores(Game game, int scoreGroups, int scoresPerGroup, bool higherScoresAreBetter, Storage storage, NetworkSessionType networkSessionType) : base(game)
        {
            OnlineScores.scoreGroups = scoreGroups;
            OnlineScores.scoresPerGroup = scoresPerGroup;
            OnlineScores.higherScoresAreBetter = higherScoresAreBetter;
            OnlineScores.networkSessionType = networkSessionType;
            OnlineScores.storage = storage;
            onlineScoresStructure = new OnlineScoresStructure(true);

            // Both rows of the merge buffers start as empty slots, so a packet that stops early
            // leaves sentinels rather than stale values.
            highScoreScoresToBeMerged = new int[2, scoresPerGroup];
            highScoreNamesToBeMerged = new string[2, scoresPerGroup];
            highScoreDatesToBeMerged = new DateTime[2, scoresPerGroup];
            for (int currentSlot = 0; currentSlot < scoresPerGroup; currentSlot++)
            {
                for (int currentHighScoreIndex = 0; currentHighScoreIndex < 2; currentHighScoreIndex++)
                {
                    highScoreScoresToBeMerged[currentHighScoreIndex, currentSlot] = higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue;
                    highScoreNamesToBeMerged[currentHighScoreIndex, currentSlot] = "";
                    highScoreDatesToBeMerged[currentHighScoreIndex, currentSlot] = DateTime.MinValue;
                }
            }

            // Registers the scores file with the storage helper. The load delegate replaces
            // onlineScoresStructure with what was read, and the save delegate hands the current
            // value back.
            storageFilenameIndex = storage.addFilename("onlinescores.dat", storageUniqueCode, typeof(OnlineScoresStructure), loadOnlineScoresDelegate, saveOnlineScoresDelegate, 1);

            // Only the first property gets a value; the others stay null.
            for (int count = 0; count < OnlineScores.networkSessionPropertiesOnlineHighscores.Count; count++)
            {
                if (count == 0)
                {
                    OnlineScores.networkSessionPropertiesOnlineHighscores[count] = 0;
                }
                else
                {
                    OnlineScores.networkSessionPropertiesOnlineHighscores[count] = null;
                }
            }

            // Incoming packets led by 255 go to onlineScoreDataReceived, and those led by 254 go
            // to onlineScoreDataReceivedConfirmed.
            Network.addReadDataDelegateFunction(networkScoreDataCode, new Network.ReadData(onlineScoreDataReceived), false, false);
            Network.addReadDataDelegateFunction(networkScoreDataReceivedCode, new Network.ReadData(onlineScoreDataReceivedConfirmed), false, false);

            OnlineScores.sendReceiveRegisterAnSaveThread.Start();

            // On exit the flag ends the worker loop.
            Game1.addOnExitingDelegateFunction(setTerminateThreadsFlag);
        }

        private static void loadOnlineScoresDelegate(object o)
        {
            onlineScoresStructure = (OnlineScoresStructure)o;
        }

        private static object saveOnlineScoresDelegate()
        {
            return OnlineScores.onlineScoresStructure;
        }

        /// <summary>
        /// Moves a requested save from state 1 to 2, then drives the search, join and host cycle
        /// one step per call once the gate below lets it through. Each phase keeps its progress in
        /// counter, which every phase change resets to 0.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (saveRequired == 1)
            {
                // Saves waiting for input only proceed outside a race, or when
                // allHumanCarsFinishedCounter is -1.
                if (Game1.gameState != Game1.GameState.InGame || Race.allHumanCarsFinishedCounter == -1)
                {
                    // Fires exactly 15 frames after the last button press. The second clause also
                    // fires every 36000 frames (60*60*10) with no input, but only when player 0
                    // has a controller, has one particular gamer tag and is allowed online.
                    if (Input.framesSinceLastButtonPress == 15 || (Input.framesSinceLastButtonPress > 0 && (Input.framesSinceLastButtonPress % (60 * 60 * 10)) == 0 && Input.playerControllers[0] != -1 && Input.getGamerTagPlayerIndex(0) == "Example Tester" && Network.playerAllowedOnline(0)))
                    {
                        saveRequired = 2;
                    }
                }
            }

            // Holds the cycle while syncing is off, the network layer is busy, content is loading,
            // or the worker has queued work or a save at state 2 or 3. This keeps session changes
            // from overlapping sends, merges or saves. It is also where a finished save is
            // cleared: state 3 returns to 0 once the title screen's storage device is idle.
            if (syncOnlineScores == 0 || Network.networkState != Network.NetworkState.Idle || Game1.gameState == Game1.GameState.LoadingContent || sendDataRecipients.Count > 0 || receiveDataPacketReaders.Count > 0 || saveRequired > 1 || registerScoreQueue.Count > 0)
            {
                if (saveRequired == 3 && TitleScreen.storage.storageDeviceState == Storage.StorageDeviceState.Idle)
                {
                    saveRequired = 0;
                }
                base.Update(gameTime);
                return;
            }

            // From the second pass on a search has been issued. If neither a session nor a result
            // list exists any more, the cycle stops until enableSync is called again.
            if (syncOnlineScores > 1 && Network.networkSessionActive() == false && Network.availableNetworkSessionCollection == null)
            {
                syncOnlineScores = 0;
                base.Update(gameTime);
                return;
            }

            // Counts gated passes; the value itself is only compared with 0 and 1.
            syncOnlineScores++;

            if (onlineScoreNetworkState == OnlineScoreNetworkState.Searching)
            {
                // The pass with counter 0 issues findGames for signed-in gamer 0. Passes 2 to 10
                // raise counter to 10, and pass 11 switches to Joining, so the search gets eleven
                // passes to produce results.
                if (counter == 0)
                {
                    Network.findGames(OnlineScores.networkSessionType, new List<SignedInGamer> { Input.signedInGamer(0) }, networkSessionPropertiesOnlineHighscores, null, null);
                    counter = 1;
                }
                else if (counter < 10)
                {
                    counter++;
                }
                else if (counter == 10)
                {
                    onlineScoreNetworkState = OnlineScoreNetworkState.Joining;
                    indexOfGameBeingJoined = 0;
                    counter = 0;
                }
            }
            else if (onlineScoreNetworkState == OnlineScoreNetworkState.Joining)
            {
                // With no result list there is nothing to join, so syncing stops.
                if (Network.availableNetworkSessionCollection == null)
                {
                    disableSync();
                }
                else
                {
                    if (counter == 0)
                    {
                        // Joins the first listed session whose host has neither confirmed this
                        // console's table nor failed to join before. indexOfGameBeingJoined is
                        // stored 1-based for Draw's "JOINING n/total".
                        for (int count = 0; count < Network.availableNetworkSessionCollection.Count; count++)
                        {
                            if (gamerTagsWhoHaveBeenSentScores.IndexOf(Network.availableNetworkSessionCollection[count].HostGamertag) == -1 && gamerTagsWhoseGamesCannotBeJoined.IndexOf(Network.availableNetworkSessionCollection[count].HostGamertag) == -1)
                            {
                                indexOfGameBeingJoined = count + 1;
                                counter = 1;
                                diagnosticsString = "";
                                lastGamerTagAttemptedToJoin = Network.availableNetworkSessionCollection[count].HostGamertag;
                                Network.joinGame(Network.availableNetworkSessionCollection[count], null, failedToJoinOnlineScoresGame, gamerJoined, null, false, false, false);
                                break;
                            }
                        }
                        // Every listed host was skipped, so this console hosts instead; counter
                        // stays 0 for Hosting's first pass.
                        if (counter == 0)
                        {
                            onlineScoreNetworkState = OnlineScoreNetworkState.Hosting;
                        }
                    }
                    else
                    {
                        // Counts passes while joined. Because gamerJoined and received packets set
                        // counter back to 1, the limit is only reached after that many passes
                        // without such activity. disableSync followed by enableSync then ends the
                        // session and starts again from Searching.
                        counter++;
                        if (counter == timeToRemainJoinedToAGame)
                        {
                            disableSync();
                            enableSync();
                        }
                    }
                }
            }
            else if (onlineScoreNetworkState == OnlineScoreNetworkState.Hosting)
            {
                // As in Joining, a missing result list on the first pass stops syncing.
                if (counter == 0 && Network.availableNetworkSessionCollection == null)
                {
                    disableSync();
                }
                else
                {
                    if (counter == 0)
                    {
                        // disableSync is handed to hostGame as one of its callbacks and
                        // gamerJoined as the arrival callback. Clearing the failed-join list here
                        // lets those hosts be tried again in the next cycle.
                        Network.hostGame(OnlineScores.networkSessionType, 31, new List<SignedInGamer> { Input.signedInGamer(0) }, 1, networkSessionPropertiesOnlineHighscores, null, disableSync, gamerJoined, null, false, false, true, false);
                        counter = 1;
                        diagnosticsString = "";
                        gamerTagsWhoseGamesCannotBeJoined.Clear();
                    }
                    else
                    {
                        counter++;
                        // Same timed restart as Joining, with the longer hosting limit.
                        if (counter == timeToHostAGame)
                        {
                            disableSync();
                            enableSync();
                        }
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Does nothing in trial mode or while syncing is already on. System link needs gamer 0
        /// signed in, and player match needs gamer 0 allowed online. Starting resets the cycle to
        /// Searching with counter 0.
        /// </summary>
        public static void enableSync()
        {
            if (!Guide.IsTrialMode && syncOnlineScores == 0)
            {
                if ((OnlineScores.networkSessionType == NetworkSessionType.SystemLink && Input.playerSignedIn(0)) || (OnlineScores.networkSessionType == NetworkSessionType.PlayerMatch && Network.playerAllowedOnline(0) && true))
                {
                    syncOnlineScores = 1;
                    onlineScoreNetworkState = OnlineScoreNetworkState.Searching;
                    counter = 0;
                }
            }
        }

        /// <summary>
        /// Marks syncing off before ending the session. While syncOnlineScores is 0 the worker
        /// clears both network queues on every pass.
        /// </summary>
        public static void disableSync()
        {
            syncOnlineScores = 0;
            Network.endNetworkSession();
        }

        /// <summary>
        /// True from enableSync until disableSync, or until Update finds the session and result
        /// list both gone.
        /// </summary>
        public static bool isActive()
        {
            return syncOnlineScores > 0 ? true : false;
        }

        /// <summary>
        /// Queues the packet reader for the worker, which does the parsing. When the sender is
        /// known (index not -1), it replies at once with code 254 and gamer 0's gamer tag; the
        /// sender records that tag in onlineScoreDataReceivedConfirmed.
        /// </summary>
        public static void onlineScoreDataReceived(PacketReader packetReader, int senderIndex)
        {
            lock (receiveDataPacketReaders)
                receiveDataPacketReaders.Add(packetReader);
            if (senderIndex != -1)
            {
                Network.packetWriter.Write(networkScoreDataReceivedCode);
                Network.packetWriter.Write(Input.getGamerTagPlayerIndex(0));
                Network.sendData(SendDataOptions.Reliable, Network.networkSession.AllGamers[senderIndex]);
                if (diagnostics)
                    diagnosticsString = "SC*" + diagnosticsString;
            }
        }

        /// <summary>
        /// Handles one kind of work per pass, in priority order: registered scores, then received
        /// tables, then sends, then a pending save. It sleeps 100 ms only when none of these is
        /// waiting.
        /// </summary>
        private static void sendReceiveRegisterAnSaveThreadMethod()
        {
            // Pins the worker to hardware thread 5 through the Xbox 360 form of
            // SetProcessorAffinity.
            Thread.CurrentThread.SetProcessorAffinity(new int[1] { 5 });
            while (terminateThreads == false)
            {
                // While syncing is off, queued packets and recipients are dropped each pass, so
                // none of them is handled after a later restart.
                if (syncOnlineScores == 0)
                {
                    lock (receiveDataPacketReaders)
                        receiveDataPacketReaders.Clear();
                    lock (sendDataRecipients)
                        sendDataRecipients.Clear();
                }

                if (receiveDataPacketReaders.Count == 0 && sendDataRecipients.Count == 0 && registerScoreQueue.Count == 0 && saveRequired != 2)
                {
                    Thread.Sleep(100);
                }
                else if (registerScoreQueue.Count > 0) //Local score data
                {
                    bool localHighScorePlayerDataHasChanged = false;
                    bool highScorePlayerDataHasChanged = false;
                    // The queue lock covers the whole batch, so registerScore blocks until the
                    // batch ends.
                    lock (registerScoreQueue)
                    while (registerScoreQueue.Count > 0)
                    {
                        int playerIndex = registerScoreQueue[0].playerIndex;
                        int scoreGroup = registerScoreQueue[0].scoreGroup;
                        int score = registerScoreQueue[0].score;
                        DateTime currentDateTime = registerScoreQueue[0].currentDateTime;
                        // Scores of players no longer signed in are dropped without being
                        // recorded.
                        if (Input.playerSignedIn(playerIndex) == false)
                        {
                            registerScoreQueue.RemoveAt(0);
                            continue;
                        }
                        string gamerTag = Input.getGamerTagPlayerIndex(playerIndex);

                        //Local high scores
                        bool addPlayerInNextHighestPlace = false;
                        // Looks for the player in the local list. If they are present and the new
                        // score is strictly better, it replaces theirs and moves up while it beats
                        // the entry above, with each passed entry sliding down one place.
                        for (int scanIndex = 0; scanIndex < onlineScoresStructure.localHighScoreNames[scoreGroup].Count; scanIndex++)
                        {
                            if (onlineScoresStructure.localHighScoreNames[scoreGroup][scanIndex] == gamerTag)
                            {
                                if ((higherScoresAreBetter && score > onlineScoresStructure.localHighScoreScores[scoreGroup][scanIndex]) || (higherScoresAreBetter == false && score < onlineScoresStructure.localHighScoreScores[scoreGroup][scanIndex]))
                                {
                                    onlineScoresStructure.localHighScoreScores[scoreGroup][scanIndex] = score;
                                    onlineScoresStructure.localHighScoreDates[scoreGroup][scanIndex] = currentDateTime;
                                    // Higher-wins example: list [90 A, 70 B, 50 C] and C scores
                                    // 80. Slot 2 becomes 80. At slot 1, 80 beats 70, so B slides
                                    // to slot 2. At slot 0, 80 does not beat 90, so C lands in
                                    // slot 1, giving [90 A, 80 C, 70 B]. If it beats slot 0 too,
                                    // the currentSlot == 0 branch writes it at the top.
                                    for (int currentSlot = scanIndex - 1; currentSlot >= 0; currentSlot--)
                                    {
                                        if ((higherScoresAreBetter && score > onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot]) || (higherScoresAreBetter == false && score < onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot]))
                                        {
                                            if (currentSlot + 1 < onlineScoresStructure.localHighScoreNames[scoreGroup].Count)
                                            {
                                                onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot + 1] = onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot];
                                                onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot + 1] = onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot];
                                                onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot + 1] = onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot];
                                            }
                                            else
                                            {
                                                onlineScoresStructure.localHighScoreNames[scoreGroup].Add(onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot]);
                                                onlineScoresStructure.localHighScoreScores[scoreGroup].Add(onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot]);
                                                onlineScoresStructure.localHighScoreDates[scoreGroup].Add(onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot]);
                                            }
                                        }
                                        else
                                        {
                                            if (currentSlot + 1 < onlineScoresStructure.localHighScoreNames[scoreGroup].Count)
                                            {
                                                onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot + 1] = gamerTag;
                                                onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot + 1] = score;
                                                onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot + 1] = currentDateTime;
                                            }
                                            else
                                            {
                                                onlineScoresStructure.localHighScoreNames[scoreGroup].Add(gamerTag);
                                                onlineScoresStructure.localHighScoreScores[scoreGroup].Add(score);
                                                onlineScoresStructure.localHighScoreDates[scoreGroup].Add(currentDateTime);
                                            }
                                            break;
                                        }
                                        if (currentSlot == 0)
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup][0] = gamerTag;
                                            onlineScoresStructure.localHighScoreScores[scoreGroup][0] = score;
                                            onlineScoresStructure.localHighScoreDates[scoreGroup][0] = currentDateTime;
                                        }
                                    }
                                    localHighScorePlayerDataHasChanged = true;
                                }
                                // A player already on the list is never added a second time, even
                                // when the score is no better.
                                addPlayerInNextHighestPlace = true;
                                break;
                            }
                        }
                        // New player: walks up from the bottom, sliding down each entry the score
                        // beats, or ties on date while the player's name sorts first. It then
                        // places the player under the first entry they do not beat. Nothing is
                        // written at index scoresPerGroup or beyond, so a full list loses its last
                        // entry, and a score that fails to beat the last entry of a full list is
                        // not added. Example with 3 slots: [90, 70, 50] plus 60 gives [90, 70,
                        // 60].
                        if (addPlayerInNextHighestPlace == false)
                        {
                            for (int currentSlot = onlineScoresStructure.localHighScoreScores[scoreGroup].Count - 1; currentSlot >= 0; currentSlot--)
                            {
                                if ((higherScoresAreBetter && score > onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot]) || (higherScoresAreBetter == false && score < onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot]) || (score == onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot] && currentDateTime == onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot] && String.Compare(gamerTag, onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot]) < 0))
                                {
                                    if (currentSlot < scoresPerGroup - 1)
                                    {
                                        if (onlineScoresStructure.localHighScoreNames[scoreGroup].Count > currentSlot + 1)
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot + 1] = onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot];
                                            onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot + 1] = onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot];
                                            onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot + 1] = onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot];
                                        }
                                        else
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup].Add(onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot]);
                                            onlineScoresStructure.localHighScoreScores[scoreGroup].Add(onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot]);
                                            onlineScoresStructure.localHighScoreDates[scoreGroup].Add(onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot]);
                                        }
                                    }
                                }
                                else
                                {
                                    if (currentSlot < scoresPerGroup - 1)
                                    {
                                        if (onlineScoresStructure.localHighScoreNames[scoreGroup].Count > currentSlot + 1)
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup][currentSlot + 1] = gamerTag;
                                            onlineScoresStructure.localHighScoreScores[scoreGroup][currentSlot + 1] = score;
                                            onlineScoresStructure.localHighScoreDates[scoreGroup][currentSlot + 1] = currentDateTime;
                                        }
                                        else
                                        {
                                            onlineScoresStructure.localHighScoreNames[scoreGroup].Add(gamerTag);
                                            onlineScoresStructure.localHighScoreScores[scoreGroup].Add(score);
                                            onlineScoresStructure.localHighScoreDates[scoreGroup].Add(currentDateTime);
                                        }
                                        addPlayerInNextHighestPlace = true;
                                        break;
                                    }
                                    else
                                    {
                                        addPlayerInNextHighestPlace = true;
                                        break;
                                    }
                                }
                            }
                            // The score beat every entry: it takes the top, or becomes the first
                            // entry of an empty list.
                            if (addPlayerInNextHighestPlace == false)
                            {
                                if (onlineScoresStructure.localHighScoreNames[scoreGroup].Count > 0)
                                {
                                    onlineScoresStructure.localHighScoreNames[scoreGroup][0] = gamerTag;
                                    onlineScoresStructure.localHighScoreScores[scoreGroup][0] = score;
                                    onlineScoresStructure.localHighScoreDates[scoreGroup][0] = currentDateTime;
                                }
                                else
                                {
                                    onlineScoresStructure.localHighScoreNames[scoreGroup].Add(gamerTag);
                                    onlineScoresStructure.localHighScoreScores[scoreGroup].Add(score);
                                    onlineScoresStructure.localHighScoreDates[scoreGroup].Add(currentDateTime);
                                }
                            }
                            // Set for every first-time player, whether or not they made the list,
                            // so a save is queued.
                            localHighScorePlayerDataHasChanged = true;
                        }

                        // On player match only players signed in to Live reach the shared table;
                        // on system link every signed-in player does.
                        if (networkSessionType == NetworkSessionType.PlayerMatch && Input.playerSignedInToLive(playerIndex) == false)
                        {
                            registerScoreQueue.RemoveAt(0);
                            continue;
                        }

                        //Online high scores
                        bool alreadyOnHighScoreList = false;
                        // Scans every slot for the gamer tag, without stopping at a match. If
                        // found with a strictly better score, the entry moves up the same way as
                        // in the local list, overwriting the player's old slot.
                        for (int currentSlot = 0; currentSlot < scoresPerGroup; currentSlot++)
                        {
                            if (onlineScoresStructure.highScoreNames[scoreGroup, currentSlot] == gamerTag)
                            {
                                if ((higherScoresAreBetter && onlineScoresStructure.highScoreScores[scoreGroup, currentSlot] < score) || (higherScoresAreBetter == false && onlineScoresStructure.highScoreScores[scoreGroup, currentSlot] > score))
                                {
                                    bool scoreAdded = false;
                                    for (int scanIndex = currentSlot - 1; scanIndex >= 0; scanIndex--)
                                    {
                                        if ((higherScoresAreBetter && score > onlineScoresStructure.highScoreScores[scoreGroup, scanIndex]) || (higherScoresAreBetter == false && score < onlineScoresStructure.highScoreScores[scoreGroup, scanIndex]))
                                        {
                                            onlineScoresStructure.highScoreNames[scoreGroup, scanIndex + 1] = onlineScoresStructure.highScoreNames[scoreGroup, scanIndex];
                                            onlineScoresStructure.highScoreScores[scoreGroup, scanIndex + 1] = onlineScoresStructure.highScoreScores[scoreGroup, scanIndex];
                                            onlineScoresStructure.highScoreDates[scoreGroup, scanIndex + 1] = onlineScoresStructure.highScoreDates[scoreGroup, scanIndex];
                                        }
                                        else
                                        {
                                            onlineScoresStructure.highScoreNames[scoreGroup, scanIndex + 1] = gamerTag;
                                            onlineScoresStructure.highScoreScores[scoreGroup, scanIndex + 1] = score;
                                            onlineScoresStructure.highScoreDates[scoreGroup, scanIndex + 1] = currentDateTime;
                                            scoreAdded = true;
                                            break;
                                        }
                                    }
                                    if (scoreAdded == false)
                                    {
                                        onlineScoresStructure.highScoreNames[scoreGroup, 0] = gamerTag;
                                        onlineScoresStructure.highScoreScores[scoreGroup, 0] = score;
                                        onlineScoresStructure.highScoreDates[scoreGroup, 0] = currentDateTime;
                                    }

                                    highScorePlayerDataHasChanged = true;
                                }
                                alreadyOnHighScoreList = true;
                            }
                        }
                        // A listed player never gets a second entry; an old score that was not
                        // beaten stays.
                        if (alreadyOnHighScoreList)
                        {
                            registerScoreQueue.RemoveAt(0);
                            continue;
                        }

                        // New player: the same bottom-up insertion as the local list, over the
                        // fixed array. Empty slots hold the worst sentinel, so any real score
                        // passes them. Higher-wins example with 3 slots: [100, 80, empty] plus 90.
                        // Slot 2 is passed without a shift, 80 slides to slot 2, and 100 stops the
                        // walk, so 90 goes to slot 1, giving [100, 90, 80].
                        bool scoreAddedBeforeReachingEndOfArray = false;
                        for (int currentSlot = scoresPerGroup - 1; currentSlot >= 0; currentSlot--)
                        {
                            if ((higherScoresAreBetter && score > onlineScoresStructure.highScoreScores[scoreGroup, currentSlot]) || (higherScoresAreBetter == false && score < onlineScoresStructure.highScoreScores[scoreGroup, currentSlot]) || (score == onlineScoresStructure.highScoreScores[scoreGroup, currentSlot] && currentDateTime == onlineScoresStructure.highScoreDates[scoreGroup, currentSlot] && String.Compare(gamerTag, onlineScoresStructure.highScoreNames[scoreGroup, currentSlot]) < 0))
                            {
                                if (currentSlot < scoresPerGroup - 1)
                                {
                                    onlineScoresStructure.highScoreNames[scoreGroup, currentSlot + 1] = onlineScoresStructure.highScoreNames[scoreGroup, currentSlot];
                                    onlineScoresStructure.highScoreScores[scoreGroup, currentSlot + 1] = onlineScoresStructure.highScoreScores[scoreGroup, currentSlot];
                                    onlineScoresStructure.highScoreDates[scoreGroup, currentSlot + 1] = onlineScoresStructure.highScoreDates[scoreGroup, currentSlot];
                                }
                            }
                            else
                            {
                                if (currentSlot < scoresPerGroup - 1)
                                {
                                    onlineScoresStructure.highScoreNames[scoreGroup, currentSlot + 1] = gamerTag;
                                    onlineScoresStructure.highScoreScores[scoreGroup, currentSlot + 1] = score;
                                    onlineScoresStructure.highScoreDates[scoreGroup, currentSlot + 1] = currentDateTime;
                                    highScorePlayerDataHasChanged = true;
                                    scoreAddedBeforeReachingEndOfArray = true;
                                    break;
                                }
                                else
                                {
                                    // The score did not beat the last slot, so it is not listed
                                    // and nothing changes.
                                    scoreAddedBeforeReachingEndOfArray = true;
                                    break;
                                }
                            }
                        }
                        if (scoreAddedBeforeReachingEndOfArray)
                        {
                            registerScoreQueue.RemoveAt(0);
                            continue;
                        }
                        // Reached only when the score beat every slot, so it takes the top.
                        onlineScoresStructure.highScoreNames[scoreGroup, 0] = gamerTag;
                        onlineScoresStructure.highScoreScores[scoreGroup, 0] = score;
                        onlineScoresStructure.highScoreDates[scoreGroup, 0] = currentDateTime;
                        highScorePlayerDataHasChanged = true;

                        registerScoreQueue.RemoveAt(0);
                    }

                    // A changed shared table must reach everyone again. Clearing the confirmed
                    // list lets Joining and gamerJoined pick those consoles once more.
                    if (highScorePlayerDataHasChanged)
                    {
                        lock (gamerTagsWhoHaveBeenSentScores)
                            gamerTagsWhoHaveBeenSentScores.Clear();
                    }

                    // New registrations request an immediate save (state 2). saveOnlineScores only
                    // changes the state from 0, so a save already waiting at 1 keeps waiting for
                    // input.
                    if (highScorePlayerDataHasChanged || localHighScorePlayerDataHasChanged)
                    {
                        saveOnlineScores(true);
                    }
                }
                else if (receiveDataPacketReaders.Count > 0) //Incoming data from other players
                {
                    // Packet layout, group by group and slot by slot: Int32 score, string name,
                    // then Int64 date ticks read as UTC. This order must match the send loop
                    // below. Each group is merged as soon as it has been read.
                    while (receiveDataPacketReaders.Count > 0)
                    {
                        try
                        {
                            // Running sum of (score mod 10000) over the non-empty received scores,
                            // itself kept mod 10000 and logged as "R:n".
                            int diagnosticsInt = 0;
                            for (int currentScoreGroup = 0; currentScoreGroup < scoreGroups; currentScoreGroup++)
                            {
                                for (int currentSlot = 0; currentSlot < scoresPerGroup; currentSlot++)
                                {
                                    highScoreScoresToBeMerged[0, currentSlot] = receiveDataPacketReaders[0].ReadInt32();
                                    if (diagnostics && highScoreScoresToBeMerged[0, currentSlot] != Int32.MinValue && highScoreScoresToBeMerged[0, currentSlot] != Int32.MaxValue)
                                    {
                                        diagnosticsInt += highScoreScoresToBeMerged[0, currentSlot] % 10000;
                                        diagnosticsInt %= 10000;
                                    }
                                    highScoreNamesToBeMerged[0, currentSlot] = receiveDataPacketReaders[0].ReadString();
                                    highScoreDatesToBeMerged[0, currentSlot] = new DateTime(receiveDataPacketReaders[0].ReadInt64(), DateTimeKind.Utc);
                                }
                                mergeScores(currentScoreGroup);
                            }
                            if (diagnostics)
                                diagnosticsString = "R:" + diagnosticsInt + "*" + diagnosticsString;
                        }
                        catch (Exception e)
                        {
                            if (diagnostics)
                                diagnosticsString = "R: FAIL: " + e.Message + "*" + diagnosticsString;
                        }
                        lock (receiveDataPacketReaders)
                            receiveDataPacketReaders.RemoveAt(0);
                    }

                    // Arriving data restarts the Joining and Hosting stay count.
                    counter = 1;

                    // Merged data waits for an input lull (state 1) instead of saving at once.
                    saveOnlineScores(false);
                }
                else if (sendDataRecipients.Count > 0) //Sending data to other players
                {
                    // The whole shared table follows the 255 code byte and is written once, before
                    // the recipients are served. Its field order is what the receive loop above
                    // reads.
                    Network.packetWriter.Write(networkScoreDataCode);
                    for (int currentScoreGroup = 0; currentScoreGroup < scoreGroups; currentScoreGroup++)
                    {
                        for (int currentSlot = 0; currentSlot < scoresPerGroup; currentSlot++)
                        {
                            Network.packetWriter.Write(onlineScoresStructure.highScoreScores[currentScoreGroup, currentSlot]);
                            Network.packetWriter.Write(onlineScoresStructure.highScoreNames[currentScoreGroup, currentSlot]);
                            Network.packetWriter.Write(onlineScoresStructure.highScoreDates[currentScoreGroup, currentSlot].Ticks);
                        }
                    }

                    while (sendDataRecipients.Count > 0)
                    {
                        try
                        {
                            // A send that throws is only logged, and the recipient is removed
                            // either way, so one failure does not stall the queue.
                            Network.sendData(SendDataOptions.Reliable, sendDataRecipients[0]);
                            if (diagnostics)
                                diagnosticsString = "S:" + sendDataRecipients[0].Gamertag + "*" + diagnosticsString;
                        }
                        catch (Exception e)
                        {
                            if (diagnostics)
                                diagnosticsString = "S: FAIL: " + e.Message + "*" + diagnosticsString;
                        }
                        lock (sendDataRecipients)
                            sendDataRecipients.RemoveAt(0);
                    }
                }
                else if (saveRequired == 2)
                {
                    // The save runs on this thread. State 3 then makes Update wait for the storage
                    // device to go idle before resetting to 0.
                    storage.save(storageFilenameIndex);
                    saveRequired = 3;
                }
            }
        }

        /// <summary>
        /// Merges the received group in row 0 with the same shared group, copied into row 1, and
        /// writes the best scoresPerGroup entries back into that group. It relies on both rows
        /// being sorted best first, as this code keeps every shared table.
        /// </summary>
        private static void mergeScores(int currentScoreGroup)
        {
            for (int currentSlot = 0; currentSlot < scoresPerGroup; currentSlot++)
            {
                highScoreScoresToBeMerged[1, currentSlot] = onlineScoresStructure.highScoreScores[currentScoreGroup, currentSlot];
                highScoreNamesToBeMerged[1, currentSlot] = onlineScoresStructure.highScoreNames[currentScoreGroup, currentSlot];
                highScoreDatesToBeMerged[1, currentSlot] = onlineScoresStructure.highScoreDates[currentScoreGroup, currentSlot];
            }

            int index0 = 0;
            int index1 = 0;
            int writeIndex = 0;

            // Each step first skips empty sentinel entries in both rows, then takes the better
            // head. When both rows are used up, the remaining slots are written as empty.
            while (writeIndex < scoresPerGroup)
            {
                while (index0 < scoresPerGroup && highScoreScoresToBeMerged[0, index0] == (higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue))
                    index0++;
                while (index1 < scoresPerGroup && highScoreScoresToBeMerged[1, index1] == (higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue))
                    index1++;

                // Row 0 wins when its score is better in the table's direction. On equal scores
                // row 0 wins with an earlier date, or with the same date and a name that sorts
                // first; every other tie goes to row 1.
                bool takeFromReceivedScores;
                if (index0 == scoresPerGroup)
                    takeFromReceivedScores = false;
                else if (index1 == scoresPerGroup)
                    takeFromReceivedScores = true;
                else if (highScoreScoresToBeMerged[0, index0] != highScoreScoresToBeMerged[1, index1])
                    takeFromReceivedScores = (highScoreScoresToBeMerged[0, index0] > highScoreScoresToBeMerged[1, index1]) == higherScoresAreBetter;
                else  //equal scores: the earlier date, then the name, wins whichever way the scores are better
                    takeFromReceivedScores = highScoreDatesToBeMerged[0, index0] < highScoreDatesToBeMerged[1, index1] ||
                   (highScoreDatesToBeMerged[0, index0] == highScoreDatesToBeMerged[1, index1] && String.Compare(highScoreNamesToBeMerged[0, index0], highScoreNamesToBeMerged[1, index1]) < 0);

                if (takeFromReceivedScores)
                {
                    if (index0 == scoresPerGroup)
                    {
                        onlineScoresStructure.highScoreScores[currentScoreGroup, writeIndex] = higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue;
                        onlineScoresStructure.highScoreNames[currentScoreGroup, writeIndex] = "";
                        onlineScoresStructure.highScoreDates[currentScoreGroup, writeIndex++] = DateTime.MinValue;
                    }
                    else
                    {
                        // Taking an entry blanks that gamer tag's next entry in the other row, so
                        // each tag keeps only its better score. Example with 2 slots, higher wins:
                        // received [100 A, 60 B], local [90 B, 80 C]. A 100 is taken first. Then B
                        // 60 loses to B 90, which is taken and blanks received B 60. The result is
                        // [100 A, 90 B], and C drops off.
                        for (int scanIndex = index1; scanIndex < scoresPerGroup; scanIndex++)
                        {
                            if (highScoreNamesToBeMerged[1, scanIndex].Length == highScoreNamesToBeMerged[0, index0].Length && highScoreNamesToBeMerged[1, scanIndex] == highScoreNamesToBeMerged[0, index0])
                            {
                                highScoreScoresToBeMerged[1, scanIndex] = higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue;
                                break;
                            }
                        }
                        onlineScoresStructure.highScoreScores[currentScoreGroup, writeIndex] = highScoreScoresToBeMerged[0, index0];
                        onlineScoresStructure.highScoreNames[currentScoreGroup, writeIndex] = highScoreNamesToBeMerged[0, index0];
                        onlineScoresStructure.highScoreDates[currentScoreGroup, writeIndex++] = highScoreDatesToBeMerged[0, index0++];
                    }
                }
                else
                {
                    if (index1 == scoresPerGroup)
                    {
                        onlineScoresStructure.highScoreScores[currentScoreGroup, writeIndex] = higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue;
                        onlineScoresStructure.highScoreNames[currentScoreGroup, writeIndex] = "";
                        onlineScoresStructure.highScoreDates[currentScoreGroup, writeIndex++] = DateTime.MinValue;
                    }
                    else
                    {
                        for (int scanIndex = index0; scanIndex < scoresPerGroup; scanIndex++)
                        {
                            if (highScoreNamesToBeMerged[0, scanIndex].Length == highScoreNamesToBeMerged[1, index1].Length && highScoreNamesToBeMerged[0, scanIndex] == highScoreNamesToBeMerged[1, index1])
                            {
                                highScoreScoresToBeMerged[0, scanIndex] = higherScoresAreBetter ? Int32.MinValue : Int32.MaxValue;
                                break;
                            }
                        }
                        onlineScoresStructure.highScoreScores[currentScoreGroup, writeIndex] = highScoreScoresToBeMerged[1, index1];
                        onlineScoresStructure.highScoreNames[currentScoreGroup, writeIndex] = highScoreNamesToBeMerged[1, index1];
                        onlineScoresStructure.highScoreDates[currentScoreGroup, writeIndex++] = highScoreDatesToBeMerged[1, index1++];
                    }
                }
            }
        }

        /// <summary>
        /// Only queues the recipient; the worker builds and sends the packet.
        /// </summary>
        private static void sendScoreData(NetworkGamer networkGamer)
        {
            lock (sendDataRecipients)
                sendDataRecipients.Add(networkGamer);
        }

        /// <summary>
        /// A remote gamer whose tag has not confirmed this console's table gets it queued. Setting
        /// counter to 1 restarts the stay count for the current session.
        /// </summary>
        private static void gamerJoined(NetworkGamer gamer, bool isLocal)
        {
            if (isLocal == false && gamerTagsWhoHaveBeenSentScores.IndexOf(gamer.Gamertag) == -1)
            {
                sendScoreData(gamer);
                counter = 1;
            }
        }

        /// <summary>
        /// Callable from any thread. The ranking happens later on the worker, so the tables have
        /// not changed when this returns. scoreGroup must be below scoreGroups, because the worker
        /// uses it directly as an index.
        /// </summary>
        public static void registerScore(int playerIndex, int scoreGroup, int score, DateTime currentDateTime)
        {
            lock (registerScoreQueue)
                registerScoreQueue.Add(new RegisterScoreStructure(playerIndex, scoreGroup, score, currentDateTime));
        }

        /// <summary>
        /// Moves the state only from 0, so a save already pending or running is neither restarted
        /// nor hurried.
        /// </summary>
        private static void saveOnlineScores(bool immediately)
        {
            if (saveRequired == 0)
            {
                saveRequired = immediately ? 2 : 1;
            }
        }

        /// <summary>
        /// Draws the sync overlay in the 2D pass, and only while diagnostics and syncing are both
        /// on and content is not loading.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Game1.drawPass != Game1.DrawPasses._2DPass || diagnostics == false || syncOnlineScores == 0 || Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Draw(gameTime);
                return;
            }

            // Fixed screen positions: three rows 20 pixels apart starting at y 648.
            int diagnosticsX = 128;
            int diagnosticsYTop = 648;
            int diagnosticsYInc = 20;
            // The current phase, and the send and receive queues when they are busy, are drawn
            // white; the rest are drawn gray.
            Text.drawText("SEARCHING", 0, diagnosticsX, diagnosticsYTop, onlineScoreNetworkState == OnlineScoreNetworkState.Searching ? Color.White : Color.Gray);
            if (Network.availableNetworkSessionCollection != null)
                Text.drawText("JOINING " + (indexOfGameBeingJoined) + "/" + Network.availableNetworkSessionCollection.Count, 0, diagnosticsX + 190, diagnosticsYTop, onlineScoreNetworkState == OnlineScoreNetworkState.Joining ? Color.White : Color.Gray);
            else
                Text.drawText("JOINING", 0, diagnosticsX + 190, diagnosticsYTop, Color.Gray);
            Text.drawText("HOSTING", 0, diagnosticsX + 390, diagnosticsYTop, onlineScoreNetworkState == OnlineScoreNetworkState.Hosting ? Color.White : Color.Gray);
            Text.drawText("SENDING", 0, diagnosticsX + 550, diagnosticsYTop, sendDataRecipients.Count > 0 ? Color.White : Color.Gray);
            Text.drawText("RECEIVING", 0, diagnosticsX + 690, diagnosticsYTop, receiveDataPacketReaders.Count > 0 ? Color.White : Color.Gray);

            if (Network.networkSession != null)
            {
                Text.drawText("BYTES<" + Network.networkSession.BytesPerSecondReceived, 0, diagnosticsX, diagnosticsYTop + diagnosticsYInc);
                Text.drawText("BYTES>" + Network.networkSession.BytesPerSecondSent, 0, diagnosticsX + 190, diagnosticsYTop + diagnosticsYInc);
            }

            // Shows save states 0 to 3 as IDLE, INPUT, WAIT and SAVE.
            Text.drawText("SAVE: " + (saveRequired == 0 ? "IDLE" : saveRequired == 1 ? "INPUT" : saveRequired == 2 ? "WAIT" : "SAVE"), 0, diagnosticsX + 390, diagnosticsYTop + diagnosticsYInc);

            // Queue lengths, then the counts of confirmed and unjoinable gamer tags.
            Text.drawText("REC Q: " + receiveDataPacketReaders.Count + " SEND Q: " + sendDataRecipients.Count + " REG Q: " + registerScoreQueue.Count + " #: " + gamerTagsWhoHaveBeenSentScores.Count + "/" + gamerTagsWhoseGamesCannotBeJoined.Count, 0, diagnosticsX + 550, diagnosticsYTop + diagnosticsYInc);

            Text.drawText(diagnosticsString, 0, diagnosticsX, diagnosticsYTop + (diagnosticsYInc * 2));

            base.Draw(gameTime);
        }

        private static void setTerminateThreadsFlag()
        {
            // The worker checks this flag at the top of each pass and returns once it is set.
            terminateThreads = true;
        }

        /// <summary>
        /// The reply carries the receiving console's gamer-0 tag. Once recorded, it keeps Joining
        /// and gamerJoined from sending to that console again until the shared table changes.
        /// </summary>
        private static void onlineScoreDataReceivedConfirmed(PacketReader packetReader, int senderIndex)
        {
            string gamerTag = packetReader.ReadString();
            lock (gamerTagsWhoHaveBeenSentScores)
            {
                if (gamerTagsWhoHaveBeenSentScores.IndexOf(gamerTag) == -1)
                {
                    gamerTagsWhoHaveBeenSentScores.Add(gamerTag);
                }
            }

            if (diagnostics)
                diagnosticsString = "RC*" + diagnosticsString;
        }

        /// <summary>
        /// Counts non-empty slots, groups with every slot named, and distinct gamer tags in the
        /// shared table, then shows them in a message box.
        /// </summary>
        public static void showOnlineScoreStats()
        {
            List<string> gamerTagsOnScoreList = new List<string>();
            int filledRecords = 0;
            int filledGroups = 0;
            for (int group = 0; group < scoreGroups; group++)
            {
                bool groupFilled = true;
                for (int slot = 0; slot < scoresPerGroup; slot++)
                {
                    if (onlineScoresStructure.highScoreNames[group, slot] != "")
                    {
                        filledRecords++;
                        if (gamerTagsOnScoreList.IndexOf(onlineScoresStructure.highScoreNames[group, slot]) == -1)
                        {
                            gamerTagsOnScoreList.Add(onlineScoresStructure.highScoreNames[group, slot]);
                        }
                    }
                    else
                    {
                        groupFilled = false;
                    }
                }
                if (groupFilled)
                {
                    filledGroups++;
                }
            }
            Message.setMessage("Online Scores Stats", "Groups: " + (scoreGroups) + " - Scores Per Group: " + scoresPerGroup + " - Slots Filled: " + filledRecords + "/" + (scoreGroups * scoresPerGroup) + " - Groups Filled: " + filledGroups + " - Unique Gamertags: " + gamerTagsOnScoreList.Count, "OK", "", 0, true, true, null, null);
        }

        /// <summary>
        /// Remembers the host that could not be joined and stops syncing. A later enableSync starts
        /// a fresh search that skips this host until the next Hosting phase clears the list.
        /// </summary>
        private static void failedToJoinOnlineScoresGame()
        {
            gamerTagsWhoseGamesCannotBeJoined.Add(lastGamerTagAttemptedToJoin);
            disableSync();
        }
    }
}
