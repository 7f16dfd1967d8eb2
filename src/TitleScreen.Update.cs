/*
 * Runs the title screen's per-frame logic: camera sway, the press-start and logo animations,
 * first-run prompts, online score sync, the local player-select screen, network session browsing
 * and lobby, and the online scores, trophies, statistics and controls screens. Each screen is
 * driven by a counter that climbs from 1 to 30 to fade in, holds at 30 while the screen takes
 * input, and is sent back out by setting it to 61 minus its value, after which it climbs to 60 and
 * hands control on. Only the first of these counters that is above zero is handled in a frame, in
 * the order of the if/else chain near the end. Several paths call base.Update and return early so
 * that nothing later in the frame acts on a screen that has just been left.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix2
{
    public partial class TitleScreen : Microsoft.Xna.Framework.DrawableGameComponent
    {
        //Update - moves everything at the right time
        public override void Update(GameTime gameTime)
        {
            // Does nothing while another game state is active or the intro is still playing.
            if (Game1.gameState != Game1.GameState.TitleScreen || Intro.playingIntro)
            {
                base.Update(gameTime);
                return;
            }

            // The loop counter and the camera sway keep moving even under a message box, so the
            // background stays animated while input is blocked.
            animationLoopCounter++;

            waveTrackCamera();

            // While a message box is open, none of the title screen input or transition logic
            // below runs.
            if (Message.isActive())
            {
                base.Update(gameTime);
                return;
            }
            
            // A negative pressStartZoom is a lead-in that counts up to 0 before anything reacts to
            // input.
            if (pressStartZoom < 0)
            {
                pressStartZoom++;
            }
            else if (Input.playerControllers[0] == -1)
            {
                // Join detection waits until any menu transition has finished; a join clears
                // storage state and queues the first-run checks handled below.
                if (!MenuEngine.menuCurrentlyTransitioning())
                {
                    if (Input.detectControllerJoiningGame(true))
                    {
                        storage.resetStorage();
                        checkIfTitleSafeIsRequired = true;
                        askAboutTestDrive = false;
                    }
                }
                if (pressStartZoom > 0)
                {
                    // With no player joined, the press-start zoom winds back toward 0, but only
                    // while the menu scroll-in value is below 0.5.
                    if (MenuEngine.menuScrollIn(40) < 0.5)
                        pressStartZoom--;
                }
            }
            else
            {
                // Once player one has joined, the zoom climbs to 30 and holds there; several
                // checks below treat 30 as "fully zoomed".
                if (pressStartZoom < 30)
                    pressStartZoom++;
            }

            // Waits for the storage device to be idle, so storageStructure has been loaded before
            // firstRun is read. On a first run the title safe setup opens and the test drive
            // question is queued; otherwise the menu is reset.
            if (checkIfTitleSafeIsRequired && storage.storageDeviceState == Storage.StorageDeviceState.Idle)
            {
                if (storageStructure.firstRun)
                {
                    TitleSafe.activate(changeTitleSafeFromTitleScreen, cancelTitleSafeFromTitleScreen);
                    askAboutTestDrive = true;
                }
                else
                    MenuEngine.resetMenu(false);
                checkIfTitleSafeIsRequired = false;
            }

            // The test drive question is held back until the title safe screen has closed, so the
            // two dialogs never overlap; the flag is cleared so it is asked only once.
            if (askAboutTestDrive && storage.storageDeviceState == Storage.StorageDeviceState.Idle && !TitleSafe.isActive())
            {
                Message.setMessage("Test Drive", "Would you like try a quick test drive before you begin? A test drive is a short tutorial on how to play the game so you can familiarize yourself with the controls.", "Yes Please!", "Maybe Later", 0, true, true, startTestDriveFromInitialMessageBox, null);
                askAboutTestDrive = false;
            }

            string menu = MenuEngine.getCurrentMenu();

            // Score sync is turned on only when a player is joined, storage is idle, the scores
            // screen is not busy, and either one of the listed menus is showing or a full-screen
            // page is fully faded in (its counter at 30).
            if (!OnlineScores.isActive() && Input.playerControllers[0] != -1 && storage.storageDeviceState == Storage.StorageDeviceState.Idle)
            {
                if (menu == "Main Menu" || menu == "Grand Prix Options" || menu == "Time Trial Options" || menu == "Quick Race Options" || menu == "Grand Prix Qualifying" ||
                    menu == "Grand Prix Race" || menu == "Time Trial" || menu == "Retry Time Trial Race" || menu == "Quick Race Qualifying" || menu == "Quick Race" ||
                    menu == "Options" || menu == "CPU Driver Names" || onlineScores == 30 || controlsScreen == 30 || trophiesScreen == 30 || statisticsScreen == 30)
                {
                    OnlineScores.enableSync();
                }
            }

            // On the Options menu, and only for one fixed gamertag that is allowed online, Y
            // toggles score diagnostics and X shows score statistics.
            if (Input.playerControllers[0] != -1 && Input.getGamerTagPlayerIndex(0) == "Dave Galnonor" && menu == "Options" && Network.playerAllowedOnline(0))
            {
                if (Input.stateY(true))
                {
                    OnlineScores.diagnostics = !OnlineScores.diagnostics;
                }
                else if (Input.stateX(true))
                {
                    OnlineScores.showOnlineScoreStats();
                }
            }

            // While the in-race volume item is highlighted, the first car's engine sound plays as
            // a preview. Volume is the stored setting divided by 100, and the pitch sweeps as a
            // 150-frame sawtooth: counter remainder 0 gives -0.75, 75 gives 0 and 149 gives 0.74.
            // Leaving that item stops the preview.
            if (menu == "Options" && MenuEngine.getCurrentMenuItem() == "In-race Sound Volume")
            {
                if (Race.cars[0].carEngineSoundEffectInstance.State != Microsoft.Xna.Framework.Audio.SoundState.Playing)
                {
                    Audio.playSoundEffectInstance(Race.cars[0].carEngineSoundEffectInstance);
                }
                Race.cars[0].carEngineSoundEffectInstance.Volume = MathHelper.Clamp(storageStructure.inRaceSoundEffectVolume / 100f, -1f, 1f);
                Race.cars[0].carEngineSoundEffectInstance.Pitch = MathHelper.Clamp((Game1.globalAnimationLoopCounter % 150 - 75) / 100f, -1f, 1f);
            }
            else if (Race.cars[0].carEngineSoundEffectInstance.State == Microsoft.Xna.Framework.Audio.SoundState.Playing)
            {
                Race.cars[0].carEngineSoundEffectInstance.Stop();
            }

            // The logo moves closer when the press-start zoom is not complete or the main menu is
            // showing; logoMoveAway eases between 0 and 30 one step per frame.
            bool logoZoomCloser = pressStartZoom < 30 || MenuEngine.onMainMenu();
            if (logoZoomCloser && logoMoveAway > 0)
                logoMoveAway--;
            else if (!logoZoomCloser && logoMoveAway < 30)
                logoMoveAway++;

            // Plays the whoosh sound at a set frame of each transition: -22 in the lead-in, 8 on
            // the way up to 30 once joined, 22 on the way down with no one joined, and 8 or 22 for
            // the logo moving away or back.
            if (pressStartZoom == -22 || (Input.playerControllers[0] != -1 && pressStartZoom == 8) || (Input.playerControllers[0] == -1 && pressStartZoom == 22) || (!logoZoomCloser && logoMoveAway == 8) || (logoZoomCloser && logoMoveAway == 22))
                Audio.playSoundEffect(Car.invisibilitySound);

            // B or Back at the top level (logo close, zoom complete, no title safe screen) signs
            // everyone out of the game and leaves the menu. It is ignored during a menu transition
            // or while storage is busy.
            if (Input.playerControllers[0] != -1 && !TitleSafe.isActive())
            {
                if (logoZoomCloser && pressStartZoom == 30)
                {
                    if (Input.stateB(true) || Input.stateBack(true))
                    {
                        if (!MenuEngine.menuCurrentlyTransitioning() && storage.storageDeviceState == Storage.StorageDeviceState.Idle)
                        {
                            OnlineScores.disableSync();
                            MenuEngine.leaveMenu(null);
                            Input.clearControllersInGame(false);
                            base.Update(gameTime);
                            return;
                        }
                    }
                }
            }

            // B or Back while hosting, joining, searching or joining from an invite ends the
            // session and resets the menu. Hosting returns to the host page, searching or joining
            // returns to the search page, and an invite returns to the default menu.
            if (Input.playerControllers[0] != -1 && !OnlineScores.isActive())
            {
                if (Input.stateB(true) || Input.stateBack(true))
                {
                    if (Network.networkState == Network.NetworkState.Hosting)
                    {
                        Network.endNetworkSession();
                        MenuEngine.resetMenu("Network - Host", false);
                        Input.setPresence(GamerPresenceMode.CustomizingPlayer);
                    }
                    else if (Network.networkState == Network.NetworkState.Joining || Network.networkState == Network.NetworkState.Searching)
                    {
                        Network.endNetworkSession();
                        networkGameSelection = 0;
                        MenuEngine.resetMenu("Network - Search", false);
                        Input.setPresence(GamerPresenceMode.CustomizingPlayer);
                    }
                    else if (Network.networkState == Network.NetworkState.JoiningFromInvite)
                    {
                        Network.endNetworkSession();
                        networkGameSelection = 0;
                        MenuEngine.resetMenu(false);
                        Input.setPresence(GamerPresenceMode.CustomizingPlayer);
                    }
                }
            }

            // While the main menu is moving away from its fifth item (index 4), the music fades
            // out in step with the menu scroll-in value over 30 frames.
            if (MenuEngine.getCurrentMenu() == "Main Menu" && MenuEngine.getHighlightedMenuItem() == 4 && MenuEngine.menuCurrentlyTransitioning())
                UsefulStuff.fadeMediaPlayer(30, 0, (int)(MenuEngine.menuScrollIn(30) * 30), true);

            //Handle Preparing Race
            if (playerSelection > 0)
            {
                // The first player-select frame brightens the car models' diffuse lighting.
                if (playerSelection == 1)
                    GameModelManager.diffuseLightingMultiplier = 0.35f; //Slightly brighten car models

                // playerSelection holds at 30 while players choose, then runs on from 31 to 60
                // once everyone is ready or the screen is left.
                if (playerSelection != 30)
                {
                    playerSelection++;
                }
                
                // At 60 the screen hands off. A tournament either starts its next race or is
                // started fresh, and playerSelection is zeroed only in the fresh case; without a
                // tournament flag it returns to the title screen.
                if (playerSelection >= 60)
                {
                    if (startingOrContinuingTournament)
                    {
                        if (hadOneTournamentRace)
                        {
                            Tournament.startNextTournamentRace(false);
                        }
                        else
                        {
                            startTournament();
                            playerSelection = 0;
                        }
                    }
                    else
                    {
                        returnToTitleScreen(false, false, false, true);
                    }
                    base.Update(gameTime);
                    return;
                }

                // playerSelectionStatsCounter counts every frame the player-select screen is
                // running.
                playerSelectionStatsCounter++;

                //Update Race Variables
                if (playerSelection > 30 && startingOrContinuingTournament)
                    UsefulStuff.fadeMediaPlayer(30, 60, playerSelection, true);

                // Each slot's change zoom runs up to 60. A ready value climbs from 1 to 30 and
                // holds there; values from 31 run on to 60 and are reset to 0, meaning not ready.
                for (int i = 0; i < playerChangeZoom.Length; i++)
                {
                    //Update Avatar Variables
                    if (playerChangeZoom[i] < 60)
                        playerChangeZoom[i]++;

                    if (playerReady[i] > 0 && playerReady[i] != 30)
                        playerReady[i]++;

                    //If we finished fading in Ready, then reset the value to 0
                    if (playerReady[i] >= 60)
                        playerReady[i] = 0;
                }

                //Update Avatar Scale
                for (int i = 0; i < 4; i++)
                {
                    // An avatar is hidden for the first half of its change zoom and grows over the
                    // second half. Its scale is also capped by the whole screen's fade, so it
                    // shrinks as the screen fades out.
                    if (playerChangeZoom[i] < 30)
                        Race.cars[i].avatar.scale = 0;
                    else
                        Race.cars[i].avatar.scale = Math.Min(UsefulStuff.transition(30, 60, playerChangeZoom[i], true, true), UsefulStuff.doubleTransition(0, 60, playerSelection));
                    // At the midpoint of a change zoom the avatar is invisible, so a slot that no
                    // longer has a controller deactivates its avatar there.
                    if (playerChangeZoom[i] == 30 && Input.playerControllers[i] == -1 && Race.cars[i].avatar.isActive())
                        Race.cars[i].avatar.deactivate();
                }

                //Make sure avatars are really not active
                if (playerSelection == 59)
                {
                    // On the frame before hand-off every avatar is deactivated, including those
                    // still in use.
                    for (int i = 0; i < 4; i++)
                    {
                        Race.cars[i].avatar.deactivate();
                    }
                }

                //Avatar Idle Animation
                for (int i = 0; i < 4; i++)
                {
                    // Idle animations are staggered: with a 384-frame cycle, slot 0 starts at 0,
                    // slot 1 at 96, slot 2 at 192 and slot 3 at 288. They play only if the avatar
                    // has nothing else running.
                    if (Race.cars[i].avatar.isActive() && (Game1.globalAnimationLoopCounter % 384) == i * 96)
                        Race.cars[i].avatar.startAnimation(avatarIdleAnimation[UsefulStuff.random.Next(avatarIdleAnimation.Length)], 160, Avatar.AvatarAnimationType.PlayIfNothingElsePlaying);
                }
                

                //Handle Player Selection
                if (playerSelection <= 30)
                {
                    // Controller slots 1 to 3 are copied before join detection so that any slot
                    // whose controller changed can be found afterwards; slot 0 is not checked.
                    for (int i = 1; i < 4; i++)
                    {
                        playerControllersBeforeChange[i] = Input.playerControllers[i];
                    }

                    // Players may join or leave only outside time trials and before the
                    // tournament's first race.
                    bool controllerMutation = tournamentType != Tournament.TournamentType.TimeTrial && !hadOneTournamentRace;

                    if (controllerMutation && Input.detectControllerJoiningGame(false))
                    {
                        for (int i = 1; i < 4; i++)
                        {
                            //Has this controller mutated
                            if (playerControllersBeforeChange[i] != Input.playerControllers[i])
                            {
                                Audio.playSoundEffect(Car.invisibilitySound);

                                //Bring the current player out of the haze
                                playerChangeZoom[i] = 60 - playerChangeZoom[i];
                                playerChangePrevious[i] = playerControllersBeforeChange[i];

                                //Prep the new avatar for action
                                Race.cars[i].avatar.activate(avatarPlayerSelectViewports[i], avatarPlayerSelectProjection);
                                Race.cars[i].avatar.setPose(avatarStandingPose);
                                Race.cars[i].avatar.scale = 0;
                            }
                        }
                    }

                    //Make sure PlayerChangeZoom is complete before checking for player ready or exit states
                    for (int i = 0; i < 4; i++)
                    {
                        // Input from a slot is taken only once its change zoom has finished and a
                        // controller is assigned.
                        if (playerChangeZoom[i] == 60 && Input.playerControllers[i] != -1)
                        {
                            if (Input.stateA(true, i) || Input.stateStart(true, i))
                            {
                                // Ready players are counted before this one is marked, so the
                                // count selects the cue: 0 for the first to ready up, 1 for the
                                // second, and so on.
                                if (playerReady[i] == 0)
                                {
                                    //How many players are already ready?
                                    int numPlayersReady = 0;
                                    for (int j = 0; j < playerReady.Length; j++)
                                    {
                                        if (playerReady[j] > 0 && playerReady[j] <= 30)
                                            numPlayersReady++;
                                    }

                                    //Give the player a little audio cue
                                    Audio.playSoundEffect(playerReadySoundEffects[numPlayersReady]);

                                    playerReady[i] = 1;

                                    int animationNumber = UsefulStuff.random.Next(6);
                                    // A random number from 0 to 5 picks the celebration: 0 thumbs
                                    // up, 1 hand in air, 2 clenched fist, 3 look to sky, 4 gesture
                                    // to car, 5 standing on one leg.
                                    Race.cars[i].avatar.startAnimation(animationNumber == 4 ? avatarGestureToCarAnimation : (animationNumber == 3 ? avatarLookToSkyAnimation : (animationNumber == 2 ? avatarClenchFistAnimation : (animationNumber == 1 ? avatarHandInAirAnimation : (animationNumber == 0 ? avatarThumbsUpAnimation : avatarStandOnOneLegAnimation)))), 20, Avatar.AvatarAnimationType.PlayImmediately);
                                }
                                else if (playerReady[i] > 30)
                                {
                                    // Pressing A while un-readying mirrors the counter back, so 40
                                    // becomes 20 and the player readies again from there.
                                    playerReady[i] = 60 - playerReady[i];
                                }
                            }
                            // Before the first race, a slot that is not signed in can roll a new
                            // random avatar with X.
                            if (!Tournament.hadFirstRace && !Input.playerSignedIn(i) && Input.stateX(true, i))
                                Race.cars[i].avatar.generateRandomAvatar();
                            if (Input.stateB(true, i) || Input.stateBack(true, i))
                            {
                                //Don't reverse because player is ready or already reversing
                                if (playerReady[i] == 0 || playerReady[i] > 30)
                                {
                                    // Player one backing out opens the quit prompt instead of
                                    // leaving; the method returns at once so nothing else acts
                                    // this frame.
                                    if (i == 0)
                                    {
                                        showQuitFromPlayerSelectMessage();
                                        base.Update(gameTime);
                                        return;
                                    }
                                    else if (controllerMutation && playerChangeZoom[1] == 60 && playerChangeZoom[2] == 60 && playerChangeZoom[3] == 60)
                                    {
                                        for (int j = 1; j < 4; j++)
                                        {
                                            playerControllersBeforeChange[j] = Input.playerControllers[j];
                                        }

                                        //This assumed that the detectionControllerJoining function always detects people with gamers of higher indexes
                                        Input.removePlayerFromGame(i);

                                        // Removing a player can shift the other slots, so every
                                        // ready player is un-readied by mirroring: 30 becomes 31,
                                        // which then runs out to 0.
                                        for (int j = 0; j < 4; j++)
                                        {
                                            if (playerReady[j] > 0 && playerReady[j] <= 30)
                                                playerReady[j] = 61 - playerReady[j];
                                        }

                                        //Has this controller mutated
                                        for (int j = 1; j < 4; j++)
                                        {
                                            // Each slot whose controller moved after the removal
                                            // restarts its change zoom and records its old
                                            // controller.
                                            if (playerControllersBeforeChange[j] != Input.playerControllers[j])
                                            {
                                                //Bring the current player out of the haze
                                                playerChangeZoom[j] = 60 - playerChangeZoom[j];

                                                Audio.playSoundEffect(Car.invisibilitySound);

                                                playerChangePrevious[j] = playerControllersBeforeChange[j];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Un-readying mirrors the counter, so 30 becomes 31 and 25
                                    // becomes 36, and it then runs on to 60 and resets to 0.
                                    playerReady[i] = 61 - playerReady[i];
                                }
                            }
                        }
                    }

                    //If anyone is boolean equals false, do not go to next menu element
                    bool proceedToRace = true;

                    for (int i = 0; i < 4; i++)
                    {
                        // The race starts only when every slot with a controller sits at exactly
                        // 30; a slot still fading in or out blocks it.
                        if (Input.playerControllers[i] != -1 && playerReady[i] != 30)
                        {
                            proceedToRace = false;
                            break;
                        }
                    }
                    if (proceedToRace)
                    {
                        startingOrContinuingTournament = true;
                        playerSelection = 31; //this effectively pauses the timer until the next menu is activated, see next function
                    }
                }
            }
            else if (networkGameSelection > 0)
            {
                // The session browser uses the same 1 to 60 counter. At 60, if a lobby was
                // entered, only the browser counter is cleared so the lobby branch runs from the
                // next frame; otherwise the session is ended and the title screen returns.
                if (networkGameSelection != 30)
                {
                    networkGameSelection++;
                }
                if (networkGameSelection >= 60)
                {
                    if (inNetworkGame > 0)
                    {
                        networkGameSelection = 0;
                    }
                    else
                    {
                        returnToTitleScreen(false, false, false, false);

                        Network.endNetworkSession();
                    }
                    base.Update(gameTime);
                    return;
                }

                if (networkGameSelection > 0 && networkGameSelection <= 30)
                {
                    // Browsing input is read only while the network layer is idle, so a join in
                    // progress cannot be started twice.
                    if (Network.networkState == Network.NetworkState.Idle)
                    {
                        if (Input.stateLeftShoulder(true))
                        {
                            // The page count is rounded up, so 9 sessions at 4 per page gives
                            // (9+3)/4 = 3 pages. Stepping left wraps page 0 to page 2, and the
                            // selection jumps to the first entry of the new page.
                            int totalPages = (Network.availableNetworkSessionCollection.Count + networkGamesPerPage - 1) / networkGamesPerPage;
                            if (totalPages > 1)
                            {
                                networkGameSelectionPage = (networkGameSelectionPage + totalPages - 1) % totalPages;
                                currentlySelectedNetworkGame = networkGameSelectionPage * networkGamesPerPage;
                            }
                        }
                        else if (Input.stateRightShoulder(true))
                        {
                            int totalPages = (Network.availableNetworkSessionCollection.Count + networkGamesPerPage - 1) / networkGamesPerPage;
                            if (totalPages > 1)
                            {
                                networkGameSelectionPage = (networkGameSelectionPage + 1) % totalPages;
                                currentlySelectedNetworkGame = networkGameSelectionPage * networkGamesPerPage;
                            }
                        }

                        if (Input.movingUp(true))
                        {
                            // Up and down wrap through the whole session list; with 5 sessions,
                            // going up from 0 gives (0+5-1)%5 = 4. The page is then worked out
                            // again from the selection.
                            currentlySelectedNetworkGame = (currentlySelectedNetworkGame + Network.availableNetworkSessionCollection.Count - 1) % Network.availableNetworkSessionCollection.Count;
                            networkGameSelectionPage = currentlySelectedNetworkGame / networkGamesPerPage;
                        }
                        else if (Input.movingDown(true))
                        {
                            currentlySelectedNetworkGame = (currentlySelectedNetworkGame + 1) % Network.availableNetworkSessionCollection.Count;
                            networkGameSelectionPage = currentlySelectedNetworkGame / networkGamesPerPage;
                        }

                        if (Input.stateA(true) || Input.stateStart(true))
                        {
                            // Joining clears local players first, resets the lobby track choices,
                            // and resets the online tournament using session property 1, which the
                            // lobby text shows as the lap count.
                            Input.clearControllersInGame(true);
                            Network.joinGame(Network.availableNetworkSessionCollection[currentlySelectedNetworkGame], successfullyJoinedGame, failedToJoinNetworkGame, gamerJoinedNetworkGame, gamerLeftNetworkGame, true, true, true);

                            resetNetworkTrackVariables();
                            
                            Tournament.resetXBoxLiveTournament((int)Network.availableNetworkSessionCollection[currentlySelectedNetworkGame].SessionProperties[1]);
                        }
                        if (Input.stateB(true) || Input.stateBack(true))
                        {
                            // B mirrors the counter, so 30 becomes 31, and the browser runs out to
                            // 60 and closes.
                            networkGameSelection = 61 - networkGameSelection;
                        }
                    }
                }
            }
            else if (inNetworkGame > 0)
            {
                //If network session ends for some reason, end this loop
                if (!Network.networkSessionActive())
                {
                    // A lost session jumps the counter to 59, so the next increment reaches 60 and
                    // returns to the title screen after the message.
                    inNetworkGame = 59;
                    Message.setMessage("Disconnected!", "You have been disconnected from the network session and will now be returned to the main menu.", "OK");
                }
                if (inNetworkGame == 1)
                {
                    // The settings line is built once, on the lobby's first frame. Speed property
                    // 0, 1 or 2 shows as 50, 100 or 150CC, and power-up property 0 is Off, 1 is On
                    // and any other value is Insane.
                    networkParametersText = "Laps: " + Network.networkSession.SessionProperties[1] + "   Speed: " + ((int)Network.networkSession.SessionProperties[2] + 1) * 50 + "CC   Powerups: " + ((int)Network.networkSession.SessionProperties[3] == 0 ? "Off" : ((int)Network.networkSession.SessionProperties[3] == 1 ? "On" : "Insane"));
                }
                if (inNetworkGame != 30)
                {
                    inNetworkGame++;
                }
                if (inNetworkGame >= 60)
                {
                    inNetworkGame = 0;

                    Network.endNetworkSession();

                    returnToTitleScreen(false, false, false, false);
                    base.Update(gameTime);
                    return;
                }
                if (inNetworkGame <= 30)
                {
                    if (Input.stateA(true) || Input.stateStart(true))
                    {
                        // A readies the local gamer, but not alone in the session. Once everyone
                        // is ready, A can no longer un-ready, so the countdown cannot be broken
                        // from here.
                        bool thisGamerReady = Network.playerReady(Network.getNetworkGamerIndex(false));

                        if (!thisGamerReady && Network.gamerCount() <= 1)
                            Message.setMessage("Ready to Race", "You need at least two players before you can begin.", "OK");
                        else if (!thisGamerReady || !Network.everyoneReady())
                            Network.setReadyState(!thisGamerReady);
                    }

                    // Ending the session is offered only while the ready countdown is at 0; asking
                    // also clears this gamer's ready state.
                    if (networkReadyCounter == 0 && (Input.stateB(true) || Input.stateBack(true)))
                    {
                        Message.setMessage("End Network Session", "Are you sure you want to end the network session?", "Yes", "No", 0, true, true, endNetworkSession);
                        Network.setReadyState(false);
                    }
                    //Options
                    else if (Network.networkSessionType == NetworkSessionType.PlayerMatch && Input.stateX(true) && !Network.networkSession.AllGamers[Network.getNetworkGamerIndex(false)].IsReady)
                    {
                        Guide.ShowGameInvite(Input.intToPlayerIndex(Input.playerControllers[0]), null);
                    }
                    else if (Input.stateLeftShoulder(true) && !Network.networkSession.AllGamers[Network.getNetworkGamerIndex(false)].IsReady)
                    {
                        // Track choices run from -1, meaning random, upward. Stepping left from -1
                        // wraps to 11, and stepping right past the last track wraps to -1. The
                        // random choice shows the background for the current month.
                        networkTracks[Network.getNetworkGamerIndex(false)]--;
                        if (networkTracks[Network.getNetworkGamerIndex(false)] == -2)
                            networkTracks[Network.getNetworkGamerIndex(false)] = 11;
                        sendNetworkChosenTrack();

                        showTrackBackground(networkTracks[Network.getNetworkGamerIndex(false)] == -1 ? DateTime.Now.Month - 1 : networkTracks[Network.getNetworkGamerIndex(false)]);
                    }
                    else if (Input.stateRightShoulder(true) && !Network.networkSession.AllGamers[Network.getNetworkGamerIndex(false)].IsReady)
                    {
                        networkTracks[Network.getNetworkGamerIndex(false)]++;
                        if (networkTracks[Network.getNetworkGamerIndex(false)] == TrackConstants.numberOfTracks)
                            networkTracks[Network.getNetworkGamerIndex(false)] = -1;
                        sendNetworkChosenTrack();

                        showTrackBackground(networkTracks[Network.getNetworkGamerIndex(false)] == -1 ? DateTime.Now.Month - 1 : networkTracks[Network.getNetworkGamerIndex(false)]);
                    }
                    else if (Input.stateLeftTrigger(true) && !Network.networkSession.AllGamers[Network.getNetworkGamerIndex(false)].IsReady)
                    {
                        // Orientation choices run from -1, meaning random, to 3, wrapping at both
                        // ends; each change is sent to the other machines.
                        networkOrientation[Network.getNetworkGamerIndex(false)]--;
                        if (networkOrientation[Network.getNetworkGamerIndex(false)] == -2)
                            networkOrientation[Network.getNetworkGamerIndex(false)] = 3;
                        sendNetworkChosenOrientation();
                    }
                    else if (Input.stateRightTrigger(true) && !Network.networkSession.AllGamers[Network.getNetworkGamerIndex(false)].IsReady)
                    {
                        networkOrientation[Network.getNetworkGamerIndex(false)]++;
                        if (networkOrientation[Network.getNetworkGamerIndex(false)] == 4)
                            networkOrientation[Network.getNetworkGamerIndex(false)] = -1;
                        sendNetworkChosenOrientation();
                    }

                    if (Network.everyoneReady())
                    {
                        // The ready countdown only advances while every gamer is ready.
                        networkReadyCounter++;

                        //Pick a random player to dictate the displayed track
                        if (networkReadyCounter >= 30 && networkReadyCounter < 1000000000 && networkReadyCounter % 6 == 0)
                        {
                            int previousTrackPlayerSelect = networkPlayerTrackSelect;
                            do
                            {
                                networkPlayerTrackSelect = UsefulStuff.random.Next(Network.gamerCount());

                                //Scenario where host stopped being ready and left the session
                                if (Network.networkSession.AllGamers.Count <= 1)
                                {
                                    returnToLobby(false);
                                    break;
                                }
                                //Make sure that this is a different person than last time
                            } while (networkPlayerTrackSelect == previousTrackPlayerSelect);

                            Audio.playSoundEffect(menuOptionChangeSoundEffect);
                        }
                        //Pick a random player to dictate the race track
                        if (networkReadyCounter == 150 && Network.networkSession.IsHost)
                        {
                            // At frame 150 the host sends message type 2 with the highlighted
                            // gamer's index.
                            Network.packetWriter.Write((byte)2);
                            Network.packetWriter.Write((byte)networkPlayerTrackSelect);
                            Network.sendData(SendDataOptions.ReliableInOrder);
                        }
                        // The value 1000000060 is out of reach by single steps from 150, so this
                        // runs only after the counter has been moved into the billion range. The
                        // host then settles any random track or orientation and sends message type
                        // 3 with track, orientation and eight grid positions.
                        if (networkReadyCounter == 1000000060 && Network.networkSession.IsHost)
                        {
                            chosenNetworkTrack = networkTracks[networkPlayerTrackSelect] == -1 ? UsefulStuff.random.Next(TrackConstants.numberOfTracks) : networkTracks[networkPlayerTrackSelect];
                            chosenNetworkOrientation = networkOrientation[networkPlayerTrackSelect] == -1 ? UsefulStuff.random.Next(4) : networkOrientation[networkPlayerTrackSelect];

                            Network.packetWriter.Write((byte)3);
                            Network.packetWriter.Write((byte)chosenNetworkTrack);
                            Network.packetWriter.Write((byte)chosenNetworkOrientation);

                            // The car count is set before the grid is randomized, so the grid is
                            // shuffled for the number of gamers in the session.
                            Race.carsInThisRace = Network.gamerCount();
                            Race.randomizeGridPositions();
                            for (int i = 0; i < 8; i++)
                                Network.packetWriter.Write((byte)Race.randomGridPositions[i]);

                            Network.sendData(SendDataOptions.ReliableInOrder);
                        }
                        // At 2000000120 every machine resets the race with the chosen track.
                        // Orientation 1 or 3 sets one flag and 2 or more sets the other; only the
                        // host starts the session game.
                        if (networkReadyCounter == 2000000120)
                        {
                            if (Network.networkSession.IsHost)
                            {
                                Network.networkSession.StartGame();
                            }
                            Race.reset(chosenNetworkTrack, (int)Network.networkSession.SessionProperties[2], Network.gamerCount(), (int)Network.networkSession.SessionProperties[1], chosenNetworkOrientation == 1 || chosenNetworkOrientation == 3, chosenNetworkOrientation >= 2, false, (Race.PowerupModes)Network.networkSession.SessionProperties[3], Race.GridPositions.AlreadySetFromXBoxLiveLobby, false, Race.CPUCars.None, Network.getNetworkGamerIndex(false));
                            base.Update(gameTime);
                            return;
                        }
                    }
                    else
                    {
                        if (networkReadyCounter > 0)
                        {
                            // When someone stops being ready, the counter is cut back to 30 and
                            // drains by one per frame. The highlight spin stops, and B becomes
                            // available again at 0.
                            if (networkReadyCounter > 30)
                                networkReadyCounter = 30;
                            networkReadyCounter--;
                        }
                    }
                }
            }
            else if (onlineScores > 0)
            {
                if (onlineScores != 30)
                {
                    onlineScores++;
                }
                // At 60 the scores screen hands back to the title screen and returns without
                // calling base.Update.
                if (onlineScores >= 60)
                {
                    returnToTitleScreen(false, false, false, false);
                    return;
                }
                if (onlineScores <= 30)
                {
                    if (Input.stateLeftShoulder(true))
                    {
                        // Adding 11 before the modulo steps back one track when there are 12
                        // tracks, so track 0 goes to 11.
                        onlineScoresTrack = (onlineScoresTrack + 11) % TrackConstants.numberOfTracks;
                    }
                    else if (Input.stateRightShoulder(true))
                    {
                        onlineScoresTrack = (onlineScoresTrack + 1) % TrackConstants.numberOfTracks;
                    }
                    else if (Input.stateLeftTrigger(true))
                    {
                        // Triggers page through the scores and wrap at both ends; page 0 stepping
                        // back goes to the last page.
                        onlineScoresPage = (onlineScoresPage + (onlineScoresTotalPages - 1)) % onlineScoresTotalPages;
                    }
                    else if (Input.stateRightTrigger(true))
                    {
                        onlineScoresPage = (onlineScoresPage + 1) % onlineScoresTotalPages;
                    }
                    else if (Input.stateA(true))
                    {
                        onlineScoresGlobal = !onlineScoresGlobal;
                        resetOnlineScoresPage();
                    }
                    else if (Input.stateX(true))
                    {
                        // X steps through four mirror and reverse combinations: (off, off), (on,
                        // off), (off, on), (on, on), then back to the start. Reverse flips only
                        // when mirror turns off.
                        onlineScoresMirror = !onlineScoresMirror;
                        if (!onlineScoresMirror)
                        {
                            onlineScoresReverse = !onlineScoresReverse;
                        }
                        resetOnlineScoresPage();
                    }
                    else if (Input.stateY(true))
                    {
                        // Y cycles the speed class through 0, 1 and 2. Each view change resets the
                        // score page.
                        onlineScoresCC = (onlineScoresCC + 1) % 3;
                        resetOnlineScoresPage();
                    }
                    else if (Input.stateB(true) || Input.stateBack(true))
                    {
                        onlineScores = 61 - onlineScores;
                    }
                }
            }
            //Trophies screen
            else if (trophiesScreen > 0)
            {
                // The trophies screen uses the same counter: fade in to 30, hold for input, and at
                // 60 clear the counter and return to the title screen.
                if (trophiesScreen != 30)
                {
                    trophiesScreen++;
                }
                if (trophiesScreen >= 60)
                {
                    trophiesScreen = 0;
                    returnToTitleScreen(false, false, false, false);
                    base.Update(gameTime);
                    return;
                }
                if (trophiesScreen <= 30)
                {
                    if (Input.stateB(true) || Input.stateBack(true))
                    {
                        // B mirrors 30 to 31 so the screen fades out; pressing it mid-fade-in, for
                        // example at 20, gives 41, which keeps the same distance from the end.
                        trophiesScreen = 61 - trophiesScreen;
                    }
                }
            }
            //Statistics screen
            else if (statisticsScreen > 0)
            {
                // The statistics screen follows the same fade, hold and exit pattern as the
                // trophies screen.
                if (statisticsScreen != 30)
                {
                    statisticsScreen++;
                }
                if (statisticsScreen >= 60)
                {
                    statisticsScreen = 0;
                    returnToTitleScreen(false, false, false, false);
                    base.Update(gameTime);
                    return;
                }
                if (statisticsScreen <= 30)
                {
                    if (Input.stateB(true) || Input.stateBack(true))
                    {
                        statisticsScreen = 61 - statisticsScreen;
                    }
                }
            }
            //Controls screen
            else if (controlsScreen > 0)
            {
                // The controls screen follows the same fade, hold and exit pattern; clearing it to
                // 0 at 60 stops this branch from running again.
                if (controlsScreen != 30)
                {
                    controlsScreen++;
                }
                if (controlsScreen >= 60)
                {
                    controlsScreen = 0;
                    returnToTitleScreen(false, false, false, false);
                    base.Update(gameTime);
                    return;
                }
                if (controlsScreen <= 30)
                {
                    if (Input.stateB(true) || Input.stateBack(true))
                    {
                        controlsScreen = 61 - controlsScreen;
                    }
                }
            }

            base.Update(gameTime);
        }
    }
}
