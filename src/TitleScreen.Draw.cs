/*
 * Renders the title screen's 2D layer each frame: the logo and Press Start prompt, then either the
 * four-panel player selection screen or at most one menu-side screen, and last a busy overlay
 * while a network operation runs. The menu-side screens are the network game browser, the network
 * lobby, the best-times tables, trophies, statistics, controls, or extra text for a few named
 * menus. Counters kept on this class, such as playerSelection, networkGameSelection, inNetworkGame
 * and onlineScores, choose the screen. Each counter also becomes an alpha through UsefulStuff
 * transitions, and that alpha is multiplied into every colour. Draw never calls Begin or End on
 * Game1.spriteBatch itself.
 */
using System;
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
    public partial class TitleScreen : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Runs on every draw pass. Only the 2D pass, while the game is on the title screen and no
        /// intro is playing, gets past the guard; every other call does nothing except base.Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState != Game1.GameState.TitleScreen || Game1.drawPass != Game1.DrawPasses._2DPass || Intro.playingIntro)
            {
                // Both exits from Draw end in base.Draw, so the inherited component draw step runs
                // on every path.
                base.Draw(gameTime);
                return;
            }
            // This fade is driven by pressStartZoom across the range -30 to 0. It is issued before
            // every other draw call in this method.
            UsefulStuff.fadeScreen(-30, 0, pressStartZoom, false);
            // The logo is skipped once logoMoveAway reaches 30, the end of its move-away
            // transition over 0..30.
            if (logoMoveAway < 30)
            {
                // Position and scale are each a sum of independent transitions, so each counter
                // moves the logo without cancelling the others. X adds a 307 shift from
                // pressStartZoom to a 300 shift from logoMoveAway. Y sums -60 and -119 shifts from
                // pressStartZoom with a -300 shift from logoMoveAway. Scale starts from 0.4, adds
                // 0.25 and 0.35 pieces from pressStartZoom and subtracts up to 0.4 from
                // logoMoveAway. The last argument loops animationLoopCounter through 0..299.
                Intro.drawLogo(new Vector2(UsefulStuff.transition(0, 30, pressStartZoom, true, true, 307f) + UsefulStuff.transition(0, 30, logoMoveAway, true, true, 300f), UsefulStuff.transition(-30, 0, pressStartZoom, true, true, -60f) + UsefulStuff.transition(0, 30, pressStartZoom, true, true, -119f) + UsefulStuff.transition(0, 30, logoMoveAway, true, true, -300f)), UsefulStuff.transition(0, -30, pressStartZoom, false, false, 0.25f) + UsefulStuff.transition(30, 0, pressStartZoom, false, false, 0.35f) - UsefulStuff.transition(0, 30, logoMoveAway, false, false, 0.4f) + 0.4f, animationLoopCounter % 300);
            }
            // The prompt exists only while pressStartZoom is strictly between -10 and 10. Its
            // alpha is a double transition over that same window.
            if (pressStartZoom > -10 && pressStartZoom < 10)
            {
                float alpha = UsefulStuff.doubleTransition(-10, 10, pressStartZoom, false);
                // The scale is a pulse from the global loop counter, wrapped to 0..299, multiplied
                // by (2 - alpha). At alpha 1 the prompt has its normal pulsing size. As alpha
                // falls toward 0 it grows toward twice that size while fading out.
                Text.drawText("{start} Press Start", 2, -999999, -999794, Color.White * alpha, Color.Black * alpha, UsefulStuff.wave(150, (int)(Game1.globalAnimationLoopCounter % 300), 0.06f, 1f) * (2f - alpha), 1f, SpriteEffects.None);
            }
            // Player selection outranks every menu-side screen. Only when playerSelection is 0 or
            // less does the else branch draw one of those screens.
            if (playerSelection > 0)
            {

                #region Player selection
                // fade is the opacity of the whole selection screen, taken from playerSelection
                // over 0..60. waveDecimal pulses with the global counter and only tints the join
                // prompt text of empty slots.
                float fade = UsefulStuff.doubleTransition(0, 60, playerSelection, true);
                float waveDecimal = UsefulStuff.wave(120, (int)Game1.globalAnimationLoopCounter, 0.2f, 0.8f);
                // Counted once before the loop. It decides whether splitscreen layouts appear at
                // all and which row of the splitscreen image each panel uses.
                int numberOfPlayers = Input.activePlayers();
                // Joining, leaving and the join prompt are offered only outside time trials and
                // before any tournament race has been run. When this is false, empty slots show no
                // prompt and only slot 0 gets a B option.
                bool includeNetworkOptions = (tournamentType != Tournament.TournamentType.TimeTrial && !hadOneTournamentRace);

                // Always four panels, one per local slot, whether or not a controller is assigned
                // to it.
                for (int i = 0; i < 4; i++)
                {
                    // playerChangeZoom[i] runs over 0..60 while a slot changes owner. This inverts
                    // its transition so the panel dips out and back in. subFade then takes the
                    // lower of that value and the screen fade, so either one can hide the panel.
                    float playerChangeZoomUnadjusted = 1 - UsefulStuff.doubleTransition(0, 60, playerChangeZoom[i], true);
                    float subFade = Math.Min(fade, playerChangeZoomUnadjusted);

                     // Each panel slides in from its own corner. Slots 0 and 1 come from the left
                     // and 2 and 3 from the right; even slots come from above and odd slots from
                     // below. At subFade 1 the offset is zero. At subFade 0.25, slot 3 sits at
                     // (+450, +450).
                     Vector2 offset = new Vector2((i <= 1 ? -600 : 600) * (1 - subFade), (i % 2 == 0 ? -600 : 600) * (1 - subFade));
                    int x = (int)offset.X;
                    int y = (int)offset.Y;

                    // controller of the player we are drawing the information for as per the selection screen, -1 if they have no controller
                    int controllerNumber = playerChangeZoom[i] < 30 ? playerChangePrevious[i] : Input.playerControllers[i];

                    // Every element of the panel uses these colours or colours derived from them,
                    // so the whole panel fades along with its slide.
                    Color colour = Color.White * subFade;
                    Color colourShadow = Color.Black * subFade;

                    // colours for the text after a player has finished selecting
                    Color uncontrolledColour = Color.White * subFade * waveDecimal;
                    Color uncontrolledShadowColour = Color.Black * subFade * waveDecimal;


                    // The border texture alternates with slot parity. X is 128 for slots 0 and 1
                    // and 640 for slots 2 and 3, plus the slide offset. A slot with no controller
                    // (-1) gets a half-transparent grey border that ignores subFade, so only the
                    // offset moves it.
                    Game1.spriteBatch.Draw(i % 2 == 0 ? playerSelectionBorder1 : playerSelectionBorder2, new Vector2(i < 2 ? 128 : 640, 72) + offset, controllerNumber == -1 ? Color.Gray * 0.5f : playerColours[i] * subFade);
                    // Everything up to the matching else is drawn only for a slot that has a
                    // controller: picture, gamertag, layout, statistics, menu prompts and the
                    // Ready banner.
                    if (controllerNumber != -1)
                    {
                        // controllerNumber comes from the previous owner during the first half of
                        // a change (zoom below 30) and from the current owner afterwards. The
                        // picture therefore switches while the panel is faded out.
                        Game1.spriteBatch.Draw(Input.getGamerPictureControllerIndex(controllerNumber), gamerPicturePositions[i] + offset, colour);

                        // The guide icon sheet is cut into 80-pixel frames, and frame
                        // controllerNumber + 1 is used. Controller 0 reads from x 80 and
                        // controller 3 from x 320. The icon is drawn at 0.8 scale.
                        Game1.spriteBatch.Draw(Input.buttonGuideImage, guideIconPositions[i] + offset, new Rectangle(80 * (controllerNumber + 1), 0, 80, 80), colour, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                        // A gamertag wider than 350 pixels in font 1 drops to font 0. Its y then
                        // gains fontSize1And0HeightDifference to allow for the smaller font.
                        bool size0uses27px = Text.fonts[1].MeasureString(Input.getGamerTagControllerIndex(controllerNumber)).X > 350;
                        Text.drawText(Input.getGamerTagControllerIndex(controllerNumber), (byte)(size0uses27px ? 0 : 1), gamerTagLeft[i] + x, gamerTagTop[i] + (size0uses27px ? fontSize1And0HeightDifference : 0) + y, colour, colourShadow);

                        // player's splitscreen layout - only drawn once the panel is fully shown and there is more than one player
                        if (playerChangeZoom[i] == 60 && numberOfPlayers > 1)
                        {

                            // row number in the splitscreen image
                            int imageIndex = i == 0 ? (numberOfPlayers <= 2 ? numberOfPlayers - 1 : 3) : i == 1 ? (numberOfPlayers == 2 ? 2 : 4) : i + 3;

                            // imageIndex picks a 32-pixel row of the 40x32 splitscreen sheet. Slot
                            // 0 uses row 1 with two players and row 3 otherwise. Slot 1 uses row 2
                            // with two players and row 4 otherwise. Slots 2 and 3 use rows 5 and
                            // 6. With three players, slot 1 reads from y 128, and the same index
                            // picks the caption from splitscreenNames.
                            Game1.spriteBatch.Draw(splitScreens, splitscreenPositions[i] + offset, new Rectangle(0, imageIndex * 32, 40, 32), colour);
                            Text.drawText("Splitscreen", 0, splitscreenTextLeft[i] + x, splitscreenTextTop[i] + y, colour, colourShadow);
                            Text.drawText(splitscreenNames[imageIndex], 0, splitscreenTextLeft[i] + x, splitscreenTextTop[i] + splitscreenText2TopOffset + y, colour, colourShadow);
                        }


                        // These are copies, so the statistics fade below can dim them while colour
                        // stays undimmed for the menu section.
                        Color colourLocal = colour;
                        Color colourShadowLocal = colourShadow;
                        // Only a signed-in profile gets the star rating (from getStarRectangle for
                        // this slot) and the rotating statistics.
                        if (Input.playerSignedIn(i))
                        {
                            Game1.spriteBatch.Draw(starsImages, playerSelectStarPosition[i] + new Vector2(x, y), getStarRectangle(i), colour);

                            // find index of player
                            int storageStructureIndex = -1;
                            // A linear search of the saved gamertags for this slot's gamertag,
                            // where the first match wins. If the profile has no saved record,
                            // storageStructureIndex stays -1 and every value below prints as 0.
                            for (int j = 0; j < storageStructure.gamerTags.Count; j++)
                            {
                                if (storageStructure.gamerTags[j] == Input.getGamerTagPlayerIndex(i))
                                {
                                    storageStructureIndex = j;
                                    break;
                                }
                            }

                            // Each statistic is on screen for a 180-count window. counter % 180
                            // drives this alpha, so each entry fades within its own window, and
                            // text and shadow get the same multiplier.
                            float colourAlphaMod = UsefulStuff.doubleTransition(0, 180, playerSelectionStatsCounter % 180, false, 5f, 0f, 1f);
                            
                            colourLocal = colourLocal * colourAlphaMod;
                            colourShadowLocal = colourShadowLocal * colourAlphaMod;

                            // Picks one of 12 statistics as (counter / 180) mod 12. A counter of
                            // 2000 gives 11, pole positions. A counter of 2160 gives 12, which
                            // wraps to 0, grand prix races.
                            int statsNumber = (playerSelectionStatsCounter / 180) % 12;
                            int displayX = playerSelectStatisticsX[i] + x;
                            int displayY = playerSelectStatisticsY[i] + y;
                            // Labels take one or two lines, and displayY tracks where the next
                            // line starts.
                            int delta = 20; // using this to allow new lines to be added the the statistics display
                            if (statsNumber == 0 || statsNumber == 1)
                            {
                                Text.drawText("Grand", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                Text.drawText("Prix", 0, displayX, displayY + delta, colourLocal, colourShadowLocal);
                                displayY += delta * 2;
                            }
                            else if (statsNumber == 2 || statsNumber == 3)
                            {
                                Text.drawText("Time", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                Text.drawText("Trial", 0, displayX, displayY + delta, colourLocal, colourShadowLocal);
                                displayY += delta * 2;
                            }
                            else if (statsNumber == 4)
                            {
                                // Single-line labels first drop by half a line. 'Quick' lands at
                                // 10 and 'Races' at 30, with the value at 50. A two-line label
                                // like 'Grand'/'Prix' sits at 0 and 20, with 'Races' at 40 and the
                                // value at 60.
                                displayY += delta / 2;
                                Text.drawText("Quick", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                displayY += delta;
                            }
                            else if (statsNumber == 5)
                            {
                                Text.drawText("Quick", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                Text.drawText("Race", 0, displayX, displayY + delta, colourLocal, colourShadowLocal);
                                displayY += delta * 2;
                            }
                            else if (statsNumber == 6 || statsNumber == 7)
                            {
                                displayY += delta / 2;
                                Text.drawText("Network", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                displayY += delta;
                            }
                            else if (statsNumber == 8 || statsNumber == 9)
                            {
                                displayY += delta / 2;
                                Text.drawText("Total", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                displayY += delta;
                            }
                            else if (statsNumber == 10)
                            {
                                displayY += delta / 2;
                                // Statistics 10 and 11 have no Races/Wins line. Their value lands
                                // at 50, after the half-line drop and two label lines.
                                Text.drawText("Qualifying", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                Text.drawText("Laps", 0, displayX, displayY + delta, colourLocal, colourShadowLocal);
                                displayY += delta * 2;
                            }
                            else
                            {
                                displayY += delta / 2;
                                Text.drawText("Pole", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                Text.drawText("Positions", 0, displayX, displayY + delta, colourLocal, colourShadowLocal);
                                displayY += delta * 2;
                            }
                            // Even statistics 0..8 count races and odd statistics 1..9 count wins;
                            // 10 and 11 skip this line entirely.
                            if (statsNumber == 0 || statsNumber == 2 || statsNumber == 4 || statsNumber == 6 || statsNumber == 8)
                            {
                                Text.drawText("Races", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                displayY += delta;
                            }
                            else if (statsNumber == 1 || statsNumber == 3 || statsNumber == 5 || statsNumber == 7 || statsNumber == 9)
                            {
                                Text.drawText("Wins", 0, displayX, displayY, colourLocal, colourShadowLocal);
                                displayY += delta;
                            }
                            // With no saved record, 0 is shown whichever statistic is current.
                            if (storageStructureIndex == -1)
                            {
                                Text.drawText("0", 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 0)
                            {
                                // The per-mode counters here go through
                                // intToStringBuilderWithoutGarbage. The statistics screen further
                                // down formats the same counters with ToString.
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.grandPrixRaces[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 1)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.grandPrixWins[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 2)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.timeTrialRaces[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 3)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.timeTrialWins[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 4)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.quickRaces[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 5)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.quickRaceWins[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 6)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.networkRaces[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 7)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.networkWins[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 8)
                            {
                                // Total races adds up the four mode counters, and statistic 9 does
                                // the same for wins.
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.grandPrixRaces[storageStructureIndex] + storageStructure.timeTrialRaces[storageStructureIndex] + storageStructure.quickRaces[storageStructureIndex] + storageStructure.networkRaces[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 9)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.grandPrixWins[storageStructureIndex] + storageStructure.timeTrialWins[storageStructureIndex] + storageStructure.quickRaceWins[storageStructureIndex] + storageStructure.networkWins[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 10)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.qualifyingLaps[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                            else if (statsNumber == 11)
                            {
                                Text.drawText(UsefulStuff.intToStringBuilderWithoutGarbage(storageStructure.polePositions[storageStructureIndex]), 0, displayX, displayY, colourLocal, colourShadowLocal);
                            }
                        }

                        // Crossfade between the panel menu and the 'Ready to Race!' banner, from
                        // playerReady[i] over 0..60. The menu uses 1 - changeFade and the banner
                        // uses changeFade, so at 0.25 the menu is at 75% and the banner at 25%.
                        // colourLocal is reassigned here, which drops the statistics dimming
                        // applied above.
                        float changeFade = UsefulStuff.doubleTransition(0, 60, playerReady[i], false);
                        Color colourLocal2 = colour * changeFade;
                        Color colourShadowLocal2 = colourShadow * changeFade;
                        colourLocal = colour * (1 - changeFade);
                        colourShadowLocal = colourShadow * (1 - changeFade);

                        // Button icons are drawn at 0.45 scale. The A icon and its Ready label
                        // appear for every controlled slot.
                        Game1.spriteBatch.Draw(Input.buttonAImage, new Vector2(menuLeft[i] + x + 20, menuTop[i] + 1000344 + y), null, colourLocal, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0);
                        // B goes to every slot when network options are on, and otherwise only to
                        // slot 0. Slot 0 is labelled Quit and the other slots Leave.
                        if (includeNetworkOptions || i == 0)
                        {
                            Game1.spriteBatch.Draw(Input.buttonBImage, new Vector2(menuLeft[i] + x + 40, menuTop[i] + 1000381 + y), null, colourLocal, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0);
                        }
                        // Label colours come from Input's per-button colours, scaled by subFade
                        // and by the menu side of the crossfade.
                        Text.drawText("Ready", 1, menuLeft[i] + 60 + x, menuTop[i] + y, Input.buttonAColour * subFade * (1 - changeFade), colourShadowLocal);
                        if (includeNetworkOptions || i == 0)
                        {
                            Text.drawText(i == 0 ? "Quit" : "Leave", 1, menuLeft[i] + 80 + x, menuTop[i] + 37 + y, Input.buttonBColour * subFade * (1 - changeFade), colourShadowLocal);
                        }
                        // X 'Change Avatar' is offered only before the tournament's first race and
                        // only for a slot that is not signed in.
                        if (!Tournament.hadFirstRace && !Input.playerSignedIn(i))
                        {
                            Game1.spriteBatch.Draw(Input.buttonXImage, new Vector2(menuLeft[i] + x + 60, menuTop[i] + 1000418 + y), null, colourLocal, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0);
                            Text.drawText("Change", 0, menuLeft[i] + 100 + x, menuTop[i] + 66 + y, Input.buttonXColour * subFade * (1 - changeFade), colourShadowLocal);
                            Text.drawText("Avatar", 0, menuLeft[i] + 100 + x, menuTop[i] + 84 + y, Input.buttonXColour * subFade * (1 - changeFade), colourShadowLocal);
                        }
                        // The banner is drawn on every frame; at changeFade 0 its colours are
                        // fully transparent.
                        Text.drawText("Ready", 1, menuCentre[i] + x, menuTop[i] + 3 + y, colourLocal2, colourShadowLocal2);
                        Text.drawText("to Race!", 1, menuCentre[i] + x, menuTop[i] + 34 + y, colourLocal2, colourShadowLocal2);
                        // Back is offered under the banner only when no tournament is being
                        // started or continued.
                        if (!startingOrContinuingTournament)
                        {
                            Game1.spriteBatch.Draw(Input.buttonBImage, new Vector2(menuLeft[i] + x + 42, menuTop[i] + 1000418 + y), null, colourLocal2, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0);
                            Text.drawText("Back", 1, menuLeft[i] + 82 + x, menuTop[i] + 74 + y, Input.buttonBColour * subFade * changeFade, colourShadowLocal2);
                        }
                    }
                    else if (playerChangeZoom[i] > 30)
                    {
                        // An empty slot shows 'Press Start to Join' only past the midpoint of its
                        // change transition and only when network options are on. Prompts are
                        // spaced 256 pixels per slot. The three words pulse through
                        // uncontrolledColour, while the start icon keeps the plain panel colour.
                        if (includeNetworkOptions)
                        {
                            Text.drawText("{start}", 2, i * 256 - 1000383 + x, 250 + y, colour);
                            Text.drawText("Press", 1, i * 256 - 1000383 + x, 350 + y, uncontrolledColour, uncontrolledShadowColour);
                            Text.drawText("Start", 1, i * 256 - 1000383 + x, 380 + y, uncontrolledColour, uncontrolledShadowColour);
                            Text.drawText("to Join", 1, i * 256 - 1000383 + x, 410 + y, uncontrolledColour, uncontrolledShadowColour);
                        }
                    }
                }

                // blackBackground gets 1 - fade on every frame, except when playerSelection sits
                // exactly at 30, where the call is skipped.
                if (playerSelection != 30)
                {
                    UsefulStuff.blackBackground(1 - fade);
                }
                #endregion
            }
            else
            {
                #region Menu

                // Below is a priority chain where the first positive counter wins. The MenuEngine
                // menu-name checks are reached only when every counter is 0 or less.
                if (networkGameSelection > 0) // in this menu, players must have pressed back from a player selection screen, to have gone past the networkGameSelection value of 30
                {
                    // this value interacts with some of the transitions below - currently not an issue but if the transitions interacting with it are changed, this may need to be changed as well
                    float alpha = UsefulStuff.doubleTransition(0, 60, networkGameSelection, false);

                    // colours primarily based off an alpha variable, then dependent on whether they are shadow or another colour
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;
                    Color coloursBlue = Color.CornflowerBlue * alpha;

                    Text.drawText("Available Network Games", 1, -999999, 54, coloursBlue, coloursShadow);
                    int y = 92;

                    // This is the last page index, found by ceiling division. With 8 games per
                    // page, 9 sessions give (9 + 7) / 8 - 1 = 1, so the pages are 0 and 1.
                    int maxPage = (Network.availableNetworkSessionCollection.Count + networkGamesPerPage - 1) / networkGamesPerPage - 1;

                    // Up to ten pages, the caption comes from the networkSearchResultsPages table,
                    // indexed by current page and last page. Beyond ten pages it is built by
                    // string concatenation on each frame.
                    if (maxPage > 9)
                    {
                        Text.drawText("Showing Page " + (networkGameSelectionPage + 1) + " of " + (maxPage + 1), 0, -999999, y, colours, coloursShadow);
                    }
                    else
                    {
                        Text.drawText(networkSearchResultsPages[networkGameSelectionPage, maxPage], 0, -999999, y, colours, coloursShadow);
                    }
                    Text.drawText("{g0}{lb}{rb} Change Page     {ls} Up/Down - Highlight Game", 0, -999999, y + 35, colours, coloursShadow);
                    Text.drawText("{a} Join Highlighted Game     {b} Exit and Return to Main Menu", 0, -999999, y + 75, colours, coloursShadow);

                    y = 215;

                    // row behind the categories
                    Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(0, y - 9), new Rectangle(0, 0, 1280, 40), colours * 0.2f);

                    // x-positions of each category
                    int x01 = -1000496;
                    int x1 = 182;
                    int x2 = -1000024;
                    int x3 = -999923;
                    int x4 = -999819;
                    int x5 = -999727;
                    int x6 = -999662;
                    int x7 = -999559;

                    // These column x positions are shared by the header and every session row.
                    // Two-word headings put their first word 20 pixels above the row.
                    Text.drawText("#", 0, x01, y, coloursBlue, coloursShadow);
                    Text.drawText("Host", 0, x1, y, coloursBlue, coloursShadow);
                    Text.drawText("Total", 0, x2, y - 20, coloursBlue, coloursShadow);
                    Text.drawText("Gamers", 0, x2, y, coloursBlue, coloursShadow);
                    Text.drawText("Public", 0, x3, y - 20, coloursBlue, coloursShadow);
                    Text.drawText("Slots", 0, x3, y, coloursBlue, coloursShadow);
                    Text.drawText("Private", 0, x4, y - 20, coloursBlue, coloursShadow);
                    Text.drawText("Slots", 0, x4, y, coloursBlue, coloursShadow);
                    Text.drawText("Laps", 0, x5, y, coloursBlue, coloursShadow);
                    Text.drawText("CC", 0, x6, y, coloursBlue, coloursShadow);
                    Text.drawText("Powerups", 0, x7, y, coloursBlue, coloursShadow);
                    y += 20;
                    // Stripes are drawn for every row of a page even when fewer sessions exist.
                    // They alternate white and black at 20% of the screen alpha.
                    for (int i = 0; i < networkGamesPerPage; i++)
                    {
                        Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(0, y + (i) * 20 + 11), new Rectangle(0, 0, 1280, 20), i % 2 == 1 ? colours * 0.2f : coloursShadow * 0.2f);
                    }
                    // Only sessions on the current page are listed, stopping at the collection's
                    // end. The number shown is the 1-based index across all pages.
                    for (int i = networkGameSelectionPage * networkGamesPerPage; i < Math.Min((networkGameSelectionPage + 1) * networkGamesPerPage, Network.availableNetworkSessionCollection.Count); i++)
                    {
                        Text.drawText(Convert.ToString(i + 1), 0, x01, y, colours, coloursShadow);
                        Text.drawText(Network.availableNetworkSessionCollection[i].HostGamertag, 0, x1, y, colours, coloursShadow);
                        // fractions is indexed by current gamers and by capacity. Capacity is
                        // current gamers plus open public and private slots, so 3 gamers with 4
                        // public and 1 private open slots read fractions[3, 8].
                        Text.drawText(fractions[Network.availableNetworkSessionCollection[i].CurrentGamerCount, Network.availableNetworkSessionCollection[i].CurrentGamerCount + Network.availableNetworkSessionCollection[i].OpenPublicGamerSlots + Network.availableNetworkSessionCollection[i].OpenPrivateGamerSlots], 0, x2, y, colours, coloursShadow);
                        Text.drawText(Convert.ToString(Network.availableNetworkSessionCollection[i].OpenPublicGamerSlots), 0, x3, y, colours, coloursShadow);
                        Text.drawText(Convert.ToString(Network.availableNetworkSessionCollection[i].OpenPrivateGamerSlots), 0, x4, y, colours, coloursShadow);
                        Text.drawText(Convert.ToString(Network.availableNetworkSessionCollection[i].SessionProperties[1]), 0, x5, y, colours, coloursShadow);
                        // Session property 1 is shown as laps. Property 2 becomes a CC class of
                        // (value + 1) * 50, so 0, 1 and 2 give 50, 100 and 150. Property 3 maps 0
                        // to Off, 1 to On and anything else to Insane.
                        Text.drawText(Convert.ToString((Network.availableNetworkSessionCollection[i].SessionProperties[2] + 1) * 50), 0, x6, y, colours, coloursShadow);
                        Text.drawText((Network.availableNetworkSessionCollection[i].SessionProperties[3] == 0 ? "Off" : Network.availableNetworkSessionCollection[i].SessionProperties[3] == 1 ? "On" : "Insane"), 0, x7, y, colours, coloursShadow);
                        // The box marks the row whose absolute index equals
                        // currentlySelectedNetworkGame. It appears only when that game is on the
                        // current page.
                        if (i == currentlySelectedNetworkGame)
                        {
                            Game1.spriteBatch.Draw(networkGameSelectionBox, new Vector2(128, y + 11), colours);
                        }
                        y += 20;
                    }
                }
                else if (inNetworkGame > 0)
                {
                    // The lobby alpha is taken from inNetworkGame over 0..60, the same pattern as
                    // the other screens.
                    float alpha = UsefulStuff.doubleTransition(0, 60, inNetworkGame, false);
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;
                    Color coloursBlue = Color.CornflowerBlue * alpha;

                    Color colours2 = networkReadyColour * alpha;
                    Color colours2Off = networkNotReadyColour * alpha;

                    Text.drawText("Network Lobby", 1, -999999, 58, coloursBlue, coloursShadow);

                    int x = 128;
                    int x2 = 185;
                    int x3 = -999814;
                    int x4 = -999563;


                    for (int i = 0; i < 8; i++) // all possible players in a network game currently, so 8 is hardcoded
                    {
                        // Rows are 50 pixels apart starting at 226. They are lifted by a
                        // transition of networkReadyCounter over 0..30, scaled to 35.
                        int y = i * 50 + 226 - (int)UsefulStuff.transition(0, 30, networkReadyCounter, true, true, 35f);
                        // A colour bar is drawn for all eight rows, tinted with carColours[i].
                        // Only a row whose gamer is the host uses hostColourBar, and rows without
                        // a gamer still get the ordinary bar.
                        Game1.spriteBatch.Draw(i < Network.networkSession.AllGamers.Count && Network.networkSession.AllGamers[i].IsHost ? hostColourBar : Race.colourBar, new Vector2(0, y + 10), null, carColours[i] * alpha, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                        if (i < Network.networkSession.AllGamers.Count)
                        {
                            Game1.spriteBatch.Draw(Network.getGamerPicture(i, false), new Vector2(x, y + 8), null, colours, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
                            // A gamertag wider than 430 pixels in font 1 drops to font 0. The two
                            // sizes use y offsets that differ by 2.
                            byte size = (byte)(Text.fonts[1].MeasureString(Network.getGamerTag(i, false)).X > 430 ? 0 : 1);
                            Text.drawText(Network.getGamerTag(i, false), size, x2, y - (size == 1 ? 1000327 : 1000325), colours, coloursShadow);

                            // Once networkReadyCounter reaches 2000000000, the selecting player's
                            // row shows the track and orientation actually chosen, in the ready
                            // colour. It is scaled up by a transition spanning 45 counts from that
                            // value. Before that, and for all other rows, each gamer's own pick is
                            // shown, with -1 printed as Random.
                            if (networkPlayerTrackSelect == i && networkReadyCounter >= 2000000000)
                            {
                                float modifier = UsefulStuff.doubleTransition(2000000000, 2000000045, networkReadyCounter, true, 0.5f) + 1f;
                                Text.drawText(tracksNamesWithNumberPrefixes[chosenNetworkTrack], 0, x3, y - 1000337, colours2, coloursShadow, modifier, 1f, SpriteEffects.None);
                                Text.drawText(orientations[chosenNetworkOrientation], 0, x3, y - 1000317, colours2, coloursShadow, modifier, 1f, SpriteEffects.None);
                            }
                            else
                            {
                                Text.drawText(networkTracks[i] == -1 ? "Random Track" : tracksNamesWithNumberPrefixes[networkTracks[i]], 0, x3, y - 1000335, colours, coloursShadow);
                                Text.drawText(networkOrientation[i] == -1 ? "Random Orientation" : orientations[networkOrientation[i]], 0, x3, y - 1000315, colours, coloursShadow);
                            }
                            Text.drawText(Network.playerReady(i) ? "Ready" : "Not Ready", 0, x4, y - 1000325, Network.playerReady(i) ? colours2 : colours2Off, coloursShadow);

                            // The box frames the selecting player's row from counter 30 on. It is
                            // white until the counter reaches 1000000000 and in the ready colour
                            // after that.
                            if (networkPlayerTrackSelect == i && networkReadyCounter >= 30)
                            {
                                Game1.spriteBatch.Draw(networkTrackSelectionBox, new Vector2(654, y + 10), networkReadyCounter >= 1000000000 ? colours2 : Color.White);
                            }
                            // The speaker icon appears for each gamer that Network.isChatting
                            // reports as talking.
                            if (Network.isChatting(i, false))
                            {
                                Game1.spriteBatch.Draw(speakerImage, new Vector2(626, y + 20), colours);
                            }
                        }
                    }

                    // Header and hint text get a second fade from networkReadyCounter over 30..0,
                    // on top of the lobby alpha. The gamer rows above keep the plain lobby alpha.
                    alpha *= UsefulStuff.transition(30, 0, networkReadyCounter, false, false);
                    colours = Color.White * alpha;
                    coloursShadow = Color.Black * alpha;

                    Text.drawText(networkParametersText, 0, -999999, 108, Color.CornflowerBlue * alpha, coloursShadow);

                    // The invite hint is left out for system link sessions and once the local
                    // gamer is ready. The track and orientation hint below is shown only while
                    // that gamer is not ready.
                    if (Network.networkSessionType == NetworkSessionType.SystemLink || Network.networkSession.AllGamers[Network.getNetworkGamerIndex(false)].IsReady)
                    {
                        Text.drawText("{g0}{a} Change Ready State     {b} Exit", 0, -999999, 143, colours, coloursShadow);
                    }
                    else
                    {
                        Text.drawText("{g0}{a} Change Ready State     {b} Exit     {x} Invite Friends", 0, -999999, 143, colours, coloursShadow);
                    }
                    if (!Network.networkSession.AllGamers[Network.getNetworkGamerIndex(false)].IsReady)
                    {
                        Text.drawText("{lb} Change Track {rb}     {lt} Change Orientation {rt}", 0, -999999, 178, colours, coloursShadow);
                    }

                    // Screen and music both fade over counter values 2000000090..2000000120, after
                    // the chosen-track highlight has begun.
                    UsefulStuff.fadeScreen(2000000090, 2000000120, networkReadyCounter);
                    UsefulStuff.fadeMediaPlayer(2000000090, 2000000120, networkReadyCounter);
                }
                else if (onlineScores > 0)
                {
                    float alpha = UsefulStuff.doubleTransition(0, 60, onlineScores, false);
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;
                    Color coloursBlue = Color.CornflowerBlue * alpha;
                    Color coloursGrey = Color.Gray * alpha;

                    Color colours2 = networkReadyColour * alpha;
                    Color colours2Off = networkNotReadyColour * alpha;

                    // A single board index covers track, CC, mirror and reverse together. Both the
                    // global and the local tables below read from it.
                    int bestTimesIndex = getOnlineScoreboardIndex(onlineScoresTrack, onlineScoresCC, onlineScoresMirror, onlineScoresReverse);

                    Text.drawText("Online/Local Best Times", 1, -999999, 52, coloursBlue, coloursShadow);

                    int y = 89;

                    // The three status lines are recomputed on every frame from player 0. Local
                    // scores need a signed-in profile and online scores a Live sign-in. Sharing is
                    // checked in order: trial mode first, then online permission.
                    if (Input.playerSignedIn(0))
                    {
                        Text.drawText("Register Local Scores: On", 0, -999999, y, colours2, coloursShadow);
                    }
                    else
                    {
                        Text.drawText("Register Local Scores: Off - Sign in to register local scores", 0, -999999, y, colours2Off, coloursShadow);
                    }
                    y += 20;
                    if (Input.playerSignedInToLive(0))
                    {
                        Text.drawText("Register Online Scores: On", 0, -999999, y, colours2, coloursShadow);
                    }
                    else
                    {
                        Text.drawText("Register Online Scores: Off - Sign in to a live account", 0, -999999, y, colours2Off, coloursShadow);
                    }
                    y += 20;
                    if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                    {
                        Text.drawText("Share Online Scores: Off - Scores are not shared in trial mode", 0, -999999, y, colours2Off, coloursShadow);
                    }
                    else if (!Network.playerAllowedOnline(0))
                    {
                        Text.drawText("Share Online Scores: Off - Sign in to an account with online access", 0, -999999, y, colours2Off, coloursShadow);
                    }
                    else
                    {
                        Text.drawText("Share Online Scores: On", 0, -999999, y, colours2, coloursShadow);
                    }
                    y += 24;

                    // The local view reads its caption from onlineScoresPageHeaders by page and
                    // total pages. The global view always reports a single page.
                    if (onlineScoresGlobal == false)
                    {
                        Text.drawText(onlineScoresPageHeaders[onlineScoresPage, onlineScoresTotalPages - 1], 0, -999689, y, colours, coloursShadow);
                    }
                    else
                    {
                        Text.drawText("Showing Page 1 of 1", 0, -999689, y, colours, coloursShadow);
                    }

                    Text.drawText(trackNamesForOnlineScoresScreen[onlineScoresTrack], 0, -1000200, y, colours, coloursShadow);
                    y += 30;

                    // The hint line is picked from a four-way table indexed by the global, mirror
                    // and reverse flags (each as 0 or 1) and the CC value.
                    Text.drawText(onlinescoresButtons[onlineScoresGlobal == true ? 1 : 0, onlineScoresMirror == true ? 1 : 0, onlineScoresReverse == true ? 1 : 0, onlineScoresCC], 0, -999999, y, colours, coloursShadow);
                    y += 30;
                    // The 21 stripes cover the heading row plus 20 entries, starting with a
                    // white-tinted stripe under the heading.
                    for (int i = 0; i < 21; i++)
                    {
                        Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(0, y + (i) * 20 + 11), new Rectangle(0, 0, 1280, 20), i % 2 == 0 ? colours * 0.2f : coloursShadow * 0.2f);
                    }
                    Text.drawText("#", 0, -1000426, y, coloursBlue, coloursShadow);
                    Text.drawText("Gamertag", 0, 252, y, coloursBlue, coloursShadow);
                    Text.drawText("Time", 0, -999820, y, coloursBlue, coloursShadow);
                    Text.drawText("Date", 0, -999638, y, coloursBlue, coloursShadow);
                    y += 20;
                    // There are twenty entries per page, so page 1 covers indices 20..39.
                    for (int i = onlineScoresPage * 20; i < (onlineScoresPage + 1) * 20; i++)
                    {
                        if (onlineScoresGlobal == true)
                        {
                            // In the global table, int.MaxValue marks an empty slot. Its rank is
                            // greyed, and 'No time posted' replaces the name, time and date.
                            Text.drawText(Convert.ToString(i + 1), 0, -1000426, y, OnlineScores.onlineScoresStructure.highScoreScores[bestTimesIndex, i] == int.MaxValue ? coloursGrey : colours, coloursShadow);
                            if (OnlineScores.onlineScoresStructure.highScoreScores[bestTimesIndex, i] == int.MaxValue)
                            {
                                Text.drawText("No time posted", 0, 252, y, coloursGrey, coloursShadow);
                            }
                            else
                            {
                                Text.drawText(OnlineScores.onlineScoresStructure.highScoreNames[bestTimesIndex, i], 0, 252, y, colours, coloursShadow);
                                Text.drawText(Race.timeToString("", OnlineScores.onlineScoresStructure.highScoreScores[bestTimesIndex, i], -1), 0, -999820, y, colours, coloursShadow);
                                Text.drawText(OnlineScores.onlineScoresStructure.highScoreDates[bestTimesIndex, i].ToString("dd MMM yyyy"), 0, -999638, y, colours, coloursShadow);
                            }
                        }
                        else
                        {
                            // Local lists vary in length. Rows stop at the list's end, and an
                            // empty list prints a single notice on the first row. The break also
                            // skips the final y step.
                            if (i < OnlineScores.onlineScoresStructure.localHighScoreScores[bestTimesIndex].Count)
                            {
                                Text.drawText(Convert.ToString(i + 1), 0, -1000426, y, colours, coloursShadow);
                                Text.drawText(OnlineScores.onlineScoresStructure.localHighScoreNames[bestTimesIndex][i], 0, 252, y, colours, coloursShadow);
                                Text.drawText(Race.timeToString("", OnlineScores.onlineScoresStructure.localHighScoreScores[bestTimesIndex][i], -1), 0, -999820, y, colours, coloursShadow);
                                Text.drawText(OnlineScores.onlineScoresStructure.localHighScoreDates[bestTimesIndex][i].ToString("dd MMM yyyy"), 0, -999638, y, colours, coloursShadow);
                            }
                            else
                            {
                                if (i == 0)
                                {
                                    Text.drawText("No times have been posted for this track yet", 0, -999999, y, coloursGrey, coloursShadow);
                                }
                                break;
                            }
                        }
                        y += 20;
                    }
                }
                else if (trophiesScreen > 0)
                {
                    // Trophies use the same 0..60 alpha pattern, driven by trophiesScreen. x is an
                    // extra vertical shift added to every cup row.
                    float alpha = UsefulStuff.doubleTransition(0, 60, trophiesScreen, false);

                    int x = 45;
                    Color coloursBlue = Color.CornflowerBlue * alpha;
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;

                    // grand prix
                    Text.drawText("GRAND PRIX", 1, -1000261, 68, colours, coloursShadow);
                    Text.drawText("TIME TRIAL", 1, -999730, 68, colours, coloursShadow);
                    Game1.spriteBatch.Draw(starsImages, new Vector2(128, 60), getStarRectangle(0), colours);
                    Game1.spriteBatch.Draw(starsImages, new Vector2(1084, 60), getStarRectangle(0), colours);

                    int leftColumn = 127;

                    // These are column headings for the four variants on each side. The combined
                    // variant stacks 'Reverse' and 'Mirror' 10 pixels above and below the heading
                    // line.
                    Text.drawText("Normal", 0, -1000456, leftColumn, coloursBlue, coloursShadow);
                    Text.drawText("Mirror", 0, -1000331, leftColumn, coloursBlue, coloursShadow);
                    Text.drawText("Reverse", 0, -1000206, leftColumn, coloursBlue, coloursShadow);
                    Text.drawText("Reverse", 0, -1000081, leftColumn - 10, coloursBlue, coloursShadow);
                    Text.drawText("Mirror", 0, -1000081, leftColumn + 10, coloursBlue, coloursShadow);

                    Text.drawText("Normal", 0, -999925, leftColumn, coloursBlue, coloursShadow);
                    Text.drawText("Mirror", 0, -999800, leftColumn, coloursBlue, coloursShadow);
                    Text.drawText("Reverse", 0, -999675, leftColumn, coloursBlue, coloursShadow);
                    Text.drawText("Reverse", 0, -999550, leftColumn - 10, coloursBlue, coloursShadow);
                    Text.drawText("Mirror", 0, -999550, leftColumn + 10, coloursBlue, coloursShadow);

                    // i picks grand prix (0) or time trial (1), j the variant column and k the CC
                    // row. A cell sits at x = i*532 + j*125 + 135 and y = k*155 + 170. For i 1, j
                    // 2, k 1 that gives (917, 325).
                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            for (int k = 0; k < 3; k++)
                            {
                                // CC labels are drawn only in the first column, which happens once
                                // per row on each of the two passes of i, both times at the same
                                // x.
                                if (j == 0)
                                {
                                    Text.drawText(CCStrings[k], 0, -1000017, k * 155 + 154 + x, coloursBlue, coloursShadow);
                                }
                                // if there is no selected player on the trophy/statistics screen, show the blank normal cup image
                                if (trophiesAndStatisticsScreenGamerIndex == -1)
                                {
                                    // With no selected gamer, every cell shows frame 4 (grand
                                    // prix) or frame 5 (time trial) and reads 'Not Done'.
                                    int image = i == 0 ? 4 : 5;
                                    Game1.spriteBatch.Draw(trophiesImage, new Vector2(i * 532 + j * 125 + 135, k * 155 + 125 + x), new Rectangle(image * 94, 0, 94, 94), colours);
                                    Text.drawText("Not", 0, i * 532 + j * 125 + (-1000458), k * 155 + 210 + x, colours, coloursShadow);
                                    Text.drawText("Done", 0, i * 532 + j * 125 + (-1000458), k * 155 + 230 + x, colours, coloursShadow);
                                }
                                // if there is a player on the trophies/statistics screen, show their trophies
                                else
                                {
                                    // image that represents the trophy
                                    int image = i == 0 ? (storageStructure.grandPrixTournamentPositions[trophiesAndStatisticsScreenGamerIndex][k, j] > 2 ? 4 : storageStructure.grandPrixTournamentPositions[trophiesAndStatisticsScreenGamerIndex][k, j]) : (storageStructure.timeTrialTournamentTimes[trophiesAndStatisticsScreenGamerIndex][k, j] == long.MaxValue ? 5 : 3);

                                    // The frame comes from the saved result. A grand prix position
                                    // of 0, 1 or 2 picks frames 0..2, and any higher position,
                                    // including byte.MaxValue, picks frame 4. A time trial time of
                                    // long.MaxValue picks frame 5 and any other time frame 3.
                                    // Frames are 94 pixels wide, so position 1 reads from x 94.
                                    Game1.spriteBatch.Draw(trophiesImage, new Vector2(i * 532 + j * 125 + 135, k * 155 + 125 + x), new Rectangle(image * 94, 0, 94, 94), colours);
                                    // header for the block of text describing the status '1st'/'Not'
                                    if (i == 0)
                                    {
                                        // A position of byte.MaxValue prints 'Not'/'Done'.
                                        // Otherwise the first line is the position with its suffix
                                        // and the second is the points string for the saved
                                        // points.
                                        Text.drawText(storageStructure.grandPrixTournamentPositions[trophiesAndStatisticsScreenGamerIndex][k, j] == byte.MaxValue ? "Not" : positionsWithSuffixes[storageStructure.grandPrixTournamentPositions[trophiesAndStatisticsScreenGamerIndex][k, j]], 0, i * 532 + j * 125 + (-1000458), k * 155 + 210 + x, colours, coloursShadow);
                                        Text.drawText(storageStructure.grandPrixTournamentPositions[trophiesAndStatisticsScreenGamerIndex][k, j] == byte.MaxValue ? "Done" : Tournament.pointsStrings[storageStructure.grandPrixTournamentPoints[trophiesAndStatisticsScreenGamerIndex][k, j], 0], 0, i * 532 + j * 125 + (-1000458), k * 155 + 230 + x, colours, coloursShadow);
                                    }
                                    else
                                    {
                                        // Any saved time other than long.MaxValue counts as Won.
                                        // The second line then shows the cup's entry from
                                        // trophyTimeTrialTimes, not the saved time.
                                        Text.drawText(storageStructure.timeTrialTournamentTimes[trophiesAndStatisticsScreenGamerIndex][k, j] == long.MaxValue ? "Not" : "Won", 0, i * 532 + j * 125 + (-1000458), k * 155 + 210 + x, colours, coloursShadow);
                                        Text.drawText(storageStructure.timeTrialTournamentTimes[trophiesAndStatisticsScreenGamerIndex][k, j] == long.MaxValue ? "Done" : trophyTimeTrialTimes[k, j], 0, i * 532 + j * 125 + (-1000458), k * 155 + 230 + x, colours, coloursShadow);
                                    }
                                }
                            }
                        }
                    }
                    Text.drawText("{g0}{b} Back to Main Menu", 0, -999999, 619, colours, coloursShadow);
                }
                else if (statisticsScreen > 0)
                {
                    // The statistics screen fades in from statisticsScreen over 0..60 and reuses
                    // storageStructure through trophiesAndStatisticsScreenGamerIndex.
                    float alpha = UsefulStuff.doubleTransition(0, 60, statisticsScreen, false);

                    Color coloursBlue = Color.CornflowerBlue * alpha;
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;
                    int x1 = -1000284; //x-position for the name of each game mode 
                    int x2 = -999999;
                    int x3 = -999826;
                    int x4 = -999652;

                    int y = 71;

                    Text.drawText("Race Statistics", 1, -999999, y, colours, coloursShadow);
                    y += 26;


                    y += 52;
                    Text.drawText("Races", 1, x2, y, coloursBlue, coloursShadow);
                    Text.drawText("Wins", 1, x3, y, coloursBlue, coloursShadow);
                    Text.drawText("%", 1, x4, y, coloursBlue, coloursShadow);
                    y += 52;


                    Text.drawText("Grand Prix", 1, x1, y, coloursBlue, coloursShadow);
                    // With no selected gamer (index -1), every count prints 0 and every percentage
                    // prints '-'.
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.grandPrixRaces[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x2, y, colours, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.grandPrixWins[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x3, y, colours, coloursShadow);
                    if (trophiesAndStatisticsScreenGamerIndex == -1 || storageStructure.grandPrixRaces[trophiesAndStatisticsScreenGamerIndex] == 0)
                    {
                        Text.drawText("-", 1, x4, y, colours, coloursShadow);
                    }
                    else
                    {
                        // The win rate is an integer percent used as an index into the prebuilt
                        // percentages strings: 3 wins from 7 races gives 300 / 7 = 42. A race
                        // count of zero takes the '-' branch first, so this division never sees a
                        // zero divisor.
                        Text.drawText(percentages[storageStructure.grandPrixWins[trophiesAndStatisticsScreenGamerIndex] * 100 / storageStructure.grandPrixRaces[trophiesAndStatisticsScreenGamerIndex]], 1, x4, y, colours, coloursShadow);
                    }
                    y += 52;

                    Text.drawText("Time Trial", 1, x1, y, coloursBlue, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.timeTrialRaces[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x2, y, colours, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.timeTrialWins[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x3, y, colours, coloursShadow);
                    if (trophiesAndStatisticsScreenGamerIndex == -1 || storageStructure.timeTrialRaces[trophiesAndStatisticsScreenGamerIndex] == 0)
                    {
                        Text.drawText("-", 1, x4, y, colours, coloursShadow);
                    }
                    else
                    {
                        Text.drawText(percentages[storageStructure.timeTrialWins[trophiesAndStatisticsScreenGamerIndex] * 100 / storageStructure.timeTrialRaces[trophiesAndStatisticsScreenGamerIndex]], 1, x4, y, colours, coloursShadow);
                    }
                    y += 52;

                    Text.drawText("Quick Race", 1, x1, y, coloursBlue, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.quickRaces[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x2, y, colours, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.quickRaceWins[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x3, y, colours, coloursShadow);
                    if (trophiesAndStatisticsScreenGamerIndex == -1 || storageStructure.quickRaces[trophiesAndStatisticsScreenGamerIndex] == 0)
                    {
                        Text.drawText("-", 1, x4, y, colours, coloursShadow);
                    }
                    else
                    {
                        Text.drawText(percentages[storageStructure.quickRaceWins[trophiesAndStatisticsScreenGamerIndex] * 100 / storageStructure.quickRaces[trophiesAndStatisticsScreenGamerIndex]], 1, x4, y, colours, coloursShadow);
                    }
                    y += 52;

                    Text.drawText("Network Race", 1, x1, y, coloursBlue, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.networkRaces[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x2, y, colours, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.networkWins[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x3, y, colours, coloursShadow);
                    if (trophiesAndStatisticsScreenGamerIndex == -1 || storageStructure.networkRaces[trophiesAndStatisticsScreenGamerIndex] == 0)
                    {
                        Text.drawText("-", 1, x4, y, colours, coloursShadow);
                    }
                    else
                    {
                        Text.drawText(percentages[storageStructure.networkWins[trophiesAndStatisticsScreenGamerIndex] * 100 / storageStructure.networkRaces[trophiesAndStatisticsScreenGamerIndex]], 1, x4, y, colours, coloursShadow);
                    }
                    y += 52;

                    Text.drawText("Total", 1, x1, y, coloursBlue, coloursShadow);
                    // Totals add up the four modes. With no selected gamer both totals are 0,
                    // which sends the percentage to '-'.
                    int racesTotal = trophiesAndStatisticsScreenGamerIndex == -1 ? 0 : storageStructure.grandPrixRaces[trophiesAndStatisticsScreenGamerIndex] + storageStructure.timeTrialRaces[trophiesAndStatisticsScreenGamerIndex] + storageStructure.quickRaces[trophiesAndStatisticsScreenGamerIndex] + storageStructure.networkRaces[trophiesAndStatisticsScreenGamerIndex];
                    int winsTotal = trophiesAndStatisticsScreenGamerIndex == -1 ? 0 : storageStructure.grandPrixWins[trophiesAndStatisticsScreenGamerIndex] + storageStructure.timeTrialWins[trophiesAndStatisticsScreenGamerIndex] + storageStructure.quickRaceWins[trophiesAndStatisticsScreenGamerIndex] + storageStructure.networkWins[trophiesAndStatisticsScreenGamerIndex];
                    Text.drawText(racesTotal.ToString(), 1, x2, y, colours, coloursShadow);
                    Text.drawText(winsTotal.ToString(), 1, x3, y, colours, coloursShadow);
                    if (racesTotal == 0)
                    {
                        Text.drawText("-", 1, x4, y, colours, coloursShadow);
                    }
                    else
                    {
                        Text.drawText(percentages[winsTotal * 100 / racesTotal], 1, x4, y, colours, coloursShadow);
                    }
                    y += 52;

                    Text.drawText("Laps", 1, x2, y, coloursBlue, coloursShadow);
                    Text.drawText("Poles", 1, x3, y, coloursBlue, coloursShadow);
                    y += 52;

                    Text.drawText("Qualifying", 1, x1, y, coloursBlue, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.qualifyingLaps[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x2, y, colours, coloursShadow);
                    Text.drawText(trophiesAndStatisticsScreenGamerIndex != -1 ? storageStructure.polePositions[trophiesAndStatisticsScreenGamerIndex].ToString() : "0", 1, x3, y, colours, coloursShadow);
                    if (trophiesAndStatisticsScreenGamerIndex == -1 || storageStructure.qualifyingLaps[trophiesAndStatisticsScreenGamerIndex] == 0)
                    {
                        Text.drawText("-", 1, x4, y, colours, coloursShadow);
                    }
                    else
                    {
                        // The pole rate uses the same integer-percent lookup: pole positions times
                        // 100 divided by qualifying laps.
                        Text.drawText(percentages[storageStructure.polePositions[trophiesAndStatisticsScreenGamerIndex] * 100 / storageStructure.qualifyingLaps[trophiesAndStatisticsScreenGamerIndex]], 1, x4, y, colours, coloursShadow);
                    }

                    Text.drawText("{g0}{b} Back to Main Menu", 0, -999999, 610, colours, coloursShadow);
                }
                else if (controlsScreen > 0)
                {
                    float alpha = UsefulStuff.doubleTransition(0, 60, controlsScreen, false);
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;

                    Text.drawText("Controls", 1, -999999, 62, Color.CornflowerBlue * alpha, coloursShadow);

                    // The image is centred on a 1280x720 frame, so an image 1000 wide is placed at
                    // x 140.
                    Game1.spriteBatch.Draw(controlsImage, new Vector2((1280 - controlsImage.Width) / 2, (720 - controlsImage.Height) / 2), colours);

                    Text.drawText("Right Trigger -", 0, 790, 209, colours, coloursShadow);

                    // When player 0 is signed in, that profile's AccelerateWithButtons and
                    // BrakeWithButtons defaults swap the trigger and face-button labels. Without a
                    // signed-in player 0, both stay false and the trigger layout is shown.
                    bool invertButtons = Input.playerSignedIn(0) && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[0])].GameDefaults.AccelerateWithButtons;
                    bool invertAndBrake = Input.playerSignedIn(0) && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[0])].GameDefaults.BrakeWithButtons;
                    Text.drawText(invertButtons ? "Use Powerup" : "Accelerate", 0, 790, 229, colours, coloursShadow);

                    Text.drawText(invertButtons ? "A - Accelerate" : "A - Use Powerup", 0, 759, 485, Input.buttonAColour * alpha, coloursShadow);

                    Text.drawText(invertAndBrake ? "B - Brake/Drift" : "B - Rear View Camera", 0, 843, 455, Input.buttonBColour * alpha, coloursShadow);

                    Text.drawText(invertAndBrake ? "Left Trigger - Rear View Camera" : "Left Trigger - Brake/Drift", 0, -1000144, 173, colours, coloursShadow);

                    string stringX = "Left Shoulder -";
                    // These lines are right-aligned: x is the right edge minus the measured width.
                    // A 150-pixel string against right edge 418 starts at 268.
                    Text.drawText(stringX, 0, 418 - (int)Text.fonts[0].MeasureString(stringX).X, 233, colours, coloursShadow);
                    stringX = "Change Camera Angle";
                    Text.drawText(stringX, 0, 430 - (int)Text.fonts[0].MeasureString(stringX).X, 253, colours, coloursShadow);

                    Text.drawText("Start -", 0, -999988, 220, colours, coloursShadow);
                    Text.drawText("Pause", 0, -999988, 240, colours, coloursShadow);

                    Text.drawText("Left Stick/DPad/Right Stick -", 0, -1000111, 504, colours, coloursShadow);
                    Text.drawText("Steer Car", 0, -1000111, 526, colours, coloursShadow);

                    Text.drawText("{g0}{b} Back to Main Menu", 0, -999999, 610, colours, coloursShadow);
                }
                else if (MenuEngine.getCurrentMenu() == "CPU Driver Names")
                {
                    // CPU cars 7 down to 1 map to menu items 0, 2, ..., 12 through (7 - i) * 2.
                    // Car 7 uses item 0 and car 1 uses item 12.
                    for (int i = 7; i >= 1; i--)
                    {
                        // gets the menu item for the CPU cars from the current menu - cars in text must be in the same locations on a player select menu as the first menu item is for in a system menu
                        int neededMenuItem = (7 - i) * 2;
                        // A name that would run past x 1132 (1280 - 148) in font 1 is drawn in
                        // font 0, 12 pixels lower.
                        if (Text.fonts[1].MeasureString(storageStructure.CPUCarNames[i]).X + (MenuEngine.menuItemFollowingTextX[neededMenuItem]) > 1280 - 148)
                        {
                            Text.drawText(storageStructure.CPUCarNames[i], 0, MenuEngine.menuItemFollowingTextX[neededMenuItem], MenuEngine.menuItemFollowingTextY[neededMenuItem] + 12, carColours[i]);
                        }
                        else
                        {
                            Text.drawText(storageStructure.CPUCarNames[i], 1, MenuEngine.menuItemFollowingTextX[neededMenuItem], MenuEngine.menuItemFollowingTextY[neededMenuItem], carColours[i]);
                        }
                    }
                }
                else if (MenuEngine.getCurrentMenu() == "Grand Prix Qualifying")
                {
                    // The three tournament menus share the Next Track block, faded by
                    // menuScrollIn(30). The qualifying menu's block ends with 'Race' and the race
                    // menu's with 'Qualifying'. Time trial drops that line and moves the rest down
                    // by 33.
                    float alpha = MenuEngine.menuScrollIn(30);
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;
                    Color coloursBlue = Color.CornflowerBlue * alpha;

                    Text.drawText("Next Track", 1, -999999, 426, coloursBlue, coloursShadow);
                    Text.drawText(Tournament.nextTrackString, 1, -999999, 459, colours, coloursShadow);
                    Text.drawText(TrackConstants.trackNames[Tournament.track], 1, -999999, 492, colours, coloursShadow);
                    Text.drawText("Race", 1, -999999, 525, coloursBlue, coloursShadow);

                }
                else if (MenuEngine.getCurrentMenu() == "Grand Prix Race")
                {
                    float alpha = MenuEngine.menuScrollIn(30);
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;
                    Color coloursBlue = Color.CornflowerBlue * alpha;

                    Text.drawText("Next Track", 1, -999999, 426, coloursBlue, coloursShadow);
                    Text.drawText(Tournament.nextTrackString, 1, -999999, 459, colours, coloursShadow);
                    Text.drawText(TrackConstants.trackNames[Tournament.track], 1, -999999, 492, colours, coloursShadow);
                    Text.drawText("Qualifying", 1, -999999, 525, coloursBlue, coloursShadow);
                }
                else if (MenuEngine.getCurrentMenu() == "Time Trial")
                {
                    float alpha = MenuEngine.menuScrollIn(30);
                    Color colours = Color.White * alpha;
                    Color coloursShadow = Color.Black * alpha;
                    Text.drawText("Next Track", 1, -999999, 459, Color.CornflowerBlue * alpha, coloursShadow);
                    Text.drawText(Tournament.nextTrackString, 1, -999999, 492, colours, coloursShadow);
                    Text.drawText(TrackConstants.trackNames[Tournament.track], 1, -999999, 525, colours, coloursShadow);
                }
                #endregion
            }
            // The busy overlay is drawn last, over whichever screen came before. It appears only
            // while OnlineScores is inactive and Network is hosting, joining (including from an
            // invite) or searching.
            if (!OnlineScores.isActive())
            {
                if (Network.networkState == Network.NetworkState.Hosting || Network.networkState == Network.NetworkState.Joining || Network.networkState == Network.NetworkState.Searching || Network.networkState == Network.NetworkState.JoiningFromInvite)
                {
                    UsefulStuff.blackBackground(0.75f);
                    Text.drawText(Network.networkState == Network.NetworkState.Hosting ? "Hosting..." : Network.networkState == Network.NetworkState.Joining || Network.networkState == Network.NetworkState.JoiningFromInvite ? "Joining..." : "Searching...", 2, -999999, 162);
                    // The ticker steps through 8 frames of 192 pixels: counter % 64 divided by 8.
                    // A counter of 37 shows frame 4, at x 768.
                    Game1.spriteBatch.Draw(ticker, new Vector2(544, 274), new Rectangle((int)(Game1.globalAnimationLoopCounter % 64) / 8 * 192, 0, 192, 192), Color.White);
                    Text.drawText("{b} Cancel", 0, -999999, 479);
                }
            }
            // base.Draw runs after all title-screen drawing on the main path, as it does on the
            // early exit.
            base.Draw(gameTime);
        }
    }
}
