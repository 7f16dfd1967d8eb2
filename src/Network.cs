/*
 * Wraps one XNA NetworkSession in a game component whose state is all static, so menus and
 * gameplay can call it directly. Hosting, searching, joining and invite joining each start an
 * async Begin call; the callback checks a cancel flag, stores the session, hooks gamer join and
 * leave events, and then fires the succeed or fail delegate the caller supplied. Each Update pumps
 * the live session and passes every received packet to a handler chosen by the packet's first
 * byte, as registered through addReadDataDelegateFunction. Profiles, pictures and avatars load in
 * the background as gamers join. fixNetworkState takes a snapshot of names, pictures, scores and
 * id-to-position mappings, so callers can still address players by their "fixed" index after the
 * roster changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    /// <summary>
    /// All fields are static, so the instance only supplies Update and Draw; the static methods
    /// work from anywhere once it has been constructed and added to the game.
    /// </summary>
    public class Network : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// The reader given to a handler has already had the message byte read from it. The index
        /// is either the sender's current position in AllGamers (-1 if none matches) or its fixed
        /// position from the last snapshot, depending on how the message was registered.
        /// </summary>
        public delegate void ReadData(PacketReader packetReader, int senderIndex);
        /// <summary>
        /// Each of the three arrays is indexed by the message byte, 0 to 255. A null entry means no
        /// handler is registered for that byte.
        /// </summary>
        private static ReadData[] readDataDelegates = new ReadData[256];
        /// <summary>
        /// When true, packets sent by a local gamer are also dispatched. Otherwise only remote
        /// packets, or packets whose sender has left, reach the handler.
        /// </summary>
        private static bool[] readDataDelegatesReturnToSender = new bool[256];
        /// <summary>
        /// When true, the handler gets the sender's index from fixedSenderIndexValues rather than
        /// from a live search of AllGamers.
        /// </summary>
        private static bool[] readDataDelegatesReturnFixedSender = new bool[256];

        /// <summary>
        /// Null whenever there is no session. Most methods check networkSessionActive before they
        /// touch it.
        /// </summary>
        public static NetworkSession networkSession = null;
        public enum NetworkState { Idle, Hosting, Searching, Joining, JoiningFromInvite }
        public enum DataType { CarData = 4, LapData = 5, RaceTimedOut = 6 }
        public enum PacketTypes : byte { CarPowerupChangeState = 8 }
        /// <summary>
        /// Set to Hosting, Searching, Joining or JoiningFromInvite while an async operation is
        /// pending, and set back to Idle when its callback finishes or fails.
        /// </summary>
        public static NetworkState networkState = NetworkState.Idle;

        /// <summary>
        /// Callers write a message into this shared writer and then call a sendData overload, which
        /// sends its contents.
        /// </summary>
        public static PacketWriter packetWriter = new PacketWriter();
        /// <summary>
        /// A ring of readers that is reused instead of allocated for each packet. A reader handed
        /// to a handler is not overwritten until 100 more packets have been received.
        /// </summary>
        public static PacketReader[] packetReaders = new PacketReader[100];
        /// <summary>
        /// Starts at -1 so that the first call to getNextPacketReaderIndex returns 0.
        /// </summary>
        private static int nextFreePacketReaderIndex = -1;

        private static Game game;
        /// <summary>
        /// The cancel flags start as true and are set to false only when their operation begins.
        /// endNetworkSession sets them back to true, so a callback that arrives after that disposes
        /// its result and does nothing else.
        /// </summary>
        private static bool networkHostingCancelled = true;
        private static bool networkJoiningCancelled = true;
        private static bool networkSearchingCancelled = true;

        /// <summary>
        /// Holds the sessions found by findGames until endNetworkSession disposes the collection.
        /// </summary>
        public static AvailableNetworkSessionCollection availableNetworkSessionCollection;

        /// <summary>
        /// These two lists run in parallel: entry i of each comes from the same profile fetch,
        /// added in the order the fetches finished. Each picture's Tag holds the gamer Id, and
        /// lookups match on it.
        /// </summary>
        private static List<GamerProfile> gamerProfiles = new List<GamerProfile>();
        private static List<Texture2D> gamerPictures = new List<Texture2D>();
        /// <summary>
        /// Holds the gamer Id at each AllGamers position, recorded just before session.Update. This
        /// lets the GamerLeft handler report where a departed gamer used to sit.
        /// </summary>
        private static int[] networkIDs = new int[31];
        /// <summary>
        /// The position of the first local gamer within AllGamers, or -1 if no match is found.
        /// </summary>
        private static int networkGamerIndex = -1;
        /// <summary>
        /// The fixed* fields are written only by fixNetworkState. They stay unchanged while gamers
        /// join or leave, until the next call.
        /// </summary>
        private static int fixedNetworkGamerIndex = -1;
        private static string[] fixedGamerTags = new string[31];
        private static Texture2D[] fixedGamerPictures = new Texture2D[31];
        private static int[] fixedGamerscores = new int[31];

        /// <summary>
        /// Indexed by gamer Id. It is true while that gamer's profile fetch is pending, and
        /// getGamerPicture shows the ticker animation instead of a picture during that time.
        /// </summary>
        private static bool[] gettingGamerProfile = new bool[256];

        /// <summary>
        /// Eight frames, loaded as smallticker0 to smallticker7, which animate while a profile
        /// loads.
        /// </summary>
        private static Texture2D[] smallTickerImages = new Texture2D[8];

        /// <summary>
        /// Maps a gamer Id to that gamer's AllGamers position at the last snapshot. fixedNetworkIDs
        /// holds the reverse mapping, from position to Id.
        /// </summary>
        private static byte[] fixedSenderIndexValues = new byte[256];
        private static byte[] fixedNetworkIDs = new byte[31];

        /// <summary>
        /// Indexed by gamer Id and filled asynchronously by gotAvatarFromGamer. An entry stays null
        /// until that finishes.
        /// </summary>
        private static AvatarDescription[] avatarDescriptions = new AvatarDescription[256];

        /// <summary>
        /// These two values are copied onto every session that is created or joined.
        /// </summary>
        private static TimeSpan simulatedLatency;
        private static float simulatedPacketLoss;

        public delegate void FailOrSucceedEvent();
        public delegate void GamerJoinEvent(NetworkGamer gamer, bool isLocal);
        public delegate void GamerLeaveEvent(NetworkGamer gamer, bool isLocal, int previousGamerPosition);
        /// <summary>
        /// The callbacks and flags used by the current operation. hostGame and joinGame replace
        /// them with their own arguments, and Update replaces them with the networkInvite* set when
        /// an invite is followed.
        /// </summary>
        private static FailOrSucceedEvent succeedEvent;
        private static FailOrSucceedEvent failEvent;
        private static GamerJoinEvent gamerJoinDelegate;
        private static GamerJoinEvent networkInviteGamerJoinDelegate;
        private static GamerLeaveEvent gamerLeaveDelegate;
        private static GamerLeaveEvent networkInviteGamerLeaveDelegate;
        private static FailOrSucceedEvent networkInviteSucceedEvent;
        private static FailOrSucceedEvent networkInviteFailEvent;
        private static bool getProfiles;
        private static bool networkInviteGetProfiles;
        private static bool getAvatars;
        private static bool networkInviteGetAvatars;
        private static bool networkInviteEnableVoice;

        public static NetworkSessionType networkSessionType;
        private static bool allowJoinInProgress;

        /// <summary>
        /// The invite message, split into lines once in the constructor so Draw only has to loop
        /// over them.
        /// </summary>
        private static string[] inviteLoadingMessage;
        private static byte inviteLoadingFontSize;
        private static int inviteLoadingTextX;
        private static int inviteLoadingTextY;
        private static Color inviteLoadingTextColour;
        private static int inviteLoadingTextGap;

        public delegate void PrepareForNetworkInvite();
        private static PrepareForNetworkInvite prepareForNetworkInvite;
        /// <summary>
        /// Set by the InviteAccepted handler and cleared by Update when the join actually starts.
        /// </summary>
        private static bool needToJoinGame = false;
        private static SignedInGamer gamerWhoHasAcceptedInvite;

        private static bool enableVoice;

        /// <summary>
        /// Receives the invite settings up front, because an invite can be accepted at any time and
        /// has no caller to supply them.
        /// </summary>
        public Network(Game game, TimeSpan simulatedLatency, float simulatedPacketLoss,
                       string inviteLoadingMessage, byte inviteLoadingFontSize, int inviteLoadingTextX, int inviteLoadingTextY,
                       Color inviteLoadingTextColour, int inviteLoadingTextGap, PrepareForNetworkInvite prepareForNetworkInvite,
                       FailOrSucceedEvent networkInviteSucceedEvent, FailOrSucceedEvent networkInviteFailEvent,
                       GamerJoinEvent networkInviteGamerJoinDelegate, GamerLeaveEvent networkInviteGamerLeaveDelegate,
                       bool networkInviteGetProfiles, bool networkInviteGetAvatars, bool networkInviteEnableVoice)
            : base(game)
        {
            Network.game = game;
            Network.simulatedLatency = simulatedLatency;
            Network.simulatedPacketLoss = simulatedPacketLoss;

            // Splits the message at width 1024 and scale 1.0 for the given font size.
            Network.inviteLoadingMessage = Text.splitText(inviteLoadingMessage, inviteLoadingFontSize, 1024, 1.0f);

            Network.inviteLoadingFontSize = inviteLoadingFontSize;
            Network.inviteLoadingTextX = inviteLoadingTextX;
            Network.inviteLoadingTextY = inviteLoadingTextY;
            Network.inviteLoadingTextColour = inviteLoadingTextColour;
            Network.inviteLoadingTextGap = inviteLoadingTextGap;

            Network.prepareForNetworkInvite = prepareForNetworkInvite;
            Network.networkInviteSucceedEvent = networkInviteSucceedEvent;
            Network.networkInviteFailEvent = networkInviteFailEvent;
            Network.networkInviteGamerJoinDelegate = networkInviteGamerJoinDelegate;
            Network.networkInviteGamerLeaveDelegate = networkInviteGamerLeaveDelegate;
            Network.networkInviteGetProfiles = networkInviteGetProfiles;
            Network.networkInviteGetAvatars = networkInviteGetAvatars;
            Network.networkInviteEnableVoice = networkInviteEnableVoice;

            // All readers are created here so that receiveData never allocates one.
            for (int i = 0; i < packetReaders.Length; i++)
            {
                packetReaders[i] = new PacketReader();
            }

            for (int i = 0; i < smallTickerImages.Length; i++)
            {
                smallTickerImages[i] = game.Content.Load<Texture2D>("images\\fixed\\smallticker" + i);
            }

            // A handler on a static event: invites are detected even when no session exists.
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);
            // Components with a lower DrawOrder draw before this one, so the invite text appears
            // over them.
            this.DrawOrder = 105;
        }

        /// <summary>
        /// messageIndex must lie between 0 and 255, or the array access throws. Registering a
        /// second handler on the same index throws, so each message byte has exactly one handler.
        /// </summary>
        public static void addReadDataDelegateFunction(int messageIndex, ReadData readDataDelegate, bool returnToSender, bool returnFixedSender)
        {
            if (readDataDelegates[messageIndex] != null)
                throw new Exception("BS: Read Data Delegate already assigned for message index " + messageIndex);
            readDataDelegates[messageIndex] = readDataDelegate;
            readDataDelegatesReturnToSender[messageIndex] = returnToSender;
            readDataDelegatesReturnFixedSender[messageIndex] = returnFixedSender;
        }

        public override void Update(GameTime gameTime)
        {
            #region Need To Join Invited Game?

            // The invite is deferred until content has finished loading. The flag is cleared first
            // so that the join starts only once.
            if (needToJoinGame && Game1.gameState != Game1.GameState.LoadingContent)
            {
                needToJoinGame = false;
                // Ending the old session also sets every cancel flag to true, so a stale callback
                // is ignored. The joining flag is set back to false just below, for the new join.
                endNetworkSession();

                Input.clearControllersInGame(false);
                Input.forceControllerToJoinGame(gamerWhoHasAcceptedInvite.PlayerIndex);
                
                // Runs the game's own preparation before any invite join state is set.
                prepareForNetworkInvite();

                clearDownGamerDetails();
                networkState = NetworkState.JoiningFromInvite;
                networkJoiningCancelled = false;

                List<SignedInGamer> gamers = new List<SignedInGamer>();
                gamers.Add(gamerWhoHasAcceptedInvite);
                // Only the gamer who accepted the invite joins. The result arrives in
                // gameJoinedInvited.
                NetworkSession.BeginJoinInvited(gamers, new AsyncCallback(gameJoinedInvited), null);

                // The invite-specific handlers become the active ones, so that gameJoinedInvited
                // and later join and leave events use them.
                succeedEvent = networkInviteSucceedEvent;
                failEvent = networkInviteFailEvent;
                gamerJoinDelegate = networkInviteGamerJoinDelegate;
                gamerLeaveDelegate = networkInviteGamerLeaveDelegate;
                getProfiles = networkInviteGetProfiles;
                getAvatars = networkInviteGetAvatars;
                enableVoice = networkInviteEnableVoice;
            }

            #endregion

            #region Update Network

            // No packets are read and the session is not pumped while content is loading or when
            // there is no session.
            if (!networkSessionActive() || Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Update(gameTime);
                return;
            }

            // Ids must be captured before networkSession.Update, because Update raises GamerLeft,
            // and that handler looks up where the departed gamer was in this array.
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
                networkIDs[i] = networkSession.AllGamers[i].Id;

            networkSession.Update();
            // Packets are read after Update, so any join or leave events have already been
            // handled.
            receiveData();

            #endregion

            base.Update(gameTime);
        }

        #region Host Game

        /// <summary>
        /// Any existing session is ended and its profiles and pictures are dropped before the new
        /// one is created.
        /// </summary>
        public static void hostGame(NetworkSessionType networkSessionType, int maximumGamers,
                                    List<SignedInGamer> localGamers, int privateGamerSlots, NetworkSessionProperties networkSessionProperties,
                                    FailOrSucceedEvent succeedEvent, FailOrSucceedEvent failEvent,
                                    GamerJoinEvent gamerJoinDelegate, GamerLeaveEvent gamerLeaveDelegate,
                                    bool getProfiles, bool getAvatars, bool allowJoinInProgress, bool enableVoice)
        {
            endNetworkSession();
            clearDownGamerDetails();
            Network.getProfiles = getProfiles;

            // This comes after endNetworkSession, which had set the state to Idle and the hosting
            // cancel flag to true.
            networkState = NetworkState.Hosting;
            networkHostingCancelled = false;
            NetworkSession.BeginCreate(networkSessionType, localGamers, maximumGamers, privateGamerSlots, networkSessionProperties,
                                       new AsyncCallback(gameHosted), null);
            Network.succeedEvent = succeedEvent;
            Network.failEvent = failEvent;
            Network.gamerJoinDelegate = gamerJoinDelegate;
            Network.gamerLeaveDelegate = gamerLeaveDelegate;
            Network.networkSessionType = networkSessionType;
            Network.getAvatars = getAvatars;
            Network.allowJoinInProgress = allowJoinInProgress;
            Network.enableVoice = enableVoice;
        }

        private static void gameHosted(IAsyncResult result)
        {
            // The host operation was abandoned, so the created session is disposed. Errors during
            // that are ignored.
            if (networkHostingCancelled)
            {
                try
                {
                    NetworkSession.EndCreate(result).Dispose();
                }
                catch
                {
                }
                return;
            }

            try
            {
                networkSession = NetworkSession.EndCreate(result);
            }
            catch
            {
                // When creation fails, the state is reset and only failEvent runs.
                networkSession = null;
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }

            // Must run before succeedEvent, so that callers can read getNetworkGamerIndex straight
            // away.
            setNetworkGamerIndex();

            // Only the hosting path sets join-in-progress and host migration. Joiners take
            // whatever the host's session uses.
            networkSession.AllowJoinInProgress = allowJoinInProgress;
            networkSession.AllowHostMigration = true;
            networkSession.SimulatedLatency = simulatedLatency;
            networkSession.SimulatedPacketLoss = simulatedPacketLoss;
            // The same two handlers are attached on every path that obtains a session.
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);

            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }

        private static void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!networkSessionActive())
                return;

            setNetworkGamerIndex();

            // Every pairing of local and remote gamers is set to the current voice setting, not
            // only pairings with the newcomer.
            for (int i = 0; i < networkSession.RemoteGamers.Count; i++)
                for (int j = 0; j < networkSession.LocalGamers.Count; j++)
                    networkSession.LocalGamers[j].EnableSendVoice(networkSession.RemoteGamers[i], enableVoice);

            // The pending flag is set before the fetch starts and cleared in getProfileCompleted.
            // When profiles are not wanted it is simply false.
            gettingGamerProfile[e.Gamer.Id] = getProfiles;

            // In the lobby, the host clears every ready flag whenever the roster changes, so all
            // gamers must confirm again.
            if (networkSession.SessionState == NetworkSessionState.Lobby && networkSession.IsHost)
                networkSession.ResetReady();

            if (gamerJoinDelegate != null)
                gamerJoinDelegate(e.Gamer, e.Gamer.IsLocal);

            // The gamer is passed as the async state so that the callback knows whose profile
            // arrived.
            if (getProfiles)
                e.Gamer.BeginGetProfile(new AsyncCallback(getProfileCompleted), e.Gamer);
        }

        private static void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (!networkSessionActive())
                return;

            setNetworkGamerIndex();

            // The same lobby rule as on join: a departure makes everyone confirm again.
            if (networkSession.SessionState == NetworkSessionState.Lobby && networkSession.IsHost)
                networkSession.ResetReady();

            if (gamerLeaveDelegate != null)
            {
                // The search uses the Ids recorded before this Update. For example, if networkIDs
                // started 3, 7, 9 and gamer 7 left, previousPosition is 1. If the Id is not found
                // it stays -1.
                int previousPosition = -1;
                for (int i = 0; i < networkIDs.Length; i++)
                    if (networkIDs[i] == e.Gamer.Id)
                    {
                        previousPosition = i;
                        break;
                    }

                gamerLeaveDelegate(e.Gamer, e.Gamer.IsLocal, previousPosition);
            }
        }

        private static void getProfileCompleted(IAsyncResult result)
        {
            if (!networkSessionActive())
                return;

            NetworkGamer gamer = result.AsyncState as NetworkGamer;

            // Finds the gamer's current position, used below to reach its AllGamers entry.
            int gamerIndex = -1;
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
                if (networkSession.AllGamers[i].Id == gamer.Id)
                {
                    gamerIndex = i;
                    break;
                }

            try
            {
                GamerProfile gamerProfile = gamer.EndGetProfile(result);
                Texture2D gamerPicture;
                // The picture stream is disposed once the texture has been built from it.
                using (Stream gamerPictureStream = gamerProfile.GetGamerPicture())
                    gamerPicture = Texture2D.FromStream(game.GraphicsDevice, gamerPictureStream);
                // The Id is stored in Tag. getGamerPicture and getGamerscore read it back with a
                // (byte) cast, since NetworkGamer.Id is a byte.
                gamerPicture.Tag = networkSession.AllGamers[gamerIndex].Id;
                gamerPictures.Add(gamerPicture);
                gamerProfiles.Add(gamerProfile);

                // The avatar fetch starts only after a profile has loaded successfully.
                if (getAvatars)
                    AvatarDescription.BeginGetFromGamer(networkSession.AllGamers[gamerIndex], new AsyncCallback(gotAvatarFromGamer), gamer);
            }
            catch
            {
            }
            // The flag is cleared on success and on failure alike. After a failure the gamer
            // simply has no picture, so the silhouette is shown.
            gettingGamerProfile[gamer.Id] = false;
        }

        private static void gotAvatarFromGamer(IAsyncResult result)
        {
            if (!networkSessionActive())
                return;

            NetworkGamer gamer = result.AsyncState as NetworkGamer;

            try
            {
                avatarDescriptions[gamer.Id] = AvatarDescription.EndGetFromGamer(result);
            }
            catch
            {
                // If fetching fails, or the description comes back invalid, a random avatar is
                // stored instead, so each completed fetch leaves a usable description.
                avatarDescriptions[gamer.Id] = AvatarDescription.CreateRandom();
                return;
            }

            if (!avatarDescriptions[gamer.Id].IsValid)
                avatarDescriptions[gamer.Id] = AvatarDescription.CreateRandom();
        }

        #endregion

        #region Find Game

        /// <summary>
        /// Unlike hostGame, this does not end the current session or clear gamer details. Results
        /// are stored in availableNetworkSessionCollection.
        /// </summary>
        public static void findGames(NetworkSessionType networkSessionType, List<SignedInGamer> localGamers,
                              NetworkSessionProperties networkSessionProperties,
                              FailOrSucceedEvent succeedEvent, FailOrSucceedEvent failEvent)
        {
            networkState = NetworkState.Searching;
            networkSearchingCancelled = false;
            NetworkSession.BeginFind(networkSessionType, localGamers, networkSessionProperties, new AsyncCallback(gamesFound), null);
            Network.succeedEvent = succeedEvent;
            Network.failEvent = failEvent;
            Network.networkSessionType = networkSessionType;
        }

        private static void gamesFound(IAsyncResult result)
        {
            // The search was abandoned, so the found collection is disposed and ignored.
            if (networkSearchingCancelled)
            {
                try
                {
                    NetworkSession.EndFind(result).Dispose();
                }
                catch
                {
                }
                return;
            }
            try
            {
                availableNetworkSessionCollection = NetworkSession.EndFind(result);
            }
            catch
            {
                // On failure the previous collection reference is left as it was, and failEvent
                // runs.
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }

            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }

        #endregion

        #region Join Game

        /// <summary>
        /// Clears profiles and pictures but does not end any current session first.
        /// </summary>
        public static void joinGame(AvailableNetworkSession availableNetworkSession,
                                    FailOrSucceedEvent succeedEvent, FailOrSucceedEvent failEvent,
                                    GamerJoinEvent gamerJoinDelegate, GamerLeaveEvent gamerLeaveDelegate,
                                    bool getProfiles, bool getAvatars, bool enableVoice)
        {
            clearDownGamerDetails();
            networkState = NetworkState.Joining;
            networkJoiningCancelled = false;
            try
            {
                // BeginJoin can throw synchronously, for example when the session is no longer
                // available. That case is handled at once.
                NetworkSession.BeginJoin(availableNetworkSession, new AsyncCallback(gameJoined), null);
            }
            catch
            {
                // Resets the state and calls the failEvent argument directly. The stored callbacks
                // are left unchanged.
                networkJoiningCancelled = true;
                networkState = NetworkState.Idle;
                failEvent();
                return;
            }
            Network.succeedEvent = succeedEvent;
            Network.failEvent = failEvent;
            Network.gamerJoinDelegate = gamerJoinDelegate;
            Network.gamerLeaveDelegate = gamerLeaveDelegate;
            Network.getProfiles = getProfiles;
            Network.getAvatars = getAvatars;
            Network.enableVoice = enableVoice;
        }

        private static void gameJoined(IAsyncResult result)
        {
            // The join was abandoned, so the joined session is disposed straight away.
            if (networkJoiningCancelled)
            {
                try
                {
                    NetworkSession.EndJoin(result).Dispose();
                }
                catch
                {
                }
                return;
            }

            try
            {
                networkSession = NetworkSession.EndJoin(result);
            }
            catch
            {
                // On failure networkSession is not reset here. It still holds whatever value it
                // had before.
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }

            setNetworkGamerIndex();

            // A joiner applies only the simulation settings and the event handlers. Host-only
            // settings are left to the host.
            networkSession.SimulatedLatency = simulatedLatency;
            networkSession.SimulatedPacketLoss = simulatedPacketLoss;
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }

        #endregion

        #region Join Invited Game

        /// <summary>
        /// This can fire at any time, including during loading, so it only records the gamer and a
        /// flag for Update to act on.
        /// </summary>
        private static void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            gamerWhoHasAcceptedInvite = e.Gamer;
            needToJoinGame = true;
        }

        private static void gameJoinedInvited(IAsyncResult result)
        {
            // The invite join was abandoned, so the resulting session is disposed.
            if (networkJoiningCancelled)
            {
                try
                {
                    NetworkSession.EndJoinInvited(result).Dispose();
                }
                catch
                {
                }
                return;
            }

            try
            {
                networkSession = NetworkSession.EndJoinInvited(result);

                // Ending the session and throwing here sends this case into the catch below, so it
                // is reported through failEvent like any other join failure.
                if (networkSession.SessionProperties[0] == 0)
                {
                    // Can't play online with score!

                    endNetworkSession();
                    throw new Exception("BS: Cannot join online score session!");
                }
            }
            catch
            {
                networkState = NetworkState.Idle;
                if (failEvent != null)
                    failEvent();
                return;
            }

            setNetworkGamerIndex();

            networkSession.SimulatedLatency = simulatedLatency;
            networkSession.SimulatedPacketLoss = simulatedPacketLoss;
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);

            networkState = NetworkState.Idle;
            if (succeedEvent != null)
                succeedEvent();
        }

        #endregion

        #region Network Session

        public static bool networkSessionActive()
        {
            // A session that has reached the Ended state counts as inactive, even though the
            // reference is still set.
            return networkSession != null && networkSession.SessionState != NetworkSessionState.Ended;
        }

        /// <summary>
        /// Also works when no session exists: the exception from calling Dispose on null is
        /// swallowed, and the field ends up null either way.
        /// </summary>
        public static void endNetworkSession()
        {
            try
            {
                networkSession.Dispose();
            }
            catch
            {
            }
            networkSession = null;

            if (availableNetworkSessionCollection != null)
            {
                try
                {
                    availableNetworkSessionCollection.Dispose();
                }
                catch
                {
                }
                availableNetworkSessionCollection = null;
            }

            // These flags make any pending Begin callback dispose its result instead of installing
            // it.
            networkHostingCancelled = true;
            networkSearchingCancelled = true;
            networkJoiningCancelled = true;

            networkState = NetworkState.Idle;
        }

        #endregion

        #region Communications

        private static void receiveData()
        {
            if (!networkSessionActive())
                return;

            for (int i = 0; i < networkSession.LocalGamers.Count; i++)
            {
                // Drains every queued packet for each local gamer before returning.
                while (networkSession.LocalGamers[i].IsDataAvailable)
                {
                    NetworkGamer sender;
                    // Each packet takes the next reader in the ring. A handler that keeps its
                    // reader can rely on it for the next 99 packets.
                    int nextPacketReader = getNextPacketReaderIndex();
                    networkSession.LocalGamers[i].ReceiveData(packetReaders[nextPacketReader], out sender);
                    // Empty packets carry no message byte, so they are skipped.
                    if (packetReaders[nextPacketReader].Length == 0)
                        continue;
                    byte messageIndex = packetReaders[nextPacketReader].ReadByte();

                    // An unregistered message byte throws only when it came from a local gamer.
                    // From a remote gamer, or a gamer who has left, it is silently dropped.
                    if (readDataDelegates[messageIndex] == null)
                    {
                        if (sender != null && sender.IsLocal)
                            throw new Exception("BS: Unrecognized message received: " + messageIndex);
                        continue;
                    }
                    //the sender is null if they have left the session since sending: no fixed index is known for them
                    if (sender == null && readDataDelegatesReturnFixedSender[messageIndex])
                        continue;
                    // A remote sender is always dispatched. A local sender is dispatched only when
                    // returnToSender was registered. A null sender gets here only for non-fixed
                    // messages, because of the check above.
                    if (readDataDelegatesReturnToSender[messageIndex] || sender == null || !sender.IsLocal)
                    {
                        if (readDataDelegatesReturnFixedSender[messageIndex])
                            readDataDelegates[messageIndex](packetReaders[nextPacketReader], fixedSenderIndexValues[sender.Id]);
                        else
                        {
                            // Finds the live position by reference. A null sender matches nothing,
                            // so the handler receives -1.
                            int gamerIndex = -1;
                            for (int j = 0; j < networkSession.AllGamers.Count; j++)
                            {
                                if (networkSession.AllGamers[j] == sender)
                                {
                                    gamerIndex = j;
                                    break;
                                }
                            }

                            readDataDelegates[messageIndex](packetReaders[nextPacketReader], gamerIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends from the first local gamer to everyone. Any exception is swallowed, including the
        /// one when there are no local gamers.
        /// </summary>
        public static void sendData(SendDataOptions sendDataOptions)
        {
            if (networkSessionActive())
            {
                try
                {
                    sendData(networkSession.LocalGamers[0], sendDataOptions);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sends the shared packetWriter from the given local gamer to everyone in the session.
        /// Send errors are discarded.
        /// </summary>
        public static void sendData(LocalNetworkGamer localNetworkGamer, SendDataOptions sendDataOptions)
        {
            if (networkSessionActive())
            {
                try
                {
                    localNetworkGamer.SendData(packetWriter, sendDataOptions);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sends to one recipient from the first local gamer, with the same error swallowing.
        /// </summary>
        public static void sendData(SendDataOptions sendDataOptions, NetworkGamer recipientNetworkGamer)
        {
            if (networkSessionActive())
            {
                try
                {
                    sendData(networkSession.LocalGamers[0], sendDataOptions, recipientNetworkGamer);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sends to a single recipient from the given local gamer.
        /// </summary>
        public static void sendData(LocalNetworkGamer localNetworkGamer, SendDataOptions sendDataOptions, NetworkGamer recipientNetworkGamer)
        {
            if (networkSessionActive())
            {
                try
                {
                    localNetworkGamer.SendData(packetWriter, sendDataOptions, recipientNetworkGamer);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// True only for a gamer who is signed in to Live and whose privileges allow online
        /// sessions. Any exception while checking counts as false.
        /// </summary>
        public static bool playerAllowedOnline(int playerIndex)
        {
            try
            {
                SignedInGamer signedInCurrentGamer = Input.signedInGamer(playerIndex);
                return signedInCurrentGamer != null && signedInCurrentGamer.IsSignedInToLive && signedInCurrentGamer.Privileges.AllowOnlineSessions;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Player Details

        /// <summary>
        /// Relies on both lists having the same length, since one index is used for both. Each
        /// entry is disposed and nulled, and then both lists are emptied.
        /// </summary>
        private static void clearDownGamerDetails()
        {
            for (int i = 0; i < gamerProfiles.Count; i++)
            {
                if (gamerProfiles[i] != null)
                {
                    try
                    {
                        gamerProfiles[i].Dispose();
                    }
                    catch
                    {
                    }
                    gamerProfiles[i] = null;
                }
                if (gamerPictures[i] != null)
                {
                    try
                    {
                        gamerPictures[i].Dispose();
                    }
                    catch
                    {
                    }
                    gamerPictures[i] = null;
                }
            }

            gamerProfiles.Clear();
            gamerPictures.Clear();
        }

        public static Texture2D getGamerPicture(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return Input.silhouette;

            // A fixed index skips the session bounds check and must be under 31, the size of the
            // fixed arrays.
            if (isFixed)
                return fixedGamerPictures[index];

            if (index >= networkSession.AllGamers.Count)
                return Input.silhouette;

            // While the profile is loading, one of 8 ticker frames is returned, each shown for 8
            // counts. For example, a counter of 100 gives 100 % 64 = 36, and 36 / 8 = 4, so frame
            // 4.
            if (gettingGamerProfile[networkSession.AllGamers[index].Id])
                return smallTickerImages[(int)((Game1.globalAnimationLoopCounter % 64) / 8)];

            // Matches the picture's Tag against the gamer's Id. When no picture has loaded, the
            // silhouette is returned.
            for (int i = 0; i < gamerPictures.Count; i++)
                if ((byte)gamerPictures[i].Tag == networkSession.AllGamers[index].Id)
                    return gamerPictures[i];

            return Input.silhouette;
        }

        public static string getGamerTag(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return "";

            if (isFixed)
                return fixedGamerTags[index];

            // An out-of-range position yields an empty tag instead of throwing.
            if (index >= networkSession.AllGamers.Count)
                return "";

            return networkSession.AllGamers[index].Gamertag;
        }

        public static int getGamerscore(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return 0;

            if (isFixed)
                return fixedGamerscores[index];

            // Returns -1 when the position is out of range or the profile has not loaded yet, but
            // 0 when there is no session.
            if (index >= networkSession.AllGamers.Count)
                return -1;

            for (int i = 0; i < gamerPictures.Count; i++)
                if ((byte)gamerPictures[i].Tag == networkSession.AllGamers[index].Id)
                    return gamerProfiles[i].GamerScore;

            return -1;
        }

        /// <summary>
        /// Compares references to the first local gamer. Only that gamer's position is tracked.
        /// </summary>
        private static void setNetworkGamerIndex()
        {
            if (!networkSessionActive())
                return;

            networkGamerIndex = -1;
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
                if (networkSession.AllGamers[i] == networkSession.LocalGamers[0])
                {
                    networkGamerIndex = i;
                    return;
                }
        }

        public static bool playerReady(int index)
        {
            if (!networkSessionActive())
                return false;

            // The index is a live AllGamers position.
            return networkSession.AllGamers[index].IsReady;
        }

        public static void setReadyState(bool readyState)
        {
            if (networkSessionActive())
                networkSession.AllGamers[networkGamerIndex].IsReady = readyState;
        }

        public static bool everyoneReady()
        {
            if (!networkSessionActive())
                return false;

            return networkSession.IsEveryoneReady;
        }

        public static int gamerCount()
        {
            if (!networkSessionActive())
                return 0;

            return networkSession.AllGamers.Count;
        }

        /// <summary>
        /// Takes a snapshot of all 31 positions. Positions beyond the current count get an empty
        /// tag, the silhouette and a score of -1.
        /// </summary>
        public static void fixNetworkState()
        {
            if (!networkSessionActive())
                return;

            fixedNetworkGamerIndex = networkGamerIndex;

            for (int i = 0; i < fixedGamerTags.Length; i++)
            {
                fixedGamerTags[i] = getGamerTag(i, false);
                fixedGamerPictures[i] = getGamerPicture(i, false);
                fixedGamerscores[i] = getGamerscore(i, false);
            }

            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                // Id-to-position entries for gamers who are not present keep their old values.
                fixedSenderIndexValues[networkSession.AllGamers[i].Id] = (byte)i;
                fixedNetworkIDs[i] = networkSession.AllGamers[i].Id;
            }
        }

        public static int getNetworkGamerIndex(bool isFixed)
        {
            return isFixed ? fixedNetworkGamerIndex : networkGamerIndex;
        }

        #endregion

        #region Game State

        /// <summary>
        /// Pairs avatar i with gamer i. A missing (null) description throws when IsValid is read,
        /// and the catch then generates a random avatar.
        /// </summary>
        public static void assignAvatars(Avatar[] avatars)
        {
            if (!networkSessionActive())
                return;

            // Stops at whichever is shorter, the avatar array or the gamer list.
            for (int i = 0; i < Math.Min(avatars.Length, networkSession.AllGamers.Count); i++)
                try
                {
                    avatars[i].avatarDescription = avatarDescriptions[networkSession.AllGamers[i].Id];
                    if (avatars[i].avatarDescription.IsValid)
                        avatars[i].createNewAvatarRenderer();
                    else
                        avatars[i].generateRandomAvatar();
                }
                catch
                {
                    avatars[i].generateRandomAvatar();
                }
        }

        #endregion

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            // Text displayed while the game is loading from netework invite
            if (Game1.gameState == Game1.GameState.LoadingContent && Game1.drawPass == Game1.DrawPasses._2DPass)
            {
                // The text is shown only while an accepted invite waits for loading to finish, and
                // only in the 2D pass.
                if (needToJoinGame)
                {
                    int inviteLoadingTextCurrentY = inviteLoadingTextY;
                    for (int i = 0; i < inviteLoadingMessage.Length; i++)
                    {
                        Text.drawText(inviteLoadingMessage[i], inviteLoadingFontSize, inviteLoadingTextX, inviteLoadingTextCurrentY, inviteLoadingTextColour);
                        // Each line is drawn inviteLoadingTextGap pixels below the one before it.
                        inviteLoadingTextCurrentY += inviteLoadingTextGap;
                    }
                }
            }

            base.Draw(gameTime);
        }

        public static bool isChatting(int index, bool isFixed)
        {
            if (!networkSessionActive())
                return false;

            // For a fixed index, searches the live gamers for the one whose snapshot position
            // matches. Returns false when that gamer has gone.
            if (isFixed)
            {
                for (int i = 0; i < networkSession.AllGamers.Count; i++)
                {
                    if (fixedSenderIndexValues[networkSession.AllGamers[i].Id] == index)
                        return networkSession.AllGamers[i].IsTalking && !networkSession.AllGamers[i].IsMutedByLocalUser;
                }

                return false;
            }

            // A live index reads the gamer at that position directly. A gamer muted by the local
            // user counts as not chatting.
            return networkSession.AllGamers[index].IsTalking && !networkSession.AllGamers[index].IsMutedByLocalUser;
        }

        #endregion

        private static int getNextPacketReaderIndex()
        {
            // Wraps after the last reader, so 99 is followed by 0.
            nextFreePacketReaderIndex = (nextFreePacketReaderIndex + 1) % packetReaders.Length;
            return nextFreePacketReaderIndex;
        }

        /// <summary>
        /// Compares the Id recorded at this fixed position against the Ids of the gamers currently
        /// in the session.
        /// </summary>
        public static bool fixedPlayerStillConnected(int index)
        {
            if (!networkSessionActive())
                return false;

            for (int i = 0; i < networkSession.AllGamers.Count; i++)
                if (networkSession.AllGamers[i].Id == fixedNetworkIDs[index])
                    return true;

            return false;
        }
    }
}
