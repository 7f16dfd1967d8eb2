/*
 * Polls four gamepads once per update and answers button, trigger and thumbstick queries, either
 * across every controller or for one joined player slot mapped to its controller through
 * playerControllers. It also records which controllers have joined, in slot order, and keeps each
 * signed-in gamer's picture and gamerscore. Registered delegates are told when a slot joins, signs
 * in or out, or shifts down after another player is removed. Update must run every frame: it hooks
 * the sign-in events once, runs any deferred sign-in delegates, then moves the current states into
 * the previous ones and polls again, which is what single-press checks compare. Nearly all state
 * is static, so the one constructed component drives data that any code can query, along with
 * vibration decay, presence, the on-screen keyboard and the marketplace.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    /// <summary>
    /// Being a game component is what gets Update called each frame. Every query below reads the
    /// static arrays that this component's Update refreshes.
    /// </summary>
    public class Input : DrawableGameComponent
    {
        //indicates how far in any direction, from 0 to 1, that a thumbstick is moved for it to be considered recognised as highly rotated
        private const float leftThumbstickCutOffPoint = 0.65f;
        /// <summary>
        /// A stick axis counts as pushed once its value reaches 0.65 in that direction. For
        /// example, an X of 0.7 counts as right and 0.6 does not; -0.7 counts as left.
        /// </summary>
        private const float rightThumbstickCutOffPoint = 0.65f;

        //indicates how far down a trigger must be depressed to be considered recognised
        private const float leftTriggerCutOffPoint = 0.5f;
        /// <summary>
        /// A trigger counts as pressed from 0.5 upward, so a reading of 0.3 is ignored and 0.55
        /// counts.
        /// </summary>
        private const float rightTriggerCutOffPoint = 0.5f;


        /// <summary>
        /// Set by the constructor. Used for IsActive when polling and connection checks, and for
        /// the GraphicsDevice when gamer pictures are built.
        /// </summary>
        static Game game;

        /// <summary>
        /// Indexed by controller number, not by player slot, so controller 2 with nobody signed in
        /// shows the third name whatever slot it joined.
        /// </summary>
        static string[] gamerTagsForPlayersNotSignedIn = new string[] { "Player 1", "Player 2", "Player 3", "Player 4" };

        /// <summary>
        /// A default state with every button up, sticks centred and triggers at zero. It overwrites
        /// both state arrays while the game is inactive, so every query then reports nothing
        /// pressed.
        /// </summary>
        static GamePadState emptyGamePadState = new GamePadState();

        public static Color buttonAColour = new Color(192, 255, 128);
        public static Color buttonBColour = new Color(255, 128, 128);
        public static Color buttonXColour = new Color(128, 192, 255);
        public static Color buttonYColour = new Color(255, 255, 128);

        /// <summary>
        /// Both arrays are indexed by controller number 0 to 3, matching PlayerIndex One to Four.
        /// The previous array holds the state polled on the update before the current one.
        /// </summary>
        static GamePadState[] currentGP = new GamePadState[4];
        static GamePadState[] previousGP = new GamePadState[4];

        /// <summary>
        /// Per-controller rumble strengths. They are pushed to the pads and reduced by 0.02 on
        /// every active update until they reach zero.
        /// </summary>
        static float[] controllerVibrationLeft = new float[4];
        static float[] controllerVibrationRight = new float[4];

        /// <summary>
        /// Maps player slot to controller number, with -1 for an empty slot. Joining fills the
        /// first empty slot and removal shifts later slots down, so assigned slots stay packed from
        /// slot 0; activePlayers relies on that.
        /// </summary>
        public static int[] playerControllers = new int[] { -1, -1, -1, -1 }; //as set in the joint screen

        /// <summary>
        /// Indexed by controller number. A null entry makes the picture getters return the
        /// silhouette instead.
        /// </summary>
        static Texture2D[] gamerPictures = new Texture2D[4];
        /// <summary>
        /// Indexed by controller number. -1 means no score is known, either because nobody is
        /// signed in or because the profile could not be read.
        /// </summary>
        static int[] gamerScores = new int[4] { -1, -1, -1, -1 };

        /// <summary>
        /// Counts updates in which no pad state changed, and is reset to 0 by any change. While the
        /// game is inactive it keeps rising.
        /// </summary>
        public static int framesSinceLastButtonPress;

        /// <summary>
        /// Fallback image returned whenever no gamer picture is held for a controller.
        /// </summary>
        public static Texture2D silhouette;

        public static Texture2D buttonGuideImage;
        public static Texture2D buttonStartImage;
        public static Texture2D buttonBackImage;
        public static Texture2D buttonAImage;
        public static Texture2D buttonBImage;
        public static Texture2D buttonXImage;
        public static Texture2D buttonYImage;
        public static Texture2D leftStickImage;
        public static Texture2D rightStickImage;
        public static Texture2D leftTriggerImage;
        public static Texture2D rightTriggerImage;
        public static Texture2D leftShoulderImage;
        public static Texture2D rightShoulderImage;
        public static Texture2D DPadImage;

        /// <summary>
        /// Loads the prompt images and creates the per-slot delegate lists. The delegate lists are
        /// static but only built here, so addSignedInDelegateFunction must not be called before an
        /// Input has been constructed. Constructing another Input would replace the lists and drop
        /// every earlier registration.
        /// </summary>
        public Input(Game game)
            : base(game)
        {
            // Stored statically so that the static methods, and the sign-in callbacks, can reach
            // the game.
            Input.game = game;

            //texture loading
            silhouette = game.Content.Load<Texture2D>("images\\fixed\\silhouette");

            buttonGuideImage = game.Content.Load<Texture2D>("images\\fixed\\guide");
            buttonStartImage = game.Content.Load<Texture2D>("images\\fixed\\start");
            buttonBackImage = game.Content.Load<Texture2D>("images\\fixed\\back");
            buttonAImage = game.Content.Load<Texture2D>("images\\fixed\\A");
            buttonBImage = game.Content.Load<Texture2D>("images\\fixed\\B");
            buttonXImage = game.Content.Load<Texture2D>("images\\fixed\\X");
            buttonYImage = game.Content.Load<Texture2D>("images\\fixed\\Y");
            leftStickImage = game.Content.Load<Texture2D>("images\\fixed\\leftstick");
            rightStickImage = game.Content.Load<Texture2D>("images\\fixed\\rightstick");
            leftTriggerImage = game.Content.Load<Texture2D>("images\\fixed\\lefttrigger");
            rightTriggerImage = game.Content.Load<Texture2D>("images\\fixed\\righttrigger");
            leftShoulderImage = game.Content.Load<Texture2D>("images\\fixed\\leftshoulder");
            rightShoulderImage = game.Content.Load<Texture2D>("images\\fixed\\rightshoulder");
            DPadImage = game.Content.Load<Texture2D>("images\\fixed\\dpad");


            // One list of each delegate kind per player slot. Slot 0's lists are the ones run when
            // slot 0 joins, signs in or out, or is shifted.
            for (int i = 0; i < 4; i++)
            {
                playerJoinedOrSignedInDelegateFunctions[i] = new List<PlayerJoinedOrSignedInDelegateFunction>();
                playerJoinedWithoutBeingSignedInDelegateFunctions[i] = new List<PlayerJoinedWithoutBeingSignedInDelegateFunction>();
                playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i] = new List<PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction>();
            }
        }

        /// <summary>
        /// Three parallel arrays of per-slot delegate lists. addSignedInDelegateFunction always
        /// adds to all three at once, so for each slot their counts stay equal.
        /// </summary>
        static List<PlayerJoinedOrSignedInDelegateFunction>[] playerJoinedOrSignedInDelegateFunctions = new List<PlayerJoinedOrSignedInDelegateFunction>[4];
        static List<PlayerJoinedWithoutBeingSignedInDelegateFunction>[] playerJoinedWithoutBeingSignedInDelegateFunctions = new List<PlayerJoinedWithoutBeingSignedInDelegateFunction>[4];
        static List<PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction>[] playerSwappedByRemovalOfAnotherPlayerDelegateFunctions = new List<PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction>[4];


        /// <summary>
        /// Static so that the SignedIn and SignedOut handlers are attached only once, even across
        /// updates.
        /// </summary>
        static bool signedInEventsSetUp = false;
        /// <summary>
        /// The gamer whose profile finished loading most recently. A later completion overwrites it
        /// before Update reads it, so only one gamer is held at a time.
        /// </summary>
        SignedInGamer signInDelegatesGamer;
        /// <summary>
        /// Set by the profile callback and cleared by Update. This moves the sign-in delegates onto
        /// the update path instead of running them inside the asynchronous callback.
        /// </summary>
        static bool callSignInDelegates = false;

        /// <summary>
        /// While content is loading, nothing is polled and no events are hooked. The first update
        /// after loading attaches the sign-in events, then runs the deferred sign-in delegates,
        /// then polls the pads.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Returning here leaves the state arrays as they were. Queries made during loading see
            // the last polled or default states.
            if (Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Update(gameTime);
                return;
            }

            //this needs to be done after gamer services is up and running, so it's done on the first update rather than in the constructor
            if (!signedInEventsSetUp)
            {
                // The handlers are instance methods, so they stay tied to this component. The
                // static flag below keeps them from being attached twice.
                SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(gamerSignedIn);
                SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(gamerSignedOut);

                signedInEventsSetUp = true;
            }
            

            if (callSignInDelegates)
            {
                // Cleared before the delegates run, so a delegate that triggers another sign-in
                // completion queues it for the next update instead of losing it.
                callSignInDelegates = false;

                //reget the player the gamer corresponds to and update the delegates
                int playerIndex = -1;

                //this goes through the player controllers to see which player the change corresponds to (if, indded, it corresponds to any)
                //and if so, also calls the relevant delegates
                for (int i = 0; i < 4; i++)
                {
                    // Finds the slot holding the gamer's controller. For example, with
                    // playerControllers {3,1,-1,-1} and a gamer on PlayerIndex.Two (controller 1),
                    // slot 1 matches. A gamer on a controller that has not joined matches no slot,
                    // and no delegates run.
                    if (playerControllers[i] == playerIndexToInt(signInDelegatesGamer.PlayerIndex))
                    {
                        playerIndex = i;
                        break;
                    }
                }
                if (playerIndex != -1)
                {
                    for (int j = 0; j < playerJoinedOrSignedInDelegateFunctions[playerIndex].Count; j++)
                    {
                        // Each delegate registered for that slot receives the signed-in gamer, in
                        // the order it was added.
                        playerJoinedOrSignedInDelegateFunctions[playerIndex][j](signInDelegatesGamer);
                    }
                }
            }
            


            // Polling happens after the sign-in work, so delegates run in this update still see
            // the previous frame's pad states.
            setKeyboardAndGamePadStates();
            

            base.Update(gameTime);
        }


        //CONVERTING CONTROLLERS TO PLAYERS
        public static PlayerIndex intToPlayerIndex(int controller)
        {
            // Maps controller numbers 0 to 3 to PlayerIndex One to Four. Any other value,
            // including the -1 of an empty slot, throws, so callers that go through
            // playerControllers must only pass assigned slots.
            switch (controller)
            {
                case 0: return PlayerIndex.One;
                case 1: return PlayerIndex.Two;
                case 2: return PlayerIndex.Three;
                case 3: return PlayerIndex.Four;
                default: throw new Exception("BS: Attempted to read player index of primary controller before it was assigned.");
            }
        }
        public static int playerIndexToInt(PlayerIndex playerIndex)
        {
            // The inverse of intToPlayerIndex. The default case is reached only by a PlayerIndex
            // value outside One to Four.
            switch (playerIndex)
            {
                case PlayerIndex.One: return 0;
                case PlayerIndex.Two: return 1;
                case PlayerIndex.Three: return 2;
                case PlayerIndex.Four: return 3;
                default: throw new Exception("BS: Attempted to read player index of primary controller before it was assigned.");
            }
        }


        /// <summary>
        /// Registers one delegate of each kind. A playerIndex of -1 adds the same three delegates
        /// to all four slots; otherwise they go only to that slot. Duplicates are not filtered, so
        /// registering the same delegate twice makes it run twice.
        /// </summary>
        public static void addSignedInDelegateFunction(PlayerJoinedOrSignedInDelegateFunction playerJoinedOrSignedInDelegateFunction, PlayerJoinedWithoutBeingSignedInDelegateFunction playerJoinedWithoutBeingSignedInDelegateFunction, PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction playerSwappedByRemovalOfAnotherPlayerDelegateFunction, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    playerJoinedOrSignedInDelegateFunctions[i].Add(playerJoinedOrSignedInDelegateFunction);
                    playerJoinedWithoutBeingSignedInDelegateFunctions[i].Add(playerJoinedWithoutBeingSignedInDelegateFunction);
                    playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i].Add(playerSwappedByRemovalOfAnotherPlayerDelegateFunction);
                }
            }
            else
            {
                playerJoinedOrSignedInDelegateFunctions[playerIndex].Add(playerJoinedOrSignedInDelegateFunction);
                playerJoinedWithoutBeingSignedInDelegateFunctions[playerIndex].Add(playerJoinedWithoutBeingSignedInDelegateFunction);
                playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[playerIndex].Add(playerSwappedByRemovalOfAnotherPlayerDelegateFunction);
            }
        }



        /// <summary>
        /// Only starts an asynchronous profile fetch. The signed-in gamer is passed as the state
        /// object so that the completion callback knows whose profile arrived.
        /// </summary>
        private void gamerSignedIn(object sender, SignedInEventArgs e)
        {
            //Get the profile and picture
            e.Gamer.BeginGetProfile(getProfileCompleted, e.Gamer);
        }
        private void getProfileCompleted(IAsyncResult result)
        {
            // Recovers the gamer passed to BeginGetProfile.
            SignedInGamer gamer = (SignedInGamer)result.AsyncState;

            try
            {
                // The picture and score are stored under the gamer's controller number. The
                // picture stream is disposed once the texture has been built from it.
                GamerProfile gamerProfile = gamer.EndGetProfile(result);

                using (Stream gamerPicture = gamerProfile.GetGamerPicture())
                    gamerPictures[playerIndexToInt(gamer.PlayerIndex)] = Texture2D.FromStream(game.GraphicsDevice, gamerPicture);
                gamerScores[playerIndexToInt(gamer.PlayerIndex)] = gamerProfile.GamerScore;
            }
            catch
            {
                //no profile could be read, so the silhouette is shown instead
                gamerPictures[playerIndexToInt(gamer.PlayerIndex)] = null;
                gamerScores[playerIndexToInt(gamer.PlayerIndex)] = -1;
            }

            // Any delegates run on the next Update, whether or not the profile was read.
            signInDelegatesGamer = gamer;
            callSignInDelegates = true;
        }

        /// <summary>
        /// Frees the picture texture before dropping the reference, then resets the score to
        /// unknown. Afterwards, the slot holding that controller, if there is one, runs its
        /// delegates for a player present but not signed in.
        /// </summary>
        private void gamerSignedOut(object sender, SignedOutEventArgs e)
        {
            //Remove this gamer's picture.
            if (gamerPictures[playerIndexToInt(e.Gamer.PlayerIndex)] != null)
                gamerPictures[playerIndexToInt(e.Gamer.PlayerIndex)].Dispose();
            gamerPictures[playerIndexToInt(e.Gamer.PlayerIndex)] = null;
            gamerScores[playerIndexToInt(e.Gamer.PlayerIndex)] = -1;

            //tell the delegates that this player is no longer signed in
            for (int i = 0; i < 4; i++)
            {
                // Only the first slot holding the controller is notified; the return below ends
                // the search.
                if (playerControllers[i] == playerIndexToInt(e.Gamer.PlayerIndex))
                {
                    for (int j = 0; j < playerJoinedWithoutBeingSignedInDelegateFunctions[i].Count; j++)
                    {
                        // Passes the slot number i, not the controller number, which matches what
                        // the other callers of these delegates pass.
                        playerJoinedWithoutBeingSignedInDelegateFunctions[i][j](i);
                    }

                    return;
                }
            }
        }
        /// <summary>
        /// Returns an empty string for an empty slot. Otherwise it returns the signed-in gamertag,
        /// or the fixed name for that controller when nobody is signed in on it.
        /// </summary>
        public static string getGamerTagPlayerIndex(int playerIndex)
        {
            if (playerControllers[playerIndex] == -1)
            {
                return "";
            }

            // Looks up the signed-in gamer by the PlayerIndex of the slot's controller. A null
            // result means no gamer is signed in on that pad.
            SignedInGamer gamer = Gamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])];

            if (gamer == null)
            {
                return gamerTagsForPlayersNotSignedIn[playerControllers[playerIndex]];
            }
            else
            {
                return gamer.Gamertag;
            }
        }
        /// <summary>
        /// Same as getGamerTagPlayerIndex, but it takes a controller number directly and has no
        /// empty-slot case; values outside 0 to 3 throw in intToPlayerIndex.
        /// </summary>
        public static string getGamerTagControllerIndex(int controllerIndex)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[intToPlayerIndex(controllerIndex)];

            if (gamer == null)
            {
                return gamerTagsForPlayersNotSignedIn[controllerIndex];
            }
            else
            {
                return gamer.Gamertag;
            }
        }
        /// <summary>
        /// Short-circuit order matters: the -1 check runs before intToPlayerIndex, which would
        /// throw on an empty slot. An empty slot therefore simply returns false.
        /// </summary>
        public static bool playerSignedIn(int playerIndex)
        {
            return playerControllers[playerIndex] != -1 && Gamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])] != null;
        }
        /// <summary>
        /// Requires the slot to have a controller, a gamer signed in on it, and that gamer to be
        /// signed in to Live. The first failed condition returns false before the next one is
        /// evaluated.
        /// </summary>
        public static bool playerSignedInToLive(int playerIndex)
        {
            return playerControllers[playerIndex] != -1 && Gamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])] != null && Gamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])].IsSignedInToLive == true;
        }
        public static Texture2D getGamerPicturePlayerIndex(int playerIndex)
        {
            // Has no empty-slot check, so the slot must hold a controller; -1 would index outside
            // gamerPictures.
            return gamerPictures[playerControllers[playerIndex]] == null ? silhouette : gamerPictures[playerControllers[playerIndex]];
        }
        public static Texture2D getGamerPictureControllerIndex(int controllerIndex)
        {
            return gamerPictures[controllerIndex] == null ? silhouette : gamerPictures[controllerIndex];
        }
        /// <summary>
        /// Returns -1 both for an empty slot and for a controller whose score is unknown.
        /// </summary>
        public static int getGamerScorePlayerIndex(int playerIndex)
        {
            if (playerControllers[playerIndex] == -1)
            {
                return -1;
            }
            return gamerScores[playerControllers[playerIndex]];
        }
        /// <summary>
        /// Reads the score array directly, so controllerIndex must be 0 to 3.
        /// </summary>
        public static int getGamerScoreControllerIndex(int controllerIndex)
        {
            return gamerScores[controllerIndex];
        }








        /// <summary>
        /// Returns true if a controller that's not already in the game is pressing start, hnece adding it to the game.
        /// </summary>
        public static bool detectControllerJoiningGame(bool onePlayerOnly)
        {
           // Passing -1 as the forced controller means only real Start presses count.
           return detectControllerJoiningGame(onePlayerOnly, -1);

        }

        /// <summary>
        /// Returns true if a controller that's not already in the game is pressing start, hnece adding it to the game.
        /// </summary>
        private static bool detectControllerJoiningGame(bool onePlayerOnly, int forcedController)
        {

            // Holds the first controller, checked in order 0 to 3, that pressed Start this frame
            // (or is forced) and is not already in any slot. For example, if controllers 1 and 2
            // both press Start and 1 already holds a slot, 2 is chosen.
            int anyControllerPressingStart = -1;

            // stateStartController with singlePress true needs Start down now and up on the
            // previous update, so holding Start does not join again on every frame.
            if (stateStartController(true, 0) || forcedController == 0)
            {
                // A controller already assigned to any slot is skipped, so one pad can never fill
                // two slots.
                if (playerControllers[0] != 0 && playerControllers[1] != 0 && playerControllers[2] != 0 && playerControllers[3] != 0)
                {
                    anyControllerPressingStart = 0;
                }
            }
            if (anyControllerPressingStart == -1 && (stateStartController(true, 1) || forcedController == 1))
            {
                if (playerControllers[0] != 1 && playerControllers[1] != 1 && playerControllers[2] != 1 && playerControllers[3] != 1)
                {
                    anyControllerPressingStart = 1;
                }
            }
            if (anyControllerPressingStart == -1 && (stateStartController(true, 2) || forcedController == 2))
            {
                if (playerControllers[0] != 2 && playerControllers[1] != 2 && playerControllers[2] != 2 && playerControllers[3] != 2)
                {
                    anyControllerPressingStart = 2;
                }
            }
            if (anyControllerPressingStart == -1 && (stateStartController(true, 3) || forcedController == 3))
            {
                if (playerControllers[0] != 3 && playerControllers[1] != 3 && playerControllers[2] != 3 && playerControllers[3] != 3)
                {
                    anyControllerPressingStart = 3;
                }
            }

            if (anyControllerPressingStart != -1)
            {
                // With onePlayerOnly, only slot 0 is considered. If slot 0 is already taken, the
                // method returns false even though a new controller pressed Start.
                for (int i = 0; i < (onePlayerOnly ? 1 : playerControllers.Length); i++)
                {
                    // Fills the first empty slot. For example, with {1,-1,-1,-1}, controller 3
                    // goes into slot 1, giving {1,3,-1,-1}.
                    if (playerControllers[i] == -1)
                    {
                        playerControllers[i] = anyControllerPressingStart;

                        //if that player is already signed in, call the delegate functions that should be called when they are signed in
                        int indexOfPlayerAlreadySignedIn = -1;
                        // Searches the signed-in gamers for one on the joining controller, so that
                        // a player who was already signed in gets the signed-in delegates straight
                        // away instead of waiting for a sign-in event.
                        for (int j = 0; j < Gamer.SignedInGamers.Count; j++)
                        {
                            if (Gamer.SignedInGamers[j].PlayerIndex == intToPlayerIndex(anyControllerPressingStart))
                            {
                                indexOfPlayerAlreadySignedIn = j;
                                break;
                            }
                        }

                        if (indexOfPlayerAlreadySignedIn != -1)
                        {
                            for (int j = 0; j < playerJoinedOrSignedInDelegateFunctions[i].Count; j++)
                            {
                                // Delegates for the slot receive the already signed-in gamer.
                                playerJoinedOrSignedInDelegateFunctions[i][j](Gamer.SignedInGamers[indexOfPlayerAlreadySignedIn]);
                            }
                        }
                        else
                        {
                            for (int j = 0; j < playerJoinedWithoutBeingSignedInDelegateFunctions[i].Count; j++)
                            {
                                // Without a signed-in gamer on that controller, the slot's
                                // delegates are told the slot number instead.
                                playerJoinedWithoutBeingSignedInDelegateFunctions[i][j](i);
                            }
                        }

                        // Only one controller joins per call, even if several pressed Start on the
                        // same frame; the others can join on later frames only if they press Start
                        // again.
                        return true;
                    }
                }
            }

            // Returned when no eligible controller pressed Start or when no suitable slot was
            // empty.
            return false;
        }
        
        /// <summary>
        /// Makes a controller "press start", hence joining the game in the player index.
        /// </summary>
        public static void forceControllerToJoinGame(PlayerIndex playerIndexToJoin)
        {
            // Always uses onePlayerOnly, so the forced controller can only take slot 0, and only
            // when slot 0 is empty and that controller is not already in a slot.
            detectControllerJoiningGame(true, playerIndexToInt(playerIndexToJoin));
        }

        
        














        #region managing controllers in game

        /// <summary>
        /// Empties every slot, or every slot but slot 0 when exceptFirst is set. No delegates are
        /// notified and no pictures or scores are touched.
        /// </summary>
        public static void clearControllersInGame(bool exceptFirst)
        {
            //clear all game data
            for (int i = exceptFirst ? 1 : 0; i < playerControllers.Length; i++)
            {
                if (playerControllers[i] != -1)
                {
                    playerControllers[i] = -1;
                }
            }
        }

        /// <summary>
        /// Shifts every later slot down by one so that assigned slots stay packed from slot 0, then
        /// notifies the first empty slot. For example, {2,0,3,-1} with player 0 removed becomes
        /// {0,3,-1,-1}.
        /// </summary>
        public static void removePlayerFromGame(int playerIndex)
        {
            //move the remaining players along
            for (int i = playerIndex; i < 3; i++)
            {
                // Only occupied slots are shifted. In the example above, slot 2 (holding 3) is
                // also occupied, so it takes slot 3's -1 and its swap delegates still run with 3.
                if (playerControllers[i] != -1)
                {
                    playerControllers[i] = playerControllers[i + 1];

                    for (int j = 0; j < playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i].Count; j++)
                    {
                        // Each slot's swap delegates receive i + 1, the slot whose player now sits
                        // in slot i.
                        playerSwappedByRemovalOfAnotherPlayerDelegateFunctions[i][j](i + 1);
                    }
                }
            }
            // Slot 3 has no later slot to copy from, so it is always emptied.
            playerControllers[3] = -1;
            
            //notify the first empty slot
            for (int i = 0; i < 4; i++)
            {
                // With the example result {0,3,-1,-1}, slot 2 is the first empty slot, so its
                // delegates run with 2; later empty slots are not notified.
                if (playerControllers[i] == -1)
                {
                    for (int j = 0; j < playerJoinedWithoutBeingSignedInDelegateFunctions[i].Count; j++)
                    {
                        playerJoinedWithoutBeingSignedInDelegateFunctions[i][j](i);
                    }

                    return;
                }
            }
        }

        #endregion




        /// <summary>
        /// Selects which rumble motor setControllerVibration affects.
        /// </summary>
        public enum ControllerVibration
        {
            Left,
            Right,
            Both
        }
        /// <summary>
        /// Requests rumble on the controller in a player slot; the slot must hold a controller,
        /// since -1 would index outside the arrays. Actual output happens on the next poll, then
        /// fades.
        /// </summary>
        public static void setControllerVibration(int playerIndex, float amount, ControllerVibration vibration)
        {
            if (vibration == ControllerVibration.Left || vibration == ControllerVibration.Both)
            {
                // Taking the maximum means a weaker request never cuts short a stronger one still
                // running. For example, current 0.6 with a request of 0.3 stays 0.6.
                controllerVibrationLeft[playerControllers[playerIndex]] = Math.Max(amount, controllerVibrationLeft[playerControllers[playerIndex]]);
            }
            if (vibration == ControllerVibration.Right || vibration == ControllerVibration.Both)
            {
                controllerVibrationRight[playerControllers[playerIndex]] = Math.Max(amount, controllerVibrationRight[playerControllers[playerIndex]]);
            }
        }

        /// <summary>
        /// Called from Update once per frame. Inactive games get blank states and stopped rumble;
        /// active games shift current to previous, poll all four pads, update the idle counter and
        /// apply decaying vibration.
        /// </summary>
        public static void setKeyboardAndGamePadStates()
        {
                // Blanking both current and previous states makes every press and stick query
                // false while the game is inactive, and leaves no stale edges when it becomes
                // active again.
                if (!game.IsActive)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        previousGP[i] = emptyGamePadState; ;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        currentGP[i] = emptyGamePadState; ;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        // Rumble is switched off while inactive, but the stored strengths are not
                        // reset, so the motors resume from those values on the next active poll.
                        GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
                    }
                    framesSinceLastButtonPress++;
                    return;
                }

                

                // Must happen before polling: single-press checks compare the newly polled state
                // against this copy of the last one.
                for (int i = 0; i < 4; i++)
                {
                    previousGP[i] = currentGP[i];
                }


                currentGP[0] = GamePad.GetState(PlayerIndex.One);
                currentGP[1] = GamePad.GetState(PlayerIndex.Two);
                currentGP[2] = GamePad.GetState(PlayerIndex.Three);
                currentGP[3] = GamePad.GetState(PlayerIndex.Four);

                // The counter rises only when all four pads are unchanged by GamePadState
                // equality, so any change on any pad, joined or not, resets it.
                if (currentGP[0] == previousGP[0] && currentGP[1] == previousGP[1] && currentGP[2] == previousGP[2] && currentGP[3] == previousGP[3])
                {
                    framesSinceLastButtonPress++;
                }
                else
                {
                    framesSinceLastButtonPress=0;
                }

                // controllerIndex always equals i here, so each pad receives its own stored
                // strengths.
                int controllerIndex = 0;
                for (int i = 0; i < 4; i++)
                {
                    // The pad gets the stored strength first and the decay comes after, so a
                    // request of 0.5 is felt at 0.5 on its first frame.
                    GamePad.SetVibration((PlayerIndex)i, controllerVibrationLeft[controllerIndex], controllerVibrationRight[controllerIndex]);
                    if (controllerVibrationLeft[controllerIndex] > 0)
                    {
                        // Decays 0.02 per active update, clamped at zero. For example, 0.5 reaches
                        // 0 after 25 updates.
                        controllerVibrationLeft[controllerIndex] = Math.Max(controllerVibrationLeft[controllerIndex] - 0.02f, 0);
                    }
                    if (controllerVibrationRight[controllerIndex] > 0)
                    {
                        controllerVibrationRight[controllerIndex] = Math.Max(controllerVibrationRight[controllerIndex] - 0.02f, 0);
                    }
                    controllerIndex++;
                }
            
        }
        #region check states in general


        /// <summary>
        /// Defaults to single-press and to checking all four controllers, joined or not.
        /// </summary>
        public static bool stateA(bool singlePress = true)
        {
            return stateA(singlePress, -1);
        }
        public static bool stateA(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i=0 ; i<4; i++)
                {
                    // With -1, any of the four controllers counts, whether or not it has joined a
                    // slot.
                    if (currentGP[i].IsButtonDown(Buttons.A))
                    {
                        // singlePress true demands that A was up on the previous update. Held down
                        // for three updates, A therefore reports true only on the first; with
                        // singlePress false it reports true on all three.
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.A))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                // For a real slot, the check goes through playerControllers, so the slot must hold
                // a controller; -1 here would index outside the arrays.
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.A) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.A));
            }
        }


        /// <summary>
        /// Same edge rule as stateA but for B. This one-argument overload has no default, so
        /// callers must choose single-press or held.
        /// </summary>
        public static bool stateB(bool singlePress)
        {
            return stateB(singlePress, -1);
        }
        public static bool stateB(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.B))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.B))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.B) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.B));
            }
        }


        public static bool stateX(bool singlePress)
        {
            return stateX(singlePress, -1);
        }
        public static bool stateX(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.X))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.X))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.X) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.X));
            }
        }


        public static bool stateY(bool singlePress)
        {
            return stateY(singlePress, -1);
        }
        public static bool stateY(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Y))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.Y))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Y) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Y));
            }
        }



        public static bool stateLeftShoulder(bool singlePress)
        {
            return stateLeftShoulder(singlePress, -1);
        }
        public static bool stateLeftShoulder(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.LeftShoulder))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.LeftShoulder))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftShoulder) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftShoulder));
            }
        }


        public static bool stateRightShoulder(bool singlePress)
        {
            return stateRightShoulder(singlePress, -1);
        }
        public static bool stateRightShoulder(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.RightShoulder))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.RightShoulder))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightShoulder) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightShoulder));
            }
        }



        /// <summary>
        /// Checks every controller's left trigger against the 0.5 cut-off. A single press means at
        /// or above 0.5 now and below it on the previous update; for example, 0.3 then 0.6 is a
        /// press, while 0.6 then 0.8 is not.
        /// </summary>
        public static bool stateLeftTrigger(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftTriggerController(i) >= leftTriggerCutOffPoint)
                {
                    if (!singlePress || amountLeftTriggerController(i, true) < leftTriggerCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateLeftTrigger(bool singlePress, int playerIndex)
        {
            // Reads the slot's current value through amountLeftTrigger and its previous one
            // through amountLeftTriggerPlayer, so the slot must hold a controller.
            return amountLeftTrigger(playerIndex) >= leftTriggerCutOffPoint && (!singlePress || amountLeftTriggerPlayer(playerIndex, true) < leftTriggerCutOffPoint);
        }


        public static bool stateRightTrigger(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightTriggerController(i) >= rightTriggerCutOffPoint)
                {
                    if (!singlePress || amountRightTriggerController(i, true) < rightTriggerCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateRightTrigger(bool singlePress, int playerIndex)
        {
            return amountRightTrigger(playerIndex) >= rightTriggerCutOffPoint && (!singlePress || amountRightTriggerPlayer(playerIndex, true) < rightTriggerCutOffPoint);
        }



        /// <summary>
        /// Checks Start on every controller by default. It differs from stateStartController in
        /// that a single player slot can also be given.
        /// </summary>
        public static bool stateStart(bool singlePress = true)
        {
            return stateStart(singlePress, -1);
        }
        public static bool stateStart(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Start))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.Start))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Start) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Start));
            }
        }
        /// <summary>
        /// Reads a controller number directly, without the player-slot mapping. The join logic uses
        /// it because the controller that presses Start has no slot yet.
        /// </summary>
        public static bool stateStartController(bool singlePress, int controllerIndex)
        {
            return currentGP[controllerIndex].IsButtonDown(Buttons.Start) && (!singlePress || !previousGP[controllerIndex].IsButtonDown(Buttons.Start));
        }



        public static bool stateBack(bool singlePress)
        {
            return stateBack(singlePress, -1);
        }
        public static bool stateBack(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Back))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.Back))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Back) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Back));
            }
        }




        public static bool stateDPadUp(bool singlePress)
        {
            return stateDPadUp(singlePress, -1);
        }
        public static bool stateDPadUp(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadUp))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadUp))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadUp) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadUp));
            }
        }


        public static bool stateDPadDown(bool singlePress)
        {
            return stateDPadDown(singlePress, -1);
        }
        public static bool stateDPadDown(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadDown))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadDown))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadDown) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadDown));
            }
        }


        public static bool stateDPadLeft(bool singlePress)
        {
            return stateDPadLeft(singlePress, -1);
        }
        public static bool stateDPadLeft(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadLeft))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadLeft))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadLeft) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadLeft));
            }
        }


        public static bool stateDPadRight(bool singlePress)
        {
            return stateDPadRight(singlePress, -1);
        }
        public static bool stateDPadRight(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadRight))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadRight))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadRight) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadRight));
            }
        }





        /// <summary>
        /// An upward push is Y at or above 0.65. A single press is one that crosses the cut-off
        /// this update, for example Y going from 0.4 to 0.8.
        /// </summary>
        public static bool stateLeftThumbstickUp(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickYController(i) >= leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickYController(i, true) < leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateLeftThumbstickUp(bool singlePress, int playerIndex)
        {
            return amountLeftThumbstickY(playerIndex) >= leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickY(playerIndex, true) < leftThumbstickCutOffPoint);
        }


        /// <summary>
        /// Mirror of the up check: Y must be at or below -0.65 now and, for a single press, above
        /// -0.65 on the previous update.
        /// </summary>
        public static bool stateLeftThumbstickDown(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickYController(i) <= -leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickYController(i, true) > -leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateLeftThumbstickDown(bool singlePress, int playerIndex)
        {
            return amountLeftThumbstickY(playerIndex) <= -leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickY(playerIndex, true) > -leftThumbstickCutOffPoint);
        }


        public static bool stateLeftThumbstickLeft(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickXController(i) <= -leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickXController(i, true) > -leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateLeftThumbstickLeft(bool singlePress, int playerIndex)
        {
            // Uses amountLeftThumbstickX for the current value and amountLeftThumbstickXPlayer for
            // the previous one; both go through the slot mapping.
            return amountLeftThumbstickX(playerIndex) <= -leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickXPlayer(playerIndex, true) > -leftThumbstickCutOffPoint);
        }



        public static bool stateLeftThumbstickRight(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickXController(i) >= leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickXController(i, true) < leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateLeftThumbstickRight(bool singlePress, int playerIndex)
        {
            return amountLeftThumbstickX(playerIndex) >= leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickXPlayer(playerIndex, true) < leftThumbstickCutOffPoint);
        }

        /// <summary>
        /// Checks the left stick being clicked in as a button, not its direction.
        /// </summary>
        public static bool stateLeftThumbstick(bool singlePress)
        {
            return stateLeftThumbstick(singlePress, -1);
        }
        public static bool stateLeftThumbstick(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.LeftStick))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.LeftStick))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftStick) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftStick));
            }
        }

        //checks two above and two below mixed
        public static bool movingUp(bool singlePress, int playerIndex = -1)
        {
            // Combines D-pad and left stick. With playerIndex -1, the all-controller stick
            // overload is chosen because the two-argument overload would index playerControllers
            // with -1.
            return stateDPadUp(singlePress, playerIndex) || (playerIndex == -1 ? stateLeftThumbstickUp(singlePress) : stateLeftThumbstickUp(singlePress, playerIndex));
        }
        public static bool movingDown(bool singlePress, int playerIndex = -1)
        {
            return stateDPadDown(singlePress, playerIndex) || (playerIndex == -1 ? stateLeftThumbstickDown(singlePress) : stateLeftThumbstickDown(singlePress, playerIndex));
        }
        /// <summary>
        /// Unlike movingUp and movingDown, this passes playerIndex straight to the stick's
        /// two-argument overload, so it needs a real slot that holds a controller.
        /// </summary>
        public static bool movingLeft(bool singlePress, int playerIndex)
        {
            return stateDPadLeft(singlePress, playerIndex) || stateLeftThumbstickLeft(singlePress, playerIndex);
        }
        public static bool movingRight(bool singlePress, int playerIndex)
        {
            return stateDPadRight(singlePress, playerIndex) || stateLeftThumbstickRight(singlePress, playerIndex);
        }





        /// <summary>
        /// The right-stick direction checks follow the same rules as the left stick, using the same
        /// 0.65 cut-off.
        /// </summary>
        public static bool stateRightThumbstickUp(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickYController(i) >= rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickYController(i, true) < rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateRightThumbstickUp(bool singlePress, int playerIndex)
        {
            return amountRightThumbstickY(playerIndex) >= rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickY(playerIndex, true) < rightThumbstickCutOffPoint);
        }


        public static bool stateRightThumbstickDown(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickYController(i) <= -rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickYController(i, true) > -rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateRightThumbstickDown(bool singlePress, int playerIndex)
        {
            return amountRightThumbstickY(playerIndex) <= -rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickY(playerIndex, true) > -rightThumbstickCutOffPoint);
        }


        public static bool stateRightThumbstickLeft(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickXController(i) <= -rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickXController(i, true) > -rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateRightThumbstickLeft(bool singlePress, int playerIndex)
        {
            return amountRightThumbstickX(playerIndex) <= -rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickXPlayer(playerIndex, true) > -rightThumbstickCutOffPoint);
        }



        public static bool stateRightThumbstickRight(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickXController(i) >= rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickXController(i, true) < rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool stateRightThumbstickRight(bool singlePress, int playerIndex)
        {
            return amountRightThumbstickX(playerIndex) >= rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickXPlayer(playerIndex, true) < rightThumbstickCutOffPoint);
        }

        /// <summary>
        /// Checks the right stick being clicked in as a button.
        /// </summary>
        public static bool stateRightThumbstick(bool singlePress)
        {
            return stateRightThumbstick(singlePress, -1);
        }
        public static bool stateRightThumbstick(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.RightStick))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.RightStick))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightStick) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightStick));
            }
        }


        #endregion



        #region get amounts of
        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        public static float amountLeftThumbstickX(int playerIndex)
        {
            // Returns the current value only; the overload with previous selects last update's
            // reading for the single-press checks.
            return amountLeftThumbstickXPlayer(playerIndex, false);
            
        }
        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        static float amountLeftThumbstickXPlayer(int playerIndex, bool previous)
        {
            // previous picks the state from the update before the latest poll. The player slot is
            // mapped to a controller first, so the slot must be assigned.
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticksPrevious.Left.X;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticks.Left.X;
            }
        }
        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        static float amountLeftThumbstickXController(int controllerIndex)
        {
            // The Controller variants take a controller number 0 to 3 directly and are what the
            // all-controller checks loop over.
            return amountLeftThumbstickXController(controllerIndex, false);
        }
        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        static float amountLeftThumbstickXController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticksPrevious.Left.X;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticks.Left.X;
            }
        }



        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        public static float amountLeftThumbstickY(int playerIndex)
        {
            // The Y readers mirror the X readers but return the vertical axis.
            return amountLeftThumbstickY(playerIndex, false);
        }
        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        static float amountLeftThumbstickY(int playerIndex, bool previous)
        {
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticksPrevious.Left.Y;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticks.Left.Y;
            }
        }
        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        static float amountLeftThumbstickYController(int controllerIndex)
        {
            return amountLeftThumbstickYController(controllerIndex, false);
        }
        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        static float amountLeftThumbstickYController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticksPrevious.Left.Y;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticks.Left.Y;
            }
        }







        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        public static float amountRightThumbstickX(int playerIndex)
        {
            // The right-stick readers mirror the left-stick ones for the right stick.
            return amountRightThumbstickXPlayer(playerIndex, false);

        }
        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        static float amountRightThumbstickXPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticksPrevious.Right.X;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticks.Right.X;
            }
        }
        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        static float amountRightThumbstickXController(int controllerIndex)
        {
            return amountRightThumbstickXController(controllerIndex, false);
        }
        /// <summary>
        /// -1 is far left, 1 is far right
        /// </summary>
        static float amountRightThumbstickXController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticksPrevious.Right.X;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticks.Right.X;
            }
        }



        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        public static float amountRightThumbstickY(int playerIndex)
        {
            return amountRightThumbstickY(playerIndex, false);
        }
        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        static float amountRightThumbstickY(int playerIndex, bool previous)
        {
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticksPrevious.Right.Y;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[playerControllers[playerIndex]].ThumbSticks;

                return gamePadThumbSticks.Right.Y;
            }
        }
        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        static float amountRightThumbstickYController(int controllerIndex)
        {
            return amountRightThumbstickYController(controllerIndex, false);
        }
        /// <summary>
        /// -1 is far down, 1 is far up
        /// </summary>
        static float amountRightThumbstickYController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                GamePadThumbSticks gamePadThumbSticksPrevious = previousGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticksPrevious.Right.Y;
            }
            else
            {
                GamePadThumbSticks gamePadThumbSticks = currentGP[controllerIndex].ThumbSticks;

                return gamePadThumbSticks.Right.Y;
            }
        }






        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        public static float amountLeftTrigger(int playerIndex)
        {
            // The trigger readers follow the same current and previous pattern, returning trigger
            // pressure instead of a stick axis.
            return amountLeftTriggerPlayer(playerIndex, false);
        }
        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        static float amountLeftTriggerPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                GamePadTriggers gamePadTriggersPrevious = previousGP[playerControllers[playerIndex]].Triggers;

                return gamePadTriggersPrevious.Left;
            }
            else
            {
                GamePadTriggers gamePadTriggers = currentGP[playerControllers[playerIndex]].Triggers;

                return gamePadTriggers.Left;
            }
        }
        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        static float amountLeftTriggerController(int controllerIndex)
        {
            return amountLeftTriggerController(controllerIndex, false);
        }
        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        static float amountLeftTriggerController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                GamePadTriggers gamePadTriggersPrevious = previousGP[controllerIndex].Triggers;

                return gamePadTriggersPrevious.Left;
            }
            else
            {
                GamePadTriggers gamePadTriggers = currentGP[controllerIndex].Triggers;

                return gamePadTriggers.Left;
            }
        }



        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        public static float amountRightTrigger(int playerIndex)
        {
            return amountRightTriggerPlayer(playerIndex, false);
        }
        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        static float amountRightTriggerPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                GamePadTriggers gamePadTriggersPrevious = previousGP[playerControllers[playerIndex]].Triggers;

                return gamePadTriggersPrevious.Right;
            }
            else
            {
                GamePadTriggers gamePadTriggers = currentGP[playerControllers[playerIndex]].Triggers;

                return gamePadTriggers.Right;
            }
        }
        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        static float amountRightTriggerController(int controllerIndex)
        {
            return amountRightTriggerController(controllerIndex, false);
        }
        /// <summary>
        /// 0 is not depressed, 1 is fully depressed
        /// </summary>
        static float amountRightTriggerController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                GamePadTriggers gamePadTriggersPrevious = previousGP[controllerIndex].Triggers;

                return gamePadTriggersPrevious.Right;
            }
            else
            {
                GamePadTriggers gamePadTriggers = currentGP[controllerIndex].Triggers;

                return gamePadTriggers.Right;
            }
        }
        #endregion






        /// <summary>
        /// Converts a vector direction into an angle rotation in a top down game like this, where 0 is pointing up, pi is pointing down and +ve
        /// angles are anticlockwise.
        /// </summary>
        public static float leftThumbstickAngle(int playerIndex, bool includeDPad)
        {
            // A dead zone of 0.2: the stick decides the angle only when either axis leaves -0.2 to
            // 0.2. Otherwise the D-pad is consulted, if allowed.
            if (Math.Abs(amountLeftThumbstickX(playerIndex)) > 0.2f || Math.Abs(amountLeftThumbstickY(playerIndex)) > 0.2f)
            {
                // -atan2(x, y) measures from straight up, with positive values turning left. For
                // example, stick right (1,0) gives atan2 = pi/2 and returns -pi/2; stick up-left
                // (-1,1) gives -pi/4 and returns pi/4.
                return (float)-Math.Atan2(amountLeftThumbstickX(playerIndex), amountLeftThumbstickY(playerIndex));
            }
            if (includeDPad)
            {
                bool up = stateDPadUp(false, playerIndex);
                bool right = stateDPadRight(false, playerIndex);
                bool down = stateDPadDown(false, playerIndex);
                bool left = stateDPadLeft(false, playerIndex);

                // Diagonals are tested before single directions, so up with left returns pi/4
                // rather than the plain left value of pi/2.
                if (up && left)
                {
                    return MathHelper.Pi / 4;
                }
                else if (up && right)
                {
                    return -MathHelper.Pi / 4;
                }
                else if (down && left)
                {
                    return MathHelper.Pi - MathHelper.Pi / 4;
                }
                else if (down && right)
                {
                    // Down-right gives -3pi/4, the same heading -atan2 gives for a stick pushed
                    // down and right.
                    return -MathHelper.Pi + MathHelper.Pi / 4;
                }
                else if (down)
                {
                    return MathHelper.Pi;
                }
                else if (left)
                {
                    return MathHelper.Pi / 2;
                }
            else if (right)
            {
                return -MathHelper.Pi / 2;
            }

            // D-pad up alone, and no D-pad input at all, both return 0, which is straight up.
            return 0;
            }
            // With the stick in its dead zone and includeDPad false, the angle is straight up.
            return 0;
        }
        public static float rightThumbstickAngle(int playerIndex)
        {
            // Has no dead zone. A centred stick gives atan2(0,0), so the result is 0, straight up,
            // as with a full upward push.
            return (float)-Math.Atan2(amountRightThumbstickX(playerIndex), amountRightThumbstickY(playerIndex));
        }







        public static bool controllerConnected(int playerIndex)
        {
            // Reports connected whenever the game is inactive, because the blanked states would
            // otherwise read as disconnected. Otherwise the slot must hold a controller.
            return (!game.IsActive || currentGP[playerControllers[playerIndex]].IsConnected);
        }




        public static void setPresence(GamerPresenceMode gamerPresenceMode)
        {
            // int.MinValue marks "no value", so only the presence mode is changed.
            setPresence(gamerPresenceMode, int.MinValue);
        }
        public static void setPresence(GamerPresenceMode gamerPresenceMode, int gamerPresenceValue)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = gamerPresenceMode;

                //if not default
                if (gamerPresenceValue != int.MinValue)
                {
                    // The same mode and value are applied to every signed-in gamer, joined or not.
                    gamer.Presence.PresenceValue = gamerPresenceValue;
                }
            }
        }

        /// <summary>
        /// Counts occupied slots from slot 0 and stops at the first empty one. For example,
        /// {2,0,-1,-1} gives 2; this relies on slots being packed from the front.
        /// </summary>
        public static int activePlayers()
        {
            int activePlayers = 0;
            for (int i = 0; i < playerControllers.Length; i++)
            {
                if (playerControllers[i] == -1)
                {
                    break;
                }

                activePlayers++;
            }
            return activePlayers;
        }


        /// <summary>
        /// Returns null for an empty slot, or when no gamer is signed in on the slot's controller.
        /// </summary>
        public static SignedInGamer signedInGamer(int playerIndex)
        {
            if (playerControllers[playerIndex] == -1)
            {
                return null;
            }
            
            // Indexing SignedInGamers by PlayerIndex returns null when nobody is signed in on that
            // pad.
            return Gamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])];
        }







        #region keyboard input

        /// <summary>
        /// Receives the text the player entered, or the default text when input ends in an
        /// exception.
        /// </summary>
        public delegate void KeyboardInputDelegateFunction(string input);

        /// <summary>
        /// Only one request is stored at a time; a second getKeyboardInput call before the first
        /// finishes replaces its callback and default text.
        /// </summary>
        static KeyboardInputDelegateFunction keyboardInputDelegateFunction;
        static string keyboardDefaultText;

        public static void getKeyboardInput(int playerIndex, string title, string description, string defaultText, KeyboardInputDelegateFunction keyboardInputDelegateFunction)
        {
            // The default text is kept so that endKeyboardInput can pass it back when
            // EndShowKeyboardInput throws.
            keyboardDefaultText = defaultText;
            Input.keyboardInputDelegateFunction = keyboardInputDelegateFunction;

            // The keyboard opens for the slot's controller, so the slot must hold one; the result
            // arrives later through endKeyboardInput.
            Guide.BeginShowKeyboardInput(intToPlayerIndex(playerControllers[playerIndex]), title, description, defaultText, endKeyboardInput, null);
        }
        static void endKeyboardInput(IAsyncResult result)
        {
            try
            {
                //if user cancels, throws an exception, but weirdly, still sets text to the default text
                keyboardInputDelegateFunction(Guide.EndShowKeyboardInput(result));
            }
            catch
            {
                // Whatever the exception, the caller's delegate still runs, so each request ends
                // in exactly one callback.
                keyboardInputDelegateFunction(keyboardDefaultText);
            }
        }
        #endregion




        /// <summary>
        /// Opens the marketplace for the slot's controller. Any exception, including one from an
        /// empty slot in intToPlayerIndex, shows the caller's message instead.
        /// </summary>
        public static void purchaseGame(int playerIndex, string failMessageTitle, string failMessageText)
        {
            try
            {
                Guide.ShowMarketplace(intToPlayerIndex(playerControllers[playerIndex]));
            }
            catch
            {
                // The title and text come from the caller, and "OK" is passed as the button text;
                // the other arguments are passed to setMessage as they stand.
                Message.setMessage(failMessageTitle, failMessageText, "OK", "", 0, true, true, null, null);
            }
        }






















        /// <summary>
        /// Run for a slot when it joins with a gamer already signed in, or when that gamer's
        /// profile load completes.
        /// </summary>
        public delegate void PlayerJoinedOrSignedInDelegateFunction(Gamer gamer);

        /// <summary>
        /// Despite the parameter name, every call shown here passes the player slot number. It runs
        /// when a slot joins unsigned, when its gamer signs out, or when it becomes the first empty
        /// slot after a removal.
        /// </summary>
        public delegate void PlayerJoinedWithoutBeingSignedInDelegateFunction(int controllerIndex);

        /// <summary>
        /// Receives the slot the player previously occupied; the delegate is registered on the slot
        /// the player moved into.
        /// </summary>
        public delegate void PlayerSwappedByRemovalOfAnotherPlayerDelegateFunction(int oldIndex);
    }
}
