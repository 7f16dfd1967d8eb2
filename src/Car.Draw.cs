/*
 * Draws a human player's on-screen race overlay after the 3D scene, using the shared
 * Game1.spriteBatch, which it expects to be already begun. The layers are a scrolling
 * question-mark effect, a rotating minimap, and the lap text and "Press Start" prompt. Then come
 * the online waiting messages, the race-position badge, the powerup box, the timer and the
 * end-of-race results panel. Last are the wrong-way warning, the start-of-race gamer card and the
 * closing screen fade. Most layers fade together through mapFade, which is derived from
 * lapFadeCounter. A pair of private helpers wraps angle differences and emits skid marks, smoke
 * and sparks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System;
using System.IO.IsolatedStorage;

namespace AvatarGrandPrix2
{
    public partial class Car : DrawableGameComponent
    {
        public override void Draw(GameTime gameTime)
        {
            // Only human cars draw this overlay, and only during the 2D pass of an in-game frame.
            // It is also skipped while allHumanCarsFinishedCounter is exactly -1. Skipped calls
            // still run base.Draw so the component chain continues.
            if ((Game1.gameState != Game1.GameState.InGame) || (Game1.drawPass != Game1.DrawPasses._2DPass) || (carType != CarType.Human) || (Race.allHumanCarsFinishedCounter == -1))
            {
                base.Draw(gameTime);
                return;
            }

            Color fadeColourWhite;

            if (questionMarkEffect > 0)
            {
                // The opacity follows UsefulStuff.doubleTransition over a 0 to 120 span of
                // questionMarkEffect. Offset and scale tables are indexed by activeCameras - 1, so
                // at least one camera must be active.
                fadeColourWhite = Color.White * UsefulStuff.doubleTransition(0, 120, questionMarkEffect, false, 2.5f, 0f, 0.5f);

                // With more than two cameras the image is split into two source slices that swap
                // as the scroll value s = (globalAnimationLoopCounter * 4) % 1280 advances. At
                // counter 100, s is 400: the slice from x 880 to 1280 is drawn at the offset, and
                // the slice from 0 to 880 is drawn 200 pixels to the right, since the shift uses s
                // / 2.
                if (Camera.activeCameras > 2)
                {
                    Game1.spriteBatch.Draw(questionImage, questionMarkEffectOffset[Camera.activeCameras - 1][index], new Rectangle(1280 - (int)((Game1.globalAnimationLoopCounter * 4) % 1280), 0, (int)((Game1.globalAnimationLoopCounter * 4) % 1280), 720), fadeColourWhite, 0, Vector2.Zero, questionMarkEffectScale[Camera.activeCameras - 1], SpriteEffects.None, 0);
                    Game1.spriteBatch.Draw(questionImage, questionMarkEffectOffset[Camera.activeCameras - 1][index] + new Vector2((int)((Game1.globalAnimationLoopCounter * 4) % 1280) / 2f, 0), new Rectangle(0, 0, 1280 - (int)((Game1.globalAnimationLoopCounter * 4) % 1280), 720), fadeColourWhite, 0, Vector2.Zero, questionMarkEffectScale[Camera.activeCameras - 1], SpriteEffects.None, 0);
                }
                else
                {
                    // With one or two cameras the whole image is drawn twice, at s - 1280 and at
                    // s. The two copies tile side by side and scroll right, wrapping every 1280
                    // pixels.
                    Game1.spriteBatch.Draw(questionImage, questionMarkEffectOffset[Camera.activeCameras - 1][index] + new Vector2(((Game1.globalAnimationLoopCounter * 4) % 1280) - 1280, 0), null, fadeColourWhite, 0, Vector2.Zero, questionMarkEffectScale[Camera.activeCameras - 1], SpriteEffects.None, 0);
                    Game1.spriteBatch.Draw(questionImage, questionMarkEffectOffset[Camera.activeCameras - 1][index] + new Vector2(((Game1.globalAnimationLoopCounter * 4) % 1280), 0), null, fadeColourWhite, 0, Vector2.Zero, questionMarkEffectScale[Camera.activeCameras - 1], SpriteEffects.None, 0);
                }
            }

            // This fade drives the minimap, the lap text and, for cars still racing, the position
            // badge and timer.
            float mapFade = UsefulStuff.doubleTransition(0, 60, lapFadeCounter, false, 1);

            // The minimap is drawn only when the saved inRaceMaps setting is on and the fade is
            // still visible.
            if ((TitleScreen.storageStructure.inRaceMaps) && (mapFade > 0))
            {
                Color mapFadeColourWhite = Color.White * mapFade;
                Game1.spriteBatch.Draw(TrackConstants.mapBoxImage, mapBoxPosition, mapFadeColourWhite);

                // The batch is ended before the viewport changes, so the sprites queued so far are
                // flushed against the full-screen viewport. The map that follows is clipped to
                // mapViewport.
                Game1.spriteBatch.End();

                game.GraphicsDevice.Viewport = mapViewport;

                Game1.spriteBatch.Begin();

                // The interpolated angle tables hold one entry per 10 collision indices. Index 235
                // reads entry 23. Reverse races read their own table.
                float angle = Race.reverseMode ? TrackConstants.trackAnglesInterpolatedReverse[Race.track][trackCollisionIndex / 10] : TrackConstants.trackAnglesInterpolated[Race.track][trackCollisionIndex / 10];

                // The map's origin is shifted by the car's own map offset, so the player's spot
                // lands on mapDrawPosition and the map turns around it. Mirror mode flips the map
                // horizontally.
                Game1.spriteBatch.Draw(TrackConstants.mapsImage, TrackConstants.mapDrawPosition, TrackConstants.mapDrawingSection[Race.track], mapFadeColourWhite, angle, TrackConstants.mapDrawingCentre - carMapPositionOffset, 1, Race.mirrorMode ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
                // Every icon position is taken relative to the player and rotated by -angle, so
                // icons stay on the rotated map. The start/finish marker uses the grid position.
                Game1.spriteBatch.Draw(TrackConstants.mapIconsImage, TrackConstants.mapDrawPosition + UsefulStuff.rotateVector(carMapPositionOffset - Race.gridMapPosition, -angle), TrackConstants.startFinishIconDrawingSection, mapFadeColourWhite, angle, TrackConstants.startFinishIconDrawingCentre, 1, SpriteEffects.None, 0);

                if (Race.powerups == Race.PowerupModes.On)
                {
                    // Mirror mode uses a separate table of powerup positions rather than flipping
                    // the normal ones.
                    for (int i = 0; i < TrackConstants.mapPowerUpPositions[Race.track].Length; i++)
                    {
                        Game1.spriteBatch.Draw(TrackConstants.mapIconsImage,
                                               TrackConstants.mapDrawPosition + UsefulStuff.rotateVector(carMapPositionOffset - (Race.mirrorMode ? TrackConstants.mapPowerUpPositionsMirror[Race.track][i] : TrackConstants.mapPowerUpPositions[Race.track][i]), -angle),
                                               TrackConstants.powerupIconDrawingSection,
                                               mapFadeColourWhite,
                                               angle,
                                               TrackConstants.powerupIconDrawingCentre,
                                               1,
                                               SpriteEffects.None,
                                               0);
                    }
                }

                if (GhostCar.isActive())
                {
                    // The ghost car icon is drawn at half opacity, further scaled by
                    // GhostCar.ghostCarAlpha, with no rotation.
                    Game1.spriteBatch.Draw(TrackConstants.mapIconsImage,
                                           TrackConstants.mapDrawPosition + UsefulStuff.rotateVector(carMapPositionOffset - GhostCar.ghostCarMapPositionOffset, -angle),
                                           TrackConstants.carIconDrawingSection,
                                           Color.White * mapFade * 0.5f * GhostCar.ghostCarAlpha,
                                           0,
                                           TrackConstants.carIconDrawingCentre,
                                           1,
                                           SpriteEffects.None,
                                           0);
                }

                // Other cars are left off the map during a qualifying lap.
                if (!Race.qualifyingLap)
                {
                    for (int i = 0; i < Race.carsInThisRace; i++)
                    {
                        // The player's own originalIndex is skipped here and drawn last. Cars
                        // whose networkCarConnectedToNetwork is non-zero are also skipped.
                        if ((i != originalIndex) && (Race.cars[i].networkCarConnectedToNetwork == 0))
                        {
                            Game1.spriteBatch.Draw(TrackConstants.mapIconsImage,
                                                   TrackConstants.mapDrawPosition + UsefulStuff.rotateVector(carMapPositionOffset - Race.cars[i].carMapPositionOffset, -angle),
                                                   TrackConstants.carIconDrawingSection,
                                                   TitleScreen.carColours[i] * mapFade,
                                                   0,
                                                   TrackConstants.carIconDrawingCentre,
                                                   1,
                                                   SpriteEffects.None,
                                                   0);
                        }
                    }
                }

                // The player's icon is queued last at the map centre, so it appears above the
                // other icons.
                Game1.spriteBatch.Draw(TrackConstants.mapIconsImage,
                                       TrackConstants.mapDrawPosition,
                                       TrackConstants.carIconDrawingSection,
                                       TitleScreen.carColours[originalIndex] * mapFade,
                                       0,
                                       TrackConstants.carIconDrawingCentre,
                                       1,
                                       SpriteEffects.None,
                                       0);

                // The map batch is closed and the full-screen viewport restored. The batch is then
                // reopened with default settings, so the remaining overlay and the caller keep
                // drawing into an open batch.
                Game1.spriteBatch.End();

                game.GraphicsDevice.Viewport = Camera.fullScreenViewport;

                Game1.spriteBatch.Begin();
            }

            // Test drives show no lap counter.
            if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
            {
                float lapTransition = 0;

                // A lapChangeCounter of 0 gives the text its normal scale of 1. Otherwise the
                // doubleTransition value over 0 to 30 is added to that base, so the text pulses
                // while a lap changes.
                if (lapChangeCounter == 0)
                {
                    lapTransition = 1;
                }
                else
                {
                    lapTransition = UsefulStuff.doubleTransition(0, 30, lapChangeCounter, true, 1) + 1;
                }

                // The lap index is capped at totalLaps, so a lap count past the last lap still
                // shows the final-lap string.
                Text.drawText(Race.qualifyingLap ? "Qualifying Lap" : lapText[Math.Min(lap, Race.totalLaps), Race.totalLaps], 0, lapPositionX, lapPositionY, Color.White * mapFade, Color.Black * mapFade, lapTransition);
            }

            // Only the car with index 0 shows the "Press Start" prompt.
            if (index == 0)
            {
                if ((Race.allHumanCarsFinishedCounter < 0) || (Race.allHumanCarsFinishedCounter > 60))
                {
                    // On the negative side the prompt fades over counter -45 to -60. After the
                    // finish it fades in over 60 to 90. The text scale is 2 - fade, so a full fade
                    // of 1 gives scale 1 and weaker fades draw it larger.
                    float pressStartFade = Race.allHumanCarsFinishedCounter < 0 ? UsefulStuff.transition(-45, -60, Race.allHumanCarsFinishedCounter) : UsefulStuff.transition(60, 90, Race.allHumanCarsFinishedCounter);

                    if (pressStartFade > 0)
                    {

                        Text.drawText("{g0}{start} Press Start", 1, lapPositionX, lapPositionY + 8, Color.White * pressStartFade, Color.Black * pressStartFade, 2 - pressStartFade, 0.75f);
                    }
                }
            }

            // These messages apply only to cars that have finished an Xbox Live race, once
            // allHumanCarsFinishedCounter is non-negative.
            if ((Tournament.tournamentType == Tournament.TournamentType.XBoxLive) && autoDriveAfterRace && (Race.allHumanCarsFinishedCounter >= 0))
            {
                // When both counters have advanced, the message fades out over counter 15 to 0.
                // Otherwise it fades in over endOfRaceCounter 30 to 45. Either result is
                // multiplied by a term that drops to zero as networkWaitingForOtherCars reaches
                // 30, handing over to the network message.
                float waitingForOtherCarsToFinishFade = ((Race.allHumanCarsFinishedCounter > 0) && (endOfRaceCounter > 30) ? UsefulStuff.transition(15, 0, Race.allHumanCarsFinishedCounter) : UsefulStuff.transition(30, 45, endOfRaceCounter)) * UsefulStuff.transition(30, 0, networkWaitingForOtherCars);

                if (waitingForOtherCarsToFinishFade > 0)
                {
                    // The string index is a ceiling division, and each 60 steps of
                    // oneNetworkCarFinished lower it by one. With 3 laps and a value of 600:
                    // 300000000 - 100000200 + 9999999 = 209999799, divided by 10000000 gives 20.
                    // The lap count is clamped to 1 to 6, and Math.Max stops the index going below
                    // zero.
                    Text.drawText(waitingForOtherCarsToFinishText[Math.Max((((long)MathHelper.Clamp(Race.totalLaps, 1, 6) * 100000000) - (Race.oneNetworkCarFinished * 166667) + 9999999) / 10000000, 0)], 1, lapPositionX, lapPositionY + 8, Color.White * waitingForOtherCarsToFinishFade, Color.Black * waitingForOtherCarsToFinishFade, 2 - waitingForOtherCarsToFinishFade, 0.75f);
                }

                // The network message fades in over networkWaitingForOtherCars 0 to 30 and out
                // over 90 to 120. It is multiplied by a fade that closes over
                // allHumanCarsFinishedCounter 15 to 0.
                waitingForOtherCarsToFinishFade = (networkWaitingForOtherCars <= 30 ? UsefulStuff.transition(0, 30, networkWaitingForOtherCars) : UsefulStuff.transition(120, 90, networkWaitingForOtherCars)) * (Race.allHumanCarsFinishedCounter >= 0 ? UsefulStuff.transition(15, 0, Race.allHumanCarsFinishedCounter) : 0);

                if (waitingForOtherCarsToFinishFade > 0)
                {
                    Text.drawText("Waiting for network...", 1, lapPositionX, lapPositionY + 8, Color.White * waitingForOtherCarsToFinishFade, Color.Black * waitingForOtherCarsToFinishFade, 2 - waitingForOtherCarsToFinishFade, 0.75f);
                }
            }

            // Cars that have finished keep the position badge fully opaque. Cars still racing fade
            // it with the map.
            float fade = autoDriveAfterRace ? 1 : mapFade;

            if (Race.carsInThisRace > 1 && Tournament.tournamentType != Tournament.TournamentType.TestDrive)
            {
                // In a qualifying lap the badge appears only during the first 300 frames.
                if (!Race.qualifyingLap || Race.frameCounter < 300)
                {
                    // The badge's scale and position are interpolated from racing values to
                    // end-of-race values over endOfRaceCounter 0 to 60. At a factor of 0.5 both
                    // sit halfway.
                    float gotoEndPositionTransition = UsefulStuff.transition(0, 60, endOfRaceCounter, true, true);
                    float scaleTransition = (endRacePositionScale - racePositionScale) * gotoEndPositionTransition + racePositionScale;
                    Vector2 positionTransition = (endRacePositionPosition - racePositionPosition) * gotoEndPositionTransition + racePositionPosition;

                    if (racePositionTransition == 0)
                    {
                        // Each position occupies a 416 by 203 row of the sheet, so position 2
                        // reads from y 406.
                        Game1.spriteBatch.Draw(positionImages, positionTransition, new Rectangle(0, racePosition * 203, 416, 203), racePositionColours[racePosition] * fade, 0, racePositionCentre, scaleTransition, SpriteEffects.None, 0);
                    }
                    else
                    {
                        // While a position changes, the new badge spins in and grows with the
                        // transition factor. The previous badge spins the other way and shrinks by
                        // 1 minus that factor.
                        float positionTransitionFade = UsefulStuff.transition(0, 20, racePositionTransition, true, true);
                        Game1.spriteBatch.Draw(positionImages, positionTransition, new Rectangle(0, newRacePosition * 203, 416, 203), racePositionColours[newRacePosition] * positionTransitionFade * fade, MathHelper.TwoPi - (positionTransitionFade * MathHelper.TwoPi), racePositionCentre, positionTransitionFade * scaleTransition, SpriteEffects.None, 0);
                        Game1.spriteBatch.Draw(positionImages, positionTransition, new Rectangle(0, previousRacePosition * 203, 416, 203), racePositionColours[previousRacePosition] * (1 - positionTransitionFade) * fade, positionTransitionFade * MathHelper.TwoPi, racePositionCentre, (1 - positionTransitionFade) * scaleTransition, SpriteEffects.None, 0);
                    }
                }
            }

            if (powerup > 0)
            {
                // The powerup value encodes state. Below 100 a roulette cycles through icons,
                // fading in over the first 30 steps. From 100 to 999 a chosen powerup is held.
                // From 1000 up the last two digits drive a fade-out over 30 to 0.
                float bonusFade = powerup < 30 ? UsefulStuff.transition(0, 30, powerup) : (powerup >= 1000 ? UsefulStuff.transition(30, 0, powerup % 100) : 1);
                Color bonusFadeColourWhite = Color.White * bonusFade;
                Color bonusFadeColourBlack = Color.Black * bonusFade;

                Game1.spriteBatch.Draw(powerupBox, powerupPosition, null, bonusFadeColourWhite, 0, Vector2.Zero, powerupScale, SpriteEffects.None, 0);

                // Roulette icons step every 3 frames through 10 cells. A held value of 105 shows
                // icon 5. A value of 2015 shows icon 1.
                int iconIndex = powerup < 100 ? (int)((Game1.globalAnimationLoopCounter / 3) % 10) : (powerup >= 1000 ? powerup / 1000 - 1 : powerup - 100);

                // Icons are 106 pixel cells in one row. The scale gets a doubleTransition boost
                // driven by powerupComeOutOfScreen.
                Game1.spriteBatch.Draw(powerupIcons, powerupIconPosition, new Rectangle(106 * iconIndex, 0, 106, 106), bonusFadeColourWhite, 0, powerupIconCentre, powerupScale * (UsefulStuff.doubleTransition(0, 20, powerupComeOutOfScreen, true, 0.4f) + 1), SpriteEffects.None, 0);

                // Names appear only once a specific powerup is known, and they fade out as
                // powerupComeOutOfScreen falls from 20 to 0.
                if (powerup >= 100)
                {
                    float powerupNameTransition = UsefulStuff.transition(20, 0, powerupComeOutOfScreen);
                    bonusFadeColourWhite *= powerupNameTransition;
                    bonusFadeColourBlack *= powerupNameTransition;

                    Text.drawText(Powerups.powerupNames[iconIndex], 0, powerupNameX, powerupNameY, bonusFadeColourWhite, bonusFadeColourBlack);

                    // A second name line is drawn 19 pixels lower only when it has text.
                    if (Powerups.powerupNames2[iconIndex] != "")
                    {
                        Text.drawText(Powerups.powerupNames2[iconIndex], 0, powerupNameX, powerupNameY + 19, bonusFadeColourWhite, bonusFadeColourBlack);
                    }
                }
            }

            if (Race.frameCounter > 325)
            {
                // Both branches come out as mapFade: finished cars use it directly, and fade
                // equals mapFade for cars still racing.
                float timerFade = autoDriveAfterRace ? mapFade : fade;

                // The third argument is -1 unless a winning time exists and this car is still
                // racing. In that case it is a ceiling division of the truncated winning time plus
                // the remaining lap allowance. For example, a winning time of 1234567890 becomes
                // 1234560000; with 3 laps and time 1200000000, adding -900000000 and 9999999 gives
                // 344559999, which divides to 34.
                Text.drawText(Race.timeToString("", time, (Race.winningRaceTime != -1) && (!autoDriveAfterRace) ? (int)(((Race.winningRaceTime / 10000 * 10000) + (((long)MathHelper.Clamp(Race.totalLaps, 1, 6) * 100000000) - time) + 9999999) / 10000000) : -1),
                              0,
                              Tournament.tournamentType == Tournament.TournamentType.TimeTrial ? timePositionX - 150 : timePositionX,
                              timePositionY,
                              Color.White * timerFade, Color.Black * timerFade);

                // In time trials the timer moves 150 pixels left and the target time is drawn 150
                // pixels right.
                if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                {
                    Text.drawText(Race.timeTrialTargetStringShort, 0, timePositionX + 150, timePositionY, Color.White * timerFade, Color.Black * timerFade);
                }
            }

            // The results panel fades in as mapFade falls, using 1 - mapFade.
            if (autoDriveAfterRace)
            {
                Color unfadeColourWhite = Color.White * (1 - mapFade);
                Color unfadeColourBlack = Color.Black * (1 - mapFade);

                float currentEndRaceInfoY = endRaceInfoY;

                if (Race.totalLaps > 1)
                {
                    currentEndRaceInfoY -= (endRaceInfoFontSize == 1 ? 17.5f : 9.5f) * (Race.totalLaps <= 3 ? Race.totalLaps + 3 : 6);

                    // More than three laps makes the list scroll four rows at a time, so a bumper
                    // hint row is drawn first.
                    if (Race.totalLaps > 3)
                    {
                        Text.drawText("{lb} {rb}", endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, unfadeColourWhite);
                        currentEndRaceInfoY += endRaceInfoFontSize == 1 ? 35 : 19;
                    }

                    // For up to three laps the rows run from endOfRaceLapView to totalLaps.
                    // Otherwise exactly four rows start at endOfRaceLapView.
                    for (int i = endOfRaceLapView; i < (Race.totalLaps <= 3 ? Race.totalLaps : endOfRaceLapView + 4); i++)
                    {
                        float fadeTransition;

                        if (endOfRaceLapViewTransition >= 0)
                        {
                            // During a scroll, the row at endOfRaceLapView and the row three below
                            // it fade in or out depending on direction. Rows between stay opaque.
                            fadeTransition = i == endOfRaceLapView ? UsefulStuff.transition(15, 0, endOfRaceLapViewTransition) : (i == endOfRaceLapView + 3 ? UsefulStuff.transition(0, 15, endOfRaceLapViewTransition) : 1);
                        }
                        else
                        {
                            fadeTransition = i == endOfRaceLapView ? UsefulStuff.transition(0, -15, endOfRaceLapViewTransition) : (i == endOfRaceLapView + 3 ? UsefulStuff.transition(-15, 0, endOfRaceLapViewTransition) : 1);
                        }

                        // The lap string index wraps with i % totalLaps: five laps viewed from 3
                        // show laps 3, 4, 0 and 1. The y offset slides each row by up to one line
                        // height during a scroll.
                        Text.drawText(lapTimesStrings[i % Race.totalLaps], endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY + (endOfRaceLapViewTransition >= 0 ? (int)UsefulStuff.transition(15, 0, endOfRaceLapViewTransition, true, true, endRaceInfoFontSize == 1 ? 35 : 19) : (int)UsefulStuff.transition(0, -15, endOfRaceLapViewTransition, true, true, endRaceInfoFontSize == 1 ? 35 : 19)), unfadeColourWhite * fadeTransition, unfadeColourBlack * fadeTransition);
                        currentEndRaceInfoY += (endRaceInfoFontSize == 1 ? 35 : 19);
                    }

                    // A two-line gap precedes the total time for short races, and a one-line gap
                    // for longer lists.
                    currentEndRaceInfoY += (endRaceInfoFontSize == 1 ? 35 : 19) * (Race.totalLaps <= 3 ? 2 : 1);
                    Text.drawText(timeString, endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, Color.CornflowerBlue * (1 - mapFade), unfadeColourBlack);
                }
                else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                {
                    // Single-lap time trials use fixed spacings of 87.5, 35 and 52.5, whatever
                    // endRaceInfoFontSize is.
                    currentEndRaceInfoY -= 87.5f;
                    Text.drawText("Time", endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, unfadeColourWhite, unfadeColourBlack);
                    currentEndRaceInfoY += 35;
                    Text.drawText(timeString, endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, Color.CornflowerBlue * (1 - mapFade), unfadeColourBlack);
                    currentEndRaceInfoY += 52.5f;
                    Text.drawText("Target Time", endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, unfadeColourWhite, unfadeColourBlack);
                    currentEndRaceInfoY += 35;
                    Text.drawText(Race.timeTrialTargetStringWithoutPrefix, endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, Color.CornflowerBlue * (1 - mapFade), unfadeColourBlack);
                    currentEndRaceInfoY += 52.5f;
                    // Success means a time at or below the target for the current CC, direction
                    // and track.
                    Text.drawText(time <= TrackConstants.timeTrialTargets[Race.CC, Race.reverseMode ? 1 : 0, Race.track] ? "Well Done!" : "Unlucky!", endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, time <= TrackConstants.timeTrialTargets[Race.CC, Race.reverseMode ? 1 : 0, Race.track] ? timeTrialSuccessTextColour * (1 - mapFade) : timeTrialFailTextColour * (1 - mapFade), unfadeColourBlack);
                }
                else
                {
                    // A plain single-lap result moves up half a line to centre its two rows.
                    currentEndRaceInfoY -= (endRaceInfoFontSize == 1 ? 17.5f : 9.5f);
                    Text.drawText(Race.qualifyingLap ? "Qualifying Time" : "Time", endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, unfadeColourWhite, unfadeColourBlack);
                    currentEndRaceInfoY += (endRaceInfoFontSize == 1 ? 35 : 19);
                    Text.drawText(timeString, endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, Color.CornflowerBlue * (1 - mapFade), unfadeColourBlack);
                }

                int onlineScoreboardIndex = TitleScreen.getOnlineScoreboardIndex(Race.track, Race.CC, Race.mirrorMode, Race.reverseMode);

                if (Race.trackRecordAttempt)
                {
                    // A record shows when the local list for this scoreboard is empty, or when
                    // time is below its first stored score.
                    if ((OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoreboardIndex].Count == 0) || (time < OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoreboardIndex][0]))
                    {
                        // Only the first human car reports the record, and only when its player is
                        // signed in. The line is still reserved if the player is not signed in.
                        if (index == Race.firstHumanCarIndex)
                        {
                            currentEndRaceInfoY += (endRaceInfoFontSize == 1 ? 35 : 19);

                            if (Input.playerSignedIn(index))
                            {
                                Text.drawText("New Track Record!", endRaceInfoFontSize, endRaceInfoX, (int)currentEndRaceInfoY, unfadeColourWhite, unfadeColourBlack);
                            }
                        }
                    }
                }
            }

            if ((Tournament.tournamentType != Tournament.TournamentType.TestDrive) && (drivingWrongWayCounter > 0) && (carType == CarType.Human))
            {
                // Both the wrong-way image and the text fade in over drivingWrongWayCounter 0 to
                // 20.
                float wrongWayFade = UsefulStuff.transition(0, 20, drivingWrongWayCounter);

                Color wrongWayColourWhite = Color.White * wrongWayFade;

                Game1.spriteBatch.Draw(wrongWayImage, wrongWayPosition, null, wrongWayColourWhite, 0, Vector2.Zero, wrongWayScale, SpriteEffects.None, 0);
                Text.drawText("Wrong Way!", wrongWayFontSize, wrongWayTextX, wrongWayTextY, wrongWayColourWhite, Color.Black * wrongWayFade);
            }

            // Between frames 10 and 140 each player's gamer picture and tag are shown.
            if (Race.frameCounter > 10 && Race.frameCounter < 140)
            {
                float startRaceFade;
                float startRaceTextFade;

                // From frame 10 to 30 the card scales and fades in together. From 120 to 140 the
                // scale rises from 1 toward 2 while the text fades as 2 minus the scale. Between
                // those ranges both stay at 1.
                if (Race.frameCounter < 30)
                {
                    startRaceFade = UsefulStuff.transition(10, 30, Race.frameCounter, true, true);
                    startRaceTextFade = startRaceFade;
                }
                else if (Race.frameCounter > 120)
                {
                    startRaceFade = UsefulStuff.transition(120, 140, Race.frameCounter, true, true) + 1;
                    startRaceTextFade = 2 - startRaceFade;
                }
                else
                {
                    startRaceFade = 1;
                    startRaceTextFade = 1;
                }

                Game1.spriteBatch.Draw(Input.getGamerPicturePlayerIndex(index), startRaceGamerPicture, null, Color.White * startRaceTextFade, 0, gamerPictureCentre, startRaceFade * startRaceGamerPictureScale, SpriteEffects.None, 0);
                Text.drawText(Input.getGamerTagPlayerIndex(index), startRaceGamerTagFontSize, startRaceGamerTagX, startRaceGamerTagY, startRaceTextColours[originalIndex] * startRaceTextFade, Color.Black * startRaceTextFade, startRaceFade);
            }

            if (Race.allHumanCarsFinishedCounter < 0)
            {
                // Before the finish counter reaches 0 the screen fades over -60 to 0. In a one-car
                // race the media player fades with it.
                UsefulStuff.fadeScreen(-60, 0, Race.allHumanCarsFinishedCounter, true);

                if (Race.carsInThisRace == 1)
                {
                    UsefulStuff.fadeMediaPlayer(-60, 0, Race.allHumanCarsFinishedCounter, true);
                }
            }

            base.Draw(gameTime);
        }
        #region common Functions
        /// <summary>
        /// Returns angle2 minus angle1 wrapped into the range from -Pi to Pi by whole turns. From
        /// 0.1 to 6.2 the raw 6.1 becomes about -0.183.
        /// </summary>
        static float angleDifference(float angle1, float angle2)
        {
            //calculates difference between angle 1 and angle 2.
            float angleDifference = angle2 - angle1;
            while (angleDifference > MathHelper.Pi)
            {
                angleDifference -= MathHelper.TwoPi;
            }
            while (angleDifference < -MathHelper.Pi)
            {
                angleDifference += MathHelper.TwoPi;
            }
            return angleDifference;
        }
        /// <summary>
        /// Lays skid marks and smoke for the car, and sparks once a drift has lasted 60 frames. It
        /// returns true only in that spark case. Invisible cars past 30, CPU cars in a qualifying
        /// lap, and cars that have been hit lay nothing and return false.
        /// </summary>
        private bool skid()
        {
            if (invisibilityEffect > 30)
            {
                return false;
            }

            if ((Race.qualifyingLap) && (carType == CarType.CPU))
            {
                return false;
            }

            if (carHit > 0)
            {
                return false;
            }

            for (int i = 0; i < 4; i++)
            {
                // While the car spins, matrices that leave out the spin are used, so the marks
                // follow the wheels' track rather than the spin.
                if (carSpin > 0)
                {
                    // Each wheel gets its own skid strip id, index * 4 + i. Car 2's wheels use
                    // strips 8 to 11.
                    Skid.addVertices((leftSkidVertexRelativeToWheel * wheelWorldsWithoutRotationOrCarSpin[i]).Translation, (rightSkidVertexRelativeToWheel * wheelWorldsWithoutRotationOrCarSpin[i]).Translation, (index * 4) + i, index);
                }
                else
                {
                    Skid.addVertices((leftSkidVertexRelativeToWheel * wheelWorldsWithoutRotation[i]).Translation, (rightSkidVertexRelativeToWheel * wheelWorldsWithoutRotation[i]).Translation, (index * 4) + i, index);
                }

                // Smoke alternates between wheels 2 and 3 on even and odd frames, giving one puff
                // per frame.
                if ((i == 2 && (Game1.globalAnimationLoopCounter % 2) == 0) || (i == 3 && (Game1.globalAnimationLoopCounter % 2) == 1))
                {
                    ParticleEngine3D.addParticle(smokeParticle, wheelWorldsWithoutRotation[i].Translation, 0.0025f, 0.0025f, 0.0025f, 1.0f, index, Vector3.Zero);
                }
            }

            if (driftFrames >= 60)
            {
                for (int i = 2; i < 4; i++)
                {
                    // Sparks inherit the car's per-frame movement, position - lastPosition, as
                    // their velocity.
                    ParticleEngine3D.addParticle(sparkParticle, wheelWorldsWithoutRotation[i].Translation, 0.075f, 0.025f, 0.075f, 1.0f, index, position - lastPosition);
                }
                return true;
            }
            return false;
        }

        #endregion
    }
}
